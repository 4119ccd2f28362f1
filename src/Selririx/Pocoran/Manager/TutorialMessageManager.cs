/*
 * Shows a list of tutorial messages one at a time, each with an optional animated character, in a
 * panel whose Next and Back buttons step through the list. Init clears earlier state and gathers
 * the character bundle ids the messages use. It then has PreloadManager load those bundles,
 * checking progress every 0.5 seconds while a download runs. InnerInit then places each character
 * prefab under the container and shows the first message. SetIndex draws one message, and the
 * button handlers move between messages, calling onComplete after the last one.
 */
namespace Selririx.Pocoran.Manager
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using DG.Tweening;
	using UniRx;
	using UnityEngine;
	using UnityEngine.UI;
	using Selririx.Pocoran.Controller;
	using Selririx.Pocoran.Controllers.Common;
	using Selririx.Pocoran.Model;
	using Selririx.Framework;
	using Selririx.Pocoran.Util;
	using Selririx.Pocoran.Utils;
	using Selririx.Pocoran.Managers;

	//==============================================================================
	// TutorialMessageManager
	//==============================================================================
	public class TutorialMessageManager : MonoBehaviour
	{
		/// <summary>
		/// Resources path of the prefab that Instance loads when the scene has no manager.
		/// </summary>
		public const string Path = "Prefabs/Common/TutorialMessageManager";
		static TutorialMessageManager instance;
		/// <summary>
		/// Looks in order at the cached field, then any object in the scene, then the Resources
		/// prefab. If none of these gives a manager, it builds a bare GameObject with only this
		/// component, so its serialized references are unset.
		/// </summary>
		public static TutorialMessageManager Instance
		{
			get
			{
				if(instance == null) {
					instance = FindObjectOfType<TutorialMessageManager>();
					if(instance == null) {
						var asset = Resources.Load<TutorialMessageManager>(TutorialMessageManager.Path);
						if(asset != null) {
							instance = TutorialMessageManager.Instantiate(asset);
						} else {
							var type = typeof(TutorialMessageManager);
							var obj = new GameObject(type.Name, type);
							instance = obj.GetComponent<TutorialMessageManager>();
						}
					}
				}
				return instance;
			}
		}
		public GameObject panel;
		public GameObject container;
		public Text txtMessage;
		public UICommonButton btnNext;
		public UICommonButton btnBack;
		public CanvasGroup canvasBackground;
		public RectTransform textBalloon;
		[HideInInspector]
		public GameObject displayCharacter;

		public GameObject questContainer;
		public Text questTxtMessage;
		public UICommonButton questBtnNext;

		PlayMakerFSM fsm;
		ImageSelector imgNext;
		ImageSelector imgBack;
		List<NaviMessageModel> infos;
		NaviMessageModel current;
		Action onComplete;
		Dictionary<string, SkeletonAnimation> sks = new Dictionary<string, SkeletonAnimation>();

void Awake() {
	fsm = GetComponent<PlayMakerFSM>();
	imgNext = btnNext.GetComponent<ImageSelector>();
	imgBack = btnBack.GetComponent<ImageSelector>();
	btnNext.SetAction(OnClickNext);
	btnBack.SetAction(OnClickBack);
	// The quest layout's button shares OnClickNext, so both layouts advance in the same way.
	questBtnNext.SetAction(OnClickNext);
}
public void Init(List<NaviMessageModel> infos, Action<Exception> onError, Action onComplete, bool background = true) {
    canvasBackground.alpha = 1f;
    canvasBackground.gameObject.SetActive(background);
    displayCharacter = null;
    foreach(KeyValuePair<string, SkeletonAnimation> kvp in sks) if (kvp.Value != null) Destroy(kvp.Value);
    sks.Clear();
    panel.SetActive(true);
    container.SetActive(false);

    this.onComplete = onComplete;
    // A null or empty list destroys this object and calls onComplete at once, without calling
    // onError.
    if(infos == null || infos.Count == 0) {
        Destroy(gameObject);
        if(onComplete != null) onComplete();
        return;
    }
    this.infos = infos;
	// Collects the BundleId of each message's character. Messages with no character or with an
	// empty BundleId add nothing.
	var ids = new List<string>();
	foreach(NaviMessageModel message in infos) {
		var chara = message.GetCharaceterModel();
		if(chara != null && !String.IsNullOrEmpty(chara.BundleId)) ids.AddIfNotExists(chara.BundleId);
    }

    PreloadManager.Instance.LoadAssetBundle(ids, true, (error) => {
        onError(error);
        Destroy(PreloadManager.Instance.gameObject);
    });

    // Captured by the loading display's lambda, which reads it to see whether loading is still
    // going on.
    var loading = true;

    if(PreloadManager.Instance.IsAssetBundleLoading) {
        var punyu = PreloadManager.Instance.CreateLoadingPunyu(PreloadManager.Instance.GetTotalAssetBundleDonwloadSize(), PreloadManager.Instance.GetAssetBundleProgress, () => { return loading; });
        // Checks progress every 0.5 seconds and calls Init once progress reaches 1. The
        // subscription is bound to the loading display's object with AddTo, so destroying that
        // object ends the polling.
        Observable.Interval(TimeSpan.FromSeconds(0.5f)).Subscribe(_ => {
            loading = PreloadManager.Instance.GetAssetBundleProgress() < 1f;
            if(!loading) {
                Init(ids);
                Destroy(punyu.gameObject);
            }
        }).AddTo(punyu.gameObject);
    } else {
        Destroy(PreloadManager.Instance.gameObject);
        Init(ids);
    }
}
void Init(List<string> bundleIds) {
    StartCoroutine(InnerInit(bundleIds));
}
/// <summary>
/// A load adds to finished whether it succeeds or fails, so a failed bundle does not block the
/// wait. That character simply has no entry in sks.
/// </summary>
IEnumerator InnerInit(List<string> bundleIds) {
    sks.Clear();
    var finished = 0;
    foreach(var id in bundleIds) {
        var key = id; //varをforeachの外に退避しておかないとクロージャが効かないので外に書く
        SingleAssetBundleManager.Instance.Load<GameObject>(key, false).Subscribe(prefab => {
            var instance = Instantiate(prefab);
            instance.transform.SetParent(container.transform);
			instance.transform.localPosition = Vector3.zero;

			var animObject = instance.GetComponent<SkeletonAnimation>();
			animObject.gameObject.SetLayerRecursive(gameObject.layer);
			sks[key] = animObject;
			instance.gameObject.SetActive(false);
			finished++;
        }, error => { finished++; });
    }
    // For example, with 3 ids where 2 loads succeed and 1 fails, finished reaches 3 and the
    // coroutine goes on. With no ids it goes on at once.
    yield return new WaitUntil(() => { return finished >= bundleIds.Count; });

    // Must run after sks is filled, or the first message's character would not be found and shown.
    SetIndex(0);

    container.SetActive(true);

	// Uses the same condition as SetIndex. It hides the regular widgets and raises the character
	// to y 100, using the displayCharacter that SetIndex just set.
	if (Tutorial.Is(101L, -1L, Tutorial.Operator.Equal) && current.story != null && current.story.IsQuest) {
		questContainer.SetActive(true);
		txtMessage.gameObject.SetActive(false);
		btnNext.gameObject.SetActive(false);
		btnBack.gameObject.SetActive(false);
		textBalloon.gameObject.SetActive(false);
		Vector3 characterPosition = displayCharacter.transform.localPosition;
		characterPosition.y = 100;
		displayCharacter.transform.localPosition = characterPosition;
	}
	fsm.GoIdle();
}
/// <summary>
/// Shows only the character whose key equals the message's BundleId, scaled by X and Y. All other
/// characters are hidden, and displayCharacter keeps its old value when nothing matches.
/// </summary>
void SetIndex(int index) {
	PopupCover.Instance.ClearCoverEnable = false;

	current = infos[index];
	var chara = current.GetCharaceterModel();
	SkeletonAnimation sk;
	foreach(KeyValuePair<string, SkeletonAnimation> kvp in sks) {
		if(chara != null && kvp.Key == chara.BundleId) {
			sk = kvp.Value;
			sk.gameObject.SetActive(true);
			sk.transform.localScale = new Vector3(current.X, current.Y, 0f);
			SpineCustomExtensions.SetAnimation(sk, chara.AnimationKey, chara.Loop, null);
			displayCharacter = sk.gameObject;
		}else {
			kvp.Value.gameObject.SetActive(false);
		}
	}

	// DOKill stops any earlier typing tween before DOText types the new text over 1 second.
	string message = current.Message.Replace("<br>", "\n");
	if (Tutorial.Is(101L, -1L, Tutorial.Operator.Equal) && current.story != null && current.story.IsQuest) {
		questTxtMessage.text = string.Empty;
		questTxtMessage.DOKill();
		questTxtMessage.DOText(message, 1f);
	} else {
		txtMessage.text = string.Empty;
		txtMessage.DOKill();
		txtMessage.DOText(message, 1f);	
		// At the first message, Back uses image 1 and is disabled. Next uses image 1 at the last
		// message, and Back is hidden when there is only one message.
		if(index == 0) {
			imgBack.Set(1, true);
			btnBack.btn.enabled = false;
		} else {
			imgBack.Set(0, true);
			btnBack.btn.enabled = true;
		}
		imgNext.Set((index + 1) == infos.Count ? 1 : 0, true);

		btnBack.gameObject.SetActive((infos.Count > 1));
	}

	//Analytics Event
	ColomeGAUtil.LogEventWithCustomDim(ColomeGAEvent.Category.Tutorial.ToString(), ColomeGAEvent.Action.Open.ToString(), message);
}
		/// <summary>
		/// The position comes from IndexOf(current), so if the same model appears twice in infos,
		/// the first match is used. Past the last message it closes the panel and calls onComplete,
		/// leaving fsm busy.
		/// </summary>
		void OnClickNext(UICommonButton btn) {
            fsm.GoBusy();
			int index = infos.IndexOf(current) + 1;
			if(index >= infos.Count) {
				panel.SetActive(false);
				container.SetActive(false);
				if(onComplete != null) onComplete();
			} else {
				SetIndex(index);
				fsm.GoIdle();
			}
		}
		/// <summary>
		/// At the first message the index would be -1, so nothing changes and fsm simply returns to
		/// idle.
		/// </summary>
		void OnClickBack(UICommonButton btn) {
			fsm.GoBusy();
			int index = infos.IndexOf(current) - 1;
			if(index >= 0) {
				SetIndex(index);
			}
            fsm.GoIdle();
		}
	}
}

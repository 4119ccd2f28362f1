/*
 * Keeps one shared tap-blocking cover for popups, either found in the scene or created on first
 * access of Instance. Popups register string ids with Show and remove them with Hide. A per-frame
 * observer watches the id count and applies a new state each time the count changes. While any id
 * is registered it shows the cover and sets the blur target; with none it hides the cover and
 * clears the blur. Tapping the cover runs onCoverTapAction if one is set and plays a short-lived
 * copy of the tap sound.
 */
using Selririx.Framework;
using System.Collections.Generic;
using UnityEngine.UI;
using UniRx;
using System;
using UnityEngine.EventSystems;
using UnityEngine;
using UniRx.Triggers;

using Selririx.Pocoran.Managers;

/// <summary>
/// ポップアップ表示時
/// 他をタップさせないようにするためのカバー
/// </summary>
namespace Selririx.Pocoran.Controllers.Common
{
    public class PopupCover : CustomMonoBehaviour
    {
        public GameObject clearCover;//右下スキップカバー
        public List<string> ids = new List<string>();  //オーバーレイで複数ポップアップが出現しても対応できるようにする. CloudUIBaseControllerのPopup.Id
        public Image coverView; //表示なしだけども、これをタップしたら親の挙動は止まる
        public Action onCoverTapAction;
        public BlurManager.State blurTarget = BlurManager.State.UI;
        public SoundManager coverTapSound;
        private CanvasGroup coverCanvasGroup;
        private SoundManager instantiateSound;

        
        public CanvasGroup CoverCanvasGroup
        {
            get
            {
                if (coverCanvasGroup == null)
                {
                    // The CanvasGroup is fetched or added on the coverView object on first access,
                    // then cached.
                    coverCanvasGroup = GetOrAddComponent<CanvasGroup>(coverView.gameObject);
                }

                return coverCanvasGroup;
            }
        }

        protected virtual void Awake() {
            // Any copy other than the one returned by Instance destroys this component.
            if (this != Instance)
            {
                Destroy(this);
            }

            StartObserveCoverAction();
        }

        protected static PopupCover instance { get; set; }

        public static PopupCover Instance
        {
            get
            {
                if (instance == null)
                {
                    // An existing PopupCover in the scene is reused. Otherwise a new GameObject
                    // named after the type is created with the component attached.
                    instance = (PopupCover)FindObjectOfType(typeof(PopupCover));

                    if (instance == null)
                    {
                        var type = typeof(PopupCover);
                        var name = type.ToString();
                        var go = new GameObject(name, type);
                        instance = go.GetComponent<PopupCover>();
                    }
                    
                }
                return instance;
            }
        }

        /// <summary>
        /// カバーを登録にListに登録.カバーの表示/非表示がRxで実行される
        /// </summary>
        /// <returns></returns>
        protected void StartObserveCoverAction()
        {
            //0以上はそのままカバー
            //0つまりタップしてよい時はカバー非表示にする
            Observable.EveryUpdate()
                .Select(_ => ids.Count)
                .DistinctUntilChanged()
                .Subscribe(_ =>
                {
                    // Runs on the first frame and afterwards only when the count changes, not on
                    // every frame. Going from 1 to 2 ids reapplies the shown state; going from 1
                    // to 0 hides the cover and clears the blur.
                    if (ids.Count > 0)
                    {
                        coverView.gameObject.SetActive(true);
                        BlurManager.Instance.Status = blurTarget;
                    }
                    else {
                        coverView.gameObject.SetActive(false);
                        BlurManager.Instance.Status = BlurManager.State.None;
                    }
                }).AddTo(gameObject);
            
            //カバー照射時
            coverView.OnPointerClickAsObservable()
            .Where(_ => onCoverTapAction != null) //自分がカバー出したならOK.
            .Subscribe(_ =>
            {
                // Because of the Where filter above, taps do nothing while no tap action is set.
                // Hide() with no argument clears that action.
                Execute();
            }).AddTo(coverView);
        }

        //カバーがあるか
        public bool IsShow{
            get
            {
                return ids.Count > 0;
            }
        }

        /// <summary>
        /// カバーをかける
        /// </summary>
        public void Show(string id)
        {    
            // Ids behave as a set: showing the same id twice registers it once, so a single
            // Hide(id) removes it.
            if (!ids.Contains(id))
            {
                ids.Add(id);
            }          
        }

        /// <summary>
        /// カバーを削除
        /// </summary>
        public void Hide(string id)
        {
            if (ids.Contains(id))
            {
                ids.Remove(id);
            }
        }
         
        /// <summary>
        /// カバーを全削除
        /// </summary>
        public void Hide()
        {
            // Clears every id and the tap action. The cover then hides at the observer's next
            // per-frame count check.
            ids.Clear();
            onCoverTapAction = null;
        }

        private void Execute()
        {
            if (onCoverTapAction != null)
            {
                onCoverTapAction();
            }

            if (coverTapSound != null)
            {
                instantiateSound = Instantiate(coverTapSound);
                instantiateSound.Play();
                // Each sound copy is destroyed half a second after it plays. instantiateSound
                // holds only the most recent copy.
                Destroy(instantiateSound.gameObject, 0.5f);
            }
        }

        public bool ClearCoverEnable
        {
            // Reads and sets the active state of the separate clearCover object, independently of
            // the id count.
            get { return clearCover.activeSelf; }
            set { clearCover.SetActive(value); }
        }
    }
}

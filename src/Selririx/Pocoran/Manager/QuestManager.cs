/*
 * Drives the quest UI: it plays start and clear effects through EffectManager, then picks which
 * popup to open from the quest kind and the active scene name, loading prefabs from Resources by
 * path. Ordinary popups go through PopupManager, while full-screen scene popups are instantiated
 * directly with no parent. Init must run before QuestProgress or Hide has anything to act on.
 * Quest ids passed to PlayStartAnimation are kept in startQuestId so IsShowStartAnimation can
 * report them later. Clear joins the two stages by handing a scene-dependent closure to the clear
 * effect as its completion callback.
 */
using System;
using System.Collections.Generic;
using Selririx.Framework;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Controller;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;
using UnityEngine;
using Selririx.Pocoran.Utils;
using UnityEngine.SceneManagement;
using Selririx.Pocoran.Controllers.Common;

namespace Selririx.Pocoran.Manager {
  public class QuestManager : ApplicationMonoBehaviour<QuestManager> {
    #region Resources
    /// <summary>
    /// Folder prefix for the welcome quest prefabs; each path constant below starts with a slash
    /// and is appended to it, e.g. "Prefabs/WelcomeQuest" + "/WelcomeQuestDetailPopup".
    /// </summary>
    public const string ResourcesWelcomeQuest = "Prefabs/WelcomeQuest";

    public const string WelcomeDetailPath = "/WelcomeQuestDetailPopup";
    public const string WelcomeAboutPath = "/WelcomeQuestAboutPopup";
    public const string WelcomeCompletePath = "/WelcomeQuestCompletePopup";
    public const string WelcomeCompleteAnimationPath = "/WelcomeQuestCompleteAnimation";
    public const string WelcomeScenePath = "/WelcomeQuestScenePopup";
    public const string HowToPlayScenePath = "/HowToPlayScenePopup";

    public const string QuestScenePath = "Prefabs/Quest/QuestScenePopup";
    #endregion
[HideInInspector]
    public List<BannerModel> bannerModels = new List<BannerModel>(); 

    #region 
    public SoundManager questStartSound;

    /// <summary>
    /// Ids handed over by PlayStartAnimation; nothing in this class removes them, so once added an
    /// id keeps being reported by IsShowStartAnimation.
    /// </summary>
    public List<long> startQuestId = new List<long>();

    public string POPUP_DETAIL_PATH = "Prefabs/Popup/QuestDetailPopup";
    public string POPUP_CLEAR_PATH = "Prefabs/Popup/QuestClearPopup";
    #endregion

    #region Getter
    public bool IsShowStartAnimation (long questId) {
      return startQuestId.Contains(questId);
    }

    private QuestProgressController questProgress;
    public QuestProgressController QuestProgress {
      get {
        return questProgress;
      }
    }
    #endregion

    public void Init () {
      // Creates the progress controller under this object's transform; until this runs
      // questProgress is null and Hide does nothing.
      questProgress = QuestProgressController.Create (this.transform);
    }

    public void Hide() {
      if (questProgress != null) {
        questProgress.Hide(true);
      }
    }

    /// <summary>
    /// The id goes into startQuestId before the effect starts, so IsShowStartAnimation can already
    /// see it while the effect plays; the default -1 is passed like any other id.
    /// </summary>
    public void PlayStartAnimation (Action onComplete, long questId = -1) {
      startQuestId.AddIfNotExists(questId);
      if (questStartSound != null) {
        // A copy of the sound prefab is instantiated, played and told to destroy itself when
        // finished, so the prefab field itself is never played.
        var soundManager = Instantiate(questStartSound);
        soundManager.Play ();
        soundManager.DestroyOnFinish ();
      }

      var animationController = SingletonMonoBehaviour<EffectManager>.Instance
        .CreateFromResources (EffectManager.Prefab.QuestGenerationEffect);
      animationController.Play (onComplete);
    }

    /// <summary>
    /// Builds the follow-up step in onFinish, then either plays the clear effect with it as the
    /// completion callback or, when no animation is wanted, hands it to WaitForCondition with a
    /// condition that is already true.
    /// </summary>
    public void Clear (QuestModel quest, Action onClosedAction, bool isShowClearAnimation) {

      Action onFinish = null;


      // Beginner quests: in the "field" scene the clear popup opens only when a close callback was
      // given; in any other scene the welcome quest scene popup opens with the cleared quest
      // instead.
      if (quest.IsBeginnerQuest) {
        onFinish = delegate {
          if (IsFieldScene()) {
            if (onClosedAction != null) {
              ShowQuestClearPopup(quest, onClosedAction);
            }
          }
          else {
            ShowWelcomeQuestScenePopup(onClosedAction,quest);
          }
        };
      }
      else {
        onFinish = delegate {
          // Outside "Room" the clear popup is skipped when onClosedAction is null; inside "Room"
          // it always opens, and for non-tutorial quests a quest scene popup is first opened when
          // none exists yet, so the clear popup is created after it.
          if (IsRoom ()) {
            if (! quest.IsTutorialQuest) {
              var scene = FindObjectOfType<QuestScenePopupController> ();
              {
                if(scene == null) {
                  ShowQuestScenePopup(() => {}); // 当時実装なのでアニメはしない
                }
              }
            }
            ShowQuestClearPopup(quest, onClosedAction);
          } else if (onClosedAction != null) {
            ShowQuestClearPopup(quest, onClosedAction);
          }
        };
      }

      if (isShowClearAnimation) {
        PlayClearAnimation(onFinish);
      } else {
        CoroutineCommon.WaitForCondition(
          () => {return true;},
          onFinish
          );
      }
    }

    public void PlayClearAnimation ( Action onFinishedAction) {
      AnimationController animContr =
        SingletonMonoBehaviour<EffectManager>.Instance.CreateFromResources (
          EffectManager.Prefab.QuestClearEffect);
      animContr.Play (onFinishedAction);
    }

    public QuestClearPopupController ShowQuestClearPopup (QuestModel quest, Action onClosedAction) {
      var prefab = Resources.Load<QuestClearPopupController> (POPUP_CLEAR_PATH);
      var popup = PopupManager.Instance.Create (prefab);
      // Flag passed to SetInfo: false in the "field" scene, true in every other scene.
      var controller = true;
      if(IsFieldScene()) {
          controller = false;
      }
      popup.SetInfo (quest, onClosedAction, controller);

      return popup;
    }

    public void ShowDetail(QuestModel quest, Action onClosedAction) {
      // Beginner quests load "Prefabs/WelcomeQuest/WelcomeQuestDetailPopup"; others load the
      // prefab at POPUP_DETAIL_PATH, a public field that can be changed in the inspector.
      if (quest.IsBeginnerQuest) {
        var popup = PopupManager.Instance.Create(
          Resources.Load<WelcomeQuestDetailPopupController>(
            ResourcesWelcomeQuest + WelcomeDetailPath));

        popup.SetInfo(quest, onClosedAction);
      } else {
        var prefab = Resources.Load<QuestDetailPopupController>(POPUP_DETAIL_PATH);
        var popup = PopupManager.Instance.Create(prefab);
        popup.SetInfo(quest, onClosedAction);
      }
    }

    public void ShowWelcomeQuestAbout(List<QuestModel> infos, Action onClosedAction) {
      var popup = PopupManager.Instance.Create(
        Resources.Load<WelcomeQuestAboutPopupController>(
          ResourcesWelcomeQuest + WelcomeAboutPath));
      popup.SetInfo(infos, onClosedAction);
    }

    public void ShowWelcomeQuestCompletePopup(Action onFinishedAction) {
      var popup = PopupManager.Instance.Create(
        Resources.Load<BasePopup>(
          ResourcesWelcomeQuest + WelcomeCompletePath));

      // This action opens the present popup and passes onFinishedAction on to it, while a click on
      // the cover calls onFinishedAction directly and skips the present popup.
      var presentAction = new Action(() => {
        var presentManager = ApplicationMonoBehaviour<PresentPopupManager>.Instance;
        presentManager.ShowPresentPopup(onFinishedAction);
      });

      popup.SetAction(presentAction, onFinishedAction);
      popup.SetCoverClickedAction(onFinishedAction);

      popup.Open();
    }

    /// <summary>
    /// Scene popups are instantiated without a parent and not through PopupManager, so they are not
    /// placed in the popup container.
    /// </summary>
    public void ShowWelcomeQuestScenePopup(Action onClosedAction, QuestModel clearQuest = null) {
      var prefab = Instantiate(Resources.Load<WelcomeQuestScenePopupController>(
        ResourcesWelcomeQuest + WelcomeScenePath));

      prefab.Show(clearQuest, onClosedAction);
    }

    public void ShowWelcomeQuestScenePopupWithDetail(QuestModel quest, Action onClosedAction) {
      var prefab = Instantiate(Resources.Load<WelcomeQuestScenePopupController>(
        ResourcesWelcomeQuest + WelcomeScenePath));

      prefab.ShowWithQuestDetail(quest, onClosedAction);
    }

    public void ShowQuestScenePopup(Action onClosedAction) {
      Debug.Log("ShowQuestScenePopup");
      var prefab = Instantiate(Resources.Load<QuestScenePopupController>(QuestScenePath));
      prefab.Init(onClosedAction);
    }

    public void ShowHowToPlayScenePopup(Action onClosedAction) {
      var prefab = Instantiate(Resources.Load<HowToPlayScenePopupController>(
        ResourcesWelcomeQuest + HowToPlayScenePath));
      prefab.Init(onClosedAction);
    }

    public void ShowWelcomeQuestCompleteAnimation(Action onComplete) {
      var effect = SingletonMonoBehaviour<EffectManager>.Instance.Create(
        Resources.Load<WelcomeQuestCompleteAnimationController>(
          ResourcesWelcomeQuest + WelcomeCompleteAnimationPath));
      effect.Play(onComplete);
    }

    /// <summary>
    /// Scene checks compare the active scene name exactly and case-sensitively; "field" is
    /// lowercase while "Room" is capitalized.
    /// </summary>
    private bool IsFieldScene(){
        return "field".Equals(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
    }
    private bool IsRoom(){
      return "Room".Equals(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
    }

    private bool IsGachaDetailScene(){
        return "GachaDetail".Equals(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
    }
  }
}

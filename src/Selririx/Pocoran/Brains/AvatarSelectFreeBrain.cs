/*
 * Runs the tutorial closet where the player freely dresses the player manekin. EndOfInitialize
 * asks for a default outfit built from the master's initial-choice item ids. It then places and
 * initializes the player manekin and waits for its equipped list. After that it builds the item
 * list, the scroll arrows, the item-name fade and a per-frame face/body focus switch. Each item
 * click toggles that item on or off while the state is busy, then refreshes the list and the pose.
 * Reset reapplies the fetched outfit, and Next submits the current outfit before advancing the
 * state machine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UniRx;
using UnityEngine;
using Selririx.Framework;
using Selririx.Pocoran.Controller;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Utils;

namespace Selririx.Pocoran.Brains {
  public class AvatarSelectFreeBrain : BaseBrain<AvatarSelectFreeBrain> {
    public UICommonButton btnBack;
    public UICommonButton btnNext;
    public UICommonButton btnReset;

    /// <summary>
    /// ヌード時に着用しているアイテムを着せるための参照リストのデフォルトアイテムに割り当てる枠の番号
    /// </summary>
    public static readonly List<long> DefaultOutfitTargetLayer = new List<long> { 18, 21, 23, 24, 26, 28, 33, 34 };

    public TutorialUserCreatePanelController createPanel;

    public MessagePanelController messagePanel;

    public TabLineItemContainerController itemContainer;

    public TabGroupController tabCategory;
    private TabGroupCellController selectedCategoryTab;

    public CanvasGroup objName;
    public UnityEngine.UI.Text txtSelected;

    public ArrowObjectController arrowItem;
    public ArrowObjectController arrowTab;

    public UnityEngine.UI.ScrollRect scrollItem;
    public UnityEngine.UI.ScrollRect scrollTab;

    public Animation animFocus;
    public ManekinTextureController manekin;
    public GameObject objManekinParent;

    /// <summary>
    /// Keeps the outfit as fetched, which reset restores; manekin.outfit holds the edited one.
    /// </summary>
    private UserOutfit outfit;
    private UserDefaultOutfit defaultOutfit;
    private byte[] binary;

    /// <summary>
    /// Stays null until the player manekin callback fills it, and initialization waits on that.
    /// Item clicks check membership here to choose between removing and setting an item.
    /// </summary>
    private List<long> equiped;
    /// <summary>
    /// Becomes true only when the appearance animation ends, and until then the pose and stand
    /// calls do nothing.
    /// </summary>
    private bool animationEnable;
    private Subject<string> fadeName;

    /// <summary>
    /// フォーカス状態か
    /// </summary>
    public bool IsFocus {
      // Is true only when the focus animation has left the x scale at exactly 1.75.
      get { return animFocus.transform.localScale.x == 1.75f; }
    }

    private bool IsShowWearing {
      get {
        if (tabCategory.Current != null) {
          selectedCategoryTab = tabCategory.Current as TabGroupCellController;
          return selectedCategoryTab.CurrentIndex.key == "all-wearing";
        }
        return false;
      }
    }

    /// <summary>
    /// 最初に選べるアイテム(マスタの初期選択肢)
    /// </summary>
    private List<InitialChoiceModel> atomList {
      get { return ApplicationMonoBehaviour<ServerMasterManager>.Instance.InitialChoice; }
    }

    private void Start() {
      SingletonMonoBehaviour<CameraMoveManager>.Instance.stopCameraMove = true;
      btnReset.SetAction(btn_OnClickReset);
      // Submits the manekin's current, edited outfit, not the fetched default.
      btnNext.SetAction(_ => createPanel.Create(manekin.outfit, () => fsm.GoNext(), OnError));
      btnBack.SetAction(_ => ApplicationMonoBehaviour<SceneManager>.Instance.Back());
    }

    protected override IEnumerator EndOfInitialize() {
      // アイテムセットからデフォルトのマネキンを取得して呼び出し
      var itemIds = atomList.ConvertAll<long>(m => m.ItemId);
      var manager = ApplicationMonoBehaviour<ServerMasterManager>.Instance;
      manager.GetItemSetDefaultOutfit(itemIds, (outfit, defaultOutfit, binary) => {
        this.outfit = outfit;
        this.defaultOutfit = defaultOutfit;
        this.binary = binary;

        // マネキン設定
        ApplicationMonoBehaviour<ManekinManager>.Instance.GetPlayerManekin(content => {
          content.Put(objManekinParent.transform, true);
          manekin = content.TextureController;
          // equiped is assigned last in the nested callbacks, so once it is non-null the outfit,
          // the binary and the manekin reference are already set.
          manekin.InitTutorialManekin(outfit, defaultOutfit, binary);
          equiped = manekin.equipedOwnedIds;
        });
      }, OnError);

      yield return new WaitUntil(() => equiped != null);

      TabTutorialItemController.SetUp(equiped, itemIds);
      itemContainer.Init<TabTutorialItemController>(TabTutorialItemController.itemArgs, itemContainer_OnClick, () => IsIdle);

      // Each arrow gets three predicates: whether it is visible, whether the position is below
      // 1.0, and whether the position is above 0.05.
      arrowItem.Init(() => scrollItem.horizontalScrollbar.gameObject.activeSelf,
        () => scrollItem.horizontalNormalizedPosition < 1.0f,
        () => scrollItem.horizontalNormalizedPosition > 0.05f);
      // The tab arrow is shown only while the tab content is wider than 1081 units.
      arrowTab.Init(() => scrollTab.content.sizeDelta.x > 1081,
        () => scrollTab.horizontalNormalizedPosition < 1.0f,
        () => scrollTab.horizontalNormalizedPosition > 0.05f);

      // 称号表示のFadename
      fadeName = new Subject<string>();
      // A null or empty name fades the label out over 0.5s and keeps its old text. Any other value
      // sets the text and fades in. DOKill stops a half-finished fade before the next one starts.
      fadeName.Subscribe(value => {
          if (string.IsNullOrEmpty(value)) {
            objName.DOKill();
            objName.DOFade(0, 0.5f);
          } else {
            objName.DOKill();
            objName.DOFade(1, 0.5f);
            txtSelected.text = value;
          }
        });

      // 視点変更時の処理
      Observable.EveryUpdate()
        .Where(_ => tabCategory.Current != null)
        .Select(_ => tabCategory.Current)
        .Subscribe(v => {
          // Runs every frame, but each animation plays only on a change: face_focus when the face
          // tab is selected and the view is unfocused, body_focus in the reverse case. AddTo ties
          // the subscription to this object's lifetime.
          if (v.key == "face" && !IsFocus) {
            animFocus.Play("face_focus");
          } else if (v.key != "face" && IsFocus) {
            animFocus.Play("body_focus");
          }
        }).AddTo(this);

      // 初期タブ表示
      var firstTab = tabCategory.tabs.Find(a => a.key == "all");
      // Prefers the "all" tab opened on its "all-all" entry. Without it, the first tab is used, so
      // tabs must not be empty.
      if (firstTab != null) {
        selectedCategoryTab = firstTab as TabGroupCellController;
        selectedCategoryTab.ShowAndSetTab(tabCategory, string.Format("{0}-{1}", "all", "all"));
      } else {
        var id = tabCategory.tabs[0].key;
        tabCategory.SetTab(id);
      }
    }

    protected override IEnumerator EndOfReady() {
      // Clears the animation tracks so that the appearance animation starts from a clean state.
      manekin.Manekin.state.ClearTracks();
      yield return null;
      manekin.AnimationController.SetAnimation("Appeared_Closet", 0, false, () => {
        this.animationEnable = true;
        this.AnimationStop();
      }, false, false);

      yield return null;

      yield return null;
      // The manekin becomes visible two frames after the appearance animation is started.
      manekin.Show = true;
    }

    private void OnIdle() {
      if (!messagePanel.IsComplete()) {
        messagePanel.gameObject.SetActive(true);
        messagePanel.GoNext();
      }
    }

    private void OnFinish() {
      Dictionary<string,object> dictionary = new Dictionary<string, object>();
      dictionary["createdManekin"] = "Created Manekin";
        ApplicationMonoBehaviour<SceneManager>.Instance.Load(SceneManager.SceneName.Preload, dictionary);
    }

    private void btn_OnClickReset(UICommonButton btn) {
      this.fsm.GoBusy();
      this.ResetManekin();
    }
    /// <summary>
    /// The completion callback rebuilds the wearing data and then returns to idle, ending the busy
    /// state set by the reset button.
    /// </summary>
    private void ResetManekin() {
      manekin.InitTutorialManekin(outfit, defaultOutfit, binary, () => {
        this.CreateWearingItems();
        this.fsm.GoIdle();
      });
    }
    private void CreateWearingItems() {
      TabTutorialItemController.SetWearingDictionaries(manekin.outfit, equiped);
    }

    private void itemContainer_OnClick(TabBaseItemController btn) {
      var i = btn as TabTutorialItemController;

      // Busy covers the asynchronous Set or Remove, and both success and failure return to idle.
      this.fsm.GoBusy();
      Action success = () => {
        // Membership is tested again after the change has completed. If the item counts as worn,
        // its name and a pose are shown; otherwise the name fades out and the manekin stands.
        if (equiped.Contains(i.ownedIdentifiedItemId)) {
          fadeName.OnNext(i.master.GetItemName());
          PlayAvatarAnimation(i.itemId);
          
        }else{
          fadeName.OnNext(string.Empty);
          AnimationStop();
        }

        CreateWearingItems();

      
        // The wearing tab is shown again by key so that its list is rebuilt; any other tab is only
        // refreshed.
        if (itemContainer.GetCurrentKey() != "all-wearing") {
          itemContainer.Refresh();
        }else{
          itemContainer.Show("all-wearing");
        }
        this.fsm.GoIdle();
      };
      Action<Exception> failer = _ => {
        this.fsm.GoIdle();
      };

      // Toggles the item: a worn item is removed, and any other item is set using its owned id and
      // item id.
      if (equiped.Contains(i.ownedIdentifiedItemId)) {
        manekin.Remove(i.ownedIdentifiedItemId, success, failer);
      } else {
        manekin.Set(i.ownedIdentifiedItemId, i.itemId, success, failer);
      }
    }
    private void PlayAvatarAnimation(long itemId) {
      if (this.animationEnable) {
        manekin.AnimationController.ShopPosing(itemId);
      }
    }
    private void AnimationStop() {
      if (this.animationEnable) {
        manekin.AnimationController.Stand();
      }
    }
    UserDefaultOutfit CreateDefaultOutfit(UserOutfit outfit) {
      var defaultOutfit = new UserDefaultOutfit();
      defaultOutfit.requiredItems = new List<LayerRequiredItem>();
      foreach (var item in outfit.items) {
        foreach (var layer in DefaultOutfitTargetLayer) {
          if (item.layers.Contains(layer)) {
            var requiredItem = new LayerRequiredItem();
            requiredItem.layer = layer;
            requiredItem.itemId = item.itemId;
            defaultOutfit.requiredItems.Add(requiredItem);
          }
        }
      }
      return defaultOutfit;
    }
    /// <summary>
    /// アバター情報が変更されたか
    /// </summary>
    private bool IsChangeAvatar() {
      return !outfit.IsEquals(manekin.outfit);
    }
  }
}

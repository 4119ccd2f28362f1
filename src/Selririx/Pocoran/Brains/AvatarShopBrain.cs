/*
 * Runs an avatar shop screen where the player tries fashion items on a mannequin, sees each picked
 * item's name fade in, and buys the tried-on set. Start-up goes through BaseBrain's hooks:
 * EndOfInitialize wires the buttons and the name stream, fetches the player mannequin and waits
 * for its equipped ids before building tabs and the item list, then EndOfReady plays the entrance
 * animation. Handlers send events such as "BUSY" or "TAP_BUY" to the state machine and end with
 * GoIdle, because the buttons, tabs and header only accept input while the active state is "Idle".
 * The selected list is shared state: try-ons add to it, resets and finished purchases clear it,
 * and CreateWearingItems pushes it into TabFashionShopItemController's static wearing data before
 * the list is refreshed.
 */
using System;
using System.Collections;
using System.Collections.Generic; 
using UniRx;
using DG.Tweening;
using Selririx.Framework;
using Selririx.Pocoran.Controller;
using Selririx.Pocoran.Dao;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Managers;
using UnityEngine;
using UnityEngine.UI;

namespace Selririx.Pocoran.Brains
{
    public class AvatarShopBrain : BaseBrain<AvatarShopBrain>
    {
        public TabGroupController tabCategory;
        TabGroupCellController selectedCategoryTab;
        public TabLineItemContainerController itemContainer;
        public CommonHeader header;
        public ArrowObjectController arrowItem;
        public ScrollRect scrollItemContainer;
        public UIImageButton btnReset;
        public UIImageButton btnRemove;
        public UIImageButton btnBuy;
        public CanvasGroup objName;
        public Text txtSelected;
        public ManekinTextureController manekin;
        public GameObject objManekinParent;
        public TextPopup buyEndPopupPrefab;
        private Dictionary<string, List<Dictionary<string, object>>> itemArgs = new Dictionary<string, List<Dictionary<string, object>>>();
        /// <summary>
        /// Resources path of the purchase confirmation popup. It is a public field, so a value
        /// serialized on the component replaces this initializer.
        /// </summary>
        public String POPUP_CONFIRM_PATH = "Prefabs/Popup/FashionShopConfirmPopup";

        private List<FashionItemShowcase> fashionItemShowcase;

        private List<OwnedFashionItem> ownedFashionItem;
        private List<UserOutfit> outfit;
        private UserOutfit currentOutfit;

        private Dictionary<long, OwnedFashionItem> fashionItemMap = new Dictionary<long, OwnedFashionItem>();
        public Animation unbuyableText;

        /// <summary>
        /// Owned ids the mannequin has on, taken from manekin.equipedOwnedIds. EndOfInitialize
        /// waits until this is non-null.
        /// </summary>
        private List<long> equiped;

        /// <summary>
        /// Items tried on but not yet bought, kept unique by itemId through AddSelected. Buy is
        /// enabled only while this list is non-empty.
        /// </summary>
        public List<FashionItem> selected = new List<FashionItem>();

        /// <summary>
        /// Stays false until the entrance animation ends, so AnimationStop and PlayAvatarAnimation
        /// cannot cut that animation short.
        /// </summary>
        private bool animationEnable;

        private string _parent = "all";
        private string _name = "new";
        /// <summary>
        /// Motion data built from the current outfit by CreateWearingItems and read by
        /// PlayAvatarAnimation.
        /// </summary>
        private Dictionary<string, ManekinMotionModel> motionContext = new Dictionary<string, ManekinMotionModel>();

        Subject<string> fadeName;

        /// <summary>
        /// Used as the input guard given to the header, tabs, item container and buttons.
        /// </summary>
        public bool IsIdle
        {
            get
            {
                return base.fsm.ActiveStateName == "Idle";
            }
        }

        /// <summary>
        /// Caches the current tab cell in selectedCategoryTab as a side effect. It is true only
        /// when that cell's current key is "all-wearing", and false when no tab is current.
        /// </summary>
        bool IsShowWearing{
            get{
                if(tabCategory.Current != null)
                {
                    selectedCategoryTab = tabCategory.Current as TabGroupCellController;
                    return selectedCategoryTab.CurrentIndex.key == "all-wearing";
                }
                return false;
            }
        }

        /// <summary>
        /// Stops camera movement. If no scene is current, it registers an AvatarShop scene with an
        /// empty info dictionary, and it hooks FinalizeScene to the scene's end.
        /// </summary>
        void Start()
        {
            SingletonMonoBehaviour<CameraMoveManager>.Instance.stopCameraMove = true;
            header.Init(OnBack, () => IsIdle);

            if (SceneManager.Instance.currentScene == null)
            {
                var scene = new SceneManager.Scene();
                scene.sceneName = SceneManager.SceneName.AvatarShop;
                scene.info = new Dictionary<string, object>();
                SceneManager.Instance.currentScene = scene;
            }

            SceneManager.Instance.SetSceneEndCallback(FinalizeScene);
        }

        /// <summary>
        /// Disposes the UI controls when the scene ends. OnDisable below only releases their
        /// images.
        /// </summary>
        void FinalizeScene()
        {
            tabCategory.Dispose();
            btnBuy.Dispose();
            btnRemove.Dispose();
            btnReset.Dispose();
            header.Dispose();
        }

        void OnDisable()
        {
            tabCategory.ReleaseImages();
            btnBuy.ReleaseImages();
            btnRemove.ReleaseImages();
            btnReset.ReleaseImages();
            header.ReleaseImages();
        }

        protected override IEnumerator EndOfInitialize()
        {
            btnBuy.SetAction(OnBuyClick, CanBuyClick);
            btnReset.SetAction(OnAvatarClick, CanAvatarClick);
            btnRemove.SetAction(OnBeginnerClick, CanBeginnerClick);

            // 選んだアイテムの名前
            fadeName = new Subject<string>();
            // Every name goes straight to OnNameChaned, which fades the label in or out.
            fadeName.Subscribe(OnNameChaned).AddTo(this);
            // The throttle fires only after two seconds with no new name. For example, names sent
            // at t=0 and t=1 give a single fade-out at t=3.
            fadeName.Throttle(TimeSpan.FromSeconds(2)).Subscribe(OnNameComplete).AddTo(this);

            outfit = ApplicationMonoBehaviour<UserDataManager>.Instance.GetOutfit();
            // The callback parents the mannequin under objManekinParent, reads its equipped ids
            // and dresses it in saved outfit 0.
            ApplicationMonoBehaviour<ManekinManager>.Instance.GetPlayerManekin(a =>
            {
                a.Put(objManekinParent.transform, true, null, 0);
                manekin = a.TextureController;
                equiped = manekin.equipedOwnedIds;
                LoadOutfit(0, null);
            });
            // Polls once per frame until the callback above sets equiped. The shop setup below
            // needs those ids.
            while (equiped == null)
            {
                yield return null;
            }

            // ショップの品揃えをタブごとに
            fashionItemShowcase = ServerMasterManager.Instance.GetFashionItemShowcase();
            TabFashionShopItemController.Setup(equiped, fashionItemShowcase);
            tabCategory.Init(() => IsIdle);
            itemContainer.Init<TabFashionShopItemController>(TabFashionShopItemController.itemArgs, OnItemClick, () => IsIdle);
            // Opens the "all" tab first.
            tabCategory.SetTab("all");
        }

        /// <summary>
        /// 選んだアイテムを試着する
        /// </summary>
        void OnItemClick(TabFashionShopItemController item)
        {
            FashionItem shopItem = item.GetShopItem();
            // Null items and items whose itemId is already selected are ignored.
            if (shopItem == null || IsSameItemSelected(shopItem))
            {
                return;
            }
            // "BUSY" makes every IsIdle guard reject input until manekin.Set calls back. On error
            // the selection is left as it was.
            fsm.SendEvent("BUSY");
            manekin.Set(item.ownedIdentifiedItemId, item.itemId, () =>
            {
                AddSelected(shopItem);
                fadeName.OnNext(shopItem.GetName());
                PlayAvatarAnimation(item.itemId);
                CreateWearingItems();
                itemContainer.Refresh();
                GoIdle();
            }, error => GoIdle());
        }

        #region IReadyState
        protected override IEnumerator EndOfReady()
        {
            manekin.Manekin.state.ClearTracks();
            yield return null;
            // When this animation ends, posing is enabled and the mannequin switches to its stand
            // pose.
            manekin.AnimationController.SetAnimation("Appeared_Gacha&Shop", 0, false, new Action(() =>
            {
                animationEnable = true;
                AnimationStop();
            }));
            yield return null;
            yield return null;
            manekin.Show = true;
        }

        #endregion
        #region IneIdle : BaseState

        /// <summary>
        /// Rebuilds the wearing data and the list each time Idle is entered, then makes sure the
        /// mannequin is visible.
        /// </summary>
        void OnIdle()
        {
            CreateWearingItems();
            itemContainer.Refresh();
            manekin.Show = true;
        }

        #endregion

        #region back
        void OnBack()
        {
            SceneManager.Instance.Back();
        } 
        #endregion

        #region CreateAvatar

        void OnSetBeginnerAvatar()
        {
            // An empty name fades the label out.
            fadeName.OnNext(string.Empty);
            AnimationStop();
            manekin.RemoveAll(() =>
            {
                selected.Clear();
                CreateWearingItems();
                itemContainer.Refresh();
                
                // Re-shows the "all-wearing" tab so it lists the stripped outfit.
                if(IsShowWearing){
                    itemContainer.Show("all-wearing");
                }
                GoIdle();
            }, (error) =>
            {
                // If loading fails, a cover popup appears, and both closing it and tapping the
                // cover return to Idle.
                SingletonMonoBehaviour<PopupManager>.Instance.CreateBasicCoverPopup(
                    "読み込みに失敗しました", () => GoIdle(), new BasicPopup.ButtonInfo[]{
                    new BasicPopup.ButtonInfo(BasicPopup.ButtonType.CLOSE, () => GoIdle())
                });
            });
        }

        /// <summary>
        /// Discards the try-ons and dresses the mannequin back in currentOutfit, which LoadOutfit
        /// set to saved outfit 0 at start-up.
        /// </summary>
        void OnLoadAvatar(){
            fadeName.OnNext(string.Empty);
            AnimationStop();
            selected.Clear();
            manekin.InitPlayer(currentOutfit, () =>
            {
                CreateWearingItems();
                itemContainer.Refresh();
                
                if(IsShowWearing){
                    itemContainer.Show("all-wearing");
                }
                GoIdle();
            });
        }

        void OnLoadBuyFashionShop()
        {
            header.Refresh();

            // Shows a cover keyed by this object's name. Every exit path hides it again.
            PopupCover.Instance.Show(this.name);
            // Cancel path: return to Idle and hide the cover.
            var negative = new Action(() =>
            {
                GoIdle();
                PopupCover.Instance.Hide(name);
            });

            Action<List<FashionItem>> onComplete =
                (items) =>
                {
                    header.Refresh();
                    // Sums the diamond cost and groups items by shopItemId. Each entry starts at
                    // quantity 0 and is incremented once per item. For example, two items with
                    // shopItemId 5 at 10 each and one with id 7 at 30 give a total of 50 and
                    // entries {5: qty 2, 7: qty 1}.
                    long totalDiamond = 0L;
                    var purchaseItems = new Dictionary<long, ShopRequestDao.ShopPurchaseItem>();
                    foreach (var item in items)
                    {
                        totalDiamond += item.requirement.diamond;
                        ShopRequestDao.ShopPurchaseItem purchaseItem = null;
                        var shopItemId = item.shopItemId;
                        if (!purchaseItems.TryGetValue(shopItemId, out purchaseItem))
                        {
                            purchaseItem = new ShopRequestDao.ShopPurchaseItem(item, 0);
                            purchaseItems.Add(shopItemId, purchaseItem);
                        }
                        purchaseItem.quantity++;
                    }
                    if (!ApplicationMonoBehaviour<UserDataManager>.Instance.IsEnoughDiamond(totalDiamond))
                    {
                        // On a shortage, the popup's positive action reopens this whole purchase
                        // flow and its negative action cancels.
                        SingletonMonoBehaviour<PurchaseManager>.Instance.ShowDiamondShortPopup(() => OnLoadBuyFashionShop(), negative);
                    }
                    else
                    {
                        // Purchase takes an array, so the grouped entries are copied out of the
                        // dictionary.
                        var purchaseItemArray = new ShopRequestDao.ShopPurchaseItem[purchaseItems.Values.Count];
                        purchaseItems.Values.CopyTo(purchaseItemArray, 0);
                        SingletonMonoBehaviour<ShopManager>.Instance.Purchase(
                            purchaseItemArray,
                            () => 
                            {
                                header.Refresh();
                                // Despite its name, this clears the selection, rebuilds the list,
                                // returns to Idle, then sends "TAP_LOAD_AVATAR" and hides the
                                // cover. It serves as both non-first popup actions and as the
                                // cover-click action.
                                Action noop = () =>
                                {
                                    selected.Clear();
                                    CreateWearingItems();
                                    if(itemContainer.IsWearing){
                                        itemContainer.Show("all-wearing");
                                    }
                                    else
                                    {
                                        itemContainer.Refresh();
                                    }
                                    GoIdle();
                                    fsm.SendEvent("TAP_LOAD_AVATAR");
                                    PopupCover.Instance.Hide(name);
                                };
                                TextPopup popup = SingletonMonoBehaviour<PopupManager>.Instance.Create<TextPopup>(buyEndPopupPrefab, null);
                                popup.SetText("購入が完了しました。\nお着がえページに移動しますか？");
                                // The first action leaves for the AvatarItem scene and hides the
                                // cover without a name.
                                popup.SetAction(() =>
                                {
                                    ApplicationMonoBehaviour<SceneManager>.Instance.Load(SceneManager.SceneName.AvatarItem, new Dictionary<string, object>());
                                    PopupCover.Instance.Hide();
                                }, noop, noop);
                                popup.SetCoverClickedAction(noop);
                                popup.Open();
                            }, null, null
                        );
                    }
                };

            var confirmPopupPref = Resources.Load<FashionShopConfirmPopupController>(POPUP_CONFIRM_PATH);
            var confirmPopup = SingletonMonoBehaviour<PopupManager>.Instance.Create<FashionShopConfirmPopupController>(confirmPopupPref, null);
            // The popup receives the live selected list and calls onComplete with the items to
            // buy.
            confirmPopup.Init(selected, onComplete, negative);
        }

        #endregion

        #region LoadOutfit

        void LoadOutfit(int index, Action onComplete)
        {
            // index must fall inside the outfit list, or the indexer throws.
            currentOutfit = this.outfit[index];
            manekin.InitPlayer(currentOutfit, onComplete);
        }

        #endregion
        
        #region お着がえワールド管理

        /// <summary>
        /// Create Wearing Items
        /// </summary>
        void CreateWearingItems()
        {
            // Hands the try-ons, the mannequin's outfit and the equipped ids to the item
            // controller, then rebuilds motionContext for that outfit.
            TabFashionShopItemController.SetWearingDictionaries(selected, manekin.outfit, equiped);
            motionContext = manekin.AnimationController.CreateShopMotionContext(manekin.outfit);
        }

        #endregion

        #region Utility

        /// <summary>
        /// Animation Stop
        /// </summary>
        void AnimationStop()
        {
            if (animationEnable)
            {
                manekin.AnimationController.Stand();
            }
        }

        /// <summary>
        /// もし、各種モーションが含まれるなら、Idleでなく、そのモーションを始める
        /// Play Avatar Animation
        /// </summary>
        /// <param name="itemId">Item identifier.</param>
        void PlayAvatarAnimation(long itemId)
        {
            if (animationEnable)
            {
                manekin.AnimationController.ShopPosing(itemId, motionContext);
            }
        }

        /// <summary>
        /// Go to Idle State
        /// </summary>
        void GoIdle()
        {
            fsm.SendEvent("IDLE");
        }

        /// <summary>
        /// Whether an item with the same id is already selected
        /// </summary>
        /// <param name="item">Item.</param>
        private bool IsSameItemSelected(FashionItem item)
        {
            // TrueForAll returns true on an empty list, so nothing counts as a duplicate when no
            // item is selected.
            if (selected.TrueForAll((a) => a.itemId != item.itemId))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Items the selected object.
        /// </summary>
        /// <param name="item">Item.</param>
        private void AddSelected(FashionItem item)
        {
            if (!IsSameItemSelected(item))
            {
                selected.Add(item);
            }
        }

        #endregion


        /// <summary>
        /// The button handlers only send events. The matching Can* methods keep them disabled
        /// outside Idle.
        /// </summary>
        private void OnBeginnerClick(UIImageButton btn)
        {
            fsm.SendEvent("TAP_SET_BEGINER");
        }

        private bool CanBeginnerClick()
        {
            return IsIdle;
        }

        void OnAvatarClick(UIImageButton btn)
        {
            fsm.SendEvent("TAP_LOAD_AVATAR");
        }

        private bool CanAvatarClick()
        {
            return IsIdle;
        }

        void OnBuyClick(UIImageButton btn)
        {
            fsm.SendEvent("TAP_BUY");
        }

        private bool CanBuyClick()
        {
            // Buy also requires at least one tried-on item.
            return IsIdle && selected.Count > 0;
        }

        private bool IsShowReset()
        {
            // True while the horizontal scrollbar's object is active.
            return scrollItemContainer.horizontalScrollbar.gameObject.activeSelf;
        }

        private bool IsShowRight()
        {
            // True unless the list is scrolled fully right, at a normalized position of 1.
            return scrollItemContainer.horizontalNormalizedPosition < 1;
        }

        private bool IsShowLeft()
        {
            // True unless the list is scrolled fully left, at a normalized position of 0.
            return scrollItemContainer.horizontalNormalizedPosition > 0;
        }
        
        void OnNameChaned(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                // Kills any running tween first so the new fade does not fight an old one. Empty
                // or null fades out over half a second.
                objName.DOKill();
                objName.DOFade(0, .5f);
            }
            else
            {
                objName.DOKill();
                objName.DOFade(1, .5f);
                // The text is set as the fade-in starts.
                txtSelected.text = value;
            }
        }

        void OnNameComplete(string value)
        {
            // Fades the label out after two quiet seconds without killing other tweens first.
            objName.DOFade(0, .5f);
        }
    }
}

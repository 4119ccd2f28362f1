/*
 * Runs a recycle screen where the user fills two slots with owned fashion or interior items and
 * submits them together in a recycle gacha request. Awake reads the default item type from the
 * scene info and sets up the name toast; EndOfInitialize shows the matching table; EndOfReady
 * wires the buttons and opens that table. Picking a row opens a confirm popup whose action fills
 * whichever slot `isFirstItemActive` points at. Executing checks that both rarities match,
 * confirms, sends the request, consumes the two items and plays the result animation. When the
 * animation ends, the table is reopened, which empties both slots. The slot models, bundle ids,
 * active-slot flag and `currentItemTableController` are shared by all these steps.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Selririx.Pocoran.Controller;
using Selririx.Pocoran.Controller.Gift;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Dao;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Model.Gift;
using Selririx.Pocoran.Utils;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Selririx.Pocoran.Brains
{
    public class GachaRecycleBrain : BaseBrain<GachaRecycleBrain>
    {
        private const long IGNORE_OWNED_ITEM_ID = -1;
        /// <summary>
        /// Key into the scene info dictionary. PackSceneParam writes it and Awake reads it; the
        /// stored value must be a bool because Awake unboxes it with a cast.
        /// </summary>
        private const string PARAM_DEFAULT_IS_FASION = "GachaRecycleBrain$PARAM_DEFAULT_IS_FASION";
        private const string POPUP_EXEC_CONFIRM_PATH = "Prefabs/Popup/GachaRecycleExecConfirmPopup";

        [SerializeField]
        private GameObject MainObj;
        
        [SerializeField]
        private CommonHeader header;
        [SerializeField]
        private Sprite titleLabelBGActive;
        [SerializeField]
        private Sprite titleLabelBGInActive;
        [SerializeField]
        private CanvasGroup selectedItemNameToastObj;

        [SerializeField]
        private Text selectedItemNameToastTxt;
        
        [SerializeField]
        private UIImageButton switchItemTypeButton;
        
        [SerializeField]
        private Sprite switchItemTypeFashion;
        
        [SerializeField]
        private Sprite switchItemTypeInterior;
        
        [SerializeField]
        private Image firstItemTitleBGImage;
        
        [SerializeField]
        private Image firstItemFrameImage;
        
        [SerializeField]
        private Image secondItemTitleBGImage;
        
        [SerializeField]
        private Image secondItemFrameImage;
        
        [SerializeField]
        private FashionItemTableController fashionItemTableController;
        
        [SerializeField]
        private InteriorItemTableController interiorItemTableController;

        [SerializeField]
        private UIImageItem firstItemImage;
        
        [SerializeField]
        private UICommonButton firstItemBGBtn;
        
        [SerializeField]
        private Image firstItemGuideImage;
        
        [SerializeField]
        private UIImageItem secondItemImage;
        
        [SerializeField]
        private UICommonButton secondItemBGBtn;
        
        [SerializeField]
        private Image secondItemGuideImage;

        /// <summary>
        /// Materials in the two slots. The exec button is enabled only while both are non-null, and
        /// SetUnselectFirstItem/SetUnselectSecondItem reset them to null.
        /// </summary>
        private GiftItemModel selectedFirstItemModel;
        
        private GiftItemModel selectedSecondItemModel;
        
        private string initialCategoryName = "all";
        
        private string initialSubCategoryName = "new";

        private ItemTableController currentItemTableController;
        
        private TextureCache texCache;

        /// <summary>
        /// Bundle ids returned by LoadDispFromItemMaster for each slot's image. Each is bound to
        /// the current ItemContainer and unbound when that slot takes a new item; the fields
        /// themselves are not reset when a slot is cleared.
        /// </summary>
        private string selectedFirstItemBundleId;
        
        private string selectedSecondItemBundleId;
        
        private bool isFasionItemDefault = true;
        
        /// <summary>
        /// Chooses which slot the next confirmed pick fills: true means the first slot. A pick does
        /// not flip it, so repeated picks keep replacing the same slot.
        /// </summary>
        private bool isFirstItemActive = true;

        [SerializeField]
        private UICommonButton execGachaBtn;

        [SerializeField]
        private Image execGachaImage;
        
        [SerializeField]
        private GameObject emptyMessageNode;
        
        [SerializeField]
        private GachaRecycleAnimationController recycleAnimController;
        
        /// <summary>
        /// Passed to header.Init in Start as its second argument, together with the back action.
        /// </summary>
        public bool IsIdle
        {
            get
            {
                return fsm.ActiveStateName == "Idle";
            }
        }
        
        protected override void Awake()
        {
            base.Awake();

            // Added at runtime so OnDestroy can call ClearAll on this instance.
            texCache = gameObject.AddComponent<TextureCache>();

            fadeName = new Subject<string>();

            // Each non-empty name stops any running fade, fades the toast in and sets its text; an
            // empty name fades it out at once. Throttle passes a value only after 2 seconds
            // without a newer one, so the toast fades out 2 s after the last name. Example: names
            // at t=0 and t=1 give a single fade-out at t=3.
            fadeName
                .Do(_ =>
                {
                    if (string.IsNullOrEmpty(_))
                    {
                        selectedItemNameToastObj.DOKill();
                        selectedItemNameToastObj.DOFade(.0f, .5f);
                    }
                    else
                    {
                        selectedItemNameToastObj.DOKill();
                        selectedItemNameToastObj.DOFade(1.0f, .5f);
                        selectedItemNameToastTxt.text = _;
                    }
                })
                .Throttle(TimeSpan.FromSeconds(2))
                .Subscribe(_ => selectedItemNameToastObj.DOFade(.0f, .5f))
                .AddTo(gameObject);

            // With no current scene, or no info on it, isFasionItemDefault keeps its initial true,
            // so the fashion table opens first.
            Dictionary<string, object> sceneInfo = null;
            if (SceneManager.Instance.currentScene != null)
            {
                sceneInfo = SceneManager.Instance.currentScene.info;
            }
            object isFasionName;
            if (sceneInfo != null)
            {
                if (sceneInfo.TryGetValue(PARAM_DEFAULT_IS_FASION, out isFasionName))
                {
                    // An entry that is not a bool makes this unboxing cast throw
                    // InvalidCastException.
                    isFasionItemDefault = (bool) isFasionName;
                }
            }

            emptyMessageNode.SetActive(false);
        }
        
        private void Start()
        {
            CameraMoveManager.Instance.stopCameraMove = true;
            
            // The back tap only sends TAP_BACK to the state machine; the header also gets IsIdle
            // as a predicate.
            header.Init(() => { fsm.SendEvent("TAP_BACK"); }, () => IsIdle);
        }
        
        protected override IEnumerator EndOfInitialize()
        {
            // Both tables are subscribed because either one can be on screen. The empty message
            // shows whenever the newly chosen tab has zero lines.
            fashionItemTableController.OnTabChangedAsObservable
                .Subscribe(itemContainer => { emptyMessageNode.SetActive(itemContainer.currentLineCount == 0); })
                .AddTo(gameObject);
            interiorItemTableController.OnTabChangedAsObservable
                .Subscribe(itemContainer => { emptyMessageNode.SetActive(itemContainer.currentLineCount == 0); })
                .AddTo(gameObject);

            fashionItemTableController.gameObject.SetActive(isFasionItemDefault);
            interiorItemTableController.gameObject.SetActive(!isFasionItemDefault);

            // Stays disabled until SetExecGachaBtn finds both slots filled.
            execGachaBtn.btn.interactable = false;
            
            UpdateItemActiveState();

            yield return base.EndOfInitialize();
        }

        protected override IEnumerator EndOfReady()
        {
            switchItemTypeButton.OnClickedAsObservable
                .Subscribe(btn =>
                {
                    // Switching goes through SetItemTableController, which empties both slots, so
                    // a confirmation is asked for only when at least one slot holds an item.
                    if(selectedFirstItemModel != null || selectedSecondItemModel != null)
                    {
                        ShowConfirmCommonPopup("内容を破棄して\n切り替えますか？", ToggleSwitchPresentType);
                    }
                    else
                    {
                        ToggleSwitchPresentType();
                    }
                })
                .AddTo(gameObject);

            // When the first slot is active, tapping it clears it; otherwise the tap only makes it
            // active and keeps its item. The second slot button below works the other way round: a
            // tap while the first slot is active switches to the second, and a tap while the
            // second is active clears it.
            firstItemBGBtn.OnClickedAsObservable
                .Subscribe(btn =>
                {
                    if (isFirstItemActive)
                    {
                        SetUnselectFirstItem();
                    }
                    else
                    {
                        SetFirstItemActive();
                    }
                    
                    SetExecGachaBtn();
                })
                .AddTo(gameObject);
            
            secondItemBGBtn.OnClickedAsObservable
                .Subscribe(btn =>
                {
                    if (isFirstItemActive)
                    {
                        SetSecondItemActive();
                    }
                    else
                    {
                        SetUnselectSecondItem();
                    }
                    
                    SetExecGachaBtn();
                })
                .AddTo(gameObject);

            execGachaBtn.OnClickedAsObservable
                .Subscribe(btn =>
                {
                    // Reached only while the button is interactable, which means both models are
                    // set. On a rarity mismatch an OK popup returns to idle and no request is
                    // made.
                    if(selectedFirstItemModel.Item.rarity != selectedSecondItemModel.Item.rarity)
                    {
                        PopupManager.Instance.CreateBasicPopup("★の数が違うアイテムが\n設定されています", GoIdle, new BasicPopup.ButtonInfo(BasicPopup.ButtonType.OK_ORANGE, GoIdle, true));
                    }
                    else
                    {
                        // The confirm popup is given ExecRecycleGacha and GoIdle as callbacks,
                        // along with both selected models.
                        var res = Resources.Load<GachaRecycleExecConfirmPopupController>(POPUP_EXEC_CONFIRM_PATH);                    
                        var popup = PopupManager.Instance.Create(res);
                        popup.SetInfo(ExecRecycleGacha, GoIdle, selectedFirstItemModel, selectedSecondItemModel);
                    }
                })
                .AddTo(gameObject);

            // 最初の一覧を開く
            SetItemTableController(isFasionItemDefault ? (ItemTableController)fashionItemTableController : interiorItemTableController);

            yield return base.EndOfReady();
        }

        /// <summary>
        /// Removes the popup cover registered under this object's name.
        /// </summary>
        private void OnIdle()
        {
            PopupCover.Instance.Hide(name);
        }

        private void SetFirstItemActive()
        {
            isFirstItemActive = true;
            UpdateItemActiveState();
        }

        private void SetSecondItemActive()
        {
            isFirstItemActive = false;
            UpdateItemActiveState();
        }

        /// <summary>
        /// Dismissing the popup and pressing cancel both return to idle; only the OK button runs
        /// okAction.
        /// </summary>
        private void ShowConfirmCommonPopup(string message, Action okAction)
        {
            PopupManager.Instance.CreateBasicPopup(
                message,
                GoIdle,
                new BasicPopup.ButtonInfo(BasicPopup.ButtonType.CANCEL, GoIdle),
                new BasicPopup.ButtonInfo(BasicPopup.ButtonType.OK_ORANGE, okAction)
            );
        }

        /// <summary>
        /// The state machine goes busy before the request. If the request fails, the error callback
        /// returns it to idle; on success the path continues through OnRecycleGachaResultReceieved.
        /// The owned ids are sent as first slot, then second slot.
        /// </summary>
        private void ExecRecycleGacha()
        {
            fsm.GoBusy();
            var req = new GachaRecycleResultDao ();

            List<long> ownedItemIds = new List<long> {
                selectedFirstItemModel.OwnedItemId,
                selectedSecondItemModel.OwnedItemId
            };

            req.Request(
                ownedItemIds,
                OnRecycleGachaResultReceieved,
                _ => {
                        GoIdle();
                    },
                null,
                null);
        }

        /// <summary>
        /// The models must still be set at this point, because they supply both the consumed ids
        /// here and the item ids for the animation. They are cleared only after the animation ends,
        /// when the table is reopened.
        /// </summary>
        private void OnRecycleGachaResultReceieved(GachaIdentifiedPrizeResult prize)
        {
            OwnedItemManager.Instance.ConsumeIdentifyIdItem(
                new List<long>
                {
                    selectedFirstItemModel.OwnedItemId,
                    selectedSecondItemModel.OwnedItemId
                }
            );

            UserDataManager.Instance.Invalidate();

            PlayRecycleGachaAnim(prize);
        }

        private void PlayRecycleGachaAnim(GachaIdentifiedPrizeResult prize)
        {
            // A fresh copy of the animation prefab is created for each run, and the main UI is
            // hidden while it plays. GoIdle and OnAnimationEndTapped are handed to Play as its
            // callbacks.
            GachaRecycleAnimationController anim = Instantiate<GachaRecycleAnimationController>(recycleAnimController);
            MainObj.SetActive(false);
            anim.Play(selectedFirstItemModel.Item.GetItemId(), selectedSecondItemModel.Item.GetItemId(), prize, GoIdle,
                OnAnimationEndTapped);
        }

        private void OnAnimationEndTapped()
        {
            // Reopening the same controller goes through the full teardown in
            // SetItemTableController. That clears the bindings and selections, empties both slots
            // and disables the exec button.
            MainObj.SetActive(true);
            SetItemTableController(currentItemTableController);
        }
        
        private void OnBack()
        {
            // Asks for confirmation before leaving only if at least one slot holds an item.
            if(selectedFirstItemModel != null || selectedSecondItemModel != null)
            {
                ShowConfirmCommonPopup("内容を破棄して\nリサイクルガチャを中止しますか？", SceneManager.Instance.Back);
            }
            else
            {
                SceneManager.Instance.Back();
            }
        }

        /// <summary>
        /// Always returns false after showing the popup, and so does OnSelectInteriorItem.
        /// </summary>
        private bool OnSelectFasionItem(GachaRecycleTabFashionItemController item)
        {
            ShowItemSetConfirmPopup(item.itemId, item.GetSelectableItem(), item.IsGiftRecieved);
            return false;
        }

        private bool OnSelectInteriorItem(GachaRecycleTabInteriorItemController item)
        {
            ShowItemSetConfirmPopup(item.GetItemId(), item.GetSelectableItem(), item.IsGiftRecieved);
            return false;
        }

        /// <summary>
        /// The model is built right away, but the slots change only when the popup action runs.
        /// Example: the first slot holds A and the user confirms B. A's bundle id is unbound, B's
        /// image is loaded and its id bound, A's owned id is removed from the table's selection and
        /// B's is added. The container is then refreshed and B's name is toasted.
        /// </summary>
        private void ShowItemSetConfirmPopup(long itemId, long ownedItemId, bool isGiftRecieved)
        {
            GiftItemModel newSelectItem = new GiftItemModel(itemId, ownedItemId, isGiftRecieved);

            var popup = GiftItemSelectPopup.ShowPopup(() => { });
            popup.SetAction(() =>
            {
                string beforeBundleId = null;
                GiftItemModel beforeItemModel = null;
                if (isFirstItemActive)
                {
                    if (selectedFirstItemBundleId != null)
                    {
                        currentItemTableController.ItemContainer.RemoveBindBundleId(selectedFirstItemBundleId);
                    }

                    selectedFirstItemBundleId = firstItemImage.LoadDispFromItemMaster(itemId);
                    currentItemTableController.ItemContainer.AddBindBundleId(selectedFirstItemBundleId);

                    beforeItemModel = selectedFirstItemModel;
                    selectedFirstItemModel = newSelectItem;

                    ToggleFirstItemGuideState(false);
                }
                else
                {
                    if (selectedSecondItemBundleId != null)
                    {
                        currentItemTableController.ItemContainer.RemoveBindBundleId(selectedSecondItemBundleId);
                    }

                    selectedSecondItemBundleId = secondItemImage.LoadDispFromItemMaster(itemId);
                    currentItemTableController.ItemContainer.AddBindBundleId(selectedSecondItemBundleId);

                    beforeItemModel = selectedSecondItemModel;
                    selectedSecondItemModel = newSelectItem;

                    ToggleSecondItemGuideState(false);
                }

                if (beforeBundleId != null)
                {
                    currentItemTableController.ItemContainer.SetBindBundleIds(new List<string> {beforeBundleId});
                }

                if (beforeItemModel != null)
                {
                    currentItemTableController.RemoveSelected(beforeItemModel.OwnedItemId);
                }

                currentItemTableController.AddSelected(ownedItemId);

                currentItemTableController.ItemContainer.Refresh();

                fadeName.OnNext(newSelectItem.Item.GetItemName());
                
                SetExecGachaBtn();
            });

            popup.SetConfirmMessage("このアイテムをリサイクルガチャの\n素材に設定しますか？");
            popup.SetInfo(newSelectItem);
        }

        /// <summary>
        /// The button is enabled only when both slots are filled; clearing either slot disables it
        /// again.
        /// </summary>
        private void SetExecGachaBtn()
        {
            execGachaBtn.btn.interactable = selectedFirstItemModel != null && selectedSecondItemModel != null;
        }

        private void GoIdle()
        {
            fsm.SendEvent("IDLE");
        }
        
        /// <summary>
        /// Anything other than the fashion controller, including null, leads to the fashion table.
        /// </summary>
        private void ToggleSwitchPresentType()
        {
            if (currentItemTableController == fashionItemTableController)
            {
                SetItemTableController(interiorItemTableController);
            }
            else
            {
                SetItemTableController(fashionItemTableController);
            }
        }

        private void SetItemTableController(ItemTableController controller)
        {
            // Tears down the old table before opening the new one: its bindings are emptied, its
            // selection cleared and the table closed.
            if (currentItemTableController != null)
            {
                currentItemTableController.ItemContainer.SetBindBundleIds(new List<string>());
                currentItemTableController.ClearSelected();
                currentItemTableController.Close();
            }
            
            // Each table opens with category "all" and sub-category "new". The switch button then
            // shows the sprite of the other item type.
            if (controller == fashionItemTableController)
            {
                currentItemTableController = fashionItemTableController;
                fashionItemTableController.Open<GachaRecycleTabFashionItemController>(true,
                    initialCategoryName,
                    initialSubCategoryName,
                    OnSelectFasionItem,
                    new GachaRecycleTabFashionItemController.FashionRecycleItemTableInfo()
                );

                switchItemTypeButton.imgButton.sprite = switchItemTypeInterior;
            }
            else
            {
                currentItemTableController = interiorItemTableController;
                interiorItemTableController.Open<GachaRecycleTabInteriorItemController>(true,
                    initialCategoryName,
                    initialSubCategoryName,
                    OnSelectInteriorItem,
                    new GachaRecycleTabInteriorItemController.InteriorRecycleItemTableInfo()
                );
                
                switchItemTypeButton.imgButton.sprite = switchItemTypeFashion;
            }

            // By this point currentItemTableController already refers to the new table. Any
            // RemoveSelected calls from the unselect steps therefore go to the new table, while
            // the old one was cleared above.
            SetFirstItemActive();
            SetUnselectFirstItem();
            SetUnselectSecondItem();
            SetExecGachaBtn();
        }

        private void SetUnselectFirstItem()
        {
            // The table's selection is touched only when the slot holds an item. The image is
            // blanked and the guide shown in every case.
            if (selectedFirstItemModel != null)
            {
                currentItemTableController.RemoveSelected(selectedFirstItemModel.OwnedItemId);
                currentItemTableController.ItemContainer.Refresh();
            }

            firstItemImage.SetSpriteImage(null);

            selectedFirstItemModel = null;

            ToggleFirstItemGuideState(true);
        }
        
        private void SetUnselectSecondItem()
        {
            if (selectedSecondItemModel != null)
            {
                currentItemTableController.RemoveSelected(selectedSecondItemModel.OwnedItemId);
                currentItemTableController.ItemContainer.Refresh();
            }
            
            secondItemImage.SetSpriteImage(null);
            
            selectedSecondItemModel = null;

            ToggleSecondItemGuideState(true);
        }

        /// <summary>
        /// The active slot gets the active title background and a visible frame, and the other slot
        /// gets the inactive background and a hidden frame.
        /// </summary>
        private void UpdateItemActiveState()
        {
            firstItemTitleBGImage.sprite = isFirstItemActive ? titleLabelBGActive : titleLabelBGInActive;
            secondItemTitleBGImage.sprite = isFirstItemActive ? titleLabelBGInActive : titleLabelBGActive;

            firstItemFrameImage.enabled = isFirstItemActive;
            secondItemFrameImage.enabled = !isFirstItemActive;
        }

        private void ToggleFirstItemGuideState(bool isActive)
        {
            firstItemGuideImage.gameObject.SetActive(isActive);
        }
        
        private void ToggleSecondItemGuideState(bool isActive)
        {
            secondItemGuideImage.gameObject.SetActive(isActive);
        }

        /// <summary>
        /// Created in Awake and drives the name toast; ShowItemSetConfirmPopup pushes the chosen
        /// item's name into it.
        /// </summary>
        private Subject<string> fadeName; 
        
        private void OnDestroy()
        {
            texCache.ClearAll();
        }

        /// <summary>
        /// Writes the flag into the given dictionary, replacing any earlier value, and returns that
        /// same instance. Awake reads it back through the same key.
        /// </summary>
        public static Dictionary<string, object> PackSceneParam(Dictionary<string, object> sceneParams, bool isFasionItem)
        {
            sceneParams[PARAM_DEFAULT_IS_FASION] = isFasionItem;
            return sceneParams;
        }
    }
}

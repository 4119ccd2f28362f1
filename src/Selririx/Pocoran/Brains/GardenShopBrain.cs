/*
 * Builds and runs the garden shop screen: it gathers the showcase lists that are active now, sorts
 * their items into recommend, building, decoration and event groups, hands them to the tab item
 * controller and chooses the opening tab and scroll position. A tap on any item stores the tapped
 * controller in selectItem and sends TapItem to the state machine. The state-machine handlers open
 * the confirm popup, run the purchase through ShopManager and then show the story or load the
 * garden edit scene. While tutorial 101 sits between steps 1010003 and 1010005, item 400002 is
 * moved to the front and all input except the tutorial targets is blocked.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using UniLinq;
using Selririx.Pocoran;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Controller;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Dao;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Utils;
using Selririx.Framework;
using Selririx.Pocoran.Models.GardenShop;
using Selririx.Pocoran.Manager;

namespace Selririx.Pocoran.Brains
{
    public partial class GardenShopBrain : BaseBrain<GardenShopBrain>
    {
        public Selririx.Pocoran.Controller.TabGroupController tabs;
        public Selririx.Pocoran.Controller.TabLineItemContainerController itemContainer;
        public Selririx.Pocoran.Controller.RecommendContainerController recommendContainer;
        public Selririx.Pocoran.Controller.TabItemCellController eventTab;

        public Selririx.Pocoran.Controllers.Common.CommonHeader header;

        //ポップアップ
        public GardenShopConfirmPopupController confirmPopupPrefab;
        public ConsumeItemMoveableItemPopupController movePopupPrefab;
        public Selririx.Pocoran.Controllers.Common.TextPopup buyEndPopupPrefab;
        public Selririx.Pocoran.Controllers.Shop.OverMessage overMessagePrefab;

        /// <summary>
        /// Set only by the tap callback and read by the popup, purchase-success and scene-load
        /// handlers, so those handlers need a tap to have happened first.
        /// </summary>
        private TabGardenShopItemController selectItem;
        /// <summary>
        /// Assigned in EndOfReady when the tutorial highlights the first cell, and read in
        /// UpdateTutorial at step 1010005.
        /// </summary>
        private TabBaseItemController tutorialChair;

        /// <summary>
        /// Recorded during initialisation so UpdateTutorial can send the story key itself when item
        /// 400002 cannot be bought.
        /// </summary>
        private bool isNotBuyableTutorialChair = false;

        private void Start()
        {
            SingletonMonoBehaviour<CameraMoveManager>.Instance.stopCameraMove = true;
            SceneManager.Instance.SetSceneEndCallback(FinalizeScene);
            // The tabs and the header only react while the state machine is idle, so taps during a
            // popup or purchase are ignored.
            this.tabs.Init(() => this.fsm.IsIdle());
            this.header.Init(this.OnBack, () => this.fsm.IsIdle());
        }

        /// <summary>
        /// Registered as the scene-end callback in Start; it disposes what OnDisable only unloads
        /// images for.
        /// </summary>
        private void FinalizeScene()
        {
            this.tabs.Dispose();
            this.eventTab.Dispose();

            this.header.Dispose();
        }
        private void OnDisable()
        {
            this.tabs.ReleaseImages();
            this.eventTab.ReleaseImages();

            this.header.ReleaseImages();
        }

        override protected IEnumerator EndOfInitialize()
        {
            List<GardenShopItem> shopItems = new List<GardenShopItem>();
            // The current time must be ready before any showcase period check, because every list
            // below is filtered by it.
            yield return new WaitUntil(() => DateTimeManager.Instance.InitTime);
            DateTime now = DateTimeManager.Instance.GetNow();

            // Find keeps only the first showcase whose period contains now, and it returns null
            // when none does, so each group may add nothing.
            GardenShopItemShowcase recommendList = ServerMasterManager.Instance.GetRecommendGardenShopItemShowcase().Find((a) => a.IsPeriod(now));
            if (recommendList != null && recommendList.shopItems != null) {
                shopItems.AddRange(recommendList.shopItems);
            }

            GardenShopItemShowcase buildingList = ServerMasterManager.Instance.GetGardenItemShowcase().Find((a) => a.IsPeriod(now));
            if (buildingList != null && buildingList.shopItems != null)
            {
                // During the tutorial, item 400002 is moved to the front of the building items so
                // it lands in the first cell, which EndOfReady highlights.
                if (IsTutorialRunning())
                {
                    List<GardenShopItem> buildingItems = new List<GardenShopItem>();

                    //掃除道具 ID:400002
                    GardenShopItem chairItem = buildingList.shopItems.Where((i) => i.itemId == 400002).First();
                    this.isNotBuyableTutorialChair = !chairItem.IsBuyable();
                    buildingItems.Add(chairItem);

                    foreach (GardenShopItem item in buildingList.shopItems) {
                        if (item.itemId != 400002)
                            buildingItems.Add(item);
                    }
                    shopItems.AddRange(buildingItems);
                }
                else
                {
                    shopItems.AddRange(buildingList.shopItems);
                }
            }


            GardenShopItemShowcase decoratingList = ServerMasterManager.Instance.GetGardeningItemShowcase().Find((a) => a.IsPeriod(now));
            if (decoratingList != null && decoratingList.shopItems != null)
            {
                shopItems.AddRange(decoratingList.shopItems);
            }

            GardenShopItemShowcase athleticsList = ServerMasterManager.Instance.GetAthleticsItemShowcase().Find((a) => a.IsPeriod(now));
            if (athleticsList != null && athleticsList.shopItems != null)
            {
                shopItems.AddRange(athleticsList.shopItems);
            }

            GardenShopItemShowcase eventList = ServerMasterManager.Instance.GetGardenShopEventItemShowcase().Find((a) => a.IsPeriod(now));
            if (eventList != null && eventList.shopItems != null)
            {
                shopItems.AddRange(eventList.shopItems);
            }

            string selectedTabKey = null;
            bool selectedTabIsEvents = false;
            int selectedItemContainerIndex = 0;
            int tabIndex = 0;
            // The concatenated list is split by kind; the third group passed to Setup later is
            // always empty.
            List<GardenShopItem> recommendItems = new List<GardenShopItem>(), buildingTabItems = new List<GardenShopItem>(), decorationItems = new List<GardenShopItem>(), eventItems = new List<GardenShopItem>();

            // tabIndex counts only items of a known kind. Example: RECOMMEND, then BUILDING with
            // endDatetime and population set, gives tabIndex 0 and then 1, so the selected index
            // becomes 1 and the building key is chosen.
            foreach (GardenShopItem shopItem in shopItems)
            {
                bool tabSettingSucceeded = true;
                ItemModel.ItemKind kind = GardenShopItem.ParseToKind(shopItem.itemKind);
                switch (kind)
                {
                    case ItemModel.ItemKind.RECOMMEND:
                        recommendItems.Add(shopItem);
                        break;
                    case ItemModel.ItemKind.DECORATION:
                    case ItemModel.ItemKind.BUILDING:
                        (kind == ItemModel.ItemKind.BUILDING ? buildingTabItems : decorationItems).Add(shopItem);

                        // Only the first building or decoration item with both an end date and a
                        // population sets the key, because the key is then no longer null.
                        if (MathUtils.Nonnull(shopItem.endDatetime) && MathUtils.Nonnull(shopItem.population) && selectedTabKey == null) {
                            selectedTabKey = kind == ItemModel.ItemKind.BUILDING ? TabGardenShopItemController.BuildingKey : TabGardenShopItemController.UpgrandingKey;
                            selectedItemContainerIndex = tabIndex;
                        }
                        break;
                    case ItemModel.ItemKind.EVENT:
                        eventItems.Add(shopItem);

                        // The key stays null when events are chosen, so each later event item
                        // moves the index again until a timed building or decoration item sets a
                        // key.
                        if (selectedTabKey == null)
                        {
                            selectedTabIsEvents = true;
                            selectedItemContainerIndex = tabIndex;
                        }
                        break;
                    default:
                        tabSettingSucceeded = false;
                        break;
                }
                // Items whose kind cannot be parsed are left out of every group and do not advance
                // the index.
                if (tabSettingSucceeded) tabIndex++;
            }
            TabGardenShopItemController.Setup(buildingTabItems, decorationItems, new List<GardenShopItem>(), recommendItems, eventItems);
            // Both containers share this callback, so a tap in either list goes through the same
            // state-machine path.
            Action<TabGardenShopItemController> onTap = (btn) => { this.selectItem = btn; this.fsm.TapItem(); };
            this.itemContainer.Init<TabGardenShopItemController>(TabGardenShopItemController.itemArgs, onTap, null);
            this.recommendContainer.Init<TabGardenShopItemController>(TabGardenShopItemController.recommendItemArgs, onTap, null);

            // The tutorial tab takes priority, then events, then the timed item's tab; with none
            // of these the tab group keeps its own default.
            if (IsTutorialRunning())
            {
                this.tabs.SetTab("building");
            }
            else if (selectedTabIsEvents)
            {
                this.tabs.SetTab("event");
            }
            else if (selectedTabKey != null)
            {
                this.tabs.SetTab(selectedTabKey);
            }

            this.itemContainer.Index = selectedItemContainerIndex;

        }

        override protected IEnumerator EndOfReady()
        {
            // The tutorial lookups below read cells from the container, so they wait until it has
            // finished initialising.
            yield return new WaitUntil(this.itemContainer.IsInit);

            if (IsTutorialRunning())
            {
                UnityEngine.SceneManagement.Scene activeScene = UnityEngine.SceneManagement.SceneManager.GetActiveScene();
                // First throws when the active scene has no root object named CommonCanvas, so the
                // tutorial path depends on it.
                Transform commonCanvas = activeScene.GetRootGameObjects().Where((g) => g.name == "CommonCanvas").First().transform;
                Transform panel = commonCanvas.FindChild("UICanvas/Low/Panel");
                Transform lineItemContainer = panel.FindChild("GardenShopTabGroup/LineItemContainerVertical");
                // Scrolling is disabled so the highlighted first cell stays under the tutorial
                // finger.
                lineItemContainer.GetComponent<ScrollRect>().enabled = false;

                // Raycasts are turned off for the whole canvas, then turned back on for only the
                // finger objects and one target.
                Tutorial.SetRaycastAndColor(false, commonCanvas, null, false);
                foreach (KeyValuePair<NaviComponent, NaviFingerBase> finger in SingletonMonoBehaviour<TutorialFingerManager>.Instance.fingers)
                {
                    Tutorial.SetRaycastAndColor(true, finger.Value.transform, null, false);
                }

                if (Tutorial.Is(101L, 1010005L, Tutorial.Operator.Equal))
                {
                    RectTransform backButtonTransform = this.header.GetComponent<CommonHeader>().btnBack.transform;
                    Tutorial.SetRaycastAndColor(true, backButtonTransform, null, false);
                }
                else
                {
                    // The first cell of the first line is highlighted; it holds item 400002
                    // because of the reordering done during initialisation.
                    this.tutorialChair = this.itemContainer.GetLine(0).GetItem(0);
                    Tutorial.SetRaycastAndColor(true, this.tutorialChair.transform, null, false);
                }
            }
        }

        /// <summary>
        /// True only strictly between steps 1010003 and 1010005, so both end steps count as not
        /// running.
        /// </summary>
        public bool IsTutorialRunning()
        {
            return Tutorial.Is(101L, 1010003L, Tutorial.Operator.Greater) &&
                   Tutorial.Is(101L, 1010005L, Tutorial.Operator.Less);
        }


        /// <summary>
        /// At 1010005 the highlight moves from the first cell to the back button; tutorialChair
        /// must already have been set in EndOfReady.
        /// </summary>
        public void UpdateTutorial()
        {
            if (Tutorial.Is(101L, 1010004L, Tutorial.Operator.Equal))
            {
                if (this.isNotBuyableTutorialChair)
                {
                    TutorialStoryManager.Instance.ReceiveNormalStoryKey("get:400002", () => { });
                }
            }
            else if (Tutorial.Is(101L, 1010005L, Tutorial.Operator.Equal))
            {
                RectTransform backButtonTransform = this.header.GetComponent<CommonHeader>().btnBack.transform;
                Tutorial.SetRaycastAndColor(true, backButtonTransform, null, false);
                Tutorial.SetRaycastAndColor(false, tutorialChair.transform, null, false);
            }
        }

        /// <summary>
        /// Returning to idle refreshes the cells, so bought or sold-out states show, and removes
        /// the cover.
        /// </summary>
        private void OnIdle()
        {
            this.itemContainer.Refresh();
            PopupCover.Instance.Hide();
        }


        private void OnShowItemPopup()
        {
            // The confirm popup gets FindItem for required items, the purchase call for buying,
            // and a cancel that returns to idle.
            PopupManager.Instance.Create<GardenShopConfirmPopupController>(this.confirmPopupPrefab)
                .Init(this.selectItem.GetShopItem(), this.FindItem, this.OnConnectByItemAPI, () => this.fsm.GoIdle());
        }

        private void OnBack()
        {
            SceneManager.Instance.Back();
        }
        
        /// <summary>
        /// The move popup is enabled only when the time fetch succeeds, the item has a placement
        /// and that placement is in period; on a time error it is disabled and its action reopens
        /// the confirm popup.
        /// </summary>
        private void FindItem(Models.RequiredItem item)
        {
            DateTimeManager.Instance.GetTime((now) =>
            {
                ItemModelAvailable model = ServerMasterManager.Instance.GetItemModel<ItemModelAvailable>(item.itemId);
                PlacementModel placement = model.GetPlacement();

                PopupManager.Instance.Create<Selririx.Pocoran.Controller.ConsumeItemMoveableItemPopupController>(this.movePopupPrefab)
                    .Init(item.itemId, () =>
                    {
                        placement.MoveScene(model.GetItemKind(), now, model.GetItemId());

                    }, OnShowItemPopup, placement != null && placement.IsPeriod(now)
                    );

            }, (error) =>
            {
                PopupManager.Instance.Create<Selririx.Pocoran.Controller.ConsumeItemMoveableItemPopupController>(this.movePopupPrefab)
                        .Init(item.itemId, () =>
                        {
                            this.OnShowItemPopup();

                        }, OnShowItemPopup, false);
            });
        }

        private void OnConnectByItemAPI(ShopRequestDao.ShopPurchaseItem shopPurchaseItem)
        {
            // On success the header and both containers are refreshed before Positive, so the next
            // state sees updated counts; the response callback is ignored.
            SingletonMonoBehaviour<ShopManager>.Instance.Purchase(shopPurchaseItem, 
                    () =>
                    {
                        this.header.Refresh();
                        this.itemContainer.Refresh();
                        this.recommendContainer.Refresh();

                        // 購入成功
                        this.fsm.Positive();
                    },
                    (error) =>
                    {
                        // 購入失敗(連打防止のためpositiveは送らない)
                        this.fsm.GoIdle();
                    },
                    (res) => { }
                );
        }

        private void OnShowSuccessPopup()
        {
            // 連打防止ポップアップを非表示にする
            PopupCover.Instance.Hide(this.name);

            // The story key is built from the bought item's id, and the state goes back to idle
            // only after the story callback runs.
            TutorialStoryManager.Instance.ReceiveNormalStoryKey("get:" + this.selectItem.GetShopItem().itemId, () =>
            {
                this.fsm.GoIdle();
            });
        }

        private void OnLoadGardenItemSetScene()
        {
            Dictionary<string, object> sceneValues = new Dictionary<string, object>();
            // With no master model, the edit scene loads with an empty value dictionary.
            ItemModel model = this.selectItem.master;
            if (model != null)
            {
                long itemId = this.selectItem.itemId;
                List<OwnedIdentifiedItem> list = ApplicationMonoBehaviour<OwnedItemManager>.Instance.GetUnusedIdentifiedItems(itemId);
                // The last unused identified copy is used, so the list must hold at least one
                // entry, or indexing at Count minus 1 throws.
                OwnedIdentifiedItem ownedIdenditfiedItem = list[list.Count - 1];
                sceneValues["id"] = ownedIdenditfiedItem.id;
                sceneValues["itemId"] = ownedIdenditfiedItem.itemId;
                sceneValues["shop"] = true;
            }

            PopupCover.Instance.Hide();
            SceneManager.Instance.Load(SceneManager.SceneName.GardenEdit, sceneValues);
        }
    }
}

/*
 * Runs the interior item shop screen: it collects every interior showcase and every recommended
 * showcase whose period contains now, marks which items came from the first showcase, and sets up
 * the item and recommend containers. It then opens the tab of the first buyable item, or a
 * fallback tab. A tap stores the tapped controller and sends TapItem. The state-machine handlers
 * check the diamond balance, confirm, purchase through ShopManager and load the room edit scene
 * with the newest unused copy.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Selririx.Pocoran;
using Selririx.Framework;
using Selririx.Pocoran.Controller;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Dao;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Utils;

namespace Selririx.Pocoran.Brains
{
    public class InteriorItemShopBrain : BaseBrain<InteriorItemShopBrain>
    {
        /// <summary>
        /// Every interior showcase active at initialisation, in master order; the first entry also
        /// fills the hasItems flags.
        /// </summary>
        private List<InteriorItemShowcase> interiorItemShowcase;
        private List<InteriorItemShowcase> recommendItemShowcase;

        public Selririx.Pocoran.Controller.TabLineItemContainerController itemContainer;
        public Selririx.Pocoran.Controller.RecommendContainerController recommendContainer;
        public Selririx.Pocoran.Controller.TabGroupController tabCategory;

        public Selririx.Pocoran.Controllers.Common.CommonHeader header;

        public Selririx.Pocoran.Controller.InteriorShopConfirmPopupController buyPopupPrefab;
        public Selririx.Pocoran.Controllers.Common.TextPopup movePopup;

        /// <summary>
        /// Set by the shared tap callback and read by the diamond check, the popups, the purchase
        /// and the scene load.
        /// </summary>
        private TabInteriorShopItemController tappedButton;
        private string _parent;
        private string _name;

        /// <summary>
        /// Used by the tab group and the header to block input unless the state machine is in the
        /// state named Idle.
        /// </summary>
        public bool IsIdle
        {
            get { return this.fsm.ActiveStateName == "Idle"; }
        }

        void Start()
        {
            SingletonMonoBehaviour<CameraMoveManager>.Instance.stopCameraMove = true;
            SceneManager.Instance.SetSceneEndCallback(FinalizeScene);
            this.tabCategory.Init(() => IsIdle);
            this.header.Init(() => SceneManager.Instance.Back(), () => IsIdle);
        }

        private void FinalizeScene()
        {
            this.tabCategory.Dispose();

            this.header.Dispose();
        }
        private void OnDisable()
        {
            this.tabCategory.ReleaseImages();

            this.header.ReleaseImages();
        }

        override protected IEnumerator EndOfInitialize()
        {
            List<InteriorItem> ownedItems = new List<InteriorItem>();
            List<InteriorItem> itemVal = new List<InteriorItem>();
            List<InteriorItem> recommend = new List<InteriorItem>();

            yield return new WaitUntil(() => DateTimeManager.Instance.InitTime);
            DateTime now = DateTimeManager.Instance.GetNow();
            
            // FindAll keeps every active showcase, unlike the garden shop, which keeps only the
            // first.
            this.interiorItemShowcase = ServerMasterManager.Instance.GetInteriorItemShowcase().FindAll((a) => a.IsPeriod(now));
            int cnt = this.interiorItemShowcase.Count;
            for(int i = 0 ; i < cnt ; ++i){
                InteriorItemShowcase showcase = this.interiorItemShowcase[i];

                // Only the first active showcase fills ownedItems; all showcases fill itemVal.
                if(i == 0){
                    ownedItems.AddRange(showcase.shopItems);
                }
                itemVal.AddRange(showcase.shopItems);
            }

            this.recommendItemShowcase = ServerMasterManager.Instance.GetRecommendedInteriorItemShowcase().FindAll((a) => a.IsPeriod(now));
            cnt = this.recommendItemShowcase.Count;
            for (int i = 0; i < cnt; ++i)
            {
                InteriorItemShowcase showcase = this.recommendItemShowcase[i];
                recommend.AddRange(showcase.shopItems);
            }
            
            foreach (InteriorItem interiorItem in itemVal)
            {
                // Each item is flagged true when it appears in the first showcase; an item shared
                // by several showcases keeps the last value written, which is still true.
                TabInteriorShopItemController.hasItems[interiorItem] = ownedItems.IndexOf(interiorItem) > -1;
            }
            TabInteriorShopItemController.Setup(this.interiorItemShowcase, this.recommendItemShowcase);
            Action<TabInteriorShopItemController> onTap = (btn) => { this.tappedButton = btn; this.fsm.TapItem(); };
            this.itemContainer.Init<TabInteriorShopItemController>(TabInteriorShopItemController.itemArgs, onTap, null);
            this.recommendContainer.Init<TabInteriorShopItemController>(TabInteriorShopItemController.recommendItemArgs, onTap, null);

            bool hasPurchaseableItem = false;
            int selectedIndex = 0;
            for (int i = 0; i < itemVal.Count; i++)
            {
                InteriorItem interiorItem = itemVal[i];

                // The flag stops later matches, so the first buyable item picks both the tab and
                // the container index. Example: items A not buyable, B buyable, C buyable gives
                // index 1.
                if (interiorItem.IsBuyable() == true && hasPurchaseableItem == false)
                {
                    this.tabCategory.SetTab(interiorItem.GetCategory());
                    selectedIndex = i;
                    hasPurchaseableItem = true;
                }
            }
            
            if (hasPurchaseableItem == false)
            {
                // With nothing buyable, a tab whose key equals _parent is opened on _name;
                // otherwise the first tab opens, which requires at least one tab.
                TabBaseCellController findTab = this.tabCategory.tabs.Find(a => a.key == this._parent);
                if (findTab != null)
                {
                    TabGroupCellController fi = findTab as TabGroupCellController;
                    fi.ShowAndSetTab(this.tabCategory, this._name);
                }
                else
                {
                    this.tabCategory.SetTab(this.tabCategory.tabs[0].key);
                }
            }
            this.itemContainer.Index = selectedIndex;
        }

        private void OnIdle()
        {
            PopupCover.Instance.Hide();
        }

        /// <summary>
        /// The header is refreshed first, so the shown balance matches the check; Negative is sent
        /// when diamonds are short and Positive otherwise.
        /// </summary>
        private void OnCheckDiamond()
        {
            this.header.Refresh();

            long targetDiamond = this.tappedButton.GetShopItem().GetDiamond();

            if (!UserDataManager.Instance.IsEnoughDiamond(targetDiamond))
            {
                this.fsm.Negative();
            }
            else
            {
                this.fsm.Positive();
            }
        }

        private void OnShowBuyPopup()
        {
            PopupManager.Instance.Create<InteriorShopConfirmPopupController>(this.buyPopupPrefab)
                .Init(this.tappedButton.GetShopItem(), () => { this.fsm.Positive(); }, () => { this.fsm.GoIdle(); });
        }

        private void OnShowDiamondShortPopup()
        {
            // Both popup choices simply return to idle.
            SingletonMonoBehaviour<PurchaseManager>.Instance.ShowDiamondShortPopup(() => { this.fsm.GoIdle(); }, () => { this.fsm.GoIdle(); });
        }

        private void OnShowMovePopup()
        {
            this.header.Refresh();
            TextPopup popup = PopupManager.Instance.Create<TextPopup>(this.movePopup);
            // Positive continues to the next state, while the other two actions and a click on the
            // cover return to idle.
            popup.SetAction(() => { this.fsm.Positive(); }, () => { this.fsm.GoIdle(); }, () => { this.fsm.GoIdle(); });
            popup.SetCoverClickedAction(() => { this.fsm.GoIdle(); });
            popup.Open();
        }

        private void OnConnectBuyInteriorItemAPI()
        {
            // A single unit of the tapped item is bought; success sends Positive and any error
            // sends Negative.
            ShopRequestDao.ShopPurchaseItem shopPurchaseItem = new ShopRequestDao.ShopPurchaseItem(this.tappedButton.GetShopItem(), 1);
            ShopManager.Instance.Purchase(shopPurchaseItem, 
                ()=> {this.fsm.Positive();}, 
                (ex) => {this.fsm.Negative();});
        }

        private void OnLoadInteriorSetScene()
        {
            Dictionary<string, object> sceneValues = new Dictionary<string, object>();
            long itemId = this.tappedButton.itemId;
            List<OwnedIdentifiedItem> list = ApplicationMonoBehaviour<OwnedItemManager>.Instance.GetUnusedIdentifiedItems(itemId);
            // The newest unused copy is taken, so the purchase must have left at least one unused
            // entry, or indexing at Count minus 1 throws.
            OwnedIdentifiedItem ownedIdenditfiedItem = list[list.Count - 1];
            sceneValues["id"] = ownedIdenditfiedItem.id;
            sceneValues["itemId"] = ownedIdenditfiedItem.itemId;
            sceneValues["shop"] = true;

            PopupCover.Instance.Hide();
            SceneManager.Instance.Load(SceneManager.SceneName.RoomEdit, sceneValues);
        }
    }
}

/*
 * Tapping a shop item puts the state machine into busy, stores the item in selectItem and opens
 * the exchange confirmation popup. In that popup, confirming returns to idle and passes the
 * purchase and selectItem to OnConnectByItemAPI, and cancelling just returns to idle. Tapping a
 * required material calls FindItem, which opens a move popup. That popup's back action calls
 * OnShowItemPopup again, so selectItem must still hold the tapped item when it runs.
 */
using Selririx.Framework;
using Selririx.Pocoran.Common;
using Selririx.Pocoran.Controller;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Dao;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Utils;

namespace Selririx.Pocoran.Brains {
    public partial class LikeLevelShopBrain {
        /// <summary>
        /// Holds the item between the tap and every reopening of the confirm popup, including the
        /// one that comes back from the move popup.
        /// </summary>
        private ShopItem selectItem;

        /// <summary>
        /// 商品をタップ: 交換確認ポップアップを出す
        /// </summary>
        private void OnShopItemClick(LikeLevelShopItemContainerController container, ShopItem shopItem) {
            // Busy is set before the popup opens, and each popup path sets idle again before it
            // continues.
            fsm.GoBusy();
            selectItem = shopItem;
            OnShowItemPopup();
        }

        private void OnShowItemPopup() {
            SingletonMonoBehaviour<PopupManager>.Instance.Create<GardenShopConfirmPopupController>(confirmPopupPrefab)
                .Init(selectItem, FindItem, purchase => { fsm.GoIdle(); OnConnectByItemAPI(purchase, selectItem); }, () => fsm.GoIdle());
        }

        /// <summary>
        /// 必要な素材をタップ: 素材の入手先へ移動するポップアップを出す
        /// </summary>
        private void FindItem(RequiredItem item) {
            // The current time is fetched first because placement.IsPeriod(now) decides the
            // popup's last argument and MoveScene needs the same time.
            DateTimeManager.Instance.GetTime(now => {
                ItemModelAvailable model = ServerMasterManager.Instance.GetItemModel<ItemModelAvailable>(item.itemId);
                PlacementModel placement = model.GetPlacement();

                SingletonMonoBehaviour<PopupManager>.Instance.Create<ConsumeItemMoveableItemPopupController>(movePopupPrefab)
                    .Init(item.itemId, () => {
                        // Runs only when the popup invokes this action, and it uses the same time
                        // value that was checked for the period.
                        placement.MoveScene(model.GetItemKind(), now, model.GetItemId());
                    }, OnShowItemPopup, placement != null && placement.IsPeriod(now));
            }, error => {
                // If the time request fails, the move popup still opens with false as its last
                // argument, and both actions just reopen the confirm popup.
                SingletonMonoBehaviour<PopupManager>.Instance.Create<ConsumeItemMoveableItemPopupController>(movePopupPrefab)
                    .Init(item.itemId, OnShowItemPopup, OnShowItemPopup, false);
            });
        }
    }
}

/*
 * Looks up a shop item that is currently on sale and opens a purchase confirmation popup for it.
 * Show searches the athletics showcase and ShowGarden searches the garden showcase. Both first
 * fetch the current time and take the first showcase whose period contains it, then find the item
 * by id. When no showcase or item matches, no popup is made and onError runs. The two methods
 * differ in how purchase results and cancellation are routed to the caller's callbacks.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;

using DG.Tweening;
using Selririx.Framework;
using Selririx.Pocoran.Controllers;
using Selririx.Pocoran.Dao;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Managers.Outing;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models.GardenShop;

namespace Selririx.Pocoran.Controller {
    /// <summary>
    /// おでかけ画面 - ショップ画面
    /// </summary>
	public class OutingShopController : Selririx.Framework.CustomMonoBehaviour {
		[SerializeField]
		GardenShopConfirmPopupController confirmPopup;
		/// <summary>
		/// おでかけのショップを表示する
		/// </summary>
		/// <param name="itemId">Item identifier.</param>
		public void Show (long itemId, Action onComplete = null, Action onError = null) {
			ApplicationMonoBehaviour<DateTimeManager>.Instance.GetTime((now) => {
				// Find returns the first showcase in period, so if periods overlap, the earlier
				// entry in the master list wins.
				var show = ApplicationMonoBehaviour<ServerMasterManager>.Instance.GetAthleticsItemShowcase().Find(s => s.IsPeriod(now));
				GardenShopItem item = null;
				if (show != null && show.shopItems != null) {
					item = show.shopItems.FirstOrDefault(i => i.itemId == itemId);
				}
				if (item != null) {
					var cPopup = SingletonMonoBehaviour<PopupManager>.Instance.Create<GardenShopConfirmPopupController>(confirmPopup, null);
					// The confirm callback receives the purchase item built by the popup and sends
					// it to ShopManager. The second callback is the popup's cancel path.
					cPopup.Init(item, null, shopPurchaseItem => {
						SingletonMonoBehaviour<ShopManager>.Instance.Purchase(shopPurchaseItem, () => {
							// Success, purchase error and cancel all end in onComplete here, so a
							// caller of Show can only tell a missing item apart, through onError.
							onComplete.Call();
						}, (e) => {
							onComplete.Call();
						}, (res) => {
						});
					}, () => {
						onComplete.Call();
					});
				} else {
                    onError.Call();
                }
			});
		}

		/// <summary>
		/// 育てる画面からおでかけのショップを表示する
		/// </summary>
		/// <param name="itemId">Item identifier.</param>
		public void ShowGarden (long itemId, Action onComplete, Action onCancel, Action  onError = null, Action<GardenShopConfirmPopupController> popupSetup = null){
			ApplicationMonoBehaviour<DateTimeManager>.Instance.GetTime((now) => {
				GardenShopItem item = null;
				var show = ApplicationMonoBehaviour<ServerMasterManager>.Instance.GetGardenItemShowcase().Find(s => s.IsPeriod(now));
				if (show != null && show.shopItems != null) {
					item = show.shopItems.FirstOrDefault(i => i.itemId == itemId);
				}
				if (item != null) {
					var cPopup = SingletonMonoBehaviour<PopupManager>.Instance.Create<GardenShopConfirmPopupController>(confirmPopup, null);
					cPopup.Init(item, null, shopPurchaseItem => {
						// Unlike Show, a purchase error goes to onError and a cancel goes to
						// onCancel, so the caller can tell the three outcomes apart.
						SingletonMonoBehaviour<ShopManager>.Instance.Purchase(shopPurchaseItem, onComplete, (error) => {
                            onError.Call();
						}, (res) => {
						});
					}, () => {
						onCancel.Call();
					});
					// Runs after Init, so the caller can adjust a popup that is already filled
					// with the item.
					if (popupSetup != null) {
						popupSetup(cPopup);
					}
				} else {
					onError.Call();
                }
			});
		}
	}
}

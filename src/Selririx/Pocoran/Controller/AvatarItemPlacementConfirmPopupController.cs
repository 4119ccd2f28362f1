/*
 * Builds a confirmation popup for one item taken from the server master data. It picks the
 * message, location icon, gray state and positive action from the item's placement type, wires the
 * actions and opens the popup. If the item is not in the master, it calls the cancel action and
 * destroys itself without opening. Gacha and exchange placements also load a banner
 * asynchronously. The first setup and each finished banner load request a panel reposition, which
 * Update applies two frames later from the background height.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Selririx.Pocoran.Controllers;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Model;
using Selririx.Framework;
using Selririx.Pocoran.Managers;

namespace Selririx.Pocoran.Controller
{
	public class AvatarItemPlacementConfirmPopupController : BasePopupWithCover {

		public ImageSelector imgIcon;
		public UIImageItem imgItem;

		public Button button;
		public Text mainText;
		public Text subText;

		public UIImageItem BannerImage;
		public GameObject BannerSpace;
		public RectTransform transPanel;
		public RectTransform transBg;
		private int panelSetupFrame = 0;	// パネルの位置を大きさに合わせて調整するフレームカウンタ

		[SerializeField]
		private Material grayScale;

		public void SetInfo(long itemId, Action onMovedAction, Action cancelAction, DateTime now) {

			ItemModelAvailable master = ApplicationMonoBehaviour<ServerMasterManager>.Instance.GetItemModel<ItemModelAvailable> (itemId);
			if (master == null) {

				if (cancelAction != null) {
					cancelAction ();
				}

				Destroy(gameObject);
				return;
			}

			PlacementModel placement = master.GetPlacement ();
			string itemName = master.GetItemName ();
			string messageText = "こちらは特典のアイテムです。";
			int locationType = 0;
			bool isGray = false;
			// The positive action starts as cancelAction. When the item can't be reached (period
			// over, level below 10, unknown type or null placement), the positive button therefore
			// behaves like cancel. Only reachable cases replace it with moveSceneAction.
			Action action = cancelAction;
			// Nothing in this closure runs until the button is pressed. It disconnects Photon
			// first, then runs onMovedAction, then asks the placement to change scene with the
			// item kind, time and id.
			Action moveSceneAction = () =>
			{
				if (PhotonNetwork.connected)
				{
					PhotonNetwork.Disconnect();
				}

				if (onMovedAction != null)
				{
					onMovedAction();
				}

				placement.MoveScene(master.GetItemKind(), now, itemId);
			};

			// 移動先決定 + プレーメント情報取得（単品）
			if (placement != null) {
				string type = placement.Type;

				if (type != null) {
					// Type maps to icon index: shop 1, gacha 2, exchange 3, anything else 0. For
					// example, "exchange" in period at level 12 gives icon 3, the move action and
					// the exchange banner; the same item at level 9 gives icon 3, gray art and the
					// level message.
					switch (type) {
					case "shop":
						locationType = 1;

						if (placement.IsPeriod (now)) {
							messageText="このアイテムが販売されている、\nお買い物へ移動しますか？";
							action = moveSceneAction;
						} else {
							messageText="このアイテムの販売は、\n終了いたしました。";
							isGray = true;
						}

						break;
					
					case "gacha":
						locationType = 2;

						// Gacha availability is checked against the series period, not the
						// placement period.
						var series = ApplicationMonoBehaviour<ServerMasterManager>.Instance.GetGachaSeriesData (itemId);

						if (series.IsPeriod (now)) {
							messageText="このアイテムが出現する、\nガチャシリーズへ移動しますか？";
							action = moveSceneAction;

							SetupGachaBanner(series.seriesId);
						} else {
							messageText="このアイテムは現在入手できません。";
							isGray = true;
						}

						break;

					case "exchange":
						locationType = 3;

						if (placement.IsPeriod(now)) {
							// 色交換画面へのボタンはレベル10まで開放していない
							long currentLevel = ApplicationMonoBehaviour<UserDataManager>.Instance.GetCurrentLevel().level;
							// The threshold is inclusive, so level 10 already unlocks the move.
							if (currentLevel >= 10) {
								messageText = "このアイテムを入手できる、\n交換シリーズへ移動しますか？";
								action = moveSceneAction;

								SetupExchangeBanner(placement.VendorId);
							} else {
								messageText = "レベル１０になると\n色交換できるようになるよ";
								isGray = true;
							}
						} else {
							messageText="このアイテムは現在入手できません。";
							isGray = true;
						}

						break;
					
					default:
						locationType = 0;
						messageText = "こちらは特典のアイテムです。";
						break;
					}
				}
			}

			mainText.text = itemName;
			subText.text = messageText;
			imgItem.LoadDispFromItemMaster (itemId);
			imgIcon.Set (locationType, true);

			// 非活性アイテムのグレートーン化
			imgItem.spriteImage.material = isGray ? grayScale : null;
			// The icon copies the item's material, so both turn gray together or both fall back to
			// the default (null) material.
			imgIcon.Image.material = imgItem.spriteImage.material;

			if (cancelAction != null) {
				SetCoverClickedAction (cancelAction);
			}

			SetAction(cancelAction, action);

			// Only requests the reposition; Update performs it after Open.
			SetupPanelPos();

			Open ();
		}

		private void SetupGachaBanner(long id)
		{
			var master = ApplicationMonoBehaviour<ServerMasterManager>.Instance.GetGachaSeries().Find(dt => dt.seriesId == id);
			if (master != null) // ガチャシリーズバナー画像セットアップ
			{
				SetupBanner(master.imageUrl);
			}
		}

		private void SetupExchangeBanner(long id)
		{
			var master = ApplicationMonoBehaviour<ServerMasterManager>.Instance.GetItemExchangeSeries().Find(dt => dt.seriesId == id);
			if (master != null) // 交換シリーズバナー画像セットアップ
			{
				SetupBanner(master.imageUrl);
			}
		}

		private void SetupBanner(string url)
		{
			BannerImage.gameObject.SetActive(true);
			// The banner changes the background height, so the panel is re-centred once loading
			// completes.
			BannerImage.LoadFromAssetBundle(url, false, ()=>{
				// 背景の高さ確定後に中央に合わせる
				SetupPanelPos();
			});
			BannerSpace.SetActive(true);
		}

		/// <summary>
		/// パネル要素の位置修正処理。Update 内で実施
		/// </summary>
		private void SetupPanelPos()
		{
			// A value of 2 makes Update apply the position on its second run after this call.
			// Calling again before then restarts the countdown.
			panelSetupFrame = 2;
		}

		/// <summary>
		/// パネル要素の位置セットアップ
		/// </summary>
		private void Update()
		{
			if (panelSetupFrame > 0) {
				panelSetupFrame--;
				if (panelSetupFrame == 0) {
					// パネルの中心座標をずらす
					Vector3 pos = new Vector3 (0.0f, transBg.sizeDelta.y / 2, 0.0f);
					transPanel.localPosition = pos;
				}
			}
		}
	}
}

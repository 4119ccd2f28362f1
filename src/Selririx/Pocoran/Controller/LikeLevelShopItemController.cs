/*
 * Shows one like-level shop item: its image, required items, minimum level, purchases against
 * stock, type and badge icons, and a buy button. SetShopItem is the entry point. For a null item
 * it hides the cell. For the same item with an unchanged enabled state and purchase count it does
 * nothing. Otherwise it rebuilds every element and grays all child graphics when the item can't be
 * bought. Button clicks are emitted on OnClickAsObservable as this controller, so listeners read
 * the item through ShopItem.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

using UniRx;
using MiniJSON;

using UnityEngine.Rendering;
using Selririx.Framework;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Models;


using Selririx.Pocoran.Models.GardenShop;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Utils;



namespace Selririx.Pocoran.Controller
{
	public class LikeLevelShopItemController : MonoBehaviour
	{
		public readonly Subject<LikeLevelShopItemController> OnClickAsObservable = new Subject<LikeLevelShopItemController>();

		[SerializeField] private UIImageItem dispImage;
		/// <summary>
		/// Slots for required items; any slot beyond the item's requirement list is hidden.
		/// </summary>
		[SerializeField] private UIImageItem[] requirementImage = new UIImageItem[4]; // 必要アイテム

		[SerializeField] private Button buyButton;
		[SerializeField] private Text levelText;
		[SerializeField] private Text itemCountText;

		[SerializeField] private ImageSelector typeIconImage;
		[SerializeField] private GameObject specialIconImage;
		[SerializeField] private GameObject evolutionIconImage;
		[SerializeField] private GameObject newIconImage;

		[SerializeField] private Material grayMaterial;

		//以下が使用するデータたち
		[SerializeField] private ShopItem shopItem;

		[SerializeField] private ItemEvolutionTree itemEvolutionTree;

		[SerializeField] private int quantity;//在庫数. 無限の時はｰ1.

		// 表示専用
		[SerializeField] private bool isEnabled;
		private Graphic[] childGraphics;

		/// <summary>
		/// すでに購入しているかどうか
		/// </summary>
		private long purchased;

		public ShopItem ShopItem { get { return shopItem; }}


		public void Awake()
		{
			// AddTo ties the subscription to this GameObject, so it ends when the object is
			// destroyed.
			this.buyButton.OnClickAsObservable().Select (_ => this).Subscribe (this.OnClickAsObservable).AddTo (gameObject);
		}

		//一つずつ作っていく
		public void SetShopItem (bool isEnabled, ShopItem shopItem)
		{
			// A null item hides the cell and clears its stored item, so the next non-null item
			// always gets a full rebuild.
			if (shopItem == null) {
				this.isEnabled = false;
				this.shopItem = null;
				this.gameObject.SetActive (false);
				return;
			}

			// Fast path for a reused cell that shows the same item. It rebuilds only when the
			// effective enabled state or the purchased count changed since the last call.
			if (this.shopItem == shopItem) {
				var imageChanged = false;
				var tmpPurchased = UserDataManager.Instance.GetItemPurchasedCount (shopItem.itemId, shopItem.shopItemId);
				// The parameter is narrowed here so that the comparison uses the same rule as the
				// assignment below.
				isEnabled = isEnabled && shopItem.IsBuyable ();

				imageChanged = isEnabled != this.isEnabled || this.purchased != tmpPurchased;
				if (!imageChanged) {
					return;
				}
			}

			//各プロパティを取る
			this.shopItem = shopItem;
			// A cell is buyable only when its row is enabled and the item itself reports
			// IsBuyable.
			this.isEnabled = isEnabled && shopItem.IsBuyable ();

			Material tmpImageMaterial = null;
			if (!this.isEnabled) {
				// Disabled cells get the gray material. Enabled cells get null, which lets each
				// Graphic fall back to its default material.
				tmpImageMaterial = this.grayMaterial;
			} else {
				tmpImageMaterial = null;
			}

			var itemModel = shopItem.GetItemModel ();

			long levelCapacity = 0L;

			this.itemEvolutionTree = ServerMasterManager.Instance.GetEvolutionTree (shopItem.itemId);

			//必要なアイテムの表示
			//情報を取る
			for(var i=0;i<this.requirementImage.Length;i++)
			{
				// Without a requirement or a required-item list, every slot is hidden.
				if(shopItem.requirement != null && shopItem.requirement.requiredItems != null) {
					if(i < shopItem.requirement.requiredItems.Count) {
						var requireItemId = shopItem.requirement.requiredItems[i].itemId;

						this.requirementImage[i].LoadDispFromItemMaster(requireItemId);
					} else {
						this.requirementImage[i].spriteImage.enabled = false;
					}
				} else {
					this.requirementImage[i].spriteImage.enabled = false;
				}
			}

			levelCapacity = shopItem.requirement != null ? shopItem.requirement.levelCapacity : 0L;
			// A levelCapacity of 0 is shown as level 1: 0 gives "Lv1〜" and 5 gives "Lv5〜".
			this.levelText.text = string.Format("Lv{0}〜", levelCapacity != 0 ? levelCapacity : 1);

			// An item without a current stock counts as unlimited, marked by -1.
			if (shopItem.GetCurrentStock () != null) {
				this.quantity = shopItem.GetCurrentStock ().quantity;
			} else {
				this.quantity = -1;
			}
			purchased = UserDataManager.Instance.GetItemPurchasedCount (shopItem.itemId, shopItem.shopItemId);

			// Example: 3 bought of 10 in stock gives "03/10", and 3 bought with unlimited stock
			// gives "03/∞".
			if (0 <= this.quantity)
				this.itemCountText.text = string.Format ("{0:D2}/{1:D2}", purchased, this.quantity);
			else
				this.itemCountText.text = string.Format ("{0:D2}/∞", purchased);

			//アイコンを作る.
			this.typeIconImage.SetEnable (true); 

			// Badges are cleared before being set from the new item, so a reused cell keeps none
			// from its previous item.
			specialIconImage.SetActive (false);
			//進化アイコン
			this.evolutionIconImage.SetActive (false);

			dispImage.LoadFromAssetBundle (shopItem.GetBundleId (), false, null);

			// The evolution badge shows when the item has an evolution tree with at least one
			// stage.
			evolutionIconImage.SetActive (itemEvolutionTree != null  && !itemEvolutionTree.itemEvolutionStage.IsNullOrEmpty ());
			var item = itemModel as ItemModelTerritory;
			if (item != null) {
				specialIconImage.SetActive (item.HasSpecialDispType ());
			} else {
				specialIconImage.SetActive (false);
			}

			newIconImage.SetActive (false);

			// The cell is turned back on because an earlier null item may have hidden it.
			if (!this.gameObject.activeSelf) {
				this.gameObject.SetActive (true);
			}

			// Each kind selects one frame of the type icon, and Seed and Flower share frame 5. Any
			// other kind leaves the frame as it was.
			switch (itemModel.GetItemKind()) {
			case ItemModel.ItemKind.Avatar:
				this.typeIconImage.Set (0, false);
				break;
			case ItemModel.ItemKind.Interior:
				this.typeIconImage.Set (1, false);
				break;
			case ItemModel.ItemKind.Garden:
				this.typeIconImage.Set (2, false);
				break;
			case ItemModel.ItemKind.Food:
				this.typeIconImage.Set (3, false);
				break;
			case ItemModel.ItemKind.Gardening:
				this.typeIconImage.Set (4, false);
				break;
			case ItemModel.ItemKind.Seed:
			case ItemModel.ItemKind.Flower:
				this.typeIconImage.Set (5, false);
				break;
			case ItemModel.ItemKind.Athletics:
				this.typeIconImage.Set (6, false);
				break;
			case ItemModel.ItemKind.Ticket:
				this.typeIconImage.Set(7, false);
				break;
			default:
				break;
			}

			// The material is applied last, after all child images have been set.
			this.UpdateMaterial(tmpImageMaterial);
		}

		private void UpdateMaterial(Material imageMaterial)
		{
			// Child graphics, inactive ones included, are gathered on the first call and reused on
			// later calls.
			if (this.childGraphics == null || this.childGraphics.Length == 0) {
				//子供全部
				this.childGraphics = this.GetComponentsInChildren<Graphic>(true);
			}

			for (var i = 0; i < this.childGraphics.Length; i++) {
				//同じだったら処理しないで終わる
				if (this.childGraphics [i].material != imageMaterial) {
					this.childGraphics [i].material = imageMaterial;
				}
			}
		}

		//今のところ考えられる配置なし
		private void UpdateViewForAvatar()
		{
			var fashionItem = shopItem as FashionItem;
			if (fashionItem == null) {
				return;
			}
		}

		/// <summary>
		/// Chooses the type icon frame and the badges by garden item category, and hides the type
		/// icon for an item in none of these categories.
		/// </summary>
		private void UpdateViewForGarden()
		{
			var gardenShopItem = this.shopItem as GardenShopItem;

			if (gardenShopItem == null) {
				return;
			}
			if (gardenShopItem.IsGardenItem())
			{
				this.typeIconImage.Set(0, true);
				var itemModel = ServerMasterManager.Instance.GetItemModel<ItemModelTerritory>(gardenShopItem.itemId);
				this.specialIconImage.SetActive(itemModel.HasSpecialDispType());
				this.evolutionIconImage.SetActive(itemModel.IsShinkaItem());

			}
			else if (gardenShopItem.IsGardeningItem())
			{
				this.typeIconImage.Set(1, true);
				this.specialIconImage.SetActive(false);
				this.evolutionIconImage.SetActive(false);
			}
			else if (gardenShopItem.IsAthleticsItem())
			{
				this.typeIconImage.Set(2, true);
				this.specialIconImage.SetActive(false);
				this.evolutionIconImage.SetActive(false);
			}
			else
			{
				this.typeIconImage.SetEnable(false);
			}
		}
	}
}

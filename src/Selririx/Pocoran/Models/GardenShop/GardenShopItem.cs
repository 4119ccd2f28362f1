/*
 * Extends a shop item with a garden shop kind string and read-only views of its end time and
 * stock. It also maps kind strings to tab kinds. population reads the stock picked by
 * GetCurrentStock and gives null when there is none or its quantity is negative.
 */
using System;

using Selririx.Pocoran.Model;

namespace Selririx.Pocoran.Models.GardenShop {
	[Serializable]
	public class GardenShopItem : ShopItem {
		/// <summary>
		/// ショップ上の分類 (building / decoration / event / recommend).
		/// </summary>
		public string itemKind;

		/// <summary>
		/// 公開終了日時 (期間限定でなければ null).
		/// </summary>
		public DateTime? endDatetime {
			get { return EndAt; }
		}

		/// <summary>
		/// 現在の在庫数 (無限なら null).
		/// </summary>
		public long? population {
			get {
				Stock stock = GetCurrentStock();
				return (stock == null || stock.quantity < 0) ? (long?)null : stock.quantity;
			}
		}

		/// <summary>
		/// 分類の文字列をタブ分類に変換する.
		/// </summary>
		public static ItemModel.ItemKind ParseToKind(string kind) {
			// Matching ignores case and treats a null kind as empty, so "Garden" maps to BUILDING
			// and null falls through to Other.
			switch ((kind ?? string.Empty).ToLowerInvariant()) {
				case "building":
				case "garden":
					return ItemModel.ItemKind.BUILDING;
				case "decoration":
				case "gardening":
				case "athletics":
					return ItemModel.ItemKind.DECORATION;
				case "event":
					return ItemModel.ItemKind.EVENT;
				case "recommend":
					return ItemModel.ItemKind.RECOMMEND;
				default:
					return ItemModel.ItemKind.Other;
			}
		}

		/// <summary>
		/// 花壇かどうか.
		/// </summary>
		public bool IsFlowerBed() {
			// Items that are not garden items return false before the territory model is asked.
			if (!IsGardenItem()) {
				return false;
			}
			return GetItemModel<ItemModelTerritory>().IsFlowerBed();
		}
	}
}

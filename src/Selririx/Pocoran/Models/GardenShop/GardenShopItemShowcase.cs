/*
 * Filters a garden shop showcase down to the items whose own IsPeriod window contains the given
 * time, keeping their list order.
 */
using System;
using System.Collections.Generic;

namespace Selririx.Pocoran.Models.GardenShop {
	[Serializable]
	public class GardenShopItemShowcase : Showcase {
		/// <summary>
		/// 在庫アイテムをリスト化したもの
		/// </summary>
		public List<GardenShopItem> shopItems;

		/// <summary>
		/// 期間内のコレクションアイテムを返す。
		/// </summary>
		public List<GardenShopItem> GetShopItems(DateTime now) {
			List<GardenShopItem> res = new List<GardenShopItem>();
			// A null shopItems gives an empty list rather than null, so callers can iterate the
			// result directly.
			if (shopItems != null) {
				int len = shopItems.Count;
				for (int ii = 0; ii < len; ii++) {
					var item = shopItems[ii];
					if (item.IsPeriod(now)) {
						res.Add(item);
					}
				}
			}
			
			return res;
		}
	}
}

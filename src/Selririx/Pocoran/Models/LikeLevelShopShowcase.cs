/*
 * Lists the shop items unlocked by like level and returns, through FindAll, only those inside
 * their period, keeping order.
 */
using System;
using System.Collections.Generic;

namespace Selririx.Pocoran.Models {
	/// <summary>
	/// 好感度レベルによって解放されるアイテムをリストにしたもの
	/// </summary>
	[Serializable]
	public class LikeLevelShopShowcase : Showcase {
		/// <summary>
		/// 在庫アイテムをリスト化したもの.
		/// </summary>
		public List<ShopItem> shopItems;

		/// <summary>
		/// 期間内のコレクションアイテムを返す。
		/// </summary>
		public List<ShopItem> GetShopItems(DateTime now) {
			// A null list gives a new empty list, never null.
			if (shopItems != null) {
				return shopItems.FindAll((ShopItem a) => a.IsPeriod(now));
			}
			return new List<ShopItem>();
		}
	}
}

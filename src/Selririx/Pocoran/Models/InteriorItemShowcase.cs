/*
 * Filters an interior showcase down to the items whose own IsPeriod window contains the given
 * time, keeping their list order.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace Selririx.Pocoran.Models {
	[Serializable]
	public class InteriorItemShowcase : Showcase {
		/// <summary>
		/// 在庫アイテムをリスト化したもの.
		/// </summary>
		public List<InteriorItem> shopItems;

		/// <summary>
		/// 期間内のコレクションアイテムを返す。
		/// </summary>
		public List<InteriorItem> GetShopItems(DateTime now) {
			List<InteriorItem> res = new List<InteriorItem>();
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

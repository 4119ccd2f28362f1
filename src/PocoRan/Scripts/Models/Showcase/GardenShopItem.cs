using System;

using Selririx.Pocoran.Model;

namespace Selririx.Pocoran.Models.GardenShop {
	[Serializable]
	public class GardenShopItem : ShopItem {
		/// <summary>
		/// 花壇かどうか.
		/// </summary>
		public bool IsFlowerBed() {
			if (!IsGardenItem()) {
				return false;
			}
			return GetItemModel<ItemModelTerritory>().IsFlowerBed();
		}
	}
}

/*
 * Base cell for shop items of type T. CreateDictionary stores the shop item alongside a negated
 * item id used as the cell id. OnInit takes the shop item back, or null when absent. SetDisp loads
 * the image from the shop item's bundle.
 */
using System.Collections.Generic;
using Selririx.Pocoran.Models;

namespace Selririx.Pocoran.Controller
{
	public abstract class TabShopItemController<T> : TabIdentifiedItemController where T : ShopItem
	{
		public T shopItem;

		public static Dictionary<string, object> CreateDictionary(T shopItem)
		{
			// The id is the negated item id. For example, item 1200 gets id -1200.
			Dictionary<string, object> dictionary = CreateDictionary(-1 * shopItem.itemId, shopItem.itemId);
			dictionary[ShopItemColumn] = shopItem;
			return dictionary;
		}

		protected override void OnInit()
		{
			base.OnInit();
			// A wrong type also gives null through the as-cast.
			if (info.ContainsKey(ShopItemColumn))
			{
				shopItem = info[ShopItemColumn] as T;
			}
			else
			{
				shopItem = null;
			}
		}

		public virtual T GetShopItem()
		{
			return shopItem;
		}

		protected override void SetDisp()
		{
			// Needs shopItem to be non-null, or this dereference throws.
			imgItem.LoadFromAssetBundle(shopItem.GetBundleId(), false);
		}
	}
}

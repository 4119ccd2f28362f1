/*
 * Orders outfit items by the rarity of their loaded master, then by item id. The order is
 * ascending by default and reversed when upper is false.
 */
using System.Collections.Generic;

namespace Selririx.Pocoran.Model
{
	/// <summary>
	/// 着ているアイテムの並び順 (CreateItemData で読み込んだマスタのレア度順、同じならアイテムID順)
	/// </summary>
	public class UserOutfitDataCompare : IComparer<UserOutfitData>
	{
		int val = 1;

		public UserOutfitDataCompare(bool upper = true)
		{
			val = upper ? 1 : -1;
		}

		public int Compare(UserOutfitData d1, UserOutfitData d2)
		{
			// An item whose itemData was not loaded counts as rarity 0.
			int r1 = d1.itemData == null ? 0 : d1.itemData.GetRarity();
			int r2 = d2.itemData == null ? 0 : d2.itemData.GetRarity();
			if (r1 != r2)
			{
				return r1 > r2 ? val : -val;
			}
			return d1.itemId.CompareTo(d2.itemId) * val;
		}
	}
}

using System;

using Selririx.Framework;
using Selririx.Pocoran.Managers;

namespace Selririx.Pocoran.Models {
	/// <summary>
	/// 在庫の情報.
	/// </summary>
	[Serializable]
	public class Stock {
		/// <summary>
		/// この在庫が適用されるレベル.
		/// </summary>
		public int levelCapacity;
		/// <summary>
		/// 対象アイテムの在庫数.
		/// </summary>
		public int quantity;

		/// <summary>
		/// 用件を満たしているかどうかを返す。
		/// 在庫と購入数を比較する場合はBuyableを使用すること。
		/// </summary>
		public bool EnoughLevel() {
			// Does not look at quantity. ShopItem uses this only to choose which stock tier
			// applies.
			return ApplicationMonoBehaviour<UserDataManager>.Instance.IsEnoughLevel(levelCapacity);
		}

		/// <summary>
		/// 購入済み数に購入数を足しても在庫数以内かどうか
		/// </summary>
		/// <param name="count">購入数</param>
		public bool Buyable(long itemId, long shopItemId, long count = 1) {
			// Counts past purchases of this shop item plus the new count. For example, with
			// quantity 3 and 2 already bought, count 1 passes but count 2 fails.
			return count + ApplicationMonoBehaviour<UserDataManager>.Instance.GetItemPurchasedCount(itemId, shopItemId) <= quantity;
		}
	}
}

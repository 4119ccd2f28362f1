/*
 * Serializable count of one item bought through one shop entry.
 */
using System;

namespace Selririx.Pocoran.Models
{
	/// <summary>
	/// ショップで買ったアイテムの個数(購入制限用)
	/// </summary>
	[Serializable]
	public class UserItemPurchased
	{
		public long itemId;
		public long shopItemId;
		public long quantity;
	}
}

namespace Selririx.Pocoran.Models {
	/// <summary>
	/// 交換アイテム.
	/// </summary>
	public class ItemExchange {
		/// <summary>
		/// 交換アイテムシリーズID
		/// </summary>
		public long seriesId;
		/// <summary>
		/// 獲得アイテムID
		/// </summary>
		public long destItemId;
		/// <summary>
		/// 獲得アイテム数量
		/// </summary>
		public long destQuantity;
		/// <summary>
		/// 交換に必要なコスト.
		/// </summary>
		public Requirement requirement;
	}
}

/*
 * Counted seed item whose flower id comes from the pair item master.
 */
using System;

namespace Selririx.Pocoran.Models
{
	/// <summary>
	/// 所持している花の種(個数で持つ)
	/// </summary>
	[Serializable]
	public class OwnedFlowerSeed : OwnedCommodity
	{
		/// <summary>
		/// 種から咲く花のアイテムID(種マスタの対になるアイテム)
		/// </summary>
		public long GetFlowerId()
		{
			var master = GetItemModel<Selririx.Pocoran.Model.ItemModelPair>();
			// Returns 0 when no pair master is found for this item.
			return master == null ? 0 : master.GetPairItemId();
		}

		/// <summary>
		/// 種のアイテムマスタ(アイコン表示用)
		/// </summary>
		public Selririx.Pocoran.Model.ItemModel GetFlowerMaster()
		{
			return GetItemModel<Selririx.Pocoran.Model.ItemModel>();
		}
	}
}

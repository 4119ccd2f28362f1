/*
 * Listing asset of rules, each naming a default outfit layer and the layers that switch it off
 * when worn.
 */
namespace Selririx.Pocoran.Models
{
	using System.Collections.Generic;

	/// <summary>
	/// 着ると既定の衣装(下着など)を外すレイヤーの組み合わせ
	/// </summary>
	public class DisableDefaultOutfitMaster : ListingScriptableObject<DisableDefaultOutfitMasterData>
	{
	}

	[System.Serializable]
	public class DisableDefaultOutfitMasterData
	{
		/// <summary>外される既定の衣装のレイヤー</summary>
		public long defaultOutfitLayer;
		/// <summary>着ると defaultOutfitLayer を外すレイヤー</summary>
		public List<long> disableLayers = new List<long>();
	}
}

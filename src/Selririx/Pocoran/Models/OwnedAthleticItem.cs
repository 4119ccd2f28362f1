using System;

namespace Selririx.Pocoran.Models
{
	/// <summary>
	/// 所持しているアスレチックアイテム(個数で持つ)
	/// </summary>
	[Serializable]
	public class OwnedAthleticItem : OwnedCommodity
	{
	}
}

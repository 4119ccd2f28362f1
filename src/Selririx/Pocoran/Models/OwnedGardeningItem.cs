using System;

namespace Selririx.Pocoran.Models
{
	/// <summary>
	/// 所持しているガーデニングアイテム(個数で持つ)
	/// </summary>
	[Serializable]
	public class OwnedGardeningItem : OwnedCommodity
	{
	}
}

using System;

namespace Selririx.Pocoran.Models
{
	/// <summary>
	/// 所持している花(個数で持つ)
	/// </summary>
	[Serializable]
	public class OwnedFlowerItem : OwnedCommodity
	{
	}
}

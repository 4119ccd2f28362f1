using System;

namespace Selririx.Pocoran.Models
{
	/// <summary>
	/// 所持しているごはん(個数で持つ)
	/// </summary>
	[Serializable]
	public class OwnedFoodItem : OwnedCommodity
	{
	}
}

using System;

namespace Selririx.Pocoran.Models
{
	/// <summary>
	/// 庭(島)に置いたアイテム
	/// </summary>
	[Serializable]
	public class UserGarden : GridItem
	{
	}
}

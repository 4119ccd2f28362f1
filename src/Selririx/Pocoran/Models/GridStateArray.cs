/*
 * Serializable struct wrapping the array of states stacked in one cell.
 */
using System;

namespace Selririx.Pocoran.Models
{
	/// <summary>
	/// グリッド1マス分の状態(高さ方向)
	/// </summary>
	[Serializable]
	public struct GridStateArray
	{
		public GridState[] array;
	}
}

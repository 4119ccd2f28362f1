/*
 * Serializable struct wrapping an array of per-cell state arrays, adding one level of nesting.
 */
using System;

namespace Selririx.Pocoran.Models
{
	/// <summary>
	/// グリッド1列分の状態(奥行き方向)
	/// </summary>
	[Serializable]
	public struct GridState2DArray
	{
		public GridStateArray[] array;
	}
}

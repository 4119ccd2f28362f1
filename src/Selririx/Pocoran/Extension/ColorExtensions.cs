using UnityEngine;

namespace Selririx.Pocoran.Extension
{
	/// <summary>
	/// Color の拡張
	/// </summary>
	public static class ColorExtensions
	{
		/// <summary>to へ rate (0..1) だけ近づけた色</summary>
		public static Color To(this Color from, Color to, float rate)
		{
			// Color.Lerp clamps rate, so 0 gives from and 1 gives to.
			return Color.Lerp(from, to, rate);
		}
	}
}

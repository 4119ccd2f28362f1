/*
 * Compares vectors component by component within a decimal tolerance.
 */
using UnityEngine;

namespace Selririx.Pocoran.Util
{
	/// <summary>
	/// ベクトルの比較
	/// </summary>
	public static class VectorExtensions
	{
		/// <summary>
		/// 小数点以下 digits 桁の精度で等しいか
		/// </summary>
		public static bool AboutEqual(this Vector3 a, Vector3 b, int digits)
		{
			// digits 2 gives 0.01; the test is strict, so a difference of exactly the tolerance
			// counts as unequal.
			float tolerance = Mathf.Pow(10f, -digits);
			return Mathf.Abs(a.x - b.x) < tolerance && Mathf.Abs(a.y - b.y) < tolerance && Mathf.Abs(a.z - b.z) < tolerance;
		}
	}
}

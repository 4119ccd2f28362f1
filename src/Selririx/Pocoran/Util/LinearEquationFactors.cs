/*
 * Stores the coefficients of the line through two points and measures a point's distance from that
 * line.
 */
using UnityEngine;

namespace Selririx.Pocoran.Util
{
	/// <summary>
	/// 2点を通る直線 a*x + b*y + c = 0 の係数
	/// </summary>
	public class LinearEquationFactors
	{
		public float A { get; private set; }
		public float B { get; private set; }
		public float C { get; private set; }

		public LinearEquationFactors(Vector2 from, Vector2 to)
		{
			A = to.y - from.y;
			B = from.x - to.x;
			// For (0,0) to (2,2): A = 2, B = -2, C = 0, so x - y = 0.
			C = to.x * from.y - from.x * to.y;
		}

		/// <summary>
		/// 点から直線までの距離
		/// </summary>
		public float GetDistance(Vector2 point)
		{
			var norm = Mathf.Sqrt(A * A + B * B);
			if (norm <= 0f)
			{
				// Identical points give A = B = 0, which defines no line, so the distance is
				// infinite.
				return float.PositiveInfinity;
			}
			return Mathf.Abs(A * point.x + B * point.y + C) / norm;
		}
	}
}

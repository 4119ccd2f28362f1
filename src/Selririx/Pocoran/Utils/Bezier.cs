using UnityEngine;

namespace Selririx.Pocoran.Utils
{
	/// <summary>
	/// 3次ベジェ曲線. 制御点は始点(p0)・終点(p3)からのずれで持つ
	/// </summary>
	public class Bezier
	{
		/// <summary>
		/// Absolute control points: b1 and b2 are the offsets p1 and p2 added to their end points.
		/// </summary>
		private readonly Vector3 b0;
		private readonly Vector3 b1;
		private readonly Vector3 b2;
		private readonly Vector3 b3;

		/// <param name="p0">始点</param>
		/// <param name="p1">始点からの制御点のずれ</param>
		/// <param name="p2">終点からの制御点のずれ</param>
		/// <param name="p3">終点</param>
		public Bezier(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3)
		{
			// Example: p0=(0,0,0), p1=(1,0,0), p3=(4,0,0), p2=(-1,0,0) gives b1=(1,0,0) and
			// b2=(3,0,0).
			b0 = p0;
			b1 = p0 + p1;
			b2 = p3 + p2;
			b3 = p3;
		}

		/// <summary>t (0..1) の点</summary>
		public Vector3 GetPointAtTime(float t)
		{
			// t is not clamped. Values outside 0..1 extrapolate beyond the end points.
			float u = 1f - t;
			// At t=0 this returns b0, at t=1 it returns b3, and at t=0.5 it returns
			// (b0+3b1+3b2+b3)/8.
			return u * u * u * b0 + 3f * u * u * t * b1 + 3f * u * t * t * b2 + t * t * t * b3;
		}
	}
}

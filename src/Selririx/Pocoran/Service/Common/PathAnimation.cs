/*
 * Describes a 3D path as three independent animation curves, one per axis, and samples them
 * together into a Vector3. The CreateAnimation methods build one axis curve each from keyframes,
 * either as given or as straight segments. GetPath evaluates every axis curve that is set at the
 * same time value.
 */
using System;
using System.Collections.Generic;
using Selririx.Pocoran.Utils;
using UnityEngine;

namespace Selririx.Pocoran.Service.Common
{
	[Serializable]
	public class PathAnimation
	{
		/// <summary>
		/// X座標のアニメーション
		/// </summary>
		public AnimationCurve x;

		/// <summary>
		/// Y座標のアニメーション
		/// </summary>
		public AnimationCurve y;

		/// <summary>
		/// Z座標のアニメーション
		/// </summary>
		public AnimationCurve z;

		/// <summary>
		/// 位置座標取得
		/// </summary>
		/// <param name="time"></param>
		/// <returns></returns>
		public Vector3 GetPath(float time)
		{
			// Any axis whose curve is null or has no keys stays at 0.
			var ret = Vector3.zero;

			if (x != null && x.length > 0)
			{
				ret.x = x.Evaluate(time);
			}

			if (y != null && y.length > 0)
			{
				ret.y = y.Evaluate(time);
			}

			if (z != null && z.length > 0)
			{
				ret.z = z.Evaluate(time);
			}

			return ret;
		}

		/// <summary>
		/// X座標アニメーション生成
		/// </summary>
		/// <param name="isLinear"></param>
		/// <param name="keys"></param>
		public void CreateAnimationX(bool isLinear, params Keyframe[] keys)
		{
			if (!isLinear)
			{
				// The keyframes are used as given, with their own tangents.
				x = new AnimationCurve(keys);
			}
			else
			{
				var linearKeys = new List<Keyframe>();
				// Each consecutive pair of keys becomes a two-key straight segment, so n keys
				// produce 2(n-1) keyframes and shared times appear twice: keys at 0, 1 and 2 give
				// keys at 0, 1, 1 and 2. Fewer than two keys leaves the list empty, which produces
				// a keyless curve that GetPath then skips.
				for (int i = 1; i < keys.Length; i++)
				{
					var from = keys[i - 1];
					var to = keys[i];

					linearKeys.AddArray(AnimationCurve.Linear(from.time, from.value, to.time, to.value).keys);
				}

				x = new AnimationCurve(linearKeys.ToArray());
			}
		}

		/// <summary>
		/// Y座標アニメーション生成
		/// </summary>
		/// <param name="isLinear"></param>
		/// <param name="keys"></param>
		public void CreateAnimationY(bool isLinear, params Keyframe[] keys)
		{
			// Same construction as CreateAnimationX, but it writes to the y curve.
			if (!isLinear)
			{
				y = new AnimationCurve(keys);
			}
			else
			{
				var linearKeys = new List<Keyframe>();
				for (int i = 1; i < keys.Length; i++)
				{
					var from = keys[i - 1];
					var to = keys[i];

					linearKeys.AddArray(AnimationCurve.Linear(from.time, from.value, to.time, to.value).keys);
				}

				y = new AnimationCurve(linearKeys.ToArray());
			}
		}

		/// <summary>
		/// Z座標アニメーション生成
		/// </summary>
		/// <param name="isLinear"></param>
		/// <param name="keys"></param>
		public void CreateAnimationZ(bool isLinear, params Keyframe[] keys)
		{
			// Same construction as CreateAnimationX, but it writes to the z curve.
			if (!isLinear)
			{
				z = new AnimationCurve(keys);
			}
			else
			{
				var linearKeys = new List<Keyframe>();
				for (int i = 1; i < keys.Length; i++)
				{
					var from = keys[i - 1];
					var to = keys[i];

					linearKeys.AddArray(AnimationCurve.Linear(from.time, from.value, to.time, to.value).keys);
				}

				z = new AnimationCurve(linearKeys.ToArray());
			}
		}
	}
}

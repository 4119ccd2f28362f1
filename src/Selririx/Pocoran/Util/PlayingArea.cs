/*
 * Component that tests world points against a PolygonCollider2D and turns its outline into line
 * equations in world space.
 */
using System.Collections.Generic;
using UnityEngine;
using Selririx.Framework;

namespace Selririx.Pocoran.Util
{
	/// <summary>
	/// 遊び場のエリア (多角形コライダーで囲んだ範囲)
	/// </summary>
	public class PlayingArea : CustomMonoBehaviour
	{
		[SerializeField]
		private PolygonCollider2D area;

		private PolygonCollider2D Area
		{
			// Uses the collider on this GameObject when the field is unassigned, and stores it for
			// later calls.
			get { return area ?? (area = GetComponent<PolygonCollider2D>()); }
		}

		/// <summary>
		/// ワールド座標がエリア内か
		/// </summary>
		public bool IsInArea(Vector3 position)
		{
			// With no collider, every point is outside.
			return Area != null && Area.OverlapPoint(position);
		}

		/// <summary>
		/// エリアの各辺の直線の式
		/// </summary>
		public List<LinearEquationFactors> CreateEquations()
		{
			var equations = new List<LinearEquationFactors>();
			if (Area == null)
			{
				return equations;
			}
			var points = Area.points;
			for (int i = 0; i < points.Length; i++)
			{
				Vector2 from = Area.transform.TransformPoint(points[i] + Area.offset);
				// The modulo wraps the last vertex back to the first, so n points yield n edges.
				// The offset is added before TransformPoint, matching where the collider's shape
				// actually sits.
				Vector2 to = Area.transform.TransformPoint(points[(i + 1) % points.Length] + Area.offset);
				equations.Add(new LinearEquationFactors(from, to));
			}
			return equations;
		}
	}
}

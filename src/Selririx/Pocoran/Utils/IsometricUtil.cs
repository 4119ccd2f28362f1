/*
 * Converts between isometric cell coordinates and world positions.
 */
using UnityEngine;
using Selririx.Pocoran.Models;

namespace Selririx.Pocoran.Utils
{
	/// <summary>
	/// アイソメトリックのマス目とワールド座標の変換.
	/// x が一つ増えると右上へ UnitVecX、y が一つ増えると左上へ UnitVecY、z が一つ増えると上へ Height 進む
	/// </summary>
	public static class IsometricUtil
	{
		/// <summary>マスの横幅</summary>
		public const float Width = 1.0f;
		/// <summary>マスの奥行き(画面上の縦幅)</summary>
		public const float Depth = 0.5f;
		/// <summary>高さ一段の画面上の高さ</summary>
		public const float Height = 0.5f;

		/// <summary>
		/// With Width 1 and Depth 0.5, one x step moves (0.5, 0.25) and one y step moves (-0.5,
		/// 0.25).
		/// </summary>
		public static readonly Vector3 UnitVecX = new Vector3(Width / 2f, Depth / 2f, 0f);
		public static readonly Vector3 UnitVecY = new Vector3(-Width / 2f, Depth / 2f, 0f);

		public static Vector3 IsometricToWorldPoint(IsometricPosition position)
		{
			return UnitVecX * position.x + UnitVecY * position.y + new Vector3(0f, Height * position.z, 0f);
		}

		/// <summary>マス from からマス to へ動かすワールド座標の差</summary>
		public static Vector3 GetMobileVector(IsometricPosition from, IsometricPosition to)
		{
			return IsometricToWorldPoint(to) - IsometricToWorldPoint(from);
		}

		public static IsometricPosition WorldToIsometricPoint(Vector3 worldPoint, int z = 0)
		{
			// This inverts IsometricToWorldPoint at height z. World x divided by 0.5 gives x - y,
			// and world y minus the height, divided by 0.25, gives x + y. For world (0.5, 0.75) at
			// z 0: wx 1, wy 3, so x 2 and y 1.
			float wx = worldPoint.x / UnitVecX.x;
			float wy = (worldPoint.y - Height * z) / UnitVecX.y;
			// Rounding snaps a point off the grid to the nearest cell, and Mathf.RoundToInt sends
			// exact halves to the even integer.
			int x = Mathf.RoundToInt((wx + wy) / 2f);
			int y = Mathf.RoundToInt((wy - wx) / 2f);
			return new IsometricPosition(x, y, z);
		}
	}
}

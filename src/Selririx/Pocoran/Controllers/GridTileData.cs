/*
 * Holds the tile sprite and converts between grid positions and world coordinates. Both
 * conversions pass straight through to IsometricUtil, so this asset keeps no conversion state of
 * its own.
 */
using UnityEngine;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Utils;

namespace Selririx.Pocoran.Controllers
{
	/// <summary>
	/// マス目の見た目と、マス目・ワールド座標の変換
	/// </summary>
	public class GridTileData : ScriptableObject
	{
		/// <summary>マスの画像</summary>
		public Sprite tileImage;

		public Vector3 IsometricToWorldPoint(IsometricPosition position)
		{
			return IsometricUtil.IsometricToWorldPoint(position);
		}

		/// <summary>
		/// z is passed through because a world point alone does not give the layer. The caller
		/// chooses which height the grid position is placed on.
		/// </summary>
		public IsometricPosition WorldToIsometricPoint(Vector3 worldPoint, int z)
		{
			return IsometricUtil.WorldToIsometricPoint(worldPoint, z);
		}
	}
}

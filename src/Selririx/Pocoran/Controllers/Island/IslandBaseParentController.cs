/*
 * Builds and tracks the island tiles of a garden. Initialize clears the tracked list, instantiates
 * one tile per saved island at its isometric position, then computes neighbour flags for all tiles
 * in one pass. AddIsland appends a single tile after a delay when editing is allowed and
 * recomputes every tile's connections, so the edges of existing neighbours update too. Neighbour
 * tests compare isometric coordinates exactly, offset by the island span from GlobalSettings.
 */
using System;
using System.Collections.Generic;
using Selririx.Framework;
using Selririx.Pocoran.Common;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Utils;
using UnityEngine;
using UniLinq;
using System.Collections;

namespace Selririx.Pocoran.Controllers.Island
{
	/// <summary>
	/// 島ベースの取りまとめです。
	/// </summary>
	public class IslandBaseParentController : CustomMonoBehaviour
	{
		/// <summary>
		/// 0 , 0 ,0の位置にイスがあるので、そこの座標から、拡張していきます。
		/// </summary>
		public IslandBaseController islandBase;

		/// <summary>
		/// 島ベースのサイズ。スプライトが28×28のdiaベースなので、1islandエリアの長さは28
		/// </summary>
		public static readonly int ISLAND_UNIT_SIZE = 28;

		/// <summary>
		/// Set by Initialize and handed to each created tile; AddIsland does nothing while it is
		/// false.
		/// </summary>
		private bool canEdit;

		/// <summary>
		/// 作成した土地のリスト。実際に接続周りの判定をかけるときに使用。
		/// </summary>
		public List<IslandBaseController> isLandBaseControllerList = new List<IslandBaseController>();

		/// <summary>
		/// 島のセットアップ
		/// </summary>
		/// <param name="islands">Islands.</param>
		public void Initialize(List<UserIsland> islands, bool canEdit)
		{
			this.canEdit = canEdit;
			isLandBaseControllerList.Clear();

			int islandCnt = islands.Count;
			// Islands are created from the last entry to the first, so the tracked list ends up in
			// reverse input order, and an empty list creates and connects nothing. The int casts
			// drop any fractional part of the stored x and y.
			for (int i = islandCnt-1; i >= 0; i--)
			{
				var isoPos = new IsometricPosition((int)islands[i].x, (int)islands[i].y, 0);
				CreateIsland(islands[i].territoryId, isoPos);
			}
			// Connections run only after all tiles exist, because each neighbour check scans the
			// complete list.
			ConnectIslands();
		}

		private void CreateIsland(long id, IsometricPosition isopos)
		{
			var vec = IsometricUtil.IsometricToWorldPoint(isopos);
			// The template is cloned at the world point for the isometric position, then
			// activated, parented under this object and initialised with this parent before it is
			// tracked.
			var controller = (IslandBaseController)Instantiate(islandBase, vec, Quaternion.identity);
			controller.gameObject.SetActive(true);
			controller.gameObject.transform.SetParent(gameObject.transform);			// 子供にしないと消えない…
			controller.Initialize(id, isopos, this, canEdit);
			isLandBaseControllerList.Add(controller);
		}

		public void AddIsland(IsometricPosition isopos)
		{
			if (!canEdit) {
				return;
			}
			StartCoroutine (InnnerAddIsland (isopos));
		}

		IEnumerator InnnerAddIsland(IsometricPosition isopos)
		{
			// The added tile always gets territory id 25 and appears half a second after the call,
			// and connections are recomputed half a second after that.
			long additionalIslandId = 25;
			yield return new WaitForSeconds (0.5f);
			CreateIsland(additionalIslandId, isopos);
			yield return new WaitForSeconds (0.5f);
			ConnectIslands();
		}

		/// <summary>
		/// 島と島を接続
		/// </summary>
		private void ConnectIslands()
		{
			// Every tile is reapplied, not only new ones, so a tile that gains a neighbour updates
			// as well. Each of the four checks scans the whole list, so the pass is quadratic in
			// the number of tiles.
			isLandBaseControllerList.ForEach(each =>
				{
					each.ApplyConnectSettings(HasRightUp(each),HasLeftUp(each),HasRightLow(each),HasLeftLow(each));
				});
		}

		/// <summary>
		/// 右上に島があるか
		/// </summary>
		private bool HasRightUp(IslandBaseController con)
		{
			IEnumerable<IslandBaseController> islands = isLandBaseControllerList.Where(each => 
				{
					// Example with span S: a tile at (S, 0) is the right-up neighbour of a tile at
					// (0, 0), and HasLeftLow for (S, 0) finds (0, 0) in turn.
					var isX = each.isometricPosition.x == con.isometricPosition.x + GlobalSettings.IsometricSpanOfIsland;
					var isY = each.isometricPosition.y == con.isometricPosition.y;
					if (isX && isY) {
						return true;
					}
					return false;
				});
			if (islands.Count() >= 1)
				return true;
			return false;
		}

		/// <summary>
		/// 左上に島があるか
		/// </summary>
		private bool HasLeftUp(IslandBaseController con)
		{
			IEnumerable<IslandBaseController> islands = isLandBaseControllerList.Where(each => 
				{
					var isX = each.isometricPosition.x == con.isometricPosition.x;
					// Left-up means the same x with y one span higher, and right-low below mirrors
					// it with y one span lower.
					var isY = each.isometricPosition.y == con.isometricPosition.y + GlobalSettings.IsometricSpanOfIsland;
					if (isX && isY) {
						return true;
					}
					return false;
				});
			if (islands.Count() >= 1)
				return true;
			return false;
		}

		/// <summary>
		/// 右下に島があるか
		/// </summary>
		private bool HasRightLow(IslandBaseController con)
		{
			IEnumerable<IslandBaseController> islands = isLandBaseControllerList.Where(each => 
				{
					var isX = each.isometricPosition.x == con.isometricPosition.x;
					var isY = each.isometricPosition.y == con.isometricPosition.y - GlobalSettings.IsometricSpanOfIsland;
					if (isX && isY) {
						return true;
					}
					return false;
				});
			if (islands.Count() >= 1)
				return true;
			return false;
		}

		/// <summary>
		/// 左下に島があるか
		/// </summary>
		private bool HasLeftLow(IslandBaseController con)
		{
			IEnumerable<IslandBaseController> islands = isLandBaseControllerList.Where(each => 
				{
					var isX = each.isometricPosition.x == con.isometricPosition.x - GlobalSettings.IsometricSpanOfIsland;
					var isY = each.isometricPosition.y == con.isometricPosition.y;
					if (isX && isY) {
						return true;
					}
					return false;
				});
			if (islands.Count() >= 1)
				return true;
			return false;
		}
	}
}

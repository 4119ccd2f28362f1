/*
 * Tracks a placed item's grid footprint as an ordered list of isometric cells and keeps it in step
 * with the transform and GridManager's cell states. Init lays the footprint out from (0,0,0). The
 * move and rotate methods shift or mirror it, and On, Off and SetPosition mark it closed or open
 * in GridManager. Min and Max are simply the first and last entries, and each rebuild of the list
 * keeps the pivot cell at index 0.
 */
using Selririx.Framework;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Utils;
using System;
using System.Collections.Generic;
using UniLinq;
using UnityEngine;
using UniRx;

namespace Selririx.Pocoran.Controller
{
	public class GridTile : CustomMonoBehaviour
	{
		public ItemTerritoryModel territoryModel;

		public List<IsometricPosition> territoryPositions;

		public GridTile ()
		{
		}

		/// <summary>
		/// Rotation 180 swaps the model's sizes, so a model 3 wide and 2 deep reports Width 2 and
		/// Depth 3.
		/// </summary>
		public int Width {
			get {
				if (Rotation == 180) {
					return territoryModel.depth;
				}

				return territoryModel.width;
			}

		}

		public int Depth {
			get {
				if (Rotation == 180) {
					return territoryModel.width;
				}

				return territoryModel.depth;
			}

		}

		public Vector2 origin;

		public int Rotation {
			get;
			set;
		}

		public IsometricPosition Max {
			get {
				return territoryPositions [territoryPositions.Count - 1];
			}
		}

		public IsometricPosition Min {
			get {
				return territoryPositions [0];
			}
		}

		public void Init (ItemTerritoryModel territoryModel)
		{
			this.territoryModel = territoryModel;
			origin = territoryModel.GetOrigin;

			territoryPositions = new List<IsometricPosition> ();

			// Cells are added in width-major order: width 2 and depth 3 give
			// (0,0),(0,1),(0,2),(1,0),(1,1),(1,2), so Min is (0,0) and Max is (1,2).
			foreach (int width in Enumerable.Range(0, territoryModel.width)) {
				foreach (int depth in Enumerable.Range(0, territoryModel.depth)) {
					var pos = new IsometricPosition (width, depth, 0);
					territoryPositions.Add (pos);
				}
			}

		}

		public void On ()
		{
			Close ();
		}

		public void Off ()
		{
			Open ();
		}

		/// <summary>
		/// The cells are moved before Close, so the new cells get marked and the old ones do not.
		/// </summary>
		public void SetPosition (IsometricPosition pos)
		{
			UpdatePosition (pos);
			Close ();
		}

		public void UpdatePosition (IsometricPosition pos)
		{
			transform.position = pos.IsometricToWorldPoint();
			UpdateTerritory (pos);
		}

		/// <summary>
		/// Unlike UpdatePosition, this builds a new list and leaves GridManager's open and closed
		/// marks untouched.
		/// </summary>
		public void Move (IsometricPosition movePos)
		{
			territoryPositions = GetNextTerritoryPositions (movePos);

			transform.position = movePos.IsometricToWorldPoint();
		}

		public void MoveWithAutoRotate(IsometricPosition movePos)
		{
			var gridManager = SingletonMonoBehaviour<GridManager>.Instance;
			var fieldRange = gridManager.FieldRange;

			// 横方向
			if (movePos.y < fieldRange.MaxY - 1)
			{
				// This branch runs while movePos.y < MaxY - 1 (with MaxY 10, y 8 but not y 9).
				// Here a tile flipped to 180 is mirrored back to 0 around movePos.
				if (Rotation == 180)
				{
					territoryPositions = GetNextRotatePositions(movePos);
					transform.localScale = Vector3.one;
					Rotation = 0;
					origin = new Vector2(-origin.x, origin.y);
					transform.position = movePos.IsometricToWorldPoint ();
					return;
				}
			}
			// 縦方向
			else
			{
				// This branch runs when y is at or past MaxY - 1. An unflipped tile is mirrored to
				// 180 only while x is below MaxX - 1. Every other case falls through to the plain
				// translate at the end.
				if (movePos.x < fieldRange.MaxX - 1)
				{
					if (Rotation == 0)
					{
						territoryPositions = GetNextRotatePositions(movePos);
						transform.localScale = new Vector3(-1, 1, 1);
						Rotation = 180;
						origin = new Vector2(-origin.x, origin.y);
						transform.position = movePos.IsometricToWorldPoint ();
						return;
					}
				}
			}

			territoryPositions = GetNextTerritoryPositions(movePos);
			transform.position = movePos.IsometricToWorldPoint ();
		}

		List<IsometricPosition> GetNextTerritoryPositions(IsometricPosition movePos)
		{
			var poses = new List<IsometricPosition>();
			var moveDiff = movePos - Min;
			foreach (var pos in territoryPositions)
			{
				poses.Add(pos + moveDiff);
			}
			return poses;
		}

		/// <summary>
		/// Puts movePos at index 0 and swaps every other cell's x and y offsets from it, which
		/// mirrors the footprint across its diagonal. With pivot (5,3), a shifted cell at (6,3)
		/// becomes (5,4).
		/// </summary>
		List<IsometricPosition> GetNextRotatePositions(IsometricPosition movePos)
		{
			var poses = new List<IsometricPosition>();
			var moveDiff = movePos - Min;
			var pos = movePos;
			poses.Add(pos);
			for (var i = 1; i < territoryPositions.Count; i++)
			{
				var linePos = territoryPositions[i] + moveDiff;
	
				poses.Add(new IsometricPosition(
					linePos.y + pos.x - pos.y,
					linePos.x - pos.x + pos.y, 
					linePos.z));
			}
			return poses;
		}

		/// <summary>
		/// Mirrors in place around Min, where the shift is zero. It then toggles Rotation and the x
		/// scale, and Adjust snaps the transform to Min.
		/// </summary>
		public void Rotate ()
		{
			transform.localScale = (Rotation != 180 ? new Vector3 (-1, 1, 1) : Vector3.one);
			territoryPositions = GetNextRotatePositions (territoryPositions [0]);
			origin = new Vector2 (-origin.x, origin.y);
			Rotation = (Rotation != 180 ? 180 : 0);
			Adjust ();
		}

		public List<IsometricPosition> GetFrontPositions ()
		{
			var start = Min;
			// Collects the standable cells one step diagonally before Min and along its two edges.
			// Width 3, depth 2 and Min (4,4) check (3,3), (4,3), (5,3) and (3,4).
			var min = new IsometricPosition (start.x - 1, Min.y - 1, Min.z);

			var result = new List<IsometricPosition> ();
			var grid = SingletonMonoBehaviour<GridManager>.Instance;
			if (grid.IsStandable (min)) {
				result.Add (min);
			}
			for (int i = 1; i < territoryModel.width; i++) {
				var pos = new IsometricPosition (min.x + i, min.y, min.z);
				if (grid.IsStandable (pos)) {
					result.Add (pos);
				}
			}
			for (int i = 1; i < territoryModel.depth; i++) {
				var pos = new IsometricPosition (min.x, min.y + i, min.z);
				if (grid.IsStandable (pos)) {
					result.Add (pos);
				}
			}
			return result;
		}

		public int GetSortingOrder ()
		{
			var pos = (Min + Max) / 2.0f;
			var r = SingletonMonoBehaviour<GridManager>.Instance.FieldRange;
			// A centre with a higher x+y sorts lower, and a higher z sorts higher. A centre with
			// x+y 2 and z 0 on a field of height 10 gives -20.
			return (int)(-((pos.x + pos.y) * r.height - pos.z * (r.MaxX + r.MaxY)));

		}

		public bool IsPutable ()
		{
			var manager = SingletonMonoBehaviour<GridManager>.Instance;
			return manager.IsPutable (territoryPositions, territoryModel.height, territoryModel.canPutOn);
		}

		private void Close ()
		{
			foreach (var pos in territoryPositions) {
				SingletonMonoBehaviour<GridManager>.Instance.SetClose (pos, territoryModel.height, territoryModel.canPutOn, territoryModel.canStandOn);
			}
		}

		void Open ()
		{
			foreach (var pos in territoryPositions) {
				SingletonMonoBehaviour<GridManager>.Instance.SetOpen (pos, territoryModel.height);
			}
		}

		void UpdateTerritory (IsometricPosition pos)
		{
			var newMin = pos - Min;
			for (int i = 0; i < territoryPositions.Count; i++) {
				territoryPositions [i] = territoryPositions [i] + newMin;
			}
		}

		public void Adjust ()
		{
			transform.position = Selririx.Pocoran.Utils.IsometricUtil.IsometricToWorldPoint (Min);
		}
	}
}

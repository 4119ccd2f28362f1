/*
 * Keeps a layered grid of cell states for an isometric field and answers placement, standing and
 * pathing queries against it. States is indexed as [x - originX].array[y - originY].array[z], so
 * every cell holds a column of GridState objects. Initialize gives each column one layer, and
 * SetClose and SetOpen then lengthen or cut columns as obstacles are added or removed. The query
 * methods read each state's isExist, canPutOn and canStandOn flags to decide where an item fits,
 * where a character can stand, which neighbours a path step may reach and which tapped cells are
 * walkable. Initialize must run before the other methods, because they index States directly and
 * isReady only becomes true at its end.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.Serialization;
using Selririx.Framework;
using UniLinq;
using UniRx;
using Selririx.Pocoran.Common;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Triggers;
using Selririx.Pocoran.Utils;
using Selririx.Pocoran.Model;

namespace Selririx.Pocoran.Managers
{
	/// <summary>
	/// The grid lives in serialized fields. Most public queries take world isometric positions and
	/// subtract originX/originY themselves, while the int overloads expect indices that are already
	/// offset.
	/// </summary>
	public class GridManager : SingletonMonoBehaviour<GridManager>
	{
		/// <summary>
		/// Bounds of the grid in world isometric units. originX and originY are subtracted from a
		/// position to get array indices, width and depth size the first two dimensions, and height
		/// caps how tall a placed item may reach.
		/// </summary>
		[SerializeField]
		private FieldRange fieldRange;
		/// <summary>
		/// Jagged store read as states[ix].array[iy].array[iz]. The innermost array's length is the
		/// current column height, and it can differ from cell to cell.
		/// </summary>
		[SerializeField]
		private GridState2DArray[] states;
		/// <summary>
		/// Set to true only at the end of Initialize(fieldRange, defaultGridState); nothing here
		/// sets it back to false.
		/// </summary>
		[HideInInspector]
		public bool isReady = false;

		public FieldRange FieldRange{
			get{ return fieldRange;	}
			set { fieldRange = value; }
		}
		/// <summary>
		/// The setter swaps the whole grid without updating FieldRange or isReady, so the assigned
		/// array must match the current FieldRange's width and depth.
		/// </summary>
		public GridState2DArray[] States {
			get {
				return states;
			}
			set {
				states = value;
			}
		}
		/// <summary>
		/// Assigned by CreateTapFieldObservable and null until that method runs.
		/// </summary>
		public IObservable<IsometricPosition> OnTapFieldAsObservable{ get; set; }
		/// <summary>
		/// Written before the walkability filter, so it also changes on taps that the stream then
		/// drops.
		/// </summary>
		public IsometricPosition TapedFieldPosition{ get; private set; }

		/// <summary>
		/// Default cells are unoccupied and allow neither placing nor standing.
		/// </summary>
		public void Initialize( FieldRange fieldRange ){
			this.Initialize( fieldRange, new GridState( false, false, false ) );
		}

		/// <summary>
		/// Rebuilds the grid from scratch and drops any earlier column heights. Each cell gets a
		/// one-layer column holding a new GridState with the three flags copied from
		/// defaultGridState; the passed object is never stored itself.
		/// </summary>
		public void Initialize( FieldRange fieldRange, GridState defaultGridState ){
			this.FieldRange = fieldRange;

			//初期化処理
			States = new GridState2DArray[fieldRange.width];
			for (int i = 0; i < fieldRange.width; i++)
			{
				States [i].array = new GridStateArray[fieldRange.depth];
				for (int j = 0; j < fieldRange.depth; j++)
				{
					// 一個目だけ取得出来れれば良いのでインスタンスは配列のみ生成
					States [i].array [j].array = new GridState[1] ;
					// A separate object per cell is needed because SetClose, SetOpen and SetState
					// change states in place, and a shared instance would make every cell change
					// together.
					GridState state = new GridState( false, false, false );
					state.isExist = defaultGridState.isExist;
					state.canPutOn = defaultGridState.canPutOn;
					state.canStandOn = defaultGridState.canStandOn;
					States [i].array [j].array [0] = state;
				}
			}

			this.isReady = true ;
		}

		/// <summary>
		/// Each call builds a new stream and overwrites OnTapFieldAsObservable. Mouse clicks that
		/// are not over a uGUI element are turned into isometric cells through the main camera,
		/// stored in TapedFieldPosition, and passed on only when that cell's z layer exists, is
		/// unoccupied and can be stood on. Publish().RefCount() shares one click subscription among
		/// all subscribers.
		/// </summary>
		public IObservable<IsometricPosition> CreateTapFieldObservable(){
			this.OnTapFieldAsObservable = this.OnInputMouseClickAsObservable()
				.Where (_ => !UGUIUtil.IsPointerOverUIObject ())
				.Select (_ => IsometricUtil.WorldToIsometricPoint (Camera.main.ScreenToWorldPoint (Input.mousePosition)))
				.Do( x => TapedFieldPosition = x )
				.Where (
					tapPosition =>
					{
						// パネリング処理
						var state = GetStateSafe (tapPosition);
						// Taps outside the grid or above the column's top give null from
						// GetStateSafe and are dropped, as are occupied layers.
						if (state == null || state.isExist) {
							return false;
						}

						// A layer that exists and is free but is not standable, such as air over
						// an obstacle, also rejects the tap.
						if (!state.canStandOn) {
							return false;
						}
						return true;
					}
				)
				.Publish ().RefCount ();

			return this.OnTapFieldAsObservable;
		}

		/// <summary>
		/// Lists only layer 0 of each cell whose isExist is false, converting indices back to world
		/// coordinates. Layers stacked above are never considered, so the returned z is always 0.
		/// </summary>
		public List<IsometricPosition> GetBlankGrids()
		{
			var list = new List<IsometricPosition>();
			if (this.States.GetLongLength(0) == 0 && States.GetLength(1) == 0)
			{
				return list;
			}

			foreach (var x in Enumerable.Range(0, this.fieldRange.width))
			{
				foreach (var y in Enumerable.Range(0, this.fieldRange.depth))
				{
					var state = this.States [x].array [y].array [0];
					if( state.isExist == false)
					{
						// Adding the origin undoes the index offset; for example, originX = -3 and
						// index x = 0 give world x = -3.
						var pos = new IsometricPosition(x + this.FieldRange.originX, y + this.FieldRange.originY, 0);
						list.Add (pos);
					}
				}
			}

			return list;
		}

		/// <summary>
		/// Copies the three flags into the GridState object already stored rather than replacing
		/// it, so references obtained earlier from GetState see the change. There is no bounds
		/// check: a position outside the grid or above its column throws IndexOutOfRangeException.
		/// </summary>
		public void SetState( IsometricPosition targetPosition, GridState state ){
			GridState selectedState = this.States[targetPosition.x - this.FieldRange.originX].array [targetPosition.y - this.FieldRange.originY].array [targetPosition.z];
			selectedState.canPutOn = state.canPutOn;
			selectedState.canStandOn = state.canStandOn;
			selectedState.isExist = state.isExist;
		}

		/// <summary>
		/// Closes every cell of a width x depth footprint starting at min, all at min.z. Each cell
		/// uses the territory's height, and the territory's canPutOn/canStandOn go to the layer on
		/// top. Width runs along x and depth along y, with no rotation swap.
		/// </summary>
		public void SetClose(IsometricPosition min, ItemTerritoryModel territoryModel )
		{
			for (int i = 0; i < territoryModel.width; i++)
			{
				for (int j = 0; j < territoryModel.depth; j++)
				{
					this.SetClose(new IsometricPosition(min.x + i, min.y + j, min.z), territoryModel.height, territoryModel.canPutOn, territoryModel.canStandOn);
				}
			}
		}

		/// <summary>
		/// 上に置けず乗れもしない障害物として閉じる
		/// </summary>
		public void SetClose(IsometricPosition targetPosition, int height)
		{
			this.SetClose(targetPosition, height, false, false);
		}

		/// <summary>
		/// Marks layers z through z + height - 1 of one cell as an obstacle and writes layer z +
		/// height as its top surface with the given canPutOn/canStandOn. The column is lengthened
		/// when needed so that index z + height exists, and it is never shortened here. Example: z
		/// = 1, height = 2 on a one-layer column resizes it to length 4. Layer 0 keeps its flags,
		/// layer 1 gains isExist, layer 2 becomes solid, and layer 3 becomes the top surface.
		/// </summary>
		public void SetClose(IsometricPosition targetPosition, int height, bool canPutOn, bool canStandOn ){
			//サイズが0なので処理を行わない
			if (height == 0)
			{
				// A height of zero gives the obstacle no volume, so the column is left exactly as
				// it was.
				return;
			}
			int indexX = targetPosition.x - this.FieldRange.originX;
			int indexY = targetPosition.y - this.FieldRange.originY;
			//指定したindex位置にマスが無いときこのままreturn
			if(indexX >= States.Length || indexX < 0 || indexY >= States[indexX].array.Length || indexY < 0)
			{
				return ;
			}
			// maxHeight here is the top valid index, not the length. Growing to nextHeight + 1
			// makes the top-surface slot addressable. Array.Resize keeps existing entries and
			// leaves the new slots null, and the steps below fill those slots.
			int maxHeight = States [indexX].array [indexY].array.Length -1;
			int nextHeight = height + targetPosition.z;
			if ( maxHeight < nextHeight) {
				Array.Resize (ref States [indexX].array [indexY].array, nextHeight + 1);
			}

			//最上層を閉鎖する
			GridState topGridState = States [indexX].array [indexY].array [nextHeight];
			// An existing top state is reused, so its isExist is kept; a newly created top slot
			// starts unoccupied.
			if (topGridState == null) {
				topGridState = new GridState (false, false, false);
				States [indexX].array [indexY].array [nextHeight] = topGridState;
			}
			topGridState.canPutOn = canPutOn;
			topGridState.canStandOn = canStandOn;

			// 現在選択している位置から下側は開放状態にしておく。
			// この障害物は足場としてもおいても成立しないので　canPutOn は　false
			int i;
			GridState state;
			// Only null gaps below z are filled, with empty standable states; lower layers that
			// already exist keep their flags.
			for (i  = 0; i < targetPosition.z; i++)
			{
				state = States [indexX].array [indexY].array [i];
				if (state == null) {
					state = new GridState (false, false, true);
					States [indexX].array [indexY].array [i] = state;
				}
			}

			//選択している位置から途中までに障害物がある場合はそれらのstateを閉鎖状態に変更
			int islandHeight = 1;
			// Layers strictly between the base and the top slot become solid: occupied, not
			// placeable and not standable. With height 1 this loop does not run, because the top
			// slot is directly above z.
			for (i  = targetPosition.z + 1; i < nextHeight; i++)
			{
				state = States [indexX].array [indexY].array [i];
				if (state == null) {
					state = new GridState (false, false, false);
					States [indexX].array [indexY].array [i] = state;
				}
				state.canPutOn = false;
				state.canStandOn = false;
				state.isExist = true;
				islandHeight ++;
			}

			// 選択している位置はexistのみtrue
			GridState targetState = States [indexX].array [indexY].array [targetPosition.z];
			// The base layer keeps whatever canPutOn/canStandOn it had and only gains isExist =
			// true.
			if (targetState == null) {
				targetState = new GridState (false, false, false);
				States [indexX].array [indexY].array [targetPosition.z] = targetState;
			}
			targetState.isExist = true;
		}

		/// <summary>
		/// Opens the territory's footprint from min.z upward over the territory's height.
		/// </summary>
		public void SetOpen( IsometricPosition min, ItemTerritoryModel territoryModel )
		{
			SetOpen( min, territoryModel.width, territoryModel.depth, territoryModel.height);
		}

		/// <summary>
		/// 範囲のマスを高さ方向すべて開放する(ドアの前など)
		/// </summary>
		public void SetOpen( IsometricPosition min, int width, int depth )
		{
			SetOpen( min, width, depth, this.FieldRange.height );
		}

		/// <summary>
		/// Runs the single-cell SetOpen on every cell of a width x depth footprint at min.z; width
		/// runs along x with no rotation swap.
		/// </summary>
		public void SetOpen( IsometricPosition min, int width, int depth, int height )
		{
			for (int i = 0; i < width; i++)
			{
				for (int j = 0; j < depth; j++)
				{
					this.SetOpen(new IsometricPosition(min.x + i, min.y + j, min.z), height);
				}
			}
		}

		/// <summary>
		/// Frees the obstacle starting at layer z of one cell. If the obstacle reaches the top of
		/// the column, the column is cut back to just above the highest occupied layer below z.
		/// Otherwise the layers between z and z + height are emptied, and the layer at z + height
		/// becomes a placeable, non-standable surface. Cells outside the grid, or a z at or above
		/// the column length, are ignored.
		/// </summary>
		public void SetOpen(IsometricPosition targetPosition, int height)
		{
			//サイズが0なので処理を行わない
			if (height == 0)
			{
				// A height of zero means there is nothing to open.
				return;
			}
			int indexX = targetPosition.x - this.FieldRange.originX;
			int indexY = targetPosition.y - this.FieldRange.originY;
			int targetMax = targetPosition.z + height;
			//指定したindex位置にマスが無いときこのままreturn
			if(indexX >= States.Length || indexX < 0 || indexY >= States[indexX].array.Length || indexY < 0)
			{
				return ;
			}

			GridStateArray targetArray = States [indexX].array [indexY];
			// Unlike in SetClose, maxHeight here is the column length rather than the top index.
			int maxHeight = targetArray.array.Length;
			if (targetPosition.z >= maxHeight || targetMax < 0) {
				return;
			}

			GridState state = targetArray.array [targetPosition.z];
			state.isExist = false;
			// The ground layer becomes fully usable again. Above ground, the base becomes
			// placeable but not standable only when the layer below is empty. When the layer below
			// is occupied, canPutOn and canStandOn keep their previous values.
			if (targetPosition.z == 0) {
				state.canPutOn = true;
				state.canStandOn = true;
			} else if (!targetArray.array [targetPosition.z - 1].isExist) {
				state.canPutOn = true;
				state.canStandOn = false;
			}
			//最上位が指定位置の場合
			if (maxHeight - 1 <= targetMax)
			{
				// Truncation case: scan down from z - 1 to the highest occupied layer i and keep i
				// + 2 slots, so that layer and the surface above it survive. Example: column
				// length 5, z = 3, height 1 gives targetMax 4 >= 4. If layer 1 is occupied and
				// layer 2 is not, the column becomes length 3. With nothing occupied below z, the
				// column shrinks to a single layer.
				int nextMaxSize = 1; 
				for (int i = targetPosition.z - 1; i >= 0; i--) {
					GridState remainState = targetArray.array [i];
					if (remainState.isExist) {
						nextMaxSize = i + 2;
						break;
					}
				}
				Array.Resize (ref States [indexX].array [indexY].array, nextMaxSize);
			} else {
				// In this branch targetMax < length - 1, so the slot exists. That layer keeps its
				// isExist and only has its flags reset, while the layers in between are fully
				// emptied.
				GridState topState = targetArray.array [targetMax];
				topState.canPutOn = true;
				topState.canStandOn = false;
				for (int i = targetPosition.z + 1; i < targetMax; i++) {
					GridState remainState = targetArray.array [i];
					remainState.isExist = false;
					remainState.canPutOn = true;
					remainState.canStandOn = false;
				}
			}
		}

		/// <summary>
		/// Unchecked lookup that throws IndexOutOfRangeException outside the grid or above the
		/// column; GetStateSafe returns null in those cases instead.
		/// </summary>
		public GridState GetState( IsometricPosition targetPosition ){
			return this.States [targetPosition.x - this.FieldRange.originX].array [targetPosition.y - this.FieldRange.originY].array [targetPosition.z];
		}

		/// <summary>
		/// Returns the live column array, not a copy. SetClose and SetOpen replace it through
		/// Array.Resize whenever the length changes, so a reference kept across those calls goes
		/// stale.
		/// </summary>
		public GridState[] GetStatesArray( IsometricPosition targetPosition )
		{
			return this.States[targetPosition.x - this.FieldRange.originX].array[targetPosition.y - this.FieldRange.originY].array;
		}

		/// <summary>
		/// Returns null instead of throwing when x, y or z falls outside the stored grid, including
		/// a negative z.
		/// </summary>
		public GridState GetStateSafe( IsometricPosition targetPosition )
		{
			var stateArray = GetStateArraySafe(targetPosition);
			if (stateArray == null || targetPosition.z < 0 || targetPosition.z >= stateArray.Length)
			{
				return null;
			}
			return stateArray[targetPosition.z];
		}

		/// <summary>
		/// Only z is bounds-checked, so stateArray must not be null.
		/// </summary>
		public GridState GetStateSafe( GridState[] stateArray, int z)
		{
			if (z < 0 || z >= stateArray.Length)
			{
				return null;
			}
			return stateArray[z];
		}
		/// <summary>
		/// Same checks as GetStateSafe(position), but the caller passes array indices that already
		/// have the origin subtracted.
		/// </summary>
		public GridState GetStateSafe( int indexX, int indexY, int indexZ )
		{
			if (indexX >= States.Length || indexX < 0)
			{
				return null;
			}
			var twoDimArray = States [indexX].array;
			if (indexY >= twoDimArray.Length || indexY < 0)
			{
				return null;
			}
			var oneDimArray = twoDimArray [indexY].array;
			if (indexZ >= oneDimArray.Length || indexZ < 0) {
				return null;
			}

			return oneDimArray [indexZ];
		}

		/// <summary>
		/// Column lookup by world position; returns null when x or y falls outside the grid, and
		/// does not look at z.
		/// </summary>
		public GridState[] GetStateArraySafe( IsometricPosition targetPosition )
		{
			var indexX = targetPosition.x - this.FieldRange.originX;
			if (indexX >= States.Length || indexX < 0)
			{
				return null;
			}
			var indexY = targetPosition.y - this.FieldRange.originY;
			var twoDimArray = States [indexX].array;
			if (indexY >= twoDimArray.Length || indexY < 0)
			{
				return null;
			}
			var oneDimArray = twoDimArray [indexY].array;

			return oneDimArray;
		}

		/// <summary>
		/// Index-based form of the column lookup, so the origin must already be subtracted.
		/// </summary>
		public GridState[] GetStateArraySafe( int indexX, int indexY )
		{
			if (indexX >= States.Length || indexX < 0)
			{
				return null;
			}
			var twoDimArray = States [indexX].array;
			if (indexY >= twoDimArray.Length || indexY < 0)
			{
				return null;
			}
			var oneDimArray = twoDimArray [indexY].array;

			return oneDimArray;
		}

		/// <summary>
		/// Moves the position to the top slot of its column (length - 1). IsometricPosition is a
		/// value type, so only the local copy changes before it is returned. The lookup is
		/// unchecked and throws outside the grid.
		/// </summary>
		public IsometricPosition GetVertex( IsometricPosition targetPosition )
		{
			var array = GetStatesArray(targetPosition);
			targetPosition.z = array.Length - 1;
			return targetPosition;
		}

		/// <summary>
		/// Adds the y offset from the pivot to x and the x offset to y, and keeps z. Example:
		/// original (5, 2) with pivot (3, 3) gives relative x 2 and relative y -1, so the result is
		/// (4, 4).
		/// </summary>
		public IsometricPosition GetReversalPosition( IsometricPosition original, IsometricPosition pivot )
		{
			int relativeX = original.x - pivot.x;
			int relativeY = original.y - pivot.y;
			int posX = original.x + relativeY;
			int posY = original.y + relativeX;
			return new IsometricPosition( posX, posY, original.z );
		}

		/// <summary>
		/// Builds step candidates for path search around one cell, each paired with a move cost. A
		/// straight step on the same layer costs 1, and a diagonal step or a straight step that
		/// changes layer costs 1.4. Diagonal neighbours are tested only at the same z. Each
		/// straight neighbour can also add one lower layer (searched upward from z - legLength) and
		/// one higher layer (searched downward from z + legLength, capped at the column top). A
		/// candidate must be standable and unoccupied.
		/// </summary>
		public List<Tuple<IsometricPosition, float>> GetAroundPositionForALogic( IsometricPosition targetPosition, int legLength )
		{
			var result = new List<Tuple<IsometricPosition,float>> ();
			var maxHeight = targetPosition.z + legLength;
			// minHeight is clamped at 0; for example, z = 1 and legLength = 2 give layers 0 to 3
			// as the range to consider.
			var minHeight = targetPosition.z >= legLength ? targetPosition.z - legLength : 0;
			var position = new IsometricPosition (targetPosition.x+1, targetPosition.y+1, targetPosition.z );
			var states = GetStateArraySafe (position);
			if (states != null) {
				var length = states.Length;
				// When z is at or past this neighbour's column length there is no layer at z, so
				// no same-layer candidate is added.
				if (position.z < length) {
					var state = states [position.z];
					if (state.canStandOn && !state.isExist) {
						result.Add (Tuple.Create (position, 1.4f));
					}
				}
			}
				
			// Straight neighbour along +x: a same-layer step, then at most one lower and one
			// higher layer.
			position = new IsometricPosition (targetPosition.x+1, targetPosition.y, targetPosition.z );
			states = GetStateArraySafe (position);
			if (states != null) {
				var length = states.Length;
				if (position.z < length) {
					var state = states [position.z];
					if (state.canStandOn && !state.isExist) {
						result.Add (Tuple.Create (position, 1f));
					}
				}

				// The upper bound is capped to the top index; for example, a column of length 3
				// with z = 1 and legLength = 2 turns maxHeight 3 into 2.
				var localMaxHeight = maxHeight >= length ? length - 1 : maxHeight;
				// Upward scan from minHeight that keeps only the first standable layer below the
				// neighbour's z.
				for (int i = minHeight; i < position.z && i < length; i++) {
					position.z = i;
					var state = states [position.z];
					if (state.canStandOn && !state.isExist) {
						result.Add (Tuple.Create (position, 1.4f));
						break;
					}
				}

				// Downward scan from the capped top that keeps only the first standable layer
				// found.
				for (int i = localMaxHeight; i > position.z;i--) {
					position.z = i;
					var state = states [position.z];
					if (state.canStandOn && !state.isExist) {
						result.Add (Tuple.Create (position, 1.4f));
						break;
					}
				}
			}

			// Diagonal neighbours only get the same-layer check, so a diagonal step never changes
			// height.
			position = new IsometricPosition (targetPosition.x+1, targetPosition.y-1, targetPosition.z );
			states = GetStateArraySafe (position);
			if (states != null) {
				var length = states.Length;
				if (position.z < length) {
					var state = states [position.z];
					if (state.canStandOn && !state.isExist) {
						result.Add (Tuple.Create (position, 1.4f));
					}
				}
			}
				
			// Straight neighbour along -y, handled like the +x one.
			position = new IsometricPosition (targetPosition.x, targetPosition.y-1, targetPosition.z );
			states = GetStateArraySafe (position);
			if (states != null) {
				var length = states.Length;
				if (position.z < length) {
					var state = states [position.z];
					if (state.canStandOn && !state.isExist) {
						result.Add (Tuple.Create (position, 1f));
					}
				}

				var localMaxHeight = maxHeight >= length ? length - 1 : maxHeight;
				for (int i = minHeight; i < position.z && i < length; i++) {
					position.z = i;
					var state = states [position.z];
					if (state.canStandOn && !state.isExist) {
						result.Add (Tuple.Create (position, 1.4f));
						break;
					}
				}

				for (int i = localMaxHeight; i > position.z;i--) {
					position.z = i;
					var state = states [position.z];
					if (state.canStandOn && !state.isExist) {
						result.Add (Tuple.Create (position, 1.4f));
						break;
					}
				}
			}

			// Straight neighbour along +y, handled like the +x one.
			position = new IsometricPosition (targetPosition.x, targetPosition.y+1, targetPosition.z );
			states = GetStateArraySafe (position);
			if (states != null) {
				var length = states.Length;
				if (position.z < length) {
					var state = states [position.z];
					if (state.canStandOn && !state.isExist) {
						result.Add (Tuple.Create (position, 1f));
					}
				}

				var localMaxHeight = maxHeight >= length ? length - 1 : maxHeight;
				for (int i = minHeight; i < position.z && i < length; i++) {
					position.z = i;
					var state = states [position.z];
					if (state.canStandOn && !state.isExist) {
						result.Add (Tuple.Create (position, 1.4f));
						break;
					}
				}

				for (int i = localMaxHeight; i > position.z;i--) {
					position.z = i;
					var state = states [position.z];
					if (state.canStandOn && !state.isExist) {
						result.Add (Tuple.Create (position, 1.4f));
						break;
					}
				}
			}

			// Diagonal neighbour (-1, +1), checked at the same z only.
			position = new IsometricPosition (targetPosition.x-1, targetPosition.y+1, targetPosition.z );
			states = GetStateArraySafe (position);
			if (states != null) {
				var length = states.Length;
				if (position.z < length) {
					var state = states [position.z];
					if (state.canStandOn && !state.isExist) {
						result.Add (Tuple.Create (position, 1.4f));
					}
				}
			}
				
			// Straight neighbour along -x, handled like the +x one.
			position = new IsometricPosition (targetPosition.x-1, targetPosition.y, targetPosition.z );
			states = GetStateArraySafe (position);
			if (states != null) {
				var length = states.Length;
				if (position.z < length) {
					var state = states [position.z];
					if (state.canStandOn && !state.isExist) {
						result.Add (Tuple.Create (position, 1f));
					}
				}

				var localMaxHeight = maxHeight >= length ? length - 1 : maxHeight;
				for (int i = minHeight; i < position.z && i < length; i++) {
					position.z = i;
					var state = states [position.z];
					if (state.canStandOn && !state.isExist) {
						result.Add (Tuple.Create (position, 1.4f));
						break;
					}
				}

				for (int i = localMaxHeight; i > position.z;i--) {
					position.z = i;
					var state = states [position.z];
					if (state.canStandOn && !state.isExist) {
						result.Add (Tuple.Create (position, 1.4f));
						break;
					}
				}
			}

			// Last diagonal neighbour (-1, -1); the result order always runs from the +x side to
			// the -x side.
			position = new IsometricPosition (targetPosition.x-1, targetPosition.y-1, targetPosition.z );
			states = GetStateArraySafe (position);
			if (states != null) {
				var length = states.Length;
				if (position.z < length) {
					var state = states [position.z];
					if (state.canStandOn && !state.isExist) {
						result.Add (Tuple.Create (position, 1.4f));
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Collects standable cells on the square ring at distance range = offset + 1 around
		/// targetPos. Each cell is tested at z, z - 1 (clamped to 0) and z + 1 through
		/// SetStandablePosition. Cells come from the ring part with x &gt; 0, y &lt; 0 and the part
		/// with x &lt; 0, y &gt; 0, relative to targetPos. Which part comes first depends on
		/// whether targetPos - currentPos has x &lt;= y. The corners (-range, -range) and (+range,
		/// +range) are appended last. The same position can appear more than once, for example at z
		/// = 0, where z and the lower layer coincide.
		/// </summary>
		public List<IsometricPosition> GetArrondPositionInPreferenceToSide( IsometricPosition targetPos, IsometricPosition currentPos, int offset = 0 )
		{
			var list = new List<IsometricPosition> ();
			var maxHeight = targetPos.z + 1;
			var minHeight = targetPos.z >= 1 ? targetPos.z - 1 : 0;
			var diff = targetPos - currentPos;
			int range = offset + 1;
			// Along each arm, offsets from range - 1 down to range / 2 come first and the smaller
			// offsets follow later. Example: offset 3 gives range 4 and half 2, so i = 3, 2 are
			// taken first and i = 1 after the opposite side.
			int halfModOfrange = range / 2;
			if (diff.x <= diff.y) {
				SetStandablePosition (ref list, new IsometricPosition (targetPos.x + range, targetPos.y - range, targetPos.z), maxHeight, minHeight);
				for (int i = range - 1; i >= halfModOfrange; i--) {
					SetStandablePosition (ref list, new IsometricPosition (targetPos.x + i, targetPos.y - range, targetPos.z), maxHeight, minHeight);
					SetStandablePosition (ref list, new IsometricPosition (targetPos.x + range, targetPos.y - i, targetPos.z), maxHeight, minHeight);
				}
				SetStandablePosition (ref list, new IsometricPosition (targetPos.x - range, targetPos.y + range, targetPos.z), maxHeight, minHeight);
				for (int i = range - 1; i >= halfModOfrange; i--) {
					SetStandablePosition (ref list, new IsometricPosition (targetPos.x - i, targetPos.y + range, targetPos.z), maxHeight, minHeight);
					SetStandablePosition (ref list, new IsometricPosition (targetPos.x - range, targetPos.y + i, targetPos.z), maxHeight, minHeight);
				}
				for (int i = halfModOfrange - 1; i > 0; i--) {
					SetStandablePosition (ref list, new IsometricPosition (targetPos.x + i, targetPos.y - range, targetPos.z), maxHeight, minHeight);
					SetStandablePosition (ref list, new IsometricPosition (targetPos.x + range, targetPos.y - i, targetPos.z), maxHeight, minHeight);
				}
				for (int i = halfModOfrange - 1; i > 0; i--) {
					SetStandablePosition (ref list, new IsometricPosition (targetPos.x - i, targetPos.y + range, targetPos.z), maxHeight, minHeight);
					SetStandablePosition (ref list, new IsometricPosition (targetPos.x - range, targetPos.y + i, targetPos.z), maxHeight, minHeight);
				}
			} else {
				SetStandablePosition (ref list, new IsometricPosition (targetPos.x - range, targetPos.y + range, targetPos.z), maxHeight, minHeight);
				for (int i = range - 1; i >= halfModOfrange; i--) {
					SetStandablePosition (ref list, new IsometricPosition (targetPos.x - i, targetPos.y + range, targetPos.z), maxHeight, minHeight);
					SetStandablePosition (ref list, new IsometricPosition (targetPos.x - range, targetPos.y + i, targetPos.z), maxHeight, minHeight);
				}
				SetStandablePosition (ref list, new IsometricPosition (targetPos.x + range, targetPos.y - range, targetPos.z), maxHeight, minHeight);
				for (int i = range - 1; i >= halfModOfrange; i--) {
					SetStandablePosition (ref list, new IsometricPosition (targetPos.x + i, targetPos.y - range, targetPos.z), maxHeight, minHeight);
					SetStandablePosition (ref list, new IsometricPosition (targetPos.x + range, targetPos.y - i, targetPos.z), maxHeight, minHeight);
				}
				for (int i = halfModOfrange - 1; i > 0; i--) {
					SetStandablePosition (ref list, new IsometricPosition (targetPos.x - i, targetPos.y + range, targetPos.z), maxHeight, minHeight);
					SetStandablePosition (ref list, new IsometricPosition (targetPos.x - range, targetPos.y + i, targetPos.z), maxHeight, minHeight);
				}
				for (int i = halfModOfrange - 1; i > 0; i--) {
					SetStandablePosition (ref list, new IsometricPosition (targetPos.x + i, targetPos.y - range, targetPos.z), maxHeight, minHeight);
					SetStandablePosition (ref list, new IsometricPosition (targetPos.x + range, targetPos.y - i, targetPos.z), maxHeight, minHeight);
				}
			}

			SetStandablePosition (ref list, new IsometricPosition (targetPos.x - range, targetPos.y - range, targetPos.z), maxHeight, minHeight);
			SetStandablePosition (ref list, new IsometricPosition (targetPos.x + range, targetPos.y + range, targetPos.z), maxHeight, minHeight);

			return list;
		}

		/// <summary>
		/// Appends targetPos for up to three layers of its column: its own z, minHeight, and
		/// maxHeight capped to the column top. Each layer is added only if it is standable and
		/// unoccupied. Nothing is added when the cell lies outside the grid.
		/// </summary>
		private void SetStandablePosition( ref List<IsometricPosition> list, IsometricPosition targetPos, int maxHeight, int minHeight )
		{
			var states = GetStateArraySafe (targetPos);
			if (states != null) {
				var length = states.Length;
				if (targetPos.z < length) {
					var state = states [targetPos.z];
					if (state.canStandOn && !state.isExist) {
						list.Add (targetPos);
					}
				}

				// Example: a column of length 2 with maxHeight 3 is checked at layer 1.
				var localMaxHeight = maxHeight >= length ? length - 1 : maxHeight;
				targetPos.z = minHeight;
				// minHeight can exceed the column length, so this read goes through GetStateSafe.
				var state2 = GetStateSafe (states, targetPos.z);
				if (state2 != null && state2.canStandOn && !state2.isExist) {
					list.Add (targetPos);
				}

				targetPos.z = localMaxHeight;
				state2 = states [targetPos.z];
				if (state2.canStandOn && !state2.isExist) {
					list.Add (targetPos);
				}
			}
		}

		public IsometricPosition? FindPutablePosition( Vector3 targetPos, ItemTerritoryModel territoryModel, int rotation )
		{
			// Converts the world point to an isometric cell and delegates.
			return this.FindPutablePosition (IsometricUtil.WorldToIsometricPoint(targetPos), territoryModel, rotation);
		}
		/// <summary>
		/// Walks the diagonal of cells that share a screen point: (x - i, y - i, i) for i from
		/// maxHeight down to 0, so higher layers are tried first. It returns the first position
		/// that IsPutableWithoutAirAndWall accepts, or null if none does. Example: world (5, 3)
		/// with origin (0, 0) gives maxHeight 3 and tries (2, 0, 3), (3, 1, 2), (4, 2, 1) and then
		/// (5, 3, 0).
		/// </summary>
		public IsometricPosition? FindPutablePosition( IsometricPosition targetPos, ItemTerritoryModel territoryModel, int rotation )
		{
			var indexX = targetPos.x - this.FieldRange.originX;
			var indexY = targetPos.y - this.FieldRange.originY;
			// Uses the y index when x >= y and the x index otherwise, as an absolute value, then
			// caps it at FieldRange.height.
			var maxHeight = Mathf.Abs(targetPos.x >= targetPos.y? indexY : indexX);
			maxHeight = maxHeight <= this.FieldRange.height ? maxHeight : this.FieldRange.height;
			// Floor items only try layer 0 at the given x and y.
			if (territoryModel.IsFloor) {
				maxHeight = 0;
			}
			for ( int i = maxHeight; i >= 0; i-- )
			{
				if (IsPutableWithoutAirAndWall (indexX - i, indexY - i, i, territoryModel, rotation)) {
					return new IsometricPosition (targetPos.x - i, targetPos.y - i, i);
				}
			}

			return null;
		}

		public IsometricPosition? FindPutableWallPosition( Vector3 targetPos, ItemTerritoryModel territoryModel )
		{
			return this.FindPutableWallPosition (IsometricUtil.WorldToIsometricPoint(targetPos), territoryModel);
		}

		/// <summary>
		/// Snaps a wall item to a far wall. When x &gt; y it targets the high-x edge at rotation 0;
		/// when x &lt; y it targets the high-y edge at rotation 180, which swaps width and depth in
		/// IsPutable. newHeight measures how far the point lies past the last index, and the
		/// position is slid back along the diagonal by that amount. Example: width 10, originX 0
		/// and target (12, 4) give newHeight 3, so the result is (9, 1, 3). When x equals y, null
		/// is returned.
		/// </summary>
		public IsometricPosition? FindPutableWallPosition( IsometricPosition targetPos, ItemTerritoryModel territoryModel )
		{
			if (targetPos.x > targetPos.y) {
				int newHeight = targetPos.x - this.fieldRange.width - this.fieldRange.originX + 1;
				// z is clamped to 0, but x and y still shift by the unclamped newHeight, so a
				// point inside the field moves outward.
				var z = newHeight >= 0 ? newHeight : 0;
				var x = targetPos.x - newHeight;
				var y = targetPos.y - newHeight;
				var overY = y + territoryModel.depth - this.fieldRange.MaxY;
				// Pulls the item back along y so that y + depth ends at MaxY.
				if (overY >= 0) {
					y -= overY;
				}
				if ( IsPutable (x - this.FieldRange.originX, y - this.FieldRange.originY, z, territoryModel, 0) ) {
					return new IsometricPosition (x, y, z);
				}
			} else if (targetPos.x < targetPos.y) {
				int newHeight = targetPos.y - this.fieldRange.width - this.fieldRange.originY + 1;
				var z = newHeight >= 0 ? newHeight : 0;
				var x = targetPos.x - newHeight;
				var y = targetPos.y - newHeight;
				var overX = x + territoryModel.depth - this.fieldRange.MaxX;
				if (overX >= 0) {
					x -= overX;
				}
				if ( IsPutable (x - this.FieldRange.originX, y - this.FieldRange.originY, z, territoryModel, 180) ) {
					return new IsometricPosition (x, y, z);
				}
			}

			return null;
		}

		public IsometricPosition? FindStandablePosition( Vector3 targetPos )
		{
			return this.FindStandablePosition (IsometricUtil.WorldToIsometricPoint(targetPos));
		}

		/// <summary>
		/// Clamps the point into [Min, Max - 1] on x and y, then walks the same diagonal as
		/// FindPutablePosition from the highest layer down. It returns the first cell IsStandable
		/// accepts; otherwise it returns the original unclamped input, so the result is never null
		/// despite the nullable type.
		/// </summary>
		public IsometricPosition? FindStandablePosition( IsometricPosition targetPos )
		{
			var originPos = targetPos;
			var maxX = fieldRange.MaxX - 1;
			var maxY = fieldRange.MaxY - 1;
			var minX = fieldRange.MinX;
			var minY = fieldRange.MinY;
			if (targetPos.x > maxX) {
				targetPos.x = maxX;
			} else if (targetPos.x < minX) {
				targetPos.x = minX;
			}
			if (targetPos.y > maxY) {
				targetPos.y = maxY;
			} else if (targetPos.y < minY) {
				targetPos.y = minY;
			}
			var indexX = targetPos.x - this.FieldRange.originX;
			var indexY = targetPos.y - this.FieldRange.originY;
			var maxHeight = Mathf.Abs(targetPos.x >= targetPos.y? indexY : indexX);
			maxHeight = maxHeight <= fieldRange.height ? maxHeight : fieldRange.height;
			for ( int i = maxHeight; i >= 0; i-- )
			{
				if (IsStandable (indexX - i, indexY - i, i)) {
					return new IsometricPosition (targetPos.x - i, targetPos.y - i, i);
				}
			}

			return originPos;
		}

		/// <summary>
		/// Scans anti-diagonals of index space outward from the origin corner. For each sum i it
		/// tries x index j from i down to 0 with y = i - j; for example, i = 2 tries (2, 0), (1, 1)
		/// and then (0, 2). Items with height try every layer from the bottom, while flat items
		/// only try layer 0. Rotation is always 0, and null means nothing fits.
		/// </summary>
		public IsometricPosition? SearchPutablePosition( ItemTerritoryModel territoryModel )
		{
			for( int i = 0; i < fieldRange.width - 1; i++ )
			{
				for( int j = i; j >= 0; j-- )
				{
					var oneDimArray = States [j].array [i-j].array;
					if (territoryModel.height > 0) {
						for (int k = 0; k < oneDimArray.Length; k++) {
							if (IsPutable (j, i - j, k, territoryModel, 0)) {
								return new IsometricPosition (j + this.FieldRange.originX, i - j + this.FieldRange.originY, k);
							}
						}
					} else {
						if (IsPutable (j, i - j, 0, territoryModel, 0)) {
							return new IsometricPosition (j + this.FieldRange.originX, i - j + this.FieldRange.originY, 0);
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Tries the center column first, then square rings of growing size, and returns the first
		/// spot IsPutable accepts at rotation 0. Tested heights are center.z + k for k up to the
		/// column length - 1, so they start at center.z rather than 0. Only rings 1 to radius - 1
		/// are searched, so a radius of 1 or less checks the center only. Returns null when the
		/// center is off the grid or nothing fits.
		/// </summary>
		public IsometricPosition? SearchPutablePosition( ItemTerritoryModel territoryModel, IsometricPosition center, int radius )
		{
			var indexX = center.x - fieldRange.originX;
			var indexY = center.y - fieldRange.originY;
			if (indexX >= States.Length || indexX < 0) {
				return null;
			}
			var twoDimArray = States [indexX].array;
			if (indexY >= twoDimArray.Length || indexY < 0) {
				return null;
			}
			var oneDimArray = twoDimArray [indexY].array;
			for (int i = 0; i < oneDimArray.Length; i++) {
				var height = center.z + i;
				if (IsPutable (indexX, indexY, height, territoryModel, 0)) {
					return new IsometricPosition (center.x, center.y, height);
				}
			}

			for( int radiusCounter = 1; radiusCounter < radius; radiusCounter++ )
			{
				// Each ring starts one step further down-left and walks 2r cells along +x, then
				// +y, then -x, then -y, ending on its start corner, ready for the next ring.
				// Example for r = 1 around (5, 5): (4, 4), (5, 4), (6, 4), (6, 5), (6, 6), (5, 6),
				// (4, 6), (4, 5).
				indexX--;
				indexY--;
				for (int j = 0; j < radiusCounter * 2; j++) {
					// Off-grid cells still advance the walk, so the ring keeps its shape even
					// where it leaves the field.
					if (indexX >= States.Length || indexX < 0) {
						indexX ++;
						continue;
					}
					twoDimArray = States [indexX].array;
					if (indexY >= twoDimArray.Length || indexY < 0) {
						indexX ++;
						continue;
					}
					oneDimArray = twoDimArray [indexY].array;
					for (int k = 0; k < oneDimArray.Length; k++) {
						var height = center.z + k;
						if (IsPutable (indexX, indexY, height, territoryModel, 0)) {
							return new IsometricPosition (indexX + fieldRange.originX, indexY + fieldRange.originY, height);
						}
					}
					indexX ++;
				}

				for (int j = 0; j < radiusCounter * 2; j++) {
					if (indexX >= States.Length || indexX < 0) {
						indexY ++;
						continue;
					}
					twoDimArray = States [indexX].array;
					if (indexY >= twoDimArray.Length || indexY < 0) {
						indexY ++;
						continue;
					}
					oneDimArray = twoDimArray [indexY].array;
					for (int k = 0; k < oneDimArray.Length; k++) {
						var height = center.z + k;
						if (IsPutable (indexX, indexY, height, territoryModel, 0)) {
							return new IsometricPosition (indexX + fieldRange.originX, indexY + fieldRange.originY, height);
						}
					}
					indexY ++;
				}
				for (int j = 0; j < radiusCounter * 2; j++) {
					if (indexX >= States.Length || indexX < 0) {
						indexX --;
						continue;
					}
					twoDimArray = States [indexX].array;
					if (indexY >= twoDimArray.Length || indexY < 0) {
						indexX--;
						continue;
					}
					oneDimArray = twoDimArray [indexY].array;
					for (int k = 0; k < oneDimArray.Length; k++) {
						var height = center.z + k;
						if (IsPutable (indexX, indexY, height, territoryModel, 0)) {
							return new IsometricPosition (indexX + fieldRange.originX, indexY + fieldRange.originY, height);
						}
					}
					indexX --;
				}
				for (int j = 0; j < radiusCounter * 2; j++) {
					if (indexX >= States.Length || indexX < 0) {
						indexY --;
						continue;
					}
					twoDimArray = States [indexX].array;
					if (indexY >= twoDimArray.Length || indexY < 0) {
						indexY--;
						continue;
					}
					oneDimArray = twoDimArray [indexY].array;
					for (int k = 0; k < oneDimArray.Length; k++) {
						var height = center.z + k;
						if (IsPutable (indexX, indexY, height, territoryModel, 0)) {
							return new IsometricPosition (indexX + fieldRange.originX, indexY + fieldRange.originY, height);
						}
					}
					indexY --;
				}
			}

			return null;
		}

		/// <summary>
		/// Uses index depth - 1 as the far x column and the far y row. For each offset i from depth
		/// - territory.depth down to 0, it tries the high-x wall cell (depth - 1, i) at rotation 0
		/// and then the high-y wall cell (i, depth - 1) at rotation 180. Each cell is tried over
		/// every layer from the bottom, and null means nothing fits.
		/// </summary>
		public IsometricPosition? SearchPutableWallPosition( ItemTerritoryModel territoryModel )
		{
			var diagonal = fieldRange.depth - 1;
			var oneDimArray = States [diagonal].array [diagonal].array;
			var fieldMax = fieldRange.depth - territoryModel.depth;
			for( int i = fieldMax; i >= 0; i-- )
			{
				oneDimArray = States [diagonal].array [i].array;
				for (int j = 0; j < oneDimArray.Length; j++) {
					if (IsPutable (diagonal, i, j, territoryModel, 0)) {
						return new IsometricPosition (diagonal + this.FieldRange.originX, i + this.FieldRange.originY, j);
					}
				}

				oneDimArray = States [i].array [diagonal].array;
				for (int j = 0; j < oneDimArray.Length; j++) {
					if (IsPutable (i, diagonal, j, territoryModel, 180)) {
						return new IsometricPosition (i + this.FieldRange.originX, diagonal + this.FieldRange.originY, j);
					}
				}
			}
			return null;
		}
			
		/// <summary>
		/// Manager内の全FieldからStandableなPositionを検索する
		/// </summary>
		/// <returns>The standable position.</returns>
		public IsometricPosition SearchStandablePosition()
		{
			// The middle cell at z 0; integer division rounds down, so a width of 7 gives index 3.
			// If nothing standable is found, this center is returned anyway.
			var center = new IsometricPosition (fieldRange.originX + fieldRange.width / 2, fieldRange.originY + fieldRange.depth / 2, 0);

			var standablePosition = this.SearchStandablePosition (center, true);
			return standablePosition.HasValue ? standablePosition.Value : center;
		}
			
		/// <summary>
		/// centerから近い位置にあるstandableな場所を探す、見つからない場合はnullを返す
		/// </summary>
		/// <returns>Set standable position.</returns>
		/// <param name="center">Center.</param>
		/// <param name="inCludeCenter">If set to <c>true</c> in clude center.</param>
		public IsometricPosition? SearchStandablePosition( IsometricPosition center, bool inCludeCenter = true )
		{
			// The default radius is half the field width.
			return this.SearchStandablePosition (center, fieldRange.width/2, inCludeCenter);
		}

		/// <summary>
		/// centerからradiusな位置にあるstandableな場所を探す、最初に見つかったやつを返します
		/// 見つからない場合はnullを返す
		/// </summary>
		/// <returns>Set standable position.</returns>
		/// <param name="center">Center.</param>
		/// <param name="inCludeCenter">If set to <c>true</c> in clude center.</param>
		/// <param name="radius">Radius.</param>
		public IsometricPosition? SearchStandablePosition( IsometricPosition center, int radius, bool inCludeCenter = true )
		{
			// Prefers ground: it returns the first cell that is standable at layer 0, testing the
			// center (when included) and then rings walked as in SearchPutablePosition. The first
			// standable upper layer met along the way is kept in nearHeightPos and returned only
			// when no ring yields a ground cell. For ring cells with more than one layer, the
			// upper layer tested is center.z plus the ring number. Returns null when the center is
			// off the grid or nothing qualifies.
			var indexX = center.x - fieldRange.originX;
			var indexY = center.y - fieldRange.originY;
			if (indexX >= States.Length || indexX < 0) {
				return null;
			}
			var twoDimArray = States [indexX].array;
			if (indexY >= twoDimArray.Length || indexY < 0) {
				return null;
			}
			var oneDimArray = twoDimArray [indexY].array;
			IsometricPosition? nearHeightPos = null;
			// With inCludeCenter false the center column is skipped entirely, and the search
			// starts on ring 1.
			if (inCludeCenter) {
				// 中心点を探索
				if (IsStandable (indexX, indexY, 0)) {
					return new IsometricPosition (center.x, center.y, 0);
				}

				// 中心点以下の階層を探索し近似値を探す
				for (int i = 1; i < oneDimArray.Length; i++) {
					var height = center.z + i;
					if (IsStandable (indexX, indexY, height)) {
						nearHeightPos = new IsometricPosition (center.x, center.y, height);
						break;
					}
				}
			}

			for( int radiusCounter = 1; radiusCounter < radius; radiusCounter++ )
			{
				//case 1
				indexX--;
				indexY--;
				for (int j = 0; j < radiusCounter * 2; j++) {
					if (indexX >= States.Length || indexX < 0) {
						indexX ++;
						continue;
					}
					twoDimArray = States [indexX].array;
					if (indexY >= twoDimArray.Length || indexY < 0) {
						indexX ++;
						continue;
					}
					if (IsStandable (indexX, indexY, 0)) {
						return new IsometricPosition (indexX + fieldRange.originX, indexY + fieldRange.originY, 0 );
					}
					if ( !nearHeightPos.HasValue ) {
						oneDimArray = twoDimArray [indexY].array;
						for (int k = 1; k < oneDimArray.Length; k++) {
							var height = center.z + radiusCounter;
							if (IsStandable (indexX, indexY, height)) {
								nearHeightPos = new IsometricPosition (indexX + fieldRange.originX, indexY + fieldRange.originY, height);
								break;
							}
						}
					}
					indexX ++;
				}

				//case 2
				for (int j = 0; j < radiusCounter * 2; j++) {
					if (indexX >= States.Length || indexX < 0) {
						indexY ++;
						continue;
					}
					twoDimArray = States [indexX].array;
					if (indexY >= twoDimArray.Length || indexY < 0) {
						indexY ++;
						continue;
					}
					if (IsStandable (indexX, indexY, 0)) {
						return new IsometricPosition (indexX + fieldRange.originX, indexY + fieldRange.originY, 0 );
					}
					if ( !nearHeightPos.HasValue ) {
						oneDimArray = twoDimArray [indexY].array;
						for (int k = 1; k < oneDimArray.Length; k++) {
							var height = center.z + radiusCounter;
							if (IsStandable (indexX, indexY, height)) {
								nearHeightPos = new IsometricPosition (indexX + fieldRange.originX, indexY + fieldRange.originY, height);
								break;
							}
						}
					}
					indexY ++;
				}

				//case 3
				for (int j = 0; j < radiusCounter * 2; j++) {
					if (indexX >= States.Length || indexX < 0) {
						indexX --;
						continue;
					}
					twoDimArray = States [indexX].array;
					if (indexY >= twoDimArray.Length || indexY < 0) {
						indexX--;
						continue;
					}
					if (IsStandable (indexX, indexY, 0)) {
						return new IsometricPosition (indexX + fieldRange.originX, indexY + fieldRange.originY, 0 );
					}
					if ( !nearHeightPos.HasValue ) {
						oneDimArray = twoDimArray [indexY].array;
						for (int k = 1; k < oneDimArray.Length; k++) {
							var height = center.z + radiusCounter;
							if (IsStandable (indexX, indexY, height)) {
								nearHeightPos = new IsometricPosition (indexX + fieldRange.originX, indexY + fieldRange.originY, height);
								break;
							}
						}
					}
					indexX --;
				}
				for (int j = 0; j < radiusCounter * 2; j++) {
					if (indexX >= States.Length || indexX < 0) {
						indexY --;
						continue;
					}
					twoDimArray = States [indexX].array;
					if (indexY >= twoDimArray.Length || indexY < 0) {
						indexY--;
						continue;
					}
					if (IsStandable (indexX, indexY, 0)) {
						return new IsometricPosition (indexX + fieldRange.originX, indexY + fieldRange.originY, 0 );
					}
					if ( !nearHeightPos.HasValue ) {
						oneDimArray = twoDimArray [indexY].array;
						for (int k = 1; k < oneDimArray.Length; k++) {
							var height = center.z + radiusCounter;
							if (IsStandable (indexX, indexY, height)) {
								nearHeightPos = new IsometricPosition (indexX + fieldRange.originX, indexY + fieldRange.originY, height);
								break;
							}
						}
					}
					indexY --;
				}
			}

			return nearHeightPos;
		}

		/// <summary>
		/// A new ANodeLogic per call keeps path searches independent of each other.
		/// </summary>
		public Queue<IsometricPosition> SearchPath( IsometricPosition startPos, IsometricPosition goalPos )
		{
			var aNode = new ANodeLogic (  );
			return aNode.GetResult(this, startPos, goalPos, 0);
		}
			
		/// <summary>
		/// Checks a set of cells, with the height cap taken from the first cell's z: first z +
		/// height must not exceed FieldRange.height. An empty list throws
		/// ArgumentOutOfRangeException at targetPositions[0]. Any cell outside the grid fails, and
		/// with height 0 only that bounds test runs. Otherwise, a cell's z layer must be placeable
		/// and empty, and layers above it must not block the item. A z above the column counts as
		/// open air unless z &lt;= 0.
		/// </summary>
		public bool IsPutable( List<IsometricPosition> targetPositions, int height = 0, bool canPutOn = false )
		{
			int maxHeight = targetPositions [0].z + height;
			if (this.FieldRange.height < maxHeight) {
				return false;
			}

			foreach (var targetPos in targetPositions) {
				var states = GetStateArraySafe (targetPos);
				if (states == null) {
					return false;
				}

				if (height == 0) {
					continue;
				}

				var state = GetStateSafe (states, targetPos.z);
				if (state == null) {
					if (targetPos.z <= 0) {
						return false;
					}
					continue;
				}
				if (!state.canPutOn || state.isExist) {
					return false;
				}
				var layer = states.Length;
				// Case one: the column ends at or below the item's top, so every layer above z
				// must be empty. Case two: the column goes past the top, so the layers strictly
				// between z and the top must be empty and the top slot may be occupied only when
				// canPutOn is true. Example: z = 1, height 2 and column length 3 check only layer
				// 2.
				if (targetPos.z + 1 < layer && layer <= maxHeight) {
					for (int i = targetPos.z + 1; i < layer; i++) {
						if ( states[i].isExist ) {
							return false;
						}
					}
				} else if ( maxHeight < layer ) {
					for (int i = targetPos.z + 1; i < maxHeight; i++) {
						if ( states[i].isExist ) {
							return false;
						}
					}
					//top layer
					if (states [maxHeight].isExist && !canPutOn) {
						return false;
					}
				}
			}

			return true;
		}

		public bool IsPutable( IsometricPosition targetPos, ItemTerritoryModel territoryModel, int rotation )
		{
			return IsPutable (targetPos.x - this.FieldRange.originX, targetPos.y - this.FieldRange.originY, targetPos.z, territoryModel, rotation);
		}

		/// <summary>
		/// Checks a footprint starting at the given indices. Rotation 180 swaps width and depth;
		/// any other value uses them as given. Fails if z + height exceeds FieldRange.height or any
		/// footprint cell leaves the grid, and floor items stop after that bounds test. For other
		/// items each cell follows the same layer rules as the list overload, with the territory's
		/// canPutOn deciding whether an occupied top slot is allowed.
		/// </summary>
		public bool IsPutable( int indexX, int indexY, int indexZ, ItemTerritoryModel territoryModel, int rotation )
		{
			int maxHeight = indexZ + territoryModel.height;
			if (this.FieldRange.height < maxHeight) {
				return false;
			}
			int width = rotation != 180 ? territoryModel.width : territoryModel.depth;
			int depth = rotation != 180 ? territoryModel.depth : territoryModel.width;
			for (int x = 0; x < width; x++) {
				int targetX = indexX + x;
				if (targetX >= States.Length || targetX < 0) {
					return false;
				}
				for (int y = 0; y < depth; y++) {
					int targetY = indexY + y;
					var targetArray = States [targetX].array;
					if (targetY >= targetArray.Length || targetY < 0) {
						return false;
					}
					if (territoryModel.IsFloor) {
						continue;
					}
					var targetState = targetArray [targetY].array;
					var targetLength = targetState.Length;
					// A z above this column's length counts as free air for the cell when z > 0,
					// while z = 0 without a layer, or a negative z, fails.
					if (indexZ >= targetLength || indexZ < 0) {
						if (indexZ > 0) {
							continue;
						}
						return false;
					}
					var state = targetState [indexZ];
					if (!state.canPutOn || state.isExist) {
						return false;
					}

					// h < layer before check
					if (indexZ + 1 < targetLength && targetLength <= maxHeight) {
						for (int h = indexZ + 1; h < targetLength; h++) {
							if (targetState[h].isExist) {
								return false;
							}
						}
					} else if (maxHeight < targetLength) {
						for (int h = indexZ + 1; h < maxHeight; h++) {
							if (targetState [h].isExist) {
								return false;
							}
						}

						//top layer
						if (targetState [maxHeight].isExist && !territoryModel.canPutOn) {
							return false;
						}
					}
				}
			}

			return true;
		}

		public bool IsPutableWithoutWall( IsometricPosition targetPos, ItemTerritoryModel territoryModel, int rotation )
		{
			return IsPutableWithoutWall (targetPos.x - this.FieldRange.originX, targetPos.y - this.FieldRange.originY, targetPos.z, territoryModel, rotation);
		}

		/// <summary>
		/// Same rules as IsPutable, except the last x index and last y index count as out of range,
		/// so the footprint cannot touch the far row or column.
		/// </summary>
		public bool IsPutableWithoutWall( int indexX, int indexY, int indexZ, ItemTerritoryModel territoryModel, int rotation )
		{
			int maxHeight = indexZ + territoryModel.height;
			if (this.FieldRange.height < maxHeight) {
				return false;
			}
			int width = rotation != 180 ? territoryModel.width : territoryModel.depth;
			int depth = rotation != 180 ? territoryModel.depth : territoryModel.width;
			for (int x = 0; x < width; x++) {
				int targetX = indexX + x;
				if (targetX >= States.Length - 1 || targetX < 0) {
					return false;
				}
				for (int y = 0; y < depth; y++) {
					int targetY = indexY + y;
					var targetArray = States [targetX].array;
					if (targetY >= targetArray.Length - 1 || targetY < 0) {
						return false;
					}
					if (territoryModel.IsFloor) {
						continue;
					}
					var targetState = targetArray [targetY].array;
					var targetLength = targetState.Length;
					if (indexZ >= targetLength || indexZ < 0) {
						if (indexZ > 0) {
							continue;
						}
						return false;
					}
					var state = targetState [indexZ];
					if (!state.canPutOn || state.isExist) {
						return false;
					}

					// h < layer before check
					if (indexZ + 1 < targetLength && targetLength <= maxHeight) {
						for (int h = indexZ + 1; h < targetLength; h++) {
							if (targetState[h].isExist) {
								return false;
							}
						}
					} else if (maxHeight < targetLength) {
						for (int h = indexZ + 1; h < maxHeight; h++) {
							if (targetState [h].isExist) {
								return false;
							}
						}
						//top layer
						if (targetState [maxHeight].isExist && !territoryModel.canPutOn) {
							return false;
						}
					}
				}
			}

			return true;
		}

		public bool IsPutableWithoutAirAndWall( IsometricPosition targetPos, ItemTerritoryModel territoryModel, int rotation )
		{
			return IsPutableWithoutAirAndWall (targetPos.x - this.FieldRange.originX, targetPos.y - this.FieldRange.originY, targetPos.z, territoryModel, rotation);
		}

		/// <summary>
		/// Like IsPutableWithoutWall, but there is no FieldRange.height cap and the support rule is
		/// stricter. A non-floor cell at z &gt; 0 needs the layer below it occupied, so an item
		/// cannot float. Columns no taller than z are skipped rather than failed. The result is
		/// true only if at least one footprint cell was actually checked, or the item is a floor
		/// item, so a footprint lying entirely in air fails.
		/// </summary>
		public bool IsPutableWithoutAirAndWall( int indexX, int indexY, int indexZ, ItemTerritoryModel territoryModel, int rotation )
		{
			int maxHeight = indexZ + territoryModel.height;
			// Turns true once any cell passes every check; it starts false so an all-skipped
			// footprint is rejected.
			bool activeOut = false;
			int width = rotation != 180 ? territoryModel.width : territoryModel.depth;
			int depth = rotation != 180 ? territoryModel.depth : territoryModel.width;
			for (int x = 0; x < width; x++) {
				int targetX = indexX + x;
				if (targetX >= States.Length - 1 || targetX < 0) {
					return false;
				}
				var targetArray = States [targetX].array;
				for (int y = 0; y < depth; y++) {
					int targetY = indexY + y;
					if (targetY >= targetArray.Length - 1 || targetY < 0) {
						return false;
					}
					if (territoryModel.IsFloor) {
						activeOut = true;
						continue;
					}
					var targetState = targetArray [targetY].array;
					var targetLength = targetState.Length;
					if (targetLength <= indexZ) {
						continue;
					}
					var state = targetState [indexZ];
					if (!state.canPutOn) {
						return false;
					}
					// With maxHeight 0, meaning z 0 and zero height, an occupied base layer is
					// allowed.
					if (maxHeight > 0 && state.isExist) {
						return false;
					}
					// Example: an item at z = 2 over a cell whose layer 1 is empty is rejected.
					if (indexZ > 0 && !targetState [indexZ - 1].isExist) {
						return false;
					}
					//以下　演出用
					// h < layer before check
					if (indexZ + 1 < targetLength && targetLength <= maxHeight) {
						for (int h = indexZ + 1; h < targetLength; h++) {
							if (targetState[h].isExist) {
								return false;
							}
						}
					} else if (maxHeight < targetLength) {
						for (int h = indexZ + 1; h < maxHeight; h++) {
							if (targetState [h].isExist) {
								return false;
							}
						}

						//top layer
						if (targetState [maxHeight].isExist && !territoryModel.canPutOn) {
							return false;
						}
					}

					activeOut = true;
				}
			}

			return activeOut;
		}

		public bool IsStandable( IsometricPosition targetPosition )
		{
			return IsStandable ( targetPosition.x - this.FieldRange.originX, targetPosition.y - this.FieldRange.originY, targetPosition.z );
		}

		/// <summary>
		/// Standable means the layer exists, canStandOn is set and isExist is clear. The last x
		/// index and last y index always return false, as in IsPutableWithoutWall.
		/// </summary>
		public bool IsStandable( int indexX, int indexY, int indexZ )
		{
			if (indexX >= States.Length - 1 || indexX < 0) {
				return false;
			}
			var twoDimArray = States [indexX].array;
			if (indexY >= twoDimArray.Length - 1 || indexY < 0) {
				return false;
			}
			var oneDimArray = twoDimArray [indexY].array;
			if (indexZ >= oneDimArray.Length || indexZ < 0) {
				return false;
			}
			var state = oneDimArray [indexZ];
			if (!state.canStandOn || state.isExist) {
				return false;
			}

			return true;
		}

		/// <summary>
		/// Determines whether this instance is in open field range the specified targetPosition.
		/// </summary>
		/// <returns><c>true</c> if this instance is in open field range the specified targetPosition; otherwise, <c>false</c>.</returns>
		/// <param name="targetPosition">Target position.</param>
		public bool IsInFieldRange( IsometricPosition targetPosition )
		{
			// Compares world x and y against origin and origin + size with both ends inclusive, so
			// originX 0 and width 10 accept x from 0 through 10. z is not checked.
			if ( targetPosition.x < this.FieldRange.originX
				|| targetPosition.x >  this.FieldRange.originX + this.FieldRange.width
				|| targetPosition.y < this.FieldRange.originY
				|| targetPosition.y > this.FieldRange.originY + this.FieldRange.depth )
			{
				return false;
			}
			else
			{
				return true;
			}
		}

		/// <summary>
		/// Raycastでwallが当たる座標がInしているか検知する
		/// 当たる場所がFieldをinしている時はfalseを返す。
		/// F10などで当たった時はtrueが返る予定。
		/// </summary>
		/// <returns><c>true</c> if this instance is outside of wall the specified targetPosition; otherwise, <c>false</c>.</returns>
		/// <param name="targetPosition">Target position.</param>
		public bool IsOutsideOfWall( IsometricPosition targetPosition )
		{
			// Passes offset indices, so the comparison below is made against the origin values
			// again.
			return IsOutsideOfWall (targetPosition.x - this.FieldRange.originX, targetPosition.y - this.FieldRange.originY);
		}

		/// <summary>
		/// Raycastでwallが当たる座標がInしているか検知する
		/// 当たる場所がFieldをinしている時はfalseを返す。
		/// F10などで当たった時はtrueが返る予定。
		/// </summary>
		/// <returns><c>true</c> if this instance is outside of wall the specified index; otherwise, <c>false</c>.</returns>
		/// <param name="indexX">Index x.</param>
		/// <param name="indexY">Index y.</param>
		public bool IsOutsideOfWall( int indexX, int indexY )
		{
			// True when either index is at or above its origin value; false only when both are
			// below.
			return (indexX >= this.FieldRange.originX || indexY >= this.FieldRange.originY) ? true : false;
		}

		public IsometricPosition IsometricToStateIndex(IsometricPosition targetPosition)
		{
			// Subtracts the origin from x and y only; z passes through unchanged, matching how
			// States is indexed throughout.
			return new IsometricPosition (targetPosition.x - this.FieldRange.originX, targetPosition.y - this.FieldRange.originY, targetPosition.z);
		}
	}
}

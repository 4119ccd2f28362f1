/*
 * Makes an item movable on the isometric grid. Initialize builds the tile footprint, the reactive
 * state and the pointer and drag streams. A long press turns IsEditing on, which snapshots
 * undoPosition, and later drags feed MoveAlongGrid. MoveAlongGrid searches upward for the first
 * layer the GridManager accepts and sets isPlaceable and the tile color. PlaceOn writes the
 * footprint into the GridManager, PlaceOff opens those cells, and ActionCancel returns to the
 * snapshot. The brightness pulses while editing, and Rotation, dragAdjustment and isPlaceable are
 * shared between these handlers.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UniRx;
using UniRx.Triggers;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Utils;
using Selririx.Pocoran.Triggers;
using Selririx.Pocoran.Managers;
using Selririx.Framework;
using UnityEngine.EventSystems;

namespace Selririx.Pocoran.Controllers
{
	public class GridMoveableItemBase : CustomMonoBehaviour
	{
		public GridTileController gridTileController;
		public Renderer renderer;
		public TerritoryModel _territory;

		public ReactiveProperty<int> SortingOrder{ get; private set; }  //Set and Init are located in Initialize Method

		//Mouse event
		public IObservable<GridMoveableItemBase> ClickObservable { get; set; }   //Set is located in Initialize methods.
		public IObservable<GridMoveableItemBase> LongPressObservable { get; set; }   //Set is located in Initialize methods.
		public IObservable<IsometricPosition?> ClickOnGridObservable{get;private set;}

		//Edit event
		public ReactiveProperty<bool> IsEditing{ get; set; }
		public IObservable<PointerEventData> DragBeginObservable{ get; private set; }
		public IObservable<IsometricPosition> DragObservable{ get; private set; }

		//optional values
		public int Rotation{get;set;}

		//Private values
		protected float brightnessValue = 0.5f;
		protected bool isLowerBrightness;
		protected bool isPlaceable;
		/// <summary>
		/// This is captured each time IsEditing turns true, and ActionCancel returns to it.
		/// </summary>
		protected Vector3 undoPosition;
		/// <summary>
		/// This is the world offset between the cursor and the footprint's Min tile at drag start,
		/// so the item keeps its grip point instead of jumping to the cursor.
		/// </summary>
		Vector3 dragAdjustment;
		bool isAutoRotate;

		//Method
		public void Initialize(TerritoryItemModel territoryItemModel, bool isAutoRotate){

			//Set values
			SortingOrder = new ReactiveProperty<int> (territoryItemModel.sorttingOrder);
			this.isAutoRotate = isAutoRotate;
			// Each call attaches new trigger components, so an item is set up with a single
			// Initialize call; _territory must already be assigned.
			var triggers = this.gameObject.AddComponent<ObservableEventTrigger> ();
			var customTrigger = this.gameObject.AddComponent<ObservablePointerDownTrigger> ();
			//Set default Transform
			gridTileController.Initialize (new TileSettingParameter (_territory.origin, _territory.width, _territory.depth));

			// Only 180 is handled here; any other stored rotation leaves Rotation at 0 and the
			// footprint unreversed.
			if (territoryItemModel.rotation == 180) {
				Rotation = 180;
				gridTileController.ReversePosition ();
			}

			SetPosition (territoryItemModel.GetIsometricPosition());
			gridTileController.SetGridStates (_territory.height, _territory.canPutOn, _territory.canStandOn);

			IsEditing = new ReactiveProperty<bool> (false);
			// DistinctUntilChanged passes only real transitions, so the snapshot is taken once per
			// entry into editing.
			IsEditing.DistinctUntilChanged ().Subscribe(a=>
			{
				// ドラッグ開始からドラッグ終了までに移動に取り消しがあるかもしれないので初期値待避
				if(a)
				{
					undoPosition = transform.position;
					isPlaceable = true;
				}
			});

			//Subscribe Event
			ClickObservable = customTrigger.OnPointerDownAsObservable ().Select (_ => this).Publish ().RefCount ();
			LongPressObservable = customTrigger.OnLongPointerDownAsObservable().Select(_ => this).Publish().RefCount();
			LongPressObservable.Subscribe (x=>{	
				IsEditing.Value = true;	
			});

			// Drags are ignored unless the item is in editing mode.
			DragBeginObservable = triggers.OnBeginDragAsObservable().Where(_ => IsEditing.Value).Publish().RefCount();
			DragBeginObservable.Subscribe (_ => {
				dragAdjustment = Camera.main.ScreenToWorldPoint(Input.mousePosition) - IsometricUtil.IsometricToWorldPoint(gridTileController.Min);
			});

			DragObservable = triggers.OnDragAsObservable().Where(_ => IsEditing.Value).Select(_ =>
				{
					return IsometricUtil.WorldToIsometricPoint((Vector2)(Camera.main.ScreenToWorldPoint(Input.mousePosition) - dragAdjustment), 0);
				}).Publish().RefCount();
			// MoveAlongGrid runs only when the cursor cell differs from the current Min in x or y,
			// not on every drag event.
			DragObservable.Where(i => i.x != gridTileController.Min.x || i.y != gridTileController.Min.y).Subscribe (i =>
			{
				MoveAlongGrid(i);
			});

			SortingOrder.Subscribe (s =>
				{
					renderer.sortingOrder = s;
				});

			// Every frame while editing, brightness steps by Time.deltaTime toward the active
			// bound. At 60 fps that is about 0.017 per frame, so one sweep between 0.4 and 0.95
			// takes roughly half a second.
			this.UpdateAsObservable().Where(_=>IsEditing.Value).Subscribe(isPlaceable =>{

				if(brightnessValue > 0.95f) isLowerBrightness = true;
				if(brightnessValue < 0.4f) isLowerBrightness = false;

				if(isLowerBrightness)
				{
					brightnessValue -= Time.deltaTime;
				}else
				{
					brightnessValue += Time.deltaTime;
				}
				SetBrightness(brightnessValue);
			});
		}

		public void MoveAlongGrid(IsometricPosition targetPosition)
		{
			if (isAutoRotate) {

				//6*6カーソルの座標が候補よりも左下方向にあったら、候補を左下方向にくるんと回す(挙動管理)
				IsometricPosition tempPosition = gridTileController.Max;
				// When the footprint's far corner sits at (9,9), SlideTurn runs before the target
				// is recomputed.
				if (tempPosition.x == 9 && tempPosition.y == 9) {
					SlideTurn ();
				}
				// A target with x greater than y is pinned to x 9 with rotation 0. Otherwise it is
				// pinned to y 9 with rotation 180, rotating first if needed.
				if (targetPosition.x > targetPosition.y) {
					//右上向き
					if (Rotation == 180) {

						Rotate();
					}
					targetPosition = new IsometricPosition (9, targetPosition.y, 0);
				} else {
					//左下向き
					if (Rotation != 180) {

						Rotate ();
					}
					targetPosition = new IsometricPosition (targetPosition.x, 9, 0);
				}
			}	

			// セーフティのためFieldRange外ではなにもしない
			if (!SingletonMonoBehaviour<GridManager>.Instance.IsInFieldRange(targetPosition))
				return;

			// This is the far corner of the footprint, and width and depth swap at 180. For origin
			// (2,3), width 2 and depth 3, it is (3,5), or (4,4) when rotated.
			int targetX = targetPosition.x + _territory.width - 1;
			int targetY = targetPosition.y + _territory.depth - 1;

			if (Rotation == 180) {
				targetX = targetPosition.x + _territory.depth - 1;
				targetY = targetPosition.y + _territory.width - 1;
			}

			// キャラクターセーフティ
			var selfCheckPosition = new IsometricPosition(targetX, targetY, 0);
			if (!SingletonMonoBehaviour<GridManager>.Instance.IsInFieldRange(selfCheckPosition)) {
				return;
			}

			gridTileController.SetTransparency (0f);

			var placeTargetPosition = new IsometricPosition (targetPosition.x, targetPosition.y, targetPosition.z);
			// Climbs from the requested z one layer at a time, at most FieldRange.height minus
			// territory height times, moving both the transform and the tiles. It stops at the
			// first layer where every tile is putable.
			for (int i = 0; i < SingletonMonoBehaviour<GridManager>.Instance.FieldRange.height - _territory.height; i++) {
				transform.position += gridTileController.GetMobileVector (placeTargetPosition);
				gridTileController.UpdatePosition (placeTargetPosition);

				if (SingletonMonoBehaviour<GridManager>.Instance.IsPutable (gridTileController.TilePositions)) {
					break;
				}
				placeTargetPosition.z += 1;
			}
			// If the found cell has no state, the tiles turn red and the method returns without
			// changing isPlaceable.
			GridState state = SingletonMonoBehaviour<GridManager>.Instance.GetStateSafe(placeTargetPosition);
			//ブロック物じゃない時はreturn
			if(state == null)
			{
				gridTileController.SetColor(Color.red);
				return;
			}
			// Check CharacterPutOn
			if (state.canPutOn) {
				isPlaceable = true;
				gridTileController.SetColor (Color.white);
			} else {
				transform.position += gridTileController.GetMobileVector (targetPosition);
				gridTileController.UpdatePosition (targetPosition);

				if (placeTargetPosition.z > targetPosition.z) {
					isPlaceable = false;
					gridTileController.SetColor (Color.red);
				} else {
					isPlaceable = true;
					gridTileController.SetColor (Color.white);
				}
			}

			UpdateGUIPosition ();
		}

		/// <summary>
		/// アイテムの明るさ
		/// </summary>
		/// <param name="value">Value.</param>
		public void SetBrightness(float value){

			// This is an exact type check, so any other renderer is treated as a skeleton and
			// needs a SkeletonAnimation on the same object.
			if (typeof(SpriteRenderer) == renderer.GetType ()) {

				// キャラの描画設定
				renderer.material.color = new Color (value, value, value);
			} else {

				// ブロックの描画設定
				var sa = renderer.gameObject.GetComponent<SkeletonAnimation> ();
				var s = sa.Skeleton;
				s.R = value;
				s.G = value;
				s.B = value;

			}
		}

		public void SetColor(Color setColor){
			//スプライトはmaterial.color
			renderer.material.color = setColor;
		}

		/// <summary>
		/// Turns the item 180 degrees about Y, mirrors the footprint, re-anchors it at its tile
		/// origin and toggles Rotation. If Min or Max then leaves the field, RotateReverse repeats
		/// the same steps to undo it.
		/// </summary>
		public void Rotate()
		{
			transform.Rotate (new Vector3(0, 180, 0));

			gridTileController.ReversePosition ();

			SetPosition (gridTileController.GetTileOrigin ());

			Rotation = Rotation == 180 ? 0 : 180;

			if (!CheckPosition ()) {
				RotateReverse ();
			}
		}

		void RotateReverse()
		{
			transform.Rotate (new Vector3(0, 180, 0));

			gridTileController.ReversePosition ();

			SetPosition (gridTileController.GetTileOrigin ());

			Rotation = Rotation == 180 ? 0 : 180;
		}

		private bool CheckPosition()
		{
			IsometricPosition position1 = gridTileController.Min;
			IsometricPosition position2 = gridTileController.Max;

			bool a1 = SingletonMonoBehaviour<GridManager>.Instance.IsInFieldRange (position1);
			bool a2 = SingletonMonoBehaviour<GridManager>.Instance.IsInFieldRange (position2);

			// True only when both corners are inside the field range.
			return a1 ? a2 : false;
		}

		//回転処理に付随する横並びソート（ドラッグ時用）
		public void SlideTurn()
		{

			//筐体基準
			if (!isAutoRotate) {
				return;
			}

			// For a field width of 20, this gives 9.
			var x = SingletonMonoBehaviour<GridManager>.Instance.FieldRange.width / 2 - 1;
			var y = SingletonMonoBehaviour<GridManager>.Instance.FieldRange.depth / 2 - 1;

			if(gridTileController.Max.x == x)
			{
				if(gridTileController.Max.y == y)
				{
					//カーソルの座標取得
					var position = Camera.main.ScreenToWorldPoint (Input.mousePosition);


					// The cursor's world x picks the side. Within one unit of 0 nothing happens,
					// and right with rotation 0 or left with 180 already faces that way.
					if(Mathf.Abs(position.x) < 1)
					{
						return;
					}
					if(position.x > 1f && Rotation == 0)
					{
						return;
					}
					if(position.x < -1f && Rotation == 180)
					{
						return;
					}

					///////////調整/////////////
					IsometricPosition min = gridTileController.Min;
					// Moves to the diagonal cell (m,m), where m is the smaller of Min.x and Min.y,
					// rotates there, then places the item at Min with x and y swapped. For
					// example, Min (3,5) goes through (3,3) and ends at (5,3).
					var tempX = System.Math.Min (min.x, min.y);
					var tempPosition = new IsometricPosition(tempX,tempX,0);

					transform.position = IsometricUtil.IsometricToWorldPoint (tempPosition);
					gridTileController.UpdatePosition (tempPosition);


					Rotate ();

					var tempPosition2 = new IsometricPosition(min.y,min.x,0);
					transform.position = IsometricUtil.IsometricToWorldPoint (tempPosition2);
					gridTileController.UpdatePosition (tempPosition2);
				}
			}

		}

		public bool IsPosition(IsometricPosition targetPosition){
			return gridTileController.IsPosition (targetPosition);
		}

		public void SetPosition(IsometricPosition targetPosition){
			gridTileController.UpdatePosition (targetPosition);
		}

		public Vector3 GetGUIPosition(){
			return gridTileController.GetGUIPosition ();
		}


		/// <summary>
		/// Action with OK button
		/// </summary>
		public bool PlaceOn(){

			// Leaves editing before the putable check, so a false result from that check still
			// ends editing.
			if(!isPlaceable)
				return false;

			IsEditing.Value = false;

			var tiles = gridTileController.gridTileObjects;

			List<IsometricPosition> isoposList = new List<IsometricPosition>();
			tiles.ForEach(e =>
				{
					// Each tile's world position is converted back to a cell at z 0, and that cell
					// is checked and written.
					isoposList.Add(IsometricUtil.WorldToIsometricPoint((Vector2)e.transform.position, 0));
				});

			// 設置出来るか判定を取る
			if(!SingletonMonoBehaviour<GridManager>.Instance.IsPutable(isoposList))
			{
				return false;
			}

			var state = new GridState (true, _territory.canStandOn, _territory.canPutOn);
			foreach (var iso in isoposList) {
				SingletonMonoBehaviour<GridManager>.Instance.SetState (iso, state);
			}

			return true;
		}

		/// <summary>
		/// Entering edit mode shows the tiles and clears the item's grid states so it does not
		/// block itself. Leaving restores the states, hides the tiles and resets color and
		/// brightness.
		/// </summary>
		public void OnReplacedMode(bool isEditing){
			if (isEditing) {
				gridTileController.SetTransparency(1); 
				gridTileController.ClearGridStates (_territory.height);
				UpdateGUIPosition ();
			} else {
				gridTileController.SetGridStates (_territory.height, _territory.canPutOn, _territory.canStandOn);
				gridTileController.SetTransparency (0);
				SetColor (Color.white);
				SetBrightness (1f);
				//アイテムの表示ソート順調整
				SortingOrder.Value = -(gridTileController.Min.x + gridTileController.Min.y);
			}
		}

		public void ActionCancel()
		{
			// Both the transform and the tile footprint return to the position captured when
			// editing began, converted at z 0.
			gameObject.transform.position = undoPosition;
			SetPosition (IsometricUtil.WorldToIsometricPoint ((Vector2)undoPosition, 0));
		}
		
		public void PlaceOff()
		{
			List<GameObject> tiles = gridTileController.gridTileObjects;

			GridState currentState = new GridState (true, _territory.canStandOn, _territory.canPutOn);

			foreach (var tile in tiles) {
				var isoPos = IsometricUtil.WorldToIsometricPoint ((Vector2)tile.transform.position, 0);
				// Each tile's cell is opened through SetOpen at z 0.
				SingletonMonoBehaviour<GridManager>.Instance.SetOpen (isoPos, 0);
			}
		}


		#region GUI TouchPanel

		public void UpdateGUIPosition(){
		}
		#endregion
	}
}

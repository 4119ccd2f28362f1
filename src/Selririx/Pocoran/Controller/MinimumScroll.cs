/*
 * Recycling list over a ScrollRect. Only showCount cells plus two spare ones are ever created, and
 * as the content scrolls they are moved to the indexes in view and handed to OnMove for the
 * subclass to fill. ItemCount sizes the content at cellSize per item, and Index converts the
 * content position to and from the first visible index. Refresh works out the wanted indexes and
 * moves any cell that is not already at one of them. Awake runs Refresh from scroll events only
 * when ItemCount plus Index changes, so subclasses overriding Awake must call the base.
 */
using Selririx.Framework;
using Selririx.Pocoran.Manager;
using UniRx;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Selririx.Pocoran.Controller
{
	/// <summary>
	/// ループスクロール
	/// </summary>
	[RequireComponent(typeof(ScrollRect))]
	[RequireComponent(typeof(ScrollTapReceiver))]
	public abstract class MinimumScroll<T> : MonoBehaviour where T : UIMonoBehaviour
	{
		public enum Direction
		{
			Horizontal,
			Vertical
		}


		//--------------------------------------------------
		// component
		//--------------------------------------------------

		private ScrollRect _scroll;

		/// <summary>
		/// scroll
		/// </summary>
		public ScrollRect Scroll
		{
			get {
				// The this != null check covers a destroyed component, where GetComponent must not
				// be called.
				if (_scroll == null && this != null) { _scroll = GetComponent<ScrollRect>(); }
				return _scroll;
			}
		}


		//--------------------------------------------------
		// instance fild
		//--------------------------------------------------

		/// <summary>
		/// 表示件数
		/// </summary>
		public int showCount = 0;

		/// <summary>
		/// セルサイズ
		/// </summary>
		public float cellSize = 0;

		/// <summary>
		/// セル雛形
		/// </summary>
		public T cellPrefab;

		/// <summary>
		/// scrollDirection
		/// </summary>
		protected virtual Direction ScrollDirection { get { return Direction.Vertical; } }



		//--------------------------------------------------
		// protected
		//--------------------------------------------------

		private int _itemCount;
		public int ItemCount
		{
			get
			{
				return _itemCount;
			}
			set
			{
				// Negative counts, or a count set before content exists, are ignored and leave the
				// stored value unchanged.
				if (this.IsReady && value >= 0)
				{
					this._itemCount = value;

					var size = Scroll.content.sizeDelta;
					if (this.Horizontal)
					{
						size.x = cellSize * value;
					}
					else
					{
						// Vertical content also reserves the top margin, e.g. cellSize 100, 12
						// items, topMarginY 20 gives a height of 1220; horizontal content has no
						// margin.
						size.y = cellSize * value + this.topMarginY;
					}
					Scroll.content.sizeDelta = size;
				}
			}
		}

		private string _currentGroupName;


		//--------------------------------------------------
		// property
		//--------------------------------------------------

		/// <summary> 水平スクロール </summary>
		public bool Horizontal { get { return this.ScrollDirection == Direction.Horizontal; } }
		/// <summary> 垂直スクロール </summary>
		public bool Vertical { get { return this.ScrollDirection == Direction.Vertical; } }


		/// <summary>
		/// 準備完了しているか
		/// </summary>
		public virtual bool IsReady
		{
			get
			{
				return Scroll.content != null;
			}
		}

		/// <summary>
		/// ビューのインデックス
		/// </summary>
		public int Index
		{
			get
			{
				var index = 0;
				if (this.IsReady)
				{
					var pos = Scroll.content.anchoredPosition;
					if (this.Horizontal) {
						// Horizontal content moves left as it scrolls, so x is negated, e.g. x
						// -260 with cellSize 100 rounds -2.6 to -3, giving index 3.
						index = Mathf.RoundToInt(pos.x / this.cellSize) * -1;
					}else {
						// E.g. y 320, topMarginY 20, cellSize 100 gives index 3; the result is
						// then kept within 0 to ItemCount inclusive.
						index = Mathf.RoundToInt((pos.y - this.topMarginY) / this.cellSize);
					}
					index = Mathf.Min(index, this.ItemCount);
					index = Mathf.Max(index, 0);
				}
				return index;
			}
			set
			{
				if (this.IsReady)
				{
					var index = value;
					index = Mathf.Min(index, this.ItemCount);
					index = Mathf.Max(index, 0);
					var pos = Scroll.content.anchoredPosition;
					if (this.Horizontal) {
						// Inverse of the getter: index 3 with cellSize 100 puts x at -300, or y at
						// 300 plus the margin.
						pos.x = Mathf.RoundToInt(index * this.cellSize) * -1;
					}else {
						pos.y = Mathf.RoundToInt(index * this.cellSize) + this.topMarginY;
					}
					Scroll.content.anchoredPosition = pos;
				}
			}
		}

		public List<T> cells = new List<T>();

		/// <summary>
		/// スクロールのリフレッシュを行う
		/// </summary>
		public void Refresh()
		{
			var index = this.Index;
			var indexes = new List<int>();
			// Wanted indexes start as the showCount visible ones from Index; they are not bounded
			// by ItemCount, so OnMove can receive indexes at or past it.
			for (var i = 0; i < this.showCount; i++) {
				indexes.Add(index + i);
			}
			var preIndex = 2;
			var preMin = index;
			var preMax = index + this.showCount -1;
			for(var i=0; i<preIndex; i++)
			{
				// Two spares are added: one before the view when that index is at least 0,
				// otherwise one after, then one more after. E.g. Index 5 with showCount 4 wants 5
				// to 8, then 4 and 9; at Index 0 it wants 0 to 3, then 4 and 5.
				if(i % 2 == 0) {
					preMin--;
					if (0 <= preMin) {
						// マイナス方向
						indexes.Add(preMin);
					}else{
						preMax++;
						indexes.Add(preMax);
					}
				}
				else {
					preMax++;
					indexes.Add(preMax);
				}
			}

			// セル移動状況確認
			var collected = new List<T>();
			foreach (var cell in this.cells)
			{
				int cIndex;
				if (this.Horizontal) {
					var pos = cell.transform.anchoredPosition;
					cIndex = Mathf.RoundToInt(pos.x / this.cellSize);
				}else {
					var pos = cell.transform.anchoredPosition;
					// Recovers a cell's index from its position, the inverse of the placement
					// below, so a cell already sitting at a wanted index keeps it and that index
					// is not given out again.
					cIndex = Mathf.RoundToInt((pos.y + this.topMarginY) / this.cellSize) * -1;
				}
				if (indexes.Contains(cIndex))
				{
					indexes.Remove(cIndex);
					collected.Add(cell);
				}
			}


			// 再配置必要セルを移動
			var size = this.showCount + preIndex;
			for (var i = 0; i < size; i++)
			{
				// GetCell creates cells on demand until showCount plus two exist, asking in
				// ascending order as GetCell requires.
				var cell = GetCell(i);
				// Free cells take the remaining wanted indexes in list order.
				if (!collected.Contains(cell) && indexes.Count > 0) {
					var pos = cell.transform.anchoredPosition;
					if (this.Horizontal) {
						pos.x = indexes[0] * cellSize;
					}else {
						pos.y = -indexes[0] * cellSize - this.topMarginY;
					}
					cell.transform.anchoredPosition = pos;
					indexes.RemoveAt(0);
				}
				int cellIndex;
				if (this.Horizontal) {
					var pos = cell.transform.anchoredPosition;
					cellIndex = Mathf.RoundToInt(pos.x / this.cellSize);
				}else {
					var pos = cell.transform.anchoredPosition;
					cellIndex = Mathf.RoundToInt((pos.y + this.topMarginY) / this.cellSize) * -1;
				}
				// OnMove runs for every cell on each refresh, not only for the cells that moved.
				this.OnMove(cell, cellIndex);
				// The z rotation is changed by 0.01 and set back, so the final angle stays as it
				// was.
				var ang = cell.transform.localEulerAngles;
				ang.z += 0.01f;
				cell.transform.localEulerAngles = ang;
				ang.z -= 0.01f;
				cell.transform.localEulerAngles = ang;
			}
		}

		/// <summary>
		/// セル生成
		/// </summary>
		protected virtual T CreateCell()
		{
			var cell = UnityEngine.Object.Instantiate(this.cellPrefab);
			// Parents the copy under the scroll content and resets scale, position and rotation,
			// so the later placement sets only the scroll axis.
			cell.transform.SetParent(Scroll.content);
			cell.transform.localScale = Vector2.one;
			cell.transform.localPosition = Vector2.zero;
			cell.transform.localEulerAngles = Vector3.zero;
			return cell;
		}

		public float topMarginY;

		/// <summary>
		/// 生成されたセルを取得
		/// </summary>
		public T GetCell(int index)
		{
			// Any index at or past the count appends exactly one new cell, whatever the index is.
			if (index < this.cells.Count)
			{
				return this.cells[index];
			}

			var cell = this.CreateCell();
			OnCreateCell(cell);
			this.cells.Add(cell);

			return cell;
		}

		/// <summary>
		/// 初期化時コールバック
		/// </summary>
		protected abstract void OnCreateCell(T cell);

		/// <summary>
		/// セル移動時コールバック
		/// </summary>
		/// <param name="cell"></param>
		/// <param name="index"></param>
		protected abstract void OnMove(T cell, int index);

		protected void Clear()
		{
			// Sets ItemCount to 0 only when IsReady, because of the check in its setter.
			this.ItemCount = 0;
			this.showCount = 0;
			for (var i = 0; i < this.cells.Count; i++)
			{
				var cell = this.cells[i];
				UnityEngine.Object.Destroy(cell.gameObject);
			}
			this.cells.Clear();
		}

		/// <summary>
		/// このスクリプト使用時は親クラスのAwakeを覚えておいてください
		/// </summary>
		protected virtual void Awake()
		{
			// イベント登録
			Scroll.OnValueChangedAsObservable()
				.Where(_ => IsReady && Scroll.content.gameObject.activeSelf)
				.Select(_ => ItemCount + Index)
				.DistinctUntilChanged()
				.Subscribe(_ =>
			{
					// Runs only while the content exists and is active, and only when ItemCount
					// plus Index changes, so plain scrolling within one cell does not refresh.
					Refresh();
			}).AddTo(this);
		}
	}
}

/*
 * Shows a keyed list of items as scrolling rows, reusing a small pool of row objects. Init stores
 * the data and creates MaxLine rows. Show(key) reads that stored data, so it must come after Init;
 * it sizes the scroll content for the key's rows and resets the position. When the visible row
 * index changes, SetLines hands rows that left the range to the indexes now needed. It then
 * unloads asset bundles, beyond unloadDataCount, that no row shows and that bindBundleIds does not
 * hold; the loaded-bundle list is the static one on TabItemLineController.
 */
namespace Selririx.Pocoran.Controller
{
	using System;
	using System.Collections.Generic;
	using Selririx.Framework;
	using Selririx.Pocoran.Controllers.Common;
	using Selririx.Pocoran.Manager;
	using Selririx.Pocoran.Managers;
	using Selririx.Pocoran.Models;
	using UniRx;
	using UnityEngine;
	using UnityEngine.UI;

	/// <summary>
	/// タブライン表示の表示の制御.
	/// </summary>
	public class TabLineItemContainerController : TabItemContainerBase
	{
		public enum Direction
		{
			Vertical,
			Horizontal
		}

		/// <summary>
		/// Scroll view.
		/// </summary>
		public ScrollRect scroll;

		/// <summary>
		/// 表示するコンポーネント.
		/// </summary>
		public TabBaseItemController itemPrefab;

		/// <summary>
		/// ラインコンポーネント.
		/// </summary>
		public TabItemLineController linePrefab;

		/// <summary>
		/// 横並びの数.
		/// </summary>
		public int showCount;

		/// <summary>
		/// 最大で保持するバンドルの数.
		/// </summary>
		public int unloadDataCount;

		/// <summary>
		/// スクロールの方向.
		/// </summary>
		public Direction direction;

		private string current;

		/// <summary>
		/// Row count for the current key, set by Show; Index is clamped against it.
		/// </summary>
		public int currentLineCount;

		/// <summary>
		/// Below zero means MaxLine has not been computed yet.
		/// </summary>
		private int _maxLine = -1;

		private Dictionary<string, List<Dictionary<string, object>>> datas;

		private List<TabItemLineController> lines = new List<TabItemLineController>();

		private List<string> bindBundleIds = new List<string>();

		public int MaxLine
		{
			get
			{
				if (this._maxLine < 0)
				{
					// Computed on first read only, so later changes to showCount are not
					// reflected. Example: showCount 4 gives 6 pooled rows.
					this._maxLine = this.showCount + 2;
				}

				return this._maxLine;
			}
		}

		public bool IsWearing
		{
			get { return this.current == "all-wearing"; }
		}

		public bool IsHorizontal
		{
			get { return this.direction == Direction.Horizontal; }
		}

		public bool IsInit()
		{
			// True once either Init overload has stored data.
			return this.datas != null;
		}

		/// <summary>
		/// 現在の表示位置.
		/// </summary>
		public int Index
		{
			get
			{
				var idx = 0;
				var pos = this.scroll.content.anchoredPosition;
				if (this.IsHorizontal)
				{
					// Horizontal content moves left as it scrolls, so x is negated. Example: a row
					// width of 200 and x of -430 give round(-2.15) = -2, which becomes index 2.
					idx = Mathf.RoundToInt(pos.x / this.linePrefab.transform.sizeDelta.x) * -1;
				}
				else
				{
					idx = Mathf.RoundToInt(pos.y / this.linePrefab.transform.sizeDelta.y);
				}

				// Clamped to 0 through currentLineCount - showCount. When there are fewer rows
				// than showCount, the upper bound goes negative and Max brings the result back to
				// 0.
				idx = Mathf.Min(idx, this.currentLineCount - this.showCount);
				idx = Mathf.Max(idx, 0);

				return idx;
			}

			set
			{
				var idx = value;
				idx = Mathf.Min(idx, this.currentLineCount - this.showCount);
				idx = Mathf.Max(idx, 0);
				var pos = this.scroll.content.anchoredPosition;
				if (this.IsHorizontal)
				{
					// Inverse of the getter: index 2 with a row width of 200 gives x -400.
					pos.x = Mathf.RoundToInt(idx * this.linePrefab.transform.sizeDelta.x) * -1;
				}
				else
				{
					pos.y = Mathf.RoundToInt(idx * this.linePrefab.transform.sizeDelta.y);
				}

				this.scroll.content.anchoredPosition = pos;

				// Rows are rebound right away rather than waiting for the scroll event.
				this.SetLines();
			}
		}

		public Subject<TabLineItemContainerController> OnChangeContents { get; private set; }

		/// <summary>
		/// 行を並べ直した時(行数 currentLineCount が決まった後)
		/// </summary>
		public Action<TabLineItemContainerController> onUpdateLines;

		/// <summary>
		/// 消費アイテムを押した時(初期化で渡す).
		/// </summary>
		public Action<TabConsumeBagItemController> onInit;

		private void Awake()
		{
			this.OnChangeContents = new Subject<TabLineItemContainerController>();

			// Nothing is emitted until a key is shown. DistinctUntilChanged on key plus index (for
			// example "hat" and 3 give "hat3") skips scroll ticks that stay on the same row.
			this.scroll.OnValueChangedAsObservable()
				.Where(_ => !string.IsNullOrEmpty(this.current))
				.Select(_ => this.current + this.Index)
				.DistinctUntilChanged()
				.Subscribe(_ => this.SetLines())
				.AddTo(this);
		}

		public void SetBindBundleIds(List<string> bundleIds)
		{
			// Keeps the passed list itself, so outside changes to that list also change which
			// bundles are held.
			this.bindBundleIds = bundleIds;
		}

		public void AddBindBundleId(string bundleId)
		{
			if (this.bindBundleIds == null)
			{
				this.bindBundleIds = new List<string>();
			}

			if (!this.bindBundleIds.Contains(bundleId))
			{
				this.bindBundleIds.Add(bundleId);
			}
		}

		public void RemoveBindBundleId(string bundleId)
		{
			if (this.bindBundleIds != null)
			{
				if (this.bindBundleIds.Contains(bundleId))
				{
					this.bindBundleIds.Remove(bundleId);
				}
			}
		}

		/// <summary>
		/// 初期化.
		/// </summary>
		/// <param name="datas">データ.</param>
		/// <param name="onClickedAction">クリック時の挙動.</param>
		/// <param name="onClickedTerm">クリックが有効かの判定.</param>
		/// <param name="onComplete">初期化完了時の挙動.</param>
		public void Init(Dictionary<string, List<Dictionary<string, object>>> datas,
						 	Action<TabBaseItemController> onClickedAction, Func<bool> onClickedTerm, Action onComplete = null)
		{
			this.datas = datas;
			// Rows come from GetLine, so a second Init reinitialises the existing pool instead of
			// adding rows.
			for (var i = 0; i < this.MaxLine; i++)
			{
				var line = this.GetLine(i);
				line.Init(this.itemPrefab, this.direction, onClickedAction, onClickedTerm);
			}

			if (onComplete != null)
			{
				// Runs synchronously, after every row has been initialised.
				onComplete();
			}
		}

		public void Init<T>(Dictionary<string, List<Dictionary<string, object>>> datas,
							 Action<T> onClickedAction, Func<bool> onClickedTerm, Action onComplete = null) where T : TabBaseItemController
		{
			this.datas = datas;
			for (var i = 0; i < this.MaxLine; i++)
			{
				var line = this.GetLine(i);
				// Same as the overload above, except that rows receive the click callback typed to
				// T.
				line.Init<T>(this.itemPrefab, this.direction, onClickedAction, onClickedTerm);
			}

			if (onComplete != null)
			{
				onComplete();
			}
		}

		/// <summary>
		/// 交換所へのボタン. シリーズが一つなら詳細へ, 複数ならシリーズ一覧へ.
		/// </summary>
		public void SetExchange(List<ItemExchangeSeries> series, Action<UIImageButton> onSeries, Action<UIImageButton> onDetail)
		{
			// Expects a child named Exchange that has a UIImageButton. More than one series opens
			// the series list, exactly one opens details, and none hides the button.
			var btn = this.transform.Find("Exchange").GetComponent<UIImageButton>();
			btn.SetAction(series.Count > 1 ? onSeries : onDetail);
			btn.gameObject.SetActive(series.Count > 0);
		}

		public string GetCurrentKey()
		{
			return this.current;
		}

		/// <summary>
		/// セット.
		/// </summary>
		/// <param name="key">キー.</param>
		public override void Show(string key)
		{
			this.current = key;

			// An unknown key is shown as an empty list, which gives 0 rows and zero content size.
			var datas = !this.datas.ContainsKey(key) ? new List<Dictionary<string, object>>() : this.datas[key];

			for (var i = 0; i < this.MaxLine; i++)
			{
				var line = this.GetLine(i);
				// Every pooled row receives the whole list together with its pool position.
				line.SetData(datas, i);
			}

			var lineSize = this.linePrefab.transform.sizeDelta;
			var scrollSize = this.scroll.content.sizeDelta;

			int size = datas.Count;
			// Rows are the item count divided by items per row, rounded up: 7 items with maxCount
			// 3 give 2 remainder 1, so 3 rows.
			if (size % linePrefab.maxCount == 0)
			{
				size = size / this.linePrefab.maxCount;
			}
			else
			{
				//余りが0じゃない場合は一行追加
				size = (size / this.linePrefab.maxCount) + 1;
			}

			if (this.IsHorizontal)
			{
				// Only the scroll axis is resized; the other dimension keeps its current value.
				scrollSize.x = lineSize.x * size;
			}
			else
			{
				scrollSize.y = lineSize.y * size;
			}
				
			this.scroll.content.sizeDelta = scrollSize;

			this.currentLineCount = size;

			//scroll.content.anchoredPositionへの値のセットがスクロールビューへ伝わるように絶対値を0にしてからセットする.
			if (this.IsHorizontal)
			{
				// The start is 0 for horizontal and 1, the top, for vertical.
				this.scroll.horizontalNormalizedPosition = 0;
			}
			else
			{
				this.scroll.verticalNormalizedPosition = 1;
			}

			this.SetLines();

			if (this.IsHorizontal)
			{
				// Moves slightly off the start and back again, so the view ends at the start after
				// the rows are bound.
				this.scroll.horizontalNormalizedPosition = 0.01f;
				this.scroll.horizontalNormalizedPosition = 0.0f;
			}
			else
			{
				this.scroll.verticalNormalizedPosition = 0.99f;
				this.scroll.verticalNormalizedPosition = 1f;
			}

			if (this.onUpdateLines != null)
			{
				// onUpdateLines runs before OnChangeContents subscribers, and both see the final
				// currentLineCount.
				this.onUpdateLines(this);
			}
			this.OnChangeContents.OnNext(this);
		}

		public void Refresh()
		{
			for (int i = 0; i < this.lines.Count; i++)
			{
				this.lines[i].Refresh();
			}
		}

		public TabItemLineController GetLine(int index)
		{
			// An existing pool entry is returned by position; otherwise a new row is appended, so
			// callers ask for indexes upward from 0 to keep position and index aligned.
			if (index < this.lines.Count)
			{
				return this.lines[index];
			}
			var line = Instantiate<TabItemLineController>(this.linePrefab);

			// The offsets are captured before SetParent and written back after it, because
			// reparenting while keeping the world position can change them.
			var offset = new[]
			{
				line.transform.offsetMax,
				line.transform.offsetMin
			};
			line.transform.SetParent(this.scroll.content);
			line.transform.localScale = Vector2.one;
			line.transform.anchoredPosition = Vector2.zero;
			line.transform.offsetMax = offset[0];
			line.transform.offsetMin = offset[1];

			this.lines.Add(line);

			return line;
		}

		/// <summary>
		/// ライン表示もろもろの処理.
		/// </summary>
		private void SetLines()
		{
			var currentIndex = this.Index;

			var currentIndexList = new List<int>();
			// The wanted list starts with the showCount visible rows.
			for (int i = 0; i < this.showCount; i++)
			{
				currentIndexList.Add(currentIndex + i);
			}

			var count = this.MaxLine - this.showCount;
			int index01 = currentIndex;
			int index02 = currentIndex + this.showCount - 1;
			// Spare rows alternate above and below the visible block, starting above; once above
			// would go below 0, the slot goes below instead. Example with showCount 3 and MaxLine
			// 5: index 0 gives 0,1,2,3,4 and index 4 gives 4,5,6,3,7.
			for (int i = 0; i < count; i++)
			{
				if (i % 2 == 0)
				{
					index01--;
					if (index01 >= 0)
					{
						currentIndexList.Add(index01);
					}
					else
					{
						index02++;
						currentIndexList.Add(index02);
					}
				}
				else
				{
					index02++;
					currentIndexList.Add(index02);
				}
			}

			var resetLines = new List<TabItemLineController>();
			var current = new List<int>();
			// Rows already on a wanted index are kept; the rest are recycled.
			foreach (var line in this.lines)
			{
				var index = line.Index;
				if (!currentIndexList.Contains(index))
				{
					resetLines.Add(line);
				}
				else
				{
					current.Add(index);
				}
			}

			if (resetLines.Count == 0)
			{
				// With no row recycled, the bundle cleanup is skipped as well.
				return;
			}

			// Removes indexes that are already shown, leaving the ones to assign in order to the
			// recycled rows.
			currentIndexList.RemoveAll(new Predicate<int>(a => current.Contains(a)));
			for (int i = 0; i < resetLines.Count; i++)
			{
				resetLines[i].Index = currentIndexList[i];
			}

			// Cleanup runs only once more bundles are loaded than unloadDataCount.
			if (TabItemLineController.LoadedBundleIdsCount <= this.unloadDataCount)
			{
				return;
			}

			// Candidates start as every loaded bundle, minus those any row currently shows and
			// those in bindBundleIds.
			var bundleIds = new List<string>();
			bundleIds.AddRange(TabItemLineController.loadedBundleIds);

			string bundleId;
			foreach (var line in this.lines)
			{
				var show = line.GetCurrentBundleIds();
				bundleIds.RemoveAll(new Predicate<string>(a => show.Contains(a)));
			}

			bundleIds.RemoveAll(new Predicate<string>(a => this.bindBundleIds.Contains(a)));
			using (var e = bundleIds.GetEnumerator())
			{
				while (e.MoveNext())
				{
					bundleId = e.Current;
					// Each remaining bundle is removed from storage. The lines below also drop it
					// from the manager's complete list and from the shared loaded list, so neither
					// counts it any more.
					ApplicationMonoBehaviour<AssetBundleStorage>.Instance.Remove(bundleId, true);
				}
			}

			SingletonMonoBehaviour<AssetBundleManager>.Instance.complete.RemoveAll(new Predicate<string>(a => bundleIds.Contains(a)));
			TabItemLineController.loadedBundleIds.RemoveAll(new Predicate<string>(a => bundleIds.Contains(a)));
		}
	}
}

/*
 * Displays a long vertical list through a ScrollRect while keeping only the cells near the visible
 * range alive, asking a CellAdapter for each cell's count, type, height and view. A cursor of cell
 * index and top offset is walked cell by cell from where it last stopped to the content's scroll
 * offset, so no offset table is kept. Refresh places views for the cursor's range, reusing the
 * ordered list of live views and moving the rest into per-type pools. Scroll events call Refresh
 * when the cursor's cell changes or Invalidate was called. Snap clamps the offset to the top, and
 * to the list's end once that is known. SetAdapter sets the content transform and builds the first
 * views, so it has to run before the list is used.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using UniRx;
using Selririx.Pocoran.Util;

namespace Selririx.Pocoran.Controller{

	[RequireComponent(typeof(ScrollRect))]
	public class AdapterScrollView : MonoBehaviour {

		/// <summary>
		/// Per-type cap on pooled views; AddRecycle destroys any view that would go past it.
		/// </summary>
		[SerializeField]
		int maxRecyleView = 3;
		/// <summary>
		/// Extra cells built before the first visible cell and after the last one; Refresh steps
		/// back this many cells and stops once this many cells lie beyond the bottom edge.
		/// </summary>
		[SerializeField]
		int viewScrollBuffer = 1;

		public interface CellAdapter {
			int Count { get; }
			int GetViewType(int index);
			float GetViewHeight(int index);
			/// <summary>
			/// recycleView is null for a new view, or a pooled or live view of the same type; if a
			/// different object comes back, the old one's game object is destroyed.
			/// </summary>
			MonoBehaviour GetView(int index, MonoBehaviour recycleView, AdapterScrollView scrollView);
		}

		[SerializeField]
		CellAdapter adapter;
		ScrollRect scroll;
		RectTransform contentTransform;

		bool isDirty = false;

		[System.Serializable]
		class ScrollContext {
			public int index;
			public float position;
			public ScrollContext(ScrollContext context) {
				this.index = context.index;
				this.position = context.position;
			}
			public ScrollContext(int index, float position){
				this.index = index;
				this.position = position;
			}

			public ScrollContext() {
			}

			public void Next( float height ) {
				this.position += height;
				++this.index;
			}

			public void Prev( float height ) {
				this.position -= height;
				--this.index;
			}

			public override string ToString() {
				return string.Format("index = [{0}], position = [{1}]", index, position);
			}
		}

		/// <summary>
		/// Cursor shared by Index, Refresh and the seeks: a cell index and the sum of the heights
		/// of all cells before it, so each seek starts where the last one stopped.
		/// </summary>
		ScrollContext curScrollPosition = new ScrollContext();
		/// <summary>
		/// Largest allowed scroll offset, set when Refresh reaches the end of the list; -1 means
		/// not yet known and turns off the bottom clamp in Snap.
		/// </summary>
		float scrollBottomPosition = -1f;
		/// <summary>
		/// Cursor index at the last Refresh; the scroll handler skips Refresh while it is
		/// unchanged, and -1 forces the next one.
		/// </summary>
		long lastRefreshIndex = -1;

		class ViewCache {
			public RectTransform transform;
			public MonoBehaviour behaviour;
			public GameObject gameObject;
			public int type;
			public int index;
			public float position;
			public float height;

			public ViewCache(MonoBehaviour cell, int type, int index, float position, float height) {
				this.type = type;
				this.height = height;
				this.UpdateView(cell);
				this.UpdatePosition(index, position);
			}

			public void UpdatePosition(int index, float position) {
				this.index = index;
				this.position = position;
			}

			public void UpdateView(MonoBehaviour cell) {
				behaviour = cell;
				gameObject = cell.gameObject;
				transform = cell.transform as RectTransform;
			}
		}

		Dictionary<int, Queue<ViewCache>> recycleViews = new Dictionary<int, Queue<ViewCache>>();
		/// <summary>
		/// Live views kept in ascending cell index, so Refresh can trim the front and back and
		/// merge new cells in a single pass.
		/// </summary>
		LinkedList<ViewCache> views = new LinkedList<ViewCache>();

		public virtual bool IsReady { get { return !(adapter == null); } }

		public ScrollRect Scroll { 
			get {
				// Unity's overloaded comparison makes this false once the component is destroyed,
				// so GetComponent is not called on it.
				if (this.scroll == null && this != null) {
					this.scroll = this.GetComponent<ScrollRect>();
				}
				return this.scroll;
			} 
		}

		protected virtual void Awake() {
			// Each scroll change reseeks the cursor by reading Index. Refresh follows when
			// Invalidate was called, or when Snap did not have to clamp the offset and the cursor
			// is on another cell. Unless the list is dirty, Snap runs inside the filter, so a
			// clamped offset is applied before any rebuild.
			Scroll.OnValueChangedAsObservable()
				.Where(_ => IsReady && Scroll.content.gameObject.activeSelf)
				.Select(_ => Index)
				.Where(index => isDirty || (!Snap() && index != lastRefreshIndex))
				.Subscribe(index => Refresh())
				.AddTo(this.gameObject);
		}

		public void SetAdapter(CellAdapter adapter) {
			contentTransform = Scroll.content;
			this.adapter = adapter;
			this.RefreshAll();
		}

		public int Index {
			get {
				if (IsReady) {
					SeekPosition(curScrollPosition, Scroll.content.anchoredPosition.y);
				}
				return curScrollPosition.index;
			}
			set {
				if (IsReady) {

					var pos = Scroll.content.anchoredPosition; 

					// Moves the cursor to the requested cell, or to the last cell if the index is
					// too large, and then puts that cell's top at the content's top.
					SeekIndex(curScrollPosition, value);

					Scroll.content.anchoredPosition = new Vector2(pos.x, curScrollPosition.position);

				}
			}
		}

		public void Invalidate() {
			isDirty = true;
		}

		public void RefreshAll() {
			scrollBottomPosition = -1;
			lastRefreshIndex = -1;
			// Index -1 is below any start index, so the first trim loop in Refresh pools every
			// live view and the list is rebuilt from the pools.
			for (var view = views.First; view != null; view = view.Next) {
				view.Value.index = -1;
			}

			Refresh();
		}

		public void Refresh() {
			if (isDirty) {
				isDirty = false;
				RefreshAll();
				return;
			}
			this.Snap();

			SeekToScrollPosition();

			var cellPosition = curScrollPosition.position;
			var cellIndex = curScrollPosition.index;

			// Steps back up to viewScrollBuffer cells, stopping at cell 0, so the cells just above
			// the view are already built.
			for (int i = 0; i < viewScrollBuffer; ++i ) {
				if (cellIndex == 0) {
					break;
				}

				--cellIndex;
				cellPosition -= adapter.GetViewHeight(cellIndex);
			}

			var scrollMin = Scroll.content.anchoredPosition.y;
			var scrollMax = scrollMin + contentTransform.rect.height;

			var view2 = views.First;
			// Pools live views that sit before the start cell; the list is ordered, so the first
			// view at or past the start cell ends the loop.
			while (view2 != null) {
				var next = view2.Next;
				if (view2.Value.index < cellIndex) {
					AddRecycle(view2.Value);
					views.Remove(view2);
				}
				else {
					break;
				}
			
				view2 = next;
			}

			var viewBuffer = this.viewScrollBuffer;
			var node = views.First;

			// Walks the cells from the start index and merges them with the ordered live list. A
			// missing cell is created before the next live view or appended at the end, and a live
			// view whose index is at or below the cell's index is rebound to that cell.
			while (true) {
				ViewCache viewCache;
				if (adapter.Count <= cellIndex) {
					// At the end of the list cellPosition holds the total height, so the bottom
					// limit is the total height minus the content rect's height, and never below
					// 0.
					scrollBottomPosition = System.Math.Max(cellPosition - contentTransform.rect.height, 0);
					break;
				}
				if (node == null) {
					viewCache = UpdateViewCache(null, cellIndex, cellPosition);
					views.AddLast(viewCache);
				}
				else if (cellIndex < node.Value.index) {
					viewCache = UpdateViewCache(null, cellIndex, cellPosition);
					views.AddBefore(node, viewCache);
				}
				else {
					viewCache = node.Value;
					viewCache = UpdateViewCache(viewCache, cellIndex, cellPosition);
					node.Value = viewCache;
					node = node.Next;
				}

				viewCache.gameObject.SetActive(true);

				// Example: with heights of 100, offset 250, content height 300 and buffer 1, the
				// cursor lands on cell 2 at 200 and steps back to cell 1 at 100. scrollMax is 550,
				// and cell 6 at 600 is the first cell past it, so cells 1 to 6 are built before
				// the loop stops.
				if (scrollMax < cellPosition) {
					if ((--viewBuffer) == 0) {
						break;
					}
				}

				cellPosition += viewCache.height;
				++cellIndex;
			}

			while (node != null) {
				var next = node.Next;
				AddRecycle(node.Value);
				views.Remove(node);
				node = next;
			}

			lastRefreshIndex = curScrollPosition.index;

			// Snap runs again because scrollBottomPosition may have just been set.
			this.Snap();
		}

		/// <summary>
		/// Moves the cursor to higher indices until the target falls inside a cell, with a boundary
		/// counting as inside. If the target is past the end, the cursor stays at index Count with
		/// the total height and the method returns false.
		/// </summary>
		bool SeekPositionBackward(ScrollContext context, float target) {
			var count = adapter.Count;

			while (context.index < count) {
				var height = adapter.GetViewHeight(context.index);
				var position = context.position;
				var pos2 = position + height;

				if (position <= target && target <= pos2) {
					return true;
				}

				context.Next(height);
			}

			return false;
		}

		/// <summary>
		/// Moves the cursor to lower indices in the same way; reaching cell 0 without a match sets
		/// the cursor to cell 0 at offset 0 and returns false.
		/// </summary>
		bool SeekPositionForward(ScrollContext context, float target) {

			while (0 < context.index) {
				var height = adapter.GetViewHeight(context.index);
				var position = context.position;
				var pos2 = position + height;

				if (position <= target && target <= pos2) {
					return true;
				}

				if (0 < context.index) {
					height = adapter.GetViewHeight(context.index - 1);
				}
				else {
					height = 0f;
				}
				context.Prev(height);
			}

			context.index = 0;
			context.position = 0;
			return false;
		}

		bool SeekPosition(ScrollContext context, float target) {
			if (target < 0f) {
				target = 0f;
			}
			if (target < context.position) {
				return SeekPositionForward(context, target);
			}
			else {
				return SeekPositionBackward(context, target);
			}
		}

		bool SeekIndexForward(ScrollContext context, int index) {
			while (0 < context.index && index < context.index) {
				context.Prev(adapter.GetViewHeight(context.index - 1));
			}

			return context.index == index;
		}

		bool SeekIndexBackward(ScrollContext context, int index) {
			var count = adapter.Count;

			while (context.index < index && context.index + 1 < count) {
				context.Next(adapter.GetViewHeight(context.index));
			}

			return context.index == index;
		}

		/// <summary>
		/// Picks the shorter walk: when the new index is lower and under half of the current one,
		/// restarting from 0 takes fewer steps. Example: from 10 to 3 it resets and walks up 3
		/// cells, and from 10 to 7 it walks down 3 cells.
		/// </summary>
		bool SeekIndex(ScrollContext context, int index) {
			// 0 未満の場合 0 として扱う
			if (index < 0) {
				index = 0;
			}

			if (index < context.index) {
				if( index * 2 < context.index) {
					context.index = 0;
					context.position = 0f;
					return SeekIndexBackward(context, index);
				}
				return SeekIndexForward(context, index);
			}

			return SeekIndexBackward(context, index);
		}

		void SeekToScrollPosition() {
			if (!this.IsReady) {
				return;
			}
			var scroll = Scroll.content.anchoredPosition.y;
			SeekPosition(curScrollPosition, scroll);
		}

		/// <summary>
		/// Hides the view and pools it under its type, unless that pool already holds maxRecyleView
		/// views; in that case the view's game object is destroyed.
		/// </summary>
		void AddRecycle(ViewCache viewCache) {
			Queue<ViewCache> queue = null;
			if (!this.recycleViews.TryGetValue(viewCache.type, out queue)) {
				queue = new Queue<ViewCache>();
				this.recycleViews[viewCache.type] = queue;
			}
			if (queue.Count < maxRecyleView) {
				viewCache.gameObject.SetActive(false);
				queue.Enqueue(viewCache);
			}
			else {
				Destroy(viewCache.gameObject);
			}
		}

		ViewCache PullRecycled(int type) {
			Queue<ViewCache> queue = null;
			if (!recycleViews.TryGetValue(type, out queue) ||queue.Count == 0) {
				return null;
			}
			return queue.Dequeue();
		}

		/// <summary>
		/// Starts from the given cache or a pooled one of the cell's type, and builds a new cache
		/// only if neither exists; a cache's height is read from the adapter only at that point.
		/// The view is then parented under the content without keeping its world position.
		/// </summary>
		ViewCache CreateViewCache(ViewCache recycleViewCache, int cellIndex, float cellPosition){
			var type = adapter.GetViewType(cellIndex);
			ViewCache viewCache = recycleViewCache ?? PullRecycled(type);
			if (viewCache == null) {
				var cell = adapter.GetView(cellIndex, null, this);

				var height = adapter.GetViewHeight(cellIndex);

				viewCache = new ViewCache(cell, type, cellIndex, cellPosition, height);
			}
			else {
				var cell = adapter.GetView(cellIndex, viewCache.behaviour, this);

				// The adapter may return another view object; the old one is destroyed and the
				// cache is rebound to the new one.
				if (cell != viewCache.behaviour) {
					Destroy(viewCache.gameObject);
					viewCache.UpdateView(cell);
				}

				viewCache.UpdatePosition(cellIndex, cellPosition);
			}

			viewCache.transform.SetParent(this.contentTransform, false);

			
			return viewCache;
		}

		/// <summary>
		/// Brings a cache in line with a cell. A cache already at this index only moves, one at
		/// another index is rebound if its type matches, and one of another type is pooled and
		/// replaced. Content y grows downward, so the view's anchored y is minus the cell's top.
		/// </summary>
		ViewCache UpdateViewCache(
			ViewCache viewCache, int cellIndex, float cellPosition
			) {
			if (viewCache == null) {
				viewCache = CreateViewCache(null, cellIndex, cellPosition);
			}
			else if (viewCache.index != cellIndex) {
				if (viewCache.type != this.adapter.GetViewType(cellIndex)) {
					AddRecycle(viewCache);
					viewCache = CreateViewCache(null, cellIndex, cellPosition);
				}
				else {
					viewCache = CreateViewCache(viewCache, cellIndex, cellPosition);
				}
			}
			else {
				viewCache.UpdatePosition(cellIndex, cellPosition);
			}

			// place
			viewCache.transform.anchoredPosition = new Vector2(0f, -cellPosition);

			return viewCache;
		}


		/// <summary>
		/// Clamps the content offset to the top, and to scrollBottomPosition once that is known,
		/// and stops any momentum. It returns true when it changed the offset, which the scroll
		/// handler uses to skip a refresh.
		/// </summary>
		bool Snap() {
			var pos = Scroll.content.anchoredPosition;
			if (pos.y < 0f) {
				Scroll.StopMovement();
				Scroll.velocity = Vector2.zero;
				Scroll.verticalNormalizedPosition = 1f;// not item
				Scroll.content.anchoredPosition = new Vector2(Scroll.content.anchoredPosition.x, 0f);
				return true;
			}
			else if (0 <= scrollBottomPosition) {
				if (scrollBottomPosition < Scroll.content.anchoredPosition.y) {
					Scroll.StopMovement();
					Scroll.velocity = Vector2.zero;
					Scroll.verticalNormalizedPosition = 0f;// not item
					Scroll.content.anchoredPosition = new Vector2(Scroll.content.anchoredPosition.x, scrollBottomPosition);
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Clearing the adapter makes IsReady false, so the scroll handler and the Index setter
		/// stop working on the list; every content child and every pooled view is then destroyed.
		/// </summary>
		public void Release() {
			adapter = null;
			if (contentTransform != null) {
				for (int i = 0; i < contentTransform.childCount; ++i) {
					Destroy(contentTransform.GetChild(i).gameObject);
				}
			}
			views.Clear();
			foreach (var queue in this.recycleViews.Values) {
				while (queue.Count != 0) {
					Destroy(queue.Dequeue().gameObject);
				}
			}
		}

		protected virtual void Destroy() {
			this.Release();
		}
	}
}

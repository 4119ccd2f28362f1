/*
 * Feeds a recycling scroll view with rows for the like-level shop. Each row is either a
 * one-element title row for a like level or a fixed-width array of shop items for one item
 * container. RefreshShopItems builds the rows from master data in like-count order and records
 * disableIndex, the first row the player cannot buy from yet. The scroll view then asks for Count,
 * GetViewHeight, GetViewType and GetView by row index, and GetView instantiates or reuses the
 * prefabs and fills them from the row. Initialize must run first, because it sets the prefabs, the
 * heights and the first row list.
 */
using MiniJSON;
using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;

using Selririx.Framework;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Models.GardenShop;
using Selririx.Pocoran.Utils;

namespace Selririx.Pocoran.Controller
{
	public class LikeLevelShopCellAdapter : MonoBehaviour, AdapterScrollView.CellAdapter
	{
		const int VT_TITLE = 0;
		const int VT_ITEM_CONTAINER = 1;

		private LikeLevelShopTitleController titleView;

		private LikeLevelShopItemContainerController itemContainerView;

		/// <summary>
		/// Row heights indexed by view type, VT_TITLE or VT_ITEM_CONTAINER, filled in Initialize.
		/// </summary>
		private float[] viewHeight;

		/// <summary>
		/// A title row holds one TitleItem. An item row holds itemContainerView.Count slots, with
		/// trailing nulls when a level's items don't fill the last row.
		/// </summary>
		private readonly List<ShopItem[]> shopItems = new List<ShopItem[]>();
		//購入不可になる最初の添字
		private int disableIndex;

		private IObserver<Tuple<LikeLevelShopItemContainerController, ShopItem>> onShopItemClickObservable;

		public int Count { get { return this.shopItems.Count; } }

		public void Initialize(LikeLevelShopTitleController titleViewPrefab, LikeLevelShopItemContainerController itemContainerViewPrefab, IObserver<Tuple<LikeLevelShopItemContainerController, ShopItem>> onShopItemClickObservable)
		{
			this.titleView = titleViewPrefab;
			this.itemContainerView = itemContainerViewPrefab;

			this.onShopItemClickObservable = onShopItemClickObservable;

			this.viewHeight = new float[2];
			// Heights come from the prefabs' RectTransform sizeDelta.y, so all rows of one type
			// share one height.
			this.viewHeight[VT_TITLE] = ((RectTransform)this.titleView.transform).sizeDelta.y;
			this.viewHeight[VT_ITEM_CONTAINER] = ((RectTransform)this.itemContainerView.transform).sizeDelta.y;

			this.RefreshShopItems ();
		}

		public void RefreshShopItems()
		{
			this.shopItems.Clear ();

			var current = UserDataManager.Instance.GetStatus().GetCurrentLikeLevel().likeCount;

			var items = new List<ShopItem>();
			var likeLevels = ServerMasterManager.Instance.GetAvailableLikeLevel();
			// Sorting by like count puts rows in level order, so disableIndex can be taken at the
			// first level above the player's count.
			likeLevels.Sort ((a, b) => (int)(a.likeCount - b.likeCount));
			this.disableIndex = -1;

			for ( var i = 0; i < likeLevels.Count; i++) {
				var likeLevelShowcases = ServerMasterManager.Instance.GetLikeLevelShowcase (likeLevels [i].id);

				// A level with no showcase, or with an empty first showcase, adds no rows at all,
				// not even a title.
				if (likeLevelShowcases.IsNullOrEmpty () || likeLevelShowcases[0].shopItems.IsNullOrEmpty ()) {
					Debug.Log ("showcases is empty");
					continue;
				}
				// Example: levels with like counts 0, 10 and 20 each give a title row and one item
				// row, and the current count is 12. The third level is the first above 12, so
				// disableIndex becomes 4, its title row, and rows 0 to 3 are enabled.
				if ( this.disableIndex == -1 && current < likeLevels[i].likeCount)
				{
					this.disableIndex = shopItems.Count;
				}
				this.AddLikeLevelItems(likeLevels[i].id,likeLevelShowcases[0].GetShopItems (DateTimeManager.Instance.SafeGetManagedTime ()));

			}
			// If no level is above the current count, every row stays enabled.
			if (this.disableIndex == -1)
			{
				this.disableIndex = shopItems.Count;
			}
		}

		private void AddLikeLevelItems<T>(long likeLevelId,List<T> items) where T : ShopItem
		{
			//先頭はタイトル.
			this.shopItems.Add (new ShopItem[]{ new TitleItem (likeLevelId) });
			ShopItem[] tmpShopItem = null ;
			for( var i = 0 ; i < items.Count ; i++ ){ //各アイテム作成
				// Example with Count 3 and 7 items: rows [0,1,2], [3,4,5] and [6,null,null] follow
				// the title row, so the level adds four rows in all.
				if (i % this.itemContainerView.Count == 0) {//itemcontainerにはまとめて渡したいから、Count個ずつ配列にする.
					tmpShopItem = new ShopItem[this.itemContainerView.Count];
					this.shopItems.Add (tmpShopItem);
				}
				tmpShopItem[i % this.itemContainerView.Count] = items[i];
			}
		}

		/// <summary>
		/// ビュー作る.
		/// </summary>
		/// <param name="index">Index.</param>
		/// <param name="recycleView">Recycle view.</param>
		/// <param name="scrollView">Scroll view.</param>
		public MonoBehaviour GetView(int index, MonoBehaviour recycleView, AdapterScrollView scrollView)
		{
			//添字からビューのタイプを確定し、該当するビューを作る
			var viewType = this.GetViewType (index);
			// A -1 type gets a placeholder object, created when none is recycled, so the scroll
			// view always receives a view.
			if (viewType == -1) {
				if (recycleView == null) {
					recycleView = new GameObject("unknown index:" + index).AddComponent<UIMonoBehaviour>();
				}
				recycleView.name = "unknown index:"+index;
				return recycleView;

			}else if (viewType == VT_TITLE) {
				return this.GetTitleView(index, recycleView);
			} else {
				return this.GetItemContainerView(index, recycleView);
			}
		}

		/// <summary>
		/// ビュー作る.
		/// </summary>
		/// <param name="index">Index.</param>
		/// <param name="recycleView">Recycle view.</param>
		private MonoBehaviour GetTitleView(int index, MonoBehaviour recycleView)
		{
			LikeLevelShopTitleController view;
			if (recycleView == null) {
				view = UnityEngine.Object.Instantiate(this.titleView) as LikeLevelShopTitleController;
			} else {
				view = recycleView as LikeLevelShopTitleController;
			}

			//タイトルにはLikeLevelModelが入っているので、タイトルViewに渡す.
			var tmshopTitleItem = this.shopItems[index][0] as TitleItem;
			// The cast relies on index pointing at a title row, which GetView checks through
			// GetViewType before calling here.
			view.SetLikeLevel(tmshopTitleItem.likeLevelModel);

			return view;
		}

		/// <summary>
		/// ビュー作る.
		/// </summary>
		/// <param name="index">Index.</param>
		/// <param name="recycleView">Recycle view.</param>
		private MonoBehaviour GetItemContainerView(int index, MonoBehaviour recycleView)
		{
			LikeLevelShopItemContainerController view = null;

			if (recycleView == null) {
				view = UnityEngine.Object.Instantiate (this.itemContainerView) as LikeLevelShopItemContainerController;
				// Only fresh instances are subscribed, because recycled views already forward
				// their clicks. Subscribing them again would report each click more than once.
				view.OnClickAsObservable.Subscribe (this.onShopItemClickObservable);
			} else {
				view = recycleView as LikeLevelShopItemContainerController;
			}

			// Rows before disableIndex are passed as enabled; the item controller narrows this
			// further with each item's IsBuyable.
			view.SetShopItem(index<this.disableIndex, this.shopItems [index]);

			return view;
		}

		public float GetViewHeight(int index)
		{
			var viewType = this.GetViewType (index);
			if (viewType == -1) {
				return 0f;
			}
			return this.viewHeight[viewType];
		}

		public int GetViewType(int index)
		{
			var item = this.shopItems[index];

			var viewType = 0;
			// The view type is decided only by the row's length, and a length of one marks a title
			// row.
			if( item.Length == 1 ){
				viewType = VT_TITLE;
			}else{
				viewType = VT_ITEM_CONTAINER;
			}
			return viewType;

		}

		/// <summary>
		/// Row marker that carries the like level's model, looked up by id when the row is built.
		/// </summary>
		private class TitleItem : ShopItem
		{
			public LikeLevelModel likeLevelModel;

			public TitleItem(long likeLevel)
			{
				this.likeLevelModel = ServerMasterManager.Instance.GetLikeLevelById (likeLevel);
			}
		}
	}
}

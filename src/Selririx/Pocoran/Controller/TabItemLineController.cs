/*
 * One row of an item grid. Init creates maxCount hidden item views from a prefab, replacing any
 * earlier ones, and SetData stores the shared data list and the row number. Setting Index
 * refreshes the row, showing items whose data index falls inside the list and hiding the rest. The
 * bundle ids of shown items gather in a static list shared by every row, with each id stored once.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Selririx.Framework;

namespace Selririx.Pocoran.Controller
{
	/// <summary>
	/// アイテム一覧の一行(maxCount 個). 行番号 Index に当たるデータを並べる
	/// </summary>
	public class TabItemLineController : UIMonoBehaviour
	{
		/// <summary>表示中のアイテムで読み込んだバンドルID(全行共通)</summary>
		public static readonly List<string> loadedBundleIds = new List<string>();

		public static int LoadedBundleIdsCount
		{
			get { return loadedBundleIds.Count; }
		}

		/// <summary>一行のアイテム数</summary>
		public int maxCount = 4;

		private readonly List<TabBaseItemController> items = new List<TabBaseItemController>();
		private List<Dictionary<string, object>> datas = new List<Dictionary<string, object>>();
		private int index = -1;

		/// <summary>行番号. 変えるとその行のデータを並べ直す</summary>
		public int Index
		{
			get { return index; }
			// Every assignment refreshes the row, even when the value is unchanged.
			set
			{
				index = value;
				Refresh();
			}
		}

		/// <summary>アイテムを prefab から maxCount 個作る</summary>
		public void Init(TabBaseItemController prefab, TabLineItemContainerController.Direction direction, Action<TabBaseItemController> onClickedAction, Func<bool> onClickedTerm)
		{
			Init<TabBaseItemController>(prefab, direction, onClickedAction, onClickedTerm);
		}

		public void Init<T>(TabBaseItemController prefab, TabLineItemContainerController.Direction direction, Action<T> onClickedAction, Func<bool> onClickedTerm) where T : TabBaseItemController
		{
			// Earlier item views are destroyed first, so calling Init again does not stack extra
			// items.
			foreach (var old in items)
			{
				if (old != null) Destroy(old.gameObject);
			}
			items.Clear();
			for (int i = 0; i < maxCount; i++)
			{
				// The cast to T must succeed, because the click action expects T.
				var item = (T)Instantiate(prefab);
				item.transform.SetParent(transform, false);
				item.transform.localScale = Vector3.one;
				item.SetAction(onClickedAction, onClickedTerm);
				item.gameObject.SetActive(false);
				items.Add(item);
			}
		}

		/// <summary>全データと行番号を設定して並べる</summary>
		public void SetData(List<Dictionary<string, object>> datas, int index)
		{
			this.datas = datas ?? new List<Dictionary<string, object>>();
			Index = index;
		}

		/// <summary>行のデータで並べ直す. データの無い所は隠す</summary>
		public void Refresh()
		{
			for (int i = 0; i < items.Count; i++)
			{
				// Data is mapped row by row: with maxCount 4, row 2 shows data 8 to 11, and if the
				// list has only 10 entries, slots 2 and 3 are hidden.
				int dataIndex = index * maxCount + i;
				var item = items[i];
				// Index -1, the default before SetData, hides every item.
				if (index < 0 || dataIndex >= datas.Count)
				{
					item.gameObject.SetActive(false);
					continue;
				}
				item.gameObject.SetActive(true);
				item.Init(datas[dataIndex]);
				string bundleId = item.master != null ? item.master.GetDispBundleId() : null;
				// Ids are kept unique, and empty ids are not recorded.
				if (!string.IsNullOrEmpty(bundleId) && !loadedBundleIds.Contains(bundleId))
				{
					loadedBundleIds.Add(bundleId);
				}
			}
		}

		public TabBaseItemController GetItem(int i)
		{
			return i >= 0 && i < items.Count ? items[i] : null;
		}

		/// <summary>表示中のアイテムのバンドルID</summary>
		public List<string> GetCurrentBundleIds()
		{
			var result = new List<string>();
			foreach (var item in items)
			{
				// Only items that are active themselves and have a master are listed, so hidden
				// slots are skipped; unlike Refresh, empty ids are not filtered out here.
				if (item.gameObject.activeSelf && item.master != null)
				{
					result.Add(item.master.GetDispBundleId());
				}
			}
			return result;
		}

		public RectTransform GetRectTransform()
		{
			return transform;
		}
	}
}

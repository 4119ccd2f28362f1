/*
 * Shows an outfit album's comments in a recycled scroll list, fetching pages from the server with
 * the last received comment id as a cursor. Received comments accumulate in scrollDataList while
 * dataTotal holds the server's total, and scroll indices map to data indices in reverse. OnMove
 * binds cells and requests the next page when the view nears unloaded data. A long press on a
 * deletable cell opens a delete balloon whose success path removes the entry and refreshes.
 * popup.Idle is cleared while a request runs and set again when a response or delete error
 * arrives.
 */
using Selririx.Pocoran.Controller;
using Selririx.Pocoran.Controllers;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Dao;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Util;
using Selririx.Pocoran.Utils;
using DG.Tweening;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.UI;

namespace Selririx.Pocoran.Controllers
{
	public class OutfitAlbumCommentScroll : MinimumScroll<OutfitAlbumCommentScrollItemController>
	{
		[SerializeField]
		private UICommonButton deleteBalloon;

		[SerializeField]
		private UICommonButton screenMask;

		private const int DATA_COUNT_PER_PAGE = 30;

		public const int INIT_COMMENT_ID = 0;

		private long firstOpenCommentCount;

		private List<OutfitAlbumCommentScrollData> scrollDataList = new List<OutfitAlbumCommentScrollData>();

		/// <summary>
		/// Ready only once at least one comment has been loaded.
		/// </summary>
		public override bool IsReady => base.IsReady && scrollDataList.Count != 0;

		private int _dataTotal
		{
			get;
			set;
		}

		/// <summary>
		/// Setting the total notifies the popup through onChangeCommentTotal, on the first page and
		/// on each deletion.
		/// </summary>
		public int dataTotal
		{
			get
			{
				return this._dataTotal;
			}
			private set
			{
				this._dataTotal = value;
				this.onChangeCommentTotal.Call();
			}
		}

		/// <summary>
		/// Paging cursor sent with the next request; 0 asks for the first page.
		/// </summary>
		private long lastLoadedCommentId = 0L;

		private TextureCache textureCache;

		private bool isFromOwnAlbum;

		private bool isDataDownloading;

		private OutfitAlbumCommentPopup popup;

		private CoordinateModel coordinateModel;

		private Action onFirstLoad;

		private Action onChangeCommentTotal;

		public void Init(CoordinateModel coordinateModel, bool isFromOwnAlbum, OutfitAlbumCommentPopup popup, Action onFirstLoad, Action onChangeCommentTotal)
		{
			this.coordinateModel = coordinateModel;
			this.firstOpenCommentCount = coordinateModel.commentCount;
			this.popup = popup;
			this.onFirstLoad = onFirstLoad;
			this.isFromOwnAlbum = isFromOwnAlbum;
			this.onChangeCommentTotal = onChangeCommentTotal;
			this.cellSize = base.cellPrefab.transform.sizeDelta.y;
			this.textureCache = base.gameObject.AddComponent<TextureCache>();
			this.topMarginY = 650f;
			this.deleteBalloon.gameObject.SetActive(false);
			// Offsets the mask by the list's own local y so it sits at the parent's origin.
			this.screenMask.transform.localPosition = new Vector3(0f, 0f - base.transform.localPosition.y);
			// Scrolling stays off until a loaded page enables it.
			base.Scroll.enabled = false;
		}

		public void SetChild(GameObject child)
		{
			child.transform.SetParent(base.Scroll.content);
		}

		protected override void OnCreateCell(OutfitAlbumCommentScrollItemController item)
		{
			item.Init(OnItemLongTapped, isFromOwnAlbum, popup.CloseOutfitAlbum, popup.albumPopup.onCloseAction);
		}

		private void OnItemLongTapped(OutfitAlbumCommentScrollItemController longPressedItem)
		{
			this.deleteBalloon.gameObject.SetActive(true);
			// The balloon is placed at the pressed item's world position, then centered
			// horizontally and moved 111 units below it.
			RectTransform transform = this.deleteBalloon.transform;
			transform.position = longPressedItem.transform.position;
			transform.localPosition = new Vector3(0f, transform.localPosition.y - 111f);
			this.deleteBalloon.SetAction(delegate
			{
				this.OnDeleteBalloonTapped(longPressedItem.scrollIndex, longPressedItem.commentData);
			});
			this.deleteBalloon.btn.image.SetColorA(0f);
			this.deleteBalloon.btn.image.DOFade(1f, 0.1f).SetEase(Ease.OutCubic);
			// Scrolling is frozen while the balloon is open; tapping the mask closes it and turns
			// scrolling back on.
			base.Scroll.enabled = false;
			this.screenMask.gameObject.SetActive(true);
			this.screenMask.SetAction((UICommonButton _) => {
				base.Scroll.enabled = true;
				this.deleteBalloon.gameObject.SetActive(false);
				this.screenMask.gameObject.SetActive(false);
			});
		}

		private void OnDeleteBalloonTapped(int scrollIndex, OutfitAlbumCommentScrollData commentData)
		{
			// The popup stays non-idle until the delete request ends; on error scrolling and idle
			// state return and the list is unchanged.
			popup.Idle = false;
			this.deleteBalloon.gameObject.SetActive(false);
			this.screenMask.gameObject.SetActive(false);
			base.Scroll.enabled = false;
			long commentId = commentData.commentInfo.outfitAlbumCommentId;
			OutfitAlbumCommentDeleteDao outfitAlbumCommentDeleteDao = new OutfitAlbumCommentDeleteDao();
			outfitAlbumCommentDeleteDao.SendRequest(commentId, delegate
			{
				DeleteCommentEnd(scrollIndex);
			}, delegate(Exception err)
			{
				Debug.LogError(err);
				base.Scroll.enabled = true;
				popup.Idle = true;
			});
		}

		private void DeleteCommentEnd(int scrollIndex)
		{
			base.Scroll.enabled = true;
			// The data index must be taken before dataTotal is decremented, since GetDataIndex
			// reads it: total 50 and scroll index 3 remove data index 46.
			int dataIndex = GetDataIndex(scrollIndex);
			scrollDataList.RemoveAt(dataIndex);
			this.dataTotal--;
			ItemCount = this.dataTotal;
			RenewLastCommentDate();
			// After a delete, fetch more if the view now nears unloaded data; otherwise just
			// redraw the shorter list.
			if (IsCanLoadNextData(base.Index))
			{
				LoadAndRefreshScrollData(lastLoadedCommentId);
			}
			else
			{
				Refresh();
			}
			popup.Idle = true;
		}

		public void ResetScroll()
		{
			// An empty list makes the next response count as a first page, which resets dataTotal
			// and scrolls to the bottom.
			scrollDataList.Clear();
			lastLoadedCommentId = 0L;
			LoadAndRefreshScrollData(0L);
			Resources.UnloadUnusedAssets();
		}

		public void LoadAndRefreshScrollData(long lastLoadCommentId)
		{
			isDataDownloading = true;
			popup.Idle = false;
			OutfitAlbumCommentDao outfitAlbumCommentDao = new OutfitAlbumCommentDao();
			outfitAlbumCommentDao.GetInfoFromOwnAlbum(this.coordinateModel.id, lastLoadCommentId, delegate(OutfitAlbumCommentResponse data)
			{
				InnerLoadAndRefreshScrollData(data);
			});
		}

		private void InnerLoadAndRefreshScrollData(OutfitAlbumCommentResponse response)
		{
			// An empty page only restores idle state; the list, cursor and total stay as they
			// were.
			if (response.result.Length == 0)
			{
				popup.Idle = true;
				Debug.Log("アルバムコメントがありません");
			}
			else
			{
				bool flag = false;
				// Only the first page sets the total and item count; later pages only append.
				if (scrollDataList.Count == 0)
				{
					this.dataTotal = (int)response.total;
					flag = true;
				}
				for (int i = 0; i < response.result.Length; i++)
				{
					OutfitAlbumCommentResult info = response.result[i];
					OutfitAlbumCommentScrollData outfitAlbumCommentScrollData = new OutfitAlbumCommentScrollData();
					outfitAlbumCommentScrollData.commentInfo = info;
					OutfitAlbumCommentScrollData item = outfitAlbumCommentScrollData;
					scrollDataList.Add(item);
				}
				lastLoadedCommentId = response.result[response.result.Length - 1].outfitAlbumCommentId;
				// Scrolling is enabled only when more than two comments are loaded.
				base.Scroll.enabled = (scrollDataList.Count > 2);
				if (flag)
				{
					ItemCount = this.dataTotal;
					// Normalized position 0 is the bottom of the scroll view.
					base.Scroll.verticalNormalizedPosition = 0f;
					this.onFirstLoad.Call();
				}
				isDataDownloading = false;
				RenewLastCommentDate();
				Refresh();
				popup.Idle = true;
			}
		}

		protected override void OnMove(OutfitAlbumCommentScrollItemController item, int index)
		{
			if (scrollDataList.Count == 0)
			{
				item.gameObject.SetActive(false);
				base.Scroll.enabled = false;
			}
			else
			{
				int dataIndex = GetDataIndex(index);
				if (index >= 0 && index < this.dataTotal)
				{
					if (dataIndex <= scrollDataList.Count - 1)
					{
						OutfitAlbumCommentScrollData data = scrollDataList[dataIndex];
						item.gameObject.SetActive(true);
						item.SetInfo(index, data, textureCache);
					}
					else
					{
						// An index within the total whose data is not loaded yet is hidden and
						// scrolling stops until the next page arrives.
						item.gameObject.SetActive(false);
						base.Scroll.enabled = false;
					}
				}
				else
				{
					item.gameObject.SetActive(false);
				}
				if (IsCanLoadNextData(index))
				{
					LoadAndRefreshScrollData(lastLoadedCommentId);
				}
			}
		}

		/// <summary>
		/// Reverses the order: with dataTotal 50, scroll index 0 maps to data index 49 and scroll
		/// index 49 to 0.
		/// </summary>
		private int GetDataIndex(int scrollIndex)
		{
			return this.dataTotal - 1 - scrollIndex;
		}

		private bool IsCanLoadNextData(int scrollIndex)
		{
			// Loads only when no request runs, the total exceeds one page of 30, comments remain
			// unloaded, and fewer than 15 loaded entries lie past this index: with 30 of 50
			// loaded, scroll index 34 gives data index 15 and 30-1-15 = 14, so the next page is
			// requested.
			return !isDataDownloading && this.dataTotal > DATA_COUNT_PER_PAGE && this.dataTotal > scrollDataList.Count && scrollDataList.Count - 1 - GetDataIndex(scrollIndex) < 15;
		}

		private void RenewLastCommentDate()
		{
			// Uses the first list entry's send time, or DateTime.MinValue when the list is empty.
			coordinateModel.lastCommentedAt = ((scrollDataList.Count > 0) ? scrollDataList[0].commentInfo.sentAt : DateTime.MinValue);
		}
	}
}

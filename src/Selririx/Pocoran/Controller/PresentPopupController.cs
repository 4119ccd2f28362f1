/*
 * Shows the user's receivable presents in two tabs and claims them through PresentRequestDao,
 * either one tapped cell or all at once. A cell tap or the receive-all button goes through
 * EntryAction, which waits until the popup is idle, records the touched cell (null meaning all)
 * and signals the state machine. OnConnect then sends the request, updates the local lists, user
 * data and menu badges, and shows a result popup. The entry flag and onClickedAction together
 * block further taps while a claim is being entered or after receive-all has finished.
 */
using DG.Tweening;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Dao;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Utils;
using System;
using System.Collections.Generic;
using UniLinq;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using PresentPopupCellController = Selririx.Pocoran.Controllers.PresentPopupCellController;
using PresentPopupCellScrollController = Selririx.Pocoran.Controllers.PresentPopupCellScrollController;

namespace Selririx.Pocoran.Controller
{
	public class PresentPopupController : BasePopup
	{
		private const int ShowCount = 3;

		private const int MaxCount = 5;

		private List<PresentPopupCellController> cells = new List<PresentPopupCellController>();

		/// <summary>
		/// Presents within their period at Init time, shown in the left tab.
		/// </summary>
		private List<UserPresent> infos;

		/// <summary>
		/// Subset of infos that have an expiry date, sorted soonest first, shown in the right tab.
		/// </summary>
		private List<UserPresent> expired;

		/// <summary>
		/// Refers to the same list object as infos or expired, so removals from those lists show up
		/// here.
		/// </summary>
		private List<UserPresent> current;

		/// <summary>
		/// Tab index last passed to SetInfo, where 0 is infos and any other value is expired.
		/// </summary>
		private int currentShow = -1;

		public UICommonButton btnLeft;

		public UICommonButton btnRight;

		public UICommonButton btnGetAll;

		public ImageSelector imgButton;

		public PresentPopupCellScrollController scroll;

		public GameObject objEmpty;

		public BasePopup allResultPopup;

		public PresentPopupCellController cellPrefab;

		private Action onClosedAction;

		private PresentPopupCellController touched;

		private bool entry;

		private bool tutorial;

		private bool IsReceiveable()
		{
			// onClickedAction is set to the close callback once receive-all completes, so from
			// then on nothing can be claimed.
			return !this.entry && this.onClickedAction == null;
		}

		private void EntryAction(PresentPopupCellController touched)
		{
			if (!this.entry && this.onClickedAction == null)
			{
				this.entry = true;
				// The temporary object owns the subscription, and destroying it on the first idle
				// tick disposes the interval, so TapItem fires once per entry.
				GameObject connect = new GameObject("Connect");
				// Polls every third frame and skips ticks until the popup reports idle, so a tap
				// during an open or close transition is deferred instead of dropped.
				IDisposable subscription = Observable.IntervalFrame(3, FrameCountType.Update).SkipWhile((long _) => !this.IsIdel).Subscribe(delegate(long _)
				{
					this.entry = true;
					this.touched = touched;
					this.fsm.TapItem();
					if (connect != null)
					{
						UnityEngine.Object.Destroy(connect);
					}
				});
				subscription.AddTo(connect);
			}
		}

		private void SetInfo(int index)
		{
			this.imgButton.Set(index, true);
			// Any index other than 0 selects the expired tab.
			this.current = ((index == 0) ? this.infos : this.expired);
			this.currentShow = index;
			if (this.current.Count > 0)
			{
				this.objEmpty.SetActive(false);
				this.scroll.Scroll.content.gameObject.SetActive(true);
				this.scroll.SetInfos(this.current);
				this.scroll.Refresh();
			}
			else
			{
				// An empty tab shows the placeholder and hides the scroll content instead of
				// refreshing it.
				this.objEmpty.SetActive(true);
				this.scroll.Scroll.content.gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// 受け取れるプレゼントを並べて開く. 左のタブは全部、右のタブは期限つきのもの(期限の近い順)
		/// </summary>
		public void Init(List<UserPresent> presents, Action onClosedAction)
		{
			this.onClosedAction = onClosedAction;
			DateTime now = DateTimeManager.Instance.GetManagedTime();
			this.infos = presents.FindAll((UserPresent p) => p.IsPeriod(now));
			this.expired = this.infos.FindAll((UserPresent p) => !p.Indifinite);
			// ExpiredAt.Value is read only for presents that are not indefinite, since the list
			// was filtered on that just above.
			this.expired.Sort((UserPresent a, UserPresent b) => a.ExpiredAt.Value.CompareTo(b.ExpiredAt.Value));
			// Called for each cell the scroll creates. Keeping the cell in cells lets Dispose
			// release it, and its taps are gated by IsReceiveable.
			this.scroll.Init(delegate(PresentPopupCellController cell)
			{
				this.cells.Add(cell);
				cell.SetAction<PresentPopupCellController>(new Action<PresentPopupCellController>(this.EntryAction), new Func<bool>(this.IsReceiveable));
			});
			this.btnLeft.SetAction<UICommonButton>(delegate(UICommonButton _)
			{
				this.SetInfo(0);
			}, new Func<bool>(this.IsReceiveable));
			this.btnRight.SetAction<UICommonButton>(delegate(UICommonButton _)
			{
				this.SetInfo(1);
			}, new Func<bool>(this.IsReceiveable));
			this.btnGetAll.SetAction<UICommonButton>(delegate(UICommonButton _)
			{
				this.EntryAction(null);
			}, () => this.IsReceiveable() && this.infos.Count > 0);
			this.SetInfo(0);
			base.SetCoverClickedAction(onClosedAction);
			base.Open();
		}

		protected override void OnIdle()
		{
			// Skipped while the tutorial flag is set, leaving the cover without the close action.
			if (!this.tutorial)
			{
				base.SetCoverClickedAction(this.onClosedAction);
			}
			this.scroll.Refresh();
		}

		private void OnConnect()
		{
			// entry is cleared as the claim starts. The complete flag shared by the callbacks
			// below is handed to Request as its last argument and turns true only after the user
			// dismisses the resulting popup.
			this.entry = false;
			bool complete = false;
			if (this.touched == null)
			{
				// Receive-all sends every listed present in one request and, on success, empties
				// every local list and the user's stored presents and clears the menu's present
				// status.
				new PresentRequestDao().Request(this.infos.ToArray(), delegate(ObtainedResponse _)
				{
					this.infos.Clear();
					this.scroll.Clear();
					this.expired.Clear();
					UserDataManager.Instance.GetPresent().Clear();
					BrowsStatusManager.Instance.MenuPresentStatus = false;
					// The menu, when present in the scene, is refreshed; otherwise the common
					// header is.
					Menu menu = UnityEngine.Object.FindObjectOfType<Menu>();
					if (menu != null)
					{
						menu.topMenu.Refresh();
						menu.leftMenu.RefreshNotice();
					}
					else
					{
						CommonHeader commonHeader = UnityEngine.Object.FindObjectOfType<CommonHeader>();
						if (commonHeader != null)
						{
							commonHeader.Refresh();
						}
					}
					BasePopup basePopup = PopupManager.Instance.Create(this.allResultPopup, null);
					// Both buttons and the cover of the result popup run this action: it makes the
					// close callback the popup's click action, closes the popup and marks
					// completion.
					Action action = delegate
					{
						this.onClickedAction = this.onClosedAction;
						this.Close();
						complete = true;
					};
					basePopup.SetAction(new Action[]
					{
						action,
						action
					});
					basePopup.SetCoverClickedAction(action);
					basePopup.Open();
				}, delegate(Exception error)
				{
					// On failure the state machine is advanced without changing any list.
					this.fsm.GoNext();
				}, delegate
				{
				}, () => complete);
				return;
			}
			UserPresent present = this.touched.info;
			// The notice reads as the cell's name and count followed by the fixed "received"
			// suffix.
			string text = this.touched.txtName.text + this.touched.txtCount.text + "を受け取りました";
			new PresentRequestDao().Request(present, delegate(ObtainedResponse _)
			{
				this.infos.Remove(present);
				this.scroll.Remove(present);
				this.expired.Remove(present);
				UserDataManager.Instance.GetPresent().Remove(present);
				Action action = delegate
				{
					// If the visible tab still has presents it is just refreshed; otherwise the
					// present status is cleared and SetInfo redraws the same tab in its empty
					// state.
					if (this.current.Count > 0)
					{
						this.scroll.Refresh();
					}
					else
					{
						BrowsStatusManager.Instance.MenuPresentStatus = false;
						this.SetInfo(this.currentShow);
					}
					complete = true;
					Menu menu2 = UnityEngine.Object.FindObjectOfType<Menu>();
					if (menu2 != null)
					{
						menu2.topMenu.Refresh();
						menu2.leftMenu.RefreshNotice();
					}
					else
					{
						CommonHeader commonHeader2 = UnityEngine.Object.FindObjectOfType<CommonHeader>();
						if (commonHeader2 != null)
						{
							commonHeader2.Refresh();
						}
					}
					// Advancing the state machine ends the claim once the notice is dismissed.
					this.fsm.GoNext();
				};
				PopupManager.Instance.CreateBasicPopup(text, action, new BasicPopup.ButtonInfo[]
				{
					new BasicPopup.ButtonInfo(BasicPopup.ButtonType.OK_ORANGE, action, true)
				});
			}, delegate(Exception error)
			{
				this.fsm.GoNext();
			}, delegate
			{
			}, () => complete);
		}

		protected override void Dispose()
		{
			base.Dispose();
			this.btnLeft.Dispose();
			this.btnRight.Dispose();
			this.btnGetAll.Dispose();
			// Releases every cell registered through the scroll's creation callback.
			for (int i = 0; i < this.cells.Count; i++)
			{
				this.cells[i].Dispose();
			}
		}
	}
}

/*
 * Builds the login bonus popup from a LoginBonusResult. It syncs the server time, loads the
 * background, and creates one LoginBonusPanelController per bonus item: either into fixed weekly
 * slots with a period line, or into a scroll list pre-scrolled to the row of the day being
 * received. Closing and clicking the cover both run the supplied callback. OnPlayGetAnimation
 * plays the animation on the panel for the day being received and then advances fsm, and OnIdle
 * turns list scrolling back on.
 */
using DG.Tweening;
using Selririx.Framework;
using Selririx.Pocoran.Controllers;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Utils;
using HutongGames.PlayMaker;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Selririx.Pocoran.Controller
{
	public class LoginBonusPopupController : BasePopup
	{
		public const int MaxRow = 4;

		public UIImageItem imgPanel;

		public LoginBonusPanelController panelPrefab;

		public int MaxColumn = 5;

		public ScrollRect scroll;

		public Transform[] weeklyItemPlaces;

		public Text period;

		private List<LoginBonusPanelController> panelList = new List<LoginBonusPanelController>();

		public BonusItemPopupController itemPopupPrefab;

		private LoginBonusResult info;

		private Action onClosedAction;

		protected override string CoverName
		{
			get
			{
				// Appending the result id gives each bonus its own cover name.
				return base.CoverName + "_" + this.info.id;
			}
		}

		public void SetInfo(LoginBonusResult info, Action onClosedAction)
		{
			ApplicationMonoBehaviour<PresentManager>.Instance.IsNeedUpdate = true;
			this.info = info;
			this.onClosedAction = onClosedAction;
			List<LoginBonusItem> loginBonusItems = info.loginBonusItems;
			ApplicationMonoBehaviour<DateTimeManager>.Instance.SetTime(info.datetime);
			this.imgPanel.LoadFromAssetBundle(info.GetLoginBonusBundleId(), true, null);
			int count = loginBonusItems.Count;
			int getItemOrdering = info.getItemOrdering;
			if (info.IsWeekly)
			{
				this.period.text = string.Format("期間：{0} 〜 {1}", info.startAt.ToString("MM月dd日"), info.endAt.ToString("MM月dd日"));
				// Slot i takes item i, so weeklyItemPlaces needs at least as many slots as there
				// are items.
				for (int i = 0; i < count; i++)
				{
					LoginBonusPanelController loginBonusPanelController = UnityEngine.Object.Instantiate<LoginBonusPanelController>(this.panelPrefab);
					loginBonusPanelController.transform.SetParent(this.weeklyItemPlaces[i]);
					loginBonusPanelController.transform.localPosition = Vector2.zero;
					loginBonusPanelController.transform.localScale = Vector2.one;
					loginBonusPanelController.Init(loginBonusItems[i], getItemOrdering);
					this.panelList.Add(loginBonusPanelController);
				}
			}
			else
			{
				for (int j = 0; j < count; j++)
				{
					LoginBonusPanelController loginBonusPanelController = UnityEngine.Object.Instantiate<LoginBonusPanelController>(this.panelPrefab);
					loginBonusPanelController.transform.SetParent(this.scroll.content);
					loginBonusPanelController.transform.localScale = Vector2.one;
					loginBonusPanelController.Init(loginBonusItems[j], getItemOrdering);
					this.panelList.Add(loginBonusPanelController);
				}
				// Orderings count from 1 here, so exact multiples drop a row: with MaxColumn 5 and
				// 12 items, the last row is 2; getItemOrdering 7 is in row 1, and 5 is in row 0.
				int lastRowIndex = count / this.MaxColumn;
				if (count % this.MaxColumn == 0)
				{
					lastRowIndex--;
				}
				int getItemRowIndex = getItemOrdering / this.MaxColumn;
				if (getItemOrdering % this.MaxColumn == 0)
				{
					getItemRowIndex--;
				}
				// Continuing the example: 1 / 2 gives a rate of 0.5, so the list opens halfway
				// down; ScrollRect treats 1 as the top, hence 1 minus the rate.
				float scrollRate = (float)getItemRowIndex / (float)lastRowIndex;
				this.scroll.verticalNormalizedPosition = Mathf.Max(0f, 1f - scrollRate);
				// Scrolling stays off until OnIdle turns it back on.
				this.scroll.enabled = false;
			}
			base.SetAction(new Action[]
			{
				onClosedAction
			});
			base.SetCoverClickedAction(onClosedAction);
			base.Open();
		}

		private void OnPlayGetAnimation()
		{
			// When no panel matches getItemOrdering, the state machine advances at once; otherwise
			// it advances after the panel's animation ends.
			LoginBonusPanelController target = this.panelList.Find((LoginBonusPanelController a) => a.info.ordering == this.info.getItemOrdering);
			if (target == null)
			{
				this.fsm.GoNext();
				return;
			}
			target.PlayAnimation(delegate(LoginBonusItem result)
			{
				this.fsm.GoNext();
			});
		}

		/// <summary>
		/// The cover action is set again after base.OnIdle so that closing still runs the supplied
		/// callback.
		/// </summary>
		protected override void OnIdle()
		{
			if (this.info != null && !this.info.IsWeekly)
			{
				this.scroll.enabled = true;
			}
			base.OnIdle();
			base.SetCoverClickedAction(this.onClosedAction);
		}
	}
}

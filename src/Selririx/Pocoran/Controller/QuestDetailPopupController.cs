/*
 * Shows a quest's state and clear details in a popup, then opens it. Both detail views are
 * optional and skipped when unassigned, and the detail toggle works only while the popup is idle.
 */
using System;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Models;
using UnityEngine;
using UnityEngine.UI;

namespace Selririx.Pocoran.Controller
{
	public class QuestDetailPopupController : BasePopup
	{
		public QuestModel info;

		public ImageSelector imgTop;

		public QuestStateController imgState;

		public QuestPopupDetailController imgDetails;

		public Button clearDetailButton;

		public Button clearDetailView;

		public Text textNextMessage;

		/// <summary>クエストの詳細を出す. 閉じたら onClosedAction</summary>
		public void SetInfo(QuestModel info, Action onClosedAction)
		{
			// With one callback, confirming and cancelling behave the same.
			SetInfo(info, onClosedAction, onClosedAction);
		}

		/// <summary>クエストの詳細を出す. 決定で onClosedAction、取り消し(カバー)で onCanceledAction</summary>
		public void SetInfo(QuestModel info, Action onClosedAction, Action onCanceledAction)
		{
			this.info = info;
			if (imgState != null)
			{
				imgState.Init(info);
			}
			if (imgDetails != null)
			{
				imgDetails.Init(info, () => IsIdel);
			}
			// The first button confirms and the second cancels, and tapping the cover counts as
			// cancel.
			SetAction(onClosedAction, onCanceledAction);
			SetCoverClickedAction(onCanceledAction);
			Open();
		}
	}
}

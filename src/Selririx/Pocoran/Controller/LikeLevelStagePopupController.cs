/*
 * Popup showing the user's current like level and the likes still needed to reach the next one.
 * ShowPopup loads the prefab and places it under the given parent or on the overlay. SetInfo fills
 * the texts from the user status and the server master, then opens the popup whether or not a
 * level was found.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;

namespace Selririx.Pocoran.Controller
{
	/// <summary>
	/// 自分の今のいいねレベルと、次のレベルまでを出すポップアップ
	/// </summary>
	public class LikeLevelStagePopupController : BasePopup
	{
		public const string Prefab = "Prefabs/Common/LikeLevelStagePopup";

		public Text txtCurrent;
		public Text txtNext;
		public LikeLevelLabelController label;

		/// <summary>開く. parent がなければ最前面に出す</summary>
		public static LikeLevelStagePopupController ShowPopup(Action onClosedAction, RectTransform parent)
		{
			var prefab = Resources.Load<LikeLevelStagePopupController>(Prefab);
			LikeLevelStagePopupController popup = parent != null
				? PopupManager.Instance.Create(prefab, parent)
				: PopupManager.Instance.CreateOnUIOverlay(prefab);
			popup.SetInfo(onClosedAction);
			return popup;
		}

		public void SetInfo(Action onClosedAction)
		{
			UserStatus status = UserDataManager.Instance.GetStatus();
			LikeLevelModel current = status != null ? status.GetCurrentLikeLevel() : null;
			// With no status or no current level, the texts keep their prefab values but the popup
			// still opens.
			if (current != null)
			{
				if (txtCurrent != null) txtCurrent.text = current.name;
				if (label != null) label.LoadLikeLevelLabel(current);
				LikeLevelModel next = ServerMasterManager.Instance.GetNextLikeLevelById(current.id);
				if (txtNext != null)
				{
					// The remainder is the next level's likeCount minus weeklyLikeCount, floored
					// at zero: with 100 needed, 130 weekly likes shows 0 and 70 shows 30. With no
					// next level, the text is empty.
					txtNext.text = next != null ? string.Format("あと{0}いいね", Math.Max(0L, next.likeCount - status.weeklyLikeCount)) : string.Empty;
				}
			}
			SetAction(onClosedAction);
			SetCoverClickedAction(onClosedAction);
			Open();
		}
	}
}

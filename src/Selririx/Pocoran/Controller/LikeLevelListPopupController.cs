/*
 * Builds a popup that lists like levels. ShowPopup loads the prefab and places it under the given
 * parent or, when there is none, on the UI overlay. SetInfo then creates one cell per level that
 * the server master reports as available, wires the same action to the popup and its cover, and
 * opens it.
 */
using System;
using UnityEngine;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;

namespace Selririx.Pocoran.Controller
{
	/// <summary>
	/// いいねレベルの一覧ポップアップ
	/// </summary>
	public class LikeLevelListPopupController : BasePopup
	{
		public const string Prefab = "Prefabs/Common/LikeLevelListPopup";

		public RectTransform container;
		public LikeLevelListPopupCellController cellPrefab;

		/// <summary>一覧を開く. parent がなければ最前面に出す</summary>
		public static LikeLevelListPopupController ShowPopup(Action onClosedAction, RectTransform parent)
		{
			var prefab = Resources.Load<LikeLevelListPopupController>(Prefab);
			LikeLevelListPopupController popup = parent != null
				? PopupManager.Instance.Create(prefab, parent)
				: PopupManager.Instance.CreateOnUIOverlay(prefab);
			popup.SetInfo(onClosedAction);
			return popup;
		}

		public void SetInfo(Action onClosedAction)
		{
			// Cells go under container when it is assigned, otherwise directly under the popup.
			Transform parent = container != null ? (Transform)container : transform;
			if (cellPrefab != null)
			{
				foreach (LikeLevelModel likeLevel in ServerMasterManager.Instance.GetAvailableLikeLevel())
				{
					LikeLevelListPopupCellController cell = Instantiate(cellPrefab);
					cell.transform.SetParent(parent, false);
					cell.gameObject.SetActive(true);
					cell.Init(likeLevel);
				}
			}
			// The same action is passed to SetAction and to the cover click, so tapping the cover
			// behaves like that action.
			SetAction(onClosedAction);
			SetCoverClickedAction(onClosedAction);
			Open();
		}
	}
}

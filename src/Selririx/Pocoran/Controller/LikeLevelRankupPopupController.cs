/*
 * Shows a popup when the user's current like level id is higher than the id stored in PlayerPrefs
 * at the last check. Every check that finds a current level overwrites the stored id, so each rise
 * is shown at most once. When no popup is shown, onClosedAction runs immediately.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;

namespace Selririx.Pocoran.Controller
{
	/// <summary>
	/// いいねレベルが上がった時に出すポップアップ
	/// </summary>
	public class LikeLevelRankupPopupController : BasePopup
	{
		public const string Prefab = "Prefabs/Common/LikeLevelRankupPopup";
		/// <summary>最後に見せたいいねレベルを覚えておくキー</summary>
		public const string LastLikeLevelKey = "LikeLevelRankup.lastLikeLevelId";

		public Text txtName;
		public LikeLevelLabelController label;

		/// <summary>
		/// 前に見せた時よりいいねレベルが上がっていれば出す. 閉じたら(出さなければすぐ) onClosedAction
		/// </summary>
		public static void CheckAndShowLikeLevelRankup(GameObject parent, Action onClosedAction)
		{
			// Without initialized user data there is no level to compare, so the callback runs and
			// nothing is stored.
			LikeLevelModel current = UserDataManager.Instance.IsInit() ? UserDataManager.Instance.GetStatus().GetCurrentLikeLevel() : null;
			if (current == null)
			{
				if (onClosedAction != null) onClosedAction();
				return;
			}
			// On the first run the key is absent and defaults to the current id, so current.id <=
			// lastId holds and no popup appears; with 3 stored and a current id of 5, the popup
			// shows.
			long lastId = long.Parse(PlayerPrefs.GetString(LastLikeLevelKey, current.id.ToString()));
			// The id is saved before the comparison, so the new id is kept even when no popup
			// follows.
			PlayerPrefs.SetString(LastLikeLevelKey, current.id.ToString());
			PlayerPrefs.Save();
			if (current.id <= lastId)
			{
				if (onClosedAction != null) onClosedAction();
				return;
			}
			var popup = PopupManager.Instance.Create(Resources.Load<LikeLevelRankupPopupController>(Prefab));
			popup.SetInfo(current, onClosedAction);
		}

		public void SetInfo(LikeLevelModel likeLevel, Action onClosedAction)
		{
			if (txtName != null)
			{
				txtName.text = likeLevel.name;
			}
			if (label != null)
			{
				label.LoadLikeLevelLabel(likeLevel);
			}
			SetAction(onClosedAction);
			SetCoverClickedAction(onClosedAction);
			Open();
		}
	}
}

/*
 * Top bar with level, experience gauge, and diamond and candy counters. Awake points each counter
 * at the user's status, and Init binds the diamond buy button before calling Refresh. Refresh
 * re-reads every value, but only once user data is initialized. The Add methods change only what
 * is shown until the next Refresh.
 */
using System;
using UnityEngine.UI;
using Selririx.Framework;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Managers;

namespace Selririx.Pocoran.Controllers.Common
{
	/// <summary>
	/// 上メニュー. レベル・経験値と、ダイヤ・キャンディの所持数を表示する
	/// </summary>
	public class TopMenu : UIMonoBehaviour
	{
		public Text txtLevel;
		public Image imgExpGauge;
		public StatusCounterController diamond;
		public StatusCounterController candy;

		private void Awake()
		{
			if (diamond != null)
			{
				// Set in Awake so any later counter Init reads the current status.
				diamond.valueGetter = () => UserDataManager.Instance.GetStatus().diamond;
			}
			if (candy != null)
			{
				candy.valueGetter = () => UserDataManager.Instance.GetStatus().candy;
			}
		}

		/// <summary>初期化. 所持数とレベルを表示する</summary>
		public void Init(Action onClickedAction, Action onPopupClosedAction, Func<bool> onClickedTerm)
		{
			if (diamond != null && diamond.btnBuy != null)
			{
				// onClickedAction runs before the purchase popup opens, and onPopupClosedAction is
				// passed as both of its callbacks.
				diamond.btnBuy.SetAction(btn =>
				{
					onClickedAction();
					PurchaseManager.Instance.ShowStartPurchasePopup(onPopupClosedAction, onPopupClosedAction);
				}, onClickedTerm);
			}
			Refresh();
		}

		/// <summary>今の値で表示し直す</summary>
		public void Refresh()
		{
			// Nothing is shown until user data is initialized; a later Refresh fills it in.
			if (!UserDataManager.Instance.IsInit()) return;
			if (diamond != null) diamond.Init();
			if (candy != null) candy.Init();
			RefreshLevel();
		}

		/// <summary>
		/// count is unused; the level and gauge are re-read from user data.
		/// </summary>
		public void AddExp(long count)
		{
			RefreshLevel();
		}

		/// <summary>
		/// Only the shown number changes; a later Refresh reads the real value again.
		/// </summary>
		public void AddDiamond(long count, float delay = 0f)
		{
			if (diamond != null) diamond.Add(count, delay);
		}

		public void AddCandy(long count, float delay = 0f)
		{
			if (candy != null) candy.Add(count, delay);
		}

		private void RefreshLevel()
		{
			// Both the level text and the gauge fill come from the current user data, not from
			// added amounts.
			if (!UserDataManager.Instance.IsInit()) return;
			if (txtLevel != null)
			{
				txtLevel.text = "Lv." + UserDataManager.Instance.GetCurrentLevel().level;
			}
			if (imgExpGauge != null)
			{
				imgExpGauge.fillAmount = UserDataManager.Instance.GetCurrentExpGauge();
			}
		}
	}
}

/*
 * Shows the diamond reward for a level-up. A level with no diamonds skips the popup: it runs the
 * callback at once and destroys itself. Otherwise every close path runs the callback.
 */
using System;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Models;
using UnityEngine;
using UnityEngine.UI;

namespace Selririx.Pocoran.Controller
{
	public class LevelUpDiamondPopupController : BasePopup
	{
		public Text txtDiamond;

		public void Init(GameLevel level, Action onClosedAction)
		{
			if (level.GetDiamond() <= 0)
			{
				if (onClosedAction != null)
				{
					onClosedAction();
				}
				Destroy(gameObject);
				return;
			}

			txtDiamond.text = $"ダイヤ×{level.GetDiamond()}個";

			SetAction(onClosedAction, onClosedAction, onClosedAction);
			SetCoverClickedAction(onClosedAction);

			Open();
		}
	}
}

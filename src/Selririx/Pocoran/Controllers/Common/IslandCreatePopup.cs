/*
 * Popup that asks whether to expand an island for a candy cost. If the user has enough candy,
 * confirming runs create; if not, the message shows the cost and both buttons run cancel.
 */
using System;
using Selririx.Framework;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Selririx.Pocoran.Controllers.Common
{
	/// <summary>
	/// 島解放ポップアップ
	/// </summary>
	public class IslandCreatePopup : BasePopup
	{
        public Text txtMessage;

		/// <summary>
		/// 情報生成
		/// </summary>
		public void SetInfo(IslandRequirement requirement, Action create, Action cancel)
        {
            var message = default(string);

            var candy = requirement.requirement.candy;

            if (ApplicationMonoBehaviour<UserDataManager>.Instance.IsEnoughCandy(candy))
            {
                message = string.Format("キャンディを{0}個消費して、\n島を拡張しますか？", candy);
                SetAction(create, cancel);
			}
            else
            {
                message = string.Format("キャンディが足りません。\n{0}個で拡張できます。", candy);
                // Both buttons get cancel, so nothing is created when candy is short.
                SetAction(cancel, cancel);
            }

            this.txtMessage.text = message;

            // Clicking the cover outside the popup also cancels.
            SetCoverClickedAction(cancel);

			Open();
		}
	}
}

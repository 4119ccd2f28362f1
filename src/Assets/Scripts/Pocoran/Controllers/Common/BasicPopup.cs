using System;
using UnityEngine.UI;

namespace Selririx.Pocoran.Controllers.Common
{
	/// <summary>
	/// 文言とボタンだけの基本ポップアップ
	/// </summary>
	public class BasicPopup : BasePopup
	{
		public enum ButtonType
		{
			OK,
			CANCEL,
			CLOSE,
			OK_ORANGE,
			MOVE
		}

		/// <summary>ボタンの種類と押した時のアクション</summary>
		public class ButtonInfo
		{
			public ButtonType type;
			public Action action;
			/// <summary>true なら閉じ終わってから、false なら押した時にアクションを実行する</summary>
			public bool isActionAfterClose;

			public ButtonInfo(ButtonType type, Action action = null, bool isActionAfterClose = false)
			{
				this.type = type;
				this.action = action;
				this.isActionAfterClose = isActionAfterClose;
			}
		}

		public Text message;

		/// <summary>文言とボタンを設定して開く</summary>
		public void SetInfo(string text, Action closedButtonAction, params ButtonInfo[] infos)
		{
			if (infos == null)
			{
				infos = new ButtonInfo[0];
			}
			if (message != null)
			{
				message.text = text;
			}
			var actions = new Action[infos.Length];
			for (int i = 0; i < infos.Length; i++)
			{
				actions[i] = infos[i].isActionAfterClose ? infos[i].action : null;
			}
			SetAction(actions);
			for (int i = 0; i < infos.Length; i++)
			{
				int index = i;
				ButtonInfo info = infos[i];
				buttons[i].name = info.type.ToString();
				Text label = buttons[i].GetComponentInChildren<Text>();
				if (label != null)
				{
					label.text = info.type.ToString();
				}
				if (!info.isActionAfterClose && info.action != null)
				{
					buttons[i].onClick.RemoveAllListeners();
					buttons[i].onClick.AddListener(() =>
					{
						if (!IsIdel) return;
						info.action();
						OnClickButton(index);
					});
				}
			}
			SetCoverClickedAction(closedButtonAction);
			Open();
		}
	}
}

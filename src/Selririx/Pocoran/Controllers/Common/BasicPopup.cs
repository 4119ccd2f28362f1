/*
 * Message popup. SetInfo writes the text and sets up one button per ButtonInfo, naming and
 * labeling each with its type. It binds the cover to closedButtonAction and opens the popup.
 * AdjustCloseButtonPosition then re-lays the buttons in a centered row, with cancel and close
 * buttons first.
 */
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
			/// <summary>押された時のアクション(action と同じ)</summary>
			public Action onClickedAction { get { return action; } }
			/// <summary>true なら閉じ終わってから、false なら押した時にアクションを実行する</summary>
			public bool isActionAfterClose;

			/// <summary>
			/// By default a button has no action and runs it at click time.
			/// </summary>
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
				// Only after-close actions go to SetAction. Immediate ones are null here so Close
				// does not run them a second time.
				actions[i] = infos[i].isActionAfterClose ? infos[i].action : null;
			}
			SetAction(actions);
			for (int i = 0; i < infos.Length; i++)
			{
				int index = i;
				ButtonInfo info = infos[i];
				// The enum name becomes both the object name, which AdjustCloseButtonPosition
				// matches on, and the label text.
				buttons[i].name = info.type.ToString();
				Text label = buttons[i].GetComponentInChildren<Text>();
				if (label != null)
				{
					label.text = info.type.ToString();
				}
				// An immediate action replaces the listener SetAction added. It runs first, then
				// OnClickButton closes with the null slot.
				if (!info.isActionAfterClose && info.action != null)
				{
					buttons[i].onClick.RemoveAllListeners();
					buttons[i].onClick.AddListener(() =>
					{
						// Same idle guard as OnClickButton, so the action cannot run while opening
						// or closing.
						if (!IsIdel) return;
						info.action();
						OnClickButton(index);
					});
				}
			}
			// closedButtonAction is what a cover tap runs after closing.
			SetCoverClickedAction(closedButtonAction);
			Open();
		}

		/// <summary>ボタンを横一列に並べ直し、閉じる(キャンセル)ボタンを左端に寄せる</summary>
		public BasicPopup AdjustCloseButtonPosition()
		{
			// Depends on names set by SetInfo. CANCEL and CLOSE buttons come first, and the rest
			// follow in array order.
			var ordered = new System.Collections.Generic.List<UnityEngine.UI.Button>();
			foreach (var b in buttons)
			{
				if (b != null && (b.name == ButtonType.CANCEL.ToString() || b.name == ButtonType.CLOSE.ToString())) ordered.Add(b);
			}
			foreach (var b in buttons)
			{
				if (b != null && !ordered.Contains(b)) ordered.Add(b);
			}
			var rects = new System.Collections.Generic.List<UnityEngine.RectTransform>();
			foreach (var b in ordered)
			{
				var rt = b.transform as UnityEngine.RectTransform;
				if (rt != null) rects.Add(rt);
			}
			float width = 0f;
			foreach (var rt in rects)
			{
				width += rt.sizeDelta.x;
			}
			// Buttons are packed edge to edge and centered on zero. Widths 100 and 200 total 300
			// and start at -150, so their centers are -100 and 50.
			float x = -width / 2f;
			foreach (var rt in rects)
			{
				// Only x changes; each button keeps its y.
				rt.anchoredPosition = new UnityEngine.Vector2(x + rt.sizeDelta.x / 2f, rt.anchoredPosition.y);
				x += rt.sizeDelta.x;
			}
			return this;
		}
	}
}

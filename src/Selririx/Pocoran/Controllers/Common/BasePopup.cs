/*
 * Base popup flow. Open shows the popup and its cover, waits each frame until IsReady, then puts
 * the PlayMakerFSM idle. Buttons, the cover or InsertAction pick an action and call Close, but
 * only while IsIdel. Close runs once: it goes busy, releases the cover and button listeners, runs
 * onBeforeDestroyAction, then OnEnd, which destroys the object by default. Only after that does it
 * run the picked action. Subclasses swap the cover, readiness and end handling through the virtual
 * members.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Selririx.Framework;
using Selririx.Pocoran.Utils;

namespace Selririx.Pocoran.Controllers.Common
{
	/// <summary>
	/// ポップアップの基底.
	/// Open で表示してカバーをかけ、準備ができたら Idle. ボタンかカバーを押すと閉じて、そのアクションを実行する
	/// </summary>
	public class BasePopup : UIMonoBehaviour
	{
		/// <summary>SetAction の順に対応するボタン</summary>
		public Button[] buttons = new Button[0];

		/// <summary>閉じ終わった時に実行するアクション</summary>
		protected Action onClickedAction;

		/// <summary>閉じて消える直前に呼ぶ</summary>
		protected Action onBeforeDestroyAction;

		/// <summary>
		/// Found or added lazily by the fsm property, so state checks work even when the prefab has
		/// no PlayMakerFSM.
		/// </summary>
		private PlayMakerFSM _fsm;
		private Action[] actions = new Action[0];
		private Action coverClickedAction;
		/// <summary>
		/// Remembers the cover that Open showed, so ReleaseCover hides that same one even if cover
		/// would now return another.
		/// </summary>
		private PopupCover shownCover;
		/// <summary>
		/// Set by Close and cleared by Open. It makes Close run once and keeps IsIdel false from
		/// the start of closing.
		/// </summary>
		private bool isClosing;

		protected PlayMakerFSM fsm
		{
			get
			{
				if (_fsm == null)
				{
					_fsm = GetComponent<PlayMakerFSM>();
					if (_fsm == null)
					{
						_fsm = gameObject.AddComponent<PlayMakerFSM>();
					}
				}
				return _fsm;
			}
		}

		/// <summary>このポップアップがかけるカバー</summary>
		protected virtual PopupCover cover
		{
			get { return PopupCover.Instance; }
		}

		/// <summary>カバーに登録する名前</summary>
		protected virtual string CoverName
		{
			get { return GetType().Name; }
		}

		/// <summary>最前面のUIに表示するか</summary>
		protected virtual bool isUIOverlay
		{
			get { return false; }
		}

		/// <summary>表示の準備ができたか</summary>
		public virtual bool IsReady
		{
			get { return true; }
		}

		/// <summary>操作を受け付ける状態か</summary>
		public bool IsIdel
		{
			get { return !isClosing && fsm.IsIdle(); }
		}

		/// <summary>ボタンのアクションを順に設定する</summary>
		public void SetAction(params Action[] actions)
		{
			// A null array becomes empty. Buttons past actions.Length keep whatever listeners they
			// already had.
			this.actions = actions ?? new Action[0];
			EnsureButtons(this.actions.Length);
			for (int i = 0; i < this.actions.Length; i++)
			{
				// A per-iteration copy, so each listener passes its own index.
				int index = i;
				// Old listeners are removed, so calling SetAction again replaces actions instead
				// of stacking them.
				buttons[i].onClick.RemoveAllListeners();
				buttons[i].onClick.AddListener(() => OnClickButton(index));
			}
		}

		/// <summary>カバーを押した時のアクション</summary>
		public void SetCoverClickedAction(Action action)
		{
			coverClickedAction = action;
			// Hooked here only if the popup is already showing and idle; otherwise OnIdle hooks it
			// when it runs.
			if (shownCover != null && IsIdel)
			{
				shownCover.onCoverTapAction = OnCoverClicked;
			}
		}

		/// <summary>表示する</summary>
		public void Open()
		{
			isClosing = false;
			gameObject.SetActive(true);
			// Read once and kept. A subclass returning null skips the shared cover entirely.
			shownCover = cover;
			if (shownCover != null)
			{
				shownCover.Show(CoverName);
			}
			// The FSM goes idle only once IsReady is true, checked once per frame.
			StartCoroutine(WaitReady());
		}

		private IEnumerator WaitReady()
		{
			while (!IsReady)
			{
				yield return null;
			}
			fsm.GoIdle();
		}

		/// <summary>閉じる. 選ばれたアクションがあれば閉じた後に実行する</summary>
		public virtual void Close()
		{
			// A second Close, for example from a double tap, returns here.
			if (isClosing) return;
			isClosing = true;
			// isClosing already makes IsIdel false, so clicks during the rest of Close are
			// ignored. The cover and button listeners are released before any callback runs.
			fsm.GoBusy();
			ReleaseCover();
			Dispose();
			// Captured first, so a change made in onBeforeDestroyAction or OnEnd does not alter
			// which action runs.
			Action action = onClickedAction;
			if (onBeforeDestroyAction != null)
			{
				onBeforeDestroyAction();
			}
			// Unity delays Destroy until after the current update, so the picked action below
			// still runs with this object present.
			OnEnd();
			if (action != null)
			{
				action();
			}
		}

		/// <summary>Idle になった時. カバーのタップを受け付ける</summary>
		protected virtual void OnIdle()
		{
			// Cover taps close the popup only when a cover action has been set.
			if (shownCover != null && coverClickedAction != null)
			{
				shownCover.onCoverTapAction = OnCoverClicked;
			}
		}

		/// <summary>閉じ終わった時. 自分を破棄する</summary>
		protected virtual void OnEnd()
		{
			Destroy(gameObject);
		}

		/// <summary>ボタンの登録を解除する</summary>
		protected virtual void Dispose()
		{
			// Clears every non-null button, including ones SetAction never used.
			for (int i = 0; i < buttons.Length; i++)
			{
				if (buttons[i] != null)
				{
					buttons[i].onClick.RemoveAllListeners();
				}
			}
		}

		protected virtual void OnDestroy()
		{
			// Covers a popup destroyed without Close. It does nothing if Close already released
			// the cover.
			ReleaseCover();
		}

		/// <summary>ボタンが count 個に足りなければ子に作る</summary>
		protected void EnsureButtons(int count)
		{
			if (buttons == null)
			{
				buttons = new Button[0];
			}
			// Existing buttons are kept, and only missing slots get a new Button child named
			// Button plus its index. For example, one button and count 3 adds Button1 and Button2.
			if (buttons.Length >= count) return;
			var list = new Button[count];
			for (int i = 0; i < count; i++)
			{
				if (i < buttons.Length && buttons[i] != null)
				{
					list[i] = buttons[i];
					continue;
				}
				var go = new GameObject("Button" + i);
				go.transform.SetParent(transform, false);
				list[i] = go.AddComponent<Button>();
			}
			buttons = list;
		}

		protected void OnClickButton(int index)
		{
			if (!IsIdel) return;
			// The picked action may be null; the popup then just closes.
			onClickedAction = actions[index];
			Close();
		}

		/// <summary>ボタン以外から選ばれたアクションで閉じる</summary>
		public void InsertAction(Action action)
		{
			if (!IsIdel) return;
			// Same closing path as a button, with an action not bound to any button.
			onClickedAction = action;
			Close();
		}

		protected void OnCoverClicked()
		{
			if (!IsIdel) return;
			// The cover action may be null, which just closes.
			onClickedAction = coverClickedAction;
			Close();
		}

		private void ReleaseCover()
		{
			if (shownCover == null) return;
			shownCover.Hide(CoverName);
			// Delegate equality compares target and method, so the handler is cleared only while
			// it is still this popup's. Another popup's handler stays in place.
			if (shownCover.onCoverTapAction == (Action)OnCoverClicked)
			{
				shownCover.onCoverTapAction = null;
			}
			// Cleared so a later call, such as from OnDestroy after Close, does nothing.
			shownCover = null;
		}
	}
}

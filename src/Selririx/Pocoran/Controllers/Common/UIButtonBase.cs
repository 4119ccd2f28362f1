/*
 * Base for the project's buttons. A pointer click, or a direct call to Click, must pass three
 * gates before anything happens: the component is active, the Unity Button is enabled and
 * interactable when one is set, and enableFunc returns true when it is set. After that it plays
 * clickSound, runs the subclass action through InvokeAction, and sends functionName to target with
 * this button as the argument. Dispose and ReleaseImages remove the action, the condition and the
 * sprite.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Selririx.Framework;
using Selririx.Pocoran.Managers;

namespace Selririx.Pocoran.Controllers.Common
{
	/// <summary>
	/// プロジェクト共通のボタンの基底.
	/// 押されると、押せる条件(enableFunc)を満たしていれば効果音を鳴らしてアクションを呼び、
	/// target があれば functionName のメッセージを自分を引数に送る
	/// </summary>
	public abstract class UIButtonBase : UIMonoBehaviour, IPointerClickHandler
	{
		public Button btn;
		public Image imgButton;
		public SoundManager clickSound;
		/// <summary>押された時にメッセージを送る相手(シーンで設定)</summary>
		public GameObject target;
		/// <summary>target に送るメッセージ名</summary>
		public string functionName;

		public Func<bool> enableFunc;

		private PlayMakerFSM _fsm;

		/// <summary>ボタンの状態(見た目)の FSM</summary>
		public PlayMakerFSM fsm
		{
			get
			{
				// Looked up once and then cached. If the object has no PlayMakerFSM, reading fsm
				// adds one, so the getter can change the object.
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

		public void OnPointerClick(PointerEventData eventData)
		{
			// Any click that reaches this component goes through the same gates as a call to Click
			// from code.
			Click();
		}

		/// <summary>押す</summary>
		public void Click()
		{
			if (!isActiveAndEnabled) return;
			// When btn is null this gate is skipped, so the button is gated only by being active
			// and by enableFunc.
			if (btn != null && (!btn.enabled || !btn.interactable)) return;
			if (enableFunc != null && !enableFunc()) return;

			if (clickSound != null)
			{
				clickSound.Play();
			}
			InvokeAction();
			if (target != null && !string.IsNullOrEmpty(functionName))
			{
				// DontRequireReceiver means no error is raised when target has no method with this
				// name.
				target.SendMessage(functionName, this, SendMessageOptions.DontRequireReceiver);
			}
		}

		/// <summary>押された時のアクションを呼ぶ</summary>
		protected abstract void InvokeAction();

		/// <summary>押された時のアクションを設定する(型は SetAction が合わせる)</summary>
		public abstract void SetBaseAction(Action<UIButtonBase> action);

		/// <summary>アクションを外す</summary>
		public virtual void Dispose()
		{
			// Clears only the stored action and the condition; a subclass may keep other listeners
			// attached.
			SetBaseAction(null);
			enableFunc = null;
		}

		/// <summary>画像を手放す</summary>
		public virtual void ReleaseImages()
		{
			if (imgButton != null)
			{
				imgButton.sprite = null;
			}
		}
	}
}

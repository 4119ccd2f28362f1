/*
 * Shows outing mini-game texts, alerts and countdowns through the shared AlertManager. It runs
 * coroutines on MainThreadDispatcher, so callers need no MonoBehaviour of their own. Message
 * returns a Messenger handle. Whether the timeout or Hide comes first, the alert is hidden and
 * onComplete runs exactly once.
 */
using System;
using System.Collections;
using UnityEngine;
using UniRx;
using Selririx.Pocoran.Manager;

namespace Selririx.Pocoran.Controllers.Quest
{
	/// <summary>
	/// お出かけのミニゲームの案内(文言・警告・カウントダウン). 画面の通知(AlertManager)に出す
	/// </summary>
	public static class OutingMessenger
	{
		/// <summary>案内文を出している間の手綱. Hide で途中で消せる</summary>
		public class Messenger
		{
			private bool isHidden;
			/// <summary>
			/// Cleared after the first call, so onComplete cannot run twice.
			/// </summary>
			private Action onComplete;

			internal Messenger(Action onComplete)
			{
				this.onComplete = onComplete;
			}

			public bool IsHidden
			{
				get { return isHidden; }
			}

			/// <summary>消す. 終わった時のアクションも呼ぶ</summary>
			public void Hide()
			{
				// Hide can be reached both from the coroutine timeout and from the caller. This
				// guard makes the second call do nothing.
				if (isHidden) return;
				isHidden = true;
				AlertManager.Instance.HideAlert(true);
				// The callback is taken out and the field nulled before invoking it, so a Hide
				// called again from inside the callback finds nothing to run.
				Action action = onComplete;
				onComplete = null;
				if (action != null) action();
			}
		}

		/// <summary>案内文を出している秒数</summary>
		public static float MessageSeconds = 2f;

		/// <summary>案内文を出し、しばらくしたら(または Hide で)消して onComplete</summary>
		public static Messenger Message(string message, Action onComplete = null)
		{
			var messenger = new Messenger(onComplete);
			MainThreadDispatcher.StartCoroutine(ShowMessage(message, messenger));
			return messenger;
		}

		/// <summary>警告を出し、消えたら onComplete</summary>
		public static void Alert(string message, Action onComplete = null)
		{
			AlertManager.Instance.ShowAlert(message, false);
			if (onComplete != null)
			{
				// Only waits AlertManager's own display time and then calls back. The alert is
				// hidden by AlertManager, not here.
				MainThreadDispatcher.StartCoroutine(WaitAndCall(AlertManager.Instance.showSeconds, onComplete));
			}
		}

		/// <summary>seconds から 1 まで一秒ずつ数えて出し、終わったら onComplete</summary>
		public static void CountDown(int seconds, Action onComplete = null)
		{
			MainThreadDispatcher.StartCoroutine(Count(seconds, onComplete));
		}

		private static IEnumerator ShowMessage(string message, Messenger messenger)
		{
			AlertManager.Instance.ShowAlert(message, false);
			// Real time is used, so the message time is not stretched or shrunk by Time.timeScale.
			float end = Time.realtimeSinceStartup + MessageSeconds;
			while (!messenger.IsHidden && Time.realtimeSinceStartup < end)
			{
				yield return null;
			}
			// Reached on timeout or after an early Hide. In the early case Hide returns at once
			// because of its guard.
			messenger.Hide();
		}

		private static IEnumerator WaitAndCall(float seconds, Action action)
		{
			yield return new WaitForSeconds(seconds);
			action();
		}

		private static IEnumerator Count(int seconds, Action onComplete)
		{
			// For example, seconds = 3 shows "3", "2", "1", one second each. A value of 0 or less
			// skips straight to hiding and onComplete.
			for (int i = seconds; i > 0; i--)
			{
				AlertManager.Instance.ShowAlert(i.ToString(), false);
				yield return new WaitForSeconds(1f);
			}
			AlertManager.Instance.HideAlert(true);
			if (onComplete != null) onComplete();
		}
	}
}

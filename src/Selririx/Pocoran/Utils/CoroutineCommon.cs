/*
 * Runs an action later: once a condition holds, after a delay, or on the next frame. The
 * coroutines start on UniRx's MainThreadDispatcher, so callers need no MonoBehaviour of their own.
 * Each method returns at once, the action runs later on the main thread, and a null action is
 * skipped.
 */
using System;
using System.Collections;
using UnityEngine;
using UniRx;

namespace Selririx.Pocoran.Utils
{
	/// <summary>
	/// 待ってからアクションを実行するコルーチンの共通処理
	/// </summary>
	public static class CoroutineCommon
	{
		/// <summary>条件が満たされたら実行する</summary>
		public static void WaitForCondition(Func<bool> condition, Action action)
		{
			MainThreadDispatcher.StartCoroutine(InnerWaitForCondition(condition, action));
		}

		/// <summary>指定秒数後に実行する</summary>
		public static void WaitForSeconds(float seconds, Action action)
		{
			MainThreadDispatcher.StartCoroutine(InnerWaitForSeconds(seconds, action));
		}

		/// <summary>次のフレームで実行する</summary>
		public static void WaitForOneFrame(Action action)
		{
			MainThreadDispatcher.StartCoroutine(InnerWaitForOneFrame(action));
		}

		private static IEnumerator InnerWaitForCondition(Func<bool> condition, Action action)
		{
			// The condition is polled once per frame until it returns true.
			yield return new WaitUntil(condition);
			if (action != null) action();
		}

		private static IEnumerator InnerWaitForSeconds(float seconds, Action action)
		{
			// WaitForSeconds uses scaled time, so while Time.timeScale is 0 the action does not
			// run.
			yield return new WaitForSeconds(seconds);
			if (action != null) action();
		}

		private static IEnumerator InnerWaitForOneFrame(Action action)
		{
			yield return null;
			if (action != null) action();
		}
	}
}

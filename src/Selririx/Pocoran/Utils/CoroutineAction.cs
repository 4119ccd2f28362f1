/*
 * Singleton component that defers an action by one frame using its own coroutines.
 */
using System;
using System.Collections;
using Selririx.Framework;

namespace Selririx.Pocoran.Utils
{
	/// <summary>
	/// アクションを次のフレームで実行する(呼び出し元のコールバックの外で動かしたい時に使う)
	/// </summary>
	public class CoroutineAction : ApplicationMonoBehaviour<CoroutineAction>
	{
		public void New(Action action)
		{
			StartCoroutine(Run(action));
		}

		private IEnumerator Run(Action action)
		{
			// Yielding null resumes on the next frame; a null action is skipped, and deactivating
			// this GameObject stops pending runs.
			yield return null;
			if (action != null)
			{
				action();
			}
		}
	}
}

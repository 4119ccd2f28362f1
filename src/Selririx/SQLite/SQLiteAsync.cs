/*
 * Runs a function on a thread-pool task and hands its result or exception to callbacks on the main
 * thread, from a coroutine that polls the task once a frame.
 */
using System;
using System.Collections;
using System.Threading.Tasks;
using UniRx;

namespace Selririx.SQLite
{
	/// <summary>
	/// DBの処理を別スレッドで行い、結果をメインスレッドで受け取る
	/// </summary>
	public static class SQLiteAsync
	{
		public static void AddTaskAndMainThreadCallback<T>(Func<T> function, Action<T> callback, Action<Exception> onError = null)
		{
			Task<T> task = Task.Run(function);
			MainThreadDispatcher.StartCoroutine(WaitTask(task, callback, onError));
		}

		private static IEnumerator WaitTask<T>(Task<T> task, Action<T> callback, Action<Exception> onError)
		{
			while (!task.IsCompleted)
			{
				yield return null;
			}
			if (task.IsFaulted)
			{
				if (onError != null)
				{
					// Only the first inner exception of the task's AggregateException is passed
					// on.
					onError(task.Exception.InnerException);
				}
			}
			else if (callback != null)
			{
				callback(task.Result);
			}
		}
	}
}

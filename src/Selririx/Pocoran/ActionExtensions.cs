/*
 * Extension methods that invoke an Action or an Action<T> only when it is non-null, so callers can
 * pass null callbacks.
 */
using System;

namespace Selririx.Pocoran
{
	/// <summary>
	/// コールバックを null でなければ呼ぶ
	/// </summary>
	public static class ActionExtensions
	{
		public static void Call(this Action action)
		{
			if (action != null)
			{
				action();
			}
		}

		public static void Call<T>(this Action<T> action, T arg)
		{
			if (action != null)
			{
				action(arg);
			}
		}
	}
}

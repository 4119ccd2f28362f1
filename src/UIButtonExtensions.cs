/*
 * Wraps a typed action for UIButtonBase's base action, casting the button back to T, and replaces
 * enableFunc, clearing it when none is given.
 */
using System;
using Selririx.Pocoran.Controllers.Common;

/// <summary>
/// ボタンのアクション設定. アクションは押されたボタン自身(呼び出し側の型)を受け取る.
/// どの名前空間からも使えるよう、名前空間の外に置く
/// </summary>
public static class UIButtonExtensions
{
	public static void SetAction<T>(this T button, Action<T> action, Func<bool> enableFunc = null) where T : UIButtonBase
	{
		if (action == null)
		{
			button.SetBaseAction(null);
		}
		else
		{
			button.SetBaseAction(b => action((T)b));
		}
		button.enableFunc = enableFunc;
	}
}

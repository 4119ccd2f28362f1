/*
 * Short-lived message. Create instantiates the prefab, optionally under a canvas, and shows the
 * text. A coroutine destroys it after the given seconds and then calls onClosedAction.
 */
using System;
using System.Collections;
using Selririx.Framework;
using UnityEngine;
using UnityEngine.UI;

namespace Selririx.Pocoran.Controllers.Common
{
	/// <summary>
	/// 一言を決まった秒数だけ出して、自分で消える表示(トースト)
	/// </summary>
	public class BasicToast : UIMonoBehaviour
	{
		public Text txtMessage;

		private Action onClosedAction;

		/// <summary>canvas の上に prefab から作り、text を second 秒出す</summary>
		public static T Create<T>(T prefab, string text, float second, Canvas canvas, Action onClosedAction) where T : BasicToast
		{
			T toast = Instantiate(prefab);
			if (canvas != null)
			{
				// false keeps the prefab's local layout instead of its world position.
				toast.transform.SetParent(canvas.transform, false);
			}
			toast.Show(text, second, onClosedAction);
			return toast;
		}

		private void Show(string text, float second, Action onClosedAction)
		{
			this.onClosedAction = onClosedAction;
			if (txtMessage != null)
			{
				txtMessage.text = text;
			}
			gameObject.SetActive(true);
			// The timer starts only after the object is activated, so the coroutine can run.
			StartCoroutine(CloseAfter(second));
		}

		private IEnumerator CloseAfter(float second)
		{
			yield return new WaitForSeconds(second);
			// Destroy takes effect after the current update, so the callback below still runs.
			Destroy(gameObject);
			if (onClosedAction != null)
			{
				onClosedAction();
			}
		}
	}
}

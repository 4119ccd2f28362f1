/*
 * Counter display. Init shows the value from the owner's valueGetter. Add raises the shown number,
 * now or after a delay, without calling the getter again.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Selririx.Framework;

namespace Selririx.Pocoran.Controllers.Common
{
	/// <summary>
	/// 上メニューの所持数表示(ダイヤ・キャンディ). 値の取り方は持ち主が valueGetter で渡す
	/// </summary>
	public class StatusCounterController : UIMonoBehaviour
	{
		public Text txtValue;
		/// <summary>買い足すボタン</summary>
		public UIImageButton btnBuy;

		public Func<long> valueGetter;

		private long shownValue;

		public long ShownValue
		{
			get { return shownValue; }
		}

		/// <summary>今の値を表示し直す</summary>
		public void Init()
		{
			if (valueGetter != null)
			{
				Show(valueGetter());
			}
		}

		/// <summary>表示を count 増やす(delay 秒後)</summary>
		public void Add(long count, float delay = 0f)
		{
			// With no delay, or on an inactive object where coroutines cannot start, the change
			// shows at once.
			if (delay <= 0f || !gameObject.activeInHierarchy)
			{
				Show(shownValue + count);
				return;
			}
			StartCoroutine(AddLater(count, delay));
		}

		private IEnumerator AddLater(long count, float delay)
		{
			yield return new WaitForSeconds(delay);
			// Reads shownValue when the wait ends, so overlapping delayed adds stack instead of
			// overwriting each other.
			Show(shownValue + count);
		}

		private void Show(long value)
		{
			shownValue = value;
			if (txtValue != null)
			{
				// N0 groups thousands without decimals in the current culture; 12345 shows as
				// 12,345 under en-US.
				txtValue.text = value.ToString("N0");
			}
		}
	}
}

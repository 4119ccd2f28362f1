/*
 * Moves a marker to the tapped position, shows it, and hides it again after showSeconds. If a new
 * tap comes in, the running timer is restarted.
 */
using System.Collections;
using UnityEngine;
using Selririx.Framework;
using Selririx.Pocoran.Models;

namespace Selririx.Pocoran.Controllers
{
	/// <summary>
	/// タップした移動先に少しの間出る印
	/// </summary>
	public class MovementPointerController : CustomMonoBehaviour
	{
		/// <summary>表示している秒数</summary>
		public float showSeconds = 0.5f;

		/// <summary>
		/// Holds the pending hide coroutine, so that a second Show can cancel it.
		/// </summary>
		private Coroutine hiding;

		/// <summary>マス position に出す</summary>
		public void Show(IsometricPosition position)
		{
			Show(position.IsometricToWorldPoint());
		}

		/// <summary>ワールド座標 position に出す</summary>
		public void Show(Vector3 position)
		{
			transform.position = position;
			gameObject.SetActive(true);
			// Stopping the old timer keeps an earlier tap from hiding the marker before the new
			// tap's full display time has passed.
			if (hiding != null)
			{
				StopCoroutine(hiding);
			}
			hiding = StartCoroutine(HideLater());
		}

		private IEnumerator HideLater()
		{
			yield return new WaitForSeconds(showSeconds);
			// Cleared before deactivating, so a later Show does not try to stop a coroutine that
			// has already finished.
			hiding = null;
			gameObject.SetActive(false);
		}
	}
}

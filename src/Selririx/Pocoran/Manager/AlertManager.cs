/*
 * Shows one short message at a time in a container placed near the top, middle or bottom of the
 * screen. The timed ShowAlert hides it after showSeconds through a stored coroutine. The coroutine
 * ShowAlert keeps it up until hideTerm returns true or something else hides it. Show always calls
 * HideAlert first, so a new message replaces the old one and cancels its timer.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Selririx.Framework;

namespace Selririx.Pocoran.Manager
{
	/// <summary>
	/// 画面の上か下に短い通知文を出す
	/// </summary>
	public class AlertManager : ApplicationMonoBehaviour<AlertManager>
	{
		/// <summary>通知文</summary>
		public class AlertMessage
		{
			public static readonly string NETWORK_ERROR = "通信に失敗しました";
			public static readonly string LEVEL_ROCK = "レベル{0}で解放されます";
			public static readonly string ARRANGE_SPACE_ERROR = "ここには置けません";
			public static readonly string DONATED = "寄付しました";
			public static readonly string DONATE_NOT_FRIEND = "友だちにだけ寄付できます";
			public static readonly string EVOLVED = "進化しました";
			public static readonly string EVOLVE_WAITING = "進化中です";
			public static readonly string GREETED = "あいさつしました";
			public static readonly string ITEM_EXCHANGE_LEVEL_LIMIT = "レベルが足りないため交換できません";
			public static readonly string SEED_NOT_EXISTS = "タネを持っていません";
			public static readonly string WATERED = "水をあげました";
		}

		/// <summary>表示位置</summary>
		public enum ShowAnchor
		{
			CenterTop,
			CenterMiddle,
			CenterBottom
		}

		/// <summary>表示している秒数</summary>
		public float showSeconds = 2f;
		public RectTransform container;
		public Text txtMessage;

		/// <summary>
		/// Anchored y positions for CenterTop and CenterBottom; CenterMiddle uses 0.
		/// </summary>
		private float topY = 760f;
		private float bottomY = -760f;
		/// <summary>
		/// Handle of the pending timed hide, kept so that HideAlert can stop it.
		/// </summary>
		private Coroutine hideCoroutine;

		/// <summary>表示中の文</summary>
		public string Message { get; private set; }

		public bool IsShow { get; private set; }

		/// <summary>通知を出して、しばらくしたら消す(confirm: 確認を促す通知. 出し方は同じ)</summary>
		public void ShowAlert(string message, bool isBottom = true, bool confirm = false)
		{
			Show(message, isBottom ? ShowAnchor.CenterBottom : ShowAnchor.CenterTop);
			// Started after Show, because the HideAlert inside Show would otherwise stop this new
			// timer.
			hideCoroutine = StartCoroutine(HideLater());
		}

		/// <summary>通知を出して、hideTerm が true になるか HideAlert されるまで出しておく</summary>
		public IEnumerator ShowAlert(string message, Func<bool> hideTerm, ShowAnchor anchor)
		{
			Show(message, anchor);
			// IsShow turns false when another Show or a HideAlert runs, which ends this wait
			// early.
			while (IsShow && !hideTerm())
			{
				yield return null;
			}
			HideAlert(false);
		}

		/// <summary>表示中の文を差し替える</summary>
		public void UpdateMessage(string message)
		{
			Message = message;
			if (txtMessage != null)
			{
				txtMessage.text = message;
			}
		}

		/// <summary>通知を消す</summary>
		public void HideAlert(bool isAnimate)
		{
			if (hideCoroutine != null)
			{
				StopCoroutine(hideCoroutine);
				hideCoroutine = null;
			}
			IsShow = false;
			if (container != null)
			{
				container.gameObject.SetActive(false);
			}
		}

		private void Show(string message, ShowAnchor anchor)
		{
			HideAlert(false);
			Debug.Log("[Alert] " + message);
			UpdateMessage(message);
			IsShow = true;
			if (container != null)
			{
				float y = anchor == ShowAnchor.CenterTop ? topY : anchor == ShowAnchor.CenterBottom ? bottomY : 0f;
				// The container is only moved on y; x stays centred at 0.
				container.anchoredPosition = new Vector2(0f, y);
				container.gameObject.SetActive(true);
			}
		}

		private IEnumerator HideLater()
		{
			yield return new WaitForSeconds(showSeconds);
			// Cleared first so that HideAlert does not stop the coroutine that is calling it.
			hideCoroutine = null;
			HideAlert(true);
		}
	}
}

/*
 * Countdown bar that, once Initialize has run, refreshes every frame from the managed clock. The
 * fill is elapsed time over total time, and the text shows the remaining hours, minutes and
 * seconds. When isCompletion is set and time runs out, it stops refreshing and destroys its own
 * object.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UniRx;
using UniRx.Triggers;
using Selririx.Framework;
using Selririx.Pocoran.Manager;

namespace Selririx.Pocoran.Controller
{
	/// <summary>
	/// 開始から終了までの進み具合と残り時間を出すバー. 早める(ダイヤで完了)ボタンを持つ
	/// </summary>
	public class TimeBarPopup : UIMonoBehaviour
	{
		public Image imgBar;
		public Text txtTime;
		public Image btnPromote;

		private DateTime startTime;
		private DateTime endTime;
		private bool isCompletion;
		private bool isInitialized;

		/// <summary>早めるボタンが押された時</summary>
		public IObservable<PointerEventData> OnPromteButtonClickObservable
		{
			get
			{
				// Without a button the stream is empty and completes at once.
				if (btnPromote == null) return Observable.Empty<PointerEventData>();
				return btnPromote.OnPointerClickAsObservable();
			}
		}

		/// <summary>start から end までを表示する. isCompletion なら終わったら消える</summary>
		public void Initialize(DateTime start, DateTime end, bool isCompletion = true)
		{
			startTime = start;
			endTime = end;
			this.isCompletion = isCompletion;
			isInitialized = true;
			Refresh();
		}

		private void Update()
		{
			if (isInitialized)
			{
				Refresh();
			}
		}

		private void Refresh()
		{
			DateTime now = DateTimeManager.Instance.SafeGetManagedTime();
			double total = (endTime - startTime).TotalSeconds;
			TimeSpan remaining = endTime - now;
			if (imgBar != null)
			{
				// A zero or negative span shows a full bar. Otherwise 30 of 120 seconds fills
				// 0.25, and values before the start or after the end are clamped to 0..1.
				imgBar.fillAmount = total <= 0 ? 1f : Mathf.Clamp01((float)((now - startTime).TotalSeconds / total));
			}
			if (txtTime != null)
			{
				// Hours come from TotalHours, so spans over a day keep counting: 26 h 5 m 9 s
				// shows 26:05:09.
				txtTime.text = remaining <= TimeSpan.Zero ? "00:00:00"
					: string.Format("{0:00}:{1:00}:{2:00}", (int)remaining.TotalHours, remaining.Minutes, remaining.Seconds);
			}
			if (isCompletion && remaining <= TimeSpan.Zero)
			{
				isInitialized = false;
				Destroy(gameObject);
			}
		}
	}
}

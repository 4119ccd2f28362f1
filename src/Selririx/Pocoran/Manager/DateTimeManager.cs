/*
 * Keeps a clock based on server time. SetTime stores the server time together with the real time
 * since startup, and each later read adds the real seconds that have passed. GetTime with
 * callbacks refreshes the clock through ApplicationNowDao, and the static Timer and
 * IntervalTimerOnSeconds build UniRx streams on it. Before the first SetTime, reads fall back to
 * the device's local time.
 */
using System;
using UnityEngine;
using UniRx;
using Selririx.Framework;
using Selririx.Pocoran.Dao;
using Selririx.Pocoran.Model;

namespace Selririx.Pocoran.Manager
{
	/// <summary>
	/// サーバーの時刻を基準にした現在時刻を管理する.
	/// サーバーから時刻を取得した後は、端末の経過時間を足して返す
	/// </summary>
	public class DateTimeManager : ApplicationMonoBehaviour<DateTimeManager>
	{
		private DateTime serverTime;
		/// <summary>
		/// Time.realtimeSinceStartup at the last SetTime; this elapsed measure does not depend on
		/// Time.timeScale.
		/// </summary>
		private float syncedRealtime;
		private bool isInit;

		/// <summary>時刻を取得済みか</summary>
		public bool InitTime
		{
			get { return isInit; }
		}

		public bool IsInit()
		{
			return isInit;
		}

		/// <summary>サーバーから時刻を取得する</summary>
		public void Init(Action<Exception> onError = null)
		{
			GetTime(null, onError, null, null);
		}

		/// <summary>サーバーから時刻を取得し直して返す</summary>
		public void GetTime(Action<DateTime> onNext, Action<Exception> onError = null, Action onComplete = null, Func<bool> term = null)
		{
			new ApplicationNowDao().Download((ApplicationNowResponse response) =>
			{
				// The clock is reset before onNext runs, so onNext already sees the new time.
				SetTime(response.now);
				if (onNext != null)
				{
					onNext(GetManagedTime());
				}
			}, (Exception error) =>
			{
				Debug.LogWarning("DateTimeManager: " + error);
				if (onError != null)
				{
					onError(error);
				}
			}, onComplete, term);
		}

		/// <summary>管理している現在時刻</summary>
		public DateTime GetTime()
		{
			return GetManagedTime();
		}

		/// <summary>サーバーの時刻を設定する</summary>
		public void SetTime(DateTime time)
		{
			serverTime = time;
			syncedRealtime = Time.realtimeSinceStartup;
			isInit = true;
		}

		/// <summary>管理している現在時刻. 未取得なら端末の時刻</summary>
		public DateTime GetManagedTime()
		{
			if (!isInit)
			{
				Debug.LogWarning("DateTimeManager: time is not initialized");
				return DateTime.Now;
			}
			// E.g. server time 12:00:00 set at realtime 100 s and read at 130.5 s gives
			// 12:00:30.5.
			return serverTime.AddSeconds(Time.realtimeSinceStartup - syncedRealtime);
		}

		/// <summary>管理している現在時刻. 未取得なら黙って端末の時刻</summary>
		public DateTime SafeGetManagedTime()
		{
			return isInit ? GetManagedTime() : DateTime.Now;
		}

		public DateTime GetNow()
		{
			return GetManagedTime();
		}

		/// <summary>取得時からの経過を timeScale 倍にした時刻</summary>
		public DateTime GetScaledTime(float timeScale)
		{
			if (!isInit)
			{
				return DateTime.Now;
			}
			// With timeScale 2, ten real seconds after the sync give serverTime + 20 s.
			return serverTime.AddSeconds((Time.realtimeSinceStartup - syncedRealtime) * timeScale);
		}
	
		/// <summary>管理している時刻で at になったら一度流れる</summary>
		public static IObservable<long> Timer(DateTime at)
		{
			TimeSpan wait = at - Instance.SafeGetManagedTime();
			// A time already past fires at once instead of giving a negative wait.
			return Observable.Timer(wait > TimeSpan.Zero ? wait : TimeSpan.Zero);
		}

		/// <summary>seconds 秒後までの残り秒数を一秒ごとに流し、0 で終わる</summary>
		public static IObservable<double> IntervalTimerOnSeconds(double seconds)
		{
			return IntervalTimerOnSeconds(Instance.SafeGetManagedTime().AddSeconds(seconds));
		}

		/// <summary>管理している時刻で endAt までの残り秒数を一秒ごとに流し、0 で終わる</summary>
		public static IObservable<double> IntervalTimerOnSeconds(DateTime endAt)
		{
			// Emits at once, then every second, with the remaining time rounded up: 2.3 s left
			// gives 3, 2, 1, and then the 0 added by Concat. Reading the clock on each tick keeps
			// it tied to server time.
			return Observable.Timer(TimeSpan.Zero, TimeSpan.FromSeconds(1))
				.Select(_ => Math.Max(0d, Math.Ceiling((endAt - Instance.SafeGetManagedTime()).TotalSeconds)))
				.TakeWhile(remaining => remaining > 0d)
				.Concat(Observable.Return(0d));
		}
	}
}

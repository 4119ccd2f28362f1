/*
 * Daily time window set in the inspector. IsWhile tests a time of day against the window, and the
 * two GetLeft methods give the time until the next start or end, wrapping past midnight.
 */
namespace Selririx.Pocoran.Model
{
  using System;
  using UnityEngine;

  /// <summary>
  /// インスペクタで設定できる一日の中の時間帯 (開始時刻〜終了時刻、日またぎ可)
  /// </summary>
  [Serializable]
  public class SerializableDateTimeSpan
  {
    private static readonly TimeSpan OneDay = TimeSpan.FromDays(1);

    [SerializeField]
    private SerializableTimeSpan startTime = new SerializableTimeSpan();
    [SerializeField]
    private SerializableTimeSpan endTime = new SerializableTimeSpan();

    /// <summary>時刻 now が時間帯の中か</summary>
    public bool IsWhile(TimeSpan now)
    {
      var start = startTime.GetValue();
      var end = endTime.GetValue();
      if (start <= end)
      {
        return start <= now && now < end;
      }
      // When start is after end, the window crosses midnight; for example, 22:00–02:00 contains
      // both 23:00 and 01:00.
      return now >= start || now < end;
    }

    /// <summary>次の開始時刻までの残り</summary>
    public TimeSpan GetLeftByStartTime(TimeSpan now)
    {
      return Left(now, startTime.GetValue());
    }

    /// <summary>次の終了時刻までの残り</summary>
    public TimeSpan GetLeftByEndTime(TimeSpan now)
    {
      return Left(now, endTime.GetValue());
    }

    private static TimeSpan Left(TimeSpan now, TimeSpan target)
    {
      var left = target - now;
      // Whole days are added until the result is positive, so a target equal to now gives a full
      // day rather than zero.
      while (left <= TimeSpan.Zero)
      {
        left += OneDay;
      }
      return left;
    }
  }
}

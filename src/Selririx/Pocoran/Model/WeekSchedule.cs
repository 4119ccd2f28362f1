/*
 * Weekly timetable of start times per day of week, used to find the slot running now or the next
 * one to start. FindDateTimeByNext treats each start as opening a window of sectionTotalTime and
 * checks today's times in ascending order. It looks at the previous or next day when a window
 * crosses midnight or today's times are over. Day lookups go through FindAvailableSchedule, which
 * steps past weekdays that have no times, bounded by a counter.
 */
namespace Selririx.Pocoran.Model
{
  using System;
  using System.Linq;
  using UnityEngine;

  [Serializable]
  public class WeekSchedule
  {
    [Serializable]
    private class TimesPerDayOfWeek
    {
      [SerializeField]
      private DayOfWeek week;

      [SerializeField]
      private SerializableTimeSpan[] times;
      [SerializeField]
      private bool isSorted = true;


      public DayOfWeek Week
      {
        get
        {
          return week;
        }
      }

      public SerializableTimeSpan[] SortedTimes
      {
        get
        {
          // Sorts only when isSorted is false; with the default of true the serialized order is
          // returned unchanged, so that data must already be ascending.
          if (!isSorted)
          {
            times = this.times
              .OrderBy(x => x.GetValue())
              .ToArray();
          }

          return times;
        }
      }
    }

    [SerializeField]
    private TimesPerDayOfWeek[] times;

    /// <summary>
    /// 引数のdateTimeから見て、次（今）のdateTimeを返すメソッド
    /// </summary>
    /// <param name="now"></param>
    /// <param name="sectionTotalTime"></param>
    /// <returns></returns>
    public DateTime? FindDateTimeByNext(DateTime now, TimeSpan sectionTotalTime)
    {
      var recursionCount = 0;
      // Afterwards, recursionCount holds how many days forward the first day with times was found.
      var todaySchedule = FindAvailableSchedule(now, true, ref recursionCount);

      if (todaySchedule == null)
      {
        return null;
      }

      var todayTimes = todaySchedule.SortedTimes;

      var nowTimeOfDay = now.TimeOfDay;

      // Today has no times, so the first time of the day found recursionCount days ahead is used;
      // for example, no Saturday entry and Sunday at 10:00 gives Sunday 10:00.
      if (recursionCount > 0)
      {
        var nextSchedule = todayTimes[0].GetValue();
        var date = now.AddDays(recursionCount);
        return new DateTime(date.Year, date.Month, date.Day, nextSchedule.Hours, nextSchedule.Minutes, nextSchedule.Seconds);
      }

      var firstSchedule = todayTimes[0].GetValue();

      // Today's first window has started; it is returned while still open, otherwise the search
      // moves on to the later times.
      if (firstSchedule < nowTimeOfDay)
      {
        if (firstSchedule + sectionTotalTime > nowTimeOfDay)
        {
          return new DateTime(now.Year, now.Month, now.Day, firstSchedule.Hours, firstSchedule.Minutes, firstSchedule.Seconds);
        }
      }
      else
      {
        // Before today's first start, yesterday's last window may still run past midnight. With
        // yesterday's last at 23:00, a 2-hour section and now 00:30, 23:00 − 24:00 + 2:00 = 1:00
        // exceeds 0:30, so yesterday 23:00 is returned.
        var dayBeforesSchedule = FindDayBeforeSchedule(now);

        if (dayBeforesSchedule == null)
        {
          // Yesterday has no times, so today's first start is returned.
          return now.Date + firstSchedule;
        }

        var dayBeforesTimes = dayBeforesSchedule.SortedTimes;

        var lastTime = dayBeforesTimes[dayBeforesTimes.Length - 1].GetValue();
        var date = now.AddDays(-1);

        if (lastTime - TimeSpan.FromDays(1) + sectionTotalTime > nowTimeOfDay)
        {
          return new DateTime(date.Year, date.Month, date.Day, lastTime.Hours, lastTime.Minutes, lastTime.Seconds);
        }

        return new DateTime(now.Year, now.Month, now.Day, firstSchedule.Hours, firstSchedule.Minutes, firstSchedule.Seconds);
      }

      // firstSchedule + sectionTotalTime <= nowTimeOfDay
      for (int i = 1; i < todayTimes.Length - 1; i++)
      {
        // Covers only the middle entries, since the first was handled above and the last is
        // handled below. It returns the first time still ahead or one whose window is open. With
        // times 10:00, 15:00 and 20:00, a 2-hour section and now 16:00, the 15:00 window runs to
        // 17:00, so 15:00 today is returned.
        var schedule = todayTimes[i].GetValue();

        if (schedule < nowTimeOfDay)
        {
          if (schedule + sectionTotalTime > nowTimeOfDay)
          {
            return new DateTime(now.Year, now.Month, now.Day, schedule.Hours, schedule.Minutes, schedule.Seconds);
          }
        }
        else
        {
          return new DateTime(now.Year, now.Month, now.Day, schedule.Hours, schedule.Minutes, schedule.Seconds);
        }
      }

      var lastSchedule = todayTimes[todayTimes.Length - 1].GetValue();

      // The last window has started: it is returned while open, otherwise the next day's first
      // start is returned.
      if (lastSchedule < nowTimeOfDay)
      {
        if (lastSchedule + sectionTotalTime > nowTimeOfDay)
        {
          return new DateTime(now.Year, now.Month, now.Day, lastSchedule.Hours, lastSchedule.Minutes, lastSchedule.Seconds);
        }

        var nextDaysSchedule = FindNextDaySchedule(now);

        if (nextDaysSchedule == null)
        {
          return now.Date + lastSchedule;
        }

        var nextDaysTimes = nextDaysSchedule.SortedTimes;
        var nextDaysFirst = nextDaysTimes[0].GetValue();

        var nextDate = now.AddDays(1);
        return new DateTime(nextDate.Year, nextDate.Month, nextDate.Day, nextDaysFirst.Hours, nextDaysFirst.Minutes, nextDaysFirst.Seconds);
      }

      // The last start is still ahead; in the example above, now 18:00 gives 20:00.
      return new DateTime(now.Year, now.Month, now.Day, lastSchedule.Hours, lastSchedule.Minutes, lastSchedule.Seconds);
    }

    private TimesPerDayOfWeek FindNextDaySchedule(DateTime now)
    {
      // Starting the counter at 6 limits the search to the one adjacent day: if that day is empty
      // the counter reaches 7 and the result is null.
      var recursionCount = 6;
      return FindAvailableSchedule(now.AddDays(1), true, ref recursionCount);
    }
    private TimesPerDayOfWeek FindDayBeforeSchedule(DateTime now)
    {
      var recursionCount = 6;
      return FindAvailableSchedule(now.AddDays(-1), false, ref recursionCount);
    }
    /// <summary>
    /// Each day without times increments recursionCount and moves one day in the chosen direction,
    /// and the search stops with null at 7. Started from 0 it checks up to seven days, so a week
    /// with no times at all returns null.
    /// </summary>
    private TimesPerDayOfWeek FindAvailableSchedule(DateTime date, bool next, ref int recursionCount)
    {
      var week = date.DayOfWeek;

      var schedule = times.FirstOrDefault(x => x.Week == week);

      if (schedule == null || schedule.SortedTimes.Length == 0)
      {
        recursionCount++;
        return recursionCount < 7 ?
          FindAvailableSchedule(date.AddDays(next ? 1 : -1), next, ref recursionCount) :
          null;
      }

      return schedule;
    }
  }
}

/*
 * Shows targetNode only during weekly time windows, each given by weekday, start hour and minute,
 * and length in minutes. Each update picks the window with the earliest next start and sets
 * visibility by whether now falls inside it. It then sets a timer to run again when that window
 * ends or starts, so the updates chain one after another.
 */
using System;
using UniRx;
using UnityEngine;
using Selririx.Pocoran.Manager;

public class SimpleScheduleController : MonoBehaviour
{
    [Serializable]
    public class Schedule
    {
        public DayOfWeek wday;
        public int hour;
        public int minute;
        public long durationMin;
    }

    public GameObject targetNode;
    public Schedule[] schedule;

    private void Awake()
    {
        if (targetNode != null)
        {
            UpdateVisibility();
        }
    }

    private DateTime ToNextDateTime(DateTime now, Schedule s)
    {
        // Example: at Wednesday 10:00, a Monday 09:00 window gives (1 - 3 + 7) % 7 = 5 days ahead.
        // A Wednesday 09:00 window of 30 minutes ends at 09:30, before now, so it moves a week on.
        // With 120 minutes it stays today and counts as running.
        DateTime ret = now.AddDays(((int) s.wday - (int) now.DayOfWeek + 7) % 7);
        ret = new DateTime(ret.Year, ret.Month, ret.Day, s.hour, s.minute, 0);
        if (ret.AddMinutes(s.durationMin) < now)
        {
            ret = ret.AddDays(7);
        }
        return ret;
    }

    private void UpdateVisibility()
    {
        DateTime now;
        // Uses the managed clock once it is initialised, otherwise the device's local time.
        if (DateTimeManager.Instance.IsInit())
        {
            now = DateTimeManager.Instance.GetManagedTime();
        }
        else
        {
            now = DateTime.Now;
        }
        Schedule next = GetNextSchedule(now);
        bool isVisible;
        if (next == null)
        {
            isVisible = false;
        }
        else
        {
            DateTime nextDateTime = ToNextDateTime(now, next);
            DateTime refreshTime = nextDateTime.AddMinutes(next.durationMin);
            DateTime limitTime;
            if (nextDateTime <= now && now < refreshTime)
            {
                isVisible = true;
                limitTime = refreshTime;
                Debug.Log("!! ON");
            }
            else
            {
                isVisible = false;
                limitTime = nextDateTime;
                Debug.Log("!! OFF");
            }

            Debug.Log($"__ schedule: now = {now}, nextDateTime = {nextDateTime}, {refreshTime}");

            // The timer is tied to this component, so it is disposed when the component is
            // destroyed.
            Observable.Timer(limitTime - now)
                .Subscribe(_ => UpdateVisibility())
                .AddTo(this);
        }
        
        if (isVisible != targetNode.GetActive())
        {
            Debug.Log("isBecomVisible: " + isVisible);
            targetNode.SetActive(isVisible);
        }
    }

    private Schedule GetNextSchedule(DateTime now)
    {
        if (schedule == null || schedule.Length == 0)
        {
            return null;
        }

        int i;
        Schedule minSchedule = schedule[0];
        DateTime minDateTime = ToNextDateTime(now, minSchedule);
        for (i = 0; i < schedule.Length; i++)
        {
            var item = schedule[i];
            var nextDateTime = ToNextDateTime(now, item);
            // A running window starts at or before now, so it beats any future start. On ties the
            // earlier entry is kept because the comparison is strict.
            if (nextDateTime < minDateTime)
            {
                minDateTime = nextDateTime;
                minSchedule = item;
            }
        }

        return minSchedule;
    }
}

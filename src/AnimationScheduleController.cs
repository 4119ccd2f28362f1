/*
 * Sets the ActiveAnimation bool on the Animator of each object in targetNode from hourly time
 * windows. Each Schedule gives a start minute within the hour and a length in minutes.
 * UpdateVisibility picks the schedule whose next window starts soonest and turns the animation on
 * if now falls inside that window. While schedules exist, it also starts a timer that reruns
 * itself at the window's end or next start.
 */
using Selririx.Framework;
using Selririx.Pocoran.Manager;
using UnityEngine;
using UniRx;
using System;

// 起動時刻に応じてアニメーションのオブジェクトを再生状態を切り替える.
public class AnimationScheduleController : MonoBehaviour
{
    [Serializable]
    public class Schedule
    {
        public int minute;
        public long durationMin;
    }

    public GameObject[] targetNode;
    public Schedule[] schedule;

    void Awake()
    {
        if (targetNode != null && targetNode.Length > 0 )
            UpdateVisibility();
    }

	/// <summary>
	/// Builds this hour's start at s.minute and moves it forward one hour once the window has
	/// ended. Example at 10:20: minute 0 with duration 10 ends at 10:10, so it becomes 11:00;
	/// minute 15 with duration 10 ends at 10:25, so it stays 10:15. A minute outside 0 to 59 makes
	/// the DateTime constructor throw.
	/// </summary>
	private DateTime ToNextDateTime(DateTime now, Schedule s)
	{
		DateTime nextDateTime = new DateTime(now.Year, now.Month, now.Day, now.Hour, s.minute, 0);
		if (nextDateTime.AddMinutes(s.durationMin) < now)
			nextDateTime = nextDateTime.AddHours(1);
		return nextDateTime;
	}

	void UpdateVisibility()
	{
		DateTime now;
		// Managed time is used once DateTimeManager reports it is initialised; until then the
		// local clock is read.
		if (ApplicationMonoBehaviour<DateTimeManager>.Instance.IsInit())
		{
			now = ApplicationMonoBehaviour<DateTimeManager>.Instance.GetManagedTime();
		}
		else
		{
			now = DateTime.Now;
		}

		Schedule nextSchedule = GetNextSchedule(now);
		var activeAnimation = false;
		if (nextSchedule != null)
		{
			var nextDateTime = ToNextDateTime(now, nextSchedule);
			DateTime timerValue;
			var endDateTime = nextDateTime.AddMinutes(nextSchedule.durationMin);
			if (nextDateTime <= now && now < endDateTime)
			{
				// 起動する.
				activeAnimation = true;
				timerValue = endDateTime;
				Debug.Log("!! ON");
			}
			else
			{
				// 停止する.
				activeAnimation = false;
				timerValue = nextDateTime;
				Debug.Log("!! OFF");
			}
			Debug.Log("__ schedule: now = " + now + ", nextDateTime = " + nextDateTime + ", " + endDateTime);

			// AddTo ties the timer to this component, so destroying the object stops the chain of
			// reschedules.
			Observable.Timer(timerValue - now).Subscribe(_ =>
			{
				UpdateVisibility();
			}).AddTo(this);
		}

		for (int i = 0; i < targetNode.Length; i++)
		{
			// Each target is expected to carry an Animator.
			targetNode[i].GetComponent<Animator>().SetBool("ActiveAnimation", activeAnimation);
		}
		Debug.Log("ActiveAnimation: " + activeAnimation);
	}

	/// <summary>
	/// Returns the entry whose ToNextDateTime is earliest, keeping the earlier entry on ties, or
	/// null when there are no schedules. In the 10:20 example, minute 15 wins at 10:15, a window
	/// that is already running.
	/// </summary>
	private Schedule GetNextSchedule(DateTime now)
	{
		if (schedule == null || schedule.Length == 0)
			return null;

		Schedule nextSchedule = schedule[0];
		System.DateTime nextDateTime = ToNextDateTime(now, nextSchedule);
		for (int i = 0; i < schedule.Length; ++i)
		{
			var s = schedule[i];
			var dt = ToNextDateTime(now, s);
			if (dt < nextDateTime)
			{
				nextDateTime = dt;
				nextSchedule = s;
			}
		}
		return nextSchedule;
	}
}

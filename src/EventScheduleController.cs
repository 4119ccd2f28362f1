/*
 * Switches the target objects' animation or particle effects on and off in windows that repeat
 * every hour, each set by a schedule entry's minute of the hour and duration in minutes. Awake
 * runs UpdateVisibility once when targets exist. From then on, each run arms a one-shot timer for
 * the next window boundary, and that timer runs UpdateVisibility again, so the cycle keeps itself
 * going. The timers are tied to this component's lifetime. The time comes from DateTimeManager
 * once it is initialized, and from local system time before that.
 */
using UnityEngine;
using System;
using UniRx;

using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Utils;

public class EventScheduleController : MonoBehaviour {
	[Serializable]
	public class Schedule {
		public int minute;
		public long durationMin;
		public string type; // "Particle" or "Animation"
	}

	public GameObject[] targetNode;
	public Schedule[] schedule;

	void Awake() {
		if ( targetNode != null && targetNode.Length > 0 ) {
			UpdateVisibility();
		}
	}

	/// <summary>
	/// Starts from this hour at the entry's minute and moves one hour ahead only if that window has
	/// already ended. With now 10:50, minute 30 and duration 15, the window ends at 10:45, before
	/// 10:50, so the result is 11:30. With duration 30 the window ends at 11:00, so 10:30 is kept.
	/// </summary>
	DateTime ToNextDateTime( DateTime now, Schedule s ) {
		DateTime t = new DateTime( now.Year, now.Month, now.Day, now.Hour, s.minute, 0 );
		if ( t.AddMinutes( s.durationMin ) < now ) t = t.AddHours(1);
		return t;
	}

	void UpdateVisibility() {
		DateTime now;
		if (Selririx.Framework.ApplicationMonoBehaviour<Selririx.Pocoran.Manager.DateTimeManager>.Instance.IsInit()) {
			now = Selririx.Framework.ApplicationMonoBehaviour<Selririx.Pocoran.Manager.DateTimeManager>.Instance.GetManagedTime();
		}
		else {
			now = System.DateTime.Now;
		}
		Schedule s = GetNextSchedule( now );

		bool isVisible;
		if ( s != null ) {
			DateTime t1 = ToNextDateTime( now, s );
			DateTime t2 = t1.AddMinutes( s.durationMin );
			DateTime nextDateTime;
			if ( t1 <= now && now < t2 ) {
				isVisible = true;
				nextDateTime = t2;
				Debug.Log("!! ON");
			}
			else {
				isVisible = false;
				nextDateTime = t1;
				Debug.Log("!! OFF");
			}
			
			Debug.Log("__ schedule: now = " + now + ", nextDateTime = " + t1 + ", " + t2);
			// Inside the window the timer waits for the window's end; outside it, the timer waits
			// for the window's start.
			Observable.Timer( nextDateTime - now ).Subscribe( _ => {
				UpdateVisibility();
			}).AddTo( this );
		}
		else {
			isVisible = false;
		}

		if ( s != null ) {
			Debug.Log( string.Format("nextSchedule --- minute:{0}, duration:{1}, type:{2}, Visible:{3}",
									 s.minute, s.durationMin, s.type, isVisible ) );
		}

		for ( int i = 0; i < targetNode.Length; ++i ) {
			Animator animator = targetNode [ i ].GetComponent<Animator>();
			if ( animator != null ) {
				// s is never null here, because isVisible is true only when an entry was found.
				if ( isVisible && s.type == "Animation" ) {
					animator.SetBool("ActiveAnimation", true);
				} else {
					animator.SetBool("ActiveAnimation", false);
				}
			}

			ParticleSystem particle = targetNode [ i ].GetComponent<ParticleSystem>();
			if ( particle != null ) {
				if ( isVisible && s.type == "Particle" ) {
					particle.loop = true;
					particle.Play();
				} else {
					particle.loop = false;
					CoroutineCommon.WaitForSeconds( 2.0f, () => {
							particle.Stop();
					} );
				}
			}
		}
	}

	/// <summary>
	/// Picks the entry with the earliest window start. A tie keeps the earlier array entry. A null
	/// or empty array returns null, which hides all targets and arms no further timer.
	/// </summary>
	Schedule GetNextSchedule( DateTime now  ) {
		if ( schedule == null || schedule.Length == 0 ) return null;

		Schedule s = schedule[0];
		DateTime tMin = ToNextDateTime( now, s );

		for ( int i = 0; i < schedule.Length; ++i ) {
			Schedule si = schedule[ i ];
			DateTime ti = ToNextDateTime( now, si );
			if ( ti < tMin ) {
				tMin = ti;
				s = si;
			}
		}

		return s;
	}
}

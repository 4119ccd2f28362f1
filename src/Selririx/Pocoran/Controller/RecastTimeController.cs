/*
 * Tracks a cooldown between a start and an end time. IsRecast is true while the cooldown runs. A
 * shared per-frame stream reports progress from 0 upward and clears IsRecast once progress reaches
 * 1. Initialize must be called before any other member, because it creates both IsRecast and the
 * stream.
 */
using Selririx.Framework;
using System;
using System.Linq;
using UniRx;
using UniRx.Triggers;

namespace Selririx.Pocoran.Controller
{
    public class RecastTimeController : CustomMonoBehaviour
	{
        public ReactiveProperty<bool> IsRecast { get; private set; }
		public IObservable<float> RecastTimeProgressAsObservable { get; private set; }

        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
		
		public void Initialize() 
        {
            IsRecast = new ReactiveProperty<bool>();
            // Publish().RefCount() shares one Update subscription among all subscribers and drops
            // it when none remain. The stream stays silent while IsRecast is false.
            RecastTimeProgressAsObservable = this.UpdateAsObservable().Where(_ => IsRecast.Value).Select(_ => GetRecastTimeProgress()).Publish().RefCount();
		}
		
		public void StartRecastTime(DateTime endTime, DateTime? startTime = null)
		{
            // The start time defaults to the current time.
            StartTime = startTime == null ? DateTime.Now : (DateTime)startTime;
            EndTime = endTime;
			// When start is after end, the times are still stored but IsRecast is not set.
			if (StartTime > EndTime) { return; }

            IsRecast.Value = true;

            // FirstOrDefault completes after the first value of 1 or more, so this subscription
            // clears IsRecast once and then ends.
            RecastTimeProgressAsObservable.Where(progress => progress >= 1f).FirstOrDefault().Subscribe(_ => { IsRecast.Value = false; });
        }

        public bool EndRecastTime()
        {
            // A cooldown ends early only while it is unfinished. If progress is already 1 or more,
            // nothing changes and the method returns false.
            if (GetRecastTimeProgress() < 1f) {
                IsRecast.Value = false;
                return true;
            }
            return false;
        }

        public bool Recovery()
        {
            if ( GetRecastTimeProgress() < 1f )
            {
                // Moving EndTime to now makes progress 1 or more on the next frame. The pending
                // subscription from StartRecastTime then clears IsRecast.
                EndTime = DateTime.Now;
                return true;
            }

            return false;
        }

        public TimeSpan GetTimeLeft()
        {
            return EndTime - DateTime.Now;
        }

        public string GetTimeLeftToString()
        {
            var timeLeft = GetTimeLeft();
            // The string is built from the Hours, Minutes and Seconds components, so days are
            // dropped. For example, 1 h 5 min 3 s gives "1時間5分3秒".
            return string.Format("{0}時間{1}分{2}秒", timeLeft.Hours, timeLeft.Minutes, timeLeft.Seconds);
        }
        
        /// <summary>
        /// リキャスト状態の進行度を取得(0 - 1.00).
        /// </summary>
        /// <returns>The recast time progress.</returns>
        public float GetRecastTimeProgress()
        {
			TimeSpan currentTime = DateTime.Now - StartTime;
			// Progress is elapsed time divided by total span, with no clamping. For start
			// 10:00:00, end 10:00:10 and now 10:00:04, the result is 4 / 10 = 0.4. Past the end
			// time it goes above 1.
			return (float)(currentTime.TotalSeconds / (EndTime - StartTime).TotalSeconds);
        }
	}


}

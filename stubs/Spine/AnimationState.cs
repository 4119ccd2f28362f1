// Stand-in for the Spine runtime (Spine.AnimationState, TrackEntry, AnimationStateData): keeps each track's animation,
// advances it by the time it is given, raises Start, the animation's keyed events as its time passes them, Complete (each
// loop) and End (when replaced or cleared, or when a non-looping animation with nothing queued has reached its end); poses
// nothing.
using System.Collections.Generic;

namespace Spine
{
    public class AnimationStateData
    {
        public SkeletonData skeletonData;
        public float DefaultMix;
        readonly Dictionary<(string, string), float> mix = new Dictionary<(string, string), float>();
        public AnimationStateData(SkeletonData skeletonData) { this.skeletonData = skeletonData; }
        public void SetMix(string fromName, string toName, float duration) => mix[(fromName, toName)] = duration;
        public float GetMix(Animation from, Animation to) => from != null && to != null && mix.TryGetValue((from.Name, to.Name), out var d) ? d : DefaultMix;
    }

    public class TrackEntry
    {
        internal TrackEntry next;
        internal float lastTime = -1;
        public int TrackIndex { get; internal set; }
        public Animation Animation { get; internal set; }
        public Animation animation => Animation;
        public bool Loop { get; set; }
        public float Delay { get; set; }
        /// <summary>Time within the track (seconds); Time is the same value.</summary>
        public float time;
        public float Time { get { return time; } set { time = value; } }
        public float EndTime { get; set; }
        public float TimeScale { get; set; } = 1;
        public float MixDuration { get; set; }

        public event AnimationState.StartEndDelegate Start, End;
        public event AnimationState.EventDelegate Event;
        public event AnimationState.CompleteDelegate Complete;

        internal void OnStart(AnimationState s, int i) => Start?.Invoke(s, i);
        internal void OnEnd(AnimationState s, int i) => End?.Invoke(s, i);
        internal void OnEvent(AnimationState s, int i, Event e) => Event?.Invoke(s, i, e);
        internal void OnComplete(AnimationState s, int i, int c) => Complete?.Invoke(s, i, c);
        public override string ToString() => Animation == null ? "<none>" : Animation.Name;
    }

    public class AnimationState
    {
        public delegate void StartEndDelegate(AnimationState state, int trackIndex);
        public delegate void EventDelegate(AnimationState state, int trackIndex, Event e);
        public delegate void CompleteDelegate(AnimationState state, int trackIndex, int loopCount);

        readonly List<TrackEntry> tracks = new List<TrackEntry>();
        public AnimationStateData Data { get; }
        public float TimeScale { get; set; } = 1;

        public event StartEndDelegate Start, End;
        public event EventDelegate Event;
        public event CompleteDelegate Complete;

        public AnimationState(AnimationStateData data) { Data = data; }

        /// <summary>Advances every track by delta (scaled): raises Complete at each loop end, starts queued entries when due.</summary>
        public void Update(float delta)
        {
            delta *= TimeScale;
            for (int i = 0; i < tracks.Count; i++)
            {
                var current = tracks[i];
                if (current == null) continue;
                float d = delta * current.TimeScale;
                float prev = current.time;
                current.lastTime = prev;
                current.time += d;
                float end = current.EndTime;
                RaiseKeyed(i, current, prev);
                if (end > 0)
                {
                    bool done = current.Loop ? (int)(current.time / end) > (int)(prev / end) : prev < end && current.time >= end;
                    if (done)
                    {
                        int count = (int)(current.time / end);
                        current.OnComplete(this, i, count);
                        Complete?.Invoke(this, i, count);
                    }
                }
                if (i < tracks.Count && tracks[i] == current && current.next != null && current.time >= current.next.Delay)
                {
                    var next = current.next;
                    float over = current.time - next.Delay;
                    next.time = over > 0 ? over : 0;
                    SetCurrent(i, next);
                }
                // as the runtime does: a non-looping animation with nothing after it ends (End) once it has reached its end
                else if (i < tracks.Count && tracks[i] == current && current.next == null && !current.Loop && prev >= end)
                    ClearTrack(i);
            }
        }

        public void Apply(Skeleton skeleton) { }

        public void ClearTracks() { for (int i = 0; i < tracks.Count; i++) ClearTrack(i); tracks.Clear(); }

        public void ClearTrack(int trackIndex)
        {
            if (trackIndex >= tracks.Count) return;
            var current = tracks[trackIndex];
            if (current == null) return;
            tracks[trackIndex] = null;
            current.OnEnd(this, trackIndex);
            End?.Invoke(this, trackIndex);
        }

        void SetCurrent(int index, TrackEntry entry)
        {
            while (tracks.Count <= index) tracks.Add(null);
            var current = tracks[index];
            if (current != null)
            {
                tracks[index] = null;
                current.OnEnd(this, index);
                End?.Invoke(this, index);
                entry.MixDuration = Data.GetMix(current.Animation, entry.Animation);
            }
            tracks[index] = entry;
            entry.OnStart(this, index);
            Start?.Invoke(this, index);
        }

        Animation Find(string name) => (Data?.skeletonData ?? new SkeletonData()).FindAnimation(name);

        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop) => SetAnimation(trackIndex, Find(animationName), loop);

        public TrackEntry SetAnimation(int trackIndex, Animation animation, bool loop)
        {
            var entry = NewEntry(trackIndex, animation, loop);
            SetCurrent(trackIndex, entry);
            return entry;
        }

        public TrackEntry AddAnimation(int trackIndex, string animationName, bool loop, float delay) => AddAnimation(trackIndex, Find(animationName), loop, delay);

        /// <summary>Queues after the last entry of the track; delay &lt;= 0 counts from the end of the last entry's animation.</summary>
        public TrackEntry AddAnimation(int trackIndex, Animation animation, bool loop, float delay)
        {
            var entry = NewEntry(trackIndex, animation, loop);
            var last = trackIndex < tracks.Count ? tracks[trackIndex] : null;
            if (last == null) { entry.Delay = delay; SetCurrent(trackIndex, entry); return entry; }
            while (last.next != null) last = last.next;
            last.next = entry;
            if (delay <= 0) delay += last.EndTime;
            entry.Delay = delay;
            return entry;
        }

        public TrackEntry GetCurrent(int trackIndex) => trackIndex < tracks.Count ? tracks[trackIndex] : null;

        // the events keyed at times that the track passed from prev to its time (each pass of a loop), as the runtime fires them
        void RaiseKeyed(int i, TrackEntry current, float prev)
        {
            if (current.Animation == null) return;
            float end = current.EndTime;
            foreach (var e in current.Animation.Events)
            {
                int passes = current.Loop ? (int)System.Math.Floor((current.time - e.Time) / end) - (int)System.Math.Floor((prev - e.Time) / end) : prev < e.Time && current.time >= e.Time ? 1 : 0;
                for (int n = 0; n < passes; n++) { current.OnEvent(this, i, e); Event?.Invoke(this, i, e); }
            }
        }

        /// <summary>Raises a Spine event on the track (one that the shipped data does not key; tests and hosts may call this).</summary>
        public void StandInRaiseEvent(int trackIndex, Event e)
        {
            GetCurrent(trackIndex)?.OnEvent(this, trackIndex, e);
            Event?.Invoke(this, trackIndex, e);
        }

        static TrackEntry NewEntry(int trackIndex, Animation animation, bool loop) =>
            new TrackEntry { TrackIndex = trackIndex, Animation = animation, Loop = loop, EndTime = System.Math.Max(animation?.Duration ?? 0, 0.0001f) };

        public override string ToString()
        {
            var names = new List<string>();
            foreach (var t in tracks) if (t != null) names.Add(t.ToString());
            return names.Count == 0 ? "<none>" : string.Join(", ", names);
        }
    }
}

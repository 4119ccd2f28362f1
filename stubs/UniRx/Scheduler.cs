// Replacement for UniRx (Scheduler.MainThread and friends): written from the program's calls. The main-thread
// schedulers keep their work in a queue that MainThreadDispatcher runs each frame; their clock is the engine's Time.
using System;
using System.Collections.Generic;
using System.Reactive.Concurrency;

namespace UniRx
{
    public static class Scheduler
    {
        static FrameScheduler mainThread, ignoreTimeScale;

        public static IScheduler MainThread { get { return mainThread ?? (mainThread = new FrameScheduler(false)); } }
        /// <summary>The stand-in runs no threads of its own: work handed to the pool runs on the frame loop.</summary>
        public static IScheduler ThreadPool { get { return MainThread; } }

        internal static void Clear()
        {
            if (mainThread != null) mainThread.Clear();
            if (ignoreTimeScale != null) ignoreTimeScale.Clear();
        }

        internal static void RunFrame()
        {
            if (mainThread != null) mainThread.Run();
            if (ignoreTimeScale != null) ignoreTimeScale.Run();
        }
    }

    /// <summary>An Rx scheduler whose clock is the engine's Time and whose work runs from the frame loop.</summary>
    sealed class FrameScheduler : IScheduler, ISchedulerPeriodic, IStopwatchProvider, IServiceProvider
    {
        sealed class Item : IDisposable
        {
            public double Due;
            public int Frame;          // work set for a time waits at least for the next frame
            public TimeSpan Period;
            public bool Periodic, Cancelled;
            public Action Work;
            public IDisposable Inner;

            public void Dispose()
            {
                Cancelled = true;
                var d = Inner;
                Inner = null;
                if (d != null) d.Dispose();
            }
        }

        readonly bool ignoreTimeScale;
        readonly List<Item> items = new List<Item>();
        readonly object gate = new object();
        DateTimeOffset origin;
        bool hasOrigin;

        public FrameScheduler(bool ignoreTimeScale) { this.ignoreTimeScale = ignoreTimeScale; }

        double Clock { get { return ignoreTimeScale ? UnityEngine.Time.unscaledTime : UnityEngine.Time.time; } }

        /// <summary>
        /// Now follows the engine clock and is tied to the wall clock on the first read, so it
        /// stops when engine time stops. UniRx's main-thread scheduler returns the wall-clock time.
        /// </summary>
        public DateTimeOffset Now
        {
            get
            {
                var clock = Clock;
                if (!hasOrigin) { origin = DateTimeOffset.UtcNow - TimeSpan.FromSeconds(clock); hasOrigin = true; }
                return origin + TimeSpan.FromSeconds(clock);
            }
        }

        Item Add(double due, int frame, Func<Item, Action> work)
        {
            MainThreadDispatcher.Initialize();
            var item = new Item { Due = due, Frame = frame };
            item.Work = work(item);
            lock (gate) items.Add(item);
            return item;
        }

        public IDisposable Schedule<TState>(TState state, Func<IScheduler, TState, IDisposable> action)
        {
            return Add(double.MinValue, -1, it => () => it.Inner = action(this, state));
        }

        public IDisposable Schedule<TState>(TState state, TimeSpan dueTime, Func<IScheduler, TState, IDisposable> action)
        {
            var seconds = Math.Max(0, dueTime.TotalSeconds);
            return Add(Clock + seconds, UnityEngine.Time.frameCount, it => () => it.Inner = action(this, state));
        }

        public IDisposable Schedule<TState>(TState state, DateTimeOffset dueTime, Func<IScheduler, TState, IDisposable> action)
        {
            return Schedule(state, dueTime - Now, action);
        }

        public IDisposable SchedulePeriodic<TState>(TState state, TimeSpan period, Func<TState, TState> action)
        {
            var current = state;
            var item = Add(Clock + Math.Max(0, period.TotalSeconds), UnityEngine.Time.frameCount, it => () => current = action(current));
            item.Periodic = true;
            item.Period = period;
            return item;
        }

        public void Clear()
        {
            lock (gate) items.Clear();
            hasOrigin = false;
        }

        public IStopwatch StartStopwatch() { return new Stopwatch(this); }

        public object GetService(Type serviceType)
        {
            if (serviceType == typeof(ISchedulerPeriodic) || serviceType == typeof(IStopwatchProvider)) return this;
            return null;
        }

        /// <summary>Runs the work that is due; called once a frame by MainThreadDispatcher.</summary>
        public void Run()
        {
            var now = Clock;
            var frame = UnityEngine.Time.frameCount;
            List<Item> due = null;
            lock (gate)
            {
                for (int i = 0; i < items.Count; i++)
                {
                    var it = items[i];
                    if (it.Cancelled) { items.RemoveAt(i--); continue; }
                    if (it.Due <= now && it.Frame < frame)
                    {
                        (due ?? (due = new List<Item>())).Add(it);
                        items.RemoveAt(i--);
                    }
                }
            }
            if (due == null) return;
            foreach (var it in due)
            {
                if (it.Cancelled) continue;
                try { it.Work(); }
                catch (Exception ex) { UnityEngine.Debug.LogException(ex); }
                if (it.Periodic && !it.Cancelled)
                {
                    it.Due = Math.Max(it.Due + it.Period.TotalSeconds, now);
                    it.Frame = frame;
                    lock (gate) items.Add(it);
                }
            }
        }

        sealed class Stopwatch : IStopwatch
        {
            readonly FrameScheduler owner;
            readonly double start;
            public Stopwatch(FrameScheduler owner) { this.owner = owner; start = owner.Clock; }
            public TimeSpan Elapsed { get { return TimeSpan.FromSeconds(Math.Max(0, owner.Clock - start)); } }
        }
    }
}

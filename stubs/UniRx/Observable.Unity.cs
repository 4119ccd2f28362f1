// Replacement for UniRx (Observable on the engine's frames: EveryUpdate, TimerFrame, NextFrame, DelayFrame,
// FromCoroutine, FromMicroCoroutine, FromEvent, ToYieldInstruction, TakeUntilDestroy, ...): written from the program's calls.
using System;
using System.Collections;
using UnityEngine;
using Rx = System.Reactive.Linq.Observable;

namespace UniRx
{
    public static partial class Observable
    {
        /// <summary>Runs the action on the first tick of the kind at or after frameCount + frames.</summary>
        internal static IDisposable AfterFrames(int frames, FrameCountType type, Action action)
        {
            int target = Time.frameCount + Math.Max(0, frames);
            IDisposable d = null;
            d = MainThreadDispatcher.List(type).Add(() =>
            {
                if (Time.frameCount < target) return;
                d.Dispose();
                action();
            });
            return d;
        }

        static IObservable<long> EveryCycle(FrameCountType type)
        {
            return Rx.Create<long>(o =>
            {
                long count = 0;
                int start = Time.frameCount;
                return MainThreadDispatcher.List(type).Add(() => { if (Time.frameCount > start) o.OnNext(count++); });
            });
        }

        public static IObservable<long> EveryUpdate() { return EveryCycle(FrameCountType.Update); }
        public static IObservable<Unit> NextFrame(FrameCountType frameCountType = FrameCountType.Update)
        {
            return Rx.Create<Unit>(o => AfterFrames(1, frameCountType, () => { o.OnNext(Unit.Default); o.OnCompleted(); }));
        }

        public static IObservable<long> TimerFrame(int dueTimeFrameCount, FrameCountType frameCountType = FrameCountType.Update)
        {
            return Rx.Create<long>(o => AfterFrames(dueTimeFrameCount, frameCountType, () => { o.OnNext(0); o.OnCompleted(); }));
        }

        public static IObservable<long> TimerFrame(int dueTimeFrameCount, int periodFrameCount, FrameCountType frameCountType = FrameCountType.Update)
        {
            return Rx.Create<long>(o =>
            {
                long count = 0;
                int next = Time.frameCount + Math.Max(0, dueTimeFrameCount);
                return MainThreadDispatcher.List(frameCountType).Add(() =>
                {
                    if (Time.frameCount < next) return;
                    next = Time.frameCount + Math.Max(1, periodFrameCount);
                    o.OnNext(count++);
                });
            });
        }

        public static IObservable<long> IntervalFrame(int intervalFrameCount, FrameCountType frameCountType = FrameCountType.Update)
        {
            return TimerFrame(intervalFrameCount, intervalFrameCount, frameCountType);
        }

        /// <summary>Passes each value and the end on after the given frames; errors at once.</summary>
        public static IObservable<T> DelayFrame<T>(this IObservable<T> source, int frameCount, FrameCountType frameCountType = FrameCountType.Update)
        {
            return Rx.Create<T>(o =>
            {
                var pending = new CompositeDisposable();
                Action<Action> later = action =>
                {
                    IDisposable d = null;
                    d = AfterFrames(frameCount, frameCountType, () => { pending.Remove(d); action(); });
                    pending.Add(d);
                };
                var sub = source.Subscribe(
                    x => later(() => o.OnNext(x)),
                    ex => { pending.Dispose(); o.OnError(ex); },
                    () => later(o.OnCompleted));
                return new CompositeDisposable(sub, pending);
            });
        }

        public static IObservable<T> DelayFrameSubscription<T>(this IObservable<T> source, int frameCount, FrameCountType frameCountType = FrameCountType.Update)
        {
            return Rx.Create<T>(o =>
            {
                var d = new SerialDisposable();
                d.Disposable = AfterFrames(frameCount, frameCountType, () => d.Disposable = source.Subscribe(o));
                return d;
            });
        }

        /// <summary>Passes the last value once no value has come for the given frames.</summary>
        public static IObservable<T> ThrottleFrame<T>(this IObservable<T> source, int frameCount, FrameCountType frameCountType = FrameCountType.Update)
        {
            return Rx.Create<T>(o =>
            {
                var timer = new SerialDisposable();
                // On completion, a value still waiting out its frames is dropped. UniRx's
                // ThrottleFrame passes that last value on before completing.
                var sub = source.Subscribe(
                    x => timer.Disposable = AfterFrames(frameCount, frameCountType, () => o.OnNext(x)),
                    ex => { timer.Dispose(); o.OnError(ex); },
                    () => { timer.Dispose(); o.OnCompleted(); });
                return new CompositeDisposable(sub, timer);
            });
        }

        /// <summary>Passes a value, then drops the values that come within the given frames after it.</summary>
        public static IObservable<T> ThrottleFirstFrame<T>(this IObservable<T> source, int frameCount, FrameCountType frameCountType = FrameCountType.Update)
        {
            return Rx.Create<T>(o =>
            {
                bool open = true;
                var timer = new SerialDisposable();
                var sub = source.Subscribe(x =>
                {
                    if (!open) return;
                    open = false;
                    o.OnNext(x);
                    timer.Disposable = AfterFrames(frameCount, frameCountType, () => open = true);
                }, o.OnError, o.OnCompleted);
                return new CompositeDisposable(sub, timer);
            });
        }

        public static IObservable<T> ObserveOnMainThread<T>(this IObservable<T> source) { return Rx.ObserveOn(source, Scheduler.MainThread); }


        // ---- coroutines ----
        /// <summary>Runs the routine as an engine coroutine on the dispatcher; ends it when cancelled.</summary>
        internal static IDisposable RunCoroutine(IEnumerator routine, Action<Exception> onError, BooleanDisposable cancel)
        {
            var run = new CoroutineRun { Cancel = cancel };
            run.Coroutine = MainThreadDispatcher.StartCoroutine(run.Step(routine, onError));
            return run;
        }

        sealed class CoroutineRun : IDisposable
        {
            public BooleanDisposable Cancel;
            public Coroutine Coroutine;
            bool stepping, ended;

            public IEnumerator Step(IEnumerator routine, Action<Exception> onError)
            {
                while (!Cancel.IsDisposed)
                {
                    bool more;
                    stepping = true;
                    try { more = routine.MoveNext(); }
                    catch (Exception ex) { more = false; if (!Cancel.IsDisposed) onError(ex); }
                    finally { stepping = false; }
                    if (!more) break;
                    yield return routine.Current;
                }
                ended = true;
            }

            public void Dispose()
            {
                if (Cancel.IsDisposed) return;
                Cancel.Dispose();
                // a routine that cancels itself from inside a step ends at its next step
                if (!stepping && !ended) MainThreadDispatcher.StopRoutine(Coroutine);
            }
        }

        public static IObservable<Unit> FromCoroutine(Func<IEnumerator> coroutine, bool publishEveryYield = false)
        {
            return FromCoroutine<Unit>((o, ct) => WithUnit(coroutine(), o, publishEveryYield));
        }

        static IEnumerator WithUnit(IEnumerator routine, IObserver<Unit> observer, bool publishEveryYield)
        {
            while (routine.MoveNext())
            {
                if (publishEveryYield) observer.OnNext(Unit.Default);
                yield return routine.Current;
            }
            if (!publishEveryYield) observer.OnNext(Unit.Default);
            observer.OnCompleted();
        }

        public static IObservable<T> FromCoroutine<T>(Func<IObserver<T>, IEnumerator> coroutine)
        {
            return FromCoroutine<T>((o, ct) => coroutine(o));
        }

        public static IObservable<T> FromCoroutine<T>(Func<IObserver<T>, CancellationToken, IEnumerator> coroutine)
        {
            return Rx.Create<T>(o =>
            {
                var cancel = new BooleanDisposable();
                var safe = new GuardObserver<T>(o, cancel);
                return RunCoroutine(coroutine(safe, new CancellationToken(cancel)), safe.OnError, cancel);
            });
        }

        public static IObservable<T> FromMicroCoroutine<T>(Func<IObserver<T>, IEnumerator> coroutine, FrameCountType frameCountType = FrameCountType.Update)
        {
            return FromMicroCoroutine<T>((o, ct) => coroutine(o), frameCountType);
        }

        /// <summary>Steps the routine once a tick; yielded values are not waited on (as UniRx's micro coroutines).</summary>
        public static IObservable<T> FromMicroCoroutine<T>(Func<IObserver<T>, CancellationToken, IEnumerator> coroutine, FrameCountType frameCountType = FrameCountType.Update)
        {
            return Rx.Create<T>(o =>
            {
                var cancel = new BooleanDisposable();
                var safe = new GuardObserver<T>(o, cancel);
                var routine = coroutine(safe, new CancellationToken(cancel));
                var tick = MainThreadDispatcher.MicroCoroutine(Guarded(routine, cancel, safe), frameCountType);
                return new CompositeDisposable(cancel, tick);
            });
        }

        static IEnumerator Guarded<T>(IEnumerator routine, BooleanDisposable cancel, IObserver<T> observer)
        {
            while (!cancel.IsDisposed)
            {
                bool more;
                try { more = routine.MoveNext(); }
                catch (Exception ex) { observer.OnError(ex); yield break; }
                if (!more) yield break;
                yield return null;
            }
        }

        /// <summary>Passes calls on to the observer until it ends or the subscription is cancelled.</summary>
        sealed class GuardObserver<T> : IObserver<T>
        {
            readonly IObserver<T> inner;
            readonly BooleanDisposable cancel;
            bool stopped;
            public GuardObserver(IObserver<T> inner, BooleanDisposable cancel) { this.inner = inner; this.cancel = cancel; }
            public void OnNext(T value) { if (!stopped && !cancel.IsDisposed) inner.OnNext(value); }
            public void OnError(Exception error) { if (stopped || cancel.IsDisposed) return; stopped = true; inner.OnError(error); }
            public void OnCompleted() { if (stopped || cancel.IsDisposed) return; stopped = true; inner.OnCompleted(); }
        }

        /// <summary>Runs the routine that each value selects; gives a Unit when it ends.</summary>
        public static IObservable<Unit> SelectMany<T>(this IObservable<T> source, Func<T, IEnumerator> selector)
        {
            return Rx.SelectMany(source, x => FromCoroutine(() => selector(x)));
        }

        public static ObservableYieldInstruction<T> ToYieldInstruction<T>(this IObservable<T> source) { return new ObservableYieldInstruction<T>(source, true, CancellationToken.None); }
        public static ObservableYieldInstruction<T> ToYieldInstruction<T>(this IObservable<T> source, bool throwOnError) { return new ObservableYieldInstruction<T>(source, throwOnError, CancellationToken.None); }

        public static IObservable<TEventArgs> FromEvent<TDelegate, TEventArgs>(Func<Action<TEventArgs>, TDelegate> conversion, Action<TDelegate> addHandler, Action<TDelegate> removeHandler)
        {
            return Rx.Create<TEventArgs>(o =>
            {
                var h = conversion(o.OnNext);
                addHandler(h);
                return Disposable.Create(() => removeHandler(h));
            });
        }

        // ---- lifetime of engine objects ----
        public static IObservable<T> TakeUntilDestroy<T>(this IObservable<T> source, Component target)
        {
            return Rx.TakeUntil(source, Triggers.ObservableTriggerExtensions.OnDestroyAsObservable(target));
        }

        public static IObservable<T> TakeUntilDestroy<T>(this IObservable<T> source, GameObject target)
        {
            return Rx.TakeUntil(source, Triggers.ObservableTriggerExtensions.OnDestroyAsObservable(target));
        }
    }
}

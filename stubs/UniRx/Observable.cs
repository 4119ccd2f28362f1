// Replacement for UniRx (Observable: factories and operators): written from the program's calls; the operators hand
// on to System.Reactive, those on time run on the main-thread scheduler (the engine's frames and Time).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using Rx = System.Reactive.Linq.Observable;

namespace UniRx
{
    public static partial class Observable
    {
        public static IObservable<T> Return<T>(T value) { return Rx.Return(value, ImmediateScheduler.Instance); }
        public static IObservable<T> Empty<T>() { return Rx.Empty<T>(ImmediateScheduler.Instance); }
        public static IObservable<T> Throw<T>(Exception error) { return Rx.Throw<T>(error, ImmediateScheduler.Instance); }
        public static IObservable<T> ToObservable<T>(this IEnumerable<T> source) { return Rx.ToObservable(source, CurrentThreadScheduler.Instance); }

        // ---- time (main-thread scheduler) ----
        public static IObservable<long> Timer(TimeSpan dueTime) { return Rx.Timer(dueTime, Scheduler.MainThread); }
        public static IObservable<long> Timer(TimeSpan dueTime, TimeSpan period) { return Rx.Timer(dueTime, period, Scheduler.MainThread); }
        public static IObservable<long> Interval(TimeSpan period) { return Rx.Interval(period, Scheduler.MainThread); }

        public static IObservable<T> Delay<T>(this IObservable<T> source, TimeSpan dueTime) { return Rx.Delay(source, dueTime, Scheduler.MainThread); }
        public static IObservable<T> Throttle<T>(this IObservable<T> source, TimeSpan dueTime) { return Rx.Throttle(source, dueTime, Scheduler.MainThread); }
        public static IObservable<T> Timeout<T>(this IObservable<T> source, TimeSpan dueTime) { return Rx.Timeout(source, dueTime, Scheduler.MainThread); }

        /// <summary>Passes a value, then drops the values that come within dueTime after it.</summary>
        public static IObservable<T> ThrottleFirst<T>(this IObservable<T> source, TimeSpan dueTime) { return ThrottleFirst(source, dueTime, Scheduler.MainThread); }
        public static IObservable<T> ThrottleFirst<T>(this IObservable<T> source, TimeSpan dueTime, IScheduler scheduler)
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
                    timer.Disposable = scheduler.Schedule(dueTime, () => open = true);
                }, o.OnError, o.OnCompleted);
                return new CompositeDisposable(sub, timer);
            });
        }

        // ---- combining ----
        public static IObservable<T> Merge<T>(params IObservable<T>[] sources) { return Rx.Merge(sources); }
        public static IObservable<T> Merge<T>(this IEnumerable<IObservable<T>> sources) { return Rx.Merge(sources); }
        public static IObservable<T> Merge<T>(this IObservable<T> first, params IObservable<T>[] seconds) { return Rx.Merge(new[] { first }.Concat(seconds)); }
        public static IObservable<T> Concat<T>(this IEnumerable<IObservable<T>> sources) { return Rx.Concat(sources); }
        public static IObservable<T> Concat<T>(this IObservable<T> first, params IObservable<T>[] seconds) { return Rx.Concat(new[] { first }.Concat(seconds)); }
        public static IObservable<TR> Zip<TL, TRight, TR>(this IObservable<TL> left, IObservable<TRight> right, Func<TL, TRight, TR> selector) { return Rx.Zip(left, right, selector); }
        public static IObservable<T> Switch<T>(this IObservable<IObservable<T>> sources) { return Rx.Switch(sources); }
        public static IObservable<T[]> WhenAll<T>(this IEnumerable<IObservable<T>> sources)
        {
            var list = sources.ToArray();
            if (list.Length == 0) return Return(new T[0]);
            return Rx.Select(Rx.Zip(list.Select(s => Rx.LastOrDefaultAsync(s))), x => x.ToArray());
        }
        public static IObservable<Unit> WhenAll(params IObservable<Unit>[] sources) { return WhenAll((IEnumerable<IObservable<Unit>>)sources); }
        public static IObservable<Unit> WhenAll(this IEnumerable<IObservable<Unit>> sources)
        {
            return Rx.Select(WhenAll<Unit>(sources), _ => Unit.Default);
        }

        // ---- projection and filtering ----
        public static IObservable<TR> Select<T, TR>(this IObservable<T> source, Func<T, TR> selector) { return Rx.Select(source, selector); }
        public static IObservable<T> Where<T>(this IObservable<T> source, Func<T, bool> predicate) { return Rx.Where(source, predicate); }
        public static IObservable<TR> SelectMany<T, TR>(this IObservable<T> source, IObservable<TR> other) { return Rx.SelectMany(source, other); }
        public static IObservable<TR> SelectMany<T, TR>(this IObservable<T> source, Func<T, IObservable<TR>> selector) { return Rx.SelectMany(source, selector); }
        public static IObservable<TR> Cast<T, TR>(this IObservable<T> source) { return Rx.Select(source, x => (TR)(object)x); }
        public static IObservable<TR> Cast<T, TR>(this IObservable<T> source, TR witness) { return Cast<T, TR>(source); }
        public static IObservable<Unit> AsUnitObservable<T>(this IObservable<T> source) { return Rx.Select(source, _ => Unit.Default); }
        public static IObservable<T> AsObservable<T>(this IObservable<T> source) { return Rx.AsObservable(source); }
        public static IObservable<T> Distinct<T>(this IObservable<T> source) { return Rx.Distinct(source); }
        public static IObservable<T> DistinctUntilChanged<T>(this IObservable<T> source) { return Rx.DistinctUntilChanged(source); }
        public static IObservable<IList<T>> Buffer<T>(this IObservable<T> source, int count, int skip) { return Rx.Buffer(source, count, skip); }
        public static IObservable<Pair<T>> Pairwise<T>(this IObservable<T> source)
        {
            return Rx.Select(Rx.Where(Rx.Buffer(source, 2, 1), b => b.Count == 2), b => new Pair<T>(b[0], b[1]));
        }
        public static IObservable<TR> Pairwise<T, TR>(this IObservable<T> source, Func<T, T, TR> selector)
        {
            return Rx.Select(Pairwise(source), p => selector(p.Previous, p.Current));
        }

        // ---- taking and skipping ----
        public static IObservable<T> Take<T>(this IObservable<T> source, int count) { return Rx.Take(source, count); }
        public static IObservable<T> TakeLast<T>(this IObservable<T> source, int count) { return Rx.TakeLast(source, count); }
        public static IObservable<T> TakeWhile<T>(this IObservable<T> source, Func<T, bool> predicate) { return Rx.TakeWhile(source, predicate); }
        public static IObservable<T> TakeUntil<T, TOther>(this IObservable<T> source, IObservable<TOther> other) { return Rx.TakeUntil(source, other); }
        public static IObservable<T> Skip<T>(this IObservable<T> source, int count) { return Rx.Skip(source, count); }
        public static IObservable<T> SkipWhile<T>(this IObservable<T> source, Func<T, bool> predicate) { return Rx.SkipWhile(source, predicate); }
        public static IObservable<T> SkipUntil<T, TOther>(this IObservable<T> source, IObservable<TOther> other) { return Rx.SkipUntil(source, other); }
        public static IObservable<T> FirstOrDefault<T>(this IObservable<T> source) { return Rx.FirstOrDefaultAsync(source); }
        public static IObservable<T> FirstOrDefault<T>(this IObservable<T> source, Func<T, bool> predicate) { return Rx.FirstOrDefaultAsync(source, predicate); }
        public static IObservable<T> DefaultIfEmpty<T>(this IObservable<T> source) { return Rx.DefaultIfEmpty(source); }

        /// <summary>Takes the last value of the source, then goes on with the observable that it selects.</summary>
        public static IObservable<TR> ContinueWith<T, TR>(this IObservable<T> source, Func<T, IObservable<TR>> selector) { return Rx.SelectMany(Rx.TakeLast(source, 1), selector); }

        // ---- side effects and errors ----
        public static IObservable<T> Do<T>(this IObservable<T> source, Action<T> onNext) { return Rx.Do(source, onNext); }
        public static IObservable<T> DoOnError<T>(this IObservable<T> source, Action<Exception> onError) { return Rx.Do(source, _ => { }, onError); }
        public static IObservable<T> DoOnCompleted<T>(this IObservable<T> source, Action onCompleted) { return Rx.Do(source, _ => { }, onCompleted); }
        public static IObservable<T> DoOnSubscribe<T>(this IObservable<T> source, Action onSubscribe) { return Rx.Defer(() => { onSubscribe(); return source; }); }
        public static IObservable<T> Finally<T>(this IObservable<T> source, Action finallyAction) { return Rx.Finally(source, finallyAction); }
        public static IObservable<T> Catch<T, TException>(this IObservable<T> source, Func<TException, IObservable<T>> errorHandler) where TException : Exception { return Rx.Catch(source, errorHandler); }
        public static IObservable<T> Retry<T>(this IObservable<T> source, int retryCount) { return Rx.Retry(source, retryCount); }
        public static IObservable<T> Repeat<T>(this IObservable<T> source) { return Rx.Repeat(source); }

        /// <summary>Repeats, but ends when one round ends without a value (no endless loop on a source that ends at once).</summary>
        public static IObservable<T> RepeatSafe<T>(this IObservable<T> source)
        {
            return Rx.Defer(() => Rx.Concat(Rounds(source)));
        }

        static IEnumerable<IObservable<T>> Rounds<T>(IObservable<T> source)
        {
            while (true)
            {
                bool got = false;
                yield return Rx.Do(source, _ => got = true);
                if (!got) yield break;
            }
        }

        // ---- sharing ----
        public static IConnectableObservable<T> Publish<T>(this IObservable<T> source) { return new ConnectableObservable<T>(Rx.Publish(source)); }
        public static IConnectableObservable<T> PublishLast<T>(this IObservable<T> source) { return new ConnectableObservable<T>(Rx.PublishLast(source)); }
        public static IConnectableObservable<T> Multicast<T>(this IObservable<T> source, ISubject<T> subject) { return new ConnectableObservable<T>(Rx.Multicast(source, subject)); }
        public static IObservable<T> RefCount<T>(this IConnectableObservable<T> source) { return Rx.RefCount(source); }

        // ---- scheduling ----
        public static IObservable<T> SubscribeOn<T>(this IObservable<T> source, IScheduler scheduler) { return Rx.SubscribeOn(source, scheduler); }
    }
}

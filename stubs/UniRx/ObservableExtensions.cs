// Replacement for UniRx (ObservableExtensions: Subscribe, SubscribeWithState; Observer.Create): written from the
// program's calls. The class is named apart from System's ObservableExtensions (which decompiled files name). Each
// Subscribe overload carries one unused optional parameter, so that where a file also imports System (whose
// ObservableExtensions from System.Reactive has the same overloads) the call goes to System's without ambiguity,
// and where it imports UniRx alone it comes here.
using System;

namespace UniRx
{
    public static class ObservableSubscribeExtensions
    {
        public struct Overload { }

        static readonly Action<Exception> Rethrow = ex => { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex).Throw(); };
        static readonly Action Nop = () => { };

        public static IDisposable Subscribe<T>(this IObservable<T> source, Overload _ = default(Overload))
        {
            return source.Subscribe(Observer.Create<T>(x => { }, Rethrow, Nop));
        }

        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext, Overload _ = default(Overload))
        {
            return source.Subscribe(Observer.Create(onNext, Rethrow, Nop));
        }

        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext, Action<Exception> onError, Overload _ = default(Overload))
        {
            return source.Subscribe(Observer.Create(onNext, onError, Nop));
        }

        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext, Action<Exception> onError, Action onCompleted, Overload _ = default(Overload))
        {
            return source.Subscribe(Observer.Create(onNext, onError, onCompleted));
        }

        public static IDisposable SubscribeWithState<T, TState>(this IObservable<T> source, TState state, Action<T, TState> onNext)
        {
            return source.Subscribe(Observer.Create<T>(x => onNext(x, state), Rethrow, Nop));
        }

        public static IDisposable SubscribeWithState<T, TState>(this IObservable<T> source, TState state, Action<T, TState> onNext, Action<Exception, TState> onError)
        {
            return source.Subscribe(Observer.Create<T>(x => onNext(x, state), ex => onError(ex, state), Nop));
        }

        public static IDisposable SubscribeWithState2<T, TState1, TState2>(this IObservable<T> source, TState1 state1, TState2 state2, Action<T, TState1, TState2> onNext)
        {
            return source.Subscribe(Observer.Create<T>(x => onNext(x, state1, state2), Rethrow, Nop));
        }

    }

    public static class Observer
    {
        public static IObserver<T> Create<T>(Action<T> onNext) { return new AnonymousObserver<T>(onNext, ex => { throw ex; }, () => { }); }
        public static IObserver<T> Create<T>(Action<T> onNext, Action<Exception> onError, Action onCompleted) { return new AnonymousObserver<T>(onNext, onError, onCompleted); }

        /// <summary>Stops after the first OnError or OnCompleted.</summary>
        sealed class AnonymousObserver<T> : IObserver<T>
        {
            readonly Action<T> onNext;
            readonly Action<Exception> onError;
            readonly Action onCompleted;
            bool stopped;

            public AnonymousObserver(Action<T> onNext, Action<Exception> onError, Action onCompleted)
            {
                this.onNext = onNext ?? (x => { });
                this.onError = onError ?? (ex => { throw ex; });
                this.onCompleted = onCompleted ?? (() => { });
            }

            /// <summary>
            /// The stop flag is a plain bool, unlike UniRx, which sets it with an atomic increment,
            /// so two threads ending the observer at once can both get through here.
            /// </summary>
            public void OnNext(T value) { if (!stopped) onNext(value); }
            public void OnError(Exception error) { if (stopped) return; stopped = true; onError(error); }
            public void OnCompleted() { if (stopped) return; stopped = true; onCompleted(); }
        }
    }
}

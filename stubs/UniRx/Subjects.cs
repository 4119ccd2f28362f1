// Replacement for UniRx (Subject, BehaviorSubject, AsyncSubject, ISubject, IConnectableObservable): written from the program's calls.
using System;
using System.Collections.Generic;

namespace UniRx
{
    public interface ISubject<TSource, TResult> : System.Reactive.Subjects.ISubject<TSource, TResult> { }
    public interface ISubject<T> : ISubject<T, T>, System.Reactive.Subjects.ISubject<T> { }
    public interface IConnectableObservable<T> : System.Reactive.Subjects.IConnectableObservable<T> { }

    sealed class ConnectableObservable<T> : IConnectableObservable<T>
    {
        readonly System.Reactive.Subjects.IConnectableObservable<T> inner;
        public ConnectableObservable(System.Reactive.Subjects.IConnectableObservable<T> inner) { this.inner = inner; }
        public IDisposable Connect() { return inner.Connect(); }
        public IDisposable Subscribe(IObserver<T> observer) { return inner.Subscribe(observer); }
    }

    /// <summary>Shared observer list and stop state of the subjects.</summary>
    public abstract class SubjectBase<T> : ISubject<T>, IDisposable
    {
        /// <summary>
        /// The observer list and the stop flags are used without a lock here. UniRx's subjects
        /// guard them with a lock.
        /// </summary>
        protected readonly List<IObserver<T>> observers = new List<IObserver<T>>();
        protected bool isStopped;
        protected Exception lastError;
        protected bool isDisposed;

        protected IObserver<T>[] Snapshot() { return observers.ToArray(); }

        public virtual void OnNext(T value)
        {
            if (isStopped) return;
            foreach (var o in Snapshot()) o.OnNext(value);
        }

        public virtual void OnError(Exception error)
        {
            if (error == null) throw new ArgumentNullException("error");
            if (isStopped) return;
            isStopped = true;
            lastError = error;
            var all = Snapshot();
            observers.Clear();
            foreach (var o in all) o.OnError(error);
        }

        public virtual void OnCompleted()
        {
            if (isStopped) return;
            isStopped = true;
            var all = Snapshot();
            observers.Clear();
            foreach (var o in all) o.OnCompleted();
        }

        public virtual IDisposable Subscribe(IObserver<T> observer)
        {
            if (observer == null) throw new ArgumentNullException("observer");
            if (isDisposed) throw new ObjectDisposedException(GetType().Name);
            if (isStopped)
            {
                OnSubscribeStopped(observer);
                return Disposable.Empty;
            }
            OnSubscribeLive(observer);
            observers.Add(observer);
            return Disposable.Create(() => observers.Remove(observer));
        }

        protected virtual void OnSubscribeLive(IObserver<T> observer) { }

        protected virtual void OnSubscribeStopped(IObserver<T> observer)
        {
            if (lastError != null) observer.OnError(lastError); else observer.OnCompleted();
        }

        /// <summary>
        /// After Dispose, OnNext, OnError and OnCompleted do nothing here. UniRx's subjects throw
        /// ObjectDisposedException from them.
        /// </summary>
        public virtual void Dispose()
        {
            isDisposed = true;
            observers.Clear();
        }
    }

    public class Subject<T> : SubjectBase<T> { }

    public sealed class BehaviorSubject<T> : SubjectBase<T>
    {
        T value;
        public BehaviorSubject(T defaultValue) { value = defaultValue; }

        public override void OnNext(T value)
        {
            if (isStopped) return;
            this.value = value;
            base.OnNext(value);
        }

        protected override void OnSubscribeLive(IObserver<T> observer) { observer.OnNext(value); }
    }

    public sealed class AsyncSubject<T> : SubjectBase<T>
    {
        T lastValue;
        bool hasValue;
        public bool IsCompleted { get { return isStopped; } }

        public override void OnNext(T value)
        {
            if (isStopped) return;
            hasValue = true;
            lastValue = value;
        }

        public override void OnCompleted()
        {
            if (isStopped) return;
            isStopped = true;
            var all = Snapshot();
            observers.Clear();
            foreach (var o in all)
            {
                if (hasValue) o.OnNext(lastValue);
                o.OnCompleted();
            }
        }

        protected override void OnSubscribeStopped(IObserver<T> observer)
        {
            if (lastError != null) { observer.OnError(lastError); return; }
            if (hasValue) observer.OnNext(lastValue);
            observer.OnCompleted();
        }
    }
}

// Replacement for UniRx (ReactiveProperty, ReadOnlyReactiveProperty, the typed properties and their extensions):
// written from the program's calls. A subscriber gets the current value first; setting an equal value notifies no one.
using System;
using System.Collections.Generic;

namespace UniRx
{
    public interface IReadOnlyReactiveProperty<T> : IObservable<T>
    {
        T Value { get; }
        bool HasValue { get; }
    }

    public interface IReactiveProperty<T> : IReadOnlyReactiveProperty<T>
    {
        new T Value { get; set; }
    }

    [Serializable]
    public class ReactiveProperty<T> : IReactiveProperty<T>, IDisposable
    {
        [UnityEngine.SerializeField] T value;
        bool hasValue;
        [NonSerialized] Subject<T> publisher;
        [NonSerialized] IDisposable sourceConnection;
        [NonSerialized] bool isDisposed;

        public ReactiveProperty() : this(default(T)) { }

        public ReactiveProperty(T initialValue)
        {
            value = initialValue;
            hasValue = true;
        }

        public ReactiveProperty(IObservable<T> source, T initialValue)
        {
            value = initialValue;
            hasValue = true;
            sourceConnection = source.Subscribe(new SourceObserver(this));
        }

        protected virtual IEqualityComparer<T> EqualityComparer { get { return EqualityComparer<T>.Default; } }

        public bool HasValue { get { return hasValue; } }

        public T Value
        {
            get { return value; }
            set
            {
                if (hasValue && EqualityComparer.Equals(this.value, value)) return;
                SetValueAndForceNotify(value);
            }
        }

        public void SetValueAndForceNotify(T value)
        {
            this.value = value;
            hasValue = true;
            if (isDisposed) return;
            if (publisher != null) publisher.OnNext(value);
        }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            if (isDisposed)
            {
                observer.OnCompleted();
                return Disposable.Empty;
            }
            if (hasValue) observer.OnNext(value);
            if (isDisposed) return Disposable.Empty;
            if (publisher == null) publisher = new Subject<T>();
            return publisher.Subscribe(observer);
        }

        public void Dispose()
        {
            if (isDisposed) return;
            isDisposed = true;
            if (sourceConnection != null) sourceConnection.Dispose();
            var p = publisher;
            publisher = null;
            if (p != null) { p.OnCompleted(); p.Dispose(); }
        }

        public override string ToString() { return value == null ? "(null)" : value.ToString(); }

        sealed class SourceObserver : IObserver<T>
        {
            readonly ReactiveProperty<T> parent;
            public SourceObserver(ReactiveProperty<T> parent) { this.parent = parent; }
            public void OnNext(T value) { parent.Value = value; }
            public void OnError(Exception error) { if (parent.publisher != null) parent.publisher.OnError(error); }
            public void OnCompleted() { }
        }
    }

    [Serializable] public class IntReactiveProperty : ReactiveProperty<int> { public IntReactiveProperty() { } public IntReactiveProperty(int initialValue) : base(initialValue) { } }
    /// <summary>
    /// This stub gives LongReactiveProperty and StringReactiveProperty only the parameterless
    /// constructor, unlike UniRx, which also has one that takes an initial value.
    /// </summary>
    [Serializable] public class LongReactiveProperty : ReactiveProperty<long> { public LongReactiveProperty() { } }
    [Serializable] public class StringReactiveProperty : ReactiveProperty<string> { public StringReactiveProperty() { } }

    public static class ReactivePropertyExtensions
    {
        public static ReactiveProperty<T> ToReactiveProperty<T>(this IObservable<T> source, T initialValue) { return new ReactiveProperty<T>(source, initialValue); }

        /// <summary>The property's changes only, not the value it holds at subscription.</summary>
        public static IObservable<T> SkipLatestValueOnSubscribe<T>(this IReadOnlyReactiveProperty<T> source)
        {
            return source.HasValue ? Observable.Skip(source, 1) : source;
        }
    }
}

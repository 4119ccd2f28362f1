// Replacement for UniRx (ReactiveCollection, IReadOnlyReactiveCollection and their events): written from the program's calls.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace UniRx
{
    public struct CollectionAddEvent<T>
    {
        public int Index { get; private set; }
        public T Value { get; private set; }
        public CollectionAddEvent(int index, T value) : this() { Index = index; Value = value; }
        public override string ToString() { return "Index:" + Index + " Value:" + Value; }
    }

    public struct CollectionRemoveEvent<T>
    {
        public int Index { get; private set; }
        public T Value { get; private set; }
        public CollectionRemoveEvent(int index, T value) : this() { Index = index; Value = value; }
        public override string ToString() { return "Index:" + Index + " Value:" + Value; }
    }

    public interface IReadOnlyReactiveCollection<T> : IEnumerable<T>
    {
        int Count { get; }
        T this[int index] { get; }
        IObservable<CollectionAddEvent<T>> ObserveAdd();
        IObservable<int> ObserveCountChanged(bool notifyCurrentCount = false);
        IObservable<CollectionRemoveEvent<T>> ObserveRemove();
    }

    public interface IReactiveCollection<T> : IList<T>, IReadOnlyReactiveCollection<T>
    {
        new int Count { get; }
        new T this[int index] { get; set; }
    }

    [Serializable]
    public class ReactiveCollection<T> : Collection<T>, IReactiveCollection<T>, IDisposable
    {
        [NonSerialized] Subject<int> countChanged;
        [NonSerialized] Subject<CollectionAddEvent<T>> collectionAdd;
        [NonSerialized] Subject<CollectionRemoveEvent<T>> collectionRemove;

        public ReactiveCollection() { }

        /// <summary>
        /// Clearing here reports only the new count. UniRx's collection also raises a reset event.
        /// Nothing here overrides SetItem, so writing through the indexer raises no event, where
        /// UniRx reports it as a replace.
        /// </summary>
        protected override void ClearItems()
        {
            var before = Count;
            base.ClearItems();
            if (before > 0 && countChanged != null) countChanged.OnNext(Count);
        }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            if (collectionAdd != null) collectionAdd.OnNext(new CollectionAddEvent<T>(index, item));
            if (countChanged != null) countChanged.OnNext(Count);
        }

        protected override void RemoveItem(int index)
        {
            var item = this[index];
            base.RemoveItem(index);
            if (collectionRemove != null) collectionRemove.OnNext(new CollectionRemoveEvent<T>(index, item));
            if (countChanged != null) countChanged.OnNext(Count);
        }

        public IObservable<int> ObserveCountChanged(bool notifyCurrentCount = false)
        {
            var s = countChanged ?? (countChanged = new Subject<int>());
            return notifyCurrentCount ? System.Reactive.Linq.Observable.Defer(() => System.Reactive.Linq.Observable.StartWith(s, Count)) : s;
        }

        public IObservable<CollectionAddEvent<T>> ObserveAdd() { return collectionAdd ?? (collectionAdd = new Subject<CollectionAddEvent<T>>()); }
        public IObservable<CollectionRemoveEvent<T>> ObserveRemove() { return collectionRemove ?? (collectionRemove = new Subject<CollectionRemoveEvent<T>>()); }

        public void Dispose()
        {
            if (countChanged != null) countChanged.OnCompleted();
            if (collectionAdd != null) collectionAdd.OnCompleted();
            if (collectionRemove != null) collectionRemove.OnCompleted();
        }
    }
}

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

    public struct CollectionMoveEvent<T>
    {
        public int OldIndex { get; private set; }
        public int NewIndex { get; private set; }
        public T Value { get; private set; }
        public CollectionMoveEvent(int oldIndex, int newIndex, T value) : this() { OldIndex = oldIndex; NewIndex = newIndex; Value = value; }
    }

    public struct CollectionReplaceEvent<T>
    {
        public int Index { get; private set; }
        public T OldValue { get; private set; }
        public T NewValue { get; private set; }
        public CollectionReplaceEvent(int index, T oldValue, T newValue) : this() { Index = index; OldValue = oldValue; NewValue = newValue; }
    }

    public interface IReadOnlyReactiveCollection<T> : IEnumerable<T>
    {
        int Count { get; }
        T this[int index] { get; }
        IObservable<CollectionAddEvent<T>> ObserveAdd();
        IObservable<int> ObserveCountChanged(bool notifyCurrentCount = false);
        IObservable<CollectionMoveEvent<T>> ObserveMove();
        IObservable<CollectionRemoveEvent<T>> ObserveRemove();
        IObservable<CollectionReplaceEvent<T>> ObserveReplace();
        IObservable<Unit> ObserveReset();
    }

    public interface IReactiveCollection<T> : IList<T>, IReadOnlyReactiveCollection<T>
    {
        new int Count { get; }
        new T this[int index] { get; set; }
        void Move(int oldIndex, int newIndex);
    }

    [Serializable]
    public class ReactiveCollection<T> : Collection<T>, IReactiveCollection<T>, IDisposable
    {
        [NonSerialized] Subject<int> countChanged;
        [NonSerialized] Subject<Unit> collectionReset;
        [NonSerialized] Subject<CollectionAddEvent<T>> collectionAdd;
        [NonSerialized] Subject<CollectionMoveEvent<T>> collectionMove;
        [NonSerialized] Subject<CollectionRemoveEvent<T>> collectionRemove;
        [NonSerialized] Subject<CollectionReplaceEvent<T>> collectionReplace;

        public ReactiveCollection() { }
        public ReactiveCollection(IEnumerable<T> collection) { foreach (var item in collection) Add(item); }
        public ReactiveCollection(List<T> list) : base(list != null ? new List<T>(list) : null) { }

        protected override void ClearItems()
        {
            var before = Count;
            base.ClearItems();
            if (collectionReset != null) collectionReset.OnNext(Unit.Default);
            if (before > 0 && countChanged != null) countChanged.OnNext(Count);
        }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            if (collectionAdd != null) collectionAdd.OnNext(new CollectionAddEvent<T>(index, item));
            if (countChanged != null) countChanged.OnNext(Count);
        }

        public void Move(int oldIndex, int newIndex) { MoveItem(oldIndex, newIndex); }

        protected virtual void MoveItem(int oldIndex, int newIndex)
        {
            var item = this[oldIndex];
            base.RemoveItem(oldIndex);
            base.InsertItem(newIndex, item);
            if (collectionMove != null) collectionMove.OnNext(new CollectionMoveEvent<T>(oldIndex, newIndex, item));
        }

        protected override void RemoveItem(int index)
        {
            var item = this[index];
            base.RemoveItem(index);
            if (collectionRemove != null) collectionRemove.OnNext(new CollectionRemoveEvent<T>(index, item));
            if (countChanged != null) countChanged.OnNext(Count);
        }

        protected override void SetItem(int index, T item)
        {
            var old = this[index];
            base.SetItem(index, item);
            if (collectionReplace != null) collectionReplace.OnNext(new CollectionReplaceEvent<T>(index, old, item));
        }

        public IObservable<int> ObserveCountChanged(bool notifyCurrentCount = false)
        {
            var s = countChanged ?? (countChanged = new Subject<int>());
            return notifyCurrentCount ? Observable.Defer(() => Observable.StartWith(s, Count)) : s;
        }

        public IObservable<Unit> ObserveReset() { return collectionReset ?? (collectionReset = new Subject<Unit>()); }
        public IObservable<CollectionAddEvent<T>> ObserveAdd() { return collectionAdd ?? (collectionAdd = new Subject<CollectionAddEvent<T>>()); }
        public IObservable<CollectionMoveEvent<T>> ObserveMove() { return collectionMove ?? (collectionMove = new Subject<CollectionMoveEvent<T>>()); }
        public IObservable<CollectionRemoveEvent<T>> ObserveRemove() { return collectionRemove ?? (collectionRemove = new Subject<CollectionRemoveEvent<T>>()); }
        public IObservable<CollectionReplaceEvent<T>> ObserveReplace() { return collectionReplace ?? (collectionReplace = new Subject<CollectionReplaceEvent<T>>()); }

        public void Dispose()
        {
            if (countChanged != null) countChanged.OnCompleted();
            if (collectionReset != null) collectionReset.OnCompleted();
            if (collectionAdd != null) collectionAdd.OnCompleted();
            if (collectionMove != null) collectionMove.OnCompleted();
            if (collectionRemove != null) collectionRemove.OnCompleted();
            if (collectionReplace != null) collectionReplace.OnCompleted();
        }
    }

    public static class ReactiveCollectionExtensions
    {
        public static ReactiveCollection<T> ToReactiveCollection<T>(this IEnumerable<T> source) { return new ReactiveCollection<T>(source); }
    }
}

// Replacement for UniRx (ReactiveDictionary, IReadOnlyReactiveDictionary and their events): written from the program's calls.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UniRx
{
    public struct DictionaryAddEvent<TKey, TValue>
    {
        public TKey Key { get; private set; }
        public TValue Value { get; private set; }
        public DictionaryAddEvent(TKey key, TValue value) : this() { Key = key; Value = value; }
        public override string ToString() { return "Key:" + Key + " Value:" + Value; }
    }

    public struct DictionaryRemoveEvent<TKey, TValue>
    {
        public TKey Key { get; private set; }
        public TValue Value { get; private set; }
        public DictionaryRemoveEvent(TKey key, TValue value) : this() { Key = key; Value = value; }
        public override string ToString() { return "Key:" + Key + " Value:" + Value; }
    }

    public interface IReadOnlyReactiveDictionary<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>>
    {
        int Count { get; }
        TValue this[TKey index] { get; }
        bool ContainsKey(TKey key);
        bool TryGetValue(TKey key, out TValue value);
        IObservable<DictionaryAddEvent<TKey, TValue>> ObserveAdd();
        IObservable<int> ObserveCountChanged(bool notifyCurrentCount = false);
        IObservable<DictionaryRemoveEvent<TKey, TValue>> ObserveRemove();
    }

    public interface IReactiveDictionary<TKey, TValue> : IReadOnlyReactiveDictionary<TKey, TValue>, IDictionary<TKey, TValue>
    {
    }

    [Serializable]
    public class ReactiveDictionary<TKey, TValue> : IReactiveDictionary<TKey, TValue>, IDisposable
    {
        readonly Dictionary<TKey, TValue> inner;
        [NonSerialized] Subject<int> countChanged;
        [NonSerialized] Subject<DictionaryAddEvent<TKey, TValue>> dictionaryAdd;
        [NonSerialized] Subject<DictionaryRemoveEvent<TKey, TValue>> dictionaryRemove;

        public ReactiveDictionary() { inner = new Dictionary<TKey, TValue>(); }

        public TValue this[TKey key]
        {
            get { return inner[key]; }
            set
            {
                if (inner.ContainsKey(key))
                {
                    // Overwriting a key that is already present raises no event here. UniRx's
                    // dictionary reports it through a replace event that carries the old and new
                    // value.
                    inner[key] = value;
                }
                else
                {
                    inner[key] = value;
                    if (dictionaryAdd != null) dictionaryAdd.OnNext(new DictionaryAddEvent<TKey, TValue>(key, value));
                    if (countChanged != null) countChanged.OnNext(Count);
                }
            }
        }

        public int Count { get { return inner.Count; } }
        ICollection<TKey> IDictionary<TKey, TValue>.Keys { get { return inner.Keys; } }
        ICollection<TValue> IDictionary<TKey, TValue>.Values { get { return inner.Values; } }
        bool ICollection<KeyValuePair<TKey, TValue>>.IsReadOnly { get { return false; } }

        public void Add(TKey key, TValue value)
        {
            inner.Add(key, value);
            if (dictionaryAdd != null) dictionaryAdd.OnNext(new DictionaryAddEvent<TKey, TValue>(key, value));
            if (countChanged != null) countChanged.OnNext(Count);
        }

        /// <summary>
        /// Clearing here reports only the new count, and only when the dictionary held entries.
        /// UniRx's dictionary also raises a reset event.
        /// </summary>
        public void Clear()
        {
            var before = Count;
            inner.Clear();
            if (before > 0 && countChanged != null) countChanged.OnNext(Count);
        }

        public bool Remove(TKey key)
        {
            TValue old;
            if (!inner.TryGetValue(key, out old)) return false;
            inner.Remove(key);
            if (dictionaryRemove != null) dictionaryRemove.OnNext(new DictionaryRemoveEvent<TKey, TValue>(key, old));
            if (countChanged != null) countChanged.OnNext(Count);
            return true;
        }

        public bool ContainsKey(TKey key) { return inner.ContainsKey(key); }
        public bool TryGetValue(TKey key, out TValue value) { return inner.TryGetValue(key, out value); }
        IEnumerator<KeyValuePair<TKey, TValue>> IEnumerable<KeyValuePair<TKey, TValue>>.GetEnumerator() { return inner.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return inner.GetEnumerator(); }

        void ICollection<KeyValuePair<TKey, TValue>>.Add(KeyValuePair<TKey, TValue> item) { Add(item.Key, item.Value); }
        bool ICollection<KeyValuePair<TKey, TValue>>.Contains(KeyValuePair<TKey, TValue> item) { return ((ICollection<KeyValuePair<TKey, TValue>>)inner).Contains(item); }
        void ICollection<KeyValuePair<TKey, TValue>>.CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex) { ((ICollection<KeyValuePair<TKey, TValue>>)inner).CopyTo(array, arrayIndex); }
        bool ICollection<KeyValuePair<TKey, TValue>>.Remove(KeyValuePair<TKey, TValue> item)
        {
            TValue v;
            if (inner.TryGetValue(item.Key, out v) && EqualityComparer<TValue>.Default.Equals(v, item.Value)) return Remove(item.Key);
            return false;
        }

        public IObservable<int> ObserveCountChanged(bool notifyCurrentCount = false)
        {
            var s = countChanged ?? (countChanged = new Subject<int>());
            return notifyCurrentCount ? System.Reactive.Linq.Observable.Defer(() => System.Reactive.Linq.Observable.StartWith(s, Count)) : s;
        }

        public IObservable<DictionaryAddEvent<TKey, TValue>> ObserveAdd() { return dictionaryAdd ?? (dictionaryAdd = new Subject<DictionaryAddEvent<TKey, TValue>>()); }
        public IObservable<DictionaryRemoveEvent<TKey, TValue>> ObserveRemove() { return dictionaryRemove ?? (dictionaryRemove = new Subject<DictionaryRemoveEvent<TKey, TValue>>()); }

        public void Dispose()
        {
            if (countChanged != null) countChanged.OnCompleted();
            if (dictionaryAdd != null) dictionaryAdd.OnCompleted();
            if (dictionaryRemove != null) dictionaryRemove.OnCompleted();
        }
    }
}

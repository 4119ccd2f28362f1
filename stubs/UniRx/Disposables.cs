// Replacement for UniRx (Disposable, CompositeDisposable, SerialDisposable, ...): written from the program's calls.
using System;
using System.Collections.Generic;

namespace UniRx
{
    public interface ICancelable : IDisposable
    {
        bool IsDisposed { get; }
    }

    public static class Disposable
    {
        public static readonly IDisposable Empty = new EmptyDisposable();
        public static IDisposable Create(Action disposeAction) { return new AnonymousDisposable(disposeAction); }

        sealed class EmptyDisposable : IDisposable { public void Dispose() { } }

        sealed class AnonymousDisposable : ICancelable
        {
            Action action;
            public bool IsDisposed { get { return action == null; } }
            public AnonymousDisposable(Action action) { this.action = action; }
            public void Dispose()
            {
                var a = action;
                action = null;
                if (a != null) a();
            }
        }
    }

    public sealed class BooleanDisposable : ICancelable
    {
        public bool IsDisposed { get; private set; }
        public void Dispose() { IsDisposed = true; }
    }

    public sealed class CompositeDisposable : ICollection<IDisposable>, ICancelable
    {
        readonly List<IDisposable> items = new List<IDisposable>();
        public bool IsDisposed { get; private set; }
        public CompositeDisposable() { }
        public CompositeDisposable(params IDisposable[] disposables) { items.AddRange(disposables); }
        public int Count { get { return items.Count; } }
        public bool IsReadOnly { get { return false; } }

        public void Add(IDisposable item)
        {
            if (item == null) throw new ArgumentNullException("item");
            if (IsDisposed) { item.Dispose(); return; }
            items.Add(item);
        }

        public bool Remove(IDisposable item)
        {
            if (!items.Remove(item)) return false;
            item.Dispose();
            return true;
        }

        public void Clear()
        {
            var copy = items.ToArray();
            items.Clear();
            foreach (var d in copy) d.Dispose();
        }

        public void Dispose()
        {
            if (IsDisposed) return;
            IsDisposed = true;
            Clear();
        }

        public bool Contains(IDisposable item) { return items.Contains(item); }
        public void CopyTo(IDisposable[] array, int arrayIndex) { items.CopyTo(array, arrayIndex); }
        public IEnumerator<IDisposable> GetEnumerator() { return items.GetEnumerator(); }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return items.GetEnumerator(); }
    }

    public sealed class SerialDisposable : ICancelable
    {
        IDisposable current;
        public bool IsDisposed { get; private set; }
        public IDisposable Disposable
        {
            get { return current; }
            set
            {
                if (IsDisposed) { if (value != null) value.Dispose(); return; }
                var old = current;
                current = value;
                if (old != null) old.Dispose();
            }
        }
        public void Dispose()
        {
            if (IsDisposed) return;
            IsDisposed = true;
            var old = current;
            current = null;
            if (old != null) old.Dispose();
        }
    }

    public sealed class SingleAssignmentDisposable : ICancelable
    {
        IDisposable current;
        public bool IsDisposed { get; private set; }
        public IDisposable Disposable
        {
            get { return current; }
            set
            {
                if (current != null) throw new InvalidOperationException("Disposable is already set");
                current = value;
                if (IsDisposed && value != null) value.Dispose();
            }
        }
        public void Dispose()
        {
            if (IsDisposed) return;
            IsDisposed = true;
            if (current != null) current.Dispose();
        }
    }
}

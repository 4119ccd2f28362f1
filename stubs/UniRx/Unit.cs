// Replacement for UniRx (Unit, Pair, FrameCountType, CancellationToken): written from the program's calls.
using System;

namespace UniRx
{
    [Serializable]
    public struct Unit : IEquatable<Unit>
    {
        public static readonly Unit Default = new Unit();
        public bool Equals(Unit other) { return true; }
        public override bool Equals(object obj) { return obj is Unit; }
        public override int GetHashCode() { return 0; }
        public override string ToString() { return "()"; }
    }

    public struct Pair<T>
    {
        public T Previous { get; }
        public T Current { get; }
        public Pair(T previous, T current) { Previous = previous; Current = current; }
        public override string ToString() { return "(" + Previous + ", " + Current + ")"; }
    }

    public enum FrameCountType { Update, FixedUpdate, EndOfFrame }

    /// <summary>UniRx's own token, handed to cancellable coroutines.</summary>
    public struct CancellationToken
    {
        readonly ICancelable source;
        public static readonly CancellationToken None = new CancellationToken();
        public CancellationToken(ICancelable source) { this.source = source; }
        public bool IsCancellationRequested { get { return source != null && source.IsDisposed; } }
    }
}

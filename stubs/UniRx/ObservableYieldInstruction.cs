// Replacement for UniRx (ObservableYieldInstruction): written from the program's calls. A routine step that waits
// (one frame a step) until the observable ends, keeping its last value or its error.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UniRx
{
    public class ObservableYieldInstruction<T> : IEnumerator<T>
    {
        readonly IDisposable subscription;
        readonly CancellationToken cancel;
        readonly bool reThrowOnError;
        T current;
        T result;
        bool moveNext = true;
        bool hasResult;
        Exception error;

        public ObservableYieldInstruction(IObservable<T> source, bool reThrowOnError, CancellationToken cancel)
        {
            this.reThrowOnError = reThrowOnError;
            this.cancel = cancel;
            try
            {
                subscription = source.Subscribe(new Watcher(this));
            }
            catch
            {
                moveNext = false;
                throw;
            }
        }

        public bool HasError { get { return error != null; } }
        public bool HasResult { get { return hasResult; } }
        public bool IsCanceled { get { return !hasResult && error == null && cancel.IsCancellationRequested; } }
        public T Result { get { return result; } }
        public Exception Error { get { return error; } }

        public T Current { get { return current; } }
        object IEnumerator.Current { get { return current; } }

        public bool MoveNext()
        {
            if (!moveNext)
            {
                if (reThrowOnError && HasError) throw error;
                return false;
            }
            if (cancel.IsCancellationRequested)
            {
                if (subscription != null) subscription.Dispose();
                return false;
            }
            return true;
        }

        public void Reset() { throw new NotSupportedException(); }

        public void Dispose() { if (subscription != null) subscription.Dispose(); }

        sealed class Watcher : IObserver<T>
        {
            readonly ObservableYieldInstruction<T> parent;
            public Watcher(ObservableYieldInstruction<T> parent) { this.parent = parent; }

            public void OnNext(T value) { parent.current = value; }

            public void OnError(Exception error)
            {
                parent.moveNext = false;
                parent.error = error;
            }

            public void OnCompleted()
            {
                parent.moveNext = false;
                parent.hasResult = true;
                parent.result = parent.current;
            }
        }
    }
}

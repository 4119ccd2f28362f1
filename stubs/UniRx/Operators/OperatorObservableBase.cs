// Replacement for UniRx (UniRx.Operators.OperatorObservableBase, OperatorObserverBase): written from the program's calls.
using System;

namespace UniRx.Operators
{
    public abstract class OperatorObservableBase<T> : IObservable<T>
    {
        readonly bool isRequiredSubscribeOnCurrentThread;

        protected OperatorObservableBase(bool isRequiredSubscribeOnCurrentThread)
        {
            this.isRequiredSubscribeOnCurrentThread = isRequiredSubscribeOnCurrentThread;
        }

        /// <summary>
        /// The flag given to the constructor is ignored here. In UniRx it makes the subscription
        /// run through the current-thread trampoline when that is needed.
        /// </summary>
        public IDisposable Subscribe(IObserver<T> observer)
        {
            var subscription = new SingleAssignmentDisposable();
            subscription.Disposable = SubscribeCore(observer, subscription);
            return subscription;
        }

        protected abstract IDisposable SubscribeCore(IObserver<T> observer, IDisposable cancel);
    }

    public abstract class OperatorObserverBase<TSource, TResult> : IDisposable, IObserver<TSource>
    {
        protected internal volatile IObserver<TResult> observer;
        IDisposable cancel;

        protected OperatorObserverBase(IObserver<TResult> observer, IDisposable cancel)
        {
            this.observer = observer;
            this.cancel = cancel;
        }

        public abstract void OnNext(TSource value);
        public abstract void OnError(Exception error);
        public abstract void OnCompleted();

        public void Dispose()
        {
            var c = cancel;
            cancel = null;
            if (c != null) c.Dispose();
        }
    }
}

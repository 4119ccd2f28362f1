// Replacement for UniRx (AsyncReactiveCommand, IAsyncReactiveCommand): written from the program's calls. Execute runs
// every subscribed async action; CanExecute stays false until all of them have ended.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UniRx
{
    public interface IAsyncReactiveCommand<T>
    {
        IReadOnlyReactiveProperty<bool> CanExecute { get; }
        IDisposable Execute(T parameter);
        IDisposable Subscribe(Func<T, IObservable<Unit>> asyncAction);
    }

    public class AsyncReactiveCommand : AsyncReactiveCommand<Unit>
    {
        public AsyncReactiveCommand() { }
    }

    public class AsyncReactiveCommand<T> : IAsyncReactiveCommand<T>, IDisposable
    {
        readonly List<Func<T, IObservable<Unit>>> actions = new List<Func<T, IObservable<Unit>>>();
        readonly IReactiveProperty<bool> canExecute;
        readonly IDisposable sourceConnection;
        bool sourceAllows = true;

        public AsyncReactiveCommand() { canExecute = new ReactiveProperty<bool>(true); }

        public IReadOnlyReactiveProperty<bool> CanExecute { get { return canExecute; } }
        public bool IsDisposed { get; private set; }

        public IDisposable Execute(T parameter)
        {
            if (!canExecute.Value || IsDisposed) return Disposable.Empty;
            canExecute.Value = false;
            var running = actions.ToArray().Select(a =>
            {
                try { return a(parameter); }
                catch (Exception ex) { return Observable.Throw<Unit>(ex); }
            }).ToArray();
            // An error from an action, whether thrown or emitted, reaches the empty error handler
            // and is dropped. UniRx's command rethrows such errors.
            return Observable.Finally(Observable.WhenAll(running), () => canExecute.Value = sourceAllows)
                .Subscribe(Observer.Create<Unit>(_ => { }, ex => { }, () => { }));
        }

        public IDisposable Subscribe(Func<T, IObservable<Unit>> asyncAction)
        {
            actions.Add(asyncAction);
            return Disposable.Create(() => actions.Remove(asyncAction));
        }

        public void Dispose()
        {
            if (IsDisposed) return;
            IsDisposed = true;
            actions.Clear();
            if (sourceConnection != null) sourceConnection.Dispose();
        }
    }
}

/*
 * Turns callback-style AsyncActionBehaviour work into sequences and observables. ForeachSync runs
 * behaviours one after another, starting each next one only from the previous one's completion
 * callback. PublichLast starts the behaviour at once and keeps its single completion in an
 * AsyncSubject, so subscribers that arrive later still receive it. ToObservable instead starts the
 * behaviour on every subscription by wrapping Invoke in FromAsyncActionBehaviourObservable. That
 * wrapper's per-subscription handle ignores a completion that arrives after disposal.
 */
using System;
using UniRx;
using UnityEngine;
using Selririx.Framework;
using UniRx.Operators;
using System.Collections.Generic;

namespace Selririx.Pocoran.Common {
    /// <summary>
    /// AsyncActionBehaviour extensions.
    /// </summary>
    public static class AsyncActionBehaviourExtensions {
		/// <summary>
		/// The next step runs inside the completion callback, so each call of onCompleted moves the
		/// enumerator on once. A behaviour that never calls it stalls the chain. Behaviours that
		/// complete synchronously nest one call deeper per element. An empty enumerator calls
		/// onCompleted at once.
		/// </summary>
		public static void ForeachSync(this IEnumerator<AsyncActionBehaviour> asyncActions, Action onCompleted) {
			if (!asyncActions.MoveNext()) {
				onCompleted();
				return;
			}
			asyncActions.Current.Invoke(() => ForeachSync(asyncActions, onCompleted));
		}
		/// <summary>
		/// Publichs the last.
		/// </summary>
		public static IObservable<Unit> PublichLast(this AsyncActionBehaviour actionBehaviour) {
			// Invoke runs here rather than on subscribe. The AsyncSubject replays its one value
			// and completion to anyone who subscribes after the behaviour has finished.
			var subject = new AsyncSubject<Unit>();
            actionBehaviour.Invoke(() => {
                subject.OnNext(Unit.Default);
                subject.OnCompleted();
            });
			return subject;
        }

        /// <summary>
        /// Converts to observable.
        /// </summary>
        public static IObservable<Unit> ToObservable(this AsyncActionBehaviour actionBehaviour)
        {
            // Passing the method group means Register calls Invoke afresh for each subscriber, so
            // two subscriptions start the work twice.
            return new FromAsyncActionBehaviourObservable(actionBehaviour.Invoke);
        }
    }

    public class FromAsyncActionBehaviourObservable : OperatorObservableBase<Unit> {
        private readonly Action<Action> callback;

        /// <summary>
        /// Initializes a new instance of the <see cref="Selririx.Pocoran.Common.FromAsyncActionBehaviourObservable"/> class.
        /// </summary>
        /// <param name="callback">Callback.</param>
        public FromAsyncActionBehaviourObservable(Action<Action> callback) : base(false) {
            this.callback = callback;
        }

        /// <summary>
        /// Subscribes the core.
        /// </summary>
        /// <returns>The core.</returns>
        /// <param name="observer">Observer.</param>
        /// <param name="cancel">Cancel.</param>
        protected override IDisposable SubscribeCore(IObserver<Unit> observer, IDisposable cancel) {
            // If Invoke throws, the error goes to the observer as OnError and the subscription
            // returns an empty disposable.
            var observable = new FromAsyncActionBehaviour(this, observer);
            return observable.Register()
                ? observable
                : Disposable.Empty;
        }

        private class FromAsyncActionBehaviour : IDisposable {
            private readonly FromAsyncActionBehaviourObservable parent;
            private readonly IObserver<Unit> observer;
            private Action callback;

            /// <summary>
            /// Initializes a new instance of the <see cref="Selririx.Pocoran.Common.FromAsyncActionBehaviourObservable.FromAsyncActionBehaviour"/> class.
            /// </summary>
            /// <param name="parent">Parent.</param>
            /// <param name="observer">Observer.</param>
            public FromAsyncActionBehaviour(FromAsyncActionBehaviourObservable parent, IObserver<Unit> observer) {
                this.parent = parent;
                this.observer = observer;
                // OnNext is held in a field so that Dispose can clear it. The delegate already
                // handed to Invoke stays valid but reads the cleared field.
                this.callback = OnNext;
            }

            /// <summary>
            /// Raises the next event.
            /// </summary>
            void OnNext() {
                // After Dispose the field is null, so a completion arriving later emits nothing.
                if (callback == null) return;
                observer.OnNext(Unit.Default);
                observer.OnCompleted();
            }

            /// <summary>
            /// Register this instance.
            /// </summary>
            public bool Register() {
                try {
                    parent.callback(callback);
                } catch (Exception ex) {
                    observer.OnError(ex);
                    return false;
                }
                return true;
            }

            /// <summary>
            /// Dispose this instance.
            /// </summary>
            public void Dispose() {
                callback = null;
            }
        }
    }
}

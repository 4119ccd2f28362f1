// Replacement for UniRx (UniRx.Triggers.ObservableTriggerBase, ObservableDestroyTrigger): written from the program's calls.
using System;
using UnityEngine;

namespace UniRx.Triggers
{
    public abstract class ObservableTriggerBase : MonoBehaviour
    {
        bool calledAwake;
        /// <summary>
        /// Nothing here hands out the awake, start or destroy subjects, so they stay null and the
        /// three handlers only set their flags. UniRx's base exposes them as AwakeAsObservable,
        /// StartAsObservable and OnDestroyAsObservable, which replay to subscribers who arrive
        /// late.
        /// </summary>
        Subject<Unit> awake;
        bool calledStart;
        Subject<Unit> start;
        bool calledDestroy;
        Subject<Unit> onDestroy;

        void Awake()
        {
            calledAwake = true;
            if (awake != null) { awake.OnNext(Unit.Default); awake.OnCompleted(); }
        }

        void Start()
        {
            calledStart = true;
            if (start != null) { start.OnNext(Unit.Default); start.OnCompleted(); }
        }

        void OnDestroy()
        {
            calledDestroy = true;
            if (onDestroy != null) { onDestroy.OnNext(Unit.Default); onDestroy.OnCompleted(); }
            RaiseOnCompletedOnDestroy();
        }

        protected abstract void RaiseOnCompletedOnDestroy();
    }

    [DisallowMultipleComponent]
    public class ObservableDestroyTrigger : MonoBehaviour
    {
        bool calledDestroy;
        Subject<Unit> onDestroy;
        CompositeDisposable disposablesOnDestroy;

        public bool IsActivated { get; private set; }
        public bool IsCalledOnDestroy { get { return calledDestroy; } }

        void Awake() { IsActivated = true; }

        void OnDestroy() { ForceRaiseOnDestroy(); }

        /// <summary>Tells the subscribers and disposes what was added, once.</summary>
        public void ForceRaiseOnDestroy()
        {
            if (calledDestroy) return;
            calledDestroy = true;
            if (disposablesOnDestroy != null) disposablesOnDestroy.Dispose();
            if (onDestroy != null) { onDestroy.OnNext(Unit.Default); onDestroy.OnCompleted(); }
        }

        public IObservable<Unit> OnDestroyAsObservable()
        {
            if (this == null || calledDestroy) return Observable.Return(Unit.Default);
            return onDestroy ?? (onDestroy = new Subject<Unit>());
        }

        public void AddDisposableOnDestroy(IDisposable disposable)
        {
            if (calledDestroy) { disposable.Dispose(); return; }
            if (disposablesOnDestroy == null) disposablesOnDestroy = new CompositeDisposable();
            disposablesOnDestroy.Add(disposable);
        }
    }
}

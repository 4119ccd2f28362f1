// Replacement for UniRx (DisposableExtensions.AddTo): written from the program's calls. AddTo an engine object
// disposes when the object is destroyed, through a hidden ObservableDestroyTrigger on it; AddTo a composite adds to it.
using System;
using System.Collections.Generic;
using UniRx.Triggers;
using UnityEngine;

namespace UniRx
{
    public static class DisposableExtensions
    {

        public static T AddTo<T>(this T disposable, GameObject gameObject) where T : IDisposable
        {
            if (disposable == null) throw new ArgumentNullException("disposable");
            if (gameObject == null)
            {
                disposable.Dispose();
                return disposable;
            }
            var trigger = gameObject.GetComponent<ObservableDestroyTrigger>();
            if (trigger == null) trigger = gameObject.AddComponent<ObservableDestroyTrigger>();
            // an object that never became active gets no OnDestroy: watch it from the frame loop
            if (!trigger.IsActivated && !gameObject.activeInHierarchy)
            {
                IDisposable watch = null;
                watch = MainThreadDispatcher.List(FrameCountType.Update).Add(() =>
                {
                    if (gameObject != null && !trigger.IsCalledOnDestroy) return;
                    watch.Dispose();
                    trigger.ForceRaiseOnDestroy();
                });
            }
            trigger.AddDisposableOnDestroy(disposable);
            return disposable;
        }

        public static T AddTo<T>(this T disposable, Component gameObjectComponent) where T : IDisposable
        {
            if (gameObjectComponent == null)
            {
                if (disposable != null) disposable.Dispose();
                return disposable;
            }
            return AddTo(disposable, gameObjectComponent.gameObject);
        }

        public static T AddTo<T>(this T disposable, ICollection<IDisposable> container) where T : IDisposable
        {
            container.Add(disposable);
            return disposable;
        }
    }
}

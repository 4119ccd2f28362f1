// Replacement for UniRx (UnityUIComponentExtensions, UnityEventExtensions, ObserveEveryValueChanged): written from the
// program's calls. The UI observables listen on the UI stand-in's events; value observables give the current value first.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Rx = System.Reactive.Linq.Observable;

namespace UniRx
{
    public static class UnityEventExtensions
    {
        public static IObservable<Unit> AsObservable(this UnityEvent unityEvent)
        {
            return Rx.Create<Unit>(o =>
            {
                UnityAction h = () => o.OnNext(Unit.Default);
                unityEvent.AddListener(h);
                return Disposable.Create(() => unityEvent.RemoveListener(h));
            });
        }

        public static IObservable<T> AsObservable<T>(this UnityEvent<T> unityEvent)
        {
            return Rx.Create<T>(o =>
            {
                UnityAction<T> h = o.OnNext;
                unityEvent.AddListener(h);
                return Disposable.Create(() => unityEvent.RemoveListener(h));
            });
        }
    }

    public static class UnityUIComponentExtensions
    {
        static IObservable<T> CurrentThenChanges<T>(Func<T> current, UnityEvent<T> changes)
        {
            return Rx.Defer(() => Rx.StartWith(changes.AsObservable(), current()));
        }

        public static IObservable<Unit> OnClickAsObservable(this Button button) { return button.onClick.AsObservable(); }

        public static IObservable<float> OnValueChangedAsObservable(this Slider slider) { return CurrentThenChanges(() => slider.value, slider.onValueChanged); }

        public static IObservable<Vector2> OnValueChangedAsObservable(this ScrollRect scrollRect) { return CurrentThenChanges(() => scrollRect.normalizedPosition, scrollRect.onValueChanged); }

        public static IObservable<string> OnValueChangedAsObservable(this InputField inputField) { return CurrentThenChanges(() => inputField.text, inputField.onValueChanged); }

        /// <summary>The older name: changes only.</summary>
        public static IObservable<string> OnValueChangeAsObservable(this InputField inputField) { return inputField.onValueChanged.AsObservable(); }

        public static IObservable<string> OnEndEditAsObservable(this InputField inputField) { return inputField.onEndEdit.AsObservable(); }
    }

    public static class ObserveExtensions
    {
        /// <summary>Gives the value now, then each frame where it changed; ends when the source (an engine object) is destroyed.</summary>
        public static IObservable<TProperty> ObserveEveryValueChanged<TSource, TProperty>(this TSource source, Func<TSource, TProperty> propertySelector, FrameCountType frameCountType = FrameCountType.Update, bool fastDestroyCheck = false)
            where TSource : class
        {
            // The fastDestroyCheck argument is dropped here and has no effect on completion; in
            // UniRx, setting it on an engine object adds a component so that destruction is
            // noticed more quickly.
            return ObserveEveryValueChanged(source, propertySelector, frameCountType, EqualityComparer<TProperty>.Default);
        }

        public static IObservable<TProperty> ObserveEveryValueChanged<TSource, TProperty>(this TSource source, Func<TSource, TProperty> propertySelector, FrameCountType frameCountType, IEqualityComparer<TProperty> comparer)
            where TSource : class
        {
            if (source == null) return Observable.Empty<TProperty>();
            var unityObject = source as UnityEngine.Object;
            return Rx.Create<TProperty>(o =>
            {
                if (!ReferenceEquals(unityObject, null) && unityObject == null) { o.OnCompleted(); return Disposable.Empty; }
                var last = propertySelector(source);
                o.OnNext(last);
                IDisposable d = null;
                d = MainThreadDispatcher.List(frameCountType).Add(() =>
                {
                    if (!ReferenceEquals(unityObject, null) && unityObject == null)
                    {
                        d.Dispose();
                        o.OnCompleted();
                        return;
                    }
                    TProperty current;
                    try { current = propertySelector(source); }
                    catch (Exception ex) { d.Dispose(); o.OnError(ex); return; }
                    if (comparer.Equals(last, current)) return;
                    last = current;
                    o.OnNext(current);
                });
                return d;
            });
        }
    }
}

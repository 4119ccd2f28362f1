/*
 * Extension methods that hand out observables for pointer, touch, mouse and renderer events on a
 * component. Each call finds the matching trigger component on the target's GameObject, adds it on
 * first use, and returns that trigger's observable, so all subscribers on one object share one
 * trigger instance and its subjects. A null or destroyed target yields an empty observable that
 * completes at once instead of throwing.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UniRx;
using Selririx.Pocoran.UI;
using Selririx.Pocoran.Trigger;

namespace Selririx.Pocoran.Triggers
{
    public static class ObservableCustomTriggerExtensions
    {
		
        /// <summary>
        /// ロングタップを検知
        /// </summary>
        /// <returns>The long pointer down async observable.</returns>
        /// <param name="component">Component.</param>
        public static IObservable<PointerEventData> OnLongPointerDownAsObservable(this Component component)
        {
            // Unity's overloaded equality treats a destroyed object as null, so this also catches
            // targets destroyed after the reference was taken.
            if (component == null || component.gameObject == null)
            {
                return Observable.Empty<PointerEventData>();
			}
			// ObservableCustomPointerTrigger serves several of these methods, so long-press, down,
			// up, drag, flick and click subscriptions on one object all go through the same
			// component.
			return GetOrAddComponent<ObservableCustomPointerTrigger>(component.gameObject).OnLongPointerDownAsObservable();
        }

        /// <summary>
        /// クリックを検知
        /// </summary>
        /// <returns>The short pointer click as observable.</returns>
        /// <param name="component">Component.</param>
        public static IObservable<PointerEventData> OnShortPointerClickAsObservable(this Component component)
        {
            if (component == null || component.gameObject == null)
            {
                return Observable.Empty<PointerEventData>();
			}
			// Events here arrive through the EventSystem's pointer handlers, not through Input
			// polling.
			return GetOrAddComponent<ObservableShortPointerClickTrigger> (component.gameObject).OnShortPointerClickAsObservable ();
        }


		/// <summary>
		/// PointerDownのイベントをハンドルするObservable
		/// </summary>
		public static IObservable<PointerEventData> OnPointerDownAsObservable(this Component component)
		{
			if (component == null || component.gameObject == null) {
				return Observable.Empty<PointerEventData> ();
			}
			// Subscribers here and to OnLongPointerDownAsObservable receive their events from the
			// same trigger instance.
			return GetOrAddComponent<ObservableCustomPointerTrigger> (component.gameObject).OnPointerDownAsObservable ();
		}

		/// <summary>
		/// PointerDownのイベントをハンドルするObservable
		/// </summary>
		public static IObservable<PointerEventData> OnSimplePointerDownAsObservable(this Component component)
		{
			if (component == null || component.gameObject == null) {
				return Observable.Empty<PointerEventData> ();
			}
			// Uses UniRx's stock pointer-down trigger instead of the custom one, so
			// ObservableCustomPointerTrigger is not added to the object.
			return GetOrAddComponent<UniRx.Triggers.ObservablePointerDownTrigger> (component.gameObject).OnPointerDownAsObservable ();
		}

		/// <summary>
		/// PointerUPのイベントをハンドルするObservable
		/// </summary>
		public static IObservable<PointerEventData> OnPointerUpAsObservable(this Component component)
		{
			if (component == null || component.gameObject == null) {
				return Observable.Empty<PointerEventData> ();
			}
			return GetOrAddComponent<ObservableCustomPointerTrigger> (component.gameObject).OnPointerUpAsObservable ();
		}

		/// <summary>
		/// ドラッグIdをハンドルするObservable
		/// </summary>
		public static IObservable<PointerEventData> OnDragEventAsObservable(this Component component)
		{
			if (component == null || component.gameObject == null) {
				return Observable.Empty<PointerEventData> ();
			}
			return GetOrAddComponent<ObservableCustomPointerTrigger> (component.gameObject).OnDragEventAsObservable ();
		}

        /// <summary>
        /// 長押し
        /// </summary>
        /// <returns>The long renderer down as observable.</returns>
        /// <param name="renderer">Renderer.</param>
        public static IObservable<Unit> OnLongRendererDownAsObservable(this Renderer renderer)
        {
            // The renderer trigger reads its Renderer in Awake, which runs when AddComponent
            // attaches it to an active object, so it has to sit on the renderer's own GameObject
            // as done here.
            if (renderer == null || renderer.gameObject == null)
            {
                return Observable.Empty<Unit>();
            }
            return GetOrAddComponent<ObservableRendererTrigger>(renderer.gameObject).OnLongRendererDownAsObservable();
        }

		/// <summary>
		/// レンダラーDownのイベントをハンドルするObservable
		/// </summary>
		public static IObservable<Unit> OnRendererDownAsObservable(this Renderer renderer)
		{
            if (renderer == null || renderer.gameObject == null)
            {
                return Observable.Empty<Unit>();
			}
			// Down, up, long-press, enter and exit all share the one ObservableRendererTrigger,
			// which only looks at the first touch.
			return GetOrAddComponent<ObservableRendererTrigger>(renderer.gameObject).OnRendererDownAsObservable();
		}

        /// <summary>
		/// レンダラーUpのイベントをハンドルするObservable
		/// </summary>
        public static IObservable<Unit> OnRendererUpAsObservable(this Renderer renderer)
        {
            if (renderer == null || renderer.gameObject == null)
            {
                return Observable.Empty<Unit>();
            }
            return GetOrAddComponent<ObservableRendererTrigger>(renderer.gameObject).OnRendererUpAsObservable();
        }

        /// <summary>
		/// EnterのイベントをハンドルするObservable
		/// </summary>
        public static IObservable<Unit> OnRendererEnterAsObservable(this Renderer renderer)
        {
            if (renderer == null || renderer.gameObject == null)
            {
                return Observable.Empty<Unit>();
            }
            return GetOrAddComponent<ObservableRendererTrigger>(renderer.gameObject).OnRendererEnterAsObservable();
        }

        /// <summary>
		/// ExitのイベントをハンドルするObservable
		/// </summary>
        public static IObservable<Unit> OnRendererExitAsObservable(this Renderer renderer)
        {
            if (renderer == null || renderer.gameObject == null)
            {
                return Observable.Empty<Unit>();
            }
            return GetOrAddComponent<ObservableRendererTrigger>(renderer.gameObject).OnRendererExitAsObservable();
        }

        /// <summary>
        /// スワイプを検知
        /// </summary>
        /// <returns>The flick event as observable.</returns>
        /// <param name="component">Component.</param>
        public static IObservable<Vector2> OnFlickEventAsObservable(this Component component)
        {
            if (component == null || component.gameObject == null)
            {
				return Observable.Empty<Vector2>();
            }
            return GetOrAddComponent<ObservableCustomPointerTrigger>(component.gameObject).OnFlickEventAsObservable();
        }

		/// <summary>
		/// InputのイベントをハンドルするObservable
		/// クリック
		/// </summary>
		public static IObservable<Vector3> OnInputMouseClickAsObservable(this Component component)
		{
			if (component == null || component.gameObject == null) {
				return Observable.Empty<Vector3> ();
			}
			// ObservableInputMouseTrigger polls the left mouse button globally, so clicks are
			// reported wherever they happen on screen, not only over this component.
			return GetOrAddComponent<ObservableInputMouseTrigger> (component.gameObject).OnInputMouseClickAsObservable ();
		}

		/// <summary>
		/// InputのイベントをハンドルするObservable
		/// クリック（ショートOK)
		/// </summary>
		public static IObservable<Vector3> OnInputShortClickAsObservable(this Component component)
		{
			if (component == null || component.gameObject == null) {
				return Observable.Empty<Vector3> ();
			}
			// This trigger is a separate component from ObservableInputMouseTrigger, so
			// subscribing to both short and plain clicks on one object adds two polling
			// components.
			return GetOrAddComponent<ObservableInputShortClickTrigger> (component.gameObject).OnInputShortClickAsObservable ();
		}

		/// <summary>
		/// InputのイベントをハンドルするObservable
		/// クリック（ショートOK)
		/// </summary>
		public static IObservable<Vector3> OnInputShortClickWithOutUIAsObservable(this Component component)
		{
			if (component == null || component.gameObject == null) {
				return Observable.Empty<Vector3> ();
			}
			// Same timing and distance rules as the short click above, minus presses that start
			// over UI.
			return GetOrAddComponent<ObservableShortPointerClickWithOutUITrigger> (component.gameObject).OnInputShortClickWithOutUIAsObservable ();
		}


		/// <summary>
		/// InputのイベントをハンドルするObservable
		/// クリック
		/// </summary>
		public static IObservable<Vector3> OnInputMouseButtonDownAsObservable(this Component component)
		{
			if (component == null || component.gameObject == null) {
				return Observable.Empty<Vector3> ();
			}
			return GetOrAddComponent<ObservableInputMouseTrigger> (component.gameObject).OnInputMouseButtonDownAsObservable ();
		}

		/// <summary>
		/// InputのイベントをハンドルするObservable
		/// </summary>
		public static IObservable<Vector3> OnInputScrollAsObservable(this Component component)
		{
			if (component == null || component.gameObject == null) {
				return Observable.Empty<Vector3> ();
			}
			// The trigger's scroll subject carries Vector3, so the two-axis scroll delta arrives
			// with z set to 0; a wheel notch of (0, 1) arrives as (0, 1, 0).
			return GetOrAddComponent<ObservableInputMouseTrigger> (component.gameObject).OnInputScrollAsObservable ();
		}

		/// <summary>
		/// ポインタークリックのイベントをハンドルするObservable
		/// </summary>
		public static IObservable<PointerEventData> OnPointerClickEventAsObservable(this Component component)
		{
			if (component == null || component.gameObject == null) {
				return Observable.Empty<PointerEventData> ();
			}
			return GetOrAddComponent<ObservableCustomPointerTrigger> (component.gameObject).OnPointerClickEventAsObservable ();
		}

		/// <summary>
		/// GameObjectからコンポーネント取得
		/// なければ追加
		/// </summary>
		/// <typeparam name="T">The 1st type parameter.</typeparam>
		/// <param name="gameObject">Game object.</param>
		static T GetOrAddComponent<T>(GameObject gameObject)
			where T : UnityEngine.Component
		{
			// GetComponent returns an existing trigger, added by hand or by an earlier call, so it
			// is reused instead of duplicated.
			T component = gameObject.GetComponent<T> ();
			if (component == null) {
				// On an inactive GameObject the trigger is still attached, but its Awake and
				// Update wait until the object becomes active.
				component = gameObject.AddComponent<T> ();
			}
			return component;
		}
        
    }
}

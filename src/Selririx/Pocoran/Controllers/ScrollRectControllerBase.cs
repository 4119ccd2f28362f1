/*
 * Extends Unity's ScrollRect so that drag begin, drag and end events are republished as
 * observables after the base ScrollRect has handled them. Subclasses supply the item list through
 * LoadContents. Initialize must run before the Observable properties are read, since they stay
 * null until then. Open and Close are empty hooks for subclasses.
 */
using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Selririx.Pocoran.Controllers
{
    public abstract class ScrollRectControllerBase : ScrollRect
    {
        /// <summary>
        /// The subjects exist from construction, so drag events before Initialize are still pushed
        /// to them, with no property yet exposing them.
        /// </summary>
        readonly Subject<PointerEventData> onBeginDragSubject = new Subject<PointerEventData>();
        readonly Subject<PointerEventData> onDragSubject = new Subject<PointerEventData>();
        readonly Subject<PointerEventData> onEndDragSubject = new Subject<PointerEventData>();

        public RectTransform transform;

        public List<ScrollContentController> scrollContentControllers;

        /// <summary>
        /// OnBeginDrag時のObservableを取得する
        /// </summary>
        public System.IObservable<PointerEventData> OnBeginDragObservable { get; private set; }

        /// <summary>
        /// OnDrag時のObservableを取得する
        /// </summary>
        public System.IObservable<PointerEventData> OnDragObservable { get; private set; }

        /// <summary>
        /// OnDragEnd時のObservableを取得する
        /// </summary>
        public System.IObservable<PointerEventData> OnEndDragObservable { get; private set; }

        /// <summary>
        /// ScrollRectの初期化処理
        /// </summary>
        public virtual void Initialize()
        {
            // Calls ScrollRect's Awake explicitly before loading contents; AddTo ties each
            // subject's disposal to this GameObject's destruction.
            this.Awake();
            this.scrollContentControllers = this.LoadContents();
            this.transform = GetComponent<RectTransform>();
            this.OnBeginDragObservable = this.onBeginDragSubject.AddTo(this.gameObject).AsObservable();
            this.OnDragObservable = this.onDragSubject.AddTo(this.gameObject).AsObservable();
            this.OnEndDragObservable = this.onEndDragSubject.AddTo(this.gameObject).AsObservable();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
        }

        /// <summary>
        /// Base handling runs first, so ScrollRect's own drag state is updated before subscribers
        /// see the event.
        /// </summary>
        public override void OnBeginDrag(UnityEngine.EventSystems.PointerEventData eventData)
        {
            base.OnBeginDrag(eventData);
            this.onBeginDragSubject.OnNext(eventData);
        }

        public override void OnDrag(UnityEngine.EventSystems.PointerEventData eventData)
        {
            base.OnDrag(eventData);
            this.onDragSubject.OnNext(eventData);
        }

        public override void OnEndDrag(UnityEngine.EventSystems.PointerEventData eventData)
        {
            base.OnEndDrag(eventData);
            this.onEndDragSubject.OnNext(eventData);
        }

        public virtual void Close()
        {
        }

        public virtual void Open()
        {
        }

        /// <summary>
        /// contentに含まれているコントローラを読み込む
        /// </summary>
        public abstract List<ScrollContentController> LoadContents();

        /// <summary>
        /// Returns the existing component of type T on gameObject, or adds one when none is
        /// present, so an existing component is never duplicated.
        /// </summary>
        public T GetOrAddComponent<T>(UnityEngine.GameObject gameObject) where T : UnityEngine.Component
        {
            T component = gameObject.GetComponent<T>();
            if (component == null)
            {
                component = gameObject.AddComponent(typeof(T)) as T;
            }
            return component;
        }
    }
}

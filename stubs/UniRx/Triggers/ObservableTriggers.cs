// Replacement for UniRx (UniRx.Triggers: the lifecycle and pointer triggers): written from the program's calls.
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace UniRx.Triggers
{
    [DisallowMultipleComponent]
    public class ObservableUpdateTrigger : ObservableTriggerBase
    {
        Subject<Unit> update;
        void Update() { if (update != null) update.OnNext(Unit.Default); }
        public IObservable<Unit> UpdateAsObservable() { return update ?? (update = new Subject<Unit>()); }
        protected override void RaiseOnCompletedOnDestroy() { if (update != null) update.OnCompleted(); }
    }

    [DisallowMultipleComponent]
    public class ObservableLateUpdateTrigger : ObservableTriggerBase
    {
        Subject<Unit> lateUpdate;
        void LateUpdate() { if (lateUpdate != null) lateUpdate.OnNext(Unit.Default); }
        public IObservable<Unit> LateUpdateAsObservable() { return lateUpdate ?? (lateUpdate = new Subject<Unit>()); }
        protected override void RaiseOnCompletedOnDestroy() { if (lateUpdate != null) lateUpdate.OnCompleted(); }
    }

    [DisallowMultipleComponent]
    public class ObservableFixedUpdateTrigger : ObservableTriggerBase
    {
        Subject<Unit> fixedUpdate;
        void FixedUpdate() { if (fixedUpdate != null) fixedUpdate.OnNext(Unit.Default); }
        public IObservable<Unit> FixedUpdateAsObservable() { return fixedUpdate ?? (fixedUpdate = new Subject<Unit>()); }
        protected override void RaiseOnCompletedOnDestroy() { if (fixedUpdate != null) fixedUpdate.OnCompleted(); }
    }

    [DisallowMultipleComponent]
    public class ObservableRectTransformTrigger : ObservableTriggerBase
    {
        Subject<Unit> onRectTransformDimensionsChange;
        void OnRectTransformDimensionsChange() { if (onRectTransformDimensionsChange != null) onRectTransformDimensionsChange.OnNext(Unit.Default); }
        public IObservable<Unit> OnRectTransformDimensionsChangeAsObservable() { return onRectTransformDimensionsChange ?? (onRectTransformDimensionsChange = new Subject<Unit>()); }
        protected override void RaiseOnCompletedOnDestroy() { if (onRectTransformDimensionsChange != null) onRectTransformDimensionsChange.OnCompleted(); }
    }

    [DisallowMultipleComponent]
    public class ObservablePointerClickTrigger : ObservableTriggerBase, IPointerClickHandler
    {
        Subject<PointerEventData> onPointerClick;
        void IPointerClickHandler.OnPointerClick(PointerEventData eventData) { if (onPointerClick != null) onPointerClick.OnNext(eventData); }
        public IObservable<PointerEventData> OnPointerClickAsObservable() { return onPointerClick ?? (onPointerClick = new Subject<PointerEventData>()); }
        protected override void RaiseOnCompletedOnDestroy() { if (onPointerClick != null) onPointerClick.OnCompleted(); }
    }

    [DisallowMultipleComponent]
    public class ObservablePointerDownTrigger : ObservableTriggerBase, IPointerDownHandler
    {
        Subject<PointerEventData> onPointerDown;
        void IPointerDownHandler.OnPointerDown(PointerEventData eventData) { if (onPointerDown != null) onPointerDown.OnNext(eventData); }
        public IObservable<PointerEventData> OnPointerDownAsObservable() { return onPointerDown ?? (onPointerDown = new Subject<PointerEventData>()); }
        protected override void RaiseOnCompletedOnDestroy() { if (onPointerDown != null) onPointerDown.OnCompleted(); }
    }

    [DisallowMultipleComponent]
    public class ObservablePointerUpTrigger : ObservableTriggerBase, IPointerUpHandler
    {
        Subject<PointerEventData> onPointerUp;
        void IPointerUpHandler.OnPointerUp(PointerEventData eventData) { if (onPointerUp != null) onPointerUp.OnNext(eventData); }
        public IObservable<PointerEventData> OnPointerUpAsObservable() { return onPointerUp ?? (onPointerUp = new Subject<PointerEventData>()); }
        protected override void RaiseOnCompletedOnDestroy() { if (onPointerUp != null) onPointerUp.OnCompleted(); }
    }

    [DisallowMultipleComponent]
    public class ObservablePointerEnterTrigger : ObservableTriggerBase, IPointerEnterHandler
    {
        Subject<PointerEventData> onPointerEnter;
        void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData) { if (onPointerEnter != null) onPointerEnter.OnNext(eventData); }
        public IObservable<PointerEventData> OnPointerEnterAsObservable() { return onPointerEnter ?? (onPointerEnter = new Subject<PointerEventData>()); }
        protected override void RaiseOnCompletedOnDestroy() { if (onPointerEnter != null) onPointerEnter.OnCompleted(); }
    }

    [DisallowMultipleComponent]
    public class ObservablePointerExitTrigger : ObservableTriggerBase, IPointerExitHandler
    {
        Subject<PointerEventData> onPointerExit;
        void IPointerExitHandler.OnPointerExit(PointerEventData eventData) { if (onPointerExit != null) onPointerExit.OnNext(eventData); }
        public IObservable<PointerEventData> OnPointerExitAsObservable() { return onPointerExit ?? (onPointerExit = new Subject<PointerEventData>()); }
        protected override void RaiseOnCompletedOnDestroy() { if (onPointerExit != null) onPointerExit.OnCompleted(); }
    }

    [DisallowMultipleComponent]
    public class ObservableBeginDragTrigger : ObservableTriggerBase, IBeginDragHandler
    {
        Subject<PointerEventData> onBeginDrag;
        void IBeginDragHandler.OnBeginDrag(PointerEventData eventData) { if (onBeginDrag != null) onBeginDrag.OnNext(eventData); }
        public IObservable<PointerEventData> OnBeginDragAsObservable() { return onBeginDrag ?? (onBeginDrag = new Subject<PointerEventData>()); }
        protected override void RaiseOnCompletedOnDestroy() { if (onBeginDrag != null) onBeginDrag.OnCompleted(); }
    }

    [DisallowMultipleComponent]
    public class ObservableDragTrigger : ObservableTriggerBase, IDragHandler
    {
        Subject<PointerEventData> onDrag;
        void IDragHandler.OnDrag(PointerEventData eventData) { if (onDrag != null) onDrag.OnNext(eventData); }
        public IObservable<PointerEventData> OnDragAsObservable() { return onDrag ?? (onDrag = new Subject<PointerEventData>()); }
        protected override void RaiseOnCompletedOnDestroy() { if (onDrag != null) onDrag.OnCompleted(); }
    }

    [DisallowMultipleComponent]
    public class ObservableEndDragTrigger : ObservableTriggerBase, IEndDragHandler
    {
        Subject<PointerEventData> onEndDrag;
        void IEndDragHandler.OnEndDrag(PointerEventData eventData) { if (onEndDrag != null) onEndDrag.OnNext(eventData); }
        public IObservable<PointerEventData> OnEndDragAsObservable() { return onEndDrag ?? (onEndDrag = new Subject<PointerEventData>()); }
        protected override void RaiseOnCompletedOnDestroy() { if (onEndDrag != null) onEndDrag.OnCompleted(); }
    }

    /// <summary>Every event of the event system on one component.</summary>
    [DisallowMultipleComponent]
    public class ObservableEventTrigger : ObservableTriggerBase,
        IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler,
        IInitializePotentialDragHandler, IBeginDragHandler, IDragHandler, IEndDragHandler, IDropHandler, IScrollHandler,
        IUpdateSelectedHandler, ISelectHandler, IDeselectHandler, IMoveHandler, ISubmitHandler, ICancelHandler
    {
        Subject<PointerEventData> onPointerEnter, onPointerExit, onPointerDown, onPointerUp, onPointerClick,
            onInitializePotentialDrag, onBeginDrag, onDrag, onEndDrag, onDrop, onScroll;
        Subject<BaseEventData> onUpdateSelected, onSelect, onDeselect, onSubmit, onCancel;
        Subject<AxisEventData> onMove;

        static void Raise<T>(Subject<T> s, T e) { if (s != null) s.OnNext(e); }
        static void End<T>(Subject<T> s) { if (s != null) s.OnCompleted(); }

        void IPointerEnterHandler.OnPointerEnter(PointerEventData e) { Raise(onPointerEnter, e); }
        void IPointerExitHandler.OnPointerExit(PointerEventData e) { Raise(onPointerExit, e); }
        void IPointerDownHandler.OnPointerDown(PointerEventData e) { Raise(onPointerDown, e); }
        void IPointerUpHandler.OnPointerUp(PointerEventData e) { Raise(onPointerUp, e); }
        void IPointerClickHandler.OnPointerClick(PointerEventData e) { Raise(onPointerClick, e); }
        void IInitializePotentialDragHandler.OnInitializePotentialDrag(PointerEventData e) { Raise(onInitializePotentialDrag, e); }
        void IBeginDragHandler.OnBeginDrag(PointerEventData e) { Raise(onBeginDrag, e); }
        void IDragHandler.OnDrag(PointerEventData e) { Raise(onDrag, e); }
        void IEndDragHandler.OnEndDrag(PointerEventData e) { Raise(onEndDrag, e); }
        void IDropHandler.OnDrop(PointerEventData e) { Raise(onDrop, e); }
        void IScrollHandler.OnScroll(PointerEventData e) { Raise(onScroll, e); }
        void IUpdateSelectedHandler.OnUpdateSelected(BaseEventData e) { Raise(onUpdateSelected, e); }
        void ISelectHandler.OnSelect(BaseEventData e) { Raise(onSelect, e); }
        void IDeselectHandler.OnDeselect(BaseEventData e) { Raise(onDeselect, e); }
        void IMoveHandler.OnMove(AxisEventData e) { Raise(onMove, e); }
        void ISubmitHandler.OnSubmit(BaseEventData e) { Raise(onSubmit, e); }
        void ICancelHandler.OnCancel(BaseEventData e) { Raise(onCancel, e); }
        /// <summary>
        /// Only the down, up, click and three drag subjects can be obtained here, so the other
        /// handlers always find a null subject and raise nothing. UniRx's trigger has an
        /// AsObservable method for every event it handles.
        /// </summary>
        public IObservable<PointerEventData> OnPointerDownAsObservable() { return onPointerDown ?? (onPointerDown = new Subject<PointerEventData>()); }
        public IObservable<PointerEventData> OnPointerUpAsObservable() { return onPointerUp ?? (onPointerUp = new Subject<PointerEventData>()); }
        public IObservable<PointerEventData> OnPointerClickAsObservable() { return onPointerClick ?? (onPointerClick = new Subject<PointerEventData>()); }
        public IObservable<PointerEventData> OnBeginDragAsObservable() { return onBeginDrag ?? (onBeginDrag = new Subject<PointerEventData>()); }
        public IObservable<PointerEventData> OnDragAsObservable() { return onDrag ?? (onDrag = new Subject<PointerEventData>()); }
        public IObservable<PointerEventData> OnEndDragAsObservable() { return onEndDrag ?? (onEndDrag = new Subject<PointerEventData>()); }

        protected override void RaiseOnCompletedOnDestroy()
        {
            End(onPointerEnter); End(onPointerExit); End(onPointerDown); End(onPointerUp); End(onPointerClick);
            End(onInitializePotentialDrag); End(onBeginDrag); End(onDrag); End(onEndDrag); End(onDrop); End(onScroll);
            End(onUpdateSelected); End(onSelect); End(onDeselect); End(onMove); End(onSubmit); End(onCancel);
        }
    }
}

/*
 * Tracks one press at a time on either a Renderer or a UI element, and turns its pointer events
 * into named events for the PlayMaker FSM on the same object. That FSM holds the gesture state,
 * which the code reads through ActiveStateName. A Bind call stores the target, the callbacks and
 * their waits, subscribes to the target's up, exit, enter and down streams, then sends DOWN. The
 * timers send TIME_OUT, the tap handlers run a callback and send UNBIND, and OnUnbind disposes the
 * subscriptions and clears the fields so the next Bind is accepted.
 */
using UnityEngine;
using System;
using Selririx.Framework;
using Selririx.Pocoran.Triggers;
using System.Collections;
using HutongGames.PlayMaker;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using UniRx;
using UniRx.Triggers;

namespace Selririx.Pocoran.Managers {
    public class UITouchEventManager : SingletonMonoBehaviour<UITouchEventManager> {

        /// <summary>
        /// Taken in Awake; every event and state check below goes through it, so the component must
        /// sit on a GameObject that has a PlayMakerFSM.
        /// </summary>
        PlayMakerFSM fsm;

        private float singleTapWait;
        private float longTapWait;

        /// <summary>
        /// At most one of touchedObject and touchedRenderer is set; either being non-null makes
        /// IsBind true and blocks further binds.
        /// </summary>
        private UIBehaviour touchedObject;
        private Renderer touchedRenderer;
        
        Action singleTapAction;
        Action doubleTapAction;
        Action longTapAction;
        Action<Vector2> dragAction;

        /// <summary>
        /// Subscriptions made by the last Bind call, disposed by OnUnbind or by the next Bind.
        /// </summary>
        List<IDisposable> disposables = new List<IDisposable>();

        protected override void Awake() {
            base.Awake();
            fsm = GetComponent<PlayMakerFSM>();
        }
        
        /// <summary>
        /// Sends TIME_OUT after longTapWait seconds only when a long-tap callback is set and the
        /// wait is positive; otherwise it ends at once without sending anything.
        /// </summary>
        IEnumerator OnDown() {
            if (longTapWait > 0.0f && longTapAction != null) {
                yield return new WaitForSeconds(longTapWait);
                fsm.SendEvent("TIME_OUT");
            }
        }

        /// <summary>
        /// With a double-tap callback and a positive singleTapWait, the wait leaves time for a
        /// second press, which the down subscription turns into DOWN while the FSM is in Click.
        /// Afterwards TIME_OUT is sent if a single-tap callback exists; otherwise the binding is
        /// released.
        /// </summary>
        IEnumerator OnClick() {
            if (doubleTapAction != null && singleTapWait > 0.0f) {
                yield return new WaitForSeconds(singleTapWait);
            } 

            if (singleTapAction != null) {
                fsm.SendEvent("TIME_OUT");
            } else {
                Unbind();
            }
        }

        void OnDoubleTap() {
            doubleTapAction();
            Unbind();
        }

        void OnSingleTap() {
            singleTapAction();
            Unbind();
        }

        void OnLongTap() {
            longTapAction();
            Unbind();
        }

        /// <summary>
        /// Resets to the unbound state; the waits go to -1, so HasDoubleClickEvent and
        /// HasLongClickEvent read false until the next Bind.
        /// </summary>
        void OnUnbind() {
            for (var i = 0; i < disposables.Count; i++) {
                disposables[i].Dispose();
            }

            disposables.Clear();

            touchedRenderer = null;
            touchedObject   = null;
            singleTapAction = null;
            doubleTapAction = null;
            longTapAction   = null;
            dragAction      = null;
            singleTapWait   = -1.0f;
            longTapWait     = -1.0f;
        }

        public void BindRendererObject(Renderer touched,
                               Action singleTapAction,
                               Action doubleTapAction = null, float singleTapWait = 1.0f,
                               Action longTapAction   = null, float longTapWait   = 3.0f,
                               Action<Vector2> dragAction = null) {
            // A press that arrives while another target is bound is ignored entirely: no field
            // changes and no DOWN is sent.
            if (IsBind) {
                return;
            }

            for (var i = 0; i < disposables.Count; i++) {
                disposables[i].Dispose();
            }

            disposables.Clear();

            var updateStream = Observable.EveryUpdate()
									.Where(_ => touchedRenderer != null);


            // Feeds mouse positions while the FSM is in Down and a drag callback exists. From the
            // second frame on, Pairwise emits the difference of consecutive positions, so
            // (100,200) then (110,195) gives (10,-5). A zero previous position yields zero.
            disposables.Add(
                updateStream.Where(_ => IsDown && HasDragEvent)
									.Select(_ => GetDelta())
									.Pairwise((a, c) => (a == Vector2.zero) ? Vector2.zero : c - a)
									.Subscribe(delta => this.dragAction(delta))
									.AddTo(this));

            disposables.Add(
                touched.OnRendererUpAsObservable()
									.Where(_ => IsDown)
									.Subscribe(_ => fsm.SendEvent("UP"))
									.AddTo(this));
                    
            disposables.Add(
                touched.OnRendererExitAsObservable()
								 	.Where(_ => IsDown)
									.Subscribe(_ => fsm.SendEvent("EXIT"))
									.AddTo(this));

            disposables.Add(
                touched.OnRendererEnterAsObservable()
                                    .Where(_ => fsm.ActiveStateName == "Exit")
                                    .Subscribe(_ => fsm.SendEvent("ENTER"))
                                    .AddTo(this));

            // A second press counts only during Click and only when a double tap is configured.
            disposables.Add( 
                touched.OnRendererDownAsObservable()
									.Where(_ => fsm.ActiveStateName == "Click" && HasDoubleClickEvent)
									.Subscribe(_ => fsm.SendEvent("DOWN"))
									.AddTo(this));

            // Fields are assigned after the subscriptions but before DOWN, so the update filter
            // starts passing and the FSM sees the new callbacks and waits.
            touchedRenderer = touched;
            touchedObject   = null;
            this.singleTapAction = singleTapAction;
            this.doubleTapAction = doubleTapAction;
            this.longTapAction   = longTapAction;
            this.dragAction      = dragAction;
            this.singleTapWait   = singleTapWait;
            this.longTapWait     = longTapWait;

           fsm.SendEvent("DOWN");
        }

        public void BindUIObject(UIBehaviour touched,
                               Action singleTapAction,
                               Action doubleTapAction = null, float singleTapWait = 1.0f,
                               Action longTapAction   = null, float longTapWait   = 3.0f,
                               Action<Vector2> dragAction = null) {
            if (IsBind) {
                return;
            }

            for (var i = 0; i < disposables.Count; i++){
                disposables[i].Dispose();
            }

            disposables.Clear();

            var updateStream = Observable.EveryUpdate()
									.Where(_ => touchedObject != null)
;

            disposables.Add(
                updateStream.Where(_ => IsDown && HasDragEvent)
                            .Select(_ => GetDelta())
                            .Pairwise((a, c) => (a == Vector2.zero) ? Vector2.zero : c - a)
                            .Subscribe(delta => this.dragAction(delta))
                            .AddTo(this));


            disposables.Add(
                touched.OnPointerUpAsObservable()
									.Where(_ => IsDown)
									.Subscribe(_ => fsm.SendEvent("UP"))
									.AddTo(this));

            disposables.Add(
                touched.OnPointerExitAsObservable()
									.Where(_ => IsDown)
									.Subscribe(_ => fsm.SendEvent("EXIT"))
									.AddTo(this));

            disposables.Add(
                touched.OnPointerEnterAsObservable()
									.Where(_ => fsm.ActiveStateName == "Exit")
									.Subscribe(_ => fsm.SendEvent("ENTER"))
									.AddTo(this));

            disposables.Add(
                touched.OnPointerDownAsObservable()
									.Where(_ => fsm.ActiveStateName == "Click" && HasDoubleClickEvent)
									.Subscribe(_ => fsm.SendEvent("DOWN"))
									.AddTo(this));
            
            touchedRenderer = null;
            touchedObject   = touched;
            this.singleTapAction = singleTapAction;
            this.doubleTapAction = doubleTapAction;
            this.longTapAction   = longTapAction;
            this.dragAction      = dragAction;
            this.singleTapWait   = singleTapWait;
            this.longTapWait     = longTapWait;

           fsm.SendEvent("DOWN");
        }

        /// <summary>
        /// Returns the current mouse position with z dropped, not a difference; the drag stream
        /// takes the differences itself.
        /// </summary>
        private Vector2 GetDelta() {
            return Input.mousePosition;
        }

        private void Unbind() {
            // Only signals the FSM; the fields stay set until OnUnbind runs, so IsBind stays true
            // in the meantime.
            fsm.SendEvent("UNBIND");
        }

        private bool IsBind { get { return touchedObject != null || touchedRenderer != null; } }
        private bool IsDown { get { return fsm.ActiveStateName == "Down" ; } }
        private bool HasSingleClickEvent { get { return singleTapAction != null; } }
        private bool HasDoubleClickEvent { get { return doubleTapAction != null && singleTapWait > 0.0f; } }
        private bool HasClickEvent { get { return HasSingleClickEvent || HasDoubleClickEvent; } }
        private bool HasLongClickEvent { get { return longTapAction != null && longTapWait > 0.0f; } }
        private bool HasDragEvent { get { return dragAction != null; } }
    }
}

/*
 * Turns the first touch into down, up, long-press, enter and exit events for this object's
 * Renderer, judged by whether a ray from the main camera through the pointer position hits the
 * renderer's world bounds. Awake caches the renderer, and Update does nothing without one or
 * without a touch. A press that starts on the bounds arms a deadline IntervalSecond ahead, a
 * release clears it, and the long-press event fires on the first frame past the deadline. Enter
 * and exit fire when the isEntering flag changes while a touch is present.
 */
using System;
using UnityEngine;
using UniRx;

namespace Selririx.Pocoran.Triggers
{
	/// <summary>
	/// マルチタッチ未対応
	/// </summary>
    public class ObservableRendererTrigger : UniRx.Triggers.ObservableTriggerBase
    {
		/// <summary>
		/// Cached once in Awake; a renderer added later is not picked up.
		/// </summary>
		Renderer targetRenderer;
		Subject<Unit> onRendererDown;
		Subject<Unit> onRendererUp;
        Subject<Unit> onLongRendererDown;
        Subject<Unit> onRendererEnter;
        Subject<Unit> onRendererExit;

        /// <summary>
        /// True while the touched point was on the bounds in the last frame; enter fires on its
        /// false-to-true change, exit on true-to-false.
        /// </summary>
        bool isEntering;

		public float IntervalSecond = 1f;

        /// <summary>
        /// Null when no long press is pending, otherwise the real-time deadline for it.
        /// </summary>
        float? raiseTime = null;
        void Awake() {
			targetRenderer = GetComponent<Renderer> ();
		}

		void Update() {

			if (targetRenderer == null) {
				return;
			}

            // タッチしているか判定
            if (Input.touchCount <= 0)
            {
                return;
            }

			Touch touch = Input.GetTouch(0);
            // タッチスタート
			if ( touch.phase == TouchPhase.Began ) {
                // Without a down or long-press subscriber the press is not hit-tested and no
                // long-press deadline is armed.
                if ((onRendererDown != null) || (onLongRendererDown != null))
                {
                    // Bounds are the axis-aligned world box, so a hit inside the box but outside
                    // the visible shape still counts.
                    Bounds bounds = targetRenderer.bounds;
                    // タッチ位置に触れているか判定
                    if (bounds.IntersectRay(Camera.main.ScreenPointToRay(Input.mousePosition)))
                    {
                        // タッチObserber発行
                        if (onRendererDown != null)
                        {
                            onRendererDown.OnNext(Unit.Default);
                        }


                        // ロングタッチ用時間の取得
                        raiseTime = Time.realtimeSinceStartup + IntervalSecond;
                    }
                }
			}

			if ( touch.phase == TouchPhase.Ended ) {
                if (onRendererUp != null)
                {
                    Bounds bounds = targetRenderer.bounds;
                    if (bounds.IntersectRay (Camera.main.ScreenPointToRay (Input.mousePosition))) {
						onRendererUp.OnNext (Unit.Default);
                    }
				}

                if (raiseTime != null)
                {
                    // Releasing cancels a pending long press; because this runs before the
                    // deadline check below, a release in the same frame the deadline passes also
                    // cancels it.
                    raiseTime = null;
                }
            }


            if (Input.touchCount > 0)
            {
                if (targetRenderer.bounds.IntersectRay(Camera.main.ScreenPointToRay(Input.mousePosition)))
                {

                    if ((onRendererEnter != null) && (!isEntering))
                    {
                        onRendererEnter.OnNext(Unit.Default);
                    }

                    isEntering = true;
                }
                else
                {
                    if ((onRendererExit != null) && (isEntering))
                    {
                        onRendererExit.OnNext(Unit.Default);
                    }

                    isEntering = false;
                }

                // A finished or cancelled touch resets the flag without firing exit, so the next
                // touch starting on the bounds fires enter again.
                if ((touch.phase == TouchPhase.Ended) || (touch.phase == TouchPhase.Canceled))
                {
                    isEntering = false;
                }
            }

            if (raiseTime != null)
            {

                // Example: a press on the bounds at 5.0 seconds with IntervalSecond 1 fires on the
                // first frame at or after 6.0, then disarms so it fires once per press.
                if ( ( raiseTime != null ) && ( raiseTime <= Time.realtimeSinceStartup))
                {
                    if ( onLongRendererDown != null)
                    {
                        onLongRendererDown.OnNext(Unit.Default);
                    }

                    raiseTime = null;
                }
            }
		}

		/// <summary>
		/// タッチObserver取得
		/// </summary>
		/// <returns>The renderer down as observable.</returns>
		public IObservable<Unit> OnRendererDownAsObservable()
		{
			return onRendererDown ?? (onRendererDown = new Subject<Unit>());
		}

		/// <summary>
		/// タッチ終わりObserver取得
		/// </summary>
		/// <returns>The renderer up as observable.</returns>
		public IObservable<Unit> OnRendererUpAsObservable()
		{
			return onRendererUp ?? (onRendererUp = new Subject<Unit>());
		}

        /// <summary>
        /// 長押しObserver取得
        /// </summary>
        /// <returns>The long renderer down as observable.</returns>
        public IObservable<Unit> OnLongRendererDownAsObservable()
        {
            return onLongRendererDown ?? (onLongRendererDown = new Subject<Unit>());
        }

        /// <summary>
        /// EnterのイベントをハンドルするObservable取得
        /// </summary>
        public IObservable<Unit> OnRendererEnterAsObservable()
        {
            return onRendererEnter ?? (onRendererEnter = new Subject<Unit>());
        }

        /// <summary>
        /// ExitのイベントをハンドルするObservable取得
        /// </summary>
        public IObservable<Unit> OnRendererExitAsObservable()
        {
            return onRendererExit ?? (onRendererExit = new Subject<Unit>());
        }

		protected override void RaiseOnCompletedOnDestroy()
		{
			if (onRendererDown != null)
			{
				onRendererDown.OnCompleted();
			}
			if (onRendererUp != null)
			{
				onRendererUp.OnCompleted();
			}

            if (onLongRendererDown != null)
            {
                onLongRendererDown.OnCompleted();
            }

            if (onRendererEnter != null)
            {
                onRendererEnter.OnCompleted();
            }

            if (onRendererExit != null)
            {
                onRendererExit.OnCompleted();
            }
        }
	}
}

/*
 * Polls the left mouse button and scroll wheel every frame and pushes positions to whichever of
 * five subjects have been requested. Each As-observable method creates its subject on first call,
 * Update skips subjects not yet created, and the created ones complete on destroy. A click needs
 * press and release within intervalSecond and within 30 pixels, the same rule as the short click
 * triggers.
 */
using System;
using UnityEngine;
using UniRx;

namespace Selririx.Pocoran.Triggers
{
    public class ObservableInputMouseTrigger : UniRx.Triggers.ObservableTriggerBase
    {
		public float intervalSecond = 0.21f;
		Subject<Vector3> onInputMouseButtonDown;
		Subject<Vector3> onInputMouseButton;
		Subject<Vector3> onInputMouseButtonUp;
		Subject<Vector3> onInputMouseClick ;
		Subject<Vector3> onInputScroll;

		float raiseTime;
		Vector3 downPosition;

		void Update() {
			// Order within one frame is held, pressed, released, then scroll; in a press frame
			// GetMouseButton is also true, so the held stream fires before the down stream.
			if ( Input.GetMouseButton (0) ) {
				if ( onInputMouseButton != null)
				{
					onInputMouseButton.OnNext (Input.mousePosition);
				}
			}
			if ( Input.GetMouseButtonDown (0) ) {
				downPosition = Input.mousePosition;
				if ( onInputMouseButtonDown != null)
				{
					onInputMouseButtonDown.OnNext (Input.mousePosition);
				}
				// The deadline is set even with no click subscriber, so a subscription made
				// mid-press still measures from the press.
				raiseTime = Time.realtimeSinceStartup + intervalSecond;
			}

			if ( Input.GetMouseButtonUp (0) ) {
				if ( onInputMouseButtonUp != null)
				{
					onInputMouseButtonUp.OnNext (Input.mousePosition);
				}

				if ( Time.realtimeSinceStartup <= raiseTime) {
					if (onInputMouseClick != null) {
						float distance = Vector3.Distance (Input.mousePosition, downPosition);
						if (distance <= 30) {
							onInputMouseClick.OnNext (Input.mousePosition);
						}
					}
				}
				// Cleared on every release so a release without a new press fails the time check.
				raiseTime = 0f;
			}

			if (onInputScroll != null) {
				Vector2 val = Input.mouseScrollDelta;
				// The 0.01 threshold drops frames without scrolling: a delta of (0, -1) passes and
				// (0, 0) is skipped.
				if ( Mathf.Abs (val.x) > 0.01f || Mathf.Abs(val.y) > 0.01f) {
					onInputScroll.OnNext(val);
				}
			}
		}

		// プレス中
		public IObservable<Vector3> OnInputMouseButtonAsObservable()
		{
			return onInputMouseButton ?? (onInputMouseButton = new Subject<Vector3>());
		}

		// プレススタート
		public IObservable<Vector3> OnInputMouseButtonDownAsObservable()
		{
			return onInputMouseButtonDown ?? (onInputMouseButtonDown = new Subject<Vector3>());
		}

		// プレス終わり
		public IObservable<Vector3> OnInputMouseButtonUpAsObservable()
		{
			return onInputMouseButtonUp ?? (onInputMouseButtonUp = new Subject<Vector3>());
		}

		// マウスクリック
		public IObservable<Vector3> OnInputMouseClickAsObservable()
		{
			return onInputMouseClick ?? (onInputMouseClick = new Subject<Vector3>());
		}

		public IObservable<Vector3> OnInputScrollAsObservable()
		{
			return onInputScroll ?? (onInputScroll = new Subject<Vector3>());
		}

		protected override void RaiseOnCompletedOnDestroy()
		{
			if (onInputMouseButton != null)
			{
				onInputMouseButton.OnCompleted();
			}
			if (onInputMouseButtonDown != null)
			{
				onInputMouseButtonDown.OnCompleted();
			}
			if (onInputMouseButtonUp != null)
			{
				onInputMouseButtonUp.OnCompleted();
			}
			if (onInputMouseClick != null)
			{
				onInputMouseClick.OnCompleted();
			}
			if (onInputScroll != null)
			{
				onInputScroll.OnCompleted();
			}
		}
	}
}

/*
 * Emits the mouse position for a left press released within 0.21 seconds and 30 pixels of where it
 * began, but drops the click when the press began over a UI object. The UI test is taken once at
 * press time and cleared on release, and the subject completes on destroy.
 */
using System;
using UnityEngine;
using UniRx;

namespace Selririx.Pocoran.Trigger
{
	public class ObservableShortPointerClickWithOutUITrigger : UniRx.Triggers.ObservableTriggerBase
	{
		static readonly float intervalSecond = 0.21f;
		Subject<Vector3> onInputShortClick;
		float raiseTime;
		Vector3 downPosition;
		bool _onTapUI;

		void Update() {
			if (onInputShortClick == null)
			{
				return;
			}

			if (Input.GetMouseButtonDown (0)) {
				// With touches present, the first finger's id is passed so the EventSystem checks
				// that touch; otherwise the default mouse pointer is checked.
				_onTapUI = Input.touchCount > 0
					? UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject(Input.GetTouch(0).fingerId)
					: UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject();
				downPosition = Input.mousePosition;
				raiseTime = Time.realtimeSinceStartup + intervalSecond;
			}

			if (Input.GetMouseButtonUp (0)) {
				if (Time.realtimeSinceStartup <= raiseTime) {
					if (Vector3.Distance (Input.mousePosition, downPosition) <= 30 && !_onTapUI) {
						onInputShortClick.OnNext (Input.mousePosition);
					}
				}
				raiseTime = 0f;
				_onTapUI = false;
			}
		}

		public IObservable<Vector3> OnInputShortClickWithOutUIAsObservable()
		{
			return onInputShortClick ?? (onInputShortClick = new Subject<Vector3>());
		}

		protected override void RaiseOnCompletedOnDestroy()
		{
			if (onInputShortClick != null)
			{
				onInputShortClick.OnCompleted();
			}
		}
	}
}

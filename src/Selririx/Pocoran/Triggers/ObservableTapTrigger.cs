/*
 * Forwards the phases of the first touch as positions on three subjects: began, moved and ended.
 * Each subject exists only after its As-observable method is called, Update skips missing ones,
 * and the created ones complete on destroy. The position sent is Input.mousePosition, not the
 * touch's own position field.
 */
using System;
using UnityEngine;
using UniRx;

namespace Selririx.Pocoran.Triggers
{
    public class ObservableTapTrigger : UniRx.Triggers.ObservableTriggerBase
    {
		Subject<Vector3> onTapBegan;
		Subject<Vector3> onTapMoved;
		Subject<Vector3> onTapEnded;

		void Update() {
			if ( Input.touchCount > 0 ) {
				Touch touch = Input.GetTouch (0);
				switch (touch.phase)
				{
				case TouchPhase.Began:
					if (onTapBegan != null) {
						onTapBegan.OnNext (Input.mousePosition);
					}
					break;
				case TouchPhase.Moved:
					if (onTapMoved != null) {
						onTapMoved.OnNext (Input.mousePosition);
					}
					break;
				case TouchPhase.Ended:
					if (onTapEnded != null) {
						onTapEnded.OnNext (Input.mousePosition);
					}
					break;
				// Stationary and cancelled touches produce nothing, so a cancelled touch never
				// reaches the ended stream.
				case TouchPhase.Stationary:
					break;
				case TouchPhase.Canceled:
					break;
				default:
					break;
				}
			}
		}

		public IObservable<Vector3> OnTapBeganAsObservable()
		{
			return onTapBegan ?? (onTapBegan = new Subject<Vector3>());
		}

		public IObservable<Vector3> OnTapMovedAsObservable()
		{
			return onTapMoved ?? (onTapMoved = new Subject<Vector3>());
		}

		public IObservable<Vector3> OnTapEndedAsObservable()
		{
			return onTapEnded ?? (onTapEnded = new Subject<Vector3>());
		}

		protected override void RaiseOnCompletedOnDestroy()
		{
			if (onTapBegan != null)
			{
				onTapBegan.OnCompleted();
			}
			if (onTapMoved != null)
			{
				onTapMoved.OnCompleted();
			}
			if (onTapEnded != null)
			{
				onTapEnded.OnCompleted();
			}
		}
	}
}

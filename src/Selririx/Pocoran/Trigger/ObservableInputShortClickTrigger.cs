/*
 * Emits the mouse position for left-button presses released within 0.21 seconds and at most 30
 * pixels from where they began. Update tracks presses only after OnInputShortClickAsObservable has
 * created the subject, and that subject completes when the object is destroyed.
 */
using System;
using UnityEngine;
using UniRx;

namespace Selririx.Pocoran.Trigger
{
    public class ObservableInputShortClickTrigger : UniRx.Triggers.ObservableTriggerBase
    {
		static readonly float intervalSecond = 0.21f;
		Subject<Vector3> onInputShortClick ;
		float raiseTime;
		Vector3 downPosition;

		void Update() {
			if (onInputShortClick == null)
            {
				return;
			}

			if ( Input.GetMouseButtonDown (0) ) {
				downPosition = Input.mousePosition;

                // Deadline for the release to count: a press at 10.00 seconds accepts releases up
                // to 10.21.
                raiseTime = Time.realtimeSinceStartup + intervalSecond;
			}

			if ( Input.GetMouseButtonUp (0) ) {
			    if ( Time.realtimeSinceStartup <= raiseTime) {
						// ユーザーひいてまでの座標より離れていたらクリックではない
						float distance = Vector3.Distance (Input.mousePosition, downPosition);
						if (distance <= 30) {
							onInputShortClick.OnNext (Input.mousePosition);
						}
				}
				// Clearing the deadline on every release makes a later release without a tracked
				// press fail the time check.
				raiseTime = 0f;
			}
		}
		
		/// <summary>
		/// ロングクリック以外のクリック処理
		/// </summary>
		/// <returns>The input mouse click as observable.</returns>
		public IObservable<Vector3> OnInputShortClickAsObservable()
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

/*
 * Emits the EventSystem's pointer data for clicks whose press-to-click time stays within
 * shortIntervalSecond, which can be edited in the inspector. OnPointerDown stores the deadline and
 * OnPointerClick checks and clears it. No distance test is applied, so which clicks arrive is left
 * to the EventSystem.
 */
using System;
using UnityEngine;
using UniRx;
using UnityEngine.EventSystems;

namespace Selririx.Pocoran.Trigger
{
    public class ObservableShortPointerClickTrigger : UniRx.Triggers.ObservableTriggerBase, IPointerDownHandler, IPointerClickHandler
    {
		Subject<PointerEventData> onShortPointerClick ;
		float shortCheckTime;
		public float shortIntervalSecond = 0.21f;

		void IPointerDownHandler.OnPointerDown(PointerEventData eventData)
		{

			shortCheckTime = Time.realtimeSinceStartup + shortIntervalSecond;
		}

		void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
		{
			// クリックが早かったかを判定（ショートクリック）
			if ( Time.realtimeSinceStartup <= shortCheckTime) {
				if (onShortPointerClick != null)
				{
					onShortPointerClick.OnNext(eventData);
				}
			}
			shortCheckTime = 0f;
		}

		public IObservable<PointerEventData> OnShortPointerClickAsObservable()
		{
			return onShortPointerClick ?? (onShortPointerClick = new Subject<PointerEventData>());
		}

		protected override void RaiseOnCompletedOnDestroy()
		{
			if (onShortPointerClick != null)
			{
				onShortPointerClick.OnCompleted();
			}
		}
	}
}

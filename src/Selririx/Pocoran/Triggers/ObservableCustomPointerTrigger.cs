/*
 * Turns Unity pointer and drag callbacks into UniRx streams and adds long-press and flick
 * detection. Each subject is created lazily by its AsObservable method, and each handler pushes
 * only when its subject exists, so events that arrive before the first request are dropped. A
 * pointer down starts a long-press deadline that Update checks each frame against the largest
 * per-axis drift from the start position, and a pointer up cancels it. Begin and end drag record
 * position and time so that the release velocity can be classed as a flick or not.
 */
using UniRx;
using UnityEngine;
using UnityEngine.EventSystems;
using UniRx.Triggers;

namespace Selririx.Pocoran.Triggers
{
	public class ObservableCustomPointerTrigger : ObservableTriggerBase, IPointerDownHandler, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerUpHandler, IPointerClickHandler
	{
		/// <summary>
		/// フリック判定に必要な速度
		/// </summary>
		public float flickSpeed = 400;
	    /// <summary>
	    /// 長押し判定に必要な秒数間隔
	    /// </summary>
		public float IntervalSecond = 1f;
		/// <summary>
		/// 長押し判定が行われる距離
		/// </summary>
		public float longMovableDistance = 30f;

		/// <summary>
		/// These stay null until their AsObservable method is first called.
		/// </summary>
		Subject<PointerEventData> onPointerDown;
		Subject<PointerEventData> onPointerUp;
		Subject<PointerEventData> onLongPointerDown;
		Subject<PointerEventData> onDrag;
		Subject<PointerEventData> onBeginDrag;
		Subject<PointerEventData> onEndDrag;
		Subject<PointerEventData> onPointerClick;
		Subject<Vector2> onFlick;
		Subject<Vector2> onEndDragNonFlick;

		/// <summary>
		/// Saved at pointer down and sent later as the long-press payload.
		/// </summary>
		private PointerEventData currentEventData;
		private Vector2 beginPosition;
		private float beginDragTime;
		/// <summary>
		/// Deadline in realtimeSinceStartup seconds; null means no long press is pending.
		/// </summary>
		private float? longCheckTime = null;
		private Vector3 longTouchPos;
		/// <summary>
		/// Largest per-axis offset from longTouchPos seen while a press is pending; it is the
		/// larger of |dx| and |dy|, not the straight-line distance.
		/// </summary>
		private float longMaxDistance;

		void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
		{
			if (onPointerClick != null) { onPointerClick.OnNext(eventData); }
		}

		void IPointerDownHandler.OnPointerDown(PointerEventData eventData)
		{
			if (onPointerDown != null) { onPointerDown.OnNext(eventData); }

			// Real time is used, so the deadline does not change with Time.timeScale.
			this.longCheckTime = Time.realtimeSinceStartup + this.IntervalSecond;
			// The start point comes from TouchUtil rather than eventData, so Update compares
			// positions from the same source.
			this.longTouchPos = Utils.TouchUtil.GetTouchPosition();
			this.longMaxDistance = 0;
			this.currentEventData = eventData;
		}

		void IPointerUpHandler.OnPointerUp(PointerEventData eventData)
		{
			if (onPointerUp != null) { onPointerUp.OnNext(eventData); }
			this.longCheckTime = null;
		}

		void IDragHandler.OnDrag(PointerEventData eventData)
		{
			if (onDrag != null) { onDrag.OnNext(eventData); }
		}

		void IBeginDragHandler.OnBeginDrag(PointerEventData eventData)
		{
			if (onBeginDrag != null) { onBeginDrag.OnNext(eventData); }

			beginPosition = eventData.position;
			// Drag timing also uses real time, matching the long-press clock.
			beginDragTime = Time.realtimeSinceStartup;
		}

		void IEndDragHandler.OnEndDrag(PointerEventData eventData)
		{
			if (onEndDrag != null) { onEndDrag.OnNext(eventData); }

			// Speed is the average velocity from drag start to drag end in screen pixels per
			// second. For example, 300 pixels in 0.5 s gives 600, above the default 400, so it
			// counts as a flick; the same distance over 1 s gives 300 and goes to the non-flick
			// stream.
			var dir = eventData.position - beginPosition;
			var sec = Time.realtimeSinceStartup - beginDragTime;
			var speed = dir / sec;
			if (speed.magnitude > flickSpeed)
			{
				if (onFlick != null) { onFlick.OnNext(speed); }
			}
			else
			{
				if (onEndDragNonFlick != null) { onEndDragNonFlick.OnNext(speed); }
			}
		}

		/// <summary>
		/// Runs every frame but does work only while a long press is pending.
		/// </summary>
		private void Update()
		{
			if (this.longCheckTime != null) {
				var pos = Utils.TouchUtil.GetTouchPosition();
				float x = Mathf.Abs (pos.x - longTouchPos.x);
				float y = Mathf.Abs (pos.y - longTouchPos.y);
				// The maximum only grows, so a finger that moves away and comes back still counts
				// its farthest excursion.
				if (x > longMaxDistance || y > longMaxDistance) {
					longMaxDistance = Mathf.Max (x, y);
				}
				// Once the deadline passes, the pending press is cleared whether or not it fires,
				// so each press reports at most once. It fires only if the drift stayed within
				// longMovableDistance: with the default 30, a drift of 25 fires and a drift of 31
				// does not.
				if (this.longCheckTime != null && this.longCheckTime.Value <= Time.realtimeSinceStartup) 
				{
					if (this.onLongPointerDown != null && this.currentEventData != null && longMaxDistance <= longMovableDistance)
					{
						this.onLongPointerDown.OnNext (this.currentEventData);
					}
					this.longCheckTime = null;
					this.longTouchPos = Vector3.zero;
					longMaxDistance = 0;
				}
			}
		}

		public System.IObservable<PointerEventData> OnPointerClickEventAsObservable()
		{
			// All subscribers share one subject per stream, and the first call creates it.
			return onPointerClick ?? (onPointerClick = new Subject<PointerEventData>());
		}

		public System.IObservable<PointerEventData> OnPointerDownAsObservable()
		{
			return onPointerDown ?? (onPointerDown = new Subject<PointerEventData>());
		}

		public System.IObservable<PointerEventData> OnPointerUpAsObservable()
		{
			return onPointerUp ?? (onPointerUp = new Subject<PointerEventData>());
		}

		public System.IObservable<PointerEventData> OnLongPointerDownAsObservable()
		{
			return onLongPointerDown ?? (onLongPointerDown = new Subject<PointerEventData>());
		}

		public System.IObservable<PointerEventData> OnDragEventAsObservable()
		{
			return onDrag ?? (onDrag = new Subject<PointerEventData>());
		}

		public System.IObservable<PointerEventData> OnBeginDragEventAsObservable()
		{
			return onBeginDrag ?? (onBeginDrag = new Subject<PointerEventData>());
		}

		public System.IObservable<PointerEventData> OnEndDragEventAsObservable()
		{
			return onEndDrag ?? (onEndDrag = new Subject<PointerEventData>());
		}

		public System.IObservable<Vector2> OnFlickEventAsObservable()
		{
			return onFlick ?? (onFlick = new Subject<Vector2>());
		}

		public System.IObservable<Vector2> OnEndDragNonFlickAsObservable()
		{
			return onEndDragNonFlick ?? (onEndDragNonFlick = new Subject<Vector2>());
		}

		/// <summary>
		/// Sends OnCompleted to each listed subject that was created, ending those subscriptions
		/// when the object is destroyed.
		/// </summary>
		protected override void RaiseOnCompletedOnDestroy()
		{
			if (onPointerClick != null) { onPointerClick.OnCompleted();}
			if (onLongPointerDown != null) { onLongPointerDown.OnCompleted(); }
			if (onPointerDown != null) { onPointerDown.OnCompleted(); }
			if (onPointerUp != null) { onPointerUp.OnCompleted(); }
			if (onDrag != null) { onDrag.OnCompleted(); }
			if (onBeginDrag != null) { onBeginDrag.OnCompleted(); }
			if (onEndDrag != null) { onEndDrag.OnCompleted(); }
			if (onEndDragNonFlick != null) { onEndDragNonFlick.OnCompleted(); }
		}
	}
}

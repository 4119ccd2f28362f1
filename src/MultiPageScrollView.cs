/*
 * Lets drags on any of the listed scroll views move this object's own anchored position. Each drag
 * step takes the mouse movement, scaled to a 1920-pixel screen height, and applies it to the
 * enabled axes, clamped if set. It then marks the nearest anchor point as the target, and on
 * release the object tweens to that target over half a second. When the target point changes, its
 * index goes to the callback given to SetAnchorPointChangedAction. MoveToAnchorPoint uses the same
 * target property, which Start creates, so it must not be called before Start has run.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Selririx.Framework;
using UniRx;
using UniRx.Triggers;

public class MultiPageScrollView : UIMonoBehaviour
{
	/// <summary> 縦横スクロールビュー </summary>
	public ScrollRect[] scrolls;
	public bool horizontal;
	public bool vertical;
	public bool clamped;
	public Vector2 minAnchoredPositon;
	public Vector2 maxAnchoredPositon;
	public List<Vector2> anchorPoints;

	private void Start() {
		// Converts screen pixels to 1920-high units, e.g. Screen.height 960 gives 2, so a 10-pixel
		// mouse move counts as 20.
		ratio1920 = 1920.0f/Screen.height;
		this.target = new ReactiveProperty<Vector2>();
		this.target.DistinctUntilChanged().Subscribe(this.OnTargetPointChanged).AddTo(this);
		foreach (var scroll in scrolls)
		{
			scroll.OnBeginDragAsObservable().Subscribe(_ =>
			{
				this.position = Input.mousePosition;
				this.pressed = true;
			}).AddTo(scroll);
			scroll.OnDragAsObservable().Subscribe(_ =>
			{
				if (this.pressed)
				{
					// Previous minus current, so dragging right gives a negative x that the
					// subtraction below turns into a move to the right: the object follows the
					// pointer.
					var dif = (this.position - Input.mousePosition) * ratio1920;
					if (onValueChanged != null) { onValueChanged.Invoke(dif); }
					this.position = Input.mousePosition;
					var pos = this.transform.anchoredPosition;
					if (this.horizontal)
					{
						pos.x -= dif.x;
						if (this.clamped) {
							// Min then max bounds, so the position stays inside the box from
							// minAnchoredPositon to maxAnchoredPositon on this axis.
							pos.x = Mathf.Max(pos.x, this.minAnchoredPositon.x);
							pos.x = Mathf.Min(pos.x, this.maxAnchoredPositon.x);
						}
					}
					if (this.vertical)
					{
						pos.y -= dif.y;
						if (this.clamped) {
							pos.y = Mathf.Max(pos.y, this.minAnchoredPositon.y);
							pos.y = Mathf.Min(pos.y, this.maxAnchoredPositon.y);
						}
					}
					this.transform.anchoredPosition = pos;
					// Linear search for the closest anchor; with the strict comparison, a tie
					// keeps the point listed first.
					if (this.anchorPoints.Count > 0) {
						var curMin = float.MaxValue;
						var curMinPoint = Vector2.zero;
						foreach(var point in this.anchorPoints) {
							var testDistance = Vector2.Distance(point, pos);
							if (testDistance < curMin) {
								curMin = testDistance;
								curMinPoint = point;
							}
						}
						// Forcing the notify is filtered by DistinctUntilChanged in Start, so the
						// index callback only runs when the nearest point actually changes.
						this.target.SetValueAndForceNotify(curMinPoint);
					}
				}
			}).AddTo(scroll);
			scroll.OnEndDragAsObservable().Subscribe(_ =>
			{
				this.pressed = false;
				this.position = Vector3.zero;
				if (this.horizontal || this.vertical) {
					if (this.anchorPoints.Count > 0) {
						// Snaps only when at least one axis is enabled and there are anchors to
						// snap to.
						transform.DOAnchorPos(this.target.Value, 0.5f);
					}
				}
			}).AddTo(scroll);
		}
	}

	public void SetAnchorPointChangedAction(Action<int> anchorChangedAction) {
		this.anchorChangedAction = anchorChangedAction;
	}
	public void MoveToAnchorPoint(int index) {
		// Out-of-range indexes are ignored without moving anything.
		if (index >= 0 && index < this.anchorPoints.Count) {
			var point = this.anchorPoints[index];
			this.target.SetValueAndForceNotify(point);
			transform.DOAnchorPos(this.target.Value, 0.5f);
		}
	}
	private void OnTargetPointChanged(Vector2 point) {
		// IndexOf reports the first equal point, so duplicate anchors always map to the lower
		// index, and -1 is passed when the point is not in the list.
		var index = this.anchorPoints.IndexOf(point);
		if (this.anchorChangedAction != null) {
			this.anchorChangedAction(index);
		}
	}
	public OnValueChangedEvent onValueChanged;
	[Serializable] public class OnValueChangedEvent : UnityEvent<Vector2> { }

	bool pressed;
	Vector3 position;

	float ratio1920;
	private Action<int> anchorChangedAction;
	private ReactiveProperty<Vector2> target;
}

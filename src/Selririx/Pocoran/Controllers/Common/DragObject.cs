/*
 * Draggable UI element. While dragging it follows the pointer projected onto its area and reports
 * each move on OnDragObservable. When the drag ends it snaps back to where the drag began; a
 * DropArea can react to the drop.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UniRx;
using Selririx.Framework;

namespace Selririx.Pocoran.Controllers.Common
{
	/// <summary>
	/// 指で引きずれる UI. 引きずる間はポインターについて行き(container の中で)、離すと元の位置に戻る
	/// </summary>
	public class DragObject : UIMonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
	{
		/// <summary>動ける範囲(なければ親)</summary>
		public RectTransform container;

		private readonly Subject<PointerEventData> onDrag = new Subject<PointerEventData>();
		private Vector3 startPosition;

		/// <summary>引きずっている間(毎回)</summary>
		public IObservable<PointerEventData> OnDragObservable
		{
			get { return onDrag; }
		}

		public bool IsDragging { get; private set; }

		public void OnBeginDrag(PointerEventData eventData)
		{
			// World position at drag start, restored by OnEndDrag.
			startPosition = transform.position;
			IsDragging = true;
		}

		public void OnDrag(PointerEventData eventData)
		{
			// The container field wins; otherwise the parent is used if it is a RectTransform.
			RectTransform area = container != null ? container : transform.parent as RectTransform;
			Vector3 world;
			// The screen point is projected onto the area's plane with the press camera. With no
			// area, or no hit, the object stays put but the drag is still reported.
			if (area != null && RectTransformUtility.ScreenPointToWorldPointInRectangle(area, eventData.position, eventData.pressEventCamera, out world))
			{
				transform.position = world;
			}
			onDrag.OnNext(eventData);
		}

		public void OnEndDrag(PointerEventData eventData)
		{
			IsDragging = false;
			// Every drag ends with the object back at its start position.
			transform.position = startPosition;
		}
	}
}

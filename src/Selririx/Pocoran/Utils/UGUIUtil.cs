/*
 * Asks the current EventSystem which UI lies under the mouse position, with helpers that filter
 * those raycast hits, and converts world points to canvas space and toggles scroll views.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Selririx.Pocoran.Utils
{
	/// <summary>
	/// uGUI の判定と座標変換
	/// </summary>
	public static class UGUIUtil
	{
		/// <summary>ポインターの下にある UI</summary>
		public static List<RaycastResult> GetPointerOverUIObject()
		{
			var results = new List<RaycastResult>();
			EventSystem eventSystem = EventSystem.current;
			// With no EventSystem the list is empty, so every check below returns false.
			if (eventSystem == null) return results;
			var pointer = new PointerEventData(eventSystem);
			pointer.position = Input.mousePosition;
			eventSystem.RaycastAll(pointer, results);
			return results;
		}

		/// <summary>ポインターが UI の上にあるか</summary>
		public static bool IsPointerOverUIObject()
		{
			return GetPointerOverUIObject().Count > 0;
		}

		/// <summary>ポインターが UI レイヤーのものの上にあるか</summary>
		public static bool IsPointerOverUILayerObject()
		{
			int uiLayer = LayerMask.NameToLayer("UI");
			return GetPointerOverUIObject().Exists(r => r.gameObject != null && r.gameObject.layer == uiLayer);
		}

		/// <summary>ポインターがボタン(押せる UI)の上にあるか</summary>
		public static bool IsOverBtn()
		{
			// GetComponentInParent also checks the hit object itself, so a Selectable on it or any
			// ancestor counts.
			return GetPointerOverUIObject().Exists(r => r.gameObject != null && r.gameObject.GetComponentInParent<Selectable>() != null);
		}

		/// <summary>ワールド座標を canvasRect 上の座標にする</summary>
		public static Vector2 WorldToCanvasPoint(RectTransform canvasRect, Vector3 worldPoint, Camera uiCamera)
		{
			// The screen point comes from Camera.main; uiCamera is used only for the canvas step
			// and should be null for a Screen Space Overlay canvas.
			Vector2 screenPoint = RectTransformUtility.WorldToScreenPoint(Camera.main, worldPoint);
			Vector2 localPoint;
			RectTransformUtility.ScreenPointToLocalPointInRectangle(canvasRect, screenPoint, uiCamera, out localPoint);
			return localPoint;
		}

		/// <summary>中身が表示枠より大きい時だけスクロールできるようにする</summary>
		public static void SetScrollRectEnabled(ScrollRect scroll)
		{
			RectTransform viewport = scroll.viewport != null ? scroll.viewport : (RectTransform)scroll.transform;
			Rect content = scroll.content.rect;
			Rect view = viewport.rect;
			// For example, content 300 high in a 200-high viewport with vertical scrolling enables
			// the ScrollRect; equal sizes disable it.
			scroll.enabled = (scroll.vertical && content.height > view.height) || (scroll.horizontal && content.width > view.width);
		}
	}
}

/*
 * Reads the first touch when any exist, otherwise the left mouse button, so mouse input in the
 * editor maps to the same phases.
 */
using UnityEngine;

namespace Selririx.Pocoran.Utils
{
	/// <summary>
	/// タッチ(端末)とマウス(エディタ)を同じように扱う
	/// </summary>
	public static class TouchUtil
	{
		/// <summary>このフレームのタッチの状態</summary>
		public static TouchInfo GetTouch()
		{
			if (Input.touchCount > 0)
			{
				switch (Input.GetTouch(0).phase)
				{
					case TouchPhase.Began: return TouchInfo.Begin;
					case TouchPhase.Moved: return TouchInfo.Moved;
					case TouchPhase.Stationary: return TouchInfo.Stationary;
					case TouchPhase.Ended: return TouchInfo.Ended;
					case TouchPhase.Canceled: return TouchInfo.Canceled;
				}
				return TouchInfo.None;
			}
			// Down and up are tested before held, so a press frame gives Begin, not Moved; a held
			// button always counts as Moved, never Stationary.
			if (Input.GetMouseButtonDown(0)) return TouchInfo.Begin;
			if (Input.GetMouseButtonUp(0)) return TouchInfo.Ended;
			if (Input.GetMouseButton(0)) return TouchInfo.Moved;
			return TouchInfo.None;
		}

		/// <summary>タッチ(なければマウス)の画面座標</summary>
		public static Vector3 GetTouchPosition()
		{
			if (Input.touchCount > 0)
			{
				Vector2 position = Input.GetTouch(0).position;
				return new Vector3(position.x, position.y, 0f);
			}
			return Input.mousePosition;
		}
	}
}

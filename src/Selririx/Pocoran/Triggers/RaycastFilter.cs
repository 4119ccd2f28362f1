/*
 * Rejects every UI raycast against this object so pointer events pass through to what lies behind
 * it.
 */
using UnityEngine;

namespace Selririx.Pocoran.Triggers
{
	public class RaycastFilter : MonoBehaviour, ICanvasRaycastFilter {
		public bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera) {
			// レイキャストの判定を常に無効にする
			return false;
		}
	}
}

/*
 * Every LateUpdate copies the main camera's projection mode and orthographic size onto this
 * object's camera. Nothing is copied when there is no main camera or when this camera is the main
 * one.
 */
using UnityEngine;

namespace Selririx.Pocoran.Controller
{
	/// <summary>
	/// このカメラの表示サイズをメインカメラに合わせ続ける
	/// </summary>
	[RequireComponent(typeof(Camera))]
	public class CameraSizeSynchronizer : MonoBehaviour
	{
		private Camera target;

		private void LateUpdate()
		{
			// The camera is looked up on the first frame and then reused.
			if (target == null)
			{
				target = GetComponent<Camera>();
			}
			Camera main = Camera.main;
			if (main == null || main == target) return;
			target.orthographic = main.orthographic;
			target.orthographicSize = main.orthographicSize;
		}
	}
}

/*
 * Returns the first camera in Camera.allCameras whose culling mask has the layer's bit set, e.g.
 * layer 5 tests bit value 32.
 */
using UnityEngine;

namespace Selririx.Pocoran.Manager
{
	/// <summary>
	/// あるレイヤーを映しているカメラを探す
	/// </summary>
	public static class CanvasCameraFinder
	{
		/// <summary>layer を映している有効なカメラ(なければ null)</summary>
		public static Camera FindCamera(int layer)
		{
			foreach (Camera camera in Camera.allCameras)
			{
				if ((camera.cullingMask & (1 << layer)) != 0)
				{
					return camera;
				}
			}
			return null;
		}
	}
}

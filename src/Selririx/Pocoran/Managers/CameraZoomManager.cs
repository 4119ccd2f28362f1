/*
 * Stores the room camera's pixel bounds and passes them to CameraMoveManager in world units,
 * dividing each bound by 100 pixels per unit.
 */
using UnityEngine;

namespace Selririx.Pocoran.Managers
{
    /// <summary>
    /// 部屋のカメラの動ける範囲(ピクセル)を決め、ズームの限界と合わせて CameraMoveManager に渡す
    /// </summary>
    public class CameraZoomManager : Selririx.Framework.SingletonMonoBehaviour<CameraZoomManager>
    {
        private const float PIXELS_PER_UNIT = 100f;

        public Vector2 rangeX;
        public Vector2 rangeY;

        /// <summary>
        /// rangeX: 横の(最小, 最大), rangeY: 縦の(最小, 最大). どちらもピクセル
        /// </summary>
        public void OnInitialize(Vector2 rangeX, Vector2 rangeY)
        {
            this.rangeX = rangeX;
            this.rangeY = rangeY;
            // Passes min x, min y, max x, max y in that order; for example, rangeX (0, 1920)
            // becomes x limits of 0 to 19.2.
            CameraMoveManager.Instance.UpdateMinMax(rangeX.x / PIXELS_PER_UNIT, rangeY.x / PIXELS_PER_UNIT, rangeX.y / PIXELS_PER_UNIT, rangeY.y / PIXELS_PER_UNIT);
        }
    }
}

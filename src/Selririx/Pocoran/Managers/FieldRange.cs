using UnityEngine;
using Selririx.Pocoran.Models;

namespace Selririx.Pocoran.Managers
{
    /// <summary>
    /// 外出 - 領域情報.
    /// ※1 マス = 1 フィールド
    /// </summary>
    [System.Serializable]
    public class FieldRange
    {
        public int width = 0;       // 外出領域横幅(単位フィールド)
        public int depth = 0;       // 外出領域縦幅(単位フィールド)
        public int height = 0;      // 外出領域高さ
        public int originX = 0;     // 外出領域原点(X)
        public int originY = 0;     // 外出領域原点(Y)

        /// <summary>
        /// 領域の2D中心位置を返す
        /// </summary>
        /// <returns>中心位置</returns>
        public Models.IsometricPosition GetCenter()
        {
            // Integer division floors, so originX 2 and width 5 give a centre x of 4. Z is always
            // 0.
            return new IsometricPosition(originX + width / 2, originY + depth / 2, 0);
        }
        
        #region 追加情報
        /// <summary>
        /// フィールドの横最大値を取る
        /// </summary>
        /// <value>The M ax x.</value>
        public int MaxX
        {
            get {
                // This is the last cell inclusive: originX 2 and width 5 give MaxX 6. A width of 0
                // puts MaxX below MinX.
                return originX + width - 1;
            }
        }
        /// <summary>
        /// フィールドの横最小値を取る
        /// </summary>
        /// <value>The M i nx.</value>
        public int MinX
        {
            get {
                return originX;
            }
        }
        /// <summary>
        /// フィールドの縦最大値を取る
        /// </summary>
        /// <value>The M ax y.</value>
        public int MaxY
        {
            get {
                // Inclusive like MaxX: originY 0 and depth 8 give MaxY 7.
                return originY + depth - 1;
            }
        }
        /// <summary>
        /// フィールドの縦最小値を取る
        /// </summary>
        /// <value>The M iny.</value>
        public int MinY
        {
            get {
                return originY;
            }
        }
        #endregion
    }
}

/*
 * Copies one color onto every listed SpriteRenderer in each LateUpdate, and in edit mode as well
 * because of ExecuteInEditMode.
 */
using System.Collections.Generic;
using UnityEngine;
using Selririx;
using Selririx.Framework;

namespace Selririx.Pocoran.Controllers.Common {
    /// <summary>
    /// Spriteの色を制御するコンポーネント
    /// </summary>
    [ExecuteInEditMode]
    public class SpriteColorSynchronizer:CustomMonoBehaviour {
        /// <summary>
        /// 制御対象のSpriteをListで登録する
        /// </summary>
        public List<SpriteRenderer> sprites;
        /// <summary>
        /// 表示色
        /// </summary>
        public Color color = Color.white;

        /// <summary>
        /// 任意のタイミングで稼働
        /// </summary>
        public void Execute() {
            // The color is reassigned every LateUpdate, so colors set on these renderers elsewhere
            // during the frame are overwritten.
            for (int i = 0; i < sprites.Count; i++) {
                sprites [i].color = color;
            }
        }

        /// <summary>
        /// update
        /// 実行タイミングで稼働(現在はupdate毎に更新)
        /// </summary>
        void LateUpdate() {
			Execute ();
        }
    }
}

/*
 * Handles a UI label that shows how many levels remain and sits at a world Transform's position.
 * Create instantiates the prefab under a RectTransform, resets its scale, stores the Transform to
 * follow, and applies the first value. SetInfoOrDestroy is both the update path and the teardown
 * path. A remaining level of zero or less destroys the label. Any positive value rewrites both
 * texts and snaps the label onto the followed Transform. The position is synced only when
 * SetInfoOrDestroy is called, not every frame.
 */
using Selririx.Framework;
using UnityEngine;
using UnityEngine.UI;

namespace Selririx.Pocoran.Controllers.Outing
{
    public class OutingItemRequireLevelDisplayController : UIMonoBehaviour
    {
        /// <summary>
        /// 残りのレベル
        /// </summary>
        public Text levelText;

        /// <summary>
        /// シャドウレベルテキスト
        /// </summary>
        public Text levelTextShadow;

        /// <summary>
        /// 同期をとる座標
        /// </summary>
        private Transform synchroTransform;

        /// <summary>
        /// 前のポジション
        /// </summary>
        private Vector3 prevPosition;

        /// <summary>
        /// 生成メソッド
        /// </summary>
        public static OutingItemRequireLevelDisplayController Create (OutingItemRequireLevelDisplayController prefab, Transform synchroTransform, RectTransform parent, long remainLevel)
        {
            var outingItemRequireLevelDisplay = Instantiate(prefab);
            // SetParent keeps the world transform by default, which can leave an odd scale under
            // the canvas. The next line resets it to one.
            outingItemRequireLevelDisplay.transform.SetParent(parent);
            outingItemRequireLevelDisplay.transform.localScale = Vector3.one;

            outingItemRequireLevelDisplay.SetSynchroTransform(synchroTransform);
            // Called after the Transform is stored so that a positive value snaps into place at
            // once. If remainLevel is zero or less, the returned instance is already scheduled for
            // destruction.
            outingItemRequireLevelDisplay.SetInfoOrDestroy(remainLevel);

            return outingItemRequireLevelDisplay;	
        }

        /// <summary>
        /// 情報のセットか破壊
        /// </summary>
        public void SetInfoOrDestroy (long remainRequireLevel)
        {
            // 残りのレベルが0以下のときは破壊
            if(remainRequireLevel <= 0)
            {
                // Calls the parameterless Destroy below, which removes the whole GameObject. The
                // return skips the position sync.
                Destroy();
                return;
            }else
            {
                // それ以外のときはレベルを更新
                this.levelText.text = "あとレベル " + remainRequireLevel;
                this.levelTextShadow.text = this.levelText.text;	
            }

            // 同期できているかを見る
            if (synchroTransform != null)
            {
                if (this.transform.position != synchroTransform.position)
                {
                    // Only written when it differs, so a label already in place is left untouched.
                    this.transform.position = this.synchroTransform.position;
                }
            }
        }

        /// <summary>
        /// 同期をとるトランスフォームをセットする
        /// </summary>
        public void SetSynchroTransform (Transform synchroTransform)
        {	
            this.synchroTransform = synchroTransform;
        }
        
        public void Destroy()
        {	
            Destroy(gameObject);
        }
    }
}

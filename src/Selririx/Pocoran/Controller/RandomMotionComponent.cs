/*
 * Starts a looping animation picked at random from a serialized list on a skeleton animation when
 * the object starts.
 */
using System.Collections.Generic;
using Selririx.Framework;
using Selririx.Pocoran.Utils;

namespace Selririx.Pocoran.Controller
{
    /// <summary>
    /// (ダンスなど)ランダムで再生するアニメーションが登録されている場合、再生するコンポーネント.
    /// </summary>
    public class RandomMotionComponent : CustomMonoBehaviour
    {
        /// <summary>
        /// 対象のアニメーション.
        /// </summary>
        [UnityEngine.SerializeField]
        private SkeletonAnimation skeletonAnimation;

        /// <summary>
        /// ランダムで再生するアニメーション.
        /// </summary>
        [UnityEngine.SerializeField]
        private List<string> animationName;
        
        /// <summary>
        /// 初期化処理.
        /// </summary>
        private void Start()
        {
            // Nothing plays when no skeleton is assigned or the list is empty.
            if (skeletonAnimation != null && animationName.Count > 0)
            {
                skeletonAnimation.SetAnimation(animationName.GetRandom(), true, null);
            }
        }
    }
}

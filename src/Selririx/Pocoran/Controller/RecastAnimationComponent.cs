/*
 * Plays or stops a set of Animation components depending on how opaque a watched sprite renderer's
 * material color is. Initialzie, called from Start when isAutoInit is set or from elsewhere
 * otherwise, checks the color every frame and reacts only when it changes, so the animations
 * follow the renderer fading in and out.
 */
using System.Collections.Generic;
using Selririx.Framework;
using UniRx;
using UnityEngine;

namespace Selririx.Pocoran.Controller
{
    /// <summary>
    /// リキャストのアニメーションコンポーネント.
    /// </summary>
    public class RecastAnimationComponent : CustomMonoBehaviour
    {
        /// <summary>
        /// 透明度の閾値.
        /// </summary>
        [SerializeField]
        private float alphaThreshold = 0.5f;

        /// <summary>
        /// 監視するスプライトレンダラー.
        /// </summary>
        [SerializeField]
        private SpriteRenderer rootRenderer;

        /// <summary>
        /// アニメーションリスト.
        /// </summary>
        [SerializeField]
        private List<Animation> animations;

        /// <summary>
        /// 対象のアクションオブジェクト.
        /// </summary>
        [SerializeField]
        private ActionObjectBaseController actionObject;

        /// <summary>
        /// 自動初期化を行うか.
        /// </summary>
        [SerializeField]
        private bool isAutoInit = true;

        // ---- protected -----------------------------------------------------

        /// <summary>
        /// 初期化.
        /// </summary>
        private void Start()
        {
            // With auto init off, another component has to call Initialzie; each call adds one
            // more identical subscription.
            if (isAutoInit)
            {
                Initialzie();
            }
        }

        /// <summary>
        /// 初期化処理.
        /// </summary>
        public void Initialzie()
        {
            // アルファ値の変化を監視してアニメーションを再生・停止.
            rootRenderer.ObserveEveryValueChanged(r => r.material.color)
                .Subscribe(x =>
                {
                    // Only alpha strictly above the threshold plays: with 0.5, alpha 0.6 plays and
                    // exactly 0.5 stops. The first observed color also triggers, so the animations
                    // are set right after initialization.
                    if (x.a > alphaThreshold)
                    {
                        StartAllAnimations();
                    }
                    else
                    {
                        StopAllAnimations();
                    }
                }).AddTo(this);
        }

        /// <summary>
        /// すべてのアニメーションを再生する.
        /// </summary>
        private void StartAllAnimations()
        {
            for (int i = 0; i < animations.Count; i++)
            {
                // Any color change, even of RGB alone, runs the branch again, so Play or Stop is
                // called without the threshold being crossed.
                animations[i].Play();
            }
        }

        /// <summary>
        /// すべてのアニメーションを停止する.
        /// </summary>
        private void StopAllAnimations()
        {
            for (int i = 0; i < animations.Count; i++)
            {
                animations[i].Stop();
            }
        }
    }
}

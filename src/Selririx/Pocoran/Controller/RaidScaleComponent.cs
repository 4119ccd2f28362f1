/*
 * Shrinks a raid object as its count rises and squashes it briefly on each tap. The scale follows
 * a quadratic that is 1 at count 0 and minScaleValue at CountToAchieve, and any count above that
 * stays at the smallest size.
 */
using DG.Tweening;
using Selririx.Framework;
using Selririx.Pocoran.Managers.Outing;
using UniRx;
using UnityEngine;

namespace Selririx.Pocoran.Controller
{
    /// <summary>
    /// サイズ変更を管理するコンポーネント.
    /// </summary>
    public class RaidScaleComponent : CustomMonoBehaviour
    {
        /// <summary>
        /// 最終限界倍率.
        /// </summary>
        [SerializeField]
        private float minScaleValue = 0.2f;

        /// <summary>
        /// 最大限界倍率(反動).
        /// </summary>
        [SerializeField]
        private float maxPunchScale = -0.2f;

        /// <summary>
        /// 反動のトゥイーナー.
        /// </summary>
        private Tweener punchTweener;

        /// <summary>
        /// 初期化処理.
        /// </summary>
        public void Start()
        {
            var raidController = GetComponent<RaidBaseController>();
            var raidCollider = raidController.RaidCollider;
            var max = raidController.CountToAchieve;

            // 最小倍率から二次関数の係数を定める. c = (minScaleValue - 1) / max^2
            var coefficient = (minScaleValue - 1) / (max * max);

            // 反動を実装.
            raidController.OnTapAsObservable.Where(_ => punchTweener == null || !punchTweener.IsPlaying())
                .Subscribe(_ =>
                {
                    // A new punch starts only when none is playing, so quick taps do not stack
                    // tweens; the punch is maxPunchScale times the current y scale, e.g. -0.2 ×
                    // 0.6 = -0.12.
                    var currentScale = this.transform.localScale;
                    var punch = new Vector3(0, maxPunchScale * currentScale.y);
                    punchTweener = transform.DOPunchScale(punch, 0.4f, 1, 1);
                });
            
            raidController.CurrentCount.Subscribe(x =>
            {
                if (x > max) x = max;

                // With minScaleValue 0.2 and max 10, the coefficient is -0.008: count 5 gives 0.8
                // and count 10 gives 0.2.
                var scale = coefficient * x * x + 1f;
                var newScale =  new Vector3(scale, scale, 1f);
                transform.localScale = newScale;
               
                // コライダーの大きさも変更する.
                raidCollider.bounds.Expand(newScale);
            }).AddTo(this.gameObject);
        }
    }
}

/*
 * Runs a point task that the player must walk up to. The player's character plays a one-shot
 * animation, and when it ends, only the client that owns that player reports success. At the same
 * time, an optional particle effect plays at an offset on the task object and removes itself once
 * none of its particle systems is alive.
 */
using UnityEngine;
using Selririx.Pocoran.Controllers;
using System;
using Selririx.Pocoran.Utils;
using UniRx;
using System.Linq;
using Selririx.Pocoran.Controllers.Quest;
using Spine.Unity;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Model;

namespace Selririx.Pocoran.Controller
{
    /// <summary>
    /// 何もしないタスク
    /// </summary>
	public class SimplePointTaskObjectController : SceneTaskObjectBaseController
	{
        /// <summary>
        /// 起動時実行なし
        /// </summary>
        public override bool RequiredStart
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// キャンセル不可
        /// </summary>
        public override bool Cancellation
        {
            get
            {
                return false;
            }
        }
        /// <summary>
        /// 近づくことが必要
        /// </summary>
        public override bool IsMoveNecessary
        {
            get
            {
                return true;
            }
        }
        [SerializeField]
        private GameObject particlePrefab;
        [SerializeField]
        private Vector3 particlePointOffset;
        [SerializeField]
        private string playerAnimation = "Poi";
        [SerializeField]
        private string successStatusValue = "accomplished";
        [SerializeField]
        private float delay;

        /// <summary>
        /// タスク実行
        /// </summary>
        protected override void PlayAnimation(OutingPlayerController player, ParticipationInfo participationInfo, bool inplay)
        {
            //プレイヤーが終了条件の動作
            player.SkeletonAnimation.SetAnimationEx(playerAnimation, false, () => {

                // Only the client that owns this player sends the finish notification; other
                // clients only play the animation.
                if (player.photonView.isMine)
                {
                    // The first tick comes after delay seconds, and FinishNotify is called again
                    // every delay seconds until OnFinishTaskAsObservable emits and ends the
                    // subscription.
                    Observable.Interval(TimeSpan.FromSeconds(delay))
                        .TakeUntil(OnFinishTaskAsObservable)
                        .Subscribe(_ =>
                        {
                            FinishNotify(true, successStatusValue);
                        });
                }
            });

            ParticleSystem[] particles = null;

            //パーティクル再生
            if (particlePrefab != null)
            {
                GameObject particleInstance = Instantiate(particlePrefab);
                // The offset is written while the instance has no parent, and SetParent with false
                // keeps local values, so the offset ends up relative to this task object.
                particleInstance.transform.localPosition = particlePointOffset;
                particleInstance.transform.SetParent(transform, false);
                particles = particleInstance.GetComponentsInChildren<ParticleSystem>();
                particles.ToList().ForEach(p => p.Play());
                // All is true for an empty array, so a prefab without particle systems is
                // destroyed as soon as the condition is checked.
                CoroutineCommon.WaitForCondition(() => particles.All(p => !p.IsAlive()), () =>
                {
                    Destroy(particleInstance);
                });
            }

        }
	}
}

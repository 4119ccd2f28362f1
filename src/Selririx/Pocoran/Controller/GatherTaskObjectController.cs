/*
 * Runs a gather task where each participant plays a gather animation until the task is achieved.
 * Achieved participants then play the optional achieved sequence and a success animation chosen by
 * PrizeGroupCode. The client whose photonView is mine syncs success, and that sync is resent every
 * 4 seconds until the task's finish event. OnTaskSuccess completes after a configurable delay, and
 * SetColor tints the Spine skeleton when one is assigned.
 */
using System;

using UnityEngine;
using Selririx.Framework;
using UniRx;
using UniLinq;
using Selririx.Pocoran.Controllers;
using Selririx.Pocoran.Managers.Outing;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Util;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Controllers.Quest;

using Spine;

namespace Selririx.Pocoran.Controller
{
    public class GatherTaskObjectController : SceneTaskObjectBaseController
    {
        [SerializeField]
        string playerGatherAnimation = "ComeOn";

        [SerializeField]
        string playerNormalSuccessAnimation = "Glad";

        [SerializeField]
        string playerRareSuccessAnimation = "Glad";

        [SerializeField]
        string playerSuperRareSuccessAnimation = "Glad";

        /// <summary>
        /// Played when the task is achieved; when null, the success animation and a direct
        /// FinishNotify happen immediately instead.
        /// </summary>
        [SerializeField]
        string[] playerAchievedAnimations;

        /// <summary>
        /// Seconds OnTaskSuccess waits before calling onComplete.
        /// </summary>
        [SerializeField]
        float delay = 0;

        [SerializeField]
        Vector3 adventPointOffset;

        [SerializeField]
        SkeletonAnimation sk;

        /// <summary>
        /// The advent point is this object's position moved by adventPointOffset.
        /// </summary>
        public override Vector3 AdventPoint => transform.position + adventPointOffset;

        public override bool IsAnimationClear { get { return false; } }

        public override void SetCurrentActionPoint(Vector3 worldPos)
        {
            OutingPlayerController player = SingletonMonoBehaviour<OutingPlayerManager>.Instance.PlayerController;
            // Picks the action point nearest the local player, or nearest worldPos when there is
            // no player, and passes the current participants' join indices along.
            actionPoints.SetCurrentByNearest(player == null ? worldPos : player.CurrentPosition, ParticipationInfoList.Select(x => x.JoinIndex).ToArray());
        }

        public override void OnTaskSuccess(Action onComplete)
        {
            Observable.Timer(TimeSpan.FromSeconds(delay)).Subscribe(_ => onComplete());
        }

        protected override void PlayAnimation(OutingPlayerController player, ParticipationInfo participationInfo, bool inplay)
        {
            // Once achieved, a player joining in play enters the achieved sequence alone, while
            // otherwise every participant with a controller starts it.
            if (IsAchieved()) // 終了時
            {
                if (inplay)
                {
                    JoinAchievedAnimations(player);
                }
                else
                {
                    participationInfoList.ForEach(x =>
                    {
                        var p = x.GetPlayerController();
                        if (p != null)
                        {
                            SetAchievedAnimations(p);
                        }
                    });
                }

                return;
            }

            JoinAnimation(player, playerGatherAnimation, true, () =>
            {
                // The gather animation ends by checking again, so a task achieved while it played
                // moves straight into the achieved animations.
                if (IsAchieved()) // 開始時
                {
                    SetAchievedAnimations(player);
                }
            });
        }

        /// <summary>
        /// 完了時のアニメーションを再生開始
        /// </summary>
        void SetAchievedAnimations(OutingPlayerController player)
        {
            if (playerAchievedAnimations != null)
            {
                var skeleton = player.SkeletonAnimation;
                var trackEntry = skeleton.SetAnimations(skeleton.GetAnimations(playerAchievedAnimations));

                // The value returned by SetAnimations is used as the wait in seconds; the timer
                // stops if the manekin switches and is bound to this object's lifetime.
                Observable.Timer(TimeSpan.FromSeconds(trackEntry)).TakeUntil(player.OnSwitchManekinAsObservable).SubscribeWithState(player, (_, p) =>
                {
                    SetSuccessAnimation(player);

                    if (p.photonView.isMine)
                    {
                        FinishNotifySync(true);
                    }
                }).AddTo(gameObject);
            }
            else
            {
                SetSuccessAnimation(player);
                // Without achieved animations the notify is sent directly with "accomplished", not
                // through the photonView ownership check.
                FinishNotify(true, "accomplished");
            }
        }

        void JoinAchievedAnimations(OutingPlayerController player)
        {
            // Joins the achieved sequence at 0 and only plays the success animation afterwards;
            // this path sends no notify.
            var trackEntry = JoinAnimations(player, 0, playerAchievedAnimations);
            Observable.Timer(TimeSpan.FromSeconds(trackEntry)).TakeUntil(player.OnSwitchManekinAsObservable).SubscribeWithState(player, (_, p) =>
            {
                SetSuccessAnimation(p);
            }).AddTo(gameObject);
        }

        void SetSuccessAnimation(OutingPlayerController player)
        {
            switch (PrizeGroupCode)
            {
                case 1:
                    player.SetAnimation(playerNormalSuccessAnimation);
                    break;
                case 2:
                    player.SetAnimation(playerRareSuccessAnimation);
                    break;
                case 3:
                    player.SetAnimation(playerSuperRareSuccessAnimation);
                    break;
                default:
                    // Codes other than 1 to 3 fall back to the normal success animation.
                    player.SetAnimation(playerNormalSuccessAnimation); // エラー回避用
                    break;
            }
        }

        public override void FinishNotifySync(bool isSuccess)
        {
            // Besides the immediate send below, the notify repeats at 4, 8, 12 s and so on until
            // OnFinishTaskAsObservable fires.
            Observable.Interval(TimeSpan.FromSeconds(4)).TakeUntil(OnFinishTaskAsObservable).Subscribe(_ =>
           {
               base.FinishNotifySync(isSuccess);
           });

            base.FinishNotifySync(isSuccess);
        }

        public override void SetColor(Color color, int index = 0)
        {
            if (sk != null)
            {
                // With a Spine skeleton assigned, the whole skeleton is tinted and the index is
                // ignored.
                sk.skeleton.SetColor(color);
            }
            else
            {
                base.SetColor(color, index);
            }
        }
    }
}

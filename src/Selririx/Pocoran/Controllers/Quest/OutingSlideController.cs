/*
 * Plays the sliding animation for a player on the slide and announces when it ends; cancelling is
 * not allowed. Only the client whose participation IsMine plays and reports, and for anyone else
 * PlayAnimation does nothing.
 */
using UnityEngine;
using Selririx.Framework;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Managers.Outing;
using System;
using Photon;
using UniRx;
using Selririx.Pocoran.Triggers;

using Selririx.Pocoran.Controller;
using Selririx.Pocoran.Controllers.Outing;

namespace Selririx.Pocoran.Controllers.Quest
{
    public class OutingSlideController : NonTaskObjectBaseController
    {
        public string playerAnimationKey = "SlidingBed";
        /// <summary>
        /// Static, so all slide instances share one finish stream; each value sent is the slide
        /// that finished.
        /// </summary>
        private static readonly Subject<NonTaskObjectBaseController> onFinish = new Subject<NonTaskObjectBaseController>();
        public override IObservable<NonTaskObjectBaseController> OnFinishAsObservable
        {
            get
            {
                return onFinish.AsObservable();
            }
        }

        public override bool Cancellation
        {
            get
            {
                return false;
            }
        }

        protected override void PlayAnimation(OutingPlayerController playerController, ParticipationInfo participationInfo, bool inplay)
        {
            if (participationInfo.IsMine)
            {
                // The finish is sent from the completion callback of the non-looping slide
                // animation.
                playerController.SetAnimationKeySync(playerAnimationKey, false, () =>
                {
                    onFinish.OnNext(this);
                }, false);
            }
        }
    }
}

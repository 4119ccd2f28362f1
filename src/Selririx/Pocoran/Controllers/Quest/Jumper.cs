/*
 * A quest object that makes the local player jump to the current end point and reports finish
 * after a fixed time. The action point is always set to the player's current position. Only the
 * owning client starts the move, which is sent to all clients through Photon with the Jump
 * animation. onFinish then fires total seconds later.
 */
using System;
using UnityEngine;
using UniRx;
using Selririx.Pocoran.Controllers.Outing;
using Selririx.Pocoran.Managers.Outing;
using Selririx.Framework;

namespace Selririx.Pocoran.Controllers.Quest
{
    /// <summary>
    /// ジャンプさせる
    /// </summary>
    public class Jumper : NonTaskObjectBaseController
    {
        private Subject<NonTaskObjectBaseController> onFinish = new Subject<NonTaskObjectBaseController>();
        public override IObservable<NonTaskObjectBaseController> OnFinishAsObservable { get { return this.onFinish; } }

        public override bool Cancellation { get { return false; } } 

        public override bool IsAnimationClear { get { return false; } }


        [SerializeField]
        private string anime = "Jump";

        [SerializeField]
        private float total = 1.848f;
        [SerializeField]
        private float wait = 0.726f;
        [SerializeField]
        private float jump = 0.66f;

        public override void SetCurrentActionPoint(Vector3 worldPos)
        {
            // worldPos is ignored; the player's own current position is used instead.
            actionPoints.SetCurrent(OutingPlayerManager.Instance.PlayerController.CurrentPosition);
        }

        protected override void PlayAnimation(OutingPlayerController player, ParticipationInfo participationInfo, bool inplay)
        {
            // Runs only for the local player when inplay is false; otherwise nothing here emits
            // onFinish.
            if (!(player.photonView.isMine && !inplay)) return;
            player.MoveToIgnoreNavMeshSync(GetCurrentEndPoint(), anime, false, jump, wait, 0, PhotonTargets.All);
            // The finish is timed by total alone (1.848 seconds by default), whatever the jump or
            // wait values are.
            Observable.Timer(TimeSpan.FromSeconds((double)total)).Subscribe(time =>
            {
                this.onFinish.OnNext(this);
            });
        }
    }
}

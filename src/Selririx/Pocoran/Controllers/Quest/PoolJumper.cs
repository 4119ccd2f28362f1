/*
 * Runs a timed jumping quest in which the player hops across a fixed sequence of points and must
 * tap after each hop's success threshold to continue. OnTaskStart hides the escape object, shows a
 * message and a countdown, then calls Jump(0), which chains itself one step at a time through
 * timers. While a hop is in progress, OnUpdateTrigger listens to the player's Spine animation
 * events to play point-bounce and splash effects for the current step. FinishJump ends the run
 * with either a celebration or a fall and a return to startPos, then reports the result through
 * FinishNotify.
 */
using System.Linq;
using Selririx.Pocoran.Controller;
using Selririx.Pocoran.Triggers;
using UniRx;
using UnityEngine;

namespace Selririx.Pocoran.Controllers.Quest
{
    public class PoolJumper : TaskObjectBaseController
    {
        /// <summary>
        /// Per-hop settings: Point is the target whose animation bounces, Splash is its splash
        /// effect, Anime is the player animation, Total is the seconds before the hop is judged,
        /// and Success is the minimum seconds after the hop starts for a tap to count.
        /// </summary>
        [System.Serializable]
        private class Step
        {
            public Animation Point;
            public Animation Splash;
            public string Anime;
            public float Total;
            public float Wait;
            public float Jump;
            public float Land;
            public float Success;
        }

        [SerializeField]
        private GameObject escape;

        /// <summary>
        /// The last entry's Success of zero does not matter, because the final step advances
        /// whether or not the player taps.
        /// </summary>
        [SerializeField]
        private Step[] steps = new Step[]
        {
            new Step { Anime = "Jump_Hop_First", Total = 1.782f, Wait = 0.891f, Jump = 0.627f, Land = 1.518f, Success = 0.891f },
            new Step { Anime = "Jump_Step", Total = 1.056f, Wait = 0.198f, Jump = 0.594f, Land = 0.792f, Success = 0.325f },
            new Step { Anime = "Jump_Hop", Total = 1.056f, Wait = 0.198f, Jump = 0.594f, Land = 0.792f, Success = 0.45f },
            new Step { Anime = "Jump_Step", Total = 1.056f, Wait = 0.198f, Jump = 0.594f, Land = 0.792f, Success = 0.575f },
            new Step { Anime = "Jump_Hop", Total = 1.056f, Wait = 0.198f, Jump = 0.594f, Land = 0.792f, Success = 0.7f },
            new Step { Anime = "Jump_Step_End", Total = 1.5f, Wait = 0.198f, Jump = 0.522f, Land = 0.72f, Success = 0.0f },
        };

        /// <summary>
        /// Per-hop state that Jump resets on every hop; the click handler and the Spine event
        /// handler read and write it while the hop runs.
        /// </summary>
        Step step;
        int stepIdx;
        string trigger;
        float jumpStartTime;
        bool isJumpSuccess;
        bool isPlayedBoundEnd;
        bool isPlayedSplash;

        /// <summary>
        /// Set by FinishJump and read by AdventPoint.
        /// </summary>
        bool isTaskSuccess;

        [SerializeField]
        private long requiredQuestId = 102011;

        public override bool RequiredStart { get { return false; } }

        public override bool Cancellation { get { return false; } }

        public override long RequiredQuestId { get { return requiredQuestId; } }

        [SerializeField]
        private Vector3 startPos = new Vector3(39.57f, -28.74f, 0.0f);
        /// <summary>
        /// After a success this is the last step's point; in every other case it is startPos, which
        /// is also where a failed run puts the player back.
        /// </summary>
        public override Vector3 AdventPoint
        {
            get
            {
                return isTaskSuccess
                    ? steps.Last().Point.transform.position
                    : startPos;
            }
        }

        [SerializeField, Multiline]
        private string startMessage = "着地のタイミングに合わせて\nタップしよう！";

        [SerializeField]
        private float failReturnDelay = 1.0f;
        [SerializeField]
        private float failReturnTime = 0.5f;

        [SerializeField]
        private string landTrigger = "Float_Down";

        [SerializeField]
        private string splashTrigger = "Ikepocha";

        /// <summary>
        /// Only Spine event strings listed here are stored in trigger; any other event leaves the
        /// previous value in place.
        /// </summary>
        [SerializeField]
        private string[] triggers = new string[] { "Float_Down", "Ikepocha" };

        [SerializeField]
        private string boundStartAnime = "jumpFloat_move_up";
        [SerializeField]
        private string boundEndAnime = "jumpFloat_move_down";
        [SerializeField]
        private string jumpFailAnime = "Jump_FallDown";
        [SerializeField]
        private string splashAnime = "splash";

        [SerializeField]
        private string taskSuccessAnime = "Glad";

        public Managers.Outing.OutingPlayerManager PlayerManager { get { return Selririx.Framework.SingletonMonoBehaviour<Managers.Outing.OutingPlayerManager>.Instance; } }

        public OutingPlayerController Player { get { return PlayerManager.PlayerController; } }

        public Managers.CameraMoveManager Camera { get { return Selririx.Framework.SingletonMonoBehaviour<Managers.CameraMoveManager>.Instance; } }

        /// <summary>
        /// The manekin check stays paused until OnTaskEnd restarts it, and jumping only begins
        /// after the message callback runs and the three-count finishes.
        /// </summary>
        public override void OnTaskStart()
        {
            IsParticipating = true;

            isTaskSuccess = false;

            escape.SetActive(false);

            PlayerManager.EndSwitchManekinCheck();

            Player.Turn(steps[0].Point.transform.position);

            OutingMessenger.Message(startMessage, () =>
            {
                Camera.FixPlayer(true, Player);
                OutingMessenger.CountDown(3, () =>
                {
                    Jump(0);
                });
            });
        }

        private void Jump(int stepIdx)
        {
            this.stepIdx = stepIdx;

            if (stepIdx < steps.Length)
            {
                step = steps[stepIdx];

                // Cleared before subscribing so that an event from the previous hop cannot replay
                // the bound or splash effects on this step.
                trigger = string.Empty;
                jumpStartTime = Time.time;
                isJumpSuccess = false;
                isPlayedBoundEnd = false;
                isPlayedSplash = false;

                Player.SkeletonAnimation.state.Event += OnUpdateTrigger;

                // Only the first click of each hop is judged. With step 1 (Success 0.325), a tap
                // at 0.3s sets false and fails the run, while a tap at 0.4s sets true; if there is
                // no tap, the flag stays false.
                var clicker = this.OnInputMouseClickAsObservable().FirstOrDefault()
                    .Subscribe(p =>
                    {
                        isJumpSuccess = Time.time - jumpStartTime >= step.Success;
                    });

                // The point being left plays its upward bounce as the player takes off from it.
                if (stepIdx >= 1)
                {
                    steps[stepIdx - 1].Point.Play(boundStartAnime);
                }

                Player.MoveToIgnoreNavMeshSync(step.Point.transform.position, step.Anime, false, step.Jump, step.Wait, 0);

                Observable.Timer(System.TimeSpan.FromSeconds(step.Total))
                    .Subscribe(t =>
                    {
                        // Unsubscribing here is required because the next Jump subscribes again,
                        // and otherwise the handler would fire twice.
                        Player.SkeletonAnimation.state.Event -= OnUpdateTrigger;

                        if (clicker != null) clicker.Dispose();

                        // With six steps, index 5 always advances to Jump(6), which falls through
                        // to FinishJump(true).
                        if (isJumpSuccess || stepIdx >= steps.Length - 1)
                        {
                            Jump(++stepIdx);
                        }
                        else
                        {
                            step.Point.Play(boundStartAnime);
                            FinishJump(false);
                        }
                    });
            }
            else
            {
                FinishJump(true);
            }
        }

        private void OnUpdateTrigger(Spine.AnimationState state, int track, Spine.Event e)
        {
            if (triggers.Any(t => t == e.String))
            {
                trigger = e.String;
            }

            // The else-if with its flags lets each effect play at most once per hop, even when the
            // same event fires again.
            if (trigger == landTrigger && !isPlayedBoundEnd)
            {
                isPlayedBoundEnd = true;
                step.Point.Play(boundEndAnime);
            }
            else if (trigger == splashTrigger && !isPlayedSplash)
            {
                isPlayedSplash = true;
                step.Splash.gameObject.SetActive(true);
                step.Splash.Play(splashAnime);

                // The splash object is hidden again once its clip length has passed.
                Observable.Timer(System.TimeSpan.FromSeconds(step.Splash.clip.length))
                    .Subscribe(t =>
                    {
                        step.Splash.gameObject.SetActive(false);
                    });
            }
        }

        private void FinishJump(bool isTaskSuccess)
        {
            this.isTaskSuccess = isTaskSuccess;

            if (isTaskSuccess)
            {
                Player.SetAnimationKeyExSync(taskSuccessAnime, false, () =>
                {
                    escape.SetActive(true);
                    Player.SetAnimationKeySync(Player.StandAnimation.motion, true);
                    FinishNotify(isTaskSuccess, "accomplished");
                });
            }
            else
            {
                // Resubscribing during the fall animation lets its events play the current step's
                // landing or splash effects. The flags still hold their values from the hop, so an
                // effect that already played does not repeat.
                Player.SkeletonAnimation.state.Event += OnUpdateTrigger;

                Player.SetAnimationKeyExSync(jumpFailAnime, false, () =>
                {
                    Player.SkeletonAnimation.state.Event -= OnUpdateTrigger;

                    // Once failReturnDelay has passed, the camera moves back and the position is
                    // set for all Photon targets. Both outcomes report through FinishNotify with
                    // the same "accomplished" key, and only the bool differs.
                    Observable.Timer(System.TimeSpan.FromSeconds(failReturnDelay))
                        .Subscribe(t =>
                        {
                            Camera.MoveOnPlayer(startPos, failReturnTime);
                            Player.SetPositionSync(startPos, PhotonTargets.All);
                            Player.SetAnimationKeySync(Player.StandAnimation.motion, true);
                            FinishNotify(isTaskSuccess, "accomplished");
                        });
                });
            }
        }

        /// <summary>
        /// No cleanup is done here; the callback is invoked straight away.
        /// </summary>
        public override void OnTaskFail(System.Action onComplete)
        {
            onComplete();
        }

        /// <summary>
        /// Reverses what OnTaskStart set up: the participation flag, the fixed camera and the
        /// paused manekin check.
        /// </summary>
        public override void OnTaskEnd()
        {
            IsParticipating = false;

            Camera.FixPlayer(false);

            PlayerManager.RestartSwitchManekinCheck();
        }
    }
}

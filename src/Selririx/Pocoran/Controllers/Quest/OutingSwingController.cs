/*
 * Runs a swing object with several seats; each entry of items pairs a collider, the seat's Spine
 * skeletons and a renderer. An entry's position in items matches an action point index. Pointer
 * down on a seat collider selects that seat's action point, and pointer down and up tint its
 * skeletons. PlayAnimation loops the player's swing and the seat's swing2; for the local player,
 * the next mouse click picks a slip or jump ending from the latest Spine event, then announces the
 * finish. When a participant leaves, that seat's skeletons return to looping swing1.
 */
using UnityEngine;
using System.Linq;
using Selririx.Framework;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Managers.Outing;
using System;
using Photon;
using UniRx;
using UniRx.Triggers;
using Selririx.Pocoran.Triggers;

using Selririx.Pocoran.Controller;
using Selririx.Pocoran.Controllers.Outing;

namespace Selririx.Pocoran.Controllers.Quest
{
    [Serializable]
    public class OutingSwingData {
        public Collider2D collider;
        public SkeletonAnimation[] skeletonAnimations;
        public MeshRenderer renderer;
    }
    public class OutingSwingController : NonTaskObjectBaseController
    {
        [SerializeField]
        private OutingSwingData[] items;
        /// <summary>
        /// Static, so every swing instance shares one finish stream and subscribers on any swing
        /// receive finishes from all of them.
        /// </summary>
        private static readonly Subject<NonTaskObjectBaseController> onFinish = new Subject<NonTaskObjectBaseController>();
        /// <summary>
        /// String of the latest Spine event on the local player's skeleton; cleared at the start of
        /// each local play, and null means no event has arrived yet.
        /// </summary>
        private string animationTrigger = null;
        public string swing1Animation = "swing1";
        public string swing2Animation = "swing2";
        public string playerSwing1AnimationKey = "Swing1";
        public string playerSwing2AnimationKey = "Swing2";
        public string slipTrigger = "slip";
        public string normalTrigger = "normal";
        public string rareTrigger = "rare";
        public string sRareTrigger = "srare";
        public string slipAnimationKey = "Swing3_Slip";
        public string jumpNormalAnimationKey = "Swing3_Jump_Normal";
        public string jumpRareAnimationKey = "Swing3_Jump_Rare";
        public string jumpSRareAnimationKey = "Swing3_Jump_Srare";

        public override IObservable<ActionPoint> OnTapAsObservalbe
        {
            get
            {
                // Built once and cached: each seat's pointer-down stream is tagged with the seat's
                // position in items, the streams are merged, and each tap selects and returns that
                // seat's action point.
                if (onTapAsObservable == null)
                {
                    onTapAsObservable = items.Select((x, index) =>
                    {
                        return GetOrAddComponent<ObservablePointerDownTrigger>(x.collider.gameObject).OnPointerDownAsObservable()
                            .Select(_ => index);
                    }).Merge().Select(index =>
                    {
                        SetCurrentActionPoint(index);
                        return GetCurrentActionPoint();
                    });
                }
                return onTapAsObservable;
            }
        }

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

        protected override void Awake()
        {
            base.Awake();
            OnDecreaseParticipationAsObservable().Subscribe(participationInfo =>
            {
                // JoinIndex is used directly as a position in items, so it must fall within the
                // array.
                var i = items[participationInfo.JoinIndex];
                var sa = i.skeletonAnimations;
                if (sa != null && sa.Length > 0)
                {
                    foreach (var s in sa)
                    {
                        s.state.SetAnimation(0, swing1Animation, true);
                    }
                }
            });
        }

        private void SetSkeltonColor(OutingSwingData item, Color color)
        {
            var sa = item.skeletonAnimations;
            if (sa != null && sa.Length > 0)
            {
                foreach (var s in sa)
                {
                    s.skeleton.SetColor(color);
                }
            }
        }

        protected override void SetPointerDownEvent()
        {
            // Each seat is tinted on its own: only the pressed seat's skeletons take DonwColor,
            // and on release they take DefaultColor.
            items.Select(x =>
            {
                return GetOrAddComponent<ObservablePointerDownTrigger>(x.collider.gameObject).OnPointerDownAsObservable()
                    .Select(_ => x);
            }).Merge().Subscribe(x =>
            {
                SetSkeltonColor(x, DonwColor);
            });
        }

        protected override void SetPointerUpEvent()
        {
            items.Select(x =>
            {
                return GetOrAddComponent<ObservablePointerUpTrigger>(x.collider.gameObject).OnPointerUpAsObservable()
                    .Select(_ => x);
            }).Merge().Subscribe(x =>
            {
                SetSkeltonColor(x, DefaultColor);
            });
        }

        protected override void PlayAnimation(OutingPlayerController playerController, ParticipationInfo participationInfo, bool inplay)
        {
            var index = participationInfo.actionPoint.index;
            // An index past the end of items returns before any animation or click handling, so no
            // finish is reported for it.
            if (items.Length <= index) return;
            var swingSkeletonAnimations = items[index].skeletonAnimations;
            // Visuals play only while the player is shown; the click handling below runs either
            // way.
            if (playerController.IsShow)
            {
                if (inplay)
                {
                    //動作１からスキップして動作２に行くとき
                    playerController.SkeletonAnimation.SetAnimation(playerSwing2AnimationKey, true);
                    foreach (var s in swingSkeletonAnimations)
                    {
                        s.SetAnimation(swing2Animation, true);
                    }

                }
                else
                {
                    // Normal start: Swing1 plays once, and its completion callback starts the
                    // looping Swing2 on the player and swing2 on every seat skeleton.
                    playerController.SkeletonAnimation.SetAnimation(playerSwing1AnimationKey, false, () =>
                    {
                        playerController.SkeletonAnimation.SetAnimation(playerSwing2AnimationKey, true);
                        foreach (var s in swingSkeletonAnimations)
                        {
                            s.SetAnimation(swing2Animation, true, null);
                            Debug.Log("__apply animation: " + s.gameObject.name);
                        }
                    });
                }
            }

            if (playerController.photonView.isMine)
            {

                animationTrigger = null;
                // Registered here and removed once the click below is handled, so events update
                // animationTrigger only in between.
                playerController.SkeletonAnimation.state.Event += SetTrigger;

                // FirstOrDefault takes only the first click and then completes; AddTo disposes the
                // subscription with this game object.
                this.OnInputMouseClickAsObservable()
                    .FirstOrDefault()
                    .Subscribe(_ =>
                    {
                        var key = slipAnimationKey;
                        // An empty slipAnimationKey skips every ending animation and reports the
                        // finish at once.
                        if (!string.IsNullOrEmpty(key))
                        {
                            // No trigger yet, or the slip trigger, keeps the slip key; normal,
                            // rare and srare pick the matching jump, and any other string also
                            // falls back to slip. For example, a last event string of rare plays
                            // Swing3_Jump_Rare.
                            if (animationTrigger == null || animationTrigger.Equals(slipTrigger))
                            {

                            }
                            else if (animationTrigger.Equals(normalTrigger))
                            {
                                key = jumpNormalAnimationKey;
                            }
                            else if (animationTrigger.Equals(rareTrigger))
                            {
                                key = jumpRareAnimationKey;
                            }
                            else if (animationTrigger.Equals(sRareTrigger))
                            {
                                key = jumpSRareAnimationKey;
                            }

                            // The finish is reported when the ending animation completes.
                            playerController.SetAnimationKeySync(key, false, () =>
                            {
                                onFinish.OnNext(this);
                            }, false);
                        }
                        else
                        {
                            onFinish.OnNext(this);
                        }
                        //スイングアクション終了した時点でトリガーを解除する
                        playerController.SkeletonAnimation.state.Event -= SetTrigger;


                    }).AddTo(gameObject);
            }
        }

        public override int GetSortingOrder(int index = 0)
        {
            if (items.Length > index)
            {
                var r = items[index].renderer;
                if (r != null)
                {
                    return r.sortingOrder;
                }
            }
            // Fallback when there is no seat at index or it has no renderer. The cast truncates y
            // before scaling, so y = 2.5 gives -200 and y = -1.7 gives 100, drawing lower objects
            // in front.
            return -(int)transform.position.y * 100;
        }

        private void SetTrigger(Spine.AnimationState state, int trackIndex, Spine.Event e)
        {
            Debug.Log("SWING_EVENT " + e.String);
            // Each event overwrites the previous one, so only the last event before the click
            // counts.
            animationTrigger = e.String;
        }
    }
}

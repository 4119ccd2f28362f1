/*
 * Runs a fishing task shared over Photon, where the first entry in participationInfoList casts the
 * rod and later participants help pull. The lead's animations and the rod's calls are chosen by
 * PrizeGroupCode: 1 is normal, 2 is rare and 3 is super rare. After the end animation starts, a
 * timer plays a cheer on the other visible participants and, for the owning client, syncs success.
 * One rod object is created lazily, attached to the lead player's manekin, and disabled or
 * destroyed when that player leaves, hides the manekin or Photon disconnects. On success, the
 * first obtained item's sprite is loaded and handed to the rod before onComplete runs.
 */
using System;

using UnityEngine;
using UniRx;

using Selririx.Framework;
using Selririx.Pocoran.Controllers;
using Selririx.Pocoran.Controllers.Quest;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Managers.Outing;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Util;
using UnityEngine.Rendering;

namespace Selririx.Pocoran.Controller
{
    public class FishingTaskObjectController : SceneTaskObjectBaseController
    {
        [SerializeField]
        string fishingRodSkin;

        [SerializeField]
        string throwAnimation = "Fishing1_Throw";

        [SerializeField]
        string normalHitAnimation = "Fishing2_NormalHit";

        [SerializeField]
        string normalEndAnimation = "Fishing3_NormalEnd";

        [SerializeField]
        string rareHitAnimation = "Fishing2_RareHit";

        [SerializeField]
        string rareEndAnimation = "Fishing3_RareEnd";

        [SerializeField]
        string superRareHitAnimation = "Fishing2_SuperRareHit";

        [SerializeField]
        string superRareEndAnimation = "Fishing3_SuperRareEnd";

        [SerializeField]
        string failAnimation = "Fishing4_Stop";

        [SerializeField]
        string helpPullAniamtion = "Fishing_Help_Pull";

        [SerializeField]
        string joinPlayerSuccessAnimation = "Glad";

        [SerializeField]
        float normalTriggerTime = 0.6f;

        [SerializeField]
        float rareTriggerTime = 5.7f;

        [SerializeField]
        float superRareTriggerTime = 5.7f;

        /// <summary>
        /// Photon owner ID of the player whose manekin currently holds the rod; set in
        /// CheckFishingRodInstance and matched against leaving participants in Initialize.
        /// </summary>
        int attchedPhotonPlayerId;

        /// <summary>
        /// Pending success timer, kept so OnTaskFail can cancel it; starts as Disposable.Empty so
        /// disposing it before any timer exists does nothing.
        /// </summary>
        IDisposable successTriggerDisposable = Disposable.Empty;

        /// <summary>
        /// Watches the rod holder's manekin switch; it is dropped when that holder leaves or Photon
        /// disconnects so it cannot act on the rod later.
        /// </summary>
        IDisposable switchManekinDisposable = Disposable.Empty;

        /// <summary>
        /// Stays null until the first lead-participant PlayAnimation call, and every use below
        /// depends on that call having happened.
        /// </summary>
        FishingRodController fishingRodInstance;

        public override bool HasCommonRecastTime { get { return true; } }

        public override bool IsAnimationClear { get { return false; } }

        public override void Initialize(Transform parent, FieldObject fieldObject, MappedFieldObject mappedFieldObject)
        {
            base.Initialize(parent, fieldObject, mappedFieldObject);

            // 参加プレイヤー退出
            OnDecreaseParticipationAsObservable().Where(info => info.photonPlayer.ID == attchedPhotonPlayerId).Subscribe(info =>
            {
                // Only the departure of the participant holding the rod reaches here; the rod is
                // disabled against this object's transform and the manekin watch is stopped.
                fishingRodInstance.Disable(transform);
                switchManekinDisposable.Dispose();
            });

            // タスク失敗
            OnFinishTaskAsObservable.Where(result => !result.IsSuccess && fishingRodInstance != null).Subscribe(_ => fishingRodInstance.Fail());

            // FirstOrDefault makes this run for the first disconnect only; if no rod was ever
            // created there is nothing to tear down.
            SingletonMonoBehaviour<PhotonManager>.Instance.OnDisconnectedFromPhotonObservable.FirstOrDefault().Subscribe(_ =>
            {
                if (fishingRodInstance == null)
                {
                    return;
                }
                fishingRodInstance.Destroy();
                switchManekinDisposable.Dispose();
            });
        }

        /// <summary>
        /// Left empty, so this task sets up no pointer-down event.
        /// </summary>
        protected override void SetPointerDownEvent()
        {

        }

        /// <summary>
        /// Left empty, so this task sets up no pointer-up event.
        /// </summary>
        protected override void SetPointerUpEvent()
        {

        }

        /// <summary>
        /// The given position becomes the current point as an unreachable one rather than being
        /// matched to a stored point.
        /// </summary>
        public override void SetCurrentActionPoint(Vector3 worldPos)
        {
            actionPoints.SetUnreachableCurrent(worldPos);
        }

        /// <summary>
        /// With no participants the base join point is used; otherwise the link point indexed by
        /// the count, so with 2 participants a newcomer gets link point 2.
        /// </summary>
        public override Vector3 GetCurrentJoinPoint()
        {
            var cnt = GetParticiptaionCount();
            return cnt > 0 ? GetLinkJoinPoint(cnt) : base.GetCurrentJoinPoint();
        }

        /// <summary>
        /// The count is reduced by one here, so with 3 participants link point 2 is used, while
        /// with 1 or 0 participants the base point is returned.
        /// </summary>
        public override Vector3 GetWorldJoinPoint(ActionPoint actionPoint)
        {
            var cnt = GetParticiptaionCount() - 1;
            return cnt > 0 ? GetLinkJoinPoint(cnt) : base.GetWorldJoinPoint(actionPoint);
        }

        /// <summary>
        /// An unreachable point at this object's position is created on demand, so callers get a
        /// current point even before one was set.
        /// </summary>
        public override ActionPoint GetCurrentActionPoint()
        {
            if (actionPoints.Current == null)
            {
                actionPoints.SetUnreachableCurrent(transform.position);
            }
            return actionPoints.Current;
        }

        /// <summary>
        /// The success display waits on FieldTaskManager's end result for this instance; with no
        /// result, no item or no rod, onComplete runs at once, otherwise the rod shows the catch
        /// and calls onComplete itself.
        /// </summary>
        public override void OnTaskSuccess(Action onComplete)
        {
            var rs = SingletonMonoBehaviour<FieldTaskManager>.Instance.GetEndResult(InstanceId);
            if (rs == null)
            {
                onComplete();
                return;
            }

            rs.FirstOrDefault().Subscribe(x =>
            {
                if (x == null)
                {
                    onComplete();
                    return;
                }

                ItemModelAvailable item = null;

                if (x.obtainedCommodities.Length > 0)
                {
                    item = x.obtainedCommodities[0].GetItemModel<ItemModelAvailable>();
                }

                // Checked after the commodities, so an identified item replaces the commodity item
                // when both lists are non-empty.
                if (x.obtainedIdentifiedItems.Length > 0)
                {
                    item = x.obtainedIdentifiedItems[0].GetMasterData<ItemModelAvailable>();
                }

                if (item == null || fishingRodInstance == null)
                {
                    onComplete();
                    return;
                }


                // The sprite is looked up by the item's bundleId plus "_disp_png".
                SingletonMonoBehaviour<SingleAssetBundleManager>.Instance.Load<Sprite>(item.bundleId + "_disp_png", false).Subscribe(s =>
                {
                    fishingRodInstance.CatchItem(s, onComplete);
                });
            });
        }

        /// <summary>
        /// Plays the stop animation on the local player and cancels any pending success timer, so
        /// no success notify follows a failure.
        /// </summary>
        public override void OnTaskFail(Action onComplete)
        {
            SingletonMonoBehaviour<OutingPlayerManager>.Instance.PlayerController.SetAnimationKeySync(failAnimation, false, null, false);
            successTriggerDisposable.Dispose();
            onComplete();
        }

        public override void CheckHelp()
        {
            if (IsHelp())
            {
                // The help request is raised 3 seconds after IsHelp reports that help is needed.
                Observable.Timer(TimeSpan.FromSeconds(3f)).Subscribe(_ =>
                {
                    onRecievedHelpRequest.OnNext(this);
                });
            }
        }

        /// <summary>
        /// With inplay set, the lead skips the throw: an achieved task goes straight to the end
        /// animation, otherwise the looping hit animation plays through JoinAnimation. Without
        /// inplay the lead throws first and the end follows when the throw animation completes.
        /// </summary>
        protected override void PlayAnimation(OutingPlayerController player, ParticipationInfo participationInfo, bool inplay)
        {

            if (inplay)
            {
                // The lead is the first listed participant, matched by reference or by Photon ID;
                // only the lead holds the rod.
                if (participationInfoList[0] == participationInfo || participationInfoList[0].photonPlayer.ID == participationInfo.photonPlayer.ID)
                {
                    CheckFishingRodInstance(player, participationInfo.actionPoint);

                    if (IsAchieved())
                    {
                        switch (PrizeGroupCode)
                        {
                            case 1:
                                NormalEndInplay(player);
                                break;
                            case 2:
                                RareEndInplay(player);
                                break;
                            case 3:
                                SuperRareEndInplay(player);
                                break;
                        }
                    }
                    else
                    {
                        switch (PrizeGroupCode)
                        {
                            case 1:
                                // The time returned by JoinAnimation is passed to the rod's hit so
                                // the rod and the player's hit animation run together.
                                var inplayNormalHitTime = JoinAnimation(player, normalHitAnimation, true, () => NormalEndInplay(player), 1);
                                fishingRodInstance.NormalHit(inplayNormalHitTime);
                                break;
                            case 2:
                                var inplayRareHitTime = JoinAnimation(player, rareHitAnimation, true, () => RareEndInplay(player), 1);
                                fishingRodInstance.RareHit(inplayRareHitTime);
                                break;
                            case 3:
                                var inplaySuperRareHitTime = JoinAnimation(player, superRareHitAnimation, true, () =>
                                {
                                    // Unlike normal and rare, the super rare end only plays if the
                                    // task is already achieved when the hit animation completes.
                                    if (IsAchieved())
                                    {
                                        SuperRareEndInplay(player);
                                    }
                                }, 1);

                                fishingRodInstance.SuperRareHit(inplaySuperRareHitTime);
                                break;
                        }
                    }
                }
                else if (participationInfoList.Count > 1)
                {
                    // Non-lead participants play the help-pull animation only when at least two
                    // people take part.
                    JoinAnimation(player, helpPullAniamtion, true, null, 0);
                }
            }
            else
            {
                if (participationInfoList[0] == participationInfo || participationInfoList[0].photonPlayer.ID == participationInfo.photonPlayer.ID)
                {
                    CheckFishingRodInstance(player, participationInfo.actionPoint);

                    switch (PrizeGroupCode)
                    {
                        case 1:
                            fishingRodInstance.NormalThrow();
                            player.SetAnimation(throwAnimation, false, () =>
                            {
                                fishingRodInstance.NormalEnd(transform);
                                player.SetAnimation(normalEndAnimation);
                                // IsMine is passed so only the client owning this participation
                                // sends the finish notify; e.g. for code 1 it fires 0.6 s after
                                // the end animation starts.
                                SetSuccessTriggerTimer(normalTriggerTime, participationInfo.IsMine);
                            });
                            break;
                        case 2:
                            fishingRodInstance.RareThrow();
                            player.SetAnimation(throwAnimation, false, () =>
                            {
                                fishingRodInstance.RareEnd(transform);
                                player.SetAnimation(rareEndAnimation);
                                SetSuccessTriggerTimer(rareTriggerTime, participationInfo.IsMine);
                            });
                            break;
                        case 3:
                            fishingRodInstance.SuperRareThrow();
                            player.SetAnimation(throwAnimation, false, () =>
                            {
                                // The super rare hit loops after the throw, and the end animation,
                                // rod end and timer start only once the task is achieved.
                                player.SetAnimation(superRareHitAnimation, true, () =>
                                {
                                    if (!IsAchieved())
                                    {
                                        return;
                                    }
                                    fishingRodInstance.SuperRareEnd(transform);
                                    player.SetAnimation(superRareEndAnimation);
                                    SetSuccessTriggerTimer(superRareTriggerTime, participationInfo.IsMine);
                                });
                            });
                            break;
                    }
                }
                else if (participationInfoList.Count > 1)
                {
                    JoinAnimation(player, helpPullAniamtion, true, () =>
                    {
                        // A helper joining after the task was achieved finishes it from its own
                        // client, since no lead timer would notify for it.
                        if (IsAchieved())
                        {   // IsAchivedされていた時に参加した場合
                            if (participationInfo.IsMine)
                            {
                                FinishNotifySync(true);
                            }
                        }
                    }, 0);
                }
            }
        }

        /// <summary>
        /// The inplay end helpers pass false for isMine, so their timers cheer the helpers but
        /// never send the finish notify.
        /// </summary>
        void NormalEndInplay(OutingPlayerController player)
        {
            player.SetAnimation(normalEndAnimation);
            fishingRodInstance.NormalEnd(transform);
            SetSuccessTriggerTimer(normalTriggerTime, false);
        }

        void RareEndInplay(OutingPlayerController player)
        {
            player.SetAnimation(rareEndAnimation);
            fishingRodInstance.RareEnd(transform);
            SetSuccessTriggerTimer(rareTriggerTime, false);
        }

        void SuperRareEndInplay(OutingPlayerController player)
        {
            player.SetAnimation(superRareEndAnimation);
            fishingRodInstance.SuperRareEnd(transform);
            SetSuccessTriggerTimer(superRareTriggerTime, false);
        }

        void SetSuccessTriggerTimer(float time, bool isMine)
        {
            // Once the timer elapses, each participant other than the host whose controller exists
            // and is shown plays joinPlayerSuccessAnimation; then success is synced only when
            // isMine is true.
            successTriggerDisposable = Observable.Timer(TimeSpan.FromSeconds(time)).Subscribe(_ =>
            {
                foreach (var info in participationInfoList)
                {
                    if (info.photonPlayer.ID == hostPlayer.ID)
                    {
                        continue;
                    }

                    var playerController = info.GetPlayerController();

                    if (playerController != null && playerController.IsShow)
                    {
                        playerController.SetAnimation(joinPlayerSuccessAnimation, false);
                    }
                }

                if (isMine)
                {
                    FinishNotifySync(true);
                }
            });
        }

        /// <summary>
        /// The rod is created once as a child at this object's local origin with the configured
        /// skin. It is attached to the player's manekin unless already attached there, and the
        /// attachment records the holder's ID and a new manekin watch.
        /// </summary>
        void CheckFishingRodInstance(OutingPlayerController player, ActionPoint actionPoint)
        {
            if (fishingRodInstance == null)
            {
                fishingRodInstance = FishingRodController.Create();
                fishingRodInstance.SetSkin(fishingRodSkin);
                fishingRodInstance.transform.SetParent(transform);
                fishingRodInstance.transform.localPosition = Vector3.zero;
            }

            if (fishingRodInstance.IsAttached(player.manekinController))
            {
                return;
            }

            fishingRodInstance.Attach(player.manekinController, player.GetScale());
            fishingRodInstance.SetDirectionAndDownPos(GetDirection(actionPoint));

            attchedPhotonPlayerId = player.photonView.ownerId;

            // One-shot: the first time this player's manekin is hidden while a rod exists, the rod
            // is disabled.
            switchManekinDisposable = player.OnSwitchManekinAsObservable.Where(show => !show).Where(_ => fishingRodInstance != null).FirstOrDefault().Subscribe(_ =>
            {
                if (fishingRodInstance == null)
                {
                    return;
                }

                fishingRodInstance.Disable(transform);
            });
        }
    }
}

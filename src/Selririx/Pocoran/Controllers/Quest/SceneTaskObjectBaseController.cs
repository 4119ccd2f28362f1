/*
 * Base class for networked task objects whose state is shared through a PhotonView. The host
 * starts a task with OnTaskStart, which sends TaskInfoRpc to every client. Each client stores the
 * task data there and adds the host as a participant. Helpers join through OnTaskJoin, which sends
 * AddParticipationRpc. On Initialize, each client also asks the master client for the current
 * state. The master client answers through InitSync, which sends InitRpc to that client alone. A
 * timer ends a task as failed at ExpiredAt unless enough helpers have joined.
 */
using System;
using System.Collections.Generic;
using Selririx.Framework;
using Selririx.Pocoran.Controller;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Managers.Outing;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Util;
using Selririx.Pocoran.Utils;
using UniRx;
using UnityEngine;

namespace Selririx.Pocoran.Controllers.Quest
{
	[RequireComponent(typeof(PhotonView))]
	public abstract class SceneTaskObjectBaseController : TaskObjectBaseController
	{
		[SerializeField] private PhotonView _photonView;
		public PhotonView photonView {
			get {
				// The view is looked up lazily the first time it is needed.
				if (_photonView == null) { _photonView = PhotonView.Get(this); }
				return _photonView;
			}
		}
		public override bool IsSceneObject {
			get { return true; }
		}
		[SerializeField] protected int joinCount;
		protected PhotonPlayer hostPlayer;
		protected Subject<PhotonPlayer> onSpawnNotified;
		
		/// <summary>
        /// ヘルプリクエスト.
        /// お手伝い要請.
        /// </summary>
        protected readonly Subject<SceneTaskObjectBaseController> onRecievedHelpRequest = new Subject<SceneTaskObjectBaseController>();
		public IObservable<SceneTaskObjectBaseController> OnRecievedHelpRequestAsObservable { get { return onRecievedHelpRequest; } }
		public IObservable<PhotonPlayer> OnSpawnNotifiedAsObservable { get { return onSpawnNotified ?? (onSpawnNotified = new Subject<PhotonPlayer>()); } }
        protected IDisposable taskTimerDisposable = Disposable.Empty;


		
		public long AdditionalRequiredItemId { get; private set; }
		

		public int JoinCount { get {return joinCount;} set {joinCount = value;}}
        public PhotonPlayer HostPlayer { get {return hostPlayer;} set {hostPlayer = value;}}
		
		
        public override void Initialize(Transform parent, FieldObject fieldObject, MappedFieldObject mappedFieldObject)
        {
            base.Initialize(parent, fieldObject, mappedFieldObject);

			// The view ID comes from the mapped object ID, so every client that maps the same
			// object uses the same view ID and RPCs reach its counterpart.
			photonView.viewID = (int)mappedFieldObject.mappedFieldObjectId;
			photonView.instantiationId = (int)mappedFieldObject.mappedFieldObjectId;

            // ホストが古くて新規に参加したプレイヤーがホストに自分の情報を伝えなくなったための暫定対処。
			SpawnNotifySync();
        }

        protected override void OnIncrease(OutingPlayerController player, ParticipationInfo participationInfo)
        {
			// JoinCount rises once per added participant, including the host.
			JoinCount++;
        }
        protected override void OnDecrease(OutingPlayerController player, ParticipationInfo participationInfo)
        {
            if (participationInfoList.Count == 0)
            {
                JoinCount = 0;
            }

            int id = participationInfo.photonPlayer.ID;
            // The count drops only while it is above 1, and only for a player who is still in the
            // room and is not the host. For example, with a count of 3, a helper leaving brings it
            // to 2, while the host leaving leaves it at 3.
            if (JoinCount > 1 && 
                PhotonUtil.IsExistPlayer(id) &&
                !IsHost(id))
            {
                JoinCount--;
            }
        }



        protected virtual void SetTaskTimer()
        {
            DateTime currentTime = ApplicationMonoBehaviour<DateTimeManager>.Instance.GetManagedTime();
            // Despite its name, this value is the time remaining until ExpiredAt.
            TimeSpan elapsedTimeSinceStart = ExpiredAt - currentTime;

            // When the timer fires, the task is reported as failed only if it has not been
            // achieved by then.
            taskTimerDisposable = Observable.Timer(elapsedTimeSinceStart)
                                    .Where(_ => !IsAchieved())
                                    .Subscribe(_ => {
                                        FinishNotifySync(false);
                                    });

        }



        public override bool HasRequiredItem()
        {
            // In help mode, an item ID of -1, which TaskInfoSync uses as its default, means no
            // item is required.
            return IsHelp()? AdditionalRequiredItemId != -1 : base.HasRequiredItem();
        }


        public override long GetRequiredItemId()
        {
            return IsHelp()? AdditionalRequiredItemId : base.GetRequiredItemId();
        }



        
        public PhotonPlayer GetHostPlayer()
        {
			// The host is taken here as the first listed participant, which can differ from the
			// hostPlayer field.
			return participationInfoList.Count <= 0? null : participationInfoList[0].photonPlayer;
        }
        public OutingPlayerController GetHostPlayerController()
        {
            if (hostPlayer != null)
            {
                ParticipationInfo hostInfo = participationInfoList.Find(x => x.photonPlayer.ID == hostPlayer.ID);
                if (hostInfo != null) { return hostInfo.GetPlayerController(); }
            }
            return null;
        }



        public virtual bool IsAchieved()
        {
            // One participant is left out of the count. For example, with 2 required helpers, a
            // count of 3 passes, since 3 - 1 = 2. With 0 required, a count of 0 still fails,
            // because -1 < 0.
            return JoinCount - 1 >= AdditionalRequiredNum;
        }

        public virtual bool IsHost()
        {
            return IsHost(PhotonNetwork.player);
        }
        public virtual bool IsHost(PhotonPlayer photonPlayer)
        {
            return IsHost(photonPlayer.ID);
        }
        public virtual bool IsHost(int id)
        {
            return hostPlayer != null && hostPlayer.ID == id;
        }
        public virtual bool IsExistHost()
        {
            return hostPlayer != null && PhotonUtil.IsExistPlayer(hostPlayer);
        }

        public virtual bool IsJoinable()
        {
            return !IsAchieved() && !IsParticipating;
		}

		public virtual void CheckHelp()
		{
			if (IsHelp())
			{
				onRecievedHelpRequest.OnNext(this);
			}
		}

		// ホストが行う
        public override void OnTaskStart(FieldTaskStartingInfo startingInfo)
        {
            // ExpiredAt is set before SetTaskTimer, because the timer's delay is computed from it.
            ExpiredAt = startingInfo.expiredAt;

            // AllViaServer sends the message back to the host as well, so the host fills in its
            // own task data in TaskInfoRpc.
            TaskInfoSync(startingInfo, PhotonTargets.AllViaServer);

            SetTaskTimer();
        }

		// 手伝いが行う
        public virtual void OnTaskJoin(FieldTaskJoiningInfo joiningInfo)
        {
            ExpiredAt = joiningInfo.expiredAt;

            Participate();

            SetTaskTimer();
        }




		// Join以下の関数は基本的にPlayerControllerから操作される.
        protected Vector3 GetLinkJoinPoint(int participationCount)
        {
            // The offset is measured from the first participant's action point, so the list must
            // not be empty. The step is Width × 1.1 along the line from action point to join
            // point. For a direction of (3,4,0), the unit vector is (0.6,0.8,0), and a count of 2
            // gives an offset of (1.32W, 1.76W, 0) before conversion to world space.
            ActionPoint actionPoint = participationInfoList[0].actionPoint;
            Vector3 unitJoinPoint = (actionPoint.joinPoint - actionPoint.actionPoint).normalized;
            Vector3 unitSize = unitJoinPoint * IsometricUtil.Width * 1.1f;
            Vector3 pointDiff = unitSize * participationCount;
			
			return transform.TransformPoint(actionPoint.joinPoint + pointDiff);
        }
		
		protected Vector3 GetHorizontalLinkJoinPoint(int participationCount)
		{
			ActionPoint actionPoint = participationInfoList[0].actionPoint;
			Vector3 unitSize = (actionPoint.joinPoint - actionPoint.actionPoint).normalized * IsometricUtil.Width * 1.1f;
			unitSize.y /= 2; //宝箱みたいに横を向いているオブジェクトの場合も適正距離が45度斜めと変わらないので
            Vector3 pointDiff = unitSize * participationCount;
			
			return transform.TransformPoint(actionPoint.joinPoint + pointDiff);
		}
		
		public void SpawnNotifySync()
		{
			// The master client replies through SpawnNotifyRpc and InitSync.
			photonView.RPC("SpawnNotifyRpc", PhotonTargets.MasterClient);
		}
		
		//クエスト参加の際ホストが送る処理
		public virtual void TaskInfoSync(FieldTaskStartingInfo startingInfo, PhotonTargets photonTargets = PhotonTargets.AllViaServer)
		{
            AdditionalCondition additionalCondition = startingInfo.additionalCondition;

            // Without an additional condition, the task needs 0 helpers and no item, marked by -1.
            // Only the first required item is sent.
            int additionalRequiredNum = 0;
			long additionalRequiredItemId = -1;
            if (additionalCondition != null) {
				additionalRequiredNum = additionalCondition.requiredNumberOfAllies;

				Requirement requirement = additionalCondition.requirement;
				if (requirement != null) {
					List<RequiredItem> requiredItems = requirement.requiredItems;
					if (requiredItems != null && requiredItems.Count > 0) {
						additionalRequiredItemId = requiredItems[0].itemId;
					}
				}
			}
			
			// The local player is sent both as the first participant and as the host.
			photonView.RPC("TaskInfoRpc", photonTargets,
			               startingInfo.taskCode, additionalRequiredNum, additionalRequiredItemId, startingInfo.prizeGroupCode,
			               new ParticipationInfo(GetCurrentActionPoint(), PhotonNetwork.player), PhotonNetwork.player);		
		}
		
		public virtual void InitSync(PhotonPlayer targetPlayer)
		{
            if (!IsProgress()){ return; }
            
            //入った時点で送られているのでそれ以前に入った人たちに送る
			photonView.RPC("InitRpc", targetPlayer, 
			               TaskCode, AdditionalRequiredNum, AdditionalRequiredItemId, PrizeGroupCode, 
			               JoinCount, participationInfoList.ToArray(), hostPlayer);
		}


        public override void Participate()
		{
			// Routing through the server means every client, including the sender, applies the
			// addition.
			photonView.RPC("AddParticipationRpc", PhotonTargets.AllViaServer, new ParticipationInfo(GetCurrentActionPoint(), PhotonNetwork.player));
		}
		
		public override void BreakAway()
		{
            // The timer is stopped before leaving, so it cannot later report a failure for a task
            // this player has left.
            taskTimerDisposable.Dispose();

            photonView.RPC("RemoveParticipationRpc", PhotonTargets.AllViaServer, PhotonNetwork.player);
		}
		
		public virtual void FinishNotifySync(bool isSuccess)
		{
            taskTimerDisposable.Dispose();

            // ホストの終了のみ有効にする。
            if (IsHeadPlayer()) {
                photonView.RPC("FinishNotifyRpc", PhotonTargets.AllViaServer, TaskCode, isSuccess);
            }
		}






        [PunRPC]
        protected virtual void SpawnNotifyRpc(PhotonMessageInfo info)
        {
            // onSpawnNotified exists only after something has read OnSpawnNotifiedAsObservable.
            if (onSpawnNotified != null) {
                onSpawnNotified.OnNext(info.sender);
            }
            InitSync(info.sender);
        }
		
		
		[PunRPC]
		protected virtual void InitRpc(long taskCode, int additionalRequiredNum, long additionalRequiredItemId, int prizeGroupCode,
		                               int joinCount, ParticipationInfo[] participationInfos, PhotonPlayer hostPlayer)
		{
            // The full state is applied only while no task code has been set, so state already
            // received through TaskInfoRpc is not overwritten.
            if (TaskCode == 0)
            {
                TaskCode = taskCode;
                AdditionalRequiredNum = additionalRequiredNum;
                AdditionalRequiredItemId = additionalRequiredItemId;
                PrizeGroupCode = prizeGroupCode;

                SetParticipationInfos(participationInfos);
                // JoinCount is assigned after the list is replaced, so the value sent by the
                // master client is the one that remains.
                JoinCount = joinCount;

                this.hostPlayer = hostPlayer;
                CheckHelp();
            }
        }



        [PunRPC]
        protected virtual void TaskInfoRpc(long taskCode, int additionalRequiredNum, long additionalRequiredItemId, int prizeGroupCode,
                                           ParticipationInfo senderParticipationInfo, PhotonPlayer hostPlayer)
        {
            // The check uses the task code already held. A client already joining that task keeps
            // its own data and host, but the sender is still added as a participant.
            if (!SingletonMonoBehaviour<FieldTaskManager>.Instance.IsJoining(TaskCode)) {
				TaskCode = taskCode;
                AdditionalRequiredNum = additionalRequiredNum;
                AdditionalRequiredItemId = additionalRequiredItemId;
                PrizeGroupCode = prizeGroupCode;

                this.hostPlayer = hostPlayer;
            }
			AddParticipation(senderParticipationInfo);
            CheckHelp();
        }



        [PunRPC]
		protected virtual void AddParticipationRpc(ParticipationInfo participationInfo)
		{
            // Entries without a Photon player are dropped.
            if (participationInfo.photonPlayer != null)
            {
                AddParticipation(participationInfo);
            }
		}
		
		[PunRPC]
		protected virtual void RemoveParticipationRpc(PhotonPlayer removePlayer)
		{
			RemoveParticipation(removePlayer);
		}
		
		[PunRPC]
		protected virtual void FinishNotifyRpc(long taskCode, bool isSuccess)
		{
			// The result is passed on with the "accomplished" tag.
			FinishNotify(isSuccess, "accomplished");
		}
	}
}

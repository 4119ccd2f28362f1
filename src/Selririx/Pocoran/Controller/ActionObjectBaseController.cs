/*
 * Lets players join a tappable object at one of several action points, and keeps every participant
 * positioned, facing and animated in step. A tap turns the hit world position into the current
 * action point. AddParticipation records a ParticipationInfo and starts the action at once, after
 * the player's move ends, or when that player's controller connects. RemoveParticipation undoes
 * this and sends the player to the end point. The order of participationInfoList matters: index 0
 * is the oldest participant and is the one animations sync to. The notification subjects exist
 * only after their accessor is first called, so nothing is emitted before someone asks for them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Selririx.Framework;
using Selririx.Pocoran.Controllers;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Managers.Outing;
using Selririx.Pocoran.Util;
using UniRx;
using UniRx.Triggers;
using UnityEngine;

namespace Selririx.Pocoran.Controller
{
    /// <summary>
    /// アクション基底クラス
    /// </summary>
    public class ActionObjectBaseController : CustomMonoBehaviour, ILockable
    {
        /// <summary>
        /// Tint shown while the pointer is held down; SetPointerUpEvent puts DefaultColor back on
        /// release.
        /// </summary>
        protected static readonly Color DonwColor = new Color(0.9f, 0.9f, 0.9f);
        protected static readonly Color DefaultColor = Color.white;
        /// <summary>
        /// World-space distance limit, checked with a strict less-than by IsJoinablePoint and used
        /// by ConfigurePlayerPositionAndDirection to decide whether a player must first be warped
        /// to the join point.
        /// </summary>
        protected static readonly float JoinableOffset = 0.6f;

        protected IObservable<Models.ActionPoint> onTapAsObservable;
        public virtual IObservable<Models.ActionPoint> OnTapAsObservalbe
        {
            get
            {
                // Built once and cached, but the Select runs once per subscriber for each click,
                // so every subscriber updates the current action point before reading it.
                if (onTapAsObservable == null)
                {
                    onTapAsObservable = GetOrAddComponent<ObservablePointerClickTrigger>(gameObject).OnPointerClickAsObservable()
                        .Select(ed =>
                        {
                            // タップした座標からアクションポイントを更新する
                            SetCurrentActionPoint(ed.pointerCurrentRaycast.worldPosition);
                            // Falls back to action point index 0 if SetCurrent left no current
                            // point.
                            return GetCurrentActionPoint();
                        });
                }
                return onTapAsObservable;
            }
        }

        private bool isLock;
        /// <summary>
        /// Stays null until OnLockAsObservable is first read, so IsLock changes made before then
        /// only update the field.
        /// </summary>
        private BehaviorSubject<bool> onLock;
        public virtual bool IsLock
        {
            get
            {
                return isLock;
            }
            set
            {
                isLock = value;

                if (onLock != null)
                {
                    onLock.OnNext(value);
                }
            }
        }

        public virtual IObservable<bool> OnLockAsObservable
        {
            get
            {
                if(onLock == null)
                {
                    // Seeded with the current lock state, so a new subscriber receives the present
                    // value right away.
                    onLock = new BehaviorSubject<bool>(isLock);
                }
                return onLock;
            }
        }

        /// <summary>
        /// Defaults to true; when false, ConfigurePlayerPositionAndDirection skips warping and
        /// sorting, and RemoveParticipation skips the end-point step.
        /// </summary>
        private bool isMoveNeccessary = true;
        public virtual bool IsMoveNecessary
        {
            get
            {
                return isMoveNeccessary;
            }
            set
            {
                isMoveNeccessary = value;
            }
        }

        /// <summary>
        /// Checked together with IsMoveNecessary in RemoveParticipation; the base class always asks
        /// for the end-point step.
        /// </summary>
        public virtual bool IsEndPointNecessary
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// アクションオブジェクトに参加しているか
        /// </summary>
        public bool IsParticipating
        {
            // Set true only by AddParticipation for the local player's info, and set false only by
            // RemoveParticipation for the local player's ID.
            get;
            protected set;
        }

        /// <summary>
        /// Maps a photon player ID to that remote participant's manekin-switch subscription, so
        /// RemoveParticipation can dispose it.
        /// </summary>
        private Dictionary<int, IDisposable> switchManekinDisposable;
        public virtual Dictionary<int, IDisposable> SwitchManekinDisposable
        {
            get
            {
                if (switchManekinDisposable == null)
                {
                    switchManekinDisposable = new Dictionary<int, IDisposable>();
                }
                return switchManekinDisposable;
            }
        }

        /// <summary>
        /// Decides the sign of the player's x scale in ConfigurePlayerPositionAndDirection: Normal
        /// keeps its magnitude, Flip always negates it, and the other two negate it depending on
        /// where the action point lies relative to the join point on x.
        /// </summary>
        public enum PlayerActionDirection
        {
            Normal = 0,
            Flip,
            ActionPointToJointPoint,
            JointPointToActionPoint,

        }
        [SerializeField] protected PlayerActionDirection playerActionDirection = PlayerActionDirection.ActionPointToJointPoint;
        [SerializeField] protected ActionPointGroup actionPoints;
        [SerializeField] protected Models.ActionObjectSetting actionObjectSetting;

        /// <summary>
        /// Kept in join order; index 0 is the head read by GetHeadParticipationInfo and by the
        /// default JoinAnimation index.
        /// </summary>
        protected List<ParticipationInfo> participationInfoList = new List<ParticipationInfo>();
        public List<ParticipationInfo> ParticipationInfoList
        {
            get
            {
                return participationInfoList;
            }
        }

        public virtual bool IsSceneObject
        {
            get
            {
                return false;
            }
        }

        public virtual bool IsAnimationClear
        {
            get
            {
                return true;
            }
        }

        public virtual bool ShouldPlayLastStandAnimation
        {
            get
            {
                return true;
            }
        }

        public virtual bool Cancellation
        {
            get
            {
                return true;
            }
        }

        private NavMeshObstacle navMeshObstacle;
        public virtual NavMeshObstacle NavMeshObstacle
        {
            get
            {
                // Caches the first NavMeshObstacle found in children; while none is found, the
                // search runs again on each access.
                return navMeshObstacle ?? (navMeshObstacle = GetComponentInChildren<NavMeshObstacle>());
            }
        }
        
        /// <summary>
        /// 参加者を表示
        /// </summary>
        /// <param name="player"></param>
        /// <param name="participationInfo"></param>
        protected virtual void PlayAnimation(OutingPlayerController player, ParticipationInfo participationInfo, bool inplay) { }
        /// <summary>
        /// 参加者追加時の処理
        /// </summary>
        /// <param name="player"></param>
        /// <param name="participationInfo"></param>
        protected virtual void OnIncrease(OutingPlayerController player, ParticipationInfo participationInfo) { }
        /// <summary>
        /// 参加者削除時の処理
        /// </summary>
        /// <param name="player"></param>
        /// <param name="participationInfo"></param>
        protected virtual void OnDecrease(OutingPlayerController player, ParticipationInfo participationInfo) { }

        protected virtual void Awake()
        {
            // Hands this transform to the action point group in Awake, before any point is
            // converted to world space.
            actionPoints.SetParent(transform);
        }

        /// <summary>
        /// Not called by this class; the caller must run it once to wire the press tint and, for
        /// scene objects, removal of players who disconnect.
        /// </summary>
        public virtual void Initialize()
        {
            SetPointerDownEvent();
            SetPointerUpEvent();

            if (IsSceneObject)
            {
                //シーンオブジェクトに対して退出があったら拭き飛ばし
                PhotonManager.Instance.OnPhotonPlayerDisconnectedObservable
                    .Where(x => IsParticipatedById(x.ID))
                    .Subscribe(RemoveParticipation);
            }
        }

        /// <summary>
        /// タップしてプレイヤーを指定位置に移動する
        /// </summary>
        protected virtual void SetPointerDownEvent()
        {
            // GetOrAddComponent makes sure the trigger component exists before subscribing to it.
            GetOrAddComponent<ObservablePointerDownTrigger>(gameObject)
                .OnPointerDownAsObservable()
                .Subscribe(_ =>
                    {
                        SetColor(DonwColor);
                    });
        }

        protected virtual void SetPointerUpEvent()
        {
            GetOrAddComponent<ObservablePointerUpTrigger>(gameObject)
                .OnPointerUpAsObservable()
                .Subscribe(_ =>
                    {
                        SetColor(DefaultColor);
                    });
        }

        /// <summary>
        /// プレイヤーが移動する指定位置に到着するのを持ってアクションする
        /// </summary>
        /// <param name="player">アクションするプレイヤーのコントローラ</param>
        /// <param name="participationInfo">アクションするプレイヤーの情報</param>
        private void PlayActionWaitingMoveEnd(OutingPlayerController player, ParticipationInfo participationInfo)
        {
            // A moving player is given the action only on its first move-end event; FirstOrDefault
            // ends the subscription after that event, so the action plays once.
            if (player.IsMoving)
            {
                player.OnMoveEndAsObservable.FirstOrDefault().Subscribe(_ =>
                {
                    PlayAction(player, participationInfo);
                });
            }
            else
            {
                PlayAction(player, participationInfo);
            }
        }

        /// <summary>
        /// プレイヤーのアクションを開始する
        /// </summary>
        /// <param name="player">アクションするプレイヤーのコントローラ</param>
        /// <param name="participationInfo">アクションするプレイヤーの情報</param>
        public virtual void PlayAction(OutingPlayerController player, ParticipationInfo participationInfo)
        {
            // Places and orients the player first, so the animation starts at the action point.
            ConfigurePlayerPositionAndDirection(player, participationInfo);

            // 参加者表示
            if (player.IsShow)
            {
                PlayAnimation(player, participationInfo, false);
                // Emits only if OnPlayAnimationAsObservable was called earlier; the false argument
                // marks the first play, not a replay after a manekin switch.
                if (onPlayAnimation != null) {
                    onPlayAnimation.OnNext(new PlayAnimationInfo(player, participationInfo, false));
                }
            }

            // For remote participants only, each switch to shown replays the animation with inplay
            // true; once the participant has left the list, the next switch event disposes this
            // subscription.
            if (participationInfo.IsMine == false)
            {
                SwitchManekinDisposable[participationInfo.photonPlayer.ID] = player.OnSwitchManekinAsObservable
                    .Subscribe(show =>
                    {
                        if (participationInfoList.Contains(participationInfo))
                        {
                            if (show)
                            {
                                PlayAnimation(player, participationInfo, true);
                                if (onPlayAnimation != null) {
                                    onPlayAnimation.OnNext(new PlayAnimationInfo(player, participationInfo, true));
                                }
                            }
                        }
                        else
                        {
                            if (SwitchManekinDisposable.ContainsKey(participationInfo.photonPlayer.ID))
                            {
                                SwitchManekinDisposable[participationInfo.photonPlayer.ID].Dispose();
                            }
                        }
                    });
            }
        }

        /// <summary>
        /// プレイヤーのアクション時の位置・向きを調整する
        /// </summary>
        /// <param name="player"></param>
        /// <param name="participationInfo"></param>
        public void ConfigurePlayerPositionAndDirection(OutingPlayerController player, ParticipationInfo participationInfo)
        {
            // ワープ位置は近くのアクションポイントにしておく
            var actionPoint = participationInfo.actionPoint;
            // Both points are converted from the action point's local coordinates through this
            // object's transform.
            var jointPoint = GetWorldJoinPoint(actionPoint);
            var actionPos = GetWorldActionPoint(actionPoint);
            if (IsMoveNecessary)
            {
                // If the join and action points differ, the player jumps straight to the action
                // point. If they are the same, the player is warped only when more than 0.6 away:
                // at 0.5 away it stays put, at 0.8 it is warped to the join point.
                if (actionPoints.IsSamePoint == false)
                {
                    player.WarpManekin(actionPos);
                }
                else
                {
                    // 参加した場所がスタートした場所と違う場合はスタート地点にワープしてから移動開始
                    if (Vector3.Distance(jointPoint, player.CurrentPosition) > JoinableOffset)
                    {
                        player.WarpManekin(jointPoint);
                    }
                }
                // 参加者のSorting Orderを調整
                if (actionPoint.playerSortingOrderOffset != 0)
                {
                    // Sorting order is this object's order for the action point index plus the
                    // offset, e.g. 200 + 5 = 205; an offset of 0 leaves the player's order
                    // unlocked.
                    player.LockSortingOrder(GetSortingOrder(actionPoint.index) + actionPoint.playerSortingOrderOffset);
                }
            }

            // 参加者の向きを調整
            var scale = player.GetScale();
            // Starts from the absolute value so the result does not depend on the player's current
            // flip.
            float x = Mathf.Abs(scale.x);
            switch (playerActionDirection)
            {
                case PlayerActionDirection.Normal:
                    //defaultはプレハブの向きに従う
                    break;
                case PlayerActionDirection.Flip:
                    x = x * -1;
                    break;
                case PlayerActionDirection.ActionPointToJointPoint:
                    // Example: action x 1, join x 2 gives a negative x scale (flipped); with
                    // action x 3 the prefab's facing is kept.
                    if (actionPos.x < jointPoint.x)
                    {
                        x = x * -1;
                    }
                    break;
                case PlayerActionDirection.JointPointToActionPoint:
                    if (jointPoint.x < actionPos.x)
                    {
                        x = x * -1;
                    }
                    break;
            }
            // Only x changes; y and z keep the player's current scale.
            player.SetScale(new Vector3(x, scale.y, scale.z));
        }

        /// <summary>
        /// プレイヤーのアクション時の位置・向きを再調整する
        /// </summary>
        public void ReConfigurePlayerPositionAndDirection()
        {
            for (int i = 0; i < participationInfoList.Count; i++)
            {
                var info = participationInfoList[i];
                // Participants whose controller is not available yet are skipped and get
                // positioned later, when their action plays.
                var player = info.GetPlayerController();
                if(player != null)
                    ConfigurePlayerPositionAndDirection(player, info);
            }
        }

        /// <summary>
        /// 参加情報の追加と初期化
        /// </summary>
        /// <param name="participationInfo"></param>
        public void AddParticipation(ParticipationInfo participationInfo)
        {
            // Set before the duplicate check, so a repeated local add still marks the local player
            // as participating.
            if (participationInfo.IsMine)
            {
                IsParticipating = true;
            }

            //すでに存在してたら終了
            if (participationInfoList.Find(x => x.photonPlayer.ID == participationInfo.photonPlayer.ID) != null)
            {
                return;
            }

            participationInfoList.Add(participationInfo);

            // Can be null when that player's controller does not exist yet; OnIncrease and the
            // subject receive the null as is.
            var player = participationInfo.GetPlayerController();
            OnIncrease(player, participationInfo);
            // Emits only if OnIncreaseParticipationAsObservable was called before this add.
            if (onIncreaseParticipation != null)
            {
                onIncreaseParticipation.OnNext(participationInfo);
            }

            if (player == null)
            {
                int photonId = participationInfo.photonPlayer.ID;
                // Waits for the first connected outing player owned by this photon ID, then plays
                // the action only if the participant is still in the list. AddTo ends the wait
                // when this object is destroyed. If the photon player no longer exists, no action
                // plays.
                if (PhotonUtil.IsExistPlayer(photonId))
                {
                    OutingPlayerManager.Instance.OnOutingPlayerConnectedAsObservable
                                .Where(connectedPlayer => connectedPlayer.photonView.ownerId == photonId)
                                .FirstOrDefault()
                                .Subscribe(_ =>
                                {
                                    if (participationInfoList.Contains(participationInfo))
                                    {
                                        PlayAction(participationInfo.GetPlayerController(), participationInfo);
                                    }
                                })
                                .AddTo(gameObject);
                }
            }
            else
            {
                PlayActionWaitingMoveEnd(player, participationInfo);
            }
        }

        /// <summary>
        /// 参加情報の削除と後始末
        /// </summary>
        /// <param name="removePlayer"></param>
        public void RemoveParticipation(PhotonPlayer removePlayer)
        {
            // 参加者情報から削除
            if (PhotonNetwork.player.ID == removePlayer.ID)
            {
                IsParticipating = false;
            }
            if (participationInfoList.Count <= 0)
                return;

            // Find returns null for an unknown ID, Remove(null) then returns false, and the method
            // stops without calling hooks.
            var removeParticipation = participationInfoList.Find(x => x.photonPlayer.ID == removePlayer.ID);
            if (!participationInfoList.Remove(removeParticipation))
                return;

            var player = removeParticipation.GetPlayerController();

            // player may be null here; OnDecrease and the subject still run, but the animation and
            // warp steps below are skipped.
            OnDecrease(player, removeParticipation);

            if (onDecreaseParticipation != null)
            {
                onDecreaseParticipation.OnNext(removeParticipation);
            }

            // Disposes and forgets the remote participant's manekin-switch subscription so it
            // stops replaying animations.
            if (switchManekinDisposable != null && switchManekinDisposable.ContainsKey(removePlayer.ID))
            {
                switchManekinDisposable[removePlayer.ID].Dispose();
                switchManekinDisposable.Remove(removePlayer.ID);
            }

            if (player != null)
            {
                if (ShouldPlayLastStandAnimation)
                {
                    // IsAnimationClear is passed through to SetStandAnimation; subclasses override
                    // both properties to change this step.
                    player.SetStandAnimation(IsAnimationClear);
                }

                if (IsMoveNecessary && IsEndPointNecessary)
                {
                    // 終了位置に移動
                    if (actionPoints.IsSamePoint == false)
                    {
                        player.WarpManekin(GetWorldEndPoint(removeParticipation.actionPoint));
                    }
                    player.LockSortingOrder(0);
                    
                }
            }
        }

        /// <summary>
        /// ひと続きになるとき、プレイヤーの再生位置、正規化時間、再生スピードを先に参加していたプレイヤーと合わせる
        /// </summary>
        /// <param name="player"></param>
        /// <param name="animationName"></param>
        /// <param name="loop"></param>
        /// <returns>同期した時間</returns>
        public float JoinAnimation(OutingPlayerController player, string animationName, bool loop, Action onCompleted = null, int index = 0)
        {
            // Stays 0 when no participant sits at index, or that participant's controller is
            // missing or hidden.
            float time = 0f;
            if (participationInfoList.Count > index)
            {
                var head = participationInfoList[index].GetPlayerController();
                if (head != null && head.IsShow)
                {
                    // Reads the head's track 0 entry; its playback time is copied to the joining
                    // player.
                    var entry = head.SkeletonAnimation.state.GetCurrent(0);
                    if (entry != null)
                        time = entry.Time;
                }
            }
            // The new animation is set first, then its track 0 time is overwritten. Example: head
            // at 1.2 s, so the joiner also starts at 1.2 s and 1.2 is returned.
            player.SetAnimation(animationName, loop, onCompleted);

            player.SkeletonAnimation.state.GetCurrent(0).time = time;

            return time;
        }
        /// <summary>
        /// ひと続きになるとき、プレイヤーの再生位置、正規化時間、再生スピードを先に参加していたプレイヤーと合わせる
        /// </summary>
        /// <param name="player"></param>
        /// <param name="targetIndex"></param>
        /// <returns>現在再生中のAnimatio</returns>
        public Spine.TrackEntry JoinAnimation(OutingPlayerController player, int targetIndex)
        {
            // 同じアニメーションを再生する
            if (participationInfoList.Count > targetIndex)
            {
                // Returns null when index is out of range or the participant's controller is
                // missing or hidden; otherwise the entry returned by Synchronize with the head's
                // SkeletonAnimation.
                var head = participationInfoList[targetIndex].GetPlayerController();
                if (head != null && head.IsShow)
                {
                    var headPlayer = head.SkeletonAnimation;

                    // 現在再生中のAnimationを再生位置、正規化時間、再生スピードを先に参加していたプレイヤーと合わせたアニメーションを作る
                    return player.SkeletonAnimation.Synchronize(headPlayer);
                }
            }
            return null;

        }

        /// <summary>
        /// 指定されたアニメーション名配列の再生位置、正規化時間、再生スピードを先に参加しているプレイヤーと合わせ、その後、続けてアニメーションさせる
        /// </summary>
        /// <param name="player"></param>
        /// <param name="targetIndex"></param>
        /// <param name="targetIndex"></param>
        /// <returns>同期したアニメーションの残り時間</returns>
        public float JoinAnimations(OutingPlayerController player, int targetIndex, string[] animationNames)
        {
            // 同じアニメーションを再生する、
            var currentEntry = JoinAnimation(player, targetIndex);

            var skeletonAnimation = player.SkeletonAnimation;
            // 追加アニメーションしない場合
            if (currentEntry == null)
            {
                // Nothing to sync with, so the whole sequence plays from the start and
                // SetAnimations gives the return value.
                return skeletonAnimation.SetAnimations(skeletonAnimation.GetAnimations(animationNames));
            }

            // currentEntryのAnimationName以降のアニメーション配列をメモリ効率よく作る
            var animationData = skeletonAnimation.Skeleton.Data;
            // Keeps only the names after the one now playing; if that name is not in the array,
            // the sequence is empty. Names the skeleton data lacks are dropped. The sequence is
            // lazy and is first enumerated inside AddAnimations.
            IEnumerable<Spine.Animation> animations = animationNames
                        .SkipWhile(x => x != currentEntry.Animation.Name)
                        .Skip(1)
                        .Select(x => animationData.FindAnimation(x))
                        .Where(x => x != null);
                        

            // Remaining time of the synced track: EndTime 2, TimeScale 1, Time 0.5 gives 1.5,
            // which is added to the time AddAnimations returns for the queued animations.
            var currentTrackRemainTime = currentEntry.EndTime * currentEntry.TimeScale - currentEntry.Time;

            //// 継続アニメーションを再生する
            return skeletonAnimation.AddAnimations(animations) + currentTrackRemainTime;
        }

        public void RemoveParticipationAll()
        {
            // Walks backwards because each RemoveParticipation call shrinks the list.
            for (int i = participationInfoList.Count - 1; i >= 0; i--)
            {
                RemoveParticipation(participationInfoList[i].photonPlayer);
            }
        }

        public void SetParticipationInfos(ParticipationInfo[] infos)
        {
            // Clearing this way runs no OnDecrease, subject or disposal steps for old entries;
            // each new info then goes through AddParticipation, so duplicate IDs in infos are
            // dropped.
            participationInfoList.Clear();

            foreach (var info in infos)
            {
                AddParticipation(info);
            }
        }

        /// <summary>
        /// Sorting Orderを強制的に指定する
        /// </summary>
        /// <param name="sortingOrder"></param>
        /// <param name="index"></param>
        public virtual void SetSortingOrder(int sortingOrder, int index = 0)
        {
            // A single renderer takes priority over the renderers array; index is unused in the
            // base class.
            if (renderer != null)
            {
                renderer.sortingOrder = sortingOrder;
            }
            else if (renderers != null)
            {
                for (int i = 0; i < renderers.Length; i++)
                {
                    renderers[i].sortingOrder = sortingOrder;
                }
            }
        }

        /// <summary>
        /// 表示色を強制的に指定する
        /// </summary>
        /// <param name="sortingOrder"></param>
        /// <param name="color"></param>
        public virtual void SetColor(Color color, int index = 0)
        {
            // Falls back to the setting's TapRenderer when there is no renderer; reading material
            // gives that renderer its own material instance.
            if (renderer != null || actionObjectSetting.TapRenderer != null)
            {
                var targetRenderer = renderer != null ? renderer : actionObjectSetting.TapRenderer;
                targetRenderer.material.color = color;
            }
            else if (renderers != null)
            {
                for (int i = 0; i < renderers.Length; i++)
                {
                    renderers[i].material.color = color;
                }
            }
        }

        /// <summary>
        /// アクションポイントの更新
        /// </summary>
        /// <param name="worldPos"></param>
        public virtual void SetCurrentActionPoint(Vector3 worldPos)
        {
            actionPoints.SetCurrent(worldPos);
        }

        /// <summary>
        /// アクションポイントの更新
        /// </summary>
        /// <param name="actionIndex"></param>
        public virtual void SetCurrentActionPoint(int actionIndex)
        {
            // false is passed straight to ActionPointGroup.SetCurrent.
            actionPoints.SetCurrent(actionIndex, false);
        }

        /// <summary>
        /// SortingOrderを返す
        /// </summary>
        /// <returns></returns>
        public virtual int GetSortingOrder(int index = 0)
        {
            // Without a renderer, order comes from height: the cast truncates y before the
            // negation and the multiplication, so y 2.7 gives -200 and y -1.5 gives 100; lower
            // objects sort in front.
            return renderer != null ? renderer.sortingOrder : -(int)transform.position.y * 100;
        }

        /// <summary>
        /// Colorを返す
        /// </summary>
        /// <returns></returns>
        public virtual Color GetColor(int index = 0)
        {
            // Reads only renderer; the TapRenderer fallback used by SetColor is not used here.
            return renderer != null ? renderer.material.color : DefaultColor;
        }

        /// <summary>
        /// プレイヤーの参加しているアクションポイントを返す
        /// </summary>
        /// <param name="targetPlayer"></param>
        /// <returns></returns>
        public virtual Models.ActionPoint GetActionPoint(PhotonPlayer targetPlayer)
        {
            var participation = participationInfoList.Find(x => x.photonPlayer.ID == targetPlayer.ID);

            // null when the player has no participation entry.
            return participation != null ? participation.actionPoint : null;
        }


        /// <summary>
        /// ワールドの参加位置を返す
        /// </summary>
        /// <returns></returns>
        public virtual Vector3 GetWorldActionPoint(Models.ActionPoint actionPoint)
        {
            return transform.TransformPoint(actionPoint.actionPoint);
        }

        /// <summary>
        /// ワールドの移動位置を返す
        /// </summary>
        /// <param name="actionPoint"></param>
        /// <returns></returns>
        public virtual Vector3 GetWorldEndPoint(Models.ActionPoint actionPoint)
        {
            return transform.TransformPoint(actionPoint.endPoint);
        }

        /// <summary>
        /// ワールドの補正位置を返す
        /// </summary>
        /// <param name="actionPoint"></param>
        /// <returns></returns>
        public virtual Vector3 GetWorldJoinPoint(Models.ActionPoint actionPoint)
        {
            return transform.TransformPoint(actionPoint.joinPoint);
        }

        /// <summary>
        /// 現在のアクションポイントを返す
        /// </summary>
        /// <returns></returns>
        public virtual Models.ActionPoint GetCurrentActionPoint()
        {
            // Defaults to index 0 when nothing has been tapped, so callers below can read the
            // fields of Current directly.
            if (actionPoints.Current == null)
            {
                //何もタップしていないときはデフォルトをアクションポイントにする
                SetCurrentActionPoint(0);
            }
            return actionPoints.Current;
        }

        /// <summary>
        /// 現在のワールドの参加位置を返す
        /// </summary>
        /// <returns></returns>
        public virtual Vector3 GetCurrentWorldActionPoint()
        {
            return transform.TransformPoint(GetCurrentActionPoint().actionPoint);
        }

        /// <summary>
        /// 現在のワールドの補正位置を返す
        /// </summary>
        /// <returns></returns>
        public virtual Vector3 GetCurrentJoinPoint()
        {
            return transform.TransformPoint(GetCurrentActionPoint().joinPoint);
        }

        /// <summary>
        /// 現在のワールドの移動位置を返す
        /// </summary>
        /// <returns></returns>
        public virtual Vector3 GetCurrentEndPoint()
        {
            return transform.TransformPoint(GetCurrentActionPoint().endPoint); ;
        }

        /// <summary>
        /// 参加者数を取得する
        /// </summary>
        /// <returns></returns>
        public int GetParticiptaionCount()
        {
            return participationInfoList.Count;
        }

        /// <summary>
        /// 一番古い参加者を取得する
        /// </summary>
        /// <returns></returns>
        public ParticipationInfo GetHeadParticipationInfo()
        {
            // null on an empty list rather than an exception.
            if (participationInfoList.Count <= 0)
            {
                return null;
            }

            return participationInfoList[0];
        }

        /// <summary>
        /// 方向を返す
        /// </summary>
        /// <returns></returns>
        public virtual float GetRotation()
        {
            // Returns the y component of the rotation quaternion, not an angle in degrees;
            // GetDirection only compares it with 0 to choose between two direction mappings.
            return transform.rotation.y;
        }

        /// <summary>
        /// プレイヤー位置から見た現在のアクションポイントの方位を返す
        /// </summary>
        /// <returns></returns>
        public Models.ActionPoint.Direction GetDirection(Models.ActionPoint target)
        {
            // Compares local-space points, so this object's rotation only enters through
            // GetRotation.
            var jointPoint = target.joinPoint;
            var actionPoint = target.actionPoint;
            // Example: action (0,0), join (1,1) falls in the first branch and gives Top with no
            // rotation, Left otherwise. A tie on x or y goes to the greater-or-equal branches.
            if (actionPoint.x < jointPoint.x && actionPoint.y < jointPoint.y)
            {
                return GetRotation() == 0 ? Models.ActionPoint.Direction.Top : Models.ActionPoint.Direction.Left;
            }
            else if (actionPoint.x < jointPoint.x && actionPoint.y >= jointPoint.y)
            {
                return GetRotation() == 0 ? Models.ActionPoint.Direction.Right : Models.ActionPoint.Direction.Bottom;
            }
            else if (actionPoint.x >= jointPoint.x && actionPoint.y >= jointPoint.y)
            {
                return GetRotation() == 0 ? Models.ActionPoint.Direction.Bottom : Models.ActionPoint.Direction.Right;
            }
            else
            {
                return GetRotation() == 0 ? Models.ActionPoint.Direction.Left : Models.ActionPoint.Direction.Top;
            }
        }

        /// <summary>
        /// プレイヤーがアクションを起こせる位置かどうかを返す
        /// </summary>
        /// <returns></returns>
        public virtual bool IsJoinablePoint(Vector3 worldPosition)
        {
            // Strict test: a distance of exactly 0.6 is not joinable.
            return Vector3.Distance(GetCurrentJoinPoint(), worldPosition) < JoinableOffset;
        }

        /// <summary>
        /// プレイヤーが現在のアクションポイントの位置に移動する範囲にあるか返す
        /// </summary>
        /// <returns></returns>
        public virtual bool IsReachable()
        {
            // Always asks about the local player's controller, not a participant's.
            return OutingPlayerManager.Instance.PlayerController.IsReachable(GetCurrentJoinPoint());
        }

        /// <summary>
        /// アクションポイントに参加済みかどうか
        /// </summary>
        /// <param name="actionIndex"></param>
        /// <returns></returns>
        public bool IsParticipated(int actionIndex)
        {
            // Matches on JoinIndex, so any participant at that action index counts.
            return participationInfoList.Find(x => x.JoinIndex == actionIndex) != null;
        }

        /// <summary>
        /// プレイヤーのIdが参加済みかどうか
        /// </summary>
        /// <param name="photonId"></param>
        /// <returns></returns>
        public bool IsParticipatedById(int photonId)
        {
            return participationInfoList.Find(x => x.photonPlayer.ID == photonId) != null;
        }

        /// <summary>
        /// 代表者なのかを返す
        /// </summary>
        /// <returns></returns>
        public virtual bool IsHeadPlayer()
        {
            // The first participant whose photon player still exists decides the result; later
            // entries are never checked. Returns false when the list is empty or none of them
            // exist.
            foreach (var item in participationInfoList)
            {
                var player = item.photonPlayer;
                if (PhotonUtil.IsExistPlayer(player))
                {
                    return player.ID == PhotonNetwork.player.ID;
                }
            }

            return false;
        }

        #region Observalbe

        protected Subject<ParticipationInfo> onIncreaseParticipation;
        public IObservable<ParticipationInfo> OnIncreaseParticipationAsObservable()
        {
            // Created on first call; until then AddParticipation emits nothing to it.
            return onIncreaseParticipation ?? (onIncreaseParticipation = new Subject<ParticipationInfo>());
        }

        protected Subject<ParticipationInfo> onDecreaseParticipation;
        public IObservable<ParticipationInfo> OnDecreaseParticipationAsObservable()
        {
            // Created on first call; until then RemoveParticipation emits nothing to it.
            return onDecreaseParticipation ?? (onDecreaseParticipation = new Subject<ParticipationInfo>());
        }

        protected Subject<PlayAnimationInfo> onPlayAnimation;
        public IObservable<PlayAnimationInfo> OnPlayAnimationAsObservable()
        {
            // Created on first call; until then PlayAction emits nothing to it.
            return onPlayAnimation ?? (onPlayAnimation = new Subject<PlayAnimationInfo>());
        }

        #endregion
    }
}

/*
 * Tracks the local networked avatar and the remote players of an outing scene, and passes their
 * events on to subscribers. Create spawns the local player through Photon and routes its move-end
 * and received-greeting events into this manager's subjects. AddOtherPlayer fetches each remote
 * user's data before listing that player and publishing it as connected. While the switch check is
 * active, Update periodically runs a coroutine that ranks remote players by screen visibility,
 * friendship and camera distance, hides the lowest-ranked beyond ManekinManager.MaxCount and loads
 * manekins for the rest one at a time. Greeting goes Greet, then InvokeGreeting, and greetings end
 * in GetGreetingBall's fly-to-menu animation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UniRx;
using UniRx.Triggers;
using UniLinq;
using Selririx.Framework;
using Selririx.Pocoran.Common;
using Selririx.Pocoran.Controllers;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Controllers.Quest;
using Selririx.Pocoran.Controller;
using Selririx.Pocoran.Dao;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Utils;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Util;
using UnityEngine.UI;
using DG.Tweening;

namespace Selririx.Pocoran.Managers.Outing
{
	public class OutingPlayerManager : SingletonMonoBehaviour<OutingPlayerManager>
	{
        public ProCamera2DPlayerExtension cameraController;
        public MovementPointerController movementPointer;

		[SerializeField]
		private OtherPlayerProfilePopup otherProfilePopup = null;

		[SerializeField]
		private CompactProfileController compactProfileController = null;

		/// <summary>
		/// Null until Create runs, so members that dereference it (Move, GetPlayer,
		/// GetMyPlayerPosition and others) need Create to have been called first.
		/// </summary>
		public OutingPlayerController PlayerController { get; private set; }

		/// <summary>
		/// Holds only remote players whose user data has arrived in AddOtherPlayer; blocked players
		/// are included. The getter hands out this list itself, not a copy.
		/// </summary>
		private List<OutingPlayerController> otherPlayerControllers = new List<OutingPlayerController>();
		public List<OutingPlayerController> OtherPlayerControllers
		{
			get { return otherPlayerControllers; }
		}

		/// <summary>
		/// Fires once for the local player in Create and once per newly listed remote player; the
		/// static connection helpers filter this stream.
		/// </summary>
		private readonly Subject<OutingPlayerController> onOutingPlayerConnected = new Subject<OutingPlayerController>();
		public IObservable<OutingPlayerController> OnOutingPlayerConnectedAsObservable
		{
			get { return onOutingPlayerConnected; }
		}

		/// <summary>
		/// Fed by a Multicast connection in Create; AsObservable keeps subscribers from pushing
		/// values into it.
		/// </summary>
		private readonly Subject<bool> onMoveEnd = new Subject<bool>();
		public IObservable<bool> OnMoveEndAsObservable
		{
			get { return onMoveEnd.AsObservable(); }
		}

		private readonly Subject<OutingPlayerController> onTapOtherPlayer = new Subject<OutingPlayerController>();

		private readonly Subject<OutingPlayerController> onTapGreetingBalloon = new Subject<OutingPlayerController>();

		/// <summary>
		/// Emits the remote controller whose owner sent a greeting, or null when the sender isn't
		/// in otherPlayerControllers.
		/// </summary>
		private readonly Subject<OutingPlayerController> onRecieveGreeting = new Subject<OutingPlayerController>();

		/// <summary>
		/// One cached server response per greeted user id, so repeated greetings of the same user
		/// reuse the first request.
		/// </summary>
		private Dictionary<long, IObservable<GreetingResponse>> greetingResponse = new Dictionary<long, IObservable<GreetingResponse>>();

		private GreetingResultDao greetingResultDao = new GreetingResultDao();
		/// <summary>
		/// Last target passed to Greet; MoveToGreetingPlayer and InvokeGreeting act on it.
		/// </summary>
		private OutingPlayerController greetingPlayer;

		public void Create(Vector3 initPos)
		{
			// Spawned at the origin and then placed with SetPositionSync, so every client receives
			// the start position through the sync call.
			var player = PhotonNetwork.Instantiate(GlobalSettings.OutingPlayerPrefabPath, Vector3.zero, Quaternion.identity, 0);
			PlayerController = player.GetComponent<OutingPlayerController>();
			PlayerController.Initialize();
			PlayerController.SetPositionSync(initPos, PhotonTargets.All);

            CameraMoveManager.Instance.PlayerCamera.SetTarget(
                PlayerController.manekinPlacementNode.transform, 
                () => PlayerController.IsMoving, 
                1f, 1f);

            // When the player camera stops, any focus on another player set by the tap handler is
            // dropped.
            CameraMoveManager.Instance.PlayerCamera.OnStopCameraAsObservable
                .Subscribe(_ => CameraMoveManager.Instance.ConnectedPlayerTransform = null)
                .AddTo(this.gameObject);

			// Connect starts forwarding immediately and the connection is never disposed, so
			// move-end events flow for this manager's lifetime.
			PlayerController.OnMoveEndAsObservable
				.Multicast(onMoveEnd)
				.Connect();

			// Maps the sender's Photon owner id to its controller; Find returns null for unknown
			// ids, which SetRecievedGreetingCondition handles separately.
			PlayerController.OnRecieveGreetingObservable
				.Select(id => otherPlayerControllers.Find(x => x.photonView.ownerId == id))
				.Multicast(onRecieveGreeting)
				.Connect();

			// Published after the subscriptions above are wired, so listeners reacting to the
			// local player see its event streams ready.
			onOutingPlayerConnected.OnNext(PlayerController);

			var dao = new OutfitScoreDao();
			// Asynchronous; PlayerCodePoint reads 0 until this response arrives.
			dao.Request(
                response => {
					this.playerCodePoint = response.score;
                });
		}

        private float timeSwitchManekin;
        
        /// <summary>
        /// Serialized tuning values; the inspector values override these defaults.
        /// </summary>
        [SerializeField]
        float SWITCH_MK_DISTANCE = 12f;
        [SerializeField]
        float SWITCH_MK_SEC = 8f;
        [SerializeField]
        float SWITCH_MK_SEC_MIN = 1f;

        private bool activeSwitchManekin = false;
        /// <summary>
        /// Set after a switch pass is started; the next update that runs restarts the interval
        /// timer from that moment.
        /// </summary>
        private bool clearSwitchInfo = false;

        /// <summary>
        /// Camera local position at the last pass, used to measure how far the view has moved
        /// since.
        /// </summary>
        Vector3 posCameraMove = Vector3.zero;

        /// <summary>
        /// Builds the comparer here, capturing Camera.main at this moment for all later ranking.
        /// </summary>
        public void StartSwitchManekin() {

            this.switchComparer = new PlayerSwitchComparer();

            StartSwitchManekinCheck();
        }

        private void StartSwitchManekinCheck() {
            // Backdates the timer by half the interval, so with the defaults and a still camera
            // the first pass runs after 4 seconds instead of 8.
            timeSwitchManekin = Time.realtimeSinceStartup - (SWITCH_MK_SEC / 2);
            posCameraMove = CameraMoveManager.Instance.PlayerCamera.transform.localPosition;
            activeSwitchManekin = true;
        }

        public void EndSwitchManekinCheck() {
            activeSwitchManekin = false;
            isSwitching = false;
        }

        /// <summary>
        /// Only re-enables the check; the timer and stored camera position keep their previous
        /// values.
        /// </summary>
        public void RestartSwitchManekinCheck() {
            activeSwitchManekin = true;
        }

        /// <summary>
        /// Shortens the wait the further the camera has moved. With defaults, a 6-unit move gives
        /// rate 0.5 and a 4 s wait; 12 units or more gives 0 s, clamped up to the 1 s minimum.
        /// </summary>
        void UpdateSwitchManekin() {

            if (activeSwitchManekin == false) {
                return;
            }

            // StartCoroutine runs the coroutine up to its first yield, which sets isSwitching, so
            // no timing runs while a pass is loading.
            if (isSwitching) {
                return;
            }

            // Runs on the first update after a pass ends, so the next interval counts from then
            // rather than from when the pass began.
            if (clearSwitchInfo) {
                timeSwitchManekin = Time.realtimeSinceStartup;
                clearSwitchInfo = false;
                return;
            }

            float _cameraMove = Vector3.Distance(CameraMoveManager.Instance.PlayerCamera.transform.localPosition, posCameraMove);

            float _cameraRate = Mathf.Min(_cameraMove / SWITCH_MK_DISTANCE, 1f);
            
            float _cameraSec = Mathf.Max(SWITCH_MK_SEC - (SWITCH_MK_SEC * _cameraRate), SWITCH_MK_SEC_MIN);

            float checkSec = Time.realtimeSinceStartup - timeSwitchManekin;

            if (checkSec >= _cameraSec) {
                StartCoroutine(SwitchManekinCoroutine());
                posCameraMove = CameraMoveManager.Instance.PlayerCamera.transform.localPosition;
                clearSwitchInfo = true;
            }
        }

        void Update() {
            UpdateSwitchManekin();
        }

        /// <summary>
        /// Can be called again for a controller already listed; the Contains check keeps it from
        /// being added or announced twice.
        /// </summary>
        public void AddOtherPlayer(OutingPlayerController otherPlayerController)
        {
            var userId = otherPlayerController.UserId;

            // Dropping the cached avatar texture and user data forces Get to fetch fresh
            // information for this user.
            UserAvatarTextureManager.Instance.Remove(userId);
            OtherUserDataManager.Instance.Remove(userId);


            // プレイヤーのリソースを取得
            OtherUserDataManager.Instance.Get(
                userId,
                info =>
                {
                    if(info == null) {
                        return;
                    }

                    // The controller may have been destroyed while the request was pending;
                    // Unity's overloaded null check catches that.
                    if(otherPlayerController == null || otherPlayerController.gameObject == null) {
                        return;
                    }

                    otherPlayerController.Outfit = info.outfit;
                    otherPlayerController.IsFriend = info.IsFriend;
                    // Blocked users get no name label, no greeting balloon and no tap handling,
                    // but are still listed below.
                    if(info.IsBlocking) {
                        otherPlayerController.IsBlocking = true;
                    } else {
                        otherPlayerController.worldUINameController = PlayerBalloonManager.Instance.CreatePlayerName(info.userProfile.name, info.IsFriend, otherPlayerController.Pivot);
                        if(!info.isGreeted) {
                            SetGreetingBalloon(otherPlayerController);
                        }
                        // This subscription is not tied to any lifetime with AddTo.
                        otherPlayerController.OnTapAsObservable
                                             .Subscribe(onTapOtherPlayer.OnNext);
                    }

                    if(otherPlayerControllers.Contains(otherPlayerController) == false) {
                        otherPlayerController.transform.SetParent(this.transform);

                        otherPlayerControllers.Add(otherPlayerController);
                        onOutingPlayerConnected.OnNext(otherPlayerController);
                    }
                },
                Debug.LogException
            );

			// プレイヤー削除時の処理
			Selririx.Framework.SingletonMonoBehaviour<PhotonManager>.Instance.OnPhotonPlayerDisconnectedObservable
                .Where(x => x.ID == otherPlayerController.photonView.ownerId)
				.Subscribe(a => {
					// The disconnect subscription is tied to the controller's GameObject, so it
					// ends when that object is destroyed; it is made whether or not the data
					// request succeeds.
					this.RemoveOtherPlayer(otherPlayerController);
				}).AddTo(otherPlayerController.gameObject);
        }

		public void RemoveOtherPlayer(OutingPlayerController otherPlayerController)
		{
			otherPlayerController.RemoveOtherManekin();
			otherPlayerControllers.Remove(otherPlayerController);
			otherPlayerController.DestroyUIObject();
		}

		/// <summary>
		/// The balloon tracks the player's Overhead every frame through ObserveEveryValueChanged,
		/// and that tracking stops when the balloon object is destroyed. The controller keeps the
		/// balloon so Greet can destroy it.
		/// </summary>
		public void SetGreetingBalloon(OutingPlayerController otherPlayerController)
		{
            var balloonController = PlayerBalloonManager.Instance.CreateGreetingBalloon(null);
            
            // SubscribeWithState passes this player along so the tap reports which player's
            // balloon was touched.
            balloonController.OnTapBalloonObservable
                .SubscribeWithState(otherPlayerController, (_,p) => onTapGreetingBalloon.OnNext(p));

            otherPlayerController.Overhead.ObserveEveryValueChanged(t => t.position)
                                 .Subscribe(p => balloonController.transform.position = p)
                                 .AddTo(balloonController.gameObject);

            otherPlayerController.greetingBalloonController = balloonController;
		}

		/// <summary>
		/// Returns the result of MoveToSync for the local player.
		/// </summary>
		public bool Move(Vector3 position)
		{
			return PlayerController.MoveToSync(position);
		}

		public void Warp(Vector3 position)
		{
			PlayerController.WarpManekin(position);
		}

		public void Turn(Vector3 targetPosition)
		{
			PlayerController.SetTurnSync(targetPosition);
		}

		/// <summary>
		/// Looks up a remote player by Photon player id and turns toward them; does nothing when no
		/// player matches.
		/// </summary>
		public void Turn(int id)
		{
			var otherPlayer = otherPlayerControllers.Find(x => x.photonView.owner.ID == id);

			if (otherPlayer != null)
			{
				Turn(otherPlayer.CurrentPosition);
			}
		}

		public void SetAnimationKey(string animationName, bool loop = false, Action afterAction = null)
		{
			PlayerController.SetAnimationKeySync(animationName, loop, afterAction);
		}

        /// <summary>
        /// One pass of manekin switching. Remote players are sorted least preferred first; the
        /// first hiddenPlayerCount eligible players are hidden, at most two per pass, and the
        /// remaining ones are shown one at a time, most preferred first.
        /// </summary>
        private IEnumerator SwitchManekinCoroutine()
        {
            // Guards against overlapping passes.
            if (this.isSwitching)
            {
                yield break;
            }

            this.isSwitching = true;

            // Zero or negative when all remote players fit within MaxCount, in which case every
            // eligible player goes to the visible list.
            var hiddenPlayerCount = otherPlayerControllers.Count - Selririx.Pocoran.Manager.ManekinManager.MaxCount;
            var index = 0;

            // Ids of users that have a manekin assigned when the pass starts; used to choose who
            // to remove and who still needs one.
            var currentOthers = Selririx.Framework.SingletonMonoBehaviour<Selririx.Pocoran.Manager.OtherManekinManager>.Instance.GetCurrentOthersId();

            // 削除するプレイヤーの数
            var playerRemoved = 0;

            var becomeVisiblePlayers = new List<OutingPlayerController>();

            // Ascending order under PlayerSwitchComparer puts destroyed and off-screen players
            // first, then non-friends, then friends, each farther before nearer.
            var players = otherPlayerControllers.OrderBy(x => x, this.switchComparer).GetEnumerator();
            while (players.MoveNext())
            {
                var player = players.Current;

                // Blocked players and players whose manekin texture is still loading are skipped
                // without advancing index, so they neither count toward nor take a hidden slot.
                if (player.IsBlocking)
                    continue;

                // ロードが完了していなければスキップ
                if (player.manekinController != null)
                {
                    if (player.manekinController.TextureController.IsLoadComplete == false)
                        continue;
                }

                if (hiddenPlayerCount > 0 && index < hiddenPlayerCount)
                {
                    // Removes at most two manekins per pass; players without one only use up a
                    // hidden slot.
                    if (playerRemoved < 2 && currentOthers.Contains(player.UserId))
                    {
                        try {
                            player.RemoveOtherManekin();
                        } catch (Exception e) {
                            // A failed removal is logged and still counted, and the loop goes on.
                            this.isSwitching = false;
                            Debug.LogError(e);
                        }
                        playerRemoved++;
                    }
                    index++;
                }
                else
                {
                    // Inserting at the front reverses the order, so the most preferred players are
                    // loaded first.
                    becomeVisiblePlayers.Insert(0, player);  
                    index++;
                }
            }

            int count = becomeVisiblePlayers.Count;
            for(int i = 0; i < count; i ++)
            {
                var player = becomeVisiblePlayers[i];
                if(player != null && !currentOthers.Contains(player.UserId))
                {
                    // 他人用のマネキンが無い場合は処理を飛ばす
                    if (ManekinManager.Instance.GetOtherPlayerManekin() == null)
                    {
                        continue;
                    }

                    player.SetOtherManekin(false);
                    float time = Time.realtimeSinceStartup;

                    // Waits for this player's texture before loading the next one. It stops early
                    // when the player loses its manekin slot, switching is stopped, the player is
                    // destroyed, or after 15 seconds.
                    while (player.manekinController == null || player.manekinController.TextureController.IsLoadComplete == false)
                    {
						if (!OtherManekinManager.Instance.IsUsed(player.UserId) || !activeSwitchManekin)
                        {
                            break;
                        }
                        yield return null;

                        if (player == null)
                        {
                            break;
                        }

                        var sec = Time.realtimeSinceStartup - time;

                        if(sec >= 15f)
                        {
                            break;
                        }
                    }
                }
            }
            this.isSwitching = false;
        }

		/// <summary>
		/// Emits the local player at once if it exists; otherwise waits for the local player's
		/// connection event. The waiting stream never completes on its own.
		/// </summary>
		public static IObservable<OutingPlayerController> OnMyPlayerConnectedAsObservable()
		{
			if (SingletonMonoBehaviour<OutingPlayerManager>.Instance.PlayerController == null)
			{
				return SingletonMonoBehaviour<OutingPlayerManager>.Instance.OnOutingPlayerConnectedAsObservable
						.Where(x => x.photonView.isMine);
			}
			else
			{
				return Observable.Return(SingletonMonoBehaviour<OutingPlayerManager>.Instance.PlayerController);
			}
		}

		/// <summary>
		/// For another user, emits the already listed controller first if there is one, then any
		/// later connection events for the same user id.
		/// </summary>
		public static IObservable<OutingPlayerController> OnPlayerConnectedAsObservable(long userId)
		{
			if (userId == UserSettings.GetId())
			{
				return OnMyPlayerConnectedAsObservable();
			}

			var other = SingletonMonoBehaviour<OutingPlayerManager>.Instance.FindPlayerByAccrountId(userId);

			var others = SingletonMonoBehaviour<OutingPlayerManager>.Instance.OnOutingPlayerConnectedAsObservable
					.Where(x => x.UserId == userId);

			if (other == null)
			{
				return others;
			}
			else
			{
				return Observable.Merge(Observable.Return(other), others);
			}
		}

		/// <summary>
		/// The owner id is read on each disconnect event, and only a matching event is mapped to
		/// the given player.
		/// </summary>
		public static IObservable<OutingPlayerController> OnPlayerDisconnectedAsObservable(OutingPlayerController player)
		{
			return SingletonMonoBehaviour<PhotonManager>.Instance.OnPhotonPlayerDisconnectedObservable
					.Where(y => y.ID == player.photonView.ownerId)
					.Select(_ => player);
		}

		/// <summary>
		/// Filled by the outfit score response in Create.
		/// </summary>
		private long playerCodePoint;

		/// <summary>
		/// True while a switch pass runs; also blocks UpdateSwitchManekin.
		/// </summary>
		private bool isSwitching;

		/// <summary>
		/// Each call adds another subscription to tap events, and none of them is ever disposed, so
		/// calling this twice runs both handlers on each tap.
		/// </summary>
		public void SetTapOtherPlayerCondition(Func<OutingPlayerController, bool> predicate, Action onOpenedAction, Action onClosedAction)
		{
			onTapOtherPlayer
					.Subscribe(player =>
			{
					// フォーカスを設定
				CameraMoveManager.Instance.ConnectedPlayerTransform = player.manekinPlacementNode.transform;

				// The first callback opens the full profile when the predicate allows it (a null
				// predicate always allows); the others refocus the camera on the player, send a
				// like, or clear the focus and move the camera.
				compactProfileController.Open(player.UserId, otherUserInfo =>
				{
					if (predicate == null || (player != null && predicate(player)))
					{
						if (onOpenedAction != null)
						{
							onOpenedAction();
						}

						var controller = this.ShowPlayerProfile(player.UserId, onClosedAction);

						controller.onLikeTo += () =>
						{
							if (player != null)
							{
								player.LikeSync();
							}
						};

						controller.onBlock += (_) =>
						{
							if (player != null)
							{
								player.IsBlocking = true;
							}
						};
					}
				},
				() => {
						if (player != null && player.manekinPlacementNode != null)
						{
							CameraMoveManager.Instance.ConnectedPlayerTransform = player.manekinPlacementNode.transform;
						}
					},
				() =>
				{
					if (player != null)
					{
						player.LikeSync();
					}
				},
				() => {
						CameraMoveManager.Instance.ConnectedPlayerTransform = null;
						CameraMoveManager.Instance.PlayerCamera.Move();
					});
			});
		}

		public OtherPlayerProfilePopup ShowPlayerProfile(long userId, Action onClosedAction)
		{
			var controller = SingletonMonoBehaviour<PopupManager>.Instance.CreateOnUIOverlay(otherProfilePopup);
			controller.SetInfo(userId, onClosedAction);

			return controller;
		}

		/// <summary>
		/// Each call adds a subscription. The predicate is called directly, so it must not be null.
		/// </summary>
		public void SetRecievedGreetingCondition(Func<OutingPlayerController, bool> predicate)
		{
			onRecieveGreeting
					.Subscribe(x => {
					// A sender that isn't in the list still drops a greeting ball, at the local
					// player's position.
					if (x == null)
					{
						GetGreetingBall(PlayerController.Pivot.position);
					}
					else if (predicate(x))
					{
						// Pauses movement for the greeting animation; its completion callback
						// restores the animation and resumes movement.
						PlayerController.PauseMoving();
						PlayerController.SetTurnSync(x.CurrentPosition);
						PlayerController.SetTemporaryAnimationKeySync(
							"Greeting",
							false,
							() =>
							{
								GetGreetingBall(x.Pivot.position);
								PlayerController.RestoreAnimationSync();
								PlayerController.UnpauseMoving();
							},
							true);
					}
					else
					{
						GetGreetingBall(x.Pivot.position);
					}
				});
		}

		/// <summary>
		/// Greet runs as a side effect only while the returned stream is subscribed, and once per
		/// subscriber for each tap.
		/// </summary>
		public IObservable<OutingPlayerController> OnTapGreetingBalloonAsObservable(Func<OutingPlayerController, bool> predicate)
		{
			return onTapGreetingBalloon
					.Where(predicate)
					.Do(x => Greet(x));
		}

		/// <summary>
		/// Takes a Photon player id. Remote entries that are null or have no owner are skipped.
		/// </summary>
		public OutingPlayerController FindPlayer(int id)
		{
			if (PhotonNetwork.player.ID == id)
			{
				return PlayerController;
			}

			return otherPlayerControllers.Find(x =>
			{
				if (x == null) return false;

				PhotonPlayer photonViewOwner = x.photonView.owner;

				if (photonViewOwner == null)
				{
					Debug.Log(("photonViewOwner is null"));
					return false;
				}

				return photonViewOwner.ID == id;
			});
		}

		/// <summary>
		/// Searches only remote players, never the local one.
		/// </summary>
		public OutingPlayerController FindPlayerByAccrountId(long id)
		{
			return otherPlayerControllers.Find(x => (x == null) ? false : (x.UserId == id));
		}

		public OutingPlayerController GetPlayer(long userId)
		{
			var isMyUser = PlayerController.UserId == userId;

			return isMyUser ? PlayerController : FindPlayerByAccrountId(userId);
		}

		/// <summary>
		/// Returns null when no known player owns the master client id.
		/// </summary>
		public OutingPlayerController GetMasterClientPlayer()
		{
			var mcid = PhotonNetwork.networkingPeer.mMasterClientId;

			var mp = PlayerController;
			var others = otherPlayerControllers;
			if (mp.photonView.ownerId == mcid)
			{
				return mp;
			}

			return others.FirstOrDefault(p => p.photonView.ownerId == mcid);
		}

		public Vector3 GetMyPlayerPosition()
		{
			return PlayerController.CurrentPosition;
		}

		/// <summary>
		/// Returns null when no remote player has this Photon id.
		/// </summary>
		public Vector3? GetOtherPlayerPosition(int id)
		{
			foreach (OutingPlayerController otherPlayerController in this.otherPlayerControllers)
			{
				if (otherPlayerController.photonView.owner.ID == id)
				{
					return otherPlayerController.CurrentPosition;
				}
			}

			return null;
		}

		/// <summary>
		/// Keeps whichever position is closest to the local player; on a tie the earlier one wins.
		/// Aggregate needs at least one element.
		/// </summary>
		public Vector3 GetNearestPosition(List<Vector3> targetPositions)
		{
			Vector3 pos = this.GetMyPlayerPosition();

			return targetPositions.Aggregate((p, c) =>
			{
				return (Vector3.Distance(c, pos) < Vector3.Distance(p, pos)) ? c : p;
			});
		}

		public Vector3 GetBalloonAdventPoint()
		{
			return this.PlayerController.Overhead.position;
		}

		public Vector3 BalloonAdventPoint
		{
			get
			{
				return PlayerController.Overhead.position;
			}
		}

		public long PlayerCodePoint
		{
			get
			{
				return playerCodePoint;
			}
		}

		/// <summary>
		/// The local player counts toward the room total, so with 4 players in the room this is
		/// true once 3 remote players are listed.
		/// </summary>
		public bool IsInstantiateAll()
		{
			return otherPlayerControllers.Count >= PhotonUtil.GetPlayerCount() - 1;
		}

		/// <summary>
		/// Records the target and removes its balloon. The request is sent only if this user id has
		/// no cached response. The AsyncSubject keeps its result after completing, so
		/// InvokeGreeting can subscribe later and still get it. The analytics event is logged on
		/// every call.
		/// </summary>
		private void Greet(OutingPlayerController targetPlayer)
		{
			if (targetPlayer == null)
			{
				return;
			}

			greetingPlayer = targetPlayer;
			greetingPlayer.DestroyGreetingBalloon();

			var greetedId = greetingPlayer.UserId;

			if (!greetingResponse.ContainsKey(greetedId))
			{
				AsyncSubject<GreetingResponse> response = new AsyncSubject<GreetingResponse>();

				greetingResponse.Add(greetedId, response.AsObservable());

				greetingResultDao.GreetAtField(greetedId, x => response.OnNext(x), ex => response.OnError(ex), () => response.OnCompleted());
			}

            ColomeGAUtil.LogEventWithCustomDim(ColomeGAEvent.Category.Act.ToString(), ColomeGAEvent.Action.Greet.ToString(), "あいさつ to=>" + greetedId.ToString());
		}

		/// <summary>
		/// Requires Greet to have set greetingPlayer. Stops two tile widths short on the side the
		/// local player approaches from: with the local player at x=0 and the target at x=10, the
		/// goal is 10 minus 2×Width.
		/// </summary>
		public void MoveToGreetingPlayer()
		{
			Vector3 myPos = PlayerController.CurrentPosition;
			Vector3 targetPos = greetingPlayer.CurrentPosition;

			if (myPos.x < targetPos.x)
			{
				Move(targetPos - new Vector3(IsometricUtil.Width * 2, 0, 0));
			}
			else
			{
				Move(targetPos + new Vector3(IsometricUtil.Width * 2, 0, 0));
			}
		}

		/// <summary>
		/// Sends the greeting and turns only if the target still exists, but the greeting animation
		/// and onComplete run either way; onComplete must not be null.
		/// </summary>
		public void InvokeGreeting(Action onComplete)
		{
			if (greetingPlayer == null || greetingPlayer.gameObject == null)
			{
			}
			else
			{
                greetingPlayer.SendGreeting();
                Turn(greetingPlayer.CurrentPosition);
			}

			PlayerController.SetAnimationKeyExSync("Greeting", false, () => {
				if (greetingPlayer == null || greetingPlayer.gameObject == null)
				{
				}
				else
				{
					// Captured before subscribing, so the status gain appears where the target
					// stood when the animation ended.
					var adventPos = greetingPlayer.Pivot.position;

					var greetedId = greetingPlayer.UserId;
					if (greetingResponse.ContainsKey(greetedId))
					{
						greetingResponse[greetedId]
						  .Subscribe(x =>
						  {
						  	if (x.result != null)
						  	{
						  		SingletonMonoBehaviour<CollectibleManager>.Instance.GetStatusGain(adventPos, x.result.statusGain);
						  	}
						  }, ex =>
						  {
						  	// Drops a failed response from the cache so the next Greet sends a new
						  	// request.
						  	greetingResponse.Remove(greetedId);
						  	Debug.LogException(ex);
						  });
					}
				}

				onComplete();
			});
		}

        public Camera mainCamera;

        public Camera uICamera;

        static readonly Vector3 BallScale = new Vector3(3f, 3f);
        static readonly float BallCollectScale = 1f;
        static readonly float BallCollectDuration = 0.75f;
        static readonly float EaseOvershot = 2.5f;

        public RectTransform greetingBallCollectTransform;

        public RectTransform collectibleRect;

        public UnityEngine.UI.Image uiGreetingBallPrefab;

        public Animation wGreetingBallPrefab;

        public Selririx.Pocoran.Controllers.Common.ExtendAnimation roomBtnExtendAnimation;

        /// <summary>
        /// Plays the world-space ball animation, then, once it has stopped, swaps it for a UI image
        /// at the same screen spot and flies that image to the collect target.
        /// </summary>
        public void GetGreetingBall(Vector3 adventPos)
        {
            var wGreetingBall = Instantiate(wGreetingBallPrefab);
            wGreetingBall.transform.position = adventPos;
            wGreetingBall.Play();


            // Polls each frame until the animation stops; FirstOrDefault ends the subscription
            // after the first match.
            this.UpdateAsObservable()
                .Where(_ => wGreetingBall.isPlaying == false)
                .FirstOrDefault()
                .Subscribe(_ => {
					var uiGreetingBall = Instantiate(uiGreetingBallPrefab);

                    var wSprite = wGreetingBall.GetComponentInChildren<SpriteRenderer>();

                    Vector3 viewportPoint = (wSprite != null) ? wSprite.transform.position : adventPos;
                    uiGreetingBall.transform.SetParent(collectibleRect);
                    uiGreetingBall.transform.localScale = BallScale;
                    // Goes through viewport coordinates so the position seen by the main camera
                    // maps to the same screen spot under the UI camera.
                    uiGreetingBall.transform.position = uICamera.ViewportToWorldPoint(mainCamera.WorldToViewportPoint(viewportPoint));

                    var collectPos = greetingBallCollectTransform.position;

                    Destroy(wGreetingBall.gameObject);

                    uiGreetingBall.DOColor(Color.white, 0.5f)
                        .OnComplete(delegate () {
                        uiGreetingBall.transform.DOScale(BallCollectScale, BallCollectDuration);
                        // X and Y use different easings over the same duration, so the ball
                        // follows a curved path.
                        uiGreetingBall.transform.DOMoveX(collectPos.x, BallCollectDuration).SetEase(Ease.OutQuad, EaseOvershot);
                        // Only the Y tween's completion cleans up, and then flags the room button.
                        uiGreetingBall.transform.DOMoveY(collectPos.y, BallCollectDuration).SetEase(Ease.InCubic, EaseOvershot).OnComplete(() => {
                            Destroy(uiGreetingBall.gameObject);
                            if(roomBtnExtendAnimation != null)
                            {
                                roomBtnExtendAnimation.Play();
                            }
                            Menu.Instance.bottomMenu.btnRoom.ShowNotice = true;
                        });
                    });
                });
        }

        /// <summary>
        /// Orders so that the least wanted players come first: a null or destroyed player, then
        /// off-screen ones, then non-friends before friends, and farther from the camera before
        /// nearer.
        /// </summary>
        public class PlayerSwitchComparer : IComparer<OutingPlayerController>
        {
            /// <summary>
            /// Camera.main as it was when the comparer was built.
            /// </summary>
            Camera mainCamera;

            public PlayerSwitchComparer()
            {
                this.mainCamera = Camera.main;
            }

            public int Compare(OutingPlayerController l, OutingPlayerController r)
            {
                if (r == null || r.gameObject == null)
                {
                    return 1;
                }

                if (l == null || l.gameObject == null)
                {
                    return -1;
                }

                // When both players are off-screen, the right-hand one is always treated as
                // smaller, so these players have no fixed order among themselves.
                if(this.CheckScreenOut(r.CurrentPosition))
                {
                    return 1;
                }

                if(this.CheckScreenOut(l.CurrentPosition))
                {
                    return -1;
                }

                if (l.IsFriend && r.IsFriend)
                {
                    return this.CompareDistance(l.CurrentPosition, r.CurrentPosition);
                }
                else if (l.IsFriend)
                {
                    return 1;
                }
                else if (r.IsFriend)
                {
                    return -1;
                }

                return this.CompareDistance(l.CurrentPosition, r.CurrentPosition);
            }

            private bool CheckScreenOut(Vector3 wPos)
            {
                // A viewport x or y outside 0..1 means the point lies beyond the screen edge.
                var v = this.mainCamera.WorldToViewportPoint(wPos);

                if (v.x < 0.0f || v.x > 1.0f || v.y < 0.0f || v.y > 1.0f)
                {
                    return true;
                }

                return false;
            }

            private int CompareDistance(Vector3 l, Vector3 r)
            {
                var camPos = this.mainCamera.transform.position;

                var lDis = Vector3.Distance(camPos, l);
                var rDis = Vector3.Distance(camPos, r);

                // Returns 1 for the nearer position, so nearer players sort later.
                if (lDis < rDis)
                {
                    return 1;
                }
                else if (lDis > rDis)
                {
                    return -1;
                }

                return 0;
            }
        }
        /// <summary>
        /// Null until StartSwitchManekin runs.
        /// </summary>
        private PlayerSwitchComparer switchComparer;
	}
}

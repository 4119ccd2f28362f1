/*
 * Moves one player's avatar across an outing map and mirrors its state to other clients over
 * Photon RPCs. A move asks the NavMeshAgent for a path, copies the path corners, and then each
 * frame steps the avatar along them by hand, faster on long paths. It flips the horizontal scale
 * to face the direction of travel and sets render sorting from height on the map. A bit set of
 * moving, computing and paused flags, together with the corner array and its index, is shared
 * state that only OnUpdate advances. OnUpdate starts running once SetManekin has attached an
 * avatar. When no avatar is attached (IsShow false), animation calls skip playback.
 */
using DG.Tweening;
using Selririx.Framework;
using Selririx.Pocoran.Controller;
using Selririx.Pocoran.Controllers.Quest;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Managers.Outing;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Util;
using Spine;
using System;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using Selririx.Pocoran.Utils;

namespace Selririx.Pocoran.Controllers
{
	public class OutingPlayerController : CustomMonoBehaviour
	{
		/// <summary>
		/// Remaining path length at or above which the speed bonus is at full strength; see
		/// MoveNextAgentPathCorner.
		/// </summary>
		private const float MOVE_ACC_THRESH = 30;

		// 下記の状態の OR でこの Controller が動作中
		private const long ST_MOVING = 0x01;
		private const long ST_COMPUTING_PATH = 0x02;
		/// <summary>
		/// Pausing only skips the per-frame step; ST_MOVING stays set and the path is kept.
		/// </summary>
		private const long ST_PAUSE_MOVING = 0x04;


		[SerializeField]
		private PhotonView _photonView;

		bool isBlocking = false;

		public WorldPlayerNameController worldUINameController;
		public PlayerBalloonController greetingBalloonController;


		[SerializeField]
		private Transform pivot;

		[SerializeField]
		private Transform overhead;

		[SerializeField]
		private SpriteRenderer manekinShadow;

		[SerializeField]
		private UnityEngine.Animation likeAnimationPrefab;

		[SerializeField]
		private Collider2D profilePopupCollider;


		/// <summary>
		/// Base speed in agent units per second; speedAcc is added to it for each step.
		/// </summary>
		public float speed = 0.02f;
		private float speedAcc = 0;
		public ManekinController manekinController;

		private IObservable<OutingPlayerController> onTapAsObservable;
		/// <summary>
		/// Created on first access of OnRecieveGreetingObservable; RecieveGreetingRpc emits only
		/// once it exists.
		/// </summary>
		private Subject<long> onRecieveGreeting;

		readonly Subject<bool> onSwitchManekin = new Subject<bool>();
		readonly Subject<bool> onMoveEnd = new Subject<bool>();



		public GameObject manekinPlacementNode;
		public GameObject agentPlacementNode;
		/// <summary>
		/// Used to compute paths; the avatar itself is moved by setting CurrentPosition along the
		/// copied corners.
		/// </summary>
		private NavMeshAgent agent;

		/// <summary>
		/// Destination in world space. OnUpdate compares it with CurrentPosition to spot a request
		/// that needs no movement.
		/// </summary>
		Vector3 nextPosition = Vector3.zero;


		bool startAnimation = false;

		private ManekinMotionModel runAnimation;
		private ManekinMotionModel standAnimation;

		DateTime computePathRequestTime = DateTime.Now;
		/// <summary>
		/// How long OnUpdate waits for the agent to produce a path before it ends the move with
		/// false.
		/// </summary>
		long computePathWaitTimeoutMs = 1000;

		/// <summary>
		/// Time of the last step; the time elapsed since then sets the length of the next step.
		/// </summary>
		DateTime moveStartTime = DateTime.Now;

		MovementPointerController movementPointer;


		private string storeAnimation;
		/// <summary>
		/// Added to the height-based sorting order; set by JumpRpc and OtherInitRpc and sent to
		/// joining players.
		/// </summary>
		private int sortingOrderOffset;

		/// <summary>
		/// Bit set of the ST_ constants, read and changed mainly by OnUpdate.
		/// </summary>
		private long status = 0;

		/// <summary>
		/// When non-zero, replaces the computed sorting order; 0 means unlocked.
		/// </summary>
		private int lockedSortingOrder;



		/// <summary>
		/// MoveToSync treats targets closer than this as already reached.
		/// </summary>
		static readonly float nodeSize = 0.15f;

		/// <summary>
		/// Agent-space corners of the current path. The entry at currentAgentPathIndex is
		/// overwritten with the avatar's interpolated position as it walks. Null means no path.
		/// </summary>
		Vector3[] agentPathCorners = null;
		int currentAgentPathIndex = 0;
		/// <summary>
		/// Path length used for the speed bonus, first summed in UpdateComputedAgentPath.
		/// </summary>
		float totalMoveDistance = 0;
		/// <summary>
		/// Per-frame OnUpdate subscription, created only once in SetManekin.
		/// </summary>
		System.IDisposable updateDisposable;

		System.IDisposable clickDisposable;

		public bool stopWarpFlag = false;

		/// <summary>
		/// Last animation name and loop flag recorded by SetSkeletonAnimation, for
		/// RestoreAnimationSync.
		/// </summary>
		string curStoredAnimation = null;
		bool curStoredAnimationLoop = false;

		private Tweener doScaleTweener = null;


		/// <summary>
		/// Falls back to looking up the PhotonView on this object when none is serialized, and
		/// caches it.
		/// </summary>
		public PhotonView photonView
		{
			get
			{
				if (_photonView == null)
				{
					_photonView = PhotonView.Get(this);
				}
				return _photonView;
			}
		}

		public Selririx.Pocoran.Models.UserOutfit Outfit { get; set; }

		public long UserId { get; set; }
		public bool IsFriend { get; set; }


		/// <summary>
		/// Setting true disables the collider, detaches a shown avatar, hides the shadow and
		/// destroys the name and balloon UI. Setting false only clears the flag and re-enables
		/// nothing.
		/// </summary>
		public bool IsBlocking
		{
			get { return isBlocking; }
			set
			{
				isBlocking = value;

				if (isBlocking)
				{
					var collider = this.GetComponent<Collider2D>();
					if (collider != null)
					{
						collider.enabled = false;
					}

					if (IsShow)
					{
						RemoveOtherManekin();
					}

					// RemoveOtherManekin turns the shadow on, so it is switched off again here.
					manekinShadow.enabled = false;

					DestroyUIObject();
				}
			}
		}

		public bool IsLoginUser
		{
			// True when this instance belongs to the user logged in on this device.
			get { return this.UserId == Selririx.Pocoran.Models.UserSettings.GetId(); }
		}

		public Collider2D ProfilePopupCollider => profilePopupCollider;
		public Transform Pivot => pivot;

		public Transform Overhead => overhead;

		public SkeletonAnimation SkeletonAnimation { get; set; }


		public bool IsShow => manekinController != null;

		public IObservable<OutingPlayerController> OnTapAsObservable
		{
			get
			{
				// Adds the click trigger on first access and caches the mapped stream, so later
				// calls share one observable.
				return this.onTapAsObservable ?? (this.onTapAsObservable
										      = this.GetOrAddComponent<ObservablePointerClickTrigger>(this.gameObject)
												.OnPointerClickAsObservable()
												.Select( _ => this));
			}
		}

		public IObservable<long> OnRecieveGreetingObservable
		{
			get { return onRecieveGreeting ?? (onRecieveGreeting = new Subject<long>()); }
		}

		public IObservable<bool> OnSwitchManekinAsObservable
		{
			get { return onSwitchManekin; }
		}

		public IObservable<bool> OnMoveEndAsObservable
		{
			get { return onMoveEnd; }
		}

		public Vector3 CurrentPosition
		{
			get
			{
				return manekinPlacementNode.transform.position;
			}
			// Setting the position also refreshes sorting, so draw depth follows the new height.
			private set
			{
				manekinPlacementNode.transform.position = value;
				UpdateSortingLayer();
			}
		}

		public bool IsMoving
		{
			get
			{
				return ((status & ST_MOVING) != 0);
			}
		}

		/// <summary>
		/// Destination of the current or last move, not the live position.
		/// </summary>
		public Vector3 LastPosition => this.nextPosition ;

		/// <summary>
		/// Looked up once and cached; needs manekinController to be set on the first access.
		/// </summary>
		public ManekinMotionModel RunAnimation
		{
			get
			{
				if (runAnimation == null)
				{
					runAnimation = manekinController.AnimationController.GetAnimation(ManekinAnimationController.Key.Run.ToString());
				}
				return runAnimation;
			}
		}

		public ManekinMotionModel StandAnimation
		{
			get
			{
				if (standAnimation == null)
				{
					standAnimation = manekinController.AnimationController.GetAnimation(ManekinAnimationController.Key.Stand.ToString());
				}
				return standAnimation;
			}
		}


		void Awake()
		{
			agent = agentPlacementNode.GetComponent<NavMeshAgent>();
		}

		void OnDestroy()
		{
			DestroyUIObject();
		}

		/// <summary>
		/// Binds this instance to the logged-in user and starts loading the avatar in the
		/// background. It creates the name label and sends initial state to each player who
		/// connects later. It also broadcasts the user id to the others.
		/// </summary>
		public void Initialize()
		{
			this.UserId = UserSettings.GetId();
			this.Outfit = ApplicationMonoBehaviour<UserDataManager>.Instance.GetOutfit()[0];
			StartCoroutine(InnerInit());

			this.worldUINameController = SingletonMonoBehaviour<PlayerBalloonManager>.Instance.CreatePlayerName( ApplicationMonoBehaviour<UserDataManager>.Instance.GetProfile().name, false, this.Pivot );

			this.movementPointer = SingletonMonoBehaviour<OutingPlayerManager>.Instance.movementPointer;

			SingletonMonoBehaviour<PhotonManager>.Instance.OnPhotonPlayerConnectedObservable
			                                     .Subscribe(OtherInitSync)
			                                     .AddTo(gameObject);

			// Sent buffered, so players who join later also receive the id.
			IDSync();

			PhotonUtil.RemoveBufferedRpcsWhenDisconnect(this.photonView);
		}

		/// <summary>
		/// Waits frame by frame until the server master data is ready. It then fetches the avatar,
		/// places it under the placement node, and attaches it with SetManekin once the owned user
		/// data is set. Errors from that step are ignored.
		/// </summary>
		System.Collections.IEnumerator InnerInit()
		{
			while (!ApplicationMonoBehaviour<ServerMasterManager>.Instance.IsInit())
			{
				yield return null;
			}

			ApplicationMonoBehaviour<ManekinManager>.Instance.GetPlayerManekin((x) =>
			{
				this.manekinController = x;
				this.manekinController.Put(manekinPlacementNode.transform);

				this.manekinController.SetOwnedUserData(0, () =>
				{
					this.SetManekin(this.manekinController);

				}, (ex) => { });
			});
		}

		/// <summary>
		/// マネキンの移動を途中で止めるフラグ.（メッセージ通信中に外に出てしまう不具合の回避用）
		/// </summary>
		public bool StopWarpFlag
		{
			get { return this.stopWarpFlag; }
			set
			{
				this.stopWarpFlag = value;
			}
		}


		/// <summary>
		/// Same as WarpManekin but ignores stopWarpFlag.
		/// </summary>
		public void ForceWarpManekin(Vector3 targetPosition)
		{
			StopMoving();
			CurrentPosition = targetPosition;
			this.nextPosition = targetPosition;
		}

		/// <summary>
		/// Cancels any path and sets both the position and the destination to the target, so
		/// OnUpdate sees nothing left to do. It does nothing while stopWarpFlag is set.
		/// </summary>
		public void WarpManekin(Vector3 targetPosition)
		{
			if (stopWarpFlag)
			{
				Debug.Log("Cannot Warp" + targetPosition);
				return;
			}

			StopMoving();
			CurrentPosition = targetPosition;
			this.nextPosition = targetPosition;
		}

		public void SetScale(Vector3 scale)
		{
			if (manekinPlacementNode.transform.localScale !=  scale)
			{
				manekinPlacementNode.transform.localScale = scale;
			}
		}

		/// <summary>
		/// Keeps the current facing: the sign of the target x follows the current scale. Example:
		/// current x is -1 and the target is (2,2,1), so it tweens to (-2,2,1). A running tween is
		/// killed first.
		/// </summary>
		public void DOScale(Vector3 scale, float duration)
		{
			if (doScaleTweener != null && doScaleTweener.IsPlaying())
			{
				doScaleTweener.Kill(false);
			}

			var x = GetScale().x > 0 ? scale.x : scale.x * -1;
			doScaleTweener = manekinPlacementNode.transform.DOScale(new Vector3(x, scale.y, scale.z), duration);
		}

		/// <summary>
		/// Returns Vector3.one when the placement node is gone.
		/// </summary>
		public Vector3 GetScale()
		{
			if (manekinPlacementNode != null) 
			{
				return manekinPlacementNode.transform.localScale;
			}
			return Vector3.one;
		}

		/// <summary>
		/// With an avatar, reads the renderer. Otherwise it uses the locked order or the pivot
		/// height plus offset. Example: pivot y 1.5 and offset 0 give -150.
		/// </summary>
		public int GetSortingOrder()
		{
			if (IsShow)
			{
				return manekinController.MeshRenderer.sortingOrder;
			}
			return lockedSortingOrder != 0 ? lockedSortingOrder : (int)(-Pivot.transform.position.y * 100) + sortingOrderOffset;
		}

		/// <summary>
		/// Faces right (positive x scale) when the target is to the right, left otherwise. An equal
		/// x leaves the facing unchanged.
		/// </summary>
		public void Turn(Vector3 targetPosition)
		{
			Vector3 scale;
		
			if (this.CurrentPosition.x == targetPosition.x)
			{
				return;
			}

			scale = this.manekinPlacementNode.transform.localScale;

			if (this.CurrentPosition.x < targetPosition.x)
			{
				scale = (scale.x < 0) ? new Vector3(-scale.x, scale.y, scale.z) : scale;
			}
			else
			{
				scale = (scale.x > 0) ? new Vector3(-scale.x, scale.y, scale.z) : scale;
			}

			SetScale(scale);
		}

		// Set a sorting order.
		public void SetSortingOrder(int sortingOrder)
		{
			if (IsShow)
			{
				manekinController.MeshRenderer.sortingOrder = (lockedSortingOrder != 0) ? lockedSortingOrder : sortingOrder + sortingOrderOffset;
			}
		}

		// Update the sorting layer value.
		public void UpdateSortingLayer()
		{
			// Lower positions draw on top: y -2 gives 200, y 1 gives -100.
			var sortingOrder = (int)(-Pivot.transform.position.y * 100);
			SetSortingOrder(sortingOrder);
		}
		/// <summary>
		/// Pass 0 to release the lock.
		/// </summary>
		public void LockSortingOrder(int order)
		{
			this.lockedSortingOrder = order;
			UpdateSortingLayer();
		}

		/// <summary>
		/// Attaches an avatar and points the animation and outfit at it, then refreshes sorting.
		/// The shadow is hidden while an avatar is shown.
		/// </summary>
		void SetManekin(ManekinController manekinController)
		{
			this.manekinController = manekinController;
			this.SkeletonAnimation = manekinController.AnimationController.Manekin;
			manekinController.AnimationController.SetOutfit(manekinController.TextureController.outfit);

			// Initialize the sorting layer.
			UpdateSortingLayer();

			// Guards against adding another per-frame subscription each time the avatar is
			// switched.
			if (this.updateDisposable == null)
			{
				// マネキン情報は即時更新(毎Frame)
				this.updateDisposable = Observable.EveryUpdate().Subscribe(_ => OnUpdate()).AddTo(this.gameObject);
			}

			this.manekinShadow.enabled = false;
		}

		/// <summary>
		/// Asks the manager for this user's avatar. On success it attaches the avatar and emits
		/// true on OnSwitchManekin; failures are ignored.
		/// </summary>
		public void SetOtherManekin(bool waitUntil = true)
		{
			if (manekinPlacementNode != null)
			{
				SingletonMonoBehaviour<OtherManekinManager>.Instance.EntryRemoveByIndex(
					this.UserId,
					manekinPlacementNode.transform,
					(manekinController) =>
					{
						this.SetManekin(manekinController);
						this.onSwitchManekin.OnNext(true);
					},
					(ex) => { }, 1, null, waitUntil: waitUntil
				);
			}
		}
		/// <summary>
		/// Releases the avatar's texture cache and detaches it, showing the shadow instead. Emits
		/// false on OnSwitchManekin.
		/// </summary>
		public void RemoveOtherManekin()
		{
			UnityEngine.Debug.Log("RemoveOtherManekin");

			if (this.manekinShadow != null)
			{
				this.manekinShadow.enabled = true;
			}

			if (this.manekinController != null && this.manekinController.TextureController != null)
			{
				this.manekinController.TextureController.ReleaseTextureCache();
			}
			this.manekinController = null;
			this.SkeletonAnimation = null;
			SingletonMonoBehaviour<OtherManekinManager>.Instance.RemoveByUserId(this.UserId);
			this.onSwitchManekin.OnNext(false);
		}

		/// <summary>
		/// Only drops the path. Status flags stay as they are, so the next OnUpdate finds a null
		/// path and runs OnLeaveMoving if ST_MOVING was set.
		/// </summary>
		public void StopMoving()
		{
			this.agent.Stop();
			this.agentPathCorners = null;
			this.currentAgentPathIndex = 0;
		}

		public void PauseMoving()
		{
			this.status |= ST_PAUSE_MOVING;
		}

		/// <summary>
		/// Resets the step clock so the time spent paused does not turn into one long jump on the
		/// next step.
		/// </summary>
		public void UnpauseMoving()
		{
			this.moveStartTime = DateTime.Now;
			this.status &= ~ST_PAUSE_MOVING;
		}

		public void DestroyUIObject()
		{
			this.DestroyUIName();
			this.DestroyGreetingBalloon();
		}

		public void DestroyGreetingBalloon()
		{
			if (greetingBalloonController != null)
			{
				greetingBalloonController.Destroy();
				greetingBalloonController = null;
			}
		}

		public void DestroyUIName()
		{
			if (this.worldUINameController != null)
			{
				this.worldUINameController.Destroy();
				this.worldUINameController = null;
			}
		}

		/// <summary>
		/// キー指定でアニメーション.
		/// </summary>
		public void SetAnimation(string key, bool loop = false, Action onComplete = null)
		{
			if (!IsShow)
			{
				onComplete.Call();
				return;
			}

			manekinController.AnimationController.SetAnimation
				(key, 0, loop, onComplete);
		}

		/// <summary>
		/// 指定したキーの先のアニメーションを追加
		/// </summary>
		public void AddAnimation(string key, bool loop = false, Action onComplete = null)
		{
			if (!IsShow)
			{
				onComplete.Call();
				return;
			}

			manekinController.AnimationController.AddAnimation
				(key, 0, loop, onComplete);
		}

		/// <summary>
		/// Records the name and loop flag even without an avatar, for RestoreAnimationSync.
		/// </summary>
		public void SetSkeletonAnimation(string animationName, bool loop = false, Action onComplete = null)
		{
			if (!IsShow)
			{
				onComplete.Call();
			}
			else
			{
				SkeletonAnimation.SetAnimation(animationName, loop, onComplete);
			}
			curStoredAnimation = animationName;
			curStoredAnimationLoop = loop;
		}

		/// <summary>
		/// Queues the animation after the current one on track 0 with no delay; onComplete is
		/// attached to the entry's Complete event.
		/// </summary>
		public void AddSkeletonAnimation(string animationName, bool loop = false, Action onComplete = null)
		{
			if (!IsShow)
			{
				onComplete.Call();
				return;
			}
			//MEMO: +loopを渡すとデフォルトのループが機能しないので一旦0を渡し常時falseにしている
			TrackEntry trackEntry = SkeletonAnimation.state.AddAnimation(0, animationName, false, 0);
			if (onComplete != null)
			{
				trackEntry.Complete += (state, trackIndex, loopCount) => { onComplete(); };
			}
		}

		/// <summary>
		/// 待機アニメーションを設定.
		/// </summary>
		public void SetStandAnimation(bool isClear = true)
		{
			if (!IsShow)
			{
				return;
			}

			var current = SkeletonAnimation.state.GetCurrent(0);
			if (current == null || current.Loop)
			{
				SkeletonAnimation.state.ClearTracks();
				SetSkeletonAnimation(StandAnimation.motion, true);
				return;
			}

			if (isClear)
			{
				SkeletonAnimation.state.ClearTracks();
			}
			SkeletonAnimation.state.AddAnimation(0, StandAnimation.motion, true, 0);
		}

		/// <summary>
		/// Restarts only when the motion differs, so a loop already playing is not reset.
		/// </summary>
		private void SetAnimation(ManekinMotionModel animation)
		{
			if (!IsShow)
			{
				return;
			}

			if (SkeletonAnimation.AnimationName != animation.Motion)
			{
				SkeletonAnimation.state.SetAnimation(0, animation.Motion, true);
			}
		}

		/// <summary>
		/// OnUpdate reads this as the sign that the agent has produced a path whose corners can be
		/// taken.
		/// </summary>
		public bool IsAgentMoving()
		{
			return this.agent.remainingDistance > this.agent.stoppingDistance || (this.agent.hasPath && this.agent.velocity.magnitude > 0);
		}

		private void OnEnterMoving()
		{
			UnpauseMoving();
		}


		/// <summary>
		/// Advances the avatar by elapsed time × (speed + speedAcc) along the corners. Example: 500
		/// ms at speed 0.02 with bonus 1 gives 0.51. With corners A(0,0), B(0.3,0), C(0.3,1),
		/// segment AB (0.3) is used up, leaving 0.21, so it returns (0.3,0.21) and stores it as the
		/// new start corner. Reaching the end returns the last corner and clears the path.
		/// </summary>
		private Vector3? MoveNextAgentPathCorner()
		{
			var now = DateTime.Now;

			// Sets the speed bonus. A remaining length of 60 gives min(2,1)=1. At 20 a non-zero
			// bonus is kept; at 9 it drops to 0.3. A path that starts shorter than 30 keeps a
			// bonus of 0.
			if (MOVE_ACC_THRESH <= totalMoveDistance)
			{
				speedAcc = Mathf.Min(totalMoveDistance / MOVE_ACC_THRESH, 1f);
			}
			else if (speedAcc != 0)
			{
				// 最終位置に近いので減速
				if (totalMoveDistance <= MOVE_ACC_THRESH / 2)
				{
					speedAcc = totalMoveDistance / MOVE_ACC_THRESH;
				}
			}

			float moveDistance = (float)((now - moveStartTime).TotalMilliseconds / 1000 * (speed + speedAcc));
			moveStartTime = now;

			// Uses up whole segments until the remaining step ends inside one.
			while (currentAgentPathIndex < agentPathCorners.Length - 1)
			{
				var corner0 = agentPathCorners[currentAgentPathIndex];
				var corner1 = agentPathCorners[currentAgentPathIndex + 1];

				var diff = corner1 - corner0;

				var diffDist = diff.magnitude;

				if (moveDistance < diffDist)
				{
					var corner = corner0 + diff.normalized * moveDistance;
					// Overwrites the segment start so the next frame continues from here.
					agentPathCorners[currentAgentPathIndex] = corner;

					totalMoveDistance -= moveDistance;

					return corner;
				}
				else
				{
					moveDistance -= diffDist;
					currentAgentPathIndex++;
				}
			}

			// The whole path is used up: reset the distance, the bonus and the path.
			if ((this.agentPathCorners.Length - 1) <= this.currentAgentPathIndex)
			{
				totalMoveDistance = 0;
				speedAcc = 0;
				var corner = agentPathCorners[agentPathCorners.Length - 1];
				agentPathCorners = null;
				this.currentAgentPathIndex = 0;
				return corner;
			}

			return null;
		}

		/// <summary>
		/// Switches to the looping run animation if needed, then steps along the path. It converts
		/// the point to world space, turns toward it and moves there.
		/// </summary>
		private void OnMoving()
		{
			if (this.IsShow && this.SkeletonAnimation.AnimationName != RunAnimation.motion)
			{
				this.SkeletonAnimation.state.SetAnimation(0, RunAnimation.motion, true);
			}

			// ここでパス上を移動
			if (this.agentPathCorners != null)
			{

				var nextPoint = MoveNextAgentPathCorner();
				if (nextPoint.HasValue)
				{
					var nextPosition = FieldMapController.AgentPointToWorldPoint(nextPoint.Value);
					this.Turn(nextPosition);
					this.CurrentPosition = nextPosition;
				}
				else
				{
					this.agentPathCorners = null;
					this.currentAgentPathIndex = 0;
				}
			}
		}

		/// <summary>
		/// Swaps run for stand only if run is still playing, refreshes sorting and reports a
		/// finished move.
		/// </summary>
		private void OnLeaveMoving()
		{
			Debug.Log(UserId +  "    OnLeaveMoving");
			if (IsShow && SkeletonAnimation.state.GetCurrent(0).animation.name == RunAnimation.motion)
			{
				SetAnimation(this.StandAnimation);
			}

			UpdateSortingLayer();

			NotifyMoveEnd(true);

			return;
		}

		/// <summary>
		/// isMoved is false for failed or timed-out moves.
		/// </summary>
		void NotifyMoveEnd(bool isMoved)
		{
			if (onMoveEnd != null)
			{
				Debug.Log(UserId +  "    Invoke onMoveEnd");
				onMoveEnd.OnNext(isMoved);
			}
		}



		/// <summary>
		/// Cancels any path and snaps the agent to the avatar's position in agent space before
		/// asking for a route. When the request is accepted, it marks computing, stores the request
		/// time and the world destination; OnUpdate then polls for the result.
		/// </summary>
		private bool StartComputeNavMeshPath(Vector3 agentPoint)
		{
			this.StopMoving();

			agent.Warp(FieldMapController.WorldPointToNavAgentPoint(CurrentPosition, 0.5f));

			var ret = this.agent.SetDestination(agentPoint);
			if (ret)
			{
				this.computePathRequestTime = DateTime.Now;
				this.status |= ST_COMPUTING_PATH;

				this.nextPosition = FieldMapController.AgentPointToWorldPoint(agentPoint);

			}
			return ret;
		}

		/// <summary>
		/// Installs a path computed locally or received through SetPathRpc. It sets the destination
		/// from the last corner and snaps the avatar to the first. It also clears the computing
		/// flag and sums the segment lengths; for example (0,0),(3,0),(3,4) give 7.
		/// </summary>
		private void UpdateComputedAgentPath(Vector3[] corners)
		{
			Debug.Log("UpdateComputedAgentPath:" + UserId);
			Debug.Log(" CurrentPosition = " + CurrentPosition);

			// Cloned because MoveNextAgentPathCorner overwrites entries in place, which must not
			// change the caller's array.
			this.agentPathCorners = (Vector3[])corners.Clone();
			this.currentAgentPathIndex = 0;

			moveStartTime = DateTime.Now;

			status &= ~ST_COMPUTING_PATH;

			this.nextPosition = FieldMapController.AgentPointToWorldPoint(this.agentPathCorners[agentPathCorners.Length - 1]);
			CurrentPosition = FieldMapController.AgentPointToWorldPoint(this.agentPathCorners[0]);


			speedAcc = 0;
			totalMoveDistance = 0;
			for (int ii = 0; ii < agentPathCorners.Length - 1; ii++)
			{
				var corner0 = agentPathCorners[ii];
				var corner1 = agentPathCorners[ii + 1];
				var diff = corner1 - corner0;

				totalMoveDistance += diff.magnitude;
			}
		}


		/// <summary>
		/// Stops the agent and warps it back to the avatar's position, then clears the computing
		/// flag. With corners, it installs the path, shows the movement pointer for the local user
		/// and sends the corners to the others. Null or empty corners only end the computation.
		/// </summary>
		private void OnCompuleteComputeNavMeshPath(Vector3[] corners)
		{
			Debug.Log("OnCompuleteComputeNavMeshPath:" + UserId);
			
			agent.Stop();

			var basePosition = FieldMapController.WorldPointToNavAgentPoint(CurrentPosition, 0.5f);
			agent.Warp(basePosition);

			this.status &= ~ST_COMPUTING_PATH;

			if (corners == null || corners.Length == 0)
			{
				return;
			}

			UpdateComputedAgentPath(corners);

			if (this.IsLoginUser)
			{
				this.movementPointer.Show(this.nextPosition);
			}

			SetPathSync(agentPathCorners);
		}

		/// <summary>
		/// Runs each frame. While a path is computing, it waits for a path, a target that needs no
		/// move, or the 1000 ms timeout, and the last two report the end of the move. Otherwise the
		/// presence of a path drives the change into or out of ST_MOVING, and stepping happens only
		/// when not paused.
		/// </summary>
		void OnUpdate()
		{
			if ((status & ST_COMPUTING_PATH) != 0)
			{
				if (IsAgentMoving())
				{
					OnCompuleteComputeNavMeshPath(agent.path.corners);
				}
				else if (this.nextPosition == CurrentPosition) // already to the specified position
				{
					Debug.Log("XXX COMPUTE PATH END (NO MOVE) XXX");
					OnCompuleteComputeNavMeshPath(null);
					NotifyMoveEnd(true);
				}
				else if ((DateTime.Now - computePathRequestTime).TotalMilliseconds >= computePathWaitTimeoutMs)
				{
					Debug.Log("XXX COMPUTE PATH TIMEOUT XXX");
					OnCompuleteComputeNavMeshPath(null);
					NotifyMoveEnd(false);
				}

				return;
			}

			if (agentPathCorners == null)
			{
				if ((status & ST_MOVING) != 0)
				{
					status &= ~ST_MOVING;
					OnLeaveMoving();
					Debug.Log("OnLeaveMoving");
				}
				return;
			}
			else
			{
				if ((status & ST_MOVING) == 0)
				{
					status |= ST_MOVING;
					Debug.Log("OnEnterMoving");
					OnEnterMoving();
				}
			}

			if ((status & ST_PAUSE_MOVING) != 0)
			{
				return;
			}

			OnMoving();
		}

		public PhotonPlayer GetOwner()
		{
			return photonView.owner;
		}

		/// <summary>
		/// Gives (Delay + EndTime) × TimeScale of track 0, or 1 when there is no avatar or track;
		/// timers use it as a wait in seconds. Example: delay 0, end 2, scale 1 gives 2.
		/// </summary>
		public float GetCurrentAnimationTime()
		{
			if (IsShow)
			{
				TrackEntry track = this.SkeletonAnimation.state.GetCurrent(0);
				if (track != null)
				{
					return (track.Delay + track.EndTime) * track.TimeScale;
				}
			}
			return 1;
		}

		/// <summary>
		/// Buffered to the others; the overload below targets one player and is not buffered.
		/// </summary>
		public void IDSync()
		{
			photonView.RPC( "IDRpc", PhotonTargets.OthersBuffered, UserId);
		}
		public void IDSync(PhotonPlayer targetPlayer)
		{
			photonView.RPC( "IDRpc", targetPlayer, UserId);
		}

		/// <summary>
		/// Defaults to All, so this client warps too.
		/// </summary>
		public void SetPositionSync(Vector3 targetPosition, PhotonTargets photonTarget = PhotonTargets.All)
		{
			photonView.RPC("SetPositionRpc", photonTarget, targetPosition);
		}

		public void SetPositionSync(Vector3 targetPosition, PhotonPlayer targetPlayer)
		{
			photonView.RPC("SetPositionRpc", targetPlayer, targetPosition);
		}

		public void SetTurnSync(Vector3 targetPosition)
		{
			photonView.RPC("SetTurnRpc", PhotonTargets.All, targetPosition);
		}

		/// <summary>
		/// Replays the stored animation only if it was recorded as looping, then clears it. Others
		/// receive isPause false, so they also stop moving.
		/// </summary>
		public void RestoreAnimationSync()
		{
			Debug.Log("___ storedAnimation = " + curStoredAnimation);

			if (!this.curStoredAnimationLoop)
			{
				curStoredAnimation = null;
			}
			if (curStoredAnimation != null)
			{
				string animationName = curStoredAnimation;
				curStoredAnimation = null;

				this.SkeletonAnimation.SetAnimation(animationName, true, null);

				photonView.RPC("SetAnimationRpc", PhotonTargets.Others, animationName, true, false);
			}
		}

		/// <summary>
		/// A one-shot clears the stored animation. A looping one puts back the stored animation
		/// that was there before, so RestoreAnimationSync still returns to it.
		/// </summary>
		public void SetTemporaryAnimationKeySync(string animationName, bool loop = false, Action onComplete = null, bool isPause = false)
		{
			var prevAnimation = curStoredAnimation;
			var prevLoop = curStoredAnimationLoop;

			this.SetAnimationKeySync(animationName, loop, onComplete, isPause);

			if (!loop)
			{
				curStoredAnimation = null;
				curStoredAnimationLoop = false;
			}
			else
			{
				curStoredAnimation = prevAnimation;
				curStoredAnimationLoop = prevLoop;
			}
			Debug.Log("curStoredAnimation = " + curStoredAnimation);
		}

		/// <summary>
		/// Maps the key to a motion name through the avatar's animation table and falls back to the
		/// key itself when none is found or the name is empty. Needs manekinController to be set.
		/// </summary>
		public void SetAnimationKeySync(string animationName, bool loop = false, Action onComplete = null, bool isPause = false)
		{

			var animation = manekinController.AnimationController.GetAnimation(animationName);
			string motionName = null;
			if (animation != null)
			{
				motionName = animation.GetMotion();
			}
			else
			{
				Debug.Log("-- animation not found. " + animationName);
			}
			if (string.IsNullOrEmpty(motionName))
			{
				motionName = animationName;
			}

			SetSkeletonAnimation(motionName, loop, onComplete);

			photonView.RPC("SetAnimationRpc", PhotonTargets.Others, motionName, loop, isPause);
		}

		/// <summary>
		/// onComplete is not passed to the animation; a timer fires it after
		/// GetCurrentAnimationTime, measured just after the animation starts.
		/// </summary>
		public void SetAnimationKeyExSync(string animationName, bool loop = false, Action onComplete = null)
		{
			SetAnimationKeySync(animationName, loop, null, false);

			// アニメーションは指定時間動かしておき、一通り終わったところを待機する
			Observable.Timer(TimeSpan.FromSeconds(GetCurrentAnimationTime()))
				.Subscribe(_ =>
				{
					if (onComplete != null)
					{
						onComplete();
					}
				});
		}

		/// <summary>
		/// Sends the current animation and its loop flag to one player.
		/// </summary>
		public void SetAnimationSync(PhotonPlayer targetPlayer)
		{
			string name;
			name = this.SkeletonAnimation.AnimationName;
			photonView.RPC("SetAnimationRpc", targetPlayer, name, this.SkeletonAnimation.state.GetCurrent(0).Loop, false);
		}

		public bool IsStand()
		{
			if (IsShow && !IsMoving)
			{
				TrackEntry track = this.SkeletonAnimation.state.GetCurrent(0);
				
				if (track != null)
				{
					return track.Animation.Name == StandAnimation.Motion;
				}
			}
			return false;
		}

		/// <summary>
		/// Snaps the target to the NavMesh within IsometricUtil.Width, then computes a path from
		/// the placement node. Only a complete path counts as reachable.
		/// </summary>
		public bool IsReachable(Vector3 worldPosition)
		{
			Debug.Log("IsReachable: " + worldPosition);

			var agentPoint = FieldMapController.WorldPointToNavAgentPoint(worldPosition, 0.5f);
			var baseAgentPoint = FieldMapController.WorldPointToNavAgentPoint(manekinPlacementNode.transform.position, 0.5f);

			Debug.Log("worldPosition = " + worldPosition);
			NavMeshHit hit = new NavMeshHit();

			var sampled = NavMesh.SamplePosition(agentPoint, out hit, IsometricUtil.Width, NavMesh.AllAreas);
			if (!sampled || !hit.hit)
			{
				Debug.Log("Not Reachable. SamplePosition: sampled = " + sampled + ", hit.hit = " + hit.hit);
				return false;
			}

			NavMeshPath path = new NavMeshPath();
			var calced = NavMesh.CalculatePath(baseAgentPoint, agentPoint, NavMesh.AllAreas, path);
			if (!calced)
			{
				Debug.Log("Not Reachable. CalculatePath: calced = " + calced);
				return false;
			}

			if (path.status != NavMeshPathStatus.PathComplete)
			{
				Debug.Log("Not Reachable. Path is not completed:" + path);
				return false;
			}

			return true;
		}

		/// <summary>
		/// If the agent refuses the destination, the move ends at once and OnMoveEnd reports false.
		/// </summary>
		private bool MoveTo(Vector3 worldPosition)
		{
			Debug.Log("-- MoveTo --:" + worldPosition);

			var agentPoint = FieldMapController.WorldPointToNavAgentPoint(worldPosition, 0.5f);

			var ret = this.StartComputeNavMeshPath(agentPoint);

			if (!ret)
			{
				OnCompuleteComputeNavMeshPath(null);
				NotifyMoveEnd(false);
			}

			return ret;
		}

		/// <summary>
		/// Targets within nodeSize end at once without pathing. Example: (1,1,0) to (1.1,1,0) is
		/// 0.1 &lt; 0.15, so true is emitted. Other clients learn of the path later through
		/// SetPathSync.
		/// </summary>
		public bool MoveToSync(Vector3 worldPosition)
		{
			if (Vector3.Distance(CurrentPosition, worldPosition) < nodeSize)
			{
				this.onMoveEnd.OnNext(true);
				return true;
			}
			return this.MoveTo(worldPosition);
		}

		/// <summary>
		/// Moves in a straight tween that bypasses the NavMesh, on all clients by default.
		/// </summary>
		public void MoveToIgnoreNavMeshSync(Vector3 targetPos, string animationName, bool loop, float duration, float delay, int lockSortingOrder=0, PhotonTargets target = PhotonTargets.All)
		{
			photonView.RPC("MoveToIgnoreNavMeshRpc", target, targetPos, animationName, loop, duration, delay, lockSortingOrder);
		}

		/// <summary>
		/// The others replay these corners with UpdateComputedAgentPath instead of computing their
		/// own path.
		/// </summary>
		private void SetPathSync(Vector3[] agentPositions)
		{
			Debug.Log(UserId +" XXXX SetPathSync (sync others) XXXX");
			photonView.RPC( "SetPathRpc", PhotonTargets.Others, agentPositions );
		}

		public void SendGreeting()
		{
			// Sent to the owner, who receives the sender's ID.
			photonView.RPC("RecieveGreetingRpc", photonView.owner);
		}

		public void SyncedCallBack(PhotonPlayer targetPlayer)
		{
			photonView.RPC("SyncedCallBackRpc", targetPlayer);
		}

		/// <summary>
		/// Called for each newly connected player through the subscription in Initialize.
		/// </summary>
		public void OtherInitSync(PhotonPlayer targetPlayer)
		{
			photonView.RPC("OtherInitRpc", targetPlayer, manekinPlacementNode.transform.position, manekinPlacementNode.transform.localScale, GetSortingOrder(), sortingOrderOffset);
		}

		public void SortingOrderOffsetSync(PhotonPlayer targetPlayer)
		{
			photonView.RPC("SortingOrderOffsetRpc", targetPlayer, sortingOrderOffset);
		}

		public void JumpSync(int sortingOrderOffset, Vector3 targetPos)
		{
			// Sent via the server so every client, the sender included, runs it in server order.
			photonView.RPC("JumpRpc", PhotonTargets.AllViaServer, sortingOrderOffset, targetPos);
		}

		public void LikeSync()
		{
			photonView.RPC("LikeRpc", PhotonTargets.All);
		}

		#region RPC


		[PunRPC]
		private void SetPositionRpc(Vector3 targetPosition)
		{
			WarpManekin(targetPosition);
		}

		[PunRPC]
		private void SetTurnRpc(Vector3 targetPosition)
		{
			Turn(targetPosition);
		}

		/// <summary>
		/// Without isPause, any path is cancelled. With isPause, the path is kept and stepping
		/// pauses for the animation's length, then resumes. The pause needs an avatar.
		/// </summary>
		[PunRPC]
		private void SetAnimationRpc(string animationName, bool loop, bool isPause)
		{
			if (!isPause)
			{
				StopMoving();
			}


			if (!IsShow)
			{
				return;
			}

			if (isPause)
			{
				PauseMoving();
			}

			this.SkeletonAnimation.state.SetAnimation(0, animationName, loop);

			if (isPause)
			{
				Observable
					.Timer(TimeSpan.FromSeconds(GetCurrentAnimationTime()))
					.Subscribe( _ =>
					{
						UnpauseMoving();
				});
			}
		}

		[PunRPC]
		private void MoveToRpc(Vector3 worldPoint)
		{
			MoveTo(worldPoint);
		}

		[PunRPC]
		private void SetPathRpc(Vector3[] path)
		{
			UpdateComputedAgentPath(path);
		}

		[PunRPC]
		private void IDRpc(long userId)
		{
			// Binds a remote instance to its user and registers it with the manager.
			this.UserId = userId;
			SingletonMonoBehaviour<OutingPlayerManager>.Instance.AddOtherPlayer(this);
		}

		[PunRPC]
		private void RecieveGreetingRpc(PhotonMessageInfo info)
		{
			if (this.onRecieveGreeting != null)
			{
				this.onRecieveGreeting.OnNext(info.sender.ID);
			}
		}


		/// <summary>
		/// The warp respects stopWarpFlag. The offset is stored last, so it applies from the next
		/// sorting update on.
		/// </summary>
		[PunRPC]
		private void OtherInitRpc(Vector3 position, Vector3 scale, int sortingOrder, int sortingOrderOffset)
		{
			WarpManekin(position);
			SetScale(scale);
			SetSortingOrder(sortingOrder);
			this.sortingOrderOffset = sortingOrderOffset;
		}

		/// <summary>
		/// Starts the jump animation 0.8 s in. After 0.4 s it warps to the target and sets the
		/// offset. The null check uses Unity's destroyed-object equality to skip a destroyed
		/// controller.
		/// </summary>
		[PunRPC]
		private void JumpRpc(int sortingOrderOffset, Vector3 targetPos)
		{
			if (IsShow)
			{
				SetSkeletonAnimation("Jump");
				SkeletonAnimation.state.GetCurrent(0).Time = 0.8f;
			}

			Observable.Timer(TimeSpan.FromSeconds(0.4f))
			          .Subscribe(_ =>
			                     {
											if (this == null)
											{
												return;
											}
				                    WarpManekin(targetPos);
				                    this.sortingOrderOffset = sortingOrderOffset;
			                     });
		}

		[PunRPC]
		private void LikeRpc()
		{
			if (likeAnimationPrefab != null && manekinPlacementNode != null)
			{
				// The prefab's own position becomes the local offset under the placement node. The
				// instance is destroyed once it stops playing.
				var likeAnim = Instantiate(likeAnimationPrefab);
				var pos = likeAnim.transform.position;
				likeAnim.transform.SetParent(manekinPlacementNode.transform);
				likeAnim.transform.localPosition = pos;
				likeAnim.Play();
				Observable.EveryUpdate().Where(_ => likeAnim == null || !likeAnim.isPlaying).FirstOrDefault()
				          .Subscribe(_ =>
				                     {
					                     if (likeAnim != null)
					                     {
						                     Destroy(likeAnim.gameObject);
					                     }
				                     });
			}
		}

		/// <summary>
		/// Turns, plays the animation and optionally locks sorting, then tweens the node after the
		/// delay. The tween moves the node directly rather than through CurrentPosition, so sorting
		/// is refreshed only on completion, when OnMoveEnd emits true and any lock is released.
		/// </summary>
		[PunRPC]
		private void MoveToIgnoreNavMeshRpc(Vector3 targetPos, string animationName, bool loop, float duration, float delay, int lockSortingOrder)
		{
			if (IsShow)
			{
				Turn(targetPos);
				SkeletonAnimation.SetAnimation(animationName, loop);

				if (lockSortingOrder != 0)
				{
					LockSortingOrder(lockSortingOrder);
				}
			}

			Observable.Timer(TimeSpan.FromSeconds(delay))
			          .SubscribeWithState(manekinPlacementNode, (_, x) =>
			                                                    {
				                                                    if (x != null)
				                                                    {
					                                                    x.transform.DOMove
					                                                 (targetPos, duration)
					                                                     .OnComplete(() =>
					                                                                 {
					                                                                     if (onMoveEnd != null)
					                                                                     {
						                                                                     onMoveEnd
							                                                                     .OnNext(true);
					                                                                     }

					                                                                     if (lockSortingOrder != 0)
					                                                                     {
						                                                                     LockSortingOrder(0);
					                                                                     }

					                                                                     UpdateSortingLayer();
					                                                                 });
				                                                    }
			                                                    });
		}



		#endregion
	}
}

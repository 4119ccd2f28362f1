/*
 * Runs a trampoline timing task for the local player. OnTaskStart fixes the camera, places the
 * player and chains the start animations, after which StartGame listens to Spine events from the
 * player's animation. A click captures whichever recognised event came last, and a timeout
 * captures failure. On the next end event, Jump plays either a success or a fail result. Success
 * moves the player to jumpPoint and reports completion after the result's total time, while
 * failure reports it when the synced animation ends. OnTaskEnd restores the camera, position and
 * default animations.
 */
using Selririx.Framework;
using Selririx.Pocoran.Controller;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Triggers;
using Spine;
using System;
using System.Linq;
using UniRx;
using UnityEngine;
namespace Selririx.Pocoran.Controllers.Quest
{
	public class TrampolineJumper : TaskObjectBaseController
	{
		[SerializeField]
		private SkeletonAnimation trampoline;
		/// <summary>
		/// The key under which the trampoline skeleton is registered with SyncAnimator, formed from
		/// the type name plus MappedId.
		/// </summary>
		private string trampolineSyncKey;
		/// <summary>
		/// Time.time at game start, compared against timeout.
		/// </summary>
		private float timer;
		private string[] triggers;
		/// <summary>
		/// The last recognised Spine event string; it starts as endTrigger.
		/// </summary>
		private string trigger;
		/// <summary>
		/// Null until a click or a timeout sets it, after which it holds the outcome trigger.
		/// </summary>
		private string resultTrigger;
		[SerializeField]
		private string normalSuccessTrigger = "normal";
		[SerializeField]
		private string rareSuccessTrigger = "rare";
		[SerializeField]
		private string failTrigger = "failed";
		[SerializeField]
		private string endTrigger = "end";
		[SerializeField]
		private TrampolineJumper.Result normalSuccessResult = new TrampolineJumper.Result
		{
			PlayerAnime = "Labyrinth_Trampoline_Jump_Normal",
			TrampolineAnime = "Labyrinth_Trampoline_Jump",
			JumpTotalTime = 1.98f,
			JumpWaitTime = 0f,
			JumpTime = 0.825f
		};
		[SerializeField]
		private TrampolineJumper.Result rareSuccessResult = new TrampolineJumper.Result
		{
			PlayerAnime = "Labyrinth_Trampoline_Jump_Rare1",
			TrampolineAnime = "Labyrinth_Trampoline_Jump",
			JumpTotalTime = 5.94f,
			JumpWaitTime = 0f,
			JumpTime = 0.825f
		};
		[SerializeField]
		private TrampolineJumper.Result failResult = new TrampolineJumper.Result
		{
			PlayerAnime = "Labyrinth_Trampoline_Jump_Failed",
			TrampolineAnime = "Labyrinth_Trampoline_Failed"
		};
		[SerializeField]
		private string playerDefalutAnime = "Stand";
		[SerializeField]
		private string trampolineDefalutAnime = "default";
		[SerializeField]
		private string[] playerStartAnimes = new string[]
		{
			"Labyrinth_Trampoline1",
			"Labyrinth_Trampoline2"
		};
		[SerializeField]
		private string[] trampolineStartAnimes = new string[]
		{
			"Labyrinth_Trampoline1",
			"Labyrinth_Trampoline2"
		};
		[SerializeField]
		private float timeout = 10f;
		[SerializeField]
		private string startMessage = "☆ヒアウィーゴー★";
		[SerializeField]
		private Vector2 jumpPoint = new Vector2(49.2f, -33.9f);
		[SerializeField]
		private int jumpSortingOrder = 9999;
		public override bool RequiredStart
		{
			get
			{
				return false;
			}
		}
		public override bool Cancellation
		{
			get
			{
				return false;
			}
		}
		public override bool IsEndPointNecessary
		{
			get
			{
				return false;
			}
		}
		public OutingPlayerController Player
		{
			get
			{
				return SingletonMonoBehaviour<Managers.Outing.OutingPlayerManager>.Instance.PlayerController;
			}
		}
		public Managers.CameraMoveManager Camera
		{
			get
			{
				return SingletonMonoBehaviour<Managers.CameraMoveManager>.Instance;
			}
		}
		private void Start()
		{
			this.trampolineSyncKey = typeof(TrampolineJumper).Name + base.MappedId;
			SyncAnimator.Instance.Register(this.trampolineSyncKey, this.trampoline);
			// Only these event names update trigger; all other Spine events are ignored.
			this.triggers = new string[]
			{
				this.normalSuccessTrigger,
				this.rareSuccessTrigger,
				this.failTrigger,
				this.endTrigger
			};
		}
		public override void OnTaskStart()
		{
			this.IsParticipating = true;
			this.Camera.FixPlayer(true, this.Player);
			this.Player.SetTurnSync(this.trampoline.transform.position);
			// Moves the player to the first action point on all clients.
			this.Player.SetPositionSync(base.GetWorldActionPoint(base.actionPoints[0]), PhotonTargets.All);
			OutingMessenger.Alert(this.startMessage, null);
			this.PlayStartAnime(0);
		}
		private void PlayStartAnime(int idx = 0)
		{
			// True at the last index. With two start animations, idx 0 gives false, so both
			// animations play once and chain to idx 1. Idx 1 gives true, so both loop and the game
			// starts. trampolineStartAnimes must be at least as long as playerStartAnimes.
			bool hasNext = idx >= this.playerStartAnimes.Length - 1;
			SpineCustomExtensions.SetAnimation(this.trampoline, this.trampolineStartAnimes[idx], hasNext, null);
			if (!hasNext)
			{
				this.Player.SetAnimationKeyExSync(this.playerStartAnimes[idx], false, delegate
				{
					this.PlayStartAnime(idx + 1);
				});
				return;
			}
			this.Player.SetAnimationKeySync(this.playerStartAnimes[idx], true, null, false);
			this.StartGame();
		}
		private void StartGame()
		{
			this.timer = Time.time;
			this.trigger = this.endTrigger;
			this.resultTrigger = null;
			// Jump removes this handler, so one round handles events until the jump.
			this.Player.SkeletonAnimation.state.Event += new Spine.AnimationState.EventDelegate(this.OnTriggerUpdate);
			// Only the first click counts, and it captures the trigger that is current at that
			// moment.
			this.OnInputMouseClickAsObservable().FirstOrDefault<UnityEngine.Vector3>().Subscribe(delegate(Vector3 p)
			{
				this.resultTrigger = this.trigger;
			});
		}
		private void OnTriggerUpdate(Spine.AnimationState state, int track, Spine.Event e)
		{
			// For example, with events arriving as normal, rare, failed, a click after rare but
			// before failed gives a rare result.
			if (this.triggers.Any((string t) => t == e.String))
			{
				this.trigger = e.String;
			}
			// Timeout is checked only when an event arrives, so the failure lands on the first
			// event after timeout seconds have passed.
			if (this.resultTrigger == null && Time.time - this.timer >= this.timeout)
			{
				this.resultTrigger = this.failTrigger;
			}
			// The result is applied only on an end event, so the jump plays at the end of the
			// current cycle.
			if (this.resultTrigger != null && this.trigger == this.endTrigger)
			{
				this.Jump();
			}
		}
		private void Jump()
		{
			this.Player.SkeletonAnimation.state.Event -= new Spine.AnimationState.EventDelegate(this.OnTriggerUpdate);
			// Any result other than normal or rare takes the fail branch, including failTrigger or
			// an endTrigger captured by a click.
			bool isNormalSuccess = this.resultTrigger == this.normalSuccessTrigger;
			bool isRareSuccess = this.resultTrigger == this.rareSuccessTrigger;
			if (isNormalSuccess || isRareSuccess)
			{
				TrampolineJumper.Result result = (!isRareSuccess) ? this.normalSuccessResult : this.rareSuccessResult;
				SyncAnimator.Instance.SetSkeleton(this.trampolineSyncKey, result.TrampolineAnime, false).Play(null);
				// Moves the player to jumpPoint at z 0 on all clients, ignoring the NavMesh and
				// using the result's jump timings and sorting order.
				this.Player.MoveToIgnoreNavMeshSync(new UnityEngine.Vector3(this.jumpPoint.x, this.jumpPoint.y, UnityEngine.Vector3.zero.z), result.PlayerAnime, false, result.JumpTime, result.JumpWaitTime, this.jumpSortingOrder, PhotonTargets.All);
				// Completion is timed by JumpTotalTime rather than by an animation callback.
				UniRx.Observable.Timer(TimeSpan.FromSeconds((double)result.JumpTotalTime)).Subscribe(delegate(long t)
				{
					base.FinishNotify(true, "accomplished");
				});
			}
			else
			{
				TrampolineJumper.Result result = this.failResult;
				// Completion is reported from the end callback of the synced trampoline and player
				// animations.
				SyncAnimator.Instance.SetSkeleton(this.trampolineSyncKey, result.TrampolineAnime, false).SetPlayer(this.Player, result.PlayerAnime, false).Play(delegate
				{
					base.FinishNotify(true, "accomplished");
				});
			}
		}
		public override void OnTaskEnd()
		{
			this.IsParticipating = false;
			this.Camera.FixPlayer(false, null);
			// Fail and end outcomes return the player to the join point, while successful jumps
			// leave them at jumpPoint.
			if (this.resultTrigger == this.failTrigger || this.resultTrigger == this.endTrigger)
			{
				this.Player.SetPositionSync(base.GetWorldJoinPoint(base.actionPoints[0]), PhotonTargets.All);
			}
			SyncAnimator.Instance.SetSkeleton(this.trampolineSyncKey, this.trampolineDefalutAnime, false).SetPlayer(this.Player, this.playerDefalutAnime, false).Play(null);
		}
		/// <summary>
		/// Animation names and timings for one outcome. failResult leaves the times at zero because
		/// the fail path reads none of them.
		/// </summary>
		[Serializable]
		private class Result
		{
			public string PlayerAnime;
			public string TrampolineAnime;
			public float JumpTotalTime;
			public float JumpWaitTime;
			public float JumpTime;
		}
	}
}

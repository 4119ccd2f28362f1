/*
 * Plays a raid's Spine skeleton animations in response to its RaidBaseController and optional
 * RaidMoveComponent streams. An increase in the count plays a damage animation on track 1, above
 * the movement animations on track 0. A status other than "exists" plays the disappear or achieved
 * animation and then destroys the raid. Movement states choose stop, walk, run or appear
 * animations. The count and movement subscriptions both end once the status leaves "exists".
 */
namespace Selririx.Pocoran.Controller
{
	using System;
	using Selririx.Framework;
	using UniRx;

	/// <summary>
	/// Raid on bed animation component.
	/// </summary>
	public class RaidAnimationComponent : CustomMonoBehaviour
	{
		/// <summary>
		/// The skeleton animation.
		/// </summary>
		[UnityEngine.SerializeField]
		private SkeletonAnimation skeletonAnimation;

		/// <summary>
		/// The default animation.
		/// </summary>
		[UnityEngine.SerializeField]
		private string defaultAnimation = "default";

		/// <summary>
		/// The damage animation.
		/// </summary>
		[UnityEngine.SerializeField]
		private string damageAnimation;

		/// <summary>
		/// The stop aniamtions.
		/// </summary>
		[UnityEngine.SerializeField]
		private string[] stopAniamtions;

		/// <summary>
		/// The walk animation.
		/// </summary>
		[UnityEngine.SerializeField]
		private string walkAnimation;

		/// <summary>
		/// The run animation.
		/// </summary>
		[UnityEngine.SerializeField]
		private string runAnimation;

		/// <summary>
		/// The appear aniamtion.
		/// </summary>
		[UnityEngine.SerializeField]
		private string appearAniamtion;

		/// <summary>
		/// The disappear animation.
		/// </summary>
		[UnityEngine.SerializeField]
		private string disappearAnimation;

		/// <summary>
		/// The achieved animation.
		/// </summary>
		[UnityEngine.SerializeField]
		private string achievedAnimation;

		/// <summary>
		/// Gets the skeleton animation.
		/// </summary>
		public SkeletonAnimation SkeletonAnimation
		{
			get
			{
				// If no skeleton is assigned, the first one found in the children is cached and
				// reused by later calls.
				if (this.skeletonAnimation == null)
				{
					this.skeletonAnimation = this.GetComponentInChildren<SkeletonAnimation>();
				}

				return this.skeletonAnimation;
			}
		}

		private void Start()
		{
			// Zip pairs each count with the next one: 3 then 5 yields 2 and plays the damage
			// animation, while a drop or an unchanged count is filtered out.
			var raidInstance = this.GetComponent<RaidBaseController>();

			// ダメージを受けたときのリアクション
			raidInstance.CurrentCount
				.Zip(raidInstance.CurrentCount.Skip(1), (prev, current) => current - prev)
				.Where(x => x > 0).TakeUntil(raidInstance.Status.Where(x => x != "exists"))
					.Subscribe(
						x =>
						{
							// ダメージを受けたときアニメーションを再生
							this.SkeletonAnimation.state.SetAnimation(1, this.damageAnimation, false);
						})
				.AddTo(this.gameObject);

			// 消失時のリアクション
			raidInstance.Status.Where(x => x != "exists")
					.Subscribe(x =>
						{
							// The raid is destroyed only when the end animation completes.
							Action onComplete = () =>
								{
									raidInstance.Destroy();
								};

							// Statuses other than these two play nothing and never reach
							// onComplete, so the raid is not destroyed here.
							switch (x)
							{
								case "disappeared":
									this.SkeletonAnimation.SetAnimationEx(this.disappearAnimation, loop: false, onComplete: onComplete);
									break;

								case "achieved":
									this.SkeletonAnimation.SetAnimationEx(this.achievedAnimation, loop: false, onComplete: onComplete);
									break;
							}
						})
				.AddTo(this.gameObject);

			var moveComponent = this.GetComponent<RaidMoveComponent>();
			if (moveComponent != null)
			{
				// One generator is shared across all state changes, so consecutive stops draw from
				// a single sequence.
				var random = new System.Random();

				moveComponent.State.TakeUntil(raidInstance.Status.Where(x => x != "exists")).Subscribe(
					x =>
					{
						string animationName;

						switch (x)
						{
							//　停止
							case RaidMovementState.Stop:
								// A stop animation is picked at random from the whole array and
								// loops until the next state.
								animationName = this.stopAniamtions[random.Next(this.stopAniamtions.Length)];
								this.SkeletonAnimation.state.SetAnimation(0, animationName, true);
								break;

							// 移動
							case RaidMovementState.Walk:
								// The walk loop's playback speed is multiplied by WalkSpeed, so a
								// speed of 1.5 plays it 50% faster.
								this.SkeletonAnimation.state.SetAnimation(0, this.defaultAnimation, false);
								this.SkeletonAnimation.state.SetAnimation(0, this.walkAnimation, true);
								var walkCurrent = this.SkeletonAnimation.state.GetCurrent(0);
								walkCurrent.TimeScale = moveComponent.WalkSpeed;
								break;

							// 逃走
							case RaidMovementState.Run:
								// Same as walking, but the loop's speed comes from RunSpeed.
								this.SkeletonAnimation.state.SetAnimation(0, this.defaultAnimation, false);
								this.SkeletonAnimation.state.SetAnimation(0, this.runAnimation, true);
								var runCurrent = this.SkeletonAnimation.state.GetCurrent(0);
								runCurrent.TimeScale = moveComponent.RunSpeed;
								break;

							// 出現
							case RaidMovementState.Appear:
								// Appear plays once without looping on the movement track.
								this.SkeletonAnimation.state.SetAnimation(0, this.appearAniamtion, false);
								break;
						}
					})
					.AddTo(this.gameObject);
			}
		}
	}
}

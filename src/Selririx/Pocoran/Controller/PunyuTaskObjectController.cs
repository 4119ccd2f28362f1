/*
 * Controls a task object drawn with a skeleton animation whose tap is sensed by a bounding-box
 * collider. When the task succeeds it can play a player reaction chosen by prize group. After a
 * set delay it plays an action animation, then disables itself and runs the caller's completion
 * callback.
 */
using System;
using UnityEngine;

using System.Collections;

using UniRx;

using Selririx.Framework;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Managers.Outing;
using Selririx.Pocoran.Controllers;

namespace Selririx.Pocoran.Controller
{
	public class PunyuTaskObjectController : TaskObjectBaseController
	{
		[SerializeField] private SkeletonAnimation skeletonAnimation;
		/// <summary>
		/// Falls back to a SkeletonAnimation on the same GameObject when none is assigned, and
		/// caches it.
		/// </summary>
		public SkeletonAnimation SkeletonAnimation {
			get {
				if (skeletonAnimation == null) {
					skeletonAnimation = GetComponent<SkeletonAnimation>();
				}
				return skeletonAnimation;
			}
		}

		[SerializeField] private string entryAniamtion;

		[SerializeField] private string[] moveAnimations;

		[SerializeField] private string exitAnimation;

		[SerializeField] private string[] actionAnimations;

		[SerializeField] private Collider2D boundingBoxCollider;

		[SerializeField] private string playerNormalAniamtion = "Animal_Normal";

		[SerializeField] private string playerRareAniamtion = "Animal_Rare";

		[SerializeField] private string playerSupreRareAniamtion = "Animal_SuperRare";


		[SerializeField] private float actionAnimationDelay = 2f;

		/// <summary>
		/// The click stream is built once and cached. Each click becomes the action point current
		/// at the moment of the tap, and the trigger is added to the collider's GameObject only if
		/// it is missing.
		/// </summary>
		public override IObservable<ActionPoint> OnTapAsObservalbe {
			get {
				if (onTapAsObservable == null) {
					onTapAsObservable = GetOrAddComponent<UniRx.Triggers.ObservablePointerClickTrigger>(Collider.gameObject)
						.OnPointerClickAsObservable()
						.Select(ed => GetCurrentActionPoint());
				}
				return onTapAsObservable;
			}
		}

		public override Collider2D Collider {
			get { return boundingBoxCollider; }
		}

		protected override void Awake()
		{
			base.Awake();
			// A default mix of zero makes animation changes switch instantly, with no crossfade.
			this.SkeletonAnimation.state.Data.DefaultMix = 0f;
		}

		public override void OnTaskSuccess(Action onComplete) 
		{
			if(IsMoveNecessary)
			{
			OutingPlayerController player = OutingPlayerManager.Instance.PlayerController;

				// Prize groups 1, 2 and 3 each pick one player clip; any other code plays no
				// player animation.
				switch (this.PrizeGroupCode) 
				{
					case 1:
					{
						player.SetAnimationKeySync(this.playerNormalAniamtion, false, null, false);
						break;
					}
					case 2:
					{
						player.SetAnimationKeySync(this.playerRareAniamtion, false, null, false);
						break;
					}
					case 3:
					{
						player.SetAnimationKeySync(this.playerSupreRareAniamtion, false, null, false);
						break;
					}
				}
			}

			// The disposal is appended to the caller's callback, so disappearDisposable is
			// released only when the action animation has ended.
			onComplete += () => {
				if (disappearDisposable != null) {
					disappearDisposable.Dispose();
				}
			};

			StartCoroutine(InnerDelayPlayAnimation(onComplete));
		}
			
		/// <summary>
		/// In randomly next animation.
		/// With callback method.
		/// </summary>
		private void SetRondomMoveAnimation()
		{
			// Passing this method as its own completion callback chains random move animations for
			// as long as each one finishes.
			this.SkeletonAnimation.SetAnimation(this.moveAnimations[UnityEngine.Random.Range(0, this.moveAnimations.Length-1)], false, this.SetRondomMoveAnimation);
		}

		/// <summary>
		/// Innerdelayplays the animation.
		/// </summary>
		/// <returns>The innerdelayplays animation.</returns>
		private IEnumerator InnerDelayPlayAnimation(System.Action onComplete)
		{
			// The action animation starts only after actionAnimationDelay seconds, measured from
			// OnTaskSuccess.
			yield return new WaitForSeconds(this.actionAnimationDelay);

			// The object is disabled before onComplete runs, so the callback sees it already
			// inactive.
			this.SkeletonAnimation.SetAnimationEx(this.actionAnimations[UnityEngine.Random.Range(0, this.actionAnimations.Length - 1)], false, ()=>{
				this.Disable();				
				onComplete();
			});

		}

	}
}

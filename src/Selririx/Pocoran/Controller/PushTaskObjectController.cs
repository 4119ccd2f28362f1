/*
 * Controls a pushable scene task object drawn with a skeleton animation. It places joining players
 * in a row or a link formation by participant count. While players push it, it shakes. When the
 * task succeeds it plays an exit animation facing away from the local player. The isCompleting
 * flag stops the shake from overriding the exit animation while the exit runs.
 */
using System.Linq;
using System;
using UnityEngine;
using UniRx;
using Selririx.Pocoran.Controllers;
using Selririx.Pocoran.Controllers.Quest;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Managers.Outing;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Triggers;
using Selririx.Framework.Logger;

namespace Selririx.Pocoran.Controller
{
	public class PushTaskObjectController : SceneTaskObjectBaseController
	{
		[SerializeField] private SkeletonAnimation skeletonAnimation;
		public SkeletonAnimation SkeletonAnimation {
			get {
				if (skeletonAnimation == null) {
					skeletonAnimation = GetComponent<SkeletonAnimation>();
				}
				return skeletonAnimation;
			}
		}

		[SerializeField] private Renderer skeletonRenderer;

		[SerializeField] private bool isHorizontalJoin;

		[SerializeField] private string defaultAnimation = "default&shake";

		[SerializeField] private string shakeAnimation = "default&shake";

		[SerializeField] private string leftUpAnimation = "move_leftUp";

		[SerializeField] private string leftDownAnimation = "move_leftDown";

		private bool isCompleting = false; 

		/// <summary>
		/// Visibility uses skeletonRenderer when it is assigned and falls back to the component's
		/// renderer.
		/// </summary>
		public override bool Visible { 
			get { 
				Renderer r = skeletonRenderer ?? renderer;
				return r.enabled;
			} 
			set { 
				Renderer r = skeletonRenderer ?? renderer;
				r.enabled = value; 
			} 
		}

		public override void Initialize(Transform parent, Selririx.Pocoran.Model.FieldObject fieldObject, Selririx.Pocoran.Model.MappedFieldObject mappedFieldObject)
		{
			base.Initialize(parent, fieldObject, mappedFieldObject);

			// Once the last participant leaves, the object goes back to its default animation.
			OnDecreaseParticipationAsObservable()
				.Where(_ => participationInfoList.Count == 0)
				.Subscribe(_ => {
					this.SkeletonAnimation.SetAnimation(defaultAnimation, false, null);
				});
		}

		public override Vector3 GetCurrentJoinPoint()
		{
			// With no participants, the base join point is used; otherwise the formation slot for
			// the current count.
			int count = GetParticiptaionCount();

			if (count > 0) {
				if (isHorizontalJoin) {
					return GetHorizontalLinkJoinPoint(count);
				} else {
					return GetLinkJoinPoint(count);
				}
			}
			return base.GetCurrentJoinPoint();
		}

		public override Vector3 GetWorldJoinPoint (ActionPoint actionPoint)
		{
			// The count is reduced by one because the acting player is already counted. With one
			// participant this gives zero, so the base point is used.
			int count = GetParticiptaionCount() - 1;

			if (count > 0) {
				if (isHorizontalJoin) {
					return GetHorizontalLinkJoinPoint(count);
				} else {
					return GetLinkJoinPoint(count);
				}
			}
			return base.GetWorldJoinPoint(actionPoint);
		}

		public override void SetColor (Color color, int index = 0)
		{
			this.SkeletonAnimation.Skeleton.SetColor(color);
		}

		public override void OnTaskSuccess(Action onComplete)
		{
			this.isCompleting = true;

			OutingPlayerController player = OutingPlayerManager.Instance.PlayerController;
			// The sign of the offset from the player picks the flip and the clip. For example,
			// diff (2, 1) mirrors the object and plays leftUp, and diff (-2, -1) keeps the scale
			// and plays leftDown. Any zero component also falls through to leftDown with no flip.
			var diff = this.transform.position - player.CurrentPosition;

			string exitAnim = this.leftDownAnimation;

			if (diff.x > 0 && diff.y < 0) {
				this.transform.localScale = new Vector3(-1, 1, 1);
			} else if (diff.x > 0 && diff.y > 0) {
				this.transform.localScale = new Vector3(-1, 1, 1);
				exitAnim = this.leftUpAnimation;
			} else if (diff.x < 0 && diff.y > 0) {
				exitAnim = this.leftUpAnimation;
			}

			this.SkeletonAnimation.SetAnimationEx(exitAnim, false, () => {
				Disable();
				onComplete();
				this.isCompleting = false;
			});
		}

		protected override void PlayAnimation(OutingPlayerController player, ParticipationInfo participationInfo, bool inplay)
		{
			// Every participant loops PushRock. At each loop end the achievement is checked, and
			// once it holds, the local player's entry sends the finish notice.
			participationInfoList.ForEach(x => {
				OutingPlayerController participationPlayer = x.GetPlayerController();
				if (participationPlayer != null) {
					participationPlayer.SetAnimation("PushRock", true, () => {
						if(!IsAchieved()) return;

						if (x.IsMine) {
							FinishNotifySync(true);
						}
						// The first participant in the list plays Thanks; everyone else plays
						// Hakusyu.
						participationPlayer.SetAnimation((x == participationInfoList[0]) ? "Thanks" : "Hakusyu", false, null);
					});
				}
			});

			// 回転中はシェイクしない
			if (!this.isCompleting) {
				this.SkeletonAnimation.SetAnimation(shakeAnimation, true, null);
			}
		}

	}
}

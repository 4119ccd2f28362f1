/*
 * Drives a cooperative lining-up task. Participants are placed at join points that depend on how
 * many have joined, and success is reported after a configurable delay. PlayAnimation assigns
 * animations by role: entry 0 of participationInfoList is the owner and every later entry is a
 * helper. Most action animations are started with a callback that, once IsAchieved holds, swaps to
 * that role's success animation. On the join path, the participant whose IsMine is set also calls
 * FinishNotifySync(true).
 */
namespace Selririx.Pocoran.Controller
{
	using System;
	using Selririx.Pocoran.Controllers.Quest;
	using Selririx.Pocoran.Models;
	using UniRx;
	using UnityEngine;

	/// <summary>
	/// 組み合わせゲームの処理を行う
	/// </summary>
	public class AlignTaskObjectController : SceneTaskObjectBaseController
	{
		/// <summary>
		/// 協力者が操作するアニメーションの名前.
		/// </summary>
		[SerializeField]
		private string helperActionAnimation;

		/// <summary>
		/// 協力者の成功時のアニメーション名.
		/// </summary>
		[SerializeField]
		private string helperSuccessAnimation;

		/// <summary>
		/// 主催者が操作するアニメーションの名前.
		/// </summary>
		[SerializeField]
		private string ownerActionAnimation;

		/// <summary>
		/// 主催者の成功時のアニメーション名.
		/// </summary>
		[SerializeField]
		private string ownerSuccessAnimation;

		/// <summary>
		/// 主催者だけの時の成功時のアニメーション名.
		/// </summary>
		[SerializeField]
		private string lonelySuccessAnimation;

		/// <summary>
		/// 演出を遅延させる時間.
		/// </summary>
		[SerializeField]
		private float delay;

		/// <summary>
		/// 出現場所の座標調整用.
		/// </summary>
		[SerializeField]
		private Vector3 adventPointOffset;

		/// <summary>
		/// [For パズルゲーム - ハンド背景図形探し] true:水平になるように並べる、false:垂直になるように並べる.
		/// </summary>
		[SerializeField]
		private bool isHorizontalJoin;

		public override bool IsAnimationClear
		{
			get
			{
				//演出が必要.
				return false;
			}
		}

		/// <summary>
		/// 出現場所.
		/// </summary>
		public override Vector3 AdventPoint
		{
			get
			{
				return this.transform.position + this.adventPointOffset;
			}
		}

		/// <summary>
		/// 参加ポイントのオブジェクトを取得.
		/// </summary>
		public override Vector3 GetCurrentJoinPoint()
		{
			// With at least one participant, the point comes from the linked layout, horizontal or
			// not per isHorizontalJoin; with none, the base join point is used.
			int count = this.GetParticiptaionCount();

			if (0 < count)
			{
				if (this.isHorizontalJoin)
				{
					return this.GetHorizontalLinkJoinPoint(count);
				}
				return this.GetLinkJoinPoint(count);
			}

			return base.GetCurrentJoinPoint();
		}

		/// <summary>
		/// 参加ポイントのワールド座標を取得.
		/// </summary>
		public override Vector3 GetWorldJoinPoint(ActionPoint actionPoint)
		{
			// Works from one less than the participation count. With one participant the count
			// becomes 0 and the base point is used, whereas GetCurrentJoinPoint would use the
			// linked point for 1.
			int count = this.GetParticiptaionCount() - 1;

			if (0 < count)
			{
				if (this.isHorizontalJoin)
				{
					return this.GetHorizontalLinkJoinPoint(count);
				}
				return this.GetLinkJoinPoint(count);
			}

			return base.GetWorldJoinPoint(actionPoint);
		}

		/// <summary>
		/// 成功演出.
		/// </summary>
		public override void OnTaskSuccess(Action onComplete)
		{
			//音は鳴らさない

			Observable.Timer(TimeSpan.FromSeconds(this.delay))
				.Subscribe(_ =>
				{
					// onComplete runs only after the timer has waited delay seconds.
					onComplete();
				});
		}

		/// <summary>
		/// アニメーション再生.
		/// </summary>
		/// <param name="player">対象のプレイヤー.</param>
		/// <param name="participationInfo">参加者情報.</param>
		/// <param name="inplay">true:登場時の再生、false:参加者として再生.</param>
		protected override void PlayAnimation(
			Selririx.Pocoran.Controllers.OutingPlayerController player, 
			Selririx.Pocoran.Controllers.ParticipationInfo participationInfo, 
			bool inplay)
		{
			// inplay true sets up the current state for an object that has just appeared. If the
			// task is already achieved, the given player goes straight to its role's success
			// animation; otherwise the owner and every helper restart their action animations.
			if (inplay)
			{
				if (this.IsAchieved())
				{
					// The role is decided by reference equality with entry 0 of the list.
					player.SetAnimation((this.participationInfoList[0] != participationInfo) ? this.helperSuccessAnimation : this.ownerSuccessAnimation, false);
				}
				else
				{
					if (this.participationInfoList[0] == participationInfo)
					{
						player.SetAnimation(this.ownerActionAnimation, true);
					}
					else
					{
						// When the given player is a helper, the owner's controller is looked up
						// and may be null, in which case only the helper loop below runs.
						var owner = this.participationInfoList[0].GetPlayerController();
						if (owner != null)
						{
							owner.SetAnimation(this.ownerActionAnimation, true, () =>
								{
									if (this.IsAchieved())
									{
										owner.SetAnimation(this.ownerSuccessAnimation, false);	
									}
								});
						}
					}

					// Starts at 1 to skip the owner; this loop runs whether the given participant
					// is the owner or a helper.
					for (int i = 1; i < this.participationInfoList.Count; ++i)
					{
						var helper = this.participationInfoList[i].GetPlayerController();
						if (helper != null)
						{
							helper.SetAnimation(this.helperActionAnimation, true, () =>
								{
									if (this.IsAchieved())
									{
										helper.SetAnimation(this.helperSuccessAnimation, false);
									}
								});
						}
					}
				}
			}
			else
			{
				// Join path with the same role split, plus two differences. The callbacks send
				// FinishNotifySync(true) only from the participant whose IsMine is set. The
				// owner's success animation becomes lonelySuccessAnimation when the list holds
				// just one entry.
				if (this.participationInfoList[0] == participationInfo)
				{
					player.SetAnimation(this.ownerActionAnimation, true, () =>
						{
							if (this.IsAchieved())
							{
								if (participationInfo.IsMine)
								{
									this.FinishNotifySync(true);
								}
								
								// Example: a list of 1 plays lonelySuccessAnimation, a list of 3
								// plays ownerSuccessAnimation.
								player.SetAnimation((this.participationInfoList.Count == 1) ? this.lonelySuccessAnimation : this.ownerSuccessAnimation, false);	
							}
						});
				}
				else
				{
					var ownerParticipationInfo = this.participationInfoList[0];
					var owner = ownerParticipationInfo.GetPlayerController();
					if (owner != null)
					{
						owner.SetAnimation(this.ownerActionAnimation, true, () =>
							{
								if (this.IsAchieved())
								{
									if (ownerParticipationInfo.IsMine)
									{
										this.FinishNotifySync(true);
									}

									owner.SetAnimation((this.participationInfoList.Count == 1) ? this.lonelySuccessAnimation : this.ownerSuccessAnimation, false);
								}
							});
					}
				}

				// helperParticipationInfo and helper are declared inside the loop, so each
				// callback checks its own participant's IsMine and animates its own controller.
				for (var i = 1; i < this.participationInfoList.Count; ++i)
				{
					var helperParticipationInfo = this.participationInfoList[i];
					var helper = helperParticipationInfo.GetPlayerController();
					if (helper != null)
					{
						helper.SetAnimation(this.helperActionAnimation, true, () =>
							{
								if (this.IsAchieved())
								{
									if (helperParticipationInfo.IsMine)
									{
										this.FinishNotifySync(true);
									}

									helper.SetAnimation(this.helperSuccessAnimation, false);
								}
							});
					}
				}
			}
		}
	}
}

/*
 * Plays Spine animation sequences on the player's manekin and on this object when a player takes
 * part, and reports completion through OnFinishAsObservable. Each list queues its entries in order
 * and treats the last one specially: it loops when Cancellation is true, otherwise it plays once,
 * and for the local player the longer list's final animation raises onFinish. When the last
 * participant leaves, an animated object resets to its default animation.
 */
using System;
using Spine;
using UnityEngine;
using Selririx.Pocoran.Controllers.Outing;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Controllers;
using Selririx.Framework;
using UnityEngine.UI;
using UniRx;

namespace Selririx.Pocoran.Controller
{
	public class SimpleNonTaskObjectController : NonTaskObjectBaseController
	{
		[SerializeField]
		protected string[] manekinAnimation;
		[SerializeField]
		protected string[] objectAnimation;
		[SerializeField]
		protected SkeletonAnimation sk;
		[SerializeField]
		protected bool cancellation = true;
		[SerializeField]
		protected string defaultAnimationName = "default";

		protected Subject<NonTaskObjectBaseController> onFinish;

		public virtual bool IsAnimationObject 
		{
			get { return sk != null; }
		}

		public override bool Cancellation 
		{
			get 
			{ 
				// With neither list configured, the object counts as cancellable whatever the
				// serialized flag says.
				if( manekinAnimation == null && objectAnimation == null) 
				{
					return true;
				}
				return cancellation;
			}
		}

		protected override void Awake ()
		{
			base.Awake ();
			if (IsAnimationObject) {
				OnDecreaseParticipationAsObservable ().
					Where (_ => participationInfoList.Count == 0).
						Subscribe (_ => {
							this.sk.Reset ();
							sk.state.SetAnimation (0, defaultAnimationName, false);
						});
			}
		}

		public override System.IObservable<NonTaskObjectBaseController> OnFinishAsObservable 
		{
			get 
			{
				// Created lazily on first access, while PlayAnimation raises events through the
				// field directly.
				return onFinish ?? (onFinish = new Subject<NonTaskObjectBaseController>());
			}
		}

		public override void SetColor (Color color, int index = 0)
		{
			if (IsAnimationObject) {
				sk.Skeleton.SetColor (color);
			}
			else {
				base.SetColor (color, index);
			}
		}

		protected override void PlayAnimation (OutingPlayerController playerController, ParticipationInfo participationInfo, bool inplay)
		{
			// manekin生成
			if(this.manekinAnimation.Length > 0)
			{
				playerController.SkeletonAnimation.state.ClearTracks();

				var lastIdx = (this.manekinAnimation.Length - 1); 
				// With inplay set, the lead-in animations are skipped and only the final one is
				// queued. For example, ["sit","idle"] queues just "idle".
				if (!inplay) {
					for (var i = 0; i < lastIdx; i++) {
						var anim = this.manekinAnimation [i];
						playerController.AddAnimation (anim, false);
					}
				}

				var manekinAnime = this.manekinAnimation [lastIdx];	// manekinの最後のみ
				if (this.Cancellation) {
					playerController.AddAnimation (manekinAnime, true);
				} 
				else {
					playerController.AddAnimation (manekinAnime, false, () => {
						if (participationInfo.IsMine) {
							// The manekin track reports finish when it has at least as many
							// entries as the object track, so a tie such as 2 vs 2 goes to the
							// manekin.
							if ((objectAnimation == null)||(this.manekinAnimation.Length >= this.objectAnimation.Length)) {
								this.onFinish.OnNext(this);
							}
						}
					});
				}
			}
			// イベント生成物
			if (this.objectAnimation.Length > 0) {
				sk.state.ClearTracks ();
				var lastIdx = (this.objectAnimation.Length - 1); 
				if (!inplay) {
					for (var i = 0; i < lastIdx; i++) {
						var anim = this.objectAnimation [i];
						sk.AddAnimation (anim, false, null);
					}
				}

				var objectAnime = this.objectAnimation[lastIdx];	// objectの最後のみ
				if (this.Cancellation) {
					sk.AddAnimation (objectAnime, true, null);
				} else {
					sk.AddAnimation (objectAnime, false, () => 
						{
							if (participationInfo.IsMine) {
								// The object track reports finish only when it is strictly longer,
								// so at most one of the two callbacks raises onFinish.
								if ((manekinAnimation==null)||(this.manekinAnimation.Length < this.objectAnimation.Length)) {
									onFinish.OnNext (this);
								}
							}
						});
				}
			}
		}
	}
}

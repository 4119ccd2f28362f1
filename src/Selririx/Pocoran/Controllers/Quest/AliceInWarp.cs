/*
 * Plays a warp-hole transition for the local player. The hole opens while the player falls in, the
 * player is hidden at zero scale, and the Teleporter moves them. The paired endpoint hole then
 * opens as the player pops out. OnFinish fires once the endpoint's open animation stops and its
 * close animation starts.
 */
using Selririx.Framework;
using Selririx.Pocoran.Controllers.Outing;
using Selririx.Pocoran.Controller;
using Selririx.Pocoran.Controllers.Quest;
using Selririx.Pocoran.Models;
using System;
using UniRx;
using UnityEngine;
namespace Selririx.Pocoran.Controllers.Quest
{
	public class AliceInWarp : NonTaskObjectBaseController
	{
		[SerializeField]
		private Animation hole;
		[SerializeField]
		private Teleporter teleporter;
		/// <summary>
		/// The paired destination hole; its hole Animation is played directly from here.
		/// </summary>
		[SerializeField]
		private AliceInWarp endpoint;
		[SerializeField]
		private string holeOpenAnime = "warpHole_meiro_open";
		[SerializeField]
		private string holeCloseAnime = "warpHole_meiro_close";
		[SerializeField]
		private string playerFallAnime = "Fall";
		[SerializeField]
		private string playerPopAnime = "Jump";
		[SerializeField]
		private float playerPopTime = 0.726f;
		/// <summary>
		/// Created at construction, so subscribers can attach before any transition runs.
		/// </summary>
		private Subject<NonTaskObjectBaseController> onFinish = new Subject<NonTaskObjectBaseController>();
		public override IObservable<NonTaskObjectBaseController> OnFinishAsObservable
		{
			get
			{
				return this.onFinish;
			}
		}
		public override bool Cancellation
		{
			get
			{
				return false;
			}
		}
		public override bool IsAnimationClear
		{
			get
			{
				return false;
			}
		}
		protected override void PlayAnimation(OutingPlayerController player, ParticipationInfo participationInfo, bool inplay)
		{
			// Skipped for players this client does not own, and whenever inplay is set.
			if (!player.photonView.isMine || inplay)
			{
				return;
			}
			this.hole.Play(this.holeOpenAnime);
			player.SkeletonAnimation.SetAnimationEx(this.playerFallAnime, false, delegate
			{
				this.hole.Play(this.holeCloseAnime);
				// Setting zero scale when the fall animation ends keeps the player invisible
				// during the flight.
				player.SetScale(UnityEngine.Vector3.zero);
			});
			this.teleporter.Fly(player, delegate
			{
				player.SetAnimation(this.playerPopAnime, false, (Action)null);
				this.endpoint.hole.Play(this.holeOpenAnime);
				(from isPlaying in this.endpoint.hole.ObserveEveryValueChanged((Animation anime) => anime.isPlaying)
				where !isPlaying
				select isPlaying).FirstOrDefault<bool>().SubscribeWithState(this, delegate(bool _isStop, AliceInWarp _this)
				{
					_this.endpoint.hole.Play(_this.holeCloseAnime);
					_this.onFinish.OnNext(_this);
				});
				// Scale is restored after playerPopTime seconds, on a timer separate from the hole
				// animations.
				TimeSpan time = TimeSpan.FromSeconds((double)this.playerPopTime);
				UniRx.Observable.Timer(time).SubscribeWithState(player, delegate(long t, OutingPlayerController _player)
				{
					_player.SetScale(UnityEngine.Vector3.one);
				});
			});
		}
	}
}

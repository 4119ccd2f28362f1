/*
 * Quest object where the local player prays and draws a fortune. After the player's prayer
 * animation, a result is picked by cumulative thresholds and a skeleton animation with that
 * result's skin plays at the centre of the overlap camera's view. isDirecting blocks the tap on
 * front until the one-shot animation ends. The tap then finishes the task and hides the animation.
 * A Punyu result also cross-fades front into frontPunyu over frontPunyuChangeTime seconds.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.UI;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Util;
using Selririx.Pocoran.Controller;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Framework;
using DG.Tweening;

namespace Selririx.Pocoran.Controllers.Quest
{
	public class NewYearPray : TaskObjectBaseController
	{
		[SerializeField]
		private GameObject anime = default(GameObject);
		[SerializeField]
		private Canvas canvas = default(Canvas);
		[SerializeField]
		private SkeletonAnimation skeleton = default(SkeletonAnimation);
		[SerializeField]
		private Image front = default(Image);
		[SerializeField]
		private Image frontPunyu = default(Image);


		[SerializeField]
		private float frontPunyuChangeTime = 5;
		[SerializeField]
		private Result[] results = new Result[]{
			new Result(){ Fortune = Fortune.Small, Per = 20, Skin = "syo_kichi", Anime = "normal" },
			new Result(){ Fortune = Fortune.Middle, Per = 45, Skin = "chu_kichi", Anime = "normal" },
			new Result(){ Fortune = Fortune.Normal, Per = 75, Skin = "kichi", Anime = "rea" },
			new Result(){ Fortune = Fortune.Great, Per = 95, Skin = "dai_kichi", Anime = "rea" },
			new Result(){ Fortune = Fortune.Punyu, Per = 100, Skin = "punyu_kichi", Anime = "rea" },
		};

		[Serializable]
		class Result
		{
			public Fortune Fortune;
			public int Per;
			public string Skin;
			public string Anime;
		}
		enum Fortune
		{
			Small,
			Middle,
			Normal,
			Great,
			Punyu,
		}

		public override bool RequiredStart { get { return false; } }
		public override bool Cancellation { get { return false; } }
		private static readonly string PlayerAnime = "Omairi";
		private static readonly string LoopAnime = "_repeat";
		

		Result result;	// 振り分けられた結果
		bool isDirecting;	// 演出中か
		protected override void Awake()
		{
			base.Awake();
			// The canvas is drawn by the UI blur camera.
			this.canvas.worldCamera = BlurManager.Instance.uiBlur.GetComponent<Camera>();

			this.front.GetComponent<UICommonButton>().SetAction(b => this.OnClick());
		}

		protected override void PlayAnimation(OutingPlayerController player, ParticipationInfo info, bool inplay)
		{
			// Only the owning player starts the direction, and not when inplay is set.
			if (!player.photonView.isMine || inplay) { return; }
			this.isDirecting = true;
			player.Turn(this.transform.position);
			player.SetAnimationKeyExSync(PlayerAnime, false, () =>
			{
				var per = ColomeUtil.Random(1, 101);
				// Per values are cumulative upper bounds checked in order, e.g. 30 gives Middle
				// (first Per of 45 or more); the last entry catches any roll above every bound.
				this.result = this.results.Where((r, i) => per <= r.Per || i == this.results.Length -1).FirstOrDefault();
				var overlapCamera = BlurManager.Instance.overlapBlur.GetComponent<Camera>();
				var worldPosition = overlapCamera.ViewportToWorldPoint(new Vector3(0.5f, 0.5f, 0.5f));
				// Only x and y are set, so the skeleton keeps its own depth.
				this.skeleton.transform.SetPositionXY(worldPosition.x, worldPosition.y);
				// Alpha is reset on every draw so that an earlier Punyu fade does not carry over.
				this.front.SetColorA(1f);
				this.frontPunyu.SetColorA(0f);

				if(this.result.Fortune == Fortune.Punyu){
					this.front.DOFade(0f, frontPunyuChangeTime).SetEase(Ease.Linear);
					this.frontPunyu.DOFade(1f, frontPunyuChangeTime).SetEase(Ease.Linear);

				}

				this.skeleton.initialSkinName = this.result.Skin;
				// Reset applies the newly set initial skin.
				this.skeleton.Reset();
				this.anime.SetActive(true);
				this.skeleton.SetAnimationEx(this.result.Anime, false, () =>
				{
					// After the one-shot, the looping variant plays, e.g. "normal_repeat", and
					// taps are accepted again.
					this.skeleton.SetAnimation(this.result.Anime + LoopAnime, true);
					this.isDirecting = false;
				});
			});
		}

		void OnClick()
		{
			if (this.isDirecting) { return; }
			// The task is reported as finished before the animation is hidden.
			this.FinishNotify(true, "accomplished");
			this.anime.SetActive(false);
		}
	}
}

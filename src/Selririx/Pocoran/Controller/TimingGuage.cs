/*
 * Runs a timing gauge: a bar grows and shrinks on a tween, and each tap grades how close the bar's
 * length is to a target value. Initialize starts the tween and wires the tap stream, so it must
 * run before any tap counts. Each intermediate tap grades the tap, raises the tap event and
 * restarts the bar. The final tap, or the tween running out of loops, grades the tap and raises
 * the finish event. SuccessLevel and Score stay readable after either event.
 */
using System;
using DG.Tweening;
using Selririx.Pocoran.Triggers;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Selririx.Pocoran.Controller
{
	public class TimingGuage : Selririx.Framework.CustomMonoBehaviour
	{
		/// <summary>
		/// Higher means closer to the target; GetSuccessLevel returns one of these three values.
		/// </summary>
		public static readonly int BEST   = 2;
		public static readonly int BETTER = 1;
		public static readonly int NORMAL = 0;

		[SerializeField]
		private Button tapButton;

		[SerializeField]
		private RectTransform progressBar;

		[SerializeField]
		private Image progressBarImage;

		[SerializeField]
		private RectTransform barHead;

		[SerializeField]
		private Image barHeadImage;

		[SerializeField]
		private Image backgroundImage;

		[SerializeField]
		private RectTransform BonuseArea1Rect;

		[SerializeField]
		private RectTransform BonuseArea2Rect;

		[SerializeField]
		private RectTransform BonuseHintArea1Rect;

		[SerializeField]
		private RectTransform BonuseHintArea2Rect;

		[SerializeField]
		private bool isHorizontal;

		[SerializeField]
		private Vector2 progressBarMaxDelta = new Vector2(40f, 428f);

		[SerializeField]
		private float barSpped = 0.8f;

		[SerializeField]
		private float randomSpeedParam = 0.1f;

		[SerializeField]
		private float center = 220f;

		[SerializeField]
		private float spanLevel1 = 20;

		[SerializeField]
		private float spanLevel2 = 1;

		[SerializeField]
		private float rateLevel1 = 1.5f;

		[SerializeField]
		private float rateLevel2 = 2f;

		[SerializeField]
		private float rateFail = 1f;

		[SerializeField]
		private Color colorLevel1;

		[SerializeField]
		private Color colorLevel2;

		[SerializeField]
		private Color colorDefault;

		[SerializeField]
		private int maxLoopCount = 50;

		[SerializeField]
		private bool changeColor = true;

		[SerializeField]
		private int requiredTapCount = 1;

		protected virtual IObservable<Unit> OnTapAsObservable
		{
			get
			{
				// Taps come from the button when one is assigned, otherwise from the mouse-click
				// stream mapped to Unit.
				return (this.tapButton != null) ? this.tapButton.OnClickAsObservable () : this.OnInputMouseClickAsObservable ().Select(_ => Unit.Default);
			}
		}

		private readonly Subject<TimingGuage> onGuageTap = new Subject<TimingGuage>();
		/// <summary>
		/// Emits once per intermediate tap when requiredTapCount is above 1.
		/// </summary>
		public IObservable<TimingGuage> OnGuageTapAsObservable 			{ get { return onGuageTap; } }

		private readonly Subject<TimingGuage> onGuageTapFinish = new Subject<TimingGuage>();
		/// <summary>
		/// Emits when the final tap lands or when the tween completes all its loops untouched.
		/// </summary>
		public IObservable<TimingGuage> OnGuageTapFinishAsObservable	{ get { return onGuageTapFinish; } }

		public Tweener ProgressBarTweener { get; private set; }

		public float Score { get; private set; }
		public int SuccessLevel { get; private set; }
		public bool IsBestSuccess { get { return SuccessLevel == BEST; } }
		public bool IsBetterSuccess	{ get { return SuccessLevel == BETTER; } }

		public void Initialize()
		{
			// Mutates the serialized field itself, so each Initialize call shifts the duration
			// again; with 0.8 and 0.1 the result lies between 0.7 and 0.9 seconds.
			this.barSpped += UnityEngine.Random.Range (-this.randomSpeedParam, this.randomSpeedParam);

			// Each one-way sweep to progressBarMaxDelta takes barSpped seconds with
			// integer-snapped sizes. Yoyo makes the bar go back and forth maxLoopCount times
			// before the OnComplete finish fires.
			ProgressBarTweener = this.progressBar.DOSizeDelta (this.progressBarMaxDelta, this.barSpped, true).SetLoops(maxLoopCount, LoopType.Yoyo).OnComplete(this.ProcessTapFinish);

			if (requiredTapCount <= 1) {
				OnTapAsObservable.FirstOrDefault ().Subscribe (_ => {
					// Kill(false) stops the tween without running OnComplete, so the finish is not
					// raised twice.
					ProgressBarTweener.Kill (false);
					ProcessTapFinish ();
				});
			} else {
				// Each of the first requiredTapCount taps is graded. The last of them is also the
				// one that passes Skip below and ends the gauge.
				OnTapAsObservable.Take (requiredTapCount).Subscribe (x => ProcessTap ());
				OnTapAsObservable.Skip (requiredTapCount - 1).FirstOrDefault ().Subscribe (_ => {
					ProgressBarTweener.Kill (false);
					ProcessTapFinish ();
				});
			}
		}

		void ProcessTap()
		{
			this.SuccessLevel = this.GetSuccessLevel ();
			this.ChangeColor ();

			onGuageTap.OnNext (this);

		    ProgressBarTweener.Restart (true);
		}

		void ProcessTapFinish()
		{
			this.SuccessLevel = this.GetSuccessLevel ();
			this.ChangeColor ();

			onGuageTapFinish.OnNext (this);
		}

		int GetSuccessLevel()
		{
			// Grades the distance between the bar's length on the active axis and center. With
			// center 220, spanLevel2 1 and spanLevel1 20, a length of 220.5 gives BEST, 230 gives
			// BETTER and 250 gives NORMAL.
			float dif = 0;
			if (isHorizontal) {
				float value = this.progressBar.sizeDelta.x;
				dif = Mathf.Abs (center - value);
			} else {
				float value = this.progressBar.sizeDelta.y;
				dif = Mathf.Abs (center - value);
			}

			// The tighter span is tested first, so a value inside both spans counts as BEST.
			if (dif <= spanLevel2) {
				return BEST;
			} else if (dif <= spanLevel1) {
				return BETTER;
			} 

			return NORMAL;
		}

		void ChangeColor()
		{
			Color color = colorDefault;
			if (SuccessLevel == BEST) {
				color = colorLevel2;
				// Score is set even when changeColor is false, because the early return comes
				// after this block.
				Score = rateLevel2;
			} else if (SuccessLevel == BETTER) {
				color = colorLevel1;
				Score = rateLevel1;
			} else {
				Score = rateFail;
			}

			if (!changeColor) {
				return;
			}

			progressBarImage.color = color;
			backgroundImage.color  = color;
		}
	}
}

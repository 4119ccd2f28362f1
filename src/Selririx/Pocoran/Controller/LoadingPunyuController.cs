/*
 * Drives a loading overlay that works in two modes. Gauge mode starts when Init gets a nonzero
 * total size: it polls a progress function every 0.1 seconds and writes the bar width, a percent
 * text and a done/total size text. Gauge-less mode starts on a zero total and shows either a
 * randomly chosen Spine loading animation or, on request, a player avatar borrowed from a manager.
 * StartUpdatePunyuEffect punches the character's scale, and Update then eases the scale back to
 * the value captured by InitPunyuEffect. Disable ends the polling, hides the object and hands back
 * any borrowed avatar.
 */
using DG.Tweening;
using Selririx.Framework;
using Selririx.Pocoran.Controller;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;
using Spine;
using System;
using System.Collections;
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Selririx.Pocoran.Controller
{
	public class LoadingPunyuController : MonoBehaviour
	{
		public const float MinValue = 0.1f;

		public const float MaxValue = 600f;

		public RectTransform container;

		public Text txtPercent;

		public Text txtPercentShade;

		public Text txtLoadingSize;

		public Text txtLoadingSizeShadow;

		public RectTransform loadingGauge;

		public UnityEngine.Animation animConnect;

		public SkeletonAnimation punyu;

		public RectTransform connectingTextGroup;

		public RectTransform loadingTextGroup;

		public RectTransform loadingGaugeGroup;

		/// <summary>
		/// Total shown after the slash in the size text; set by Init and SetTotalDownloadSize.
		/// </summary>
		private long totalDownloadSize;

		/// <summary>
		/// Keeps StartUpdatePunyuEffect from starting a second punch coroutine; cleared when the
		/// coroutine ends or by Reset.
		/// </summary>
		private bool isAnimationUpdating;

		/// <summary>
		/// While non-null, Update only waits for this tween to stop and does not ease the scale.
		/// </summary>
		private Tweener scaleTweener;

		/// <summary>
		/// Scale captured by InitPunyuEffect that Update eases back to after a punch.
		/// </summary>
		private Vector2 defaultScale;

		/// <summary>
		/// Scale at the moment the last tween stopped, used as the start of Update's Lerp.
		/// </summary>
		private Vector2 currentScale;

		/// <summary>
		/// Frame counter for the return Lerp; t = framePerScale / 30, so the scale reaches
		/// defaultScale after 30 frames.
		/// </summary>
		private int framePerScale;

		private const int REVERSE_SCALE_FRAME = 30;

		/// <summary>
		/// Distance SetValue moves the transform right and then straight back on each update.
		/// </summary>
		private float refreshMoveWidth = 0.01f;

		/// <summary>
		/// Shares txtLoadingSize with isLoadingSizeEnabled: one shows the size counter, the other
		/// free text from SetProgressMessage, and the setters keep at most one of them on.
		/// </summary>
		private bool isLoadingSizeIsProgressText;

		private bool isLoadingSizeEnabled = true;

		/// <summary>
		/// Turns repeat calls to ShowNonGaugeLoading into no-ops until Disable clears it.
		/// </summary>
		private bool isShowingNonGageLoading;

		/// <summary>
		/// Avatar controller borrowed in avatar mode; Disable returns it and drops the reference.
		/// </summary>
		private ManekinProfileController manekinProfileCtrl;

		/// <summary>
		/// Subscription to Init's 0.1 second polling interval.
		/// </summary>
		private IDisposable disposeUpdateValue;

		private Transform punyuTrans;

		private WaitForEndOfFrame waitEndFrame = new WaitForEndOfFrame();

		/// <summary>
		/// Nulls the field after disposing, so a second call does nothing.
		/// </summary>
		private void Dispose()
		{
			if (this.disposeUpdateValue != null)
			{
				this.disposeUpdateValue.Dispose();
				this.disposeUpdateValue = null;
			}
		}

		public void Disable()
		{
			this.Dispose();
			base.gameObject.SetActive(false);
			this.isShowingNonGageLoading = false;
			if (this.manekinProfileCtrl != null)
			{
				this.manekinProfileCtrl.ReturnManekin(true);
				this.manekinProfileCtrl = null;
			}
		}

		/// <summary>
		/// Turning the size counter on turns the progress-text mode off; both size texts stay
		/// visible while either mode is on.
		/// </summary>
		public bool LoadingSizeEnabled
		{
			get
			{
				return this.isLoadingSizeEnabled;
			}
			set
			{
				this.isLoadingSizeEnabled = value;
				if (this.isLoadingSizeEnabled)
				{
					this.isLoadingSizeIsProgressText = false;
				}
				bool flag = this.isLoadingSizeEnabled || this.isLoadingSizeIsProgressText;
				this.txtLoadingSizeShadow.enabled = flag;
				this.txtLoadingSize.enabled = flag;
			}
		}

		/// <summary>
		/// Turning progress text on turns the size counter off; while either mode is on, both size
		/// texts are shown at font size 42.
		/// </summary>
		public bool LoadingTextEnabled
		{
			get
			{
				return this.isLoadingSizeIsProgressText;
			}
			set
			{
				this.isLoadingSizeIsProgressText = value;
				if (this.isLoadingSizeIsProgressText)
				{
					this.isLoadingSizeEnabled = false;
				}
				bool flag = this.isLoadingSizeEnabled || this.isLoadingSizeIsProgressText;
				this.txtLoadingSizeShadow.enabled = flag;
				this.txtLoadingSize.enabled = flag;
				if (flag)
				{
					this.txtLoadingSize.fontSize = (this.txtLoadingSizeShadow.fontSize = 42);
				}
			}
		}

		/// <summary>
		/// Picks uniformly among the skeleton's animations whose name contains "Loading" and loops
		/// it; the skeleton needs at least one such animation, or the index into the empty list is
		/// out of range.
		/// </summary>
		public void UpdatePunyuAnimation()
		{
			if (this.punyu == null)
			{
				return;
			}
			this.punyu.gameObject.SetActive(true);
			List<Spine.Animation> animations = this.punyu.Skeleton.Data.Animations.FindAll((Spine.Animation a) => a.Name.Contains("Loading"));
			Spine.Animation animation = animations[UnityEngine.Random.Range(0, animations.Count)];
			this.punyu.Reset();
			this.punyu.SetAnimation(animation.Name, true, null);
		}

		/// <summary>
		/// Starts a punch tween of 5 units over 0.6 s, then waits for the end of the frame before
		/// clearing isAnimationUpdating; with no punyu it only clears the flag.
		/// </summary>
		private IEnumerator InnerUpdatePunyuEffect()
		{
			if (this.punyu != null)
			{
				this.scaleTweener = this.punyu.transform.DOPunchScale(new Vector3(5f, 5f), 0.6f, 1, 1f);
				yield return this.waitEndFrame;
			}
			this.isAnimationUpdating = false;
		}

		/// <summary>
		/// Does nothing while the object is inactive, while a punch is starting, or until
		/// ServerMasterManager reports IsInit.
		/// </summary>
		public void StartUpdatePunyuEffect()
		{
			if (!base.gameObject.activeSelf)
			{
				return;
			}
			if (this.isAnimationUpdating || !ApplicationMonoBehaviour<ServerMasterManager>.Instance.IsInit())
			{
				return;
			}
			this.isAnimationUpdating = true;
			base.StartCoroutine(this.InnerUpdatePunyuEffect());
		}

		/// <summary>
		/// Must run before Reset or Update rely on defaultScale; only x and y are kept.
		/// </summary>
		public void InitPunyuEffect()
		{
			this.currentScale = (this.defaultScale = new Vector2(this.punyu.transform.localScale.x, this.punyu.transform.localScale.y));
		}

		/// <summary>
		/// Turns the size counter back on, clears the size texts, snaps the scale to default and
		/// zeroes the easing state so Update has nothing left to ease.
		/// </summary>
		public void Reset()
		{
			this.LoadingSizeEnabled = true;
			this.txtLoadingSize.text = (this.txtLoadingSizeShadow.text = string.Empty);
			this.punyu.transform.localScale = this.defaultScale;
			this.currentScale = this.defaultScale;
			this.scaleTweener = null;
			this.framePerScale = 0;
			this.isAnimationUpdating = false;
		}

		/// <summary>
		/// progressMethod should return 0 to 1, since SetValue multiplies it by 100 for the percent
		/// and by the total for the size text.
		/// </summary>
		public void Init(long totalDownloadSize, Func<float> progressMethod, bool isAvatar = false)
		{
			if (totalDownloadSize == 0L)
			{
				this.ShowNonGaugeLoading(isAvatar);
				return;
			}
			this.container.gameObject.SetActive(true);
			this.totalDownloadSize = totalDownloadSize;
			this.UpdatePunyuAnimation();
			this.animConnect.Play("LoadingPunyu_DotAnimation");
			this.connectingTextGroup.gameObject.SetActive(true);
			this.loadingTextGroup.gameObject.SetActive(false);
			this.loadingGaugeGroup.gameObject.SetActive(true);
			this.txtPercent.enabled = true;
			this.txtPercentShade.enabled = true;
			this.txtLoadingSize.enabled = true;
			this.loadingGauge.gameObject.SetActive(true);
			this.SetValue(0f);
			// Dropping any earlier subscription here keeps a second Init from leaving two
			// intervals writing the gauge.
			this.Dispose();
			this.disposeUpdateValue = Observable.Interval(TimeSpan.FromSeconds(0.10000000149011612)).Subscribe(delegate(long _)
			{
				this.SetValue(progressMethod());
			});
		}

		/// <summary>
		/// Resets the counter to zero of the new total, e.g. "0/2048", but only while the size
		/// counter is on.
		/// </summary>
		public void SetTotalDownloadSize(long newTotalDownloadSize)
		{
			this.totalDownloadSize = newTotalDownloadSize;
			if (this.isLoadingSizeEnabled)
			{
				this.txtLoadingSize.text = string.Format("{0}/{1}", Mathf.FloorToInt(0f), this.totalDownloadSize);
				this.txtLoadingSizeShadow.text = this.txtLoadingSize.text;
				this.txtLoadingSizeShadow.enabled = this.txtLoadingSize.enabled;
			}
		}

		/// <summary>
		/// Example: value 0.5 gives a bar width of 299.95, the text "50%" and, with a total of
		/// 2048, "1024/2048"; flooring turns 0.999 into "99%".
		/// </summary>
		private void SetValue(float value)
		{
			if (this.loadingGauge.gameObject.activeSelf)
			{
				Vector2 sizeDelta = this.loadingGauge.sizeDelta;
				sizeDelta.x = value * 599.9f;
				this.loadingGauge.sizeDelta = sizeDelta;
				this.txtPercent.text = Mathf.FloorToInt(value * 100f) + "%";
				this.txtPercentShade.text = this.txtPercent.text;
			}
			if (this.isLoadingSizeEnabled)
			{
				this.txtLoadingSize.text = string.Format("{0}/{1}", Mathf.FloorToInt((float)this.totalDownloadSize * value), this.totalDownloadSize);
				this.txtLoadingSizeShadow.text = this.txtLoadingSize.text;
				this.txtLoadingSizeShadow.enabled = this.txtLoadingSize.enabled;
			}
			// Net position is unchanged apart from float rounding, but the transform is written on
			// every tick.
			base.transform.localPosition = new Vector3(base.transform.localPosition.x + this.refreshMoveWidth, base.transform.localPosition.y);
			base.transform.localPosition = new Vector3(base.transform.localPosition.x - this.refreshMoveWidth, base.transform.localPosition.y);
		}

		/// <summary>
		/// Ignored unless progress-text mode (LoadingTextEnabled) is on.
		/// </summary>
		public void SetProgressMessage(string message)
		{
			if (this.isLoadingSizeIsProgressText)
			{
				this.txtLoadingSize.text = message;
				this.txtLoadingSizeShadow.text = this.txtLoadingSize.text;
				this.txtLoadingSizeShadow.enabled = this.txtLoadingSize.enabled;
			}
		}

		public void ShowNonGaugeLoading(bool isAvatar = false)
		{
			if (this.isShowingNonGageLoading)
			{
				return;
			}
			this.container.gameObject.SetActive(true);
			// An avatar request falls back to the Spine character when ManekinTextureCache reports
			// HasCache32.
			if (isAvatar && ManekinTextureCache.Instance.HasCache32())
			{
				isAvatar = false;
			}
			if (isAvatar)
			{
				// Avatar mode moves the text group's parent 130 units down and hides the
				// character; the controller arrives later in a callback, which parents it here,
				// sets the Run motion, shows it at (0, -50) and stores it for Disable.
				this.loadingTextGroup.parent.localPosition = new Vector3(-33f, -130f, 0f);
				this.punyu.gameObject.SetActive(false);
				SingletonMonoBehaviour<ManekinProfileManager>.Instance.GetManekinProfileController(delegate(ManekinProfileController ctrl)
				{
					ctrl.transform.SetParent(base.transform);
					ctrl.motionType = ManekinProfileController.MotionType.Run;
					ctrl.SetManekinNonReturnable();
					ctrl.HideManekin();
					ctrl.SetPlayerAvatar();
					ctrl.ShowManekin(base.transform, new Vector3(0f, -50f), delegate
					{
					});
					this.manekinProfileCtrl = ctrl;
				}, false);
			}
			else
			{
				// Puts y back to 0, undoing the offset left by an earlier avatar display.
				this.loadingTextGroup.parent.localPosition = new Vector3(-33f, 0f, 0f);
				this.UpdatePunyuAnimation();
			}
			this.animConnect.Play("LoadingPunyu_DotAnimation");
			// The loading text replaces the connecting text, and the gauge, percent and size texts
			// are all hidden.
			this.connectingTextGroup.gameObject.SetActive(false);
			this.loadingTextGroup.gameObject.SetActive(true);
			this.loadingGaugeGroup.gameObject.SetActive(false);
			this.txtPercent.enabled = false;
			this.txtPercentShade.enabled = false;
			this.txtLoadingSize.enabled = false;
			this.txtLoadingSizeShadow.enabled = false;
			this.loadingGauge.gameObject.SetActive(false);
			this.isShowingNonGageLoading = true;
		}

		/// <summary>
		/// punyu must be assigned in the scene, since it is read here.
		/// </summary>
		private void Awake()
		{
			this.punyuTrans = this.punyu.transform;
		}

		/// <summary>
		/// Example with currentScale 2 and default 1: frame 15 gives a scale of 1.5, and from frame
		/// 30 on, Lerp clamps t to 1 and holds the default.
		/// </summary>
		private void Update()
		{
			if (this.scaleTweener != null)
			{
				if (!TweenExtensions.IsPlaying(this.scaleTweener))
				{
					// The scale the tween ends on becomes the Lerp start, and the frame count
					// restarts.
					this.currentScale = new Vector2(this.punyuTrans.localScale.x, this.punyuTrans.localScale.y);
					this.scaleTweener = null;
					this.framePerScale = 0;
				}
			}
			else if (this.currentScale != this.defaultScale)
			{
				this.punyuTrans.localScale = Vector2.Lerp(this.currentScale, this.defaultScale, (float)(this.framePerScale++) / REVERSE_SCALE_FRAME);
			}
		}
	}
}

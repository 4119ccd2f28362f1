/*
 * A like button that sends a like for an outfit album. On a permitted tap it marks an API call as
 * running, plays a click animation and particle, and sends the request through LikeOtherUserDao.
 * NotifyLikeComplete is reached from both the API callbacks and the animation coroutine. On
 * success it acts only once both have finished, then hides the button. On error it acts at once,
 * resetting the animation to its first frame and keeping the button visible. The optional
 * completion callback receives the error, or null on success.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Selririx.Framework;
using Selririx.Pocoran.Dao;
using Selririx.Pocoran.Model;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Selririx.Pocoran.Controller
{
	public class LikeButtonController : UIMonoBehaviour
	{
		public const string likeButtonPrefabPath = "Prefabs/Friend/LikeButton";

		[SerializeField]
		private Animation onClickAnimation;

		[SerializeField]
		private GameObject onClickParticle;

		public Button likeButton;

		private Action<Exception> onLikeCompleted;

		private Exception lastError;

		private bool isApiWorking;

		private IDisposable prevObservable;

		public static LikeButtonController CreateLikeButton(GameObject parent)
		{
			// Loads the prefab from Resources, puts it under parent and resets its local position
			// and scale.
			LikeButtonController likeButtonController = UnityEngine.Object.Instantiate<LikeButtonController>(Resources.Load<LikeButtonController>(likeButtonPrefabPath));
			likeButtonController.transform.SetParent(parent.transform);
			RectTransform transform = likeButtonController.transform;
			transform.localPosition = Vector3.zero;
			transform.localScale = Vector3.one;
			return likeButtonController;
		}

		public void SetInfo(OtherUserInformation userInfo, Func<bool> onClickTerm = null)
		{
			SetInfo(userInfo.outfitAlbumId, userInfo.IsNonLiked, onClickTerm);
		}

		public void SetInfo(long outfitAlbumId, bool isNonLiked, Func<bool> onClickTerm = null, Action<Exception> onLikeCompleted = null, Action onLikeClicked = null, string location = null)
		{
			// The button is shown only for albums not yet liked. While a like is in progress the
			// rest is skipped, so the old handler and callback stay in place.
			base.gameObject.SetActive(isNonLiked);
			if (!IsWorking())
			{
				this.onLikeCompleted = onLikeCompleted;
				if (prevObservable != null)
				{
					prevObservable.Dispose();
					prevObservable = null;
				}
				// Taps are ignored while a like is in progress or while onClickTerm returns false.
				prevObservable = likeButton.OnClickAsObservable().Where((UniRx.Unit _) => !IsWorking() && (onClickTerm == null || onClickTerm())).Subscribe((Action<UniRx.Unit>)delegate
				{
					isApiWorking = true;
					lastError = null;
					if (onLikeClicked != null)
					{
						onLikeClicked();
					}
					StartCoroutine(InnerPlayAnimation());
					// The location parameter is sent only when one was given.
					Dictionary<string, string> parameters = null;
					if (location != null)
					{
						parameters = new Dictionary<string, string>();
						parameters.Add("location", location);
					}
					// The first callback handles failure and stores the error before clearing the
					// flag. The second handles success. Both then try to complete.
					new LikeOtherUserDao().SendLikedInfo(outfitAlbumId, delegate(Exception ex)
					{
						lastError = ex;
						isApiWorking = false;
						NotifyLikeComplete();
					}, delegate
					{
						isApiWorking = false;
						NotifyLikeComplete();
					}, parameters);
					Util.ColomeGAUtil.LogEventWithCustomDim(ColomeGAEvent.Category.Act.ToString(), ColomeGAEvent.Action.Greet.ToString(), "いいね outfitAlbumId=>" + outfitAlbumId);
				}).AddTo(base.gameObject);
			}
		}

		private IEnumerator InnerPlayAnimation()
		{
			if (onClickParticle != null)
			{
				onClickParticle.SetActive(true);
			}
			onClickAnimation.Play();
			// Waits until the animation ends, or stops waiting early once an error is recorded. In
			// the error case the completion has already run from the API callback.
			yield return new WaitWhile(() => lastError == null && onClickAnimation.isPlaying);
			if (lastError == null)
			{
				NotifyLikeComplete();
			}
		}

		private void NotifyLikeComplete()
		{
			// On success this returns while either the API call or the animation is still running,
			// so whichever finishes last completes the like. For example, if the API answers
			// first, the coroutine's call after the animation does the work.
			if (lastError == null && IsWorking())
			{
				return;
			}
			if (onClickParticle != null)
			{
				onClickParticle.SetActive(false);
			}
			if (lastError != null)
			{
				onClickAnimation.Stop();
				onClickAnimation.Rewind();
				onClickAnimation.clip.SampleAnimation(onClickAnimation.gameObject, 0f);
			}
			else
			{
				HideLikeButton();
			}
			if (onLikeCompleted != null)
			{
				onLikeCompleted(lastError);
			}
		}

		public bool IsWorking()
		{
			// Counts as busy while the request is pending or the click animation is still playing.
			return isApiWorking || onClickAnimation.isPlaying;
		}

		public void HideLikeButton()
		{
			base.gameObject.SetActive(false);
		}
	}
}

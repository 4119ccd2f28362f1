/*
 * Shows a slide-up profile card for another user: Open records the user id and callbacks, asks
 * OtherUserDataManager for the profile, and once it arrives fills the texts, like button,
 * like-level label and avatar thumbnail. userId acts as a token shared by every asynchronous
 * callback; a result is applied only while its account id still matches, so Close (which sets it
 * to 0) or a newer Open makes late results do nothing. Close plays the same clip in reverse, and a
 * coroutine deactivates the object and releases the texture and child controllers once playback
 * stops. Likes made from the card's button or from the mini album popup both go through OnLike,
 * which updates the local info, redraws and notifies the caller.
 */
using Selririx.Framework;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Utils;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;

using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Dao;

namespace Selririx.Pocoran.Controller
{
	public class CompactProfileController : MonoBehaviour
	{
		[SerializeField]
		UICommonButton thumbnailButton;

		[SerializeField]
		RawImage thumbnailImage;

		[SerializeField]
		Text levelText;

		[SerializeField]
		Text nameText;

		[SerializeField]
		Text biographyText;

		[SerializeField]
		Text likeCountText;

		[SerializeField]
		UICommonButton profileButton;

		[SerializeField]
		UICommonButton closeButton;

		[SerializeField]
		GameObject likeButtonNode;

		[SerializeField]
		Animation openCloseAnimation;

		[SerializeField]
		UICommonButton coordinateButton;

		[SerializeField]
		GameObject likeLevelLabelNode;
		LikeLevelLabelController likeLevelLabelController;

		/// <summary>
		/// Id of the user the card currently shows; 0 means closed, and DisableOnAnimationEnd keeps
		/// waiting only while it stays 0.
		/// </summary>
		long userId;

		OtherUserInformation otherUserInfo;

		Action<OtherUserInformation> onShowPlayerPopupAction;
		Action onLikeAction;
		Action onCloseAction;
		Action onTapThumbnailAction;

		LikeButtonController likeButtonController;

		//コーディネイトのサムネイル画像
		Texture2D thumbnailTexture = null;

		/// <summary>
		/// The mini album popup opened from the coordinate button; it is closed and cleared on
		/// Close, Release and before a new one opens.
		/// </summary>
		Coordinate.Popup.MiniCoordinateAlbumPopupController coordinateAlbumPopupController;

		// Use this for initialization
		void Start()
		{
			// Each button gets a press handler and a bool condition; the profile button's
			// condition requires both loaded info and a handler, and the thumbnail's requires a
			// tap handler.
			profileButton.SetAction(btn =>
				{
					OnShowProfile();
				},
				()=>
				{
					return otherUserInfo != null && onShowPlayerPopupAction != null;
				});

			closeButton.SetAction(btn =>
				{
					Close();
				},
				()=>
				{
					return true;
				});

			coordinateButton.SetAction(btn =>
				{
					OnShowCoordinate();
				},
				()=>
				{
					return true;
				});

			thumbnailButton.SetAction(btn =>
				{
					onTapThumbnailAction();
				},
				() =>
				{
					return (onTapThumbnailAction != null);
				});
		}

		/// <summary>
		/// Stops and rewinds the clip, then sets it to run forward from 0 when opening or backward
		/// from its end when closing, so one clip serves both directions.
		/// </summary>
		AnimationState SetupAnimation(bool isOpen)
		{
			openCloseAnimation.Stop();
			openCloseAnimation.Rewind();

			var anim = openCloseAnimation["slideup_animation"];
			if (isOpen)
			{
				anim.speed = 1.0f;
				anim.time = 0.0f;
			}
			else
			{
				anim.speed = -1.0f;
				anim.time = anim.length;
			}

			return anim;
		}

		/// <summary>
		/// プロフィールを開く
		/// </summary>
		/// <param name="userAccountId">履歴のオーナー.</param>
		/// <param name="onShowPlayerPopup">プロフィールボタンのデリゲート.</param>
		public void Open(long userAccountId, Action<OtherUserInformation> onShowPlayerPopup, Action onTapThumbnail, Action onLike, Action onClose)
		{
			// Taken before any asynchronous work: the slide plays only if the card was hidden when
			// Open was called; an already visible card snaps to the open pose instead.
			bool isAnimate = !gameObject.GetActive ();

			// プロフィールの情報を読み込むまで共有データを参照しないよう初期化する。
			userId = userAccountId;
			onShowPlayerPopupAction = onShowPlayerPopup;
			onLikeAction = onLike;
			onCloseAction = onClose;
			onTapThumbnailAction = onTapThumbnail;
			otherUserInfo = null;

			thumbnailImage.enabled = false;

			// The profile arrives asynchronously, and the id check drops it if the card was closed
			// (userId 0) or reopened for another user meanwhile.
			SingletonMonoBehaviour<OtherUserDataManager>.Instance.Get
				(
					userAccountId,
					(OtherUserInformation userInfo) =>
					{
						// プロフィールの情報を読み込んでいる途中に呼ばれる閉じる操作を無効にする
						if (userInfo.userProfile.userAccountId == userId)
						{
							Open(userInfo, isAnimate);
						}
					}, // ユーザー情報取得完了
					OnError           // ユーザー情報取得エラー
				);

			// ビーコンログ
			var dao = new BeaconDao();
			dao.BeaconLogRequest("compact_profile");
		}

		/// <summary>
		/// Applies a loaded profile: stores it, redraws, shows the card open, then loads the avatar
		/// image.
		/// </summary>
		void Open(OtherUserInformation userInfo, bool isAnimate)
		{
			userId = userInfo.userProfile.userAccountId;
			otherUserInfo = userInfo;

			UpdateView();

			// アニメーションを再生
			SetupAnimation(true);
			// SetupAnimation(true) rewinds first; when not animating, sampling the clip at its
			// full length places the card directly in its open pose.
			if (isAnimate)
			{
				openCloseAnimation.Play("slideup_animation", PlayMode.StopAll);
			}
			else
			{
				openCloseAnimation.clip.SampleAnimation(this.gameObject, openCloseAnimation["slideup_animation"].length);
			}
			this.gameObject.SetActive(true);

			// 各種画像の読み込み
			// アバターのテクスチャを取得
			userInfo.userAvatarImage.Load(
								(bytes) =>
								{
									// The avatar loads asynchronously too, so it is applied only
									// if the card still shows this same user.
									if (userId == userInfo.userProfile.userAccountId)
									{
										OnLoadUserAvatarTexture(userInfo, bytes);
									}
								}, // コーディネイトのサムネイル画像取得完了
								OnError  // コーディネイトのサムネイル画像取得失敗
							    );
		}

		/// <summary>
		/// プロフィールやサムネイル画像を保持してないか再チェックして閉じる
		/// </summary>
		public void Close()
		{
			// Clearing userId first invalidates pending profile and avatar callbacks and lets
			// DisableOnAnimationEnd proceed.
			otherUserInfo = null;
			userId = 0;

			SetupAnimation(false);
			openCloseAnimation.Play("slideup_animation", PlayMode.StopAll);

			// The coroutine is started only on an active object; an inactive card is left as it is
			// and is not released here.
			if (this.gameObject.GetActive())
			{
				StartCoroutine(DisableOnAnimationEnd());
			}

			if (coordinateAlbumPopupController != null)
			{
				coordinateAlbumPopupController.Close();
				coordinateAlbumPopupController = null;
			}

			if (onCloseAction != null)
			{
				onCloseAction();
			}
		}

		void Release()
		{
			thumbnailImage.enabled = false;
			thumbnailImage.texture = null;
			if (thumbnailTexture != null)
			{
				Destroy(thumbnailTexture);
				thumbnailTexture = null;
			}

			if (likeButtonController != null)
			{
				Destroy(likeButtonController.gameObject);
				likeButtonController = null;
			}

			if (coordinateAlbumPopupController != null)
			{
				coordinateAlbumPopupController.Close();
				coordinateAlbumPopupController = null;
			}
		}

		IEnumerator DisableOnAnimationEnd()
		{
			// Checks once a second; if Open runs again before the reverse clip ends, userId
			// becomes nonzero and the loop exits without hiding the card or releasing anything.
			while (userId == 0 && this.gameObject != null)
			{
				if (!openCloseAnimation.isPlaying)
				{
					this.gameObject.SetActive(false);
					Release();
					break;
				}
				else
				{
					yield return new WaitForSeconds(1.0f);
				}
			}
		}

		/// <summary>
		/// いいね！やプロフィールの情報を更新
		/// </summary>
		void UpdateView()
		{
			// Does nothing until a profile is loaded; afterwards the level is right-aligned to
			// width 3, so level 7 shows as "Lv.   7".
			if (otherUserInfo == null)
			{
				return;
			}



			UserProfile userProfile = otherUserInfo.userProfile;
			levelText.text = string.Format("Lv. {0, 3}", userProfile.level);
			nameText.text = userProfile.GetName();
			biographyText.text = userProfile.GetBiography();
			likeCountText.text = otherUserInfo.outfitLikeCount.ToString();
			// 生成済みのいいね！ボタンがある場合は破棄する
			if (likeButtonController != null)
			{
				// Any previous like button is destroyed so each redraw builds at most one.
				if (likeButtonController.gameObject != null)
				{
					Destroy(likeButtonController.gameObject);
				}
				likeButtonController = null;
			}

			// いいね！ボタンの表示
			bool isVisibleLikeButton = (otherUserInfo.IsNoCoordeHistroy == false
									  && otherUserInfo.IsNonLiked == true);
			// The like button appears only when the user has coordinate history and is not yet
			// liked.
			if (isVisibleLikeButton)
			{
				LikeButtonController newLikeButtonController = LikeButtonController.CreateLikeButton(likeButtonNode);
				long likeAlbumId = otherUserInfo.outfitAlbumId;
				newLikeButtonController.SetInfo
					(
						otherUserInfo.outfitAlbumId,
						isVisibleLikeButton,
						null,
						(error) =>
						{
							// On a network error only this button is removed, and the field is
							// cleared only if no newer button replaced it.
							if (likeButtonController == newLikeButtonController)
							{
								likeButtonController = null;
							}
							if (newLikeButtonController != null && newLikeButtonController.gameObject != null)
							{
								Destroy(newLikeButtonController.gameObject);
							}

						},   // 通信エラー
						() =>
						{
							// The field is cleared before OnLike because OnLike calls UpdateView,
							// which would otherwise destroy this button while its callback runs.
							likeButtonController = null;
							OnLike(likeAlbumId);
						} // いいね！ボタンタッチ・通信完了
					);
				likeButtonController = newLikeButtonController;
			}



			// The like-level label is created once on first redraw and reused; later redraws only
			// reload its level.
			if(null == likeLevelLabelController) {
				likeLevelLabelController = LikeLevelLabelController.Create(likeLevelLabelNode.transform);
				likeLevelLabelController.OnLabelClickAsObservable.Subscribe(_ => {
					// ポップアップを開く
					LikeLevelListPopupController.ShowPopup(()=> {
					},null);

				});
			}

			Debug.Log("XXXX weekly => " + otherUserInfo.weeklyLikeCount);
			likeLevelLabelController.LoadLikeLevelLabel(otherUserInfo.GetCurrentLikeLevel());	


		}

		/// <summary>
		/// アバターのテクスチャの読み込みに成功
		/// </summary>
		/// <param name="userInfo">User info.</param>
		/// <param name="buffer">Buffer.</param>
		void OnLoadUserAvatarTexture(OtherUserInformation userInfo, byte[] buffer)
		{
			// The texture is created once and reused for later avatars of this card; Release
			// destroys it.
			if (thumbnailTexture == null)
			{
				thumbnailTexture = new Texture2D(256, 256, TextureFormat.ARGB32, false);
				thumbnailTexture.filterMode = FilterMode.Bilinear;
			}
			thumbnailTexture.LoadImage(buffer);
			thumbnailImage.texture = thumbnailTexture;
			thumbnailImage.enabled = true;
		}

		void OnError(Exception e)
		{
			Debug.Log(e);
			// Any load failure is logged and closes the card.
			Close();
		}

		void OnShowProfile()
		{
			if (onShowPlayerPopupAction != null)
			{
				onShowPlayerPopupAction(otherUserInfo);
			}
			Close();
		}

		void OnShowCoordinate()
		{
			Coordinate.Popup.MiniCoordinateAlbumPopupController newCoordinateAlbumPopupController = null;

			if(coordinateAlbumPopupController != null) {
				coordinateAlbumPopupController.Close();
				coordinateAlbumPopupController = null;
			}

			// The close callback captures this new popup and clears the field only if it still
			// holds it, so a superseded popup closing late cannot clear a newer one.
			newCoordinateAlbumPopupController = coordinateAlbumPopupController = Coordinate.Popup.MiniCoordinateAlbumPopupController.CreatePopup(() => {
				
				if(newCoordinateAlbumPopupController == coordinateAlbumPopupController) {
					coordinateAlbumPopupController = null;
				}
			});

			coordinateAlbumPopupController.Open(otherUserInfo,(albumId) => {
				Debug.Log("CompactProfileController.onLikeAction");
				OnLike(albumId);
			});

		}

		/// <summary>
		/// いいね
		/// </summary>
		/// <param name="albumId">Album identifier.</param>
		void OnLike(long albumId)
		{
			// いいね！を押された場合は、IsLikedをtrue、いいね！した累計回数をインクリメント(ユーザー毎)
			if (otherUserInfo != null && otherUserInfo.outfitAlbumId == albumId && !otherUserInfo.IsLiked)
			{
				// Counts a like only for the currently shown album and only once; a like for
				// another album, or a repeat, just redraws and notifies.
				otherUserInfo.CountUpLikeCount();
				otherUserInfo.SetStatusLiked();
			}

			UpdateView();

			if (onLikeAction != null)
			{
				onLikeAction();
			}
		}

		void OnDestroy()
		{
			// Frees the thumbnail texture and child controllers even when the card is destroyed
			// without finishing its close animation.
			Release();
		}
	}
}

/*
 * Slides in a comment thread for one outfit album, reusing album-cell parts and an avatar from the
 * base class above a scrolling comment list with an input box. SetInfo must be called once after
 * Create: it wires the header, send button and input-length trimming, lays out the album part,
 * clears the album's new-comment flag in the local Rdb and loads the first page. Idle gates both
 * the send button and the header close while a comment is being sent. Closing plays the slide in
 * reverse, passes the final comment total back to the source cell, then destroys the popup;
 * OnDestroy resets the camera-move stop flag.
 */
using Selririx.Pocoran.Brains;
using Selririx.Pocoran.Common;
using Selririx.Pocoran.Controllers;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Dao;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Util;
using Selririx.Pocoran.Utils;

using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;


namespace Selririx.Pocoran.Controller
{
	public class OutfitAlbumCommentPopup : CoordinateAlbumListItemDetailBase
	{
		public const string Prefab = "Prefabs/Common/OutfitAlbumCommentPopup";
		/// <summary>
		/// Height limit for a comment as rendered by validateText; input whose preferred height
		/// reaches this value is trimmed.
		/// </summary>
		public const float MessageValidateHeight = 291f;

		[SerializeField]
		CommonHeader header;

		[SerializeField]
		OutfitAlbumCommentScroll scroll;

		[SerializeField]
		InputField commentInputField;

		[SerializeField]
		Text validateText;

		[SerializeField]
		UICommonButton sendButton;

		[SerializeField]
		GameObject avatarRoot;

		[SerializeField]
		GameObject invalidateTextCountMsg;

		[SerializeField]
		UICommonButton invalidateTextCountMsgBtn;

		[SerializeField]
		Animation openCloseAnimation;

		bool isCameraStopped;

		/// <summary>
		/// True when no send is in progress; the send button and the header's close both check it.
		/// </summary>
		public bool Idle { get; set; }

		public CoordinateAlbumPopupController albumPopup;

		bool isPopupDestroyed;

#region create

		public static OutfitAlbumCommentPopup Create()
		{
			return Instantiate<OutfitAlbumCommentPopup>(Resources.Load<OutfitAlbumCommentPopup>(Prefab));
		}
#endregion create

		public void SetInfo(CoordinateModel coordinateModel, GameObject albumCellObj, bool isFromOwnAlbum, Action onCommentPopupDisplayed = null)
		{
            invalidateTextCountMsg.SetActive(false);

			// Any album popup in the scene; CloseOutfitAlbum destroys it along with this popup.
			albumPopup = GameObject.FindObjectOfType<CoordinateAlbumPopupController>();

			isPopupDestroyed = false;
			header.Init(() => 
			   {
					StartClose();
			   },
			   () =>
			   {
				   return Idle;
			   }
			);

			sendButton.SetAction(
			             btn =>
			             {
							// The send action waits one frame and ignores empty input.
							this.WaitOneFrame(() =>
							{
								if (string.IsNullOrEmpty(commentInputField.text))
								{
									return;
								}

								Idle = false;
								//Comment send local transaction => set comment count before i sent comment
								var localSavedCoordinate = Rdb.Instance.GetDataByKey<OutfitAlbumResponse>(coordinateModel.id);
								// The stored comment count is raised in the local Rdb before the
								// request is made.
								localSavedCoordinate.commentCount++;
								Rdb.Instance.RegistrationDataAtLocalDB(localSavedCoordinate);

								var dao = new OutfitAlbumCommentSendDao();
								dao.SendRequest
								(
									coordinateModel.id,
									commentInputField.text,
									// 送信完了
									() =>
									{
										scroll.ResetScroll();
										commentInputField.text = string.Empty;
										// Only a completed send clears the input, restarts the
										// scroll and re-enables sending and closing.
										Idle = true;
									}
								);
							});
			             },
			             () =>
			             {
							return Idle;
			             }
			            );

			commentInputField.onEndEdit.AddListener(_ => 
			    {
					validateText.text = commentInputField.text;
					// validateText measures the input; when too tall a notice is shown and one
					// character at a time is cut from the end until the height is below 291, then
					// the shortened text is written back to the input.
					if(validateText.preferredHeight >= MessageValidateHeight)
					{					
						invalidateTextCountMsg.SetActive(true);
						invalidateTextCountMsgBtn.SetAction(btn => 
						{
							invalidateTextCountMsg.SetActive(false);
						});
						while(validateText.text.Length >0)
						{
							validateText.text = validateText.text.Substring(0,validateText.text.Length - 1);
							if(validateText.preferredHeight < MessageValidateHeight)
							{
								commentInputField.text = validateText.text;
								break;
							}
						}					
					}
			    });

			var scrollListRoot = scroll.Scroll.content.gameObject;
			SetupPartObject(albumCellObj, scrollListRoot);

			SetupManekin(coordinateModel.id, avatarRoot, albumDetailInfo =>
			{
			}, "ui_low", 50);

			var albumRect = albumPart.GetComponent<RectTransform>();

			// Pins the album part to the top centre at 305 units down, sized 1080 by 615.
			albumRect.anchorMax = new Vector2(0.5f, 1.0f);
			albumRect.anchorMin = new Vector2(0.5f, 1.0f);
			albumRect.anchoredPosition = new Vector3(0, -305);
			albumRect.sizeDelta = new Vector2(1080, 615);

			coordinateUIPart.DisableCommentButton();

			Idle = true;

			var uiPartParent = coordinateUIPart.transform.parent.gameObject;

			// With more than 3 comments the avatar and the album UI start hidden; the scroll's
			// first callback shows them again.
			if (coordinateModel.commentCount > 3)
			{
				avatarRoot.SetActive(false);
				uiPartParent.SetActive(false);
			}
			
			scroll.Init
			(
				coordinateModel, 
				isFromOwnAlbum,
				this, 
				() => 
				{
					avatarRoot.SetActive(true);
					uiPartParent.SetActive(true);
				}, 
				() => 
				{
					// The scroll's second callback keeps this popup's comment count in step with
					// scroll.dataTotal.
					coordinateUIPart.UpdateCommentCount(scroll.dataTotal);
				}
			);

			var itemFromImmortalDB = Rdb.Instance.GetDataByKey<OutfitAlbumResponse>(coordinateModel.id);
			// Opening the thread clears the album's new-comment flag in the local Rdb, saving only
			// when it was set.
			if(itemFromImmortalDB.isNewComment) {
				itemFromImmortalDB.isNewComment = false;
				Rdb.Instance.RegistrationDataAtLocalDB(itemFromImmortalDB);
			} 				
			scroll.LoadAndRefreshScrollData(0);

			openCloseAnimation.Play("slideright_animation");
			// onCommentPopupDisplayed runs once the slide-in has finished, checked every frame.
			StartCoroutine(CheckPlayEnd(onCommentPopupDisplayed));
		}

		IEnumerator CheckPlayEnd(Action onPlayEndCallback)
		{
			while(openCloseAnimation.isPlaying)
			{
				yield return null;
			}

			if(onPlayEndCallback != null)
			{
				onPlayEndCallback();
			}
		}
		/// <summary>
		/// Rewinds the clip and sets it to run forward from 0 to open or backward from its end to
		/// close.
		/// </summary>
		AnimationState SetupAnimation(bool isOpen)
		{
			openCloseAnimation.Rewind();

			var anim = openCloseAnimation["slideright_animation"];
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
        /// ユーザー詳細内のコメントボタンから遷移するケースで、
        /// ユーザー詳細側の操作を操作するために使用
        /// </summary>
        public static void CloseIfExist()
        {
			// Closes the first comment popup found in the scene, if any, using the animated close.
			var popup = FindObjectOfType<OutfitAlbumCommentPopup>();
			if(popup != null)
			{
				popup.StartClose();
			}
        }

		void StartClose()
		{
			SetupAnimation(false);
			openCloseAnimation.Play("slideright_animation", PlayMode.StopAll);

			StartCoroutine(DestroyOnAnimationEnd());
		}

		IEnumerator DestroyOnAnimationEnd()
		{
			while (this.gameObject != null)
			{
				if (!openCloseAnimation.isPlaying)
				{
					// The final comment total is handed to the source cell before this popup is
					// destroyed.
					sourceCoordinateUIPart.UpdateCommentCount(scroll.dataTotal);
					UnityEngine.Object.Destroy(this.gameObject);
					break;
				}
				else
				{
					yield return null;
				}
			}
		}

		public void CloseOutfitAlbum()
		{
			// Guards against a second call; the first destroys this popup and the album popup
			// found in SetInfo.
			if (isPopupDestroyed)
			{
				return;
			}
			isPopupDestroyed = true;

			UnityEngine.Object.Destroy(this.gameObject);
			GameObject.Destroy(albumPopup.gameObject);
		}

		void OnDestroy() {
			Selririx.Framework.SingletonMonoBehaviour<CameraMoveManager>.Instance.stopCameraMove = false;
		}
	}
}

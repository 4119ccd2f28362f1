/*
 * Renders one comment cell and detects long presses on it. Init runs once per created cell: it
 * stores the callbacks, captures the default layout and subscribes a pointer-down handler that
 * records when and where a press began. Update then turns a press held long and still enough into
 * onLongPressed. SetInfo rebinds the cell each time it is reused, setting the name, friend icon,
 * message and time, sizing the speech bubble, loading the avatar through the shared TextureCache,
 * and mirroring the layout for the viewer's own comments in their own album.
 */
using Selririx.Pocoran.Common;
using Selririx.Pocoran.Controller;
using Selririx.Pocoran.Controllers;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Dao;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Util;
using Selririx.Pocoran.Utils;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UniRx.Triggers;
using UniRx;
using Selririx.Framework;

namespace Selririx.Pocoran.Controllers
{
	public class OutfitAlbumCommentScrollItemController : UIMonoBehaviour
	{
		[SerializeField]
		private Image contentsTransparentBG;

		[SerializeField]
		private RawImage userThumbnailImage;

		[SerializeField]
		private UICommonButton userThumbnailBtn;

		[SerializeField]
		private GameObject friendIconObj;

		[SerializeField]
		private Text userName;

		[SerializeField]
		private RectTransform messageBGTrans;

		[SerializeField]
		private Text messageText;

		[SerializeField]
		private Text messageTime;

		[SerializeField]
		private OtherPlayerProfilePopup otherPlayerProfilePrefab;

		/// <summary>
		/// Movement in touch-position units that cancels a long press.
		/// </summary>
		[SerializeField]
		private float checkMoveOnLongPress = 30f;

		/// <summary>
		/// Seconds a press must be held to count as long.
		/// </summary>
		[SerializeField]
		private float checkTimeOnLongPress = 0.7f;

		private bool isPressing;

		private Vector3 contentsTapStartPos;

		private float contentsTapStartTime;

		private bool isCanDelete;

		/// <summary>
		/// Padding added to the measured message size to get the bubble size.
		/// </summary>
		public static readonly Vector2 MessageMargin = new Vector2(100f, 35f);

		private Action<OutfitAlbumCommentScrollItemController> onLongPressed;

		private Action nextAlbumDisplayedCallback;

		private Action nextAlbumCloseCallback;

		private bool isFromOwnAlbum;

		/// <summary>
		/// Default layout values captured in Init so non-mirrored rows can undo the mirrored
		/// layout.
		/// </summary>
		private Vector3 defaultUserNamePos;

		private Vector3 defaultMsgTextPos;

		private Vector2 defaultMsgAnchorMax;

		private Vector2 defaultMsgAnchorMin;

		private Vector3 defaultMsgTimePos;

		public int scrollIndex
		{
			get;
			private set;
		}

		public OutfitAlbumCommentScrollData commentData
		{
			get;
			private set;
		}

		public void Init(Action<OutfitAlbumCommentScrollItemController> onLongPressed, bool isFromOwnAlbum, Action nextAlbumDisplayedCallback, Action nextAlbumCloseCallback)
		{
			this.onLongPressed = onLongPressed;
			this.isFromOwnAlbum = isFromOwnAlbum;
			this.nextAlbumDisplayedCallback = nextAlbumDisplayedCallback;
			this.nextAlbumCloseCallback = nextAlbumCloseCallback;
			defaultUserNamePos = userName.rectTransform.anchoredPosition;
			RectTransform rectTransform = messageText.rectTransform;
			defaultMsgTextPos = rectTransform.anchoredPosition;
			defaultMsgAnchorMax = rectTransform.anchorMax;
			defaultMsgAnchorMin = rectTransform.anchorMin;
			defaultMsgTimePos = messageTime.rectTransform.anchoredPosition;
			// The subscription is tied to the background object's lifetime through AddTo.
			this.contentsTransparentBG.gameObject.AddComponent<ObservablePointerDownTrigger>().OnPointerDownAsObservable().Subscribe(delegate
			{
				contentsTapStartTime = Time.time;
				contentsTapStartPos = TouchUtil.GetTouchPosition();
				isPressing = true;
			}).AddTo(this.contentsTransparentBG.gameObject);
		}

		public void SetInfo(int index, OutfitAlbumCommentScrollData data, TextureCache textureCache)
		{
			this.scrollIndex = index;
			// Album owners may delete any comment; other viewers only their own.
			isCanDelete = (isFromOwnAlbum || data.IsOwn);
			// Clears the previous avatar so a reused cell shows none until the new one arrives.
			this.userThumbnailImage.texture = null;
			this.userThumbnailImage.enabled = false;
			// Opening a profile is allowed only for other users' comments; the popup's show and
			// close events go to the callbacks given to Init.
			this.userThumbnailBtn.SetAction(delegate
			{
				OtherPlayerProfilePopup otherPlayerProfilePopup = SingletonMonoBehaviour<PopupManager>.Instance.CreateOnUIOverlay<OtherPlayerProfilePopup>(otherPlayerProfilePrefab);
				otherPlayerProfilePopup.onShowStamp += nextAlbumDisplayedCallback;
				otherPlayerProfilePopup.onShowCoordinatePopup += nextAlbumDisplayedCallback;
				otherPlayerProfilePopup.onCloseStamp = nextAlbumCloseCallback;
				otherPlayerProfilePopup.onCloseCoordinatePopup = nextAlbumCloseCallback;
				otherPlayerProfilePopup.SetInfo(data.commentInfo.senderId, null);
			}, () => !data.IsOwn);
			commentData = data;
			this.userName.text = data.commentInfo.senderName;
			if (data.IsOwn)
			{
				this.userName.color = new Color32(250, 188, 54, byte.MaxValue);
			}
			else
			{
				this.userName.color = new Color32(102, 67, 30, byte.MaxValue);
			}
			this.friendIconObj.SetActive(data.commentInfo.isFriend);
			Action<Texture2D> setTextureCallback = delegate(Texture2D texture)
			{
				// The commentData check drops a texture that arrives after the cell was rebound to
				// another comment.
				if (texture != null && commentData == data)
				{
					this.userThumbnailImage.texture = texture;
					this.userThumbnailImage.enabled = true;
				}
			};
			string url = data.commentInfo.avatarImage.url;
			// A cached key with a null texture is treated as a pending load: the cell polls until
			// it is filled instead of requesting again.
			if (textureCache.Contains(url))
			{
				if (textureCache.Get(url) == null)
				{
					StartCoroutine(lateLoadCache(textureCache, url, setTextureCallback));
				}
				else
				{
					setTextureCallback(textureCache.Get(url));
				}
			}
			else
			{
				// A temporary GameObject is passed with the cache request and destroyed once the
				// texture callback has run.
				GameObject session = new GameObject("Session");
				textureCache.Get(session, url, delegate(Texture2D texture)
				{
					setTextureCallback(texture);
					UnityEngine.Object.Destroy(session);
				});
			}
			messageText.text = data.commentInfo.message;
			messageTime.text = data.commentInfo.sentAt.ToString("yyyy/MM/dd HH:mm");
			// Width is the text's preferred width capped at its rect width, plus 100: preferred
			// 300 in a 600 rect gives 400; height is the preferred height plus 35.
			float x = Mathf.Min(messageText.preferredWidth, messageText.rectTransform.sizeDelta.x) + MessageMargin.x;
			float y = messageText.preferredHeight + MessageMargin.y;
			messageBGTrans.sizeDelta = new Vector2(x, y);
			RectTransform selfTrans = GetComponent<RectTransform>();
			RectTransform userNameTrans = this.userName.rectTransform;
			RectTransform msgTextTrans = messageText.rectTransform;
			RectTransform msgTimeTrans = messageTime.rectTransform;
			// The whole cell is flipped horizontally and each text flipped back, so the bubble
			// faces the other side while text still reads normally; the fixed x values place name,
			// message and time for that side.
			if (isFromOwnAlbum && data.IsOwn)
			{
				selfTrans.localScale = new Vector3(-1f, 1f, 1f);
				this.userName.alignment = TextAnchor.MiddleRight;
				userNameTrans.localScale = new Vector3(-1f, 1f, 1f);
				userNameTrans.anchoredPosition = new Vector2(513.5f, userNameTrans.anchoredPosition.y);
				msgTextTrans.localScale = new Vector3(-1f, 1f, 1f);
				msgTextTrans.anchorMax = new Vector2(1f, 1f);
				msgTextTrans.anchorMin = new Vector2(1f, 1f);
				msgTextTrans.anchoredPosition = new Vector2(-50f, msgTextTrans.anchoredPosition.y);
				msgTimeTrans.localScale = new Vector3(-1f, 1f, 1f);
				msgTimeTrans.anchoredPosition = new Vector2(923f, msgTimeTrans.anchoredPosition.y);
			}
			else
			{
				// Every value the mirrored branch changes is restored, since the cell may have
				// been mirrored for its previous comment.
				selfTrans.localScale = Vector3.one;
				this.userName.alignment = TextAnchor.MiddleLeft;
				userNameTrans.localScale = Vector3.one;
				userNameTrans.anchoredPosition = defaultUserNamePos;
				msgTextTrans.localScale = Vector3.one;
				msgTextTrans.anchorMax = defaultMsgAnchorMax;
				msgTextTrans.anchorMin = defaultMsgAnchorMin;
				msgTextTrans.anchoredPosition = defaultMsgTextPos;
				msgTimeTrans.localScale = Vector3.one;
				msgTimeTrans.anchoredPosition = defaultMsgTimePos;
			}
		}

		private IEnumerator lateLoadCache(TextureCache textureCache, string url, Action<Texture2D> onLoadCallback)
		{
			// Polls each frame for as long as the cache entry stays null.
			while (textureCache.Get(url) == null)
			{
				yield return null;
			}
			onLoadCallback(textureCache.Get(url));
		}

		private void Update()
		{
			// Long-press tracking runs only for deletable cells.
			if (isCanDelete)
			{
				Vector3 touchPosition = TouchUtil.GetTouchPosition();
				float distanceX = Mathf.Abs(contentsTapStartPos.x - touchPosition.x);
				float distanceY = Mathf.Abs(contentsTapStartPos.y - touchPosition.y);
				float pressTime = Time.time - contentsTapStartTime;
				// A touch end resets the press, so releasing before the time limit never fires.
				if (TouchUtil.GetTouch() == TouchInfo.Ended)
				{
					contentsTapStartTime = 0f;
					contentsTapStartPos = Vector3.zero;
					isPressing = false;
				}
				if (isPressing)
				{
					// Moving 30 units or more on either axis cancels the press; otherwise holding
					// 0.7 s fires onLongPressed once, as isPressing is then cleared.
					if (distanceX >= checkMoveOnLongPress || distanceY >= checkMoveOnLongPress)
					{
						isPressing = false;
					}
					else if (pressTime >= checkTimeOnLongPress)
					{
						onLongPressed(this);
						isPressing = false;
					}
				}
			}
		}
	}
}

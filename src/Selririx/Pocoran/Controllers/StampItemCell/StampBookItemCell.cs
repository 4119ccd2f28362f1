/*
 * Stamp book cell that draws one row: a month heading, a message bubble or a stamp, with sender
 * name, avatar and time. Cells are reused across rows, so UpdateParam first clears the previous
 * row's handlers, images and profile action. None and Dummy rows are hidden by scaling to zero.
 * Texture and sprite loads finish asynchronously and refresh the scroll on their first load.
 */
using System;

using UnityEngine;
using UnityEngine.UI;

using Selririx.Pocoran.Models;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Util;
using Selririx.Framework;

namespace Selririx.Pocoran.Controllers.StampItemCell
{
	public class StampBookItemCell : StampCellBase
	{
		private StampView view;

		/// <summary>
		/// ページ全体 スタンプ一覧への遷移
		/// </summary>
		[SerializeField]
		private StampBookScrollEvent content;
		/// <summary>
		/// 月表示
		/// </summary>
		[SerializeField]
		private GameObject date;
		/// <summary>
		/// 月
		/// </summary>
		[SerializeField]
		private Text dateText;
		/// <summary>
		/// 通常表示
		/// </summary>
		[SerializeField]
		private GameObject book;
		/// <summary>
		/// サムネイル表示
		/// </summary>
		[SerializeField]
		private GameObject thumbnail;
		/// <summary>
		/// サムネイル画像
		/// </summary>
		[SerializeField]
		private RawImage thumbnailImage;
		/// <summary>
		/// 友達バッジ
		/// </summary>
		[SerializeField]
		private GameObject thumbnailFriend;
		/// <summary>
		/// 名前
		/// </summary>
		[SerializeField]
		private Text name;
		/// <summary>
		/// 吹き出し
		/// </summary>
		[SerializeField]
		private RectTransform message;
		/// <summary>
		/// メッセージ
		/// </summary>
		[SerializeField]
		private Text messageText;
		/// <summary>
		/// メッセージマスクのサイズ
		/// </summary>
		[SerializeField]
		private RectTransform messageRect;
		/// <summary>
		/// メッセージの日付と時間
		/// </summary>
		[SerializeField]
		private Text messageTime;
		/// <summary>
		/// メッセージの削除ボタン
		/// </summary>
		[SerializeField]
		private RectTransform messageDelete;
		/// <summary>
		/// スタンプ画像
		/// </summary>
		[SerializeField]
		private Image stamp;
		/// <summary>
		/// スタンプの日付と時間
		/// </summary>
		[SerializeField]
		private Text stampTime;
		/// <summary>
		/// スタンプの削除ボタン
		/// </summary>
		[SerializeField]
		private RectTransform stampDelete;
		/// <summary>
		/// プロフィール
		/// </summary>
		[SerializeField]
		private UICommonButton profile;

		public override void Init (StampView view)
		{
			this.view = view;

			// A tap on the page switches modes only from Compress and only while nothing is
			// loading.
			content.OnClick = () => {
				if (!view.Loading.IsRunning) {
					if (view.Mode == StampView.StampBookMode.Compress) {
						view.SetMode();
					}
				}
			};
		}

		public override void UpdateParam (int idx)
		{
            StampBookScrollData data = view.BookScroll.ScrollData[idx];

			// These resets stop handlers and images from a previously shown row carrying over to
			// this one.
			content.OnLongPress = null;
			content.OnUp = null;

			thumbnailImage.texture = null;
			thumbnailImage.enabled = false;

			stamp.sprite = null;
			stamp.enabled = false;

			profile.SetAction(null, null);

			var active = !(StampConst.IsNone(data.Type) || StampConst.IsDummy(data.Type));
			// The row is hidden by zero scale rather than deactivation, so the object stays
			// active.
			content.transform.localScale = active ? Vector3.one : Vector3.zero;
			if (!active) {
				return;
			}

			date.SetActive(StampConst.IsDate(data.Type));
			book.SetActive(!StampConst.IsDate(data.Type));

			if (StampConst.IsDate(data.Type)) {
				dateText.text = data.Date;
			} else {
				message.gameObject.SetActive(StampConst.IsMessage(data.Type));
				stamp.gameObject.SetActive(StampConst.IsStamp(data.Type));

				// Long-press deletion is offered only on a room view or for the player's own
				// entries. It disables scrolling and shows the delete control next to the message
				// or stamp delete anchor, depending on the row type.
				if (StampConst.IsRoom(view.Type) || data.IsOwn) {
					content.OnLongPress = () => {
						if (!view.Loading.IsRunning) {
							view.BookScroll.Scroll.enabled = false;
							view.Window.ShowDelete (
                                    data.Result.stampBookId,
                                    StampConst.IsMessage (data.Type) ? messageDelete : stampDelete
                                );
						}
					};
					content.OnUp = () => {
						// On release, scrolling is restored to whatever the book scroll currently
						// allows.
						view.BookScroll.Scroll.enabled = view.BookScroll.CanScroll;
					};
				}

				// The profile button opens the sender's profile only for other players' entries.
				// For the player's own entries it keeps the null action set above.
				if (!data.IsOwn) {
					profile.SetAction((UICommonButton b) => {
						view.Profile.Open (data.Result.senderId);
					}, null);
				}
				name.text = data.Result.senderName;
				name.color = !data.IsOwn ? Color.white : StampConst.BookOwnColor;
				thumbnailFriend.SetActive (data.Result.isFriend);

				// A null texture leaves the thumbnail disabled. isFirst triggers a scroll refresh
				// so the layout accounts for the newly loaded image.
				StampResource.LoadTexture(data.Result.avatarImage.url, this.transform, (Texture2D texture, bool isFirst) => {
					if (texture != null) {
						thumbnailImage.texture = texture;
						thumbnailImage.enabled = true;
					}
					if (isFirst) {
						view.BookScroll.Refresh();
					}
				});

				if (StampConst.IsMessage(data.Type)) {
					messageText.text = data.Result.message;
					messageTime.text = data.Result.stampedAt.ToShortTimeString();

					// メッセージ本文の高さで吹き出しの大きさを変更する 本文の高さ + マージン
					var margin = StampConst.BookMessageMargin;
					// 横幅は最大でサイズで抑えて高さを可変にしたいので、一度計測して大きい方を変更する
					var width = Mathf.Min (messageText.preferredWidth, messageRect.sizeDelta.x) + margin.x;
					// The width is capped by the mask width. For example, a preferred width of
					// 300, a mask 240 wide and margin.x of 20 give a width of 260, and the height
					// grows with the wrapped text.
					var height = messageText.preferredHeight + margin.y;
					message.sizeDelta = new Vector2(width, height);
				} else {
					stampTime.text = data.Result.stampedAt.ToShortTimeString();

					// This follows the same pattern as the avatar load: assign only when the
					// sprite is not null, and refresh the scroll on the first load.
					StampResource.LoadSprite(data.Stamp.assetBundleId, (Sprite sprite, bool isFirst) => {
						if (sprite != null) {
							stamp.sprite = sprite;
							stamp.enabled = true;
						}
						if (isFirst) {
							view.BookScroll.Refresh();
						}
					});
				}
			}

		}
	}
}

/*
 * Profile popup for another player. Either SetInfo opens the popup at once through Prepare, which
 * wires the close action to the first button and the cover and gates the action buttons on IsIdel.
 * The id-only SetInfo then loads the profile and closes on failure. Visit and Block close the
 * popup, with Visit loading the other room afterwards. Friend requests and likes keep the popup
 * open and report through other popups or callbacks.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Selririx.Pocoran.Dao;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;

namespace Selririx.Pocoran.Controllers.Common
{
	/// <summary>
	/// 他のプレイヤーのプロフィール. 部屋への訪問、友だち申請、ブロックができる
	/// </summary>
	public class OtherPlayerProfilePopup : BasePopup
	{
		/// <summary>訪問したことを知らせる種類</summary>
		public const string VisitEvent = "visit";
		/// <summary>友だち申請したことを知らせる種類</summary>
		public const string FriendRequestEvent = "friend_request";

		public Text txtName;
		public Text txtLevel;
		public Text txtMessage;
		public RawImage imgAvatar;
		public UICommonButton btnVisit;
		public UICommonButton btnFriendRequest;
		public UICommonButton btnBlock;
		public UICommonButton btnLike;

		/// <summary>ブロックした時(相手のID)</summary>
		public Action<long> onBlock;
		/// <summary>相手にいいねした時</summary>
		public Action onLikeTo;
		/// <summary>訪問・友だち申請が成功した時(種類)</summary>
		public Action<string> onRequestSuccess;
		public Action onShowStamp;
		public Action onCloseStamp;
		public Action onShowCoordinatePopup;
		public Action onCloseCoordinatePopup;

		/// <summary>
		/// Set before loading, so Visit, SendFriendRequest and Block work before the profile
		/// arrives.
		/// </summary>
		private long userId;
		private OtherUserInformation info;
		/// <summary>
		/// Kept so the load-error path can close with it.
		/// </summary>
		private Action onClosedAction;

		/// <summary>ユーザーIDから情報を読み込んで開く</summary>
		public void SetInfo(long userId, Action onClosedAction)
		{
			this.userId = userId;
			Prepare(onClosedAction);
			// The popup is already open while the profile loads; Show fills it in on success.
			new OtherUserInformationDao().GetProfile(userId, Show, error =>
			{
				Debug.LogWarning(error);
				// A failed load closes like a normal close, so the caller's onClosedAction still
				// runs.
				onClickedAction = this.onClosedAction;
				Close();
			}, null);
		}

		/// <summary>読み込み済みの情報で開く</summary>
		public void SetInfo(OtherUserInformation info, Action onClosedAction)
		{
			userId = info.userProfile.userAccountId;
			Prepare(onClosedAction);
			Show(info);
		}

		private void Prepare(Action onClosedAction)
		{
			this.onClosedAction = onClosedAction;
			// The first button and the cover both close with onClosedAction.
			SetAction(onClosedAction);
			SetCoverClickedAction(onClosedAction);
			if (btnVisit != null)
			{
				// Each action button works only while the popup is idle.
				btnVisit.SetAction(btn => Visit(), () => IsIdel);
			}
			if (btnFriendRequest != null)
			{
				btnFriendRequest.SetAction(btn => SendFriendRequest(), () => IsIdel);
			}
			if (btnBlock != null)
			{
				btnBlock.SetAction(btn => Block(), () => IsIdel);
			}
			if (btnLike != null)
			{
				btnLike.SetAction(btn => LikeTo(), () => IsIdel);
			}
			Open();
		}

		private void Show(OtherUserInformation info)
		{
			this.info = info;
			// info is stored even when null, which makes LikeTo do nothing.
			if (info == null || info.userProfile == null) return;
			if (txtName != null) txtName.text = info.userProfile.name;
			if (txtLevel != null) txtLevel.text = "Lv." + info.userProfile.level;
			if (txtMessage != null) txtMessage.text = info.userProfile.hostingMessage;
			// The like button shows only for a player not yet liked.
			if (btnLike != null) btnLike.gameObject.SetActive(info.IsNonLiked);
			if (imgAvatar != null && info.userAvatarImage != null)
			{
				// 相手のコーデ(アバターのテクスチャ)
				info.userAvatarImage.Load(bytes =>
				{
					// LoadImage replaces the 0x0 placeholder with the image's own size.
					var texture = new Texture2D(0, 0, TextureFormat.ARGB32, false);
					texture.LoadImage(bytes);
					imgAvatar.texture = texture;
					imgAvatar.enabled = true;
				}, error => Debug.LogWarning(error));
			}
		}

		/// <summary>相手の部屋へ行く</summary>
		private void Visit()
		{
			if (onRequestSuccess != null)
			{
				// Reported before the popup closes.
				onRequestSuccess(VisitEvent);
			}
			// The scene load is set as the picked action, so it runs only after Close has released
			// the cover and buttons.
			onClickedAction = () =>
			{
				var args = new Dictionary<string, object>();
				args["roomHostUserId"] = userId;
				args["roomTerritoryId"] = 0L; // 指定なし: 相手のホームの部屋
				SceneManager.Instance.Load(SceneManager.SceneName.OtherRoom, args);
			};
			Close();
		}

		private void SendFriendRequest()
		{
			// Unlike Visit and Block, this leaves the profile open and shows the result in a
			// separate popup.
			new PostFriendRequestDao().SendRequest(userId, response =>
			{
				if (onRequestSuccess != null)
				{
					onRequestSuccess(FriendRequestEvent);
				}
				PopupManager.Instance.ShowInfoPopup("友だち申請を送りました", null);
			}, error => PopupManager.Instance.ShowErrorPopup("友だち申請を送れませんでした", null));
		}

		/// <summary>相手のコーデにいいねする</summary>
		private void LikeTo()
		{
			if (info == null) return;
			// On success the like is marked and counted, and the button is hidden so it cannot be
			// pressed again; then onLikeTo runs.
			new LikeOtherUserDao().SendLikedInfo(info.outfitAlbumId, error => Debug.LogWarning(error), () =>
			{
				info.SetStatusLiked();
				info.CountUpLikeCount();
				btnLike.gameObject.SetActive(false);
				if (onLikeTo != null)
				{
					onLikeTo();
				}
			});
		}

		private void Block()
		{
			if (onBlock != null)
			{
				// The caller gets the user ID before the popup closes.
				onBlock(userId);
			}
			Close();
		}
	}
}

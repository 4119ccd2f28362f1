/*
 * Runs the friend screen as a state machine: header buttons and page controllers turn taps into
 * event names sent to fsm, storing the tapped item in a shared field first. The On-prefixed
 * methods below act as the states, reading that field to switch tab pages through SwitchContents
 * or to show confirmation popups, and every path ends in fsm.Idle(). OnReady picks the startup
 * route: the invitation flag in the current scene's info sends TAP_BANNER; otherwise notification
 * statuses are loaded and the first OnIdle opens the tab that has news. OnIdle clears the tapped
 * fields so each state only acts on a fresh tap.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Selririx.Framework;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Util;
using Selririx.Pocoran.Dao;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Utils;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Controllers;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Controllers.Friend;
using Selririx.Pocoran.Controller;

namespace Selririx.Pocoran.Brains
{
	public class FriendListBrain : BaseBrain<FriendListBrain>
	{
		/// <summary>
		/// Keys in the current scene's info dictionary; OnReady only checks that InvitationPage is
		/// present, while InvitationIssuer carries the issuer string handed to the invitation page.
		/// </summary>
		public const string InvitationPage = "invitation";
		public const string InvitationIssuer = "startupInvitationIssuer";
		public Selririx.Pocoran.Controllers.Common.CommonHeader header;
		public FriendListPageController friendListPageController;
		public ActivityHistoryPageController historyPageController;
		public UserSearchPageController userSearchPageController;
		public InvitationPageController invitationPageController;
		public FriendRequestListPageController requestListPageController;
		public FriendApprovalListPageController approvalListPageController;
		public OtherPlayerProfilePopup playerProfilePopupPrefab;
		public ImageConfirmPopupController confirmPopupPrefab;
		public ThumbnailConfirmPopupController thumbnailConfirmPopupPrefab;
		public ConfirmVisitFromDonationPopupController confirmVisitFromDonationPopupPrefab;
		public Sprite visitButtonSprite;
		public Sprite warpButtonSprite;
		/// <summary>
		/// The tab page now open; SwitchContents closes it before opening another, and the success
		/// popups call ReOpen on it so the list reloads after a change.
		/// </summary>
		public TabSwitchContentsController selectedContentsController;

		/// <summary>
		/// One DAO serves sending, cancelling, refusing and approving friend requests.
		/// </summary>
		PostFriendRequestDao friendRequestDao = new PostFriendRequestDao ();
		/// <summary>
		/// True until the first OnIdle, which uses it to choose the opening tab exactly once.
		/// </summary>
		bool isInitDisplay = true;

		/// <summary>
		/// The tapped fields are written by page callbacks just before their event is sent, read by
		/// the matching state, and reset to null in OnIdle.
		/// </summary>
		UserProfile tapedUserProfile;
		UserAvatarTexture tapedUserThumbnail;
		OtherUserInformation tapedOtherUserInformation;
		PhotonRoom tapedFieldInfo;
		HistoryThumbnailController tapedHistory;
		/// <summary>
		/// Consumed once by OnShowFriendInvitationPage, which nulls it after copying.
		/// </summary>
		string startupInvitationIssuer;

		/// <summary>
		/// The header callbacks test this so that taps made while a popup or page switch is in
		/// progress yield no event.
		/// </summary>
		public bool IsIdle {
			get { return fsm.ActiveStateName == "Idle"; }
		}

		/// <summary>
		/// Camera movement is halted while this screen is shown; nothing in this class turns it
		/// back on.
		/// </summary>
		void Start ()
		{
			// 表示中は移動の処理を停止
			SingletonMonoBehaviour<CameraMoveManager>.Instance.stopCameraMove = true;
		}

		protected override IEnumerator EndOfInitialize ()
		{
			// Each header callback returns an event name, or null when not idle so the tap is
			// dropped; the mapping goes by slot rather than by name, e.g. OnTapBack yields
			// TAP_BANNER and OnTapCreate yields TAP_HISTORY.
			header.OnTapBanner = (a) => (IsIdle ? "TAP_FRIEND" : null);
			header.OnTapCreate = (a) => (IsIdle ? "TAP_HISTORY" : null);
			header.OnTapMenu = (a) => (IsIdle ? "TAP_SEARCH" : null);
			header.OnTapBack = (a) => (IsIdle ? "TAP_BANNER" : null);
			header.OnTapSetting = (a) => (IsIdle ? "TAP_REQUEST" : null);
			header.OnTapNotification = (a) => (IsIdle ? "TAP_APPROVAL" : null);
			// Back is allowed only in Idle, so a back request during a popup flow is refused.
			header.OnRequestBack = (a) => (IsIdle);
			// Menu selections are forwarded as event names as they stand, with no idle check.
			header.OnMenuSelected = (a) => fsm.SendEvent(a);

			// Every callback stores its argument before sending the event, so the state entered by
			// that event finds the data already set.
			friendListPageController.onRequestOpenProfile = (a) => {
				tapedOtherUserInformation = a;
				fsm.SendEvent("TAP_AVATAR_ANOTHER");
			};

			friendListPageController.onRequestToVisit = (a) => {
				tapedUserProfile = a;
				fsm.SendEvent("TAP_AVATAR");
			};

			friendListPageController.onRequestToVisitByDonation = (c) => {
				tapedHistory = c;
				fsm.SendEvent("TAP_VISIT_FROM_DONATION");
			};

			historyPageController.onRequestToVisit = (a) => {
				tapedUserProfile = a;
				fsm.SendEvent("TAP_VISIT");
			};

			historyPageController.onRequestToWarp = (a) => {
				tapedFieldInfo = a;
				fsm.SendEvent("TAP_WARP");
			};

			// Request-list and search callbacks also keep the thumbnail, because the confirm
			// popups read tapedUserThumbnail.url along with the profile.
			requestListPageController.onRequestToFriendApproval = (a) => {
				tapedUserProfile = a.profile;
				tapedUserThumbnail = a.thumb;
				fsm.SendEvent("TAP_REQUEST_APPROVAL");
			};

			requestListPageController.onRequestToFriendReject = (a) => {
				tapedUserProfile = a.profile;
				tapedUserThumbnail = a.thumb;
				fsm.SendEvent("TAP_REQUEST_REJECT");
			};

			userSearchPageController.onRequestToFriendRequest = (a) => {
				tapedUserProfile = a.userProfile;
				tapedUserThumbnail = a.thumb;
				fsm.SendEvent("TAP_FRIEND_REQUEST");
			};

			approvalListPageController.onRequestToCancel = (a) => {
				tapedUserProfile = a.profile;
				tapedUserThumbnail = a.thumb;
				fsm.SendEvent("TAP_REQUEST_CANCEL");
			};

			// Waits one frame before initialization finishes.
			yield return null;
		}

		protected override IEnumerator OnReady ()
		{
			// The base class readiness runs first, before any events are sent from here.
			yield return base.OnReady ();

			// InitialBranchに配置されて直接起動した場合の処理
			if (ApplicationMonoBehaviour<SceneManager>.Instance.currentScene == null) {
				var scene = new SceneManager.Scene ();
				scene.sceneName = SceneManager.SceneName.Friend;
				scene.info = new Dictionary<string, object> ();
				ApplicationMonoBehaviour<SceneManager>.Instance.currentScene = scene;
			}

			// The invitation route sends TAP_BANNER at once and skips loading notification
			// statuses.
			if (ApplicationMonoBehaviour<SceneManager>.Instance.currentScene.info.ContainsKey (InvitationPage)) {
				object temp = null;
				if (ApplicationMonoBehaviour<SceneManager>.Instance.currentScene.info.TryGetValue (InvitationIssuer, out temp)) {
					startupInvitationIssuer = (string)temp;
				}

				fsm.SendEvent ("TAP_BANNER");
			} else {
				var browsStatusManager = ApplicationMonoBehaviour<BrowsStatusManager>.Instance;
				// Loads notifications only if not yet loaded; WaitUntil polls every frame until
				// the load callback sets isLoaded.
				if (!browsStatusManager.IsLoadNewNotification ()) {
					bool isLoaded = false;
					ApplicationMonoBehaviour<BrowsStatusManager>.Instance.LoadNewNotification (() => {
						isLoaded = true;
					});

					// 読込が終わるまで待つ。
					yield return new WaitUntil (() => {
						return isLoaded;
					});
				}

				// These three flags decide the opening tab in the first OnIdle.
				approvalListPageController.Notification = browsStatusManager.FriendReceivedStatus;
				historyPageController.Notification = browsStatusManager.FriendActivitiesStatus;
				friendListPageController.Notification = browsStatusManager.FriendStatus;
			}
		}

		/// <summary>
		/// Closes the current page, makes the new one current and opens it; once opening completes,
		/// the machine returns to Idle and then the optional callback runs. Example: from the
		/// friend page to history, the friend page closes, history opens, then fsm.Idle() and
		/// Check(FriendActivities) run in that order.
		/// </summary>
		void SwitchContents (TabSwitchContentsController switchingContentsController, Action opened = null)
		{
			if (selectedContentsController != null)
				selectedContentsController.Close ();

			selectedContentsController = switchingContentsController;
			selectedContentsController.Open ((_) => {
				fsm.Idle ();

				if (opened != null)
					opened ();
			});
		}

		/// <summary>
		/// If a FriendListBrain is already in the scene, the issuer is set and the invitation page
		/// is shown directly, without a state event; otherwise the Friend scene is loaded with both
		/// info keys so that its OnReady takes the invitation route. The value 1 only marks the key
		/// as present.
		/// </summary>
		public static void ShowInvitationPage (string issuer)
		{
			var scene = FindObjectOfType<FriendListBrain>();
			if(scene != null){
				scene.startupInvitationIssuer = issuer;
				scene.OnShowFriendInvitationPage();
			}else{
				Dictionary<string, object> info = new Dictionary<string, object> ();
				info [InvitationPage] = 1;
				info [InvitationIssuer] = issuer;

				ApplicationMonoBehaviour<SceneManager>.Instance.Load (SceneManager.SceneName.Friend, info, SceneManager.SceneAnimation.None);
			}

		}

		// 状態定義


		void OnIdle ()
		{
			// Priority on first entry is approval, then history, then friends. Example: approval
			// Notification false and history true sends TAP_HISTORY.
			if (isInitDisplay) {
				isInitDisplay = false;
				if (approvalListPageController.Notification) {
					fsm.SendEvent ("TAP_APPROVAL");
				} else if (historyPageController.Notification) {
					fsm.SendEvent ("TAP_HISTORY");
				} else {
					fsm.SendEvent ("TAP_FRIEND");
				}
			}
			// Clearing here makes any later state that arrives without a fresh tap hit its null
			// guard and go straight back to Idle.
			tapedUserProfile = null;
			tapedUserThumbnail = null;
			tapedOtherUserInformation = null;
			tapedFieldInfo = null;
			tapedHistory = null;

		}

		// フレンド一覧
		void OnShowFriendPage ()
		{
			// The browse status is checked only after the page has opened, marking those
			// notifications as seen.
			SwitchContents (friendListPageController, () => {
				ApplicationMonoBehaviour<BrowsStatusManager>.Instance.Check (BrowsStatusManager.Key.Friend);
			});
		}

		void OnShowApprovalPage ()
		{
			SwitchContents (approvalListPageController, () => {
				ApplicationMonoBehaviour<BrowsStatusManager>.Instance.Check (BrowsStatusManager.Key.FriendReceived);
			});
		}

		// フレンド申請リスト
		void OnShowRequestPage ()
		{
			SwitchContents (requestListPageController, null);
		}

		// よみんな検索
		void OnShowSearchPage ()
		{
			SwitchContents (userSearchPageController, null);
		}

		// 招待のお知らせ
		void OnShowFriendInvitationPage ()
		{
			// The issuer is copied to a local and the field nulled, so the open callback gets this
			// value while a later reopen starts without one.
			string issuer = startupInvitationIssuer;
			startupInvitationIssuer = null;
			SwitchContents (invitationPageController, () => invitationPageController.ShowInvitationPostView(issuer));
		}

		// 最近の交流
		void OnHistory ()
		{
			SwitchContents (historyPageController, () => {
				ApplicationMonoBehaviour<BrowsStatusManager>.Instance.Check (BrowsStatusManager.Key.FriendActivities);
			});
		}

		void OnFriendRequest ()
		{
			// With no tapped profile, the machine returns to Idle right away instead of showing a
			// popup.
			if (tapedUserProfile == null) {
				fsm.Idle ();
				return;
			}
			// Confirming sends the request. On success a second popup appears whose close and OK
			// both ReOpen the current page and then go Idle; a failed result shows the server
			// message; an exception shows a fixed message. Declining returns to Idle.
			var confirmPopup = SingletonMonoBehaviour<PopupManager>.Instance.Create<ThumbnailConfirmPopupController> (thumbnailConfirmPopupPrefab, null);
			//ユーザー画像情報のセット
			confirmPopup.SetInfo (tapedUserThumbnail.url, false, tapedUserProfile.GetName (), "この方に\n友だち申請しますか？", () => {
				friendRequestDao.SendRequest (tapedUserProfile.userAccountId,
					(__) => {
						if (__.Success) {
							// The same variable is reused for the completion popup, which the
							// callbacks reach through the closure.
							confirmPopup = SingletonMonoBehaviour<PopupManager>.Instance.Create<ThumbnailConfirmPopupController> (thumbnailConfirmPopupPrefab, null);
							confirmPopup.SetInfo (tapedUserThumbnail.url, false, "申請完了", "この方に\n友だち申請を送りました。", () => selectedContentsController.ReOpen ((_) => fsm.Idle ()), () => selectedContentsController.ReOpen ((_) => fsm.Idle ()));
						} else {
							SingletonMonoBehaviour<PopupManager>.Instance.CreateBasicCoverPopup (__.message, () => fsm.Idle(), new BasicPopup.ButtonInfo (BasicPopup.ButtonType.OK, () => fsm.Idle()));
						}
					}, (ex) => {
						SingletonMonoBehaviour<PopupManager>.Instance.CreateBasicCoverPopup ("失敗しました。", () => fsm.Idle(), new BasicPopup.ButtonInfo (BasicPopup.ButtonType.OK, () => fsm.Idle()));
					});
			}, () => {
				fsm.Idle ();
			}, null);
		}


		/// <summary>
		/// Same flow as sending a request, but with CancelRequest; a failed result returns early
		/// after its message popup, and the extra note appears on the confirm popup.
		/// </summary>
		void OnFriendRequestCancel ()
		{
			if (tapedUserProfile == null) {
				fsm.Idle ();
				return;
			}
			var confirmPopup = SingletonMonoBehaviour<PopupManager>.Instance.Create<ThumbnailConfirmPopupController> (thumbnailConfirmPopupPrefab, null);
			//ユーザー画像情報のセット
			confirmPopup.SetInfo (tapedUserThumbnail.url, false, tapedUserProfile.GetName (), "この方への\n友だち申請を取り消しますか？", () => {
				friendRequestDao.CancelRequest (tapedUserProfile.userAccountId, (__) => {
					if (!__.Success) {
						SingletonMonoBehaviour<PopupManager>.Instance.CreateBasicCoverPopup (__.message, () => fsm.Idle(), new BasicPopup.ButtonInfo (BasicPopup.ButtonType.OK, () => fsm.Idle()));
						return;
					}
					confirmPopup = SingletonMonoBehaviour<PopupManager>.Instance.Create<ThumbnailConfirmPopupController> (thumbnailConfirmPopupPrefab, null);
					confirmPopup.SetInfo (tapedUserThumbnail.url, false, "取り消し完了。", "この方への友だち申請を\n取り消しました。", () => selectedContentsController.ReOpen ((_) => fsm.Idle ()), () => selectedContentsController.ReOpen ((_) => fsm.Idle ()));
				}, (ex) => {
					SingletonMonoBehaviour<PopupManager>.Instance.CreateBasicCoverPopup ("失敗しました。", () => fsm.Idle(), new BasicPopup.ButtonInfo (BasicPopup.ButtonType.OK, () => fsm.Idle()));
				});
			}, () => {
				fsm.Idle ();
			}, "(相手には通知されません)");


		}

		/// <summary>
		/// Same flow with Refuse, for a request received from the tapped user.
		/// </summary>
		void OnRejectFriendRequest ()
		{
			if (tapedUserProfile == null) {
				fsm.Idle ();
				return;
			}
			var confirmPopup = SingletonMonoBehaviour<PopupManager>.Instance.Create<ThumbnailConfirmPopupController> (thumbnailConfirmPopupPrefab, null);
			//ユーザー画像情報のセット
			confirmPopup.SetInfo (tapedUserThumbnail.url, false, tapedUserProfile.GetName (), "この方からの\n友だち申請を拒否しますか？", () => {
				friendRequestDao.Refuse (tapedUserProfile.userAccountId, (__) => {
					if (!__.Success) {
						SingletonMonoBehaviour<PopupManager>.Instance.CreateBasicCoverPopup (__.message, () => fsm.Idle(), new BasicPopup.ButtonInfo (BasicPopup.ButtonType.OK, () => fsm.Idle()));
						return;
					}
					confirmPopup = SingletonMonoBehaviour<PopupManager>.Instance.Create<ThumbnailConfirmPopupController> (thumbnailConfirmPopupPrefab, null);
					confirmPopup.SetInfo (tapedUserThumbnail.url, false, "拒否完了。", "この方からの友だち申請を\n拒否しました。", () => selectedContentsController.ReOpen ((_) => fsm.Idle ()), () => selectedContentsController.ReOpen ((_) => fsm.Idle ()));
				}, (ex) => {
					SingletonMonoBehaviour<PopupManager>.Instance.CreateBasicCoverPopup ("失敗しました。", () => fsm.Idle(), new BasicPopup.ButtonInfo (BasicPopup.ButtonType.OK, () => fsm.Idle()));
				});
			}, () => {
				fsm.Idle ();
			}, "(相手には通知されません)");


		}

		/// <summary>
		/// Same flow with Approve; the list page reloads once the completion popup is dismissed.
		/// </summary>
		void OnApprovalFriendRequest ()
		{
			if (tapedUserProfile == null) {
				fsm.Idle ();
				return;
			}
			var confirmPopup = SingletonMonoBehaviour<PopupManager>.Instance.Create<ThumbnailConfirmPopupController> (thumbnailConfirmPopupPrefab, null);
			//ユーザー画像情報のセット
			confirmPopup.SetInfo (tapedUserThumbnail.url, false, tapedUserProfile.GetName (), "この方からの友だち申請を\n承諾しますか？", () => {
				friendRequestDao.Approve (tapedUserProfile.userAccountId,
					(__) => {
						if (__.Success) {
							confirmPopup = SingletonMonoBehaviour<PopupManager>.Instance.Create<ThumbnailConfirmPopupController> (thumbnailConfirmPopupPrefab, null);
							confirmPopup.SetInfo (tapedUserThumbnail.url, false, "承認完了", "この方への友だち申請を\n承認しました。", () => {
								selectedContentsController.ReOpen ((_) => fsm.Idle ());
							}, () => {
								selectedContentsController.ReOpen ((_) => fsm.Idle ());
							});
						} else {
							SingletonMonoBehaviour<PopupManager>.Instance.CreateBasicCoverPopup (__.message, () => fsm.Idle(), new BasicPopup.ButtonInfo (BasicPopup.ButtonType.OK, () => fsm.Idle()));
						}

					}, (ex) => {
						SingletonMonoBehaviour<PopupManager>.Instance.CreateBasicCoverPopup ("失敗しました。", () => fsm.Idle(), new BasicPopup.ButtonInfo (BasicPopup.ButtonType.OK, () => fsm.Idle()));
					});
			}, () => {
				fsm.Idle ();
			}, null);


		}

		/// <summary>
		/// Shows the profile popup by account id; closing it only returns to Idle, without
		/// reloading the page.
		/// </summary>
		void OnShowUserProfile ()
		{
			if (tapedUserProfile == null) {
				fsm.Idle ();
				return;
			}
			OtherPlayerProfilePopup popup = SingletonMonoBehaviour<PopupManager>.Instance.Create<OtherPlayerProfilePopup> (playerProfilePopupPrefab, null);
			popup.SetInfo (tapedUserProfile.userAccountId, 
				() => {
					fsm.Idle ();
				}
			);
		}

		/// <summary>
		/// Unlike OnShowUserProfile, a successful request from inside the popup reloads the current
		/// page before going Idle.
		/// </summary>
		void OnShowUserProfileAnother ()
		{
			if (tapedOtherUserInformation == null) {
				fsm.Idle ();
				return;
			}
			OtherPlayerProfilePopup popup = SingletonMonoBehaviour<PopupManager>.Instance.Create<OtherPlayerProfilePopup> (playerProfilePopupPrefab, null);
			popup.SetInfo (tapedOtherUserInformation, () => {
				fsm.Idle ();
			});
			popup.onRequestSuccess += (requestType) => {
				selectedContentsController.ReOpen ((_) => fsm.Idle ());
			};
		}

		/// <summary>
		/// Confirming loads the other user's room scene with host and territory ids; only declining
		/// returns to Idle, since confirming leaves this scene.
		/// </summary>
		void OnLoadRoomScene ()
		{
			if (tapedUserProfile != null) {
				var confirmPopup = SingletonMonoBehaviour<PopupManager>.Instance.Create<ImageConfirmPopupController> (confirmPopupPrefab, null);
				confirmPopup.SetInfo (tapedUserProfile.GetName (), "こちらの方のお部屋に\n訪問しますか？",
					() => {
						var opt = new Dictionary<string, object> ();
						opt.Add ("roomHostUserId", tapedUserProfile.userAccountId);
						opt.Add ("roomTerritoryId", tapedUserProfile.homeId);

						ApplicationMonoBehaviour<SceneManager>.Instance.Load (SceneManager.SceneName.OtherRoom, opt, SceneManager.SceneAnimation.FadeInOunt);
					},
					() => fsm.Idle (),
					visitButtonSprite
				);
			} else {
				fsm.Idle ();
			}
		}

		/// <summary>
		/// The popup reuses what the tapped history row already shows: the donated item sprite,
		/// whether its friend mark is active, and the avatar texture, plus the room ids of the
		/// row's profile.
		/// </summary>
		void OnLoadRoomSceneFromDonation ()
		{
			if (tapedHistory == null) {
				fsm.Idle ();
				return;
			}
			var confirmPopup = SingletonMonoBehaviour<PopupManager>.Instance.Create<ConfirmVisitFromDonationPopupController> (confirmVisitFromDonationPopupPrefab, null);
			UserProfile profile = tapedHistory.History.profile;
			confirmPopup.SetInfo (profile.name, tapedHistory.donationItem.spriteImage.sprite, tapedHistory.friendMark.IsActive (), tapedHistory.avatarThumbnail.texture, 
				() => {
					var opt = new Dictionary<string, object> ();
					opt.Add ("roomHostUserId", profile.userAccountId);
					opt.Add ("roomTerritoryId", profile.homeId);

					ApplicationMonoBehaviour<SceneManager>.Instance.Load (SceneManager.SceneName.OtherRoom, opt, SceneManager.SceneAnimation.FadeInOunt);
				},
				() => {
					fsm.Idle ();
				}
			);
		}

		/// <summary>
		/// The popup has an empty title; confirming loads the tapped field's level and room through
		/// PhotonUtil.
		/// </summary>
		void OnWarp ()
		{
			if (tapedFieldInfo != null) {
				var confirmPopup = SingletonMonoBehaviour<PopupManager>.Instance.Create<ImageConfirmPopupController> (confirmPopupPrefab, null);
				confirmPopup.SetInfo (string.Empty, "こちらの方がいる広場に\nワープしますか？",
					() => {
						PhotonUtil.LoadLevel (tapedFieldInfo.fieldId, tapedFieldInfo.roomName);
					},
					() => fsm.Idle (),
					warpButtonSprite
				);
			} else {
				fsm.Idle ();
			}
		}

		/// <summary>
		/// Only the invitation page is closed on disable; other open pages are left as they are.
		/// </summary>
		void OnDisable(){
			if (selectedContentsController == invitationPageController)
				selectedContentsController.Close ();
		}
	}
}

/*
 * Hosts the friend-related tab pages (friend list, activity history, user search, invitation, sent
 * requests and received requests) in one popup. It routes their taps to confirmation popups,
 * friend-request server calls, profile display, room visits and warps. Idle gates all input: each
 * action handler sets it false and puts it back to true from whatever callback ends that action.
 * Awake builds the shared narrowing header, and Start wires the subscriptions and opens the first
 * tab. StartClose plays the slide animation in reverse, then a coroutine destroys the object, and
 * OnDestroy releases the camera lock only if this instance took it.
 */
using UnityEngine;
using UniRx;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Selririx.Framework;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Controllers.Friend;

using Selririx.Pocoran.Model;

using Selririx.Pocoran.Model.Gift;

using Selririx.Pocoran.Controller;
using Selririx.Pocoran.Controller.Gift;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Util;
using Selririx.Pocoran.Utils;
using Selririx.Pocoran.Dao;

using Selririx.Pocoran.Models;
using Selririx.Pocoran.Manager;

namespace Selririx.Pocoran.Brains {

	public class FriendListPopupController : MonoBehaviour {

		/// <summary>
		/// Resources path that ShowPopup loads when no instance of this popup exists yet in the
		/// scene.
		/// </summary>
		public const string Prefab = "Prefabs/Common/FriendListPopup";

		/// <summary>
		/// Input gate checked by every subscription filter and by the header. It is false while a
		/// confirm popup, server request or tab switch is in progress.
		/// </summary>
		public bool Idle { get; set; }
		public NarrowingHeaderController narrowingHeaderPrefab;
		public CommonHeader header;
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
        /// <summary>
        /// One request client is shared by the send, cancel, refuse and approve actions below.
        /// </summary>
        private PostFriendRequestDao friendRequestDao = new PostFriendRequestDao();

        public Sprite visitButtonSprite;
		public Sprite warpButtonSprite;

		private NarrowingHeaderController narrowingHeaderController;
        public GameObject narrowingHeaderNode;
		public GameObject narrowingHeaderDropdownNode;

		public TabSwitchContentsController selectedContentsController;
		/// <summary>
		/// Set only by SetInvitationPageDefault. Start reads it once, opens that page instead of
		/// the computed default, and clears it, so it has no effect if set after Start has run.
		/// </summary>
		private TabSwitchContentsController initPageController;

		void Awake()
		{
			// The header is created in Awake so the friend list and history pages both hold the
			// same instance before any Start runs. Its dropdown is attached to a separate node
			// rather than under the header itself.
			narrowingHeaderController = Instantiate(narrowingHeaderPrefab);
			narrowingHeaderController.transform.SetParent(narrowingHeaderNode.transform, false);
			narrowingHeaderController.SetDropDownParent (narrowingHeaderDropdownNode.transform);
			friendListPageController.narrowingHeaderController = narrowingHeaderController;
			historyPageController.narrowingHeaderController = narrowingHeaderController;
		}

        [SerializeField]
        private Animation openCloseAnimation;
        private Action onCloseAction;
        /// <summary>
        /// Records whether this instance took the camera lock. If stopCameraMove was already true,
        /// someone else owns it and OnDestroy leaves it alone.
        /// </summary>
        private bool isCameraStopped = false;
		void Start () {
            if (!CameraMoveManager.Instance.stopCameraMove)
            {
                CameraMoveManager.Instance.stopCameraMove = true;
                isCameraStopped = true; // Destroyする際に検知し、ロック解除する
            }
			// The header's close action starts the closing animation, and the Idle delegate lets
			// the header ask whether input is allowed right now.
			header.Init(() => StartClose(), () => Idle);
			invitationPageController.header.SetAction(() => StartClose(), null, () => Idle);
			// Tab taps from all six pages are merged into one stream; taps that arrive while not
			// Idle are dropped.
			Observable.Merge (
                friendListPageController.OnTapTabAsObservable,
                historyPageController.OnTapTabAsObservable,
                userSearchPageController.OnTapTabAsObservable,
                invitationPageController.OnTapTabAsObservable,
                requestListPageController.OnTapTabAsObservable,
                approvalListPageController.OnTapTabAsObservable
            ).Where (_ => Idle).Subscribe (tab => SwitchContents(tab)).AddTo (gameObject);

            // The friend list supplies the full OtherUserInformation, so the profile popup uses
            // the overload that takes it. The friend list is refreshed when the profile closes.
            friendListPageController.OnTapThumbnailAsObservable
                .Where (_ => Idle)
                .Subscribe (otherUserInfo => OnShowUserProfile(otherUserInfo.userProfile.userAccountId, otherUserInfo,
                    () => {
                        // 友だち一覧更新
                        friendListPageController.Refresh();
                })
            ).AddTo (gameObject);

			// These pages give only a profile, so the profile popup is set up from the account id.
			// Whichever tab is current is refreshed on close.
			Observable.Merge(
				historyPageController.OnTapThumbnailAsObservable,
                userSearchPageController.OnTapThumbnailAsObservable,
				requestListPageController.OnTapThumbnailAsObservable,
				approvalListPageController.OnTapThumbnailAsObservable
			).Where (_ => Idle).Subscribe (tapedUserProfile => OnShowUserProfile(tapedUserProfile.userAccountId, null, () => {
				//レコメンド更新
				if(this.selectedContentsController != null) {
					this.selectedContentsController.Refresh();
				}
			})).AddTo (gameObject);

			historyPageController.OnTapDonationImageAsObservable
				.Where(_ => Idle)
				.Subscribe(tapedHistory => {
					// The stream can deliver null, and this check returns before Idle is touched.
					if (tapedHistory == null) {
						return;
					}

					// Only the activity kind "gift" opens the received-gift popup; every other
					// kind goes to the visit confirmation for a donation.
					if (tapedHistory.History.activity.activityKind == "gift") {
						OnLoadRoomSceneFromGift (tapedHistory);
					} else {
						OnLoadRoomSceneFromDonation (tapedHistory);
					}
				})
				.AddTo(gameObject);

			// Visit taps from the friend list, user search and request list all lead to the same
			// room-visit confirmation.
			Observable.Merge(
				friendListPageController.OnTapVisitButtonAsObservable,
                userSearchPageController.OnTapVisitButtonAsObservable,
				requestListPageController.OnTapVisitButtonAsObservable
			).Where (_ => Idle).Subscribe (tapedUserProfile => OnLoadRoomScene(tapedUserProfile));
			
			// Only the friend list offers a warp button; it carries the room to warp to.
			friendListPageController.OnTapWarpButtonAsObservable
				.Where (_ => Idle)
				.Subscribe (tapedFieldInfo => OnWarp(tapedFieldInfo)).AddTo (gameObject);

			// 承認
			approvalListPageController.OnTapApprovalButtonAsObservable
				.Where (_ => Idle)
				.Subscribe (profileWithThumbnail => OnApprovalFriendRequest(profileWithThumbnail.profile, profileWithThumbnail.thumb, profileWithThumbnail.maskedThumb))
				.AddTo (gameObject);

			// 拒否
			approvalListPageController.OnTapRefuseButtonAsObservable
				.Where (_ => Idle)
				.Subscribe (profileWithThumbnail => OnRejectFriendRequest(profileWithThumbnail.profile, profileWithThumbnail.thumb, profileWithThumbnail.maskedThumb))
				.AddTo (gameObject);

            // 申請
            userSearchPageController.OnTapRequestButtonAsObservable
                .Where(_ => Idle)
                .Subscribe(userSearchResult => OnFriendRequest(userSearchResult.userProfile, userSearchResult.thumb, userSearchResult.maskedThumb))
                .AddTo(gameObject);

			// 取り消し
			requestListPageController.OnTapCancelButtonAsObservable
				.Where (_ => Idle)
				.Subscribe (profileWithThumbnail => OnFriendRequestCancel(profileWithThumbnail.profile, profileWithThumbnail.thumb, profileWithThumbnail.maskedThumb))
				.AddTo (gameObject);

			var bsm = ApplicationMonoBehaviour<BrowsStatusManager>.Instance;
			// Notification flags are set only when the status manager reports new notifications;
			// otherwise every page keeps its own default.
			if (bsm.IsLoadNewNotification ()) {
				// The received-request tab is flagged if any cached ProfileWithThumbnail has kind
				// "approv". When none do, it falls back to the manager's FriendReceivedStatus.
				var bestList = ApplicationMonoBehaviour<Rdb>.Instance.GetDataSync<ProfileWithThumbnail> ().FindAll (x => x.kind.Equals ("approv"));

                if (bestList.Count > 0)
                {
                    approvalListPageController.Notification = true;
                }
                else
                {
                    approvalListPageController.Notification = bsm.FriendReceivedStatus;
                }

				historyPageController.Notification = bsm.FriendActivitiesStatus;
				friendListPageController.Notification = bsm.FriendStatus;
			}

            // Idle must be true here, because SwitchContents is otherwise only reached through
            // Idle-filtered streams, and the dialogs depend on it afterwards.
            Idle = true;
            if (initPageController != null)
            {
                SwitchContents(initPageController);
                initPageController = null;
            }
            else
            {
                // Default tab priority is received requests, then history, then friend list. For
                // example, with approval false and history true, the history tab opens.
                TabSwitchContentsController tsc = null;
                if (approvalListPageController.Notification)
                {
                    tsc = approvalListPageController;
                }
                else if (historyPageController.Notification)
                {
                    tsc = historyPageController;
                }
                else
                {
                    tsc = friendListPageController;
                }
                SwitchContents(tsc);
            }
		}

		///<summary>
		///	コンテンツを切り替える
		///</summary>
        private void SwitchContents(TabSwitchContentsController switchingContentsController, Action opened = null) {
			
			// Closes the current page, makes the new one current and opens it. The Open callback
			// clears the notification flag that matches the page's BrowsKey, then runs the
			// optional opened callback.
			Idle = false;
			
			if (selectedContentsController != null) {
				selectedContentsController.Close();
			}
			
			selectedContentsController = switchingContentsController;
			selectedContentsController.Open ((_) => {
                // 遷移先に合わせたnotificationをOFFにする

                var key = selectedContentsController.BrowsKey;
                // Only these three keys clear a flag; any other key leaves the flags unchanged.
                switch(key) {
                    case BrowsStatusManager.Key.FriendActivities:
                        ApplicationMonoBehaviour<BrowsStatusManager>.Instance.FriendActivitiesStatus = false;
                        break;
                    case BrowsStatusManager.Key.FriendReceived:
                        ApplicationMonoBehaviour<BrowsStatusManager>.Instance.FriendReceivedStatus = false;
                        break;
                    case BrowsStatusManager.Key.Friend:
                        ApplicationMonoBehaviour<BrowsStatusManager>.Instance.FriendStatus = false;
                        break;
                }

                // Unknown is the one key skipped here, so pages without a browse key never call
                // Check.
                if (selectedContentsController.BrowsKey != BrowsStatusManager.Key.Unknown)
                {
                    ApplicationMonoBehaviour<BrowsStatusManager>.Instance.Check(selectedContentsController.BrowsKey);
                }

				if (opened != null) {
					opened ();
				}
			});
			
			// Idle is restored right after Open is called, not inside its callback, so input is
			// gated only while this method itself runs.
			Idle = true;
		}

		///<summary>
		///	友人申請
		///</summary>
        private void OnFriendRequest(UserProfile userProfile, UserAvatarTexture thumb, UserAvatarTexture maskedThumb) {
			
			// A null profile returns before Idle changes, so the popup stays responsive.
			if (userProfile == null) {
				return;
			}

			Idle = false;
			// The masked thumbnail is preferred whenever one was supplied; the plain one is used
			// only when it is null.
			bool useMaskedThumb = maskedThumb != null;
			var thumbTexture = useMaskedThumb ? maskedThumb : thumb;
			var confirmPopup = SingletonMonoBehaviour<PopupManager>.Instance.Create (thumbnailConfirmPopupPrefab, null);
			// Choosing yes sends the request. On success the caches are cleared and a completion
			// popup is shown. A server refusal shows the returned message, and an exception shows
			// a generic failure message.
			confirmPopup.SetInfo (userProfile, thumbTexture, false, userProfile.GetName(), "この方に\n友だち申請しますか？", () => {

                friendRequestDao.SendRequest(userProfile.userAccountId, (res) =>
                {
                    if (res.Success)
                    {
                        // Caches are deleted before ReOpen so the reloaded tab does not show the
                        // user in their old state.
                        deleteDbs(userProfile.userAccountId);
                        confirmPopup = SingletonMonoBehaviour<PopupManager>.Instance.Create(thumbnailConfirmPopupPrefab, null);
                        confirmPopup.SetInfo(userProfile, thumbTexture, false, "申請完了", "この方に\n友だち申請を送りました。", () =>
                        {
                            // Both buttons of the completion popup reload the current tab, and
                            // Idle returns only once that reload reports back.
                            selectedContentsController.ReOpen((_) =>
                            {
                                Idle = true;
                            });
                        }, () => {
                            selectedContentsController.ReOpen((_) =>
                            {
                                Idle = true;
                            });
                        });
                    }
                    else
                    {
                        SingletonMonoBehaviour<PopupManager>.Instance.CreateBasicCoverPopup(res.message, () =>
                        {
                            Idle = true;
                        }, new BasicPopup.ButtonInfo(BasicPopup.ButtonType.OK, () =>
                        {
                            Idle = true;
                        }));
                    }
                }, (ex) =>
                {
                    SingletonMonoBehaviour<PopupManager>.Instance.CreateBasicCoverPopup("失敗しました。", () =>
                    {
                        Idle = true;
                    }, new BasicPopup.ButtonInfo(BasicPopup.ButtonType.OK, () =>
                    {
                        Idle = true;
                    }));
                });
			}, () => {
				// Cancelling the confirmation just restores input; nothing is sent.
				Idle = true;
			});
		}

		///<summary>
		///	友人申請キャンセル
		///</summary>
		private void OnFriendRequestCancel(UserProfile userProfile, UserAvatarTexture thumb, UserAvatarTexture maskedThumb) {

			if (userProfile == null) {
				return;
			}

			bool useMaskedThumb = maskedThumb != null;
			var thumbTexture = useMaskedThumb ? maskedThumb : thumb;

			Idle = false;
			
			var confirmPopup = SingletonMonoBehaviour<PopupManager>.Instance.Create (thumbnailConfirmPopupPrefab, null);
			// Same confirm, request and completion flow as sending a request. The extra last
			// argument adds a note to the popup.
			confirmPopup.SetInfo (userProfile, thumbTexture, false, userProfile.GetName(), "この方への\n友だち申請を取り消しますか？", () => {
				
				friendRequestDao.CancelRequest(userProfile.userAccountId, 
					(res) => {
                      if (!res.Success)
                      {
                          SingletonMonoBehaviour<PopupManager>.Instance.CreateBasicCoverPopup(res.message, () => {
                              Idle = true;
                          }, new BasicPopup.ButtonInfo(BasicPopup.ButtonType.OK, () => {
                              Idle = true;
                          }));
                          // Returning here skips the cache deletion and the completion popup when
                          // the server rejects the cancellation.
                          return;
                      }
                      deleteDbs(userProfile.userAccountId);

	                  confirmPopup = SingletonMonoBehaviour<PopupManager>.Instance.Create (thumbnailConfirmPopupPrefab, null);
					  confirmPopup.SetInfo (userProfile, thumbTexture, false, "取り消し完了。", "この方への友だち申請を\n取り消しました。", () => {
					      selectedContentsController.ReOpen((_) => {
					          Idle = true;
					      });
					  }, () => {
						selectedContentsController.ReOpen((_) => {
							Idle = true;
						});
					  });
                    
					}, 
					(ex) => {
						SingletonMonoBehaviour<PopupManager>.Instance.CreateBasicCoverPopup("失敗しました。", () => {
							Idle = true;
						}, new BasicPopup.ButtonInfo(BasicPopup.ButtonType.OK, () => {
							Idle = true;
						}));
					});

			}, () => {
				Idle = true;
			}, "(相手には通知されません)");
		}

		///<summary>
		///	友人申請拒否
		///</summary>
		private void OnRejectFriendRequest(UserProfile userProfile, UserAvatarTexture thumb, UserAvatarTexture maskedThumb) {
			
			if (userProfile == null) {
				return;
			}

			bool useMaskedThumb = maskedThumb != null;
			var thumbTexture = useMaskedThumb ? maskedThumb : thumb;

			Idle = false;

			var confirmPopup = SingletonMonoBehaviour<PopupManager>.Instance.Create (thumbnailConfirmPopupPrefab, null);
			confirmPopup.SetInfo (userProfile, thumbTexture, false, userProfile.GetName(), "この方からの\n友だち申請を拒否しますか？", () => {

				// Refusing a received request follows the same pattern: caches are cleared and the
				// tab reloaded only when res.Success is true.
				friendRequestDao.Refuse(userProfile.userAccountId,
					(res) => {
                        if (!res.Success)
                        {
                            SingletonMonoBehaviour<PopupManager>.Instance.CreateBasicCoverPopup(res.message, () => {
                                Idle = true;
                            }, new BasicPopup.ButtonInfo(BasicPopup.ButtonType.OK, () => {
                                Idle = true;
                            }));
                            return;
                        }
                      	deleteDbs(userProfile.userAccountId);

                        confirmPopup = SingletonMonoBehaviour<PopupManager>.Instance.Create (thumbnailConfirmPopupPrefab, null);
						confirmPopup.SetInfo (userProfile, thumbTexture, false, "拒否完了。", "この方からの友だち申請を\n拒否しました。", () => {
                            selectedContentsController.ReOpen((_) =>
                            {
                                Idle = true;
                            });
						}, () => {
							selectedContentsController.ReOpen((_) => {
								Idle = true;
							});
						});
					}, 
					(ex) => {

						SingletonMonoBehaviour<PopupManager>.Instance.CreateBasicCoverPopup("失敗しました。", () => {
							Idle = true;
						}, new BasicPopup.ButtonInfo(BasicPopup.ButtonType.OK, () => {
							Idle = true;
						}));

					});
				
			}, () => {
				Idle = true;
			}, "(相手には通知されません)");
		}

		///<summary>
		///	友人申請承認
		///</summary>
		private void OnApprovalFriendRequest(UserProfile userProfile, UserAvatarTexture thumb, UserAvatarTexture maskedThumb) {

			if (userProfile == null) {
				return;
			}

			bool useMaskedThumb = maskedThumb != null;
			var thumbTexture = useMaskedThumb ? maskedThumb : thumb;

			Idle = false;

			var confirmPopup = SingletonMonoBehaviour<PopupManager>.Instance.Create (thumbnailConfirmPopupPrefab, null);
			confirmPopup.SetInfo (userProfile, thumbTexture, false, userProfile.GetName (), "この方からの友だち申請を\n承諾しますか？", () => {

				// Approval has the success branch first and shows no extra note, but the cache,
				// reload and Idle handling match the other three actions.
				friendRequestDao.Approve(userProfile.userAccountId, 
					(res) => {
                        if (res.Success)
                        {
                            deleteDbs(userProfile.userAccountId);

                            confirmPopup = SingletonMonoBehaviour<PopupManager>.Instance.Create(thumbnailConfirmPopupPrefab, null);
                            confirmPopup.SetInfo(userProfile, thumbTexture, false, "承認完了", "この方への友だち申請を\n承認しました。", () =>
							{
                                selectedContentsController.ReOpen((_) =>
                                {
                                    Idle = true;
                                });
                            }, () => {
								selectedContentsController.ReOpen((_) => {
									Idle = true;
								});
                            });
                        }
                        else
                        {
                            SingletonMonoBehaviour<PopupManager>.Instance.CreateBasicCoverPopup(res.message, () =>
                            {
                                Idle = true;
                            }, new BasicPopup.ButtonInfo(BasicPopup.ButtonType.OK, () =>
                            {
                                Idle = true;
                            }));
                        }
					}, 
					(ex) => {

						SingletonMonoBehaviour<PopupManager>.Instance.CreateBasicCoverPopup("失敗しました。", () => {
							Idle = true;
						}, new BasicPopup.ButtonInfo(BasicPopup.ButtonType.OK, () => {
							Idle = true;
						}));

					});
				
			}, () => {
				Idle = true;
			});
		}

		///<summary>
		///	プロフィール表示
		///</summary>
		private void OnShowUserProfile(long userAccountId, OtherUserInformation otherUserInfomation, Action onCloseAction = null) {
			
			Idle = false;
			// Captured by the closures below and set when the coordinate popup hides the current
			// tab, so the profile's close handler knows the tab must be reopened.
			bool isCoordinatePopupShown = false;
			var playerProfilePopup = SingletonMonoBehaviour<PopupManager>.Instance.CreateOnUIOverlay (playerProfilePopupPrefab);
			Action onProfileClose = () => {
				// When the tab was closed for the coordinate popup, it is reopened first. The
				// caller's onCloseAction and Idle then run inside Open's callback, after the page
				// is back.
				if (isCoordinatePopupShown) {
					selectedContentsController.Open ((bool isOpen) => {
						if(onCloseAction != null) { onCloseAction(); }
						Idle = true;
					});
				} else {
					if(onCloseAction != null) { onCloseAction(); }
					Idle = true;
				}
			};
			
			if (otherUserInfomation == null) {
                playerProfilePopup.SetInfo (userAccountId, onProfileClose);
			} else {
                playerProfilePopup.SetInfo (otherUserInfomation, onProfileClose);
			}

			// A visit request closes the whole friend popup and the tab, and Idle is never
			// restored because the object is on its way to being destroyed. Any other successful
			// request reloads the current tab.
			playerProfilePopup.onRequestSuccess += requestType => {
                if (requestType == OtherPlayerProfilePopup.VisitEvent) {
					StartClose();
					selectedContentsController.Close();
				} else {
					selectedContentsController.ReOpen((_) => {
						Idle = true;
					});
				}
			};
			
			// Blocking a user reloads the current tab so the blocked user's entry reflects the
			// change.
			playerProfilePopup.onBlock += _ => {
				selectedContentsController.ReOpen((__) => {
					Idle = true;
				});
			};
			
			// The tab is closed while the coordinate popup is shown; onProfileClose reopens it
			// later.
			playerProfilePopup.onShowCoordinatePopup += () => {
				isCoordinatePopupShown = true;
				selectedContentsController.Close();
			};
		}
		
		
		///<summary>
		///	お部屋に移動する
		///</summary>
		private void OnLoadRoomScene(UserProfile userProfile) {
			
			if (userProfile == null) {
				return;
			}

			Idle = false;

			var popup = SingletonMonoBehaviour<PopupManager>.Instance.Create (confirmPopupPrefab, null);
			// On confirmation the tab is closed and the popup starts closing before the scene
			// load. The host's account id and homeId are passed as parameters for the OtherRoom
			// scene.
			popup.SetInfo (userProfile.GetName (), "こちらの方のお部屋に\n訪問しますか？", () => {
				selectedContentsController.Close();
				StartClose();

				var parameter = new Dictionary<string, object> {
					{ "roomHostUserId", userProfile.userAccountId },
					{ "roomTerritoryId", userProfile.homeId },
				};
				ApplicationMonoBehaviour<SceneManager>.Instance.Load (SceneManager.SceneName.OtherRoom, parameter, SceneManager.SceneAnimation.FadeInOunt);
			}, () => {
				Idle = true;
			}, visitButtonSprite);
		}

		///<summary>
		///	受け取った贈り物を表示する
		///</summary>
        private void OnLoadRoomSceneFromGift(HistoryThumbnailController tapedHistory)
        {
			if (tapedHistory == null) {
				return;
			}

            Idle = false;

            // The popup's close callback and the action passed to SetAction both restore Idle.
            var giftPopup = GiftRecievedItemPopup.ShowPopup(() =>
            {
                Idle = true;
            });

            var history = tapedHistory.History;
            giftPopup.SetAction(() => {
                Idle = true;
            });
            // Builds a GiftItemModel from the donated item id with fixed 0 and true arguments, and
            // shows it with the sender's profile, thumbnail and message.
            giftPopup.SetInfo(new GiftItemModel(history.activity.donatedItemId, 0, true), history.profile, tapedHistory.ThumbnailTexture, history.activity.message);
        }

		///<summary>
		///	申請履歴の贈り物としてお部屋に移動する
		///</summary>
        private void OnLoadRoomSceneFromDonation(HistoryThumbnailController tapedHistory)
        {
            if (tapedHistory == null)
            {
                return;
            }

            Idle = false;

            var confirmPopup = SingletonMonoBehaviour<PopupManager>.Instance.Create(confirmVisitFromDonationPopupPrefab, null);
            var userProfile = tapedHistory.History.profile;
            // The confirmation shows the donated item's sprite and friendship state. Confirming
            // closes the popup and loads the donor's room with the same parameters as
            // OnLoadRoomScene.
            confirmPopup.SetInfo(userProfile, tapedHistory.donationItem.spriteImage.sprite, tapedHistory.IsFriend, tapedHistory.ThumbnailTexture, () =>
            {
                StartClose();

                selectedContentsController.Close();
                var parameter = new Dictionary<string, object> {
					{ "roomHostUserId", userProfile.userAccountId },
					{ "roomTerritoryId", userProfile.homeId },
				};
                ApplicationMonoBehaviour<SceneManager>.Instance.Load(SceneManager.SceneName.OtherRoom, parameter, SceneManager.SceneAnimation.FadeInOunt);
            }, () =>
            {
                Idle = true;
            });
        }

		///<summary>
		///	ワープ
		///</summary>
		private void OnWarp(PhotonRoom tapedFieldInfo) {
			
			if (tapedFieldInfo == null) {
				return;
			}

			Idle = false;
			
			var popup = SingletonMonoBehaviour<PopupManager>.Instance.Create (confirmPopupPrefab, null);
			// Uses an empty title. Confirming closes the current tab and loads the warp target by
			// the field id and room name from the tapped entry.
			popup.SetInfo (string.Empty, "こちらの方がいる広場に\nワープしますか？", () => {
				selectedContentsController.Close();
				PhotonUtil.LoadLevel(tapedFieldInfo.fieldId, tapedFieldInfo.roomName);
			}, () => {
					Idle = true;
			}, warpButtonSprite);
		}

        void OnDisable()
        {
            // ユーザーさがす
            if (userSearchPageController.kindOfSearch=="search")
            { 
                Rdb.Instance.DeleteAll<UserSearchResult>();
            }

			// 招待リスト
			if (selectedContentsController == invitationPageController) {
				selectedContentsController.Close();
			}
        }

        private AnimationState SetupAnimation(bool isOpen)
        {
            // Rewind resets the clip before its direction is set. Opening plays forward from time
            // 0, and closing plays at speed -1 from the clip's end, so closing is the opening in
            // reverse.
            openCloseAnimation.Rewind();
            var state = openCloseAnimation["slideright_animation"];
            if (isOpen)
            {
                state.speed = 1f;
                state.time = 0f;
            }
            else
            {
                state.speed = -1f;
                state.time = state.length;
            }
            return state;
        }

        private void StartClose()
        {
            // The caller's close callback from ShowPopup runs first, before the animation starts.
            if (onCloseAction != null)
            {
                onCloseAction();
            }

            SetupAnimation(false);
            openCloseAnimation.Play("slideright_animation", PlayMode.StopAll);
            // The animation state returned by SetupAnimation is not needed here; the coroutine
            // watches isPlaying instead.
            StartCoroutine(DestroyOnAnimationEnd());
        }
        private IEnumerator DestroyOnAnimationEnd()
        {
            // Checks once per second while the clip plays, so destruction can come up to a second
            // after the animation ends.
            while (gameObject != null)
            {
                if (openCloseAnimation.isPlaying)
                {
                    yield return new WaitForSeconds(1f);
                }
                else
                {
                    // Once the animation stops, the current page is closed, the brain FSM is
                    // returned to idle and the object is destroyed. The break ends the loop.
                    if (selectedContentsController != null)
                    {
                        selectedContentsController.Close();
                    }
					ColomeUtil.GetCurrentBrainFsm().GoIdle();
                    Destroy(gameObject);
					break;
                }
            }
        }

		public static FriendListPopupController ShowPopup(Action onCloseAction)
		{
            // If an instance already exists it is returned as is, and the new onCloseAction is
            // ignored.
            var result = FindObjectOfType<FriendListPopupController>();
            if (result == null)
            {
                // A new instance gets unit scale and zero local position, and stores the callback
                // that StartClose will run.
                result = Instantiate(Resources.Load<FriendListPopupController>(FriendListPopupController.Prefab));
                result.transform.localScale = Vector3.one;
                result.transform.localPosition = Vector3.zero;
                result.onCloseAction = onCloseAction;
            }
            return result;
		}

		void OnDestroy() {
            if (isCameraStopped)
            {
                // Releases the camera lock only when Start took it, leaving a lock held by someone
                // else untouched.
                CameraMoveManager.Instance.stopCameraMove = false;
                isCameraStopped = false;
            }
		}

        ///<summary>
        ///	招待リストデフォルト設定
        ///</summary>
        public void SetInvitationPageDefault(string issuer)
        {
            // Hides the friend list page's header and makes the invitation page the first tab.
            // This takes effect only if called before Start, for example right after ShowPopup.
            invitationPageController.SetInvitationIssuerOnShown(issuer);
			friendListPageController.header.gameObject.SetActive(false);
            initPageController = invitationPageController;
        }

        ///<summary>
        ///	db削除
        ///</summary>
        private void deleteDbs(long userAccountId)
        {
            // Removes the user from the in-memory other-user cache and deletes four local cache
            // files, so the search, request, approval and profile lists reload fresh data after a
            // request action changes them.
            Selririx.Framework.SingletonMonoBehaviour<Selririx.Pocoran.Manager.OtherUserDataManager>.Instance.DeleteFromCache(userAccountId);
            LocalCache.DeleteLocalSaveFileOfCache("UserSearchResult.db"); // ユーザーさがす
            LocalCache.DeleteLocalSaveFileOfCache("ProfileWithThumbnail.db"); // ともだち申請履歴
            LocalCache.DeleteLocalSaveFileOfCache("ProfileWithThumbnailForApprov.db"); // ともだち承諾申請履歴
            LocalCache.DeleteLocalSaveFileOfCache("OtherUserInformationForSqlite.db"); // 友だちのプロフィール画像
        }
	}
}

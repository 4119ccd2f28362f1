/*
 * Runs the collapsible right-hand menu: a switch button opens or closes a panel of news, profile,
 * friend and config buttons, and the open state is kept in PlayerPrefs across sessions. The IsShow
 * property is the single place where state changes are persisted, animated and reflected in notice
 * badges. Awake and Start restore the saved state without animation. Init wires the buttons, then
 * a coroutine waits for data managers and the new-notification load before setting the badges from
 * BrowsStatusManager.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;

using Selririx.Framework;

using Selririx.Pocoran;
using Selririx.Pocoran.Common;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Controller;

using Selririx.Pocoran.Brains;
using Selririx.Pocoran.Managers;

using Selririx.Pocoran.Util;
using Selririx.Pocoran.Utils;
using UniRx;
using System.Collections.Generic;
using Selririx.Pocoran.Manager;

namespace Selririx.Pocoran.Controllers.Common
{

	public class RightMenu : UIMonoBehaviour
	{
		/// <summary>
		/// Clip names played on animContainer to expand or collapse the button panel.
		/// </summary>
		private const string OpenAnimation = "Values_open";
		private const string CloseAnimation = "Values_close";

		public UINoticeButton btnSwitch;
		public SoundManager switchSound;

		public UINoticeButton btnNews;
		public UINoticeButton btnProfile;
		public UINoticeButton btnFriend;
		public UINoticeButton btnConfig;

		public GameObject buttonContainer;

		public Animation animContainer;
		public SkeletonAnimation spine;

		public PlayerProfilePopup popupPrefab;

		public RectTransform addContainer;

		public CanvasGroup canvasValues;

		/// <summary>
		/// -1 means not yet read; the IsShow getter loads it lazily from PlayerPrefs, and
		/// afterwards 1 means open and 0 means closed.
		/// </summary>
		private int state = -1;

		private ProfileEditPopupController profileEditController;

		public bool IsShow
		{
			get
			{
				if (state < 0) {
					state = PlayerPrefs.GetInt("right_menu_state");
				}
				return state == 1;
			}
			set
			{
				// Saved at once, so the next scene or session reopens the menu in the same state.
				state = value ? 1 : 0;
				PlayerPrefs.SetInt("right_menu_state", state);
				PlayerPrefs.Save();
				if (value)
				{
					// Opening plays the spine swing once on track 0 instead of the switch click
					// sound, and points the navigation marker at the friend button.
					buttonContainer.gameObject.SetActive(true);
					spine.state.SetAnimation(0, "swing", false);
					this.btnSwitch.clickSound = null;
					animContainer.Play(OpenAnimation);

					btnFriend.navi = GetOrAddComponent<NaviComponent>(btnFriend.gameObject);
					btnFriend.navi.SetTargetId("menu_friend");
					btnSwitch.ShowNotice = false;

				}
				else {
					this.btnSwitch.clickSound = switchSound;
					animContainer.Play(CloseAnimation);

					if (btnFriend.navi != null)
					{
						Destroy(btnFriend.navi);
					}
					// Collapsing carries pending badges up to the switch, e.g. news true and
					// friend false gives the switch a notice.
					btnSwitch.ShowNotice = btnFriend.ShowNotice || btnNews.ShowNotice;
				}
			}
		}

		void Awake()
		{
			var spineMeshRenderer = spine.GetComponent<MeshRenderer>();
			// The spine mesh shares the buttons' sorting layer and sits one order below the news
			// button canvas, so it draws behind the buttons.
			spineMeshRenderer.sortingLayerID = this.btnSwitch.imgButton.canvas.sortingLayerID;
			spineMeshRenderer.sortingOrder = this.btnNews.imgButton.canvas.sortingOrder - 1;
			// A missing key yields 0, so the menu starts closed; setting state here keeps the
			// IsShow reads below from touching PlayerPrefs again.
			state = PlayerPrefs.GetInt("right_menu_state", 0);
			if (state == 1)
			{
				this.btnSwitch.clickSound = null;
			}
			else
			{
				this.btnSwitch.clickSound = switchSound;
			}

			// Applies the saved state directly: scale zero and alpha zero hide the closed panel,
			// and raycasts pass through it.
			buttonContainer.transform.localScale = IsShow ? Vector2.one : Vector2.zero;
			canvasValues.alpha = IsShow ? 1f : 0f;
			canvasValues.blocksRaycasts = IsShow;
		}

		void Start()
		{
			if (IsShow)
			{
				// The setter does not run on load, so an already-open menu needs its navigation
				// marker attached here.
				btnFriend.navi = GetOrAddComponent<NaviComponent>(btnFriend.gameObject);
				btnFriend.navi.SetTargetId("menu_friend");
			}
		}


		public void Init(Action onTouchedAction, Action onPopupClosedAction, Func<bool> onClickedTerm)
		{
			// Skipped on an inactive object because Unity cannot start the coroutine at the end.
			if (!gameObject.activeSelf)
			{
				return;
			}
			// The second delegate gates each click: the switch ignores taps while the open or
			// close animation plays, the panel buttons need the menu open, and all of them need
			// onClickedTerm to return true when it is supplied.
			this.btnSwitch.SetAction((btn) =>
			{
				IsShow = !IsShow;
			}, () => !animContainer.isPlaying && (onClickedTerm == null || onClickedTerm()));

			this.btnNews.SetAction((btn) =>
			{
				onTouchedAction();

				PopupManager.Instance.CreateWebView(GlobalSettings.ApiEndPointUrl + "/announcement/event", onPopupClosedAction);
				var manager = BrowsStatusManager.Instance;
				// Viewing news clears the announcement flag, and the switch badge then follows the
				// combined bell status.
				manager.MenuAnnouncementStatus = false;
				btn.ShowNotice = manager.MenuAnnouncementStatus;
				btnSwitch.ShowNotice = manager.MenuBellStatus;
			}, () => IsShow && (onClickedTerm == null || onClickedTerm()));


			this.btnFriend.SetAction((btn) =>
			{
				onTouchedAction();
				FriendListPopupController.ShowPopup(() =>
				{
					// Any pending record of kind "approv" keeps the friend badge lit; otherwise
					// the badge falls back to the stored friend status.
					var friendRequests = Rdb.Instance.GetDataSync<ProfileWithThumbnail>(null).FindAll((x) => { return x.kind.Equals("approv"); });
					if (friendRequests.Count > 0)
					{
						btnFriend.ShowNotice = true;
					}
					else
					{
						btnFriend.ShowNotice = BrowsStatusManager.Instance.MenuFriendStatus;
					}

					if (onPopupClosedAction != null)
					{
						onPopupClosedAction();
					}
				});
			}, () => IsShow && (onClickedTerm == null || onClickedTerm()));

			this.btnConfig.SetAction((btn) =>
			{
				onTouchedAction();
				ConfigPopupController.ShowPopup(() =>
				{
					if (onPopupClosedAction != null)
					{
						onPopupClosedAction();
					}
				});
			}, () => IsShow && (onClickedTerm == null || onClickedTerm()));

			this.StartCoroutine(this.InnerInit(onTouchedAction, onPopupClosedAction, onClickedTerm));
		}

		/// <summary>
		/// The profile button gets its action only after the data managers report ready, which is
		/// polled once a frame.
		/// </summary>
		private IEnumerator InnerInit(Action onTouchedAction, Action onPopupClosedAction, Func<bool> onClickedTerm)
		{
			if (!Support.CheckDataManagersInit())
			{
				SingletonMonoBehaviour<Support>.Instance.InitDataManagers(false, null, null, null, false);

				while (!Support.CheckDataManagersInit()) { yield return null; }

				Support.RefreshDataManagers();
			}

			btnProfile.SetAction((btn) =>
			{
				onTouchedAction();

				var popup = CreatePlayerProfilePopup();
				popup.SetInfo(()=>{
					ShowProfileEditPopup(onPopupClosedAction);
				},()=>{
					btnProfile.ShowNotice = BrowsStatusManager.Instance.MenuProfileStatus;
					if (onPopupClosedAction != null)
						onPopupClosedAction();
				});
			}, () => IsShow && (onClickedTerm == null || onClickedTerm()));

			if(this.gameObject != null){

				bool complete = false;

				var browsStatusManager = BrowsStatusManager.Instance;
				browsStatusManager.LoadNewNotification(() =>{
					complete = true;
				});
				// Badges are set only after LoadNewNotification calls back, so they reflect fresh
				// server flags.
				yield return new WaitUntil(()=>complete==true);

				btnNews.ShowNotice = browsStatusManager.MenuAnnouncementStatus;

				btnFriend.ShowNotice = browsStatusManager.MenuFriendStatus;

				// The switch shows the bell only while the panel is closed, because the open panel
				// shows its own badges.
				btnSwitch.ShowNotice = browsStatusManager.MenuBellStatus && !IsShow;

				btnProfile.ShowNotice = browsStatusManager.MenuProfileStatus;

				//  着せ変え時の、着用している衣装が表示されない問題に対応
				// プロフィール画像の通知=true
				// 一日一回の生成・取得ルーチンが呼ばれるが
				// OutfitAlbumResponseが前日分のまま残っているため、
				// 表示が更新されずに前日のまま残ったまま
				if(BrowsStatusManager.Instance.MenuProfileStatus){
					Rdb.Instance.DeleteAll<OutfitAlbumResponse>();
				}
				if (ColomeUtil.IsScene("Room"))
				{

					var roomBrain = SingletonMonoBehaviour<RoomBrain>.Instance;
					// 印の通知表示
					roomBrain.stampEntrance.NoticeButton.ShowNotice = BrowsStatusManager.Instance.MenuStampStatus;
				}

			}
		}

		public void AddContainer(GameObject obj)
		{
			this.StartCoroutine(InnerAddContainer(obj));
		}

		private IEnumerator InnerAddContainer(GameObject obj)
		{
			// The object is reparented two frames later; scale is reset because SetParent keeps
			// world scale, which would distort it under the container.
			yield return null;
			yield return null;
			obj.transform.SetParent(addContainer);
			obj.transform.localScale = Vector3.one;
		}

		public PlayerProfilePopup CreatePlayerProfilePopup(){
			return PopupManager.Instance.CreateOnUIOverlay<PlayerProfilePopup>(popupPrefab);
		}

		private void ShowProfileEditPopup(Action onPopupClosedAction)
		{
			// Only one edit popup is tracked, so an existing one is destroyed before a new one is
			// created; its close callback clears the field.
			if (this.profileEditController != null)
			{
				Destroy(profileEditController);
			}
			this.profileEditController = ProfileEditPopupController.CreatePopup(()=>{
				this.profileEditController = null;
				if (onPopupClosedAction != null)
					onPopupClosedAction();
			});
		}

		private void OnDestroy()
		{
			// Removes a still-open edit popup together with the menu.
			if(this.profileEditController != null)
			{
				Destroy(this.profileEditController);
				this.profileEditController = null;
			}
		}
	}


}

/*
 * Shows one user's outfit album in a popup and binds its entries to a list controller. ShowPopup
 * instantiates the prefab and injects the profile and close callback. Start then pauses camera
 * movement, opens a help web view on first use, and loads the album. For the logged-in user's own
 * album, rows cached in the local Rdb are shown first and refreshed from OutfitAlbumDao; another
 * user's album is shown straight from the server response. The first data set starts
 * InnerInitControllers, which subscribes once to the header sort events and the list item events;
 * later data sets only rebind. Closing reverses the slide animation, releases the camera, and
 * destroys the object once the animation stops.
 */
using Selririx.Framework;
using Selririx.Pocoran.Common;
using Selririx.Pocoran.Controller;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Dao;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Model.Coordinate;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Util;
using Selririx.Pocoran.Utils;
using System.Collections;
using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;
namespace Selririx.Pocoran.Brains
{
	public class CoordinateAlbumPopupController : MonoBehaviour
	{
		/// <summary>
		/// Only the presence of this PlayerPrefs key is checked, never its stored value; once it is
		/// written, later popups skip the help view.
		/// </summary>
		private const string PREF_KEY_COORDINATEALBUM_SHOWN = "CoordinateAlbumBrain$Shown";
		/// <summary>
		/// Locking a currently unlocked entry is refused when 10 or more models are already locked;
		/// unlocking is never limited.
		/// </summary>
		private const int MAX_LOCK = 10;

		public const string Prefab = "Prefabs/Common/CoordinateAlbumPopup";

		private const string HELP_PATH = "/help/14";

		[SerializeField]
		private CommonHeader commonHeader;
		[SerializeField]
		private CoordinateListController coordinateListController;
		[SerializeField]
		private CoordinateAlbumHeaderController albumHeaderController;
		[SerializeField]
		private GameObject emptyItemNode;
		[SerializeField]
		private UIImageButton[] goCoordinateHelpButtons;
        
		/// <summary>
		/// Set only by ShowPopup and invoked at the start of Close, before the close animation
		/// plays.
		/// </summary>
		public Action onCloseAction { get; private set; }
		/// <summary>
		/// Null when no contest round is currently open; contest entry and drop events are ignored
		/// when this is null or CanEntry is false.
		/// </summary>
		private CoordinateContestModel activeContest;
		/// <summary>
		/// Tracks the model holding the current entry so that switching entries can clear it from
		/// the previous model.
		/// </summary>
		private CoordinateModel contestEntryCoordinateModel;
		private UserProfile userProfile;
		/// <summary>
		/// Shared by sorting, binding, deletion and lock counting; it stays null until the first
		/// data set arrives, and InnerInitControllers waits for that.
		/// </summary>
		private List<CoordinateModel> currentCoordinateAlbumModels;
		private CoordinateAlbumModelComparer.SortType currentSortType;
		/// <summary>
		/// Decides whether the empty placeholder may appear and is passed to BindModel on every
		/// rebind.
		/// </summary>
		private bool isHostUser;
		/// <summary>
		/// Ensures the event subscriptions are made only once; later loads from the server refresh
		/// or Reload only rebind the list.
		/// </summary>
		private bool isInitialized;


		/// <summary>
		/// Camera movement is claimed only if nobody else stopped it, and isCameraStopped records
		/// the claim so Close and OnDestroy release only what this popup took.
		/// </summary>
		void Start()
		{
			if (!CameraMoveManager.Instance.stopCameraMove)
			{
                CameraMoveManager.Instance.stopCameraMove = true;
                isCameraStopped = true;
			}
			ApplicationMonoBehaviour<BrowsStatusManager>.Instance.CoordinateAlbumStatus = false;

			// The first delegate closes the popup from the header; the second gates that action on
			// APIManager being idle.
			commonHeader.Init(() =>
			{
                StartClose();
			}, () => APIManager.Instance.IsIdle());

			activeContest = this.FindActiveContestModel();
			// userProfile is already set here because ShowPopup assigns it right after
			// Instantiate, which runs before Unity calls Start.
			this.isHostUser = userProfile.userAccountId == UserSettings.GetId();
			this.albumHeaderController.SetUserInfo(userProfile, null);

			// コーデルーム初回の時はヘルプを見せる.
			var shownHelp = !PlayerPrefs.HasKey(PREF_KEY_COORDINATEALBUM_SHOWN);
			// shownHelp is true when the key is absent, meaning this is the first use; album
			// loading is deferred until the help web view closes.
			if (shownHelp)
			{
				PlayerPrefs.SetInt(PREF_KEY_COORDINATEALBUM_SHOWN, 1);
				this.ShowHelpView(() => {
					this.StartInitCoordinateAlbum();
				});
			}
			else
			{
				this.StartInitCoordinateAlbum();
			}
		}

		/// <summary>
		/// While a CoordinateAlbumProfile instance reports busy, the web view is not opened and
		/// onCloseAction is never invoked.
		/// </summary>
		private void ShowHelpView(Action onCloseAction)
		{
			if (Selririx.Pocoran.Controller.CoordinateAlbumProfile.Instance != null && Selririx.Pocoran.Controller.CoordinateAlbumProfile.Instance.IsBusy())
				return;
			PopupManager.Instance.CreateWebView(GlobalSettings.ApiEndPointUrl + HELP_PATH, onCloseAction);
		}

		private void StartInitCoordinateAlbum()
		{
			Debug.LogWarning("StartInitCoordinateAlbum");
			// The two flags pick how the server response is used. For your own album with cached
			// rows, the cache is shown now and the response is only stored. For your own album
			// with an empty cache, the response is stored and shown. For another user's album, the
			// response is shown and not stored.
			var firstCoordinateInSql = false;
			var otherUserPopup = false;
			OutfitAlbumResponse[] datas;
			if(this.userProfile.userAccountId == UserDataManager.Instance.GetProfile().userAccountId)
			{
				datas = Selririx.Pocoran.Utils.Rdb.Instance.GetDataSync<OutfitAlbumResponse>(null).ToArray();
				firstCoordinateInSql = false;
				if(datas.Length > 0)
				{
					this.CoordinateFromSqliteSetting(datas);
				}
				else
				{
					firstCoordinateInSql = true;
				}
			}
			else
			{
				otherUserPopup = true;
			}
			var dao = new OutfitAlbumDao();
			dao.Execute(this.userProfile.userAccountId, (responses) => {
				if(!otherUserPopup)
				{
					this.InsertSqlite(responses);
					if(firstCoordinateInSql)
					{
						this.CoordinateFromSqliteSetting(responses);
					}
				}
				else
				{
					this.CoordinateFromSqliteSetting(responses);
				}
			}, (error) => {
				// On failure, the coroutine waits for the API to go idle and then navigates the
				// scene back.
				StartCoroutine(InnerGoBack());
			}, () => {
			});
		}
		
		/// <summary>
		/// Stores all responses first, then stores each nested contestEntry on its own after
		/// copying in its parent's outfitAlbumId, which links the entry row to its album.
		/// </summary>
		private void InsertSqlite(OutfitAlbumResponse[] responses)
		{
			var rdb = Rdb.Instance;
			rdb.RegistrationDataAtLocalDB(responses, false);
			Debug.LogWarning("Insert Sqlite");
			for (int i = 0, k = responses.Length; i < k; ++i)
			{
				if(responses[i].contestEntry != null)
				{
					responses[i].contestEntry.outfitAlbumId = responses[i].outfitAlbumId;
					rdb.RegistrationDataAtLocalDB(responses[i].contestEntry, true);	
				}
			}
		}

		/// <summary>
		/// Rebuilds the list in response order and resets the sort type to Date. If several models
		/// have an active entry, the last one wins; if none has one, the previous value is kept.
		/// </summary>
		private void CoordinateFromSqliteSetting(OutfitAlbumResponse[] datas)
		{
			this.currentSortType = CoordinateAlbumModelComparer.SortType.Date;
			this.currentCoordinateAlbumModels = new List<CoordinateModel>();
			for (var i = 0; i < datas.Length; ++i)
			{
				var r = new CoordinateModel(datas[i]);
				this.currentCoordinateAlbumModels.Add(r);
				if (r.HasActiveContestEntry)
				{
                    this.contestEntryCoordinateModel = r;
				}
			}
			// On a reload, UpdateControllers(Date) reaches Sort unforced with Date equal to
			// currentSortType, so Sort returns early and the list is bound in response order.
			if (!this.isInitialized) {
				this.isInitialized = true;
				StartCoroutine(this.InnerInitControllers());
			} else {
				this.UpdateControllers(this.currentSortType);
			}
		}

		/// <summary>
		/// Returns true only for the host with a null or empty list. The placeholder is switched on
		/// here and never switched off.
		/// </summary>
		private bool CheckAndShowCoodinateEmpty()
		{
			if(this.isHostUser && this.currentCoordinateAlbumModels.IsNullOrEmpty())
			{
				this.emptyItemNode.SetActive(true);
				return true;
			}
			return false;
		}

		private IEnumerator InnerInitControllers()
		{
			// The list is assigned before this coroutine starts, so this wait normally passes on
			// the first frame.
			yield return new WaitWhile(() => this.currentCoordinateAlbumModels == null);

			foreach (var button in this.goCoordinateHelpButtons)
			{
				button.SetAction(_ =>
				{
					this.ShowHelpView(null);
				}, () => true);
			}

			// When the host's album is empty, the coroutine stops here, so none of the sort or
			// list item subscriptions below are made.
			if (this.CheckAndShowCoodinateEmpty())
			{
				yield break;
			}

			// force_sort is needed because currentSortType is already Date, and an unforced Sort
			// call would skip the initial ordering.
			this.UpdateControllers(this.currentSortType, false, true);

			// 「投稿順」「いいね順」のの切り替え.
			var rdb = ApplicationMonoBehaviour<Rdb>.Instance;
			// Kinds that are not listed are ignored. Selecting Date or Like again does nothing,
			// while NewAndLastCommentDate re-sorts every time. AddTo ends each subscription with
			// the GameObject.
			this.albumHeaderController.OnSortButtonClick.Subscribe(kind =>
			{
				CoordinateAlbumModelComparer.SortType newSortType;
				switch (kind)
				{
					case CoordinateAlbumHeaderController.ButtonKind.Date:
						newSortType = CoordinateAlbumModelComparer.SortType.Date;
						break;
					case CoordinateAlbumHeaderController.ButtonKind.Like:
						newSortType = CoordinateAlbumModelComparer.SortType.Like;
						break;
					case CoordinateAlbumHeaderController.ButtonKind.NewAndLastCommentDate:
						newSortType = CoordinateAlbumModelComparer.SortType.NewAndLastCommentDate;
						break;
					default:
						return;
				}
				// いいね＆投稿日以外で、すでに選択されているやつなら処理しない.
				if (newSortType != this.currentSortType || newSortType == CoordinateAlbumModelComparer.SortType.NewAndLastCommentDate)
				{
					this.UpdateControllers(newSortType);
				}
			}).AddTo(gameObject);

			// リストアイテム削除時
			this.coordinateListController.OnListItemRemoving.Subscribe(model =>
			{
				// On OK the view is removed before the server call. On success the model leaves
				// the list and the local row is deleted. On failure the model is still in the
				// list, so a rebind with scroll position held brings its view back.
				PopupManager.Instance.CreateBasicPopup("コーデを削除してもよろしいでしょうか？", null, new BasicPopup.ButtonInfo[] {
					new BasicPopup.ButtonInfo(BasicPopup.ButtonType.CANCEL, null),
					new BasicPopup.ButtonInfo(BasicPopup.ButtonType.OK, delegate ()
					{
						this.coordinateListController.RemoveView(model);

						var dao = new OutfitAlbumDeleteDao();
						dao.Execute(model.id, (response) =>
						{
							Selririx.Pocoran.Controller.CoordinateAlbumProfile.DestroyWithOut();
							Selririx.Pocoran.Controller.OutfitAlbumCommentPopup.CloseIfExist();
							this.currentCoordinateAlbumModels.Remove(model);
							this.CheckAndShowCoodinateEmpty();
							Debug.LogWarning(model.id);
							rdb.Delete<OutfitAlbumResponse>(model.id);
						}, (ex) =>
						{
							this.UpdateControllers(this.currentSortType, true);
						}, null);
					})
				});
			}).AddTo(gameObject);

			// リストアイテムのロック状態変更時
			this.coordinateListController.OnListItemLockChanging.Subscribe(pair =>
			{
				var model = pair.Item1;
				// The lock limit is checked only when locking. For example, with 10 models locked,
				// asking to lock an 11th shows the info popup and changes nothing.
				if (model.isLocked == false)
				{
					// ロック数をチェック.
					var countLocked = 0;
					this.currentCoordinateAlbumModels.ForEach(a =>
					{
						if (a.isLocked) countLocked++;
					});
					if (countLocked >= MAX_LOCK)
					{
						PopupManager.Instance.ShowInfoPopup($"{MAX_LOCK}件までコーデの削除保護ができます。\n新しく保護するには、先に解除してください。", () =>
						{
						});

						return;
					}
				}

				// The model, the local row and the view are updated before the server call. orig
				// and response are the same object, so origStatus is captured before the overwrite
				// and used to restore the row if the call fails.
				model.isLocked = pair.Item2;

				var orig = rdb.GetDataSync<OutfitAlbumResponse>(null).Find(x => x.outfitAlbumId == model.id);
				var origStatus = orig.outfitAlbumStatus;
				var response = orig;
				response.outfitAlbumStatus = !pair.Item2 ? Selririx.Pocoran.Dao.OutfitAlbumLockDao.LockKind.unlocked.ToString() : Selririx.Pocoran.Dao.OutfitAlbumLockDao.LockKind.locked.ToString();
				rdb.RegistrationDataAtLocalDB(response, true);

				this.coordinateListController.UpdateItemView(model);

				var dao = new OutfitAlbumLockDao();
				dao.Execute(model.id, pair.Item2 ? OutfitAlbumLockDao.LockKind.locked : OutfitAlbumLockDao.LockKind.unlocked, (response2) =>
				{
				}, (error) =>
				{
					model.isLocked = !pair.Item2;
					orig.outfitAlbumStatus = origStatus;
					rdb.RegistrationDataAtLocalDB(orig, true);
					this.coordinateListController.UpdateItemView(model);
				}, null);
			}).AddTo(gameObject);

			// リストアイテムのタイトル変更時
			this.coordinateListController.OnListItemTitleChanging.Subscribe(pair =>
			{
				var model = pair.Item1;
				var dao = new OutfitAlbumTitleDao();
				// A non-empty title in the response is treated as a server error message and the
				// model is left unchanged. An empty title means success, and the new title is
				// applied locally. A request error reloads the whole album.
				dao.Execute(model.id, pair.Item2, (response) =>
				{
					if (!string.IsNullOrEmpty(response.title))
					{// 予めPopUpで制限しておくがサーバが万が一エラー返したらこちらが宣言された文字数にならない
						PopupManager.Instance.ShowErrorPopup("タイトルを変更できませんでした\n" + response.title, () =>
						{
						});
					}
					else
					{
						model.title = pair.Item2;
						this.coordinateListController.UpdateItemView(model);
					}
				}, (ex) =>
				{
					this.Reload();
				}, null);
			}).AddTo(gameObject);

			// 「いいね」ボタン押下時
			this.coordinateListController.OnListItemLiked.Subscribe(pair =>
			{
				// The like is applied to local state only: the count comes from the event, the
				// cached info for the viewed user is incremented if it exists, and the header is
				// refreshed.
				var model = pair.Item1;
				model.likeCount = pair.Item2;
				model.isLiked = true;
				var otherUserInfo = OtherUserDataManager.Instance.GetFromCache(this.userProfile.userAccountId);
				if (otherUserInfo != null)
				{
					otherUserInfo.CountUpLikeCount();
				}
				this.coordinateListController.UpdateItemView(model);
				this.albumHeaderController.UpdateLikeStatus();
			}).AddTo(gameObject);

			// コンテストの応募ボタン押下時
			this.coordinateListController.OnContestEntry.Subscribe(coordinateModel =>
			{
				// Moving the entry from a different model asks for confirmation and deletes the
				// named cache file before entering. With no current entry, or the same model, the
				// entry is sent directly.
				if (this.activeContest == null || !this.activeContest.CanEntry)
					return;

				if (this.contestEntryCoordinateModel != null && this.contestEntryCoordinateModel.id != coordinateModel.id)
				{
					PopupManager.Instance.CreateBasicCoverPopup("コンテストのエントリーを\nこのコーデに変更しますか？", () =>
						{

						},
						new BasicPopup.ButtonInfo(BasicPopup.ButtonType.CANCEL),
						new BasicPopup.ButtonInfo(BasicPopup.ButtonType.OK, () =>
						{
							Selririx.Pocoran.Model.LocalCache.DeleteLocalSaveFileOfCache("OutfitAlbumResponse.db");
							this.ExecuteContestEntry(coordinateModel);
						})
					);
				}
				else
				{
					this.ExecuteContestEntry(coordinateModel);
				}
			}).AddTo(gameObject);

			// コンテストのエントリー解除ボタン押下時
			this.coordinateListController.OnDropContestEntry.Subscribe(coordinateModel =>
			{
				// Dropping requires an open contest and an active entry on this model. On success
				// both references are cleared and the list is rebound; errors are ignored.
				if (this.activeContest == null || !this.activeContest.CanEntry)
					return;

				if (coordinateModel.contestEntryModel == null || !coordinateModel.contestEntryModel.IsActive)
					return;

				PopupManager.Instance.CreateBasicCoverPopup("このコーデのエントリーを\n解除しますか？", () =>
					{

					},
					new BasicPopup.ButtonInfo(BasicPopup.ButtonType.CANCEL),
					new BasicPopup.ButtonInfo(BasicPopup.ButtonType.OK, delegate ()
					{
						var dao = new ContestEntryCancelDao();
						dao.Execute(coordinateModel.contestEntryModel.RoundId, response =>
						{
							coordinateModel.contestEntryModel = null;
							this.contestEntryCoordinateModel = null;
							this.UpdateControllers(this.currentSortType);
						}, error =>
						{
						});
					})
				);
			}).AddTo(gameObject);
		}

		/// <summary>
		/// Sort may skip the reorder, but the list is always rebound; holdScrollPosition is passed
		/// through to BindModel.
		/// </summary>
		private void UpdateControllers(CoordinateAlbumModelComparer.SortType newSortType, bool holdScrollPosition = false, bool force_sort = false)
		{
			this.Sort(newSortType, force_sort);
			this.coordinateListController.BindModel(this.isHostUser, this.currentCoordinateAlbumModels, this.activeContest, holdScrollPosition);
		}

		/// <summary>
		/// An unforced Date or Like request is skipped when it equals currentSortType or the list
		/// is null. For example, if the current type is Like, a Date request sorts the list and
		/// makes Date current.
		/// </summary>
		private void Sort(CoordinateAlbumModelComparer.SortType newSortType, bool force_sort = false)
		{
			if(!force_sort)
			{
				if (newSortType != CoordinateAlbumModelComparer.SortType.NewAndLastCommentDate)
				{
					if (newSortType == currentSortType || currentCoordinateAlbumModels == null)
					{
						return;
					}
				}
			}
			this.currentCoordinateAlbumModels.Sort(new CoordinateAlbumModelComparer(newSortType));
			this.currentSortType = newSortType;
		}

		/// <summary>
		/// Re-sorts only when the requested type is already current, forcing it so that changed
		/// data reorders; any other type is ignored.
		/// </summary>
		public void SortCurrent(CoordinateAlbumModelComparer.SortType sortType)
		{
			// 現在の sortType と同じ場合
			if(this.currentSortType == sortType)
			{
				this.UpdateControllers(sortType, false, true);
			}
		}

		// 編集日時の更新
		public void UpdateAlbumModelDate(long outfitAlbumId, DateTime date)
		{
            var currentAlbumModel = currentCoordinateAlbumModels.Find(dt => dt.id == outfitAlbumId);
            if (currentAlbumModel != null)
            {
                currentAlbumModel.changedAt = date;
            }
		}

		private IEnumerator InnerGoBack()
		{
			yield return new WaitUntil(() => APIManager.Instance.IsIdle());
			SceneManager.Instance.Back();
		}

		private void Reload()
		{
			StartCoroutine(InnerReload());
		}

		/// <summary>
		/// Since isInitialized is already true, the repeated load rebinds the list without
		/// subscribing again.
		/// </summary>
		private IEnumerator InnerReload()
		{
			yield return new WaitUntil(() => APIManager.Instance.IsIdle());
			this.coordinateListController.ClearAllView();
			this.StartInitCoordinateAlbum();
		}

		/// <summary>
		/// On success the entry moves from the previous model to this one and the list is rebound.
		/// On failure a popup offers to open the contest's HelpUrl.
		/// </summary>
		private void ExecuteContestEntry(CoordinateModel coordinateModel)
		{
			var dao = new ContestEntryDao();
			dao.Execute(this.activeContest.RoundId, coordinateModel.id, response =>
			{
				if (this.contestEntryCoordinateModel != null)
				{
					this.contestEntryCoordinateModel.contestEntryModel = null;
				}
				this.contestEntryCoordinateModel = coordinateModel;
				coordinateModel.contestEntryModel = this.activeContest;
				this.UpdateControllers(this.currentSortType);
			}, error =>
			{
				PopupManager.Instance.CreateBasicCoverPopup("コンテストにエントリーできませんでした。\nイベントページにて、参加条件をご確認ください。", () =>
					{

					},
					new BasicPopup.ButtonInfo(BasicPopup.ButtonType.CLOSE),
					new BasicPopup.ButtonInfo(BasicPopup.ButtonType.OK, () =>
					{
						UrlSchemeUtil.Execute(this.activeContest.HelpUrl);

					})
				);
			});
		}
        
		/// <summary>
		/// Builds a fixed profile that carries the current user's id and level 100.
		/// </summary>
		private UserProfile DebugCreateUserProfile()
		{
			var userProfile = new UserProfile();
			userProfile.SetData("デバッグ用のユーザ", "biography", "visit", "come");
			userProfile.userAccountId = UserSettings.GetId();
			userProfile.level = 100;
			return userProfile;
		}
        
		/// <summary>
		/// Uses the managed time to return a model for the first round whose phase is neither
		/// Preparation nor End. It returns null when there is no contest or every round is in one
		/// of those phases.
		/// </summary>
		private CoordinateContestModel FindActiveContestModel()
		{
			var now = ApplicationMonoBehaviour<DateTimeManager>.Instance.GetManagedTime();
			var model = ApplicationMonoBehaviour<ServerMasterManager>.Instance.GetContest(now);

            if (model == null)
            {
                return null;
            }
            foreach (var round in model.contestRound)
            {
                switch (round.GetPhase(now))
                {
                    case ContestPhase.Preparation:
                    case ContestPhase.End:
                        continue;
                }
                return new CoordinateContestModel(model, round, 0, 0);
            }
            return null;
		}
		/// <summary>
		/// Profile and close action are set before activation, so Start can read them. With a delay
		/// above 0, activation is deferred; Unity's null comparison skips it if the object was
		/// destroyed meanwhile.
		/// </summary>
		public static CoordinateAlbumPopupController ShowPopup(UserProfile userProfile, Action onCloseAction, float delayShowSecounds = 0f)
		{
			var self = Instantiate<CoordinateAlbumPopupController>(Resources.Load<CoordinateAlbumPopupController>(Prefab));
			self.transform.localScale = Vector3.one;
			self.transform.localPosition = Vector3.zero;
			self.userProfile = userProfile;
			self.onCloseAction = onCloseAction;
			if (0 < delayShowSecounds)
			{
				CoroutineCommon.WaitForSeconds(delayShowSecounds, () =>
				{
					if (self.gameObject != null)
					{
						self.gameObject.SetActive(true);
					}
				});
			}
			else
			{
				self.gameObject.SetActive(true);
			}
			return self;
		}

		[SerializeField]
		UnityEngine.Animation openCloseAnimation;

		bool isCameraStopped;

		/// <summary>
		/// After a rewind, the clip is set to play forward from 0 when opening, or backward from
		/// its end at speed -1 when closing.
		/// </summary>
		AnimationState SetupAnimation(bool isOpen)
		{
			this.openCloseAnimation.Rewind();
			var animationState = this.openCloseAnimation["slideright_animation"];
			if (isOpen)
			{
				animationState.speed = 1;
				animationState.time = 0;
			}
			else
			{
				animationState.speed = -1;
				animationState.time = animationState.length;
			}
			return animationState;
		}

		/// <summary>
		/// If DestroyWithOut returns true, that call handles this close request and the popup stays
		/// open. Otherwise the popup closes after the avatar texture reload either succeeds or
		/// fails.
		/// </summary>
		void StartClose()
		{
			if (CoordinateAlbumProfile.DestroyWithOut())
				return;
            ApplicationMonoBehaviour<UserAvatarTextureManager>.Instance.ReloadSelfTexture(tex =>
			{
				Close();
			}, error =>
			{
				Close();
			});
		}

		/// <summary>
		/// The callback runs first, then the camera is released and the reverse animation starts;
		/// destruction waits for the animation to finish.
		/// </summary>
		void Close()
		{
			if (this.onCloseAction != null)
			{
				this.onCloseAction();
			}
			if (isCameraStopped)
			{
				CameraMoveManager.Instance.stopCameraMove = false;
				isCameraStopped = false;
			}
			SetupAnimation(false);
			this.openCloseAnimation.Play("slideright_animation", PlayMode.StopAll);
			CoordinateAlbumListItemDetailBase.ClearAlbumDetail();
			StartCoroutine(DestroyOnAnimationEnd());
		}

		/// <summary>
		/// Polls once a second, so destruction can come up to a second after the animation stops.
		/// </summary>
		IEnumerator DestroyOnAnimationEnd()
		{
			while (this.gameObject != null)
			{
				if (openCloseAnimation.isPlaying)
				{
					yield return new WaitForSeconds(1);
				}
				else
				{
					Destroy(this.gameObject);
					break;
				}
			}
		}
        /// <summary>
        /// Releases the camera if the object is destroyed without Close; resetting the flag in
        /// Close prevents a second release here.
        /// </summary>
        private void OnDestroy()
		{
			if (isCameraStopped)
			{
				CameraMoveManager.Instance.stopCameraMove = false;
				isCameraStopped = false;
			}
			
		}
	}
}

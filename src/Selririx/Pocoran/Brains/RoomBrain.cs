/*
 * Runs the room scene's startup, greeting sequence and early tutorial menu guidance as one partial
 * brain class. EndOfInitialize stops camera and player movement, attaches the light render
 * texture, prepares the room and waits until every interior is initialized. EndOfReady may replay
 * a quest history result, then starts GreetingReady and queues a like-level popup for idle time.
 * Camera and player stay stopped until GreetingReady releases them: at once when greeting activity
 * is off, on a greeting download error, or once every greeting ball is touched. Story hooks limit
 * raycasts to one highlighted menu button, and a gacha ticket balloon is created or destroyed from
 * the ticket count and a notice flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UniLinq;
using UniRx;
using UniRx.Triggers;
using Selririx.Pocoran.Controller;
using Selririx.Pocoran.Controllers;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Dao;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Common;
using Selririx.Pocoran.Utils;
using Selririx.Framework;

namespace Selririx.Pocoran.Brains
{
	public partial class RoomBrain : BaseBrain<RoomBrain>
	{
		public InteriorGroupController interiorGroupController;
		public GreetingBallGroupController greetingBallGroupController;
		public SoundManager greetingBallCollect;
		public CameraMoveManager cameraMoveManager;
		public RoomMenuePatrol btnPatrol;
		public ResourceGainCapacityMenu gainCapacityPrefab;
		public StampEntrance stampEntrance;
		public RectTransform itemButtonNaviPanel;
		public RectTransform background;
		public RectTransform backgroundImage;
		/// <summary>
		/// PlayerPrefs key; until it exists, the notice handler leaves the balloon alone and the
		/// startup subscription never fires.
		/// </summary>
		public static string firstNaviProgressKey = "get_present";
		protected override bool IsAutoSupplyManekin { get { return false; } }
		protected override bool IsAutoDestroyTips { get { return false; } }
		protected override int StartUpPriority { get { return 999; } }
		public UILightButtonController btnLight = null;
		[HideInInspector] public List<UserRoom> userRoomList;
		/// <summary>
		/// Created lazily and set back to null after destruction, so the next visibility update
		/// knows to recreate it.
		/// </summary>
		private RectTransform gachaTicketBalloon;
		/// <summary>
		/// Stays null until OnPresentSpecialNoticeEnabledChanged first runs; the startup
		/// subscription waits for a non-null value.
		/// </summary>
		private bool? isPersentSpecialNoticeEnabled;

		protected override IEnumerator EndOfInitialize()
		{
			/*----------------------------------
			* チュートリアルを付与
			* OnNotConsumedPackageClear で行うと
			* 第一部屋到着時に未消費のモノがない場合行われないため
			* >
			* ロビーシーンロード時に必ず実行
			----------------------------------*/

			if (SceneManager.Instance.IsJustUserCreated()) {
				// OnNormalStoryComplete reads the absence of this key to decide whether to re-show
				// the root object it hides.
				PlayerPrefs.SetInt(SaveKeys.NewTutorial, 1);
			}

			ManekinTextureController.InitCache();

			var userId = UserSettings.GetId();
			GoogleAnalyticsV4.instance.SetUserIDOverride(userId.ToString());

			// ぶっちゃけ部屋でしか意味ないからここに！
			var ie = GameObject.FindObjectOfType<Prime31.SpriteLightKitImageEffect>();
			if(ie != null) {
				var lsc = GameObject.FindObjectOfType<Selririx.Pocoran.Controller.LightSystemController>();
				if(lsc != null) {
					// The texture is built only when both the image effect and the light system
					// exist; otherwise the effect is left untouched.
					ie.CreateRenderTexture(lsc.RenderImage, 1080, 1920);
					ie.ActiveRenderImage();
				}
			}

			// Both stops stay set until GreetingReady or the greeting ball subscription clears
			// them.
			CameraMoveManager.Instance.stopCameraMove = true; //視聴キャンセル
			PlayerManager.Instance.stop = true;//視聴キャンセル
			Camera.main.orthographicSize = 7.0f;

			PrepareRoom();

			ManekinProfileManager.Instance.isPlayerCompressTextureLoaded = true;

			yield return null;
			yield return null;

			// Tips and the loading indicator are dismissed only after the two frame waits above.
			PreloadManagerRoot.Instance.DisableTipsManager(isAnimate: true, isForceFinished: true);

			PreloadManagerRoot.Instance.DisableLodingPunyu();

			// The coroutine does not finish until every interior reports it is initialized.
			yield return new WaitUntil(()=> interiorGroupController.IsInitAll());
		}

		IEnumerator GreetingReady()
		{
			var browsMgr = BrowsStatusManager.Instance;
			var greetingCompletion = false;
			browsMgr.LoadNewNotification(() => { greetingCompletion = true; });
			yield return new WaitUntil(() => greetingCompletion);

			// With greeting activity off, both locks are released, visitor behaviour is set and
			// the sound effects are attached right away.
			if (! browsMgr.GreetingActivityStatus) {
				CameraMoveManager.Instance.stopCameraMove = false;//視聴
				PlayerManager.Instance.stop = false;//視聴
				interiorGroupController.SetVisitorBehavior();
				AttachSE();
				yield break;
			}

			// Only the error callback releases the locks here; on success they wait for the
			// touched-all subscription below.
			new GreetingDao().Download(greetings => {
				// 既に存在するかのチェック
			}, error => {
				CameraMoveManager.Instance.stopCameraMove = false; //視聴したままで
				PlayerManager.Instance.stop = false; //視聴したままで
				interiorGroupController.SetVisitorBehavior();
			});

			yield return new WaitUntil(
				() => greetingBallGroupController.greetingBallReady
			);

			// FirstOrDefault makes this fire once, on the first frame when all balls are touched;
			// it clears the camera stop but leaves PlayerManager.stop as it is.
			this.UpdateAsObservable()
				.Where(x => (greetingBallGroupController.IsTouchedAllComplete() == true))
				.FirstOrDefault()
				.Subscribe(x => {
					//視聴タッチ可能に変更
					interiorGroupController.SetVisitorBehavior();
					CameraMoveManager.Instance.stopCameraMove = false; //視聴したままで
			        AttachSE();
				})
				.AddTo(this);
		}

		//最後に実行する処理
		protected override IEnumerator EndOfReady() {
			if (SceneManager.Instance.currentScene != null) {
				var level = UserDataManager.Instance.GetCurrentLevel().level;
				if (level > 1) {
					var oldTutorialCheckKey = "oldTutorialCheck";
					var oldTutorial = UserDataManager.Instance.GetStory(14);
					// The PlayerPrefs key limits this to a single run per device, and only when
					// story 14's package id is not -1.
					if (oldTutorial.PackageId != -1 && !PlayerPrefs.HasKey(oldTutorialCheckKey)) {
						var newTutorial = UserDataManager.Instance.GetStory(103);
						PlayerPrefs.SetInt(oldTutorialCheckKey, 1);
						PlayerPrefs.Save();
					}
				}

				var sceneParams = SceneManager.Instance.currentScene.info;
				if (sceneParams != null && sceneParams.ContainsKey("questHistoryId")) {
					var dao = new QuestHistoryDao();
					var isQuestHistoryDownloaded = false;
					// The scene info value is unboxed straight to long, so it must have been
					// stored as a long.
					var questHistoryId = (long)sceneParams["questHistoryId"];
					dao.DownloadByQuestHistoryId(
						questHistoryId,
						quest => {
							var process = new ResponseMessageAchievedQuest();
							var dict = new Dictionary<string, object>();
							// The single quest is wrapped in a one-element array under the
							// process's own key, then executed.
							dict.Add(process.Key, new []{quest});
							process.Execute(dict);
							isQuestHistoryDownloaded = true;
						},
						e => {
							// Setting the flag on error too keeps the wait below from hanging.
							isQuestHistoryDownloaded = true;
						}
					);
					yield return new WaitUntil(
						() => isQuestHistoryDownloaded
					);
				}
			}

			stampEntrance.Init();
			// GreetingReady runs as its own coroutine; EndOfReady does not wait for it.
			StartCoroutine(GreetingReady());
			Instantiate(gainCapacityPrefab, transform).Check();

			yield return new WaitWhile(
				() => PreloadManagerRoot.Instance.tipsManager.isActiveAndEnabled
			);

			if (this.gameObject != null) {
				var isLikeLevelRankupClosed = false;
				// The idle task gets the show action, a completion check that needs the popup
				// closed with no web view or popup cover showing, and its priority.
				IdleTaskManager.AddAction(() => {
					LikeLevelRankupPopupController.CheckAndShowLikeLevelRankup(
						gameObject,
						() => isLikeLevelRankupClosed = true);
				},
				() => isLikeLevelRankupClosed
				   && ! PopupManager.Instance.IsWebViewShow
				   && ! PopupCover.Instance.IsShow,
				IdleTaskManager.Priority.LikeLevelRankup
				);
			}
		}

		protected override void OnMomentaryStoryComplete()
		{
			base.OnMomentaryStoryComplete();

			if (SceneManager.Instance.IsJustUserCreated()) {
				var ie = GameObject.FindObjectOfType<Prime31.SpriteLightKitImageEffect>();
				if(ie != null) {
					ie.ActiveRenderImage();
				}
			}
		}

		protected override void OnStartUpCheckComplete()
		{
			base.OnStartUpCheckComplete();

			// 保存状態を確認してボタン表示を更新
			// ガチャチケボールーンは必要に応じて後から生成される
			this.UpdateAsObservable()
				.Where(x => PlayerPrefs.HasKey(firstNaviProgressKey)
				   && UserDataManager.Instance.GetCurrentLevel().level < GlobalSettings.TutorialMaxLevel
				   && isPersentSpecialNoticeEnabled != null
					)
				.FirstOrDefault()
				.Subscribe(x => {
					DateTimeManager.Instance.GetTime((now) => {
						var ticketCount = UserDataManager.Instance.GetTicketCount(now);
						// The balloon is updated only when at least one ticket exists at the
						// fetched time and "gacha_done" is not saved.
						if (ticketCount > 0 && !PlayerPrefs.HasKey("gacha_done")) {
							UpdateGachaTicketBalloonVisibility();
						}
					}, null, null, null);
				})
				.AddTo(gameObject);
		}

		protected override void OnNormalStoryComplete()
		{
			base.OnNormalStoryComplete();

			var level = UserDataManager.Instance.GetCurrentLevel().level;
			// Only levels 1 and 2 get menu guidance here.
			if(level > 2){
				return;
			}

			var storyId = UserDataManager.Instance.GetStory(103);
			var storyIdQuest = UserDataManager.Instance.GetStory(104);
			// Nothing is changed when story 103's package id is -1.
			if (storyId.PackageId != -1) {
				var scene = UnityEngine.SceneManagement.SceneManager.GetActiveScene();
				// Picks the first root whose name is contained in the string; First throws if no
				// root matches.
				var rootObject = scene.GetRootGameObjects().First(g => "200034".Contains(g.name));
				// When both stories are at their last package, the root object stays as it was.
				if(storyId.IsLastPackage() && storyIdQuest.IsLastPackage()){
					return;
				}

				rootObject.SetActive(false);
				// 操作１
				var oldTutStory = UserDataManager.Instance.GetStory(101);
				// The root object comes back only when story 101 is at its last package and the
				// new-tutorial key was never set.
				if (oldTutStory.IsLastPackage() && !PlayerPrefs.HasKey(SaveKeys.NewTutorial)) {
					rootObject.SetActive(true);
					return;
				}

				// 最終チュートリアルの前のところね
				if(storyId.PackageId == 1030002) {
					// Package 1030002 leaves the room for ItemTop instead of highlighting a
					// button.
					SceneManager.Instance.Load(SceneManager.SceneName.ItemTop);
					return;
				}

				var canvas = GetCanvasTransform();
				var menu = GetMenuTransform();
				var btnPresent = menu.FindChild("Container/LeftMenu/Container/Present");
				var btnShop = GetBottomMenuBtnTransform(BottomMenu.Name.Shop);
				var btnOuting = GetBottomMenuBtnTransform(BottomMenu.Name.Outing);
				var btnItem = GetBottomMenuBtnTransform(BottomMenu.Name.Item);
				var btnGarden = GetBottomMenuBtnTransform(BottomMenu.Name.Garden);
				// Every canvas element is disabled first, then one target is re-enabled; for
				// package 1030001, Present stays off and Shop is on.
				Selririx.Pocoran.Manager.Tutorial.SetRaycastAndColor(false, canvas);
				if(storyId.PackageId == 1030000){
					Selririx.Pocoran.Manager.Tutorial.SetRaycastAndColor(true, btnPresent);
					HideButtonVisible();
				} else if (storyId.PackageId == 1030001) {
					Selririx.Pocoran.Manager.Tutorial.SetRaycastAndColor(false, btnPresent);
					Selririx.Pocoran.Manager.Tutorial.SetRaycastAndColor(true, btnShop);
					HideButtonVisible();
				} else if (storyId.PackageId == 1030003 || storyId.IsLastPackage()) {
					Transform target = null;
					// Example: quest package 1040003 picks Garden, and 1040005 picks Item;
					// unlisted packages leave the target null.
					switch (storyIdQuest.PackageId) {
						case 1040000:
						case 1040001:
						case 1040002:
							target = btnOuting;
							break;
						case 1040003:
							target = btnGarden;
							break;
						case 1040004:
						case 1040005:
							target = btnItem;
							break;

					}
					// At level 1 Outing wins over whatever the switch chose.
					if (level == 1) {
						target = btnOuting;
					}
					// With no target, or tutorial 101 equal to -1, the whole canvas is re-enabled
					// instead.
					if(target == null || Selririx.Pocoran.Manager.Tutorial.Is(101, -1, Selririx.Pocoran.Manager.Tutorial.Operator.Equal)){
						Selririx.Pocoran.Manager.Tutorial.SetRaycastAndColor(true, canvas);
					} else{
						Selririx.Pocoran.Manager.Tutorial.SetRaycastAndColor(true, target);
						HideButtonVisible();
					}
				} else {
					Selririx.Pocoran.Manager.Tutorial.SetRaycastAndColor(true, canvas);
				}
			}
		}

		private void OnIdle()
		{
			if (!Selririx.Pocoran.Manager.Tutorial.Is(101, -1, Selririx.Pocoran.Manager.Tutorial.Operator.Equal)) {
				// The treasure notice is shown only at level 1 with a saved gacha history, and
				// never while tutorial 101 equals -1.
				if (UserDataManager.Instance.GetCurrentLevel().level == 1 && PlayerPrefs.HasKey(SaveKeys.GachaHistory)) {
					SingletonMonoBehaviour<Menu>.Instance.bottomMenu.btnTreasure.ShowNotice = true;
				}
			}
		}

		private void InitGridField() {
			var fieldRange = new FieldRange() {
				originX = -9,
				originY = -9,
				depth   = 20,
				width   = 20,
				height  = 14
			};
			// Every cell in the range starts as existing and placeable but not standable.
			var gridState = new GridState(
				canStandOn: false,
				isExist   : true,
				canPutOn  : true
			);
			GridManager.Instance.Initialize(fieldRange, gridState);
		}

		private IEnumerator GachaHistoryCheck()
		{
			var dao = new GachaHistoryDao();
			// The coroutine ends one frame later without waiting for this callback; the key stores
			// the history count only when at least one entry comes back.
			dao.Download(histories => {
				if (histories != null && histories.Length > 0) {
					PlayerPrefs.SetInt(SaveKeys.GachaHistory, histories.Length);
				}
			});
			yield return null;
		}

		private void UpdateGachaTicketBalloonVisibility()
		{
			// Shown only when the flag is known and false and the ticket count is nonzero; a null
			// or true flag hides it. Example: flag false with 3 tickets shows it.
			var actualIsPersentSpecialNoticeEnabled = false;
			if (isPersentSpecialNoticeEnabled != null && !isPersentSpecialNoticeEnabled.Value) {
				var ticket = UserDataManager.Instance.GetTicketCount(DateTimeManager.Instance.SafeGetManagedTime());
				actualIsPersentSpecialNoticeEnabled = ticket != 0;
			}

			if (actualIsPersentSpecialNoticeEnabled == true) {
				if (gachaTicketBalloon == null) {
					var navi = Path.Combine(GlobalSettings.GetNaviPrefabPath(), "GachaTicketNavi");
					gachaTicketBalloon = Instantiate(Resources.Load<RectTransform>(navi));
					// After reparenting, position and scale are reset so the balloon sits at the
					// panel's origin at unit size.
					gachaTicketBalloon.parent = itemButtonNaviPanel;
					gachaTicketBalloon.localPosition = Vector3.zero;
					gachaTicketBalloon.localScale = Vector3.one;
				}
			} else {
				if (gachaTicketBalloon != null) {
					Destroy(gachaTicketBalloon.gameObject);
					gachaTicketBalloon = null;
				}
			}
		}

		private Transform GetBottomMenuBtnTransform(BottomMenu.Name buttonName)
		{
			var menu = GetMenuTransform();
			// The path ends with the enum name, so Shop resolves to
			// "Container/BottomMenu/Container/MainMenu/Shop".
			return menu.FindChild("Container/BottomMenu/Container/MainMenu/" + buttonName.ToString());
		}

		private Transform GetMenuTransform()
		{
			var canvas = GetCanvasTransform();
			return canvas.FindChild("UICanvas/Low/Panel/Menu");
		}

		private Transform GetCanvasTransform()
		{
			var scene = UnityEngine.SceneManagement.SceneManager.GetActiveScene();
			// First throws when no root object is named "CommonCanvas".
			return scene.GetRootGameObjects().Where(g => g.name == "CommonCanvas").First().transform;
		}

		private void HideButtonVisible()
		{
			var menu = GetMenuTransform();
			var hideButton = menu.FindChild("Container/BottomMenu/Container/Hide");
			if (hideButton != null) {
				Selririx.Pocoran.Manager.Tutorial.SetRaycastAndColor(true, hideButton);
			}
		}

		private void OnPresentSpecialNoticeEnabledChanged(bool isEnabled)
		{
			// The flag is stored even before the navi key exists, so the startup subscription can
			// later see a non-null value.
			isPersentSpecialNoticeEnabled = isEnabled;
			if (!PlayerPrefs.HasKey(firstNaviProgressKey)) {
				return;
			}
			UpdateGachaTicketBalloonVisibility();
		}

		private void VisitorBusy()
		{
			// Busy and idle come as a pair: busy stops the player, idle lets it move again.
			PlayerManager.Instance.stop = true;
			fsm.GoBusy();
		}

		private void VisitorIdle()
		{
			fsm.GoIdle();
			//視聴が全て終わっていない場合は再開時カメラ動かさない
			if(greetingBallGroupController.IsTouchedAllComplete() == false)
			{
				CameraMoveManager.Instance.stopCameraMove = true;
			}
			PlayerManager.Instance.stop = false;
		}

		private bool IsVisitorIdle() {
			return fsm.IsIdle();
		}

		private void UpdateRoomLightSetting(UILightButtonController ctr)
		{
			// The controller advances first, and its new index picks the light image.
			btnLight.controller.Change();
			btnLight.images.Set(btnLight.controller.index, true);

			/*-----------------------------------------------
			* 今の所は 1ルーム/1ユーザー なのでルームIDで取らなくても良いんだけどね
			-----------------------------------------------*/
			var roomSettings = UserDataManager.Instance.GetRoomSetting();
			// Only the first setting is checked and toggled, but the whole list is sent.
			var roomSetting = roomSettings[0];

			// A request is sent only when the button's light state differs from the stored one.
			if (roomSetting.IsSettingChanged(btnLight.IsLightOn())) {
				roomSetting.ToggleLightState();
				new UserRoomSettingUpdateDao().Request(
					roomSettings,
					res => { },
					(e) => Debug.LogError("部屋設定の更新に失敗しました:e: " + e)
				);
			}
		}

		private void StartVisit(RoomMenuePatrol callback)
		{
			// The state machine returns to idle only on error or when no guest is found; those are
			// the only paths here that call GoIdle.
			fsm.GoBusy();
			callback.RandomVisit(
				error => { // NOTE ゲストを訪問した際のエラー
					fsm.GoIdle();
				}, () => { // 訪問したいけどゲストがいないぞい
					var pm = SingletonMonoBehaviour<PopupManager>.Instance;
					// Both closing the popup and its OK button hide the cover with "del".
					pm.CreateBasicPopup(
						"友だちがまだいらっしゃいません。\nお気軽に友だち申請をしてみましょう。\n\n※友だちができると、お得な特典もございます。",
						() => PopupCover.Instance.Hide("del"),
						new BasicPopup.ButtonInfo[] {
							new BasicPopup.ButtonInfo(BasicPopup.ButtonType.OK, () => PopupCover.Instance.Hide("del"))
						}
					);
					fsm.GoIdle();
				}
			);
		}

		private bool IsTouchedAllComplete()
		{
			return greetingBallGroupController.IsTouchedAllComplete();
		}
	}
}

/*
 * Runs the title screen. Start wires the buttons, applies any command passed in with the scene,
 * wipes the local cache once if needed, and loads the weather prefab. OnInitialize then fills the
 * version label, finds the menu BGM and primes the server master before marking the state machine
 * ready. A start tap (or a START or SNS_INHERIT command) disables the controls and waits for the
 * date-time manager. A first-boot user then sees the opening movie and goes to the avatar-select
 * scene, while an existing user loads room data, then every field, then the Room scene.
 */
using DG.Tweening;
using Selririx.Framework;
using Selririx.Pocoran.Brains;
using Selririx.Pocoran.Common;
using Selririx.Pocoran.Controller;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Dao;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Other;
using Selririx.Pocoran.Util;
using Selririx.Pocoran.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

namespace Selririx.Pocoran.Brain
{
	/// <summary>
	/// Both start paths share the tips screen, a loading indicator and an error callback that
	/// restores the controls and returns the state machine to idle.
	/// </summary>
	public class TitleBrain : BaseBrain<TitleBrain>
	{
		/// <summary>
		/// Value of the "command" scene parameter that HandleSecneParam treats as a credential
		/// hand-over; StartLoginWith builds it.
		/// </summary>
		private const string COMMAND_SNS_INHERIT = "SNS_INHERIT";

		/// <summary>
		/// Value of the "command" scene parameter that makes HandleSecneParam behave as if start
		/// were tapped; StartLogin builds it.
		/// </summary>
		private const string COMMAND_START = "START";

		/// <summary>
		/// Built once when the type is initialized from the CloudFront base URL, and played full
		/// screen by PlayOpeningMovie.
		/// </summary>
		private static readonly string MOVIE_URL = GlobalSettings.CloudFrontUrl + "/assets/movie/opening_light.mp4";

		public UIImageButton btnStart;

		public UICommonButton btnConfig;

		public UICommonButton btnRemove;

		public UICommonButton btnSetting;

		public UICommonButton btnInquiry;

		public GameObject touchImage;

		public GameObject panel;

		public Text applicationVerText;

		public Texture2D[] tipsTexture;

		public GameObject stage;

		/// <summary>
		/// PlayerPrefs key written by OnTapStart; while it is absent and the user-data flag is set,
		/// every launch of this scene wipes the cache in Start.
		/// </summary>
		private string forceCacheClearKey = "force_cache_clear";

		protected override bool IsShowInitializingPunyu
		{
			get
			{
				return false;
			}
		}

		private void Start()
		{
			// Created here because GoTutorial and GoRoom later call StateLockChecker.StartCheck.
			StateLockChecker.Create();
			btnStart.SetAction(OnTapStartButton);
			btnConfig.SetAction(OnTapLowCapacityModeButton);
			btnRemove.SetAction(OnTapRemoveButton);
			btnSetting.SetAction(OnTapSnsLoginButton);
			btnInquiry.SetAction(OnTapInquiryButton);
			QuestManager.Instance.Init();
			CameraMoveManager.Instance.stopCameraMove = true;
			SceneManager instance = SceneManager.Instance;
			// Clears the scene manager before reading the current scene's info, whose "command"
			// entry can begin a start before OnInitialize has finished.
			instance.Clear();
			if (instance.currentScene != null)
			{
				Dictionary<string, object> info = instance.currentScene.info;
				HandleSecneParam(info);
			}
			// The stage marker is visible only on staging builds, where its label shows the
			// environment name.
			stage.SetActive(GlobalSettings.IsStaging);
			if (GlobalSettings.IsStaging)
			{
				Text componentInChildren = stage.GetComponentInChildren<Text>();
				componentInChildren.text = GlobalSettings.GetEnvironment().ToString();
			}
			// When the scene ends, FinalizeScene disposes the buttons.
			SceneManager.Instance.SetSceneEndCallback(FinalizeScene);
			// The recursive delete removes the whole cache directory, and invalidating both
			// managers makes them reload instead of using data from the deleted files.
			if (Support.CheckUserDataFlag() && !PlayerPrefs.HasKey(forceCacheClearKey))
			{
				Debug.Log("Running force-cache-clear");
				string absoluteCachePath = PersistenceUtility.GetAbsoluteCachePath();
				Directory.Delete(absoluteCachePath, true);
				ServerMasterManager.Instance.Invalidate();
				UserDataManager.Instance.Invalidate();
			}
			// The prefab arrives asynchronously through the observable and is instantiated when it
			// is emitted.
			SingleAssetBundleManager.Instance.Load<GameObject>("weather_prefab").Subscribe((GameObject go) => {
				Instantiate(go);
			});
		}


		private void FinalizeScene()
		{
			btnConfig.Dispose();
			btnRemove.Dispose();
			btnSetting.Dispose();
			btnStart.Dispose();
		}

		/// <summary>
		/// Only releases the button images; disposal of the buttons happens separately in
		/// FinalizeScene at scene end.
		/// </summary>
		private void OnDisable()
		{
			btnConfig.ReleaseImages();
			btnRemove.ReleaseImages();
			btnSetting.ReleaseImages();
			btnStart.ReleaseImages();
		}

		/// <summary>
		/// Hides the tips, loading indicator, cover and API loading display so nothing stays over
		/// the title screen.
		/// </summary>
		protected override IEnumerator OnInitialize()
		{
			PreloadManagerRoot.Instance.DisableTipsManager();
			PreloadManagerRoot.Instance.DisableLodingPunyu();
			PopupCover.Instance.Hide();
			ApiLoadingManager.Instance.Hide();

			// For a returning user the label becomes two lines: the version, then the friend ID
			// from the cached profile. A failure while reading the cache is only logged and leaves
			// the label unset.
			try
			{
				string displayString = "Ver " + GlobalSettings.ApplicationVersion;
				if (!IsFirstBoot())
				{
					UserProfile profile = new UserProfile();
					profile = LocalCache.GetData(profile);
					if (profile != null)
					{
						displayString += "\nID " + profile.GetFriendId();
					}
				}
				applicationVerText.text = displayString;
			}
			catch (Exception e)
			{
				Debug.LogWarning(e);
			}

			DateTimeManager.Instance.Init();
			// Takes the first SoundManager whose cue sheet is MENU. If none exists, bgm stays null
			// and the Pause calls in StartPlayOpeningMovie and GoNextScene are skipped.
			if (bgm == null)
			{
				int soundManagerCnt = FindObjectsOfType<SoundManager> ().Length;
				for (int i = 0; i < soundManagerCnt; ++i) {
					SoundManager sound = FindObjectsOfType<SoundManager> () [i];
					if (sound.cueSheet == SoundManager.CueSheet.MENU) {
						bgm = sound;
						break;
					}
				}
			}

			// Yields one frame before the user-dependent setup and the master initialization run.
			yield return null;

			if (UserSettings.CreatedUser())
			{
				SetManekinLimit();
			}

			// サーバマスタがキャッシュされているならローカルマスタを一切使わず初期化できるので
			if (ServerMasterManager.Instance.HasCache())
			{
				ServerMasterManager.Instance.Init(true);
			}

			// Marks the state machine ready only after all of the setup above has run.
			fsm.GoReady();
		}

		/// <summary>
		/// Runs as an observable from OnTapStart. If the date-time init fails, the error callback
		/// destroys the session object, which disposes this coroutine while it is still waiting.
		/// </summary>
		private IEnumerator InnerTapStart()
		{
			// 端末側で時刻を考慮する処理を行うのでTimeManagerの初期化待ち
			yield return new WaitUntil(DateTimeManager.Instance.IsInit);

			if (IsFirstBoot())
			{
				StartPlayOpeningMovie();
			}
			else
			{
				GoNextScene();
			}
		}

		private void OnTapStart()
		{
			Debug.Log("[title] OnTapStart");

			// The session object owns the coroutine subscription through AddTo. Destroying it on
			// completion or on either error stops and releases the tap flow.
			var session = new GameObject("TapSession");

			SetControlEnable(false);

			if (!DateTimeManager.Instance.IsInit())
			{
				// Init is started only when it has not already run; InnerTapStart waits for it
				// either way.
				DateTimeManager.Instance.Init((error) =>
				{
					Debug.LogError("error");
					SetControlEnable(true);
					Destroy(session);
				});
			}

			Observable.FromCoroutine(() => InnerTapStart()).Subscribe(
				(_) =>
				{
					Destroy(session);
				},
				(err) =>
				{
					Debug.LogError(err);
					SetControlEnable(true);
					Destroy(session);
				}).AddTo(session);

			// Setting this key stops the forced cache wipe in Start on later launches.
			PlayerPrefs.SetInt(forceCacheClearKey, 1);
			PlayerPrefs.Save();
		}

		/// <summary>
		/// Sets the state machine to busy and pauses the BGM for the movie; GoNextScene resumes it.
		/// </summary>
		private void StartPlayOpeningMovie()
		{
			this.fsm.GoBusy();

			if (bgm != null) {
				bgm.Pause (true);
			}

			StartCoroutine(PlayOpeningMovie());
		}

		private IEnumerator PlayOpeningMovie()
		{
			Debug.Log("[title] PlayOpeningMovie");

			// 動画が待つのでタイトル表記を消す
			this.Gone();

			// The TitleMovePlayed key limits the movie to one play per install. On later
			// first-boot starts the coroutine only waits one frame before moving on.
			if (!PlayerPrefs.HasKey("TitleMovePlayed"))
			{
				PlayerPrefs.SetInt("TitleMovePlayed", 1);
				PlayerPrefs.Save();

                Handheld.PlayFullScreenMovie(MOVIE_URL, Color.white, FullScreenMovieControlMode.Hidden, FullScreenMovieScalingMode.AspectFill);
				yield return new WaitForEndOfFrame();
				yield return new WaitForEndOfFrame();
				yield return new WaitForEndOfFrame();
			}
			else
			{
				yield return null;
			}

			OnPlayMovieCompleted();
		}

		private void OnPlayMovieCompleted()
		{
			GoNextScene();
		}

		/// <summary>
		/// Resumes the BGM and checks IsFirstBoot again, so a user that was created in the meantime
		/// goes to the room instead of the tutorial.
		/// </summary>
		private void GoNextScene()
		{
			if (bgm != null) {
				bgm.Pause (false);
			}

			if (IsFirstBoot())
			{
				GoTutorial();
			}
			else
			{
				GoRoom();
			}
		}

		private void GoTutorial()
		{
			this.fsm.GoBusy();

			Debug.Log("[title] GoTutorial");

			// Every tips texture is used here; GoRoom shows only the first one.
			TipsManager tips = PreloadManagerRoot.Instance.tipsManager;
			tips.defaultTexture = tipsTexture;

			LoadingPunyuController punyu = null;

			// punyu is captured by reference, so the loading indicator is disabled only if the
			// ShowTips callback created one before the error.
			var onError = new Action<Exception>((Exception error) =>
			{
				if (punyu != null)
				{
					PreloadManagerRoot.Instance.DisableLodingPunyu();
				}

				if (tips != null)
				{
					PreloadManagerRoot.Instance.DisableTipsManager(false);
				}

				PopupCover.Instance.Hide();
				ApiLoadingManager.Instance.Hide();

				SetControlEnable(true);
				fsm.GoIdle();
			});

			tips.ShowTips(() =>
			{
				// progress is a captured local: the ProgressContext callback writes it and the
				// loading indicator reads it back through its progress function.
				float progress = 0;
				ProgressContext context = new ProgressContext(
					(float p) =>
					{
						progress = p;
					},
					(string message) =>
					{
						if (punyu != null)
						{
							punyu.SetProgressMessage(message);
						}
					});

				// Data-manager initialization and its loading indicator start only when the
				// managers or the others data are not ready yet. The scene load below runs in both
				// cases.
				if (!Support.CheckDataManagersInit() || !ManekinManager.Instance.IsOthersInit())
				{
					Support.Instance.InitDataManagers(false, onError, null, context);

					punyu = PreloadManager.Instance.CreateLoadingPunyu(context.MaxValue,
						() => progress,
						() => !Support.CheckDataManagersInit());
					punyu.LoadingTextEnabled = true;
					punyu.SetProgressMessage("更新を確認しています");
				}

				SceneManager.Instance.Load(SceneManager.SceneName.AvatarSelectSimple, new Dictionary<string, object>(), SceneManager.SceneAnimation.FadeInOunt);
			}, onError);
			StateLockChecker.StartCheck();
		}

		/// <summary>
		/// Loads every server-master field one at a time, waiting while PreloadManager is busy.
		/// With 4 fields each gets a weight of 0.1, for 0.4 in total, which adds to the 0.6 that
		/// GoRoom gives the room data to make 1.0.
		/// </summary>
		private IEnumerator InnerLoadField(LoadingPunyuController punyu, Action<Exception> onError)
		{
			List<Field> fields = ServerMasterManager.Instance.GetField();
			int fieldsCnt = fields.Count;
			bool failed = false;
			for (int i = 0; i < fieldsCnt; ++i)
			{
				Dictionary<string, object> param = PhotonUtil.PackSceneParameter(fields[i]);
				param.Add("progressWeight", 0.4f / fields.Count);
				param.Add("punyu", punyu);
				param.Add("isDefaultTips", false);
				param.Add("noCheckTexture", true);
				PreloadManager.Instance.Load("field", param, (Exception e) =>
				{
					failed = true;
					onError(e);
				});
				// An error sets failed, which stops the loop without loading the Room scene;
				// onError has already restored the title controls. With no fields the loop is
				// skipped and Room loads at once.
				yield return new WaitWhile(() => PreloadManager.Instance.IsLoading);
				if (failed)
				{
					yield break;
				}
			}

			// The predicate lets the Room scene load finish only when progress is past 0.8 and the
			// API manager is idle.
			SceneManager.Instance.Load(SceneManager.SceneName.Room, new Dictionary<string, object>(), SceneManager.SceneAnimation.None, (p) =>
			{
				return p > 0.8f && APIManager.Instance.IsIdle();
			});
		}

		private void GoRoom()
		{
			this.fsm.GoBusy();

			Debug.Log("[title] GoRoom");

			TipsManager tips = PreloadManagerRoot.Instance.tipsManager;
			tips.defaultTexture = new Texture2D[] { tipsTexture[0] };

			var onError = new Action<Exception>((Exception error) =>
			{
				// The indicator is created inside the ShowTips callback and is not in scope here,
				// so it is looked up in the scene.
				LoadingPunyuController punyu = FindObjectOfType<LoadingPunyuController>();
				if (punyu != null)
				{
					PreloadManagerRoot.Instance.DisableLodingPunyu();
				}

				if (tips != null)
				{
					PreloadManagerRoot.Instance.DisableTipsManager(false);
				}

				SetControlEnable(true);

				PopupCover.Instance.Hide();
				ApiLoadingManager.Instance.Hide();

				fsm.GoIdle();
			});

			tips.ShowTips(() =>
			{
				// The indicator has a maximum of 100 and reads PreloadManager's overall progress.
				LoadingPunyuController punyu = PreloadManager.Instance.CreateLoadingPunyu(100, () =>
				{
					return PreloadManager.Instance.GetProgress;
				}, () =>
				{
					return true;
				});
				punyu.LoadingTextEnabled = true;
				punyu.SetProgressMessage("更新を確認しています");

				// The second callback begins loading the fields once room data is done, the first
				// does nothing, and the third passes errors to onError.
				PreloadManager.RoomLoadListener listener = new PreloadManager.RoomLoadListener(
					() => {},
					() => {
						StartCoroutine(InnerLoadField(punyu, onError));
					},
					onError);
				PreloadManager.Instance.StartLoadRoomData(true, listener, punyu, 0.6f);
			}, onError);
			StateLockChecker.StartCheck();
		}

		/// <summary>
		/// A dummy user in UserSettings counts as a first boot, which decides both the movie and
		/// the tutorial-or-room choice.
		/// </summary>
		private bool IsFirstBoot()
		{
			return UserSettings.IsDummy();
		}

		public void Gone()
		{
			if (panel != null) {
				panel.SetActive (false);
			}
		}

		public void Show()
		{
			if (panel != null) {
				panel.SetActive (true);
			}

			touchImage.SetActive(true);
		}

		/// <summary>
		/// Toggles the panel, the touch image, and the remove and config buttons. Gone hides only
		/// the panel, while Show restores the panel and the touch image.
		/// </summary>
		private void SetControlEnable(bool enabled)
		{
			panel.SetActive(enabled);
			touchImage.SetActive(enabled);

			btnRemove.gameObject.SetActive(enabled);
			btnConfig.gameObject.SetActive(enabled);
		}

		/// <summary>
		/// Removes the local user data and stores the new credentials before starting, so
		/// IsFirstBoot and the loads that follow use the new account. Only the ID and name are
		/// logged.
		/// </summary>
		public void StartSnsInherit(long userId, string userName, string password)
		{
			this.SetControlEnable(false);

			Debug.Log("userId = " + userId + ", userName = " + userName);

			UserDataManager.Instance.RemoveData();
			UserSettings.UpdateUserInfo(userId, userName, password);
			this.OnTapStart();
		}

		/// <summary>
		/// The controls come back through the callback that CreateWebView is given.
		/// </summary>
		private void StartSNSLogin()
		{
			this.SetControlEnable(false);

			string url = GlobalSettings.ApiEndPointUrl + "/social/login";

			Debug.Log("open webview at:" + url);

			PopupManager.Instance.CreateWebView(url, ()=> {
				SetControlEnable(true);
			});
		}

		/// <summary>
		/// Returns false only for null or empty args, and true even when there is no command or the
		/// command is unknown. A missing userId becomes 0 and missing strings become empty.
		/// </summary>
		private bool HandleSecneParam(Dictionary<string, object> args)
		{
			if (args == null || args.Count == 0) {
				return false;
			}

			object obj = null;
			if (args.TryGetValue ("command", out obj)) {
				string command = obj.ToString ();
				switch (command) {
				case COMMAND_SNS_INHERIT:
					long userId = args.GetLong ("userId", 0);
					string userName = args.GetString ("userName", string.Empty);
					string password = args.GetString ("password", string.Empty);
					StartSnsInherit (userId, userName, password);
					break;
				case COMMAND_START:
					OnTapStart ();
					break;
				default:
					break;
				}
			}

			return true;
		}

		/// <summary>
		/// On the title scene, or with no current scene, the args go straight to the singleton.
		/// Otherwise BackToTitle loads the title scene with them, and Start replays them.
		/// </summary>
		public static void StartLoginWith(long userId, string userName, string password)
		{
			var scene = SceneManager.Instance;
			var args =  new Dictionary<string, object> ();
			args.Add ("command", COMMAND_SNS_INHERIT);
			args.Add ("userId", userId);
			args.Add ("userName", userName);
			args.Add ("password", password);

			if (SceneManager.Instance.currentScene == null || SceneManager.Instance.currentScene.sceneName == SceneManager.SceneName.Title) {
				SingletonMonoBehaviour<TitleBrain>.Instance.HandleSecneParam(args);
			} else {
				BackToTitle(args);
			}
		}

		public static void StartLogin()
		{
			var scene = SceneManager.Instance;
			var args =  new Dictionary<string, object> ();
			args.Add ("command", COMMAND_START);

			if (SceneManager.Instance.currentScene == null || SceneManager.Instance.currentScene.sceneName == SceneManager.SceneName.Title) {
				SingletonMonoBehaviour<TitleBrain>.Instance.HandleSecneParam(args);
			} else {
				BackToTitle(args);
			}
		}

		/// <summary>
		/// Also used by OnError with null args. On the title scene with no TitleBrain found, it
		/// falls through and loads the title scene again.
		/// </summary>
		public static void BackToTitle(Dictionary<string, object> args = null)
		{
			if (SceneManager.Instance.currentScene == null || SceneManager.Instance.currentScene.sceneName == SceneManager.SceneName.Title) {
				TitleBrain brain = FindObjectOfType<TitleBrain>();
				if (brain != null) {
					brain.HandleSecneParam(args);
					return;
				}
			}

			SceneManager.Instance.Load(SceneManager.SceneName.Title, args);
		}

		/// <summary>
		/// Any error reported to this brain returns to the title scene without a command.
		/// </summary>
		protected override void OnError(Exception error)
		{
			BackToTitle(null);
		}

		/// <summary>
		/// Writes 0 for low-capacity mode only when the key has never been set, so an existing
		/// choice is kept.
		/// </summary>
		private static void ApplyDevicePerformanceSetting()
		{
			if (!PlayerPrefs.HasKey(GlobalSettings.KeyLowCapacityMode))
			{
				PlayerPrefs.SetInt(GlobalSettings.KeyLowCapacityMode, 0);
			}
		}

		private void OnTapStartButton(UIImageButton button)
		{
			OnTapStart();
		}

		/// <summary>
		/// After OK, a failed delete logs the error, hides the "del" cover and stops before any
		/// invalidation. On success the caches are invalidated, the others' save files are cleared,
		/// and both closing and OK on the result popup hide the cover.
		/// </summary>
		private static void OnTapRemoveButton(UICommonButton button)
		{
			PopupManager.Instance.CreateBasicPopup("キャッシュファイルを削除します\nよろしいですか？\n\n(ユーザーデータは削除されません)", null, new BasicPopup.ButtonInfo[] {
				new BasicPopup.ButtonInfo(BasicPopup.ButtonType.CANCEL, null, true),
				new BasicPopup.ButtonInfo(BasicPopup.ButtonType.OK, () => {
					UserCacheDao dao = new UserCacheDao();
					dao.Download(null);
					PopupCover.Instance.Show("del");
					string absoluteCachePath = PersistenceUtility.GetAbsoluteCachePath();
					try
					{
						Directory.Delete(absoluteCachePath, true);
					}
					catch (Exception e)
					{
						Debug.LogException(e);
						PopupCover.Instance.Hide("del");
						return;
					}
					ServerMasterManager.Instance.Invalidate();
					UserDataManager.Instance.Invalidate();
					PersistenceUtility.ClearOthersSaveFiles();

					PopupManager.Instance.CreateBasicPopup("データを消去しました", () => {
						PopupCover.Instance.Hide("del");
					}, new BasicPopup.ButtonInfo[] {
						new BasicPopup.ButtonInfo(BasicPopup.ButtonType.OK, () => {
							PopupCover.Instance.Hide("del");
						}, true)
					});
				}, true)
			});
		}

		/// <summary>
		/// OK stores 1 in the low-capacity PlayerPrefs key under a "performanceSetting" cover. OK
		/// on the result popup hides the cover and starts the game as if start had been tapped.
		/// </summary>
		private void OnTapLowCapacityModeButton(UICommonButton button)
		{
			PopupManager.Instance.CreateBasicPopup("低負荷モードで起動します\nよろしいですか？\n\n(起動後にも設定メニューから変更できます)", null, new BasicPopup.ButtonInfo[] {
				new BasicPopup.ButtonInfo(BasicPopup.ButtonType.CANCEL, null, true),
				new BasicPopup.ButtonInfo(BasicPopup.ButtonType.OK, () => {
					PopupCover.Instance.Show("performanceSetting");
					PlayerPrefs.SetInt(GlobalSettings.KeyLowCapacityMode, 1);

					PopupManager.Instance.CreateBasicPopup("低負荷モードに設定しました", () => {
						PopupCover.Instance.Hide("performanceSetting");
					}, new BasicPopup.ButtonInfo[] {
						new BasicPopup.ButtonInfo(BasicPopup.ButtonType.OK, () => {
							PopupCover.Instance.Hide("performanceSetting");
							OnTapStart();
						}, true)
					});
				}, true)
			});
		}

		private void OnTapSnsLoginButton(UICommonButton button)
		{
			StartSNSLogin();
		}

		/// <summary>
		/// A created user gets the inquiry web view. Otherwise a mail is opened whose body holds
		/// the version label text, including any ID line, with subject and body escaped so line
		/// breaks become %0A.
		/// </summary>
		private void OnTapInquiryButton(UICommonButton button)
		{
			if (UserSettings.CreatedUser())
			{
				PopupManager.Instance.CreateWebView(GlobalSettings.ApiEndPointUrl + "/inquiry", null);
			}
			else
			{
				string body = "アプリバージョン：" + applicationVerText.text;
				string subject = "お問い合わせ";
				body = Uri.EscapeDataString(body);
				subject = Uri.EscapeDataString(subject);
				string url = string.Format("mailto:support@app.example?subject={0}&body={1}", subject, body);
				Application.OpenURL(url);
			}
		}
	}
}

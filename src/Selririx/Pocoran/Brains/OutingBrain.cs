/*
 * Connects the outing field scene to its server data, its Photon room and its field controllers.
 * EndOfInitialize reads the field and room ids from the scene parameters and fetches field init
 * info. It then joins the matching room, loads the field scene additively and merges tap and move
 * observables from several controllers into one stream of fsm event names. The handlers in the FSM
 * events region move the fsm on with SendEvent or return it to idle. They share tapedObjectKind,
 * so a later move-end can tell which follow-up event to send. EndOfReady then waits for task
 * objects and the room, sends the field enter request and emits OnOutingStart.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Selririx.Framework;
using Selririx.Pocoran.Controller;
using Selririx.Pocoran.Controllers;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Controllers.Outing;
using Selririx.Pocoran.Controllers.Quest;
using Selririx.Pocoran.Dao;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Managers.Outing;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Other;
using Selririx.Pocoran.Util;
using Selririx.Pocoran.Utils;

using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;
using DG.Tweening;

using SceneManager = Selririx.Pocoran.Managers.SceneManager;
using UnitySceneManager = UnityEngine.SceneManagement.SceneManager;
using AsyncOperation = UnityEngine.AsyncOperation;

namespace Selririx.Pocoran.Brains
{
	public class OutingBrain : BaseBrain<OutingBrain>
	{
		/// <summary>
		/// Emits this brain once, near the end of EndOfReady, after BGM, the enter request and the
		/// countdown are set up.
		/// </summary>
		private readonly Subject<OutingBrain> onOutingStart = new Subject<OutingBrain> ();

		public IObservable<OutingBrain> OnOutingStart { get { return this.onOutingStart; } }

		/// <summary>
		/// Shared stream of fsm event names built in EndOfInitialize or Initialize, and null before
		/// either runs. Publish().RefCount() makes every subscriber share one subscription to the
		/// merged sources, such as the fsm forwarder and the one-shot listener in OnPlayNonTask.
		/// </summary>
		public IObservable<string> OnFsmSendEventAsObserale { get; private set; }

		/// <summary>
		/// Gate used by nearly every tap observable, so taps that arrive while the fsm is in any
		/// state other than "Idle" are dropped.
		/// </summary>
		public bool IsIdle { get { return fsm.ActiveStateName == "Idle"; } }

		/// <summary>
		/// The common menu may also be tapped during the "PlayAthletic" state, not only in Idle.
		/// </summary>
		public bool CanTapMenu { get { return IsIdle || fsm.ActiveStateName == "PlayAthletic"; } }

		public long FieldId { get; set; }

		protected override bool IsShowInitializingPunyu { get { return true; } }

		protected override bool IsAutoDestroyTips { get { return false; } }

		/// <summary>
		/// Public access to the same field the tap handlers write, set here by the vote-object
		/// subscription.
		/// </summary>
		public TapObjectKind TapedObjectKind
		{
			get { return tapedObjectKind; }
			set { tapedObjectKind = value; }
		}

		/// <summary>
		/// Taken from the init info result and passed to PhotonManager.ConnectAndJoin.
		/// </summary>
		private string matchingRoomKey = string.Empty;

		private TapObjectKind tapedObjectKind;

		/// <summary>
		/// Stored by the vote tap subscription in EndOfInitialize just before "TAP_VOTE_OBJECT" is
		/// sent, so OnTapVoteObject can read its ContestId.
		/// </summary>
		private IVoteObjectController tapedVoteObject;

		/// <summary>
		/// Null when the scene parameters have no RoomId entry; handed to PhotonManager.Initialize
		/// before connecting.
		/// </summary>
		private string roomId;

		// お出かけ開始時のプレイヤーの位置
		public Vector3 startPosition;

		/// <summary>
		/// Controllers set on the component. InternalLoadAdditiveScene overwrites
		/// nonTaskObjectGroupController and decorationGroupController with what it finds in the
		/// loaded scene, even when that is null. It overwrites voteGroupController and
		/// viewObjectGroupController only when a SceneRootReferences was found.
		/// </summary>
		public TaskObjectGroupController taskObjectGroupController;
		public NonTaskObjectGroupController nonTaskObjectGroupController;
		public DecorationGroupController decorationGroupController;
		public RaidGroupController raidGroupController;
		public VoteGroupController voteGroupController;
		public ViewObjectGroupController viewObjectGroupController;
		public OutingShopController outingShopController;
		public GestureServiceController gestureServiceController;
		public TutorialNPCController tutorialNPCController;
		public TaskObjectBaseController tutorialApple;

		/// <summary>
		/// First SceneRootReferences found on a root object of the loaded field scene, or null;
		/// EndOfReady reads its BGM settings.
		/// </summary>
		private SceneRootReferences sceneRootReferences;

		/// <summary>
		/// Two phases, each skipped when already done. If the named scene has no path, the asset
		/// bundle is loaded and polled each frame until it emits. If the scene is not loaded, it is
		/// loaded additively, polled until isLoaded, and one more end of frame is awaited.
		/// </summary>
		public static IEnumerator LoadAdditiveScene(Field field, FieldInitInfo fieldInitInfo) {
			var sceneName = fieldInitInfo.SceneName;
			var sceneBundleId = fieldInitInfo.ForegroundSceneBundleId;
			var fieldScene = UnitySceneManager.GetSceneByName(sceneName);
			if (fieldScene.path == null)
			{
				Debug.Log("--- download " + sceneBundleId);
				bool isFieldSceneLoaded = false;
				// The subscription only flips the flag on emission; the WaitWhile below polls it
				// every frame.
				SingleAssetBundleManager.Instance.Load<UnityEngine.Object>(sceneBundleId).Subscribe(_ => { isFieldSceneLoaded = true; });
				yield return new WaitWhile(() => { return !isFieldSceneLoaded; });
				fieldScene = UnitySceneManager.GetSceneByName(sceneName);
			}
			// load additive scene.
			if (fieldScene.isLoaded == false)
			{
				Debug.Log("--- load " + sceneName);
				// Scene is a value type, so the wait re-fetches it by name each frame instead of
				// reading the copy taken before the load.
				UnitySceneManager.LoadScene(sceneName, UnityEngine.SceneManagement.LoadSceneMode.Additive);
				yield return new WaitWhile(() => { fieldScene = UnitySceneManager.GetSceneByName(sceneName); return fieldScene.isLoaded == false; });
				yield return new WaitForEndOfFrame();
			}
		}

		/// <summary>
		/// Callback wrapper over FieldInitDao. On success the result goes to onNext; on failure
		/// OnError runs and onNext is never called.
		/// </summary>
		void StartGetFieldInitInfo(Field field, Action<FieldInitInfoResult> onNext) {
			var fieldInitDao = new FieldInitDao();
			fieldInitDao.GetInitInfo (field.id,
			(initInfo) => {
				onNext.Invoke(initInfo);
			},
			(error) => {
				OnError(error);
			},
			() => {
			});
		}

		/// <summary>
		/// Loads the field scene and moves all of its roots into the base scene named "field". It
		/// then finds the map, non-task and decoration controllers, first through
		/// SceneRootReferences and then by searching the children of each root. The map is
		/// initialized, and the tutorial UI restrictions are applied when a tutorial condition
		/// holds.
		/// </summary>
		protected IEnumerator InternalLoadAdditiveScene(Field field, FieldInitInfo fieldInitInfo) {
			yield return LoadAdditiveScene(field, fieldInitInfo);
			// additive scene loaded.
			const string baseSceneName = "field";
			var fieldSceneName = fieldInitInfo.SceneName;
			var fieldScene = UnitySceneManager.GetSceneByName(fieldSceneName);
			var fieldBaseScene = UnitySceneManager.GetSceneByName(baseSceneName);
			// The root array is captured before the move and reused afterwards, because the moved
			// objects no longer belong to fieldScene.
			var fieldGameObjects = fieldScene.GetRootGameObjects();
			var fieldGameObjectsCnt = fieldGameObjects.Length;
			for(int i = 0; i < fieldGameObjectsCnt; i++)
			{
				UnitySceneManager.MoveGameObjectToScene(fieldGameObjects[i], fieldBaseScene);
			}
			// One frame passes after the move before components are looked up on the moved roots.
			yield return new WaitForEndOfFrame();
			for(int i = 0; i < fieldGameObjectsCnt; i++)
			{
				// The first root carrying SceneRootReferences wins; later roots are not checked.
				sceneRootReferences = fieldGameObjects[i].GetComponent<SceneRootReferences>();
				if(sceneRootReferences != null)
				{
					break;
				}
			}

			var nonTaskObjectGroupController = (NonTaskObjectGroupController)null;
			var fieldMapController = (FieldMapController)null;
			var decorationGroupController = (DecorationGroupController)null;
			if (sceneRootReferences != null)
			{
				nonTaskObjectGroupController = sceneRootReferences.nonTaskObjectGroupController;
				fieldMapController = sceneRootReferences.fieldMapController;
				decorationGroupController = sceneRootReferences.decorationGroupController;
				voteGroupController = sceneRootReferences.voteGroupController;
				viewObjectGroupController = sceneRootReferences.viewObjectGroupController;
			}

			// Fallback search: the roots are checked in order and the first controller found in
			// any root's children is used.
			if(nonTaskObjectGroupController == null)
			{
				for(int i = 0; i < fieldGameObjectsCnt; i++)
				{
					var obj = fieldGameObjects[i].GetComponentInChildren<NonTaskObjectGroupController>();
					if(obj != null)
					{
						nonTaskObjectGroupController = obj;
						break;
					}
				}
			}
			if(fieldMapController == null)
			{
				for(int i = 0; i < fieldGameObjectsCnt; i++)
				{
					var obj = fieldGameObjects[i].GetComponentInChildren<FieldMapController>();
					if(obj != null)
					{
						fieldMapController = obj;
						break;
					}
				}
			}
			if(decorationGroupController == null)
			{
				for(int i = 0; i < fieldGameObjectsCnt; i++)
				{
					var obj = fieldGameObjects[i].GetComponentInChildren<DecorationGroupController>();
					if(obj != null)
					{
						decorationGroupController = obj;
						break;
					}
				}
			}
			// Written even when null, because EndOfInitialize later calls Initialize on
			// nonTaskObjectGroupController.
			this.nonTaskObjectGroupController = nonTaskObjectGroupController;
			this.decorationGroupController = decorationGroupController;

			// InitializeMap receives the non-task controller found above and is skipped when no
			// map controller exists.
			if(fieldMapController != null)
			{
				yield return fieldMapController.InitializeMap(field.IdName, fieldInitInfo, nonTaskObjectGroupController);
			}

			var userStory = UserDataManager.Instance.GetStory(103);
			// Any one of three tutorial conditions hides objects tagged "HiddenInTutorial", the
			// diamond buy button and the left menu, and turns off the treasure notice.
			if (userStory.PackageId == 1030003 || Tutorial.IsNewFieldTutorial() || Tutorial.Is(101, -1, Tutorial.Operator.Equal)) {
				var hiddenObjects = GameObject.FindGameObjectsWithTag("HiddenInTutorial");
				for (int i = 0; i < hiddenObjects.Length; i++)
				{
					hiddenObjects[i].SetActive(false);
				}
				
				SingletonMonoBehaviour<Controllers.Common.Menu>.Instance.bottomMenu.btnTreasure.ShowNotice = false;
				SingletonMonoBehaviour<Controllers.Common.Menu>.Instance.topMenu.diamond.btnBuy.gameObject.SetActive(false);
				SingletonMonoBehaviour<Controllers.Common.Menu>.Instance.leftMenu.gameObject.SetActive(false);
				// The whole bottom menu is turned off first and a single button is turned back on.
				// Reversing the order would disable that button again.
				Tutorial.SetRaycastAndColor(false, SingletonMonoBehaviour<Controllers.Common.Menu>.Instance.bottomMenu.transform);
				// Under tutorial 101 at package 1010003 the shop button stays usable; otherwise
				// the treasure button does.
				if (Tutorial.Is(101, 1010003, Tutorial.Operator.Equal)) {
					Tutorial.SetRaycastAndColor(true, SingletonMonoBehaviour<Controllers.Common.Menu>.Instance.bottomMenu.btnShop.transform);
				} else {
					Tutorial.SetRaycastAndColor(true, SingletonMonoBehaviour<Controllers.Common.Menu>.Instance.bottomMenu.btnTreasure.transform);
				}
				// Replaces the camera movement bounds with fixed values while the tutorial
				// restrictions are active.
				UnityEngine.Camera.main.GetComponent<Selririx.Pocoran.Managers.CameraMoveManager>().UpdateMinMax(45f, -45f, 65f, -18f);
			}
		}

		/// <summary>
		/// Order matters. Read scene params, fetch init info, join the Photon room, load the
		/// additive scene, then wire the controllers that the load assigned, the player, raids,
		/// votes and gestures. The event stream is built only after every source controller exists.
		/// </summary>
		protected override IEnumerator EndOfInitialize() {
			// シーンの引数(PhotonUtil.PackSceneParameter)
			var sceneParam = SceneManager.Instance.currentScene.info;
			// Requires the scene parameters to hold FieldId as a boxed long; a missing key or
			// another boxed type throws.
			FieldId = (long)sceneParam[PhotonUtil.FieldId];
			roomId = sceneParam.ContainsKey(PhotonUtil.RoomId) ? (string)sceneParam[PhotonUtil.RoomId] : null;
			// お出かけ広場の共通メニュー. 押せるのは CanTapMenu の間
			SingletonMonoBehaviour<Controllers.Common.Menu>.Instance.Init(() => fsm.GoBusy(), () => fsm.GoIdle(), () => CanTapMenu);
			// field内のコントローラとモデルを接続する。
			var field = UserDataManager.Instance.Fields.FirstOrDefault (f => f.id == FieldId);

			// Filled by the init info callback; the WaitWhile below polls the flag once per frame.
			bool isInitInfo = false;
			FieldInitInfoResult initInfo = null;
			// フィールドのGetInitInfo更新待ち
			StartGetFieldInitInfo (field, (_initInfo) => {
				initInfo = _initInfo;
				isInitInfo = true;
			});
			// フィールドのGetInitInfo更新終了待ち
			yield return new WaitWhile(() => !isInitInfo);
			var sceneManager = SceneManager.Instance;
			// A temporary stack entry holding the field and init info stays pushed while the room
			// is joined and the scene loads, and is popped right after.
			sceneManager.stack.Push (new SceneManager.Scene { SceneName = "LoadAdditiveScene", sceneName = SceneManager.SceneName.Outing, info = new Dictionary<string, object>() {
				{ "field", field },
				{ "initInfo", initInfo },
			} });
			// マッチング中のアラート
			StartCoroutine(AlertManager.Instance.ShowAlert("マッチング中...", () => { return false; }, AlertManager.ShowAnchor.CenterBottom));
			// The matching key comes from the fresh init info, so it is read only after the wait
			// above.
			matchingRoomKey = initInfo.result.matchingRoomKey;
			// Initialize with the room id (possibly null) runs before ConnectAndJoin; the yield
			// waits until that observable completes.
			PhotonManager.Instance.Initialize(roomId);
			yield return PhotonManager.Instance.ConnectAndJoin(matchingRoomKey).ToYieldInstruction();
			// シーンのロード待ち
			yield return InternalLoadAdditiveScene(field, initInfo.result);
			sceneManager.stack.Pop();

			// お出かけ広場の表示・操作オンオフ、表示されているUIを終了する。
			if (UIScrollListController.Instance.contents.activeInHierarchy) {
				// Closes the scroll list only when its contents are visible in the hierarchy.
				UIScrollListController.Instance.OnTapCloseButton ();
			}
			// ぷにゅぅの依頼
			PunyuQuestController.Initialize();
			// With the auto flag set, the init info's auto-play display position is replaced
			// before the task objects load from it.
			if(PunyuQuestRecord.Instance.ThunksAutoFlag == true){
				initInfo.result.autoPlayInfo.displayPosition = PunyuQuestController.Instance.GetAutoPlayPos();
			}
			// Lost object ids are removed from the task group before Load, which follows below.
			foreach (var id in initInfo.result.responseLostFieldObjectIds)
				taskObjectGroupController.RemoveTaskObject (id);

			// フィールドオブジェクトのマスタと、シーンに置かれたお遊びオブジェクト
			OutingObjectMasterManager.Instance.Initialize();
			// Uses the controller assigned from the loaded scene; the master manager is
			// initialized on the line before.
			nonTaskObjectGroupController.Initialize();
			// Builds task objects from the server's mapped field objects.
			taskObjectGroupController.Load(initInfo.result.mappedFieldObjects);

			// プレイヤーキャラ作成
			var startPos = (PunyuQuestRecord.Instance.ThunksAutoFlag == false) ? startPosition : PunyuQuestController.Instance.GetAutoPlayPos();
			// The player starts at the inspector startPosition, or at the auto-play position when
			// the auto flag is set.
			SingletonMonoBehaviour<OutingPlayerManager>.Instance.Create(startPos);

			var raidBosses = initInfo.result.bosses;
			// Raid initialization is skipped for a null or empty boss array, but
			// OnTapRaidAsObservable below is still read from raidGroupController.
			if(raidBosses != null && raidBosses.Length > 0)
			{
				raidGroupController.Initialize(raidBosses);
			}

			// タスクオブジェクトをタップしたら...
			var onTapTaskObjectAsObservable = taskObjectGroupController.OnTapObjectAsObservable(obj => IsIdle).Select(_ => "TAP_TASK_OBJECT");

			// お出かけ広場内のオブジェクトをタップしたら
			var onTapNonTaskObjectAsObservable = nonTaskObjectGroupController.OnTapObjectAsObservable(obj => IsIdle).Select(_ => "TAP_NONTASK_OBJECT");

			// プレイヤーキャラをタップしたら...
			var onTapGreetingBalloonAsObservable = SingletonMonoBehaviour<OutingPlayerManager>.Instance.OnTapGreetingBalloonAsObservable(x => IsIdle).Select(_ => "TAP_GREET");

			// チュートリアルのキャラに挨拶したら...
			var onTapTutorialGreetingAsObservable = MerginData.Instance.OnShowGreetingBalloonTutorialAsObservable(x => IsIdle).Select (_ => "TAP_GREET");

			// 移動キャンセル
			var onMoveEndAsObservable = SingletonMonoBehaviour<OutingPlayerManager>.Instance.OnMoveEndAsObservable.Select(isMoved => isMoved ? "MOVE_END" : "MOVE_CANCEL");

			// フィールドをタップしたら...
			var onTapFieldAsObservable = SingletonMonoBehaviour<FieldMapController>.Instance.OnTapFieldAsObservable(a => IsIdle).Select (_ => "TAP_FIELD");

			// 回復ボタンをタップしたら...
			var onTapRecoveryButtonAsObservable = SingletonMonoBehaviour<RecastTimeManager>.Instance.OnTapPromoteButtonAsObservable.Where(_ => IsIdle).Select(_ => "TAP_RECOVERY_BUTTON");

			// レイドモンスターをタップしたら...
			var onTapRaidAsObservable = raidGroupController.OnTapRaidAsObservable(x => IsIdle).Select(_ => "TAP_RAID");

			// Eight sources merged into one name stream. Both greeting sources map to "TAP_GREET".
			// The move-end source is the only one not filtered by IsIdle and sends "MOVE_END" or
			// "MOVE_CANCEL" depending on whether the player moved.
			OnFsmSendEventAsObserale = Observable.Merge(
				onTapTaskObjectAsObservable,
				onTapNonTaskObjectAsObservable,
				onTapTutorialGreetingAsObservable,
				onTapGreetingBalloonAsObservable,
				onMoveEndAsObservable,
				onTapFieldAsObservable,
				onTapRecoveryButtonAsObservable,
				onTapRaidAsObservable
			).Publish().RefCount();

			// AddTo ends this forwarding subscription when the brain's gameObject is destroyed.
			OnFsmSendEventAsObserale.Subscribe (x => fsm.SendEvent (x)).AddTo (gameObject);


			// 投票投票タスク
			if(voteGroupController != null)
			{
				// Only set up when the loaded scene supplied a vote controller.
				voteGroupController.Initialize();
				voteGroupController.OnTapVoteObjectAsObservable()
				.Where(x => IsIdle)
				.Subscribe(x => 
				{
					// SetTapObject reports the tapped kind through its out parameter. The kind and
					// vote object are stored before the event is sent, so OnTapVoteObject sees
					// them.
					TapObjectKind objectKind;
					voteGroupController.SetTapObject(out objectKind);
					TapedObjectKind = objectKind;
					tapedVoteObject = x;
					fsm.SendEvent("TAP_VOTE_OBJECT");
				});
			}

			if(viewObjectGroupController != null)
			{
				// The view-object group drives the fsm only through these idle check, busy and
				// idle delegates.
				viewObjectGroupController.Initialize(
					() => PlayMakerExtensions.IsIdle(fsm),
					() => PlayMakerExtensions.GoBusy(fsm),
					() => PlayMakerExtensions.GoIdle(fsm));
			}

			// Gestures are tied to the created player and allowed only while IsIdle holds.
			gestureServiceController.Initialize(
				SingletonMonoBehaviour<OutingPlayerManager>.Instance.PlayerController,
				() => this.IsIdle);

			// タスクを始める意思がある
			SingletonMonoBehaviour<TaskObjectButtonManager>.Instance.OnSelectTaskObjectTypeButtonAsObservable
				.Subscribe(isJoin => fsm.SendEvent(isJoin ? "TASK_JOIN" : "TASK_START"));
		}

		/// <summary>
		/// Runs after initialization. It sets BGM, shows the entering alert and waits for the task
		/// objects and the Photon room. It then sends the enter request, starts the idle countdown
		/// outside tutorials and announces OnOutingStart.
		/// </summary>
		protected override IEnumerator EndOfReady () {
			if(StateLockChecker.Instance != null)
			{
				// StateLockChecker may be absent, so its "Ready" check is added only when an
				// instance exists.
				StateLockChecker.Instance.SetCheckStateAdd("Ready");
			}

			PreloadManagerRoot.Instance.DisableTipsManager(true, true);
			SoundManager eventBGM = null;

			// Event BGM comes from the scene's references, falling back to the inherited bgm;
			// without references no BGM is started here.
			if(sceneRootReferences != null)
			{
				eventBGM = sceneRootReferences.eventBGM;
				
				if(eventBGM == null)
				{
					eventBGM = bgm;
				}
				
				var audioName = eventBGM.audioName;
				
				SoundManager.CleaningPlayBgm(audioName, eventBGM);
			}

			// The entering alert's condition always returns false, so the alert stays until it is
			// hidden near the end of this method.
			StartCoroutine(AlertManager.Instance.ShowAlert("お出かけ広場へ入場中...", () => { return false; }, AlertManager.ShowAnchor.CenterTop));

			// Blocks until the task objects report initialized and PhotonNetwork reports being in
			// a room.
			yield return new WaitUntil(() => taskObjectGroupController.IsInit() && PhotonNetwork.inRoom);

			// イベント用BGM再生開始.
			var anotherBgm = sceneRootReferences != null ? sceneRootReferences.anotherPlayBgm : null;
			
			// An optional second BGM source is instantiated and placed at the three coordinates
			// from the scene references.
			if(anotherBgm != null){
				var iBgm = SoundManager.Instantiate(anotherBgm);
				iBgm.transform.position = new Vector3(sceneRootReferences.anotherPlayBgmX, sceneRootReferences.anotherPlayBgmY, sceneRootReferences.anotherPlayBgmZ);
				iBgm.Play();
			}

			// fieldenter 送信する。
			var fieldEnterDao = new FieldEnterDao ();
			fieldEnterDao.Enter(FieldId);
			// HideCountDown counts only while FieldWorker.Working is true.
			var hideCountDown = FieldWorker.Working && FieldWorker.HideCountDown;
			// The idle countdown is skipped during either tutorial check and when hideCountDown is
			// set; its condition is IsIdle.
			if (!Tutorial.IsNewFieldTutorial() && !Tutorial.Is(101, -1, Tutorial.Operator.Equal) && !hideCountDown)
			{
				// 待機中に操作がなければカウントダウンを出す
				SingletonMonoBehaviour<CountDownManager>.Instance.Inisialize(_ => IsIdle, null);
				SingletonMonoBehaviour<CountDownManager>.Instance.CountStart();
			}
			// Installs a camera condition that is true only while no PopupCover is showing.
			SingletonMonoBehaviour<CameraMoveManager>.Instance.term = () => PopupCover.Instance.IsShow == false;

			SingletonMonoBehaviour<OutingPlayerManager>.Instance.StartSwitchManekin();
			onOutingStart.OnNext (this);

			// マッチング中のアラート
			AlertManager.Instance.UpdateMessage("お出かけ広場に入りました");
			AlertManager.Instance.HideAlert(true);
			
			var gachaTutorial = UserDataManager.Instance.GetStory(103);
			// Story 103 at package 1030003 is moved to its last package id.
			// InternalLoadAdditiveScene read that same state earlier to apply its tutorial hiding,
			// before this change.
			if(gachaTutorial.PackageId == 1030003) {
				gachaTutorial.SetStoryPackageId(gachaTutorial.GetStory().LastPackageId);
			}
			
			yield break;
		}

		/// <summary>
		/// Repeats the controller wiring from EndOfInitialize for a given init info: task load,
		/// player creation, raids, a merged event stream of seven sources without the tutorial
		/// greeting, votes, view objects and gestures.
		/// </summary>
		void Initialize(FieldInitInfoResult fieldInitInfo) {
			taskObjectGroupController.Load(fieldInitInfo.result.mappedFieldObjects);

			// プレイヤーキャラ作成
			var startPos = (PunyuQuestRecord.Instance.ThunksAutoFlag == false) ? startPosition : PunyuQuestController.Instance.GetAutoPlayPos();
			SingletonMonoBehaviour<OutingPlayerManager>.Instance.Create(startPos);

			var raidBosses = fieldInitInfo.result.bosses;

			if(raidBosses != null && raidBosses.Length > 0)
			{
				raidGroupController.Initialize(raidBosses);
			}

			// タスクオブジェクトをタップしたら...
			var onTapTaskObjectAsObservable = taskObjectGroupController.OnTapObjectAsObservable(a => IsIdle).Select(_ => "TAP_TASK_OBJECT");

			// お出かけ広場内のオブジェクトをタップしたら
			var onTapNonTaskObjectAsObservable = nonTaskObjectGroupController.OnTapObjectAsObservable(a => IsIdle).Select(_ => "TAP_NONTASK_OBJECT");

			// プレイヤーキャラをタップしたら...
			var onTapGreetingBalloonAsObservable = SingletonMonoBehaviour<OutingPlayerManager>.Instance.OnTapGreetingBalloonAsObservable(x => IsIdle).Select( _ => "TAP_GREET");

			// 移動キャンセル
			var onMoveEndAsObservable = SingletonMonoBehaviour<OutingPlayerManager>.Instance.OnMoveEndAsObservable.Select(isMoved => isMoved ? "MOVE_END" : "MOVE_CANCEL");

			// フィールドをタップしたら...
			var onTapFieldAsObservable = SingletonMonoBehaviour<FieldMapController>.Instance.OnTapFieldAsObservable(a => IsIdle).Select (_ => "TAP_FIELD");

			// 回復ボタンをタップしたら...
			var onTapRecoveryButtonAsObservable = SingletonMonoBehaviour<RecastTimeManager>.Instance.OnTapPromoteButtonAsObservable.Where(_ => IsIdle).Select(_ => "TAP_RECOVERY_BUTTON");
			
			// レイドモンスターをタップしたら...
			var onTapRaidAsObservable = raidGroupController.OnTapRaidAsObservable(x => IsIdle).Select(_ => "TAP_RAID");

			OnFsmSendEventAsObserale = Observable.Merge (
				onTapTaskObjectAsObservable,
				onTapNonTaskObjectAsObservable,
				onTapGreetingBalloonAsObservable,
				onMoveEndAsObservable,
				onTapFieldAsObservable,
				onTapRecoveryButtonAsObservable,
				onTapRaidAsObservable
	       ).Publish().RefCount();

			OnFsmSendEventAsObserale.Subscribe (x => fsm.SendEvent (x)).AddTo (gameObject);


			// 投票投票タスク
			if(voteGroupController != null)
			{
				voteGroupController.Initialize();
				voteGroupController.OnTapVoteObjectAsObservable()
				.Where(x => IsIdle)
				.Subscribe(x => 
				{
					TapObjectKind objectKind;
					voteGroupController.SetTapObject(out objectKind);
					TapedObjectKind = objectKind;
					fsm.SendEvent("TAP_VOTE_OBJECT");
				});
			}

			if(viewObjectGroupController != null)
			{
				viewObjectGroupController.Initialize(
					() => PlayMakerExtensions.IsIdle(fsm),
					() => PlayMakerExtensions.GoBusy(fsm),
					() => PlayMakerExtensions.GoIdle(fsm));
			}

			gestureServiceController.Initialize(
				SingletonMonoBehaviour<OutingPlayerManager>.Instance.PlayerController,
				() => this.IsIdle);
		}

		/// <summary>
		/// ユーザーの現在のストーリーから、お出かけ広場で進行できるチュートリアルの演出と、入力できるボタンを更新する
		/// </summary>
		public void UpdateTutorial() {
			// Branches are checked in order and only the first match acts, so the tutorial 101
			// checks take precedence over story 104's package.
			var tutorialEnd_story = UserDataManager.Instance.GetStory(104);

			if (Tutorial.Is(101, 1010001, Tutorial.Operator.Equal))
			{
				tutorialApple.gameObject.SetActive(true);
			}
			else if (Tutorial.Is(101, 1010003, Tutorial.Operator.Equal))
			{
				// Swaps which bottom button accepts input: the shop gains raycasts and the
				// treasure button loses them.
				Tutorial.SetRaycastAndColor(true, SingletonMonoBehaviour<Controllers.Common.Menu>.Instance.bottomMenu.btnShop.transform);
				Tutorial.SetRaycastAndColor(false, SingletonMonoBehaviour<Controllers.Common.Menu>.Instance.bottomMenu.btnTreasure.transform);
			}
			else if (tutorialEnd_story.PackageId == 1040000)
			{				
				// At package 1040000 the quest controller is hidden and the tutorial NPC is shown.
				PunyuQuestController.Instance.gameObject.SetActive(false);
				tutorialNPCController.gameObject.SetActive(true);
			}
			else if (tutorialEnd_story.PackageId == 1040001)
			{
				tutorialApple.gameObject.SetActive (true);
				PunyuQuestController.Instance.gameObject.SetActive(false);
			}
			else if (tutorialEnd_story.PackageId == 1040002)
			{				
				// At package 1040002 the apple is hidden, the quest controller is shown and the
				// camera moves to its auto-play position.
				tutorialApple.gameObject.SetActive (false);
				PunyuQuestController.Instance.gameObject.SetActive(true);

				float playerBalloonX, playerBalloonY;
				var pos = PunyuQuestController.Instance.gameObject.transform.position;
				playerBalloonX = pos.x;
				playerBalloonY = PunyuQuestController.Instance.gameObject.transform.position.y;

				//プレイヤーへカメラ移動.
				SingletonMonoBehaviour<Selririx.Pocoran.Managers.CameraMoveManager>.Instance.Move(PunyuQuestController.Instance.GetAutoPlayPos(), 1f);
			}
		}

		#region FSMイベント

		/// <summary>
		/// Clears stopCameraMove, the same flag StopMoveCamera sets, so camera movement resumes
		/// whenever this handler runs.
		/// </summary>
		void OnIdle() {

			// ここで移動禁止解除をしているのは、
			// OnReadyでは、フィールドマップの生成前にアイドルになってしまい移動できるので...

			// カメラの動く禁止を解除

			SingletonMonoBehaviour<Selririx.Pocoran.Managers.CameraMoveManager>.Instance.stopCameraMove = false;

			if (Tutorial.IsNewFieldTutorial()) {
			}
		}


		void OnLoadScene () {
			// The current alert is hidden before the home transition message is shown.
			AlertManager.Instance.HideAlert (false);
			AlertManager.Instance.ShowAlert ("ホームに遷移します", false);
			PhotonNetwork.Disconnect();
			PunyuQuestController.Shutdown();
			// Disconnects Photon and shuts down the quest controller before loading the Room
			// scene, with a fade and a progress predicate that turns true above 0.89.
			SceneManager.Instance.Load(SceneManager.SceneName.Room, new Dictionary<string, object>(), SceneManager.SceneAnimation.FadeInOunt, progress => progress > 0.89f);
		}

		/// <summary>
		/// タスクをタップしたとき
		/// </summary>
		public void OnTapTaskObject () {
			if (Tutorial.IsNewFieldTutorial())
			{
				SingletonMonoBehaviour<TutorialFingerManager>.Instance.DestroyFingers();
			}

			// Recorded before any move so that OnMoveEnd sends "TASK" or "IDLE" based on this tap.
			tapedObjectKind = TapObjectKind.TaskObject;

			// When no move is needed the fsm goes straight to the next state. Otherwise it goes
			// idle while moving, and the later move-end event lets OnMoveEnd route by
			// tapedObjectKind.
			if (taskObjectGroupController.CheckMoveNotNecessary())
				PlayMakerExtensions.GoNext(fsm);
			else
			{
				PlayMakerExtensions.Idle(fsm);
				taskObjectGroupController.MoveToObject();
			}
		}

		/// <summary>
		/// お遊びタスクをタップした時
		/// </summary>
		public void OnTapNonTaskObject()
		{
			// Same pattern as a task tap: record the kind, go idle, then walk to the object.
			tapedObjectKind = TapObjectKind.NonTaskObject;
			
			PlayMakerExtensions.Idle(fsm);
			nonTaskObjectGroupController.MoveToObject();
		}

		void OnTapRecoveryButton() {
			// The recovery popup returns the fsm to idle through its callback.
			SingletonMonoBehaviour<RecastTimeManager>.Instance.ShowConfirmRecoveryPopup(() => PlayMakerExtensions.Idle(fsm));
		}

		/// <summary>
		/// フィールドをタップしたとき
		/// </summary>
		public void OnTapField () {
			// None makes OnMoveEnd fall to its default branch and return to idle after a plain
			// field move.
			tapedObjectKind = TapObjectKind.None;
			
			PlayMakerExtensions.Idle(fsm);
			SingletonMonoBehaviour<FieldMapController>.Instance.MoveToTapPosition();
		}

		/// <summary>
		/// 投票オブジェクトをタップしたとき. 閉じたらアイドルに戻る
		/// </summary>
		void OnTapVoteObject() {
			// Uses the vote object saved at tap time; closing the popup returns the fsm to idle.
			voteGroupController.ShowVoteScenePopup(tapedVoteObject.ContestId, () => PlayMakerExtensions.Idle(fsm));
		}

		private void OnTapRaid()
		{
			// Only records the kind and goes idle; OnMoveEnd sends "RAID" for it.
			tapedObjectKind = TapObjectKind.Raid;
			
			PlayMakerExtensions.Idle(fsm);

		}

		private void OnMoveEnd()
		{
			// Routes on the kind saved at tap time. For a task whose IsAchieved is true, a busy
			// alert is shown and the fsm returns to idle. A joinable task sends "TASK" and any
			// other "IDLE". Non-task objects send "NONTASK" only at a joinable point.
			switch(tapedObjectKind)
			{
				case TapObjectKind.GreetingBalloon:
					fsm.SendEvent("GREET");
					break;
				case TapObjectKind.NonTaskObject:
					if(nonTaskObjectGroupController.IsJoinablePoint())
					{
						fsm.SendEvent("NONTASK");
					}
					else
					{
						fsm.SendEvent("IDLE");
					}
					break;
				case TapObjectKind.TaskObject:
					if (taskObjectGroupController.IsAchieved())
					{
						AlertManager.Instance.ShowAlert("混み合っています", false);
						PlayMakerExtensions.Idle(fsm);
					}
					else
					{
						if (taskObjectGroupController.IsJoinablePoint())
							fsm.SendEvent("TASK");
						else
							fsm.SendEvent("IDLE");
					}
					break;

				case TapObjectKind.Raid:
					fsm.SendEvent("RAID");
					break;

				default:
					PlayMakerExtensions.Idle(fsm);
					break;
			}
		}


		private void OnMoveCancel()
		{
			// A cancelled move still completes a greeting; every other kind returns to idle.
			switch(tapedObjectKind)
			{
				case TapObjectKind.GreetingBalloon:
					fsm.SendEvent("GREET");
					break;
				default:
					PlayMakerExtensions.Idle(fsm);
					break;
			}
		}

		/// <summary>
		/// タスク開始の意思がある
		/// </summary>
		void OnStartTask () {
			// Success sends "GO_NEXT", failure "IDLE", and an error goes straight to idle.
			taskObjectGroupController.StartTaskAsObservable.Subscribe (
				isSuccess => fsm.SendEvent (isSuccess ? "GO_NEXT" : "IDLE"),
				ex => PlayMakerExtensions.Idle(fsm)
			);
		}

		/// <summary>
		/// タスク参加の意思がある
		/// </summary>
		void OnJoinTask () {
			taskObjectGroupController.JoinTaskAsObservable.Subscribe (
				isSuccess => fsm.SendEvent (isSuccess ? "GO_NEXT" : "IDLE"),
				ex => PlayMakerExtensions.Idle(fsm)
			);
		}

		/// <summary>
		/// タスクの条件(利用可否・消費・必要アイテム・コーデ)を確かめて、始めるか参加する
		/// </summary>
		void OnTask () {
			// ConfirmRequirement decides between joining and starting. Its second callback returns
			// the fsm to idle.
			taskObjectGroupController.ConfirmRequirement(
				isJoin => fsm.SendEvent (isJoin ? "TASK_JOIN" : "TASK_START"),
				() => PlayMakerExtensions.Idle(fsm));
		}

		/// <summary>
		/// タスク達成. 解決して報酬を受け取る
		/// </summary>
		void OnPositive () {
			// Success is reported first; TaskEnd then runs and returns to idle, with errors sent
			// to OnError.
			taskObjectGroupController.TaskSuccess (() => taskObjectGroupController.TaskEnd (() => PlayMakerExtensions.Idle(fsm), OnError));
		}

		/// <summary>
		/// タスク失敗
		/// </summary>
		void OnNegative () {
			// Same chain as OnPositive but reporting failure before TaskEnd.
			taskObjectGroupController.TaskFail (() => taskObjectGroupController.TaskEnd (() => PlayMakerExtensions.Idle(fsm), OnError));
		}

		/// <summary>
		/// タスクのプレイを開始する
		/// </summary>
		void OnPlayTask () {
			// タスク終了の結果
			var observable = taskObjectGroupController.OnFinishTaskAsObservable.Select (x => x.IsSuccess ? "POSITIVE" : "NEGATIVE");

			// キャンセルの場合
			var cancelObservable = taskObjectGroupController.OnCancelAsObservable ().Select (_ => "CANCEL");

			// 先に来たイベントのみFSMに送る
			Observable.Merge (observable, cancelObservable)
				.Take (1)
				.Subscribe (x => fsm.SendEvent (x));
		}

		/// <summary>
		/// The camera is frozen while the popup is open. cancelAction restarts it and advances the
		/// fsm, and it is used both as the popup's second argument and for the Cancel button. OK
		/// sends "POSITIVE" if the task is already achieved, else "CANCEL".
		/// </summary>
		void OnShowConfirmCancelPopup () {
			StopMoveCamera();
			Action cancelAction = () => {
				StartMoveCamera();
				PlayMakerExtensions.GoNext(fsm);
			};

			var message = "アクションを中止しますか？";
			if (taskObjectGroupController.HasRequiredItem ()) {
				// The extra warning line is appended only when the task has a required item.
				message += "\nアスレチックアイテムは、なくなります";
			}
			var popup = SingletonMonoBehaviour<PopupManager>.Instance.CreateBasicPopup (
				message, cancelAction,
				new BasicPopup.ButtonInfo (BasicPopup.ButtonType.OK_ORANGE,
				() => fsm.SendEvent (taskObjectGroupController.IsAchieved () ? "POSITIVE" : "CANCEL"), true),
				new BasicPopup.ButtonInfo (BasicPopup.ButtonType.CANCEL, cancelAction, true)
			);

			// A task that finishes while the popup is open closes it and sends the result. AddTo
			// ends this subscription once the popup's gameObject is destroyed.
			taskObjectGroupController.OnFinishTaskAsObservable.Subscribe (x => {
				popup.Close ();
				fsm.SendEvent (x.IsSuccess ? "POSITIVE" : "NEGATIVE");
			}).AddTo (popup.gameObject);
		}

		private void OnRaid()
		{
			// With no raid present the fsm simply returns to idle; otherwise TryAddCount's
			// callback does.
			if(raidGroupController.IsExist())
			{
				raidGroupController.TryAddCount(_ => PlayMakerExtensions.Idle(fsm));
			}
			else
			{
				PlayMakerExtensions.Idle(fsm);
			}
		}
		
		void OnPlayNonTask()
		{
			// The current object is captured before Participate; on a false result the fsm returns
			// to idle.
			var nonTaskObject = nonTaskObjectGroupController.CurrentObject;
			var result = nonTaskObjectGroupController.Participate();

			if(result == false)
			{
				PlayMakerExtensions.Idle(fsm);
				return;
			}

			// アイドル中断可能なアウティングやり直しタスクの場合
			if (nonTaskObject.Cancellation)
			{
				// 中断操作できるのは１度のみなのでFirstOrDefault() 使用する
				PlayMakerExtensions.Idle(fsm);

				// For a cancellable object the player goes idle at once. The next event of any
				// kind on the shared stream then calls BreakAway with the captured id, and
				// FirstOrDefault limits this to one call.
				OnFsmSendEventAsObserale.FirstOrDefault ().Subscribe (_ =>
				{
					// 中断ボタンなどの中断タイミングで、最後の終了報告が行われる
					nonTaskObjectGroupController.BreakAway (nonTaskObject.Id);
				});
			}
			else
			{
				// Otherwise the object's first finish notice returns the fsm to idle and calls
				// BreakAway with no id.
				nonTaskObject.OnFinishAsObservable.FirstOrDefault ().Subscribe (_ =>
				{
					// お遊びスケジュール、くじ、抽選　の正常終了はここを通る
					PlayMakerExtensions.Idle(fsm);
					nonTaskObjectGroupController.BreakAway ();
				});
			}
		}

		#endregion

		/// <summary>
		/// カメラの動きを止める
		/// </summary>
		void StopMoveCamera () {
			SingletonMonoBehaviour<CameraMoveManager>.Instance.stopCameraMove = true;
		}

		/// <summary>
		/// カメラの動きを通常に戻す
		/// </summary>
		void StartMoveCamera () {
			SingletonMonoBehaviour<CameraMoveManager>.Instance.stopCameraMove = false;
		}

		protected override void OnError (System.Exception error) {
			// The alert is hidden before the inherited error handling, so a matching or entering
			// alert left open by the coroutines is closed.
			AlertManager.Instance.HideAlert (false);
			base.OnError (error);
		}
	}
}

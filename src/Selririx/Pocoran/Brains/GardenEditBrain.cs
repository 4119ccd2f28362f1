/*
 * Sets up the garden edit scene. Awake gives the camera mover a condition that decides when
 * swiping is allowed. After initialization, the reset, remove and save buttons and the header's
 * exit are wired to the edit controller. Once ready, the grid, island blocks, garden items, dirty
 * soil and natural objects are built from the user's stored data. Garden items finish their
 * callback-driven setup before the dirty soil and natural objects are created.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using HutongGames.PlayMaker;
using UnityEngine;
using Selririx.Framework;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Controller;
using Selririx.Pocoran.Controllers;
using Selririx.Pocoran.Controllers.Island;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Utils;
using Selririx.Pocoran.Manager;

namespace Selririx.Pocoran.Brains
{
	public class GardenEditBrain : BaseBrain<GardenEditBrain>
	{
		// 島ブロックのコントローラー
		public IslandBaseParentController islandBaseParent;

		// お庭編集のコントローラー(お庭アイテムと島設置アイテム管理するクラス)
		public GardenGroupEditController gardenGroupEditController;

		public NaturalObjectGroupController naturalObjectGroupController;

		// BGMのマネージャー
		public SoundManager gardenBGM;

		public CameraMoveManager cameraMoveManager;

		public CommonHeader header;

		public UICommonButton resetButton;

		public UICommonButton removeButton;

		public UICommonButton saveButton;

		public UICommonButton exchangeButton;

		protected override void Awake ()
		{
			base.Awake ();
			// Swiping is allowed only when no popup is showing and the pointer lies above the
			// current container position.
			Func<bool> term = () => {
				// ポップアップ表示中はスワイプを無効にする
				if (PopupCover.Instance.IsShow) {
					return false;
				}

				// プレゼントボックスが開いていたら移動を無効
				var mousePos = Input.mousePosition;
				// Converts the pointer's pixel Y to a 1920-high reference scale so the comparison
				// holds at any resolution. For example, on a 960-pixel-high screen, y = 300
				// becomes 600.
				var posY = 1920f / Screen.height * mousePos.y;
				if (posY > GardenItemBrain.Instance.GetCurrentContainerPosition ()) {
					return true;
				}
				return false;
			};
			CameraMoveManager.Instance.term = term;
		}

		protected override IEnumerator EndOfInitialize()
		{
			cameraMoveManager.EventInit ();
			// Each handler passes this brain's fsm so the controller can drive the scene's state
			// machine.
			resetButton.onClick = btn => gardenGroupEditController.OnReset(btn, fsm);
			removeButton.onClick = btn => gardenGroupEditController.OnRemove(btn, fsm);
			saveButton.onClick = btn => gardenGroupEditController.OnSave(btn, fsm);
			header.Init(ExitEditMode, null);

			yield break;
		}

		protected override IEnumerator EndOfReady ()
		{
			InitGridField();
			// 島の配置取得
			List<UserIsland> userIslandList = ApplicationMonoBehaviour<UserDataManager>.Instance.GetIsland();

			// お庭配置取得
			List<UserGarden> userGarden = ApplicationMonoBehaviour<UserDataManager>.Instance.GetGarden();

			// アイテム進化ツリーの取得
			List<ItemEvolutionTree> trees = ApplicationMonoBehaviour<ServerMasterManager>.Instance.GetItemEvolutionTree();

			// 島ブロックの作成
			islandBaseParent.Initialize(userIslandList, false);

			Dictionary<long, FlowerBed> flowerBedMap = ApplicationMonoBehaviour<UserDataManager>.Instance.GetFlowerBedMap();

			bool gardenIsInit = false;
			// お庭アイテムの作成
			gardenGroupEditController.usersFlowerBedMap = flowerBedMap;
			// The flower bed map is assigned before Init is called. Init's completion callback
			// raises the flag that the next line waits on.
			gardenGroupEditController.Init(userGarden, () => gardenIsInit = true);
			// Suspends this coroutine until garden items report completion, so the later steps run
			// after them.
			yield return new WaitUntil(() => gardenIsInit);

			// きたない土の作成
			KadanManager.Instance.Initialzie();

			// 自然物アイテムの作成
			List<UserIslandNaturalObject> userIslandNaturalObjectList = ApplicationMonoBehaviour<UserDataManager>.Instance.GetGardenNaturalObjects();
			naturalObjectGroupController.Initialize(userIslandNaturalObjectList, userIslandList, false);

			Debug.LogWarning("EndofInitReady is end");

			if (Tutorial.IsNewFieldTutorial ()) {
				UserStoryModel model = ApplicationMonoBehaviour<UserDataManager>.Instance.GetStory (104L);
				// The tutorial story is requested only for this package of story 104, and only two
				// seconds after setup.
				if (model.PackageId == 1040004L) {
					CoroutineCommon.WaitForSeconds (2f, () => {
						ApplicationMonoBehaviour<TutorialStoryManager>.Instance.ReceiveNormalStoryKey ("tutorial:garden_edit", null);
					});
				}
			}
		}

		public void ExitEditMode()
		{
			// Marks the fsm busy so nothing else can be touched, then loads the Garden scene with
			// no parameters.
			Debug.Log("ExitEditMode");
			// 他の画面をタッチ出来ないようにする。
			PlayMakerExtensions.GoBusy(fsm);
			// お庭画面に戻る
			ApplicationMonoBehaviour<SceneManager>.Instance.Load(SceneManager.SceneName.Garden, new Dictionary<string, object>());
		}

		private void InitGridField()
		{
			// The grid spans 100 by 100 cells starting at (-50, -50), which centres it on the
			// origin, and is 14 cells high.
			FieldRange range = new FieldRange();
			range.originX = -50;
			range.originY = -50;
			range.depth = 100;
			range.width = 100;
			range.height = 14;

			GridState state = new GridState (true, true, true);
			SingletonMonoBehaviour<GridManager>.Instance.Initialize(range, state);
		}
	}
}

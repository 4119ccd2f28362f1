using System;
using System.Collections.Generic;
using HutongGames.PlayMaker;
using UnityEngine;
using System.Collections;

using Selririx.Framework;
using Selririx.Pocoran.Controllers.Island;
using Selririx.Pocoran.Controller;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Utils;
using Selririx.Pocoran.Controllers;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;

namespace Selririx.Pocoran.Brains
{
	public class OtherGardenBrain : BaseBrain<OtherGardenBrain>
	{
		// 島ブロックのコントローラー
		public IslandBaseParentController islandBaseParent;

		// お庭のコントローラー(お庭アイテムと島設置アイテム管理するクラス)
		public GardenGroupController gardenGroupController;

		public OtherGardenHostPlayer otherGardenHostPlayer;

		public WateringController wateringController;

		public NaturalObjectGroupController naturalObjectGroupController;

		public VisitorGroupController visitorGroupController;

		// 他キャラのコントローラー
		public GardenPlayerController gardenPlayer;

		public RoomMenuePatrol btnPatrol;

		public ResourceGainCapacityMenu gainCapacityPrefab;

		private ResourceGainCapacityMenu gainCapacity;

		// ここから初期化時に受け取ったデータを格納する変数
		// 遷移先画面からの情報受けとる用辞書
		private Dictionary<string, object> sceneParams;

		// ホストユーザーのIDを受けとる
		private long hostUserId;

		// ホストユーザーのIslandデータを受けとる
		private List<UserIsland> userIslands;

		// ホストユーザの自然物データを受けとる
		private List<UserIslandNaturalObject> userIslandNaturalObjects;

		// ホストユーザのGardenデータを受けとる
		private List<UserGarden> userGardens;

		// その他のユーザー情報を受けとる
		private OtherUserInformation otherUserInformation;

		// 株の情報を受けとる
		private List<UserVisit> userVisits;

		// フラワーベッドの情報を受けとる
		private Dictionary<long, FlowerBed> usersFlowerBedMap;

		// 交流済みかどうか
		private bool isWatered = false;

		// 水やりを自動でするかどうか
		private bool isAutoWaterning = false;

		// ここまで遷移取得用

		protected override bool IsAutoDestroyTips {
			get {
				return false;
			}
		}

		protected override void Awake()
		{
			base.Awake ();

			// 遷移元から渡された情報を確実に受けとる
			if (ApplicationMonoBehaviour<SceneManager>.Instance.currentScene != null
				&& ApplicationMonoBehaviour<SceneManager>.Instance.currentScene.info != null)
			{
				sceneParams = ApplicationMonoBehaviour<SceneManager>.Instance.currentScene.info;
			}

			// ホストユーザーIDを取得
			hostUserId = (long)sceneParams["hostUserId"];

			// 島配置情報の取得
			userIslands = sceneParams["userIslands"] as List<UserIsland>;

			// 自然物配置情報の取得
			userIslandNaturalObjects = sceneParams["userIslandNaturalObjects"] as List<UserIslandNaturalObject>;

			// ホストユーザの庭情報を受け取る
			userGardens = sceneParams["userGardens"] as List<UserGarden>;

			// その他のユーザー情報を受けとる
			otherUserInformation = sceneParams["otherUserInformation"] as OtherUserInformation;

			// 株の情報を受けとる
			userVisits = sceneParams["userVisits"] as List<UserVisit>;

			// フラワーベッドの情報を受けとる
			usersFlowerBedMap = sceneParams["usersFlowerBedMap"] as Dictionary<long, FlowerBed>;

			isAutoWaterning = sceneParams.GetString ("watering", string.Empty) == "true";
		}

		protected override IEnumerator EndOfInitialize()
		{
			yield break;
		}

		protected override IEnumerator EndOfReady ()
		{
			InitGridField();
			// 島の配置取得
			List<UserIsland> userIslandList = userIslands;
			// 自然物の配置取得
			naturalObjectGroupController.Initialize(userIslandNaturalObjects, userIslandList, true);
			Dictionary<long, FlowerBed> flowerBedMap = usersFlowerBedMap;
			yield return new WaitForNormalTutorial ();

			Debug.LogWarningFormat("Load GardemEdit Tutorial from OtherGardenBrain: {0}", Tutorial.GetScenarios ());
			gardenGroupController.OwnerUserId = hostUserId;
			gardenGroupController.Initialize(userGardens, flowerBedMap);

			// 島ブロックの作成
			islandBaseParent.Initialize(userIslandList, true);

			// きたない土の作成
			KadanManager.Instance.Initialzie();
			KadanManager.Instance.InitializeOther(new List<FlowerBed>(flowerBedMap.Values));

			#if !UNITY_EDITOR
			for (int i = 0; i < gardenGroupController.transform.childCount; i++) {
				gardenGroupController.transform.GetChild (i).gameObject.SetActive (false);
			}
			for (int i = 0; i < gardenGroupController.transform.childCount; i++) {
				gardenGroupController.transform.GetChild (i).gameObject.SetActive (true);
			}
			#endif

			userVisits = userVisits.FindAll(m => m.ReceiveFlg == 0);
			if(userVisits.Count > 0) {
				otherUserInformation.isVisited = true;
			} else {
				otherUserInformation.isVisited = false;
			}

			gainCapacity = Instantiate(gainCapacityPrefab, transform);
			gainCapacity.wateringButton.SetAction(button => Watering());
			gainCapacity.Check();

			if (isAutoWaterning) {
				Watering ();
			}
		}

		private void Watering(System.Action onAnimationCompleted = null) {
			if (isWatered) {
				AlertManager.Instance.ShowAlert (AlertManager.AlertMessage.WATERED, false);
			} else {
				wateringController.Watering (hostUserId, () =>
					{
						gainCapacity.AddWatering (otherUserInformation.IsFriend);
						isWatered = true;
					}, 
					onAnimationCompleted);
			}
		}

		private void InitGridField()
		{
			FieldRange range = new FieldRange();
			range.originX = -50;
			range.originY = -50;
			range.depth = 100;
			range.width = 100;
			range.height = 14;

			GridState state = new GridState (true, true, true);
			SingletonMonoBehaviour<GridManager>.Instance.Initialize (range, state);
		}

		private void SpineReApply() {
		}

	}
}

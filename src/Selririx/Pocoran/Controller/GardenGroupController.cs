/*
 * Lays out garden grid items in the normal, non-edit garden scenes. Initialize stores the flower
 * beds, keyed by owned item id, and then calls Init with the garden items. Create adds behaviour
 * for two item types: a house gets room navigation through GardenToRoom, and a flower bed gets its
 * Kadan set up from the stored map. Both setups run as coroutines that wait until the needed
 * component is present on the created object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UniLinq;
using Selririx.Framework;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Util;
using Selririx.Pocoran.Utils;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Controllers;
using System.IO;
using Selririx.Pocoran.Controllers.Island;

namespace Selririx.Pocoran.Controller
{
    public class GardenGroupController : GridItemGroupController<UserGarden>
    {
        /// <summary>
        /// ユーザーの花壇を管理しているマップ { key:ownedItemId, value:関連付いたFlowerBedModel }
        /// </summary>
		public Dictionary<long, FlowerBed> usersFlowerBedMap;

        /// <summary>
        /// True only in the player's own Garden scene, not when visiting another player's garden.
        /// </summary>
        public override bool IsMySelf
        {
            get
            {
                return ColomeUtil.IsScene(SceneManager.SceneName.Garden);
            }
        }

        protected override bool IsShowNavi
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// 花壇の情報を受け取ってから、お庭アイテムを並べる
        /// </summary>
        public void Initialize(List<UserGarden> userGardens, Dictionary<long, FlowerBed> flowerBedMap)
        {
            // The map is stored before Init, because the flower-bed coroutines read it.
            usersFlowerBedMap = flowerBedMap;
            Init(userGardens, null, null);
        }

		#region LoadEditScene

		/// <summary>
		/// The territoryId sent to the edit scene is the smallest territory the user owns, not the
		/// one the item stands on.
		/// </summary>
		public override void LoadEditScene(Selririx.Pocoran.Controllers.GridItemController gridItemController)
		{
            var gridItem = gridItemController.gridItem;
            var territoryId = gridItem.territoryId;

            var farmId = gridItem.ownedIdentifiedItemId;
			var gardenItemId = gridItem.itemId;
			var param = new Dictionary<string, object>();
            param["territoryId"] = GetDefaultTerritoryId();
            param["id"] = farmId;
			param["itemId"] = gardenItemId;
			ApplicationMonoBehaviour<SceneManager>.Instance.Load(SceneManager.SceneName.GardenEdit, param);
		}

		#endregion

        #region Create

        public override Selririx.Pocoran.Controllers.GridItemController Create(UserGarden userGarden, Func<bool> editStartFunction)
        {
            var controller = base.Create(userGarden, editStartFunction);

            var models = userGarden.GetMaster();
            if (models.IsHouse())
            {
                // Items whose master is a house or flower bed are expected to get a
                // GardenController from base.Create; the cast throws otherwise.
                var gardenController = (GardenController)controller;
                this.StartCoroutine(SetHouseBehavior(gardenController));
            }
            if (models.IsFlowerBed())
            {
                var gardenController = (GardenController)controller;
                StartCoroutine(SetKadanBehavior(gardenController));
            }
            return controller;
        }

		#endregion

		#region Behaviors

		private IEnumerator SetHouseBehavior(GardenController gardenInstance)
		{
			// WaitUntil checks every frame until GardenToRoom is attached.
			yield return new UnityEngine.WaitUntil(() => gardenInstance.GetComponent<GardenToRoom>() != null);

            var gardenToRoom = gardenInstance.GetComponent<GardenToRoom>();
			// In another player's garden the house leads to that owner's room; in every other
			// scene it leads to the player's own room.
			if (ApplicationMonoBehaviour<SceneManager>.Instance.currentScene != null && ApplicationMonoBehaviour<SceneManager>.Instance.currentScene.SceneName == SceneManager.SceneName.OtherGarden.ToString())
            {
                gardenToRoom.GoOther(this.OwnerUserId);
            }
            else
            {
				gardenToRoom.GoOwn();
            }
		}

		private IEnumerator SetKadanBehavior(GardenController gardenInstance)
		{
			// The Kadan may sit on a child object, so the search includes children.
			yield return new UnityEngine.WaitUntil(() => gardenInstance.GetComponentInChildren<Kadan>() != null);

			var kadan = gardenInstance.GetComponentInChildren<Kadan>();

			// 対象花壇の初期化
			if (usersFlowerBedMap.ContainsKey(gardenInstance.gridItem.ownedIdentifiedItemId))
			{
				var flowerBed = usersFlowerBedMap[gardenInstance.gridItem.ownedIdentifiedItemId];

				kadan.Initialize(flowerBed);
			}
            else
            {
                // A bed with no stored data gets an empty FlowerBed: seedId 0, status nothing, no
                // deadline.
                var flowerBed = new FlowerBed();
				flowerBed.ownedIdentifiedItemId = gardenInstance.gridItem.ownedIdentifiedItemId;
				flowerBed.seedId = 0;
				flowerBed.growingStatus = Kadan.NOTHING;
				flowerBed.EstimatedAt = System.DateTime.MaxValue;

                // Storing the new entry means later lookups for this bed find the same object.
                usersFlowerBedMap[gardenInstance.gridItem.ownedIdentifiedItemId] = flowerBed;

                kadan.Initialize(flowerBed);
			}
		}
        #endregion

        #region GetData

        // ユーザーの持つ家庭情報で、初期島番号最小(通常は島1)を取得
        private long GetDefaultTerritoryId()
        {
            // 現在持っている島のリストを取得
            List<UserIsland> userIslands = ApplicationMonoBehaviour<UserDataManager>.Instance.GetIsland();
            // 島IDの最小値を取得（通常の初期の場合、島IDは1）
            return userIslands.Min(i => i.territoryId);
        }

        #endregion

    }
}

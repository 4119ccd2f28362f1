/*
 * Edit-mode counterpart for garden items. It finds a free spot for new items by searching around
 * islands nearest the camera, and it swaps the house when a new one comes from the shop. Save
 * either writes the layout to a JSON file or stores it in the local database and sends it to the
 * server. Flower beds get their Kadan set up only when the map already holds their data; no empty
 * entry is created here.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using JsonFx.Json;
using Selririx.Framework;
using Selririx.Pocoran.Brains;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Utils;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Dao;
using Selririx.Pocoran.Manager;
using UnityEngine.Events;
using System.IO;
using Selririx.Pocoran.Controllers.Island;
using Selririx.Pocoran.Controllers;
using UnityEngine.UI;
using Selririx.Pocoran.Controllers.Common;

namespace Selririx.Pocoran.Controller
{
    public class GardenGroupEditController : GridItemGroupEditController<UserGarden>
    {
        // 設置中の家
        [HideInInspector]
		public GardenController house;

        // ユーザーの持つ花壇のマップ
		public Dictionary<long, FlowerBed> usersFlowerBedMap;

        /// <summary>
        /// Any value above 0 makes Save write the layout to a JSON file named after this number
        /// instead of saving to the database and server.
        /// </summary>
        public int jsonCreateMode;

		#region Editable Information 編集可能なオブジェクトを表示するのに必要な情報

		/// <summary>
		/// カメラに近い島から順に設置可能な位置を探す
		/// </summary>
		public override Nullable<IsometricPosition> FindPutablePosition(ItemTerritoryModel territoryModel, ItemModelTerritory master)
		{
            // The camera's world position is converted to isometric coordinates so it can be
            // compared with island positions.
            var cameraIsoPos = IsometricUtil.WorldToIsometricPoint(Camera.main.transform.position);

            var islands = ApplicationMonoBehaviour<UserDataManager>.Instance.GetIsland();

            // Islands are tried nearest first, by distance from the camera's isometric point.
            var startPositions = islands.Select(x => x.GetPosition()).OrderBy(x => (x - cameraIsoPos).Distance);

            // Each search covers half an island unit around the island's position.
            var halfUnitSize = IslandBaseParentController.ISLAND_UNIT_SIZE / 2;

            var positionCount = startPositions.Count();

            foreach (var iso in startPositions)
            {
                // The first island with a free spot wins; if none has one, the result is null.
                var result = SingletonMonoBehaviour<GridManager>.Instance.SearchPutablePosition(territoryModel, iso, halfUnitSize);
                if (result.HasValue) return result;
            }

            return null;            
        }

        public override void Refresh()
        {
            // 編集可能なオブジェクトの再検索
            SingletonMonoBehaviour<GardenItemBrain>.Instance.Refresh();
        }

        public override long GetDefaultTerritoryId()
        {
            // 現在持っている島のリストを取得
            List<UserIsland> userIslands = ApplicationMonoBehaviour<UserDataManager>.Instance.GetIsland();
            // 島IDの最小値を取得（通常の初期の場合、島IDは1）
            return userIslands.Min(i => i.territoryId);
        }

		#endregion

		#region Save

        public override void Save(Action onNext, Action<Exception> onError)
        {
            var json = default(string);
            var dir = default(string);
            if (jsonCreateMode > 0)
            {
                // For example, jsonCreateMode 3 writes the current items to
                // Text/ModelGarden/garden3.json under the data path, creating the folder if
                // needed.
                json = JsonWriter.Serialize(this.currentItems);
                dir = Application.dataPath + "/Text/ModelGarden";
                if (!Directory.Exists(dir)) 
                {
                    Directory.CreateDirectory(dir);
                }
                dir = dir + "/garden" + jsonCreateMode + ".json";
                File.WriteAllText(dir, json);
                Debug.Log("CreateText");
                onNext();
            }
            else
            {
                var serverModel = currentItems.Cast<UserGarden>().ToList();
                Debug.LogWarning("Save On SQLite For GardenItems : " + serverModel.Count());
                var farms = this.currentItems.Cast<UserGarden>();
                // All stored UserGarden rows are deleted and then replaced with the current items,
                // so the table holds exactly the edited layout.
                ApplicationMonoBehaviour<Rdb>.Instance.DeleteAll<UserGarden>();
                ApplicationMonoBehaviour<Rdb>.Instance.InsertDataAll<UserGarden>(serverModel);
                // onNext runs right after the local save, without waiting for the server request.
                onNext();
                var updateDao = new UserGardenUpdateDao();
                // The server request reports failures through onError; its success callback does
                // nothing.
                updateDao.Request(this.GetDefaultTerritoryId(), this.currentItems.Cast<UserGarden>().ToArray(), _ => { }, onError);
            }
        }
		#endregion

		#region Get Infomation

        public override List<UserGarden> GetGridItems()
        {
            Debug.LogWarning("GetGridItems -> GetGarden");
            return ApplicationMonoBehaviour<UserDataManager>.Instance.GetGarden();
        }

        /// <summary>
        /// Only house items are returned for rebuilding.
        /// </summary>
        public override List<UserGarden> GetRebuildList()
        {
			var result = new List<UserGarden>();

			foreach (var c in currentItems)
			{
				if (c.GetMaster().IsHouse()) result.Add(c);

			}
			return result;
        }
		#endregion

		#region Event

		// 島編集モードを終了
		public override void ExistEdit()
		{
			SingletonMonoBehaviour<GardenEditBrain>.Instance.ExitEditMode();
		}

        #endregion

        #region ArrangeItems

        //// Shop画面からアイテムを受け取った際には呼び出してください。
        public override void CreateFromShop(long ownedIdentifiedItemId, ItemModelTerritory master)
		{
			// アイテムが家なら入れ替えて設置
			if (master.IsHouse())
			{
				Debug.LogWarning("create 1");
				// A house from the shop replaces the current one; any other item is placed as a
				// new item.
				ChangeHouse(ownedIdentifiedItemId, master);
			}
			else
			{
				Debug.LogWarning("create 2");
				NewCreate(ownedIdentifiedItemId, master);
			}
		}

        /// <summary>
        /// インスタントオブジェクトの生成
        /// </summary>
        public override GridItemController Create(UserGarden gridItem, bool selected = false, Action<UserGarden> onComplete = null)
        {
            //生成時の挙動
            var itemMaster = gridItem.GetMaster();
            var controller = base.Create(gridItem, selected, onComplete);
            if (itemMaster.IsHouse())
            {
                // The house is kept so ChangeHouse can find and replace it.
                house = (GardenController)controller;
            }
            if (itemMaster.IsFlowerBed())
            {
                var gardenController = (GardenController)controller;
                StartCoroutine(SetKadanBehavior(gardenController));
            }
            return controller;
        }

		public void ChangeHouse(long ownedItemId, ItemModelTerritory master)
		{
			var oldHouse = house;
			// With no house placed yet, the new house is placed like any other new item.
			if (oldHouse == null)
			{
				NewCreate(ownedItemId, master);
                SingletonMonoBehaviour<GardenItemBrain>.Instance.Refresh();
				return;
			}

			//  古い家を削除
			var oldHouseItem = (UserGarden)oldHouse.gridItem;
			// The old house's grid tiles are freed, and the house is removed from the tracked ids
			// and items before its object is destroyed.
			oldHouse.gridTile.Off();
			var territoryId = oldHouseItem.territoryId;
			arrangeItemIds.Remove(oldHouseItem.ownedIdentifiedItemId);
			currentItems.Remove(oldHouseItem);
			UnityEngine.Object.Destroy(oldHouse.gameObject);

			// 新規の家を設置
			var gardenItem = new UserGarden();
            gardenItem.ownedIdentifiedItemId = ownedItemId;
            gardenItem.itemId = master.GetItemId();
            // The new house takes the old one's position, rotation and territory.
            gardenItem.x = oldHouseItem.x;
			gardenItem.y = oldHouseItem.y;
			gardenItem.z = oldHouseItem.z;
			gardenItem.rotation = oldHouseItem.rotation;
			gardenItem.territoryId = territoryId;

            currentItems.Add(gardenItem);
            arrangeItemIds.AddIfNotExists(gardenItem.ownedIdentifiedItemId);

            // The new house is created already selected, and the brain is refreshed so it is
            // searched again as editable.
            Create(gardenItem, true);
            SingletonMonoBehaviour<GardenItemBrain>.Instance.Refresh();

		}

		#endregion
		#region Behaviors
		private IEnumerator SetKadanBehavior(GardenController gardenInstance)
		{
			yield return new UnityEngine.WaitUntil(() => gardenInstance.GetComponentInChildren<Kadan>() != null);

			var kadan = gardenInstance.GetComponentInChildren<Kadan>();

			// 対象花壇の初期化
			if (usersFlowerBedMap.ContainsKey(gardenInstance.gridItem.ownedIdentifiedItemId))
			{
				var flowerBed = usersFlowerBedMap[gardenInstance.gridItem.ownedIdentifiedItemId];

				kadan.Initialize(flowerBed);

			}

		}

		#endregion
    }
}

/*
 * Provides two grid-item group controllers for room interiors, one for showing a room and one for
 * editing it. Both send room-base items to a single RoomBaseController created on first use rather
 * than building grid controllers for them. Both also keep the door's controller in door, so
 * coroutines can wait for components under it. The viewing side chains visitor setup into door
 * behavior. The editing side swaps doors and room bases in place, and saves either to a local JSON
 * file or to the local database and the server.
 */
using System;
using System.Linq;
using System.Collections;
using Selririx.Framework;
using Selririx.Pocoran.Brains;
using Selririx.Pocoran.Controllers;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Util;
using Selririx.Pocoran.Utils;
using UnityEngine;
using System.Collections.Generic;
using Selririx.Pocoran.Dao;
using Selririx.Pocoran.Model;

namespace Selririx.Pocoran.Controller
{
	public class InteriorGroupController : GridItemGroupController<UserRoom>
	{
		public SoundManager interphone;
		public InteriorController door;
		public RoomBaseController prefabRoomBase;
		private RoomBaseController roomBaseController;

		/// <summary>
		/// True only while the current scene is the Room scene.
		/// </summary>
		public override bool IsMySelf
		{
			get
			{
				return ColomeUtil.IsScene(SceneManager.SceneName.Room);
			}
		}

		/// <summary>
		/// Passes the item's territory ID, owned identified item ID and item ID to the RoomEdit
		/// scene under the keys "territoryId", "id" and "itemId".
		/// </summary>
		public override void LoadEditScene(GridItemController gridItemController)
		{
			var userRoom = gridItemController.gridItem;
			var territoryId = userRoom.territoryId;
			var ownedIdentifiedItemId = userRoom.ownedIdentifiedItemId;
			var itemId = userRoom.itemId;
			var data = new Dictionary<string, object>();
			data["territoryId"] = territoryId;
			data["id"] = ownedIdentifiedItemId;
			data["itemId"] = itemId;
			ApplicationMonoBehaviour<SceneManager>.Instance.Load(SceneManager.SceneName.RoomEdit, data);
		}

		/// <summary>
		/// Room-base items are forwarded to the shared RoomBaseController and the method returns
		/// null, so callers must accept a null result. A door's controller is stored in door before
		/// the close coroutine starts, because that coroutine reads door.
		/// </summary>
		public override GridItemController Create(UserRoom userRoom, Func<bool> editStartFunction)
		{
			// RoomBase
			if (userRoom.GetMaster().IsRoomBase()) {
				if (roomBaseController == null) {
					roomBaseController = Instantiate(prefabRoomBase);
				}
				roomBaseController.Initialize(new UserRoom[] { userRoom });
				return null;
			}

			var interiorController = base.Create(userRoom, editStartFunction);

			if (userRoom.GetMaster().IsDoor()) {
				door = ( InteriorController ) interiorController;
				StartCoroutine(InnerDoorClose());
			}
			
			return interiorController;
		}
		
		/// <summary>
		/// Suspends, checking every frame, until a SkeletonAnimation exists somewhere under the
		/// door.
		/// </summary>
		private IEnumerator InnerDoorClose()
		{
			// SkeletonAnimationが生成されるのを待つ
			yield return new WaitUntil(() => door.gameObject.GetComponentInChildren<SkeletonAnimation>() != null);
			
			var sk = door.gameObject.GetComponentInChildren<SkeletonAnimation>();
		}

		public void SetDoorBehavior()
		{
			StartCoroutine(InnerSetDoorBehavior());
		}

		/// <summary>
		/// Waits for a RoomToGarden under the door. In the OtherRoom scene it calls GoOther with
		/// the room owner's ID; in any other scene, or with no current scene, it calls GoOwn. door
		/// must already be set, because the wait predicate reads it directly.
		/// </summary>
		private IEnumerator InnerSetDoorBehavior()
		{
			yield return new WaitUntil(() => door.GetComponentInChildren<RoomToGarden>() != null);
			var roomToGarden = door.GetComponentInChildren<RoomToGarden>();
			if (ApplicationMonoBehaviour<SceneManager>.Instance.currentScene != null
			    && ApplicationMonoBehaviour<SceneManager>.Instance.currentScene.SceneName == SceneManager.SceneName.OtherRoom.ToString()) {
				roomToGarden.GoOther(OwnerUserId);
			} else {
				roomToGarden.GoOwn();
			}
		}

		public void SetVisitorBehavior()
		{
			StartCoroutine(InnerSetVisitorBehavior());
		}

		/// <summary>
		/// Waits first for Create to assign door and then for a UserVisitGroupController under it.
		/// The visit group gets the interphone, and its initialize callback triggers
		/// SetDoorBehavior.
		/// </summary>
		private IEnumerator InnerSetVisitorBehavior()
		{
			yield return new WaitUntil(() => door != null);
			yield return new WaitUntil(() => door.GetComponentInChildren<UserVisitGroupController>() != null);
			var userVisitGroup = door.GetComponentInChildren<UserVisitGroupController>();
			if (userVisitGroup != null) {
				userVisitGroup.interphone = interphone;
				userVisitGroup.Initialize(() => {
					this.SetDoorBehavior();
				});
			}
		}

		private bool testChk()
		{
			if (door == null) {
				return true;
			}
			return false;
		}

		/// <summary>
		/// Opens a block the size of the door's width and depth, moved one cell off the door. If
		/// the door's max y is below the field's MaxY, only a rotation-0 door opens, at min.x − 1.
		/// Otherwise, if max x is below MaxX, only a rotation-180 door opens, at min.y − 1.
		/// Example: a rotation-0 door with min (5,3,0) opens from (4,3,0). No door, or any other
		/// case, opens nothing.
		/// </summary>
		public void OpenPlayerPosition()
		{
			if (door == null) {
				return;
			}
			var gridTile = door.gridTile;
			var max = gridTile.Max;
			var min = gridTile.Min;
			var gridManager = SingletonMonoBehaviour<GridManager>.Instance;
			var fieldRange = gridManager.FieldRange;
			if (max.y < fieldRange.MaxY) {
				if (gridTile.Rotation == 0) {
					var target = new IsometricPosition((min.x- 1), min.y, min.z);
					gridManager.SetOpen(target, gridTile.Width, gridTile.Depth);
				}
			} else if (max.x < fieldRange.MaxX) {
				if (gridTile.Rotation == 180) {
					var target = new IsometricPosition(min.x, (min.y - 1), min.z);
					gridManager.SetOpen(target, gridTile.Width, gridTile.Depth);
				}
			}
		}
	}

	/// <summary>
	/// Edit-scene counterpart that keeps currentItems and arrangeItemIds in step whenever a door or
	/// room base is swapped or saved.
	/// </summary>
	public class InteriorGroupEditController : GridItemGroupEditController<UserRoom>
	{
		[HideInInspector]
		public InteriorController door;
		public RoomBaseController prefabRoomBase;
		private RoomBaseController roomBaseController;

		/// <summary>
		/// A value above zero makes Save write currentItems to room_&lt;value&gt;.json instead of
		/// the database and server.
		/// </summary>
		public int jsonCreateMode;
		/// <summary>
		/// Wall items are searched among wall positions; every other item is searched among
		/// ordinary positions.
		/// </summary>
		public override IsometricPosition? FindPutablePosition(ItemTerritoryModel territoryModel, ItemModelTerritory master)
		{
			if (master.IsWallItem()) {
				return SingletonMonoBehaviour<GridManager>.Instance.SearchPutableWallPosition(master.territoryModel);
			}

			return SingletonMonoBehaviour<GridManager>.Instance.SearchPutablePosition(master.territoryModel);
		}

		public override void Refresh()
		{
			SingletonMonoBehaviour<InteriorItemBrain>.Instance.Refresh();
		}

		public override long GetDefaultTerritoryId()
		{
			return ApplicationMonoBehaviour<UserDataManager>.Instance.GetProfile().homeId;
		}

		/// <summary>
		/// In database mode the local UserRoom table is emptied and refilled from currentItems, and
		/// onNext runs before the server request is sent. The request's success callback is empty,
		/// so a failure reaches onError after onNext has already run.
		/// </summary>
		public override void Save(Action onNext, Action<Exception> onError)
		{
			#region Json書き出し処理
			Debug.LogWarning("Room Interior save");
			// jsonCreateModeが設定されていればJSONを書き出す
			if( jsonCreateMode > 0 ){
				var JSONtext = JsonFx.Json.JsonWriter.Serialize (currentItems);
				// The ModelRoom folder under Application.dataPath/Text is created on first use,
				// and WriteAllText replaces any earlier file for the same mode.
				var path = Application.dataPath + "/Text/ModelRoom";
				if (!System.IO.Directory.Exists(path))
					System.IO.Directory.CreateDirectory(path);
				path += "/room_" + jsonCreateMode + ".json";
				System.IO.File.WriteAllText(path, JSONtext);
				
				Debug.Log("CreateText");
				onNext();
			}
			#endregion
			else{
				// サーバに送る為にList型では無く配列型にしておく
				var gridItem = currentItems.Cast<UserRoom>().ToArray();

				Debug.LogWarning("Save On SQLite For InteriorItems : " + gridItem.Count());
				// RDBからデータを削除して、配列にあるアイテムをRDBに登録。
				ApplicationMonoBehaviour<Rdb>.Instance.DeleteAll<UserRoom>();
				ApplicationMonoBehaviour<Rdb>.Instance.InsertDataAll<UserRoom>(gridItem.ToList());
				onNext();
				
				var dao = new UserRoomUpdateDao();
				dao.Request(gridItem, ( response ) => {}, onError);
			}
		}
		
		public override List<UserRoom> GetGridItems()
		{
			return ApplicationMonoBehaviour<UserDataManager>.Instance.GetRoom();
		}

		/// <summary>
		/// Returns the walls, floors and doors from currentItems in their current order; all other
		/// furniture is left out of the rebuild.
		/// </summary>
		public override List<UserRoom> GetRebuildList()
		{
			// ドアはホームが変わって閉じる時に新しい対象を参照しに行きたいので開閉状態も再構築する
			var list = new List<UserRoom>();
			foreach (var each in currentItems) {
				if (each.GetMaster().IsWall() || each.GetMaster().IsFloor() || each.GetMaster().IsDoor()) {
					list.Add(each);
				}
			}
			return list;
		}

		public override void ExistEdit()
		{
			SingletonMonoBehaviour<RoomEditBrain>.Instance.ExitEditMode();
		}

		/// <summary>
		/// A door or a room base replaces the existing one of its kind, while any other item is
		/// placed as a new item.
		/// </summary>
		public override void CreateFromShop(long ownedIdentifiedItemId, ItemModelTerritory master)
		{
			if (master.IsDoor()) {
				ChangeDoor(ownedIdentifiedItemId, master);
			} else if (master.IsRoomBase()) {
				ChangeRoomBase(ownedIdentifiedItemId, master);
			} else {
				NewCreate(ownedIdentifiedItemId, master);
			}
		}

		// 通常家具置く時に使われていたアイテムを呼び出す
		public override GridItemController Create(UserRoom gridItem, bool selected, Action<UserRoom> onComplete)
		{
			// Same routing as the viewing controller: room-base items return null after updating
			// the shared RoomBaseController.
			var master = gridItem.GetMaster();

			// RoomBase
			if (master.IsRoomBase()) {
				if (roomBaseController == null) {
					roomBaseController = Instantiate(prefabRoomBase);
				}
				roomBaseController.Initialize(new UserRoom[] { gridItem });
				return null;
			}

			var interiorController = base.Create(gridItem, selected, onComplete);
			if (master.IsDoor()) {
				door = ( InteriorController ) interiorController;
				StartCoroutine(InnerDoorClose());
			}
			return interiorController;
		}
		
		// ドアを閉める
		private IEnumerator InnerDoorClose()
		{
			// SkeletonAnimationが生成されるのを待つ
			yield return new WaitUntil(() => door.GetComponentInChildren<SkeletonAnimation>() != null);
			
			var sk = door.GetComponentInChildren<SkeletonAnimation>();
			sk.SetAnimation("close", false);
		}

		// 部品変更
		public void ChangeRoomBase(long ownedItemId, ItemModelTerritory master)
		{
			// Replaces the current wall with the new wall or the current floor with the new floor.
			// The old entry leaves currentItems and arrangeItemIds, and the new one keeps its
			// territory ID at 0,0,0 with rotation 0. A matching entry must exist, and Create must
			// already have made roomBaseController, because both are dereferenced directly.
			var territoryId = 0L;
			var before = currentItems.Find(each => (master.IsWall() && each.GetMaster().IsWall()) || (master.IsFloor() && each.GetMaster().IsFloor()));
			territoryId = before.territoryId;
			arrangeItemIds.Remove(before.ownedIdentifiedItemId);
			currentItems.Remove(before);

			var gridItem = new UserRoom();
			gridItem.ownedIdentifiedItemId = ownedItemId;
			gridItem.itemId = master.GetItemId();
			gridItem.x = 0;
			gridItem.y = 0;
			gridItem.z = 0;
			gridItem.rotation = 0;
			gridItem.territoryId = territoryId;
			currentItems.Add(gridItem);
			arrangeItemIds.AddIfNotExists(gridItem.ownedIdentifiedItemId);
			roomBaseController.Change(gridItem.itemId);
			
			SingletonMonoBehaviour<InteriorItemBrain>.Instance.Refresh();
		}

		/// <summary>
		/// With no door, the new door is placed like any new item. Otherwise the old door's tiles
		/// are released, and its controller is detached and destroyed. The new door takes over its
		/// position, rotation and territory ID, and Create then points door at the new controller
		/// and starts its close animation.
		/// </summary>
		public void ChangeDoor(long ownedItemId, ItemModelTerritory master)
		{
			var current = door;
			if (current == null) {
				NewCreate(ownedItemId, master);
				StartCoroutine(SelectDoor(ownedItemId));
				SingletonMonoBehaviour<InteriorItemBrain>.Instance.Refresh();
				return;
			}

			var currentUserRoom = ( UserRoom ) current.gridItem;
			current.gridTile.Off();
			var beforeTerritoryId = currentUserRoom.territoryId;
			DetachGridItemController(current);
			Destroy(current.gameObject);
			var gridItem = new UserRoom();
			gridItem.ownedIdentifiedItemId = ownedItemId;
			gridItem.itemId = master.GetItemId();
			gridItem.x = currentUserRoom.x;
			gridItem.y = currentUserRoom.y;
			gridItem.z = currentUserRoom.z;
			gridItem.rotation = currentUserRoom.rotation;
			gridItem.territoryId = beforeTerritoryId; // 元のドアのテリトリーIDを引き継ぐ
			currentItems.Add(gridItem);
			arrangeItemIds.AddIfNotExists(gridItem.ownedIdentifiedItemId);
			var gridItemController = Create(gridItem, false, null);
			StartCoroutine(SelectDoor(ownedItemId));
			SingletonMonoBehaviour<InteriorItemBrain>.Instance.Refresh();
		}

		// インベントリから選択して出したい時に使う
		private IEnumerator SelectDoor(long ownedItemId)
		{
			// Waits until door refers to the item with the given owned identified item ID.
			yield return new WaitUntil(() => door.GetItemInfo<UserRoom>().ownedIdentifiedItemId == ownedItemId);
			var created = gridItemControllers.Find(each => each.gridItem.GetMaster().IsDoor() == true);
		}
	}
}

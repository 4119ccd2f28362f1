/*
 * Spawns the natural objects lying on the user's islands and, when editing is allowed, lets the
 * player clear them with items. Initialize resets IsInit and starts InnerInit, which waits for the
 * removal requirements, creates every object inside a short DOTween sequence, then hooks up touch
 * handling. IsInit turns true when the coroutine ends. A released touch opens a NaturalObjectPopup
 * for the required item, and the first drag of its button over the object either removes the
 * object or sends the player toward getting the item.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Selririx.Pocoran.Models;
using UniRx;
using UniLinq;
using System;
using DG.Tweening;
using Selririx.Framework;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Utils;
using Selririx.Pocoran.Common;
using Selririx.Pocoran.Triggers;
using Selririx.Pocoran.Util;

namespace Selririx.Pocoran.Controllers
{



	public class NaturalObjectGroupController : CustomMonoBehaviour
	{

		[HideInInspector]
		public List<NaturalObjectController> naturalObjectControllers;

		public NaturalObjectPopup popupPrefab;

		public Camera UICamera;

		public RectTransform popupRect;

		public Selririx.Pocoran.Controller.ConsumeItemMoveableItemPopupController moveableItemPopupPrefab;

		public bool IsInit{ get; private set;}

		List<NaturalObjectRemoveRequirement> removeRequirements;

		public void Initialize(List<UserIslandNaturalObject> naturalObjects, List<UserIsland> islands, bool canEdit)
		{
			IsInit = false;
			StartCoroutine(InnerInit(naturalObjects, islands, canEdit));
		}

		private IEnumerator InnerInit(List<UserIslandNaturalObject> naturalObjects, List<UserIsland> islands, bool canEdit)
		{
			// With nothing to place, the requirement lookup and touch setup are skipped entirely.
			if (naturalObjects.Count == 0)
			{
				IsInit = true;
				yield break;
			}

			removeRequirements = ApplicationMonoBehaviour<ServerMasterManager>.Instance.GetNaturalObjectRemoveRequirement();

			yield return new WaitWhile(() =>
			{
				return removeRequirements == null;
			});

			bool naturalObjectCreateChk = false;
			DOTween.Sequence()
				.AppendInterval(0.001f)
				.Append(DOVirtual.DelayedCall(0.001f,
					() => {
						for (int i = 0; i < naturalObjects.Count; i++)
						{
							// Each object is paired with the island that shares its territoryId.
							// Find runs within the same iteration, so the captured i is the
							// current index.
							UserIsland island = islands.Find(obj => naturalObjects[i].territoryId == obj.territoryId);
							Create(naturalObjects[i], island);
						}
					}, true))
				.AppendCallback(() => { })
				.OnComplete(() => naturalObjectCreateChk = true);

			// Only one frame passes before the flag is read, so touch handling is registered only
			// if the sequence has completed by then.
			yield return null;

			if (canEdit)
			{
				if (naturalObjectCreateChk)
				{
					RegisterTouched();
				}
			}
			IsInit = true;
		}

		private void Create(UserIslandNaturalObject naturalObject, UserIsland island)
		{
			var master = naturalObject.GetMasterData();
			var islandPos = island.GetPosition();
			var localPos = new IsometricPosition((int)naturalObject.x, (int)naturalObject.y, (int)naturalObject.z);
			// Object coordinates are local to the island. Adding the island's grid position gives
			// the absolute cell, which is then converted to world space.
			var isopos = islandPos + localPos;

			Vector3 position = IsometricUtil.IsometricToWorldPoint(isopos);

			var prefab = Resources.Load("Prefabs/Garden/" + master.BundleKey) as GameObject;
			var instance = Instantiate(prefab, position, Quaternion.identity) as GameObject;
			instance.name = prefab.name;
			var controller = instance.GetComponent<NaturalObjectController>();
			controller.Initialize(naturalObject, island);
			naturalObjectControllers.Add(controller);
		}

		void RegisterTouched() {
			// Each controller yields at most one result per popup. Pointer-up is ignored until
			// every watering drop has been touched; after that a popup is created. FirstOrDefault
			// then takes only the first drag of its button made while the mouse ray hits the
			// object's renderer bounds. Merge joins all controllers into one subscription.
			naturalObjectControllers.Select(controller => {
				var renderer = controller.GetComponent<MeshRenderer>();
				return controller
					.OnPointerUpAsObservable()
					.Where(_ => Selririx.Framework.SingletonMonoBehaviour <Selririx.Pocoran.Brains.GardenBrain>.Instance.wateringDropGroupController.IsTouchedAllComplete())
					.Select(_ => CreatePopup(controller))
					.SelectMany(popup => popup.OnDragButtonObservable
						.Select(button => new {controller, popup, button})
						.Where(_ => renderer.bounds.IntersectRay(Camera.main.ScreenPointToRay(Input.mousePosition))
					).FirstOrDefault()
					); //最初の1つのみを持ってくる
			}).Merge().Subscribe(x => {
				if (x.button.IsRemovable)
				{
					x.controller.Remove(x.button.ownedItem);
					x.popup.Close();
					
				} 
				else 
				{
					PlayMakerFSM fsm;
					fsm = Selririx.Framework.SingletonMonoBehaviour <Selririx.Pocoran.Brains.GardenBrain>.Instance.fsm;
					ItemModelAvailable itemMaster = x.button.master;
					PlacementModel placement;
					placement = itemMaster.GetPlacement ();
					x.popup.Close();		

					// Acts only while the brain FSM is idle. The FSM goes busy before the
					// asynchronous time request and is set back to idle only if that request
					// fails.
					if (fsm.IsIdle())
					{
						fsm.GoBusy();
						Selririx.Pocoran.Manager.DateTimeManager.Instance.GetTime(now =>
						{
							if (placement == null)
							{
								// 移動設置品は自然物を消すと、配置場所作設定画面に行き、itemIdが必要。
								var param = new Dictionary<string, object>();
								param["itemId"] = itemMaster.GetItemId();
								Selririx.Framework.ApplicationMonoBehaviour<SceneManager>.Instance.Load(SceneManager.SceneName.GardenShop, param);
							}
							else
							{
								placement.MoveScene(itemMaster.GetItemKind(), now, itemMaster.GetItemId());
							}
						}, error => {
							fsm.GoIdle();
							return;
						});
					}
				}
				// Logged for both branches, whether the item was consumed or the player was sent
				// elsewhere.
				ColomeGAUtil.LogEventWithCustomDim(ColomeGAEvent.Category.Act.ToString(), ColomeGAEvent.Action.Consume.ToString(), "消費:" + x.button.master.GetItemId().ToString());
			});

		}

		private NaturalObjectPopup CreatePopup(NaturalObjectController controller)
		{
			// Precedence groups this as (not in the tutorial state || this is the listed object) ?
			// ids match : false, so during that tutorial state only that one natural object can
			// find a requirement.
			var naturalObjectRemoveRequirement = removeRequirements.Find(obj =>{
				return !Selririx.Pocoran.Manager.Tutorial.Is(101, -1, Selririx.Pocoran.Manager.Tutorial.Operator.Equal)
				|| controller.model.naturalObjectId == 1400001
				? obj.naturalObjectId == controller.model.naturalObjectId : false;
			});

			var itemId = naturalObjectRemoveRequirement.requirement.requiredItems[0].itemId;
			var masterItem = ApplicationMonoBehaviour<ServerMasterManager>.Instance.GetItemModel<ItemModelAvailable>(itemId);
			var ownedItem = (OwnedGardeningItem)ApplicationMonoBehaviour<OwnedItemManager>.Instance.GetCommodityItem(itemId);

			var popup = Instantiate(popupPrefab);
			popup.transform.SetParent(popupRect);

			// Converts the object's pivot from main-camera world space to a viewport point, then
			// into the UI camera's world space, so the popup sits over the object on screen.
			Vector3 popupTemp = UICamera.ViewportToWorldPoint(Camera.main.WorldToViewportPoint (controller.originPivot.transform.position));

			popup.transform.position = popupTemp;
			popup.transform.localScale = Vector3.one;

			popup.Init(masterItem, ownedItem);
			return popup;
		}
	}
}

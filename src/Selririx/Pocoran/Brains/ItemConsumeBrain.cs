/*
 * Shows the bag of owned consumable items by category and opens a detail popup for the tapped one.
 * EndOfInitialize waits until the state machine is idle, wires the container and tabs, then opens
 * the tab named by the scene's "category" value. A tap stores the item and advances the machine.
 * Food, flower and seed items then get a popup that may offer moving to their placement scene, and
 * other kinds get a plain popup.
 */
namespace Selririx.Pocoran.Brains {
	using Selririx.Framework;
	using Selririx.Pocoran.Common;
	using Selririx.Pocoran.Controller;
	using Selririx.Pocoran.Controllers.Common;
	using Selririx.Pocoran.Manager;
	using Selririx.Pocoran.Managers;
	using Selririx.Pocoran.Model;
	using Selririx.Pocoran.Models;
	using Selririx.Pocoran.Utils;
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using UnityEngine;

	public class ItemConsumeBrain : BaseBrain<ItemConsumeBrain> {
		public TabGroupController categoryTab;
		public TabLineItemContainerController itemContainer;
		public Selririx.Pocoran.Controllers.Common.CommonHeader header;
		public ConsumeItemShowPopupController normalPrefab;
		public ConsumeItemMoveableItemPopupController moveablePrefab;

		List<OwnedGardenItem> ownedGardenItem = null;
		List<OwnedGardeningItem> ownedGardeningItem = null;
		List<OwnedAthleticItem> ownedAthleticItem = null;
		List<OwnedFoodItem> ownedFoodItem = null;
		List<OwnedFlowerItem> ownedFlowerItem = null;
		List<OwnedFlowerSeed> ownedFloweSeed = null;
		TabConsumeBagItemController selectItem = null;

		public bool IsIdle { get { return this.fsm.ActiveStateName == "Idle"; } }

		/// <summary>
		/// Camera moves are stopped while this screen is open, and the header's back button goes
		/// back a scene and only works while idle.
		/// </summary>
		void Start() {
			SingletonMonoBehaviour<CameraMoveManager>.Instance.stopCameraMove = true;
			this.header.Init(() => SingletonMonoBehaviour<Selririx.Pocoran.Managers.SceneManager>.Instance.Back(), () => this.IsIdle);
		}

		protected override IEnumerator EndOfInitialize() { 
			this.gameObject.SetActive(true);
			this.itemContainer.gameObject.SetActive(false);
			if(this.categoryTab.Current) {
				yield return TapHistoryManager.Instance.ResetHistories();
			}
			// The machine's "Elements" points at the root of the tab strip's hierarchy, not just
			// the strip.
			this.fsm.FsmVariables.FindFsmGameObject("Elements").Value = this.categoryTab.transform.root.gameObject;

			yield return new WaitUntil(() => this.IsIdle);

			// The handler is attached before Init, which receives the delegate's value at that
			// point, so it must already be in place.
			this.itemContainer.onInit += (btn) => {
				this.selectItem = btn;
				this.fsm.TapItem();
			};

			this.categoryTab.onFirst = () => {
				// Maps the entry button name to a tab key, so "BtnFood" opens "food". Any other
				// value, including the default "all", opens "all".
				string category = SingletonMonoBehaviour<Selririx.Pocoran.Managers.SceneManager>.Instance.currentScene.info.GetString("category", "all");
				switch(category) {
					case "BtnFood":
						category = "food";
						break;
					case "BtnFlower":
						category = "flowerbed";
						break;
					case "BtnGardening":
						category = "upgranding";
						break;
					case "BtnAthletic":
						category = "athletics";
						break;
					default:
						category = "all";
						break;
				}

				this.categoryTab.SetTab(category);
			};

			// 所持アイテムの一覧を作って, 初めのタブを選ぶ
			TabConsumeBagItemController.SetUp();
			this.itemContainer.Init<TabConsumeBagItemController>(TabConsumeBagItemController.itemArgs, this.itemContainer.onInit, () => this.IsIdle);
			this.itemContainer.gameObject.SetActive(true);
			this.categoryTab.Init(() => this.IsIdle);
			this.categoryTab.onFirst();
			yield break;
		}

		void OnIdle() {
		}
		/// <summary>
		/// The cover is keyed by this object's name, and close returns the machine to idle before
		/// hiding the cover.
		/// </summary>
		void OnShowDetailPopup() {
			PopupCover.Instance.Show(this.name);
			Action close = () => {
				this.fsm.GoIdle();
				PopupCover.Instance.Hide(this.name);
			};
			switch(this.selectItem.master.GetItemKind()) {
				case ItemModel.ItemKind.Food:
				case ItemModel.ItemKind.Flower:
				case ItemModel.ItemKind.Seed:
					// Moving is offered only when the item has a placement and the current time
					// falls within its period. If the time lookup fails, both buttons just close
					// and moving is off.
					SingletonMonoBehaviour<DateTimeManager>.Instance.GetTime((now) => {
						var data = (this.selectItem.master as ItemModelAvailable);
						var placement = data.GetPlacement();
						SingletonMonoBehaviour<PopupManager>.Instance.Create(this.moveablePrefab).Init(this.selectItem, () => {
							PopupCover.Instance.Hide(this.name);
							placement.MoveScene(data.GetItemKind(), now, data.GetItemId());
						}, close, (data != null && placement != null && placement.IsPeriod(now)));
					}, (error) => {
						SingletonMonoBehaviour<PopupManager>.Instance.Create(this.moveablePrefab).Init(this.selectItem, close, close, false);
					});
					break;
				default:
					SingletonMonoBehaviour<PopupManager>.Instance.Create(this.normalPrefab).Init(this.selectItem, close);
					break;
			}
		}
	}
}

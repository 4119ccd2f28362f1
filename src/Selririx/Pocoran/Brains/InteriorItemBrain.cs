/*
 * Runs the interior item picker: a PlayMaker state machine gates input, category tabs choose what
 * the container lists, and a tapped item's unused owned instance goes to the room edit controller.
 * OnInit builds a fresh item info from the ids already arranged in the room, fills the container
 * from it, and reopens the remembered parent tab and entry. ReInitialize reruns it from the
 * container's current key, and on idle the list is rebuilt so counts reflect placed items.
 */
namespace Selririx.Pocoran.Brains {
	using DG.Tweening;
	using Selririx.Framework;
	using Selririx.Pocoran.Common;
	using Selririx.Pocoran.Controller;
	using Selririx.Pocoran.Manager;
	using Selririx.Pocoran.Managers;
	using Selririx.Pocoran.Model;
	using Selririx.Pocoran.Models;
	using Selririx.Pocoran.Utils;
	using System.Collections;
	using System.Collections.Generic;
	using UnityEngine;
	using UnityEngine.UI;

	// とりあえずコピペですます
	public class InteriorItemBrain : SingletonMonoBehaviour<InteriorItemBrain> {
		PlayMakerFSM fsm;
		public TabGroupController categoryTabs;
		public TabLineItemContainerController itemContainer;
		TabGroupCellController selectedCategoryTab = null;
		public ArrowObjectController arrowItem;
		public Scrollbar scrollItem;
		List<long> arranged;
		TabInteriorItemController.TabInteriorItemControllerInfo interiorItemInfo;
		bool containerStatus = true;

		private string _parent = "all";
		private string _name = "new";

		/// <summary>
		/// Besides checking whether the current tab's selected entry has the key "all-arrange", the
		/// getter caches the current tab in selectedCategoryTab. With no current tab it returns
		/// false.
		/// </summary>
		private bool IsShowArrange {
			get {
				if(this.categoryTabs.Current != null) {
					this.selectedCategoryTab = (this.categoryTabs.Current as TabGroupCellController);
					return (this.selectedCategoryTab.CurrentIndex.key == "all-arrange");
				}
				return false;
			}
		}
		public bool IsIdle {
			get { return this.fsm.ActiveStateName == "Idle"; }
		}

		protected override void Awake() {
			base.Awake();
			this.fsm = GetComponent<PlayMakerFSM>();
		}

		/// <summary>
		/// Tweens the tab strip to y 1040 (shown) or 304 (hidden) over 0.25 seconds, but only when
		/// it is not already there. Any running tween is killed first.
		/// </summary>
		private void SetContainerPosition(bool show) {
			float anchoredY = (show) ? 1040 : 304;
			if(this.categoryTabs.transform.GetComponent<RectTransform>().anchoredPosition.y != anchoredY) {
				this.categoryTabs.transform.DOKill(false);
				this.categoryTabs.transform.DOAnchorPos(new Vector2(0f, anchoredY), 0.25f);
			}
		}
		/// <summary>
		/// A key such as "all-new" gives parent "all" and name "new"; it needs two non-empty
		/// dash-separated parts.
		/// </summary>
		public void ReInitialize() {
			var key = this.itemContainer.GetCurrentKey();
			var p = key.Split(new[] { '-' }, System.StringSplitOptions.RemoveEmptyEntries);
			this._parent = p[0];
			this._name = p[1];
			StartCoroutine(this.OnInit());
		}

		public float GetCurrentContainerPosition() {
			return this.categoryTabs.gameObject.GetComponent<RectTransform>().anchoredPosition.y;
		}

		IEnumerator OnInit() {
			this.gameObject.SetActive(true);
			this.itemContainer.gameObject.SetActive(false);
			// A current tab means this is a rerun, so it waits for the tap history reset first.
			if(this.categoryTabs.Current) {
				yield return TapHistoryManager.Instance.ResetHistories();
			}
			this.fsm.FsmVariables.FindFsmGameObject("Elements").Value = this.categoryTabs.gameObject;

			// A new info object on each run, so Refresh updates the one the container was built
			// from.
			this.interiorItemInfo = new TabInteriorItemController.TabInteriorItemControllerInfo();

			this.arranged = SingletonMonoBehaviour<RoomEditBrain>.Instance.interiorGroupEditController.arrangeItemIds;
			this.arrowItem.Init(
				() => this.scrollItem.gameObject.activeSelf,
				() => this.scrollItem.value < 0.99f,
				() => this.scrollItem.value > 0.01f);


			this.categoryTabs.Init(null);

			// インテリアアイテム一覧
			this.interiorItemInfo.Initialize(this.arranged);
			this.itemContainer.Init<TabInteriorItemController>(this.interiorItemInfo, (btn) => {
				this.fsm.TapItem();

				OwnedInteriorItem ownedInteriorItemAPI = btn.GetUnusedInteriorItem();

				// Walls and floors replace the room base, doors replace the door, and anything
				// else is created new. With no free owned item nothing is placed, but the machine
				// still returns to idle.
				if(ownedInteriorItemAPI != null) {
					ItemModelTerritory master = btn.GetMaster();

					if(master.IsWall() || master.IsFloor()) {
						RoomEditBrain.Instance.interiorGroupEditController.ChangeRoomBase(ownedInteriorItemAPI.id, master);
					}
					else if(master.IsDoor()) {
						RoomEditBrain.Instance.interiorGroupEditController.ChangeDoor(ownedInteriorItemAPI.id, master);
					}
					else {
						RoomEditBrain.Instance.interiorGroupEditController.NewCreate(ownedInteriorItemAPI.id, master);
					}
				}

				this.fsm.GoIdle();
			}, null);

			// カテゴリータブ
			this.categoryTabs.onFirst = () => {
				var target = this.categoryTabs.tabs.Find(a => a.key == _parent);
				if(target != null) {
					selectedCategoryTab = target as TabGroupCellController;
					selectedCategoryTab.ShowAndSetTab(this.categoryTabs, string.Format("{0}-{1}", this._parent, this._name));
				}
				else {
					this.categoryTabs.SetTab(this.categoryTabs.tabs[0].key);
				}

				this.categoryTabs.onTabChange += (tab) => {
					var controller = SingletonMonoBehaviour<RoomEditBrain>.Instance.interiorGroupEditController;
					controller.PutOn();
					this.SetContainerPosition(true);
				};
				this.fsm.GoIdle();
			};
			this.categoryTabs.onFirst();
			yield break;
		}

		void OnIdle() {
			// 並べ終えた一覧を出す
			this.itemContainer.gameObject.SetActive(true);
			// アイテム個数更新のためのリフレッシュ
			this.Refresh();
		}

		void CreateArrangingItems() {
			this.interiorItemInfo.UpdateArrangedData(this.arranged);
		}
		/// <summary>
		/// Updates arranged data from the arranged ids, then refreshes; skipped until the container
		/// is initialized.
		/// </summary>
		public void Refresh() {
			if(itemContainer.IsInit()) {
				this.CreateArrangingItems();
				this.itemContainer.Refresh();
			}
		}
	}
}

/*
 * Builds and rebuilds a group of placed grid item objects from a list of item data. Init and
 * Refresh copy each entry into a fresh T and hand it to Create. Create instantiates the prefab,
 * initializes it as a placed item, records it in gridItemControllers and wires its long press. In
 * the owner's view (IsMySelf) a long press goes to LoadEditScene, gated by the edit-start
 * function; otherwise it opens an item detail popup. Items whose master reports IsRendouItem also
 * get animation points, added once their collider appears. IsInitAll tells whether every created
 * controller has finished its asynchronous initialization.
 */
using System;
using System.Collections.Generic;
using Selririx.Framework;
using Selririx.Pocoran.Controllers;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Triggers;
using Selririx.Pocoran.Utils;
using UniRx;
using UnityEngine;

namespace Selririx.Pocoran.Controller
{
    /// <summary>
    /// グリッドアイテムグループを制御するクラス
    /// </summary>
    public abstract class GridItemGroupController<T>: CustomMonoBehaviour where T : GridItem , new()
    {
        /// <summary>
        /// トレジャリードID
        /// </summary>
        public long TerritoryId { get; private set; }
        /// <summary>
        /// 自分かどうか
        /// </summary>
        public abstract bool IsMySelf { get; }
        /// <summary>
        /// オーナーのユーザーID
        /// </summary>
        public long OwnerUserId { get; set; }
        /// <summary>
        /// 表示Naviを表示するかどうか
        /// </summary>
        protected virtual bool IsShowNavi
        {
            get
            {
                // Subclasses can override this to return false, in which case Create never adds or
                // touches the Navi component.
                return true;
            }
        }
        /// <summary>
        /// Naviスクリプト
        /// </summary>
        private NaviComponent navi;
        /// <summary>
        /// グリッドアイテムのプレハブ
        /// </summary>
        public GridItemController gridItemPrefab;
        /// <summary>
        /// 生成したグリッドアイテムをまとめて管理
        /// </summary>
        public List<GridItemController> gridItemControllers = new List<GridItemController>();

        /// <summary>
        /// アイテム詳細ポップアップ
        /// </summary>
        public ItemDetailPopup itemDetailPopupPrefab;

        /// <summary>
        /// Instantiated once per rendou action in SetUpRendouAction and placed under the item's
        /// PolygonCollider2D.
        /// </summary>
        public AnimationPoint animationPointPrefab;

        /// <summary>
        /// 初期化
        /// </summary>
        /// <param name="gridItems"></param>
        public virtual void Init(List<T> gridItems, Action onComplete, Func<bool> editStartFunction)
        {
            // Only the list is emptied here; game objects already referenced by it are not
            // destroyed, whereas Refresh destroys them first.
            gridItemControllers.Clear();
            foreach (var item in gridItems)
            {
                // ここだけ別アイテム
                var gridItem = new T();
                gridItem.itemId = item.itemId;
                gridItem.ownedIdentifiedItemId = item.ownedIdentifiedItemId;
                gridItem.rotation = item.rotation;
                gridItem.x = item.x;
                gridItem.y = item.y;
                gridItem.z = item.z;
                gridItem.territoryId = item.territoryId;
                Create(gridItem, editStartFunction);
            }

            if (onComplete != null)
            {
                // Runs as soon as every Create call has returned, before the controllers'
                // asynchronous initialization has finished; poll IsInitAll to wait for that.
                onComplete();
            }
        }

        /// <summary>
        /// 動的にアイテムを配置する場合
        /// </summary>
        public virtual GridItemController Create(T gridItem, Func<bool> editStartFunction)
        {
            if (IsShowNavi)
            {
                if(navi == null){
                    // The Navi component is added once and reused; each Create overwrites its
                    // target id, so creating items 5 then 9 leaves it on "item_9".
                    navi = this.GetOrAddComponent<NaviComponent>(gameObject);
                }
                navi.SetTargetId("item_" + gridItem.itemId);
            }
            var instance = Instantiate(gridItemPrefab);
            // No completion callback is passed; readiness is read later through each controller's
            // IsInit.
            instance.InitAsPlacedItem(gridItem, null);
            gridItemControllers.Add(instance);
            var gridItemModel = gridItem.GetMaster();
            if (gridItemModel.IsRendouItem()) {
                // The collider belongs to the prefab that the controller loads asynchronously, so
                // rendou setup must wait until it exists before parenting points under it.
                CoroutineCommon.WaitForCondition(
                    ()=>{return instance.GetComponentInChildren<PolygonCollider2D>() != null;},
                    delegate {
                        SetUpRendouAction(instance, gridItemModel, editStartFunction);    
                    }
                );
            }
            if(IsMySelf)
            {
                // With a null editStartFunction every long press opens the edit scene; otherwise
                // only presses for which it returns true do.
                instance.OnLongPressAsObservable.Where(_ => editStartFunction == null ? true : editStartFunction.Invoke())
                    .Subscribe(x =>
                    {
                        LoadEditScene(x);
                    });
            } else {
                instance.OnLongPressAsObservable
                    .Subscribe(x =>
                    {
                        var popup = PopupManager.Instance.Create<ItemDetailPopup>
                            (itemDetailPopupPrefab, null);

                        // Shows the master data of the pressed controller's own item, not the T
                        // passed to Create.
                        popup.SetInfo(x.gridItem.GetMaster(), () => { });
                    });
            }
            return instance;
        }

        public abstract void LoadEditScene (GridItemController gridItemController);

        public virtual void Refresh(List<T> gridItems, Action onComplete, Func<bool> editStartFunction)
        {
            gridItemControllers.ForEach(x=>
            {
                // Each old object is destroyed before the list is cleared, so the previous
                // placement does not stay in the scene next to the new one.
                Destroy(x.gameObject);
            });
            gridItemControllers.Clear();
            foreach (var gridItem in gridItems) {
                var item = new T();
                item.itemId = gridItem.itemId;
                item.ownedIdentifiedItemId = gridItem.ownedIdentifiedItemId;
                item.rotation = gridItem.rotation;
                item.x = gridItem.x;
                item.y = gridItem.y;
                item.z = gridItem.z;
                item.territoryId = gridItem.territoryId;
                Create(item, editStartFunction);
            }
            if (onComplete != null)
            {
                onComplete();
            }
        }

        /// <summary>
        /// Returns true for an empty group, since there is nothing left to wait for.
        /// </summary>
        public bool IsInitAll()
        {
            foreach (var gridItemController in gridItemControllers)
            {
                if (!gridItemController.IsInit)
                {
                    return false;
                }
            }
            return true;
        }

        private void SetUpRendouAction(GridItemController gridItemController, ItemModelTerritory master, Func<bool> editStartFunction)
        {
            PolygonCollider2D collison = gridItemController.GetComponentInChildren<PolygonCollider2D>();
            var actions = master.GetRendouActions();
            var count = actions.Count;
            // Actions are walked from last to first, so the last action's point and markers are
            // created and parented first.
            for (int i = count - 1; i >= 0; i--)
            {
                var action = actions[i];
                var animationPoint = Instantiate(animationPointPrefab);
                // Passing false keeps the local transform values, so the scale and the pivot
                // position set next are relative to the collider's object.
                animationPoint.transform.SetParent(collison.gameObject.transform, false);
                animationPoint.transform.localScale = Vector3.one;
                animationPoint.transform.localPosition = action.GetAnimationPivot();

                // The "sp" and "ep" objects are empty markers whose only role is to carry the
                // action's start and end positions into animationPoint.Init.
                var startPoint = new GameObject();
                startPoint.name = "sp";
                startPoint.transform.SetParent(collison.gameObject.transform, false);
                startPoint.transform.localScale = Vector3.one;
                startPoint.transform.localPosition = action.GetStartPoint();

                var endPoint = new GameObject();
                endPoint.name = "ep";
                endPoint.transform.SetParent(collison.gameObject.transform, false);
                endPoint.transform.localScale = Vector3.one;
                endPoint.transform.localPosition = action.GetEndPoint();

                animationPoint.Init(action, gridItemController,startPoint, endPoint);

                // Same wiring as Create, but triggered by a long press on the animation point, and
                // it always refers to the owning item's controller.
                if(IsMySelf)
                {
                    animationPoint.OnLongPointerDownAsObservable().Where(_ => editStartFunction == null ? true : editStartFunction.Invoke())
                        .Subscribe(_ =>
                        {
                            LoadEditScene(gridItemController);
                        });
                } else {
                    animationPoint.OnLongPointerDownAsObservable()
                            .Subscribe(_ =>
                            {
                                var popup = PopupManager.Instance.Create<ItemDetailPopup>
                                    (itemDetailPopupPrefab, null);

                                popup.SetInfo(gridItemController.gridItem.GetMaster(), () => { });
                            });
                }


            }
        }
    }
}

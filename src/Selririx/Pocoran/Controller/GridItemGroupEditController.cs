/*
 * Runs an editor for arranging grid items: it copies each item into a working list, builds a
 * controller for each, and keeps at most one controller selected for moving, rotating, cancelling,
 * removing, swapping or evolving. Selecting an item takes its tile off the grid, records undo data
 * and shows a shared edit panel that follows it every frame; PutOn writes the tile position back
 * into the item and puts the tile on again. While an item is selected, a per-frame check scrolls
 * the camera when the pointer leaves the screen's central area and blocks drag moves while the
 * camera moves. Reset and remove destroy every controller and run Init again on a fresh list. Save
 * commits any selection, snapshots the local room and garden rows and restores them if saving
 * fails.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Selririx.Framework;
using Selririx.Pocoran.Managers;
using UniRx;
using UniRx.Triggers;
using Selririx.Pocoran.Controllers;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Utils;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Triggers;
using Selririx.Pocoran.Util;
using Selririx.Pocoran.Manager;
using UnityEngine.UI;

namespace Selririx.Pocoran.Controller
{ 
    /// <summary>
    /// T needs a parameterless constructor because items are copied into new T instances;
    /// subclasses supply storage, defaults and placement through the abstract members.
    /// </summary>
    public abstract class GridItemGroupEditController<T> : CustomMonoBehaviour where T : GridItem, new()
    {
        /// <summary>
        /// アイテム自体（モノ）のプレファブ
        /// </summary>
        public GridItemController gridItemPrefab;
        /// <summary>
        /// 編集用パネルを生成するエリア
        /// </summary>
        public RectTransform editPanelArea;
        /// <summary>
        /// 編集用パネルのプレファブ
        /// </summary>
        public GridItemEditPanel editPanelPrefab;
        
        public ShinkaPopup shinkaPopup;

        public Material grayScale;

        /// <summary>
        /// 編集用のグリッドコントローラー一覧
        /// </summary>
        [HideInInspector]
        public List<GridItemController> gridItemControllers = new List<GridItemController>();
        /// <summary>
        /// Working copies of the arranged items; items created with NewCreate join this list only
        /// when PutOn commits them.
        /// </summary>
        public List<T> currentItems = new List<T>();
        /// <summary>
        /// Owned identified item ids that are arranged; Change adds an id only when it is not
        /// already present.
        /// </summary>
        public List<long> arrangeItemIds = new List<long>();
        private IDisposable uiUpdateDisposable = Disposable.Empty;
        /// <summary>
        /// Tile position and rotation recorded by Select, which Cancel restores.
        /// </summary>
        private IsometricPosition undoPos;
        private long undoRotation;
        /// <summary>
        /// 現在選択しているアイテム
        /// </summary>
        public GridItemController Selected { get; private set; }
        /// <summary>
        /// 編集時配置する部屋のタイプ
        /// </summary>
        public long TerritoryId { get; private set; }

        private GridItemEditPanel editPanel;

        public virtual void Init(List<T> gridItems, Action onComplete)
        {
            gridItemControllers.Clear();
            currentItems.Clear();
            arrangeItemIds.Clear();

            // ショップから遷移（ステータスアップ アイテム付き）の場合、パラメータが入っているので、取得する
            long ownedItemId = -1;              // ステータスアップ アイテム
            // Both ids stay at -1 unless the scene parameters supply them; the selection and shop
            // paths below check them.
            long itemId = -1;                // ステータスアップ アイテム
            var sceneInfo = ApplicationMonoBehaviour<SceneManager>.Instance.currentScene;
            var param = new Dictionary<string, object>();
            if (sceneInfo != null)
            {
                // param is the scene's own dictionary, so the keys removed below are gone for
                // later Init calls such as a reset; "shop" is not removed.
                param = sceneInfo.info;
                if(sceneInfo.info != null)
                {
                    if (param.ContainsKey("territoryId"))
                    {
                        TerritoryId = (long)param["territoryId"];
                        param.Remove("territoryId");
                    }

                    // ショップから遷移（ステータスアップ アイテム付き）なら
                    if (param.ContainsKey("id"))
                    {
                        ownedItemId = (long)param["id"];
                        param.Remove("id");
                    }
                    if (param.ContainsKey("itemId"))
                    {
                        itemId = (long)param["itemId"];
                        param.Remove("itemId");
                    }
                }
            }

            // Handed to each controller as its completion callback. It acts only for the item
            // whose owned id matches the shop parameter: that controller is found, selected and
            // centred by the camera.
            Action<T> selectCameraMove = (gridItem) =>
            {
                // ショップから遷移（ステータスアップ アイテム付き）ならステータスアップ処理
                if (ownedItemId > 0 && itemId > 0 && gridItem.ownedIdentifiedItemId == ownedItemId)
                {
                    var controller = gridItemControllers.Find((each) =>
                    {
                        return each.gridItem.ownedIdentifiedItemId == ownedItemId;
                    });
                    Select(controller);

                    {
                        var cameraMgr = SingletonMonoBehaviour<Pocoran.Managers.CameraMoveManager>.Instance;
                        cameraMgr.MoveOnTarget(controller.transform, new UnityEngine.Vector2(0, -1), 1f);
                    }
                }
            };

            
            // Each item is copied into a new T so that edits change the copies and not the list
            // passed in, which OnSave and IsChange treat as the saved state.
            foreach(var gridItem in gridItems)
            {
                // 再Initなどで同アイテムが生成されないように配置用データを生成する
                var item = new T()
                {
                    itemId = gridItem.itemId,
                    ownedIdentifiedItemId = gridItem.ownedIdentifiedItemId,
                    rotation = gridItem.rotation,
                    x = gridItem.x,
                    y = gridItem.y,
                    z = gridItem.z,
                    territoryId = gridItem.territoryId,
                };

                currentItems.Add(item);
                arrangeItemIds.Add(item.ownedIdentifiedItemId);

                Create(item, false, selectCameraMove);
            }

            // プレゼント ボックスなどで、直接ショップを開いた場合
            // でもステータスアップアイテム付き
            if (itemId != -1)
            {
                var master = ApplicationMonoBehaviour<ServerMasterManager>.Instance.GetItemModel<ItemModelTerritory>(itemId);
                if (master != null)
                {
                    if (param.ContainsKey("shop"))
                    {
                        CreateFromShop(ownedItemId, master);
                    }
                }
            }

            // UI以外の場所をクリックしたら選択中のアイテムを配置する
            this.OnInputMouseClickAsObservable().Where(_ => Selected != null && !UGUIUtil.IsPointerOverUIObject()).Subscribe(_ =>
            {
                PutOn();
            }).AddTo(gameObject);

            SingletonMonoBehaviour<TutorialFingerManager>.Instance.RefreshFingerStatus();
            onComplete.Invoke();
            StartUpdateCameraPosition();
        }

        /// <summary>
        /// Returns null when no free position exists, and NewCreate then shows an alert and stops.
        /// </summary>
        public abstract IsometricPosition? FindPutablePosition(ItemTerritoryModel territoryModel, ItemModelTerritory master);
        public abstract void Refresh();
        public abstract long GetDefaultTerritoryId();
        public abstract void Save(Action onNext, Action<Exception> onError);
        /// <summary>
        /// The saved list: OnReset rebuilds from it, IsChange compares against it, and OnSave
        /// replaces its contents with currentItems.
        /// </summary>
        public abstract List<T> GetGridItems();
        public abstract List<T> GetRebuildList();
        public abstract void ExistEdit();


        /// <summary>
        /// Set by the camera-scroll loop; while true, drag events from controllers are ignored so
        /// the loop alone moves the selected item.
        /// </summary>
        private bool isCameraMoving = false;

        /// <summary>
        /// Builds a controller from the prefab, sends its clicks to Select and its drags to Move in
        /// the panel's current mode, and adds it to gridItemControllers.
        /// </summary>
        public virtual GridItemController Create(T gridItem, bool selected, Action<T> onComplete)
        {
            //グリッドアイテムのプレハブから、グリッドアイテムコントローラーを作成、生成してきたコントローラーは編集用の一覧に追加する。
            var controller = UnityEngine.GameObject.Instantiate(gridItemPrefab);

            //アイテムの表示を行う
            //コントローラー側でクリック・ドラッグの時の判定を出してもらっている。
            //選択中判定は編集画面コントローラー側で行うので、ここでは gridItem を渡すだけ
            controller.InitAsMoveableItem(gridItem, selected, onComplete);

            //その結果をもとに、発火させるものを選んで、発火命令を出す
            controller.OnClickAsObservable.Subscribe(x =>
            {
                //選択されたメソッドを呼ぶ
                Select(x);
            });

            
            
            controller.OnDragAsObservable.Where(_ => !isCameraMoving).Subscribe(x =>
            {
                //　処理が終了して戻ってきたら、選択したアイテムを移動させる
                controller.Move(x, editPanel.CurrentMode);
            });
            gridItemControllers.Add(controller);
            
            return controller;
        }

        private void StartUpdateCameraPosition()
        {
            // The inner rectangle is the central half of the screen. At 1920x1080, blankX is 480
            // and blankY is 270, so the rectangle spans x 480 to 1440 and y 270 to 810.
            float blankX = Screen.width / 4f, blankY = Screen.height / 4f;
            var rcScreenCorner = new Rect(blankX, blankY, Screen.width - (blankX * 2), Screen.height - (blankY * 2));
            DateTime prevDragCameraMoveTime = DateTime.Now;

            this.UpdateAsObservable().Subscribe(_ =>
            {
                // Scrolling runs only while an item is selected, the camera manager's
                // stopCameraMove is true and the panel exists; otherwise drags are allowed again.
                if (Selected == null || Selected.gridItem == null 
                    || !SingletonMonoBehaviour<CameraMoveManager>.Instance.stopCameraMove
                    || editPanel == null)
                {
                    // カメラを動かすの停止したことを伝える
                    isCameraMoving = false;
                    return;
                }

                // 時間の制約
                if ((DateTime.Now - prevDragCameraMoveTime).TotalMilliseconds < 60f)
                {
                    return;
                }

                // 現在のマウス座標取得
                Vector3 pointerPos = Input.mousePosition;
                Vector3 mousePosDiff = Vector3.zero;

                // 現在のマウス座標が画面外にいったら、差分計算
                if (pointerPos.x < rcScreenCorner.xMin)
                {
                    mousePosDiff.x = pointerPos.x - rcScreenCorner.xMin;
                }
                else if (rcScreenCorner.xMax < pointerPos.x)
                {
                    mousePosDiff.x = pointerPos.x - rcScreenCorner.xMax;
                }

                if (pointerPos.y < rcScreenCorner.yMin)
                {
                    mousePosDiff.y = pointerPos.y - rcScreenCorner.yMin;
                }
                else if (rcScreenCorner.yMax < pointerPos.y)
                {
                    mousePosDiff.y = pointerPos.y - rcScreenCorner.yMax;
                }


                //
                // 画像面外だった場合
                //
                if (mousePosDiff != Vector3.zero)
                {
                    // カメラの現在位置を画面座標に変換
                    var camPos = Camera.main.WorldToScreenPoint(Camera.main.transform.position);
                    // カメラの画面座標を、マウス座標差分だけ移動した位置のワールド座標を取得。
                    var movePos = Camera.main.ScreenToWorldPoint(camPos + mousePosDiff);

                    // 動かす先の座標でカメラを動かす
                    SingletonMonoBehaviour<Pocoran.Managers.CameraMoveManager>.Instance.Move(movePos, 0.25f);

                    // カメラを動かした時刻を記録する。
                    prevDragCameraMoveTime = DateTime.Now;

                    {
                        // 移動アイテムを動かす。
                        Vector3 mousePos = Camera.main.ScreenToWorldPoint(pointerPos);
                        // The selected item follows the pointer, less the grab offset stored on
                        // the controller, converted to an isometric point at height 0.
                        Vector3 temp = mousePos - Selected.dragAdjustment;
                        var newPos = IsometricUtil.WorldToIsometricPoint(temp, 0);
                        
                        Selected.Move(newPos, editPanel.CurrentMode);
                    }

                    // カメラを移動中であることを伝える
                    isCameraMoving = true;
                }
                else
                {
                    // カメラを動かすの停止したことを伝える
                    isCameraMoving = false;
                }
            });
        }

        /// <summary>
        /// ショップから来た場合は、新規作成する
        /// </summary>
        public abstract void CreateFromShop(long ownedIdentifiedItemId, ItemModelTerritory master);

        /// <summary>
        /// Commits any current selection first, then places a new item at a free position in the
        /// territory from the scene parameters, or at the default territory when that value is 0.
        /// </summary>
        public virtual void NewCreate(long ownedIdentifiedItemId, ItemModelTerritory master)
        {
            PutOn();

            var gridItem = new T();
            gridItem.itemId = master.id;
            gridItem.ownedIdentifiedItemId = ownedIdentifiedItemId;
            if (TerritoryId == 0)
            {
                gridItem.territoryId = GetDefaultTerritoryId();
            }
            else
            {
                gridItem.territoryId = TerritoryId;
            }

            var pos = FindPutablePosition(master.territoryModel, master);
            if (pos == null)
            {
                AlertManager.Instance.ShowAlert(AlertManager.AlertMessage.ARRANGE_SPACE_ERROR, true);
                return;
            }

            #region WallItem
            // A wall item whose x is less than its y is turned 180; for example, a position of
            // (3,5,0) gives rotation 180.
            if (master.IsWallItem())
            {
                if (pos.Value.x < pos.Value.y)
                {
                    gridItem.rotation = 180;
                }
            }
            #endregion

            gridItem.x = pos.Value.x;
            gridItem.y = pos.Value.y;
            gridItem.z = pos.Value.z;
            
            // The new controller starts selected. Its owned id is recorded here, but the item
            // enters currentItems only through PutOn.
            var controller = Create(gridItem, true, null);
            arrangeItemIds.Add(ownedIdentifiedItemId);
            Select(controller);

            {
                // 移動アイテムを見える位置にする
                var cameraMgr = SingletonMonoBehaviour<Pocoran.Managers.CameraMoveManager>.Instance;
                cameraMgr.MoveOnTarget(controller.transform, new UnityEngine.Vector2(0, -1), 1f);
            }
        }
        
        /// <summary>
        /// Commits the selection: the tile's minimum corner becomes the item's x, y and z, and the
        /// rotation is 180 when the controller is mirrored (localScale.x of -1) and 0 otherwise.
        /// </summary>
        public virtual void PutOn()
        {
            if (Selected == null)
            {
                return;
            }

            // 選択中を解除して
            Selected.IsEdit = false;
            // グリッドタイルを有効にする
            Selected.gridTile.On();

            // 現在のタイル座標
            var min = Selected.gridTile.Min;
            Selected.gridItem.x = min.x;
            Selected.gridItem.y = min.y;
            Selected.gridItem.z = min.z;
            Selected.gridItem.rotation = Selected.transform.localScale.x != -1 ? 0 : 180;
            Debug.Log("Puton!!!!!!");
            currentItems.AddIfNotExists(Selected.GetItemInfo<T>());

            editPanel.gameObject.SetActive(false);

            // 未選択
            Selected = null;

            SingletonMonoBehaviour<TutorialFingerManager>.Instance.RefreshFingerStatus();
        }

        /// <summary>
        /// Removes the controller from the list and drops the first item and first id with the same
        /// owned id. When nothing matches, Find yields null and nothing is removed from
        /// currentItems.
        /// </summary>
        protected void DetachGridItemController(GridItemController controller)
        {
            var removeOwnedItemId = controller.gridItem.ownedIdentifiedItemId;
            gridItemControllers.Remove(controller);
            var removeItem = currentItems.Find((e) =>
            {
                return e.ownedIdentifiedItemId == removeOwnedItemId;
            });
            currentItems.Remove(removeItem);
            arrangeItemIds.Remove(removeOwnedItemId);
        }

        /// <summary>
        /// Removes the selected item from the working lists, lets the subclass refresh, and then
        /// destroys the controller's GameObject.
        /// </summary>
        public virtual void PutOff()
        {
            DetachGridItemController(Selected);
            Refresh();

            SingletonMonoBehaviour<TutorialFingerManager>.Instance.RefreshFingerStatus();
            GameObject.Destroy(Selected.gameObject);
        }

        public virtual void Rotate()
        {
            Selected.Rotate();
        }

        /// <summary>
        /// 編集前に戻す
        /// </summary>
        public virtual void Cancel()
        {
            // Moves the tile back to the position recorded by Select and calls Rotate once when
            // the current rotation differs from the recorded one.
            Selected.gridTile.UpdatePosition(undoPos);
            if (Selected.gridTile.Rotation != undoRotation)
            {
                Selected.Rotate();
            }
        }

        /// <summary>
        /// アイテムが選択された時に呼ばれることを想定した処理
        /// </summary>
        public virtual void Select(GridItemController ic)
        {
            // If an item is already being edited, selecting it again does nothing. If its tile
            // cannot be placed where it is, the new selection is refused; otherwise it is
            // committed first.
            if (Selected != null && Selected.IsEdit)
            {
                if (ic == Selected)
                {
                    return;
                }
                if (!Selected.gridTile.IsPutable())
                {
                    return;
                }
                PutOn();
            }
            

            Selected = ic;
            Selected.IsEdit = true;
            // The tile is taken off the grid while the item is edited so it does not block its own
            // placement; PutOn puts it back on.
            Selected.gridTile.Off();
            undoPos = Selected.gridTile.Min;
            undoRotation = Selected.gridTile.Rotation;


            AppendEditGUIPanel(ic);

            // Only one follow loop runs at a time. The previous loop is disposed before the new
            // one keeps the panel two tiles up on both isometric axes from the item's corner, and
            // it hides the panel once nothing is selected.
            uiUpdateDisposable.Dispose();
            uiUpdateDisposable = this.UpdateAsObservable().Where((_) => editPanel != null && editPanel.isActiveAndEnabled == true).Subscribe(_ =>
            {
                if (Selected != null)
                {
                    editPanel.transform.position = IsometricUtil.IsometricToWorldPoint(Selected.gridTile.Min - new IsometricPosition(2, 2, 0));
                }
                else
                {
                    editPanel.gameObject.SetActive(false);
                }
            }).AddTo(this);
        }

        /// <summary>
        /// Runs only when the state machine is idle and holds it busy until Init completes. It
        /// turns off and destroys every controller, then rebuilds from the saved list, which drops
        /// unsaved edits.
        /// </summary>
        public virtual void OnReset(UICommonButton btn, PlayMakerFSM fsm)
        {
            if (!fsm.IsIdle())
            {
                return;
            }

            fsm.GoBusy();

            {
            foreach (var itemController in gridItemControllers)
            {
                if (itemController == null) continue;

                itemController.gridTile.Off();
                itemController.gameObject.SetActive(false);
                GameObject.Destroy(itemController.gameObject);
            }
            this.Init(GetGridItems(), () =>
            {

                Refresh();
                fsm.GoIdle();
            });
            }
        }

        /// <summary>
        /// Same rebuild as OnReset, but from the list that GetRebuildList supplies.
        /// </summary>
        public virtual void OnRemove(UICommonButton btn, PlayMakerFSM fsm)
        {
            if (!fsm.IsIdle())
            {
                return;
            }

            fsm.GoBusy();

            {
            foreach (var itemController in gridItemControllers)
            {
                itemController.gridTile.Off();
                itemController.gameObject.SetActive(false);
                GameObject.Destroy(itemController.gameObject);
            }
            this.Init(GetRebuildList(), () =>
            {

                Refresh();
                fsm.GoIdle();
            });
            }
        }

        public virtual void OnSave(UICommonButton btn, PlayMakerFSM fsm)
        {
            if (!fsm.IsIdle())
            {
                return;
            }

            // An item still being edited is committed so that its position is included in what
            // gets saved.
            if(Selected != null && Selected.IsEdit)
            {
                PutOn();
            }

            // ローカルDB復元用
            var rdb = ApplicationMonoBehaviour<Rdb>.Instance;
            // ToArray snapshots the current local rows, so errorAction can restore them after the
            // save has changed the tables.
            var userRoomOrig = rdb.GetDataSync<UserRoom>().ToArray();
            var userGardenOrig = rdb.GetDataSync<UserGarden>().ToArray();

            Action nextAction = () =>
            {
                // On success, the saved list's contents are replaced by the working items, so
                // IsChange then reports no change.
                var gridItems = GetGridItems();
                gridItems.Clear();
                gridItems.AddRange(currentItems);

                // プロフィールを強制更新しなくても、部屋編集やガーデン編集から戻った時にステータスが更新されるようにしておく
                if (ColomeUtil.IsScene(SceneManager.SceneName.RoomEdit))
                {
                    ApplicationMonoBehaviour<UserDataManager>.Instance.RefreshRoom();
                }
                else
                {
                    ApplicationMonoBehaviour<UserDataManager>.Instance.RefreshGarden();
                }

                ExistEdit();

                // TutorialStory判定機能拡張用のTriggerの記録と実行
                List<long> itemIds = new List<long>();
                // Distinct item ids are sent to the tutorial story manager as an idle task at
                // story priority, and the task counts as done when the manager calls back.
                currentItems.ForEach(a => itemIds.AddIfNotExists(a.itemId));
                var endFlag = false;
                IdleTaskManager.AddAction(() =>
                {
                    ApplicationMonoBehaviour<TutorialStoryManager>.Instance.ReceiveNormalUsedKey(itemIds, () =>
                    {
                        endFlag = true;
                    });
                }, () =>
                {
                    return endFlag;
                }, IdleTaskManager.Priority.Story);
            };

            // On failure, only the table for the current scene (rooms in RoomEdit, gardens
            // otherwise) is cleared and refilled from the snapshot; then the cover is hidden and
            // the state machine set idle.
            Action<Exception> errorAction = (ex) =>
            {
                if (rdb == null) {
                    rdb = ApplicationMonoBehaviour<Rdb>.Instance;
                }
                // ローカルDBに戻す
                if (ColomeUtil.IsScene(SceneManager.SceneName.RoomEdit))
                {
                    rdb.DeleteAll<UserRoom>();
                    rdb.InsertDataAll(userRoomOrig.ToList());
                }
                else
                {
                    rdb.DeleteAll<UserGarden>();
                    rdb.InsertDataAll(userGardenOrig.ToList());
                }

                
                PopupCover.Instance.Hide(this.name);
                fsm.GoIdle();
            };

            Save(nextAction, errorAction);
        }

        

        /// <summary>
        /// Reports a change when the counts differ, or when any working item has no saved item with
        /// the same owned id or differs from it in x, y, z or rotation. For example, 3 saved and 3
        /// working items, with one x changed from 4 to 5, returns true.
        /// </summary>
        public virtual bool IsChange()
        {
            var rooms = GetGridItems();
            if (rooms.Count != currentItems.Count)
            {
                return true;
            }

            foreach (var room in currentItems)
            {
                var hit = rooms.Find((a) =>
                {
                    return a.ownedIdentifiedItemId == room.ownedIdentifiedItemId;
                });
                if(hit == null)
                {
                    return true;
                }
                if (hit.x != room.x || hit.y != room.y || hit.z != room.z || hit.rotation != room.rotation)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// A single panel is created once, wired to PutOn, Cancel, PutOff, Rotate and OnShinka, and
        /// reused for every later selection.
        /// </summary>
        private void AppendEditGUIPanel(GridItemController gridItemController)
        {
            Debug.Log("編集用のパネルをアタッチします");
            // まだパネルを生成していなかったら、生成する
            if (editPanel == null)
            {
                editPanel = GameObject.Instantiate(editPanelPrefab);
                editPanel.Initialize(PutOn, Cancel, PutOff, Rotate, OnShinka);
                editPanel.transform.SetParent(editPanelArea, false);
            }
            // パネルを生成済みなら、必要に応じアクティブに
            else
            {
                if (!editPanel.isActiveAndEnabled)
                {
                    editPanel.gameObject.SetActive(true);
                }
            }
            var pos = IsometricUtil.IsometricToWorldPoint(gridItemController.gridTile.Min - new IsometricPosition(2, 2, 0));

            editPanel.OnChangeItem(gridItemController);
            // The evolve button's material and interactable state are reset on each selection so
            // that settings from a previous item do not carry over.
            editPanel.shinkaButton.image.material = null;
            editPanel.shinkaButton.interactable = true;

            var master = gridItemController.gridItem.GetMaster();

            // 壁アイテムの場合は回転・キャンセルボタンを非表示
            if (master.IsWallItem())
            {
                editPanel.rotateButton.gameObject.SetActive(false);
                editPanel.cancelButton.gameObject.SetActive(false);
            }
            else
            {
                editPanel.rotateButton.gameObject.SetActive(true);
                editPanel.cancelButton.gameObject.SetActive(true);
            }

            if (master.IsDoor() || master.IsHouse())
            {
                editPanel.bagButton.gameObject.SetActive(false);
            }
            else
            {
                editPanel.bagButton.gameObject.SetActive(true);
            }

            

            if (!master.IsShinkaItem())
            {
                editPanel.shinkaButton.gameObject.SetActive(false);
            }
            // 進化アイテムの場合進化ボタンを表示
            else
            {
                editPanel.shinkaButton.gameObject.SetActive(true);
                editPanel.naviEvolution.SetTargetId("evolution_" + master.GetItemId());
            }

            editPanel.naviPlace.SetTargetId("put_" + master.GetItemId());
            // 移動する前にパネルアタッチを行う
            editPanel.transform.SetParent(editPanelArea, false);
            // The panel is re-parented before its local position is set to the point computed from
            // the item's tile corner.
            editPanel.transform.localPosition = pos;
        }

        /// <summary>
        /// 進化
        /// </summary>
        private void OnShinka()
        {
            // Evolution starts only when the current brain state machine is idle; otherwise a
            // waiting alert is shown.
            PlayMakerFSM fsm = ColomeUtil.GetCurrentBrainFsm();
            if (fsm.IsIdle())
            {
                // The tile position and rotation are written into the item, in the same way as
                // PutOn, but the selection is not ended.
                var pos = Selected.gridTile.Min;

                // 場所情報は必ず更新しておく
                Selected.gridItem.x = pos.x;
                Selected.gridItem.y = pos.y;
                Selected.gridItem.z = pos.z;
                Selected.gridItem.rotation = Selected.transform.localScale.x != -1 ? 0 : 180;

                var selectedItemId = Selected.gridItem.itemId;
                List<ItemEvolutionTree> itemEvolutionTreeList = ApplicationMonoBehaviour<ServerMasterManager>.Instance.GetItemEvolutionTree();
                // Finds the evolution tree whose stages contain the selected item id; this is null
                // when none does.
                var item = itemEvolutionTreeList.Find((e) =>
                {
                    return e.itemEvolutionStage.Contains(selectedItemId);
                });

                Action positive = () =>
                {
                    // Selected is read when the popup is confirmed, not when the handler is built.
                    StartCoroutine(ApplicationMonoBehaviour<ShinkaManager>.Instance.StartShinka(Selected));
                };

                // With no popup prefab assigned, nothing happens.
                if (shinkaPopup != null)
                {
                    var popup = SingletonMonoBehaviour<PopupManager>.Instance.Create<ShinkaPopup>(shinkaPopup, null);
                    popup.SetInfo(selectedItemId, item, () =>
                    {
                        // ポップアップで"はい"
                        positive();

                    }, () =>
                    {
                        // "いいえ"
                    });
                }
            }
            else
            {
                AlertManager.Instance.ShowAlert(AlertManager.AlertMessage.EVOLVE_WAITING, false);
            }
        }

        /// <summary>
        /// 交換
        /// </summary>
        public virtual void Change(GridItemController gridItemController, long newItemId)
        {
            // Sets the selection so that PutOff in the next overload acts on this controller.
            Selected = gridItemController;
            Change(gridItemController.gridItem, newItemId);
        }

        /// <summary>
        /// 交換
        /// </summary>
        public virtual void Change(GridItem gridItem, long newItemId)
        {

            // 現在のアイテムをローカルDBとかから削除する。
            PutOff();

            // データ追加処理
            var newItem = new T()
            {
                itemId = newItemId,
                ownedIdentifiedItemId = gridItem.ownedIdentifiedItemId,
                rotation = gridItem.rotation,
                x = gridItem.x,
                y = gridItem.y,
                z = gridItem.z,
                territoryId = gridItem.territoryId,
            };
            
            currentItems.Add(newItem);
            // PutOff has already removed the id, so it is normally added back here; the check
            // stops duplicates.
            if (!arrangeItemIds.Contains(newItem.ownedIdentifiedItemId))
            {
                arrangeItemIds.Add(newItem.ownedIdentifiedItemId);
            }
            Debug.LogWarning(newItem);
            ApplicationMonoBehaviour<Rdb>.Instance.RegistrationDataAtLocalDB(newItem, true);
            Create(newItem, false, null);
        }

        /// <summary>
        /// GridItemControllerの初期化確認
        /// </summary>
        public bool IsInitAll()
        {
            // Returns true when every controller reports IsInit, including when there are no
            // controllers.
            foreach(var controller in gridItemControllers)
            {
                if (!controller.IsInit)
                {
                    return false;
                }
            }
            return true;
        }

    }

}

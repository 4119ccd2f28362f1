/*
 * Drives one grid item object: its tile position, its loaded visual prefab, its input streams and
 * its edit-time effects. There are two entry points. InitAsPlacedItem exposes click and long press
 * only, while InitAsMoveableItem adds dragging and the edit blink. Both store the item and its
 * master, set up gridTile and start the Initialize coroutine. That coroutine positions the tile,
 * loads the bundle prefab, collects its renderers and finally sets IsInit. Move, Rotate,
 * SetPosition and PutOn change the tile, checking placement through GridManager where they move or
 * rotate, and then reapply the layered sorting order. While IsEdit is true, a per-frame stream
 * pulses renderer brightness; while it is false, another stream resets the color every frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Selririx.Framework;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Triggers;
using Selririx.Pocoran.Utils;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Util;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.EventSystems;
using Selririx.Pocoran.Controller;

namespace Selririx.Pocoran.Controllers
{
    /// <summary>
    /// グリッドアイテムを制御するクラス
    /// </summary>
    public class GridItemController : CustomMonoBehaviour
    {
        /// <summary>
        /// グリッドアイテムのクリック
        /// </summary>
        public IObservable<GridItemController> OnClickAsObservable { get; private set; }
        /// <summary>
        /// グリッドアイテムのドラッグ
        /// </summary>
        public IObservable<IsometricPosition> OnDragAsObservable { get; private set; }
        /// <summary>
        /// グリッドアイテムの長押し
        /// </summary>
        public IObservable<GridItemController> OnLongPressAsObservable { get; private set; }
        /// <summary>
        /// Naviスクリプト
        /// </summary>
        private NaviComponent navi;
        /// <summary>
        /// 配置した際のグリッドアイテム
        /// </summary>
        public GridItem gridItem;
        /// <summary>
        /// グリッドのタイル情報
        /// </summary>
        public GridTile gridTile;
        /// <summary>
        /// アイテム詳細ポップアップ
        /// </summary>
        public ItemDetailPopup detailPopup;
        /// <summary>
        /// ドラッグ時の移動調整
        /// </summary>
        public Vector3 dragAdjustment;
        /// <summary>
        /// トレジャリー情報
        /// </summary>
        protected ItemModelTerritory master;
        /// <summary>
        /// アイテム本体
        /// </summary>
        protected GameObject itemSrc;
        /// <summary>
        /// 編集中かどうか
        /// </summary>
        public bool IsEdit { get; set; }
        /// <summary>
        /// アイテム本体の表示化
        /// </summary>
        protected Renderer[] rendererArray;
        /// <summary>
        /// グリッドアイテムの初期化完了
        /// </summary>
        public bool IsInit { get; set; }
        /// <summary>
        /// Direction flag for the blink: when true brightnessValue is decreasing, when false
        /// increasing.
        /// </summary>
        protected bool isLowerBrightness;
        /// <summary>
        /// Starts mid-range and is then kept bouncing between about 0.40 and 0.95 by
        /// ApplyMoveingEffect.
        /// </summary>
        protected float brightnessValue = 0.5f;
        /// <summary>
        /// マスターデータ取得
        /// </summary>
        public ItemModelTerritory MasterData
        {
            get { return master; }
        }

        /// <summary>
        /// アイテムを置くためにの初期化
        /// </summary>
        /// <param name="gridItem"></param>
        /// <param name="onComplete"></param>
        public virtual void InitAsPlacedItem<T>(T gridItem, Action<T> onComplete) where T : GridItem
        {
            this.gridItem = gridItem;
            master = gridItem.GetMaster();
            name = master.GetItemId().ToString();
            gridTile.Init(master.territoryModel);
            // Initialization continues as a coroutine, so rendererArray and IsInit are not yet set
            // when this method returns.
            StartCoroutine(Initialize(gridItem, false, onComplete));

            var observableTrigger = gameObject.AddComponent<ObservableCustomPointerTrigger>();
            // Publish().RefCount() shares one trigger subscription among all subscribers and drops
            // it when the last one unsubscribes.
            OnClickAsObservable = observableTrigger.OnPointerClickEventAsObservable()
                .Select(_ => this)
                .Publish()
                .RefCount();
            OnLongPressAsObservable = observableTrigger.OnLongPointerDownAsObservable().
                Select(_ => this).Publish().RefCount();
        }

        /// <summary>
        /// アイテムを移動できるようにするための初期化
        /// </summary>
        /// <param name="gridItem"></param>
        public virtual void InitAsMoveableItem<T>(T gridItem, bool edit, Action<T> onComplete) where T : GridItem
        {
            this.gridItem = gridItem;
            master = gridItem.GetMaster();
            name = master.GetItemId().ToString();
            gridTile.Init(master.territoryModel);
            StartCoroutine(Initialize(gridItem, edit, onComplete));

            var observableTrigger = gameObject.AddComponent<ObservableEventTrigger>();
            OnClickAsObservable = observableTrigger.OnPointerDownAsObservable()
                .Select(_ => this)
                .Publish()
                .RefCount();

            //ドラッグ開始
            observableTrigger.OnBeginDragAsObservable().Subscribe(_ =>
            {
                // Camera panning is suspended for the whole drag and restored in the end-drag
                // handler below.
                CameraMoveManager.Instance.stopCameraMove = true;
                // Offset between the pointer's world point and the tile's Min corner at drag
                // start, so the item keeps its grab point instead of jumping its corner to the
                // pointer; pointer at (3,2) with corner at (2,1) gives (1,1).
                dragAdjustment = Camera.main.ScreenToWorldPoint(Input.mousePosition) -
                                 IsometricUtil.IsometricToWorldPoint(gridTile.Min);
            });
            //ドラッグ終わり
            observableTrigger.OnEndDragAsObservable()
                .Subscribe(_ =>
            {
                CameraMoveManager.Instance.stopCameraMove = false;
            });
            //ドラッグ中
            OnDragAsObservable = observableTrigger.OnDragAsObservable()
                .Where(_ => IsEdit)
                .Select(_ => IsometricUtil.WorldToIsometricPoint(Camera.main.ScreenToWorldPoint(Input.mousePosition) - dragAdjustment))
                .Where(i => i.x != gridTile.Min.x || i.y != gridTile.Min.y)
                .Publish()
                .RefCount();

            // Both effect streams are subscribed once here and are mutually exclusive through
            // IsEdit.
            ApplyMoveingEffect();
            ApplyMoveingEndEffect();
        }

        /// <summary>
        /// アイテムを初期化
        /// </summary>
        /// <param name="gridItem"></param>
        /// <param name="edit"></param>
        private IEnumerator Initialize<T>(T gridItem, bool edit, Action<T> onComplete) where T : GridItem
        {
            if(navi == null){
                navi = this.GetOrAddComponent<NaviComponent>(gameObject);
            }
            navi.SetTargetId("item_" + gridItem.itemId);
            var isopos = gridItem.GetPosition();
            // Only a rotation of exactly 180 flips the tile; any other value keeps its default
            // orientation.
            if (gridItem.rotation == 180)
            {
                gridTile.Rotate();
            }
            if (edit)
            {
                gridTile.UpdatePosition(isopos);
            }
            else
            {
                gridTile.SetPosition(isopos);
            }
            bool isAssetDownLoadComplete = false;
            // The asset is looked up as bundleId plus "_prefab"; AddTo ties the subscription to
            // this object's lifetime.
            SingleAssetBundleManager.Instance.Load<GameObject>(master.bundleId + "_prefab", false)
                .Subscribe(src =>
                {
                    itemSrc = (GameObject)Instantiate(src);
                    itemSrc.transform.SetParent(transform, false);
                    itemSrc.transform.localPosition = master.territoryModel.GetOrigin;
                    isAssetDownLoadComplete = true;
                })
                .AddTo(gameObject);

            // Polls each frame until the load callback sets the flag; if the load never emits, the
            // coroutine never continues and IsInit stays false.
            while (!isAssetDownLoadComplete)
            {
                yield return null;
            }

            rendererArray = itemSrc.GetComponentsInChildren<Renderer>();

            // Before this point SetSortingOrder does nothing, because rendererArray is still null.
            SetSortingOrder();

            // rendererArray is not re-read while waiting, so with at least one renderer this
            // passes on the next check, and with none the coroutine stops here and IsInit stays
            // false.
            yield return new WaitUntil(()=>{return rendererArray.Length > 0;});

            IsInit = true;
            if(onComplete!=null){
                onComplete(gridItem);
            }
        }

        /// <summary>
        /// 移動
        /// </summary>
        /// <param name="targetPosition"></param>
        public virtual void Move(IsometricPosition targetPosition, GridItemEditPanel.ModeKind modeKind)
        {
            // Wall items ignore modeKind: they only move to a wall position GridManager finds,
            // rotating automatically to fit it.
            if (master.IsWallItem())
            {
                var putablePos = GridManager.Instance.FindPutableWallPosition(targetPosition, gridTile.territoryModel);
                if (putablePos != null)
                {
                    gridTile.MoveWithAutoRotate(putablePos.Value);
                }
            }
            else
            {
                switch (modeKind)
                {
                    case GridItemEditPanel.ModeKind.Cross:
                        // Cross mode asks GridManager for a putable position near the target and
                        // does nothing if it finds none.
                        var putablePos = GridManager.Instance.FindPutablePosition(targetPosition, gridTile.territoryModel, gridTile.Rotation);
                        if (putablePos != null)
                        {
                            gridTile.Move(putablePos.Value);
                        }
                        break;
                    case GridItemEditPanel.ModeKind.Slide:
                        // Slide mode converts the target using the tile's current z, so the item
                        // moves within its present height.
                        targetPosition = targetPosition.IsometricToIsometric(gridTile.Min.z);
                        if (GridManager.Instance.IsPutableWithoutWall(targetPosition, gridTile.territoryModel, gridTile.Rotation))
                        {
                            gridTile.Move(targetPosition);
                        }
                        break;
                    case GridItemEditPanel.ModeKind.Updown:
                        // Updown mode converts the target using the whole current Min position
                        // rather than its z alone.
                        targetPosition = targetPosition.IsometricToIsometric(gridTile.Min);
                        if (GridManager.Instance.IsPutableWithoutWall(targetPosition, gridTile.territoryModel, gridTile.Rotation))
                        {
                            gridTile.Move(targetPosition);
                        }
                        break;
                }

            }
            // The sorting order is refreshed even when no move was allowed.
            SetSortingOrder();
        }

        /// <summary>
        /// 回転
        /// </summary>
        public virtual void Rotate()
        {
            var min = gridTile.Min;
            var territoryModel = gridTile.territoryModel;
            // Toggles between 0 and 180: 180 becomes 0, while 0 or any other value becomes 180.
            var rotation = gridTile.Rotation == 180 ? 0 : 180;// 回転角度を決める
            if (master.IsWallItem())
            {
                // Placement is checked at the current Min with the new rotation before turning;
                // wall items use IsPutable and others IsPutableWithoutWall, and a failed check
                // leaves the item unturned.
                if (GridManager.Instance.IsPutable(min, territoryModel, rotation))
                {
                    gridTile.Rotate();
                }
            }
            else
            {
                if (GridManager.Instance.IsPutableWithoutWall(min, territoryModel, rotation))
                {
                    gridTile.Rotate();
                }
            }
        }

        /// <summary>
        /// 座標をセットする
        /// Journey演出用
        /// </summary>
        public virtual void SetPosition(IsometricPosition pos)
        {
            gridTile.SetPosition(pos);
            SetSortingOrder();
        }

        /// <summary>
        /// On演出
        /// </summary>
        public virtual void PutOn()
        {
            gridTile.On();
            SetSortingOrder();
        }

        /// <summary>
        /// Off演出
        /// </summary>
        public virtual void PutOff()
        {
            // Unlike PutOn, this does not reapply the sorting order.
            gridTile.Off();
        }

        /// <summary>
        /// 描画順序を決める
        /// </summary>
        public virtual void SetSortingOrder()
        {
            SetSortingOrder(gridTile.GetSortingOrder());
        }
        public virtual void SetSortingOrder(int sortingOrder)
        {
            if (rendererArray != null)
            {
                foreach (Renderer r in rendererArray)
                {
                    // Name checks run in order, so "front" wins over "middle"; with a base of 10,
                    // front renderers get 12, middle ones 11 and all others 10.
                    if (r.name.Contains("front"))
                    {
                        r.sortingOrder = sortingOrder + 2;
                    }
                    else if (r.name.Contains("middle"))
                    {
                        r.sortingOrder = sortingOrder + 1;
                    }
                    else
                    {
                        r.sortingOrder = sortingOrder;
                    }
                }
            }
        }

        /// <summary>
        /// アイテム情報を取得
        /// </summary>
        /// <returns></returns>
        public virtual T GetItemInfo<T>() where T : GridItem
        {
            // Returns null when the stored item is not a T.
            return gridItem as T;
        }

        /// <summary>
        /// リストデータに変換
        /// </summary>
        /// <param name="gridItem"></param>
        /// <returns></returns>
        private TerritoryItemModel Convert(GridItem gridItem)
        {
            var tItem = new TerritoryItemModel();
            tItem.itemId = gridItem.itemId;
            // The casts drop any fractional part, so a coordinate of 2.7 becomes 2.
            tItem.x = (int)gridItem.x;
            tItem.y = (int)gridItem.y;
            tItem.z = (int)gridItem.z;
            tItem.rotation = (int)gridItem.rotation;
            return tItem;
        }

        private Renderer GetRenderer(GridItem gridItem)
        {
            if (master.IsSpineAnimationItem())
            {
                // Spine items use the MeshRenderer of their SkeletonAnimation; other items use the
                // first SpriteRenderer found in the children.
                var sa = gameObject.GetComponentInChildren<SkeletonAnimation>();
                return sa.GetComponent<MeshRenderer>();
            }
            return gameObject.GetComponentInChildren<SpriteRenderer>();
        }

        private void ApplyMoveingEffect()
        {
            //点滅を舞うよ
            this.UpdateAsObservable().Where(_ => IsEdit)
                .Where(_ => rendererArray != null && rendererArray.Length > 0)
                .Select(_ =>
                    {
                        // Each frame the value moves by Time.deltaTime toward one bound and
                        // reverses past it; at 60 fps, going from 0.40 to 0.95 takes roughly 33
                        // frames.
                        if (brightnessValue > 0.95f)
                        {
                            isLowerBrightness = true;
                        }
                        if (brightnessValue < 0.40f)
                        {
                            isLowerBrightness = false;
                        }

                        if (isLowerBrightness)
                        {
                            brightnessValue -= Time.deltaTime;
                        }
                        else
                        {
                            brightnessValue += Time.deltaTime;
                        }
                        return brightnessValue;
                    })

                .Subscribe(value =>
                    {
                        for (int i = 0; i < rendererArray.Length; i++)
                        {
                            RendererUtil.SetColor(rendererArray[i], value);
                        }
                    })
                    .AddTo(this);
        }

        private void ApplyMoveingEndEffect()
        {
            // While not editing, this resets every renderer's color on each frame, which undoes
            // the blink as soon as IsEdit turns false.
            this.UpdateAsObservable().Where(_ => !IsEdit)
                .Where(_ => rendererArray != null&&rendererArray.Length>0)
                .Subscribe(_ =>
                {
                    for (int i = 0; i < rendererArray.Length; i++)
                    {
                        RendererUtil.RestColor(rendererArray[i]);
                    }
                })
                .AddTo(this);
        }
    }
}

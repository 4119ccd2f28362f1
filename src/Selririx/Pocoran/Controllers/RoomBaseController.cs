/*
 * Shows a room's floor and wall by loading prefabs from asset bundles and parenting them under two
 * scene sprites. Initialize and Change route each territory item to SetFloor or SetWall by its
 * type. These skip an item already loaded and otherwise start an asynchronous load. Each load owns
 * a temporary loader object. When it succeeds, the new prefab replaces the previous instance and
 * the previous item's bundle is released; on error the current floor or wall stays.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UniRx;
using Selririx.Framework;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Model;

namespace Selririx.Pocoran.Controllers
{
    public class RoomBaseController : CustomMonoBehaviour
    {
        /// <summary>
        /// Parent and sorting reference for the floor prefab instance.
        /// </summary>
        public SpriteRenderer floorSpirte;
        public SpriteRenderer wallSprite;

        /// <summary>
        /// Last floor item whose prefab finished loading; null until the first load succeeds.
        /// </summary>
        private ItemModelTerritory floorMaster;
        private ItemModelTerritory wallMaster;
        private GameObject objFloor;
        private GameObject objWall;
        /// <summary>
        /// Temporary object owning the pending floor load's subscription through AddTo, so
        /// destroying it ends that subscription.
        /// </summary>
        private GameObject floorLoader;
        private GameObject wallLoader;

        /// <summary>
        /// ユーザデータから初期化する.
        /// </summary>
        /// <param name="models">Models.</param>
        public void Initialize(UserRoom[] models)
        {
            // Walks the array from the end, so for several floors the entry nearest index 0 is
            // requested last and its loader replaces the earlier ones.
            for (int i = models.Length - 1; i >= 0; i--)
            {
                var model = models[i].GetMaster();
                if (model.IsFloor())
                {
                    SetFloor(models[i].GetMaster());
                }
                else
                if (model.IsWall())
                {
                    SetWall(models[i].GetMaster());
                }
            }
        }

        private IEnumerator SetRoomBaseImage(UserRoom[] models)
        {
            yield return new WaitUntil(() => ((floorMaster != null) && (wallMaster != null)));
        }

        /// <summary>
        /// 背景を変更する.
        /// </summary>
        /// <param name="itemId">Item identifier.</param>
        public void Change(long itemId)
        {
            // An item that is neither floor nor wall is ignored.
            var master = ApplicationMonoBehaviour<ServerMasterManager>.Instance.GetItemModel<ItemModelTerritory>(itemId);
            if (master.IsFloor())
            {
                SetFloor(master);
            }
            else
            if (master.IsWall())
            {
                SetWall(master);
            }
        }

        private IEnumerator InnerChange(long itemId)
        {
            var master = ApplicationMonoBehaviour<ServerMasterManager>.Instance.GetItemModel<ItemModelTerritory>(itemId);
            var newSprite = new Sprite();
            var isSprteLoadComplete = false;
            SingleAssetBundleManager.Instance.Load<Sprite>(master.GetBundleId() + "_png", false)
            .Subscribe(sprite =>
            {
                newSprite = sprite;
                isSprteLoadComplete = true;
            });
            while (!isSprteLoadComplete)
            {
                yield return null;
            }
            yield return null;
            //セットする
            if (master.IsFloor())
            {
                floorSpirte.sprite = newSprite;
                yield break;
            }
            if (master.IsWall())
            {
                wallSprite.sprite = newSprite;
                yield break;
            }
        }

        /// <summary>
        /// 床をセットする.
        /// </summary>
        /// <param name="master">Master.</param>
        private void SetFloor(ItemModelTerritory master)
        {
            // Compares only with the last completed load, so requesting an item that is still
            // loading starts a fresh load.
            if ((floorMaster != null) && (floorMaster.GetItemId() == master.GetItemId()))
            {
                return;
            }
            NormalLoadFloor(master);
        }

        /// <summary>
        /// 壁をセットする.
        /// </summary>
        /// <param name="master">Master.</param>
        private void SetWall(ItemModelTerritory master)
        {
            if ((wallMaster != null) && (wallMaster.GetItemId() == master.GetItemId()))
            {
                return;
            }
            NormalLoadWall(master);
        }

        private void NormalLoadFloor(ItemModelTerritory master)
        {
            // Destroying the previous loader ends its pending subscription, so only the latest
            // floor request completes.
            if (floorLoader != null)
            {
                Destroy(floorLoader);
            }
            //ゲームオブジェクトとして Instantiate して登録する
            floorLoader = new GameObject("Load:" + master.GetPrefabBundleId());

            SingleAssetBundleManager.Instance.Load<GameObject>(master.GetPrefabBundleId(), false)
            .Subscribe(
                prefab =>
                {
                    var obj = Instantiate(prefab) as GameObject;
                    obj.transform.SetParent(floorSpirte.transform);
                    // Prefabs not authored at unit x scale get a fixed position and scale; those
                    // at scale 1 are reset to the identity transform.
                    if (obj.transform.localScale.x != 1.0f)
                    {
                        obj.transform.localPosition = new Vector3(0.0f, 0.01f, 0.0f);
                        obj.transform.localScale = new Vector3(1.559f, 1.296f, 1.0f);
                    }
                    else
                    {
                        obj.transform.localPosition = Vector3.zero;
                        obj.transform.localScale = Vector3.one;
                    }
                    var renderer = obj.GetComponent<SpriteRenderer>();
                    // Copies the floor sprite's sorting layer and order so the prefab draws in the
                    // same place.
                    renderer.sortingLayerID = floorSpirte.sortingLayerID;
                    renderer.sortingOrder = floorSpirte.sortingOrder;

                    if (objFloor != null)
                    {
                        Destroy(objFloor);
                    }
                    objFloor = obj;
                    // Runs before floorMaster is overwritten because it needs the previous item's
                    // bundle id to release it.
                    if (floorMaster != null)
                    {
                        AssetBundleManager.Instance.complete.Remove(floorMaster.GetPrefabBundleId());
                        AssetBundleStorage.Instance.Remove(floorMaster.GetPrefabBundleId(), true);
                    }
                    floorMaster = master;
                    // Removing the loader after success also disposes the finished subscription.
                    Destroy(floorLoader);
                },
                error =>
                {
                    // On error the current floor object and floorMaster are left unchanged.
                    Destroy(floorLoader);
                }
            ).AddTo(floorLoader);
        }

        /// <summary>
        /// Same flow as the floor loader, but parented under the wall sprite with its own fixed
        /// scale.
        /// </summary>
        private void NormalLoadWall(ItemModelTerritory master)
        {
            if (wallLoader != null)
            {
                Destroy(wallLoader);
            }
            //ゲームオブジェクトとして Instantiate して登録する
            wallLoader = new GameObject("Load:" + master.GetPrefabBundleId());

            SingleAssetBundleManager.Instance.Load<GameObject>(master.GetPrefabBundleId(), false)
            .Subscribe(
                prefab =>
                {
                    var obj = Instantiate(prefab) as GameObject;
                    obj.transform.SetParent(wallSprite.transform);
                    // Prefabs not at unit x scale get a fixed wall scale at the origin; others get
                    // the identity transform.
                    if (obj.transform.localScale.x != 1.0f)
                    {
                        obj.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
                        obj.transform.localScale = new Vector3(1.6f, 1.653f, 1.0f);
                    }
                    else
                    {
                        obj.transform.localPosition = Vector3.zero;
                        obj.transform.localScale = Vector3.one;
                    }
                    var renderer = obj.GetComponent<SpriteRenderer>();
                    renderer.sortingLayerID = wallSprite.sortingLayerID;
                    renderer.sortingOrder = wallSprite.sortingOrder;

                    if (objWall != null)
                    {
                        Destroy(objWall);
                    }
                    objWall = obj;
                    // Releases the previous wall's bundle before wallMaster is replaced.
                    if (wallMaster != null)
                    {
                        AssetBundleManager.Instance.complete.Remove(wallMaster.GetPrefabBundleId());
                        AssetBundleStorage.Instance.Remove(wallMaster.GetPrefabBundleId(), true);
                    }
                    wallMaster = master;
                    Destroy(wallLoader);
                },
                error =>
                {
                    Destroy(wallLoader);
                }
            ).AddTo(wallLoader);
        }
    }
}

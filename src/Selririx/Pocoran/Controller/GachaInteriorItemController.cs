/*
 * Places one room interior item on the isometric grid and loads its prefab. Init sets up the grid
 * tile footprint, rotation and position, then loads the prefab asset bundle through an observable.
 * When the prefab arrives it is instantiated under this object, and its renderers get sorting
 * orders based on the tile. The init flag is false while loading and set back to true on success
 * or failure, so callers can poll IsInit. OnDestroy releases the bundle id from both the asset
 * bundle manager and the storage.
 */
using Selririx.Framework;
using Selririx.Pocoran.Data;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Utils;
using JsonFx.Json;
using UniRx;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.UI;
namespace Selririx.Pocoran.Controller
{
    public class GachaInteriorItemController : MonoBehaviour
    {
        public UserRoom info;
        public GridTile gridTile;

        AssetBundleManager manager;
        Selririx.Pocoran.Manager.AssetBundleStorage storage;
        string bundleId;

        public GameObject item;
        /// <summary>
        /// True before Init and after the load ends; false only while the prefab is loading.
        /// </summary>
        bool init = true;

        public bool IsInit()
        {
            return init;
        }

        public void Init(UserRoom info)
        {
            init = false;
            manager = SingletonMonoBehaviour<AssetBundleManager>.Instance;
            storage = ApplicationMonoBehaviour<Selririx.Pocoran.Manager.AssetBundleStorage>.Instance;
            this.info = info;

            ItemTerritoryModel model = info.GetMaster().GetTerritoyModel();

            gridTile.Init(model);
            // Only a rotation of 180 turns the tile; any other value keeps the default
            // orientation.
            if (info.rotation == 180)
            {
                gridTile.Rotate();
            }
            gridTile.SetPosition(info.GetPosition());

            name = info.GetMaster().GetItemName();
            transform.localPosition = IsometricUtil.IsometricToWorldPoint(info.GetPosition());

            bundleId = info.GetMaster().GetPrefabBundleId();
            SingletonMonoBehaviour<SingleAssetBundleManager>.Instance.Load<GameObject>(bundleId)
                .Subscribe(prefab =>
                {
                    item = Instantiate(prefab);
                    item.transform.SetParent(transform, false);
                    // model.GetOrigin offsets the prefab within its tile footprint.
                    item.transform.localPosition = model.GetOrigin;

                    // Child renderers are layered on the tile's order by name: "front" gets +2,
                    // "middle" +1 and others +0; e.g. with order 10 a renderer named "chair_front"
                    // draws at 12. A name holding both words counts as front, since front is
                    // checked first.
                    var order = gridTile.GetSortingOrder();
                    var renderers = item.GetComponentsInChildren<Renderer>();
                    if (renderers != null)
                    {
                        foreach (var r in renderers)
                        {
                            if (r.name.Contains("front"))
                            {
                                r.sortingOrder = order + 2;
                            }
                            else if (r.name.Contains("middle"))
                            {
                                r.sortingOrder = order + 1;
                            }
                            else
                            {
                                r.sortingOrder = order;
                            }
                        }
                    }

                    init = true;
                }, error =>
                {
                    init = true;
                }).AddTo(gameObject);
        }

        private void OnDestroy()
        {
            // Manager and storage are set only in Init, so these checks skip cleanup for an item
            // that was never initialised.
            if (manager != null)
            {
                manager.complete.Remove(bundleId);
            }
            if (storage != null)
            {
                storage.Remove(bundleId, true);
            }
        }
    }
}

/*
 * Spawns one item under this transform per recommendation dictionary and keeps every item, so
 * Refresh can update each of them. Each item's display bundle ID is collected into bundleIds
 * through AddIfNotExists.
 */
namespace Selririx.Pocoran.Controller
{
    using System;
    using System.Collections.Generic;
    using Selririx.Framework;
    using Selririx.Pocoran.Controllers.Common;
    using Selririx.Pocoran.Util;
    using Selririx.Pocoran.Utils;

    using UnityEngine;

    public class RecommendContainerController : UIMonoBehaviour
    {
        public TabBaseItemController itemPrefab = null;

        private List<string> bundleIds = new List<string>();

        private List<TabBaseItemController> items = new List<TabBaseItemController>();
        
        public void Init<T>(List<Dictionary<string, object>> recommendItems, System.Action<T> onClickedAction, Func<bool> onClickedTerm) where T : TabBaseItemController
        {
            // Both lists are emptied first, so a second Init replaces the tracked items and IDs.
            this.items.Clear();
            this.bundleIds.Clear();
            for (int i = 0; i < recommendItems.Count; i++)
            {
                // The as-cast yields null when the prefab is not a T, so itemPrefab must match the
                // type the caller asks for.
                var item = GameObject.Instantiate(this.itemPrefab) as T;
                item.transform.SetParent(this.transform);
                item.transform.localScale = Vector2.one;
                item.Init(recommendItems[i]);
                item.SetAction<T>(onClickedAction, onClickedTerm);
                items.Add(item);
                bundleIds.AddIfNotExists(item.master.GetDispBundleId());
            }
        }

        public List<string> GetBundleIds()
        {
            // Returns the list itself rather than a copy, so a later Init clears what earlier
            // callers hold.
            return this.bundleIds;
        }

        public void Refresh()
        {
            foreach (var item in this.items)
            {
                item.Refresh();
            }
        }
    }
}

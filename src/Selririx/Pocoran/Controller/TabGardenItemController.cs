/*
 * Builds static per-tab lists of owned garden items grouped by master item, then drives each tab
 * cell's badges, greying and stack count. SetUp gathers owned items newest-first, groups their
 * instance ids under the negated master item id, and files each group's row dictionary under
 * several tab keys. CreateArrangedData rebuilds only the arranged lists from those same groups, so
 * SetUp must run first. Each cell reads its row in OnInit, and Refresh compares the row's ids with
 * the arranged list the row holds.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using Selririx.Framework;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Utils;


namespace Selririx.Pocoran.Controller
{
    
    public class TabGardenItemController : TabBaseItemController
    {
        /// <summary>
        /// Maps a tab key to its rows; one row dictionary object is added to several lists, so
        /// every tab showing an item shares it.
        /// </summary>
        public static Dictionary<String, List<Dictionary<String, object>>> itemArgs = new Dictionary<String, List<Dictionary<String, object>>>();

        private long itemId;
        private List<long> ownedIdentifiedItemIds;
        private List<long> arranged;
        private ItemModelTerritory _master;

        /// <summary>
        /// Instance ids flagged as newly obtained, filled by SetUp and read by OnInit for the new
        /// badge.
        /// </summary>
        private static List<long> newOwnedItemIds = new List<long>();
        /// <summary>
        /// Groups keyed by the negation of the master item id, so every lookup and insert must
        /// negate the id the same way.
        /// </summary>
        private static Dictionary<long, Data> datas = new Dictionary<long, Data>();

        /// <summary>
        /// Set Up
        /// </summary>
        public static void SetUp(List<long> arranged)
        {
            // Clearing all three static collections makes SetUp a full rebuild; without it a
            // second call would duplicate every row.
            itemArgs.Clear();
            newOwnedItemIds.Clear();
            datas.Clear();

            //----------------------------------
            // Collect owned items
            //----------------------------------
            List<OwnedGardenItem> items = new List<OwnedGardenItem>();
            items.AddRange(ApplicationMonoBehaviour<UserDataManager>.Instance.GetGardenItem());

            // Sorts descending by obtained time, so each group's id list is newest first, which
            // later decides which instance GetUnusedOwnedIdentifiedId returns.
            items.Sort((x, y) => {
                return y.GetObtainedAt().CompareTo(x.GetObtainedAt());
            });


            int lenItem = items.Count;
            for (int i = 0; i < lenItem; i++){
                OwnedGardenItem item = items[i];
                ItemModelTerritory master = item.GetMaster();
            }
            //----------------------------------
            // Associate owned items with miscellaneous tabs depending on their kind
            //----------------------------------
            for (int i = 0; i < lenItem; i++)
            {
                OwnedGardenItem item = items[i];
                // The new flag is recorded before the master check, so an item without a master
                // still counts as new but gets no row.
                if (item.IsNewGetItem())
                {
                    newOwnedItemIds.Add(item.id);
                }

                ItemModelTerritory master = item.GetMaster();
                if (master == null)
                {
                    continue;
                }

                // Example: instances 11 (newer) and 10 of item 500 end up as one Data under key
                // -500 with ids [11, 10].
                if (!datas.ContainsKey(-item.itemId)) {
                    Data data = new Data();
                    data.itemId = item.itemId;
                    data.ownedIdentifiedItemId.Add(item.id);
                    data.master = master;
                    datas[-item.itemId] = data;
                } else {
                    Data data = datas[-item.itemId];
                    data.ownedIdentifiedItemId.Add(item.id);
                }
            }

            foreach (var kv in datas)
            {
                var dict = new Dictionary<String, object>();
                dict[ItemIdColumn] = kv.Value.itemId;
                // Stores the id list and the caller's arranged list by reference, so later changes
                // to that arranged list are visible to Refresh without rebuilding rows.
                dict[IdColumn] = kv.Value.ownedIdentifiedItemId;
                dict[ArrangedColumn] = arranged;

                // Every row also goes into the list keyed by AllKey and NewKey joined with a
                // hyphen, and into the one keyed by its category and NewKey.
                AddDictionary(String.Format("{0}-{1}", AllKey, NewKey), dict);
                AddDictionary(String.Format("{0}-{1}", kv.Value.master.GetCategory(), NewKey), dict);
                
                foreach (var key in kv.Value.master.GetTabKeys())
                {
                    AddDictionary(key, dict);
                }
            }

            // -- browsStatus check --
            ApplicationMonoBehaviour<BrowsStatusManager>.Instance.Check(BrowsStatusManager.Key.GardenIten);
        }

        public static void CreateArrangedData(List<long> arranged)
        {
            Dictionary<String, List<Dictionary<String, object>>> argsDic = new Dictionary<String, List<Dictionary<String, object>>>();
            argsDic.Add(ArrangedKey, new List<Dictionary<string, object>>());

            foreach(KeyValuePair<long, Data> kv in datas) {
                // Skips groups with no instance in arranged; a group is kept as soon as one of its
                // instances is arranged.
                if (kv.Value.ownedIdentifiedItemId.TrueForAll(a => !arranged.Contains(a))) {
                    continue;
                }

                var dict = new Dictionary<String, object>();
                dict[ItemIdColumn] = kv.Value.itemId;
                dict[IdColumn] = kv.Value.ownedIdentifiedItemId;
                dict[ArrangedColumn] = arranged;

                // Each kept row lands both in the ArrangedKey list and in a per-category list
                // built from ArrangedFormat.
                string arrangedCategory = String.Format(ArrangedFormat, kv.Value.master.GetCategory());

                if(!argsDic.ContainsKey(arrangedCategory)) {
                    argsDic.Add(arrangedCategory, new List<Dictionary<string, object>>());
                }

                argsDic[ArrangedKey].Add(dict);
                argsDic[arrangedCategory].Add(dict);
            }

            foreach(KeyValuePair<String, List<Dictionary<String, object>>> kv in itemArgs) {
                // Empties every existing list whose key ends with the ArrangedFormat suffix, so a
                // category that no longer has arranged items is left empty rather than stale. Only
                // list contents change here, not the dictionary being enumerated.
                if (kv.Key.EndsWith(String.Format(ArrangedFormat, String.Empty))) {
                    kv.Value.Clear();
                }
            }

            foreach(KeyValuePair<String, List<Dictionary<String, object>>> kv in argsDic) {
                if (!itemArgs.ContainsKey(kv.Key)) {
                    itemArgs[kv.Key] = new List<Dictionary<string, object>>();
                }
                // Replaces the contents in place, so any holder of the old list reference sees the
                // new rows.
                itemArgs[kv.Key].Clear();
                itemArgs[kv.Key].AddRange(kv.Value);
            }
        }


        /// <summary>
        /// Creates the list for a key on first use, then appends the row.
        /// </summary>
        private static void AddDictionary(String key, Dictionary<String, object> dict)
        {
            if (!itemArgs.ContainsKey(key))
            {
                itemArgs[key] = new List<Dictionary<String, object>>();
            }
            itemArgs[key].Add(dict);
        }

        /// <summary>
        /// One group per master item: its id, its master, and the ids of all owned instances in
        /// newest-first order.
        /// </summary>
        private class Data
        {
            public long itemId;
            public ItemModelTerritory master;
            public List<long> ownedIdentifiedItemId = new List<long>();
        }

        public Image imgNew;
        public ImageSelector imgEvolution;
        public Text txtCount;
        public GameObject objPack;
        public Material grayScale;

        public GameObject objLimited;
        public GameObject objSpecial;
        public GameObject objEvolution;
        public GameObject objExchange;
        public GameObject[] objRarity;

        protected override void OnInit()
        {
            // ＵＩ初期化
            itemId = info.GetLong(ItemIdColumn);
            // Reads the row built by SetUp or CreateArrangedData; both columns hold list
            // references shared with the static data.
            ownedIdentifiedItemIds = info[IdColumn] as List<long>;
            arranged = info[ArrangedColumn] as List<long>;

            SetMaster(itemId);
            _master = master as ItemModelTerritory;

            if (_master != null)
            {
                // The new badge shows only when every instance in the group is flagged new.
                imgNew.enabled = ownedIdentifiedItemIds.TrueForAll
                    (a => newOwnedItemIds.Contains (a));

                for (int i = 0; i < objRarity.Length; ++i) {
                    // Lights the first rarity objects up to the rarity value; rarity 3 activates
                    // indices 0 to 2.
                    objRarity[i].SetActive (i < _master.GetRarity ());
                }

                PlacementModel placementModel = _master.GetPlacement ();
                // The limited mark shows when there is no placement or the placement is of the
                // other type.
                objLimited.SetActive (placementModel == null || placementModel.IsOtherType);
                objSpecial.SetActive (_master.HasSpecialDispType());
                objExchange.SetActive (placementModel != null && placementModel.IsTypeExchange);

                if (_master.GetShinkaFlag())
                {
                    ItemEvolutionTree tree = ApplicationMonoBehaviour<ServerMasterManager>.Instance.GetEvolutionTree(itemId);
                    if (tree == null)
                    {
                        objEvolution.SetActive(false);
                    }
                    else
                    {
                        objEvolution.SetActive(true);
                        // Stage index 0 picks sprite 0; any other index, including -1 when the id
                        // is not in the stage list, picks sprite 1.
                        imgEvolution.Set(tree.itemEvolutionStage.IndexOf(itemId) == 0 ? 0 : 1, true);
                    }
                }
                else
                {
                    objEvolution.SetActive(false);
                }

                Refresh();
            }
            else
            {
                // Without a master the cell is hidden and Refresh is never called.
                Debug.LogError(itemId + " is Error");
                gameObject.SetActive(false);
            }
        }

        public override void Refresh()
        {
            base.Refresh();

            // Greys the image and halves its alpha once every instance is arranged.
            if (IsAllArranged())
            {
                imgItem.spriteImage.material = grayScale;
                imgItem.spriteImage.color = new Color(1, 1, 1, 0.5f);
            }
            else
            {
                imgItem.spriteImage.material = null;
                imgItem.spriteImage.color = new Color(1, 1, 1, 1);
            }

            var allCount = ownedIdentifiedItemIds.Count;
            var count = ownedIdentifiedItemIds.FindAll (a => !arranged.Contains (a)).Count;
            // Counts unarranged instances; the badge hides when none are left or only one is
            // owned. Example: 5 owned, 2 arranged gives "03", and counts above 99 show as "99".
            if (count == 0 || allCount == 1) {
                objPack.SetActive (false);
            } else {
                count = Mathf.Min (count, 99);
                Debug.Log ("TabInteriorItem Refresh Count = " + count);
                objPack.SetActive (true);
                txtCount.text = count.ToString ("00");
            }
        }

        public long GetItemId()
        {
            return itemId;
        }

        public ItemModelTerritory GetMaster()
        {
            return _master;
        }

        public bool IsArranged()
        {
            // True as soon as any one instance is arranged.
            var len = ownedIdentifiedItemIds.Count;
            for (int i = 0; i < len; i++)
            {
                var id = ownedIdentifiedItemIds[i];
                if (arranged.Contains(id))
                {
                    return true;
                }
            }
            return false;
        }

        public bool IsAllArranged()
        {
            // Returns true for an empty id list, since no unarranged instance exists.
            var len = ownedIdentifiedItemIds.Count;
            for (int i = 0; i < len; i++)
            {
                var id = ownedIdentifiedItemIds[i];
                if (arranged.Contains(id))
                {
                    continue;
                }
                else
                {
                    return false;
                }
            }
            return true;
        }

        public long GetUnusedOwnedIdentifiedId()
        {
            if (IsAllArranged())
            {
                // -1 marks that no instance is free; GetUnusedGardenItem checks for a negative id
                // to return null.
                return -1;
            }

            // Find walks the newest-first list, so this returns the newest unarranged instance.
            return ownedIdentifiedItemIds.Find(a => !arranged.Contains(a));
        }

        public OwnedGardenItem GetUnusedGardenItem()
        {
            var id = GetUnusedOwnedIdentifiedId();
            if (id < 0)
            {
                return null;
            }
            else
            {
                // The as cast yields null if the looked-up item is not an OwnedGardenItem.
                return ApplicationMonoBehaviour<OwnedItemManager>.Instance.GetIdentifiedItemById(id) as OwnedGardenItem;
            }
        }
    }
}

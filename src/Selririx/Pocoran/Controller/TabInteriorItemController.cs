/*
 * Drives one cell in the interior item tab and builds the data those cells are made from. The
 * nested info class walks the user's owned interior items, newest obtained first. It groups them
 * into one info dictionary per master item id, or one per owned item when packing is refused, and
 * files each dictionary under tab, category and "all-new" style keys. A cell's OnInit reads one
 * such dictionary and sets the rarity, limited, special, exchange, evolution and gift badges. It
 * then calls Refresh, which greys the icon when every owned copy is arranged and shows how many
 * copies are still free. Every dictionary holds the same arranged list object passed to
 * Initialize, so later changes to that list show up on the next Refresh.
 */
using System.Collections.Generic;
using UnityEngine;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Utils;
using Selririx.Pocoran.Managers;
using Selririx.Framework;
using Selririx.Pocoran.Model;

namespace Selririx.Pocoran.Controller
{
    public class TabInteriorItemController : TabBaseItemController
    {
        /// <summary>
        /// Extra column keys for each info dictionary; the class-name prefix keeps them apart from
        /// the plain "itemId", "id" and "Arranged" keys.
        /// </summary>
        protected const string TOTAL_COUNT_COLUMN = "TabInteriorItemController$TOTAL_COUNT_COLUMN";
        protected const string IS_NEW_ITEM_COLUMN = "TabInteriorItemController$IS_NEW_GET_ITEM_COLUMN";
        protected const string IS_ARRAGNED_COLUMN = "TabInteriorItemController$IS_ARRAGNED_COLUMN";
        protected const string IS_GIFT_RECIEVED_COLUMN = "TabInteriorItemController$IS_GIFT_RECIEVED_COLUMN";
        protected const string OWNED_INTERIOR_ITEM_COLUMN = "TabInteriorItemController$OWNED_INTERIOR_ITEM_COLUMN";

        /// <summary>
        /// Copied from the info dictionary in OnInit: the master item id, the owned instance ids
        /// packed into this cell, and the ids currently arranged.
        /// </summary>
        protected long itemId;
        protected List<long> ownedIdentifiedItemIds;
        protected List<long> arranged;

        /// <summary>
        /// The base master cast to the territory item type; OnInit reads rarity, placement and
        /// evolution data from it.
        /// </summary>
        private ItemModelTerritory _master;

        public UnityEngine.UI.Image imgNew;
        public ImageSelector imgEvolution;
        public UnityEngine.UI.Text txtCount;
        public GameObject objPack;
        public Material grayScale;
        public GameObject objLimited;
        public GameObject objSpecial;
        public GameObject objEvolution;
        public GameObject objExchange;
        public GameObject objGiftRecieved;
        /// <summary>
        /// True only when the dictionary has the gift column and it holds true.
        /// </summary>
        public bool IsGiftRecieved { get; private set; }

        public GameObject[] objRarity;

        protected override void OnInit()
        {
            itemId = info.GetLong(ItemIdColumn);
            ownedIdentifiedItemIds = info[IdColumn] as List<long>;
            arranged = info[ArrangedColumn] as List<long>;

            SetMaster( itemId );
            _master = master as ItemModelTerritory;

            // Only the presence of the key matters; Initialize adds it just when some packed copy
            // is newly obtained.
            imgNew.enabled = info.ContainsKey(IS_NEW_ITEM_COLUMN);

            // Activates the first N rarity objects, where N is the master's rarity; e.g. rarity 2
            // with five objects turns on indexes 0 and 1 only.
            for (int i = 0; i < objRarity.Length; i++)
            {
                objRarity[i].SetActive(i < _master.GetRarity());
            }

            PlacementModel placement = _master.GetPlacement();
            // A missing placement counts as limited, the same as an other-type placement, while
            // the exchange badge needs a placement to exist.
            objLimited.SetActive( placement == null || placement.IsOtherType );
            objSpecial.SetActive( _master.HasSpecialDispType() );
            objExchange.SetActive( placement != null && placement.IsTypeExchange );


            // The evolution badge needs both the evolution flag and a tree; image 0 marks an item
            // at the first stage of the tree, image 1 any other position.
            if (_master.GetShinkaFlag())
            {
                ItemEvolutionTree tree = ServerMasterManager.Instance.GetEvolutionTree(itemId);
                if (tree == null)
                {
                    objEvolution.SetActive( false );
                }
                else
                {
                    objEvolution.SetActive(true);
                    imgEvolution.Set(tree.itemEvolutionStage.IndexOf(itemId) == 0 ? 0 : 1, true);
                }
            }
            else
            {
                objEvolution.SetActive(false);
            }

            object isGiftRecieved;
            // TryGetValue runs before the cast, so a dictionary without the gift key yields false
            // instead of an exception.
            IsGiftRecieved = info.TryGetValue(IS_GIFT_RECIEVED_COLUMN, out isGiftRecieved) && (bool)isGiftRecieved == true;

            // The pack object is handed to the base field before Refresh runs, because Refresh
            // calls the base refresh first.
            packedCountTextParent = objPack;
            Refresh();
        }

        public override void Refresh()
        {
            base.Refresh();

            // Greys the icon at half alpha when no owned copy is left to place.
            if (IsAllArranged())
            {
                SetItemDisableColor();
            }
            else
            {
                ResetItemColor();
            }

            // Counts owned copies not in the arranged list; e.g. ids {5, 8, 9} with 8 arranged
            // give totalCount 3 and availableCount 2, so the badge shows "02".
            int totalCount = ownedIdentifiedItemIds.Count;
            int availableCount = ownedIdentifiedItemIds.FindAll(a => !arranged.Contains(a)).Count;

            // The badge is hidden when nothing is left to place or when the cell stands for a
            // single copy; otherwise the count is capped at 99 so it fits in two digits.
            if (availableCount == 0 || totalCount == 1)
            {
                objPack.SetActive(false);
            }
            else
            {
                availableCount = Mathf.Min(availableCount, 99);
                Debug.Log("TabInteriorItem Refresh Count = " + availableCount);
                objPack.SetActive(true);
                SetPackCount(availableCount);
            }

            objGiftRecieved.SetActive(IsGiftRecieved);
        }

        protected override void SetPackCount(int availableCount)
        {
            // The "00" format pads to two digits, so 7 shows as "07".
            txtCount.text = availableCount.ToString("00");
        }

        public override void ResetItemColor()
        {
            // Clearing the material and restoring full opacity undo SetItemDisableColor.
            imgItem.spriteImage.material = null;
            imgItem.spriteImage.color = new Color( 1f, 1f, 1f, 1f );
        }

        public override void SetItemDisableColor()
        {
            imgItem.spriteImage.material = grayScale;
            imgItem.spriteImage.color = new Color(1f, 1f, 1f, 0.5f);
        }

        public long GetItemId()
        {
            return itemId;
        }

        public List<long> GetOwnedIdentifiedItemIds()
        {
            return ownedIdentifiedItemIds;
        }

        public ItemModelTerritory GetMaster()
        {
            return _master;
        }

        /// <summary>
        /// True as soon as any owned copy is in the arranged list; an empty owned list gives false.
        /// </summary>
        public bool IsArranged()
        {
            int len = ownedIdentifiedItemIds.Count;
            for (int i = 0; i < len; i++)
            {
                long id = ownedIdentifiedItemIds[i];
                if (arranged.Contains(id))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True when every owned copy is arranged; an empty owned list gives true, so that cell
        /// would be greyed.
        /// </summary>
        public virtual bool IsAllArranged()
        {
            int len = ownedIdentifiedItemIds.Count;
            for (int i = 0; i < len; i++)
            {
                long id = ownedIdentifiedItemIds[i];
                if (!arranged.Contains(id))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns the first unarranged id in list order, or -1 when none is left; for lists built
        /// by Initialize this is the most recently obtained free copy.
        /// </summary>
        public long GetUnusedOwnedIdentifiedId()
        {
            if (IsAllArranged())
            {
                return -1;
            }
            else
            {
                return ownedIdentifiedItemIds.Find(a => !arranged.Contains(a));
            }
        }

        /// <summary>
        /// Resolves the free copy through the owned item manager; returns null when every copy is
        /// arranged or the found item is not an interior item.
        /// </summary>
        public OwnedInteriorItem GetUnusedInteriorItem()
        {
            long id = GetUnusedOwnedIdentifiedId();
            if (id == -1)
            {
                return null;
            }
            else
            {
                OwnedIdentifiedItem item = OwnedItemManager.Instance.GetIdentifiedItemById(id);
                return item as OwnedInteriorItem;
            }
        }

        /// <summary>
        /// Maps list keys, such as tab keys, "all-new", "category-new" and "all-arrange", to the
        /// info dictionaries shown under them; one dictionary can sit in several lists.
        /// </summary>
        public class TabInteriorItemControllerInfo : Dictionary<string, List<Dictionary<string, object>>>
        {
            public virtual void Initialize(List<long> arranged)
            {
                // Clearing first means a repeated call rebuilds every list instead of adding
                // duplicates.
                Clear();

                List<OwnedInteriorItem> interiorItems = new List<OwnedInteriorItem>();
                interiorItems.AddRange(UserDataManager.Instance.GetInteriorItem());
                // Newest obtained first, so id lists and category lists follow that order.
                interiorItems.Sort((x, y) => { return y.GetObtainedAt().CompareTo(x.GetObtainedAt()); });

                // One map from instance id to owned item, shared by every dictionary through the
                // owned-item column; Add throws on a repeated instance id.
                Dictionary<long, OwnedInteriorItem> allIndentifiedItemIds = new Dictionary<long, OwnedInteriorItem>();

                int count = interiorItems.Count;
                Dictionary<long, Dictionary<string, object>> itemIdInfo = new Dictionary<long, Dictionary<string, object>>();
                for (int i = 0; i < count; i++)
                {
                    OwnedInteriorItem item = interiorItems[i];

                    if (!CanDisplay(item))
                    {
                        continue;
                    }

                    long itemId = item.itemId;
                    Dictionary<string, object> info = null;

                    bool canPack = CanPack(item);
                    // A new dictionary is made when packing is refused or the master id has none
                    // yet; e.g. three copies of item 100 with packing allowed give one dictionary
                    // with three ids and a total count of 3.
                    if (!canPack || !itemIdInfo.TryGetValue(itemId, out info))
                    {

                        info = new Dictionary<string, object>();
                        info["itemId"] = itemId;
                        info["id"] = new List<long>();
                        info[TOTAL_COUNT_COLUMN] = 0;
                        info[OWNED_INTERIOR_ITEM_COLUMN] = allIndentifiedItemIds;
                        info["Arranged"] = arranged;

                        ItemModelTerritory model = item.GetMaster();
                        List<string> tabKeys = model.GetTabKeys();
                        foreach (string key in tabKeys)
                        {
                            AddCategoryItem(key, null, info);
                        }

                        // Each dictionary is filed under its master's tab keys, "all-new" and its
                        // "category-new" list once, at creation; later copies only update it.
                        AddCategoryItem("all", "new", info);
                        AddCategoryItem(model.GetCategory(), "new", info);

                        // Unpacked items are not remembered, so each one gets its own dictionary.
                        if (canPack)
                        {
                            itemIdInfo.Add(itemId, info);
                        }

                        OnInfoCreated(item, info);
                    }

                    (info["id"] as List<long>).Add(item.id);
                    allIndentifiedItemIds.Add(item.id, item);

                    // These flags become true if any packed copy has them and are never reset to
                    // false.
                    if (item.IsNewGetItem())
                    {
                        info[IS_NEW_ITEM_COLUMN] = true;
                    }
                    if (item.IsGift)
                    {
                        info[IS_GIFT_RECIEVED_COLUMN] = true;
                    }

                    // The count is stored boxed as int, so it must be unboxed as int before one is
                    // added.
                    info[TOTAL_COUNT_COLUMN] = (int)info[TOTAL_COUNT_COLUMN] + 1;
                    OnInfoUpdated(item, info);
                }
            }

            /// <summary>
            /// Subclass hooks: whether copies of one master id share a dictionary, which items show
            /// at all, and reactions when a dictionary is created or updated.
            /// </summary>
            protected virtual bool CanPack(OwnedInteriorItem item)
            {
                return true;
            }

            protected virtual bool CanDisplay(OwnedInteriorItem item)
            {
                return true;
            }

            protected virtual void SortInteriorItem(List<OwnedInteriorItem> items)
            {
                items.Sort((x, y) => { return y.GetObtainedAt().CompareTo(x.GetObtainedAt()); });
            }

            protected virtual void OnInfoCreated(OwnedInteriorItem item, Dictionary<string, object> info) { }

            protected virtual void OnInfoUpdated(OwnedInteriorItem item, Dictionary<string, object> info) { }

            /// <summary>
            /// Rebuilds the "all-arrange" list from "all-new": a dictionary is added when at least
            /// one of its ids is in the given arranged list; either list is created empty if
            /// missing.
            /// </summary>
            public void UpdateArrangedData(List<long> arranged)
            {
                List<Dictionary<string, object>> arrangedItem = GetCategoryItems("all-arrange", null);
                List<Dictionary<string, object>> arrangeableItem = GetCategoryItems("all", "new");
                arrangedItem.Clear();
                foreach (Dictionary<string, object> info in arrangeableItem)
                {
                    List<long> ids = info["id"] as List<long>;
                    if (!ids.TrueForAll(a => !arranged.Contains(a)))
                    {
                        arrangedItem.Add(info);
                    }
                }
            }

            private List<Dictionary<string, object>> GetCategoryItems(string category, string subCategory)
            {
                // A null subcategory gives the bare category as the key; otherwise ("all", "new")
                // gives "all-new".
                string key = subCategory != null ? string.Format("{0}-{1}", category, subCategory) : category;
                List<Dictionary<string, object>> items = null;
                // A missing key and a stored null list both lead to a fresh list, so callers
                // always get a list they can add to.
                if (!TryGetValue(key, out items) || items == null)
                {
                    items = new List<Dictionary<string, object>>();
                    this[key] = items;
                }
                return items;
            }

            private void AddCategoryItem(string category, string subCategory, Dictionary<string, object> info)
            {
                GetCategoryItems(category, subCategory).Add(info);
            }
        }
    }
}

/*
 * Builds and shows grid cells for the player's owned fashion items. The nested info class turns
 * the owned-item list into per-tab lists of info dictionaries, folding packable copies of one item
 * id into a single entry that holds an id list and a running count. Each cell then reads its entry
 * in OnInit and Refresh to set badges, a grayscale look for items worn elsewhere, and a two-digit
 * count of copies still free. Initialize must run before cells are built from its lists, and all
 * entries it builds share one id-to-item map.
 */
using UnityEngine;
using System.Collections.Generic;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;
using Selririx.Framework;

namespace Selririx.Pocoran.Controller {

    public class TabFashionItemController : TabOutfitChangeItemController {

        /// <summary>
        /// Keys shared between the info builder below and the cell; both sides use these constants,
        /// so changing a value keeps them in step.
        /// </summary>
        protected const string TOTAL_COUNT_COLUMN = "TabFashionItemController$TOTAL_COUNT_COLUMN";
        protected const string IS_NEW_ITEM_COLUMN = "TabFashionItemController$IS_NEW_GET_ITEM_COLUMN";
        protected const string IS_GIFT_RECIEVED_COLUMN = "TabFashionItemController$IS_GIFT_RECIEVED_COLUMN";
        protected const string OWNED_FASHION_ITEM_COLUMN = "TabFashionItemController$OWNED_FASHION_ITEM_COLUMN";

        public UnityEngine.UI.Image imgNew;
        public Material grayScale;
        public List<long> otherEquiped;
        public GameObject objSpecial;
        public GameObject objLimited;
        public GameObject objExchange;
        public GameObject objGiftRecieved;
        public GameObject[] objRarity;

        [SerializeField]
        private UnityEngine.UI.Text packedCountText;

        /// <summary>
        /// Every owned-instance id folded into this cell; GetCurrentSelectedCount and
        /// GetSelectableItem both walk this list.
        /// </summary>
        public List<long> ownedIdentifiedItemIdList;

        /// <summary>
        /// Last count written to packedCountText; it starts at -1 so the first positive count
        /// always writes the text.
        /// </summary>
        private int currentPackedCount = -1;

        public bool IsGiftRecieved { get; private set; }

        protected override void OnInit() {
            base.OnInit();

            if(info.ContainsKey(TabFashionItemController.IdListColumn)) {
                ownedIdentifiedItemIdList = info[TabFashionItemController.IdListColumn] as List<long>;
            }
            var itemModel = ApplicationMonoBehaviour<ServerMasterManager>.Instance.GetItemModel<ItemModelCategorized>(this.itemId);
            objSpecial.SetActive(itemModel.HasSpecialDispType());
            var placement = itemModel.GetPlacement();

            // When the other-equipped list is present, the new badge comes from the owned-item
            // flag, and the cell turns grayscale if its instance is already worn in that list.
            if(info.ContainsKey(TabFashionItemController.OtherEquipedColumn)) {
                this.otherEquiped = info[TabFashionItemController.OtherEquipedColumn] as List<long>;
                this.imgNew.enabled = info.ContainsKey(TabFashionItemController.IS_NEW_ITEM_COLUMN);
                this.imgItem.spriteImage.material = otherEquiped.Contains(this.ownedIdentifiedItemId) ? this.grayScale : null;

            } else {
                this.otherEquiped = null;
                this.imgItem.spriteImage.material = null;
                this.imgNew.enabled = false;
                if(placement != null) {
                    switch(placement.Type) {
                        case "gacha":
                            this.imgNew.enabled = placement.IsNewGachaItem(ApplicationMonoBehaviour<DateTimeManager>.Instance.GetManagedTime());
                            break;
                        case "exchange":
                            this.imgNew.enabled = placement.IsNewExchangeItem(ApplicationMonoBehaviour<DateTimeManager>.Instance.GetManagedTime());
                            break;
                    }
                }
            }

            if(placement == null) {
                this.objLimited.SetActive(false);
                this.objExchange.SetActive(false);
            } else {
                this.objLimited.SetActive(placement.IsOtherType);
                this.objExchange.SetActive(placement.IsTypeExchange);
            }

            // Lights the first GetRarity() star objects; for rarity 3 with five objects, indices 0
            // to 2 show and 3 and 4 hide.
            for(int i = 0; i < objRarity.Length; ++i) {
                objRarity[i].SetActive(i < itemModel.GetRarity());
            }

            // The builder only writes the gift key when true, so a missing key means not a gift.
            this.IsGiftRecieved = info.TryGetValue(TabFashionItemController.IS_GIFT_RECIEVED_COLUMN, out var isGiftRecieved) && (bool)isGiftRecieved == true;

            // Caches the count label's parent so Refresh can hide the whole label group.
            this.packedCountTextParent = this.packedCountText.transform.parent.gameObject;
        }

        public override void Refresh() {

            base.Refresh();

            int totalCount;
            object totalCountValue = null;
            // Entries without a total, such as those made by SetWearingDictionaries, count as zero
            // and so never show a count.
            if(info.TryGetValue(TOTAL_COUNT_COLUMN, out totalCountValue)) {
                totalCount = (int)totalCountValue;
            } else {
                totalCount = 0;

            }

            // Copies still free are the total, minus one if this instance is worn in the other
            // list, minus one more if worn here. For a total of 3 with both true, 1 remains and
            // the label reads 01.
            int availableCount = totalCount;
            if(otherEquiped != null && otherEquiped.Contains(ownedIdentifiedItemId)) {
                --availableCount;
            }
            if(this.Equiped) {
                --availableCount;
            }


            // A single copy never shows a count, even when it is free.
            if(availableCount <= 0 || totalCount == 1) {
                this.packedCountTextParent.SetActive(false);
            } else {
                this.SetPackCount(availableCount);
                this.packedCountTextParent.SetActive(true);
            }

            this.objGiftRecieved.SetActive(this.IsGiftRecieved);
        }

        protected override void UpdateItemState() {
            // The free count passed to UpdatePackState is owned copies minus those in
            // equipedIdList; the equipped mark shows if any copy is in use.
            int usedCount = GetCurrentSelectedCount();
            this.UpdatePackState(ownedIdentifiedItemIdList.Count - usedCount);

            this.imgEquiped.enabled = usedCount > 0;
        }

        protected override void SetPackCount(int availableCount) {

            // Skips rewriting the label when the count has not changed.
            if(currentPackedCount == availableCount) {
                return;
            }
            currentPackedCount = availableCount;

            // D2 pads to two digits: 5 shows as 05, 12 as 12.
            packedCountText.text = string.Format("{0:D2}", availableCount);

        }

        public int GetCurrentSelectedCount() {
            int count = 0;
            foreach(var v in ownedIdentifiedItemIdList) {
                if(equipedIdList.Contains(v)) {
                    count++;
                }
            }
            return count;
        }

        public override long GetSelectableItem() {
            // Returns the first owned copy not yet equipped, in list order, or 0 when every copy
            // is equipped or the list is empty.
            foreach(var v in ownedIdentifiedItemIdList) {
                if(!equipedIdList.Contains(v)) {
                    return v;
                }
            }
            return 0;
        }

        public override void ResetItemColor() {

            // Only resets when some material is set, restoring full opacity together with the
            // default material.
            if(this.imgItem.spriteImage.material != null) {
                this.imgItem.spriteImage.material = null;
                this.imgItem.spriteImage.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
            }
        }

        public override void SetItemDisableColor() {
            // Grayscale plus half alpha marks the item as unavailable; the check avoids redoing
            // the change when the item is already gray.
            if(this.imgItem.spriteImage.material != this.grayScale) {
                this.imgItem.spriteImage.material = this.grayScale;
                this.imgItem.spriteImage.color = new Color(1.0f, 1.0f, 1.0f, 0.5f);
            }
        }

        /// <summary>
        /// Maps tab keys to lists of cell info dictionaries. Plain category keys hold the displayed
        /// entries, hyphenated keys such as 'all-new' hold the same entry objects again, and
        /// 'all-wearing' holds the current outfit.
        /// </summary>
        public class TabFashionItemControllerInfo : Dictionary<string, List<Dictionary<string, object>>> {

            public virtual void Initialize(List<long> equiped, List<long> otherEquiped) {

                // Clears the earlier lists and sorts equiped in place, which the BinarySearch
                // below needs; the caller's list is reordered.
                this.Clear();
                equiped.Sort();

                List<OwnedFashionItem> items = new List<OwnedFashionItem>();
                items.AddRange(ApplicationMonoBehaviour<UserDataManager>.Instance.GetFashionItem(false));
                // The default sort puts the newest obtained item first, so a packed entry starts
                // with the id of its most recent copy.
                this.SortFasionItem(items);

                var itemCount = items.Count;

                // One map from instance id to owned item, shared by reference by every entry;
                // Dictionary.Add throws if two items share an id.
                var OwnedFashionItemDict = new Dictionary<long, OwnedFashionItem>();

                Dictionary<long, Dictionary<string, object>> packableItemDictionaries = new Dictionary<long, Dictionary<string, object>>();

                for(int i = 0; i < itemCount; ++i) {

                    var item = items[i];
                    if(!this.CanDisplay(item)) {
                        continue;
                    }

                    var itemId = item.itemId;
                    Dictionary<string, object> dic = null;
                    bool canPack = this.CanPack(item);

                    // A new entry is made for each non-packable item, or for the first copy of a
                    // packable item id; later copies reuse it. Example: three copies of item 500
                    // give one entry with three ids and a total of 3.
                    if(!canPack || !packableItemDictionaries.TryGetValue(itemId, out dic)) {

                        dic = CreateDictionary(item.id, item.itemId, equiped);

                        // The entry goes once each into the item's tab key lists, its category's
                        // new list, and the all-new list.
                        var categories = item.GetMaster().GetTabKeys();
                        foreach(var category in categories) {
                            this.AddCategoryItem(category, null, dic);
                        }
                        dic["idList"] = new List<long>();
                        dic["OtherEquipedColumn"] = otherEquiped;
                        dic[TabFashionItemController.TOTAL_COUNT_COLUMN] = 0;
                        dic[TabFashionItemController.OWNED_FASHION_ITEM_COLUMN] = OwnedFashionItemDict;
                        this.AddCategoryItem(item.GetCategory(), "new", dic);
                        this.AddCategoryItem("all", "new", dic);

                        if(canPack) {
                            packableItemDictionaries.Add(itemId, dic);
                        }

                        // OnInfoCreated runs once per entry, while OnInfoUpdated below runs once
                        // per item folded into it.
                        OnInfoCreated(item, dic);
                    }

                    (dic["idList"] as List<long>).Add(item.id);
                    OwnedFashionItemDict.Add(item.id, item);
                    // The first equipped copy marks the entry and becomes its id, so the cell
                    // stands for the copy being worn.
                    if(!dic.ContainsKey("__EQP") && 0 <= equiped.BinarySearch(item.id)) {
                        dic.Add("__EQP", true);
                        dic["id"] = item.id;
                    }
                    // The new and gift flags are set if any folded copy has them.
                    if(item.IsNewGetItem()) {
                        dic[TabFashionItemController.IS_NEW_ITEM_COLUMN] = true;
                    }
                    if(item.IsGift) {
                        dic[TabFashionItemController.IS_GIFT_RECIEVED_COLUMN] = true;
                    }
                    dic[TabFashionItemController.TOTAL_COUNT_COLUMN] = (int)dic[TabFashionItemController.TOTAL_COUNT_COLUMN] + 1;

                    OnInfoUpdated(item, dic);
                }
            }

            /// <summary>
            /// Hooks for subclasses: by default every item is shown, and all copies of one item id
            /// share an entry.
            /// </summary>
            protected virtual bool CanPack(OwnedFashionItem item) {
                return true;
            }
            protected virtual bool CanDisplay(OwnedFashionItem item) {
                return true;
            }

            protected virtual void SortFasionItem(List<OwnedFashionItem> items) {
                items.Sort((OwnedFashionItem x, OwnedFashionItem y) => {
                    return y.GetObtainedAt().CompareTo(x.GetObtainedAt());
                });
            }

            protected virtual void OnInfoCreated(OwnedFashionItem item, Dictionary<string, object> info) {
            }
            protected virtual void OnInfoUpdated(OwnedFashionItem item, Dictionary<string, object> info) {
            }

            private List<Dictionary<string, object>> GetCategoryItems(string key) {
                List<Dictionary<string, object>> ret = null;
                // Creates the list on first use, and also replaces a stored null.
                if(!this.TryGetValue(key, out ret) || ret == null) {
                    ret = new List<Dictionary<string, object>>();
                    this[key] = ret;
                }
                return ret;
            }

            private void AddCategoryItem(string category, string subCategory, Dictionary<string, object> info) {
                // With a sub-category the key joins both parts with a hyphen, so 'all' and 'new'
                // give 'all-new'; without one, the category alone is the key.
                var key = subCategory != null ? string.Format("{0}-{1}", category, subCategory) : category;
                this.GetCategoryItems(key).Add(info);
            }

            public void SetWearingDictionaries(UserOutfit outfit, List<long> equiped, List<long> otherEquiped) {
                // Each worn item gets its own unpacked entry without a total or id list, and the
                // result replaces any earlier 'all-wearing' list; slots with no owned instance id
                // are skipped.
                List<Dictionary<string, object>> wearingItems = new List<Dictionary<string, object>>();
                foreach(var item in outfit.items) {
                    if(item.ownedIdentifiedItemId > 0) {
                        var ownedOutfitItem = ApplicationMonoBehaviour<OwnedItemManager>.Instance.GetIdentifiedItem(item.ownedIdentifiedItemId, null);
                        var dic = CreateDictionary(item.ownedIdentifiedItemId, item.itemId, equiped);
                        dic["OtherEquipedColumn"] = otherEquiped;
                        if(ownedOutfitItem != null && ownedOutfitItem.IsGift) {
                            dic[TabFashionItemController.IS_GIFT_RECIEVED_COLUMN] = true;
                        }
                        wearingItems.Add(dic);
                    }
                }

                this["all-wearing"] = wearingItems;
            }
        }
    }
}

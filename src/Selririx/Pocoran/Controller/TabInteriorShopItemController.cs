/*
 * Drives one cell of the interior shop tab and builds the static argument lists those cells come
 * from. Either Setup overload clears the static state, then files new items under the
 * AllKey-NewKey and category-NewKey lists. It also files normal items under each tab key of their
 * model and picks recommendations into recommendItemArgs. The showcase overload first flattens its
 * showcases, taking the first normal showcase's items as the new items. After the base init, a
 * cell's OnInit uses newItemIds and hasItems to set its new mark and ownership flag. It also shows
 * the diamond price and greys the icon when the level requirement is not met.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Utils;
using Selririx.Pocoran.Managers;
using Selririx.Framework;

namespace Selririx.Pocoran.Controller
{
    public class TabInteriorShopItemController : TabShopItemController<InteriorItem>
    {
        public UnityEngine.UI.Image imgNew;
        public UnityEngine.UI.Text txtDiamond;
        public GameObject objSpecial;
        public GameObject objEvolution;
        public Material grayScale;
        /// <summary>
        /// Set in OnInit from hasItems; stays false when the shop item has no entry.
        /// </summary>
        public bool isHasItem;

        /// <summary>
        /// Static, so all cells and Setup calls share this state; each Setup clears it before
        /// filling it.
        /// </summary>
        public static Dictionary<string, List<Dictionary<string, object>>> itemArgs = new Dictionary<string, List<Dictionary<string, object>>>();
        public static List<Dictionary<string, object>> recommendItemArgs = new List<Dictionary<string, object>>();
        /// <summary>
        /// Master item ids of new items without repeats, so cells can mark themselves new by id.
        /// </summary>
        private static List<long> newItemIds = new List<long>();
        /// <summary>
        /// Keyed by the shop item object; Setup neither clears nor fills it.
        /// </summary>
        public static Dictionary<InteriorItem, bool> hasItems = new Dictionary<InteriorItem, bool>();

        protected override void OnInit()
        {
            base.OnInit();

            imgNew.enabled = newItemIds.Contains(itemId);
            hasItems.TryGetValue(GetShopItem(), out isHasItem);
            txtDiamond.text = GetShopItem().GetDiamond().ToCommaString();
            // A null material shows the normal sprite; the grayscale material marks items whose
            // level requirement is not met.
            imgItem.spriteImage.material = GetShopItem().requirement.IsLevelEnough() ? null : grayScale;
            ItemModelTerritory itemModel = ServerMasterManager.Instance.GetItemModel<ItemModelTerritory>(itemId);
            objSpecial.SetActive(itemModel.HasSpecialDispType());
            objEvolution.SetActive(itemModel.IsShinkaItem());
        }

        public override void Refresh()
        {
            base.Refresh();
        }

        public static void Setup(
            List<InteriorItem> newItems,
            List<InteriorItem> normalItems,
            List<InteriorItem> recommendItems
        )
        {
            itemArgs.Clear();
            recommendItemArgs.Clear();
            newItemIds.Clear();

            // A new item is filed twice, and the same dictionary object goes into both lists.
            foreach (InteriorItem newItem in newItems)
            {
                newItemIds.AddIfNotExists(newItem.itemId);
                Dictionary<string, object> dict = CreateDictionary(newItem);
                string category = newItem.GetCategory();
                AddDictionary(AllKey, NewKey, dict);
                AddDictionary(category, NewKey, dict);
            }

            foreach (InteriorItem normalItem in normalItems)
            {
                Dictionary<string, object> dict = CreateDictionary(normalItem);
                foreach (string key in normalItem.GetModel().GetTabKeys())
                {
                    AddDictionary(key, dict);
                }
            }

            List<InteriorItem> recommend = new List<InteriorItem>();
            recommend.AddRange(recommendItems);
            // Three or fewer recommendations are used as given. With more, items that meet the
            // level requirement are preferred: above three, random ones are dropped until three
            // remain; at three or fewer, random others are added. E.g. six recommended with one
            // buyable keeps that one and adds two random others.
            if (recommend.Count > 3)
            {
                List<InteriorItem> buyable = recommend.FindAll((a) => a.requirement.IsLevelEnough());
                if (buyable.Count > 3)
                {
                    while (buyable.Count > 3)
                    {
                        int index = Random.Range(0, buyable.Count);
                        buyable.RemoveAt(index);
                    }
                }
                else
                {
                    List<InteriorItem> others = recommend.FindAll((a) => !buyable.Contains(a) );
                    // recommendItems holds more than three items here, so the loop always stops at
                    // three picks.
                    while (buyable.Count < 3 && buyable.Count < recommendItems.Count)
                    {
                        int index = Random.Range(0, others.Count);
                        InteriorItem item = others[index];
                        others.RemoveAt(index);
                        buyable.Add(item);
                    }
                }
                recommend.Clear();
                // The picked list replaces the candidates; in the adding case, the added items
                // follow the level-ready ones in random order.
                recommend = buyable;
            }

            foreach (var recommendItem in recommend)
            {
                recommendItemArgs.Add(CreateDictionary(recommendItem));
            }
        }

        public static void Setup(List<InteriorItemShowcase> normalShowcases, List<InteriorItemShowcase> recommendShowcases)
        {
            itemArgs.Clear();
            recommendItemArgs.Clear();
            newItemIds.Clear();

            List<InteriorItem> newItems = new List<InteriorItem>();
            List<InteriorItem> normalItems = new List<InteriorItem>();
            List<InteriorItem> recommendItems = new List<InteriorItem>();

            for (int i = 0; i < normalShowcases.Count; i++)
            {
                // Only the first normal showcase supplies new items; its items are also added as
                // normal items, each with a separate dictionary.
                if (i == 0)
                {
                    newItems.AddRange(normalShowcases[i].shopItems);
                }
                normalItems.AddRange(normalShowcases[i].shopItems);
            }

            for (int i = 0; i < recommendShowcases.Count; i++)
            {
                recommendItems.AddRange(recommendShowcases[i].shopItems);
            }

            // From here, filing and recommendation picking work the same way as in the list
            // overload.
            foreach (InteriorItem newItem in newItems)
            {
                newItemIds.AddIfNotExists(newItem.itemId);
                Dictionary<string, object> dict = CreateDictionary(newItem);
                string category = newItem.GetCategory();
                AddDictionary(AllKey, NewKey, dict);
                AddDictionary(category, NewKey, dict);
            }

            foreach (InteriorItem normalItem in normalItems)
            {
                Dictionary<string, object> dict = CreateDictionary(normalItem);
                foreach (string key in normalItem.GetModel().GetTabKeys())
                {
                    AddDictionary(key, dict);
                }
            }

            List<InteriorItem> recommend = new List<InteriorItem>();
            recommend.AddRange(recommendItems);
            if (recommend.Count > 3)
            {
                List<InteriorItem> buyable = recommend.FindAll((a) => a.requirement.IsLevelEnough());
                if (buyable.Count > 3)
                {
                    while (buyable.Count > 3)
                    {
                        int index = Random.Range(0, buyable.Count);
                        buyable.RemoveAt(index);
                    }
                }
                else
                {
                    List<InteriorItem> others = recommend.FindAll((a) => !buyable.Contains(a));
                    while (buyable.Count < 3 && buyable.Count < recommendItems.Count)
                    {
                        int index = Random.Range(0, others.Count);
                        InteriorItem item = others[index];
                        others.RemoveAt(index);
                        buyable.Add(item);
                    }
                }
                recommend.Clear();
                recommend = buyable;
            }

            foreach (var recommendItem in recommend)
            {
                recommendItemArgs.Add(CreateDictionary(recommendItem));
            }
        }

        private static void AddDictionary(string category, string subCategory, Dictionary<string, object> dict)
        {
            // Composite keys take the form "category-subCategory".
            string key = string.Format("{0}-{1}", category, subCategory);
            AddDictionary(key, dict);
        }

        private static void AddDictionary(string key, Dictionary<string, object> dict)
        {
            // A list is created on first use, so a key exists only once something has been filed
            // under it.
            if (!itemArgs.ContainsKey(key))
            {
                itemArgs[key] = new List<Dictionary<string, object>>();
            }

            itemArgs[key].Add(dict);
        }
    }
}

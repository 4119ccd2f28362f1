/*
 * Builds the static argument lists for the tutorial outfit tab in the outfit-change dictionary
 * format. SetUp clears the lists and files each item id under its category and subcategory, its
 * category with AllKey, and AllKey twice. SetWearingDictionaries then sets the WearingKey list to
 * one dictionary per outfit item. Each dictionary gets the negated item id as its first argument
 * and the item id as its second.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Framework;

namespace Selririx.Pocoran.Controller
{
    public class TabTutorialItemController : TabOutfitChangeItemController
    {
        public static Dictionary<string, List<Dictionary<string, object>>> itemArgs = new Dictionary<string, List<Dictionary<string, object>>>();

        public static void SetUp(List<long> equiped, List<long> itemIds)
        {
            // Clearing here also drops any wearing list, so SetWearingDictionaries has to run
            // after SetUp.
            itemArgs.Clear();
            foreach (long itemId in itemIds)
            {
                // The same dictionary object is shared by all three lists the item is filed under.
                Dictionary<string, object> dict = CreateDictionary(equiped, itemId);

                ItemModelCategorized item = ServerMasterManager.Instance.GetItemModel<ItemModelCategorized>(itemId);
                AddDictionary(item.GetCategory(), item.GetSubCategory(), dict);
                AddDictionary(item.GetCategory(), AllKey, dict);
                AddDictionary(AllKey, AllKey, dict);
            }
        }

        public static void SetWearingDictionaries(UserOutfit outfit, List<long> equiped)
        {
            List<Dictionary<string, object>> args = new List<Dictionary<string, object>>();

            foreach (UserOutfitData item in outfit.items)
            {
                args.Add(CreateDictionary(equiped, item.itemId));
            }

            // Plain assignment replaces any earlier wearing list rather than adding to it.
            itemArgs[WearingKey] = args;
        }

        private static Dictionary<string, object> CreateDictionary(List<long> equiped, long itemId)
        {
            // E.g. item 1200 gives the arguments -1200, 1200 and the equipped list.
            return TabOutfitChangeItemController.CreateDictionary(-itemId, itemId, equiped);
        }

        private static void AddDictionary(string category, string subCategory, Dictionary<string, object> dict)
        {
            string key = string.Format("{0}-{1}", category, subCategory);
            AddDictionary(key, dict);
        }

        private static void AddDictionary(string key, Dictionary<string, object> dict)
        {
            if (!itemArgs.ContainsKey(key))
            {
                itemArgs[key] = new List<Dictionary<string, object>>();
            }

            itemArgs[key].Add(dict);
        }

    }
}

/*
 * Base for cells that show an owned commodity. The static helper packs an item's id and the
 * OwnedCommodity into an info dictionary. OnInit reads both back and resolves the master.
 */
using System.Collections.Generic;
using Selririx.Pocoran.Controllers.Common;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Controller;
using Selririx.Pocoran.Utils;

namespace Selririx.Pocoran.Controller
{
    public abstract class TabCommodityItemController : TabBaseItemController
    {
        public OwnedCommodity commodity;

        public long itemId;

        protected static Dictionary<string, object> CreateOwnedComoditiyItemDictionary(OwnedCommodity item)
        {
            var info = new Dictionary<string, object>();
            info[ItemIdColumn] = item.itemId;
            info[OwnedCommodityColumn] = item;
            return info;
        }

        protected override void OnInit()
        {
            // A missing id falls back to 0, and SetMaster then logs that 0 does not exist.
            itemId = DictionaryExtensions.GetLong(info, ItemIdColumn, 0);
            // The indexer throws if the key is absent. The as-cast gives null if the entry holds
            // another type.
            commodity = info[OwnedCommodityColumn] as OwnedCommodity;
            SetMaster(itemId);
        }
    }
}

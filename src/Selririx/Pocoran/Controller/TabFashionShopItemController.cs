/*
 * Builds the shop's tab lists of purchasable fashion items and shows each shop cell with its
 * diamond price, new badge and stock state. Setup fills three static collections shared by every
 * cell, so it must run before cells initialise, and each call wipes what the previous one built.
 * Shop entries carry the negated item id as their instance id, and the price table is keyed the
 * same way, which keeps them apart from owned entries.
 */
using UnityEngine;
using System.Collections.Generic;
using Selririx.Framework;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Utils;

namespace Selririx.Pocoran.Controller {

    public class TabFashionShopItemController : TabOutfitChangeItemController {

        /// <summary>
        /// Maps each tab key to its cell entries; Setup and SetWearingDictionaries fill it.
        /// </summary>
        public static Dictionary<string, List<Dictionary<string, object>>> itemArgs = new Dictionary<string, List<Dictionary<string, object>>>();
        private static List<long> newItemIds = new List<long>();
        /// <summary>
        /// Diamond price per negated item id; a later shop item with the same id overwrites the
        /// earlier price.
        /// </summary>
        private static Dictionary<long, long> diamonds = new Dictionary<long, long>();

        public static void Setup(List<long> equiped, List<FashionItem> newShopItems, List<FashionItem> normalShopItems) {

            itemArgs.Clear();
            newItemIds.Clear();
            diamonds.Clear();

            // Each new item is listed under the AllKey-NewKey list and under its own category's
            // new list.
            foreach(var shopItem in newShopItems) {
                newItemIds.AddIfNotExists(shopItem.itemId);

                var info = CreateShopDictionary(equiped, shopItem);

                var category = shopItem.GetCategory();
                TabFashionShopItemController.AddDictionary(TabOutfitChangeItemController.AllKey, TabOutfitChangeItemController.NewKey, info);
                TabFashionShopItemController.AddDictionary(category, TabOutfitChangeItemController.NewKey, info);
            }
            // A normal item not also in the new list joins the AllKey-NewKey list too. Every
            // normal item then gets a second, separate entry under each of its tab keys, so an
            // item in both lists appears in the tab key lists but only once in the all-new list.
            foreach(var shopItem in normalShopItems) {

                if(!newShopItems.Contains(shopItem)) {
                    var info = CreateShopDictionary(equiped, shopItem);
                    TabFashionShopItemController.AddDictionary(TabOutfitChangeItemController.AllKey, TabOutfitChangeItemController.NewKey, info);
                }

                var info2 = CreateShopDictionary(equiped, shopItem);
                foreach(var category in shopItem.GetModel().GetTabKeys()) {
                    TabFashionShopItemController.AddDictionary(category, info2);
                }
            }
        }

        public static void Setup(List<long> equiped, List<FashionItemShowcase> showcases) {

            itemArgs.Clear();
            newItemIds.Clear();
            diamonds.Clear();

            var newShopItems = new List<FashionItem>();
            var normalShopItems = new List<FashionItem>();
            // The first showcase supplies the new items; every showcase, the first included,
            // supplies normal items.
            for(int i = 0; i < showcases.Count; ++i) {
                if(i == 0) {
                    newShopItems.AddRange(showcases[i].shopItems);
                }
                normalShopItems.AddRange(showcases[i].shopItems);
            }

            foreach(var shopItem in newShopItems) {
                newItemIds.AddIfNotExists(shopItem.itemId);

                var info = CreateShopDictionary(equiped, shopItem);

                var category = shopItem.GetCategory();
                TabFashionShopItemController.AddDictionary(TabOutfitChangeItemController.AllKey, TabOutfitChangeItemController.NewKey, info);
                TabFashionShopItemController.AddDictionary(category, TabOutfitChangeItemController.NewKey, info);
            }
            // Unlike the other overload, normal items here go only under their tab keys and not
            // into the all-new list, so first-showcase items get one entry in the new lists and
            // another in the tab lists.
            foreach(var shopItem in normalShopItems) {
                var info2 = CreateShopDictionary(equiped, shopItem);
                foreach(var category in shopItem.GetModel().GetTabKeys()) {
                    TabFashionShopItemController.AddDictionary(category, info2);
                }
            }
        }

        public static void SetWearingDictionaries(List<FashionItem> shopItems, UserOutfit outfit, List<long> equiped) {
            List<Dictionary<string, object>> wearingItems = new List<Dictionary<string, object>>();
            // Worn owned items come first, then the given shop items. Only the wearing key is
            // replaced and other keys stay; shop items added here also record their prices.
            foreach(var item in outfit.items) {
                if(item.ownedIdentifiedItemId > 0) {
                    wearingItems.Add(CreateDictionary(item.ownedIdentifiedItemId, item.itemId, equiped));
                }
            }
            foreach(var shopItem in shopItems) {
                wearingItems.Add(CreateShopDictionary(equiped, shopItem));
            }
            TabFashionShopItemController.itemArgs[TabFashionShopItemController.WearingKey] = wearingItems;
        }

        public FashionItem shopItem;
        public UnityEngine.UI.Image imgNew;
        public GameObject objDiamond;
        public UnityEngine.UI.Text txtDiamond;
        public Material grayScale;
        public GameObject objSpecial;
        public GameObject objLimited;
        public GameObject objExchange;


        protected override void OnInit() {
            base.OnInit();

            if(this.info.ContainsKey(TabFashionShopItemController.ShopItemColumn)) {
                this.shopItem = this.info[TabFashionShopItemController.ShopItemColumn] as FashionItem;
            } else {
                this.shopItem = null;
            }

            // Only shop entries have a price. For them the new badge follows whether the item id
            // was among the new items of the last Setup, while owned entries never show it.
            if(TabFashionShopItemController.diamonds.ContainsKey(this.ownedIdentifiedItemId)) {
                this.objDiamond.gameObject.SetActive(true);
                this.txtDiamond.text = TabFashionShopItemController.diamonds[this.ownedIdentifiedItemId].ToCommaString();
                this.imgNew.enabled = TabFashionShopItemController.newItemIds.Contains(this.itemId);
            } else {
                this.objDiamond.gameObject.SetActive(false);
                this.imgNew.enabled = false;
            }

            var itemModel = ApplicationMonoBehaviour<ServerMasterManager>.Instance.GetItemModel<ItemModelCategorized>(this.itemId);
            objSpecial.SetActive(itemModel.HasSpecialDispType());
            var placement = itemModel.GetPlacement();
            if(placement == null) {
                this.objLimited.SetActive(false);
                this.objExchange.SetActive(false);
            } else {
                this.objLimited.SetActive(placement.IsOtherType);
                this.objExchange.SetActive(placement.IsTypeExchange);
            }
        }

        public virtual FashionItem GetShopItem() {
            return this.shopItem;
        }

        public override void Refresh() {
            base.Refresh();

            FashionItem shopItem = this.GetShopItem();
            // Out-of-stock shop items turn gray; owned entries have no shop item and stay normal.
            if(shopItem != null && !shopItem.IsStock()) {
                this.imgItem.spriteImage.material = grayScale;
            } else {
                this.imgItem.spriteImage.material = null;
            }
        }

        public string GetName() {
            // Prefers the shop item's name and falls back to the master data.
            if(this.shopItem != null) {
                return this.shopItem.GetName();
            }

            return master.GetItemName();
        }

        protected override void SetDisp() {

            // Shop items load their image by bundle id; other items use the base display.
            if(this.shopItem != null) {
                this.imgItem.LoadFromAssetBundle(this.shopItem.GetBundleId(), false, null);
            } else {
                base.SetDisp();
            }
        }


        private static Dictionary<string, object> CreateShopDictionary(List<long> equiped, FashionItem shopItem) {
            // Negating the id, so that item 1200 becomes -1200, is what lets OnInit find the price
            // under this cell's instance id.
            var info = TabOutfitChangeItemController.CreateDictionary(-shopItem.itemId, shopItem.itemId, equiped);
            info[ShopItemColumn] = shopItem;
            diamonds[-shopItem.itemId] = shopItem.requirement.diamond;
            return info;
        }

        private static void AddDictionary(string category, string subCategory, Dictionary<string, object> dict) {
            // Joins the parts with a hyphen, so category and sub-category become 'category-sub'.
            string key = string.Format("{0}-{1}", category, subCategory);
            AddDictionary(key, dict);
        }

        private static void AddDictionary(string key, Dictionary<string, object> dict) {
            // Creates a key's list on first use; entries are appended in call order.
            if(!TabFashionShopItemController.itemArgs.ContainsKey(key)) {
                TabFashionShopItemController.itemArgs[key] = new List<Dictionary<string, object>>();
            }
            TabFashionShopItemController.itemArgs[key].Add(dict);
        }
    }
}

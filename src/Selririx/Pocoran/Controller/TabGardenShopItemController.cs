/*
 * Builds static lists of display dictionaries for garden shop items and a random set of up to
 * three recommendations, and each cell instance then dresses its own UI from its shop item. Setup
 * fills itemArgs, recommendItemArgs, newLevel and eventItemIds, which cells read later, so it has
 * to run before they do. OnInit loads required-item icons, the level label, the stock limit and
 * type badges, and then calls SetColor to gray out or restore the visuals. Refresh redraws the
 * purchase count and the new mark from the shared newLevel and eventItemIds.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using Selririx.Framework;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Models.GardenShop;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Utils;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Model;


namespace Selririx.Pocoran.Controller
{
    /// <summary>
    /// Pairs static list building for the garden shop tab with per-cell setup of a single shop
    /// item's view.
    /// </summary>
    public class TabGardenShopItemController : TabShopItemController<GardenShopItem>
    {
        /// <summary>
        /// index categoly : cont
        /// </summary>
        public static Dictionary<String, List<Dictionary<String, object>>> itemArgs = new Dictionary<String, List<Dictionary<String, object>>>();
        /// <summary>
        /// recommend item list
        /// </summary>
        public static List<Dictionary<String, object>> recommendItemArgs = new List<Dictionary<String, object>>();
        /// <summary>
        /// new level flag key
        /// </summary>
        public static long newLevel = 0;
        /// <summary>
        /// イベントアイテムIDリスト
        /// </summary>
        private static List<long> eventItemIds = new List<long>();

        /// <summary>
        /// Dimmed colors used by SetColor when the item is not buyable.
        /// </summary>
        private static readonly Color colorBackgroundGray = new Color(0.87f, 0.86f, 0.86f);
        private static readonly Color colorLevelGray = new Color(0.65f, 0.65f, 0.65f);
        private static readonly Color colorItemCountGray = new Color(0.74f, 0.74f, 0.74f);
        /// <summary>
        /// Normal colors used by SetColor when the item is buyable.
        /// </summary>
        private static readonly Color colorBackground = Color.white;
        private static readonly Color colorLevel = new Color(1f, 0.65f, 0.13f);
        private static readonly Color colorItemCount = new Color(0.98f, 0.79f, 0.35f);

        /// <summary>
        /// The recommend list is only read; a copy is shuffled, so the caller's list stays
        /// unchanged.
        /// </summary>
        public static void Setup (List<GardenShopItem> building, List<GardenShopItem> upgranding, List<GardenShopItem> athletics, List<GardenShopItem> recommend, List<GardenShopItem> events) {
            long currentUserLv = ApplicationMonoBehaviour<UserDataManager>.Instance.GetCurrentLevel().level;
            long maxEnableBuyingRequireMentLv = 0;

            // Clearing first stops repeated Setup calls from adding the same entries twice.
            itemArgs.Clear ();
            recommendItemArgs.Clear ();
            // 花苗アイテムがあれば表示するため、特別に先頭に入れてみる。
            if (ApplicationMonoBehaviour<UserDataManager>.Instance.GetFlowerSeed ().Count > 0) {
                List<GardenShopItem> flowerShopItems = building.FindAll (a => a.IsFlowerBed ());
                int lenItem = flowerShopItems.Count;
                for (int i = 0; i < lenItem; i++){
                    Dictionary<String, object> dict = TabShopItemController<GardenShopItem>.CreateDictionary(flowerShopItems[i]);
                    AddDictionary (AllKey, dict);
                }
            }

            int lenItem2 = building.Count;
            for (int i = 0; i < lenItem2; i++){
                long requreLv = building[i].GetRequiremntLevel ();
                // Levels above the user's level are ignored, so newLevel marks the newest tier the
                // user can already buy.
                if (maxEnableBuyingRequireMentLv < requreLv && requreLv <= currentUserLv) {
                    maxEnableBuyingRequireMentLv = requreLv;
                }

                Dictionary<String, object> dict = TabShopItemController<GardenShopItem>.CreateDictionary(building[i]);
                // A dictionary is still created for a flower bed here, but it is not stored
                // anywhere.
                if (!building[i].IsFlowerBed ()) {
                    AddDictionary (AllKey, dict);
                    AddDictionary (BuildingKey, dict);
                }
            }

            int lenItem3 = upgranding.Count;
            for (int i = 0; i < lenItem3; i++){
                long requreLv = upgranding[i].GetRequiremntLevel ();
                if (maxEnableBuyingRequireMentLv < requreLv && requreLv <= currentUserLv) {
                    maxEnableBuyingRequireMentLv = requreLv;
                }

                Dictionary<String, object> dict = TabShopItemController<GardenShopItem>.CreateDictionary(upgranding[i]);
                AddDictionary (AllKey, dict);
                AddDictionary (UpgrandingKey, dict);
            }

            int lenItem4 = athletics.Count;
            for (int i = 0; i < lenItem4; i++){
                long requreLv = athletics[i].GetRequiremntLevel ();
                if (maxEnableBuyingRequireMentLv < requreLv && requreLv <= currentUserLv) {
                    maxEnableBuyingRequireMentLv = requreLv;
                }
                Dictionary<String, object> dict = TabShopItemController<GardenShopItem>.CreateDictionary(athletics[i]);
                AddDictionary (AllKey, dict);
                AddDictionary (AthleticsKey, dict);
            }

            int lenItem5 = events.Count;
            for (int i = 0; i < lenItem5; i++){
                long requreLv = events[i].GetRequiremntLevel ();
                if (maxEnableBuyingRequireMentLv < requreLv && requreLv <= currentUserLv) {
                    maxEnableBuyingRequireMentLv = requreLv;
                }

                // Recorded so Refresh can show the new mark on any unowned event item, whatever
                // its level.
                eventItemIds.AddIfNotExists (events[i].itemId);

                Dictionary<String, object> dict = TabShopItemController<GardenShopItem>.CreateDictionary(events[i]);
                // Within AllKey the order ends up as flower beds, buildings, upgrading, athletics,
                // then events.
                AddDictionary (EventKey, dict);
                AddDictionary (AllKey, dict);
            }

            // ランダムで3個取得
            List<GardenShopItem> reRecommends = new List<GardenShopItem>();
            reRecommends.AddRange (recommend);

            OwnedItemManager imInstance = ApplicationMonoBehaviour<OwnedItemManager>.Instance;

            // Recommended items the user does not own yet get priority over owned ones.
            List<GardenShopItem> newItems = reRecommends.FindAll (a => !imInstance.HasItem (a.itemId));

            // With more than three unowned items, random ones are dropped until exactly three
            // remain.
            if (newItems.Count > 3) {
                while (newItems.Count > 3) {
                    int i = UnityEngine.Random.Range (0, newItems.Count);
                    newItems.RemoveAt (i);
                }
            } else if (newItems.Count < 3) {
                // Fewer than three unowned items are topped up at random from the owned
                // recommendations; for example, with five recommends and one unowned, two of the
                // other four are added. The recommend.Count bound stops the loop once every entry
                // is taken, so two recommends give a list of two.
                List<GardenShopItem> others = reRecommends.FindAll (a => !newItems.Contains (a));
                while (newItems.Count < 3 && newItems.Count < recommend.Count) {
                    int i = UnityEngine.Random.Range (0, others.Count);
                    GardenShopItem item = others [i];
                    others.RemoveAt (i);
                    newItems.Add (item);
                }
            }

            int lenNewItem = newItems.Count;
            for (int i = 0; i < lenNewItem; i++){
                recommendItemArgs.Add(TabShopItemController<GardenShopItem>.CreateDictionary(newItems[i]));
            }

            // Set only after all four lists are scanned, so it holds the maximum over every
            // category.
            newLevel = maxEnableBuyingRequireMentLv;
        }

        /// <summary>
        /// Creates the category's list the first time the category is used, then appends.
        /// </summary>
        private static void AddDictionary (String category, Dictionary<String, object> dict) {
            String key = category;
            if (!itemArgs.ContainsKey (key)) {
                itemArgs [key] = new List<Dictionary<String, object>> ();
            }
            itemArgs [key].Add (dict);
        }

        public UIImageItem[] imgRequiredItem;
        public ImageSelector imgType;

        public Image imgNewMark;
        public Image imgBackground;
        public Image imgLevel;
        public Text txtLevel;
        public Image imgItemCount;
        public Text txtItemCount;

        public Material grayScale;
        public ItemEvolutionTree itemEvolutionTree;

        public SoundManager normalClickSound;

        public GameObject objSpecial;
        public GameObject objEvolution;

        protected override void OnInit() {
            // ＵＩ初期化

            base.OnInit ();

            long requireLevelCapacity = 0;

            // Looked up by the item id of this cell.
            itemEvolutionTree = ApplicationMonoBehaviour<ServerMasterManager>.Instance.GetEvolutionTree (itemId);
            // Slots are filled in order with the requirement's items; extra slots, or all slots
            // when the requirement or its item list is null, have their sprite hidden.
            for (int i = 0; i < imgRequiredItem.Length; i++) {
                if (shopItem.requirement != null && shopItem.requirement.requiredItems != null) {
                    if (i < shopItem.requirement.requiredItems.Count) {
                        long reqItemId = shopItem.requirement.requiredItems[i].itemId;
                        imgRequiredItem [i].LoadDispFromItemMaster (reqItemId);
                    } else {
                        imgRequiredItem [i].spriteImage.enabled = false;
                    }
                } else {
                    imgRequiredItem [i].spriteImage.enabled = false;
                }
            }
            requireLevelCapacity = shopItem.requirement.levelCapacity;

            // A level capacity of 0 is shown as 1, so the label reads "Lv1〜".
            txtLevel.text = String.Format ("Lv{0}〜", requireLevelCapacity != 0 ? requireLevelCapacity : 1);

            if (shopItem.GetCurrentStock () != null) {
                quantity = shopItem.GetCurrentStock ().quantity;
            } else {
                // -1 means unlimited stock; Refresh checks 0 <= quantity to choose the display
                // format.
                quantity = -1;      //無限
            }

            imgType.SetEnable (true);
            // Badge index 0 marks a garden item, 1 a gardening item and 2 an athletics item; only
            // garden items can show the special and evolution markers, read from their territory
            // master.
            if (shopItem.IsGardenItem ()) {
                imgType.Set (0, true);
                ItemModelTerritory masterItemGarden = ApplicationMonoBehaviour<ServerMasterManager>.Instance.GetItemModel<ItemModelTerritory>(itemId);
                objSpecial.SetActive (masterItemGarden.HasSpecialDispType());
                objEvolution.SetActive (masterItemGarden.IsShinkaItem ());
            } else if (shopItem.IsGardeningItem ()) {
                imgType.Set (1, true);
                objSpecial.SetActive (false);
                objEvolution.SetActive (false);
            } else if (shopItem.IsAthleticsItem ()) {
                imgType.Set (2, true);
                objSpecial.SetActive (false);
                objEvolution.SetActive (false);
            } else {
                imgType.SetEnable (false);
                objSpecial.SetActive (false);
                objEvolution.SetActive (false);
            }

            // Every item other than a garden item counts as a commodity.
            this.isCommodity = !shopItem.IsGardenItem ();
            this.isLevelEnough = shopItem.requirement.IsLevelEnough ();

            // Buyable items get normal colors; the rest are dimmed.
            SetColor (shopItem.IsBuyable ());
        }

        private void SetColor (bool normal) {
            // In the tutorial state tested here, every item except 400002 is grayed and the method
            // returns early, so the normal flag is ignored and clickSound is left unchanged.
            var barHakaruGrayStatus = Tutorial.Is(101, -1, Tutorial.Operator.Equal);
            var barHakaruItem = (shopItem.itemId == 400002);
            if (barHakaruGrayStatus && !barHakaruItem) {
                imgBackground.color = Color.gray;
                imgLevel.color = Color.gray;
                imgItemCount.color = Color.gray;
                imgItem.spriteImage.material = grayScale;
                imgItem.spriteImage.color = Color.gray;
                imgType.Image.material = grayScale;
                imgType.Image.color = Color.gray;
                // The required-item icons are grayed as well, so the whole cell reads as disabled.
                foreach (var item in imgRequiredItem)
                {
                    item.spriteImage.material = grayScale;
                    item.spriteImage.color = Color.gray;
                }
                return;
            }
            if (normal) {
                imgBackground.color = colorBackground;
                imgLevel.color = colorLevel;
                imgItemCount.color = colorItemCount;
                // A null material brings back the default rendering that grayScale replaced.
                imgItem.spriteImage.material = null;
                imgType.Image.material = null;

                int len = imgRequiredItem.Length;
                for (int j = len - 1; j >= 0; j--) {
                    imgRequiredItem [j].spriteImage.material = null;
                }
                // The normal click sound is assigned only on this path; the dimmed path leaves
                // clickSound as it was.
                clickSound = normalClickSound;

            } else {
                // Not buyable: dimmed panel colors plus the grayscale material on the item, type
                // and required-item icons.
                imgBackground.color = colorBackgroundGray;
                imgLevel.color = colorLevelGray;
                imgItemCount.color = colorItemCountGray;
                imgItem.spriteImage.material = grayScale;
                imgType.Image.material = grayScale;

                int len = imgRequiredItem.Length;
                for (int j = len - 1; j >= 0; j--) {
                    imgRequiredItem [j].spriteImage.material = grayScale;
                }
            }
        }

        public override void Refresh()
        {
            base.Refresh();

            // Count the user has bought of this item from this shop entry.
            long purchasedQuantity = ApplicationMonoBehaviour<UserDataManager>.Instance.GetItemPurchasedCount(itemId, shopItem.shopItemId);

            // D2 pads to two digits, so 3 bought of 10 shows "03/10" and unlimited stock shows
            // "03/∞".
            if (0 <= quantity) {
                this.txtItemCount.text = string.Format ("{0:D2}/{1:D2}", purchasedQuantity, quantity);
            } else {
                this.txtItemCount.text = string.Format ("{0:D2}/∞", purchasedQuantity);
            }
            // Owned items never show the new mark; unowned ones show it at exactly newLevel or
            // when they are event items.
            bool hasItem = (ApplicationMonoBehaviour<OwnedItemManager>.Instance.GetItemArchive (shopItem.itemId) != null);
            if (hasItem) {
                imgNewMark.gameObject.SetActive (false);
            } else {
                imgNewMark.gameObject.SetActive(shopItem.GetRequiremntLevel() == newLevel || eventItemIds.Contains (shopItem.itemId));
            }
        }

        /// <summary>
        /// Set in OnInit from the item's requirement and exposed read-only through IsLevelEnough.
        /// </summary>
        private Boolean isLevelEnough;

        public bool IsLevelEnough {
            get {
                return this.isLevelEnough;
            }
        }

        /// <summary>
        /// Stock limit set in OnInit; -1 stands for unlimited.
        /// </summary>
        private Int64 quantity;
        private Boolean isCommodity;
    }
}

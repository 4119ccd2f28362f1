/*
 * Keeps the game's server master data in memory. It asks the server which cached master endpoints
 * changed, downloads the changed ones in bulk batches, saves them to the local cache and reloads
 * each into a list field through a per-path loader. It then rebuilds lookup dictionaries from
 * those lists. Init drives the whole run: InnerLoadIfModified decides what to fetch or reread, and
 * RefreshMapData rebuilds the maps over several frames before setting isLoaded. The flags
 * isChecked, isLoaded and isDirty decide whether a later Init does anything. Getters then serve
 * raw lists, id lookups and time-filtered views of banners, levels, contests and like levels.
 */
using String = System.String;
using IDisposable = System.IDisposable;
using Object = System.Object;
using System;
using System.Collections;
using System.Collections.Generic;
using DateTime = System.DateTime;
using UnityEngine;
using UniRx;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Util;
using Selririx.Pocoran.Utils;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Models.GardenShop;
using Selririx.Pocoran.Dao;

namespace Selririx.Pocoran.Managers
{
    /// <summary>
    /// All loading work runs as Unity coroutines started on this component, so it has to stay
    /// active while a load is in progress.
    /// </summary>
    public class ServerMasterManager : Selririx.Framework.ApplicationMonoBehaviour<ServerMasterManager>
    {
        /// <summary>
        /// The same priority key is passed to SetProgressMessage and EndProgress on the shared
        /// ProgressContext, so the message set by Init and RefreshMapData is the one later ended.
        /// </summary>
        private const int PROGRESS_PRIORITY = 100;
        /// <summary>
        /// Number of modified API paths sent in one bulk request. InnerLoadIfModified sends a batch
        /// when its list reaches exactly this size and sends any smaller remainder once enumeration
        /// ends; for example, 7 modified paths go out as 3, 3 and 1.
        /// </summary>
        private const int BULK_BATCH_COUNT = 3;

        /// <summary>
        /// These three lists are filled only by LoadStoryDatas, because their loaderMap entries do
        /// nothing.
        /// </summary>
        private List<StoryModel>          story;
        private List<FingerInfoModel>     finger;
        private List<CharacterInfoModel>  character;
        /// <summary>
        /// Id-to-model maps rebuilt from scratch in LoadStoryDatas. When two entries share an id,
        /// the later one in the list wins.
        /// </summary>
        private Dictionary<long, StoryModel>  storyMap = new Dictionary<long, StoryModel>();
        private Dictionary<long, FingerInfoModel>      fingerMap = new Dictionary<long, FingerInfoModel>();
        private Dictionary<long, CharacterInfoModel>   characterMap = new Dictionary<long, CharacterInfoModel>();

        /// <summary>
        /// Snapshot written by IsInit. It is only current right after IsInit has been called.
        /// </summary>
        public bool isInit;
        // 一度確認してきているかどうか
        public bool isChecked = false;
        // ロードが完了しているかどうか
        private bool isLoaded = false;
        // 更新処理を強制的に実施するかどうか
        public bool isDirty = true;

        /// <summary>
        /// Each item list is assigned by its loaderMap entry and stays null until that path's
        /// loader has run. RefreshModel merges them all into mapItemModel.
        /// </summary>
        private List<ItemModelAvatar>           avatar;
        private List<ItemModelTerritory>        interior;
        private List<ItemModelTerritory>        garden;
        private List<ItemModelAvailable>        food;
        private List<ItemModelAvailable>        gardening;
        private List<ItemModelPair>             flower;
        private List<ItemModelPair>             seed;
        private List<ItemModelAvailable>        athletics;
        private List<ItemModel>                 ticket;
        private List<ItemModelAvailable>        piece;
        private List<ItemModelLimited>          gesture;
        private List<ItemTagModel>              itemtag;
        private List<ManekinMotionModel>        manekinMotion;
        private List<NaturalObjectModel>        naturalObject;
        /// <summary>
        /// Shop showcase lists, one per shop path. Only the plain fashion, interior and garden
        /// lists feed RefreshItemLevelMap.
        /// </summary>
        private List<FashionItemShowcase>       fashionItemShowcase;
        private List<FashionItemShowcase>       newFashionItemShowcase;
        private List<InteriorItemShowcase>       interiorItemShowcase;
        private List<InteriorItemShowcase>       newInteriorItemShowcase;
        private List<InteriorItemShowcase>       recommendInteriorItemShowcase;
        private List<GardenShopItemShowcase>     gardenItemShowcase;
        private List<GardenShopItemShowcase>     athleticItemShowcase;
        private List<GardenShopItemShowcase>     gardeningItemShowcase;
        private List<GardenShopItemShowcase>     recommendGardenShopShowcase;
        private List<GardenShopItemShowcase>     gardenEventItemShowcase;
        private List<GameLevel>                 level;
        private List<GachaSeries>               gachaSeries;
        private List<GachaSeriesCatalog>        gachaSeriesCatalog;
        private List<GachaTrialSchedule>        gachaTrialSchedule;
        private List<ItemExchangeSeries>        itemExchangeSeries;
        private List<ItemExchangeSeriesCatalog> itemExchangeSeriesCatalog;
        private List<ItemEvolutionTree>         itemEvolutionTree;
        private List<FieldObject>               fieldObject;
        private List<Field>                     field;
        private List<AssetBundlePlaceInfo>      assetBundlePlaceInfo;
        private List<NaturalObjectRemoveRequirement>    naturalObjectRemoveRequirement;
        private List<IslandRequirement>               islandRequirement;
        private List<InitialChoiceModel>        initialChoice;

        /// <summary>
        /// Banner lists are read from the Rdb local database, which RegistSqlite fills, rather than
        /// from LocalCache JSON.
        /// </summary>
        private List<BannerModel>               bannerQuest;
        private List<BannerModel>               bannerShopTop;
        private List<BannerModel>               bannerShopBottom;
        private List<BannerModel>               bannerItemTop;
        private List<BannerModel>               bannerItemBottom;
        private List<BannerModel>               bannerFriendTop;
        private List<BannerModel>               bannerCoordinateAlbumTop;
        private List<BannerModel>               bannerEventDescription;

        private List<ContestModel>              contest;

        private List<LikeLevelModel>            likeLevels;

        private List<LoadingViewModel>          loadingViews;

        private List<SystemConfigurationModel>  systemConfig;

        private List<AssetBundleInfo> assetBundleInfomation;

        /// <summary>
        /// Bundle id to bundle info, rebuilt by RefreshAssetBundleMap from assetBundleInfomation.
        /// </summary>
        private Dictionary<string, AssetBundleInfo>     assetBundleMap = new Dictionary<string, AssetBundleInfo>();
        private Dictionary<Int64, GachaSeries>          gachaSeriesMap = new Dictionary<Int64, GachaSeries>();
        /// <summary>
        /// Series id to its catalogs. The lists are built in reverse of the source order by
        /// RefreshGachaCatalogMap.
        /// </summary>
        private Dictionary<Int64, List<GachaSeriesCatalog>> gachaCatalogMap = new Dictionary<Int64, List<GachaSeriesCatalog>>();
        private Dictionary<Int64, ItemExchangeSeries>   itemExchangeSeriesMap = new Dictionary<Int64, ItemExchangeSeries>();
        private Dictionary<Int64, List<ItemExchangeSeriesCatalog>> itemExchangeCatalogMap = new Dictionary<Int64, List<ItemExchangeSeriesCatalog>>();
        /// <summary>
        /// Required level capacity to the shop items unlocked at that level, with their resolved
        /// start and end dates.
        /// </summary>
        private Dictionary<Int64, List<ShopItem>>       itemLevelMap = new Dictionary<Int64, List<ShopItem>>();
        /// <summary>
        /// Maps every item id that appears in any evolution tree's stages to that tree.
        /// </summary>
        private Dictionary<Int64, ItemEvolutionTree>     itemEvolutinMap = new Dictionary<Int64, ItemEvolutionTree>();
        /// <summary>
        /// Item id to model across every item kind, filled by AddMapData.
        /// </summary>
        private Dictionary<Int64, ItemModel>          mapItemModel = new Dictionary<Int64, ItemModel>();
        private Dictionary<string, ItemTagModel>        itemTagMap = new Dictionary<string, ItemTagModel>();
        private Dictionary<string, List<ManekinMotionModel>> motionMap = new Dictionary<string, List<ManekinMotionModel>>();
        private Dictionary<Int64, NaturalObjectModel>   naturalObjectMap = new Dictionary<Int64, NaturalObjectModel>();
        /// <summary>
        /// Avatar item id to the layers that item disables, holding only avatars with at least one
        /// such layer.
        /// </summary>
        private Dictionary<Int64, List<Int64>>          disableDefaultOutfitMap = new Dictionary<Int64, List<Int64>>();
        /// <summary>
        /// Like-level id to the showcase list read from that level's own cache path.
        /// </summary>
        private Dictionary<long, List<LikeLevelShopShowcase>> likeLevelShowcaseMap = new Dictionary<long, List<LikeLevelShopShowcase>>();

        private List<Stamp> stamps;
        /// <summary>
        /// Replaced by RefreshModel with the keys of mapItemModel, so it lists every known item id.
        /// </summary>
        public List<Int64> itemIds = new List<Int64>();

        public List<StoryModel> GetStory()
        {
            return story;
        }

        public List<FingerInfoModel> GetFinger()
        {
            return finger;
        }

        public List<CharacterInfoModel> GetCharacter()
        {
            return character;
        }

        /// <summary>
        /// Returns null for an unknown id and also before LoadStoryDatas has filled the map.
        /// </summary>
        public StoryModel GetStory(long storyId)
        {
            if (storyMap.ContainsKey(storyId))
            {
                return storyMap[storyId];
            }
            return null;
        }

        public FingerInfoModel GetFinger(long fingerId)
        {
            if (fingerMap.ContainsKey(fingerId))
            {
                return fingerMap[fingerId];
            }
            return null;
        }

        public CharacterInfoModel GetCharacter(long characterId)
        {
            if (characterMap.ContainsKey(characterId))
            {
                return characterMap[characterId];
            }
            return null;
        }

        /// <summary>
        /// ストーリー情報をキャッシュから読み込む
        /// </summary> 
        private void LoadStoryDatas()
        {
            // These are read here rather than through loaderMap, whose entries for the story paths
            // are no-ops. This runs from RefreshMapData after the item maps are rebuilt.
            story     = LocalCache.GetDatas<StoryModel>(story);
            finger    = LocalCache.GetDatas<FingerInfoModel>(finger);
            character = LocalCache.GetDatas<CharacterInfoModel>(character);

            // The maps are cleared first so that ids missing from the new data do not remain from
            // an earlier load.
            storyMap.Clear();
            fingerMap.Clear();
            characterMap.Clear();

            if (GetStory() != null)
            {
                GetStory().ForEach(a => {
                    storyMap[a.StoryId] = a;
                });
            }

            if (GetFinger() != null)
            {
                GetFinger().ForEach(a => {
                    fingerMap[a.FingerId] = a;
                });
            }

            if (GetCharacter() != null)
            {
                GetCharacter().ForEach(a => {
                    characterMap[a.CharacterId] = a;
                });
            }

            foreach (StoryModel s in story)
            {
                // Each story's packages are sorted ascending by Order; for example, orders 3, 1, 2
                // become 1, 2, 3.
                s.Packages.Sort((StoryPackageModel x, StoryPackageModel y) => { return x.Order - y.Order; });
            }
            // The tutorial manager receives the list after sorting, so it sees packages in Order
            // sequence.
            Selririx.Pocoran.Manager.TutorialStoryManager.Instance.Init(story);
        }

        /// <summary>
        /// Other code can replace the list through the setter, and the /api/caches/stamp loader
        /// also reassigns it on every reload.
        /// </summary>
        public List<Stamp> Stamps {
            get { return this.stamps; }
            set { this.stamps = value; }
        }

        /// <summary>
        /// Starts a check-and-load cycle. onComplete fires after either an unchanged check or a
        /// finished map rebuild, and onError fires when the check or a download fails. When already
        /// initialised and neither reload nor isDirty is set, nothing runs and neither callback is
        /// called.
        /// </summary>
        public void Init(bool reload, Action<Exception> onError = null, Action onComplete = null, ProgressContext progress = null)
        {
            Debug.Log("ServerMasterManager Init: reload = " + reload 
                    + ", isChecked = " + isChecked 
                    + ", isLoaded = " + isLoaded); 

            // A no-op context is supplied so the rest of the method and the coroutines never need
            // a null check.
            if (progress == null) {
                progress = new ProgressContext((v) => {});
            }
            // A cycle runs when not yet initialised, when a reload is requested, or after
            // Invalidate has set isDirty.
            if (!IsInit() || reload || isDirty)
            {
                // Records when the server was last asked, on the shared Support field.
                Selririx.Pocoran.Brains.Support.latestServerCheck = System.DateTime.Now;
                // When true, the server's cache listing is fetched again. It is false only when
                // already checked, not reloading and not dirty, which happens here only if
                // isLoaded is false. In that case the held cacheInfoMap is reused unless it is
                // empty.
                bool isModifiedKeepCache = (reload || isDirty || !isChecked);
                // Both flags are cleared before the coroutine starts, so IsInit reports false for
                // the whole cycle and a later Invalidate can mark the data dirty again.
                isChecked = false;
                isDirty = false;
                progress.SetProgressMessage(PROGRESS_PRIORITY, "更新を確認中");
                StartCoroutine(InnerLoadIfModified(isModifiedKeepCache, (isModified) => {
                    // isLoaded stays false until RefreshMapData finishes, and PlayerPrefs.Save
                    // flushes Unity's stored preferences.
                    isLoaded = false;
                    isChecked = true;
                    PlayerPrefs.Save();
                    // Only a change leads to a map rebuild, and in that case onComplete is fired
                    // from RefreshMapData. Otherwise the maps already in memory are kept and the
                    // caller is told at once.
                    if (isModified) {
                        base.StartCoroutine(RefreshMapData(onComplete, progress));
                    }
                    else {
                        isLoaded = true;
                        if (onComplete != null)
                        {
                            onComplete();
                        }
                    }
                }, (err) => {
                    // The progress message is ended before the caller hears of the error.
                    // isChecked stays false, so the next Init checks the server again.
                    progress.EndProgress(PROGRESS_PRIORITY);
                    if (onError != null)
                    {
                        onError(err);
                    }
                }));
            }
        }

        public bool IsInit()
        {
            // True only after a successful check and a finished load in the same cycle.
            isInit = isChecked && isLoaded;
            return isInit;
        }

        /// <summary>
        /// Rebuilds the bundle list and map from assetBundlePlaceInfo, calling SetBaseUrl on each
        /// place before taking its bundles. Both loops run backwards, so for a repeated bundle id
        /// the last place wins: with place A at index 0 and place B at index 1 both holding bundle
        /// x, the list is [B.x, A.x], the map writes A.x first and then B.x, and B.x is kept.
        /// </summary>
        public void RefreshAssetBundleMap() {
            if (assetBundleInfomation == null) {
                assetBundleInfomation = new List<AssetBundleInfo>();
            } 
            assetBundleInfomation.Clear();
            for (int i = assetBundlePlaceInfo.Count - 1; i >= 0 ; i--) {
                assetBundlePlaceInfo[i].SetBaseUrl();
                assetBundleInfomation.AddRange(assetBundlePlaceInfo[i].bundles);
            }

            assetBundleMap.Clear();
            for (int i = assetBundleInfomation.Count - 1; i >= 0; i--) {
                assetBundleMap[assetBundleInfomation[i].GetBundleId()] = assetBundleInfomation[i];
            }
        }

        /// <summary>
        /// Series id to series. When ids repeat, the later entry wins, and a null list leaves the
        /// map empty.
        /// </summary>
        public void RefreshGachaSeriesMap() {
            gachaSeriesMap.Clear();
            if (gachaSeries != null) {
                gachaSeries.ForEach((a) => {
                    gachaSeriesMap[a.seriesId] = a;
                });
            }
        }

		/// <summary>
		/// Groups catalogs by seriesId while walking backwards. For example, catalogs [c1 in s1, c2
		/// in s1] give map[s1] = [c2, c1].
		/// </summary>
		public void RefreshGachaCatalogMap() {
			gachaCatalogMap.Clear();
            List<GachaSeriesCatalog> catalogs = this.GetGachaSeriesCatalog();
            int countCatalog = catalogs.Count;
            for (int i = countCatalog - 1; i >= 0 ; i--) {
                if (!gachaCatalogMap.ContainsKey(catalogs[i].seriesId)) {
                    gachaCatalogMap[catalogs[i].seriesId] = new List<GachaSeriesCatalog>();
                }
                gachaCatalogMap[catalogs[i].seriesId].Add(catalogs[i]);
            }
		}

        /// <summary>
        /// Groups exchange catalogs by series the same way as the gacha catalogs, then attaches
        /// each series' group through SetSeriesCatalog. A series with no catalogs is not attached
        /// to anything but is still put in itemExchangeSeriesMap.
        /// </summary>
        public void RefreshItemExchanges()
        {
            itemExchangeSeriesMap.Clear();
            itemExchangeCatalogMap.Clear();
            List<ItemExchangeSeriesCatalog> catalogs = GetItemExchangeSeriesCatalog();
            for (int i = itemExchangeSeriesCatalog.Count - 1; i >= 0; i--) {
                if (!itemExchangeCatalogMap.ContainsKey(catalogs[i].seriesId)) {
                    itemExchangeCatalogMap[catalogs[i].seriesId] = new List<ItemExchangeSeriesCatalog>();
                }
                itemExchangeCatalogMap[catalogs[i].seriesId].Add(catalogs[i]);
            }
            List<ItemExchangeSeries> seriesList = GetItemExchangeSeries();
            for (int i = itemExchangeSeries.Count - 1; i >= 0; i--) {
                if (itemExchangeCatalogMap.ContainsKey(seriesList[i].seriesId)) {
                    seriesList[i].SetSeriesCatalog(itemExchangeCatalogMap[seriesList[i].seriesId]);
                }
                itemExchangeSeriesMap[seriesList[i].seriesId] = seriesList[i];
            }
        }

        /// <summary>
        /// Collects the items from the plain fashion, interior and garden showcases that need a
        /// level capacity above 1, grouped by that capacity. New-arrival, recommend and event
        /// showcases are not scanned.
        /// </summary>
        public void RefreshItemLevelMap()
        {
            itemLevelMap.Clear();
            List<FashionItemShowcase> fashionItemList = GetFashionItemShowcase();
            for (int i = 0, iMax = fashionItemList.Count; i < iMax; i++)
            {
                var showcase = fashionItemList[i];
                var items = showcase.shopItems;
                for (int j = 0, jMax = items.Count; j < jMax; j++)
                {
                    var item = items[j];
                    // Items with no requirement, or with a capacity of 0 or 1, are skipped, so
                    // GetNewLevelItemList never finds entries for level 1.
                    if (item.requirement == null || item.requirement.levelCapacity <= 1)
                    {
                        continue;
                    }
                    var shopItem = new ShopItem();
                    shopItem.itemId = item.itemId;
                    long lev = item.requirement.levelCapacity;
                    if (!itemLevelMap.ContainsKey(lev))
                    {
                        itemLevelMap[lev] = new List<ShopItem>();
                    }
                    // 日時は商品オリジナルが無い場合にはshowcaseの日時におきかえる
                    shopItem.StartAt = item.StartAt != null ? item.StartAt : showcase.StartAt;
                    // Each date falls back on its own. An item with its own StartAt but a null
                    // EndAt gets the item's start and the showcase's end.
                    shopItem.EndAt = item.EndAt != null ? item.EndAt : showcase.EndAt;
                    itemLevelMap[lev].Add(shopItem);
                }
            }
            List<InteriorItemShowcase> interiorItemList = GetInteriorItemShowcase();
            for (int i = 0, iMax = interiorItemList.Count; i < iMax; i++)
            {
                var showcase = interiorItemList[i];
                var items = showcase.shopItems;
                for (int j = 0, jMax = items.Count; j < jMax; j++)
                {
                    var item = items[j];
                    if (item.requirement == null || item.requirement.levelCapacity <= 1)
                    {
                        continue;
                    }
                    var shopItem = new ShopItem();
                    shopItem.itemId = item.itemId;
                    long lev = item.requirement.levelCapacity;
                    if (!itemLevelMap.ContainsKey(lev))
                    {
                        itemLevelMap[lev] = new List<ShopItem>();
                    }
                    // 日時は商品オリジナルが無い場合にはshowcaseの日時におきかえる
                    shopItem.StartAt = item.StartAt != null ? item.StartAt : showcase.StartAt;
                    shopItem.EndAt = item.EndAt != null ? item.EndAt : showcase.EndAt;
                    itemLevelMap[lev].Add(shopItem);
                }
            }
            List<GardenShopItemShowcase> gardenItemList = GetGardenItemShowcase();           
            for (int i = 0, iMax = gardenItemList.Count; i < iMax; i++)
            {
                var showcase = gardenItemList[i];
                var items = showcase.shopItems;
                for (int j = 0, jMax = items.Count; j < jMax; j++)
                {
                    var item = items[j];
                    if (item.requirement == null || item.requirement.levelCapacity <= 1)
                    {
                        continue;
                    }
                    var shopItem = new ShopItem();
                    shopItem.itemId = item.itemId;
                    long lev = item.requirement.levelCapacity;
                    if (!itemLevelMap.ContainsKey(lev))
                    {
                        itemLevelMap[lev] = new List<ShopItem>();
                    }
                    // 日時は商品オリジナルが無い場合にはshowcaseの日時におきかえる
                    shopItem.StartAt = item.StartAt != null ? item.StartAt : showcase.StartAt;
                    shopItem.EndAt = item.EndAt != null ? item.EndAt : showcase.EndAt;
                    itemLevelMap[lev].Add(shopItem);
                }
            }
        }

        /// <summary>
        /// Each id in a tree's stage list points to that tree. An id that appears in two trees ends
        /// up pointing to the later tree.
        /// </summary>
        private void RefreshItemEvolutionMap()
        {
            itemEvolutinMap.Clear();
            
            for (int i = 0, imax = itemEvolutionTree.Count; i < imax; i++)
            {
                var tree = itemEvolutionTree[i];
                foreach (long id in tree.itemEvolutionStage) {
                    itemEvolutinMap[id] = tree;
                }
            }
        }

        /// <summary>
        /// Clears and refills the item, tag, motion, natural-object and disable-layer maps from the
        /// loaded lists. It needs every list read by index below to be non-null.
        /// </summary>
        public void RefreshModel() {
            mapItemModel.Clear();
            itemTagMap.Clear();
            motionMap.Clear();
            naturalObjectMap.Clear();
            // Later calls overwrite earlier ones, so an id present both in Avatar and in Gesture
            // resolves to the Gesture model.
            AddMapData(Avatar);
            AddMapData(Interior);
            AddMapData(Garden);
            AddMapData(Food);
            AddMapData(Gardening);
            AddMapData(Flower);
            AddMapData(Seed);
            AddMapData(Athletics);
            AddMapData(Ticket);
            AddMapData(Piece);
            AddMapData(Gesture);
            // A fresh list of every merged id, in the dictionary's enumeration order.
            itemIds = new List<long>(mapItemModel.Keys);

            for (int i = 0, imax = Itemtag.Count; i < imax; i++)
            {
                // One tag per GroupName, where the last tag with a given name wins.
                itemTagMap[Itemtag[i].GroupName] = Itemtag[i];
            }

            for (int i = 0, imax = ManekinMotion.Count; i < imax; i++)
            {
                ManekinMotionModel a = ManekinMotion[i];
                // Motions sharing a Key are grouped into a single list in source order.
                if (!motionMap.ContainsKey(a.Key))
                {
                    motionMap[a.Key] = new List<ManekinMotionModel>();
                }
                motionMap[a.Key].Add(a);
            }

            for (int i = 0, imax = NaturalObject.Count; i < imax; i++)
            {
                naturalObjectMap[NaturalObject[i].ItemId] = NaturalObject[i];
            }

            disableDefaultOutfitMap.Clear();
            // Only avatars with a non-empty DisableDefaultOutfitLayers list get an entry; all
            // others stay absent from the map.
            for (int i = 0, imax = Avatar.Count; i < imax; i++)
            {
                if (Avatar[i].DisableDefaultOutfitLayers.Count > 0) {
                    disableDefaultOutfitMap[Avatar[i].GetItemId()] = Avatar[i].DisableDefaultOutfitLayers;
                }
           }

        }

        /// <summary>
        /// A null or empty list adds nothing, so item kinds whose loader has not run are simply
        /// skipped.
        /// </summary>
        private void AddMapData<T>(List<T> list) where T : ItemModel
        {
            if (list == null || list.Count == 0)
            {
                return;
            }

            int len = list.Count;
            for (int i = 0; i < len; i++)
            {
                T a = list[i];
                mapItemModel[a.GetItemId()] = a;
            }
        }

        /// <summary>
        /// Reads one cached showcase list per like level. Levels are skipped when their id is 1,
        /// when they have no showcaseCode, or when the cache holds no data. Ids must be unique
        /// among levels that have data, because Dictionary.Add throws on a repeated key.
        /// </summary>
        private void RefreshLikeLevelShopShowcase()
        {
            this.likeLevelShowcaseMap.Clear();
            if (this.likeLevels == null) {
                return;
            }
            // Base path for per-level showcase caches. A showcaseCode of "abc" is read from
            // "/api/caches/shop/like_level/abc".
            string path = "/api/caches/shop/like_level/";
            for (int i = 0;  i < this.likeLevels.Count; i++) {
                if (this.likeLevels[i].id == 1) {
                    // 無料進捗はショップ情報を一切持たない
                    continue;
                }
                if (string.IsNullOrEmpty(this.likeLevels[i].showcaseCode)) {
                    // ショップ情報無しの進捗
                    continue;
                }
                string relPath = path + this.likeLevels[i].showcaseCode;
                List<LikeLevelShopShowcase> data = LocalCache.LoadListData<LikeLevelShopShowcase>(relPath);
                if (data.IsNullOrEmpty()) {
                    continue;
                }
                this.likeLevelShowcaseMap.Add(this.likeLevels[i].id, data);
            }
        }
        /// ==========================
        /// マニキン系
        /// ==========================
        public List<ItemModelAvatar> Avatar                         // アバター
        { get { return avatar; } }

        /// ==========================
        /// 家具系
        /// ==========================
        public List<ItemModelTerritory> Interior                    // 内装
        { get { return interior; } }

        public List<ItemModelTerritory> Garden                      // 庭園
        { get { return garden; } }

        /// ==========================
        /// １ターンで消費するもの
        /// ==========================
        public List<ItemModelAvailable> Food                        // フード
        { get { return food; } }

        public List<ItemModelAvailable> Gardening                   // お手入れ用品
        { get { return gardening; } }

        public List<ItemModelPair> Flower                           // 花
        { get { return flower; } }

        public List<ItemModelPair> Seed                             // 種
        { get { return seed; } }

        /// ==========================
        public List<ItemModelAvailable> Athletics                   // 運動器具
        { get { return athletics; } }

        public List<ItemModel> Ticket                               // 入場券
        { get { return ticket; } }

        public List<ItemModelAvailable> Piece                       // 形見の品
        { get { return piece; } }

        public List<ItemModelLimited> Gesture                        // ジェスチャー
        { get { return gesture; } }

        public List<ItemTagModel> Itemtag                           // タグ情報
        { get { return itemtag; } }

        public List<ManekinMotionModel> ManekinMotion               // モーション情報
        { get { return manekinMotion; } }

        public List<NaturalObjectModel> NaturalObject               // 自動生成対象
        { get { return naturalObject; } }

        public List<InitialChoiceModel> InitialChoice
        { get { return initialChoice; } }

        /// ==========================
        /// オススメ
        /// ==========================
        public List<FashionItemShowcase> GetFashionItemShowcase()
        {
            return fashionItemShowcase;
        }
        /// ==========================
        /// NEW
        /// ==========================
        public List<FashionItemShowcase> GetNewFashionItemShowcase()
        {
            return newFashionItemShowcase;
        }

        /// ==========================
        /// 内装　オススメ
        /// ==========================
        public List<InteriorItemShowcase> GetInteriorItemShowcase()
        {
            return interiorItemShowcase;
        }
        /// ==========================
        /// 内装　NEW
        /// ==========================
        public List<InteriorItemShowcase> GetNewInteriorItemShowcase()
        {
            return newInteriorItemShowcase;
        }
        /// ==========================
        /// 内装　おすすめ（運営から）
        /// ==========================
        public List<InteriorItemShowcase> GetRecommendedInteriorItemShowcase()
        {
            return recommendInteriorItemShowcase;
        }

        /// ==========================
        /// 庭　庭
        /// ==========================
        public List<GardenShopItemShowcase> GetGardenItemShowcase()
        {
            return gardenItemShowcase;
        }
        /// ==========================
        /// 庭　運動器具
        /// ==========================
        public List<GardenShopItemShowcase> GetAthleticsItemShowcase()
        {
            return athleticItemShowcase;
        }
        /// ==========================
        /// 庭　お手入れ
        /// ==========================
        public List<GardenShopItemShowcase> GetGardeningItemShowcase()
        {
            return gardeningItemShowcase;
        }
        /// ==========================
        /// 庭　おすすめ（運営）
        /// ==========================
        public List<GardenShopItemShowcase> GetRecommendGardenShopItemShowcase()
        {
            return recommendGardenShopShowcase;
        }
        /// ==========================
        /// 庭　インスピレーションガーデン
        /// ==========================
        public List<GardenShopItemShowcase> GetGardenShopEventItemShowcase()
        {
            return gardenEventItemShowcase;
        }

        // レベル
        public List<GameLevel>                  GetGameLevel()                  
        { return level; }
        // ガチャ
        public List<GachaSeries>                GetGachaSeries()                
        { return gachaSeries; }
        // 開催期間中のガチャ
        public List<GachaSeries>                GetGachaSeries(DateTime now)    
        { return gachaSeries.FindAll(s => s.IsPeriod(now)); }
        // ガチャカタログ
		public List<GachaSeriesCatalog>         GetGachaSeriesCatalog()         
        { return gachaSeriesCatalog; }
        // ガチャチケット
		public GachaTrialSchedule               GetGachaTrialSchedule()         
        { 
            // Only the first schedule is used. An empty list yields null.
            if (gachaTrialSchedule.Count > 0)
            {
                return gachaTrialSchedule[0];
            }
            return null;
        }
        // アイテムチェンジ
		public List<ItemExchangeSeries>         GetItemExchangeSeries()         
        { return itemExchangeSeries; }
        // アイテムチェンジカタログ
		public List<ItemExchangeSeriesCatalog>  GetItemExchangeSeriesCatalog()  
        { return itemExchangeSeriesCatalog; }
        // アイテム進化ツリー
		public List<ItemEvolutionTree>          GetItemEvolutionTree()          
        { return itemEvolutionTree; }
        // アセットバンドル情報
        public List<AssetBundleInfo>            GetAssetBundleInfo()           
        { return assetBundleInfomation; }
        // フィールドオブジェクト
		public List<FieldObject>                GetFieldObject()                
        { return fieldObject; }
        // フィールド
        public List<Field>                      GetField()                     
        { return field; }
        // 自然物
        public List<NaturalObjectRemoveRequirement> GetNaturalObjectRemoveRequirement()    
        { return naturalObjectRemoveRequirement; }
        // 島解除
        public List<IslandRequirement>           GetIslandRequirement()              
        { return islandRequirement; }
        // 庭コンテスト
        public List<ContestModel>               GetContest()                    
        { return contest; }

        public List<LoadingViewModel> GetLoadingView() {
            return loadingViews;
        }

        // SystemConfig
        public SystemConfigurationModel SystemConfig
        { 
            // An empty list yields a new default model on each call, so any change made to that
            // model is not kept.
            get { 
                if (systemConfig.Count <= 0) {
                    return new SystemConfigurationModel();
                }
                return systemConfig[0];
            } 
        }

        // アイテムアイコン種別取得
        public ItemModel.ItemKind GetItemKind(long itemId)
        {
            // An id that is not in mapItemModel maps to ItemKind.Null rather than null.
            ItemModel item = GetItemModel(itemId);
            if (item == null)
            {
                return ItemModel.ItemKind.Null;
            }
            return item.GetItemKind();
        }

		// アイテムマスタ取得
		public ItemModel GetItemModel(long itemId)
		{
            // Returns null quietly for an unknown id. The generic overload logs an error for the
            // same case.
            if (mapItemModel == null || !mapItemModel.ContainsKey(itemId)) {
                return null;
            }
            return mapItemModel[itemId];
		}
        public T GetItemModel<T>(long itemId) where T: ItemModel
        {
            if (mapItemModel == null || !mapItemModel.ContainsKey(itemId)) {
                Debug.LogError(itemId + " is null!! Please check item cache on Server.");
                return null;
            }

            // The as cast returns null when the stored model is not a T, and no log is written in
            // that case.
            return mapItemModel[itemId] as T;
        }

        // USABLEページ タグ取得
        public ItemTagModel GetItemTag(string groupName)
        {
            if (itemTagMap == null || !itemTagMap.ContainsKey(groupName))
            {
                return null;
            }
            return itemTagMap[groupName];
        }

        // マニキンモーション情報
        public List<ManekinMotionModel> GetManekinMotion(string key)
        {
            if (motionMap == null || !motionMap.ContainsKey(key))
            {
                return null;
            }
            return motionMap[key];
        }

        // 自然物モデル取得
        public NaturalObjectModel GetNaturalObject(long itemId) 
        {
            if (naturalObjectMap == null || !naturalObjectMap.ContainsKey(itemId))
            { 
                return null;
            }
            return naturalObjectMap[itemId];
        }

        // アイテムの進化図のモデルを取得する
        public ItemEvolutionTree GetEvolutionTree(long itemId)
        {
            if (itemEvolutinMap.ContainsKey(itemId))
            {
                return itemEvolutinMap[itemId];
            }
            return null;
        }

        // 指定した経験値に最も合致するレベルマスターを取得する
        public GameLevel GetCurrentLevel(long exp)
        {
            // Returns the last level whose exp is at or below the given value. With levels sorted
            // by the loader and exp values 0, 100 and 250, an exp of 120 gives the 100 level, and
            // an exp below every threshold gives null.
            return GetGameLevel().FindLast((GameLevel obj) => { return obj.exp <= exp; });
        }

        // 指定した経験値から次に到達するレベルマスターを取得する
        public GameLevel GetNextLevel(long exp)
        {
            // Returns the first level whose exp is above the given value. With exp values 0, 100
            // and 250, an exp of 120 gives the 250 level, and an exp of 250 or more gives null.
            return GetGameLevel().Find((GameLevel obj) => { return obj.exp > exp; });
        }

        // 指定したIDのガチャデータを取得する
        public GachaSeries GetGachaSeries(Int64 seriesId) {
            if (gachaSeriesMap.ContainsKey(seriesId)) {
                return gachaSeriesMap[seriesId];
            }
            return null;
        }

        public List<GachaSeriesCatalog> GetGachaSeriesCatalog(Int64 gachaSeriesId) {
            if (gachaCatalogMap.ContainsKey(gachaSeriesId)) {
                return gachaCatalogMap[gachaSeriesId];
            }
            return null;
        }

        public ItemExchangeSeries GetItemExchangeSeries(Int64 seriesId) {
            return itemExchangeSeriesMap.ContainsKey(seriesId) ? itemExchangeSeriesMap[seriesId] : null;
        }

        public List<ItemExchangeSeriesCatalog> GetItemExchangeSeriesCatalog(Int64 seriesId) {
            // Unlike the other lookups, an unknown series yields an empty list rather than null.
            return itemExchangeCatalogMap.ContainsKey(seriesId) ? itemExchangeCatalogMap[seriesId] : new List<ItemExchangeSeriesCatalog>();
        }

        /// <summary>
        /// 指定した日時において解放されるアイテムの一覧を取得する
        /// </summary>
        /// <param name="level"></param>
        /// <param name="now"></param>
        /// @return 解放済み、または解放直前のアイテムリスト
        public List<ShopItem> GetNewLevelItemList(long level, System.DateTime now)
        {
            // Only items whose IsPeriod accepts now are returned. An unknown level yields an empty
            // list.
            if (itemLevelMap.ContainsKey(level))
            {
                return itemLevelMap[level].FindAll((a) => a.IsPeriod(now));
            }
            return new List<ShopItem>();
        }

        /// <summary>
        /// アセットバンドル情報を取得する
        /// </summary>
        /// <param name="bundle"></param>
        /// <returns></returns>
        public AssetBundleInfo GetAssetBundleInfo(string bundle) {
            // A bundle missing from the map is logged and yields null.
            if (!assetBundleMap.ContainsKey(bundle)) {
                Debug.Log(bundle + " is not Exists");
                return null;
            }
            return assetBundleMap[bundle.ToLower()];
        }

        // アバターアイテムが他のアイテムから無効化されるべきレイヤー情報を渡す
        public List<long> GetDisableDefaultOutfit(List<long> itemIds) {
            // Collects, in input order, the disabled layers of each given item through
            // AddIfNotExists. Ids with no entry add nothing.
            List<Int64> ret = new List<long>();
            for (int i = 0, imax = itemIds.Count; i < imax; i++) {
                Int64 id = itemIds[i];
                if (disableDefaultOutfitMap.ContainsKey(id)) {
                    for (int j = 0, jmax = disableDefaultOutfitMap[id].Count; j < jmax; j++) {
                        ret.AddIfNotExists(disableDefaultOutfitMap[id][j]);
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// アイテムセットの既定の衣装. セットのうちヌード時に着用している枠(AvatarSelectFreeBrain.DefaultOutfitTargetLayer)を
        /// 占めるアイテムを着せ、その枠の既定アイテムにする. アイテムのレイヤーはバンドルから読む. 着せ替え画像はまだ無い
        /// </summary>
        public void GetItemSetDefaultOutfit(List<long> itemIds, Action<UserOutfit, UserDefaultOutfit, byte[]> onComplete, Action<Exception> onError) {
            // Builds an outfit from the given items by loading each one's bundle data. onComplete
            // fires once with an empty byte array after every load has reported back. An empty id
            // list completes at once.
            var outfit = new UserOutfit();
            var defaultOutfit = new UserDefaultOutfit();
            int rest = itemIds.Count;
            if (rest == 0) {
                onComplete(outfit, defaultOutfit, new byte[0]);
                return;
            }
            foreach (var itemId in itemIds) {
                // Each callback works with its own id.
                var id = itemId;
                Selririx.Framework.SingletonMonoBehaviour<ManekinAssetBundleManager>.Instance.Load(id, (data) => {
                    // The item's layers that are also in
                    // AvatarSelectFreeBrain.DefaultOutfitTargetLayer. Only items that fill one of
                    // those layers are worn and made required.
                    var targets = data.layers.FindAll((l) => Selririx.Pocoran.Brains.AvatarSelectFreeBrain.DefaultOutfitTargetLayer.Contains(l));
                    if (targets.Count > 0) {
                        var item = new UserOutfitData();
                        // Set to the negated item id, so item 500 gets -500.
                        item.ownedIdentifiedItemId = -id;
                        item.itemId = id;
                        item.layers = new List<long>(data.layers);
                        outfit.items.Add(item);
                        foreach (var layer in targets) {
                            var required = new LayerRequiredItem();
                            required.layer = layer;
                            required.itemId = id;
                            defaultOutfit.requiredItems.Add(required);
                        }
                    }
                    // The counter drops for every load, whether or not the item had target layers.
                    // If any load calls onError instead, the counter never reaches zero and
                    // onComplete is not fired. Items are added in the order Load reports back.
                    if (--rest == 0) {
                        onComplete(outfit, defaultOutfit, new byte[0]);
                    }
                }, onError);
            }
        }

        /// <summary>
        /// タブと条件に合致するバナーを取得する
        /// </summary>
        /// <param name="now"></param>
        /// <param name="placement"></param>
        /// <param name="userStatus"></param>
        /// <returns></returns>
        public List<BannerModel> GetBanners(System.DateTime now, BannerModel.Placement placement, UserStatus userStatus)
        {
            // Each placement reads its own banner list, filtered by CheckCondition for the time
            // and user status. A placement not listed yields an empty list.
            List<BannerModel> list = null;

            switch(placement)
            {
            case BannerModel.Placement.quest:
                list = bannerQuest.FindAll((a) => a.CheckCondition(now, userStatus));
                break;
            case BannerModel.Placement.item_top:
                list = bannerItemTop.FindAll((a) => a.CheckCondition(now, userStatus));
                break;
            case BannerModel.Placement.item_bottom:
                list = bannerItemBottom.FindAll((a) => a.CheckCondition(now, userStatus));
                break;
            case BannerModel.Placement.shop_top:
                list = bannerShopTop.FindAll((a) => a.CheckCondition(now, userStatus));
                break;
            case BannerModel.Placement.shop_bottom:
                list = bannerShopBottom.FindAll((a) => a.CheckCondition(now, userStatus));
                break;
            case BannerModel.Placement.friend_top:
                list = bannerFriendTop.FindAll((a) => a.CheckCondition(now, userStatus));
                break;
            case BannerModel.Placement.coordinate_album_top:
                list = bannerCoordinateAlbumTop.FindAll((a) => a.CheckCondition(now, userStatus));
                break;
            case BannerModel.Placement.event_description:
                list = bannerEventDescription.FindAll((a) => a.CheckCondition(now, userStatus));
                break;
            default:
                list = new List<BannerModel>();
                break;
            }
            
            // Sorted ascending by GetOrder, so the lowest order comes first.
            if (!list.IsNullOrEmpty())
            {
                list.Sort((x, y) => x.GetOrder().CompareTo(y.GetOrder()));
            }
            return list;
        }

        /// <summary>
        /// TOP SHOP, ITEMに共通する Topバナーがあるかどうか
        /// </summary>
        /// <returns></returns>
        public bool InitTopBanner()
        {
            // True once both the shop_top and item_top banner loaders have assigned their lists.
            return (bannerShopTop != null && bannerItemTop != null);
        }

        /// <summary>
        /// タブと条件に合致するバナーをランダムで取得する
        /// </summary>
        /// <param name="now"></param>
        /// <param name="placement"></param>
        /// <param name="userStatus"></param>
        /// <returns></returns>
        public BannerModel GetBanner(System.DateTime now, BannerModel.Placement placement, UserStatus userStatus)
        {
            // Random.Range with int bounds excludes the maximum, so with 3 banners the index is 0,
            // 1 or 2. No matching banner yields null.
            List<BannerModel> list = GetBanners(now, placement, userStatus);
            if (list.Count > 0)
            {
                return list[UnityEngine.Random.Range(0, list.Count)];
            }
            return null;
        }


        /**
            報酬アイテムIDに紐づくガチャと割り出す
        */ 
        public GachaSeries GetGachaSeriesData(Int64 itemId) {
            // Finds every catalog entry that awards the item and keeps the series whose EndAt is
            // latest. lastEndAt starts at 0 ticks, so the first match with a positive end replaces
            // it. On equal end times, the first match found is kept.
            GachaSeries gacha = null;
            var lastEndAt = 0L;
            for (int i = 0; i < this.gachaSeriesCatalog.Count; i++) {
                var cata = this.gachaSeriesCatalog[i];
                if (cata.prizeItemId == itemId) {
                    var dt = this.gachaSeries.Find((data) => data.seriesId == cata.seriesId);
                    var endAt = dt.EndAt.Ticks;
                    // とりあえず最も先のガチャに登場したやつが来たら…
                    if (endAt > lastEndAt) {
                        gacha = dt;
                        lastEndAt = endAt;
                    }
                }
            }
            return gacha;
        }

        /// <summary>
        /// バンドルのハッシュ値が変更後のものであればtrue
        /// </summary>
        /// <param name="bundle"></param>
        /// <returns></returns>
        public bool CheckBundleHash(string bundle) {
            // The && short-circuits, so an unknown bundle returns false without touching the map.
            return HasAssetBundle(bundle) && assetBundleMap[bundle].CheckBundleHash();
        }

        /// <summary>
        /// 指定したバンドルを保持していればtrue、そうでなければfalse
        /// </summary>
        /// <param name="bundle"></param>
        /// <returns></returns>
        public bool HasAssetBundle(string bundle) {
            return assetBundleMap.ContainsKey(bundle);
        }

        /// <summary>
        /// 今の時間で有効なコンテのデータを返す
        /// </summary>
        public ContestModel GetContest(System.DateTime now) {
            // Returns the contest running at now, with StartAt counted and EndAt not counted. The
            // scan runs from the end, so when contests overlap the later entry in the list wins.
            List<ContestModel> contest = GetContest();
            if (contest == null || contest.Count == 0)
            {
                return null;
            }
            for ( int i = contest.Count - 1; i >= 0 ; i--) {
                if (contest[i].StartAt <= now && now < contest[i].EndAt) {
                    return contest[i];
                }
            }
            return null;
        }

        /// <summary>
        /// 現在時刻までに開始している進捗の一覧を返す
        /// </summary>
        public List<LikeLevelModel> GetAvailableLikeLevel() {
            // Compares against DateTimeManager's managed time rather than the now passed to other
            // getters.
            DateTime now = Selririx.Framework.ApplicationMonoBehaviour<Selririx.Pocoran.Manager.DateTimeManager>.Instance.SafeGetManagedTime();
            return likeLevels.FindAll((a) => {
                return a.StartAt <= now;
            });
        }

        /// <summary>
        /// 指定したいいね数に最も合致する進捗のデータを返す
        /// </summary>
        /// <param name="weeklyLikeCount"></param>
        /// <returns></returns>
        public LikeLevelModel GetLikeLevelByCount(long weeklyLikeCount) {
            // Returns the first level in list order that has started and whose likeCount is at or
            // below the count. If levels are listed by descending likeCount, for example 300, 100,
            // 0, a count of 150 gives the 100 level.
            if (likeLevels.IsNullOrEmpty()) { return null; }
            LikeLevelModel result = null;
            DateTime now = Selririx.Framework.ApplicationMonoBehaviour<Selririx.Pocoran.Manager.DateTimeManager>.Instance.SafeGetManagedTime();
            using (var it = likeLevels.GetEnumerator()) {
                while (it.MoveNext()) {
                    var lv = it.Current;
                    if (lv.StartAt <= now && lv.likeCount <= weeklyLikeCount) { result = lv; break; }
                }
            }
            return result;
        }

        /// <summary>
        /// 指定したIDの進捗のデータを返す
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public LikeLevelModel GetLikeLevelById(long id) {
            // First level with a matching id, with no start-time filter applied.
            if (likeLevels.IsNullOrEmpty()) { return null; }
            LikeLevelModel result = null;
            DateTime now = Selririx.Framework.ApplicationMonoBehaviour<Selririx.Pocoran.Manager.DateTimeManager>.Instance.SafeGetManagedTime();
            using (var it = likeLevels.GetEnumerator()) {
                while (it.MoveNext()) {
                    var lv = it.Current;
                    if (lv.id == id) { result = lv; break; }
                }
            }
            return result;
        }

        /// <summary>
        /// Among levels that have started, returns the one listed just before currentId. With ids
        /// [3, 2, 1] all started, currentId 1 gives 2. A currentId that is first, not started or
        /// absent gives null.
        /// </summary>
        public LikeLevelModel GetNextLikeLevelById(long currentId) {
            if (likeLevels.IsNullOrEmpty()) { return null; }
            LikeLevelModel result = null;
            LikeLevelModel lastHit = null;
            DateTime now = Selririx.Framework.ApplicationMonoBehaviour<Selririx.Pocoran.Manager.DateTimeManager>.Instance.SafeGetManagedTime();
            using (var it = likeLevels.GetEnumerator()) {
                while (it.MoveNext()) {
                    var lv = it.Current;
                    if (lv.StartAt <= now) { 
                        if (lv.id == currentId) { 
                            result = lastHit; 
                            break; 
                        } else {
                            lastHit = lv;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// 指定したId（いいね獲得段階）におけるショーケースのデータを返す
        /// </summary>
        /// <param name="likeLevelId"></param>
        /// <returns></returns>
        public List<LikeLevelShopShowcase> GetLikeLevelShowcase(long likeLevelId) {
            // Null for levels skipped by RefreshLikeLevelShopShowcase, including id 1.
            List<LikeLevelShopShowcase> list = null;
            if (this.likeLevelShowcaseMap.TryGetValue(likeLevelId, out list)) {
                return list;
            } else {
                return null;
            }
        }

        /// <summary>
        /// Rebuilds every derived map, spread over three frames by the yields. RefreshItemExchanges
        /// needs both exchange lists, and RefreshModel needs every item, tag, motion and
        /// natural-object list. isLoaded is set before onComplete, so IsInit is already true inside
        /// the callback, and the progress message ends after the callback returns.
        /// </summary>
        private System.Collections.IEnumerator RefreshMapData(System.Action onComplete, ProgressContext progress)
        {
            progress.SetProgressMessage(PROGRESS_PRIORITY, "データ読み込み中");
            RefreshAssetBundleMap();
            RefreshGachaSeriesMap();
            RefreshGachaCatalogMap();
            RefreshItemExchanges();
            yield return null;
            RefreshItemLevelMap();
            RefreshItemEvolutionMap();
            RefreshModel();
            Selririx.Framework.SingletonMonoBehaviour<Selririx.Pocoran.Manager.BillingManager>.Instance.Init();
			LoadStoryDatas();
            yield return null;
            RefreshLikeLevelShopShowcase();

            isLoaded = true;
            if (onComplete != null)
            {
                onComplete();
            }
            progress.EndProgress(PROGRESS_PRIORITY);
            yield return null;
        }

        /// <summary>
        /// マスターの更新状況を再確認するようにする
        /// </summary>
        public void Invalidate() {
            // Makes the next Init run a full cycle and fetch the server listing again.
            isDirty = true;
        }

        /// <summary>
        /// マスターの更新状況を再確認するようになったか？
        /// </summary>
        public bool IsInvalidated() {
            // True from Invalidate until the next Init starts its cycle.
            return isDirty;
        }

        /// <summary>
        /// マスターのキャッシュが存在しているかチェック
        /// </summary>
        /// <returns></returns>
        public bool HasCache()
        {
            // True only if every loaderMap path either has a LocalCache entry or is one of the
            // SQLite banner paths. The loader tables are built on first use.
            InitializeLoaderMap();
            InitializeLoaderMapForSqlite();
            foreach (var pair in loaderMap)
            {
                if (!LocalCache.HasCache(pair.Key) && !sqliteLoaderMap.ContainsKey(pair.Key))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// マスターの更新状態をチェックする
        /// </summary>
        /// <param name="onChecked"></param>
        /// <param name="onError"></param>
        private void StartCheckModified(Action<ServerMasterManager> onChecked, Action<Exception> onError)
        {
            // Downloads the server's cache listing and records, for each apiPath, whether its
            // checksum differs. SQLite paths are checked with the flag set. iOS asset-bundle paths
            // are left out. The map is cleared only on success, and a garbage collection is forced
            // before it is refilled.
            InitializeLoaderMap();
            InitializeLoaderMapForSqlite();

            var dao = new MasterCacheDao();
            dao.Download((array) =>
            {
                cacheInfoMap.Clear();
                System.GC.Collect();
                for (int i = 0; i < array.Length; i++)
                {
                    if (array[i].apiPath.Contains("asset-bundles/ios")) {
                        continue;
                    }
                    // An entry counts as modified when CheckSum returns false.
                    cacheInfoMap[array[i].apiPath] = new CacheInfo(array[i], !array[i].CheckSum(sqliteLoaderMap.ContainsKey(array[i].apiPath)));
                }
                onChecked(this);
            }, (error) =>
            {
                onError(error);
            });
        }

        /// <summary>
        /// 必要に応じてマスターのキャッシュを更新する 
        /// </summary>
        /// <param name="isUpdateCacheInfoMap"></param>
        /// <param name="onLoaded"></param>
        /// <param name="onError"></param>
        /// <returns></returns>
        private IEnumerator InnerLoadIfModified(bool isUpdateCacheInfoMap, Action<bool> onLoaded, Action<Exception> onError, bool isInternal = false)
        {
            // A fresh subject per run routes the single outcome to onLoaded or onError. Its
            // completion handler clears the field once the run ends.
            onLoadSubscriber = new UniRx.Subject<bool>();
            onLoadSubscriber.Subscribe(onLoaded, onError, () => {
                onLoadSubscriber = null;
            });

            Debug.Log("ServerMasterManager: isUpdateCacheInfoMap = " + isUpdateCacheInfoMap);
            if (!isInternal)
            {
                // The listing is fetched when asked for or when none is held; an empty map after
                // an error also forces a fetch. Then the coroutine polls once per frame until the
                // download callback clears wait.
                if (isUpdateCacheInfoMap || cacheInfoMap.Count == 0)
                {
                    bool wait = true;
                    StartCheckModified((self) => { wait = false; }, (error) =>
                    {
                        onLoadSubscriber.OnError(error);
                        onLoadSubscriber.OnCompleted();
                    });
                    while (wait)
                    {
                        yield return null;
                    }
                }
            }

            bool isCacheModified = false;
            var bulkRequestPaths = new List<string>();
            var totalDownloadCount = 0;
            var bulkDownloadIds = new List<string>();
            var isDownloading = true;

            // A successful run clears isReLoadAll, so later runs reread only paths the server
            // marks as modified.
            Action<bool> wrappedOnLoaded = (isModified) =>
            {
                isReLoadAll = false;
                onLoadSubscriber.OnNext(isModified);
                onLoadSubscriber.OnCompleted();
            };
            // A failure sets isReLoadAll and empties cacheInfoMap, so the next run fetches the
            // listing again and rereads every path.
            Action<Exception> wrappedOnError= (err) =>
            {
                Debug.LogError(err);
                isReLoadAll = true;
                cacheInfoMap.Clear();
                onLoadSubscriber.OnError(err);
                onLoadSubscriber.OnCompleted();
            };

            var bulkDlWait = false;
            // Sends the current batch under an id such as "loader:0" and starts a new empty batch.
            // When a batch finishes, its id is removed, and the last batch to finish after
            // enumeration has ended reports the result. bulkDlWait keeps at most one batch from
            // the loop in flight.
            Action bulkDownload = () =>
            {
                bulkDlWait = true;
                isCacheModified = true;
                var requestPaths = bulkRequestPaths;
                var id = "loader:" + totalDownloadCount;
                bulkDownloadIds.Add(id);
                totalDownloadCount++;
                bulkRequestPaths = new List<string>();

                StartBulkDownload(id, requestPaths, (a) =>
                {
                    bulkDownloadIds.Remove(a);
                    if (bulkDownloadIds.Count == 0 && !isDownloading)
                    {
                        wrappedOnLoaded(isCacheModified);
                    }
                    bulkDlWait = false;
                }, (err) =>
                {
                    wrappedOnError(err);
                });
            };

            var readList = new List<KeyValuePair<string, CacheInfo>>();

            // Modified paths are queued for download. Unmodified paths are queued for a local
            // reread only while isReLoadAll is set, which holds on the first run and after an
            // error.
            var cacheMapEnumerator = cacheInfoMap.GetEnumerator();
            while (cacheMapEnumerator.MoveNext())
            {
                var pair = cacheMapEnumerator.Current;
                if (pair.Value.IsModified)
                {
                    bulkRequestPaths.Add(cacheMapEnumerator.Current.Key);
                    if (bulkRequestPaths.Count == BULK_BATCH_COUNT)
                    {
                        // Waits for the previous batch to finish before sending the next one.
                        while (bulkDlWait)
                        { 
                            yield return null;
                        }
                        bulkDownload();
                    }
                }
                else if (isReLoadAll)
                {
                    isCacheModified = true;
                    readList.Add(cacheMapEnumerator.Current);
                }
            }

            // Local rereads run one per frame.
            var read = readList.GetEnumerator();
            while (read.MoveNext())
            {
                LoadFromLocalCache(read.Current.Value, read.Current.Key);
                yield return null;
            }

            // On a full reload, paths that have a loader but no entry in the server listing are
            // still read from local cache, one per end of frame.
            if (isReLoadAll)
            {
                foreach (var pair in loaderMap)
                {
                    if (!cacheInfoMap.ContainsKey(pair.Key))
                    {
                        pair.Value();
                        yield return new WaitForEndOfFrame();
                    }
                }
                yield return null;
            }

            // Once isDownloading is false, a finishing batch may report. Any leftover partial
            // batch is sent now. If no batch was ever sent, the result is reported directly; if
            // one is still in flight, its callback reports instead.
            isDownloading = false;
            if (bulkRequestPaths.Count != 0)
            {
                bulkDownload();
            }
            else if (bulkDownloadIds.Count == 0)
            {
                wrappedOnLoaded(isCacheModified);
            }
        }

        /// <summary>
        /// マスター一覧取得用APIから必要な情報を受けとりキャッシュを更新する開始
        /// </summary>
        private void StartBulkDownload(string id, List<string> requestPaths, Action<string> onLoaded, Action<Exception> onError)
        {
            // The response is processed in a coroutine so that saving and reloading are spread
            // across frames.
            var dao = new BulkServerMasterCacheDao();
            dao.Request(requestPaths, (array) =>
            {
                StartCoroutine(InnerLoadFromBulkResponse(id, array, onLoaded));
            }, (err) =>
            {
                onError(err);
            });
        }

        /// <summary>
        /// マスター一覧取得用APIから必要な情報を受けとりキャッシュを更新する
        /// </summary>
        private IEnumerator InnerLoadFromBulkResponse(string id, BulkCacheResponse[] res, Action<string> onLoaded)
        {
            // Handles one response entry per frame. Paths not in cacheInfoMap are logged and
            // skipped. Each JSON payload is serialized back to text, and SqliteCreate runs while
            // the arguments to SaveDirect are evaluated, so SQLite registration happens before the
            // save call. The save callback then reloads the in-memory list for that path.
            for (int i = 0; i < res.Length; i++)
            {
                yield return null;
                var apiPath = res[i].apiPath;
                CacheInfo info;
                if (!cacheInfoMap.TryGetValue(apiPath, out info))
                {
                    Debug.LogError("Unknown Master URL:" + apiPath);
                    continue;
                }
                var jsonData = MiniJSON.Json.Serialize(res[i].json);
                info.LocalCache.SaveDirect(jsonData, () =>
                {
                    LoadFromLocalCache(info, apiPath);
                }, SqliteCreate(jsonData, apiPath));
            }
            onLoaded(id);
        }

        /**
        * @brief SQLite生成関数呼び出し（もし必要であれば）
        */
        private bool SqliteCreate(string _json, string _apiPath)
        {
            // Returns true, after registering the JSON, only for paths in sqliteLoaderMap, which
            // are the banner paths.
            System.Action<string> actJson;

            // 生成処理がなければ無視
            if (!sqliteLoaderMap.TryGetValue(_apiPath, out actJson))
                return false;

            // ここで呼び出し
            actJson(_json);

            return true;
        }

        /// <summary>
        /// マスターのキャッシュを再読込
        /// </summary>
        /// <param name="cacheInfo"></param>
        /// <param name="apiPath"></param>
        private void LoadFromLocalCache(CacheInfo cacheInfo, string apiPath)
        {
            // IsModified is cleared even for paths with no loader, so they are not downloaded
            // again within this listing.
            Action action;
            if (!loaderMap.TryGetValue(apiPath, out action))
            {
                cacheInfo.IsModified = false;
                return;
            }
            action();
            cacheInfo.IsModified = false;
        }
        /// <summary>
        /// マスターのキャッシュ読み込み定義の初期化
        /// </summary>
        private void InitializeLoaderMap()
        {
            // Built once and reused. Each entry rereads one API path's cached data into its field.
            if (this.loaderMap != null) { return; }
            this.loaderMap = new Dictionary<string, Action>
            {
                {"/api/caches/levels", () =>
                {
                    level = LocalCache.GetDatas<GameLevel>(level);
                    // Levels are sorted ascending by level number, and GetCurrentLevel and
                    // GetNextLevel depend on that order.
                    level.Sort((x, y) => { return (int)x.level - (int)y.level; });
                }},

                {"/api/caches/gacha/series", () =>
                {
                    gachaSeries = LocalCache.GetDatas<GachaSeries>(gachaSeries);
                }},

                {"/api/caches/gacha/series/catalogs", () =>
                {
                    gachaSeriesCatalog = LocalCache.GetDatas<GachaSeriesCatalog>(gachaSeriesCatalog);
                }},

                {"/api/caches/gacha/trial-schedules", () =>
                {
                    gachaTrialSchedule = LocalCache.GetDatas<GachaTrialSchedule>(gachaTrialSchedule);
                }},

                {"/api/caches/item-exchange/series", () =>
                {
                    itemExchangeSeries = LocalCache.GetDatas<ItemExchangeSeries>(itemExchangeSeries);
                }},

                {"/api/caches/item-exchange/series/catalogs", () =>
                {
                    itemExchangeSeriesCatalog = LocalCache.GetDatas<ItemExchangeSeriesCatalog>(itemExchangeSeriesCatalog);
                }},

                {"/api/caches/item-evolution-trees", () =>
                {
                    itemEvolutionTree = LocalCache.GetDatas<ItemEvolutionTree>(itemEvolutionTree);
                }},

                {"/api/caches/asset-bundles/android", () =>
                {
                    // Android bundle data is read with the platform name from AssetBundlePlaceInfo
                    // as the extra argument.
                    assetBundlePlaceInfo = LocalCache.GetDatas<AssetBundlePlaceInfo>(assetBundlePlaceInfo, AssetBundlePlaceInfo.GetPlatformName());
                }},

                {"/api/caches/natural-object-remove-requirements", () =>
                {
                    naturalObjectRemoveRequirement = LocalCache.GetDatas<NaturalObjectRemoveRequirement>(naturalObjectRemoveRequirement);
                }},

                {"/api/caches/islands/requirements", () =>
                {
                    islandRequirement = LocalCache.GetDatas<IslandRequirement>(islandRequirement);
                }},

                {"/api/caches/shop/fashion/normal", () =>
                {
                    // Showcase and item loaders pass a suffix matching the end of their path as
                    // the second argument.
                    fashionItemShowcase = LocalCache.GetDatas<FashionItemShowcase>(fashionItemShowcase, "/normal");
                }},

                {"/api/caches/shop/fashion/new_arrival", () =>
                {
                    newFashionItemShowcase = LocalCache.GetDatas<FashionItemShowcase>(newFashionItemShowcase, "/new_arrival");
                }},

                {"/api/caches/shop/interior/normal", () =>
                {
                    interiorItemShowcase = LocalCache.GetDatas<InteriorItemShowcase>(interiorItemShowcase, "/normal");
                }},

                {"/api/caches/shop/interior/new_arrival", () =>
                {
                    newInteriorItemShowcase = LocalCache.GetDatas<InteriorItemShowcase>(newInteriorItemShowcase, "/new_arrival");
                }},

                {"/api/caches/shop/interior/recommend", () =>
                {
                    recommendInteriorItemShowcase = LocalCache.GetDatas<InteriorItemShowcase>(recommendInteriorItemShowcase, "/recommend");
                }},

                {"/api/caches/shop/garden/garden", () =>
                {
                    gardenItemShowcase = LocalCache.GetDatas<GardenShopItemShowcase>(gardenItemShowcase, "/garden");
                }},

                {"/api/caches/shop/garden/athletic", () =>
                {
                    athleticItemShowcase = LocalCache.GetDatas<GardenShopItemShowcase>(athleticItemShowcase, "/athletic");
                }},

                {"/api/caches/shop/garden/gardening", () =>
                {
                    gardeningItemShowcase = LocalCache.GetDatas<GardenShopItemShowcase>(gardeningItemShowcase, "/gardening");
                }},

                {"/api/caches/shop/garden/recommend", () =>
                {
                    recommendGardenShopShowcase = LocalCache.GetDatas<GardenShopItemShowcase>(recommendGardenShopShowcase, "/recommend");
                }},

                {"/api/caches/shop/garden/event", () =>
                {
                    gardenEventItemShowcase = LocalCache.GetDatas<GardenShopItemShowcase>(gardenEventItemShowcase, "/event");
                }},

                {"/api/caches/field-objects", () =>
                {
                    fieldObject = LocalCache.GetDatas<FieldObject>(fieldObject);
                }},

                {"/api/caches/fields", () =>
                {
                    field = LocalCache.GetDatas<Field>(field);
                }},

                {"/api/caches/item-tags", () =>
                {
                    itemtag = LocalCache.GetDatas<ItemTagModel>(itemtag);
                }},

                {"/api/caches/natural-object", () =>
                {
                    naturalObject = LocalCache.GetDatas<NaturalObjectModel>(naturalObject);
                }},

                {"/api/caches/manekin-motion", () =>
                {
                    manekinMotion = LocalCache.GetDatas<ManekinMotionModel>(manekinMotion);
                }},

                {"/api/caches/items/avatar", () =>
                {
                    avatar = LocalCache.GetDatas<ItemModelAvatar>(avatar, "/avatar");
                }},

                {"/api/caches/items/garden", () =>
                {
                    garden = LocalCache.GetDatas<ItemModelTerritory>(garden, "/garden");
                }},

                {"/api/caches/items/interior", () =>
                {
                    interior = LocalCache.GetDatas<ItemModelTerritory>(interior, "/interior");
                }},

                {"/api/caches/items/food", () =>
                {
                    food = LocalCache.GetDatas<ItemModelAvailable>(food, "/food");
                }},

                {"/api/caches/items/flower", () =>
                {
                    flower = LocalCache.GetDatas<ItemModelPair>(flower, "/flower");
                }},

                {"/api/caches/items/seed", () =>
                {
                    seed = LocalCache.GetDatas<ItemModelPair>(seed, "/seed");
                }},

                {"/api/caches/items/gardening", () =>
                {
                    gardening = LocalCache.GetDatas<ItemModelAvailable>(gardening, "/gardening");
                }},

                {"/api/caches/items/athletics", () =>
                {
                    athletics = LocalCache.GetDatas<ItemModelAvailable>(athletics, "/athletics");
                }},

                {"/api/caches/items/ticket", () =>
                {
                    ticket = LocalCache.GetDatas<ItemModel>(ticket, "/ticket");
                }},

                {"/api/caches/items/piece", () =>
                {
                    piece = LocalCache.GetDatas<ItemModelAvailable>(piece, "/piece");
                }},

                {"/api/caches/items/gesture", () =>
                {
                    gesture = LocalCache.GetDatas<ItemModelLimited>(gesture, "/gesture");
                }},

                {"/api/caches/navi/story", () =>
                {
                    // NOP モデル変換前にcharacter_infoとの結合が必要なのでファイル先読みであとで処理
                }},

                {"/api/caches/navi/finger-info", () =>
                {
                    // NOP モデル変換前にcharacter_infoとの結合が必要なのでファイル先読みであとで処理
                }},

                {"/api/caches/navi/character-info", () =>
                {
                    // NOP モデル変換前にcharacter_infoとの結合が必要なのでファイル先読みであとで処理
                }},

                {"/api/caches/item/avatar/initial-choices", () =>
                {
                    initialChoice = LocalCache.GetDatas<InitialChoiceModel>(initialChoice);
                    // Initial choices are sorted ascending by displayOrder.
                    initialChoice.Sort((x, y) => { return x.displayOrder - y.displayOrder; });
                }},
                {"/api/caches/banners/shop_top", () =>
                {
                    // Banners are read synchronously from the Rdb database that RegistSqlite
                    // fills, then cast to the common BannerModel type.
                    bannerShopTop = Selririx.Framework.ApplicationMonoBehaviour<Rdb>.Instance.GetDataSync<ShopTopBannerModel>().ConvertAll((x) => x as BannerModel);
                }},

                {"/api/caches/banners/item_top", () =>
                {
                    bannerItemTop = Selririx.Framework.ApplicationMonoBehaviour<Rdb>.Instance.GetDataSync<ItemTopBannerModel>().ConvertAll((x) => x as BannerModel);
                }},

                {"/api/caches/banners/quest", () =>
                {
                    bannerQuest = Selririx.Framework.ApplicationMonoBehaviour<Rdb>.Instance.GetDataSync<QuestBannerModel>().ConvertAll((x) => x as BannerModel);
                }},

                {"/api/caches/banners/shop_bottom", () =>
                {
                    bannerShopBottom = Selririx.Framework.ApplicationMonoBehaviour<Rdb>.Instance.GetDataSync<ShopBottomBannerModel>().ConvertAll((x) => x as BannerModel);
                }},

                {"/api/caches/banners/item_bottom", () =>
                {
                    bannerItemBottom = Selririx.Framework.ApplicationMonoBehaviour<Rdb>.Instance.GetDataSync<ItemBottomBannerModel>().ConvertAll((x) => x as BannerModel);
                }},

                {"/api/caches/banners/friend_top", () =>
                {
                    bannerFriendTop = Selririx.Framework.ApplicationMonoBehaviour<Rdb>.Instance.GetDataSync<FriendTopBannerModel>().ConvertAll((x) => x as BannerModel);
                }},

                {"/api/caches/banners/coordinate_album_top", () =>
                {
                    bannerCoordinateAlbumTop = Selririx.Framework.ApplicationMonoBehaviour<Rdb>.Instance.GetDataSync<CoordinateAlbumTopBannerModel>().ConvertAll((x) => x as BannerModel);
                }},

                {"/api/caches/banners/event_description", () =>
                {
                    bannerEventDescription = Selririx.Framework.ApplicationMonoBehaviour<Rdb>.Instance.GetDataSync<EventDescriptionBannerModel>().ConvertAll((x) => x as BannerModel);
                }},

                {"/api/caches/contest", () =>
                {
                    contest = LocalCache.GetDatas<ContestModel>(contest);
                }},

                {"/api/caches/system-configuration", () =>
                {
                    systemConfig = LocalCache.GetDatas<SystemConfigurationModel>(systemConfig);
                }},

                {"/api/caches/stamp", () =>
                {
                    stamps = LocalCache.GetDatas<Stamp>(stamps);
                }},
                {"/api/caches/like/level", () =>
                {
                    likeLevels = LocalCache.GetDatas<LikeLevelModel>(likeLevels);
                }},
                {"/api/caches/loading-views", () =>
                {
                    loadingViews = LocalCache.GetDatas<LoadingViewModel>(loadingViews);
                }},
            };
        }

        /**
        * @brief Sqlite化イベントリスト 
        */
        private void InitializeLoaderMapForSqlite()
        {
            mst = new MstRecord();

            if (sqliteLoaderMap != null)
                return;
            
            // Holds a reference to this manager for the registration lambdas.
            var self = this;
            // Only the banner paths are listed here. These are the paths HasCache accepts without
            // a LocalCache entry and whose checksum is checked with the SQLite flag.
            sqliteLoaderMap = new Dictionary<string, Action<string>>
            {
                { "/api/caches/banners/quest", _json => {
                    self.RegistSqlite<QuestBannerModel>(_json);
                }},

                { "/api/caches/banners/shop_top", _json => {
                    self.RegistSqlite<ShopTopBannerModel>(_json);
                }},

                { "/api/caches/banners/shop_bottom", _json => {
                    self.RegistSqlite<ShopBottomBannerModel>(_json);
                }},

                { "/api/caches/banners/item_top", _json => {
                    self.RegistSqlite<ItemTopBannerModel>(_json);
                }},

                { "/api/caches/banners/item_bottom", _json => {
                    self.RegistSqlite<ItemBottomBannerModel>(_json);
                }},

                { "/api/caches/banners/friend_top", _json => {
                    self.RegistSqlite<FriendTopBannerModel>(_json);
                }},

                { "/api/caches/banners/coordinate_album_top", _json => {
                    self.RegistSqlite<CoordinateAlbumTopBannerModel>(_json);
                }},

                { "/api/caches/banners/event_description", _json => {
                    self.RegistSqlite<EventDescriptionBannerModel>(_json);
                }},
            };
        }

        /**
        * @brief Sqliteへの登録
        */
        public void RegistSqlite<T>(string _json = null) where T : class
        {
            // パース済みDictionaryの配列を得て
            var datas = Selririx.Pocoran.Model.LocalCache.GetDatasArrayForSqLite<T>(_json);

            // 登録
            Selririx.Framework.ApplicationMonoBehaviour<Rdb>.Instance.RegistrationDataAtLocalDB(datas);

            return;
        }

        /// <summary>
        /// キャッシュ情報
        /// </summary>
        private class CacheInfo
        {
            /// <summary>
            /// 保持しているマスターキャッシュ
            /// </summary>
            public LocalCache LocalCache { get; private set; }

            /// <summary>
            /// 実際のマスターと内容が差分があるかどうか
            /// </summary>
            public bool IsModified { get; set; }

            /// <summary>
            /// Pairs a path's cache with whether it still needs downloading.
            /// </summary>
            public CacheInfo(LocalCache localCache, bool isModified)
            {
                this.LocalCache = localCache;
                this.IsModified = isModified;
            }
        }

        /// <summary>
        /// apiPath to CacheInfo from the last server listing. It is emptied on a failed load.
        /// </summary>
        private Dictionary<string, CacheInfo> cacheInfoMap = new Dictionary<string, CacheInfo>();
        /// <summary>
        /// Null until InitializeLoaderMap first runs.
        /// </summary>
        private Dictionary<string, Action> loaderMap;
        /// <summary>
        /// Subject for the run in progress, replaced at the start of each InnerLoadIfModified.
        /// </summary>
        private UniRx.Subject<bool> onLoadSubscriber;
        /// <summary>
        /// Starts true, so the first run rereads every unchanged path from local cache as well.
        /// </summary>
        private bool isReLoadAll = true;

        /**@brief DB化するマスタの読み込みメソッド */
        private Dictionary<string, Action<string>> sqliteLoaderMap;
        private MstRecord  mst;
    }

}

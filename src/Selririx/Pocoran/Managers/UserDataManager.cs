/*
 * Holds the signed-in player's data in memory and keeps it in step with server responses that are
 * cached on the device. Init asks UserCacheDao for checksums, and InnerLoadIfModified runs a
 * loader action for each API path whose cache changed, or for every path on a full reload.
 * LoadData then rebuilds the derived lookups: used-item id lists, per-territory garden lists, the
 * flower-bed map and the purchase-count map. Rooms, gardens, islands, flower beds and most owned
 * items are read straight from the Rdb local database on each call. The current and next GameLevel
 * are cached and recomputed only when exp reaches the next level's threshold. Changes to status,
 * flower beds and island objects are written back through Rdb.RegistrationDataAtLocalDB.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UniLinq;

using UniRx;
using Selririx.Framework;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Dao;
using Selririx.Pocoran.Util;
using Selririx.Pocoran.Utils;
using Selririx.Pocoran.Controller;
using Selririx.Pocoran.Model;

namespace Selririx.Pocoran.Managers
{
    /// <summary>
    /// Used as a singleton through the inherited Instance member, as the static
    /// OnLevelUpAsObservable shows. Loading and level refresh run as coroutines, so the component
    /// must be active for Init, Refresh and RefreshUserLevel to progress.
    /// </summary>
    public class UserDataManager : ApplicationMonoBehaviour<UserDataManager>
    {
        /// <summary>
        /// Priority key passed to both SetProgressMessage and EndProgress, so the message set at
        /// the start of LoadData and the slot closed on completion or error are the same one.
        /// </summary>
        private const int PROGRESS_PRIORITY = 80;

        /// <summary>
        /// Filled by LoadStoryData from the local cache. storyMap is its StoryId index and also
        /// holds placeholders that GetStory creates for unknown ids.
        /// </summary>
        private List<UserStoryModel> story;
        private Dictionary<long, UserStoryModel> storyMap;
        /// <summary>
        /// Cleared at the start of every Init pass. Set true again only when the load finishes or
        /// when the check finds nothing modified, so IsInit reports false while a load is in
        /// flight.
        /// </summary>
        public  bool isChecked;
        /// <summary>
        /// Holds the result of the last IsInit call only; reading the field directly can be stale.
        /// </summary>
        public  bool isInit;

        /// <summary>
        /// Starts true so that the first Init always checks checksums. Invalidate sets it again to
        /// force the next Init to recheck.
        /// </summary>
        public bool isDirty = true;
        private UserProfile                         profile;
        private UserPreference                      preference;
        private UserStatus                          status;
        private List<UserOutfit>                    outfit;
        private List<UserRoom>                      room;
        private List<UserGarden>                    garden;
        private List<UserIsland>                  islands;
        private List<UserIslandNaturalObject>       gardenNaturalObjects;
        private List<UserPresent>                   present;
        private List<UserDefaultOutfit>             defaultOutfit;
        private List<OwnedTicket>                   ticket;
        private List<UserItemPurchased>             purchased;
        private List<OwnedInteriorItem>             interiorItem;
        private List<OwnedGardenItem>               gardenItem;
        private List<OwnedFoodItem>                 foodItem;
        private List<OwnedFlowerItem>               flowerItem;
        private List<OwnedFlowerSeed>               flowerSeed;
        private List<OwnedAthleticItem>             athleticItem;
        private List<OwnedGardeningItem>            gardeningItem;
        private List<ItemArchive>                   archive;
        private List<UserAvatarTexture>             texture;
        private List<FlowerBed>                     flowerBed;
        /// <summary>
        /// Filled by the Sort coroutine with the database fashion items in reverse row order, 20
        /// per frame, so just after Refresh it may hold only part of the list.
        /// </summary>
        private List<OwnedFashionItem>              reverseFashionItem = new List<OwnedFashionItem>();




        private Dictionary<long, UserOutfit>                                outfitMap = new Dictionary<long, UserOutfit>();
        /// <summary>
        /// ownedIdentifiedItemId of every item layer worn by any outfit. It is rebuilt by
        /// RefreshOutfit and searched linearly by IsAvatarItemUsed, and it may hold the same id
        /// more than once.
        /// </summary>
        private List<long>                                                  usedOutfidId = new List<long>();
        /// <summary>
        /// Owned ids of placed room items, rebuilt by RefreshRoom for IsRoomItemUsed.
        /// </summary>
        private List<long>                                                  usedRoomItemId = new List<long>();
        /// <summary>
        /// Garden placements grouped by territoryId, rebuilt by RefreshGarden.
        /// GetGarden(territoryId) adds empty lists for unknown territories.
        /// </summary>
        private Dictionary<long, List<UserGarden>>                          gardenMap = new Dictionary<long, List<UserGarden>>();
        private Dictionary<long, List<UserIslandNaturalObject>>             gardenNaturalObjectsMap = new Dictionary<long, List<UserIslandNaturalObject>>();
        /// <summary>
        /// Flower beds keyed by ownedIdentifiedItemId. Built by RefreshFlowerBed during LoadData
        /// and updated by SetFlowerBed.
        /// </summary>
        private Dictionary<long, FlowerBed>                                 flowerBedMap = new Dictionary<long, FlowerBed>();
        private List<long>                                                  usedGardenItemId = new List<long>();
        /// <summary>
        /// Cached level for the current exp. It stays null until the first level lookup and is
        /// recomputed once exp reaches nextLevel.exp.
        /// </summary>
        private GameLevel                                                   currentLevel = null;
        /// <summary>
        /// Level after currentLevel. It is null when ServerMasterManager returns no next level,
        /// which GetCurrentExpGauge treats as a full gauge.
        /// </summary>
        private GameLevel                                                   nextLevel = null;
        /// <summary>
        /// Purchase records grouped by itemId. A list is kept because one item can have records for
        /// different shopItemId values, and shopItemId 0 matches any shop.
        /// </summary>
        private Dictionary<long, List<UserItemPurchased>>                         itemPurchasedMap = new Dictionary<long, List<UserItemPurchased>>();


        /// <summary>
        /// Avatar id of the extra outfit that DebugSetOutfitSub adds.
        /// </summary>
        public long                                                 debugSubAvatarId;

        /// <summary>
        /// Created lazily by OnLevelUpAsObservable. UpdateStatus emits only if this exists, so
        /// level-ups before anyone reads the property are not published.
        /// </summary>
        private Subject<GameLevel>                                  onLevelUp;
        /// <summary>
        /// One-shot switch set by ActiveCompressedLoadWait. LoadData uses it to wait for
        /// ManekinTextureCache instead of calling RefreshTextures, then clears it.
        /// </summary>
        private bool                                                waitCompressedLoad = false;

        /// <summary>
        /// isReLoadAll starts true so the first load runs every loader, not only those whose
        /// checksum changed. The maps are created here because InnerLoadIfModified reads
        /// cacheInfoMap.Count before any check has run.
        /// </summary>
        public UserDataManager()
        {
            isReLoadAll = true;
            cacheInfoMap = new Dictionary<string, CacheInfo>();
            userData = new UserDataRecord();
            storyMap = new Dictionary<long, UserStoryModel>();
        }

        /// <summary>
        /// CSVストーリーデータの読み込み
        /// </summary>
        private void LoadStoryData()
        {
            // The current list is handed to LocalCache.GetDatas. The map is then cleared and
            // rebuilt from whatever list comes back.
            story = LocalCache.GetDatas<UserStoryModel>(story);
            storyMap.Clear();
            if (story != null) {
                // ForEach runs in list order, so if two entries share a StoryId the later one ends
                // up in the map.
                story.ForEach(a => storyMap[a.StoryId] = a);
            }
        }
        /// <summary>
        /// True for stories loaded from the cache and also for ids that an earlier GetStory call
        /// added as placeholders.
        /// </summary>
        public bool HasStroy(long storyId)
        {
            return (storyMap.ContainsKey(storyId));
        }
        /// <summary>
        /// Never returns null. An unknown id gets a new model with packageId -1, which is stored so
        /// later calls return the same instance, until LoadStoryData clears the map.
        /// </summary>
        public UserStoryModel GetStory(long storyId)
        {
            if (storyMap.ContainsKey(storyId) == false) {
                UserStoryModel newStory = new UserStoryModel();
                newStory.storyId = storyId;
                newStory.packageId = -1;
                storyMap[storyId] = newStory;
            }
            return storyMap[storyId];
        }


        /// <summary> ユーザデータリクエスト開始 </summary>
        public void Init(bool reload, Action<Exception> onError = null, Action onComplete = null, ProgressContext progress = null)
        {
            // Does nothing when data is already initialized, no reload is asked for and nothing
            // was invalidated. In that case onComplete is not called either.
            if (!IsInit() || reload || isDirty)
            {
                // A no-op progress context lets the callbacks below call EndProgress without null
                // checks.
                if (progress == null) progress = new ProgressContext(v => { }, null);

                // Checksums are fetched again unless the call got here only because IsInit was
                // false for a reason other than isChecked. For example, if the quest list or
                // avatar textures are missing while isChecked is true, the existing cacheInfoMap
                // is reused, unless it is empty.
                var checkModified = reload || isDirty || !isChecked;
                // Clearing isChecked makes IsInit false until this pass completes, so overlapping
                // callers see the data as not ready.
                isChecked = false;
                isDirty = false;
                StartCoroutine(InnerLoadIfModified(
                    checkModified,
                    isModified =>
                    {
                        // Cleared again here, so an Invalidate that arrives while the checksum
                        // check is running is dropped once the check completes.
                        isDirty = false;
                        Debug.Log("InnerLoadIfModified completed: isModified = " + isModified);
                        if (isModified)
                        {
                            // LoadData sets isChecked, calls onComplete and ends the progress slot
                            // itself.
                            StartCoroutine(LoadData(onComplete, progress));
                        }
                        else
                        {
                            // With nothing modified, the in-memory data is kept as it is and only
                            // the ready flag is restored.
                            isChecked = true;
                            if (onComplete != null) onComplete();
                        }
                    },
                    err =>
                    {
                        // On failure the progress slot is closed and isChecked stays false, so the
                        // next Init will try again.
                        progress.EndProgress(PROGRESS_PRIORITY);
                        if (onError != null) onError(err);
                    }

                ));
            }
        }

        /// <summary>
        /// ローカルのデータ更新時に
        /// 作業用に作られたデータを作り直す
        /// </summary>
        public void Refresh()
        {
            // RefreshRoom and RefreshGarden look items up in OwnedItemManager, so that manager
            // must be refreshed first, as LoadData does. RefreshItemPurchasedRecode needs the
            // purchased list to be loaded.
            RefreshOutfit();
            RefreshRoom();
            RefreshGarden();
            RefreshUserLevel();
            RefreshItemPurchasedRecode();
            // Runs over several frames; reverseFashionItem is incomplete until it finishes.
            StartCoroutine(Sort());
        }

        /// <summary>
        /// ユーザデータが展開済みか
        /// </summary>
        public bool IsInit()
        {
            // All three must hold: a finished load or check, a quest list in QuestModel, and
            // UserAvatarTextureManager reporting its load complete.
            isInit = isChecked && 
                QuestModel.HasQuest() && 
                ApplicationMonoBehaviour<UserAvatarTextureManager>.Instance.IsLoadComplete();
            return isInit;
        }

        /// <summary>
        /// テクスチャを再設定
        /// </summary>
        public void RefreshTextures()
        {	// 依存関係 1
            // Needs texture and profile to be loaded. Each texture is marked for saving and its
            // load is started. Errors are only logged, and success does nothing here.
            var length = texture.Count;
            for (int n = length - 1; 0 <= n; n--)
            {
                UserAvatarTexture userTexture = texture[n];
                userTexture.SetSave(true);
                userTexture.Load(
                    binary => {
                    },
                    error => {
                        Debug.LogError("UserAvatarTextureLoadError: " + error);
                    }
                    );
            }
            // 依存関係
            ApplicationMonoBehaviour<UserAvatarTextureManager>.Instance.Init(GetProfile().userAccountId, GetUserTexture());
        }

        #region public void RefreshUserLevel()
        /// <summary>
        /// ユーザーステータスの再設定
        /// </summary>
        public void RefreshUserLevel()
        {
            // Deferred because the game level master may not be present yet. profile.level is set
            // only once the coroutine gets past the wait.
            StartCoroutine(InnerRefreshUserLevel());
        }
        private IEnumerator InnerRefreshUserLevel()
        {
            // Polls every frame until ServerMasterManager has a game level table.
            yield return new WaitWhile(() =>
            {
                return ApplicationMonoBehaviour<ServerMasterManager>.Instance.GetGameLevel() == null;
            });

            // Needs status and profile to be loaded. The level is derived from exp only and does
            // not touch the currentLevel or nextLevel cache.
            long exp = GetStatus().exp;
            profile.level = ApplicationMonoBehaviour<ServerMasterManager>.Instance.GetCurrentLevel(exp).level;
        }
        #endregion

        /// <summary>
        /// ユーザーアウトフィットの再設定
        /// </summary>
        public void RefreshOutfit()
        {
            // Cleared before the null check, so with no outfits every IsAvatarItemUsed call
            // returns false.
            usedOutfidId.Clear();
            if (null == outfit)
            {
                return;
            }
            var outfitLength = outfit.Count;
            for (var n = outfitLength - 1; 0 <= n; n--)
            {
                var avatar = outfit[n];
                var itemLength = avatar.items.Count;
                for (var i = itemLength - 1; 0 <= i; i--)
                {
                    var layer = avatar.items[i];
                    usedOutfidId.Add(layer.ownedIdentifiedItemId);
                }
            }
        }

        /// <summary>
        /// Appends a copy of the first outfit under avatarId plus 1000000. The copy keeps the same
        /// items list object, so changes to that list show in both outfits.
        /// </summary>
        private void DebugSetOutfitSub()
        {
            if (null == outfit || outfit.Count == 0)
            {
                return;
            }
            var base_outfit = outfit[0];

            this.debugSubAvatarId = base_outfit.avatarId + 1000000;

            var newAvatarOutfit = new UserOutfit();
            newAvatarOutfit.avatarId = this.debugSubAvatarId;
            newAvatarOutfit.items = base_outfit.items;
            newAvatarOutfit.userAccountId = base_outfit.userAccountId;
            newAvatarOutfit.RefreshAttribute();
            outfit.Add(newAvatarOutfit);
        }

        /// <summary>
        /// ユーザールームの再設定
        /// </summary>
        public void RefreshRoom()
        {
            // room is reloaded from the database on each call, not reused. Each placed item's
            // itemId is corrected in memory to the one OwnedItemManager holds for that owned id.
            // Items unknown to that manager keep their itemId but are still counted as used.
            usedRoomItemId.Clear();
            room = GetRoom();
            var length = room.Count;
            for (var n = length - 1; 0 <= n; n--)
            {
                var layer = room[n];
                usedRoomItemId.Add(layer.ownedIdentifiedItemId);
                var item = ApplicationMonoBehaviour<OwnedItemManager>.Instance.GetIdentifiedItemById(layer.ownedIdentifiedItemId);
                if (null == item)
                {
                    continue;
                }
                if (item.itemId != layer.itemId)
                {
                    layer.itemId = item.itemId;
                }
            }
        }

        /// <summary>
        /// ユーザーガーデンの再設定
        /// </summary>
        public void RefreshGarden()
        {
            // Both the map and the used-id list are rebuilt from a fresh database read. Because
            // GetGarden sorts by itemId descending and this loop walks backwards, each territory
            // list ends up in ascending itemId order. For example, rows with itemId 30, 20 and 10
            // are added as 10, 20, 30.
            gardenMap.Clear();
            usedGardenItemId.Clear();
            garden = GetGarden();
            var length = garden.Count;
            for (var n = length - 1; 0 <= n; n--)
            {
                var layer = garden[n];
                if (!gardenMap.ContainsKey(layer.territoryId))
                {
                    gardenMap[layer.territoryId] = new List<UserGarden>();
                }
                gardenMap[layer.territoryId].Add(layer);
                usedGardenItemId.Add(layer.ownedIdentifiedItemId);
                var item = ApplicationMonoBehaviour<OwnedItemManager>.Instance.GetIdentifiedItemById(layer.ownedIdentifiedItemId);
                if (null == item)
                {
                    continue;
                }
                // The corrected itemId lives only on the in-memory object; nothing here writes it
                // back to Rdb.
                if (item.itemId != layer.itemId)
                {
                    layer.itemId = item.itemId;
                }

            }

            // 環境オブジェクト
            gardenNaturalObjectsMap.Clear();
            // Natural objects are grouped by territory in reverse database row order. They are not
            // sorted and are not checked against OwnedItemManager.
            gardenNaturalObjects = GetGardenNaturalObjects();
            var natLength = gardenNaturalObjects.Count;
            for (var n = natLength - 1; 0 <= n; n--)
            {
                var layer = gardenNaturalObjects[n];
                if (!gardenNaturalObjectsMap.ContainsKey(layer.territoryId))
                {
                    gardenNaturalObjectsMap[layer.territoryId] = new List<UserIslandNaturalObject>();
                }
                gardenNaturalObjectsMap[layer.territoryId].Add(layer);
            }
        }

        #region イベントハンドラ
        /// <summary>
        /// Creating the subject on first access is what enables UpdateStatus to publish level-ups.
        /// Subscribers receive the new GameLevel.
        /// </summary>
        public static System.IObservable<GameLevel> OnLevelUpAsObservable
        {
            get
            {
                return Instance.onLevelUp ?? (Instance.onLevelUp = new Subject<GameLevel>());
            }
        }
        #endregion

        #region public void UpdateStatus(StatusGain statusGain)
        /// <summary>
        /// candy and diamond are added as given, so negative gains subtract, with no lower bound.
        /// The status is saved to the local database in both branches.
        /// </summary>
        public void UpdateStatus(StatusGain statusGain)
        {
            var status = GetStatus();
            status.candy += statusGain.candy;
            status.diamond += statusGain.diamond;

            if (statusGain.exp > 0)
            {
                // The level is read before exp is added, so it reflects the old exp.
                // GetCurrentLevel below then recomputes once the new exp reaches nextLevel.exp.
                // For example, with next-level exp 500, exp 480 plus a gain of 50 gives 530, so
                // the level is looked up again and compared.
                var currentLV = GetCurrentLevel().level;
                status.exp += statusGain.exp;
                ApplicationMonoBehaviour<Rdb>.Instance.RegistrationDataAtLocalDB(status, true);
                var nextLV = GetCurrentLevel();

                // A gain that skips several levels triggers one animation and one event, both with
                // the final level.
                if (currentLV < nextLV.level)
                {
                    // レベルアップ
                    if (!Tutorial.Is(Tutorial.TutorialID.AvatarEdit, -1, Tutorial.Operator.Equal) &&
                        !Tutorial.IsNewFieldTutorial())
                    {
                        statusGain.ShowLevelUpAnimation(nextLV);
                    }
                    if (onLevelUp != null) onLevelUp.OnNext(nextLV);
                }
            }
            else
            {
                ApplicationMonoBehaviour<Rdb>.Instance.RegistrationDataAtLocalDB(status, true);
            }
        }
        #endregion

        /// <summary>
        /// Reads flower beds from the database. The loop runs backwards, so if two rows share an
        /// owned id, the earlier row in the list overwrites the later one and is kept.
        /// </summary>
        private void RefreshFlowerBed()
        {
            flowerBedMap.Clear();
            var list = GetFlowerBed();
            var length = list.Count;
            for (int n = length - 1; 0 <= n; n--)
            {
                flowerBedMap[list[n].ownedIdentifiedItemId] = list[n];
            }
        }

        /// <summary>
        /// Groups the loaded purchased list by itemId. Each group holds its records in reverse list
        /// order, which decides which record AddItemPurchasedCount picks first.
        /// </summary>
        private void RefreshItemPurchasedRecode()
        {
            itemPurchasedMap.Clear();
            var length = purchased.Count;
            for (int n = length - 1; 0 <= n; n--)
            {
                if (!itemPurchasedMap.ContainsKey(purchased[n].itemId))
                {
                    itemPurchasedMap[purchased[n].itemId] = new List<UserItemPurchased>();
                }
                itemPurchasedMap[purchased[n].itemId].Add(purchased[n]);
            }
        }

        #region Getter

        #region GetProfile
        public UserProfile GetProfile()
        {
            return profile;
        }
        #endregion GetProfile

        #region GetPreference
        public UserPreference GetPreference()
        {
            return preference;
        }
        #endregion GetPreference

        #region GetStatus
        public UserStatus GetStatus()
        {
            return status;
        }
        #endregion GetStatus		

        #region GetOutfit
        public List<UserOutfit> GetOutfit()
        {
            return outfit;
        }
        #endregion GetOutfit

        #region GetRoom
        /// <summary>
        /// Hits the database on every call and returns a new list sorted by itemId descending. A
        /// null or empty result is returned unchanged.
        /// </summary>
        public List<UserRoom> GetRoom()
        {
            List<UserRoom> rooms = ApplicationMonoBehaviour<Rdb>.Instance.GetDataSync<UserRoom>();
            return rooms.IsNullOrEmpty() ? rooms : rooms.OrderByDescending(x => x.itemId).ToList();
        }
        #endregion GetRoom

        #region GetRoomSetting
        /// <summary>
        /// When no settings are stored, a single default setting is built for the territory of the
        /// first room and returned without saving it. This path needs at least one stored room.
        /// </summary>
        public List<UserRoomSetting> GetRoomSetting()
        {
            List<UserRoomSetting> roomSettings = ApplicationMonoBehaviour<Rdb>.Instance.GetDataSync<UserRoomSetting>();
            if (roomSettings.IsNullOrEmpty())
            {
                roomSettings = new List<UserRoomSetting> { new UserRoomSetting() };
                roomSettings[0].territoryId = GetRoom()[0].territoryId;
                return roomSettings;
            }
            return roomSettings;
        }
        #endregion GetRoomSetting

        #region GetGarden
        public List<UserGarden> GetGarden()
        {
            List<UserGarden> gardens = ApplicationMonoBehaviour<Rdb>.Instance.GetDataSync<UserGarden>();
            // Same as GetRoom: a fresh database read, sorted by itemId descending.
            return gardens.IsNullOrEmpty() ? gardens : gardens.OrderByDescending(x => x.itemId).ToList();
        }
        #endregion GetGarden

        #region GetIsland
        /// <summary>
        /// Returned in database order with no sorting. AddIsland appends to this list and writes
        /// all of it back.
        /// </summary>
        public List<UserIsland> GetIsland()
        {
            return ApplicationMonoBehaviour<Rdb>.Instance.GetDataSync<UserIsland>();
        }
        #endregion GetIsland

        #region GetGardenNaturalObjects
        public List<UserIslandNaturalObject> GetGardenNaturalObjects()
        {
            return ApplicationMonoBehaviour<Rdb>.Instance.GetDataSync<UserIslandNaturalObject>();
        }
        #endregion GetGardenNaturalObjects

        /// <summary>
        /// 出かけられるフィールド(サーバーマスタのもの)
        /// </summary>
        public List<Field> Fields
        {
            get { return ApplicationMonoBehaviour<ServerMasterManager>.Instance.GetField(); }
        }

        #region GetPresent
        /// <summary>
        /// present, defaultOutfit, ticket, archive and texture are set by loaderMap actions and
        /// stay null until their path has been loaded.
        /// </summary>
        public List<UserPresent> GetPresent()
        {
            return present;
        }
        #endregion GetPresent

        #region GetDefaultOutfit
        public List<UserDefaultOutfit> GetDefaultOutfit()
        {
            return defaultOutfit;
        }
        #endregion GetDefaultOutfit

        #region GetTicket
        public List<OwnedTicket> GetTicket()
        {
            return ticket;
        }
        #endregion GetTicket

        #region GetFashionItem
        /// <summary>
        /// reverse returns the shared list built by the Sort coroutine, which is the reverse of
        /// database row order and not a date sort. Otherwise a fresh database list is returned,
        /// newest ObtainedAt first.
        /// </summary>
        public List<OwnedFashionItem> GetFashionItem(bool reverse = false)
        {
            if (reverse)
            {
                return reverseFashionItem;
            }
            var fashionItem = ApplicationMonoBehaviour<Rdb>.Instance.GetDataSync<OwnedFashionItem>();
            if (!fashionItem.IsNullOrEmpty())
            {
                // The comparer reverses the arguments to get a descending order. List.Sort is not
                // stable, so items with equal ObtainedAt can come back in any order.
                fashionItem.Sort((x, y) =>
                {
                    return y.ObtainedAt.CompareTo(x.ObtainedAt);
                });
            }
            return fashionItem;
        }
        #endregion GetFashionItem

        #region GetInteriorItem
        public List<OwnedInteriorItem> GetInteriorItem()
        {
            // The local variable has the same name as the field, which is not updated here. Each
            // call returns a new database read, newest first.
            var interiorItem = ApplicationMonoBehaviour<Rdb>.Instance.GetDataSync<OwnedInteriorItem>();
            if (!interiorItem.IsNullOrEmpty())
            {
                interiorItem.Sort((x, y) =>
                {
                    return y.ObtainedAt.CompareTo(x.ObtainedAt);
                });
            }
            return interiorItem;
        }
        #endregion GetInteriorItem

        #region GetGardenItem
        public List<OwnedGardenItem> GetGardenItem()
        {
            // Fresh database read, sorted newest ObtainedAt first.
            var gardenItem = ApplicationMonoBehaviour<Rdb>.Instance.GetDataSync<OwnedGardenItem>();
            if (!gardenItem.IsNullOrEmpty())
            {
                gardenItem.Sort((x, y) =>
                {
                    return y.ObtainedAt.CompareTo(x.ObtainedAt);
                });
            }
            return gardenItem;
        }
        #endregion GetGardenItem

        #region GetFoodItem
        public List<OwnedFoodItem> GetFoodItem()
        {
            var foodItem = ApplicationMonoBehaviour<Rdb>.Instance.GetDataSync<OwnedFoodItem>();
            if (!foodItem.IsNullOrEmpty())
            {
                // Food items come in ascending itemId order, unlike the date order used for
                // furniture.
                foodItem.Sort((x, y) =>
                {
                    return x.itemId.CompareTo(y.itemId);
                });
            }
            return foodItem;
        }
        #endregion GetFoodItem

        #region GetFlowerItem
        public List<OwnedFlowerItem> GetFlowerItem()
        {
            var flowerItem = ApplicationMonoBehaviour<Rdb>.Instance.GetDataSync<OwnedFlowerItem>();
            if (!flowerItem.IsNullOrEmpty())
            {
                // Flower items are sorted by itemId descending; the reversed arguments give the
                // descending order.
                flowerItem.Sort((x, y) =>
                {
                    return y.itemId.CompareTo(x.itemId);
                });
            }
            return flowerItem;
        }
        #endregion GetFlowerItem

        #region GetFlowerSeed
        public List<OwnedFlowerSeed> GetFlowerSeed()
        {
            var flowerSeed = ApplicationMonoBehaviour<Rdb>.Instance.GetDataSync<OwnedFlowerSeed>();
            if (!flowerSeed.IsNullOrEmpty())
            {
                // Seeds come in ascending itemId order.
                flowerSeed.Sort((x, y) =>
                {
                    return x.itemId.CompareTo(y.itemId);
                });
            }
            return flowerSeed;
        }
        #endregion GetFlowerSeed

        #region GetAthleticItem
        public List<OwnedAthleticItem> GetAthleticItem()
        {
            var athleticItem = ApplicationMonoBehaviour<Rdb>.Instance.GetDataSync<OwnedAthleticItem>();
            if (!athleticItem.IsNullOrEmpty())
            {
                // Athletic items are sorted newest ObtainedAt first.
                athleticItem.Sort((x, y) =>
                {
                    return y.ObtainedAt.CompareTo(x.ObtainedAt);
                });
            }
            return athleticItem;
        }
        #endregion GetAthleticItem

        #region GetGardeningItem
        public List<OwnedGardeningItem> GetGardeningItem()
        {
            var gardeningItem = ApplicationMonoBehaviour<Rdb>.Instance.GetDataSync<OwnedGardeningItem>();
            if (!gardeningItem.IsNullOrEmpty())
            {
                // Gardening items are sorted newest ObtainedAt first.
                gardeningItem.Sort((x, y) =>
                {
                    return y.ObtainedAt.CompareTo(x.ObtainedAt);
                });
            }
            return gardeningItem;
        }
        #endregion GetGardeningItem

        #region GetItemArchive
        public List<ItemArchive> GetItemArchive()
        {
            return archive;
        }
        #endregion GetItemArchive

        #region GetUserTexture
        public List<UserAvatarTexture> GetUserTexture()
        {
            return texture;
        }
        #endregion GetUserTexture

        #region SetUserTexture (Outfitから使用)
        /// <summary>
        /// The contents are replaced in place, so any code already holding the list from
        /// GetUserTexture, including UserAvatarTextureManager after RefreshTextures, sees the new
        /// entries.
        /// </summary>
        public void SetUserTexture(List<UserAvatarTexture> userTexture)
        {
            texture.Clear();
            texture.AddRange(userTexture);
        }

        #endregion

        #region GetFlowerBed
        public List<FlowerBed> GetFlowerBed()
        {
            return ApplicationMonoBehaviour<Rdb>.Instance.GetDataSync<FlowerBed>();
        }
        #endregion GetFlowerBed

        #region IsAvatarItemUsed
        /// <summary>
        /// Linear search over the list RefreshOutfit built; it is stale until the next Refresh
        /// after outfit changes.
        /// </summary>
        public bool IsAvatarItemUsed(long id)
        {
            return usedOutfidId.Contains(id);
        }
        #endregion IsAvatarItemUsed

        #region IsRoomItemUsed
        /// <summary>
        /// Reflects room placements as of the last RefreshRoom.
        /// </summary>
        public bool IsRoomItemUsed(long id)
        {
            return usedRoomItemId.Contains(id);
        }
        #endregion IsRoomItemUsed

        #region IsGardenItemUsed
        /// <summary>
        /// Reflects garden placements as of the last RefreshGarden.
        /// </summary>
        public bool IsGardenItemUsed(long id)
        {
            return usedGardenItemId.Contains(id);
        }
        #endregion IsGardenItemUsed

        #region IsEnoughLevel
        /// <summary>
        /// Goes through GetCurrentLevel, so it may recompute the cached level as a side effect.
        /// </summary>
        public bool IsEnoughLevel(long level)
        {
            return GetCurrentLevel().level >= level;
        }
        #endregion IsEnoughLevel

        #region IsEnoughCandy
        public bool IsEnoughCandy(long candy)
        {
            return GetStatus().candy >= candy;
        }
        #endregion IsEnoughCandy

        #region IsEnoughDiamond
        public bool IsEnoughDiamond(long diamond)
        {
            return GetStatus().diamond >= diamond;
        }
        #endregion IsEnoughDiamond

        #region IsRequire
        /// <summary>
        /// All three must hold. For example, a requirement of 100 candy, 0 diamond and level 5
        /// fails if the player has 120 candy but is level 4.
        /// </summary>
        public bool IsRequire(Requirement requirement)
        {
            return
                GetStatus().candy >= requirement.candy &&
                GetStatus().diamond >= requirement.diamond &&
                IsEnoughLevel(requirement.levelCapacity);
        }
        #endregion IsRequire

        #region GetFlowerBedMap
        public Dictionary<long, FlowerBed> GetFlowerBedMap()
        {
            return flowerBedMap;
        }
        #endregion GetFlowerBedMap

        #region GetFlowerBed
        /// <summary>
        /// Returns null when the owned id has no bed in the map.
        /// </summary>
        public FlowerBed GetFlowerBed(long ownedIdentifiedId)
        {
            if (flowerBedMap.ContainsKey(ownedIdentifiedId))
            {
                return flowerBedMap[ownedIdentifiedId];
            }
            return null;
        }
        #endregion GetFlowerBed

        #region SetFlowerBed
        /// <summary>
        /// The bed is saved first. If the map already has an instance for that owned id, the map
        /// now points to the new object, and the old object also gets seedId, growingStatus and
        /// EstimatedAt copied in. Code still holding the old object therefore sees the new state.
        /// </summary>
        public void SetFlowerBed(FlowerBed flowerBed)
        {
            ApplicationMonoBehaviour<Rdb>.Instance.RegistrationDataAtLocalDB(flowerBed, true);
            if (flowerBedMap.ContainsKey(flowerBed.ownedIdentifiedItemId))
            {
                FlowerBed tmp = flowerBedMap[flowerBed.ownedIdentifiedItemId];
                flowerBedMap[flowerBed.ownedIdentifiedItemId] = flowerBed;
                tmp.seedId = flowerBed.seedId;
                tmp.growingStatus = flowerBed.growingStatus;
                tmp.EstimatedAt = flowerBed.EstimatedAt;
            }
            else
            {
                flowerBedMap[flowerBed.ownedIdentifiedItemId] = flowerBed;
            }
        }
        #endregion SetFlowerBed

        #region GetOutfit (Avatars取得)
        /// <summary>
        /// An avatarId of 0 returns null without searching. Otherwise the first outfit with that
        /// avatar id, or null.
        /// </summary>
        public UserOutfit GetOutfit(long avatarId)
        {
            if (avatarId == 0)
            {
                return null;
            }
            return outfit.Find(a => (a.avatarId == avatarId));
        }
        #endregion GetOutfit

        #region GetGarden (Garden取得)
        /// <summary>
        /// An unknown territory gets an empty list, which is stored. Items a caller adds to it stay
        /// in the map until the next RefreshGarden rebuilds it.
        /// </summary>
        public List<UserGarden> GetGarden(long territoryId)
        {
            if (!gardenMap.ContainsKey(territoryId))
            {
                gardenMap[territoryId] = new List<UserGarden>();
            }
            return gardenMap[territoryId];
        }
        #endregion GetGarden

        #region GetGardenNaturalObjects (GardenNaturalObjects取得)
        /// <summary>
        /// Works like GetGarden(territoryId): unknown territories get a stored empty list until
        /// RefreshGarden clears the map.
        /// </summary>
        public List<UserIslandNaturalObject> GetGardenNaturalObjects(long territoryId)
        {
            if (!gardenNaturalObjectsMap.ContainsKey(territoryId))
            {
                gardenNaturalObjectsMap[territoryId] = new List<UserIslandNaturalObject>();
            }
            return gardenNaturalObjectsMap[territoryId];
        }
        #endregion GetGardenNaturalObjects

        #region GetCurrentExpGauge
        /// <summary>
        /// Returns progress within the current level as a fraction. For example, a current level at
        /// 100 exp, the next at 300 and a player at 250 gives 150 / 200 = 0.75. The value is 1 when
        /// there is no next level.
        /// </summary>
        public float GetCurrentExpGauge()
        {
            status = GetStatus();
            // The level pair is looked up again only when nothing is cached yet or exp has reached
            // the next threshold. A lookup also sets profile.level.
            if (currentLevel == null || (nextLevel != null && nextLevel.exp <= status.exp))
            {
                currentLevel = ApplicationMonoBehaviour<ServerMasterManager>.Instance.GetCurrentLevel(status.exp);
                profile.level = currentLevel.level;
                nextLevel = ApplicationMonoBehaviour<ServerMasterManager>.Instance.GetNextLevel(status.exp);
            }
            if (nextLevel == null || currentLevel == nextLevel)
            {
                return 1f;
            }
            float range = nextLevel.exp - currentLevel.exp;
            float charged = GetStatus().exp - currentLevel.exp;
            return charged / range;
        }

        #endregion GetCurrentExpGauge

        #region GetCurrentLevel
        /// <summary>
        /// With no status, or with a cached level but no next level, the cached value is returned
        /// unchanged. Otherwise it is recomputed once exp reaches nextLevel.exp.
        /// </summary>
        public GameLevel GetCurrentLevel()
        {
            status = GetStatus();
            if (status == null)
            {
                Debug.Log("ステータスがありません");
                return currentLevel;
            }

            if (currentLevel != null && nextLevel == null)
            {
                Debug.LogError("次のレベルがありません");
                return currentLevel;
            }


            // When currentLevel is null the first test is true, so nextLevel.exp is not read.
            if (currentLevel == null || nextLevel.exp <= status.exp)
            {
                currentLevel = ApplicationMonoBehaviour<ServerMasterManager>.Instance.GetCurrentLevel(status.exp);

                if (currentLevel == null)
                {
                    Debug.LogError("現在のレベル取得に失敗しました: status.exp: " + status.exp);
                }

                // profile.level is updated only when both exist, so a failed lookup leaves the
                // profile's level as it was.
                if (profile != null && currentLevel != null)
                {
                    profile.level = currentLevel.level;
                }
                nextLevel = ApplicationMonoBehaviour<ServerMasterManager>.Instance.GetNextLevel(status.exp);
            }
            return currentLevel;
        }
        #endregion GetCurrentLevel

        #region GetNextLevel
        /// <summary>
        /// Uses the same recompute rule as GetCurrentExpGauge and returns the cached next level,
        /// which is null when ServerMasterManager has none.
        /// </summary>
        public GameLevel GetNextLevel()
        {
            status = GetStatus();
            if (currentLevel == null || (nextLevel != null && nextLevel.exp <= status.exp))
            {
                currentLevel = ApplicationMonoBehaviour<ServerMasterManager>.Instance.GetCurrentLevel(status.exp);
                if (profile != null)
                {
                    profile.level = currentLevel.level;
                }
                nextLevel = ApplicationMonoBehaviour<ServerMasterManager>.Instance.GetNextLevel(status.exp);
            }
            return nextLevel;
        }
        #endregion GetNextLevel		

        #endregion Getter


        /// <summary>
        /// Creates an empty ticket list if none is loaded yet, then returns only tickets for this
        /// item that IsPeriod accepts at the given time.
        /// </summary>
        public List<OwnedTicket> GetTicket(long itemId, DateTime now)
        {
            if (ticket == null)
            {
                ticket = new List<OwnedTicket>();
            }
            return ticket.FindAll(a => (a.itemId == itemId && a.IsPeriod(now)));
        }
        /// <summary>
        /// All tickets valid at now, of every type. This overload does not create the list first.
        /// </summary>
        public List<OwnedTicket> GetTicket(DateTime now)
        {
            return ticket.FindAll(a => (a.IsPeriod(now)));
        }

        /// <summary>
        /// 共通コインを取得
        /// </summary>
        /// <param name="now"></param>
        /// <returns></returns>
        public List<OwnedTicket> GetCommonTicket(DateTime now)
        {
            // A ticket counts as common when its type is null, empty or equal to the name of
            // TicketType.common.
            return ticket.FindAll(a => (a.IsPeriod(now) && (string.IsNullOrEmpty(a.ticketType) || a.ticketType == TicketType.common.ToString())));
        }

        /// <summary>
        /// ダブらないコインの取得
        /// </summary>
        /// <param name="now"></param>
        /// <returns></returns>
        public List<OwnedTicket> GetNonDuplicateTicket(DateTime now)
        {
            // Only tickets whose type string equals the name of TicketType.nonRestored.
            return ticket.FindAll(a => (a.IsPeriod(now) && a.ticketType == TicketType.nonRestored.ToString()));
        }

        public int GetTicketCount(long itemId, DateTime now)
        {
            return GetTicket(itemId, now).Count;
        }

        public int GetTicketCount(DateTime now)
        {
            return GetTicket(now).Count;
        }

        /// <summary>
        /// 共通コインの枚数
        /// </summary>
        /// <param name="now"></param>
        /// <returns></returns>
        public int GetCommonTicketCount(DateTime now)
        {
            return GetCommonTicket(now).Count;
        }

        /// <summary>
        /// ダブらないコインの枚数
        /// </summary>
        /// <param name="now"></param>
        /// <returns></returns>
        public int GetNonDuplicateTicketCount(DateTime now)
        {
            return GetNonDuplicateTicket(now).Count;
        }

        /// <summary>
        /// A shopItemId of 0 sums every record for the item. Any other value sums records for that
        /// shop plus records with shop 0. For example, records (shop 0, qty 2), (shop 5, qty 1) and
        /// (shop 7, qty 4) give 3 for shop 5 and 7 for shop 0.
        /// </summary>
        public long GetItemPurchasedCount(long itemId,long shopItemId)
        {
            if (!itemPurchasedMap.ContainsKey(itemId))
            {
                return 0;
            }
            var info = itemPurchasedMap[itemId];

            long count = 0;

            if(shopItemId == 0){ // shopIdが 0 なら全てのを使う
                for (int i = 0; i < info.Count; i++) { 
                    count += info[i].quantity;
                }
            } else {
                for (int i = 0; i < info.Count; i++) { 
                    if(info[i].shopItemId == 0 || info[i].shopItemId == shopItemId){
                        count += info[i].quantity;
                    }
                }
            }
            return count;
        }

        /// <summary>
        /// Subtracts without checking balances, so callers are expected to check IsRequire first.
        /// The level requirement is not consumed.
        /// </summary>
        public void ConsumeRequirement(Requirement requirement)
        {
            status = GetStatus();
            status.candy -= requirement.candy;
            status.diamond -= requirement.diamond;
            ApplicationMonoBehaviour<Rdb>.Instance.RegistrationDataAtLocalDB(status, true);
        }

        /// <summary>
        /// ダイヤを消費する。
        /// </summary>
        /// <param name="consumeDiamondNum">Consume diamond number.</param>
        public void ConsumeDiamond(long consumeDiamondNum)
        {
            // Subtracts and saves the status without checking that enough diamonds exist.
            status = GetStatus();
            status.diamond -= consumeDiamondNum;
            ApplicationMonoBehaviour<Rdb>.Instance.RegistrationDataAtLocalDB(status, true);
        }

        /// <summary>
        /// Appends in reverse argument order, in memory only. A later ticket loader run replaces
        /// the list.
        /// </summary>
        public void AddTicket(params OwnedTicket[] tickets)
        {
            var length = tickets.Length;
            for (int n = length - 1; 0 <= n; n--)
            {
                ticket.Add(tickets[n]);
            }
        }

        /// <summary>
        /// Adds to the first record whose shop is 0 or matches, walking the group in stored order.
        /// That record's shopItemId is then set to the given value, so a shop-0 record becomes tied
        /// to this shop. A new record is made only when none matches. Changes stay in memory.
        /// </summary>
        public void AddItemPurchasedCount(long itemId, long shopItemId, long value = 1)
        {
            List<UserItemPurchased> list;
            UserItemPurchased recode = null;
            if (itemPurchasedMap.TryGetValue(itemId, out list))
            {
                for (int i = 0; i < list.Count; i++) {
                    if (list[i].shopItemId == 0 || list[i].shopItemId == shopItemId) {
                        recode = list[i];
                        break;
                    }
                }
            }
            else {
                list = new List<UserItemPurchased>();
                itemPurchasedMap[itemId] = list;
            }
            if (recode == null) {
                recode = new UserItemPurchased();
                list.Add(recode);
            }

            recode.itemId = itemId;
            recode.quantity += value;
            recode.shopItemId = shopItemId;
        }

        /// <summary>
        /// Deletes the row, then returns how many natural objects remain in the database.
        /// gardenNaturalObjectsMap keeps the removed object until RefreshGarden.
        /// </summary>
        public int RemoveNaturalObject(long id){
            Debug.LogWarning("remove Id : " + id);
            ApplicationMonoBehaviour<Rdb>.Instance.Delete<UserIslandNaturalObject> (id);
            return ApplicationMonoBehaviour<UserDataManager>.Instance.GetGardenNaturalObjects().Count;
        }


        /// <summary>
        /// The whole current set plus the new objects is registered as one array. The per-territory
        /// map is not updated until RefreshGarden.
        /// </summary>
        public void AddNaturalObjects(List<UserIslandNaturalObject> islandObjects)
        {
            if (islandObjects.IsNullOrEmpty()) {
                return;
            }

            var objects = GetGardenNaturalObjects();
            objects.AddRange(islandObjects);

            ApplicationMonoBehaviour<Rdb>.Instance.RegistrationDataAtLocalDB(objects.ToArray(),false);
        }

        public void AddIsland(UserIsland island)
        {
            // Reads all islands, appends the new one and registers the full array, not only the
            // added island.
            var islands = GetIsland();
            islands.Add(island);
            ApplicationMonoBehaviour<Rdb>.Instance.RegistrationDataAtLocalDB(islands.ToArray(),false);
        }

        #region Data load
        /// <summary> ユーザーデータの読込 </summary>
        private IEnumerator LoadData(Action onComplete, ProgressContext progress)
        {
            // Everything below waits until ServerMasterManager is initialized, because the level
            // and item refreshes read its master data.
            progress.SetProgressMessage(PROGRESS_PRIORITY, "ゲームデータを読み込み中");

            yield return new WaitWhile(() =>
            {
                return !ApplicationMonoBehaviour<ServerMasterManager>.Instance.IsInit();
            });


            // Order matters. Flower beds and OwnedItemManager are refreshed before Refresh, whose
            // room and garden passes look owned items up in that manager.
            ApplicationMonoBehaviour<BrowsStatusManager>.Instance.LoadFromUserCaches();
            LoadStoryData();
            RefreshFlowerBed();
            ApplicationMonoBehaviour<OwnedItemManager>.Instance.Refresh();
            Refresh();
            // With the compressed-load switch on, it waits frame by frame for ManekinTextureCache
            // instead of calling RefreshTextures, then clears the switch so it applies to one load
            // only.
            if (waitCompressedLoad)
            {
                ManekinTextureCache mcache = ManekinTextureCache.Instance;
                mcache.ActiveAvatarTextureWait();
                //アバターのテクスチャロード待ち
                while (mcache.CheckAvatarTextureWait())
                {
                    yield return null;
                }
                waitCompressedLoad = false;
            }
            else
            {
                RefreshTextures();
            }
            // Marked ready before the callback, with one frame yielded in between, so onComplete
            // already sees IsInit's first condition true.
            isChecked = true;
            yield return null;
            if (onComplete != null) onComplete();
            progress.EndProgress(PROGRESS_PRIORITY);
        }

        /// <summary>
        /// Must be called before LoadData reaches its texture step to take effect.
        /// </summary>
        public void ActiveCompressedLoadWait()
        {
            waitCompressedLoad = true;
        }

        /// <summary>
        /// DBの削除と保存している状態の初期化(データリストア用)
        /// </summary>
        public void RemoveData()
        {
            // Only the users API cache and the stored weekly like count are cleared here.
            // In-memory fields and flags such as isChecked stay as they are until the next load.
            LocalCache.Remove(@"/api/users/");
            UserStatus.ClearStoredWeeklyLikeCount();
        }

        /// <summary>
        /// Copies database fashion items in reverse order. It yields after every 20, so 45 items
        /// take three frames, with yields at 20 and 40.
        /// </summary>
        private IEnumerator Sort()
        {
            var fashionItem = ApplicationMonoBehaviour<Rdb>.Instance.GetDataSync<OwnedFashionItem>();
            int count = fashionItem.Count;
            reverseFashionItem.Clear();
            for (int n = 1; n <= count; n++)
            {
                reverseFashionItem.Add(fashionItem[count - n]);
                if (n % 20 == 0) yield return null;
            }
        }

        /// <summary>
        /// The next Init will then fetch checksums again even if data is already initialized.
        /// </summary>
        public void Invalidate()
        {
            isDirty = true;
        }

        public bool IsInvalidated()
        {
            return isDirty;
        }

        #endregion

        #region ファイル比較　
        /// <summary>
        /// Pairs a cached API response with whether its checksum failed. IsModified is cleared
        /// after its loader has run.
        /// </summary>
        private class CacheInfo
        {
            public CacheInfo(LocalCache localCache, bool isModified)
            {
                LocalCache = localCache;
                IsModified = isModified;
            }
    
            public LocalCache LocalCache { get; private set; }
            public bool IsModified { get; set; }
        }
    
        /// <summary>
        /// The loader maps are built on first use. The map is replaced wholesale with the
        /// downloaded entries. CheckSum is told whether the path belongs to the database loaders,
        /// and an entry is marked modified when CheckSum returns false.
        /// </summary>
        private void StartCheckModified(Action<UserDataManager> onChecked, Action<Exception> onError)
        {
            if (loaderMap == null)
            {
                InitializeLoaderMap();
            }

            if (sqliteLoaderMap == null)
            {
                InitializeSqliteLoaderMap();
            }

            UserCacheDao userCacheDao = new UserCacheDao();
            userCacheDao.Download(
                a => {
                    cacheInfoMap.Clear();
                    GC.Collect();
                    for (int i = 0; i < a.Length; i++)
                    {
                        var item = a[i];
                        cacheInfoMap[item.apiPath] = new CacheInfo(item, !item.CheckSum(sqliteLoaderMap.ContainsKey(item.apiPath)));
                    }
                    onChecked(this);
                },
                error => {
                    onError(error);
                });
        }

        /// <summary>
        /// Runs in two passes when checksums are needed. The first pass starts StartCheckModified
        /// and ends. Its callback restarts this coroutine with false, so the second pass works from
        /// the fresh cacheInfoMap.
        /// </summary>
        IEnumerator InnerLoadIfModified(bool isUpdateCacheInfoMap, Action<bool> onLoaded, Action<Exception> onError)
        {
            Debug.Log("UserDataManager: isUpdateCacheInfoMap = " + isUpdateCacheInfoMap);
            if (isUpdateCacheInfoMap || cacheInfoMap.Count == 0)
            {
                StartCheckModified(
                    (UserDataManager self) =>
                    {
                        StartCoroutine(InnerLoadIfModified(false, onLoaded, onError));
                    },
                    error =>
                    { // <Exception>
                        onError(error);
                    });
                yield break;
            }

            // クエスト情報が未取得なら読み込む
            if (!QuestModel.HasQuest())
            {
                // The quest download is only started here. The coroutine waits a single frame, not
                // for completion, and a quest error is passed to onError while loading continues.
                QuestModelDao qModelDao = new QuestModelDao();
                qModelDao.Download(
                    (questModels) =>
                    {
                        QuestModel.SetQuests(questModels.ToList());
                        QuestModel.InitBeginnerQuest();
                    },
                    (err) =>
                    {
                        onError(err);
                    }
                );
                yield return null;
            }

            bool isCacheModified = false;
            int totalDownloadCount = 0;
            List<string> downloadIds = new List<string>();
            bool isDownloading = true;

            // After a successful pass, later passes only load modified entries.
            Action<bool> wrappedOnLoaded = 
            (isModified) =>
            {
                isReLoadAll = false;
                if (onLoaded != null) onLoaded(isModified);
            };

            // A failure forces the next pass to reload everything and to fetch checksums again,
            // because the emptied map triggers StartCheckModified.
            Action<Exception> wrappedOnError = 
            (err) =>
            {
                isReLoadAll = true;
                cacheInfoMap.Clear();
                if (onError != null) onError(err);
            };

            // Each modified entry gets a unique loader id while its LocalCache connects. The
            // completion callback removes it, and the last one to finish reports success once the
            // loop has ended.
            Action<KeyValuePair<string, CacheInfo>> download = 
            (pair) =>
            {
                isCacheModified = true;

                var loaderId = "loader:" + totalDownloadCount;
                downloadIds.Add(loaderId);
                totalDownloadCount++;
                pair.Value.LocalCache.Connect(
                    wrappedOnError,
                    () =>
                    {
                        LoadFromLocalCache(pair.Value, pair.Key);

                        downloadIds.Remove(loaderId);
                        // isDownloading stays true until the loop is done. Without this check, a
                        // fast first download would report completion before later entries were
                        // queued.
                        if (downloadIds.Count == 0 && !isDownloading)
                        {
                            wrappedOnLoaded(true);
                        }
                    });
            };

            int yieldSkiped = 0;
            var list = cacheInfoMap.Keys;
            // A modified entry is downloaded and a frame is yielded after each. On a full reload,
            // unmodified entries load from the local cache, with a frame yielded every 10 loads.
            for (int i= 0; i < cacheInfoMap.Count; i++)
            {
                var info = cacheInfoMap.ElementAt(i);
                if (info.Value.IsModified)
                {
                    download(info);

                    yieldSkiped = 0;
                    yield return null;
                    continue;
                }
                else if (isReLoadAll)
                {
                    isCacheModified = true;

                    LoadFromLocalCache(info.Value, info.Key);

                    if (++yieldSkiped >= 10) // 10コマンドだけロードしてyield
                    {
                        yieldSkiped = 0;
                        yield return null;
                    }
                }
            }

            // キャッシュ情報がないバイナリも読み込む
            if (isReLoadAll)
            {
                // Loaders whose path has no checksum entry still run on a full reload, so their
                // fields are filled from whatever LocalCache holds.
                foreach (var loaderEntry in loaderMap)
                {
                    if (!cacheInfoMap.ContainsKey(loaderEntry.Key))
                    {
                        loaderEntry.Value();
                    }
                }
                yield return null;
            }

            isDownloading = false;
            // If nothing was downloaded, completion is reported here. Otherwise the last download
            // callback reports it with isModified true.
            if (downloadIds.Count == 0)
            {
                wrappedOnLoaded(isCacheModified);
            }
        }

        /// <summary>
        /// Paths without an in-memory loader, such as those that only feed the database, are just
        /// marked as loaded.
        /// </summary>
        private void LoadFromLocalCache(CacheInfo cacheInfo, string apiPath)
        {
            if (!loaderMap.ContainsKey(apiPath))
            {
                cacheInfo.IsModified = false;
                return;
            }
    
            Debug.Log("UserDataManager: Load:" + apiPath);
            loaderMap[apiPath]();
            cacheInfo.IsModified = false;
            return;
        }
    
        /// <summary>
        /// API path to checksum state, rebuilt by StartCheckModified and cleared on load errors.
        /// </summary>
        private Dictionary<string, CacheInfo> cacheInfoMap;
    
        /// <summary>
        /// API path to an action that refreshes the in-memory field for that response.
        /// </summary>
        private Dictionary<string, Action> loaderMap;
        /// <summary>
        /// API path to an action that replaces a database table from response JSON. Used by
        /// SqliteCreate and to tell CheckSum which paths are database-backed.
        /// </summary>
        private Dictionary<string, Action<string>> sqliteLoaderMap;
        private Dictionary<string, string> sqliteLoaderPath;
        private UserDataRecord userData;

        /// <summary>
        /// When true, every loader runs, not only modified ones. It is true at start and after
        /// errors, and false after a successful pass.
        /// </summary>
        bool isReLoadAll;

        private void InitializeLoaderMap()
        {
            // Most actions re-read LocalCache into their field. The seed and interior entries read
            // the database instead, the quest and navi entries do nothing, and the texture entry
            // also clears UserAvatarTextureManager.
            loaderMap = new Dictionary<string, Action>()
            {
                {
                    // 更新
                    "/api/users/@me/items/gacha-ticket", 
                    () => 
                    { 
                        ticket = LocalCache.GetDatas<OwnedTicket>(ticket); 
                    }
                },
                {
                    // 初期
                    "/api/users/@me/items/archive",
                    () =>
                    {
                        archive = LocalCache.GetDatas<ItemArchive>(archive);
                    }
                },
                {
                    // 更新
                    "/api/users/@me/profile",
                    () =>
                    {
                        profile = LocalCache.GetData<UserProfile>(profile);
                    }
                },
                {
                    // 初期
                    "/api/users/@me/items/seed",
                    () =>
                    {
                        flowerSeed = ApplicationMonoBehaviour<Rdb>.Instance.GetDataSync<OwnedFlowerSeed>();
                    }
                },
                {
                    // 更新
                    "/api/users/@me/items/flower",
                    () =>
                    {
                        flowerItem = LocalCache.GetDatas<OwnedFlowerItem>(flowerItem);
                    }
                },
                {
                    // 更新
                    "/api/users/@me/presents",
                    () =>
                    {
                        present = LocalCache.GetDatas<UserPresent>(present);
                    }
                },
                {
                    // 初期
                    "/api/users/@me/items/interior",
                    () =>
                    {
                        interiorItem = ApplicationMonoBehaviour<Rdb>.Instance.GetDataSync<OwnedInteriorItem>();
                    }
                },
                {
                    // 更新
                    "/api/users/@me/status",
                    () =>
                    {
                        status = LocalCache.GetData<UserStatus>(status); 
                    }
                },
                {
                    // 更新
                    "/api/users/@me/preference",
                    () =>
                    {
                        preference = LocalCache.GetData<UserPreference>(preference);
                    }
                },
                {
                    // 初期
                    "/api/users/@me/outfits/default",
                    () =>
                    {
                        defaultOutfit = LocalCache.GetDatas<UserDefaultOutfit>(defaultOutfit);
                    }
                },
                {
                    // 更新
                    "/api/users/@me/outfits",
                    () =>
                    {
                        outfit = LocalCache.GetDatas<UserOutfit>(outfit);
                    }
                },
                {
                    // 初期
                    "/api/users/@me/quest",
                    () =>
                    {
                    }
                },
                {
                    // 初期
                    "/api/users/@me/avatar/texture",
                    () =>
                    {
                        texture = LocalCache.GetDatas<UserAvatarTexture>(texture);
                        ApplicationMonoBehaviour<UserAvatarTextureManager>.Instance.Clear();
                    }
                },
                {
                    // 初期
                    "/api/users/@me/navi",
                    () =>
                    {
                        //カードクラスを参照してしまうので今は何もしない
                    }
                },
                {
                    // 初期
                    "/api/users/@me/items/purchased", 
                    () => 
                    { 
                        purchased  = LocalCache.GetDatas<UserItemPurchased>(purchased); 
                    }
                },
            };
        }

        #region SQLite追加作業
        /// <summary>
        /// Returns false for paths with no database loader. sqliteLoaderMap is built by
        /// StartCheckModified, so this needs a check to have run first.
        /// </summary>
        public bool SqliteCreate(string _json,string _apiPath){
            Action<string> action;
            if (!sqliteLoaderMap.TryGetValue (_apiPath, out action)) {
                return false;
            }
            action (_json);
            return true;

        }

        private void InitializeSqliteLoaderMap()
        {

            var rdb = ApplicationMonoBehaviour<Rdb>.Instance;


            // Each action deletes every row of its table before registering the parsed JSON, so a
            // response fully replaces the stored rows. Some paths, such as flower, seed and
            // interior, are also keys in loaderMap.
            sqliteLoaderMap = new Dictionary<string, Action<string>>()
            {
                {
                    // 更新
                    "/api/users/@me/islands",
                    (json) =>
                    {
                        rdb.DeleteAll<UserIsland>();
                        RegistSqlite<UserIsland>(json);
                    }
                },
                {
                    // 更新
                    "/api/users/@me/islands/all/items",
                    (json) =>
                    {
                        rdb.DeleteAll<UserGarden>();
                        RegistSqlite<UserGarden>(json);
                    }
                },
                {
                    // 更新
                    "/api/users/@me/islands/all/natural-objects",
                    (json) =>
                    {
                        rdb.DeleteAll<UserIslandNaturalObject>();
                        RegistSqlite<UserIslandNaturalObject>(json);
                    }
                },
                {
                    // 更新
                    "/api/users/@me/rooms/all/items",
                    (json) =>
                    {
                        rdb.DeleteAll<UserRoom>();
                        RegistSqlite<UserRoom>(json);
                    }
                },
                {
                    // 更新
                    "/api/users/@me/rooms/all/settings",
                    (json) =>
                    {
                        rdb.DeleteAll<UserRoomSetting>();
                        RegistSqlite<UserRoomSetting>(json);
                    }
                },
                {
                    // 更新
                    "/api/users/@me/items/garden",
                    (json) =>
                    {
                        rdb.DeleteAll<OwnedGardenItem>();
                        RegistSqlite<OwnedGardenItem>(json);
                    }
                },
                {
                    // 更新
                    "/api/users/@me/items/gardening",
                    (json) =>
                    {
                        rdb.DeleteAll<OwnedGardeningItem>();
                        RegistSqlite<OwnedGardeningItem>(json);
                    }
                },
                {
                    // 更新
                    "/api/users/@me/items/flower",
                    (json) =>
                    {
                        rdb.DeleteAll<OwnedFlowerItem>();
                        RegistSqlite<OwnedFlowerItem>(json);
                    }
                },
                {
                    // 更新
                    "/api/users/@me/items/athletics",
                    (json) =>
                    {
                        rdb.DeleteAll<OwnedAthleticItem>();
                        RegistSqlite<OwnedAthleticItem>(json);
                    }
                },
                {
                    // 更新
                    "/api/users/@me/items/food",
                    (json) =>
                    {
                        rdb.DeleteAll<OwnedFoodItem>();
                        RegistSqlite<OwnedFoodItem>(json);
                    }
                },
                {
                    // 更新
                    "/api/users/@me/items/avatar",
                    (json) =>
                    {
                        rdb.DeleteAll<OwnedFashionItem>();
                        RegistSqlite<OwnedFashionItem>(json);
                    }
                },
                {
                    // 更新
                    "/api/users/@me/items/interior",
                    (json) =>
                    {
                        rdb.DeleteAll<OwnedInteriorItem>();
                        RegistSqlite<OwnedInteriorItem>(json);
                    }
                },
                {
                    // 更新
                    "/api/users/@me/items/seed",
                    (json) =>
                    {
                        rdb.DeleteAll<OwnedFlowerSeed>();
                        RegistSqlite<OwnedFlowerSeed>(json);
                    }
                },
                {
                    // 更新
                    "/api/users/@me/flower-beds",
                    (json) =>
                    {
                        rdb.DeleteAll<FlowerBed>();
                        RegistSqlite<FlowerBed>(json);
                    }
                },
                {
                    // 更新
                    "/api/users/@me/items/gesture",
                    (json) =>
                    {
                        rdb.DeleteAll<OwnedMessageItem>();
                        RegistSqlite<OwnedMessageItem>(json);
                    }
                },
            };
        }

        /// <summary>
        /// With _chk true the JSON is parsed as a single object, otherwise as an array. The flag is
        /// also forwarded to RegistrationDataAtLocalDB.
        /// </summary>
        public void RegistSqlite<T>(string _json = null,bool _chk = false) where T : class
        {
            if (_chk) {
                ApplicationMonoBehaviour<Rdb>.Instance.RegistrationDataAtLocalDB (LocalCache.GetDataForSqLite<T> (_json), _chk);
            } else {
                ApplicationMonoBehaviour<Rdb>.Instance.RegistrationDataAtLocalDB (LocalCache.GetDatasArrayForSqLite<T> (_json), _chk);
            }

        }


        /// <summary>
        /// アバター情報更新
        /// UserProfileより先に作られてしまうため、
        /// UserProfileのcreate時にコール
        /// </summary>
        public static void UserOutfitDataToSqlite(List<UserOutfit> outfitData)
        {
            // Each outfit item is stamped with its outfit's avatarId before it is registered.
            // Registration runs once per entry in item.layers, so an item with no layers is not
            // written and an item with three layers is written three times.
            var outfitDataLength = outfitData.Count;
            Rdb rdb = ApplicationMonoBehaviour<Rdb>.Instance;
            for (int i = 0; i < outfitDataLength; i++) {
                var dataLength = outfitData [i].items.Count;
                for (int j = 0; j < dataLength; j++) {
                    var item = outfitData [i].items [j];
                    var layerLength = item.layers.Count;
                    for (int k = 0; k < layerLength; k++) {
                        item.avatarId = outfitData [i].avatarId;
                        rdb.RegistrationDataAtLocalDB (item, true);
                    }
                }
            }
        }
        #endregion
        #endregion

    }
}

/*
 * Maps model class names to API paths and caches API responses on disk, each guarded by a stored
 * hash. Connect fetches apiPath through LocalCacheDao and hands the result to Save, which stores
 * it either through UserDataManager's SQLite import or as a JSON file named from the path. In both
 * cases HashUtil records Hash against the file path, so CheckSum can compare it later. The static
 * readers GetData, GetDatas, LoadData and LoadListData look up a type's path in EndPoint, read the
 * JSON file and deserialize it. SqliteEndPoint turns a path into the database file name used by
 * the SQLite branches.
 */
using Selririx.Pocoran.Dao;

using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Models;

using Selririx.Pocoran.Common;
using Selririx.Pocoran.Utils;
using Selririx.Pocoran.Util;
using SQLite4Unity3d;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Selririx.Pocoran.Model
{
    public class LocalCache
    {
        public const string LocalHashKey = "_nf8b";

        /// <summary>
        /// Keyed by the simple type name that GetData and GetDatas take from typeof(T).Name.
        /// Several item model types share /api/caches/items, so they read the same cache file
        /// unless the caller appends a suffix through add.
        /// </summary>
        private static readonly Dictionary<string, string> EndPoint;
        /// <summary>
        /// Reverse lookup from an API path to a database base name. GetSqliteKey indexes it
        /// directly, so a path missing here throws KeyNotFoundException instead of returning a
        /// default.
        /// </summary>
        private static readonly Dictionary<string, string> SqliteEndPoint;

        /// <summary>
        /// Path relative to the API base URL; the request URL, the JSON file name and the database
        /// name are all derived from it.
        /// </summary>
        public string apiPath;
        /// <summary>
        /// Preferred over md5Checksum by Hash whenever it is non-empty.
        /// </summary>
        public string hash;
        public string md5Checksum; //サーバーからのハッシュ値
        public bool isCheck; // キャッシュチェック

        static LocalCache()
        {
            EndPoint = new Dictionary<string, string>() { 
                    { "UserIsland"  ,"/api/users/@me/islands"  }
                  , { "UserGarden"  ,"/api/users/@me/islands/all/items"  }
                  , { "UserIslandNaturalObject"  ,"/api/users/@me/islands/all/natural-objects"  }
                  , { "UserRoom"    ,"/api/users/@me/rooms/all/items"  }
                  , { "UserRoomSetting",       "/api/users/@me/rooms/setting" }

                  , { "OwnedGardenItem"  ,"/api/users/@me/items/garden"  }
                  , { "OwnedGardeningItem"  ,"/api/users/@me/items/gardening"  }
                  , { "OwnedTicket"  ,"/api/users/@me/items/gacha-ticket"  }
                  , { "ItemArchive"  ,"/api/users/@me/items/archive"  }
                  , { "UserProfile"  ,"/api/users/@me/profile"  }
                  , { "OwnedFlowerSeed"  ,"/api/users/@me/items/seed"  } 
                  , { "OwnedAthleticItem"  ,"/api/users/@me/items/athletics"  } 
                  , { "OwnedFlowerItem"  ,"/api/users/@me/items/flower"  }
                  , { "UserPresent"  ,"/api/users/@me/presents"  }
                  , { "OwnedFoodItem"  ,"/api/users/@me/items/food"  } 
                  , { "OwnedFashionItem"  ,"/api/users/@me/items/avatar"  } 
                  , { "OwnedInteriorItem"  ,"/api/users/@me/items/interior"  } 
                  , { "UserStatus"  ,"/api/users/@me/status"  } 

                  , { "UserPreference"  ,"/api/users/@me/preference"  } 
	              , { "UserDefaultOutfit"  ,"/api/users/@me/outfits/default"  } 

                  , { "UserOutfit"  ,"/api/users/@me/outfits"  }
                  , { "QuestModel"  ,"/api/users/@me/quest"  } 
                  , { "FlowerBed"  ,"/api/users/@me/flower-beds"  } 
                  , { "UserAvatarTexture"  ,"/api/users/@me/avatar/texture"  } 
                  , { "UserStoryModel"  ,"/api/users/@me/navi"  } 
                  , { "UserItemPurchased", "/api/users/@me/items/purchased" },

                    { "GameLevel"  ,"/api/caches/levels"  }
                  , { "GachaSeries"  ,"/api/caches/gacha/series"  }
                  , { "GachaSeriesCatalog", "/api/caches/gacha/series/catalogs" }
                  , { "GachaTrialSchedule", "/api/caches/gacha/trial-schedules" }
                  , { "ItemExchangeSeries", "/api/caches/item-exchange/series" }
                  , { "ItemExchangeSeriesCatalog", "/api/caches/item-exchange/series/catalogs" }
                  , { "ItemEvolutionTree"  ,"/api/caches/item-evolution-trees"  }
                  , { "AssetBundlePlaceInfo"  ,"/api/caches/asset-bundles/"  } // {platform}/{osVersion}も求められる
                  , { "NaturalObjectRemoveRequirement"  ,"/api/caches/natural-object-remove-requirements"  } 
                  , { "IslandRequirement"  ,"/api/caches/islands/requirements"  }

                  , { "FashionItemShowcase"  ,"/api/caches/shop/fashion"  }
	              , { "InteriorItemShowcase"  ,"/api/caches/shop/interior"  }
	              , { "GardenShopItemShowcase"  ,"/api/caches/shop/garden"  }
	              , { "GardenItemShowcase"  ,"/api/caches/shop/garden/garden"  }
	              , { "AthleticItemShowcase"  ,"/api/caches/shop/garden/athletic"  }
	              , { "GardeningItemShowcase"  ,"/api/caches/shop/garden/gardening"  }
	              , { "RecommendItemShowcase"  ,"/api/caches/shop/garden/recommend"  }

	              , { "FieldObject"  ,"/api/caches/field-objects"  }
	              , { "Field"  ,"/api/caches/fields"  }

                  , { "ItemTagModel"  ,"/api/caches/item-tags"  }
                  , { "NaturalObjectModel"  ,"/api/caches/natural-object"  }
                  , { "ManekinMotionModel"  ,"/api/caches/manekin-motion"  }
                  , { "ItemModel"  ,"/api/caches/items"  }
                  , { "ItemModelAvailable"  ,"/api/caches/items"}
                  , { "ItemModelCategorized"  ,"/api/caches/items"}
                  , { "ItemModelPair"  ,"/api/caches/items"}
                  , { "ItemModelTerritory"  ,"/api/caches/items"}
                  , { "ItemModelAvatar"  ,"/api/caches/items"}
                  , { "ItemModelLimited"  ,"/api/caches/items"}

                  , { "StoryModel"  ,"/api/caches/navi/story"  } 
                  , { "FingerInfoModel"  ,"/api/caches/navi/finger-info"  } 
                  , { "CharacterInfoModel", "/api/caches/navi/character-info" }
                  , { "InitialChoiceModel"  ,"/api/caches/item/avatar/initial-choices"  }

                  , { "BannerModel"  ,"/api/caches/banners"  }
	              , { "ShopTopBannerModel"  ,"/api/caches/banners/shop_top"  }
	              , { "ItemTopBannerModel"  ,"/api/caches/banners/item_top"  }
	              , { "QuestBannerModel"  ,"/api/caches/banners/quest"  }
	              , { "ShopBottomBannerModel"  ,"/api/caches/banners/shop_bottom"  }
	              , { "ItemBottomBannerModel"  ,"/api/caches/banners/item_bottom"  }
                  , { "FriendTopBannerModel"  ,"/api/caches/banners/friend_top"  } 
                    , { "CoordinateAlbumTopBannerModel","/api/caches/banners/coordinate_album_top" } 
                    , { "EventDescriptionBannerModel","/api/caches/banners/event_description" } 

                  , { "SystemConfigurationModel" ,"/api/caches/system-configuration" }  
                  , { "Stamp"  ,"/api/caches/stamp"  }  
                  , { "ContestModel"  ,"/api/caches/contest"  }  
                  , { "LikeLevelModel"  ,"/api/caches/like/level"  } 
                  , { "LoadingViewModel"  ,"/api/caches/loading-views"  }       
            };

            // Holds only a subset of the EndPoint paths; only paths listed here can use the .db
            // branches of Save, SaveDirect, CheckSum and HasCacheForSqlite.
            SqliteEndPoint = new Dictionary<string, string>() {
                {"/api/users/@me/islands","UserIsland" }
                ,{"/api/users/@me/islands/all/items","UserGarden" }
                ,{"/api/users/@me/islands/all/natural-objects","UserIslandNaturalObject" }
                ,{"/api/users/@me/rooms/all/items",	"UserRoom" }
                ,{"/api/users/@me/rooms/all/settings","UserRoomSetting" }
                ,{"/api/users/@me/items/garden","OwnedGardenItem" }
                ,{"/api/users/@me/items/gardening",	"OwnedGardeningItem" }
                ,{"/api/users/@me/items/flower","OwnedFlowerItem"}
	            ,{"/api/users/@me/items/archive","ItemArchive" }
                ,{"/api/users/@me/items/food",	"OwnedFoodItem" }
	            ,{"/api/users/@me/items/avatar","OwnedFashionItem"}
	            ,{"/api/users/@me/items/interior","OwnedInteriorItem"}
                ,{"/api/users/@me/status",	"UserStatus" }
                ,{"/api/users/@me/items/seed",	"OwnedFlowerSeed" }
                ,{"/api/users/@me/flower-beds","FlowerBed"}
                ,{"/api/users/@me/items/athletics","OwnedAthleticItem"}
                ,{"/api/users/@me/items/gesture",	"OwnedMessageItem"}
	            ,{"/api/caches/banners/shop_top",	"ShopTopBannerModel"}
	            ,{"/api/caches/banners/item_top",	"ItemTopBannerModel"}
	            ,{"/api/caches/banners/quest","QuestBannerModel"}
	            ,{"/api/caches/banners/shop_bottom","ShopBottomBannerModel"}
	            ,{"/api/caches/banners/item_bottom","ItemBottomBannerModel"}
                ,{"/api/caches/banners/friend_top",	"FriendTopBannerModel"}
                ,{"/api/caches/banners/coordinate_album_top","CoordinateAlbumTopBannerModel"}
                ,{"/api/caches/banners/event_description","EventDescriptionBannerModel"}
                ,{"/api/caches/item-exchange/series",	"ItemExchangeSeries"}
            };
        }

        public LocalCache() { }

        /// <summary>
        /// Falls back to md5Checksum when hash is null or empty, so hash "" with md5Checksum "abc"
        /// gives "abc". Every Save variant records this value, and CheckSum compares against it.
        /// </summary>
        public string Hash
        {
            get
            {
                return string.IsNullOrEmpty(hash) ? md5Checksum : hash;
            }
        }

        private bool IsDummy
        {
            get
            {
                return false;
            }
        }

        private string GetUrl()
        {
            if (IsDummy)
            {
                var url = ("file://" + Application.streamingAssetsPath + "/Dummy/" + apiPath.Replace("/", "_").Replace("?", "_") + ".json");

                url = Application.streamingAssetsPath + "/Dummy/" +
                    apiPath.Replace("/", "_").Replace("?", "_").Replace("@me", UserSettings.GetId().ToString()) + ".json";
                return url;
            }
            // Appends apiPath unchanged to GlobalSettings.ApiEndPointUrl, query string included.
            return GlobalSettings.ApiEndPointUrl + apiPath;
        }

        /// <summary>
        /// Fetches apiPath and caches the reply; onError and onComplete go straight to the DAO, and
        /// saving happens inside onSuccess.
        /// </summary>
        public void Connect(Action<Exception> onError, Action onComplete)
        {
            // Set only from Save's completion callback; the waitComplete lambda reads it so the
            // DAO can tell when the save has finished.
            bool complete = false;
            var dao = new LocalCacheDao();
            // Paths under the current user contain "@me" and are requested with authorization; the
            // shared /api/caches paths are not.
            dao.ReqireAuthorization = GetUrl().Contains("@me");
            dao.Request(
                url: GetUrl(),
                onSuccess: result =>
                {
                    // Uses the three-argument Save with apiPath, so paths that SqliteCreate
                    // accepts go to their database instead of a JSON file.
                    Save(result, () =>
                    {
                        complete = true;
                    }, apiPath);
                },
                onError: onError,
                onComplete: onComplete,
                waitComplete: () => { return complete; }
                );
        }

        /// <summary>
        /// Always writes a JSON file named by GetKey, then records Hash for that path and calls
        /// onComplete synchronously.
        /// </summary>
        public void Save(object obj, Action onComplete)
        {
            string json = MiniJSON.Json.Serialize(obj);

            string absCachePath = null;

            absCachePath = PersistenceUtility.GetAbsoluteCachePath() + "/" + GetKey();
            PersistenceUtility.ESWrite(json, absCachePath, false);

            // The hash is keyed by the same absolute path that CheckSum rebuilds, so a save and a
            // later check must choose the same file name.
            HashUtil.Save(absCachePath, Hash);
            onComplete();
        }

        /// <summary>
        /// キャッシュ書き込み、パスにAPIのエンドポイントURLを指定する事でキャッシュのキー変換を不要とする
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="onComplete"></param>
        public void Save(object obj, Action onComplete, string _apiPath)
        {
            string json = MiniJSON.Json.Serialize(obj);

            string absCachePath = null;

            // SqliteCreate decides where the data goes: when it returns true, no JSON file is
            // written here and the hash is tied to the .db path; otherwise this behaves like the
            // two-argument Save.
            if (UserDataManager.Instance.SqliteCreate(json, _apiPath))
            {
                // GetSqliteKey reads apiPath, not _apiPath, so both must name the same
                // SqliteEndPoint entry; for example, apiPath "/api/users/@me/status" gives
                // "UserStatus.db".
                absCachePath = PersistenceUtility.GetAbsoluteCachePath() + "/" + GetSqliteKey() + ".db";
            }
            else
            {
                absCachePath = PersistenceUtility.GetAbsoluteCachePath() + "/" + GetKey();
                PersistenceUtility.ESWrite(json, absCachePath, false);
            }

            HashUtil.Save(absCachePath, Hash);
            onComplete();
        }

        /// <summary>
        /// キャッシュ書き込み、直渡し、時と場合で使い分け
        /// </summary>
        /// <param name="jsonData"></param>
        /// <param name="onComplete"></param>
        public void SaveDirect(string jsonData, Action onComplete, bool chkSqlite = false)
        {
            string absCachePath = null;

            if (chkSqlite) {
                absCachePath = PersistenceUtility.GetAbsoluteCachePath() + "/" + GetSqliteKey() + ".db";
            }
            else
            {
                
                absCachePath = PersistenceUtility.GetAbsoluteCachePath() + "/" + GetKey();
                PersistenceUtility.ESWrite(jsonData, absCachePath, false);
            }

            HashUtil.Save(absCachePath, Hash);
            onComplete();
        }

        public void SaveDirect<T>(string jsonData, List<T> test, Action<List<T>> onComplete)
        {

        }

        /// <summary>
        /// Asks HashUtil whether the hash stored for the cache file matches Hash. sqliteChk must
        /// match the storage used when saving, or the lookup is made on the other file name.
        /// </summary>
        public bool CheckSum(bool sqliteChk = false)
        {
            string absCachePath = null;

            if (sqliteChk) {
                absCachePath = PersistenceUtility.GetAbsoluteCachePath() + "/" + GetSqliteKey() + ".db";
            }
            else
            {
                absCachePath = PersistenceUtility.GetAbsoluteCachePath() + "/" + GetKey();
            }

            return HashUtil.Check(absCachePath, Hash);
        }

        /// <summary>
        /// dbFileName is deleted on every call, while the JSON and hash names are deleted only when
        /// non-null and non-empty; all three names are relative to the cache directory.
        /// </summary>
        public static void DeleteLocalSaveFileOfCache(string dbFileName, string jsonFileName = null, string hashFileName = null)
        {
            PersistenceUtility.EsDelete(PersistenceUtility.GetAbsoluteCachePath() + "/" + dbFileName);

            if (jsonFileName != string.Empty && jsonFileName != null)
            {
                PersistenceUtility.EsDelete(PersistenceUtility.GetAbsoluteCachePath() + "/" + jsonFileName);
            }

            if (hashFileName != string.Empty && hashFileName != null)
            {
                PersistenceUtility.EsDelete(PersistenceUtility.GetAbsoluteCachePath() + "/" + hashFileName);
            }
        }

        /// <summary>
        /// Builds on the JSON file name from GetKey, never on the .db name, and passes the absolute
        /// path to DigestUtil.CalcMd5.
        /// </summary>
        public static string GetMd5(string ApiEndPointUrl)
        {
            string key = GetKey(ApiEndPointUrl);
            return DigestUtil.CalcMd5(PersistenceUtility.GetAbsoluteCachePath() + "/" + key);
        }

        public string GetMd5()
        {
            return GetMd5(apiPath);
        }

        public string Load()
        {
            return Load(apiPath);
        }

        /// <summary>
        /// Uses the same GetKey conversion as Save, so a path saved and loaded through the same
        /// apiPath reaches the same file.
        /// </summary>
        public static string Load(string ApiEndPointUrl)
        {
            string key = GetKey(ApiEndPointUrl);

            return PersistenceUtility.ESRead<string>(PersistenceUtility.GetAbsoluteCachePath() + "/" + key, false);
        }

        public static bool HasCache(string ApiEndPointUrl)
        {
            string key = GetKey(ApiEndPointUrl);
            return PersistenceUtility.EsExist(PersistenceUtility.GetAbsoluteCachePath() + "/" + key);
        }

        /// <summary>
        /// A path absent from SqliteEndPoint makes this throw rather than return false.
        /// </summary>
        public static bool HasCacheForSqlite(string ApiEndPointUrl)
        {
            string key = GetSqliteKey(ApiEndPointUrl);
            return PersistenceUtility.EsExist(PersistenceUtility.GetAbsoluteCachePath() + "/" + key + ".db");
        }

        public static string GetKey(string ApiEndpointUrl)
        {
            return ApiEndpointUrl.Replace("/", "_").Replace("?", "_");
        }

        public static string GetSqliteKey(string ApiEndpointUrl)
        {
            return SqliteEndPoint[ApiEndpointUrl];
        }

        public string GetKey()
        {
            return GetKey(apiPath);
        }

        public string GetSqliteKey()
        {
            return GetSqliteKey(apiPath);
        }

        /// <summary>
        /// Gives null when Load returns null or an empty string; otherwise JsonUtility parses the
        /// text, so T needs Unity-serializable fields, and parse errors are not caught here.
        /// </summary>
        public static T LoadData<T>(string url) where T : class
        {
            string json = Load(url);
            if (string.IsNullOrEmpty(json))
            {
                return default(T);
            }
            return JsonUtility.FromJson<T>(json);
        }

        /// <summary>
        /// The data argument only fixes T. A type name missing from EndPoint gives null, and add is
        /// appended to the path: ItemModel with add "?x" reads "/api/caches/items?x", whose file is
        /// "_api_caches_items_x".
        /// </summary>
        public static T GetData<T>(T data, string add = null) where T : class
        {
            string key = typeof(T).Name;
            if (!EndPoint.ContainsKey(key))
            {
                return null;
            }
            string url = EndPoint[key];
            if (!string.IsNullOrEmpty(add))
            {
                url += add;
            }
            return LoadData<T>(url);
        }

        /// <summary>
        /// Unlike LoadData, this catches parse errors, logs them and returns an empty list, and it
        /// also returns an empty list for empty input rather than null.
        /// </summary>
        public static List<T> LoadListData<T>(string url) where T : class
        {
            string json = Load(url);
            if (string.IsNullOrEmpty(json))
            {
                return new List<T>();
            }
            try
            {
                return JsonUtilityHelper.DeserializeForList<T>(json);
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                return new List<T>();
            }
        }

        /// <summary>
        /// キャッシュから取る処理
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="data"></param>
        /// <param name="add"></param>
        /// <returns></returns>
        public static List<T> GetDatas<T>(List<T> data, string add = null) where T : class
        {
            string key = typeof(T).Name; //クラス名
            if (!EndPoint.ContainsKey(key))
            {
                return new List<T>();
            }
            // クラス名からエンドポイント分からキャッシュファイル名を作る
            string url = EndPoint[key];
            if (!string.IsNullOrEmpty(add))
            {
                url += add;
            }

            return LoadListData<T>(url);
        }

        /// <summary>
        /// ワンデータ取得
        /// DBからデータが取得できる前提
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="json"></param>
        /// <returns></returns>
        public static T GetDataForSqLite<T>(string json) where T : class
        {
            if (string.IsNullOrEmpty(json))
            {
                return default(T);
            }

            try
            {
                T model = JsonUtility.FromJson<T>(json);

                return model;

            }
            catch (Exception e)
            {
                Debug.LogError(e);
                return default(T);
            }
        }

        /// <summary>
        /// 複数件数のデータをDBから取得した時の変換処理
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="json"></param>
        /// <returns></returns>
        public static T[] GetDatasArrayForSqLite<T>(string json) where T : class
        {
            if (string.IsNullOrEmpty(json))
            {
                return null;
            }

            try
            {
                return JsonUtilityHelper.DeserializeForArray<T>(json);
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                return null;
            }
        }

        /// <summary>
        /// Removes the JSON cache of every EndPoint path that starts with urlPrefix; for example,
        /// "/api/caches/banners" matches BannerModel and every banner subpath. Paths shared by
        /// several keys, such as /api/caches/items, are passed to RemoveCache once for each key.
        /// </summary>
        public static void Remove(string urlPrefix)
        {
            foreach (var pair in EndPoint)
            {
                var url = pair.Value;
                if (url.StartsWith(urlPrefix))
                {
                    Debug.Log("remove cache:" + url);
                    var key = GetKey(pair.Value);
                    PersistenceUtility.RemoveCache(key);
                }

            }

        }
    }
}

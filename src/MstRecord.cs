/*
 * Clears cached master data for the banner types, both the cache files on disk and all BannerModel
 * rows held by Rdb. DeleteSqliteDBs runs DeleteHashByApiPath first. That method maps each banner
 * model type name to its cache API path, turns each pair into three file names and passes them to
 * DeleteLocalSaveFileOfCache. The BannerModel table is emptied only after the files have been
 * deleted.
 */
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Utils;
using System.Collections.Generic;

public class MstRecord
{
    public MstRecord()
    {
    }

    public void DeleteSqliteDBs()
    {
        // The files are removed before the table rows.
        DeleteHashByApiPath();
        Rdb.Instance.DeleteAll<BannerModel>();
    }

    // キャッシュオブジェクト削除対象の登録
    // main database keyとRESTのapiのpathの紐付け
    private void DeleteHashByApiPath()
    {
        UnityEngine.Debug.LogWarning("DeleteFileLocalCache");
        // Keys are type names, so adding the same model type twice would make Dictionary.Add
        // throw.
        Dictionary<string, string> mainKeyLevels = new Dictionary<string, string>();

        #region PopUPBanner
        mainKeyLevels.Add(typeof(BannerModel).Name, "/api/caches/banners");

        mainKeyLevels.Add(typeof(ShopTopBannerModel).Name, "/api/caches/banners/shop_top");
        mainKeyLevels.Add(typeof(ItemTopBannerModel).Name, "/api/caches/banners/item_top");
        mainKeyLevels.Add(typeof(QuestBannerModel).Name, "/api/caches/banners/quest");
        mainKeyLevels.Add(typeof(ShopBottomBannerModel).Name, "/api/caches/banners/shop_bottom");
        mainKeyLevels.Add(typeof(ItemBottomBannerModel).Name, "/api/caches/banners/item_bottom");
        mainKeyLevels.Add(typeof(FriendTopBannerModel).Name, "/api/caches/banners/friend_top");
        mainKeyLevels.Add(typeof(CoordinateAlbumTopBannerModel).Name, "/api/caches/banners/coordinate_album_top");

        #endregion
        // EventBanner
        mainKeyLevels.Add(typeof(EventDescriptionBannerModel).Name, "/api/caches/banners/event_description");

        foreach (var mainKeyLevel in mainKeyLevels)
        {
            // Example: QuestBannerModel with /api/caches/banners/quest gives QuestBannerModel.db,
            // _api_caches_banners_quest and _api_caches_banners_quest.rec.
            var dbFileName = mainKeyLevel.Key + ".db";
            var jsonFileName = string.Empty;
            var hashFileName = string.Empty;
            // An empty path leaves the json and hash names empty, so only the db file is deleted
            // for that entry.
            if (mainKeyLevel.Value != string.Empty)
            {
                jsonFileName = mainKeyLevel.Value.Replace("/", "_").Replace("?", "_").ToString();
                hashFileName = mainKeyLevel.Value.Replace("/", "_").Replace("?", "_").ToString() + ".rec";
            }
            DeleteLocalSaveFileOfCache(dbFileName, jsonFileName, hashFileName);
        }
    }

    /// <summary>
    /// Each name is joined to the absolute cache directory with a slash. The db file is always
    /// deleted; the json and hash files are deleted only when their names are non-empty.
    /// </summary>
    public void DeleteLocalSaveFileOfCache(string dbFileName, string jsonFileName, string hashFileName)
    {
        // db本体を削除する
        PersistenceUtility.EsDelete(PersistenceUtility.GetAbsoluteCachePath() + "/" + dbFileName);
        //  レスポンスjsonファイルを削除する
        if (jsonFileName != string.Empty && jsonFileName != null)
        {
            PersistenceUtility.EsDelete(PersistenceUtility.GetAbsoluteCachePath() + "/" + jsonFileName);
        }
        // レスポンスヘッダファイルを削除する
        if (hashFileName != string.Empty && hashFileName != null)
        {
            PersistenceUtility.EsDelete(PersistenceUtility.GetAbsoluteCachePath() + "/" + hashFileName);
        }
    }
}

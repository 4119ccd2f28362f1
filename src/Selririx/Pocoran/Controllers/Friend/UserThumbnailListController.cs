/*
 * Drives a recycled scroll list of user rows, filled either by a recommend load or by a paged user
 * search, with one loader coroutine running at a time. Both loaders write into userSearchResults,
 * set ItemCount and call Refresh. OnMove then binds each visible cell to its result. When a cell
 * nears the end of the loaded data, OnMove raises isLoadRequested, and the search loop waits on
 * that flag before fetching the next page. Recommend results come from the local database when any
 * are stored. Otherwise they are downloaded and saved there through RecommendResult.
 */
using Selririx.Framework;
using Selririx.Pocoran.Controller;
using Selririx.Pocoran.Dao;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


namespace Selririx.Pocoran.Controllers.Friend
{
    public class UserThumbnailListController : MinimumScroll<UserThumbnailController>
    {
        const string CACHE_FILE = "friendlist.cache";
        /// <summary>
        /// This value is used three ways: as the number of cells shown, as the count of placeholder
        /// rows beyond the loaded data, and as the distance from the end at which the next page is
        /// requested.
        /// </summary>
        const int SCROLL_BUFFER = 6;
        GameObject sessionObject;
        TextureCache texCache;
        List<UserSearchResult> userSearchResults = new List<UserSearchResult>();
        UserSearchDao userSearchDao = new UserSearchDao();
        RecommendUserDao recommentUserDao = new RecommendUserDao();
        bool isFirstLoad = true;
        /// <summary>
        /// The list counts as ready only once at least one result is loaded and a prefab has been
        /// set.
        /// </summary>
        public override bool IsReady
        {
            get { return base.IsReady && userSearchResults.Count != 0 && cellPrefab != null; }

        }
        /// <summary>
        /// OnMove sets this flag, the search loop clears it after each page, and the loop sleeps
        /// while it is false.
        /// </summary>
        bool isLoadRequested;
        Coroutine loadCoroutine;
        public int TotalResults { get; private set; }

        Action<UserThumbnailController> onCreateCellAction;

        /// <summary>
        /// Must run before either StartLoad method, because both loaders receive the sessionObject
        /// stored here and the cells need the prefab and size.
        /// </summary>
        public void Initialize(TextureCache texCache, GameObject sessionObject, Action<UserThumbnailController> onCreateCellAction, UserThumbnailController prefab, float prefabHeight)
        {
            this.texCache = texCache;
            this.sessionObject = sessionObject;
            this.onCreateCellAction = onCreateCellAction;
            cellPrefab = prefab;
            cellSize = prefabHeight;
            showCount = SCROLL_BUFFER;
        }

        public void StartLoadRecommend(Action<int> onFirstLoaded)
        {
            // Stopping the previous loader keeps two coroutines from filling the shared result
            // list at the same time.
            if (loadCoroutine != null) StopCoroutine(loadCoroutine);
            loadCoroutine = StartCoroutine(InnerLoadRecommend(sessionObject, onFirstLoaded));
        }

        public void StartLoadUserSearch(string keyword, Action<int> onFirstLoaded)
        {
            if (loadCoroutine != null) StopCoroutine(loadCoroutine);
            loadCoroutine = StartCoroutine(InnerLoadUserSearch(sessionObject, keyword, onFirstLoaded));
        }

        /// <summary>
        /// For example, with 20 results, index 15 binds a row and requests more because 20 - 15 = 5
        /// is below 6. Indexes 20 to 25 are placeholder rows, which are hidden and also request
        /// more.
        /// </summary>
        protected override void OnMove(UserThumbnailController cell, int index)
        {
            if (0 <= index && index < userSearchResults.Count)
            {
                cell.gameObject.SetActive(true);

                cell.name = "friend:" + index;

                cell.SetInfos(userSearchResults[index], texCache);
                if (userSearchResults.Count - index < SCROLL_BUFFER)
                {
                    isLoadRequested = true;
                }
            }
            else
            {
                isLoadRequested = true;
                cell.gameObject.SetActive(false);
            }
        }

        protected override void OnCreateCell(UserThumbnailController cell)
        {
        }

        protected override UserThumbnailController CreateCell()
        {
            var cell = Instantiate<UserThumbnailController>(cellPrefab, Vector3.one, Quaternion.identity);
            // Passing false keeps the prefab's local layout under the content. onCreateCellAction
            // lets the owner subscribe to a cell's streams once per cell.
            cell.transform.SetParent(Scroll.content, false);

            if (onCreateCellAction != null) onCreateCellAction(cell);

            return cell;
        }

        // ランダムなユーザーへのリクエストを開始する
        IEnumerator InnerLoadRecommend(GameObject sessionObject, Action<int> onFirstLoaded)
        {
            // 最初のloadだよ
            isFirstLoad = true;
            // The list is emptied and refreshed first, so old rows disappear before new data
            // arrives.
            isLoadRequested = true;
            userSearchResults.Clear();
            ItemCount = 0;
            Refresh();

            var rdb = ApplicationMonoBehaviour<Rdb>.Instance;
            List<Selririx.Pocoran.Model.UserSearchResult> resultBySqlite = rdb.GetDataSync<UserSearchResult>();
            // When stored result rows exist, the three companion tables are read whole and joined
            // to them by account id, and no network request is made.
            if (resultBySqlite != null && resultBySqlite.Count > 0)
            {
                Debug.LogWarning("From List Of Sqlite");
                tmpUserProfileRecommend = rdb.GetDataSync<UserProfileForFriendRecommendSqlite>();
                tmpMaskedThumb = rdb.GetDataSync<UserAvatarTextureSqliteForMaskedThumb>();
                tmpThumb = rdb.GetDataSync<UserAvatarTextureSqliteForThumb>();

                List<Selririx.Pocoran.Model.UserSearchResult> resetSqlite = ReSetResponseDataFromSqlite(resultBySqlite);

                userSearchResults.AddRange(resetSqlite.ToArray());
                // ItemCount is exactly the number of stored rows, so no placeholder rows are
                // added.
                ItemCount = resultBySqlite.ToArray().Length;
                Refresh();
                if (onFirstLoaded != null) onFirstLoaded(ItemCount);
            }
            else
            {
                Debug.LogWarning("From List Of ApiServer");
                recommentUserDao.Download(
                    results =>
                    {
                        // The sessionObject captured at start is checked; if it has been
                        // destroyed, nothing is added or saved.
                        if (sessionObject == null) return;
                        userSearchResults.AddRange(results);
                        // Saving the results here means the next recommend load takes the local
                        // database path.
                        RecommendResult(results);

                        ItemCount = results.Length;
                        Refresh();
                        if (onFirstLoaded != null) onFirstLoaded(results.Length);
                    },
                    ex =>
                    {
                        // エラー処理
                        Debug.LogError(ex);

                        // An error still reports a count of 0, so the caller can show an empty
                        // view.
                        if (sessionObject != null && onFirstLoaded != null)
                            onFirstLoaded(0);
                    });
            }
            // The method finishes after one frame; the download completes later through its
            // callbacks.
            yield return null;
        }
        List<Selririx.Pocoran.Model.UserSearchResult> tmpUserSearchRes = new List<UserSearchResult>();
        List<Selririx.Pocoran.Models.UserProfileForFriendRecommendSqlite> tmpUserProfileRecommend = new List<UserProfileForFriendRecommendSqlite>();
        List<Selririx.Pocoran.Model.UserAvatarTextureSqliteForThumb> tmpThumb = new List<UserAvatarTextureSqliteForThumb>();
        List<Selririx.Pocoran.Model.UserAvatarTextureSqliteForMaskedThumb> tmpMaskedThumb = new List<UserAvatarTextureSqliteForMaskedThumb>();

        /// <summary>
        /// The account id is copied from the profile into the result and its thumbnails, so
        /// ReSetResponseDataFromSqlite and SetFromSqlite can join them by id later. When
        /// isRecommend is false, as in a search, profiles and textures are saved but result rows
        /// are not. This keeps search hits out of the list that the recommend load reads back.
        /// </summary>
        private void RecommendResult(UserSearchResult[] searchResponse, bool isRecommend = true)
        {
            for (int i = 0, max = searchResponse.Length; i < max; i++)
            {
                searchResponse[i].userAccountId = searchResponse[i].userProfile.userAccountId;
                if (searchResponse[i].thumb != null) searchResponse[i].thumb.userAccountId = searchResponse[i].userProfile.userAccountId;
                if (searchResponse[i].maskedThumb != null) searchResponse[i].maskedThumb.userAccountId = searchResponse[i].userProfile.userAccountId;
                if (isRecommend) tmpUserSearchRes.Add(searchResponse[i]);
                tmpUserProfileRecommend.Add(searchResponse[i].userProfile);
                if (searchResponse[i].thumb != null) tmpThumb.Add(searchResponse[i].thumb);
                if (searchResponse[i].maskedThumb != null) tmpMaskedThumb.Add(searchResponse[i].maskedThumb);
            }
            var rdb = ApplicationMonoBehaviour<Rdb>.Instance;
            rdb.RegistrationDataAtLocalDB(tmpUserSearchRes.ToArray());
            rdb.RegistrationDataAtLocalDB(tmpUserProfileRecommend.ToArray());
            rdb.RegistrationDataAtLocalDB(tmpThumb.ToArray());
            rdb.RegistrationDataAtLocalDB(tmpMaskedThumb.ToArray());
        }
        /// <summary>
        /// Each field is joined by a linear Find on userAccountId. Find returns null when nothing
        /// matches, so a missing row leaves that field null.
        /// </summary>
        private List<Selririx.Pocoran.Model.UserSearchResult> ReSetResponseDataFromSqlite(List<UserSearchResult> searchResponse)
        {
            for (int i = 0, max = searchResponse.Count; i < max; i++)
            {
                searchResponse[i].userProfile = tmpUserProfileRecommend.Find(x => x.userAccountId == searchResponse[i].userAccountId);
                searchResponse[i].maskedThumb = tmpMaskedThumb.Find(x => x.userAccountId == searchResponse[i].userAccountId);
                searchResponse[i].thumb = tmpThumb.Find(x => x.userAccountId == searchResponse[i].userAccountId);

            }
            return searchResponse;
        }

        // ユーザーサーチを開始する
        IEnumerator InnerLoadUserSearch(GameObject sessionObject, string keyword, Action<int> onFirstLoaded)
        {

            // 現在ロード中のページ数、ロード後のページ数
            int currentPageIndex = 0;
            int maxPageIndex = 0;

            // 最初のloadだよ
            isFirstLoad = true;
            isLoadRequested = true;
            userSearchResults.Clear();
            ItemCount = 0;
            Refresh();
            yield return null;

            do
            {

                // The first pass does not wait, because the flag was set above. After that, the
                // loop waits until a cell asks for more data or the session object is gone.
                yield return new WaitWhile(() => !isLoadRequested && sessionObject != null);
                if (sessionObject == null) yield break;

                // 読み込み中のページ数なら、読み込み完了までまつ
                bool isApiCompleted = false;
                UserSearchResponse userSearchResponse = null;

                // Pages are 1-based, so the first request asks for page 1.
                userSearchDao.Search(
                   currentPageIndex + 1,
                   keyword,
                   response =>
                   {
                       userSearchResponse = response;
                       RecommendResult(response.userSearchResult, false);
                       isApiCompleted = true;
                   },
                   ex =>
                   {
                       // On error the response stays null, so the check below ends the loop as an
                       // empty result.
                       isApiCompleted = true;
                   });

                yield return new WaitWhile(() => !isApiCompleted && sessionObject != null);

                // A failed, empty or abandoned page ends loading. onFirstLoaded(0) is sent only
                // when this was the first page; a later empty page simply stops.
                if (sessionObject == null || userSearchResponse == null || userSearchResponse.userSearchResult.IsNullOrEmpty())
                {
                    // search result がからでも、onFirstLoadedはcallする。
                    // 結果０としてViewが出力される
                    if (sessionObject != null && isFirstLoad)
                    {
                        isFirstLoad = false;
                        TotalResults = 0;
                        ItemCount = 0;

                        if (onFirstLoaded != null) onFirstLoaded(0);
                    }

                    yield break;
                }
                userSearchResults.AddRange(userSearchResponse.userSearchResult);

                if (isFirstLoad)
                {
                    isFirstLoad = false;
                    TotalResults = userSearchResponse.total;
                    // For example, a total of 45 with pages of 20 gives 45 / 20 + 1 = 3, so pages
                    // 1 to 3 are requested.
                    maxPageIndex = userSearchResponse.total / userSearchResponse.userSearchResult.Length + 1;

                    if (onFirstLoaded != null) onFirstLoaded(TotalResults);
                }

                // For example, with a total of 45 and 20 results loaded, this gives min(45, 26) =
                // 26. Six placeholder rows follow the loaded results, and reaching them triggers
                // the next page.
                ItemCount = Math.Min(TotalResults, userSearchResults.Count + SCROLL_BUFFER);
                currentPageIndex++;
                // Clearing the flag makes the loop wait for the next request from a cell before
                // fetching again.
                isLoadRequested = false;
                Refresh();

            } while (currentPageIndex < maxPageIndex);
            Refresh();
        }

        public void ClearAll()
        {
            userSearchResults.Clear();
            Clear();
        }
        /// <summary>
        /// Clears the results and the cells when this object is destroyed.
        /// </summary>
        void OnDestroy()
        {
            ClearAll();
        }
    }
}

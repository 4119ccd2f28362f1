/*
 * Pages friend activity history into a recycling scroll view. StartLoadHistory stores the cell
 * prefab, texture cache and tap subjects, then starts a coroutine that fetches one page and waits
 * until a cell shown near the end sets a load request before fetching the next. Loading stops when
 * the reported total is reached, a request fails or the session object is destroyed. With no
 * keyword and no filter, the first page is shown from a local JSON file before the network
 * answers, and that file is then replaced by the first fresh response. OnMove binds list entries
 * to cells by index and raises the load request.
 */
namespace Selririx.Pocoran.Controllers.Friend
{
    using Controller;
    using Dao;
    using Model;
    using Selririx.Pocoran.Models;
    using Selririx.Pocoran.Utils;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using UniRx;
    using UnityEngine;
    using System.IO;

    public class ActivityHistoryScrollController : MinimumScroll<HistoryThumbnailController>
    {
        // キャッシュファイル名
        private const string CACHE_FILE = "activitylist.cache";

        // アイテムをロード開始するトリガ
        private const int SCROLL_BUFFER = 8;  // この数値が大きいと、読み込み回数が増える

        private GameObject sessionObject;
        /// <summary>
        /// Every entry loaded so far, in page order; a cell index maps directly into this list.
        /// </summary>
        private List<ActivityHistory> activityHistories = new List<ActivityHistory>();
        private ActivityHistoryDao activityHistoryDao = new ActivityHistoryDao();

        private Subject<UserProfile> onTapThumbnail;
        private Subject<HistoryThumbnailController> onTapDonationImage;
        private TextureCache texCache;

        /// <summary>
        /// ロード要求
        /// </summary>
        private bool isLoadRequested = false;

        public override bool IsReady
        {
            get
            {
                // The view is not ready until at least one entry has loaded and a prefab has been
                // set.
                return base.IsReady && this.activityHistories.Count > 0 && this.cellPrefab != null;
            }
        }

        /// <summary>
        /// ロード開始
        /// </summary>
        public void StartLoadHistory(
            TextureCache texCache, GameObject sessionObject, HistoryThumbnailController prefab, string keyword, string filter,
            Subject<UserProfile> onTapThumbnail, Subject<HistoryThumbnailController> onTapDonationImage)
        {
            this.texCache = texCache;
            this.cellPrefab = prefab;
            // Row size is taken from the prefab's height.
            this.cellSize = prefab.Height;
            this.showCount = 6;

            this.onTapThumbnail = onTapThumbnail;
            this.onTapDonationImage = onTapDonationImage;

            this.sessionObject = sessionObject;
            // Kept so the coroutine can tell when its owner has torn the load down.
            StartCoroutine(InnerLoadHistory(sessionObject, keyword, filter));
        }

        protected override void OnMove(HistoryThumbnailController cell, int index)
        {
            // Indexes outside the loaded range hide the cell instead of binding it.
            if (0 <= index && index < this.activityHistories.Count)
            {
                cell.gameObject.SetActive(true);

                // Taps are forwarded to the shared subjects, so the page controller's observers
                // receive them.
                cell.SetInfos(
                    this.activityHistories[index], this.texCache,
                    (UserProfile profile) => {
                        Debug.Log("OnTapThumbnailAsObservable");
                        if(this.onTapThumbnail!=null)
                        {
                            this.onTapThumbnail.OnNext(profile);
                        }
                    },
                    (HistoryThumbnailController controller) => {
                    Debug.Log("onTapDonationImage");
                    if (this.onTapDonationImage != null)
                    {
                        this.onTapDonationImage.OnNext(controller);
                    }
                }
                );
                cell.name = "historiy:" + index;

                // Requests the next page once fewer than SCROLL_BUFFER entries remain: with 20
                // loaded, showing index 13 leaves 7, which is below 8, so the flag is set.
                if (this.activityHistories.Count - index < SCROLL_BUFFER)
                {
                    this.isLoadRequested = true;
                }
            }
            else
            {
                cell.gameObject.SetActive(false);
            }
        }

        protected override void OnCreateCell(HistoryThumbnailController cell)
        {
        }

        protected override HistoryThumbnailController CreateCell()
        {
            var cell = (HistoryThumbnailController)Instantiate(cellPrefab, Vector3.one, Quaternion.identity);
            // Passing false keeps the prefab's local layout values under the content instead of
            // preserving its world position.
            cell.transform.SetParent(Scroll.content, false);

            return cell;

        }

        private ActivityHistoryResponse LoadFromCache()
        {
            // Reads the file SaveCache writes; a missing file or unparsable JSON yields null, and
            // loading then skips the cached preview.
            string path = Path.Combine(PersistenceUtility.GetAbsoluteCachePath(), CACHE_FILE);

            string json = PersistenceUtility.ESRead<string>(path, false);
            if (json == null)
            {
                return null;
            }

            try
            {
                return JsonFx.Json.JsonReader.Deserialize<ActivityHistoryResponse>(json);
            }
            catch (Exception ex)
            {
                Debug.LogWarning(ex);
                return null;
            }
        }

        private void SaveCache(ActivityHistoryResponse historyResponse)
        {
            string path = Path.Combine(PersistenceUtility.GetAbsoluteCachePath(), CACHE_FILE);

            // A null or zero-total response removes the file, so an empty history is not shown
            // from cache next time.
            if (historyResponse == null || historyResponse.total == 0)
            {
                PersistenceUtility.EsDelete(path);
            }
            else
            {
                string json = JsonFx.Json.JsonWriter.Serialize(historyResponse);
                PersistenceUtility.ESWrite<string>(json, path, false);
            }
        }

        private IEnumerator InnerLoadHistory(GameObject sessionObject, string keyword, string filter)
        {
            // Pages are requested 1-based, so a currentPageIndex of 0 fetches page 1; maxPageIndex
            // holds the response total, used as the number of pages.
            int currentPageIndex = 0;
            int maxPageIndex = 0;

            bool isSaveCache = false;
            bool isFirstLoad = true;

            // Set so the first page is fetched without waiting for a scroll.
            this.isLoadRequested = true;

            // Cached data is used only for the unfiltered list, because the file stores only an
            // unfiltered first page.
            if (String.IsNullOrEmpty(keyword) && String.IsNullOrEmpty(filter))
            {
                // 何も検索条件等がない初期状態の場合のみキャッシュから先にデータを表示
                isSaveCache = true;

                ActivityHistoryResponse historyResponse = LoadFromCache();
                if (historyResponse != null)
                {
                    this.activityHistories.AddRange(historyResponse.result);
                    this.ItemCount = this.activityHistories.Count;
                    Refresh();
                }
            }

            do
            {
                // Sleeps until OnMove requests more rows or the session is destroyed, which ends
                // the coroutine.
                yield return new WaitWhile(() => !this.isLoadRequested && this.sessionObject != null);
                if (this.sessionObject == null)
                {
                    yield break;
                }

                bool isApiCompleted = false;
                ActivityHistoryResponse activityHistoryResponse = null;
                // The failure callback only marks completion; the response stays null and the loop
                // ends below with whatever is on screen, cached rows included.
                this.activityHistoryDao.GetActivityHistories(currentPageIndex + 1, keyword, filter,
                    response => { activityHistoryResponse = response; isApiCompleted = true; },
                    ex => isApiCompleted = true);
                yield return new WaitWhile(() => !isApiCompleted && this.sessionObject != null);

                if (this.sessionObject != null && activityHistoryResponse != null)
                {
                    // Only the first successful response is written, so the file holds the first
                    // page.
                    if (isSaveCache)
                    {
                        SaveCache(activityHistoryResponse);
                        isSaveCache = false;
                    }
                }

                // Cached rows are dropped only when a fresh response has arrived, so a failed
                // first request leaves the cached preview visible.
                if (isFirstLoad && activityHistoryResponse != null)
                {
                    // キャッシュがあった場合があるので、最初のデータ受信時にクリア
                    this.activityHistories.Clear();
                    this.ItemCount = 0;
                }


                if (this.sessionObject == null || activityHistoryResponse == null)
                {
                    yield break;
                }

                isFirstLoad = false;
                // total is compared with the page counter: with a total of 3, pages 1 to 3 are
                // fetched and the loop exits after the third.
                maxPageIndex = activityHistoryResponse.total;
                this.activityHistories.AddRange(activityHistoryResponse.result);
                currentPageIndex++;
                this.ItemCount = this.activityHistories.Count;

                // Cleared so the next page waits until a cell near the end of the list is shown.
                this.isLoadRequested = false;

                Refresh();
            } while (currentPageIndex < maxPageIndex);

            Refresh();
        }

        public void ClearAll()
        {
            this.activityHistories.Clear();
            Clear();
        }

        /// <summary>
        /// When the page controller destroys this component, the list and the base scroll's cells
        /// are cleared as well.
        /// </summary>
        private void OnDestroy()
        {
            this.ClearAll();
        }
    }
}

/*
 * Hosts the friend activity history tab: it owns a texture cache and the narrowing header, and
 * rebuilds the list whenever the search text, sort or filter changes. Each reload destroys the
 * previous session object and scroll component, then creates fresh ones and hands them the shared
 * cache, the cell prefab and both tap subjects. Because the subjects are shared, subscribers to
 * the exposed observables keep receiving taps across reloads. Open creates the texture cache that
 * the clearing done in Close relies on.
 */
namespace Selririx.Pocoran.Controllers.Friend
{
    using Common;
    using Controller;
    using Dao;
    using Selririx.Pocoran.Manager;
    using Selririx.Pocoran.Model;
    using Selririx.Pocoran.Models;
    using Selririx.Pocoran.Utils;
    using System;
    using UniRx;
    using UnityEngine;
    using UnityEngine.UI;

    public class ActivityHistoryPageController : TabSwitchContentsController
    {
        // キャッシュできる最大数
        private const int MAX_TEX_CACHE = 12;

        public RectTransform main;
        public RectTransform messageField;

        // 検索
        public RectTransform searchHeader;
        public RectTransform subTitle;
        public Text subTitleText;
        public NarrowingHeaderController narrowingHeaderController;

        public ScrollRect scroll;
        public Text message;
        public Image noticeIcon;
        public HistoryThumbnailController thumbnailPrefab;

        private GameObject pageSession;
        private ActivityHistoryScrollController activityScrollController;
        private TextureCache texCache;

        /// <summary>
        /// Created once per page and passed into every new scroll controller, so outside
        /// subscriptions outlive list reloads.
        /// </summary>
        private readonly Subject<UserProfile> onTapThumbnail = new Subject<UserProfile>();
        private readonly Subject<HistoryThumbnailController> onTapDonationImage = new Subject<HistoryThumbnailController>();

        /// <summary>
        /// Mirrors the notice icon's visibility; Open hides it again.
        /// </summary>
        public bool Notification
        {
            get { return noticeIcon.enabled; }
            set { noticeIcon.enabled = value; }
        }

        public IObservable<UserProfile> OnTapThumbnailAsObservable
        {
            get { return onTapThumbnail.AsObservable(); }
        }
        public IObservable<HistoryThumbnailController> OnTapDonationImageAsObservable
        {
            get { return onTapDonationImage.AsObservable(); }
        }

        public override BrowsStatusManager.Key BrowsKey
        {
            get
            {
                return BrowsStatusManager.Key.FriendActivities;
            }
        }

        public override void Open(Action<bool> callback)
        {
            // The cache component is added once and reused across opens; later clears empty it
            // instead of replacing it.
            if (this.texCache == null)
            {
                this.texCache = gameObject.AddComponent<TextureCache>();
                this.texCache.SetMaxCacheCount(MAX_TEX_CACHE);
            }

            // Clearing before base.Open drops any list and cached textures left from a previous
            // open and returns the scroll to the top.
            this.ClearActivityHistory(true);

            base.Open(callback);
            
            this.noticeIcon.enabled = false;
            this.searchHeader.gameObject.SetActive(true);
            this.subTitle.gameObject.SetActive(true);
            this.subTitleText.text = string.Empty;

            // Text changes keep the current filter, a sort change reloads with no filter, and a
            // filter change uses the newly chosen value; every callback restarts loading from the
            // first page.
            this.narrowingHeaderController.SetAction(
                (string inputText) => {
                    ReloadActivityHistory(inputText, this.narrowingHeaderController.Filter);
                },
                (OrderMethod sortMethod) =>
                {
                    ReloadActivityHistory(narrowingHeaderController.SearchText, UserSortButtonController.FilterMethod.None);
                },
                (UserSortButtonController.FilterMethod filterMethod) =>
                {
                    ReloadActivityHistory(narrowingHeaderController.SearchText, filterMethod);
                }
            );
            // Only the donation and gift filters and the related-at descending order are offered
            // on this tab.
            this.narrowingHeaderController.sortButtonController.SetFilterEnabled( 
                new[] {
                    UserSortButtonController.FilterMethod.Donate,
                    UserSortButtonController.FilterMethod.Gift,
                } );
            this.narrowingHeaderController.sortButtonController.SetOrderEnabled(
                new[] {
                    OrderMethod.relatedAtDesc
                });

            this.ReloadActivityHistory(narrowingHeaderController.SearchText, narrowingHeaderController.Filter);

            // Reports success at once; pages keep loading afterwards in the scroll controller's
            // coroutine.
            callback(true);
        }

        public override void Close()
        {
            // Empties both the list and the texture cache, then asks Unity to unload assets that
            // are no longer referenced.
            this.ClearActivityHistory(true);
            Resources.UnloadUnusedAssets();

            this.main.gameObject.SetActive(false);
            this.messageField.gameObject.SetActive(false);

            this.searchHeader.gameObject.SetActive(false);
            this.subTitle.gameObject.SetActive(false);

            this.scroll.gameObject.SetActive(true);
            this.narrowingHeaderController.Dispose();
            base.Close();
        }

        /// <summary>
        /// アクティビティの読み込み
        /// </summary>
        private void ReloadActivityHistory(string keyword, UserSortButtonController.FilterMethod filterMethod)
        {
            // Keeps the texture cache so thumbnails already fetched can be reused by the new list.
            this.ClearActivityHistory(false);

            // The new session object acts as the lifetime token for this load; once
            // ClearActivityHistory destroys it, the loading coroutine stops.
            this.pageSession = new GameObject("ActivityHistorySession");
            this.activityScrollController = this.scroll.gameObject.AddComponent<ActivityHistoryScrollController>();

            this.main.gameObject.SetActive(true);

            // Keywords shorter than two characters are not sent: "a" becomes null and loads the
            // unfiltered list, while "ab" is passed as is.
            string keywordParam = !String.IsNullOrEmpty(keyword) && 2 <= keyword.Length ? keyword : null;
            
            string filterParam;
            // Maps the header filter to the API's filter string; None and unknown values both send
            // no filter, the latter with a warning.
            switch (filterMethod)
            {
                case UserSortButtonController.FilterMethod.Donate:
                    filterParam = "donation";
                    break;
                case UserSortButtonController.FilterMethod.Gift:
                    filterParam = "gift";
                    break;
                case UserSortButtonController.FilterMethod.None:
                    filterParam = null;
                    break;
                default:
                    filterParam = null;
                    Debug.LogWarning("unknown filter method:" + filterMethod);
                    break;

            }

            this.activityScrollController.StartLoadHistory(this.texCache, this.pageSession, this.thumbnailPrefab, keywordParam, filterParam,
                this.onTapThumbnail, this.onTapDonationImage);
        }

        /// <summary>
        /// Tears down the current load; isClearCache also empties the texture cache, which Open and
        /// Close request but a reload does not.
        /// </summary>
        private void ClearActivityHistory(bool isClearCache)
        {
            if (this.pageSession != null)
            {
                Destroy(this.pageSession);
                this.pageSession = null;
            }

            if (this.activityScrollController != null)
            {
                this.activityScrollController.ClearAll();
                // Destroying the component also runs its OnDestroy, which clears its list a second
                // time.
                Destroy(this.activityScrollController);
                this.activityScrollController = null;
            }

            if (isClearCache)
            {
                this.texCache.ClearAll();
            }

            // A value of 1 places the view at the top, so a new list starts from its first entry.
            this.scroll.verticalNormalizedPosition = 1.0f;
        }

        public override void Refresh()
        {
            // Before the first reload creates a scroll controller there is nothing to refresh.
            if (this.activityScrollController != null)
            {
                this.activityScrollController.Refresh();
            }
        }
    }
}

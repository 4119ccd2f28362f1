/*
 * The friend list page. Each reload replaces the session object and adds a new
 * FriendListScrollController to the scroll view. That controller loads friends for the current
 * search text and sort order and reports back once, so the count and the empty message can be set.
 * The narrowing header triggers a reload when the text or the order changes, and taps from each
 * cell are forwarded into this page's subjects. Thumbnails use the base class's texture cache,
 * which survives reloads but is cleared on open and close.
 */
namespace Selririx.Pocoran.Controllers.Friend
{
    using Selririx.Pocoran.Controller;
    using Selririx.Pocoran.Dao;
    using Selririx.Pocoran.Manager;
    using Selririx.Pocoran.Model;
    using Selririx.Pocoran.Models;
    using Selririx.Pocoran.Utils;
    using System;
    using UniRx;
    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>
    /// 友だち一覧のページ. 検索・並び替えをして友だちのサムネイルを並べる
    /// </summary>
    public class FriendListPageController : BaseThumbnailScrollPageController
    {
        public RectTransform header;
        public RectTransform searchHeader;
        public Text friendCountText;
        public NarrowingHeaderController narrowingHeaderController;

        public Image noticeIcon;
        public FriendThumbnailController thumbnailPrefab;

        /// <summary>
        /// Replaced on every reload; it also identifies callbacks that come from an older reload.
        /// </summary>
        private FriendListScrollController friendScrollController;

        private readonly Subject<OtherUserInformation> onTapThumbnail = new Subject<OtherUserInformation>();
        private readonly Subject<UserProfile> onTapVisitButton = new Subject<UserProfile>();
        private readonly Subject<PhotonRoom> onTapWarpButton = new Subject<PhotonRoom>();

        public bool Notification
        {
            get { return noticeIcon.enabled; }
            set { noticeIcon.enabled = value; }
        }

        public IObservable<OtherUserInformation> OnTapThumbnailAsObservable { get { return onTapThumbnail.AsObservable(); } }
        public IObservable<UserProfile> OnTapVisitButtonAsObservable { get { return onTapVisitButton.AsObservable(); } }
        public IObservable<PhotonRoom> OnTapWarpButtonAsObservable { get { return onTapWarpButton.AsObservable(); } }

        public override BrowsStatusManager.Key BrowsKey
        {
            get { return BrowsStatusManager.Key.Friend; }
        }

        public override void Open(Action<bool> callback)
        {
            // The cache must exist before ReloadFriendList passes it to the scroll controller.
            this.PrepareTexCache();
            this.Clear(true);

            base.Open(callback);

            this.noticeIcon.enabled = false;
            this.searchHeader.gameObject.SetActive(true);
            // Each change reloads with the new value plus the header's other current value, so the
            // text and the order always go together.
            this.narrowingHeaderController.SetAction(
                (string inputText) => ReloadFriendList(inputText, narrowingHeaderController.Order),
                (OrderMethod order) => ReloadFriendList(narrowingHeaderController.SearchText, order));
            // Only these three orders are offered on this page.
            this.narrowingHeaderController.sortButtonController.SetOrderEnabled(
                new[] { OrderMethod.relatedAtDesc, OrderMethod.relatedAtAsc, OrderMethod.name });

            this.ReloadFriendList(narrowingHeaderController.SearchText, narrowingHeaderController.Order);
            // The callback reports success at once, before the friends have arrived.
            callback(true);
        }

        public override void Close()
        {
            this.Clear(true);
            // Runs after Clear has dropped the list and the cache, so assets they no longer
            // reference can be unloaded.
            Resources.UnloadUnusedAssets();

            this.main.gameObject.SetActive(false);
            this.messageField.gameObject.SetActive(false);
            this.searchHeader.gameObject.SetActive(false);
            this.narrowingHeaderController.Dispose();
            base.Close();
        }

        public override void Refresh()
        {
            this.ReloadFriendList(narrowingHeaderController.SearchText, narrowingHeaderController.Order);
        }

        /// <summary>
        /// 友だち一覧の読み込み
        /// </summary>
        private void ReloadFriendList(string keyword, OrderMethod order)
        {
            // false keeps the cached thumbnails, so images already downloaded are reused after a
            // search or sort change.
            this.Clear(false);

            this.pageSession = new GameObject("FriendListSession");
            this.friendScrollController = this.scroll.gameObject.AddComponent<FriendListScrollController>();
            this.friendScrollController.Initialize(this.texCache, this.pageSession, cell => {
                cell.OnTapThumbnailAsObservable.Subscribe(onTapThumbnail).AddTo(cell.gameObject);
                cell.OnTapVisitButtonAsObservable.Subscribe(onTapVisitButton).AddTo(cell.gameObject);
                cell.OnTapWarpButtonAsObservable.Subscribe(onTapWarpButton).AddTo(cell.gameObject);
            }, this.thumbnailPrefab, this.thumbnailHeight);

            this.main.gameObject.SetActive(true);
            this.messageField.gameObject.SetActive(false);

            // Keywords shorter than two characters count as no keyword: "a" lists all friends,
            // while "ab" filters them.
            string keywordParam = !string.IsNullOrEmpty(keyword) && 2 <= keyword.Length ? keyword : null;
            // Captured so the completion handler can tell whether this load is still the current
            // one.
            var scrollController = this.friendScrollController;
            scrollController.StartLoadFriend(keywordParam, order, _ => {
                // A newer reload or Close has replaced or removed the controller, so this late
                // result is ignored.
                if (scrollController != this.friendScrollController)
                {
                    return;
                }
                bool found = scrollController.TotalFriends > 0;
                this.friendCountText.text = scrollController.TotalFriends.ToString();
                this.messageField.gameObject.SetActive(!found);
                // The empty message depends on whether a search was applied: no keyword gives the
                // no-friends text, and a keyword gives the no-match text.
                this.message.text = found ? string.Empty
                    : (keywordParam == null ? "友だちはまだいません。" : "該当する友だちはいません。");
            });
        }

        protected override void ClearList()
        {
            if (this.friendScrollController != null)
            {
                // ClearAll runs before the component is destroyed. The field is then set to null
                // so stale callbacks fail the check in ReloadFriendList.
                this.friendScrollController.ClearAll();
                Destroy(this.friendScrollController);
                this.friendScrollController = null;
            }
        }
    }
}

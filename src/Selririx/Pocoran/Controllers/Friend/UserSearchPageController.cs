/*
 * The user search page, which shows either recommended users or keyword results. Each Load clears
 * the previous list, makes a new session object and a UserThumbnailListController on the scroll
 * view, and starts the matching load. The first-load handler sets the empty message only if its
 * controller is still current. kindOfSearch remembers which list is shown, so ReOpen and Refresh
 * reload it with the search field's text, and taps from each cell are forwarded into this page's
 * subjects.
 */
namespace Selririx.Pocoran.Controllers.Friend
{
    using Selririx.Pocoran.Controller;
    using Selririx.Pocoran.Model;
    using Selririx.Pocoran.Models;
    using Selririx.Pocoran.Utils;
    using System;
    using UniRx;
    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>
    /// ユーザーさがすのページ. おすすめのユーザー、またはキーワードで探したユーザーを並べる
    /// </summary>
    public class UserSearchPageController : BaseThumbnailScrollPageController
    {
        public const string KindRecommend = "recommend";
        public const string KindSearch = "search";

        public InputField searchField;
        public Text subTitleText;

        public UserThumbnailController thumbnailPrefab;

        /// <summary>表示中の種類 (recommend / search)</summary>
        public string kindOfSearch = KindRecommend;

        private UserThumbnailListController listController;

        private readonly Subject<UserProfile> onTapThumbnail = new Subject<UserProfile>();
        private readonly Subject<UserProfile> onTapVisitButton = new Subject<UserProfile>();
        private readonly Subject<UserSearchResult> onTapRequestButton = new Subject<UserSearchResult>();

        public IObservable<UserProfile> OnTapThumbnailAsObservable { get { return onTapThumbnail.AsObservable(); } }
        public IObservable<UserProfile> OnTapVisitButtonAsObservable { get { return onTapVisitButton.AsObservable(); } }
        public IObservable<UserSearchResult> OnTapRequestButtonAsObservable { get { return onTapRequestButton.AsObservable(); } }

        public override void Open(Action<bool> callback)
        {
            // The cache has to exist before Load passes it to the list controller.
            this.PrepareTexCache();
            base.Open(callback);

            this.searchField.text = string.Empty;
            // Removing all listeners first keeps repeated opens from adding Search more than once.
            this.searchField.onEndEdit.RemoveAllListeners();
            this.searchField.onEndEdit.AddListener(Search);
            this.Load(KindRecommend, null);
            // Reports success at once; the list loads after this returns.
            callback(true);
        }

        public override void Close()
        {
            this.Clear(true);
            this.searchField.onEndEdit.RemoveAllListeners();
            this.main.gameObject.SetActive(false);
            this.messageField.gameObject.SetActive(false);
            base.Close();
        }

        public override void ReOpen(Action<bool> callback)
        {
            // 申請の後は今の検索のまま読み直す
            this.Load(this.kindOfSearch, this.searchField.text);
            callback(true);
        }

        public override void Refresh()
        {
            // For recommendations the field text is passed but not used, since Load sends the
            // keyword only for a search.
            this.Load(this.kindOfSearch, this.searchField.text);
        }

        /// <summary>
        /// 2文字以上ならキーワードで探し、空ならおすすめに戻す
        /// </summary>
        private void Search(string keyword)
        {
            if (string.IsNullOrEmpty(keyword))
            {
                // Clearing the field returns to recommendations.
                this.Load(KindRecommend, null);
            }
            else if (keyword.Length >= 2)
            {
                // Reached only with two or more characters; a one-character entry such as "a"
                // leaves the current list unchanged.
                this.Load(KindSearch, keyword);
            }
        }

        private void Load(string kind, string keyword)
        {
            // false keeps the thumbnail cache across searches; on this page only Close clears it.
            this.Clear(false);
            this.kindOfSearch = kind;

            this.pageSession = new GameObject("UserSearchSession");
            this.listController = this.scroll.gameObject.AddComponent<UserThumbnailListController>();
            this.listController.Initialize(this.texCache, this.pageSession, cell => {
                cell.OnTapThumbnailAsObservable.Subscribe(onTapThumbnail).AddTo(cell.gameObject);
                cell.OnTapVisitButtonAsObservable.Subscribe(onTapVisitButton).AddTo(cell.gameObject);
                cell.OnTapRequestButtonAsObservable.Subscribe(onTapRequestButton).AddTo(cell.gameObject);
            }, this.thumbnailPrefab, this.thumbnailHeight);

            this.main.gameObject.SetActive(true);
            this.messageField.gameObject.SetActive(false);
            this.subTitleText.text = kind == KindSearch ? "けんさく結果" : "おすすめのユーザー";

            // Captured so the handler below can tell whether a newer Load or Close has replaced
            // it.
            var controller = this.listController;
            Action<int> onFirstLoaded = count => {
                if (controller != this.listController)
                {
                    return;
                }
                // count is what the first load returned; 0 shows the no-match message for both
                // recommendations and searches.
                this.messageField.gameObject.SetActive(count == 0);
                this.message.text = count == 0 ? "該当するユーザーはいません。" : string.Empty;
            };
            if (kind == KindSearch)
            {
                controller.StartLoadUserSearch(keyword, onFirstLoaded);
            }
            else
            {
                controller.StartLoadRecommend(onFirstLoaded);
            }
        }

        protected override void ClearList()
        {
            if (this.listController != null)
            {
                // The list is cleared before the component is destroyed, and the field is set to
                // null so pending handlers fail their controller check.
                this.listController.ClearAll();
                Destroy(this.listController);
                this.listController = null;
            }
        }
    }
}

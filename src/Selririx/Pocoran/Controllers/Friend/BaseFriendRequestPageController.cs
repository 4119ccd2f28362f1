/*
 * Shared flow for the received and sent friend-request pages. Load clears the old cells and asks
 * the subclass's GetList for the requests. OnLoaded then sees the result, and SetList either shows
 * EmptyMessage or builds one cell per request through CreateCell. loadCount is a generation number
 * shared by Load and Close, so a response that arrives after a newer Load, or after Close, is
 * dropped.
 */
namespace Selririx.Pocoran.Controllers.Friend
{
    using Selririx.Pocoran.Dao;
    using Selririx.Pocoran.Model;
    using System;
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>
    /// 友だち申請のページ(届いた・送った)の共通部分. 申請のユーザーを読み込んで並べる
    /// </summary>
    public abstract class BaseFriendRequestPageController : TabSwitchContentsController
    {
        public RectTransform main;
        public RectTransform messageField;
        public Text message;
        public ScrollRect scroll;

        protected readonly FriendRequestDao friendRequestDao = new FriendRequestDao();
        /// <summary>
        /// Every cell built by CreateCell is kept here so ClearCells can destroy its GameObject on
        /// reload or close.
        /// </summary>
        private readonly List<Component> cells = new List<Component>();
        private int loadCount;

        /// <summary>申請がない時の本文</summary>
        protected abstract string EmptyMessage { get; }

        /// <summary>申請の一覧を読み込む</summary>
        protected abstract void GetList(Action<ProfileWithThumbnail[]> onNext, Action<Exception> onError);

        /// <summary>申請1件のサムネイルを作って一覧に置く</summary>
        protected abstract Component CreateCell(ProfileWithThumbnail profileWithThumbnail);

        /// <summary>読み込んだ一覧を並べる前に呼ぶ</summary>
        protected virtual void OnLoaded(ProfileWithThumbnail[] list)
        {
        }

        public override void Close()
        {
            // Bumping the count makes any request still in flight be ignored when it returns, so
            // no cells appear on a closed page.
            this.loadCount++;
            this.ClearCells();
            this.main.gameObject.SetActive(false);
            this.messageField.gameObject.SetActive(false);
            base.Close();
        }

        public override void Refresh()
        {
            this.Load(null);
        }

        protected void Load(Action<bool> callback)
        {
            // Example: two quick Loads take counts 1 and 2. When the first response arrives, its
            // count 1 no longer equals loadCount 2, so it is discarded.
            var count = ++this.loadCount;
            this.ClearCells();
            this.main.gameObject.SetActive(true);
            this.messageField.gameObject.SetActive(false);
            this.GetList(list => {
                if (count != this.loadCount)
                {
                    return;
                }
                this.OnLoaded(list);
                this.SetList(list);
                if (callback != null) { callback(true); }
            }, ex => {
                if (count != this.loadCount)
                {
                    return;
                }
                // An error is shown the same way as an empty list, with EmptyMessage, and OnLoaded
                // is not called.
                this.SetList(null);
                if (callback != null) { callback(false); }
            });
        }

        private void SetList(ProfileWithThumbnail[] list)
        {
            var isEmpty = list == null || list.Length == 0;
            this.messageField.gameObject.SetActive(isEmpty);
            this.message.text = isEmpty ? this.EmptyMessage : string.Empty;
            if (isEmpty)
            {
                return;
            }
            foreach (var profileWithThumbnail in list)
            {
                this.cells.Add(this.CreateCell(profileWithThumbnail));
            }
            // 1.0 is the top of a vertical ScrollRect, so a new list starts at its first cell.
            this.scroll.verticalNormalizedPosition = 1.0f;
        }

        private void ClearCells()
        {
            foreach (var cell in this.cells)
            {
                // Skips cells whose objects were already destroyed, which Unity reports as null.
                if (cell != null)
                {
                    Destroy(cell.gameObject);
                }
            }
            this.cells.Clear();
        }
    }
}

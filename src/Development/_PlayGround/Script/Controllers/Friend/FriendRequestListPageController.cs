namespace Selririx.Pocoran.Controllers.Friend
{
    using Selririx.Pocoran.Controller;
    using Selririx.Pocoran.Dao;
    using Selririx.Pocoran.Model;
    using Selririx.Pocoran.Models;
    using System;
    using System.Collections.Generic;
    using UniRx;
    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>
    /// 送った友だち申請のページ. 申請中のユーザーを並べ、取り消しや訪問を知らせる
    /// </summary>
    public class FriendRequestListPageController : TabSwitchContentsController
    {
        public RectTransform main;
        public RectTransform messageField;
        public Text message;
        public ScrollRect scroll;
        public FriendRequestThumbnailController thumbnailPrefab;

        private readonly FriendRequestDao friendRequestDao = new FriendRequestDao();
        private readonly List<FriendRequestThumbnailController> cells = new List<FriendRequestThumbnailController>();
        private int loadCount;

        private readonly Subject<UserProfile> onTapThumbnail = new Subject<UserProfile>();
        private readonly Subject<UserProfile> onTapVisitButton = new Subject<UserProfile>();
        private readonly Subject<ProfileWithThumbnail> onTapCancelButton = new Subject<ProfileWithThumbnail>();

        public IObservable<UserProfile> OnTapThumbnailAsObservable { get { return onTapThumbnail.AsObservable(); } }
        public IObservable<UserProfile> OnTapVisitButtonAsObservable { get { return onTapVisitButton.AsObservable(); } }
        public IObservable<ProfileWithThumbnail> OnTapCancelButtonAsObservable { get { return onTapCancelButton.AsObservable(); } }

        public override void Open(Action<bool> callback)
        {
            base.Open(callback);
            this.Load(callback);
        }

        public override void Close()
        {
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

        private void Load(Action<bool> callback)
        {
            var count = ++this.loadCount;
            this.ClearCells();
            this.main.gameObject.SetActive(true);
            this.messageField.gameObject.SetActive(false);
            this.friendRequestDao.GetFriendRequestList(list => {
                if (count != this.loadCount)
                {
                    return;
                }
                this.SetList(list);
                if (callback != null) { callback(true); }
            }, ex => {
                if (count != this.loadCount)
                {
                    return;
                }
                this.SetList(null);
                if (callback != null) { callback(false); }
            });
        }

        private void SetList(ProfileWithThumbnail[] list)
        {
            var isEmpty = list == null || list.Length == 0;
            this.messageField.gameObject.SetActive(isEmpty);
            this.message.text = isEmpty ? "申請中の友だちはいません。" : string.Empty;
            if (isEmpty)
            {
                return;
            }
            foreach (var profileWithThumbnail in list)
            {
                var cell = Instantiate(this.thumbnailPrefab);
                cell.transform.SetParent(this.scroll.content, false);
                cell.SetInfos(profileWithThumbnail);
                cell.OnTapThumbnailAsObservable.Subscribe(onTapThumbnail).AddTo(cell.gameObject);
                cell.OnTapVisitButtonAsObservable.Subscribe(onTapVisitButton).AddTo(cell.gameObject);
                cell.OnTapCancelButtonAsObservable.Subscribe(onTapCancelButton).AddTo(cell.gameObject);
                this.cells.Add(cell);
            }
            this.scroll.verticalNormalizedPosition = 1.0f;
        }

        private void ClearCells()
        {
            foreach (var cell in this.cells)
            {
                if (cell != null)
                {
                    Destroy(cell.gameObject);
                }
            }
            this.cells.Clear();
        }
    }
}

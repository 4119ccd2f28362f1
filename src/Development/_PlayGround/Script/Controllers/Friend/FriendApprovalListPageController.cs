namespace Selririx.Pocoran.Controllers.Friend
{
    using Selririx.Framework;
    using Selririx.Pocoran.Controller;
    using Selririx.Pocoran.Dao;
    using Selririx.Pocoran.Manager;
    using Selririx.Pocoran.Model;
    using Selririx.Pocoran.Models;
    using Selririx.Pocoran.Utils;
    using System;
    using System.Collections.Generic;
    using UniRx;
    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>
    /// 届いた友だち申請のページ. 申請してきたユーザーを並べ、承認・拒否を知らせる
    /// </summary>
    public class FriendApprovalListPageController : TabSwitchContentsController
    {
        /// <summary>届いた申請としてローカルDBに残す時の種類</summary>
        public const string Kind = "approv";

        public RectTransform main;
        public RectTransform messageField;
        public Text message;
        public Image noticeIcon;
        public ScrollRect scroll;
        public FriendApprovalThumbnailController thumbnailPrefab;

        private readonly FriendRequestDao friendRequestDao = new FriendRequestDao();
        private readonly List<FriendApprovalThumbnailController> cells = new List<FriendApprovalThumbnailController>();
        private int loadCount;

        private readonly Subject<UserProfile> onTapThumbnail = new Subject<UserProfile>();
        private readonly Subject<ProfileWithThumbnail> onTapApprovalButton = new Subject<ProfileWithThumbnail>();
        private readonly Subject<ProfileWithThumbnail> onTapRefuseButton = new Subject<ProfileWithThumbnail>();

        public bool Notification
        {
            get { return noticeIcon.enabled; }
            set { noticeIcon.enabled = value; }
        }

        public IObservable<UserProfile> OnTapThumbnailAsObservable { get { return onTapThumbnail.AsObservable(); } }
        public IObservable<ProfileWithThumbnail> OnTapApprovalButtonAsObservable { get { return onTapApprovalButton.AsObservable(); } }
        public IObservable<ProfileWithThumbnail> OnTapRefuseButtonAsObservable { get { return onTapRefuseButton.AsObservable(); } }

        public override BrowsStatusManager.Key BrowsKey
        {
            get { return BrowsStatusManager.Key.FriendReceived; }
        }

        public override void Open(Action<bool> callback)
        {
            base.Open(callback);
            this.noticeIcon.enabled = false;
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
            this.friendRequestDao.GetRecievedFriendRequestList(list => {
                if (count != this.loadCount)
                {
                    return;
                }
                this.SaveReceived(list);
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

        /// <summary>
        /// 届いた申請をローカルDBに残す (お知らせ印の判定に使う)
        /// </summary>
        private void SaveReceived(ProfileWithThumbnail[] list)
        {
            var rdb = ApplicationMonoBehaviour<Rdb>.Instance;
            foreach (var old in rdb.GetDataSync<ProfileWithThumbnail>().FindAll(x => x.kind == Kind))
            {
                rdb.Delete<ProfileWithThumbnail>(old.userAccountId);
            }
            if (list == null)
            {
                return;
            }
            foreach (var profileWithThumbnail in list)
            {
                profileWithThumbnail.kind = Kind;
                rdb.RegistrationDataAtLocalDB(profileWithThumbnail, true);
            }
        }

        private void SetList(ProfileWithThumbnail[] list)
        {
            var isEmpty = list == null || list.Length == 0;
            this.messageField.gameObject.SetActive(isEmpty);
            this.message.text = isEmpty ? "届いている友だち申請はありません。" : string.Empty;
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
                cell.OnTapApprovalButtonAsObservable.Subscribe(onTapApprovalButton).AddTo(cell.gameObject);
                cell.OnTapRefuseButtonAsObservable.Subscribe(onTapRefuseButton).AddTo(cell.gameObject);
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

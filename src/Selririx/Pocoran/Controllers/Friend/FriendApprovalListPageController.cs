/*
 * The received friend requests page. It supplies the received-request list from friendRequestDao,
 * mirrors every loaded request into the local Rdb under kind Kind, and builds one
 * FriendApprovalThumbnailController per request. Taps on a cell's thumbnail, approve and refuse
 * buttons are forwarded into this page's subjects, so a listener subscribes once here rather than
 * once per cell.
 */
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
    public class FriendApprovalListPageController : BaseFriendRequestPageController
    {
        /// <summary>届いた申請としてローカルDBに残す時の種類</summary>
        public const string Kind = "approv";

        public Image noticeIcon;
        public FriendApprovalThumbnailController thumbnailPrefab;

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
            // Opening the page hides the notice icon. The callback is passed to Load, which calls
            // it with true on success and false on error.
            this.noticeIcon.enabled = false;
            this.Load(callback);
        }

        protected override string EmptyMessage
        {
            get { return "届いている友だち申請はありません。"; }
        }

        protected override void GetList(Action<ProfileWithThumbnail[]> onNext, Action<Exception> onError)
        {
            this.friendRequestDao.GetRecievedFriendRequestList(onNext, onError);
        }

        /// <summary>
        /// 届いた申請をローカルDBに残す (お知らせ印の判定に使う)
        /// </summary>
        protected override void OnLoaded(ProfileWithThumbnail[] list)
        {
            var rdb = ApplicationMonoBehaviour<Rdb>.Instance;
            // All earlier rows of this kind are deleted first, so withdrawn requests do not
            // linger; rows of other kinds are left alone.
            foreach (var old in rdb.GetDataSync<ProfileWithThumbnail>().FindAll(x => x.kind == Kind))
            {
                rdb.Delete<ProfileWithThumbnail>(old.userAccountId);
            }
            // A null list leaves the local DB with no received requests. After a load error this
            // method is not called, so the old rows stay.
            if (list == null)
            {
                return;
            }
            foreach (var profileWithThumbnail in list)
            {
                // The kind is set on the loaded object before it is stored, so the next load's
                // FindAll picks it up again.
                profileWithThumbnail.kind = Kind;
                rdb.RegistrationDataAtLocalDB(profileWithThumbnail, true);
            }
        }

        protected override Component CreateCell(ProfileWithThumbnail profileWithThumbnail)
        {
            var cell = Instantiate(this.thumbnailPrefab);
            cell.transform.SetParent(this.scroll.content, false);
            cell.SetInfos(profileWithThumbnail);
            // AddTo ties each subscription to the cell's GameObject, so destroying the cell in
            // ClearCells ends its forwarding.
            cell.OnTapThumbnailAsObservable.Subscribe(onTapThumbnail).AddTo(cell.gameObject);
            cell.OnTapApprovalButtonAsObservable.Subscribe(onTapApprovalButton).AddTo(cell.gameObject);
            cell.OnTapRefuseButtonAsObservable.Subscribe(onTapRefuseButton).AddTo(cell.gameObject);
            return cell;
        }
    }
}

/*
 * The sent friend requests page. It supplies only the sent-request list from friendRequestDao, the
 * empty text and the cell factory; the base class handles loading, stale results and clearing.
 * Each FriendRequestThumbnailController cell forwards thumbnail, visit and cancel taps into this
 * page's subjects.
 */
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
    public class FriendRequestListPageController : BaseFriendRequestPageController
    {
        public FriendRequestThumbnailController thumbnailPrefab;

        private readonly Subject<UserProfile> onTapThumbnail = new Subject<UserProfile>();
        private readonly Subject<UserProfile> onTapVisitButton = new Subject<UserProfile>();
        private readonly Subject<ProfileWithThumbnail> onTapCancelButton = new Subject<ProfileWithThumbnail>();

        public IObservable<UserProfile> OnTapThumbnailAsObservable { get { return onTapThumbnail.AsObservable(); } }
        public IObservable<UserProfile> OnTapVisitButtonAsObservable { get { return onTapVisitButton.AsObservable(); } }
        public IObservable<ProfileWithThumbnail> OnTapCancelButtonAsObservable { get { return onTapCancelButton.AsObservable(); } }

        public override void Open(Action<bool> callback)
        {
            base.Open(callback);
            // The callback goes to Load, which calls it with true on success and false on error.
            this.Load(callback);
        }

        protected override string EmptyMessage
        {
            get { return "申請中の友だちはいません。"; }
        }

        protected override void GetList(Action<ProfileWithThumbnail[]> onNext, Action<Exception> onError)
        {
            this.friendRequestDao.GetFriendRequestList(onNext, onError);
        }

        protected override Component CreateCell(ProfileWithThumbnail profileWithThumbnail)
        {
            var cell = Instantiate(this.thumbnailPrefab);
            // worldPositionStays false keeps the prefab's local layout inside the scroll content.
            cell.transform.SetParent(this.scroll.content, false);
            cell.SetInfos(profileWithThumbnail);
            // Subscriptions are tied to the cell's GameObject, so they end when the base class
            // destroys the cell.
            cell.OnTapThumbnailAsObservable.Subscribe(onTapThumbnail).AddTo(cell.gameObject);
            cell.OnTapVisitButtonAsObservable.Subscribe(onTapVisitButton).AddTo(cell.gameObject);
            cell.OnTapCancelButtonAsObservable.Subscribe(onTapCancelButton).AddTo(cell.gameObject);
            return cell;
        }
    }
}

/*
 * Fetches friend request lists with an authorized GET and chooses sent or received through a type
 * query value. FriendRequestType holds the path suffixes for the request actions.
 */
using System;
using Selririx.Pocoran.Common;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Dao;

namespace Selririx.Pocoran.Dao
{
    public class FriendRequestDao : DaoBase<ProfileWithThumbnail[]>
    {
        protected override string ApiEndpointUrl
        {
            get
            {
                // The query is part of the template, so formatting it with TYPE_SENT gives
                // .../friends/requests?type=sent.
                return "/api/users/@me/friends/requests" + "?type={0}";
            }
        }
        private string ApiEndPointPostUrl
        {
            get
            {
                return GlobalSettings.ApiEndPointUrl + "/api/users/@me/friends/{0}";
            }
        }
        private static readonly string TYPE_SENT = "sent";
        private static readonly string TYPE_RECEIVED = "received";

        public override bool IsDummy
        {
            get
            {
                return false;
            }
        }

        protected override bool IsGetMethod
        {
            get
            {
                return true;
            }
        }

        public override bool ReqireAuthorization
        {
            get { return true; }
        }

        public void GetFriendRequestList(Action<ProfileWithThumbnail[]> onNext, Action<Exception> onError)
        {
            // No parameters and no completion callbacks are passed; the type value travels only in
            // the query string.
            Download(string.Format(GetUrl(), TYPE_SENT), null, onNext, onError, null, null);
        }
        public void GetRecievedFriendRequestList(Action<ProfileWithThumbnail[]> onNext, Action<Exception> onError)
        {
            // Same request, formatted with the received type.
            Download(string.Format(GetUrl(), TYPE_RECEIVED), null, onNext, onError, null, null);
        }

    }

    public static class FriendRequestType
    {
        /** 申請一覧 */
        public static readonly string REQUEST = "";
        /** 申請のキャンセル */
        public static readonly string CANCEL = "/cancel";
        /** 申請の承認 */
        public static readonly string APPROVE = "/approve";
        /** 申請の拒否 */
        public static readonly string REFUSE = "/refuse";
        /** フレンド解除 */
        public static readonly string REMOVE = "/remove";
    }
}

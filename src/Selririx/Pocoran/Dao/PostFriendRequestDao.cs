/*
 * Sends friend actions for another user to a path made of "/api/users/@me/friends/", the user id
 * and an optional suffix taken from FriendRequestType. Each public method first writes addString
 * and then calls Download with an empty form. ApiEndpointUrl reads that field, so the field must
 * be set before each download. Only SendRequest uses the bare id; the other methods append their
 * suffix directly, with no separator added here.
 */
using Selririx.Pocoran.Common;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Model;
using System;
using System.Collections.Generic;

namespace Selririx.Pocoran.Dao
{
    public class PostFriendRequestDao : DaoBase<BlankResponse>
    {
        /// <summary>
        /// Holds the path tail from the most recent call, which is shared by all five actions on
        /// this instance.
        /// </summary>
        private string addString;

        protected override string ApiEndpointUrl
        {
            get
            {
                return "/api/users/@me/friends/" + addString;
            }
        }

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
                return false;
            }
        }

        public override bool ReqireAuthorization
        {
            get
            {
                return true;
            }
        }

        public void SendRequest(long userId, Action<BlankResponse> onSuccess, Action<Exception> onError)
        {
            Dictionary<string, string> postData = new Dictionary<string, string>();
            // With no suffix, the path ends in the user id itself, for example ".../friends/7".
            addString = userId.ToString();
            Download(postData, onSuccess, onError);
        }

        public void CancelRequest(long userId, Action<BlankResponse> onSuccess, Action<Exception> onError)
        {
            Dictionary<string, string> postData = new Dictionary<string, string>();
            // The suffix is concatenated straight after the id, so any separator has to be part of
            // the FriendRequestType constant.
            addString = userId.ToString() + FriendRequestType.CANCEL;
            Download(postData, onSuccess, onError);
        }

        public void Approve(long userId, Action<BlankResponse> onSuccess, Action<Exception> onError)
        {
            Dictionary<string, string> postData = new Dictionary<string, string>();
            addString = userId.ToString() + FriendRequestType.APPROVE;
            Download(postData, onSuccess, onError);
        }

        public void Refuse(long userId, Action<BlankResponse> onSuccess, Action<Exception> onError)
        {
            Dictionary<string, string> postData = new Dictionary<string, string>();
            addString = userId.ToString() + FriendRequestType.REFUSE;
            Download(postData, onSuccess, onError);
        }

        public void Remove(long userId, Action<BlankResponse> onSuccess, Action<Exception> onError)
        {
            Dictionary<string, string> postData = new Dictionary<string, string>();
            addString = userId.ToString() + FriendRequestType.REMOVE;
            Download(postData, onSuccess, onError);
        }
    }
}

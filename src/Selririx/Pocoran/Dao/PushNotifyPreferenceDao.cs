/*
 * Sends the user's two push-notification flags, game and friend, as form fields holding "true" or
 * "false". The call takes no caller callbacks: success only writes a log line. In dummy mode
 * nothing is sent at all. Unlike the subscribe call, this one asks for the retry popup.
 */
using Selririx.Pocoran.Common;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Utils;
using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;

namespace Selririx.Pocoran.Dao
{
    public class PushNotifyPreferenceDao : DaoBase<BlankResponse>
    {
        protected override string ApiEndpointUrl
        {
            get
            {
                return "/api/users/@me/push-notify/preference";
            }
        }

        protected override bool IsGetMethod
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Returns true, so this request opts into the retry popup, unlike PushNotifySubscribeDao.
        /// </summary>
        protected override bool IsShowRetryPopup
        {
            get
            {
                return true;
            }
        }

        public override bool ReqireAuthorization
        {
            get
            {
                return true;
            }
        }

        public void Request(bool game, bool friend)
        {
            var postData = new Dictionary<string, string>();
            // bool.ToString gives "True" or "False", and ToLower turns that into "true" or
            // "false".
            postData.Add("game", game.ToString().ToLower());
            postData.Add("friend", friend.ToString().ToLower());

            // The form is built even in dummy mode, but it is discarded when the method returns
            // early.
            if (IsDummy)
            {
                return;
            }
            else
            {
                Action<BlankResponse> onNext = delegate (BlankResponse res)
                {
                    Debug.Log("PushNotifyPreference done.");
                };

                Download(postData, onNext);
            }
        }
    }
}

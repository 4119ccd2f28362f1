/*
 * Registers the device's push token with the server as the form field "token". The token is saved
 * locally through UserSettings only inside the success callback. A failed post therefore leaves
 * whatever token was stored before. Dummy mode sends nothing and saves nothing, and the retry
 * popup is turned off.
 */
using Selririx.Pocoran.Common;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Utils;
using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;

namespace Selririx.Pocoran.Dao
{
    public class PushNotifySubscribeDao : DaoBase<BlankResponse>
    {
        protected override string ApiEndpointUrl
        {
            get
            {
                return "/api/users/@me/push-notify/subscribe";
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
        /// Returns false, so a failed token post does not interrupt the user with a retry popup.
        /// </summary>
        protected override bool IsShowRetryPopup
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

        public void Request(string deviceToken)
        {
            var postData = new Dictionary<string, string>();
            postData.Add("token", deviceToken);

            if (IsDummy)
            {
                return;
            }
            else
            {
                Action<BlankResponse> onNext = delegate (BlankResponse res)
                {
                    // Saving after the server has accepted the token keeps the local copy in line
                    // with what was registered.
                    UserSettings.SetDeviceToken(deviceToken);

                    Debug.Log("deviceToken posted.");
                };

                Download(postData, onNext);
            }
        }
    }
}

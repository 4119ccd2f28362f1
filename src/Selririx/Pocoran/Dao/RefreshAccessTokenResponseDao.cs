/*
 * Trades the stored refresh token for a new access token at the auth server's "/token/" endpoint.
 * It posts the grant_type "refresh_token" form together with the refresh token, client id and
 * client secret. Request wraps the post in an APIManager.Request, which Insert passes to
 * APIManager. RequestByApiUtil posts directly through ApiUtil and reports to callbacks, and
 * RequestByApiUtilAsObservable returns the post as an observable. All three handle success the
 * same way. They store the result through UserSettings.ReceiveRefreshToken, assign it to
 * APIManager.Instance.refreshToken and call SetStartTime on it. The two ApiUtil variants time out
 * after three seconds.
 */
using Selririx.Pocoran.Common;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Util;
using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;

namespace Selririx.Pocoran.Dao
{
    public class RefreshAccessTokenResponseDao : DaoBase<RefreshAccessTokenResponse>
    {
        protected override string ApiEndpointUrl
        {
            get
            {
                return "/token/";
            }
        }

        public override bool IsDummy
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
                // Returns false because the access token may already have expired, and this
                // request is what renews it.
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

        /// <summary>
        /// リフレッシュトークンのAPIを叩く
        /// </summary>
        /// <param name="onNext"></param>
        /// <param name="onError"></param>
        /// <param name="onCompelte"></param>
        /// <param name="term">continueを挟むためのもの</param>
        public void Request(Action<RefreshAccessTokenResponse> onNext, Action<Exception> onError, Action onCompelte, Func<bool> term = null)
        {
            var url = GlobalSettings.AuthUrl + ApiEndpointUrl;
            var postData = new Dictionary<string, string>();
            postData["grant_type"] = "refresh_token";
            // The refresh token is read from the stored access token, so GetAccessToken must
            // return a saved token here.
            postData["refresh_token"] = UserSettings.GetAccessToken().refresh_token;
            postData["client_id"] = UserSettings.GetClientId();
            postData["client_secret"] = UserSettings.GetClientSecret();

            // The request carries this DAO's Timeout, RetryCount, IsShowRetryPopup and IsDummy.
            // Its callback receives the raw response, which Execute parses before the inner lambda
            // runs.
            var request = new APIManager.Request(url, postData, false, APIManager.Method.Post, Timeout, RetryCount, IsShowRetryPopup, IsDummy, (responseData) =>
            {
                Execute(responseData, result =>
                {
                    UserSettings.ReceiveRefreshToken(result);
                    Debug.Log("access_token refreshed.");
                    // The new token is stored before SetStartTime is called on it, so its start
                    // time marks the moment it arrived.
                    APIManager.Instance.refreshToken = result;
                    APIManager.Instance.refreshToken.SetStartTime();

                    // The caller's onNext runs only after the token has been saved everywhere. A
                    // null onNext is allowed.
                    if (onNext != null)
                    {
                        onNext(result);
                    }
                });
            }, onError, onCompelte, term);

            // The request is handed to APIManager through Insert; it is not sent directly from
            // here.
            APIManager.Instance.Insert(request);
        }

        public void RequestByApiUtil(Action<RefreshAccessTokenResponse> onNext, Action<Exception> onError, Action onCompelte)
        {
            // Sends the same four fields as Request, packed into a WWWForm for ApiUtil.
            var url = GlobalSettings.AuthUrl + ApiEndpointUrl;

            WWWForm form = new WWWForm ();
            form.AddField ("grant_type", "refresh_token");
            form.AddField ("refresh_token", UserSettings.GetAccessToken().refresh_token);
            form.AddField ("client_id", UserSettings.GetClientId());
            form.AddField ("client_secret", UserSettings.GetClientSecret());

            ApiUtil.PostWWW(url, false, form)
                .Timeout(TimeSpan.FromSeconds(3))
                .Subscribe((res) => {

                    // The payload is unwrapped from the Envelope's entry before it is stored.
                    var data = JsonUtility.FromJson<Envelope<RefreshAccessTokenResponse>>(res.text);
                    var result = data.entry;

                    UserSettings.ReceiveRefreshToken(result);
                    Debug.Log("access_token refreshed.");
                    APIManager.Instance.refreshToken = result;
                    APIManager.Instance.refreshToken.SetStartTime();

                    if (onNext != null)
                    {
                        onNext(result);
                    }
                }, onError, onCompelte);
        }

        /// <summary>
        /// Takes no callbacks. The token is stored in Do as each response passes through, and the
        /// caller receives the raw WWW from the observable it subscribes to.
        /// </summary>
        public System.IObservable<WWW> RequestByApiUtilAsObservable()
        {
            var url = GlobalSettings.AuthUrl + ApiEndpointUrl;

            WWWForm form = new WWWForm ();
            form.AddField ("grant_type", "refresh_token");
            form.AddField ("refresh_token", UserSettings.GetAccessToken().refresh_token);
            form.AddField ("client_id", UserSettings.GetClientId());
            form.AddField ("client_secret", UserSettings.GetClientSecret());

            // The same three-second timeout applies as in RequestByApiUtil.
            return ApiUtil.PostWWW(url, false, form)
                .Timeout(TimeSpan.FromSeconds(3))
                .Do((res) => {

                    var data = JsonUtility.FromJson<Envelope<RefreshAccessTokenResponse>>(res.text);
                    var result = data.entry;

                    UserSettings.ReceiveRefreshToken(result);
                    Debug.Log("access_token refreshed.");
                    APIManager.Instance.refreshToken = result;
                    APIManager.Instance.refreshToken.SetStartTime();
                });
        }
    }
}

/*
 * Obtains an access token using a password grant. It posts the stored login id, password and
 * client credentials to the auth server's token path and queues the request with APIManager. On
 * success it stores the token in UserSettings and on APIManager before notifying the caller.
 */
using Selririx.Pocoran.Common;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;
using JsonFx.Json;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Selririx.Pocoran.Dao
{
	public class GetAccessTokenResponseDao : DaoBase<GetAccessTokenResponse>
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

		public void Request(Action<GetAccessTokenResponse> onNext, Action<Exception> onError, Action onCompelte, Func<bool> term = null)
		{
			// Goes to AuthUrl rather than the API base URL used by the other endpoints.
			string url = GlobalSettings.AuthUrl + this.ApiEndpointUrl;
			Dictionary<string, string> dictionary = new Dictionary<string, string>();
			dictionary["grant_type"] = "password";
			dictionary["username"] = UserSettings.GetLoginId();
			dictionary["password"] = UserSettings.GetPassword();
			dictionary["client_id"] = UserSettings.GetClientId();
			dictionary["client_secret"] = UserSettings.GetClientSecret();
			// The request is a POST that carries this instance's timeout, retry count, retry-popup
			// and dummy settings.
			APIManager.Request request = new APIManager.Request(url, dictionary, false, APIManager.Method.Post, this.Timeout, this.RetryCount, this.IsShowRetryPopup, this.IsDummy, delegate(object a)
			{
				// The base Execute receives the raw result together with this typed callback.
				this.Execute(a, delegate(GetAccessTokenResponse result)
				{
					UserSettings.ReceiveAccessToken(result);
					APIManager.Instance.getToken = result;
					// SetStartTime is called on the stored token. Both stores happen before
					// onNext, so the caller already finds the new token in UserSettings and on
					// APIManager.
					APIManager.Instance.getToken.SetStartTime();
					if (onNext != null)
					{
						onNext(result);
					}
				});
			}, onError, onCompelte, term);
			// The request is handed to APIManager's queue, and this method returns without waiting
			// for it.
			APIManager.Instance.Insert(request);
		}
	}
}

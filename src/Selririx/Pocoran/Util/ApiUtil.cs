/*
 * Sends HTTP requests directly through ObservableWWW. Relative paths become absolute URLs, and the
 * common headers are attached, plus a bearer token when asked for. The ErrorHandling variants add
 * a 30 second timeout and show a network-error alert on any failure, while the error still reaches
 * subscribers. GetApiErrorCode reads the server's error header from a failed response.
 */
using System;
using System.Collections.Generic;
using Selririx.Pocoran.Common;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Models;
using UniRx;
using UnityEngine;

namespace Selririx.Pocoran.Util
{
	/// <summary>
	/// APIManagerの列を通さずに直接APIを呼ぶ(ObservableWWW)
	/// </summary>
	public static class ApiUtil
	{
		private const float DefaultTimeout = 30f;

		private static string ToAbsoluteUrl(string url)
		{
			// Only paths starting with "/" get the endpoint prefix; full URLs pass through
			// unchanged.
			return url.StartsWith("/") ? GlobalSettings.ApiEndPointUrl + url : url;
		}

		/// <summary>
		/// 共通ヘッダ(認証付きならAuthorizationも)
		/// </summary>
		public static Dictionary<string, string> CreateHeader(bool bearer)
		{
			Dictionary<string, string> headers = APIManager.CreateCommonHeader();
			if (bearer)
			{
				// Uses the refreshed token when one is stored, otherwise the access token; with
				// neither, the request goes out without Authorization.
				var token = UserSettings.GetRefreshToken();
				if (token != null)
				{
					// Produces a value such as "Bearer abc" from token_type and access_token.
					headers["Authorization"] = string.Format("{0} {1}", token.token_type, token.access_token);
				}
			}
			return headers;
		}

		public static IObservable<WWW> GetWWW(string url, bool bearer = true, IProgress<float> progress = null)
		{
			return ObservableWWW.GetWWW(ToAbsoluteUrl(url), CreateHeader(bearer), progress);
		}

		public static IObservable<WWW> PostWWW(string url, bool bearer, WWWForm form, IProgress<float> progress = null)
		{
			// A null form is replaced by an empty one.
			return ObservableWWW.PostWWW(ToAbsoluteUrl(url), form ?? new WWWForm(), CreateHeader(bearer), progress);
		}

		/// <summary>
		/// タイムアウト付きで取得し、失敗したら通信エラーを表示する(エラーは購読側にも届く)
		/// </summary>
		public static IObservable<WWW> GetWWWErrorHandling(string url, bool bearer = true, float timeout = DefaultTimeout)
		{
			return HandleError(GetWWW(url, bearer).Timeout(TimeSpan.FromSeconds(timeout)));
		}

		public static IObservable<WWW> PostWWWErrorHandling(string url, bool bearer, WWWForm body, IProgress<float> progress = null)
		{
			return HandleError(PostWWW(url, bearer, body, progress).Timeout(TimeSpan.FromSeconds(DefaultTimeout)));
		}

		private static IObservable<WWW> HandleError(IObservable<WWW> source)
		{
			// DoOnError only adds a side effect: a timeout or HTTP error logs and alerts, then
			// still propagates as OnError.
			return source.DoOnError(error =>
			{
				Debug.LogWarning("[API] " + error);
				AlertManager.Instance.ShowAlert(AlertManager.AlertMessage.NETWORK_ERROR, false);
			});
		}

		/// <summary>
		/// サーバーが返したエラーコード(X-Colome-Error)
		/// </summary>
		public static string GetApiErrorCode(WWWErrorException error)
		{
			// Null gives an empty code instead of throwing.
			if (error == null)
			{
				return string.Empty;
			}
			return APIManager.GetHeader(error.ResponseHeaders, APIManager.ErrorHeader);
		}
	}
}

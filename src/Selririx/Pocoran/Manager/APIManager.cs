/*
 * Runs API calls one at a time through a single coroutine. AddRequest appends to a linked-list
 * queue, Insert pushes to its front, and GoCheck starts Run when idle; Run pops each Request and
 * waits for Send. Send builds the signed common headers, adds Authorization when needed, encodes
 * the form as a query or POST body, and waits on WWW with an optional timeout. A failure is sorted
 * by the X-Colome-Error header into a token refetch, a blocking error popup, or a counted retry. A
 * success passes parsed JSON to onNext, then onComplete once term holds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using JsonFx.Json;
using Selririx.Framework;
using Selririx.Pocoran.Common;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Dao;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Util;
using UniRx;
using UnityEngine;

namespace Selririx.Pocoran.Manager
{
	/// <summary>
	/// APIリクエストを順番に送る
	/// 認証付きのリクエストにはアクセストークンを付け、トークン切れは取り直してから送り直す
	/// </summary>
	public class APIManager : ApplicationMonoBehaviour<APIManager>
	{
		/// <summary>
		/// Response header the server uses to return a ClosedErrorCode name.
		/// </summary>
		public const string ErrorHeader = "X-Colome-Error";
		public const string MessageHeader = "X-Colome-Message";

		public enum Method
		{
			Get,
			Post
		}

		/// <summary>
		/// サーバーが X-Colome-Error で返すエラーコード
		/// </summary>
		public enum ClosedErrorCode
		{
			/// <summary>
			/// Send compares these names with the header text, so their spelling must match the
			/// server's codes exactly.
			/// </summary>
			maintenance,
			invalid_version,
			invalid_client,
			expired_token,
			invalid_token
		}

		/// <summary>
		/// One queued call and its retry state. tryCount counts actual sends and is checked against
		/// retryCount by OnFailed and WaitForToken.
		/// </summary>
		public class Request
		{
			public string url;
			public Dictionary<string, string> postData;
			public bool requireAuth;
			public Method method;
			public float timeout;
			public int retryCount;
			public bool isShowRetryPopup;
			public bool isDummy;
			public Action<object> onNext;
			public Action<Exception> onError;
			public Action onComplete;
			public Func<bool> term;
			public int tryCount;

			public Request(string url, Dictionary<string, string> postData, bool requireAuth, Method method, float timeout, int retryCount,
				bool isShowRetryPopup, bool isDummy, Action<object> onNext, Action<Exception> onError, Action onComplete, Func<bool> term)
			{
				this.url = url;
				// A null postData becomes an empty dictionary, so Send can read Count and
				// EncodeForm can loop without checks.
				this.postData = postData ?? new Dictionary<string, string>();
				this.requireAuth = requireAuth;
				this.method = method;
				this.timeout = timeout;
				this.retryCount = retryCount;
				this.isShowRetryPopup = isShowRetryPopup;
				this.isDummy = isDummy;
				this.onNext = onNext;
				this.onError = onError;
				this.onComplete = onComplete;
				this.term = term;
			}
		}

		public GetAccessTokenResponse getToken;
		public RefreshAccessTokenResponse refreshToken;

		/// <summary>
		/// AddRequest adds at the end; Insert and every retry add at the front, so they go out
		/// before older requests. running stays true from GoCheck until Run empties the queue.
		/// </summary>
		private readonly LinkedList<Request> queue = new LinkedList<Request>();
		private Request current;
		private bool running;

		public void AddRequest(string url, Dictionary<string, string> postData, bool requireAuth, bool isGet, float timeout, int retryCount,
			bool isShowRetryPopup, bool isDummy, Action<object> onNext, Action<Exception> onError, Action onComplete, Func<bool> term)
		{
			queue.AddLast(new Request(url, postData, requireAuth, isGet ? Method.Get : Method.Post, timeout, retryCount, isShowRetryPopup, isDummy, onNext, onError, onComplete, term));
			GoCheck();
		}

		public void InsertRequest(string url, Dictionary<string, string> postData, bool requireAuth, bool isGet, float timeout, int retryCount,
			bool isShowRetryPopup, bool isDummy, Action<object> onNext, Action<Exception> onError, Action onComplete, Func<bool> term)
		{
			Insert(new Request(url, postData, requireAuth, isGet ? Method.Get : Method.Post, timeout, retryCount, isShowRetryPopup, isDummy, onNext, onError, onComplete, term));
		}

		/// <summary>
		/// 次に送るリクエストとして割り込ませる
		/// </summary>
		public void Insert(Request request)
		{
			// Goes ahead of everything waiting, but not ahead of a request Send has already
			// started.
			queue.AddFirst(request);
			GoCheck();
		}

		public bool IsIdle()
		{
			return !running && queue.Count == 0;
		}

		public bool IsBusy()
		{
			return !IsIdle();
		}

		/// <summary>
		/// 待ちがあれば送信を始める
		/// </summary>
		public void GoCheck()
		{
			// The running flag keeps a single Run coroutine; requests added while it runs are
			// picked up by its loop.
			if (!running && queue.Count > 0)
			{
				running = true;
				StartCoroutine(Run());
			}
		}

		private IEnumerator Run()
		{
			while (queue.Count > 0)
			{
				current = queue.First.Value;
				// Removed before sending; each retry path puts the request back itself.
				queue.RemoveFirst();
				// Waiting here stops sends from overlapping; the onComplete wait that Send starts
				// is not awaited.
				yield return StartCoroutine(Send(current));
			}
			current = null;
			running = false;
		}

		private IEnumerator Send(Request request)
		{
			Dictionary<string, string> headers = CreateCommonHeader();
			if (request.requireAuth)
			{
				RefreshAccessTokenResponse token = UserSettings.GetRefreshToken();
				if (token == null)
				{
					// トークン未取得: 取得してから送り直す
					WaitForToken(request, ClosedErrorCode.invalid_token);
					yield break;
				}
				headers["Authorization"] = string.Format("{0} {1}", token.token_type, token.access_token);
			}

			string url = request.url;
			byte[] body = null;
			if (request.method == Method.Get)
			{
				if (request.postData.Count > 0)
				{
					// A GET turns the form into a query, joined with '&' if the URL already has
					// one: "/a?x=1" with {"y":"2"} gives "/a?x=1&y=2".
					url += (url.Contains("?") ? "&" : "?") + EncodeForm(request.postData);
				}
			}
			else
			{
				body = Encoding.UTF8.GetBytes(EncodeForm(request.postData));
				headers["Content-Type"] = "application/x-www-form-urlencoded";
			}
			if (request.isDummy && !url.Contains("://"))
			{
				url = "file://" + url;
			}
			if (GlobalSettings.IsStaging)
			{
				Debug.Log("[API] " + request.method + " " + url);
			}

			// Counted before each send. With retryCount 2 the sends are tryCount 1, 2 and 3, and
			// OnFailed gives up after the third.
			request.tryCount++;
			WWW www = new WWW(url, body, headers);
			float start = Time.realtimeSinceStartup;
			while (!www.isDone)
			{
				// Measured in real seconds from this send; a timeout of 0 or less waits without
				// limit. A timeout counts as retryable.
				if (request.timeout > 0 && Time.realtimeSinceStartup - start > request.timeout)
				{
					www.Dispose();
					OnFailed(request, new TimeoutException("API timeout: " + url), true);
					yield break;
				}
				yield return null;
			}

			if (!string.IsNullOrEmpty(www.error))
			{
				string errorCode = GetHeader(www.responseHeaders, ErrorHeader);
				var error = new WWWErrorException(www, www.text);
				// Token errors fetch a token and resend. The header is parsed back into the enum
				// to choose between refreshing and fetching anew.
				if (errorCode == ClosedErrorCode.expired_token.ToString() || errorCode == ClosedErrorCode.invalid_token.ToString())
				{
					WaitForToken(request, (ClosedErrorCode)Enum.Parse(typeof(ClosedErrorCode), errorCode));
				}
				else if (!string.IsNullOrEmpty(errorCode) && Enum.IsDefined(typeof(ClosedErrorCode), errorCode))
				{
					// Any other known code shows a blocking popup with the decoded
					// X-Colome-Message, or the code itself when that header is empty.
					OnClosed(request, error, DecodeMessage(GetHeader(www.responseHeaders, MessageHeader), errorCode));
				}
				else
				{
					int status = GetStatusCode(www);
					// Without a known code, only a missing status (0) or a 5xx is retried: 503
					// retries, 404 fails at once.
					OnFailed(request, error, status == 0 || status >= 500);
				}
				yield break;
			}

			object result;
			try
			{
				result = Parse(www.text);
			}
			catch (Exception e)
			{
				// A body that isn't valid JSON fails without retry.
				OnFailed(request, e, false);
				yield break;
			}
			if (request.onNext != null)
			{
				request.onNext(result);
			}
			if (request.term != null || request.onComplete != null)
			{
				// Runs in its own coroutine so that a slow term does not hold up the queue.
				StartCoroutine(Complete(request));
			}
		}

		/// <summary>
		/// 応答のJSONを読む。{"entry": ...} で包まれていれば中身を返す
		/// </summary>
		private static object Parse(string text)
		{
			// Empty or whitespace-only text gives null; {"entry":{"id":1}} gives the inner
			// {"id":1}.
			if (string.IsNullOrEmpty(text) || text.Trim().Length == 0)
			{
				return null;
			}
			object obj = JsonReader.Deserialize(text);
			var dict = obj as IDictionary<string, object>;
			if (dict != null && dict.ContainsKey("entry"))
			{
				return dict["entry"];
			}
			return obj;
		}

		private IEnumerator Complete(Request request)
		{
			if (request.term != null)
			{
				// Polled once per frame; onComplete runs only after term returns true.
				while (!request.term())
				{
					yield return null;
				}
			}
			if (request.onComplete != null)
			{
				request.onComplete();
			}
		}

		/// <summary>
		/// トークンを取り直し、成功したら元のリクエストを送り直す
		/// </summary>
		private void WaitForToken(Request request, ClosedErrorCode code)
		{
			// A token fetch is allowed while tryCount is at most retryCount + 1; with retryCount 0
			// that means up to tryCount 1.
			if (request.tryCount > request.retryCount + 1)
			{
				OnFailed(request, new Exception("API authorization failed: " + request.url), false);
				return;
			}
			// Put back at the front so it is the next request sent after the token call.
			queue.AddFirst(request);
			Action<Exception> onTokenError = e =>
			{
				// If the token call fails, the parked request is taken out of the queue and its
				// own onError receives the token error.
				queue.Remove(request);
				Fail(request, e);
			};
			// An expired token is refreshed only when an access token is stored; otherwise, and
			// for invalid_token, a new token is fetched.
			if (code == ClosedErrorCode.expired_token && UserSettings.GetAccessToken() != null)
			{
				new RefreshAccessTokenResponseDao().Request(null, onTokenError, null, null);
			}
			else
			{
				new GetAccessTokenResponseDao().Request(null, onTokenError, null, null);
			}
		}

		/// <summary>
		/// 送信失敗: 回数内なら送り直し、尽きたらリトライポップアップかエラー通知
		/// </summary>
		private void OnFailed(Request request, Exception error, bool retryable)
		{
			Debug.LogWarning("[API] failed " + request.url + " : " + error.Message);
			if (retryable && request.tryCount <= request.retryCount)
			{
				// Put at the front, so Run's loop sends it again right away.
				queue.AddFirst(request);
				return;
			}
			if (request.isShowRetryPopup)
			{
				SingletonMonoBehaviour<PopupManager>.Instance.CreateBasicPopup("通信エラーが発生しました\n再度お試しください", null,
					new BasicPopup.ButtonInfo(BasicPopup.ButtonType.CANCEL, () => Fail(request, error), true),
					new BasicPopup.ButtonInfo(BasicPopup.ButtonType.OK, () =>
					{
						// OK starts a fresh round of tries: the count resets and the request joins
						// the end of the queue.
						request.tryCount = 0;
						queue.AddLast(request);
						GoCheck();
					}, true));
				return;
			}
			Fail(request, error);
		}

		/// <summary>
		/// メンテナンス・バージョン違いなど続けられないエラー
		/// </summary>
		private void OnClosed(Request request, Exception error, string message)
		{
			// Fail runs only when the popup is closed, so onError waits for the user.
			SingletonMonoBehaviour<PopupManager>.Instance.ShowErrorPopup(message, () => Fail(request, error));
		}

		private static void Fail(Request request, Exception error)
		{
			if (request.onError != null)
			{
				request.onError(error);
			}
			else
			{
				// Without onError, the failure is only logged.
				Debug.LogError("[API] " + request.url + " : " + error);
			}
		}

		private static string EncodeForm(Dictionary<string, string> data)
		{
			var sb = new StringBuilder();
			foreach (var pair in data)
			{
				if (sb.Length > 0) sb.Append('&');
				// Keys and values are percent-encoded and null becomes empty: {"a":"x y","b":null}
				// gives "a=x%20y&b=".
				sb.Append(Uri.EscapeDataString(pair.Key)).Append('=').Append(Uri.EscapeDataString(pair.Value ?? string.Empty));
			}
			return sb.ToString();
		}

		private static string DecodeMessage(string message, string fallback)
		{
			return string.IsNullOrEmpty(message) ? fallback : Base64MessageUtils.Decode(message);
		}

		public static string GetHeader(Dictionary<string, string> headers, string name)
		{
			if (headers == null)
			{
				return string.Empty;
			}
			foreach (var pair in headers)
			{
				// Matching ignores case; a missing header or a null dictionary gives an empty
				// string, not null.
				if (pair.Key != null && string.Equals(pair.Key, name, StringComparison.OrdinalIgnoreCase))
				{
					return pair.Value;
				}
			}
			return string.Empty;
		}

		private static int GetStatusCode(WWW www)
		{
			// Takes the first three-character number from STATUS, or from the error text if STATUS
			// is empty: "HTTP/1.1 503 Service Unavailable" gives 503, and no such number gives 0.
			string status = GetHeader(www.responseHeaders, "STATUS");
			string text = !string.IsNullOrEmpty(status) ? status : www.error;
			foreach (string part in text.Split(' '))
			{
				int code;
				if (part.Length == 3 && int.TryParse(part, out code))
				{
					return code;
				}
			}
			return 0;
		}

		/// <summary>
		/// 全リクエスト共通のヘッダ(時刻と署名)
		/// </summary>
		/// <param name="unixTime">リクエスト時刻(UNIX秒)。0以下なら現在時刻</param>
		public static Dictionary<string, string> CreateCommonHeader(long unixTime = 0)
		{
			if (unixTime <= 0)
			{
				// Zero or less means now, in whole UTC seconds since 1970.
				unixTime = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
			}
			var headers = new Dictionary<string, string>();
			headers["User-Agent"] = CreateUserAgent();
			headers["X-Colome-Version"] = GlobalSettings.ApplicationVersion;
			headers["X-Colome-Time"] = unixTime.ToString();
			if (GlobalSettings.IsUseApiSign)
			{
				using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(GlobalSettings.ApiSignSecretKey)))
				{
					// HMAC-SHA256 over the decimal time string, written as 64 lowercase hex
					// characters once BitConverter's dashes are removed.
					byte[] sign = hmac.ComputeHash(Encoding.UTF8.GetBytes(unixTime.ToString()));
					headers["X-Colome-Sign"] = BitConverter.ToString(sign).Replace("-", string.Empty).ToLowerInvariant();
				}
			}
			return headers;
		}

		public static string CreateUserAgent()
		{
			return string.Format("{0}/{1} ({2})", GlobalSettings.ApplicationName, GlobalSettings.ApplicationVersion, Application.platform);
		}
	}
}

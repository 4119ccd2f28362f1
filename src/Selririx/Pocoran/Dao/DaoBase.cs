/*
 * Generic base for API calls. Subclasses configure it by overriding the endpoint path, method,
 * authorization, timeout, retry count, popup and dummy flags. Every Download overload fills in
 * defaults and ends in the six-argument form, which queues the request on APIManager either at the
 * back or, when IsInsertFirst is set, at the front. The untyped response from the manager is
 * converted to T by Execute before the caller's onNext runs. SaveKey and GetDummyURL derive file
 * names from the endpoint path.
 */
using System;
using System.Collections.Generic;
using JsonFx.Json;
using System.Collections;

using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Common;
using Selririx.Pocoran.Utils;

namespace Selririx.Pocoran.Dao
{
	/// <summary>
	/// API基底Dao
	/// </summary>
	public class DaoBase<T> where T : class
	{
		/// <summary>
		/// Backing field for the settable ReqireAuthorization; subclasses that override the getter
		/// no longer read it.
		/// </summary>
		private bool requireAuth = false;
		/// <summary>
		/// Relative path appended to GlobalSettings.ApiEndPointUrl; it is empty by default, so the
		/// request would target the base URL itself.
		/// </summary>
		protected virtual string ApiEndpointUrl{ get { return string.Empty; } }

		/// <summary>
		/// GETメソッド かどうか
		/// </summary>
		protected virtual bool IsGetMethod { get { return true; } }

		public virtual bool IsDummy {  get { return false;} }

		public virtual bool ReqireAuthorization{ set{requireAuth = value;} get { return requireAuth; } }

		protected virtual bool IsShowRetryPopup { get { return true; } }

		/// <summary>
		/// タイムアウト時間（秒）
		/// </summary>
		protected virtual float Timeout{ get { return 60f; } }

		/// <summary>
		/// リトライ回数
		/// </summary>
		protected virtual int RetryCount{ get { return 3; } }

		/// <summary>
		/// キャッシュキー
		/// </summary>
		public virtual string SaveKey {
			// Slashes and question marks become underscores; for example "/api/application/now"
			// gives "_api_application_now.dat".
			get { return this.ApiEndpointUrl.Replace("/", "_").Replace("?","_") + ".dat"; }
		}
		/// <summary>
		/// 強制的に優先度を1にする
		/// </summary>
		protected virtual bool IsInsertFirst{get{ return false;}}

		public string GetDummyURL(){
			// Uses the same naming as SaveKey but with a .json extension, placed under the
			// streaming assets Dummy folder.
			string url = UnityEngine.Application.streamingAssetsPath + "/Dummy/" + ApiEndpointUrl.Replace("/", "_").Replace("?", "_") + ".json";
			// This second pass also replaces any "?" in the streaming assets path part.
			url = url.Replace("?", "_");
			return url;
		}

		/// <summary>
		/// リクエストURLを取得
		/// </summary>
		/// <returns>URL</returns>
		protected virtual string GetUrl()
		{
			if(IsDummy){
				string url = "file://" + UnityEngine.Application.streamingAssetsPath + "/Dummy/" + ApiEndpointUrl.Replace("/", "_").Replace("?", "_") + ".json";
				url = UnityEngine.Application.streamingAssetsPath + "/Dummy/" + ApiEndpointUrl.Replace("/", "_").Replace("?", "_") + ".json";
				return url;
			}
			return GlobalSettings.ApiEndPointUrl + ApiEndpointUrl;
		}

		public void RemoveCache(){
			// Deletes the persisted data stored under SaveKey, which depends on ApiEndpointUrl at
			// the time of the call.
			PersistenceUtility.RemoveCache(this.SaveKey);
		}

		public void Download(string url, Dictionary<string,string> postData, Action<T> onNext, Action<Exception> onError, Action onComplete, Func<bool> term)
		{
			// Wraps onNext so the untyped response is first coerced to T; the coercion still runs
			// when onNext is null.
			Action<object> onApiNext = delegate (object obj) {
				this.Execute (obj, (d) => {
					if (onNext != null) {
						onNext (d);
					}
				});
			};
			// Both branches pass identical settings; the only difference is whether the request is
			// appended to the manager's queue or inserted ahead of it.
			if (!IsInsertFirst) {
				APIManager.Instance.AddRequest (url, postData, this.ReqireAuthorization, IsGetMethod, Timeout, RetryCount, IsShowRetryPopup, IsDummy, onApiNext, onError, onComplete, term);
			} else {
				APIManager.Instance.InsertRequest (url, postData, this.ReqireAuthorization, IsGetMethod, Timeout, RetryCount, IsShowRetryPopup, IsDummy, onApiNext, onError, onComplete, term);
			}
		}

		public void Download(string url, Dictionary<string,string> postData, Action<T> onNext, Action<Exception> onError, Action onComplete)
		{
			this.Download(url, postData, onNext, onError, onComplete, null);
		}

		/// <summary>
		/// The overloads below only fill in defaults: GetUrl() when no url is given, a new empty
		/// dictionary when no postData is given, and null for any omitted callback.
		/// </summary>
		public void Download(System.Action<T> onNext, System.Action<System.Exception> onError, System.Action onComplete, System.Func<bool> term)
		{
			this.Download(this.GetUrl(), new Dictionary<string,string>(), onNext, onError, onComplete, term);
		}
		public void Download(System.Action<T> onNext, System.Action onComplete, System.Func<bool> term)
		{
			this.Download(this.GetUrl(), new Dictionary<string,string>(), onNext, null, onComplete, term);
		}
		public void Download(System.Action<T> onNext, System.Action onComplete)
		{
			this.Download(this.GetUrl(), new Dictionary<string,string>(), onNext, null, onComplete, null);
		}
		public void Download(System.Action<T> onNext, System.Action<System.Exception> onError, System.Func<bool> term)
		{
			this.Download(this.GetUrl(), new Dictionary<string,string>(), onNext, onError, null, term);
		}
		public void Download(System.Action<T> onNext, System.Action<System.Exception> onError)
		{
			this.Download(this.GetUrl(), new Dictionary<string,string>(), onNext, onError, null, null);
		}
		public void Download(System.Action<T> onNext, System.Func<bool> term)
		{
			this.Download(this.GetUrl(), new Dictionary<string,string>(), onNext, null, null, term);
		}
		public void Download(System.Action<T> onNext)
		{
			this.Download(this.GetUrl(), new Dictionary<string,string>(), onNext, null, null, null);
		}
		public void Download(string url, System.Action<T> onNext)
		{
			this.Download(url, new Dictionary<string,string>(), onNext, null, null, null);
		}
		public void Download(string url, System.Action<T> onNext, System.Action<System.Exception> onError)
		{
			this.Download(url, new Dictionary<string,string>(), onNext, onError, null, null);
		}

		public void Download(string url, Dictionary<string,string> postData, Action<T> onNext, Action<Exception> onError)
		{
			this.Download(url, postData, onNext, onError, null, null);
		}

		/// <summary>
		/// Overloads taking postData without a url resolve it with GetUrl() at call time.
		/// </summary>
		public void Download(Dictionary<string,string> postData, Action<T> onNext, Action<Exception> onError, Action onComplete, Func<bool> term)
		{
			this.Download(this.GetUrl(), postData, onNext, onError, onComplete, term);
		}
		public void Download(Dictionary<string,string> postData, Action<T> onNext, Action onComplete, Func<bool> term)
		{
			this.Download(this.GetUrl(), postData, onNext, null, onComplete, term);
		}
		public void Download(Dictionary<string,string> postData, Action<T> onNext, Action onComplete)
		{
			this.Download(this.GetUrl(), postData, onNext, null, onComplete, null);
		}
		public void Download(Dictionary<string,string> postData , Action<T> onNext, Action<Exception> onError, Func<bool> term)
		{
			this.Download(this.GetUrl(), postData, onNext, onError, null, term);
		}
		public void Download(Dictionary<string,string> postData, Action<T> onNext, Action<Exception> onError)
		{
			this.Download(this.GetUrl(), postData, onNext, onError, null, null);
		}
		public void Download(Dictionary<string,string> postData, Action<T> onNext)
		{
			this.Download(this.GetUrl(), postData, onNext, null, null, null);
		}

		/// <summary>
		/// API呼び出し
		/// </summary>
		/// <param name="obj">オブジェクト</param>
		/// <param name="onNext">OnNext</param>
		protected void Execute(object obj, Action<T> onNext)
		{
			// JsonFx maps the decoded object onto T's members; the result is passed on even if it
			// is null.
			T data = JsonReader.CoerceType<T>(obj);
			if (onNext != null)
			{
				onNext(data);
			}
		}

		/// <summary>
		/// 再生
		/// </summary>
		/// <returns>The cache.</returns>
		/// <param name="observer">Observer.</param>
		/// <param name="data">Data.</param>
		/// <param name="onComplete">On complete.</param>
		/// <param name="term">Term.</param>
		private IEnumerator InnerCache(System.IObserver<T> observer, T data, Action onComplete, Func<bool> term)
		{
			observer.OnNext(data);

			// After the single OnNext, onComplete is held back while term returns false; the code
			// checks it once, then yields null on each resume until it returns true.
			if (term != null)
			{
				if (!term())
				{
					while (!term())
					{
						yield return null;
					}
				}
			}

			if (onComplete != null)
			{
				onComplete();
			}
		}
	}
}

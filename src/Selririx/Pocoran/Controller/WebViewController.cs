using System;
using System.Collections.Generic;
using Selririx.Pocoran.Common;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Dao;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Util;
using UniRx;
using UnityEngine;

namespace Selririx.Pocoran.Controller
{
    public class WebViewController : MonoBehaviour
    {
	    private class History
	    {
		    public string baseUrl;
		    public string htmlString;

		    public History(string url, string text)
		    {
			    this.baseUrl = url;
			    this.htmlString = text;
		    }

		    public void Load(UniWebView webView)
		    {
				webView.LoadHTMLString(this.htmlString, this.baseUrl);
		    }
	    }


		public const string Key = "WebView";

		public int top;

		public int left;

		public int bottom;

		public int right;

		UniWebView _webView;

		private Stack<History> history = new Stack<History>();

		[SerializeField]
		private string _targetUrl;

		[SerializeField]
		private string _currentUrl;

		[SerializeField]
		private string _errorMessage;

		private string _tokenHost;

		private bool _targetWithToken;

		private System.Action onClosedAction;

		private bool isUseBluerBackground;

		void OnApplicationPause(bool isPaused)
		{
			Debug.Log ("OnApplicationPause: isPaused = " + isPaused + ", _webView = " + (_webView != null));
			if (isPaused)
			{
				if (_webView != null)
				{
					_webView.Hide(false, UniWebViewTransitionEdge.None, 0.4f);
				}
			} 
			else
			{
				if (_webView != null)
				{
					_webView.Show(false, UniWebViewTransitionEdge.None, 0.4f);
				}
			}
		}

		public void Init(string url, Action onClosedAction)
		{
			this.onClosedAction = onClosedAction;

            CreateWebView();
            Connect(url);
		}

        void Awake()
        {
			TouchManager.Instance.SendDisable ();
        }

        public void Init(string url, Action onClosedAction, int top, int left, int bottom, int right, bool isUseBluerBackground = false)
		{
			this.onClosedAction = onClosedAction;

			this.top = top;
			this.left = left;
			this.bottom = bottom;
			this.right = right;
			this.isUseBluerBackground = isUseBluerBackground;

			CreateWebView ();
			Connect(url);
		}

		public void Connect(string url)
        {
			Uri uri;
			this._tokenHost = Uri.TryCreate(url, UriKind.Absolute, out uri) ? uri.Host : null;
			this.Connect(url, true);
		}

		private void Connect(string url, bool withToken)
        {
			this._targetUrl = url;
			this._targetWithToken = withToken;

			Model.GetAccessTokenResponse accessTokenResponse = null;
			Model.RefreshAccessTokenResponse refreshTokenResponse = null;
			if (withToken)
			{
				if (UserSettings.GetId() != 0)
				{
					accessTokenResponse = UserSettings.GetAccessToken();
					if (accessTokenResponse == null || !accessTokenResponse.Alive())
					{
						this.OnInvalidToken(() => {
							this.Connect(url, true);
						});
					}

					refreshTokenResponse = UserSettings.GetRefreshToken();
					if (refreshTokenResponse == null || !refreshTokenResponse.Alive())
					{
						this.OnExpiredToken(() => {
							this.Connect(url, true);
						});
					}
				}
				else
				{
					refreshTokenResponse = UserSettings.GetRefreshToken();
				}
			}
			
			var headers = APIManager.CreateCommonHeader();
			if (withToken && refreshTokenResponse != null && accessTokenResponse != null)
			{
				headers["Authorization"] = string.Format("{0} {1}", accessTokenResponse.token_type, refreshTokenResponse.access_token);
			}

			if (GlobalSettings.IsStaging)
			{
				Debug.Log ("REQUEST_WEB_VIEW:"+url);
			}

            ObservableWWW
                .GetWWW(url, headers)
                .Subscribe(OnSuccess, OnError);
        }

		private bool IsTokenHost(string url)
		{
			Uri uri;
			return !string.IsNullOrEmpty(this._tokenHost)
				&& Uri.TryCreate(url, UriKind.Absolute, out uri)
				&& string.Equals(uri.Host, this._tokenHost, StringComparison.OrdinalIgnoreCase);
		}

		public void OnClickBackButton()
		{
			if (_webView != null)
			{
				if (this.history.Count > 0)
				{
					var history = this.history.Pop();
					if (history.baseUrl == this._currentUrl)
					{
						this.OnClickBackButton();
					}
					else
					{
						this._currentUrl = history.baseUrl;
						history.Load(this._webView);
						this.history.Push(history);
					}
				}
				else
				{
					this.Close();
				}
			}
		}

		public void OnClickCloseButton()
		{
			this.Close();
		}

		private void OnLoadComplete(UniWebView webView, bool success, string errorMessage)
        {
			if (GlobalSettings.IsStaging)
			{
				Debug.Log ("loadcomplete:"+success+":"+_currentUrl);
			}
            if (success)
            {
				webView.Show(false, UniWebViewTransitionEdge.None, 0.4f);
			}
            else
            {
				_errorMessage = errorMessage;
            }
        }

		private void OnReceivedMessage(UniWebView webView, UniWebViewMessage message)
		{
			Debug.Log ("OnReceivedMessage;" + message.rawMessage);
			if (string.IsNullOrEmpty(message.scheme))
			{
				Debug.Log ("SCHEME:NULL");
			}
			else
			{
				Debug.Log ("SCHEME:" + message.scheme);
			}

			string path = message.path;
			if (path == "link" && message.args != null && message.args.ContainsKey("url"))
			{
				var linkUrl = message.args["url"];
				this.Connect(linkUrl, this.IsTokenHost(linkUrl));
			}
			else if (path == "close")
			{
				this.Close ();
			}
			else if (path == "back")
			{
				this.OnClickBackButton ();
			}
			else if (path == "launch-browser")
			{
				var url = string.Empty;
				if (message.args != null && message.args.TryGetValue("url", out url))
				{
					Debug.Log ("launch-browser: url = " + url);
					this.Close ();
					Application.OpenURL (url);
				}
			}
			else if (path == "/invite/friend/finish")
			{
				var questId = string.Empty;
				if (message.args != null && message.args.TryGetValue("questId", out questId))
				{
					QuestHistoryDao dao = new QuestHistoryDao();
					dao.DownloadByQuestHistoryId(long.Parse(questId)
						, quest => {
							var model = new Model.ResponseMessageAchievedQuest();
							var dict = new Dictionary<string, object>();
							dict.Add(model.Key, new Models.QuestModel[1]{quest});
							this.StartCoroutine(model.Execute(dict));
							this.Close();
						}
						, e => {
							this.Close();
						});
				}
				else
				{
					this.Close();

					PopupManager.Instance.ShowInfoPopup("招待メッセージを投稿しました", () => {});
				}
			}
			else if (!string.IsNullOrEmpty(message.scheme))
			{
				if (UrlSchemeUtil.IsWebView(message.scheme))
				{
					this.Connect(UrlSchemeUtil.ToWebViewUrl(message.scheme));
				}
				else
				{
					this.Close();
					UrlSchemeUtil.Execute (message.rawMessage, this.onClosedAction);
				}
			}
		}

        private void OnReceivedKeyCode(UniWebView webView, int keyCode)
        {
            Debug.Log("receive:" + keyCode);
            if (keyCode == 4)
            {
                this.Close ();
            }
        }

        private void OnLoadBegin(UniWebView webView, string loadingUrl)
        {
            Debug.Log("loadBegin:" + loadingUrl);
        }

        private bool OnWebViewShouldClose(UniWebView webView)
        {
			Debug.Log("shouldClose:");
            if (webView == _webView)
            {
                this.Close ();
                return false;
            }
            return false;
        }

		private void OnEvalJavaScriptFinished(UniWebView webView, string result)
		{
			Debug.Log("OnEvalJavaScriptFinished:" + result);
		}

        private UniWebViewEdgeInsets InsetsForScreenOreitation(UniWebView webView, UniWebViewOrientation orientation)
        {
			float scale = ((float)Screen.height)/1920.0f;
			float w = (Screen.width/scale-1080.0f)/2.0f;
			int _top    = Mathf.RoundToInt ((float)this.top*scale);
			int _left   = Mathf.RoundToInt ((float)(this.left+w)*scale);
			int _bottom = Mathf.RoundToInt ((float)this.bottom*scale);
			int _right  = Mathf.RoundToInt ((float)(this.right+w)*scale);

            return new UniWebViewEdgeInsets(_top, _left, _bottom, _right);
        }

		#region private

		private void CreateWebView()
        {
            if (this._webView != null)
            {
                this._webView.Load("about:blank");
                GameObject.Destroy(this._webView);
                this._webView = null;
            }

			this._webView = base.gameObject.AddComponent<UniWebView> ();
			this._webView.AddUrlScheme("colome");
			this._webView.OnReceivedMessage += this.OnReceivedMessage;
			this._webView.OnReceivedKeyCode += this.OnReceivedKeyCode;
			this._webView.OnLoadBegin += this.OnLoadBegin;
			this._webView.OnLoadComplete += this.OnLoadComplete;
			this._webView.OnWebViewShouldClose += this.OnWebViewShouldClose;
			this._webView.OnEvalJavaScriptFinished += this.OnEvalJavaScriptFinished;
			this._webView.InsetsForScreenOreitation += this.InsetsForScreenOreitation;
			this._webView.backButtonEnable = false;

			var userAgentText = APIManager.CreateUserAgent ();
			UniWebView.SetUserAgent(userAgentText);

			this._webView.insets = this.InsetsForScreenOreitation (this._webView,
				UniWebViewOrientation.Portrait);
			this._webView.Show(false, UniWebViewTransitionEdge.None, 0.4f);
        }

		private void OnExpiredToken(System.Action onComplete)
		{
			var dao = new RefreshAccessTokenResponseDao();
			dao.Request(
				null,
				this.OnError,
				onComplete);

			APIManager.Instance.GoCheck();
		}

		private void OnInvalidToken(System.Action onComplete)
		{
			var dao = new GetAccessTokenResponseDao();
			dao.Request(
				null,
				this.OnError,
				onComplete);

			APIManager.Instance.GoCheck();
		}

		private void OnSuccess(WWW www)
		{
			Debug.Log ("[WebView] body = [" + www.text + "]");

			if (GlobalSettings.IsStaging)
			{
				Debug.Log ("CONNECT-SUCCESS:"+this._targetUrl);
			}

			this.history.Push(new History(www.url, www.text));
			Debug.Log ("history:" + this.history.Count + ":add:" + www.url);

			_currentUrl = this._targetUrl;
			this._webView.LoadHTMLString (www.text, this._currentUrl);
		}

		private void OnError(Exception error)
        {
			Debug.LogError ("WebViewError:" + error);
			if (error is WWWErrorException)
			{
				WWWErrorException wwwError = error as WWWErrorException;
				var responseHeaders = wwwError.ResponseHeaders;
				var errorCode = responseHeaders.ContainsKey ("X-Colome-Error") ? responseHeaders ["X-Colome-Error"] : string.Empty;
				var message = responseHeaders.ContainsKey ("X-Colome-Message") ? responseHeaders ["X-Colome-Message"] : string.Empty;
				Debug.Log ("errorcode = " + errorCode);
				if (string.IsNullOrEmpty(errorCode))
				{
					var key = "X-Colome-Error".ToLower();
					foreach (var responseHeader in responseHeaders)
					{
						Debug.Log ("responseHeader = [" + responseHeader.Key + "], [" + responseHeader.Value + "]");
						if (responseHeader.Key != null && key.Equals(responseHeader.Key.ToLower()))
						{
							errorCode = responseHeader.Value;
							break;
						}
					}
				}

				var decodeMessage = message;
				if (!string.IsNullOrEmpty (message)) {
					decodeMessage = Base64MessageUtils.Decode (message);
				}

				if (string.IsNullOrEmpty (errorCode)) {
					this.UnknownError ();
				} else {
					if (this.CheckErrorCode (decodeMessage, errorCode))
					{
						return;
					}
				}
			}
			else if (error is TimeoutException)
			{
				this.UnknownError ();
			}
        }

		private bool CheckErrorCode(string message, string errorcode)
		{
			foreach (APIManager.ClosedErrorCode value in Enum.GetValues(typeof(APIManager.ClosedErrorCode))) {
				if (errorcode == value.ToString()) {
					switch (value) {
					case APIManager.ClosedErrorCode.maintenance:
						PopupManager.Instance.CreateBasicPopup(message, () =>
							{
								this.Exit();
							}, new BasicPopup.ButtonInfo(
								BasicPopup.ButtonType.CLOSE,
								() =>
								{
									this.Exit();
								}
							)
						);
						this.HideWebView ();
						return true;
					case APIManager.ClosedErrorCode.invalid_version:
						System.Action onAction = () => {
							#if UNITY_EDITOR
							Debug.Log("アプリストアを開きます");
							#else
							Application.OpenURL(GlobalSettings.StoreURL);
							#endif
							this.Exit();
						};
						PopupManager.Instance.CreateBasicPopup(message, onAction, new BasicPopup.ButtonInfo(
							BasicPopup.ButtonType.CLOSE,
							onAction
						));
						this.HideWebView ();
						return true;
					case APIManager.ClosedErrorCode.invalid_client:
						PopupManager.Instance.CreateBasicPopup(message, () => {
							this.Exit();
						}, new BasicPopup.ButtonInfo(
							BasicPopup.ButtonType.CLOSE,
							() => {
								this.Exit();
							}
						));
						this.HideWebView ();
						return true;
					case APIManager.ClosedErrorCode.expired_token:
						{
							// トークンの更新
							this.OnExpiredToken(() => {
								this.Connect(_targetUrl, _targetWithToken);
							});
						}
						return true;
					case APIManager.ClosedErrorCode.invalid_token:
						{
							// トークンが不正
							this.OnInvalidToken(() => {
								this.Connect(_targetUrl, _targetWithToken);
							});
						}
						return true;
					default:
						break;
					}
				}
			}

			return false;
		}

		private void UnknownError()
		{
			var errorcode = "unknown";
			var message = "不明なエラーが検出されました。";

			this.HideWebView ();
			PopupManager.Instance.CreateBasicPopup(message, () => {
				this.Close();
			}, new BasicPopup.ButtonInfo(
				BasicPopup.ButtonType.CLOSE,
				() => {
					this.Close();
				}
			));
		}

		private void Close()
		{
			Manager.TouchManager.Instance.SendWait ();

			if (this.onClosedAction != null)
			{
				this.onClosedAction ();
			}

			if (this.gameObject != null)
			{
				_webView.Load ("about:blank");
				GameObject.Destroy (this.gameObject);
			}
		}

		private void Exit()
		{
			Manager.TouchManager.Instance.SendWait ();

			if (this.gameObject != null)
			{
				_webView.Load ("about:blank");
				GameObject.Destroy (this.gameObject);
			}

			Managers.SceneManager.Instance.Load(Managers.SceneManager.SceneName.Title, new Dictionary<string, object>(), Managers.SceneManager.SceneAnimation.None, null);
		}

		private void HideWebView()
		{
			Manager.TouchManager.Instance.SendWait ();

			_webView.Hide(true, UniWebViewTransitionEdge.Left, 0.4f);
		}
		#endregion
    }
}

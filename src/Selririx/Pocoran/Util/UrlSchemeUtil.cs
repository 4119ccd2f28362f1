/*
 * Routes a URL by prefix, and the checks run in a fixed order: login, coordinate snap, WebView,
 * then browser. The first match wins, so a login or snap link never reaches the WebView or browser
 * branches. Only the browser branch calls onClosed itself; the WebView and snap branches hand it
 * on.
 */
using System;
using Selririx.Framework;
using Selririx.Pocoran.Brain;
using Selririx.Pocoran.Common;
using Selririx.Pocoran.Managers;
using UnityEngine;

namespace Selririx.Pocoran.Util
{
	/// <summary>
	/// バナーやWebViewから来るURLを開く
	/// uniwebview://link?url=... はアプリ内のWebViewで、http(s) はWebViewかブラウザで開く
	/// colome://login?userId=...&userName=...&password=... はSNSログインで渡されたユーザーで始める
	/// colome://coordinate-snap/{ガチャシリーズID} はメニューのコーデスナップを開く
	/// </summary>
	public static class UrlSchemeUtil
	{
		public const string WebViewScheme = "uniwebview";
		private const string LinkPrefix = WebViewScheme + "://link?url=";
		private const string BrowserPrefix = WebViewScheme + "://launch-browser?url=";
		/// <summary>
		/// Built from the application name, so these prefixes follow that constant.
		/// </summary>
		private const string LoginPrefix = GlobalSettings.ApplicationName + "://login?";
		private const string CoordinateSnapPrefix = GlobalSettings.ApplicationName + "://coordinate-snap/";

		/// <summary>
		/// WebViewで表示するURLか
		/// </summary>
		public static bool IsWebView(string url)
		{
			// http(s) counts as WebView here, but Execute opens such URLs in-app only when inApp
			// is true.
			return !string.IsNullOrEmpty(url) && (url.StartsWith(LinkPrefix) || url.StartsWith("http://") || url.StartsWith("https://"));
		}

		/// <summary>
		/// WebViewで読み込むURL(link?url= の中身)
		/// </summary>
		public static string ToWebViewUrl(string url)
		{
			// Only the link form is unescaped; http(s) URLs are returned unchanged.
			return url.StartsWith(LinkPrefix) ? Uri.UnescapeDataString(url.Substring(LinkPrefix.Length)) : url;
		}

		/// <param name="url">開くURL</param>
		/// <param name="onClosed">閉じたとき(ブラウザで開いた場合はすぐ)</param>
		/// <param name="inApp">http(s) をアプリ内のWebViewで開くか</param>
		public static void Execute(string url, Action onClosed = null, bool inApp = false)
		{
			if (url.StartsWith(LoginPrefix))
			{
				var args = new UniWebViewMessage(url).args;
				// long.Parse throws if userId is not numeric.
				TitleBrain.StartLoginWith(long.Parse(args["userId"]), args["userName"], args["password"]);
				return;
			}
			if (url.StartsWith(CoordinateSnapPrefix))
			{
				// The ID is everything after the prefix: coordinate-snap/12 opens series 12, and
				// any trailing text makes long.Parse throw.
				Selririx.Pocoran.Controllers.Common.CoordeSnapMenu.Instance.Open(long.Parse(url.Substring(CoordinateSnapPrefix.Length)), onClosed);
				return;
			}
			if (url.StartsWith(LinkPrefix) || (inApp && IsWebView(url)))
			{
				SingletonMonoBehaviour<PopupManager>.Instance.CreateWebView(ToWebViewUrl(url), onClosed);
				return;
			}
			// launch-browser links are unescaped first; any other URL, including http(s) with
			// inApp false, opens as given.
			Application.OpenURL(url.StartsWith(BrowserPrefix) ? Uri.UnescapeDataString(url.Substring(BrowserPrefix.Length)) : url);
			if (onClosed != null)
			{
				onClosed();
			}
		}
	}
}

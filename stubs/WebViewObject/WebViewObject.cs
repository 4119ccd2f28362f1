// Stand-in for unity-webview (WebViewObject): LoadURL fetches the page through the engine's web requests (UnityEngine.WWW) and
// raises the callbacks given to Init (ld on success, err on failure); nothing is shown.
using System;
using UnityEngine;

public class WebViewObject : MonoBehaviour
{
    public delegate void Callback(string msg);

    Callback onJS, onError, onLoaded;
    WWW loading;
    string loadingUrl;
    public bool visibility { get; private set; }
    public int marginLeft, marginTop, marginRight, marginBottom;
    public string UserAgent { get; private set; } = "";
    public string Url { get; private set; } = "";
    /// <summary>Stand-in only: the text of the page last loaded.</summary>
    public string StandInPageText { get; private set; } = "";

    public void Init(Callback cb = null, bool transparent = false, string ua = "", Callback err = null, Callback ld = null, bool enableWKWebView = false)
    {
        onJS = cb; onError = err; onLoaded = ld; UserAgent = ua ?? "";
    }

    public void LoadURL(string url)
    {
        if (string.IsNullOrEmpty(url)) return;
        Url = loadingUrl = url;
        loading = new WWW(url);
    }
    public void SetMargins(int left, int top, int right, int bottom) { marginLeft = left; marginTop = top; marginRight = right; marginBottom = bottom; }
    public void SetVisibility(bool v) { visibility = v; }

    void Update()
    {
        if (loading == null || !loading.isDone) return;
        var w = loading; loading = null;
        if (string.IsNullOrEmpty(w.error)) { StandInPageText = w.text; onLoaded?.Invoke(loadingUrl); }
        else { StandInPageText = ""; onError?.Invoke(w.error); }
    }
}

// Stand-in for UniWebView (UniWebView, UniWebViewMessage, UniWebViewEdgeInsets, UniWebViewOrientation, UniWebViewTransitionEdge):
// a load fetches the page through the engine's web requests (UnityEngine.WWW) and raises OnLoadBegin / OnLoadComplete; a URL in
// an added scheme raises OnReceivedMessage instead; nothing is shown.
using System;
using System.Collections.Generic;
using UnityEngine;

public enum UniWebViewOrientation { Portrait, LandScape }
public enum UniWebViewTransitionEdge { None = 0, Top, Left, Bottom, Right }

public class UniWebViewEdgeInsets
{
    public int top, left, bottom, right;
    public UniWebViewEdgeInsets(int aTop, int aLeft, int aBottom, int aRight) { top = aTop; left = aLeft; bottom = aBottom; right = aRight; }
    public override string ToString() => "[" + top + ", " + left + ", " + bottom + ", " + right + "]";
}

/// <summary>A URL the page asked to open in one of the web view's schemes: scheme://path?key=value&amp;...</summary>
public struct UniWebViewMessage
{
    public string rawMessage { get; }
    public string scheme { get; }
    public string path { get; }
    public Dictionary<string, string> args { get; }

    public UniWebViewMessage(string rawMessage)
    {
        this.rawMessage = rawMessage;
        args = new Dictionary<string, string>();
        int s = rawMessage.IndexOf("://", StringComparison.Ordinal);
        scheme = s > 0 ? rawMessage.Substring(0, s) : "";
        string rest = s > 0 ? rawMessage.Substring(s + 3) : rawMessage;
        int q = rest.IndexOf('?');
        path = Uri.UnescapeDataString(q >= 0 ? rest.Substring(0, q) : rest);
        if (q >= 0)
            foreach (var pair in rest.Substring(q + 1).Split('&'))
            {
                if (pair.Length == 0) continue;
                int e = pair.IndexOf('=');
                string k = Uri.UnescapeDataString(e >= 0 ? pair.Substring(0, e) : pair);
                args[k] = e >= 0 ? Uri.UnescapeDataString(pair.Substring(e + 1).Replace('+', ' ')) : "";
            }
    }
}

public class UniWebView : MonoBehaviour
{
    public delegate void LoadCompleteDelegate(UniWebView webView, bool success, string errorMessage);
    public delegate void LoadBeginDelegate(UniWebView webView, string loadingUrl);
    public delegate void ReceivedMessageDelegate(UniWebView webView, UniWebViewMessage message);
    public delegate void EvalJavaScriptFinishedDelegate(UniWebView webView, string result);
    public delegate bool WebViewShouldCloseDelegate(UniWebView webView);
    public delegate void ReceivedKeyCodeDelegate(UniWebView webView, int keyCode);
    public delegate UniWebViewEdgeInsets InsetsForScreenOreitationDelegate(UniWebView webView, UniWebViewOrientation orientation);

    /// <summary>
    /// Of these events, the shown code raises only OnLoadComplete, OnLoadBegin and
    /// OnReceivedMessage. OnEvalJavaScriptFinished, OnWebViewShouldClose, OnReceivedKeyCode and
    /// InsetsForScreenOreitation are never raised here, unlike UniWebView, where the native view
    /// raises them.
    /// </summary>
    public event LoadCompleteDelegate OnLoadComplete;
    public event LoadBeginDelegate OnLoadBegin;
    public event ReceivedMessageDelegate OnReceivedMessage;
    public event EvalJavaScriptFinishedDelegate OnEvalJavaScriptFinished;
    public event WebViewShouldCloseDelegate OnWebViewShouldClose;
    public event ReceivedKeyCodeDelegate OnReceivedKeyCode;
    public event InsetsForScreenOreitationDelegate InsetsForScreenOreitation;

    public static string UserAgent { get; private set; } = "";
    public string url;
    public bool loadOnStart, autoShowWhenLoadComplete, backButtonEnable = true;
    /// <summary>
    /// Here, insets only holds a value that nothing reads, whereas UniWebView lays out the web
    /// view's frame by it.
    /// </summary>
    public UniWebViewEdgeInsets insets = new UniWebViewEdgeInsets(0, 0, 0, 0);
    public bool IsShowing { get; private set; }
    public string currentUrl { get; private set; } = "";
    /// <summary>Stand-in only: the text of the page last loaded.</summary>
    public string StandInPageText { get; private set; } = "";

    readonly List<string> schemes = new List<string> { "uniwebview" };
    readonly Queue<Action> pending = new Queue<Action>();
    WWW loading;

    /// <summary>
    /// The agent is only stored here and is not sent with the WWW requests that Load makes;
    /// UniWebView applies it to the web view's requests.
    /// </summary>
    public static void SetUserAgent(string value) { UserAgent = value ?? ""; }
    public void AddUrlScheme(string scheme) { if (!schemes.Contains(scheme)) schemes.Add(scheme); }

    void Start() { if (loadOnStart) Load(); }

    public void Load() => Load(string.IsNullOrEmpty(url) ? "about:blank" : url);

    /// <summary>Raises OnLoadBegin, fetches the page and raises OnLoadComplete on a later frame; a URL in an added scheme becomes a message.</summary>
    public void Load(string aUrl)
    {
        if (aUrl == null) return;
        if (IsScheme(aUrl)) { pending.Enqueue(() => OnReceivedMessage?.Invoke(this, new UniWebViewMessage(aUrl))); return; }
        loading = null;
        currentUrl = aUrl;
        OnLoadBegin?.Invoke(this, aUrl);
        if (aUrl.StartsWith("about:", StringComparison.Ordinal)) { StandInPageText = ""; pending.Enqueue(() => Complete(true, null)); return; }
        loading = new WWW(aUrl);
    }

    public void LoadHTMLString(string htmlString, string baseUrl)
    {
        loading = null;
        currentUrl = baseUrl ?? "";
        StandInPageText = htmlString ?? "";
        OnLoadBegin?.Invoke(this, currentUrl);
        pending.Enqueue(() => Complete(true, null));
    }

    /// <summary>Stand-in only: the user follows a link on the page (a message for an added scheme, else a load).</summary>
    public void StandInNavigate(string aUrl) => Load(aUrl);

    bool IsScheme(string aUrl)
    {
        int s = aUrl.IndexOf("://", StringComparison.Ordinal);
        return s > 0 && schemes.Contains(aUrl.Substring(0, s));
    }

    void Complete(bool success, string error)
    {
        OnLoadComplete?.Invoke(this, success, error);
        if (success && autoShowWhenLoadComplete) Show();
    }

    void Update()
    {
        if (loading != null && loading.isDone)
        {
            var w = loading; loading = null;
            bool ok = string.IsNullOrEmpty(w.error);
            StandInPageText = ok ? w.text : "";
            Complete(ok, ok ? null : w.error);
        }
        int n = pending.Count;
        while (n-- > 0) pending.Dequeue()();
    }

    /// <summary>
    /// Here, fade, direction and duration are ignored and nothing animates. finishAction runs on
    /// the next Update through the pending queue, not when a transition ends as it does in
    /// UniWebView.
    /// </summary>
    public void Show(bool fade = false, UniWebViewTransitionEdge direction = UniWebViewTransitionEdge.None, float duration = 0.4f, Action finishAction = null)
    {
        IsShowing = true;
        if (finishAction != null) pending.Enqueue(finishAction);
    }

    public void Hide(bool fade = false, UniWebViewTransitionEdge direction = UniWebViewTransitionEdge.None, float duration = 0.4f, Action finishAction = null)
    {
        IsShowing = false;
        if (finishAction != null) pending.Enqueue(finishAction);
    }
}

// Plain stand-in for the UniWebView plug-in (third-party native web view), not its code: Load()
// fetches the url through HttpClient (or reads a file:// url), keeps the page text, and reports
// OnLoadComplete on the main thread, from the Update of a hidden object made on first use. No page
// is drawn or run: scripts given to it are recorded. It keeps what it was given (url, insets,
// shown or hidden, trusted sites).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

/// <summary>The web view's margins inside the screen, in points.</summary>
public class UniWebViewEdgeInsets
{
    public int top;
    public int left;
    public int bottom;
    public int right;

    public UniWebViewEdgeInsets(int aTop, int aLeft, int aBottom, int aRight)
    {
        top = aTop;
        left = aLeft;
        bottom = aBottom;
        right = aRight;
    }

    public override string ToString() { return "(top " + top + ", left " + left + ", bottom " + bottom + ", right " + right + ")"; }
}

public partial class UniWebView : MonoBehaviour
{
    public delegate void LoadCompleteDelegate(UniWebView webView, bool success, string errorMessage);

    private static readonly HttpClient s_client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
    private static bool s_debuggingEnabled;
    private readonly List<string> _trustedSites = new List<string>();
    private readonly List<string> _scripts = new List<string>();
    private CancellationTokenSource _loading;

    /// <summary>Success, or failure with the error text (bad url, no answer, HTTP error).</summary>
    public event LoadCompleteDelegate OnLoadComplete;

    public string url;
    public UniWebViewEdgeInsets insets = new UniWebViewEdgeInsets(0, 0, 0, 0);
    public bool openLinksInExternalBrowser;

    public static bool WebContentsDebuggingEnabled { get { return s_debuggingEnabled; } }
    /// <summary>Shown once a page has loaded (as the app's web view object is set to) and by Show(); hidden by Hide().</summary>
    public bool IsShown { get; private set; }
    public bool IsLoading { get { return _loading != null; } }
    public string LoadedUrl { get; private set; }
    public string PageText { get; private set; }
    public IList<string> TrustedSites { get { return _trustedSites.AsReadOnly(); } }
    public IList<string> EvaluatedScripts { get { return _scripts.AsReadOnly(); } }

    public static void SetWebContentsDebuggingEnabled(bool enabled) { s_debuggingEnabled = enabled; }

    public void AddPermissionRequestTrustSite(string site) { _trustedSites.Add(site); }

    public void Load()
    {
        if (_loading != null) { _loading.Cancel(); }
        CancellationTokenSource loading = _loading = new CancellationTokenSource();
        string target = url;
        UniWebViewRunner.Ensure();
        Task.Run(async () =>
        {
            string text = null;
            string error = null;
            try { text = await _Fetch(target, loading.Token); }
            catch (Exception e) { error = e.Message; }
            UniWebViewRunner.Post(() => _Finished(loading, target, text, error));
        });
    }

    public void Show() { IsShown = true; }

    public void Hide() { IsShown = false; }

    /// <summary>No script engine: the script is recorded and logged.</summary>
    public void EvaluatingJavaScript(string javaScript)
    {
        _scripts.Add(javaScript);
        Debug.Log("UniWebView: script " + javaScript);
    }

    private void OnDestroy()
    {
        if (_loading != null) { _loading.Cancel(); }
        _loading = null;
        IsShown = false;
    }

    private static async Task<string> _Fetch(string target, CancellationToken cancel)
    {
        if (string.IsNullOrEmpty(target)) { throw new ArgumentException("No url to load"); }
        Uri uri = new Uri(target);
        if (uri.IsFile) { return await File.ReadAllTextAsync(uri.LocalPath, cancel); }
        using (HttpResponseMessage reply = await s_client.GetAsync(uri, cancel))
        {
            if (!reply.IsSuccessStatusCode) { throw new HttpRequestException("HTTP " + (int)reply.StatusCode + " " + reply.ReasonPhrase + " for " + target); }
            return await reply.Content.ReadAsStringAsync(cancel);
        }
    }

    private void _Finished(CancellationTokenSource loading, string target, string text, string error)
    {
        // A destroyed view or a load replaced by a newer one reports nothing.
        if (!this || loading != _loading) { return; }
        _loading = null;
        if (error == null)
        {
            LoadedUrl = target;
            PageText = text;
            IsShown = true;
            Debug.Log("UniWebView: loaded " + target);
        }
        else
        {
            Debug.LogWarning("UniWebView: failed to load " + target + ": " + error);
        }
        if (OnLoadComplete != null) { OnLoadComplete(this, error == null, error); }
    }
}

/// <summary>The hidden object's component: delivers the web views' events each frame on the main thread.</summary>
internal class UniWebViewRunner : MonoBehaviour
{
    private static readonly ConcurrentQueue<Action> s_pending = new ConcurrentQueue<Action>();
    private static UniWebViewRunner s_runner;

    internal static void Ensure()
    {
        if (s_runner != null && EngineLoop.Roots().Contains(s_runner.gameObject)) { return; }
        GameObject go = new GameObject("~UniWebView");
        go.hideFlags = HideFlags.HideAndDontSave;
        s_runner = go.AddComponent<UniWebViewRunner>();
        DontDestroyOnLoad(go);
    }

    internal static void Post(Action onMainThread) { s_pending.Enqueue(onMainThread); }

    private void Update()
    {
        while (s_pending.TryDequeue(out Action action))
        {
            try { action(); }
            catch (Exception e) { EngineLoop.Report(e); }
        }
    }
}

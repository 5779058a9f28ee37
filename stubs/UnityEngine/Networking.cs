// Stand-in for the Unity engine's WWW and UnityEngine.Networking.UnityWebRequest: a real download
// through HttpClient (or a file:// read), finished in the background and seen by coroutines that
// yield on it.
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        private static readonly HttpClient s_client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        private volatile bool _done;
        private byte[] _bytes;
        private string _error;

        public WWW(string url)
        {
            this.url = url;
            Task.Run(() => Fetch(url));
        }

        public string url { get; private set; }
        public bool isDone { get { return _done; } }
        /// <summary>
        /// Jumps from 0 to 1 when the download ends; Unity's WWW reports the fraction received
        /// while it runs.
        /// </summary>
        public float progress { get { return _done ? 1f : 0f; } }
        public string error { get { return _done ? _error : null; } }
        public byte[] bytes { get { return _bytes ?? new byte[0]; } }
        public string text { get { return System.Text.Encoding.UTF8.GetString(bytes); } }
        public override bool keepWaiting { get { return !_done; } }

        public Texture2D texture
        {
            get
            {
                Texture2D t = new Texture2D(2, 2) { name = Path.GetFileNameWithoutExtension(url) };
                t.LoadImage(bytes);
                return t;
            }
        }

        internal static byte[] Download(string url, out string error)
        {
            error = null;
            try
            {
                if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase) || url.StartsWith("/"))
                {
                    // As the engine does, "file:////path" (file:/// put before an absolute path) reads /path.
                    string path = url.StartsWith("/") ? url : new Uri(System.Text.RegularExpressions.Regex.Replace(url, "^file:/+", "file:///", System.Text.RegularExpressions.RegexOptions.IgnoreCase)).LocalPath;
                    if (!File.Exists(path)) { error = "Couldn't open file " + path; return null; }
                    return File.ReadAllBytes(path);
                }
                using (HttpResponseMessage response = s_client.GetAsync(url).GetAwaiter().GetResult())
                {
                    byte[] data = response.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
                    if (!response.IsSuccessStatusCode) { error = (int)response.StatusCode + " " + response.ReasonPhrase; }
                    return data;
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                return null;
            }
        }

        private void Fetch(string address)
        {
            _bytes = Download(address, out _error);
            _done = true;
        }

        public static string EscapeURL(string s) { return Uri.EscapeDataString(s).Replace("%20", "+"); }

        public static string UnEscapeURL(string s) { return Uri.UnescapeDataString(s.Replace('+', ' ')); }

        public void Dispose() { }
    }
}

namespace UnityEngine.Networking
{
    public class DownloadHandler : IDisposable
    {
        internal byte[] Data;
        public byte[] data { get { return Data; } }
        public string text { get { return Data == null ? null : System.Text.Encoding.UTF8.GetString(Data); } }
        public void Dispose() { }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal void Finish() { Complete(); }
        public override bool isDone { get { return base.isDone; } protected internal set { base.isDone = value; } }
    }

    public class UnityWebRequest : IDisposable
    {
        public UnityWebRequest(string url) { this.url = url; }
        public string url { get; set; }
        public string error { get; private set; }
        public bool isDone { get; private set; }
        public bool isNetworkError { get { return error != null && responseCode == 0; } }
        public bool isHttpError { get { return responseCode >= 400; } }
        public long responseCode { get; private set; }
        public DownloadHandler downloadHandler { get; set; } = new DownloadHandler();

        public static UnityWebRequest Get(string uri) { return new UnityWebRequest(uri); }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            UnityWebRequestAsyncOperation op = new UnityWebRequestAsyncOperation();
            Task.Run(() =>
            {
                downloadHandler.Data = WWW.Download(url, out string err);
                error = err;
                responseCode = err == null ? 200 : (err.Length >= 3 && int.TryParse(err.Substring(0, 3), out int code) ? code : 0);
                isDone = true;
                op.Finish();
            });
            return op;
        }

        /// <summary>
        /// Does nothing here, so a running download carries on in the background; Unity's Dispose
        /// aborts a request still in progress and frees what it holds.
        /// </summary>
        public void Dispose() { }
    }
}

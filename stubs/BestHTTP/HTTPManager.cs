// Plain stand-in for the HTTP plug-in's (third-party BestHTTP) manager, not its code: it keeps one
// HttpClient per connect timeout and hands finished requests back on the main thread, from the
// Update of a hidden object made on first use.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using UnityEngine;

namespace BestHTTP
{
    public static class HTTPManager
    {
        private static readonly ConcurrentQueue<Action> s_finished = new ConcurrentQueue<Action>();
        private static readonly Dictionary<TimeSpan, HttpClient> s_clients = new Dictionary<TimeSpan, HttpClient>();
        private static HTTPManagerRunner s_runner;

        /// <summary>Kept and copied into each new request; the stand-in always uses the platform's TLS.</summary>
        public static bool UseAlternateSSLDefaultValue { get; set; }

        /// <summary>Called on the main thread when a request is sent.</summary>
        internal static void EnsureRunner()
        {
            if (s_runner != null && EngineLoop.Roots().Contains(s_runner.gameObject)) { return; }
            GameObject go = new GameObject("~HTTPManager");
            go.hideFlags = HideFlags.HideAndDontSave;
            s_runner = go.AddComponent<HTTPManagerRunner>();
            UnityEngine.Object.DontDestroyOnLoad(go);
        }

        internal static void Post(Action onMainThread) { s_finished.Enqueue(onMainThread); }

        internal static HttpClient ClientFor(TimeSpan connectTimeout)
        {
            lock (s_clients)
            {
                if (!s_clients.TryGetValue(connectTimeout, out HttpClient client))
                {
                    SocketsHttpHandler handler = new SocketsHttpHandler
                    {
                        ConnectTimeout = connectTimeout > TimeSpan.Zero ? connectTimeout : System.Threading.Timeout.InfiniteTimeSpan,
                        AutomaticDecompression = DecompressionMethods.All
                    };
                    client = new HttpClient(handler) { Timeout = System.Threading.Timeout.InfiniteTimeSpan };
                    s_clients[connectTimeout] = client;
                }
                return client;
            }
        }

        internal static void Deliver()
        {
            while (s_finished.TryDequeue(out Action action))
            {
                try { action(); }
                catch (Exception e) { EngineLoop.Report(e); }
            }
        }
    }

    /// <summary>The hidden object's component: delivers the finished requests each frame.</summary>
    internal class HTTPManagerRunner : MonoBehaviour
    {
        private void Update() { HTTPManager.Deliver(); }
    }
}

// Plain stand-in for the HTTP plug-in's (third-party BestHTTP) request and response, not its code:
// Send() runs the request through System.Net.Http.HttpClient off the main thread, and the callback
// gets the response (or null and Exception set) on the main thread through HTTPManager.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Org.BouncyCastle.Crypto.Tls;

namespace BestHTTP
{
    /// <summary>
    /// Only Get, Post and Put exist in this stub, where the library's HTTPMethods also has Head,
    /// Delete, Patch and more.
    /// </summary>
    public enum HTTPMethods
    {
        Get,
        Post,
        Put
    }

    public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);

    public partial class HTTPRequest
    {
        private readonly HTTPMethods _method;
        private readonly OnRequestFinishedDelegate _callback;
        private readonly List<KeyValuePair<string, string>> _headers = new List<KeyValuePair<string, string>>();
        private readonly List<KeyValuePair<string, string>> _fields = new List<KeyValuePair<string, string>>();
        private CancellationTokenSource _abort;

        public HTTPRequest(Uri uri, OnRequestFinishedDelegate callback) : this(uri, HTTPMethods.Get, callback)
        {
        }

        public HTTPRequest(Uri uri, HTTPMethods methodType, OnRequestFinishedDelegate callback)
        {
            Uri = uri;
            _method = methodType;
            _callback = callback;
            UseAlternateSSL = HTTPManager.UseAlternateSSLDefaultValue;
        }

        public Uri Uri { get; private set; }
        public TimeSpan ConnectTimeout { get; set; } = TimeSpan.FromSeconds(20);
        public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(60);
        /// <summary>Kept only: the stand-in checks certificates with the platform's TLS.</summary>
        public ICertificateVerifyer CustomCertificateVerifyer { get; set; }
        public bool UseAlternateSSL { get; set; }
        /// <summary>When set, sent as the body instead of the fields.</summary>
        public byte[] RawData { get; set; }
        /// <summary>Why the request got no response (connection, timeout); null after an abort.</summary>
        public Exception Exception { get; private set; }

        public void AddHeader(string name, string value) { _headers.Add(new KeyValuePair<string, string>(name, value)); }

        public void AddField(string fieldName, string value) { _fields.Add(new KeyValuePair<string, string>(fieldName, value)); }

        public HTTPRequest Send()
        {
            HTTPManager.EnsureRunner();
            _abort = new CancellationTokenSource();
            HttpRequestMessage message = _BuildMessage();
            CancellationToken abort = _abort.Token;
            Task.Run(() => _RunAsync(message, abort));
            return this;
        }

        /// <summary>Stops a sent request; its callback still comes, with no response.</summary>
        public void Abort()
        {
            if (_abort != null) { _abort.Cancel(); }
        }

        partial void _ApplyCredentials(HttpRequestMessage message);

        private HttpRequestMessage _BuildMessage()
        {
            HttpMethod method = _method == HTTPMethods.Post ? HttpMethod.Post : _method == HTTPMethods.Put ? HttpMethod.Put : HttpMethod.Get;
            HttpRequestMessage message = new HttpRequestMessage(method, Uri);
            if (RawData != null) { message.Content = new ByteArrayContent(RawData); }
            else if (_fields.Count > 0) { message.Content = new FormUrlEncodedContent(_fields); }
            foreach (KeyValuePair<string, string> h in _headers)
            {
                if (message.Headers.TryAddWithoutValidation(h.Key, h.Value) || message.Content == null) { continue; }
                message.Content.Headers.Remove(h.Key);
                message.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
            }
            _ApplyCredentials(message);
            return message;
        }

        private async Task _RunAsync(HttpRequestMessage message, CancellationToken abort)
        {
            HTTPResponse response = null;
            Exception error = null;
            using (CancellationTokenSource limit = CancellationTokenSource.CreateLinkedTokenSource(abort))
            {
                if (Timeout > TimeSpan.Zero) { limit.CancelAfter(Timeout); }
                try
                {
                    using (HttpResponseMessage reply = await HTTPManager.ClientFor(ConnectTimeout).SendAsync(message, limit.Token))
                    {
                        response = new HTTPResponse((int)reply.StatusCode, await reply.Content.ReadAsByteArrayAsync(limit.Token));
                    }
                }
                catch (OperationCanceledException e) when (!abort.IsCancellationRequested)
                {
                    error = new TimeoutException("Request timed out after " + Timeout + ": " + Uri, e);
                }
                catch (Exception e) when (!abort.IsCancellationRequested)
                {
                    error = e;
                }
                catch (Exception)
                {
                }
            }
            message.Dispose();
            HTTPManager.Post(() =>
            {
                Exception = error;
                // This stub keeps no request State, unlike the library, whose callback can read a
                // state such as Finished, Error, Aborted or TimedOut; here an abort shows only as
                // a null response with a null Exception.
                if (_callback != null) { _callback(this, response); }
            });
        }
    }

    public class HTTPResponse
    {
        private readonly byte[] _data;

        internal HTTPResponse(int statusCode, byte[] data)
        {
            StatusCode = statusCode;
            _data = data;
        }

        public int StatusCode { get; private set; }

        public string DataAsText { get { return _data == null ? null : Encoding.UTF8.GetString(_data); } }
    }
}

// Plain stand-in for the HTTP plug-in's (third-party BestHTTP) request credentials, not its code.
// Needs the project's own Credentials (src/BestHTTP/Authentication/Credentials.cs) built with the
// stand-ins: the user name and password go out as a Basic authorization header.
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using BestHTTP.Authentication;

namespace BestHTTP
{
    public partial class HTTPRequest
    {
        public Credentials Credentials { get; set; }

        partial void _ApplyCredentials(HttpRequestMessage message)
        {
            if (Credentials == null || message.Headers.Authorization != null) { return; }
            string pair = Credentials.UserName + ":" + Credentials.Password;
            message.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(pair)));
        }
    }
}

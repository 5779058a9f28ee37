// Plain stand-in for the UniWebView plug-in's (third-party) page messages, not its code. Needs the
// project's own UniWebViewMessage (src/UniWebViewMessage.cs) built with the stand-ins.
using System;

public partial class UniWebView
{
    public delegate void ReceivedMessageDelegate(UniWebView webView, UniWebViewMessage message);

    /// <summary>A page asked for a "scheme://path?key=value" url (see ReceiveMessage).</summary>
    public event ReceivedMessageDelegate OnReceivedMessage;

    /// <summary>
    /// The stand-in for the loaded page sending a message url (the page is not run here): raised
    /// as OnReceivedMessage on the main thread, on the next frame.
    /// </summary>
    public void ReceiveMessage(string rawMessage)
    {
        UniWebViewRunner.Ensure();
        UniWebViewRunner.Post(() =>
        {
            if (this && OnReceivedMessage != null) { OnReceivedMessage(this, new UniWebViewMessage(rawMessage)); }
        });
    }
}

// Plain stand-in for the QR reader plug-in's (third-party) decode controller, not its code. There
// is no camera: QRCodeDecodeController.Scan(text) plays the camera reading a code (the Player's
// "scan TEXT" command), and each controller that is active and working raises onQRScanFinished
// with the text. A controller works from when it is enabled until StopWork or its first result;
// Reset makes it work again.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class QRCodeDecodeController : MonoBehaviour
{
    public delegate void QRScanFinished(string str);

    private static readonly List<QRCodeDecodeController> s_enabled = new List<QRCodeDecodeController>();
    private bool _working = true;

    public event QRScanFinished onQRScanFinished;

    public bool IsWorking { get { return _working && isActiveAndEnabled; } }
    public string LastResult { get; private set; }

    /// <summary>The camera reads <paramref name="text"/>; false when no controller was working to take it.</summary>
    public static bool Scan(string text)
    {
        bool taken = false;
        foreach (QRCodeDecodeController c in s_enabled.ToArray().Where(c => c && c.IsWorking))
        {
            taken = true;
            c._working = false;
            c.LastResult = text;
            if (c.onQRScanFinished != null) { c.onQRScanFinished(text); }
        }
        return taken;
    }

    public void StopWork() { _working = false; }

    /// <summary>Clears the last result and reads again.</summary>
    public void Reset()
    {
        LastResult = null;
        _working = true;
    }

    private void OnEnable() { if (!s_enabled.Contains(this)) { s_enabled.Add(this); } }

    private void OnDisable() { s_enabled.Remove(this); }

    private void OnDestroy() { s_enabled.Remove(this); }
}

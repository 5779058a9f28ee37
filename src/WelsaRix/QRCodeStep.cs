/*
 * Connects a QR decoder to a callback, and stops and resets the decoder whenever this object is
 * disabled.
 */
using UnityEngine;
using UnityEngine.Events;

namespace WelsaRix
{
    public class QRCodeStep : MonoBehaviour
    {
        public QRCodeDecodeController qrController;

        [HideInInspector]
        public UnityAction<string> callbackQRCodeValidated;

        #region MonoBehaviour

        void Start()
        {
            if (qrController != null)
            {
                // The callback is wrapped when Start runs, so callbackQRCodeValidated must be
                // assigned before then. Later assignments are not seen.
                qrController.onQRScanFinished += new QRCodeDecodeController.QRScanFinished(callbackQRCodeValidated);               
            }               
        }

        void OnDisable() { Reset(); }

        #endregion

        #region Public
        public void Reset()
        {
            qrController.StopWork();
            qrController.Reset();
        }
        #endregion
    }
}

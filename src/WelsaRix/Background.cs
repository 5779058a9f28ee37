/*
 * Drives the background Animator's IsHome flag from home enter and leave events, and logs render
 * texture diagnostics on Start. It looks up a loaded RenderTexture and records its format, then
 * checks every RenderTextureFormat value against the device. From this it builds a list of
 * supported format names and notes whether the found format is among them. Problems are only
 * written to the error log; nothing else changes.
 */
using System;
using UnityEngine;
using UnityEngine.Video;

namespace WelsaRix
{
    public class Background : MonoBehaviour
    {
        // Privates   
        RenderTexture _rendrerTx;
        RenderTextureFormat _renderFmt;
        bool _formatSupported;

        Animator _animator;
        // Unity API
        //------------------------------------------------------------
        void Start()
        {
            _animator = GetComponent<Animator>();
            // Registered before the support checks, so the early return below never stops the home
            // animation from working.
            EventManager.Instance.RegisterEvent(this, EventSignal.HomeEnter, _OnHomeEnter);
            EventManager.Instance.RegisterEvent(this, EventSignal.HomeLeave, _OnHomeLeave);

            string os = SystemInfo.operatingSystem
                + ", " + SystemInfo.graphicsDeviceVendor
                + ", " + SystemInfo.graphicsDeviceName;

            // Finds any loaded RenderTexture; if none exists, the format stays at the enum's
            // default value and is still checked.
            _rendrerTx = UnityEngine.Object.FindObjectOfType<RenderTexture>();
            if ( null != _rendrerTx )
            {
                _renderFmt = _rendrerTx.format;
            }

            bool isSupported = SystemInfo.supportsRenderTextures;
            if ( false == isSupported )
            {
                Debug.LogError ( "RenderTexture not supported by " + os );
                return;
            }

            string supported = string.Empty;
            int supportedCount = 0;
            var values = Enum.GetValues(
                    typeof ( RenderTextureFormat )
                );
            foreach ( RenderTextureFormat fmt in values )
            {
                bool isTxFmtSupported =
                    SystemInfo.SupportsRenderTextureFormat ( fmt );
                if ( false == isTxFmtSupported )
                {
                    continue;
                }
                supportedCount++;
                // Each supported name is preceded by a space and a period ends the list, e.g. " A
                // B." for two formats.
                supported += " " + fmt.ToString();
                if ( fmt == _renderFmt )
                {
                    _formatSupported = true;
                }
            }
            supported += ".";
            if ( false == _formatSupported )
            {
                string   error =
                    "Current RenderTextureFormat("
                    + _renderFmt.ToString() + ") not supported by "
                    + os;
                Debug.LogError ( error );

                Debug.LogError ( "This device supports: " + supported );
            }
        }

        /// <summary>
        /// Both event handlers ignore their argument and only set the Animator flag.
        /// </summary>
        private void _OnHomeEnter(object arg)
        {
            _OnHomeSignal(true);
        }

        private void _OnHomeLeave(object arg)
        {
            _OnHomeSignal(false);
        }

        private void _OnHomeSignal(bool entering)
        {
            _animator.SetBool("IsHome", entering);
        }
    };
};

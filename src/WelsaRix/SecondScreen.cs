/*
 * Shows a web page in a UniWebView on a landscape-only screen. Awake claims the static instance
 * and takes the page and check addresses from a saved server setting when one exists. It then
 * starts a coroutine that requests the check address: only a request without error goes on to
 * build the web view, otherwise the error popup shows and its retry button repeats the check.
 * Loading rewrites the page address with the app version and a language code and keeps the loading
 * text up until the page reports success. Pausing or resuming the app is passed to the page as a
 * script call.
 */
using UnityEngine;
using UnityEngine.UI;
using Localization;
using System;
using System.Collections;

namespace WelsaRix
{
    public class SecondScreen : MonoBehaviour
    {
        /// <summary>
        /// The first instance to wake keeps this; a later one leaves it unchanged and skips all of
        /// Awake's setup, including loading.
        /// </summary>
        private static SecondScreen s_instance;
        /// <summary>
        /// Single instance implementation
        /// </summary>
        public static SecondScreen Instance
        {
            get
            {
                return s_instance;
            }
        }

        [SerializeField] private GameObject _loadingText;
        [SerializeField] private GameObject _TabletView;
        [SerializeField] private GameObject _errorPopup;
        
        [Header("The header text")]
        [SerializeField] private LocalizedText _headerText;

        [Header("The main text")]
        [SerializeField] private LocalizedText _bodyText;

        [Header("Retry button")]
        [SerializeField] private GameObject _retryButton;
        
        [SerializeField]
        private GameObject webViewObj;

        private UniWebView webView;
        private bool _isConnected;
        private string _secondScreenURL = "https://release-web-versionNumber.game.example/?minimalUI";
        /// <summary>
        /// Fetched only to test reachability; any request error counts as offline.
        /// </summary>
        private string _connectionCheckURL = "https://www.google.com";

        private void Start()
        {          
        	Screen.autorotateToPortrait = false;
        	Screen.autorotateToPortraitUpsideDown = false;
            Screen.autorotateToLandscapeLeft = true; //NOTE: for the purpose of fixing left/right presentation
            Screen.autorotateToLandscapeRight = true; //NOTE: for the purpose of fixing left/right presentation            
			Screen.orientation = ScreenOrientation.LandscapeLeft; //NOTE: for the purpose of fixing left/right presentation
            // With portrait autorotation turned off above, AutoRotation lets the device turn only
            // between the two landscape orientations.
            Screen.orientation = ScreenOrientation.AutoRotation;
          
            // Registered in Start, after Awake has already begun the first check.
            _retryButton.GetComponent<Button>().onClick.AddListener(() => { _Retry(); });
        }

        private void Awake()
        {
            if (s_instance != null)
            {
                return;
            }

            s_instance = this;
            _errorPopup.gameObject.SetActive(false);
            // The server setting (see MasterNetManager) points the page and the connectivity check
            // at its host.
            string address = PlayerPrefs.GetString(MasterNetManager.SERVER_SETTING_KEY, string.Empty);
            if (!string.IsNullOrEmpty(address))
            {
                _secondScreenURL = "http://" + address + "/?minimalUI";
                _connectionCheckURL = "http://" + address + "/";
            }

            _showWebview();
        }
        
        public void SetDebugURLAndLoadWebview(string url)
        {
            _secondScreenURL = url;
            _showWebview();
        }

        private void _showWebview()
        {
            // The check finishes in a later frame; its callback then either shows the popup or
            // builds the web view.
            StartCoroutine(this.checkInternetConnection((isConnected) =>
            {
                if (!isConnected)
                {
                    Debug.Log("Error. Check internet connection!");
                    _errorPopup.gameObject.SetActive(true);
                }
                else
                {
                    _errorPopup.gameObject.SetActive(false);
                    _LoadWebview();
                }
            }));
        }

        private void _LoadWebview()
        {              
            // The rewritten address replaces the field before the language code is appended with
            // "&", which relies on the address already carrying a query string, as both built-in
            // forms do.
            _secondScreenURL = ConnectionManager.ReplaceAppVersionInGameServerURL(_secondScreenURL);            
			_secondScreenURL = _secondScreenURL + "&lang=" + LocalizationManager.Instance.ComputeLanguageCode();
            _loadingText.SetActive(true);
            
            // A fresh copy of the webViewObj prefab is made on each load and parented under this
            // object; its UniWebView component does the loading.
            GameObject webObj = Instantiate(webViewObj);
            webObj.transform.parent = this.gameObject.transform;
    		// Remote inspection of the page is allowed only in development builds.
    		UniWebView.SetWebContentsDebuggingEnabled(Debug.isDebugBuild);

            webView = webObj.GetComponent<UniWebView>();
            webView.url = _secondScreenURL;
            webView.AddPermissionRequestTrustSite(_secondScreenURL);
            // Links the page opens go to the system browser, and zero insets leave no margin
            // around the view.
            webView.openLinksInExternalBrowser = true;
            webView.insets = new UniWebViewEdgeInsets(0, 0, 0, 0);
            webView.OnLoadComplete += _OnComplete;
            webView.Load();
        }

        private void _OnComplete(UniWebView webView, bool success, string err)
        {
            if (success)
            {		
				_loadingText.SetActive(false);
            }
            else
            {
                // On failure the loading text stays visible and _TabletView is shown as well.
                _TabletView.SetActive(true);
                Debug.LogError("SecondScreen: Can't load second screen on the web view");
            }
        }

        private IEnumerator checkInternetConnection(Action<bool> action)
        {
            WWW www = new WWW(_connectionCheckURL);
            // Yielding the WWW resumes this coroutine once the request has completed.
            yield return www;
            if (www.error != null)
            {
                action(false);
            }
            else
            {
                action(true);
            }
        }

        private void _Retry()
        {
            Debug.Log("Retry");
            _showWebview();
        }
        
        void OnApplicationPause(bool PauseStatus)
        {
            Debug.Log("isGamePausedForTablet :" + PauseStatus);

            // Nothing is sent while no web view exists, which is the case until a connectivity
            // check has passed.
            if (webView == null)
            {
                return;
            }

            if (PauseStatus == true)
            {
                // Calls the page's global isGamePausedForTablet function with the pause state.
                webView.EvaluatingJavaScript("isGamePausedForTablet(true)");
            }
            else
            {
                webView.EvaluatingJavaScript("isGamePausedForTablet(false)");
            }
        }
    }

}

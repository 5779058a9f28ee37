/*
 * A popup that shows account identifiers, a Google Play Games toggle and one button for each
 * configured web link. On each show, _OnPreShow fills the identifier texts, instantiates the
 * toggle and the link buttons under one parent and records them in _objectList. _OnPreHide
 * destroys those objects, so the next show rebuilds them from current data. Link buttons open the
 * generic web view popup, or an error prompt with retry when there is no connection. Toggling
 * Google Play saves the new permission, shows a loading view and waits for a callback that hides
 * it, resyncs the animator and closes this popup if the permission is now granted.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections.Generic;
using Localization;
using System.Linq;

namespace WelsaRix
{
    //
    // Controller for the web view (displays a web content)
    //
    public class WebViewPopUp : ControllerView
    {
        [Header("WebView UI")]
        [SerializeField]
        Button _closeWebViewPopUp;

        [Header("Button")]
        [SerializeField]
        GameObject _webViewButtonObj;

        [SerializeField]
        GameObject _webViewButtonParent;

        /// <summary>
        /// Holds every object instantiated during one show; it is emptied in _OnPreHide.
        /// </summary>
        List<UnityEngine.Object> _objectList = new List<UnityEngine.Object>();

        [Header("DCID info")]
        [SerializeField]
        Text _DCID;
        [SerializeField]
        Text _version;
        [SerializeField]
        Text _trackingID;

        [Header("HealthKitToggle")]
        [SerializeField]
        GameObject _togglePrefabObj;
        GameObject _toggleHealth;
        GameObject _toogleGooglePlay;
        Toggle _healthKitToggle;
        Animator _healthKitToggleAnimator;
        Toggle _googlePlayToggle;
        Animator _googlePlayToggleAnimator;
        Text _gpgText;

        [Header("Restore purchase iOS")]
        [SerializeField]
        Button _restorePurchaseButton;

        [Header("Used to activate in debug mode the loc debug")]
        [SerializeField]
        Toggle _toggleActivateDebug;

        [SerializeField]
        Canvas _mainCanvas;

        int _topGradient;
        int _leftGradient;

        bool _isGGPactivated;
        bool _isHealthKitactivated;
        protected override void _OnInitialize()
        {
            _id = ControllerViewID.WebViewPopup;
            _type = ViewType.Popup;
            
            _closeWebViewPopUp.onClick.AddListener(() => { _CloseWebPopup(); });
            // The debug-localization toggle is hidden at initialization; _OnPreShow still wires it
            // up.
            _toggleActivateDebug.gameObject.SetActive(false);
        }

        
        protected override void _OnPreShow(ControllerView contrViewToHide)
        {
            _DCID.text = "DCID : " + AppCoreDatas.Instance.PlayerID;
            _version.text = "v"+Application.version;
            _trackingID.text = "USID : " + DNAManager.Instance.ProfileId;
            _restorePurchaseButton.gameObject.SetActive(false);
            if (Application.isPlaying)
            {
                // Added on each show and removed in _OnPreHide, so listeners do not pile up.
                // Setting isOn afterwards fires the listener only on a change, and then it writes
                // back the same value.
                _toggleActivateDebug.onValueChanged.AddListener(
                checkmark => { LocalizationManager.Instance.isDebugMode = checkmark; });
                _toggleActivateDebug.isOn = LocalizationManager.Instance.isDebugMode;
            }

            _toogleGooglePlay = Instantiate(_togglePrefabObj) as GameObject;
            _toogleGooglePlay.gameObject.SetParent(_webViewButtonParent);

            // The prefab root carries the Button that receives clicks. The child with this name
            // holds the Toggle and Animator that display the state.
            var googleTextGo = _toogleGooglePlay.FindGameObject("TogggleButton");
            var googleToggleGo= _toogleGooglePlay.GetComponent<Button>();
            _googlePlayToggle = googleTextGo.GetComponent<Toggle>();
            _googlePlayToggleAnimator = googleTextGo.GetComponent<Animator>();
            var gpgText = AppCoreDatas.Instance.IsGPGAllowed;
            _googlePlayToggle.isOn = gpgText;

            _googlePlayToggleAnimator.SetBool("isOn", gpgText);

            _objectList.Add(_toogleGooglePlay);
            var text = _toogleGooglePlay.GetComponentInChildren<LocalizedText>();
            text.SetLocId(LocalizationManager.PP_WEBVIEW_GGP);
            _isGGPactivated = gpgText;
            // The click inverts the stored permission rather than reading the toggle, so the
            // result follows AppCoreDatas even if the toggle is out of sync. The snap sound plays
            // only when enabling.
            googleToggleGo.onClick.AddListener(() =>
            {
                _isGGPactivated = !AppCoreDatas.Instance.IsGPGAllowed;
                if(_isGGPactivated)
                    AudioManagerScript.Instance.Play(SoundIDEnum.Snap);
                _OnGooglePlayValueChanged(_isGGPactivated);
            });

            // Link buttons are appended under the same parent after the Google Play toggle.
            _LoadLinkButtons(AppCoreDatas.Instance.webViewLinks);
        }

        protected override void _OnPreHide(ControllerView contrViewToShow)
        {
            // Destroying the instantiated objects also removes the click listeners attached to
            // them.
            for (int i = 0; i < _objectList.Count; i++)
                Destroy(_objectList[i]);
            _objectList.Clear();
            _toggleActivateDebug.onValueChanged.RemoveAllListeners();
            _restorePurchaseButton.onClick.RemoveAllListeners();
        }


        /// <summary>
        /// Back closes the popup and reports the back action as handled.
        /// </summary>
        protected override bool _OnBack(bool fromKey)
        {
            _CloseWebPopup();
            return true;

        }

        protected override bool _CustomShowSound()
        {
            AudioManagerScript.Instance.Play(SoundIDEnum.SwishSmall);
            return true;
        }

        protected override bool _CustomHideSound()
        {
            AudioManagerScript.Instance.Play(SoundIDEnum.SwishSmall);
            return true;
        }

        void _CloseWebPopup()
        {
            AudioManagerScript.Instance.Play(SoundIDEnum.Snap);
            UIManager.Instance.HideView(this);
        }

        void _OpenLink(string urlLink)
        {
            // Connectivity is checked at click time; when offline, the generic web view is not
            // opened.
            if (ConnectionManager.Instance.GetInternetConnectionType() == ConnectionManager.InternetCnnectionType.NotConnected)
            {
                MasterNetManager.Instance.PromptErrorPopupAndTryAgain();
                return;
            }

            var webView = UIManager.Instance.GetController<GenericWebViewPopUp>(ControllerViewID.GenericWebView);

            webView.SetupUrl(urlLink);
            UIManager.Instance.ShowView(ControllerViewID.GenericWebView);
        }

        /// <summary>
        /// Creates one button per entry, named after urlName plus "_Button". urlLink is copied into
        /// a local so each click handler keeps its own entry's link. An empty list adds no buttons.
        /// </summary>
        void _LoadLinkButtons(List<WebViewType> listWebView)
        {

            for (int i = 0; i < listWebView.Count; i++)
            {
                var webView = listWebView[i];
                var urlRef = Instantiate(_webViewButtonObj) as GameObject;
                urlRef.gameObject.SetParent(_webViewButtonParent);
                urlRef.gameObject.name = webView.urlName + "_Button";
                _objectList.Add(urlRef);
                var text = urlRef.GetComponentInChildren<Text>();
                text.text = webView.urlName;
                var urlLinks = webView.urlLink;

                urlRef.GetComponent<Button>().onClick.AddListener(() =>
                {
                    AudioManagerScript.Instance.Play(SoundIDEnum.Snap);
                    _OpenLink(urlLinks);
                });
            }

            // Moves the restore button to the end of its parent's children, so it stays after the
            // buttons just added when they share that parent.
            _restorePurchaseButton.transform.SetAsLastSibling();
        }

       /// <summary>
       /// The animator is set to the requested value first. The callback then resyncs it from the
       /// stored permission, which the first-party call may have changed, and closes the popup only
       /// if the permission ends up granted.
       /// </summary>
       void _OnGooglePlayValueChanged(bool isValueChanged)
        {//This comes from a simple click on the toggle

            OnSetToggleAnimation(isValueChanged);

            AppCoreDatas.Instance.IsGPGAllowed = isValueChanged;

            UIManager.Instance.ShowView(ControllerViewID.LoadingView);

           FirstPartyManager.Instance.OnGPGToggle(isValueChanged, () =>
            {
                 UIManager.Instance.HideView(ControllerViewID.LoadingView);
                _googlePlayToggleAnimator.SetBool("isOn", AppCoreDatas.Instance.IsGPGAllowed);
                if(AppCoreDatas.Instance.IsGPGAllowed)
                    _CloseWebPopup();
            });
            
        }

       /// <summary>
       /// Drives only the animator's isOn flag and logs the value; the Toggle component is not
       /// changed here.
       /// </summary>
       public void OnSetToggleAnimation(bool isOn)
       {
           Debug.Log("Google available" +isOn);
           _googlePlayToggleAnimator.SetBool("isOn", isOn);
       }
       

    }
}

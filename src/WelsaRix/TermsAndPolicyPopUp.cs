/*
 * Shows a popup where the player must tick a toggle before accepting the terms. At setup the
 * accept button is disabled and listeners are attached. Each button plays a sound on click and
 * also gets a separate action registered through the UI manager. The toggle's listener plays a
 * sound, fires a highlight or normal trigger, and enables or disables the accept button. The
 * privacy and EULA buttons open the generic web view popup on a base address plus the two-letter
 * language code. Accepting shows the welcome view, hides this popup and sends the EULA event.
 */
using Localization;
using UnityEngine;
using UnityEngine.UI;

namespace WelsaRix
{
    public class TermsAndPolicyPopUp : ControllerView
    {
        #region Serialized attributes

        [SerializeField]
        Button _iAcceptButton = default(Button);

        [SerializeField]
        Toggle _acceptToggle = default(Toggle);

        [SerializeField]
        Button _privacyPolicyBtn = default(Button);

        [SerializeField]
        Button _eulaBtn = default(Button);

        [SerializeField]
        GameObject _webViewObjectParent = default(GameObject);

        [SerializeField]
        GameObject _webViewObject = default(GameObject);

        #endregion

        #region Public attributes
        public GameObject _closeViewbutton;
        #endregion

        #region Private attributes

        private string _privacyPolicyLink = "https://legal.studio.example/privacypolicy/";
        private string _eulaLink = "https://legal.studio.example/eula/";
        private FPSManager.FPSValue _FPSValue = FPSManager.FPSValue.MIN_FPS;

        #endregion

        #region Controller methods

        protected override void _OnInitialize()
        {
            // Set desired _type and _id
            _id = ControllerViewID.PolicyAndTermsView;
            _type = ControllerView.ViewType.Popup;

            // Accept stays disabled until the toggle is first turned on.
            _iAcceptButton.interactable = false;

            _AddListeners();
        }
        #endregion

        #region Events methods

        private void _AddListeners()
        {
            // The sound is played straight from onClick; the button's real action is registered
            // separately with the UI manager.
            _privacyPolicyBtn.onClick.AddListener(() =>
            {
                AudioManagerScript.Instance.Play(SoundIDEnum.Snap, 1.0f);
            });

            UIManager.Instance.AddDelayedButtonClickAction(_privacyPolicyBtn, () =>
            {
                // The two-letter language code is appended directly to the link, for example
                // ".../privacypolicy/" followed by "fr".
                _OpenLink(_privacyPolicyLink + LocalizationManager.Instance.TwoLetterLang());
            }, true);

            _eulaBtn.onClick.AddListener(() =>
            {
                AudioManagerScript.Instance.Play(SoundIDEnum.Snap, 1.0f);
            });

            UIManager.Instance.AddDelayedButtonClickAction(_eulaBtn, () =>
            {
                _OpenLink(_eulaLink + LocalizationManager.Instance.TwoLetterLang());
            }, true);

            _iAcceptButton.onClick.AddListener(() =>
            {
                AudioManagerScript.Instance.Play(SoundIDEnum.Snap, 1.0f);
            });
            UIManager.Instance.AddDelayedButtonClickAction(_iAcceptButton, () =>
            {
                // The toggle is checked again at click time, so accepting does nothing while it is
                // off.
                if (_acceptToggle.isOn)
                {   
                    // The welcome view is shown before this popup is hidden.
                    UIManager.Instance.ShowView(ControllerViewID.WelcomeView);
                    UIManager.Instance.HideView(this);
                    DNAManager.Instance.SendGameEula();
                }
            }, true);

            Button _closeView = _closeViewbutton.GetComponent<Button>();
            _closeView.onClick.AddListener(() =>
            {
                AudioManagerScript.Instance.Play(SoundIDEnum.SnapBack, 1.0f);
                // The close button hides only itself; the popup stays open.
                this._closeViewbutton.SetActive(false);
            });
            _acceptToggle.onValueChanged.AddListener((bool isOn) =>
            {
                if (isOn)
                {
                    AudioManagerScript.Instance.Play(SoundIDEnum.Checkbox_On, 1.0f);
                }
                else
                {
                    AudioManagerScript.Instance.Play(SoundIDEnum.Checkbox_Off, 1.0f);
                }
                // Turning the toggle on fires its highlighted trigger, and turning it off fires
                // the normal trigger, so the animator follows the checkbox state.
                string triggerName = isOn ? _acceptToggle.animationTriggers.highlightedTrigger: _acceptToggle.animationTriggers.normalTrigger;
                _acceptToggle.animator.SetTrigger(triggerName);
                _iAcceptButton.interactable = isOn;
            });

            // The close button starts hidden.
            _closeViewbutton.SetActive(false);
        }
        protected override void _OnPreShow(ControllerView contrViewToShow)
        {
            // The popup runs at the low frame rate setting both when shown and when it regains
            // focus.
            FPSManager.Instance.SetFPSForCurrentView(_FPSValue);
        }

        protected override ControllerView.PopupCustomBack _GetCustomBackgroundType()
        {
            return ControllerView.PopupCustomBack.Generic;
        }

        protected override void _OnReFocus(ControllerView popupHide)
        {
            FPSManager.Instance.SetFPSForCurrentView(_FPSValue);
        }

        private void _OpenLink(string urlLink)
        {
            Debug.Log("Privacy Policy ur link " + urlLink);

            // The web view popup is given its address before it is shown, so it opens on that
            // page.
            GenericWebViewPopUp webViewGenericPopUp = UIManager.Instance.GetController<GenericWebViewPopUp>(ControllerViewID.GenericWebView);

            webViewGenericPopUp.SetupUrl(urlLink);
            UIManager.Instance.ShowView(ControllerViewID.GenericWebView);
        }

        private void _OnLoadCompleted(UniWebView webview, bool success, string err)
        {
            if (success)
            {
                UIManager.Instance.HideView(ControllerViewID.LoadingView);
                this._closeViewbutton.SetActive(true);
            }
        }
        
        #endregion
    }
}

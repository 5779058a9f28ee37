/*
 * Sets up a shop cell with privacy policy and terms of use buttons. Each tap plays a snap sound
 * and, through a delayed click action, opens the matching page in the shared web view pop-up, with
 * the current two-letter language code appended to the page's base address.
 */
using EnhancedUI.EnhancedScroller;
using WelsaRix;
using Opencoding.CommandHandlerSystem;
using UnityEngine;
using UnityEngine.UI;


public class AppleCompliancePayementShop : BaseObjectCoverflowScroll {

    public Button termsOfUse;
    public Button privacyPolicyBtn;
    private AppleCompliancePayementData _appleCompliancePayementData;

    /// <summary>
    /// Both base addresses end in a slash, so an appended code such as "fr" becomes the final path
    /// segment.
    /// </summary>
    private string _privacyPolicyLink = "https://legal.example/privacypolicy/";
    private string _termsOfUseLink = "https://legal.example/termsofuse/";

    public override void SetData(BaseScrollerObject data) {
        base.SetData(data);

        _appleCompliancePayementData = (AppleCompliancePayementData) data;
        // Listeners are cleared before being added on every SetData, so a reused cell keeps
        // a single sound and link open per tap.
        privacyPolicyBtn.onClick.RemoveAllListeners();
        termsOfUse.onClick.RemoveAllListeners();
        privacyPolicyBtn.onClick.AddListener(() => {
            AudioManagerScript.Instance.Play(SoundIDEnum.Snap);
        });
        UIManager.Instance.AddDelayedButtonClickAction(privacyPolicyBtn, () => {
            _OpenLink(_privacyPolicyLink + Localization.LocalizationManager.Instance.TwoLetterLang());
        }, true);
        termsOfUse.onClick.AddListener(() => {
            AudioManagerScript.Instance.Play(SoundIDEnum.Snap);
        });
        UIManager.Instance.AddDelayedButtonClickAction(termsOfUse, () => {
            _OpenLink(_termsOfUseLink + Localization.LocalizationManager.Instance.TwoLetterLang());
        }, true);
    }
    
    /// <summary>
    /// Gets the web view pop-up controller, gives it the URL, and only then shows the view.
    /// </summary>
    private void _OpenLink(string urlLink) {
        GenericWebViewPopUp popUp = UIManager.Instance.GetController<GenericWebViewPopUp>(ControllerViewID.GenericWebView);
        popUp.SetupUrl(urlLink);
        UIManager.Instance.ShowView(ControllerViewID.GenericWebView);
    }
    
}

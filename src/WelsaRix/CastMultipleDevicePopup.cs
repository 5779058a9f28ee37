/*
 * Two-button popup whose No and Ok buttons are both created at initialization in one container;
 * their labels and animations are refreshed before each show. No plays a snap-back sound, hides
 * the popup and afterwards shows CoverFlowView unless the current page is OnBoardingView. Ok plays
 * a snap sound, hides the popup and afterwards shows the cast device list popup. Both navigate
 * only from the hide's completion callback, so the next view appears after this popup is gone.
 */
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine;

namespace WelsaRix
{
    public class CastMultipleDevicePopup : ControllerView
    {

        [Header("View")]
        [SerializeField]
        private GameObject _containerButton;
        private GenericButton _buttonTemplateNo;
        private GenericButton _buttonTemplateOk;
        protected override void _OnInitialize()
        {
            _id = ControllerViewID.CastMultipleDevicePopup;
            _type = ViewType.Popup;

            _buttonTemplateNo = UIManager.Instance.InstantiateButton(_containerButton, GenericButton.ButtonPopupType.No, delegate 
            {
                AudioManagerScript.Instance.Play(SoundIDEnum.SnapBack);

                UnityEngine.Events.UnityAction oncomplete = delegate
                {
                    UIManager uim = UIManager.Instance;
                    OnBoardingView onboard = uim.GetController<OnBoardingView>(ControllerViewID.OnBoardingView);
                    // Checked inside the completion callback, so the page is read after the hide
                    // has finished.
                    if(uim.CurrentPage != ControllerViewID.OnBoardingView)
                    {
                        UIManager.Instance.ShowView(ControllerViewID.CoverFlowView);
                    }
                };

                UIManager.Instance.HideView(this, null, oncomplete);
            });
            _buttonTemplateOk = UIManager.Instance.InstantiateButton(_containerButton, GenericButton.ButtonPopupType.Ok, delegate
            {
                AudioManagerScript.Instance.Play(SoundIDEnum.Snap);
                UnityEngine.Events.UnityAction oncomplete = delegate
                {
                    // Opening the list runs its pre-show, which rebuilds the device rows.
                    UIManager.Instance.ShowView(ControllerViewID.CastListDialogPopup);
                };
                UIManager.Instance.HideView(this, null, oncomplete);
            });
        }

        protected override void _OnPreShow(ControllerView contrViewToHide)
        {
            _ButtonSetup();
        }
        private void _ButtonSetup()
        {
            // Each label comes from UIManager by button type, so No and Ok each get the text for
            // their own type.
            _buttonTemplateNo.buttonTxt.SetText(UIManager.Instance.SetButtonTextFromType(_buttonTemplateNo.buttonPopupType));
            UIManager.Instance.PlayButtonAnimation(_buttonTemplateNo.buttonPopupType.ToString(), _buttonTemplateNo.buttonAnimator);

            _buttonTemplateOk.buttonTxt.SetText(UIManager.Instance.SetButtonTextFromType(_buttonTemplateOk.buttonPopupType));
            UIManager.Instance.PlayButtonAnimation(_buttonTemplateOk.buttonPopupType.ToString(), _buttonTemplateOk.buttonAnimator);
        }
    }
}

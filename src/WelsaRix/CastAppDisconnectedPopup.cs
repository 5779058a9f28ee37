/*
 * Popup with a single Ok button that hides the popup and plays a snap-back sound. The button is
 * created once at initialization inside the serialized container, and its label and animation are
 * refreshed before every show through UIManager.
 */
using UnityEngine.UI;
using UnityEngine;
using UnityEngine.Events;

namespace WelsaRix
{
    public class CastAppDisconnectedPopup : ControllerView
    {

        /// <summary>
        /// Parent object that the Ok button is instantiated under during initialization.
        /// </summary>
        [SerializeField]
        [Header("Container button instantiated")]
        private GameObject _containerButton;

        private GenericButton _buttonTemplateClose;

        protected override void _OnInitialize()
        {
            _id = ControllerViewID.CastAppDisconnectedPopup;
            _type = ViewType.Popup;

            // setup buttons
            _buttonTemplateClose = UIManager.Instance.InstantiateButton(_containerButton, GenericButton.ButtonPopupType.Ok, delegate
            {
                UIManager.Instance.HideView(this, null);
                AudioManagerScript.Instance.Play(SoundIDEnum.SnapBack);
            });
        }

        protected override void _OnPreShow(ControllerView contrViewToHide)
        {
            _HandleButtonSetUp();
        }

        private void _HandleButtonSetUp()
        {
            // Text and animation are both looked up from the button's popup type, which is Ok
            // here.
            _buttonTemplateClose.buttonTxt.SetText(UIManager.Instance.SetButtonTextFromType(_buttonTemplateClose.buttonPopupType));
            UIManager.Instance.PlayButtonAnimation(_buttonTemplateClose.buttonPopupType.ToString(), _buttonTemplateClose.buttonAnimator);
        }
    }
}

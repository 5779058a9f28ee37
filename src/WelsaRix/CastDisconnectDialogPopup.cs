/*
 * Cast control popup that shows a device name set through Setup, a volume slider, a close button
 * and a disconnect toggle. Slider changes go straight to ChromecastLauncher.SetCastVolume. Each
 * show refreshes the generic button's localized label and puts the toggle back on. Switching the
 * toggle notifies CastDefaultUI, hides this popup and, once it is hidden, shows MetaPopup with a
 * disconnected message. Closing plays a sound, hides the popup and tells CastDefaultUI that the
 * dialog was closed.
 */
using UnityEngine.UI;
using UnityEngine.Networking;
using UnityEngine;



namespace WelsaRix
{
    public class CastDisconnectDialogPopup : ControllerView
    {
        [Header("View")]
        public Button closeButton;
        public GameObject disconnectButton;
        private GenericButton _disconnectedButtonGeneric;
        public Text deviceName;
        public Slider volumeSlider;
        [SerializeField]
        private Toggle _disconnectToggle;

        [Header("Generic button cont")]
        public GameObject containerGenericButton;

        protected override void _OnInitialize()
        {
            _id = ControllerViewID.CastDisconnectDialogPopup;
            _type = ViewType.Popup;

            closeButton.onClick.AddListener(() =>
            {
                AudioManagerScript.Instance.Play(SoundIDEnum.SnapBack);
                UIManager.Instance.HideView(this, null);
                CastDefaultUI.GetInstance().OnCloseDisconnectDialog();
            });

            // The click action is empty; the text and animation of this button are set in
            // _ButtonSetup on each show.
            _disconnectedButtonGeneric = UIManager.Instance.InstantiateButton(containerGenericButton, GenericButton.ButtonPopupType.Ok, () => { });
            volumeSlider.onValueChanged.AddListener((value) =>
            {
                ChromecastLauncher.GetInstance().SetCastVolume(value);

            });

            // A change made by the user starts a disconnect; the show sets the toggle back on
            // without raising this.
            _disconnectToggle.onValueChanged.AddListener((value) =>
            {
                // The animator trigger follows the new value, so turning the toggle off fires
                // isOff.
                _disconnectButtonAnim(value);
                // The device is read here and captured by the completion delegate, which still
                // uses it after the hide.
                CastDevice selectedDevice = ChromecastLauncher.GetInstance().GetSelectedCastDevice();
                CastDefaultUI.GetInstance().OnDisconnectButtonTapped();

                UnityEngine.Events.UnityAction oncomplete = delegate
                {
                    UIManager uim = UIManager.Instance;
                    Localization.LocalizationManager loz = Localization.LocalizationManager.Instance;
                    string popupText = loz.GetLocalizedString(Localization.LocalizationManager.CC_CHROMECAST_DISCONNECTED);
                    // With no selected device, the message is shown without the extra device-name
                    // line.
                    if (selectedDevice != null)
                    {
                        popupText = popupText + "\n" + selectedDevice.DeviceName;
                    }

                    MetaPopup meta = uim.GetController<MetaPopup>(ControllerViewID.MetaPopup);
                    meta.SetOneButtonPopup(popupText, delegate
                    {
                        uim.HideView(meta, null);
                        AudioManagerScript.Instance.Play(SoundIDEnum.Snap);
                    }, string.Empty);

                    uim.ShowView(meta, null);
                };

                // The message popup is only shown from the hide's completion callback, after this
                // popup has finished hiding.
                UIManager.Instance.HideView(this, null, oncomplete);
            });
        }

        public void Setup(string name)
        {
            deviceName.text = name;
        }

        protected override void _OnPreShow(ControllerView contrViewToHide)
        {
            _ButtonSetup();
            _disconnectToggle.SetIsOnWithoutNotify(true);
            // The animator is driven directly because the silent reset above raises no listener.
            _disconnectButtonAnim(true);
        }

        private void _disconnectButtonAnim(bool value)
        {
            // These trigger names must exist on the Animator attached to the toggle.
            var stringTrigger = value ? "isOn" : "isOff";
            _disconnectToggle.GetComponent<Animator>().SetTrigger(stringTrigger);
        }

        private void _ButtonSetup()
        {
            _disconnectedButtonGeneric.buttonTxt.SetText(Localization.LocalizationManager.Instance.GetLocalizedString(Localization.LocalizationManager.CC_CHROMECAST_DISCONNECT_BUTTON));
            UIManager.Instance.PlayButtonAnimation(_disconnectedButtonGeneric.buttonPopupType.ToString(), _disconnectedButtonGeneric.buttonAnimator);
        }
    }
}

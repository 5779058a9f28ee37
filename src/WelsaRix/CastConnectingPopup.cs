/*
 * Popup that, before every show, displays the name of the device currently selected in
 * ChromecastLauncher.
 */
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine;

namespace WelsaRix
{
    public class CastConnectingPopup : ControllerView
    {
        [SerializeField]
        private Text _castDeviceName;


        protected override void _OnInitialize()
        {
            _id = ControllerViewID.CastConnectingPopup;
            _type = ViewType.Popup;
        }

        protected override void _OnPreShow(ControllerView contrViewToHide)
        {
            CastDevice selectedDevice = ChromecastLauncher.GetInstance().GetSelectedCastDevice();
            // DeviceName is read without a null check, so a device must be selected before this
            // popup is shown.
            _castDeviceName.text = selectedDevice.DeviceName;
        }
    }
}

/*
 * Popup whose only control, a close button wired at initialization, hides it; unlike the other
 * cast popups, it plays no sound.
 */
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine;

namespace WelsaRix
{
    public class CastPlayServiceUpdateRequiredPopup : ControllerView
    {
        [Header("View")]
        public Button closeButton;

        protected override void _OnInitialize()
        {
            _id = ControllerViewID.CastPlayServiceUpdateRequiredPopup;
            _type = ViewType.Popup;

            // setup button
            closeButton.onClick.AddListener(delegate
            {
                UIManager.Instance.HideView(this);
            });
        }
    }

}

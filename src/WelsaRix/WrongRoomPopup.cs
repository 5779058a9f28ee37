/*
 * Registers a simple popup under ControllerViewID.WrongRoomPopup whose OK button only hides it. It
 * plays no sound and sends no analytics event.
 */
using WelsaRix;
using Localization;
using UnityEngine;
using UnityEngine.UI;

namespace WelsaRix
{
    public class WrongRoomPopup : ControllerView
    {
        [Header("View")]
        public Button okButton = null;

        #region virtual functions

        /// <summary>
        /// Called only once, at initialization for each controller views
        /// </summary>
        protected override void _OnInitialize()
        {
            _id = ControllerViewID.WrongRoomPopup;
            _type = ViewType.Popup;

            okButton.onClick.AddListener(()=>
            {
                UIManager.Instance.HideView(this);
            });
        }
        #endregion

    }
}

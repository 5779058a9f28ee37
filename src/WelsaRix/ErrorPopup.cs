/*
 * Registers a plain popup under ControllerViewID.ErrorPopup and exposes its Text component, so
 * callers can fill in the error message themselves.
 */
using UnityEngine;
using UnityEngine.UI;

namespace WelsaRix
{
    public class ErrorPopup : ControllerView
    {
        [Header("View")]
        [SerializeField] private Text _errorTextMsg;

        public Text ErrorTextMsg { get { return (_errorTextMsg); } }

        //===================================================

        #region virtual functions

        /// <summary>
        /// Called only once, at initialization for each controller views
        /// </summary>
        protected override void _OnInitialize()
        {
            _id = ControllerViewID.ErrorPopup;
            _type = ViewType.Popup;
        }
        #endregion
    }
}

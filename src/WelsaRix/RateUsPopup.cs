/*
 * Rate-us popup with three exits, each reported to DNAManager. No hides it and opens a support
 * e-mail draft, Yes hides it and opens the app's store page, and the quit button only closes it.
 * Both answers also mark the player save so the popup is flagged not to appear again, while
 * quitting leaves that flag untouched.
 */
using Localization;
using UnityEngine;
using UnityEngine.UI;

namespace WelsaRix
{
    public class RateUsPopup : ControllerView
    {        
        [SerializeField]
        public Button _noButton = null;

        [SerializeField]
        public Button _yesButton = null;

        [SerializeField]
        public Button _quitButton = null;
       
        #region virtual functions

        /// <summary>
        /// Called only once, at initialization for each controller views
        /// </summary>
        protected override void _OnInitialize()
        {
            _id = ControllerViewID.RateUsPopup;
            _type = ViewType.Popup;

            _noButton.onClick.AddListener(_CallbackRateUsPopupNo);
            _yesButton.onClick.AddListener(_CallbackRateUsPopupYes);
            _quitButton.onClick.AddListener(()=>
            {
                DNAManager.Instance.SendPopupAction(_id, DNAManager.PopupActionType.ClosePopup, string.Empty);
                UIManager.Instance.HideView(this);
            });
        }

        protected override void _OnPreShow(ControllerView contrViewToHide)
        {
            DNAManager.Instance.SendPopupAction(_id, DNAManager.PopupActionType.OpenPopup, string.Empty);
        }

        #endregion virtual functions


        #region callback functions
        private void _CallbackRateUsPopupNo()
        {
            DNAManager.Instance.SendPopupAction(_id, DNAManager.PopupActionType.No, string.Empty);
             
            // The mail link opens after the hide completes. %0D is a URL-encoded carriage return,
            // so the body holds blank lines, a separator, then the game version, OS and player ID.
            // The address varies with the language code.
            UIManager.Instance.HideView(this, null, () =>
            {
                string operatingSytemDetailed = " (ANDROID)";
                string lineBreak = "%0D";
                string gameVersion_txt = lineBreak + "Game version : " + Application.version;
                string phoneVersion_txt = lineBreak + "Phone version : " + SystemInfo.operatingSystem + operatingSytemDetailed;
                string dancerCardID = lineBreak + "Dancer card ID : " + AppCoreDatas.Instance.PlayerID;
                string topic = "?body=" + lineBreak + lineBreak + lineBreak + "-------------" + gameVersion_txt + phoneVersion_txt + dancerCardID;
                string email = "mailto:support_" + LocalizationManager.Instance.ComputeLanguageCode() + "@mail.example" + topic;
                Application.OpenURL(email);
                _NeverDisplayAgainRateUSPP();
            });
        }
        
        private void _CallbackRateUsPopupYes()
        {
            DNAManager.Instance.SendPopupAction(_id, DNAManager.PopupActionType.Yes, string.Empty);
            UIManager.Instance.HideView(this, null, () =>
            {
                // Opened after hiding, as with No, and followed by the same save flag.
                Application.OpenURL("market://details?id=com.example.partyapp");
                _NeverDisplayAgainRateUSPP();
            });
        }
        #endregion

        #region Private
        private void _NeverDisplayAgainRateUSPP()
        {
            DatasManager.PlayerSaveJSON playerInfos = DatasManager.Instance.playerSaveJson;

            // With no loaded save there is nothing to mark, so the flag is not written.
            if (playerInfos == null)
            {
                return;
            }

            // -1 in sessionCountRateUsPP is the value this popup writes to stop further showings,
            // and it is saved at once.
            playerInfos.sessionCountRateUsPP = -1;
            DatasManager.Instance.SavePlayerInfo();
        }
        #endregion
    }
}

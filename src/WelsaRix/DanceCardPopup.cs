/*
 * A popup registered under the DancerCardPopup ID, with edit-profile, close and achievements
 * buttons wired straight to onClick so each acts on the first click. Hiding reports a close action
 * to DNAManager, and editing opens EditDancerCardPopup and reports that action too.
 */
using UnityEngine;
using UnityEngine.UI;

namespace WelsaRix
{
    public class DanceCardPopup : ControllerView
    {
        [Header("View")]
        [SerializeField] private RawImage _profilPicture = null;
        [SerializeField] private RawImage _playerFlag = null;
        [SerializeField] private Text _playerLevel = null;
        [SerializeField] private Button _editProfilButton = null;
        [SerializeField] private Button _quitButton = null;
        [SerializeField] private Button _googleAchievemenstButton = null;
        [SerializeField] private Text _playerName = null;

        protected override void _OnInitialize()
        {
            _id = ControllerViewID.DancerCardPopup;
            _type = ControllerView.ViewType.Popup;

            _editProfilButton.onClick.AddListener(() =>
            {
                _EditProfile();
            });

            _quitButton.onClick.AddListener(() =>
            {
                _Quit();
            });

            _googleAchievemenstButton.onClick.AddListener(() =>
            {
                _ShowAchievement();
            });
        }

        protected override void _OnPreHide(ControllerView contrViewToShow)
        {
            // Sent on every hide, whichever view is shown next.
            DNAManager.Instance.SendPopupAction(_id, DNAManager.PopupActionType.ClosePopup, string.Empty);
        }

        private void _ShowAchievement()
        {
            Debug.Log("SHOW ACHIEVEMENT");
            FirstPartyManager.Instance.ShowAchievement();
        }

        public void _EditProfile()
        {
            UIManager uimgr = UIManager.Instance;
            uimgr.ShowView(ControllerViewID.EditDancerCardPopup);

            DNAManager.Instance.SendPopupAction(_id, DNAManager.PopupActionType.OpenEditDancerCard, string.Empty);
        }

        private void _Quit()
        {
            UIManager uimgr = UIManager.Instance;
            // Hides this view directly instead of going through UIManager's back handling.
            uimgr.HideView(this);
        }
    }
}

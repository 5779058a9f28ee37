/*
 * A popup showing the player's dancer card, with edit-profile, close and achievements buttons.
 * Each button gets two hooks: an immediate onClick that plays the Snap sound, and a delayed action
 * registered with UIManager that does the work. Before showing, sections with no data are hidden
 * and the canvases rebuilt; hiding reports a close action to DNAManager.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


namespace WelsaRix
{
    public class DancerCardPopup : ControllerView
    {
        [Header("View")]

        [SerializeField] private Button _editProfileButton = null;
        [SerializeField] private Button _quitButton = null;
        [SerializeField] private Button _googleAchievemenstButton = null;

        [Header("Hide / Show containers")]
        [SerializeField] private LatestDancesDancerCard _latestDancesDancerCard = null;
        [SerializeField] private HighScoreDancerCard _highScoreDancerCard = null;

        protected override void _OnInitialize()
        {
            _id = ControllerViewID.DancerCardPopup;
            _type = ControllerView.ViewType.Popup;

            _editProfileButton.onClick.AddListener(() =>
            {
                AudioManagerScript.Instance.Play(SoundIDEnum.Snap);
            });

            UIManager.Instance.AddDelayedButtonClickAction(_editProfileButton, () =>
            {
                _EditProfile();
            }, true);

            // Close goes through UIManager.ManageBack rather than hiding this view directly.
            UIManager.Instance.AddDelayedButtonClickAction(_quitButton, () =>
            {
                UIManager.Instance.ManageBack();
            }, true);

            _googleAchievemenstButton.onClick.AddListener(() =>
            {
                AudioManagerScript.Instance.Play(SoundIDEnum.Snap);
            });

            UIManager.Instance.AddDelayedButtonClickAction(_googleAchievemenstButton, () =>
            {
                Debug.Log("DancerCardPopup Checking Out" + FirstPartyManager.Instance.IsUserAuthenticated());
                // When the user is not signed in, Play Games is allowed in AppCoreDatas and
                // toggled on. Achievements are then shown from the toggle's completion callback.
                if (FirstPartyManager.Instance.IsUserAuthenticated())
                    FirstPartyManager.Instance.ShowAchievement();
                else
                {
                    AppCoreDatas.Instance.IsGPGAllowed = true;
                    FirstPartyManager.Instance.OnGPGToggle(true, () =>
                    {
                        Debug.Log("DancerCardPopup Checking In" + FirstPartyManager.Instance.IsUserAuthenticated());
                        FirstPartyManager.Instance.ShowAchievement();
                    });
                }
            }, true);
        }

        protected override void _OnPreShow(ControllerView contrViewToHide)
        {
            _HideOrShowItems();

            // Forces layout to recompute at once, so the remaining sections are positioned
            // correctly after others were deactivated.
            Canvas.ForceUpdateCanvases();
        }

        protected override bool _OnBack(bool fromKey)
        {
            return false;
        }

        private void _HideOrShowItems()
        {
            // Latest dances appear only if at least one dance was recorded, and the high score
            // section only if a song title is stored.
            _latestDancesDancerCard.gameObject.SetActive(DatasManager.Instance.playerSaveJson.lastDancesPlayed.Count != 0);
            _highScoreDancerCard.gameObject.SetActive(!string.IsNullOrEmpty(AppCoreDatas.Instance.highScore.songTitle));
        }

        protected override void _OnPreHide(ControllerView contrViewToShow)
        {
            // Reported on every hide, whichever view comes next.
            DNAManager.Instance.SendPopupAction(_id, DNAManager.PopupActionType.ClosePopup, string.Empty);
        }

        protected override bool _CustomShowSound()
        {
            // Show and hide play the same SwishSmall sound.
            AudioManagerScript.Instance.Play(SoundIDEnum.SwishSmall);
            return true;
        }

        protected override bool _CustomHideSound()
        {
            AudioManagerScript.Instance.Play(SoundIDEnum.SwishSmall);
            return true;
        }

        protected override PopupCustomBack _GetCustomBackgroundType()
        {
            return PopupCustomBack.Generic;
        }

        private void _ShowAchievement()
        {
            Debug.Log("SHOW ACHIEVEMENT");

            if (FirstPartyManager.Instance.IsUserAuthenticated())
                FirstPartyManager.Instance.ShowAchievement();
            else
            {
                UIManager                                   uim;
                MetaPopup                                   meta;
                uim = UIManager.Instance;
                string                      body = "Google Play services not connected";
                meta = uim.GetController<MetaPopup>(ControllerViewID.MetaPopup);
                meta.SetOneButtonPopup(body, () =>
                {
                    uim.HideView(meta);
                    AudioManagerScript.Instance.Play(SoundIDEnum.Snap);
                }, string.Empty, MetaPopup.MetaPopUpSkin.NONE);

                uim.ShowView(meta);
            }
        }

        public void _EditProfile()
        {
            UIManager uimgr = UIManager.Instance;
            uimgr.ShowView(ControllerViewID.EditDancerCardPopup);

            DNAManager.Instance.SendPopupAction(_id, DNAManager.PopupActionType.OpenEditDancerCard, string.Empty);
        }
    }
}

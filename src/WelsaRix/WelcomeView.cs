/*
 * A welcome screen whose next button plays a click sound and, through a delayed action, opens the
 * cover flow view. On show and on refocus it requests the minimum frame rate. On show it either
 * raises the compensation popup or triggers the intro animation. Hiding it records the welcome
 * step as done.
 */
using UnityEngine.Events;
using UnityEngine;
using UnityEngine.UI;

namespace WelsaRix
{
    //
    // Welcome view
    //
    public class WelcomeView : ControllerView
    {
        [SerializeField]
        private Button _nextBtn;

        /// <summary>
        /// An empty array, so no modules are shown or hidden with this screen.
        /// </summary>
        private readonly ControllerViewID[] _modules = { };

        private FPSManager.FPSValue _FPSValue = FPSManager.FPSValue.MIN_FPS;

        private Animator _welcomeAnimator;

        protected override void _OnInitialize()
        {
            _id    = ControllerViewID.WelcomeView;
            _type  = ViewType.Screen;
            // The button is optional. Its sound plays on the plain click listener, while
            // navigation goes through UIManager's delayed click action.
            if(_nextBtn)
            {
                UIManager uim = UIManager.Instance;
                _nextBtn.onClick.AddListener(() =>
                {
                    AudioManagerScript.Instance.Play( SoundIDEnum.Snap);
                });
                uim.AddDelayedButtonClickAction( _nextBtn, () =>
                {
                    uim.ShowView(ControllerViewID.CoverFlowView);
                }, true);
            }
            _welcomeAnimator = GetComponent<Animator>();
        }

        public override ControllerViewID[] GetModulesToShow()
        {
            return _modules;
        }

        protected override void _OnPreShow(ControllerView contrViewToHide)
        {
            FPSManager.Instance.SetFPSForCurrentView(_FPSValue);

            //Check if the Player was a player that left without getting their compensation, if so,
            //They get a prompt and the Key animation is delayed until they click OK
            if (ConnectionManager.Instance.IsElligibleCompensation)
                ConnectionManager.Instance.HandleCompensationPopup(true);
            else if (_welcomeAnimator != null)
            { 
                _welcomeAnimator.SetTrigger("ShowIntroStep");
            }

        }

        public override ControllerViewID[] GetModulesToHide()
        {
            return _modules;
        }

        /// <summary>
        /// Marks the welcome step done on any hide, whichever view comes next.
        /// </summary>
        protected override void _OnPreHide(ControllerView contrViewToShow)
        {
            UIManager.Instance.SaveFTUEWelcomeDone();
        }

        protected override void _OnReFocus(ControllerView popupHide)
        {
            FPSManager.Instance.SetFPSForCurrentView(_FPSValue);

            if (_welcomeAnimator != null)
            {
                _welcomeAnimator.SetTrigger("ShowIntroStep");
            }

        }

        /// <summary>
        /// This screen asks for the generic popup background.
        /// </summary>
        protected override PopupCustomBack _GetCustomBackgroundType()
        {
            return PopupCustomBack.Generic;
        }

    }
}

/*
 * Drives the home screen's loading indicator from the app's download and home-enter events, and
 * plays a one-time count-up of the song total. Download start sets the Animator's "Loading" bool
 * to true; download done records that content is loaded, sends the player dancer card and clears
 * the bool. Entering home reapplies the stored state. Reset re-arms both the loaded flag and the
 * one-time count-up.
 */
using Localization;


using UnityEngine;
using UnityEngine.UI;

namespace WelsaRix
{
    public class HomeLoading : MonoBehaviour
    {
        private Animator _loadingAnimator;
        [SerializeField]
        public Text _allSongText;

        private bool _contentLoaded;

        /// <summary>
        /// Duration per 100 songs. Example: 250 songs gives 0.2 * 250 / 100 = 0.5 seconds.
        /// </summary>
        private float _tweenDurationBase100 = 0.2f;
        // We can tween only once
        private bool _canTween = true;

        void Awake()
        {
            _loadingAnimator = GetComponent<Animator>();
        }

        void Start()
        {
            EventManager.Instance.RegisterEvent(this, EventSignal.DataDownloadingDone, this._OnLoadingDone);
            EventManager.Instance.RegisterEvent(this, EventSignal.DataDownloadingStart, this._OnLoadingStart);
            EventManager.Instance.RegisterEvent(this, EventSignal.HomeEnter, this._OnHomeEnter);

            _allSongText.text = "1";
        }

        /// <summary>
        /// Called when the connection has been lost, and it has been restarted
        /// </summary>
        public void Reset()
        {
            _contentLoaded = false;
            _canTween = true;
        }

        private void _OnLoadingStart(object obj)
        {
            _ManageLoadingFeedback(false);
        }

        private void _OnLoadingDone(object obj)
        {
            _contentLoaded = true;

            DNAManager.Instance.SendPlayerDancerCard(DNAManager.PlayerDCAction.AfterHello);
            _ManageLoadingFeedback(_contentLoaded);
        }

        private void _OnHomeEnter(object obj)
        {
            // Reapplies the stored flag, so coming home mid-download keeps the indicator while
            // coming home after it hides it.
            _ManageLoadingFeedback(_contentLoaded);
        }

        private void _ManageLoadingFeedback(bool isDone)
        {
            _loadingAnimator.SetBool("Loading", !isDone);
        }

        public void TweenSongCount()
        {
            // Returning here leaves _canTween true, so a later call can still run the count-up.
            if (UIManager.Instance.CurrentPopup != null)
            {
                return;
            }

            // We can tween only once
            if (!_canTween)
            {
                return;
            }


            // The Animator stays off for the whole count-up and is turned back on in the
            // completion callback.
            _loadingAnimator.enabled = false;
            
            int amount = SongData.Instance.SortedSongInfo.Count;
            float from = 1;
            _allSongText.text = from.ToString();

            // Cleared before the tween starts, so calls made while it runs return early.
            _canTween = false;

            AudioManagerScript.Instance.Play(SoundIDEnum.UI_MapCountLoop);

            LeanTween.value(gameObject, (val) =>
            {
                // Truncates the eased float, so the shown count only reaches the total at the end.
                int result = (int)val;
                _allSongText.text = result.ToString();
            }, from, amount, _tweenDurationBase100 * amount / 100).setEase(LeanTweenType.easeInQuad).setOnComplete(() => 
            {
                AudioManagerScript.Instance.Stop(SoundIDEnum.UI_MapCountLoop, LeanTweenType.linear);
                _loadingAnimator.enabled = true;

                // Do not play if FTUE welcome still not done
                if (UIManager.Instance.IsFTUEWelcomeDone())
                {
                    AudioManagerScript.Instance.Play(SoundIDEnum.ContinueEnabled);
                }

                // Any auto-compensation popup waits until the count-up has finished.
                if (AppCoreDatas.Instance.AutoCompensate)
                {
                    _DisplayAutoCompensationPP();
                }
            });

        }

        private void _DisplayAutoCompensationPP()
        {
            MetaPopup meta = UIManager.Instance.GetController<MetaPopup>(ControllerViewID.MetaPopup);
            string autoCompensateText = LocalizationManager.Instance.GetLocalizedString((int)eTermID.TERM_JD_WORKING_CHROMECAST_POPUP);
            // No title and no button callback; only the localized body text is set.
            meta.SetOneButtonPopup(string.Empty, null, autoCompensateText, MetaPopup.MetaPopUpSkin.NONE);

            UIManager.Instance.ShowView(meta);
        }
    }
}

/*
 * Base for views with a dancer-card shortcut button. Each time the view is enabled, it recomputes
 * whether the button works and rebinds its click to open DancerCardPopup.
 */
using UnityEngine;
using UnityEngine.UI;

namespace WelsaRix
{
    public abstract class DancerCardProfil : ControllerView
    {
        [Header("Dancer card")]
        public Button _danceCardButton = null;

        [SerializeField] public RawImage _avatarImage = null;
        [SerializeField] public Text _playerName = null;

        void OnEnable()
        {
            UIManager uim = UIManager.Instance;

            bool onDancePage = uim.CurrentPage == ControllerViewID.DanceView;
            // The button is disabled on the dance page itself.
            _danceCardButton.interactable = (!onDancePage && (uim.IsFTUESongCompleteDone() || uim.IsTU6Player()));

            // Clearing first keeps repeated enables from stacking duplicate listeners.
            _danceCardButton.onClick.RemoveAllListeners();

            _danceCardButton.onClick.AddListener(() =>
            {
                uim.ShowView(ControllerViewID.DancerCardPopup);

                AudioManagerScript.Instance.Play(SoundIDEnum.Snap);
            });
        }
    }
}

/*
 * A toggle tile for picking one coach of the current song. CoachSetup reparents the tile, wires
 * its toggle into the group, and loads the coach image into both RawImages using the wrap mode
 * captured in Awake. Turning the toggle on reports the choice, locks the tile and raises it, and
 * turning it off reverts this. OnDisable releases the loaded image.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace WelsaRix
{
    [RequireComponent(typeof(Toggle))]
    public class CoachInSelection : MonoBehaviour
    {
        public RawImage coachImage;
        public RawImage coachImageBis;

        private Transform _transform;
        private Toggle _toggle;
        private TextureWrapMode _coachTexWrapMode;
        private bool _isDisabling = false;
        private string _coachPath;

        void Awake()
        {
            _transform = GetComponent<Transform>();
            _toggle = GetComponent<Toggle>();
            // coachImage must already hold a texture at this point; its wrap mode is reapplied to
            // each coach texture that loads.
            _coachTexWrapMode = coachImage.texture.wrapMode;
        }

        void OnEnable()
        {
            _isDisabling = false;
        }

        void OnDisable()
        {
            // _CoachUpdate ignores toggle changes fired while the tile is being disabled, until
            // OnEnable clears this flag.
            _isDisabling = true;
            _toggle.interactable = true;
            ResourceManager.Instance.DestroyResource(_coachPath, false);
        }

        /// <summary>
        /// Sets the coach.
        /// </summary>
        /// <param name="coachIndex">Index of the Coach selected, starting at 1.</param>
        public void CoachSetup(Transform coachContainer, int coachIndex, ToggleGroup highlightCoach, UnityAction<int> callbackClicked, bool isNewCreated)
        {
            _transform.SetParent(coachContainer, false);
            if (highlightCoach != null)
            {
                // The listener is added only for a newly created tile, so reused tiles do not
                // stack listeners. It keeps the coachIndex and callbackClicked from the call that
                // added it.
                if (isNewCreated)
                {
                    _toggle.group = highlightCoach;
                    _toggle.onValueChanged.AddListener((isOn) =>
                    {
                        _CoachUpdate(coachIndex, isOn, callbackClicked);
                    });
                }
            }
            else
            {
                Debug.LogWarning("CoachInSelection::CoachSetup: No ToggleGoup defined!");
            }

            // The path is recomputed on every call, so a reused tile shows the image for the
            // coachIndex passed now.
            _coachPath = SongData.Instance.GetSongCoachImageFileName(GameManager.Instance.CurrentSongID, coachIndex);
            ResourceManager.Instance.LoadTextureAsync(_coachPath, texture =>
            {
                coachImage.texture = texture;
                coachImage.texture.wrapMode = _coachTexWrapMode;
                coachImageBis.texture = texture;
                coachImageBis.texture.wrapMode = _coachTexWrapMode;
            });
        }

        private void _CoachUpdate(int coachid, bool isOn, UnityAction<int> callbackClicked)
        {
            if (_isDisabling)
                return;

            if (isOn)
            {
                ConnectionManager.Instance.SendSelectCoachObject(coachid);
                callbackClicked(coachid);
                // Making the toggle non-interactable stops a second click from switching the
                // chosen coach off. Sorting order 12 draws it above unselected tiles, which use
                // 11.
                _toggle.interactable = false;
                _toggle.animator.SetTrigger("Highlighted");
                GetComponent<Canvas>().sortingOrder = 12;

                // Runs once: after the first selection in a song with more than one coach, the
                // flag is saved and the FTUE view is hidden.
                if (!UIManager.Instance.IsFTUEMultipleCoachDone() && SongData.Instance.GetCoachCount(GameManager.Instance.CurrentSongID) > 1)
                {
                    UIManager.Instance.SaveFTUEMultipleCoachDone();
                    UIManager.Instance.HideFTUEView(false);
                }
            }
            else
            {
                GetComponent<Canvas>().sortingOrder = 11;
                _toggle.interactable = true;
                _toggle.animator.SetTrigger("Normal");
            }
        }
    }
}

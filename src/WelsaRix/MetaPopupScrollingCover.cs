/*
 * Reveals a set of cover images one after another. Each time MetaPPScrollingCover is enabled,
 * OnEnable draws a random song for each animator's image and starts loading its thumbnail. The
 * first Update then launches a coroutine that restarts itself, activating one cover and firing its
 * animation every _delayAnim seconds. HandleScrollingOrder is a separate helper that moves its own
 * object to the end of its parent's child list.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Helpers to reorder layer on meta popup
/// </summary>
public class HandleScrollingOrder : MonoBehaviour
{
    /// <summary>
    /// Moves the transform to the last sibling position, which in a UI hierarchy draws it above its
    /// siblings.
    /// </summary>
    public void SetSiblingAtFirst()
    {
        transform.SetAsLastSibling();
    }
}

namespace WelsaRix
{
    /// <summary>
    /// Delay the animation coverflow
    /// </summary>
    public class MetaPPScrollingCover : MonoBehaviour
    {
        #region PRIVATE_DATAS

        [SerializeField] 
        private Animator[] _objectScrollingCover;

        // delay between anim
        [SerializeField]
        private float _delayAnim = 0.2f;
        /// <summary>
        /// Song ids already given to a cover. The set is never cleared, so it grows across enables,
        /// and an id drawn again later is not loaded again.
        /// </summary>
        private Dictionary<string, byte> _alreadyContains = new Dictionary<string, byte>();

        private int _indexArray = 0;

        private const string _coverFlowUnlockedAnim = "CoverflowUnlockedAlone";

        private bool _activateOnce = false;
        #endregion

        #region CLASS_LOGIC

        private void OnEnable()
        {
            _activateOnce = false;
            _indexArray = 0;

            SongData songInst = SongData.Instance;

            for (int i = 0; i < _objectScrollingCover.Length; i++)
            {
                // Each animator's image sits at child 0 of its child 0.
                RawImage randomSongTexture = _objectScrollingCover[i].transform.GetChild(0).GetChild(0).GetComponent<RawImage>();
                _RetrieveExistingImage(randomSongTexture);
            }

        }

        // Start the animation when it's loaded
        private void Update()
        {
            // Starting from Update instead of OnEnable puts off the cascade to the first frame
            // after enabling; the flag limits it to once per enable.
            if (!_activateOnce)
            {
                _activateOnce = true;
                StartCoroutine(_ScrollingCoverDelay());
            }
        }

        private void _RetrieveExistingImage(RawImage randomSongTexture)
        {
            SongData songInst = SongData.Instance;
            string idSong = string.Empty;

            int loopProtection = 0;
            // Draws again while the id is already used and its file is not downloaded, for at most
            // 50 draws. If the loop ends on an id that is already used, this image gets no new
            // texture.
            do
            {
                idSong = songInst.GetRandomSong();
                loopProtection++;
            } while (_alreadyContains.ContainsKey(idSong) && DownloadManager.Instance.IsFileDownloaded(idSong) == false && loopProtection < 50);

            // add song has been used
            if (!_alreadyContains.ContainsKey(idSong))
            {
                _alreadyContains.Add(idSong, 0);

                // details will be check inside resman
                ResourceManager.Instance.LoadTextureAsync(ResourceManager.coversGroupId, SongData.Instance.GetSongThumbFileName(idSong), randomSongTexture);
            }
        }

        private IEnumerator _ScrollingCoverDelay()
        {
            // _indexArray is reset in OnEnable, so each enable runs the cascade from the first cover.
            if (_indexArray >= _objectScrollingCover.Length)
            {
                yield return null;
            }
            else
            {
                Animator objectScrolling = _objectScrollingCover[_indexArray];
                objectScrolling.gameObject.SetActive(true);
                objectScrolling.SetTrigger(_coverFlowUnlockedAnim);
                _indexArray++;

                // Each step waits _delayAnim, then starts the next step as a new coroutine. With
                // three covers and 0.2 s, the covers start at 0, 0.2 and 0.4 s.
                yield return new WaitForSeconds(_delayAnim);
                StartCoroutine(_ScrollingCoverDelay());

            }
        }
        #endregion
    }
}

using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;
using WelsaRix;

namespace WelsaRix
{
    /// <summary>
    /// Waits for SongStart, then starts the game and shows the dance view; if none arrives before
    /// the 20 second promise timeout, the cover flow view is shown.
    /// </summary>
    public class SongLoadingView : ControllerView
    {
        #region Private attributes
        private uPromise.Deferred _loadSong;
        #endregion

        /// <summary>
        /// Setups _id, _type & caching
        /// </summary>
        protected override void _OnInitialize()
        {
            _id = ControllerViewID.SongLoadingView;
            _type = ControllerView.ViewType.Screen;
        }

        /// <summary>
        /// Called when coming to foreground or finished loading
        /// </summary>
        /// <param name="contrViewToHide">
        /// The view hiding this view; useful for chaining multiple views or determining how we came to this state
        /// </param>
        protected override void _OnPreShow(ControllerView contrViewToHide)
        {
            _RegisterEvent(EventSignal.SongStart, _SongStart);
            _loadSong = AppCoreManager.Instance.CreatePromise(20f, "loadSong");
            _loadSong.Promise.Fail(() =>
            {
                UIManager.Instance.ShowView(ControllerViewID.CoverFlowView);
            });

        }

        protected override IEnumerator _OnIdle()
        {
            // Covers a SongStart that arrived before this view registered for the event.
            yield return new WaitForEndOfFrame();
            SongStart songStart = AppCoreDatas.Instance.SongStartValue;
            if (songStart != null)
            {
                _SongStart(songStart);
            }
        }

        protected override void _OnPreHide(ControllerView contrViewToShow)
        {
            AppCoreManager.Instance.RemovePromiseTimeout(_loadSong);
        }

        /// <summary>
        /// Hides itself on back
        /// </summary>
        protected override bool _OnBack(bool fromKey)
        {
            return true;
        }

        private void _SongStart(object obj)
        {
            SongStart ss = obj as SongStart;

            // Promise Wait for song (or timeout)
            AppCoreManager.Instance.ResolvePromise(_loadSong, "loadSong", () =>
            {

                // Cleared before the game starts, so a later show does not replay the same song.
                AppCoreDatas.Instance.SongStartValue = null;

                GameManager.Instance.GameStart(ss);

                UIManager.Instance.ShowView(ControllerViewID.DanceView);
            });
        }
    }
}

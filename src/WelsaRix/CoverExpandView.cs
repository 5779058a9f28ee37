/*
 * Drives a module view that expands the current song's cover beside a chosen list item, showing
 * the big cover, artist and song name, high score with stars, a favorite toggle and a video
 * preview. _OnInitialize wires the buttons and caches components once. Each show then loads the
 * song information, starts the preview and starts a coroutine that keeps the view level with the
 * attached item each frame. CallbackItemAttached supplies that item, and the big-cover download
 * event reloads the cover when it arrives late. Hiding resets the item, text scrolling and cover
 * alpha, while _ReleaseResources frees the held cover.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Localization;

namespace WelsaRix
{
    public class CoverExpandView : ControllerView
    {
        #region Serialized fields
        [Header("Video")]
        [SerializeField]
        Button _fullScreenButton;

        /// <summary>
        /// Taken from AppCoreDatas on each show rather than from the inspector, so it is null until
        /// the first _OnPreShow.
        /// </summary>
        VideoPreviewHandler _videoPreviewHandler;

        [Header("Cover")]
        [SerializeField]
        RawImage _coverImage;

        [Header("Artist / Song Name")]
        [SerializeField]
        TextScroller _textScrollerArtist;
        [SerializeField]
        LocalizedText _artistName;
        [SerializeField]
        LocalizedText _songName;
        [SerializeField]
        TextScroller _textScrollerSong;

        [Header("Stats")]
        [SerializeField]
        GameObject _statsContainer;
        [SerializeField]
        Animator _statAnimator;

        [Header("Highscore")]
        [SerializeField]
        Text _highscoreText;

        [Header("Favorite")]
        [SerializeField]
        Button _favoriteBtn;

        CanvasGroup _coverAlpha;

        Transform _modulesRectTransform;

        RectTransform _coverExpandRect;

        [Header("Song Click Zone")]
        [SerializeField]
        TouchHoverRectTransform _songClickZone;
        #endregion
        #region Fields
        RectTransform _chooseSongItemAttached;

        Animator _animator;

        Animator _favAnimator;
        bool _isFav;
        /// <summary>
        /// Path of the big cover currently held in ResourceManager.bigCoversGroupId; null when none
        /// is held, which _ReleaseResources relies on.
        /// </summary>
        string _pathCover;

        /// <summary>
        /// One-shot flag: when set, the next animate-out skips the base animation and clears the
        /// flag again.
        /// </summary>
        bool _bypassAnimOut;

        Vector3 _itemPosition;
        #endregion

        #region Properties 
        public RectTransform ChooseSongItemAttached { get { return _chooseSongItemAttached; } }
        public bool BypassAnimOut { get { return _bypassAnimOut; } set { _bypassAnimOut = value; } }
        #endregion

        #region view state
        protected override void _OnInitialize()
        {
            _id = ControllerViewID.CoverExpandView;
            _type = ViewType.Module;
            // The snap sound plays on the plain click listener, while the full-screen preview runs
            // through UIManager's delayed click action with fullScreen true.
            _fullScreenButton.onClick.AddListener(
                () =>
                {
                    AudioManagerScript.Instance.Play(SoundIDEnum.Snap, 1f);
                }
            );
            UIManager.Instance.AddDelayedButtonClickAction(_fullScreenButton, () => { _HandleVideoPreviewOnItem(true); }, true);

            UIManager.Instance.AddCustomEventListener(_favoriteBtn, EventTriggerType.PointerUp,
                () =>
                {
                    // The state read before the Favorite event is sent picks the animation and
                    // sound, so a song that is already a favorite plays Removing and the
                    // unfavourite sound.
                    var isFav = _CheckIsSongFavorite();
                    _favAnimator.SetTrigger(isFav ? "Removing" : "Adding");
                    AudioManagerScript.Instance.Play(isFav ? SoundIDEnum.SongUnfavourited : SoundIDEnum.SongFavourited, 1f);
                    EventManager.Instance.SendEvent(EventSignal.Favorite, null);
                });
            _modulesRectTransform = transform.parent;
            _coverExpandRect = GetComponent<RectTransform>();

            _animator = GetComponent<Animator>();
            _favAnimator = _favoriteBtn.GetComponent<Animator>();

            _coverAlpha = _coverImage.GetComponent<CanvasGroup>();

            // Replaces any Animator assigned in the inspector with the one on the stats container.
            _statAnimator = _statsContainer.GetComponent<Animator>();
        }

        protected override void _OnPreShow(ControllerView contrViewToHide)
        {
            _videoPreviewHandler = AppCoreDatas.Instance.videoPreviewHandler;

            _RegisterEvent(EventSignal.SongBigCoverDownloaded, _OnBigCoverDownloaded);
            AudioManagerScript.Instance.Play(SoundIDEnum.CVF_Expand, 1f);

            _LoadSongInformation();
            _HandleVideoPreviewOnItem(false);

            // The coroutine ends at once if no item has been attached yet, so CallbackItemAttached
            // has to run before the view is shown for it to follow the item.
            StartCoroutine(_StayAttachedToItem());
            _ManageButtons(UIManager.Instance.IsFTUECoverflowLimitedDone());
        }

        protected override System.Collections.IEnumerator _OnAnimateOut(UnityEngine.Events.UnityAction onComplete)
        {
            _videoPreviewHandler.Stop();
            // With the flag set, onComplete runs at the end of the frame without the base
            // animation, and the flag is cleared so only this one hide skips it.
            if(_bypassAnimOut)
            {
                _bypassAnimOut = false;
                yield return new WaitForEndOfFrame();
                onComplete.Invoke();
            }
            else
            {
                yield return base._OnAnimateOut(onComplete);
            }
            
        }

        protected override bool _OnBack(bool fromKey)
        {
            // A full-screen preview takes the back press: it is relaunched with fullscreen false
            // and true is returned; otherwise false is returned.
            if (_videoPreviewHandler.IsFullScreen)
            {
                _HandleVideoPreview(false);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returning false from both checks leaves input open while the view animates in and out.
        /// </summary>
        protected override bool _IsAnimateInLockInput()
        {
            return false;
        }

        protected override bool _IsAnimateOutLockInput()
        {
            return false;
        }

        protected override void _OnPreHide(ControllerView contrViewToShow)
        {
            // Reset the juicy item !
            if (_chooseSongItemAttached != null)
            {
                ChooseSongItem _chooseSongItem = _chooseSongItemAttached.GetComponent<ChooseSongItem>();
                _chooseSongItem.SetSelected(false);
            }
            _textScrollerSong.StopScrolling();
            _textScrollerArtist.StopScrolling();
            // Zero alpha keeps the next cover hidden until its load fades it back in.
            _coverAlpha.alpha = 0.0f;
            _statsContainer.SetActive(false);
            // Null-checked because the handler is only fetched in _OnPreShow, so a hide before any
            // show finds it unset.
            if (_videoPreviewHandler != null)
            {
                _videoPreviewHandler.gameObject.SetActive(false);
            }
        }

        protected override System.Collections.IEnumerator _OnAnimateIn(UnityEngine.Events.UnityAction onComplete)
        {
            bool animDone = false;
            // The base animation runs as its own coroutine whose completion callback only raises a
            // flag; onComplete is invoked once the wait sees that flag.
            StartCoroutine(base._OnAnimateIn(() => { animDone = true; }));

            yield return new WaitUntil(() => animDone);
            onComplete();
        }
        #endregion

        #region coroutines
        protected System.Collections.IEnumerator _StayAttachedToItem()
        {
            var uim = UIManager.Instance;
            // The loop ends when the field compares equal to null, which in Unity also covers a
            // destroyed item. The x coordinate is pinned to 0 while y and z follow the item.
            while (_chooseSongItemAttached != null)
            {
                var chooseSongItemAttachedPos = new Vector3(0.0f, _chooseSongItemAttached.position.y, _chooseSongItemAttached.position.z);
                // Vector3 inequality in Unity is approximate, so movements below its tolerance do
                // not rewrite the position.
                if(_coverExpandRect.position != chooseSongItemAttachedPos)
                {
                    _coverExpandRect.position = chooseSongItemAttachedPos;
                }
                yield return new WaitForEndOfFrame();
            }
        }
        #endregion

        protected override void _ReleaseResources()
        {
            if (_pathCover != null)
            {
                // Frees at once under bigCoversGroupId, the group that loads and swaps in
                // _LoadCoverResource use and that no sweep of unused resources reaches.
                ResourceManager.Instance.DestroyResource(ResourceManager.bigCoversGroupId, _pathCover, false);
                _pathCover = null;
            }
        }

        #region event listeners
        void _OnBigCoverDownloaded(System.Object obj)
        {
            // Events that arrive while the view is inactive, or that name another song, are
            // ignored. A payload that is not a string becomes null and only matches a null current
            // song ID.
            if (!gameObject.activeSelf)
            {
                return; 
            }
            string songId = obj as string;
            if(songId != GameManager.Instance.CurrentSongID)
            {
                return;
            }
            Debug.LogWarning("CoverExpandView: SongBigCoverDownloaded event for currentsong!");
            _LoadCoverResource(_coverImage, songId);
        }
        #endregion

        #region methods
        void _LoadCoverResource(RawImage rawImageTexture, string songID)
        {
            _LoadCoverResource(songID,
                (Texture data) =>
                {
                    // Sets the fitter to the texture's width over height; for example, 1024 by 512
                    // gives 2.0. The RawImage needs an AspectRatioFitter component.
                    float proportion = (float)data.width / (float)data.height;
                    AspectRatioFitter arf = rawImageTexture.GetComponent<AspectRatioFitter>();
                    arf.aspectRatio = proportion;
                    rawImageTexture.texture = data;

                }
            );

        }
        void _LoadCoverResource(string songId, UnityEngine.Events.UnityAction<Texture> onComplete)
        {
            // Both checks return without loading. The first is for a song absent from the save
            // list. The second is for a big cover not yet on the device, which leaves the load to
            // _OnBigCoverDownloaded.
            if(SongData.Instance.FindInSongSaveList(songId) == null)
            {
                Debug.LogWarning("CoverExpandView: nothing on disk for" + songId);
                return;
            }
            if (!SongData.Instance.FindInSongSaveList(songId).bigCoverOnDevice)
            {
                Debug.LogWarning("CoverExpandView: big cover not on disk " + songId + ". Lets wait for a big cover dled event.");
                return;
            }

            string newPathCover = SongData.Instance.GetSongBigCoverFileName(songId);
            // Only a different previous path is destroyed; requesting the same path again keeps
            // its resource in the group.
            if(_pathCover != null && _pathCover != newPathCover)
            {
                ResourceManager.Instance.DestroyResource(ResourceManager.bigCoversGroupId, _pathCover, false);
            }
            _pathCover = newPathCover;
            // Alpha drops to 0 before the async load. After onComplete applies the texture, the
            // tween fades it from its current value to 1 over 0.2 s, linearly.
            _coverAlpha.alpha = 0.0f;
            ResourceManager.Instance.LoadTextureAsync(ResourceManager.bigCoversGroupId, newPathCover,
                (Texture2D data) =>
                {
                    _pathCover = newPathCover;
                    onComplete(data);
                    LeanTween.value(gameObject, (float val) => { _coverAlpha.alpha = val; }, _coverAlpha.alpha, 1f, .2f).setEase(LeanTweenType.linear);
                }
            );
        }
        public void CallbackItemAttached(UnityEngine.Events.UnityAction callbackClicked, RectTransform itemAttached)
        {
            // The view snaps to the item at once with x set to 0, the same position
            // _StayAttachedToItem then keeps each frame.
            _chooseSongItemAttached = itemAttached;
            _coverExpandRect.position = new Vector3(0.0f, itemAttached.position.y, itemAttached.position.z);
            if (_animator != null)
            {
                _animator.SetTrigger("Bump");
            }
            _UpdateSongStats();
            // Hands the caller's action to the song click zone.
            _songClickZone.CallbackClicked = callbackClicked;
        }

        void _LoadSongInformation()
        {
            SongData _song = SongData.Instance;
            GameManager gm = GameManager.Instance;
            string currentSongID = gm.CurrentSongID;
            // Uses the Added and Removed triggers to show the stored state, while a click uses
            // Adding and Removing.
            _favAnimator.SetTrigger(_CheckIsSongFavorite(currentSongID) ? "Added" : "Removed");
            _LoadCoverResource(_coverImage, currentSongID);
            if (_animator != null)
            {
                _animator.SetTrigger("TitleUpdate");
            }
            // Each text is set before its scroller starts, and the stats are refreshed last.
            _artistName.SetText(_song.GetSong(currentSongID).artist);
            _textScrollerArtist.StartScrolling();
            _songName.SetText(_song.GetSong(currentSongID).name);
            _textScrollerSong.StartScrolling();
            _UpdateSongStats();
        }

        void _UpdateSongStats()
        {
            int highscore = SongData.Instance.GetHighestScoreFromID(GameManager.Instance.CurrentSongID);
            // A high score of 0 or less counts as never played and hides the stats. Otherwise the
            // formatted score is shown and the star count from GameRule goes to the stat
            // animator's StarNumber.
            bool isPlayed = highscore > 0;
            _statsContainer.SetActive(isPlayed);
            if (!isPlayed)
                return;
            _highscoreText.text = Utils.StringProcessor.FormatScore(highscore);
            int rating = GameRule.GetStarByScore(highscore);
            _statAnimator.SetInteger("StarNumber", rating);
        }

        public void StopVideoDisplayCover()
        {
            // Reads the handler from AppCoreDatas rather than the cached field, so it also works
            // before the first show.
            AppCoreDatas.Instance.videoPreviewHandler.Stop();
        }

        void _ManageButtons(bool IsFTUECoverflowLimitedDone)
        {
            // The favorite button is visible only once IsFTUECoverflowLimitedDone reports true.
            _favoriteBtn.gameObject.SetActive(IsFTUECoverflowLimitedDone);
        }

        void _HandleVideoPreviewOnItem(bool fullScreen)
        {
            // While no preview is playing, the preview object is hidden. The full-screen button
            // shows only when not paired and IsFTUECoverflowLimitedDone is true.
            if (!_videoPreviewHandler.IsPlaying)
            {
                 _videoPreviewHandler.gameObject.SetActive(false);
                _fullScreenButton.gameObject.SetActive(!AppCoreDatas.Instance.IsPaired && UIManager.Instance.IsFTUECoverflowLimitedDone());
            }

            // The automatic preview from _OnPreShow passes false and starts only on WiFi, while
            // the full-screen button passes true and launches on any connection.
            if (ConnectionManager.Instance.GetInternetConnectionType() == ConnectionManager.InternetCnnectionType.WiFi || fullScreen)
            {
               _HandleVideoPreview(fullScreen);
            }
        }

        void _LoadCoverImageOnVideoPreview()
        {
            string currentSongID = GameManager.Instance.CurrentSongID;
            _videoPreviewHandler = AppCoreDatas.Instance.videoPreviewHandler;

            _LoadCoverResource(currentSongID,
                (Texture data) =>
                {
                    _videoPreviewHandler.TextureStoredCover = data;
                }
            );
        }


        void _HandleVideoPreview(bool fullscreen)
        {
            // Nothing happens while paired. Otherwise, a preview that is not playing is first
            // requested from ConnectionManager for the current song and its object activated.
            // LaunchVideo then runs in both cases with the requested mode.
            if (!AppCoreDatas.Instance.IsPaired)
            {
                if (!_videoPreviewHandler.IsPlaying)
                {
                    string currentSongID = GameManager.Instance.CurrentSongID;
                    ConnectionManager.Instance.SendGetPreviewVideo(currentSongID);
                    _videoPreviewHandler.gameObject.SetActive(true);
                }
                _videoPreviewHandler.LaunchVideo(fullscreen);
            }
        }

        bool _CheckIsSongFavorite(string songID = "")
        {
            // The empty default means the current song; any other ID is looked up as given in
            // favoriteSongIds.
            if (songID == string.Empty)
            {
                songID = GameManager.Instance.CurrentSongID;
            }
            AppCoreDatas appCoreData = AppCoreDatas.Instance;
            bool isFavorite = appCoreData.favoriteSongIds.Contains(songID);
            return isFavorite;
        }
        #endregion
    }
}

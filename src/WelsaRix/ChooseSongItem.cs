/*
 * Displays one song in a coverflow list: title, ellipsized artist, cover, Free or VIP badge,
 * favorite icon, and best score with stars. SetData and SetDataSearch both feed Init, which stores
 * the IDs, resets selection, loads the cover and refreshes the badges and favorite icon. The
 * update and download callbacks refresh parts of this later. An item with no category and no song
 * ID is a placeholder, and most methods return early through _IsDummy. Cover textures are
 * requested from ResourceManager's covers group and released on reload and in OnDisable, tracked
 * by _coverPath and _coverLoaded.
 */
using Localization;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Utils;

namespace WelsaRix
{

    public class ChooseSongItem : BaseObjectCoverflowScroll
    {
        [Header("Cover Image")]
        [SerializeField] private RawImage _thumbImg = null;

        [Header("Song informations")]
        [SerializeField] private LocalizedText _songName = null;
        [SerializeField] private Text _artistName = null;
        [SerializeField] private Text _bestScore = null;
        [SerializeField] private RawImage _bestStars = null;
        [SerializeField] private GameObject _statsContainer = null;

        [Header("Favorite")]
        [SerializeField] private RawImage _favoriteIcon = null;

        [Header("VIP and Free tags")]
        [SerializeField] private GameObject _VIP = null;
        [SerializeField] private GameObject _free = null;

        [Header("Thumb button")]
        [SerializeField] private UnityEngine.UI.Button _button;

        // RectTransform
        private RectTransform _rectTransform = null;
        private Transform _loading = null;
        private string _category;
        private CoverExpandView _coverExpandView;
        private LayoutElement _layoutElement = null;
        private ScrollerItemController _scrollerItemController;
        
        private string _coverPath;
        /// <summary>
        /// Becomes true as soon as the async load is requested, not when it finishes. It keeps the
        /// same cover from being released twice.
        /// </summary>
        private bool _coverLoaded = false;
        private string _songID;
        private bool _selected = false;
        private IPointDownHandlerEvent _pointDownHandlerEvent;
        public string Category { get => _category; set => _category = value; }
        public string SongID { get => _songID; set => _songID = value; }
        public bool Selected { get => _selected; }

        /// <summary>
        /// True only when both the song ID and the category are empty; a single empty value does
        /// not make a placeholder.
        /// </summary>
        private bool _IsDummy { get => (string.IsNullOrEmpty(SongID) && string.IsNullOrEmpty(Category)); }

        void Awake()
        {
            _rectTransform = GetComponent<RectTransform>();             

            _pointDownHandlerEvent = _button.GetComponent<IPointDownHandlerEvent>();
            _pointDownHandlerEvent.callbackPointerDown = _PlaySoundPointerDown;

            // No IDs are set yet at this point, so _IsDummy makes this return immediately.
            SetSelected(false);
        }

        private void _PlaySoundPointerDown()
        {
        }

        void Start()
        {
            if (_button != null)
                UIManager.Instance.AddDelayedButtonClickAction(_button, () =>
                {
                    // The check runs at click time rather than at registration, so it follows the
                    // item's current IDs.
                    if (_IsDummy) return;
                    _CallbackClicked();
                }, true);
        }

        private void _CallbackClicked()
        {
            AudioManagerScript.Instance.Play(SoundIDEnum.CVF_ClickUp);
            UIManager.Instance.HideView(ControllerViewID.CoverExpandView);
            // Listeners receive this item itself as the event payload.
            EventManager.Instance.SendEvent(EventSignal.SongInListClicked, this);
        }

        public override void SetData(BaseScrollerObject data)
        {
            ChooseSongItemData chooseSongData = data as ChooseSongItemData;
            Init(chooseSongData.categoryID, chooseSongData.songID, chooseSongData.scrollerItemController);
        }

        public void SetDataSearch(ChooseSongItemData chooseSongItemData)
        {
            // A null entry hides the whole item instead of showing a placeholder. No controller is
            // passed, so selecting the item never stretches the row.
            gameObject.SetActive(chooseSongItemData != null);

            if (chooseSongItemData != null)
                Init(chooseSongItemData.categoryID, chooseSongItemData.songID); // no controller
        }

        public void Init(string category, string songID, ScrollerItemController scrollerItemController = null)
        {
            // Either value empty blanks the labels and hides the button, returning before the
            // stored category and song ID are touched.
            if (string.IsNullOrEmpty(category) || string.IsNullOrEmpty(songID))
            {
                _songName.SetText(string.Empty);
                _artistName.text = string.Empty;
                _button.gameObject.SetActive(false);
                _scrollerItemController = null;
                return;
            }

            _button.gameObject.SetActive(true);
            _category = category;
            _songID = songID;
            _scrollerItemController = scrollerItemController;

            SongData songData = SongData.Instance;
            SongInfo song = songData.GetSong(songID);
            
            string songName, artistName;

            if (song != null) 
            {
                songName = song.name;
                artistName = song.artist;
            }
            else
            {
                songName = string.Empty;
                artistName = string.Empty;
            }

            // This runs after the IDs are stored, so _IsDummy is false here, and it collapses the
            // row if this item was selected before.
            HandleUnSelected();

            _songName.SetText(songName);
            // The artist name is cut with an ellipsis to fit the label's current rect width.
            _artistName.text = StringProcessor.ApplyEllipsis(artistName, UI.cloneGUIStyleObject(_artistName), _artistName.GetComponent<RectTransform>().rect.width);
            
            LoadCover();

            // For a song ID that SongData does not know, the badges and favorite icon keep their
            // previous state.
            if (song != null)
            {
                _HandleBadges();
                _HandleFavoriteIcon();
            }
        }

        public void LoadCover()
        {
            if (_IsDummy) return;

            // Releases the previously loaded cover first, so loading another song's cover does not
            // leave the old texture held.
            if (_coverPath != null && _coverLoaded)
            {
                ResourceManager.Instance.DestroyResource(ResourceManager.coversGroupId, _coverPath, true);
                _coverLoaded = false;
            }

            SongInfo song = SongData.Instance.GetSong(_songID);

            // A song that is unknown or not downloaded gets the shared TexSongCoverBase texture.
            // _coverPath is cleared so that nothing is released later.
            if (song != null && DownloadManager.Instance.IsFileDownloaded(_songID))
            {
                _coverPath = SongData.Instance.GetSongThumbFileName(_songID);
                ResourceManager.Instance.LoadTextureAsync(ResourceManager.coversGroupId, _coverPath, _thumbImg);
                _coverLoaded = true;
            }
            else
            {
                _coverPath = null;
                _thumbImg.texture = UIManager.Instance.TexSongCoverBase;
            }
        }

        void OnDisable()
        {
            if (_IsDummy) return;

            // _coverPath is kept, but setting _coverLoaded to false stops LoadCover from releasing
            // the same cover a second time.
            if (_coverPath != null && _coverLoaded)
            {
                ResourceManager.Instance.DestroyResource(ResourceManager.coversGroupId, _coverPath, true);
                _coverLoaded = false;
            }
        }

        public void SetSelected(bool selected)
        {
            if (_IsDummy) return;

            // Runs before _selected is updated, so the helper can compare the old state with the
            // requested one.
            _HandleElasticItemRow(selected);

            if (selected)
            {
                UIManager uimanager = UIManager.Instance;
                CoverExpandView coverExpandView = uimanager.GetController<CoverExpandView>(ControllerViewID.CoverExpandView);
                // Passes the click callback and this item's RectTransform to CoverExpandView.
                coverExpandView.CallbackItemAttached(_CallbackClicked, _rectTransform);
            }

            _HandleStats();

            _selected = selected;
        }

        /// <summary>
        /// previousSelected actually carries the requested new state, while _selected still holds
        /// the old one, and work happens only when they differ. For example, going from false to
        /// true calls SetPaddersStretch(true) and then SetItemStretch(layout, true). Without a
        /// controller nothing happens.
        /// </summary>
        private void _HandleElasticItemRow(bool previousSelected)
        {
            if (_scrollerItemController == null)
                return;

            if ((_selected && !previousSelected) || (!_selected && previousSelected))
            {
                if (_layoutElement == null)
                    _layoutElement = GetComponent<LayoutElement>();

                _scrollerItemController.SetPaddersStretch(!_selected);
                _scrollerItemController.SetItemStretch(_layoutElement, previousSelected);
            }
        }

        public void HandleUnSelected()
        {
            if (_IsDummy) return;

            SetSelected(false);
        }

        public void UpdateSongItemsFromEvent()
        {
            if (_IsDummy) return;

            _HandleBadges();
            _HandleFavoriteIcon();
            _HandleStats();
        }

        private void _HandleBadges()
        {
            if (_IsDummy)
            {
                _free.SetActive(false);
                _VIP.SetActive(false);
                return;
            }

            SongData.SongType songType = SongData.Instance.GetSongType(_songID);

            // Free and VIP badges are exclusive; any other song type shows neither.
            switch (songType)
            {
                case SongData.SongType.Free:
                    _free.SetActive(true);
                    _VIP.SetActive(false);
                    break;
                case SongData.SongType.Vip:
                    _free.SetActive(false);
                    _VIP.SetActive(true);
                    break;
                default:
                    _free.SetActive(false);
                    _VIP.SetActive(false);
                    break;
            }
        }

        private void _HandleFavoriteIcon()
        {
            if (_IsDummy) return;

            SongData songData = SongData.Instance;

            if (songData.IsSongFavorite(_songID))
                _favoriteIcon.gameObject.SetActive(true);
            else
                _favoriteIcon.gameObject.SetActive(false);
        }

        private void _HandleStats()
        {
            if (_IsDummy) return;

            SongData songData = SongData.Instance;

            int numStars = songData.GetHighestStarsFromID(_songID);
            // Stats appear only when the song has at least one star, so a score with zero stars
            // stays hidden.
            bool showStats = numStars > 0;

            _statsContainer.SetActive(showStats);

            if (showStats)
            {
                _bestScore.text = StringProcessor.FormatScore(songData.GetHighestScoreFromID(_songID));
                // The star texture is chosen by count; for example, 3 stars loads
                // Textures/Stars/Stars_3 from Resources.
                _bestStars.texture = Resources.Load("Textures/Stars/Stars_" + numStars) as Texture2D;
            }
        }

        public void OnSongStartDownloaded()
        {
            if (_IsDummy) return;

            // The loading indicator is parented to this item and kept in _loading so that
            // OnSongDownloaded knows to hide it.
            _loading = UIManager.Instance.ActiveLoadingPrefab(ControllerView.Manager.LoadingPrefabUser.SongItem, transform);
        }

        public void OnSongDownloaded()
        {
            if (_IsDummy) return;

            if (_loading != null)
            {
                UIManager.Instance.DesactiveLoadingPrefab(ControllerView.Manager.LoadingPrefabUser.SongItem);
                _loading = null;
            }

            // The cover reload now passes the downloaded check and replaces the placeholder
            // texture.
            LoadCover();
        }
    }
}

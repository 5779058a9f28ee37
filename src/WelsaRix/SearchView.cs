/*
 * Search screen that filters the song catalogue by the typed text and a dropdown filter, then
 * hands the matching song IDs to ScrollerGridContainer. Each edit of the text restarts a 3-second
 * delayed analytics event and runs SearchSongs right away. SearchSongs narrows the previous hits
 * when the new query extends the old one, and searches the full sorted catalogue otherwise. While
 * idle, the view opens the on-screen keyboard and checks every half second whether to purge
 * unreferenced cover resources. Clicking a result sets the current song and either sends it over
 * the connection when paired, or shows onboarding first; the onboarding callback then leads to the
 * lobby or back to cover flow.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Collections;
using UnityEngine.Assertions;
using System;
using System.Linq;

using TouchScreenKeyboard = UnityEngine.TouchScreenKeyboard;

namespace WelsaRix
{
    public class SearchView : ControllerView
    {
        [Header("View")]
        [SerializeField] ScrollerGridContainer _scrollerGridContainer;
        [SerializeField] Dropdown _dropDownFilter;
        [SerializeField] InputField _inputField;
        [SerializeField] Button _clearTextBtn;
        [SerializeField] Button _backBtn;

        /// <summary>
        /// The full sorted catalogue, fetched again on each pre-show.
        /// </summary>
        List<SongInfo> _allSongDatas;
        /// <summary>
        /// The query used by the last search; the next search compares against it to decide whether
        /// it can narrow the earlier hits.
        /// </summary>
        string _searchSongValue;
        string _filterValue;
        FilterValueType _filterType;
        /// <summary>
        /// Put back into the input field on show. It is saved when going to the lobby and cleared
        /// on back.
        /// </summary>
        string _previousSearch = string.Empty;

        bool _hasUserSearched = false;
        bool _hasUserClickedOnResult = false;

        Animator _searchViewAnimator;
        OnBoardingView _onBoardingView;

        readonly ControllerViewID[] _modulesToShow = new ControllerViewID[] { ControllerViewID.HeaderView, ControllerViewID.MonetizationView };

        readonly ControllerViewID[] _modulesToHide = new ControllerViewID[] { ControllerViewID.HeaderView, ControllerViewID.MonetizationView };

        /// <summary>
        /// Set when a drag ends and cleared when a drag begins or after a purge, so a pending purge
        /// is cancelled by a new drag.
        /// </summary>
        bool _destroyNoRef = false;

        /// <summary>
        /// Real time at which the last drag ended, used to wait 2 seconds before purging covers.
        /// </summary>
        float _dragTime = 0;

        FPSManager.FPSValue _FPSValue = FPSManager.FPSValue.MAX_FPS;

        /// <summary>
        /// Songs that matched the last search. The next search reuses them as its input when the
        /// query only grows.
        /// </summary>
        List<SongInfo> _tempSongInfo = new List<SongInfo>();
        /// <summary>
        /// IDs of the current results. These go to the grid, and their count goes to analytics.
        /// </summary>
        List<string> _pooledObjectsName = new List<string>();

        const string _animationNameResult = "ResultFound";

        FilterValueType _filterValueEnum;

        /// <summary>
        /// The pending delayed analytics routine, kept so the next edit, back or click can stop it.
        /// </summary>
        IEnumerator coroutine;

        /// <summary>
        /// IDs already added during the current search, so a song is never listed twice.
        /// </summary>
        List<string> _alreadyContainsSongs;


        public string PreviousSearch { set => _previousSearch = value; }

        protected override void _OnInitialize()
        {
            _id = ControllerViewID.SearchView;
            _type = ViewType.Screen;

            _clearTextBtn.onClick.AddListener(() => AudioManagerScript.Instance.Play(SoundIDEnum.Snap));

            _backBtn.onClick.AddListener(() =>
            {
                AudioManagerScript.Instance.Play(SoundIDEnum.SnapBack);

                UIManager.Instance.ManageBack(false);
            });

            // The immediate listener above only plays a sound; this delayed action does the actual
            // clearing.
            UIManager.Instance.AddDelayedButtonClickAction(_clearTextBtn, () => _ClearText());

            // Listeners are added once here, so repeated shows do not add duplicate handlers.
            EventCallback();
        }

        public override ControllerViewID[] GetModulesToShow() { return _modulesToShow; }

        protected override void _OnPreShow(ControllerView contrViewToHide)
        {
            FPSManager.Instance.SetFPSForCurrentView(_FPSValue);
            _RegisterEvent(EventSignal.SongInListClicked, _OnSongListClicked);
            _RegisterEvent(EventSignal.ShowLobby, _ShowLobby);

            UIManager uim = UIManager.Instance;

            HeaderView header = UIManager.Instance.GetController<HeaderView>(ControllerViewID.HeaderView);

            uim.ShowView(header, contrViewToHide);
            header.RoomView(true);

            uim.ShowView(ControllerViewID.MonetizationView, contrViewToHide);

            _searchViewAnimator = GetComponent<Animator>();

            _onBoardingView = uim.GetController<OnBoardingView>(ControllerViewID.OnBoardingView);

            _allSongDatas = SongData.Instance.SortedSongInfo;

            // The last query is restored before any search runs, so returning from the lobby shows
            // the same results.
            _inputField.text = _previousSearch;
            // The back button shows only when the field is empty, and the clear button only when
            // it is not.
            _backBtn.gameObject.SetActive(_inputField.text == string.Empty);
            _clearTextBtn.gameObject.SetActive(_inputField.text != string.Empty);

            _hasUserClickedOnResult = false;

            _hasUserSearched = false;

            // Passing false stops this restore search from sending a search analytics event.
            SearchSongs(false);
        }

        public void OnSearchBeginDrag()
        {
            _destroyNoRef = false;
        }

        public void OnSearchEndDrag()
        {
            _destroyNoRef = true;
            _dragTime = Time.realtimeSinceStartup;
        }

        protected override IEnumerator _OnIdle()
        {
            yield return new WaitForFixedUpdate();

            // The keyboard opens with the current text so the user can continue editing the
            // restored query.
            TouchScreenKeyboard.Open(_inputField.text, TouchScreenKeyboardType.Default, false);

            _inputField.Select();

            ResourceManager rm = ResourceManager.Instance;

            while (true)
            {
                // Covers are purged 2 seconds after scrolling stops, or right away once more than
                // 35 unreferenced covers exist. For example, a drag ending at t=10 triggers the
                // purge on the first half-second check after t=12.
                if ((_destroyNoRef && Time.realtimeSinceStartup - _dragTime > 2) ||
                    rm.CountResourcesNoRef(ResourceManager.coversGroupId) > 35)
                {
                    rm.DestroyAllResourcesNoRef(ResourceManager.coversGroupId);

                    // Cleared so each finished drag causes at most one timed purge.
                    _destroyNoRef = false;
                }

                yield return new WaitForSeconds(0.5f);
            }
        }

        protected override void _OnReFocus(ControllerView popupHide)
        {
            FPSManager.Instance.SetFPSForCurrentView(_FPSValue);

            // A refocus search passes the default true, so an analytics event is sent if anything
            // matches.
            SearchSongs();
        }

        void EventCallback()
        {
            _dropDownFilter.onValueChanged.AddListener((value) =>
            {
                FilterValue(value);
                // Another filter searches the whole catalogue again, not only the last hits.
                _tempSongInfo.Clear();

                SearchSongs();
            });

            _inputField.onValueChanged.AddListener((value) => { _SearchValueChanged(); });
        }

        protected override bool _OnBack(bool fromKey)
        {
            // Going back stops the pending delayed event, forgets the query, reports a
            // GoBackButton search, and opens cover flow; the method returns false.
            _hasUserClickedOnResult = false;
            _StopSearchCoroutine();
            _previousSearch = string.Empty;
            _HandleDNATracking(DNAManager.SongSearchType.GoBackButton);

            UIManager.Instance.ShowView(ControllerViewID.CoverFlowView);
            return false;
        }

        public override ControllerViewID[] GetModulesToHide() { return _modulesToHide; }

        protected override void _OnPreHide(ControllerView contreViewToShow)
        {
            UIManager uim = UIManager.Instance;

            uim.HideView(ControllerViewID.MonetizationView, contreViewToShow);

            HeaderView header = UIManager.Instance.GetController<HeaderView>(ControllerViewID.HeaderView);

            uim.HideView(header, contreViewToShow);
            header.RoomView(false);
        }

        #region Filter

        /// <summary>
        /// Maps the dropdown index to a filter type. Any index other than 0 to 2 leaves the
        /// previous filter in place.
        /// </summary>
        public void FilterValue(int value)
        {
            switch (value)
            {
                case 0:
                    _filterType = FilterValueType.NoFilter;
                    break;

                case 1:
                    _filterType = FilterValueType.Never_Played;
                    break;

                case 2:
                    _filterType = FilterValueType.Near_Reward;
                    break;

                default:
                    break;
            }
        }
        #endregion

        void _SearchValueChanged()
        {
            // Each edit cancels the pending event and starts a new one, so MadeNewSearch is sent
            // only after 3 seconds without typing.
            _StopSearchCoroutine();

            coroutine = DelayForSearchEvent(3);
            StartCoroutine(coroutine);

            // The list updates on every edit; passing false keeps per-keystroke searches out of
            // analytics.
            SearchSongs(false);
        }

        void _StopSearchCoroutine()
        {
            if (coroutine != null)
                StopCoroutine(coroutine);
        }

        IEnumerator DelayForSearchEvent(float waitTime)
        {
            yield return new WaitForSeconds(waitTime);

            _HandleDNATracking(DNAManager.SongSearchType.MadeNewSearch);
        }

        /// <summary>
        /// isSearched controls only whether a NONE-reason analytics event is sent when there are
        /// results.
        /// </summary>
        public void SearchSongs(bool isSearched = true)
        {
            _hasUserClickedOnResult = false;
            _hasUserSearched = false;
            _alreadyContainsSongs = new List<string>();

            // An empty field resets the result animation and swaps the clear button for the back
            // button; otherwise the opposite buttons show.
            if (_inputField.text == string.Empty)
            {
                _EmptySearchAndField();
            }
            else
            {
                _clearTextBtn.gameObject.SetActive(true);
                _backBtn.gameObject.SetActive(false);
            }

            bool hasBeenDeleted = false;

            // A query that does not extend the last one means the earlier narrowed list may miss
            // matches, so the full catalogue is searched again.
            if (!string.IsNullOrEmpty(_searchSongValue) && !_inputField.text.StartsWith(_searchSongValue, StringComparison.Ordinal))
            {
                hasBeenDeleted = true;
            }

            _searchSongValue = _inputField.text;
            if (!string.IsNullOrEmpty(_searchSongValue))
            {
                _hasUserSearched = true;
            }

            _pooledObjectsName.Clear();

            // The hits are copied first because _SearchWithFilter clears _tempSongInfo before it
            // loops over its input.
            if (!hasBeenDeleted && _tempSongInfo.Count != 0)
            {
                List<SongInfo> FilteredForBuild = new List<SongInfo>();
                FilteredForBuild.AddRange(_tempSongInfo);
                _SearchWithFilter(FilteredForBuild);
            }
            else
            {
                // The full catalogue is also used when the previous search found nothing.
                _SearchWithFilter(_allSongDatas);
            }

            // The ResultFound animator integer is 1 for no results and 0 otherwise.
            if (_pooledObjectsName.Count == 0)
            {
                _EmptySearch();
            }
            else
            {
                if (isSearched)
                {
                    _HandleDNATracking(DNAManager.SongSearchType.NONE);
                }

                _searchViewAnimator.SetInteger(_animationNameResult, 0);
            }

            // The grid is refreshed even when nothing matched, so old results disappear.
            _scrollerGridContainer.DoSearch(_pooledObjectsName);
        }


        /// <summary>
        /// Search only what is filtered from song database
        /// </summary>
        void _SearchWithFilter(List<SongInfo> listToSearch)
        {
            _tempSongInfo.Clear();

            // The query is lowercased, trimmed and split on single spaces. An empty query gives
            // one empty word, which every name contains, so an empty field lists every song that
            // passes the filter.
            string searchValueFormated = _searchSongValue.ToLower().TrimEnd().TrimStart();
            string[] arrayFormatedSearch = searchValueFormated.Split(' ');

            foreach (var song in listToSearch)
            {
                // filterValue is treated as a set of flags, so a song passes when it shares any
                // bit with the chosen filter.
                if (_filterType == FilterValueType.NoFilter ||
                    (song.filterValue & _filterType) > 0)
                {
                    _FilteredSong(song, arrayFormatedSearch);
                }
            }
        }

        /// <summary>
        /// Get Search the filtered song, check what containt in the string name
        /// </summary>
        void _FilteredSong(SongInfo filteredSong, string[] arrayFormatedSearch)
        {
            string songID = filteredSong.id;
            string songName = filteredSong.name.ToLower();
            string songArtist = filteredSong.artist.ToLower();

            int foundedWords = 0;
            int foundedArtistWords = 0;

            int arrayCount = arrayFormatedSearch.Length;

            // Because _tempSongInfo was cleared at the start of this pass, this skips a song that
            // appears twice in the list being searched.
            bool alreadyContains = _tempSongInfo.Contains(filteredSong);

            //Check if is contains already object
            if (alreadyContains && _tempSongInfo.Count > 0)
                return;

            //Check all element
            for (int i = 0; i < arrayFormatedSearch.Length; i++)
            {
                bool semiWordFromName = songName.Contains(arrayFormatedSearch[i]);
                bool semiWordFromArtist = songArtist.Contains(arrayFormatedSearch[i]);

                if (semiWordFromName)
                {
                    foundedWords++;
                }

                if (semiWordFromArtist)
                {
                    foundedArtistWords++;
                }

                // One word found in neither the name nor the artist rejects the song at once.
                if (!semiWordFromName && !semiWordFromArtist)
                {
                    _tempSongInfo.Remove(filteredSong);
                    return;
                }
            }

            if (arrayCount == 0) return;

            // Since every word was found in the name or the artist, a song reaching here has
            // either all words in one field or some in each, so it is added unless its ID is
            // already listed. For example, "love queen" with "love" only in the title and "queen"
            // only in the artist counts 1 and 1 and is accepted by the second branch.
            if (foundedWords == arrayCount || foundedArtistWords == arrayCount)
            {
                if (!_alreadyContainsSongs.Contains(songID))
                    SearchedSongsObjects(songID, filteredSong);

            }
            else if (foundedWords != 0 && foundedArtistWords != 0 && !_alreadyContainsSongs.Contains(songID))
            {
                SearchedSongsObjects(songID, filteredSong);
            }
        }

        /// <summary>
        /// Add the filtered song to the search results
        /// </summary>
        void SearchedSongsObjects(string songId, SongInfo filteredSong)
        {
            // A hit is recorded in three places: the duplicate guard, the grid IDs and the
            // narrowing list.
            _alreadyContainsSongs.Add(songId);

            _pooledObjectsName.Add(songId);
            _tempSongInfo.Add(filteredSong);
        }

        void _ClearText()
        {
            _inputField.text = string.Empty;

            // Stopping after the assignment cancels any pending delayed event, including one
            // started by the field's change listener.
            _StopSearchCoroutine();

            SearchSongs();

            AudioManagerScript.Instance.Play(SoundIDEnum.KeyboardDel);
        }

        void _EmptySearch()
        {
            _searchViewAnimator.SetInteger(_animationNameResult, 1);
        }

        void _EmptySearchAndField()
        {
            _searchViewAnimator.SetInteger(_animationNameResult, 0);
            _backBtn.gameObject.SetActive(true);
            _clearTextBtn.gameObject.SetActive(false);
        }

        void _OnSongListClicked(object obj)
        {
            // The event payload is expected to be the ChooseSongItem that was clicked.
            ChooseSongItem chooseSongItem = obj as ChooseSongItem;

            GameManager.Instance.SetCurrentSongID(chooseSongItem.SongID, chooseSongItem.Category);

            _hasUserClickedOnResult = true;

            // When paired, the search is reported as ending with a click, and the song is sent to
            // the connection at once.
            if (AppCoreDatas.Instance.IsPaired)
            {
                _StopSearchCoroutine();
                _HandleDNATracking(DNAManager.SongSearchType.NONE);

                ConnectionManager.Instance.SendNavRestAtSong(chooseSongItem.SongID, chooseSongItem.Category);
                ConnectionManager.Instance.SendSelectSongObject(chooseSongItem.SongID);
            }
            else
            {
                // When not paired, onboarding runs first and CallbackOnboarded finishes the
                // selection.
                _onBoardingView.CallbackOnBoarded =  CallbackOnboarded;
                UIManager.Instance.ShowView(ControllerViewID.OnBoardingView);
            }
        }

        public void CallbackOnboarded()
        {
            // Only the master sends the stored song and opens the lobby; other players return to
            // cover flow.
            if(AppCoreDatas.Instance.PlayerIsMaster)
            {
                string chooseSongID = GameManager.Instance.CurrentSongID;
                string category = GameManager.Instance.CurrentCategoryID;

                ConnectionManager.Instance.SendNavRestAtSong(chooseSongID, category);
                ConnectionManager.Instance.SendSelectSongObject(chooseSongID);


                _ShowLobby();
            }
            else
            {
                UIManager.Instance.ShowView(ControllerViewID.CoverFlowView);
            }
        }

        /// <summary>
        /// Global handle DNA tracking
        /// </summary>
        void _HandleDNATracking(DNAManager.SongSearchType songSearchType)
        {
            // Builds the analytics record from the current query, result count and flags.
            // reasonNoSearch holds the enum name, or an empty string for NONE.
            DNAManager.SongSearch struc = new DNAManager.SongSearch();

            struc.userSearch = _hasUserSearched;
            struc.keyword = _searchSongValue;
            struc.nbResults = _pooledObjectsName.Count;
            struc.clickedOnResult = _hasUserClickedOnResult;
            struc.reasonNoSearch = songSearchType.ToString();

            if (songSearchType == DNAManager.SongSearchType.NONE)
                struc.reasonNoSearch = string.Empty;

            DNAManager.Instance.SendSongSearch(struc);
        }

        /// <summary>
        /// When called from a SongSelected event, that song becomes current with an empty category
        /// before the lobby opens.
        /// </summary>
        void _ShowLobby(object obj = null)
        {
            GameManager gameManager = GameManager.Instance;

            if (obj != null)
            {
                SongSelected songSelected = obj as SongSelected;
                gameManager.SetCurrentSongID(songSelected.song, string.Empty);
            }

            UIManager uim = UIManager.Instance;

            // The query is saved so the next pre-show restores it.
            _previousSearch = _inputField.text;

            LobbyView lobbyView = uim.GetController<LobbyView>(ControllerViewID.LobbyView);
            // Tells the lobby which screen to go back to.
            lobbyView.PreviousControllerViewIDShowed = _id;

            uim.ShowView(lobbyView);
        }
    }
}

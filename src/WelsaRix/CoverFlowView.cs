/*
 * Runs the song-selection carousel screen and keeps GameManager's current song and category in
 * step with what the player picks in the scroller or what the server sends. Event signals
 * registered on each pre-show lead song clicks, favorites, scroll begin/end, lobby and song-start
 * into handlers. Most of those handlers read or change the bit flags in _coverFlowStates, which
 * hold scroll lock, animation and pending-popup state. Each pre-show runs a fixed chain: FTUE
 * checks first, then the intro-price popup, then dynamic popups, then any queued not-enough-coins
 * or rate-us popup. While idle, a coroutine frees unreferenced cover resources, and maintenance
 * checks can schedule an upcoming-maintenance popup.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections;
using EnhancedUI.EnhancedScroller;
using System.Collections.Generic;
using Opencoding.Console;
using WebSocketSharp;

namespace WelsaRix
{
    /// <summary>
    /// Screen-type ControllerView for the cover carousel; the header and monetization views are
    /// shown and hidden alongside it through _modules.
    /// </summary>
    public class CoverFlowView : ControllerView
    {
        [Header("Songs, Master / Slave")]
        public EnhancedScroller _scrollerCoverflow;

        [SerializeField][Header("Scroller controller")]
        private ScrollerCoverflowController _scrollerCoverflowController;

        [SerializeField][Header("Search")]
        private Button _searchViewButton;

        [SerializeField][Header("Slave")]
        private Animator _slaveAnimator;

        /// <summary>
        /// Bit mask of CoverFlowState values; several flags can be set at once and are combined
        /// with | and cleared with &amp; ~.
        /// </summary>
        private CoverFlowState _coverFlowStates;        // indicate the state for the master or the slave (like LockScroll, FTUR ...)
        /// <summary>
        /// Set by ReloadData(true) so the scroller reload is deferred to the next _OnPreShow
        /// instead of running immediately.
        /// </summary>
        private bool _reloadData;

        // Song Clicked
        private ChooseSongItem _curSongItem;

        private Animator _coverFlowAnimator;
        private Animator _listViewAnimator;

        /// <summary>
        /// Frame-rate target reapplied on every pre-show and refocus, since other views may have
        /// set their own.
        /// </summary>
        private FPSManager.FPSValue _FPSValue = FPSManager.FPSValue.MAX_FPS;

        /// <summary>
        /// Returned by both GetModulesToShow and GetModulesToHide, so the same two companion views
        /// appear and disappear with this screen.
        /// </summary>
        private readonly ControllerViewID[] _modules = new ControllerViewID[] { ControllerViewID.HeaderView, ControllerViewID.MonetizationView };
        private GameObject _gameObjectScrollerCoverflow;
        /// <summary>
        /// Category the player may still reach while LockScroll is set; _ScrollAndCenterToItem
        /// ignores requests for any other category in that state.
        /// </summary>
        private string _lockCatId;  // Use when FTUE is on to define the category to be unlock only.
        /// <summary>
        /// Cached result of the last _ManageFTUE run, read by _HandleDisplayStateUI and
        /// _OnNoMoreDynamicPopup to hold back other popups while an FTUE is up.
        /// </summary>
        private bool _IsOneFTUEActivated;

        // Unload not referenced resources
        private bool _destroyNoRef;
        private float _dragTime;

        /// <summary>
        /// One-shot action run during the next _OnPreShow and then cleared; deep links use it to
        /// select a song once the screen is shown.
        /// </summary>
        private UnityAction _onPreShowCustomTask;
        private bool _wasSongItemUnselected; // Used to know if we need to avoid onBackKey

        // Previous Category Purchased
        private string _previousCatSelected;

        // Regen Coin Popup
        private bool _coinRegenPPWelcomeAlreadyDisplayed = false;

        /// <summary>
        /// Reading this property runs the whole FTUE check, including its side effects such as
        /// locking scroll or showing a popup, rather than returning the cached _IsOneFTUEActivated.
        /// </summary>
        public bool IsOneFTUEActivated { get { return _ManageCheckAllFTUE(); } }

        public UnityAction OnPreShowCustomTask { set { _onPreShowCustomTask = value; } }
        private bool _checkMaintenance;
        public bool CheckMaintenance { get { return _checkMaintenance; } set {_checkMaintenance = value; } }
        private UIManager _uimanager { get { return UIManager.Instance; } }
        // --------------------------------------------------------
        #region Overiding Methods

        protected override void _OnInitialize()
        {
            _id  = ControllerViewID.CoverFlowView;
            _type = ViewType.Screen;

            // The search button opens the search view and plays a click sound; the listener is
            // attached once, at initialization.
            _searchViewButton.onClick.AddListener(() =>
            {
                _uimanager.ShowView(ControllerViewID.SearchView);
                AudioManagerScript.Instance.Play(SoundIDEnum.Snap);
            });

            _gameObjectScrollerCoverflow = _scrollerCoverflow.gameObject;

            _coverFlowAnimator = GetComponent<Animator>();
            // The scroller's own Animator drives the ScrollViewIn/ScrollViewOut triggers, separate
            // from the root Animator that handles the song banner and master flag.
            _listViewAnimator = _gameObjectScrollerCoverflow.GetComponent<Animator>();
        }

        /// <summary>
        /// Routes a deep link to a song: if this screen is not the current page, the selection is
        /// queued in OnPreShowCustomTask and runs during the show; otherwise it runs at once. A
        /// null collection does nothing, and onUnDisplayView is not used.
        /// </summary>
        public override void ShowFromDeeplink(NameValueCollection2 collectionToOpen, UnityAction onUnDisplayView)
        {
            if (null == collectionToOpen)
            {
                return;
            }

            UIManager uim = UIManager.Instance;

            if (uim.CurrentPage != _id)
            {
                OnPreShowCustomTask = () =>
                {
                    _SelectCatAndSongFromDP(collectionToOpen);
                };

                uim.ShowView(_id);
            }
            else
            {
                _SelectCatAndSongFromDP(collectionToOpen);
            }
        }

        /// <summary>
        /// Waits until the scroller reports IsScrollReady, then reads categoryID and songID from
        /// the link. If either is missing or empty, nothing is selected. The freshly built
        /// ChooseSongItem never equals _curSongItem, so _SetCurrentSongAndCat treats it as a change
        /// even when the same song is already current, and the scroller still moves to it.
        /// </summary>
        void _SelectCatAndSongFromDP(NameValueCollection2 collectionToOpen)
        {
            _uimanager.WaitUntil(
                () => _scrollerCoverflowController.IsScrollReady,
                () =>
                {
                    string catID = collectionToOpen.Get("categoryID");
                    string songID = collectionToOpen.Get("songID");

                    if (string.IsNullOrEmpty(catID) || string.IsNullOrEmpty(songID))
                    {
                        return;
                    }

                    ChooseSongItem song = new ChooseSongItem();
                    song.Category = catID;
                    song.SongID = songID;

                    _OnManualSongClick(song);
                }
            );
        }

        public override ControllerViewID[] GetModulesToShow()
        {
            return _modules;
        }

        /// <summary>
        /// The order matters: events are registered before any popup can fire them, and the
        /// master/slave layout is set before the FTUE checks. The custom deep-link task runs before
        /// IsDeepLinkTriggered is reset, so popups stay suppressed for the whole deep-link show.
        /// </summary>
        protected override void _OnPreShow(ControllerView contrViewToHide)
        {
            FPSManager.Instance.SetFPSForCurrentView(_FPSValue);

            _InitializeEvent();

            UIManager uim = UIManager.Instance;
            HeaderView headerView = UIManager.Instance.GetController<HeaderView>(ControllerViewID.HeaderView);
            uim.ShowView(headerView, contrViewToHide);
            headerView.RoomView(true);
            uim.ShowView(ControllerViewID.MonetizationView, contrViewToHide);
            _ShowAnimSearchButton(true);
            _ManageMasterSlaveDisplay();

            // Prevent CoinRegen from displaying after DeepLink
            if (false == NotificationManager.Instance.IsDeepLinkTriggered)
            {
                // Handle FTUE
                // Try display FTUE in case the current OS has changed
                if (false == _ManageFTUE())
                {
                    // Handle Introductory display
                    if (false == _CheckDisplayIntroPricePopup())
                    {
                        DynamicPopUpManager.Instance.CheckDynPopupToDisplayRet();
                    }
                }
            }

            // Consumes the NotEnoughtCoinPP and RateUsPP flags queued through
            // SetNotEnoughCoinState and SetRateUsState.
            _HandleDisplayStateUI();

            GameManager gm = GameManager.Instance;

            // A paired session is told where the carousel rests, so the other side starts in step
            // with the current song and category.
            if (AppCoreDatas.Instance.IsPaired)
            {
                ConnectionManager.Instance.SendNavRestAtSong(gm.CurrentSongID, gm.CurrentCategoryID);
            }

            gm.CheckSongIDViability();

            if (null != _onPreShowCustomTask)
            {
                _onPreShowCustomTask();
                _onPreShowCustomTask = null;
            }

            // Handles a reload deferred with ReloadData(true); the flag is cleared inside
            // ReloadData.
            if (true == _reloadData)
            {
                ReloadData();
            }

            AudioManagerScript.Instance.Play(SoundIDEnum.UI_CoverFlow_Enter);

            _UpdateCovers();
            NotificationManager.Instance.IsDeepLinkTriggered = false;
            _UpdateSongsDisplayed();

            // If a maintenance notice is pending, starts the coroutine that waits for it and then
            // shows the upcoming-maintenance popup.
            if (MasterNetManager.Instance.ComputeMaintenanceNotifDelay())
            {
                StartCoroutine(_RefreshMainenanceNotifTimer());
            }

        }

        /// <summary>
        /// Polls ComputeMaintenanceNotifDelay once per second for as long as it returns true. It
        /// then asks ManageMaintenance again and shows a one-button MetaPopup with base text,
        /// duration text and title.
        /// </summary>
        IEnumerator _RefreshMainenanceNotifTimer()
        {
            // Waits for the maintenance's notice time, then asks again and announces the one
            // still to come.
            while (MasterNetManager.Instance.ComputeMaintenanceNotifDelay())
            {
                yield return new WaitForSeconds(1f);
            }
            MasterNetManager.Instance.ManageMaintenance(
                (maintenance, thereIsMaint) =>
                {
                    MetaPopup popup = UIManager.Instance.GetController<MetaPopup>(ControllerViewID.MetaPopup);
                    // No popup when there is no maintenance data, when maintenance is already
                    // running, or when the MetaPopup is already on screen, so an open popup is
                    // never overwritten.
                    if (null == maintenance || thereIsMaint || popup.IsShowed)
                    {
                        return;
                    }
                    Localization.LocalizationManager loc = Localization.LocalizationManager.Instance;
                    popup.SetOneButtonPopup(loc.GetLocalizedString(Localization.LocalizationManager.MAINT_UPCOMING_BASE) + "\n" + loc.GetLocalizedString(Localization.LocalizationManager.MAINT_UPCOMING_DURATION),
                        null, loc.GetLocalizedString(Localization.LocalizationManager.MAINT_UPCOMING_TITLE));
                    UIManager.Instance.ShowView(popup);
                });
        }

        /// <summary>
        /// Runs at most once for each time CheckMaintenance is set, because the flag is cleared
        /// before the request. An active maintenance sends the player to HomeView with
        /// DisplayCheckMaintenance set; an upcoming one starts the notice timer instead.
        /// </summary>
        void _CheckMaintenance()
        {
            _checkMaintenance = false;

            MasterNetManager.Instance.ManageMaintenance(
                (maintenance, thereIsMaint) =>
                {
                    if (null == maintenance)
                    {
                        return;
                    }

                    if (thereIsMaint)
                    {
                        HomeView homeView = UIManager.Instance.GetController<HomeView>(ControllerViewID.HomeView);
                        homeView.DisplayCheckMaintenance = true;
                        UIManager.Instance.ShowView(homeView);
                    }
                    else
                    {
                        if (MasterNetManager.Instance.ComputeMaintenanceNotifDelay())
                        {
                            StartCoroutine(_RefreshMainenanceNotifTimer());
                        }
                    }
                });
        }

        /// <summary>
        /// Public entry that only tries the intro-price popup while this screen is the current
        /// page, and returns false otherwise.
        /// </summary>
        public bool CheckDisplayIntroPricePopup(float displayDelay = 1.0f)
        {
            if (UIManager.Instance.CurrentPage == ControllerViewID.CoverFlowView)
            {
                return _CheckDisplayIntroPricePopup(displayDelay);
            }

            return false;
        }

        /// <summary>
        /// Returns true when the popup will be shown. It is shown after displayDelay seconds, 1 by
        /// default, and only if IAP eligibility and the popup's own CanShowIntroductoryPricePP both
        /// pass.
        /// </summary>
        private bool _CheckDisplayIntroPricePopup(float displayDelay = 1.0f)
        {
            if (false == IAPManager.Instance.IsIntroPriceEligible)
            {
                return false;
            }

            IntroductoryPricePopup introPricePopup = UIManager.Instance.GetController<IntroductoryPricePopup>(ControllerViewID.IntroductoryPricePopup);

            if (false == introPricePopup.CanShowIntroductoryPricePP())
            {
                return false;
            }

            UIManager.Instance.DelayTimeCall(displayDelay, () =>
            {
                UIManager.Instance.ShowView(introPricePopup);
            });

            return true;
        }

        void _HandleDisplayStateUI()
        {
            // While any FTUE is active, both queued popups are dropped rather than deferred.
            if (_IsOneFTUEActivated)
            {
                _RemoveCoverFlowState(
                      CoverFlowState.NotEnoughtCoinPP
                    | CoverFlowState.RateUsPP
                );

                return;
            }

            UIManager uim = UIManager.Instance;

            // Handle NotEnoughtCoin Popup display
            if (_IsCoverFlowState(CoverFlowState.NotEnoughtCoinPP))
            {
                _RemoveCoverFlowState(CoverFlowState.NotEnoughtCoinPP);

                if (uim.ShouldDisplayNotEnoughtPP(true))
                {
                    return;
                }
            }

            // Handle RateUs Popup display
            if (_IsCoverFlowState(CoverFlowState.RateUsPP))
            {
                _RemoveCoverFlowState(CoverFlowState.RateUsPP);

                if (uim.ShouldDisplayRateUsPP())
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Registers handlers on every pre-show; each EventSignal payload is cast to the type its
        /// handler expects, such as ChooseSongItem or SongClickedData.
        /// </summary>
        void _InitializeEvent()
        {
            // 'Players' notifs
            _RegisterEvent(EventSignal.PlayerJoined, _PlayerJoined);
            _RegisterEvent(EventSignal.SongNavRest, _OnServerSongClick);
            _RegisterEvent(EventSignal.SongInListClicked, _OnManualSongClick);
            _RegisterEvent(EventSignal.SongStart, _SongStart);
            _RegisterEvent(EventSignal.ShowLobby, _ShowLobby);

            _RegisterEvent(EventSignal.Favorite, _OnFavorite);
            _RegisterEvent(EventSignal.CoverflowBeginScrolling, _OnCoverflowBeginScrolling);
            _RegisterEvent(EventSignal.CoverflowEndScrolling, _OnCoverflowEndScrolling);

            _RegisterEvent(EventSignal.NoMoreDynamicPPAvailable, _OnNoMoreDynamicPopup);
        }
        #endregion

        /// <summary>
        /// Runs a maintenance check if one was requested, then loops every 0.5 s. It purges
        /// unreferenced cover resources when the carousel has been still for more than two seconds
        /// after a scroll, or when more than 35 such resources pile up. Example: a scroll ending at
        /// t=10.0 allows a purge on the first tick after t=12.0.
        /// </summary>
        protected override IEnumerator _OnIdle()
        {
            ResourceManager rm = ResourceManager.Instance;

            if (_checkMaintenance)
            {
                _CheckMaintenance();
            }

            while (true)
            {
                if((true == _destroyNoRef && 2.0f < Time.realtimeSinceStartup - _dragTime) || 35 < rm.CountResourcesNoRef(ResourceManager.coversGroupId))
                {
                    rm.DestroyAllResourcesNoRef(ResourceManager.coversGroupId);
                    // Cleared so the time-based purge happens once per scroll; later purges before
                    // the next scroll come only from the count limit.
                    _destroyNoRef = false;
                }

                yield return new WaitForSeconds(0.5f);
            }
        }

        /// <summary>
        /// Always reports the back action as handled. During the coverflow FTUE nothing else
        /// happens; otherwise the player goes to HomeView.
        /// </summary>
        protected override bool _OnBack(bool fromKey)
        {
            UIManager uim = UIManager.Instance;

            // During coverflowFTUE, ignore back key
            if(uim.IsCoverflowFTUEActivated())
            {
                Debug.LogWarning("Coverflow: CoverflowFTUEActivated");
                return true;
            }

            bool unSelectSongWillHide = _UnselectSong(true);

            // When the expand view was open, its exit animation is skipped and HomeView is shown
            // one frame later, so its hide is processed first.
            if(true == unSelectSongWillHide)
            {
                uim.DelayFrameCall(() =>
                {
                    uim.ShowView(ControllerViewID.HomeView);
                }, 1);
            }
            else
            {
                uim.ShowView(ControllerViewID.HomeView);
            }

            return true;
        }

        public override ControllerViewID[] GetModulesToHide()
        {
            return _modules;
        }

        /// <summary>
        /// Stops the preview video, hides the companion views, closes any selected song instantly
        /// and clears the view-only flags. Clearing ScrollViewIn and SongBannerUp lets the next
        /// show replay those in-animations, because _SwapCoverFlowState only fires on a real
        /// change.
        /// </summary>
        protected override void _OnPreHide(ControllerView contrViewToShow)
        {
            DNAManager.Instance.previewVideoStop = DNAManager.PreviewVideoStopType.ChangeScreen;

            UIManager uim = UIManager.Instance;
            
            uim.HideView(ControllerViewID.MonetizationView, contrViewToShow);

            HeaderView headerView = UIManager.Instance.GetController<HeaderView>(ControllerViewID.HeaderView);
            uim.HideView(headerView, contrViewToShow);
            headerView.RoomView(false);

            _UnselectSong(true);
            uim.HideFTUEView(false);

            _RemoveCoverFlowState(
                  CoverFlowState.ScrollViewIn
                | CoverFlowState.SongBannerUp
                | CoverFlowState.NotEnoughtCoinPP
                | CoverFlowState.RateUsPP
            );
        }

        /// <summary>
        /// The song is unselected for every popup. For the loading, dynamic, meta, rate-us and
        /// coin-regen popups, the scroll and slave views stay in place; any other popup animates
        /// them out.
        /// </summary>
        protected override void _OnLostFocus(ControllerView popupShown)
        {
            ControllerViewID popupID = popupShown.Id;

            UIManager.Instance.HideFTUEView(false);

            _UnselectSong(false);

            if (ControllerViewID.DynamicPopup == popupID || ControllerViewID.LoadingView == popupID
                || ControllerViewID.MetaPopup == popupID || ControllerViewID.RateUsPopup == popupID
                || ControllerViewID.CoinRegenPopup == popupID)
            {
                return;
            }

            _ShowAnimScrollView(false);
            _ShowAnimSlaveView(false);
        }

        /// <summary>
        /// Restores the frame rate and master/slave layout, then reruns the FTUE checks, since the
        /// hidden popup may have finished one.
        /// </summary>
        protected override void _OnReFocus(ControllerView popupHide)
        {
            FPSManager.Instance.SetFPSForCurrentView(_FPSValue);

            _ManageMasterSlaveDisplay(popupHide);
            _ManageFTUE();
        }

        /// <summary>
        /// Toggles the current song in the local favorites and on the server, and reports the
        /// change to analytics. Removing a favorite while the favorites category is current also
        /// closes the expand view. The scroller is then refreshed, so the heart state and visible
        /// rows match.
        /// </summary>
        void _OnFavorite(object obj = null)
        {
            GameManager gm = GameManager.Instance;
            string songId = gm.CurrentSongID;

            if(string.IsNullOrEmpty(songId))
            {
                return;
            }

            AppCoreDatas appCoreDatas = AppCoreDatas.Instance;
            ConnectionManager connManager = ConnectionManager.Instance;
            bool wasLiked = appCoreDatas.favoriteSongIds.Contains(songId);

            if (wasLiked)
            {
                appCoreDatas.RemoveFavoriteSong(songId);
                ConnectionManager.Instance.SendRemoveFavoriteObject(songId);

                if (gm.CurrentCategoryID == SongData.Instance.CAROUSEL_CATEGORY_NAME_FAVORITES)
                {
                    _uimanager.HideView(ControllerViewID.CoverExpandView);
                }
            }
            else
            {
                appCoreDatas.AddFavouriteSong(songId);
                ConnectionManager.Instance.SendAddFavoriteObject(songId);
            }

            DNAManager.Instance.SendPlayerFavoriteChanged(wasLiked == false);

            _scrollerCoverflowController.UpdateFavorite(!wasLiked, songId);
            _UpdateSongsDisplayed();
        }

        /// <summary>
        /// Refreshes only the rows currently visible in the scroller.
        /// </summary>
        void _UpdateSongsDisplayed()
        {
            _scrollerCoverflowController.UpdateVisibleView();
        }

        void _UpdateCovers()
        {
            _scrollerCoverflowController.UpdateCovers();
        }

        /// <summary>
        /// A first tap on an item makes it current and scrolls to it. A tap on the item that is
        /// already current selects it: through the server when paired, otherwise through
        /// onboarding, whose callback sends the selection.
        /// </summary>
        void _OnManualSongClick(object obj)
        {
            ChooseSongItem chooseSongItem = obj as ChooseSongItem;

            if (_SetCurrentSongAndCat(chooseSongItem.Category, chooseSongItem.SongID, chooseSongItem))
            {
                _ScrollAndCenterToItem(chooseSongItem.Category, chooseSongItem.SongID);
            }
            else if (AppCoreDatas.Instance.IsPaired) // Sending selection
            {
                ConnectionManager.Instance.SendSelectSongObject(chooseSongItem.SongID);
            }
            else // In offline mode
            {
                OnBoardingView onboardingView = UIManager.Instance.GetController<OnBoardingView>(ControllerViewID.OnBoardingView);
                onboardingView.CallbackOnBoarded = _CallbackOnboarded;
                UIManager.Instance.ShowView(onboardingView);
            }
        }

        /// <summary>
        /// Server-driven navigation: moves the carousel when the song or category changed, or when
        /// nothing is selected locally, and closes any open selection first.
        /// </summary>
        void _OnServerSongClick(object obj)
        {
            SongClickedData songClickedData = obj as SongClickedData;

            if (_SetCurrentSongAndCat(songClickedData.category, songClickedData.songID) || null == _curSongItem)
            {
                _UnselectSong();
                _ScrollAndCenterToItem(songClickedData.category, songClickedData.songID);
            }
        }

        /// <summary>
        /// Returns false, without changing anything, when the category and song are already current
        /// and either no item is given or the item is the one already selected. Example: current
        /// (catA, s1) with item X selected; a call with X returns false, while a call with a new
        /// item Y for the same song returns true and resets the song.
        /// </summary>
        bool _SetCurrentSongAndCat(string category, string songId, ChooseSongItem chooseSongItem = null)
        {
            GameManager gameManager = GameManager.Instance;

            if (gameManager.CurrentCategoryID == category && gameManager.CurrentSongID == songId
                && ((null != chooseSongItem && chooseSongItem == _curSongItem) || null == chooseSongItem))
            {
                return false;
            }

            gameManager.SetCurrentSongID(songId, category);

            return true;
        }

        /// <summary>
        /// Only sets the preview-video stop reason to AnotherSongSelection; songId is not read.
        /// </summary>
        void _DisplaySongInfos(string songId)
        {
            DNAManager.Instance.previewVideoStop = DNAManager.PreviewVideoStopType.AnotherSongSelection;
        }

        /// <summary>
        /// Only the master moves the carousel. Under LockScroll it centers only on the locked FTUE
        /// category; any other target is ignored. Without a lock it tweens to the category and
        /// song.
        /// </summary>
        void _ScrollAndCenterToItem(string catId, string songId)
        {
            // Move slaves
            if (AppCoreDatas.Instance.PlayerIsMaster)
            {
                if (_IsCoverFlowState(CoverFlowState.LockScroll))
                {
                    if (_lockCatId == catId)
                    {
                        // Blanking the current song and category makes the next
                        // _SetCurrentSongAndCat for this song, such as from OnFoundItem, count as
                        // a change and go on instead of returning false.
                        _SetCurrentSongAndCat(string.Empty, string.Empty);
                        _scrollerCoverflowController.CenterHorizontaly(catId, songId, false);
                    }
                }
                else
                {
                    _scrollerCoverflowController.TweenToCategory(catId, songId, false);
                }
            }
        }

        /// <summary>
        /// Jumps to the category stored by the last FTUE that locked scrolling; onComplete receives
        /// the int result from the scroller.
        /// </summary>
        public void JumpToCurrentFTUCategory(UnityAction<int> onComplete)
        {
            _scrollerCoverflowController.JumpToCategory(_lockCatId, onComplete);
        }

        /// <summary>
        /// Called with a found item. Ignores calls flagged fromScroll, null items and items that
        /// are already current. For a new one it records and highlights the item, then tells a
        /// paired session where the carousel rests, or marks the preview stop locally when
        /// unpaired.
        /// </summary>
        public void OnFoundItem(ChooseSongItem itemFound, bool fromScroll)
        {
            if (fromScroll || null == itemFound)
            {
                return;
            }

            if (false == _SetCurrentSongAndCat(itemFound.Category, itemFound.SongID, itemFound))
            {
                return;
            }

            _SetCurrentSongItem(itemFound);

            if (AppCoreDatas.Instance.IsPaired) // Sending selection
            {
                ConnectionManager.Instance.SendNavRestAtSong(itemFound.SongID, itemFound.Category);
            }
            else
            {
                _DisplaySongInfos(itemFound.SongID);
            }
        }

        /// <summary>
        /// Deselects the previous item before storing the new one. When the shop view is open, the
        /// item is stored but neither highlighted nor expanded, so the expand view does not open
        /// over the shop.
        /// </summary>
        void _SetCurrentSongItem(ChooseSongItem songItem)
        {
            if (songItem == _curSongItem && songItem.Selected == true)
            {
                return;
            }

            if(null != _curSongItem)
            {
                _curSongItem.SetSelected(false);
            }

            _curSongItem = songItem;

            if (null != songItem)
            {
                UIManager um = UIManager.Instance;

                bool shopAlreadyShown = um.GetController<ShopView>(ControllerViewID.ShopView).IsShowed;

                if( true == shopAlreadyShown)
                {
                    return;
                }

                songItem.SetSelected(true);

                CoverExpandView expandView = um.GetController<CoverExpandView>(ControllerViewID.CoverExpandView);

                um.ShowView(expandView);
                
            }
        }

        /// <summary>
        /// Clears the selection and hides the expand view if it is showing. Records in
        /// _wasSongItemUnselected whether an item was selected. Returns true only when
        /// coverflowWillHide is set and the expand view was open; in that case its exit animation
        /// is bypassed.
        /// </summary>
        bool _UnselectSong(bool coverflowWillHide = false)
        {
            UIManager um = UIManager.Instance;

            _wasSongItemUnselected = (null != _curSongItem);

            if (_curSongItem)
            {
                _curSongItem.SetSelected(false);
            }

            _curSongItem = null;

            CoverExpandView expandView = um.GetController<CoverExpandView>(ControllerViewID.CoverExpandView);
            bool unselectSongWillHide = false;

            if (true == expandView.IsShowed)
            {
                if (true == coverflowWillHide)
                {
                    // Disable anim to accelerate transition
                    expandView.BypassAnimOut = true;
                    unselectSongWillHide = true;
                }

                um.HideView(expandView);
            }

            return unselectSongWillHide;
        }

        /// <summary>
        /// The SongStart payload starts the game, then the dance view is shown and the loading view
        /// hidden.
        /// </summary>
        void _SongStart(object obj)
        {
            SongStart ss = (SongStart)obj;

            GameManager gm = GameManager.Instance;
            gm.GameStart(ss);

            _uimanager.ShowView(ControllerViewID.DanceView);
            _uimanager.HideView(ControllerViewID.LoadingView);
        }

        /// <summary>
        /// Scrolling closes the selection and holds off the idle purge until scrolling ends.
        /// </summary>
        void _OnCoverflowBeginScrolling(object obj)
        {
            _destroyNoRef = false;
            _UnselectSong();
        }

        /// <summary>
        /// Stamps the scroll end time that _OnIdle measures its two-second wait from.
        /// </summary>
        void _OnCoverflowEndScrolling(object obj)
        {
            _destroyNoRef = true;

            _dragTime = Time.realtimeSinceStartup;

            if(true == _wasSongItemUnselected)
            {
                _wasSongItemUnselected = false;
            }
        }

        /// <summary>
        /// Only controller players trigger a resend of the current song and category, so a newly
        /// joined controller shows the same position.
        /// </summary>
        void _PlayerJoined(object obj)
        {
            PlayerJoined playJoined = (PlayerJoined)obj;

            if(!playJoined.isController)
            {
                return;
            }

            GameManager gm = GameManager.Instance;

            ConnectionManager.Instance.SendNavRestAtSong(gm.CurrentSongID, gm.CurrentCategoryID);
        }

        /// <summary>
        /// Releases the CoverflowLimited FTUE screen lock before leaving, and tells the lobby to
        /// return here.
        /// </summary>
        void _ShowLobby(object obj = null)
        {
            UIManager uim = UIManager.Instance;
            uim.ManageLockFTUEScreen(ControllerView.Manager.FTUEID.CoverflowLimited, false);

            LobbyView lobbyView = uim.GetController<LobbyView>(ControllerViewID.LobbyView);
            lobbyView.PreviousControllerViewIDShowed = _id;
            uim.ShowView(lobbyView);
        }

        /// <summary>
        /// The ScrollViewIn flag is updated right away, but the trigger waits until this GameObject
        /// is active, because coroutines cannot start on an inactive object.
        /// </summary>
        void _ShowAnimScrollView(bool on)
        {
            _SwapCoverFlowState(CoverFlowState.ScrollViewIn, on);

            _uimanager.WaitUntil(() => gameObject.activeSelf, () =>
                {
                    StartCoroutine(_TrigAnimator(_listViewAnimator, on ? "ScrollViewIn" : "ScrollViewOut"));
                }  
            );
        }

        /// <summary>
        /// Only a slave with an assigned _slaveAnimator plays SlaveIn/SlaveOut. The ScrollViewIn
        /// flag is set from the master role regardless of isIn.
        /// </summary>
        void _ShowAnimSlaveView(bool isIn)
        {
            _SwapCoverFlowState(CoverFlowState.ScrollViewIn, AppCoreDatas.Instance.PlayerIsMaster);

            if (null != _slaveAnimator && false == AppCoreDatas.Instance.PlayerIsMaster)
            {
                _uimanager.WaitUntil(() => gameObject.activeSelf, () =>
                {
                    StartCoroutine(_TrigAnimator(_slaveAnimator, isIn ? "SlaveIn" : "SlaveOut"));
                }
                );
            }
        }

        /// <summary>
        /// Fires the banner trigger only when SongBannerUp actually flips, so repeated calls with
        /// the same value do not restart the animation.
        /// </summary>
        void _ShowAnimSearchButton(bool on)
        {

            if(false == _SwapCoverFlowState(CoverFlowState.SongBannerUp, on))
            {
                return;
            }

            StartCoroutine(_TrigAnimator(_coverFlowAnimator, on ? "SongBannerUp" : "SongBannerDown"));
        }

        /// <summary>
        /// Waits one frame before setting the trigger, after the view has had a frame to become
        /// active.
        /// </summary>
        IEnumerator _TrigAnimator(Animator animator, string triggerName)
        {
            yield return null;
            animator.SetTrigger(triggerName);
        }

        /// <summary>
        /// Updates the layout for the new role. A new master reruns the FTUE and FTUE-screen checks
        /// once the scroller's parent is active, except during a deep link. A new slave loses any
        /// coverflow FTUE. In both cases the expand view closes.
        /// </summary>
        protected override bool _OnMasterChanged(ControllerChange controlChange)
        {
            _ManageMasterSlaveDisplay();

            if (AppCoreDatas.Instance.PlayerIsMaster)
            {
                _uimanager.WaitUntil(() => _scrollerCoverflow.transform.parent.gameObject.activeSelf, () =>
                {
                    if (false == NotificationManager.Instance.IsDeepLinkTriggered)
                    {
                        _ManageFTUE();
                        _uimanager.CheckFTUEScreen(_id);
                    }
                });
            }
            else
            {
                if (_uimanager.IsCoverflowFTUEActivated())
                {
                    _uimanager.HideFTUEView(false);
                }
            }

            DNAManager.Instance.previewVideoStop = DNAManager.PreviewVideoStopType.ChangeScreen;
            _uimanager.HideView(ControllerViewID.CoverExpandView);

            return true;
        }

        /// <summary>
        /// Sets the isMaster animator bool every time. For a refocus from the loading, dynamic,
        /// meta or rate-us popup, it stops there, because those popups never hid the scroll and
        /// slave views.
        /// </summary>
        void _ManageMasterSlaveDisplay(ControllerView popUp = null)
        {
            ControllerViewID popupId = ControllerViewID.None;

            _coverFlowAnimator.SetBool("isMaster", AppCoreDatas.Instance.PlayerIsMaster);

            if (null != popUp)
            {
                popupId = popUp.Id;
            }

            if (popupId == ControllerViewID.LoadingView || popupId == ControllerViewID.DynamicPopup
                || popupId == ControllerViewID.MetaPopup || popupId == ControllerViewID.RateUsPopup)
            {
                return;
            }

            Debug.Log("CoverflowView: ManageMasterSlaveDisplay " + AppCoreDatas.Instance.PlayerIsMaster);
            _ShowAnimScrollView(AppCoreDatas.Instance.PlayerIsMaster);
            _ShowAnimSlaveView(!AppCoreDatas.Instance.PlayerIsMaster);
        }

        /// <summary>
        /// Sets NoFTUEThisTime so the next FTUE check is skipped once after onboarding, then sends
        /// the selection the tap asked for.
        /// </summary>
        void _CallbackOnboarded()
        {
            // Un less we display all again big bug UI
            _AddCoverFlowState(CoverFlowState.NoFTUEThisTime);

            ConnectionManager.Instance.SendSelectSongObject(GameManager.Instance.CurrentSongID);
        }

        /// <summary>
        /// Unlocks scrolling and clears LockScroll first, so each FTUE starts from a free carousel,
        /// then runs the checks and caches the result in _IsOneFTUEActivated.
        /// </summary>
        private bool _ManageFTUE()
        {
            _RemoveCoverFlowState(CoverFlowState.LockScroll);
            _scrollerCoverflowController.ActiveScrollBehavior(true); // Get back scrolling behavior

            _IsOneFTUEActivated = _ManageCheckAllFTUE(); // @WORKAROUND give _IsOneFTUEActivated state until next.

            return _IsOneFTUEActivated;
        }

        // Use by HomeView to display the ? button
        bool _ManageCheckAllFTUE()
        {
            if (_IsCoverFlowState(CoverFlowState.NoFTUEThisTime))
            {
                _RemoveCoverFlowState(CoverFlowState.NoFTUEThisTime);

                return false;
            }

            if (false == AppCoreDatas.Instance.PlayerIsMaster)
            {
                return false;
            }

            if (true == _ManageFTUECoverFlowLimited())
            {
                return true;
            }

            if (true == _ManageFTUECoverFlowUnlock())
            {
                return true;
            }

            if (true == _ManageFTUEFreeSongNoCoins())
            {
                return true;
            }

            if (true == _ManageFTUEFreeSongRotUnlock())
            {
                return true;
            }

            return false;
        }

        // Init the FTUE for the CoverFlowLimited
        bool _ManageFTUECoverFlowLimited()
        {
            UIManager uim = UIManager.Instance;

            if (true == uim.IsFTUECoverflowLimitedDone())
            {
                return false;
            }

            uim.ManageLockFTUEScreen(ControllerView.Manager.FTUEID.CoverflowLimited, true);

            _DesactiveScrollBehavior();

            _AddCoverFlowState(CoverFlowState.LockScroll);
            _lockCatId = AppCoreDatas.Instance.FTUE_CATEGORY_ID;

            FTUEExtraInfo ftueExtraInfo = _FindChildElement<FTUEExtraInfo>("FTUEInstructions");

            if (null == ftueExtraInfo)
            {
                return false;
            }

            ftueExtraInfo.originalParentObj = this.gameObject;

            FTUEBackgroundView ftueBgView = uim.GetController<FTUEBackgroundView>(ControllerViewID.FTUEBackgroundView);
            ftueBgView.FtueExtraInfoObj = ftueExtraInfo;
            uim.FtueCoverflowLimitedStarted = true;
            return true;
        }

        // Init the FTUE for the CoverFlowUnlock
        bool _ManageFTUECoverFlowUnlock()
        {
            UIManager uim = UIManager.Instance;

            if (true == uim.IsFTUECoverflowUnlockDone())
            {
                return false;
            }

            MetaPopup meta = uim.GetController<MetaPopup>(ControllerViewID.MetaPopup);
            string button1 = Localization.LocalizationManager.Instance.GetLocalizedString(Localization.LocalizationManager.COFW_PP_TITLE_CONGRATULATIONS);
            string button2 = Localization.LocalizationManager.Instance.GetLocalizedString(Localization.LocalizationManager.COFW_PP_CONGRATULATIONS);

            meta.SetOneButtonPopup(
                button2,
                () => {
                    AudioManagerScript.Instance.Play(SoundIDEnum.Snap);

                    _scrollerCoverflowController.ActiveScrollBehavior(true);
                    _RemoveCoverFlowState(CoverFlowState.LockScroll);
                    uim.SaveFTUECoverflowUnlockDone();
                    uim.HideView(meta);
                },
                button1
                , MetaPopup.MetaPopUpSkin.RewardCoverflowUnlocked);

            uim.ShowView(meta);

            AudioManagerScript.Instance.Play(SoundIDEnum.Crowds);

            return true;
        }

        // Init the FTUE for the FreeSongNoCoin
        bool _ManageFTUEFreeSongNoCoins()
        {
            UIManager uim = UIManager.Instance;
            string catId = SongData.Instance.GetAnyFreeSongCat();

            if (true == uim.IsFTUEFreeSongNoCoinsDone() || true == string.IsNullOrEmpty(catId))
            {
                return false;
            }

            if(AppCoreDatas.Instance.Coins >= SongData.Instance.Price)
            {
                return false;
            }

            _DesactiveScrollBehavior();

            _AddCoverFlowState(CoverFlowState.LockScroll);
            _lockCatId = catId;

            FTUEBackgroundView ftueBgView = uim.GetController<FTUEBackgroundView>(ControllerViewID.FTUEBackgroundView);
            FTUEExtraInfo ftueExtraInfo = _FindChildElement<FTUEExtraInfo>("FTUEInstructionsFreeSongs");

            if (null == ftueExtraInfo)
            {
                return false;
            }

            ftueExtraInfo.originalParentObj = this.gameObject;
            string bonusString = Localization.LocalizationManager.Instance.GetLocalizedString(Localization.LocalizationManager.CVF_FTUE_FREESONG);

            ftueExtraInfo.Set(bonusString, () =>
                {
                    uim.SaveFTUEFreeSongNoCoinsDone();
                    uim.HideFTUEView(false);
                    _scrollerCoverflowController.ActiveScrollBehavior(true);
                    _RemoveCoverFlowState(CoverFlowState.LockScroll);
                });

            ftueBgView.FtueExtraInfoObj = ftueExtraInfo;
            uim.ManageLockFTUEScreen(ControllerView.Manager.FTUEID.FreeSongNoCoin, true);

            return true;
        }

        // Init the FTUE for the FreeSongRotation
        bool _ManageFTUEFreeSongRotUnlock()
        {
            uint crc;
            UIManager uim = UIManager.Instance;
            string catId = SongData.Instance.GetAnyFreeSongCat();

            if (true == uim.IsFTUEFreeSongRotateDone() || false == uim.IsFTUECoverflowLimitedDone() 
                || true == string.IsNullOrEmpty(catId) || false == uim.FreeSongRotationChanged(out crc))
            {
                return false;
            }

            _DesactiveScrollBehavior();

            _AddCoverFlowState(CoverFlowState.LockScroll);
            _lockCatId = catId;

            FTUEBackgroundView ftueBgView = uim.GetController<FTUEBackgroundView>(ControllerViewID.FTUEBackgroundView);
            FTUEExtraInfo ftueExtraInfo = _FindChildElement<FTUEExtraInfo>("FTUEInstructionsFreeSongs");

            if (null == ftueExtraInfo)
            {
                return false;
            }

            ftueExtraInfo.originalParentObj = this.gameObject;

            ftueExtraInfo.Set("Il y a une nouvelle chanson gratuite à jouer !", () =>
            {
                uim.SaveFTUEFreeSongRotateDone();
                uim.SaveFTUEFreeSongRotationCRC(crc);
                uim.HideFTUEView(false);
                _scrollerCoverflowController.ActiveScrollBehavior(true);
                _RemoveCoverFlowState(CoverFlowState.LockScroll);
            });

            ftueBgView.FtueExtraInfoObj = ftueExtraInfo;
            uim.ManageLockFTUEScreen(ControllerView.Manager.FTUEID.FreeSongRotation, true);

            return true;
        }

        /// <summary>
        /// Passes through to the scroller; FTUE views use it to locate a category's row.
        /// </summary>
        public RectTransform GetRowRectTransform(string catId)
        {
            return _scrollerCoverflowController.GetRowRectTransform(catId);
        }

        /// <summary>
        /// Reloads the carousel only when SongData reports that the FTUE category was actually
        /// removed.
        /// </summary>
        public void RemoveFTUECat()
        {
            if(false == SongData.Instance.RemoveFTUECategory())
            {
                return;
            }

            ReloadData();
        }

        /// <summary>
        /// With nextPreShow the reload waits for the next _OnPreShow. Otherwise the scroller
        /// rebuilds at once, and any default song/category it reports replaces
        /// SongData.defaultSongCat; a null result leaves the old default.
        /// </summary>
        public void ReloadData(bool nextPreShow = false)
        {
            if(true == nextPreShow)
            {
                _reloadData = true;
            }
            else
            {
                DefaultSongCat defSongCat = null;

                _scrollerCoverflowController.ReloadData(out defSongCat);

                if(null != defSongCat)
                {
                    SongData.Instance.defaultSongCat = defSongCat;
                }

                _reloadData = false;
            }
        }
        #region FTUE

        public override void OnFTUENextStep(ControllerView.Manager.FTUEID ftueId, int ftueStepIndex, bool editTool)
        {
        }

        public override void OnHideFTUE(ControllerView.Manager.FTUEID ftueId, bool editTool)
        {
        }

        #endregion

        #region CoverFlowState
        /// <summary>
        /// One bit per state, so values can be or-ed together, such as LockScroll | ScrollViewIn =
        /// 2 | 4 = 6.
        /// </summary>
        protected enum CoverFlowState
        {
            NoFTUEThisTime      = 1 << 0,
            LockScroll          = 1 << 1,
            ScrollViewIn        = 1 << 2,
            SongBannerUp        = 1 << 3,
            NotEnoughtCoinPP    = 1 << 4,
            RateUsPP            = 1 << 5,
        }
        
        protected void _AddCoverFlowState(CoverFlowState state)
        {
            _coverFlowStates |= state;
        }

        protected void _RemoveCoverFlowState(CoverFlowState state)
        {
            _coverFlowStates &= ~state;
        }

        /// <summary>
        /// True if any bit of the given mask is set. Example: states 6 and mask LockScroll (2) give
        /// 6 &amp; 2 = 2, so the result is true.
        /// </summary>
        protected bool _IsCoverFlowState(CoverFlowState state)
        {
            return (_coverFlowStates & state) > 0;
        }

        /// <summary>
        /// Sets or clears one flag and returns true only when the stored value changed. Example:
        /// turning on a flag that is already set returns false and leaves the mask unchanged.
        /// </summary>
        protected bool _SwapCoverFlowState(CoverFlowState state, bool on)
        {
            if(true == on)
            {
                if(true == _IsCoverFlowState(state))
                {
                    return false;
                }

                _AddCoverFlowState(state);
                return true;
            }else
            {
                if (false == _IsCoverFlowState(state))
                {
                    return false;
                }

                _RemoveCoverFlowState(state);
                return true;
            }
        }

        /// <summary>
        /// The scroll lock is applied three frames later, so it overrides the
        /// ActiveScrollBehavior(true) that _ManageFTUE issues right before its checks.
        /// </summary>
        void _DesactiveScrollBehavior()
        {
            _uimanager.DelayFrameCall(() => {
                _scrollerCoverflowController.ActiveScrollBehavior(false); // Lock scroll
            }, 3);
        }
        #endregion

        /// <summary>
        /// Queues the not-enough-coins popup for the next _HandleDisplayStateUI run.
        /// </summary>
        public void SetNotEnoughCoinState()
        {
            _AddCoverFlowState(CoverFlowState.NotEnoughtCoinPP);
        }

        public void SetRateUsState()
        {
            _AddCoverFlowState(CoverFlowState.RateUsPP);
        }

        /// <summary>
        /// Runs once dynamic popups are exhausted, unless an FTUE is active. The intro-price popup
        /// takes priority; otherwise the coin-regen welcome is shown at most once per instance of
        /// this view, when regenCoinGained is non-zero.
        /// </summary>
        private void _OnNoMoreDynamicPopup(object sender)
        {
            if (true == _IsOneFTUEActivated)
            {
                return;
            }

            // High priority on IntroPrice
            if(CheckDisplayIntroPricePopup())
            {
                return;
            }

            // Coin Regen welcome display
            if (0 != AppCoreDatas.Instance.regenCoinGained && false == _coinRegenPPWelcomeAlreadyDisplayed)
            {
                UIManager um = UIManager.Instance;
                PopUpsCommonView popupCommonView = um.GetController<PopUpsCommonView>(ControllerViewID.PopUpsCommonView);

                // Waits until the common popups view is fully hidden, so the welcome popup never
                // stacks on it. The flag is set inside the callback, so a second signal before
                // then can queue another wait.
                um.WaitWhile(() => ControllerView.ControllerState.Hidden != popupCommonView.State, () =>
                    {
                        _coinRegenPPWelcomeAlreadyDisplayed = true;

                        ControllerViewID popupType = ControllerViewID.CoinRegenPopup;
                        CoinRegenPopup coinRegenPP = UIManager.Instance.GetController<CoinRegenPopup>(popupType);
                        coinRegenPP.PopupType = CoinRegenPopup.PPType.Welcome;

                        DNAManager.Instance.SendPopupAction(popupType.ToString(), DNAManager.PopupActionType.OpenPopup, string.Empty);
                        UIManager.Instance.ShowView(coinRegenPP);
                    }
                );
            }
        }
    }
}

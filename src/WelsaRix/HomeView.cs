using UnityEngine.UI;
using UnityEngine;
using System.Collections;
using System;
using Localization;

namespace WelsaRix
{
    /// <summary>
    /// Home screen: signs the player in once, connects to the game server, shows the cast button
    /// state and decides what the play button opens. _playButtonAction is swapped by song-start and
    /// lobby events, so the play button goes wherever the last such event pointed.
    /// </summary>
    public class HomeView : ControllerView
    {
        [Header("View")]
        [SerializeField]
        public Button _playButton;
        [SerializeField]
        public Button _infoButton;
        [SerializeField]
        public Button _chromecastButton;
        [SerializeField]
        public float _timeBeetweenBootPopups = 0.5f;

        RectTransform _raysRect;
        [SerializeField]
        private GameObject _footer;
        /// <summary>
        /// Set by OnPreShowSecondPart and cleared by SetAsUnconnected; it decides whether a later
        /// show resumes the normal flow or reconnects.
        /// </summary>
        private bool _connected;
        /// <summary>
        /// Set once the first-party sign-in callback runs; after that, a show reconnects to the
        /// game server without signing in again.
        /// </summary>
        private bool _signined;
        private UnityEngine.Events.UnityAction _playButtonAction;
        private FPSManager.FPSValue _FPSValue = FPSManager.FPSValue.MAX_FPS;
        private const string _gameServerUrl = "release-sat-versionNumber.gameserver.example";
        private const int _gameServerPort = 4001;
        private Animator _chromecastBtnAnim;

        /// <summary>
        /// One-shot flag: the maintenance check in _OnPreShow runs once and then clears it.
        /// </summary>
        private bool _displayCheckMaintenance;
        public bool DisplayCheckMaintenance
        {
            get
            {
                return _displayCheckMaintenance;
            }

            set
            {
                _displayCheckMaintenance = value;
            }
        }


        /// <summary>
        /// Called after Awake
        /// Do stuff before everything (mainly init datas)
        /// </summary>
        protected override void _OnInitialize()
        {
            _id = ControllerViewID.HomeView;
            _type = ViewType.Screen;

            UIManager manager = UIManager.Instance;
            // The rays are shifted down by the UI manager's vertical spacer, so the layout matches
            // screens with extra top spacing.
            GameObject _raysGO = this.gameObject.FindGameObject("Rays");
			if (_raysGO != null)
			{
                _raysRect = _raysGO.GetComponent<RectTransform>();
                Vector3 localRaysPos = _raysRect.localPosition;
                _raysRect.localPosition = new Vector3(localRaysPos.x, localRaysPos.y + manager.GetTotalVerticalSpacer(), localRaysPos.z);
            }

            // The play action is added through the delayed click helper, while the snap sound is a
            // plain listener, so the sound plays on the tap itself.
            manager.AddDelayedButtonClickAction(_playButton, () => { _ManagePlay(); }, true);
            _playButton.onClick.AddListener(() =>
            {
                AudioManagerScript.Instance.Play(SoundIDEnum.Snap);
            }); 
            _infoButton.onClick.AddListener(() =>
            {
                AudioManagerScript.Instance.Play(SoundIDEnum.Snap);
            });

            manager.AddDelayedButtonClickAction(_infoButton, () => { UIManager.Instance.ShowView(ControllerViewID.WebViewPopup); }, true);
            _chromecastButton.onClick.AddListener(() =>
            {
                AudioManagerScript.Instance.Play(SoundIDEnum.Snap);
                CastDefaultUI.GetInstance().OnCastButtonTapped();
            });
            // What the cast button's flow asks for is shown with the app's own popups, and the
            // cast connection's changes go out as the app's events.
            CastDefaultUI.GetInstance().DeviceListRequested += () => UIManager.Instance.ShowView(ControllerViewID.CastListDialogPopup);
            CastDefaultUI.GetInstance().DisconnectDialogRequested += (device) =>
            {
                UIManager.Instance.GetController<CastDisconnectDialogPopup>(ControllerViewID.CastDisconnectDialogPopup).Setup(device.DeviceName);
                UIManager.Instance.ShowView(ControllerViewID.CastDisconnectDialogPopup);
            };
            ChromecastLauncher.GetInstance().Connected += (device) => EventManager.Instance.SendEvent(EventSignal.ChromecastConnected, device);
            ChromecastLauncher.GetInstance().Disconnected += (device) => EventManager.Instance.SendEvent(EventSignal.DisconnectChromecast, device);
            ChromecastLauncher.GetInstance().ConnectFailed += (reason) => UIManager.Instance.ShowView(ControllerViewID.ConnectErrorPopup);

            _chromecastBtnAnim = _chromecastButton.GetComponent<Animator>();
            // Hidden until _ManageNormal finds cast devices.
            _chromecastButton.gameObject.SetActive(false);
        }

        /// <summary>
        /// Called before the Animation IN play
        /// </summary>
        /// <param name="contrViewToHide">The controllerView to be hide. (can be null)</param>
        protected override void _OnPreShow(ControllerView contrViewToHide)
        {
            FPSManager.Instance.SetFPSForCurrentView(_FPSValue);
            EventManager.Instance.SendEvent(EventSignal.HomeEnter, null);
            // Events are registered on every show; ExternalPreShow unregisters first so that
            // calling _OnPreShow again does not double the handlers.
            this._RegisterEvent(EventSignal.ChromecastConnected, this._OnChromecastConnected);
            this._RegisterEvent(EventSignal.DisconnectChromecast, this._OnChromecastDisconnected);

            //auto play quand la musique est demmaré
            this._RegisterEvent(EventSignal.SongStart, this._SongStartDelay);//passe dans les profonder de gameManager pour le lancement de musique
            this._RegisterEvent(EventSignal.SongEnd, this._UnHandleLobby);

            this._RegisterEvent(EventSignal.ShowLobby, this._HandleLobby);
            this._RegisterEvent(EventSignal.UnShowLobby, this._UnHandleLobby);//remettre l'état précédent du play
            this._RegisterEvent(EventSignal.AutoParingSuccess, this._OnAutoPairingSuccess);
            _footer.SetActive(false);

	        // When already connected, go straight to the second part. When signed in but not
	        // connected (after a reboot), reconnect. When not signed in, _OnAnimateIn handles
	        // sign-in and connection.
	        if (_connected)
	        {
                Debug.Log("HomeView: We are back on the HomeView and we are connected");
                this.OnPreShowSecondPart();
	        }
	        else
	        {
	            if (this._signined)
	            {
                    Debug.Log("HomeView: We are back on the HomeView and we are signed (reboot)");
	                MasterNetManager.Instance.ConnectToGameServer(_gameServerUrl, _gameServerPort);
	            }
	        }

	        this._DNATrackingConsecutiveDay();
            // Resets the play button to song choice on every show. A song start or lobby event
            // that arrived earlier is dropped here, and later events replace it again.
            _playButtonAction = () => 
            {
                UIManager.Instance.ShowView(ControllerViewID.CoverFlowView);
            };
            _HandleChromecastState();

            if(_displayCheckMaintenance) {
                // after rebooting the game, we need to check if the mini maintenance is still active before pushing the home view
                // This is done outside of show home view to avoid loading stuff (from the lobby) before the maintenance check
                MasterNetManager.Instance.ManageCurrentMaintenancePopup();
                _displayCheckMaintenance = false;
            }
        }

        /// <summary>
        /// Called to do the animation IN. Do not forget to call onComplete at the end
        /// </summary>
        /// <param name="onComplete">Callback that need to be called at the end of the animation</param>
        protected override IEnumerator _OnAnimateIn(UnityEngine.Events.UnityAction onComplete)
        {
            // The animation does not start until the sign-in callback has run. If that callback
            // never fires, the view stays in this wait.
            if (!this._signined)
            {
                FirstPartyManager.Instance.SignIn(
                    () =>
                    {
                        this._signined = true;
                        Debug.Log("HomeView: We want to connect before the animation IN");
                        MasterNetManager.Instance.ConnectToGameServer(_gameServerUrl, _gameServerPort);
                    }
                );

                // Waiting until the first party sign in ended:
                yield return new WaitUntil(() => this._signined);
            }

            yield return base._OnAnimateIn(onComplete);
        }

        /// <summary>
        /// Called before the Animation OUT (hide) play
        /// </summary>
        /// <param name="contrViewToShow">The controllerView to shown. (can be null)</param>
        protected override void _OnPreHide(ControllerView contrViewToShow)
        {
            EventManager.Instance.SendEvent(EventSignal.HomeLeave);
            UIManager uim = UIManager.Instance;
            uim.HideView(ControllerViewID.MonetizationView, contrViewToShow);
            uim.HideView(ControllerViewID.HeaderView, contrViewToShow);
        }

        /// <summary>
        /// Called when the ControllerView is reFocused. example: if we closed a popup over this clock, this view will reFocus.
        /// </summary>
        /// <param name="popupHide"> The ControllerView that has closed and makes this view reFocus</param>
        protected override void _OnReFocus(ControllerView popupHide)
        {
            FPSManager.Instance.SetFPSForCurrentView(_FPSValue);
            EventManager.Instance.SendEvent(EventSignal.HomeEnter);
            DynamicPopUpManager.Instance.DisplayPopupFlow();
        }

        /// <summary>
        /// Used to know if we want to lock the input when the Animation IN is playing
        /// </summary>
        /// <returns>true if we want to lock input</returns>
        protected override bool _IsAnimateInLockInput()
        {
            return false;
        }

        /// <summary>
        /// Used to know if we want to lock the input when the Animation OUT is playing
        /// </summary>
        /// <returns>true if we want to lock input</returns>
        protected override bool _IsAnimateOutLockInput()
        {
            return false;
        }

        //*/ Custom

        private void _ManagePlay()
        {
            ChromecastLauncher chromecastLauncher = ChromecastLauncher.GetInstance();

            Debug.Log("Chromecast devices HasFoundDevices " + chromecastLauncher.HasFoundDevices()+ "Chromecast devices IsCasting " + chromecastLauncher.IsCasting());

            if(!AppCoreDatas.Instance.IsPaired && !chromecastLauncher.IsAppConnected() && chromecastLauncher.HasFoundDevices()) {
                int deviceCount = chromecastLauncher.GetDeviceCount();
                UIManager.Instance.ShowView(deviceCount > 1 ? ControllerViewID.CastMultipleDevicePopup : ControllerViewID.CastSingleDevicePopup);
            } else {
                _playButtonAction();
            }
        }

        /// <summary>
        /// The song is not started here; the play button is armed to start it. obj must be a
        /// SongStart, or the cast fails when the button is pressed.
        /// </summary>
        private void _SongStartDelay(object obj)
        {
            _playButtonAction = () =>
            {
                SongStart ss = (SongStart)obj;

                GameManager.Instance.GameStart(ss);

                UIManager uim = UIManager.Instance;
                uim.ShowView(ControllerViewID.DanceView);
                uim.HideView(ControllerViewID.LoadingView);
            };
        }

        private void _HandleLobby(object obj)
        {
            _playButtonAction = () =>
            {
                UIManager uim = UIManager.Instance;
                LobbyView lobbyView = uim.GetController<LobbyView>(ControllerViewID.LobbyView);
                // Backing out of the lobby returns to song choice.
                lobbyView.PreviousControllerViewIDShowed = ControllerViewID.CoverFlowView;
                uim.ShowView(lobbyView);
            };
        }

        private void _UnHandleLobby(object obj)
        {
            _playButtonAction = () =>
            {
                UIManager.Instance.ShowView(ControllerViewID.CoverFlowView);
            };
        }

        private void _OnAutoPairingSuccess(object obj)
        {
            _chromecastButton.gameObject.SetActive(false);
        }

        private void _HandleChromecastState()
        {
            // Waits until the animator is active, because a trigger set on an inactive animator
            // would be lost.
            UIManager.Instance.WaitUntil(() => _chromecastBtnAnim.isActiveAndEnabled, () =>
            {
                _chromecastBtnAnim.SetTrigger(AppCoreDatas.Instance.IsPaired ? "ChromecastIconAnimConnected" : "ChromecastIconAnimNotConnected");
            });
        }

        private void _OnChromecastDisconnected(object arg)
        {
            UIManager.Instance.WaitUntil(() => _chromecastBtnAnim.isInitialized, () =>
            {
                Debug.Log("Chromecast _OnChromecastDisConnected ChromecastIconAnimNotConnected play");
                _chromecastBtnAnim.SetTrigger("ChromecastIconAnimNotConnected");
            });
        }

        private void _OnChromecastConnected(object arg)
        {
            UIManager.Instance.WaitUntil(() => _chromecastBtnAnim.isInitialized, () =>
            {
                Debug.Log("Chromecast _OnChromecastConnected ChromecastIconAnimConnected play");
                // A connected event plays the "Connecting" trigger, not "Connected"; the
                // "Connected" trigger is set only in _HandleChromecastState.
                _chromecastBtnAnim.SetTrigger("ChromecastIconAnimConnecting");
            });
        }
        //*/ Public

        public void ExternalPreShow()
        {
            // Unregister events to avoid any double-callings
            EventManager.Instance.UnregisterEvent(this);
            _OnPreShow(null);
        }

        /// <summary>
        /// Marks the view as connected, then sends first-time players to the policy screen before
        /// the normal home flow.
        /// </summary>
        public void OnPreShowSecondPart()
        {
            _connected = true;

            if (UIManager.Instance.IsFTUEWelcomeDone())
            {
                _ManageNormal();
            }
            else
            {
                _ManageWelcome();
            }
        }

        private void _ManageWelcome()
        {
            UIManager.Instance.ShowView(ControllerViewID.PolicyAndTermsView);
        }

        private void _ManageNormal()
        {
            NotificationManager.Instance.CheckPushDeeplink();

            _footer.SetActive(true);
            ChromecastLauncher chromecastLauncher = ChromecastLauncher.GetInstance();
            chromecastLauncher.CastDeviceUpdate();

            // The cast button is shown only when devices are found, and then only if the app is
            // connected or the player has never paired. A paired player who is not connected gets
            // no button.
            if (chromecastLauncher.HasFoundDevices())
            {
                if(chromecastLauncher.IsAppConnected())
                {
                    _chromecastButton.gameObject.SetActive(true);
                    _OnChromecastConnected(null);
                }
                else
                {
                    if (AppCoreDatas.Instance.IsPaired)
                    {
                        _chromecastButton.gameObject.SetActive(false);
                    }
                    else
                    {
                        _chromecastButton.gameObject.SetActive(true);
                        _OnChromecastDisconnected(null);
                    }
                }
            }
            else
            {
                _chromecastButton.gameObject.SetActive(false);
            }
        }

        public void SetAsUnconnected()
        {
            _connected = false;
            HomeLoading hl = GetComponentInChildren<HomeLoading>();
            hl.Reset();
        }
        /// <summary>
        /// Counts consecutive play days from a Unix-seconds timestamp, using calendar dates. Example: a
        /// stamp from Dec 31 of a 365-day year and a visit on Jan 1 gives 1 through the year-end
        /// check. A gap of 2 or more days, or a first visit (stamp 0), resets the stamp but keeps
        /// the counter. A visit on the same day (difference 0) changes nothing.
        /// </summary>
        private void _DNATrackingConsecutiveDay()
        {

            long dateConsecutiveDay = DNAManager.Instance.trackingInfo.dateConsecutiveDay;

            System.DateTime origin = new System.DateTime(1970, 1, 1, 0, 0, 0);

            //Replace dateConsecutiveDay for a DateTime 
            System.DateTime dateTimeBeforeConsecutiveDay = origin.AddSeconds(dateConsecutiveDay);

            // Local time is compared with the stamp rebuilt without a time zone, so near midnight
            // the day count follows local clock days.
            System.DateTime dateTimeNow = System.DateTime.Now;

            // Whole calendar days between the two dates, counted across years. A negative value
            // falls through both branches and saves nothing.
            int numberOfDayConstecutiveDay = (dateTimeNow.Date - dateTimeBeforeConsecutiveDay.Date).Days;

            if(dateTimeNow.Year != dateTimeBeforeConsecutiveDay.Year)
            {
                int lastDayOfPreviousYear = System.DateTime.IsLeapYear(dateTimeBeforeConsecutiveDay.Year) ? 366 : 365;
                if(dateTimeNow.DayOfYear == 1 && dateTimeBeforeConsecutiveDay.DayOfYear == lastDayOfPreviousYear)
                {
                    numberOfDayConstecutiveDay = 1;
                }
            }


            if (dateConsecutiveDay == 0 || numberOfDayConstecutiveDay > 1)
            {
                DNAManager.Instance.trackingInfo.dateConsecutiveDay = _ToUnixTimestamp(dateTimeNow);
                DatasManager.Instance.SaveTrackingInfo(DNAManager.Instance.trackingInfo);

            }
            else if(numberOfDayConstecutiveDay == 1)
            {
                DNAManager.Instance.trackingInfo.dateConsecutiveDay = _ToUnixTimestamp(dateTimeNow);
                DNAManager.Instance.trackingInfo.consecutiveDay ++;
                DatasManager.Instance.SaveTrackingInfo(DNAManager.Instance.trackingInfo);

            }
        }

        /// <summary>
        /// Whole seconds since 1970-01-01, with the origin taking the target's Kind. Example:
        /// 1970-01-02 00:00 gives 86400.
        /// </summary>
        private long _ToUnixTimestamp(System.DateTime target)
        {
            var origin = new DateTime(1970, 1, 1, 0, 0, 0, target.Kind);
            TimeSpan diff = target - origin;
            return (long)diff.TotalSeconds;
        }

        private void _DoWhenMemoryAvailable(UnityEngine.Events.UnityAction action)
        {
            // Below the 500 free-size threshold, the action is replaced by a popup whose only
            // button quits the app.
            if (MainNativeActivity.Instance.GetFreeSize() < 500)
            {
                UIManager uim = UIManager.Instance;

                MetaPopup meta = uim.GetController<MetaPopup>(ControllerViewID.MetaPopup);

                string title = LocalizationManager.Instance.GetLocalizedString((int)eTermID.TERM_JD4_NOTIF_LOWSTORAGE_TITLE);
                string desc = LocalizationManager.Instance.GetLocalizedString((int)eTermID.TERM_JD4_NOTIF_LOWSTORAGE_DESC);
                meta.SetOneButtonPopup(
                    title, () =>
                    {
                        uim.HideView(meta);
                        UnityEngine.Application.Quit();
                    }, desc, MetaPopup.MetaPopUpSkin.NONE);
                
                uim.ShowView(meta);
            }
            else
            {
                action();
            }
        }
    }
}

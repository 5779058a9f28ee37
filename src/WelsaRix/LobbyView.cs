/*
 * Runs the song lobby screen. On show it subscribes to events, shows the current song title,
 * builds coach toggles and switches between the master and slave layouts; only the master can
 * start. A start press plays a sound at once, then runs _PayPerPlay through the delayed click
 * action. Depending on room VIP status and song type, it launches, opens a popup, or plays a coin
 * animation before buying. A launch shows LoadingView and creates a "launchSong" promise. A later
 * wallet-change or map-loading event resolves it, which leads to SongLoadingView; if it fails, the
 * player gets a retry prompt. _authorizeStartBtn, _launchSong and _managedSongLoadingView carry
 * this launch state between the click, the events and the promise callbacks.
 */
namespace WelsaRix
{
	using i18nMessages;
	using Localization;
	using System.Collections.Generic;
	using UnityEngine;
	using UnityEngine.Events;
	using UnityEngine.UI;
	using uPromise;
	using Utils;

	using LM = Localization.LocalizationManager;

	public class LobbyView : ControllerView
	{
		/// <summary>
		/// Values are combined as bit flags with |, &amp; and ~, so any new value needs its own
		/// bit.
		/// </summary>
		protected enum LobbyState
		{
			NotEnoughtPP= 1,
		}

		/// <summary>
		/// Starts at 0, meaning no state is set.
		/// </summary>
		private LobbyState _lobbyState;

		[Header("Play Buttons")]
		//References to GameObjects
		[SerializeField] private Button _startButton = null;
		/// <summary>
		/// Driven by triggers: "OnlyBumpBtnBumping" while coins are spent, and "OnlyBumpBtnStatic"
		/// after the purchase and on hide.
		/// </summary>
		[SerializeField] private Animator _animationContButton = null;
		[SerializeField] private LocalizedText _pppPriceText = null;
		[SerializeField] private GameObject _bottomBar = null;

		[Header("UI Handle button")]
		[SerializeField] private Image _songTagObject = null;          // Image used to display song type: free, competitive, premium, etc
		/// <summary>
		/// Indexed by casting SongIconSprite, so the array order must follow that enum.
		/// </summary>
		[SerializeField] private Sprite[] _songSprite = null;          // List of Sprite display in the SongTagObject

		[Header("Coach Selection")]
		[SerializeField] private ToggleGroup _coachToggleGroup = null;
		[SerializeField] private GameObject _coachItemPrefab = null;
		/// <summary>
		/// Number of coach slots per line; the number of lines used is coaches divided by this,
		/// rounded up.
		/// </summary>
		[Range(0,4)]
		public int maxCoachPerLine = 4;
		/// <summary>
		/// _InstantiateCoachV reads entries from index 0 up to its computed line count and stops at
		/// a null entry. Hiding and counting walk every entry.
		/// </summary>
		[SerializeField] private GameObject[] _lines = null;
		[SerializeField] private Text _instructionText = null;
		[SerializeField] private LocalizedText _slaveMasterRoomTxt = null;

		[Header("Song infos")]
		[SerializeField] private TextScroller _songTitleScrolling = null;
		[SerializeField] private LocalizedText _songTitle = null;              // Display the song title

		[Header("Never Dance Alone")]
		[SerializeField] private GameObject _neverDanceAloneObj = null;

		private Animator _animatorSongCardView = null;
		private Toggle _neverDanceAloneToggle;
		private Animator _neverDanceAloneAnimator;
		/// <summary>
		/// Mirrors the toggle and is reloaded from AppCoreDatas ghostOn on every show.
		/// </summary>
		private bool _isNeverDanceAloneToggled = true;

		private ControllerViewID _previousControllerViewIDShowed;

		/// <summary>
		/// The same array is returned for modules to show and to hide, so the header and
		/// monetization views appear and disappear with the lobby.
		/// </summary>
		private readonly ControllerViewID[] _modules = { ControllerViewID.HeaderView, ControllerViewID.MonetizationView };
		/// <summary>
		/// Blocks a second launch. It is cleared when a launch or purchase begins, and set again
		/// when the song loading view is shown or when coins are short.
		/// </summary>
		private bool _authorizeStartBtn = true;
		/// <summary>
		/// Non-null only from a start press until the promise settles. _ManageSongLoadingView uses
		/// it to tell a player launch from an automatic one.
		/// </summary>
		private Deferred _launchSong = null;
		/// <summary>
		/// Set once loading has been handled and reset on each show, so the two events act at most
		/// once per show.
		/// </summary>
		private bool _managedSongLoadingView = false;

		public ControllerViewID PreviousControllerViewIDShowed
		{
			set { _previousControllerViewIDShowed = value; }
		}

		protected override void _OnInitialize()
		{
			_id = ControllerViewID.LobbyView;
			_type = ViewType.Screen;

			_animatorSongCardView = GetComponent<Animator>();
			_neverDanceAloneToggle = _neverDanceAloneObj.GetComponent<Toggle>();
			_neverDanceAloneAnimator = _neverDanceAloneObj.GetComponent<Animator>();

			// The sound plays on the immediate listener, while the start logic goes through
			// AddDelayedButtonClickAction.
			_startButton.onClick.AddListener
				(() => 
				{ 
					AudioManagerScript.Instance.Play(SoundIDEnum.Snap, 1f);
				});

			UIManager.Instance.AddDelayedButtonClickAction(_startButton, delegate
			{
				_PayPerPlay();
			});

			// The new toggle value is ignored; the handler reads isOn itself and passes true so
			// the checkbox sound plays.
			_neverDanceAloneToggle.onValueChanged.AddListener((bool isValueChanged) => { _OnNeverDanceAloneValueChanged(true); });
		}

		public override ControllerViewID[] GetModulesToShow()
		{
			return _modules;
		}

		protected override void _OnPreShow(ControllerView contrViewToHide)
		{
			// Wallet changes and map loading both go to the same handler, and only the first of
			// them per show does anything.
			_RegisterEvent(EventSignal.WalletChange, _ManageSongLoadingView);
			_RegisterEvent(EventSignal.MapIsLoading, _ManageSongLoadingView);

			_RegisterEvent(EventSignal.SongDownloaded, _OnSongDownloaded);
			_RegisterEvent(EventSignal.RoomVIPUpdated, _HandleRoomVIPStatusChanged);
			_RegisterEvent(EventSignal.SongNavRest, _NavRest);
			_RegisterEvent(EventSignal.UnShowLobby, UnHandleCoachView);

			_UpdateSongInfos();

			_DisplayCoach();
			// Must run before _OnNeverDanceAloneValueChanged below: it sets whether the toggle is
			// active, and the handler does nothing while the toggle is inactive.
			_HandleMasterSlaveUI();
			_authorizeStartBtn = true;
			_managedSongLoadingView = false;
			// The stored ghost state is copied into the toggle and then handled with false, so the
			// server is updated on show without a checkbox sound.
			_isNeverDanceAloneToggled = AppCoreDatas.Instance.ghostOn; 
			_neverDanceAloneToggle.isOn = _isNeverDanceAloneToggled;
			_OnNeverDanceAloneValueChanged(false);

			// Managved particules activation
			UIManager.Instance.CoinsParticules1.gameObject.SetActive(true);

			UIManager uim = UIManager.Instance;
			var lobbyFTUEIsGoingToBeDisplay = false;
			// The multiple-coach FTUE is only considered when it is not done and the current song
			// has more than one coach. Its result decides below whether the not-enough popup is
			// held back.
			if (!uim.IsFTUEMultipleCoachDone() && (SongData.Instance.GetCoachCount(GameManager.Instance.CurrentSongID) > 1))
			{
				lobbyFTUEIsGoingToBeDisplay = _ManageMultipleCoachFTUE();
			}

			HeaderView header = uim.GetController<HeaderView>(ControllerViewID.HeaderView);
			uim.ShowView(header, contrViewToHide);
			header.RoomView(true);

			//Monetization Modules
			uim.ShowView(ControllerViewID.MonetizationView, contrViewToHide);

			// The flag comes from SetNotEnoughtPPState. The popup is skipped while the FTUE shows,
			// but the flag is cleared either way so it does not carry over to the next show.
			if (_IsLobbyState(LobbyState.NotEnoughtPP))
			{
				if (!lobbyFTUEIsGoingToBeDisplay)
				{
					UIManager.Instance.ShouldDisplayNotEnoughtPP(false);
				}
				_RemoveLobbyState(LobbyState.NotEnoughtPP);
			}
		}

		/// <summary>
		/// Returns false, leaving the back action unhandled, while the shop view is shown.
		/// Otherwise it returns to the recorded previous view and tells the server the song is
		/// deselected.
		/// </summary>
		protected override bool _OnBack(bool fromKey)
		{
			UIManager uim = UIManager.Instance;
			ShopView shopView = uim.GetController<ShopView>(ControllerViewID.ShopView);
			bool _shouldShowShopView = shopView.IsShowed;

			if (_shouldShowShopView)
			{
				return false;
			}
			else
			{
				if (!UIManager.Instance.IsFTUEMultipleCoachDone())
				{
					UIManager.Instance.HideFTUEView(false);
				}
				uim.ShowView(_previousControllerViewIDShowed);
				ConnectionManager.Instance.SendDeSelectSongObject();
			}
			return true;
		}

		public override ControllerViewID[] GetModulesToHide()
		{
			return _modules;
		}

		protected override void _OnPreHide(ControllerView contrViewToShow)
		{
			UIManager uim = UIManager.Instance;

			// Coach buttons are only deactivated, so the next show can reuse them as children of
			// their lines.
			_HideInstanciateCoach();

			_songTitleScrolling.StopScrolling();

			_animationContButton.SetTrigger("OnlyBumpBtnStatic");

			uim.CoinsParticules1.gameObject.SetActive(false);

			uim.HideFTUEView(false);

			// Monetization
			uim.HideView(ControllerViewID.MonetizationView, contrViewToShow);

			// Header
			HeaderView header = UIManager.Instance.GetController<HeaderView>(ControllerViewID.HeaderView);
			uim.HideView(header, contrViewToShow);
			header.RoomView(false);
		}


		private void _UpdateSongInfos()
		{
			// The Unity object bool conversion is false for a null or destroyed reference, so a
			// missing title label is skipped.
			if ((bool)_songTitle)
			{
				_songTitle.SetText(SongData.Instance.GetSong(GameManager.Instance.CurrentSongID).name);
			}

			_songTitleScrolling.StartScrolling();
		}

		private void _NavRest(object obj)
		{
			// With as, any payload that is not SongClickedData becomes null, and reading songID
			// then throws.
			var songSelectionEvent = (obj as SongClickedData);

			GameManager.Instance.SetCurrentSongID(songSelectionEvent.songID, songSelectionEvent.category);
		}

		protected override bool _OnMasterChanged(ControllerChange controllChange)
		{

			_HandleMasterSlaveUI();

			return true;
		}

		/// <summary>
		/// Each branch resets the other trigger so a pending one cannot fire after the switch. The
		/// slave branch fills the text with the master's name and hides the ghost toggle.
		/// </summary>
		private void _HandleMasterSlaveUI()
		{
			string songID = GameManager.Instance.CurrentSongID;
			SongData songData = SongData.Instance;
			bool playerIsMaster = AppCoreDatas.Instance.PlayerIsMaster;

			if (playerIsMaster)
			{
				_animatorSongCardView.ResetTrigger("Slave");
				_animatorSongCardView.SetTrigger("Master");
				_neverDanceAloneObj.SetActive(UIManager.Instance.IsFTUESongCompleteDone());

				_HandleMasterBtns(songData, songID);
			}
			else
			{
				List<object> parameters = new List<object>() { AppCoreDatas.Instance.MasterName };
				string txt = LM.Instance.GetLocalizedString((int)TID.JD_NET_YouAreTheSlave, parameters);
				_slaveMasterRoomTxt.SetText(txt);

				_animatorSongCardView.ResetTrigger("Master");
				_animatorSongCardView.SetTrigger("Slave");
				_neverDanceAloneObj.SetActive(false);
			}
		}

		/// <summary>
		/// Manage the Master's buttons
		/// </summary>
		/// Display the row of sprites according to the Song's type and Master's VIP status
		/// If the Song type is CompetitiveVip and the Master is Vip, display that everything is fine. Otherwise, display the error
		/// If not, do the same with the other types
		private void _HandleMasterBtns(SongData songData, string songID)
		{
			// The tag is enabled before the song ID check, so an empty ID leaves the previous
			// sprite showing.
			_songTagObject.gameObject.SetActive(true);
			if (string.IsNullOrEmpty(songID))
			{
				return;
			}

			switch (songData.GetSongType(songID))
			{
				case SongData.SongType.Free:
					_songTagObject.sprite = _songSprite[(int)SongIconSprite.Free];
					break;
				case SongData.SongType.PayCoins:
					// PayCoins shares the sprite with Vip but also refreshes the price text
					// through the VIP handler.
					_songTagObject.sprite = _songSprite[(int)SongIconSprite.ComPremium];
					_HandleRoomVIPStatusChanged(AppCoreDatas.Instance.IsRoomVIP);
					break;
				case SongData.SongType.Vip:
					_songTagObject.sprite = _songSprite[(int)SongIconSprite.ComPremium];
					break;
			}
		}

		private void _HandleRoomVIPStatusChanged(object o)
		{
			string songID = GameManager.Instance.CurrentSongID;
			if (string.IsNullOrEmpty(songID))
			{
				return;
			}

			SongData.SongType songType = SongData.Instance.GetSongType(songID);

			if (songType == SongData.SongType.PayCoins)
			{
				// The payload must be a boxed bool, whether it comes from the RoomVIPUpdated event
				// or from the direct call above. In a VIP room the price text is left as it was.
				var isRoomVip = (bool)o;

				if (!isRoomVip)
				{
					_pppPriceText.SetText(StringProcessor.FormatCoinPrice(SongData.Instance.Price));
				}
			}
		}

		/// <summary>
		/// The optional parameter lets this serve both as a direct call and as the UnShowLobby
		/// event handler.
		/// </summary>
		public void UnHandleCoachView(object obj = null)
		{
			UIManager uim = UIManager.Instance;
			uim.HideView(ControllerViewID.LoadingView);
			uim.ShowView(_previousControllerViewIDShowed);
		}

		/// <summary>
		/// Method called when the Start Button is pressed
		/// Strange that it is called PayPerPlay and there are test on PP and VIP
		/// But I didn't want to change the method name
		/// </summary>
		private void _PayPerPlay()
		{
			// A repeated press during a launch, or any press by a non-master, does nothing.
			if (!_authorizeStartBtn)
			{
				return;
			}

			if (!AppCoreDatas.Instance.PlayerIsMaster)
			{
				return;
			}

			UIManager uim = UIManager.Instance;
			GameManager gameManager = GameManager.Instance;

			// In a VIP room the song launches whatever its type, with no price check.
			if (AppCoreDatas.Instance.IsRoomVIP)
			{
				_authorizeStartBtn = false;
				ConnectionManager.Instance.SendSongLaunched(gameManager.CurrentSongID);
				_SendSongLaunched();
			}
			else
			{
				SongData songData = SongData.Instance;
				var songType = songData.GetSongType(gameManager.CurrentSongID);

				if (songType == SongData.SongType.Vip)
				{
					MetaPopup popup = uim.GetController<MetaPopup>(ControllerViewID.MetaPopup);
					_DisplayPPNotEnoughtCoinOrNotVIP(false);
				}
				else if (songType == SongData.SongType.PayCoins)
				{
					// Cleared before the coin check so presses during the coin animation are
					// ignored. Example: with 80 coins and a price of 100, the not-enough popup
					// opens and the button works again.
					_authorizeStartBtn = false;

					var itemPrice = SongData.Instance.Price;
					if (AppCoreDatas.Instance.Coins < itemPrice)
					{
						_DisplayPPNotEnoughtCoinOrNotVIP(true);
						_authorizeStartBtn = true;
					}
					else
					{
						// The purchase request and the launch run only when the coin particles
						// finish.
						_ParticlesAndCoinTween(itemPrice, delegate
						{
							_animationContButton.SetTrigger("OnlyBumpBtnStatic");
							ConnectionManager.Instance.VirtualPayPerPlayPurchase(gameManager.CurrentSongID);
							AudioManagerScript.Instance.Stop(SoundIDEnum.Shop_Coins_Loose, LeanTweenType.linear);
							_SendSongLaunched();
						});
					}
				}
				else if (songType == SongData.SongType.Free)
				{
					_authorizeStartBtn = false;
					ConnectionManager.Instance.SendSongLaunched(gameManager.CurrentSongID);
					_SendSongLaunched();
				}
			}
		}

		private void _ParticlesAndCoinTween(double itemPrice, UnityAction callbackFinishedParticleCoin)
		{
			_animationContButton.SetTrigger("OnlyBumpBtnBumping");

			//Header Coins banner
			ControllerView headerView = UIManager.Instance.GetController(ControllerViewID.HeaderView);
			// Found by object name, so the header must keep a "CoinGainContainer" object and the
			// start button a "BtnCont" object with a "Background" object under it.
			Transform coinBannerTransform = headerView.gameObject.FindGameObject("CoinGainContainer").transform;

			Transform buttonStartTransform = _startButton.gameObject.FindGameObject("BtnCont").gameObject.FindGameObject("Background").transform;

			AudioManagerScript.Instance.Play(SoundIDEnum.Shop_Coins_Loose, 1f);

			ParticulesCurve particles = UIManager.Instance.CoinsParticules1; 

			particles.Emits(0, coinBannerTransform, buttonStartTransform, callbackFinishedParticleCoin);

			// The banner tween uses the duration of particle entry 0, which is the entry emitted
			// above, so the counter finishes with the particles.
			float tweenDuration = particles.values[0].duration;

			// Coin Banner
			MonetizationView monetizView = UIManager.Instance.GetController(ControllerViewID.MonetizationView).GetComponent<MonetizationView>();
			monetizView.TweenDuration = tweenDuration;
			// Display only; the purchase is sent in the callback. The price is truncated to int,
			// so 250 coins and a price of 100.0 animate from 250 to 150.
			monetizView.CoinAnimation(AppCoreDatas.Instance.Coins, AppCoreDatas.Instance.Coins - (int)itemPrice, true);
		}

		/// <summary>
		/// true opens CoinRegenPopup as NotEnough and logs the popup opening. false opens a
		/// two-button MetaPopup: the first button closes it, the second closes it and then opens
		/// the shop with LobbyView as the source.
		/// </summary>
		private void _DisplayPPNotEnoughtCoinOrNotVIP(bool isFreePP)
		{
			UIManager uim = UIManager.Instance;

			if (isFreePP)
			{
				ControllerViewID popupId = ControllerViewID.CoinRegenPopup;
				CoinRegenPopup popup = uim.GetController<CoinRegenPopup>(popupId);
				popup.PopupType = CoinRegenPopup.PPType.NotEnough;
				DNAManager.Instance.SendPopupAction(popupId.ToString(), DNAManager.PopupActionType.OpenPopup);
				uim.ShowView(popup);
			}
			else
			{
				MetaPopup meta = uim.GetController<MetaPopup>(ControllerViewID.MetaPopup);
				string popupMsg = LM.Instance.GetLocalizedString((int)TID.COM_DISCOVERPREMIUM_PPP, null);
				// Markers are stripped first, then newlines are replaced, before the text goes
				// into the popup.
				string markerPopupMsg = Utils.StringProcessor.RemoveMarkers(popupMsg);
				string textPopupMsg = Utils.StringProcessor.RemplaceNewLine(markerPopupMsg);

				System.Collections.Generic.List<int> _settingsPopupIDs = new System.Collections.Generic.List<int>
				{
					(int)TID.GEN_SeeOtherSongs_Button,
					(int)TID.GEN_LearnMore,
				};

				meta.SetTwoButtonsPopup(textPopupMsg,
										delegate
										{
											AudioManagerScript.Instance.Play(SoundIDEnum.Snap, 1f);
											uim.HideView(meta); 
										},
										delegate
										{
											AudioManagerScript.Instance.Play(SoundIDEnum.Snap, 1f);
											uim.HideView(meta, null, delegate
											{
												UIManager.Instance.ShowShopView();
												DNAManager.Instance.shopViewSource = DNAManager.ShopViewSource.LobbyView;
											});
										},
										_settingsPopupIDs);

				uim.ShowView(meta);
			}
		}

		private void _SendSongLaunched()
		{
			UIManager.Instance.ShowView(ControllerViewID.LoadingView);
			_bottomBar.SetActive(false);	// We hid the button while waiting for the song to load

			// The promise is resolved by the same name in _ManageSongLoadingView.
			_launchSong = AppCoreManager.Instance.CreatePromise(20, "launchSong");
			UIManager uim = UIManager.Instance;

			// On failure, the loading view is hidden first if it is showing, then the retry prompt
			// runs and CoverFlowView is shown afterwards. On success the song loading view opens.
			// Either way, Finally clears _launchSong so later events count as automatic loads.
			_launchSong.Promise.Fail(() =>{
				UnityAction callback = delegate
				{
					MasterNetManager.Instance.PromptErrorPopupAndTryAgain().Then(() =>
						{
							uim.ShowView(ControllerViewID.CoverFlowView);
						});
				};

				ControllerView loadingView = uim.GetController(ControllerViewID.LoadingView);

				if (loadingView.IsShowed)
				{
					uim.HideView(loadingView, null, callback);
				}
				else
				{
					callback();
				}
			}
			).Then(() =>
			{
				_DisplaySongLoadingView();
			}).Finally(() =>
			{
				_launchSong = null;
			});
		}

		private void _ManageSongLoadingView(object obj = null)
		{
			if (_managedSongLoadingView)
			{
				return;
			}

			if (_launchSong == null)
			{
				//player have not clicked on start --> we display song lading page
				//It's an automatic song loading
				_DisplaySongLoadingView();
			}
			else
			{
				// The player pressed start, so resolving the promise lets its Then callback show
				// the song loading view.
				AppCoreManager.Instance.ResolvePromise(_launchSong, "launchSong");
			}
			_managedSongLoadingView = true;
		}

		private void _DisplaySongLoadingView()
		{
			_authorizeStartBtn = true;
			UIManager uim = UIManager.Instance;

			// Before song loading, the coverflow-limited FTUE is saved as done, its category is
			// removed and the previous search is cleared.
			uim.SaveFTUECoverflowLimitedDone();
			CoverFlowView coverFlow = uim.GetController<CoverFlowView>(ControllerViewID.CoverFlowView);

			//empty cat if categore was display for FTUE coverflow limited
			coverFlow.RemoveFTUECat();

			SearchView searchView = uim.GetController<SearchView>(ControllerViewID.SearchView);

			//for FTUE we empty search previous
			searchView.PreviousSearch = string.Empty;

			LoadingView view = uim.GetController<LoadingView>(ControllerViewID.LoadingView);

			// When the loading view is up, the song loading view waits for it to finish hiding.
			if (view.IsShowed)
			{

				uim.HideView(view, null, delegate
				{
					uim.ShowView(ControllerViewID.SongLoadingView);
				});
			}
			else
			{
				uim.ShowView(ControllerViewID.SongLoadingView);

			}
		}

		#region Never Dance Alone

		private void _OnNeverDanceAloneValueChanged(bool shouldPlaySound = false)
		{
			// For now, at least, we can only modify the ghosts state in lobby.
			//	    If at some point we add a way to modify it afterwards, we will have to remove this check.
			if (!_neverDanceAloneToggle.gameObject.activeInHierarchy)
			{
				return;
			}

			// This check also skips sending the ghost state whenever the toggle is inactive, as it
			// is for a slave or before the song-complete FTUE.
			_isNeverDanceAloneToggled = _neverDanceAloneToggle.isOn;
			_neverDanceAloneAnimator.SetBool("isOn", _isNeverDanceAloneToggled);

			if (shouldPlaySound == true)
			{
				if (_isNeverDanceAloneToggled == true)
				{
					AudioManagerScript.Instance.Play(SoundIDEnum.Checkbox_On, 1f);
				}
				else
				{
					AudioManagerScript.Instance.Play(SoundIDEnum.Checkbox_Off, 1f);
				}
			}

			// We are doing the opposite because 'disABLE' ghost sends 'true'
			ConnectionManager.Instance.SendGhostsDisable(GameManager.Instance.CurrentSongID, !_isNeverDanceAloneToggled);
		}

		#endregion Never Dance Alone

		#region coach

		/// <summary>
		/// Only a download of the current song rebuilds the coaches. Hiding first turns every
		/// toggle off before the buttons are reused.
		/// </summary>
		private void _OnSongDownloaded(object arg)
		{
			string songID = arg as string;
			if (songID == GameManager.Instance.CurrentSongID)
			{
				_HideInstanciateCoach();
				_DisplayCoach();
			}
		}

		private void _DisplayCoach()
		{
			int coachNb = _InstantiateCoachV();
			// The bottom bar holding the start button is hidden when the song has no coaches.
			_bottomBar.SetActive((coachNb > 0));
		}

		/// <summary>
		/// Reuses child buttons of the lines and instantiates only past each line's count, then
		/// picks a highlighted coach. Returns the coach count, even when a missing line ends the
		/// build early.
		/// </summary>
		private int _InstantiateCoachV()
		{
			int coachNb = SongData.Instance.GetCoachCount(GameManager.Instance.CurrentSongID);

			int childCount = CountChildLineCoach();

			int maxCoachPerLine = this.maxCoachPerLine;

			int lineCount = Mathf.CeilToInt((1.0f * coachNb) / maxCoachPerLine);

			int coachInView = 0;

			List<GameObject> coachList = new List<GameObject>();

			for (int j = 0; j < lineCount; j++)
			{
				GameObject line = _lines[j];

				if (line == null)
				{
					Debug.LogError("LobbyView: missing Line" + j + " prefab!");
					return coachNb;
				}

				bool instanciateCoach = false;

				for (int i = 0; i < maxCoachPerLine; i++)
				{
					if (coachInView >= coachNb)
					{
						if (coachNb > 1)
						{
							_HighlightCoach(coachList, coachNb);
						}
						return coachNb;
					}

					GameObject button;
					// Children are reused by their index within the line, so this assumes reusable
					// items sit under the line in the same order.
					if (i + 1 > line.transform.childCount || line.transform.childCount == 0)
					{
						// A new instance is made when the line has no child at this slot. The flag
						// passed to CoachSetup tells it the button is new rather than reused.
						button = Instantiate(_coachItemPrefab);
						instanciateCoach = true;
					}
					else
					{
						button = line.transform.GetChild(i).gameObject;
						button.SetActive(true);
						instanciateCoach = false;
					}
					coachList.Add(button);

					CoachInSelection coach = button.GetComponent<CoachInSelection>();
					coach.CoachSetup(line.transform, coachInView, _coachToggleGroup, _PlayCoachSelectionAudio, instanciateCoach);
					coachInView++;

					// With a single coach it is highlighted here; on the next slot the early
					// return skips a second highlight because coachNb is not above 1.
					if (coachNb == 1)//don't need to add line if dispose of coach for selection
					{
						_HighlightCoach(coachList, coachNb);
					}
				}
			}

			if (coachNb > 1)
			{
				_HighlightCoach(coachList, coachNb);
			}
			return coachNb;
		}

		/// <summary>
		/// Choose a coach in selection and highlight it
		/// </summary>
		/// <param name="coachList">List of lines with coach for selection</param>
		/// <param name="numberCoach">Number of coach in lobby</param>
		private void _HighlightCoach(List<GameObject> coachList, int numberCoach)
		{
			int coachIndex = 0;

			// One coach hides the instruction text and uses index 0. More coaches pick a random
			// index from 0 to numberCoach - 1, as the int overload of Random.Range excludes its
			// maximum.
			bool isMoreThan1Coach = (numberCoach != 1);

			_instructionText.gameObject.SetActive(isMoreThan1Coach);

			if (isMoreThan1Coach)
			{
				coachIndex = Random.Range(0, numberCoach);
			}

			GameObject coach = coachList[coachIndex];

			// During the multiple-coach FTUE a coach is picked but its toggle stays off.
			if (numberCoach == 1 || UIManager.Instance.IsFTUEMultipleCoachDone())
			{
				coach.GetComponent<Toggle>().isOn = true;
			}
		}

		private void _PlayCoachSelectionAudio(int coachID)
		{
			// Coach IDs 0 to 5 map to the Player1 to Player6 sounds; any other ID plays nothing.
			switch(coachID)
			{
			case 0:
				AudioManagerScript.Instance.Play(SoundIDEnum.Player1, 1f);
				break;
			case 1:
				AudioManagerScript.Instance.Play(SoundIDEnum.Player2, 1f);
				break;
			case 2:
				AudioManagerScript.Instance.Play(SoundIDEnum.Player3, 1f);
				break;
			case 3:
				AudioManagerScript.Instance.Play(SoundIDEnum.Player4, 1f);
				break;
			case 4:
				AudioManagerScript.Instance.Play(SoundIDEnum.Player5, 1f);
				break;
			case 5:
				AudioManagerScript.Instance.Play(SoundIDEnum.Player6, 1f);
				break;
			}
		}

		private void _HideInstanciateCoach()
		{
			foreach (GameObject line in _lines)
			{
				// Every child is deactivated and its toggle turned off, so reused buttons start
				// unselected.
				for (int i = line.transform.childCount - 1; i >= 0; i--)
				{
					line.transform.GetChild(i).gameObject.SetActive(false);
					line.transform.GetChild(i).GetComponent<Toggle>().isOn = false;
				}
			}
		}

		private int CountChildLineCoach()
		{
			int childCount = 0;
			for (int i = 0; i < _lines.Length; i++)
			{
				childCount += _lines[i].transform.childCount;
			}
			return childCount;
		}

		private bool _ManageMultipleCoachFTUE()
		{
			// Inactive children are searched too. Without an FTUEExtraInfo nothing is locked and
			// false is returned; otherwise the FTUE screen is locked and the object is handed to
			// the background view.
			FTUEExtraInfo ftueExtraInfo = gameObject.GetComponentInChildren<FTUEExtraInfo>(true);
			if (ftueExtraInfo == null)
			{
				return false;
			}

			ftueExtraInfo.originalParentObj = gameObject;
			UIManager.Instance.ManageLockFTUEScreen(Manager.FTUEID.MultipleCoach, true);

			FTUEBackgroundView ftueBackgroundView = UIManager.Instance.GetController<FTUEBackgroundView>(ControllerViewID.FTUEBackgroundView);
			ftueBackgroundView.FtueExtraInfoObj = ftueExtraInfo;

			return true;
		}

		#endregion coach

		#region Lobby State

		public void SetNotEnoughtPPState()
		{
			_AddLobbyState(LobbyState.NotEnoughtPP);
		}

		protected void _AddLobbyState(LobbyState state)
		{
			_lobbyState |= state;
		}

		protected void _RemoveLobbyState(LobbyState state)
		{
			_lobbyState &= ~state;
		}

		protected bool _IsLobbyState(LobbyState state)
		{
			// True when the stored flags share any bit with state.
			return (_lobbyState & state) > 0;
		}

		#endregion Lobby State
	}
}

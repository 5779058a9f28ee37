/*
 * Connects the app to the ubiservices SDK and turns gameplay, shop, onboarding and connection
 * moments into tracking events and contexts pushed through its Facade. Init registers the single
 * instance, bumps and saves the persisted session count, and starts the counter, idle and session
 * timers. ConnectToUbiServices then runs a coroutine that configures the SDK, gets a mobile token,
 * opens a session, and resolves or rejects the returned promise. Each public Send method fills one
 * payload class and hands it to _HeaderAttributesEvent, which stamps the shared header fields,
 * updates and saves trackingInfo, and forwards to _TrackEventAndContext for JSON serialization and
 * pushing. Paired start and stop events share named timers in counterTimerDico, so the stop event
 * can report the time since its start.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using uPromise;
using SimpleJSON;
using static WelsaRix.ControllerView.Manager;
using UnityEngine;
using UnityEngine.Events;
using UbiServices;
using String = UbiServices.String;

namespace WelsaRix
{
	/// <summary>
	/// Overrides Init, Run and OnAppPause from the Manager base and uses StartCoroutine for the
	/// connection. Only the first instance to run Init is registered; see Init.
	/// </summary>
	public class DNAManager : Manager
	{
		#region Private

		/// <summary>
		/// Named timers keyed by event tag. _CounterTimerStart adds one and _CounterTimerStop
		/// reads, resets and removes it, so at most one timer per tag is alive at a time.
		/// </summary>
		public Dictionary<string, ScalableTimer> counterTimerDico = new Dictionary<string, ScalableTimer>();
		/// <summary>
		/// This class never adds to this list; only its Count is read, as nbDistinctDevicesSeen in
		/// ftue.onboarding.stop.
		/// </summary>
		public List<int> nbDistinctDevicesSeen = new List<int>();

		/// <summary>
		/// Raised inside the connection coroutine right after profileID is read from the new
		/// session, and before the binding state becomes CONNECTED.
		/// </summary>
		public event UnityAction OnProfileIDRetrieved;
		/// <summary>
		/// A stored copy. The coroutine sets it to null at the start of each attempt and fills it
		/// on success, and OnDestroy clears it again. ProfileId, by contrast, asks the SDK on every
		/// read.
		/// </summary>
		public string profileID { get; private set; }

		/// <summary>
		/// Set only by the first Init call. Later Init calls, on this or another instance, return
		/// early and leave it pointing at the first.
		/// </summary>
		private static DNAManager s_instance;

		private Facade _facade;

		/// <summary>
		/// Starts at NOT_INITIALIZED as the enum default. The coroutine sets INITIALIZED after
		/// country/time init and CONNECTED only after full success; OnDestroy checks it before
		/// logging out.
		/// </summary>
		private USBindingState _USBindingState;

		/// <summary>
		/// Created only for builds whose Application.version is "0.0.0", after the session has
		/// succeeded. Nothing else in this class reads it.
		/// </summary>
		private sdk_ListenerHandler_EventNotification m_UsNotificationHandler;

		/// <summary>
		/// Chosen in the coroutine from Application.version and reused when saving or deleting the
		/// token, so the token is always stored under the same environment it was read from.
		/// </summary>
		private UbimobileToolkit.UbiservicesEnvironment _ubiMobTKEnv;

		private const string GAME_VERSION = "Alpha";

		private const string APP_SUB_VERSION = "SoftLaunch";

		private const string US_APP_ID = "00000000-0000-0000-0000-000000000000";

		/// <summary>
		/// Native async handle for session creation. The coroutine polls it each frame, and
		/// ProfileId reads it, treating null as not connected.
		/// </summary>
		private sdk_AsyncResult_Empty _sessionResult;

		private bool _sessionCreated;

		/// <summary>
		/// _sessionId and _ticket are filled together by _SetSessionInfos; ConnectionSucceeded
		/// needs both to be non-empty.
		/// </summary>
		private string _sessionId;

		private string _ticket;

		private bool _canTrack;

		private sdk_ListenerHandler_EventNotification _notificationListener;

		private Queue<QueuedEvent> _queuedEvents;

		/// <summary>
		/// Started in Init and reset only when an idle player.stop is sent. It therefore measures
		/// play since Init or since the last idle stop.
		/// </summary>
		private ScalableTimer _sessionTimer;

		/// <summary>
		/// Reset by OnDeviceActive whenever touch or tilt is seen. Run compares its rounded value
		/// against _deviceIdleTime.
		/// </summary>
		private ScalableTimer _idleTimer;

		/// <summary>
		/// Started in Init and never reset in this class, so its rounded value is the time since
		/// Init. It drives the totalPlaytime accounting and the FTUE timeSpent fallbacks.
		/// </summary>
		private ScalableTimer _counterTimer;

		/// <summary>
		/// Counter timer reading taken at the previous header event; _HeaderAttributesEvent adds
		/// only the difference to globalPlayTime.
		/// </summary>
		private int _lastCountedPlayTime = 0;

		/// <summary>
		/// Written by the RequestAdvertisingIdentifierAsync callback, so it stays null until that
		/// callback has run.
		/// </summary>
		private string _advertisingIdentifier;

		/// <summary>
		/// Compared only against Input.acceleration.x, so only a positive x reading above 0.05
		/// counts as movement.
		/// </summary>
		private float noMovementThreshold = 0.05f;

		private PlatformHelper _platformHelper;

		private string _token;

		/// <summary>
		/// Becomes true after any ftue.onboarding.step and false after ftue.onboarding.stop. It is
		/// reported as the tutorial flag of game.room.joined.
		/// </summary>
		private bool _isInTutorial = false;

		/// <summary>
		/// Stops Run from sending more than one idle player.stop per idle stretch; OnDeviceActive
		/// clears it.
		/// </summary>
		private bool _idleEventSent = false;
		/// <summary>
		/// Compared for equality with the idle timer's rounded value, in whatever units
		/// GetRoundTimer returns.
		/// </summary>
		private const float _deviceIdleTime = 300f;

		/// <summary>
		/// Promise source returned by ConnectToUbiServices. The coroutine rejects it on every
		/// failure path and resolves it one end-of-frame after CONNECTED is set.
		/// </summary>
		private Deferred _connectionDefered;

		/// <summary>
		/// Install date in the round-trip "O" format, filled by TrySetInstallDate and sent only in
		/// player.login.
		/// </summary>
		private string _installDate;

		/// <summary>
		/// Per-run screen counter. SendGameScreen posts the current value and then increments it,
		/// so the first screen reports 0.
		/// </summary>
		private int screenNb = 0;

		/// <summary>
		/// Pay type computed at level.start and reused unchanged by level.stop, so both events of
		/// one map report the same value.
		/// </summary>
		private string _payTypeMap;

		/// <summary>
		/// Read by SendPreviewStop as reasonStopPreview, so callers set it before stopping a
		/// preview.
		/// </summary>
		public PreviewVideoStopType previewVideoStop;

		/// <summary>
		/// The last loading step name, paired with _loadingStepAttempts, which counts how many
		/// times in a row that step has been reported; see SendPlayerContentDownload.
		/// </summary>
		private string _loadingStep = null;

		private int _loadingStepAttempts = 0;

		/// <summary>
		/// Persisted counters loaded in Init; every header event writes them back through
		/// DatasManager.SaveTrackingInfo. Init must run before any Send method, since they all read
		/// this.
		/// </summary>
		public DatasManager.TrackingInfo trackingInfo;
		public string trackingInfoJson;

		/// <summary>
		/// Sent by enum name, as medium in game.room.joined and as roomIDEntry in
		/// ftue.onboarding.stop.
		/// </summary>
		public DNAManager.RoomIDEntry roomIDEntry;

		public bool chromecastAlreadyConnected = false;

		/// <summary>
		/// Connection attempts in this run. OnConnectAttempt increments it, and a successful
		/// SendGameConnection resets it to zero after reporting it.
		/// </summary>
		private int connectAttemptCouner = 0;

		/// <summary>
		/// Reported by enum name, as visitSource in player.IAP and as pStoreLaunchMethod in
		/// store.exit.
		/// </summary>
		public ShopViewSource shopViewSource = ShopViewSource.NONE;

		//Shop tracking
		private int _sessionDanceTime = 0;
		private string _shopTypePass = string.Empty; // "Loot" or "Pack"
		/// <summary>
		/// _nbItemPurchased and _itemPurchased grow with every player.IAP, and nothing in this
		/// class resets them. store.exit therefore reports every purchase since this manager was
		/// created.
		/// </summary>
		private int _nbItemPurchased = 0;
		private string _itemPurchased = string.Empty;

		/// <summary>
		/// nbItemSelected, itemSelected and tabVisited are public and are only copied into
		/// store.exit; this class never writes them.
		/// </summary>
		public int nbItemSelected;
		public string itemSelected;

		public string tabVisited;

		/// <summary>
		/// Copied into the secondScreen header of every event. SendLevelRoomKick clears it to an
		/// empty string after sending its event.
		/// </summary>
		public string secondScreen;

		/// <summary>
		/// Tag strings passed to the SDK as event or context names. The LEVEL_STOP, PREVIEW_STOP,
		/// FTUE_ONBOARDING_STEP and GAME_ROOM_JOINED values also serve as keys in counterTimerDico.
		/// </summary>
		public const string GAME_SCREEN = "game.screen";
		public const string GAME_EULA = "game.eula";
		public const string GAME_REPORT_ISSUE = "game.reportIssue";
		public const string LEVEL_START = "level.start";
		public const string LEVEL_STOP = "level.stop";
		public const string PLAYER_DANCER_CARD = "player.dancer_card";
		public const string PLAYER_FAVORITE_CHANGE = "player.favoriteChange";
		public const string PREVIEW_START = "preview.start";
		public const string PREVIEW_STOP = "preview.stop";
		public const string DOWNLOAD_START = "song.downloadStart";
		public const string DOWNLOAD_STOP = "song.downloadStop";
		public const string SONG_SEARCH = "song.search";
		public const string POPUP_ACTION = "popup.action";
		public const string PUSH_NOTIFICATION = "push.notification";
		public const string GAME_AD_START = "game.ad.start";
		public const string GAME_AD_FINISHED = "game.ad.finished";
		public const string STORE_COINS_CHANGE = "store.coinsChange";
		public const string STORE_EXIT = "store.exit";
		public const string PLAYER_IAP = "player.IAP";
		public const string PLAYER_START = "player.start";
		public const string PLAYER_STOP = "player.stop";
		public const string LEVEL_ROOM_KICK = "level.roomKick";
		public const string GAME_SUSPENDED_MODE_START = "game.suspendedMode.start";
		public const string GAME_SUSPENDED_MODE_STOP = "game.suspendedMode.stop";
		public const string GAME_LOCALIZATION = "game.localization_2";
		public const string GAME_CS = "game.cs";
		public const string PLAYER_CONTENT_DOWNLOAD = "player.contentDownload";
		public const string GAME_CONNECTION = "game.connection";
		public const string FTUE_ONBOARDING_STEP = "ftue.onboarding.step";
		public const string FTUE_ONBOARDING_STOP = "ftue.onboarding.stop";
		public const string FTUE_OTHER = "ftue.others";
		public const string GAME_AUTOPAIRING = "game.autopairing";
		public const string CONTEXT_VIP = "vip";
		public const string ITEM_UNLOCK = "item.unlock";
		public const string PLAYER_LOGIN = "player.login";
		public const string GAME_ROOM_JOINED = "game.room.joined";
		#endregion

		#region Accesseurs

		/// <summary>
		/// Null until Init has run on some instance.
		/// </summary>
		public static DNAManager Instance { get { return s_instance; } }
		public string AppId { get { return US_APP_ID; } }
		public sdk_AsyncResult_Empty SessionResult { get { return _sessionResult; } }
		public string SessionId { get { return _sessionId; } }
		public string Ticket { get { return _ticket; } }
		/// <summary>
		/// Asks the SDK session for the profile id on every read. Returns an empty string when no
		/// session has been started or when hasSucceeded is false.
		/// </summary>
		public string ProfileId
		{
			get
			{
				if (null == _sessionResult)
				{
					return string.Empty;
				}

				if (_sessionResult.hasSucceeded())
				{
					AuthenticationClient auth = _facade.getAuthenticationClient();
					SessionInfo info = auth.getSessionInfo();

					return info.getProfileId().getTextUtf8();
				}

				return string.Empty;
			}
		}

		/// <summary>
		/// True once _SetSessionInfos has stored a non-empty session id and ticket. Neither value
		/// is cleared in this class, so it stays true after OnDestroy.
		/// </summary>
		public bool ConnectionSucceeded
		{
			get
			{
				return !string.IsNullOrEmpty(_sessionId) && !string.IsNullOrEmpty(_ticket);
			}
		}

		/// <summary>
		/// Tracks how far the SDK binding has progressed; only CONNECTED lets OnDestroy delete the
		/// session.
		/// </summary>
		public enum USBindingState
		{
			NOT_INITIALIZED,
			INITIALIZED,
			CONNECTED,
			DISCONNECTED
		}

		//Mechanic design managers
		public enum ConnectionType
		{
			SilentConnection, GooglePlay, GameCenter
		}

		/// <summary>
		/// Sent by name as the status of player.contentDownload.
		/// </summary>
		public enum DownloadStatus
		{
			Completed, Incomplete, Fail, Aborted
		}

		/// <summary>
		/// ftueStepId sends the numeric value: NONE is 0, Welcome is 1, and so on up to
		/// DancerCardCreation at 6.
		/// </summary>
		public enum FTUEOnBoardingStepType
		{
			NONE,
			Welcome,
			ChooseASong,
			ScreenChoice,
			RoomIDInput,
			FirstMap,
			DancerCardCreation
		}

		public enum FTUEOnboardingStopDevicePaired
		{
			NONE,
			AppleTV,
			SmartTV,
			ScreenChoice,
			RoomIDInput,
			FirstMap,
			DancerCardCreation
		}

		/// <summary>
		/// Sent by name as ftueName in ftue.others.
		/// </summary>
		public enum FTUEOtherName
		{
			NONE,
			CoachSelection,
			FreeSong,
			FreeSongRotation
		}

		/// <summary>
		/// Sent by name as errorType in game.room.joined, including NONE on success.
		/// </summary>
		public enum JoinRoomFail
		{
			NONE,
			QRCodeBad,
			QRCodeWrongRoomNbr,
			QRCodeNotNbr,
			InputWrongRoomNbr,
			Timeout,
            AutoPairingBadRoomNbr
        }

		public enum LastScreen
		{
			Home,
			EULA,
			CoverflowNotOnboarded,
			CoverflowOnBoarded,
			Search,
			Store,
			DancercardEdit,
			FullPreview,
			RoomIDEntry,
			Lobby,
			InMap,
			PushRecap
		}

		/// <summary>
		/// SendLevelStop replaces whatever value is passed with MapFinished whenever a SongEnd is
		/// given.
		/// </summary>
		public enum LevelStopReason
		{
			NONE, //Default value
			MapFinished,
			PlayerKicked,
			RoomClosed,
			PlayerLeaveRoom,
			PlayerQuitSong
		}

		public enum LoginType
		{
			SilentLogin, Gamecenter, GooglePlay
		}

		/// <summary>
		/// Sent by name as the action of player.dancer_card.
		/// </summary>
		public enum PlayerDCAction
		{
			AfterHello,
			RecapScoreUpdated,
			EditDancerCard,
			UpdateFTUE
		}

		/// <summary>
		/// Sent by name as the action of popup.action.
		/// </summary>
		public enum PopupActionType
		{
			Yes,
			No,
			ClosePopup,
			OpenPopup,
			OpenEditDancerCard,
			BuyAvatar,
			ClickDeeplink,
			NotifOpen,
			WatchVideo,
			BuyCoins,
			GoVIP
		}

		/// <summary>
		/// Held in previewVideoStop and sent by name as reasonStopPreview.
		/// </summary>
		public enum PreviewVideoStopType
		{
			EndOfVideo,
			ChangeScreen,
			AnotherSongSelection
		}

		public enum RoomIDEntry
		{
			NONE,
			QR_Code,
			Manual,
			AutoPairing
		}

		/// <summary>
		/// Sent by name as serverCallCategory; the content download overloads default to Mandatory.
		/// </summary>
		public enum ServerCallCategory
		{
			Mandatory,
			WaitingForResponse,
			DatasDownload,
			NONE
		}

		/// <summary>
		/// Held in shopViewSource and sent by name in both player.IAP and store.exit.
		/// </summary>
		public enum ShopViewSource
		{
			NONE,
			LobbyView,
			EditDancerCard,
			HeaderView,
			MonetizationView,
			DynamicPopup,
			CoinRegenPopup,
			IntroductoryPricePopup
		}

		public enum SongSearchType
		{
			NONE, LeftApp, MadeNewSearch, GoBackButton,
		}

		/// <summary>
		/// Sent by name as the action of store.coinsChange.
		/// </summary>
		[System.Serializable]
		public enum StoreCoinsAction
		{
			NONE,
			Leveling,
			SongPurchase,
			AvatarPurchase,
			PackPurchase,
			MapCompletion,
			CoinPurchase,
			CoinRegeneration
		}

		public enum StoreLaunchMethod
		{
			NONE,
			MainScreen_Button,
			ActionBar_Button,
			NonFreeSong_Link,
			AvatarPurhcase_Link
		}



		#endregion

		/// <summary>
		/// Reads the OS install date from the native helper and keeps it as an ISO 8601 round-trip
		/// string, so it can go straight into player.login.
		/// </summary>
		private void TrySetInstallDate()
		{
			DateTime installDateTime = JDNNativeHelpers.GetInstallDate();

			string installDate = string.Format("{0:O}", installDateTime);

			_installDate = installDate;
		}

		/// <summary>
		/// Only the first call does anything: it registers the singleton, increments and saves
		/// sessionNb in the persisted tracking info, and starts the three timers. It must come
		/// before every Send method and before Run, which all read trackingInfo or the timers.
		/// </summary>
		public override void Init()
		{
			if (s_instance != null)
				return;

			s_instance = this;

			trackingInfo = DatasManager.Instance.LoadTracking();
			trackingInfo.sessionNb++;
			DatasManager.Instance.SaveTrackingInfo(trackingInfo);

			_counterTimer = new ScalableTimer();
			_counterTimer.StartTimer();
			_idleTimer = new ScalableTimer();
			_idleTimer.StartTimer();
			_sessionTimer = new ScalableTimer();
			_sessionTimer.StartTimer();
		}

		/// <summary>
		/// Call after Init. The advertising id request is asynchronous, so the game-start data
		/// built inside the coroutine holds whatever id has arrived by then, possibly null. Returns
		/// the promise that the coroutine later resolves or rejects.
		/// </summary>
		public Promise ConnectToUbiServices()
		{
			TrySetInstallDate();
			_GetAdvertisingID();
			// Create the helper object because it register the application
			_platformHelper = new PlatformHelper();

			_connectionDefered = AppCoreManager.Instance.CreatePromise(30.0f, "ubiServices");
			StartCoroutine(DNAManager_Connection());

			return _connectionDefered.Promise;
		}

		/// <summary>
		/// Runs in order, and any failure rejects the promise and ends the coroutine. The steps are
		/// SDK init and configuration with the game-start JSON, country/time init, token lookup for
		/// the chosen environment, session creation polled one frame at a time, token save and
		/// session info capture, and finally profile id retrieval and resolve.
		/// </summary>
		private IEnumerator DNAManager_Connection()
		{
			Debug.Log("Launching connection to Ubiservice");
			bool connectionSucceeded = false;

			ubiservices.initializeSdk();

			ApplicationId appId = new ApplicationId(US_APP_ID);

			string buildId = Application.version;
			String appBuildId = new String(buildId);
			String guidText = new String(US_APP_ID);
			ApplicationId guid = new ApplicationId(guidText);

			Json gameStartCustomData = _SetGameStartCustomData();
			GameConfig usConfig = new GameConfig(guid, appBuildId, new String(GAME_VERSION), gameStartCustomData);

			// A configuration failure rejects before _facade exists, so later Send calls log and
			// drop their events.
			if (ubiservices.configureSDK(usConfig) != ConfigureResult.Enum.Success)
			{
				Debug.LogError("Ubiservices configuration failed !");
				_connectionDefered.Reject();
				yield break;
			}
			else
			{
				Debug.Log("Ubiservices configuration success !");
			}

			// Clears any previous profile id, so a failed attempt leaves it null.
			profileID = null;
			_facade = new Facade();

			UbimobileToolkit ubimobileToolkit = UbimobileToolkit.instance;

			// Waits for the toolkit's country and time initialization before the binding counts as
			// INITIALIZED.
			yield return ReturnStartCoroutine(ubimobileToolkit.network_countryAndTime_init());

			_USBindingState = USBindingState.INITIALIZED;

			UnityEngine.Debug.Log("Application.version : " + Application.version);

			string token = string.Empty;
			// A build version of exactly "0.0.0" selects the UAT environment and any other version
			// selects Production. The same choice decides where the token is later saved or
			// deleted.
			if (Application.version == "0.0.0")
			{
				_ubiMobTKEnv = UbimobileToolkit.UbiservicesEnvironment.Uat;
				UnityEngine.Debug.Log("Getting UAT Token");
			}
			else
			{
				_ubiMobTKEnv = UbimobileToolkit.UbiservicesEnvironment.Production;
				UnityEngine.Debug.Log("Getting PROD Token");
			}

			token = ubimobileToolkit.ubimobileAccessToken_get(_ubiMobTKEnv);

			// Only null ends the attempt here; an empty string still goes on to session creation.
			if (null == token)
			{
				Debug.LogError("Can't get a valid US token");
				_connectionDefered.Reject();
				yield break;
			}

			String tokenStr = new String(token);
			PlayerCredentials credentials = new PlayerCredentials(tokenStr, CredentialsType.Enum.UbiMobileToken, RememberMe.Enum.Yes);

			// The notification listener is created right after the session is requested, before
			// its result is known, and it is kept even if the session fails.
			_sessionResult = _facade.createSession(credentials);
			_notificationListener = _facade.getEventClient().createNotificationListener();

			// Polls once per frame until the SDK reports that the session request has finished.
			while (_sessionResult.isProcessing())
			{
				yield return null;
			}

			if (_sessionResult.hasSucceeded())
			{
				Debug.Log("Ubiservices login success");

				// Both branches save the token under _ubiMobTKEnv and capture the session infos;
				// they differ only in their log messages.
				if (Application.version == "0.0.0")
				{
					if (!ubimobileToolkit.ubimobileAccessToken_save(_ubiMobTKEnv, token))
					{
						Debug.LogError("Ubiservices can't save us token UAT");
						_connectionDefered.Reject();
						yield break;
					}

					_SetSessionInfos();

					connectionSucceeded = true;

					Debug.Log("Ubiservices us token saved");
				}
				else
				{
					if (!ubimobileToolkit.ubimobileAccessToken_save(_ubiMobTKEnv, token))
					{
						Debug.LogError("Ubiservices can't save us token PROD");
						_connectionDefered.Reject();
						yield break;
					}

					_SetSessionInfos();

					connectionSucceeded = true;

					Debug.Log("Ubiservices us token saved");
				}
			}
			else
			{
				ErrorDetails e = _sessionResult.getError();
				Debug.Log("Session creation failed code:" + e.m_code + " desc:" + e.m_description.getUtf8() + " file:" + e.m_filename + " line:" + e.m_lineNumber);

				// Only error code 262 deletes the stored token for this environment. Any other
				// failure keeps the token for the next attempt.
				if (262 == _sessionResult.getError().m_code)
				{
					ubimobileToolkit.ubimobileAccessToken_delete(_ubiMobTKEnv);
					Debug.LogError("Deleted token");
				}

				_connectionDefered.Reject();
				yield break;
			}

			// Reached only after a successful session with the token saved; every failure branch
			// above leaves earlier through yield break.
			tokenStr.Dispose();
			credentials.Dispose();
			appBuildId.Dispose();
			usConfig.Dispose();
			appId.Dispose();

			if (connectionSucceeded)
			{
				if (Application.version == "0.0.0")
				{
					m_UsNotificationHandler = _facade.getEventClient().createNotificationListener();
				}

				// Reads the profile id straight from the session and raises OnProfileIDRetrieved
				// before CONNECTED is set, so handlers run while the state is still INITIALIZED.
				profileID = _facade.getAuthenticationClient().getSessionInfo().getProfileId().getTextUtf8();
				Debug.LogFormat("UbiServices profile id: {0}", profileID);

				if (OnProfileIDRetrieved != null)
					OnProfileIDRetrieved();

				_USBindingState = USBindingState.CONNECTED;

				// Resolving one frame later means promise continuations run at end of frame, after
				// CONNECTED has already been set.
				yield return new WaitForEndOfFrame();

				_connectionDefered.Resolve();
			}
			else
			{
				_USBindingState = USBindingState.DISCONNECTED;
				_connectionDefered.Reject();
			}
		}

		/// <summary>
		/// Nothing waits for this request. The callback only stores the id and logs it along with
		/// the tracking flag and any error.
		/// </summary>
		private void _GetAdvertisingID()
		{
			Application.RequestAdvertisingIdentifierAsync(
				(string advertisingId, bool trackingEnabled, string error) =>
				{
					Debug.Log("DNAManager : advertisingId " + advertisingId + " " + trackingEnabled + " " + error);
					_advertisingIdentifier = advertisingId;
				}
			);
		}

		/// <summary>
		/// Logs out only when the binding reached CONNECTED. wait(1000) bounds the wait on the
		/// logout result; whether or not it completed, the result, the facade and the SDK are torn
		/// down, and the state and profileID are cleared.
		/// </summary>
		void OnDestroy()
		{
			if (_USBindingState != USBindingState.CONNECTED)
			{
				Debug.LogWarning("Can't disconnect from US because you are not authentified");
				return;
			}

			sdk_AsyncResult_Empty logoutResult = _facade.deleteSession();
			if (logoutResult.wait(1000))
			{
				Debug.Log("Ubiservices logout done");
			}
			if (logoutResult.hasSucceeded())
				Debug.Log("Ubiservices logout success");

			logoutResult.Dispose();
			_facade.Dispose();

			ubiservices.uninitializeSDK();

			_USBindingState = USBindingState.DISCONNECTED;
			profileID = null;
		}

		/// <summary>
		/// Copies the session id and ticket out of the current SDK session. It is called only after
		/// session creation has succeeded, and together the two values back ConnectionSucceeded.
		/// </summary>
		private void _SetSessionInfos()
		{
			AuthenticationClient auth = _facade.getAuthenticationClient();
			SessionInfo info = auth.getSessionInfo();

			SessionId test = info.getSessionId();
			_sessionId = test.getTextUtf8();
			_ticket = info.getTicketUtf8();
		}

		/// <summary>
		/// Builds the JSON given to GameConfig at configuration time: the fixed sub-version and the
		/// advertising id. The id may still be null if the async request has not answered yet.
		/// </summary>
		private Json _SetGameStartCustomData()
		{
			NotificationManager notifications = NotificationManager.Instance;

			DNAManager.GameStart gameStart = new DNAManager.GameStart();

			gameStart.subVersion = APP_SUB_VERSION;
			gameStart.acq_marketing_id = _advertisingIdentifier;

			string rawJson = JsonUtility.ToJson(gameStart);
			return new Json(rawJson);
		}

		/** CORE **/
		private void _TrackEventAndContext(string tagName, System.Object paramObj, bool isContext = false, bool startContext = false)
		{
			// Final step of every tracking call. Without a facade, before connection or after a
			// failed configure, the event is logged and dropped; _HeaderAttributesEvent has
			// already saved trackingInfo by then.
			if (_facade == null)
			{
				Debug.Log("Trying to send an event / context with _facade == null");
				return;
			}
			// JsonUtility serializes the payload's public serializable fields, including inherited
			// header fields, into the raw string handed to the SDK.
			string rawJson = JsonUtility.ToJson(paramObj);
			Json json = new Json(rawJson);

			String tag = new String(tagName);

			EventInfoBase eventInfoBase;

			// For contexts, the tag is passed as both name arguments of the start or stop
			// constructor; plain events use EventInfoCustom with the tag once.
			if (isContext)
			{
				if (startContext)
				{
					eventInfoBase = new EventInfoContextStart(tag, tag, json);
				}
				else
				{
					eventInfoBase = new EventInfoContextStop(tag, tag, json);
				}
				Debug.Log("Context \"" + tagName + "\" has been pushed and start : " + startContext);
			}
			else
			{
				eventInfoBase = new EventInfoCustom(tag, json);
				Debug.Log("Event \"" + tagName + "\" has been pushed.");
			}

			_facade.getEventClient().pushEvent(eventInfoBase);
		}

		/// <summary>
		/// Does nothing until a facade exists. After that it mirrors the Unity pause flag into
		/// PlatformHelper as PAUSED or FOREGROUND.
		/// </summary>
		public override void OnAppPause(bool pauseStatus)
		{
			if (_facade == null)
				return;

			if (pauseStatus)
			{
				PlatformHelper.changeState(PlatformHelper.State.PAUSED);
			}
			else
			{
				PlatformHelper.changeState(PlatformHelper.State.FOREGROUND);
			}
		}

		/// <summary>
		/// Bumps both the per-run counter and the lifetime counter; the lifetime value is persisted
		/// with the next header event.
		/// </summary>
		public void OnConnectAttempt()
		{
			connectAttemptCouner++;
			trackingInfo.conNbAttemptsLTD++;
		}

		public void OnConnectAttemptFailed()
		{
			trackingInfo.conNbAttemptsFailedLTD++;
		}

		/// <summary>
		/// Reads the session timer's rounded value as the playtime and resets the timer before
		/// sending, so the next stop counts from this point.
		/// </summary>
		public void OnDeviceIdle()
		{
			string cause = "no_activity";
			int playTime = _sessionTimer.GetRoundTimer();
			_sessionTimer.ResetTimer();

			DNAManager.Instance.SendPlayerStop(cause, playTime);
		}

		public void OnDeviceActive()
		{
			_idleEventSent = false;
			_idleTimer.ResetTimer();
		}

		/// <summary>
		/// Per-frame check. Any touch, or an x tilt above the threshold, resets idleness. The idle
		/// stop fires on a frame where the rounded idle time equals 300 exactly and no idle event
		/// has been sent since the last activity.
		/// </summary>
		public override void Run()
		{
			if (Input.touchCount > 0 || Input.acceleration.x > noMovementThreshold)
			{
				OnDeviceActive();
			}

			if (_idleTimer.GetRoundTimer() == _deviceIdleTime && !_idleEventSent)
			{
				OnDeviceIdle();
				_idleEventSent = true;
			}
		}

		/// <summary>
		/// Starts a timer for the tag. If one is already running, the call logs an error and keeps
		/// the old timer, so its start time is not moved and the newly created timer is discarded.
		/// </summary>
		private void _CounterTimerStart(string tagName)
		{
			ScalableTimer newTimer = new ScalableTimer();
			newTimer.StartTimer();

			//verify if tagName already exist, fatal error
			ScalableTimer checkTimer;
			counterTimerDico.TryGetValue(tagName, out checkTimer);

			if (checkTimer != null)
			{
				Debug.LogError("TagName : " + tagName + "already in DNA Dictionnary, check if the _CounterTimerStop is called!");
				return;
			}

			counterTimerDico.Add(tagName, newTimer);
		}

		/// <summary>
		/// Returns the rounded elapsed value and removes the timer, so a second stop for the same
		/// tag returns 0. A tag that was never started also returns 0 with a log;
		/// SendFTUEOnBoardingStep treats that 0 as no previous step.
		/// </summary>
		private int _CounterTimerStop(string tagName)
		{
			ScalableTimer checkTimer;
			counterTimerDico.TryGetValue(tagName, out checkTimer);

			if (checkTimer != null)
			{
				int timerValue = checkTimer.GetRoundTimer();
				checkTimer.ResetTimer();
				counterTimerDico.Remove(tagName);
				return timerValue;
			}
			else
			{
				Debug.Log("No timer launched for " + tagName);
				return 0;
			}
		}

		//%ame.screen
		public void SendGameScreen(string screenName, string previousScreenName)
		{
			// screenNb is posted before it is incremented, so consecutive calls report 0, 1, 2 and
			// so on.
			DNAManager.GameScreen gameScreen = new DNAManager.GameScreen();
			gameScreen.playerMapNb = trackingInfo.playerMapNb;
			gameScreen.screenName = screenName;
			gameScreen.previousScreenName = previousScreenName;
			gameScreen.screenNb = this.screenNb++;
			gameScreen.isPlayerMaster = AppCoreDatas.Instance.PlayerIsMaster;

			_HeaderAttributesEvent(DNAManager.GAME_SCREEN, gameScreen);
		}

		//%ame.eula
		public void SendGameEula()
		{
			DNAManager.GameEula gameEula = new DNAManager.GameEula();
			gameEula.status = "Accepted"; //Only on this value

			_HeaderAttributesEvent(DNAManager.GAME_EULA, gameEula);
		}

		//%ame.reportIssue
		public void SendGameReportIssue()
		{
			DNAManager.GameReportIssue gameReportIssue = new DNAManager.GameReportIssue();
			gameReportIssue.playerMapNb = trackingInfo.playerMapNb;
			gameReportIssue.lastMapPlayed = GameManager.Instance.lastMapPlayed;

			_HeaderAttributesEvent(DNAManager.GAME_REPORT_ISSUE, gameReportIssue);
		}

		//%ayer.IAP
		public void SendPlayerIAP(ShopManager.ShopItem shopItem, string itemID, string promotionType, string storeID, bool isIntroPrice)
		{
			// Updates the lifetime money and purchase counts before reading them, so the payload
			// includes this purchase. The price is truncated when added: a price of 4.99 adds 4 to
			// moneySpentLTD while moneyIAP keeps 4.99.
			DNAManager.PlayerIAP playerIAP = new DNAManager.PlayerIAP();

			float moneyIAP = ((float)shopItem.price);
			trackingInfo.moneySpentLTD += (int)moneyIAP;
			trackingInfo.totPurchasesLTD++;

			// Appends with a leading separator, so after items A and then B the string is " | A |
			// B".
			_itemPurchased = _itemPurchased + " | " + itemID;
			_nbItemPurchased++;

			playerIAP.lastMapPlayed = GameManager.Instance.lastMapPlayed;
			playerIAP.moneyCurrency = IAPManager.Instance.ISOCurrency;
			playerIAP.moneyIAP = moneyIAP;
			playerIAP.itemID = itemID;
			playerIAP.promotionType = promotionType; // "Loot" : n items for p price => (why? n, p); "Pack" : p price => why?
			playerIAP.sessionDanceTime = _sessionDanceTime;
			playerIAP.storeTransactionID = storeID;
			playerIAP.visitSource = shopViewSource.ToString();
			playerIAP.moneySpentLTD = trackingInfo.moneySpentLTD;
			playerIAP.totalPurchasesLTD = trackingInfo.totPurchasesLTD;
			playerIAP.totalStoreVisitsLTD = trackingInfo.totStoreVisitsLTD;
			playerIAP.storeTimeSpentLTD = trackingInfo.storeTimeSpentLTD;
			playerIAP.playerProgress = AppCoreDatas.Instance.PlayerLevel;
			playerIAP.introductoryPrice = isIntroPrice;

			_HeaderAttributesEvent(DNAManager.PLAYER_IAP, playerIAP);
		}

		//%ore.coinsChange
		public void SendStoreCoinsChange(int coinChangeTotal, DNAManager.StoreCoinsAction storeCoinsAction, string itemID)
		{
			DNAManager.StoreCoinsChange storeCoinsChange = new DNAManager.StoreCoinsChange();

			storeCoinsChange.coinsChangeTotal = coinChangeTotal;
			storeCoinsChange.action = storeCoinsAction.ToString();
			storeCoinsChange.itemID = itemID;

			_HeaderAttributesEvent(DNAManager.STORE_COINS_CHANGE, storeCoinsChange);
		}

		//%ore.exit
		public void SendStoreExit()
		{
			// Combines lifetime store counters with this manager's accumulated purchase list and
			// the public selection fields set by callers.
			DNAManager.StoreExit storeExit = new DNAManager.StoreExit();
			storeExit.playerMapNb = trackingInfo.playerMapNb;

			storeExit.moneySpentLTD = trackingInfo.moneySpentLTD;
			storeExit.nbPurchasesLTD = trackingInfo.totPurchasesLTD;
			storeExit.nbVisitsLTD = trackingInfo.totStoreVisitsLTD;
			storeExit.storeTimeSpentLTD = trackingInfo.storeTimeSpentLTD;

			storeExit.nbItemsPurchased = _nbItemPurchased;
			storeExit.itemPurchased = _itemPurchased;

			storeExit.nbItemsSelected = nbItemSelected;
			storeExit.itemsSelected = itemSelected;
			storeExit.tabVisited = tabVisited;
			storeExit.pStoreLaunchMethod = shopViewSource.ToString();

			_HeaderAttributesEvent(DNAManager.STORE_EXIT, storeExit);
		}

		//%evel.start
		public void SendLevelStart()
		{
			// Increments the lifetime map count before reporting, so the very first map sends
			// playerMapNb 1. It also starts the LEVEL_STOP timer that SendLevelStop reads; a
			// second start without a stop keeps the first timer.
			DNAManager.LevelStart levelStart = new DNAManager.LevelStart();
			AppCoreDatas appCore = AppCoreDatas.Instance;
			GameManager gamemanager = GameManager.Instance;
			ShopManager shopManager = ShopManager.Instance;

			trackingInfo.playerMapNb++;
			UIManager.Instance.IncrFTUECustomState(FTUECustomState.NbPlayedMap, -1);

			_CounterTimerStart(LEVEL_STOP);

			string currentSong = gamemanager.CurrentSongID;
			levelStart.mapName = currentSong;
			levelStart.playerMapNb = trackingInfo.playerMapNb;

			// Stored so the matching level.stop reports the same pay type, even if player or song
			// state changes during the map.
			_payTypeMap = _HandleSongStatus(appCore, currentSong);
			levelStart.payTypeMap = _payTypeMap;

			levelStart.coinsPayed = SongData.Instance.Price;
			levelStart.isPlayerMaster = appCore.PlayerIsMaster;
			levelStart.roomID = (int)appCore.roomNumber;
			levelStart.avatarID = appCore.AvatarID.ToString();

			_HeaderAttributesEvent(DNAManager.LEVEL_START, levelStart);
		}

		/// <summary>
		/// VIP players return "VIP" at once. Otherwise a master gets "Coins" or "Free" from the
		/// song type, and a non-master gets "Other User - VIP" in a VIP room or else the song-type
		/// label prefixed with "Other User - ". Any other song type yields an empty string.
		/// </summary>
		string _HandleSongStatus(AppCoreDatas appCore, string currentSong)
		{
			//Song Status
			if (appCore.IsPlayerVIP)
			{
				return "VIP";
			}
			
			SongData.SongType typeOfSong = SongData.Instance.GetSongType(currentSong);
			if (appCore.PlayerIsMaster)
			{
				if (typeOfSong == SongData.SongType.PayCoins)
				{
					return "Coins";
				}
				if (typeOfSong == SongData.SongType.Free)
				{
					return "Free";
				}
			}
			else
			{
				if (appCore.IsRoomVIP)
				{
					return "Other User - VIP";
				}
				if (typeOfSong == SongData.SongType.PayCoins)
				{
					return "Other User - Coins";
				}
				if (typeOfSong == SongData.SongType.Free)
				{
					return "Other User - Free";
				}
			}

			return string.Empty;
		}

		//%evel.stop
		public void SendLevelStop(SongEnd songEnd, DNAManager.LevelStopReason levelStopReason)
		{
			DNAManager.LevelStop levelStop = new DNAManager.LevelStop();
			AppCoreDatas appCore = AppCoreDatas.Instance;
			GameManager gamemanager = GameManager.Instance;
			SongData songData = SongData.Instance;

			// Stopping the LEVEL_STOP timer gives the map time, which is added both to the per-run
			// dance time used by player.IAP and to the persisted globalDanceTime. Without a prior
			// SendLevelStart it is 0.
			levelStop.mapTime = _CounterTimerStop(LEVEL_STOP);
			_sessionDanceTime += levelStop.mapTime;
			trackingInfo.globalDanceTime = levelStop.mapTime + trackingInfo.globalDanceTime;

			// A non-null SongEnd marks the map complete and replaces the passed reason with
			// MapFinished.
			bool songCompleted = songEnd != null;
			if (songCompleted)
			{
				levelStopReason = LevelStopReason.MapFinished;
			}

			string currentSong = gamemanager.CurrentSongID;
			levelStop.mapName = gamemanager.CurrentSongID;
			levelStop.payTypeMap = _payTypeMap;
			levelStop.isComplete = songCompleted;
			levelStop.levelStopReason = levelStopReason.ToString();
			levelStop.levelPlayer = appCore.PlayerLevel;
			levelStop.coinsPayed = SongData.Instance.Price;
			levelStop.playerMapNb = trackingInfo.playerMapNb;
			levelStop.isPlayerMaster = appCore.PlayerIsMaster;
			levelStop.roomID = (int)appCore.roomNumber;
			levelStop.avatarID = appCore.AvatarID.ToString();
			levelStop.score = gamemanager.ScoreFromServer;
			levelStop.bestScore = songData.GetHighestScoreForAllSong();

			// -1 marks room size and rank as unknown when no SongEnd is given.
			levelStop.roomSize = -1;
			levelStop.rank = -1;

			if (songEnd != null)
			{
				levelStop.roomSize = songEnd.xpDetails.panels.score.nbPlayers;
				levelStop.rank = songEnd.xpDetails.panels.score.rank;

				int xpEarned = 0;
				// Sums every xp gain entry; for example, gains of 50 and 30 give xpEarnedUser 80.
				for (int i = 0; i < songEnd.xpDetails.panels.score.xp.Count; i++)
				{
					xpEarned += songEnd.xpDetails.panels.score.xp[i].xpGain;
				}
				levelStop.xpEarnedUser = xpEarned;
			}

			_HeaderAttributesEvent(DNAManager.LEVEL_STOP, levelStop);
		}

		/// <summary>
		/// Payload for player.dancer_card, filled by SendPlayerDancerCard on top of the shared
		/// header fields.
		/// </summary>
		[System.Serializable]
		public class PlayerDancerCard : Tracking_HeaderAttribute
		{
			public string dancerCardNickname;

			public bool veteran;
			public string profileOrigin;
			public string avatarID;
			public int recordRoomSize;
			public string action;
			public int nbSongsAvailable;
			public int starsNb;
			public int starsMax;
			public int danceStreak;
			public int ckalBurned;
		}

		//%ayer.dancerCard
		public void SendPlayerDancerCard(DNAManager.PlayerDCAction playerAction)
		{
			DNAManager.PlayerDancerCard playerDCard = new DNAManager.PlayerDancerCard();
			AppCoreDatas appCore = AppCoreDatas.Instance;

			// The sorted song count feeds both nbSongsAvailable and starsMax, which is five times
			// that count; 20 songs give 100.
			int nbSongsAvailable = SongData.Instance.SortedSongInfo.Count;

			playerDCard.dancerCardNickname = appCore.PlayerName;
			playerDCard.playerMapNb = trackingInfo.playerMapNb;
			playerDCard.veteran = false;
			playerDCard.profileOrigin = trackingInfo.profileOrigin;
            playerDCard.avatarID = appCore.AvatarID.ToString();
			playerDCard.action = playerAction.ToString();

			playerDCard.recordRoomSize = appCore.BiggestGroupDancedIn;
			playerDCard.nbSongsAvailable = nbSongsAvailable;
			playerDCard.starsNb = appCore.TotalStars;
			playerDCard.starsMax = 5 * nbSongsAvailable;

			playerDCard.danceStreak = appCore.DanceStreak;
			playerDCard.ckalBurned = appCore.KCalBurned;

			_HeaderAttributesEvent(DNAManager.PLAYER_DANCER_CARD, playerDCard);
		}

		/// <summary>
		/// Payload for player.favoriteChange; nbFavorites is read after the caller has changed the
		/// favorites list.
		/// </summary>
		[System.Serializable]
		public class PlayerFavoriteChange : Tracking_HeaderAttribute
		{
			public string mapName;
			public bool songAdded;
			public int nbFavorites;
			public string lastMap;
		}

		//%ayer.favoriteChange
		public void SendPlayerFavoriteChanged(bool songAdded)
		{
			DNAManager.PlayerFavoriteChange favorite = new DNAManager.PlayerFavoriteChange();
			GameManager gamemanager = GameManager.Instance;

			favorite.mapName = gamemanager.CurrentSongID;
			favorite.songAdded = songAdded;
			favorite.nbFavorites = AppCoreDatas.Instance.favoriteSongIds.Count;
			favorite.lastMap = gamemanager.lastMapPlayed;

			_HeaderAttributesEvent(DNAManager.PLAYER_FAVORITE_CHANGE, favorite);
		}

		/// <summary>
		/// Payload for game.screen, filled by SendGameScreen.
		/// </summary>
		[System.Serializable]
		public class GameScreen : Tracking_HeaderAttribute
		{
			public string screenName;
			public int screenNb;
			public string previousScreenName;
			public bool isPlayerMaster;
			public int roomSize;
		}

		[System.Serializable]
		public class GameEula : Tracking_HeaderAttribute
		{
			public string status;
		}

		[System.Serializable]
		public class SongDownloadedStart : Tracking_HeaderAttribute
		{
			public int nbSongsToDownload;
		}

		[System.Serializable]
		public class SongDownloadedStop : Tracking_HeaderAttribute
		{
			public int nbSongsToDownload;
			public int nbSongsDownloaded;
			public int downloadDuration;
			public int playerAttemptsNb;
		}

		//%ayer.IAP
		[System.Serializable]
		public class PlayerIAP : Tracking_HeaderAttribute
		{
			public string lastMapPlayed;
			public string moneyCurrency;
			public float moneyIAP;
			public string itemID; // catalog itemId

			//Purchase popup tracking
			public string promotionType;

			//Session tracking
			public int sessionDanceTime;

			//Store tracking
			public string storeTransactionID;
			public string visitSource;

			public int moneySpentLTD;
			public int totalPurchasesLTD;
			public int totalStoreVisitsLTD;
			public int storeTimeSpentLTD;

			public int playerProgress;

			public bool introductoryPrice;
		}

		//%ore.coinsChange
		public class StoreCoinsChange : Tracking_HeaderAttribute
		{
			public int coinsChangeTotal;
			public string action;
			public string itemID;
		}

		//%ore.exit
		public class StoreExit : Tracking_HeaderAttribute
		{
			public int moneySpentLTD;
			public int nbPurchasesLTD;
			public int nbVisitsLTD;
			public int storeTimeSpentLTD;

			public int nbItemsPurchased;
			public string itemPurchased;

			public int nbItemsSelected;
			public string itemsSelected;

			public string tabVisited;
			public string pStoreLaunchMethod;
		}

		//%evel.start
		[System.Serializable]
		public class LevelStart : Tracking_HeaderAttribute
		{
			public string mapName;
			public string payTypeMap;
			public int coinsPayed;
			public bool isPlayerMaster;
			public int roomID;
			public string avatarID;
		}

		//%evel.stop
		[System.Serializable]
		public class LevelStop : Tracking_HeaderAttribute
		{
			public string mapName;
			public bool isComplete;
			public string levelStopReason;
			public int mapTime; //Obsolete
			public string payTypeMap;
			public int levelPlayer;
			public int coinsPayed;
			public bool isPlayerMaster;
			public int roomID;
			public string avatarID;
			public int score;
			public int bestScore;
			public int roomSize;
			public int rank;
			public int xpEarnedUser;
		}

		//%evel.roomKick
		[System.Serializable]
		public class LevelRoomKick : Tracking_HeaderAttribute
		{
			public int roomID;
			public string mapName;
		}

		//%review.start
		[System.Serializable]
		public class PreviewStart : Tracking_HeaderAttribute
		{
			public string mapName;
			public int playerPreviewNbLTD;
		}

		/// <summary>
		/// Posts the lifetime preview count before incrementing it, and starts the PREVIEW_STOP
		/// timer. With prevNbLTD at 4, preview.start reports 4 and the stored count becomes 5,
		/// which the matching preview.stop then reports.
		/// </summary>
		public void SendPreviewStart()
		{
			DNAManager.PreviewStart previewStart = new DNAManager.PreviewStart();

			_CounterTimerStart(PREVIEW_STOP);

			previewStart.mapName = GameManager.Instance.CurrentSongID;
			previewStart.playerPreviewNbLTD = trackingInfo.prevNbLTD++;

			_HeaderAttributesEvent(DNAManager.PREVIEW_START, previewStart);
		}

		//%review.stop
		[System.Serializable]
		public class PreviewStop : Tracking_HeaderAttribute
		{
			public string mapName;
			public int playerPreviewNbLTD;
			public int completionRate;
			public bool fullScreen;
			public string reasonStopPreview;
		}

		/// <summary>
		/// Reads the stop reason from previewVideoStop, so callers set that field first. A stop
		/// without a start reports 0 percent.
		/// </summary>
		public void SendPreviewStop(bool fullscreen)
		{
			DNAManager.PreviewStop previewStop = new DNAManager.PreviewStop();

			int previewTime = _CounterTimerStop(PREVIEW_STOP);

			// Integer arithmetic against a fixed length of 30: a preview timer of 15 gives 50, 7
			// gives 23, and anything over 30 gives more than 100.
			int completionRate = (previewTime * 100) / 30;  //PREVIEW_VIDEO_METADATA.duration = 30000; a constant ms

			previewStop.mapName = GameManager.Instance.CurrentSongID;
			previewStop.playerPreviewNbLTD = trackingInfo.prevNbLTD;
			previewStop.completionRate = completionRate;
			previewStop.fullScreen = fullscreen;
			previewStop.reasonStopPreview = previewVideoStop.ToString();

			_HeaderAttributesEvent(DNAManager.PREVIEW_STOP, previewStop);
		}

		//%ong.search
		[System.Serializable]
		public class SongSearch : Tracking_HeaderAttribute
		{
			public bool userSearch;
			public string keyword;
			public int searchCountLTD;
			public int nbResults;
			public bool clickedOnResult; //true/false (mettre true si au moins 1 résultat cliqué, false sinon)
			public string reasonNoSearch; // "back/leave/new_research"
		}

		/// <summary>
		/// searchNew is the same object as songSearch, so the count written through it is what gets
		/// sent. The post-increment sends the old lifetime count and stores the next one.
		/// </summary>
		public void SendSongSearch(SongSearch songSearch)
		{
			DNAManager.SongSearch searchNew = songSearch;
			searchNew.searchCountLTD = trackingInfo.searchCountLTD++;

			_HeaderAttributesEvent(DNAManager.SONG_SEARCH, songSearch);
		}

		//%tue.onboarding.step
		[System.Serializable]
		public class FTUEOnBoardingStep : Tracking_HeaderAttribute
		{
			public int ftueStepId;
			public int nbFtueLtd;
			public bool isPlayerMaster;
			public int nbUsers;
			public int timeSpent;
		}

		public void SendFTUEOnBoardingStep(FTUEOnBoardingStepType ftueOnboardingStep)
		{
			// Stopping the previous step's timer and starting the next one right away makes each
			// step report the time spent on the step before it. On the first step there is no
			// timer, the stop returns 0, and timeSpent falls back to the counter timer, which is
			// the time since Init. A previous step that rounds to 0 hits that fallback too.
			int previousStepTime = _CounterTimerStop(FTUE_ONBOARDING_STEP);
			_CounterTimerStart(FTUE_ONBOARDING_STEP);

			DNAManager.FTUEOnBoardingStep ftueOnboardingStepTracking = new DNAManager.FTUEOnBoardingStep();

			ftueOnboardingStepTracking.ftueStepId = (int)ftueOnboardingStep;
			// nbFtueLtd carries the lifetime session number, not a count of onboarding runs.
			ftueOnboardingStepTracking.nbFtueLtd = trackingInfo.sessionNb;
			ftueOnboardingStepTracking.isPlayerMaster = AppCoreDatas.Instance.PlayerIsMaster;
			ftueOnboardingStepTracking.nbUsers = AppCoreDatas.Instance.NbPlayerMap;

			if (previousStepTime == 0)
			{
				ftueOnboardingStepTracking.timeSpent = _counterTimer.GetRoundTimer();
			}
			else
			{
				ftueOnboardingStepTracking.timeSpent = previousStepTime;
			}

			_HeaderAttributesEvent(DNAManager.FTUE_ONBOARDING_STEP, ftueOnboardingStepTracking);

			_isInTutorial = true;
		}

		//%tue.onboarding.stop
		[System.Serializable]
		public class FTUEOnBoardingStop : Tracking_HeaderAttribute
		{
			public int nbFtueLtd;
			public int timeSpent;
			public string mapPlayed;
			public bool chromecastAlreadyConnected;
			public bool isPlayerMaster;
			public string roomIDEntry;
			public int nbUsers;
			public int nbDistinctDevicesSeen;
		}

		public void SendFTUEOnBoardingStop()
		{
			DNAManager.FTUEOnBoardingStop ftueOnboardingStop = new DNAManager.FTUEOnBoardingStop();
			AppCoreDatas appCore = AppCoreDatas.Instance;

			ftueOnboardingStop.nbFtueLtd = trackingInfo.sessionNb;

			// timeSpent is the counter timer's value, the time since Init. The
			// FTUE_ONBOARDING_STEP timer is not stopped here and stays in counterTimerDico.
			ftueOnboardingStop.timeSpent = _counterTimer.GetRoundTimer();
			ftueOnboardingStop.mapPlayed = GameManager.Instance.CurrentSongID;
			ftueOnboardingStop.chromecastAlreadyConnected = chromecastAlreadyConnected;
			ftueOnboardingStop.isPlayerMaster = appCore.PlayerIsMaster;
			ftueOnboardingStop.roomIDEntry = roomIDEntry.ToString();
			ftueOnboardingStop.nbUsers = appCore.NbPlayerMap;
			ftueOnboardingStop.nbDistinctDevicesSeen = nbDistinctDevicesSeen.Count;
			_HeaderAttributesEvent(DNAManager.FTUE_ONBOARDING_STOP, ftueOnboardingStop);

			_isInTutorial = false;
		}

		//%tue.others
		[System.Serializable]
		public class FTUEOther : Tracking_HeaderAttribute
		{
			public string ftueName;
		}

		public void SendFTUEOther(FTUEOtherName ftueOtherName)
		{
			DNAManager.FTUEOther ftueOther = new DNAManager.FTUEOther();
			ftueOther.ftueName = ftueOtherName.ToString();

			_HeaderAttributesEvent(DNAManager.FTUE_OTHER, ftueOther);
		}

		//.popup.action
		[System.Serializable]
		public class PopupAction : Tracking_HeaderAttribute
		{
			public string popupType; // ControllerViewID / what is displayed /
			public string action; // What they interacted with
			public string deeplink; // Specify only if deeplink occurred
			public string popupScreen; // Gives the name of the Overlay on which the popup is displayed (UIManager.OverlayCaller or UIManager.EndScreenCaller)
		}

		public void SendPopupAction(ControllerViewID popupType, PopupActionType action, string deepLink = "")
		{
			// Converts the view id to its enum name and defers to the string overload.
			SendPopupAction(popupType.ToString(), action, deepLink);
		}

		public void SendPopupAction(string popupType, PopupActionType action, string deeplink = "")
		{
			DNAManager.PopupAction popupAction = new DNAManager.PopupAction();

			popupAction.playerMapNb = trackingInfo.playerMapNb;
			popupAction.popupType = popupType;
			popupAction.action = action.ToString();
			popupAction.deeplink = deeplink;
			// popupScreen is the name of the UI manager's current screen at the time of the call.
			popupAction.popupScreen = UIManager.Instance.CurrentScreen.ToString();

			_HeaderAttributesEvent(POPUP_ACTION, popupAction);
		}

		//%ush.notification
		[System.Serializable]
		public class PushNotification : Tracking_HeaderAttribute
		{
			public int pushID;
			public string pushOrigin;       // place where the notification was sent: Arrival, DNA, Braze, ControllerView
			public string pushDeeplink;     // not supported by the game for now
			public string pushType;     // what is the type of notification 
		}

		public void SendPushNotification()
		{
			// Copies the notification fields as they are when this is called; no check is made
			// that a push is present.
			DNAManager.PushNotification pushNotificationTracking = new DNAManager.PushNotification();
			NotificationManager notifications = NotificationManager.Instance;

			pushNotificationTracking.pushID = notifications.pushId;
			pushNotificationTracking.pushOrigin = notifications.pushOrigin;
			pushNotificationTracking.pushDeeplink = notifications.deepLink;
			pushNotificationTracking.pushType = notifications.pushType;

			_HeaderAttributesEvent(PUSH_NOTIFICATION, pushNotificationTracking);
		}

		//%ayer.stop
		[System.Serializable]
		public class PlayerStop : Tracking_HeaderAttribute
		{
			public string authenticationType;
			public int isPayingSession;
			public string stopCause; // no_activity | game_exit | kcal_objective_reached
			public int sessionPlaytime; // in seconds, session exact playtime
			public int playerProgress;
		}

		public void SendPlayerStop(string cause, int playTime)
		{
			// The cause and playtime come from the caller; OnDeviceIdle passes "no_activity" and
			// the session timer value.
			DNAManager.PlayerStop playerStop = new DNAManager.PlayerStop();

			playerStop.authenticationType = FirstPartyManager.Instance.AuthType;
			playerStop.playerProgress = AppCoreDatas.Instance.PlayerLevel;
			playerStop.stopCause = cause;
			playerStop.sessionPlaytime = playTime;
			playerStop.isPayingSession = FirstPartyManager.Instance.IsPayingSession;

			_HeaderAttributesEvent(PLAYER_STOP, playerStop);
		}

		//%uspended.modeStart
		//Obsolete
		[System.Serializable]
		public class GameSuspendedModeStart : Tracking_HeaderAttribute
		{
		}

		//%uspended.modeStop
		//Obsolete
		[System.Serializable]
		public class GameSuspendedModeStop : Tracking_HeaderAttribute
		{
		}

		//%evel.roomKick
		public void SendLevelRoomKick()
		{
			DNAManager.LevelRoomKick levelRoomKick = new DNAManager.LevelRoomKick();

			levelRoomKick.roomID = (int)AppCoreDatas.Instance.roomNumber;
			levelRoomKick.mapName = GameManager.Instance.CurrentSongID;

			_HeaderAttributesEvent(LEVEL_ROOM_KICK, levelRoomKick);
			// Cleared after sending, so this event still carries the old secondScreen value and
			// later events carry an empty string.
			secondScreen = string.Empty;

		}

		//%ame.localization
		[System.Serializable]
		public class GameLocalization : Tracking_HeaderAttribute
		{
			public string authenticationType;
		}

		//Sent ONCE on GameStart
		public void SendGameLocalization()
		{
			// Carries only the authentication type on top of the shared header fields.
			DNAManager.GameLocalization gameLocalization = new DNAManager.GameLocalization();
			gameLocalization.authenticationType = FirstPartyManager.Instance.AuthType;

			_HeaderAttributesEvent(GAME_LOCALIZATION, gameLocalization);
		}

		//%ame.cs
		[System.Serializable]
		public class GameCs : Tracking_HeaderAttribute
		{

			public int totalPurchases;
			public int sessionCount;
			public int playerProgress;
		}

		//Sent ONCE on GameStart -> Only useful if singularManager was close with a backView
		public void SendGameCs()
		{
			// Reports the lifetime purchase count, the session number and the player level.
			DNAManager.GameCs gameCs = new DNAManager.GameCs();

			gameCs.totalPurchases = trackingInfo.totPurchasesLTD;
			gameCs.sessionCount = trackingInfo.sessionNb;
			gameCs.playerProgress = AppCoreDatas.Instance.PlayerLevel;

			_HeaderAttributesEvent(GAME_CS, gameCs);
		}

		//%layer.contentDownload
		[System.Serializable]
		public class PlayerContentDownload : Tracking_HeaderAttribute
		{
			public string status;
			public float duration;
			public int playerAttemptsNb;
			public string serverCallName;
			public string serverCallCategory;
		}

		public void SendPlayerContentDownload(DownloadStatus status, float duration, ConnectionManager.FuncID states, ServerCallCategory serverCallCategory = ServerCallCategory.Mandatory)
		{
			// This overload and the next convert the step enum to its name and defer to the string
			// overload, which matches repeated steps by that name.
			SendPlayerContentDownload(status, duration, states.ToString(), serverCallCategory);
		}

		public void SendPlayerContentDownload(DownloadStatus status, float duration, MasterNetManager.States states, ServerCallCategory serverCallCategory = ServerCallCategory.Mandatory)
		{
			SendPlayerContentDownload(status, duration, states.ToString(), serverCallCategory);
		}

		public void SendPlayerContentDownload(DownloadStatus status, float duration, string loadingStep, ServerCallCategory serverCallCategory = ServerCallCategory.Mandatory)
		{
			DNAManager.PlayerContentDownload playerContentDownload = new DNAManager.PlayerContentDownload();

			// Consecutive reports of the same step count up, and any other step restarts at 1:
			// steps A, A, B, A give 1, 2, 1, 1. The first call gives 1 because the counter starts
			// at 0.
			if (_loadingStep == loadingStep)
			{
				_loadingStepAttempts++;
			}
			else
			{
				_loadingStepAttempts = 1;
			}
			playerContentDownload.playerAttemptsNb = _loadingStepAttempts;
			_loadingStep = loadingStep;
			playerContentDownload.status = status.ToString();
			playerContentDownload.duration = duration;
			playerContentDownload.serverCallName = loadingStep;
			playerContentDownload.serverCallCategory = serverCallCategory.ToString();
			_HeaderAttributesEvent(DNAManager.PLAYER_CONTENT_DOWNLOAD, playerContentDownload);
		}

		//%ame.connection
		[System.Serializable]
		public class GameConnection : Tracking_HeaderAttribute
		{
			public bool connectionSuccess; //true/false
			public int nbAttemptsSession; // int
			public int nbAttemptsLTD; //int
			public int nbAttemptsFailedLTD; //int
			public string lastScreen;
			public string serverSessionID;
			public string vip;
			public string vipEnd;
		}

		/// <summary>
		/// nbAttemptsSession is read before the reset, so a success reports the attempts that led
		/// to it and the next connection starts from 0, while failures keep accumulating. vipEnd is
		/// set only for VIP players and stays null otherwise.
		/// </summary>
		public void SendGameConnection(bool success, string serverSessionID = null)
		{
			DNAManager.GameConnection gameConnection = new DNAManager.GameConnection();

			gameConnection.connectionSuccess = success;
			gameConnection.nbAttemptsSession = connectAttemptCouner; //Have to reset after success
			gameConnection.nbAttemptsLTD = trackingInfo.conNbAttemptsLTD;
			gameConnection.nbAttemptsFailedLTD = trackingInfo.conNbAttemptsFailedLTD;
			gameConnection.lastScreen = UIManager.Instance.CurrentPage.ToString();
			gameConnection.serverSessionID = serverSessionID;
			gameConnection.vip = "no";

			if (AppCoreDatas.Instance.IsPlayerVIP)
			{
				gameConnection.vip = "Active_Subscription";
				gameConnection.vipEnd = _ParsingTypeRightFormatTracking(AppCoreDatas.Instance.ExpirationDate);
			}

			if (success)
			{
				connectAttemptCouner = 0;
			}

			_HeaderAttributesEvent(GAME_CONNECTION, gameConnection);
		}

		//%ine.autopairing
		//Obsolete

		//vip (context)
		[System.Serializable]
		public class ContextVip : Tracking_HeaderAttribute
		{
			public string vipStart;
			public string vipEnd;
			public int vipDaysRemaining;
			public bool vipTrial;
		}

		//vip (context stop)
		[System.Serializable]
		public class ContextStopVip : Tracking_HeaderAttribute
		{
			public int contextId;
			public string contextName;
			public string vipStart;
			public string vipPass;
			public string vipEnd;
			public int vipDaysRemaining;
			public bool vipTrial;
		}

		/// <summary>
		/// Days remaining truncate toward zero, so 10.9 days gives 10. With contextStart true the
		/// payload is pushed twice, first as a context stop and then as a context start; with
		/// false, only a context stop is pushed.
		/// </summary>
		public void SendContextVip(System.DateTime startDate, System.DateTime endDate, bool contextStart)
		{
			DNAManager.ContextVip contextVip = new DNAManager.ContextVip();

			contextVip.vipStart = _ParsingTypeRightFormatTracking(startDate);
			contextVip.vipEnd = _ParsingTypeRightFormatTracking(endDate);
			contextVip.vipDaysRemaining = (int)(endDate - startDate).TotalDays;
			contextVip.vipTrial = false;

			if (contextStart) //false = DAILY UPDATE of VIP CONTEXT
			{
				_HeaderAttributesEvent(CONTEXT_VIP, contextVip, true);
			}
			_HeaderAttributesEvent(CONTEXT_VIP, contextVip, true, contextStart);
		}

		//%em.unlock
		[System.Serializable]
		public class ItemUnlock : Tracking_HeaderAttribute
		{
			public string itemName;
			public string itemType;
			public string unlockMethod;
			public string map;
			public bool isPlayerMaster;
		}

		public void SendItemUnlock(string itemName, string itemType, string method)
		{
			// The current song, master flag and lifetime map count are read at the moment of the
			// unlock.
			DNAManager.ItemUnlock itemUnlock = new DNAManager.ItemUnlock();
			itemUnlock.itemName = itemName;
			itemUnlock.itemType = itemType;
			itemUnlock.unlockMethod = method;
			itemUnlock.map = GameManager.Instance.CurrentSongID;
			itemUnlock.isPlayerMaster = AppCoreDatas.Instance.PlayerIsMaster;
			itemUnlock.playerMapNb = trackingInfo.playerMapNb;

			_HeaderAttributesEvent(ITEM_UNLOCK, itemUnlock);
		}

		//%ayer.login
		[System.Serializable]
		public class PlayerLogin : Tracking_HeaderAttribute
		{
			public string authenticationType;	// Authentication type (Gamecenter, GooglePlay, Silent)
			public int playerProgress;			// User's current progress level
			public int consecutiveDays;			// Number of consecutive days of play
			public string playerId;				// GameCenter ID in iOS / GooglePlay ID in Android
			public string abtesting_custom;		// AB tested Popup : sessionNb_user_popupState
			public string advertisingId;		// Advertising identifier for iOS
			public string typeNotif;			// type of push notification joined
			public bool pushNotif;				// true if game is opened by click on push notification
			public string installDate;			// OS Install Date
		}

		public void SendPlayerLogin()
		{
			// typeNotif is set only when a push id is present, and pushNotif is true for any
			// non-zero pushId. advertisingId may still be null if the async request has not
			// answered.
			DNAManager.PlayerLogin playerLogin = new DNAManager.PlayerLogin();
			NotificationManager notifications = NotificationManager.Instance;
			AppCoreDatas appCore = AppCoreDatas.Instance;

			if (notifications.pushId != 0)
			{
				playerLogin.typeNotif = notifications.pushType;
			}
			playerLogin.pushNotif = notifications.pushId == 0 ? false : true;
			playerLogin.authenticationType = FirstPartyManager.Instance.AuthType; // Authentication type used (Gamecenter/googleplay)
			playerLogin.playerProgress = appCore.PlayerLevel; // Player current progress level
			playerLogin.consecutiveDays = trackingInfo.consecutiveDay;
			playerLogin.playerId = appCore.gameCenterID;
			playerLogin.abtesting_custom = appCore.ABTestingPop; // AB tested Popup
			playerLogin.advertisingId = _advertisingIdentifier;
			playerLogin.installDate = _installDate;

			_HeaderAttributesEvent(PLAYER_LOGIN, playerLogin);
		}

		//%ame.roomJoined
		public void CountGameRoom()
		{
			// Removes any running GAME_ROOM_JOINED timer before starting a new one. The measured
			// request time therefore always begins at the latest call, and the duplicate-start
			// error cannot occur.
			_CounterTimerStop(GAME_ROOM_JOINED);
			_CounterTimerStart(GAME_ROOM_JOINED);

		}

		[System.Serializable]
		public class GameRoomJoined : Tracking_HeaderAttribute
		{
			public bool outcome;			//  true | false
			public string medium;			//	qr_code | manual
			public bool tutorial;			//	true | false
			public string errorType;	    //	error_type
			public float timeOfRequest;     //  time_of_request -> how long did it take to succeed or fail, time counter
		}

		/// <summary>
		/// timeOfRequest is the rounded GAME_ROOM_JOINED timer value stored as a float. It is 0 if
		/// CountGameRoom was not called first, and because the timer is removed, a second send
		/// without a new CountGameRoom also gets 0.
		/// </summary>
		public void SendGameRoomJoined(bool outcome, JoinRoomFail errorType)
		{
			DNAManager.GameRoomJoined gameRoomJoined = new DNAManager.GameRoomJoined();

			gameRoomJoined.outcome = outcome;
			gameRoomJoined.medium = roomIDEntry.ToString();
			gameRoomJoined.tutorial = _isInTutorial;
			gameRoomJoined.errorType = errorType.ToString();
			gameRoomJoined.timeOfRequest = _CounterTimerStop(GAME_ROOM_JOINED);

			_HeaderAttributesEvent(GAME_ROOM_JOINED, gameRoomJoined);

		}

		/****** ALL TRACKING PARAMS *******/
		public class GameReportIssue : Tracking_HeaderAttribute
		{
			public string lastMapPlayed;
		}

		/// <summary>
		/// Not a tracking header payload; it is serialized once into the GameConfig custom data
		/// during SDK configuration.
		/// </summary>
		public class GameStart
		{
			public string subVersion;
			public string acq_marketing_id;
		}

		//Our Header Attribute
		private void _HeaderAttributesEvent(string trackingID, Tracking_HeaderAttribute attribute, bool isContext = false, bool isStart = false)
		{
			// Adds only the counter timer's rounded time since the previous event to the stored
			// play time; with events at 10 s and 25 s it becomes 10 then 25.
			int counterTime = _counterTimer.GetRoundTimer();
			trackingInfo.globalPlayTime = counterTime - _lastCountedPlayTime + trackingInfo.globalPlayTime;
			_lastCountedPlayTime = counterTime;

			// These header fields are overwritten on every payload, so playerMapNb or sessionNb
			// values set earlier by a Send method are replaced here with the current trackingInfo
			// values.
			attribute.dancerCardID = AppCoreDatas.Instance.PlayerID; // GUID
			attribute.hardware = SystemInfo.deviceModel;
			attribute.osVersion = SystemInfo.operatingSystem;
			attribute.appVersion = Application.version;
			attribute.walletTotal = AppCoreDatas.Instance.Coins;
			attribute.sessionNb = trackingInfo.sessionNb;
			attribute.totalPlaytime = trackingInfo.globalPlayTime;
			attribute.totalDancetime = trackingInfo.globalDanceTime;
			attribute.playerMapNb = trackingInfo.playerMapNb;
			attribute.connectionType = ConnectionManager.Instance.GetInternetConnectionType().ToString();
			attribute.secondScreen = secondScreen;

			//Save trackingInfo 
			DatasManager.Instance.SaveTrackingInfo(trackingInfo);

			// Saving happens before the push, so counters persist even when _TrackEventAndContext
			// drops the event for lack of a facade.
			_TrackEventAndContext(trackingID, attribute, isContext, isStart);
		}

		/// <summary>
		/// Formats as year-month-day and 24-hour time with no fraction or time zone. The DateTime
		/// is used as given, without conversion, and the ':' takes the current culture's time
		/// separator.
		/// </summary>
		private string _ParsingTypeRightFormatTracking(DateTime dateTime)
		{
			return dateTime.ToString("yyyy-MM-dd HH:mm:ss");
		}
	}
}

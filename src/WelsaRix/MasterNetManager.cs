using System;
using System.Collections.Generic;
using Localization;
using UnityEngine;
using UnityEngine.Events;
using uPromise;

namespace WelsaRix
{
    /// <summary>
    /// Drives the link to the game server and what follows it: connect, hello, then the songs,
    /// the avatars, the analytics session and auto-pairing. It keeps which of these steps are
    /// done (States), watches the replies the server owes (RegisterTimer/StopTimer) and, when the
    /// link is lost, shows the error popup and starts again from what is missing.
    /// </summary>
    public class MasterNetManager : Manager
    {
        [Flags]
        public enum States
        {
            None = 0,
            ConnectedGameServer = 1,
            SongsCatsJsonDownloaded = 2,
            AvatarsJsonDownloaded = 4,
            ShopDatas = 8,
        }

        /// <summary>
        /// The setting that points the game server (and the web services it hands out) at another
        /// address, "host" or "host:port"; unset, the app's own address is used.
        /// </summary>
        public const string SERVER_SETTING_KEY = "GameServerAddress";

        private const float REPLY_TIMEOUT = 15f;
        private const int NETWORK_ERROR_LOC_ID = 3304;

        private static MasterNetManager s_instance;

        private States _states = States.None;
        private string _gameServerUrl;
        private int _gameServerPort;
        private string _apiBasePath;
        private bool _errorPopupShown;
        private readonly Dictionary<ConnectionManager.FuncID, float> _replyTimers = new Dictionary<ConnectionManager.FuncID, float>();
        private readonly List<Deferred> _tryAgainDeferreds = new List<Deferred>();
        private WSManager.Maintenance _currentMaintenance;
        private Deferred<bool> _iapInitDeferred;

        public static MasterNetManager Instance
        {
            get { return s_instance; }
        }

        public States CurrentStates
        {
            get { return _states; }
        }

        public override void Init()
        {
            if (s_instance != null)
            {
                return;
            }
            s_instance = this;
        }

        public override void Start()
        {
            EventManager.Instance.RegisterEvent(this, EventSignal.Connected, _OnConnected);
            EventManager.Instance.RegisterEvent(this, EventSignal.Disconnected, _OnDisconnected);
        }

        /// <summary>
        /// A reply that did not come in time counts as a lost link.
        /// </summary>
        public override void Run()
        {
            if (_replyTimers.Count == 0)
            {
                return;
            }
            float now = Time.realtimeSinceStartup;
            foreach (KeyValuePair<ConnectionManager.FuncID, float> timer in new List<KeyValuePair<ConnectionManager.FuncID, float>>(_replyTimers))
            {
                if (timer.Value <= now)
                {
                    Debug.LogWarning("MasterNetManager: no answer to " + timer.Key + " in " + REPLY_TIMEOUT + " s");
                    _replyTimers.Clear();
                    ConnectionManager.Instance.Disconnect();
                    EventManager.Instance.SendEvent(EventSignal.Disconnected, null);
                    return;
                }
            }
        }

        #region Connection
        public void ConnectToGameServer(string url, int port)
        {
            _gameServerUrl = url;
            _gameServerPort = port;

            ConnectionManager connection = ConnectionManager.Instance;
            string address = PlayerPrefs.GetString(SERVER_SETTING_KEY, string.Empty);
            if (string.IsNullOrEmpty(address))
            {
                connection.host = ConnectionManager.ReplaceAppVersionInGameServerURL(url);
                connection.port = port;
            }
            else
            {
                string[] hostAndPort = address.Split(':');
                connection.host = hostAndPort[0];
                connection.port = hostAndPort.Length > 1 ? int.Parse(hostAndPort[1]) : port;
            }
            Debug.Log("MasterNetManager: connect to " + connection.host + ":" + connection.port);
            // The analytics session is opened first: the first hello's answer sends the connection
            // and login events (with the install date taken there). The link waits for it to open
            // or fail.
            if (DNAManager.Instance.profileID == null)
            {
                DNAManager.Instance.ConnectToUbiServices().Finally(connection.Connect);
                return;
            }
            connection.Connect();
        }

        private void _OnConnected(object arg)
        {
            ConnectedInfo info = arg as ConnectedInfo;
            if (info == null || !info.result)
            {
                Debug.Log("MasterNetManager: the game server can't be reached");
                _OnDisconnected(null);
                return;
            }

            _states |= States.ConnectedGameServer;
            _SendHello();
        }

        private void _SendHello()
        {
            AppCoreDatas appCoreDatas = AppCoreDatas.Instance;
            ConnectionManager.Instance.SendHelloObject(appCoreDatas.PlayerID, appCoreDatas.gameCenterID)
                .Then((string api) => _OnHelloDone(api))
                .Fail(() =>
                {
                    Debug.LogError("MasterNetManager: hello failed");
                    ConnectionManager.Instance.Disconnect();
                    _OnDisconnected(null);
                });
        }

        /// <summary>
        /// After a hello whose protocol version does not match, ConnectionManager shows the
        /// update popup and the app goes no further.
        /// </summary>
        private void _OnHelloDone(string api)
        {
            ConnectionManager connection = ConnectionManager.Instance;
            if (!connection.HelloDone)
            {
                return;
            }
            _apiBasePath = api;

            _ResolveTryAgain();
            HomeView home = UIManager.Instance.GetController<HomeView>(ControllerViewID.HomeView);
            if (home != null)
            {
                // Home's second part runs a push's link, which may open the song list: it waits
                // for the songs.
                UIManager.Instance.WaitUntil(() => (_states & States.SongsCatsJsonDownloaded) != 0, home.OnPreShowSecondPart);
            }
            connection.ManageAutoPairing();
            _LoadServerDatas();
        }

        /// <summary>
        /// The song catalogue, the avatars and the shop are loaded once; after a reboot only what
        /// was reset is loaded again.
        /// </summary>
        private void _LoadServerDatas()
        {
            EventManager.Instance.SendEvent(EventSignal.DataDownloadingStart);
            _OnServerDataLoaded();
            if ((_states & States.SongsCatsJsonDownloaded) == 0)
            {
                SongData.Instance.InitSongData(_apiBasePath).Then(() =>
                {
                    _states |= States.SongsCatsJsonDownloaded;
                    _OnServerDataLoaded();
                });
            }
            if ((_states & States.AvatarsJsonDownloaded) == 0)
            {
                AvatarPlayerData.Instance.InitAvatarPlayerDatas(_apiBasePath).Then(() =>
                {
                    _states |= States.AvatarsJsonDownloaded;
                    _OnServerDataLoaded();
                });
            }
            ProcessShopDatas(false);
        }

        /// <summary>
        /// Loading is done once the songs and the avatars are both in (at once when a reconnection
        /// finds them loaded already).
        /// </summary>
        private void _OnServerDataLoaded()
        {
            States datas = States.SongsCatsJsonDownloaded | States.AvatarsJsonDownloaded;
            if ((_states & datas) == datas)
            {
                EventManager.Instance.SendEvent(EventSignal.DataDownloadingDone);
            }
        }

        private void _OnDisconnected(object arg)
        {
            _states &= ~States.ConnectedGameServer;
            _replyTimers.Clear();
            HomeView home = UIManager.Instance.GetController<HomeView>(ControllerViewID.HomeView);
            if (home != null)
            {
                home.SetAsUnconnected();
            }
            // Sent while the socket still says it is open, it asks for a new link: the error
            // popup comes only if that one can't be had.
            if (ConnectionManager.Instance.Connected)
            {
                ManageReboot(States.ConnectedGameServer, false);
                return;
            }
            PromptErrorPopupAndTryAgain();
        }

        /// <summary>
        /// Drops the given steps and does them again; with ConnectedGameServer the link is closed
        /// and opened again, and Home is shown when asked.
        /// </summary>
        public void ManageReboot(States states, bool showHome)
        {
            _states &= ~states;
            if (showHome)
            {
                UIManager.Instance.ShowView(ControllerViewID.HomeView);
            }
            if ((states & States.ConnectedGameServer) != 0)
            {
                ConnectionManager.Instance.Disconnect();
                ConnectToGameServer(_gameServerUrl, _gameServerPort);
            }
            else if (ConnectionManager.Instance.HelloDone)
            {
                _LoadServerDatas();
            }
        }

        /// <summary>
        /// Shows the network error popup; its button connects again. The promise resolves once
        /// the game server has answered hello again.
        /// </summary>
        public Promise PromptErrorPopupAndTryAgain()
        {
            Deferred deferred = new Deferred();
            _tryAgainDeferreds.Add(deferred);
            if (_errorPopupShown)
            {
                return deferred.Promise;
            }
            _errorPopupShown = true;

            UIManager uim = UIManager.Instance;
            LocalizationManager loc = LocalizationManager.Instance;
            MetaPopup popup = uim.GetController<MetaPopup>(ControllerViewID.MetaPopup);
            popup.SetNetworkErrorPopup(loc.GetLocalizedString(NETWORK_ERROR_LOC_ID), () =>
            {
                uim.HideView(popup);
                _errorPopupShown = false;
                ManageReboot(States.ConnectedGameServer, false);
            }, string.Empty, loc.GetLocalizedString(LocalizationManager.PP_TRY_AGAIN));
            uim.ShowView(popup);
            return deferred.Promise;
        }

        private void _ResolveTryAgain()
        {
            Deferred[] deferreds = _tryAgainDeferreds.ToArray();
            _tryAgainDeferreds.Clear();
            for (int i = 0; i < deferreds.Length; ++i)
            {
                deferreds[i].Resolve();
            }
        }

        public void RegisterTimer(ConnectionManager.FuncID funcId)
        {
            _replyTimers[funcId] = Time.realtimeSinceStartup + REPLY_TIMEOUT;
        }

        public void StopTimer(ConnectionManager.FuncID funcId)
        {
            _replyTimers.Remove(funcId);
        }
        #endregion

        #region Maintenance
        /// <summary>
        /// Asks the web services for the planned maintenances; the callback gets the one in
        /// progress (true) or the next one (false), or null when there is none or the request
        /// failed.
        /// </summary>
        public void ManageMaintenance(UnityAction<WSManager.Maintenance, bool> onResult)
        {
            DNAManager dna = DNAManager.Instance;
            WSManager.Instance.GetMaintenanceData(dna.AppId, dna.SessionId, dna.Ticket).Then((WSManager.MaintenancesEntities entities) =>
            {
                _currentMaintenance = null;
                bool inProgress = false;
                long now = (long)(AppCoreDatas.Instance.Date.ToUniversalTime() - new DateTime(1970, 1, 1)).TotalMilliseconds;
                foreach (WSManager.Entity entity in entities.entities)
                {
                    if (entity.obj == null)
                    {
                        continue;
                    }
                    foreach (WSManager.Maintenance maintenance in entity.obj.maintenances)
                    {
                        if (maintenance.endTime <= now)
                        {
                            continue;
                        }
                        bool started = maintenance.startTime <= now;
                        if (_currentMaintenance == null || started || maintenance.startTime < _currentMaintenance.startTime)
                        {
                            _currentMaintenance = maintenance;
                            inProgress = started;
                        }
                    }
                }
                onResult(_currentMaintenance, inProgress);
            }).Fail(() =>
            {
                onResult(null, false);
            });
        }

        /// <summary>
        /// True when a maintenance is planned and its players' notice time is still to come.
        /// </summary>
        public bool ComputeMaintenanceNotifDelay()
        {
            if (_currentMaintenance == null)
            {
                return false;
            }
            long now = (long)(AppCoreDatas.Instance.Date.ToUniversalTime() - new DateTime(1970, 1, 1)).TotalMilliseconds;
            return _currentMaintenance.notifyPlayersTime > now;
        }

        /// <summary>
        /// While the maintenance found last is in progress, the error popup says so.
        /// </summary>
        public void ManageCurrentMaintenancePopup()
        {
            ManageMaintenance((maintenance, inProgress) =>
            {
                if (maintenance == null || !inProgress)
                {
                    return;
                }
                UIManager uim = UIManager.Instance;
                MetaPopup popup = uim.GetController<MetaPopup>(ControllerViewID.MetaPopup);
                LocalizationManager loc = LocalizationManager.Instance;
                popup.SetErrorPopup(loc.GetLocalizedString(LocalizationManager.MAINT_MAINTENANCE_BASE), null, loc.GetLocalizedString(LocalizationManager.MAINT_MAINTENANCE_TITLE));
                uim.ShowView(popup);
            });
        }
        #endregion

        #region Shop
        /// <summary>
        /// Loads what the shop shows, in order: the promos, the store catalogue, the store billing
        /// with its prices, the player's past purchases, the items' images, then the purchases
        /// left pending. Without force, data already loaded is kept.
        /// </summary>
        public Promise ProcessShopDatas(bool force)
        {
            if (!force && (_states & States.ShopDatas) != 0)
            {
                Deferred done = new Deferred();
                done.Resolve();
                return done.Promise;
            }

            _states &= ~States.ShopDatas;
            return ConnectionManager.Instance.GetAllPromos()
                .Then((Promos promos) => ShopManager.Instance.GetShopDatas(promos))
                .Then((ShopManager.ShopTabs tabs) => CheckIAPInit())
                .Then((bool iapReady) =>
                {
                    IAPManager.Instance.SetShopItemsFormattedPrice(ShopManager.Instance.ShopTabsList);
                    ShopManager.Instance.ComputeVIPPassPriceInfos();
                    return WSManager.Instance.GetUserPurchases();
                })
                .Then((WSManager.UserPurchases purchases) =>
                {
                    IAPManager.Instance.UserPurchases = purchases;
                    IAPManager.Instance.ComputeIntroPriceEligibility();
                    return ShopManager.Instance.LoadItemCustomImages();
                })
                .Then(() =>
                {
                    IAPManager.Instance.ProcessWaitingPendingPurchase();
                    _states |= States.ShopDatas;
                });
        }

        /// <summary>
        /// Starts the store billing with the catalogue's products once; the promise resolves
        /// when the store answered with their prices and fails when it could not start.
        /// </summary>
        public Promise<bool> CheckIAPInit()
        {
            if (_iapInitDeferred != null && _iapInitDeferred.State != PromiseState.Rejected)
            {
                return _iapInitDeferred.Promise;
            }
            Deferred<bool> deferred = new Deferred<bool>();
            _iapInitDeferred = deferred;
            IAPManager.Instance.InitPurchasing(ShopManager.Instance.HoustPrimTradesById)
                .Then(() => deferred.Resolve(true))
                .Fail(() => deferred.Reject());
            return deferred.Promise;
        }
        #endregion
    }
}

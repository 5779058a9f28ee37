using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace WelsaRix
{
    /// <summary>
    /// The app's data: the player, the room and its host, the session and the settings the
    /// server sends.
    /// </summary>
    public class AppCoreDatas
    {
        /// <summary>
        /// The best score of the player over all songs, shown on the dancer card.
        /// </summary>
        public class HighScore
        {
            /// <summary>
            /// Id of the song; empty when the player has no score yet.
            /// </summary>
            public string songTitle = string.Empty;

            public int highestScore;
        }

        // The country code that stands for no country (the empty flag).
        private const string NO_COUNTRY = "ZZ";

        private static AppCoreDatas s_instance;

        public static AppCoreDatas Instance
        {
            get
            {
                if (s_instance == null)
                {
                    s_instance = new AppCoreDatas();
                }
                return s_instance;
            }
        }

        // Player
        private string _playerID = string.Empty;
        private string _playerName = string.Empty;
        private int _avatarID;
        private string _flagID = NO_COUNTRY;
        private int _playerLevel;
        private bool _isPlayerVIP;
        private bool _isGPGAllowed;
        private Wallet _playerWallet = new Wallet();
        private CoinRegenParams _coinRegenValue = new CoinRegenParams();
        private List<Highscore> _listHighScore = new List<Highscore>();
        private readonly List<int> _unlockedAvatars = new List<int>();

        // Room
        private bool _isRoomVIP;

        // Server clock: the date last set, and the time elapsed since then.
        private DateTime _date = DateTime.Now;
        private readonly Stopwatch _sinceDateSet = Stopwatch.StartNew();

        private VideoPreviewHandler _videoPreviewHandler;

        #region Settings
        /// <summary>
        /// Sent in hello; the server's reply must carry the same version.
        /// </summary>
        public readonly int connectionProtocolVersion = 1;

        /// <summary>
        /// trackingId of the server category that the first-run tutorial uses.
        /// </summary>
        public readonly string FTUE_CATEGORY_TRACKING_ID = "ftue";

        public readonly int maxStars = GameRule.maxStars;

        /// <summary>
        /// Folder under Resources that holds the flag textures, named by country code.
        /// </summary>
        public readonly string downloadRessourceFolderPathFlags = "Textures/Flags/";

        public readonly string downloadPathFlag128 = "128/";

        /// <summary>
        /// Root of the downloaded content; the download target paths are relative to it.
        /// </summary>
        public string downloadContentPath
        {
            get { return UnityEngine.Application.persistentDataPath + "/"; }
        }

        public string downLoadPathAvatars
        {
            get { return downloadContentPath + AvatarPlayerData.AVATAR_DATA_FOLDER_PATH; }
        }

        public string downloadTempPath
        {
            get { return downloadContentPath + "Temp"; }
        }
        #endregion

        #region Player
        /// <summary>
        /// The dancer card id. It is kept in the player save, so that the next hello asks for the
        /// same dancer card.
        /// </summary>
        public string PlayerID
        {
            get
            {
                DatasManager.PlayerSaveJSON save = _PlayerSave();
                if (save != null && !string.IsNullOrEmpty(save.playerID))
                {
                    return save.playerID;
                }
                return _playerID;
            }
            private set
            {
                _playerID = value;
                DatasManager.PlayerSaveJSON save = _PlayerSave();
                if (save != null && save.playerID != value)
                {
                    save.playerID = value;
                    DatasManager.Instance.SavePlayerInfo();
                }
            }
        }

        public string PlayerName
        {
            get { return _playerName; }
            set
            {
                string playerName = value ?? string.Empty;
                if (_playerName != playerName)
                {
                    _playerName = playerName;
                    _SendEvent(EventSignal.PlayerChanged, null);
                }
            }
        }

        public int AvatarID
        {
            get { return _avatarID; }
            set
            {
                if (_avatarID != value)
                {
                    _avatarID = value;
                    _SendEvent(EventSignal.PlayerChanged, null);
                }
            }
        }

        /// <summary>
        /// The player's country code, shown as a flag; "ZZ" is no country.
        /// </summary>
        public string FlagID
        {
            get { return _flagID; }
            set
            {
                string flagID = string.IsNullOrEmpty(value) ? NO_COUNTRY : value;
                if (_flagID != flagID)
                {
                    _flagID = flagID;
                    _SendEvent(EventSignal.PlayerChanged, null);
                }
            }
        }

        /// <summary>
        /// The player's country for the support page: the flag the player chose.
        /// </summary>
        public string CountryCode
        {
            get { return _flagID; }
        }

        public int PlayerLevel
        {
            get { return _playerLevel; }
            set
            {
                if (_playerLevel != value)
                {
                    _playerLevel = value;
                    _SendEvent(EventSignal.PlayerChanged, null);
                }
            }
        }

        public XpInfo XPInfoValue { get; private set; }

        /// <summary>
        /// The XP state before the last dancer card, where the recap's level bar starts.
        /// </summary>
        public XpInfo PreviousXPInfoValue { get; private set; }

        public int PlayerRank { get; set; }

        public int maxLevel;

        public int AverageScore { get; private set; }

        public int TotalDances { get; private set; }

        public int BiggestGroupDancedIn { get; private set; }

        public int DanceStreak { get; private set; }

        public int KCalBurned { get; set; }

        public List<Highscore> ListHighScore
        {
            get { return _listHighScore; }
        }

        public HighScore highScore { get; private set; } = new HighScore();

        /// <summary>
        /// Number of songs the player has a score on.
        /// </summary>
        public int TotalSongPlayed
        {
            get { return _listHighScore.Count; }
        }

        /// <summary>
        /// Sum of the stars of the player's best score on each song.
        /// </summary>
        public int TotalStars
        {
            get
            {
                int stars = 0;
                for (int i = 0; i < _listHighScore.Count; i++)
                {
                    if (_listHighScore[i] != null)
                    {
                        stars += GameRule.GetStarByScore(_listHighScore[i].score);
                    }
                }
                return stars;
            }
        }

        public List<int> UnlockedAvatars
        {
            get { return _unlockedAvatars; }
        }

        /// <summary>
        /// The songs the player liked. The favourites category of SongData shares this list, so
        /// it is only ever changed in place.
        /// </summary>
        public readonly List<string> favoriteSongIds = new List<string>();

        /// <summary>
        /// Changing it sends PlayerVIPUpdated with the new value.
        /// </summary>
        public bool IsPlayerVIP
        {
            get { return _isPlayerVIP; }
            set
            {
                if (_isPlayerVIP != value)
                {
                    _isPlayerVIP = value;
                    _SendEvent(EventSignal.PlayerVIPUpdated, value);
                }
            }
        }

        public DateTime ExpirationDate { get; private set; } = DateTime.MinValue;

        public bool PayedForGame { get; set; }

        public int NbAdFreePlay { get; set; }

        public bool NoCoinsInShop { get; set; }

        public bool AutoCompensate { get; set; }

        public bool TU6PlayerDetected { get; private set; }

        public bool ghostOn;

        public bool inputFirst;

        public string ABTestingPop { get; set; }

        public string firstPartyUserName;

        public string gameCenterID;

        public string googleID;

        /// <summary>
        /// Whether the player let the app sign in to Google Play Games; kept in the player save.
        /// </summary>
        public bool IsGPGAllowed
        {
            get
            {
                DatasManager.PlayerSaveJSON save = _PlayerSave();
                return save != null ? save.isGPGAllowed : _isGPGAllowed;
            }
            set
            {
                _isGPGAllowed = value;
                DatasManager.PlayerSaveJSON save = _PlayerSave();
                if (save != null && save.isGPGAllowed != value)
                {
                    save.isGPGAllowed = value;
                    DatasManager.Instance.SavePlayerInfo();
                }
            }
        }
        #endregion

        #region Wallet
        public Wallet PlayerWallet
        {
            get { return _playerWallet; }
            set { _playerWallet = value ?? new Wallet(); }
        }

        public int Coins
        {
            get { return _playerWallet.balance; }
            set { _playerWallet.balance = value; }
        }

        /// <summary>
        /// The part of the balance that the server gave (regeneration), not bought.
        /// </summary>
        public int CoinOffered
        {
            get { return _playerWallet.offeredBalance; }
        }

        public CoinRegenParams CoinRegenValue
        {
            get { return _coinRegenValue; }
            set { _coinRegenValue = value ?? new CoinRegenParams(); }
        }

        public int regenCoinGained;

        /// <summary>
        /// The balance is shown against the regeneration cap while it is below the cap.
        /// </summary>
        public bool IsOfferedDisplayed()
        {
            return Coins < _coinRegenValue.regenCoinsCap;
        }
        #endregion

        #region Room
        public long roomNumber;

        public long PendingRoomNumber { get; set; }

        public bool IsPaired
        {
            get { return roomNumber != 0; }
        }

        public bool PlayerIsMaster { get; set; } = true;

        /// <summary>
        /// Changing it sends RoomVIPUpdated with the new value.
        /// </summary>
        public bool IsRoomVIP
        {
            get { return _isRoomVIP; }
            set
            {
                if (_isRoomVIP != value)
                {
                    _isRoomVIP = value;
                    _SendEvent(EventSignal.RoomVIPUpdated, value);
                }
            }
        }

        public int NbPlayerMap { get; set; }

        public string devicePaired;

        public string PlayerColor { get; set; }

        public string MasterName { get; private set; } = string.Empty;

        public int MasterAvatarID { get; private set; }

        public string MasterCountry { get; private set; } = NO_COUNTRY;

        public int MasterLevel { get; private set; }

        public SongStart SongStartValue { get; set; }
        #endregion

        #region Session
        public double ServerTime { get; set; }

        /// <summary>
        /// The server's date: the date last set, moved on by the time elapsed since.
        /// </summary>
        public DateTime Date
        {
            get { return _date + _sinceDateSet.Elapsed; }
            set
            {
                _date = value;
                _sinceDateSet.Restart();
            }
        }

        public string houstonTier { get; private set; } = string.Empty;

        public List<WebViewType> webViewLinks = new List<WebViewType>();

        public string CSTS_Url;

        /// <summary>
        /// The FAQ link, which _ComputeWebViewLinks puts first in webViewLinks.
        /// </summary>
        public WebViewType GetFAQLink
        {
            get
            {
                if (webViewLinks != null && webViewLinks.Count > 0 && webViewLinks[0] != null)
                {
                    return webViewLinks[0];
                }
                return new WebViewType { urlLink = string.Empty };
            }
        }

        public List<string> freeCategoryList = new List<string>();

        public string FTUE_CATEGORY_ID = string.Empty;

        /// <summary>
        /// The video preview shared by the song views, looked up in the scene on first use (it may
        /// be switched off with the expanded cover that holds it).
        /// </summary>
        public VideoPreviewHandler videoPreviewHandler
        {
            get
            {
                if (_videoPreviewHandler == null)
                {
                    _videoPreviewHandler = UnityEngine.Object.FindObjectOfType<VideoPreviewHandler>(true);
                }
                return _videoPreviewHandler;
            }
        }
        #endregion

        #region Setters
        /// <summary>
        /// Copies the dancer card into the player's data and sends PlayerChanged. A null id or
        /// name takes the card's own.
        /// </summary>
        public void SetPlayerInfos(Dancercard dancercard, string id, string name)
        {
            if (dancercard == null)
            {
                return;
            }

            string playerID = string.IsNullOrEmpty(id) ? dancercard._id : id;
            if (!string.IsNullOrEmpty(playerID))
            {
                PlayerID = playerID;
            }
            string playerName = name ?? dancercard.pName;
            if (!string.IsNullOrEmpty(playerName))
            {
                _playerName = playerName;
            }
            _avatarID = dancercard.avatar;
            _flagID = string.IsNullOrEmpty(dancercard.country) ? NO_COUNTRY : dancercard.country;
            _playerLevel = dancercard.globalLevel;

            AverageScore = dancercard.averageScore;
            TotalDances = dancercard.totalDances;
            BiggestGroupDancedIn = dancercard.largestDanceRoom;
            DanceStreak = dancercard.danceStreak;
            KCalBurned = dancercard.kcalBurned;

            _listHighScore = dancercard.highscores ?? new List<Highscore>();
            HighScore best = new HighScore();
            for (int i = 0; i < _listHighScore.Count; i++)
            {
                Highscore score = _listHighScore[i];
                if (score != null && (string.IsNullOrEmpty(best.songTitle) || score.score > best.highestScore))
                {
                    best.songTitle = score.song ?? string.Empty;
                    best.highestScore = score.score;
                }
            }
            highScore = best;

            _unlockedAvatars.Clear();
            if (dancercard.unlockedAvatars != null)
            {
                _unlockedAvatars.AddRange(dancercard.unlockedAvatars);
            }
            // The search filters follow the high scores and the avatars they bring.
            if (SongData.Instance != null)
            {
                SongData.Instance.SetPlayerRewardSong();
            }
            favoriteSongIds.Clear();
            if (dancercard.favorites != null)
            {
                favoriteSongIds.AddRange(dancercard.favorites);
            }

            if (dancercard.xpInfo != null)
            {
                PreviousXPInfoValue = XPInfoValue ?? dancercard.xpInfo;
                XPInfoValue = dancercard.xpInfo;
            }
            if (dancercard.wallet != null)
            {
                PlayerWallet = dancercard.wallet;
            }

            _SendEvent(EventSignal.PlayerChanged, null);
        }

        /// <summary>
        /// Copies the room's host. The caller sends MasterChanged when the host changes.
        /// </summary>
        public void SetMasterInfos(ControllerChange controllerChange)
        {
            if (controllerChange == null)
            {
                return;
            }

            PlayerIsMaster = controllerChange.isController;
            NewController master = controllerChange.newController;
            if (master != null)
            {
                MasterName = master.name ?? string.Empty;
                MasterAvatarID = master.avatar;
                MasterCountry = string.IsNullOrEmpty(master.country) ? NO_COUNTRY : master.country;
                MasterLevel = master.globalLevel;
            }
        }

        public void SetHostonTier(string tier)
        {
            houstonTier = tier == null ? string.Empty : tier.Trim();
        }

        /// <summary>
        /// Sets ExpirationDate from the subscription's end (Unix time in milliseconds: the later of
        /// expiration and renewalDate) and returns whether it is still ahead of Date. No date
        /// means no subscription.
        /// </summary>
        public bool SetExpirationDate(double expiration, long renewalDate)
        {
            double end = Math.Max(expiration, renewalDate);
            if (end <= 0)
            {
                ExpirationDate = DateTime.MinValue;
                return false;
            }

            ExpirationDate = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(end).ToLocalTime();
            return ExpirationDate > Date;
        }

        public void AddFavouriteSong(string songId)
        {
            if (!string.IsNullOrEmpty(songId) && !favoriteSongIds.Contains(songId))
            {
                favoriteSongIds.Add(songId);
            }
        }

        public void RemoveFavoriteSong(string songId)
        {
            favoriteSongIds.Remove(songId);
        }
        #endregion

        private static DatasManager.PlayerSaveJSON _PlayerSave()
        {
            DatasManager datas = DatasManager.Instance;
            return datas != null ? datas.playerSaveJson : null;
        }

        private static void _SendEvent(EventSignal signal, object arg)
        {
            EventManager eventManager = EventManager.Instance;
            if (eventManager != null)
            {
                eventManager.SendEvent(signal, arg);
            }
        }
    }
}

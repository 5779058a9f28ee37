/*
 * Declares plain data classes for messages exchanged with the server, from the hello and dancer
 * card payloads through room, song, score, purchase and coin-regeneration messages. The classes
 * hold only public fields and have no logic. A reflection-based JSON reader such as JsonUtility
 * matches field names to keys exactly, so names like _id or __intid must match the payload as
 * written. Most classes are marked [Serializable], which Unity's serializer and JsonUtility need
 * before they will fill a nested field of that type. MessageData, NoData, ConnectedFrom,
 * SongStart, LevelPlayerComparaison, Images, IngameMessageData, IngameMessages and CheatCoinRegen
 * are not marked.
 */
using System;
using System.Collections.Generic;

namespace WelsaRix
{
	/// <summary>
	/// Keeps the payload as unparsed JSON text beside its MessageType, so the class to parse it
	/// into can be chosen from type.
	/// </summary>
	public class MessageData
	{
		public MessageType type;

		public string json;
	}

	[Serializable]
	public class ConnectedInfo
	{
		public bool result;
	}

	/// <summary>
	/// Has no fields, so an instance carries no payload data.
	/// </summary>
	public class NoData
	{
	}

	[Serializable]
	public class SyncData
	{
		public long o;

		public int r;

		public int t;

		public int d;
	}

	[Serializable]
	public class Sync
	{
		public SyncData sync;
	}

	[Serializable]
	public class Horoscope
	{
		public int total;

		public string name;
	}

	[Serializable]
	public class Highscore
	{
		public int score;

		public string song;

		public int level;

		public int prevXPLevel;

		public int nextXPLevel;

		public double completed;

		public int xp;

		/// <summary>
		/// Differs from prevXPLevel only in case, so the two map to separate keys. Being nullable,
		/// it stays null when its key is absent.
		/// </summary>
		public int? prevXpLevel;
	}

	[Serializable]
	public class ChallengesStats
	{
		public int victories;

		public int defeats;
	}

	[Serializable]
	public class Challenges
	{
		/// <summary>
		/// Elements are untyped object; nothing in this class fixes their shape.
		/// </summary>
		public List<object> active;

		public List<object> completed;

		public int totalRecieved;
	}

	[Serializable]
	public class Wallet
	{
		public int balance;

		public int offeredBalance;

		public int purchasedBalance;
	}

	[Serializable]
	public class CompensationInfo
	{
		public long execution;

		public int purchasedJD16Bundle;

		public int songsUnlocked;

		public int avatarsUnlocked;

		public int notEligible;

		public int songsLevel5orAbove;
	}

	public class ConnectedFrom
	{
		public int EU;
	}

	[Serializable]
	public class Dancercard
	{
		public string publicID;

		public string session;

		public string pName;

		public int avatar;

		public int averageScore;

		public int largestDanceRoom;

		public int totalDances;

		public int danceStreak;

		public int kcalBurned;

		public ChallengesStats challengesStats;

		public string country;

		public int globalLevel;

		/// <summary>
		/// The collections and canUseCoins have initializers. An instance built through its
		/// constructor therefore starts with empty lists and canUseCoins true when the payload
		/// omits them.
		/// </summary>
		public List<Highscore> highscores = new List<Highscore>();

		public List<object> friends = new List<object>();

		public List<string> unlockedSongs = new List<string>();

		public List<int> unlockedAvatars = new List<int>();

		public List<string> favorites = new List<string>();

		public bool canUseCoins = true;

		public string _id;

		public XpInfo xpInfo;

		/// <summary>
		/// Unity's serializer and JsonUtility do not handle Dictionary fields, so with them this
		/// stays as initialized.
		/// </summary>
		public Dictionary<string, long> seenPopup = new Dictionary<string, long>();

		/// <summary>
		/// expiration and renewalDate use the same types, double and long, as in PurchaseValid, so
		/// values copy across without conversion.
		/// </summary>
		public double expiration;

		public long renewalDate;

		public bool isPlayerVip;

		public Challenges challenges;

		public bool payedForGame;

		public Wallet wallet;

		public string ftueDatas;

		public string lastScreen;

		public string satellite;

		public string lang;

		public string vendor;

		public int paysForRoom;

		/// <summary>
		/// ConnectedFrom lacks [Serializable], so Unity's serializer leaves this field unfilled.
		/// </summary>
		public ConnectedFrom connectedFrom;

		/// <summary>
		/// An int millisecond count tops out at 2147483647 ms, about 24.8 days.
		/// </summary>
		public int nextRegenInMillisecond;

		public int regenCoinsGained;

		public bool autoCompensate;

		/// <summary>
		/// The field type here is CoinRegenParams; the CoinRegen class is a separate message with
		/// its own wallet and amount.
		/// </summary>
		public CoinRegenParams coinRegen;

		public int nbAdFreePlay;

		public string dnaData;

		public bool ghostOn;

		public bool inputFirst;
	}

	[Serializable]
	public class XpInfo
	{
		public int globalXP;

		public int preXPlevel;

		public int nextXPlevel;

		public float completed;
	}

	[Serializable]
	public class ScoringParams
	{
		public bool scalingEnabled;

		public bool clampingEnabled;

		public int clampValue;

		public int thdScaling;

		public int slidingWindowsLength;

		public bool autoAdjust;
	}

	[Serializable]
	public class Hello
	{
		public double serverTime;

		public Dancercard dancercard;

		public string imageMessagesURL;

		public string creditsURL;

		public string licensesURL;

		public string tier;

		public string geoLocation;

		public string ip;

		public string lang;

		public bool debug;

		public ScoringParams scoringParams;

		public int protocolVersion;

		public string cdn;

		public string chromecastAppID;

		public string houston;

		public List<object> songsToFilter;

		public string api;

		public bool unlockableSongsAvailable;

		public string _id;

		public List<string> routes;
	}

	[Serializable]
	public class RootDancercard
	{
		public Dancercard dancercard;

		public CompensationInfo compensationInfo;
	}

	[Serializable]
	public class SuggestedRoom
	{
		public int room;
	}

	[Serializable]
	public class RoomController
	{
		public long catalogVersion;

		public string __intid;

		public string err;
	}

	[Serializable]
	public class PlayerJoined
	{
		public bool inProgress;

		/// <summary>
		/// Same type, long, as lastRoomNumber in PlayerSaveJSON.
		/// </summary>
		public long roomID;

		public bool trialMode;

		public string controller;

		public string controllerName;

		public int controllerAvatar;

		public int controllerGlobalLevel;

		public string controllerCountry;

		public bool isController;

		public string song;

		public bool isPlayingAd;

		public bool isPlayingTutorial;

		public string lastScreen;

		public bool isRoomVip;

		public bool isPlayerVip;

		public int numberOfPlayersInRoom;

		public SecondScreenInfo secondScreenInfo;
	}

	[Serializable]
	public class SecondScreenInfo
	{
		public Browser browser;

		public Engine engine;

		public OS os;

		public Device device;

		public CPU cpu;
	}

	[Serializable]
	public class Browser
	{
		public string name;

		/// <summary>
		/// Browser.version is long, while Engine and OS use int. All of them hold whole numbers
		/// only, so a dotted version string has no field to land in.
		/// </summary>
		public long version;

		public int major;
	}

	[Serializable]
	public class Engine
	{
		public string name;

		public int version;
	}

	[Serializable]
	public class OS
	{
		public string name;

		public int version;
	}

	[Serializable]
	public class Device
	{
		public string model;
	}

	[Serializable]
	public class CPU
	{
		public string architecture;
	}

	[Serializable]
	public class OtherPlayer
	{
		public bool isRoomVip;

		public bool otherPlayerVip;
	}

	[Serializable]
	public class NewController
	{
		public string name;

		public int avatar;

		public string country;

		public int globalLevel;
	}

	[Serializable]
	public class ControllerChange
	{
		public NewController newController;

		public bool isController;
	}

	[Serializable]
	public class PlayerKicked
	{
		public bool roomClosed;

		public bool isRoomVip;

		public bool isPlayerVip;
	}

	[Serializable]
	public class NavRest
	{
		public string song;

		public string category;

		public string sender;
	}

	[Serializable]
	public class CoachSelected
	{
		public int coach;

		public string player;
	}

	[Serializable]
	public class PreviewVideo
	{
		public string url;

		public string cookie;

		public string song;
	}

	[Serializable]
	public class SongSelected
	{
		public string song;

		public string sender;

		public bool songUnlocked;
	}

	/// <summary>
	/// Not [Serializable], unlike the message classes around it; songStart and
	/// serverTimeWhenSongStarted are both long.
	/// </summary>
	public class SongStart
	{
		public long songStart;

		public string songName;

		public int songNr;

		public int coachNbr;

		public int videoDelay;

		public bool reportScore;

		public int inRoomCounter;

		public string racetrackColor;

		public int scoreWhenLeftRoom;

		public long serverTimeWhenSongStarted;
	}

	[Serializable]
	public class Start
	{
		public int level;

		public int xp;

		public int startBracket;

		public int endBracket;
	}

	/// <summary>
	/// Same fields as Start; Xp pairs one of each with xpGain and a reason.
	/// </summary>
	[Serializable]
	public class End
	{
		public int level;

		public int xp;

		public int startBracket;

		public int endBracket;
	}

	[Serializable]
	public class Xp
	{
		public string reason;

		public Start start;

		public End end;

		public int xpGain;
	}

	[Serializable]
	public class Score
	{
		public int scaledScore;

		public int rank;

		public int nbPlayers;

		/// <summary>
		/// A list, so one score can carry several Xp entries, each with its own reason.
		/// </summary>
		public List<Xp> xp;
	}

	[Serializable]
	public class Panels
	{
		public Score score;
	}

	[Serializable]
	public class Reward
	{
		public string reason;

		public string type;

		public int value;

		public int songLevel;
	}

	/// <summary>
	/// Not [Serializable]. Its bracket fields share names with XpDetails, but playerCompletion is
	/// int where XpDetails.completed is float, so copying needs a cast.
	/// </summary>
	public class LevelPlayerComparaison
	{
		public int playerLevel;

		public int playerCompletion;

		public int levelStartBracket;

		public int levelEndBracket;
	}

	[Serializable]
	public class XpDetails
	{
		public int levelStartBracket;

		public int levelEndBracket;

		public float completed;

		public int globalLevel;

		public int globalLevelGain;

		public Panels panels;

		public List<Reward> rewards;

		public int maxLevel;

		public string __intid;
	}

	[Serializable]
	public class Player
	{
		public string name;

		/// <summary>
		/// avatar is object here, while Dancercard and NewController use int.
		/// </summary>
		public object avatar;

		public int scaledScore;

		public string publicID;

		public int globalLevel;

		public string country;
	}

	[Serializable]
	public class SongEnd
	{
		public XpDetails xpDetails;

		public int scoreIndex;
	}

	[Serializable]
	public class RacetrackColorUpdated
	{
		public string color;
	}

	[Serializable]
	public class SongsPrice
	{
		public int songsPrice;
	}

	[Serializable]
	public class Categories
	{
		public int promo_id;
	}

	/// <summary>
	/// Same single field as Categories; Promo holds one PromosData, Promos a list of them.
	/// </summary>
	[Serializable]
	public class PromosData
	{
		public int promo_id;
	}

	[Serializable]
	public class Promo
	{
		public PromosData data;
	}

	[Serializable]
	public class Promos
	{
		public List<PromosData> data;
	}

	[Serializable]
	public class VirtualPurchase
	{
		/// <summary>
		/// balance, spentOffered and spentPurchased come as separate ints; Wallet has the matching
		/// balance, offeredBalance and purchasedBalance fields.
		/// </summary>
		public int balance;

		public string err;

		public int spentOffered;

		public int spentPurchased;

		public List<int> unlockedAvatars;

		public bool purchaseValid;
	}

	[Serializable]
	public class PurchaseValid
	{
		public string product;

		public double expiration;

		public long renewalDate;

		public int balance;

		public string __intid;

		public string status;
	}

	[Serializable]
	public class PurchaseInvalid
	{
		public string product;

		public string err;

		public string __intid;

		public string status;
	}

	[Serializable]
	public class CoinRegen
	{
		public Wallet wallet;

		public int amount;

		public int nextRegenInMillisecond;

		public bool updated;
	}

	[Serializable]
	public class CoinRegenParams
	{
		public int regenCoinsCap;

		/// <summary>
		/// regenTickFrequency is long, while nextRegenInMillisecond stays int as in Dancercard and
		/// CoinRegen.
		/// </summary>
		public long regenTickFrequency;

		public int regenTickAmount;

		public int nextRegenInMillisecond;
	}

	[Serializable]
	public class Country
	{
		public string tier;

		public string country;
	}

	[Serializable]
	public class WebViewType
	{
		public string urlLink;

		public string urlName;

		public int urlLocID;
	}

	/// <summary>
	/// Images, IngameMessageData and IngameMessages lack [Serializable], so under Unity's
	/// serializer the nested images and data lists are not filled.
	/// </summary>
	public class Images
	{
		public int width;

		public int height;

		public string adminUrl;

		public string publicUrl;
	}

	public class IngameMessageData
	{
		public string id;

		public string name;

		public int weight;

		public string deepLink;

		public string messageType;

		public List<Images> images;

		public string text;

		public bool forced;
	}

	public class IngameMessages
	{
		public List<IngameMessageData> data;
	}

	[Serializable]
	public class Populations
	{
		public string name;
	}

	[Serializable]
	public class Population
	{
		/// <summary>
		/// Starts as an empty list, so a payload without populations yields no entries rather than
		/// null when the object is built through its constructor.
		/// </summary>
		public List<Populations> populations = new List<Populations>();
	}

	[Serializable]
	public class VideoDelay
	{
		public int delay;
	}

	[Serializable]
	public class BufferStartEnd
	{
		public long ts;
	}

	public class CheatCoinRegen
	{
		public int regenTime;
	}
}

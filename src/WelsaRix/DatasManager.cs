/*
 * Saves and loads game state as JSON files under Unity's persistentDataPath using JsonUtility.
 * Init, on the first instance only, sets BASE_PATH and loads the player file. BASE_PATH must be
 * set before any other load or save, because each path is built by string concatenation from it.
 * Loads go through _Deserialize, which registers the loaded object in datasToSave; OnAppQuit
 * writes every registered object back, so edits made to a loaded container reach disk at quit even
 * without an explicit save call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace WelsaRix
{
	public class DatasManager : Manager
	{
		[Serializable]
		public class SaveDatasContainer
		{
			public List<SaveDatas> saveDatas = new List<SaveDatas>();
		}

		[Serializable]
		public class SaveDatas
		{
			/// <summary>
			/// Holds the live object, so OnAppQuit writes its state at quit time, not its state
			/// when it was loaded.
			/// </summary>
			public object objectToSave;

			public string fileName;

			public string folderPath;
		}

		[Serializable]
		public class SongSaveJSON
		{
			public List<SongSave> songSaveList = new List<SongSave>();
		}

		[Serializable]
		public class SongSave
		{
			public string IDSong = string.Empty;

			public long version;

			public bool bigCoverOnDevice;
		}

		[Serializable]
		public class AvatarSaveJSON
		{
			public List<AvatarSave> avatarSave = new List<AvatarSave>();
		}

		[Serializable]
		public class AvatarSave
		{
			public string IDAvatar = string.Empty;
		}

		[Serializable]
		public class TrackingInfo
		{
			/// <summary>
			/// A fresh tracking file starts with the enum name as text and a session count of 1.
			/// </summary>
			public string profileOrigin = DNAManager.LoginType.SilentLogin.ToString();

			public int sessionNb = 1;

			public int playerMapNb;

			public int globalPlayTime;

			public int globalDanceTime;

			public int prevNbLTD;

			public int searchCountLTD;

			public int moneySpentLTD;

			public int totPurchasesLTD;

			public int totStoreVisitsLTD;

			public int storeTimeSpentLTD;

			public int conNbAttemptsLTD;

			public int conNbAttemptsFailedLTD;

			public int adCounter;

			public List<string> playedSongs;

			public long dateConsecutiveDay;

			public int consecutiveDay;
		}

		[Serializable]
		public class PlayerSaveJSON
		{
			public string playerID;

			public string prefsScreenID;

			public long lastRoomNumber;

			public bool hasPermissionBeenDenied;

			public bool isGPGAllowed;

			public int sessionCountRateUsPP;

			public List<string> displayedStartupMessageID = new List<string>();

			public List<int> ShouldAskPermission = new List<int>();

			public List<string> playersWithPopulation = new List<string>();

			public List<LastDancePlayed> lastDancesPlayed = new List<LastDancePlayed>();

			public double timeSpanDaysSeenPopupIntroPricePP = -1.0;

			/// <summary>
			/// Linear search over the list, so each call costs time in proportion to the number of
			/// saved ids.
			/// </summary>
			public bool IsPlayerGotPopulation(string playerID)
			{
				return playersWithPopulation.IndexOf(playerID) != -1;
			}

			/// <summary>
			/// Appends without checking for an existing entry, then writes the whole player file at
			/// once through DatasManager.Instance, which must already be set.
			/// </summary>
			public void SavePlayerIDGotPopulation(string playerID)
			{
				playersWithPopulation.Add(playerID);
				DatasManager.Instance.SavePlayerInfo();
			}
		}

		[Serializable]
		public class FTUEViewSaveJSON
		{
			public string ftueViewName = string.Empty;

			public int trigCount;
		}

		[Serializable]
		public class FTUEStateValue
		{
			public string state;

			public string val;
		}

		[Serializable]
		public class FTUESaveJSON
		{
			public List<FTUEViewSaveJSON> viewSaves = new List<FTUEViewSaveJSON>();

			public List<FTUEStateValue> states = new List<FTUEStateValue>();

			/// <summary>
			/// NonSerialized keeps this dictionary out of the JSON, so its contents are never
			/// written to FtueState.json.
			/// </summary>
			[NonSerialized]
			public Dictionary<ControllerView.Manager.FTUECustomState, string> ftueCustomValuesDic = new Dictionary<ControllerView.Manager.FTUECustomState, string>();
		}

		public const string GAME_DATAS_FOLDER = "GameDatas/";

		private static DatasManager s_instance;

		/// <summary>
		/// Grows by one entry per managed load; nothing here removes entries.
		/// </summary>
		private DatasManager.SaveDatasContainer datasToSave = new DatasManager.SaveDatasContainer();

		public string BASE_PATH = string.Empty;

		public SongSaveJSON songSaveContainer;

		public const string SONG_SAVE_DATAS = "SongSave.json";

		public AvatarSaveJSON avatarSaveContainer;

		public const string AVATAR_SAVE_DATAS = "AvatarSave.json";

		public const string TRACKING_INFO_FOLDER = "Tracking/";

		public const string TRACKING_INFO_DATAS = "TrackingInfo.json";

		private float _dnaLastDCUpdateTime;

		private const float _dnaDCUpdateDelay = 180f;

		public const string PLAYER_INFO_DATAS = "PlayerInfo.json";

		public PlayerSaveJSON playerSaveJson;

		public const string FTUE_STATE_DATAS = "FtueState.json";

		public static DatasManager Instance
		{
			get
			{
				return s_instance;
			}
		}

		/// <summary>
		/// Later instances do nothing, leaving their BASE_PATH empty.
		/// </summary>
		public override void Init()
		{
			if (!(s_instance != null))
			{
				s_instance = this;
				BASE_PATH = UnityEngine.Application.persistentDataPath + "/";
				LoadPlayerInfo();
			}
		}

		public void LoadSongSave()
		{
			// Replaces songSaveContainer with a new object on each call, and each call also
			// registers that new object for writing at quit.
			songSaveContainer = _Deserialize<SongSaveJSON>("GameDatas/", "SongSave.json");
		}

		public void SaveSongDatas()
		{
			if (songSaveContainer != null)
			{
				_Serialize(songSaveContainer, "GameDatas/", "SongSave.json");
			}
		}

		public void LoadAvatarSave()
		{
			avatarSaveContainer = _Deserialize<AvatarSaveJSON>("GameDatas/", "AvatarSave.json");
		}

		public void SaveAvatarDatas()
		{
			if (avatarSaveContainer != null)
			{
				_Serialize(avatarSaveContainer, "GameDatas/", "AvatarSave.json");
			}
		}

		public TrackingInfo LoadTracking()
		{
			return _Deserialize<TrackingInfo>("Tracking/", "TrackingInfo.json");
		}

		public void SaveTrackingInfo(TrackingInfo trackingInfo)
		{
			if (trackingInfo != null)
			{
				_Serialize(trackingInfo, "Tracking/", "TrackingInfo.json");
			}
		}

		public void LoadPlayerInfo()
		{
			playerSaveJson = _Deserialize<PlayerSaveJSON>("GameDatas/", "PlayerInfo.json");
			// playerSaveJson is never null here because _Deserialize falls back to a new object.
			// On a fresh file playerID is null and the log shows an empty id.
			UnityEngine.Debug.Log("<color=blue>Loaded player Id: " + playerSaveJson.playerID + "</color>");
		}

		public void SavePlayerInfo()
		{
			if (playerSaveJson != null)
			{
				_Serialize(playerSaveJson, "GameDatas/", "PlayerInfo.json");
			}
		}

		public FTUESaveJSON DEBUG_LoadFTUEState()
		{
			// manageStore is false, so this state is not rewritten by OnAppQuit and only changes
			// on disk through DEBUG_SaveFTUEState.
			return _Deserialize<FTUESaveJSON>("GameDatas/", "FtueState.json", false);
		}

		public void DEBUG_SaveFTUEState(FTUESaveJSON ftueSave)
		{
			_Serialize(ftueSave, "GameDatas/", "FtueState.json");
		}

		/// <summary>
		/// A missing, unreadable or unparsable file gives a new T. For a missing file that default is
		/// written to disk right away; an existing file that fails to load is left untouched and the
		/// default is not stored. With manageStore, each call appends another entry for OnAppQuit, so
		/// repeated loads register the file again.
		/// </summary>
		private T _Deserialize<T>(string folderName, string fileName, bool manageStore = true) where T : new()
		{
			string filePath = BASE_PATH + folderName + fileName;
			T val = default(T);
			bool fileExists = File.Exists(filePath);
			if (fileExists)
			{
				string json = _ReadTextFile(filePath);
				try
				{
					val = JsonUtility.FromJson<T>(json);
				}
				catch (Exception ex)
				{
					UnityEngine.Debug.LogError("DatasManager: Exception " + ex);
				}
			}
			if (val == null)
			{
				val = new T();
				if (fileExists)
				{
					return val;
				}
				// Writes the default so the file exists on the next launch.
				_Serialize(val, folderName, fileName);
			}
			if (manageStore)
			{
				_StoreDatas(val, folderName, fileName);
			}
			return val;
		}

		private void _Serialize(object obj, string folderName, string fileName)
		{
			// Compact single-line JSON, not indented.
			bool prettyPrint = false;
			string json = JsonUtility.ToJson(obj, prettyPrint);
			_Serialize(json, folderName, fileName);
		}

		private void _Serialize(string json, string folderName, string fileName)
		{
			// File.Exists is false for a directory, so CreateDirectory runs on every write that
			// has a folder; it does nothing when the folder already exists.
			if (!string.IsNullOrEmpty(folderName) && !File.Exists(BASE_PATH + folderName))
			{
				Directory.CreateDirectory(BASE_PATH + folderName);
			}
			// With BASE_PATH ending in "/" and folders like "GameDatas/", this gives
			// persistentDataPath + "/GameDatas/SongSave.json".
			string fileNameFullPath = BASE_PATH + folderName + fileName;
			_WriteTextFile(fileNameFullPath, json);
		}

		private void _StoreDatas(object objectToSave, string folderPath, string fileName)
		{
			SaveDatas item = new SaveDatas
			{
				objectToSave = objectToSave,
				folderPath = folderPath,
				fileName = fileName
			};
			datasToSave.saveDatas.Add(item);
		}

		/// <summary>
		/// Writes in registration order. When the same file was loaded twice, both objects are
		/// written and the later-loaded one wins because it is written last.
		/// </summary>
		public override void OnAppQuit()
		{
			List<SaveDatas> saveDatas = datasToSave.saveDatas;
			for (int i = 0; i < datasToSave.saveDatas.Count; i++)
			{
				SaveDatas saveData = saveDatas[i];
				_Serialize(saveData.objectToSave, saveData.folderPath, saveData.fileName);
			}
		}

		/// <summary>
		/// Returns null for a missing file or for a read error, which is logged.
		/// </summary>
		private string _ReadTextFile(string fileNameFullPath)
		{
			if (File.Exists(fileNameFullPath))
			{
				try
				{
					UnityEngine.Debug.Log("<color=yellow>Reading Text File: " + fileNameFullPath + "</color>");
					string text = null;
					using (FileStream stream = new FileStream(fileNameFullPath, FileMode.Open, FileAccess.Read))
					{
						using (StreamReader streamReader = new StreamReader(stream))
						{
							text = streamReader.ReadToEnd();
							streamReader.Close();
						}
						stream.Close();
					}
					return text;
				}
				catch (Exception ex)
				{
					UnityEngine.Debug.LogError(ex);
					return null;
				}
			}
			return null;
		}

		private void _WriteTextFile(string fileNameFullPath, string text)
		{
			try
			{
				// FileMode.Create replaces any existing file. Errors are logged and swallowed, so
				// callers cannot tell that a save failed.
				using (FileStream stream = new FileStream(fileNameFullPath, FileMode.Create, FileAccess.Write))
				{
					using (StreamWriter streamWriter = new StreamWriter(stream))
					{
						streamWriter.Write(text);
						streamWriter.Close();
					}
					stream.Close();
				}
			}
			catch (Exception ex)
			{
				UnityEngine.Debug.LogError(ex);
			}
		}
	}
}

/*
 * Downloads avatar images and records which ones are present. InitAvatarPlayerDatas loads the
 * avatar save and creates the download folder, then fetches an index JSON mapping avatar ids to
 * URLs; each id missing from the save is downloaded, retried once on failure, and on success added
 * to the save and announced with an AvatarDownloaded event. The Load methods hand files already in
 * the download folder to ResourceManager. Init must run first so Instance is set.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using uPromise;
using UnityEngine.Events;
using UnityEngine.UI;

namespace WelsaRix
{
    public class AvatarPlayerData : Manager
    {

        public const string AVATAR_DATA_FOLDER_PATH = "AvatarData/";
        private const string AVATAR_JSON = "AvatarInfo.json";
        private const string FILE_EXTENSION = ".png";
        private Dictionary<string, string> _avatarsUrlById;
        private int _nbAvatarsToDownload;
        private HashSet<string> _retriedAvatarIds = new HashSet<string>();

        private static AvatarPlayerData s_instance;

        public static AvatarPlayerData Instance
        {
            get { return s_instance; }
        }

        public override void Init()
        {
            if (s_instance != null)
                return;

            s_instance = this;
        }

        public Promise InitAvatarPlayerDatas(string basepath)
        {
            // Loaded here because _IsNewAvatar reads the save once the index arrives.
            DatasManager.Instance.LoadAvatarSave();
            FileManager.CreateDirectory(AppCoreDatas.Instance.downLoadPathAvatars);
            return _DownloadAvatars(basepath);
        }

        private Promise _DownloadAvatars(string basePath)
        {
            // The returned promise is tied to this index download, not to the image downloads that
            // follow through _OnDownload.
            Deferred dmDefered = AppCoreManager.Instance.CreatePromise(10f, "avatarJson");
            string avatarURL = basePath + "avatars";

            DownloadManager.Instance.Download(new DownloadFileData(avatarURL, AVATAR_JSON, -1, AVATAR_JSON,
                ContentType.Avatar, delegate (object arg)
                {
                    AppCoreManager.Instance.ResolvePromise(dmDefered, "avatarJson", delegate ()
                    {
                        string avData = DownloadContentManager.Instance.LoadResource(AVATAR_JSON);
                        _avatarsUrlById = JsonConvert.DeserializeObject<Dictionary<string, string>>(avData);
                        // If the index deserialises to null, this call does nothing.
                        _DownloadAllAvatars();
                    });
                }));

            return dmDefered.Promise;
        }

        private void _DownloadAllAvatars()
        {
            if (_avatarsUrlById == null)
                return;

            foreach (KeyValuePair<string, string> avatar in _avatarsUrlById)
            {
                string avatarId = avatar.Key;

                if (_IsNewAvatar(avatarId))
                {
                    // Counts the downloads still pending. It goes back down when a download
                    // reaches End or fails again after its retry.
                    _nbAvatarsToDownload++;
                    _DownloadAvatar(avatarId, avatar.Value);
                }
            }
        }

        /// <summary>
        /// Retry path: it needs the URL still in _avatarsUrlById, which is why _OnDownload drops
        /// the map only once the pending count reaches zero.
        /// </summary>
        private void _DownloadAvatar(string id)
        {
            string url = _avatarsUrlById[id];
            _DownloadAvatar(id, url);
        }

        private void _DownloadAvatar(string id, string url)
        {
            // Saved as AvatarData/<id>.png, the same relative path the Load methods build.
            DownloadFileData dfd = new DownloadFileData(url, id, -1, AVATAR_DATA_FOLDER_PATH + id + FILE_EXTENSION, ContentType.Avatar, _OnDownload);
            DownloadManager.Instance.DownloadFileWithPriority(dfd);
        }

        /// <summary>
        /// An id counts as new when no saved entry has a matching IDAvatar.
        /// </summary>
        private bool _IsNewAvatar(string id)
        {
            List<DatasManager.AvatarSave> avatarSaveList = DatasManager.Instance.avatarSaveContainer.avatarSave;

            for (int i = 0; i < avatarSaveList.Count; ++i)
            {
                if (avatarSaveList[i].IDAvatar == id)
                    return false;
            }

            return true;
        }

        private void _OnDownload(object obj)
        {
            DownloadStateData sd = obj as DownloadStateData;

            // Any state other than End retries the same id once. The retry looks the URL up again in
            // _avatarsUrlById. A second failure leaves the id unsaved, so a later init fetches it again.
            if (sd.state != DownloadState.End && _retriedAvatarIds.Add(sd.Id))
            {
                _DownloadAvatar(sd.Id);
                return;
            }

            // Clearing the retry mark lets the same id be retried once again on a later init.
            _retriedAvatarIds.Remove(sd.Id);
            _nbAvatarsToDownload--;
            if (_nbAvatarsToDownload == 0)
            {
                _avatarsUrlById.Clear();
                _avatarsUrlById = null;
            }

            // A second failure is counted above but not saved.
            if (sd.state != DownloadState.End)
            {
                return;
            }

            // set avatar save
            DatasManager.AvatarSave avatar = new DatasManager.AvatarSave();
            avatar.IDAvatar = sd.Id;
            DatasManager.Instance.avatarSaveContainer.avatarSave.Add(avatar);
            DatasManager.Instance.SaveAvatarDatas();

            EventManager.Instance.SendEvent(EventSignal.AvatarDownloaded, sd.Id);
        }

        /// <summary>
        /// Returns the relative resource path when the file exists in the download folder, or null
        /// without loading anything; fileName has no extension here, unlike AvatarExistInFolder.
        /// </summary>
        public string LoadAvatarAsync(string fileName, RawImage rawImage)
        {
            if (AvatarExistInFolder(fileName + FILE_EXTENSION))
            {
                string resourcePath = AVATAR_DATA_FOLDER_PATH + fileName + FILE_EXTENSION;

                ResourceManager.Instance.LoadTextureAsync(ResourceManager.avatarGroupId, resourcePath, rawImage);
                return resourcePath;
            }

            return null;
        }

        /// <summary>
        /// Same check and path as the RawImage overload, but the texture goes to onComplete.
        /// </summary>
        public string LoadAvatarAsync(string fileName, UnityAction<Texture2D> onComplete)
        {
            if (AvatarExistInFolder(fileName + FILE_EXTENSION))
            {
                string resourcePath = AVATAR_DATA_FOLDER_PATH + fileName + FILE_EXTENSION;

                ResourceManager.Instance.LoadTextureAsync(ResourceManager.avatarGroupId, resourcePath, onComplete);
                return resourcePath;
            }

            return null;
        }

        /// <summary>
        /// Expects the name with its extension, relative to the avatar download folder.
        /// </summary>
        public bool AvatarExistInFolder(string fileName)
        {
            return File.Exists(AppCoreDatas.Instance.downLoadPathAvatars + fileName);
        }

        /// <summary>
        /// Returns the song's first avatar, or -1 with an error log when the song is unknown or
        /// lists no avatars.
        /// </summary>
        public int GetAvatarFromSongID(string songID)
        {
            SongInfo song = SongData.Instance.GetSong(songID);

            if (song != null && song.avatars != null && song.avatars.Length > 0)
            {
                return song.avatars[0];
            }

            Debug.LogError("Avatar not found for song ID : " + songID);
            return -1;
        }
    }
}

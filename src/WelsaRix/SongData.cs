/*
 * Loads the game's song catalog and keeps it indexed for lookups. InitSongData chains four steps
 * in order: the saved-song data load, the song price request, the category request and a download
 * of the published song list. The categories are indexed and sorted first. The song list is then
 * parsed, each song gets its category ids, and bundles and big covers are queued for songs that
 * are new, outdated or missing a cover. Download callbacks record each finished song or cover in
 * DatasManager's save list and persist it, and later catalog loads compare against that list.
 * Free-song checks, favorites and filter values read the shared AppCoreDatas lists, so they depend
 * on categories and songs having been loaded.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Localization;

using uPromise;
using Random = UnityEngine.Random;

//classes to read downloaded json files
namespace WelsaRix {
    [Serializable]
    public class SongCategory : IEquatable<SongCategory> {
        public string id;
        /// <summary>
        /// Sort key for the category list, in ascending order; the local favorites category uses -1
        /// so it sorts ahead of server categories with higher positions.
        /// </summary>
        public float pos;
        /// <summary>
        /// Song ids in this category; for the favorites category this starts as the same list
        /// object as AppCoreDatas.favoriteSongIds.
        /// </summary>
        public List<string> songs;
        //properties not in the deserialized json below :
        public string name;
        /// <summary>
        /// Any song listed in a category with this flag counts as free in IsSongFree, for players
        /// who are not VIP.
        /// </summary>
        public bool freeToPlay;
        public string trackingId; //used to get the ftue category id
        public bool Equals(SongCategory other) {
            return id == other.id;
        }
    }
    [Serializable]
    public class SongCategories {
        /// <summary>
        /// The JSON shape read through these wrappers is {"rootCategories":{"data":[...]}}.
        /// </summary>
        public List<SongCategory> data;
    }
    [Serializable]
    public class RootSongCategories { //it seems we need the "rootCategories" to be separated from the list of categories
        public SongCategories rootCategories;
    }

    [Serializable]
    public class SongInfo {
        /// <summary>
        /// SetPlayerRewardSong overwrites this for every parsed song after each catalog load, from
        /// the player's high scores.
        /// </summary>
        public FilterValueType filterValue = FilterValueType.Never_Played;

        public string id;
        public int duration;
        public string artist;

        public int[] avatars;
        public string[] credits;
        public int coaches;

        /// <summary>
        /// Compared with the saved version in _IsNewSong; a higher server version queues a fresh
        /// download.
        /// </summary>
        public long version;
        public string name;
        /// <summary>
        /// Server folder of the song: the bundle comes from base + "/bundle.zip" and the big cover
        /// from base + "/assets/app/&lt;lowercased id&gt;_cover.jpg".
        /// </summary>
        public string @base;

        public string app_avatars;
        /// <summary>
        /// _SetSongsCategories appends one entry here for each category that lists the song;
        /// IsSongFree reads it.
        /// </summary>
        public List<string> catIds;
    }
    [Serializable]
    public class SongInfos {
        /// <summary>
        /// The field name must match the root key that _DeserializeSongsData wraps around the raw
        /// JSON array.
        /// </summary>
        public SongInfo[] songInfos;
    }
    public class DefaultSongCat {
        public string defaultCategory = string.Empty;
        public string defaultSong = string.Empty;
    }

    /// <summary>
    /// Holds the catalog state: the category list with an id index, and the song array with an id
    /// index and a name-sorted copy, all rebuilt on each load.
    /// </summary>
    public class SongData : Manager {
        #region SINGLETON
        private static SongData s_instance;
        public static SongData Instance { get { return s_instance; } }
        public SongData () {}
        #endregion

        #region FIELDS

        /// <summary>
        /// InitSongData replaces this with a new empty instance each time it runs.
        /// </summary>
        public DefaultSongCat defaultSongCat = new DefaultSongCat();
        private SongCategories _categories;

        private SongInfo[] _songInfos;

        //brain
        private Dictionary<string, SongCategory> _catById = new Dictionary<string, SongCategory>();
        /// <summary>
        /// Id index over the parsed songs; the first song with a given id wins and later duplicates
        /// are skipped with a warning.
        /// </summary>
        private Dictionary<string, SongInfo> _songInfoById = new Dictionary<string, SongInfo>();
        /// <summary>
        /// Holds the same songs as the index, in ascending name order; GetRandomSong picks from it.
        /// </summary>
        private List<SongInfo> _sortedSongInfo = new List<SongInfo>();
        // The bundles and big covers whose download already failed once.
        private HashSet<string> _retriedDownloadIds = new HashSet<string>();
        #endregion

        public const string CATEGORY_ALL = "All";
        /// <summary>
        /// Id of the local favorites category built in _ManageLocalCategories; a server category
        /// with this id would make the dictionary Add there throw.
        /// </summary>
        public string CAROUSEL_CATEGORY_NAME_FAVORITES = "FAVORITES";
        /// <summary>
        /// Appended to a song id to form the download id of its big cover, which keeps cover ids
        /// and bundle ids apart in the shared retry set: song "abc" has cover id "abc_BC".
        /// </summary>
        public const string COVER_BIG_SUFFIX = "_BC";
        /// <summary>The share of its level a played song has done when it is near a reward.</summary>
        const double NEAR_REWARD_COMPLETED = 0.5;

        public const string songDataFolderPath = "SongData/";
        public const string songBigCoversFolderPath = "SongBigCover/";
        const string catalogFileName = "SongCatalog.json";

        const string songInfoFile = "SongInfo.json";

        #region Implementation Manager
        public override void Init(){
            // Only the first Init registers; later instances leave Instance pointing at the first.
            if (s_instance != null) return;
            s_instance = this;
        }
        #endregion

        #region public getter
        public List<SongInfo> SortedSongInfo { get { return _sortedSongInfo; } }

        public string DefaultCategory {
            get { return defaultSongCat.defaultCategory; }
        }

        public string DefaultSongID {
            get { return defaultSongCat.defaultSong; }
        }

        public List<SongCategory> SortedSongCategories {
            get { 
                // Null until the first category response has been handled.
                if(_categories == null){
                    return null;
                }
                return _categories.data; 
            }
        }

        public int Price {
            get {
                return _price;
            }
        }
        #endregion

        /// <summary>
        /// Init the song data: download category file and their content
        /// </summary>
        /// <param name="basePath">Base server path configured in AppCoreDict</param>
        public Promise InitSongData(string basePath){
            //loading song infos and songDB paths/file info 
            DatasManager.Instance.LoadSongSave();
            // The big-cover folder must exist before cover downloads write into it.
            FileManager.CreateDirectory(AppCoreDatas.Instance.downloadContentPath + songBigCoversFolderPath);
            //Loading default fav home
            defaultSongCat = new DefaultSongCat();
            //load the song price
            return ConnectionManager.Instance.SendGetSongPrice()
            .Then((price)=>{
                // Stored in _price and exposed through Price; the promise returned from this step
                // feeds the category handler.
                _price = price;
            //load the song categories
            return ConnectionManager.Instance.SendGetCategories();
            })
            .Then((cats)=>{
                // Categories are indexed before the song list downloads, because parsing the songs
                // needs _categories to attach category ids.
                _ManageCategoriesData(cats);
                // The download callback resolves or rejects this deferred, and its promise becomes
                // the result of InitSongData.
                Deferred dmDefered = AppCoreManager.Instance.CreatePromise (20f, "songJson");
                string songPublishedPath = basePath + "songs/published";
                //download song base json (from music-library)
                DownloadManager.Instance.Download (new DownloadFileData (songPublishedPath, songInfoFile, -1, songInfoFile, ContentType.Other,
                    (arg) => {
                        AppCoreManager acm = AppCoreManager.Instance;
                        DownloadStateData state = arg as DownloadStateData;
                        // A download error, an empty body or a literal "null" body rejects the
                        // chain without touching the current song data.
                        if (state.state == DownloadState.Error) {
                            acm.RejectPromise (dmDefered);
                            return;
                        }

                        string json = DownloadContentManager.Instance.LoadResource (songInfoFile);
                        if (string.IsNullOrEmpty (json) || json == "null") {
                            acm.RejectPromise (dmDefered);
                            return;
                        }

                        // Parsing and queuing the song downloads run only once the promise
                        // resolves, so a failed fetch leaves earlier song data in place.
                        acm.ResolvePromise (dmDefered, "songJson", () => {
                            _DeserializeSongsData (json);
                            _DownloadAllUpdatedSongs ();
                        });
                    }));
                return dmDefered.Promise;
            });
        }

        private void _ManageCategoriesData(RootSongCategories cats){
            // The server list is used directly as the backing list, so the favorites insert and
            // the sort below change it in place.
            _categories = cats.rootCategories;
            // The free list and the id index are cleared first so a reload starts fresh; duplicate
            // category ids would make Add throw.
            AppCoreDatas.Instance.freeCategoryList.Clear();
            _catById.Clear();
            //index all songs cats
            for (int i = 0, max_i = _categories.data.Count; i < max_i; i++){
                SongCategory category = _categories.data[i];

                ///Store the categories in a dictionary
                _catById.Add(category.id, category);

                ///Get the free categories
                if (category.freeToPlay){
                    AppCoreDatas.Instance.freeCategoryList.Add(category.id);
                }

                // Maps the FTUE category's tracking id to its server id; _ManageLocalCategories
                // needs that id, so this loop must run before the call.
                if(category.trackingId == AppCoreDatas.Instance.FTUE_CATEGORY_TRACKING_ID){
                    AppCoreDatas.Instance.FTUE_CATEGORY_ID = category.id;
                }
            }
            // Favorites is inserted and the FTUE position adjusted before sorting, so their chosen
            // positions take effect in the sort below.
            _ManageLocalCategories();
            _categories.data.Sort((c1, c2) => c1.pos.CompareTo(c2.pos));
        }

        private void _DeserializeSongsData(string json) {
            // JsonUtility cannot parse a top-level array, so the raw array is wrapped in an object
            // whose key matches SongInfos.songInfos.
            string withRootNode = "{\"songInfos\":" + json + "}";
            SongInfos songInfos = JsonUtility.FromJson<SongInfos>(withRootNode);
            _songInfos = songInfos.songInfos;
            _songInfoById.Clear();
            _sortedSongInfo.Clear();

            for (int i = 0, max_i = _songInfos.Length; i < max_i; i++) {
                SongInfo songInfo = _songInfos[i];

                if (!_songInfoById.ContainsKey(songInfo.id) || _songInfoById.Count == 0) {
                    _songInfoById.Add(songInfo.id, songInfo);
                    _sortedSongInfo.Add(songInfo);
                } else {
                    Debug.LogWarning("Song ID : " + songInfo.id + " is already in the dictionary");
                }
            }

            // Runs once the id index is filled; filter values come from the player's high scores.
            SetPlayerRewardSong();
            // string.Compare orders songs by name using culture rules, and a null name sorts
            // first.
            _sortedSongInfo.Sort((s1, s2) => string.Compare(s1.name, s2.name));
            _CleanFavoritesDeadSongs();
            _SetSongsCategories();
        }

        /// <summary>
        /// Removes song that doesn't 'exist any more' from the favorites cat
        /// </summary>
        private void _CleanFavoritesDeadSongs(){
            SongCategory favoritesCat = GetCategory (CAROUSEL_CATEGORY_NAME_FAVORITES);
            if(favoritesCat == null){return;}
            // Works on a copy, so removing entries leaves AppCoreDatas.favoriteSongIds untouched
            // while the loop runs.
            List<string> favorites = new List<string> (favoritesCat.songs);
            for (int i = 0; i < favorites.Count; i++){
                string songId = favorites [i];
                if (!_songInfoById.ContainsKey(songId)){
                    // Each dead id is also removed on the server. The i-- keeps the next id, which
                    // shifts into slot i, from being skipped: [a, gone, b] removes gone at i=1,
                    // steps back to 0, then checks b at 1.
                    favorites.RemoveAt (i);
                    ConnectionManager.Instance.SendRemoveFavoriteObject (songId);
                    i--;
                }
            }
            //Fav has been changed, updating the cat in song catalog
            if(favorites.Count != favoritesCat.songs.Count) {
                // From here the category holds its own list, separate from
                // AppCoreDatas.favoriteSongIds, until UpdateLocalFavorite points it back.
                favoritesCat.songs = favorites;
            }
        }

        private void _SetSongsCategories() {
            //adding cat ids to songs
            for (int i = 0, max_i = _categories.data.Count; i < max_i; i++){
                SongCategory category = _categories.data[i];

                int max_j = category.songs.Count;
                for (int j = 0; j < max_j; j++){
                    string songId = category.songs[j];
                    SongInfo songInfo;
                    // A category can list a song that is missing from the song file; that id is
                    // logged and skipped.
                    if (_songInfoById.TryGetValue(songId, out songInfo)){
                        songInfo.catIds.Add(category.id);
                    } else {
                        Debug.LogWarning("SongData: can't find song infos for song id: " + songId + " from cat: " + category.name);
                    }
                }
            }
        }

        private void _ManageLocalCategories(){
            SongCategory myFav = new SongCategory ();
            myFav.id = CAROUSEL_CATEGORY_NAME_FAVORITES;
            myFav.name = LocalizationManager.Instance.GetLocalizedString(LocalizationManager.CVF_VW_FAVORITES_CAT, null);
            // -1 sorts favorites ahead of every category with a higher position.
            myFav.pos = -1;
            // Assigned by reference, so favorites added later to AppCoreDatas show in this
            // category without a reload.
            myFav.songs = AppCoreDatas.Instance.favoriteSongIds;
            
            _categories.data.Insert (0, myFav);
            _catById.Add(myFav.id,myFav);

            // Once the limited FTUE carousel is done, the FTUE category is dropped from both the
            // list and the index.
            if(UIManager.Instance.IsFTUECoverflowLimitedDone()){
                RemoveFTUECategory();
            }else{
                SongCategory ftuCat = GetCategory(AppCoreDatas.Instance.FTUE_CATEGORY_ID); 
                if(ftuCat != null){
                    // Example: with 2 favorites the FTUE category gets -0.5 and sorts right after
                    // favorites at -1; with no favorites it gets 0.5, after categories positioned
                    // below 0.5 and before higher ones.
                    ftuCat.pos = myFav.songs.Count > 0 ? -0.5f : 0.5f;
                }
            }
        }

        public void UpdateLocalFavorite(){
            SongCategory myFav = GetCategory(CAROUSEL_CATEGORY_NAME_FAVORITES);
            if(myFav == null) {
                return; 
            }

            // Points the category back at the current shared favorites list, for example after
            // _CleanFavoritesDeadSongs gave it a copy.
            myFav.songs = AppCoreDatas.Instance.favoriteSongIds;
            int idx = _categories.data.IndexOf(myFav);
            if(idx != -1) {
                _categories.data[idx] = myFav;
            }
        }

        /// <summary>
        /// return true if the cat was removed -> UI have to update list
        /// </summary>
        public bool RemoveFTUECategory(){
            SongCategory ftuCat = GetCategory(AppCoreDatas.Instance.FTUE_CATEGORY_ID); 
            if(ftuCat != null){
                // Remove goes through SongCategory.Equals, so it matches by id.
                _categories.data.Remove(ftuCat);
                _catById.Remove(ftuCat.id);
                return true;
            }
            return false;
        }


        /// <summary>
        /// check if the song needs to be downloaded:
        /// - its not yet on the device
        /// - its update number is more recent on the server
        /// </summary>
        private bool _IsNewSong(string songID, long latestVersion) {
            List<DatasManager.SongSave> list = DatasManager.Instance.songSaveContainer.songSaveList;
            for (int i = 0; i < list.Count; i++) {
                DatasManager.SongSave savedSong = list[i];
                // Example: saved version 3 and server version 5 drops the saved entry and returns
                // true; saved 5 and server 5 returns false. Dropping the outdated entry lets
                // _OnDownload add a fresh one with the new version.
                if (savedSong.IDSong == songID) {
                    //song already here
                    if(savedSong.version < latestVersion) {
                        //song on device is outdated , tag to download
                        list.Remove(savedSong);
                    } else {
                        return false;
                    }
                }
            }
            // Also reached when no saved entry has this id, meaning the song was never downloaded.
            return true;
        }

        private bool _BigCoverIsOnDevice(string songID) {
            List<DatasManager.SongSave> list = DatasManager.Instance.songSaveContainer.songSaveList;
            // A song without a save entry counts as having no cover.
            DatasManager.SongSave songSave = list.Find(x => x.IDSong == songID);
            if (songSave != null) {
                return songSave.bigCoverOnDevice;
            }
            return false;
        }

        private void _DownloadAllUpdatedSongs() {
            DownloadManager dm = DownloadManager.Instance;

            for (int i = 0, max_i = _songInfos.Length; i < max_i; i++) {
                SongInfo songInfo = _songInfos[i];

                bool isNewSong = _IsNewSong(songInfo.id, songInfo.version);
                if (isNewSong) {
                    _DownloadSong(songInfo);
                }

                // A new or outdated song also fetches its cover again, since _IsNewSong dropped
                // the entry that held the cover flag.
                if (isNewSong || !_BigCoverIsOnDevice(songInfo.id)) {
                    _DownloadSongBigCover(songInfo);
                }
            }
            dm.BasicSongSort();
        }

        private void _DownloadSong(SongInfo songInfo){
            string url = songInfo.@base + "/bundle.zip";
            // The download id is the song id, which _OnDownload uses to find the song and its save
            // entry.
            DownloadManager.Instance.DownloadFileWithPriority(new DownloadFileData(url, songInfo.id, songInfo.version, songDataFolderPath + songInfo.id, ContentType.Song, _OnDownload));
        }

        private void _DownloadSong(string songId){
            SongInfo songInfo = GetSong(songId);
            _DownloadSong(songInfo);
        }

        private void _OnDownload(object obj){
            DownloadStateData state = obj as DownloadStateData;
            // Any state other than End queues the same download again once. A second failure
            // leaves the song unsaved, so the next song list fetches it again. GetSong can return
            // null for an unknown id, and that path would then fail on songInfo.
            if (state.state != DownloadState.End) {
                // HashSet.Add returns false when the id is already in the set, which marks a
                // second failure; removing it then lets a later load retry once more.
                if (_retriedDownloadIds.Add(state.Id)) {
                    _DownloadSong(state.Id);
                } else {
                    _retriedDownloadIds.Remove(state.Id);
                }
                return;
            }
            // Success clears the retry mark, so a later failure of the same id gets its own retry.
            _retriedDownloadIds.Remove(state.Id);
            EventManager.Instance.SendEvent(EventSignal.SongDownloaded, state.Id);

            // Updates the version of the existing save entry, or adds a new entry, then persists
            // the whole save list so _IsNewSong sees it on the next catalog load.
            DatasManager.SongSave savedSong = FindInSongSaveList(state.Id);
            if (savedSong != null) {
                savedSong.version = state.version;
            } else {
                DatasManager.SongSave song = new DatasManager.SongSave();
                song.IDSong = state.Id;
                song.version = state.version;
                DatasManager.Instance.songSaveContainer.songSaveList.Add(song);
            }

            DatasManager.Instance.SaveSongDatas();
        }

        private void _DownloadSongBigCover(string songId){
            SongInfo songInfo = GetSong(songId);
            _DownloadSongBigCover(songInfo);
        }

        private void _DownloadSongBigCover(SongInfo songInfo) {
            // Example: base "X" and id "Song1" give "X/assets/app/song1_cover.jpg", downloaded
            // under id "Song1_BC" to "SongBigCover/Song1_BC.jpg".
            string url = songInfo.@base + "/assets/app/" + songInfo.id.ToLower()+ "_cover.jpg";
            DownloadManager.Instance.DownloadFileWithPriority(new DownloadFileData(url, GetBigCoverID(songInfo.id), songInfo.version, songBigCoversFolderPath + GetBigCoverID(songInfo.id) + ".jpg", ContentType.BigCover, _OnBigCoverDownload));
        }

        private void _OnBigCoverDownload(object obj) {
            DownloadStateData state = obj as DownloadStateData;
            if (state.state != DownloadState.End) {
                // A failed cover is retried once as well.
                if (_retriedDownloadIds.Add(state.Id)) {
                    Debug.LogWarning(state.Id +" big cover dl retry");
                    // The cover id is turned back into a song id, since that overload rebuilds the
                    // URL from the song info.
                    _DownloadSongBigCover(GetSongIdByBigCoverID(state.Id));
                } else {
                    _retriedDownloadIds.Remove(state.Id);
                }
                return;
            }
            _retriedDownloadIds.Remove(state.Id);
            // Listeners and the save list are keyed by song id, not by cover id.
            string songID = GetSongIdByBigCoverID(state.Id);
            EventManager.Instance.SendEvent(EventSignal.SongBigCoverDownloaded, songID);

            List<DatasManager.SongSave> list = DatasManager.Instance.songSaveContainer.songSaveList;
            DatasManager.SongSave savedSong = FindInSongSaveList(songID);
            if (savedSong != null) {
                savedSong.bigCoverOnDevice = true;
            } else {
                DatasManager.SongSave song = new DatasManager.SongSave();
                song.IDSong = songID;
                song.bigCoverOnDevice = true;
                DatasManager.Instance.songSaveContainer.songSaveList.Add(song);
            }

            DatasManager.Instance.SaveSongDatas();
        }

        /// <summary>
        /// Linear search; returns null when the song has no save entry.
        /// </summary>
        public DatasManager.SongSave FindInSongSaveList (string songId) {
            return DatasManager.Instance.songSaveContainer.songSaveList.Find(x => x.IDSong == songId);
        }

        /// <summary>
        /// Sets each song's search filters from the player's high scores: a song without one was
        /// never played. A played song is near a reward while a star is still to gain (its level
        /// is below the last star), it is at least halfway through its level, and the avatar that
        /// its stars bring is not the player's yet.
        /// </summary>
        public void SetPlayerRewardSong() {
            if (_songInfos == null) {
                return;
            }
            List<int> unlockedAvatars = AppCoreDatas.Instance.UnlockedAvatars;
            for (int i = 0; i < _songInfos.Length; i++) {
                SongInfo song = _songInfos[i];
                // A song with no high score entry is Never_Played.
                Highscore highscore = GetHighestObjectScoreFromID(song.id);
                if (highscore == null) {
                    song.filterValue = FilterValueType.Never_Played;
                } else if (highscore.level < GameRule.maxStars && highscore.completed >= NEAR_REWARD_COMPLETED
                    && song.avatars != null && song.avatars.Length > 0 && !unlockedAvatars.Contains(song.avatars[0])) {
                    // Example: with the level below GameRule.maxStars, completed at 0.6 and the
                    // first avatar not unlocked, the song is Near_Reward; completed at 0.4 gives
                    // NoFilter. Only the first avatar is checked.
                    song.filterValue = FilterValueType.Near_Reward;
                } else {
                    song.filterValue = FilterValueType.NoFilter;
                }
            }
        }

        public SongInfo GetSong(string songId) {
            // Null or empty ids return null, as do unknown ids.
            if(string.IsNullOrEmpty(songId)){
                return null;
            }
            SongInfo song;
            _songInfoById.TryGetValue(songId, out song);
            return song; //can be null
        }

        public int GetCoachCount(string songId) {
            SongInfo song = GetSong(songId);
            // The song id must be known, since GetSong returns null otherwise and reading coaches
            // then throws.
            return song.coaches;
        }

        public enum SongType {
            Free,
            PayCoins,
            Vip,
        }


        public SongType GetSongType(string songId) {
            // Only Free or PayCoins is returned here; a VIP player gets PayCoins because
            // IsSongFree returns false for VIP.
            if (IsSongFree(songId)) {
                return SongType.Free;
            } else {
                return SongType.PayCoins;
            }
        }

        /// <summary>
        /// Returns true if the song is free to play
        /// </summary>
        /// <returns><c>true</c>, if song free was ised, <c>false</c> otherwise.</returns>
        /// <param name="songID">ID of the song</param>
        public bool IsSongFree(string songID) {
            // VIP status returns false before any lookup.
            if (AppCoreDatas.Instance.IsPlayerVIP) {
                return false;
            }

            if(string.IsNullOrEmpty(songID)) {
                Debug.Log("SongID is empty");
                return false;
            }

            SongInfo song = GetSong(songID);
            // An unknown song, or one with no categories, falls into the empty-list branch below
            // and is not free.
            List<string> catIds = song != null && song.catIds != null ? song.catIds : new List<string>();
            List<string> freeCategoryList = AppCoreDatas.Instance.freeCategoryList;

            if (catIds.Count == 0) {
                Debug.Log("SongID not found");
                return false;
            }

            for (int i = 0; i < catIds.Count; i++) {
                for (int j = 0; j < freeCategoryList.Count; j++) {

                    // Example: catIds ["pop", "new"] and free list ["new"] match at i=1, j=0 and
                    // return true.
                    if (catIds[i] == freeCategoryList[j]) {
                        //This song is inside a free category, it should be free too
                        return true;
                    }
                }
            }
            return false;
        }

        public string GetBigCoverID(string songId) {
            return songId + COVER_BIG_SUFFIX;
        }

        public string GetSongIdByBigCoverID(string bigCoverId) {
            // Strips the last suffix, so "abc_BC" gives "abc". The id must contain the suffix:
            // otherwise LastIndexOf returns -1 and Remove(-1) throws.
            return bigCoverId.Remove(bigCoverId.LastIndexOf(COVER_BIG_SUFFIX));
        }

        public string GetRandomSong() {
            // Random.Range with int bounds excludes the upper bound, so the index runs from 0 to
            // Count-1; the list must hold at least one song.
            int randomIndex = UnityEngine.Random.Range(0, SortedSongInfo.Count);
            var t = SortedSongInfo[randomIndex];
            return t.id;
        }

        #region SONG FILES
        public string GetSongCoverFileName(string songId) {
            // Example: "Song1" gives "SongData/Song1/song1_cover.jpg"; the folder keeps the case
            // of the id and the file name is lowercased.
            string coverFileName = string.Format(songDataFolderPath + "{0}/{1}_cover.jpg", songId, songId.ToLower());
            return coverFileName;
        }

        public string GetSongBigCoverFileName(string songId) {
            string coverFileName = string.Format(songBigCoversFolderPath + "{0}.jpg", GetBigCoverID(songId)); 
            return coverFileName;
        }

        public string GetSongThumbFileName(string songId) {
            string thumbFileName = string.Format(songDataFolderPath + "{0}/{1}_thumb@2x.jpg", songId, songId.ToLower()); 
            return thumbFileName;
        }
        /// <summary>
        /// Returns a coach image in a bundle
        /// </summary>
        /// <returns>The string.</returns>
        /// <param name="songId">welsarix name of the song (unity - not server</param>
        /// <param name="coachIndex">Coach index</param>
        public string GetSongCoachImageFileName(string songId, int coachIndex) {
            string songCoachImageFilepath = string.Format(songDataFolderPath + "{0}/{1}_coach_{2}@2x.png", songId, songId.ToLower(), coachIndex + 1);
            return songCoachImageFilepath;
        }
        #endregion

        public int GetHighestScoreForAllSong() {
            List<Highscore> allScore = AppCoreDatas.Instance.ListHighScore;
            // Starts at 0, so an empty list, or one holding only lower scores, returns 0.
            int maxScore = 0;
            for (int i = 0; i < allScore.Count; i++) {
                if (maxScore < allScore[i].score) {
                    maxScore = allScore[i].score;
                }
            }
            return maxScore;
        }

        public int GetHighestScoreFromID(string songID) {
            Highscore highscore = GetHighestObjectScoreFromID(songID);
            if (highscore != null) {
                return highscore.score;
            }
            return 0;
        }

        public int GetHighestStarsFromID(string songID) {
            Highscore highscore = GetHighestObjectScoreFromID(songID);
            if (highscore != null) {
                // Stars are derived from the stored score through GameRule, not read from the
                // level of the high score.
                return GameRule.GetStarByScore(highscore.score);
            }
            return 0;
        }

        public Highscore GetHighestObjectScoreFromID(string songID) {
            List<Highscore> allScore = AppCoreDatas.Instance.ListHighScore;
            for (int i = 0; i < allScore.Count; i++) {
                // Returns the first entry for the song; the rest of the list is not searched for a
                // higher score.
                if (songID == allScore[i].song) {
                    return allScore[i];
                }
            }
            return null;
        }

        public float GetCategoryPosition(string catId) {
            // The indexer throws KeyNotFoundException for an unknown id, including the FTUE
            // category after RemoveFTUECategory.
            SongCategory cat = _catById[catId];
            return cat.pos;
        }

        public int GetCategoryIndexPosition(string catId) {
            SongCategory cat = _catById[catId];
            // == on SongCategory compares references, so this finds the exact indexed object, or
            // -1 if it is not in the list.
            return _categories.data.FindIndex(c=>c==cat);
        }

        public SongCategory GetCategory(string id) {
            SongCategory c = null;
            _catById.TryGetValue (id, out c);
            return c;
        }

        public string GetAnyFreeSongCat() {
            List<string> list = AppCoreDatas.Instance.freeCategoryList;

            for (int i = 0; i < list.Count; i++) {
                string currentID = list[i];
                // Returns the first non-empty free id in list order, or string.Empty when there is
                // none.
                if (!string.IsNullOrEmpty(currentID)) {
                    return currentID;
                }
            }

            return string.Empty;
        }

        public bool IsFreeCat(string catID) {
            List<string> list = AppCoreDatas.Instance.freeCategoryList;

            for (int i = 0; i < list.Count; i++) {
                string currentID = list[i];
                // An empty catID never matches, because empty entries are skipped.
                if (!string.IsNullOrEmpty(currentID) && catID == currentID) {
                    return true;
                }
            }

            return false;
        }

        public bool IsFavoriteEmpty() {
            if (AppCoreDatas.Instance.favoriteSongIds.Count == 0) {
                return true;
            }

            return false;
        }

        public bool IsSongFavorite(string songID) {
            List<string> favSongList = AppCoreDatas.Instance.favoriteSongIds;
            for (int i = 0; i < favSongList.Count; i++) {
                if (favSongList[i] == songID) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Set from the song price response in InitSongData and read through Price.
        /// </summary>
        public int _price;
    }
}

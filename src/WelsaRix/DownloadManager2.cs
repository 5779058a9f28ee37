/*
 * Defines the request and result types for downloads, and the list that decides which pending file
 * downloads next. Files enter the list at most once per id. Before a screen-driven pick, every
 * priority is reset to a ceiling for its content type. The visible screen then lowers priorities
 * through a sort event and the SetSortValues overloads. Finally the list is sorted ascending and
 * the lowest file goes to the stored action. When none of the listed screens applies, the current
 * head of the list is taken without a new sort. Peek removes the chosen file from both the list
 * and the id map, which keep the same members.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using BestHTTP;

namespace WelsaRix
{
    public class DownloadFileData
    {
        public string url;
        public string id;
        public long version;
        /// <summary>
        /// Path relative to the download content path; empty means the bytes are not written to
        /// disk.
        /// </summary>
        public string targetPath;
        public EventManager.EventFunc callback;
        /// <summary>
        /// Lower values download sooner. The constructor leaves it at 0, and the priority list sets
        /// it.
        /// </summary>
        public int priority;
        public ContentType contentType;

        public DownloadFileData(string url, string id, long version, string targetPath, ContentType contentType = ContentType.Other, EventManager.EventFunc callback = null)
        {
            this.url = url;
            this.id = id;
            this.version = version;
            this.targetPath = targetPath;
            this.contentType = contentType;
            this.callback = callback;
        }
    }

	public class DownloadStateData
	{
		public DownloadState state;
		public string Id;
		public long version;
        /// <summary>
        /// Holds the downloaded bytes when the state is End.
        /// </summary>
        public object extraInfo;

		public DownloadStateData(DownloadState state, string id, long version, object extraInfo = null)
		{
			this.state = state;
			this.Id = id;
			this.version = version;
            this.extraInfo = extraInfo;
		}
	}

    public class PriorityDownloadList
    {
        private List<DownloadFileData> _files = new List<DownloadFileData>();
        /// <summary>
        /// Index by id of the same files held in _files, used for duplicate checks and for setting
        /// priorities.
        /// </summary>
        private Dictionary<string, DownloadFileData> _filesById = new Dictionary<string, DownloadFileData>();
        /// <summary>
        /// Non-null while a pick waits for a screen's sort to finish.
        /// </summary>
        private UnityAction<DownloadFileData> _doAfterSort;
        /// <summary>
        /// Frame on which the sort event was sent, so the pick can wait for listeners to set
        /// values.
        /// </summary>
        private int _eventFrame;

        public int Count
        {
            get
            {
                return _files.Count;
            }
        }

        public void Add(DownloadFileData file)
        {
			// A file whose id is already pending is dropped, even if its URL or version differs.
			if (!_filesById.ContainsKey(file.id))
			{
				_files.Add(file);
				_filesById.Add(file.id, file);
			}
        }

		public bool IsFileDownloaded(string id)
		{
			return !_filesById.ContainsKey(id);
		}

        public void SortAndDo(UnityAction<DownloadFileData> action)
        {
            UIManager uiManager = UIManager.Instance;
            ControllerViewID viewId = uiManager.CurrentPage;

            // Screens are tried in this order and the first match wins; a match defers the pick to
            // CheckIfSortDoneAndDownload.
            if (_CheckScreenSendEvent(ControllerViewID.CoverFlowView, action, EventSignal.SongDownloadSort)) { }
            else if (_CheckScreenSendEvent(ControllerViewID.EditDancerCardPopup, action, EventSignal.AvatarDownloadSort)) { }
            else if (_CheckScreenSendEvent(ControllerViewID.ShopView, action, EventSignal.AvatarDownloadSort)) { }
            else if (_CheckScreenSendEvent(ControllerViewID.RecapScoreView, action, EventSignal.AvatarDownloadSort)) { }
            else if (_CheckModulePopupsSendEvent(ControllerViewID.HeaderView, action, EventSignal.AvatarDownloadSort)) { }
            else
            {
                // No sorting screen is active, so the file at the head of the list is taken at
                // once.
                action(this.Peek());
            }
        }

        private bool _CheckModulePopupsSendEvent(ControllerViewID controlViewId, UnityAction<DownloadFileData> action, EventSignal e)
        {
            UIManager uiManager = UIManager.Instance;

            // This check uses IsShowed, so the header counts even when it is not the current page.
            if (uiManager.GetController(controlViewId).IsShowed)
            {
                this._doAfterSort = action;
                this._ResetFilesPriority();
                EventManager.Instance.SendEvent(e);
                _eventFrame = Time.frameCount;
                return true;
            }
            return false;
        }

        private bool _CheckScreenSendEvent(ControllerViewID controlViewId, UnityAction<DownloadFileData> action, EventSignal e)
        {
            UIManager uiManager = UIManager.Instance;

            // The screen must be both the current page and ready.
            if (uiManager.CurrentPage == controlViewId && uiManager.GetController(controlViewId).IsReady)
            {
                this._doAfterSort = action;
                // Priorities are reset before the event, so only values set by the screen's
                // listeners move files ahead of the type ceilings.
                this._ResetFilesPriority();
                EventManager.Instance.SendEvent(e);
                _eventFrame = Time.frameCount;
                return true;
            }
            return false;
        }

        public void SetSortValues(int rowIndex, List<ChooseSongItemData> dataSongItems, int indexStart, int indexEnd)
        {
            for (int i = 0; i < dataSongItems.Count; i++)
            {
                string songId = dataSongItems[i].songID;
                DownloadFileData dfd;
                if (this._filesById.TryGetValue(songId, out dfd))
                {
                    // Example: row 2 with item 3 inside the visible range gives 1000*2+3 = 2003,
                    // and outside the range 100000*2+3 = 200003. In row 0, the priority is just
                    // the item index.
                    int inRange = (i >= indexStart && i <= indexEnd) ? 1000 : 100000;
                    int prio = inRange * rowIndex + i;
                    // Priorities are only ever lowered, so a song shown in several rows keeps its
                    // best rank.
                    if (prio < dfd.priority)
                    {
                        dfd.priority = prio;
                    }
                }
            }
        }

		public void SetSortValues(List<AvatarDCData> dcDatas)
		{
			for (int i = 0; i < dcDatas.Count; i++)
			{
				AvatarDCData dcData = dcDatas[i];
				DownloadFileData dfd;
				if (this._filesById.TryGetValue(dcData.ID.ToString(), out dfd))
				{
					// Each avatar gets its list position times 100; for example, position 3 gives
					// 300.
					dfd.priority = i * 100;
				}
			}
		}

		public void SetSortValues(List<int> avatarIds)
		{
			for (int i = 0; i < avatarIds.Count; i++)
			{
				DownloadFileData dfd;
				if (this._filesById.TryGetValue(avatarIds[i].ToString(), out dfd))
				{
					// Each avatar gets its list position unchanged, so the first id gets 0.
					dfd.priority = i;
				}
			}
		}

        /// <summary>
        /// Ranks every pending song thumbnail and big cover by category and position without any
        /// screen event, then sorts the list.
        /// </summary>
        public void BasicSongSort()
        {
            this._ResetFilesPriority();

            List<SongCategory> songCategories = SongData.Instance.SortedSongCategories;
            // Base offset for big covers, computed from the last category with its song count as
            // the index. Example: a last category at index 4 with 10 songs gives 100000*4+10 =
            // 400010.
            int bcPriority = this._GetCoverPrio(0, songCategories.Count - 1, songCategories[songCategories.Count - 1].songs.Count);
            // _ComputePriority only lowers values, so an id found in several categories keeps its
            // lowest rank whatever the loop order.
            for (int i = songCategories.Count - 1; i >= 0; i--)
            {
                List<string> songs = songCategories[i].songs;
                for (int iSong = 0; iSong < songs.Count; iSong++)
                {
                    DownloadFileData dfd;
                    if (this._filesById.TryGetValue(songs[iSong], out dfd))// thumbnail
                    {
                        this._ComputePriority(0, i, iSong, dfd);
                    }
                    if (this._filesById.TryGetValue(SongData.Instance.GetBigCoverID(songs[iSong]), out dfd))// big cover
                    {
						this._ComputePriority(bcPriority, i, iSong, dfd);
                    }
                }
            }

            // FTUE songs
            this._SortFTUESongs();

            // sort asc
            this._files.Sort(delegate (DownloadFileData s1, DownloadFileData s2)
            {
                return s1.priority.CompareTo(s2.priority);
            });
        }

		private void _ComputePriority(int startPrio, int catIndex, int songIndex, DownloadFileData dfd)
		{
			int prio = this._GetCoverPrio(startPrio, catIndex, songIndex);
			if (prio < dfd.priority)
			{
				dfd.priority = prio;
			}
		}

		private int _GetCoverPrio(int startPrio, int catIndex, int songIndex)
		{
			// Songs at index 0 to 4 of a category use a step of 1000 and later songs a step of
			// 100000. Example: category 2, song 3 gives 2003, and category 2, song 7 gives 200007.
			return startPrio + ((songIndex > 4) ? 100000 : 1000) * catIndex + songIndex;
		}

		private void _SortFTUESongs()
		{
			// Until the limited FTUE coverflow is done, thumbnails in the FTUE category take their
			// position in it (0, 1, 2 and so on), overriding earlier values.
			if (!UIManager.Instance.IsFTUECoverflowLimitedDone())
			{
				SongCategory category = SongData.Instance.GetCategory(AppCoreDatas.Instance.FTUE_CATEGORY_ID);
				if (category != null)
				{
					List<string> ftSongs = category.songs;
					for (int i = 0; i < ftSongs.Count; i++)
					{
						DownloadFileData dfd;
						if (this._filesById.TryGetValue(ftSongs[i], out dfd))// thumbnail
						{
							dfd.priority = i; // replace priority for FTUE songs
						}
					}
				}
			}
		}

		/// <summary>
		/// Gives the current song's thumbnail -2 and its big cover -1, so they sort ahead of any
		/// file with a non-negative priority.
		/// </summary>
		private void _SetSelectedSongMaxPriority(bool ignoreBigCover = false)
		{
			string currentSongID = GameManager.Instance.CurrentSongID;
			
			if (string.IsNullOrEmpty(currentSongID))
			{
				return;
			}
			
			DownloadFileData dfd;

			if (this._filesById.TryGetValue(currentSongID, out dfd))// thumbnail
			{
				dfd.priority = -2; // set thumbnail for the selected song at maximum priority 
			}

			if (ignoreBigCover)
			{
				return; // the big cover will not be displayed in the current view
			}

			if (this._filesById.TryGetValue(SongData.Instance.GetBigCoverID(currentSongID), out dfd))// big cover
			{
				dfd.priority = -1; // set big cover for the selected song at maximum priority 
			}
		}

        public void CheckIfSortDoneAndDownload()
        {
			if (this._doAfterSort == null)
			{
				return;
			}
			// in case game database or avatar database is not updating when sending event.
			if (Time.frameCount - this._eventFrame < 2)
			{
				return;
			}

            // The selected-song and FTUE overrides are applied after the screen's values, so they
            // take precedence.
            this._SetSelectedSongMaxPriority();
			this._SortFTUESongs();

			// sort asc
			this._files.Sort(delegate (DownloadFileData s1, DownloadFileData s2)
			{
				return s1.priority.CompareTo(s2.priority);
			});

			// The action is cleared after it runs, so later calls return early until a new sort
			// event is sent.
			this._doAfterSort(this.Peek());
            _doAfterSort = null;
        }

        public DownloadFileData Peek()
        {
            // Precondition: the list must hold at least one file, because index 0 is read without
            // a check.
            DownloadFileData result = this._files[0];
            this._files.RemoveAt(0);
			this._filesById.Remove(result.id);
            return result;
        }

        public void LogFiles()
        {
            int ffSize = this._files.Count;
            for (int i = 0; i < ffSize; i++)
            {
                DownloadFileData dfd = this._files[i];
                Debug.LogWarning("DownloadManager: priority list, file " + i + " path " + dfd.targetPath);
            }
        }

        private void _ResetFilesPriority()
        {
			// file priority initialisation
			int ffSize = this._files.Count;
			for (int i = 0; i < ffSize; i++)
			{
				DownloadFileData dfd = this._files[i];
                if (dfd.contentType == ContentType.Song)
                {
                    // Ceilings are int.MaxValue-100 for songs, int.MaxValue-50 for avatars and
                    // int.MaxValue for other files. Unranked songs therefore sort before unranked
                    // avatars and other files, and any lower value a screen sets sorts before all
                    // of them.
                    dfd.priority = int.MaxValue - 100;
                }
                else if (dfd.contentType == ContentType.Avatar)
                {
                    dfd.priority = int.MaxValue - 50;
                }
                else
                {
                    dfd.priority = int.MaxValue;
                }
			}
		}
    }
}

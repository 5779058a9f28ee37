/*
 * Runs downloads one at a time from two sources: a FIFO queue filled by Download, which is always
 * served first, and a PriorityDownloadList that is ordered for the current screen before each
 * pick. LateRun starts a file only while no download is marked active. The WWW coroutine looks up
 * the file's data by URL, and on success either completes at once or hands the bytes to a
 * ProcessFileOnDrive worker thread. That thread posts its completion through EnqueueAction, whose
 * queue Run drains on the main thread. The completion clears the active flag so the next file can
 * start.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Threading;
using BestHTTP;
using UnityEngine.Events;

namespace WelsaRix
{
	public class DownloadManager : Manager
	{
		private static DownloadManager s_instance = null;
		public static DownloadManager Instance
		{
			get
			{
				return s_instance;
			}
		}

        /// <summary>
        /// Size of the priority list when a tracked batch begins; it is compared with the remaining
        /// count when the batch ends.
        /// </summary>
        public int songToDownloadAtStart = 0;

        /// <summary>
        /// Nesting count for pausing the priority list: each true assignment to StopDLPrioList adds
        /// one and each false subtracts one, so the list resumes only when every pause has been
        /// matched.
        /// </summary>
        private int _stopDLPrioListCounter = 0;
		public bool IsDownloading
		{
			get
			{
				return this._isDownloading;
			}
		}
		public bool StopDLPrioList
		{
			get
			{
				return _stopDLPrioListCounter != 0;
			}
			set
			{
				// Example: two callers set true (count 2), then one sets false (count 1), and the
				// list stays paused. The second false brings the count to 0 and logs the unpause.
				// Only the pause that takes the count from 0 to 1 logs.
				_stopDLPrioListCounter = (value) ? _stopDLPrioListCounter + 1 : _stopDLPrioListCounter - 1;
				if (_stopDLPrioListCounter == 0)
				{
					Debug.Log("DownloadManager: prio list is UNPAUSED (songs/avatars/...)");
				}
				else if (_stopDLPrioListCounter == 1 && value)
				{
					Debug.Log("DownloadManager: prio list is PAUSED (songs/avatars/...)");
				}
			}
		}

        /// <summary>
        /// Maps a URL to the file data of its running download; an entry is filled just before the
        /// request starts and consumed when it finishes.
        /// </summary>
        private Dictionary<string, DownloadFileData> _fileDataByUrl = new Dictionary<string, DownloadFileData>();
		/// <summary>
		/// Work posted from other threads; it is drained by Run on the main thread under the same
		/// lock.
		/// </summary>
		private Queue<System.Action> _executionQueue = new Queue<System.Action>();
		private Queue<DownloadFileData> _downloadQueue = new Queue<DownloadFileData>();
		private PriorityDownloadList _prioDownloadFiles = new PriorityDownloadList();
		private bool _isDownloading = false;

        /// <summary>
        /// Times a tracked priority batch for the report sent when the batch ends or the app quits.
        /// </summary>
        private ScalableTimer _downloadTimer;
        /// <summary>
        /// True from the first priority pick of a batch until LateRun finds the priority list
        /// empty.
        /// </summary>
        private bool _trackingDownloadStart = false;

		public override void Init()
		{
			if (s_instance != null)
			{
				return;
			}
			s_instance = this;
			this._fileDataByUrl.Clear();
			this._isDownloading = false;
			this._downloadTimer = new ScalableTimer();
		}

		public void Download(DownloadFileData data)
		{
			_downloadQueue.Enqueue(data);
		}

        public void DownloadFileWithPriority(DownloadFileData data)
        {
            this._prioDownloadFiles.Add(data);
        }

		/// <summary>
		/// A song counts as downloaded once it is no longer pending in the priority list; this also
		/// holds for ids that were never added.
		/// </summary>
		public bool IsFileDownloaded(string songId)
		{
			return this._prioDownloadFiles.IsFileDownloaded(songId);
		}

        public void DownloadSongsSetSortValues(int rowIndex, List<ChooseSongItemData> dataSongItems, int indexStart, int indexEnd)
        {
			this._prioDownloadFiles.SetSortValues(rowIndex, dataSongItems, indexStart, indexEnd);
        }

        public void DownloadAvatarsSetSortValues(List<AvatarDCData> avatarDCData)
		{
			this._prioDownloadFiles.SetSortValues(avatarDCData);
		}

		public void DownloadAvatarsSetSortValues(List<int> avatarIds)
		{
			this._prioDownloadFiles.SetSortValues(avatarIds);
		}

		public void BasicSongSort()
		{
			this._prioDownloadFiles.BasicSongSort();
		}

        public override void Run()
        {
			// Dequeue and execute non-actioned IEnumerators and Actions
            lock (_executionQueue)
            {
                while (_executionQueue.Count > 0)
                {
					// Each action calls StartCoroutine, which runs the wrapped work up to its
					// first yield right here, still inside the lock. An EnqueueAction made by that
					// work re-enters the lock and is run by this same loop.
					_executionQueue.Dequeue()();
                }
            }
		}

		public override void LateRun()
		{
			if (this._isDownloading)
			{
				// While a download is active, the only work is finishing a deferred screen sort,
				// which then starts the next priority download.
				_prioDownloadFiles.CheckIfSortDoneAndDownload();
			}
			else
			{
				// The plain queue goes before the priority list and is not affected by
				// StopDLPrioList.
				if (this._downloadQueue.Count > 0)
				{
					this._isDownloading = true;
					DownloadFileData file = _downloadQueue.Dequeue();
					this._AddDlFileData(file);
					this._RealDownload(file.url);
				}
				else
				{
					if (this.StopDLPrioList)
					{
						return;
					}
					if (this._prioDownloadFiles.Count > 0)
					{
                        // Only the first pick of a batch records the list size and starts the
                        // timer; later picks leave both unchanged.
                        if(!_trackingDownloadStart)
                        {
                            songToDownloadAtStart = this._prioDownloadFiles.Count;
                            _trackingDownloadStart = true;
                            _downloadTimer.StartTimer();
                        }

						// The flag is set before SortAndDo because the pick may be deferred to a
						// later frame; it blocks new picks until that download completes.
						this._isDownloading = true;

						this._prioDownloadFiles.SortAndDo(delegate (DownloadFileData fileData)
						{
							EventManager.Instance.SendEvent(EventSignal.DownloadContentStart, fileData);
							this._AddDlFileData(fileData);
							this._RealDownload(fileData.url);
						});
					}
					else
					{
						// An empty list after a tracked batch ends the batch and sends its report
						// once.
						if(_trackingDownloadStart)
						{
							_trackingDownloadStart = false;
							_HandleStopTrackingDownload();
						}
					}
				}
			}
		}

        private void _HandleStopTrackingDownload(object obj = null)
        {
            // Fetched count is the start size minus the files still pending. Example with a batch
            // of 10: 0 left reports Completed, 10 left reports Fail, and 3 left reports
            // Incomplete.
            int filesDL = songToDownloadAtStart - this._prioDownloadFiles.Count;

            DNAManager.DownloadStatus status = DNAManager.DownloadStatus.Incomplete;

            if (filesDL == songToDownloadAtStart)
            {
                status = DNAManager.DownloadStatus.Completed;
            }
            else if(filesDL == 0)
            {
                status = DNAManager.DownloadStatus.Fail;
            }
            else if(filesDL < songToDownloadAtStart)
            {
                status = DNAManager.DownloadStatus.Incomplete;
            }
            DNAManager.Instance.SendPlayerContentDownload(status, (float)_downloadTimer.GetRoundTimer(), "Avatars and songs", DNAManager.ServerCallCategory.DatasDownload);
            // The reset readies the timer for the next batch.
            _downloadTimer.ResetTimer();
        }

        /// <summary>
        /// Locks the queue and adds the IEnumerator to the Queue
        /// </summary>
        /// <param name="action">IEnumerator function that will be executed from the main thread.</param>
        public void EnqueueAction(IEnumerator action)
        {
            lock (_executionQueue)
            {
                // The coroutine is started later by Run on the main thread, because Unity's
                // StartCoroutine must be called there.
                _executionQueue.Enqueue(() =>
                {
                    StartCoroutine(action);
                });
            }
        }

		/// <summary>
		/// Locks the queue and adds the Action to the Queue
		/// </summary>
		/// <param name="action">function that will be executed from the main thread.</param>
		public void EnqueueAction(UnityAction action)
        {
            EnqueueAction(ActionWrapper(action));
        }

		/// <summary>
		/// Runs the action as soon as the coroutine starts, then yields for one frame.
		/// </summary>
		IEnumerator ActionWrapper(UnityAction a)
		{
			a();
			yield return null;
		}

		public void _RealDownload(string url)
        {
			StartCoroutine(_RealDownloadWWW(url));
        }

		IEnumerator _RealDownloadWWW(string url)
		{
			WWW www = new WWW(url);
			yield return www;
			// The lookup also removes the URL entry, so a second completion for the same URL finds
			// nothing and is ignored.
			DownloadFileData dfd = _GetDlFileData(url);
			if (dfd != null)
			{
				if (www.error == null)
				{
					this._ProcessDownloadedData(www.bytes, dfd);
				}
				else
				{
					// On error the callback gets DownloadState.Error with no payload, and the
					// manager is freed for the next file.
					this._ManageCallFileCallback(DownloadState.Error, dfd);
					this._isDownloading = false;
				}
			}
		}

		private void _ProcessDownloadedData(byte[] data, DownloadFileData fileData)
		{
			Debug.Log("DownloadManager: SUCCESS " + fileData.url);

			// The completion runs either right away or, after the disk work, through the
			// main-thread queue. Clearing _isDownloading here is what lets LateRun start the next
			// file.
			UnityAction after = delegate ()
			{
				this._ManageCallFileCallback(DownloadState.End, fileData, data);
				this._isDownloading = false;
			};
			// Without a target path nothing is written; the bytes reach the caller only as the
			// callback's extraInfo.
			if (string.IsNullOrEmpty(fileData.targetPath))
			{
				after();
			}
			else
			{
				ProcessFileOnDrive pfod = new ProcessFileOnDrive();
				pfod.data = data;
				pfod.fileData = fileData;
				pfod.onComplete = after;

				// The write or unzip runs on its own thread so it stays off the frame loop.
				Thread thread = new Thread(pfod.Process);
				thread.Start();
			}
		}

		/// <summary>
		/// Treats 200 through 205 and 304 as success; otherwise logs the status, the exception or
		/// the missing response, and returns false.
		/// </summary>
		private bool _ManageRequestError(HTTPRequest request, HTTPResponse response)
		{
			if (response != null)
			{
				if (response.StatusCode >= 200 && response.StatusCode <= 205)
				{
					Debug.Log("DownloadManager: request SUCCESS: " + request.Uri);
					return true;
				}
				else if (response.StatusCode == 304)
				{
					Debug.Log("DownloadManager: request SUCCESS: " + request.Uri);
					return true;
				}
				else if (response.StatusCode == 404)
				{
					Debug.LogError("WSManager: resource not found " + request.Uri);
				}
				else if (response.StatusCode == 401)
				{
					Debug.LogError("WSManager: not authenticated " + request.Uri);
				}
				else if (response.StatusCode == 500)
				{
					Debug.LogError("WSManager: internal server error " + request.Uri);
				}
				else
				{
					Debug.LogError("WSManager: error " + response.StatusCode + " on request " + request.Uri);
				}

				Debug.LogError("WSManager: error response " + response.DataAsText);
			}
			else if (request.Exception != null)
			{
				Debug.LogError("WSManager: exception response " + request.Exception.Message + " on request " + request.Uri);
			}
			else
			{
				Debug.LogError("DownloadManager: unknow error on request " + request.Uri);
			}
			return false;
		}

        /// <summary>
        /// The callback is optional; the state data carries the id, the version and, on success,
        /// the downloaded bytes.
        /// </summary>
        private void _ManageCallFileCallback(DownloadState state, DownloadFileData fileData, object extraInfo = null)
        {
            if (fileData.callback != null)
            {
                fileData.callback(new DownloadStateData(state, fileData.id, fileData.version, extraInfo));
            }
        }

		/// <summary>
		/// Case-insensitive check of the last three characters; strings shorter than three
		/// characters give false.
		/// </summary>
		private bool _IsZipFile(string url)
		{
			if (url.Length < 3)
			{
				return false;
			}
			string ext = url.Substring(url.Length - 3, 3).ToLower();
			return ext == "zip";
		}

        public override void OnAppQuit()
        {
            // Quitting while files are still pending in the priority list reports the batch as
            // Aborted.
            if(this._prioDownloadFiles.Count > 0)
            {
                DNAManager.Instance.SendPlayerContentDownload(DNAManager.DownloadStatus.Aborted, (float)_downloadTimer.GetRoundTimer(), string.Empty, DNAManager.ServerCallCategory.NONE);
                _downloadTimer.ResetTimer();
            }
        }

		private void _AddDlFileData(DownloadFileData dfd)
		{
			// Removing before adding replaces an earlier entry for the same URL instead of
			// throwing on a duplicate key.
			this._fileDataByUrl.Remove(dfd.url);
			this._fileDataByUrl.Add(dfd.url, dfd);
		}

		/// <summary>
		/// Returns and forgets the entry, or returns null when the URL is unknown.
		/// </summary>
		private DownloadFileData _GetDlFileData(string url)
		{
			DownloadFileData dfd;
			if (this._fileDataByUrl.TryGetValue(url, out dfd))
			{
				this._fileDataByUrl.Remove(url);
				return dfd;
			}
			return null;
		}
	}
}

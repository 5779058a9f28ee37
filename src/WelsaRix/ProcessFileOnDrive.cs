/*
 * Writes one downloaded file under the download content path on a worker thread, decompressing it
 * when its URL ends in "zip". It then posts the completion action to DownloadManager's main-thread
 * queue. The completion is posted after either branch, including when the write throws and only
 * the message is logged.
 */
using System.IO;
using UnityEngine;
using BestHTTP;
using UnityEngine.Events;

namespace WelsaRix
{
    public class ProcessFileOnDrive
    {
        public byte[] data;
        public DownloadFileData fileData;
        public UnityAction onComplete;

        public void Process()
        {
			string targetPath = AppCoreDatas.Instance.downloadContentPath + fileData.targetPath;

			if (this._IsZipFile(fileData.url))
			{
				string pathToZip = AppCoreDatas.Instance.downloadTempPath + "/" + fileData.id + ".zip";
				int[] d = new int[1];
				lzip.decompress_File(null, targetPath, d, data, null);

				Debug.Log("DownloadManager: Unzip " + pathToZip);
			}
			else
			{
				try
				{
					FileManager.ClearDirectory(targetPath);
					File.WriteAllBytes(AppCoreDatas.Instance.downloadContentPath + "/" + fileData.targetPath, data);
				}
				catch (System.Exception e)
				{
					Debug.Log(e.Message);
				}
			}
			DownloadManager.Instance.EnqueueAction(onComplete);
		}

		private bool _IsZipFile(string url)
		{
			if (url.Length < 3)
			{
				return false;
			}
			// Unlike DownloadManager's check, this comparison is case-sensitive.
			string ext = url.Substring(url.Length - 3, 3);
			return ext == "zip";
		}
    }
}

/*
 * Reads files under the download content path as bytes or UTF-8 text and caches the bytes in
 * memory by relative file name. A NewSongDownloadOver event empties the cache so later reads see
 * new downloads. The cache is also emptied before an insert once its byte total has passed the
 * limit. Init sets the singleton and registers the listener only once.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;

namespace WelsaRix
{
	public class DownloadContentManager : Manager
	{
		private static DownloadContentManager s_instance = null;
		public static DownloadContentManager Instance
		{
			get
			{
				return s_instance;
			}
		}

		private const string fileRoot = "file:///";
		/// <summary>
		/// Byte limit, checked before each insert, so the total can exceed it by the size of the
		/// last file added.
		/// </summary>
		private const long MAX_CACHE_BYTE = 100000000;
		private Dictionary<string, byte[]> resourceCache = new Dictionary<string, byte[]>();
		private Dictionary<string, Texture2D> resourceCacheWWW = new Dictionary<string, Texture2D>();
		private long totalByte = 0;

		public override void Init()
		{
			if (s_instance != null)
			{
				return;
			}
			s_instance = this;
	
			EventManager.Instance.RegisterEvent(this, EventSignal.NewSongDownloadOver, _OnResourceDownloaded);
		}

		public string LoadResource(string file)
		{
			byte[] data = LoadBinaryResource(file);
			if (data == null)
			{
				// A missing or unreadable file yields an empty string, not null.
				return string.Empty;
			}
			return System.Text.Encoding.UTF8.GetString(data);
		}

		public byte[] LoadBinaryResource(string file)
		{
			if (this.resourceCache.ContainsKey(file))
			{
				return this.resourceCache[file];
			}

			byte[] data;

			try
			{
				data = File.ReadAllBytes(AppCoreDatas.Instance.downloadContentPath + file);
			}
			catch (System.Exception)
			{
				Debug.Log("[NO DATA] : " + file);
				// Failed reads return null and are not cached, so the next call tries the disk
				// again.
				return null;
			}
			
			this._AddCache(file, data);
			return data;
		}

		private void _OnResourceDownloaded(object obj)
		{
			_ClearCache();
		}

		private bool _NeedClearCache()
		{
			return this.totalByte > MAX_CACHE_BYTE;
		}

		private void _ClearCache()
		{
			this.resourceCache.Clear();
			this.totalByte = 0;
		}

		private void _AddCache(string file, byte[] data)
		{
			if (this._NeedClearCache())
			{
				this._ClearCache();
			}
			this.resourceCache[file] = data;
			this.totalByte += data.Length;
		}
	}
}

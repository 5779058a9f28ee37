/*
 * Shows the master's avatar in a RawImage and owns the loaded resource. A new avatar is loaded
 * only when the master id differs from the one shown. The old resource is destroyed on change and
 * on disable. On a sort request it asks for the master avatar to be downloaded first if missing,
 * and reloads when that exact avatar finishes downloading.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace WelsaRix
{
	[RequireComponent(typeof(RawImage))]
	public class MasterAvatar : MonoBehaviour
	{
		#region Variables
		private RawImage _avatar;
		private string   _avatarPath;
		/// <summary>
		/// -1 means nothing loaded, which forces the next update to load.
		/// </summary>
		private int      _avatarId = -1;
		#endregion

		#region Messages
		private void Awake()
		{
			_avatar = GetComponent<RawImage>();
		}

		private void OnEnable()
		{
			_OnMasterAvatarUpdated(null);
		}

		/// <summary>
		/// Releasing here and resetting the id makes the next OnEnable load again.
		/// </summary>
		private void OnDisable()
		{
			if (_avatarPath != null)
			{
				ResourceManager.Instance.DestroyResource(ResourceManager.avatarGroupId, _avatarPath, false);
				_avatarPath = null;
				_avatarId = -1;
			}
		}

		// Use this for initialization
		void Start()
		{
			EventManager.Instance.RegisterEvent(this, EventSignal.MasterChanged, _OnMasterAvatarUpdated);
			EventManager.Instance.RegisterEvent(this, EventSignal.AvatarDownloadSort, _OnAvatarDownloadSortOneAvatar);
			EventManager.Instance.RegisterEvent(this, EventSignal.AvatarDownloaded, _OnAvatarDownloaded);
		}

		private void _OnMasterAvatarUpdated(object info)
		{
			int avatarID = AppCoreDatas.Instance.MasterAvatarID;
			// Skips a reload when the master still has the same avatar.
			if (avatarID == _avatarId)
				return;

			_avatarId = avatarID;
			if (_avatarPath != null)
			{
				// Frees the previous texture before the new load replaces the path.
				ResourceManager.Instance.DestroyResource(ResourceManager.avatarGroupId, _avatarPath, false);
			}
			_avatarPath = AvatarPlayerData.Instance.LoadAvatarAsync(_avatarId.ToString(), _avatar);
		}

		private void OnDestroy()
		{
			EventManager.Instance.UnregisterEvent(this);
		}

		#region EventManager Events
		private void _OnAvatarDownloadSortOneAvatar(object arg)
		{
			int id = AppCoreDatas.Instance.MasterAvatarID;
			if (AvatarPlayerData.Instance.AvatarExistInFolder(id.ToString() + ".png"))
				return;

			List<int> vals = new List<int>();
			vals.Add(id);
			DownloadManager.Instance.DownloadAvatarsSetSortValues(vals);
		}

		private void _OnAvatarDownloaded(object arg)
		{
			string id = arg as string;
			if (id == null)
				return;

			// Resetting the id bypasses the same-id check so the newly downloaded file is loaded.
			if (id == AppCoreDatas.Instance.MasterAvatarID.ToString())
			{
				_avatarId = -1;
				_OnMasterAvatarUpdated(null);
			}
		}
		#endregion

		#endregion
	}
}

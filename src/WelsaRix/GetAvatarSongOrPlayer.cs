/*
 * Shows an avatar texture in a RawImage, either for the current song or for the player depending
 * on _songAvatar. It reloads on enable, on player changes when not in song mode, and whenever any
 * avatar download finishes. It also asks the download manager to give the player's avatar priority
 * when it is missing locally.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace WelsaRix
{
	[RequireComponent(typeof(RawImage))]
	public class GetAvatarSongOrPlayer : MonoBehaviour
	{
		#region Variables
		private RawImage      _avatar;
		private string        _avatarPath;
		[SerializeField]
		private bool          _songAvatar = false;
		#endregion

		#region Messages
		private void Awake()
		{
			_avatar = GetComponent<RawImage>();
		}
		// Use this for initialization
		void Start()
		{
			// Song avatars ignore player changes; they refresh only on enable and downloads.
			if (!_songAvatar)
			{
				EventManager.Instance.RegisterEvent(this, EventSignal.PlayerChanged, _OnPlayerAvatarUpdated);
			}
			EventManager.Instance.RegisterEvent(this, EventSignal.AvatarDownloadSort, _OnAvatarDownloadSortOneAvatar);
			EventManager.Instance.RegisterEvent(this, EventSignal.AvatarDownloaded, _OnAvatarDownloaded);
		}

		private void OnEnable()
		{
			// OnEnable runs before Start's registrations, so the first image comes from here.
			_OnPlayerAvatarUpdated(null);
		}

		private void _OnPlayerAvatarUpdated(object info)
		{
			string avatarID = string.Empty;
			if (_songAvatar)
			{
				string songID = GameManager.Instance.CurrentSongID.ToString();
				avatarID = AvatarPlayerData.Instance.GetAvatarFromSongID(songID).ToString();
			}
			else
			{
				avatarID = AppCoreDatas.Instance.AvatarID.ToString();
			}
			if (string.IsNullOrEmpty(avatarID))
			{
				Debug.Log("No avatar ID found");
				return;
			}
			_avatarPath = AvatarPlayerData.Instance.LoadAvatarAsync(avatarID, _avatar);
		}

		private void OnDestroy()
		{
			EventManager.Instance.UnregisterEvent(this);
		}

		#region EventManager Events
		/// <summary>
		/// Uses the player's avatar id even in song mode, and skips the request when its png is
		/// already in the folder.
		/// </summary>
		private void _OnAvatarDownloadSortOneAvatar(object arg)
		{
			int id = AppCoreDatas.Instance.AvatarID;
			if (AvatarPlayerData.Instance.AvatarExistInFolder(id.ToString() + ".png"))
				return;

			List<int> vals = new List<int>();
			vals.Add(id);
			DownloadManager.Instance.DownloadAvatarsSetSortValues(vals);
		}

		private void _OnAvatarDownloaded(object arg)
		{
			// Any downloaded id reloads this avatar; it is not compared with the one shown.
			string id = arg as string;
			if (id == null)
				return;

			_OnPlayerAvatarUpdated(null);
		}
		#endregion

		#endregion
	}
}

/*
 * Plays the avatar part of the recap. InitValues stores the completion callback, looks up the
 * avatar tied to the current song and the avatar granted by the song-end rewards, and fires
 * "Show". It then fires one of three outcome triggers on both animators, chosen against the list
 * of avatars owned before the song.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace WelsaRix
{
	/// <summary>
	/// Reward step
	/// </summary> // covers avatar reward
	public class RewardStep : MonoBehaviour
	{
		[Header("REWARD")]
		public				Animator	animator;
		
		[SerializeField]
		public				Animator	avatarObjectAnimator;

		private				UnityEngine.Events.UnityAction	_onComplete;

		/// <summary>
		/// The trigger names are used as they stand: "AvatarGained" marks an avatar that was
		/// already owned, while "AvatarGaining" marks a new one.
		/// </summary>
		private const string avatarGainedTriggerName = "AvatarGaining";
		private const string avatarAlreadyOwnedTriggerName = "AvatarGained";
		private const string avatarNotGainedTriggerName = "AvatarLocked";
		
		void Awake()
		{
			animator	 = GetComponent<Animator>();
		}
        
		public void InitValues( UnityEngine.Events.UnityAction onComplete, SongEnd songEnd, List<int> previousAvatar)
		{
			_onComplete				= onComplete;
			
			string mapID = GameManager.Instance.CurrentSongID;
			int avatarID = AvatarPlayerData.Instance.GetAvatarFromSongID(mapID);
			int playerReward = _GetPlayerAvatar( songEnd.xpDetails.rewards );

			animator.SetTrigger( "Show" );
			//Setup avatar here

			_StartStep(playerReward, avatarID, previousAvatar);
		}

		private void _StartStep( int avatarGained, int mapAvatarID, List<int> previousAvatar)
		{
			_AnimateAvatar(avatarGained, mapAvatarID, previousAvatar);
		}

		private void _AnimateAvatar( int avatarGained, int mapAvatarID, List<int> ownedAvatars)
		{
			// Example: owned {3}, gained -1, map avatar 3 gives already-owned; owned {}, gained 7
			// gives gaining plus the win sound; owned {}, gained -1 gives locked.
			if ( ownedAvatars.Contains( avatarGained ) || ownedAvatars.Contains( mapAvatarID ) ) {
				animator.SetTrigger(avatarAlreadyOwnedTriggerName);
				avatarObjectAnimator.SetTrigger(avatarAlreadyOwnedTriggerName);
			} else if ( avatarGained != -1 && false == ownedAvatars.Contains( avatarGained ) ) {
				AudioManagerScript.Instance.Play(SoundIDEnum.RecapAvatarWin, 1f);
				animator.SetTrigger(avatarGainedTriggerName);
				avatarObjectAnimator.SetTrigger(avatarGainedTriggerName);
			} else if ( avatarGained == -1 ) {
				animator.SetTrigger(avatarNotGainedTriggerName);
				avatarObjectAnimator.SetTrigger(avatarNotGainedTriggerName);
			}
		}

		private void _SetupAvatartWidget(string triggerName)
		{
			avatarObjectAnimator.SetTrigger(triggerName);
		}



		private void _GoToNextStep()
		{
			_onComplete();
		}

		/// <summary>
		/// Waits until Awake has assigned animator before it resets both animators.
		/// </summary>
		public void Reset()
		{
			UIManager.Instance.WaitUntil( () => animator != null,
										  ()=>
										  {
											  avatarObjectAnimator.SetTrigger( "Reset" );
											  animator.SetTrigger( "Reset" );
										  }
										);
		}
		
		/// <summary>
		/// Returns the value of the first reward whose reason is "starsGained" and reports that
		/// unlock; an empty list or a list without such a reward returns -1.
		/// </summary>
		public int _GetPlayerAvatar(List<Reward> playerRewardList)
		{
			for (int i = 0; i < playerRewardList.Count; ++i)
			{
				Reward playerReward = playerRewardList[i];
				string mapID = GameManager.Instance.lastMapPlayed;
				
				if (playerReward.reason == "starsGained")
				{
					DNAManager.Instance.SendItemUnlock( playerReward.type, playerReward.type, playerReward.reason );
					
					return playerReward.value;
				}
			}
			
			return -1;
		}
	}
}

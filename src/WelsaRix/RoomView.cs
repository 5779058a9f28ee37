/*
 * Shows the room number and the paired state, and handles leaving the room. While the object is
 * enabled, it refreshes the display on disconnect, master-change and room-joined events. The
 * unboard button opens a MetaPopup whose quit button sends the leave-room message, resets the UI
 * and raises DisconnectChromecast, and whose cancel button hides the popup.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace WelsaRix
{
	public class RoomView : MonoBehaviour 
	{
		[SerializeField]
		private Text _roomNumber;
		[SerializeField]
		private Button _onboardButton;
		[SerializeField]
		private Button _unboardButton;
			
		private Animator _viewAnimator;

		void Awake()
		{
			_viewAnimator = GetComponent<Animator>();
			// Added once in Awake, so OnDisable does not remove it.
			_onboardButton.onClick.AddListener( () => { UIManager.Instance.ShowView( ControllerViewID.OnBoardingView ); } );
		}

		private void _CallbackQuit()
		{
			AudioManagerScript.Instance.Play( SoundIDEnum.Snap, 1f);
			_HandleRoomQuit();
		}
		
		private void _CallbackCancel()
		{
			AudioManagerScript.Instance.Play( SoundIDEnum.Snap, 1f);
			UIManager.Instance.HideView( ControllerViewID.MetaPopup );
		}

		void OnEnable()
		{
			EventManager.Instance.RegisterEvent( this, EventSignal.Disconnected, _OnGameServerDisconnected );
			EventManager.Instance.RegisterEvent( this, EventSignal.MasterChanged, _OnMasterChanged );
			EventManager.Instance.RegisterEvent( this, EventSignal.RoomJoined, _OnMasterChanged );

			ManageDisplay();

			// Added on every enable and removed with RemoveAllListeners in OnDisable, so clicks do
			// not stack up across enable cycles.
			_unboardButton.onClick.AddListener(
				() =>
				{
					_UnboardButtonClick();
				}
			);
		}

		private void _UnboardButtonClick()
		{
			Localization.LocalizationManager localManager = Localization.LocalizationManager.Instance;
			UIManager uim = UIManager.Instance;
			MetaPopup metaPopup	= uim.GetController<MetaPopup>( ControllerViewID.MetaPopup );
			string msg = localManager.GetLocalizedString( Localization.LocalizationManager.META_PP_TITLE_QUIT_ROOM, new List<object>{ AppCoreDatas.Instance.roomNumber } );
			// On DanceView the popup counts down for 5 s; on every other page it shows a plain
			// warning.
			if ( uim.CurrentPage == ControllerViewID.DanceView )
			{
				string textToUpdate = localManager.GetLocalizedString( Localization.LocalizationManager.META_PP_CLOSE_IN );
				MetaPopup.CoutdownTimer timer	= new MetaPopup.CoutdownTimer();
				timer.textToUpdate				= textToUpdate;
				timer.timeDuration = 5f;
				metaPopup.SetCoutdownPopup( msg, _CallbackCancel, _CallbackQuit, textToUpdate, timer );
			}
			else
			{
				metaPopup.SetWarningPopup( string.Empty, _CallbackCancel, _CallbackQuit, msg );
			}

			uim.ShowView( ControllerViewID.MetaPopup );
		}
		
		void OnDisable()
		{
			_unboardButton.onClick.RemoveAllListeners();
			EventManager.Instance.UnregisterEvent( this );
		}

		private void _OnMasterChanged( object obj )
		{
			ManageDisplay();
		}

		/// <summary>
		/// The "Onboarded" animator bool follows IsPaired; the layout rebuild of the unboard button
		/// is delayed by one frame.
		/// </summary>
		public void ManageDisplay()
		{
			_roomNumber.text						= AppCoreDatas.Instance.roomNumber.ToString();
			_viewAnimator.SetBool( "Onboarded", AppCoreDatas.Instance.IsPaired );
			UIManager.Instance.DelayFrameCall( delegate { LayoutRebuilder.MarkLayoutForRebuild( _unboardButton.GetComponent<RectTransform>() ); }, 1 );
		}
		

		
		private void _HandleRoomQuit()
		{
			ConnectionManager.Instance.SendLeaveRoomObject();
			UIManager.Instance.ResetPlayerLeaveRoom();
			EventManager.Instance.SendEvent( EventSignal.DisconnectChromecast );
		}

		private void _OnGameServerDisconnected( object info )
		{
			ManageDisplay();
		}

		private void _RebuildLeaveBtnLayout()
		{
		}
	}
}

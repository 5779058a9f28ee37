/*
 * Runs the end-of-song recap screen as a chain of steps. Just before the view shows, it resets the
 * header, score, level and reward steps, shows the header view, hides the monetization view,
 * registers for navigation, song-start and avatar events, and takes a snapshot of the unlocked
 * avatars. It then starts the header step. Each step receives a callback that starts the next one:
 * header, then score, then level, then reward. When the reward step ends, the replay and continue
 * buttons appear and three achievements unlock 0.5 s apart. Replay and continue lead to the lobby
 * or the coverflow; only the master sends the navigation messages.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Opencoding.CommandHandlers;
using Opencoding.Console;
using Utils;
using Localization;
using Analytics;

namespace WelsaRix
{
	/// <summary>
	/// Recap Score View
	/// </summary>
	public class RecapScoreView : ControllerView
	{
		/// <summary>
		/// Only InCoverflow is ever assigned, in _OnSongNavRest.
		/// </summary>
		private enum MasterState
		{
			InScoreRecap,
			InCoverflow,
		}
		
		[Header( "Steps" )]
		[SerializeField]
		private HeaderStep _headerStepScript;
		[SerializeField]
		private ScoreStep _scoreStepScript;
		[SerializeField]
		private LevelStep _levelStepScript;
		[SerializeField]
		private RewardStep _rewardStepScript;
		
		[Header( "Buttons" )]
		[SerializeField]
		private GameObject _buttonsContainer;
		[SerializeField]
		private Button _replayBtn;
		[SerializeField]
		private Button _continueBtn;
		
		private Animator _recapScoreViewAnimator;
		[HideInInspector]
		public SongEnd		songEnd;
		private int			_wonCoins;
		private MasterState	_masterState;
		private SongStart	_songStart; // Track the song start message

		[SerializeField] private LeanTweenType _tweenCoinDurationType = LeanTweenType.linear;
		[SerializeField] private float _tweenAddDurationFinishedCoin = 0.5f;
		
		/// <summary>
		/// Copy of AppCoreDatas.UnlockedAvatars taken in _OnPreShow before the recap chain starts;
		/// it is later passed to RewardStep to choose between the owned, gained and locked avatar
		/// animations.
		/// </summary>
		private List<int> _previousAvatar=new List<int>();

		private FPSManager.FPSValue _FPSValue = FPSManager.FPSValue.MAX_FPS;

		/// <summary>
		/// One array serves as both the show list and the hide list, and it holds only
		/// MonetizationView.
		/// </summary>
		private readonly ControllerViewID[] _modules = { ControllerViewID.MonetizationView };
		
		//constructor
		public RecapScoreView()
		{
		}
		#region BASE CONTROLLER FUNCTIONS
		/// <summary>
		/// Runs once to set the view identity and wire both buttons; each button plays the Snap
		/// sound before it acts.
		/// </summary>
		protected override void _OnInitialize()
		{
			_id				= ControllerViewID.RecapScoreView;
			_type			= ControllerView.ViewType.Screen;

			_replayBtn.onClick.AddListener( () =>
			{
				AudioManagerScript.Instance.Play( SoundIDEnum.Snap, 1f);
				_Replay();
			} );
			_continueBtn.onClick.AddListener( () =>
			{
				AudioManagerScript.Instance.Play( SoundIDEnum.Snap, 1f);
				_Continue();
			} );
			
			_recapScoreViewAnimator		= GetComponent<Animator>();
		}

		public override ControllerViewID[] GetModulesToShow()
		{
			return _modules;
		}
		
		protected override void _OnPreShow( ControllerView contrViewToHide )
		{
			// Reset runs first so every step animator gets its "Reset" trigger before
			// _LaunchRecapSequence sends the header step its "Show".
			Reset();
			FPSManager.Instance.SetFPSForCurrentView(_FPSValue);

			UIManager uiManager = UIManager.Instance;
			HeaderView headerView = UIManager.Instance.GetController<HeaderView>( ControllerViewID.HeaderView );
			uiManager.ShowView( headerView, contrViewToHide );
			uiManager.HideView(ControllerViewID.MonetizationView, contrViewToHide,null);
			if (uiManager.IsFTUESongCompleteDone()) {
				headerView.RoomView( true );
			}

			_RegisterEvent( EventSignal.SongNavRest, _OnSongNavRest );
			_RegisterEvent( EventSignal.ShowLobby, _OnShowLobby );
			_RegisterEvent( EventSignal.SongStart, _OnSongStart );
			_RegisterEvent (EventSignal.AvatarDownloadSort, _OnAvatarDownloadSortOneAvatar);

			AppCoreDatas appCoreDatas = AppCoreDatas.Instance;
			GameManager gameManager = GameManager.Instance;
			string mapPlayed = gameManager.lastMapPlayed;
			// A new list, so later changes to UnlockedAvatars do not change this snapshot.
			_previousAvatar = new List<int>(AppCoreDatas.Instance.UnlockedAvatars);
			
			ConnectionManager.Instance.SendDancerCardObject();
			ConnectionManager.Instance.SendIngameMessages();
			
			// Launch Recap Sequence			
			_LaunchRecapSequence();
		}

		/// <summary>
		/// First link of the chain; _OnRecapHeaderStepEnd runs when the header step reports
		/// completion.
		/// </summary>
		private void _LaunchRecapSequence()
		{
			_headerStepScript.gameObject.SetActive( true );
			_headerStepScript.InitValues( _OnRecapHeaderStepEnd , true);
			PlaySound( SoundIDEnum.Multiplayer_RankWinner );
		}

		protected override bool _OnBack( bool fromKey )
		{
			return true;
		}

		/// <summary>
		/// When the player is kicked while the dancer card popup still holds the task set by
		/// _Continue, the task is cleared so it cannot run later, and the FTUE song-complete step
		/// is recorded as done.
		/// </summary>
		protected override void _OnPlayerKicked(bool roomClosed)
		{
			UIManager uiManager = UIManager.Instance;
			EditDancerCardPopupView editDancerCardPopupView = uiManager.GetController<EditDancerCardPopupView>( ControllerViewID.EditDancerCardPopup );
			if (editDancerCardPopupView.OnPreHideSpecialTask != null) {
				editDancerCardPopupView.OnPreHideSpecialTask = null;
				uiManager.SaveFTUESongCompleteDone();
			}
		}
		
		public override ControllerViewID[] GetModulesToHide()
		{
			return _modules;
		}	
		
		protected override void _OnPreHide( ControllerView contrViewToShow )
		{
			UIManager uiManager = UIManager.Instance;
			uiManager.HideView(ControllerViewID.MonetizationView, contrViewToShow);
			
			HeaderView headerView = UIManager.Instance.GetController<HeaderView>( ControllerViewID.HeaderView );
			uiManager.HideView( headerView, contrViewToShow );
			headerView.RoomView( false );
		}

		protected override void _OnReFocus( ControllerView popupHide)
		{
			FPSManager.Instance.SetFPSForCurrentView(_FPSValue);
		}

		/// <summary>
		/// A master change re-evaluates who sees the replay button, and it also fires the
		/// container's "Show" trigger again.
		/// </summary>
		protected override bool _OnMasterChanged( ControllerChange controlChange )
		{
			_DisplayReplayContinueBtn();
			return true;
		}
		
		/// <summary>
		/// Looks up the avatar of the last map played and returns early if that avatar is already
		/// in the local folder; otherwise it asks DownloadManager to download a list holding that
		/// single ID.
		/// </summary>
		private void _OnAvatarDownloadSortOneAvatar(object arg)
		{
			List<int> setNow = null;
			//Only for one avatar now
			AvatarPlayerData avatarData = AvatarPlayerData.Instance;
			int avatarID = avatarData.GetAvatarFromSongID( GameManager.Instance.lastMapPlayed );
			if (AvatarPlayerData.Instance.AvatarExistInFolder( avatarID.ToString()))
			{
				return;
			}
			
			setNow = new List<int>();
			setNow.Add(avatarID);
			
			if (setNow != null)
			{
				DownloadManager.Instance.DownloadAvatarsSetSortValues(setNow);
			}
		}
		

		#endregion BASE CONTROLLER FUNCTIONS
		
		/// <summary>
		/// Replay is visible only to the master, and only once the FTUE song-complete step is done
		/// or the player is a TU6 player; every other player sees only continue.
		/// </summary>
		private void _DisplayReplayContinueBtn()
		{
			_buttonsContainer.GetComponent<Animator>().SetTrigger( "Show" );
			if ( AppCoreDatas.Instance.PlayerIsMaster ) {
				UIManager uiManager = UIManager.Instance;
				if (uiManager.IsFTUESongCompleteDone() || uiManager.IsTU6Player()) {
					_replayBtn.gameObject.SetActive( true );
				} else {
					_replayBtn.gameObject.SetActive( false );
				}
			} else {
				// Hide button for slave players
				_replayBtn.gameObject.SetActive( false );
			}
		}
		
		/// <summary>
		/// Goes to the lobby for the current song when _HasFreeSongFTUEBeenDone allows it;
		/// otherwise it behaves exactly like the continue button.
		/// </summary>
		private void _Replay(bool isTweenFinished = false)
		{
			if (_HasFreeSongFTUEBeenDone()) {
				ConnectionManager.Instance.SendSelectSongObject(GameManager.Instance.CurrentSongID);
				_ShowLobby();
			} else {
				_Continue();
			}
		}

		/// <summary>
		/// Example: the FTUE free-song step is not done, Coins is 100 and Price is 150, so this
		/// returns false and _Replay falls back to _Continue.
		/// </summary>
		private bool _HasFreeSongFTUEBeenDone()
		{
			if (UIManager.Instance.IsFTUEFreeSongNoCoinsDone()) {
				return true;
			}

			return AppCoreDatas.Instance.Coins >= SongData.Instance.Price;
		}
		
		private void _Continue()
		{
			UIManager uim = UIManager.Instance;
			bool isFTUE = uim.IsFTUESongCompleteDone();
			// A TU6 player who has not finished the FTUE continues at once and has the completion
			// recorded afterwards.
			if (isFTUE || uim.IsTU6Player()) {
				_ContinueBehavior();
				if (!isFTUE) {
					uim.SaveFTUESongCompleteDone();	
				}
			} else {
				EditDancerCardPopupView editDancerCardPopupView = uim.GetController<EditDancerCardPopupView>( ControllerViewID.EditDancerCardPopup );
				// Without the FTUE done, continuing waits for the dancer card popup: its pre-hide
				// task records completion and then continues.
				editDancerCardPopupView.OnPreHideSpecialTask = delegate
				{
					uim.SaveFTUESongCompleteDone();
					_ContinueBehavior();
				};
				uim.ShowView(editDancerCardPopupView);
			}
		}

		/// <summary>
		/// Every player switches to the coverflow locally; only the master also sends the continue
		/// and song-selection messages.
		/// </summary>
		private void _ContinueBehavior()
		{
			_ShowCoverflow();
			if ( AppCoreDatas.Instance.PlayerIsMaster ) {
				ConnectionManager.Instance.SendNavContinueAtSong();
				ConnectionManager.Instance.SendSongSelectionObject();
			}
		}

		private void Reset()
		{
			_headerStepScript.Reset();
			_scoreStepScript.Reset();
			_levelStepScript.Reset();
			_rewardStepScript.Reset();
			_buttonsContainer.GetComponent<Animator>().SetTrigger( "Reset" );
		}
		
		/// <summary>
		/// Header end starts the score step with _OnRecapScoreStepEnd as its completion callback.
		/// </summary>
		private void _OnRecapHeaderStepEnd()
		{
			_scoreStepScript.InitValues( _OnRecapScoreStepEnd );
		}

		/// <summary>
		/// Animator speed returns to 1 here because ScoreStep.StartStep sets its animator speed to
		/// 0 while the score tween runs.
		/// </summary>
		private void _OnRecapScoreStepEnd()
		{
			_headerStepScript.animator.speed = 1.0f;
			_scoreStepScript.animator.speed = 1.0f;
			_levelStepScript.InitValues( _OnRecapLevelStepEnd, songEnd );
		}

		private void _OnRecapLevelStepEnd()
		{
			_rewardStepScript.InitValues( _OnRecapRewardStepEnd, songEnd, _previousAvatar );
		}

		private void _OnRecapRewardStepEnd()
		{
			_DisplayReplayContinueBtn();
			FirstPartyManager.Instance.UnlockGoldDancerAchievement( GameManager.Instance.goldMoveCount );
			// Achievements are staggered: gold unlocks at once, perfect after 0.5 s, and dance
			// master after a further 0.5 s (1.0 s in total).
			UIManager.Instance.DelayTimeCall( 0.5f, UnlockPerfectDancerAchievement );
		}

		public void UnlockPerfectDancerAchievement()
		{
			FirstPartyManager.Instance.UnlockPerfectDancerAchievement( GameManager.Instance.perfectMoveCount );
			UIManager.Instance.DelayTimeCall( 0.5f, UnlockDanceMasterAchievement );
		}

		public void UnlockDanceMasterAchievement()
		{
			FirstPartyManager.Instance.UnlockDanceMasterAchievement( GameManager.Instance.danceCount );
		}
		
		#region FUNCTIONS CALLBACKS
		
		//Receive event
		private void _OnSongNavRest( object obj )
		{   
			// Only the master reads the song and category from the event and opens the coverflow.
			_masterState = MasterState.InCoverflow;
			if ( AppCoreDatas.Instance.PlayerIsMaster ) {
				SongClickedData cData = obj as SongClickedData;
				GameManager.Instance.SetCurrentSongID( cData.songID, cData.category ); // set songID now used for leaderboard
				_ShowCoverflow();
			}
		}

		//Receive event
		private void _OnShowLobby( object obj )
		{
			// The master takes the song from the event but keeps the current category; every
			// player then opens the lobby.
			if ( AppCoreDatas.Instance.PlayerIsMaster )
			{
				SongSelected onShowLobby = obj as SongSelected;
				GameManager.Instance.SetCurrentSongID(onShowLobby.song, GameManager.Instance.CurrentCategoryID);
			}
			
			_ShowLobby();
		}
		
		/// <summary>
		/// Starts the game with the received SongStart message and switches to DanceView.
		/// </summary>
		private void _OnSongStart( object obj )
		{
			SongStart onSongStart = obj as SongStart;
			GameManager.Instance.GameStart( onSongStart );
			UIManager.Instance.ShowView( ControllerViewID.DanceView, null );
		}
		#endregion FUNCTIONS CALLBACKS

		#region FUNCTIONS VIEW
		
		private void _ShowCoverflow()
		{
			AppCoreDatas appCoreData = AppCoreDatas.Instance;
			UIManager uiManager = UIManager.Instance;
			CoverFlowView coverFlowView	= uiManager.GetController<CoverFlowView>( ControllerViewID.CoverFlowView );
			// The not-enough-coin state is set only for the master in a non-VIP room, while the
			// rate-us state is set for everyone.
			if ( false == appCoreData.IsRoomVIP) {
				if ( appCoreData.PlayerIsMaster ) {
					coverFlowView.SetNotEnoughCoinState();
				}
			}
			coverFlowView.SetRateUsState();
			uiManager.ShowView( coverFlowView );
		}
		
		private void _ShowLobby()
		{
			AppCoreDatas appCoreData = AppCoreDatas.Instance;
			UIManager uiManager = UIManager.Instance;
			LobbyView lobbyView	= uiManager.GetController<LobbyView>( ControllerViewID.LobbyView );
			// The lobby is always told that the coverflow was the previous view, whichever path
			// led here.
			lobbyView.PreviousControllerViewIDShowed = ControllerViewID.CoverFlowView;
			if ( false == appCoreData.IsRoomVIP) {
				if ( appCoreData.PlayerIsMaster ) {
					lobbyView.SetNotEnoughtPPState();
				}
			}

			uiManager.ShowView( lobbyView );
		}

		#endregion FUNCTIONS VIEW
	}
}

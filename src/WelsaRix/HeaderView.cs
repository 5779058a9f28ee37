/*
 * Drives the header bar: back, shop and dancer-card buttons, background objects and the footer.
 * ManageButtonsDisplay derives each button's visibility from the current page, the master flag and
 * tutorial progress, recording it in bit flags. It reruns on pre-show, master change and player
 * join. A back press on the dance view opens a countdown popup offering to leave the song or the
 * room. Either choice leads to a confirmation popup whose yes path sends the stop or leave
 * messages.
 */
using System.Collections.Generic;
using Localization;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace WelsaRix {
public class HeaderView : ControllerView
{
	/// <summary>
	/// Distinct bits, so the states combine in _buttonsState.
	/// </summary>
	private enum ButtonState
	{
		BackOn = 1,
		ShopOn = 1 << 1,
		DancerCardOn = 1 << 2,
	}

	private ControllerViewID[] _noShopViews = new ControllerViewID[]
	{
		ControllerViewID.RecapScoreView,
		ControllerViewID.DanceView,
		ControllerViewID.SearchView
	};
	
	[Header( "Background" )]
	[SerializeField] private GameObject[] _backgroundObject;
	
	[Header( "Room View" )]
	[SerializeField] private RoomView 	_roomView;
	
	[Header( "Footer" )]
	[SerializeField] private RectTransform	_footer;
	
	[Header( "Back Button" )]
	[SerializeField] private RectTransform	_backButton;
	[SerializeField] private Button 		_backButtonAnim;
	
	[Header( "Dancer Card Button" )]
	[SerializeField] private RectTransform 	_dancerCardButton;
	
	[Header( "Shop Button" )]
	[SerializeField] private RectTransform 	_shopButton;
	[SerializeField] private Button 		_shopButtonAnim;
	[SerializeField] private Button 		_walletShopButton;
	[SerializeField] private RectTransform 	_shopNotif;

	[Header( "Coin prefab instantiation" )]
	[SerializeField] private GameObject 	_coinPrefabParent;
	[SerializeField] private GameObject 	_coinPrefab;

	private Animator				_backAnimation;
	private Animator				_shopButtonAnimator;

	/// <summary>
	/// Once set by _ShowShop, the promo notification stays hidden on later refreshes.
	/// </summary>
	private bool 					_shopNotifAlreadyDisplayed;
	
	private ButtonState				_buttonsState;
	
	public bool IsBackShowed
	{
		get { return (_buttonsState & ButtonState.BackOn)>0; }
	}
	
	protected override void _OnInitialize()
	{
		_id = ControllerViewID.HeaderView;
		_type = ViewType.Module;
		
		_AddEvent();
		_InitButtonState();
	}

	private void _InstantiateCoin()
	{
		var obj = Instantiate( _coinPrefab );
		BasicFunc.SetParent( obj, _coinPrefabParent );
	}

	private void _AddEvent()
	{
		_backButtonAnim.onClick.AddListener( ()=>
		{
			UIManager.Instance.ManageBack( false );
		} );
		
		_shopButtonAnim.onClick.AddListener( ()=>
		{
			_ShowShop();
		} );
		
		_walletShopButton.onClick.AddListener(()=> {
			// Opens the shop on the coin tab.
			UIManager.Instance.GetController<ShopView>( ControllerViewID.ShopView ).TabToOpen = ShopManager.ShopItemType.Coin;
			_ShowShop();
		});

		_backAnimation = _backButtonAnim.GetComponent<Animator>();
		_shopButtonAnimator = _shopButtonAnim.GetComponent<Animator>();
	}

	private void _ShowShop()
	{
		_shopNotifAlreadyDisplayed = true;
		UIManager.Instance.ShowShopView();
		DNAManager.Instance.shopViewSource = DNAManager.ShopViewSource.HeaderView;
		AudioManagerScript.Instance.Play( SoundIDEnum.Snap, 1f );
	}
	
	public void RoomView( bool display )
	{
		_roomView.gameObject.SetActive( display );
	}
	
	/// <summary>
	/// Seeds the flags from the editor-set active state so the first _ManageButtonState comparisons
	/// match what is shown.
	/// </summary>
	private void _InitButtonState()
	{
		if ( this._backButton.gameObject.activeSelf )
			_buttonsState |= ButtonState.BackOn;

		if ( this._shopButton.gameObject.activeSelf )
			_buttonsState |= ButtonState.ShopOn;
		
		if ( this._dancerCardButton.gameObject.activeSelf )
			_buttonsState |= ButtonState.DancerCardOn;
	}
	
	protected override void _OnPreShow( ControllerView contrViewToHide )
	{
		_RegisterEvent( EventSignal.PlayerJoined, _PlayerJoined );
		
		ManageButtonsDisplay();
	}

	/// <summary>
	/// Only non-key back presses on the dance view are intercepted, and returning true marks the
	/// back as handled. The animator's Default flag is set from whether the popup is now showing.
	/// </summary>
	protected override bool _OnBack(bool fromKey)
	{	
		var uiManager = UIManager.Instance;
		if(!fromKey && uiManager.CurrentPage == ControllerViewID.DanceView)
		{		
			var popupPauseDance = uiManager.GetController<MetaPopup>(ControllerViewID.MetaPopup);
			// Each choice opens a second, confirming popup with its own localization id, and only
			// its yes path ends the song or leaves the room.
			UnityAction localCloseSongAction = () => {
				_HandleRoomQuitPopup(() => {
					_EndSong(false);
				},2942);
			};

			UnityAction localCloseRoomAction = () => {
				_HandleRoomQuitPopup(() => {
					_EndSong(true);
				},2777);
			};

			_DisplaypopupQuitRoomLeaveSong(localCloseSongAction,localCloseRoomAction,2942);
			_backAnimation.SetBool("Default", !popupPauseDance.IsShowed);	
			return true;
		}

		return false;
	}
	
	protected override bool _OnMasterChanged( ControllerChange controlChange )
	{
		ManageButtonsDisplay();
		return true;
	}

	private void _PlayerJoined( object obj )
	{
		ManageButtonsDisplay();
	}

	private void _DisplaypopupQuitRoomLeaveSong(UnityAction quitSong, UnityAction quitRoom,int locIDText )
	{
		AudioManagerScript.Instance.Play( SoundIDEnum.Snap, 1f );
		MetaPopup popupGeneric = UIManager.Instance.GetController<MetaPopup>( ControllerViewID.MetaPopup );
		
		var uiManager = UIManager.Instance;
		LocalizationManager localizationManager = LocalizationManager.Instance;
		string titleKey = localizationManager.GetLocalizedString(LocalizationManager.META_PP_CLOSE_IN);
		string txtKey = localizationManager.GetLocalizedString(LocalizationManager.META_PP_TITLE_WHAT_WANNA_DO);
		
		var popup = new MetaPopup.CoutdownTimer();
		popup.textToUpdate = titleKey;
		popup.timeDuration = 5;

		GenericButton quitSongButton = null;
		// Only the master gets a leave-song button. Others pass null.
		if (AppCoreDatas.Instance.PlayerIsMaster)
			quitSongButton = uiManager.CreateTemplateButton(quitSong, localizationManager.GetLocalizedString(LocalizationManager.META_PP_LEAVE_MAP),GenericButton.ButtonPopupType.No);

		var quitRoomButton = uiManager.CreateTemplateButton(quitRoom, localizationManager.GetLocalizedString(LocalizationManager.META_PP_LEAVE_ROOM), GenericButton.ButtonPopupType.QuitRoom);

		popupGeneric.SetCountdownPopup(txtKey, quitSongButton, quitRoomButton, titleKey, popup);
		popupGeneric.CloseTouchedScreen = true;
		UIManager.Instance.ShowView(popupGeneric);
	}
	
	private void _HandleRoomQuitPopup( UnityAction callbackYes ,int locIDText)
	{
		AudioManagerScript.Instance.Play( SoundIDEnum.Snap, 1f );
		
		MetaPopup popupGeneric = UIManager.Instance.GetController<MetaPopup>( ControllerViewID.MetaPopup );
		
		LocalizationManager localizationManager = LocalizationManager.Instance;
		var replace = new List<object> { AppCoreDatas.Instance.roomNumber };
		string titleKey = localizationManager.GetLocalizedString(LocalizationManager.META_PP_CLOSE_IN);
		string txtKey = localizationManager.GetLocalizedString(locIDText, replace);
		var songId = GameManager.Instance.CurrentSongID;
		var songData = SongData.Instance;
		// Masters on a PayCoins song get an extra warning appended to the text.
		if(AppCoreDatas.Instance.PlayerIsMaster && songData.GetSongType(songId) == SongData.SongType.PayCoins)
		{
			string textLocalized2 = localizationManager.GetLocalizedString(LocalizationManager.META_PP_WARNING);
			txtKey += "\n \n" + textLocalized2;
		}
		
		var popup = new MetaPopup.CoutdownTimer();
		popup.textToUpdate = titleKey;
		popup.timeDuration = 5;
		
		popupGeneric.SetCoutdownPopup( txtKey, _CallbackCancel, callbackYes, titleKey, popup );
		popupGeneric.CloseTouchedScreen = true;
		UIManager.Instance.ShowView( popupGeneric );	
	}
	
	private void _CallbackCancel()
	{
		AudioManagerScript.Instance.Play( SoundIDEnum.SnapBack, 1f );
		UIManager.Instance.HideView( ControllerViewID.MetaPopup );
	}
	
	private void _EndSong( bool endSong )
	{
		AudioManagerScript.Instance.Play( SoundIDEnum.SwishSmall, 1 );
		_AdFinished(endSong );
	}

	private void _AdFinished(bool endSong) 
	{
		var reason = DNAManager.LevelStopReason.PlayerQuitSong;
		
		AudioManagerScript.Instance.Play( SoundIDEnum.Snap, 1 );
		
		UIManager.Instance.HideView( ControllerViewID.DynamicPopup );

		// endSong false stops the song for the room. true logs a leave-room stop, sends the
		// leave-room message and resets the player's room state.
		if(!endSong)
		{
			ConnectionManager.Instance.SendSongStop();
			DNAManager.Instance.SendLevelStop(null, reason);
		}
		else
		{
			reason = DNAManager.LevelStopReason.PlayerLeaveRoom;
			DNAManager.Instance.SendLevelStop(null, reason);
			ConnectionManager.Instance.SendLeaveRoomObject();	
			UIManager.Instance.ResetPlayerLeaveRoom();
		}
	}
	
	public void ManageButtonsDisplay()
	{
		bool playerIsMaster = AppCoreDatas.Instance.PlayerIsMaster;

		UIManager uiManager = UIManager.Instance;
		bool isLoungeView = uiManager.CurrentPage == ControllerViewID.LobbyView;
		bool isTransitionToDancingView = uiManager.CurrentPage == ControllerViewID.SongLoadingView;
		bool isDancingView = uiManager.CurrentPage == ControllerViewID.DanceView;
		bool isRecapScoreView = uiManager.CurrentPage == ControllerViewID.RecapScoreView;
		bool isInShop = uiManager.CurrentPage == ControllerViewID.ShopView;

		bool isCoverflowLimited = uiManager.IsFTUECoverflowLimitedDone();
		bool isSongComplete = uiManager.IsFTUESongCompleteDone();

		bool isMaster = AppCoreDatas.Instance.PlayerIsMaster;
		_shopNotif.gameObject.SetActive(ShopManager.Instance.Promos && !_shopNotifAlreadyDisplayed);
		
		// Back is hidden in the lobby unless master or in the shop, during song loading unless
		// master, in the dance view until the song-complete tutorial is done, and always on the
		// recap. A non-master in LobbyView gets no back button.
		bool backOn = (!isLoungeView || playerIsMaster|| isInShop) && (!isTransitionToDancingView || playerIsMaster) && (!isDancingView || isSongComplete) && !isRecapScoreView;
		_backButton.gameObject.SetActive( _ManageButtonState( ButtonState.BackOn, backOn ) );

		// The shop button also waits for the coverflow-limited tutorial.
		bool shopOn = !isDancingView && !isRecapScoreView && isCoverflowLimited && !isInShop;
		bool dancerCardOn = !isDancingView && !isRecapScoreView ;
		
		_dancerCardButton.gameObject.SetActive( _ManageButtonState( ButtonState.DancerCardOn, dancerCardOn ) );
		
		bool newShopState = _ManageButtonState( ButtonState.ShopOn, shopOn );
		_shopButton.gameObject.SetActive( newShopState );
		_walletShopButton.interactable = newShopState;

		for ( int i = 0; i < _backgroundObject.Length; i ++ )
		{
			GameObject obj = _backgroundObject[ i ];
			obj.SetActive( !isRecapScoreView );
		}
		
		_footer.gameObject.SetActive( !isDancingView );
	}
	
	/// <summary>
	/// Returns on in every case and only flips the bit on change. For example, with BackOn set and
	/// on false, it clears BackOn and returns false.
	/// </summary>
	private bool _ManageButtonState( ButtonState buttonState, bool on )
	{
		if ( on == ( (_buttonsState & buttonState) > 0 ) )
		{
			return on;
		}
		
		if ( on )
		{
			_buttonsState |= buttonState;
			return true;
		}
		
		_buttonsState &= ~buttonState;
		return false;
	}
}
}

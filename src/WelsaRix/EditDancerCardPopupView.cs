/*
 * Popup for editing the player's nickname, with tabs for choosing an avatar or a flag. Each show
 * snapshots the current avatar, flag and name, then sets up either the first-time flow (while the
 * FTUE song is not complete) or the normal back and shop buttons. The first-time flow advances
 * through animator triggers: nickname entry, then avatar and flag once a non-blank name is
 * confirmed, then a final step when the flag tab is opened. Saving commits the typed name and
 * sends a dancer card update, while backing out restores the snapshot. While the popup is idle, a
 * coroutine purges unreferenced avatar resources, timed by the scroll drag callbacks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using static WelsaRix.ControllerView;
using WelsaRix;
using Localization;
using NowUtils;
using Opencoding.CommandHandlers;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace WelsaRix
{
    public class EditDancerCardPopupView : ControllerView
    {
        // ==================================================
        // Constants
        // ==================================================
        const string EDIT_DC = "EditDancerCard";
        /// <summary>
        /// Animator trigger names for the three first-time steps; they must match the trigger names
        /// in the popup's animator.
        /// </summary>
        const string FTUE_NICKNAME = "FTUENickname";
        const string FTUE_AVATAR_FLAG = "FTUEAvatarFlag";
        const string FTUE_FINAL_STEP = "FTUEFinalStep";

        // ==================================================
        // Serialized variables
        // ==================================================

        [Header("Elements")]
        [SerializeField]
        private InputField _playerEditName;

        [SerializeField]
        private Text _playerLevel;

        [Header("Toggles")]
        [SerializeField]
        private Toggle _avatarToggle;

        [SerializeField]
        private Toggle _flagToggle;

        [Header("Buttons")]
        [SerializeField]
        private Button _getMoreAvatars;

        [SerializeField]
        private Button _backBtn;

        [SerializeField]
        private Button _saveBtn;

        [Header("Grid")]
        [SerializeField]
        private GameObject _avatarGrid;

        [SerializeField]
        private GameObject _flagGrid;

        [Header("Input validation")]
        [SerializeField]
        private GameObject _inputValidation;

        [SerializeField]
        private GameObject _inputValidationFTUE;

        [Header("FTUE Instructions")]
        [SerializeField]
        private InputField _FTUENameInputField;

        [SerializeField]
        private LocalizedText _FTUEText;

        // ==================================================
        // Private variables
        // ==================================================
        private string _previousFlag = string.Empty;
        /// <summary>
        /// Values captured in _OnPreShow and written back by _ClosePopup(true) when the edit is
        /// cancelled.
        /// </summary>
        private string _previousPlayerName = string.Empty;
        /// <summary>
        /// Original size and y position of the avatar grid, reapplied whenever the "get more
        /// avatars" button is visible.
        /// </summary>
        private RectTransform _previousRectTransformGrid;
        private Vector2 _previousGridSize;
        private float _previousGridPositionY;
        private Text _placeholderText;
        private Texture[] _flagArray;
        /// <summary>
        /// One-shot action run at the next _OnPreHide and then cleared.
        /// </summary>
        private UnityAction _onPreHideFTUETask;
        private Animator _animatorEditDC;

        private int _previousIndexAvatar;
        /// <summary>
        /// Set when a scroll drag ends and cleared when a drag begins or a purge runs; together
        /// with _dragTime it delays the purge until scrolling has settled.
        /// </summary>
        private bool _destroyNoRef;
        private float _dragTime;

        ////~ DNA Related
        private static UnityAction _avatarButtonEvent;
        private static UnityAction _nicknameChangedEvent;

        // ==================================================
        // Public variables
        // ==================================================       
        public UnityAction OnPreHideSpecialTask
        {
            get { return _onPreHideFTUETask; }
            set { _onPreHideFTUETask = value;}
        }

        // ==================================================
        // ControllerView Functions
        // ==================================================
        protected override void _OnInitialize()
        {
            // Registers the view id and popup type, caches the animator and placeholder, captures
            // the grid layout, and wires the input, toggle and save listeners.
            _id = ControllerViewID.EditDancerCardPopup;
            _type = ViewType.Popup;
            _animatorEditDC = GetComponent<Animator>();

            // Setups the placeholder animator
            _placeholderText = _playerEditName.placeholder.GetComponent<Text>();


            // Edit name input field
            _playerEditName.onValueChanged.AddListener(delegate (string playerName)
            {
                // During the first-time flow the main field's warning is left alone, because the
                // FTUE field drives its own warning.
                if (UIManager.Instance.IsFTUESongCompleteDone())
                {
                    _inputValidation.SetActive(UIManager.Instance.IsStringIsWhiteSpace(playerName));
                }
               
            });


            // FTUE Edit name input field
            _FTUENameInputField.onValueChanged.AddListener(delegate (string playerName)
            {
                // Mirrors FTUE typing into the main field, so _ClosePopup reads the same text
                // whichever field was used.
                _playerEditName.text = playerName;
                _inputValidationFTUE.SetActive(UIManager.Instance.IsStringIsWhiteSpace(_FTUENameInputField.text));
            });

            _FTUENameInputField.onEndEdit.AddListener(delegate (string playerName)
            {
                // isInputValid is true when the text is blank, so the warning shows then. Only a
                // non-blank name is stored and moves the flow on, e.g. "  " stays on step one
                // while "ANA" is saved and moves to step two.
                bool isInputValid = UIManager.Instance.IsStringIsWhiteSpace(_FTUENameInputField.text);
                _inputValidationFTUE.SetActive(isInputValid);

                if (!isInputValid)
                {
                    AppCoreDatas.Instance.PlayerName = playerName;
                    _HandleStepTwoFTUE();
                }
              
            });

            // Save the rectTransform width size for the avatar grid
            _previousRectTransformGrid = _avatarGrid.GetComponent<RectTransform>();
            // These values are used by _InitizializeToggleAvatar when the shop button is visible.
            _previousGridSize = _previousRectTransformGrid.sizeDelta;
            _previousGridPositionY = _previousRectTransformGrid.position.y;

            // Events
            _EventInitialize();
            
        }

        void _EventInitialize()
        {
            _avatarToggle.onValueChanged.AddListener(delegate (bool isOn)
            {
                //~ DNA
                if (isOn) AudioManagerScript.Instance.Play(SoundIDEnum.UI_Tab_Right);
                // The sound plays only when the tab turns on, but the layout refresh runs in both
                // directions.
                _InitizializeToggleAvatar(isOn);
            });

            _flagToggle.onValueChanged.AddListener(delegate (bool isOn)
            {
                if(isOn)
                {
                    // Opening the flag tab during the first-time flow fires the final step.
                    if (!UIManager.Instance.IsFTUESongCompleteDone()) _animatorEditDC.SetTrigger(FTUE_FINAL_STEP);
                    AudioManagerScript.Instance.Play(SoundIDEnum.UI_Tab_Right);
                }

                _flagToggle.GetComponent<Animator>().SetBool("Activation", isOn);
                _flagGrid.SetActive(_flagToggle.isOn);
                
            });

            //~ DNA
            _saveBtn.onClick.AddListener(delegate
            {
                AudioManagerScript.Instance.Play(SoundIDEnum.Snap);
            });


            // Saving goes through the delayed click helper, while the snap sound above is attached
            // as a direct listener.
            UIManager.Instance.AddDelayedButtonClickAction(_saveBtn,delegate
            {
                _ClosePopup(false);
            } , true);
        }

        /// <summary>
        /// Shows or hides the avatar grid. The "get more avatars" button appears only when the shop
        /// has avatar items, the tab is on, the first-time flow is done and NoCoinsInShop is false.
        /// The grid is then resized to match.
        /// </summary>
        void _InitizializeToggleAvatar(bool isOn)
        {
            _avatarToggle.GetComponent<Animator>().SetBool("Activation", isOn);
            _avatarGrid.SetActive(isOn);
            bool isAvatarShopVisible = ShopManager.Instance.GetNumberItemFromShopType(ShopManager.ShopItemType.Avatar) == 0 ? false : true;

            _getMoreAvatars.gameObject.SetActive(isAvatarShopVisible && isOn && UIManager.Instance.IsFTUESongCompleteDone() && !AppCoreDatas.Instance.NoCoinsInShop);

            RectTransform rtAvatar = _avatarGrid.GetComponent<RectTransform>();
            RectTransform rtFlag = _flagGrid.GetComponent<RectTransform>();

            // With the button visible, the grid gets back its original size and position. Without
            // it, the grid takes the flag grid's size and y position and fills the space the
            // button would use.
            if (_getMoreAvatars.IsActive())
            {
                rtAvatar.sizeDelta = _previousGridSize;
                rtAvatar.SetPositionY(_previousGridPositionY);
            }
            else
            {
                rtAvatar.sizeDelta = new Vector2(rtFlag.sizeDelta.x, rtFlag.sizeDelta.y);
                rtAvatar.SetPositionY(rtFlag.position.y);
            }
        }

        protected override void _OnPreShow(ControllerView contrViewToHide)
        {
            // Captures the grid layout if it has not been captured yet.
            if (_previousRectTransformGrid == null)
            {
                _previousRectTransformGrid = _avatarGrid.GetComponent<RectTransform>();
                _previousGridSize = _previousRectTransformGrid.sizeDelta;
                _previousGridPositionY = _previousRectTransformGrid.position.y;
            }

            _HandleFirstConnection();

            string playerName = AppCoreDatas.Instance.PlayerName;
            _playerEditName.text = playerName;
 
            // Snapshot restored if the popup is cancelled.
            _previousIndexAvatar = AppCoreDatas.Instance.AvatarID;
            _previousFlag = AppCoreDatas.Instance.FlagID;
            _previousPlayerName = playerName;

            _playerLevel.text = AppCoreDatas.Instance.PlayerLevel.ToString();
        }

        protected override void _OnPreHide(ControllerView contrViewToShow)
        {
            // Runs the pending task once and clears it, so it won't run again on a later hide.
            if (_onPreHideFTUETask != null)
            {
                _onPreHideFTUETask();
                _onPreHideFTUETask = null;
            }
            
            // A new back listener is added on every show in _HandleFirstConnection. Removing them
            // here stops a single press from calling ManageBack several times.
            _backBtn.onClick.RemoveAllListeners();
        }

        protected override IEnumerator _OnIdle()
        {
            // Waits one physics step before focusing an input field.
            yield return new WaitForFixedUpdate();

            string playerName = AppCoreDatas.Instance.PlayerName;

            if (UIManager.Instance.IsFTUESongCompleteDone())
            {
                _playerEditName.Select();
            }
            else
            {
                _FTUENameInputField.Select();
            }
            

            ResourceManager rm = ResourceManager.Instance;

            // Checks every 0.5 s. It purges when more than 2 s have passed since a drag ended, or
            // when more than 25 unreferenced avatar resources have piled up. For example, a drag
            // ending at t=10.0 triggers a purge at the first check after t=12.0.
            while (true)
            { 
                // Delete all resources no ref
                if ((_destroyNoRef && UnityEngine.Time.realtimeSinceStartup - _dragTime > 2f) || rm.CountResourcesNoRef(ResourceManager.avatarGroupId) > 25)
                {
                    rm.DestroyAllResourcesNoRef(ResourceManager.avatarGroupId);
                    _destroyNoRef = false;
                }

                yield return new WaitForSeconds(0.5f);
            }
        }

        /// <summary>
        /// Called when a scroll drag begins; it cancels any pending purge so resources aren't freed
        /// mid-scroll.
        /// </summary>
        public void OnScrollBeginDrag()
        {
            _destroyNoRef = false;
        }

        /// <summary>
        /// Called when a scroll drag ends; it arms the purge and stamps the time that the idle loop
        /// compares against.
        /// </summary>
        public void OnScrollEndDrag()
        {
            _destroyNoRef = true;
            _dragTime = UnityEngine.Time.realtimeSinceStartup;
        }

        protected override PopupCustomBack _GetCustomBackgroundType()
        {
            return PopupCustomBack.Generic;

        }

        protected override bool _CustomShowSound()
        {
            AudioManagerScript.Instance.Play(SoundIDEnum.SwishSmall);
            return true;
        }

        protected override bool _CustomHideSound()
        {
            AudioManagerScript.Instance.Play(SoundIDEnum.SwishSmall);
            return true;
        }

        /// <summary>
        /// Frees the unreferenced avatar resources first, then unreferenced resources through the
        /// call without a group id.
        /// </summary>
        protected override void _ReleaseResources()
        {
            ResourceManager rm = ResourceManager.Instance;            
            rm.DestroyAllResourcesNoRef(ResourceManager.avatarGroupId);
            rm.DestroyAllResourcesNoRef();
        }

        // ==================================================
        // Private functions
        // ==================================================
        void _HandleFirstConnection()
        {
            // During the first-time flow the back and shop buttons are hidden, so leaving that
            // flow is not offered.
            UIManager uiManager = UIManager.Instance;
            bool isFTUESongComplete = uiManager.IsFTUESongCompleteDone();
            _backBtn.gameObject.SetActive(isFTUESongComplete);
            _getMoreAvatars.gameObject.SetActive(isFTUESongComplete);

            if(!isFTUESongComplete)
            {
                _FTUENameInputField.text = AppCoreDatas.Instance.PlayerName.ToUpper();
                _HandleStepOneFTUE();
            }
            else
            {
                // Re-added on every show and removed in _OnPreHide.
                _backBtn.onClick.AddListener(delegate
                {
                    UIManager.Instance.ManageBack();
                });

                UIManager.Instance.AddDelayedButtonClickAction(_getMoreAvatars, delegate
                {
                    // Leaves for the shop only if the name was saved. A blank name keeps the popup
                    // open with its warning showing.
                    if (_ClosePopup(false))
                    {
                        //close the popup
                        ((ControllerView.Manager)UIManager.Instance).HideView(ControllerViewID.DancerCardPopup);

                        AudioManagerScript.Instance.Play(SoundIDEnum.Snap);

                        //~ DNA
                        DNAManager.Instance.shopViewSource = DNAManager.ShopViewSource.EditDancerCard;

                        ShopView shopView = UIManager.Instance.GetController<ShopView>(ControllerViewID.ShopView);
                        shopView.TabToOpen = ShopManager.ShopItemType.Avatar;
                     
                        UIManager.Instance.ShowShopView();
                    }
                }, true);
            }

            // Set avatar toggle on
            _avatarToggle.isOn = true;
            // Called directly because setting isOn to a value it already has does not fire
            // onValueChanged, so the layout would not refresh.
            _InitizializeToggleAvatar(true);
        }

        void _HandleStepOneFTUE()
        {
            // First step: prompt for a nickname, play its animation and focus the FTUE field.
            _FTUEText.SetLocId(LocalizationManager.DCARD_FTUE_TEXT_PLAYER_NAME);
            _animatorEditDC.SetTrigger(FTUE_NICKNAME);
            _FTUENameInputField.Select();
        }

        void _HandleStepTwoFTUE()
        {
            // Second step: switch to the avatar tab and play the avatar and flag animation.
            _FTUEText.SetLocId(LocalizationManager.DCARD_FTUE_TEXT_AVATAR_FLAG);
            _avatarToggle.isOn = true;
            _animatorEditDC.SetTrigger(FTUE_AVATAR_FLAG);
        }

        /// <summary>
        /// Back is ignored during the first-time flow; otherwise it cancels and restores the
        /// snapshot.
        /// </summary>
        protected override bool _OnBack(bool fromKey)
        {
            if (UIManager.Instance.IsFTUESongCompleteDone())
                _ClosePopup(true);

            return true;
        }

        /// <summary>
        /// Returns true only when a non-blank name was saved and the popup hidden. A cancel
        /// restores the snapshot, hides the popup and returns false; a blank name shows the warning
        /// and returns false without hiding.
        /// </summary>
        bool _ClosePopup(bool unsavePreviousInfos)
        {
            UIManager uiManager = UIManager.Instance;

            // Raise Popup if nick name is valid
            if (unsavePreviousInfos)
            {
                AppCoreDatas.Instance.AvatarID = _previousIndexAvatar;
                AppCoreDatas.Instance.FlagID = _previousFlag;
                AppCoreDatas.Instance.PlayerName = _previousPlayerName;
                // Close popup now
                uiManager.HideView(this);
                return false;
            }

            else if (!uiManager.IsStringIsWhiteSpace(_playerEditName.text))
            {
                _inputValidation.SetActive(false);
                // The name is stored before the dancer card update is sent.
                AppCoreDatas.Instance.PlayerName = _playerEditName.text;

                // Update the daccercard object  
                ConnectionManager.Instance.SendUpdateDancercardObject(DNAManager.PlayerDCAction.EditDancerCard);
                DNAManager.Instance.SendPopupAction(_id, DNAManager.PopupActionType.Yes, string.Empty);
            
                // Close popup now
                uiManager.HideView(this);

                return true;
            }

            else
            {
                _inputValidation.SetActive(true);
                return false;
            }
        }
    }
}

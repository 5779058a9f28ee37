/*
 * Runs the pairing popup. It takes a player from an intro, through a grid of device choices and
 * their instructions, to a room number typed by hand or read from a QR code, and then shows
 * whether joining worked. Each screen change is an Animator trigger on the "States" controller,
 * and _navigationDepth records the current screen so _OnBack can step back one screen. A join
 * attempt starts in _JoinRoom and ends in _RoomJoined and _PlayerJoined or in _RoomWrong, reached
 * through registered events, a 15-second timeout or a cast pairing result. _HandleLastStep then
 * either closes the view or returns to the input step, and DNAManager receives analytics for each
 * outcome.
 */
using Localization;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using Opencoding.CommandHandlerSystem;

namespace WelsaRix
{
	public class OnBoardingView : ControllerView
    {
        [SerializeField] private RectTransform _backButtonContainer;
        [SerializeField] private Button _backButton;
        [SerializeField] private Button _moreInfoButton;

        [Header("Intro")]
        [SerializeField] private Button _introEndButton;

        [Header("Device")]
        [SerializeField] private GameObject _deviceContainer;
        [SerializeField] private GameObject _deviceItemPrefab;
        [SerializeField] private GameObject _deviceItemLinePrefab;

        [Header("Device Instructions")]
        [SerializeField] private GameObject _deviceSpecificInstructionsContainer;
        [SerializeField] private Button _deviceSpecificInstructionsButton;
        private LocalizedText _deviceSpecificInstructionsButtonLoc;

        [Header("QR Code page")]
        [SerializeField] private QRCodeStep _qrCodeStep;
        [SerializeField] private Button _goToRoomInput;

        [Header("RoomInput")]
        [SerializeField] private Button _joinRoomButton;
        [SerializeField] private Button _goToQrCode;

        [Header("Teach Me Again")]
        [SerializeField] private Button _teachMeAgainBtn;

        [Header("Text")]
        [SerializeField] private RectTransform _roomNumberContainer;
        [SerializeField] private Text _roomNumberText;
        [SerializeField] private Text _joinedRoomInput;
        [SerializeField] private LocalizedText _joinFeedbackText;
        [SerializeField] private LocalizedText _masterFeedbackText;

        private UnityAction _callbackOnboarded;
        private Animator _statesAnimator;

        private int[] _secondScreenDevicesNamesLocIDsIOS = { 2652, 2816, 2835, 2654, 2655 };
        private string[] _devicesTextureIOS = { "DeviceChoiceComputer", "DeviceChoiceAppleTV", "DeviceChoiceTablet", "DeviceChoiceSmartTV", "DeviceChoiceCasting" };
        /// <summary>
        /// -1 means no device has been chosen yet, so the first choice always builds its
        /// instruction panel.
        /// </summary>
        private int _currentDeviceIndex = -1;
        /// <summary>
        /// Read by the 15-second timeout in _LoadingJoinRoom, which only reports a failure while
        /// this is still Pending.
        /// </summary>
        private IsJoining _isJoining = IsJoining.NONE;
        /// <summary>
        /// Set by OnEnableConnectingFromChromecast so the next _OnPreShow skips its step
        /// navigation, then cleared there.
        /// </summary>
        private bool _IsChromecastConnecting = false;
        /// <summary>
        /// Both flags make their FTUE analytics step go out at most once per view instance, because
        /// nothing shown here sets them back to false.
        /// </summary>
        private bool _DNAisFirstSongChoosed = false;
        private bool _DNAisDeviceChoosed = false;
        private DNAManager.JoinRoomFail _errorTypeRoomJoin;

        /// <summary>
        /// Screen index used by _OnBack: 0 intro, 1 device grid, 2 device instructions, and for the
        /// room or QR step 3 on first-time pairing, 2 when the grid was visited earlier, otherwise
        /// 0.
        /// </summary>
        private int _navigationDepth;
        /// <summary>
        /// True once the device grid has been shown during this display, and cleared in _OnPreHide.
        /// _OrderStep uses it to choose where Back leads from the room or QR step.
        /// </summary>
        private bool _previousMenuOn;
        /// <summary>
        /// Line row that receives the next device tiles; it is replaced every second tile in
        /// _HandleInstantationButtons.
        /// </summary>
        private GameObject _curDeviceLine;

        private enum IsJoining
        {
            NONE,
            Pending,
            Success,
            Fail
        }

        /// <summary>
        /// Parallel arrays: the loc id and the texture at the same index describe one tile of the
        /// device grid, and _OnInitialize builds the grid from these.
        /// </summary>
        private int[] _secondScreenDevicesNamesLocIDsAndroid = { 2652, 2653, 2654,3326 };
        private string[] _devicesTextureAndroid = { "DeviceChoiceComputer", "DeviceChoiceTablet", "DeviceChoiceSmartTV","DeviceChoiceCasting" };


        private string[] _deviceInstructionsPrefabsIOS = { "Computer", "AppleTV", "Tablet", "SmartTV", string.Empty };
        /// <summary>
        /// Indexed by the same device index as the grid. The casting slot (index 3) has no prefab
        /// and a -1 loc id, and _OnDeviceChosen sends that index to the cast flow instead of
        /// reading these.
        /// </summary>
        private string[] _deviceInstructionsPrefabsAndroid = { "Computer", "Tablet", "SmartTV" ,string.Empty};
        private int[] _deviceInstructionValidationLocIOS = { 2812, 2822, 2665, 2668,-1 };
        private int[] _deviceInstructionValidationLocAndroid = { 2812, 2665, 2668,-1 };

		/// <summary>
		/// Set before calling _RoomWrong when the failure message and error type are already chosen
		/// (bad QR or timeout), so _RoomWrong keeps them instead of writing its wrong-room-number
		/// defaults.
		/// </summary>
		private bool _isOnboardingConnectError;

        public UnityAction CallbackOnBoarded
        {
            get { return _callbackOnboarded; }
            set { _callbackOnboarded = value; }
        }

        /// <summary>
        /// Identifies the view as a popup, routes validated QR codes to CallbackTryingJoinRoom,
        /// rebuilds the device grid and wires the buttons once.
        /// </summary>
        protected override void _OnInitialize()
        {
            _id = ControllerViewID.OnBoardingView;
            _type = ViewType.Popup;

            _qrCodeStep.callbackQRCodeValidated = CallbackTryingJoinRoom;

            if (_deviceSpecificInstructionsButton != null)
            {
                _deviceSpecificInstructionsButtonLoc = _deviceSpecificInstructionsButton.GetComponentInChildren<LocalizedText>();
            }

            // Needs an Animator whose controller is named "States" on this object; every step
            // method calls SetTrigger on it.
            foreach (Animator anim in GetComponents<Animator>())
            {
                if (anim.runtimeAnimatorController.name == "States")
                {
                    _statesAnimator = anim;
                    break;
                }
            }

            _isJoining = IsJoining.NONE;
            // Clears whatever the container already holds before adding new lines. Destroy only
            // takes effect at the end of the frame, so childCount stays the same while the loop
            // runs.
            if (_deviceContainer)
            {
                int lastChild = _deviceContainer.transform.childCount;
                for (int i = lastChild - 1; i >= 0; --i)
                {
                    Destroy(_deviceContainer.transform.GetChild(i).gameObject);
                }
            }

            // Each device index becomes one tile, and its index later selects the FAQ anchor, the
            // instruction prefab and the casting case.
            for (int i = 0; i < _secondScreenDevicesNamesLocIDsAndroid.Length; ++i)
            {
                GameObject device = Instantiate(_deviceItemPrefab);
                _HandleInstantationButtons(device, _secondScreenDevicesNamesLocIDsAndroid[i], _devicesTextureAndroid[i],i);

            }
            _InitializeEvents();
        }

        /// <summary>
        /// Places a tile in the grid, two per line, gives it its label and texture, and hooks its
        /// click to record the device and open the next step.
        /// </summary>
        private void _HandleInstantationButtons(GameObject deviceItem, int locID, string deviceTexture, int index)
        {
            const int itemPerLine = 2;

            // With two items per line, indices 0 and 2 each start a new line, so the four devices
            // fill two rows: 0–1 and 2–3.
            if (index % itemPerLine == 0)
            {
                if (_deviceItemLinePrefab == null)
                {
                    Debug.LogWarning("OnBoardingView: missing line prefab ref!");
                }

                GameObject deviceLine = Instantiate(_deviceItemLinePrefab);
                BasicFunc.SetParent(deviceLine, _deviceContainer);
                _curDeviceLine = deviceLine;
            }

            BasicFunc.SetParent(deviceItem, _curDeviceLine);

            DeviceItem device = deviceItem.GetComponent<DeviceItem>();
            device.locId = locID;

            // An empty texture name leaves the tile's texture unset; otherwise it loads Resources
            // "Textures/<name>", e.g. "Textures/DeviceChoiceTablet".
            if(deviceTexture != string.Empty)
            {
                 device.deviceTexture = Resources.Load("Textures/" + deviceTexture) as Texture;
            }
           
            int deviceIndex = index;
            // The same index is added to the seen-devices list and then used to choose the next
            // step.
            UIManager.Instance.AddDelayedButtonClickAction(device.deviceButton, delegate ()
            {
                _AddDeviceSeen(deviceIndex);
                _OnDeviceChosen(deviceIndex);

            }, true);
        }

        /// <summary>
        /// Each button plays Snap on click, and its real action is queued through UIManager's
        /// delayed click action.
        /// </summary>
        private void _InitializeEvents()
        {
            _moreInfoButton.onClick.AddListener(() => { AudioManagerScript.Instance.Play(SoundIDEnum.Snap); });
            _introEndButton.onClick.AddListener(() => { AudioManagerScript.Instance.Play(SoundIDEnum.Snap); });
            _joinRoomButton.onClick.AddListener(() => { AudioManagerScript.Instance.Play(SoundIDEnum.Snap); });
            _teachMeAgainBtn.onClick.AddListener(() => { AudioManagerScript.Instance.Play(SoundIDEnum.Snap); });

            UIManager.Instance.AddDelayedButtonClickAction(_moreInfoButton, _OnMoreInfoRequested);
            UIManager.Instance.AddDelayedButtonClickAction(_introEndButton, delegate ()
            {
                _DeviceStep();
            });

            UIManager.Instance.AddDelayedButtonClickAction(_joinRoomButton, delegate ()
            {
                _JoinRoom();
            });

            // The back button hands off to UIManager.ManageBack. _UpdateInternalBack can replace
            // this listener.
            _backButton.onClick.AddListener(delegate ()
            {
                UIManager.Instance.ManageBack();
                AudioManagerScript.Instance.Play(SoundIDEnum.SnapBack);
            });

            // Continues to whichever input step is the default: manual room entry when _inputFirst
            // is set, otherwise the QR scan.
            _deviceSpecificInstructionsButton.onClick.AddListener(delegate ()
            {
                if(_inputFirst)
                {
                    RoomStep();
                }
                else
                {
                    _DeviceQRScoreStepShow();
                }
                AudioManagerScript.Instance.Play(SoundIDEnum.Snap);
            });

            UIManager.Instance.AddDelayedButtonClickAction(_teachMeAgainBtn, delegate ()
            {
                _DeviceStep();
            });
        }

        /// <summary>
        /// Adds to DNAManager's shared list in place and skips indices it already holds, so the
        /// list counts distinct devices.
        /// </summary>
        private void _AddDeviceSeen(int deviceToAdd)
        {
            List<int> devicesSeen = DNAManager.Instance.nbDistinctDevicesSeen;

            if (!devicesSeen.Contains(deviceToAdd))
            {
                devicesSeen.Add(deviceToAdd);
            }
        }

        protected override bool _CustomShowSound()
        {
            AudioManagerScript.Instance.Play(SoundIDEnum.Connection);
            AudioManagerScript.Instance.Play(SoundIDEnum.SwishSmall);
            return (true);
        }

        protected override bool _CustomHideSound()
        {
            AudioManagerScript.Instance.Play(SoundIDEnum.SwishSmall);
            return (true);
        }

        protected override PopupCustomBack _GetCustomBackgroundType()
        {
            return (PopupCustomBack.Generic);
        }

        /// <summary>
        /// Event handlers are registered on every show, before any step is chosen, so join results
        /// arriving during the popup are handled.
        /// </summary>
        protected override void _OnPreShow(ControllerView contrViewToHide)
        {
            _RegisterEvent(EventSignal.PlayerJoined, _PlayerJoined);
            _RegisterEvent(EventSignal.RoomJoined, _RoomJoined);
            _RegisterEvent(EventSignal.RoomWrong, _RoomWrong);

			EventManager.Instance.SendEvent(EventSignal.HomeLeave, null);

			UIManager uim = UIManager.Instance;

			CoverExpandView coverView = uim.GetController<CoverExpandView>(ControllerViewID.CoverExpandView);
			coverView.StopVideoDisplayCover();

            _InitializeSpecificEventForInputFirst();

            // Three entries: a pending cast connection shows no step, a player who has already
            // paired skips straight to the input step, and a first-time player starts at the intro
            // with the FTUE flag set.
            if (_IsChromecastConnecting == true)
            {
                _IsChromecastConnecting = false;
            }
            else if(uim.IsFTUEPairingDone())
            {
                _moreInfoButton.gameObject.SetActive(false);

				if(_inputFirst)
				{
					RoomStep();
				}
				else
				{
					_DeviceQRScoreStepShow();
				}
            }
            else
            {
                uim.FtuePairingStarted = true;

                _backButtonContainer.gameObject.SetActive(true);
                _moreInfoButton.gameObject.SetActive(true);

                if (_DNAisFirstSongChoosed == false)
                {
                    _DNAisFirstSongChoosed = true;
                    DNAManager.Instance.SendFTUEOnBoardingStep(DNAManager.FTUEOnBoardingStepType.ChooseASong);
                }

                _IntroStep();
            }

            _IsChromecastConnecting = false;
        }

		private bool _inputFirst;
		/// <summary>
		/// Reads inputFirst on every show and wires the button that switches to the other input
		/// mode: to QR when manual entry comes first, to manual entry otherwise.
		/// </summary>
		private void _InitializeSpecificEventForInputFirst()
        {
            // Clears the listeners added through onClick on each show, so shows don't stack
            // listeners and a mode change drops the other mode's sound listener.
            _goToQrCode.onClick.RemoveAllListeners();
			_goToRoomInput.onClick.RemoveAllListeners();

			_inputFirst = AppCoreDatas.Instance.inputFirst;
			if(_inputFirst)
			{
                UIManager.Instance.AddDelayedButtonClickAction(_goToQrCode, delegate ()
                {
                    _DeviceQRScoreStepShow();
                });

                _goToQrCode.onClick.AddListener(() => { AudioManagerScript.Instance.Play(SoundIDEnum.Snap); });
			}
			else
			{
                _goToRoomInput.onClick.AddListener(() => { AudioManagerScript.Instance.Play(SoundIDEnum.Snap); });
			    UIManager.Instance.AddDelayedButtonClickAction(_goToRoomInput, delegate ()
				{
					RoomStep();
				});
			}	
        }

        /// <summary>
        /// Forgets the room number and the device-grid visit, so the next show starts fresh for
        /// _OrderStep.
        /// </summary>
        protected override void _OnPreHide(ControllerView contrViewToShow)
        {
            _roomNumber = 0;
            _previousMenuOn = false;
        }

        /// <summary>
        /// Also clears any room number typed during a previous attempt.
        /// </summary>
        private void _IntroStep()
        {
            _moreInfoButton.gameObject.SetActive(false);
            _teachMeAgainBtn.gameObject.SetActive(false);
            _navigationDepth = 0;
            _joinedRoomInput.text = string.Empty;
            _statesAnimator.SetTrigger("ShowIntroStep");
        }

        /// <summary>
        /// From here Back leads to the intro (depth 1), and _previousMenuOn makes a later input
        /// step go back to depth 2.
        /// </summary>
        private void _DeviceStep()
        {
            _previousMenuOn = true;
            _moreInfoButton.gameObject.SetActive(true);
            _teachMeAgainBtn.gameObject.SetActive(false);
            _navigationDepth = 1;

            _statesAnimator.SetTrigger("ShowDeviceStep");

            _backButtonContainer.gameObject.SetActive(true);
        }

        /// <summary>
        /// FAQ query suffix appended to the FAQ link by _OnMoreInfoRequested; _OnBack at depth 2
        /// clears it.
        /// </summary>
        private string _FAQAnchorName;
        private void _OnDeviceChosen(int choiceIndex)
        {
            const int castingIndex = 3;
            _moreInfoButton.gameObject.SetActive(true);
            _teachMeAgainBtn.gameObject.SetActive(false);

            // Index 3 is the casting tile, which opens cast popups instead of an instruction panel
            // and leaves _FAQAnchorName at its previous value.
            if (choiceIndex == castingIndex)
            {
                _CastInstructionFlow();
            }
            else
            {
                _FAQAnchorName = _AddURLAnchorFAQ(choiceIndex);

                _InstantiateDeviceSpecificInstructions(choiceIndex);
                _DeviceSpecificInstructionsStep();
            }

            // Stored after _InstantiateDeviceSpecificInstructions, which compares against the
            // previous choice to skip rebuilding the same panel.
            _currentDeviceIndex = choiceIndex;

            AudioManagerScript.Instance.Play(SoundIDEnum.Snap);
        }

        private void _OnMoreInfoRequested()
        {
            GenericWebViewPopUp webView = UIManager.Instance.GetController<GenericWebViewPopUp>(ControllerViewID.GenericWebView);
            webView.SetupUrl(AppCoreDatas.Instance.GetFAQLink.urlLink + _FAQAnchorName);

            UIManager.Instance.ShowView(ControllerViewID.GenericWebView);
        }

        /// <summary>
        /// Maps a device index to a FAQ query, e.g. 1 gives "?question=howToPlayOnTablet"; 2 and 3
        /// share one anchor, and any other index adds nothing.
        /// </summary>
        private string _AddURLAnchorFAQ(int index)
        {
            switch(index)
            {
                case 0:
                    return "?question=howToPlayOnComputer";
                case 1:
                    return "?question=howToPlayOnTablet";
                case 2:
                case 3:
                    return "?question=listOfCompatibleDevices";
                default:
                    return string.Empty;
            }
        }

        private void _InstantiateDeviceSpecificInstructions(int index)
        {
            // Choosing the same device again keeps the panel already built.
            if (_currentDeviceIndex == index)
            {
                return;
            }

            if (UIManager.Instance.IsFTUEPairingDone() == false && _DNAisDeviceChoosed == false)
            {
                _DNAisDeviceChoosed = true;
                DNAManager.Instance.SendFTUEOnBoardingStep(DNAManager.FTUEOnBoardingStepType.ScreenChoice);
            }

            // Also runs for the index-3 entries (-1 loc id, empty prefab name), in which case it
            // only relabels and clears.
            int deviceNameLocID = _deviceInstructionValidationLocAndroid[index];

            string deviceInstructionPrefab = _deviceInstructionsPrefabsAndroid[index];

            Transform deviceContainer = _deviceSpecificInstructionsContainer.transform;
            // Only the first child is destroyed, so the container is expected to hold at most one
            // instruction panel.
            if (deviceContainer.childCount > 0)
            {
                GameObject previousDevice = _deviceSpecificInstructionsContainer.transform.GetChild(0).gameObject;
                if (previousDevice)
                {
                    Destroy(previousDevice);
                }
            }

            if (_deviceSpecificInstructionsButtonLoc)
            {
                _deviceSpecificInstructionsButtonLoc.SetLocId(deviceNameLocID);
            }

            // An empty prefab name stops here, after the old panel has been removed and the button
            // relabelled.
            if(String.IsNullOrEmpty(deviceInstructionPrefab))
            {
                return;
            }

            // Builds the Resources path from the array entry, e.g. index 0 loads
            // "Prefabs/OnBoarding/DeviceInstructionComputer".
            GameObject deviceInstructionPrefabRef = Resources.Load("Prefabs/OnBoarding/DeviceInstruction" + deviceInstructionPrefab) as GameObject;

            GameObject instructionObj = Instantiate(deviceInstructionPrefabRef);
            BasicFunc.SetParent(instructionObj, _deviceSpecificInstructionsContainer);
        
            // Marks the new panel's layout for a rebuild through UIManager's delayed frame call
            // (delay argument 2), after the panel has been parented.
            UIManager.Instance.DelayFrameCall(delegate ()
            {
                LayoutRebuilder.MarkLayoutForRebuild(instructionObj.GetComponent<RectTransform>());

            }, 2);
        }

        /// <summary>
        /// Replaces every back-button listener added through onClick; a null action leaves the
        /// button with none.
        /// </summary>
        private void _UpdateInternalBack(UnityAction action)
        {
            _backButton.onClick.RemoveAllListeners();
            if (action != null)
            {
                _backButton.onClick.AddListener(action);
            }
        }

        /// <summary>
        /// Uses the launcher's device scan: more than one device opens the multiple-device popup,
        /// one opens the single-device popup, and none shows a one-button localized message whose
        /// button hides it.
        /// </summary>
        private void _CastInstructionFlow()
        {
            ChromecastLauncher launcher = ChromecastLauncher.GetInstance();
            if (launcher.HasFoundDevices())
            {
                int deviceCount = launcher.GetDeviceCount();

                if (deviceCount > 1)
                {
                    UIManager.Instance.ShowView(ControllerViewID.CastMultipleDevicePopup);
                }
                else
                {
                    UIManager.Instance.ShowView(ControllerViewID.CastSingleDevicePopup);
                }
            }
            else
            {
                UIManager uim = UIManager.Instance;
                MetaPopup meta = uim.GetController<MetaPopup>(ControllerViewID.MetaPopup);

                string text = LocalizationManager.Instance.GetLocalizedString(LocalizationManager.CC_NO_CHROMECAST_DETECTED);
                meta.SetOneButtonPopup(text, delegate ()
                {
                    uim.HideView(meta, null, null);

                }, string.Empty, MetaPopup.MetaPopUpSkin.NONE);

                uim.ShowView(meta);
            }
        }

        private void _DeviceSpecificInstructionsStep()
        {
            _navigationDepth = 2;
            _statesAnimator.SetTrigger("ShowDeviceSpecificInstructionsStep");
        }

        /// <summary>
        /// Without camera permission the manual room step is shown instead. The room-input shortcut
        /// is hidden in input-first mode, where only the QR-side button gets listeners.
        /// </summary>
        private void _DeviceQRScoreStepShow()
        {
            if(!MainNativeActivity.Instance.HasPermission(SmartPermissionCode.CAMERA))
            {
                RoomStep();
            }
            else
            {
                bool isFirstTime = UIManager.Instance.IsFTUEPairingDone();
                // Receives the pairing-done flag, which decides what Back does from this screen.
                _OrderStep(isFirstTime);

                _goToRoomInput.gameObject.SetActive(!_inputFirst);

                _moreInfoButton.gameObject.SetActive(false);
                _teachMeAgainBtn.gameObject.SetActive(true);
                _backButtonContainer.gameObject.SetActive(true);

                DNAManager.Instance.roomIDEntry = DNAManager.RoomIDEntry.QR_Code;

                _statesAnimator.SetTrigger("ShowQRCode");
            }
        }

        /// <summary>
        /// Public entry to manual room entry. The QR shortcut is shown only with camera permission
        /// and in input-first mode, the only mode that wires it, and the input is cleared after the
        /// animator trigger.
        /// </summary>
        public void RoomStep()
        {
            bool isFirstTime = UIManager.Instance.IsFTUEPairingDone();
            _OrderStep(isFirstTime);

            _moreInfoButton.gameObject.SetActive(false);
            _teachMeAgainBtn.gameObject.SetActive(true);
            bool needToShowQrCodeButton = MainNativeActivity.Instance.HasPermission(SmartPermissionCode.CAMERA) && _inputFirst;
            _goToQrCode.gameObject.SetActive(needToShowQrCodeButton);
            _backButtonContainer.gameObject.SetActive(true);

            // Records the entry mode; _RoomWrong reads it to choose between the manual and QR
            // wrong-number error types.
            DNAManager.Instance.roomIDEntry = DNAManager.RoomIDEntry.Manual;

            _statesAnimator.SetTrigger("ShowRoomInputStep");
            _joinedRoomInput.text = string.Empty;
        }

        /// <summary>
        /// Sets the Back target of the input step: 3 returns to device instructions on first-time
        /// pairing, 2 returns to the device grid when it was shown this time, and 0 leaves Back to
        /// _OnBack's false result.
        /// </summary>
        private void _OrderStep(bool pairingDone)
        {
            if (!pairingDone)
            {
                _navigationDepth = 3;
            }
            else if (_previousMenuOn)
            {
                _navigationDepth = 2;
            }
            else
            {
                _navigationDepth = 0;
            }
        }

        /// <summary>
        /// Reads the room id after "?r=" in a scanned text. For "...?r=1234", roomIndex moves 3
        /// past '?', leaving "1234", which parses and starts a join; "12&amp;x=1" fails TryParse
        /// and is reported as not a number.
        /// </summary>
        public void CallbackTryingJoinRoom(string url)
        {
            string searchRoomID = "?r=";
            int roomIndex = url.IndexOf(searchRoomID);

            if (roomIndex == -1)
            {
                Debug.LogError("QR code doesn't have any room info : " + url);
                _errorTypeRoomJoin = DNAManager.JoinRoomFail.QRCodeBad;
                DNAManager.Instance.SendGameRoomJoined(false, _errorTypeRoomJoin);
                // Failures reset the scanner and go through _QRCodeReset, which keeps the
                // QR-specific error type.
                _QRCodeReset();
                return;
            }

            roomIndex += searchRoomID.Length;
            string roomIDString = url.Substring(roomIndex, url.Length - roomIndex);

            int roomIDFind = 0;
            bool parsingSuccess = Int32.TryParse(roomIDString, out roomIDFind);
            if (parsingSuccess == true)
            {
                AudioManagerScript.Instance.Play(SoundIDEnum.Vibrate);
                _joinedRoomInput.text = roomIDString;
                _JoinRoom();
            }
            else
            {
                Debug.LogError("Parsing int from string failed " + roomIDString);
                    _errorTypeRoomJoin = DNAManager.JoinRoomFail.QRCodeNotNbr;
                DNAManager.Instance.SendGameRoomJoined(false, _errorTypeRoomJoin);
                _QRCodeReset();
            }
        }

        private void _QRCodeReset()
        {
            _qrCodeStep.Reset();

			// Flagging the error first makes _RoomWrong keep the onboarding error message and the
			// error type set by the caller.
			_isOnboardingConnectError = true;
			_joinFeedbackText.SetLocId(LocalizationManager.PP_ERROR_ONBOARDING);
			_SetUIRoomNumber(string.Empty);
			_RoomWrong();
        }

        private void _SetUIRoomNumber(string textToSet)
        {
            // An empty string hides the room-number container as well as clearing its text.
            _roomNumberContainer.gameObject.SetActive(!String.IsNullOrEmpty(textToSet));
            _roomNumberText.text = textToSet;
        }

        private long _roomNumber;
        private void _JoinRoom()
        {
            // An empty input is ignored, so no attempt starts and no buttons are hidden.
            if (String.IsNullOrEmpty(_joinedRoomInput.text))
            {
                return;
            }

            _moreInfoButton.gameObject.SetActive(false);
            _teachMeAgainBtn.gameObject.SetActive(false);
            _backButtonContainer.gameObject.SetActive(false);

            _SetUIRoomNumber(_joinedRoomInput.text);

            _isJoining = IsJoining.Pending;
            // The text must parse as a long; long.Parse throws on anything else, unlike the
            // TryParse used for QR text.
            _roomNumber = long.Parse(_joinedRoomInput.text);
            ConnectionManager.Instance.SendCheckRoomController(_roomNumber);
            _LoadingJoinRoom();
        }

        private void _LoadingJoinRoom()
        {
            _joinFeedbackText.SetLocId(LocalizationManager.PP_LOADING_ROOM);
            _backButtonContainer.gameObject.SetActive(false);

            // Timeout guard: after 15 seconds it reports a failure only if the app is still not
            // paired, this attempt is still Pending and the view is still shown. Otherwise a
            // result already arrived or the popup closed.
            UIManager.Instance.DelayTimeCall(15.0f, delegate ()
            {
                bool isPaired = AppCoreDatas.Instance.IsPaired;
                if (isPaired || _isJoining != IsJoining.Pending || IsShowed == false)
                {
                    return;
                }

                _isOnboardingConnectError = true;
                _joinFeedbackText.SetLocId(LocalizationManager.PP_ERROR_ONBOARDING);
                _errorTypeRoomJoin = DNAManager.JoinRoomFail.Timeout;
                _RoomWrong();
            });

            _statesAnimator.SetTrigger("Pending");
            _statesAnimator.SetTrigger("ShowResult");
        }

        /// <summary>
        /// Marks the attempt successful so the timeout does nothing, and reports success. The final
        /// message and closing come from _PlayerJoined.
        /// </summary>
        private void _RoomJoined(object obj)
        {
            _isJoining = IsJoining.Success;
            _roomNumber = 0;

            _statesAnimator.SetTrigger("Success");
            _statesAnimator.SetTrigger("ShowResult");
            _errorTypeRoomJoin = DNAManager.JoinRoomFail.NONE;
            DNAManager.Instance.SendGameRoomJoined(true, _errorTypeRoomJoin);
        }

        /// <summary>
        /// Returns false when there is no feedback label. Otherwise it shows either "you are
        /// master" or a message carrying the new master's name.
        /// </summary>
        protected override bool _OnMasterChanged(ControllerChange controllerChange)
        {
            if (_masterFeedbackText == null)
                return false;

            bool controllerChanged = controllerChange.isController;
            string newMasterNickname = controllerChange.newController.name;

            if (controllerChanged)
                _masterFeedbackText.SetLocId(LocalizationManager.PP_YOURE_ROOM_MASTER);
            else
                _masterFeedbackText.SetLocId(LocalizationManager.PP_OTHER_PLAYER_IS_ROOM_MASTER, new List<object> { newMasterNickname });

            return true;
        }

        /// <summary>
        /// Also called with null by PairedFromChromecast. It shows the in-room message and, after
        /// _HandleLastStep's 3-second wait, closes the popup.
        /// </summary>
        private void _PlayerJoined(object obj)
        {
            PlayerJoined playerInfo = (PlayerJoined)obj;

            _moreInfoButton.gameObject.SetActive(false);
            _teachMeAgainBtn.gameObject.SetActive(false);
            _backButtonContainer.gameObject.SetActive(false);

            _joinFeedbackText.SetLocId(LocalizationManager.PP_YOURE_IN_DANCE_ROOM);
            _statesAnimator.SetTrigger("Success");
            _statesAnimator.SetTrigger("ShowResult");

            StartCoroutine(_HandleLastStep(true));

            AudioManagerScript.Instance.Play(SoundIDEnum.EnterRoom);
        }

        /// <summary>
        /// The optional parameter lets this method be both an event handler and a direct call.
        /// </summary>
        private void _RoomWrong(object obj = null)
        {
            _moreInfoButton.gameObject.SetActive(false);
            _teachMeAgainBtn.gameObject.SetActive(false);
            _backButtonContainer.gameObject.SetActive(false);

            // Without a preset error, this picks the wrong-number message and derives the error
            // type from how the room id was entered.
            if (!_isOnboardingConnectError)
            {
                _joinFeedbackText.SetLocId(LocalizationManager.PP_WRONG_ROOM_NUMBER);
                if (DNAManager.Instance.roomIDEntry == DNAManager.RoomIDEntry.Manual)
                {
                    _errorTypeRoomJoin = DNAManager.JoinRoomFail.InputWrongRoomNbr;
                }
                else
                {
                    _errorTypeRoomJoin = DNAManager.JoinRoomFail.QRCodeWrongRoomNbr;
                }
            }

           _roomNumber = 0;
			// Clears the flag so the next failure goes back to the wrong-number defaults.
			_isOnboardingConnectError = false;
            _statesAnimator.SetTrigger("Fail");
            _statesAnimator.SetTrigger("ShowResult");
            _isJoining = IsJoining.Fail;
            _joinedRoomInput.text = string.Empty;

            StartCoroutine(_HandleLastStep(false));
            AudioManagerScript.Instance.Play(SoundIDEnum.CrowdsOoh);
            DNAManager.Instance.SendGameRoomJoined(false, _errorTypeRoomJoin);
        }

        /// <summary>
        /// Waits 3 seconds so the result animation and message stay visible. On success it runs the
        /// onboarded callback, reports, saves pairing as done and hides the view; on failure it
        /// shows the input step again.
        /// </summary>
        private IEnumerator _HandleLastStep(bool joinSuccess)
        {
            yield return new WaitForSeconds(3.0f);

            if (joinSuccess == true)
            {
                if (_callbackOnboarded != null)
                {
                    _callbackOnboarded();
                }

                DNAManager.Instance.SendPopupAction(_id, DNAManager.PopupActionType.Yes);
                UIManager.Instance.SaveFTUEPairingDone();
                UIManager.Instance.HideView(this);
            }
            else
            {
                _backButtonContainer.gameObject.SetActive(true);

				if(_inputFirst)
				{
					RoomStep();
				}
				else
				{
					_DeviceQRScoreStepShow();
				}
            }

            yield break;
        }

        /// <summary>
        /// Moves one screen back according to _navigationDepth and returns true. Depth 0 returns
        /// false so the back press is not handled here, and unknown depths are consumed without
        /// action.
        /// </summary>
        protected override bool _OnBack(bool fromKey)
        {
            switch (_navigationDepth)
            {
                case 4:
					if(_inputFirst)
					{
						RoomStep();
					}
					else
					{
						_DeviceQRScoreStepShow();
					}
                    break;
                case 3:
                    _DeviceSpecificInstructionsStep();
                    break;
                case 2:
                    _FAQAnchorName = string.Empty;
                    _DeviceStep();
                    break;
                case 1:
                    _IntroStep();
                    break;
                case 0:
                    return false;
                default:
                    break;
            }
            return true;
        }

        /// <summary>
        /// Result of a pairing made through a cast device: success shows the room number from
        /// AppCoreDatas and reuses the player-joined path, and failure reuses the wrong-room path.
        /// </summary>
        public void PairedFromChromecast(bool joined)
        {
            if (joined == true)
            {
                DNAManager.Instance.chromecastAlreadyConnected = true;
                _SetUIRoomNumber(AppCoreDatas.Instance.roomNumber.ToString());
                _PlayerJoined(null);
            }
            else
            {
                _RoomWrong();
            }
        }

        /// <summary>
        /// Must be called before the view is shown so _OnPreShow leaves the current screen as it
        /// is.
        /// </summary>
        public void OnEnableConnectingFromChromecast()
        {
            _IsChromecastConnecting = true;
        }
    }
}

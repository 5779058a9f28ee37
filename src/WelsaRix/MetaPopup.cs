/*
 * Sets up and shows one reusable popup view in several layouts: warning, error, network error, one
 * button, two buttons, no button and countdown. Each public Set*Popup call first clears the
 * previous state with _ResetPopup. It then fills the header and body text, shows or hides the
 * image frame, binds up to three pooled buttons through _AddButton, and may pick an animator skin.
 * Once the view is idle, _OnIdle starts the countdown coroutine when one was configured.
 * _OnPreHide clears the image and resets again. SetTextureImage must be called before the
 * Set*Popup call, and CloseTouchedScreen after it, because setup reads the texture and the reset
 * clears the flag.
 */
using System.Collections;
using System.Collections.Generic;
using Localization;
using UnityEngine;
using UnityEngine.UI;

namespace WelsaRix
{
    /// <summary>
    /// Meta popup allow to display various information. <para />
    /// Contains multiple data that you can use to display 1,2 or no button <para />
    /// Add a specific type you want me! -> MetaPopupType
    /// Can be an warning popup, an error message, display a reward... etc.
    /// </summary>
    public class MetaPopup : ControllerView
    {
        #region CLASS_ENUM

        public enum MetaPopupType
        {
            NONE,
            Warning,
            Error,
            Countdown,
            TwoButtons,
            OneButon
        }

        public enum MetaPopUpSkin 
        {
            NONE,
            Error,
            Reward,
            RewardCoverflowUnlocked,
        }

        /// <summary>
        /// Settings for a countdown popup. textToUpdate is a format string that receives the
        /// remaining whole seconds as {0} and replaces the header text each frame. timeDuration is
        /// reduced in place by _LaunchCountdown, so the caller's instance is used up.
        /// callbackTimeFinished runs at zero; when it is null, the popup hides itself.
        /// </summary>
        public class CoutdownTimer
        {
            public string textToUpdate;
            public float timeDuration;
            public UnityEngine.Events.UnityAction callbackTimeFinished;
        }

        #endregion

        #region INTERNAL_DATAS

        /// <summary>
        /// Layout chosen by the last Set*Popup call; _OnIdle starts the countdown only when this is
        /// Countdown.
        /// </summary>
        private MetaPopupType _metaPopupType;
        private MetaPopUpSkin _metaPopUpSkin;
        #endregion

        #region MEMBERS

        [Header("The header text")]
        [SerializeField] 
        private LocalizedText _headerText;

        [Header("The main text")]
        [SerializeField] 
        private LocalizedText _bodyText;

        [SerializeField] 
        private Transform _containerButton;

        [Header("Container Img")]
        [SerializeField]
        private RawImage _bodyImg;

        [Header("Background clicked")]
        [SerializeField] 
        private Button _backgroundClick;

        // Specific case
        [Header("Specific case, coverflow unlocked")]
        [SerializeField] 
        private GameObject _coverflowUnlockedAlone;

        /// <summary>
        /// Pool of three button instances created in _OnInitialize. _AddButton fills them by index,
        /// and _ResetPopup hides them and removes their listeners, so one popup binds at most three
        /// buttons.
        /// </summary>
        [Header("Prefab of the button that'll we'll be instantiate")]
        private List<Button> _buttonList = new List<Button>();
        private Animator _animator;

        private string _genericOkText = string.Empty;
        private string _genericYesText = string.Empty;
        private string _genericNoText = string.Empty;

        private bool _closeTouchedScreen;
        /// <summary>
        /// Area that holds the buttons. It is found by path in _OnInitialize, hidden by
        /// SetNoButtonPopup and turned back on by every reset.
        /// </summary>
        private GameObject _bottomContainer;
        private bool _buttonAlreadyHided = false;
        /// <summary>
        /// Countdown settings for the current popup. They are set by SetCountdownPopup after its
        /// own reset and cleared by every reset, including the one on hide.
        /// </summary>
        private CoutdownTimer _coutdownTimerObj = null;
        #endregion

        #region ACCESSORS
        /// <summary>
        /// Enables closing the popup with a tap on the background. _ResetPopup sets the flag back
        /// to false, so assign this after the Set*Popup call, or it is lost.
        /// </summary>
        public bool CloseTouchedScreen
        {
            set => _closeTouchedScreen = value;
        }

        #endregion

        #region CLASS_LOGIC
        /// <inheritdoc />
        protected override void _OnInitialize()
        {
            _id = ControllerViewID.MetaPopup;
            _type = ControllerView.ViewType.Popup;

            // Removes the container's existing children before the pool is built from the UI
            // manager's generic button template.
            for (int i = 0, goCount = _containerButton.childCount; i < goCount; i++)
            {
                DestroyImmediate(_containerButton.GetChild(i));
            }

            // Three instances are created once here and reused by every popup; _AddButton indexes
            // into them directly.
            for (int i = 0; i <3; i++)
            {
                Button buttonInstance = Instantiate(UIManager.Instance.genericButton);
                buttonInstance.gameObject.SetParent(_containerButton.gameObject);

                _buttonList.Add(buttonInstance);
            }

            // The listener stays registered for the life of the view and is gated by
            // _closeTouchedScreen, which each reset turns off.
            _backgroundClick.onClick.AddListener(() =>
            {
                if (_closeTouchedScreen)
                {
                    _TouchedBackground();
                }
            });

            _animator = GetComponent<Animator>();

            // Walks Shadow, then Plate, then Bottom, and only when the field is still unset.
            if (_bottomContainer == null)
            {
                _bottomContainer = gameObject.FindGameObject("Shadow").FindGameObject("Plate").FindGameObject("Bottom");
            }

        }
        /// <summary>
        /// Assign before a Set*Popup call, because _HandleBodyImg decides from this texture whether
        /// the image frame shows. _OnPreHide clears the texture, so each showing needs it set
        /// again.
        /// </summary>
        public Texture SetTextureImage
        {
            set =>          
                _bodyImg.texture = value;
        }


        /// <inheritdoc />
        protected override void _OnPreShow(ControllerView contrViewToHide)
        {
            AudioManagerScript.Instance.Play(SoundIDEnum.SwishSmall);
            AudioManagerScript.Instance.Play(SoundIDEnum.Vibrate);
        }

        protected override IEnumerator _OnIdle()
        {
            // Starting here, not in the Set*Popup call, means the countdown begins in the idle
            // phase after showing rather than when the popup is configured.
            if (_coutdownTimerObj != null && _metaPopupType == MetaPopupType.Countdown)
            { 
                StartCoroutine(_LaunchCountdown());
            }


            yield break;
        }


        /// <inheritdoc />
        protected override void _OnPreHide(ControllerView contrViewToShow)
        {
            // Because the texture is cleared here, the next popup shows no image unless
            // SetTextureImage is called again before its setup.
            _bodyImg.texture = null;
            AudioManagerScript.Instance.Play(SoundIDEnum.SwishSmall);

            // Resetting on hide also clears the countdown object and the background-close flag, so
            // neither carries into the next use.
            _ResetPopup();
        }


        private void _SetSkin(MetaPopUpSkin skin = MetaPopUpSkin.NONE)
        {
            // _animator is fetched in _OnInitialize; any skin requested before that is ignored.
            if (_animator == null)
                return;

            // Each branch waits through UIManager.WaitUntil until the animator reports
            // isInitialized, then fires its trigger. Reward and RewardCoverflowUnlocked share the
            // Reward trigger; the latter also turns on the coverflow object, which _ResetPopup
            // turns off again. Any other value, NONE included, fires the None trigger.
            switch (skin)
            { 
                case MetaPopUpSkin.Reward:
                {

                    UIManager.Instance.WaitUntil(() => { return _animator.isInitialized; },
                    () =>
                    {
                        _animator.SetTrigger("Reward");
                    });

                    break;
                }
                case MetaPopUpSkin.RewardCoverflowUnlocked:
                {
                    UIManager.Instance.WaitUntil(() => { return _animator.isInitialized; },
                    () =>
                    {
                        _coverflowUnlockedAlone.SetActive(true);
                        _animator.SetTrigger("Reward");
                    });
                    break;
                }
                case MetaPopUpSkin.Error:
                {
                    UIManager.Instance.WaitUntil(() => { return _animator.isInitialized; },
                    () =>
                    {
                        _animator.SetTrigger("Error");
                    });
                    break;
                }
                default:
                {
                    UIManager.Instance.WaitUntil(() => { return _animator.isInitialized; },
                    () =>
                    {
                        _animator.SetTrigger("None");
                    });
                    break;
                }
            }
        }

        /// <summary>
        ///  Set the good image depending of the button type
        /// </summary>
        /// <param name="metaButtonType"></param>
        /// <param name="buttonToSwap"></param>
        private void _HandleButtonState(GenericButton.ButtonPopupType metaButtonType, Button buttonToSwap)
        {
            // Expects the Animator on the button's first child. A button without one logs an error
            // and is left without an animation state.
            Animator animatorButton = buttonToSwap.transform.GetChild(0).GetComponent<Animator>();

            if (animatorButton == null)
            {
                Debug.LogError("No animator on :" + buttonToSwap.name);
                return;
            }

            // The enum value's name, for example Ok or QuitRoom, is passed as the animation to
            // play.
            UIManager.Instance.PlayButtonAnimation(metaButtonType.ToString(), animatorButton);
        }

        #region COUNTDOWN_FEATURE
        private void _CallbackLimitTimer()
        {
            UIManager.Instance.HideView(this);
        }

        #endregion

        #region PPOPUP_BUTTONS_CALLBACK
        /// <summary>
        /// Called when we touched outside the popup screen.
        /// </summary>
        private void _TouchedBackground()
        {
            UIManager.Instance.HideView(this);
        }
        #endregion

        #region USER_FEATURES
        /// <summary>
        /// Display a Meta popup with warning message, warning message with 2 buttons
        /// </summary>
        /// <param name="message"></param>
        public void SetWarningPopup(string message, UnityEngine.Events.UnityAction callbackNo = null,
            UnityEngine.Events.UnityAction callbackYes = null, string titleText = "")
        {
            // Two buttons: No in the first pooled slot, then a Yes-labelled button with the
            // QuitRoom style. No skin is set and no default callback applies, so a null callback
            // leaves that button with no click action.
            _ResetPopup();
            UIManager uiMgr = UIManager.Instance;
            _metaPopupType = MetaPopupType.Warning;
            LocalizationManager localInst = LocalizationManager.Instance;

            List<GenericButton> genericButtonList = new List<GenericButton>();

            // Create Instance - Reuse instance
            genericButtonList.Add(uiMgr.CreateTemplateButton(callbackNo, localInst.GetLocalizedString(LocalizationManager.META_PP_NO), GenericButton.ButtonPopupType.No));
            genericButtonList.Add(uiMgr.CreateTemplateButton(callbackYes, localInst.GetLocalizedString(LocalizationManager.META_PP_YES), GenericButton.ButtonPopupType.QuitRoom));

            _HandleBodyImg();
            _SetMessage(message, titleText);
            _AddButton(genericButtonList);
        }

        public void SetNoButtonPopup(string message, string titleText = "", MetaPopUpSkin skin = MetaPopUpSkin.NONE)
        {
            _ResetPopup();

            _metaPopupType = MetaPopupType.NONE;

            // Hides the whole button area; the next reset turns it back on.
            _bottomContainer.SetActive(false);

            _SetMessage(message, titleText);
            _HandleBodyImg();
            _SetSkin(skin);
        }

        public void SetOneButtonPopup(string message, UnityEngine.Events.UnityAction callbackOk = null, string titleText = "", MetaPopUpSkin skin = MetaPopUpSkin.NONE)
        {
            _ResetPopup();

            _metaPopupType = MetaPopupType.OneButon;

            // Without a callback, OK falls back to _HideViewError, so the button still closes the
            // popup.
            if (callbackOk == null)
            {
                callbackOk = _HideViewError;
            }

            UIManager uiMgr = UIManager.Instance;
            LocalizationManager localInst = LocalizationManager.Instance;

            // Create Instance - Reuse instance
            List<GenericButton> genericButtonList = new List<GenericButton>();

            genericButtonList.Add(uiMgr.CreateTemplateButton(callbackOk, localInst.GetLocalizedString(LocalizationManager.META_PP_OK), GenericButton.ButtonPopupType.Ok));

            _SetMessage(message, titleText);
            _HandleBodyImg();
            _AddButton(genericButtonList);
            _SetSkin(skin);
        }

        public void SetNetworkErrorPopup(string message, UnityEngine.Events.UnityAction callbackOk = null, string titleText = "",string buttonName = "")
        {
            _ResetPopup();

            // Uses the Error type but, unlike SetErrorPopup, sets no skin.
            _metaPopupType = MetaPopupType.Error;

            if (callbackOk == null)
            {
                callbackOk = _HideViewError;
            }

            UIManager uiMgr = UIManager.Instance;
            LocalizationManager localInst = LocalizationManager.Instance;

            List<GenericButton> genericButtonList = new List<GenericButton>();

            // The label is buttonName exactly as passed, with no localization lookup; the default
            // empty string leaves the button blank.
            genericButtonList.Add(uiMgr.CreateTemplateButton(callbackOk, buttonName, GenericButton.ButtonPopupType.Ok));

            _SetMessage(message, titleText);
            _HandleBodyImg();
            _AddButton(genericButtonList);
        }

        public void SetErrorPopup(string message, UnityEngine.Events.UnityAction callbackOk = null, string titleText = "")
        {
            _ResetPopup();

            _metaPopupType = MetaPopupType.Error;

            if (callbackOk == null) 
            {
                callbackOk = _HideViewError;
            }

            UIManager uiMgr = UIManager.Instance;
            LocalizationManager localInst = LocalizationManager.Instance;

            List<GenericButton> genericButtonList = new List<GenericButton>();

            genericButtonList.Add(uiMgr.CreateTemplateButton(callbackOk, localInst.GetLocalizedString(LocalizationManager.META_PP_OK), GenericButton.ButtonPopupType.Ok));
        
            _SetMessage(message, titleText);
            _HandleBodyImg();
            _AddButton(genericButtonList);
            // The Error skin is applied whatever the caller passes.
            _SetSkin(MetaPopUpSkin.Error);
        }

        private void _HideViewError()
        {
            // Default close action for the one-button and error layouts: plays the snap-back
            // sound, then hides the view.
            AudioManagerScript.Instance.Play(SoundIDEnum.SnapBack, 1.0f);

            UIManager.Instance.HideView(this);
        }

        /// <summary>
        /// Builds No and Yes templates from the callbacks and localized labels, then delegates. A
        /// null callback still yields a button, which then has no click action.
        /// </summary>
        public void SetCoutdownPopup(string message, UnityEngine.Events.UnityAction callbackNo = null,
        UnityEngine.Events.UnityAction callbackYes = null, string titleText = "", CoutdownTimer coutdownTimObjs = null)
        {
            UIManager uiMgr = UIManager.Instance;
            LocalizationManager localInst = LocalizationManager.Instance;

            // Create Instance - Reuse instance
            GenericButton buttonTemplateNo = uiMgr.CreateTemplateButton(callbackNo, localInst.GetLocalizedString(LocalizationManager.META_PP_NO), GenericButton.ButtonPopupType.No);
            GenericButton buttonTemplateYes = uiMgr.CreateTemplateButton(callbackYes, localInst.GetLocalizedString(LocalizationManager.META_PP_YES), GenericButton.ButtonPopupType.Yes);

            SetCountdownPopup(message, buttonTemplateNo, buttonTemplateYes, titleText, coutdownTimObjs);
        }
        #endregion
        /// <summary>
        /// Accepts ready-made templates. Either may be null and is then left out, so the popup
        /// shows zero, one or two buttons, in the order No then Yes.
        /// </summary>
        public void SetCountdownPopup(string message, GenericButton buttonTemplateNo = null, GenericButton buttonTemplateYes = null, string titleText = "",
                                        CoutdownTimer coutdownTimObjs = null)
        {
            _ResetPopup();

            _metaPopupType = MetaPopupType.Countdown;

            LocalizationManager localInst = LocalizationManager.Instance;


            List<GenericButton> genericButtonList = new List<GenericButton>();

            if (buttonTemplateNo != null)
                genericButtonList.Add(buttonTemplateNo);

            if (buttonTemplateYes != null)
                genericButtonList.Add(buttonTemplateYes);

            _SetMessage(message, titleText);
            // Must come after _ResetPopup, which nulls this field; _OnIdle reads it later to start
            // the countdown.
            _coutdownTimerObj = coutdownTimObjs;
            _HandleBodyImg();
            _AddButton(genericButtonList);


        }

        private IEnumerator _LaunchCountdown()
        {
            // Runs once per frame while the view is shown. Hiding before zero ends the loop
            // without calling the finish callback.
            while (IsShowed)
            {
                if (_coutdownTimerObj.timeDuration > 0.0f)
                {
                    // Rounds up so the display shows 1, not 0, during the last second: 2.3
                    // remaining formats as 3, and 0.4 as 1.
                    int timeDurationInt = Mathf.CeilToInt(_coutdownTimerObj.timeDuration);
                    _headerText.SetText(string.Format(_coutdownTimerObj.textToUpdate, timeDurationInt));
                    _coutdownTimerObj.timeDuration -= Time.deltaTime;
                    
                    yield return new WaitForEndOfFrame();
                }
                else
                {
                    // At zero, the finish callback runs if one was given; otherwise the popup
                    // hides itself.
                    if (_coutdownTimerObj.callbackTimeFinished != null)
                        _coutdownTimerObj.callbackTimeFinished.Invoke();
                    else
                        UIManager.Instance.HideView(this);

                    yield break;
                }
            }
        }

        public void SetTwoButtonsPopup(string message, UnityEngine.Events.UnityAction callbackNo = null, UnityEngine.Events.UnityAction callbackYes = null,
            System.Collections.Generic.List<int> buttonsMsg = null, string titleText = "")
        {
            _ResetPopup();

            _metaPopupType = MetaPopupType.TwoButtons;

            // Localization ids for the two labels. buttonsMsg overrides them by position, so a
            // one-item list replaces only the first label and an empty list keeps both defaults.
            int firstButton = 2688; int secondButton = 2689;

            // Apply messages
            if (buttonsMsg != null)
            {
                if (buttonsMsg.Count >= 1)
                    firstButton = buttonsMsg[0];
                else
                    firstButton = 2688; // NO

                if (buttonsMsg.Count >= 2)
                    secondButton = buttonsMsg[1];
                else
                    secondButton = 2689; // Yes
            }

            LocalizationManager localInst = LocalizationManager.Instance;

            List<GenericButton> genericButtonList = new List<GenericButton>();
            UIManager uiMgr = UIManager.Instance;

            // Unlike SetWarningPopup, the second button here uses the Yes style.
            genericButtonList.Add(uiMgr.CreateTemplateButton(callbackNo, localInst.GetLocalizedString(firstButton), GenericButton.ButtonPopupType.No));
            genericButtonList.Add(uiMgr.CreateTemplateButton(callbackYes, localInst.GetLocalizedString(secondButton), GenericButton.ButtonPopupType.Yes));

            _HandleBodyImg();
            _SetMessage(message, titleText);
            _AddButton(genericButtonList);
        }
        #endregion

        private void _ResetPopup()
        {
            // Disables every pooled button and removes all of its onClick listeners, so callbacks
            // from an earlier popup do not stay attached there.
            for (int i = 0; i < _buttonList.Count; i++)
            {
                Button currentButton = _buttonList[i];

                currentButton.gameObject.SetActive(false);
                currentButton.onClick.RemoveAllListeners();
            }

            _SetMessage(string.Empty, string.Empty);

            _metaPopupType = MetaPopupType.NONE;

            _coverflowUnlockedAlone.SetActive(false);
            _closeTouchedScreen = false;
            _coutdownTimerObj = null;

            _bottomContainer.SetActive(true);

        }

        private void _HandleBodyImg()
        {
            // The image's parent frame is shown only while a texture is assigned.
            _bodyImg.transform.parent.gameObject.SetActive(_bodyImg.texture != null);
        }

        /// <summary>
        /// Set only the message text
        /// </summary>
        /// <param name="message"></param>
        public void SetMessage(string message)
        {
            // Unlike _SetMessage, this leaves the header untouched and shows the body even for an
            // empty message.
            if (!_bodyText.gameObject.activeSelf)
                _bodyText.gameObject.SetActive(true);

            _bodyText.SetText(message);
        }

        private void _SetMessage(string message,string title = "")
        {

            // A null or empty string hides its text object, so a popup without a title shows no
            // header.
            _bodyText.gameObject.SetActive(!string.IsNullOrEmpty(message));
            _bodyText.SetText(message);
            
            _headerText.gameObject.SetActive(!string.IsNullOrEmpty(title));
            _headerText.SetText(title);
        }

        private void _SetMessage(int locID)
        {
            _bodyText.gameObject.SetActive(true);
            _bodyText.SetLocId(locID);
        }

        private void _AddButton(List<GenericButton> buttonTemplateList)
        {
            // The list must hold at most three templates, the size of the pool; template i binds
            // to pooled button i. The label comes from textLocalized, and the click callback is
            // registered through AddDelayedButtonClickAction only when it is non-null.
            for(int i = 0; i< buttonTemplateList.Count; i++)
            {
                Button button = _buttonList[i];
                GenericButton buttontemplate = buttonTemplateList[i];
                button.gameObject.SetActive(true);
                button.GetComponentInChildren<LocalizedText>().SetText(buttontemplate.textLocalized);

                // Acces unregister by close button anims
                UnityEngine.Events.UnityAction userFunctionClickCallback = buttontemplate.callbackClicked;
                _HandleButtonState(buttontemplate.buttonPopupType, button);

                if (userFunctionClickCallback != null)
                {
                    UIManager.Instance.AddDelayedButtonClickAction(button, userFunctionClickCallback);
                }
            }
        }

        private void _HideAllButtons() 
        {
            for (int i = 0; i < _buttonList.Count; i++) 
            {
                _buttonList[i].gameObject.SetActive(false);
            }
        }
    }
}

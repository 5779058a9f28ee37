/*
 * Shows the player's coin balance with animated changes and a regeneration tick readout. On show,
 * the view subscribes to the wallet-update event and starts a coroutine that refreshes the cap
 * display and regen text every 0.2 s. Each wallet event carries a CoinsAnimValues and, after its
 * delay, drives CoinAnimation. That method tweens the shown number and then writes the final value
 * to AppCoreDatas. Hiding cancels any running tween and shows the stored balance.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using Localization;

namespace WelsaRix
{
    /// <summary>
    /// MonetizationView Managing animations/sound/info to display for the player concerning lives,coins and regen ticks
    /// </summary>
    public class MonetizationView : ControllerView
    {
        #region PUBLIC_CLASS
        /// <summary>
        /// Payload of the UpdateWallet event. A nonzero delayAnim postpones the animation and also
        /// mutes its sound.
        /// </summary>
        public class CoinsAnimValues
        {
            public int startValue;
            public int endValue;
            public float delayAnim;
            
            public CoinsAnimValues(int startValue, int endValue, float delayAnim = 0.0f)
            {
                this.startValue = startValue;
                this.endValue = endValue;
                this.delayAnim = delayAnim;
            }
        }
        #endregion

        #region MEMBERS
        [Header("Coins")]
        [SerializeField] 
        private GameObject _tickInfoContainer;

        [SerializeField]
        private Text _coinCapValue;

        [SerializeField]
        private RectTransform _slash;

        [SerializeField] 
        private Text _coinValue;

        [SerializeField]
        private TextScroller _textScroller;

        [SerializeField]
        private LocalizedText _tickInfoText;
        #endregion

        #region PRIVATE_MEMBERS
        private Animator _animator;

        private const float _refreshTimerValue = 0.2f;

        /// <summary>
        /// Tween length for the next coin animation only; completion restores _baseTweenDuration.
        /// </summary>
        private float _tweenDuration = 1.25f;

        private string _coinGainTrigger = "CoinGain";

        private string _coinSpendTrigger = "CoinSpend";

        private string _coinAnimEndTrigger = "CoinAnimationEnd";

        private string _tickAnimParam = "TickOn";

        /// <summary>
        /// Copy of _tweenDuration taken in _OnInitialize, used to undo changes made through
        /// TweenDuration.
        /// </summary>
        private float _baseTweenDuration = 1.25f;

        /// <summary>
        /// Last gain or spend trigger fired, kept so it can be reset on completion or hide.
        /// </summary>
        private string _animatorTrigger = string.Empty;

        /// <summary>
        /// LeanTween id of the running tween, or -1 before any; CoinAnimation cancels it before
        /// starting a new one.
        /// </summary>
        private int _currentTween = -1;
        #endregion

        #region ACCESSORS
        /// <summary>
        /// A value set here lasts for one CoinAnimation, because its completion resets it.
        /// </summary>
        public float TweenDuration
        {
            get => _tweenDuration;
            set => _tweenDuration = value;
        }
        #endregion

        #region CLASS_LOGIC
        /// <inheritdoc />
        protected override void _OnInitialize()
        {
            _id = ControllerViewID.MonetizationView;
            _type = ControllerView.ViewType.Module;

            _baseTweenDuration = _tweenDuration;

            _animator = GetComponent<Animator>();
        }

        /// <inheritdoc />
        protected override void _OnPreShow(ControllerView contrViewToHide)
        {
            _RegisterEvent(EventSignal.UpdateWallet, _UpdateWallet);
            _animator.SetTrigger(_coinAnimEndTrigger);

            // Polls every _refreshTimerValue seconds; the loop itself never exits.
            StartCoroutine(_CheckUITimer());

            UpdateCoinValue();
        }

        private IEnumerator _CheckUITimer()
        {
            while (true)
            {
                _HandleBalanceDisplay();
                _HandleRegenTick();

                yield return new WaitForSeconds(_refreshTimerValue);
            }
        }

        /// <inheritdoc />
        protected override bool _IsAnimateInLockInput() {return false;}
        
        /// <inheritdoc />
        protected override bool _IsAnimateOutLockInput() { return false; }

        private void _UpdateWallet(object obj)
        {
            // obj must be a CoinsAnimValues; any other type makes coinsAnim null, and the next
            // line then throws.
            CoinsAnimValues coinsAnim = obj as CoinsAnimValues;
            
            //Wait for delay to execute after if delay is present
            UIManager.Instance.DelayTimeCall(coinsAnim.delayAnim, () =>
            {
                // The sound plays only when there was no delay.
                CoinAnimation(coinsAnim.startValue, coinsAnim.endValue, coinsAnim.delayAnim == 0.0f);
            }, blockInput: false);
        }

        /// <inheritdoc />
        protected override void _OnPreHide(ControllerView contrViewToHide)
        {
            // A tween cancelled here never reaches setOnComplete, so it never writes
            // AppCoreDatas.Coins, and the text falls back to the stored value.
            LeanTween.cancel(_currentTween);
            UpdateCoinValue();

            if (_animatorTrigger != string.Empty)
            {
              _animator.ResetTrigger(_animatorTrigger);             
            }

            _animator.SetTrigger(_coinAnimEndTrigger);
            _textScroller.StopScrolling();
        }

        public void CoinAnimation(int startValue, int endValue, bool playSound = true)
        {
            LeanTween.cancel(_currentTween);

            if (_animator)
            {
                // Equal values count as a gain. CoinAnimation(100, 40) fires CoinSpend and the
                // spend sound and counts the text down from 100 to 40 over _tweenDuration, while
                // (40, 40) fires CoinGain.
                bool spend = endValue < startValue;
                _animatorTrigger = spend ? _coinSpendTrigger : _coinGainTrigger;
                _animator.SetTrigger(_animatorTrigger);

                if (playSound)
                {
                    AudioManagerScript.Instance.Play(spend ? SoundIDEnum.SpendCoins : SoundIDEnum.GainCoins);
                }

                // Values in between are truncated to int for display.
                LTDescr tween = LeanTween.value(gameObject, (val) =>
                {
                    _coinValue.text = StringProcessor.FormatCoinPrice((int)val);

                }, startValue, endValue, _tweenDuration).setOnComplete(() =>
                {
                    _tweenDuration = _baseTweenDuration;
                    _coinValue.text = StringProcessor.FormatCoinPrice(endValue);
                    // Only completion writes the new balance to AppCoreDatas.
                    AppCoreDatas.Instance.Coins = endValue;

                    _animator.ResetTrigger(_animatorTrigger);
                    _animator.SetTrigger(_coinAnimEndTrigger);
                });

                _currentTween = tween.uniqueId;
            }
        }

        public void UpdateCoinValue()
        {
            _coinValue.text = StringProcessor.FormatCoinPrice(AppCoreDatas.Instance.Coins);
        }

        private void _HandleBalanceDisplay()
        {
            // The cap and slash appear together only when IsOfferedDisplayed is true; the cap text
            // is refreshed on every poll either way.
            bool isOfferedDisplayed = AppCoreDatas.Instance.IsOfferedDisplayed();
            _coinCapValue.text = StringProcessor.FormatCoinPrice(AppCoreDatas.Instance.CoinRegenValue.regenCoinsCap);
            _coinCapValue.gameObject.SetActive(isOfferedDisplayed);
            _slash.gameObject.SetActive(isOfferedDisplayed);
        }

        private void _HandleRegenTick()
        {
            string regenText = RegenManager.Instance.GetRegenTickFormatted();
            // A null or empty tick string means no regeneration: the tick container hides and
            // scrolling stops.
            bool isRegening = !string.IsNullOrEmpty(regenText);
            _animator.SetBool(_tickAnimParam, isRegening);
            _tickInfoContainer.gameObject.SetActive(isRegening);

            if (!isRegening)
            {
                _textScroller.StopScrolling();
                return;
            }

            // create regen text
            _tickInfoText.SetText(regenText);

            // Starts scrolling only when no scroll coroutine is running, so the 0.2 s poll does
            // not restart it each time.
            if (_textScroller.scrollingCoroutine == null)
            {
                _textScroller.StartScrolling();
            }
        }
        #endregion
    }
}

/*
 * Tracks the countdown to the next coin regeneration tick and derives the time until the wallet is
 * full. SetCurrentTimeSpan starts an UnscalableTimer against a target in seconds and schedules a
 * full-wallet notification. Run clears the timer once the target is passed and asks
 * ConnectionManager for a fresh regen status. The text methods return empty strings while no timer
 * runs.
 */
using Localization;
using UnityEngine;
using Utils;

namespace WelsaRix
{
    public class RegenManager : Manager
    {
        private static RegenManager s_instance;
        private UnscalableTimer _timerUntilRegen = null;
        private int _nextRegenAt = 0; // in seconds

        private bool _displayRegenWelcomePP = false;

        public RegenManager()
        {
        }

        public static RegenManager Instance
        {
            get { return s_instance; }
        }

        public string FormattedTimer()
        {
            if (_timerUntilRegen == null)
                return string.Empty;

            float timeLeftBeforeRegen = _timerUntilRegen.GetInvertedTimer(_nextRegenAt, true);

            return StringProcessor.FormattedTimerFromSeconds(timeLeftBeforeRegen, StringProcessor.TimeSpanFormat.hhmmss, true);
        }

        public bool DisplayRegenWelcomePP => _displayRegenWelcomePP;


        public override void Init()
        {
            if (s_instance != null)
                return;
            s_instance = this;
        }

        /// <summary>
        /// nextRegenAt is in milliseconds and is truncated to whole seconds, so 90500 becomes 90.
        /// Zero clears the countdown and schedules nothing. The timer starts at this call, so the
        /// target counts from now.
        /// </summary>
        public void SetCurrentTimeSpan(long nextRegenAt)
        {
            if (nextRegenAt == 0)
            {
                _timerUntilRegen = null;
                _nextRegenAt = 0;
                return;
            }

            _timerUntilRegen = new UnscalableTimer();
            _timerUntilRegen.StartTimer();
            _nextRegenAt = (int)(nextRegenAt / 1000.0);

            Debug.Log($"RegenManager : next regent at : {_nextRegenAt} s");

            float fullRegenTime = GetFullRegenTime();

            if (fullRegenTime > 0.0f)
            {
                Debug.Log($"RegenManager : full regent at : {fullRegenTime} s");
                string fullWalletText = LocalizationManager.Instance.GetLocalizedString(3407);
                NotificationManager.Instance.PostScheduleNotification((int)fullRegenTime, string.Empty, fullWalletText, NotificationManager.LocalNotifType.WalletFull);
            }
        }

        public override void Run()
        {
            if (_timerUntilRegen == null)
                return;

            // The comparison is strict: with a target of 90 s this fires on the first round value
            // above 90. Nulling the timer makes it fire once per SetCurrentTimeSpan.
            if (_nextRegenAt < _timerUntilRegen.GetRoundTimer())
            {
                _timerUntilRegen = null;
                ConnectionManager.Instance.SendUpdateCoinRegenStatus();
            }
        }

        /// <summary>
        /// Returns -1 when no countdown runs.
        /// </summary>
        public float GetFullRegenTime()
        {
            AppCoreDatas appCoreDatas = AppCoreDatas.Instance;

            if (_timerUntilRegen == null)
                return -1.0f;

            float timeLeftBeforeRegen = _timerUntilRegen.GetInvertedTimer(_nextRegenAt, true);
            // Counts the ticks still needed after the pending one. For example, cap 100, offered
            // 40 and tick amount 10 give 6, reduced to 5 because timeLeftBeforeRegen already
            // covers the next tick. With a frequency of 3600000 ms, the result is timeLeft plus 5
            // × 3600 s.
            int rest = (appCoreDatas.CoinRegenValue.regenCoinsCap -  appCoreDatas.CoinOffered) / appCoreDatas.CoinRegenValue.regenTickAmount;
            if (rest != 0)
                rest--;
            float totalTimeLeftRegen = timeLeftBeforeRegen +  rest * (int)(appCoreDatas.CoinRegenValue.regenTickFrequency / 1000.0);

            return totalTimeLeftRegen;
        }

        public string GetFullRegenTimeString()
        {
            float totalTimeLeftRegen = GetFullRegenTime();

            return StringProcessor.FormattedTimerFromSeconds(totalTimeLeftRegen, StringProcessor.TimeSpanFormat.hhmmss, false);
        }

        /// <summary>
        /// Fills the localized text with the tick amount and the remaining time.
        /// </summary>
        public string GetRegenTickFormatted()
        {
            string textTimer = FormattedTimer();
            if (string.IsNullOrEmpty(textTimer))
                return string.Empty;

            return LocalizationManager.Instance.GetLocalizedString(3410, new System.Collections.Generic.List<object>
            {
                AppCoreDatas.Instance.CoinRegenValue.regenTickAmount,
                textTimer
            });
        }
    }
}

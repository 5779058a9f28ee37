/*
 * Keeps the application frame rate at the current view's wanted rate while the screen is being
 * touched, and drops it to 30 after ten seconds without a touch. Each touch or view change
 * restarts the idle timer.
 */
using UnityEngine;

namespace WelsaRix
{
    public class FPSManager : Manager
    {
        public enum FPSValue
        {
            MIN_FPS = 30,
            MAX_FPS = 60
        }

        private static FPSManager s_instance = null;
        public static FPSManager Instance
        {
            get
            {
                return s_instance;
            }
        }

		private int _screenWantedFps = (int)FPSValue.MAX_FPS;
		private ScalableTimer _counterTimer;
		/// <summary>
		/// Seconds without a touch before the rate drops to MIN_FPS.
		/// </summary>
		private const float _secondsUntilMinFPS = 10.0f;

		public override void Init()
        {
            if (s_instance != null)
            {
                return;
            }
            s_instance = this;

            _counterTimer = new ScalableTimer();

            _SetWantedFps();
        }

        public void SetFPSForCurrentView(FPSValue fps)
        {
            _screenWantedFps = (int)fps;
            _SetWantedFps();
        }

        public override void Run()
        {
            // Every frame with a touch reapplies the wanted rate and restarts the timer. When
            // there is no touch, 30 is assigned only once the timer passes the limit and the rate
            // is not already 30.
            if (Input.touchCount > 0)
            {
                _SetWantedFps();
            }
            else if (Application.targetFrameRate != (int)FPSValue.MIN_FPS && _counterTimer.GetRoundTimer() > _secondsUntilMinFPS)
            {
                // The rate stays at 30 until the next touch or SetFPSForCurrentView call.
                Application.targetFrameRate = (int)FPSValue.MIN_FPS;
            }
        }

        private void _SetWantedFps()
        {
            Application.targetFrameRate = _screenWantedFps;
            _counterTimer.StartTimer();
        }
    }
}

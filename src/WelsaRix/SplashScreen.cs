/*
 * Shows a series of splash sprites on one Image, each for _autoSkipTime seconds, then loads the
 * next scene once. _displayedImage holds the index being shown; -1 means nothing is counting down,
 * which also stops Update. The scene choice sends iPads and large Android screens to the "Ipad"
 * scene and every other device to "Main".
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace WelsaRix {
    public class SplashScreen : MonoBehaviour {
        private const float TAB_SCREEN_SIZE = 6.7f;

        [SerializeField]
        private Sprite[] _splashImages;

        [SerializeField]
        private Image _splashImage;

        [SerializeField]
        private float _autoSkipTime = 2;
        private int _displayedImage;
        private float _skipTimer;
        private bool _endEventTriggered;

        private void Awake() {
            _displayedImage = -1;
            _endEventTriggered = false;
        }

        private void Start() {
            _splashImage.gameObject.SetActive(true);

            StartSplash();
        }

        private void Update() {
            if (_displayedImage >= 0) {
                _skipTimer -= Time.deltaTime;
                if (_skipTimer <= 0) {
                    NextStep();
                }
            }
        }

        public void StartSplash() {
            // With no sprites the scene switch happens straight from Start; three sprites at 2
            // seconds each switch after about 6 seconds.
            if (_splashImages.Length > 0) {
                _displayedImage = 0;
                NextSplash();
            } else {
                _displayedImage = -1;
                TriggerEndEvent();
            }
        }

        private void NextStep() {
            if (++_displayedImage < _splashImages.Length) {
                NextSplash();
            } else {
                _displayedImage = -1;
                TriggerEndEvent();
            }
        }

        private void NextSplash() {
            _splashImage.sprite = _splashImages[_displayedImage];
            _skipTimer = _autoSkipTime;
        }

        private void TriggerEndEvent() {
            // Prevents a second scene load if StartSplash is called again after the end.
            if (_endEventTriggered) {
                return;
            }

            _endEventTriggered = true;
            SwitchScene();
        }

        private void SwitchScene() {
            Debug.Log("Load Next Scene");
            Screen.sleepTimeout = SleepTimeout.NeverSleep;
            // Turns off Unity logging, so the log lines that follow here and any later Debug
            // output print nothing.
            Debug.unityLogger.logEnabled = false;
            
            if ((((Application.platform == RuntimePlatform.IPhonePlayer && SystemInfo.deviceModel.ToLower().Contains("ipad")) 
                  || (Application.platform == RuntimePlatform.Android && DeviceDiagonalSizeInInches() > TAB_SCREEN_SIZE)))
            ) { 
                Debug.Log("application.platform : " + Application.platform);
                SceneManager.LoadScene("Ipad");
            } else {
                SceneManager.LoadScene("Main");
            }
        }

        private static float DeviceDiagonalSizeInInches() {
            // Pixels divided by dots per inch give inches: 1920 by 1200 at 320 dpi is 6 by 3.75
            // inches, a diagonal of about 7.08, which exceeds TAB_SCREEN_SIZE.
            float screenWidth = Screen.width / Screen.dpi;
            float screenHeight = Screen.height / Screen.dpi;
            float diagonalInches = Mathf.Sqrt(Mathf.Pow(screenWidth, 2) + Mathf.Pow(screenHeight, 2));

            Debug.Log("Getting device inches: " + diagonalInches);

            return diagonalInches;
        }
    }
}

using Localization;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace WelsaRix
{
    /// <summary>
    /// Loading popup that cannot be closed with back. It stays on screen at least _minDisplayTime,
    /// even if its animation finishes sooner.
    /// </summary>
    public class LoadingView : ControllerView
    {
        [Header("View")]
        public LocalizedText messageText;

        private float _minDisplayTime = 0.5f;
        

        public float MinDisplayTime
        {
            get
            {
                return _minDisplayTime;
            }

            set
            {
                _minDisplayTime = value;
            }
        }

        /// <summary>
        /// Called after Awake
        /// Do stuff before everything (mainly init datas)
        /// </summary>
        protected override void _OnInitialize()
        {
            _id = ControllerViewID.LoadingView;
            _type = ViewType.Popup;
            _AddCustomBehavior(CustomBehavior.AnimInCantBeInterrup);
        }

        /// <summary>
        /// Called before the Animation OUT (hide) play
        /// </summary>
        /// <param name="contrViewToShow">The controllerView to shown. (can be null)</param>
        protected override void _OnPreHide(ControllerView contrViewToShow)
        {
            // The message goes back to the default prefetch text on hide, so a custom SetUp text
            // lasts for one showing only.
            this.SetUp((int)eTermID.TERM_JD_PREFETCH_PLAY);
        }

        /// <summary>
        /// Called to do the animation IN. Do not forget to call onComplete at the end
        /// </summary>
        /// <param name="onComplete">Callback that need to be called at the end of the animation</param>
        protected override IEnumerator _OnAnimateIn(UnityEngine.Events.UnityAction onComplete)
        {
            // The base animation and the minimum time run at the same time. onComplete fires only
            // after both are done, so the total is max(animation, _minDisplayTime).
            bool animDone = false;
            StartCoroutine(base._OnAnimateIn(() => { animDone = true; }));
            yield return new WaitForSeconds(_minDisplayTime);
            yield return new WaitUntil(() => animDone);
            onComplete();
        }

        /// <summary>
        /// Called when the back button is pressed.
        /// </summary>
        /// <param name="fromKey"></param>
        /// <returns>true if we want to do the back button behaviour</returns>
        protected override bool _OnBack(bool fromKey)
        {
            return true; //Do not allow to close this popup with BACK
        }
        

        //*/ Custom
        public void SetUp(string text)
        {
            if (messageText != null) 
            {
                messageText.SetText(text);
            }
        }
        

        public void SetUp(int locId)
        {
            if (messageText != null) 
            {
                messageText.SetLocId(locId);
            }
        }

        protected override bool _CustomShowSound()
        {
            return true;
        }

        protected override bool _CustomHideSound()
        {
            return true;
        }
    }
}

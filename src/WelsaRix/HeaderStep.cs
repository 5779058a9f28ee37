/*
 * Drives the header step of an animated sequence. InitValues picks a localized line, triggers the
 * Show animation and stores a completion callback, which OnComplete fires after freezing the
 * animator. Reset restarts the animation.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using Localization;

namespace WelsaRix
{

    public class HeaderStep : MonoBehaviour
    {
        [Header("HEADER")]
        [SerializeField]
        private LocalizedText _text = null;

        public Animator animator = null;

        UnityAction _onComplete = null;

        #region MonoBehaviour

        void Awake()
        {
            animator = GetComponent<Animator>();
        }

        int[] locs = new int[] { 2678, 3437, 3438, 3439, 3440, 3441, 3442 };
        public void InitValues(UnityAction onComplete = null, bool startStep = false)
        {
            //instance ref
            _onComplete = onComplete;

            //content
            bool scoreNotLinkedToPlayerID = GameManager.Instance.ScoreFromServer <= 0;
            // A player whose server score is zero or below always gets id 3444. Everyone else gets
            // a random entry of locs, since Random.Range with ints excludes the upper bound.
            _text.SetLocId(scoreNotLinkedToPlayerID ? 3444 : locs[UnityEngine.Random.Range(0, locs.Length)], null);

            //anim
            animator.SetTrigger("Show");
            if (!GetComponent<Animator>())
            {
                _onComplete();
                return;
            }
        }
        #endregion

        //====================  CALLBACK ====================//
        public void OnComplete()
        {
            // Speed 0 holds the final frame until Reset sets it back to 1.
            animator.speed = 0.0f;
            _onComplete();
        }

        #region Public
        public void Reset()
        {
            animator.SetTrigger("Reset");
            animator.speed = 1.0f;
        }
        #endregion

    }
}

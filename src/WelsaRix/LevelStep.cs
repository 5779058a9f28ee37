/*
 * Animates the level gauge after a song. It builds a list of fill targets running from the
 * previous XP state, through every level gained, to the current one, and then walks them one pair
 * at a time. Each pair is either a linear LeanTween fill between two completion rates or, when the
 * step is a full bar, a LevelUp animation trigger. InitValues must run first, OnAppearDone starts
 * the chain, and the final step stops the gauge sound and calls the completion callback.
 */
using WelsaRix;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace WelsaRix
{

    public class LevelStep : MonoBehaviour
    {
        [Header("LEVEL")]
        [SerializeField]
        private Text _levelValue = null;
        [SerializeField]
        private Image _levelProgressionImage = null;

        [SerializeField]
        [Range(0.0f, 10.0f)]
        private float _fullLevelTweenDuration = 0.5f;

        [SerializeField]
        public Animator levelObjectAnimator = null;

        [HideInInspector]
        public Animator animator = null;

        /// <summary>
        /// Level shown on the label. It starts at the level before the song and is raised by
        /// _LevelUp.
        /// </summary>
        int previousLevel;

        SongEnd _songEnd;
        List<XpInfo> listSteps = new List<XpInfo>();
        UnityAction _onComplete = null;
        int _tweenID;
        int _indexStepLevel;

        SoundIDEnum _playerProgressionSoundID;
        bool soundLevelUp; 

        #region Monobehaviour

        void Awake()
        {
            animator = GetComponent<Animator>();
        }

        public void InitValues(UnityAction onComplete, SongEnd songEnd)
        {
            //instance ref
            _onComplete = onComplete;
            _songEnd = songEnd;

            //content
            _levelProgressionImage.fillAmount = AppCoreDatas.Instance.PreviousXPInfoValue.completed;

            _indexStepLevel = 0;

            AudioManagerScript.Instance.Play(SoundIDEnum.RecapSongLevelUpShow, 1.0f);
            _BuildStepsList();

            //anim
            animator.SetTrigger("Show");
            levelObjectAnimator.SetTrigger("Appear");
        }

        private void _BuildStepsList()
        {
            AppCoreDatas appCoreDatasInstance = AppCoreDatas.Instance;
            int levelGain = _songEnd.xpDetails.globalLevelGain;

            _HandleStartJaugeSound(levelGain != 0);

            XpInfo xpInfoNow = appCoreDatasInstance.XPInfoValue;
            XpInfo xpInfoPrev = appCoreDatasInstance.PreviousXPInfoValue;

            // For example, a player now at level 12 with a gain of 2 starts the label at 10.
            previousLevel = appCoreDatasInstance.PlayerLevel - levelGain;
            _levelValue.text = previousLevel.ToString();

            // For a gain of 2 the list is [previous, 1, 0, 1, 0, current], which is six entries,
            // or 2 + 2 × gain in general. With no gain it is just [previous, current].
            listSteps = new List<XpInfo>();
            listSteps.Add(xpInfoPrev);

            for (int i = 0; i < levelGain; i++)
            {
                XpInfo tempInfo = new XpInfo();
                tempInfo.completed = 1.0f;
                listSteps.Add(tempInfo);

                XpInfo tempInfo2 = new XpInfo();
                tempInfo2.completed = 0;
                listSteps.Add(tempInfo2);
            }
            listSteps.Add(xpInfoNow);
        }

        private void _HandleStartJaugeSound(bool willLvlUp)
        {
            if (willLvlUp)
            {
                _playerProgressionSoundID = SoundIDEnum.PlayerProgression_FillLvlUp;
            }
            else
            {
                _playerProgressionSoundID = SoundIDEnum.PlayerProgression_Fill;
            }
            AudioManagerScript.Instance.Play(_playerProgressionSoundID, 1.0f);
        }

        #endregion

        //====================  CALLBACK ====================//
        public void OnAppearDone()
        {
            _NextStep();
        }

        private void _NextStep()
        {
            //final step ends the StepsManager action
            if (_indexStepLevel == listSteps.Count - 1)
            {
                AudioManagerScript.Instance.Stop(_playerProgressionSoundID, LeanTweenType.linear);
                AudioManagerScript.Instance.Play(SoundIDEnum.PlayerProgression_Stop, 1.0f);
                levelObjectAnimator.SetTrigger("TweenLoopEnd");
                _onComplete();
                return;
            }

            //else continue to fill the next list steps in queue
            XpInfo currentInfo = listSteps[_indexStepLevel];
            XpInfo nextInfo = listSteps[_indexStepLevel + 1];

            // The index advances before branching, so the next call reads the following pair.
            _indexStepLevel++;

            //2.1.1 fill (start at 0)
            if (currentInfo.completed == 1.0f)
            {
                // A full bar starts no tween here, so the chain waits until _NextStep is called
                // again. The flag switches later fills to the Continue sound.
                soundLevelUp = true;
                levelObjectAnimator.SetTrigger("LevelUp");
                animator.SetTrigger("LevelUp");
            }
            else
            {
                // Sound : Change jauge level sound to remove start
                if (soundLevelUp)
                {
                    _playerProgressionSoundID = SoundIDEnum.PlayerProgression_Continue;
                    AudioManagerScript.Instance.Play(_playerProgressionSoundID, 1.0f);
                }

                _TweenWithoutLevelGain(currentInfo, nextInfo);
            }
        }

        private void _TweenWithoutLevelGain(XpInfo previous, XpInfo current)
        {
            levelObjectAnimator.SetTrigger("TweenLoop");
            
            float initialLevelCompletionRate = previous.completed;
            float initalLevelMaxCompletionRate = current.completed;
            // Duration scales with the fill distance. From 0.4 to 1.0 with the default 0.5 s it is
            // |0.5 × -0.6| = 0.3 s.
            float duration = Mathf.Abs(_fullLevelTweenDuration * (initialLevelCompletionRate - initalLevelMaxCompletionRate));

            //2.2 tween on provided value
            var tweener = LeanTween.value(gameObject, (float val) =>
            {
                _levelProgressionImage.fillAmount = val;

            }, initialLevelCompletionRate, initalLevelMaxCompletionRate, duration).setEase(LeanTweenType.linear);
            //2.3 finish step with level up + wait + new step
            tweener.setOnComplete(() =>
            {
                // The exact target is set again on completion and the next pair starts from here,
                // which chains all the tweens together.
                _levelProgressionImage.fillAmount = initalLevelMaxCompletionRate;
                levelObjectAnimator.ResetTrigger("TweenLoop");
                _NextStep();
            });

            // Kept so that Reset can cancel the tween in flight.
            _tweenID = tweener.uniqueId;
        }

        private void _LevelUp()
        {
            // Raises the label by one level and swaps the filling sound for the completion sounds.
            previousLevel++;
            _levelValue.text = previousLevel.ToString();
            AudioManagerScript.Instance.Stop(_playerProgressionSoundID, LeanTweenType.linear);
            AudioManagerScript.Instance.Play(SoundIDEnum.PlayerProgression_Complete, 1.0f);
            AudioManagerScript.Instance.Play(SoundIDEnum.CrowdsWow, 1.0f);
        }

        #region Public
        public void Reset()
        {
            LeanTween.cancel(_tweenID);
            // Waits for the animator, which Awake assigns, in case Reset runs before this
            // component has woken.
            UIManager.Instance.WaitUntil(() => animator != null, () =>
            {
                animator.SetTrigger("Reset");
                levelObjectAnimator.SetTrigger("Reset");
            });
        }
        #endregion
    }
}

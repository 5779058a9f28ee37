/*
 * Popup that counts a coin balance from a start value to an end value with a tween, a sound and
 * animator triggers, then closes itself. OnCoinsBought picks the gain trigger and sound, waits the
 * given delay and starts _CoinAnimation. Each new animation cancels the previous tween and any
 * pending auto-hide, so repeated purchases restart from the new values. Showing clears the text
 * and resets the animator, and hiding stops the sound.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using Localization;

namespace WelsaRix
{
	public class CoinCloseUpPopUp : ControllerView
	{
		[SerializeField]
		private Animator 												_coinAnimator;
		[SerializeField]
		private Text													_coinValue;
		/// <summary>
		/// Count duration in seconds. The auto-hide waits this plus _autoCloseDelay, 1.25 + 0.4 =
		/// 1.65 s after the animation starts.
		/// </summary>
		private float													_tweenDuration = 1.25f;
		private float													_autoCloseDelay = 0.4f;
		
		/// <summary>
		/// uniqueId of the last tween, kept so the next animation can cancel it.
		/// </summary>
		private int														_coinPreviousTweenUniqueID;

		private Coroutine												_delayedHideCoroutine;

		private string													_animatorTrigger;

		private SoundIDEnum												_sound;
		
		private string													_coinGainTrigger = "CoinGain";
		private string													_coinSpendTrigger = "CoinSpend";
		private string													_coinAnimEndTrigger = "CoinAnimationEnd";
		private string													_coinAnimResetTrigger = "CoinReset";
		
		protected override bool _CustomHideSound()
		{	
			AudioManagerScript.Instance.Play (SoundIDEnum.SwishSmall);
			return true;
		}
		
		protected override void _OnInitialize()
		{
			_id = ControllerViewID.CoinCloseUpPopUp;
			_type = ViewType.Popup;
		}
		
		protected override void _OnPreShow(ControllerView contrViewToHide)
		{
			_coinValue.text = string.Empty;
			
			// The reset trigger is set only once the animator is active and enabled, since the
			// view may not be active yet during pre-show.
			UIManager.Instance.WaitUntil(
				() => { return _coinAnimator.isActiveAndEnabled;},
				() => { _coinAnimator.SetTrigger(_coinAnimResetTrigger); }
				);
		}

		protected override void _OnPreHide(ControllerView contrViewToShow)
		{
			AudioManagerScript.Instance.Stop (_sound, LeanTweenType.linear);
		}

		public void OnCoinsBought(MonetizationView.CoinsAnimValues coinsAnim)
		{
			_animatorTrigger = _coinGainTrigger;
			_sound = SoundIDEnum.Shop_Coins_Gain;
			
			UIManager.Instance.DelayTimeCall(coinsAnim.delayAnim, () =>
			{
				_coinValue.text = Utils.StringProcessor.FormatCoinPrice(coinsAnim.startValue);
				_CoinAnimation(coinsAnim.startValue, coinsAnim.endValue);
			});
		}
		
		private void _CoinAnimation(int startValue, int endValue)
		{
			AudioManagerScript.Instance.Play (_sound);
			LeanTween.cancel(_coinPreviousTweenUniqueID);
			if (_delayedHideCoroutine != null)
			{
				StopCoroutine(_delayedHideCoroutine);
			}
			_coinAnimator.SetTrigger(_animatorTrigger);
			
			LTDescr tween = LeanTween.value (gameObject, 
			                                 delegate(float val) {
				// Tween values are floats and the cast truncates them, so the completion handler
				// writes endValue exactly.
				_coinValue.text = Utils.StringProcessor.FormatCoinPrice((int)val);
			},
			                                 startValue,
			                                 endValue,
			                                 _tweenDuration).setOnComplete(delegate() {
				_coinValue.text = Utils.StringProcessor.FormatCoinPrice(endValue);
				_coinAnimator.ResetTrigger(_animatorTrigger);
				_coinAnimator.SetTrigger(_coinAnimEndTrigger);
			});
			
			_delayedHideCoroutine = StartCoroutine(_DelayedHide());
			
			_coinPreviousTweenUniqueID = tween.uniqueId;
		}
		
		/// <summary>
		/// Shows the current stored balance directly, without animation.
		/// </summary>
		public void UpdateCoinValue()
		{
			_coinValue.text = Utils.StringProcessor.FormatCoinPrice(AppCoreDatas.Instance.Coins);
		}
		
		private IEnumerator _DelayedHide()
		{
			yield return new WaitForSeconds(_tweenDuration + _autoCloseDelay);
			UIManager.Instance.HideView(this);
		}
	}
}

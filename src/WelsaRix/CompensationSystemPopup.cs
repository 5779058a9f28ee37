/*
 * Popup that explains a compensation in coins, in up to two steps, each driven by its own OK
 * button. SetRemburseInformation stores the CompensationInfo and builds a queue of callbacks: when
 * any compensated amount is non-zero the detail step comes first, and closing comes last. Each OK
 * click runs the queue's first entry. The detail step removes itself, fills one text line per
 * non-zero amount and wires its own OK button to the next entry. SetRemburseInformation needs the
 * buttons created at initialize, so it must run after that.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System.Collections.Generic;
using Localization;

namespace WelsaRix
{
	public class CompensationSystemPopup : ControllerView
	{
		[Header("Container refund")]
		[SerializeField]
		private GameObject _containerOneMap;

		[SerializeField]
		private GameObject _containerElligibleAvatar;

		[Header("Container OK Button")]
		[SerializeField]
		private GameObject _remburseSongsUnlocked;

		[SerializeField]
		private GameObject _rembourseJD2016;

		private GenericButton _buttonTemplateUnlock;
		private GenericButton _buttonTemplateJD2016;

		[Header("Eliggible refund avatars")]
		[SerializeField]
		private LocalizedText _remburseSongsUnlockedTxt;

		[SerializeField]
		private LocalizedText _rembourseJD2016Txt;

		[SerializeField]
		private LocalizedText _remburseGoldDiamondTxt;

		private CompensationInfo _compensationInfo;

		/// <summary>
		/// Queue of steps run by OK clicks; index 0 is the next step.
		/// </summary>
		private List<UnityAction> _callbackOkButtons = new List<UnityAction>();

		protected override void _OnInitialize()
		{	
			_id = ControllerViewID.CompensationSystemPopup;
			_type = ViewType.Popup;

			_buttonTemplateUnlock = UIManager.Instance.InstantiateButton(_remburseSongsUnlocked, GenericButton.ButtonPopupType.Ok, null);
			_buttonTemplateJD2016 = UIManager.Instance.InstantiateButton(_rembourseJD2016, GenericButton.ButtonPopupType.Ok, null);
		}
			
		/// <summary>
		/// Resets to the first step with all detail lines hidden. The detail step re-enables only
		/// the lines for non-zero amounts.
		/// </summary>
		protected override void _OnPreShow(ControllerView contrViewToHide)
		{
			_containerOneMap.SetActive (true);
			_remburseSongsUnlocked.gameObject.SetActive (true);
			_remburseSongsUnlockedTxt.gameObject.SetActive (false);
			_rembourseJD2016Txt.gameObject.SetActive (false);
			_remburseGoldDiamondTxt.gameObject.SetActive (false);
		}

		protected override void _OnPreHide(ControllerView contrViewToShow)
		{
		}

		public void SetRemburseInformation(CompensationInfo compensationInfo)
		{
			_compensationInfo = compensationInfo;
			_buttonTemplateUnlock.buttonTxt.SetText (UIManager.Instance.SetButtonTextFromType (_buttonTemplateUnlock.buttonPopupType));
			UIManager.Instance.PlayButtonAnimation(_buttonTemplateUnlock.buttonPopupType.ToString(), _buttonTemplateUnlock.buttonAnimator);

			// The detail step is queued only when some amount is non-zero; otherwise the first OK
			// closes the popup at once.
			if(compensationInfo.songsUnlocked != 0 || compensationInfo.purchasedJD16Bundle != 0 || compensationInfo.avatarsUnlocked != 0)
			{
				_callbackOkButtons.Add(_DisplayContainerElligibleAvatar);
			}
			_callbackOkButtons.Add(_ClosePopup);
			if (_callbackOkButtons.Count != 0)
			{
				_buttonTemplateUnlock.button.onClick.AddListener (() => 
				{
					_callbackOkButtons [0].Invoke ();
					AudioManagerScript.Instance.Play(SoundIDEnum.Snap);
				});
			}
		}

		private void _DisplayContainerElligibleAvatar ()
		{
			_containerOneMap.SetActive (false);
			_containerElligibleAvatar.SetActive (true);
			_buttonTemplateJD2016.buttonTxt.SetText (UIManager.Instance.SetButtonTextFromType (_buttonTemplateJD2016.buttonPopupType));
			UIManager.Instance.PlayButtonAnimation(_buttonTemplateJD2016.buttonPopupType.ToString(), _buttonTemplateJD2016.buttonAnimator);

			// Removing this step makes _ClosePopup the head of the queue, so the second button
			// closes the popup.
			_callbackOkButtons.Remove (_DisplayContainerElligibleAvatar);
			if (_callbackOkButtons.Count != 0)
			{
				_buttonTemplateJD2016.button.onClick.AddListener (() => 
				{
					_callbackOkButtons [0].Invoke ();
					AudioManagerScript.Instance.Play(SoundIDEnum.Snap);
				});
			}
			// Localized coin word, lowercased and appended after each amount, e.g. 2000 becomes
			// "2000 " followed by that word.
			string coinWord = LocalizationManager.Instance.GetLocalizedString(LocalizationManager.PP_COIN, null);

			if(_compensationInfo.songsUnlocked != 0)
			{
				_remburseSongsUnlockedTxt.gameObject.SetActive (true);
				List<object> values = new List<object>();
				// The first argument is the amount divided by 1000 with integer division, e.g.
				// 2500 gives 2. The second is the full amount followed by the coin word.
				values.Add(_compensationInfo.songsUnlocked / 1000);
				values.Add(_compensationInfo.songsUnlocked + " " + coinWord.ToLower());
				string remburseSongsUnlockedTxt = LocalizationManager.Instance.GetLocalizedString(LocalizationManager.RB_PP_UNLOCKED_SONGS,values);
				_remburseSongsUnlockedTxt.SetText(remburseSongsUnlockedTxt);
			}
			if(_compensationInfo.purchasedJD16Bundle != 0)
			{
				_rembourseJD2016Txt.gameObject.SetActive (true);
				List<object> values = new List<object>();
				values.Add(_compensationInfo.purchasedJD16Bundle + " " + coinWord.ToLower());
				string rembourseJD2016Txt = LocalizationManager.Instance.GetLocalizedString(LocalizationManager.RB_PP_JD2016_PACK,values);
				_rembourseJD2016Txt.SetText(rembourseJD2016Txt);
			}
			if(_compensationInfo.avatarsUnlocked != 0)
			{
				_remburseGoldDiamondTxt.gameObject.SetActive (true);
				List<object> values = new List<object>();
				// Same pattern with integer division by 100, e.g. 350 gives 3.
				values.Add(_compensationInfo.avatarsUnlocked / 100);
				values.Add(_compensationInfo.avatarsUnlocked + " " + coinWord.ToLower());
				string remburseGoldDiamondTxt = LocalizationManager.Instance.GetLocalizedString(LocalizationManager.RB_PP_GOLD_DIAMOND_AVATARS, values);
				_remburseGoldDiamondTxt.SetText(remburseGoldDiamondTxt);
			}
		}
			
		private void _ClosePopup()
		{
			// Both containers are hidden before the view hides; pre-show re-enables the first one
			// the next time.
			_containerElligibleAvatar.SetActive (false);
			_containerOneMap.SetActive (false);
			UIManager.Instance.HideView (this);
		}
	}
}

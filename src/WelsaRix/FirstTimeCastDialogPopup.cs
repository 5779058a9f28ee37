/*
 * Popup with one OK button that plays a click sound and closes it. The button is created once at
 * initialize, and each show refreshes its label and animation.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Localization;

namespace WelsaRix
{
	public class FirstTimeCastDialogPopup : ControllerView
	{
		[Header("View")]
		[SerializeField]
		private GameObject _containerButton;
		private GenericButton _buttonTemplateOk;

		protected override void _OnInitialize()
		{	
			_id = ControllerViewID.FirstTimeCastDialogPopup;
			_type = ViewType.Popup;

			// Debug logs mark initialization and each click.
			Debug.Log ("FirstTimeDialogue Initialised");
			_buttonTemplateOk = UIManager.Instance.InstantiateButton(_containerButton, GenericButton.ButtonPopupType.Ok, (UnityAction)(() =>
			{
				Debug.Log ("FirstTimeDialogue Clicked");
				AudioManagerScript.Instance.Play (SoundIDEnum.Snap);
				// No callbacks are passed, so nothing runs after the hide.
				UIManager.Instance.HideView (this, null, null);
			}));
		}

		protected override void _OnPreShow(ControllerView contrViewToHide)
		{
			_ButtonSetup();
		}

		private void _ButtonSetup()
		{
			_buttonTemplateOk.buttonTxt.SetText(UIManager.Instance.SetButtonTextFromType(_buttonTemplateOk.buttonPopupType));
			UIManager.Instance.PlayButtonAnimation(_buttonTemplateOk.buttonPopupType.ToString(), _buttonTemplateOk.buttonAnimator);
		}
	}
}

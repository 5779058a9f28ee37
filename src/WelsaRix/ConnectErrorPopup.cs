/*
 * Connection error popup with a single OK button that closes it and returns to the home view. Each
 * show refreshes the button's label and animation.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Localization;

namespace WelsaRix
{
	public class ConnectErrorPopup : ControllerView
	{
		[Header("View")]
		[SerializeField]
		private GameObject _containerButton;
		private GenericButton _buttonTemplateOk;

		protected override void _OnInitialize()
		{	
			_id = ControllerViewID.ConnectErrorPopup;
			_type = ViewType.Popup;
			// The home view is shown right after HideView is called, not from a hide-finished
			// callback.
			_buttonTemplateOk = UIManager.Instance.InstantiateButton(_containerButton, GenericButton.ButtonPopupType.Ok, (UnityAction)(() => 
			{
				UIManager.Instance.HideView (this, null, null);
				UIManager.Instance.ShowView (ControllerViewID.HomeView);
				AudioManagerScript.Instance.Play (SoundIDEnum.Snap);
			}));
        }
		protected override void _OnPreShow(ControllerView contrViewToHide)
        {
			_ButtonSetup();
        }

		/// <summary>
		/// The label text comes from the button's popup type, and the animation is picked by that
		/// type's name.
		/// </summary>
		private void _ButtonSetup()
		{
			_buttonTemplateOk.buttonTxt.SetText(UIManager.Instance.SetButtonTextFromType(_buttonTemplateOk.buttonPopupType));
			UIManager.Instance.PlayButtonAnimation(_buttonTemplateOk.buttonPopupType.ToString(), _buttonTemplateOk.buttonAnimator);
		}
	}
}

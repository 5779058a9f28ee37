/*
 * Popup that shows the name of the single cast device reported by ChromecastLauncher and asks
 * whether to connect to it. Both buttons are built once at initialize, and each show refreshes the
 * device name and the button labels and animations. Confirm hides the popup and connects only
 * after the hide finishes. Cancel hides it and may return to the cover flow.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Localization;

namespace WelsaRix
{
	public class CastSingleDevicePopup : ControllerView
	{
		[Header("View")]
		[SerializeField]
		private GameObject _containerButton;
		private GenericButton _buttonTemplateNo;
		private GenericButton _buttonTemplateOk;

		[SerializeField]
		private Text _chromecastName;

		/// <summary>
		/// Set by FromCastButton. When true, cancelling does not open the cover flow view, and
		/// every cancel clears the flag again.
		/// </summary>
		private bool _fromCastButton;

		protected override void _OnInitialize()
		{	
			_id = ControllerViewID.CastSingleDevicePopup;
			_type = ViewType.Popup;
			_buttonTemplateNo = UIManager.Instance.InstantiateButton(_containerButton, GenericButton.ButtonPopupType.No, (UnityAction)(() => 
			{
				AudioManagerScript.Instance.Play (SoundIDEnum.SnapBack);
				UnityAction hideFinishedCB = (UnityAction)(() => 
				{
					UIManager uiManager = UIManager.Instance;
					OnBoardingView onBoardingViewController = uiManager.GetController<OnBoardingView>(ControllerViewID.OnBoardingView);
					// Without the cast-button flag, cancelling returns to the cover flow unless
					// onboarding is the current page.
					if(uiManager.CurrentPage != ControllerViewID.OnBoardingView && !_fromCastButton)
					{
						UIManager.Instance.ShowView(ControllerViewID.CoverFlowView);
					}
					_fromCastButton = false;
				});
				
				UIManager.Instance.HideView(this, null, hideFinishedCB);
			}));

			_buttonTemplateOk = UIManager.Instance.InstantiateButton(_containerButton, GenericButton.ButtonPopupType.Ok, (UnityAction)(() => 
			{
				AudioManagerScript.Instance.Play(SoundIDEnum.Snap);
				UnityAction hideFinishedCB = (UnityAction)(() => 
				{
					// Connecting runs in the hide-finished callback so the popup is fully closed
					// first.
					ChromecastLauncher.GetInstance().ConnectToSingleDevice();
				});
				
				UIManager.Instance.HideView(this, null, hideFinishedCB);
			}));
        }
		protected override void _OnPreShow(ControllerView contrViewToHide)
        {
			_chromecastName.text = ChromecastLauncher.GetInstance().GetSingleCastDeviceName();
			_ButtonSetup();
        }

		private void _ButtonSetup()
		{
			_buttonTemplateNo.buttonTxt.SetText(UIManager.Instance.SetButtonTextFromType(_buttonTemplateNo.buttonPopupType));
			UIManager.Instance.PlayButtonAnimation(_buttonTemplateNo.buttonPopupType.ToString(), _buttonTemplateNo.buttonAnimator);

			_buttonTemplateOk.buttonTxt.SetText(UIManager.Instance.SetButtonTextFromType(_buttonTemplateOk.buttonPopupType));
			UIManager.Instance.PlayButtonAnimation(_buttonTemplateOk.buttonPopupType.ToString(), _buttonTemplateOk.buttonAnimator);
		}

		public void FromCastButton()
		{
			_fromCastButton = true;
		}
	}
}

/*
 * Device picker popup. Before every show it destroys the rows it built earlier and instantiates
 * one row per device from ChromecastLauncher, filling in each row's name and status. Tapping a row
 * selects that device, hides the popup and, once it is hidden, asks CastDefaultUI to connect. The
 * close button hides the popup by view ID and plays a snap-back sound.
 */
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

namespace WelsaRix
{
    public class CastListDialogPopUp : ControllerView
    {
        [SerializeField]
        private Button _closeButton;

        [SerializeField]
        private GameObject listElementPrefab;

        [SerializeField]
        private GameObject contentPanel;

        /// <summary>
        /// Rows created by PopulateList; ClearList destroys exactly these, so a row not added here
        /// would stay on screen across shows.
        /// </summary>
        private List<GameObject> currentButtons = new List<GameObject>();
        /// <summary>
        /// Shared completion for every row, run after a row tap has hidden the popup.
        /// </summary>
        private UnityAction _onHiddenComplete = delegate 
        {
            CastDefaultUI.GetInstance().ConnectToSingleChromeCast();
        };

        protected override void _OnInitialize()
        {
            _id = ControllerViewID.CastListDialogPopup;
            _type = ViewType.Popup;

            _closeButton.onClick.AddListener(delegate 
            {
                UIManager.Instance.HideView(ControllerViewID.CastListDialogPopup);
                AudioManagerScript.Instance.Play(SoundIDEnum.SnapBack);
            });	  
        }

        protected override void _OnPreShow(ControllerView contrViewToHide)
        {
            PopulateList();
        }
        
		public void PopulateList() {
			
			ChromecastLauncher manager = ChromecastLauncher.GetInstance(); 

			ClearList();
			
			IList<CastDevice> list = manager.GetCastDevices();
			
			foreach(CastDevice device in list) {
				
				// The prefab must carry a CastListButton component; otherwise GetComponent returns
				// null and the label assignments throw.
				GameObject action = Instantiate(listElementPrefab) as GameObject;
				
				CastListButton button = action.GetComponent<CastListButton>();
				
				button.nameLabel.text = device.DeviceName;
				button.statusLabel.text = device.Status;
				
				// Each row's handler captures the ID of its own device.
				string deviceId = device.DeviceId;
                button.button.onClick.AddListener(delegate
                {
                    manager.SelectCastDevice(deviceId);
                    UIManager.Instance.HideView(this, null, _onHiddenComplete);
                    Debug.Log("CastConnectingPopup Shown here");
                });						
				
				// Passing false keeps the prefab's local layout under the content panel instead of
				// its world position.
				action.transform.SetParent(contentPanel.transform, false);
				
				currentButtons.Add(action);
				
			}
			
		}
		
		private void ClearList() {
			
			foreach(GameObject button in currentButtons) {
				Destroy(button);	
			}
			
			currentButtons.Clear();
			
		}

        protected override void _OnPreHide(ControllerView contrViewToShow)
        {
        }
    }
}

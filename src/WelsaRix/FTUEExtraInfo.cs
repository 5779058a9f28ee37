/*
 * A first-time-user tip panel. Set stores its message and rewires the click of its child button.
 * Start then writes the stored message into a child LocalizedText. MoveBack puts the panel back
 * under its saved parent and hides it.
 */
using Localization;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace WelsaRix
{
    public class FTUEExtraInfo : MonoBehaviour
    {

        [HideInInspector] public GameObject originalParentObj;

        // Saved tmp datas
        private string _message;

        // Unity API
        // -----------------------------------------------------------------------
        void Start ()
        {
            LocalizedText localizedText = this.GetComponentInChildren<LocalizedText>();
            // Start runs only once, so a Set call made after it changes the button but not the
            // text shown.
            localizedText.SetText(_message);
        }

        // Public API
        // -----------------------------------------------------------------------
        public void MoveBack ()
        {
            // originalParentObj must be assigned before this is called; the field is hidden from
            // the inspector.
            BasicFunc.SetParent(gameObject, originalParentObj);
            gameObject.SetActive(false);
        }

        // Class (Re-)Intitilization
        public void Set ( string message, UnityAction onClick )
        {
            _message = message;
            Button button = GetComponentInChildren<Button>();
            if ( button != null )
            {
                // Clears listeners added from code before adding the new action, so reusing the
                // panel does not stack click handlers.
                button.onClick.RemoveAllListeners();
                UIManager.Instance.AddDelayedButtonClickAction(button, onClick, true );
            }
        }
    };
};

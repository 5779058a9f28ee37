/*
 * A toggle that stands for one shop tab. Initialize stores the tab and its position among visible
 * tabs, shows the tab's name, and subscribes to the toggle. Each change then calls back with that
 * position, the new state and the toggle's Animator, and afterwards sends the toggle a
 * pointer-enter event.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace WelsaRix
{
    [RequireComponent(typeof(Toggle))]
    public class TabButton : MonoBehaviour
    {
        #region Serialized attributes

        [Header("View")]
        [SerializeField]
        private Localization.LocalizedText _tabNameText = default(Localization.LocalizedText);
        [SerializeField]
        public Toggle _buttonShowTab = default(Toggle);

        #endregion Serialized attributes

        #region Private attributes

        private ShopManager.ShopTab _shopTab;
        private int _tabIndex;
        private UnityAction<int, bool> _callbackClick;

        #endregion Private attributes

        #region Initialization

        public void Initialize(ShopManager.ShopTab shopTab, UnityAction<int, bool, Animator> callbackTabToShow, int index)
        {
            _shopTab = shopTab;
            // The listener reads _tabIndex when it fires, so this value must match the panel's
            // index in the owner's panel list.
            _tabIndex = index;
            _buttonShowTab.onValueChanged.AddListener((on) =>
            {
                callbackTabToShow(_tabIndex, on, _buttonShowTab.GetComponent<Animator>());

                // does fix highlight on the buttonavatar
                UnityEngine.EventSystems.PointerEventData pointer = new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current);
                UnityEngine.EventSystems.ExecuteEvents.Execute(_buttonShowTab.gameObject, pointer, UnityEngine.EventSystems.ExecuteEvents.pointerEnterHandler);
            });

            // Runs after the listener is attached; it only sets the label from the tab's name.
            _HandleUI();
        }
        #endregion Initialization
        #region UI handling

        // Handle all the UI
        private void _HandleUI()
        {
            _tabNameText.SetText(_shopTab.name);
        }
        #endregion UI handling
        #region Events methods

        private void Destroy()
        {
            _buttonShowTab.onValueChanged.RemoveAllListeners();
        }
        #endregion Events methods
    }
}

using UnityEngine;

namespace WelsaRix
{
    /// <summary>
    /// Marks a layout element that UIManager sizes to the screen's top or bottom inset.
    /// </summary>
    [RequireComponent(typeof(UnityEngine.UI.LayoutElement))]
    public class SafeAreaSpacer : MonoBehaviour
    {
        public ControllerView.Manager.SpacerType spacerType;
    }
}

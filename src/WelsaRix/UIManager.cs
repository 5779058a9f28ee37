/*
 * Exposes the shared ControllerView manager instance, cast to UIManager, as UIManager.Instance.
 */
using static WelsaRix.ControllerView;

namespace WelsaRix
{
    public class UIManager : ControllerView.Manager
    {
        public static UIManager Instance { get { return (UIManager)ControllerView.Manager.s_instance; } }
    }
}

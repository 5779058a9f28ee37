/*
 * Popup view that only registers its ID and popup type at initialization.
 */
using UnityEngine;

namespace WelsaRix
{
    public class AppLaunchedSuccessfulPoup : ControllerView
    {
        protected override void _OnInitialize()
        {
            _id = ControllerViewID.AppLaunchedSuccessfulPoup;
            _type = ViewType.Popup;
        }
    }
	
}

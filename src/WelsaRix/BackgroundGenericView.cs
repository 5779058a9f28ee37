/*
 * Module view registered under its own ID that forces full-screen mode before every show.
 */
using UnityEngine;


namespace WelsaRix
{
    public class BackgroundGenericView : ControllerView
    {	
        protected override void _OnInitialize()
        {
            _id = ControllerViewID.BackgroundGenericView;
            _type = ViewType.Module;
        }

        protected override void _OnPreShow(ControllerView contrViewToHide)
        {
            ForceFullScreen();
        }

    }
	
}

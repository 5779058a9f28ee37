using UnityEngine;

namespace WelsaRix
{
    /// <summary>
    /// Profile screen; showing it also shows the monetization and header views.
    /// </summary>
    public class ProfileView : ControllerView
    {
        #region virtual functions
    
        /// <summary>
        /// Called only once, at initialization for each controller views
        /// </summary>
        protected override void _OnInitialize()
        {         
            _id = ControllerViewID.ProfileView;
            _type = ViewType.Screen;
        }

        /// <summary>
        /// To fill in derivated class. Called before _OnShow, once all the other views are hidden.
        /// </summary>
        /// <param name="contrViewToHide"></param>
        protected override void _OnPreShow(ControllerView contrViewToHide)
        {
            UIManager uiManager = UIManager.Instance;



            // Both overlays get the same view to hide so they replace it together with this
            // screen.
            uiManager.ShowView(ControllerViewID.MonetizationView, contrViewToHide);

            
            uiManager.ShowView(ControllerViewID.HeaderView, contrViewToHide);

        }

        /// <summary>
        /// To fill in derivated class. Called right before hiding the view.
        /// </summary>
        protected override void _OnPreHide(ControllerView contrViewToShow)
        {
        }
        #endregion
    }
}

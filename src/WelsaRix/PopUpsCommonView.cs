using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;

namespace WelsaRix
{
    [RequireComponent(typeof(RectTransform))]
    public class PopUpsCommonView : ControllerView
    {
        //===================================================
        #region virtual functions

        /// <summary>
        /// Called only once, at initialization for each controller views
        /// </summary>
        protected override void _OnInitialize()
        {
            _id = ControllerViewID.PopUpsCommonView;
            _type = ViewType.Module;
        }

        /// <summary>
        /// To fill in derivated class. Called before _OnShow, once all the other views are hidden.
        /// </summary>
        /// <param name="contrViewToHide"></param>
        protected override void _OnPreShow(ControllerView contrViewToHide)
        {
            UIManager uiManager = UIManager.Instance;
            // Stretches the view to cover the whole screen every time it is shown.
            ForceFullScreen();
        }

        #endregion virtual functions

    }

}

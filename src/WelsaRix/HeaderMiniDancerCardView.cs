/*
 * Header module form of the dancer card profile; it registers its own view id as a module and
 * keeps input unlocked during its show and hide animations.
 */
using static WelsaRix.ControllerView;
using UnityEngine;
using UnityEngine.UI;

namespace WelsaRix
{
    public class HeaderMiniDancerCardView : DancerCardProfil
    {
        // ==================================================
        // ControllerView Functions 
        // ==================================================
        protected override void _OnInitialize()
        {
            _id = ControllerViewID.HeaderMiniDancerCardView;
            _type = ViewType.Module;
        }

        protected override bool _IsAnimateInLockInput()
        {
            return false;
        }

        protected override bool _IsAnimateOutLockInput()
        {
            return false;
        }

    }
}

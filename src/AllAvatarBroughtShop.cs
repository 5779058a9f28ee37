/*
 * Subclasses the coverflow scroller entry and, after the base SetData runs, keeps the same data
 * cast to AllAvatarBroughtShopData; the cast throws for any other data type.
 */
using Localization;
using UnityEngine;
using UnityEngine.UI;
using JDevelopers;
using static WelsaRix.WSManager;
using static WelsaRix.ControllerView.Manager;
using static WelsaRix.ControllerView;
using SuperScrollView;
using WelsaRix;

public class AllAvatarBroughtShop : BaseObjectCoverflowScroll
{
    private AllAvatarBroughtShopData _allAvatarBroughtShop = null;

    public override void SetData(BaseScrollerObject data)
    {
        base.SetData(data);

        _allAvatarBroughtShop = (AllAvatarBroughtShopData)data;
    }
}

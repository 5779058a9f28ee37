// Shop helpers: the shop opened from the header on the cover flow after the first run, and taps on
// what the shop shows, by paths as the screen shows them (copies of one prefab ranked name[1], ...).
using System;
using System.Linq;
using GameServerStandIn;
using OnePF;
using PlayerHost;
using UnityEngine;
using WelsaRix;

namespace Game.Tests
{
    public sealed partial class AppHarness
    {
        public const string ShopTabs = "Canvas/ShopView/_tabsBtnContainer/TabButton(Clone)";
        public const string ConfirmYes = "Canvas/ShopPopupConfirmationBuy/_containerButton/genericButton(Clone)[1]";

        /// <summary>An app started on a phone whose billing plug-in keeps nothing (listeners, purchases) from an earlier app of this process.</summary>
        public static AppHarness OnNewPhone(GameServer server = null)
        {
            return new AppHarness(server, configure: o => OpenIAB.NewPhone());
        }

        /// <summary>First run done, the cover flow shown with the header; then the shop opened from the header.</summary>
        public void OpenShopFromHeader()
        {
            StartToHome();
            FinishFirstRun();
            RunUntil(() => Shows(ControllerViewID.HeaderView), 5f, "cover flow with the header");
            TapHeaderShop();
        }

        /// <summary>The header's shop button, then the shop once it takes touches.</summary>
        public void TapHeaderShop()
        {
            Tap("Canvas/HeaderView/_shopButtonAnim");
            RunUntil(() => Shows(ControllerViewID.ShopView) && UIManager.Instance.IsInputsActive, 15f, "shop shown");
        }

        /// <summary>A finger on the object at a path as the screen shows it, once it is there and the screen takes touches.</summary>
        public void TapShown(string path)
        {
            RunUntil(() => Phone.FindRanked(path) != null && UIManager.Instance.IsInputsActive, 10f, "touchable " + path);
            Phone.Tap(path);
            Run(0.05f);
        }

        /// <summary>Taps the first shown shop item that matches, then yes in the confirmation popup.</summary>
        public void BuyShopItem(Func<ShopManager.ShopItem, bool> which)
        {
            ShopItem shown = null;
            RunUntil(() => (shown = UnityEngine.Object.FindObjectsOfType<ShopItem>().FirstOrDefault(i => i.Item != null && which(i.Item))) != null, 10f, "shop item");
            TapShown(ShopPath(shown.transform));
            RunUntil(() => Shows(ControllerViewID.ShopPopupConfirmationBuy), 5f, "purchase confirmation");
            TapShown(ConfirmYes);
        }

        private static string ShopPath(Transform t)
        {
            if (t.parent == null) { return t.name; }
            int rank = t.parent.Cast<Transform>().TakeWhile(s => s != t).Count(s => s.name == t.name);
            return ShopPath(t.parent) + "/" + t.name + (rank == 0 ? "" : "[" + rank + "]");
        }
    }
}

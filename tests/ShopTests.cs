/*
 * Drives the app's shop on a simulated phone through AppHarness, against a local game server, from
 * opening the catalogue tabs through avatar purchases, refused and invalidated real-money
 * purchases and coin regeneration, to the store web-service address. Each test checks three
 * things: rendered screen text, the AppCoreDatas singleton's state and the server's request log.
 * Most tests finish with NoShopFaults, so an exception in a shop-related component fails the test
 * even when the screen looked right. The static OpenIAB.TestPurchaseOutcome is changed by one test
 * and put back to NotPaid in a finally block, so later tests still see unpaid purchases.
 */
using System.Linq;
using System.Text.RegularExpressions;
using GameServerStandIn;
using OnePF;
using UnityEngine;
using WelsaRix;
using Xunit;

namespace Game.Tests
{
    public class ShopTests
    {
        /// <summary>
        /// Path of the popup's first button. Appending an index such as [1] picks a later sibling
        /// with the same name, just as ShopTabs + "[1]" picks the coins tab.
        /// </summary>
        private const string PopupButton = "Canvas/MetaPopup/_containerButton/genericButton(Clone)";
        /// <summary>
        /// Expected both when billing refuses the payment and when the server rejects a paid
        /// purchase.
        /// </summary>
        private const string NotPaid = "An error occurred. Your purchase could not be completed.";

        private static void NoShopFaults()
        {
            // Scans every exception the engine loop has collected. The alternatives match anywhere
            // in the exception text, so any of these names in a message or stack trace fails the
            // test.
            Assert.DoesNotContain(EngineLoop.Exceptions, e => Regex.IsMatch(e.ToString(), "Shop|IAP|OpenIAB|Monetization|Regen|Wallet|TextScroller"));
        }

        [Fact]
        public void OpenFromHeader_ShowsTheCatalogueTabs_WithCoinAndStorePrices()
        {
            using (AppHarness app = AppHarness.OnNewPhone())
            {
                app.OpenShopFromHeader();
                string avatars = app.Screen();
                // Wrapping each value as text "…" means a price like 25 must be a whole text
                // element, not a digit inside a longer number.
                foreach (string text in new[] { "Avatars", "Coins", "VIP", "New faces", "25", "60", "40" }) { Assert.Contains("text \"" + text + "\"", avatars); }

                app.TapShown(AppHarness.ShopTabs + "[1]");
                string coins = app.Screen();
                // Store prices are expected with a decimal comma and a trailing euro sign, exactly
                // as written.
                foreach (string text in new[] { "Coin packs", "50", "0,99 €", "150", "2,49 €", "400", "5,99 €" }) { Assert.Contains("text \"" + text + "\"", coins); }

                app.TapShown(AppHarness.ShopTabs + "[2]");
                string vip = app.Screen();
                foreach (string text in new[] { "VIP by the month", "4,99 €", "VIP for a day", "1,99 €" }) { Assert.Contains("text \"" + text + "\"", vip); }
                NoShopFaults();
            }
        }

        [Fact]
        public void BuyAvatarWithCoins_CoinsGoDownAndItIsWorn_ThenTooFewCoinsIsRefused()
        {
            using (AppHarness app = AppHarness.OnNewPhone())
            {
                app.OpenShopFromHeader();
                app.BuyShopItem(i => i.AvatarIndex == 8);
                app.RunUntil(() => app.Screen().Contains("Purchase complete!"), 10f, "purchase complete");
                // Avatar 8 leaves 10 coins, which is then too few for avatar 9 below.
                Assert.Equal(10, AppCoreDatas.Instance.Coins);
                Assert.Contains(8, AppCoreDatas.Instance.UnlockedAvatars);
                app.TapShown(PopupButton);
                app.RunUntil(() => app.Screen().Contains("Do you want to wear your new avatar now?"), 5f, "offer to wear it");
                // The second popup button accepts the offer to wear the avatar.
                app.TapShown(PopupButton + "[1]");
                // Wearing is proven by the server: an updateDancercard request that carries avatar
                // "8".
                app.RunUntil(() => app.Server.GetLog().Any(l => l.Contains("\"func\":\"updateDancercard\"") && l.Contains("\"avatar\":\"8\"")), 5f, "avatar worn");
                app.RunUntil(() => app.Screen().Contains("text \"10\""), 5f, "wallet shows 10");

                app.BuyShopItem(i => i.AvatarIndex == 9);
                app.RunUntil(() => app.Screen().Contains("You don't have enough coins to buy this item."), 10f, "refused");
                Assert.Equal(10, AppCoreDatas.Instance.Coins);
                Assert.DoesNotContain(9, AppCoreDatas.Instance.UnlockedAvatars);
                // The refusal comes from the server's notEnoughCoins answer, and the wallet and
                // unlocked list stay as they were.
                Assert.Contains(app.Server.GetLog(), l => l.Contains("\"err\":\"notEnoughCoins\""));
                NoShopFaults();
            }
        }

        [Fact]
        public void AvatarTab_EveryAvatarOwned_ShowsTheAllOwnedNotice()
        {
            // The returning player owns every avatar this test counts, so the avatar tab shows an
            // AllAvatarBroughtShop component instead of items.
            using (GameServer server = AppHarness.StartServerWithReturningPlayer(unlockedAvatars: new[] { 1, 2, 3, 8, 9, 10, 11 }))
            using (AppHarness app = AppHarness.OnNewPhone(server))
            {
                app.OpenCoverFlow();
                app.TapHeaderShop();
                app.RunUntil(() => Object.FindObjectsOfType<AllAvatarBroughtShop>().Any(c => c.gameObject.activeInHierarchy), 5f, "all-owned notice");
                NoShopFaults();
            }
        }

        [Fact]
        public void BuyCoinsOrVipWithRealMoney_BillingAnswersUnpaid_ErrorAndNothingGranted()
        {
            using (AppHarness app = AppHarness.OnNewPhone())
            {
                app.OpenShopFromHeader();
                int coins = AppCoreDatas.Instance.Coins;
                foreach (int tab in new[] { 1, 2 })
                {
                    app.TapShown(AppHarness.ShopTabs + "[" + tab + "]");
                    // Tab 1 buys the primary coin pack. On tab 2 the one-day pass is excluded, so
                    // the primary VIP pass bought is not the one-day one.
                    app.BuyShopItem(i => i.primary && (tab == 1 ? i.ContainCoin : i.ContainPassVIP && !i.IsOneDayVIP));
                    app.RunUntil(() => app.Screen().Contains(NotPaid), 10f, "purchase error");
                    app.TapShown(PopupButton);
                    // Waiting for the popup to close keeps the next tab's error from being
                    // mistaken for this one.
                    app.RunUntil(() => !app.Shows(ControllerViewID.MetaPopup), 5f, "error closed");
                }
                Assert.Equal(coins, AppCoreDatas.Instance.Coins);
                Assert.False(AppCoreDatas.Instance.IsPlayerVIP);
                Assert.False(AppCoreDatas.Instance.PayedForGame);
                // No validation request means billing failed before the server was ever asked.
                Assert.DoesNotContain(app.Server.GetLog(), l => l.Contains("ValidatePurchase"));
                NoShopFaults();
            }
        }

        [Fact]
        public void StorePaysButTheServerFindsThePurchaseInvalid_NothingGrantedNorFinished()
        {
            using (AppHarness app = AppHarness.OnNewPhone())
            {
                // Billing now reports the purchase as paid, so it reaches server validation. The
                // finally block restores NotPaid even if waiting times out.
                OpenIAB.TestPurchaseOutcome = OpenIAB.TestOutcome.Paid;
                try
                {
                    app.OpenShopFromHeader();
                    app.TapShown(AppHarness.ShopTabs + "[1]");
                    app.BuyShopItem(i => i.primary && i.ContainCoin);
                    app.RunUntil(() => app.Screen().Contains(NotPaid), 10f, "purchase error");
                }
                finally { OpenIAB.TestPurchaseOutcome = OpenIAB.TestOutcome.NotPaid; }
                Assert.Contains(app.Server.GetLog(), l => l.Contains("\"func\":\"googleValidatePurchase\""));
                Assert.Contains(app.Server.GetLog(), l => l.Contains("\"func\":\"purchaseInvalid\""));
                // The coin balance stays at 30, the value the test expects on a new phone, so
                // nothing was granted.
                Assert.Equal(30, AppCoreDatas.Instance.Coins);
                Assert.False(AppCoreDatas.Instance.PayedForGame);
                NoShopFaults();
            }
        }

        [Fact]
        public void CoinRegeneration_WalletShowsTheTimeToTheNextCoins_ThenTheServersUpdateRaisesThem()
        {
            // Coins regenerate every 8 seconds, up to a cap of 35.
            using (GameServer server = AppHarness.StartServer(new GameServerOptions { RegenSeconds = 8, RegenCap = 35 }))
            using (AppHarness app = AppHarness.OnNewPhone(server))
            {
                app.StartToHome();
                app.FinishFirstRun();
                app.RunUntil(() => app.Screen().Contains("text \"+5 coins in "), 5f, "time to the next coins");
                // Both the stored balance and the wallet text must reach the cap within 10
                // seconds.
                app.RunUntil(() => AppCoreDatas.Instance.Coins == 35 && app.Screen().Contains("text \"35\""), 10f, "coins raised");
                Assert.Contains(server.GetLog(), l => l.Contains("\"func\":\"updateCoinRegenStatus\"") && l.Contains("\"updated\":true"));
                NoShopFaults();
            }
        }

        [Fact]
        public void StoreWebServices_FollowTheServerSetting_UnsetTheyKeepTheCodesAddress()
        {
            using (AppHarness app = new AppHarness(withServer: false))
            {
                app.RunUntil(() => WSManager.Instance != null, 10f, "scene Main");
                // Without a server, the built-in store address is kept.
                Assert.StartsWith("https://iap.example/store/v2/?", WSManager.Instance.HoustonUrl);
            }
            using (AppHarness app = new AppHarness())
            {
                app.RunUntil(() => WSManager.Instance != null, 10f, "scene Main");
                // With a server, the address points at its local port, using the same path and
                // query start.
                Assert.StartsWith("http://127.0.0.1:" + app.Server.Port + "/store/v2/?", WSManager.Instance.HoustonUrl);
            }
        }
    }
}

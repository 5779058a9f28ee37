// Plain stand-in for the billing plug-in (third-party, modified OpenIAB), not its code. No store is
// reachable here, so it answers UNPAID: init succeeds, the inventory lists the products asked for
// with made-up prices from a price table it builds from the sku names, a purchase fails as not
// paid, restore finds nothing. Only a test's own call may set TestPurchaseOutcome otherwise.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace OnePF
{
    public enum OptionsVerifyMode
    {
        VERIFY_ONLY_KNOWN
    }

    public enum SearchStrategy
    {
        INSTALLER_THEN_BEST_FIT
    }

    public class Options
    {
        public int checkInventoryTimeoutMs;
        public int discoveryTimeoutMs;
        public bool checkInventory;
        public OptionsVerifyMode verifyMode;
        public Dictionary<string, string> storeKeys = new Dictionary<string, string>();
        public SearchStrategy storeSearchStrategy;
    }

    public static class OpenIAB_Android
    {
        /// <summary>The key of the phone's default store in Options.storeKeys.</summary>
        public const string STORE_GOOGLE = "store.default";
    }

    public static class OpenIAB
    {
        public enum TestOutcome
        {
            /// <summary>The default: the purchase fails as not paid.</summary>
            NotPaid,
            Paid,
            Cancelled
        }

        /// <summary>Off (NotPaid) by default; set only by a test's own call, never by the program.</summary>
        public static TestOutcome TestPurchaseOutcome = TestOutcome.NotPaid;

        private const string Currency = "EUR";
        private static readonly Dictionary<string, float> s_priceTable = new Dictionary<string, float>();
        private static readonly List<Purchase> s_owned = new List<Purchase>();
        private static readonly HashSet<Purchase> s_finished = new HashSet<Purchase>();
        private static List<string> s_promotionOrder = new List<string>();
        private static readonly Dictionary<string, int> s_promotionVisibility = new Dictionary<string, int>();
        private static bool s_initialized;

        public static IList<string> PromotionOrder { get { return s_promotionOrder.AsReadOnly(); } }

        /// <summary>
        /// The plug-in as on a phone just started, for tests that start a new app in the same
        /// process: no listener of an earlier app, no purchase kept, not initialized, unpaid.
        /// </summary>
        public static void NewPhone()
        {
            OpenIABEventManager.ForgetListeners();
            s_owned.Clear();
            s_finished.Clear();
            s_promotionOrder = new List<string>();
            s_promotionVisibility.Clear();
            s_initialized = false;
            TestPurchaseOutcome = TestOutcome.NotPaid;
        }
        public static IReadOnlyDictionary<string, int> PromotionVisibility { get { return s_promotionVisibility; } }

        public static void init(List<string> skus, Options options)
        {
            if (options == null)
            {
                OpenIABEventManager.RaiseBillingNotSupported("No billing options given");
                return;
            }
            foreach (string sku in skus ?? new List<string>()) { _PriceOf(sku); }
            s_initialized = true;
            OpenIABEventManager.RaiseBillingSupported();
        }

        /// <summary>Lists every sku known from init.</summary>
        public static void queryInventory() { queryInventory(s_priceTable.Keys.ToArray()); }

        public static void queryInventory(string[] skus)
        {
            if (!s_initialized)
            {
                OpenIABEventManager.RaiseBillingNotSupported("Billing is not initialized");
                return;
            }
            JArray skuMap = new JArray();
            foreach (string sku in skus.Distinct()) { skuMap.Add(new JArray(sku, _ProductJson(sku))); }
            JArray purchaseMap = new JArray();
            // Acknowledged non-consumables are left out of purchaseMap here, while a real Google
            // Play inventory still lists them as owned; here they come back only through
            // restoreTransactions.
            foreach (Purchase p in s_owned.Where(p => !s_finished.Contains(p))) { purchaseMap.Add(new JArray(p.Sku, p.Serialize())); }
            JObject inventory = new JObject { ["skuMap"] = skuMap, ["purchaseMap"] = purchaseMap };
            OpenIABEventManager.RaiseQueryInventorySucceeded(inventory.ToString(Formatting.None));
        }

        public static void purchaseProduct(string sku, string developerPayload) { _Purchase(sku, developerPayload, "inapp"); }

        public static void purchaseSubscription(string sku, string developerPayload) { _Purchase(sku, developerPayload, "subs"); }

        /// <summary>Raises transactionRestoredEvent for each finished non-consumable the store knows (none unless a test paid one), then restoreSucceededEvent.</summary>
        public static void restoreTransactions()
        {
            List<Purchase> restorable = s_owned.Where(p => s_finished.Contains(p)).ToList();
            foreach (Purchase p in restorable) { OpenIABEventManager.RaiseTransactionRestored(p); }
            OpenIABEventManager.RaiseRestoreSucceeded("Restored " + restorable.Count + " transaction(s)");
        }

        /// <summary>Consumes a consumable; acknowledges anything else (kept for restore).</summary>
        public static void finishTransaction(Purchase purchase, StoreProduct product)
        {
            if (purchase == null || !s_owned.Contains(purchase))
            {
                OpenIABEventManager.RaiseConsumeFailed("Unknown purchase: " + purchase);
                return;
            }
            if (product != null && product.type == "consumable") { s_owned.Remove(purchase); }
            else { s_finished.Add(purchase); }
            OpenIABEventManager.RaiseConsumeSucceeded(purchase);
        }

        public static void setPromotionOrder(List<string> skus)
        {
            s_promotionOrder = new List<string>(skus ?? new List<string>());
            Debug.Log("OpenIAB: promotion order " + string.Join(", ", s_promotionOrder));
        }

        public static void setPromotionVisibility(string sku, int visibility)
        {
            s_promotionVisibility[sku] = visibility;
            Debug.Log("OpenIAB: promotion visibility of " + sku + " is " + visibility);
        }

        private static void _Purchase(string sku, string developerPayload, string itemType)
        {
            if (!s_initialized || string.IsNullOrEmpty(sku) || !s_priceTable.ContainsKey(sku))
            {
                OpenIABEventManager.RaisePurchaseFailed(5, "Unknown product: " + sku);
                return;
            }
            switch (TestPurchaseOutcome)
            {
                case TestOutcome.Cancelled:
                    OpenIABEventManager.RaisePurchaseFailed(1, "Transaction cancelled");
                    return;
                case TestOutcome.Paid:
                    // A paid test purchase carries an empty signature, unlike a store purchase,
                    // which the store signs.
                    Purchase p = new Purchase { Sku = sku, OrderId = "standin." + Guid.NewGuid().ToString("N"), Token = Guid.NewGuid().ToString("N"), Signature = string.Empty, DeveloperPayload = developerPayload };
                    p.OriginalJson = new JObject { ["orderId"] = p.OrderId, ["productId"] = sku, ["itemType"] = itemType, ["purchaseToken"] = p.Token, ["price"] = _PriceOf(sku) }.ToString(Formatting.None);
                    s_owned.Add(p);
                    OpenIABEventManager.RaisePurchaseSucceeded(p);
                    return;
                default:
                    OpenIABEventManager.RaisePurchaseFailed(6, "Purchase not paid: no store can take a payment here");
                    return;
            }
        }

        private static string _ProductJson(string sku)
        {
            float price = _PriceOf(sku);
            bool subscription = _Words(sku).Contains("sub");
            JObject product = new JObject
            {
                ["id"] = sku, ["itemtype"] = subscription ? "subs" : "inapp", ["title"] = sku, ["description"] = sku,
                ["price"] = price, ["formattedPrice"] = _Format(price), ["currency_iso"] = Currency
            };
            int trialDays = _TrialDays(sku);
            if (trialDays > 0)
            {
                product["introductoryPrice"] = JObject.FromObject(new StoreProductDiscount
                {
                    price = 0f, formattedPrice = _Format(0f), currency_iso = Currency, paymentMode = "FreeTrial",
                    subscriptionPeriod = trialDays >= 365 ? "year" : trialDays >= 28 ? "month" : "week", numberOfperiods = 1, numberOfUnits = 1
                });
            }
            return product.ToString(Formatting.None);
        }

        /// <summary>
        /// The price table: a subscription or pass is priced by its period ("30.d", "1.y", "month", ...),
        /// anything else by its size word or quantity in the name; the first price found is kept.
        /// </summary>
        private static float _PriceOf(string sku)
        {
            if (s_priceTable.TryGetValue(sku, out float known)) { return known; }
            List<string> words = _Words(sku);
            int days = _PeriodDays(words, words.IndexOf("trial") >= 0 ? words.IndexOf("sub") + 1 : words.Count);
            float price;
            if (days > 0) { price = days <= 1 ? 1.99f : days <= 7 ? 2.99f : days <= 31 ? 4.99f : days <= 93 ? 12.99f : days <= 186 ? 22.99f : 39.99f; }
            else
            {
                float[] tiers = { 0.99f, 2.49f, 5.99f, 11.99f };
                int rank = words.Contains("small") ? 0 : words.Contains("medium") ? 1 : words.Contains("large") ? 2 : words.Contains("huge") ? 3 : -1;
                int quantity = words.Select(w => int.TryParse(w, out int n) ? n : 0).DefaultIfEmpty(0).Max();
                if (rank < 0 && quantity > 0) { rank = quantity <= 100 ? 0 : quantity <= 300 ? 1 : quantity <= 1000 ? 2 : 3; }
                price = rank < 0 ? 1.99f : tiers[rank];
            }
            s_priceTable[sku] = price;
            return price;
        }

        private static int _TrialDays(string sku)
        {
            List<string> words = _Words(sku);
            int trial = words.IndexOf("trial");
            int sub = words.IndexOf("sub");
            return trial > sub && sub >= 0 ? _PeriodDays(words.GetRange(sub + 1, trial - sub - 1), trial - sub - 1) : 0;
        }

        /// <summary>The first period among the first <paramref name="count"/> words: "N.d/w/m/y" or day/week/month/year.</summary>
        private static int _PeriodDays(List<string> words, int count)
        {
            for (int i = 0; i < Math.Min(count, words.Count); i++)
            {
                int unit = _UnitDays(words[i]);
                if (unit > 0) { return unit; }
                if (i + 1 < words.Count && int.TryParse(words[i], out int n))
                {
                    int u = words[i + 1].Length == 1 ? _UnitDays(words[i + 1]) : 0;
                    if (u > 0) { return n * u; }
                }
            }
            return 0;
        }

        private static int _UnitDays(string word)
        {
            switch (word)
            {
                case "d": case "day": return 1;
                case "w": case "week": return 7;
                case "m": case "month": return 30;
                case "y": case "year": return 365;
                default: return 0;
            }
        }

        private static List<string> _Words(string sku)
        {
            return sku.ToLowerInvariant().Split(new[] { '.', '_', '-' }, StringSplitOptions.RemoveEmptyEntries).ToList();
        }

        private static string _Format(float price)
        {
            return price.ToString("0.00", CultureInfo.InvariantCulture).Replace('.', ',') + " \u20ac";
        }
    }
}

// Plain stand-in for the billing plug-in's (third-party OpenIAB) event manager, not its code: the
// store's answers are raised as these static events on the main thread, from the Update of a
// hidden object made on first use.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace OnePF
{
    public class OpenIABEventManager : MonoBehaviour
    {
        private static readonly Queue<Action> s_pending = new Queue<Action>();
        private static OpenIABEventManager s_runner;

        public static event Action billingSupportedEvent;
        public static event Action<string> billingNotSupportedEvent;
        /// <summary>The inventory as JSON: "skuMap" [[sku, productJson], ...] and "purchaseMap" [[sku, purchaseJson], ...].</summary>
        public static event Action<string> queryInventorySucceededEvent;
        public static event Action<string> queryInventoryFailedEvent;
        public static event Action<Purchase> purchaseSucceededEvent;
        /// <summary>Error code and message; "Transaction cancelled" when the user backed out.</summary>
        public static event Action<int, string> purchaseFailedEvent;
        public static event Action<Purchase> consumePurchaseSucceededEvent;
        public static event Action<string> consumePurchaseFailedEvent;
        public static event Action<Purchase> transactionRestoredEvent;
        public static event Action<string> restoreSucceededEvent;

        internal static void RaiseBillingSupported() { _Post(() => billingSupportedEvent?.Invoke()); }
        internal static void RaiseBillingNotSupported(string error) { _Post(() => billingNotSupportedEvent?.Invoke(error)); }
        internal static void RaiseQueryInventorySucceeded(string json) { _Post(() => queryInventorySucceededEvent?.Invoke(json)); }
        internal static void RaisePurchaseSucceeded(Purchase p) { _Post(() => purchaseSucceededEvent?.Invoke(p)); }
        internal static void RaisePurchaseFailed(int code, string message) { _Post(() => purchaseFailedEvent?.Invoke(code, message)); }
        internal static void RaiseConsumeSucceeded(Purchase p) { _Post(() => consumePurchaseSucceededEvent?.Invoke(p)); }
        internal static void RaiseConsumeFailed(string error) { _Post(() => consumePurchaseFailedEvent?.Invoke(error)); }
        internal static void RaiseTransactionRestored(Purchase p) { _Post(() => transactionRestoredEvent?.Invoke(p)); }
        internal static void RaiseRestoreSucceeded(string message) { _Post(() => restoreSucceededEvent?.Invoke(message)); }

        internal static void ForgetListeners()
        {
            billingSupportedEvent = null;
            billingNotSupportedEvent = null;
            queryInventorySucceededEvent = null;
            queryInventoryFailedEvent = null;
            purchaseSucceededEvent = null;
            purchaseFailedEvent = null;
            consumePurchaseSucceededEvent = null;
            consumePurchaseFailedEvent = null;
            transactionRestoredEvent = null;
            restoreSucceededEvent = null;
            s_pending.Clear();
        }

        private static void _Post(Action raise)
        {
            s_pending.Enqueue(raise);
            if (s_runner != null && EngineLoop.Roots().Contains(s_runner.gameObject)) { return; }
            GameObject go = new GameObject("~OpenIABEventManager");
            go.hideFlags = HideFlags.HideAndDontSave;
            s_runner = go.AddComponent<OpenIABEventManager>();
            DontDestroyOnLoad(go);
        }

        private void Update()
        {
            int count = s_pending.Count;
            for (int i = 0; i < count; i++)
            {
                try { s_pending.Dequeue()(); }
                catch (Exception e) { EngineLoop.Report(e); }
            }
        }
    }
}

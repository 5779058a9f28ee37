/*
 * Links the game's shop to an in-app billing plugin and a purchase validation server.
 * InitPurchasing turns the shop's primary trades plus the fixed TU6 subscription list into store
 * products and hands them to the plugin, whose init callback stores localized prices and settles
 * the init promise. BuyProduct and RestorePurchases start store flows, and every store result
 * comes back through _OnPurchase. _OnPurchase records the result as a pending entry and either
 * sends it for validation or completes it as failed. A validated purchase finishes the store
 * transaction, and completion resolves the buyer's promise.
 */
using System.Collections.Generic;
using uPromise;
using OnePF;
using UnityEngine;
using UnityEngine.Events;

namespace WelsaRix {

    public class IAPManager : Manager {
        /// <summary>
        /// Currency code of the first priced store product; _OnInit sets it to "EUR" if none was
        /// found.
        /// </summary>
        private string _ISOCurrency;
        public string ISOCurrency { get { return _ISOCurrency; } }

        private OpenIABManager _openIAB;

        /// <summary>
        /// Price data per store product id, rebuilt when init succeeds. When it is empty, no
        /// billing info was received, and shop pricing is skipped.
        /// </summary>
        private Dictionary<string, PricesInfos> _prodIdToFormatPrice = new Dictionary<string, PricesInfos>();

        /// <summary>
        /// Promise of the running InitPurchasing call; it is cleared once _OnInit settles it.
        /// </summary>
        private Deferred _onInitDefered;
        private bool _isInit;

        /// <summary>
        /// Prices kept per store product. localPrice and localCurrency come from the store at init;
        /// euroPrice is filled only when shop items are priced.
        /// </summary>
        private class PricesInfos {
            public float price;                                         // Price of the product got from the local store
            public string formatedPrice = string.Empty;                 // Formated Price of the product got from the local store
            public StoreProductDiscount introPriceData;                 // Intro Price data, null if intro not applicable for this store

            public string localPrice = string.Empty;                    // Price formated with a "." to the corresponding localCurrency
            public string localCurrency = string.Empty;                 // The currency in which the price is expressed

            /// <summary>
            /// Stays empty until _SetShopItemFormattedPrice fills it, and is sent with validation
            /// as it stands.
            /// </summary>
            public string euroPrice = string.Empty;
        }

        /// <summary>
        /// Value that a BuyProduct promise resolves with. success is false for store failures,
        /// pending approvals and rejected validations alike.
        /// </summary>
        public class BuyState {
            public bool success;
            public Purchase purchase;
            public VirtualPurchase virtualPurchase;
        }

        /// <summary>
        /// Product of the latest BuyProduct call. _OnPurchase uses it when the plugin reports no
        /// product, and it is cleared when a purchase with the same id completes.
        /// </summary>
        private StoreProduct _buyingProduct;
        private List<StoreProduct> _products;

        /// <summary>
        /// Validation outcome returned by the server, including which product and status it
        /// concerns.
        /// </summary>
        public class PurchaseState {
            public bool success;
            public string product;
            public PurchaseStatus status;
        }

        /// <summary>
        /// Caller's restore callback, reported by the first restore result in _OnPurchase or by the
        /// timeout in RestorePurchases.
        /// </summary>
        private UnityAction<RestorePurchaseState> _onRestoreTransComplete;
        private bool _restoreTransDone;
        /// <summary>
        /// Delay handed to DelayTimeCall before a restore with no result is reported as
        /// NothingToRestore.
        /// </summary>
        private const int _restorePurchaseTimeOut = 7;

        public enum RestorePurchaseState {
            NothingToRestore = 0,
            Success,
            Failed
        };

        /// <summary>
        /// One pending store transaction. deferred is set only for purchases started by BuyProduct;
        /// entries created for restored or unfinished transactions have none.
        /// </summary>
        private class PurchaseInfos {
            public StoreProduct product;
            public Purchase purchase;
            public Deferred<BuyState> deferred;
            public PurchaseStatus status;

            public PurchaseInfos( StoreProduct product, Purchase purchase, PurchaseStatus status, Deferred<BuyState> deferred = null ) {
                this.product = product;
                this.purchase = purchase;
                this.status = status;
                this.deferred = deferred;
            }
        }

        /// <summary>
        /// The member names are sent to the server as text and parsed back by GetPurchaseStatus, so
        /// renaming a member changes the value exchanged.
        /// </summary>
        public enum PurchaseStatus {
            buy = 0,
            unfinished,
            restore,
        }

        public class TU6SubscriptionInfos {
            public string productId;
            public WSManager.PrimaryTradeForType type;

            public TU6SubscriptionInfos( string productId, WSManager.PrimaryTradeForType type ) {
                this.productId = productId;
                this.type = type;
            }
        }

        /// <summary>
        /// Pending transactions, added by BuyProduct or _OnPurchase and removed by
        /// _CompletePurchase. The same product may appear under different statuses.
        /// </summary>
        private List<PurchaseInfos> _purchases = new List<PurchaseInfos>();

        /// <summary>
        /// Extra subscription product ids registered with the store on top of the shop's trades,
        /// each tied to its subscription type.
        /// </summary>
        public TU6SubscriptionInfos[] tu6SubProductID = {
            new TU6SubscriptionInfos("com.valdemex.ct2.justdance.30.d.sub", WSManager.PrimaryTradeForType.OneMonthSub),
            new TU6SubscriptionInfos("com.valdemex.global.justdance.30.d.sub", WSManager.PrimaryTradeForType.OneMonthSub),
            new TU6SubscriptionInfos("com.valdemex.ct3.justdance.30.d.sub", WSManager.PrimaryTradeForType.OneMonthSub),
            new TU6SubscriptionInfos("com.valdemex.ct1.justdance.30.d.sub", WSManager.PrimaryTradeForType.OneMonthSub),
            new TU6SubscriptionInfos("com.valdemex.ct3.justdance.1.y.sub", WSManager.PrimaryTradeForType.OneYearSub),
            new TU6SubscriptionInfos("com.valdemex.ct2.justdance.1.y.sub", WSManager.PrimaryTradeForType.OneYearSub),
            new TU6SubscriptionInfos("com.valdemex.ct1.justdance.1.y.sub", WSManager.PrimaryTradeForType.OneYearSub),
            new TU6SubscriptionInfos("com.valdemex.global.justdance.1.y.sub", WSManager.PrimaryTradeForType.OneYearSub),
            new TU6SubscriptionInfos("com.valdemex.softlaunch.JustDance.30.d.sub", WSManager.PrimaryTradeForType.OneMonthSub),
            new TU6SubscriptionInfos("com.valdemex.ct3.justdance.30.d.sub.7.d.trial", WSManager.PrimaryTradeForType.OneWeekSub),
            new TU6SubscriptionInfos("com.valdemex.ct4.justdance.30.d.sub.7.d.trial", WSManager.PrimaryTradeForType.OneWeekSub),
            new TU6SubscriptionInfos("com.valdemex.ct3.justdance.3.m.sub", WSManager.PrimaryTradeForType.ThreeMonthsSub)
        };

        /// <summary>
        /// Raw result of ComputeIntroPriceEligibility; IsIntroPriceEligible also excludes VIP
        /// players each time it is read.
        /// </summary>
        private bool _introPriceEligible;

        private WSManager.UserPurchases _userPurchases;
        public WSManager.UserPurchases UserPurchases { get { return _userPurchases; } set { _userPurchases = value; } }
        public bool IsIntroPriceEligible { get { return (_introPriceEligible && !AppCoreDatas.Instance.IsPlayerVIP); } }

        private static IAPManager s_instance;
        public static IAPManager Instance {
            get { return s_instance; }
        }

        /// <summary>
        /// Only the first instance initializes. It then looks up the plugin component under the app
        /// core object, which must already exist.
        /// </summary>
        public override void Init() {
            if (s_instance != null) {
                return;
            }

            s_instance = this;

            _openIAB = AppCoreManager.Instance.gameObject.FindGameObject("OpenIAB").GetComponent<OpenIABManager>();
        }

        /// <summary>
        /// The plugin is initialized one frame later through the UI manager. The returned promise
        /// resolves or rejects in _OnInit, and BuyProduct refuses to work until init has succeeded.
        /// </summary>
        public Promise InitPurchasing(Dictionary<int, WSManager.HoustonPrimaryTrade> houstPrimTradesById) {
            List<StoreProduct> products = _ConvertToOpenIABStoreProducts(houstPrimTradesById);

            _onInitDefered = AppCoreManager.Instance.CreatePromise(40f, "iapInit");
            UIManager.Instance.DelayFrameCall(delegate() {
                _openIAB.Init(products, _OnPurchase, _OnInit);
            });

            return _onInitDefered.Promise;
        }

        /// <summary>
        /// Asks the plugin to replay the purchases and restorations it has held back; their results
        /// reach _OnPurchase like any other.
        /// </summary>
        public void ProcessWaitingPendingPurchase() {
            if (_openIAB == null) {
                Debug.LogError("IAPManager: ProcessWaitingPendingPurchase openIAB manager not init");
                return;
            }
            _openIAB.ProcessWaitingPendingPurchase();
            _openIAB.ProcessWaitingPendingRestorations();
        }

        /// <summary>
        /// Prices are stored only on success, while the currency fallback runs either way, so
        /// ISOCurrency is not empty once this returns.
        /// </summary>
        private void _OnInit(List<StoreProduct> products, string error) {
            if (string.IsNullOrEmpty(error)) {
                _isInit = true;
                Debug.Log("IAPManager: initialized");
                _products = products;
                _StoreFormatedPrices(products);
            } else {
                _isInit = false;
                Debug.Log("IAPManager: error during init: " + error);
            }

            if (string.IsNullOrEmpty(_ISOCurrency) == true) {
                _ISOCurrency = "EUR";
            }

            if (_isInit == true) {
                AppCoreManager.Instance.ResolvePromise(_onInitDefered, "iapInit");
            } else {
                _onInitDefered.Reject();
            }
            _onInitDefered = null;
        }

        /// <summary>
        /// Before a successful init, or for an unknown product id, it returns a promise created
        /// with false. Otherwise it registers a pending buy entry carrying the returned promise,
        /// which _CompletePurchase resolves later from the store or server result.
        /// </summary>
        public Promise<BuyState> BuyProduct(string productId) {
            AppCoreManager appCoreManager = AppCoreManager.Instance;
            if (_isInit == false || _openIAB.IsInitialized == false) {
                Debug.LogError("IAPManager BuyProduct: can't buy product, because not init");
                return appCoreManager.CreatePromise<BuyState>(false).Promise;
            }

            // Only the latest buy is tracked here; a new call replaces the product that
            // _OnPurchase falls back on.
            _buyingProduct = _products.Find(p => p.id == productId);
            if (_buyingProduct == null) {
                Debug.LogError("IAPManager BuyProduct: can't purchase product, unknow id " + productId);
                return appCoreManager.CreatePromise<BuyState>(false).Promise;
            }

            Deferred<BuyState> deferred = new Deferred<BuyState>();
            PurchaseInfos purchaseInfos = new PurchaseInfos(_buyingProduct, null, PurchaseStatus.buy, deferred);
            _AddPurchaseInfo(purchaseInfos);

            Debug.Log("IAPManager BuyProduct: purchasing product with id " + productId + " with status " + purchaseInfos.status);
            _openIAB.Purchase(_buyingProduct);

            return deferred.Promise;
        }

        /// <summary>
        /// Without init, the callback is called at once with Failed.
        /// </summary>
        public void RestorePurchases(UnityAction<RestorePurchaseState> onComplete) {
            if (_isInit == false) {
                onComplete(RestorePurchaseState.Failed);
                return;
            }

            _restoreTransDone = false;
            _onRestoreTransComplete = onComplete;
            // The timeout starts before the plugin is asked, so a store that sends no restore
            // result still ends the call with NothingToRestore.
            UIManager.Instance.DelayTimeCall(_restorePurchaseTimeOut, delegate() {
                if (_restoreTransDone == false) {
                    _onRestoreTransComplete(RestorePurchaseState.NothingToRestore);
                }
            }, false);

            Debug.Log("IAPManager RestorePurchases: Try to Restore Purchase");
            _openIAB.RestoreTransaction();
        }


        /// <summary>
        /// Called by the plugin for buys, restores and unfinished transactions; the status prefers
        /// restore over unfinished over buy. A strict lookup finds the entry made by BuyProduct,
        /// and if there is none, as for a restore, a new entry without a promise is added. Success
        /// goes to server validation and completes later. Any other result, including deferred
        /// parental approval, completes the entry as failed at once.
        /// </summary>
        private void _OnPurchase(OpenIABManager.IAPResult result, StoreProduct product, Purchase purchase, bool isRestore, bool unFinished) {
            if (product == null) {
                product = _buyingProduct;
            }
            string productId = product.id;
            PurchaseStatus status = isRestore == true ? PurchaseStatus.restore : (unFinished == true ? PurchaseStatus.unfinished : PurchaseStatus.buy);
            PurchaseInfos purchaseInfos = _GetPurchaseInfo(productId, status);
            if (purchaseInfos == null) {
                purchaseInfos = new PurchaseInfos(product, purchase, status);
                _AddPurchaseInfo(purchaseInfos);
            } else {
                purchaseInfos.purchase = purchase;
            }

            bool success = (result == OpenIABManager.IAPResult.Successful);
            if (success == true) {
                _SendValidatePurchase(productId, purchase, status);
            } else {
                if (result == OpenIABManager.IAPResult.Deffered) {
                    Debug.Log("IAPManager _OnPurchase: need parent aproval for product " + productId + " with status " + status);
                } else {
                    Debug.LogError("IAPManager _OnPurchase: product " + productId + " with status " + status + " purchase failed");
                }
                _CompletePurchase(purchaseInfos, false);
            }
            // Only the first restore result reaches the restore callback, reported as Success or
            // Failed from that result alone.
            if (isRestore == true && _restoreTransDone == false && _onRestoreTransComplete != null) {
                _restoreTransDone = true;
                _onRestoreTransComplete(success == true ? RestorePurchaseState.Success : RestorePurchaseState.Failed);
                _onRestoreTransComplete = null;
            }
        }

        /// <summary>
        /// Sends the receipt with the stored local price, currency and euroPrice, which stay empty
        /// if the product had no price data. StopDLPrioList is raised while the server call runs
        /// and lowered in Finally after either outcome.
        /// </summary>
        private void _SendValidatePurchase(string productId, Purchase purchase, PurchaseStatus status) {
            string statusString = status.ToString();
            string localPrice = string.Empty;
            string localCurrency = string.Empty;
            string euroPrice = string.Empty;

            PricesInfos infos;
            _prodIdToFormatPrice.TryGetValue(productId, out infos);
            if (infos != null) {
                localPrice = infos.localPrice;
                localCurrency = infos.localCurrency;
                euroPrice = infos.euroPrice;
            }

            DownloadManager.Instance.StopDLPrioList = true;

            Debug.Log("IAPManager _SendValidatePurchase: product " + productId + " with status " + statusString + " purchased successfully, local price: " + localPrice + " local curr: " + localCurrency + " euro price: " + euroPrice);
            ConnectionManager.Instance.SendValidatePurchaseGoogle(purchase.OriginalJson, purchase.Sku, "com.valdemex.dance.JustDance", purchase.Token, purchase.Signature, statusString, localPrice, localCurrency, euroPrice
            ).Then(delegate(PurchaseState ps) {
                // The server's own product id and status are used to find the pending entry. A
                // failed request falls back to the local id and status as not validated.
                _ManagePendingPurchase(ps.product, ps.success, ps.status);
            }).Fail(delegate() {
                _ManagePendingPurchase(productId, false, status);
            }).Finally(delegate() {
                DownloadManager.Instance.StopDLPrioList = false;
            });
        }

        /// <summary>
        /// The lookup is not strict: if the product id matches no entry, the last entry with that
        /// status is taken. Only a validated purchase finishes the store transaction, sets
        /// PayedForGame and sends the paid event; the entry is completed either way.
        /// </summary>
        private void _ManagePendingPurchase(string productId, bool success, PurchaseStatus status) {
            if (_isInit == false) {
                Debug.LogError("IAPManager ManagePendingPurchase: can't manage pending purchase, because not correctly init");
                return;
            }

            PurchaseInfos purchaseInfos = _GetPurchaseInfo(productId, status, false);
            if (purchaseInfos == null) {
                Debug.LogError("IAPManager ManagePendingPurchase: can't manage pending purchase, no purchase with product id " + productId + " with status " + status);
                return;
            }

            if (success == true) {
                _openIAB.FinishTransaction(purchaseInfos.purchase, purchaseInfos.product);
                AppCoreDatas.Instance.PayedForGame = true;
                EventManager.Instance.SendEvent(EventSignal.ShopPayedSucess);
                Debug.Log("IAPManager ManagePendingPurchase: purchase with id " + productId + " with status " + status + " VALIDATED");
            } else {
                Debug.Log("IAPManager ManagePendingPurchase: purchase with id " + productId + " with status " + status + " NOT VALIDATED");
            }

            _CompletePurchase(purchaseInfos, success);
        }

        /// <summary>
        /// Shop trades come first, in dictionary order, followed by the TU6 subscriptions, which
        /// get a fixed title.
        /// </summary>
        private List<StoreProduct> _ConvertToOpenIABStoreProducts(Dictionary<int, WSManager.HoustonPrimaryTrade> houstPrimTradesById) {
            List<StoreProduct> products = new List<StoreProduct>();
            Debug.Log("IAPManager: product ids given to openIAB");
            foreach (KeyValuePair<int, WSManager.HoustonPrimaryTrade> primTradePair in houstPrimTradesById) {
                WSManager.HoustonFor houstFor = primTradePair.Value.@for;
                StoreProduct product = _CreateIABStoreProduct(houstFor.product_id, houstFor.type, houstFor.title);
                products.Add(product);
                Debug.Log("IAPManager: product id " + product.id);
            }

            // Add TU6 products
            for (int i = 0; i < tu6SubProductID.Length; ++i) {
                TU6SubscriptionInfos p = tu6SubProductID[i];
                StoreProduct product = _CreateIABStoreProduct(p.productId, p.type, "TU6 sub");
                products.Add(product);
                Debug.Log("IAPManager: TU6 product id " + product.id);
            }

            return products;
        }

        /// <summary>
        /// The type string is read from s_primTradeForTypeString by the enum's numeric value, so
        /// that array must follow the enum's order. All the other store fields start empty.
        /// </summary>
        private StoreProduct _CreateIABStoreProduct(string id, WSManager.PrimaryTradeForType type, string title) {
            return new StoreProduct{
                id = id,
                type = WSManager.s_primTradeForTypeString[(int)type],
                title = title,
                verified = false,
                tier = null,
                currency_iso = null,
                itemtype = null,
                json = null,
                description = null,
                introductoryPrice = null,
            };
        }

        private void _AddPurchaseInfo(PurchaseInfos purchaseInfos) {
            _purchases.Add(purchaseInfos);
        }

        // return the corresponding purchase, if not found and not strict return the last one with the correct status

        private PurchaseInfos _GetPurchaseInfo(string productId, PurchaseStatus status, bool strictOnPurchaseStat = true) {
            // The list is walked in order, and the first entry matching both status and product id
            // wins. Otherwise a non-strict call returns the last entry with that status. With [A
            // buy, B buy, C restore], a non-strict lookup of D as buy gives B, and a strict one
            // gives null.
            PurchaseInfos fallBackPurchInfos = null;
            for (int i = 0; i < _purchases.Count; ++i) {
                PurchaseInfos purchInfos = _purchases[i];
                if (purchInfos.status == status) {
                    fallBackPurchInfos = purchInfos;
                    if (purchInfos.product.id == productId) {
                        return purchInfos;
                    }
                }
            }
            return strictOnPurchaseStat == true ? null : fallBackPurchInfos;
        }

        /// <summary>
        /// The promise is always resolved and never rejected, so callers read success from
        /// BuyState. Entries without a promise are simply removed.
        /// </summary>
        private void _CompletePurchase(PurchaseInfos purchaseInfos, bool success) {
            _purchases.Remove(purchaseInfos);
            if (_buyingProduct != null && _buyingProduct.id == purchaseInfos.product.id) {
                _buyingProduct = null;
            }
            if (purchaseInfos.deferred != null) {
                BuyState buyState = new BuyState{
                    success = success,
                    purchase = purchaseInfos.purchase,
                };
                purchaseInfos.deferred.Resolve(buyState);
            }
        }

        /// <summary>
        /// Rebuilds the price map from the products the store returned, skipping any without an id
        /// or formatted price. The first priced product sets ISOCurrency if it is still empty. A
        /// product id repeated in the list would make Add throw.
        /// </summary>
        private void _StoreFormatedPrices(List<StoreProduct> products) {
            _prodIdToFormatPrice.Clear();
            for (int i = 0; i < products.Count; ++i) {
                StoreProduct prod = products[i];
                if (string.IsNullOrEmpty(prod.formattedPrice) == true || string.IsNullOrEmpty(prod.id) == true) {
                    continue;
                }
                if (string.IsNullOrEmpty(_ISOCurrency) == true) {
                    _ISOCurrency = prod.currency_iso;
                    Debug.Log("IAPManager: ISO currency is " + _ISOCurrency);
                }

                // Data to be sent to Houston with the purchase validation
                string localPrice = prod.price.ToString("0.00");
                string localCurrency = prod.currency_iso;

                // localPrice is the raw price with two decimals in the current culture's format,
                // so 4.5 becomes "4.50" where "." is the separator.
                PricesInfos infos = new PricesInfos(){
                    price = prod.price,
                    formatedPrice = prod.formattedPrice,
                    introPriceData = prod.introductoryPrice,
                    localPrice = localPrice,
                    localCurrency = localCurrency
                };

                _prodIdToFormatPrice.Add(prod.id, infos);
            }
        }

        /// <summary>
        /// Copies stored store prices into the primary items of every category of the shop
        /// manager's tab list. It returns at once when no store price was stored.
        /// </summary>
        public void SetShopItemsFormattedPrice(List<ShopManager.ShopTab> shopTabs) {
            // Early exit if we didn't get the Billing info from the store
            if (_prodIdToFormatPrice.Count == 0) {
                return;
            }
            List<ShopManager.ShopTab> tabs = ShopManager.Instance.ShopTabsList;
            for (int j = 0; j < tabs.Count; j++) {
                ShopManager.ShopTab tab = tabs[j];
                for (int i = 0; i < tab.categories.Count; ++i) {
                    ShopManager.ShopCategory category = tab.categories[i];
                    _SetShopItemsFormattedPrice(category.items);
                }
            }

            Debug.Log("IAPManager: we setted the formatted price of the items");
        }

        /// <summary>
        /// Non-primary items are skipped; a primary item's original item gets the same store price
        /// as the item itself.
        /// </summary>
        private void _SetShopItemsFormattedPrice(List<ShopManager.ShopItem> items) {
            for (int i = 0; i < items.Count; ++i) {
                ShopManager.ShopItem shopItem = items[i];
                if (!shopItem.primary) {
                    continue;
                }

                // Look for the formated price to the corresponding item and set it
                _SetShopItemFormattedPrice(shopItem);

                // Set the same formatted price to the original price
                if (shopItem.originalItem != null) {
                    _SetShopItemFormattedPrice(shopItem.originalItem);
                }
            }
        }

        /// <summary>
        /// Maps the shop item to its trade, the trade to a store product id, and the id to stored
        /// prices; a miss at either step logs and leaves the item unchanged. This is where
        /// euroPrice gets filled from the store price, so a validation sent before it runs carries
        /// an empty euroPrice.
        /// </summary>
        private void _SetShopItemFormattedPrice(ShopManager.ShopItem shopItem) {
            WSManager.HoustonPrimaryTrade primTrade;
            if (ShopManager.Instance.HoustPrimTradesById.TryGetValue(shopItem.id, out primTrade) == false) {
                Debug.LogError("IAPManager: can't find primary trade corresponding to shop item id " + shopItem.id);
                return;
            }
            string productId = primTrade.@for.product_id;
            PricesInfos infos;
            _prodIdToFormatPrice.TryGetValue(productId, out infos);
            if (infos == null) {
                Debug.LogError("IAPManager: can't find price infos for shop item id " + shopItem.id + " productid " + productId);
                return;
            }

            shopItem.price = infos.price;
            infos.euroPrice = shopItem.price.ToString("0.00");
            shopItem.formatedPrice = infos.formatedPrice;
            shopItem.introPriceDatas = infos.introPriceData;

            Debug.Log("IAPManager: Set price " + shopItem.price + ", formated price " + shopItem.formatedPrice + " to shop item productId: " + productId);
        }

        /// <summary>
        /// Eligible when at least one VIP item has a store intro price and no intro-priced VIP
        /// product appears in the user's past purchases; items without price data are skipped. For
        /// example, X (intro price, never bought) followed by Y (intro price, bought) gives true at
        /// X, then false and a stop at Y. Without user purchase data, every intro price counts as
        /// never bought.
        /// </summary>
        public void ComputeIntroPriceEligibility() {
            Debug.Log("IAPManager: Compute intro price eligibility");
            _introPriceEligible = false;
            foreach (ShopManager.ShopItem vipItem in ShopManager.Instance.VipShopItem) {
                WSManager.HoustonPrimaryTrade primTrade = ShopManager.Instance.GetPrimaryTradeFromShopItem(vipItem);
                string productId = primTrade.@for.product_id;
                PricesInfos infos;
                _prodIdToFormatPrice.TryGetValue(productId, out infos);
                if (infos == null) {
                    continue;
                }
                if (infos.introPriceData == null) {
                    Debug.Log("IAPManager: " + productId + " have NO intro price");
                    continue;
                }
                _introPriceEligible = true;
                if (_userPurchases == null || _userPurchases.packs.IndexOf(productId) == -1) {
                    Debug.Log("IAPManager: " + productId + " have intro price");
                    continue;
                }
                Debug.Log("IAPManager: " + productId + " have intro price BUT was already bought in the past");
                _introPriceEligible = false;
                break;
            }
            // This check only chooses the log message; the VIP exclusion that callers see is in
            // IsIntroPriceEligible.
            if (_introPriceEligible == true && AppCoreDatas.Instance.IsPlayerVIP) {
                Debug.Log("IAPManager: Intro price eligible but VIP so NOT ELIGIBLE");
            } else {
                Debug.Log("IAPManager: Intro price " + (_introPriceEligible == true ? "ELIGIBLE" : "NOT ELIGIBLE"));
            }
        }

        /// <summary>
        /// Case-insensitive parse of the server's status text; any other value is logged and
        /// treated as buy.
        /// </summary>
        public static PurchaseStatus GetPurchaseStatus(string val) {
            string lwrString = val.ToLower();
            if (lwrString == "buy") {
                return PurchaseStatus.buy;
            } else if (lwrString == "restore") {
                return PurchaseStatus.restore;
            } else if (lwrString == "unfinished") {
                return PurchaseStatus.unfinished;
            }
            Debug.LogError("IAPManager: PurchaseStatus not reconised");
            return PurchaseStatus.buy;
        }
    }
}

/*
 * Wraps the OpenIAB billing plugin for one Unity component. Init stores the product list and
 * callbacks, starts the plugin, and queues a coroutine that waits for billing support before
 * querying the store inventory. Plugin events are handled only while the component is enabled. The
 * handlers verify products from the inventory reply, send the product list once through the init
 * callback, and report completed, restored or pending purchases through the purchase callback.
 * Purchases or restorations that arrive before any product is registered are queued until
 * ProcessWaitingPendingPurchase or ProcessWaitingPendingRestorations runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using OnePF;
using UnityEngine;

public class OpenIABManager : MonoBehaviour
{
	/// <summary>
	/// Outcome passed to PurchaseCallback; Deffered, spelled as it stands, is reported from
	/// purchaseDefferedEvent.
	/// </summary>
	public enum IAPResult
	{
		Failed,
		Cancelled,
		Successful,
		Deffered
	}

	/// <summary>
	/// On success, receives the product list with store data and a null error; on failure, receives
	/// a null list and the error text.
	/// </summary>
	public delegate void InitCallback(List<StoreProduct> items, string error);

	/// <summary>
	/// isRestore marks restored transactions; isPending marks purchases found in the inventory
	/// reply's purchaseMap rather than from a purchase event. The failure handlers pass null for
	/// both purchaseRef and purchase.
	/// </summary>
	public delegate void PurchaseCallback(IAPResult result, StoreProduct purchaseRef, Purchase purchase, bool isRestore = false, bool isPending = false);

	/// <summary>
	/// Set only after an inventory reply containing skuMap has been processed;
	/// callPurchaseCallbackSucces waits on it.
	/// </summary>
	private bool _isInitialized;

	/// <summary>
	/// Set only by billingSupportedEvent, and both coroutines spin until it is true.
	/// </summary>
	private bool _isBillingSupported;

	/// <summary>
	/// Keeps a second inventory query from starting while one still waits for its success or
	/// failure event.
	/// </summary>
	private bool _queryInventoryInProgress;

	private PurchaseCallback _purchaseCallback;

	private InitCallback _initCallback;

	private List<StoreProduct> _products = new List<StoreProduct>();

	/// <summary>
	/// Purchases reported while no product was registered; drained by
	/// ProcessWaitingPendingPurchase.
	/// </summary>
	private List<Purchase> _purchasesWaitingForProductReg = new List<Purchase>();

	/// <summary>
	/// Restorations reported while no product was registered; drained by
	/// ProcessWaitingPendingRestorations.
	/// </summary>
	private List<Purchase> _restorationsWaitingForProductReg = new List<Purchase>();

	public bool IsInitialized
	{
		get
		{
			return _isInitialized;
		}
	}

	/// <summary>
	/// This is the same list instance passed to Init, and queryInventorySucceededEvent verifies its
	/// entries in place, so callers holding that list see the store data.
	/// </summary>
	public List<StoreProduct> AvailabeProducts
	{
		get
		{
			return _products;
		}
		protected set
		{
			_products = value;
		}
	}

	/// <summary>
	/// Handlers are attached here and detached in OnDisable, so plugin events raised while the
	/// component is disabled are not handled.
	/// </summary>
	private void OnEnable()
	{
		OpenIABEventManager.billingSupportedEvent += billingSupportedEvent;
		OpenIABEventManager.billingNotSupportedEvent += billingNotSupportedEvent;
		OpenIABEventManager.queryInventorySucceededEvent += queryInventorySucceededEvent;
		OpenIABEventManager.queryInventoryFailedEvent += queryInventoryFailedEvent;
		OpenIABEventManager.purchaseSucceededEvent += purchaseSucceededEvent;
		OpenIABEventManager.purchaseFailedEvent += purchaseFailedEvent;
		OpenIABEventManager.consumePurchaseSucceededEvent += consumePurchaseSucceededEvent;
		OpenIABEventManager.consumePurchaseFailedEvent += consumePurchaseFailedEvent;
		OpenIABEventManager.transactionRestoredEvent += transactionRestoredEvent;
		OpenIABEventManager.restoreSucceededEvent += restoreSucceededEvent;
	}

	private void OnDisable()
	{
		OpenIABEventManager.billingSupportedEvent -= billingSupportedEvent;
		OpenIABEventManager.billingNotSupportedEvent -= billingNotSupportedEvent;
		OpenIABEventManager.queryInventorySucceededEvent -= queryInventorySucceededEvent;
		OpenIABEventManager.queryInventoryFailedEvent -= queryInventoryFailedEvent;
		OpenIABEventManager.purchaseSucceededEvent -= purchaseSucceededEvent;
		OpenIABEventManager.purchaseFailedEvent -= purchaseFailedEvent;
		OpenIABEventManager.consumePurchaseSucceededEvent -= consumePurchaseSucceededEvent;
		OpenIABEventManager.consumePurchaseFailedEvent -= consumePurchaseFailedEvent;
		OpenIABEventManager.transactionRestoredEvent -= transactionRestoredEvent;
		OpenIABEventManager.restoreSucceededEvent -= restoreSucceededEvent;
	}

	/// <summary>
	/// Stores the callbacks that every handler below uses, then starts the plugin with the product
	/// ids and queues the inventory query.
	/// </summary>
	public void Init(List<StoreProduct> identifiers, PurchaseCallback purchaseCallback, InitCallback initCallback)
	{
		_products = identifiers;
		_purchaseCallback = purchaseCallback;
		_initCallback = initCallback;
		Options options = new Options();
		// Timeouts are in milliseconds: 20 s for the inventory check and 10 s for store discovery.
		// Only the Google store gets a public key for verification.
		options.checkInventoryTimeoutMs = 20000;
		options.discoveryTimeoutMs = 10000;
		options.checkInventory = false;
		options.verifyMode = OptionsVerifyMode.VERIFY_ONLY_KNOWN;
		options.storeKeys = new Dictionary<string, string>
		{
			{
				OpenIAB_Android.STORE_GOOGLE,
				GameConstants.GoogleStorePublicKey
			}
		};
		options.storeSearchStrategy = SearchStrategy.INSTALLER_THEN_BEST_FIT;
		// Products with ids "a" and "b" give ["a", "b"], the form the plugin expects.
		List<string> identifiers2 = identifiers.ConvertAll((StoreProduct x) => x.id);
		OpenIAB.init(identifiers2, options);
		// Runs on CoroutineManager's instance, so the query is sent on a later frame, once billing
		// is supported.
		CoroutineManager.Instance.StartCoroutine(Co_QuerryInventory(identifiers2));
	}

	public void ProcessWaitingPendingPurchase()
	{
		Debug.Log("OpenIABManager: ProcessWaitingPendingPurchase " + _purchasesWaitingForProductReg.Count + " purchases are waiting");
		// Each queued purchase is looked up again. Any whose product is still missing is logged
		// and then dropped, because the list is cleared afterwards.
		for (int i = 0; i < _purchasesWaitingForProductReg.Count; i++)
		{
			manageNotYetProcessedPendingPurchase(_purchasesWaitingForProductReg[i]);
		}
		_purchasesWaitingForProductReg.Clear();
	}

	public void ProcessWaitingPendingRestorations()
	{
		Debug.Log("OpenIABManager: ProcessWaitingPendingRestorations " + _restorationsWaitingForProductReg.Count + " restorations are waiting");
		for (int i = 0; i < _restorationsWaitingForProductReg.Count; i++)
		{
			manageNotYetProcessedPendingPurchase(_restorationsWaitingForProductReg[i], true);
		}
		_restorationsWaitingForProductReg.Clear();
	}

	public void RestoreTransaction()
	{
		OpenIAB.restoreTransactions();
	}

	/// <summary>
	/// Waits one frame at a time, first for billing support, then for any running query. It then
	/// claims the in-progress flag. A null or empty id list queries the store without ids.
	/// </summary>
	private IEnumerator Co_QuerryInventory(List<string> identifiers)
	{
		while (!_isBillingSupported)
		{
			yield return null;
		}
		while (_queryInventoryInProgress)
		{
			yield return null;
		}
		_queryInventoryInProgress = true;
		if (identifiers != null && identifiers.Count > 0)
		{
			OpenIAB.queryInventory(identifiers.ToArray());
		}
		else
		{
			OpenIAB.queryInventory();
		}
	}

	public void Purchase(StoreProduct product)
	{
		// Checks run in order: the type must be set, then the product must have been verified by
		// the inventory reply. "durable" and "consumable" are bought through purchaseProduct; any
		// other non-empty type is bought as a subscription.
		if (string.IsNullOrEmpty(product.type))
		{
			Debug.Log("OpenIABManager: StoreProduc::type has to be filled.");
			_purchaseCallback(IAPResult.Failed, product, null);
		}
		else if (!product.verified)
		{
			Debug.Log("OpenIABManager: The product " + product.id + " is not found on the native store");
			_purchaseCallback(IAPResult.Failed, product, null);
		}
		else if (product.type.CompareTo("durable") == 0 || product.type.CompareTo("consumable") == 0)
		{
			OpenIAB.purchaseProduct(product.id, string.Empty);
		}
		else
		{
			OpenIAB.purchaseSubscription(product.id, string.Empty);
		}
	}

	public void FinishTransaction(Purchase purchase, StoreProduct purchaseRef)
	{
		OpenIAB.finishTransaction(purchase, purchaseRef);
	}

	public void SetPromotionOrder(List<string> skus)
	{
		OpenIAB.setPromotionOrder(skus);
	}

	public void SetPromotionVisibility(string productID, int visibility)
	{
		OpenIAB.setPromotionVisibility(productID, visibility);
	}

	/// <summary>
	/// Setting this flag releases the coroutines that wait on it.
	/// </summary>
	private void billingSupportedEvent()
	{
		_isBillingSupported = true;
		Debug.Log("OpenIABManager: billingSupportedEvent");
	}

	/// <summary>
	/// _isBillingSupported stays false here, so queued coroutines keep waiting.
	/// </summary>
	private void billingNotSupportedEvent(string error)
	{
		Debug.Log("OpenIABManager: billingNotSupportedEvent: " + error);
		_initCallback(null, error);
	}

	private void queryInventorySucceededEvent(string newInventory)
	{
		Debug.Log("OpenIABManager: queryInventorySucceededEvent with json: " + newInventory);
		_queryInventoryInProgress = false;
		JSON jSON = new JSON(newInventory);
		// Each skuMap entry is a two-element list of [sku, product JSON]. A matching registered
		// product is verified in place from the store data; an unknown sku is only logged.
		if (jSON.fields.ContainsKey("skuMap"))
		{
			foreach (object item in (List<object>)jSON.fields["skuMap"])
			{
				List<object> list = (List<object>)item;
				string skuReceived = list[0].ToString();
				string newJSON = list[1].ToString();
				StoreProduct itemToUpdate = _products.Find((StoreProduct x) => x.id == skuReceived);
				if (itemToUpdate != null)
				{
					Debug.Log("OpenIABManager: item to update : " + itemToUpdate);
					itemToUpdate.Verify(new StoreProduct(newJSON));
					Debug.Log("OpenIABManager: item updated : " + itemToUpdate);
				}
				else
				{
					Debug.Log("OpenIABManager: itemToUpdate is NULL " + skuReceived);
				}
			}
			// The init callback fires once. It is cleared after the first reply that has a skuMap,
			// and _isInitialized is then set.
			if (_initCallback != null)
			{
				_initCallback(_products, null);
			}
			_initCallback = null;
			_isInitialized = true;
		}
		if (!jSON.fields.ContainsKey("purchaseMap"))
		{
			return;
		}
		// In each purchaseMap entry, the second element is text whose JSON object starts at its
		// first "{". Everything before that is cut off, so "x{...}" becomes "{...}". Purchases
		// without a registered product are skipped; the rest are reported as pending and not
		// restored.
		foreach (object item2 in (List<object>)jSON.fields["purchaseMap"])
		{
			List<object> list2 = (List<object>)item2;
			string text = list2[1].ToString();
			text = text.Substring(text.IndexOf("{"));
			Purchase purchase = new Purchase(text);
			StoreProduct purchaseRef = AvailabeProducts.Find((StoreProduct x) => x.id == purchase.Sku);
			if (purchaseRef == null)
			{
				Debug.Log("OpenIABManager: purchaseSucceededEvent error: cannot find product" + purchase.Sku);
				continue;
			}
			if (CoroutineManager.Instance == null)
			{
				Debug.Log("OpenIABManager: queryInventorySucceededEvent CoroutineManager is null");
			}
			Debug.Log("OpenIABManager: _purchaseCallback (IAPResult.Successful, purchaseRef, purchase, false);");
			CoroutineManager.Instance.StartCoroutine(callPurchaseCallbackSucces(purchase, false, true));
		}
	}

	/// <summary>
	/// Waits one frame at a time for billing support and then for initialization. It then repeats
	/// the product lookup on each frame until the sku appears in AvailabeProducts, and only then
	/// calls the purchase callback.
	/// </summary>
	private IEnumerator callPurchaseCallbackSucces(Purchase purchase, bool isRestore, bool isPending)
	{
		if (_purchaseCallback == null)
		{
			Debug.Log("OpenIABManager: _purchaseCallback is null.");
		}
		while (!_isBillingSupported)
		{
			yield return null;
		}
		while (!_isInitialized)
		{
			yield return null;
		}
		StoreProduct purchaseRef = AvailabeProducts.Find((StoreProduct x) => x.id == purchase.Sku);
		while (purchaseRef == null)
		{
			purchaseRef = AvailabeProducts.Find((StoreProduct x) => x.id == purchase.Sku);
			yield return null;
		}
		_purchaseCallback(IAPResult.Successful, purchaseRef, purchase, isRestore, isPending);
	}

	/// <summary>
	/// Clears the in-progress flag so that a later query can start, then reports the error through
	/// the init callback.
	/// </summary>
	private void queryInventoryFailedEvent(string error)
	{
		_queryInventoryInProgress = false;
		Debug.Log("OpenIABManager: queryInventoryFailedEvent: " + error);
		_initCallback(null, error);
	}

	/// <summary>
	/// The purchase is queued only when the product list is empty. If products exist but none
	/// matches, the purchase is logged and dropped.
	/// </summary>
	private void purchaseSucceededEvent(Purchase purchase)
	{
		Debug.Log("OpenIABManager: purchaseSucceededEvent: " + purchase);
		StoreProduct storeProduct = AvailabeProducts.Find((StoreProduct x) => x.id == purchase.Sku);
		if (storeProduct == null)
		{
			if (AvailabeProducts.Count == 0)
			{
				Debug.Log("OpenIABManager: purchaseSucceededEvent: no products registered yet " + purchase.Sku);
				_purchasesWaitingForProductReg.Add(purchase);
			}
			else
			{
				Debug.Log("OpenIABManager: purchaseSucceededEvent error: cannot find product" + purchase.Sku);
			}
		}
		else
		{
			CoroutineManager.Instance.StartCoroutine(callPurchaseCallbackSucces(purchase, false, false));
		}
	}

	/// <summary>
	/// Same routing as purchaseSucceededEvent, but the result is reported with isRestore set and
	/// queuing goes to the restoration list.
	/// </summary>
	private void transactionRestoredEvent(Purchase purchase)
	{
		Debug.Log("OpenIABManager: transactionRestoredEvent: " + purchase);
		StoreProduct storeProduct = AvailabeProducts.Find((StoreProduct x) => x.id == purchase.Sku);
		if (storeProduct == null)
		{
			if (AvailabeProducts.Count == 0)
			{
				Debug.Log("OpenIABManager: transactionRestoredEvent: no products registered yet " + purchase.Sku);
				_restorationsWaitingForProductReg.Add(purchase);
			}
			else
			{
				Debug.Log("OpenIABManager: transactionRestoredEvent error: cannot find product " + purchase.Sku);
			}
		}
		else
		{
			CoroutineManager.Instance.StartCoroutine(callPurchaseCallbackSucces(purchase, true, false));
		}
	}

	private void restoreSucceededEvent(string message)
	{
		Debug.Log("OpenIABManager: restoreSucceededEvent: " + message);
	}

	private void purchaseDefferedEvent(int errorCode, string message)
	{
		Debug.Log("OpenIABManager: purchaseDefferedEvent: " + message);
		_purchaseCallback(IAPResult.Deffered, null, null);
	}

	/// <summary>
	/// Cancellation is recognised only by the exact message "Transaction cancelled"; any other
	/// message is reported as Failed.
	/// </summary>
	private void purchaseFailedEvent(int errorCode, string errorMessage)
	{
		Debug.Log("OpenIABManager: purchaseFailedEvent: " + errorMessage);
		if (errorMessage == "Transaction cancelled")
		{
			_purchaseCallback(IAPResult.Cancelled, null, null);
		}
		else
		{
			_purchaseCallback(IAPResult.Failed, null, null);
		}
	}

	private void consumePurchaseSucceededEvent(Purchase purchase)
	{
		Debug.Log("OpenIABManager: consumePurchaseSucceededEvent: " + purchase);
	}

	private void consumePurchaseFailedEvent(string error)
	{
		Debug.Log("OpenIABManager: consumePurchaseFailedEvent: " + error);
	}

	/// <summary>
	/// Unlike callPurchaseCallbackSucces, this reports at once without waiting for billing or
	/// initialization, and isPending is left false.
	/// </summary>
	private void manageNotYetProcessedPendingPurchase(Purchase purchase, bool restore = false)
	{
		Debug.Log("OpenIABManager: manageNotYetProcessedPendingPurchase: " + purchase + ((!restore) ? string.Empty : " (restore)"));
		StoreProduct storeProduct = AvailabeProducts.Find((StoreProduct x) => x.id == purchase.Sku);
		if (storeProduct == null)
		{
			Debug.Log("OpenIABManager: manageNotYetProcessedPendingPurchase error: cannot find product " + purchase.Sku + ((!restore) ? string.Empty : " (restore)"));
		}
		else if (_purchaseCallback != null)
		{
			_purchaseCallback(IAPResult.Successful, storeProduct, purchase, restore);
		}
		else
		{
			Debug.Log("OpenIABManager: manageNotYetProcessedPendingPurchase: _purchaseCallback is null");
		}
	}
}

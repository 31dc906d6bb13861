/*
 * Connects the SmartIAP store callbacks to app state. Billing and subscription support set flags
 * on AppMaster.Config, and item data is copied into AppMaster.IAPItems. Restores, receipts and
 * item-data failures are handed to AppMaster.FTStore. Failed and cancelled purchases mark the
 * SubscriptionPopup and log an analytics event when that popup is present, while the remaining
 * callbacks only log. Awake keeps one instance alive across scene loads, and OnEnable and
 * OnDisable add and remove every handler on SmartIAPAgent's static events.
 */
using UnityEngine;
using System.Collections.Generic;

public class SmartIAPListener : MonoBehaviour
{
	/// <summary>
	/// Gates the detailed log lines; some handlers also log without checking it.
	/// </summary>
	private bool _debug = true;
	
	/// <summary>
	/// Shared by every SmartIAPListener; the first instance to wake sets it, so later copies
	/// destroy themselves.
	/// </summary>
	private static bool _instanceFound = false;
	
	void Awake () {
		// Only the first instance gets past here; it sets the flag, survives scene loads and
		// creates the SmartIAP instance.
		if (_instanceFound) {
			Destroy(gameObject);
			return;
		}

		_instanceFound = true;

		DontDestroyOnLoad(this);

		/*
			Instantialize SmartIAP object
		*/
		SmartIAP.Instance();
	}
	
	/// <summary>
	/// Removing these in OnDisable keeps the static events from calling a disabled or destroyed
	/// listener and avoids double subscription after re-enabling.
	/// </summary>
	void OnEnable () {
		/*
			Add event handlers
		*/
		SmartIAPAgent.OnBillingSupported += OnBillingSupported;
		SmartIAPAgent.OnSubscriptionSupported += OnSubscriptionSupported;
		SmartIAPAgent.OnItemDataReady += OnItemDataReady;
		SmartIAPAgent.OnItemDataFailed += OnItemDataFailed;
		SmartIAPAgent.OnOwnedItemReported += OnOwnedItemReported;
		SmartIAPAgent.OnPurchaseCompleted += OnPurchaseCompleted;
		SmartIAPAgent.OnPurchaseFailed += OnPurchaseFailed;
		SmartIAPAgent.OnPurchaseCancelled += OnPurchaseCancelled;
		SmartIAPAgent.OnItemAlreadyOwned += OnItemAlreadyOwned;
		SmartIAPAgent.OnPurchaseCancelledByStore += OnPurchaseCancelledByStore;
		SmartIAPAgent.OnReceiptPosted += OnReceiptPosted;
		SmartIAPAgent.OnFailedToPostReceipt += OnFailedToPostReceipt;
		SmartIAPAgent.OnStoreDetected += OnStoreDetected;
		SmartIAPAgent.OnCompletedTransactionsRestored += OnCompletedTransactionsRestored;
		SmartIAPAgent.OnCompletedTransactionsFailedToRestore += OnCompletedTransactionsFailedToRestore;
	}
	
	void OnDisable () {
		/*
			Remove event handlers
		*/
		SmartIAPAgent.OnBillingSupported -= OnBillingSupported;
		SmartIAPAgent.OnSubscriptionSupported -= OnSubscriptionSupported;
		SmartIAPAgent.OnItemDataReady -= OnItemDataReady;
		SmartIAPAgent.OnItemDataFailed -= OnItemDataFailed;
		SmartIAPAgent.OnOwnedItemReported -= OnOwnedItemReported;
		SmartIAPAgent.OnPurchaseCompleted -= OnPurchaseCompleted;
		SmartIAPAgent.OnPurchaseFailed -= OnPurchaseFailed;
		SmartIAPAgent.OnPurchaseCancelled -= OnPurchaseCancelled;
		SmartIAPAgent.OnItemAlreadyOwned -= OnItemAlreadyOwned;
		SmartIAPAgent.OnPurchaseCancelledByStore -= OnPurchaseCancelledByStore;
		SmartIAPAgent.OnReceiptPosted -= OnReceiptPosted;
		SmartIAPAgent.OnFailedToPostReceipt -= OnFailedToPostReceipt;
		SmartIAPAgent.OnStoreDetected -= OnStoreDetected;
		SmartIAPAgent.OnCompletedTransactionsRestored -= OnCompletedTransactionsRestored;
		SmartIAPAgent.OnCompletedTransactionsFailedToRestore -= OnCompletedTransactionsFailedToRestore;
	}
	
	void OnBillingSupported ( bool supported, string response ) {
		if (_debug) Debug.Log(GetType().ToString ()+" - OnBillingSupported: supported -> "+supported+", response -> "+response);
        // No billing means FreeMode. StoreDataReceived is set either way, and it is the flag
        // OnItemDataReady waits for.
        AppMaster.Config.FreeMode = !supported;
        AppMaster.Config.StoreDataReceived = true;
	}

	void OnSubscriptionSupported ( bool supported, string response ) {
		if (_debug) Debug.Log(GetType().ToString ()+" - OnSubscriptionSupported: supported -> "+supported+", response -> "+response);
        AppMaster.Config.SubscriptionSupported = supported;
	}
	
	void OnStoreDetected ( SmartIAPStoreType store ) {
		if (_debug) Debug.Log(GetType().ToString ()+" - OnStoreDetected Fired. Detected Store -> "+store);
	}
	
	void OnItemDataReady () {
        if (_debug) Debug.Log(GetType().ToString ()+" - OnItemDataReady() Fired.");
        Debug.Log("STORE DATA RECEIVED: " + AppMaster.Config.StoreDataReceived);
            // Item data is only copied once OnBillingSupported has run; before that this callback
            // changes nothing.
            if (AppMaster.Config.StoreDataReceived == true) {
                // Names come from the app's own "iaps" list, not from the store. Removing an
                // existing entry first lets Add replace it instead of throwing on a duplicate key.
                foreach (string name in AppMaster.Config.IapsData["iaps"].Keys) {
                    if (AppMaster.IAPItems.ContainsKey(name))
                        AppMaster.IAPItems.Remove(name);
                    AppMaster.IAPItems.Add(name, SmartIAP.Instance().GetItemInfo(name));
                    Debug.Log("=========== " + name + " ============");
                    // GetItemInfo is called a second time here only to log the same item.
                    Debug.Log(SmartIAP.Instance().GetItemInfo(name));
                }
            }
	}
	
	void OnItemDataFailed ( string err ) {
		if (_debug) Debug.Log(GetType().ToString ()+" - OnItemDataFailed Fired. Err -> "+err);
        AppMaster.FTStore.OnItemDataFailedActions();
	}
	
	void OnOwnedItemReported ( string sku ) {
		Debug.Log ("=== Restoring " + sku + " ===");
        // Each owned sku the store reports is restored through FTStore, one callback per sku.
        AppMaster.FTStore.RestorePurchase(sku);
             if (_debug) Debug.Log(GetType().ToString ()+" - AppMaster.FTStore.RestorePurchase("+sku+") Fired.");
	}
	
	void OnPurchaseCompleted ( SmartIAPReceipt receipt ) {
		if (_debug) Debug.Log(GetType().ToString ()+" - OnPurchaseCompleted Fired.\n"+
			"{\n"+
			"  sku -> "+receipt.sku+", \n"+
			"  purchaseTime -> "+receipt.purchaseTime+", \n"+
			"  orderId -> "+receipt.orderId+", \n"+
			"  purchaseToken -> "+receipt.purchaseToken+", \n"+
			"  purchaseState -> "+receipt.purchaseState+", \n"+
			"  packageName -> "+receipt.packageName+", \n"+
			"  originalJson -> "+receipt.originalJson+", \n"+
			"  developerPayload -> "+receipt.developerPayload+", \n"+
			"  data -> "+receipt.data+"\n"+
			"}\n");
        // Forwarded whether or not _debug is on.
        AppMaster.FTStore.OnReceiptReceived(receipt);
	}

	void OnPurchaseFailed ( string sku, string err ) {
		if (_debug) Debug.Log(GetType().ToString ()+" - OnPurchaseFailed Fired. sku -> "+sku+", err -> "+err);
		// GameObject.Find returns null when no active object has that name, so nothing is logged
		// or shown without the popup. The sku sent to analytics comes from the popup, not from
		// this callback's sku argument.
		if (GameObject.Find("SubscriptionPopup") != null)
				{
			var param = new Dictionary<string, string> { { "Sku", GameObject.Find("SubscriptionPopup").GetComponent<SubscriptionPopup>().GetPurchasedItemSimpleSku() } };
			FTUtilites.LogAnalyticsEvent("PurchaseFailed", param);
			GameObject.Find("SubscriptionPopup").GetComponent<SubscriptionPopup>().SetErrorActive(true);
				}
	}

	void OnPurchaseCancelled ( string sku ) {
        if (_debug) Debug.Log(GetType().ToString ()+" - OnPurchaseCancelled Fired. sku -> "+sku);
		 // Same pattern as OnPurchaseFailed, with the "PurchaseCanceled" event and the cancel
		 // view.
		 if (GameObject.Find("SubscriptionPopup") != null)
		 {
			var param = new Dictionary<string, string> { { "Sku", GameObject.Find("SubscriptionPopup").GetComponent<SubscriptionPopup>().GetPurchasedItemSimpleSku() } };
			FTUtilites.LogAnalyticsEvent("PurchaseCanceled", param);
			GameObject.Find("SubscriptionPopup").GetComponent<SubscriptionPopup>().SetCancelActive(true);
		 }
	}
	
	/// <summary>
	/// This and the remaining handlers only log: an already-owned item, a store cancellation,
	/// receipt posting and restore results change no state here.
	/// </summary>
	void OnItemAlreadyOwned ( string sku ) {
		if (_debug) Debug.Log(GetType().ToString ()+" - OnItemAlreadyOwned("+sku+") Fired.");
	}
	
	void OnPurchaseCancelledByStore ( string sku ) {
		if (_debug) Debug.Log(GetType().ToString ()+" - OnPurchaseCancelledByStore: sku -> "+sku);
	}
	
	void OnReceiptPosted ( string response ) {
		if (_debug) Debug.Log(GetType().ToString ()+" - OnReceiptPosted Fired. Server Response: "+response);
	}
	
	void OnFailedToPostReceipt ( string err ) {
		if (_debug) Debug.Log(GetType().ToString ()+" - OnFailedToPostReceipt Fired. Err: "+err);
	}

	void OnCompletedTransactionsRestored (){
		Debug.Log ("=== Purchases Restored ===");
		if (_debug) Debug.Log(GetType().ToString ()+" - OnCompletedTransactionsRestored() Fired.");
	}
	
	void OnCompletedTransactionsFailedToRestore ( string err ) {
		if (_debug) Debug.Log(GetType().ToString ()+" - OnCompletedTransactionsFailedToRestore Fired. err -> "+err);
	}
}

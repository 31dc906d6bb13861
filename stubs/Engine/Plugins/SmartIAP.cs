// Stand-in for the SmartIAP billing plugin: billing and subscriptions are supported, every sku
// passed to Initialize has item data, nothing is owned, purchases answer unpaid and restore finds
// nothing. Only a test may complete a purchase, through SmartIAP.CompletePurchaseForTest.
using System;
using System.Collections.Generic;
using UnityEngine;

public enum SmartIAPStoreSelection {
	GooglePlay,
	Amazon,
	Samsung,
	AutoDetect
}

public enum SmartIAPStoreType {
	GooglePlay,
	Amazon,
	Samsung,
	Unknown
}

public class SmartIAPItem {
	public string sku;
	public string price;
	public string currency;

	public override string ToString () {
		return sku + " " + price + " " + currency;
	}
}

public class SmartIAPReceipt {
	public string sku;
	public long purchaseTime;
	public string orderId;
	public string purchaseToken;
	public int purchaseState;
	public string packageName;
	public string originalJson;
	public string developerPayload;
	public string data;
}

public class SmartIAP {
	private static SmartIAP _instance;

	private Dictionary<string, SmartIAPItem> items = new Dictionary<string, SmartIAPItem>();

	public static SmartIAP Instance () {
		if (_instance == null)
			_instance = new SmartIAP();
		return _instance;
	}

	/// <summary>
	/// Makes an item for every sku given, then reports billing supported, subscriptions supported
	/// and item data ready. The flags, the Samsung group id and the last string are ignored.
	/// </summary>
	public void Initialize (SmartIAPStoreSelection store, string googlePlayPublicKey, string samsungItemGroupId,
			bool flagA, bool flagB, string[] consumableSkus, string[] nonconsumableSkus, string[] subscriptionSkus,
			string[] samsungSkusMap, bool flagC, bool flagD, string extra) {
		Debug.Log("[SmartIAP] Initialize " + store);
		items.Clear();
		AddItems(consumableSkus);
		AddItems(nonconsumableSkus);
		AddItems(subscriptionSkus);
		SmartIAPAgent.RaiseBillingSupported(true, "");
		SmartIAPAgent.RaiseSubscriptionSupported(true, "");
		SmartIAPAgent.RaiseItemDataReady();
	}

	private void AddItems (string[] skus) {
		if (skus == null)
			return;
		foreach (string sku in skus) {
			items[sku] = new SmartIAPItem { sku = sku, price = "4.99", currency = "USD" };
		}
	}

	public SmartIAPItem GetItemInfo (string sku) {
		SmartIAPItem item;
		if (sku != null && items.TryGetValue(sku, out item))
			return item;
		return null;
	}

	/// <summary>
	/// Nothing is ever paid: a known sku is cancelled, an unknown one fails.
	/// </summary>
	public void Purchase (string sku) {
		if (GetItemInfo(sku) == null) {
			Debug.Log("[SmartIAP] Purchase " + sku + ": unknown sku, failed");
			SmartIAPAgent.RaisePurchaseFailed(sku, "not paid");
		} else {
			Debug.Log("[SmartIAP] Purchase " + sku + ": unpaid, cancelled");
			SmartIAPAgent.RaisePurchaseCancelled(sku);
		}
	}

	public void RestoreCompletedTransactions () {
		Debug.Log("[SmartIAP] RestoreCompletedTransactions: nothing found");
		SmartIAPAgent.RaiseCompletedTransactionsRestored();
	}

	/// <summary>
	/// Test-only: only tests call this, to make a purchase complete with the given receipt.
	/// The game's scripts never call it.
	/// </summary>
	public static void CompletePurchaseForTest (SmartIAPReceipt receipt) {
		Debug.Log("[SmartIAP] CompletePurchaseForTest " + (receipt != null ? receipt.sku : "null"));
		SmartIAPAgent.RaisePurchaseCompleted(receipt);
	}
}

/// <summary>
/// The component on the IAP agent prefab; its static events carry the store's answers.
/// </summary>
public class SmartIAPAgent : MonoBehaviour {
	public string googlePlayPublicKey;
	public string[] consumableProductSkus;
	public string[] nonconsumableProductSkus;
	public string[] subscriptionProductSkus;
	public string[] samsungSkusMap;

	// The stand-in never raises some of these; the game's scripts still subscribe to them all.
#pragma warning disable CS0067
	public static event Action<bool, string> OnBillingSupported;
	public static event Action<bool, string> OnSubscriptionSupported;
	public static event Action OnItemDataReady;
	public static event Action<string> OnItemDataFailed;
	public static event Action<string> OnOwnedItemReported;
	public static event Action<SmartIAPReceipt> OnPurchaseCompleted;
	public static event Action<string, string> OnPurchaseFailed;
	public static event Action<string> OnPurchaseCancelled;
	public static event Action<string> OnItemAlreadyOwned;
	public static event Action<string> OnPurchaseCancelledByStore;
	public static event Action<string> OnReceiptPosted;
	public static event Action<string> OnFailedToPostReceipt;
	public static event Action<SmartIAPStoreType> OnStoreDetected;
	public static event Action OnCompletedTransactionsRestored;
	public static event Action<string> OnCompletedTransactionsFailedToRestore;
#pragma warning restore CS0067

	internal static void RaiseBillingSupported (bool supported, string response) {
		OnBillingSupported?.Invoke(supported, response);
	}

	internal static void RaiseSubscriptionSupported (bool supported, string response) {
		OnSubscriptionSupported?.Invoke(supported, response);
	}

	internal static void RaiseItemDataReady () {
		OnItemDataReady?.Invoke();
	}

	internal static void RaisePurchaseCompleted (SmartIAPReceipt receipt) {
		OnPurchaseCompleted?.Invoke(receipt);
	}

	internal static void RaisePurchaseFailed (string sku, string err) {
		OnPurchaseFailed?.Invoke(sku, err);
	}

	internal static void RaisePurchaseCancelled (string sku) {
		OnPurchaseCancelled?.Invoke(sku);
	}

	internal static void RaiseCompletedTransactionsRestored () {
		OnCompletedTransactionsRestored?.Invoke();
	}
}

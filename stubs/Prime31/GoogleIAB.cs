// Stand-in for Prime31's Google IAB plugin: no store here, so billing answers unpaid; events come from the manager on a later frame.
using System;
using System.Collections.Generic;
using UnityEngine;

public class GooglePurchase
{
	public string orderId, productId, originalJson, signature;
}

public class GoogleSkuInfo
{
	public string productId, price, priceCurrencyCode;
	public long priceAmountMicros;
}

public static class GoogleIAB
{
	// For tests only: a test sets this to make purchases succeed. Nothing else sets it.
	public static bool testPurchaseSucceeds;
	static List<GooglePurchase> owned = new List<GooglePurchase>();
	static int orders;

	public static void init(string publicKey)
	{
		GoogleIABManager.Raise(() => GoogleIABManager.billingSupportedEvent?.Invoke());
	}

	public static void queryInventory(string[] skus)
	{
		List<GooglePurchase> p = new List<GooglePurchase>(owned);
		GoogleIABManager.Raise(() => GoogleIABManager.queryInventorySucceededEvent?.Invoke(p, new List<GoogleSkuInfo>()));
	}

	public static void purchaseProduct(string sku)
	{
		if (!testPurchaseSucceeds) {
			GoogleIABManager.Raise(() => GoogleIABManager.purchaseFailedEvent?.Invoke("Billing unavailable: no store on this device", 3));
			return;
		}
		string id = "TEST." + ++orders;
		GooglePurchase p = new GooglePurchase { orderId = id, productId = sku, signature = string.Empty,
			originalJson = "{\"orderId\":\"" + id + "\",\"productId\":\"" + sku + "\",\"purchaseState\":0}" };
		owned.Add(p);
		GoogleIABManager.Raise(() => GoogleIABManager.purchaseSucceededEvent?.Invoke(p));
	}

	public static void consumeProduct(string sku)
	{
		GooglePurchase p = owned.Find(x => x.productId == sku);
		if (p == null) {
			GoogleIABManager.Raise(() => GoogleIABManager.consumePurchaseFailedEvent?.Invoke("Item not owned: " + sku));
			return;
		}
		owned.Remove(p);
		GoogleIABManager.Raise(() => GoogleIABManager.consumePurchaseSucceededEvent?.Invoke(p));
	}
}

public class GoogleIABManager : MonoBehaviour
{
	public static Action billingSupportedEvent;
	public static Action<string> billingNotSupportedEvent, queryInventoryFailedEvent, consumePurchaseFailedEvent;
	public static Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
	public static Action<string, string> purchaseCompleteAwaitingVerificationEvent;
	public static Action<GooglePurchase> purchaseSucceededEvent, consumePurchaseSucceededEvent;
	public static Action<string, int> purchaseFailedEvent;
	static GoogleIABManager manager;
	static List<Action> pending = new List<Action>();

	internal static void Raise(Action a)
	{
		if (manager == null) {
			pending.Clear();
			manager = new GameObject("GoogleIABManager").AddComponent<GoogleIABManager>();
			DontDestroyOnLoad(manager.gameObject);
		}
		pending.Add(a);
	}

	void Update()
	{
		Action[] now = pending.ToArray();
		pending.Clear();
		foreach (Action a in now) a();
	}
}

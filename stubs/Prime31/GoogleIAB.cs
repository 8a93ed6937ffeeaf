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
	static List<GooglePurchase> owned = new List<GooglePurchase>(), completed = new List<GooglePurchase>();
	static int orders;

	// The store's record of the orders it completed (the game server stand-in checks a receipt against it).
	public static bool Completed(string orderId, string productId)
	{
		return completed.Exists(p => p.orderId == orderId && p.productId == productId);
	}

	public static bool Promo(string orderId) { return orderId.StartsWith("PROMO."); }

	// For tests only: a promo code redeemed in the store's own app: the product is owned, its order completed as a promo.
	public static void testRedeemPromoCode(string sku)
	{
		string id = "PROMO." + ++orders;
		GooglePurchase p = new GooglePurchase { orderId = id, productId = sku, signature = string.Empty,
			originalJson = "{\"orderId\":\"" + id + "\",\"productId\":\"" + sku + "\",\"purchaseState\":0}" };
		owned.Add(p);
		completed.Add(p);
	}

	public static void init(string publicKey)
	{
		GoogleIABManager.Raise(() => GoogleIABManager.billingSupportedEvent?.Invoke());
	}

	// The store's catalogue: each pack's price in US dollars (micros), by the size in its product id.
	static readonly Dictionary<string, long> prices = new Dictionary<string, long> {
		{ "starter", 990000 }, { "xsmall", 4990000 }, { "small", 9990000 }, { "medium", 19990000 }, { "large", 49990000 }, { "xlarge", 99990000 }, { "vipdecorationpromo", 990000 } };

	// The purchases owned, and the details of the products asked for that the catalogue has.
	public static void queryInventory(string[] skus)
	{
		List<GooglePurchase> p = new List<GooglePurchase>(owned);
		List<GoogleSkuInfo> details = new List<GoogleSkuInfo>();
		foreach (string sku in skus) {
			string[] parts = sku.Split('.');
			if (parts.Length > 1 && prices.TryGetValue(parts[parts.Length - 2], out long micros))
				details.Add(new GoogleSkuInfo { productId = sku, priceAmountMicros = micros, priceCurrencyCode = "USD", price = "$" + (micros / 1000000.0).ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) });
		}
		GoogleIABManager.Raise(() => GoogleIABManager.queryInventorySucceededEvent?.Invoke(p, details));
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
		completed.Add(p);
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

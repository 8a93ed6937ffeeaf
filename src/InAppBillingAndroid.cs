/*
 * Sets up Android in-app purchases through GoogleIAB for one of two product sets chosen by market,
 * then runs a cycle of inventory query, server report and consume. Init picks KEY and the seven
 * IDs in strGems; on Android, InitAndroid starts billing and subscribes static handlers to
 * GoogleIABManager events. A purchase that succeeds goes to SFSConnector.Self.Purchase and is then
 * consumed. Whether the consume succeeds or fails, inventory is queried again. If a query returns
 * purchases while Global.isPurchasing and isConsuming are both false, the first purchase is
 * replayed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class InAppBillingAndroid : MonoBehaviour {
	public static string[] strGems;
	public static string KEY;
	public static List<GoogleSkuInfo> inAppGemData = new List<GoogleSkuInfo>();
	public static List<GooglePurchase> purchaseHistory = new List<GooglePurchase>();
	public static bool shouldShowErrorMessage = true;
	public static Hashtable listInAppBilling = new Hashtable();
	
	public static bool isConsuming = false;
	
	public static void Init()
	{
		// Market "en" selects the .us IDs and the EN key; any other value selects the .ar set.
		if(ServerConfig.Instance.GetMarket() == "en")
		{
			KEY = "YOUR_GOOGLE_PLAY_LICENSE_KEY_EN";
			strGems = new string[7]{"ba.lum.tribalrivals.pearls.xsmall.us", "ba.lum.tribalrivals.pearls.small.us",
				"ba.lum.tribalrivals.pearls.medium.us", "ba.lum.tribalrivals.pearls.large.us",
				"ba.lum.tribalrivals.pearls.xlarge.us", "ba.lum.tribalrivals.pearls.starter.us","ba.lum.tribalrivals.pearls.vipdecorationpromo.us"};
		}
		else
		{
			KEY = "YOUR_GOOGLE_PLAY_LICENSE_KEY_AR";
			strGems = new string[7]{"ba.lum.tribalrivals.pearls.xsmall.ar", "ba.lum.tribalrivals.pearls.small.ar", 
				"ba.lum.tribalrivals.pearls.medium.ar", "ba.lum.tribalrivals.pearls.large.ar", 
				"ba.lum.tribalrivals.pearls.xlarge.ar", "ba.lum.tribalrivals.pearls.starter.ar","ba.lum.tribalrivals.pearls.vipdecorationpromo.ar"};
		}
		// On other platforms only KEY and strGems are set and no handlers are attached, so billing
		// results are not handled here.
		if( Application.platform == RuntimePlatform.Android)
		{
			InitAndroid();
		}
	}
	
	/// <summary>
	/// Init must run first, or strGems is null; results arrive in queryInventorySucceededEvent or
	/// queryInventoryFailedEvent.
	/// </summary>
	public static void RequestProductsInfo()
	{
		GoogleIAB.queryInventory(strGems);
	}
	
	static void InitAndroid()
	{
		inAppGemData.Clear();
		// Handlers are added with +=, once per InitAndroid call, and OnDestroy removes one
		// subscription of each.
		GoogleIAB.init(KEY);
		isConsuming = false;
		
		GoogleIABManager.billingSupportedEvent += billingSupportedEvent;
		GoogleIABManager.billingNotSupportedEvent += billingNotSupportedEvent;
		GoogleIABManager.queryInventorySucceededEvent += queryInventorySucceededEvent;
		GoogleIABManager.queryInventoryFailedEvent += queryInventoryFailedEvent;
		GoogleIABManager.purchaseCompleteAwaitingVerificationEvent += purchaseCompleteAwaitingVerificationEvent;
		GoogleIABManager.purchaseSucceededEvent += purchaseSucceededEvent;
		GoogleIABManager.purchaseFailedEvent += purchaseFailedEvent;
		GoogleIABManager.consumePurchaseSucceededEvent += consumePurchaseSucceededEvent;
		GoogleIABManager.consumePurchaseFailedEvent += consumePurchaseFailedEvent;
	}
	
	void OnDestroy()
	{
		// Remove all event handlers
		GoogleIABManager.billingSupportedEvent -= billingSupportedEvent;
		GoogleIABManager.billingNotSupportedEvent -= billingNotSupportedEvent;
		GoogleIABManager.queryInventorySucceededEvent -= queryInventorySucceededEvent;
		GoogleIABManager.queryInventoryFailedEvent -= queryInventoryFailedEvent;
		GoogleIABManager.purchaseCompleteAwaitingVerificationEvent -= purchaseCompleteAwaitingVerificationEvent;
		GoogleIABManager.purchaseSucceededEvent -= purchaseSucceededEvent;
		GoogleIABManager.purchaseFailedEvent -= purchaseFailedEvent;
		GoogleIABManager.consumePurchaseSucceededEvent -= consumePurchaseSucceededEvent;
		GoogleIABManager.consumePurchaseFailedEvent -= consumePurchaseFailedEvent;
	}
	
	public static void purchaseProduct(string productIdentifier)
	{
		GoogleIAB.purchaseProduct(productIdentifier);
		// While this flag is true, an inventory answer does not replay pending purchases.
		Global.isPurchasing = true;
	}
	
	public static void consumeProduct(string productIdentifier)
	{
		// The flag is set before the request, so an inventory answer that arrives mid-consume does
		// not replay the same purchase.
		isConsuming = true;
		GoogleIAB.consumeProduct(productIdentifier);
	}
	
	static void billingSupportedEvent()
	{
	}
	
	static void billingNotSupportedEvent( string error )
	{
	}
	
	static void queryInventorySucceededEvent( List<GooglePurchase> purchases, List<GoogleSkuInfo> skus )
	{
		inAppGemData = skus;
		purchaseHistory = purchases;
		Global.isInappBillingAvailable = true;
		
		//purchases pending when has no purchase success
		
		if(purchaseHistory.Count > 0 && !Global.isPurchasing && !isConsuming)
		{
			Debug.Log("========purchaseHistory==========" + purchaseHistory[0].productId);
			purchaseSucceededEvent(purchaseHistory[0]);
		}
		
		//Save device info and currency to server
		if(inAppGemData.Count > 0)
		{
			// The currency comes from the first SKU only. A null code is sent as "UNKNOWN", and an
			// empty list sends nothing.
			if(inAppGemData[0].priceCurrencyCode != null)
			{	SFSConnector.Self.SaveDeviceInfoAndCurrency(inAppGemData[0].priceCurrencyCode);
			}else
			{
				SFSConnector.Self.SaveDeviceInfoAndCurrency("UNKNOWN");
			}
		}
		
	}
	
	static void queryInventoryFailedEvent( string error )
	{
		
	}
	
	static void purchaseCompleteAwaitingVerificationEvent(string purchaseData, string signature)
	{
		Global.isPurchasing = false;
		UIShopTreasure.StopPurchaseGemAction();
	}
	
	static void purchaseSucceededEvent( GooglePurchase purchase )
	{
		Global.isPurchasing = false;
		
		// The server report comes before the consume, and consumeProduct sets isConsuming.
		SFSConnector.Self.Purchase(purchase);
		
		consumeProduct(purchase.productId);
		
	}
	
	static void purchaseFailedEvent( string error, int response)
	{
		Global.isPurchasing = false;
		UIShopTreasure.StopPurchaseGemAction();
		
		// Only response 7 shows the red FlyText_PurchaseGemIsPending text; any other code just
		// resets the flags.
		if (response == 7)
		{	HUDRoot.Instance.AddFlyText(Vector3.zero, Localization.instance.Get("FlyText_PurchaseGemIsPending"), Color.red, 2.0f, 2.0f,false,1f,0f,0.5f,0.0f);
		}
		
	}
	
	static void consumePurchaseSucceededEvent( GooglePurchase purchase )
	{
		isConsuming = false;
		Global.isPurchasing = false;
		UIShopTreasure.StopPurchaseGemAction();
		
		// Querying again restarts the replay check in queryInventorySucceededEvent for any
		// purchase still returned.
		RequestProductsInfo();
	}
	
	static void consumePurchaseFailedEvent( string error )
	{
		isConsuming = false;
		Global.isPurchasing = false;
		UIShopTreasure.StopPurchaseGemAction();
		RequestProductsInfo();
	}

	/// <summary>
	/// Returns the first SKU whose productId matches, or null when there is none, including before
	/// any query has succeeded.
	/// </summary>
	public static GoogleSkuInfo Find(string productId)
	{
		foreach (GoogleSkuInfo skuInfo in inAppGemData)
		{
			if (skuInfo.productId == productId)
			{
				return skuInfo;
			}
		}
		
		return null;
	}
	
	/// <summary>
	/// The same search returns a position, or -1 when absent, so callers must check the result
	/// before indexing inAppGemData.
	/// </summary>
	public static int FindIndex(string productId)
	{
		for (int i = 0; i < inAppGemData.Count; i++)
		{
			if (inAppGemData[i].productId == productId)
			{
				return i;
			}
		}
		return -1;
	}
}

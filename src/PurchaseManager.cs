/*
 * Keeps a list of pending purchase transactions as a JSON array that is loaded from a text file
 * and written back after every change, so they can be sent to the server again. Init must run
 * first to fill the array. Add and Remove keep entries unique by originalJson.orderId, and Check
 * resends the first entry while its conditions hold.
 */
using UnityEngine;
using Boomlagoon.JSON;
using System.Collections.Generic;

public class PurchaseManager
{
	private static JSONArray purchases;
	private static JSONObject obj;
	private static JSONObject pi;
	private static string PURCHASE_FILE = "purchases";
	
	public static void Init ()
	{
		string purchase = TextFileManager.LoadFromFile(PURCHASE_FILE);
		// An empty file or one that fails to parse both start an empty list and write it back at
		// once, so the next load finds a valid array.
		if (purchase != string.Empty) {
			try {
				purchases = JSONArray.Parse (purchase);
			} catch {
				purchases = new JSONArray ();
				Save();
			}
		} else {
			purchases = new JSONArray();
			Save();
		}
	}

	public static void Check ()
	{
		if (Global.isOnGameScreen && Global.isScreenLoaded && purchases.Length > 0) {
			Utils.Log ("PurchaseManager:Check:" + purchases.Length);
			// you can't charge something while purchasing gems or gold with iap
			if(InAppBillingAndroid.inAppGemData.Count > 0 && ! Global.openingShopOrCampaign){
				// Only the first pending entry is resent on each call. It stays in the list until
				// Remove is called with a transaction that has the same orderId.
				SFSConnector.Self.PurchaseAgain(purchases[0].Obj.ToString());
			}
		}
	}

	public static void Add(string transaction)
	{
		obj = JSONObject.Parse(transaction);
		int index = IndexOf(obj);
		if( index == -1 ) {
			purchases.Add(obj);
			Save ();
		}
	}

	public static void Remove(string transaction)
	{
		obj = JSONObject.Parse(transaction);
		int index = IndexOf(obj);
		if( index != -1 ) {
			purchases.Remove(index);
			Save();
			Debug.Log ("Removed " + transaction);
		}
	}

	private static int IndexOf(JSONObject transaction)
	{
		JSONObject o = new JSONObject ();
		JSONObject tr = new JSONObject();
		
		for (int i=0; i<purchases.Length; i++) {
			pi = purchases[i].Obj;
			o = pi.GetObject("originalJson");
			tr = transaction.GetObject("originalJson");

			// Entries are matched only by the orderId inside originalJson. Both the stored entry
			// and the argument need an originalJson object.
			if(o.GetString("orderId") == tr.GetString("orderId")){
				return i;
			}
		}			   
		return -1;
	}

	public static void Save()
	{
		if(purchases == null) {
			purchases = new JSONArray();
		}
		TextFileManager.SaveToFile(PURCHASE_FILE, purchases.ToString(), false);
	}
}

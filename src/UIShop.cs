/*
 * Init wires the shop popup's close and category buttons to this component and hides the popup
 * until Open shows it with the player's resources, the sale tag and the new buildings count. A
 * category tap spawns its tab from the pool and keeps it in a field; later taps reuse it while the
 * field holds it. Destroy tears down every tab held and gives the popup back to the pool. The
 * static half prices buildings, resources and waiting time, and PurchaseItem turns a shop card
 * into a moving building handed to ObjectManager.
 */
using Boomlagoon.JSON;
using UnityEngine;

// The main shop (a component of UIManager): its categories open the shop tabs, and its statics price resources and time in gems and start the purchase of a building.
public class UIShop : MonoBehaviour
{
	public static int totalNewBuildingsNum;
	public static bool showingDarkWaterResource;

	public GameObject shopPopup;
	public UIShopArmy uiShopArmy;
	public UIShopBuilder uiShopBuilder;
	public UIShopDecorations uiShopDecorations;
	public UIShopDefenses uiShopDefenses;
	public UIShopResources uiShopResources;
	public UIShopShield uiShopShield;
	public UIShopTreasure uiShopTreasure;

	/// <summary>
	/// These are the child names under Categories that Init wires, and each name also goes to
	/// OpenCategory as the button's parameter.
	/// </summary>
	static readonly string[] CATEGORIES = { "Treasure", "Resources", "Decorations", "Army", "Defenses", "Shield" };

	public void Init (GameObject popup)
	{
		shopPopup = popup;
		Transform t = popup.transform.Find ("UICamera/Anchor/Panel/TopPanel/BtnClose/Btn");
		if (t != null) Wire (t, "HidePopup", null);
		foreach (string category in CATEGORIES) {
			t = popup.transform.Find ("Anchor/Container/Categories/" + category);
			if (t != null) Wire (t, "OpenCategory", category);
		}
		NGUITools.SetActive (shopPopup, false);
	}

	void Wire (Transform t, string function, string category)
	{
		UIButtonMessage btn = t.GetComponent<UIButtonMessage> ();
		if (btn == null) return;
		btn.target = gameObject;
		btn.functionName = function;
		// The close button gets a null category, which HidePopup does not read.
		btn.inputParams = new object[] { category };
	}

	public void Open ()
	{
		Global.openingPopup = true;
		UIManager.Instance.isShopOpening = true;
		UIManager.Instance.DisableUI ();
		NGUITools.SetActive (shopPopup, true);
		DisplayUserInfo (shopPopup.transform);
		DisplayGemSaleTag (Global.isGemOnSale);
		Transform notice = shopPopup.transform.Find ("Anchor/Container/Categories/NewBuildings/Label");
		if (notice != null) notice.GetComponent<UILabel> ().text = totalNewBuildingsNum.ToString ();
	}

	void HidePopup () { UIManager.Instance.HidePopup (); }

	// Spawns the tab of the category beside the shop and shows it in the shop's place.
	void OpenCategory (UIButtonMessage button)
	{
		string category = (string)button.inputParams [0];
		if (category == "Treasure") {
			// A tab already held in its field is reused; only the first tap spawns one.
			if (uiShopTreasure == null) uiShopTreasure = Tab<UIShopTreasure> ("UIShopTreasure");
			uiShopTreasure.Open (false);
		} else if (category == "Decorations") {
			// Decoration data is prepared on every open, before the tab is first built.
			BuildingReference.InitShopDecor ();
			if (uiShopDecorations == null) uiShopDecorations = Tab<UIShopDecorations> ("UIShopDecorations");
			uiShopDecorations.Open (false);
		} else if (category == "Shield") {
			if (uiShopShield == null) uiShopShield = Tab<UIShopShield> ("UIShopShield");
			uiShopShield.Open (false);
		} else if (category == "Army") {
			if (uiShopArmy == null) uiShopArmy = Tab<UIShopArmy> ("UIShopArmy");
			uiShopArmy.Open (false);
		} else if (category == "Defenses") {
			if (uiShopDefenses == null) uiShopDefenses = Tab<UIShopDefenses> ("UIShopDefenses");
			uiShopDefenses.Open (false);
		} else {
			if (uiShopResources == null) uiShopResources = Tab<UIShopResources> ("UIShopResources");
			uiShopResources.Open (false);
		}
	}

	T Tab<T> (string prefab) where T : Shop
	{
		Transform tab = MyPoolManager.Spawn (prefab, false);
		NGUITools.AddChildNoInstantiate (UIManager.Instance.uiPanel, tab.gameObject, false);
		tab.name = prefab;
		T shop = tab.GetComponent<T> ();
		// Init runs on every spawn, but OpenCategory calls Tab only when the tab's field is empty.
		shop.Init (tab.gameObject);
		return shop;
	}

	public void DisplayGemSaleTag (bool show)
	{
		Transform tag = shopPopup != null ? shopPopup.transform.Find ("Anchor/Container/Categories/Treasure/SaleTag") : null;
		if (tag != null) NGUITools.SetActive (tag.gameObject, show);
	}

	public void Destroy ()
	{
		// Null entries are skipped, so tabs that were never opened need no teardown.
		foreach (Shop tab in new Shop[] { uiShopArmy, uiShopBuilder, uiShopDecorations, uiShopDefenses, uiShopResources, uiShopShield, uiShopTreasure })
			if (tab != null) tab.Destroy ();
		if (shopPopup != null) MyPoolManager.Despawn (shopPopup.transform);
		// With shopPopup null, DisplayGemSaleTag finds no tag and does nothing.
		shopPopup = null;
	}

	// The player's resources in the top panel of a shop popup; dark elixir only once the village stores it.
	public static void DisplayUserInfo (Transform popup)
	{
		SetLabel (popup, "Gold", HUDUser.Instance.GetGold ());
		SetLabel (popup, "Elixir", HUDUser.Instance.GetWater ());
		SetLabel (popup, "Gem", HUDUser.Instance.GetGem ());
		Transform dark = popup.Find ("UICamera/Anchor/Panel/TopPanel/DarkElixir");
		// The dark elixir slot is hidden and its label left as it is unless
		// showingDarkWaterResource holds.
		if (dark != null) NGUITools.SetActive (dark.gameObject, showingDarkWaterResource);
		if (showingDarkWaterResource) SetLabel (popup, "DarkElixir", HUDUser.Instance.GetDarkWater ());
	}

	static void SetLabel (Transform popup, string name, int value)
	{
		Transform t = popup.Find ("UICamera/Anchor/Panel/TopPanel/" + name + "/Label");
		if (t != null) t.GetComponent<UILabel> ().text = value.ToString ("N0");
	}

	public static void ResetCameraPos (Transform dragCamera)
	{
		UIDraggableCamera drag = dragCamera != null ? dragCamera.GetComponent<UIDraggableCamera> () : null;
		if (drag != null) drag.Reset ();
	}

	static int Cost (BuildingReference reference)
	{
		// Any cost type other than gold, elixir or dark elixir is priced in gems.
		switch (reference.costType) {
		case HUDUser.UseResource.GOLD: return reference.buildCostGold;
		case HUDUser.UseResource.WATER: return reference.buildCostElixir;
		case HUDUser.UseResource.DARK_WATER: return reference.buildCostDarkElixir;
		default: return reference.buildCostGem;
		}
	}

	// The price of the building; with checkAffordable it turns red when the player cannot pay it.
	public static void SetPriceLabel (UILabel label, BuildingReference reference, bool checkAffordable)
	{
		int cost = Cost (reference);
		label.text = cost.ToString ("N0");
		// CanPurchase decides the color only when checkAffordable is set; otherwise the label is
		// white.
		label.color = checkAffordable && !HUDUser.Instance.CanPurchase (reference.costType, cost) ? Color.red : Color.white;
	}

	public static void SetCurrencyIcon (BuildingReference reference, GameObject button)
	{
		UISprite icon = null;
		// The last child sprite named CurrencyIcon wins, inactive ones included; with none, the
		// button stays unchanged.
		foreach (UISprite s in button.GetComponentsInChildren<UISprite> (true)) if (s.name == "CurrencyIcon") icon = s;
		if (icon == null) return;
		switch (reference.costType) {
		case HUDUser.UseResource.GOLD: icon.spriteName = "Icon_Gold"; break;
		case HUDUser.UseResource.WATER: icon.spriteName = "Icon_Elixir"; break;
		case HUDUser.UseResource.DARK_WATER: icon.spriteName = "Icon_DarkElixir"; break;
		default: icon.spriteName = "Icon_Gem"; break;
		}
	}

	// Linear between the points of a (amount, gems) table, rounded up.
	static int Interpolate (double x, double[,] table)
	{
		// Zero or less costs nothing. The loop stops at the first point at or above x, or at the
		// last point, so amounts past the table go on along its last segment. For example,
		// TIME_GEMS with 1800 s uses the segment (60,1)-(3600,20): 1 + 1740*19/3540 = 10.34,
		// rounded up to 11.
		if (x <= 0) return 0;
		int n = table.GetLength (0);
		for (int i = 1; i < n; i++)
			if (x <= table [i, 0] || i == n - 1)
				return (int)System.Math.Ceiling (table [i - 1, 1] + (x - table [i - 1, 0]) * (table [i, 1] - table [i - 1, 1]) / (table [i, 0] - table [i - 1, 0]));
		// This line is reached only with a table of fewer than two points.
		return 0;
	}

	/// <summary>
	/// 500 gold falls between (100,1) and (1000,5): 1 + 400*4/900 = 2.78, so 3 gems. 20,000,000
	/// runs past the end: 600 + 19,000,000*2400/9,000,000 = 5666.67, so 5667 gems.
	/// </summary>
	static readonly double[,] RESOURCE_GEMS = { { 0, 0 }, { 100, 1 }, { 1000, 5 }, { 10000, 25 }, { 100000, 125 }, { 1000000, 600 }, { 10000000, 3000 } };
	/// <summary>
	/// Even a short wait costs a gem: 30 s gives 0.5, rounded up to 1.
	/// </summary>
	static readonly double[,] TIME_GEMS = { { 0, 0 }, { 60, 1 }, { 3600, 20 }, { 86400, 260 }, { 604800, 1000 } };

	// Gems for an amount of a resource; a dark elixir drop is worth a hundred of gold or elixir.
	public static int CalcResourceToGem (HUDUser.UseResource type, int amount)
	{
		// The amount is multiplied in double, so 5 dark elixir are priced as 500 gold, which is 3
		// gems.
		return Interpolate (type == HUDUser.UseResource.DARK_WATER ? amount * 100.0 : amount, RESOURCE_GEMS);
	}

	// Gems to finish a wait of this many seconds now.
	public static int CalcTimeToGem (int seconds)
	{
		return Interpolate (seconds, TIME_GEMS);
	}

	// A shop card was bought: the shop closes and the new building follows the finger until its placement is confirmed (TileObject.ConfirmPurchase pays for it).
	public static void PurchaseItem (GameObject item, GameObject shop, BuildingReference.ListType listType)
	{
		TileObject.Type type = TileObject.StringToEnumType (Utils.RemoveSortCharacters (item.name));
		// A builder's hut takes the level after the current builder count, capped at 5: 2 builders
		// give level 3, and 5 or more give 5. Every other type starts at level 1.
		int level = type == TileObject.Type.BUILDERS_HUT ? Mathf.Min (Director.Instance.currentScreen.MaxBuilder () + 1, 5) : 1;
		BuildingReference reference = BuildingReference.Get (type, listType, level);
		// A missing reference or an unmet town hall requirement stops the purchase before anything
		// changes.
		if (reference == null || !reference.PassTownHallRequireToBuild ()) {
			HUDRoot.Instance.AddFlyText (Vector3.zero, Localization.instance.Get ("FlyText_NeedUpgradeTownHall"), Color.red, 0f, 2f);
			return;
		}
		// An earlier building still waiting for placement is cancelled, so the new one is the only
		// one moving.
		if (ObjectManager.Instance.tempTileObject != null) ObjectManager.Instance.CancelPurchase ();
		shop.SendMessage ("HidePopup", SendMessageOptions.DontRequireReceiver);
		JSONObject record = new JSONObject ();
		record.Add ("ty", (int)type);
		record.Add ("ti", new JSONArray (new[] { -1, -1, (int)listType, level, 0 }));
		record.Add ("d", false);
		ObjectManager.Instance.Add (record, TileObject.State.MOVING, ObjectManager.Instance.gameObject, true);   // its events go to the object manager, as a loaded one's do
		// ChapterManager may be absent, and the message needs no receiver.
		if (ChapterManager.Instance != null) ChapterManager.Instance.SendMessage ("OnPurchaseItem", SendMessageOptions.DontRequireReceiver);
	}
}

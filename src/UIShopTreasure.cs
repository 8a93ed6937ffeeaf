/*
 * Builds and runs a scrollable shop table of treasure items: gem packs bought through Android
 * in-app billing, and gold, water and dark-water refills paid for with gems. Init wires the
 * cameras, anchors and close/back buttons once. Open and PurchaseGemSuccess then call
 * UpdateOnOpen, which clears the table, rebuilds listItems from the static LIST_ITEMS plus refill
 * offers based on current storage, creates one row per item through AddItem, and fills in prices.
 * Each row's button sends its list index to BuyTreasureItem, so listItems and the rows must keep
 * the same order until the next rebuild. The isPurchasingGem flag, gray-scaling and the purchasing
 * popup together block a second gem purchase until FinishPurchaseGem or StopPurchaseGemAction
 * clears them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using GameAnalyticsSDK;

public class UIShopTreasure : Shop {
	#region Static right
	/// <summary>
	/// Catalogue of fixed items. Every open copies it into listItems, and GetTreasureItem searches
	/// it for gem products.
	/// </summary>
	public static TreasureItem[] LIST_ITEMS;
	/// <summary>
	/// Set in Init so the static StopPurchaseGemAction can reach the live shop. It stays null until
	/// Init has run.
	/// </summary>
	public static UIShopTreasure Instance { get; private set ;}

	#endregion

	#region Init Treasure Item
	/// <summary>
	/// Items shown in the current open, in the same order as the rows, whose inputParams hold these
	/// indexes. UpdateOnOpen rebuilds it.
	/// </summary>
	private List<TreasureItem> listItems = new List<TreasureItem>();
	/// <summary>
	/// AddItem adds rows here only for GEM items, so gray-scaling affects the gem rows alone.
	/// </summary>
	private List<GameObject> listItemPrefabs = new List<GameObject>();
	private UISprite displayIcon;
	private UILabel label;
	#endregion
    /// <summary>
    /// Recorded by Open; when true, the back button is hidden.
    /// </summary>
    public bool openFromMainScreen=true;


	/// <summary>
	/// Finds child objects by fixed hierarchy paths, so renaming any of these nodes makes Find
	/// return null and the following GetComponent call throw. The popup is switched on while wiring
	/// and switched off again near the end, so it starts hidden until Open.
	/// </summary>
	public override void Init(GameObject obj){
		thisTransform = this.transform;
		shopPopup = this.gameObject;
		Instance = this;
		NGUITools.SetActive (shopPopup, true);
		dragCamera = obj.transform.Find ("Camera");
		
		draggableCamera=dragCamera.gameObject.GetComponent<UIDraggableCamera>(); 
		cam = dragCamera.GetComponent<Camera> ();
		
		
		// Binds both top-bar anchors to the game screen camera so the buttons stay pinned to that
		// screen.
		obj.transform.Find ("UICamera/Anchor/Panel/TopPanel/BtnClose").GetComponent<UIAnchor> ().uiCamera = UIManager.Instance.gameScreenCamera;
		
		obj.transform.Find ("UICamera/Anchor/Panel/TopPanel/BtnBack").GetComponent<UIAnchor> ().uiCamera = UIManager.Instance.gameScreenCamera;
		backBtn=obj.transform.Find ("UICamera/Anchor/Panel/TopPanel/BtnBack/Btn").GetComponent<UIButtonMessage>();
		
		
		thisTransform = this.transform;
		shopPopup = this.gameObject;
		
		NGUITools.SetActive (shopPopup, true);
		dragCamera = thisTransform.Find ("Camera");
		
		draggableCamera=dragCamera.gameObject.GetComponent<UIDraggableCamera>(); 
		
		// The same btn field is reused for both buttons. functionName is a message name resolved
		// on this game object, so HidePopup and BackToPrevPopup must keep those exact names.
		btn = thisTransform.Find ("UICamera/Anchor/Panel/TopPanel/BtnClose/Btn").GetComponent<UIButtonMessage> ();
		btn.target = this.gameObject;
		btn.functionName = "HidePopup";
		
		btn = thisTransform.Find ("UICamera/Anchor/Panel/TopPanel/BtnBack/Btn").GetComponent<UIButtonMessage> ();
		btn.target = this.gameObject;
		btn.functionName = "BackToPrevPopup";
		
		
		btnCloseAnchor = obj.transform.Find ("UICamera/Anchor/Panel/TopPanel/BtnClose").GetComponent<UIAnchor> ();
		btnBackAnchor = obj.transform.Find ("UICamera/Anchor/Panel/TopPanel/BtnBack").GetComponent<UIAnchor> ();
		bounderLeftAnchor = obj.transform.Find ("Anchor/Container/BounderLeft").GetComponent<UIAnchor> ();
		dragAnchor=obj.transform.Find ("Anchor").GetComponent <UIAnchor>();
		
		// Drags on the background are forwarded to the same draggable camera, so the whole panel
		// scrolls and not only the rows.
		obj.transform.Find ("UICamera/Anchor/Panel/Background").GetComponent<UIDragCamera> ().draggableCamera = draggableCamera;

		tableTransform = thisTransform.Find ("Anchor/Container/Panel");
		table = tableTransform.GetComponent<UITable> ();
		
		NGUITools.SetActive (shopPopup, false);
		
		UILabel title = thisTransform.Find ("UICamera/Anchor/Panel/TopPanel/TitleLabel").GetComponent<UILabel> ();
		title.autoFontSize = false;
	}
	
	
	/// <summary>
	/// After the base navigation, recomputes Global.isGemOnSale from the current listItems. The
	/// first gem item found on sale sets the main shop's sale tag and returns early; if none is
	/// found, the tag is hidden. If UIManager or uiShop is null, nothing runs and isGemOnSale keeps
	/// its old value.
	/// </summary>
	public override void BackToPrevPopup ()
	{
		base.BackToPrevPopup ();
		// Update Gem Sale
		if(UIManager.Instance != null && UIManager.Instance.uiShop != null){
			Global.isGemOnSale = false;
			for (int i = 0; i < listItems.Count; i++)
			{
				
				if(listItems[i] != null && listItems[i].type == TreasureItem.Type.GEM && listItems[i].isOnSale){
					Global.isGemOnSale = true;
					UIManager.Instance.uiShop.DisplayGemSaleTag(true);
					return;
				}
				
			}
			UIManager.Instance.uiShop.DisplayGemSaleTag(false);
		}
		
	}
	/// <summary>
	/// Compares against one fixed product id; InitTreasureItemList uses it to drop the starter
	/// pack.
	/// </summary>
	private bool IsStarterIAPPackage(string productId)
	{
		return productId == "com.example.tribalrivals.pearls.starter.ar";
	}
	
	/// <summary>
	/// The order matters. AddItem assigns each item's lblPrice, which InitInAppPurchase then
	/// overwrites. Gray-scaling needs the gem rows already created, and Reposition comes last so
	/// the table lays out the final set of children.
	/// </summary>
	public override void UpdateOnOpen()
	{
		ClearTable ();
		
		listItems.Clear();
		listItemPrefabs.Clear();
		
		InitTreasureItemList();
		
		// On a tablet, up to 6 items use 3 columns; more use ceil(count/2), e.g. 9 items gives
		// ceil(4.5) = 5 columns, i.e. two rows. A phone puts every item in one row.
		if (Global.isTablet) {
			// TABLE CAPACITY FOR 6 ITEMS OR FEWER
			if(listItems.Count <= 6){
				table.columns = 3;
			}else{
				table.columns =  (int)Mathf.Ceil((float)listItems.Count/2f);
			}
		} else {
			table.columns = listItems.Count;
		}
		for (int i = 0; i < listItems.Count; i++)
		{
			
			// The loop index becomes the row's button parameter and part of its name.
			AddItem(listItems[i],i);
			
		}

			
		InitInAppPurchase ();
		
		// A purchase still pending during a rebuild leaves the newly created gem rows grayed
		// again.
		if (isPurchasingGem) {
			GrayScaleAllTreasureItems (false);
		}
		
		
		table.Reposition ();
		
		base.UpdateOnOpen ();
		return;
	}

	/// <summary>
	/// DestroyImmediate removes the rows at once, so the Reposition below and the new rows added in
	/// the same frame do not see the old children; Destroy would only remove them at the end of the
	/// frame.
	/// </summary>
	void ClearTable(){
		foreach (Transform child in table.children) {
			DestroyImmediate(child.gameObject);
		}
		table.Reposition();
	}

	/// <summary>
	/// Both branches copy LIST_ITEMS; when billing is unavailable, product info is also requested
	/// again.
	/// </summary>
	private void InitTreasureItemList()
	{
		if (Global.isInappBillingAvailable){
		    listItems = new List<TreasureItem>(LIST_ITEMS);
		}else{
		    listItems = new List<TreasureItem>(LIST_ITEMS);
			InAppBillingAndroid.RequestProductsInfo();
		}


		// A player with any earlier in-app purchase does not see the starter pack. Only the first
		// match is removed.
		if (AccountManager.totalIAP>0) {
			for (int i=0;i<listItems.Count;i++) {
				if (IsStarterIAPPackage(listItems[i].productID)) {
					listItems.RemoveAt(i);
					break;
				}
			}
		}
		
		// Each resource can get up to three offers: 10% of capacity if storage is below 90%, 50%
		// if below 50%, and the exact shortfall if below capacity. Example with capacity 1000: at
		// 300 gold all three are added (100, 500, 700); at 950 only the 50 top-up; full storage
		// gives none. resourceVal and gemVal are only scratch values.
		if(HUDUser.Instance.GetGold() < 0.9*HUDUser.Instance.GetMaxGoldCapacity()){
			resourceVal = (int)(0.1*HUDUser.Instance.GetMaxGoldCapacity());
			gemVal = UIShop.CalcResourceToGem(HUDUser.UseResource.GOLD, resourceVal);
			listItems.Add(new TreasureItem(TreasureItem.Type.GOLD, "ShopTreasure_Fill_Storages10", resourceVal, "Store_Icon_Gold01", gemVal));
		}
		if(HUDUser.Instance.GetGold() < 0.5*HUDUser.Instance.GetMaxGoldCapacity()){
			resourceVal = (int)(0.5*HUDUser.Instance.GetMaxGoldCapacity());
			gemVal = UIShop.CalcResourceToGem(HUDUser.UseResource.GOLD, resourceVal);
			listItems.Add(new TreasureItem(TreasureItem.Type.GOLD, "ShopTreasure_Fill_Storages50", resourceVal, "Store_Icon_Gold02", gemVal));
		}
		if(HUDUser.Instance.GetGold() < HUDUser.Instance.GetMaxGoldCapacity()){
			resourceVal = HUDUser.Instance.GetMaxGoldCapacity() - HUDUser.Instance.GetGold();
			gemVal = UIShop.CalcResourceToGem(HUDUser.UseResource.GOLD, resourceVal);
			listItems.Add(new TreasureItem(TreasureItem.Type.GOLD, "ShopTreasure_Fill_Storages", resourceVal, "Store_Icon_Gold03", gemVal));
		}
		
		// The same three tiers for water, listed under the ELIXIR type.
		if(HUDUser.Instance.GetWater() < 0.9*HUDUser.Instance.GetMaxWaterCapacity()){
			resourceVal = (int)(0.1*HUDUser.Instance.GetMaxWaterCapacity());
			gemVal = UIShop.CalcResourceToGem(HUDUser.UseResource.WATER, resourceVal);
			listItems.Add(new TreasureItem(TreasureItem.Type.ELIXIR, "ShopTreasure_Fill_Storages10", resourceVal, "Store_Water01", gemVal));
		}
		if(HUDUser.Instance.GetWater() < 0.5*HUDUser.Instance.GetMaxWaterCapacity()){
			resourceVal = (int)(0.5*HUDUser.Instance.GetMaxWaterCapacity());
			gemVal = UIShop.CalcResourceToGem(HUDUser.UseResource.WATER, resourceVal);
			listItems.Add(new TreasureItem(TreasureItem.Type.ELIXIR, "ShopTreasure_Fill_Storages50", resourceVal, "Store_Water02", gemVal));
		}
		if(HUDUser.Instance.GetWater() < HUDUser.Instance.GetMaxWaterCapacity()){
			resourceVal = HUDUser.Instance.GetMaxWaterCapacity() - HUDUser.Instance.GetWater();
			gemVal = UIShop.CalcResourceToGem(HUDUser.UseResource.WATER, resourceVal);
			listItems.Add(new TreasureItem(TreasureItem.Type.ELIXIR, "ShopTreasure_Fill_Storages", resourceVal, "Store_Water03", gemVal));
		}
		// Dark-water offers appear only when UIManager reports hasDarkWater.
		if(UIManager.Instance.hasDarkWater ){
		if(HUDUser.Instance.GetDarkWater() < 0.9*HUDUser.Instance.GetMaxDarkWaterCapacity()){
			resourceVal = (int)(0.1*HUDUser.Instance.GetMaxDarkWaterCapacity());
			gemVal = UIShop.CalcResourceToGem(HUDUser.UseResource.DARK_WATER, resourceVal);
			listItems.Add(new TreasureItem(TreasureItem.Type.DARK_ELIXIR, "ShopTreasure_Fill_Storages10", resourceVal, "Store_Oil01", gemVal));
		}
		if(HUDUser.Instance.GetDarkWater() < 0.5*HUDUser.Instance.GetMaxDarkWaterCapacity()){
			resourceVal = (int)(0.5*HUDUser.Instance.GetMaxDarkWaterCapacity());
			gemVal = UIShop.CalcResourceToGem(HUDUser.UseResource.DARK_WATER, resourceVal);
			listItems.Add(new TreasureItem(TreasureItem.Type.DARK_ELIXIR, "ShopTreasure_Fill_Storages50", resourceVal, "Store_Oil02", gemVal));
		}
		if(HUDUser.Instance.GetDarkWater() < HUDUser.Instance.GetMaxDarkWaterCapacity()){
			resourceVal = HUDUser.Instance.GetMaxDarkWaterCapacity() - HUDUser.Instance.GetDarkWater();
			gemVal = UIShop.CalcResourceToGem(HUDUser.UseResource.DARK_WATER, resourceVal);
			listItems.Add(new TreasureItem(TreasureItem.Type.DARK_ELIXIR, "ShopTreasure_Fill_Storages", resourceVal, "Store_Oil03", gemVal));
		}
		}
		
		
	}
	
	/// <summary>
	/// Needs Init to have run, since backBtn and dragCamera come from there. The table is rebuilt
	/// before the camera and anchors are reset, and then repositioned, so scrolling starts at the
	/// origin with the new layout.
	/// </summary>
	public void Open (bool fromMainScreen)
	{
		Global.openingPopup = true ;
        openFromMainScreen=fromMainScreen;
        backBtn.gameObject.active = !fromMainScreen;
        if (fromMainScreen)
		{
			UIManager.Instance.DisableUI();
		}
		
		UIShop.DisplayUserInfo(shopPopup.transform);

		UIManager.Instance.NavigateToPopup(shopPopup);

		UpdateOnOpen();
		
		UIShop.ResetCameraPos (dragCamera);
		ResetAnchor ();
		table.Reposition();
	}

	/// <summary>
	/// Clears the pending state before rebuilding, so the new rows are not grayed. The table is
	/// rebuilt only if the popup is still showing.
	/// </summary>
	public void PurchaseGemSuccess()
	{
		FinishPurchaseGem ();
		
		AudioManager.Instance.PlaySound("Purchase");
		UIShop.DisplayUserInfo(shopPopup.transform);
		if(shopPopup.active == true){
			UpdateOnOpen();
		}
		
	}
	
	/// <summary>
	/// Picks the tablet or phone prefab for the item's type and fills its labels. It then sets the
	/// icon, drag forwarding, the button callback, the name label for the current language and the
	/// price label.
	/// </summary>
	private void AddItem(TreasureItem item, int index)
	{
		switch (item.type)
		{
		case TreasureItem.Type.GEM:
			if(Global.isTablet){
				child = NGUITools.AddChild(tableTransform.gameObject, treasureGem).transform;
			}else{
				child = NGUITools.AddChild(tableTransform.gameObject, treasureGemPhone).transform;
			}
			listItemPrefabs.Add(child.gameObject);
			
			// sale if there is any
			if(item.isOnSale){
				NGUITools.SetActive(child.Find("Child/QuantityLabel").gameObject,false);
				NGUITools.SetActive(child.Find("Child/Sale").gameObject, true);
				// The shared "quantity" variable is overwritten two lines below, so each
				// ProcessString call reads the value set just before it.
				UIVariables.AddVar("quantity",item.quantity.ToString("N0"));
				child.Find("Child/Sale/QuantityLabel").gameObject.GetComponent<StringProcessor>().ProcessString("ShopTreasure_Purchase_GEM");
				UIVariables.AddVar("quantity", item.saleQuantity.ToString("N0") );
				child.Find("Child/Sale/PromoQuantityLabel").gameObject.GetComponent<StringProcessor>().ProcessString("ShopTreasure_Purchase_GEM");
				child.Find("Child/Sale/PromoPercentageLabel").GetComponent<UILabel>().text = StringProcessor.GetProcessString("ShopTreasure_Promo_GEM_Percents", new string[] { "quantity" }, new string[] {item.salePercentage.ToString("N0")}).Trim();
				
			}else{
				NGUITools.SetActive(child.Find("Child/QuantityLabel").gameObject,true);
				NGUITools.SetActive(child.Find("Child/Sale").gameObject, false);
				UIVariables.AddVar("quantity",item.quantity.ToString("N0"));
				child.Find("Child/QuantityLabel").gameObject.GetComponent<StringProcessor>().ProcessString("ShopTreasure_Purchase_GEM");
			}
			
			break;
		case TreasureItem.Type.GOLD:
			if(Global.isTablet){
				child = NGUITools.AddChild(tableTransform.gameObject, treasureResource).transform;	
			}else{
				child = NGUITools.AddChild(tableTransform.gameObject, treasureResourcePhone).transform;	
			}
			UIVariables.AddVar("quantity",item.quantity.ToString("N0"));
			child.Find("Child/QuantityLabel").gameObject.GetComponent<StringProcessor>().ProcessString("ShopTreasure_Purchase_GOLD");
			break;
		case TreasureItem.Type.ELIXIR:
			if(Global.isTablet){
				child = NGUITools.AddChild(tableTransform.gameObject, treasureResource).transform;	
			}else{
				child = NGUITools.AddChild(tableTransform.gameObject, treasureResourcePhone).transform;	
			}
			UIVariables.AddVar("quantity",item.quantity.ToString("N0"));
			child.Find("Child/QuantityLabel").gameObject.GetComponent<StringProcessor>().ProcessString("ShopTreasure_Purchase_WATER");
			break;
		case TreasureItem.Type.DARK_ELIXIR:
			if(Global.isTablet){
				child = NGUITools.AddChild(tableTransform.gameObject, treasureResource).transform;	
			}else{
				child = NGUITools.AddChild(tableTransform.gameObject, treasureResourcePhone).transform;	
			}
			UIVariables.AddVar("quantity",item.quantity.ToString("N0"));
			child.Find("Child/QuantityLabel").gameObject.GetComponent<StringProcessor>().ProcessString("ShopTreasure_Purchase_OIL");
			break;
		}
		
		displayIcon = child.Find ("Child/Icon").GetComponent<UISprite>();
		displayIcon.spriteName = item.iconName;
		
		// Drags that start on a row still scroll the shop camera.
		child.GetComponent<UIDragCamera> ().draggableCamera = draggableCamera;
		
		UIButtonMessage uiButtonMessage = child.gameObject.GetComponent<UIButtonMessage>();
		uiButtonMessage.target = this.gameObject;
		// BuyTreasureItem reads this index back with int.Parse and uses it to index listItems.
		uiButtonMessage.inputParams = new object[] {index};
		uiButtonMessage.functionName = "BuyTreasureItem";
		
		// Language code 1 uses the separate ArabicNameLabel; every other code uses NameLabel. The
		// label not in use is hidden.
		if (Localization.GetLanguageCode()!=1){
			child.Find ("Child/NameLabel").gameObject.GetComponent<UILocalize>().SetText(item.name);
			child.Find ("Child/ArabicNameLabel").gameObject.SetActive(false);
			child.Find ("Child/NameLabel").gameObject.SetActive (true);
		}
		else{
			child.Find ("Child/ArabicNameLabel").gameObject.GetComponent<UILocalize>().SetText(item.name);
			child.Find ("Child/ArabicNameLabel").gameObject.SetActive (true);
			child.Find ("Child/NameLabel").gameObject.SetActive (false);
		}
		
		// The label is kept on the item so InitInAppPurchase can later replace the price text.
		item.lblPrice = child.Find ("Price/PriceLabel").gameObject.GetComponent<UILabel>();
		
		string usdLocalized = null;
		// A gem price is the currency symbol plus usdPrice multiplied by the conversion rate from
		// the last country lookup. Without a lookup it is "$" plus usdPrice. Resource items show
		// their gem cost instead.
		if(CountryInforHelper.lastRequestResult != null){
			// GET LOCALIZED PRICE FORMAT
			usdLocalized = Utils.GetCurrencySymbol(CountryInforHelper.lastRequestResult.GetString(" \"geoplugin_currencyCode")) + (item.usdPrice*CountryInforHelper.lastRequestResult.GetFloat(" \"geoplugin_currencyConverter"));
		}else{
			usdLocalized = "$" + item.usdPrice;
		}
		
		item.lblPrice.text = item.type == TreasureItem.Type.GEM ?  usdLocalized : item.gemPrice.ToString("N0");
		
		// A resource price turns red when the player cannot afford it in gems. Gem packs cost real
		// money, so the gem icon is hidden.
		if(item.type != TreasureItem.Type.GEM){
			if (!HUDUser.Instance.CanPurchase (HUDUser.UseResource.GEM, item.gemPrice)) {
				item.lblPrice.color = Color.red;
			}else{
				item.lblPrice.color = Color.white;
			}
		}else{
			NGUITools.SetActive (child.Find ("Price/IconWrapper/Icon").gameObject, false);
		}
        
		// UpdateUIAfterPurchase rebuilds this exact name to find the row, so both places must use
		// the same formula and the same table.columns.
		if(Global.isTablet){
			child.name = Utils.CalcItemPos(index, table.columns) + "_" + index;
		}else{
			child.name = Utils.GetSortCharacters(index) + "_" + index;	
		}
		
	}
	
	/// <summary>
	/// Runs only on Android and only when no purchase is in progress; on other platforms the prices
	/// from AddItem stay. With billing available, gem labels show the store price of the entry
	/// found by productID. Without it, they show "Loading.." and product info is requested again.
	/// Resource prices are recoloured in the same way as in AddItem.
	/// </summary>
	public void InitInAppPurchase()
	{
		if(Application.platform == RuntimePlatform.Android && !Global.isPurchasing && Global.isInappBillingAvailable)
		{
			for(int i =0;i< listItems.Count;i++){
				
				listItems[i].lblPrice.text = listItems[i].type == TreasureItem.Type.GEM ? Utils.HandleAndroidCurrency(InAppBillingAndroid.inAppGemData[InAppBillingAndroid.FindIndex(listItems[i].productID)].price) : listItems[i].gemPrice.ToString ("N0");
				
				if(listItems[i].type != TreasureItem.Type.GEM){
					if (!HUDUser.Instance.CanPurchase (HUDUser.UseResource.GEM, listItems[i].gemPrice)) {
						listItems[i].lblPrice.color = Color.red;
					}else{
						listItems[i].lblPrice.color = Color.white;
					}
				}
				
			}
			
		}else if (Application.platform == RuntimePlatform.Android && !Global.isPurchasing && !Global.isInappBillingAvailable){
			// LOADING WHILE REQUEST IAP PRODUCTS INFO
			for(int i =0;i< listItems.Count;i++){				
				string usdLocalized = null;
				if(CountryInforHelper.lastRequestResult != null){
					// GET LOCALIZED PRICE FORMAT
					usdLocalized = Utils.GetCurrencySymbol(CountryInforHelper.lastRequestResult.GetString(" \"geoplugin_currencyCode")) + listItems[i].usdPrice + "";
				}else{
					usdLocalized = "$" + listItems[i].usdPrice.ToString("N0");
				}
				listItems[i].lblPrice.text = listItems[i].type == TreasureItem.Type.GEM ?  "Loading.." : listItems[i].gemPrice.ToString ("N0");
			}
			InAppBillingAndroid.RequestProductsInfo();
		}			
	}
	
	#region Purchasing Flags Part
	
	
	/// <summary>
	/// setNormal true restores the gem rows and false grays them; the default grays. Only rows in
	/// listItemPrefabs are affected.
	/// </summary>
	void GrayScaleAllTreasureItems(bool setNormal = false)
	{
		for (int i=0; i<listItemPrefabs.Count; i++) {
			if(setNormal){
				GrayScale.SetNormal(listItemPrefabs[i],true);	
			}else{
				GrayScale.SetGrayScale(listItemPrefabs[i],true);	
			}
		}
	}
	
	/// <summary>
	/// Static entry point that ends a pending gem purchase and closes its popup. It does nothing if
	/// no shop has been initialized.
	/// </summary>
	public static void StopPurchaseGemAction()
	{
		if (Instance != null) {
			Instance.FinishPurchaseGem();
			Instance.ClosePurchasingPopup();
		}
	}
	
	/// <summary>
	/// Restores the gem rows and clears the flag, so BuyTreasureItem accepts a new gem purchase.
	/// </summary>
	public void FinishPurchaseGem()
	{
		GrayScaleAllTreasureItems (true);
		isPurchasingGem = false;
	}
	
	/// <summary>
	/// isPaid true shows the server-verification text; false shows the waiting text.
	/// </summary>
	public void UpdatePurchasingText(bool isPaid)
	{
		// Verify with server, dont let user touch anywhere.
		if (isPaid) {
			connectingText.SetText("IAP_Verify_With_Server");
		}else{
			// Still waiting for apple. Ask user to wait
			connectingText.SetText("IAP_Waiting_for_Apple");
		}
	}
	
	/// <summary>
	/// Paired with ClosePurchasingPopup: it shows the blocking overlay and the loading indicator,
	/// and the close method hides them.
	/// </summary>
	public void OpenPurchasingPopup()
	{
		// Lock black screen for all over popup
		purchasingPopup.SetActive(true);
		UIManager.Instance.ShowLoadingIndicator();
	}
	
	public void ClosePurchasingPopup()
	{
		UIManager.Instance.HideLoadingIndicator();
		purchasingPopup.SetActive(false);
	}
	
	/// <summary>
	/// For each gem item that matches productID and is in a limited sale, records the purchase,
	/// updates the promo, then finds its row by the rebuilt name and redraws the labels as AddItem
	/// does. If the update ends the sale, the plain quantity label is shown instead.
	/// </summary>
	public void UpdateUIAfterPurchase(string productID)
	{
		// UPDATE ALL SALING INFO In Treasures 
		for (int i=0; i<listItems.Count; i++) {
			// UPDATE
			if(listItems[i].type == TreasureItem.Type.GEM && listItems[i].productID == productID && listItems[i].isOnSale && listItems[i].isLimitedSale){
				// UPDATING COUNT DOWN 1 BUY FOR DELETING SAVED IF PLAYER EXIT GAME
				AccountManager.UpdateNumbIAPPromoCount(productID);
				// UPDATING NIEW PRICES, TIMER TO NEXT SALE
				listItems[i].UpdateIAPPromo();
				// UPDATING STAFF ITEM ON DISPLAY
				string name;
				if(Global.isTablet){
					name = Utils.CalcItemPos(i, table.columns) + "_" + i;
				}else{
					name = Utils.GetSortCharacters(i) + "_" + i;
				}
				for(int j=0;j<table.children.Count;j++){
					if(table.children[j].name == name)
					{
						Transform child= table.children[j];
						if(listItems[i].isOnSale){
							NGUITools.SetActive(child.Find("Child/QuantityLabel").gameObject,false);
							NGUITools.SetActive(child.Find("Child/Sale").gameObject, true);
							UIVariables.AddVar("quantity",listItems[i].quantity.ToString("N0"));
							child.Find("Child/Sale/QuantityLabel").gameObject.GetComponent<StringProcessor>().ProcessString("ShopTreasure_Purchase_GEM");
							UIVariables.AddVar("quantity", listItems[i].saleQuantity.ToString("N0") );
							child.Find("Child/Sale/PromoQuantityLabel").gameObject.GetComponent<StringProcessor>().ProcessString("ShopTreasure_Purchase_GEM");
							child.Find("Child/Sale/PromoPercentageLabel").GetComponent<UILabel>().text = StringProcessor.GetProcessString("ShopTreasure_Promo_GEM_Percents", new string[] { "quantity" }, new string[] {listItems[i].salePercentage.ToString("N0")}).Trim();
							
						}else{
							NGUITools.SetActive(child.Find("Child/QuantityLabel").gameObject,true);
							NGUITools.SetActive(child.Find("Child/Sale").gameObject, false);
							UIVariables.AddVar("quantity",listItems[i].quantity.ToString("N0"));
							child.Find("Child/QuantityLabel").gameObject.GetComponent<StringProcessor>().ProcessString("ShopTreasure_Purchase_GEM");
						}
						
					}
				}
				
			}
			
		}
	}
	#endregion
	
	/// <summary>
	/// Returns the first non-null GEM entry in LIST_ITEMS whose productID matches. It returns null
	/// when none matches or LIST_ITEMS is null.
	/// </summary>
	public static TreasureItem GetTreasureItem(string productId)
	{
		if (LIST_ITEMS != null)
		{
			for (int i = 0; i < LIST_ITEMS.Length; i++)
			{
				if (LIST_ITEMS[i] != null && LIST_ITEMS[i].type == TreasureItem.Type.GEM && LIST_ITEMS[i].productID == productId)
				{
					return LIST_ITEMS[i];
				}
			}
		}
		return null;
	}
	/// <summary>
	/// Row prefabs: one for gem packs and one for resources, each with a tablet and a phone
	/// variant.
	/// </summary>
	public GameObject treasureGem;
	public GameObject treasureGemPhone;
	public GameObject treasureResource;
	public GameObject treasureResourcePhone;
	/// <summary>
	/// Scratch reference to the row AddItem is building; it is shared across calls.
	/// </summary>
	Transform child;
	
	// MUSH SHOP PURCHASE FLAGS
	bool isPurchasingGem;
	int resourceVal;
	int gemVal;
	
	public GameObject purchasingPopup;
	public UILocalize connectingText;
	
	
	GameObject iconGold;
	GameObject iconWater;
	UIButtonMessage backBtn;
	/// <summary>
	/// Called by the row buttons with their stored index. A gem pack is bought only when no gem
	/// purchase is pending and billing is available; the rows are grayed, the flag is set and
	/// popups are closed before the Android purchase starts. Otherwise a pending-purchase message
	/// appears. Resource items open the purchase-resource popup with the resource, gem price and
	/// quantity.
	/// </summary>
	void BuyTreasureItem(UIButtonMessage obj)
	{
		int index = int.Parse(obj.inputParams[0].ToString());
		switch (listItems[index].type)
		{
		case TreasureItem.Type.GEM:
			// Request BUY GEM
			if(!isPurchasingGem && Global.isInappBillingAvailable){
				GrayScaleAllTreasureItems(false);
				isPurchasingGem = true;
				UIPopup.Instance.CloseAll();
				if (Application.platform == RuntimePlatform.Android && !Global.isPurchasing) {
					if (Global.isInappBillingAvailable){
						OpenPurchasingPopup();
						// dont let user touch anywhere.
						UpdatePurchasingText(false);
						// google analytics
						GameAnalytics.NewDesignEvent("StartGooglePurchase");								
						// log:	
						Singleton<LogManager>.Instance.WriteLog(LogManager.LOG_TYPE.ACTION, SFSConnector.GetCurrentServerTime(), listItems[index].productID, null, null);
												
						InAppBillingAndroid.purchaseProduct(listItems[index].productID);
						Debug.Log("BuyTreasureItem " + index);
					}else{
						Debug.Log("BuyTreasureItem " + obj);
					}
				}
			}else{
				HUDRoot.Instance.AddFlyText(Vector3.zero, Localization.instance.Get("FlyText_PurchaseGemIsPending", false), Color.red ,2f,2f,false,1f,0f,0.5f,0f,true);	
			}
			
			break;
		case TreasureItem.Type.GOLD:
			UIPopup.Instance.SetContent( UIPopup.PopupType.PURCHASE_RESOURCE, null, new object[] { UIPopupPurchaseResource.Type.RESOURCE, null, HUDUser.UseResource.GOLD,  listItems[index].gemPrice, listItems[index].quantity});
			break;
		case TreasureItem.Type.ELIXIR:
			UIPopup.Instance.SetContent( UIPopup.PopupType.PURCHASE_RESOURCE, null, new object[] { UIPopupPurchaseResource.Type.RESOURCE, null, HUDUser.UseResource.WATER,  listItems[index].gemPrice, listItems[index].quantity});
			break;
		case TreasureItem.Type.DARK_ELIXIR:
			UIPopup.Instance.SetContent( UIPopup.PopupType.PURCHASE_RESOURCE, null, new object[] { UIPopupPurchaseResource.Type.RESOURCE, null, HUDUser.UseResource.DARK_WATER,  listItems[index].gemPrice, listItems[index].quantity});
			break;
		}
	}
	
	/// <summary>
	/// Hides the loading indicator in case a purchase left it showing, then returns the popup to
	/// the pool with no delay.
	/// </summary>
	override public void Destroy()
	{
		UIManager.Instance.HideLoadingIndicator();
		
		if(shopPopup!=null)
		{
			MyPoolManager.Despawn(shopPopup.transform, 0f);
		}
	}
}

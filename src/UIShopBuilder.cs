/*
 * Builder's hut shop popup that sets itself up without base.Init: Init wires the close button and
 * anchors, lays out the table and creates only the BUILDERS_HUT item, then hides the popup again.
 * UpdateOnOpen reactivates the popup, refreshes that item at the next builder level, runs
 * base.UpdateOnOpen and hides it. Open then disables the main UI and navigates to the popup. Taps
 * go to PurchaseBuilderHut, which turns the item over on the first tap and buys it on the second.
 */
using UnityEngine;

public class UIShopBuilder : Shop
{
	/// <summary>
	/// Level requested for the hut item, recomputed on each UpdateOnOpen and capped at maxBuilders.
	/// </summary>
	int currentBuildersNum = 0;
	int maxBuilders = 5;
	System.Collections.Generic.List<Transform> listItems;
	TileObject.Type itemType;

	/// <summary>
	/// Inits the shop.
	/// Does not use the base.Init(shopPopup);
	/// </summary>
	public override void Init(GameObject obj)
	{
		// numItem comes from the army list length and here only drives the column count below.
		numItem = BuildingReference.shopArmyBuildings.Length;
		listBuildingIndexs = BuildingReference.shopArmyBuildings;
		itemIconPosition = new Vector3(0.0f, 12.0f, 0.0f);

		thisTransform = transform;
		shopPopup = gameObject;
		NGUITools.SetActive(shopPopup, true);
		dragCamera = thisTransform.Find("Camera");
		btn = thisTransform.Find("UICamera/Anchor/Panel/TopPanel/BtnClose/Btn").GetComponent<UIButtonMessage>();
		btn.target = gameObject;
		btn.functionName = "HidePopup";
		obj.transform.Find("UICamera/Anchor/Panel/TopPanel/BtnClose").GetComponent<UIAnchor>().uiCamera = UIManager.Instance.gameScreenCamera;
		
		background = thisTransform.Find("Anchor/Container/Background");
		obj.transform.Find("Anchor/Container/BounderLeft").GetComponent<UIAnchor>().uiCamera = UIManager.Instance.gameScreenCamera;

		tableTransform = thisTransform.Find("Anchor/Container/Panel");
		table = tableTransform.GetComponent<UITable>();
		// Up to six items fit in three columns; beyond that the items split across two rows, so 9
		// items give Ceil(4.5) = 5 columns.
		if(numItem <= 6)
		{
			table.columns = 3;
		}
		else
		{
			table.columns = (int)Mathf.Ceil(numItem/2f);
		}

		InitItem((int)TileObject.Type.BUILDERS_HUT, 0);

		table.Reposition();
		NGUITools.SetActive(shopPopup, false);

		UILabel TitleLabel = thisTransform.Find("UICamera/Anchor/Panel/TopPanel/TitleLabel").GetComponent<UILabel>();
		TitleLabel.autoFontSize = false;
	}

	/// <summary>
	/// Inits the item.
	/// </summary>
	public override void InitItem( int intIndex, int pos )
	{
		// The hut is looked up in the RESOURCES list, the same list type PurchaseBuilderHut buys
		// from.
		buildingInfo = BuildingReference.Get( (TileObject.Type)intIndex, BuildingReference.ListType.RESOURCES, 1);
		base.InitItem(intIndex, pos);

		btn = resourceItem.GetComponent<UIButtonMessage>();
		btn.target = gameObject;
		btn.functionName = "PurchaseBuilderHut";
	}
	
	// This is always called after InitItem
	// It changes the info of the item based off the building info provided
	/// <summary>
	/// Changes the item info.
	/// </summary>
	public override void ChangeItemInfo (Transform item, BuildingReference buildingInfo, bool isInit = false, int showNewBuilding = 0)
	{
		base.ChangeItemInfo (item, buildingInfo, isInit, 0);

		btn = item.GetComponent<UIButtonMessage>();
		btn.target = gameObject;
		btn.functionName = "PurchaseBuilderHut";
	}

	private void PurchaseBuilderHut(GameObject item)
	{
		if(item.transform.Find("Display/FrontDisplay").gameObject.activeSelf)
		{
			UIShop.PurchaseItem(item, gameObject, BuildingReference.ListType.RESOURCES);
		}
		else
		{
			ShowItemFront(item.transform);
		}
	}

	/// <summary>
	/// Updates the on open.
	/// </summary>
	public override void UpdateOnOpen()
	{
		// The popup is switched on while the items are refreshed and switched off again at the end
		// of this method.
		NGUITools.SetActive(shopPopup, true);
		
		listItems = table.children;
		
		for(int i = 0; i < listItems.Count; i++)
		{
			itemType = TileObject.StringToEnumType(listItems[i].name.RemoveSortCharacters());
			if(itemType == TileObject.Type.BUILDERS_HUT)
			{
				// The next hut level is one past MaxBuilder(), capped at 5: a MaxBuilder() of 2
				// gives level 3, while 5 gives 6, which is cut to 5.
				currentBuildersNum = Director.Instance.currentScreen.MaxBuilder()+1;
				if(currentBuildersNum > maxBuilders)
				{
					currentBuildersNum = maxBuilders;
				}
				ChangeItemInfo(listItems[i], BuildingReference.Get(itemType, BuildingReference.ListType.RESOURCES, currentBuildersNum), false, 0);
			}	
		}

		base.UpdateOnOpen();
		NGUITools.SetActive(shopPopup, false);
	}

	/// <summary>
	/// Open this instance.
	/// </summary>
	public void Open()
	{
		UpdateOnOpen();
		UIManager.Instance.DisableUI();
		UIManager.Instance.NavigateToPopup(shopPopup);
	}

	/// <summary>
	/// Hides the popup.
	/// </summary>
	public override void HidePopup ()
	{
		base.HidePopup ();

		Destroy(gameObject);
		UIManager.Instance.uiShop.uiShopBuilder = null;
	}
	
	public override void Destroy()
	{
		if(shopPopup != null)
		{
			MyPoolManager.Despawn(shopPopup.transform);
		}
	}

}

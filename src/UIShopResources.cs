/*
 * Resources shop popup on the shared Shop logic: items are built at level 1 from the RESOURCES
 * list and wired to PurchaseResource, which turns an item over on the first tap and buys it on the
 * second. UpdateOnOpen refreshes each item, using the next builder level for the builder's hut,
 * then notifies ChapterManager and clears the resources new-building notice.
 */
using UnityEngine;

public class UIShopResources : Shop
{
	public static int showNewBuilding = 0;
	int currentBuildersNum = 0;
	int maxBuilders = 5;

	public override void Init(GameObject obj)
	{
		numItem = BuildingReference.shopResourceBuildings.Length;
		listBuildingIndexs = BuildingReference.shopResourceBuildings;
		// Item icons sit at z -1 here, while the other shops place them at z 0.
		itemIconPosition = new Vector3(0.0f, 12.0f, -1.0f);
		base.Init(obj);

		UILabel TitleLabel = thisTransform.Find("UICamera/Anchor/Panel/TopPanel/TitleLabel").GetComponent<UILabel>();
		TitleLabel.autoFontSize = false;
	}
	
	/// <summary>
	/// Inits the item.
	/// </summary>
	public override void InitItem( int intIndex, int pos )
	{
		buildingInfo = BuildingReference.Get( (TileObject.Type)intIndex, BuildingReference.ListType.RESOURCES, 1 );
		base.InitItem( intIndex, pos );

		btn = resourceItem.GetComponent<UIButtonMessage>();
		btn.target = gameObject;
		btn.functionName = "PurchaseResource";
	}
	
	// This is always called after InitItem
	// It changes the info of the item based off the building info provided
	/// <summary>
	/// Changes the item info.
	/// </summary>
	public override void ChangeItemInfo (Transform item, BuildingReference buildingInfo, bool isInit = false, int aShowNewBuilding = 0)
	{
		base.ChangeItemInfo (item, buildingInfo, isInit, showNewBuilding);

		btn = item.GetComponent<UIButtonMessage>();
		btn.target = gameObject;
		btn.functionName = "PurchaseResource";
	}

	public void PurchaseResource(GameObject item)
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

	public override void UpdateOnOpen()
	{
		for(int i = 0; i < table.children.Count; i++)
		{
			// Builder's hut items are matched by a name substring and shown at one past
			// MaxBuilder(), capped at maxBuilders: a MaxBuilder() of 1 gives level 2, and 4 or
			// more gives 5.
			if(table.children[i].name.Contains("BUILDERS_HUT"))
			{
				currentBuildersNum = Director.Instance.currentScreen.MaxBuilder()+1;
				if(currentBuildersNum > maxBuilders)
				{
					currentBuildersNum = maxBuilders;
				}

				ChangeItemInfo(table.children[i], BuildingReference.Get( TileObject.StringToEnumType(table.children[i].name.RemoveSortCharacters()), BuildingReference.ListType.RESOURCES, currentBuildersNum), false, 0);
			}
			else
			{
				// Every other resource building is shown at level 1.
				ChangeItemInfo(table.children[i], BuildingReference.Get( TileObject.StringToEnumType(table.children[i].name.RemoveSortCharacters()), BuildingReference.ListType.RESOURCES, 1), false, 0);
			}
		}

		base.UpdateOnOpen();

		if (ChapterManager.Instance != null) ChapterManager.Instance.SendMessage("OnOpenShopResources", transform, SendMessageOptions.DontRequireReceiver);

		if (showNewBuilding > 0)
        {
            // Subtracts the resources' new-building count from the shop total once, then zeroes
            // the flag so reopening leaves the total alone.
            UIShop.totalNewBuildingsNum -= TownHallLevelReference.GetNewBuildingsNum(BuildingReference.ListType.RESOURCES);
            showNewBuilding = 0;
            UIManager.Instance.DisplayShopNoticesNumber();
        }
	}

	/// <summary>
	/// Hides the popup.
	/// </summary>
	public override void HidePopup ()
	{
		base.HidePopup ();

		// Destroys the popup object and clears UIManager's reference so it no longer points at the
		// destroyed shop.
		Destroy(gameObject);
		UIManager.Instance.uiShop.uiShopResources = null;
	}
	
	public override void Destroy()
	{
		if(shopPopup != null)
		{
			MyPoolManager.Despawn(shopPopup.transform);
		}
	}
}

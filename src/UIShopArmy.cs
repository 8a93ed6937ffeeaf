/*
 * Army shop popup: Init points the shared Shop logic at the army building list, and each item is
 * built from its level-1 army reference and wired to PurchaseArmy. UpdateOnOpen refreshes the
 * items and clears the army new-building notice, and HidePopup destroys the popup and drops
 * UIManager's reference to it.
 */
using UnityEngine;

public class UIShopArmy : Shop
{
	public static int showNewBuilding = 0;

	public override void Init(GameObject obj)
	{
		numItem = BuildingReference.shopArmyBuildings.Length;
		listBuildingIndexs = BuildingReference.shopArmyBuildings;
		itemIconPosition = new Vector3(0.0f, 12.0f, 0.0f);
		base.Init(obj);

		UILabel TitleLabel = thisTransform.Find("UICamera/Anchor/Panel/TopPanel/TitleLabel").GetComponent<UILabel>();
		TitleLabel.autoFontSize = false;
	}

	/// <summary>
	/// Inits the item.
	/// </summary>
	public override void InitItem( int intIndex, int pos )
	{
		// Shop items show level 1 of each building, which is the level passed to
		// BuildingReference.Get.
		buildingInfo = BuildingReference.Get( (TileObject.Type)intIndex, BuildingReference.ListType.ARMY, 1 );

		base.InitItem( intIndex, pos );

		btn = resourceItem.GetComponent<UIButtonMessage>();
		btn.target = gameObject;
		btn.functionName = "PurchaseArmy";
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
		btn.functionName = "PurchaseArmy";
	}

	private void PurchaseArmy(GameObject item)
	{
		// An active front display means the item was already turned over by an earlier tap, so
		// this tap is the purchase.
		if(item.transform.Find("Display/FrontDisplay").gameObject.active)
		{
			UIShop.PurchaseItem(item, gameObject, BuildingReference.ListType.ARMY);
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
			// Children whose name contains _BOUNDER are skipped; other names have their sort
			// characters removed and are parsed back into a TileObject type.
			if(!table.children[i].name.Contains("_BOUNDER"))
				ChangeItemInfo(table.children[i], BuildingReference.Get( TileObject.StringToEnumType(table.children[i].name.RemoveSortCharacters()), BuildingReference.ListType.ARMY, 1), false, 0);
		}

		base.UpdateOnOpen();
		if (ChapterManager.Instance != null) ChapterManager.Instance.SendMessage("OnOpenShopArmy", transform, SendMessageOptions.DontRequireReceiver);

		// Subtracts the army's new-building count from the shop total once, then zeroes the flag
		// so reopening does not subtract it again.
		if (showNewBuilding > 0)
        {
            UIShop.totalNewBuildingsNum -= TownHallLevelReference.GetNewBuildingsNum(BuildingReference.ListType.ARMY);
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

		Destroy(gameObject);
		UIManager.Instance.uiShop.uiShopArmy = null;
	}

	public override void Destroy()
	{
		if(shopPopup != null)
		{
			MyPoolManager.Despawn(shopPopup.transform);
		}
	}

}

/*
 * Defenses shop popup on the shared Shop logic: each item is built from its level-1 DEFENSES
 * reference and wired to PurchaseDefense, which turns an item over on the first tap and buys it on
 * the second. UpdateOnOpen refreshes all table children, tells ChapterManager the shop opened, and
 * clears the defenses new-building notice. HidePopup destroys the popup and clears UIManager's
 * reference to it.
 */
using UnityEngine;

public class UIShopDefenses : Shop
{
	public static int showNewBuilding = 0;


	public override void Init(GameObject obj)
	{
		numItem = BuildingReference.shopDefenseBuildings.Length;
		listBuildingIndexs = BuildingReference.shopDefenseBuildings;
		itemIconPosition = new Vector3(0.0f, 12.0f, 0.0f);
		base.Init(obj);

		UILabel TitleLabel = thisTransform.Find("UICamera/Anchor/Panel/TopPanel/TitleLabel").GetComponent<UILabel>();
		TitleLabel.autoFontSize = false;
	}

	// Inits the item
	public override void InitItem( int intIndex, int pos )
	{
		buildingInfo = BuildingReference.Get( (TileObject.Type)intIndex, BuildingReference.ListType.DEFENSES, 1 );

		base.InitItem( intIndex, pos );

		btn = resourceItem.GetComponent<UIButtonMessage>();
		btn.target = gameObject;
		btn.functionName = "PurchaseDefense";
	}
	
	// This is always called after InitItem
	// It changes the info of the item based off the building info provided
	public override void ChangeItemInfo (Transform item, BuildingReference buildingInfo, bool isInit = false, int aShowNewBuilding = 0)
	{
		base.ChangeItemInfo (item, buildingInfo, isInit, showNewBuilding);

		btn = item.GetComponent<UIButtonMessage>();
		btn.target = gameObject;
		btn.functionName = "PurchaseDefense";
	}

	public void PurchaseDefense(GameObject item)
	{
		if(item.transform.Find("Display/FrontDisplay").gameObject.active)
		{
			UIShop.PurchaseItem(item, gameObject, BuildingReference.ListType.DEFENSES);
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
			// Each child name, minus its sort characters, parses back into a TileObject type,
			// whose level-1 DEFENSES reference is fetched again on every open.
			ChangeItemInfo(table.children[i], BuildingReference.Get( TileObject.StringToEnumType(table.children[i].name.RemoveSortCharacters()), BuildingReference.ListType.DEFENSES, 1), false, 0);
		}

		base.UpdateOnOpen();
		// SendMessage with DontRequireReceiver raises no error if nothing on ChapterManager
		// handles OnOpenShopDefenses.
		if (ChapterManager.Instance != null) ChapterManager.Instance.SendMessage("OnOpenShopDefenses", transform, SendMessageOptions.DontRequireReceiver);

		if (showNewBuilding > 0)
        {
            // The notice total drops by the defenses' count once, and zeroing the flag stops later
            // opens from subtracting it again.
            UIShop.totalNewBuildingsNum -= TownHallLevelReference.GetNewBuildingsNum(BuildingReference.ListType.DEFENSES);
            showNewBuilding = 0;
            UIManager.Instance.DisplayShopNoticesNumber();
        }
	}

	public override void HidePopup ()
	{
		base.HidePopup ();

		Destroy(gameObject);
		UIManager.Instance.uiShop.uiShopDefenses = null;
	}

	public override void Destroy()
	{
		if(shopPopup != null)
		{
			MyPoolManager.Despawn(shopPopup.transform);
		}
	}
}

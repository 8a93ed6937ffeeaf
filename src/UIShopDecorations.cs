/*
 * Decorations shop popup built on the shared Shop logic, adding a back button and an optional
 * tutorial hint arrow. Open uses where it was called from to decide whether the back button shows
 * and whether the main UI is disabled. It then refreshes every item, resets the drag camera and
 * anchors, and repositions the table. Items are wired to PurchaseDecoration, which turns an item
 * over on the first tap and buys it on the second. Closing the popup, or tapping an item whose
 * name contains RAMADAN_CROSSSWORDS, removes the hint arrow.
 */
using UnityEngine;

public class UIShopDecorations : Shop
{
	public static int showNewBuilding = 0;
	/// <summary>
	/// Found once in Init; Open shows it only when the shop was not opened from the main screen.
	/// </summary>
	private UIButtonMessage backBtn;
	public GameObject HintArrow = null;
	public bool openFromMainScreen = true;

	public override void Init(GameObject obj)
	{
		numItem = BuildingReference.shopDecorations.Length;
		listBuildingIndexs = BuildingReference.shopDecorations;
		itemIconPosition = new Vector3(0.0f, 12.0f, 0.0f);
		base.Init(obj);

		backBtn = obj.transform.Find("UICamera/Anchor/Panel/TopPanel/BtnBack/Btn").GetComponent<UIButtonMessage>();

		UILabel TitleLabel = thisTransform.Find("UICamera/Anchor/Panel/TopPanel/TitleLabel").GetComponent<UILabel>();
		TitleLabel.autoFontSize = false;
	}

	/// <summary>
	/// Inits the item.
	/// </summary>
	public override void InitItem( int intIndex, int pos )
	{
		buildingInfo = BuildingReference.Get( (TileObject.Type)intIndex, BuildingReference.ListType.DECORATIONS, 1 );

		base.InitItem( intIndex, pos );

		btn = resourceItem.GetComponent<UIButtonMessage>();
		btn.target = gameObject;
		btn.functionName = "PurchaseDecoration";
	}
	
	// This is always called after InitItem
	// It changes the info of the item based off the building info provided
	/// <summary>
	/// Changes the item info.
	/// </summary>
	public override void ChangeItemInfo (Transform item, BuildingReference buildingInfo, bool isInit = false, int aShowNewBuilding = 0)
	{
		// Sets the list type on the passed reference to DECORATIONS before it reaches
		// base.ChangeItemInfo, whatever list it was fetched from.
		buildingInfo.listType = BuildingReference.ListType.DECORATIONS;

		base.ChangeItemInfo (item, buildingInfo, isInit, showNewBuilding);

		btn = item.GetComponent<UIButtonMessage>();
		btn.target = gameObject;
		btn.functionName = "PurchaseDecoration";
	}

	public void PurchaseDecoration(GameObject item)
	{
		if(item.name.Contains("RAMADAN_CROSSSWORDS"))
		{
			DestroyHintArrow();	
		}
		if(item.transform.Find("Display/FrontDisplay").gameObject.activeSelf)
		{
			UIShop.PurchaseItem(item, gameObject, BuildingReference.ListType.DECORATIONS);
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
			ChangeItemInfo(table.children[i], BuildingReference.Get( TileObject.StringToEnumType(table.children[i].name.RemoveSortCharacters()), BuildingReference.ListType.DECORATIONS, 1), false, 0);
		}

		base.UpdateOnOpen();

		if (showNewBuilding > 0)
        {
            UIShop.totalNewBuildingsNum -= TownHallLevelReference.GetNewBuildingsNum(BuildingReference.ListType.DECORATIONS);
            showNewBuilding = 0;
            UIManager.Instance.DisplayShopNoticesNumber();
        }
	}

	/// <summary>
	/// Hides the popup.
	/// </summary>
	public override void HidePopup ()
	{
		DestroyHintArrow();
		base.HidePopup ();
		
		Destroy(gameObject);
		UIManager.Instance.uiShop.uiShopDecorations = null;
	}
	
	public override void Destroy()
	{
		if(shopPopup != null)
		{
			MyPoolManager.Despawn(shopPopup.transform);
		}
	}

	public void Open(bool fromMainScreen, bool shouldShowHintArrow = false)
	{
		Global.openingPopup = true;
		openFromMainScreen = fromMainScreen;
		// The back button shows only when the shop is opened from another screen, and the main UI
		// is disabled only when it is opened from the main screen.
		backBtn.gameObject.active = !fromMainScreen;
		if(fromMainScreen) UIManager.Instance.DisableUI();

		UIShop.DisplayUserInfo(shopPopup.transform);
		UIManager.Instance.NavigateToPopup(shopPopup);
		UpdateOnOpen();
		UIShop.ResetCameraPos(dragCamera);
		ResetAnchor();
		table.Reposition();

		if(shouldShowHintArrow)
		{
			ShowHintArrow();
		}
	}
	private void ShowHintArrow()
	{
		try
		{
			HintArrow = (GameObject)(Instantiate(Resources.Load("Prefabs/TileObjects/Misc/Tutorial/HintArrow")));
			HintArrow.name = "HintArrow";
			// Parents the arrow under the first decoration item, found by its full scene path with
			// the 00_ prefix. If that object or array entry is missing, the exception is logged,
			// and the arrow already created stays in HintArrow so DestroyHintArrow can still
			// remove it.
			HintArrow.gameObject.transform.parent = GameObject.Find("MiscObjects/Director/Container/GameScreen/GameScreenUI/Camera/Anchor/Panel/UIShopDecorations/Anchor/Container/Panel/00_" + BuildingReference.shopDecorations[0]).transform;
			HintArrow.transform.localPosition = new Vector3(0, 100, 0);
			HintArrow.transform.rotation = Quaternion.Euler(Vector3.zero);
			HintArrow.transform.localScale = Vector3.one * 3;
		}
		catch (System.Exception ex)
		{
			Debug.Log("ShowHintArrow uiShopDecorations exception: " + ex.Message);
		}
	}
	
	private void DestroyHintArrow()
	{
		if(HintArrow != null)
		{
			Destroy(HintArrow);
		}
	}

}

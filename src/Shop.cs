/*
 * Init builds the tab once. It finds its widgets by fixed paths and wires the close and back
 * buttons by message name. It then adds a card for each of the first numItem entries of
 * listBuildingIndexs and hides the popup. Open later shows it through UIManager, turns every card
 * to its back and resets the anchors. ChangeItemInfo refreshes one card's labels and grey state
 * from buildingInfo. It does nothing while buildingInfo is null.
 */
using UnityEngine;

// Base of the shop tabs (UIShopArmy, UIShopDefenses, ...): a table of building cards under a drag camera; a card shows its back until tapped, then its front, whose tap buys.
public class Shop : MonoBehaviour
{
	public GameObject shopPopup;
	public Transform thisTransform, tableTransform, dragCamera, background, resourceItem;
	public UITable table;
	public UIButtonMessage btn;
	public UIDraggableCamera draggableCamera;
	public Camera cam;
	public UIAnchor btnCloseAnchor, btnBackAnchor, bounderLeftAnchor, dragAnchor;
	public BuildingReference buildingInfo;
	public TileObject.Type[] listBuildingIndexs;
	public int numItem;
	public Vector3 itemIconPosition;

	public virtual void Init (GameObject obj)
	{
		thisTransform = transform;
		shopPopup = gameObject;
		NGUITools.SetActive (shopPopup, true);
		dragCamera = thisTransform.Find ("Camera");
		if (dragCamera != null) {
			draggableCamera = dragCamera.GetComponent<UIDraggableCamera> ();
			cam = dragCamera.GetComponent<Camera> ();
		}
		// The close button is required: a missing BtnClose throws here, while a missing BtnBack is
		// skipped below.
		btn = thisTransform.Find ("UICamera/Anchor/Panel/TopPanel/BtnClose/Btn").GetComponent<UIButtonMessage> ();
		// UIButtonMessage calls functionName on the target by name, so renaming HidePopup or
		// BackToPrevPopup breaks the buttons without a compile error.
		btn.target = gameObject;
		btn.functionName = "HidePopup";
		Transform back = thisTransform.Find ("UICamera/Anchor/Panel/TopPanel/BtnBack/Btn");
		if (back != null) {
			// btn is reused, so after this it refers to the back button, not the close button.
			btn = back.GetComponent<UIButtonMessage> ();
			btn.target = gameObject;
			btn.functionName = "BackToPrevPopup";
		}
		btnCloseAnchor = Anchor ("UICamera/Anchor/Panel/TopPanel/BtnClose");
		btnBackAnchor = Anchor ("UICamera/Anchor/Panel/TopPanel/BtnBack");
		bounderLeftAnchor = Anchor ("Anchor/Container/BounderLeft");
		dragAnchor = Anchor ("Anchor");
		background = thisTransform.Find ("Anchor/Container/Background");
		tableTransform = thisTransform.Find ("Anchor/Container/Panel");
		table = tableTransform.GetComponent<UITable> ();
		// Up to 6 items gives 3 columns; beyond that it is half the count rounded up, e.g. 7 items
		// gives ceil(3.5) = 4 columns, so the cards fill two rows.
		table.columns = numItem <= 6 ? 3 : (int)Mathf.Ceil (numItem / 2f);
		// numItem must not exceed listBuildingIndexs.Length, or this throws
		// IndexOutOfRangeException.
		for (int i = 0; i < numItem; i++) InitItem ((int)listBuildingIndexs [i], i);
		table.Reposition ();
		// The popup ends inactive; Open shows it later through UIManager.
		NGUITools.SetActive (shopPopup, false);
	}

	UIAnchor Anchor (string path)
	{
		Transform t = thisTransform.Find (path);
		// A missing anchor is returned as null, and ResetAnchor skips nulls.
		if (t == null) return null;
		UIAnchor anchor = t.GetComponent<UIAnchor> ();
		// The anchor is bound to the game screen camera only when UIManager exists; otherwise it
		// keeps its prefab camera.
		if (anchor != null && UIManager.Instance != null) anchor.uiCamera = UIManager.Instance.gameScreenCamera;
		return anchor;
	}

	// Adds the card of a building type at position pos; buildingInfo is set by the tab first.
	public virtual void InitItem (int intIndex, int pos)
	{
		GameObject item = NGUITools.AddChild (tableTransform.gameObject, Resources.Load (Global.uiPrefabPath + "Shop/ShopItem", typeof(GameObject)) as GameObject);
		resourceItem = item.transform;
		resourceItem.name = Utils.GetSortCharacters (pos) + "_" + (TileObject.Type)intIndex;
		Transform icon = resourceItem.Find ("Display/FrontDisplay/Icon");
		GameObject iconPrefab = ObjectManager.GetItemIconPrefab ((TileObject.Type)intIndex);
		if (icon != null && iconPrefab != null) NGUITools.AddChild (icon.gameObject, iconPrefab).transform.localPosition = itemIconPosition;
		UIDragCamera drag = item.GetComponent<UIDragCamera> ();
		// Dragging a card scrolls the shop's camera; draggableCamera stays null if Init found no
		// Camera child.
		if (drag != null) drag.draggableCamera = draggableCamera;
		// With isInit true, a new card starts on its back.
		ChangeItemInfo (resourceItem, buildingInfo, true);
	}

	static UILabel Label (Transform item, string path)
	{
		Transform t = item.Find (path);
		return t != null ? t.GetComponent<UILabel> () : null;
	}

	// Shows the building's name, price, build time and how many more the town hall allows; a card that cannot be bought now is greyed.
	public virtual void ChangeItemInfo (Transform item, BuildingReference buildingInfo, bool isInit = false, int showNewBuilding = 0)
	{
		if (buildingInfo == null) return;
		UILabel label = Label (item, "Display/FrontDisplay/Name");
		if (label != null) label.text = Localization.instance.Get (buildingInfo.displayName);
		label = Label (item, "Display/FrontDisplay/Time");
		if (label != null) label.text = Utils.GetTime (buildingInfo.buildTime, 2);
		label = Label (item, "Display/FrontDisplay/Count");
		int built = ObjectManager.GetBuildingNum (buildingInfo.type);
		TownHallLevelReference limit = TownHallLevelReference.Get (buildingInfo.type);
		int th = HUDUser.Instance.GetTownHallLevel ();
		// No limit row allows 1. Otherwise the entry for the current town hall level is used, e.g.
		// level 3 reads numBuilding[2]. A level below 1 or past the array allows 0.
		int allowed = limit == null ? 1 : th >= 1 && th <= limit.numBuilding.Length ? limit.numBuilding [th - 1] : 0;
		if (label != null) label.text = built + "/" + allowed;
		label = Label (item, "Display/FrontDisplay/Price/Label");
		if (label != null) UIShop.SetPriceLabel (label, buildingInfo, true);
		UIShop.SetCurrencyIcon (buildingInfo, item.gameObject);
		Transform badge = item.Find ("Display/New");
		// The New badge shows only for a positive showNewBuilding.
		if (badge != null) NGUITools.SetActive (badge.gameObject, showNewBuilding > 0);
		if (buildingInfo.PassTownHallRequireToBuild ()) GrayScale.SetNormal (item.gameObject);
		else GrayScale.SetGrayScale (item.gameObject);
		if (isInit) ShowItemBack (item);
	}

	static void ShowItemBack (Transform item)
	{
		Transform front = item.Find ("Display/FrontDisplay"), back = item.Find ("Display/BackDisplay");
		if (front != null) NGUITools.SetActive (front.gameObject, false);
		if (back != null) NGUITools.SetActive (back.gameObject, true);
	}

	// Turns this card to its front and every other card to its back.
	public void ShowItemFront (Transform item)
	{
		foreach (Transform other in table.children) if (other != item) ShowItemBack (other);
		Transform front = item.Find ("Display/FrontDisplay"), back = item.Find ("Display/BackDisplay");
		if (front != null) NGUITools.SetActive (front.gameObject, true);
		if (back != null) NGUITools.SetActive (back.gameObject, false);
	}

	public virtual void UpdateOnOpen ()
	{
		// Each open starts with every card on its back, so no card stays turned from an earlier
		// visit.
		foreach (Transform item in table.children) ShowItemBack (item);
		table.Reposition ();
	}

	public void Open (bool fromMainScreen)
	{
		// This stays true until HidePopup clears it; BackToPrevPopup does not reset it.
		Global.openingPopup = true;
		if (fromMainScreen) UIManager.Instance.DisableUI ();
		UIShop.DisplayUserInfo (shopPopup.transform);
		UIManager.Instance.NavigateToPopup (shopPopup);
		UpdateOnOpen ();
		UIShop.ResetCameraPos (dragCamera);
		ResetAnchor ();
		table.Reposition ();
	}

	public void ResetAnchor ()
	{
		foreach (UIAnchor anchor in new[] { btnCloseAnchor, btnBackAnchor, bounderLeftAnchor, dragAnchor })
			if (anchor != null) anchor.Reset ();
	}

	public virtual void HidePopup ()
	{
		Global.openingPopup = false;
		UIManager.Instance.HidePopup ();
	}

	public virtual void BackToPrevPopup () { UIManager.Instance.BackToPrevPopup (); }

	public virtual void Destroy ()
	{
		// This calls Unity's Object.Destroy on the popup, which Init set to this component's own
		// GameObject, so the component goes with it.
		if (shopPopup != null) Destroy (shopPopup);
	}
}

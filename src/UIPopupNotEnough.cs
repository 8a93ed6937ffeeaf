/*
 * Init (object[]) stores the data and then calls Init (), which looks up by path only the parts
 * left unset, so references already assigned on the prefab are kept. The confirm button, when
 * found, goes to the virtual EventConfirm, which subclasses override. Open shows the gem default
 * and records itself in UIPopupObject. HandleClosePopupCallback clears UIPopupObject only if it
 * still points here. A subclass calls base.Open and then changes the title and panels.
 */
using UnityEngine;

// The "not enough" popup: by default it says gems are short and offers the treasure shop; its subclasses (finish now, shield, troop request) show a price in gems to confirm. UIPopupObject is the one open now.
public class UIPopupNotEnough : Popup
{
	public static GameObject UIPopupObject;

	public StringProcessor title, finishNowLabel;
	public UILabel finishNowBtnLabel;
	public GameObject finishNowPanel, openShopTreasure;
	public object[] popupData;
	public int price;
	public HUDUser.UseResource resourceType = HUDUser.UseResource.GEM;
	UIButtonMessage btnConfirm;

	T Find<T> (string path) where T : Component
	{
		Transform t = thisTransform.Find (path);
		return t != null ? t.GetComponent<T> () : null;
	}

	GameObject FindObject (string path)
	{
		Transform t = thisTransform.Find (path);
		return t != null ? t.gameObject : null;
	}

	void Wire (UIButtonMessage btn, string function)
	{
		if (btn == null) return;
		btn.target = gameObject;
		btn.functionName = function;
	}

	public override void Init (object[] data)
	{
		// Null data becomes an empty array, so popupData is never null after Init.
		popupData = data ?? new object[0];
		Init ();
	}

	public override void Init ()
	{
		thisTransform = transform;
		// Init () may be called on its own, without data, and popupData is then made empty here
		// unless it is already set.
		if (popupData == null) popupData = new object[0];
		if (title == null) title = Find<StringProcessor> ("Title");
		if (finishNowLabel == null) finishNowLabel = Find<StringProcessor> ("FinishNowPanel/Label");
		if (finishNowBtnLabel == null) finishNowBtnLabel = Find<UILabel> ("FinishNowPanel/BtnFinishNow/Label");
		if (finishNowPanel == null) finishNowPanel = FindObject ("FinishNowPanel");
		if (openShopTreasure == null) openShopTreasure = FindObject ("BtnOpenShopTreasure");
		// btnConfirm is kept in a field because Open hands its object to ChapterManager.
		btnConfirm = Find<UIButtonMessage> ("FinishNowPanel/BtnFinishNow");
		Wire (btnConfirm, "EventConfirm");
		Wire (openShopTreasure != null ? openShopTreasure.GetComponent<UIButtonMessage> () : null, "EventOpenShopTreasure");
		Wire (Find<UIButtonMessage> ("BtnClose"), "ClosePopup");
	}

	public override void Open ()
	{
		base.Open ();
		UIPopupObject = gameObject;
		title.ProcessString ("NotEnough_Title_Gem");
		NGUITools.SetActive (openShopTreasure, true);
		NGUITools.SetActive (finishNowPanel, false);
		// The confirm button goes with the message as its argument. DontRequireReceiver means
		// nothing fails when no receiver has OnShowUIPopupNotEnough.
		if (ChapterManager.Instance != null && btnConfirm != null)
			ChapterManager.Instance.SendMessage ("OnShowUIPopupNotEnough", btnConfirm.gameObject, SendMessageOptions.DontRequireReceiver);
	}

	// The default popup's confirm is the way to the treasure shop.
	public virtual void EventConfirm () { EventOpenShopTreasure (); }

	void EventOpenShopTreasure ()
	{
		CloseNoAnimation (false, true, false);
		UIManager.Instance.OpenShopTreasureNotFromMain ();
	}

	public override void HandleClosePopupCallback ()
	{
		// Another popup of this kind may have opened since and replaced UIPopupObject, so the
		// field is cleared only while it still points to this one.
		if (UIPopupObject == gameObject) UIPopupObject = null;
		base.HandleClosePopupCallback ();
	}
}

/*
 * Runs the war stats popup with three tabs: events, home clan and enemy clan. Init wires the close
 * and back buttons, plus one button per tab named after the tab's number, so Tabs/0 to Tabs/2 must
 * follow the order of TabType. ChangeContent shows only the panel for the chosen tab. It fills the
 * events panel with ShowEvents and hands the home or enemy data from TribeWarManager to that
 * panel's drag list. A profile opened from the popup is built lazily as a child, and returning to
 * a tab hides it again.
 */
using Boomlagoon.JSON;
using Sfs2X.Entities.Data;
using UnityEngine;

// The war stats popup: the battles of the war, and the members of both clans; a profile opened from it shows inside it.
public class UITribeWar : Popup
{
	public enum TabType { EVENTS, HOME, ENEMY }

	public static UITribeWar Instance { get; private set; }

	public Camera camera;
	public TabType currentTab = TabType.EVENTS;
	UIViewProfile mViewProfile;
	UIButtonMessage btnBack;

	/// <summary>
	/// Built only on first use; isUITribeWar is set before Init runs, so the profile knows it is
	/// shown inside this popup.
	/// </summary>
	public UIViewProfile viewProfile {
		get {
			if (mViewProfile == null) {
				GameObject go = NGUITools.AddChild (gameObject, Resources.Load (Global.uiPrefabPath + "Popup/PopupViewProfile", typeof(GameObject)) as GameObject);
				go.name = "PopupViewProfile";
				mViewProfile = go.GetComponent<UIViewProfile> ();
				mViewProfile.isUITribeWar = true;
				mViewProfile.Init ();
			}
			return mViewProfile;
		}
	}

	/// <summary>
	/// Points the button at a method of this popup with a single parameter; a missing child or
	/// component returns null and wires nothing.
	/// </summary>
	UIButtonMessage Button (string path, string function, object param)
	{
		Transform t = thisTransform.Find (path);
		UIButtonMessage btn = t != null ? t.GetComponent<UIButtonMessage> () : null;
		if (btn == null) return null;
		btn.target = gameObject;
		btn.functionName = function;
		btn.inputParams = new object[] { param };
		return btn;
	}

	public override void Init ()
	{
		Instance = this;
		thisTransform = transform;
		Transform t = thisTransform.Find ("Camera");
		if (t != null) camera = t.GetComponent<Camera> ();
		Button ("BtnClose", "ClosePopup", null);
		btnBack = Button ("BtnBack", "EventBack", null);
		foreach (TabType tab in System.Enum.GetValues (typeof(TabType))) Button ("Tabs/" + (int)tab, "EventChangeTab", tab);
	}

	/// <summary>
	/// Reopening the popup brings back the last tab the player chose, because currentTab is kept
	/// between opens.
	/// </summary>
	public override void Open ()
	{
		base.Open ();
		HideBtnBack ();
		ChangeTab (currentTab);
		ChangeContent (currentTab);
	}

	void EventChangeTab (UIButtonMessage button)
	{
		currentTab = (TabType)button.inputParams [0];
		ChangeTab (currentTab);
		ChangeContent (currentTab);
	}

	public void ChangeTab (TabType type)
	{
		foreach (TabType tab in System.Enum.GetValues (typeof(TabType))) {
			Transform background = thisTransform.Find ("Tabs/" + (int)tab + "/Background");
			if (background != null) background.GetComponent<UISprite> ().spriteName = tab == type ? "MainPanel_Tab_Active" : "MainPanel_Tab_Inactive";
		}
	}

	GameObject Content (string name)
	{
		Transform t = thisTransform.Find (name);
		return t != null ? t.gameObject : null;
	}

	public void ChangeContent (TabType type)
	{
		currentTab = type;
		// Hiding the profile here is what lets EventBack and every tab change close a profile
		// opened from the popup.
		if (mViewProfile != null) NGUITools.SetActive (mViewProfile.gameObject, false);
		// This order must match TabType: a tab's int value is the index of its panel.
		string[] names = { "EventsContent", "HomeContent", "EnemyContent" };
		for (int i = 0; i < names.Length; i++) {
			GameObject content = Content (names [i]);
			// Every panel except the chosen one is deactivated, so only one panel shows at a time.
			if (content != null) NGUITools.SetActive (content, i == (int)type);
		}
		GameObject shown = Content (names [(int)type]);
		if (shown == null) return;
		if (type == TabType.EVENTS) ShowEvents (shown);
		else shown.GetComponent<TribeWarDraggableCameraExtend> ().Init (gameObject, type == TabType.HOME ? TribeWarManager.Instance.homeData : TribeWarManager.Instance.enemyData, type == TabType.HOME);
	}

	// A row per battle of the war, the latest first.
	void ShowEvents (GameObject content)
	{
		// Old rows are destroyed before the log is rebuilt, so repeated visits do not stack rows.
		Transform t = content.transform.Find ("Table");
		UITable table = t != null ? t.GetComponent<UITable> () : null;
		if (table == null) return;
		foreach (Transform row in table.children) Destroy (row.gameObject);
		UIScrollView scrollView = content.GetComponent<UIScrollView> ();
		var logs = TribeWarManager.Instance.battleLogs;
		for (int i = logs.Count - 1; i >= 0; i--) {
			GameObject go = NGUITools.AddChild (table.gameObject, Resources.Load (Global.uiPrefabPath + "TribeWar/TribeWarEventRow", typeof(GameObject)) as GameObject);
			// Walking the log backwards puts the latest battle first. With 3 logs, i=2 becomes
			// "000" and i=0 becomes "002".
			go.name = Utils.GetSortCharacters3 (logs.Count - 1 - i);
			TribeWarEventRow row = go.GetComponent<TribeWarEventRow> ();
			row.Init (scrollView, gameObject);
			row.UpdateRowData (logs [i]);
		}
		table.Reposition ();
	}

	void EventBack () { HideBtnBack (); ChangeContent (currentTab); }

	public void HideBtnBack ()
	{
		if (btnBack != null) NGUITools.SetActive (btnBack.gameObject, false);
	}

	public override void HandleClosePopupCallback ()
	{
		base.HandleClosePopupCallback ();
		// The shared popup reference is cleared only if it still points to this instance.
		if (UIPopup.Instance.popupTribeWar == this) UIPopup.Instance.popupTribeWar = null;
	}
}

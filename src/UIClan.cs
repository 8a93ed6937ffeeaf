/*
 * Builds each content panel of the clan popup once from a prefab, keeps them as hidden children,
 * and shows one at a time by tab type. Init picks the first tab from the caller's data and the
 * player's clan membership. Open then shows or hides the tab buttons, and calls ChangeTab for the
 * tab sprites and ChangeContent for the panel. The back button carries its return target in
 * inputParams, and the back handlers read it from there. ClosePopupByBtnBack sends the device back
 * key through that same button while it is visible.
 */
using System.Collections.Generic;
using UnityEngine;

// The clan castle popup: tabs for the player's clan and the clan search, and the contents shown in it (create or edit, a clan, a profile, the war log), with a back button.
public class UIClan : Popup
{
	/// <summary>
	/// Used as ints: the tab buttons are named "Tabs/0" and "Tabs/1" after these values, and
	/// ChangeTab parses those names back, so reordering the first two values breaks the tabs.
	/// </summary>
	public enum TabType { CLAN_CASTLE_MY_CLAN, CLAN_CASTLE_SEARCH_CLAN, CLAN_CASTLE_CREATE_CLAN, CLAN_CASTLE_VIEW_CLAN, CLAN_CASTLE_EDIT_CLAN }

	/// <summary>
	/// Set on every Init, so it refers to the popup initialized last.
	/// </summary>
	public static UIClan Instance { get; private set; }

	public Camera camera;
	public UIButtonMessage btnBack;
	public GameObject tipboxPanel;
	public UIViewClanContent ccViewClanContent;
	public UIViewProfile ccViewProfile;
	public UIWarLogContent warLog;
	public bool isEditFromProfile;

	UIMyClanContent ccMyClan;
	UISearchClanContent ccSearchClan;
	UIClanContent ccClanContent;
	/// <summary>
	/// Every panel made by Content; ChangeContent hides them all before showing one.
	/// </summary>
	List<GameObject> contents = new List<GameObject> ();
	List<Transform> tabs = new List<Transform> ();
	TabType currentTab;
	bool isInit;

	public TabType CurrentTab { get { return currentTab; } }

	/// <summary>
	/// Creates the prefab under the popup, registers it in contents and starts it inactive. Returns
	/// null when the prefab has no T, and the Init call that follows relies on it being there.
	/// </summary>
	T Content<T> (string prefab, string name) where T : Component
	{
		GameObject go = NGUITools.AddChild (gameObject, Resources.Load (Global.uiPrefabPath + prefab, typeof(GameObject)) as GameObject);
		go.name = name;
		contents.Add (go);
		NGUITools.SetActive (go, false);
		return go.GetComponent<T> ();
	}

	/// <summary>
	/// Returns null when the path or its UIButtonMessage is missing, so callers check before using
	/// the result.
	/// </summary>
	UIButtonMessage Button (string path, string function)
	{
		Transform t = thisTransform.Find (path);
		UIButtonMessage btn = t != null ? t.GetComponent<UIButtonMessage> () : null;
		if (btn != null) {
			btn.target = gameObject;
			btn.functionName = function;
		}
		return btn;
	}

	// data: whether to offer joining a clan, then optionally the tab to open and whether to hide the other tabs.
	public override void Init (object[] data)
	{
		Instance = this;
		// Panels are created only on the first Init. Later Inits reuse them and only choose the
		// tab again; without this guard each reopen would add another copy of every panel.
		if (!isInit) {
			isInit = true;
			thisTransform = transform;
			Transform t = thisTransform.Find ("Camera");
			if (t != null) camera = t.GetComponent<Camera> ();
			Button ("BtnClose", "ClosePopup");
			btnBack = Button ("BtnBack", "EventBack");
			t = thisTransform.Find ("TipBoxPanel");
			tipboxPanel = t != null ? t.gameObject : null;
			// Only these two tabs get buttons. inputParams carries the tab type to EventChangeTab.
			foreach (TabType tabType in new[] { TabType.CLAN_CASTLE_MY_CLAN, TabType.CLAN_CASTLE_SEARCH_CLAN }) {
				UIButtonMessage tab = Button ("Tabs/" + (int)tabType, "EventChangeTab");
				if (tab == null) continue;
				tab.inputParams = new object[] { tabType };
				tabs.Add (tab.transform);
			}
			ccMyClan = Content<UIMyClanContent> ("Clan/MyClanContent", "MyClanContent");
			ccMyClan.Init ();
			ccSearchClan = Content<UISearchClanContent> ("Leaderboard/SearchClanContent", "SearchClanContent");
			ccSearchClan.Init ();
			ccClanContent = Content<UIClanContent> ("Clan/ClanContent", "ClanContent");
			ccClanContent.Init ();
			ccViewClanContent = Content<UIViewClanContent> ("Leaderboard/ViewClanContent", "ViewClanContent");
			ccViewClanContent.Init ();
			ccViewProfile = Content<UIViewProfile> ("Popup/PopupViewProfile", "PopupViewProfile");
			ccViewProfile.isUIClan = true;
			ccViewProfile.Init ();
			warLog = Content<UIWarLogContent> ("Clan/WarLogContent", "WarLogContent");
			ccMyClan.uiWarLogContent = warLog;   // the my-clan tab's war log button fills and shows this one
		}
		// Each entry is type-checked, so a missing or wrongly typed entry falls back. For example,
		// {false} with no clan gives CREATE_CLAN and {true} with no clan gives SEARCH_CLAN. A
		// player in a clan gets MY_CLAN, and a TabType in data[1] overrides all of these.
		bool showJoinClan = data.Length > 0 && data [0] is bool && (bool)data [0];
		TabType type = data.Length > 1 && data [1] is TabType ? (TabType)data [1]
			: AccountManager.HasJoinedClan () ? TabType.CLAN_CASTLE_MY_CLAN : showJoinClan ? TabType.CLAN_CASTLE_SEARCH_CLAN : TabType.CLAN_CASTLE_CREATE_CLAN;
		Open (type, showJoinClan, data.Length > 2 && data [2] is bool && (bool)data [2]);
	}

	// Opens on a tab; with hideOtherTab only that content shows, without the tabs.
	public void Open (TabType type, bool showJoinClan = false, bool hideOtherTab = false)
	{
		base.Open ();
		// Set on the clan content before ChangeContent opens it.
		ccClanContent.hideOtherTab = hideOtherTab;
		foreach (Transform tab in tabs) NGUITools.SetActive (tab.gameObject, !hideOtherTab);
		ChangeTab (type);
		ChangeContent (type, type, false);
	}

	void EventChangeTab (UIButtonMessage button)
	{
		TabType type = (TabType)button.inputParams [0];
		// With no clan, tab 0 opens the create form instead; ChangeTab still lights tab 0, because
		// it does so for every type except search.
		if (type == TabType.CLAN_CASTLE_MY_CLAN && !AccountManager.HasJoinedClan ()) type = TabType.CLAN_CASTLE_CREATE_CLAN;
		ChangeTab (type);
		ChangeContent (type, type, false);
	}

	// Shows the content of a tab; with showBtnBack the back button returns to fromType.
	public void ChangeContent (TabType type, TabType fromType, bool showBtnBack)
	{
		// Hiding every panel here, war log and profile included, leaves the chosen one as the only
		// panel showing.
		foreach (GameObject content in contents) NGUITools.SetActive (content, false);
		if (tipboxPanel != null) NGUITools.SetActive (tipboxPanel, false);
		currentTab = type;
		switch (type) {
		case TabType.CLAN_CASTLE_MY_CLAN:
			NGUITools.SetActive (ccMyClan.gameObject, true);
			ccMyClan.Open ();
			break;
		case TabType.CLAN_CASTLE_SEARCH_CLAN:
			UISearchClanContent.isOpeningClan = true;
			NGUITools.SetActive (ccSearchClan.gameObject, true);
			ccSearchClan.Open (true, false);
			break;
		case TabType.CLAN_CASTLE_VIEW_CLAN:
			NGUITools.SetActive (ccViewClanContent.gameObject, true);
			ccViewClanContent.Open (false, false, false);
			break;
		// Covers CREATE_CLAN and EDIT_CLAN; the flag tells the form which mode to use.
		default:
			NGUITools.SetActive (ccClanContent.gameObject, true);
			ccClanContent.Open (type == TabType.CLAN_CASTLE_CREATE_CLAN);
			break;
		}
		if (showBtnBack) ShowBtnBack (fromType); else HideBtnBack ();
	}

	public void ChangeTab (TabType type)
	{
		foreach (Transform tab in tabs) {
			Transform background = tab.Find ("Background");
			if (background == null) continue;
			// Example: for EDIT_CLAN (4), tab "0" is active because the type is not search, and
			// tab "1" is inactive. For SEARCH_CLAN (1), only tab "1" is active.
			bool active = int.Parse (tab.name) == (int)type || (int.Parse (tab.name) == (int)TabType.CLAN_CASTLE_MY_CLAN && type != TabType.CLAN_CASTLE_SEARCH_CLAN);
			background.GetComponent<UISprite> ().spriteName = active ? "MainPanel_Tab_Active" : "MainPanel_Tab_Inactive";
		}
	}

	void ShowBtnBack (TabType type)
	{
		if (btnBack == null) return;
		NGUITools.SetActive (btnBack.gameObject, true);
		// Resets the handler because ShowBtnBackWhenViewProfile switches it to a different one.
		btnBack.functionName = "EventBack";
		btnBack.inputParams = new object[] { type };
	}

	void HideBtnBack ()
	{
		if (btnBack == null) return;
		// An empty inputParams tells ShowBtnBackWhenViewProfile there is no tab to go back to.
		btnBack.inputParams = new object[0];
		NGUITools.SetActive (btnBack.gameObject, false);
	}

	// The back button of a profile returns to the content it was opened from.
	public void ShowBtnBackWhenViewProfile (GameObject from)
	{
		NGUITools.SetActive (btnBack.gameObject, true);
		btnBack.functionName = "EventBackWhenViewProfile";
		// Keeps an earlier tab target as the second parameter. Example: a profile opened from a
		// clan whose back led to SEARCH_CLAN gives {from, SEARCH_CLAN}, so leaving the profile
		// restores that back target.
		btnBack.inputParams = btnBack.inputParams != null && btnBack.inputParams.Length > 0 && btnBack.inputParams [0] is TabType
			? new object[] { from, btnBack.inputParams [0] } : new object[] { from };
	}

	public void OpenWarLog ()
	{
		// The war log is activated without ChangeContent, so the current panel stays active
		// beneath it. Back later hides both through ChangeContent.
		ShowBtnBack (currentTab);
		NGUITools.SetActive (warLog.gameObject, true);
		warLog.Init ();
	}

	void EventBack (UIButtonMessage button)
	{
		// inputParams[0] is always a TabType here, because ShowBtnBack is the only place that sets
		// this handler's parameters.
		TabType type = (TabType)button.inputParams [0];
		ChangeTab (type);
		ChangeContent (type, type, false);
	}

	void EventBackToMyClan (UIButtonMessage button) { EventBack (button); }

	void EventBackWhenViewProfile (UIButtonMessage button)
	{
		// Undoes ShowBtnBackWhenViewProfile: hides the profile and shows the object it was opened
		// from.
		NGUITools.SetActive (ccViewProfile.gameObject, false);
		NGUITools.SetActive ((GameObject)button.inputParams [0], true);
		if (button.inputParams.Length > 1) ShowBtnBack ((TabType)button.inputParams [1]); else HideBtnBack ();
	}

	public override void ClosePopupByBtnBack ()
	{
		// While back is visible, the device back key acts like tapping it, so it steps back one
		// level instead of closing the popup.
		if (btnBack != null && btnBack.gameObject.activeSelf) btnBack.SendMessage ("OnClick", SendMessageOptions.DontRequireReceiver);
		else ClosePopup ();
	}

	public override void HandleClosePopupCallback ()
	{
		base.HandleClosePopupCallback ();
		Clan.Reset ();
		UIPopup.Instance.popupClan = null;
	}
}

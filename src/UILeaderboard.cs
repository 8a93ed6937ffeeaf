/*
 * A leaderboard popup that switches between tabbed content panels and manages a back button. Init
 * finds the four tab buttons and the four built-in panels, registers each panel in listContents,
 * and starts a clan load for clan members. ChangeTab only restyles the tab headers, while
 * ChangeContent hides every registered panel, then shows and opens the chosen one. The back
 * button's inputParams act as a small stack of return targets: a tab, or a hidden content object
 * plus an optional tab.
 */
using UnityEngine;
using System.Collections.Generic;
using Boomlagoon.JSON;

public class UILeaderboard : Popup
{
	public enum TabType
	{
		MY_LEAGUE,
		TOP_CLANS,
		TOP_PLAYERS,
		SEARCH_CLANS,
		VIEW_CLAN,
		FRIENDS,
		WAR_TOURNAMENT,
	}
	
	/// <summary>
	/// Indexed by row position for podium icons; rows 0 to 2 use the first three entries.
	/// </summary>
	public static string[] rankIcons = new string[] { "Leaderboard_Panel_Gold", "Leaderboard_Panel_Silver", "Leaderboard_Panel_Bronze", "Leaderboard_Panel_Grey" };

	/// <summary>
	/// Set in Init; UIFriendsContent reads it for its camera and profile view.
	/// </summary>
	public static UILeaderboard Instance { get; private set; }

	new Transform 			child;
	UIButtonMessage 		btn;
	UITable 				tableTabs;
	UISprite				sprite;
	UIDraggableCamera 		dragCamera;

	/// <summary>
	/// Holds every panel that ChangeContent may need to hide. Panels built later are appended when
	/// they are created.
	/// </summary>
	List<GameObject>		listContents = new List<GameObject>();
	List<Transform> 		listTabs = new List<Transform>();
	
	int tabIndex = 0;

	UIButtonMessage btnBack;
	/// <summary>
	/// Holds the last tab passed to ChangeContent; EventChangeTab ignores clicks on it.
	/// </summary>
	public TabType			currentTab = TabType.MY_LEAGUE;
	/// <summary>
	/// Remembers the tab given to Open, which is applied in HandleOpenPopupCallback.
	/// </summary>
	TabType tempTab;
	public UIMyLeagueContent myLeagueContent;
	UITopClansContent topClansContent;
	UITopPlayersContent topPlayersContent;
	UIWarTournamentContent warTournamentContent;
	UISearchClanContent searchClansContent;
	public UIFriendsContent uiFriendsContent;
	public UIViewClanContent viewClanContent;
	public UIWarLogContent warLog;
	UIViewProfile mViewProfile;
	public Camera camera;
	
	/// <summary>
	/// Built from the PopupViewProfile prefab on first access and added to listContents, so
	/// ChangeContent hides it along with the other panels.
	/// </summary>
	public UIViewProfile viewProfile
	{
		get
		{
			if (mViewProfile == null)
			{
				GameObject go = NGUITools.AddChild (gameObject, Resources.Load(Global.uiPrefabPath + "Popup/PopupViewProfile", typeof (GameObject)) as GameObject);
				go.name = "PopupViewProfile";
				mViewProfile = go.GetComponent<UIViewProfile>();	
				mViewProfile.isLeaderboard = true;
				mViewProfile.Init();
				listContents.Add(mViewProfile.gameObject);
			}
			
			return mViewProfile;
		}
	}

	public override void Init()
	{
		Instance = this;
		
		thisTransform 			= transform;
		topMiddle	= thisTransform.Find("BackgroundTop/TopMiddle").GetComponent<UITexture>();
		topMiddle.mainTexture 	= AtlasManager.Instance.topMiddle;
		
		thisTransform.localPosition = new Vector3(9743f, 0, 0);
		camera					= thisTransform.Find("Camera").GetComponent<Camera>();
		
		btn				= thisTransform.Find("BtnClose").GetComponent<UIButtonMessage>();
		btn.target 		= gameObject;
		btn.functionName = "CloseAll";
		
		tableTabs = thisTransform.Find("Tabs").GetComponent<UITable>();
		
		btnBack 					= thisTransform.Find("BtnBack").GetComponent<UIButtonMessage>();
		btnBack.target 				= gameObject;
		btnBack.functionName		= "EventBack";

		// Tab objects are named by number, and the name parsed as an int becomes the TabType sent
		// to EventChangeTab.
		child			= thisTransform.Find("Tabs/0");
		btn				= child.GetComponent<UIButtonMessage>();
		btn.target 		= gameObject;
		btn.functionName = "EventChangeTab";
		btn.inputParams	= new object[] { (TabType) int.Parse(child.name) };
		listTabs.Add(child);
		
		child			= thisTransform.Find("Tabs/1");
		btn				= child.GetComponent<UIButtonMessage>();
		btn.target 		= gameObject;
		btn.functionName = "EventChangeTab";
		btn.inputParams	= new object[] { (TabType) int.Parse(child.name) };
		listTabs.Add(child);
		
		child			= thisTransform.Find("Tabs/2");
		btn				= child.GetComponent<UIButtonMessage>();
		btn.target 		= gameObject;
		btn.functionName = "EventChangeTab";
		btn.inputParams	= new object[] { (TabType) int.Parse(child.name) };
		listTabs.Add(child);
		
		child			= thisTransform.Find("Tabs/3");
		btn				= child.GetComponent<UIButtonMessage>();
		btn.target 		= gameObject;
		btn.functionName = "EventChangeTab";
		// The fourth tab is offset by 3, so its name "3" maps to 6, which is WAR_TOURNAMENT.
		btn.inputParams	= new object[] { (TabType) (int.Parse(child.name)+3) };
		listTabs.Add(child);

		myLeagueContent 	= thisTransform.Find("MyLeague").gameObject.GetComponent<UIMyLeagueContent>();
		myLeagueContent.Init();
		Utils.SetActive(myLeagueContent.gameObject, false);
		listContents.Add(myLeagueContent.gameObject);

		topClansContent = thisTransform.Find("TopClansContent").gameObject.GetComponent<UITopClansContent>();
		topClansContent.Init();
		Utils.SetActive(topClansContent.gameObject, false);
		listContents.Add(topClansContent.gameObject);
		
		warTournamentContent = thisTransform.Find("TopWarTournamentContent").gameObject.GetComponent<UIWarTournamentContent>();
		warTournamentContent.Init();
		Utils.SetActive(warTournamentContent.gameObject, false);
		listContents.Add(warTournamentContent.gameObject);

		topPlayersContent = thisTransform.Find("TopPlayersContent").gameObject.GetComponent<UITopPlayersContent>();
		topPlayersContent.Init();
		Utils.SetActive(topPlayersContent.gameObject, false);
		listContents.Add(topPlayersContent.gameObject);
		
		// This only starts the clan request; the result arrives later through the named callbacks.
		LoadClanFirst ();
	}

	public void ShowLoading()
	{
		UIManager.Instance.ShowLoadingIndicator();
	}
	
	public void HideLoading()
	{
		UIManager.Instance.HideLoadingIndicator();
	}

	public void CloseAll ()
	{
		UIPopup.Instance.CloseAll();
	}

	public override void HandleClosePopupCallback ()
	{
		// Closing tears everything down: the popup destroys itself and clears UIPopup's reference,
		// so a later open must build a fresh one.
		ResetContents();
		HideLoading();
		base.HandleClosePopupCallback ();
		Clan.Reset ();
		Destroy (gameObject);
		UIPopup.Instance.popupLeaderboard = null;
	}
	
	private void LoadClanFirst() {
		if (AccountManager.HasJoinedClan()) {
			SFSConnector.Self.LoadClan(AccountManager.clanId, gameObject, "LoadClanCallbackFirst", "LoadClanErrorCallback");
		}
	}
	
	private void LoadClanCallbackFirst(JSONObject clanJsonObject) {
		// Stores the loaded clan and sets Clan.you to the member matching the signed-in player. If
		// several match, the last one wins; if none match, Clan.you keeps its old value.
		Clan.current = new Clan(clanJsonObject);
		
		for (int i = 0; i < Clan.current.users.Count; i++)
		{
			ClanUserInfo user = Clan.current.users[i];
			if (user.GetUserId() == AccountManager.userId)
			{
				Clan.you = user;
			}
		}
	}
	
	public void LoadClanErrorCallback(int error) {
	}
	
	/// <summary>
	/// Shows the back button with a tab to return to. When inputParams holds two entries, left
	/// there by a profile view, the second entry is kept, so [friendsContent, TOP_CLANS] becomes
	/// [TOP_CLANS]. Otherwise type becomes the target. This relies on inputParams being non-null,
	/// which Open ensures through HideBtnBack.
	/// </summary>
	public void ShowBtnBack(TabType type)
	{
		NGUITools.SetActive(btnBack.gameObject, true);
		
		btnBack.functionName = "EventBack";
		
		if(btnBack.inputParams.Length > 1)
		{
			btnBack.inputParams = new object[1] { btnBack.inputParams[1] };
		}
		else
		{
			btnBack.inputParams = new object[1] { type };
		}
	}

	/// <summary>
	/// Pushes the hidden content object in front of any pending tab target. For example,
	/// [TOP_CLANS] becomes [friendsContent, TOP_CLANS], and an empty array becomes
	/// [friendsContent].
	/// </summary>
	public void ShowBtnBackWhenViewProfile(GameObject currentGameOject)
	{
		NGUITools.SetActive(btnBack.gameObject, true);
		
		btnBack.functionName = "EventBackWhenViewProfile";
		
		if(btnBack.inputParams != null && btnBack.inputParams.Length > 0)
		{
			btnBack.inputParams = new object[2] { currentGameOject, btnBack.inputParams[0] };
		}
		else
		{
			btnBack.inputParams = new object[1] { currentGameOject };
		}
	}
	
	void HideBtnBack()
	{
		// Empties the stack so that a later ShowBtnBackWhenViewProfile finds no earlier target.
		btnBack.inputParams	= new object[] { };
		NGUITools.SetActive(btnBack.gameObject, false);
	}
	
	/// <summary>
	/// Returns to the tab held in the first parameter, restyling the headers and showing that tab's
	/// panel.
	/// </summary>
	void EventBack(UIButtonMessage button)
	{
		ChangeTab((TabType) button.inputParams[0]);
		ChangeContent((TabType) button.inputParams[0]);
		tableTabs.Reposition();
	}
	
	
	void EventBackWhenViewProfile(UIButtonMessage button)
	{
		// Acts only while the profile content is showing. It then restores the hidden object, and
		// either falls back to the saved tab or hides the button when no tab remains.
		if(viewProfile.viewProfileContent.gameObject.activeSelf)
		{
			Utils.SetActive(viewProfile.gameObject, false);
			Utils.SetActive((GameObject) button.inputParams[0], true);
			
			if(button.inputParams.Length > 1)
			{
				ShowBtnBack((TabType) button.inputParams[1]);
			}
			else
			{
				button.inputParams = new object[] { };
				HideBtnBack();
			}
		}
	}
	
	public override void ClosePopup ()
	{
		base.ClosePopup ();
	}
	
	public void EventChangeTab (UIButtonMessage button)
	{
		// The war log position is reset on every tab click, even when the tab does not change.
		warLog.ResetPositionWarLog();
		TabType type = (TabType) button.inputParams[0];
		if (type != currentTab) {
			ChangeTab(type);
			ChangeContent(type);
		}
	}
	
	public void OpenWarLog () {
		// Points the back button at TOP_CLANS, so leaving the war log returns to that tab.
		ShowBtnBack(TabType.TOP_CLANS);
		NGUITools.SetActive(warLog.gameObject, true);
		warLog.Init ();
	}
	
	public void Open (TabType type)
	{
		// Only the tab header is styled here. The panel itself is shown later, when
		// HandleOpenPopupCallback passes tempTab to ChangeContent.
		base.Open();
		
		HideBtnBack();
		UISearchClanContent.isOpeningClan = false;
		
		tempTab = type;
		ChangeTab(type);
	}
	
	public override void HandleOpenPopupCallback ()
	{
		base.HandleOpenPopupCallback ();
		
		RepositionTable(tempTab);
	}
	
	private void RepositionTable (TabType type) {
		ChangeContent(type);
	}

	void ResetContents ()
	{
		topPlayersContent.ResetAll();
	}
	
	/// <summary>
	/// fromType is used only for VIEW_CLAN, where it becomes the back button's return tab.
	/// </summary>
	public void ChangeContent (TabType type, TabType fromType = TabType.SEARCH_CLANS)
	{
		if(mViewProfile)
		{
			Utils.SetActive(mViewProfile.gameObject, false);	
		}
		
		// All registered panels are hidden first, so only the chosen one stays active.
		foreach (GameObject content in listContents)
		{
			if (content.active)
			{
				NGUITools.SetActive(content, false);
			}
		}
		
		if (type != TabType.VIEW_CLAN)
		{
			currentTab = type;
		}
		
		currentTab = type;
		HideLoading();
		
		switch (type)
		{
		case TabType.MY_LEAGUE:
			Utils.SetActive(myLeagueContent.gameObject, true);
			HideBtnBack();
			
			myLeagueContent.Open ();
			break;
		case TabType.TOP_CLANS:
			NGUITools.SetActive(topClansContent.gameObject, true);
			HideBtnBack();
			
			topClansContent.Open();
			break;		
		case TabType.TOP_PLAYERS:
			HideBtnBack();
			
			topPlayersContent.Open();
			break;
		// This panel and the next two are created from prefabs on first use and registered in
		// listContents, so later switches hide them.
		case TabType.SEARCH_CLANS:
			if (searchClansContent == null) {
				GameObject go = NGUITools.AddChild (gameObject, Resources.Load(Global.uiPrefabPath + "Leaderboard/SearchClanContent", typeof (GameObject)) as GameObject);
				go.name = "SearchClanContent";
				searchClansContent = go.GetComponent<UISearchClanContent>();	
				searchClansContent.Init ();
				listContents.Add (searchClansContent.gameObject);
				
			}
			Utils.SetActive(searchClansContent.gameObject, true);
			HideBtnBack();
			
			searchClansContent.Open (false);
			break;
		case TabType.FRIENDS:
			
			if (uiFriendsContent == null) {
				GameObject goFrien = NGUITools.AddChild (gameObject, Resources.Load(Global.uiPrefabPath + "Leaderboard/FriendsContent", typeof (GameObject)) as GameObject);
				goFrien.name = "FriendsContent";
				uiFriendsContent = goFrien.GetComponent<UIFriendsContent>();	
				uiFriendsContent.Init ();
				listContents.Add (uiFriendsContent.gameObject);
				
			}
			Utils.SetActive(uiFriendsContent.gameObject, true);
			HideBtnBack();
			
			uiFriendsContent.Open ();
			break;
		case TabType.VIEW_CLAN:
			if (viewClanContent == null) {
				GameObject goView = NGUITools.AddChild (gameObject, Resources.Load(Global.uiPrefabPath + "Leaderboard/ViewClanContent", typeof (GameObject)) as GameObject);
				goView.name = "ViewClanContent";
				viewClanContent = goView.GetComponent<UIViewClanContent>();	
				viewClanContent.Init ();
				listContents.Add (viewClanContent.gameObject);
				
			}
			Utils.SetActive(viewClanContent.gameObject, true);
			ShowBtnBack(fromType);
			
			viewClanContent.Open (true, false, false);
			break;
		case TabType.WAR_TOURNAMENT:
			NGUITools.SetActive(warTournamentContent.gameObject, true);
			HideBtnBack();
			
			warTournamentContent.Open ();
			break;
		default: break;
		}
		
		// Any switch also closes an open war log.
		if (warLog != null && warLog.gameObject.activeSelf)
		{
			NGUITools.SetActive(warLog.gameObject, false);
		}
	}
	
	public void ChangeTab (TabType type)
	{
		foreach (Transform tab in listTabs)
		{
			UILabel label = tab.Find("Label").GetComponent<UILabel>();
			// Tab 3 is also active for WAR_TOURNAMENT. Because tab names are compared with the raw
			// enum value, SEARCH_CLANS (3) highlights tab 3 as well.
			if (int.Parse(tab.name) == (int) type ||
				(int.Parse(tab.name) == 3 && type == TabType.WAR_TOURNAMENT) ) {
				tab.Find("Background").GetComponent<UISprite>().spriteName = "MainPanel_Tab_Active";
				label.color = Color.white;
				label.effectStyle = UILabel.Effect.None;
			} else {
				tab.Find("Background").GetComponent<UISprite>().spriteName = "MainPanel_Tab_Inactive";
				label.color = Color.white;
				label.effectStyle = UILabel.Effect.OutlineAndShadow;
			}
		}
	}
	
	public void Destroy ()
	{
		if(thisTransform != null)
		{
			Destroy (gameObject);
		}
		
	}

	/// <summary>
	/// Back handling replays the on-screen back button's current action while that button is
	/// visible, and closes the popup only when it is hidden.
	/// </summary>
	public override void ClosePopupByBtnBack ()
	{
		if(btnBack.gameObject.activeSelf)
		{
			if(btnBack.functionName == "EventBackWhenViewProfile")
			{
				EventBackWhenViewProfile(btnBack);
			}
			else
			{
				EventBack(btnBack);	
			}
			
		}
		else
		{
			ClosePopup();
		}
	}
}

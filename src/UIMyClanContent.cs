/*
 * Shows the member list of a clan in a draggable NGUI table, with a tip box of actions for each
 * member. Open clears the table and requests the clan for AccountManager.clanId. LoadClanCallback
 * stores the reply in Clan.current, and Display then spawns one pooled row per member plus a title
 * row holding the clan's stats and buttons. Clicking a row opens the tip box beside it, showing
 * only the actions ClanRole allows from the viewer's role toward that member; each action opens a
 * confirm popup. Init must run first because it caches the transforms and wires every button the
 * other methods rely on.
 */
using System;
using UnityEngine;
using Boomlagoon.JSON;
using System.Collections;
using System.Collections.Generic;

public class UIMyClanContent : MonoBehaviour
{
	/// <summary>
	/// Cached in Init; Destroy checks it to tell whether Init ever ran.
	/// </summary>
	private Transform thisTransform;
	
	private UILabel lblName;
	
	private UILabel lblTotalPoints;
	
	private UILabel lblMembers;
	
	private UILabel lblRequiredTrophies;
	
	private UILabel lblType;
	
	private UIButtonMessage btnWarLog;
	
	private UIButtonMessage btnLeave;
	
	private UIButtonMessage btnEdit;
	
	/// <summary>
	/// Scratch reference reused while wiring buttons, so it holds whichever button was configured
	/// last.
	/// </summary>
	private UIButtonMessage btn;
	
	private UITable uiTable;
	
	private Transform child;
	
	private UILabel nameLable;
	
	private UIDraggableCamera draggableCamera;

	private Camera cam;

	private bool mIsVisible;
	
	private Vector2 pos;

	private bool isLoaded = false;
	
	private UILabel lblRowIndex;
	
	private UILabel lblRowLevel;
	
	private UILabel lblRowClan;
	
	private UILabel lblRowClanStatus;
	
	private UILabel lblTroopsDonatedValue;
	
	private UILabel lblTroopsReceivedValue;
	
	private UILabel lblTrophyNumber;
	
	/// <summary>
	/// Set by Display when a member reports IsOwner; AddTitle reads it to decide whether the edit
	/// button is visible.
	/// </summary>
	private ClanUserInfo clanOwner = null;

	private ClanUserInfo clanCoLeader = null;

	/// <summary>
	/// Member of the last clicked row; every tip box action handler reads it.
	/// </summary>
	private ClanUserInfo selectedClanUser = null;

	private GameObject lastClickedRow = null;

	private bool startUpdate = false;

	/// <summary>
	/// Set by AddTitle to the spawned title row's final "00_"-prefixed name, so UpdateUsername can
	/// skip that row.
	/// </summary>
	private string titleBoxName;

	private UIAnchor backgroundAnchor;

	private UIStretch backgroundStretch;

	private UISprite tipBoxBackground;

	/// <summary>
	/// Index into Clan.current.users of the row whose tip box is open, -1 before any click;
	/// clicking the same row again closes the box.
	/// </summary>
	private int currentIndex = -1;

	/// <summary>
	/// World-space vertical offset placing the tip box camera just below the list camera in
	/// EventClickRow.
	/// </summary>
	private float cameraGap = -0.15f;

	private Transform tipboxContent = null;

	ViewClanRowScript viewClanRowScript;
	
	/// <summary>
	/// True while a LoadClan request is pending; both callbacks and OnDisable clear it so a later
	/// Open can send a new request.
	/// </summary>
	bool isLoadingData = false;
	
	/// <summary>
	/// Seconds elapsed since the last kick, recomputed each time it is used.
	/// </summary>
	int kickTimeCountDown = 0;

	public Camera cameraTipBox;

	public Transform tipBox;

	public UITable actionUiTable;

	public UIWarLogContent uiWarLogContent;

	/// <summary>
	/// Looks up children by fixed hierarchy paths, so renaming any of them in the prefab makes Find
	/// return null and the chained GetComponent throw. Each tip box button gets this object as its
	/// target and the name of the handler that UIButtonMessage sends.
	/// </summary>
	public void Init() {
		thisTransform = this.transform;

		// The root's own button hides the tip box, so a click on the panel background closes it.
		btn = thisTransform.GetComponent<UIButtonMessage>();
		btn.target = this.gameObject;
		btn.functionName = "HideTipbox";

		cam = thisTransform.Find("Camera").GetComponent<Camera>();
		uiTable = thisTransform.Find("DragContent").GetComponent<UITable>( );
		draggableCamera = thisTransform.Find ("Camera").GetComponent<UIDraggableCamera>();
		// Drag events from the list camera arrive in OnDragReleased.
		draggableCamera.eventHandler = (this.gameObject);
		draggableCamera.eventName = "OnDragReleased";
		
		btn = tipBox.Find("Content/Table/00_BtnViewProfile").GetComponent<UIButtonMessage>( );
		btn.target = this.gameObject;
		btn.functionName = "EventViewProfile";
		
		btn = tipBox.Find("Content/Table/01_BtnVisit").GetComponent<UIButtonMessage>( );
		btn.target = this.gameObject;
		btn.functionName = "EventVisit";
		
		btn = tipBox.Find("Content/Table/02_BtnPromoteLeader").GetComponent<UIButtonMessage>( );
		btn.target = this.gameObject;
		btn.functionName = "EventPromoteToClanLeader";
		
		btn = tipBox.Find("Content/Table/03_BtnPromoteCoLeader").GetComponent<UIButtonMessage>( );
		btn.target = this.gameObject;
		btn.functionName = "EventPromoteToClanCoLeader";
		
		btn = tipBox.Find("Content/Table/04_BtnPromoteElder").GetComponent<UIButtonMessage>( );
		btn.target = this.gameObject;
		btn.functionName = "EventPromoteToClanElder";
		
		btn = tipBox.Find("Content/Table/05_BtnDemote").GetComponent<UIButtonMessage>( );
		btn.target = this.gameObject;
		btn.functionName = "EventDemoteToClanMember";
		
		btn = tipBox.Find("Content/Table/06_BtnDemoteElder").GetComponent<UIButtonMessage>( );
		btn.target = this.gameObject;
		btn.functionName = "EventDemoteToClanElder";
		
		btn = tipBox.Find("Content/Table/07_BtnKickOut").GetComponent<UIButtonMessage>( );
		btn.target = this.gameObject;
		btn.functionName = "EventKickOut";
		
		// The tip box is switched on only long enough for GrayScale to act on btn, which at this
		// point is the kick-out button, then hidden again.
		NGUITools.SetActive(tipBox.gameObject, true);
		if (Global.isViewingOther) {
				GrayScale.SetGrayScale(btn.gameObject, true);
			} 

		NGUITools.SetActive(tipBox.gameObject, false);		
		
		isLoaded = false;
		// Cached because EventClickRow moves this content to keep the tip box inside the camera
		// view.
		tipboxContent = tipBox.Find("Content");
		NGUITools.SetActive(tipBox.gameObject, false);

		backgroundAnchor = tipBox.Find("Content/Background").GetComponent<UIAnchor>();
		backgroundStretch = tipBox.Find("Content/Background").GetComponent<UIStretch>();
		tipBoxBackground = tipBox.Find("Content/Background").GetComponent<UISprite>();
		nameLable = tipBox.Find("Content/Label").GetComponent<UILabel>();

		// The UHD padding is exactly double the normal one: (-46, -110) against (-23, -55).
		if(Global.isUHD) {
			backgroundStretch.borderPadding = new Vector2(-46f, -110f);
		} else {
			backgroundStretch.borderPadding = new Vector2(-23f, -55f);
		}	
	}

	/// <summary>
	/// Any drag start hides the tip box, so it is not left beside a row that has scrolled away.
	/// </summary>
	private void OnDragReleased(bool dragStarted) {
		if(dragStarted) {
			HideTipbox();
		}
	}
	
	/// <summary>
	/// Rows carrying ViewClanRowScript go back to the pool for AddRow to reuse; any other child is
	/// destroyed outright. Reposition then re-lays out the emptied table.
	/// </summary>
	public void ClearTableContent() {
		foreach( Transform tbl in uiTable.children ) {
			if( tbl != null ) {
				if(tbl.GetComponent<ViewClanRowScript>() != null) {
					MyPoolManager.Despawn(tbl);
				} else {
					DestroyImmediate(tbl.gameObject);
				}
			}
		}
		uiTable.Reposition();
	}

	public void ClearOnClose() {
		isLoaded = false;
	}

	/// <summary>
	/// isLoaded is reset first, so only a request that is still pending blocks the reload below.
	/// The load is asynchronous; its result arrives through the named callbacks on this gameObject.
	/// </summary>
	public void Open() {
		isLoaded = false;
		NGUITools.SetActive(tipBox.gameObject, false);
		
		if( !isLoaded && !isLoadingData) {
			ClearTableContent();
			isLoadingData = true;
			SFSConnector.Self.LoadClan (AccountManager.clanId, gameObject, "LoadClanCallback", "LoadClanErrorCallback");
		}
	}
	
	/// <summary>
	/// Clearing the flag here means a request still pending when the panel was hidden cannot block
	/// the next Open.
	/// </summary>
	void OnDisable() {
		isLoadingData = false;
	}
	
	/// <summary>
	/// The flags change only after Display has built the table from the new Clan.current.
	/// </summary>
	public void LoadClanCallback(JSONObject clanJsonObject)
	{
		Clan.current = new Clan(clanJsonObject);
		Display( );
		
		isLoaded = true;
		isLoadingData = false;
	}
	
	/// <summary>
	/// Error 1 is remapped to 34 before its message text is looked up. The table stays empty
	/// because Open already cleared it.
	/// </summary>
	public void LoadClanErrorCallback(int error)
	{
		if(error == 1)
			error = 34;

		isLoadingData = false;
		
		HUDRoot.Instance.AddFlyText (Vector3.zero, ServerError.ToString( error ), Color.red, 0f, 2f, false, 1f, 0f, 0.5f);
	}

	/// <summary>
	/// Returns early when the table already has children, so a repeated callback without
	/// ClearTableContent adds no duplicate rows.
	/// </summary>
	private void Display()
	{
		if(uiTable.children.Count > 0) {
			return;
		}
		startUpdate = false; 
		NGUITools.SetActive(tipBox.gameObject, false);
		
		int count = Clan.current.users.Count;
		// Reset before the loop so an entry from a previously shown clan cannot survive.
		Clan.you = null;
		for (int i=0; i<count; i++) {
			ClanUserInfo users = Clan.current.users[i];
			if(users.IsOwner()) {
				clanOwner = Clan.current.users[i];
			}
			// Clan.you is set only when your id is found in this clan. When viewing a clan you are
			// not in, it stays null.
			if(users.GetUserId() == AccountManager.userId) {
				Clan.you = users;
			}
			// Rank shown is 1-based, so the user at index 0 appears as "1". The "N0" format gives
			// whole numbers with culture group separators, for example 12345 becomes "12,345" in
			// an English culture.
			AddRow (i, (i + 1).ToString(), users.level.ToString (), users.league , users.name, users.GetRole(), users.troopsDonated.ToString("N0"), users.troopsReceived.ToString("N0"), users.trophies.ToString("N0"), users.rankChanged, Clan.current.users.Count);
		}
		
		AddTitle ();
		
		uiTable.Reposition();
	}
	
	/// <summary>
	/// Waits one frame so labels have their new sizes, then repositions each member row's
	/// NameTable, skipping the title row by its stored name.
	/// </summary>
	private IEnumerator UpdateUsername() {
		yield return null;
		for(int i = 0; i < uiTable.children.Count; i++) {
			if(uiTable.children[i].name != titleBoxName) {
				uiTable.children[i].Find("Child/NameTable").GetComponent<UITable>().Reposition();
			}
		}

		startUpdate = true;
	}

	private void AddTitle()
	{
		// Language code 1 selects the Arabic title prefab.
		titleBoxName = Localization.GetLanguageCode() == 1 ? "0TitleBoxArabic" : "0TitleBox";

		child = MyPoolManager.Spawn(titleBoxName, false, true);
		NGUITools.AddChildNoInstantiate(uiTable.gameObject, child.gameObject, false);
		// The prefix is added only after spawning, since Spawn takes the plain prefab name.
		titleBoxName = "00_" + titleBoxName;
		child.name = titleBoxName;
		
		child.Find("Child/TextAlignLeft/ClanName").GetComponent<UILabel>().text = Clan.current.name;
		child.Find("Child/TextAlignLeft/Description").GetComponent<UILabel>().text = ClanMessage.ParseMessage(Clan.current.description);
		child.Find("Child/TextAlignRight/LblTotalPoints").GetComponent<UILabel>().text = Clan.current.GetPoints().ToString();
		child.Find("Child/TextAlignRight/LblMembers").GetComponent<UILabel>().text = Clan.current.GetMembersStat();
		child.Find("Child/TextAlignRight/LblType").GetComponent<UILocalize>().SetText(Clan.current.GetType());
		child.Find("Child/TextAlignRight/LblRequiredTrophies").GetComponent<UILabel>().text = Clan.current.requiredTrophies.ToString();
		child.Find("Child/ClanIcon").GetComponent<UISprite>().spriteName = UIClanContent.GetFlagSpriteName(Clan.current.symbol);
		// The join button never shows on this panel.
		Utils.SetActive (child.Find ("Child/ButtonGrid/04_BtnJoin").gameObject, false);
		btnWarLog = child.Find("Child/ButtonGrid/01_BtnWarLog").GetComponent<UIButtonMessage>();
		btnLeave = child.Find("Child/ButtonGrid/03_BtnLeave").GetComponent<UIButtonMessage>();
		// When viewing another player's clan, the leave, edit and war log buttons are all hidden.
		if (Global.isViewingOther) {
			Utils.SetActive(btnLeave.gameObject, false);
			NGUITools.SetActive(child.Find ("Child/ButtonGrid/02_BtnEdit").gameObject, false);
			NGUITools.SetActive(btnWarLog.gameObject, false);
		} else {
			btnWarLog.target = this.gameObject;
			btnWarLog.functionName = "EventWarLog";
			NGUITools.SetActive(btnWarLog.gameObject, true);
			btnLeave.target = this.gameObject;
			btnLeave.functionName = "EventLeave";
			Utils.SetActive(btnLeave.gameObject, true);
			
			btn = child.GetComponent<UIButtonMessage>( );
			btn.target = this.gameObject;
			btn.functionName = "HideTipbox";
			
			btn = child.Find("Child/ButtonGrid/02_BtnEdit").GetComponent<UIButtonMessage>();
			btn.target = this.gameObject;
			btn.functionName = "EventEdit";
			NGUITools.SetActive(btn.gameObject, true);

			// Edit stays visible only for the owner, and the next check re-enables it for a
			// co-leader; an elder of their own clan, for example, sees it hidden.
			if(clanOwner == null || clanOwner.GetUserId() != AccountManager.userId) {
				NGUITools.SetActive(btn.gameObject, false);
			}

			if(Clan.you != null && Clan.you.IsCoLeader()) {
				NGUITools.SetActive(btn.gameObject, true);
			}
		}

		// Dragging on the title row scrolls the same camera as the member rows.
		child.GetComponent<UIDragCamera>().draggableCamera = draggableCamera;
		child.localScale = new Vector3(1f,1f,1f);
		child.Find("Child/ButtonGrid").GetComponent<UIGrid>().Reset();
	}
	
	/// <summary>
	/// Takes values already formatted as strings; arrayIndex also goes into the button's
	/// inputParams so EventClickRow can find the member in Clan.current.users.
	/// </summary>
	private void AddRow(int arrayIndex, string index, string level, int league, string clanName, string clanStatus, string troopsDonated, string troopsReceived, string trophies, int rankChanged, int userCount)
	{
		child = MyPoolManager.Spawn("ViewClanRow", false, true);
		
		viewClanRowScript = child.GetComponent<ViewClanRowScript>( );
		
		NGUITools.AddChildNoInstantiate(uiTable.gameObject, child.gameObject, false);
		
		child.name = Utils.GetSortCharacters(arrayIndex) + "_ViewClanRow";
		btn = child.GetComponent<UIButtonMessage>( );
		btn.target = this.gameObject;
		btn.functionName = "EventClickRow";
		btn.inputParams = new object[]{arrayIndex, clanName};

		// The viewer's own row gets the dark background and has its name background hidden.
		if(Clan.current.users[arrayIndex].GetUserId() == AccountManager.userId) {
			child.Find("Child/Background").GetComponent<UISprite>().spriteName = "MainPanel_Subpanel_dark";
			child.Find("Child/NameTable/MBackground").gameObject.SetActive(false);
		} else {
			child.Find("Child/Background").GetComponent<UISprite>().spriteName = "MainPanel_Subpanel";
			child.Find("Child/NameTable/MBackground").gameObject.SetActive(true);
		}

		viewClanRowScript.iconRank.spriteName = (string) UILeaderboard.rankIcons[3];
		viewClanRowScript.dragCamera.draggableCamera = draggableCamera;
		viewClanRowScript.lblIndex.text = index;

		viewClanRowScript.levelLabel.text = level;

		// The label first resizes freely at half scale to measure the name; if it comes out wider
		// than 350 it is capped at 350 and switched to shrink. The reset to ResizeFreely matters
		// because a pooled row may still carry ShrinkContent from an earlier use.
		viewClanRowScript.lblClan.overflowMethod = UILabel.Overflow.ResizeFreely;
		viewClanRowScript.lblClan.transform.localScale = new Vector3(0.5f,0.5f,1f);
		viewClanRowScript.lblClan.text = Utils.ChatUnescape(clanName);
		if(viewClanRowScript.lblClan.width > 350) {
			viewClanRowScript.lblClan.overflowMethod = UILabel.Overflow.ShrinkContent;
			viewClanRowScript.lblClan.width = 350;
		}

		viewClanRowScript.nameTable.Reset();

		NGUITools.SetActive(viewClanRowScript.lblClanStatus.gameObject, true);
		viewClanRowScript.lblClanStatus.text = Localization.instance.Get(clanStatus);
		NGUITools.SetActive(viewClanRowScript.iconClan.gameObject, true);
		viewClanRowScript.iconClan.spriteName = UIClanContent.GetFlagSpriteName(Clan.current.symbol);
		viewClanRowScript.troopsDonated.transform.Find("LblTroopsDonatedValue").GetComponent<UILabel>().text = troopsDonated;
		viewClanRowScript.troopsReceived.transform.Find("LblTroopsReceivedValue").GetComponent<UILabel>().text = troopsReceived;
		viewClanRowScript.trophyNumb.text = trophies;

		// With a single member the rank change markers are hidden entirely.
		if(userCount == 1) {
			ShowRankStatus(child.transform, rankChanged, false);
		} else {
			ShowRankStatus(child.transform, rankChanged, true);
		}

		child.localScale = new Vector3(1f,1f,1f);
		child.localPosition = new Vector3(0f,0f,-1f);

		// A league of zero or less shows the blank badge and no level text.
		if(league > 0) {
			viewClanRowScript.leagueIcon.spriteName = UIMyLeagueContent.leagueSpriteNames[HUDUser.Instance.GetLeagueType( league )];
			viewClanRowScript.leagueLevel.text = HUDUser.Instance.GetLeagueLevelString( league );
		} else {
			viewClanRowScript.leagueIcon.spriteName = "LeagueBadge_Blank";
			viewClanRowScript.leagueLevel.text = string.Empty;
		}
	}

	/// <summary>
	/// Negative values mean the member moved up and positive values down; for example -3 shows the
	/// up symbol with a green "3", 2 shows the down symbol with a red "2", and 0 shows the equal
	/// marker. The label is cleared first so a pooled row shows no stale number.
	/// </summary>
	private void ShowRankStatus(Transform row, int aValue, bool showRank) {

		UITopClansContent.RankStatus rankStatus = UITopClansContent.RankStatus.KEEP;
		
		if(aValue < 0) {
			rankStatus = UITopClansContent.RankStatus.UP;
		} else if(aValue > 0) {
			rankStatus = UITopClansContent.RankStatus.DOWN;
		}
		
		aValue = Mathf.Abs(aValue);
		
		Transform rankChange = row.Find("Child/RankStatus/Change");
		Transform keep = row.Find("Child/RankStatus/Equal");
		UILabel lbl = rankChange.Find("Label").GetComponent<UILabel>();
		
		lbl.text = string.Empty;
		
		if(!showRank) {
			NGUITools.SetActive(rankChange.gameObject, false);
			NGUITools.SetActive(keep.gameObject, false);
			return;
		}
		
		switch(rankStatus) {
		case UITopClansContent.RankStatus.KEEP:
			NGUITools.SetActive(keep.gameObject, true);
			NGUITools.SetActive(rankChange.gameObject, false);
			break;
			
		case UITopClansContent.RankStatus.UP:
			NGUITools.SetActive(keep.gameObject, false);
			NGUITools.SetActive(rankChange.gameObject, true);
			rankChange.Find("Icon").GetComponent<UISprite>().spriteName = "WentUpSymbol";
			lbl.text = aValue.ToString();
			lbl.color = Color.green;
			break;
			
		case UITopClansContent.RankStatus.DOWN:
			NGUITools.SetActive(keep.gameObject, false);
			NGUITools.SetActive(rankChange.gameObject, true);
			rankChange.Find("Icon").GetComponent<UISprite>().spriteName = "WentDownSymbol";
			lbl.text = aValue.ToString();
			lbl.color = Color.red;
			break;
		}
	}
	
	private void EventVisit()
	{
		UIManager.Instance.EvenVisit(selectedClanUser.userId);
	}
	
	/// <summary>
	/// Each promote and demote handler closes open popups without animation, opens a confirm popup
	/// carrying the selected member as an SFS object, and hides the tip box whether or not a member
	/// is selected.
	/// </summary>
	private void EventPromoteToClanLeader(GameObject obj)
	{
		if(selectedClanUser != null) {
			UIPopup.Instance.CloseAllNoAnimation();
			UIManager.Instance.OpenPopupConfirm(UIPopup.PopupType.PROMOTE_TO_CLAN_LEADER, selectedClanUser.ToSFSObject());
		}

		NGUITools.SetActive(tipBox.gameObject, false);
	}
	
	private void EventPromoteToClanCoLeader(GameObject obj)
	{
		if(selectedClanUser != null) {
			UIPopup.Instance.CloseAllNoAnimation();
			UIManager.Instance.OpenPopupConfirm(UIPopup.PopupType.PROMOTE_TO_CLAN_COLEADER, selectedClanUser.ToSFSObject());
		}

		NGUITools.SetActive(tipBox.gameObject, false);
	}
	
	private void EventPromoteToClanElder(GameObject obj)
	{
		if(selectedClanUser != null) {
			UIPopup.Instance.CloseAllNoAnimation();
			UIManager.Instance.OpenPopupConfirm(UIPopup.PopupType.PROMOTE_TO_CLAN_ELDER, selectedClanUser.ToSFSObject());
		}

		NGUITools.SetActive(tipBox.gameObject, false);
	}
	
	private void EventDemoteToClanMember(GameObject obj)
	{
		if(selectedClanUser != null) {
			UIPopup.Instance.CloseAllNoAnimation();
			UIManager.Instance.OpenPopupConfirm(UIPopup.PopupType.DEMOTE_TO_CLAN_MEMBER, selectedClanUser.ToSFSObject());
		}
		
		NGUITools.SetActive(tipBox.gameObject, false);
	}
	
	private void EventDemoteToClanElder(GameObject obj)
	{
		if(selectedClanUser != null) {
			UIPopup.Instance.CloseAllNoAnimation();
			UIManager.Instance.OpenPopupConfirm(UIPopup.PopupType.DEMOTE_TO_CLAN_ELDER, selectedClanUser.ToSFSObject());
		}
		
		NGUITools.SetActive(tipBox.gameObject, false);
	}
	
	/// <summary>
	/// Outside visit mode, kicking waits out a cooldown measured from
	/// AccountManager.lastKickMemberTime; with no recorded kick the confirm popup opens at once.
	/// When visiting, only a message appears and the tip box stays open.
	/// </summary>
	private void EventKickOut(GameObject obj)
	{
		if (!Global.isViewingOther) {
			if(selectedClanUser != null) {
				if(AccountManager.lastKickMemberTime != null)
				{
					// Elapsed server time since the last kick, truncated to whole seconds. If the
					// cooldown were 3600 and 600 seconds had passed, the message would show 3000
					// seconds formatted by Utils.GetTime.
					kickTimeCountDown = (int) (SFSConnector.GetCurrentServerTime().Subtract((DateTime)AccountManager.lastKickMemberTime).TotalSeconds);
					if(kickTimeCountDown < GameConstants.KICK_OUT_COOLDOWN_SECONDS)
					{				
						HUDRoot.Instance.AddFlyText (Vector3.zero, StringProcessor.GetProcessString("Kick_Member_Wait_Time", new string[]{"time"}, new string[]{Utils.GetTime(GameConstants.KICK_OUT_COOLDOWN_SECONDS - kickTimeCountDown, 2)}), Color.red, 0f, 2f, false, 1f, 0f, 0.5f);
					}
					else
					{
						UIPopup.Instance.CloseAllNoAnimation();
						UIManager.Instance.OpenPopupConfirm(UIPopup.PopupType.KICK_OUT_CLAN, selectedClanUser.ToSFSObject());
					}
				}
				else
				{
					UIPopup.Instance.CloseAllNoAnimation();
					UIManager.Instance.OpenPopupConfirm(UIPopup.PopupType.KICK_OUT_CLAN, selectedClanUser.ToSFSObject());
				}
			}
			
			NGUITools.SetActive(tipBox.gameObject, false);
		} else {
			HUDRoot.Instance.AddFlyText (Vector3.zero, Localization.instance.Get( "Cant_Kick_Member_When_Visit" ), Color.red, 0f, 2f, false, 1f, 0f, 0.5f);
		}
	}
	
	/// <summary>
	/// A second click on the row whose tip box is open closes it. The invite button is always
	/// hidden here.
	/// </summary>
	private void EventClickRow(UIButtonMessage button)
	{
		int index = (int) button.inputParams[0];

		if(tipBox.gameObject.active && currentIndex == index) {
			HideTipbox();
			return;
		}

		((Transform)tipBox.Find("Content/Table/08_BtnInvite")).gameObject.SetActive(false);
		lastClickedRow = button.gameObject;

		currentIndex = (int) button.inputParams[0];
		selectedClanUser = Clan.current.users[currentIndex];
		nameLable.text = Utils.ChatUnescape(button.inputParams[1].ToString());
		// Clicking your own row hides the box instead of opening it. When the viewer is not in
		// this clan, only the visit action is offered.
		if( selectedClanUser.GetUserId() != AccountManager.userId )
		{
			NGUITools.SetActive( tipBox.gameObject, true );
			tipboxContent.localPosition = Vector3.zero;
			List<ClanRole.Action> actions = null;
			if(Clan.you == null) {
				actions = new List<ClanRole.Action>( );
				actions.Add( ClanRole.Action.VISIT );
			}else
			{
				actions = ClanRole.GetActions( Clan.you.role, selectedClanUser.role );
			}
			SelectTipBoxActions( actions );
		}else
		{
			HideTipbox( );
		}

		// The tip box camera is aligned with the list camera plus cameraGap, and the box is moved
		// to the clicked row's height.
		actionUiTable.Reposition();
		cameraTipBox.transform.position = new Vector3(cameraTipBox.transform.position.x, cam.transform.position.y + cameraGap, cameraTipBox.transform.position.z);

		Utils.SetPositionY(tipBox, button.gameObject.transform.position.y);
		
		// Anchor and stretch are reset once to fit the new position, then disabled so they do not
		// undo the shift below.
		backgroundAnchor.Reset();
		backgroundStretch.Reset();

		backgroundAnchor.enabled = false;
		backgroundStretch.enabled = false;
				
		Vector3 topLeftCorner = tipBoxBackground.worldCorners[tipBoxBackground.worldCorners.Length - 1];
		Vector3 bottomRightCorner = NGUITools.GetSides(cameraTipBox)[3];

		// If the background's last world corner lies farther from the origin on y than the
		// camera's bottom side, the content moves up by the difference; for example a corner at
		// -1.3 against a bottom at -1.0 moves it up 0.3.
		if(Mathf.Abs(topLeftCorner.y) > Mathf.Abs(bottomRightCorner.y)) {
			tipboxContent.position = new Vector3(tipboxContent.position.x, tipboxContent.position.y + (Mathf.Abs(topLeftCorner.y) - Mathf.Abs(bottomRightCorner.y)), tipboxContent.position.z);
		}
}
	
	private void HideTipbox( ) {
		NGUITools.SetActive(tipBox.gameObject, false);
	}

	/// <summary>
	/// Walks FULL_ACTIONS alongside ACTION_BUTTONS by index, so ACTION_BUTTONS needs at least as
	/// many entries. Each matched action is removed from the caller's list, so one entry enables at
	/// most one button.
	/// </summary>
	private void SelectTipBoxActions( List<ClanRole.Action> actions )
	{
		for(int i = 0, iMax = ClanRole.FULL_ACTIONS.Count; i < iMax ; i++ )
		{
			int index = -1;
			for(int j = 0; j < actions.Count; j++) {
				if(actions[ j ] == (ClanRole.Action)ClanRole.FULL_ACTIONS[i]) {
					index = j;
					break;
				}
			}
			GameObject child = ((Transform)tipBox.Find( "Content/Table/" + ClanRole.ACTION_BUTTONS[i])).gameObject;
			if(index != -1) {
				NGUITools.SetActive( child, true );
				actions.RemoveAt( index );

				// The kick button is grayed while the cooldown runs and restored once it has
				// passed; with no recorded kick its gray state is left as it was.
				if(ClanRole.ACTION_BUTTONS[i] == "07_BtnKickOut") {
					if(AccountManager.lastKickMemberTime != null)
					{
						kickTimeCountDown = (int) (SFSConnector.GetCurrentServerTime().Subtract((DateTime)AccountManager.lastKickMemberTime).TotalSeconds);
						if(kickTimeCountDown >= GameConstants.KICK_OUT_COOLDOWN_SECONDS)
						{				
							GrayScale.SetNormal(child, true);
						}
						else
						{
							GrayScale.SetGrayScale(child, true);
						}
					}
				}
							  
			} else {
				NGUITools.SetActive( child, false );
			}
		}
	}

	/// <summary>
	/// Hides this panel and shows the war log; the back button is set to return to the my clan tab.
	/// </summary>
	private void EventWarLog() {
		NGUITools.SetActive(UIClan.Instance.tipboxPanel.gameObject, false);
		NGUITools.SetActive(UIClan.Instance.btnBack.gameObject, true);
		UIClan.Instance.btnBack.functionName = "EventBackToMyClan";
		UIClan.Instance.btnBack.inputParams = new object[]{UIClan.TabType.CLAN_CASTLE_MY_CLAN};
		NGUITools.SetActive(this.gameObject, false);
		NGUITools.SetActive(UIClan.Instance.warLog.gameObject, true);
		uiWarLogContent.Init();
	}
	
	/// <summary>
	/// Clearing functionName makes further clicks do nothing until AddTitle wires the button again.
	/// </summary>
	private void EventLeave(GameObject obj)
	{
		btnLeave.functionName = string.Empty;
		ClearOnClose();
		UIPopup.Instance.SetContent (UIPopup.PopupType.LEAVE_CLAN, null, null);
	}
	
	/// <summary>
	/// Both the loaded flag and the rows are cleared, so returning to this tab rebuilds the list
	/// from a fresh load.
	/// </summary>
	private void EventEdit(GameObject obj)
	{
		ClearOnClose();
		ClearTableContent();
		UIPopup.Instance.popupClan.ChangeContent(UIClan.TabType.CLAN_CASTLE_EDIT_CLAN, UIClan.TabType.CLAN_CASTLE_MY_CLAN, true);
		UIClan.Instance.isEditFromProfile = false;
	}

	/// <summary>
	/// Hides this panel and asks UIManager to load the selected member's profile; the back button
	/// is set to return to this panel.
	/// </summary>
	private void EventViewProfile()
	{
		Utils.Log ("View profile : " + selectedClanUser.userId);
		HideTipbox();
		Utils.SetActive (thisTransform.gameObject, false);

		UIClan.Instance.ShowBtnBackWhenViewProfile (this.gameObject);
		Utils.SetActive (UIClan.Instance.ccViewProfile.gameObject, true);
		UIManager.Instance.EvenViewProfile(selectedClanUser.userId, UIManager.Instance.gameObject);
	}
	
	/// <summary>
	/// Passes the loaded profile data to the view-profile panel.
	/// </summary>
	private void LoadDataViewProfileCallback(Sfs2X.Entities.Data.ISFSObject data) {
		UIClan.Instance.ccViewProfile.SetContent( data );
	}
	
	private void LoadDataViewProfileErrorCallback(int errorCode)
	{
		Utils.Log ("LoadDataViewProfileErrorCallback: " + errorCode);
	}
	
	/// <summary>
	/// Runs only after Init has cached thisTransform. Rows carrying ViewClanRowScript get their
	/// label overflow reset and stay under the table, other children are destroyed, and then the
	/// whole panel is returned to the pool.
	/// </summary>
	public void Destroy()
	{
		if( thisTransform != null )
		{
			foreach( Transform row in uiTable.children )
			{
				if( row != null )
				{
					viewClanRowScript = row.GetComponent<ViewClanRowScript>( );
					if( viewClanRowScript != null )
					{
						viewClanRowScript.lblClan.overflowMethod = UILabel.Overflow.ResizeFreely;
					} else {
						DestroyImmediate( row.gameObject );
					}
				}
			}
			
			uiTable.Reset( );
			
			MyPoolManager.Despawn(thisTransform);
		}
	}
}

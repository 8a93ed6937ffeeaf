/*
 * Shows one clan's details and member list, and runs the per-member actions and the join flow.
 * Init caches child objects by fixed path and wires buttons, so it must run before Open. Open
 * points both viewports at the calling screen's camera, clears the table and asks the server for
 * the clan in Clan.viewClanId. LoadClanCallback then replaces Clan.current, adds one row per
 * member with AddRow and a title box with AddTitle. Clicking a row opens a tip box whose buttons
 * act on selectedClanUser. startTimeConnect is shared by EventJoin, EventClickRow and the join
 * result handlers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Boomlagoon.JSON;
using Sfs2X.Entities.Data;
using UnityEngine;

/// <summary>
/// Buttons reach this object by method name through UIButtonMessage, so each Event* name must match
/// the functionName string set in Init, AddTitle or AddRow.
/// </summary>
public class UIViewClanContent : MonoBehaviour
{
	private Transform thisTransform;
	private UILabel lblTotalPoints;
	private UILabel lblMembers;
	private UILabel lblRequiredTrophies;
	private UILabel lblType;
	private UIButtonMessage btnLeave;
	private UIButtonMessage btnEdit;
	/// <summary>
	/// Scratch reference reused for every button that gets wired; each assignment overwrites the
	/// previous one.
	/// </summary>
	private UIButtonMessage btn;
	private UITable uiTable;
	private UITable actionUiTable;
	private Transform child;
	private Transform tipBox;
	private UIDraggableCamera draggableCamera;
	private Camera cam;
	private Camera cameraTipBox;
	/// <summary>
	/// Added to the list camera's y when the tip box camera is snapped in EventClickRow.
	/// </summary>
	private float cameraGap = -0.1f;
	/// <summary>
	/// Replaced in Init by localized text; sent as the request message with every JoinClan call.
	/// </summary>
	private string DEFAULT_MESSAGE = "Can i join please?";
	/// <summary>
	/// Index into Clan.current.users of the row whose tip box was last opened; -1 until a row is
	/// clicked.
	/// </summary>
	private int currentIndex = -1;
	
	/// <summary>
	/// Holds the clan id between FindSFSServer and SwitchSFSServerCallback; emptied once the join
	/// is sent, so a repeated callback sends nothing.
	/// </summary>
	private static string publicClanIdToJoin = string.Empty;
	public static bool isViewClan = false;

	private bool mIsVisible;
	private Vector2 pos;

	private UIAnchor backgroundAnchor;
	private UIStretch backgroundStretch;
	private UISprite tipBoxBackground;
	private Transform tipboxContent;
	private ViewClanRowScript viewClanRowScript;

	/// <summary>
	/// Every path below must exist under this transform; a missing child makes GetComponent throw
	/// on null. The view profile button is the only optional one.
	/// </summary>
	public void Init() {
		thisTransform = transform;
		cameraTipBox = thisTransform.Find("CameraTipBox").GetComponent<Camera>();
		cam = thisTransform.Find("Camera").GetComponent<Camera>();
		uiTable = thisTransform.Find("DragContent").GetComponent<UITable>();
		draggableCamera = thisTransform.Find("Camera").GetComponent<UIDraggableCamera>();
		draggableCamera.eventHandler = gameObject;
		draggableCamera.eventName = "OnDragReleased";
		
		tipBox = thisTransform.Find("TipBox");
		actionUiTable = tipBox.Find("Content/Table").GetComponent<UITable>();
		if(tipBox.Find("Content/Table/00_BtnViewProfile") != null)
		{
			btn = tipBox.Find("Content/Table/00_BtnViewProfile").GetComponent<UIButtonMessage>();
			btn.target = gameObject;
			btn.functionName = "EventViewProfile";	
		}
		
		btn = tipBox.Find("Content/Table/01_BtnVisit").GetComponent<UIButtonMessage>();
		btn.target = gameObject;
		btn.functionName = "EventVisit";
		
		btn = tipBox.Find("Content/Table/02_BtnPromoteLeader").GetComponent<UIButtonMessage>();
		btn.target = gameObject;
		btn.functionName = "EventPromoteToClanLeader";
		
		btn = tipBox.Find("Content/Table/03_BtnPromoteCoLeader").GetComponent<UIButtonMessage>();
		btn.target = gameObject;
		btn.functionName = "EventPromoteToClanCoLeader";
		
		btn = tipBox.Find("Content/Table/04_BtnPromoteElder").GetComponent<UIButtonMessage>();
		btn.target = gameObject;
		btn.functionName = "EventPromoteToClanElder";
		
		btn = tipBox.Find("Content/Table/05_BtnDemote").GetComponent<UIButtonMessage>();
		btn.target = gameObject;
		btn.functionName = "EventDemoteToClanMember";
		
		btn = tipBox.Find("Content/Table/06_BtnDemoteElder").GetComponent<UIButtonMessage>();
		btn.target = gameObject;
		btn.functionName = "EventDemoteToClanElder";
		
		btn = tipBox.Find("Content/Table/07_BtnKickOut").GetComponent<UIButtonMessage>();
		btn.target = gameObject;
		btn.functionName = "EventKickOut";
		
		// The tip box is active only around the grayscale call. btn still holds the kick out
		// button here, so that is the only one grayed when viewing another player's base.
		NGUITools.SetActive(tipBox.gameObject, true);
		if(Global.isViewingOther)
		{
			GrayScale.SetGrayScale(btn.gameObject, true);
		}
		NGUITools.SetActive(tipBox.gameObject, false);
		
		// Clicking the parent panel's background hides the tip box, so the parent must have a
		// child named Background.
		btn = thisTransform.parent.Find("Background").GetComponent<UIButtonMessage>();
		btn.target = gameObject;
		btn.functionName = "HideTipbox";
		
		tipboxContent = tipBox.Find("Content");
		
		tipBoxBackground = tipBox.Find("Content/Background").GetComponent<UISprite>();
		backgroundAnchor = tipBox.Find("Content/Background").GetComponent<UIAnchor>();
		backgroundStretch = tipBox.Find("Content/Background").GetComponent<UIStretch>();
		
		NGUITools.SetActive(tipBox.gameObject, false);

		DEFAULT_MESSAGE = Localization.instance.Get("DefaultText_RequestJoin");
		// The UHD padding is exactly twice the normal padding on both axes.
		if (Global.isUHD) {
			backgroundStretch.borderPadding = new Vector2(-46, -110);
		}
		else {
			backgroundStretch.borderPadding = new Vector2(-23, -55);
		}

	}

	/// <summary>
	/// Named as eventName in Init; the draggable camera passes true when a drag begins, and the tip
	/// box is then hidden.
	/// </summary>
	private void OnDragReleased(bool dragStarted) {
		if (dragStarted) {
			HideTipbox();
		}
	}

	/// <summary>
	/// Children whose name starts with an underscore followed by the current prefabName are
	/// destroyed outright; every other child, member rows and the title box included, goes back to
	/// the pool.
	/// </summary>
	public void ClearTableContent() {
		foreach (Transform child in uiTable.children) {
			if (child != null) {
				if (child.gameObject.name.StartsWith("_" + prefabName)) {
					DestroyImmediate(child.gameObject);
				} else {
					MyPoolManager.Despawn(child);
				}
			}
		}
		uiTable.Reposition();
	}

	public DateTime? startTimeConnect = null;

	/// <summary>
	/// The flags choose which screen's camera drives both viewports; fromTribeWar is read only when
	/// fromViewProfile is true. If the chosen screen's Instance is null, the viewports keep their
	/// earlier camera. The load is asynchronous, so the table is refilled only when
	/// LoadClanCallback runs.
	/// </summary>
	public void Open(bool fromLeaderboard = false ,bool fromViewProfile = false, bool fromTribeWar = false) {

		// Clearing this re-enables row clicks, which EventClickRow blocks while a join is pending.
		startTimeConnect = null;

		if (fromLeaderboard) {
			thisTransform.Find("Camera").GetComponent<UIViewport>().sourceCamera = UILeaderboard.Instance.camera;
			thisTransform.Find("CameraTipBox").GetComponent<UIViewport>().sourceCamera = UILeaderboard.Instance.camera;
			cam.depth = 9;
		} else {
			if (!fromViewProfile) {

				if (UIClan.Instance != null) {
					thisTransform.Find("Camera").GetComponent<UIViewport>().sourceCamera = UIClan.Instance.camera;
					thisTransform.Find("CameraTipBox").GetComponent<UIViewport>().sourceCamera = UIClan.Instance.camera;
					cam.depth = 9;
				}
			} else {
				
				if(fromTribeWar)
				{
					if (UITribeWar.Instance != null) {
						thisTransform.Find("Camera").GetComponent<UIViewport>().sourceCamera = UITribeWar.Instance.camera;
						thisTransform.Find("CameraTipBox").GetComponent<UIViewport>().sourceCamera = UITribeWar.Instance.camera;
						cam.depth = 31;
					}
				}else {
					thisTransform.Find("Camera").GetComponent<UIViewport>().sourceCamera = UIManager.Instance.gameScreenCamera;
					thisTransform.Find("CameraTipBox").GetComponent<UIViewport>().sourceCamera = UIManager.Instance.gameScreenCamera;
					cam.depth = 9;
				}
			}
		}
		NGUITools.SetActive(tipBox.gameObject, false);
		ClearTableContent();
		SFSConnector.Self.LoadClan(Clan.viewClanId, gameObject, "LoadClanCallback", "LoadClanErrorCallback");
		uiTable.Reposition();
	}

	/// <summary>
	/// Runs when the clan data arrives and rebuilds the whole list from it. The table is cleared
	/// again if anything was added since Open.
	/// </summary>
	public void LoadClanCallback(JSONObject clanJsonObject) {
		startUpdate = false;
		Clan.current = new Clan(clanJsonObject);
		
		int count = Clan.current.users.Count;
		if (uiTable.children.Count > 0) {
			ClearTableContent();
		}
		// Rows are built before AddTitle because AddTitle reads clanOwner and clanCoLeader to
		// decide whether the Edit button shows. Row i is shown with the number i + 1, so the first
		// member shows "1.".
		for (int i = 0; i < count; i++) {
			ClanUserInfo clanUser = Clan.current.users[i];
			if (clanUser.IsOwner()) {
				clanOwner = Clan.current.users[i];
			}
			if (clanUser.IsCoLeader()) {
				clanCoLeader = Clan.current.users[i];
			}
			AddRow(i, (i + 1).ToString(), clanUser.level.ToString(), clanUser.name, clanUser.GetRole(),
			           clanUser.troopsDonated.ToString("N0"), clanUser.troopsReceived.ToString("N0"),
			           clanUser.trophies.ToString("N0"), clanUser.rankChanged, clanUser.league);
			
			// load info user local
			if (clanUser.GetUserId() == AccountManager.userId) {
				Clan.you = clanUser;
			}
		}		
		// Added after the member rows, so prefabName is set only here; ClearTableContent and
		// UpdateUsername use it to tell the title box from rows.
		AddTitle();
		
		uiTable.Reposition();
		StartCoroutine(UpdateUsername());

		clanJsonObject = null;
	}

	/// <summary>
	/// Runs one frame after the rows were built. It repositions each row's NameTable, skips the
	/// title box by its "00_" name, then sets startUpdate.
	/// </summary>
	private IEnumerator UpdateUsername() {
		yield return null;
		for (int i = 0; i < uiTable.children.Count; i++) {
			if (uiTable.children[i].name != "00_" + prefabName) {
				uiTable.children[i].Find("Child/NameTable").GetComponent<UITable>().Reposition();
			}
		}
		startUpdate = true;
	}

	public void LoadClanErrorCallback(int error) {
		// An error code of 1 is shown with the message for code 34.
		if (error == 1) {
			error = 34;
		}
		HUDRoot.Instance.AddFlyText(Vector3.zero, ServerError.ToString(error), Color.red, 0, 2);
	}
	
	private void EnableBtnJoin() {
		// Restores the click target that DisableBtnJoin cleared.
		btnJoin.functionName = "EventJoin";
	}
	
	private void DisableBtnJoin() {
		// With an empty function name the join button sends nothing, so further clicks are ignored
		// until JoinClanFailed calls EnableBtnJoin.
		btnJoin.functionName = string.Empty;
	}

	UIButtonMessage btnJoin;
	UILabel lblRowIndex;
	UILabel lblRowLevel;
	UILabel lblRowClan;
	UILabel lblRowClanStatus;
	UILabel lblTroopsDonatedValue;
	UILabel lblTroopsReceivedValue;
	UILabel lblTrophyNumber;
	ClanUserInfo clanOwner;
	ClanUserInfo clanCoLeader;
	ClanUserInfo selectedClanUser;
	
	//last clicked row
	GameObject lastClickedRow;

	 public static Transform viewTab = null;
	
	bool startUpdate = false;
	string prefabName;
	/// <summary>
	/// Language code 1 picks the Arabic title layout. The prefab comes from the pool and is
	/// reparented under the table without being instantiated again.
	/// </summary>
	void AddTitle() {
		prefabName = Localization.GetLanguageCode() == 1 ? "0TitleBoxArabic" : "0TitleBox";
		child = MyPoolManager.Spawn(prefabName);
		NGUITools.AddChildNoInstantiate(uiTable.gameObject, child.gameObject);
		child.GetComponent<UIDragCamera>().draggableCamera = draggableCamera;
		child.localScale = new Vector3(1f, 1f, 1f);
		child.name = "00_" + prefabName;
		Utils.SetActive(child.gameObject, true);

		child.Find("Child/TextAlignLeft/ClanName").GetComponent<UILabel>().text = Clan.current.name;
		child.Find("Child/TextAlignLeft/Description").GetComponent<UILabel>().text = ClanMessage.ParseMessage(Clan.current.description);
		child.Find("Child/TextAlignRight/LblTotalPoints").GetComponent<UILabel>().text = Clan.current.GetPoints().ToString();
		child.Find("Child/TextAlignRight/LblMembers").GetComponent<UILabel>().text = Clan.current.GetMembersStat();
		child.Find("Child/TextAlignRight/LblType").GetComponent<UILocalize>().SetText(Clan.current.GetType());
		child.Find("Child/TextAlignRight/LblRequiredTrophies").GetComponent<UILabel>().text = Clan.current.requiredTrophies.ToString();
		
		child.Find("Child/ClanIcon").GetComponent<UISprite>().spriteName = UIClanContent.GetFlagSpriteName(Clan.current.symbol);
		
		btn = child.GetComponent<UIButtonMessage>();
		btn.target = gameObject;
		btn.functionName = "HideTipbox";
		
		btnJoin = child.Find("Child/ButtonGrid/04_BtnJoin").GetComponent<UIButtonMessage>();
		btnJoin.target = gameObject;
		btnJoin.functionName = "EventJoin";
		
		// Leave, Edit and War Log are hidden when viewing another base or without a clan castle.
		// In your own clan, Leave and War Log show, and Edit shows only for the owner or
		// co-leader.
		if (Global.isViewingOther || AccountManager.currentClanCastleLevel <= 0) {
			Utils.SetActive(child.Find("Child/ButtonGrid/03_BtnLeave").gameObject, false);
			Utils.SetActive(child.Find("Child/ButtonGrid/02_BtnEdit").gameObject, false);
			NGUITools.SetActive(child.Find("Child/ButtonGrid/01_BtnWarLog").gameObject, false);
		} else {
			if (AccountManager.clanId == Clan.current.id) {
				Utils.SetActive(child.Find("Child/ButtonGrid/03_BtnLeave").gameObject, true);
				NGUITools.SetActive(child.Find("Child/ButtonGrid/01_BtnWarLog").gameObject, true);
				btn = child.Find("Child/ButtonGrid/01_BtnWarLog").GetComponent<UIButtonMessage>();
				btn.target = gameObject;
				btn.functionName = "EventWarLog";

				btn = child.Find("Child/ButtonGrid/03_BtnLeave").GetComponent<UIButtonMessage>();
				btn.target = gameObject;
				btn.functionName = "EventLeave";

				btn = child.Find("Child/ButtonGrid/02_BtnEdit").GetComponent<UIButtonMessage>();
				btn.target = gameObject;
				btn.functionName = "EventEdit";
				
				if ((clanOwner != null && clanOwner.GetUserId() == AccountManager.userId) || (clanCoLeader != null && clanCoLeader.GetUserId() == AccountManager.userId)) {
					Utils.SetActive(btn.gameObject.gameObject, true);
				} else {
					Utils.SetActive(btn.gameObject.gameObject, false);
				}
			} else {
				NGUITools.SetActive(child.Find("Child/ButtonGrid/01_BtnWarLog").gameObject, false);
				Utils.SetActive(child.Find("Child/ButtonGrid/03_BtnLeave").gameObject, false);
				Utils.SetActive(child.Find("Child/ButtonGrid/02_BtnEdit").gameObject, false);
			}
		}
		
		// Join is hidden for your own clan or without a castle. Otherwise it is only grayed, not
		// disabled, when you already have a clan, the policy is 1 or trophies are short; EventJoin
		// repeats these checks and explains the refusal.
		if (AccountManager.clanId == Clan.current.id || AccountManager.currentClanCastleLevel <= 0) {
			Utils.SetActive(btnJoin.gameObject, false);
		} else {
			// When viewing another base, the trophy count comes from the viewed player's data
			// instead of the local HUD.
			int trophyReceive = Global.isViewingOther ? ViewOtherScreen.userTrophy : HUDUser.Instance.GetTrophies();
			if (AccountManager.clanId != string.Empty || Clan.current.policy == 1
				|| trophyReceive < Clan.current.requiredTrophies) {
				GrayScale.SetGrayScale(btnJoin.gameObject, true);
			} else {
				GrayScale.SetNormal(btnJoin.gameObject, true);
			}
		}
		
		// Buttons were just toggled, so the grid is reset to lay out only the active ones.
		NGUITools.MarkParentAsChanged(child.gameObject);
		child.Find("Child/ButtonGrid").GetComponent<UIGrid>().Reset();
	}

	/// <summary>
	/// arrayIndex is stored in the button's inputParams so EventClickRow can find the member again.
	/// The row name starts with sort characters built from that index.
	/// </summary>
	void AddRow(int arrayIndex, string index, string level, string clanName, string clanStatus, 
	            string troopsDonated, string troopsReceived, string trophies, int rankChanged, int league) {
		child = MyPoolManager.Spawn("ViewClanRow");
		NGUITools.AddChildNoInstantiate(uiTable.gameObject, child.gameObject);
		child.name = Utils.GetSortCharacters(arrayIndex) + "_ViewClanRow";

		btn = child.GetComponent<UIButtonMessage>();
		btn.target = gameObject;
		btn.functionName = "EventClickRow";
		btn.inputParams = new object[] { arrayIndex };

		viewClanRowScript = child.GetComponent<ViewClanRowScript>();
		viewClanRowScript.dragCamera.draggableCamera = draggableCamera;

		viewClanRowScript.lblIndex.text = index + ".";
		viewClanRowScript.levelLabel.text = level;
		// The local player's row gets the dark background, and its name background is hidden.
		if (Clan.current.users[arrayIndex].GetUserId() == AccountManager.userId) {
			child.Find("Child/Background").GetComponent<UISprite>().spriteName = "MainPanel_Subpanel_dark";
			NGUITools.SetActive(child.Find("Child/NameTable/MBackground").gameObject, false);
		} else {
			child.Find("Child/Background").GetComponent<UISprite>().spriteName = "MainPanel_Subpanel";
			NGUITools.SetActive(child.Find("Child/NameTable/MBackground").gameObject, true);
		}

		// The label first grows freely so its natural width can be measured; a name measuring 420
		// is then clamped to 350 and shrunk to fit. Destroy resets the mode before the rows are
		// pooled.
		viewClanRowScript.lblClan.overflowMethod = UILabel.Overflow.ResizeFreely;
		viewClanRowScript.lblClan.transform.localScale = new Vector3(0.5f,0.5f, 1);
		viewClanRowScript.lblClan.text = Utils.ChatUnescape(clanName);
		if (viewClanRowScript.lblClan.width > 350) {
			viewClanRowScript.lblClan.overflowMethod = UILabel.Overflow.ShrinkContent;
			viewClanRowScript.lblClan.width = 350;
		}

		viewClanRowScript.nameTable.Reposition();
		viewClanRowScript.iconRank.spriteName = UILeaderboard.rankIcons[3];
		viewClanRowScript.iconClan.spriteName = UIClanContent.GetFlagSpriteName(Clan.current.symbol);
		viewClanRowScript.lblClanStatus.text = Localization.instance.Get(clanStatus);
		viewClanRowScript.troopsDonated.transform.Find("LblTroopsDonatedValue").GetComponent<UILabel>().text = troopsDonated;
		viewClanRowScript.troopsReceived.transform.Find("LblTroopsReceivedValue").GetComponent<UILabel>().text = troopsReceived;
		viewClanRowScript.trophyNumb.text = trophies;

		child.localScale = new Vector3(1f, 1f, 1f);

		ShowRankStatus(child, rankChanged);
		// A league of 0 or less shows the blank badge and no level text.
		if (league > 0) {
			viewClanRowScript.leagueIcon.spriteName = UIMyLeagueContent.leagueSpriteNames[HUDUser.Instance.GetLeagueType(league)];
			viewClanRowScript.leagueLevel.text = HUDUser.Instance.GetLeagueLevelString(league);
		} else {
			viewClanRowScript.leagueIcon.spriteName = "LeagueBadge_Blank";
			viewClanRowScript.leagueLevel.text = string.Empty;
		}

	}

	/// <summary>
	/// A negative change counts as moving up and a positive one as moving down; the label shows the
	/// magnitude. For example, -3 shows a green "3" with the up symbol, 2 shows a red "2" with the
	/// down symbol, and 0 shows the equal marker.
	/// </summary>
	private void ShowRankStatus(Transform row, int aValue) {

		UITopClansContent.RankStatus anUserRank = UITopClansContent.RankStatus.KEEP;
		if (aValue < 0) {
			anUserRank = UITopClansContent.RankStatus.UP;
		} else if (aValue > 0) {
			anUserRank = UITopClansContent.RankStatus.DOWN;
		}
		aValue = Mathf.Abs(aValue);

		Transform rankChange = row.Find("Child/RankStatus/Change");
		Transform equal = row.Find("Child/RankStatus/Equal");

		switch (anUserRank) {
		case UITopClansContent.RankStatus.KEEP:
			NGUITools.SetActive(equal.gameObject, true);
			NGUITools.SetActive(rankChange.gameObject, false);
			break;
		case UITopClansContent.RankStatus.UP:
			NGUITools.SetActive(equal.gameObject, false);
			NGUITools.SetActive(rankChange.gameObject, true);
			rankChange.Find("Icon").GetComponent<UISprite>().spriteName = "WentUpSymbol";
			UILabel label = rankChange.Find("Label").GetComponent<UILabel>();
			label.text = aValue.ToString();
			label.color = Color.green;
			break;
		case UITopClansContent.RankStatus.DOWN:
			NGUITools.SetActive(equal.gameObject, false);
			NGUITools.SetActive(rankChange.gameObject, true);
			rankChange.Find("Icon").GetComponent<UISprite>().spriteName = "WentDownSymbol";
			label = rankChange.Find("Label").GetComponent<UILabel>();
			label.text = aValue.ToString();
			label.color = Color.red;
			break;
		}
	}

	/// <summary>
	/// Relies on selectedClanUser, which EventClickRow sets before the tip box shows.
	/// </summary>
	void EventVisit() {
		UIManager.Instance.EvenVisit(selectedClanUser.userId);
	}
	/// <summary>
	/// Each promote and demote handler closes the open popups and asks for confirmation with the
	/// selected member's data. The tip box is hidden even when no member is selected.
	/// </summary>
	void EventPromoteToClanLeader(GameObject obj) {
		if (selectedClanUser != null) {
			UIPopup.Instance.CloseAllNoAnimation();
			UIManager.Instance.OpenPopupConfirm(UIPopup.PopupType.PROMOTE_TO_CLAN_LEADER, selectedClanUser.ToSFSObject());
		}
		NGUITools.SetActive(tipBox.gameObject, false);
	}

	void EventPromoteToClanCoLeader(GameObject obj) {
		if (selectedClanUser != null) {
			UIPopup.Instance.CloseAllNoAnimation();
			UIManager.Instance.OpenPopupConfirm(UIPopup.PopupType.PROMOTE_TO_CLAN_COLEADER, selectedClanUser.ToSFSObject());
		}
		NGUITools.SetActive(tipBox.gameObject, false);
	}

	void EventPromoteToClanElder(GameObject obj) {
		if (selectedClanUser != null) {
			UIPopup.Instance.CloseAllNoAnimation();
			UIManager.Instance.OpenPopupConfirm(UIPopup.PopupType.PROMOTE_TO_CLAN_ELDER, selectedClanUser.ToSFSObject());
		}
		NGUITools.SetActive(tipBox.gameObject, false);
	}

	void EventDemoteToClanMember(GameObject obj) {
		if (selectedClanUser != null) {
			UIPopup.Instance.CloseAllNoAnimation();
			UIManager.Instance.OpenPopupConfirm(UIPopup.PopupType.DEMOTE_TO_CLAN_MEMBER, selectedClanUser.ToSFSObject());
		}
		NGUITools.SetActive(tipBox.gameObject, false);
	}

	void EventDemoteToClanElder(GameObject obj) {
		if (selectedClanUser != null) {
			UIPopup.Instance.CloseAllNoAnimation();
			UIManager.Instance.OpenPopupConfirm(UIPopup.PopupType.DEMOTE_TO_CLAN_ELDER, selectedClanUser.ToSFSObject());
		}
		NGUITools.SetActive(tipBox.gameObject, false);
	}

	void EventKickOut(GameObject obj) {
		// When viewing another base, only a message is shown and the tip box stays open.
		if(!Global.isViewingOther)
		{
		
			if (selectedClanUser != null) {
				UIPopup.Instance.CloseAllNoAnimation();
				UIManager.Instance.OpenPopupConfirm(UIPopup.PopupType.KICK_OUT_CLAN, selectedClanUser.ToSFSObject());
			}
			NGUITools.SetActive(tipBox.gameObject, false);
		}
		else {			
			HUDRoot.Instance.AddFlyText(Vector3.zero, Localization.instance.Get("Cant_Kick_Member_When_Visit"), Color.red, 0, 2);
		}
	}

	/// <summary>
	/// While a join is pending, clicks only hide the tip box. Clicking the open row again hides it,
	/// and clicking your own row shows nothing.
	/// </summary>
	void EventClickRow(UIButtonMessage button) {
		if (startTimeConnect.HasValue) {
			HideTipbox();
			return ;
		}
		
		int index = (int)button.inputParams[0];
		if (tipBox.gameObject.active && currentIndex == index) {
			HideTipbox();
			return ;
		}
		lastClickedRow = button.gameObject;
		currentIndex = index;
		selectedClanUser = Clan.current.users[currentIndex];
		if (selectedClanUser.GetUserId() == AccountManager.userId) {
			NGUITools.SetActive(tipBox.gameObject, false);
		} else {
			NGUITools.SetActive(tipBox.gameObject, true);
			tipboxContent.localPosition = Vector3.zero;
			// xu ly enable/disable cac role
			List<ClanRole.Action> validActions;
			// Outside your own clan only VISIT is offered; inside it, the actions depend on your
			// role and the target member's role. Clan.you comes from LoadClanCallback.
			if(Clan.current.id != AccountManager.clanId)
			{
				validActions = new List<ClanRole.Action>();
				validActions.Add(ClanRole.Action.VISIT);

			}else{
				validActions = ClanRole.GetActions(Clan.you.role, selectedClanUser.role);
			}
			SelectTipBoxActions(validActions);
			Utils.SetPositionY(tipBox, button.gameObject.transform.position.y);
			tipBox.Find("Content/Label").GetComponent<UILabel>().text = Utils.ChatUnescape(selectedClanUser.name);
			
			// The tip box is placed at the row's height again after the tip camera moves to the
			// list camera's height plus cameraGap.
			actionUiTable.Reposition();
			// snap the tip table to the row
			cameraTipBox.transform.position = new Vector3(cameraTipBox.transform.position.x,
			                                              cam.transform.position.y + cameraGap,
			                                              cameraTipBox.transform.position.z);
			Utils.SetPositionY(tipBox, button.gameObject.transform.position.y);
			
			// The background is re-anchored and re-stretched first so its corners match the new
			// content. If its bottom lies beyond the viewport bottom, the content moves up by the
			// gap; for example, -1.3 against -1.0 lifts it by 0.3.
			backgroundAnchor.Reset();
			backgroundStretch.Reset();
			Vector3 backgroundBottomEdge = tipBoxBackground.worldCorners[tipBoxBackground.worldCorners.Length - 1];
			Vector3 viewportBottomEdge = NGUITools.GetSides(cameraTipBox)[3];
			if (Mathf.Abs(backgroundBottomEdge.y) > Mathf.Abs(viewportBottomEdge.y)) {
				tipboxContent.position = new Vector3(tipboxContent.position.x,
				                                     tipboxContent.position.y + (Mathf.Abs(backgroundBottomEdge.y) - Mathf.Abs(viewportBottomEdge.y)),
				                                     tipboxContent.position.z);
			}
		}
	}

	void HideTipbox() {
		NGUITools.SetActive(tipBox.gameObject, false);
	}

	/// <summary>
	/// FULL_ACTIONS and ACTION_BUTTONS are matched by index; each button shows only if its action
	/// is in the list. Matched entries are removed from the caller's list, so a duplicate counts
	/// once and actions not in FULL_ACTIONS are ignored.
	/// </summary>
	void SelectTipBoxActions(List<ClanRole.Action> actions) {
		int size = ClanRole.FULL_ACTIONS.Count;
		for (int i = 0; i < size; i++) {
			int foundIndex = -1;
			for (int j = 0; j < actions.Count; j++) {
				if (actions[j] == ClanRole.FULL_ACTIONS[i]) {
					foundIndex = j;
					break;
				}
			}
			if (foundIndex != -1) {
				NGUITools.SetActive(tipBox.Find("Content/Table/" + ClanRole.ACTION_BUTTONS[i]).gameObject, true);
				actions.RemoveAt(foundIndex);
			} else {
				NGUITools.SetActive(tipBox.Find("Content/Table/" + ClanRole.ACTION_BUTTONS[i]).gameObject, false);
			}
		}
	}

	/// <summary>
	/// Hides this view, then opens the war log on the clan screen if it exists, else on the
	/// leaderboard, else on the profile view.
	/// </summary>
	void EventWarLog() {
		NGUITools.SetActive(gameObject, false);
		if (UIClan.Instance != null) {
			UIClan.Instance.OpenWarLog();
		} else if (UILeaderboard.Instance != null){
			UILeaderboard.Instance.OpenWarLog();
		}else
		{
			UIViewProfile.Instance.InitWarLogContent();
		}
	}

	void EventLeave(GameObject obj) {
		UIPopup.Instance.SetContent(UIPopup.PopupType.LEAVE_CLAN, null, null);
	}

	/// <summary>
	/// Clears the account's clan data, then reopens the clan popup on the create-clan tab.
	/// </summary>
	public void LeaveClanSucceeded() {
		AccountManager.ResetClan();
		UIPopup.Instance.popupClan.Open(UIClan.TabType.CLAN_CASTLE_CREATE_CLAN, false, true);
	}
	
	public void LeaveClanFailed(int error) {
		HUDRoot.Instance.AddFlyText(Vector3.zero, ServerError.ToString(error), Color.red, 0, 2);
	}

	/// <summary>
	/// If the clan popup is already open, it switches tabs in place; otherwise it reopens the clan
	/// popup on the edit tab and flags that the edit began from a profile.
	/// </summary>
	void EventEdit(GameObject obj) {
		if (UIPopup.Instance.popupClan != null && UIPopup.Instance.popupClan.gameObject.active) {
			UIClan.Instance.ChangeTab(UIClan.TabType.CLAN_CASTLE_MY_CLAN);
			UIClan.Instance.ChangeContent(UIClan.TabType.CLAN_CASTLE_EDIT_CLAN, UIClan.TabType.CLAN_CASTLE_SEARCH_CLAN, true);
		} else {
			UIPopup.Instance.CloseAllNoAnimation();
			UIPopup.Instance.SetContent(UIPopup.PopupType.CLAN, null,  new object[] {false, UIClan.TabType.CLAN_CASTLE_EDIT_CLAN, true});
			UIClan.Instance.isEditFromProfile = true;
		}
	}

	/// <summary>
	/// Second step of a join when a server lookup was needed. Results come back to this object,
	/// whereas the direct path sends them to UIManager's object.
	/// </summary>
	private void SwitchSFSServerCallback()
	{
		if(publicClanIdToJoin != string.Empty)
		{
			SFSConnector.Self.JoinClan(publicClanIdToJoin, DEFAULT_MESSAGE, gameObject,
			                           "JoinClanSucceeded", "JoinClanFailed");
			publicClanIdToJoin = string.Empty;
		}
	}

	/// <summary>
	/// Checks run in order: already in a clan, trophies, then join policy. Policy 0 joins at once
	/// unless the clan is full, you are banned from it or your clan feature is locked. Policy 2
	/// asks to confirm a join request, and any other policy is refused as closed.
	/// </summary>
	void EventJoin(GameObject obj) {
		HideTipbox();
		
		if (AccountManager.clanId == string.Empty) {
			int trophyReceive = Global.isViewingOther ? ViewOtherScreen.userTrophy : HUDUser.Instance.GetTrophies();
			if (trophyReceive < Clan.current.requiredTrophies) {
				HUDRoot.Instance.AddFlyText(Vector3.zero, Localization.instance.Get("Error_NOT_ENOUGH_TROPHIES_TO_JOIN_CLAN"), Color.red, 0, 2);
				return ;
			}
			if (Clan.current.policy == 0) {
				if (Clan.current.IsFull()) {
					HUDRoot.Instance.AddFlyText(Vector3.zero, Localization.instance.Get("FlyText_ClanFull"), Color.red, 0, 2);
				} else if (AccountManager.IsBanned(Clan.current.id)) {
					HUDRoot.Instance.AddFlyText(Vector3.zero, Localization.instance.Get("Error_CLAN_IS_BANNED"), Color.red, 0, 2);
				} else if (AccountManager.IsClanFeatureLocked()) {
					HUDRoot.Instance.AddFlyText(Vector3.zero, Localization.instance.Get("Error_CLAN_FEATURE_OF_YOU_IS_LOCKED"), Color.red, 0, 2);
				} else {
					DisableBtnJoin();

					// The server lookup names EventJoin as its error callback, and
					// publicClanIdToJoin carries the clan id to SwitchSFSServerCallback.
					if(GameConstants.SHOULD_FIND_SFS_SERVER)
					{
						publicClanIdToJoin = Clan.current.id;
						SFSConnector.Self.FindSFSServer(Clan.current.id, true, gameObject,
						                                "SwitchSFSServerCallback", "EventJoin");
					}
					else
					{
						SFSConnector.Self.JoinClan(Clan.current.id, DEFAULT_MESSAGE, UIManager.Instance.gameObject,
						                           "JoinClanSucceeded", "JoinClanFailed");
					}
					
					// The start time is recorded only when this call opens the connecting popup;
					// JoinClanSucceeded times its minimum wait from it.
					if (UIPopup.Instance.popupConnectingServer == null || !UIPopup.Instance.popupConnectingServer.gameObject.active) {
						startTimeConnect = SFSConnector.GetCurrentServerTime();
						UIManager.Instance.OpenPopupConnectingServer("WaitForJoiningText");
					}				
				}
			} else if (Clan.current.policy == 2) {
				if (AccountManager.IsClanFeatureLocked()) {
					HUDRoot.Instance.AddFlyText(Vector3.zero, Localization.instance.Get("Error_CLAN_FEATURE_OF_YOU_IS_LOCKED"), Color.red, 0, 2);
				} else if (AccountManager.IsBanned(Clan.current.id)) {
					HUDRoot.Instance.AddFlyText(Vector3.zero, Localization.instance.Get("Error_CLAN_IS_BANNED"), Color.red, 0, 2);
				} else {
					UIManager.Instance.OpenPopupConfirm(UIPopup.PopupType.SEND_JOIN_CLAN_REQUEST, Clan.current.ToSFSObject());
				}
			} else {
				HUDRoot.Instance.AddFlyText(Vector3.zero, Localization.instance.Get("FlyText_ClanClosed"), Color.red, 0, 2);
			}
		} else {
			HUDRoot.Instance.AddFlyText(Vector3.zero, Localization.instance.Get("Flytext_AlreadyInClan"), Color.red, 0, 2);
		}

	}
	
	/// <summary>
	/// Coroutine run on a successful join. Account clan info is set at once only for policy 0. The
	/// rest waits until 1.7 seconds of server time have passed since startTimeConnect, polling
	/// every 0.2 seconds, and does not wait if no start time was recorded.
	/// </summary>
	public IEnumerator JoinClanSucceeded(ISFSObject joinData) {
		UIPopup.Instance.CloseAll();
		string clanId = joinData.GetUtfString("clanId");
		int clanPolicy = joinData.GetInt("joinPolicy");
		ClanCastle.JoinClanSuccessed(clanId);
		if (clanPolicy == 0) {
			AccountManager.SetClanInfo (clanId, 2, true);
			AccountManager.clanName = joinData.GetUtfString("clanName");
			AccountManager.clanSymbol = joinData.GetInt("clanSymbol");
		}
		ObjectManager.Instance.clanCastle.SetButtonsInfo ();
		while (startTimeConnect.HasValue && (SFSConnector.GetCurrentServerTime().Subtract(startTimeConnect.Value).TotalSeconds < 1.7)) { 
			yield return new WaitForSeconds(0.2f);
		}

		if (clanPolicy == 0) {
			yield return new WaitForSeconds(0.4f);
			HUDRoot.Instance.AddFlyText(Vector3.zero, StringProcessor.GetProcessString("FlyText_InClan", new string[]{ "clanName" }, new string[]{AccountManager.clanName}), Color.red, 1.5f, 2);
		}
		
		// Clearing this makes rows clickable again; the save and log entry follow.
		startTimeConnect = null;
		UIClanChat.Instance.ShowClanInfoOnChat();
		Manager.gameData.Save(true);
		
		JSONObject logInfo = new JSONObject();
		logInfo.Add("command", "Join");
		logInfo.Add("clanId", clanId);
		logInfo.Add("policy", clanPolicy);
		logInfo.Add("clanName", AccountManager.clanName);
		logInfo.Add("targetUser", AccountManager.userId);
		Singleton<LogManager>.Instance.WriteLog(13, SFSConnector.GetCurrentServerTime(), logInfo.ToString(), logInfo);
	}

	public void JoinClanFailed(int error) {
		// startTimeConnect is cleared only when the connecting popup was still open. The join
		// button is always re-enabled, so another attempt is possible.
		if(UIPopup.Instance.popupConnectingServer != null && UIPopup.Instance.popupConnectingServer.gameObject.active)
		{
			UIPopup.Instance.popupConnectingServer.ClosePopup();
			startTimeConnect = null;
		}
		HUDRoot.Instance.AddFlyText(Vector3.zero, ServerError.ToString(error), Color.red, 0, 2);
		EnableBtnJoin();
	}

	/// <summary>
	/// Hides this view; if it sits under the leaderboard or the clan screen, that screen's back
	/// button and profile view are shown. The profile is then requested with UIManager's object as
	/// the receiver.
	/// </summary>
	void EventViewProfile() {
		Utils.Log("View profile : " + selectedClanUser.userId);
		HideTipbox();
		Utils.SetActive(thisTransform.gameObject, false);
		
		if (UILeaderboard.Instance != null && transform.parent == UILeaderboard.Instance.transform) {
			UILeaderboard.Instance.ShowBtnBackWhenViewProfile(gameObject);
			Utils.SetActive(UILeaderboard.Instance.viewProfile.gameObject, true);
		} else if (UIClan.Instance != null && transform.parent == UIClan.Instance.transform) {
			UIClan.Instance.ShowBtnBackWhenViewProfile(gameObject);
			Utils.SetActive(UIClan.Instance.ccViewProfile.gameObject, true);
		}
		
		UIManager.Instance.EvenViewProfile(selectedClanUser.userId, UIManager.Instance.gameObject);
	}
	
	/// <summary>
	/// Chooses the profile view by this object's parent, in the same order as EventViewProfile, and
	/// falls back to the standalone profile view.
	/// </summary>
	void LoadDataViewProfileCallback(ISFSObject data) {
		if (UILeaderboard.Instance != null && transform.parent == UILeaderboard.Instance.transform) {
			UILeaderboard.Instance.viewProfile.SetContent(data);
		} else if (UIClan.Instance != null && transform.parent == UIClan.Instance.transform) {
			UIClan.Instance.ccViewProfile.SetContent(data);
		} else {
			UIViewProfile.Instance.SetContent(data);
		}
	}

	void LoadDataViewProfileErrorCallback(int errorCode) {
		Utils.Log("LoadDataViewProfileErrorCallback: " + errorCode);
	}

	/// <summary>
	/// Closes the loading fade before showing the error text.
	/// </summary>
	private void HandleErrorParse(int error) {
		LoadingTransition.Instance.FadeOut(false, false);
		HUDRoot.Instance.AddFlyText(Vector3.zero, ServerError.ToString(error), Color.red, 0, 2);
	}

	/// <summary>
	/// Does nothing if Init never ran. Each row's name label is set back to free resizing before
	/// the whole view returns to the pool.
	/// </summary>
	public void Destroy() {
		if (thisTransform != null) {
			for (int i = 0; i < uiTable.children.Count; i++) {
				if (uiTable.children[i] != null && uiTable.children[i].GetComponent<ViewClanRowScript>() != null) {
					uiTable.children[i].GetComponent<ViewClanRowScript>().lblClan.overflowMethod = UILabel.Overflow.ResizeFreely;
				}
			}
			MyPoolManager.Despawn(thisTransform);
		}
	}

}

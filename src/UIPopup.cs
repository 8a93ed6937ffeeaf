/*
 * Builds, opens and tracks every popup of the screen. SetContent takes a PopupType: any type in
 * CONFIRMS goes to OpenConfirm, which fills a confirm prefab from localized text and wires its
 * buttons to EventConfirm or EventCancel; every other type is made by Create, which reuses the
 * last popup of that type while it still exists and otherwise loads its prefab under popupParent,
 * and is then initialized and opened. The static listOpeningPopup, which this class reads and
 * clears but never adds to, holds the open popups with the top one last. Several public fields
 * keep the latest popup of a type for other code to reach.
 */
using System.Collections.Generic;
using Boomlagoon.JSON;
using Sfs2X.Entities.Data;
using UnityEngine;

// The popup manager on the screen's "PanelPopup/Popup": SetContent builds the popup of a type under popupParent and opens it, keeps the open ones in listOpeningPopup, and shows the dim behind them.
public class UIPopup : MonoBehaviour
{
	/// <summary>
	/// The names also build localization keys for confirms, "Popup_&lt;TYPE&gt;_Title" and
	/// "Popup_&lt;TYPE&gt;_Content", so renaming a confirm type needs its keys renamed too.
	/// </summary>
	public enum PopupType
	{
		ACHIEVEMENTS, ADD_GAME_SERVICE_TO_VILLAGE, CANCEL_BOOST_CONFIRM, CANCEL_EDIT_LAYOUT, CANCEL_SPELL, CHANGE_LANGUAGE_CONFIRM, CHANGE_NAME, CLAN,
		COMIC_CONFIRM, CONFIRM_REMOVE_ALL, CONNECTING_SERVER, CREATE_SPELLS, DEFENSE_NOTICE, DEMOTE_TO_CLAN_ELDER, DEMOTE_TO_CLAN_MEMBER, DONATE_TROOPS,
		END_BATTLE_CONFIRM, ENTER_FIGHT_SCREEN, ERROR, FINISH_BUILDING_NOW, FIRST_START_SCREEN, FREE_BUILDER, FRIENDS, GAME_SERVICE_ALERT,
		GAME_SERVICE_ALREADY_LINKED, HUMAN_CONFIRM, INBOX, INFO, KICK_OUT_CLAN, LEADERBOARD, LEAVE_CLAN, LINK_DEVICE, LINK_DEVICE_BY_EMAIL,
		LOAD_VILLAGE_BY_EMAIL, MOVE_BLOCKED_BUILDING, OPEN_SHOP_TREASURE, PLAY_LONG_TIME, PROMOTE_TO_CLAN_COLEADER, PROMOTE_TO_CLAN_ELDER,
		PROMOTE_TO_CLAN_LEADER, PROMO_DECORATION_ANDROID_SUCCESS, PURCHASE_RESOURCE, REPLACE_LAYOUT, REQUEST_TROOPS, RESEARCH, REVENGE,
		SAVE_ACTIVE_LAYOUT, SEND_JOIN_CLAN_REQUEST, SETTINGS, SIGN_IN_REMINDER, SPECTATOR_MODE, START_WAR, SURRENDER_CONFIRM, TRAIN_TROOPS,
		TRIBE_WAR, TRIBE_WAR_CONFIRM_ATTACK, TRIBE_WAR_OVERVIEW, TRIBE_WAR_PREFERENCE, TRIBE_WAR_RESULT, TRIBE_WAR_SEARCH, UPDATE_GAME, UPGRADE,
		UPGRADE_UNIT, VIEW_PROFILE
	}

	// The types that open a confirm popup (the plain one; the war's result its own), whose OK runs Confirm.
	static readonly PopupType[] CONFIRMS = {
		PopupType.ADD_GAME_SERVICE_TO_VILLAGE, PopupType.CANCEL_BOOST_CONFIRM, PopupType.CANCEL_EDIT_LAYOUT, PopupType.CANCEL_SPELL, PopupType.CHANGE_LANGUAGE_CONFIRM,
		PopupType.COMIC_CONFIRM, PopupType.CONFIRM_REMOVE_ALL, PopupType.DEMOTE_TO_CLAN_ELDER, PopupType.DEMOTE_TO_CLAN_MEMBER,
		PopupType.END_BATTLE_CONFIRM, PopupType.ENTER_FIGHT_SCREEN, PopupType.HUMAN_CONFIRM, PopupType.LEAVE_CLAN, PopupType.LINK_DEVICE_BY_EMAIL,
		PopupType.MOVE_BLOCKED_BUILDING, PopupType.PROMOTE_TO_CLAN_COLEADER, PopupType.PROMOTE_TO_CLAN_ELDER, PopupType.PROMOTE_TO_CLAN_LEADER,
		PopupType.REPLACE_LAYOUT, PopupType.SAVE_ACTIVE_LAYOUT, PopupType.SEND_JOIN_CLAN_REQUEST, PopupType.SPECTATOR_MODE, PopupType.SURRENDER_CONFIRM,
		PopupType.TRIBE_WAR_CONFIRM_ATTACK, PopupType.TRIBE_WAR_OVERVIEW, PopupType.TRIBE_WAR_PREFERENCE, PopupType.TRIBE_WAR_RESULT
	};

	public static UIPopup Instance { get; private set; }
	/// <summary>
	/// Static, so it outlives this manager; Init and Destroy clear it.
	/// </summary>
	public static List<Popup> listOpeningPopup = new List<Popup> ();

	public GameObject popupParent;
	/// <summary>
	/// When set, the ERROR popup shows this text instead of the caller's first data item.
	/// </summary>
	public string errorContent;
	public GameObject popup1stStart, popupTrainTroops;
	public Popup popupConnectingServer, popupConfirmWarAttack;
	public UIClan popupClan;
	public UIPopupConfirmReplaceVillage popupConfirmReplaceVillage;
	public UIPopupDonateTroops popupDonateTroops;
	public UIPopupGameServiceAlreadyLinked popupGameServiceAlreadyLinked;
	public UIPopupInfo popupInfo;
	public UILeaderboard popupLeaderboard;
	public UIPopupPlayLongTime popupPlayLongtime;
	public UIPopupPromoDecorationAndroid popupPromoDecorationAndroid;
	public UIPopupPromoIAP popupPromoIAP;
	public UIPopupResearch popupResearch;
	public UIPopupTakeBreak popupTakeBreak;
	public UITribeWar popupTribeWar;
	public UIPopupUpdateGame popupUpdateGame;
	public UIInbox uiInbox;
	public UIViewProfile uiViewProfile;

	/// <summary>
	/// Latest popup made for each type; INFO with UPGRADE, and RESEARCH with UPGRADE_UNIT, point at
	/// one shared popup. An entry may point at a destroyed object, which Create and GetOpeningPopup
	/// test with != null.
	/// </summary>
	Dictionary<PopupType, Popup> popups = new Dictionary<PopupType, Popup> ();
	GameObject dim, tutorialDim;
	/// <summary>
	/// When false, a tap on the dim does nothing; the OK of HUMAN_CONFIRM turns it back on.
	/// </summary>
	bool dimFunction = true;

	public void Init ()
	{
		Instance = this;
		listOpeningPopup.Clear ();
		Global.isAnimatingPopup = Global.isClosingPopup = false;   // a popup that was closing as the screen changed went with it
		// With no parent assigned, popups are added under this object.
		if (popupParent == null) popupParent = gameObject;
		Transform t = transform.Find ("DimBackground");
		if (t != null) {
			dim = t.gameObject;
			// The dim works as a button whose tap comes to OnClickDim.
			UIButtonMessage btn = dim.GetComponent<UIButtonMessage> ();
			if (btn != null) {
				btn.target = gameObject;
				btn.functionName = "OnClickDim";
			}
			NGUITools.SetActive (dim, false);
		}
		t = transform.Find ("TutorialDim");
		if (t != null) {
			tutorialDim = t.gameObject;
			NGUITools.SetActive (tutorialDim, false);
		}
	}

	public void SetContent (PopupType type, ISFSObject sfsData = null, params object[] data)
	{
		// If popupParent is still unset, Init runs first.
		if (popupParent == null) Init ();
		// Confirm types are handled apart and never reach the switch.
		if (System.Array.IndexOf (CONFIRMS, type) >= 0) {
			OpenConfirm (type, sfsData, data);
			return;
		}
		// The first data item as a building, or null; only RESEARCH and UPGRADE_UNIT use it.
		TileObject tile = data != null && data.Length > 0 ? data [0] as TileObject : null;
		switch (type) {
		case PopupType.ACHIEVEMENTS: Show (Create<UIAchievements> (type, "PopupAchievements"), data); break;
		// Show is not used here; the clan popup gets its data straight, an empty array in place of
		// null.
		case PopupType.CLAN: popupClan = Create<UIClan> (type, "PopupClan"); popupClan.Init (data ?? new object[0]); break;
		case PopupType.CONNECTING_SERVER:
			popupConnectingServer = Create<Popup> (type, "PopupConnectingServer");
			// The first data item is a localization key; with none, the label is emptied.
			SetText (popupConnectingServer, "Content", data != null && data.Length > 0 ? Localization.instance.Get ((string)data [0]) : string.Empty);
			Show (popupConnectingServer, null);
			break;
		case PopupType.CREATE_SPELLS:
			UIPopupCreateSpells spells = Create<UIPopupCreateSpells> (type, "PopupCreateSpells");
			spells.Init ();
			spells.SetContent ();
			break;
		case PopupType.DEFENSE_NOTICE:
			UIPopupDefenseNotice notice = Create<UIPopupDefenseNotice> (type, "PopupDefenseNotice");
			notice.Init ();
			// DEFENSE_NOTICE needs a JSONArray as its first data item, or the cast throws.
			notice.SetContent ((JSONArray)data [0]);
			break;
		case PopupType.DONATE_TROOPS: Show (popupDonateTroops = Create<UIPopupDonateTroops> (type, "PopupDonateTroops"), data); break;
		case PopupType.ERROR:
			// The error popup comes from the pool rather than from Resources, so it bypasses
			// Create, but it is still recorded for GetOpeningPopup.
			Transform spawned = MyPoolManager.Spawn ("PopupError");
			NGUITools.AddChildNoInstantiate (popupParent, spawned.gameObject, false);
			UIPopupError error = spawned.GetComponent<UIPopupError> ();
			popups [type] = error;
			error.Init ();
			// errorContent wins over the data; with neither the text is empty, and a first item
			// that is not a string gives null.
			error.SetErrorContent (errorContent ?? (data != null && data.Length > 0 ? data [0] as string : string.Empty));
			error.Open ();
			break;
		case PopupType.FINISH_BUILDING_NOW: Show (Create<UIPopupFinishNow> (type, "PopupFinishNow"), data); break;
		case PopupType.FIRST_START_SCREEN:
		case PopupType.CHANGE_NAME:
			UIPopup1stStart first = Create<UIPopup1stStart> (type, "Popup1stStart");
			// Only the first-start use is kept in popup1stStart; CHANGE_NAME loads the same prefab
			// under its own entry, and SetInput(true) sets it up for a rename.
			if (type == PopupType.FIRST_START_SCREEN) popup1stStart = first.gameObject;
			Show (first, null);
			first.SetInput (type == PopupType.CHANGE_NAME);
			break;
		case PopupType.FREE_BUILDER: Show (Create<UIPopupFreeBuilder> (type, "PopupFreeBuilder"), data); break;
		case PopupType.FRIENDS: Show (Create<UIFriend> (type, "PopupFriends"), null); break;
		case PopupType.GAME_SERVICE_ALERT: Show (popupConfirmReplaceVillage = Create<UIPopupConfirmReplaceVillage> (type, "PopupConfirmReplaceVillage"), data); break;
		case PopupType.GAME_SERVICE_ALREADY_LINKED: Show (popupGameServiceAlreadyLinked = Create<UIPopupGameServiceAlreadyLinked> (type, "PopupGameServiceAlreadyLinked"), data); break;
		case PopupType.INBOX: Show (uiInbox = Create<UIInbox> (type, "PopupInbox"), null); break;
		case PopupType.INFO:
		case PopupType.UPGRADE:
			popupInfo = Create<UIPopupInfo> (type, "PopupInfo");
			// INFO and UPGRADE share one popup: making either records it under both types, so a
			// later Create of either reuses it.
			popups [PopupType.INFO] = popups [PopupType.UPGRADE] = popupInfo;
			popupInfo.Init ();
			popupInfo.SetContent (type == PopupType.INFO ? UIPopupInfo.PopupType.INFO : UIPopupInfo.PopupType.UPGRADE);
			break;
		// The member's SFS object is passed as the only data item.
		case PopupType.KICK_OUT_CLAN: Show (Create<UIPopupKickOutClanMember> (type, "PopupKickOutClanMember"), new object[] { sfsData }); break;
		case PopupType.LEADERBOARD:
			popupLeaderboard = Create<UILeaderboard> (type, "PopupLeaderboard");
			popupLeaderboard.Init ();
			popupLeaderboard.Open (UILeaderboard.TabType.MY_LEAGUE);
			break;
		case PopupType.LINK_DEVICE: Show (Create<UIPopupLinkDevice_NEW> (type, "PopupLinkDevice"), data); break;
		case PopupType.LOAD_VILLAGE_BY_EMAIL: Show (Create<UIPopupLoadVillageByEmail> (type, "PopupLoadVillageByEmail"), data); break;
		case PopupType.OPEN_SHOP_TREASURE: Show (Create<UIPopupNotEnough> (type, "PopupNotEnough"), data); break;
		case PopupType.PLAY_LONG_TIME:
			popupPlayLongtime = Create<UIPopupPlayLongTime> (type, "PopupPlayLongTime");
			popupPlayLongtime.Init ();
			break;
		case PopupType.PROMO_DECORATION_ANDROID_SUCCESS: Show (popupPromoDecorationAndroid = Create<UIPopupPromoDecorationAndroid> (type, "PopupPromoDecorationAndroid"), null); break;
		case PopupType.PURCHASE_RESOURCE: Show (Create<UIPopupPurchaseResource> (type, "PopupPurchaseResource"), data); break;
		case PopupType.REQUEST_TROOPS: Show (Create<UIPopupRequestTroop> (type, "PopupRequestTroop"), null); break;
		case PopupType.RESEARCH:
		case PopupType.UPGRADE_UNIT:
			// Static fields set before Init; laboratory is null when the building is not a
			// Laboratory.
			UIPopupResearch.building = tile;
			UIPopupResearch.laboratory = tile as Laboratory;
			popupResearch = Create<UIPopupResearch> (type, "PopupResearch");
			// Shared like INFO and UPGRADE: one popup serves both types.
			popups [PopupType.RESEARCH] = popups [PopupType.UPGRADE_UNIT] = popupResearch;
			popupResearch.Init ();
			if (type == PopupType.RESEARCH) popupResearch.Open (); else popupResearch.OpenUpgradeUnit ();
			break;
		case PopupType.REVENGE: Show (Create<UIPopupRevenge> (type, "PopupRevenge"), data); break;
		case PopupType.SETTINGS:
			UIPopupSetting setting = Create<UIPopupSetting> (type, "PopupSetting");
			setting.Init ();
			setting.Open ();
			break;
		case PopupType.SIGN_IN_REMINDER: Show (Create<UIPopupSignInReminder> (type, "PopupSignInReminder"), null); break;
		case PopupType.START_WAR: Show (Create<UIPopupTribeWarSelectParticipant> (type, "PopupTribeWarSelectParticipant"), null); break;
		case PopupType.TRAIN_TROOPS:
			UIPopupTrainTroops train = Create<UIPopupTrainTroops> (type, "PopupTraining");
			popupTrainTroops = train.gameObject;
			Show (train, null);
			if (ChapterManager.Instance != null) ChapterManager.Instance.SendMessage ("OnOpenUIPopupTrainTroops", train.transform, SendMessageOptions.DontRequireReceiver);
			break;
		case PopupType.TRIBE_WAR: Show (popupTribeWar = Create<UITribeWar> (type, "PopupTribeWar"), null); break;
		case PopupType.TRIBE_WAR_SEARCH: Show (Create<UITribeWarSearch> (type, "PopupTribeWarSearch"), data); break;
		case PopupType.UPDATE_GAME: Show (popupUpdateGame = Create<UIPopupUpdateGame> (type, "PopupUpdateGame"), data); break;
		case PopupType.VIEW_PROFILE:
			uiViewProfile = Create<UIViewProfile> (type, "PopupViewProfile");
			// The raw data array becomes the profile to view, set before Init and Open.
			uiViewProfile.viewingUserInfo = data;
			uiViewProfile.Init ();
			uiViewProfile.Open ();
			break;
		}
	}

	// The popup of the type: the one made before while it still exists, else a new one from its prefab.
	T Create<T> (PopupType type, string prefab) where T : Popup
	{
		Popup old;
		// A popup is reused only if it is still alive and of the asked type; a destroyed one,
		// which Unity compares equal to null, or one of another type is replaced.
		if (popups.TryGetValue (type, out old) && old != null && old is T) return (T)old;
		T popup = Load<T> (prefab);
		popups [type] = popup;
		return popup;
	}

	T Load<T> (string prefab) where T : Popup
	{
		// The prefab is looked up under uiPrefabPath + "Popup/", and the instance is named after
		// it.
		GameObject go = NGUITools.AddChild (popupParent, Resources.Load (Global.uiPrefabPath + "Popup/" + prefab, typeof(GameObject)) as GameObject);
		go.name = prefab;
		T popup = go.GetComponent<T> ();
		// A prefab without the component gets one added.
		return popup != null ? popup : go.AddComponent<T> ();
	}

	// Inits the popup with its data and opens it unless its Init did.
	void Show (Popup popup, object[] data)
	{
		// An empty data array counts as none and calls the parameterless Init.
		if (data != null && data.Length > 0) popup.Init (data); else popup.Init ();
		// If the popup is already in the open list, as a reused popup still open may be, Open is
		// not called a second time.
		if (!listOpeningPopup.Contains (popup)) popup.Open ();
	}

	static void SetText (Popup popup, string path, string text)
	{
		Transform t = popup.transform.Find (path);
		UILabel label = t != null ? t.GetComponent<UILabel> () : null;
		if (label != null) label.text = text;
	}

	void OpenConfirm (PopupType type, ISFSObject sfsData, object[] data)
	{
		// Every confirm type uses "PopupConfirm" except TRIBE_WAR_RESULT, yet each type gets its
		// own instance through its own entry in popups.
		Popup popup = Create<Popup> (type, type == PopupType.TRIBE_WAR_RESULT ? "PopupTribeWarResult" : "PopupConfirm");
		if (type == PopupType.TRIBE_WAR_CONFIRM_ATTACK) popupConfirmWarAttack = popup;
		// EventCancel clears this flag again.
		if (type == PopupType.ADD_GAME_SERVICE_TO_VILLAGE) GoogleAchievement.isAddGameServiceToAccountPopupShowing = true;
		SetText (popup, "Title", Localization.instance.Get ("Popup_" + type + "_Title"));
		SetText (popup, "Content", Localization.instance.Get ("Popup_" + type + "_Content"));
		if (type == PopupType.TRIBE_WAR_RESULT) {   // the stars of both clans as the map counted them, and won or lost
			// Stars are read from warLogs keyed by clan id; a tie, say 3 to 3, shows War_Lost,
			// since only home > enemy counts as a win.
			int home = TribeWarManager.Instance.warLogs.GetInt (AccountManager.clanId), enemy = TribeWarManager.Instance.warLogs.GetInt (TribeWarManager.Instance.matched_clan_id);
			SetText (popup, "HomeStars", home.ToString ());
			SetText (popup, "EnemyStars", enemy.ToString ());
			SetText (popup, "Result", Localization.instance.Get (home > enemy ? "War_Won" : "War_Lost"));
		}
		// Missing buttons are skipped. Each button carries type, popup, sfsData and data in that
		// order, which EventCancel and EventConfirm read by index.
		foreach (string name in new[] { "BtnOK", "BtnCancel", "BtnClose" }) {
			Transform t = popup.transform.Find (name);
			UIButtonMessage btn = t != null ? t.GetComponent<UIButtonMessage> () : null;
			if (btn == null) continue;
			btn.target = gameObject;
			btn.functionName = name == "BtnOK" || type == PopupType.HUMAN_CONFIRM ? "EventConfirm" : "EventCancel";   // the still-playing confirm ends as its OK does, however closed
			btn.inputParams = new object[] { type, popup, sfsData, data };
		}
		Show (popup, null);
	}

	void EventCancel (UIButtonMessage button)
	{
		PopupType type = (PopupType)button.inputParams [0];
		if (type == PopupType.ADD_GAME_SERVICE_TO_VILLAGE) GoogleAchievement.isAddGameServiceToAccountPopupShowing = false;
		if (type == PopupType.TRIBE_WAR_CONFIRM_ATTACK) popupConfirmWarAttack = null;
		((Popup)button.inputParams [1]).ClosePopup ();
		if (type == PopupType.TRIBE_WAR_OVERVIEW && TribeWarTutorial.isRunning) TribeWarTutorial.Instance.ClosePopupInfo ();   // the war tutorial goes on to its last step
		if (type == PopupType.TRIBE_WAR_RESULT && UITribeWarMap.Instance != null) {   // the map that the result hid: its info and the other side's button
			NGUITools.SetActive (UITribeWarMap.Instance.tribeWarInfo.gameObject, true);
			UITribeWarMap.Instance.ShowEnemyButton ();
		}
	}

	// OK of a confirm popup: the popup closes and what it asked about is done.
	void EventConfirm (UIButtonMessage button)
	{
		// Every confirm first does what a cancel does: clears the flags, closes the popup and
		// restores the war map.
		EventCancel (button);
		PopupType type = (PopupType)button.inputParams [0];
		ISFSObject sfs = (ISFSObject)button.inputParams [2];
		object[] d = (object[])button.inputParams [3];
		// Replies to leaving or joining a clan go to SFSExtraCallbackHandler's object, or to null
		// when there is none.
		GameObject handler = SFSExtraCallbackHandler.Instance != null ? SFSExtraCallbackHandler.Instance.gameObject : null;
		switch (type) {
		case PopupType.ADD_GAME_SERVICE_TO_VILLAGE:
			// The first data item is the id to link; the game data is then saved.
			AccountManager.googleId = (string)d [0];
			Manager.gameData.Save (true);
			break;
		case PopupType.CANCEL_BOOST_CONFIRM: ((TileObject)d [0]).UpgradeBuilding (true); break;
		case PopupType.CANCEL_EDIT_LAYOUT: EditVillageUI.Instance.DoCancel (); break;
		case PopupType.CONFIRM_REMOVE_ALL: EditVillageUI.Instance.DoRemoveAll (); break;
		case PopupType.SAVE_ACTIVE_LAYOUT: EditVillageUI.Instance.DoSaveLayout (); break;
		// The two data items are the layout screenshots handed to DoCopyLayout.
		case PopupType.REPLACE_LAYOUT: UIPopupEditVillage.Instance.DoCopyLayout ((LayoutScreenShotScrip)d [0], (LayoutScreenShotScrip)d [1]); break;
		case PopupType.CANCEL_SPELL: UIPopupCreateSpells.Instance.DoCancelPurchase ((GameObject)d [0], (SpellLevelReference)d [1]); break;
		case PopupType.CHANGE_LANGUAGE_CONFIRM:
			// The village is saved, then the game starts again in the language chosen (the settings popup is closed by now).
			Localization.instance.currentLanguage = ((GameObject)d [0]).name;
			// Success and failure both call RestartInNewLanguage, so the restart follows whether
			// or not the save worked.
			Manager.gameData.SaveWithCallback (gameObject, "RestartInNewLanguage", "RestartInNewLanguage", false);
			break;
		case PopupType.HUMAN_CONFIRM:
			// The player answered the check of a long session; the next save tells the server, and the check goes on to its next threshold.
			AccountManager.justAddPearlForPassedTest = true;
			AccountManager.AUTOTAP_CLICK_PEARL_SUCCESS_NUMB++;
			AccountManager.SetCheckOnlinePoint (SFSConnector.GetCurrentServerTime ());
			UIManager.CONTINUE_AUTO_TAP_CHECK = true;
			// Turns the dim's tap-to-close back on.
			EnableDimFunction ();
			break;
		case PopupType.COMIC_CONFIRM: if (ChapterManager.Instance != null) ChapterManager.Instance.SendMessage ("CloseComic", SendMessageOptions.DontRequireReceiver); break;
		case PopupType.END_BATTLE_CONFIRM:
		case PopupType.SURRENDER_CONFIRM: FightUIManager.Instance.StopBattle (false); break;
		// The first data item is passed as the bool DoOpenAttackScreen expects.
		case PopupType.ENTER_FIGHT_SCREEN: UICampaign.Instance.DoOpenAttackScreen ((bool)d [0]); break;
		case PopupType.LEAVE_CLAN: SFSConnector.Self.LeaveClan (handler, "LeaveClanSucceeded", "LeaveClanFailed"); break;
		case PopupType.PROMOTE_TO_CLAN_LEADER: ChangeRole (sfs, JSONClanRole.Leader); break;
		case PopupType.PROMOTE_TO_CLAN_COLEADER: ChangeRole (sfs, JSONClanRole.CoLeader); break;
		case PopupType.PROMOTE_TO_CLAN_ELDER:
		case PopupType.DEMOTE_TO_CLAN_ELDER: ChangeRole (sfs, JSONClanRole.Elder); break;
		case PopupType.DEMOTE_TO_CLAN_MEMBER: ChangeRole (sfs, JSONClanRole.Member); break;
		case PopupType.SEND_JOIN_CLAN_REQUEST:
			// The request uses the clan id from the SFS object and a default localized message.
			SFSConnector.Self.JoinClan (sfs.GetUtfString ("clanId"), Localization.instance.Get ("DefaultText_RequestJoin"), handler, "RequestJoinClanCallback", "RequestJoinClanError");
			break;
		case PopupType.TRIBE_WAR_CONFIRM_ATTACK:
			// The first two data items are the ids LoadClanWarOpponent takes; the reply goes to
			// UIManager.
			SFSConnector.Self.LoadClanWarOpponent ((string)d [0], (string)d [1], UIManager.Instance.gameObject, "EventAttackWarCallback", "EventAttackWarError");
			break;
		case PopupType.TRIBE_WAR_PREFERENCE:
			// Sends the opposite of the current preference, so each confirm toggles it.
			SFSConnector.Self.SetTribeWarPreference (!(bool)d [0], gameObject, "TribeWarPreferenceCallback", "TribeWarPreferenceError");
			break;
		}
	}

	/// <summary>
	/// Needs a settings popup made earlier, since it reads popups[SETTINGS] without checking.
	/// </summary>
	void RestartInNewLanguage ()
	{
		((UIPopupSetting)popups [PopupType.SETTINGS]).SaveAndRestartCallback ();
	}

	void ChangeRole (ISFSObject member, JSONClanRole role)
	{
		// Sends the member's userId and leagueLevel along with the new role number.
		SFSConnector.Self.ChangeClanRole (AccountManager.clanId, member.GetUtfString ("userId"), (int)role, member.GetInt ("leagueLevel"), gameObject, "ChangeClanRoleCallback", "ChangeClanRoleError");
	}

	// The clan list is shown again with the new roles.
	void ChangeClanRoleCallback (ISFSObject data)
	{
		// Only a clan popup still active is refreshed, back on its own-clan tab.
		if (popupClan != null && popupClan.gameObject.activeSelf) popupClan.ChangeContent (UIClan.TabType.CLAN_CASTLE_MY_CLAN, UIClan.TabType.CLAN_CASTLE_MY_CLAN, true);
	}

	void ChangeClanRoleError (int error) { HUDRoot.Instance.AddFlyText (Vector3.zero, ServerError.ToString (error), Color.red, 0f, 2f); }

	void TribeWarPreferenceCallback (ISFSObject data)
	{
		if (UIViewProfile.Instance != null) UIViewProfile.Instance.HandleTribeWarButton (data.GetBool ("inClanWar"));
	}

	/// <summary>
	/// This error arrives as an object with "errorCode", unlike the int the other error handlers
	/// take.
	/// </summary>
	void TribeWarPreferenceError (ISFSObject error) { HUDRoot.Instance.AddFlyText (Vector3.zero, ServerError.ToString (error.GetInt ("errorCode")), Color.red, 0f, 2f); }

	public Popup GetOpeningPopup (PopupType type)
	{
		Popup popup;
		// Null when none was made, it was destroyed, or it is not in the open list.
		return popups.TryGetValue (type, out popup) && popup != null && listOpeningPopup.Contains (popup) ? popup : null;
	}

	public bool IsPopupOpen (PopupType type) { return GetOpeningPopup (type) != null; }

	public void CloseAll ()
	{
		// Iterates a copy, since closing a popup may change the list.
		foreach (Popup popup in listOpeningPopup.ToArray ()) if (popup != null) popup.ClosePopup ();
	}

	public void CloseAllNoAnimation (Popup except = null)
	{
		// Iterates a copy; the popup passed as except stays open.
		foreach (Popup popup in listOpeningPopup.ToArray ()) if (popup != null && popup != except) popup.CloseNoAnimation ();
		// Drops entries of destroyed popups, then hides the dim if no popup is left.
		listOpeningPopup.RemoveAll (p => p == null);
		HideDimIfNoPopup ();
	}

	void ClosePopups (params PopupType[] types)
	{
		foreach (PopupType type in types) {
			Popup popup = GetOpeningPopup (type);
			// Closes each given type that is open right now, without animation; the others are
			// ignored.
			if (popup != null) popup.CloseNoAnimation ();
		}
	}

	/// <summary>
	/// Closes every open confirm type at once.
	/// </summary>
	public void ClosePopupConfirm () { ClosePopups (CONFIRMS); }

	public void ClosePopupNotEnough () { ClosePopups (PopupType.PURCHASE_RESOURCE, PopupType.OPEN_SHOP_TREASURE, PopupType.FINISH_BUILDING_NOW); }

	public void OpenPopupLinkDevice (bool isSignIn) { SetContent (PopupType.LINK_DEVICE, null, isSignIn); }

	public void OpenPopupAbout () { OpenPlain ("PopupAbout"); }

	public void OpenPopupHelp () { OpenPlain ("PopupHelp"); }

	// A text popup whose close button closes it.
	void OpenPlain (string prefab)
	{
		// Loaded fresh on each call and never stored in popups, so GetOpeningPopup and Destroy do
		// not see it.
		Popup popup = Load<Popup> (prefab);
		Transform t = popup.transform.Find ("BtnClose");
		UIButtonMessage btn = t != null ? t.GetComponent<UIButtonMessage> () : null;
		if (btn != null) {
			// The close button calls the popup's own ClosePopup, not this manager.
			btn.target = popup.gameObject;
			btn.functionName = "ClosePopup";
		}
		Show (popup, null);
	}

	public void ShowDim () { if (dim != null) NGUITools.SetActive (dim, true); }

	public void HideDim () { if (dim != null) NGUITools.SetActive (dim, false); }

	/// <summary>
	/// Hides the dim only when no popup is left in the open list.
	/// </summary>
	public void HideDimIfNoPopup () { if (listOpeningPopup.Count == 0) HideDim (); }

	// A tap on the dim closes the top popup, unless a popup turned that off.
	void OnClickDim ()
	{
		// The last entry is the top popup; it closes as it would on the back button.
		if (dimFunction && listOpeningPopup.Count > 0) listOpeningPopup [listOpeningPopup.Count - 1].ClosePopupByBtnBack ();
	}

	public void EnableDimFunction () { dimFunction = true; }

	public void DisableDimFunction () { dimFunction = false; }

	public void ShowTutorialDim () { if (tutorialDim != null) NGUITools.SetActive (tutorialDim, true); }

	public void HideTutorialDim () { if (tutorialDim != null) NGUITools.SetActive (tutorialDim, false); }

	public void Destroy ()
	{
		// Destroys every popup recorded in popups, closed ones included, then forgets them and
		// empties the open list.
		foreach (Popup popup in popups.Values) if (popup != null) popup.Destroy ();
		popups.Clear ();
		listOpeningPopup.Clear ();
	}
}

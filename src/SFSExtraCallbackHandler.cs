/*
 * Receives server results for clan, device-link, account-loading and tribe war requests and turns
 * them into UI and game state changes. Most requests have a success method and a failure method.
 * Failures mostly show a red fly text made from the error code. Successes update static state in
 * AccountManager, Clan or popup classes and then refresh whichever popups are open.
 * EditClanSucceeded copies this component's public clan fields into the account and the current
 * clan, so those fields must hold the edited values when it runs. Several methods reset busy flags
 * such as isDonating, sentRequest, IsSavingClan or isStartWar.
 */
using UnityEngine;
using Sfs2X.Entities.Data;
using System;
using Boomlagoon.JSON;

public class SFSExtraCallbackHandler : MonoBehaviour
{
	public static SFSExtraCallbackHandler Instance;
	public int symbol;
	public string clanName = string.Empty;
	public string description = string.Empty;
	public int requireTrophy;
	public int clanType;

	void Awake ()
	{
		// Each Awake replaces Instance, so the handler that woke most recently holds the static
		// reference.
		Instance = this;
	}

	public void RequestClanTroopsCallback ()
	{
		HUDRoot.Instance.AddFlyText (Vector3.zero, Localization.instance.Get ("FlyText_TroopRequestSent"), Color.green, 0f, 2f, false, 1.0f, 0f, 0.5f, 0f, true);  						
	}
	
	public void RequestClanTroopsError (int errorCode)
	{
		HUDRoot.Instance.AddFlyText (Vector3.zero, ServerError.ToString (errorCode), Color.red, 0f, 2f, false, 1.0f, 0f, 0.5f, 0f, true);  						
	}

	public void SendLeaderClanMessageCallback ()
	{
	}

	public void SendLeaderClanMessageError (int errorCode)
	{
		HUDRoot.Instance.AddFlyText (Vector3.zero, ServerError.ToString (errorCode), Color.red, 0, 2, false, 1, 0, 0.5f, 0, true);
	}
	
	public void RequestJoinClanCallback(ISFSObject joinData)
	{
	}
	
	public void RequestJoinClanError(int errorCode)
	{
		HUDRoot.Instance.AddFlyText(Vector3.zero, ServerError.ToString(errorCode), Color.red, 0f, 2f, false, 1f, 0f, 0.5f, 0f, true);  						
	}
	
	/// <summary>
	/// Re-enables game saving and clears the donate popup's busy flag, then passes the server data
	/// to clan chat. DonateUnitError does the same first two steps.
	/// </summary>
	void DonateUnitCallback(ISFSObject sfsData)
	{
		GameData.EnableSaveGame();
		if (UIPopupDonateTroops.Instance != null)
		{
			UIPopupDonateTroops.Instance.isDonating = false;	
		}
		UIClanChat.Instance.DonateUnitCallback(sfsData);
	}

	public void DonateUnitError (int error)
	{
		GameData.EnableSaveGame();
		if (UIPopupDonateTroops.Instance != null) {
			UIPopupDonateTroops.Instance.isDonating = false;
		}
		HUDRoot.Instance.AddFlyText (Vector3.zero, ServerError.ToString (error), Color.red, 0f, 2f, false, 1f, 0f, 0.5f, 0f, true);
	}
	
	public void EditClanSucceeded()
	{
		AccountManager.clanSymbol = symbol;
		AccountManager.clanName = clanName;
		var currentTab = UIPopup.Instance.popupClan;
		if(currentTab != null)
		{
			if(currentTab.CurrentTab == UIClan.TabType.CLAN_CASTLE_MY_CLAN)
			{
				currentTab.ChangeContent(UIClan.TabType.CLAN_CASTLE_MY_CLAN, UIClan.TabType.CLAN_CASTLE_SEARCH_CLAN, true);
			}
		}
		// The castle display and the local clan data change only while the player's own village is
		// on screen, not while another village is being viewed.
		if(Global.isOnGameScreen && !Global.isViewingOther) {
			ObjectManager.Instance.clanCastle.ShowClanInfo(this.symbol, true);
			Clan.current.requiredTrophies = requireTrophy;
			Clan.current.description = description;
			Clan.current.policy = clanType;
			Clan.current.symbol = symbol;
			Clan.current.name = clanName;
			UIClanChat.Instance.ShowClanInfoOnChat();
		}
		if(UIClanContent.Instance != null){
			if(UIClanContent.Instance.hideOtherTab)
			{
				UIPopup.Instance.CloseAll();
			}
		}

		// The saving flag is cleared on every success; EditClanFailed clears it too.
		UIClanContent.Instance.IsSavingClan = false;
	}
	
	public void EditClanFailed(int error)
	{
		HUDRoot.Instance.AddFlyText(Vector3.zero, ServerError.ToString(error), Color.red, 0f, 2f, false, 1f, 0f, 0.5f, 0f, true);  	
		UIClanContent.Instance.IsSavingClan = false;
	}

	public void LeaveClanSucceeded ()
	{
		// The log entry is built from the account's clan fields before they are reset. Any
		// exception while logging is caught and printed, and the finally block still resets the
		// clan, so a logging failure does not leave the player in the clan locally.
		try{
			JSONObject js = new JSONObject();
			js.Add("command", "Leave");
			js.Add("clanId", AccountManager.clanId);
			js.Add("policy", AccountManager.clanType);
			js.Add("clanName", AccountManager.clanName);
			js.Add("targetUser", AccountManager.userId);
			Singleton<LogManager>.Instance.WriteLog (13, SFSConnector.GetCurrentServerTime(), js.ToString(), js, null);
		}catch(ArgumentNullException e){
			Debug.LogError("LeaveClanSucceeded ArgumentNullException " + e.ToString());
		}catch(Exception e){
			Debug.LogError("LeaveClanSucceeded Second ArgumentNullException " + e.ToString());
		}finally{
			AccountManager.ResetClan ();
		}
		// Called after the reset, so it sees the cleared clan data.
		UIManager.Instance.FindAndHandleClanWarButton ();
	}
	
	public void LeaveClanFailed (int error)
	{
		HUDRoot.Instance.AddFlyText(Vector3.zero, ServerError.ToString(error), Color.red, 0f, 2f, false, 1f, 0f, 0.5f, 0f, true);  						
	}

	public void KickOutClanMemberSucceeded (ISFSObject kickOutData)
	{
		// Follows the same logging pattern as leaving, but the target is the kicked member's id
		// from the server data. Whether or not logging throws, the finally block removes the
		// member, records the kick time for elders and closes the kick popup.
		try{
			JSONObject js = new JSONObject();
			js.Add("command", "Kick");
			js.Add("clanId", AccountManager.clanId);
			js.Add("policy", AccountManager.clanType);
			js.Add("clanName", AccountManager.clanName);
			js.Add("targetUser", kickOutData.GetUtfString("memberId"));
			Singleton<LogManager>.Instance.WriteLog (13, SFSConnector.GetCurrentServerTime(), js.ToString(), js, null);
		}catch(ArgumentNullException e){
			Debug.LogError("LeaveClanSucceeded ArgumentNullException " + e.ToString());
		}catch(Exception e){
			Debug.LogError("LeaveClanSucceeded Second ArgumentNullException " + e.ToString());
		}finally{
			Clan.KickOutClanMember(kickOutData.GetUtfString("memberId"));
			if (AccountManager.IsClanElder()) {
				AccountManager.lastKickMemberTime = SFSConnector.GetCurrentServerTime();
				Debug.Log(AccountManager.lastKickMemberTime);
			}
			Popup popup = UIPopup.Instance.GetOpeningPopup(UIPopup.PopupType.KICK_OUT_CLAN);
			if (popup != null) {
				(popup as UIPopupKickOutClanMember).ClosePopup();
			}
		}
	}

	public void KickOutClanMemberFailed (int error)
	{
		HUDRoot.Instance.AddFlyText(Vector3.zero, ServerError.ToString(error), Color.red, 0, 2, false, 1, 0, 0.5f, 0, true);  						
		// The kick popup is closed on failure as well as on success.
		Popup popup = UIPopup.Instance.GetOpeningPopup(UIPopup.PopupType.KICK_OUT_CLAN);

		if (popup != null) {
			(popup as UIPopupKickOutClanMember).ClosePopup();
		}
	}

	/// <summary>
	/// Get link device code success.
	/// </summary>
	/// <param name="objData">Object data.</param>
	public void GetLinkDeviceCodeSuccess (ISFSObject objData)
	{
		// Stores the code and its parsed expiry in static fields on the popup class. It then
		// notifies the popup only if that popup is open now.
		UIPopupLinkDevice_NEW.linkDeviceCode = objData.GetUtfString ("code");
		UIPopupLinkDevice_NEW.codeExpireTime = Utils.ConvertStringToTime (objData.GetUtfString ("expireTime"));
		Debug.Log ("GetLinkDeviceCodeSuccess=== " + UIPopupLinkDevice_NEW.linkDeviceCode + " " + UIPopupLinkDevice_NEW.codeExpireTime);
		var popup = UIPopup.Instance.GetOpeningPopup (UIPopup.PopupType.LINK_DEVICE) as UIPopupLinkDevice_NEW;
		if (popup != null)
		{
			popup.GetLinkDeviceCodeSuccess ();
		}
	}

	/// <summary>
	/// Get link device code error.
	/// </summary>
	/// <param name="error">Error.</param>
	public void GetLinkDeviceCodeError (int error)
	{
		Debug.Log ("GetLinkDeviceCodeError=== " + error);
	}

	/// <summary>
	/// This overload receives an error code, the account name and the town hall level. It closes
	/// the email popup without animation and opens the already-linked popup with those three
	/// values.
	/// </summary>
	public void LoadAccountByEmailWithGameServiceIdError (ISFSObject objData)
	{
		Debug.Log ("LoadAccountByEmailWithGameServiceIdError " + objData.GetInt ("errorCode") + " " + objData.GetUtfString ("name") + " " + objData.GetInt ("townHallLevel"));
		var popup = UIPopup.Instance.GetOpeningPopup (UIPopup.PopupType.LOAD_VILLAGE_BY_EMAIL) as UIPopupLoadVillageByEmail;
		if (popup != null)
		{
			popup.CloseNoAnimation (false, true, false);
		}
		UIPopup.Instance.SetContent (UIPopup.PopupType.GAME_SERVICE_ALREADY_LINKED, null, (int)objData.GetInt ("errorCode"), objData.GetUtfString ("name"), (int)objData.GetInt ("townHallLevel"));
	}

	/// <summary>
	/// The int overload shows a fixed invalid-email message instead of the server error text, then
	/// lets the email popup handle the callback.
	/// </summary>
	public void LoadAccountByEmailWithGameServiceIdError (int error)
	{
		HUDRoot.Instance.AddFlyText (Vector3.zero, Localization.instance.Get ("Settings_InvalidLoadEmailPopup_Text"), Color.red, 0f, 2f, false, 1f, 0f, 0.5f, 0f, true);  						
		var popup = UIPopup.Instance.GetOpeningPopup (UIPopup.PopupType.LOAD_VILLAGE_BY_EMAIL) as UIPopupLoadVillageByEmail;
		if (popup != null)
		{
			popup.LoadAccountByEmailWithGameServiceIdCallback ();
		}
	}

	public void LoadAccountByEmailWithGameServiceIdSuccess (ISFSObject objData )
	{
		var popup = UIPopup.Instance.GetOpeningPopup (UIPopup.PopupType.LOAD_VILLAGE_BY_EMAIL) as UIPopupLoadVillageByEmail;
		if (popup != null)
		{
			popup.LoadAccountByEmailWithGameServiceIdCallback ();
		}
		
		// The popup is updated before the account with the returned userId is loaded.
		AccountManager.Self.LoadAccountFromEmail(objData.GetUtfString("userId"));
	}
	
	#region Tribe War
	
	public void TribeWarDonateUnitCallback(ISFSObject callbackData)
	{
		// warTroops arrives as a JSON string inside the SFS object and is parsed before the
		// member's home node is updated.
		JSONObject jsWarTroopsInfo = JSONObject.Parse(callbackData.GetUtfString("warTroops"));
		string memberId = callbackData.GetUtfString("memberId");
		
		// update data for tribe war
		JSONObject memberWarData = TribeWarManager.Instance.UpdateHomeNodeDataAfterDonate(memberId, jsWarTroopsInfo);
		
		if (UIPopupTribeSelectFriendly.Instance != null && UIPopupTribeSelectFriendly.Instance.IsCurrentUser(memberId))
		{
			UIPopupTribeSelectFriendly.Instance.UpdatePopupInfo(memberWarData);
		}
		
		
		// update game data
		Director.Instance.currentScreen.DonateUnit(UITribeWarDonate.donateUnitType);
		foreach (BaseBarrack barrackForTraining in UnitTrainingManager.listBarracks)
		{
			barrackForTraining.ResumeTraining();	
		}

		UITribeWarDonate.isDonating = false;
		// The donating flag is cleared first, and the donate view is refreshed only when it shows
		// the same member.
		if (UITribeWarDonate.Instance != null && UITribeWarDonate.Instance.IsCurrentUser(memberId))
		{
			UITribeWarDonate.Instance.UpdateDataCallBack(memberWarData); 
		}
	}
	
	public void TribeWarDonateUnitErrorCallback(ISFSObject error)
	{
		print ("error: " + error);
		UITribeWarDonate.isDonating = false;
	}
	
	public void TribeWarRequestTroopsCallback(ISFSObject callbackData)
	{
		if (UIPopupTribeSelectFriendly.Instance != null && UIPopupTribeSelectFriendly.Instance.isActive && UIPopupTribeSelectFriendly.Instance.playerId == AccountManager.userId)
		{
		}
		// sentRequest is reset on both success and error.
		if (UIPopupTribeWarRequestTroop.Instance != null)
		{
			UIPopupTribeWarRequestTroop.Instance.sentRequest = false;
		}
	}
	
	public void TribeWarRequestTroopsErrorCallback(ISFSObject error)
	{
		print ("error: " + error);
		if (UIPopupTribeWarRequestTroop.Instance != null)
		{
			UIPopupTribeWarRequestTroop.Instance.sentRequest = false;
		}
	}
	
	public void StartWarSearchCallback(ISFSObject resData)
	{
		// isStartWar is cleared first, on both success and error.
		UIPopupTribeWarSelectParticipant.isStartWar = false;
		string result = resData.GetUtfString("result");
		// A result of "resubmitted" shows the already-in-war message in the search view. Any other
		// result closes the participant popup and opens the search popup with the server's
		// nextScanDuration.
		if (result == "resubmitted")
		{
			Debug.Log ("already submitted");
			if (UITribeWarSearch.Instance != null)
			{
				UITribeWarSearch.Instance.SetErrorMessageContent("Error_Already_In_War");
			}
		}
		else
		{
			Debug.Log (result);
			if (UIPopupTribeWarSelectParticipant.Instance != null)
			{
				UIPopupTribeWarSelectParticipant.Instance.EventClosePopup();
			}
			UIPopup.Instance.SetContent(UIPopup.PopupType.TRIBE_WAR_SEARCH, null, false, (int) resData.GetInt("nextScanDuration"));
		}
	}
	
	public void StartWarSearchErrorCallback(ISFSObject error)
	{
		UIPopupTribeWarSelectParticipant.isStartWar = false;
		print ("error code: " + error);
	}
	#endregion
}

/*
 * Keeps the signed-in account's state in static fields that the whole game reads, and stores a few
 * values on the device: the user id in Android shared preferences, and the clan id, language and
 * login time in PlayerPrefs. Server calls go through SFSConnector, which is given this object and
 * its callback method names as strings. The clan check reconciles the local clanId with the
 * server's and then logs into the clan, whose callback loads the clan messages. Loading the
 * village ends in LoadDataCallback, which HandleNewGame also feeds directly. Reset clears the
 * in-memory state but leaves the device storage alone.
 */
using System;
using Boomlagoon.JSON;
using Sfs2X.Entities.Data;
using UnityEngine;

// The signed-in account: its id, profile and clan, the loading of its village, and what the device keeps of it.
public class AccountManager : MonoBehaviour
{
	/// <summary>
	/// LoadErrorCallback treats only code 1 as a server restart; every other code is handled as out
	/// of sync.
	/// </summary>
	public enum LoadErrorType { SERVER_RESTART = 1 }

	const string USER_ID_KEY = "userId";
	const string CLAN_ID_KEY = "clanId";
	const string LANGUAGE_KEY = "Language";
	const string LOGIN_TIME_KEY = "lastLoginTime";
	/// <summary>
	/// Shared by the login time and GetKickTime; the fixed-width, zero-padded 24-hour fields make
	/// string order match time order.
	/// </summary>
	const string TIME_FORMAT = "yyyy/MM/dd HH:mm:ss";

	/// <summary>
	/// Set in Awake; Reset checks it for null before touching instance flags.
	/// </summary>
	public static AccountManager Self;

	/// <summary>
	/// userId, email and userIP start as null, while the others start empty; Reset later sets email
	/// to empty but sets userId to null.
	/// </summary>
	public static string userId, username = string.Empty, email, locale = string.Empty, userIP, currency = string.Empty, pushToken = string.Empty;
	public static string googleId = string.Empty, googleEmail = string.Empty, gameCenterId = string.Empty, appleEmail = string.Empty, currentLoginGooglePlayId = string.Empty;
	public static string clanId = string.Empty, clanName = string.Empty, webAdminLoadServerIP;
	/// <summary>
	/// Only warAttackUsed gets the -1 initializer, and Reset restores it; the other ints start at
	/// 0.
	/// </summary>
	public static int clanSymbol, clanType, clanRole, clanRank, playerRank, currentClanCastleLevel, insaneId, warAttackUsed = -1;
	public static int AUTOTAP_CLICK_PEARL_FAIL_NUMB, AUTOTAP_CLICK_PEARL_SUCCESS_NUMB;
	public static bool isDataLoaded, isFixedUID, isWebAdmin, isGhost, isPaidUser, isClanFeatureLocked;
	public static bool isBlockFromGlobalChat, isBlockFromTribeChat, isBlockLeaderBoard;
	public static bool kickOnlineTooLong, justAddPearlForPassedTest, shouldAuthenticateGameService;
	public static float totalIAP, remainingTimeToComeback, remainingTimeToComebackCheckPoint;
	public static long offlineDurationSeconds;
	public static DateTime? checkOnlinePointTime, lastKickTime, lastKickMemberTime;
	public static JSONObject noticeData;
	/// <summary>
	/// Parallel to IAP_PROMO_LIMIT_COUNT, where index i holds the remaining promo count of product
	/// i.
	/// </summary>
	public static string[] IAP_PRODUCT_IDS = new string[0];
	public static int[] IAP_PROMO_LIMIT_COUNT = new int[0];
	/// <summary>
	/// Replaced as a whole by SetBannedClans, never appended to.
	/// </summary>
	static string[] bannedClans = new string[0];

	/// <summary>
	/// showFlyingText is used up once by LoginClanCallback; fromAnotherScreen is set by
	/// LoadGameData and PrepareGoBackToGameScreen.
	/// </summary>
	public bool fromAnotherScreen, showFlyingText;

	void Awake ()
	{
		Self = this;
	}

	/// <summary>
	/// Re-reads the device on every call and overwrites the static userId, so a stored empty
	/// string, as written by ResetGame, comes back as null.
	/// </summary>
	public static string GetUserId ()
	{
		string id = MyAndroidPlugins.SharedPreferencesGetString (USER_ID_KEY);
		userId = string.IsNullOrEmpty (id) ? null : id;
		return userId;
	}

	/// <summary>
	/// Updates memory and the device together.
	/// </summary>
	static void SaveUserId (string id)
	{
		userId = id;
		MyAndroidPlugins.SharedPreferencesSet (USER_ID_KEY, id);
	}

	/// <summary>
	/// Only checks that the key exists; its value is never looked at.
	/// </summary>
	public static bool IsSelectedLanguage ()
	{
		return PlayerPrefs.HasKey (LANGUAGE_KEY);
	}

	public static bool IsLoginUsingGooglePlay ()
	{
		return !string.IsNullOrEmpty (googleId);
	}

	public static void SetUsername (string name) { username = name; }
	public static void SetEmail (string mail) { email = mail; }
	public static void SetLocale (string aLocale) { locale = aLocale; }
	public static void SetPaidUser (bool paid) { isPaidUser = paid; }
	public static void SetClanFeatureLock (bool locked) { isClanFeatureLocked = locked; }
	public static bool IsClanFeatureLocked () { return isClanFeatureLocked; }
	public static void SetCheckOnlinePoint (DateTime time) { checkOnlinePointTime = time; }

	/// <summary>
	/// Writes the time only; nothing in this class reads it back.
	/// </summary>
	public static void SetLastLoginTime (DateTime time)
	{
		PlayerPrefs.SetString (LOGIN_TIME_KEY, time.ToString (TIME_FORMAT));
	}

	// The time of the last news read, as the save keeps it.
	public static string lastNewsTime = "null";

	public static string GetLastNewsTime ()
	{
		return lastNewsTime;
	}

	public static string GetKickTime ()
	{
		// Gives the literal text "null" when unset, in the same form as the default lastNewsTime.
		return lastKickTime.HasValue ? lastKickTime.Value.ToString (TIME_FORMAT) : "null";
	}

	// "id1,id2": clans this player may not join.
	public static void SetBannedClans (string clans)
	{
		// "a,b" becomes ["a","b"]; entries are not trimmed, so "a, b" stores " b", which
		// IsBanned("b") will not match.
		bannedClans = string.IsNullOrEmpty (clans) ? new string[0] : clans.Split (',');
	}

	public static bool IsBanned (string aClanId)
	{
		// Exact, case-sensitive match against the split entries; with no banned list, every id
		// gives false.
		return Array.IndexOf (bannedClans, aClanId) >= 0;
	}

	#region Clan
	/// <summary>
	/// Returns the saved value, which may differ from the in-memory clanId until SaveClanId runs;
	/// it does not update clanId.
	/// </summary>
	public static string GetClanId ()
	{
		return PlayerPrefs.GetString (CLAN_ID_KEY, string.Empty);
	}

	public static void SetClanId (string id)
	{
		// Null is turned into empty so that HasJoinedClan and the comparisons with string.Empty in
		// CheckClanCallback hold.
		clanId = id ?? string.Empty;
	}

	public static void SaveClanId ()
	{
		// Saves whatever clanId currently holds, so it must run after SetClanId.
		PlayerPrefs.SetString (CLAN_ID_KEY, clanId);
	}

	public static void SetClanInfo (string id, int role, bool save = false)
	{
		SetClanId (id);
		clanRole = role;
		if (save) SaveClanId ();
	}

	public static bool HasJoinedClan ()
	{
		return !string.IsNullOrEmpty (clanId);
	}

	public static bool IsInClan ()
	{
		return HasJoinedClan ();
	}

	// An elder or above (JSONClanRole: anything but Member).
	public static bool IsClanElder ()
	{
		// HasJoinedClan is checked first, so a role left over without a clan still gives false.
		return HasJoinedClan () && (JSONClanRole)clanRole != JSONClanRole.Member;
	}

	public static void ResetClan ()
	{
		// Also saves the empty id to the device; playerRank and currentClanCastleLevel are left as
		// they are.
		clanId = clanName = string.Empty;
		clanSymbol = clanType = clanRole = clanRank = 0;
		SaveClanId ();
	}

	public static bool HasWarNotice ()
	{
		// A null noticeData or a missing "list" gives false; list entries that are not objects are
		// skipped.
		JSONArray list = noticeData == null ? null : noticeData.GetArray ("list");
		if (list == null) return false;
		for (int i = 0; i < list.Length; i++) {
			JSONObject notice = list [i].Obj;
			// Returns on the first clan-war notice with a quantity above zero.
			if (notice != null && notice.GetInt ("type") == (int)NoticeReference.Type.CLAN_WAR && notice.GetInt ("quantity") > 0) return true;
		}
		return false;
	}

	// Asks the server which clan the player is in now; a clan left or joined elsewhere is taken over.
	public void CheckClan ()
	{
		// The callbacks are named by string, so renaming those methods means changing these
		// strings to match.
		SFSConnector.Self.GetClan (gameObject, "CheckClanCallback", "CheckClanError");
	}

	public void CheckClanChange ()
	{
		CheckClan ();
	}

	// Then the chat rooms are joined: the free chat's, and the clan's.
	void CheckClanCallback (string serverClanId)
	{
		// With a null server id, a local "c1" is reset; with server "c2" and local "c1", "c2" is
		// taken as Member and saved; when the ids match, nothing changes. LoginClan runs in all
		// three cases, even without a clan.
		if (serverClanId == null) serverClanId = string.Empty;
		if (serverClanId == string.Empty) {
			if (clanId != string.Empty) ResetClan ();
		} else if (serverClanId != clanId) {
			SetClanInfo (serverClanId, (int)JSONClanRole.Member, true);
		}
		LoginClan ();
	}

	void CheckClanError (int error)
	{
		Debug.Log ("CheckClanError " + error);
	}

	public void LoginClan ()
	{
		// Passes clanId even when it is empty.
		SFSConnector.Self.LoginClan (clanId, gameObject, "LoginClanCallback", "LoginClanError");
	}

	public void LoginClanImmediate ()
	{
		SFSConnector.Self.LoginClanImmediate (clanId, gameObject, "LoginClanCallback", "LoginClanError");
	}

	// In the clan's room, the clan chat is loaded.
	void LoginClanCallback (ISFSObject data)
	{
		LoadClanMessages ();
		if (showFlyingText) {
			// The flag is cleared before the text is added, so each set shows the text once.
			showFlyingText = false;
			HUDRoot.Instance.AddFlyText (Vector3.zero, StringProcessor.GetProcessString ("FlyText_InClan", new string[] { "clanName" }, new string[] { clanName }), Color.white);
		}
	}

	void LoginClanError (int error)
	{
		Debug.Log ("LoginClanError " + error);
	}

	public void LoadClanMessages ()
	{
		// Makes no request while not in a clan.
		if (HasJoinedClan ()) SFSConnector.Self.LoadClanMessages (clanId, gameObject, "LoadClanMessagesCallback", "LoadClanMessagesError");
	}

	void LoadClanMessagesCallback (ISFSObject data)
	{
		// The messages arrive as a JSON string in "messages"; they are dropped if the clan chat UI
		// is not open.
		if (UIClanChat.Instance != null) UIClanChat.Instance.LoadClanMessages (JSONArray.Parse (data.GetUtfString ("messages")));
	}

	void LoadClanMessagesError (int error)
	{
		Debug.Log ("LoadClanMessagesError " + error);
	}
	#endregion

	#region Village
	public void Init ()
	{
		LoadGameData (false);
	}

	public void LoadGameData (bool aFromAnotherScreen, string opponentId = null)
	{
		fromAnotherScreen = aFromAnotherScreen;
		SFSConnector.Self.LoadUserData (userId, true, opponentId, gameObject, "LoadDataCallback", "LoadErrorCallback");
	}

	// A new player: the server made the account and its first village.
	public void HandleNewGame (JSONObject gameData, string newUserId)
	{
		// The id is saved and given to the connector before the data loads, so anything the load
		// triggers sees the new account.
		SaveUserId (newUserId);
		SFSConnector.Self.SetUserId (newUserId);
		LoadDataCallback (gameData);
	}

	public void PrepareGoBackToGameScreen ()
	{
		fromAnotherScreen = true;
		Global.isViewingOther = false;
	}

	// The village is in: it is handed out, and back from another screen the home screen opens.
	public void LoadDataCallback (JSONObject gameData)
	{
		Global.isViewingOther = false;
		// isViewingOther is cleared first, and isDataLoaded is set only after LoadPlayerData
		// returns.
		Manager.gameData.LoadPlayerData (gameData);
		isDataLoaded = true;
		// While the splash screen is up, the screen is not switched here.
		if (!Director.Instance.IsSplashScreen ()) Director.Instance.SetScreen ((int)Director.ScreenId.GAME);
	}

	void LoadErrorCallback (int error)
	{
		if (error == (int)LoadErrorType.SERVER_RESTART) SFSConnector.Self.RestartGame (Localization.instance.Get ("TextYes"));
		else SFSConnector.Self.HandleOutOfSync ();
	}

	// Another account's village on this device: its id is kept and the game starts again with it.
	public void LoadAccountFromEmail (string newUserId)
	{
		SaveUserId (newUserId);
		// Clears the old account's clan so its id is not saved for the new account.
		ResetClan ();
		SFSConnector.ForceRestartImmediately ();
		SFSConnector.Self.RestartGame (Localization.instance.Get ("TextYes"));
	}

	// A new village: the account id is forgotten, so the next login makes a new player.
	public static void ResetGame (bool restart = false)
	{
		// Saving empty makes GetUserId return null, so the next login has no account id.
		SaveUserId (string.Empty);
		ResetClan ();
		if (restart) {
			SFSConnector.ForceRestartImmediately ();
			SFSConnector.Self.RestartGame (Localization.instance.Get ("TextYes"));
		}
	}

	public static void UpdateNumbIAPPromoCount (string productId)
	{
		// With ids ["a","b"] and counts [2], "a" goes from 2 to 1, while "b" (index 1, past the
		// counts) and unknown ids change nothing; a count never drops below zero.
		int i = Array.IndexOf (IAP_PRODUCT_IDS, productId);
		if (i >= 0 && i < IAP_PROMO_LIMIT_COUNT.Length && IAP_PROMO_LIMIT_COUNT [i] > 0) IAP_PROMO_LIMIT_COUNT [i]--;
	}
	#endregion

	#region Push notifications
	// Device push registration; there is no push service here.
	public void InitGcm ()
	{
		CheckPushRegistration ();
	}

	public void CheckPushRegistration ()
	{
		// Only when there is no token; PrepareRegisterRemotePush only logs and ignores force.
		if (string.IsNullOrEmpty (pushToken)) PrepareRegisterRemotePush (false);
	}

	public void PrepareRegisterRemotePush (bool force)
	{
		Debug.Log ("Push registration: no push service on this device");
	}

	public void ConfirmRemoteNotifications ()
	{
		PrepareRegisterRemotePush (true);
	}
	#endregion

	// Back to no account state before the game restarts.
	public static void Reset ()
	{
		// Left untouched: userIP, webAdminLoadServerIP, insaneId, isFixedUID, isWebAdmin,
		// shouldAuthenticateGameService, the comeback times, the IAP arrays and all device
		// storage.
		userId = null;
		username = email = locale = currency = pushToken = string.Empty;
		googleId = googleEmail = gameCenterId = appleEmail = currentLoginGooglePlayId = string.Empty;
		clanId = clanName = string.Empty;
		clanSymbol = clanType = clanRole = clanRank = playerRank = currentClanCastleLevel = 0;
		warAttackUsed = -1;
		AUTOTAP_CLICK_PEARL_FAIL_NUMB = AUTOTAP_CLICK_PEARL_SUCCESS_NUMB = 0;
		isDataLoaded = isGhost = isPaidUser = isClanFeatureLocked = false;
		isBlockFromGlobalChat = isBlockFromTribeChat = isBlockLeaderBoard = false;
		kickOnlineTooLong = justAddPearlForPassedTest = false;
		totalIAP = 0;
		offlineDurationSeconds = 0;
		checkOnlinePointTime = lastKickTime = lastKickMemberTime = null;
		noticeData = null;
		lastNewsTime = "null";
		bannedClans = new string[0];
		// Instance flags are cleared only when an instance exists.
		if (Self != null) Self.fromAnotherScreen = Self.showFlyingText = false;
	}
}

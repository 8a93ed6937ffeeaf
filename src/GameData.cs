using System;
using Boomlagoon.JSON;
using UnityEngine;

// The player's village data: handed to its parts when loaded, saved to the server when it changed, and cached for a quick way home.
public class GameData : MonoBehaviour
{
	const float SAVE_INTERVAL_SECONDS = 30f;
	const double HISTORY_INTERVAL_MINUTES = 10;

	public static bool shouldSave, shouldCacheData = true;
	// Changes made to the village, and how many of them the save under way has: one made after it was asked for is saved next time.
	static int changes, changesSaving;
	public static string GA_ERROR = string.Empty;
	public static JSONObject cacheUser;
	public static JSONObject pauseData = new JSONObject (), resumeData = new JSONObject ();
	static DateTime lastHistorySave = DateTime.MinValue;

	// The last village loaded, own or another's; the object manager builds it.
	public JSONObject playerData;

	public static void EnableSaveGame ()
	{
		shouldSave = true;
		changes++;
	}

	// The server keeps a copy of the village at most every ten minutes.
	public static bool ShouldSaveHistory ()
	{
		if ((DateTime.UtcNow - lastHistorySave).TotalMinutes < HISTORY_INTERVAL_MINUTES) return false;
		lastHistorySave = DateTime.UtcNow;
		return true;
	}

	public static void CacheUserData (JSONObject data)
	{
		cacheUser = data;
	}

	public static bool IsCachedUser ()
	{
		return cacheUser != null;
	}

	public static void UpdateCacheData (JSONObject hud, JSONObject units, JSONObject clanUnits, JSONArray achievements, JSONObject campaigns)
	{
		cacheUser.Add ("HUD", hud);
		cacheUser.Add ("Units", units);
		cacheUser.Add ("clanUnits", clanUnits);
		cacheUser.Add ("Achievement", achievements);
		cacheUser.Add ("Campaigns", campaigns);
	}

	public static void ResetStatic ()
	{
		cacheUser = null;
		shouldSave = false;
		GA_ERROR = string.Empty;
		pauseData = new JSONObject ();
		resumeData = new JSONObject ();
	}

	// Hands each part of a loaded village to its owner; another player's village leaves this player's own settings alone.
	public void LoadPlayerData (JSONObject data)
	{
		playerData = data;
		if (Global.isViewingOther) ViewOtherScreen.playerData = data;
		HUDUser.Instance.LoadData (data.GetObject ("HUD"));
		UnitTrainingManager.LoadData (data.GetObject ("Units"));
		ClanCastle.LoadData (data.GetObject ("clanUnits"), false);
		if (Global.isViewingOther) return;
		UIPopupSetting.LoadData (data.GetObject ("Settings"));
		CampaignManager.LoadData (data.GetObject ("Campaigns"));
		ObstacleManager.LoadData (data.GetString ("ObstacleRespawn"), data.GetString ("BOPRespawn"), data.ContainsKey ("BOPRespawn"));
		ChapterManager.Load (data.GetObject ("ChapterManager"));
		TribeWarTutorial.LoadTribeWarTutorialData (data.GetObject ("tribeWarTutorial"));
		TribeWarInOutTutorial.LoadTribeWarTutorialData (data.GetObject ("tribeWarInOutTutorial"));
		UIClanChat.lastReadMessage = Utils.ConvertStringToTime (data.GetString ("lastReadMes"));
		if (data.ContainsKey ("news")) AccountManager.lastNewsTime = data.GetString ("news");
	}

	public void Save (bool force = false, bool showError = true)
	{
		if (force) shouldSave = true;
		changesSaving = changes;
		if (shouldSave) SFSConnector.Self.Save (gameObject, "SaveCallback", showError ? "SaveError" : null);
	}

	// Saves, then answers the handler; with nothing to save it answers at once.
	public void SaveWithCallback (GameObject handler, string callback, string errorCallback, bool force = false)
	{
		if (force) shouldSave = true;
		if (shouldSave) SFSConnector.Self.Save (handler, callback, errorCallback);
		else handler.SendMessage (callback, new JSONObject (), SendMessageOptions.DontRequireReceiver);
	}

	public void SaveChangesOnly (bool force = false, bool showError = true)
	{
		if (force) shouldSave = true;
		changesSaving = changes;
		if (shouldSave) SFSConnector.Self.SaveChanges (gameObject, "SaveCallback", showError ? "SaveError" : null);
	}

	void SaveCallback (JSONObject result)
	{
		shouldSave = changes != changesSaving;
		AccountManager.isFixedUID = true;
	}

	void SaveError (int error)
	{
		Debug.Log ("Save error " + error);
	}

	public void RepeatSave ()
	{
		StopRepeatSave ();
		InvokeRepeating ("RepeatedSave", SAVE_INTERVAL_SECONDS, SAVE_INTERVAL_SECONDS);
	}

	void RepeatedSave ()
	{
		Save ();
	}

	public void StopRepeatSave ()
	{
		CancelInvoke ("RepeatedSave");
	}
}

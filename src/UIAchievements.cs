using System.Collections.Generic;
using Boomlagoon.JSON;
using UnityEngine;

// The player's own achievements: progress per type (tiers 1 to 3 from AchievementReference), a tier done waits for its reward to be claimed, and the tiers done go to the server once. The popup lists them with an AchievementRow each.
public class UIAchievements : Popup
{
	const int TYPE_COUNT = 22;

	public static int random;
	public static List<JSONObject> finishedAchievements = new List<JSONObject> ();
	public static SoldierReference.UnitType[] unlockUnits = UIViewProfile.unlockUnits;

	static List<AchievementData> listAchievement = new List<AchievementData> ();
	static int sentFinished;

	UITable table;
	UIScrollView scrollView;

	// Loads the achievements from the village data once.
	public override void Init ()
	{
		thisTransform = transform;
		if (listAchievement.Count == 0) Load (Manager.gameData != null && Manager.gameData.playerData != null ? Manager.gameData.playerData.GetArray ("Achievement") : null);
		Transform t = thisTransform.Find ("ScrollView");
		scrollView = t != null ? t.GetComponent<UIScrollView> () : null;
		t = thisTransform.Find ("ScrollView/Table");
		table = t != null ? t.GetComponent<UITable> () : null;
		t = thisTransform.Find ("BtnClose");
		UIButtonMessage btn = t != null ? t.GetComponent<UIButtonMessage> () : null;
		if (btn != null) {
			btn.target = gameObject;
			btn.functionName = "ClosePopup";
		}
	}

	// A row per achievement.
	void BuildRows ()
	{
		if (table == null) return;
		foreach (Transform row in table.children) Destroy (row.gameObject);
		foreach (AchievementData data in listAchievement) {
			GameObject go = NGUITools.AddChild (table.gameObject, Resources.Load (Global.uiPrefabPath + "Popup/AchievementRow", typeof(GameObject)) as GameObject);
			go.name = Utils.GetSortCharacters (data.type) + "_AchievementRowSmall";
			AchievementRow row = go.GetComponent<AchievementRow> ();
			row.Init (scrollView, gameObject);
			row.SubInit ();
			row.UpdateRowData (data);
		}
		table.Reposition ();
	}

	static void Load (JSONArray saved)
	{
		listAchievement.Clear ();
		for (int type = 0; type < TYPE_COUNT; type++) {
			JSONObject found = null;
			for (int i = 0; saved != null && i < saved.Length; i++) if (saved [i].Obj.GetInt ("type") == type) found = saved [i].Obj;
			AchievementData data = found != null ? new AchievementData (type, found.GetLong ("quantity"), Mathf.Max (1, found.GetInt ("level")), found.GetInt ("state"))
				: new AchievementData (type, type == (int)AchievementType.AchievementType_Level_Image ? 1 : 0, 1, Achievement.DoingState);
			SetTier (data);
			listAchievement.Add (data);
		}
	}

	// The texts, rewards and quantity needed of the data's tier.
	static void SetTier (AchievementData data)
	{
		AchievementReference reference = AchievementReference.Get (data.type, data.level);
		if (reference == null) return;
		data.name = reference.name;
		data.description = reference.description;
		data.expReward = reference.expReward;
		data.gemReward = reference.gemReward;
		data.reqQuantity = reference.reqQuantity;
	}

	public override void Open ()
	{
		base.Open ();
		BuildRows ();
		if (ChapterManager.Instance != null) ChapterManager.Instance.SendMessage ("OnOpenUIAchievements", SendMessageOptions.DontRequireReceiver);
	}

	public override void ClosePopup ()
	{
		base.ClosePopup ();
		if (ChapterManager.IsRunning) ChapterManager.Instance.SendMessage ("OnCloseUIAchievements", gameObject, SendMessageOptions.DontRequireReceiver);
	}

	public static List<AchievementData> GetAchievementList () { return listAchievement; }

	public static AchievementData GetAchievement (int type)
	{
		if (listAchievement.Count == 0) Load (null);
		return listAchievement.Find (a => a.type == type);
	}

	// A unit is unlocked once the player's best barrack trains it.
	public static bool IsUnlocked (int unitType)
	{
		TileObject barrack = ObjectManager.Instance != null ? ObjectManager.Instance.GetHighestLevelBuilding (TileObject.Type.BARRACK) : null;
		return barrack != null && SoldierReference.Get (unitType).barracksRequireLevel <= barrack.level;
	}

	static bool IsDone (AchievementData data)
	{
		if (data.type == (int)AchievementType.AchievementType_Unlock) return IsUnlocked ((int)unlockUnits [data.level - 1]);
		return data.reqQuantity > 0 && data.quantity >= data.reqQuantity;
	}

	// A tier reached waits for its reward, and goes to the server and to the game service.
	static void Check (AchievementData data)
	{
		if (data.state != Achievement.DoingState || !IsDone (data)) return;
		data.state = Achievement.FinishedState;
		JSONObject finished = new JSONObject ();
		finished.Add ("type", data.type);
		finished.Add ("level", data.level);
		finishedAchievements.Add (finished);
		if (MyGooglePlay.IsConnectedToGooglePlay ()) GoogleAchievement.UnlockAchievement (data.type, data.level);
		if (UIManager.Instance != null) UIManager.Instance.DisplayAchievementNumber ();
		GameData.EnableSaveGame ();
	}

	static void Changed (AchievementData data)
	{
		Check (data);
		UIViewProfile.UpdateOpeningAchievementRow (data.type);
	}

	public static void UpdateAchievement (int type, int quantity)
	{
		AchievementData data = GetAchievement (type);
		if (data == null || quantity <= 0) return;
		data.quantity += quantity;
		Changed (data);
	}

	// Achievements on a level reached (trophies, building levels): the best value counts.
	public static void UpdateTrophyBuildingAchievement (int type, int value)
	{
		AchievementData data = GetAchievement (type);
		if (data == null || value <= data.quantity) return;
		data.quantity = value;
		Changed (data);
	}

	public static void UpdateLeagueAchievement (int type, int leagueType) { UpdateTrophyBuildingAchievement (type, leagueType); }

	// The game service gets every tier done so far.
	public static void UpdateGoogleAchievements ()
	{
		if (!MyGooglePlay.IsConnectedToGooglePlay ()) return;
		foreach (AchievementData data in listAchievement) {
			int done = data.state == Achievement.DoingState ? data.level - 1 : data.level;
			for (int level = 1; level <= done; level++) GoogleAchievement.UnlockAchievement (data.type, level);
		}
	}

	public static int CountClaimAchievement ()
	{
		return listAchievement.FindAll (a => a.state == Achievement.FinishedState).Count;
	}

	// The reward of a tier done: gems and experience; the next tier starts, or the achievement is complete.
	void ClaimReward (UIButtonMessage button)
	{
		AchievementData data = GetAchievement ((int)button.inputParams [0]);
		if (data == null || data.state != Achievement.FinishedState) return;
		HUDUser.Instance.AddResource (HUDUser.UseResource.GEM, data.gemReward, false);
		HUDUser.Instance.AddExperience (data.expReward);
		if (data.level < Achievement.maxLevel) {
			data.level++;
			data.state = Achievement.DoingState;
			SetTier (data);
			Check (data);
		} else data.state = Achievement.RewardedState;
		GameData.EnableSaveGame ();
		UpdateAchievementRow (data.type);
		if (UIManager.Instance == null) return;
		if (CountClaimAchievement () > 0) UIManager.Instance.DisplayAchievementNumber (); else UIManager.Instance.HideAchievementNoticesNumber ();
	}

	public void UpdateAchievementRow (int type)
	{
		if (table == null) return;
		foreach (Transform row in table.children)
			if (row.name == Utils.GetSortCharacters (type) + "_AchievementRowSmall") row.GetComponent<AchievementRow> ().UpdateRowData (GetAchievement (type));
	}

	static JSONArray ToJson ()
	{
		JSONArray list = new JSONArray ();
		foreach (AchievementData data in listAchievement) {
			JSONObject obj = new JSONObject ();
			obj.Add ("type", data.type);
			obj.Add ("quantity", data.quantity);
			obj.Add ("level", data.level);
			obj.Add ("state", data.state);
			list.Add (obj);
		}
		return list;
	}

	// The achievements in the saved village data.
	public static JSONArray Save () { return ToJson (); }

	// The achievements as the server keeps them.
	public static JSONArray SaveAchievements () { return ToJson (); }

	// The tiers done since the server last took them; they stay until it answers.
	public static JSONArray SaveFinishedAchievements ()
	{
		JSONArray list = new JSONArray ();
		foreach (JSONObject finished in finishedAchievements) list.Add (finished);
		sentFinished = finishedAchievements.Count;
		return list;
	}

	public static void RemoveSentFinishedAchievements ()
	{
		finishedAchievements.RemoveRange (0, Mathf.Min (sentFinished, finishedAchievements.Count));
		sentFinished = 0;
	}

	public static void Reset ()
	{
		listAchievement.Clear ();
		finishedAchievements.Clear ();
		sentFinished = 0;
	}
}

using System;
using System.Collections.Generic;
using Boomlagoon.JSON;
using Sfs2X.Entities.Data;

// The clan war on show: the two clans, their members (home and enemy, as the war map sends them), its times and state, and the battles fought. warLogs holds each clan's stars by clan id and each defender's best attack by user id.
public class TribeWarManager
{
	static TribeWarManager instance;

	public static TribeWarManager Instance {
		get {
			if (instance == null) instance = new TribeWarManager ();
			return instance;
		}
	}

	public int warId, warSize, warStatus, seaching_war_size, totalPrepareTime, totalBattleDayTime, matched_clan_symbol;
	public string matched_clan_id, matched_clan_name;
	public DateTime? matched_server_time;
	public bool isViewingOldWar;
	public List<string> homeUserId = new List<string> (), enemyUserId = new List<string> ();
	public ISFSObject warLogs = new SFSObject (), warResultLogs;

	// The members of both sides as the war map lists them, and the battles of the war.
	public JSONArray homeData = new JSONArray (), enemyData = new JSONArray ();
	public List<ISFSObject> battleLogs = new List<ISFSObject> ();

	public void SetHomeData (JSONArray home) { homeData = home ?? new JSONArray (); BuildWarLogs (); }

	public void SetEnemyData (JSONArray enemy) { enemyData = enemy ?? new JSONArray (); }

	public void SetBattleLogs (ISFSArray logs)
	{
		battleLogs.Clear ();
		if (logs != null)
			for (int i = 0; i < logs.Size (); i++) battleLogs.Add (logs.GetSFSObject (i));
		BuildWarLogs ();
	}

	public void AddBattleLog (ISFSObject log)
	{
		battleLogs.Add (log);
		BuildWarLogs ();
	}

	// Each defender's best attack (most stars, then highest percent) and each clan's stars, the sum of its defenders' best.
	void BuildWarLogs ()
	{
		ISFSObject logs = new SFSObject ();
		int homeStars = 0, enemyStars = 0;
		foreach (ISFSObject log in battleLogs) {
			string defender = log.GetUtfString ("defender");
			ISFSObject best = logs.ContainsKey (defender) ? logs.GetSFSObject (defender) : null;
			int star = log.GetInt ("star"), percent = log.GetInt ("percent");
			if (best != null && (best.GetInt ("bestStar") > star || best.GetInt ("bestStar") == star && best.GetInt ("bestPercent") >= percent)) continue;
			int oldStar = best != null ? best.GetInt ("bestStar") : 0;
			if (Find (homeData, log.GetUtfString ("attacker")) != null) homeStars += star - oldStar; else enemyStars += star - oldStar;
			best = new SFSObject ();
			best.PutInt ("bestStar", star);
			best.PutInt ("bestPercent", percent);
			best.PutLong ("bestReplayId", log.GetLong ("replayId"));
			best.PutUtfString ("bestAttackerName", log.GetUtfString ("attackerName"));
			logs.PutSFSObject (defender, best);
		}
		if (!string.IsNullOrEmpty (AccountManager.clanId)) logs.PutInt (AccountManager.clanId, homeStars);
		if (!string.IsNullOrEmpty (matched_clan_id)) logs.PutInt (matched_clan_id, enemyStars);
		warLogs = logs;
	}

	int CountAttacks (Predicate<ISFSObject> match)
	{
		int count = 0;
		foreach (ISFSObject log in battleLogs) if (match (log)) count++;
		return count;
	}

	// The attacks made by the enemy clan (isEnemy) or by the home clan.
	public int CalculateAttackUsed (bool isEnemy)
	{
		List<string> side = isEnemy ? enemyUserId : homeUserId;
		return CountAttacks (log => side.Contains (log.GetUtfString ("attacker")));
	}

	public int CalculateAttackRemaining (string userId)
	{
		return Math.Max (0, GameConstants.AVAILABLE_WAR_ATTACKS - CountAttacks (log => log.GetUtfString ("attacker") == userId));
	}

	public bool CurrentPlayerCanAttack ()
	{
		return homeUserId.Contains (AccountManager.userId) && CalculateAttackRemaining (AccountManager.userId) > 0;
	}

	public bool CurrentPlayerAlreadyAttacked (string defenderId)
	{
		return CountAttacks (log => log.GetUtfString ("attacker") == AccountManager.userId && log.GetUtfString ("defender") == defenderId) > 0;
	}

	public ISFSObject GetDefenderBestAttack (string defenderId)
	{
		return warLogs.ContainsKey (defenderId) ? warLogs.GetSFSObject (defenderId) : null;
	}

	static JSONObject Find (JSONArray list, string userId)
	{
		for (int i = 0; i < list.Length; i++) if (list [i].Obj.GetString ("userId") == userId) return list [i].Obj;
		return null;
	}

	// The loot the enemy village gives for the war win bonus ("gold", "water", "oil").
	public JSONObject GetEnemyTownHallData (string userId) { return Find (enemyData, userId); }

	// The village's place in its side of the map, from 1.
	public int GetIndexInMap (string userId, bool isEnemy)
	{
		return (isEnemy ? enemyUserId : homeUserId).IndexOf (userId) + 1;
	}

	// The village after (next) or before the given one on its side of the map, round the end.
	public JSONObject GetNextPrevVillage (string userId, bool isEnemy, bool next)
	{
		JSONArray list = isEnemy ? enemyData : homeData;
		if (list.Length == 0) return null;
		int index = (isEnemy ? enemyUserId : homeUserId).IndexOf (userId);
		index = (index + (next ? 1 : -1) + list.Length) % list.Length;
		return list [index].Obj;
	}

	// The bonus of a won war: of each enemy village's loot, the share of the stars its best attack took.
	public JSONObject CalculateWarWinBonus ()
	{
		double gold = 0, water = 0, oil = 0;
		for (int i = 0; i < enemyData.Length; i++) {
			JSONObject village = enemyData [i].Obj;
			ISFSObject best = GetDefenderBestAttack (village.GetString ("userId"));
			double share = best != null ? best.GetInt ("bestStar") / 3.0 : 0;
			gold += village.GetNumber ("gold") * share;
			water += village.GetNumber ("water") * share;
			oil += village.GetNumber ("oil") * share;
		}
		JSONObject bonus = new JSONObject ();
		bonus.Add ("gold", Math.Floor (gold));
		bonus.Add ("water", Math.Floor (water));
		bonus.Add ("oil", Math.Floor (oil));
		return bonus;
	}

	public DateTime GetWarEndDateTime ()
	{
		return (matched_server_time ?? SFSConnector.GetCurrentServerTime ()).AddSeconds (totalPrepareTime + totalBattleDayTime);
	}

	public void UpdateDonateMessage (string memberId, string donateMsg)
	{
		JSONObject member = Find (homeData, memberId);
		if (member != null) member.Add ("donateMsg", donateMsg);
	}

	// The troops donated to a member's war base; returns the member's node data.
	public JSONObject UpdateHomeNodeDataAfterDonate (string memberId, JSONObject troops)
	{
		JSONObject member = Find (homeData, memberId);
		if (member != null) member.Add ("troops", troops);
		return member;
	}

	// The war base layout put over the buildings of the village data: each building listed in the layout takes its place there.
	public JSONArray MergeWarLayoutToData (VillageLayout.LayoutMap warLayout, JSONArray buildings)
	{
		if (warLayout == null || warLayout.layoutMap == null || buildings == null) return buildings;
		for (int i = 0; i < buildings.Length; i++) {
			JSONObject building = buildings [i].Obj;
			VillageLayout.BuildingPosition position;
			if (building == null || !warLayout.layoutMap.TryGetValue (building.GetString ("uId"), out position)) continue;
			JSONArray tile = building.GetArray ("ti"), moved = new JSONArray ();
			for (int j = 0; j < tile.Length; j++) moved.Add (j == 0 ? position.xPos : j == 1 ? position.yPos : tile [j]);
			building.Add ("ti", moved);
		}
		return buildings;
	}
}

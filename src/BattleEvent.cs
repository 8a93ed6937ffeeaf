/*
 * Gameplay code calls the static troop, building and spell methods as things happen. Each call
 * appends a record stamped with FightScreen's elapsed time to one of three shared lists, and does
 * nothing once StopBattle has run or while a replay plays. Troops get indices in spawn order from
 * numUnits, and later calls name a unit by that index. Save converts the lists to the BattleData
 * classes and encodes them, while either LoadData overload clears the state and rebuilds the lists
 * from binary or JSON input. ClearData must run before a new battle, since the lists, counter and
 * stopped flag persist between battles.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using BattleData;
using Boomlagoon.JSON;
using UnityEngine;

// Records a live battle as timed troop, building and spell events, saves them, and loads them back for BattleReplay.
// Troop actions: 0 deploy, 1 idle, 2 move, 3 attack, 4 stop attacking, 5 hit or healed, 6 turn, 7 die, 8 rage, 9 jump, 11 defending hero, 12 hero ability.
public class BattleEvent
{
	/// <summary>
	/// Elapsed FightScreen time when recording stopped, or the value read by a load.
	/// </summary>
	public static float battleTime;
	public static List<TroopEventData> troopEvents = new List<TroopEventData>();
	public static List<BuildingEventData> buildingEvents = new List<BuildingEventData>();
	public static List<SpellEventData> spellEvents = new List<SpellEventData>();

	/// <summary>
	/// Next troop index to hand out; only ClearData resets it.
	/// </summary>
	static int numUnits;
	/// <summary>
	/// Set by StopBattle so events arriving after the battle ends are dropped until ClearData.
	/// </summary>
	static bool isStopped;

	static bool IsRecording()
	{
		return !isStopped && !FightScreen.isReplay;
	}

	/// <summary>
	/// Shared start of every troop record. A negative unitIndex, such as the -1 handed out for an
	/// unrecorded unit, or a stopped recording yields null, so callers check before filling fields.
	/// Start and end time both get the current time, and only UpdateTroopEvent later moves endTime.
	/// </summary>
	static TroopEventData AddEvent(int unitIndex, int action)
	{
		if (unitIndex < 0 || !IsRecording())
			return null;
		TroopEventData e = new TroopEventData();
		e.unitIndex = unitIndex;
		e.action = action;
		e.startTime = e.endTime = FightScreen.GetPassTime();
		troopEvents.Add(e);
		return e;
	}

	public static void ClearData()
	{
		troopEvents.Clear();
		buildingEvents.Clear();
		spellEvents.Clear();
		battleTime = 0f;
		numUnits = 0;
		isStopped = false;
	}

	public static void StopBattle()
	{
		// Only a stop during recording fixes battleTime; a second stop, or one during a replay,
		// leaves it unchanged.
		if (IsRecording())
			battleTime = FightScreen.GetPassTime();
		isStopped = true;
	}

	// The clan castle (13) is not a unit in the replay, so it takes no index.
	public static void StartTroopEvent(int unitType, int unitLevel, int spriteDirection, bool isDefend, Vector3 startLocation, Vector3 snapOffset, out int unitEventId, Vector3 jumpPos = default(Vector3), int parentId = -1)
	{
		// -1 makes later calls for this unit do nothing, since AddEvent rejects negative indices.
		unitEventId = -1;
		if (!IsRecording())
			return;
		// AddEvent cannot return null here: recording was just checked and the index is never
		// negative.
		TroopEventData e = AddEvent(unitType == 13 ? 0 : numUnits, 0);
		e.soldierType = unitType;
		e.soliderLevel = unitLevel;
		e.spriteDirection = spriteDirection;
		// In deploy records isAttackMode holds the defend flag and targetUnitIndex the parent id.
		e.isAttackMode = isDefend;
		e.startLocation = startLocation;
		e.snapOffset = snapOffset;
		e.targetPos = jumpPos;
		e.targetUnitIndex = parentId;
		// Example: with two units recorded, this troop gets index 2 and numUnits becomes 3.
		if (unitType != 13)
			unitEventId = e.unitIndex = numUnits++;
	}

	public static void StartHeroUnitEvent(int unitType, int unitLevel, int spriteDirection, Vector3 destination, Vector3 snapOffset, out int unitEventId, Vector3 startLocation, List<Vector3> movePath, List<Vector3> wallPath)
	{
		unitEventId = -1;
		// Heroes draw from the same counter as troops, so indices stay unique across both.
		TroopEventData e = AddEvent(numUnits, 11);
		if (e == null)
			return;
		e.soldierType = unitType;
		e.soliderLevel = unitLevel;
		e.spriteDirection = spriteDirection;
		e.isAttackMode = true;
		e.targetPos = destination;
		e.snapOffset = snapOffset;
		e.startLocation = startLocation;
		// Copies the paths so later changes to the caller's lists do not alter the record.
		e.movePath = new List<Vector3>(movePath);
		e.wallPath = new List<Vector3>(wallPath);
		unitEventId = numUnits++;
	}

	// Returns the id of the move, which UpdateTroopEvent closes when the move ends.
	public static int AddTroopEvent(int unitEventId, int spriteDirection, Vector3 targetPos, int targetIndex, bool isShowAttackCircle, List<Vector3> movePath, List<Vector3> wallPath)
	{
		TroopEventData e = AddEvent(unitEventId, 2);
		if (e == null)
			return -1;
		e.spriteDirection = spriteDirection;
		e.targetPos = targetPos;
		e.targetUnitIndex = targetIndex;
		e.isAttackMode = isShowAttackCircle;
		e.movePath = new List<Vector3>(movePath);
		e.wallPath = new List<Vector3>(wallPath);
		// An index into troopEvents, not a unit index; it stays valid until ClearData or a load
		// replaces the list.
		return troopEvents.Count - 1;
	}

	// The waypoints not reached when the move ended are dropped from the recorded path.
	public static void UpdateTroopEvent(int eventId, int pathCount)
	{
		// Out-of-range ids, including the -1 from an unrecorded move, are ignored.
		if (eventId < 0 || eventId >= troopEvents.Count || !IsRecording())
			return;
		TroopEventData e = troopEvents[eventId];
		e.endTime = FightScreen.GetPassTime();
		// Example: a recorded path of 5 points that ends with 2 unreached gives pathCount 2, so
		// the last 2 go and 3 remain; a pathCount larger than the path leaves it whole.
		if (pathCount > 0 && pathCount <= e.movePath.Count)
			e.movePath.RemoveRange(e.movePath.Count - pathCount, pathCount);
	}

	public static void UnitAttack(int unitEventId, bool isAttack, int spriteDirection, Vector3 targetPos)
	{
		TroopEventData e = AddEvent(unitEventId, isAttack ? 3 : 4);
		if (e == null)
			return;
		e.spriteDirection = spriteDirection;
		e.targetPos = targetPos;
	}

	public static void UnitIdle(int unitEventId)
	{
		AddEvent(unitEventId, 1);
	}

	public static void UnitTurnFace(int unitEventId, bool isAttackCircle, Vector3 lookAtPos, int targetUnitIndex)
	{
		TroopEventData e = AddEvent(unitEventId, 6);
		if (e == null)
			return;
		// Here isAttackMode holds the attack-circle flag and targetPos the point looked at.
		e.isAttackMode = isAttackCircle;
		e.targetPos = lookAtPos;
		e.targetUnitIndex = targetUnitIndex;
	}

	// damage is negative for a hit and positive for healing.
	public static void UnitGetHit(int unitEventId, float damage, int getHitType, Vector3 hitPos, bool isShowEffect = true)
	{
		TroopEventData e = AddEvent(unitEventId, 5);
		if (e == null)
			return;
		e.hitDamage = damage;
		e.getHitType = getHitType;
		e.targetPos = hitPos;
		// isAttackMode carries whether the hit effect is shown.
		e.isAttackMode = isShowEffect;
	}

	public static void UnitDisapear(int unitEventId)
	{
		AddEvent(unitEventId, 7);
	}

	public static void UnitRageSpellEffect(int unitEventId, int speedBoost)
	{
		TroopEventData e = AddEvent(unitEventId, 8);
		if (e != null)
			e.spriteDirection = speedBoost;
	}

	public static void UnitJumpSpellEffect(int unitEventId)
	{
		AddEvent(unitEventId, 9);
	}

	public static void HeroAbility(int unitEventId, float skillTime, int speedBoost)
	{
		TroopEventData e = AddEvent(unitEventId, 12);
		if (e == null)
			return;
		// hitDamage and spriteDirection carry the skill time and the speed boost.
		e.hitDamage = skillTime;
		e.spriteDirection = speedBoost;
	}

	/// <summary>
	/// Building records have no end time; only startTime is stamped.
	/// </summary>
	static void AddBuildingEvent(int objectIndex, int actionType, Vector3 targetPos, int unitIndex, float damage, int getHitType)
	{
		if (!IsRecording())
			return;
		BuildingEventData e = new BuildingEventData();
		e.objectIndex = objectIndex;
		e.actionType = actionType;
		e.targetPos = targetPos;
		e.unitIndex = unitIndex;
		e.hitDamage = damage;
		e.getHitType = getHitType;
		e.startTime = FightScreen.GetPassTime();
		buildingEvents.Add(e);
	}

	public static void BuildingAttack(int objectIndex, bool isAttack, Vector3 targetPos, int unitIndex)
	{
		// 0 starts and 1 stops an attack; hits use 2 through BuildingGetHit.
		AddBuildingEvent(objectIndex, isAttack ? 0 : 1, targetPos, unitIndex, 0f, 0);
	}

	// For a freeze or jump effect the last value is its time, kept in the unit index slot.
	public static void BuildingGetHit(int objectIndex, float damage, int getHitType, int effectTime = -1)
	{
		// Without an effect time the unit index slot keeps -1.
		AddBuildingEvent(objectIndex, 2, Vector3.zero, effectTime, damage, getHitType);
	}

	public static void SpellEvent(int spellIndex, Vector3 addPos, int duration)
	{
		if (!IsRecording())
			return;
		SpellEventData e = new SpellEventData();
		e.spellIndex = spellIndex;
		e.addPos = addPos;
		e.duration = duration;
		e.startTime = FightScreen.GetPassTime();
		spellEvents.Add(e);
	}

	static MyVector3 ToData(Vector3 v)
	{
		MyVector3 m = new MyVector3();
		m.x = v.x;
		m.y = v.y;
		m.z = v.z;
		return m;
	}

	static Vector3 FromData(MyVector3 m)
	{
		// A vector missing from binary data reads back as the origin.
		return m == null ? Vector3.zero : new Vector3(m.x, m.y, m.z);
	}

	// The replay is written with BattleDataSerializer and carried as base64 text.
	public static string Save()
	{
		BattleEventData data = new BattleEventData();
		data.battleTime = battleTime;
		data.troopEvents = troopEvents.ConvertAll(e => new TroopData {
			unitIndex = e.unitIndex, targetUnitIndex = e.targetUnitIndex, soldierType = e.soldierType, soliderLevel = e.soliderLevel,
			startTime = e.startTime, endTime = e.endTime, action = e.action, spriteDirection = e.spriteDirection, hitDamage = e.hitDamage,
			getHitType = e.getHitType, isAttackMode = e.isAttackMode, targetPos = ToData(e.targetPos), startLocation = ToData(e.startLocation),
			snapOffset = ToData(e.snapOffset), movePath = e.movePath.ConvertAll(ToData), wallPath = e.wallPath.ConvertAll(ToData) });
		data.buildingEvents = buildingEvents.ConvertAll(e => new BuildingData {
			objectIndex = e.objectIndex, unitIndex = e.unitIndex, actionType = e.actionType, getHitType = e.getHitType,
			startTime = e.startTime, hitDamage = e.hitDamage, targetPos = ToData(e.targetPos) });
		data.spellEvents = spellEvents.ConvertAll(e => new SpellData { spellIndex = e.spellIndex, startTime = e.startTime, duration = e.duration, addPos = ToData(e.addPos) });
		MemoryStream stream = new MemoryStream();
		new BattleDataSerializer().Serialize(stream, data);
		// This string, turned into UTF-8 bytes, is the input LoadData(byte[]) expects.
		return Convert.ToBase64String(stream.ToArray());
	}

	public static void LoadData(byte[] bytes)
	{
		// Clearing first also resets numUnits and isStopped, so loaded data starts from a clean
		// state.
		ClearData();
		// The bytes are the UTF-8 text of a base64 string, as Save writes, decoded back to the
		// serializer's binary form.
		BattleEventData data = (BattleEventData)new BattleDataSerializer().Deserialize(new MemoryStream(Convert.FromBase64String(Encoding.UTF8.GetString(bytes))), null, typeof(BattleEventData));
		battleTime = data.battleTime;
		// A missing list leaves the cleared one in place. A present one replaces the static list
		// object, so references to the old list held elsewhere no longer see events. Missing paths
		// become empty lists.
		if (data.troopEvents != null)
			troopEvents = data.troopEvents.ConvertAll(t => new TroopEventData {
				unitIndex = t.unitIndex, targetUnitIndex = t.targetUnitIndex, soldierType = t.soldierType, soliderLevel = t.soliderLevel,
				startTime = t.startTime, endTime = t.endTime, action = t.action, spriteDirection = t.spriteDirection, hitDamage = t.hitDamage,
				getHitType = t.getHitType, isAttackMode = t.isAttackMode, targetPos = FromData(t.targetPos), startLocation = FromData(t.startLocation),
				snapOffset = FromData(t.snapOffset), movePath = t.movePath == null ? new List<Vector3>() : t.movePath.ConvertAll(FromData),
				wallPath = t.wallPath == null ? new List<Vector3>() : t.wallPath.ConvertAll(FromData) });
		if (data.buildingEvents != null)
			buildingEvents = data.buildingEvents.ConvertAll(b => new BuildingEventData {
				objectIndex = b.objectIndex, unitIndex = b.unitIndex, actionType = b.actionType, getHitType = b.getHitType,
				startTime = b.startTime, hitDamage = b.hitDamage, targetPos = FromData(b.targetPos) });
		if (data.spellEvents != null)
			spellEvents = data.spellEvents.ConvertAll(s => new SpellEventData { spellIndex = s.spellIndex, startTime = s.startTime, duration = s.duration, addPos = FromData(s.addPos) });
	}

	static Vector3 GetVector(JSONObject obj, string key)
	{
		JSONArray a = obj.GetArray(key);
		// A missing key or fewer than three numbers gives the origin; numbers past the third are
		// ignored.
		return a == null || a.Length < 3 ? Vector3.zero : new Vector3((float)a[0].Number, (float)a[1].Number, (float)a[2].Number);
	}

	static List<Vector3> GetPath(JSONObject obj, string key)
	{
		List<Vector3> path = new List<Vector3>();
		JSONArray a = obj.GetArray(key);
		// The i + 2 < Length test reads whole triples only: 7 numbers give 2 points and the last
		// number is dropped.
		for (int i = 0; a != null && i + 2 < a.Length; i += 3)
			path.Add(new Vector3((float)a[i].Number, (float)a[i + 1].Number, (float)a[i + 2].Number));
		return path;
	}

	// The JSON form has the same fields; a vector is [x,y,z] and a path is [x,y,z,x,y,z,...].
	public static void LoadData(JSONObject data)
	{
		// Unlike the binary load, entries are appended to the cleared lists, so the list objects
		// themselves stay the same.
		ClearData();
		battleTime = data.GetFloat("battleTime");
		JSONArray list = data.GetArray("troopEvents");
		for (int i = 0; list != null && i < list.Length; i++)
		{
			JSONObject t = list[i].Obj;
			troopEvents.Add(new TroopEventData {
				unitIndex = t.GetInt("unitIndex"), targetUnitIndex = t.GetInt("targetUnitIndex"), soldierType = t.GetInt("soldierType"),
				soliderLevel = t.GetInt("soliderLevel"), startTime = t.GetFloat("startTime"), endTime = t.GetFloat("endTime"),
				action = t.GetInt("action"), spriteDirection = t.GetInt("spriteDirection"), hitDamage = t.GetFloat("hitDamage"),
				getHitType = t.GetInt("getHitType"), isAttackMode = t.GetBoolean("isAttackMode"), targetPos = GetVector(t, "targetPos"),
				startLocation = GetVector(t, "startLocation"), snapOffset = GetVector(t, "snapOffset"), movePath = GetPath(t, "movePath"), wallPath = GetPath(t, "wallPath") });
		}
		list = data.GetArray("buildingEvents");
		for (int i = 0; list != null && i < list.Length; i++)
		{
			JSONObject b = list[i].Obj;
			buildingEvents.Add(new BuildingEventData {
				objectIndex = b.GetInt("objectIndex"), unitIndex = b.GetInt("unitIndex"), actionType = b.GetInt("actionType"),
				getHitType = b.GetInt("getHitType"), startTime = b.GetFloat("startTime"), hitDamage = b.GetFloat("hitDamage"), targetPos = GetVector(b, "targetPos") });
		}
		list = data.GetArray("spellEvents");
		for (int i = 0; list != null && i < list.Length; i++)
		{
			JSONObject s = list[i].Obj;
			spellEvents.Add(new SpellEventData { spellIndex = s.GetInt("spellIndex"), startTime = s.GetFloat("startTime"), duration = s.GetInt("duration"), addPos = GetVector(s, "addPos") });
		}
	}
}

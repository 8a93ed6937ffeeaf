using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Boomlagoon.JSON;

// The player's army: how many of each troop and spell there are and their researched levels
// (both indexed by unit type), the heroes' hit points, the army camps that house the troops and
// the barracks. For a fight it lays the army out in slots (fightUnits) that the fight takes
// units from, and afterwards keeps what was not used.
public class UnitTrainingManager : MonoBehaviour {
	public const int NUM_UNIT_TYPES = 40;
	public const int KING = (int)SoldierReference.UnitType.BARBARIAN_KING;
	public const int QUEEN = (int)SoldierReference.UnitType.ARCHER_QUEEN;
	public const int CLAN_TROOP = (int)SoldierReference.UnitType.CASTLE_CLAN;

	// Key that masks loot numbers held in memory; fixed for the whole run.
	public static int random = new System.Random().Next(1, 0x7FFF);
	public static List<BaseBarrack> listBarracks = new List<BaseBarrack>();
	// Unit types of the fight's slots, and how many each slot still has.
	public static int[] fightUnits = new int[0];
	private static int[] fightUnitCounts = new int[0];
	public static ClanCastle.Unit[] clanUnits = new ClanCastle.Unit[0];
	// 1-based indexes into clanUnits of the clan troops in the fight.
	public static int[] existClanUnits = new int[0];
	private static bool isCastleReleased;

	private static int[] units = new int[NUM_UNIT_TYPES];
	private static int[] unitLevels = NewLevels();
	private static float[] heroHitPoints = { -1f, -1f };
	private List<TileObject> armyCamps = new List<TileObject>();
	private int barrackIndex;

	private static int[] NewLevels() {
		int[] levels = new int[NUM_UNIT_TYPES];
		for (int i = 0; i < levels.Length; i++) {
			levels[i] = 1;
		}
		return levels;
	}

	private static bool IsTroop(int type) {
		return type != KING && type != QUEEN && type != CLAN_TROOP && !SpellReference.IsSpell(type);
	}

	public static int GetUnit(int type) {
		return type >= 0 && type < NUM_UNIT_TYPES ? units[type] : 0;
	}

	public static void SetUnit(int type, int num) {
		units[type] = num;
	}

	public static int GetUnitLevel(int type) {
		return type >= 0 && type < NUM_UNIT_TYPES ? unitLevels[type] : 1;
	}

	// A researched level: the village has changed, to be saved.
	public static void SetUnitLevel(int type, int level) {
		unitLevels[type] = level;
		GameData.EnableSaveGame();
	}

	public static int[] GetOriginalUnitLevelArr() {
		return (int[])unitLevels.Clone();
	}

	public static bool HasUnit() {
		for (int t = 0; t < NUM_UNIT_TYPES; t++) {
			if (IsTroop(t) && units[t] > 0) {
				return true;
			}
		}
		return false;
	}

	// A hero's hit points, index 0 the king and 1 the queen; full when never hurt.
	public static int GetHeroHitPoint(int index) {
		if (heroHitPoints[index] < 0) {
			int type = index == 0 ? KING : QUEEN;
			return (int)SoldierLevelReference.GetUnitHitPoint(type, GetUnitLevel(type));
		}
		return (int)heroHitPoints[index];
	}

	public static void SetHeroHitPoint(int index, int hitPoint) {
		heroHitPoints[index] = hitPoint;
	}

	// Lays the army out in fight slots: troops, spells, heroes with hit points, then the clan
	// castle's troops as one slot.
	public static void PrepareUnit() {
		List<int> types = new List<int>(), counts = new List<int>();
		for (int t = 0; t < NUM_UNIT_TYPES; t++) {
			if (t == KING || t == QUEEN) {
				if (units[t] > 0 && GetHeroHitPoint(t == KING ? 0 : 1) > 0) {
					types.Add(t);
					counts.Add(1);
				}
			} else if (t != CLAN_TROOP && units[t] > 0) {
				types.Add(t);
				counts.Add(units[t]);
			}
		}
		isCastleReleased = false;
		if (existClanUnits.Length > 0) {
			types.Add(CLAN_TROOP);
			counts.Add(1);
		}
		fightUnits = types.ToArray();
		fightUnitCounts = counts.ToArray();
	}

	public static int GetUnitTypeByIndex(int index) {
		return index >= 0 && index < fightUnits.Length ? fightUnits[index] : -1;
	}

	public static int GetNumUnitByIndex(int index) {
		return index >= 0 && index < fightUnitCounts.Length ? fightUnitCounts[index] : 0;
	}

	// Takes one unit from the slot and returns how many it has left.
	public static int TakeUnitByIndex(int index) {
		if (fightUnitCounts[index] > 0) {
			fightUnitCounts[index]--;
		}
		return fightUnitCounts[index];
	}

	public static bool HasParticularUnit(int type) {
		for (int i = 0; i < fightUnits.Length; i++) {
			if (fightUnits[i] == type && fightUnitCounts[i] > 0) {
				return true;
			}
		}
		return false;
	}

	public static bool IsRemainUnit() {
		for (int i = 0; i < fightUnitCounts.Length; i++) {
			if (fightUnitCounts[i] > 0) {
				return true;
			}
		}
		return false;
	}

	// The clan castle's troops have entered the fight.
	public static void ReleaseCastle() {
		isCastleReleased = true;
		for (int i = 0; i < fightUnits.Length; i++) {
			if (fightUnits[i] == CLAN_TROOP) {
				fightUnitCounts[i] = 0;
			}
		}
	}

	// What the fight left of the army: troops and spells keep their unused counts.
	public static void PrepareUnitAfterFight() {
		units = UnitsLeft();
		fightUnits = new int[0];
		fightUnitCounts = new int[0];
	}

	// The army as a fight leaves it (its slots' unused counts), the army itself outside a fight.
	static int[] UnitsLeft() {
		int[] left = (int[])units.Clone();
		for (int i = 0; i < fightUnits.Length; i++) {
			int t = fightUnits[i];
			if (t != KING && t != QUEEN && t != CLAN_TROOP) {
				left[t] = fightUnitCounts[i];
			}
		}
		return left;
	}

	// The player's castle as the fight leaves it: all of it when its slot was not put down, empty when it was.
	public static JSONObject SaveUsedClanUnit() {
		JSONObject data = new JSONObject();
		JSONArray arr = new JSONArray();
		int occupied = 0;
		if (!isCastleReleased) {
			foreach (ClanCastle.Unit u in clanUnits) {
				JSONObject o = new JSONObject();
				o.Add("type", u.unitType);
				o.Add("level", u.unitLevel);
				o.Add("num", u.quantity);
				arr.Add(o);
				occupied += SoldierReference.GetUnitHouseSpace(u.unitType) * u.quantity;
			}
		}
		data.Add("occupied", occupied);   // the space its troops take, which a later donation adds to
		data.Add("units", arr);
		return data;
	}

	// {"units": counts by type, "levels": levels by type, "heroHP": [king, queen]}.
	public static JSONObject Save() {
		JSONObject data = new JSONObject();
		data.Add("units", new JSONArray(UnitsLeft()));   // a fight's save sends what it left
		data.Add("levels", new JSONArray(unitLevels));
		data.Add("heroHP", new JSONArray(new int[] { (int)heroHitPoints[0], (int)heroHitPoints[1] }));
		return data;
	}

	public static void LoadData(JSONObject data) {
		ResetAllStaticVars();
		if (data == null) {
			return;
		}
		int[] saved = data.GetIntArray("units");
		for (int i = 0; saved != null && i < saved.Length && i < NUM_UNIT_TYPES; i++) {
			units[i] = saved[i];
		}
		saved = data.GetIntArray("levels");
		for (int i = 0; saved != null && i < saved.Length && i < NUM_UNIT_TYPES; i++) {
			unitLevels[i] = Mathf.Max(1, saved[i]);
		}
		saved = data.GetIntArray("heroHP");
		for (int i = 0; saved != null && i < saved.Length && i < 2; i++) {
			heroHitPoints[i] = saved[i];
		}
	}

	public static void ResetStaticVars() {
		fightUnits = new int[0];
		fightUnitCounts = new int[0];
		clanUnits = new ClanCastle.Unit[0];
		existClanUnits = new int[0];
		isCastleReleased = false;
	}

	public static void ResetAllStaticVars() {
		ResetStaticVars();
		units = new int[NUM_UNIT_TYPES];
		unitLevels = NewLevels();
		heroHitPoints = new float[] { -1f, -1f };
	}

	public static void RemoveBarrack(BaseBarrack barrack) {
		listBarracks.Remove(barrack);
	}

	// Heroes heal back to full over their level's regeneration time.
	public void DoUpdate() {
		for (int i = 0; i < 2; i++) {
			if (heroHitPoints[i] < 0) {
				continue;
			}
			int type = i == 0 ? KING : QUEEN;
			SoldierLevelReference r = SoldierLevelReference.Get(type, GetUnitLevel(type));
			if (r == null || r.regenTimeMins <= 0) {
				continue;
			}
			heroHitPoints[i] += r.hitPoints * Time.deltaTime / (r.regenTimeMins * 60f);
			if (heroHitPoints[i] >= r.hitPoints) {
				heroHitPoints[i] = -1f;
			}
		}
	}

	public void Destroy() {
		armyCamps.Clear();
	}

	public void AddArmyCamp(TileObject camp) {
		if (!armyCamps.Contains(camp)) {
			armyCamps.Add(camp);
		}
	}

	public void RemoveArmyCamp(TileObject camp) {
		armyCamps.Remove(camp);
	}

	public int TotalCapacity() {
		int total = 0;
		foreach (TileObject camp in armyCamps) {
			total += camp.reference.capacity;
		}
		return total;
	}

	public int CurrentOcuppiedCapacity() {
		int space = 0;
		for (int t = 0; t < NUM_UNIT_TYPES; t++) {
			if (IsTroop(t)) {
				space += units[t] * SoldierReference.GetUnitHouseSpace(t);
			}
		}
		return space;
	}

	public int FreeSpace() {
		return TotalCapacity() - CurrentOcuppiedCapacity();
	}

	public int CurrentNumSpell() {
		int count = 0;
		for (int t = 0; t < NUM_UNIT_TYPES; t++) {
			if (SpellReference.IsSpell(t)) {
				count += units[t];
			}
		}
		return count;
	}

	private TileObject CampWithRoom(int unitType) {
		foreach (TileObject camp in armyCamps) {
			if (camp.FreeCapacity() >= SoldierReference.GetUnitHouseSpace(unitType)) {
				return camp;
			}
		}
		return armyCamps.Count > 0 ? armyCamps[0] : null;
	}

	// A trained (or reloaded) troop moves into a camp with room; only a new one is counted.
	public void AddTroop(int unitType, int addIndex, Vector3 initPos, Vector3 addPos, bool isReload, bool isNewUnit = false) {
		if (!isReload) {
			units[unitType]++;
		}
		TileObject camp = CampWithRoom(unitType);
		if (camp != null) {
			camp.AddTroop(unitType, initPos, addPos, isReload);
		}
	}

	public void AddTroopCoroutine(int unitType, Vector3 initPos, Vector3 addPos, bool isReload, bool isNewUnit = false) {
		StartCoroutine(AddTroopLater(unitType, initPos, addPos, isReload, isNewUnit));
	}

	private IEnumerator AddTroopLater(int unitType, Vector3 initPos, Vector3 addPos, bool isReload, bool isNewUnit) {
		yield return null;
		AddTroop(unitType, 0, initPos, addPos, isReload, isNewUnit);
	}

	public void AddSpell(int spellType) {
		units[spellType]++;
	}

	// A troop given to a clan mate leaves its camp.
	public void DonateUnit(int unitType) {
		if (units[unitType] > 0) {
			units[unitType]--;
		}
		foreach (TileObject camp in armyCamps) {
			if (camp.DonateUnit(unitType)) {
				break;
			}
		}
	}

	public void UnitLevelUp(int unitType, int unitLevel) {
		unitLevels[unitType] = unitLevel;
		foreach (TileObject camp in armyCamps) {
			camp.UnitLevelUp(unitType, unitLevel);
		}
	}

	// The village's camps take in the troops the army has.
	public void LoadUnitToCamp() {
		if (ObjectManager.Instance != null) {
			foreach (TileObject o in ObjectManager.Instance.tileObjects) {
				if (o.type == TileObject.Type.ARMY_CAMP) {
					AddArmyCamp(o);
				}
			}
		}
		for (int t = 0; t < NUM_UNIT_TYPES; t++) {
			if (IsTroop(t)) {
				for (int n = 0; n < units[t]; n++) {
					TileObject camp = CampWithRoom(t);
					if (camp != null) {
						camp.AddTroop(t, camp.transform.position, camp.transform.position, true);
					}
				}
			}
		}
	}

	public void HideUnit(bool isHide) {
		foreach (TileObject camp in armyCamps) {
			camp.HideUnit(isHide);
		}
	}

	public void ItemFinishMoving(GameObject gameObj) {
		foreach (TileObject camp in armyCamps) {
			if (camp.gameObject == gameObj) {
				camp.UpdateTroop();
			}
		}
	}

	// The barrack before or after the given one (or the last one shown), going round the list.
	public TileObject GetNextBarrack(TileObject current, int direction) {
		if (listBarracks.Count == 0) {
			return null;
		}
		int index = current != null ? listBarracks.IndexOf(current as BaseBarrack) : barrackIndex;
		barrackIndex = ((index < 0 ? 0 : index) + direction + listBarracks.Count) % listBarracks.Count;
		return listBarracks[barrackIndex];
	}
}

/*
 * Loads one row per troop level from the sheet into a static list, replacing any earlier load.
 * Lookups by type and level use a linear scan that returns the first match. When no row is found,
 * Get returns null and the other static helpers return zeros, so a missing row gives a
 * zero-strength unit instead of an error. Init must run before any lookup, or every lookup misses.
 */
using System.Collections.Generic;

// A troop at one level, from the "SoldierLevels" sheet: 1 type, 2 level, 3 damage per second,
// 4 hit points, 5 damage on death, 6 elixir and 7 dark elixir to train, 8 laboratory level
// needed, 9 elixir and 10 dark elixir to research, 11 research hours, 12 hero regeneration
// minutes, 13 hero skill level, 14 summoned units at once, 15 summoned units in all.
public class SoldierLevelReference {
	public int type;
	public int level;
	public float damagePerSec;
	public float hitPoints;
	public float damageWhenDeath;
	public int trainingCostElixir;
	public int trainingCostDarkElixir;
	public int labLevelRequire;
	public int upgradeCostElixir;
	public int upgradeCostDarkElixir;
	public int upgradeTimeHours;
	public int regenTimeMins;
	public int skillLevel;
	public int maxNumUnitSummoned;
	public int maxUnit;
	/// <summary>
	/// This does a fresh SoldierReference lookup on every read.
	/// </summary>
	public SoldierReference soldierRef { get { return SoldierReference.Get(type); } }

	private static List<SoldierLevelReference> listLevels = new List<SoldierLevelReference>();

	public static void Init(string data) {
		// Clearing first makes a second Init replace the rows instead of adding duplicates.
		listLevels.Clear();
		int rows;
		// Column 0 of each row is not read; the fields start at column 1.
		string[,] a = CSVReader.GetDataReference("SoldierLevels", data, out rows);
		for (int i = 0; i < rows; i++) {
			SoldierLevelReference r = new SoldierLevelReference();
			r.type = BuildingReference.Num(a[i, 1]);
			r.level = BuildingReference.Num(a[i, 2]);
			r.damagePerSec = BuildingReference.NumF(a[i, 3]);
			r.hitPoints = BuildingReference.NumF(a[i, 4]);
			r.damageWhenDeath = BuildingReference.NumF(a[i, 5]);
			r.trainingCostElixir = BuildingReference.Num(a[i, 6]);
			r.trainingCostDarkElixir = BuildingReference.Num(a[i, 7]);
			r.labLevelRequire = BuildingReference.Num(a[i, 8]);
			r.upgradeCostElixir = BuildingReference.Num(a[i, 9]);
			r.upgradeCostDarkElixir = BuildingReference.Num(a[i, 10]);
			r.upgradeTimeHours = BuildingReference.Num(a[i, 11]);
			r.regenTimeMins = BuildingReference.Num(a[i, 12]);
			r.skillLevel = BuildingReference.Num(a[i, 13]);
			r.maxNumUnitSummoned = BuildingReference.Num(a[i, 14]);
			r.maxUnit = BuildingReference.Num(a[i, 15]);
			listLevels.Add(r);
		}
	}

	public static SoldierLevelReference Get(int type, int level) {
		for (int i = 0; i < listLevels.Count; i++) {
			// If a (type, level) pair appears twice, the earlier row wins.
			if (listLevels[i].type == type && listLevels[i].level == level) {
				return listLevels[i];
			}
		}
		return null;
	}

	public static float GetUnitHitPoint(int type, int level) {
		SoldierLevelReference r = Get(type, level);
		return r != null ? r.hitPoints : 0f;
	}

	/// <summary>
	/// hitDamage takes damagePerSec and strength takes hitPoints; a missing row gives all three as
	/// 0.
	/// </summary>
	public static void SetUnitProperties(int type, int level, out float hitDamage, out float strength, out float damageWhenDeath) {
		SoldierLevelReference r = Get(type, level);
		hitDamage = r != null ? r.damagePerSec : 0f;
		strength = r != null ? r.hitPoints : 0f;
		damageWhenDeath = r != null ? r.damageWhenDeath : 0f;
	}

	/// <summary>
	/// This overload is chosen by its two int out parameters and returns the summon limits.
	/// </summary>
	public static void SetUnitProperties(int type, int level, out int maxSummon, out int maxUnit) {
		SoldierLevelReference r = Get(type, level);
		maxSummon = r != null ? r.maxNumUnitSummoned : 0;
		maxUnit = r != null ? r.maxUnit : 0;
	}

	public bool Unlocked(int barrackLevel) {
		return SoldierReference.Unlocked(type, barrackLevel);
	}

	public bool CanUpgrade(int labLevel) {
		// A laboratory at exactly the required level is enough, e.g. required 3 with level 3
		// returns true.
		return labLevel >= labLevelRequire;
	}
}

using System.Collections.Generic;

// A spell at one level, from the "SpellLevels" sheet: 1 type, 2 level, 3 elixir to brew,
// 4 total damage or heal, 5 damage boost, 6 speed boost, 7 duration, 8 size limit, 9 laboratory
// level needed, 10 elixir to research, 11 research hours.
public class SpellLevelReference {
	public int type;
	public int level;
	public int buildCostElixir;
	public int totalEffect;
	public int damageBoost;
	public int speedBoost;
	public int duration;
	public int sizeLimit;
	public int labLevelReq;
	public int upgradeCostElixir;
	public int upgradeTimeHours;
	public SpellReference spellRef { get { return SpellReference.Get(type); } }

	private static List<SpellLevelReference> listLevels = new List<SpellLevelReference>();

	public static void Init(string data) {
		listLevels.Clear();
		int rows;
		string[,] a = CSVReader.GetDataReference("SpellLevels", data, out rows);
		for (int i = 0; i < rows; i++) {
			SpellLevelReference r = new SpellLevelReference();
			r.type = BuildingReference.Num(a[i, 1]);
			r.level = BuildingReference.Num(a[i, 2]);
			r.buildCostElixir = BuildingReference.Num(a[i, 3]);
			r.totalEffect = BuildingReference.Num(a[i, 4]);
			r.damageBoost = BuildingReference.Num(a[i, 5]);
			r.speedBoost = BuildingReference.Num(a[i, 6]);
			r.duration = BuildingReference.Num(a[i, 7]);
			r.sizeLimit = BuildingReference.Num(a[i, 8]);
			r.labLevelReq = BuildingReference.Num(a[i, 9]);
			r.upgradeCostElixir = BuildingReference.Num(a[i, 10]);
			r.upgradeTimeHours = BuildingReference.Num(a[i, 11]);
			listLevels.Add(r);
		}
	}

	public static SpellLevelReference Get(int type, int level) {
		for (int i = 0; i < listLevels.Count; i++) {
			if (listLevels[i].type == type && listLevels[i].level == level) {
				return listLevels[i];
			}
		}
		return null;
	}

	public static int GetSpellDuration(int type, int level) {
		SpellLevelReference r = Get(type, level);
		return r != null ? r.duration : 0;
	}

	public bool Unlocked(int spellFactoryLevel) {
		return spellRef != null && spellFactoryLevel >= spellRef.spellFactoryReq;
	}

	// This level can be researched at the given laboratory level.
	public bool CanUpgrade(int labLevel) {
		return labLevel >= labLevelReq;
	}
}

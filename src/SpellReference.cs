using System.Collections.Generic;

// A spell kind, from the "Spells" sheet: 1 type, 2 minutes to brew, 3 max level, 4 spell factory
// level needed, 5 strike area, 6 delay before it strikes, 7 number of strikes, 8 effect time,
// 9 damage radius. Spell types share the unit type numbers, after the troops.
public class SpellReference {
	public enum Type {
		LIGHTNING = 16,
		HEALING,
		RAGE,
		JUMP,
		FREEZE
	}

	public int type;
	public int createTimeMin;
	public int maxLevel;
	public int spellFactoryReq;
	public int strikeArea;
	public float delay;
	public int numStrike;
	public int effectTime;
	public float damageRadius;

	private static List<SpellReference> listSpells = new List<SpellReference>();

	public static void Init(string data) {
		listSpells.Clear();
		int rows;
		string[,] a = CSVReader.GetDataReference("Spells", data, out rows);
		for (int i = 0; i < rows; i++) {
			SpellReference r = new SpellReference();
			r.type = BuildingReference.Num(a[i, 1]);
			r.createTimeMin = BuildingReference.Num(a[i, 2]);
			r.maxLevel = BuildingReference.Num(a[i, 3]);
			r.spellFactoryReq = BuildingReference.Num(a[i, 4]);
			r.strikeArea = BuildingReference.Num(a[i, 5]);
			r.delay = BuildingReference.NumF(a[i, 6]);
			r.numStrike = BuildingReference.Num(a[i, 7]);
			r.effectTime = BuildingReference.Num(a[i, 8]);
			r.damageRadius = BuildingReference.NumF(a[i, 9]);
			listSpells.Add(r);
		}
		SpellLevelReference.Init(data);
	}

	public static SpellReference Get(int type) {
		for (int i = 0; i < listSpells.Count; i++) {
			if (listSpells[i].type == type) {
				return listSpells[i];
			}
		}
		return null;
	}

	public static bool IsSpell(int type) {
		return type >= (int)Type.LIGHTNING && type <= (int)Type.FREEZE;
	}

	public static bool Unlocked(int type, int spellFactoryLevel) {
		SpellReference r = Get(type);
		return r != null && spellFactoryLevel >= r.spellFactoryReq;
	}

	// Seconds a rage spell lasts on a unit: the effect time of the rage spell at its level.
	public static float GetRageEffectTime() {
		int level = UnitTrainingManager.GetUnitLevel((int)Type.RAGE);
		return SpellLevelReference.GetSpellDuration((int)Type.RAGE, level);
	}

	public static void SetProperties(int type, int level, out int strikeArea, out float delay, out int numStrike, out int effectTime, out float damageRadius, out int hitDamage, out int damageBoost, out int speedBoost, out int sizeLimit) {
		SpellReference r = Get(type) ?? new SpellReference();
		SpellLevelReference l = SpellLevelReference.Get(type, level);
		strikeArea = r.strikeArea;
		delay = r.delay;
		numStrike = r.numStrike;
		effectTime = l != null && l.duration > 0 ? l.duration : r.effectTime;
		damageRadius = r.damageRadius;
		hitDamage = l != null ? l.totalEffect : 0;
		damageBoost = l != null ? l.damageBoost : 0;
		speedBoost = l != null ? l.speedBoost : 0;
		sizeLimit = l != null ? l.sizeLimit : 0;
	}
}

using System.Collections.Generic;

// How a kind of defence fights, from the "DefensiveBuildings" sheet: 1 type, 2 minimum range,
// 3 range, 4 explode time, 5 seconds between shots, 6 damage type, 7 damage radius, 8 target
// group, 9 favourite unit, 10 bonus on it, 11 size limit, 12 air range, 13 trigger radius.
public class DefensiveBuildingReference {
	public TileObject.Type type;
	public float rangeStart;
	public float rangeEnd;
	public float explodeTime;
	public float attackSpeed;
	public int damageType;
	public float damageRadius;
	public int targetType;
	public int preferredTarget;
	public float preferredBonus;
	public int sizeLimit;
	public int airRange;
	public float triggerRadius;

	private static List<DefensiveBuildingReference> listDefenses = new List<DefensiveBuildingReference>();

	public static void Init(string data) {
		listDefenses.Clear();
		int rows;
		string[,] a = CSVReader.GetDataReference("DefensiveBuildings", data, out rows);
		for (int i = 0; i < rows; i++) {
			DefensiveBuildingReference r = new DefensiveBuildingReference();
			r.type = (TileObject.Type)BuildingReference.Num(a[i, 1]);
			r.rangeStart = BuildingReference.NumF(a[i, 2]);
			r.rangeEnd = BuildingReference.NumF(a[i, 3]);
			r.explodeTime = BuildingReference.NumF(a[i, 4]);
			r.attackSpeed = BuildingReference.NumF(a[i, 5]);
			r.damageType = BuildingReference.Num(a[i, 6]);
			r.damageRadius = BuildingReference.NumF(a[i, 7]);
			r.targetType = BuildingReference.Num(a[i, 8]);
			r.preferredTarget = BuildingReference.Num(a[i, 9]);
			r.preferredBonus = BuildingReference.NumF(a[i, 10]);
			r.sizeLimit = BuildingReference.Num(a[i, 11]);
			r.airRange = BuildingReference.Num(a[i, 12]);
			r.triggerRadius = BuildingReference.NumF(a[i, 13]);
			listDefenses.Add(r);
		}
		DefensiveBuildingLevelReference.Init(data);
	}

	public static DefensiveBuildingReference Get(TileObject.Type type) {
		for (int i = 0; i < listDefenses.Count; i++) {
			if (listDefenses[i].type == type) {
				return listDefenses[i];
			}
		}
		return null;
	}

	// The kind's fighting values; the damage per second and per shot come from the level row.
	public static void SetProperties(TileObject.Type type, int level, out float rangeStart, out float rangeEnd, out float explodeTime, out float attackSpeed, out int damageType, out float damageRadius, out int targetType, out int preferredTarget, out float preferredBonus, out int sizeLimit, out int airRange, out float hitPerSecond, out float hitPerShot) {
		DefensiveBuildingReference r = Get(type);
		DefensiveBuildingLevelReference l = DefensiveBuildingLevelReference.Get(type, level);
		if (r == null) {
			r = new DefensiveBuildingReference();
		}
		rangeStart = r.rangeStart;
		rangeEnd = r.rangeEnd;
		explodeTime = r.explodeTime;
		attackSpeed = r.attackSpeed;
		damageType = r.damageType;
		damageRadius = l != null && l.damageRadius > 0 ? l.damageRadius : r.damageRadius;
		targetType = r.targetType;
		preferredTarget = r.preferredTarget;
		preferredBonus = r.preferredBonus;
		sizeLimit = r.sizeLimit;
		airRange = r.airRange;
		hitPerSecond = l != null ? l.damagePerSecond : 0f;
		hitPerShot = hitPerSecond * (r.attackSpeed > 0 ? r.attackSpeed : 1f);
	}

	public string GetTriggerRadius() {
		return triggerRadius.ToString();
	}

	public string GetDamageRadius() {
		return damageRadius.ToString();
	}

	// The reach in tiles, "min - max" when there is a blind spot; ground-only mode keeps the
	// full range, otherwise the air range applies where the sheet gives one.
	public string GetRange(bool isGroundOnly) {
		float end = (!isGroundOnly && airRange > 0) ? airRange : rangeEnd;
		return rangeStart > 0 ? rangeStart + " - " + end : end.ToString();
	}

	public string GetTargets() {
		return SoldierReference.GetTargets(targetType);
	}

	public string GetDamageType() {
		return SoldierReference.GetDamageType(damageType);
	}

	public string GetFavoriteTargets() {
		if (preferredTarget <= 0) {
			return Localization.instance.Get("PreferredTarget_NONE", false);
		}
		return Localization.instance.Get(((SoldierReference.UnitType)preferredTarget).ToString() + "_NAME", false);
	}
}

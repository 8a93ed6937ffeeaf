using System.Collections.Generic;

// Row of the "DefensiveBuildingLevels" sheet: the common building columns, then 20 rearm cost,
// 21 damage per second, 22 second damage, 23 damage to each of many targets, 24 damage radius,
// 25 number of targets.
public class DefensiveBuildingLevelReference : BuildingReference {
	public int costToLoad;
	public float damagePerSecond;
	public float damage2nd;
	public float damageMultiTargets;
	public float damageRadius;
	public int numbMultiTarget;
	public DefensiveBuildingReference defensiveRef { get { return DefensiveBuildingReference.Get(type); } }

	private static List<DefensiveBuildingLevelReference> listLevels = new List<DefensiveBuildingLevelReference>();

	public static new void Init(string data) {
		listLevels.Clear();
		int rows;
		string[,] a = CSVReader.GetDataReference("DefensiveBuildingLevels", data, out rows);
		for (int i = 0; i < rows; i++) {
			DefensiveBuildingLevelReference r = new DefensiveBuildingLevelReference();
			r.ReadRow(a, i, ListType.DEFENSES);
			r.costToLoad = Num(a[i, 20]);
			r.damagePerSecond = NumF(a[i, 21]);
			r.damage2nd = NumF(a[i, 22]);
			r.damageMultiTargets = NumF(a[i, 23]);
			r.damageRadius = NumF(a[i, 24]);
			r.numbMultiTarget = Num(a[i, 25]);
			listLevels.Add(r);
		}
	}

	public static DefensiveBuildingLevelReference Get(TileObject.Type type, int level) {
		for (int i = 0; i < listLevels.Count; i++) {
			if (listLevels[i].type == type && listLevels[i].level == level) {
				return listLevels[i];
			}
		}
		return null;
	}
}

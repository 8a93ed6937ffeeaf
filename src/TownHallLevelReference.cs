using System.Collections.Generic;

// How many of one building type each town hall level allows, from the "TownHallLevels" sheet:
// column 1 is the type, columns 2 onwards the count at town hall level 1, 2, ...
public class TownHallLevelReference {
	public TileObject.Type type;
	public int[] numBuilding;

	private static List<TownHallLevelReference> listLevels = new List<TownHallLevelReference>();

	public static void Init(string data) {
		listLevels.Clear();
		int rows;
		string[,] a = CSVReader.GetDataReference("TownHallLevels", data, out rows);
		for (int i = 0; i < rows; i++) {
			TownHallLevelReference r = new TownHallLevelReference();
			r.type = (TileObject.Type)BuildingReference.Num(a[i, 1]);
			List<int> counts = new List<int>();
			for (int c = 2; c < a.GetLength(1) && a[i, c] != null && a[i, c].Trim().Length > 0; c++) {
				counts.Add(BuildingReference.Num(a[i, c]));
			}
			r.numBuilding = counts.ToArray();
			listLevels.Add(r);
		}
	}

	public static TownHallLevelReference Get(TileObject.Type type) {
		for (int i = 0; i < listLevels.Count; i++) {
			if (listLevels[i].type == type) {
				return listLevels[i];
			}
		}
		return null;
	}

	// How many more of the type the town hall level allows than the village has.
	private static int NewNum(TileObject.Type type, int townHallLevel) {
		TownHallLevelReference r = Get(type);
		if (r == null || townHallLevel < 1 || townHallLevel > r.numBuilding.Length) {
			return 0;
		}
		return System.Math.Max(0, r.numBuilding[townHallLevel - 1] - ObjectManager.GetBuildingNum(type));
	}

	private static TileObject.Type[] ShopList(BuildingReference.ListType list) {
		switch (list) {
		case BuildingReference.ListType.DEFENSES: return BuildingReference.shopDefenseBuildings;
		case BuildingReference.ListType.ARMY: return BuildingReference.shopArmyBuildings;
		case BuildingReference.ListType.DECORATIONS: return BuildingReference.shopDecorations;
		case BuildingReference.ListType.RESOURCES: return BuildingReference.shopResourceBuildings;
		default: return new TileObject.Type[0];
		}
	}

	public static int GetNewBuildingsNum(BuildingReference.ListType list) {
		int total = 0;
		foreach (TileObject.Type t in ShopList(list)) {
			total += NewNum(t, HUDUser.Instance.GetTownHallLevel());
		}
		return total;
	}

	// New buildings over the resource, defence and army shops.
	public static int GetTotalNewBuildingsNum(int townHallLevel) {
		int total = 0;
		BuildingReference.ListType[] lists = { BuildingReference.ListType.RESOURCES, BuildingReference.ListType.DEFENSES, BuildingReference.ListType.ARMY };
		foreach (BuildingReference.ListType list in lists) {
			foreach (TileObject.Type t in ShopList(list)) {
				total += NewNum(t, townHallLevel);
			}
		}
		return total;
	}

	// After a game update the decoration shop may hold new items too.
	public static int GetTotalNewBuildingsNumAfterUpdateGame(int townHallLevel) {
		int total = GetTotalNewBuildingsNum(townHallLevel);
		foreach (TileObject.Type t in BuildingReference.shopDecorations) {
			total += NewNum(t, townHallLevel);
		}
		return total;
	}
}

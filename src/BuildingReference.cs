using System;
using System.Collections.Generic;

// Stat row for one building, decoration or obstacle at one level. Rows come from the
// "Buildings" and "Decorations" sheets; defences, army buildings and obstacles keep their own
// tables in the subclasses, and Get looks in the table of the list the object belongs to.
public class BuildingReference {
	public enum ListType {
		RESOURCES,
		DEFENSES,
		ARMY,
		DECORATIONS,
		OBSTACLES
	}

	// Key that masks levels and other numbers held in memory; fixed for the whole run.
	public static int random = new Random().Next(1, 0x7FFF);

	public static TileObject.Type[] shopResourceBuildings = {
		TileObject.Type.GOLD_MINE, TileObject.Type.ELIXIR_COLLECTOR, TileObject.Type.DARK_ELIXIR_DRILL,
		TileObject.Type.GOLD_STORAGE, TileObject.Type.ELIXIR_STORAGE, TileObject.Type.DARK_ELIXIR_STORAGE,
		TileObject.Type.BUILDERS_HUT };
	public static TileObject.Type[] shopDefenseBuildings = {
		TileObject.Type.CANNON, TileObject.Type.ARCHER_TOWER, TileObject.Type.MORTAR, TileObject.Type.AIR_DEFENSE,
		TileObject.Type.WIZARD_TOWER, TileObject.Type.HIDDEN_TESLA, TileObject.Type.X_BOW, TileObject.Type.INFERNO_TOWER,
		TileObject.Type.WALL, TileObject.Type.BOMB, TileObject.Type.SPRING_TRAP, TileObject.Type.GIANT_BOMB,
		TileObject.Type.AIR_BOMB, TileObject.Type.SEEKING_AIR_MINE };
	public static TileObject.Type[] shopArmyBuildings = {
		TileObject.Type.ARMY_CAMP, TileObject.Type.BARRACK, TileObject.Type.DARK_BARRACK, TileObject.Type.LABORATORY,
		TileObject.Type.SPELL_FACTORY, TileObject.Type.BARBARIAN_KING_ALTAR, TileObject.Type.ARCHER_QUEEN_ALTAR };
	public static TileObject.Type[] otherBuildings = { TileObject.Type.TOWN_HALL, TileObject.Type.CLAN_CASTLE };
	public static TileObject.Type[] noBuilderDefenseBuildings = { TileObject.Type.WALL };
	public static TileObject.Type[] shopDecorations = new TileObject.Type[0];

	private static List<BuildingReference> listBuildings = new List<BuildingReference>();
	private static List<BuildingReference> listDecorations = new List<BuildingReference>();

	public TileObject.Type type;
	public ListType listType;
	public int level;
	public int maxLevel;
	public int buildCostGold;
	public int buildCostElixir;
	public int buildCostDarkElixir;
	public int buildCostGem;
	public HUDUser.UseResource costType;
	public int buildTime;
	public int experienceGained;
	public int capacity;
	public int hitPoints;
	public int productionRate;
	public int maxUnitQueue;
	public int townHallRequire;
	public int objectType;
	public int boostCost;
	public int groupType;
	public int numTileOneSide;
	public int hasBase;
	public string prefabName;
	public string displayName;

	// Columns 1 to 19 shared by every building sheet: type, level, gold, elixir, dark elixir and
	// gem cost, build time, experience, capacity, hit points, production rate, town hall needed,
	// max level, tiles a side, base, prefab, display name, group, max unit queue.
	protected void ReadRow(string[,] a, int i, ListType list) {
		type = (TileObject.Type)int.Parse(a[i, 1]);
		level = Num(a[i, 2]);
		buildCostGold = Num(a[i, 3]);
		buildCostElixir = Num(a[i, 4]);
		buildCostDarkElixir = Num(a[i, 5]);
		buildCostGem = Num(a[i, 6]);
		buildTime = Num(a[i, 7]);
		experienceGained = Num(a[i, 8]);
		capacity = Num(a[i, 9]);
		hitPoints = Num(a[i, 10]);
		productionRate = Num(a[i, 11]);
		townHallRequire = Num(a[i, 12]);
		maxLevel = Num(a[i, 13]);
		numTileOneSide = Num(a[i, 14]);
		hasBase = Num(a[i, 15]);
		prefabName = a[i, 16].Trim();
		displayName = a[i, 17].Trim();
		groupType = Num(a[i, 18]);
		maxUnitQueue = Num(a[i, 19]);
		listType = list;
		// Decorations (6) and obstacles (7) stand in a fight's way but are not targets.
		objectType = list == ListType.DECORATIONS ? 6 : list == ListType.OBSTACLES ? 7 : 0;
		costType = buildCostGold > 0 ? HUDUser.UseResource.GOLD : buildCostElixir > 0 ? HUDUser.UseResource.WATER
			: buildCostDarkElixir > 0 ? HUDUser.UseResource.DARK_WATER : HUDUser.UseResource.GEM;
	}

	public static int Num(string s) {
		s = s.Trim();
		return s.Length == 0 ? 0 : int.Parse(s);
	}

	public static float NumF(string s) {
		s = s.Trim();
		return s.Length == 0 ? 0f : float.Parse(s, System.Globalization.CultureInfo.InvariantCulture);
	}

	// Reads the "Buildings" sheet (resource, town hall and clan castle rows) and the
	// "Decorations" sheet, then every other building, spell, troop level, campaign, league,
	// achievement and sound table from the same data.
	public static void Init(string data) {
		listBuildings.Clear();
		listDecorations.Clear();
		int rows;
		string[,] a = CSVReader.GetDataReference("Buildings", data, out rows);
		for (int i = 0; i < rows; i++) {
			BuildingReference r = (TileObject.Type)int.Parse(a[i, 1]) == TileObject.Type.CLAN_CASTLE ? new OtherBuildingReference(a, i) : new BuildingReference();
			r.ReadRow(a, i, ListType.RESOURCES);
			listBuildings.Add(r);
		}
		a = CSVReader.GetDataReference("Decorations", data, out rows);
		for (int i = 0; i < rows; i++) {
			BuildingReference r = new BuildingReference();
			r.ReadRow(a, i, ListType.DECORATIONS);
			listDecorations.Add(r);
		}
		ArmyBuildingReference.Init(data);
		DefensiveBuildingReference.Init(data);
		ObstacleReference.Init(data);
		TownHallLevelReference.Init(data);
		SpellReference.Init(data);
		SoldierLevelReference.Init(data);
		CampaignReference.Init(data);
		LeagueReference.Init(data);
		AchievementReference.Init(data);
		AudioReference.Init(data);
		InitShopDecor();
	}

	// The decoration shop lists each decoration type once, in sheet order.
	public static void InitShopDecor() {
		List<TileObject.Type> types = new List<TileObject.Type>();
		foreach (BuildingReference r in listDecorations) {
			if (!types.Contains(r.type)) {
				types.Add(r.type);
			}
		}
		shopDecorations = types.ToArray();
	}

	private static BuildingReference Find(List<BuildingReference> list, TileObject.Type type, int level) {
		for (int i = 0; i < list.Count; i++) {
			if (list[i].type == type && list[i].level == level) {
				return list[i];
			}
		}
		return null;
	}

	public static BuildingReference Get(TileObject.Type type, ListType list, int level) {
		// Obstacles have one level; a grown tree's record says list 7 and level 0, a grave's list 0 and level 1.
		if (type >= TileObject.Type.MUSHROOM) return ObstacleReference.Get((int)type, 1);
		switch (list) {
		case ListType.DEFENSES:
			return DefensiveBuildingLevelReference.Get(type, level);
		case ListType.ARMY:
			return ArmyBuildingReference.Get(type, level);
		case ListType.DECORATIONS:
			return Find(listDecorations, type, level);
		case ListType.OBSTACLES:
			return ObstacleReference.Get((int)type, level);
		default:
			return Find(listBuildings, type, level);
		}
	}

	// Looks in every table, buildings first.
	public static BuildingReference Get(TileObject.Type type, int level) {
		foreach (ListType list in Enum.GetValues(typeof(ListType))) {
			BuildingReference r = Get(type, list, level);
			if (r != null) {
				return r;
			}
		}
		return null;
	}

	public static bool IsBuilding(TileObject.Type type) {
		return type > TileObject.Type.NULL && (int)type < (int)TileObject.Type.STATUE;
	}

	public static bool IsRock(TileObject.Type type) {
		return type >= TileObject.Type.SMALL_STONE1 && type <= TileObject.Type.LARGE_STONE;
	}

	public static bool IsTree(TileObject.Type type) {
		return type >= TileObject.Type.TRUNK1 && type <= TileObject.Type.LARGE_TREE;
	}

	public static bool IsBush(TileObject.Type type) {
		return type == TileObject.Type.MUSHROOM || type == TileObject.Type.BUSH;
	}

	public static bool IsTombStone(TileObject.Type type) {
		return type == TileObject.Type.TOMB_STONE || type == TileObject.Type.DARK_TOMB_STONE;
	}

	// Another one of this type may be built at the current town hall level.
	public bool PassTownHallRequireToBuild() {
		TownHallLevelReference r = TownHallLevelReference.Get(type);
		int th = HUDUser.Instance.GetTownHallLevel();
		return r == null || (th >= 1 && th <= r.numBuilding.Length && ObjectManager.GetBuildingNum(type) < r.numBuilding[th - 1]);
	}

	// The first town hall level that allows one more of this type, or -1.
	public int GetNextTownHalLevelToBuildMore() {
		TownHallLevelReference r = TownHallLevelReference.Get(type);
		if (r != null) {
			int count = ObjectManager.GetBuildingNum(type);
			for (int i = HUDUser.Instance.GetTownHallLevel(); i < r.numBuilding.Length; i++) {
				if (r.numBuilding[i] > count) {
					return i + 1;
				}
			}
		}
		return -1;
	}

	public bool PassTownHallRequireToUpgrade() {
		return townHallRequire <= HUDUser.Instance.GetTownHallLevel();
	}
}

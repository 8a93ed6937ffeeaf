/*
 * Loads army building reference rows from the "ArmyBuildings" CSV data into a static list and
 * looks them up by tile type and level. Init must run before Get, because Get only scans what Init
 * stored and returns null for anything not loaded. Each row is turned into an instance whose
 * resource type is worked out from its build costs.
 */
using System.Collections.Generic;

public class ArmyBuildingReference : BuildingReference
{
    public int unlockUnit;
    public int unlockSpell;

    /// <summary>
    /// Arguments follow the CSV column order that Init reads (columns 1 to 19). The type integer is
    /// cast to TileObject.Type.
    /// </summary>
    public ArmyBuildingReference(
        int type,
        int level,//2
        int buildCostElixir,//3
        int buildCostDarkElixir,//4
        int buildTime,//5
        int experienceGained,//6
        int capacity,//7
        int hitPoints,//8
        int maxUnitQueue,//9
        int unlockUnit,//10
        int unlockSpell,//11
        int townHallRequire,//12
        int maxLevel,//13
        int objectType,//14
        int aBoostCost,//15
        string prefabName,//16
        string displayName,//17
        int numTileOneSide,//18
        int hasBase//19
    )
    {
        this.level = level;
        // Gold is always zero for these buildings, so GetCostType below never picks GOLD on the
        // strength of this constructor's input.
        this.buildCostGold = 0;
        this.buildCostElixir = buildCostElixir;
        this.buildCostDarkElixir = buildCostDarkElixir;
        this.buildTime = buildTime;
        this.experienceGained = experienceGained;
        this.capacity = capacity;
        this.hitPoints = hitPoints;
        this.maxUnitQueue = maxUnitQueue;
        this.unlockUnit = unlockUnit;
        this.unlockSpell = unlockSpell;
        this.townHallRequire = townHallRequire;
        this.maxLevel = maxLevel;
        this.objectType = objectType;
        this.boostCost = aBoostCost;
        // Must stay after the cost fields are assigned, because GetCostType reads them.
        this.costType = GetCostType();
        this.type = (TileObject.Type)type;
        this.prefabName = prefabName;
        this.displayName = displayName;
        this.numTileOneSide = numTileOneSide;
        this.hasBase = hasBase;
    }

    /// <summary>
    /// Shared by every lookup. It is filled only by Init, and Init clears it first, so a reload
    /// replaces the old rows instead of adding to them.
    /// </summary>
    private static List<ArmyBuildingReference> listArmyBuildings = new List<ArmyBuildingReference>();

    public static void Init(string data)
    {
        listArmyBuildings.Clear();

        // read data here
        int rowNumber = 0;
        // Column 0 of each row is never read.
        string[,] stringArr = CSVReader.GetDataReference("ArmyBuildings", data, out rowNumber);
        for (int i = 0; i < rowNumber; i++)
        {
            // Prefixing "0" lets an empty cell parse as zero: "" becomes "0" and gives 0, while
            // "25" becomes "025" and gives 25. Columns 1, 18 and 19 get no prefix, so an empty
            // cell there makes int.Parse throw.
            listArmyBuildings.Add(new ArmyBuildingReference(
                int.Parse(stringArr[i, 1]),						// type 
                int.Parse("0" + stringArr[i, 2]),				// level
                int.Parse("0" + stringArr[i, 3]),				// build cost elixir
                int.Parse("0" + stringArr[i, 4]),				// build cost dark elixir
                int.Parse("0" + stringArr[i, 5]),				// build time
                int.Parse("0" + stringArr[i, 6]),				// experience gained
                int.Parse("0" + stringArr[i, 7]),
                int.Parse("0" + stringArr[i, 8]),				// hitPoints
                int.Parse("0" + stringArr[i, 9]),
                int.Parse("0" + stringArr[i, 10]),				// unlockUnit
                int.Parse("0" + stringArr[i, 11]),				// unlockSpells
                int.Parse("0" + stringArr[i, 12]),				// townHallRequire
                int.Parse("0" + stringArr[i, 13]),				// maxLevel
                int.Parse("0" + stringArr[i, 14]),				// object type
                int.Parse("0" + stringArr[i, 15]),				// boost token
                string.Empty + stringArr[i, 16].Trim(),			// prefabName
                string.Empty + stringArr[i, 17].Trim(),			// displayName
                int.Parse(string.Empty + stringArr[i, 18]),		// number of tiles one side
                int.Parse(string.Empty + stringArr[i, 19])      // has base
            ));
        }
    }

    public enum Type
    {
        BARRACK = 20,
        DARK_BARRACK = 21,
        BARBARIAN_KING_ALTAR = 22,
        ARCHER_QUEEN_ALTAR = 23,
        ARMY_CAMP = 24,
        LABORATORY = 25,
        SPELL_FACTORY = 26,
        TOTAL = 27,

        SMALL_TENT = 29,
        COLONIAL_TENT = 30,
    }

    /// <summary>
    /// Linear scan that returns the first row matching both type and level, so a duplicated
    /// type/level pair resolves to the earlier CSV row. Returns null when nothing matches.
    /// </summary>
    public static ArmyBuildingReference Get(TileObject.Type type, int level = 1)
    {
        int size = listArmyBuildings.Count;
        for (int i = 0; i < size; i++)
        {
            ArmyBuildingReference reference = listArmyBuildings[i];
            if (reference.type == type && reference.level == level)
            {
                return reference;
            }
        }
        return null;
    }

    /// <summary>
    /// Resources are checked in the order gold, elixir (WATER), dark elixir (DARK_WATER), gem. For
    /// example, elixir 0 and dark elixir 1500 gives DARK_WATER. GEM is also the result when every
    /// cost is zero.
    /// </summary>
    public HUDUser.UseResource GetCostType()
    {
        if (buildCostGold > 0)
        {
            return HUDUser.UseResource.GOLD;
        }
        else if (buildCostElixir > 0)
        {
            return HUDUser.UseResource.WATER;
        }
        else if (buildCostDarkElixir > 0)
        {
            return HUDUser.UseResource.DARK_WATER;
        }
        else if (buildCostGem > 0)
        {
            return HUDUser.UseResource.GEM;
        }

        return HUDUser.UseResource.GEM;
    }
}

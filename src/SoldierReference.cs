/*
 * Keeps one record of combat stats per unit type, read from the "CombatUnits" CSV, plus static
 * tables that map integer unit type numbers to prefab, sprite, atlas and list-order values. Init
 * parses every CSV row into an instance and holds it in a shared static list. The Get… helpers and
 * the three SetUnitProperties overloads scan that list by unitType and copy fields out, and the
 * overloads also pull level-based numbers from SoldierLevelReference. Most integer stats are held
 * masked with UnitTrainingManager.random and unmasked by their property getters. Init has to run
 * first: on an empty list the lookups fall back to zeros, fixed defaults or null.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SoldierReference
{
	/// <summary>
	/// Underlying numbers are the unit type keys used by every table in this class. Values run from
	/// 0 to 16 (TOTAL). GOLEMITE = 21 restarts the count, so GOLEM is 22, WITCH 23 and SCORPION 24,
	/// and BUILDER = 30 makes VILLAGER_A 31 through SOLDIER 36.
	/// </summary>
	public enum UnitType
	{
		BARBARIAN,
		ARCHER,
		GOBLIN,
		GIANT,
		WALL_BREAKER,
		BALLOON,
		WIZARD,
		HEALER,
		DRAGON,
		PEKKA,
		MINION,
		VALKYRIE,
		HOG_RIDER,
		CASTLE_CLAN,
		BARBARIAN_KING,
		ARCHER_QUEEN,
		TOTAL,
		GOLEMITE = 21,
		GOLEM,
		WITCH,
		SCORPION,
		BUILDER = 30,
		VILLAGER_A,
		VILLAGER_B,
		BOMBER,
		DART_BLOWER,
		BLACK_ARMY_MINION,
		SOLDIER
	}

	/// <summary>
	/// Order matches unitList, so Init's Array.IndexOf yields AIR = 0 and GROUND = 1; GetTargets
	/// turns such an index back into this enum's name.
	/// </summary>
	public enum UnitGroup
	{
		AIR,
		GROUND,
		TOTAL
	}

	/// <summary>
	/// Order matches attackList: "Melee" parses to 0 and "Ranged" to 1.
	/// </summary>
	public enum AttackType
	{
		MELEE,
		RANGE
	}

	/// <summary>
	/// Order matches damageList. GetDamageType builds localization keys from these member names, so
	/// renaming a member changes the key it looks up.
	/// </summary>
	public enum DamageType
	{
		SINGLE,
		SPLASH,
		AREA_SPLASH
	}

	// The same unit type numbers under the names the troop scripts use.
	public enum Type
	{
		ARCHER = 1,
		CLOWN = 4,
		FALCON = 5,
		AUTO_CANNON = 6,
		POTION_DOCTOR = 7,
		MINION = 10,
		KING = 14,
		QUEEN = 15,
		FLYING_MOP = 21,
		GOLEM = 22,
		SKELETON = 24,
		MIGHTY_MINION = 35,
		EXILE = 36
	}

	/// <summary>
	/// Same numbers as CASTLE_CLAN, BARBARIAN_KING and ARCHER_QUEEN in UnitType.
	/// </summary>
	public enum Types
	{
		CLAN_TROOP = 13,
		KING = 14,
		QUEEN = 15
	}

	// A troop's unitGroup: where it moves, or which troops it can hit.
	public enum Unit
	{
		FLY,
		GROUND,
		BOTH
	}

	/// <summary>
	/// Named unit type numbers. Several constants share a value: UNIT_SCORPION and SOLDIER_SKELETON
	/// are both 24, and UNIT_HERO_GOLEM and SOLDIER_SARCOPHAGUS are both 15.
	/// </summary>
	public const int UNIT_BANDIT = 0, UNIT_SAPPER = 4, UNIT_EXECUTOR = 5, UNIT_PEKKA = 9, UNIT_BUICK = 12, UNIT_HERO_ELITE = 14, UNIT_HERO_GOLEM = 15, UNIT_SCORPION = 24;
	public const int SOLDIER_RIPPER = 6, SOLDIER_SARCOPHAGUS = 15, SOLDIER_TROLL = 21, SOLDIER_SKELETON = 24;

	/// <summary>
	/// Backing fields for the properties below. The int fields hold the value XORed with
	/// UnitTrainingManager.random, so reading one directly gives the masked number; the three float
	/// fields hold plain values.
	/// </summary>
	private int mPreferredTarget;

	private int mAttackType;

	private int mAttackTarget;

	private int mPreferredDamageBonus;

	private int mDamageType;

	private float mDamageRadius;

	private int mMoveSpeed;

	private float mAttackSpeed;

	private float mAttackRange;

	private int mSearchRadius;

	private int mHousingSpace;

	private int mTrainingTimeSeconds;

	private int mBarracksRequireLevel;

	private int mMaxLevel;

	private int mSummonCooldown;

	/// <summary>
	/// Plain, unmasked key that every lookup in this class compares against. It comes from CSV
	/// column 17, where an empty cell gives 0.
	/// </summary>
	public int unitType;

	/// <summary>
	/// Index into unitList (0 Air, 1 Ground, 2 Total), or -1 when the CSV text matched none of
	/// them; stored unmasked.
	/// </summary>
	public int unitGroup;

	/// <summary>
	/// Per-instance table keyed by unit type and read with the indexer by the SetUnitProperties
	/// overloads, which pass the value out unchanged as hitTime. A type found in listSoldiers but
	/// missing here (16 to 20, 35, 36) makes those calls throw KeyNotFoundException. A key added
	/// twice throws when an instance is constructed.
	/// </summary>
	private Dictionary<int, float> hitTimes = new Dictionary<int, float>
	{
		{
			0,
			0.5f
		},
		{
			1,
			-1f
		},
		{
			2,
			0.375f
		},
		{
			3,
			0.34f
		},
		{
			4,
			0.875f
		},
		{
			5,
			-1f
		},
		{
			6,
			0.25f
		},
		{
			7,
			0.5f
		},
		{
			8,
			-1f
		},
		{
			9,
			0.855f
		},
		{
			10,
			0.5f
		},
		{
			11,
			0.35f
		},
		{
			12,
			0.5f
		},
		{
			13,
			0f
		},
		{
			14,
			0.625f
		},
		{
			15,
			0.25f
		},
		{
			22,
			0.5f
		},
		{
			23,
			-1f
		},
		{
			21,
			0.5f
		},
		{
			24,
			0.5f
		},
		{
			30,
			0.855f
		},
		{
			31,
			0f
		},
		{
			32,
			0f
		},
		{
			33,
			-1f
		},
		{
			34,
			-1f
		}
	};

	/// <summary>
	/// IsSoldier treats a type as a barracks soldier only if it appears here or in
	/// darkBarrackUnits.
	/// </summary>
	public static UnitType[] barrackUnits = new UnitType[10]
	{
		UnitType.BARBARIAN,
		UnitType.ARCHER,
		UnitType.GIANT,
		UnitType.GOBLIN,
		UnitType.WALL_BREAKER,
		UnitType.BALLOON,
		UnitType.WIZARD,
		UnitType.HEALER,
		UnitType.DRAGON,
		UnitType.PEKKA
	};

	public static UnitType[] darkBarrackUnits = new UnitType[5]
	{
		UnitType.MINION,
		UnitType.HOG_RIDER,
		UnitType.VALKYRIE,
		UnitType.GOLEM,
		UnitType.WITCH
	};

	/// <summary>
	/// Static tables keyed by unit type number. Each key must be unique, because a repeated key
	/// makes the class fail to initialize on first use. Insertion order, such as 21 and 24 at the
	/// end, does not affect lookups.
	/// </summary>
	public static Dictionary<int, string> prefabNames = new Dictionary<int, string>
	{
		{
			0,
			"Mercenary"
		},
		{
			1,
			"Archer"
		},
		{
			2,
			"Saluki"
		},
		{
			3,
			"Giant"
		},
		{
			4,
			"Gerbil"
		},
		{
			5,
			"Falconer"
		},
		{
			6,
			"Rifleman"
		},
		{
			7,
			"DoveNet"
		},
		{
			8,
			"GiantFalcon"
		},
		{
			9,
			"Camel"
		},
		{
			10,
			"Locust"
		},
		{
			11,
			"Warrior"
		},
		{
			12,
			"SheepRider"
		},
		{
			13,
			"Castle_Clan"
		},
		{
			14,
			"Hero"
		},
		{
			15,
			"Teacher"
		},
		{
			16,
			"None"
		},
		{
			22,
			"Berserker"
		},
		{
			23,
			"ScorpionHandler"
		},
		{
			30,
			"Carpenter"
		},
		{
			31,
			"VillagerA"
		},
		{
			32,
			"VillagerB"
		},
		{
			33,
			"Bomber"
		},
		{
			34,
			"DartBlower"
		},
		{
			35,
			"BlackArmyMinion"
		},
		{
			36,
			"Soldier"
		},
		{
			21,
			"BerserkerSmall"
		},
		{
			24,
			"Scorpion"
		}
	};

	/// <summary>
	/// Keys 16 to 20 here carry spell sprite names. Keys 21, 24 and 30 upward have no entry, so an
	/// indexer lookup with them throws.
	/// </summary>
	public static Dictionary<int, string> unitSpriteNames = new Dictionary<int, string>
	{
		{
			0,
			"Mercenary"
		},
		{
			1,
			"Archer"
		},
		{
			2,
			"Saluki"
		},
		{
			3,
			"Giant"
		},
		{
			4,
			"Gerbil"
		},
		{
			5,
			"Falconer"
		},
		{
			6,
			"Rifleman"
		},
		{
			7,
			"Dove"
		},
		{
			8,
			"GiantFalcon"
		},
		{
			9,
			"Camel"
		},
		{
			10,
			"Battle_Port_Locust"
		},
		{
			11,
			"Battle_Port_Warrior"
		},
		{
			12,
			"Battle_Port_SheepRider"
		},
		{
			13,
			"Castle_Clan"
		},
		{
			14,
			"Battle_Port_Hero01"
		},
		{
			15,
			"Battle_Port_Teacher01"
		},
		{
			16,
			"Spell_Sandstorm"
		},
		{
			17,
			"Spell_Herbs"
		},
		{
			18,
			"Spell_Milk"
		},
		{
			19,
			"Spell_Coffee"
		},
		{
			20,
			"Spell_Petrify"
		},
		{
			22,
			"Battle_Port_Berserker"
		},
		{
			23,
			"Battle_Port_ScorpionHandler"
		}
	};

	/// <summary>
	/// Covers the same keys as unitSpriteNames, plus 21 and 24.
	/// </summary>
	public static Dictionary<int, string> unitFullSpriteName = new Dictionary<int, string>
	{
		{
			0,
			"Mercenary_view"
		},
		{
			1,
			"Archer_view"
		},
		{
			2,
			"Saluki_view"
		},
		{
			3,
			"Giant_view"
		},
		{
			4,
			"Gerbil_view"
		},
		{
			5,
			"Falconer_view"
		},
		{
			6,
			"Rifleman_view"
		},
		{
			7,
			"Dove_view"
		},
		{
			8,
			"GiantFalcon_view"
		},
		{
			9,
			"Camel_view"
		},
		{
			10,
			"Locust_view"
		},
		{
			11,
			"Warrior_view"
		},
		{
			12,
			"SheepRider_view"
		},
		{
			13,
			"CLAN"
		},
		{
			14,
			"Hero_view"
		},
		{
			15,
			"Teacher_view"
		},
		{
			16,
			"Spell_Sandstorm"
		},
		{
			17,
			"Spell_Herbs"
		},
		{
			18,
			"Spell_Milk"
		},
		{
			19,
			"Spell_Coffee"
		},
		{
			20,
			"Spell_Petrify"
		},
		{
			22,
			"Berserker_view"
		},
		{
			23,
			"ScorpionHandler_view"
		},
		{
			21,
			"BerserkerSmall_view"
		},
		{
			24,
			"Scorpion_view"
		}
	};

	/// <summary>
	/// Same keys as unitSpriteNames. Entries 13 to 15 reuse the names from unitFullSpriteName
	/// instead of a Training_Portrait_ name.
	/// </summary>
	public static Dictionary<int, string> unitTrainingSpriteName = new Dictionary<int, string>
	{
		{
			0,
			"Training_Portrait_Mercenary"
		},
		{
			1,
			"Training_Portrait_Archer"
		},
		{
			2,
			"Training_Portrait_Saluki"
		},
		{
			3,
			"Training_Portrait_Giant"
		},
		{
			4,
			"Training_Portrait_Gerbil"
		},
		{
			5,
			"Training_Portrait_Falconer"
		},
		{
			6,
			"Training_Portrait_Rifleman"
		},
		{
			7,
			"Training_Portrait_Dove"
		},
		{
			8,
			"Training_Portrait_GiantFalcon"
		},
		{
			9,
			"Training_Portrait_Camel"
		},
		{
			10,
			"Training_Portrait_Locust"
		},
		{
			11,
			"Training_Portrait_Warrior"
		},
		{
			12,
			"Training_Portrait_SheepRider"
		},
		{
			13,
			"CLAN"
		},
		{
			14,
			"Hero_view"
		},
		{
			15,
			"Teacher_view"
		},
		{
			16,
			"Training_Portrait_Sandstorm"
		},
		{
			17,
			"Training_Portrait_HealingHerbs"
		},
		{
			18,
			"Training_Portrait_Milk"
		},
		{
			19,
			"Training_Portrait_Coffee"
		},
		{
			20,
			"Training_Portrait_Petrify"
		},
		{
			22,
			"Training_Portrait_Berserker"
		},
		{
			23,
			"Training_Portrait_ScorpionHandler"
		}
	};

	public static string[] spellNames = new string[5]
	{
		"Lightning",
		"Healing",
		"Rage",
		"Jump",
		"Freeze"
	};

	/// <summary>
	/// Maps a unit type to a value from 0 to 3. Type 13 is the only entry mapped to 0, and types 16
	/// to 20 and 33 to 36 have no entry.
	/// </summary>
	public static Dictionary<int, int> atlasType = new Dictionary<int, int>
	{
		{
			0,
			1
		},
		{
			1,
			1
		},
		{
			2,
			3
		},
		{
			3,
			2
		},
		{
			4,
			2
		},
		{
			5,
			1
		},
		{
			6,
			3
		},
		{
			7,
			2
		},
		{
			8,
			2
		},
		{
			9,
			3
		},
		{
			10,
			3
		},
		{
			11,
			2
		},
		{
			12,
			3
		},
		{
			13,
			0
		},
		{
			14,
			1
		},
		{
			15,
			3
		},
		{
			22,
			1
		},
		{
			21,
			1
		},
		{
			23,
			1
		},
		{
			24,
			1
		},
		{
			30,
			1
		},
		{
			31,
			3
		},
		{
			32,
			3
		}
	};

	/// <summary>
	/// Sort position per type. Types 22 and 23 sit at 14 and 15, straight after type 12 at position
	/// 13, which pushes types 13 through 20 down to positions 16 through 23.
	/// </summary>
	public static Dictionary<int, int> unitListOrder = new Dictionary<int, int>
	{
		{
			0,
			1
		},
		{
			1,
			2
		},
		{
			2,
			3
		},
		{
			3,
			4
		},
		{
			4,
			5
		},
		{
			5,
			6
		},
		{
			6,
			7
		},
		{
			7,
			8
		},
		{
			8,
			9
		},
		{
			9,
			10
		},
		{
			10,
			11
		},
		{
			11,
			12
		},
		{
			12,
			13
		},
		{
			22,
			14
		},
		{
			23,
			15
		},
		{
			13,
			16
		},
		{
			14,
			17
		},
		{
			15,
			18
		},
		{
			16,
			19
		},
		{
			17,
			20
		},
		{
			18,
			21
		},
		{
			19,
			22
		},
		{
			20,
			23
		}
	};

	/// <summary>
	/// Init maps the text in CSV column 2 to preferredTarget by its index here: "Resources" 0,
	/// "Walls" 1, "Defenses" 2, "Other_Building" 3, and -1 for unmatched text. GetPreferredTarget
	/// handles 0 to 2 and shows the generic text for everything else.
	/// </summary>
	private static string[] targetGroup = new string[4]
	{
		"Resources",
		"Walls",
		"Defenses",
		"Other_Building"
	};

	private static string[] attackList = new string[2]
	{
		"Melee",
		"Ranged"
	};

	/// <summary>
	/// Used for both unitGroup (column 1) and attackTarget (column 5). Array.IndexOf needs an
	/// exact, case-sensitive match.
	/// </summary>
	private static string[] unitList = new string[3]
	{
		"Air",
		"Ground",
		"Total"
	};

	private static string[] damageList = new string[3]
	{
		"Single",
		"Splash",
		"AreaSplash"
	};

	/// <summary>
	/// Shared by every static lookup here. Init clears and refills it, so a second Init replaces
	/// the rows rather than adding to them.
	/// </summary>
	private static List<SoldierReference> listSoldiers = new List<SoldierReference>();

	/// <summary>
	/// Masked property: set stores value ^ random, and get applies ^ random again, which restores
	/// the value because x ^ r ^ r == x. With random 5, setting 3 stores 6 and reading gives 3. If
	/// random changes between the set and the get, the read returns a different number. The other
	/// int properties work the same way.
	/// </summary>
	public int preferredTarget
	{
		get
		{
			return mPreferredTarget ^ UnitTrainingManager.random;
		}
		set
		{
			mPreferredTarget = (value ^ UnitTrainingManager.random);
		}
	}

	public int attackType
	{
		get
		{
			return mAttackType ^ UnitTrainingManager.random;
		}
		set
		{
			mAttackType = (value ^ UnitTrainingManager.random);
		}
	}

	public int attackTarget
	{
		get
		{
			return mAttackTarget ^ UnitTrainingManager.random;
		}
		set
		{
			mAttackTarget = (value ^ UnitTrainingManager.random);
		}
	}

	public int preferredDamageBonus
	{
		get
		{
			return mPreferredDamageBonus ^ UnitTrainingManager.random;
		}
		set
		{
			mPreferredDamageBonus = (value ^ UnitTrainingManager.random);
		}
	}

	public int damageType
	{
		get
		{
			return mDamageType ^ UnitTrainingManager.random;
		}
		set
		{
			mDamageType = (value ^ UnitTrainingManager.random);
		}
	}

	/// <summary>
	/// Float stats are stored without masking, unlike the int properties.
	/// </summary>
	public float damageRadius
	{
		get
		{
			return mDamageRadius;
		}
		set
		{
			mDamageRadius = value;
		}
	}

	public int moveSpeed
	{
		get
		{
			return mMoveSpeed ^ UnitTrainingManager.random;
		}
		set
		{
			mMoveSpeed = (value ^ UnitTrainingManager.random);
		}
	}

	public float attackSpeed
	{
		get
		{
			return mAttackSpeed;
		}
		set
		{
			mAttackSpeed = value;
		}
	}

	public float attackRange
	{
		get
		{
			return mAttackRange;
		}
		set
		{
			mAttackRange = value;
		}
	}

	public int searchRadius
	{
		get
		{
			return mSearchRadius ^ UnitTrainingManager.random;
		}
		set
		{
			mSearchRadius = (value ^ UnitTrainingManager.random);
		}
	}

	public int housingSpace
	{
		get
		{
			return mHousingSpace ^ UnitTrainingManager.random;
		}
		set
		{
			mHousingSpace = (value ^ UnitTrainingManager.random);
		}
	}

	public int trainingTimeSeconds
	{
		get
		{
			return mTrainingTimeSeconds ^ UnitTrainingManager.random;
		}
		set
		{
			mTrainingTimeSeconds = (value ^ UnitTrainingManager.random);
		}
	}

	public int barracksRequireLevel
	{
		get
		{
			return mBarracksRequireLevel ^ UnitTrainingManager.random;
		}
		set
		{
			mBarracksRequireLevel = (value ^ UnitTrainingManager.random);
		}
	}

	public int maxLevel
	{
		get
		{
			return mMaxLevel ^ UnitTrainingManager.random;
		}
		set
		{
			mMaxLevel = (value ^ UnitTrainingManager.random);
		}
	}

	public int summonCooldown
	{
		get
		{
			return mSummonCooldown ^ UnitTrainingManager.random;
		}
		set
		{
			mSummonCooldown = (value ^ UnitTrainingManager.random);
		}
	}

	/// <summary>
	/// unitType and unitGroup are assigned directly. Every other int goes through its setter, so it
	/// is masked with the random value current at construction.
	/// </summary>
	public SoldierReference(int uType, int uGroup, int pTarget, int pDamage, int aType, int aTarget, int dType, float dRadius, int hSpace, int trainTime, int mSpeed, float aSpeed, int barracksRequire, float aRange, int sRadius, int aMaxLevel, int aSummonCooldown)
	{
		unitType = uType;
		unitGroup = uGroup;
		preferredTarget = pTarget;
		preferredDamageBonus = pDamage;
		attackType = aType;
		attackTarget = aTarget;
		damageType = dType;
		damageRadius = dRadius;
		moveSpeed = mSpeed;
		attackSpeed = aSpeed;
		attackRange = aRange;
		// The CSV search radius is stored doubled: a cell of 5 becomes 10. Both SetUnitProperties
		// and GetUnitAttackRange hand out this doubled number.
		searchRadius = sRadius * 2;
		housingSpace = hSpace;
		trainingTimeSeconds = trainTime;
		barracksRequireLevel = barracksRequire;
		maxLevel = aMaxLevel;
		summonCooldown = aSummonCooldown;
	}

	public static void Init(string data)
	{
		listSoldiers.Clear();
		int linecount = 0;
		// Gets the CSV as a row-by-column string grid; linecount receives the number of rows to
		// read.
		string[,] dataReference = CSVReader.GetDataReference("CombatUnits", data, out linecount);
		for (int i = 0; i < linecount; i++)
		{
			// Column 17 is the unit type, and columns 1 to 16 follow the constructor's order of
			// stats. Prefixing "0" lets an empty cell in columns 14 to 17 parse as 0 ("" becomes
			// "0", and "7" becomes "07", which is 7). The other numeric columns throw
			// FormatException on an empty cell, and text columns that match no list entry become
			// -1.
			listSoldiers.Add(new SoldierReference(int.Parse("0" + dataReference[i, 17]), Array.IndexOf(unitList, dataReference[i, 1]), Array.IndexOf(targetGroup, dataReference[i, 2]), int.Parse(dataReference[i, 3]), Array.IndexOf(attackList, dataReference[i, 4]), Array.IndexOf(unitList, dataReference[i, 5]), Array.IndexOf(damageList, dataReference[i, 6]), float.Parse(dataReference[i, 7]), int.Parse(dataReference[i, 8]), int.Parse(dataReference[i, 9]), int.Parse(dataReference[i, 10]), float.Parse(dataReference[i, 11]), int.Parse(dataReference[i, 12]), float.Parse(dataReference[i, 13]), int.Parse("0" + dataReference[i, 14]), int.Parse("0" + dataReference[i, 15]), int.Parse("0" + dataReference[i, 16])));
		}
	}

	/// <summary>
	/// Full property fill for a unit of the given type and level. Every out value starts at zero,
	/// so a type absent from listSoldiers yields all zeros. The loop does not stop at a match, so
	/// with duplicate rows the last one wins.
	/// </summary>
	public static void SetUnitProperties(int unitType, int unitLevel, out int unitGroup, out int unitSpace, out float hitDamage, out float attackSpeed, out float hitTime, out int attackTarget, out float moveSpeed, out float strength, out int preferredTarget, out int damageBonus, out int damageType, out float damageRadius, out int soldierGroup, out float standDistance, out float searchRadius, out float damgeWDeath)
	{
		hitDamage = 0f;
		attackSpeed = 0f;
		hitTime = 0f;
		moveSpeed = 0f;
		strength = 0f;
		damageRadius = 0f;
		standDistance = 0f;
		searchRadius = 0f;
		damgeWDeath = 0f;
		attackTarget = 0;
		preferredTarget = 0;
		damageBonus = 0;
		damageType = 0;
		soldierGroup = 0;
		unitGroup = 0;
		unitSpace = 0;
		for (int i = 0; i < listSoldiers.Count; i++)
		{
			if (listSoldiers[i].unitType == unitType)
			{
				// Damage, hit points and damgeWDeath depend on level and come from
				// SoldierLevelReference; the rest comes from the level-independent row.
				SoldierLevelReference.SetUnitProperties(unitType, unitLevel, out hitDamage, out strength, out damgeWDeath);
				attackSpeed = listSoldiers[i].attackSpeed;
				attackTarget = listSoldiers[i].attackTarget;
				unitGroup = listSoldiers[i].unitGroup;
				unitSpace = listSoldiers[i].housingSpace;
				moveSpeed = listSoldiers[i].moveSpeed;
				preferredTarget = listSoldiers[i].preferredTarget;
				damageBonus = listSoldiers[i].preferredDamageBonus;
				damageType = listSoldiers[i].damageType;
				damageRadius = listSoldiers[i].damageRadius;
				// soldierGroup receives the same unitGroup value as the unitGroup output.
				soldierGroup = listSoldiers[i].unitGroup;
				// standDistance is the CSV attack range, while searchRadius below is the doubled
				// search radius.
				standDistance = listSoldiers[i].attackRange;
				searchRadius = listSoldiers[i].searchRadius;
				hitTime = listSoldiers[i].hitTimes[unitType];
			}
		}
	}

	/// <summary>
	/// Lighter overload with the same scan and zero defaults. Hit points come from
	/// SoldierLevelReference.GetUnitHitPoint, and the int moveSpeed is widened to float.
	/// </summary>
	public static void SetUnitProperties(int unitType, int unitLevel, out float attackSpeed, out float hitTime, out float moveSpeed, out float strength, out float standDistance)
	{
		attackSpeed = 0f;
		hitTime = 0f;
		moveSpeed = 0f;
		strength = 0f;
		standDistance = 0f;
		for (int i = 0; i < listSoldiers.Count; i++)
		{
			if (listSoldiers[i].unitType == unitType)
			{
				attackSpeed = listSoldiers[i].attackSpeed;
				moveSpeed = listSoldiers[i].moveSpeed;
				standDistance = listSoldiers[i].attackRange;
				strength = SoldierLevelReference.GetUnitHitPoint(unitType, unitLevel);
				hitTime = listSoldiers[i].hitTimes[unitType];
			}
		}
	}

	/// <summary>
	/// Summoning overload: the cooldown is the row's int summonCooldown as a float, and the summon
	/// limits come from SoldierLevelReference for the given level. All three stay 0 for an unknown
	/// type.
	/// </summary>
	public static void SetUnitProperties(int unitType, int unitLevel, out float coolDowntime, out int maxSummon, out int maxUnit)
	{
		maxSummon = 0;
		maxUnit = 0;
		coolDowntime = 0f;
		for (int i = 0; i < listSoldiers.Count; i++)
		{
			if (listSoldiers[i].unitType == unitType)
			{
				coolDowntime = listSoldiers[i].summonCooldown;
				SoldierLevelReference.SetUnitProperties(unitType, unitLevel, out maxSummon, out maxUnit);
			}
		}
	}

	/// <summary>
	/// Returns the first matching row, unlike the SetUnitProperties overloads, which keep the last
	/// one. An unknown type is logged and gives null.
	/// </summary>
	public static SoldierReference Get(int type)
	{
		foreach (SoldierReference listSoldier in listSoldiers)
		{
			if (listSoldier.unitType == type)
			{
				return listSoldier;
			}
		}
		Utils.Log("SoldierReference Get Error " + type);
		return null;
	}

	/// <summary>
	/// For an unknown type, the Get… helpers below return fixed fallbacks: 1 for attack speed, 24
	/// for move speed and 0 for the rest.
	/// </summary>
	public static float GetUnitAttackSpeed(int type)
	{
		foreach (SoldierReference listSoldier in listSoldiers)
		{
			if (listSoldier.unitType == type)
			{
				return listSoldier.attackSpeed;
			}
		}
		return 1f;
	}

	public static float GetUnitMoveSpeed(int type)
	{
		foreach (SoldierReference listSoldier in listSoldiers)
		{
			if (listSoldier.unitType == type)
			{
				return listSoldier.moveSpeed;
			}
		}
		return 24f;
	}

	public static int GetUnitGroup(int type)
	{
		foreach (SoldierReference listSoldier in listSoldiers)
		{
			if (listSoldier.unitType == type)
			{
				return listSoldier.unitGroup;
			}
		}
		return 0;
	}

	public static int GetUnitHouseSpace(int type)
	{
		foreach (SoldierReference listSoldier in listSoldiers)
		{
			if (listSoldier.unitType == type)
			{
				return listSoldier.housingSpace;
			}
		}
		return 0;
	}

	public static int GetUnitTargetType(int type)
	{
		foreach (SoldierReference listSoldier in listSoldiers)
		{
			if (listSoldier.unitType == type)
			{
				return listSoldier.attackTarget;
			}
		}
		return 0;
	}

	/// <summary>
	/// Returns the doubled searchRadius, not attackRange: a CSV search radius of 5 gives 10.
	/// </summary>
	public static float GetUnitAttackRange(int type)
	{
		foreach (SoldierReference listSoldier in listSoldiers)
		{
			if (listSoldier.unitType == type)
			{
				return listSoldier.searchRadius;
			}
		}
		return 0f;
	}

	public static string GetTargets(int index)
	{
		// The index is cast to UnitGroup and upper-cased, so 0 looks up "TargetType_AIR" and 1
		// looks up "TargetType_GROUND". A value outside the enum, such as -1, formats as its
		// number and gives "TargetType_-1".
		return Localization.instance.Get("TargetType_" + ((UnitGroup)index).ToString().ToUpper(), false);
	}

	public static string GetPreferredTarget(SoldierReference unitRef)
	{
		// damageBonus is registered before any branch, so it is set whichever string is chosen.
		UIVariables.AddVar("damageBonus", unitRef.preferredDamageBonus.ToString());
		if (unitRef.preferredTarget == 0)
		{
			return StringProcessor.GetProcessString("PreferredTarget_RESOURCES", true);
		}
		if (unitRef.preferredTarget == 1)
		{
			return StringProcessor.GetProcessString("PreferredTarget_WALL", true);
		}
		if (unitRef.preferredTarget == 2)
		{
			// A defenses preference with a bonus of 2 or more uses the processed
			// PreferredTarget_DEFENSES text. With a bonus of 1 or less, it falls back to the plain
			// store-panel label.
			if (unitRef.preferredDamageBonus > 1)
			{
				return StringProcessor.GetProcessString("PreferredTarget_DEFENSES", true);
			}
			return Localization.instance.Get("StorePanel_ButtonDefenses", false);
		}
		// Reached for any other value, such as 3 for "Other_Building" or -1 for unmatched CSV
		// text.
		return StringProcessor.GetProcessString("PreferredTarget_ANY", true);
	}

	public static string GetDamageType(int index)
	{
		// Member names are used as they are, not upper-cased: 2 gives "DamageType_AREA_SPLASH".
		return Localization.instance.Get("DamageType_" + ((DamageType)index).ToString(), false);
	}

	/// <summary>
	/// Maps a unit's level to a prefab level number, using threshold ladders shared by groups of
	/// types. Type 13 and negative types have no case and keep the starting 1.
	/// </summary>
	public static int GetPrefabLevel(int unitType, int unitLevel)
	{
		// Types 16 and above return 1 here before the switch runs, except those with their own case.
		if (unitType >= 16 && unitType != 21 && unitType != 22 && unitType != 34)
		{
			return 1;
		}
		int result = 1;
		switch (unitType)
		{
		case 0:
		case 1:
		case 3:
		case 5:
		case 21:
		case 22:
		case 34:
		{
			// Levels 1 to 2 give 1, 3 to 4 give 2, 5 gives 3, and 6 or more give 4. Case 6 below
			// uses the same thresholds.
			if (unitLevel <= 2)
			{
				result = 1;
				break;
			}
			if (unitLevel <= 4)
			{
				result = 2;
				break;
			}
			if (unitLevel <= 5)
			{
				result = 3;
				break;
			}
			result = 4;
			break;
		}
		case 8:
		case 9:
			// Types 8 and 9 use the level itself, so level 3 gives 3 and level 0 gives 0.
			result = unitLevel;
			break;
		case 2:
		case 4:
		case 10:
		case 12:
			// Three steps: levels up to 2 give 1, 3 to 4 give 2, and 5 or more give 3.
			if (unitLevel <= 2)
			{
				result = 1;
			}
			else if (unitLevel <= 4)
			{
				result = 2;
			}
			else
			{
				result = 3;
			}
			break;
		case 6:
			if (unitLevel <= 2)
			{
				result = 1;
			}
			else if (unitLevel <= 4)
			{
				result = 2;
			}
			else if (unitLevel <= 5)
			{
				result = 3;
			}
			else
			{
				result = 4;
			}
			break;
		case 7:
		case 11:
			if (unitLevel <= 2)
			{
				result = 1;
			}
			else
			{
				result = 2;
			}
			break;
		// Heroes use wider bands: levels 1 to 9 give 1, 10 to 19 give 2, and 20 or more give 3.
		case 14:
		case 15:
			if (unitLevel <= 9)
			{
				result = 1;
			}
			else if (unitLevel <= 19)
			{
				result = 2;
			}
			else
			{
				result = 3;
			}
			break;
		}
		return result;
	}

	public static bool Unlocked(int type, int barrackLevel)
	{
		// For a type not loaded by Init, Get returns null and the member access throws
		// NullReferenceException.
		return barrackLevel >= Get(type).barracksRequireLevel;
	}

	/// <summary>
	/// Linear scan of both barracks arrays. Heroes, the clan castle and types such as 24 or 30 are
	/// not listed, so they return false.
	/// </summary>
	public static bool IsSoldier(int uType)
	{
		for (int i = 0; i < barrackUnits.Length; i++)
		{
			if (uType == (int)barrackUnits[i])
			{
				return true;
			}
		}
		for (int j = 0; j < darkBarrackUnits.Length; j++)
		{
			if (uType == (int)darkBarrackUnits[j])
			{
				return true;
			}
		}
		return false;
	}

	public static bool IsHeroes(int uType)
	{
		if (uType != 14 && uType != 15)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// True for barracks units, the two heroes (14, 15) and the clan castle (13).
	/// </summary>
	public static bool IsHeroesSoldierClanCastle(int uType)
	{
		if (IsSoldier(uType))
		{
			return true;
		}
		if (IsHeroes(uType))
		{
			return true;
		}
		if (uType == 13)
		{
			return true;
		}
		return false;
	}
}

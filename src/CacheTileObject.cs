/*
 * Keeps a pool of TileObject components, each tagged with a TileObject.Type, so that placed tiles
 * can be reused instead of rebuilt. PreLoad fills the pool once: for each type value in two fixed
 * ranges it gets an object through GetTileObject, preloads its building prefab, stamps the type
 * and hands it to AddToTileObjectList. GetTileObject takes the first pooled object whose type
 * matches, resets it and removes it from the pool, or builds a new GameObject with the component
 * for that type when none matches. AddToTileObjectList returns objects to the pool under this
 * component's transform. The scratch field tmpTileObject is shared by PreLoad and GetTileObject.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

/// <summary>
/// Pooled objects live in listTileObjects and are parented to this component's transform while they
/// wait to be reused.
/// </summary>
public class CacheTileObject : Singleton<CacheTileObject>
{
	/// <summary>
	/// Static, so once PreLoad has finished it skips its loops for the rest of the run, even on a
	/// different CacheTileObject instance.
	/// </summary>
	public static bool preloaded;
	/// <summary>
	/// Scratch slot written by GetTileObject and then read by PreLoad after the call returns; it
	/// holds no meaning between calls.
	/// </summary>
	private TileObject tmpTileObject;

	private Transform tileObjectCache;
	private bool inited = false;

	/// <summary>
	/// Several objects of the same type may sit here at once; GetTileObject hands out the one with
	/// the lowest index first.
	/// </summary>
	public List<TileObject> listTileObjects = new List<TileObject>();

	/// <summary>
	/// Scratch slot for the BuildingReference looked up for each type inside PreLoad.
	/// </summary>
	private BuildingReference reference;

	/// <summary>
	/// Awake has no guard, so if several CacheTileObject components exist, the last one to wake
	/// becomes Instance.
	/// </summary>
	public void Awake()
	{
		Instance = this;	
	}
	
	/// <summary>
	/// Stays null until the first Awake runs, so nothing should reach this pool through Instance
	/// before then.
	/// </summary>
	static public CacheTileObject Instance = null;
	
	/// <summary>
	/// Builds one pooled object per type value in the two ranges below, giving 32 + 17 = 49 objects
	/// in all on the first successful call.
	/// </summary>
	public void PreLoad()
	{
		// The flag is set only after both loops finish, so if one throws partway through, the next
		// call starts again from value 0 and the pool gets extra copies of the early types.
		if (!preloaded) {
			// Covers type values 0 through 31 inclusive, which is 32 iterations.
			for (int i = 0; i <= 31; i++) {
				// The pool is normally empty for this type, so a new object is built. If one of
				// this type is already pooled, it is taken out, reset and then added back, so the
				// count for that type stays the same.
				tmpTileObject = GetTileObject((TileObject.Type)i);	
				// The lookup is made with the second argument fixed at 1, and its prefabName is
				// used for preloading just below.
				reference = BuildingReference.Get((TileObject.Type)i,1);
				tmpTileObject.PreloadBuildingPrefab(reference.prefabName);		
				// Stamping the type here is what lets later GetTileObject searches match this
				// object. This matters for objects from the default branch, which never set a type
				// of their own.
				tmpTileObject.type = (TileObject.Type)i;
				// Returning the object to the pool is what makes it available to later
				// GetTileObject calls.
				AddToTileObjectList(tmpTileObject);
			}

			// Covers type values 2000 through 2016 inclusive, which is 17 iterations. Casting an
			// int that names no enum member is legal in C#, and such a value reaches the default
			// branch of GetTileObject.
			for (int i = 2000;i<=2016;i++) {
				tmpTileObject = GetTileObject((TileObject.Type)i);	
				reference = BuildingReference.Get((TileObject.Type)i,1);
				tmpTileObject.PreloadBuildingPrefab(reference.prefabName);		
				tmpTileObject.type = (TileObject.Type)i;
				AddToTileObjectList(tmpTileObject);
			}
			preloaded = true;
		}
	}

	/// <summary>
	/// Does not check for duplicates or deactivate anything: an object added twice is listed twice
	/// and can be handed out twice.
	/// </summary>
	public void AddToTileObjectList(TileObject obj)
	{
		// Reparenting gathers every pooled object under this component in the scene hierarchy.
		obj.transform.parent = transform;
		listTileObjects.Add(obj);	
	}

	/// <summary>
	/// Builds or reuses an object. Example: with the pool holding [Cannon, Wall, Wall], a request
	/// for WALL stops at index 1, resets that Wall and removes it, leaving [Cannon, Wall].
	/// </summary>
	public TileObject GetTileObject(TileObject.Type type)
	{
		// The size is read once, which is fine because the list is not changed inside the search
		// loop.
		int size = listTileObjects.Count;
		// With an empty pool the loop never runs, index stays -1 and a new object is built.
		tmpTileObject = null;
		int index = -1;
		// This is a linear scan, and the first match wins.
		for (int i = 0; i < size; i++) {
			tmpTileObject = (TileObject)listTileObjects[i];
			if (tmpTileObject.type == type) {
				index = i;
				break;		
			}	
		}
		// When nothing matches, tmpTileObject still points at the last element scanned. Every
		// switch branch, including the default, overwrites it, so that leftover is never returned.
		if (index != -1) {		
			// Only reused objects are reset. A newly built object starts from whatever state its
			// component gives it.
			tmpTileObject.ResetAllVariables();			
			// Removing the object means the caller owns it until it is passed back through
			// AddToTileObjectList.
			listTileObjects.RemoveAt(index);
		} else {
			// The string passed to each GameObject constructor only names the scene object. The
			// component type, and SetType where present, decide what the object is. Names repeat
			// (every flag is "Flag"), so only the type field can tell objects apart.
			switch (type) {
				case TileObject.Type.TOWN_HALL:
					// Types with their own component class need no SetType call; their class alone
					// sets them apart here.
					tmpTileObject = new GameObject ("Town Hall", typeof(TownHall)).GetComponent<TownHall>();
					break;
				case TileObject.Type.CLAN_CASTLE:
					tmpTileObject = new GameObject ("Majlis", typeof(ClanCastle)).GetComponent<ClanCastle>();
					break;
				case TileObject.Type.WALL:
					tmpTileObject = new GameObject ("Wall", typeof(Wall)).GetComponent<Wall>();
					break;
				case TileObject.Type.ELIXIR_COLLECTOR:
					tmpTileObject = new GameObject ("ElixirCollector", typeof(ElixirCollector)).GetComponent<ElixirCollector>();
					break;
				case TileObject.Type.ELIXIR_STORAGE:
					tmpTileObject = new GameObject ("ElixirStorage", typeof(ElixirStorage)).GetComponent<ElixirStorage>();
					break;
				case TileObject.Type.GOLD_MINE:
					tmpTileObject = new GameObject ("GoldMine", typeof(GoldMine)).GetComponent<GoldMine>();
					break;
				case TileObject.Type.GOLD_STORAGE:
					tmpTileObject = new GameObject ("GoldStorage", typeof(GoldStorage)).GetComponent<GoldStorage>();
					break;
				case TileObject.Type.DARK_ELIXIR_DRILL:
					tmpTileObject = new GameObject ("DarkElixirDrill", typeof(DarkElixirDrill)).GetComponent<DarkElixirDrill>();
					break;
				case TileObject.Type.DARK_ELIXIR_STORAGE:
					tmpTileObject = new GameObject ("DarkElixirStorage", typeof(DarkElixirStorage)).GetComponent<DarkElixirStorage>();
					break;
				case TileObject.Type.BUILDERS_HUT:
					tmpTileObject = new GameObject ("BuildersHut", typeof(BuildersHut)).GetComponent<BuildersHut>();
					break;
				case TileObject.Type.ARCHER_QUEEN_ALTAR:
					tmpTileObject = new GameObject ("TeacherOasis", typeof(ArcherQueenAltar)).GetComponent<ArcherQueenAltar>();
					break;
				case TileObject.Type.ARMY_CAMP:
					tmpTileObject = new GameObject ("ArmyCamp", typeof(ArmyCamp)).GetComponent<ArmyCamp>();
					break;
				case TileObject.Type.BARBARIAN_KING_ALTAR:
					tmpTileObject = new GameObject ("HeroOasis", typeof(BarbarianKingAltar)).GetComponent<BarbarianKingAltar>();
					break;
				case TileObject.Type.BARRACK:
					tmpTileObject = new GameObject ("Barrack", typeof(Barrack)).GetComponent<Barrack>();
					break;
				case TileObject.Type.DARK_BARRACK:
					tmpTileObject = new GameObject ("DarkBarrack", typeof(DarkBarrack)).GetComponent<DarkBarrack>();
					break;
				case TileObject.Type.LABORATORY:
					tmpTileObject = new GameObject ("Laboratory", typeof(Laboratory)).GetComponent<Laboratory>();
					break;
				case TileObject.Type.SPELL_FACTORY:
					tmpTileObject = new GameObject ("SpellFactory", typeof(SpellFactory)).GetComponent<SpellFactory>();
					break;	
				case TileObject.Type.FLAG:
					// Decorations serves many types, so SetType records which one this object is.
					// The chained result is what gets stored, so SetType must yield the component
					// itself.
					tmpTileObject = new GameObject ("Flag", typeof(Decorations)).GetComponent<Decorations>().SetType(TileObject.Type.FLAG);
					break;
				case TileObject.Type.FLAG_ABUDHABI:
					tmpTileObject = new GameObject ("Flag", typeof(Decorations)).GetComponent<Decorations>().SetType(TileObject.Type.FLAG_ABUDHABI);
					break;
				case TileObject.Type.FLAG_BAHRAIN:
					tmpTileObject = new GameObject ("Flag", typeof(Decorations)).GetComponent<Decorations>().SetType(TileObject.Type.FLAG_BAHRAIN);
					break;
				case TileObject.Type.FLAG_BAHRAIN2:
					tmpTileObject = new GameObject ("Flag", typeof(Decorations)).GetComponent<Decorations>().SetType(TileObject.Type.FLAG_BAHRAIN2);
					break;
				case TileObject.Type.FLAG_EGYPT:
					tmpTileObject = new GameObject ("Flag", typeof(Decorations)).GetComponent<Decorations>().SetType(TileObject.Type.FLAG_EGYPT);
					break;
				case TileObject.Type.FLAG_FUJAIRAH:
					tmpTileObject = new GameObject ("Flag", typeof(Decorations)).GetComponent<Decorations>().SetType(TileObject.Type.FLAG_FUJAIRAH);
					break;
				case TileObject.Type.FLAG_HAIL:
					tmpTileObject = new GameObject ("Flag", typeof(Decorations)).GetComponent<Decorations>().SetType(TileObject.Type.FLAG_HAIL);
					break;
				case TileObject.Type.FLAG_HEJAZ:
					tmpTileObject = new GameObject ("Flag", typeof(Decorations)).GetComponent<Decorations>().SetType(TileObject.Type.FLAG_HEJAZ);
					break;
				case TileObject.Type.FLAG_JORDAN1:
					tmpTileObject = new GameObject ("Flag", typeof(Decorations)).GetComponent<Decorations>().SetType(TileObject.Type.FLAG_JORDAN1);
					break;
				case TileObject.Type.FLAG_JORDAN2:
					tmpTileObject = new GameObject ("Flag", typeof(Decorations)).GetComponent<Decorations>().SetType(TileObject.Type.FLAG_JORDAN2);
					break;
				case TileObject.Type.FLAG_KUWAIT1:
					tmpTileObject = new GameObject ("Flag", typeof(Decorations)).GetComponent<Decorations>().SetType(TileObject.Type.FLAG_KUWAIT1);
					break;
				case TileObject.Type.FLAG_KUWAIT2:
					tmpTileObject = new GameObject ("Flag", typeof(Decorations)).GetComponent<Decorations>().SetType(TileObject.Type.FLAG_KUWAIT2);
					break;
				case TileObject.Type.FLAG_OMAN:
					tmpTileObject = new GameObject ("Flag", typeof(Decorations)).GetComponent<Decorations>().SetType(TileObject.Type.FLAG_OMAN);
					break;
				case TileObject.Type.FLAG_QATAR1:
					tmpTileObject = new GameObject ("Flag", typeof(Decorations)).GetComponent<Decorations>().SetType(TileObject.Type.FLAG_QATAR1);
					break;
				case TileObject.Type.FLAG_QATAR2:
					tmpTileObject = new GameObject ("Flag", typeof(Decorations)).GetComponent<Decorations>().SetType(TileObject.Type.FLAG_QATAR2);
					break;
				case TileObject.Type.FLAG_SAUDI1:
					tmpTileObject = new GameObject ("Flag", typeof(Decorations)).GetComponent<Decorations>().SetType(TileObject.Type.FLAG_SAUDI1);
					break;
				case TileObject.Type.FLAG_SAUDI2:
					tmpTileObject = new GameObject ("Flag", typeof(Decorations)).GetComponent<Decorations>().SetType(TileObject.Type.FLAG_SAUDI2);
					break;
				case TileObject.Type.FLAG_SAUDI3:
					tmpTileObject = new GameObject ("Flag", typeof(Decorations)).GetComponent<Decorations>().SetType(TileObject.Type.FLAG_SAUDI3);
					break;
				case TileObject.Type.FLAG_SAUDI4:
					tmpTileObject = new GameObject ("Flag", typeof(Decorations)).GetComponent<Decorations>().SetType(TileObject.Type.FLAG_SAUDI4);
					break;
				case TileObject.Type.FLAG_SAUDI5:
					tmpTileObject = new GameObject ("Flag", typeof(Decorations)).GetComponent<Decorations>().SetType(TileObject.Type.FLAG_SAUDI5);
					break;
				case TileObject.Type.FLAG_SYRIA:
					tmpTileObject = new GameObject ("Flag", typeof(Decorations)).GetComponent<Decorations>().SetType(TileObject.Type.FLAG_SYRIA);
					break;
				case TileObject.Type.FLAG_UAE:
					tmpTileObject = new GameObject ("Flag", typeof(Decorations)).GetComponent<Decorations>().SetType(TileObject.Type.FLAG_UAE);
					break;
				case TileObject.Type.FLAG_UMMALQUWAIN:
					tmpTileObject = new GameObject ("Flag", typeof(Decorations)).GetComponent<Decorations>().SetType(TileObject.Type.FLAG_UMMALQUWAIN);
					break;
				case TileObject.Type.STATUE:
					tmpTileObject = new GameObject ("Statue", typeof(Decorations)).GetComponent<Decorations>().SetType(TileObject.Type.STATUE);
					break;
				case TileObject.Type.FLOWER:
					tmpTileObject = new GameObject ("Flower", typeof(Decorations)).GetComponent<Decorations>().SetType(TileObject.Type.FLOWER);
					break;
				case TileObject.Type.TORCH:
					tmpTileObject = new GameObject ("Torch", typeof(Decorations)).GetComponent<Decorations>().SetType(TileObject.Type.TORCH);
					break;
				case TileObject.Type.FLOWER_BED1:
					tmpTileObject = new GameObject ("FlowerBed1", typeof(Decorations)).GetComponent<Decorations>().SetType(TileObject.Type.FLOWER_BED1);
					break;
				case TileObject.Type.FLOWER_BED2:
					tmpTileObject = new GameObject ("FlowerBed2", typeof(Decorations)).GetComponent<Decorations>().SetType(TileObject.Type.FLOWER_BED2);
					break;
				case TileObject.Type.FLOWER_BED3:
					tmpTileObject = new GameObject ("FlowerBed3", typeof(Decorations)).GetComponent<Decorations>().SetType(TileObject.Type.FLOWER_BED3);
					break;
				case TileObject.Type.PALM_TREE:
					tmpTileObject = new GameObject ("DecoPalm", typeof(Decorations)).GetComponent<Decorations>().SetType(TileObject.Type.PALM_TREE);
					break;
				case TileObject.Type.RALLY_FLAG:
					tmpTileObject = new GameObject ("RallyFlag", typeof(Decorations)).GetComponent<Decorations>().SetType(TileObject.Type.RALLY_FLAG);
					break;
				case TileObject.Type.BOWL_OF_DATES:
					tmpTileObject = new GameObject ("BowlOfDates", typeof(Decorations)).GetComponent<Decorations>().SetType(TileObject.Type.BOWL_OF_DATES);
					break;
				case TileObject.Type.GIANT_LANTERN:
					tmpTileObject = new GameObject ("GiantLantern", typeof(Decorations)).GetComponent<Decorations>().SetType(TileObject.Type.GIANT_LANTERN);
					break;
				case TileObject.Type.JUG_OF_BUTTERMILK:
					tmpTileObject = new GameObject ("JugOfButtermilk", typeof(Decorations)).GetComponent<Decorations>().SetType(TileObject.Type.JUG_OF_BUTTERMILK);
					break;
				case TileObject.Type.LANTERNS:
					tmpTileObject = new GameObject ("Lanterns", typeof(Decorations)).GetComponent<Decorations>().SetType(TileObject.Type.LANTERNS);
					break;
				case TileObject.Type.STRING_OF_LANTERNS:
					tmpTileObject = new GameObject ("StringOfLanterns", typeof(Decorations)).GetComponent<Decorations>().SetType(TileObject.Type.STRING_OF_LANTERNS);
					break;
				case TileObject.Type.RAMADAN_CROSSSWORDS:
					tmpTileObject = new GameObject ("CrossSwords", typeof(Decorations)).GetComponent<Decorations>().SetType(TileObject.Type.RAMADAN_CROSSSWORDS);
					break;
				case TileObject.Type.RAMADAN_JAR:
					tmpTileObject = new GameObject ("Jar", typeof(Decorations)).GetComponent<Decorations>().SetType(TileObject.Type.RAMADAN_JAR);
					break;
				case TileObject.Type.RAMADAN_GULABJAMUN:
					tmpTileObject = new GameObject ("GulabJamun", typeof(Decorations)).GetComponent<Decorations>().SetType(TileObject.Type.RAMADAN_GULABJAMUN);
					break;
				case TileObject.Type.RAMADAN_RADIO:
					tmpTileObject = new GameObject ("Radio", typeof(Decorations)).GetComponent<Decorations>().SetType(TileObject.Type.RAMADAN_RADIO);
					break;
				case TileObject.Type.CAMP_DEAD_PALM:
					tmpTileObject = new GameObject ("SP_DeadPalm", typeof(Decorations)).GetComponent<Decorations>().SetType(TileObject.Type.CAMP_DEAD_PALM);
					break;
				case TileObject.Type.CAMP_FLAG:
					tmpTileObject = new GameObject ("SP_Flag", typeof(Decorations)).GetComponent<Decorations>().SetType(TileObject.Type.CAMP_FLAG);
					break;
				case TileObject.Type.CAMP_RALLY_FLAG:
					tmpTileObject = new GameObject ("SP_RallyFlag", typeof(Decorations)).GetComponent<Decorations>().SetType(TileObject.Type.CAMP_RALLY_FLAG);
					break;
				case TileObject.Type.CAMP_ROCK_LARGE:
					tmpTileObject = new GameObject ("SP_RockLarge", typeof(Decorations)).GetComponent<Decorations>().SetType(TileObject.Type.CAMP_ROCK_LARGE);
					break;
				case TileObject.Type.CAMP_ROCK_MEDIUM:
					tmpTileObject = new GameObject ("SP_RockMedium", typeof(Decorations)).GetComponent<Decorations>().SetType(TileObject.Type.CAMP_ROCK_MEDIUM);
					break;
				case TileObject.Type.CAMP_ROCK_GROUP:
					tmpTileObject = new GameObject ("SP_RocksGroup", typeof(Decorations)).GetComponent<Decorations>().SetType(TileObject.Type.CAMP_ROCK_GROUP);
					break;
				case TileObject.Type.CAMP_ROCK_SMALL:
					tmpTileObject = new GameObject ("SP_RockSmall", typeof(Decorations)).GetComponent<Decorations>().SetType(TileObject.Type.CAMP_ROCK_SMALL);
					break;
				case TileObject.Type.CAMP_SKULL:
					tmpTileObject = new GameObject ("SP_Skull", typeof(Decorations)).GetComponent<Decorations>().SetType(TileObject.Type.CAMP_SKULL);
					break;
				case TileObject.Type.CAMP_TORCH:
					tmpTileObject = new GameObject ("SP_Torch", typeof(Decorations)).GetComponent<Decorations>().SetType(TileObject.Type.CAMP_TORCH);
					break;
				case TileObject.Type.CAMP_TREE:
					tmpTileObject = new GameObject ("SP_Tree", typeof(Decorations)).GetComponent<Decorations>().SetType(TileObject.Type.CAMP_TREE);
					break;
				case TileObject.Type.CAMP_CAMEL_SKELETON:
					tmpTileObject = new GameObject ("CamelSkeleton", typeof(Decorations)).GetComponent<Decorations>().SetType(TileObject.Type.CAMP_CAMEL_SKELETON);
					break;
				case TileObject.Type.SMALL_TENT:
					// The two tents get their own component classes rather than Decorations,
					// unlike the other camp items above.
					tmpTileObject = new GameObject ("SP_SmallTent", typeof(SmallTent)).GetComponent<SmallTent>();
					break;
				case TileObject.Type.COLONIAL_TENT:
					tmpTileObject = new GameObject ("SP_ColonialTent", typeof(ColonialTent)).GetComponent<ColonialTent>();
					break;
				case TileObject.Type.ARCHER_TOWER:
					// Defensive buildings and traps from here to BOMB each get a dedicated
					// component class.
					tmpTileObject = new GameObject ("Archer Tower", typeof(ArcherTower)).GetComponent<ArcherTower>();
					break;
				case TileObject.Type.CANNON:
					tmpTileObject = new GameObject ("Cannon", typeof(Cannon)).GetComponent<Cannon>();
					break;
				case TileObject.Type.HIDDEN_TESLA:
					tmpTileObject = new GameObject ("HiddenTesla", typeof(HiddenTesla)).GetComponent<HiddenTesla>();
					break;
				case TileObject.Type.MORTAR:
					tmpTileObject = new GameObject ("Mortar", typeof(Mortar)).GetComponent<Mortar>();
					break;
				case TileObject.Type.WIZARD_TOWER:
					tmpTileObject = new GameObject ("BomberTower", typeof(WizardTower)).GetComponent<WizardTower>();
					break;
				case TileObject.Type.X_BOW:
					tmpTileObject = new GameObject ("XBow", typeof(XBow)).GetComponent<XBow>();
					break;
				case TileObject.Type.INFERNO_TOWER:
					tmpTileObject = new GameObject ("FireTower", typeof(FireTower)).GetComponent<FireTower>();
					break;
				case TileObject.Type.GIANT_BOMB:
					tmpTileObject = new GameObject ("GiantBomb", typeof(GiantBomb)).GetComponent<GiantBomb>();
					break;
				case TileObject.Type.SEEKING_AIR_MINE:
					tmpTileObject = new GameObject ("KamikazePigeon", typeof(SeekingAirBomb)).GetComponent<SeekingAirBomb>();
					break;
				case TileObject.Type.SPRING_TRAP:
					tmpTileObject = new GameObject ("SpringTrap", typeof(SpringTrap)).GetComponent<SpringTrap>();
					break;
				case TileObject.Type.AIR_BOMB:
					tmpTileObject = new GameObject ("PigeonBomb", typeof(AirBomb)).GetComponent<AirBomb>();
					break;
				case TileObject.Type.AIR_DEFENSE:
					tmpTileObject = new GameObject ("RockThrower", typeof(AirDefense)).GetComponent<AirDefense>();
					break;
				case TileObject.Type.BOMB:
					tmpTileObject = new GameObject ("Bomb", typeof(Bomb)).GetComponent<Bomb>();
					break;
				case TileObject.Type.MUSHROOM:
					// Obstacle works like Decorations: one class for many types, with SetType
					// selecting the variant.
					tmpTileObject = new GameObject ("Bush2", typeof(Obstacle)).GetComponent<Obstacle>().SetType(TileObject.Type.MUSHROOM);
					break;
				case TileObject.Type.BUSH:
					tmpTileObject = new GameObject ("Bush1", typeof(Obstacle)).GetComponent<Obstacle>().SetType(TileObject.Type.BUSH);
					break;
				case TileObject.Type.TRUNK1:
					tmpTileObject = new GameObject ("Tree", typeof(Obstacle)).GetComponent<Obstacle>().SetType(TileObject.Type.TRUNK1);
					break;
				case TileObject.Type.TRUNK2:
					tmpTileObject = new GameObject ("DeadPalm", typeof(Obstacle)).GetComponent<Obstacle>().SetType(TileObject.Type.TRUNK2);
					break;
				case TileObject.Type.TRUNK_FALLEN:
					// This uses the same scene name as CAMP_CAMEL_SKELETON above, but the
					// component is Obstacle instead of Decorations.
					tmpTileObject = new GameObject ("CamelSkeleton", typeof(Obstacle)).GetComponent<Obstacle>().SetType(TileObject.Type.TRUNK_FALLEN);
					break;
				case TileObject.Type.SMALL_TREE:
					tmpTileObject = new GameObject ("MiniPalm", typeof(Obstacle)).GetComponent<Obstacle>().SetType(TileObject.Type.SMALL_TREE);
					break;
				case TileObject.Type.MEDIUM_TREE:
					tmpTileObject = new GameObject ("PalmTree", typeof(Obstacle)).GetComponent<Obstacle>().SetType(TileObject.Type.MEDIUM_TREE);
					break;
				case TileObject.Type.LARGE_TREE:
					tmpTileObject = new GameObject ("PalmGroup", typeof(Obstacle)).GetComponent<Obstacle>().SetType(TileObject.Type.LARGE_TREE);
					break;
				case TileObject.Type.SMALL_STONE1:
					tmpTileObject = new GameObject ("SmallRock", typeof(Obstacle)).GetComponent<Obstacle>().SetType(TileObject.Type.SMALL_STONE1);
					break;
				case TileObject.Type.SMALL_STONE2:
					tmpTileObject = new GameObject ("XSmallRocks", typeof(Obstacle)).GetComponent<Obstacle>().SetType(TileObject.Type.SMALL_STONE2);
					break;
				case TileObject.Type.SMALL_STONE3:
					tmpTileObject = new GameObject ("TinyRocks", typeof(Obstacle)).GetComponent<Obstacle>().SetType(TileObject.Type.SMALL_STONE3);
					break;
				case TileObject.Type.SMALL_STONE4:
					tmpTileObject = new GameObject ("CrackedRock", typeof(Obstacle)).GetComponent<Obstacle>().SetType(TileObject.Type.SMALL_STONE4);
					break;
				case TileObject.Type.PILLAR_STONE:
					tmpTileObject = new GameObject ("MediumRock", typeof(Obstacle)).GetComponent<Obstacle>().SetType(TileObject.Type.PILLAR_STONE);
					break;
				case TileObject.Type.LARGE_STONE:
					tmpTileObject = new GameObject ("LargeRock", typeof(Obstacle)).GetComponent<Obstacle>().SetType(TileObject.Type.LARGE_STONE);
					break;
                case TileObject.Type.TOMB_STONE:
                    tmpTileObject = new GameObject("Grave_Light", typeof(Obstacle)).GetComponent<Obstacle>().SetType(TileObject.Type.TOMB_STONE);
                    break;
                case TileObject.Type.DARK_TOMB_STONE:
                    tmpTileObject = new GameObject("Grave_Dark", typeof(Obstacle)).GetComponent<Obstacle>().SetType(TileObject.Type.DARK_TOMB_STONE);
                    break;
                    case TileObject.Type.BOX_OF_PEARLS:
                    tmpTileObject = new GameObject("BoxOfPearls", typeof(Obstacle)).GetComponent<Obstacle>().SetType(TileObject.Type.BOX_OF_PEARLS);
                    break;
                   
				// Any type without a case, including int values cast to the enum, gets a bare
				// TileObject whose type field is not set here.
				default:
					tmpTileObject = new GameObject ("TileObject", typeof(TileObject)).GetComponent<TileObject>();
				break;
			}
		}
		// The caller gets either a reset pooled object or a new one, never null, because every
		// branch assigns one.
		return tmpTileObject;
	}
}

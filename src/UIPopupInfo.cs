/*
 * Shows either the live stats (INFO) or a current-versus-next-level comparison (UPGRADE) for the
 * tile held in the static selectedTile, along with its troop, spell or unlock lists. Init caches
 * child widgets by fixed paths and wires the buttons. SetContent then draws the icon, title,
 * description and defense table, and SetBars spawns one pooled row per selectedTile.infoBarTypes
 * entry, filled by SetInfoBar or SetUpgradeBar through shared fields. Labels get their values
 * through UIVariables and ProcessString, in reversed order outside English. UpdateHealthProgress
 * and UpdateCampTroop reuse row widgets captured during SetContent, and HandleClosePopupCallback
 * ends each use by destroying the popup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Derives from Popup and overrides its open and close hooks; Instance points at the last
/// initialised popup. Init and many methods read the static selectedTile, so it has to be assigned
/// before Init and kept for as long as the popup is open.
/// </summary>
public class UIPopupInfo : Popup
{
	/// <summary>
	/// INFO shows live values of the current level and, for some buildings, a list of their
	/// contents; UPGRADE shows current against next-level values, the price, build time and what
	/// the next level unlocks. SetContent stores the choice in popupType and isUpgrading.
	/// </summary>
	public enum PopupType
	{
		INFO,
		UPGRADE
	}
	
	public enum ItemType
	{
		BUILDING,
		UNIT,
		SPELL
	}
	
	/// <summary>
	/// The ordinal of each value indexes iconArray, whose entries are in the same order. The
	/// upper-cased name builds the label key, e.g. HIT_POINT gives "InfoBarRow_HIT_POINT" and
	/// REGEN_TIME_spell gives "InfoBarRow_REGEN_TIME_SPELL". Reordering or inserting members shifts
	/// every icon lookup, and renaming one changes its localization key.
	/// </summary>
	public enum BarType
	{
		DAMAGE_PER_SEC,
		DAMAGE_BOOST,
		DARK_WATER_CAP,
		DARK_WARTER_PROD_RATE,
		DARK_WATER_STORAGE_CAPACITY,
		GOLD_CAP,
		GOLD_PROD_RATE,
		GOLD_STORAGE_CAPACITY,
		WATER_CAP,
		WATER_PROD_RATE,
		WATER_STORAGE_CAPACITY,
		SPELL_CAP,
		HEAL,
		HIT_POINT,
		REGEN_TIME,
		SPEED_BOOST,
		SIZE_LIMIT,
		TROOP_CAP,
		CLAN_TROOP_CAP,
		TOTAL_HEAL,
		TOTAL_DAMAGE,
		COST_GOLD,
		COST_WATER,
		COST_DARK_WATER,
		REGEN_TIME_spell,
		TRAINING_CAPACITY,
		LOADING_COST,
		DAMAGE,
		DAMAGE_AREA,
		REARM_COST,
		ABILITY_LEVEL,
		DAMAGE_INCREASE,
		HEALTH_RECOVERY,
		SPEED_INCREASE,
		SUMMON_UNIT,
		ABILITY_TIME,
		NUMBER_TARGET,
		SPELL_DURATION,
		MAX_SUMMONED_UNITS,
		WAR_GOLD,
		WAR_WATER,
		WAR_DARK_WATER
	}
	
	/// <summary>
	/// Maps a tile type, cast to int, to the sprite shown for it in the town hall unlock list.
	/// Several types share one sprite: every rally flag colour maps to "RallyFlag", and ARMY_CAMP,
	/// BARRACK and DARK_BARRACK all map to "TrainingGround". A type missing from the table gives
	/// null from the Hashtable indexer, so ShowUnlocksBuildingInfo needs an entry for every
	/// building it can list.
	/// </summary>
	public static Hashtable buildingSpriteName = new Hashtable{
		{(int)TileObject.Type.JAVELIN_THROWER,"JavelinLauncher"},	
		{(int)TileObject.Type.ARCHER_TOWER,"ArchersNest"},
		{(int)TileObject.Type.X_BOW,"Catapult"},
		{(int)TileObject.Type.ROCKET, "RockThrower"},		
		{(int)TileObject.Type.MORTAR, "BombThrower"},		
		{(int)TileObject.Type.INFERNO_TOWER, "HiddenDartBlower"},	
		{(int)TileObject.Type.AIR_DEFENSE, "AutoCannon"},		
		{(int)TileObject.Type.WALL, "Wall"},	
		{(int)TileObject.Type.BOMB, "StickofTNT"},		
		{(int)TileObject.Type.SPRING_TRAP, "Quicksand"},		
		{(int)TileObject.Type.GIANT_BOMB, "CrateofTNT"},		
		{(int)TileObject.Type.AIR_BOMB, "PigeonBomb"},		
		{(int)TileObject.Type.SEEKING_AIR_MINE, "KamikazePigeon"},
		{(int)TileObject.Type.GOLD_MINE, "Treasury"},		
		{(int)TileObject.Type.ELIXIR_COLLECTOR, "Well"},		
		{(int)TileObject.Type.DARK_ELIXIR_DRILL, "OilDerrick"},		
		{(int)TileObject.Type.GOLD_STORAGE, "GoldChest"},		
		{(int)TileObject.Type.ELIXIR_STORAGE, "WaterJug"},		
		{(int)TileObject.Type.DARK_ELIXIR_STORAGE, "OilStorage"},		
		{(int)TileObject.Type.BUILDERS_HUT, "CarperntersShop"},		
		{(int)TileObject.Type.ARMY_CAMP, "TrainingGround"},	
		{(int)TileObject.Type.DARK_ARMY_CAMP, "DarkTrainingGround"},		
		{(int)TileObject.Type.BARBARIAN_KING_ALTAR, "BarbarianKingAltar"},		
		{(int)TileObject.Type.ARCHER_QUEEN_ALTAR, "ArcherQueenAltar"},		
		{(int)TileObject.Type.SPELL_FACTORY, "StagingArea"},		
		{(int)TileObject.Type.SCHOOL, "TeachersTent"},		
		{(int)TileObject.Type.HERB_GARDEN, "HerbalistShop"},		
		{(int)TileObject.Type.TOWN_HALL, "TownHall"},	
		{(int)TileObject.Type.CLAN_CASTLE, "Majlis"},	
		
		{(int)TileObject.Type.DECOR_LAMP,"LanternPole"},	
		{(int)TileObject.Type.DECOR_FLOWER_5x3_PINK,"FlowerBed1"},	
		{(int)TileObject.Type.DECOR_FLAG,"Flag"},	
		
		{(int)TileObject.Type.DECOR_ABU_DHABI,"AbuDhabi"},
		{(int)TileObject.Type.DECOR_BAHRAIN,"Bahrain"},
		{(int)TileObject.Type.DECOR_BAHRAIN_2,"Bahrain2"},
		{(int)TileObject.Type.DECOR_EGYPT,"Egypt"},
		{(int)TileObject.Type.DECOR_FUJAIRAH,"Fujairah"},
		{(int)TileObject.Type.DECOR_HAIL,"Hail"},
		{(int)TileObject.Type.DECOR_HEJAZ,"Hejaz"},
		{(int)TileObject.Type.DECOR_JORDAN_1,"Jordan1"},
		{(int)TileObject.Type.DECOR_JORDAN_2,"Jordan2"},
		{(int)TileObject.Type.DECOR_KUWAIT_1,"Kuwait1"},
		{(int)TileObject.Type.DECOR_KUWAIT_2,"Kuwait2"},
		{(int)TileObject.Type.DECOR_OMAN,"Oman"},
		{(int)TileObject.Type.DECOR_QATAR_1,"Qatar1"},
		{(int)TileObject.Type.DECOR_QATAR_2,"Qatar2"},
		{(int)TileObject.Type.DECOR_SAUDI_1,"Saudi1"},
		{(int)TileObject.Type.DECOR_SAUDI_2,"Saudi2"},
		{(int)TileObject.Type.DECOR_SAUDI_3,"Saudi3"},
		{(int)TileObject.Type.DECOR_SAUDI_4,"Saudi4"},
		{(int)TileObject.Type.DECOR_SAUDI_5,"Saudi5"},
		{(int)TileObject.Type.DECOR_SYRIA,"Syria"},
		{(int)TileObject.Type.DECOR_UAE,"UAE"},
		{(int)TileObject.Type.DECOR_UMM_AL_QUWAIN,"UmmAlQuwain"},		
		
		{(int)TileObject.Type.DECOR_TORCH,"Torch"},
		{(int)TileObject.Type.DECOR_FLOWER_1x3_PINK,"FlowerBed1"},
		{(int)TileObject.Type.DECOR_FLOWER_3x3_PINK,"FlowerBed2"},
		{(int)TileObject.Type.DECOR_FLOWER_3x3_WHITE,"FlowerBed3"},
		{(int)TileObject.Type.DECOR_PALM,"DecoPalm"},
		{(int)TileObject.Type.RALLY_FLAG,"RallyFlag"},
		
		{(int)TileObject.Type.DECOR_BOWL_OF_DATES,"BowlOfDates"},
		{(int)TileObject.Type.DECOR_GIANT_LANTERN,"GiantLantern"},
		{(int)TileObject.Type.DECOR_JUG_OF_BUTTERMILK,"JugOfButtermilk"},
		{(int)TileObject.Type.DECOR_LANTERNS,"Lanterns"},
		{(int)TileObject.Type.DECOR_STRING_OF_LANTERNS,"StringOfLanterns"},
		{(int)TileObject.Type.DECOR_SWORDS,"CrossSwords"},
		{(int)TileObject.Type.DECOR_JAR,"Jar"},
		{(int)TileObject.Type.DECOR_GULAB_JAMUN,"GulabJamun"},
		{(int)TileObject.Type.DECOR_RADIO,"Radio"},
		
		{(int)TileObject.Type.RALLY_FLAG_WHITE,"RallyFlag"},
		{(int)TileObject.Type.RALLY_FLAG_BLUE,"RallyFlag"},
		{(int)TileObject.Type.RALLY_FLAG_GREEN,"RallyFlag"},
		{(int)TileObject.Type.RALLY_FLAG_GREY,"RallyFlag"},
		{(int)TileObject.Type.RALLY_FLAG_PINK,"RallyFlag"},
		{(int)TileObject.Type.RALLY_FLAG_PURPLE,"RallyFlag"},
		{(int)TileObject.Type.RALLY_FLAG_RED,"RallyFlag"},
		{(int)TileObject.Type.RALLY_FLAG_BLACK,"RallyFlag"},
		{(int)TileObject.Type.RALLY_FLAG_YELLOW,"RallyFlag"},
		{(int)TileObject.Type.RALLY_FLAG_LIGHT_BLUE,"RallyFlag"},
		{(int)TileObject.Type.RALLY_FLAG_ORANGE,"RallyFlag"},
		
		
		{(int)TileObject.Type.BARRACK, "TrainingGround"},		
		{(int)TileObject.Type.DARK_BARRACK, "TrainingGround"},		
		{(int)TileObject.Type.INFERNO_TOWER_2, "FireTowert"},		
	};
	
	/// <summary>
	/// One shared list backs both GetUnitBarTypes and GetSpellBarTypes. Each call clears and
	/// refills it and returns the same instance, so a caller that keeps the result sees it change
	/// on the next call from anywhere.
	/// </summary>
	private static List<BarType> barTypes = new List<BarType>();
	public static UIPopupInfo Instance {get;private set;}
	public GameObject unitInfoPrefab;
	/// <summary>
	/// Static, so it is set from outside before the popup is built. Init already reads its type,
	/// and ClosePopup and CloseAll write isPopupInfoOpen back to it.
	/// </summary>
	public static TileObject selectedTile;
	
	/// <summary>
	/// Read after SetContent by UpdateAfterFinishBuilding and UpdateCampTroop, which both skip
	/// their work in upgrade mode.
	/// </summary>
	private PopupType popupType;
	private StringProcessor titleLabel;
	private Transform infoBarRow;
	private Transform backgroundBar;
	/// <summary>
	/// Second slider drawn behind the main one. Upgrade rows show it at the next-level value, while
	/// info rows hide it.
	/// </summary>
	private UISlider progressBarAdd;
	private UISlider progressBar;
	private UISprite icon;
	private StringProcessor barLabel;
	private StringProcessor totalLabel;
	private UILocalize topBuildingInfo;
	private UILocalize bottomBuildingInfo;
	/// <summary>
	/// Result of selectedTile.GetNextLevel(). It feeds the upgrade title, price, build time, town
	/// hall requirement and every nextValue in SetUpgradeBar.
	/// </summary>
	private BuildingReference nextLevelBuildingRef;
	/// <summary>
	/// Reference for the highest level of this building. Each bar is scaled against it, so a row
	/// fills completely only at max level. SetInfoBar replaces it for production-rate rows.
	/// </summary>
	private BuildingReference maxBuildingRef;
	private DefensiveBuildingReference defensiveBuildingRef;
	private SpellLevelReference spellLevelRef;
	private UITable barGroup;
	private int maxLevel;
	/// <summary>
	/// maxValue, currentValue and nextValue are scratch values that each bar overwrites as it is
	/// filled; they carry no meaning between rows.
	/// </summary>
	private float maxValue;
	private float currentValue;
	private float nextValue;
	private float barWidth;
	private float upgradeBarWidth;
	/// <summary>
	/// Makes SetBars call SetUpgradeBar instead of SetInfoBar; SetContent sets it from the popup
	/// type.
	/// </summary>
	private bool isUpgrading;
	public Transform buildingIcon;
	public Transform item;
	private GameObject itemIcon;
	private int numResourceToBuy;
	private TownHallLevelReference townHallLevelRef;
	private UIDragCamera tempUIDragCamera;
	private UISprite tempSprite;
	/// <summary>
	/// The troop-capacity row's slider, label and key. SetInfoBar saves them so UpdateCampTroop can
	/// refresh them later.
	/// </summary>
	private UISlider troopCapProgress;
	private StringProcessor troopCapLabel;
	private string troopStringInput;
	/// <summary>
	/// Row transforms looked up by name after SetBars, so they can be moved to fixed heights for
	/// the inferno tower and clan castle layouts.
	/// </summary>
	private Transform barRowNumberTarget;
	private Transform barRowLoadingCost;
	private Transform barRowHitPoint;
	private Transform barRowTroopCapacity;
	private Transform barRowHitPoints;
	private Transform barRowWarGold;
	private Transform barRowWarWater;
	private Transform barRowWarDarkWater;
	/// <summary>
	/// Which inferno tower mode the popup shows. Init copies it from the tower's attackState, and
	/// OpenMoreInfoInferno flips it to switch the display.
	/// </summary>
	private bool isSingleMode;
	private int gemPrice;
	
	/// <summary>
	/// Camera of the scrolling unlock list. ShowUnlocksBuildingInfo makes each unlock item drag it,
	/// and SetContent passes its game object to ChapterManager.
	/// </summary>
	public Transform unlockBuildingCamera;	
	
	//	Up grade info
	
	private UILocalize displayNameLabel;
	
	private UILabel priceLabel;
	private UILabel timeUpgradeLabel;
	private UILocalize unlocksLabel;
	private Transform upgradeInfo; 
	private Transform unlocksInfo;
	private Transform listItemCamera; 
	private UITable listItemGrid; 
	private Transform upgradeBtn;
	private Transform noteInfo;
										  
	private UITable unlocksBuilding;
	private Transform unlockItem;

	/// <summary>
	/// Widgets of the hit-point row, captured when SetInfoBar or SetUpgradeBar fills a HIT_POINT
	/// row. UpdateHealthProgress writes to them, so it fails if no such row was built.
	/// </summary>
	private StringProcessor hpLabel;
	private UISlider hpSlider;
	
	/// <summary>
	/// Defense table, shown only for defensive buildings other than walls. Each row has a caption
	/// widget and a data widget, and SetContent swaps which of the two *Label and *Value fields
	/// gets which role depending on language.
	/// </summary>
	public UITable defenseInfoTable;
	public Transform triggerRadius;
	public Transform damageRadius;
	public Transform range;
	public Transform damageType;
	public Transform targets;
	public Transform favoriteTarget;

	public UILabel triggerRadiusLabel;
	public UILabel damageRadiusLabel;
	public UILabel rangeLabel;
	public UILabel damageTypeLabel;
	public UILabel targetsLabel;
	public UILabel favoriteTargetsLabel;

	public UILabel triggerRadiusValue;
	public UILabel damageRadiusValue;
	public UILabel rangeValue;
	public UILabel damageTypeValue;
	public UILabel targetsValue;
	public UILabel favoriteTargetsValue;
	/// <summary>
	/// Grid for army camp and clan castle troops. Init and ClosePopup hide it, and
	/// HandleOpenPopupCallback shows it again.
	/// </summary>
	public UIGrid troopGrid;
	/// <summary>
	/// Used instead of the prefab icon, and only for walls, where a single level sprite is shown.
	/// </summary>
	public SpriteRenderer buildingSpriteRenderer;
	
	//	Up grade info
	
	public static string[] iconArray = new string[]
	{
		"Icon_Damage",
		"Icon_Damage",
		"Icon_Oil",
		"Icon_Oil",
		"Icon_Oil",
		"Icon_GoldCapacity",
		"Icon_Coin",
		"Icon_GoldCapacity",
		"Icon_WaterCapacity",
		"Icon_Water",
		"Icon_WaterCapacity",
		"spell_icon",
		"Icon_HP",
		"Icon_HP",
		"Store_Icon_Time",
		"Store_Icon_Time",
		"Icon_HP",
		"Icon_TroopCapacity",
		"Icon_TroopCapacity",
		"Icon_HP",
		"Icon_Damage",
		"Icon_Coin",
		"Icon_Water",
		"Icon_Oil",
		"Store_Icon_Time",
		"Icon_TroopCapacity",
		"Icon_Water",
		"Icon_Damage",
		"Icon_DamageArea",
		"Icon_Coin",
		"Icon_HeroAbility",
		"Icon_Damage",
		"Icon_HP",
		"Icon_SpeedBoost",
		"Icon_SummonedUnits",
		"Store_Icon_Time",
		"Icon_TargetCount",
		"Store_Icon_Time",
		"Icon_SummonedUnits",
		"Icon_Coin",
		"Icon_Water",
		"Icon_Oil"
	};
	
	/// <summary>
	/// Icon scale multiplier with sixty entries, indexed by (int)selectedTile.type. SetContent
	/// multiplies the icon's localScale by it, so an entry of 2 turns a scale of (1,1,1) into
	/// (2,2,2). A type whose ordinal is 60 or higher throws inside SetContent's try block, and the
	/// icon setup is abandoned with a logged error.
	/// </summary>
	public static float[] buildingImageScaleArray = new float[]
	{
		3f, 2.8f, 3f, 3f, 3f, 3f, 3f, 3f, 3f, 3f,
		3f, 3f, 3f, 2.7f, 3f, 3f, 2.5f, 2.5f, 3f, 3f,
		2.8f, 3f, 3f, 3f, 2f, 3f, 3f, 2.2f, 2.5f, 3f,
		2.8f, 3f, 3f, 3f, 3f, 3f, 3f, 3f, 3f, 3f,
		2f, 2f, 2f, 2f, 2f, 2f, 2f, 2f, 2f, 2f,
		2f, 2f, 2f, 2f, 2f, 2f, 2f, 2f, 2f, 2f,
	};
	
	/// <summary>
	/// Local Y position of the building icon, also sixty entries indexed by (int)selectedTile.type.
	/// The town hall ignores its entry and uses -50 with a Z of -20.
	/// </summary>
	public static int[] yArray = new int[]
	{
		-30, -10, -10, -10, -10, -10, -10, -10, -10, -10,
		-10, -10, -10, -30, -30, -10, -10, -60, -30, -10,
		-60, -10, -10, -10, -10, -10, -10, -50, -10, -10,
		-10, -10, -10, -10, -10, -10, -10, -10, -10, -10,
		2, 2, 2, 2, 2, 2, 2, 2, 2, 2,
		2, 2, 2, 2, 2, 2, 2, 2, 2, 2,
	};

	/// <summary>
	/// Reused for both the close and the upgrade button. Reassigning this field does not change the
	/// target and functionName already stored on the earlier component.
	/// </summary>
	UIButtonMessage btn;
	BuildingPrefab buildingPrefab;	
	
	/// <summary>
	/// SetContent activates it only for the inferno tower and X_BOW, where it calls
	/// OpenMoreInfoInferno or OpenMoreInfoXBow by name.
	/// </summary>
	UIButtonMessage btnMoreInfo;
	
	/// <summary>
	/// Runs before SetContent. Every child is found by a fixed path, so renaming a node in the
	/// popup prefab makes the matching Find return null and the following GetComponent call throw.
	/// </summary>
	public override void Init()
	{
		Instance = this;		
		this.thisTransform = transform;
		
		topMiddle = thisTransform.Find("BackgroundTop/TopMiddle").GetComponent<UITexture>();
		topMiddle.mainTexture = AtlasManager.Instance.topMiddle;
		
		btn = thisTransform.Find("BtnClose").GetComponent<UIButtonMessage>();
		btn.target = gameObject;
		// UIButtonMessage calls the method by its name, so these strings must match CloseAll and
		// UpgradeBuilding exactly; renaming either method breaks its button.
		btn.functionName = "CloseAll";
		
		
		titleLabel = thisTransform.Find("Title").gameObject.GetComponent<StringProcessor>();	
		
		topBuildingInfo = thisTransform.Find("CommonInfo/Bottom/Building/TopInfoLabel").gameObject.GetComponent<UILocalize>();
		bottomBuildingInfo = thisTransform.Find("CommonInfo/Bottom/Building/BottomInfoLabel").gameObject.GetComponent<UILocalize>();
		
		btnMoreInfo = thisTransform.Find("BtnMoreInfo").GetComponent<UIButtonMessage>();
		barGroup = thisTransform.Find("CommonInfo/BarGroup").gameObject.GetComponent<UITable>();	
		
		upgradeInfo = thisTransform.Find("UpgradeInfo");
		upgradeBtn = upgradeInfo.Find("UpgradeBtn");
		priceLabel = upgradeBtn.Find("Label").gameObject.GetComponent<UILabel>();
		btn = upgradeBtn.GetComponent<UIButtonMessage> ();
		btn.target = gameObject;
		btn.functionName = "UpgradeBuilding";
		displayNameLabel = upgradeInfo.Find("DisplayNameLabel").gameObject.GetComponent<UILocalize>();		
		timeUpgradeLabel  = upgradeInfo.Find("UpgradeTime/TimeUpgradeLabel").gameObject.GetComponent<UILabel>();
		listItemCamera    = thisTransform.Find("ListInfo/ListItemCamera");
		// The list, top and unlock viewports all render through the game screen camera, which must
		// already exist in UIManager when Init runs.
		listItemCamera.GetComponent<UIViewport>().sourceCamera = UIManager.Instance.gameScreenCamera;
		listItemGrid      = thisTransform.Find("ListInfo/ListItem").GetComponent<UITable>();
		totalLabel        = thisTransform.Find("ListInfo/TotalLabel").gameObject.GetComponent<StringProcessor>();
		thisTransform.Find("UpgradeInfo/TopCamera").GetComponent<UIViewport>().sourceCamera = UIManager.Instance.gameScreenCamera;
		unlocksInfo       = upgradeInfo.Find("UnlocksInfo");
		
		unlocksInfo.Find("UnlockBuildingsCamera").GetComponent<UIViewport>().sourceCamera = UIManager.Instance.gameScreenCamera;
		
		unlocksLabel      = unlocksInfo.Find("UnlocksLabel").gameObject.GetComponent<UILocalize>();
		unlockItem        = unlocksInfo.Find("UnlockItem");	
		buildingIcon      = thisTransform.Find("CommonInfo/ItemIconWrapper/Icon");	
		noteInfo          = upgradeInfo.Find("NoteInfo");
		
		unlockBuildingCamera = unlocksInfo.Find("UnlockBuildingsCamera");
		unlocksBuilding = unlocksInfo.Find("UnlocksBuilding").GetComponent<UITable>();
		
		// Reads selectedTile immediately, so a null selectedTile throws here. For the inferno
		// tower the cast to FireTower sets the starting mode: a SINGLE attack state gives
		// single-mode bars, and any other state gives multi.
		if (selectedTile.type == TileObject.Type.INFERNO_TOWER)
		{
			FireTower tower = selectedTile as FireTower;
			if (tower.attackState == AttackState.SINGLE)
			{
				isSingleMode = true;
			}
			else
			{
				isSingleMode = false;
			}
		}

		titleLabel.gameObject.GetComponent<UILabel>().autoFontSize = false;
		// Stays hidden until HandleOpenPopupCallback enables and repositions it.
		NGUITools.SetActive(troopGrid.gameObject, false);
		
		// Non-English titles get a larger uniform scale of 0.46. English uses 0.3 on X and Y and
		// leaves Z at 1.
		if(Localization.GetLanguageCode() != (int) Language.ENGLISH)
		{
			titleLabel.transform.localScale = new Vector3(0.46f,0.46f,0.46f);
		}
		else
		{
			titleLabel.transform.localScale = new Vector3(0.3f,0.3f,1f);
		}
	}

	/// <summary>
	/// Target of the close button. It closes every popup through UIPopup rather than only this one,
	/// and it is separate from the CloseAll(bool) override further down.
	/// </summary>
	public void CloseAll()
	{
		UIPopup.Instance.CloseAll();
	}
	
	//PopupInfo kept disabled after first opening, need to re-enable it when the PopupInfo is opened again
	public override void HandleOpenPopupCallback()
	{
		// ClosePopup fades the icon to alpha 0, so alpha is set back to 1 before the base callback
		// runs; without this a reopened popup would show an invisible icon.
		SpriteManager.SetColor(buildingIcon.gameObject, new Color(1, 1, 1, 1), false);
		base.HandleOpenPopupCallback();
		// The grid hidden at Init is enabled here, then repositioned so its items are laid out
		// once it is visible.
		NGUITools.SetActive(troopGrid.gameObject, true);
		troopGrid.Reposition();
	}

	/// <summary>
	/// Refreshes only the title, e.g. from level 3 to 4 after construction ends. In upgrade mode,
	/// or with no selected tile, it does nothing.
	/// </summary>
	public void UpdateAfterFinishBuilding()
	{
		if (selectedTile!=null && popupType == PopupType.INFO)
		{
			// The localized name key is the tile type in upper case plus "_NAME", e.g. TOWN_HALL
			// gives "TOWN_HALL_NAME"; the same pattern is used throughout.
			UIVariables.AddVar("buildingName", Localization.instance.Get(selectedTile.type.ToString().ToUpper() + "_NAME"));
			UIVariables.AddVar("level", selectedTile.level.ToString());
			titleLabel.ProcessString("PopupInfo_InfoTitle");
		}
	}

	/// <summary>
	/// Fills the popup for selectedTile in the requested mode. The steps run in this order: open,
	/// building icon, title with description or upgrade panel, defense table, more-info button,
	/// stat rows, and then layout fixes that look up the rows SetBars has just named. Moving the
	/// row layout code before SetBars would find no rows.
	/// </summary>
	public void SetContent(PopupType type)
	{
		// Open comes first. The upgrade button is then rewired on each call, even though Init
		// already did so.
		Open();
		
		btn = upgradeBtn.GetComponent<UIButtonMessage> ();
		btn.target = gameObject;
		btn.functionName = "UpgradeBuilding";
		NGUITools.SetActive(totalLabel.gameObject, false);
		
		// maxLevel, the max-level reference and the next-level reference are set before anything
		// else, because the icon (which uses the next level in upgrade mode) and every bar read
		// them.
		maxLevel = selectedTile.reference.maxLevel;
		maxBuildingRef = BuildingReference.Get(selectedTile.type, selectedTile.listType, maxLevel);
		nextLevelBuildingRef = selectedTile.GetNextLevel();
		
		this.popupType = type;	
		
		// Removes the icon left by a previous SetContent call. Only the first child is removed, so
		// each call is expected to add at most one icon.
		if (buildingIcon.childCount > 0)
		{
			DestroyImmediate(buildingIcon.GetChild(0).gameObject);
		}
		
		// Any exception while building the icon is logged and swallowed. A missing prefab or an
		// out-of-range table index still leaves the title, defense table and bars drawn.
		try
		{
		
		// Walls are shown as a flat sprite; every other type gets its item-icon prefab placed
		// under buildingIcon.
		if (selectedTile.type != TileObject.Type.WALL)
		{
			itemIcon = ObjectManager.GetItemIconPrefab(selectedTile.type);
			
			buildingIcon.localRotation = Quaternion.Euler(-90,0,0);
			
			Vector3 pos = selectedTile.type == TileObject.Type.TOWN_HALL ? new Vector3(buildingIcon.localPosition.x, -50f, -20f) : new Vector3(buildingIcon.localPosition.x, yArray[(int)selectedTile.type],0);
			buildingIcon.localPosition = pos;
			
			
			
			buildingPrefab = itemIcon.GetComponent<BuildingPrefab>();
			buildingPrefab.Init(itemIcon.name);
			
			// The icon shows the current level in INFO and the next level in UPGRADE, so an
			// upgrade popup previews the building at its coming level. The builder's hut shows
			// level 1 in both modes.
			if (type == PopupType.INFO)
			{
				if (selectedTile.type == TileObject.Type.BUILDERS_HUT)
				{
					buildingPrefab.SetLevel(1);
				}
				else
				{
					buildingPrefab.SetLevel(selectedTile.level);
				}
			}
			else
			{
				if (selectedTile.type == TileObject.Type.BUILDERS_HUT)
				{
					buildingPrefab.SetLevel(1);
				}
				else
				{
					buildingPrefab.SetLevel(nextLevelBuildingRef.level);
				}
			}
			
			buildingPrefab.HideAllShadow();
			
			// The army camp icon gets its animators disabled, an alpha-overlay shader, and sorting
			// order -1 on its sprite.
			if (selectedTile.type == TileObject.Type.ARMY_CAMP)
			{
				buildingPrefab.DisableAnimators();
				Manager.materialManager.SetShader(buildingPrefab.buildingSprite, MaterialManager.ShaderType.ALPHA_OVERLAY);
				buildingPrefab.buildingSprite.GetComponent<tk2dSprite>().SortingOrder = -1;
			}
			
			// These four types are cast to RotatingPrefab and frozen on rotation frame 7. Every
			// other type has all of its animation stopped instead.
			if (selectedTile.type == TileObject.Type.X_BOW || selectedTile.type == TileObject.Type.MORTAR
				|| selectedTile.type == TileObject.Type.JAVELIN_THROWER || selectedTile.type == TileObject.Type.AIR_DEFENSE)
			{
				(buildingPrefab as RotatingPrefab).StopRotate();
				(buildingPrefab as RotatingPrefab).SetRotationFrame(7);
			}
			else
			{
				buildingPrefab.StopAllAnimation();
			}
			
			// Storage and collector icons are given SetResource(5) on their specific prefab class;
			// types not listed skip this step.
			switch (selectedTile.type)
			{
				case TileObject.Type.GOLD_STORAGE: (buildingPrefab as GoldChestPrefab).SetResource(5); break;
				case TileObject.Type.ELIXIR_STORAGE: (buildingPrefab as WaterJugPrefab).SetResource(5); break;
				case TileObject.Type.DARK_ELIXIR_STORAGE: (buildingPrefab as OilStoragePrefab).SetResource(5); break;
				case TileObject.Type.GOLD_MINE: (buildingPrefab as TreasuryPrefab).SetResource(5); break;
				case TileObject.Type.ELIXIR_COLLECTOR: (buildingPrefab as WellPrefab).SetResource(5); break;
				case TileObject.Type.DARK_ELIXIR_DRILL: (buildingPrefab as OilDerrickPrefab).SetResource(5); break;
			}
			// The icon animation follows the tower's current attackState: "Single" for SINGLE and
			// "Multiple" otherwise. OpenMoreInfoInferno switches it later, based on the
			// damage-type text.
			if (selectedTile.type == TileObject.Type.INFERNO_TOWER)
			{
				FireTower tower = selectedTile as FireTower;
				if (tower.attackState == AttackState.SINGLE)
				{
				buildingPrefab.buildingPrefabData.spriteAnimators[0].Play("Single");
				}
				else
				{
				buildingPrefab.buildingPrefabData.spriteAnimators[0].Play("Multiple");
				}
			}
			buildingPrefab.ResetZdepth();
			
			// The prefab instance is moved under buildingIcon rather than copied. It is then
			// scaled by buildingImageScaleArray and raised 10 units on Y.
			NGUITools.AddChildNoInstantiate(buildingIcon.gameObject, itemIcon, false);
			
			itemIcon.transform.localScale = new Vector3(itemIcon.transform.localScale.x, itemIcon.transform.localScale.y, itemIcon.transform.localScale.z)*buildingImageScaleArray[(int)selectedTile.type];
			buildingPrefab.transform.localPosition = new Vector3(0, 10f, 0);
			
			buildingPrefab.ShowUnit(false);
						
			// Puts the icon and every child of the prefab on the "IconPopup" layer, so all its
			// parts share one layer.
			Utils.SetLayerRecursively(buildingPrefab.gameObject, "IconPopup");
			
			//fade animation of the icon when popup info is popped up
			SpriteManager.SetColor(buildingIcon.gameObject, new Color(1, 1, 1, 0), false);
			// Starts at alpha 0 and fades to 1 over 0.4 seconds.
			SpriteManager.ColorTo(buildingIcon.gameObject, new Color(1,1,1,1), .4f);


			buildingSpriteRenderer.gameObject.SetActive(false);			
		}
		else
		{
			buildingSpriteRenderer.gameObject.SetActive(true);
			
			// The wall sprite name pads the level to two digits: level 7 gives "lvl07_pillar" and
			// level 12 gives "lvl12_pillar". INFO uses the current reference level and UPGRADE the
			// next level.
			if (type == PopupType.INFO)
			{
				buildingSpriteRenderer.sprite = ShadowManager.Instance.GetSpriteByName
					("lvl" + (selectedTile.reference.level < 10 ? ("0" + selectedTile.reference.level) : selectedTile.reference.level.ToString()) + "_pillar"); 				
			}
			else
			{
				buildingSpriteRenderer.sprite = ShadowManager.Instance.GetSpriteByName
					("lvl" + (nextLevelBuildingRef.level < 10 ? ("0" + nextLevelBuildingRef.level) : nextLevelBuildingRef.level.ToString()) + "_pillar"); 				
			}
		}
		
		}
		catch(ArgumentNullException ex)
		{
			Debug.LogError("ArgumentNullException " + ex.ToString());
		}
		catch(Exception exx)
		{
			Debug.LogError("Second ArgumentNullException " + exx.ToString());
		}
		
		// INFO hides the upgrade panel and shows a title with the level. UPGRADE shows the upgrade
		// panel, next-level title, build time, unlocks and price.
		switch(type)
		{
		case PopupType.INFO:
				
			NGUITools.SetActive(upgradeInfo.gameObject, false);
			
			isUpgrading = false;
			
			// The builder's hut and the spring trap show only their name as the title, without the
			// level variables.
			if (selectedTile.type != TileObject.Type.BUILDERS_HUT && selectedTile.type != TileObject.Type.SPRING_TRAP)
			{
				UIVariables.AddVar("buildingName", Localization.instance.Get(selectedTile.type.ToString().ToUpper() + "_NAME"));
				UIVariables.AddVar("level", selectedTile.level.ToString());
				titleLabel.ProcessString("PopupInfo_InfoTitle");
			}
			else
			{
				titleLabel.ProcessString(selectedTile.type.ToString().ToUpper() + "_NAME");
			}
			
			// Buildings that hold something (spells, camp troops, clan troops) fill their list and
			// move the description to the bottom label. Every other type shows the description at
			// the top and hides the list panel.
			switch(selectedTile.type)
			{
				case TileObject.Type.SPELL_FACTORY:
					LoadReadySpell();
					SetInfoLabel(false);
					break;
				case TileObject.Type.ARMY_CAMP:
					LoadCampTroop();
					SetInfoLabel(false);
					break;
				case TileObject.Type.CLAN_CASTLE:
					LoadClanTroop();
					SetInfoLabel(false);
					break;
				default:
					SetInfoLabel(true);
					NGUITools.SetActive(listItemCamera.parent.gameObject, false);
					break;
			}
			
			break;
		case PopupType.UPGRADE:
			
			NGUITools.SetActive(listItemCamera.parent.gameObject, false);
			NGUITools.SetActive(upgradeInfo.gameObject, true);
			
			// The button is reset to normal colour first, because a previous call may have greyed
			// it.
			GrayScale.SetNormal(upgradeBtn.gameObject, true);
		
			isUpgrading = true;
			UIVariables.AddVar("level", nextLevelBuildingRef.level.ToString());
			titleLabel.ProcessString("PopupInfo_UpgradeTitle");
			displayNameLabel.SetText(selectedTile.type.ToString().ToUpper() + "_NAME");

			
			// A build time of 0 shows the localized "TextNone" instead of a formatted duration.
			if (nextLevelBuildingRef.buildTime != 0)
			{
				timeUpgradeLabel.text = Utils.GetTime(nextLevelBuildingRef.buildTime, 2);
			}
			else
			{
				timeUpgradeLabel.text = Localization.instance.Get("TextNone");
			}
			
			// Spell forge building
			switch(selectedTile.type)
			{
				case TileObject.Type.SPELL_FACTORY:
					ShowUnlocksSpellInfo();
					break;
				
				//Barrack Building
				case TileObject.Type.BARRACK:
					ShowUnlocksUnitInfo();
					break;
				
				case TileObject.Type.DARK_BARRACK:
					ShowUnlocksUnitInfo();
					break;
				
				case TileObject.Type.TOWN_HALL:
					ShowUnlocksBuildingInfo();
					break;
				
				default:
					NGUITools.SetActive(unlocksInfo.gameObject, false);
					break;
			}
			
			UIShop.SetCurrencyIcon(nextLevelBuildingRef, upgradeBtn.gameObject);
			UIShop.SetPriceLabel(priceLabel, nextLevelBuildingRef, true);
			
			//case: when the building is not available for our town hall
			if(nextLevelBuildingRef.townHallRequire > HUDUser.Instance.GetTownHallLevel())
			{
				NGUITools.SetActive(noteInfo.gameObject, true);
				UIVariables.AddVar("name", Localization.instance.Get("TOWN_HALL_NAME"));
				UIVariables.AddVar("requiredLevel", nextLevelBuildingRef.townHallRequire.ToString());
				noteInfo.Find("NoteLabel").gameObject.GetComponent<StringProcessor>().ProcessString("PopupInfo_UpgradeInfo_NoteLabel");
				// The note label's pivot follows language: Left outside English and Right in
				// English.
				if (Localization.GetLanguageCode() != (int) Language.ENGLISH)
				{
					noteInfo.Find("NoteLabel").GetComponent<UILabel>().pivot = UIWidget.Pivot.Left;
				}
				else
				{
					noteInfo.Find("NoteLabel").GetComponent<UILabel>().pivot = UIWidget.Pivot.Right;
				}
				GrayScale.SetGrayScale(upgradeBtn.gameObject, true);
			}
			else NGUITools.SetActive(noteInfo.gameObject, false);
			
			// Upgrade mode shows no description text in either label.
			HideAllInfoText();
			break;
		}
		
		// Only tiles whose reference is a DefensiveBuildingLevelReference get the defense table.
		// The as cast returns null for every other tile, which hides the table.
		DefensiveBuildingLevelReference defensiveBuildingLevelRef = selectedTile.reference as DefensiveBuildingLevelReference;
		if (defensiveBuildingLevelRef != null)
		{	
			if (selectedTile.type != TileObject.Type.WALL)
			{
				NGUITools.SetActive(defenseInfoTable.gameObject, true);
				
				defensiveBuildingRef = defensiveBuildingLevelRef.defensiveRef;
				
				// Outside English, the *Label widgets hold captions and the *Value widgets hold
				// data. In English the roles swap, and data is written into the *Label widgets.
				// OpenMoreInfoInferno and OpenMoreInfoXBow follow the same split, so both places
				// must change together.
				if(Localization.GetLanguageCode() != (int) Language.ENGLISH)
				{
					triggerRadiusLabel.text = Localization.instance.Get("PopupInfo_CommonInfo_Defense_Label5");
					rangeLabel.text = Localization.instance.Get("PopupInfo_CommonInfo_Defense_Label1");
					damageTypeLabel.text = Localization.instance.Get("PopupInfo_CommonInfo_Defense_Label2");
					targetsLabel.text = Localization.instance.Get("PopupInfo_CommonInfo_Defense_Label3");
					favoriteTargetsLabel.text = Localization.instance.Get("PopupInfo_CommonInfo_Defense_Label4");
					damageRadiusLabel.text = Localization.instance.Get("PopupInfo_CommonInfo_Defense_Label6");
					
					triggerRadiusValue.text = defensiveBuildingRef.GetTriggerRadius();
					damageRadiusValue.text = defensiveBuildingRef.GetDamageRadius();
					// For X_BOW, a SINGLE attack state shows GetRange(true) and ground targets,
					// and any other state shows GetRange(false) and "TargetType_TOTAL". Other
					// defenses take their range and targets from the reference.
					if (selectedTile.type == TileObject.Type.X_BOW)
					{
					XBow xBow = selectedTile as XBow;
					if (xBow.attackState == AttackState.SINGLE) {
					rangeValue.text = defensiveBuildingRef.GetRange(true);
					targetsValue.text = Localization.instance.Get("TargetType_GROUND");
					} else
					{
					rangeValue.text = defensiveBuildingRef.GetRange(false);
					targetsValue.text = Localization.instance.Get("TargetType_TOTAL");
					}
					}
					else 
					{
						rangeValue.text = defensiveBuildingRef.GetRange(false);
						targetsValue.text = defensiveBuildingRef.GetTargets();
					}
					// The inferno tower's damage type comes from its attack state rather than from
					// its reference.
					if (selectedTile.type == TileObject.Type.INFERNO_TOWER)
					{
						FireTower fireTower = selectedTile as FireTower;
						if (fireTower.attackState == AttackState.SINGLE) {
							damageTypeValue.text = Localization.instance.Get("DamageType_SINGLE");
						}
						else
						{
							damageTypeValue.text = Localization.instance.Get("DamageType_MULTI");
						}
					}
					else
					{
						damageTypeValue.text = defensiveBuildingRef.GetDamageType();
					}
					favoriteTargetsValue.text = defensiveBuildingRef.GetFavoriteTargets();
				}
				else
				{
					// Same content as the branch above, but captions go into the *Value widgets
					// and data into the *Label widgets.
					triggerRadiusValue.text = Localization.instance.Get("PopupInfo_CommonInfo_Defense_Label5");
					rangeValue.text = Localization.instance.Get("PopupInfo_CommonInfo_Defense_Label1");
					damageTypeValue.text = Localization.instance.Get("PopupInfo_CommonInfo_Defense_Label2");
					targetsValue.text = Localization.instance.Get("PopupInfo_CommonInfo_Defense_Label3");
					favoriteTargetsValue.text = Localization.instance.Get("PopupInfo_CommonInfo_Defense_Label4");
					damageRadiusValue.text = Localization.instance.Get("PopupInfo_CommonInfo_Defense_Label6");
					
					triggerRadiusLabel.text = defensiveBuildingRef.GetTriggerRadius();
					damageRadiusLabel.text = defensiveBuildingRef.GetDamageRadius();
					if (selectedTile.type == TileObject.Type.X_BOW)
					{
					XBow xBow = selectedTile as XBow;
					if (xBow.attackState == AttackState.SINGLE) {
					rangeLabel.text = defensiveBuildingRef.GetRange(true);
					targetsLabel.text = Localization.instance.Get("TargetType_GROUND");
					} else
					{
					rangeLabel.text = defensiveBuildingRef.GetRange(false);
					targetsLabel.text = Localization.instance.Get("TargetType_TOTAL");
					}
					}
					else 
					{
						rangeLabel.text = defensiveBuildingRef.GetRange(false);
						targetsLabel.text = defensiveBuildingRef.GetTargets();
					}
					if (selectedTile.type == TileObject.Type.INFERNO_TOWER)
					{
						FireTower fireTower = selectedTile as FireTower;
						if (fireTower.attackState == AttackState.SINGLE) {
							damageTypeLabel.text = Localization.instance.Get("DamageType_SINGLE");
						}
						else
						{	
							damageTypeLabel.text = Localization.instance.Get("DamageType_MULTI");
						}
					}
					else
					{
						damageTypeLabel.text = defensiveBuildingRef.GetDamageType();
					}
					favoriteTargetsLabel.text = defensiveBuildingRef.GetFavoriteTargets();
				}
				
				// Spring traps show neither range nor trigger radius, the four bomb types show
				// only trigger radius, and every other defense shows only range. Damage radius is
				// always hidden here.
				if (selectedTile.type == TileObject.Type.SPRING_TRAP)
				{
					range.gameObject.SetActive(false);
					triggerRadius.gameObject.SetActive(false);
				}
				else if (selectedTile.type == TileObject.Type.BOMB
				    || selectedTile.type == TileObject.Type.SEEKING_AIR_MINE
				    || selectedTile.type == TileObject.Type.GIANT_BOMB
				    || selectedTile.type == TileObject.Type.AIR_BOMB)
				{
					range.gameObject.SetActive(false);
					triggerRadius.gameObject.SetActive(true);
				}
				else
				{
					range.gameObject.SetActive(true);
					triggerRadius.gameObject.SetActive(false);
				}
				damageRadius.gameObject.SetActive(false);
			
				// Lays the table out again after rows have been shown or hidden.
				defenseInfoTable.Reposition();
			}
			else
			{
				NGUITools.SetActive(defenseInfoTable.gameObject, false);
			}
			
			// In INFO mode, defensive buildings put the description at the bottom, replacing the
			// top-label choice made by the default case above. Walls go through the isWall path
			// instead, which keeps the description at the top.
			if (type == PopupType.INFO)
			{
				if (selectedTile.type != TileObject.Type.WALL)
				{
					SetInfoLabel(false);
				}
				else
				{
					SetInfoLabel (false, true);
				}
			}
		}
		else
		{
			NGUITools.SetActive(defenseInfoTable.gameObject, false);
		}
		
		//set button more infor
		if (selectedTile.type == TileObject.Type.INFERNO_TOWER){
			NGUITools.SetActive(btnMoreInfo.gameObject, true);
			btnMoreInfo.target = gameObject;
			btnMoreInfo.functionName = "OpenMoreInfoInferno";
		
		//init infoBar
			FireTower inferno = selectedTile as FireTower;
			inferno.SetInfoBar(isSingleMode);
		}
		// X_BOW gets the more-info button wired to OpenMoreInfoXBow, which toggles only the range
		// and target text.
		if (selectedTile.type == TileObject.Type.X_BOW){
			NGUITools.SetActive(btnMoreInfo.gameObject, true);
			btnMoreInfo.target = gameObject;
			btnMoreInfo.functionName = "OpenMoreInfoXBow";
		}

		
		SetBars();
		
		// In multi mode, the inferno rows 01, 02 and 03 are placed at Y -60, -98 and -136, 38
		// units apart, and all take their X and Z from row 01. The rows are found by the names
		// SetBars gave them, so this has to run after SetBars and needs rows with exactly these
		// names.
		if (selectedTile.type == TileObject.Type.INFERNO_TOWER)
		{
			FireTower inferno = selectedTile as FireTower;
			if (!isSingleMode)
			{
				barRowNumberTarget = barGroup.transform.Find("01_InfoBarRow").gameObject.GetComponent<Transform>();
				barRowLoadingCost = barGroup.transform.Find("02_InfoBarRow").gameObject.GetComponent<Transform>();
				barRowHitPoint = barGroup.transform.Find("03_InfoBarRow").gameObject.GetComponent<Transform>();
				barRowNumberTarget.transform.localPosition = new Vector3(barRowNumberTarget.transform.localPosition.x,-60, barRowNumberTarget.transform.localPosition.z);
				barRowLoadingCost.transform.localPosition = new Vector3(barRowNumberTarget.transform.localPosition.x,-98, barRowNumberTarget.transform.localPosition.z);
				barRowHitPoint.transform.localPosition = new Vector3(barRowNumberTarget.transform.localPosition.x,-136, barRowNumberTarget.transform.localPosition.z);
			}

		}
		
		// Clan castle rows 00 to 04 are placed by hand. In the player's own village the three
		// war-bonus rows are shown, and the five rows sit 37 units apart from Y 0 to -148. When
		// viewing another player, the war rows are hidden and the remaining two rows move to -22
		// and -76.
		if (selectedTile.type == TileObject.Type.CLAN_CASTLE)
		{		
			
			barRowTroopCapacity = barGroup.transform.Find("00_InfoBarRow").gameObject.GetComponent<Transform>();
			barRowHitPoints = barGroup.transform.Find("01_InfoBarRow").gameObject.GetComponent<Transform>();
			barRowWarGold = barGroup.transform.Find("02_InfoBarRow").gameObject.GetComponent<Transform>();
			barRowWarWater = barGroup.transform.Find("03_InfoBarRow").gameObject.GetComponent<Transform>();
			barRowWarDarkWater = barGroup.transform.Find("04_InfoBarRow").gameObject.GetComponent<Transform>();
			if (!Global.isViewingOther)
			{
				NGUITools.SetActive(barRowWarGold.gameObject, true);
				NGUITools.SetActive(barRowWarWater.gameObject, true);
				NGUITools.SetActive(barRowWarDarkWater.gameObject, true);
				barRowTroopCapacity.transform.localPosition = new Vector3(barRowTroopCapacity.transform.localPosition.x,0, barRowTroopCapacity.transform.localPosition.z);
				barRowHitPoints.transform.localPosition = new Vector3(barRowTroopCapacity.transform.localPosition.x,-37, barRowTroopCapacity.transform.localPosition.z);
				barRowWarGold.transform.localPosition = new Vector3(barRowTroopCapacity.transform.localPosition.x,-74, barRowTroopCapacity.transform.localPosition.z);
				barRowWarWater.transform.localPosition = new Vector3(barRowTroopCapacity.transform.localPosition.x,-111, barRowTroopCapacity.transform.localPosition.z);
				barRowWarDarkWater.transform.localPosition = new Vector3(barRowTroopCapacity.transform.localPosition.x,-148, barRowTroopCapacity.transform.localPosition.z);
			}
			else
			{
				NGUITools.SetActive(barRowWarGold.gameObject, false);
				NGUITools.SetActive(barRowWarWater.gameObject, false);
				NGUITools.SetActive(barRowWarDarkWater.gameObject, false);
				barRowTroopCapacity.transform.localPosition = new Vector3(barRowTroopCapacity.transform.localPosition.x,-22, barRowTroopCapacity.transform.localPosition.z);
				barRowHitPoints.transform.localPosition = new Vector3(barRowTroopCapacity.transform.localPosition.x,-76, barRowTroopCapacity.transform.localPosition.z);
				
			}

		}
		
		// Only INFO mode marks the tile as having its popup open; ClosePopup and CloseAll clear
		// the flag.
		if (type == PopupType.INFO)
		{
			selectedTile.isPopupInfoOpen = true;
		}
		
		// Lets a running chapter react to the popup opening. DontRequireReceiver avoids an error
		// when no component handles the message.
		if (ChapterManager.IsRunning)
		{
			ChapterManager.Instance.SendMessage("OnShowUIPopupInfor",unlockBuildingCamera.gameObject, SendMessageOptions.DontRequireReceiver );
		}
	}

	/// <summary>
	/// Toggles the inferno display between single and multi mode. Existing rows are cleared first,
	/// because SetBars only appends. The damage-type text in whichever column holds data is
	/// swapped, and the mode is flipped in isSingleMode and on the tower. The bars are then
	/// rebuilt, and the layout and animation are chosen by comparing that text with the localized
	/// "DamageType_MULTI".
	/// </summary>
	void OpenMoreInfoInferno()
	{
		barGroup.ClearChildren();
		FireTower inferno = selectedTile as FireTower;
			// Outside English the damage type lives in damageTypeValue, and in English in
			// damageTypeLabel, matching SetContent's column split.
			if (Localization.GetLanguageCode() != (int) Language.ENGLISH)
			{
				if (damageTypeValue.text == Localization.instance.Get("DamageType_SINGLE"))
				{
					damageTypeValue.text = Localization.instance.Get("DamageType_MULTI");	
				}
				else
				{
					damageTypeValue.text = Localization.instance.Get("DamageType_SINGLE");
				}
			}
			else
			{
				if (damageTypeLabel.text == Localization.instance.Get("DamageType_SINGLE"))
				{
					damageTypeLabel.text = Localization.instance.Get("DamageType_MULTI");	
				}
				else
				{
					damageTypeLabel.text = Localization.instance.Get("DamageType_SINGLE");
				}
			}
			
			if (isSingleMode)
			{
				isSingleMode = false;
				inferno.SetInfoBar(false);
			}
			else
			{
				isSingleMode = true;
				inferno.SetInfoBar(true);
			}
		SetBars();
		
		// The multi layout is applied when either column reads "DamageType_MULTI"; the same check
		// picks the icon animation below.
		if (damageTypeValue.text == Localization.instance.Get("DamageType_MULTI") || damageTypeLabel.text == Localization.instance.Get("DamageType_MULTI"))
		{
				barRowNumberTarget = barGroup.transform.Find("01_InfoBarRow").gameObject.GetComponent<Transform>();
				barRowLoadingCost = barGroup.transform.Find("02_InfoBarRow").gameObject.GetComponent<Transform>();
				barRowHitPoint = barGroup.transform.Find("03_InfoBarRow").gameObject.GetComponent<Transform>();
				barRowNumberTarget.transform.localPosition = new Vector3(barRowNumberTarget.transform.localPosition.x,-60, barRowNumberTarget.transform.localPosition.z);
				barRowLoadingCost.transform.localPosition = new Vector3(barRowNumberTarget.transform.localPosition.x,-98, barRowNumberTarget.transform.localPosition.z);
				barRowHitPoint.transform.localPosition = new Vector3(barRowNumberTarget.transform.localPosition.x,-136, barRowNumberTarget.transform.localPosition.z);
		}
		
		
		if (damageTypeValue.text == Localization.instance.Get("DamageType_MULTI") || damageTypeLabel.text == Localization.instance.Get("DamageType_MULTI"))
		{
			buildingPrefab.buildingPrefabData.spriteAnimators[0].Play("Multiple");
		}
		else
		{
			buildingPrefab.buildingPrefabData.spriteAnimators[0].Play("Single");
		}
		
	}
	
	/// <summary>
	/// Toggles the X_BOW range and target texts between their two variants by comparing the current
	/// text; no bars are rebuilt and no field changes. If the range column shows GetRange(false),
	/// the next press shows GetRange(true), and the press after that switches back.
	/// </summary>
	void OpenMoreInfoXBow()
	{
		if (Localization.GetLanguageCode() != (int) Language.ENGLISH)
			{
				if (rangeValue.text == defensiveBuildingRef.GetRange(false))
				{
					rangeValue.text = defensiveBuildingRef.GetRange(true);	
				}
				else
				{
					rangeValue.text = defensiveBuildingRef.GetRange(false);
				}
				// Targets flip independently of range: "TargetType_TOTAL" becomes
				// "TargetType_GROUND", and any other text becomes "TargetType_TOTAL".
				if (targetsValue.text == Localization.instance.Get("TargetType_TOTAL"))
				{
					targetsValue.text = Localization.instance.Get("TargetType_GROUND");	
				}
				else
				{
					targetsValue.text = Localization.instance.Get("TargetType_TOTAL");	
				}
			}
			else
			{
				if (rangeLabel.text == defensiveBuildingRef.GetRange(false))
				{
					rangeLabel.text = defensiveBuildingRef.GetRange(true);	
				}
				else
				{
					rangeLabel.text = defensiveBuildingRef.GetRange(false);
				}
				if (targetsLabel.text == Localization.instance.Get("TargetType_TOTAL"))
				{
					targetsLabel.text = Localization.instance.Get("TargetType_GROUND");	
				}
				else
				{
					targetsLabel.text = Localization.instance.Get("TargetType_TOTAL");	
				}
			}
	}
	
	/// <summary>
	/// Redraws the hit-point row captured during SetBars with a live value. English puts the slider
	/// value first and the reference hit points second; other languages reverse them. For example,
	/// 312.7 against 400 writes "312" and "400" in English and fills the bar by
	/// Utils.GetBarWidth(312, 400).
	/// </summary>
	public void UpdateHealthProgress(float sliderValue)
	{
		if (Localization.instance.currentLanguage.ToUpper() == "ENGLISH")
		{
			currentValue = selectedTile.reference.hitPoints;
			maxValue = selectedTile.reference.hitPoints;
			// The cast to int truncates, so 312.7 is shown as 312.
			UIVariables.AddVar("firstValue", ((int) sliderValue).ToString());
			UIVariables.AddVar("secondValue", selectedTile.reference.hitPoints.ToString());
			UIVariables.AddVar("connectCharacter", GetConnectCharacter());
		}
		else
		{
			UIVariables.AddVar("firstValue", selectedTile.reference.hitPoints.ToString());
			UIVariables.AddVar("connectCharacter", GetConnectCharacter());
			UIVariables.AddVar("secondValue", ((int) sliderValue).ToString());
		}
		
		hpLabel.ProcessString("InfoBarRow_HIT_POINT");
		
		hpSlider.value = Utils.GetBarWidth((int)sliderValue, selectedTile.reference.hitPoints);
	}
	
	/// <summary>
	/// Upgrade button callback. It hands the upgrade to the tile's UpgradeBuilding, passing false.
	/// </summary>
	public void UpgradeBuilding()
	{
		selectedTile.UpgradeBuilding(false);
	}

	/// <summary>
	/// Puts the "&lt;TYPE&gt;_DESCRIPTION" text in one of two labels and clears the other. The wall
	/// case and the top case behave the same and leave the font size alone. The bottom case also
	/// sets the bottom font size: 40 for X_BOW when the language is "Arab", otherwise 50. That size
	/// stays until the next bottom call.
	/// </summary>
	private void SetInfoLabel(bool isTopLabel, bool isWall = false)
	{
		if (isWall)
		{
			topBuildingInfo.SetText(selectedTile.type.ToString().ToUpper() + "_DESCRIPTION");
			bottomBuildingInfo.SetText(string.Empty);
			return;
		}
		else if (isTopLabel)
		{
			topBuildingInfo.SetText(selectedTile.type.ToString().ToUpper() + "_DESCRIPTION");
			bottomBuildingInfo.SetText(string.Empty);
		}
		else
		{
			topBuildingInfo.SetText(string.Empty);
			bottomBuildingInfo.SetText(selectedTile.type.ToString().ToUpper() + "_DESCRIPTION");

			if (selectedTile.type == TileObject.Type.X_BOW && Localization.instance.currentLanguage == "Arab")
			{
				bottomBuildingInfo.gameObject.GetComponent<UILabel>().fontSize = 40;
			}
			else
			{
				bottomBuildingInfo.gameObject.GetComponent<UILabel>().fontSize = 50;
			}
		}
	}

	private void HideAllInfoText()
	{
		topBuildingInfo.SetText(string.Empty);
		bottomBuildingInfo.SetText(string.Empty);
	}
	
	/// <summary>
	/// The two hero altars get no rows at all. For every other tile, one pooled "InfoBarRow" is
	/// spawned per entry of selectedTile.infoBarTypes, named from its index so the table keeps that
	/// order, parented to barGroup and then filled. Rows are only added here, never removed, so
	/// calling it twice doubles them; OpenMoreInfoInferno clears barGroup before calling it again.
	/// </summary>
	private void SetBars()
	{
		BarbarianKingAltar barbaraianKingAltar = selectedTile as BarbarianKingAltar;
		ArcherQueenAltar archerQueenAltar = selectedTile as ArcherQueenAltar;
		
		if (barbaraianKingAltar != null || archerQueenAltar != null)
		{
			return;
		}
		int count = 0;
		foreach(BarType type in selectedTile.infoBarTypes)
		{
			infoBarRow = MyPoolManager.Spawn("InfoBarRow");
			// The row is named and parented before it is filled. This lets SetInfoBar and
			// SetUpgradeBar find sibling rows such as "01_InfoBarRow" by path.
			infoBarRow.name = Utils.GetSortCharacters(count) + "_InfoBarRow";
			
			NGUITools.AddChildNoInstantiate(barGroup.gameObject, infoBarRow.gameObject, false);
			
			if (isUpgrading)
			{
				SetUpgradeBar(type, infoBarRow);
			}
			else
			{
				SetInfoBar(type, infoBarRow);
			}
			
			count++;
		}
		
		// Activates the popup object before the final layout pass.
		thisTransform.gameObject.SetActive(true);
		
		barGroup.Reposition();
	}
	
	/// <summary>
	/// Fills one info row. currentValue and maxValue are chosen per bar type, then written to the
	/// label variables and used for the slider fill. When isPercent is true, both values are
	/// written with a connector; when it is false, only the current value is written.
	/// </summary>
	private void SetInfoBar(BarType type, Transform infoBarRow)
	{
		backgroundBar = infoBarRow.Find("Background");
		
		progressBarAdd = infoBarRow.Find("ProgressBarAdd").GetComponent<UISlider>();
		NGUITools.SetActive(progressBarAdd.gameObject, false);
		
		progressBar = infoBarRow.Find("ProgressBar").GetComponent<UISlider>();
			
		icon = infoBarRow.Find("Icon").GetComponent<UISprite>();	
		barLabel = infoBarRow.Find("Label").gameObject.GetComponent<StringProcessor>();
		icon.spriteName = iconArray[(int)type];
		
		maxLevel = selectedTile.reference.maxLevel;
		FireTower inferno = selectedTile as FireTower;
		
		// The three label variables are cleared first, so values from the previous row cannot show
		// up in this one when only one value is written.
		UIVariables.AddVar("firstValue", string.Empty);
		UIVariables.AddVar("secondValue", string.Empty);
		UIVariables.AddVar("connectCharacter", string.Empty);
		
		bool isPercent = true;	
		
		switch(type)
		{	
		case BarType.DAMAGE_PER_SEC:
			if (selectedTile.type == TileObject.Type.INFERNO_TOWER)
			{
				if (isSingleMode)
				{ 
					// In single mode, the inferno damage row starts as a damagePerSecond pair; the
					// block after the switch then replaces the second value with damage2nd and the
					// connector with "-". In multi mode, damageMultiTargets is shown alone.
					currentValue = (selectedTile.reference as DefensiveBuildingLevelReference).damagePerSecond;
					maxValue = (maxBuildingRef as DefensiveBuildingLevelReference).damagePerSecond;
					isPercent = true;
				}
				else
				{
					currentValue = (selectedTile.reference as DefensiveBuildingLevelReference).damageMultiTargets;
					maxValue = (maxBuildingRef as DefensiveBuildingLevelReference).damageMultiTargets;
					isPercent = false;
				}
			}
			else
			{
				currentValue = (selectedTile.reference as DefensiveBuildingLevelReference).damagePerSecond;
				maxValue = (maxBuildingRef as DefensiveBuildingLevelReference).damagePerSecond;
				isPercent = false;
			}
			break;
		case BarType.NUMBER_TARGET:
			currentValue = (selectedTile.reference as DefensiveBuildingLevelReference).numbMultiTarget;
			maxValue = (maxBuildingRef as DefensiveBuildingLevelReference).numbMultiTarget;
			isPercent = false;
			break;
		case BarType.DARK_WATER_CAP:
		case BarType.GOLD_CAP:
		case BarType.WATER_CAP:
			// Hands this row's slider, label and key to the tile; ClosePopup later hands nulls
			// back in their place.
			selectedTile.SetPopupInfo(progressBar, barLabel, "InfoBarRow_" + type.ToString().ToUpper());
			
			currentValue = (selectedTile as BaseResourceBuilding).currentCapacity;
			maxValue = (selectedTile as BaseResourceBuilding).reference.capacity;
			
			isPercent = true;
			break;
		
		case BarType.DARK_WARTER_PROD_RATE:
		case BarType.GOLD_PROD_RATE:
		case BarType.WATER_PROD_RATE:			
			// Replaces the shared maxBuildingRef with the max-level reference from the RESOURCES
			// list, so any row drawn after this one also scales against it.
			maxBuildingRef = BuildingReference.Get(selectedTile.type, BuildingReference.ListType.RESOURCES, maxLevel);
			
			currentValue = selectedTile.reference.productionRate;
			maxValue = maxBuildingRef.productionRate;
			
			break;
		case BarType.HIT_POINT:
			// Current and max are both the reference hit points, so the row starts full. The row's
			// widgets are kept for UpdateHealthProgress.
			currentValue = selectedTile.reference.hitPoints;
			maxValue = selectedTile.reference.hitPoints;
			
			hpLabel = barLabel;
			hpSlider = progressBar;
			
			break;
		case BarType.TROOP_CAP:
			// The row is kept so UpdateCampTroop can later redraw occupied army space against the
			// total.
			troopCapProgress = progressBar;
			troopCapLabel = barLabel;
			troopStringInput = "InfoBarRow_" + type.ToString().ToUpper();
			
			selectedTile.SetPopupInfo(progressBar, barLabel, "InfoBarRow_" + type.ToString().ToUpper());

			currentValue = Director.Instance.CurrentScreen.OcuppiedArmyCampSpace();
			maxValue = Director.Instance.CurrentScreen.TotalArmyCampSpace();			
			break;
			
		case BarType.CLAN_TROOP_CAP:
			currentValue = ClanCastle.occupiedCapacity;
			maxValue = selectedTile.reference.capacity;			
			break;
			
		case BarType.SPELL_CAP:
			SpellFactory sforge = selectedTile as SpellFactory;			
			// Counts ready plus in-progress spells against the factory level. A level 3 factory
			// with one spell ready and one being made shows 2 of 3.
			currentValue = sforge.CountReadySpell() + sforge.CountCreatingSpell();			
			maxValue = sforge.level;			
			break;
			
		
		case BarType.GOLD_STORAGE_CAPACITY:
			currentValue = selectedTile.currentCapacity;
			// The town hall keeps its own gold and water amounts, which replace currentCapacity
			// for these two rows.
			if (selectedTile.type == TileObject.Type.TOWN_HALL)
			{
				currentValue = (selectedTile as TownHall).currentGoldCap;
			}
			maxValue = selectedTile.reference.capacity;			
			break;	
			
		case BarType.WATER_STORAGE_CAPACITY:	
			currentValue = selectedTile.currentCapacity;
			if (selectedTile.type == TileObject.Type.TOWN_HALL)
			{
				currentValue = (selectedTile as TownHall).currentWaterCap;
			}
			maxValue = selectedTile.reference.capacity;			
			break;	
			
		case BarType.DARK_WATER_STORAGE_CAPACITY:
			currentValue = selectedTile.currentCapacity;
			
			maxValue = selectedTile.reference.capacity;			
			break;	
			
		case BarType.TRAINING_CAPACITY:
			currentValue = (selectedTile as BaseBarrack).crtCapacity;
			maxValue = selectedTile.reference.maxUnitQueue;			
			break;	
			
		case BarType.LOADING_COST:
			// The inferno loading-cost row is found by index, "01_InfoBarRow" in single mode and
			// "02_InfoBarRow" in multi. Its icon is changed to oil, overriding the icon set from
			// iconArray above.
			if (selectedTile.type == TileObject.Type.INFERNO_TOWER)
			{
				if (isSingleMode)
				{ 
					(barGroup.transform.Find("01_InfoBarRow/Icon")).GetComponent<UISprite>().spriteName = "Icon_Oil";
				}
				else
				{
					(barGroup.transform.Find("02_InfoBarRow/Icon")).GetComponent<UISprite>().spriteName = "Icon_Oil";
				}
			}
			
			currentValue = (selectedTile.reference as DefensiveBuildingLevelReference).costToLoad;
			maxValue = (maxBuildingRef as DefensiveBuildingLevelReference).costToLoad;
			
			isPercent = false;
			
			break;	
			
		case BarType.DAMAGE:
			currentValue = (selectedTile.reference as DefensiveBuildingLevelReference).damagePerSecond;
			maxValue = (maxBuildingRef as DefensiveBuildingLevelReference).damagePerSecond;
			
			isPercent = false;
			
			break;	
			
		case BarType.DAMAGE_AREA:
			// The giant bomb reads damageRadius per level; other tiles read it from the shared
			// defensive reference.
			if (selectedTile.type == TileObject.Type.GIANT_BOMB)
			{
				currentValue = (selectedTile.reference as DefensiveBuildingLevelReference).damageRadius;
				maxValue = (maxBuildingRef as DefensiveBuildingLevelReference).damageRadius;
				isPercent = false;
			}
			else
			{
				currentValue = (selectedTile.reference as DefensiveBuildingLevelReference).defensiveRef.damageRadius;
				maxValue = (maxBuildingRef as DefensiveBuildingLevelReference).defensiveRef.damageRadius;
				isPercent = false;
			}	
			break;	
		
		case BarType.REARM_COST:
			currentValue = (selectedTile.reference as DefensiveBuildingLevelReference).costToLoad;
			maxValue = (maxBuildingRef as DefensiveBuildingLevelReference).costToLoad;
			
			isPercent = false;
			break;
			
		case BarType.WAR_GOLD:
			// War bonus rows show the clan castle's stored amount against the level's maximum
			// bonus.
			currentValue = ClanCastle.warGold;
			maxValue = (selectedTile.reference as OtherBuildingReference).maxWarGoldBonus;
			isPercent = true;
			break;
			
		case BarType.WAR_WATER:
			currentValue = ClanCastle.warWater;
			maxValue = (selectedTile.reference as OtherBuildingReference).maxWarWaterBonus;
			isPercent = true;
			break;
			
		case BarType.WAR_DARK_WATER:
			currentValue = ClanCastle.warOil;
			maxValue = (selectedTile.reference as OtherBuildingReference).maxWarOilBonus;
			isPercent = true;
			break;
		}
		
		// English writes current then max; other languages write max then current. For 1500 out of
		// 2000, English gives firstValue "1500", secondValue "2000" and a backslash connector,
		// while other languages give firstValue "2000", connector "/" and secondValue "1500".
		if (Localization.instance.currentLanguage.ToUpper() == "ENGLISH")
		{
			UIVariables.AddVar("firstValue", currentValue.ToString());
			if (isPercent)
			{
				UIVariables.AddVar("secondValue", maxValue.ToString());
				UIVariables.AddVar("connectCharacter", GetConnectCharacter());
			}
		}
		else
		{
			if (isPercent)
			{
				UIVariables.AddVar("firstValue", maxValue.ToString());					
				UIVariables.AddVar("connectCharacter", GetConnectCharacter());
			}
			UIVariables.AddVar("secondValue", currentValue.ToString());
		}
		
		if (selectedTile.type == TileObject.Type.INFERNO_TOWER)
		{ 
			// English trace: a single-mode inferno at 30 damage per second with damage2nd 1000
			// ends with "30", "1000" and the connector "-".
			if (isSingleMode && isPercent && type == BarType.DAMAGE_PER_SEC)
			{
				UIVariables.AddVar("secondValue", (selectedTile.reference as DefensiveBuildingLevelReference).damage2nd.ToString());	
				UIVariables.AddVar("connectCharacter", GetConnectCharacter(false));
			}
		}
		
			
		if (selectedTile.type == TileObject.Type.INFERNO_TOWER && type == BarType.LOADING_COST)
		{
			// The inferno loading-cost row uses its own "InfoBarRow_LOADING_COST_OIL" key.
			barLabel.ProcessString("InfoBarRow_LOADING_COST_OIL");
		}
		else
		{
			barLabel.ProcessString("InfoBarRow_" + type.ToString().ToUpper());
		}
		
		
		// The fill fraction comes from Utils.GetBarWidth(current, max), and max is the max-level
		// value.
		barWidth = Utils.GetBarWidth(currentValue, maxValue);

		progressBar.value = barWidth;
		
		barGroup.Reposition();
	}
	
	/// <summary>
	/// Fills one upgrade row from three values: current, next and max level. progressBar shows the
	/// current value and progressBarAdd the next, both against max, so the visible gap between them
	/// is the gain. The label shows the current value and the increase with a "+" connector. Unlike
	/// info rows, isPercent starts false here, so values are rounded.
	/// </summary>
	private void SetUpgradeBar(BarType type, Transform infoBarRow)
	{
		backgroundBar = infoBarRow.Find("Background");
		
		progressBarAdd = infoBarRow.Find("ProgressBarAdd").GetComponent<UISlider>();
		NGUITools.SetActive(progressBarAdd.gameObject, true);
		
		progressBar = infoBarRow.Find("ProgressBar").GetComponent<UISlider>();
		
		
		icon = infoBarRow.Find("Icon").GetComponent<UISprite>();
		barLabel = infoBarRow.Find("Label").gameObject.GetComponent<StringProcessor>();	
		icon.spriteName = iconArray[(int)type];
		
		FireTower inferno = selectedTile as FireTower;
		
		bool isPercent = false;
		
		switch(type)
		{
		case BarType.DAMAGE_PER_SEC:
			if (selectedTile.type == TileObject.Type.INFERNO_TOWER)
			{
				if (isSingleMode)
				{
					// In single mode, the inferno compares damage2nd rather than damagePerSecond.
					maxValue = (maxBuildingRef as DefensiveBuildingLevelReference).damage2nd;
					currentValue = (selectedTile.reference as DefensiveBuildingLevelReference).damage2nd;
					nextValue = (nextLevelBuildingRef as DefensiveBuildingLevelReference).damage2nd;
										
				}
				else
				{
					maxValue = (maxBuildingRef as DefensiveBuildingLevelReference).damageMultiTargets;
					currentValue = (selectedTile.reference as DefensiveBuildingLevelReference).damageMultiTargets;
					nextValue = (nextLevelBuildingRef as DefensiveBuildingLevelReference).damageMultiTargets;
				}
			}
			else
			{
				maxValue = (maxBuildingRef as DefensiveBuildingLevelReference).damagePerSecond;
				currentValue = (selectedTile.reference as DefensiveBuildingLevelReference).damagePerSecond;
				nextValue = (nextLevelBuildingRef as DefensiveBuildingLevelReference).damagePerSecond;
			}
			break;
		case BarType.NUMBER_TARGET:
			maxValue = (maxBuildingRef as DefensiveBuildingLevelReference).numbMultiTarget;
			currentValue = (selectedTile.reference as DefensiveBuildingLevelReference).numbMultiTarget;
			nextValue = (nextLevelBuildingRef as DefensiveBuildingLevelReference).numbMultiTarget;
			break;
		case BarType.DARK_WATER_CAP:
		case BarType.GOLD_CAP:
		case BarType.WATER_CAP:
			maxValue = maxBuildingRef.capacity;
			currentValue = selectedTile.reference.capacity;
			nextValue = nextLevelBuildingRef.capacity;
			break;		
		case BarType.DARK_WARTER_PROD_RATE:
		case BarType.GOLD_PROD_RATE:
		case BarType.WATER_PROD_RATE:			
			maxValue = maxBuildingRef.productionRate;
			currentValue = selectedTile.reference.productionRate;
			nextValue = nextLevelBuildingRef.productionRate;
			
			// Production-rate keys also get a localized "TextPerHour" variable.
			UIVariables.AddVar("textPerHour", Localization.instance.Get("TextPerHour"));
			break;
		case BarType.HIT_POINT:
			maxValue = maxBuildingRef.hitPoints;
			currentValue = selectedTile.reference.hitPoints;
			nextValue = nextLevelBuildingRef.hitPoints;	
			
			hpLabel = barLabel;
			hpSlider = progressBar;
			
			break;
		case BarType.TROOP_CAP:
			maxValue = maxBuildingRef.capacity;
			currentValue = selectedTile.reference.capacity;
			nextValue = nextLevelBuildingRef.capacity;
			break;
		
		case BarType.CLAN_TROOP_CAP:
			maxValue = maxBuildingRef.capacity;
			currentValue = selectedTile.reference.capacity;
			nextValue = nextLevelBuildingRef.capacity;
			break;
		
		case BarType.SPELL_CAP:
			// Spell capacity is compared by level: a level 2 factory with maxLevel 5 shows 2 and 3
			// of 5.
			maxValue = maxLevel;
			currentValue = selectedTile.level;
			nextValue = currentValue + 1;
			break;
			
		case BarType.DARK_WATER_STORAGE_CAPACITY:
		case BarType.GOLD_STORAGE_CAPACITY:
		case BarType.WATER_STORAGE_CAPACITY:
			maxValue = maxBuildingRef.capacity;
			currentValue = selectedTile.reference.capacity;
			nextValue = nextLevelBuildingRef.capacity;
			
			// The town hall storage rows show only the current capacity, with no increase, and
			// return early, skipping the shared formatting below; both sliders are still set.
			if (selectedTile.type == TileObject.Type.TOWN_HALL)
			{
				UIVariables.AddVar("firstValue", currentValue.ToString());
				UIVariables.AddVar("secondValue", string.Empty);
				UIVariables.AddVar("connectCharacter", string.Empty);
				
				barLabel.ProcessString("InfoBarRow_" + type.ToString().ToUpper());
				
				progressBar.value = Utils.GetBarWidth(currentValue, maxValue);
				progressBarAdd.value = Utils.GetBarWidth(nextValue, maxValue);
				barGroup.Reposition();
				return;
			}
			break;
			
		case BarType.TRAINING_CAPACITY:
			maxValue = maxBuildingRef.maxUnitQueue;
			currentValue = selectedTile.reference.maxUnitQueue;
			nextValue = nextLevelBuildingRef.maxUnitQueue;
			break;
	
		case BarType.LOADING_COST:
			if (selectedTile.type == TileObject.Type.INFERNO_TOWER)
			{
				if (isSingleMode)
				{ 
					(barGroup.transform.Find("01_InfoBarRow/Icon")).GetComponent<UISprite>().spriteName = "Icon_Oil";
				}
				else
				{
					(barGroup.transform.Find("02_InfoBarRow/Icon")).GetComponent<UISprite>().spriteName = "Icon_Oil";
				}
			}
			
			maxValue = (maxBuildingRef as DefensiveBuildingLevelReference).costToLoad;
			currentValue = (selectedTile.reference as DefensiveBuildingLevelReference).costToLoad;
			nextValue = (nextLevelBuildingRef as DefensiveBuildingLevelReference).costToLoad;
			break;	
			
		case BarType.DAMAGE:
			maxValue = (maxBuildingRef as DefensiveBuildingLevelReference).damagePerSecond;
			currentValue = (selectedTile.reference as DefensiveBuildingLevelReference).damagePerSecond;
			nextValue = (nextLevelBuildingRef as DefensiveBuildingLevelReference).damagePerSecond;
			break;
		case BarType.DAMAGE_AREA:
			if (selectedTile.type == TileObject.Type.GIANT_BOMB)
			{
				maxValue = (maxBuildingRef as DefensiveBuildingLevelReference).damageRadius;
				currentValue = (selectedTile.reference as DefensiveBuildingLevelReference).damageRadius;
				nextValue = (nextLevelBuildingRef as DefensiveBuildingLevelReference).damageRadius;
				// Only this case sets isPercent, so the giant bomb radius is written without
				// rounding.
				isPercent = true;
			}
			else
			{
				maxValue = (maxBuildingRef as DefensiveBuildingLevelReference).defensiveRef.damageRadius;
				currentValue = (selectedTile.reference as DefensiveBuildingLevelReference).defensiveRef.damageRadius;
				nextValue = (nextLevelBuildingRef as DefensiveBuildingLevelReference).defensiveRef.damageRadius;
			}	
			break;
		
		case BarType.REARM_COST:
			maxValue = (maxBuildingRef as DefensiveBuildingLevelReference).costToLoad;
			currentValue = (selectedTile.reference as DefensiveBuildingLevelReference).costToLoad;
			nextValue = (nextLevelBuildingRef as DefensiveBuildingLevelReference).costToLoad;
			break;
		
		case BarType.WAR_GOLD:
			maxValue = (maxBuildingRef as OtherBuildingReference).maxWarGoldBonus;
			currentValue = (selectedTile.reference as OtherBuildingReference).maxWarGoldBonus;
			nextValue = (nextLevelBuildingRef as OtherBuildingReference).maxWarGoldBonus;
			break;
			
		case BarType.WAR_WATER:
			maxValue = (maxBuildingRef as OtherBuildingReference).maxWarWaterBonus;
			currentValue = (selectedTile.reference as OtherBuildingReference).maxWarWaterBonus;
			nextValue = (nextLevelBuildingRef as OtherBuildingReference).maxWarWaterBonus;
			break;
			
		case BarType.WAR_DARK_WATER:
			maxValue = (maxBuildingRef as OtherBuildingReference).maxWarOilBonus;
			currentValue = (selectedTile.reference as OtherBuildingReference).maxWarOilBonus;
			nextValue = (nextLevelBuildingRef as OtherBuildingReference).maxWarOilBonus;
			break;
		}

		// Outside English, the first value is the current one and the second is the increase; in
		// English it is the other way round. Hit points going from 400 to 450 give "400", "+",
		// "50" outside English and "50", "+", "400" in English. Non-percent values go through
		// Math.Round, which rounds halves to even by default, so 2.5 shows as 2.
		if (Localization.GetLanguageCode() != (int) Language.ENGLISH)
		{
			if (isPercent)
			{
				UIVariables.AddVar("firstValue", currentValue.ToString());
				UIVariables.AddVar("secondValue", (nextValue - currentValue).ToString());	
			}
			else
			{
				UIVariables.AddVar("firstValue", Math.Round((double)currentValue).ToString());
				UIVariables.AddVar("secondValue", Math.Round((double)(nextValue - currentValue)).ToString());
			}
			
			UIVariables.AddVar("connectCharacter", "+");
			
			// When the level brings no change, the increase and the "+" are blanked, leaving the
			// current value alone.
			if (nextValue - currentValue == 0)
			{
				UIVariables.AddVar("secondValue", string.Empty);
				UIVariables.AddVar("connectCharacter", string.Empty);
			}
		}
		else
		{
			if (isPercent)
			{
				UIVariables.AddVar("firstValue", (nextValue - currentValue).ToString());
				UIVariables.AddVar("secondValue", currentValue.ToString());	
			}
			else
			{
				UIVariables.AddVar("firstValue", Math.Round((double)(nextValue - currentValue)).ToString());
				UIVariables.AddVar("secondValue", Math.Round((double)currentValue).ToString());
			}
			
			UIVariables.AddVar("connectCharacter", "+");
			
			if (nextValue - currentValue == 0)
			{
				UIVariables.AddVar("firstValue", string.Empty);
				UIVariables.AddVar("connectCharacter", string.Empty);
			}
		}
		
		if (selectedTile.type == TileObject.Type.INFERNO_TOWER && type == BarType.LOADING_COST)
		{
			barLabel.ProcessString("InfoBarRow_LOADING_COST_OIL");
		}
		else
		{
			barLabel.ProcessString("InfoBarRow_" + type.ToString().ToUpper());
		}
		
		// Both sliders are scaled against the same maxValue.
		progressBar.value = Utils.GetBarWidth(currentValue, maxValue);
		progressBarAdd.value = Utils.GetBarWidth(nextValue, maxValue);
		barGroup.Reposition();		
	}
	
	/// <summary>
	/// Returns the rows for a unit info popup by unit type, in display order, using the shared
	/// barTypes list. Heroes have two layouts: isSkillInfoPopup selects the ability rows, and
	/// otherwise the normal stat rows are used.
	/// </summary>
	public static List<BarType> GetUnitBarTypes(int unitType, bool isSkillInfoPopup = false)
	{
		barTypes.Clear();
		
		switch(unitType)
		{
		case (int)SoldierReference.UnitType.HEALER:

			barTypes.Add(BarType.HEAL);
			barTypes.Add(BarType.HIT_POINT);
			barTypes.Add(BarType.COST_WATER);

			break;
			
		case (int)SoldierReference.UnitType.BARBARIAN_KING:
		case (int)SoldierReference.UnitType.ARCHER_QUEEN:
			
			if (isSkillInfoPopup)
			{
				barTypes.Add(BarType.DAMAGE_INCREASE);
				barTypes.Add(BarType.HEALTH_RECOVERY);
				// Both heroes list damage increase, health recovery and summon unit. In third
				// place, the archer queen adds speed increase and the barbarian king adds ability
				// time.
				if (unitType == (int)SoldierReference.UnitType.ARCHER_QUEEN)
				{
					barTypes.Add(BarType.SPEED_INCREASE);
				}
				else
				{
					barTypes.Add(BarType.ABILITY_TIME);	
				}
				barTypes.Add(BarType.SUMMON_UNIT);
			}
			else
			{
				barTypes.Add(BarType.DAMAGE_PER_SEC);
				barTypes.Add(BarType.HIT_POINT);
				barTypes.Add(BarType.REGEN_TIME);
				barTypes.Add(BarType.ABILITY_LEVEL);
			}
			
			break;
		
		// These units cost dark water; the witch also gets a row for max summoned units.
		case (int)SoldierReference.UnitType.MINION:
		case (int)SoldierReference.UnitType.VALKYRIE:
		case (int)SoldierReference.UnitType.HOG_RIDER:
		case (int)SoldierReference.UnitType.GOLEM:
		case (int)SoldierReference.UnitType.WITCH:
			
			barTypes.Add(BarType.DAMAGE_PER_SEC);
			barTypes.Add(BarType.HIT_POINT);
			barTypes.Add(BarType.COST_DARK_WATER);
			
			if (unitType == (int)SoldierReference.UnitType.WITCH)
			{
				barTypes.Add(BarType.MAX_SUMMONED_UNITS);
			}
		
			break;
			
		// Golemite and scorpion get no cost row.
		case (int)SoldierReference.UnitType.GOLEMITE:
		case (int)SoldierReference.UnitType.SCORPION:
			
			barTypes.Add(BarType.DAMAGE_PER_SEC);
			barTypes.Add(BarType.HIT_POINT);

			break;
			
		// Any unit not named above gets damage, hit points and a water cost.
		default:
			
			barTypes.Add(BarType.DAMAGE_PER_SEC);
			barTypes.Add(BarType.HIT_POINT);
			barTypes.Add(BarType.COST_WATER);
			
			break;
		}
		
		return barTypes;
	}
	
	/// <summary>
	/// Uses the same shared list as GetUnitBarTypes. Each listed spell gets one or two effect rows
	/// followed by a water cost; a spell type with no case returns an empty list.
	/// </summary>
	public static List<BarType> GetSpellBarTypes(int spellType)
	{
		barTypes.Clear();
		
		switch(spellType)
		{
		case (int)SpellReference.Type.LIGHTNING:
			
			barTypes.Add(BarType.TOTAL_DAMAGE);
			barTypes.Add(BarType.COST_WATER);
			
			break;
		
		case (int)SpellReference.Type.HEALING:
			
			barTypes.Add(BarType.TOTAL_HEAL);
			barTypes.Add(BarType.COST_WATER);
			
			break;
		
		case (int)SpellReference.Type.RAGE:
			
			barTypes.Add(BarType.DAMAGE_BOOST);
			barTypes.Add(BarType.SPEED_BOOST);
			barTypes.Add(BarType.COST_WATER);
			
			break;
			
		case (int)SpellReference.Type.JUMP:
			
			barTypes.Add(BarType.REGEN_TIME_spell);
			barTypes.Add(BarType.COST_WATER);
			
			break;
			
		case (int)SpellReference.Type.FREEZE:
			
			barTypes.Add(BarType.SPELL_DURATION);
			barTypes.Add(BarType.COST_WATER);
			
			break;
		}
		
		return barTypes;
	}
	
	/// <summary>
	/// Lists the ready spells of the factory. Old items are destroyed first; DestroyImmediate
	/// removes each child at once, so the while loop ends when childCount reaches 0. Spell ids 16
	/// to 20 are checked, each present spell adds an item named with a running number, and ten
	/// greyed empty boxes are always appended after them.
	/// </summary>
	public void LoadReadySpell()
	{
		NGUITools.SetActive(listItemCamera.parent.gameObject, true);
		
		while(listItemGrid.transform.childCount > 0)
		{
			DestroyImmediate(listItemGrid.transform.GetChild(0).gameObject);
		}
		listItemGrid.Reposition();
	
		SpellFactory sforge = selectedTile as SpellFactory;
		
		NGUITools.SetActive(totalLabel.gameObject, true);
			
		// Shows the ready spells against the factory level, for example 2 against 3.
		UIVariables.AddVar("currentSpell", sforge.CountReadySpell().ToString());
		UIVariables.AddVar("totalSpell", sforge.level.ToString());
		totalLabel.ProcessString("PopupInfo_ListInfo_TotalSpell");
		
		int count = 1;
		int level = 0;
		
		for (int i = 16; i < 21; i++)
		{
			if (UnitTrainingManager.GetUnit(i) > 0)
			{
				spellLevelRef = SpellLevelReference.Get(i, UnitTrainingManager.GetUnitLevel(i));
				
				string name = ((SpellReference.Type)spellLevelRef.type).ToString();		
				item = NGUITools.AddChild(listItemGrid.gameObject, unitInfoPrefab).transform;	
				// Items are named "<n>_<spell>" with n starting at 1, so they keep the order of
				// the id loop.
				item.name = count + "_" + name;
				NGUITools.SetActive(item.Find("UnitIcon").gameObject, true);
				
				item.Find("UnitIcon").GetComponent<UISprite>().spriteName = SoldierReference.unitSpriteNames[spellLevelRef.type];
				NGUITools.SetActive(item.Find("BuildingIcon").gameObject, false);
				item.Find("NumLabel").GetComponent<UILabel>().text = "x" + UnitTrainingManager.GetUnit(i);
				
				level = UnitTrainingManager.GetUnitLevel(spellLevelRef.type);
				// Stars appear only above level 1. The first level stars are enabled and the rest
				// disabled, so level 3 with five star children shows three.
				if (level > 1)
				{
					item.Find("Stars").gameObject.SetActive(true);
					
					for (int j = 0; j < item.Find("Stars").childCount; j++)
					{
						if (j < level)
						{
							NGUITools.SetActive(item.Find("Stars").GetChild(j).gameObject, true);
						}
						else
						{
							NGUITools.SetActive(item.Find("Stars").GetChild(j).gameObject, false);
						}
					}
				} 
				else
				{
					item.Find("Stars").gameObject.SetActive(false);
				}
				
				count++;
			}
		}
		
		for (int i = 0; i < 10; i++)
		{
			item = MyPoolManager.Spawn("EmptyItem");
			NGUITools.AddChildNoInstantiate(listItemGrid.gameObject, item.gameObject, false);
			item.gameObject.name = "Box";
			GrayScale.SetGrayScale(item.gameObject, true);		
		}
		
		listItemGrid.Reposition();
	}
	
	/// <summary>
	/// Lists clan castle troops in the troop grid, then pads it with greyed empty boxes up to 15
	/// children. With 4 troop items, 11 boxes are added; with 15 or more, none are.
	/// </summary>
	public void LoadClanTroop()
	{
		if (troopGrid.GetChildList().Count > 0)
		{
			troopGrid.ClearChildren();
		}
		
		troopGrid.Reposition();
	
		NGUITools.SetActive(totalLabel.gameObject, true);
		
		totalLabel.ProcessString("PopupInfo_ListInfo_ClanTroop");
		
		int unitType = 0;
		
		string name = string.Empty;
		
		for (int i = 0; i < ClanCastle.units.Count; i++)
		{	
			unitType = ClanCastle.units[i].unitType;  
			
			name = ((SoldierReference.UnitType)unitType).ToString();
			
			if (ClanCastle.units[i].quantity > 0)
			{
				// && binds tighter than ||, so troops appear on the player's own game screen, or
				// when viewing another village of the same clan.
				if (Global.isOnGameScreen || Global.isViewingOther && ViewOtherScreen.IsSameClan())
				{
				
					item = NGUITools.AddChild(troopGrid.gameObject, unitInfoPrefab).transform;	
					// The name is prefixed with the sort characters of unitListOrder, so the grid
					// orders troops by that list rather than by their order in the castle.
					item.gameObject.name = Utils.GetSortCharacters(SoldierReference.unitListOrder[unitType]) + "_" + name;
					NGUITools.SetActive(item.Find("UnitIcon").gameObject, true);
					item.Find("UnitIcon").gameObject.GetComponent<UISprite>().spriteName = SoldierReference.unitSpriteNames[unitType];
					NGUITools.SetActive(item.Find("BuildingIcon").gameObject, false);
					item.Find("NumLabel").gameObject.GetComponent<UILabel>().text = "x" + ClanCastle.units[i].quantity;
					
					int level = ClanCastle.units[i].unitLevel;
					if (level > 1)
					{
						item.Find("Stars").gameObject.SetActive(true);
						
						for (int j = 0; j < item.Find("Stars").childCount; j++)
						{
							if (j < level)
							{
								NGUITools.SetActive(item.Find("Stars").GetChild(j).gameObject, true);
							}
							else
							{
								NGUITools.SetActive(item.Find("Stars").GetChild(j).gameObject, false);
							}
						}
					} 
					else
					{
						item.Find("Stars").gameObject.SetActive(false);
					}
				}
			}
		}
		
		int childCount = troopGrid.transform.childCount;
		
		for (int i = 0; i < 15 - childCount ; i++)
		{
			item = MyPoolManager.Spawn("EmptyItem");
			NGUITools.AddChildNoInstantiate(troopGrid.gameObject, item.gameObject, false);
			item.gameObject.name = "Box";
			GrayScale.SetGrayScale(item.gameObject, true);
		}

		troopGrid.Reposition();
	}
	
	/// <summary>
	/// Linear search of the troop grid by exact object name. It returns null when no item matches,
	/// which UpdateCampTroop treats as a new unit.
	/// </summary>
	private Transform FindUnitPrefab(string name)
	{
		for (int i = 0; i < troopGrid.GetChildList().Count; i++)
		{
			if (troopGrid.GetChild(i).name == name)
			{
				return troopGrid.GetChild(i);
			}
		} 
		
		return null;
	}
	
	/// <summary>
	/// Refreshes army camp troops and capacity while the INFO popup is open. Existing items, found
	/// by the "&lt;int type&gt;_&lt;TypeName&gt;" names LoadCampTroop uses, get new counts, and
	/// units without an item get one. It needs the TROOP_CAP row captured by SetInfoBar, since that
	/// row's slider, label and key are reused.
	/// </summary>
	public void UpdateCampTroop()
	{
		if (selectedTile == null || selectedTile.type != TileObject.Type.ARMY_CAMP)
		{
			return;			
		}

		if (selectedTile.type == TileObject.Type.ARMY_CAMP && popupType == PopupType.UPGRADE) return;
		
		int unitType = 0;
		
		string name = string.Empty;
		
		List<SoldierReference.UnitType> units = new List<SoldierReference.UnitType>();
		
		for (int i = 0; i < SoldierReference.barrackUnits.Length; i++)
		{
			units.Add(SoldierReference.barrackUnits[i]);
		}
		
		for (int j = 0; j < SoldierReference.darkBarrackUnits.Length; j++)
		{
			units.Add(SoldierReference.darkBarrackUnits[j]);
		}
		
		Transform unitPrefab = null;
		for (int i = 0; i < units.Count; i++)
		{
			// Despite its name, unitType here holds the count of that unit returned by GetUnit.
			unitType = UnitTrainingManager.GetUnit((int)units[i]);
			
			if (Global.isOnGameScreen || Global.isViewingOther && ViewOtherScreen.IsSameClan())
			{
				unitPrefab = FindUnitPrefab((int)units[i] + "_" + units[i].ToString());
			
				if (unitPrefab != null)
				{		
					if (unitType > 0)
					{
						unitPrefab.Find("NumLabel").gameObject.GetComponent<UILabel>().text = "x" + unitType;
					}
				}
				else
				{
					if (unitType > 0)
					{
						item = NGUITools.AddChild(troopGrid.gameObject, unitInfoPrefab).transform;
						NGUITools.SetActive(item.Find("BuildingIcon").gameObject, false);
						name = units[i].ToString();
						item.gameObject.name = (int)units[i] + "_" + name;
						
						NGUITools.SetActive(item.Find("UnitIcon").gameObject, true);
						item.Find("UnitIcon").gameObject.GetComponent<UISprite>().spriteName = SoldierReference.unitSpriteNames[(int)units[i]];
						NGUITools.SetActive(item.Find("BuildingIcon").gameObject, false);
						item.Find("NumLabel").gameObject.GetComponent<UILabel>().text = "x" + unitType;
						
						int level = UnitTrainingManager.GetUnitLevel((int)units[i]);
						
						item.Find("Stars").gameObject.SetActive(true);
						
						// Star children are named "1" to n. Star j is visible only up to the
						// unit's maxLevel, and uses the active sprite up to the current level:
						// maxLevel 4 and level 2 with six stars gives two active, two grey and two
						// hidden.
						for (int j = 1; j <= item.Find("Stars").childCount; j++)
						{
							if(j <= SoldierReference.Get((int)units[i]).maxLevel) {
								
								NGUITools.SetActive(item.Find("Stars/" + j).gameObject, true);
								
								if (j <= level)
								{
									item.Find("Stars/" + j).GetComponent<UISprite>().spriteName = "Training_Star_Active";
								
								}
								else
								{
									item.Find("Stars/" + j).GetComponent<UISprite>().spriteName = "Training_Star_Grey";
								}
							}
							else {
								NGUITools.SetActive(item.Find("Stars/" + j).gameObject, false);
							}
						}
					}
				}
			}
		}
		
		troopGrid.Reposition();
		
		int ocuppiedSpace = Director.Instance.CurrentScreen.OcuppiedArmyCampSpace();
		int totalSpace = Director.Instance.CurrentScreen.TotalArmyCampSpace();
		
		// Capacity and label follow the same language order as SetInfoBar: English puts occupied
		// before total, and other languages put total before occupied.
		troopCapProgress.sliderValue = Utils.GetBarWidth(ocuppiedSpace, totalSpace);
		
		string[] content;
		
		if (Localization.instance.currentLanguage.ToUpper() == "ENGLISH")
		{
			content = new string[3]
			{
				ocuppiedSpace.ToString(),
				totalSpace.ToString(),
				GetConnectCharacter()
			};
		}
		else
		{
			content = new string[3]
			{
				totalSpace.ToString(),
				ocuppiedSpace.ToString(),
				GetConnectCharacter()
			};
		}
		
		// ProcessString takes the saved "InfoBarRow_TROOP_CAP" key, with the three values passed
		// in directly instead of through UIVariables.
		troopCapLabel.ProcessString(troopStringInput, content);
	}
	
	/// <summary>
	/// Lists the units trained for the army camp, barrack units first and dark barrack units after.
	/// Items are shown on the player's own screen, or when viewing a same-clan village that is not
	/// being scouted. Each item gets a UIDragScrollView so it can drag the list, and the grid is
	/// padded with empty boxes up to 15 children; these boxes are not greyed.
	/// </summary>
	public void LoadCampTroop()
	{
		for (int i = 0; i < troopGrid.GetChildList().Count; i++)
		{
			DestroyImmediate(troopGrid.GetChild(i).gameObject);
		}
	
		NGUITools.SetActive(totalLabel.gameObject, true);
			
		totalLabel.ProcessString("PopupInfo_ListInfo_TotalTroop");
		
		int unitType = 0;
		
		string name = string.Empty;
		
		List<SoldierReference.UnitType> units = new List<SoldierReference.UnitType>();
		
		for (int i = 0; i < SoldierReference.barrackUnits.Length; i++)
		{
			units.Add(SoldierReference.barrackUnits[i]);
		}
		
		for (int i = 0; i < SoldierReference.darkBarrackUnits.Length; i++)
		{
			units.Add(SoldierReference.darkBarrackUnits[i]);
		}
		
		for (int i = 0; i < units.Count; i++)
		{
			// unitType holds the trained count; units with none get no item.
			unitType = UnitTrainingManager.GetUnit((int)units[i]);
			if (unitType > 0)
			{
				if (Global.isOnGameScreen || Global.isViewingOther && ViewOtherScreen.IsSameClan() && !ViewOtherScreen.isScout)
				{
					item = NGUITools.AddChild(troopGrid.gameObject, unitInfoPrefab).transform;
					NGUITools.SetActive(item.Find("BuildingIcon").gameObject, false);
					name = units[i].ToString();
					item.gameObject.name = (int)units[i] + "_" + name;
					item.gameObject.AddComponent<UIDragScrollView>();
					
					NGUITools.SetActive(item.Find("UnitIcon").gameObject, true);
					item.Find("UnitIcon").gameObject.GetComponent<UISprite>().spriteName = SoldierReference.unitSpriteNames[(int)units[i]];
					NGUITools.SetActive(item.Find("BuildingIcon").gameObject, false);
					item.Find("NumLabel").gameObject.GetComponent<UILabel>().text = "x" + unitType;
					
					int level = UnitTrainingManager.GetUnitLevel((int)units[i]);
					
					item.Find("Stars").gameObject.SetActive(true);
					// Star j counts from 1 to match the child names, and follows the same
					// visibility and sprite rule as in UpdateCampTroop.
					for (int j = 1; j <= item.Find("Stars").childCount; j++)
					{
						//Disable if soldier has maxlevel < 6. Press on star to trigger bug: happen if you have more than 5 upgraded level on camp popup, madness!
						if(j <= SoldierReference.Get((int)units[i]).maxLevel) {
							
							NGUITools.SetActive(item.Find("Stars/" + j).gameObject, true);
							
							if (j <= level)
							{
								item.Find("Stars/" + j).GetComponent<UISprite>().spriteName = "Training_Star_Active";
							
							}
							else
							{
								item.Find("Stars/" + j).GetComponent<UISprite>().spriteName = "Training_Star_Grey";
							}
						}
						else {
							NGUITools.SetActive(item.Find("Stars/" + j).gameObject, false);
						}
					}
				}
			}
		}
		
		int childCount = troopGrid.transform.childCount;
		for (int i = 0; i < 15 - childCount ; i++)
		{
			item = MyPoolManager.Spawn("EmptyItem");
			NGUITools.AddChildNoInstantiate(troopGrid.gameObject, item.gameObject, false);
			item.gameObject.name = "Box";
		}
		
		troopGrid.Reposition();
	}
	
	/// <summary>
	/// Shows the spell unlocked by the next factory level. Each spell id from 16 to 20 is checked
	/// at level 1, and any spell whose spellFactoryReq equals level + 1 sets the icon. There is no
	/// break, so the last match wins; with no match, the icon keeps its previous sprite. A level 2
	/// factory shows the spell requiring level 3.
	/// </summary>
	public void ShowUnlocksSpellInfo()
	{
		NGUITools.SetActive(unlocksInfo.gameObject, true);
		NGUITools.SetActive(unlockItem.gameObject, true);
		NGUITools.SetActive(unlockBuildingCamera.gameObject, false);
		unlocksLabel.SetText("PopupInfo_UpgradeInfo_UnlocksSpell");
		
		SpellFactory forge = selectedTile as SpellFactory;
		
		int level = forge.level;
		
		spellLevelRef = null;
		for (int i = 16; i < 21; i++)
		{
			 spellLevelRef = SpellLevelReference.Get(i, 1);
			 if (level + 1 == spellLevelRef.spellRef.spellFactoryReq)
			 {
				 unlockItem.Find("UnlockIcon").gameObject.GetComponent<UISprite>().spriteName = SoldierReference.unitSpriteNames[spellLevelRef.type];
			 }
		}
	}
	
	/// <summary>
	/// Shows the first unit whose barracksRequireLevel equals the next barrack level. A Barrack
	/// uses barrackUnits; any other tile, such as the dark barrack, copies darkBarrackUnits over
	/// the start of the same array and uses that count.
	/// </summary>
	public void ShowUnlocksUnitInfo()
	{
		NGUITools.SetActive(unlocksInfo.gameObject, true);
		NGUITools.SetActive(unlockItem.gameObject, true);
		NGUITools.SetActive(unlockBuildingCamera.gameObject, false);
		unlocksLabel.SetText("PopupInfo_UpgradeInfo_UnlocksUnit");
		
		int level = selectedTile.level;
		
		SoldierLevelReference unitRef = null;
				
		Barrack barrack = selectedTile as Barrack;
		
		// The fixed 24-slot buffer limits the lists: Array.Copy throws if either unit list is
		// longer.
		SoldierReference.UnitType[] units = new SoldierReference.UnitType[24];
		Array.Copy(SoldierReference.barrackUnits, units, SoldierReference.barrackUnits.Length);

		int unitCount = SoldierReference.barrackUnits.Length;
		
		if (barrack == null)
	   	{
			Array.Copy(SoldierReference.darkBarrackUnits, units, SoldierReference.darkBarrackUnits.Length);
		
			unitCount = SoldierReference.darkBarrackUnits.Length;
		}
		
		for (int i = 0; i < unitCount; i++)
		{
			unitRef = SoldierLevelReference.Get((int)units[i], 1);
			
			if (level + 1 == unitRef.soldierRef.barracksRequireLevel)
			{
				unlockItem.Find("UnlockIcon").gameObject.GetComponent<UISprite>().spriteName = SoldierReference.unitSpriteNames[(int)units[i]];
				break;
			}
		}		
	}	
	
	/// <summary>
	/// Shows the buildings the next town hall level adds. The four building lists are joined in the
	/// order resource, defense, army, other. For each building, the allowed count at this level is
	/// compared with the next: 0 then 1 shows "TextNew", 2 then 3 shows "x1", and no increase adds
	/// nothing. Items are named by their index in the joined list, which keeps that order.
	/// </summary>
	public void ShowUnlocksBuildingInfo()
	{
		NGUITools.SetActive(unlocksInfo.gameObject, true);
		NGUITools.SetActive(unlockBuildingCamera.gameObject, true);
		NGUITools.SetActive(unlockItem.gameObject, false);
		
		unlocksLabel.SetText("PopupInfo_UpgradeInfo_UnlocksBuildings");
		
		int shopResourceCount = BuildingReference.shopResourceBuildings.Length;
		int shopDefenseCount = BuildingReference.shopDefenseBuildings.Length;
		int shopArmyCount = BuildingReference.shopArmyBuildings.Length;
		int otherCount = BuildingReference.otherBuildings.Length;
		int totalCount = shopResourceCount + shopDefenseCount + shopArmyCount + otherCount;
		
		TileObject.Type[] buildings = new TileObject.Type[totalCount];
		
		BuildingReference.shopResourceBuildings.CopyTo(buildings, 0);
		BuildingReference.shopDefenseBuildings.CopyTo(buildings, shopResourceCount);
		BuildingReference.shopArmyBuildings.CopyTo(buildings, shopResourceCount+shopDefenseCount);
		BuildingReference.otherBuildings.CopyTo(buildings, shopResourceCount+shopDefenseCount+shopArmyCount);
		
		int level = selectedTile.level;
		
		string count = string.Empty;	
		int countThisLevel;
		int countNextLevel;
		
		for (int i = 0; i < totalCount; i++)
		{
			townHallLevelRef = TownHallLevelReference.Get(buildings[i]);
			
			// numBuilding is indexed by town hall level minus one, so level - 1 is the current
			// level and level is the next. Each list needs at least level + 1 entries.
			countThisLevel = townHallLevelRef.numBuilding[level - 1];
			countNextLevel = townHallLevelRef.numBuilding[level];
			
			count = string.Empty;
			
			if (countThisLevel == 0 && countNextLevel > 0)
			{
				count = Localization.instance.Get("TextNew");	
			}
			else if (countNextLevel - countThisLevel > 0)
			{
				count = "x" + (countNextLevel - countThisLevel);
			}
			
			if (count != string.Empty)
			{
				item = NGUITools.AddChild(unlocksBuilding.gameObject, unitInfoPrefab).transform;		
				item.name = Utils.GetSortCharacters(i) + "_UnitInfo";
				NGUITools.SetActive(item.Find("UnitIcon").gameObject, false);
				NGUITools.SetActive(item.Find("BuildingIcon").gameObject, true);
				tempSprite = item.Find("BuildingIcon").GetComponent<UISprite>();
				tempSprite.spriteName = buildingSpriteName[(int)buildings[i]].ToString();
				NGUITools.SetActive(item.Find("Stars").gameObject, false);
				item.Find("NumLabel").gameObject.GetComponent<UILabel>().text = count;
								
				// Each item gets a UIDragCamera once, pointed at the unlock camera, so dragging an
				// item scrolls the list.
				if (item.GetComponent<UIDragCamera>() == null)	
				{
					item.gameObject.AddComponent<UIDragCamera>();
				}
				
				item.GetComponent<UIDragCamera>().draggableCamera = unlockBuildingCamera.GetComponent<UIDraggableCamera>();
			}
		}
		
		unlocksBuilding.Reposition();
	}
	
	/// <summary>
	/// Destroys the whole popup object at once when Init has cached its transform; before Init it
	/// does nothing.
	/// </summary>
	public override void Destroy()
	{
		if (this.thisTransform != null)
		{
			DestroyImmediate(this.thisTransform.gameObject);
		}
	}
	
	/// <summary>
	/// Destroys the unlock items ShowUnlocksBuildingInfo created, then lays out both tables again.
	/// </summary>
	private void UnloadObjects()
	{		
		for (int i = 0; i < unlocksBuilding.children.Count; i++)
		{
			DestroyImmediate(unlocksBuilding.children[i].gameObject);
		}
		
		unlocksBuilding.Reposition();
        barGroup.Reposition();
    }

	/// <summary>
	/// Releases the icon material from the material manager; walls, air bombs and seeking air mines
	/// are skipped. A missing BuildingSprite makes GetComponentInChildren return null, and the
	/// resulting exception is logged instead of stopping the close.
	/// </summary>
	private void UnloadBuildingObject()
	{		
		try
		{
			if (selectedTile.type != TileObject.Type.WALL && selectedTile.type != TileObject.Type.AIR_BOMB && selectedTile.type != TileObject.Type.SEEKING_AIR_MINE)
			{
				Manager.materialManager.SetShader(buildingIcon.gameObject, MaterialManager.ShaderType.TRANSPARENT);
				Manager.materialManager.Remove(buildingIcon.GetComponentInChildren<BuildingSprite>().GetComponent<Renderer>().sharedMaterial, true);
			}
		}
		catch(ArgumentNullException ex)
		{
			Debug.LogError("ArgumentNullException " + ex.ToString());
		}
		catch(Exception exx)
		{
			Debug.LogError("Second ArgumentNullException " + exx.ToString());
		}
	}
	
	/// <summary>
	/// Runs after closing. It unloads the unlock items and the icon material, lets the base class
	/// finish, destroys the popup object, and clears UIPopup's reference so nothing keeps pointing
	/// at the destroyed popup.
	/// </summary>
	public override void HandleClosePopupCallback()
	{	
		UnloadObjects();
		UnloadBuildingObject();

		base.HandleClosePopupCallback();		
		// Unity's Destroy takes effect at the end of the frame, so fields are still readable in
		// the rest of this method.
		Destroy(gameObject);
		UIPopup.Instance.popupInfo = null;
	}
	
	/// <summary>
	/// Starts closing. It hides the grid, clears the tile's open flag, and hands the tile nulls in
	/// place of the row widgets given to it by SetPopupInfo during SetInfoBar. The icon then fades
	/// to alpha 0 over 0.4 seconds before the base close runs.
	/// </summary>
	public override void ClosePopup()
	{
		NGUITools.SetActive(troopGrid.gameObject, false);
		selectedTile.isPopupInfoOpen = false;
		selectedTile.SetPopupInfo(null, null, string.Empty);
		
		// Air bombs and seeking air mines keep their shader; every other type, walls included,
		// gets the transparent shader for the fade.
		if (selectedTile.type != TileObject.Type.AIR_BOMB && selectedTile.type != TileObject.Type.SEEKING_AIR_MINE)
		{
			Manager.materialManager.SetShader(buildingIcon.gameObject, MaterialManager.ShaderType.TRANSPARENT);
		}
		SpriteManager.ColorTo(buildingIcon.gameObject, new Color(1,1,1,0), .4f);
		
		base.ClosePopup();
	}
	
	/// <summary>
	/// Clears the open flag before the base class closes all popups.
	/// </summary>
	public override void CloseAll(bool noAnimation = false)
	{
		selectedTile.isPopupInfoOpen = false;
		
		base.CloseAll(noAnimation);
	}
	
	/// <summary>
	/// Gives the connector placed between two values. With useDash it is "/" outside English and a
	/// single backslash in English; without it, it is "-", which is used for the single-mode
	/// inferno damage row.
	/// </summary>
	public string GetConnectCharacter(bool useDash = true)
	{
		if (useDash)
		{
			if (Localization.GetLanguageCode() != (int) Language.ENGLISH)
			{
				return "/";
			}
			else
			{
				return "\\";
			}
		}
		else 
		{
			return "-";
		}
	}
	
}

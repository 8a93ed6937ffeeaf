/*
 * Base behaviour for objects on the village tile grid: buildings, walls, traps, obstacles and
 * decorations. Init reads a JSON record and claims tiles on the Floor; InitAfterLoadBuildingPrefab
 * then finishes setup once the visual prefab is attached. Touch callbacks inherited from
 * TouchableObject drive a small state machine (PLACED, SELECTING, MOVING, FINISH_MOVING) that
 * lifts, drags, validates and drops the object. Construction and upgrade timers are derived from
 * startBuildTime plus the build time of reference or nextLevelReference; DisplayBuildTimeLeft
 * polls them until FinishBuilding promotes the level. HUD pieces are spawned lazily from
 * MyPoolManager by their properties and returned by the matching Remove methods, and in battle the
 * object writes its footprint into path-finding maps and target lists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Boomlagoon.JSON;

public class TileObject : TouchableObject, IPurchase {
	/// <summary>
	/// Values from 0 are buildings and traps, from 1000 obstacles and from 2000 decorations.
	/// Several names are aliases that reuse an earlier member's number, so switches and == checks
	/// cannot tell them apart, and .NET does not define which name ToString returns for a shared
	/// value. That matters because NameLabel and Save build localisation keys from type.ToString().
	/// </summary>
	public enum Type {
		/// <summary>
		/// NULL (-1) is the value CanMoveInEditMode rejects, and the value passed to
		/// buildingPrefab.SetLevel when an upgrade is applied.
		/// </summary>
		NULL = -1,
		CANNON,
		ARCHER_TOWER,
		MORTAR,
		AIR_DEFENSE,
		WIZARD_TOWER,
		HIDDEN_TESLA,
		X_BOW,
		WALL,
		BOMB,
		SPRING_TRAP,
		GIANT_BOMB,
		AIR_BOMB,
		SEEKING_AIR_MINE,
		GOLD_MINE,
		ELIXIR_COLLECTOR,
		DARK_ELIXIR_DRILL,
		GOLD_STORAGE,
		ELIXIR_STORAGE,
		DARK_ELIXIR_STORAGE,
		BUILDERS_HUT,
		BARRACK,
		DARK_BARRACK,
		BARBARIAN_KING_ALTAR,
		ARCHER_QUEEN_ALTAR,
		ARMY_CAMP,
		LABORATORY,
		SPELL_FACTORY,
		TOWN_HALL,
		CLAN_CASTLE,
		SMALL_TENT,
		COLONIAL_TENT,
		INFERNO_TOWER,
		ROCKET,
		DARK_ARMY_CAMP,
		HERB_GARDEN,
		INFERNO_TOWER_2,
		/// <summary>
		/// JAVELIN_THROWER, PREDEFINED_ARMY and SCHOOL add no new numbers: the first two equal
		/// CANNON (0) and SCHOOL equals LABORATORY. Code testing type == CANNON therefore also
		/// matches them.
		/// </summary>
		JAVELIN_THROWER = CANNON,
		PREDEFINED_ARMY = CANNON,
		SCHOOL = LABORATORY,
		//OBSTACLE
		STATUE = 1000,
		FLOWER,
		FLAG,
		TORCH,
		FLOWER_BED1,
		FLOWER_BED2,
		FLOWER_BED3,
		PALM_TREE,
		RALLY_FLAG,
		CAMP_DEAD_PALM,
		CAMP_FLAG,
		CAMP_RALLY_FLAG,
		CAMP_ROCK_LARGE,
		CAMP_ROCK_MEDIUM,
		CAMP_ROCK_GROUP,
		CAMP_ROCK_SMALL,
		CAMP_SKULL,
		CAMP_TORCH,
		CAMP_TREE,
		CAMP_CAMEL_SKELETON,
		FLAG_ABUDHABI,
		FLAG_BAHRAIN,
		FLAG_BAHRAIN2,
		FLAG_EGYPT,
		FLAG_FUJAIRAH,
		FLAG_HAIL,
		FLAG_HEJAZ,
		FLAG_JORDAN1,
		FLAG_JORDAN2,
		FLAG_KUWAIT1,
		FLAG_KUWAIT2,
		FLAG_OMAN,
		FLAG_QATAR1,
		FLAG_QATAR2,
		FLAG_SAUDI1,
		FLAG_SAUDI2,
		FLAG_SAUDI3,
		FLAG_SAUDI4,
		FLAG_SAUDI5,
		FLAG_SYRIA,
		FLAG_UAE,
		FLAG_UMMALQUWAIN,
		BOWL_OF_DATES,
		GIANT_LANTERN,
		JUG_OF_BUTTERMILK,
		LANTERNS,
		STRING_OF_LANTERNS,
		RAMADAN_CROSSSWORDS,
		RAMADAN_JAR,
		RAMADAN_GULABJAMUN,
		RAMADAN_RADIO,
		DECOR_LAMP,
		DECOR_FLOWER_5x3_PINK,
		RALLY_FLAG_WHITE,
		RALLY_FLAG_BLUE,
		RALLY_FLAG_GREEN,
		RALLY_FLAG_GREY,
		RALLY_FLAG_PINK,
		RALLY_FLAG_PURPLE,
		RALLY_FLAG_RED,
		RALLY_FLAG_BLACK,
		RALLY_FLAG_YELLOW,
		RALLY_FLAG_LIGHT_BLUE,
		RALLY_FLAG_ORANGE,
		/// <summary>
		/// From here to DECOR_RADIO every member is an alias of an earlier value. The block adds no
		/// numbers, and StringToEnumType accepts either spelling of the same value.
		/// </summary>
		DECOR_FLAG = FLAG,
		DECOR_TORCH = TORCH,
		DECOR_FLOWER_1x3_PINK = FLOWER_BED1,
		DECOR_FLOWER_3x3_PINK = FLOWER_BED2,
		DECOR_FLOWER_3x3_WHITE = FLOWER_BED3,
		DECOR_PALM = PALM_TREE,
		DECOR_ABU_DHABI = FLAG_ABUDHABI,
		DECOR_BAHRAIN = FLAG_BAHRAIN,
		DECOR_BAHRAIN_2 = FLAG_BAHRAIN2,
		DECOR_EGYPT = FLAG_EGYPT,
		DECOR_FUJAIRAH = FLAG_FUJAIRAH,
		DECOR_HAIL = FLAG_HAIL,
		DECOR_HEJAZ = FLAG_HEJAZ,
		DECOR_JORDAN_1 = FLAG_JORDAN1,
		DECOR_JORDAN_2 = FLAG_JORDAN2,
		DECOR_KUWAIT_1 = FLAG_KUWAIT1,
		DECOR_KUWAIT_2 = FLAG_KUWAIT2,
		DECOR_OMAN = FLAG_OMAN,
		DECOR_QATAR_1 = FLAG_QATAR1,
		DECOR_QATAR_2 = FLAG_QATAR2,
		DECOR_SAUDI_1 = FLAG_SAUDI1,
		DECOR_SAUDI_2 = FLAG_SAUDI2,
		DECOR_SAUDI_3 = FLAG_SAUDI3,
		DECOR_SAUDI_4 = FLAG_SAUDI4,
		DECOR_SAUDI_5 = FLAG_SAUDI5,
		DECOR_SYRIA = FLAG_SYRIA,
		DECOR_UAE = FLAG_UAE,
		DECOR_UMM_AL_QUWAIN = FLAG_UMMALQUWAIN,
		DECOR_BOWL_OF_DATES = BOWL_OF_DATES,
		DECOR_GIANT_LANTERN = GIANT_LANTERN,
		DECOR_JUG_OF_BUTTERMILK = JUG_OF_BUTTERMILK,
		DECOR_LANTERNS = LANTERNS,
		DECOR_STRING_OF_LANTERNS = STRING_OF_LANTERNS,
		DECOR_SWORDS = RAMADAN_CROSSSWORDS,
		DECOR_JAR = RAMADAN_JAR,
		DECOR_GULAB_JAMUN = RAMADAN_GULABJAMUN,
		DECOR_RADIO = RAMADAN_RADIO,
		
		//DECORATION
		MUSHROOM = 2000,
		BUSH,
		TRUNK1, 
		TRUNK2,
		TRUNK_FALLEN,
		SMALL_TREE,
		MEDIUM_TREE,
		LARGE_TREE,
		SMALL_STONE1,
		SMALL_STONE2,
		SMALL_STONE3,
		SMALL_STONE4,
		PILLAR_STONE,
		LARGE_STONE,
		TOMB_STONE,
		DARK_TOMB_STONE,
		BOX_OF_PEARLS,

		/// <summary>
		/// TOTAL follows BOX_OF_PEARLS, so its value is 2017. It is not a count of the members.
		/// </summary>
		TOTAL
	};

	public enum GrassType {
		TYPE1,
		TYPE2,
		TYPE3,
		INVALID
	}

	/// <summary>
	/// IDLE and Normal share PLACED's value 0, so SELECTING is 1, MOVING 2 and FINISH_MOVING 3. A
	/// freshly created State field reads as PLACED.
	/// </summary>
	public enum State {
		PLACED,
		IDLE = PLACED,
		Normal = PLACED,
		SELECTING,
		MOVING,
		FINISH_MOVING
	}

	/// <summary>
	/// Row for the current level, from BuildingReference.Get(type, listType, level).
	/// ChangeBuildingData replaces it with nextLevelReference when an upgrade completes.
	/// </summary>
	public BuildingReference reference;
	/// <summary>
	/// Row for level + 1, capped at reference.maxLevel by GetNextLevel. At the maximum level it
	/// describes the same level as reference.
	/// </summary>
	public BuildingReference nextLevelReference;
	public BuildingReference.ListType listType;
	public string uId;
	public TileObject.Type type;

	/// <summary>
	/// The backing value is kept XORed with BuildingReference.random, and the getter XORs again to
	/// recover it. For example, with random 5, level 3 is stored as 6 and read back as 6 ^ 5 = 3.
	/// Any direct write to mLevel must apply the same XOR, as ResetAllVariables does.
	/// </summary>
	private int mLevel = 1 ^ BuildingReference.random; // Lv.1
	public int level {
		get {
			return mLevel ^ BuildingReference.random;
		}
		set {
			mLevel = value ^ BuildingReference.random;
		}
	}
	/// <summary>
	/// Top-left tile of the square footprint. GetEndTile adds numTilesOneSideOccupied - 1 to both
	/// axes. Awake allocates it and most code changes it by Copy rather than by replacing the
	/// instance.
	/// </summary>
	public Tile startTile;
	/// <summary>
	/// Raw coordinates from the record's "ti" array, stored before Init clamps them. Dragging
	/// changes startTile, not these fields.
	/// </summary>
	public int xPos;
	public int yPos;

	//variable for heroes
	protected int index;
	/// <summary>
	/// Scratch field overwritten by CanBePlaced, SnapToWorld and IsTouchingButton on every call. Do
	/// not rely on it holding anything between calls.
	/// </summary>
	protected Tile endTile;
	protected Tile oldStartTile;	// used for removing builingd from the floor after moving
	protected Tile originalTile;	// the object's tile prior to moving
	/// <summary>
	/// Offset between the touched tile and startTile, captured on press. Subtracting it while
	/// dragging keeps the grab point under the finger instead of snapping the top-left tile to it.
	/// </summary>
	protected Tile touchedOffsetTile;
	/// <summary>
	/// GetValidTileToSave returns this tile while MOVING, so a save taken mid-drag writes a
	/// position that passed validation.
	/// </summary>
	protected Tile movingValidTile;	// the last valid position before current position

	/// <summary>
	/// Static and shared by every instance. IsTouchingButton compares the footprint against it, and
	/// each Awake replaces it with a new Tile.
	/// </summary>
	public static Tile touchTile = null;

	/// <summary>
	/// Frame on which the object was selected. UnSelect and BackToValidPosition do nothing on that
	/// same frame, so the press that selects an object cannot deselect it at once.
	/// </summary>
	protected int markedFrameId;
	/// <summary>
	/// Footprint grown by one tile on every side (GetSurroundStartTile to GetSurroundEndTile),
	/// built by FindRect and used for border path segments.
	/// </summary>
	public TileRect rect;
	public TileRect fitRect;		// the actual rects which the object will attack to
	public bool isNew;
	public bool shouldRecalculatePath;
	public bool forcedRecalculatePath;
	/// <summary>
	/// True when startTile last passed ValidatePosition (or was forced by SetStartTileEditMode).
	/// Drop, lift-off and save logic all branch on it.
	/// </summary>
	public bool isInValidTile;
	/// <summary>
	/// Set by HandleButtonPress and HandleButtonCancel, cleared on HandleButtonDown. While set,
	/// DoUpdate returns null for a PLACED object so the touch is not passed on.
	/// </summary>
	protected bool isButtonTouchCancelled;
	/// <summary>
	/// Side length of the square footprint. A value of 3 means 3×3 tiles starting at startTile.
	/// </summary>
	public int numTilesOneSideOccupied;
	/// <summary>
	/// Seconds for the current build or upgrade. It is taken from reference or nextLevelReference
	/// by StartBuildTime, IsNoBuildTime and IsNoBuildTimeNextLevel.
	/// </summary>
	protected int buildTimeSeconds;
	protected Floor floor;
	public Transform thisTransform;
	/// <summary>
	/// While MOVING, SetState sets this so the object is drawn at the MOVE_BUILDING depth. PLACED,
	/// SELECTING and FINISH_MOVING reset it to zero.
	/// </summary>
	protected Vector3 movingOffset;	// the Y offset of the building
	/// <summary>
	/// Centre of the footprint plus movingOffset, lowered by 0.01. SnapToWorld recomputes it, and
	/// the MOVING state reads its y to work out the lift.
	/// </summary>
	protected Vector3 shadowPos;

	/// <summary>
	/// The record's "ti" array. Index 0 is x, 1 is y, 2 is listType, 3 is level, 4 is isUpgrading
	/// and 5 is the build start time string, the same order Save writes.
	/// </summary>
	protected JSONArray dataArr;
	protected JSONObject jsonData;

	public bool canMove = true;
	public State state;
	protected State oldState;
	/// <summary>
	/// Outside the fight screen, or when true, ValidatePosition marks tiles OCCUPIED or OBSTACLE.
	/// When false on the fight screen it uses OBSTACLE_OR_DECORATION or HIDDEN instead, or nothing
	/// for other kinds.
	/// </summary>
	public bool addToTileBlock = true;	
	/// <summary>
	/// When false, the touch DoUpdate returns null immediately. Hide and HideEditMode clear it;
	/// Show and ShowEditMode set it again.
	/// </summary>
	public bool shouldUpdate = true;
	/// <summary>
	/// Read by IsCivilClamp; ResetAllVariables sets it back to true.
	/// </summary>
	public bool shouldSave = true;

	protected string objName;
	protected int hasBase = 1;
	public Transform child;
	public ShadowClient[] shadowClients;
	protected GameObject eventHandler;
	public List<UIObjectInfo.ButtonType> uiObjectInfo;
	protected ObjectManager objectManager;
	protected bool isShowingResourceEffect;
	protected bool isShowingBuildingDamageEffect;
	/// <summary>
	/// Null means no timer is running. StartBuildTime sets it and FinishBuilding or CancelUpgrade
	/// clear it. Save writes it as "yyyy/MM/dd HH:mm:ss", or the text "null" when empty.
	/// </summary>
	public DateTime? startBuildTime;
	public DateTime? startProcedureTime; // Time when the timer reach 0 for procedure
	public string processString = string.Empty;
	public BuildingPrefab buildingPrefab;
	public ShadowClient wallSprite;
	public ShadowClient obstacleSprite;
	protected string prefabName;
	public string testName = string.Empty;
	protected Tile tmpTile;
	public bool isDestroyed;
	/// <summary>
	/// Cleared when building finishes or is cancelled. StartBuildTime only asks the screen for a
	/// builder on a non-reload start when this is false.
	/// </summary>
	public bool hadBuilder;

	/// <summary>
	/// Total duration used as the denominator of the build progress bar. Obstacles and graves
	/// always use reference.buildTime; others use the next level's time while upgrading.
	/// </summary>
	public int buildFinishTimeSeconds;
	public static bool isTouchingTile; //valiable for check is a tile object was tapped to stop touch multi object.
	/// <summary>
	/// Ensures the swap from destroyed art to normal art happens only once per recovery, the first
	/// time the bar passes 0.25.
	/// </summary>
	private bool changedBuildingOnRecover;
	public bool isHolding;

	// Begin campaign mode
	protected bool isCampaignAsset;
	// End campaign mode

	// Begin show info popup
	public bool isPopupInfoOpen;
	public UISlider popupInfoCapProgress;
	public StringProcessor popupInfoCapLabel = null;
	public bool isOpenPopupInfo;
	// End show info popup

	protected bool isPlayingAnimation;

	protected int numFence;

	protected Transform highlightSelection;
	protected bool isHighlightSelectionValid = true;
	protected Vector3 highLightLocalScale = new Vector3(1.33f, 1.33f, 1.33f);
	/// <summary>
	/// AnimateScale resets the art to minScale and ping-pongs it to maxScale, which Awake sets to
	/// 1.2 on x and y with z left at 1.
	/// </summary>
	protected Vector3 maxScale;
	private Vector3 minScale;
	private Vector3 minPosition;
	private Vector3 maxPosition;
	private DateTime currentServerTime;
	private DateTime buildFinishTime;
	public bool isNewBuilding;
	private Transform cancelConfirmBtns;
	/// <summary>
	/// Set when a drag moves the object to a different tile. Drop logic uses it to decide whether
	/// to play placement effects and rebuild paths.
	/// </summary>
	protected bool hasMoved;

	public bool isInConstruction;
	public bool isAnimateActive;
	private bool isAnimateSelecting;

	/// <summary>
	/// Length of one leg of the selection scale ping-pong, in seconds.
	/// </summary>
	private float animateSeconds = 0.11f;
	/// <summary>
	/// Duration of each half of the selection colour pulse, in seconds, for both the fade out and
	/// the fade back.
	/// </summary>
	protected float colorAnimateSeconds = 0.75f;
	private float colorAnimateWhenActive = 1.5f;
	protected float scaleAnimateSeconds = 0.11f;
	protected float scaleSizePingPong = 1.2f;
	protected Color currentColor = Color.white;

	protected bool isKill;				// in the battle, if this building was killed.
	/// <summary>
	/// Set to reference.hitPoints by GetTilesCloseToObject at battle setup. currentDamage counts up
	/// against it, and strength - currentDamage is the remaining health.
	/// </summary>
	protected float strength;
	protected float currentDamage;
	/// <summary>
	/// Slider increment applied every 0.1 s during recovery. It takes about 67 ticks, or roughly
	/// 6.7 s, to go from 0 to full.
	/// </summary>
	protected float recoverHealthSpeed = 0.015f;
	/// <summary>
	/// Seconds after the last ShowHealthBar before FadeOutHealthBar runs. Each new hit restarts the
	/// countdown.
	/// </summary>
	private float healthBarFadeTime = 5f;
	/// <summary>
	/// Index used in TileNode targets and BattleEvent calls. -1 means unset; Init assigns it
	/// through SetIndex.
	/// </summary>
	public int objectIndex = -1;

	/// <summary>
	/// Particle count above the 100 cap that GetTotalResourceEmitPartical could not emit at once,
	/// carried forward.
	/// </summary>
	protected float totalResourceToEmitPartical;
	protected float totalDamageToEmitPartical;
	private float lastAttackCircleTime;
	/// <summary>
	/// Guard so that several ShowHealthBar coroutines started in one frame only update the bar
	/// once.
	/// </summary>
	private bool isAlreadyCalculateHealthbarThisFrame;

	/// <summary>
	/// False while a build timer is still counting, true once it has expired or finished.
	/// </summary>
	public bool canProcedure = true;

	public bool isUpgrading;
	public int currentCapacity;
	public int maxLootableCapacity;
	/// <summary>
	/// Starts equal to maxLootableCapacity in CalculateLootableCapacity. initCapacity keeps the
	/// starting value for comparison.
	/// </summary>
	public int lootableCapacity;
	protected int initCapacity;
	public List<UIPopupInfo.BarType> infoBarTypes;

	// Huds
	private HUDText buildTimeHUD;
	private HUDButton btnCancel;
	public HUDButton btnConfirm;
	public HUDText nameLabel;
	public HUDText levelLabel;
	private HUDSlider buildProgress;
	private HUDSlider healthProgress;
	/// <summary>
	/// Extra local offset for the name and level labels while a progress bar is shown, so they sit
	/// above it. InitAfterLoadBuildingPrefab swaps in the smaller obstacle value (15 instead of
	/// 25).
	/// </summary>
	protected Vector3 offsetWhenHaveProgressBar = new Vector3(0, 0, 25);
	protected Vector3 offsetWhenHaveProgressBarObstacle = new Vector3(0, 0, 15);
	/// <summary>
	/// Local offsets from buildingPrefab.namePosition for each HUD piece. For example, the cancel
	/// and confirm buttons sit 28 units to either side.
	/// </summary>
	protected Vector3 buildTimeLabelPos = new Vector3(0, 0, 6);
	protected Vector3 btnCancelPos = new Vector3(-28, 0, 13);
	protected Vector3 btnConfirmPos = new Vector3(28, 0, 13);
	protected Vector3 healthBarPos = new Vector3(-25, 0, 0);
	protected Vector3 namePos = new Vector3(0, 0, 17);
	protected Vector3 levelPos = new Vector3(0, 0, 0);
	private float recoverTimeSecond = 5f;
	private bool isVisible = true;
	protected Vector3 hitSmokeOffet = new Vector3(0, 0, 10);

	/// <summary>
	/// Lazily spawns the health bar from the pool; the fight screen uses the enemy variant. Reading
	/// this property creates the bar, so code that only needs to test for it must use the
	/// healthProgress field, as RemoveHealthProgress does.
	/// </summary>
	public HUDSlider HealthProgress {
		get {
			if (healthProgress == null) {
				Transform obj;
				if (Director.Instance.IsFightScreen()) {
					obj = MyPoolManager.Spawn("EnemyHealthProgress");
				} else {
					obj = MyPoolManager.Spawn("HealthProgress");
				}
				// World position is set before parenting; Unity keeps world position when the
				// parent changes, so the following line adds the offset in the child's local
				// space.
				obj.position = buildingPrefab.transform.position + buildingPrefab.namePosition;
				obj.parent = child;
				obj.localPosition = obj.localPosition + healthBarPos;
				healthProgress = obj.GetComponent<HUDSlider>();
				healthProgress.Init();
			}
			return healthProgress;
		}
	}
	/// <summary>
	/// Returns the bar to the pool. In a running chapter on the game screen it also re-anchors
	/// existing labels without offsetWhenHaveProgressBar, undoing the shift ShowHealthBar applied.
	/// </summary>
	public void RemoveHealthProgress() {
		if (healthProgress != null) {
			healthProgress.RemoveSlider();
			MyPoolManager.DespawnPrefab(healthProgress.transform);
			healthProgress = null;
		}
		if (Director.Instance.IsGameScreen() && ChapterManager.IsRunning) {
			if (levelLabel != null) {
				levelLabel.thisTransform.position = buildingPrefab.transform.position + buildingPrefab.namePosition;
				levelLabel.thisTransform.localPosition = levelLabel.thisTransform.localPosition + levelPos;

				//update z depth for HUD
				Utils.SetPositionY(levelLabel.thisTransform, ZDepthMap.Get(ZDepthMap.Type.HUD_UI));
			}
			if (nameLabel != null) {
				nameLabel.thisTransform.position = buildingPrefab.transform.position + buildingPrefab.namePosition;
				nameLabel.thisTransform.localPosition = nameLabel.thisTransform.localPosition + namePos;

				//update z depth for HUD
				Utils.SetPositionY(nameLabel.thisTransform, ZDepthMap.Get(ZDepthMap.Type.HUD_UI));
			}
		}
	}
	/// <summary>
	/// Same lazy pattern as HealthProgress, with no fight variant. StartBuildTime and
	/// DisplayBuildTimeLeft read it and so create it on demand.
	/// </summary>
	public HUDSlider BuildProgress {
		get {
			if (buildProgress == null) {
				Transform obj = MyPoolManager.Spawn("BuildProgress");
				obj.position = buildingPrefab.transform.position + buildingPrefab.namePosition;

				obj.parent = child; 
				obj.localPosition = obj.localPosition + healthBarPos;
				buildProgress = obj.GetComponent<HUDSlider>();
				buildProgress.Init(true);
			}
			return buildProgress;
		}
	}
	public void RemoveBuildProgress() {
		if (buildProgress != null) {
			buildProgress.RemoveSlider();
			MyPoolManager.DespawnPrefab(buildProgress.transform);
			buildProgress = null;
		}
	}
	/// <summary>
	/// Lazily spawned countdown label. DisplayBuildTimeLeft writes the remaining time into it every
	/// tick.
	/// </summary>
	public HUDText BuildTimeHUD {
		get {
			if (buildTimeHUD == null) {
				Transform obj = MyPoolManager.Spawn("BuildTimeLabel");
				obj.position = buildingPrefab.transform.position + buildingPrefab.namePosition;

				obj.parent = child;
				obj.localPosition = obj.localPosition + buildTimeLabelPos;
				buildTimeHUD = obj.GetComponent<HUDText>();
				buildTimeHUD.Init();
			}
			return buildTimeHUD;
		}
	}
	public void RemoveBuildTimeHUD() {
		if (buildTimeHUD != null) {
			MyPoolManager.DespawnPrefab(buildTimeHUD.transform);
			buildTimeHUD = null;
		}
	}
	/// <summary>
	/// Text comes from the localisation key type.ToString() + "_NAME", and the label starts hidden
	/// until a state change fades it in. Its offset depends on IsInConstruction when it is created;
	/// later changes are handled by the IsInConstruction setter.
	/// </summary>
	public HUDText NameLabel {
		get {
			if (nameLabel == null) {
				Transform obj = MyPoolManager.Spawn("NameLabel");
				obj.position = buildingPrefab.transform.position + buildingPrefab.namePosition;
				
				obj.parent = child; 
				obj.localPosition = obj.localPosition + (IsInConstruction ? namePos + offsetWhenHaveProgressBar : namePos);
				nameLabel = obj.GetComponent<HUDText>();
				nameLabel.Init(movingOffset.y);
				nameLabel.SetText(Localization.instance.Get(this.type.ToString() + "_NAME"));
				nameLabel.Hide();
			}
			return nameLabel;
		}
	}
	public void RemoveNameLabel() {
		if (nameLabel != null) {
			MyPoolManager.DespawnPrefab(nameLabel.transform);
			nameLabel = null;
		}
	}
	/// <summary>
	/// Unlike NameLabel, the text is refreshed on every read, so reading this after an upgrade
	/// shows the new level.
	/// </summary>
	public HUDText LevelLabel {
		get {
			if (levelLabel == null) {
				Transform obj = MyPoolManager.Spawn("LevelLabel");
				obj.position = buildingPrefab.transform.position + buildingPrefab.namePosition;
				
				obj.parent = child;
				obj.localPosition = obj.localPosition + (IsInConstruction ? levelPos + offsetWhenHaveProgressBar : levelPos);
				levelLabel = obj.GetComponent<HUDText>();
				levelLabel.Init(movingOffset.y);
				levelLabel.Hide();
			}
			// Spring traps, and a clan castle whose reference is level 0, get an empty label
			// instead of a level number.
			if (type == TileObject.Type.SPRING_TRAP || (type == TileObject.Type.CLAN_CASTLE && reference.level == 0)) {
				levelLabel.SetText(string.Empty);
			} else {
				levelLabel.SetText(Localization.instance.Get("TextLevel") + " " + reference.level);
			}
			return levelLabel;
		}
	}
	public void RemoveLevelLabel() {
		if (levelLabel != null) {
			MyPoolManager.DespawnPrefab(levelLabel.transform);
			levelLabel = null;
		}
	}
	/// <summary>
	/// The click is routed by method name through UIButtonMessage to CancelPurchase. Renaming that
	/// method would stop the button working without any compile error.
	/// </summary>
	public HUDButton BtnCancel {
		get {
			if (btnCancel == null) {
				Transform obj = MyPoolManager.Spawn("BtnCancel");
				obj.position = buildingPrefab.transform.position + buildingPrefab.namePosition;

				obj.parent = child;
				obj.localPosition = obj.localPosition + btnCancelPos;
				btnCancel = obj.GetComponent<HUDButton>();
				btnCancel.Init(true, true);

				UIButtonMessage buttonMessage = btnCancel.buttonMessage;
				buttonMessage.target = go;
				buttonMessage.functionName = "CancelPurchase";
			}
			return btnCancel;
		}
	}
	public void RemoveBtnCancel() {
		if (btnCancel != null) {
			btnCancel.RemoveButton();
			MyPoolManager.DespawnPrefab(btnCancel.transform);
			btnCancel = null;
		}
	}
	/// <summary>
	/// Routes its click to ConfirmPurchase by name, like BtnCancel.
	/// </summary>
	public HUDButton BtnConfirm {
		get {
			if (btnConfirm == null) {
				Transform obj = MyPoolManager.Spawn("BtnConfirm");
				obj.position = buildingPrefab.transform.position + buildingPrefab.namePosition;

				obj.parent = child;
				obj.localPosition = obj.localPosition + btnConfirmPos;
				btnConfirm = obj.GetComponent<HUDButton>();
				btnConfirm.Init(true, true);

				UIButtonMessage buttonMessage = btnConfirm.buttonMessage;
				buttonMessage.target = go;
				buttonMessage.functionName = "ConfirmPurchase";

				// During a chapter, while a building is being placed, the tutorial arrow is
				// positioned above the new confirm button.
				if (ChapterManager.IsRunning && ObjectManager.Instance != null && ObjectManager.Instance.tempTileObject != null) {
					ShowConfirmHintArrow(true);
				}
			}
			return btnConfirm;
		}
	}
	/// <summary>
	/// The hint arrow is torn down even when no confirm button exists.
	/// </summary>
	public void RemoveBtnConfirm() {
		if (btnConfirm != null) {
			btnConfirm.RemoveButton();
			MyPoolManager.DespawnPrefab(btnConfirm.transform);
			btnConfirm = null;
		}

		ShowConfirmHintArrow(false);
	}

	public Transform stateTransform;
	private TweenScale tempTweenScale;
	private Vector3 tmpVector3;
	protected Vector3 spriteScale = new Vector3(35, 35, 35);
	/// <summary>
	/// Local position of the child prefab under this transform, applied in PreloadBuildingPrefab
	/// and CommonInit.
	/// </summary>
	protected Vector3 spriteOffset = new Vector3(0f, 0f, 0f);
	/// <summary>
	/// World-unit push that MarkBuildingOffset writes into edge tiles, and that GetStandPos uses
	/// for the first stand point.
	/// </summary>
	protected float buildingOffset = 6f;

	public string Name {
		get {
			return this.objName;
		}
	}
	public int NumTiles {
		get { return this.numTilesOneSideOccupied; }
	}

	public virtual void Start() {
	}

	/// <summary>
	/// Allocates the Tile and TileRect instances that later code fills with Copy, so those calls
	/// need Awake to have run. It also replaces the shared static touchTile.
	/// </summary>
	public virtual void Awake(){
		thisTransform = transform;
		movingOffset = Vector3.zero;
		startTile = new Tile();
		oldStartTile = new Tile();
		movingValidTile = new Tile();
		originalTile = new Tile();
		rect = new TileRect();
		fitRect = new TileRect();
		uiObjectInfo = new List<UIObjectInfo.ButtonType>();
		infoBarTypes = new List<UIPopupInfo.BarType>();
		mainCamera = Director.Instance.currentScreen.screenCamera;
		tmpTile = new Tile();
		touchTile = new Tile();
		objectManager = ObjectManager.Instance;
		
		currentColor = Manager.materialManager.GetCurrentColor();
		
		maxScale = new Vector3(1.2f, 1.2f, 1);
		minScale = new Vector3(1, 1, 1);
		minPosition = Vector3.zero;
		// AnimateScale resets the art to minPosition. maxPosition, seven units up in z, is not
		// read here.
		maxPosition = minPosition + new Vector3(0, 0, 7);
	}

	/// <summary>
	/// Server-time ticks plus x * 10 + y of startTile, as 8 bytes in base64 (12 characters). For
	/// example, tile (30, 42) adds 342 to the tick count. Byte order follows BitConverter, which
	/// uses the machine's endianness.
	/// </summary>
	private string GenerateUID() {
		long UID = SFSConnector.GetCurrentServerTime().Ticks;

		if (startTile != null) {
			UID += startTile.xPos * 10 + startTile.yPos;
		}
		
		return Convert.ToBase64String(BitConverter.GetBytes(UID));
	}

	/// <summary>
	/// Scans ObjectManager.tileObjects. On the first entry whose uId matches this one, or on the
	/// first pass at all if this uId is empty, it regenerates uId and returns true without scanning
	/// again. With an empty list it returns false.
	/// </summary>
	public bool IsDuplicateUID() {
		for (int i = 0; i < ObjectManager.Instance.tileObjects.Count; i++) {
			if ((ObjectManager.Instance.tileObjects[i] != this && ObjectManager.Instance.tileObjects[i].uId == this.uId) 
				|| uId == string.Empty) {
				Utils.Log("########## DUPLICATED " + this.type);
				this.uId = GenerateUID();
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Spawning the prefab early makes Init skip its own spawn and sends CommonInit down its else
	/// branch, which only repositions the existing prefab.
	/// </summary>
	public virtual void PreloadBuildingPrefab(string prefabName) {
		if (this.buildingPrefab == null) {
			child = MyPoolManager.Spawn(prefabName);
			child.name = prefabName;
			Utils.SetLayerRecursively(child.gameObject, "Default");
			Utils.SetParent(thisTransform, child);
			child.localPosition = spriteOffset;

			buildingPrefab = child.GetComponent<BuildingPrefab>();
			buildingPrefab.Init(prefabName);
			buildingPrefab.BuildingObject = this;
		}
	}

	/// <summary>
	/// Reads the record in a fixed order. type and level come first because BuildingReference.Get
	/// needs them, the tile is claimed before SnapToWorld, and uId is filled before CommonInit. Any
	/// exception is logged and sets ObjectManager.canSave to false so the half-built object stops
	/// saves.
	/// </summary>
	public virtual void Init(JSONObject jsonData, Floor aFloor, State aState = State.PLACED, GameObject handler = null, bool newBuilding = true, int index = 0) {
		try {
			this.state = aState;
			this.index = index;
			SetIndex(index);

			this.jsonData = jsonData;
			// "ti" carries position, list type, level, upgrade flag and build start; "ty" is the
			// enum value. Both are written back by Save with the same layout.
			dataArr = jsonData.GetArray("ti");									
			type = (TileObject.Type)jsonData.GetInt("ty");

			level = (int)dataArr[3].Number;

			//only generate new uid if it was placed before
			if (!newBuilding && !FightScreen.isCampaign) {
				uId = jsonData.GetString("uId");
			}

			listType = (BuildingReference.ListType)(int)dataArr[2].Number;				
			reference = BuildingReference.Get(this.type, listType, level);
			prefabName = reference.prefabName;
			objName = reference.displayName;
			hasBase = reference.hasBase;
			numTilesOneSideOccupied = reference.numTileOneSide;
			buildTimeSeconds = reference.buildTime;
			this.isNewBuilding = newBuilding;			

			// If in Scout screen, at base properties all upgrading to false, because in the attack army camp, if a player upgrade, army camp capacity will reduce
			// So to make troop popup display correctly -> HERE.
			if (Global.isOnGameScreen || (!ViewOtherScreen.isScout && !FightScreen.isWar)) {
				isUpgrading = (bool)dataArr[4].Boolean;
			} else {
				isUpgrading = false;
			}

			// A prefab attached earlier by PreloadBuildingPrefab is reused rather than spawned
			// again.
			if (buildingPrefab == null) {
				child = MyPoolManager.Spawn(prefabName);
				child.name = prefabName;
			}

			// If in Fight screen or scouting, all building not display destroyed state.
			if (Global.isOnFightScreen || ViewOtherScreen.isScout) {
				isDestroyed = false;
			} else {
				isDestroyed = (bool)jsonData.GetBoolean("d");
			}

			floor = aFloor;
			this.eventHandler = handler;

			// Get next level reference for building.
			nextLevelReference = GetNextLevel();

			// -1 in both coordinates means the record has no position yet.
			int xTileFromData = (int)dataArr[0].Number;
			int yTileFromData = (int)dataArr[1].Number;

			this.xPos = xTileFromData;
			this.yPos = yTileFromData;

			// On the home screen or when viewing another base, x outside 21..60 and y outside
			// 22..61 fall back to 40. For example, x = 15 becomes 40, while x = 21 and y = 61 are
			// kept.
			if (xTileFromData != -1 && yTileFromData != -1) {
				if (Global.isOnGameScreen || Global.isViewingOther) {
					xTileFromData = (xTileFromData > 20 && xTileFromData < 61)? xTileFromData : 40;
					yTileFromData = (yTileFromData > 21 && yTileFromData < 62)? yTileFromData : 40;
				}
				// An object that cannot claim its tiles is still kept, at the clamped tile, and is
				// handed to ObjectManager as invalid.
				if (!this.SetStartTile(new Tile(xTileFromData, yTileFromData))) {
					ObjectManager.Instance.AddToInvalidTileObjects(this);
				}
			} else if (Global.isScreenLoaded) {
				this.SetStartTile(floor.FindNearestEmptyPlace(numTilesOneSideOccupied));
			} else {
				if (Global.isOnGameScreen || Global.isViewingOther) {
					xTileFromData = (xTileFromData > 20 && xTileFromData < 61)? xTileFromData : 40;
					yTileFromData = (yTileFromData > 21 && yTileFromData < 62)? yTileFromData : 40;
				}

				if (!this.SetStartTile(new Tile(xTileFromData, yTileFromData))) {
					ObjectManager.Instance.AddToInvalidTileObjects(this);
				}
			}
			// firstInit = true skips the selection highlight, which subclasses may not be ready to
			// draw.
			SnapToWorld(true);

			// Any object still without an id here gets a freshly generated one.
			if (uId == string.Empty || uId == String.Empty || uId == null) {
				uId = GenerateUID();
			}
		
			AddGrass();
			CommonInit(child);
		} catch (ArgumentNullException ex) {
			ObjectManager.canSave = false;
			Debug.LogError("ArgumentNullException " + ex.ToString());
			Singleton<LogManager>.Instance.WriteLog(0, SFSConnector.GetCurrentServerTime(), 
				ex.ToString().Replace("\n", ";").Replace("\r", " "));
		} catch (Exception ex) {
			Debug.LogError("Second ArgumentNullException " + ex.ToString(), gameObject);
			ObjectManager.canSave = false;
			Singleton<LogManager>.Instance.WriteLog(0, SFSConnector.GetCurrentServerTime(), 
				ex.ToString().Replace("\n", ";").Replace("\r", " "));
		}
	}

	public void PickRandomPosition() {
		this.SetStartTile(floor.FindNearestEmptyPlace(numTilesOneSideOccupied));
		this.SnapToWorld(true);
		this.SetState(State.PLACED);
	}

	public void ResetToDefaultLayoutInEditMode() {
		if (IsWall()) {
			((Wall)((object)this)).ResetInEditMode();
			WallManager.Add(((Wall) ((object)this)), true);
		}
	}

	public void ReleaseFloorPlaceForEditMode() {
		floor.SetTiles(startTile, numTilesOneSideOccupied, Tile.Type.EMPTY);
	}

	public void ClearTileRects() {
		rect = new TileRect();
		fitRect = new TileRect();
	}

	public void MoveOutOfViewForEditMode(bool isMovingSingleBuilding, bool isInit, bool isLastBuilding = false, bool isRemoveMultiples = false) {
		if (!Global.isTakingScreenhot && isMovingSingleBuilding && SettedInEditMode) {
			if (IsWall()) {
				WallManager.Remove(((Wall) ((object)this)));
			}
			
			if(!isRemoveMultiples && addToTileBlock) {
				ObjectManager.Instance.RemoveFromBlockPath(this, !isLastBuilding);
			}
		} 
		
		if (IsWall()) {
			((Wall) ((object)this)).ResetInEditMode();
		}

		if (!isInit && isValidPosition && SettedInEditMode) {
			floor.SetTiles(startTile, numTilesOneSideOccupied, Tile.Type.EMPTY);
		}

		buildingPrefab.ResetZdepth();
		ResetOldTile();
		HideEditMode(true);
		SettedInEditMode = false;
	}

	/// <summary>
	/// Second setup phase, run after the prefab exists and after Init. It collects shadows, lets
	/// the subclass parse special data, applies the state, resumes or finishes construction
	/// according to the screen, then handles recovery, traps and the end-of-load event. Shadows are
	/// frozen 2 s later.
	/// </summary>
	public void InitAfterLoadBuildingPrefab() {
		shadowClients = child.GetComponentsInChildren<ShadowClient>();

		if (IsObstacle()) {			
			offsetWhenHaveProgressBar = offsetWhenHaveProgressBarObstacle;
		}

		PrepareAfterInit();

		if (!Director.Instance.IsFightScreen()) {
			SetInfoBarType();
		}
		
		// A missing "sd" key, the literal text "null", or an array whose entries are all "null"
		// all reach SubInit as null.
		if (jsonData["sd"] == null || jsonData.GetString("sd") == "null") {
			SubInit(null);
		} else {
			Boomlagoon.JSON.JSONArray specialData = jsonData.GetArray("sd");
			if (IsAllNull(specialData)) {
				SubInit(null);
			} else {
				SubInit(specialData);
			}
		}

		SetState(this.state);

		// Obstacles and graves are expected to carry at least two ShadowClient components; index 1
		// is reset to layer 0.
		if (IsObstacle() || IsGrave()) {
			shadowClients[1].UpdateLayerWall(0);
		}

		// A purchase preview: the camera moves to it, confirm and cancel buttons appear, and
		// resource buildings and storages show level-5 fill art.
		if (isNewBuilding) {
			Vector3 buildingPosition = GetCenterTilePos();
			Director.Instance.currentScreen.gameCamera.ImpulseTo(buildingPosition.x, buildingPosition.z, mainCamera.orthographicSize);

			ShowCancelConfirmButtons();
			
			buildingPrefab.ResetZdepth();
			
			if (IsResourceBuilding()) {
				SetResourceImage(5);
			}		

			if (IsStorage()) {
				SetLevelResource(5);
			}

			if (IsWall()) {
				shadowClients[0].UpdateLayerWall(0);
			}
			
			if (state == State.MOVING || (objectManager.tempTileObject != null && state == State.SELECTING)) {
				ShowSelectionHighLight(isInValidTile);
			}
		} else if (IsObstacle() || IsGrave()) {
			// If somehow, obstacle has no uId, add it here (after file update).
			if (uId == null) {
				uId = GenerateUID();
			}

			// Element 5 of "ti" is the build start time. When it converts to a time the removal
			// timer resumes; otherwise the obstacle is treated as finished.
			startBuildTime = Utils.ConvertStringToTime(dataArr[5].Str);

			if (startBuildTime != null) {
				StartBuildTime(true, startBuildTime);
			} else {
				FinishBuilding(true);
			}
		} else {
			// Another player's base seen in war or scout mode never resumes a timer from the
			// record. Scout shows it finished, and war calls StartBuildTime with no start time.
			if ((!Global.isOnGameScreen &&
				 (FightScreen.isWar || ViewOtherScreen.isScout))) {
				if (ViewOtherScreen.isScout) {
					FinishBuilding(true);
				} else if (FightScreen.isWar) {
					StartBuildTime(true, null);
				}
			} else {
				// On the player's own base the timer resumes from the saved start, which can
				// finish the object at once if the time has already passed.
				StartBuildTime(true, Utils.ConvertStringToTime(dataArr[5].Str));
				EventStartBuild();
			}
		}

		AfterInitForBuilding();
		AfterInitForDefensiveBuilding();

		// Registers the town hall in BaseStorage.townHall; a second TOWN_HALL record would
		// overwrite it.
		if (this.type == Type.TOWN_HALL) {
			BaseStorage.townHall = this as TownHall;
		}        
		
		if (this.type == Type.DARK_ELIXIR_STORAGE) {
			UIShop.showingDarkWaterResource = true;
		}

		if (!Director.Instance.IsFightScreen()) {
			HideCharacterOnBuilding(isDestroyed);
		}

		// Destroyed buildings replay recovery outside battle. When viewing another base, a hidden
		// tesla only does so if the player is in the same clan.
		if (isDestroyed && !Director.Instance.IsFightScreen()) {
			if (!Global.isViewingOther || type != Type.HIDDEN_TESLA || ViewOtherScreen.IsSameClan()) {
				RecoverBuilding();
			}
		}

		// Traps waiting to be rearmed show their inactive look on the player's base, in a
		// same-clan view, or in battle while upgrading.
		if (IsBomb() && CanRearm()) {			
			if (Global.isOnGameScreen || (Global.isViewingOther && ViewOtherScreen.IsSameClan()) || (Global.isOnFightScreen && isUpgrading)) {
				ShowInactiveTraps();
			}
		}

		// Only the object whose index is totalObject - 1 fires the end-of-load event. This relies
		// on indices following load order.
		if (index == ObjectManager.Instance.totalObject - 1) {
			StartCoroutine(EventAfterLoad());
		}
		
		if (!isNewBuilding) {
			ShowStatus();
		}
	
		//enable animation
		PlayBuildingAnimation();
		// After two seconds every shadow's isChanged flag is cleared; SetShadowTempStatic sets it
		// again whenever the object changes state or is dragged.
		Invoke("SetShadowStatic", 2);
	}

	/// <summary>
	/// Waits one frame so the last object finishes its own setup before the screen-wide post-load
	/// step runs.
	/// </summary>
	private IEnumerator EventAfterLoad() {
		yield return 0;
		Director.Instance.currentScreen.InitAfterLoadPrefab();
	}

	private void SetShadowStatic() {
		if (shadowClients != null) {
			foreach (ShadowClient shadow in shadowClients) {
				shadow.isChanged = false;
			}
		}
	}

	public void SetShadowTempStatic() {
		if (shadowClients != null) {
			foreach (ShadowClient shadow in shadowClients) {
				shadow.isChanged = true;
			}
		}
	}

	public virtual void AfterInitForDefensiveBuilding() {
	}

	public virtual void AfterInitForBuilding() {		
	}

	public virtual void SetLevelResource(int amount) {
	}

	public virtual void HideCharacterOnBuilding(bool isDestroyed) {
	}

	public virtual void EventStartBuild() {		
	}

	public virtual void Rearm(bool isRearmAll = false, bool isFree = false) {
	}

	public virtual bool CanRearm() {
		return false;
	}

	public virtual void ShowInactiveTraps(bool isRecover = false) {
	}
	public virtual void HideInactiveTraps(bool isRecover = false) {
	}

	/// <summary>
	/// Bombs skip recovery. Other objects show destroyed art; when viewing another base they stop
	/// there. On the player's base the health bar starts at 0 and UpdateRecoverHealth ticks every
	/// 0.1 s.
	/// </summary>
	private void RecoverBuilding() {
		if (IsBomb()) {
			return;
		}

		if (IsHero()) {
			if (Global.isViewingOther) {
				((BaseHeroAltar) ((object)this)).ShowHeroHealthBar();
			} else {
				((BaseHeroAltar) ((object)this)).HideHeroHealthBar();
			}
		}

		if (IsInConstruction) {
			HideUnderConstruction(false);
		}

		ShowDestroyedBuilding(true);
		changedBuildingOnRecover = false;
		if (Global.isViewingOther) {
			return;
		}
		HealthProgress.slider.value = 0;
		HealthProgress.ChangeForeGroundSprite();	
		InvokeRepeating("UpdateRecoverHealth", 0, 0.1f);
	}

	/// <summary>
	/// Each tick adds recoverHealthSpeed. Passing 0.25 (about 17 ticks, or 1.7 s) swaps destroyed
	/// art for construction or normal art once, and reaching exactly 1 stops the ticking and
	/// finishes recovery.
	/// </summary>
	private void UpdateRecoverHealth() {
		HealthProgress.slider.value += recoverHealthSpeed;
		HealthProgress.ChangeForeGroundSprite();
		if (HealthProgress.slider.value > 0.25f && !changedBuildingOnRecover) {
			changedBuildingOnRecover = true;
			HideDestroyedBuilding(true);
			if (UnderConstructionFirstBuild()) {
				ShowUnderConstruction();
			} else if (IsInConstruction) {
				ShowUnderConstruction();
			}
		}

		if (isPopupInfoOpen) {
			((UIPopupInfo)UIPopup.Instance.GetOpeningPopup(UIPopup.PopupType.INFO)).UpdateHealthProgress(
				GetCurrentHP(HealthProgress.slider.value));
		}

		if (HealthProgress.slider.value == 1) {
			CancelInvoke("UpdateRecoverHealth");
			FinishRecoverBuilding();
		}
	}

	/// <summary>
	/// For example, slider 0.4 on a building with 1500 hit points gives 600.
	/// </summary>
	private float GetCurrentHP(float sliderValue) {
		return sliderValue * reference.hitPoints;
	}

	public bool IsStorage() {
		return (type == Type.GOLD_STORAGE || type == Type.ELIXIR_STORAGE || type == Type.DARK_ELIXIR_STORAGE);
	}

	/// <summary>
	/// Clears the destroyed flag, then refreshes status, collect marks, storage totals and hero
	/// bars. The storage total is not updated when viewing another player.
	/// </summary>
	private void FinishRecoverBuilding() {
		isDestroyed = false;
		HideHealthBar();
		ShowStatus();

		if (IsResourceBuilding()) {
			ShowHideCollectMarkPoint(true);
		}

		if (IsStorage() && !Global.isViewingOther) {
			Director.Instance.currentScreen.baseStorage.UpdateStorageCapacity(this.type);
		}

		if (IsHero() && !isUpgrading) {
			((BaseHeroAltar) ((object)this)).ShowHeroHealthBar();
		}
	}

	public virtual void ShowHideCollectMarkPoint(bool shouldFade = true) {
	}

	/// <summary>
	/// The setter only acts on a real change. It re-anchors the existing name and level labels with
	/// or without offsetWhenHaveProgressBar. FinishBuilding with isReload writes the field directly
	/// to skip this relayout.
	/// </summary>
	public virtual bool IsInConstruction {
		get {
			return this.isInConstruction; 
		}
		set {
			if (this.isInConstruction != value) {
				this.isInConstruction = value;
				float pos;
				if (levelLabel != null) {
					pos = levelLabel.thisTransform.position.y;
					levelLabel.thisTransform.position = buildingPrefab.transform.position + buildingPrefab.namePosition;
					levelLabel.thisTransform.localPosition = levelLabel.thisTransform.localPosition + (value ? levelPos + offsetWhenHaveProgressBar : levelPos);

					//update z depth for HUD
					Utils.SetPositionY(levelLabel.thisTransform, ZDepthMap.Get(ZDepthMap.Type.HUD_UI));
				}
				if (nameLabel != null) {
					pos = nameLabel.thisTransform.position.y;
					nameLabel.thisTransform.position = buildingPrefab.transform.position + buildingPrefab.namePosition;
					nameLabel.thisTransform.localPosition = nameLabel.thisTransform.localPosition + (value ? namePos + offsetWhenHaveProgressBar : namePos);

					//update z depth for HUD
					Utils.SetPositionY(nameLabel.thisTransform, ZDepthMap.Get(ZDepthMap.Type.HUD_UI));
				}
			}
		}
	}

	/// <summary>
	/// While upgrading, this also overwrites buildTimeSeconds with the next level's time, so
	/// calling it is not free of side effects.
	/// </summary>
	public virtual bool IsNoBuildTime() {
		if (isUpgrading) {
			buildTimeSeconds = nextLevelReference.buildTime;
			return nextLevelReference.buildTime == 0;
		} else {
			return reference.buildTime == 0;
		}
	}

	/// <summary>
	/// Sets buildTimeSeconds from the next or current level and reports whether that time is zero.
	/// </summary>
	public virtual bool IsNoBuildTimeNextLevel(bool mIsUpgrade) {
		if (mIsUpgrade)
			buildTimeSeconds = nextLevelReference.buildTime;
		else
			buildTimeSeconds = reference.buildTime;
		return buildTimeSeconds == 0;
	}

	/// <summary>
	/// True only for a level-1 object under construction that is not an upgrade, i.e. its very
	/// first build.
	/// </summary>
	public bool UnderConstructionFirstBuild() {
		return IsInConstruction && !isUpgrading && reference.level == 1;
	}

	public virtual void PrepareAfterInit() {
	}

	/// <summary>
	/// Attaches a freshly spawned prefab, or repositions and re-shows an existing one, then
	/// initialises it. Flags, builder huts and hero altars always get level-1 art whatever their
	/// level.
	/// </summary>
	public virtual void CommonInit(Transform child) {
		if (buildingPrefab == null) {
			Utils.SetLayerRecursively(child.gameObject, "Default");
			Utils.SetParent(thisTransform, child);			
			child.localPosition = spriteOffset;

			base.name = this.GetType().ToString();
			buildingPrefab = child.GetComponent<BuildingPrefab>();
			buildingPrefab.BuildingObject = this;
		} else {
			buildingPrefab.transform.localPosition = spriteOffset;
			buildingPrefab.ShowAllShadow();
		}
		buildingPrefab.Init(prefabName);

		if (IsFlag()) {
			buildingPrefab.SetLevel(1, false, type, true);
		} else if (type == Type.BUILDERS_HUT || type == Type.BARBARIAN_KING_ALTAR || type == Type.ARCHER_QUEEN_ALTAR) {
			buildingPrefab.SetLevel(1, false, type, true);
		} else {
			buildingPrefab.SetLevel(level, false, type, true);
		}

		StopAnimateSelecting();
	}

	/// <summary>
	/// Null and empty arrays both count as all-null; the first entry whose Str is not the text
	/// "null" returns false.
	/// </summary>
	public bool IsAllNull(JSONArray dataArr) {
		if (dataArr == null) {
			return true;
		}
		string content;
		for (int i = 0; i < dataArr.Length; i++) {
			content = dataArr[i].Str;
			if (content != "null") {
				return false;
			}
		}
		return true;
	}

	protected void HideHealthBar() {
		CancelInvoke("FadeOutHealthBar");
		RemoveHealthProgress();
	}

	private void FadeOutHealthBar() {
		HealthProgress.FadeOut();
	}

	/// <summary>
	/// Waits to end of frame so several hits in one frame update the bar once. Remaining health is
	/// max(0, strength - currentDamage): strength 1000 with 250 damage shows 0.75. Each call
	/// restarts the 5 s fade-out timer.
	/// </summary>
	protected IEnumerator ShowHealthBar() {
		if (isAlreadyCalculateHealthbarThisFrame) {
			yield return false;
		} else {
			isAlreadyCalculateHealthbarThisFrame = true;

			yield return new WaitForEndOfFrame();
			if (!isKill) {
				//only update health progress when parent still alive
				float remainHealth = Mathf.Max(0, strength - currentDamage);
				HealthProgress.Show();
				HealthProgress.slider.value = CalculateSliderValue(remainHealth, this.strength);

				// In a running chapter, the labels are moved up by offsetWhenHaveProgressBar so
				// the health bar does not cover them; RemoveHealthProgress moves them back.
				if (Director.Instance.IsGameScreen() && ChapterManager.IsRunning) {
					if (levelLabel != null) {
						levelLabel.thisTransform.position = buildingPrefab.transform.position + buildingPrefab.namePosition;

						levelLabel.thisTransform.localPosition = levelLabel.thisTransform.localPosition + levelPos + offsetWhenHaveProgressBar;

						//update z depth for HUD
						Utils.SetPositionY(levelLabel.thisTransform, ZDepthMap.Get(ZDepthMap.Type.HUD_UI));
					}
					if (nameLabel != null) {
						nameLabel.thisTransform.position = buildingPrefab.transform.position + buildingPrefab.namePosition;

						nameLabel.thisTransform.localPosition = nameLabel.thisTransform.localPosition + namePos + offsetWhenHaveProgressBar;

						//update z depth for HUD
						Utils.SetPositionY(nameLabel.thisTransform, ZDepthMap.Get(ZDepthMap.Type.HUD_UI));
					}
				}

				CancelInvoke("FadeOutHealthBar");
				Invoke("FadeOutHealthBar", healthBarFadeTime);
			}
			// Reset even when the object was killed, so the next hit can run the coroutine again.
			isAlreadyCalculateHealthbarThisFrame = false;
		}
		
	}

	/// <summary>
	/// Plain ratio with no clamping. The caller already clamps the numerator at 0.
	/// </summary>
	private float CalculateSliderValue(float crtValue, float aMaxValue) {
		return (float)(crtValue / aMaxValue);
	}

	public virtual void SubInit(JSONArray specialData) {		
	}
	
	public virtual void ShowSelectionHighLight(bool isValidPos) {
	}
	
	public virtual void HideSelectionHighLight() {
	}

	public virtual void GrayScaleConstruction(int eTime) {
	}
	
	public virtual void ShowUnderConstruction(bool hideOnly = false) {
	}

	public virtual void HideUnderConstruction(bool hideOnly = false) {
	}

	public virtual void HideUnderConstructionEditMode() {
	}

	public virtual void ShowUnderConstructionEditMode() {
	}

	public virtual void ShowDestroyedBuilding(bool isRecover = false) {
	}

	public virtual void HideDestroyedBuilding(bool isRecover = false) {
	}

	public virtual void DisableDestroyedBuilding() {
	}

	public virtual void ShowDestroyedBuildingEditMode() {
	}

	public virtual void AddBoostAnimation() {		
	}

	public virtual void RemoveBoostAnimation() {		
	}

	public virtual void HideBoostAnimation() {		
	}

	public virtual void ShowBoostAnimation() {		
	}

	public virtual void AddDirectionArrows(bool forceAdd = false) {
	}

	public virtual void RemoveDirectionArrows() {
	}

	public virtual void DespawnArrows() {		
	}

	public virtual void AddFence() {
	}

	public virtual void RemoveFence() {
	}

	public virtual void SetBuildingSpriteAnimation() {		
	}

	/// <summary>
	/// Cleared by HideEditMode and set by ShowEditMode. FinishBuilding reads it in edit mode to
	/// keep hidden objects hidden.
	/// </summary>
	private bool isPlacedInEdit = true;	
	public virtual bool IsPlacedInEdit() {
		return isPlacedInEdit;
	}

	private bool mSettedInEditMode = false;
	/// <summary>
	/// Marks an object as placed on the edit-mode layout. MoveOutOfViewForEditMode clears it, and
	/// only set objects release tiles or leave WallManager there.
	/// </summary>
	public bool SettedInEditMode {
		get {
			return mSettedInEditMode;
		}
		set {
			mSettedInEditMode = value;
		}
	}

	/// <summary>
	/// Rejects NULL-typed objects, obstacles, graves and an unbuilt (level 0) clan castle.
	/// </summary>
	public bool CanMoveInEditMode() {
		return type != Type.NULL && !IsObstacle() && !IsGrave() && !(type == Type.CLAN_CASTLE && level == 0);
	}

	public bool ShouldRemoveInWar() {
		return IsObstacle() || IsGrave();
	}

	/// <summary>
	/// Hides all art and units; traps waiting to rearm also drop their destroyed look. It stops
	/// touch updates until ShowEditMode runs.
	/// </summary>
	public virtual void HideEditMode(bool hideAll = false) {
		isPlacedInEdit = false;
		if (isInConstruction) {
			HideUnderConstructionEditMode();
		}

		buildingPrefab.HideAll();
		if (IsDefensiveBuilding()) {
			HideCharacterOnBuilding(true);
		}
		if (IsBomb() && CanRearm()) {
			DisableDestroyedBuilding();
		}
		shouldUpdate = false;
	}

	/// <summary>
	/// Construction HUD is moved out of view rather than despawned, so ExitEditMode can bring the
	/// same instances back.
	/// </summary>
	public virtual void EnterEditMode() {
		if (buildTimeHUD != null) {
			buildTimeHUD.MoveOutOfView();
		}

		if (buildProgress != null) {
			buildProgress.MoveOutOfView();
		}
	}

	public virtual void ExitEditMode() {
		if (buildTimeHUD != null) {
			buildTimeHUD.MoveBackToView();
		}

		if (buildProgress != null) {
			buildProgress.MoveBackToView();
		}
	}

	/// <summary>
	/// Traps waiting to rearm show their destroyed edit-mode art instead of the normal asset.
	/// Defence units only reappear when not under construction.
	/// </summary>
	public virtual void ShowEditMode(bool showAll = false) {
		isPlacedInEdit = true;
		if (IsBomb() && CanRearm()) {
			ShowDestroyedBuildingEditMode();
		} else {
			buildingPrefab.ShowAll();
		}
		if (IsInConstruction) {
			ShowUnderConstructionEditMode();
		}
		if (IsDefensiveBuilding() && !IsInConstruction) {
			ShowCharacterOnBuilding();
		}
		shouldUpdate = true;

		PlayBuildingAnimation(true);
	}

	/// <summary>
	/// hideAll also destroys every ShadowClient; Show(true) calls OnEnable on them again.
	/// </summary>
	public void Hide(bool hideAll = false) {
		buildingPrefab.HideBuildingAsset();
		shouldUpdate = false;
		if (shadowClients != null && hideAll) {
			foreach (ShadowClient shadow in shadowClients) {
				shadow.Destroy();
			}
		}

		if (hideAll) {
			HideUnderConstruction(true);
		}
	}

	public void Show(bool showAll = false) {
		buildingPrefab.ShowBuildingAsset();
		shouldUpdate = true;
		if (shadowClients != null && showAll) {
			foreach (ShadowClient shadow in shadowClients) {
				shadow.OnEnable();
			}
		}

		if (showAll) {
			ShowUnderConstructionEditMode();
		}		
	}

	public bool IsTownHall() {
		return (type == TileObject.Type.TOWN_HALL);
	}

	public void ReupdatePositionForUnit() {
		Director.Instance.currentScreen.ItemFinishMoving(this.gameObject);
		if (type == Type.TOWN_HALL) {
			CalculateGatePos();
		}
	}

	/// <summary>
	/// Buildings that hold or show characters: army camp, hero altars, clan castle and builder's
	/// hut.
	/// </summary>
	public virtual bool IsContainUnitBuilding() {
		return (type == Type.ARMY_CAMP || type == Type.BARBARIAN_KING_ALTAR || 
				type == Type.ARCHER_QUEEN_ALTAR || type == Type.CLAN_CASTLE || type == Type.BUILDERS_HUT);
	}

	public virtual void ShowCharacterOnBuilding() {
	}

	public virtual void SetResourceImage(int level) {
	}
		
	public virtual bool IsBoosting() {
		return false;
	}
	
	/// <summary>
	/// Checks the town-hall requirement, optionally offers to cancel a boost first, then computes
	/// the missing resource for the popup. For example, an upgrade costing 5000 gold with 7000 in
	/// hand gives -2000. CanPurchase decides whether to continue to CheckFreeBuilder.
	/// </summary>
	public virtual void UpgradeBuilding(bool passBoosting = true) {
		if (nextLevelReference.PassTownHallRequireToUpgrade()) {
			if (!passBoosting) {
				if (IsBoosting()) {
					UIPopup.Instance.SetContent(UIPopup.PopupType.CANCEL_BOOST_CONFIRM, null, this);
					return;
				}
			}
			int requireResource = 0;
			// A cost type other than the three listed leaves requireResource at 0.
			switch (nextLevelReference.costType) {
			case HUDUser.UseResource.GOLD:
				requireResource = nextLevelReference.buildCostGold - HUDUser.Instance.GetGold();
				break;
			case HUDUser.UseResource.WATER:
				requireResource = nextLevelReference.buildCostElixir - HUDUser.Instance.GetWater();
				break;
			case HUDUser.UseResource.DARK_WATER:			
				requireResource = nextLevelReference.buildCostDarkElixir - HUDUser.Instance.GetDarkWater();
				break;
			}				
			
			object[] popupContent = {UIPopupPurchaseResource.Type.UPGRADE, this, nextLevelReference.costType, 
									 UIShop.CalcResourceToGem(nextLevelReference.costType, requireResource), requireResource};				
			if (HUDUser.Instance.CanPurchase(nextLevelReference, popupContent)) {
				CheckFreeBuilder(UIPopupPurchaseResource.Type.UPGRADE);
			}
		} else {
			// The required town-hall level is passed to the fly-text template through the "level"
			// variable.
			UIVariables.AddVar("level", nextLevelReference.townHallRequire.ToString());
			HUDRoot.Instance.AddFlyText(Vector3.zero, StringProcessor.GetProcessString("FlyText_TownhallLevelRequired"), Color.red, 2f, 2f, false, 1f);
		}
	}

	public virtual bool IsObstacle() {
		return false;
	}

	public virtual bool IsGrave() {
		return false;
	}

	public virtual bool IsDecoration() {
		return false;
	}

	public virtual bool IsFlag() {
		return false;
	}

	private bool IsNewBomb(UIPopupPurchaseResource.Type type) {
		return (IsBomb() && (type == UIPopupPurchaseResource.Type.NEW_BUILDING));
	}

	/// <summary>
	/// With a free builder, or for decorations and new bombs, the action runs at once. Otherwise
	/// the gem price of finishing the building closest to done decides: above 0 the free-builder
	/// popup opens, and at 0 or below the action runs directly.
	/// </summary>
	public void CheckFreeBuilder(UIPopupPurchaseResource.Type type) {		
		if (Director.Instance.currentScreen.IsFreeBuilder() || IsDecoration() || IsNewBomb(type)) {
			switch (type) {
			case UIPopupPurchaseResource.Type.NEW_BUILDING:
				Purchase();
				break;
			case UIPopupPurchaseResource.Type.UPGRADE:
				DoUpgrade();
				break;
			case UIPopupPurchaseResource.Type.REMOVE_OBSTACLE:
				((Obstacle)(object)this).Remove(this);
				break;
			case UIPopupPurchaseResource.Type.UPGRADE_WALLS:
				ObjectManager.Instance.wallMover.UpgradeWalls();
				break;
			}
		} else {
			TileObject mostFinishBuilding = Director.Instance.currentScreen.GetMostFinishBuilding();
			int requireGem = UIShop.CalcTimeToGem(((TileObject)mostFinishBuilding).GetBuildTimeLeftInt());
			if (requireGem > 0) {
				// Nothing happens while the camp UI is open; the purchase simply does not proceed.
				if (UIManager.Instance != null && UIManager.Instance.isUICampOpen) {
					return;
				}

				switch (type) {
					case UIPopupPurchaseResource.Type.NEW_BUILDING:
						// A new-building purchase needs the pending placement object; without it
						// the call does nothing.
						if (ObjectManager.Instance.tempTileObject == null) {
							return;
						}
						UIPopup.Instance.SetContent(UIPopup.PopupType.FREE_BUILDER, null, new object[]{ UIPopupFreeBuilder.Type.NEW_BUILDING, mostFinishBuilding, this, requireGem });
					break;
					case UIPopupPurchaseResource.Type.UPGRADE:
						UIPopup.Instance.SetContent(UIPopup.PopupType.FREE_BUILDER, null, new object[]{ UIPopupFreeBuilder.Type.UPGRADE_BUILDING, mostFinishBuilding, this, requireGem });
					break;
					case UIPopupPurchaseResource.Type.REMOVE_OBSTACLE:
						UIPopup.Instance.SetContent(UIPopup.PopupType.FREE_BUILDER, null, new object[]{ UIPopupFreeBuilder.Type.REMOVE_OBSTACLE, mostFinishBuilding, this, requireGem });
					break;
					case UIPopupPurchaseResource.Type.UPGRADE_WALLS:
						UIPopup.Instance.SetContent(UIPopup.PopupType.FREE_BUILDER, null, new object[]{ UIPopupFreeBuilder.Type.UPGRADE_WALLS, mostFinishBuilding, this, requireGem });
					break;
				}
			} else {
				switch (type) {
					case UIPopupPurchaseResource.Type.NEW_BUILDING:
						if (ObjectManager.Instance.tempTileObject == null) {
							return;
						}
						Purchase();
					break;
					case UIPopupPurchaseResource.Type.UPGRADE:
						DoUpgrade();
					break;
					case UIPopupPurchaseResource.Type.REMOVE_OBSTACLE:
						((Obstacle)(object)this).Remove(this);
					break;
					case UIPopupPurchaseResource.Type.UPGRADE_WALLS:
						ObjectManager.Instance.wallMover.UpgradeWalls();
					break;
				}
			}
		}
	}

	/// <summary>
	/// Starts a wall upgrade timer when below max level and the town-hall requirement is met.
	/// Unlike DoUpgrade, it neither deducts resources nor closes popups.
	/// </summary>
	public void UpgradeWall() {
		if (reference.level < reference.maxLevel && nextLevelReference.PassTownHallRequireToUpgrade()) {
			((Wall)((object)this)).ResetCurrentImageIndex();
			this.isUpgrading = true;
			StartBuildTime(false, SFSConnector.GetCurrentServerTime());

			UpgradeBuildingCallback();
			FireEventStartUpgrade(false);

			GameData.EnableSaveGame();
		}
	}

	/// <summary>
	/// Ignored while already under construction. The resource cost is deducted before the timer
	/// starts, and resource buildings drop their stored amount to 0 when the upgrade begins.
	/// </summary>
	public void DoUpgrade() {
		if (isInConstruction) {
			return;
		}

		if (ChapterManager.IsRunning) {
			ChapterManager.Instance.SendMessage("OnTileObjectDoUpgrade", this, SendMessageOptions.DontRequireReceiver);
		}

		this.isUpgrading = true;

		HUDUser.Instance.DeductResource(nextLevelReference);

		StartBuildTime(false, SFSConnector.GetCurrentServerTime());

		UpgradeBuildingCallback();
		UIPopup.Instance.CloseAll();
		FireEventStartUpgrade(false);
		if (IsResourceBuilding()) {
			currentCapacity = 0;
			SetResourceImage(0);
		}

		GameData.EnableSaveGame();
	}

	public virtual void FireEventStartUpgrade(bool canAttack) {
	}

	public virtual void UpgradeBuildingCallback() {		
	}

	protected void AddExperience(int expVal) {
		HUDUser.Instance.AddExperience(expVal);
	}

	public virtual void SetPopupInfo(UISlider aPopupInfoCapProgress, StringProcessor aPopupInfoCapLabel, string processStringInput) {
	}

	/// <summary>
	/// Completion handler for builds, upgrades and obstacle removals. isReload is true on load
	/// paths and skips popups and label relayout. Each stage is wrapped separately so one failing
	/// stage does not stop the rest; the order matters because later steps read startBuildTime and
	/// isUpgrading.
	/// </summary>
	public virtual void FinishBuilding(bool isReload, bool changeTarget = false) {	
		this.isNewBuilding = false;
		// Writing the field directly avoids the IsInConstruction setter's label relayout during
		// load.
		if (isReload) {
			this.isInConstruction = false;
		} else {
			IsInConstruction = false;
		}

		// First build: a timer existed and this was not an upgrade.
		if (!isUpgrading && startBuildTime != null) {
			try {
				EventFinishBuildingFirstBuild();

				if (!Global.isEditMode) {
					EffectManager.Instance.Add(EffectReference.Type.AllBuildingsUpgrade, GetCenterTilePos());
				}

				if (shadowClients != null) {
					foreach (ShadowClient shadow in shadowClients) {
						shadow.OnEnable();
					}
				}
			} catch (ArgumentNullException ex) {
				Debug.LogError("ArgumentNullException " + ex.ToString());
				Debug.LogError(type.ToString());
				Singleton<LogManager>.Instance.WriteLog(0, SFSConnector.GetCurrentServerTime(), 
					ex.ToString().Replace("\n", ";").Replace("\r", " "));
			} catch (Exception ex) {
				Debug.LogError("Second ArgumentNullException " + ex.ToString());
				Debug.LogError(type.ToString());
				Singleton<LogManager>.Instance.WriteLog(0, SFSConnector.GetCurrentServerTime(), 
					ex.ToString().Replace("\n", ";").Replace("\r", " "));
			}

			AudioManager.Instance.PlaySound("ready");
		}

		// Upgrade path: ChangeBuildingData promotes level and reference before the callback and
		// effects, so they see the new level.
		if (isUpgrading) {			
			AudioManager.Instance.PlaySound("ready");
			try {
				ChangeBuildingData();
			} catch (ArgumentNullException ex) {
				Debug.LogError("ArgumentNullException " + ex.ToString());
				Debug.LogError(type.ToString());
				Singleton<LogManager>.Instance.WriteLog(0, SFSConnector.GetCurrentServerTime(), 
					ex.ToString().Replace("\n", ";").Replace("\r", " "));
			} catch (Exception ex) {
				Debug.LogError("Second ArgumentNullException " + ex.ToString());
				Debug.LogError(type.ToString());
				Singleton<LogManager>.Instance.WriteLog(0, SFSConnector.GetCurrentServerTime(), 
					ex.ToString().Replace("\n", ";").Replace("\r", " "));
			}

			try {
				FinishBuildingCallback();
				buildingPrefab.SetZdepth(0);
				
				EffectManager.Instance.Add(EffectReference.Type.AllBuildingsUpgrade, GetCenterTilePos());
			} catch (ArgumentNullException ex) {
				Debug.LogError("ArgumentNullException " + ex.ToString());
				Debug.LogError(type.ToString());
				Singleton<LogManager>.Instance.WriteLog(0, SFSConnector.GetCurrentServerTime(), 
					ex.ToString().Replace("\n", ";").Replace("\r", " "));
			} catch (Exception ex) {
				Debug.LogError("Second ArgumentNullException " + ex.ToString());
				Debug.LogError(type.ToString());
				Singleton<LogManager>.Instance.WriteLog(0, SFSConnector.GetCurrentServerTime(), 
					ex.ToString().Replace("\n", ";").Replace("\r", " "));
			}		

			try {
				if (IsSelected()) {
					AnimateSelecting();
					if (!isReload && UIPopup.Instance != null) {
						UIPopupInfo uiPopupInfo = ((UIPopupInfo)UIPopup.Instance.GetOpeningPopup(UIPopup.PopupType.INFO));

						if (uiPopupInfo != null) {		
							uiPopupInfo.UpdateAfterFinishBuilding();
						}
					}
				}
			} catch (ArgumentNullException ex) {
				Debug.LogError("ArgumentNullException " + ex.ToString());
				Debug.LogError(type.ToString());
				Singleton<LogManager>.Instance.WriteLog(0, SFSConnector.GetCurrentServerTime(), 
					ex.ToString().Replace("\n", ";").Replace("\r", " "));
			} catch (Exception ex) {
				Debug.LogError("Second ArgumentNullException " + ex.ToString());
				Debug.LogError(type.ToString());
				Singleton<LogManager>.Instance.WriteLog(0, SFSConnector.GetCurrentServerTime(), 
					ex.ToString().Replace("\n", ";").Replace("\r", " "));
			}
		}

		try {
			// Experience is granted only when a timer existed, using the already promoted
			// reference.
			if (startBuildTime != null && reference.experienceGained > 0) {
				AddExperience(reference.experienceGained);
			}

			StopDisplayBuildTimeLeft();
			canProcedure = true;
		} catch (ArgumentNullException ex) {
			Debug.LogError("ArgumentNullException " + ex.ToString());
			Debug.LogError(type.ToString());
			Singleton<LogManager>.Instance.WriteLog(0, SFSConnector.GetCurrentServerTime(), 
				ex.ToString().Replace("\n", ";").Replace("\r", " "));
		} catch (Exception ex) {
			Debug.LogError("Second ArgumentNullException " + ex.ToString());
			Debug.LogError(type.ToString());
			Singleton<LogManager>.Instance.WriteLog(0, SFSConnector.GetCurrentServerTime(), 
				ex.ToString().Replace("\n", ";").Replace("\r", " "));
		}

		try {
			HideUnderConstruction(false);
			hadBuilder = false;
			// Builder release and popup closing are skipped when changing target or viewing
			// another player.
			if (!changeTarget && !UIManager.Instance.isViewingOtherPlayer) {
				if (startBuildTime != null) {
					Director.Instance.currentScreen.ItemFinishBuilding(this.go);
				}

				if (!isReload && UIPopup.Instance != null) {		// when reload, the popup will not be created
					if (Global.isOnGameScreen &&
						Global.isScreenLoaded) {
						Popup buildingProcessPopup = UIPopup.Instance.GetOpeningPopup(UIPopup.PopupType.FREE_BUILDER);
						if (buildingProcessPopup != null) {
							((UIPopupFreeBuilder) buildingProcessPopup).ClosePopup();
						}
					}
				}
			}
		} catch (ArgumentNullException ex) {
			Debug.LogError("ArgumentNullException " + ex.ToString());
			Debug.LogError(type.ToString());
			Singleton<LogManager>.Instance.WriteLog(0, SFSConnector.GetCurrentServerTime(), 
				ex.ToString().Replace("\n", ";").Replace("\r", " "));
		} catch (Exception ex) {
			Debug.LogError("Second ArgumentNullException " + ex.ToString());
			Debug.LogError(type.ToString());
			Singleton<LogManager>.Instance.WriteLog(0, SFSConnector.GetCurrentServerTime(), 
				ex.ToString().Replace("\n", ";").Replace("\r", " "));
		}

		try {
			FireEventFinishBuilding();
		} catch (ArgumentNullException ex) {
			Debug.LogError("ArgumentNullException " + ex.ToString());
			Debug.LogError(type.ToString());
			Singleton<LogManager>.Instance.WriteLog(0, SFSConnector.GetCurrentServerTime(), 
				ex.ToString().Replace("\n", ";").Replace("\r", " "));
		} catch (Exception ex) {
			Debug.LogError("Second ArgumentNullException " + ex.ToString());
			Debug.LogError(type.ToString());
			Singleton<LogManager>.Instance.WriteLog(0, SFSConnector.GetCurrentServerTime(), 
				ex.ToString().Replace("\n", ";").Replace("\r", " "));
		}

		// Refreshes the level text of a selected building, which may have just gone up a level.
		if (state == State.SELECTING && !IsObstacle() && !IsDecoration()) {
			LevelLabel.SetText(Localization.instance.Get("TextLevel") + " " + reference.level);
		}

		try {
			if (!Global.isViewingOther) {
				// An obstacle whose removal timer ran out is removed from the map here.
				if (IsObstacle() && startBuildTime != null) {
					((Obstacle) ((object)this)).FinishRemove(this, isReload);
				}
			}
		} catch (ArgumentNullException ex) {
			Debug.LogError("ArgumentNullException " + ex.ToString());
			Debug.LogError(type.ToString());
			Singleton<LogManager>.Instance.WriteLog(0, SFSConnector.GetCurrentServerTime(), 
				ex.ToString().Replace("\n", ";").Replace("\r", " "));
		} catch (Exception ex) {
			Debug.LogError("Second ArgumentNullException " + ex.ToString());
			Debug.LogError(type.ToString());
			Singleton<LogManager>.Instance.WriteLog(0, SFSConnector.GetCurrentServerTime(), 
				ex.ToString().Replace("\n", ";").Replace("\r", " "));
		}

		try {
			InitResourceBuilding(isReload);
		} catch (ArgumentNullException ex) {
			Debug.LogError("ArgumentNullException " + ex.ToString());
			Singleton<LogManager>.Instance.WriteLog(0, SFSConnector.GetCurrentServerTime(), 
				ex.ToString().Replace("\n", ";").Replace("\r", " "));
			Debug.LogError("" + type.ToString());
		} catch (Exception ex) {
			Debug.LogError("Second ArgumentNullException " + ex.ToString());
			Singleton<LogManager>.Instance.WriteLog(0, SFSConnector.GetCurrentServerTime(), 
				ex.ToString().Replace("\n", ";").Replace("\r", " "));
			Debug.LogError("" + type.ToString());
		}

		// Cleared only after every step that reads it. Moving this earlier would hide the
		// first-build, experience and builder checks above.
		startBuildTime = null;

		if (!isReload) {
			ChangeButtonsInfo();
		}

		try {
			AddBuildingData(isReload);
		} catch (ArgumentNullException ex) {
			Debug.LogError("ArgumentNullException " + ex.ToString());
			Debug.LogError(type.ToString());
			Singleton<LogManager>.Instance.WriteLog(0, SFSConnector.GetCurrentServerTime(), 
				ex.ToString().Replace("\n", ";").Replace("\r", " "));
		} catch (Exception ex) {
			Debug.LogError("Second ArgumentNullException " + ex.ToString());
			Debug.LogError(type.ToString());
			Singleton<LogManager>.Instance.WriteLog(0, SFSConnector.GetCurrentServerTime(), 
				ex.ToString().Replace("\n", ";").Replace("\r", " "));
		}
		
		// isUpgrading is cleared last so every earlier step still sees the upgrade.
		if (isUpgrading) {
			isUpgrading = false;
			FinalFinishUpgradeBuilding();

			if (type == TileObject.Type.CLAN_CASTLE && level == 1) {
				UIObjectInfo.Instance.SendMessage("ShowHighlightArrowForClan", SendMessageOptions.DontRequireReceiver);
			}
		}

		// Rate prompt shows at most once: a town hall of level 5 or more, after a multiplayer win,
		// sets IsShowRatePopup.
		if (type == Type.TOWN_HALL && level >= 5 &&	ChapterManager.IsWinMultiplayBattle && !ChapterManager.IsShowRatePopup) {
			ChapterManager.IsShowRatePopup = true;
			RateManager.Instance.ShowRatePopup();
		}

		if (ChapterManager.Instance != null && Director.Instance.IsGameScreen()) {
			ChapterManager.Instance.SendMessage("OnTileObjectFinishBuilding", this, SendMessageOptions.DontRequireReceiver);
		}
		
		// Fade in building shadow sprite
		if (!(Global.isEditMode && IsPlacedInEdit() == false)) {
			if (!IsObstacle() || !IsGrave()) {
				FadeinBuilding();
			}
		} else {
			SpriteManager.SetColor(buildingPrefab.buildingAssets, currentColor);
			buildingPrefab.HideAll();
			if (IsDefensiveBuilding()) {
				HideCharacterOnBuilding(true);
			}
		}
	}

	/// <summary>
	/// Applies a finished upgrade in battle: level, reference and art change, with no effects,
	/// experience or saving.
	/// </summary>
	public void FinishBuildingForFight() {
		if (isUpgrading) {
			level = nextLevelReference.level;
			reference = nextLevelReference;
			nextLevelReference = GetNextLevel();

			try {
				if (type == Type.BARBARIAN_KING_ALTAR || type == Type.ARCHER_QUEEN_ALTAR || type == Type.BUILDERS_HUT) {
					buildingPrefab.SetLevel(1, false, Type.NULL, false);
				} else {
					buildingPrefab.SetLevel(level, false, Type.NULL, false);
				}
			} catch (ArgumentNullException ex) {
				Debug.LogError("ArgumentNullException " + ex.ToString());
				Debug.LogError(type.ToString());
			} catch (Exception ex) {
				Debug.LogError("Second ArgumentNullException " + ex.ToString());
				Debug.LogError(type.ToString());
			}
		}
	}

	public virtual void FinalFinishUpgradeBuilding() {
	}

	public virtual void FireEventFinishBuilding() {		
	}

	public virtual void FinishBuildingCallback() {		
	}

	public virtual void AddBuildingData(bool isReload) {
	}

	public virtual void EventFinishBuildingFirstBuild() {		
	}		

	/// <summary>
	/// Caps aValue at reference.capacity; lower values pass through unchanged.
	/// </summary>
	public int CheckMaxCapacity(int aValue) {
		if (aValue > reference.capacity) {
			return reference.capacity;
		}
		return aValue;
	}

	public virtual void InitResourceBuilding(bool isReload = false) {
	}

	public virtual void StopProcedure() {
	}

	public virtual bool PassCollectMarkPoint() {
		return false;
	}

	public virtual void CollectResource() {
	}

	/// <summary>
	/// Starts or resumes a build timer. Outside battle, a zero duration finishes at once, and a
	/// null start or expired time finishes too; otherwise the progress bar, a 0.2 s countdown and a
	/// builder are set up. In battle only construction visuals appear, and only when a start time
	/// is given.
	/// </summary>
	public void StartBuildTime(bool isReload, DateTime? buildTime = null) {	
		StopProcedure();
		if (!Director.Instance.IsFightScreen()) {
			if (isUpgrading) {
				buildTimeSeconds = nextLevelReference.buildTime;
			} else {
				buildTimeSeconds = reference.buildTime;
			}
			if (buildTimeSeconds > 0) {			
				startBuildTime = buildTime;
				IsInConstruction = true;
			} else {
				// A new object with no build time is put down (PLACED) before FinishBuilding; an
				// upgrade keeps its current state.
				if (!isUpgrading) {
					SetState(State.PLACED);
				}
				FinishBuilding(isReload);
				return;
			}

			if (startBuildTime != null) {
				string buildTimeString = GetBuildTimeLeftString();
				if (buildTimeString == null) {
					FinishBuilding(isReload);
				} else {
					if (!Global.isViewingOther) {
						SetButtonsInfoWhenUpgrade();
						
						InvokeRepeating("DisplayBuildTimeLeft", 0, 0.2f);
						
						BuildProgress.Show();
						if (IsObstacle() || IsGrave()) {
							buildFinishTimeSeconds = reference.buildTime;
						} else {
							buildFinishTimeSeconds = isUpgrading ? nextLevelReference.buildTime : reference.buildTime;
						}
						// Progress is elapsed over total. For example, 600 s total with 150 s left
						// gives 450 / 600 = 0.75.
						BuildProgress.slider.value = (float) (buildFinishTimeSeconds - GetBuildTimeLeftInt()) / buildFinishTimeSeconds;
					}
					IsInConstruction = true;
					EventStartBuildTime(isReload);
					
					// On reload a builder is always sent, except that in another player's base
					// hidden traps and hidden teslas that should stay hidden get none. On a new
					// start a builder is sent only if none is assigned yet.
					if (isReload) {
						if (Global.isViewingOther) {
							if ((!IsBomb() && type != Type.HIDDEN_TESLA) ||
								!((DefensiveBuilding)((object)this)).ShouldHideObject()) {
								Director.Instance.CurrentScreen.ActiveBuilder(this, isReload);
							}
						} else {
							Director.Instance.CurrentScreen.ActiveBuilder(this, isReload);
						}
					} else if (!hadBuilder && !IsNoBuildTime()) {
						Director.Instance.CurrentScreen.ActiveBuilder(this, isReload);
					}
					ShowUnderConstruction();
				}
			} else {
				FinishBuilding(isReload);
			}
		} else {
			if (buildTime != null) {
				startBuildTime = buildTime;
				IsInConstruction = true;
				Director.Instance.CurrentScreen.ActiveBuilder(this, isReload);
				ShowUnderConstruction();
			}

			InitDataForFightScreen();
		}
	}

	private void ChangeBuildProgressValue(float updateVal) {
		BuildProgress.slider.value = updateVal;
	}

	public virtual void EventStartBuildTime(bool isReload) {		
	}

	public virtual void InitDataForFightScreen() {
	}

	/// <summary>
	/// Order matters: level and reference are promoted first, so GetNextLevel computes the level
	/// after the new one.
	/// </summary>
	public void ChangeBuildingData() {
		level = nextLevelReference.level;
		reference = nextLevelReference;

		nextLevelReference = GetNextLevel();
		try {
			if (type == Type.BARBARIAN_KING_ALTAR || type == Type.ARCHER_QUEEN_ALTAR || type == Type.BUILDERS_HUT) {
				buildingPrefab.SetLevel(1, false, Type.NULL, false);
			} else {
				buildingPrefab.SetLevel(level, false, Type.NULL, false);
			}
		} catch (ArgumentNullException ex) {
			Debug.LogError("ArgumentNullException " + ex.ToString());
			Debug.LogError(type.ToString());
			Singleton<LogManager>.Instance.WriteLog(0, SFSConnector.GetCurrentServerTime(), 
				ex.ToString().Replace("\n", ";").Replace("\r", " "));
		} catch (Exception ex) {
			Debug.LogError("Second ArgumentNullException " + ex.ToString());
			Debug.LogError(type.ToString());
			Singleton<LogManager>.Instance.WriteLog(0, SFSConnector.GetCurrentServerTime(), 
				ex.ToString().Replace("\n", ";").Replace("\r", " "));
		}
		ChangeSpecialData();
	}

	public virtual void ChangeSpecialData() {		
	}

	/// <summary>
	/// Acts only while time is left. Obstacles cancel removal. A first build at level 1 is removed,
	/// its tiles are released, and half of its cost is refunded. An upgrade reverts with half of
	/// the next level's cost refunded. Every branch then releases the builder and enables saving.
	/// </summary>
	public void CancelUpgrade() {
		bool isRemoved = false;

		if (GetBuildTimeLeftInt() > 0) {
			StopDisplayBuildTimeLeft();
			startBuildTime = null;
			Obstacle obstacle = this as Obstacle;
			if (obstacle != null) {
				obstacle.CancelRemove(this);
			} else if (!isUpgrading && level == 1) {
				objectManager.Remove(this);
				isRemoved = true;
				HUDUser.Instance.AddResource(reference, 0.5f);
				try {
					if (floor.IsValidTile(startTile)) {
						Director.Instance.currentScreen.ItemToNewPlace(startTile, null, numTilesOneSideOccupied, this);
					}
				} catch (ArgumentNullException ex) {
					Debug.LogError("ArgumentNullException " + ex.ToString());
				} catch (Exception ex) {
					Debug.LogError("Second ArgumentNullException " + ex.ToString());
				}
				if (type == Type.BARRACK || type == Type.DARK_BARRACK) {
					UnitTrainingManager.RemoveBarrack(this as BaseBarrack);
				}
			} else {
				isUpgrading = false;
				canProcedure = true;
				SetButtonsInfo();
				HUDUser.Instance.AddResource(nextLevelReference, 0.5f);
				InitResourceBuilding();
			}
			IsInConstruction = false;
			HideUnderConstruction();
			Director.Instance.currentScreen.ItemFinishBuilding(go);
			hadBuilder = false;
			CancelUpgradeCallback(isRemoved);

			GameData.EnableSaveGame();
		}
	}

	public virtual void CancelUpgradeCallback(bool isRemoved = false) {
	}

	/// <summary>
	/// Obstacles return the start time itself. Others return start plus reference.buildTime, and
	/// with no timer the current server time.
	/// </summary>
	public DateTime GetProcedureTime() {
		if (startBuildTime != null)
		{
			if (IsObstacle()) {
				return (DateTime) startBuildTime;
			} 
			return startBuildTime.Value.AddSeconds(reference.buildTime);
		} 
		return SFSConnector.GetCurrentServerTime();
	}

	/// <summary>
	/// Stops the countdown and returns the label and progress bar to the pool, cancelling any tween
	/// on the slider first.
	/// </summary>
	void StopDisplayBuildTimeLeft() {
		CancelInvoke("DisplayBuildTimeLeft");
		if (buildTimeHUD != null) {
			RemoveBuildTimeHUD();
		}

		if (buildProgress != null) {
			LeanTween.cancel(buildProgress.slider.gameObject);
			RemoveBuildProgress();
		}
	}

	/// <summary>
	/// Runs every 0.2 s from StartBuildTime. While time remains it updates the label and blocks
	/// procedures; when the string comes back null it refreshes buttons, records the procedure time
	/// once and calls FinishBuilding.
	/// </summary>
	public virtual void DisplayBuildTimeLeft() {
		if (Global.isViewingOther) {
			return;
		}

		string buildTimeString = GetBuildTimeLeftString();
		BuildProgress.slider.value = (buildFinishTimeSeconds - GetBuildTimeLeftFloat()) / buildFinishTimeSeconds;
		if (buildTimeString != null) {
			BuildTimeHUD.label.text = buildTimeString;
			canProcedure = false;
			startProcedureTime = null;
		} else {
			canProcedure = true;
			if (startProcedureTime == null) {
				startProcedureTime = GetProcedureTime();
			}
			SetButtonsInfo();
			if (IsSelected() && IsInValidTile() && !Global.openingPopup) {
				UIManager.Instance.ShowButtonsInfo(this);
			}
			
			FinishBuilding(false);
		}
	}

	/// <summary>
	/// Null when 0 or fewer whole seconds remain; callers treat null as "finished".
	/// </summary>
	public virtual string GetBuildTimeLeftString() {
		int secondLeft = GetBuildTimeLeftInt();
		if (secondLeft > 0) {
			return Utils.GetTime(secondLeft);
		} 
		return null;
	}
	
	/// <summary>
	/// Finish time is start plus the current or next level's build time. The remainder is rounded
	/// up: 12.3 s left gives 13 and 0.4 s left gives 1. A timer that ended long ago gives a
	/// negative value, and no timer gives 0.
	/// </summary>
	public int GetBuildTimeLeftInt() {
		currentServerTime = SFSConnector.GetCurrentServerTime();
		
		if (startBuildTime != null) {
			if (!isUpgrading) {
				buildFinishTime = ((DateTime) startBuildTime).AddSeconds(reference.buildTime);
			} else {
				buildFinishTime = ((DateTime) startBuildTime).AddSeconds(nextLevelReference.buildTime);
			}
			TimeSpan buildLeftTime = buildFinishTime.Subtract(currentServerTime);
			return (int) Mathf.Ceil((float)buildLeftTime.TotalSeconds);
		} else {
			return 0;
		}
	}

	public float GetBuildTimeLeftFloat() {
		currentServerTime = SFSConnector.GetCurrentServerTime();
		
		if (startBuildTime != null) {
			if (!isUpgrading) {
				buildFinishTime = ((DateTime) startBuildTime).AddSeconds(reference.buildTime);
			} else {
				buildFinishTime = ((DateTime) startBuildTime).AddSeconds(nextLevelReference.buildTime);
			}
			TimeSpan buildLeftTime = buildFinishTime.Subtract(currentServerTime);
			return (float)buildLeftTime.TotalSeconds;
		} else {
			return 0;
		}
	}

	/// <summary>
	/// At maximum level it returns the reference for maxLevel again, so nextLevelReference is never
	/// null from here.
	/// </summary>
	public BuildingReference GetNextLevel() {
		if (level + 1 <= reference.maxLevel) {
			return BuildingReference.Get(type, listType, level + 1);
		}

		return BuildingReference.Get(type, listType, reference.maxLevel);
	}

	/// <summary>
	/// Defence units are hidden while the confirm and cancel buttons show. In a chapter the cancel
	/// button is greyed and the chapter receives the confirm button's parent.
	/// </summary>
	public virtual void ShowCancelConfirmButtons() {
		if (IsDefensiveBuilding()) {
			buildingPrefab.ShowUnit(false);
		}

		BtnConfirm.Show();
		BtnCancel.Show();

		if (ChapterManager.IsRunning) {
			BtnCancel.ChangeColor(Color.gray);
			ChapterManager.Instance.SendMessage("OnTileObjectShowCancelConfirmButtons", BtnConfirm.buttonMessage.transform.parent.gameObject, SendMessageOptions.DontRequireReceiver);
		}
	}
	
	/// <summary>
	/// Ignored during chapters and popup animations; otherwise both buttons go away and
	/// ObjectManager discards the preview.
	/// </summary>
	public virtual void CancelPurchase() {
		if (ChapterManager.IsRunning || Global.isAnimatingPopup) {
			return;
		}

		RemoveBtnCancel();
		RemoveBtnConfirm();

		objectManager.CancelPurchase();
	}
	
	/// <summary>
	/// Arabic gets a backslash separator; every other language gets a slash.
	/// </summary>
	public string GetConnectCharacter() {
		return (Localization.GetLanguageCode() != (int)SystemLanguage.Arabic) ? "/" : "\\";
	}
	
	private void ShowNoBuilderText() {
		HUDRoot.Instance.AddFlyText(floor.TileToWorld(Floor.GetCenter()), Localization.instance.Get("FlyText_NoFreeBuilder"), Color.red);
	}

	/// <summary>
	/// Only for the pending placement object on a loaded screen. On a valid tile it checks the
	/// town-hall building limit, works out the shortfall for the popup, and purchases directly or
	/// through CheckFreeBuilder. On an invalid tile a wall is moved to the next purchase tile.
	/// </summary>
	public virtual void ConfirmPurchase() {
		if (!PassRequireToBuild() || !Global.isScreenLoaded) {
			return;
		}

		if (ObjectManager.Instance.tempTileObject == null) {
			return;
		}

		if (isInValidTile) {
			if (!reference.PassTownHallRequireToBuild()) {
				int nextTHLevel = reference.GetNextTownHalLevelToBuildMore();
				if (nextTHLevel == -1) {
					HUDRoot.Instance.AddFlyText(	Vector3.zero, 
													Localization.instance.Get("FlyText_MaximumBuilding"), 
													Color.red);
				} else {
					UIVariables.AddVar("level", nextTHLevel.ToString());
					HUDRoot.Instance.AddFlyText(	Vector3.zero, 
													StringProcessor.GetProcessString("FlyText_UpgradeTownHallToBuildMore"), 
													Color.red);
				}
				return;
			}

			// Gold is the default shortfall; the switch replaces it for elixir or dark elixir
			// costs.
			int requireResource = reference.buildCostGold - HUDUser.Instance.GetGold();
			switch (reference.costType) {
				case HUDUser.UseResource.WATER:
					requireResource = reference.buildCostElixir - HUDUser.Instance.GetWater();
				break;
				case HUDUser.UseResource.DARK_WATER:
					requireResource = reference.buildCostDarkElixir - HUDUser.Instance.GetDarkWater();
				break;
			}

			object[] popupContent = {UIPopupPurchaseResource.Type.NEW_BUILDING, this, 
									 reference.costType, UIShop.CalcResourceToGem(reference.costType, requireResource), 
									 requireResource};

			if (HUDUser.Instance.CanPurchase(reference, popupContent)) {
				// Decorations, the no-builder defence list, builder's huts and bombs need no
				// builder, so they skip the free-builder check.
				if (this as Decorations != null || Array.IndexOf(BuildingReference.noBuilderDefenseBuildings, this.type) >= 0) {
					Purchase();
				} else if (type == Type.BUILDERS_HUT || IsDecoration() || IsBomb()) {
					Purchase();
				} else {
					CheckFreeBuilder(UIPopupPurchaseResource.Type.NEW_BUILDING);
				}
			}
		} else {
			// Special for walls
			if (IsWall()) {
				SetStartTile(ObjectManager.Instance.GetNextPurchaseTile());
				SnapToWorld(false);
				shadowClients[0].UpdateLayerWall(0);
			}
		}
	}

	public virtual bool PassRequireToBuild() {
		return true;
	}

	/// <summary>
	/// Commits a placed preview: new uId, placement effect, ObjectManager bookkeeping, tile
	/// registration and build timer started now. Walls and bombs stay unselected; other objects are
	/// left selected.
	/// </summary>
	public virtual void Purchase() {
		if (isInConstruction) {
			return;
		}

		if (ChapterManager.IsRunning) {
			ChapterManager.Instance.SendMessage("OnTileObjectPurchase", this, SendMessageOptions.DontRequireReceiver);
		}

		RemoveDirectionArrows();
		uId = GenerateUID();
		EffectManager.Instance.Add(EffectReference.Type.AllBuildingsPlaceOnGround, GetCenterTilePos());
		objectManager.FinishPurchase();
		InitDataForFirstBuild();
		RemoveBtnCancel();
		RemoveBtnConfirm();
		ShowConfirmHintArrow(false);
		
		if (eventHandler != null) {
			shouldRecalculatePath = true;
			isNew = true;
			eventHandler.SendMessage("HandleObjectEventPlaced", this);
		}
		
		SetButtonsInfoWhenUpgrade();
		objectManager.IncreaseBuildingNum((int)type);
		try {
			if (floor.IsValidTile(startTile)) {
				Director.Instance.currentScreen.ItemToNewPlace(null, startTile, numTilesOneSideOccupied, this);
			}
		} catch (ArgumentNullException ex) {
			Debug.LogError("ArgumentNullException " + ex.ToString());
		} catch (Exception ex) {
			Debug.LogError("Second ArgumentNullException " + ex.ToString());
		}

		// Starting the timer after ItemToNewPlace means the builder is dispatched to an already
		// registered position.
		StartBuildTime(false, SFSConnector.GetCurrentServerTime());

		if (IsWall() || IsBomb()) {
			buildingPrefab.SetZdepth(0);
		} else {
			SetState(State.SELECTING);
			ResetGrassObject();
		}

		GameData.EnableSaveGame();
	}

	public virtual void InitDataForFirstBuild() {
	}

	public override void SetTouchPosition() {
	}
		
	/// <summary>
	/// The static isTouchingTile flag lets only the first object hit by a touch claim it. The test
	/// is inclusive: start (10,10) with 3 tiles ends at (12,12), so touch (12,11) hits.
	/// </summary>
	public override bool IsTouchingButton(UniTouch touch) {
		if (touchTile == null || isTouchingTile || Global.isDraggingCamera) {
			return false;
		}
		endTile = GetEndTile();
		isTouchingTile = (touchTile.xPos >= startTile.xPos && touchTile.xPos <= endTile.xPos && 
		                  touchTile.yPos >= startTile.yPos && touchTile.yPos <= endTile.yPos);
		return isTouchingTile;
	}
	
	private void AddGrass() {		
	}

	public virtual void ShowStatus() {
	}

	public virtual void HideStatus() {
	}

	/// <summary>
	/// Base set is just INFO; subclasses append their own buttons.
	/// </summary>
	public virtual void SetButtonsInfo() {
		uiObjectInfo.Clear();
		uiObjectInfo.Add(UIObjectInfo.ButtonType.INFO);
	}

	public virtual void SetButtonsInfoEditMode() {
		if (IsObstacle()) {
			SetButtonsInfo();
		} else {
			uiObjectInfo.Clear();
			uiObjectInfo.Add(UIObjectInfo.ButtonType.REMOVE_IN_EDIT_MODE);
		}
	}

	public virtual void EnableBoost() {
		AddBoostAnimation();
		SetButtonsInfo();
	}

	/// <summary>
	/// While a timer runs, the object offers CANCEL and FINISH_NOW, plus INFO unless it is a first
	/// build. An obstacle being removed offers only CANCEL. Other players' objects fall back to
	/// SetButtonsInfo.
	/// </summary>
	public virtual void SetButtonsInfoWhenUpgrade() {
		if (!Global.isViewingOther) {
			uiObjectInfo.Clear();
			if (IsObstacle() && startBuildTime != null) {
				uiObjectInfo.Add(UIObjectInfo.ButtonType.CANCEL);
			} else {
				if (!IsFirstBuild()) {
					uiObjectInfo.Add(UIObjectInfo.ButtonType.INFO);
				}
				uiObjectInfo.Add(UIObjectInfo.ButtonType.CANCEL);
				uiObjectInfo.Add(UIObjectInfo.ButtonType.FINISH_NOW);
			}
		} else {
			SetButtonsInfo();
		}
	}

	public virtual void SetInfoBarType() {
	}

	public virtual void SetStatusLabel(State newState) {

	}

	public virtual bool IsHero() {
		return false;
	}

	public virtual bool IsXBow() {
		return false;
	}

	/// <summary>
	/// Builder's hut and the two hero altars; CommonInit draws them with level-1 art regardless of
	/// level.
	/// </summary>
	public static bool IsOneLevelBuilding(TileObject.Type bType) {
		return bType == TileObject.Type.BUILDERS_HUT || bType == TileObject.Type.BARBARIAN_KING_ALTAR || bType == TileObject.Type.ARCHER_QUEEN_ALTAR;
	}
	
	/// <summary>
	/// Both tiles take the current start so a drag can fall back to it and ValidatePosition knows
	/// which tiles to release.
	/// </summary>
	public virtual void StoreOldTile() {
		movingValidTile.Copy(startTile);
		oldStartTile.Copy(startTile);
	}

	public void ResetOldTile() {
		movingValidTile = new Tile();
		oldStartTile = new Tile();
	}

	/// <summary>
	/// Records the previous state first, because SELECTING plays its pickup animation only when
	/// coming from PLACED, MOVING or FINISH_MOVING. Every branch ends with SnapToWorld, the status
	/// label and the subclass hook.
	/// </summary>
	public virtual void SetState(State newState) {
		SetShadowTempStatic();
		oldState = state;
		this.state = newState;
		
		switch (state) {
		// PLACED shows collect buttons only when no preview is pending, clears selection visuals
		// and resets the depth; walls re-snap and reset their shadow layer.
		case State.PLACED:
			if (ObjectManager.Instance.tempTileObject == null &&
				IsResourceBuilding() && !Global.isTakingScreenhot) {
				BaseResourceBuilding.ShowCollectButtons();
			}

			if (IsResourceBuilding() && !Global.isTakingScreenhot) {
				ShowHideCollectMarkPoint();
			}
			
			if (this.eventHandler != null) {
				eventHandler.SendMessage("ResetCurrentObject");
			}
			
			movingOffset = Vector3.zero;
			StopAnimateSelecting();
			HideSelectionHighLight();

			buildingPrefab.SetZdepth(0);
			ResetGrassObject();

			if (IsWall()) {
				SnapToWorld(false);
				shadowClients[0].UpdateLayerWall(0);
			}

			break;
		case State.SELECTING:
			// Stamping the frame stops the same press from deselecting in UnSelect.
			markedFrameId = Global.frameId;

			if (canMove) {
				RemoveDirectionArrows();
				AddDirectionArrows();
			}

			// Labels and action buttons only appear for a normal selection, not while a purchase
			// preview exists, and never for tomb stones.
			if (!BuildingReference.IsTombStone(type) && objectManager.tempTileObject == null) {
				NameLabel.FadeIn();
				if (listType != BuildingReference.ListType.DECORATIONS && 
				    listType != BuildingReference.ListType.OBSTACLES && 
				    type != Type.BUILDERS_HUT && !IsHero()) {
					LevelLabel.FadeIn();

				}

				UIManager.Instance.ShowButtonsInfo(this);
			}

			if (BuildingReference.IsBuilding(type)) {
				EffectManager.Instance.Add(EffectReference.Type.AllBuildingsTouchOnABuilding, 
				                           GetCenterTilePos(),
				                           2,
				                           ZDepthMap.Get(ZDepthMap.Type.MOVE_BUILDING) + 0.1f);
			}

			if (BuildingReference.IsRock(type)) {
				EffectManager.Instance.Add(EffectReference.Type.AllBuildingsTouchOnAStone, 
				                           GetCenterTilePos(),
				                           2,
				                           ZDepthMap.Get(ZDepthMap.Type.MOVE_BUILDING) + 0.1f);
			}

			if (BuildingReference.IsTree(type)) {
				EffectManager.Instance.Add(EffectReference.Type.AllBuildingsTouchOnATree, 
				                           GetCenterTilePos(),
				                           2,
				                           ZDepthMap.Get(ZDepthMap.Type.MOVE_BUILDING) + 0.1f);
			}

			if (BuildingReference.IsBush(type)) {
				EffectManager.Instance.Add(EffectReference.Type.AllBuildingsTouchOnABush, 
				                           GetCenterTilePos(),
				                           2,
				                           ZDepthMap.Get(ZDepthMap.Type.MOVE_BUILDING) + 0.1f);
			}

			if (oldState == State.PLACED ||
				oldState == State.FINISH_MOVING ||
				oldState == State.MOVING) {  //if touch on a building, it will play swap sound (drag sound)
				AnimateScale();
				AnimateSelecting();

				if (Global.isScreenLoaded) {
					AudioManager.Instance.PlayPickupSound(type);
				}
			}

			if (!IsInConstruction && IsDefensiveBuilding()) {
				buildingPrefab.ShowUnit(true);
			}
			buildingPrefab.SetZdepth(movingOffset.y);
			if (oldState == State.MOVING && IsWall()) {
				shadowClients[0].UpdateLayerWall(0);
			}

			HideSelectionHighLight();

			movingOffset = Vector3.zero;
			break;
		// MOVING hides collect and action buttons, lifts the object and re-validates its position,
		// which releases the old tiles and claims the new ones when free.
		case State.MOVING:
			BaseResourceBuilding.HideCollectButtons();

			if (!IsDecoration() && !IsBomb()) {
				UIManager.Instance.HideButtonsInfo(this);
			}

			buildingPrefab.ResetZdepth();
			// SnapToWorld computes centre + movingOffset - 0.01 on y. Since shadowPos.y was centre
			// - 0.01, the lifted shadow lands exactly at the MOVE_BUILDING depth.
			movingOffset = Vector3.up * (ZDepthMap.Get(ZDepthMap.Type.MOVE_BUILDING) - shadowPos.y);

			ValidatePosition();
			
			if (!IsInConstruction && IsDefensiveBuilding()) {
				buildingPrefab.ShowUnit(false);
			}

			if (IsWall()) {
				shadowClients[0].UpdateLayerWall(movingOffset.y);
				WallManager.StartMoving(((Wall) ((object)this)));
			}

			break;
		// Runs for one update before DoUpdate switches to PLACED. It fades labels, restores the
		// old tiles if dropped on an invalid spot and reports a real move to the screen.
		case State.FINISH_MOVING:
			movingOffset = Vector3.zero;

			if (!Global.isTakingScreenhot) {
				BaseResourceBuilding.ShowCollectButtons();
			}

			UIManager.Instance.HideButtonsInfo(this);
			NameLabel.FadeOut();
			if (listType != BuildingReference.ListType.DECORATIONS && 
			    listType != BuildingReference.ListType.OBSTACLES && 
			    type != Type.BUILDERS_HUT) {
				LevelLabel.FadeOut();
			}

			if (BuildingReference.IsBuilding(type) && hasMoved) {
				EffectManager.Instance.Add(EffectReference.Type.AllBuildingsPlaceOnGround, GetCenterTilePos());
			}

			// If dropped on an invalid place, its original tiles are marked taken again, and it stands there.
			if (!isInValidTile) {
				if (IsObstacle() || IsGrave()) {
					floor.SetTiles(originalTile, numTilesOneSideOccupied, Tile.Type.OBSTACLE);
				} else {
					floor.SetTiles(originalTile, numTilesOneSideOccupied, Tile.Type.OCCUPIED);
				}
				// After the old tiles are re-marked, the current start is checked again against
				// the floor.
				isInValidTile = floor.IsValidTile(startTile);
			}

			if (!IsInConstruction && IsDefensiveBuilding()) {
				buildingPrefab.ShowUnit(true);
			}
			
			// Only without a pending preview and with a recorded starting tile. A move to a
			// different tile is reported, and the starting tile is invalidated so it is not
			// reported twice.
			if (objectManager.tempTileObject == null && !originalTile.IsInvalid()) {
				if (!originalTile.IsEqual(this.startTile) && Global.canBackToPosition) {
					Director.Instance.currentScreen.ItemToNewPlace(originalTile, startTile, numTilesOneSideOccupied, this);
					Director.Instance.currentScreen.ItemFinishMoving(go);
				}
				
				if (type == Type.TOWN_HALL) {
					CalculateGatePos();
				}

				originalTile.BeInvalid();
			}

			RemoveDirectionArrows();
			break;
		}
		
		SnapToWorld();
		if (isInValidTile && hasMoved && state == State.FINISH_MOVING) {
			hasMoved = false;
		}
		SetStatusLabel(newState);
		SubUpdateWhenSelect();
	}

	/// <summary>
	/// Only existing walls of type WALL are moved in WallManager; new walls are not.
	/// </summary>
	public void PlaceWall() {
		if (IsWall()) {
			if (!isNewBuilding && type == TileObject.Type.WALL) {
				WallManager.Move((Wall) ((object)this));
			}
		}
	}

	public virtual void SubUpdateWhenSelect() {
	}

	/// <summary>
	/// Registers the current footprint with the screen as a new placement with no previous tile.
	/// </summary>
	public void CheatUpdateMap() {
		Director.Instance.currentScreen.ItemToNewPlace(null, startTile, numTilesOneSideOccupied, this);
	}

	/// <summary>
	/// Starts a loop: tween to 0.75 grey over 1.5 s, then AnimateWhenActiveCallback tweens back and
	/// calls this again by name. It is skipped while the selection pulse is running.
	/// </summary>
	public void AnimateWhenActive() {
		isAnimateActive = true;
		if (!isAnimateSelecting) {
			if (IsObstacle() || IsWall()) {
				SpriteManager.TweenColorMeshTo(buildingPrefab.gameObject, new Color(0.75f, 0.75f, 0.75f, 1), this.colorAnimateWhenActive, go, "AnimateWhenActiveCallback");
			} else {
				SpriteManager.ColorTo(buildingPrefab.buildingAssets, new Color(0.75f, 0.75f, 0.75f, 1), this.colorAnimateWhenActive, go, "AnimateWhenActiveCallback");
			}
		}
	}

	public void AnimateWhenActiveCallback() {
		if (IsObstacle() || IsWall()) {
			SpriteManager.TweenColorMeshTo(buildingPrefab.gameObject, currentColor, this.colorAnimateWhenActive, go, "AnimateWhenActive");
		} else {
			SpriteManager.ColorTo(buildingPrefab.buildingAssets, currentColor, this.colorAnimateWhenActive, go, "AnimateWhenActive");
		}
	}

	/// <summary>
	/// Snaps the colour back at once; ignored while the selection pulse runs, so that pulse is not
	/// cut short.
	/// </summary>
	public void StopAnimateWhenActive() {
		if (!isAnimateSelecting) {
			isAnimateActive = false;
			if (IsObstacle() || IsWall()) {
				SpriteManager.TweenColorMeshTo(buildingPrefab.gameObject, currentColor, 0);
			} else {
				SpriteManager.ColorTo(buildingPrefab.buildingAssets, currentColor, 0);
			}
		}
	}

	/// <summary>
	/// Skipped entirely during background prefab loading. Otherwise it resets the colour and
	/// restarts the active pulse if one was on.
	/// </summary>
	protected virtual void StopAnimateSelecting() {
		if (!Global.loadPrefabInBackground) {
			if (IsObstacle() || IsWall()) {
				SpriteManager.TweenColorMeshTo(buildingPrefab.gameObject, currentColor, 0);
			} else {
				SpriteManager.ColorTo(buildingPrefab.buildingAssets, currentColor, 0);
			}
			isAnimateSelecting = false;
			if (isAnimateActive) {
				AnimateWhenActive();
			}
		}
	}

	/// <summary>
	/// Pulse colour depends on the floor background: grey 0.5 for LEVEL1 and LEVEL2, bluish for
	/// LEVEL3. Other backgrounds only set the flag. AnimateSelectingFadeIn and this method call
	/// each other by name to keep pulsing.
	/// </summary>
	protected void AnimateSelecting() {
		isAnimateSelecting = true;
		switch (floor.GetCurrentBackgroundType()) {
		case Floor.BG_Type.LEVEL1:
			if (IsObstacle() || IsWall()) {
				SpriteManager.TweenColorMeshTo(buildingPrefab.gameObject, new Color(0.5f, 0.5f, 0.5f, 1), this.colorAnimateSeconds, go, "AnimateSelectingFadeIn");
			} else {
				SpriteManager.ColorTo(buildingPrefab.buildingAssets, new Color(0.5f, 0.5f, 0.5f, 1), this.colorAnimateSeconds, go, "AnimateSelectingFadeIn");
			}			
			break;
		case Floor.BG_Type.LEVEL2:
			if (IsObstacle() || IsWall()) {
				SpriteManager.TweenColorMeshTo(buildingPrefab.gameObject, new Color(0.5f, 0.5f, 0.5f, 1), this.colorAnimateSeconds, go, "AnimateSelectingFadeIn");
			} else {
				SpriteManager.ColorTo(buildingPrefab.buildingAssets, new Color(0.5f, 0.5f, 0.5f, 1), this.colorAnimateSeconds, go, "AnimateSelectingFadeIn");
			}			
			break;
		case Floor.BG_Type.LEVEL3:
			if (IsObstacle() || IsWall()) {
				SpriteManager.TweenColorMeshTo(buildingPrefab.gameObject, new Color(0.5215f, 0.6190f, 1, 1), this.colorAnimateSeconds, go, "AnimateSelectingFadeIn");
			} else {
				SpriteManager.ColorTo(buildingPrefab.buildingAssets, new Color(0.5215f, 0.6190f, 1, 1), this.colorAnimateSeconds, go, "AnimateSelectingFadeIn");
			}			
			break;
		}
	}
	
	private void AnimateSelectingFadeIn() {
		if (IsObstacle() || IsWall()) {
			SpriteManager.TweenColorMeshTo(buildingPrefab.gameObject, currentColor, this.colorAnimateSeconds, go, "AnimateSelecting");
		} else {
			SpriteManager.ColorTo(buildingPrefab.buildingAssets, currentColor, this.colorAnimateSeconds, go, "AnimateSelecting");
		}
	}
	
	private void FadeinBuilding() {
		if (IsObstacle() || IsWall()) {
			SpriteManager.TweenColorMeshTo(buildingPrefab.gameObject, currentColor, this.colorAnimateSeconds, null);
		} else {
			SpriteManager.ColorTo(buildingPrefab.buildingAssets, currentColor, this.colorAnimateSeconds, null);
		}
	}
	
	/// <summary>
	/// A ping-pong with repeat 2 scales out to 1.2 and back once. Art is reset to min scale first,
	/// and any running tween is cancelled so repeated taps do not stack. Obstacles or walls without
	/// an assets transform use the SpriteManager pulse instead.
	/// </summary>
	protected void AnimateScale() {
		if (buildingPrefab.buildingAssetsTransform != null) {
			LeanTween.cancel(buildingPrefab.buildingAssetsTransform.gameObject);

			Hashtable config = new Hashtable();
			config.Add("ease", LeanTweenType.linear);
			config.Add("loopType", LeanTweenType.pingPong);
			config.Add("repeat", 2);

			buildingPrefab.buildingAssetsTransform.localPosition = minPosition;
			buildingPrefab.buildingAssetsTransform.localScale = minScale;
			
			LeanTween.scale(buildingPrefab.buildingAssetsTransform.gameObject, maxScale, this.animateSeconds, config);
			buildingPrefab.SubAnimateScale(maxScale, this.animateSeconds, config);
		} else if (IsObstacle() || IsWall()) {			
			SpriteManager.PingPongScaleTo(buildingPrefab.gameObject, this.scaleAnimateSeconds, this.scaleSizePingPong);
		}
	}

	/// <summary>
	/// Enum.Parse is case-sensitive and throws ArgumentException for unknown names; alias names
	/// parse to their shared value.
	/// </summary>
	public static Type StringToEnumType(string str) {
		return (Type) Enum.Parse(typeof(Type), str);
	}

	public virtual List<UIObjectInfo.ButtonType> GetUIObjectInfo() {
		return uiObjectInfo;
	}

	/// <summary>
	/// Runs only for objects answering true to both IsObstacle and IsDecoration; the base class
	/// answers false to both.
	/// </summary>
	public virtual void GenerateResumeData() {
		if (IsObstacle() && IsDecoration()) {
			JSONArray bData = new JSONArray();
			bData.Add((int)type);
			bData.Add(level);
			bData.Add(isUpgrading);
			GameData.resumeData.Add("b", bData);
		}
	}

	/// <summary>
	/// While dragging, the last valid tile is saved instead of wherever the finger currently is.
	/// </summary>
	protected virtual Tile GetValidTileToSave() {
		if (state == State.MOVING) {
			return movingValidTile;
		}
		return startTile;
	}

	/// <summary>
	/// Writes "ty", "uId", "ti", optional "sd" and "d" — the keys Init and
	/// InitAfterLoadBuildingPrefab read. On the home screen an unfinished non-obstacle timer also
	/// schedules a local notification for its remaining seconds.
	/// </summary>
	public virtual JSONObject Save() {
		if (GetBuildTimeLeftInt() > 0 && !IsObstacle() && Global.isOnGameScreen) {
			Manager.notificationManager.AddNotification(
			    LocalNotificationManager.NotificationType.BuildingUpgradeReady, 
			    GetBuildTimeLeftInt(), Localization.instance.Get(this.type.ToString().ToUpper() + "_NAME"));
		}

		JSONObject data = new JSONObject();
		data.Add("ty", (int)type);
		data.Add("uId", uId);

		Tile safeTileToSave = new Tile();
		safeTileToSave.Copy(GetValidTileToSave());

		string buildTimeStr = "null";
		if (startBuildTime != null) {
			buildTimeStr = ((DateTime) startBuildTime).ToString("yyyy/MM/dd HH:mm:ss");
		}
		JSONArray dataArr = new JSONArray();
		dataArr.Add(safeTileToSave.xPos);
		dataArr.Add(safeTileToSave.yPos);
		dataArr.Add((int)listType);
		dataArr.Add(level);
		dataArr.Add(isUpgrading);
		dataArr.Add(buildTimeStr);
		data.Add("ti", dataArr);

		if (IsObstacle() && IsDecoration()) {
			JSONArray bData = new JSONArray();
			bData.Add((int)type);
			bData.Add(level);
			bData.Add(isUpgrading);
			GameData.pauseData.Add("b", bData);
		}
			
		// A null from SubSave leaves "sd" out; on load that reaches SubInit as null.
		JSONArray specialData = SubSave();
		if (specialData == null) {
		} else {
			data.Add("sd", specialData);
		}
		data.Add("d", isDestroyed);

		ObjectManager.saveCount++;
		return data;
	}

	public virtual JSONArray SubSave() {
		return null;
	}
	
	/// <summary>
	/// Copies the tile and forces PLACED without any tile validation.
	/// </summary>
	public void SetStartTileScreenShot(Tile tile) {
		startTile.Copy(tile);
		SetState(State.PLACED);
	}

	/// <summary>
	/// Claims tiles without calling CanBePlaced and marks the position valid unconditionally.
	/// Callers must already know the spot is free.
	/// </summary>
	public void SetStartTileEditMode(Tile tile) {
		startTile.Copy(tile);

		fitRect.Copy(startTile, GetEndTile());

		if (!Director.Instance.IsFightScreen() || addToTileBlock) {
			if (IsObstacle() || IsGrave()) {
				floor.SetTiles(startTile, numTilesOneSideOccupied, Tile.Type.OBSTACLE);
			} else {
				floor.SetTiles(startTile, numTilesOneSideOccupied, Tile.Type.OCCUPIED);
			}
		} else if (IsObstacle() || IsDecoration() || IsGrave()) {
			floor.SetTiles(startTile, numTilesOneSideOccupied, Tile.Type.OBSTACLE_OR_DECORATION);
		} else if (IsHidden()) {
			floor.SetTiles(startTile, numTilesOneSideOccupied, Tile.Type.HIDDEN);
		}
		isValidPosition = true;
		isInValidTile = true;
	}

	/// <summary>
	/// Returns ValidatePosition's result. Even when it returns false, startTile and fitRect have
	/// already moved to the new tile.
	/// </summary>
	public virtual bool SetStartTile(Tile tile) {
		startTile.Copy(tile);
		fitRect.Copy(startTile, GetEndTile());

		return ValidatePosition();
	}

	/// <summary>
	/// rect is the footprint plus a one-tile border; fitRect is the footprint itself.
	/// </summary>
	public void FindRect() {
		rect.Copy(GetSurroundStartTile(), GetSurroundEndTile());
		fitRect.Copy(startTile, GetEndTile());
		rect.Validate();
	}

	/// <summary>
	/// Start (20,30) with 3 tiles per side ends at (22,32).
	/// </summary>
	public virtual Tile GetEndTile() {
		return new Tile(startTile.xPos + numTilesOneSideOccupied - 1, startTile.yPos + numTilesOneSideOccupied - 1);
	}

	/// <summary>
	/// Corner with the largest y in the start column; GetTopTile is the corner with the largest x
	/// in the start row.
	/// </summary>
	public virtual Tile GetBottomTile() {
		return new Tile(startTile.xPos, startTile.yPos + numTilesOneSideOccupied - 1);
	}

	public virtual Tile GetTopTile() {
		return new Tile(startTile.xPos + numTilesOneSideOccupied - 1, startTile.yPos);
	}

	public virtual Tile GetLowestSurroundTile() {		
		return GetBottomTile().Translate(-1, 1);
	}

	public virtual Tile GetSurroundStartTile() {
		return startTile.Translate(-1, -1);
	}

	public virtual Tile GetSurroundEndTile() {
		return GetEndTile().Translate(1, 1);
	}

	/// <summary>
	/// Side length of the footprint plus a one-tile border: 3 becomes 5.
	/// </summary>
	public virtual int GetSurroundNumTiles() {
		return numTilesOneSideOccupied + 2;
	}

	/// <summary>
	/// Returns the ring of tiles just outside the footprint. A 3×3 object gives the 5×5 box minus
	/// the inner 3×3, i.e. 16 tiles.
	/// </summary>
	public List<Tile> GetSurroundTiles() {
		List<Tile> validTile = new List<Tile>();

		Tile topTile = new Tile(startTile.xPos + numTilesOneSideOccupied, startTile.yPos - 1);
		Tile bottomTile = new Tile(startTile.xPos - 1, startTile.yPos + numTilesOneSideOccupied);
		Tile tmp;

		for (int i = startTile.xPos - 1; i < startTile.xPos + numTilesOneSideOccupied + 1; ++i) {
			for (int j = startTile.yPos - 1; j < startTile.yPos + numTilesOneSideOccupied + 1; ++j) {
				tmp = new Tile(i, j);
				if (i == topTile.xPos || i == bottomTile.xPos || j == topTile.yPos || j == bottomTile.yPos) {
					validTile.Add(tmp);
				}
			}
		}

		return validTile;
	}
	
	/// <summary>
	/// World midpoint between the start and end tile centres, at height 0.
	/// </summary>
	public virtual Vector3 GetCenterTilePos() {
		return (floor.TileToWorld(startTile, 0f) + floor.TileToWorld(GetEndTile(), 0f)) * 0.5f;
	}

	public virtual float GetBuildingOffset() {
		return buildingOffset;
	}

	/// <summary>
	/// These four helpers convert floor tiles to path-map and tile-map coordinates by subtracting
	/// the floor's offsets for each map.
	/// </summary>
	public int PathXPos(int xPos) {
		return xPos - floor.GetXFightScreenOffset();
	}

	public int PathYPos(int yPos) {
		return yPos - floor.GetYFightScreenOffset();
	}

	public int InMapXPos(int xPos) {
		return xPos - floor.GetXTileOffset();
	}

	public int InMapYPos(int yPos) {
		return yPos - floor.GetYTileOffset();
	}

	/// <summary>
	/// Writes a push offset into each edge tile of the footprint, diagonal along edges and along a
	/// single axis at the corners, so positions taken from the map are moved outward from the
	/// building.
	/// </summary>
	public void MarkBuildingOffset(Tile endTile) {
		for (int i = startTile.xPos + 1; i < endTile.xPos; ++i) {
			TileMap.SetBuildingOffset(InMapXPos(i), InMapYPos(startTile.yPos), new Vector3(-buildingOffset, 0, buildingOffset));
			TileMap.SetBuildingOffset(InMapXPos(i), InMapYPos(endTile.yPos), new Vector3(buildingOffset, 0, -buildingOffset));
		}
		
		for (int i = startTile.yPos + 1; i < endTile.yPos; ++i) {
			TileMap.SetBuildingOffset(InMapXPos(startTile.xPos), InMapYPos(i), new Vector3(-buildingOffset, 0, -buildingOffset));
			TileMap.SetBuildingOffset(InMapXPos(endTile.xPos), InMapYPos(i), new Vector3(buildingOffset, 0, buildingOffset));
		}
		
		TileMap.SetBuildingOffset(InMapXPos(startTile.xPos), InMapYPos(startTile.yPos), new Vector3(-buildingOffset, 0, 0));
		TileMap.SetBuildingOffset(InMapXPos(endTile.xPos), InMapYPos(endTile.yPos), new Vector3(buildingOffset, 0, 0));
		TileMap.SetBuildingOffset(InMapXPos(startTile.xPos), InMapYPos(endTile.yPos), new Vector3(0, 0, -buildingOffset));
		TileMap.SetBuildingOffset(InMapXPos(endTile.xPos), InMapYPos(startTile.yPos), new Vector3(0, 0, buildingOffset));
	}

	/// <summary>
	/// Marks two crossing tile pairs: (x,y)-(x+1,y+1) and (x+1,y)-(x,y+1), at the start corner.
	/// </summary>
	public void BlockPath(FloorMap floorMap) {
		floorMap.MarkPathBlock(PathXPos(startTile.xPos), PathYPos(startTile.yPos), 
				               PathXPos(startTile.xPos + 1), PathYPos(startTile.yPos + 1));
		floorMap.MarkPathBlock(PathXPos(startTile.xPos + 1), PathYPos(startTile.yPos), 
				               PathXPos(startTile.xPos), PathYPos(startTile.yPos + 1));
	}

	/// <summary>
	/// Same crossing-pair marking, applied to the four corners of a footprint larger than 2.
	/// </summary>
	public void BlockMultiplePath(FloorMap floorMap) {
		floorMap.MarkPathBlock(PathXPos(startTile.xPos), PathYPos(startTile.yPos + 1), 
		                       PathXPos(startTile.xPos + 1), PathYPos(startTile.yPos));
		floorMap.MarkPathBlock(PathXPos(startTile.xPos + numTilesOneSideOccupied - 2), 
                               PathYPos(startTile.yPos), 
		                       PathXPos(startTile.xPos + numTilesOneSideOccupied - 1), PathYPos(startTile.yPos + 1));
		floorMap.MarkPathBlock(PathXPos(startTile.xPos + numTilesOneSideOccupied - 1), 
		                       PathYPos(startTile.yPos + numTilesOneSideOccupied - 2), 
		                       PathXPos(startTile.xPos + numTilesOneSideOccupied - 2), 
		                       PathYPos(startTile.yPos + numTilesOneSideOccupied - 1));
		floorMap.MarkPathBlock(PathXPos(startTile.xPos + 1), 
		                       PathYPos(startTile.yPos + numTilesOneSideOccupied - 1),
		                       PathXPos(startTile.xPos), 
		                       PathYPos(startTile.yPos + numTilesOneSideOccupied - 2));
	}

	/// <summary>
	/// Fills two maps: one where walls carry hit points and one where they are solid. Tomb stones
	/// are skipped. Large footprints block their interior and cross corners; small ones use
	/// BlockPath. Every footprint tile is then linked to this object in TileMap.
	/// </summary>
	public void MapObjectToPathFinding(FloorMap floorMap, FloorMap floorMapWithWall) {
		if (type == TileObject.Type.WALL) {
			TileMap.SetBuilding(InMapXPos(startTile.xPos), 
			                    InMapYPos(startTile.yPos), 
			                    this);
			floorMap.SetWallArea(PathXPos(startTile.xPos), PathYPos(startTile.yPos), 
			                numTilesOneSideOccupied, reference.hitPoints, false);
			floorMapWithWall.MarkAreaAsBlocked(PathXPos(startTile.xPos), 
			                                   PathYPos(startTile.yPos), 
			                                   numTilesOneSideOccupied);
		} else if (type == Type.TOMB_STONE || type == Type.DARK_TOMB_STONE) {
			return;
		} else {
			if (numTilesOneSideOccupied > 2) {
				if (type == Type.ARMY_CAMP) {
					// centre and corners of the camp block, the rest stays walkable
					floorMap.MarkAreaAsBlocked(PathXPos(startTile.xPos + 2), PathYPos(startTile.yPos + 2), 1);
					floorMapWithWall.MarkAreaAsBlocked(PathXPos(startTile.xPos + 2), PathYPos(startTile.yPos + 2), 1);
					floorMap.MarkAreaAsBlocked(PathXPos(startTile.xPos + 3), PathYPos(startTile.yPos + 1), 1);
					floorMapWithWall.MarkAreaAsBlocked(PathXPos(startTile.xPos + 3), PathYPos(startTile.yPos + 1), 1);

					floorMap.MarkAreaAsBlocked(PathXPos(startTile.xPos), PathYPos(startTile.yPos), 1);
					floorMap.MarkAreaAsBlocked(PathXPos(startTile.xPos + 4), PathYPos(startTile.yPos), 1);
					floorMap.MarkAreaAsBlocked(PathXPos(startTile.xPos), PathYPos(startTile.yPos + 4), 1);
					floorMap.MarkAreaAsBlocked(PathXPos(startTile.xPos + 4), PathYPos(startTile.yPos + 4), 1);
					floorMapWithWall.MarkAreaAsBlocked(PathXPos(startTile.xPos), PathYPos(startTile.yPos), 1);
					floorMapWithWall.MarkAreaAsBlocked(PathXPos(startTile.xPos + 4), PathYPos(startTile.yPos), 1);
					floorMapWithWall.MarkAreaAsBlocked(PathXPos(startTile.xPos), PathYPos(startTile.yPos + 4), 1);
					floorMapWithWall.MarkAreaAsBlocked(PathXPos(startTile.xPos + 4), PathYPos(startTile.yPos + 4), 1);

					floorMap.MarkPathBlock(PathXPos(startTile.xPos + 2), PathYPos(startTile.yPos + 1), 
					                       PathXPos(startTile.xPos + 1), PathYPos(startTile.yPos + 2));
					floorMap.MarkPathBlock(PathXPos(startTile.xPos + 1), PathYPos(startTile.yPos + 2), 
					                       PathXPos(startTile.xPos + 2), PathYPos(startTile.yPos + 3));
					floorMap.MarkPathBlock(PathXPos(startTile.xPos + 2), PathYPos(startTile.yPos + 3), 
					                       PathXPos(startTile.xPos + 3), PathYPos(startTile.yPos + 2));
					floorMap.MarkPathBlock(PathXPos(startTile.xPos + 3), PathYPos(startTile.yPos + 2), 
					                       PathXPos(startTile.xPos + 2), PathYPos(startTile.yPos + 1));
					floorMapWithWall.MarkPathBlock(PathXPos(startTile.xPos + 2), PathYPos(startTile.yPos + 1), 
					                               PathXPos(startTile.xPos + 1), PathYPos(startTile.yPos + 2));
					floorMapWithWall.MarkPathBlock(PathXPos(startTile.xPos + 1), PathYPos(startTile.yPos + 2), 
					                               PathXPos(startTile.xPos + 2), PathYPos(startTile.yPos + 3));
					floorMapWithWall.MarkPathBlock(PathXPos(startTile.xPos + 2), PathYPos(startTile.yPos + 3), 
					                               PathXPos(startTile.xPos + 3), PathYPos(startTile.yPos + 2));
					floorMapWithWall.MarkPathBlock(PathXPos(startTile.xPos + 3), PathYPos(startTile.yPos + 2), 
					                               PathXPos(startTile.xPos + 2), PathYPos(startTile.yPos + 1));
				} else {
					// The interior excludes the outer ring: with 4 tiles per side, a 2×2 block
					// starting one tile in is blocked.
					floorMap.MarkAreaAsBlocked(PathXPos(startTile.xPos) + 1, PathYPos(startTile.yPos) + 1, 
					                           numTilesOneSideOccupied - 2);
					floorMapWithWall.MarkAreaAsBlocked(PathXPos(startTile.xPos) + 1, 
					                                   PathYPos(startTile.yPos) + 1, 
					                                   numTilesOneSideOccupied - 2);
					BlockMultiplePath(floorMap);
					BlockMultiplePath(floorMapWithWall);
				}
			} else {		// copy from BlockPath
				BlockPath(floorMap);
				BlockPath(floorMapWithWall);
			}

			Tile endTile = GetEndTile();
			for (int i = startTile.xPos; i <= endTile.xPos; ++i) {
				for (int j = startTile.yPos; j <= endTile.yPos; ++j) {
					TileMap.SetBuilding(InMapXPos(i), 
					                    InMapYPos(j), 
					                    this); 
				}
			}
			MarkBuildingOffset(GetEndTile());
		}
	}

	public bool IsArmyCamp() {
		return type == Type.ARMY_CAMP;
	}
	
	/// <summary>
	/// Battle setup. Strength is reset to full, loot is computed, and walls become a single target.
	/// Other objects add their border tiles as attack targets unless they are objectType 6 or 7,
	/// bombs, a finished hidden tesla, or an unbuilt clan castle. Hidden traps are registered
	/// separately.
	/// </summary>
	public void GetTilesCloseToObject(FloorMap floorMap, List<TileNode> targets, float multiplier, int defenderTownHallLevel, out int numConnectedWalls) {
		strength = reference.hitPoints;
		CalculateLootableCapacity(multiplier, defenderTownHallLevel);

		// Always reports one connected wall.
		numConnectedWalls = 1;
		if (type == TileObject.Type.WALL) {
			floorMap.SetWallArea(PathXPos(startTile.xPos), PathYPos(startTile.yPos), 
			                     numTilesOneSideOccupied, strength, false);
			targets.Add(new TileNode(PathXPos(startTile.xPos), 
			                         PathYPos(startTile.yPos), 
			                         reference.groupType, 
			                         objectIndex));
			TileMap.SetBuilding(InMapXPos(startTile.xPos), InMapYPos(startTile.yPos), this); 
		} else {
			if (numTilesOneSideOccupied > 2) {
				floorMap.MarkAreaAsBlocked(PathXPos(startTile.xPos) + 1, PathYPos(startTile.yPos) + 1, numTilesOneSideOccupied - 2);
				BlockMultiplePath(floorMap);
			} else {		// copy from BlockPath
				BlockPath(floorMap);
			}

			Tile endTile = GetEndTile();
			if (type != Type.CLAN_CASTLE || level != 0) {
				if (reference.objectType != 6 && reference.objectType != 7 && !IsBomb()) {
					if (type != TileObject.Type.HIDDEN_TESLA || (type == TileObject.Type.HIDDEN_TESLA && IsInConstruction)) {
						// The two loops cover the border once: 3 tiles per side gives 3+3 from the
						// x loop plus 1+1 from the y loop, i.e. 8 targets. A 1×1 object adds the
						// same tile twice.
						for (int i = startTile.xPos; i <= endTile.xPos; ++i) {
							targets.Add(new TileNode(PathXPos(i), 
							                         PathYPos(startTile.yPos), 
							                         reference.groupType, 
							                         objectIndex));
							targets.Add(new TileNode(PathXPos(i), 
							                         PathYPos(endTile.yPos), 
							                         reference.groupType, 
							                         objectIndex));
						}
						for (int i = startTile.yPos + 1; i < endTile.yPos; ++i) {
							targets.Add(new TileNode(PathXPos(startTile.xPos), 
							                         PathYPos(i), 
							                         reference.groupType, 
							                         objectIndex));
							targets.Add(new TileNode(PathXPos(endTile.xPos), 
							                         PathYPos(i), 
							                         reference.groupType, 
							                         objectIndex));
						}
					}
					
					for (int i = startTile.xPos; i <= endTile.xPos; ++i) {
						for (int j = startTile.yPos; j <= endTile.yPos; ++j) {
							TileMap.SetBuilding(InMapXPos(i), 
							                    InMapYPos(j), 
							                    this); 
						}
					}
					
					// Each counted building reports its full strength to the screen.
					Director.Instance.CurrentScreen.ChangeTownObject(strength);
				}
			}
			MarkBuildingOffset(endTile);

			// These cases are registered as obstacles rather than buildings in TileMap.
			if (reference.objectType == 7 || reference.objectType == 6 ||
				(type == Type.CLAN_CASTLE && level == 0)) {
				for (int i = startTile.xPos; i <= endTile.xPos; ++i) {
					for (int j = startTile.yPos; j <= endTile.yPos; ++j) {
						TileMap.SetObstacles(InMapXPos(i), 
						                     InMapYPos(j), 
						                     this); 
					}
				}
			}

			if (type == Type.HIDDEN_TESLA ||
				type == Type.AIR_BOMB || type == Type.SEEKING_AIR_MINE || type == Type.GIANT_BOMB || type == Type.BOMB ||					
				type == Type.SPRING_TRAP) {
				for (int i = startTile.xPos; i <= endTile.xPos; ++i) {
					for (int j = startTile.yPos; j <= endTile.yPos; ++j) {
						TileMap.SetHiddenTiles(InMapXPos(i), 
						                       InMapYPos(j), 
						                       this); 
					}
				}
			}
		}
	}

	/// <summary>
	/// Sends remaining strength (strength - currentDamage) for the wall's tiles to the path finder
	/// so wall costs follow damage.
	/// </summary>
	public void UpdateWallHit() {
		Director.Instance.CurrentScreen.GetFinder().ReupdateWallStrength(startTile, numTilesOneSideOccupied, strength - currentDamage);
	}

	/// <summary>
	/// Same border walk as GetTilesCloseToObject, without any filtering by kind.
	/// </summary>
	public void AddTargetToMap(List<TileNode> targets) {
		Tile endTile = GetEndTile();
		for (int i = startTile.xPos; i <= endTile.xPos; ++i) {
			targets.Add(new TileNode(PathXPos(i), 
			                         PathYPos(startTile.yPos), 
			                         reference.groupType, 
			                         objectIndex));
			targets.Add(new TileNode(PathXPos(i), 
			                         PathYPos(endTile.yPos), 
			                         reference.groupType, 
			                         objectIndex));
		}
		
		for (int i = startTile.yPos + 1; i < endTile.yPos; ++i) {
			targets.Add(new TileNode(PathXPos(startTile.xPos), 
			                         PathYPos(i), 
			                         reference.groupType, 
			                         objectIndex));
			targets.Add(new TileNode(PathXPos(endTile.xPos), 
			                         PathYPos(i), 
			                         reference.groupType, 
			                         objectIndex));
		}
	}

	/// <summary>
	/// Only a standing, finished hidden tesla is revealed for the fight.
	/// </summary>
	public void ShowHiddenTelsa() {
		if (type == Type.HIDDEN_TESLA && IsExist() && !IsInConstruction) {
			PrepareFight();
		}
	}

	/// <summary>
	/// In a live battle, each storage's capacity is recorded under its uId so a replay can use the
	/// same value; a replay reads back the first matching entry. Campaign battles skip this. Loot
	/// amounts are then computed and the fill art updated.
	/// </summary>
	public virtual void CalculateLootableCapacity(float multiplier, int defenderTownHallLevel) {		
		if (IsStorageBuilding() && !FightScreen.isCampaign) {
			if (!FightScreen.isReplay) {
				JSONObject obj = new JSONObject();
				obj.Add(uId, currentCapacity);

				FightUIManager.storageReplay.Add(obj);
			} else {
				if (FightScreen.playerReplayData.ContainsKey("storageReplay")) {
					JSONArray storageArr = FightScreen.playerReplayData.GetArray("storageReplay");
					
					for (int i = 0; i < storageArr.Length; i++) {
						JSONObject playerObj = storageArr[i].Obj;		
						if (playerObj.GetString(uId) != String.Empty) {
							currentCapacity = playerObj.GetInt(uId);
							break;
						}
					}
				}
			}
		}
		
		
		// Max, current and initial lootable amounts all start equal.
		maxLootableCapacity = GetLootableAmount(multiplier, defenderTownHallLevel);
		lootableCapacity = maxLootableCapacity;
		initCapacity = lootableCapacity;
		UpdateStorageCapacityImageForFight();
		UpdateResourceBuildingCapacityImageForFight();
	}

	public virtual void UpdateStorageCapacityImageForFight() {		
	}

	public virtual void UpdateResourceBuildingCapacityImageForFight() {
	}

	public virtual int GetLootableAmount(float multiplier, int defenderTownHallLevel) {
		return 0;
	}

	public virtual int GetLootableGoldAmount(int defenderTownHallLevel) {
		return 0;
	}

	public virtual int GetLootableWaterAmount(int defenderTownHallLevel) {
		return 0;
	}

	public virtual int GetLootableDarkWaterAmount(int defenderTownHallLevel) {
		return 0;
	}	

	/// <summary>
	/// Every footprint tile at startTile must be on the floor and empty. ValidatePosition releases
	/// the object's old tiles first so it does not collide with itself.
	/// </summary>
	public bool CanBePlaced(int tileX, int tileY) {		
		endTile = GetEndTile();
		for (int i = startTile.xPos; i <= endTile.xPos; ++i) {
			for (int j = startTile.yPos; j <= endTile.yPos; ++j) {
				if (!floor.IsValidTile(i, j) || !floor.IsEmptyTile(i, j)) {
					return false;
				}
			}
		} 
		return true;
	}

	/// <summary>
	/// Centres the object on its footprint and places the shadow 0.01 below. The transform is
	/// pulled back in z by (n / 2) tile heights using integer division: 3 tiles per side gives 1
	/// and 4 gives 2.
	/// </summary>
	public virtual void SnapToWorld(bool firstInit = false) {
		endTile = GetEndTile();
		Vector3 pos = floor.TileToWorld(startTile, 0f);
		Vector3 pos2 = floor.TileToWorld(endTile, 0f);
		
		shadowPos = (pos + pos2) * 0.5f + movingOffset;
		shadowPos = new Vector3(shadowPos.x, shadowPos.y - 0.01f, shadowPos.z);

		float centerFix = (numTilesOneSideOccupied / 2) * floor.GetTileHeight();

		thisTransform.position = new Vector3(shadowPos.x, shadowPos.y, shadowPos.z - centerFix);

		// On later calls, a dragged object or a selected purchase preview refreshes its validity
		// highlight.
		if (!firstInit) {
			if (state == State.MOVING ||
			    (objectManager.tempTileObject != null && state == State.SELECTING)) {
				ShowSelectionHighLight(isInValidTile);
			}
		}
	}

	/// <summary>
	/// FINISH_MOVING lasts exactly one update and then becomes PLACED.
	/// </summary>
	protected override void DoUpdate(float elapsedSeconds) {
		switch (state) {
		case State.PLACED:
			break;
		case State.MOVING:
			break;
		case State.FINISH_MOVING:
			SetState(State.PLACED);
			break;
		default:
			break;
		}
	}

	/// <summary>
	/// Touch movement is disabled for the base handler. Selected or moving objects always return
	/// the touch; others drop it when a press or cancel marked it handled.
	/// </summary>
	public override UniTouch DoUpdate(float elapsedTime, UniTouch[] touches, int numTouches, bool allowTouchMovement) {
		if (!shouldUpdate || Global.isAnimatingPopup) {
			return null;
		}

		UniTouch touch = base.DoUpdate(elapsedTime, touches, numTouches, false);
		if (touch != null) {
			HandleButtonOnHold(touch);
		}
		
		if (state == State.MOVING || state == State.SELECTING) {
			return touch;
		}
		
		return isButtonTouchCancelled ? null : touch;
	}

	/// <summary>
	/// Same claim as ValidatePosition: release the previous tiles, test the footprint, claim it
	/// with a type chosen by kind and screen, and record it as the previous start.
	/// </summary>
	public virtual bool ValidatePositionWhenFinishObstacle() {
		if (floor.IsValidTile(oldStartTile)) {
			floor.SetTiles(oldStartTile, numTilesOneSideOccupied, Tile.Type.EMPTY);
		}

		if (CanBePlaced(startTile.xPos, startTile.yPos)) {
			if (!Director.Instance.IsFightScreen() || addToTileBlock) {
				if (IsObstacle() || IsGrave()) {
					floor.SetTiles(startTile, numTilesOneSideOccupied, Tile.Type.OBSTACLE);
				} else {
					floor.SetTiles(startTile, numTilesOneSideOccupied, Tile.Type.OCCUPIED);
				}
			} else if (IsObstacle() || IsDecoration() || IsGrave()) {
				floor.SetTiles(startTile, numTilesOneSideOccupied, Tile.Type.OBSTACLE_OR_DECORATION);
			} else if (IsHidden()) {
				floor.SetTiles(startTile, numTilesOneSideOccupied, Tile.Type.HIDDEN);
			}
			isValidPosition = true;
			isInValidTile = true;
			oldStartTile.Copy(startTile);
		} else {
			isValidPosition = false;
			isInValidTile = false;
			return false;
		}
		
		return true;
	}

	public bool IsSamePosition(Tile newTile) {
		return (newTile.xPos == startTile.xPos && newTile.yPos == startTile.yPos);
	}

	/// <summary>
	/// Releases the previously claimed tiles, then claims the new footprint if it is free. On
	/// failure nothing is claimed and the old tiles stay released, so drop logic must re-mark
	/// originalTile, as FINISH_MOVING does.
	/// </summary>
	public virtual bool ValidatePosition() {
		if (floor.IsValidTile(oldStartTile)) {
			floor.SetTiles(oldStartTile, numTilesOneSideOccupied, Tile.Type.EMPTY);
		}

		if (CanBePlaced(startTile.xPos, startTile.yPos)) {
			// Outside the fight screen, or when addToTileBlock is true, tiles are OCCUPIED or
			// OBSTACLE. Otherwise they are OBSTACLE_OR_DECORATION or HIDDEN, and other kinds claim
			// nothing.
			if (!Director.Instance.IsFightScreen() || addToTileBlock) {
				if (IsObstacle() || IsGrave()) {
					floor.SetTiles(startTile, numTilesOneSideOccupied, Tile.Type.OBSTACLE);
				} else {
					floor.SetTiles(startTile, numTilesOneSideOccupied, Tile.Type.OCCUPIED);
				}
			} else if (IsObstacle() || IsDecoration() || IsGrave()) {
				floor.SetTiles(startTile, numTilesOneSideOccupied, Tile.Type.OBSTACLE_OR_DECORATION);
			} else if (IsHidden()) {
				floor.SetTiles(startTile, numTilesOneSideOccupied, Tile.Type.HIDDEN);
			}
			isValidPosition = true;
			isInValidTile = true;
			oldStartTile.Copy(startTile);
		} else {
			isValidPosition = false;
			isInValidTile = false;
			return false;
		}
		
		return true;
	}

	public virtual void ResetGrassObject(float offsetY = 0) {
	}

	public virtual bool UpgradeItem(SoldierLevelReference soldierLevelRef, SpellLevelReference spellLevelRef) {
		return true;
	}

	public bool IsResourceBuilding() {
		switch (type) {
		case Type.ELIXIR_COLLECTOR:
		case Type.GOLD_MINE:
		case Type.DARK_ELIXIR_DRILL:
			return true;
		default:
			return false;
		}
	}

	public bool IsStorageBuilding() {
		switch (type) {
		case Type.GOLD_STORAGE:
		case Type.ELIXIR_STORAGE:
		case Type.DARK_ELIXIR_STORAGE:
			return true;
		default:
			return false;
		}
	}

	public virtual void SetButtonCollect() {
	}

	public virtual void EnableButtonCollect() {
	}

	public virtual void DisableButtonCollect() {
	}

	/// <summary>
	/// In edit mode, obstacles being removed keep timer buttons and everything else gets edit
	/// buttons. Outside edit mode, the choice depends on whether a timer runs.
	/// </summary>
	public void ChangeButtonsInfo() {
		if (Global.isEditMode) {
			if (startBuildTime != null && IsObstacle()) {
				SetButtonsInfoWhenUpgrade();
			} else {
				SetButtonsInfoEditMode();
			}
			return;
		} 

		if (startBuildTime != null) {
			SetButtonsInfoWhenUpgrade();
		} else {
			SetButtonsInfo();
		}
	}

	/// <summary>
	/// Drops a held object. On a valid tile it deselects, reports any move, re-snaps, and
	/// re-selects, or keeps MOVING while a purchase preview is pending. On an invalid tile it only
	/// plays an error sound and stays held.
	/// </summary>
	protected override void HandleButtonLiftOff() {
		isHolding = false;
		switch (state) {
		case State.SELECTING:
		case State.MOVING:
		case State.FINISH_MOVING:
			if (isInValidTile) { 
				UnSelect(false, true);
				if (!IsSelected()) {
					NameLabel.FadeOut();

					if (listType != BuildingReference.ListType.DECORATIONS && 
					    listType != BuildingReference.ListType.OBSTACLES &&
					    type != Type.BUILDERS_HUT) {
						LevelLabel.FadeOut();
					}
				}
				
				StopAnimateSelecting();

				if (BuildingReference.IsBuilding(type) && hasMoved && Global.isScreenLoaded) {
					AudioManager.Instance.PlayPlaceSound(type);
				}
				
				if (!isInValidTile) {
					if (IsObstacle() || IsGrave()) {
						floor.SetTiles(originalTile, numTilesOneSideOccupied, Tile.Type.OBSTACLE);
					} else {
						floor.SetTiles(originalTile, numTilesOneSideOccupied, Tile.Type.OCCUPIED);
					}
				}

				// The move is reported only for a normal move with a recorded starting tile; the
				// starting tile is invalidated afterwards so it is not reported twice.
				if (objectManager.tempTileObject == null && !originalTile.IsInvalid()) {
					if (!originalTile.IsEqual(this.startTile)) {

						// In edit mode the screen is only told about moves while the layout is
						// active.
						if (!Global.isEditMode || (Global.isEditMode && EditVillageUI.Instance.IsActiveLayout())) {
							Director.Instance.currentScreen.ItemToNewPlace(originalTile, startTile, numTilesOneSideOccupied, this);
							Director.Instance.currentScreen.ItemFinishMoving(go);
						}

						if (!IsInConstruction && IsDefensiveBuilding()) {
							buildingPrefab.ShowUnit(true);
						}
					}

					if (type == Type.TOWN_HALL) {
						CalculateGatePos();
					}
					
					originalTile.BeInvalid();
				}
				
				movingOffset = Vector3.zero;
				SnapToWorld();
				if (isInValidTile && hasMoved && state == State.MOVING	&& objectManager.tempTileObject == null) {
					hasMoved = false;
				}

				HideSelectionHighLight();
				BaseResourceBuilding.ShowCollectButtons();
				if (objectManager.tempTileObject == null) {
					RemoveDirectionArrows();
					SetState(State.SELECTING);
				} else {
					SetState(State.MOVING);
				}
				ResetGrassObject(movingOffset.y);
			} else {
				AudioManager.Instance.PlaySound("incorrectPlace");
			}
			break;
		}
	}

	/// <summary>
	/// For a selected object this records where the drag started and the grab offset. A moving
	/// object on an invalid tile re-captures the grab offset.
	/// </summary>
	protected override void HandleButtonDown(UniTouch touch) {
		isButtonTouchCancelled = false;
		switch (state) {
		case State.PLACED:
			break;
		case State.SELECTING:
			hasMoved = false;
			originalTile.Copy(this.startTile);
			touchedOffsetTile = floor.WorldToTile(touch) - startTile;
			break;
		case State.MOVING:
			if (!isInValidTile) {
				touchedOffsetTile = floor.WorldToTile(touch) - startTile;
			}
			break;
		case State.FINISH_MOVING:
			break;
		}
	}

	/// <summary>
	/// SELECTING turns into MOVING once the finger is over a different tile. MOVING then follows
	/// the finger: grab offset (1,0) with the finger on (25,30) sets start (24,30). An unbuilt clan
	/// castle never moves.
	/// </summary>
	protected virtual void HandleButtonOnHold(UniTouch touch) {
		if (!canMove || Global.isViewingOther || Global.isAnimatingPopup) {
			return;
		}

		isHolding = true;
		switch (state) {
		case State.SELECTING:
			Tile totalOffset = floor.WorldToTile(touch) - touchedOffsetTile;
			if (!originalTile.IsEqual(totalOffset)) {				
				hasMoved = true;
				SetState(State.MOVING);
			}
			break;
		case State.MOVING:
			if (type != Type.CLAN_CASTLE || level != 0) {
				if (touchedOffsetTile == null) {
					hasMoved = false;
					originalTile.Copy(this.startTile);
					touchedOffsetTile = floor.WorldToTile(touch) - startTile;
				}				
				totalOffset = floor.WorldToTile(touch) - touchedOffsetTile;
				if (!this.startTile.IsEqual(totalOffset)) {				
					SetStartTile(totalOffset);
					SnapToWorld();
					GameData.EnableSaveGame();
				}
				SetShadowTempStatic();

				if (Global.isEditMode && EditVillageUI.Instance != null) {
					EditVillageUI.Instance.ShouldDisplayCancelPopup = true;
					EditVillageUI.Instance.DisableSaveButton();
				}
			}
			break;
		}
	}
	
	/// <summary>
	/// In erase mode a tap adds the object to the removal list. PLACED objects are selected, or
	/// collected from when they hold resources and nothing else is being moved. A selected object
	/// is released unless it is the pending purchase preview.
	/// </summary>
	protected override void HandleButtonPress(UniTouch touch) {
		if (Global.isEditMode && EditVillageUI.Instance != null && EditVillageUI.Instance.isEraseMode &&
			CanMoveInEditMode()) {
			EditVillageUI.Instance.AddBuildingToList(this, 1, true);
			return;
		}

		switch (state) {
		case State.PLACED:
			movingValidTile.Copy(startTile);
			oldStartTile.Copy(startTile);

			if (!Global.isEditMode && !Global.isViewingOther && 
				IsResourceBuilding() && PassCollectMarkPoint()) {
				if (ObjectManager.Instance.currentObject != null && 
				    ObjectManager.Instance.currentObject.state == TileObject.State.MOVING) {
					markedFrameId = Global.frameId;
					SetState(State.SELECTING);
					ShowHideCollectMarkPoint(false);
				} else {
					CollectResource();
				}
			} else {
				markedFrameId = Global.frameId;
				SetState(State.SELECTING);
			}

			break;
		case State.SELECTING:
			if (!isNewBuilding || objectManager.tempTileObject == null)
				UnSelect();
			break;
		case State.MOVING:
			if (!isNewBuilding || objectManager.tempTileObject == null)
				UnSelect();
			break;
		case State.FINISH_MOVING:
			movingOffset = Vector3.zero;
			SnapToWorld();
			break;
		}
		
		isButtonTouchCancelled = true;
	}

	/// <summary>
	/// Ignored on the selection frame. An object on an invalid tile returns to the last valid tile
	/// and is re-selected.
	/// </summary>
	public void BackToValidPosition() {
		if (markedFrameId == Global.frameId) {
			return;
		}

		if (!this.isInValidTile) {
			this.startTile.Copy(movingValidTile);
			this.isValidPosition = true;
		}

		SnapToWorld();
		SetState(State.SELECTING);
	}

	// Compute faster version (in order)
	public void RecalculateBorderPath() {
		shouldRecalculatePath = true;		
		FindRect();
		rect.FindSegments();
		forcedRecalculatePath = false;
	}

	/// <summary>
	/// Hides labels and the attack range at once without fading, and despawns direction arrows.
	/// </summary>
	public void HideNameAndRangerCircleImmediate() {
		if (nameLabel != null) {
			NameLabel.Hide();
		}
		if (levelLabel != null && 
		    listType != BuildingReference.ListType.DECORATIONS && 
		    listType != BuildingReference.ListType.OBSTACLES && 
		    type != Type.BUILDERS_HUT) {
			LevelLabel.Hide();
		}
		if (IsDefensiveBuilding()) {
			((DefensiveBuilding)((object)this)).HideAttackRange(true);
		}
		DespawnArrows();
	}

	/// <summary>
	/// Releases a selection. It falls back to a valid tile when needed, rebuilds border paths after
	/// a move, notifies the handler, enters FINISH_MOVING unless called from lift-off, and moves
	/// walls in WallManager. Returns false when edit mode redirects the call or on the frame the
	/// object was selected.
	/// </summary>
	public virtual bool UnSelect(bool cancelPurchase = false, bool touchLiftOff = false, bool isForce = false, bool isInEditMode = false) {
		if (Global.isEditMode && EditVillageUI.Instance != null && !EditVillageUI.Instance.currentObjectPlaced &&
			!EditVillageUI.Instance.isDraggingBuilding) {
			EditVillageUI.Instance.UnselectObject();
			return false;
		}

		if (markedFrameId == Global.frameId && !isForce) {
			return false;
		}

		if (!isInValidTile && Global.canBackToPosition) {	// back to old tile
			// A tap-away returns to where the drag started; a lift-off or forced release returns
			// to the last valid tile instead.
			if (!touchLiftOff && !isForce && !originalTile.IsInvalid()) {
				
				startTile.Copy(this.originalTile);
			
				movingValidTile.Copy(originalTile);
			} else {
				startTile.Copy(this.movingValidTile);
			}
			isValidPosition = true;
		} else if (!isInValidTile && !Global.canBackToPosition) {
			// With no fall-back allowed, position and fall-back tiles are replaced by new (-1,-1)
			// instances and the position is marked invalid.
			startTile = new Tile(-1, -1);
			movingValidTile = new Tile(-1, -1);
			originalTile = new Tile(-1, -1);
			isValidPosition = false;
		} else {
			movingValidTile.Copy(startTile);
		}
		
		// Paths are rebuilt only after a real move to a valid tile with no preview pending.
		if (touchLiftOff || forcedRecalculatePath || hasMoved) {
			if (objectManager.tempTileObject == null && Global.canBackToPosition) {
				if (isInValidTile) {
					if (!startTile.IsEqual(movingValidTile) || hasMoved) {
						shouldRecalculatePath = true;
						
						FindRect();
						rect.FindSegments();
					}
				}
				forcedRecalculatePath = false;
			}
		}

		SetShadowTempStatic();

		SnapToWorld();
		if (this.eventHandler != null) {
			this.eventHandler.SendMessage("HandleObjectEventPlaced", this);
		}
		
		if (!touchLiftOff) {
			SetState(State.FINISH_MOVING);
		}
		
		StopAnimateSelecting();
		HideSelectionHighLight();
		
		// Existing walls are moved in WallManager on release, in edit mode only once set in the
		// layout; a cancelled purchase also refreshes the wall layer.
		if (!this.isNewBuilding && !cancelPurchase && (type == TileObject.Type.WALL)) {
			if (!Global.isEditMode || (Global.isEditMode && SettedInEditMode)) {
				WallManager.Move(((Wall) ((object)this)));
			}
		} else if (!this.isNewBuilding && cancelPurchase && (type == TileObject.Type.WALL)) {
			WallManager.Move(((Wall) ((object)this)));
			UpdateLayerWall();
		}

		if (Global.isEditMode && EditVillageUI.Instance != null && !isInEditMode) {
			EditVillageUI.Instance.CheckCanEnableSaveButton();
		}

		return true;
	}

	protected virtual void UpdateLayerWall() {		
	}

	public bool IsSelected() {
		return state == State.MOVING || state == State.SELECTING;
	}

	public bool IsMoving() {
		return state == State.MOVING;
	}

	public bool IsInValidTile() {
		return isInValidTile;
	}

	/// <summary>
	/// A cancelled touch on a valid tile records the current tile as the fall-back position.
	/// </summary>
	protected override void HandleButtonCancel() {
		isButtonTouchCancelled = true;
		switch (state) {
		case State.SELECTING:
		case State.MOVING:
			if (isInValidTile) {
				movingValidTile.Copy(this.startTile); 
			}
			break;
		}
	}

	public virtual void StopGuard() {
	}

	public virtual void StopSleep() {
	}

	public virtual void FinishRegenNow() {
	}

	public virtual int GetRegenTimeLeft() {
		return 0;
	}

	public virtual void UpdateBoostTime(UILabel boostTimeLabel) {		
	}

	public virtual void StopUpdateBoostTime() {		
	}

	public virtual void UpdateNextMailTime(UILabel nextTimeToSendMailLabel) {		
	}

	public virtual void StopUpdateNextMailTime() {		
	}

	public virtual List<Tile> GetRunTile() {
		return null;
	}

	/// <summary>
	/// First stand point is the bottom tile pushed back by buildingOffset in z. The other n-1
	/// points walk along x from there, each shifted by (5, 0, -5).
	/// </summary>
	public virtual List<Vector3> GetStandPos() {
		tmpTile = GetBottomTile();
		List<Vector3> standPos = new List<Vector3>();
		standPos.Add(floor.TileToWorld(tmpTile.xPos, tmpTile.yPos) + new Vector3(0, 0, -buildingOffset));
		for (int i = 1; i < numTilesOneSideOccupied; ++i) {
			standPos.Add(floor.TileToWorld(tmpTile.Translate(i, 0)) + new Vector3(5, 0, -5));
		}
		return standPos;
	}

	/// <summary>
	/// The n tiles of the bottom row, starting at GetBottomTile and stepping in x.
	/// </summary>
	public virtual List<Tile> GetStandTile() {
		tmpTile = GetBottomTile();
		List<Tile> standTile = new List<Tile>();

		standTile.Add(tmpTile);
		for (int i = 1; i < numTilesOneSideOccupied; ++i) {
			standTile.Add(tmpTile.Translate(i, 0));
		}
		return standTile;
	}

	/// <summary>
	/// One tile right of the bottom corner, converted to path-map coordinates.
	/// </summary>
	public virtual TileNode GetStandTileNode() {
		tmpTile = GetBottomTile().Translate(1, 0);
		return new TileNode(PathXPos(tmpTile.xPos), PathYPos(tmpTile.yPos), reference.groupType, objectIndex);
	}

	public virtual Vector3 GetInsideHousePos() {		
		return Vector3.zero;
	}

	/// <summary>
	/// Builder stands at (x + 1, y + n - 1) of the footprint: start (20,30) with 3 tiles gives
	/// (21,32). The previous tile is used while dragged over an invalid spot.
	/// </summary>
	public virtual Vector3 GetBuilderPos() {
		if (state == State.MOVING && !isInValidTile) {  // keep the builder at the old tile
			tmpTile = new Tile(originalTile.xPos + 1, originalTile.yPos + numTilesOneSideOccupied - 1);
		} else {
			tmpTile = new Tile(startTile.xPos + 1, startTile.yPos + numTilesOneSideOccupied - 1);
		}

		return floor.TileToWorld(tmpTile, 0f);
	}

	/// <summary>
	/// Two tiles further along y from the start tile.
	/// </summary>
	public Vector3 GetHeroPos() {
		return floor.TileToWorld(startTile.Translate(0, 2), 0f);
	}

	public virtual void PlayBuildingAnimation(bool isEditMode = false) {
	}

	public virtual void StopAnimation() {		
	}

	public virtual void PlayAnimation() {		
	}

	public virtual bool IsStartBuilder() {
		return false;
	}

	public virtual void StartBuilderWork() {
	}

	public virtual void FinishBuilderWork() {
	}

	public void ResetShowingResourceEffect() {
		isShowingResourceEffect = false;
	}

	void ResetBuildingDamageEffect() {
		isShowingBuildingDamageEffect = false;
	}

	public virtual void DisplayReplay() {
		Show();
	}

	public virtual void StopAttackReplay() {
	}

	public virtual void StartAttackReplay(Vector3 targetPos, BattleUnit targetUnit) {
	}

	public virtual void MoveToUnit(BattleUnit battleUnit) {
	}

	public void SetIndex(int objIndex) {
		objectIndex = objIndex;
	}

	public int GetIndex() {
		return objectIndex;
	}

	/// <summary>
	/// Particles per hit are the damage percentage times 10, capped at 100 with the excess carried
	/// forward. For example, 150 damage on 1000 strength gives 15 * 10 = 150, so 100 are emitted
	/// and 50 carried.
	/// </summary>
	protected int GetTotalResourceEmitPartical(float damage) {
		int maxResourceEmitToPlayer = 100;
		int totalResToEmit = Mathf.CeilToInt(damage * 100 / this.strength) * 10;

		if (totalResToEmit > maxResourceEmitToPlayer) {
			totalResourceToEmitPartical += (totalResToEmit - maxResourceEmitToPlayer);
			ResetShowingResourceEffect();
			CancelInvoke("ResetShowingResourceEffect");
			return maxResourceEmitToPlayer;
		} else {
			return totalResToEmit;
		}
	}

	/// <summary>
	/// Particles per hit are damage * 20 / strength rounded up, capped at 20 with excess carried
	/// forward; a result of 1 is raised to 2. For example, 30 of 1000 gives ceil(0.6) = 1, so 2.
	/// </summary>
	protected int GetTotalDamageEmitPartical(float damage) {
		int maxDamageEmitToPlayer = 20;
		int totalDamageToEmit = Mathf.CeilToInt(damage * maxDamageEmitToPlayer / this.strength);

		if (totalDamageToEmit > maxDamageEmitToPlayer) {
			totalDamageToEmitPartical += (totalDamageToEmit - maxDamageEmitToPlayer);
			ResetBuildingDamageEffect();
			CancelInvoke("ResetBuildingDamageEffect");
			return maxDamageEmitToPlayer;
		} else {
			totalDamageToEmit = totalDamageToEmit == 1 ? 2 : totalDamageToEmit;
			return totalDamageToEmit;
		}
	}

	/// <summary>
	/// Only hitType 3 has an effect in the base class: it applies GetFreeze for the given duration.
	/// </summary>
	public virtual void GetHitReplay(float damage, int hitType, int duration = 0) {
		if (hitType == 3) {
			if (IsWall() || IsObstacle()) {
				GetFreeze(duration);	
			} else {
				GetFreeze(duration);
			}
		}
	}

	public virtual void HideCharacter() {		
	}

	public virtual void GetHitByShoot(float damage) {		
	}

	public virtual void GetHitByLocust(float damage) {		
	}

	public virtual void GetHit(float damage) {		
	}

	/// <summary>
	/// Greys the object for eTime seconds and schedules PlayAnimation to resume then. Outside
	/// replays it records a hit event of type 3, then resets getHitType to 0.
	/// </summary>
	public virtual void GetFreeze(int eTime) {	
		buildingPrefab.GrayScaleOn(eTime);
		GrayScaleConstruction(eTime);

		if (isPlayingAnimation) {
			Invoke("PlayAnimation", eTime);
			StopAnimation();
		} else {
			CancelInvoke("PlayAnimation");
			Invoke("PlayAnimation", eTime);
		}
		
		if (!FightScreen.isReplay) {
			getHitType = 3;
			BattleEvent.BuildingGetHit(objectIndex, 0, getHitType, eTime);
			getHitType = 0;
		}	
	}

	/// <summary>
	/// Walls only. Checking starts 0.2 s before the effect ends and repeats every 0.1 s until the
	/// end time passes or the wall is gone.
	/// </summary>
	public void GetJumpEffect(int eTime) {
		if (IsWall()) {
			isJumpEffect = true;
			jumpEffectTime = Time.time + eTime;
			CancelInvoke("CheckJumpEffect");
			InvokeRepeating("CheckJumpEffect", eTime - 0.2f, 0.1f);
		}
	}

	void CheckJumpEffect() {
		if (!IsExist()) {
			StopJumpEffect();
			return;
		}
		if (Time.time > jumpEffectTime) {
			StopJumpEffect();
		}
	}

	void StopJumpEffect() {
		if (isJumpEffect) {
			isJumpEffect = false;
			CancelInvoke("CheckJumpEffect");
		}
	}

	public bool IsJumpEffect() {
		return isJumpEffect;
	}

	public virtual void AddDestroyAchievement() {		
	}

	public virtual void GetHitEvent(float damage) {
	}

	public virtual void DieEvent() {
	}

	/// <summary>
	/// A timer is running and it is not an upgrade.
	/// </summary>
	public bool IsFirstBuild() {
		if (startBuildTime != null && !isUpgrading) {
			return true;
		}

		return false;
	}

	/// <summary>
	/// Tears down every HUD piece, effect and scheduled Invoke, then unloads the prefab. Exceptions
	/// are only logged, so a partial teardown does not throw.
	/// </summary>
	public virtual void Destroy() {
		try {
			HideSelectionHighLight();
			HideUnderConstruction(true);
			HideUnderConstructionEditMode();
			HideDestroyedBuilding();
			DisableDestroyedBuilding();
			RemoveBoostAnimation();
			HideBoostAnimation();
			RemoveDirectionArrows();
			RemoveFence();
			if (nameLabel != null) {
				RemoveNameLabel();
			}
			if (levelLabel != null) {
				RemoveLevelLabel();
			}
			if (buildTimeHUD != null) {
				RemoveBuildTimeHUD();
			}
			if (btnCancel != null) {
				RemoveBtnCancel();
			}
			if (btnConfirm != null) {
				RemoveBtnConfirm();
			}
			if (buildProgress != null) {
				RemoveBuildProgress();
			}
			if (healthProgress != null) {
				RemoveHealthProgress();
			}
			CancelInvoke();
			if (child != null && buildingPrefab != null) {
				buildingPrefab.UnLoad();
			}
		} catch (ArgumentNullException ex) {
			Debug.LogError("ArgumentNullException " + ex.ToString());
			Debug.LogError(type.ToString());
		} catch (Exception ex) {
			Debug.LogError("Second ArgumentNullException " + ex.ToString());
			Debug.LogError(type.ToString());
		}
	}

	public virtual void DieEffect() {
	}

	/// <summary>
	/// Damaged but still above zero health by the numbers.
	/// </summary>
	public virtual bool NeedHealer() {
		return currentDamage > 0 && currentDamage < strength;
	}

	/// <summary>
	/// Damage cannot go below 0. The heal is reported as a negative hit and the health bar is
	/// refreshed.
	/// </summary>
	public virtual void GetHeal(float healAmount) {
		currentDamage = Mathf.Max(0, currentDamage - healAmount);
		BattleEvent.BuildingGetHit(objectIndex, -healAmount, 0, 0);
		StartCoroutine(ShowHealthBar());
	}

	public virtual void StealResource(int damage) {
	}

	public virtual void RemoveAroundWalls() {
	}	

	public virtual bool IsExist() {
		return !isKill;
	}

	public virtual bool IsWall() {
		return (type == Type.WALL);
	}

	private bool IsHidden() {
		return (type == Type.HIDDEN_TESLA);
	}

	/// <summary>
	/// True for anything except walls and the town hall, provided the object is saved.
	/// </summary>
	public bool IsCivilClamp() {
		return type != Type.WALL && type != Type.TOWN_HALL && shouldSave;
	}

	public virtual bool IsShow() {
		return true;
	}

	public virtual bool IsPreferredTarget(int preferredType) {
		return preferredType == reference.groupType;
	}

	/// <summary>
	/// Strength is the build cost of the current level, or of the pending level while upgrading,
	/// with dark elixir costs multiplied by 100: a dark cost of 2000 counts as 200000. Types not
	/// accepted by TribeWarCalculation count 0.
	/// </summary>
	public virtual int GetStrengthForWar() {
		if (TribeWarCalculation.CanUseForStrengthCalculation((int) type)) {
			tempPoint = 0;
			if (isUpgrading && nextLevelReference != null) {
				switch(nextLevelReference.costType) {
				case HUDUser.UseResource.GOLD:
					tempPoint = nextLevelReference.buildCostGold;
					break;
				case HUDUser.UseResource.WATER:
					tempPoint = nextLevelReference.buildCostElixir;
					break;
				case HUDUser.UseResource.DARK_WATER:
					tempPoint = nextLevelReference.buildCostDarkElixir * 100;
					break;
				}
			} else {
				switch(reference.costType) {
				case HUDUser.UseResource.GOLD:
					tempPoint = reference.buildCostGold;
					break;
				case HUDUser.UseResource.WATER:
					tempPoint = reference.buildCostElixir;
					break;
				case HUDUser.UseResource.DARK_WATER:
					tempPoint = reference.buildCostDarkElixir * 100;
					break;
				}
			}
			
			return tempPoint;
		}

		return 0;
	}

	public virtual void SetTrainingPopupContent() {
	}

	public virtual bool IsBomb() {
		return false;
	}
	
	public virtual bool IsTrap() {
		return false;
	}

	public virtual bool BattleEnd(bool isKill = false) {
		return false;
	}

	public virtual void PrepareFight() {
	}

	public virtual void PlaySound(string action) {
	}

	public virtual bool IsDefensiveBuilding() {
		return false;
	}

	/// <summary>
	/// Returns true at most once every 0.8 s, measured on Network.time.
	/// </summary>
	public bool ShowAttackCircle() {
		if (Network.time > lastAttackCircleTime) {
			lastAttackCircleTime = (float)Network.time + 0.8f;
			return true;
		}
		return false;
	}

	public virtual void CalculateGatePos() {
	}

	public virtual int GetNumUnit() {
		return 0;
	}

	public virtual int FreeCapacity() {
		return 0;
	}

	public virtual int OcuppiedCapacity() {
		return 0;
	}
	
	public virtual void AddTroop(int unitType, Vector3 initPos, Vector3 addPos, bool isReload) {
	}

	public virtual void AddTroopData(int unitType) {
	}

	public virtual bool DonateUnit(int unitType) {
		return false;
	}

	public virtual void UnitLevelUp(int unitType, int unitLevel) {
		
	}

	public virtual void ItemFinishMoving(GameObject gameObj) {
		Debug.Log("HERE");
	}

	public virtual void UpdateTroop() {
	}

	public virtual void HideUnit(bool isHide) {
	}

	public virtual void CharacterStart() {
	}

	public virtual void CharacterBack() {
	}

	/// <summary>
	/// The argument is unboxed as bool, so anything else throws InvalidCastException. The arrow is
	/// created once, parented 112 units above the object and faded in; passing false destroys it.
	/// </summary>
	public void ShowBuildingHintArrow(object state) {
		if ((bool) state) {
			if (TutorialHintArrow == null) {
				TutorialHintArrow = (GameObject) Instantiate(Resources.Load("Prefabs/TileObjects/Misc/Tutorial/HintArrowConfirm"));
				TutorialHintArrow.name = "HintArrow";
				TutorialHintArrow.transform.parent = transform;
				TutorialHintArrow.transform.localPosition = new Vector3(0, 0, 112);
				TutorialHintArrow.transform.localScale = new Vector3(2, 2, 0);
				TutorialHintArrow.transform.localEulerAngles = new Vector3(90, 0, 0);
			}
			LeanTween.cancel(TutorialHintArrow.gameObject);
			ChapterManager.TweenAlpha(TutorialHintArrow.transform.Find("HintArrow/HintArrow").gameObject, 0.2f, 1, 1, null);
		} else {
			if (TutorialHintArrow != null) {
				DestroyImmediate(TutorialHintArrow);
				TutorialHintArrow = null;
			}
		}
		IsShowHintArrow = (bool) state;
	}

	/// <summary>
	/// Only acts during a chapter. Reading BtnConfirm spawns the confirm button if it is missing,
	/// and the arrow is placed 55 units above it; false destroys the arrow.
	/// </summary>
	public void ShowConfirmHintArrow(bool state) {
		if (state) {
			if (ChapterManager.IsRunning) {
				if (TutorialHintArrow == null) {
					TutorialHintArrow = (GameObject) Instantiate(Resources.Load("Prefabs/TileObjects/Misc/Tutorial/HintArrowConfirm"));
					TutorialHintArrow.name = "HintArrow";
				}

				if (BtnConfirm != null) {
					TutorialHintArrow.transform.parent = transform;
					TutorialHintArrow.transform.position = BtnConfirm.transform.position;

					TutorialHintArrow.transform.localPosition = new Vector3(TutorialHintArrow.transform.localPosition.x,
						TutorialHintArrow.transform.localPosition.y, TutorialHintArrow.transform.localPosition.z + 55);
					TutorialHintArrow.transform.localScale = new Vector3(2, 2, 0);
					TutorialHintArrow.transform.localEulerAngles = new Vector3(90, 0, 0);
				}
			}

		} else {
			if (TutorialHintArrow != null) {
				DestroyImmediate(TutorialHintArrow);
				TutorialHintArrow = null;
			}
		}
	}

	/// <summary>
	/// Static and shared by all objects; only ShowBuildingHintArrow sets it. Each set notifies a
	/// running chapter.
	/// </summary>
	public static bool IsShowHintArrow {
		get {
			return _IsShowHintArrow;
		}
		private set {
			_IsShowHintArrow = value;
			if (ChapterManager.IsRunning && ChapterManager.Instance != null) {
				ChapterManager.Instance.SendMessage("OnHideHintArrow", SendMessageOptions.DontRequireReceiver);
			}
		}
	}

	private bool tmpBool;
	private Camera mainCamera;
	
	/// <summary>
	/// Set together with isInValidTile by ValidatePosition; UnSelect and BackToValidPosition can
	/// set it on its own.
	/// </summary>
	public bool isValidPosition;
	protected bool isJumpEffect;
	private float jumpEffectTime;

	private GameObject TutorialHintArrow;

	static bool _IsShowHintArrow;

	protected int getHitType;
	private int tempPoint;

	/// <summary>
	/// Returns fields to their initial values so the component can be initialised again. HUD
	/// references are nulled without being returned to the pool, so Destroy or the Remove methods
	/// must run first while they are still spawned.
	/// </summary>
	public virtual void ResetAllVariables() {		
		uId = string.Empty;
		markedFrameId = 0;
		rect.Clear();
		fitRect.Clear();
		isNew = false;
		shouldRecalculatePath = false;
		forcedRecalculatePath = false;
		isInValidTile = false;
		isButtonTouchCancelled = false;
		oldState = State.PLACED;
		uiObjectInfo.Clear();
		isShowingResourceEffect = false;
		isShowingBuildingDamageEffect = false;
		startBuildTime = null;
		startProcedureTime = null;
		shouldUpdate = true;
		shouldSave = true;
		isTouchingTile = false;
		hadBuilder = false;
		buildFinishTimeSeconds = -1;
		changedBuildingOnRecover = false;
		isHolding = false;
		isCampaignAsset = false;
		isPopupInfoOpen = false;
		popupInfoCapLabel = null;
		processString = string.Empty;
		isOpenPopupInfo = false;
		
		this.testName = string.Empty;
		this.isPlayingAnimation = false;

		// Written with the same XOR as the field initialiser, so level reads as 1 again.
		this.mLevel = 1 ^ BuildingReference.random;
		cancelConfirmBtns = null;
		hasMoved = false;
		isInConstruction = false;
		recoverHealthSpeed = 0.015f;
		healthBarFadeTime = 5f;
		isAnimateActive = false;
		isAnimateSelecting = false;
		isKill = false;
		strength = 0;
		currentDamage = 0;
		totalResourceToEmitPartical = 0;
		totalDamageToEmitPartical = 0;
		objectIndex = -1;
		lastAttackCircleTime = 0;
		isAlreadyCalculateHealthbarThisFrame = false;
		canProcedure = true;
		currentCapacity = 0;
		maxLootableCapacity = 0;
		lootableCapacity = 0;
		initCapacity = 0;
		infoBarTypes.Clear();
		buildTimeHUD = null;
		btnCancel = null;
		btnConfirm = null;
		nameLabel = null;
		levelLabel = null;
		buildProgress = null;
		healthProgress = null;
		stateTransform = null;
		tempTweenScale = null;
		recoverTimeSecond = 5f;
		isVisible = true;
		isValidPosition = false;
		objectManager = ObjectManager.Instance;
		currentColor = Manager.materialManager.GetCurrentColor();
		mainCamera = Director.Instance.currentScreen.screenCamera;

		// Invalidated in place rather than replaced, so the instances allocated in Awake remain.
		movingValidTile.BeInvalid();
		oldStartTile.BeInvalid();
	}
}

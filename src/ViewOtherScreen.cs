/*
 * Shows another player's base without editing it. Its static fields hold the viewed player's
 * identity, resources and clan, plus a snapshot of the local player's units and HUD for a war
 * fight; they are set through SetPlayerData and CacheDataForWarFight and persist across screens.
 * Init builds the scene graph in order: cameras, builders and training, UI, floor, pathfinder,
 * tile map, storage, object manager, floor face and music. InitAfterLoadPrefab runs after prefabs
 * load, fills storage and camps and moves the state to READY, the only state in which DoUpdate
 * does work. Builder and army-camp queries are forwarded to the two managers.
 */
using Boomlagoon.JSON;
using Games.Web;
using UnityEngine;

public class ViewOtherScreen : BaseScreen {
	/// <summary>
	/// Static, so values set before this screen is created survive until overwritten; Destroy
	/// resets only isScout.
	/// </summary>
	public static string playerId = string.Empty;
	public static string playerName;
	public static string clanId = string.Empty;
	public static string clanName = string.Empty;
	public static int clanSymbol = -1;
	public static int userGold = 0;
	public static int userWater = 0;
	public static int userDarkWater = 0;
	public static int userGem = 0;
	public static int userMaxGold = 0;
	public static int userMaxWater = 0;
	public static int userMaxDarkWater = 0;
	public static int playerLevel;
	public static int userLeagueLevel = 0;
	public static int userTrophy = 0;
	public static JSONObject playerData;
	public static JSONObject cachePlayerUnitForWarFight;
	public static JSONObject cachePlayerHUDForWarFight;
	public static bool hasUnit = false;
	public static bool returnHomeClicked = false;
	public static bool isScout = false;

	public static bool isEnemy = false;

	private FloorFace floorFace;
	private UIManager uiManager;

	public UnitTrainingManager unitTrainingManager;
	public ObjectManager objectManager;
	public GameMusicManager musicManager;
	private enum State {
		STATE_INVALID,
		STATE_TRANSITION_IN,
		STATE_READY,
		STATE_PAUSING,
		STATE_PAUSED,
		STATE_RESUMING,
		STATE_TRANSITION_OUT,
	}
	
	private enum EventId {
		NIL,
	}

	/// <summary>
	/// Omitted clan arguments reset the clan fields to empty and -1, so a clanless player never
	/// inherits the previous player's clan.
	/// </summary>
	public static void SetPlayerData(string aPlayerName, string aClanId = "", string aClanName = "", int aClanSymbol = -1)
	{
		playerName = aPlayerName;
		clanId = aClanId;
		clanName = aClanName;
		clanSymbol = aClanSymbol;
	}

	/// <summary>
	/// Snapshots the current units and HUD into the static caches before the viewed base replaces
	/// them.
	/// </summary>
	public static void CacheDataForWarFight()
	{
		cachePlayerUnitForWarFight = UnitTrainingManager.Save();
		hasUnit = UnitTrainingManager.HasUnit();
		cachePlayerHUDForWarFight = HUDUser.Instance.Save();
	}

	/// <summary>
	/// Returns false whenever the viewed clan id is empty, even if the local player also has no
	/// clan.
	/// </summary>
	public static bool IsSameClan()
	{
		return (clanId != string.Empty && clanId == AccountManager.clanId);
	}
	
	/// <summary>
	/// Expects inputs[0] to be a bool scout flag; any other value makes the cast throw. Clears
	/// shared storages and sets the viewing flag, which Destroy clears.
	/// </summary>
	public override void Init(params object[] inputs) {
        gameObject.AddComponent<UIPanel>();
		BaseStorage.storages.Clear();
        Global.isViewingOther = true;
		isScout = (bool) inputs[0];
		UIShop.showingDarkWaterResource = false;
		Director.Instance.shouldCheckForReload = true;
		double timeStart = Network.time;

		base.Init (inputs);
		SetState ((int)State.STATE_INVALID);
		
		child= (GameObject)Instantiate(Resources.Load(commonPrefabPath + "Misc/MainCamera"));
        child.name = "MainCamera";
		child.transform.parent = thisTransform;
		screenCamera = child.GetComponent<Camera>();
		
		//Load Builders
		child = new GameObject();
		child.name = "Builders";
		builderManager = child.AddComponent<BuilderManager>();
		builderManager.Init();
		
		unitTrainingManager = child.AddComponent<UnitTrainingManager>();

		child.transform.parent = thisTransform;
		
		child = MyPoolManager.Spawn("GameScreenUI").gameObject;
		child.name = "GameScreenUI";
		child.transform.parent = thisTransform;
		uiManager = child.GetComponent<UIManager>();
		uiManager.InitViewOtherPlayer();
		
		child = (GameObject)Instantiate(Resources.Load(commonPrefabPath + "Misc/GameCamera"));
        child.name = "GameCamera";
        child.transform.parent = thisTransform;
        gameCamera = child.GetComponent<GameCamera>();
		
        HUDRoot HUDRoot = uiManager.transform.Find("HUDTextCamera/Anchor/HUDRoot").GetComponent<HUDRoot>();
		HUDRoot.Init();
		gameCamera.Init(HUDRoot, thisTransform.Find("MainCamera").gameObject.GetComponent<Camera>(), -512.5f, 512.5f, -384.5f, 384.5f, 100, 384.5f);
		
		// Scouting uses the LEVEL5 floor background, plain viewing LEVEL4.
		if (isScout) {
			Global.floorType = Floor.BG_Type.LEVEL5;	
		} else {
			Global.floorType = Floor.BG_Type.LEVEL4;
		}
		
		// The floor is initialised and given its touch camera before the pathfinder and object
		// manager receive it.
		floor = new GameObject("Floor", typeof(Floor)).GetComponent<Floor>();
		floor.transform.parent = thisTransform;
		floor.Init(false);
		floor.cameraUseToDetectTouch = thisTransform.Find("MainCamera").gameObject.GetComponent<Camera>();
		floor.SetProperties();
		
		
		pathFinder = gameObject.AddComponent<DijkstraFinder>();
		pathFinder.Init(floor);
		pathFinder.InitFloorMapWall();
		
		TileMap.GameInit(81, 81, floor);
		
		
		child = new GameObject();
		child.name = "BaseStorage";
		baseStorage = child.AddComponent<BaseStorage>();
		child.transform.parent = thisTransform;

        // The object manager is linked to the floor and builders, and its objects are written into
        // the pathfinder's maps before BeforeSearch runs on them.
        objectManager = new GameObject("ObjectManager", typeof(ObjectManager)).GetComponent<ObjectManager>();
		objectManager.transform.parent = thisTransform;
		child = new GameObject ("BorderTilesHolder");
		child.transform.parent = objectManager.transform;
		child.transform.localPosition = Vector3.zero;
		objectManager.Init(floor);
		floor.SetObjectManager(objectManager);
		
		builderManager.SetObjectManager(objectManager);
		objectManager.AddObjectToFloorMap(pathFinder.GetBaseMap(), pathFinder.floorMapWithWall);
		pathFinder.BeforeSearch();

		child= (GameObject)Instantiate(Resources.Load(commonPrefabPath + "Misc/FloorFace"));
        child.name = "FloorFace";
        child.transform.parent = thisTransform;
        floorFace = child.GetComponent<FloorFace>();
		floorFace.cameraUseToDetectTouch = thisTransform.Find("MainCamera").gameObject.GetComponent<Camera>();
		floorFace.Init(floor);
		
		child = new GameObject();
		child.name = "GameMusicManager";
		musicManager = child.AddComponent<GameMusicManager>();
		child.transform.parent = thisTransform;

		Debug.Log("viewOtherScreen load in " + (Network.time - timeStart));
		// Clouds are hidden 1 s after setup, and the view-other UI panel is enabled.
		Invoke("HideClouds", 1.0f);
        NGUITools.SetActive(thisTransform.Find("GameScreenUI/Camera/Anchor/Panel/ViewOtherMainUI").gameObject, true);
		returnHomeClicked = false;
	}

	/// <summary>
	/// Storage capacities are updated for all three resource types before DisplayUserInfo shows
	/// them. Turning the state to READY last keeps DoUpdate idle until everything is in place.
	/// </summary>
	public override void InitAfterLoadPrefab() {
		baseStorage.UpdateStorageCapacity(TileObject.Type.GOLD_STORAGE);
        baseStorage.UpdateStorageCapacity(TileObject.Type.ELIXIR_STORAGE);
        baseStorage.UpdateStorageCapacity(TileObject.Type.DARK_ELIXIR_STORAGE);
		uiManager.DisplayUserInfo();
		
		unitTrainingManager.LoadUnitToCamp();
		
		Global.isScreenLoaded = true;
		Global.loadPrefabInBackground = false;
        TouchController.Instance.Destroy();
        //Reset the delay between load images so that it would speed up to the maximum CPU cap
        Global.delayBetweenInitPrefab = 0f;

		SetState((int)State.STATE_READY);
	}
	
	private void LoadUnitToCamp() {
		unitTrainingManager.LoadUnitToCamp();
		TouchController.Instance.Destroy();
	}

	private void HideClouds() {
		uiManager.HideClouds();
	}
	
	public override void DoUpdate(float elapsedSeconds, UniTouch[] touches, int numTouches) {
        switch (state) {
		case (int)State.STATE_INVALID:
			break;
		case (int)State.STATE_TRANSITION_IN:
			
			break;
		case (int)State.STATE_READY:
			// Frame counter wraps at 128: 127 becomes 0.
			Global.frameId = (Global.frameId + 1) % 128;
            
            UniTouch passToGameCameraTouch = null;
			floorFace.DoUpdate(elapsedSeconds, touches, numTouches, true);
            // ObjectManager may consume touches and pass one to the camera. The passed touch is
            // added back for the camera; the floor handles touches only when none was passed.
            numTouches = objectManager.DoUpdate(elapsedSeconds, touches, numTouches, true, ref passToGameCameraTouch);
            numTouches = UniTouch.AddTouch(touches, numTouches, passToGameCameraTouch);
            gameCamera.DoUpdate(elapsedSeconds, touches, numTouches);
			builderManager.DoUpdate();

			unitTrainingManager.DoUpdate();
			if (passToGameCameraTouch == null) {
				floor.DoUpdate(elapsedSeconds, touches, numTouches, true);
			}
			break;
		case (int)State.STATE_PAUSING:
			break;
		case (int)State.STATE_PAUSED:
			break;
		case (int)State.STATE_RESUMING:
			break;
		case (int)State.STATE_TRANSITION_OUT:
			break;
		}
	}
	
	public override void DoFixedUpdate(float elapsedSeconds, UniTouch[] touches, int numTouches) {
		switch (state) {
		case (int)State.STATE_INVALID:
			break;
		case (int)State.STATE_TRANSITION_IN:
			break;
		case (int)State.STATE_READY:
			break;
		case (int)State.STATE_PAUSING:
			break;
		case (int)State.STATE_PAUSED:
			break;
		case (int)State.STATE_RESUMING:
			break;
		case (int)State.STATE_TRANSITION_OUT:
			break;
		}
	}
	
	/// <summary>
	/// No action is handled; every event reports success.
	/// </summary>
	public override bool HandleEvent(int action, params object[] inputs) {
		switch (action) {
		}
		return true;
	}
	
	/// <summary>
	/// Only stores the state; no state has entry behaviour.
	/// </summary>
	public void SetState(int inputState) {
		state = inputState;
		switch (state) {
		case (int)State.STATE_INVALID:
			break;
		case (int)State.STATE_TRANSITION_IN:
			
			break;
		case (int)State.STATE_READY:
			break;
		case (int)State.STATE_PAUSING:
			break;
		case (int)State.STATE_PAUSED:
			break;
		case (int)State.STATE_RESUMING:
			break;
		case (int)State.STATE_TRANSITION_OUT:
			break;
		}
	}
	
	/// <summary>
	/// Tears down the managers and the HUD root, destroys HUDUser only if it exists, and clears the
	/// viewing and scout flags set in Init.
	/// </summary>
	public override void Destroy() {
		uiManager.Destroy();
		
        builderManager.Destroy();
		floor.Reset();
		objectManager.Destroy();
		gameCamera.hudRoot.Reset();
        if (HUDUser.Instance != null) {
            HUDUser.Instance.Destroy();
        }
		Global.isViewingOther = false;
		isScout = false;
	}
	
	public override void RegisterHeroAltar(TileObject altar) {
		builderManager.AddHeroAltar(altar);
	}

    public override TileObject GetMostFinishBuilding() {
        return builderManager.GetMostFinishBuilding();
    }

	public override int NumFreeBuilder() {
        return builderManager.NumFreeBuilder();
    }

    public override int MaxBuilder() {
        return builderManager.MaxBuilder();
    }

    public override bool IsFreeBuilder() {
		return builderManager.IsFreeBuilder();
	}
    
    /// <summary>
    /// A finished move is reported to both managers, since either may own the moved object.
    /// </summary>
    public override void ItemFinishMoving(GameObject gameObj) {
        builderManager.ItemFinishMoving(gameObj);
        unitTrainingManager.ItemFinishMoving(gameObj);
    }
    
    public override void RegisterArmyCamp(TileObject armyCamp)
    {
        unitTrainingManager.AddArmyCamp(armyCamp);
    }

    public override int FreeArmyCampSpace()
    {
        return unitTrainingManager.FreeSpace();
    }

    public override int TotalArmyCampSpace()
    {
        return unitTrainingManager.TotalCapacity();
    }

    public override int OcuppiedArmyCampSpace()
    {
        return unitTrainingManager.CurrentOcuppiedCapacity();
    }

    public override void AddTroop(int unitType, int addIndex, Vector3 initPos, Vector3 addPos, bool isReload, bool isNewUnit = false) {
        unitTrainingManager.AddTroop(unitType, addIndex, initPos, addPos, isReload, isNewUnit);
    }

	public override void AddSpell(int spellType)
	{
		unitTrainingManager.AddSpell(spellType);
	}
		
	public override int CurrentNumSpell() 
	{
		return unitTrainingManager.CurrentNumSpell();
	}

	public override void Pause() {
	}
	
	public override void Save() {
		
	}

	public override void Load() {
	}
}

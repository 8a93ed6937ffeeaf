/*
 * Builds and runs the home village screen in stages driven by an int state. Init schedules
 * STATE_TRANSITION_IN, which creates the main camera and UI and then schedules STATE_PRELOAD.
 * PRELOAD creates the game camera, floor, path finder, tile map, managers and object manager.
 * InitAfterLoadPrefab then wires the object manager into the floor, path finder and builders, and
 * sets STATE_READY. In READY, DoUpdate passes touches through the floor face, the wall editor,
 * objects, camera and floor. Most of the remaining overrides forward to the builder or unit
 * training manager, and Destroy tears everything down.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Boomlagoon.JSON;

public class GameScreen : BaseScreen
{

 	/// <summary>
 	/// Values are stored in the inherited int `state`. Only TRANSITION_IN and PRELOAD do work in
 	/// SetState, and only READY does work in DoUpdate.
 	/// </summary>
 	enum State
	{
		STATE_INVALID,
		STATE_TRANSITION_IN,
		STATE_PRELOAD,
		STATE_READY,
		STATE_PAUSING,
		STATE_PAUSED,
		STATE_RESUMING,
		STATE_TRANSITION_OUT
	};

	/// <summary>
	/// NIL is the only value; HandleEvent does not look at the action.
	/// </summary>
	enum EventId
	{
		NIL
	};

	/// <summary>
	/// These managers are created in PRELOAD, so they are null until that state has run.
	/// </summary>
	FloorFace floorFace;
    UIManager uiManager;
    BarrackManager barrackManager;

    public UnitTrainingManager unitTrainingManager;
	public ObjectManager objectManager;
    public GameMusicManager musicManager;

    private ChapterManager chapterManager;

    /// <summary>
    /// Init sets this to false and StartFadeInGameScreen sets it to true.
    /// </summary>
    public bool fadedIn;
    
    private static bool isInitData = false;
    /// <summary>
    /// Set in TRANSITION_IN when the war map should open right away and the account is in a clan.
    /// While it is true, InitAfterLoadPrefab does not start the fade-in. Destroy clears it.
    /// </summary>
    public static bool shouldWaitForWarMapOpen = false;

	/// <summary>
	/// t1 marks the start of loading and is used in the load-time log in InitAfterLoadPrefab.
	/// </summary>
	double t = Network.time;
	double t1 = Network.time;
	/// <summary>
	/// A pending defense notice. PRELOAD shows it once if it is non-empty and no chapter is
	/// running, then sets it to null so the next entry does not show it again.
	/// </summary>
	public static JSONArray defenseObject = null;

	public GameScreen(){}

    /// <summary>
    /// Clears war, scout and dark-water shop flags left by other screens. TRANSITION_IN is started
    /// through a coroutine so SetState runs on a later frame, not inside Init.
    /// </summary>
    public override void Init(params object[] inputs )
	{
        base.Init(inputs);
        Director.Instance.shouldCheckForReload = false;

        fadedIn = false;

        UIShop.showingDarkWaterResource = false;
        FightScreen.isWar = false;
        ViewOtherScreen.isScout = false;
		
        StartCoroutine(SetStateCoroutine((int)State.STATE_TRANSITION_IN, 0.01f));

        // Unloads the campaign UI atlas, which this screen does not use.
        AtlasManager.Instance.UnloadUICampaign();
    }

    /// <summary>
    /// Only READY handles input. The order matters: the wall editor may hand back one unhandled
    /// touch in touchLeft, objectManager may set it through ref and returns the reduced touch
    /// count, and the camera sees only that reduced count.
    /// </summary>
    public override void DoUpdate(float elapsedSeconds, UniTouch[] touches, int numTouches)
	{
        switch (state)
        {
            case (int)State.STATE_INVALID:
                break;
            case (int)State.STATE_TRANSITION_IN:
                break;
            case (int)State.STATE_READY:
			{
                // Wraps at 128, so the frame id runs 0 to 127 and 127 becomes 0.
                Global.frameId = (Global.frameId + 1) % 128;
                UniTouch touchLeft = null;

			    floorFace.DoUpdate(elapsedSeconds, touches, numTouches, true);
                if (EditingWallManager.Instance != null)
					touchLeft = EditingWallManager.Instance.DoUpdate(elapsedSeconds, touches, numTouches, true);

                // Touches used by objects are removed from the count, so the camera and floor do
                // not handle them a second time.
                numTouches = objectManager.DoUpdate(elapsedSeconds, touches, numTouches, true, ref touchLeft);
				gameCamera.DoUpdate(elapsedSeconds, touches, numTouches);
                builderManager.DoUpdate();
                unitTrainingManager.DoUpdate();
                // The floor only gets touches when no object or wall editor left one over.
                if(touchLeft == null)
                    floor.DoUpdate(elapsedSeconds, touches, numTouches, true);

                // Fill the touches list if there are touches left
                numTouches = UniTouch.AddTouch(touches, numTouches, touchLeft);
            }
            break;

            case (int)State.STATE_PRELOAD:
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
    /// No state does work in the fixed update.
    /// </summary>
    public override void DoFixedUpdate(float elapsedSeconds, UniTouch[] touches, int numTouches)
	{
        switch (state)
        {
            case (int)State.STATE_INVALID:
                break;
            case (int)State.STATE_TRANSITION_IN:
                break;
            case (int)State.STATE_READY:
                break;
            case (int)State.STATE_PRELOAD:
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
    /// Returns true whatever the action.
    /// </summary>
    public override bool HandleEvent(int action, params object[] inputs)
	{
        return true;
    }

	/// <summary>
	/// Waits delaySeconds, then applies the state. Init and TRANSITION_IN use it to chain states
	/// with a 0.01 s gap.
	/// </summary>
	public IEnumerator SetStateCoroutine(int inputState, float delaySeconds)
	{
		yield return new WaitForSeconds(delaySeconds);
		SetState(inputState);
	}

	/// <summary>
	/// The state is assigned before the switch, so DoUpdate sees the new value at once. PRELOAD
	/// does not schedule READY; InitAfterLoadPrefab sets it.
	/// </summary>
	public override void SetState(int inputState)
	{
		state = inputState;
		switch (state)
		{
			case (int)State.STATE_TRANSITION_IN:
			{
					// Resets both timing marks at the start of loading.
					t = Network.time;
					t1 = Network.time;

                //townhall capacity
					HUDUser.Instance.SetMaxGoldCapacity(ObjectManager.townHallCapacity);
                    // Gold and water limits both come from the town hall capacity and dark water
                    // starts at 0. InitAfterLoadPrefab recomputes the storage capacities per type
                    // later.
                    HUDUser.Instance.SetMaxWaterCapacity(ObjectManager.townHallCapacity);
                    HUDUser.Instance.SetMaxDarkWaterCapacity(0);
					t = Network.time;

                // Both lists are static, so they are cleared here to drop barracks and storages
                // left from a previous entry before new ones register.
                UnitTrainingManager.listBarracks.Clear();
				BaseStorage.storages.Clear();

					t = Network.time;
                // The name "MainCamera" matters because PRELOAD looks this camera up with
                // thisTransform.Find.
                child = (GameObject)Instantiate(Resources.Load(commonPrefabPath + "Misc/MainCamera"));
				child.name = "MainCamera";
				child.transform.parent = thisTransform;
                screenCamera = child.GetComponent<Camera>();
					t = Network.time;

                // Tablets get the tablet UI prefab from the pool and other devices get the phone
                // prefab. Both are renamed to GameScreenUI.
                if (Global.isTablet)
					child = MyPoolManager.Spawn("GameScreenUI").gameObject;
				else
					child = MyPoolManager.Spawn("GameScreenUIPhone").gameObject;
				child.name = "GameScreenUI";
                uiManager = child.GetComponent<UIManager>();
				child.transform.parent = thisTransform;
				
				// Computed before uiManager.Init runs.
				shouldWaitForWarMapOpen = UIManager.shouldOpenWarMapImmediately && AccountManager.IsInClan();
				
				uiManager.Init();
				
				// Moves on to PRELOAD after a short delay.
				StartCoroutine(SetStateCoroutine((int)State.STATE_PRELOAD, 0.01f));
				break;
			}
			
			case (int)State.STATE_PRELOAD:
			{
					t = Network.time;

					ShadowManager.Instance.Init();

                child = (GameObject)Instantiate(Resources.Load(commonPrefabPath + "Misc/GameCamera"));
				child.name = "GameCamera";
				child.transform.parent = thisTransform;
				gameCamera = child.GetComponent<GameCamera>();

                // The HUD root is found by a path inside the UI prefab, so TRANSITION_IN must have
                // created uiManager first.
                HUDRoot hudRoot = uiManager.transform.Find("HUDTextCamera/Anchor/HUDRoot").GetComponent<HUDRoot>();
                hudRoot.Init();

                // The screenshot camera sits 500 units up and is turned 90 degrees about x so it
                // looks straight down. Its Camera is the last argument of gameCamera.Init.
                child = (GameObject)Instantiate(Resources.Load(commonPrefabPath + "Misc/ScreenShotCamera"));
                child.name = "ScreenShotCamera";
                child.transform.parent = thisTransform;
                child.transform.localPosition = new Vector3(0, 500, 0);
                child.transform.rotation = Quaternion.Euler(90, 0, 0);

				// The game camera gets the HUD root, the main camera, fixed numeric limits and the
				// screenshot camera.
				gameCamera.Init(hudRoot, thisTransform.Find("MainCamera").gameObject.GetComponent<Camera>(), 
                                -512.5f, 512.5f, -384.5f, 384.5f, 100, 384.5f,
                                child.gameObject.GetComponent<Camera>());
                
					child = new GameObject();
					child.name = "Builders";
                // The builder manager and the unit training manager share the one "Builders"
                // object.
                builderManager = child.AddComponent<BuilderManager>();
                builderManager.Init();
                unitTrainingManager = child.AddComponent<UnitTrainingManager>();
					child.transform.parent = thisTransform;

				// The global floor type is set to the same value that the floor is initialised
				// with.
				Global.floorType = Floor.BG_Type.LEVEL4;
                floor = (new GameObject("Floor", typeof(Floor))).GetComponent<Floor>();
                floor.transform.parent = thisTransform;
				floor.Init(false, Floor.BG_Type.LEVEL4);
                // The floor detects touches through MainCamera, not the game camera.
                floor.cameraUseToDetectTouch = thisTransform.Find("MainCamera").gameObject.GetComponent<Camera>();
                floor.SetProperties();

                    // These components go on this screen's own GameObject. The path finder is
                    // built from the floor first and then gets its wall map.
                    barrackManager = gameObject.AddComponent<BarrackManager>();                    
                    pathFinder = gameObject.AddComponent<DijkstraFinder>();
					pathFinder.Init(floor);
                    pathFinder.InitFloorMapWall();
					
					// Sets up a 40 by 40 tile map over the floor.
					TileMap.GameInit(40, 40, floor);
					
					child = new GameObject();
					child.name = "BaseStorage";
					baseStorage = child.AddComponent<BaseStorage>();
					child.transform.parent = thisTransform;

                child = (GameObject)Instantiate(Resources.Load(commonPrefabPath + "Misc/FloorFace"));
				child.name = "FloorFace";
				child.transform.parent = thisTransform;
                floorFace = child.GetComponent<FloorFace>();
                floorFace.cameraUseToDetectTouch = thisTransform.Find("MainCamera").gameObject.GetComponent<Camera>();
				floorFace.Init(floor);
				
					child = new GameObject();
					child.name = "CampaignManager";
					campaignManager = child.AddComponent<CampaignManager>();
					child.transform.parent = thisTransform;
				
                   	AudioManager.Instance.SetMusic();
				
					// Starts repeated saving, which Destroy stops.
					Manager.gameData.RepeatSave();
					SFSConnector.Self.CheckConnection();
				
					child = new GameObject();
					child.name = "GameMusicManager";
                    musicManager = child.AddComponent<GameMusicManager>();
					child.transform.parent = thisTransform;

                // Shows the pending defense notice once and clears it.
                if (defenseObject != null && defenseObject.Length > 0 && !ChapterManager.IsRunning)
				{
                    UIManager.Instance.OpenPopupDefenseNotice(defenseObject);
                    defenseObject = null;
				}

                // barrackManager is initialised before the object manager exists.
                barrackManager.Init();
                objectManager = (new GameObject("ObjectManager", typeof(ObjectManager))).GetComponent<ObjectManager>();
                objectManager.transform.parent = thisTransform;
				// The object manager's object also gets a UIPanel.
				objectManager.gameObject.AddComponent<UIPanel>();

                // The border tiles holder sits at the object manager's origin and is created
                // before objectManager.Init runs.
                child = new GameObject("BorderTilesHolder");
                child.transform.parent = objectManager.transform;
                child.transform.localPosition = Vector3.zero;

                objectManager.Init(floor);

                // Shows the clan-info loading text on the loading dim.
                Director.Instance.screenDim.UpdateLoadingText(Localization.instance.Get("LoadingBarText_loadingClanInfo"));
				
				break;
			}
			
			// State 3
			case (int)State.STATE_READY:
			{
				break;
			}

			// State 4
			case (int)State.STATE_PAUSING:
			{
				break;
			}

			// State 5
			case (int)State.STATE_PAUSED:
			{
				break;
			}

			// State 6
			case (int)State.STATE_RESUMING:
			{
				break;
			}

			// State 7
			case (int)State.STATE_TRANSITION_OUT:
			{
				break;
			}
		}
	}

    /// <summary>
    /// Sets the camera to its MaxZ size and starts the clouds or fade sequence in
    /// FinishAnimationCallback.
    /// </summary>
    public void StartFadeInGameScreen()
    {
        fadedIn = true;
		
        gameCamera.ForceChangeCameraSize(gameCamera.MaxZ);
        StartCoroutine(FinishAnimationCallback());    
    }

    /// <summary>
    /// Mean preload if finnised and things just executed once
    /// </summary>
    public override void InitAfterLoadPrefab()
    {
        // Needs the objects from PRELOAD. The object manager is linked to the floor, and placed
        // objects are written into the path finder's base and wall maps before BeforeSearch
        // prepares searching.
        floor.SetObjectManager(objectManager);
        objectManager.AddObjectToFloorMap(pathFinder.GetBaseMap(), pathFinder.floorMapWithWall);
        pathFinder.BeforeSearch();

        builderManager.SetObjectManager(objectManager);

            child = new GameObject();
            child.name = "ObstacleManager";
            // The obstacle manager is created here, after the objects, not in PRELOAD.
            obstacleManager = child.AddComponent<ObstacleManager>();
            child.transform.parent = thisTransform;
            obstacleManager.Init();

			t = Network.time;
        // Units are loaded into camps only once the camp objects exist.
        unitTrainingManager.LoadUnitToCamp();
        barrackManager.SubStart();

        // Recomputes capacity for each of the three storage types.
        baseStorage.UpdateStorageCapacity(TileObject.Type.GOLD_STORAGE);
        baseStorage.UpdateStorageCapacity(TileObject.Type.ELIXIR_STORAGE);
        baseStorage.UpdateStorageCapacity(TileObject.Type.DARK_ELIXIR_STORAGE);
		
        uiManager.DisplayUserInfo();

        chapterManager = thisTransform.GetComponentInChildren<ChapterManager>();
        if (chapterManager != null)
        {
            chapterManager.Init();
        }

        // For each resource, the storages show a status when the HUD reports it full and hide it
        // otherwise.
        if (HUDUser.Instance.IsMaxResource(HUDUser.UseResource.GOLD))
        {
            BaseStorage.ShowStoragesStatus(TileObject.Type.GOLD_STORAGE);
        }
        else
        {
            BaseStorage.HideStoragesStatus(TileObject.Type.GOLD_STORAGE);
        }
        if (HUDUser.Instance.IsMaxResource(HUDUser.UseResource.WATER))
        {
            BaseStorage.ShowStoragesStatus(TileObject.Type.ELIXIR_STORAGE);
        }
        else
        {
            BaseStorage.HideStoragesStatus(TileObject.Type.ELIXIR_STORAGE);
        }
        if (HUDUser.Instance.IsMaxResource(HUDUser.UseResource.DARK_WATER))
        {
            BaseStorage.ShowStoragesStatus(TileObject.Type.DARK_ELIXIR_STORAGE);
        }
        else
        {
            BaseStorage.HideStoragesStatus(TileObject.Type.DARK_ELIXIR_STORAGE);
        }	

        BaseResourceBuilding.CheckCollectResourceButton();

        floor.PreSortEmptyList();

        // The achievements popup is parented under the popup root, its Init runs once, and the
        // object is then destroyed.
        Transform popupAchivements = MyPoolManager.Spawn("PopupAchievements");
        NGUITools.AddChildNoInstantiate(UIPopup.Instance.popupParent, popupAchivements.gameObject, false);
        popupAchivements.GetComponent<UIAchievements>().Init();
        Destroy(popupAchivements.gameObject);

        Global.isScreenLoaded = true;

        UIManager.Instance.LoginGameService();
        Global.loadPrefabInBackground = false;
        Global.backFromFight = false;

        // Saves fully when the account has no fixed UID or when a full save is forced.
        if (!AccountManager.isFixedUID || ObjectManager.forceSaveFull)
        {
            Manager.gameData.Save();
        }

        Global.delayBetweenInitPrefab = 0f;

        // "English" maps to "en"; any other current language maps to "ar".
        MyHelpshift.Instance.SetLanguage(Localization.instance.currentLanguage == "English"? "en":"ar");

        // Logs the seconds since t1, taken at the start of TRANSITION_IN.
        Debug.Log("gameScreen load in "+(Network.time-t1) );

        // READY is set before the war layout and tutorial steps, so input is handled from the next
        // update.
        SetState((int)State.STATE_READY);
        // Creates the first war layout from the current village once, then clears the flag.
        if (HUDUser.Instance.shouldSaveFirstWarLayout)
        {
            UIManager.Instance.CreateLayoutFromCurrentVillage(HUDUser.Instance.warLayout, true);
            HUDUser.Instance.shouldSaveFirstWarLayout = false;
        }

        // Init tutorial 2
        if (TribeWarTutorial.isTutorialCompleted && !TribeWarInOutTutorial.isTutorial2Completed)
        {
            TribeWarInOutTutorial.Instance.Init();
        }

        // The fade-in starts here only when the war map is not awaited.
        if (shouldWaitForWarMapOpen == false)
        {
            shouldWaitForWarMapOpen = false;
            StartFadeInGameScreen();
        }
    }

    /// <summary>
    /// Not used when viewing another village. Acts only when the stored version differs from the
    /// server build number, or is null. It then raises the shop notice count to 1 only if it is 0
    /// or below, the build number matches the given string and the town hall level is at least 8.
    /// </summary>
    private void CalculateNewBuildingNumbers()
    {
        if (Global.isViewingOther == false)
        {
            if (ObjectManager.version == null || ObjectManager.version != ServerConfig.Instance.GetBuildNumber())
            {
                Debug.Log("%%%%%%%%%% " + TownHallLevelReference.GetTotalNewBuildingsNumAfterUpdateGame(HUDUser.Instance.GetTownHallLevel()));

                //call upgrade only when this account is brand new.
                if (UIShop.totalNewBuildingsNum <= 0 && ServerConfig.Instance.GetBuildNumber() == "2.6" && HUDUser.Instance.GetTownHallLevel() >= 8)
                {
                    UIShop.totalNewBuildingsNum = 1;
                    UIManager.Instance.DisplayShopNoticesNumber();
                }
            }
        }
    }

    /// <summary>
    /// Called by name through Invoke in FinishAnimationCallback, so renaming it breaks that call.
    /// </summary>
    void HideClouds()
    {
        uiManager.HideClouds();
    }

    /// <summary>
    /// Unsubscribes itself first so one callback from the screen dim causes only one fade. It then
    /// hides the loading panel and fades out over 0.5 s.
    /// </summary>
    void FadeOutToGameScreen(string data)
    {
        Director.Instance.screenDim.callbackEvent -= FadeOutToGameScreen;
        
        Director.Instance.screenDim.HideLoadingPanel();
        Director.Instance.screenDim.FadeOut(0.5f);
    }

    /// <summary>
    /// Removes FadeOutToGameScreen from the dim callback and fades out over 0.5 s.
    /// </summary>
    void FadeOutToGameScreenCallback()
    {
        Director.Instance.screenDim.callbackEvent -= FadeOutToGameScreen;
        
        Director.Instance.screenDim.FadeOut( 0.5f );
    }

    void UnloadSplashScreenTexture()
    {
        AtlasManager.Instance.UnloadSplashScreen();
    }

    /// <summary>
    /// Shows clan info when clanId is not empty and requests product info. On a first entry
    /// (previous screen NONE) it waits 2 s, hooks FadeOutToGameScreen, fades in the loading dim and
    /// invokes ImpulseCamera after 1 s. Otherwise it waits one frame and hides the clouds after 0.2
    /// s.
    /// </summary>
    IEnumerator FinishAnimationCallback()
    {
		if (AccountManager.clanId != string.Empty)
		{
			ObjectManager.Instance.clanCastle.ShowClanInfo(-1, false);
		}
			
		InAppBillingAndroid.RequestProductsInfo();
        if (Director.Instance.previousId == (int)Director.ScreenId.NONE)
        {
			yield return new WaitForSeconds( 2.0f );

            Director.Instance.screenDim.callbackEvent += FadeOutToGameScreen;
            Director.Instance.screenDim.UpdateFullLoadingCircle();
            Director.Instance.screenDim.FadeIn( 0.5f, false);
            
            Director.Instance.currentScreen.gameCamera.ForceChangeCameraSize(Director.Instance.currentScreen.gameCamera.MaxZ);
            Invoke("ImpulseCamera", 1);
        }
        else
        {
            yield return null;
            Invoke("HideClouds", 0.2f);
        }
    }

    /// <summary>
    /// Called by name through Invoke, and animates the game camera toward MidZ.
    /// </summary>
    void ImpulseCamera()
    {
        StartCoroutine(LoadingTransition.Instance.ImpulseCamera(Director.Instance.currentScreen.gameCamera.MidZ));
    }

    /// <summary>
    /// Waits 2 s, then asks the log manager to send its log.
    /// </summary>
    IEnumerator SendErrorLog()
    {
        yield return new WaitForSeconds(2.0f);
        Singleton<LogManager>.Instance.SendLog();
    }

    /// <summary>
    /// Each manager is null-checked because Destroy may run before PRELOAD has created it. It stops
    /// the repeated save started in PRELOAD and resets static state for the next screen.
    /// </summary>
    public override void Destroy()
    {
        if (UIObjectInfo.Instance != null) UIObjectInfo.Instance.currentObj = null;            

        if (Manager.gameData != null)
            Manager.gameData.StopRepeatSave();

        if (uiManager != null)
            uiManager.Destroy();

		if (unitTrainingManager != null)
        	unitTrainingManager.Destroy();

        if (builderManager != null)
            builderManager.Destroy();        

        if (floor != null)
            floor.Reset();

        if (EditVillageUI.Instance != null)
			EditVillageUI.Reset();

        // war manger
		shouldWaitForWarMapOpen = false;

        // Stop checking every frame for new inbox notification
        UIInbox.ResetStatic();

        if (objectManager != null)
        {
          	// The fight section is ended before the object manager is destroyed.
          	objectManager.EndFightSection();
          	objectManager.Destroy();       	
        }            

        //reset delegate
		if (gameCamera != null && gameCamera.hudRoot != null)
		{
			gameCamera.hudRoot.Reset();
		}

        // Resets static chapter and donate state so the next entry starts clean.
        ChapterManager.Reset();

        UITribeWarDonate.donateUnitType = 0;
    }

    /// <summary>
    /// override base.RegisterHeroAltar(TileObject altar)
    /// </summary>
    public override void RegisterHeroAltar(TileObject altar)
    {
        // Hero altars are tracked by the builder manager.
        builderManager.AddHeroAltar(altar);
    }

    /// <summary>
    /// override base.ItemToNewPlace(Tile oldTile, Tile newTile, int numTilesOneSideOccupied, TileObject tileObj)
    /// </summary>
    public override void ItemToNewPlace(Tile oldTile, Tile newTile, int numTilesOneSideOccupied, TileObject tileObject)
    {
        // Updates the path finder's floor maps when an object moves from oldTile to newTile.
        pathFinder.UpdateFloorMap(oldTile, newTile, numTilesOneSideOccupied, tileObject);
    }

    public override TileObject GetMostFinishBuilding()
    {
        return builderManager.GetMostFinishBuilding();
    }

    /// <summary>
    /// override base.NumFreeBuilder()
    /// </summary>
    public override int NumFreeBuilder()
    {
        return builderManager.NumFreeBuilder();
    }

    /// <summary>
    /// override base.MaxBuilder()
    /// </summary>
    public override int MaxBuilder()
    {
        return builderManager.MaxBuilder();
    }

    /// <summary>
    /// override base.IsFreeBuilder()
    /// </summary>
    public override bool IsFreeBuilder()
    {
        return builderManager.IsFreeBuilder();
    }

    public override void ItemFinishMoving(GameObject gameObj)
    {
        // Both the builder manager and the unit training manager are told that an item finished
        // moving.
        builderManager.ItemFinishMoving(gameObj);
        unitTrainingManager.ItemFinishMoving(gameObj);
    }

    public override void BuilderNewTarget(TileObject oldBuilding, TileObject newBuilding)
    {
        builderManager.BuilderNewTarget(oldBuilding, newBuilding);
    }

    public override void RegisterArmyCamp(TileObject armyCamp)
    {
        // Army camps are tracked by the unit training manager, which also gives the free, total
        // and occupied space below.
        unitTrainingManager.AddArmyCamp(armyCamp);
    }

    public override void UnregisterArmyCamp(TileObject armyCamp)
    {
        unitTrainingManager.RemoveArmyCamp(armyCamp);
    }

    public override void RegisterClanCastle(TileObject clan)
    {
        builderManager.AddClanCastle(clan);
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

    public override void AddTroop(int unitType, int addIndex, Vector3 initPos, Vector3 addPos, bool isReload,bool isNewUnit = false)
    {
        unitTrainingManager.AddTroop(unitType, addIndex, initPos, addPos, isReload,isNewUnit);
    }

    public override void AddTroopCoroutine(int unitType, Vector3 initPos, Vector3 addPos, bool isReload,bool isNewUnit = false)
    {
        unitTrainingManager.AddTroopCoroutine(unitType, initPos, addPos, isReload,isNewUnit);
    }

    /// <summary>
    /// override base.GetDonateUnit(int unitType, int unitLevel)
    /// </summary>
    public override void GetDonateUnit(int unitType, int unitLevel)
    {
        if (builderManager != null)
        {
            // The donated unit is placed at the world position of the Floor.GetTop() tile at
            // height 0. It is skipped while builderManager is still null.
            builderManager.AddUnitToClan(unitType, unitLevel, floor.TileToWorld(Floor.GetTop(), 0f));
        }
    }

    public override void AddSpell(int spellType)
    {
        unitTrainingManager.AddSpell(spellType);
    }

    public override int CurrentNumSpell()
    {
        return unitTrainingManager.CurrentNumSpell();
    }

    public override void DonateUnit(int unitType)
    {
        unitTrainingManager.DonateUnit(unitType);
    }

	/// <summary>
	/// Both managers receive the level-up so their units stay at the same level.
	/// </summary>
	public override void UnitLevelUp(int unitType, int unitLevel)
	{
		unitTrainingManager.UnitLevelUp(unitType, unitLevel);
		builderManager.UnitLevelUp(unitType, unitLevel);
	}

    /// <summary>
    /// Pause, Save and Load do nothing on this screen; saving goes through Manager.gameData.
    /// </summary>
    public override void Pause()
    {
    }

    public override void Save()
    {
    }   

    public override void Load()
    {
    }
}

/*
 * Runs one attack screen, whether a campaign battle, a war battle, a multiplayer battle or a
 * replay, from setup to the return home. Static setters (SetOpponent or SetReplayData) fill the
 * battle state before the screen exists. Init then builds cameras, UI, floor and managers,
 * InitAfterLoadPrefab finishes the map and path finder, and SetFightProperties, 1.5 seconds later,
 * lets DoUpdate run the battle. DoUpdate advances a speed-scaled clock, runs the preparation
 * countdown and ends the fight on timeout or when units run out, while ChangeTownObject turns
 * destroyed buildings into stars, damage percent and shield time. EventStopBattle shows the
 * result, SaveData sends it to the server, and EventGoToMain resets the static state and loads the
 * home base again.
 */
using UnityEngine;
using System.Collections;
using Boomlagoon.JSON;
using System;
using System.Collections.Generic;

public class FightScreen : BaseScreen
{
	/// <summary>
	/// Set when the fight phase begins, on the first troop drop or when the preparation countdown
	/// ends. Replays set it in Init, so DoUpdate never enters the preparation branch for them.
	/// </summary>
	public static bool isStartFight = false;
	/// <summary>
	/// Battle clock in seconds, scaled by BattleReplay.playSpeed. It is compared against
	/// preparationTime and totalFightTime, and other code reads it through GetPassTime.
	/// </summary>
	private static float passTime = 0;
	public static bool isNewReplay = true;
	/// <summary>
	/// A non-zero value makes EventGoToMain restart the game instead of loading the home base, and
	/// EventGoToMain sets it back to 0. ResetStaticVars does not touch it.
	/// </summary>
	public static int saveFightLoadErrorCode = 0;
	public static bool isReplay = false;
	public static bool isReplayReady = false;
	public static bool isReplayAttackLog = false;
	public static bool isHiddenTeslaShow = false;
	public static string opponentId = string.Empty;
	/// <summary>
	/// SetOpponent appends every opponent id, duplicates included, until ResetStaticVars clears the
	/// list. GetLoadedOpponents joins the ids into one string.
	/// </summary>
	public static List<string> loadedOpponents = new List<string>();
	public static string opponentClanId = string.Empty;
	public static int opponentClanSymbol = 0;
	public static int FLOOR_HEIGHT = 18;
	/// <summary>
	/// -1 outside a revenge match; the value is forwarded unchanged to the status and save calls.
	/// </summary>
	public static int revengeMatchIndex = -1;
	public static string revengeOpponentId = string.Empty;
	/// <summary>
	/// ResetStaticVars leaves this flag alone; EventGoToMain clears it together with
	/// revengeOpponentId.
	/// </summary>
	public static bool isRevenge = false;
	public static bool inTutorial = false;
	public static bool isTroopReleased = false;
	/// <summary>
	/// Stays true until the first troop is placed or the preparation countdown runs out.
	/// </summary>
	public static bool isPrepareTime = true;
	/// <summary>
	/// These backing fields hold the value XORed with UnitTrainingManager.random. Read and write
	/// them only through the properties below, so the mask is applied exactly once each way.
	/// </summary>
	private int mLootableGold;
	private int mLootableWater;
	private int mLootableDarkWater;
	private int mLootedGold;
	private int mLootedWater;
	private int mLootedDarkWater;

	private bool isUpdate = false;

	/// <summary>
	/// 3 * 60 = 180 seconds of fight for live battles. Init replaces it in replays with the
	/// recorded battle time plus 0.1 s.
	/// </summary>
	private float totalFightTime = 3 * 60;
	/// <summary>
	/// Countdown before the fight starts on its own; InitAfterLoadPrefab sets it to 3 for replays.
	/// </summary>
	private float preparationTime = 30;
	/// <summary>
	/// Delay in EventStopBattle before the result shows. ChangeTownObject raises it to 5 when the
	/// town hall falls as the last building; EventStopBattle drops it to 0 when there are no stars
	/// or no delay is asked.
	/// </summary>
	private float effectEndTime = 2;
	/// <summary>
	/// HoldFloor resets this at the start of each hold and updates it after each drop. Once it is
	/// false, the hold places no more units of that type.
	/// </summary>
	private bool unitInStock = true;

	/// <summary>
	/// The getter XORs the stored value with the same key again, which restores it because x ^ k ^
	/// k == x. For example, 100 with key 5 is stored as 97 and read back as 100. The key must stay
	/// the same between a write and a read.
	/// </summary>
	public int lootableGold
	{
		get
		{
			return mLootableGold ^ UnitTrainingManager.random;
		}
		set
		{
			mLootableGold = value ^ UnitTrainingManager.random;
		}
	}
	
	public int lootableWater
	{
		get
		{
			return mLootableWater ^ UnitTrainingManager.random;
		}
		set
		{
			mLootableWater = value ^ UnitTrainingManager.random;
		}
	}

	public int lootableDarkWater
	{
		get
		{
			return mLootableDarkWater ^ UnitTrainingManager.random;
		}
		set
		{
			mLootableDarkWater = value ^ UnitTrainingManager.random;
		}
	}

	public int lootedGold
	{
		get
		{
			return mLootedGold ^ UnitTrainingManager.random;
		}
		set
		{
			mLootedGold = value ^ UnitTrainingManager.random;
		}
	}

	public int lootedWater
	{
		get
		{
			return mLootedWater ^ UnitTrainingManager.random;
		}
		set
		{
			mLootedWater = value ^ UnitTrainingManager.random;
		}
	}

	public int lootedDarkWater
	{
		get
		{
			return mLootedDarkWater ^ UnitTrainingManager.random;
		}
		set
		{
			mLootedDarkWater = value ^ UnitTrainingManager.random;
		}
	}

	/// <summary>
	/// PreCalculateMaxTrophy fills both, and only for live non-campaign battles.
	/// </summary>
	public int winTrophy = 0;
	public int lostTrophy = 0;
	/// <summary>
	/// Set by SetOpponent. CalculateTrophy reads index 0 to 2 by star count and
	/// PreCalculateMaxTrophy reads 2 and 3, so a live battle needs at least four entries.
	/// </summary>
	private static int[] battleTrophies = null;

	private FloorFace floorFace;
	private SoldierManager soldierManager;
	private DefendUnitManager defendUnitManager;
	/// <summary>
	/// realtimeSinceStartup at the last clock update; the next DoUpdate adds the gap to passTime.
	/// </summary>
	private double markTime;

	private BattleReplay battleReplay = null;

	private FightUIManager uiManager = null;
	public FightUIManager FightUIManager
	{
		get { return uiManager; }
	}

	private ObjectManager objectManager = null;
	public ObjectManager ObjectManager
	{
		get { return objectManager; }
	}	

	public SoldierManager SoldierManager
	{
		get { return soldierManager; }
	}	

	/// <summary>
	/// Game data used to rebuild the home screen. SaveFightDataCallBack fills it, with the cached
	/// user in a campaign. If it is null or lacks "Objects", EventGoToMain loads the game data
	/// again.
	/// </summary>
	protected JSONObject backGameData;

	public static JSONObject playersData = null;

	public static JSONObject battleData = null;
	public static JSONObject replayBuildingData = null;
	public static byte[] replayEventData = null;

	public static JSONObject opponentData = null;
	public static string opponentName;
	public static int opponentLevel;
	public static string opponentClanName;

	public static bool isCampaign;
	public static bool isWar;
	public static bool isWarReplay;
	public static long warTimeId;

	/// <summary>
	/// Campaign loot handed over by SetOpponent. InitAfterLoadPrefab copies it into the instance
	/// lootable values.
	/// </summary>
	private static int mCampLootableGold = 0;
	private static int mCampLootableWater = 0;
	private static int mCampLootableDarkWater = 0;

	public static int campLootableGold
	{
		get
		{
			return mCampLootableGold ^ UnitTrainingManager.random;
		}
		set
		{
			mCampLootableGold = value ^ UnitTrainingManager.random;
		}
	}

	public static int campLootableWater
	{
		get
		{
			return mCampLootableWater ^ UnitTrainingManager.random;
		}
		set
		{
			mCampLootableWater = value ^ UnitTrainingManager.random;
		}
	}

	public static int campLootableDarkWater
	{
		get
		{
			return mCampLootableDarkWater ^ UnitTrainingManager.random;
		}
		set
		{
			mCampLootableDarkWater = value ^ UnitTrainingManager.random;
		}
	}

	public static int campType;

	/// <summary>
	/// In replays, Init sets these to the lootable amount plus the stored amount from
	/// playerReplayData.
	/// </summary>
	private static int mOpponentGold = 0;
	private static int mOpponentWater = 0;
	private static int mOpponentDarkWater = 0;

	public static int opponentGold
	{
		get
		{
			return mOpponentGold ^ UnitTrainingManager.random;
		}
		set
		{
			mOpponentGold = value ^ UnitTrainingManager.random;
		}
	}
	
	public static int opponentWater
	{
		get
		{
			return mOpponentWater ^ UnitTrainingManager.random;
		}
		set
		{
			mOpponentWater = value ^ UnitTrainingManager.random;
		}
	}

	public static int opponentDarkWater
	{
		get
		{
			return mOpponentDarkWater ^ UnitTrainingManager.random;
		}
		set
		{
			mOpponentDarkWater = value ^ UnitTrainingManager.random;
		}
	}



	/// <summary>
	/// War bonuses are only carried to the result screen, through SetWarBonusForResultScreen.
	/// </summary>
	private static int mWarBonusGold = 0;
	private static int mWarBonusWater = 0;
	private static int mWarBonusOil = 0;

	public static int warBonusGold
	{
		get
		{
			return mWarBonusGold ^ UnitTrainingManager.random;
		}
		set
		{
			mWarBonusGold = value ^ UnitTrainingManager.random;
		}
	}
	
	public static int warBonusWater
	{
		get
		{
			return mWarBonusWater ^ UnitTrainingManager.random;
		}
		set
		{
			mWarBonusWater = value ^ UnitTrainingManager.random;
		}
	}

	public static int warBonusOil
	{
		get
		{
			return mWarBonusOil ^ UnitTrainingManager.random;
		}
		set
		{
			mWarBonusOil = value ^ UnitTrainingManager.random;
		}
	}

	public static int numGamePlay = 0;
	/// <summary>
	/// Masked with BuildingReference.random, a different key from the resource values, so the
	/// matching property must be used.
	/// </summary>
	private int mNumStars;
	public int numStars
	{
		get
		{
			return mNumStars ^ BuildingReference.random;
		}
		set
		{
			mNumStars = value ^ BuildingReference.random;
		}
	}

	private int mPercentDamage;
	public int percentDamage
	{
		get
		{
			return mPercentDamage ^ BuildingReference.random;
		}
		set
		{
			mPercentDamage = value ^ BuildingReference.random;
		}
	}
	/// <summary>
	/// Set once the town hall falls. After that, the 50% damage star is granted only while stars
	/// are below 2 instead of below 1.
	/// </summary>
	private bool isTownHallDamage;
	public static bool showReplayPrepareTime;
	public static int attackerTrophy = 0;
	public static int defenderTrophy = 0;
	public static int goldDeductFromDefender = 0;
	public static int waterDeductFromDefender = 0;
	public static int darkWaterDeductFromDefender = 0;
	private int defenderTownHallLevel;
	/// <summary>
	/// Seconds added to the current server time to build the shield end date sent by
	/// SendBattleStatus and SaveAllFight. ChangeTownObject only ever raises it, to 28800, 43200 or
	/// 57600 (8, 12 or 16 hours) for 1, 2 or 3 stars.
	/// </summary>
	private int shieldTime;

	public static JSONObject playerReplayData;

	public override bool IsStopBattle ()
	{
		return isStopBattle;
	}
	
	public bool isBattleStarted { get; private set; }
	public bool isStopBattle = false;

	private ChapterManager chapterManager;

	private UIPopup uiPopup;

	public Transform topRightRoot;
	public Floor Floor
	{
		get { return floor; }
	}

	public static float GetPassTime ()
	{
		return passTime;
	}

	/// <summary>
	/// Lets only the first of BackToMain and SaveFightDataCallBack start EventGoToMain.
	/// </summary>
	private bool calledGoToMain = false;

	/// <summary>
	/// ChangeTownObject keeps the total and remaining building counts. TownDamagePercentage uses
	/// both, and the touch handlers refuse drops once currentObjects reaches 0.
	/// </summary>
	private float totalObjects = 0;
	private float currentObjects = 0;

	/// <summary>
	/// Set after the preparation music starts in Init, so a later Init skips restarting it;
	/// EventGoToMain clears it.
	/// </summary>
	private static bool isNextBattle = false;

	/// <summary>
	/// DoUpdate reads the stored pause length on its next clock update and then resets it to 0.
	/// </summary>
	public override void SetTimePaused (float appTimePaused)
	{
		recentTimePaused = appTimePaused;
	}

	/// <summary>
	/// Init picks this from the town hall level gap, and InitAfterLoadPrefab passes it to
	/// CloneToFloorMap.
	/// </summary>
	private float multiplier = 1f;

	/// <summary>
	/// Zeroes the stars, damage and looted values through the properties, so the backing fields
	/// hold the masked form of 0.
	/// </summary>
	public override void Awake()
	{
		base.Awake();

		numStars = 0;
		percentDamage = 0;		
		lootedGold = 0;
		lootedWater = 0;
		lootedDarkWater = 0;
	}

	public static void SetWarBonusForResultScreen (int gold, int water, int oil)
	{
		warBonusGold = gold;
		warBonusWater = water;
		warBonusOil = oil;		
	}

	/// <summary>
	/// Call before the fight screen loads. Resets per-battle static state (replay flag, play speed,
	/// clock, pause, save flag, clan castle, server requests, battle events) and stores the
	/// opponent, trophies, resources and optional clan units. attackerTrophy is read from HUDUser
	/// here rather than passed in.
	/// </summary>
	public static void SetOpponent (JSONObject defenderData, string aOpponentId, string aOpponentName,
	                                int aOpponentLevel, string aOpponentClanId, string aOpponentClanName, int aOpponentClanSymbol, 
	                                int aOpponentTrophy, int aOpponentGold = 0, int aOpponentWater = 0, int aOpponentDarkWater = 0,
	                                bool aIsCampaign = false, int aCampGold = 0, int aCampWater = 0, int aCampDarkWater = 0, int aCampType = 1, 
	                                JSONObject clanUnits = null, int[] aBattleTrophies = null, string aBattleId = null, bool aIsWar = false)
	{
		isCampaign = aIsCampaign;
		isWar = aIsWar;
		isReplay = false;
		BattleReplay.playSpeed = 1;
		passTime = 0;
		recentTimePaused = 0f;

		opponentData = defenderData;
		opponentId = aOpponentId;

		// The revenge id is copied only when isRevenge was already set before this call.
		if (isRevenge) 
		{
			revengeOpponentId = opponentId;
		}

		battleTrophies = aBattleTrophies;
		opponentLevel = aOpponentLevel;
		opponentName = aOpponentName;
		opponentClanId = aOpponentClanId;
		opponentClanName = aOpponentClanName;
		opponentClanSymbol = aOpponentClanSymbol;
		
		defenderTrophy = aOpponentTrophy;
		attackerTrophy = HUDUser.Instance.GetTrophies();
		
		campLootableGold = aCampGold;
		campLootableWater = aCampWater;
		campLootableDarkWater = aCampDarkWater;
		campType = aCampType;

		opponentGold = aOpponentGold;
		opponentWater = aOpponentWater;
		opponentDarkWater = aOpponentDarkWater;

		isSentSaveBattle = false;
		ClanCastle.ResetStaticVars ();
		if (clanUnits != null) 
		{
			ClanCastle.LoadData(clanUnits, true);
		}
        
        ServerBattleRequest.Init();
        
        BattleEvent.ClearData();

        // Appended even when the id is already in the list.
        loadedOpponents.Add(opponentId);

        battleId = aBattleId;
	}

    /// <summary>
    /// Both overloads load the recorded events into BattleEvent and switch to replay mode, with
    /// isReplayReady false until ResetForReplay. Only this byte overload also keeps the raw bytes
    /// in replayEventData.
    /// </summary>
    public static void SetReplayData(JSONObject defenderData, byte[] bEventData)
    {
        opponentData = defenderData;
        replayEventData = bEventData;
        BattleEvent.LoadData(bEventData);
        isReplay = true;
        isReplayReady = false;
        BattleReplay.playSpeed = 1;
    }

	public static void SetReplayData (JSONObject defenderData, JSONObject bEventData)
	{
		opponentData = defenderData;
		BattleEvent.LoadData (bEventData);
		isReplay = true;
		isReplayReady = false;
		BattleReplay.playSpeed = 1;
	}

	/// <summary>
	/// Leaves the battle without waiting for the save callback. It sets state 7, clears opponent
	/// and event data, returns units and clan castle troops, and clears the tile map. EventGoToMain
	/// starts only when the UI allows it and home was clicked, and then with isAttacked false, so
	/// LoadGameData gets an empty opponent id.
	/// </summary>
	public void BackToMain ()
	{
		BattleReplay.playSpeed = 1;

		SetState(7);

		opponentData = null;
		BattleEvent.ClearData();

		UnitTrainingManager.PrepareUnitAfterFight ();
		ClanCastle.MapTemporaryUnit ();
		TileMap.ClearData ();

		if (uiManager.CanBackToMain() && uiManager.returnHomeClicked)
		{
			if (isCampaign)
			{
				// A campaign return reuses the cached user data when there is one.
				if (GameData.IsCachedUser ()) { backGameData = GameData.cacheUser; }
			}

			if (!calledGoToMain)
			{
				calledGoToMain = true;
				StartCoroutine (EventGoToMain(false));
			}
		}
	}

	public static bool isSentSaveBattle = false;	
    public static string battleId = string.Empty;

	/// <summary>
	/// Packs the three deduct values in the order gold, water, dark water.
	/// </summary>
	public static JSONArray SaveDeductResources ()
	{
		JSONArray jsonArray = new JSONArray ();
		jsonArray.Add (goldDeductFromDefender);
		jsonArray.Add (waterDeductFromDefender);
		jsonArray.Add (darkWaterDeductFromDefender);

		return jsonArray;
	}


	/// <summary>
	/// Joins the ids with commas and no trailing comma. For example, ["a","b","c"] gives "a,b,c",
	/// and an empty list gives an empty string.
	/// </summary>
	public static string GetLoadedOpponents ()
	{
		string loadedOpponentString = string.Empty;
		for (int i = 0; i < loadedOpponents.Count; ++ i)
		{
			loadedOpponentString += loadedOpponents[i];
			if (i != loadedOpponents.Count - 1)
			{
				loadedOpponentString += ",";
			}
		}
		return loadedOpponentString;
	}

	/// <summary>
	/// Returns the static battle state to its defaults between battles, including the clan castle
	/// and unit training statics. isStartFight, isRevenge, revengeOpponentId, isReplayAttackLog and
	/// saveFightLoadErrorCode are left unchanged.
	/// </summary>
	public static void ResetStaticVars()
	{
		warTimeId = 0;

		attackerTrophy = 0;
		defenderTrophy = 0;

		goldDeductFromDefender = 0;
		waterDeductFromDefender = 0;
		darkWaterDeductFromDefender = 0;

		playersData = null;

		playerReplayData = null;

		battleData = null;
		replayBuildingData = null;
		replayEventData = null;

		isReplay = false;
		isReplayReady = false;

		isHiddenTeslaShow = false;

		opponentData = null;
		opponentId = string.Empty;
		opponentName = null;
		opponentLevel = 0;
		opponentClanId = string.Empty;
		opponentClanName = null;
		opponentClanSymbol = 0;

		isCampaign = false;
		isWar = false;
		isWarReplay = false;

		// Set through the properties, so the masked form of 0 is stored.
		campLootableGold = 0;
		campLootableWater = 0;
		campLootableDarkWater = 0;
		campType = 0;

		opponentGold = 0;
		opponentWater = 0;
		opponentDarkWater = 0;

		revengeMatchIndex = -1;

		numGamePlay = 0;

		isTroopReleased = false;
		isPrepareTime = true;

		ClanCastle.ResetStaticVars ();
		UnitTrainingManager.ResetStaticVars ();

		loadedOpponents.Clear ();

		FightUIManager.hasDarkWater = false;
		FightUIManager.userHasDarkWater = false;

		passTime = 0;
		recentTimePaused = 0f;

		isSentSaveBattle = false;
		battleId = string.Empty;
		
		SetWarBonusForResultScreen(0, 0, 0);

		FightUIManager.storageReplay = new JSONArray ();

		if (FightUIManager.Instance != null)
		{
			FightUIManager.Instance.finishSaveData = false;
		}
	}

	/// <summary>
	/// Target of the InvokeRepeating started in StartFight. Invoke can call only methods without
	/// arguments, so this passes isHardQuit false.
	/// </summary>
	public void SendBattleStatusRepeat ()
	{
		SendBattleStatus (false);
	}

	public void SendBattleStatus (bool isHardQuit = false)
	{
		// Sends only in live multiplayer battles after the fight has started and before it stops,
		// and skips while the UI is still loading.
		if (Global.isOnFightScreen && !isCampaign && !isReplay && isStartFight && !isStopBattle && SoldierManager != null)
		{
			if (FightUIManager.Instance.isLoading) 
			{
				return;
			}		
			
			JSONArray heroHPJsonArray = new JSONArray();
			
			// Hero HP for 14 and then 15. A -1 from SoldierManager falls back to
			// UnitTrainingManager.GetHeroHitPoint with index 0 or 1, so the array always holds two
			// entries.
			int heroHP = SoldierManager.GetHeroHP(14);
			if (heroHP == -1)
			{
				heroHP = UnitTrainingManager.GetHeroHitPoint(0);
			}
			heroHPJsonArray.Add(heroHP);
			
			heroHP = SoldierManager.GetHeroHP(15);
			if (heroHP == -1)
			{
				heroHP = UnitTrainingManager.GetHeroHitPoint(1);
			}
			heroHPJsonArray.Add(heroHP);

			if (isWar)
			{
				SFSConnector.Self.SendBattleStatusWar (opponentId, FightUIManager.Instance.GetBattleData (), heroHPJsonArray, isHardQuit,
				                                    gameObject, "SendBattleStatusWarSuccess", "SendBattleStatusWarFail");
			}
			else
			{
				// The shield end is the server time plus shieldTime seconds, formatted as
				// yyyy/MM/dd HH:mm:ss.
				SFSConnector.Self.SendBattleStatus (opponentId, FightUIManager.Instance.GetBattleData (), heroHPJsonArray, SFSConnector.GetCurrentServerTime ().AddSeconds (shieldTime).ToString ("yyyy/MM/dd HH:mm:ss"), revengeMatchIndex, isHardQuit,
				                                    gameObject, "SendBattleStatusSuccess", "SendBattleStatusFail");
			}
		}
	}

	/// <summary>
	/// The SFSConnector calls name these callbacks by string; the callbacks only log.
	/// </summary>
	private void SendBattleStatusWarSuccess ()
	{
	}
	
	private void SendBattleStatusWarFail (Sfs2X.Entities.Data.ISFSObject error)
	{
		Debug.Log("SendBattleStatusFail " + error.GetInt("errorCode"));
	}

	private void SendBattleStatusSuccess ()
	{
	}
	
	private void SendBattleStatusFail (int error)
	{
		Debug.Log("SendBattleStatusFail " + error);
	}	

	/// <summary>
	/// A campaign updates its local data and then saves. A war save counts the battle as won when
	/// there is at least one star. Other battles save only if a unit was used; otherwise
	/// SaveFightDataCallBack runs with null, so EventGoToMain later reloads the game data.
	/// isSentSaveBattle marks that a server save went out.
	/// </summary>
	public void SaveData (JSONObject battleData, JSONObject battleReplay)
	{
		if (isCampaign)
		{
			CampaignManager.UpdateCampaignData (campType, lootableGold, lootableWater, lootableDarkWater, numStars);

			SFSConnector.Self.SaveCampaign (battleData, gameObject, "SaveFightDataCallBack","HandleErrorParse");
		}
		else if (isWar)
		{
			isSentSaveBattle = true;		
			SFSConnector.Self.SaveWarBattle(opponentId, numStars, numStars > 0, battleData, battleReplay, gameObject, "SaveFightDataCallBack","HandleErrorParseWar");
		}
		else
		{
			if (uiManager.GetUsedUnitNum() > 0)
			{
				isSentSaveBattle = true;		
				SFSConnector.Self.SaveAllFight (opponentId, numStars > 0, uiManager.gainedTrophy, SFSConnector.GetCurrentServerTime ().AddSeconds (shieldTime).ToString ("yyyy/MM/dd HH:mm:ss"), revengeMatchIndex, battleData, battleReplay, gameObject, "SaveFightDataCallBack","HandleErrorParse");
			}
			else 
			{
				SaveFightDataCallBack(null);
			}
		}
	}

	/// <summary>
	/// Stores the data for the return home and marks the save as finished. If home was already
	/// clicked, this starts EventGoToMain with isAttacked true; otherwise that is left to
	/// BackToMain.
	/// </summary>
	public void SaveFightDataCallBack (JSONObject gameData)
	{
		if (isCampaign)
		{
			backGameData = GameData.cacheUser;
		}
		else
		{
			backGameData = gameData;
		}

		uiManager.finishSaveData = true;

		if (uiManager.returnHomeClicked && !calledGoToMain)
		{
			calledGoToMain = true;
			StartCoroutine(EventGoToMain(true));
		}
	}

	/// <summary>
	/// Fades out, stops the music and waits 0.35 s. It then captures the opponent id before
	/// ResetStaticVars clears it and cancels the status repeat. Finally it takes one of three ways
	/// home: a restart after a tutorial win whose comic is pending, a rebuild from backGameData or
	/// a reload, or a restart after a save error.
	/// </summary>
	private IEnumerator EventGoToMain(bool isAttacked)
	{
		// The fade is skipped while a tutorial win still needs its comic, because that branch dims
		// the screen and restarts instead.
		if ((!ChapterManager.IsColonialFortWin || ChapterManager.IsComic06Completed)
		    && (!ChapterManager.IsRevengeWin || ChapterManager.IsComic09Completed))
		{
			LoadingTransition.Instance.FadeOut (false, false);
		}

		AudioManager.Instance.StopBattlePrepare ();

		AudioManager.Instance.StopBattleMusic ();
		AudioManager.Instance.StopAllMusic ();

		yield return new WaitForSeconds (0.35f);

		// With isAttacked false the id is blanked, so LoadGameData receives an empty opponent.
		string lastOpponentId = opponentId;
		if (!isAttacked)
		{
			lastOpponentId = string.Empty;
		}

		opponentId = string.Empty;

		if (isWar || isWarReplay)
		{
			UIManager.shouldOpenWarMapImmediately = true;
		}

		ResetStaticVars();
		isNextBattle = false;

		CancelInvoke ("SendBattleStatusRepeat");

		if (ChapterManager.IsColonialFortWin && !ChapterManager.IsComic06Completed
			|| ChapterManager.IsRevengeWin && !ChapterManager.IsComic09Completed)
        {
			saveFightLoadErrorCode = 0;
			SplashScreen.SkipDortefenScreen = true;
			// RestartGameAfterWinTutorial runs when the dim finishes.
			Director.Instance.screenDim.callbackEvent += RestartGameAfterWinTutorial;
			Director.Instance.screenDim.FadeIn (0.2f, true);
			Global.shouldPlayComic = true;
        }
		else if (saveFightLoadErrorCode == 0)
		{
			Global.backFromFight = true;
			// Without usable data the home data is loaded again, using the revenge opponent id for
			// a revenge match.
			if (backGameData == null || !backGameData.ContainsKey("Objects"))
			{
				Debug.Log("!!!!!!!!!!!!backGameData == null");
				if (isRevenge)
				{
					AccountManager.Self.LoadGameData(true, revengeOpponentId);
					isRevenge = false;
					revengeOpponentId = string.Empty;
				}
				else
				{
					AccountManager.Self.LoadGameData(true, lastOpponentId);
				}
			}
			else
			{
				if (isRevenge)
				{
					isRevenge = false;
					revengeOpponentId = string.Empty;
				}
				AccountManager.Self.PrepareGoBackToGameScreen ();
				AccountManager.Self.LoadDataCallback(backGameData);
			}
		}
		else 
		{
			Debug.Log("saveFightLoadErrorCode != ServerError.NULL");
			saveFightLoadErrorCode = 0;
			SFSConnector.Self.RestartGame(Localization.instance.Get("TextYes"));
		}
	}

	/// <summary>
	/// Unsubscribes first, so a later dim does not run the restart again.
	/// </summary>
	private void RestartGameAfterWinTutorial (string data)
	{
		Director.Instance.screenDim.callbackEvent -= RestartGameAfterWinTutorial;

		SFSConnector.Self.RestartGame(Localization.instance.Get("TextYes"));
	}

	private void HandleErrorParseWar (Sfs2X.Entities.Data.ISFSObject error)
	{
		Debug.Log("HandleErrorParse " + error.GetInt("errorCode"));
	}

	private void HandleErrorParse (int error)
	{
		Debug.Log("HandleErrorParse " + error);
	}	

	/// <summary>
	/// After Utils.RemoveSortCharacters, the button name must parse as a 1-based unit number, so
	/// "3" selects index 2; int.Parse throws on anything else. The button is shown as empty when no
	/// unit of that index remains.
	/// </summary>
	public void SetTroop (GameObject obj)
	{
		int unitIndex = int.Parse (Utils.RemoveSortCharacters (obj.name)) - 1;		
		soldierManager.SetSoldier (UnitTrainingManager.GetUnitTypeByIndex (unitIndex), unitIndex);
		uiManager.SetSelectedUnit (obj, UnitTrainingManager.GetNumUnitByIndex (unitIndex) <= 0);
	}

	/// <summary>
	/// Builds the screen in this order: main camera, top right UI (hidden until
	/// InitAfterLoadPrefab), fight UI, game camera bound to the HUD root, floor, soldiers or
	/// replay, builder manager, and the object manager with the defender's base. LoadFightData
	/// outputs defenderTownHallLevel, which the multiplier and InitAfterLoadPrefab need.
	/// </summary>
	public override void Init(params object[] inputs)
	{
		backGameData = null;
		isUpdate = false;

		BaseStorage.storages.Clear ();

		FightUIManager.hasDarkWater = false;

		Global.isClosingPopup = false;
		Global.loadingOpponent = false;	
		Global.isMovingToFightScreen = false;

		double passTime = Network.time;
		base.Init(inputs);
		SetState((int) EventId.NIL);

		if (isReplay)
		{
			// Replays need playerReplayData set before Init, since the opponent totals are read
			// from it.
			opponentGold = playerReplayData.GetInt ("lootableGold") + playerReplayData.GetInt ("gold");
			opponentWater = playerReplayData.GetInt ("lootableWater") + playerReplayData.GetInt ("water");
			opponentDarkWater = playerReplayData.GetInt ("lootableDarkWater") + playerReplayData.GetInt ("darkWater");
		}
		
		child = (GameObject)Instantiate(Resources.Load(commonPrefabPath + "Misc/MainCamera"));
		child.name = "MainCamera";
		child.transform.parent = thisTransform;
		screenCamera = child.GetComponent<Camera>();
		
		passTime = Network.time;
		child = MyPoolManager.Spawn ("TopRightUI", false, true).gameObject;
		child.name = "TopRightUI";
		child.transform.parent = thisTransform;
		child.transform.localPosition = new Vector3(0, 3, 0);
		topRightRoot = child.transform;
		topRightRoot.gameObject.SetActive(false);

		child = MyPoolManager.Spawn ("FightScreenUI", false, true).gameObject;
		child.name = "FightScreenUI";
		uiManager = new GameObject("FightScreenUI",
		                                  typeof(FightUIManager)).GetComponent<FightUIManager>();
		uiManager.transform.parent = thisTransform;
		child.transform.parent = uiManager.transform;
		
		
		passTime = Network.time;
		child = (GameObject)Instantiate(Resources.Load(commonPrefabPath + "Misc/GameCamera"));
		child.name = "GameCamera";
		child.transform.parent = thisTransform;
		gameCamera = child.GetComponent<GameCamera>();
		
		HUDRoot hudRoot = uiManager.transform.Find ("FightScreenUI/HUDTextCamera/Anchor/HUDRoot").GetComponent<HUDRoot>();
		hudRoot.Init();
		gameCamera.Init(hudRoot, thisTransform.Find("MainCamera").gameObject.GetComponent<Camera>(),-512.5f,512.5f,-384.5f,384.5f,100, 384.5f, null);

		// create floor
		floor =(new GameObject("Floor",
		                                typeof(Floor))).GetComponent<Floor>();
		floor.transform.parent = thisTransform;

		// War uses LEVEL5 and everything else LEVEL4. Campaign types 11 and 20 switch to LEVEL2
		// and LEVEL3. Every non-campaign floor is initialised with LEVEL4 whatever
		// Global.floorType says.
		if (isWar || isWarReplay)
		{
			Global.floorType = Floor.BG_Type.LEVEL5;
		}
		else
		{
			Global.floorType = Floor.BG_Type.LEVEL4;
		}
		if (isCampaign)
		{
			if(campType == 11)
			{
				Global.floorType = Floor.BG_Type.LEVEL2;
				floor.Init(true, Floor.BG_Type.LEVEL2);
			}
			else if(campType == 20)
			{
				Global.floorType = Floor.BG_Type.LEVEL3;
				floor.Init(true, Floor.BG_Type.LEVEL3);
			}
			else
			{
				floor.Init(true, Floor.BG_Type.LEVEL4);
			}
		}
		else
		{
			floor.Init(false, Floor.BG_Type.LEVEL4);
		}
		floor.cameraUseToDetectTouch = thisTransform.Find("MainCamera").gameObject.GetComponent<Camera>();

		floor.SetProperties();



		uiPopup = thisTransform.Find ("FightScreenUI/FightScreenUI/Camera/Anchor/PanelPopup/Popup").GetComponent<UIPopup> ();
		uiPopup.Init ();

		NGUITools.SetActive (thisTransform.Find ("FightScreenUI/FightScreenUI/Camera/Anchor/PanelPopup/UIObjectInfoPanel").gameObject, false);


		// create Soldier manager
		child = new GameObject();
		child.name = "Soldiers";
		child.AddComponent<UIPanel> ();
		child.transform.parent = thisTransform;
		
		// Replays use BattleReplay in place of the soldier and defend managers, so those two stay
		// null. Destroy relies on this to tell the modes apart.
		if (isReplay)
		{		
			isStartFight = true;	

			battleReplay = child.AddComponent<BattleReplay>();
			battleReplay.Init(this);

			totalFightTime = BattleEvent.battleTime + 0.1f;

			AudioManager.Instance.StopBattleMusic();

			AudioManager.Instance.PlayBattleMusic("start_battle");
		}
		else
		{
			isStartFight = false;	

			soldierManager = child.AddComponent<SoldierManager>();
			soldierManager.Init(floor);
			
			defendUnitManager = child.AddComponent<DefendUnitManager>();
			defendUnitManager.Init(floor);
		}
		
		isBattleStarted = false;
		
		builderManager = child.AddComponent<BuilderManager>();
		builderManager.Init();
		
		// create Object manager
		objectManager = new GameObject("ObjectManager",
		                                       typeof(ObjectManager)).GetComponent<ObjectManager>();
		objectManager.transform.parent = thisTransform;
		objectManager.gameObject.AddComponent<UIPanel> ();

		child = new GameObject("BorderTilesHolder");
		child.transform.parent = objectManager.transform;
		child.transform.localPosition = Vector3.zero;

		objectManager.LoadFightData(floor, opponentData, out defenderTownHallLevel);
    	
		floor.SetObjectManager(objectManager);
		
		if (isReplay)
		{
			battleReplay.SetMapObjects ();
		}
		else
		{	
			objectManager.ShowBlockPaths (true);
			if (!isReplay && !isCampaign)
			{
				PreCalculateMaxTrophy ();	
			}
			
			// Example: attacker town hall 8 against defender 5 gives a gap of 3 and a multiplier
			// of 0.25. A gap of 0 or less gives 1.
			int differentTownHallLevel = HUDUser.Instance.GetTownHallLevel () - defenderTownHallLevel;
			if (differentTownHallLevel >= 4)
			{
				multiplier = 0.05f;
			}
			else if (differentTownHallLevel >= 3)
			{
				multiplier = 0.25f;
			}
			else if (differentTownHallLevel >= 2)
			{
				multiplier = 0.50f;
			}
			else if (differentTownHallLevel >= 1)
			{
				multiplier = 0.90f;
			}
			else 
			{
				multiplier = 1f;
			}

			if (!isNextBattle)
			{
				AudioManager.Instance.StopBattlePrepare();
				AudioManager.Instance.PlayBattlePrepare("prepare_battle");
				
				isNextBattle = true;
			}
		}
	}

	/// <summary>
	/// Runs after Init and finishes the map. It sets storage capacities and clan castle storage,
	/// builds a 40x40 tile map, and creates a path finder from the object manager clone using the
	/// multiplier and town hall level. Then it adds the floor face and fight UI, resets the clock,
	/// starts villagers, and schedules SetFightProperties (1.5 s), ShowTutorialHand (after 3 s,
	/// then every 8 s) and HideClouds (0.2 s).
	/// </summary>
	public override void InitAfterLoadPrefab ()
	{
		topRightRoot.gameObject.SetActive(true);

		//create baseStorage
		child = new GameObject ();
		child.name = "BaseStorage";
		baseStorage = child.AddComponent<BaseStorage> ();
		child.transform.parent = thisTransform;
		baseStorage.UpdateStorageCapacityForFight (TileObject.Type.GOLD_STORAGE);
		baseStorage.UpdateStorageCapacityForFight (TileObject.Type.ELIXIR_STORAGE);
		baseStorage.UpdateStorageCapacityForFight (TileObject.Type.DARK_ELIXIR_STORAGE);

		if (ObjectManager.Instance != null && ObjectManager.Instance.clanCastle != null)
		{
			ObjectManager.Instance.clanCastle.UpdateStorageForFight();
		}
		
		//Execute path finder
		TileMap.FightInit(40, 40, floor);
		pathFinder = gameObject.AddComponent<DijkstraFinder>();
		pathFinder.Init (floor);		
		pathFinder.SetWallConnect(objectManager.CloneToFloorMap(pathFinder.GetBaseMap(), pathFinder.targets, multiplier, defenderTownHallLevel, this));
		
		if (isCampaign)
		{
			lootableGold = campLootableGold;
			lootableWater = campLootableWater;
			lootableDarkWater = campLootableDarkWater;
		}
		

		pathFinder.BeforeSearch();



		builderManager.SetObjectManager(objectManager);


		//create floor
		child = (GameObject)Instantiate(Resources.Load(commonPrefabPath + "Misc/FloorFace"));
		child.name = "FloorFace";
		child.transform.parent = thisTransform;
		
		floorFace = child.GetComponent<FloorFace>();
		floorFace.cameraUseToDetectTouch = thisTransform.Find("MainCamera").gameObject.GetComponent<Camera>();
		floorFace.Init(floor);

		//Create UI manger
		uiManager.Init(this);
		
		if (!isReplay)
		{
			Transform stopBtnTransform = transform.Find ("FightScreenUI/FightScreenUI/Camera/Anchor/Panel/MainUI/SetFight/BtnStop");
			// The stop button is hidden while the tutorial is unfinished in campaign types 1 and
			// 2.
			if (stopBtnTransform != null && !ChapterManager.IsTutorialCompleted && (campType == 1 || campType == 2))
			{
				NGUITools.SetActive(stopBtnTransform.gameObject, false);
			}
			else
			{
				NGUITools.SetActive(stopBtnTransform.gameObject, true);
			}
			chapterManager = thisTransform.GetComponentInChildren<ChapterManager> ();
			if (chapterManager != null)
			{
				chapterManager.Init ();
			}

		}

		// SetFightProperties resets the clock again once updates begin.
		markTime = UnityEngine.Time.realtimeSinceStartup;
		passTime = 0;
		recentTimePaused = 0f;		

        if (isCampaign)
        {
            // campUnits[0] and campUnits[1] give how many builder units of types 35 and 36 to
            // start.
            int[] campUnits = CampaignReference.GetUnitInfor(campType);
            if (campUnits != null)
            {
                for (int i = 0; i < campUnits[0]; ++i)
                {
                    builderManager.StartVillagerAtBattle(35);
                }

                for (int i = 0; i < campUnits[1]; ++i)
                {
                    builderManager.StartVillagerAtBattle(36);
                }
            }
        }
        else
        {
			uiManager.UpdateFightTime("", 0);
			
			// Non-campaign bases always start four each of types 31 and 32.
			for (int i = 0; i < 4; ++ i)
			{
				builderManager.StartVillagerAtBattle(31);
				builderManager.StartVillagerAtBattle(32);
			}
		}

		if (isReplay)
		{
			battleReplay.ShowHeroFirst ();
			
			preparationTime = 3;
		}
		
		Global.isScreenLoaded = true;
		Global.loadPrefabInBackground = false;
		Global.delayBetweenInitPrefab = 0;
		SetState(3);

		Invoke ("SetFightProperties", 1.5f);

		InvokeRepeating ("ShowTutorialHand", 3, 8);

		Invoke ("HideClouds", 0.2f);
	}

	private void HideClouds ()
	{
		LoadingTransition.Instance.FadeIn();
	}

	/// <summary>
	/// Resets the clock so loading time is not counted, and sets isUpdate so DoUpdate does more
	/// than move the camera. Builders start here for campaigns and for replays not from the attack
	/// log; attack-log replays start them in ResetForReplay.
	/// </summary>
	private void SetFightProperties ()
	{
		TouchController.Instance.Destroy ();
		Global.shouldUpdateTouch = true;
		
		markTime = UnityEngine.Time.realtimeSinceStartup;
		passTime = 0;
		recentTimePaused = 0f;
		isUpdate = true;

		if (isCampaign)
		{
			builderManager.BattleStart ();
		}
		
		if (isReplay)
		{
			battleReplay.StartReplay ();

			if (!isReplayAttackLog)
			{
                builderManager.BattleStart();
			}
		}
	}
	
	/// <summary>
	/// Called when replay playback is ready. It restarts the clock at zero and sets isReplayReady,
	/// which stops DoUpdate returning early.
	/// </summary>
	public void ResetForReplay ()
	{		
		markTime = UnityEngine.Time.realtimeSinceStartup;
		passTime = 0;
		isReplayReady = true;
		
		if (isReplayAttackLog)
		{
			builderManager.BattleStart ();
		}
	}

	/// <summary>
	/// Moves the amount from lootable to looted, so their sum is unchanged. For example, lootable
	/// 1000 with amount 200 becomes 800 lootable and 200 looted.
	/// </summary>
	public override void ChangeLootableGold(int amount)
	{
		lootableGold -= amount;	
		lootedGold += amount;
		StartCoroutine(uiManager.SetLootableResource());
	}
	
	public override void ChangeLootableWater(int amount)
	{
		lootableWater -= amount;
		lootedWater += amount;
		StartCoroutine(uiManager.SetLootableResource());
	}	

	public override void ChangeLootableDarkWater(int amount)
	{
		lootableDarkWater -= amount;
		lootedDarkWater += amount;
		StartCoroutine(uiManager.SetLootableResource());
	}

	/// <summary>
	/// In live battles it first ends soldiers and defenders and stops status updates. It then waits
	/// effectEndTime before showing the result.
	/// </summary>
	public IEnumerator EventStopBattle (bool isQuitGame = false, bool shouldDelay = true)
	{
		if (!isReplay)
		{
			if (numStars > 0)
			{
				SoldierManager.VictoryAction ();
			}
			
			SoldierManager.BattleEnd ();
			defendUnitManager.BattleEnd ();

			CancelInvoke ("SendBattleStatusRepeat");
		}

		if (!shouldDelay || numStars == 0)
		{
			effectEndTime = 0;
		}

		yield return new WaitForSeconds (effectEndTime);
		if (ChapterManager.IsRunning)
		{
			UnitTrainingManager.SetUnit (0, 0);
		}
		
		// Several paths can start this coroutine; isStopBattle makes sure the result is handled
		// once.
		if (!isStopBattle)
		{
			isStopBattle = true;
			SetState ((int)EventId.NIL);
		
			if (isReplay)
			{ 			
				objectManager.EndFightSection ();
				uiManager.DisplayBattleResult (numStars > 0, isQuitGame);

			}
			else if (isBattleStarted)
			{
				objectManager.EndFightSection ();
				uiManager.DisplayBattleResult (numStars > 0, isQuitGame);
			}
			else
			{			
				// A live battle that never started, with no troop dropped, returns home without a
				// result screen.
				uiManager.SendMessage ("EventReturnHome", SendMessageOptions.DontRequireReceiver);
			}
		}
	}

	/// <summary>
	/// Cycles the replay speed 1, 2, 4, then back to 1; any other speed also returns to 1.
	/// </summary>
	public void EventChangeSpeed ()
	{
		if (BattleReplay.playSpeed == 1)
		{
			battleReplay.SetSpeed(2);
		}
		else if (BattleReplay.playSpeed == 2)
		{
			battleReplay.SetSpeed(4);
		}
		else 
		{
			battleReplay.SetSpeed(1);
		}
		
		uiManager.UpdatePlaySpeed (BattleReplay.playSpeed + "x");
	}

	private void StopAttackOpponentCallBack ()
	{
		Debug.Log ("StopAttackOpponentCallBack");
	}

	public bool IsReplayEndTime ()
	{
		return passTime >= totalFightTime;
	}

	/// <summary>
	/// Before SetFightProperties only the camera moves. In state 3 it updates the world and
	/// managers, advances the clock, and then drives preparation, start, timeout, out-of-units and
	/// the time display.
	/// </summary>
	public override void DoUpdate(float elapsedSeconds, UniTouch[] touches, int numTouches)
	{
		if (!isUpdate)
		{
			gameCamera.DoUpdate(elapsedSeconds, touches, numTouches);
			return;
		}
		switch (state)
		{			
			case (int)EventId.NIL:
				break;

			case 1:
				break;

			case 3:
				UniTouch touch = null;
				floorFace.DoUpdate(elapsedSeconds, touches, numTouches, true);
				gameCamera.DoUpdate(elapsedSeconds, touches, numTouches);
				numTouches = objectManager.DoUpdate(elapsedSeconds, touches, numTouches, true, ref touch);
				floor.DoUpdate(elapsedSeconds, touches, numTouches, true);

                
				if (isReplay)
				{
					battleReplay.DoUpdate ();
				}
				else
				{
					soldierManager.DoUpdate ();                    
					defendUnitManager.DoUpdate ();
				}
				
				builderManager.DoUpdate ();

				// After a pause the frame gap is clamped to zero or more.
				if (recentTimePaused > 0)
				{
					passTime += Mathf.Max ((float)(UnityEngine.Time.realtimeSinceStartup - markTime) * BattleReplay.playSpeed, 0);
					recentTimePaused = 0f;
				}
				else
				{
					passTime += ((float)(UnityEngine.Time.realtimeSinceStartup - markTime)) * BattleReplay.playSpeed;
				}

				// A negative live clock below -15 s ends the fight by jumping to totalFightTime;
				// otherwise the sign is flipped, so -4 becomes 4.
				if (passTime < 0 && !isReplay)
				{
					if (passTime < -15)
					{
						passTime = totalFightTime;
					}
					else 
					{
						passTime = Mathf.Abs (passTime);
					}
				}				
				
				markTime = UnityEngine.Time.realtimeSinceStartup;
				
				if (!isStartFight)
				{
					if (isCampaign)
					{
						uiManager.HideNextButton (true);
					}
					else if (passTime >= preparationTime)
					{
						if (!isReplay)
						{
							uiManager.fightScript.prepareTimeText.text = Localization.instance.Get("FightScreen_BattleEndInText");
						}
						// The time past preparation carries into the fight: a passTime of 31.2
						// calls StartFight(1.2).
						StartCoroutine(StartFight(passTime - preparationTime));
						isPrepareTime = false;
					}
					else
					{
						// Shows whole seconds left: 30 - 12.4 = 17.6, shown as 17.
						uiManager.UpdatePrepareTime (Utils.GetTime ((int)Math.Floor (preparationTime - passTime), 2), (int)Math.Floor (preparationTime - passTime));
					}
				}
				else if (!isCampaign && !isReplay && passTime >= totalFightTime)
				{
					isUpdate = false;
					StartCoroutine (EventStopBattle(false));
				}
				else if (soldierManager != null && soldierManager.IsOutOfUnit ())
				{
					isUpdate = false;
					StartCoroutine (EventStopBattle(false));
				}
				else if (!isCampaign)
				{
					// A replay that is not yet ready returns here. Its countdown shows one more
					// second, so it ends at 1 rather than 0.
					if (isReplay && !isReplayReady)
					{
						if (showReplayPrepareTime)
						{
							uiManager.UpdatePrepareTime(Utils.GetTime((int)Math.Floor(preparationTime - passTime) + 1, 2), (int)Math.Floor(preparationTime - passTime) + 1);
						}
						return;
					}
					else
					{
						if (uiManager.fightScript.prepareTimeText != null)
						{
							uiManager.fightScript.prepareTimeText.text = Localization.instance.Get("FightScreen_BattleEndInText");
						}
					}

					// Shows whole seconds of fight left: 180 - 100.5 gives 79.
					uiManager.UpdateFightTime(Utils.GetTime((int)Math.Floor(totalFightTime - passTime), 2), (int)Math.Floor(totalFightTime - passTime));
				}

				break;
			case 4:
				break;
			case 5:
				break;
			case 6:
				break;				
			case 7:
				break;
		}
	}
	
	/// <summary>
	/// No state does any fixed-step work.
	/// </summary>
	public override void DoFixedUpdate(float elapsedSeconds, UniTouch[] touches, int numTouches)
	{
		switch (state)
		{			
			case (int)EventId.NIL:
				break;

			case 1:
				break;

			case 3:
				break;
			case 4:
				break;
			case 5:
				break;
			case 6:
				break;				
			case 7:
				break;
		}
	}
	
	/// <summary>
	/// Accepts every action without handling it.
	/// </summary>
	override public bool HandleEvent (int action, params object[] inputs)
	{
		return true;
	}
	
	/// <summary>
	/// Only stores the state; every case is empty.
	/// </summary>
	public override void SetState (int aState)
	{
		state = aState;

		switch (state)
		{
			case (int)EventId.NIL:
				break;

			case 1:
				break;

			case 3:
				break;

			case 4:
				break;

			case 5:
				break;

			case 6:
				break;
				
			case 7:
				break;
		}
	}	
	
	/// <summary>
	/// A null soldierManager means the screen ran a replay, so battleReplay is destroyed instead.
	/// </summary>
	public override void Destroy ()
	{
		Singleton<SpecialEffectManager>.Instance.UnloadExpiredTween (true);

		if (builderManager != null)
		{
			builderManager.Destroy ();
		}
		
		floor.Reset ();
		
		objectManager.Destroy ();	
		
		if (soldierManager != null)
		{
			soldierManager.Destroy ();
			defendUnitManager.Destroy ();
		}
		else
		{
			battleReplay.Destroy();
		}
		gameCamera.hudRoot.Reset();
		
		Global.isMovingToFightScreen = false;
		Global.loadingOpponent = false;
	}
	
	public override void Pause()
	{
	}
	
	public override void Save()
	{
	}
	
	public override void Load()
	{				
	}

	/// <summary>
	/// Places one unit on a tap. It returns true only when a unit was dropped, and the first drop
	/// starts the fight.
	/// </summary>
	public override bool TouchFloor (Tile tile)
	{
		if (ChapterManager.IsRunning || currentObjects <= 0)
		{
			return false;
		}
		
		if (!isReplay)
		{
			int soldierType = soldierManager.GetSoldierType ();	
			if (!SoldierReference.IsHeroesSoldierClanCastle (soldierType) && floor.IsTileExceedFloorArea (tile.xPos, tile.yPos))
			{
				HUDRoot.Instance.AddFlyText (Vector3.zero, Localization.instance.Get("FlyText_UnitCannotPlace"), Color.red);
				objectManager.HighlightBlock (true);				
				return false;
			}		
					 
			// Heroes and clan castle troops need a drop tile from CanDropSoldier; other units use
			// the tapped tile, which must lie inside the floor area.
			Tile movementTile = (!SoldierReference.IsHeroesSoldierClanCastle (soldierType)) ? tile : objectManager.CanDropSoldier (tile, true, true);
			if (movementTile != null)
			{

				// just tapping, not hold and drop
				StartCoroutine(StartFight());
				soldierManager.AddCombatUnit (DetectUnitWorldPosition (tile, movementTile), true);
				
				if (!isCampaign && ! isTroopReleased)
				{
					uiManager.fightScript.stopButtonMsg.transform.Find ("Label").GetComponent <UILabel> ().text = Localization.instance.Get ("FightScreen_BtnStop");
				}
				
				isTroopReleased = true;				
				isPrepareTime = false;				
				return true;
			}
			else
			{						
				// The message depends on what remains: this unit type, only other units, or no
				// units at all.
				if (UnitTrainingManager.HasParticularUnit (soldierType))
				{
					HUDRoot.Instance.AddFlyText (Vector3.zero, Localization.instance.Get("FlyText_UnitCannotPlace"), Color.red);
					objectManager.HighlightBlock (true);			
				}
				else if (UnitTrainingManager.IsRemainUnit ())
				{
					HUDRoot.Instance.AddFlyText (Vector3.zero, Localization.instance.Get("FlyText_SelectOtherUnit"), Color.red);
				}
				else
				{
					HUDRoot.Instance.AddFlyText (Vector3.zero, Localization.instance.Get("FlyText_NoMoreTroop"), Color.red);
				}
				return false;
			}
		}
		return false;
	}
	
	/// <summary>
	/// Drops units repeatedly while a touch is held. The return value tells the caller whether to
	/// keep dropping.
	/// </summary>
	public override bool HoldFloor (Tile tile, bool isTouchHolding = false)
	{
		if (ChapterManager.IsRunning || currentObjects <= 0)
		{
			return false;
		}
		
		if (!isTouchHolding)
		{
			unitInStock = true;
		}
		
		if (!isReplay)
		{
			int soldierType = soldierManager.GetSoldierType ();	
			// Soldier type 13 cannot be placed on obstacle or decoration tiles.
			if (soldierType == 13 && floor.IsObstacleOrDecorationTile (tile))
			{
				HUDRoot.Instance.AddFlyText(Vector3.zero, Localization.instance.Get("FlyText_UnitCannotPlace"), Color.red);
				objectManager.HighlightBlock(true);
				return false;
			}					
			if (!floor.IsValidTile(tile))
			{
				return false;
			}

			Tile movementTile = (!SoldierReference.IsHeroesSoldierClanCastle (soldierType)) ? tile : objectManager.CanDropSoldier (tile, true, true);
			if (movementTile != null)
			{
				FightUIManager.Instance.HideNextButton(true);
				StartCoroutine(StartFight());
				unitInStock = soldierManager.AddCombatUnit (DetectUnitWorldPosition (tile, movementTile), unitInStock);
				if (!isCampaign && ! isTroopReleased)
				{
					uiManager.fightScript.stopButtonMsg.transform.Find ("Label").GetComponent <UILabel> ().text = Localization.instance.Get ("FightScreen_BtnStop");
				}
				
				isTroopReleased = true;				
				isPrepareTime = false;
				
				if (!unitInStock)
				{
					return false; // no need to do anything, no more unit of that type
				}
				return true;
			}
			else
			{
				// The failure message and highlight appear only on the first touch, not on every
				// held frame.
				if (!isTouchHolding)
				{
					HUDRoot.Instance.AddFlyText (Vector3.zero, Localization.instance.Get("FlyText_UnitCannotPlace"), Color.red);
					objectManager.HighlightBlock (true);
				}
				return false;
			}
		}
		return false;
	}
	
	/// <summary>
	/// Only the found tile decides the world position; the tapped tile is not used.
	/// </summary>
	private Vector3 DetectUnitWorldPosition(Tile tappedTile, Tile foundTile)
	{
		return floor.TileToWorld(foundTile);
	}

	/// <summary>
	/// Fades the hand from alpha 1 to 0 over 1 s, then deactivates the tutorial object.
	/// </summary>
	private void HideTutorialHand ()
	{
		Transform tutorialTransform = transform.Find ("ObjectManager/TutorialHand");
		if (tutorialTransform != null)
		{
			Transform handTransform = tutorialTransform.Find ("Hand");
			ChapterManager.TweenAlpha(handTransform.gameObject, 1f, 0f, 1f, ()=>{
				NGUITools.SetActiveSelf (tutorialTransform.gameObject, false);
			});
		}
	}

	/// <summary>
	/// While the flag is set, it creates the hand (the mercenary variant for campType 2) and help
	/// text once, shows the hand, and hides it 3.5 s later. When the flag is off, it cancels both
	/// invokes and hides the hand and help text.
	/// </summary>
	private void ShowTutorialHand ()
	{
		if (ChapterManager.IsShowTutorialHand)
		{
			Transform tutorialTransform = transform.Find ("ObjectManager/TutorialHand");
			GameObject newTutorial = null;
			if (tutorialTransform == null)
			{
				tutorialTransform = transform.Find ("ObjectManager");

				newTutorial = (GameObject)Instantiate (Resources.Load ("Prefabs/TileObjects/Misc/Tutorial/" + (campType == 2 ?
			                                                                                               "HandMove_Mercenary" : "HandMove_Rifleman")));
				newTutorial.name = "TutorialHand";
				newTutorial.transform.parent = tutorialTransform;
				newTutorial.transform.localPosition = campType == 2 ? new Vector3 (-40, 0, -55) : new Vector3 (-200, 0, -50);
			}

			NGUITools.SetActiveSelf (tutorialTransform.gameObject, true);
			Invoke ("HideTutorialHand", 3.5f);


			tutorialTransform = transform.Find ("FightScreenUI/FightScreenUI/Camera/Anchor/TutorialHelptext");
			if (tutorialTransform == null)
			{
				tutorialTransform = transform.Find ("FightScreenUI/FightScreenUI/Camera/Anchor");

				newTutorial = (GameObject)Instantiate (Resources.Load ("Prefabs/Screens/UI/TutorialHelptext"));
				newTutorial.name = "TutorialHelptext";
				newTutorial.transform.parent = tutorialTransform;
				newTutorial.transform.localPosition = new Vector3 (0f, -240, 0);
				newTutorial.transform.eulerAngles = new Vector3 (0f, 0f, 0f);
				newTutorial.transform.localScale = new Vector3 (0.35f, 0.35f, 1f); 
			}
		}
		else
		{
			CancelInvoke ("ShowTutorialHand");
			CancelInvoke ("HideTutorialHand");

			Transform tutorialTransform = transform.Find ("ObjectManager/TutorialHand");
			if (tutorialTransform != null)
			{
				NGUITools.SetActiveSelf (tutorialTransform.gameObject, false);
			}

			tutorialTransform = transform.Find ("FightScreenUI/FightScreenUI/Camera/Anchor/TutorialHelptext");
			if (tutorialTransform != null)
			{
				NGUITools.SetActiveSelf (tutorialTransform.gameObject, false);
			}

			ChapterManager.IsShowTutorialHand = false;
		}
	}

	/// <summary>
	/// Every drop calls this, but isStartFight makes the start run only once. It also clears the
	/// tutorial flag and lets ShowTutorialHand tear the hand down.
	/// </summary>
	private IEnumerator StartFight(float spendTime = 0)
	{
		ChapterManager.IsShowTutorialHand = false;
		ShowTutorialHand ();

		if (!isStartFight)
		{
			if (UIPopup.Instance != null)
			{
				UIPopup.Instance.CloseAll ();
			}

			// More than 120 s past preparation restarts the game. More than 1 s keeps the carried
			// time, and anything shorter starts from 0.
			if (spendTime > 120f)
			{
				isStartFight = true;
				SFSConnector.Self.RestartGame(Localization.instance.Get("TextYes"));
				yield break;
			}
			else if (spendTime > 1f)
			{
				passTime = spendTime;
			}
			else 
			{
				passTime = 0;
			}
			
			markTime = UnityEngine.Time.realtimeSinceStartup;
			
			isStartFight = true;
			
			uiManager.UpdatePrepareTime("", 0);
			
			isBattleStarted = true;
			uiManager.HideNextButton(true);
			
			builderManager.BattleStart ();
			defendUnitManager.RecordHero ();	
			objectManager.HideBlockPaths (true);
			
			AudioManager.Instance.FadeOutBattlePrepare ();
			AudioManager.Instance.PlayBattleMusic ("start_battle");

			// Status reports repeat at the GameConstants intervals until EventStopBattle or
			// EventGoToMain cancels them.
			InvokeRepeating ("SendBattleStatusRepeat", GameConstants.SEND_BATLLE_STATUS_FIRST_TIME_SECONDS, GameConstants.SEND_BATLLE_STATUS_SECONDS);
		}

		yield return null;
	}

	public override SoldierManager GetSoldierManager()
	{
		return soldierManager;
	}
	
	public override DefendUnitManager GetDefendUnitManager()
	{
		return defendUnitManager;
	}

	public BattleReplay GetBattleReplay ()
	{
		return battleReplay;
	}

	public override void UpdateTroopText (int soldierIndex)
	{
		uiManager.UpdateTroopText (soldierIndex);
	}

	/// <summary>
	/// A positive strength registers a building, and anything else records one destroyed. Stars
	/// come from the town hall, 50% damage and 100% damage; the shield time grows with the stars.
	/// </summary>
	public override void ChangeTownObject(float strength, bool isTownHall)
	{
		if (strength > 0)
		{
			totalObjects ++;
			currentObjects ++;
		}
		else
		{
			currentObjects --;	

			// The town hall gives one star, up to 3.
			if (isTownHall && numStars < 3)
			{
				isTownHallDamage = true;
				numStars ++;		
				uiManager.DisplayStars (numStars);
			}
			
			if (uiManager != null)
			{
				percentDamage =	TownDamagePercentage ();			
				// 100% always gives 3 stars. At 50%, one star is added unless it was already
				// granted. For example, if the town hall falls at 30% (1 star), 50% brings the
				// count to 2; without the town hall, 50% gives 1.
				if (percentDamage == 100)
				{
					if (numStars == 2 && isTownHall)
					{
						effectEndTime = 5;
					}
					
					numStars = 3;
					uiManager.DisplayStars (numStars);
				}
				else if (percentDamage >= 50)
				{
					if ((isTownHallDamage && numStars < 2) || (!isTownHallDamage && numStars < 1))
					{
						numStars ++;
						uiManager.DisplayStars (numStars);
					}
				}

				if (!isWar)
				{
					// The shield only grows. Fly texts appear only in live multiplayer battles,
					// and war battles skip shields entirely.
					if (numStars >= 3 && shieldTime < 57600)
					{
						if (!isCampaign && !isReplay)
						{
							HUDRoot.Instance.AddFlyText (screenCamera.ViewportToWorldPoint(new Vector3(0.5f, 0.8f, 0)), StringProcessor.GetProcessString ("FlyText_ActiveShield2", true), Color.white, 1f, 1f, false, 1f, 0f, 0.55f, 0f, true);
						}
						shieldTime = 57600;
					}
					else if (numStars == 2 && shieldTime < 43200)
					{
						if (!isCampaign && !isReplay)
						{
							HUDRoot.Instance.AddFlyText (screenCamera.ViewportToWorldPoint(new Vector3(0.5f, 0.8f, 0)), StringProcessor.GetProcessString ("FlyText_ActiveShield1", true), Color.white, 1f, 1f, false, 1f, 0f, 0.55f, 0f, true);
						}
						shieldTime = 43200;
					}
					else if (numStars == 1 && shieldTime == 0)
					{
						if (!isCampaign && !isReplay)
						{
							HUDRoot.Instance.AddFlyText (screenCamera.ViewportToWorldPoint(new Vector3(0.5f, 0.8f, 0)), StringProcessor.GetProcessString ("FlyText_ActiveShield", true), Color.white, 1f, 1f, false, 1f, 0f, 0.55f, 0f, true);
						}
						shieldTime = 28800;
					}
				}

				uiManager.UpdateOverralDamage (numStars, percentDamage);

				// Hidden defenses are revealed once, at 50% damage.
				if (!isHiddenTeslaShow && percentDamage >= 50)
				{
					isHiddenTeslaShow = true;
					objectManager.ShowHiddenTelsa ();
				}
			}
		}
	}

	/// <summary>
	/// Share of registered buildings destroyed, truncated. For example, a total of 40 with 10
	/// remaining gives 30/40 = 75.
	/// </summary>
	public override int TownDamagePercentage ()
	{
		return (int)(((totalObjects - currentObjects)/totalObjects) * 100);
	}
	
	public void PreCalculateMaxTrophy ()
	{
		winTrophy = battleTrophies[2];
		lostTrophy = battleTrophies[3];
	}

	/// <summary>
	/// A win maps stars 1 to 3 onto indices 0 to 2, so 2 stars reads battleTrophies[1].
	/// </summary>
	public int CalculateTrophy (bool isWin)
	{
		if (!isWin)
		{
			return lostTrophy;
		}
		
		return battleTrophies [numStars - 1];
	}

	public override void HiddenDartBlowerShow ()
	{
		soldierManager.HiddenDartBlowerShow ();
	}
	
	/// <summary>
	/// Updates the path finder first. It ends the battle once no buildings remain; otherwise it
	/// lets the soldiers retarget.
	/// </summary>
	public override void ItemDestroy (Tile tile, int numTilesOneSideOccupied, int objectIndex, bool isWallObject)
	{
		pathFinder.TargetDestroy(tile, numTilesOneSideOccupied, objectIndex, isWallObject);

		if (currentObjects <= 0)
		{
			StartCoroutine (EventStopBattle(false, true));			
			
			isUpdate = false;	
			
			uiManager.UpdateFightTime ("0s", 0);
		}
		else
		{	
			soldierManager.ItemDestroy (objectIndex, isWallObject);
		}
	}

    /// <summary>
    /// Uses the same mode test as SendBattleStatus: on the fight screen, not a campaign and not a
    /// replay.
    /// </summary>
    public static bool IsMultiplayBattle()
    {
        return Global.isOnFightScreen && !isCampaign && !isReplay;
    }

	public void SpawnHeroSkill (int skillType, int skillLevel)
	{
		soldierManager.StartHeroSkill (skillType, skillLevel);
	}

	/// <summary>
	/// Only NIL (0) is named; the other states are used as plain numbers.
	/// </summary>
	private enum EventId
	{
		NIL = 0
	}
	
	/// <summary>
	/// Static, so SetOpponent and ResetStaticVars can clear it before an instance exists.
	/// </summary>
	private static float recentTimePaused = 0f;
}

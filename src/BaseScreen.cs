/*
 * Base class for the screens: every virtual method has a do-nothing or zero default that a screen
 * overrides as it needs. Builder calls are passed to builderManager and fall back to null, 0,
 * false or an empty list when there is none. The army and battle defaults mean a screen without
 * camps or a fight reports no space, no soldiers and no damage.
 */
using System.Collections.Generic;
using UnityEngine;

// What every screen has (its camera, floor, path finder, builders) and the calls the Director and the village make on it.
public class BaseScreen : MonoBehaviour
{
	public GameObject child;
	public Transform thisTransform;
	public int state;
	public string prefabPath;
	public string commonPrefabPath = "Prefabs/Screens/Common/";
	public Camera screenCamera;
	public GameCamera gameCamera;
	public Floor floor;
	public DijkstraFinder pathFinder;
	public BaseStorage baseStorage;
	public BuilderManager builderManager;
	public CampaignManager campaignManager;
	public ObstacleManager obstacleManager;

	public BuilderManager BuilderManager {
		get { return builderManager; }
	}

	public virtual void Awake ()
	{
		thisTransform = transform;
		// Uses the runtime type, so a subclass named GameScreen gets
		// "Prefabs/Screens/GameScreen/".
		prefabPath = "Prefabs/Screens/" + GetType ().Name + "/";
	}

	public virtual void Init (params object[] inputs)
	{
		thisTransform = transform;
	}

	public virtual void DoUpdate (float elapsedSeconds, UniTouch[] touches, int numTouches) { }
	public virtual void DoFixedUpdate (float elapsedSeconds, UniTouch[] touches, int numTouches) { }
	public virtual bool HandleEvent (int action, params object[] inputs) { return false; }
	public virtual void SetState (int aState) { state = aState; }
	public virtual void InitAfterLoadPrefab () { }
	public virtual void Destroy () { }
	public virtual void Pause () { }
	public virtual void Save () { }
	public virtual void Load () { }
	public virtual void SetTimePaused (float appTimePaused) { }

	public DijkstraFinder GetFinder ()
	{
		return pathFinder;
	}

	// Where the tutorial's first soldiers come in: the top of the floor.
	public virtual Vector3 GetUnitTutorialPos ()
	{
		// The floor's top tile, placed at height 0.
		return floor.TileToWorld (Floor.GetTop (), 0f);
	}

	#region Buildings
	public virtual void ItemToNewPlace (Tile oldTile, Tile newTile, int numTilesOneSideOccupied, TileObject tileObject) { }
	public virtual void ItemDestroy (Tile tile, int numTilesOneSideOccupied, int objectIndex, bool isWallObject) { }
	public virtual void ItemFinishMoving (GameObject gameObj) { }
	public virtual void RegisterArmyCamp (TileObject armyCamp) { }
	public virtual void UnregisterArmyCamp (TileObject armyCamp) { }
	public virtual void RegisterClanCastle (TileObject clan) { }
	public virtual void RegisterHeroAltar (TileObject altar) { }
	public virtual bool TouchFloor (Tile tile) { return false; }
	public virtual bool HoldFloor (Tile tile, bool isTouchHolding = false) { return false; }

	// Builders: the screens that have a builder manager pass these on to it.
	public virtual TileObject GetMostFinishBuilding () { return builderManager != null ? builderManager.GetMostFinishBuilding () : null; }
	public virtual int NumFreeBuilder () { return builderManager != null ? builderManager.NumFreeBuilder () : 0; }
	public virtual int MaxBuilder () { return builderManager != null ? builderManager.MaxBuilder () : 0; }
	public virtual bool IsFreeBuilder () { return builderManager != null && builderManager.IsFreeBuilder (); }
	public virtual void BuilderNewTarget (TileObject oldBuilding, TileObject newBuilding) { if (builderManager != null) builderManager.BuilderNewTarget (oldBuilding, newBuilding); }

	public virtual void ActiveBuilder (TileObject building, bool isReload)
	{
		if (builderManager != null) builderManager.ActiveBuilder (building, isReload);
	}

	public virtual void ItemFinishBuilding (GameObject gameObj)
	{
		if (builderManager != null) builderManager.ItemFinishBuilding (gameObj);
	}

	public virtual void RegisterBuilderHut (TileObject hut)
	{
		if (builderManager != null) builderManager.AddBuilderHut (hut);
	}

	public virtual List<TileObject> GetBuilderTileObject ()
	{
		// A new empty list each time there is no manager, so callers may change it freely.
		return builderManager != null ? builderManager.GetBuilderTileObject () : new List<TileObject> ();
	}

	public virtual void RunBackVillager ()
	{
		if (builderManager != null) builderManager.RunBackVillager ();
	}

	public virtual void FinishTutorialFight ()
	{
		if (builderManager != null) builderManager.FinishTutorialFight ();
	}

	public virtual void PlayerFaster (float speed)
	{
		if (builderManager != null) builderManager.PlayerFaster (speed);
	}
	#endregion

	#region Army
	/// <summary>
	/// With these zeros, BaseBarrack.TrainFirst finds no room on a screen that does not override
	/// them and pauses training.
	/// </summary>
	public virtual int FreeArmyCampSpace () { return 0; }
	public virtual int TotalArmyCampSpace () { return 0; }
	public virtual int OcuppiedArmyCampSpace () { return 0; }
	public virtual void AddTroop (int unitType, int addIndex, Vector3 initPos, Vector3 addPos, bool isReload, bool isNewUnit = false) { }
	public virtual void AddTroopCoroutine (int unitType, Vector3 initPos, Vector3 addPos, bool isReload, bool isNewUnit = false) { }
	public virtual void AddSpell (int spellType) { }
	public virtual int CurrentNumSpell () { return 0; }
	public virtual void DonateUnit (int unitType) { }
	public virtual void GetDonateUnit (int unitType, int unitLevel) { }
	public virtual void UnitLevelUp (int unitType, int unitLevel) { }
	#endregion

	#region Battle
	/// <summary>
	/// Null by default, so callers must check for it on screens without a battle.
	/// </summary>
	public virtual SoldierManager GetSoldierManager () { return null; }
	public virtual DefendUnitManager GetDefendUnitManager () { return null; }
	public virtual bool IsStopBattle () { return false; }
	public virtual int TownDamagePercentage () { return 0; }
	public virtual void ChangeLootableGold (int amount) { }
	public virtual void ChangeLootableWater (int amount) { }
	public virtual void ChangeLootableDarkWater (int amount) { }
	public virtual void ChangeTownObject (float strength, bool isTownHall = false) { }
	public virtual void HiddenDartBlowerShow () { }
	public virtual void UpdateTroopText (int soldierIndex) { }
	#endregion
}

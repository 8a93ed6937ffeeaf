/*
 * Runs two tests against a fresh engine: Start resets it, sends persistent data to a temp folder,
 * runs the manager's init to the end, fixes the server time and sets up a director showing a
 * screen of the requested type, plus a HUD. The first test builds the floor, path finder, tile map
 * and object manager in that order, places two buildings, then moves one and cancels it while
 * checking which tiles it holds. The second test checks values read from the trophy and soldier
 * reference tables.
 */
using System;
using System.IO;
using Boomlagoon.JSON;
using UnityEngine;
using Xunit;
using static GameTest;

public class VillageTests
{
	static readonly DateTime T0 = new DateTime(2024, 1, 1, 12, 0, 0);

	// A fresh engine, the reference tables read as the game reads them, and the director showing a screen.
	static T Start<T>() where T : BaseScreen
	{
		Engine.Reset();
		Engine.SetPersistentDataPath(Path.Combine(Path.GetTempPath(), "village-game-tests-t1"));
		var init = Manager.Instance.Init();
		// Draining the enumerator by hand runs the whole init coroutine at once, with no frame
		// loop, so the reference tables are loaded before Start returns.
		while (init.MoveNext()) { }
		SFSConnector.serverTime = T0;
		Global.isOnGameScreen = true;
		Global.isOnFightScreen = Global.isViewingOther = false;
		var director = new GameObject("Director").AddComponent<Director>();
		director.currentScreenId = (int)Director.ScreenId.GAME;
		director.currentScreen = new GameObject("GAME").AddComponent<T>();
		new GameObject("HUD").AddComponent<HUDUser>();
		return (T)director.currentScreen;
	}

	[Fact]
	public void BuildingTakesItsTilesAndFreesThemWhenMovedOrRemoved()
	{
		// When Player.Elsewhere() is true, the test returns at once and passes without any checks.
		if (Player.Elsewhere()) return;
		var screen = Start<GameScreen>();
		// The village as GameScreen sets it up: floor, path finder, tile map, objects.
		var floor = screen.floor = new GameObject("Floor", typeof(Floor)).GetComponent<Floor>();
		floor.Init(false, Floor.BG_Type.LEVEL4);
		screen.pathFinder = screen.gameObject.AddComponent<DijkstraFinder>();
		screen.pathFinder.Init(floor);
		screen.pathFinder.InitFloorMapWall();
		TileMap.GameInit(40, 40, floor);
		var objects = new GameObject("ObjectManager", typeof(ObjectManager)).GetComponent<ObjectManager>();
		objects.Init(floor);
		Art("Treasury/lvl1");
		Art("Construction/lvl3");
		// Parses a building at (x, y), adds it as placed, and returns the object found at the
		// index that Add gives back.
		Func<int, int, TileObject> load = (x, y) => objects.tileObjects[objects.Add(JSONObject.Parse(
			"{\"ty\":13,\"d\":false,\"ti\":[" + x + "," + y + ",0,1,false,\"2024/01/01 12:00:00\"]}"), TileObject.State.PLACED, objects.gameObject, false)];
		TileObject mine = load(30, 30), other = load(40, 40);
		// Writes both buildings into the path finder's maps, so this step has to come after both
		// are loaded.
		objects.AddObjectToFloorMap(screen.pathFinder.GetBaseMap(), screen.pathFinder.floorMapWithWall);
		// Takes a diagonal floor tile t to tile-map coordinates by subtracting the floor's
		// offsets, so one number serves as both x and y.
		Func<int, TileObject> onMap = t => TileMap.GetBuilding(t - floor.GetXTileOffset(), t - floor.GetYTileOffset());

		// A building at 30 holds tiles 30 to 32: 32 is taken and 33 is free.
		Assert.False(floor.IsEmptyTile(32, 32));
		Assert.True(floor.IsEmptyTile(33, 33));
		Assert.Same(mine, onMap(32));

		// Copied before the move, so the old position is still known when the floor and tile map
		// are updated.
		Tile from = mine.startTile.Clone();
		// Tiles 39 to 41 overlap the other building, which starts at 40.
		Assert.False(mine.SetStartTile(new Tile(39, 39)));   // onto the other mine
		Assert.False(mine.SetStartTile(new Tile(59, 59)));   // over the edge of the building area
		Assert.True(mine.SetStartTile(new Tile(50, 50)));
		// SetStartTile only changes the start tile; this call frees the old tiles and takes the
		// new ones.
		screen.ItemToNewPlace(from, mine.startTile, mine.NumTiles, mine);
		Assert.True(floor.IsEmptyTile(30, 30));
		Assert.False(floor.IsEmptyTile(52, 52));
		Assert.Null(onMap(30));
		Assert.Same(mine, onMap(52));
		Assert.Same(other, onMap(40));

		// Cancelling the first build: half the elixir back, the ground free to build on.
		HUDUser.Instance.SetMaxWaterCapacity(1000);
		mine.CancelUpgrade();
		Assert.Equal(75, HUDUser.Instance.GetWater());
		Assert.Equal(new[] { other }, objects.tileObjects);
		Assert.Null(onMap(50));
		Assert.True(floor.IsEmptyTile(50, 50));
	}

	[Fact]
	public void TrophyAndTroopTablesAreReadFromTheShippedReferences()
	{
		if (Player.Elsewhere()) return;
		Start<BaseScreen>();
		Assert.Equal(0.5f, TrophyReference.GetHigherByRange(-50));
		Assert.Equal(0.75f, TrophyReference.GetHigherByRange(150));
		Assert.Equal(0.05f, TrophyReference.GetLowerByRange(5000));   // past the last band: the last row

		SoldierReference giant = SoldierReference.Get((int)SoldierReference.UnitType.GIANT);
		Assert.Equal(5, giant.housingSpace);
		Assert.Equal(120, giant.trainingTimeSeconds);
		Assert.Equal(2, giant.preferredTarget);   // "Defenses"
		Assert.True(SoldierReference.Unlocked(3, 4));
		Assert.False(SoldierReference.Unlocked(3, 3));
		int group, space, attackTarget, preferred, bonus, damageType, soldierGroup;
		float damage, attackSpeed, hitTime, moveSpeed, strength, radius, stand, search, deathDamage;
		SoldierReference.SetUnitProperties(0, 2, out group, out space, out damage, out attackSpeed, out hitTime, out attackTarget, out moveSpeed,
			out strength, out preferred, out bonus, out damageType, out radius, out soldierGroup, out stand, out search, out deathDamage);
		Assert.Equal(new float[] { 11, 54, 16, 0.4f, 0.5f }, new[] { damage, strength, moveSpeed, stand, hitTime });

		// An unknown unit type gives null from Get, yet GetUnitMoveSpeed still returns a value.
		Assert.Null(SoldierReference.Get(99));
		Assert.Equal(24f, SoldierReference.GetUnitMoveSpeed(99));
	}
}

using System;
using System.Collections.Generic;
using System.IO;
using Boomlagoon.JSON;
using UnityEngine;
using Xunit;
using static GameTest;

public class BuildTests
{
	static readonly DateTime T0 = new DateTime(2024, 1, 1, 12, 0, 0);
	static GameScreen screen;

	// The village screen as GameScreen's loading steps build it: the interface, builders, floor, path finder, tile map
	// and storage helper, then the objects of the saved village. The town hall's share of gold and elixir is set by
	// the test: nothing in the code sets ObjectManager.townHallCapacity.
	static ObjectManager Village(string objects, int gold, int water, Action art, string tables = "")
	{
		Engine.Reset();
		Engine.SetPersistentDataPath(Path.Combine(Path.GetTempPath(), "village-game-tests-r2"));
		art();
		TextFileManager.SaveToFile("References", tables, false);   // the balancer's copy of the tables; empty: the shipped ones
		var init = Manager.Instance.Init();
		while (init.MoveNext()) { }
		SFSConnector.serverTime = T0;
		Global.isOnGameScreen = true;
		Global.isOnFightScreen = Global.isViewingOther = Global.isEditMode = Global.isScreenLoaded = false;
		ServerConfig.Init();
		InAppBillingAndroid.Init();
		UnityEngine.Object.Instantiate(Resources.Load("UIClouds")).name = "UIClouds";
		var director = new GameObject("Director");
		director.SetActive(false);
		Director.Instance = director.AddComponent<Director>();
		Director.Instance.currentScreenId = (int)Director.ScreenId.GAME;
		Director.Instance.currentScreen = screen = new GameObject("GAME").AddComponent<GameScreen>();
		new GameObject("SFSConnector").AddComponent<SFSConnector>();
		new GameObject("HUD").AddComponent<HUDUser>();
		WallSprites();
		ObstacleManager.LoadData(null, null, true);
		Obstacle.SaveRemovedObstacles();
		Manager.gameData.playerData = JSONObject.Parse("{\"Objects\":{\"bds\":[" + objects + "]}}");
		HUDUser.Instance.LoadData(JSONObject.Parse("{\"hInfo\":[1,0," + gold + "," + water + ",0,0,0,1]}"));
		HUDUser.Instance.SetMaxGoldCapacity(1000);
		HUDUser.Instance.SetMaxWaterCapacity(1000);
		BaseStorage.storages.Clear();
		BaseStorage.townHall = null;
		var ui = MyPoolManager.Spawn("GameScreenUI").GetComponent<UIManager>();
		ui.Init();
		ui.transform.Find("HUDTextCamera/Anchor/HUDRoot").GetComponent<HUDRoot>().Init();
		return Ground(screen);
	}

	// A building's art as its scripts find it: the level's sprite with a material, and for obstacles a sprite and its
	// shadow on the pooled prefab.
	static void Art(string prefab, int level, bool obstacle = false)
	{
		GameTest.Art(prefab + "/lvl" + level);
		if (!obstacle) return;
		var pooled = (GameObject)Resources.Load(PrefabReference.GetPath(prefab));
		pooled.AddComponent<ShadowClient>();
		pooled.AddComponent<ShadowClient>();
	}

	// The shadow layers' manager with the wall sprites of its bundle.
	static void WallSprites()
	{
		var shadows = new GameObject("ShadowManager").AddComponent<ShadowManager>();
		shadows.shadows = new List<ShadowReceiver>();
		shadows.namesPrefab = new[] { "lvl01_pillar", "lvl01_left", "lvl01_right", "lvl01_both", "lvl02_pillar", "lvl02_left", "lvl02_right", "lvl02_both" };
		shadows.textures = Array.ConvertAll(shadows.namesPrefab, n => new Sprite { name = n, texture = new Texture2D(), textureRect = new Rect(0, 0, 8, 8) });
	}

	// Taps a button under the selected object, as the player does; false when the object does not offer it.
	static bool Tap(TileObject obj, UIObjectInfo.ButtonType button)
	{
		UIObjectInfo.Instance.Show(obj, true);
		GameObject shown = UIObjectInfo.Instance.transform.Find("Buttons/" + button).gameObject;
		if (!shown.activeSelf) return false;
		shown.SendMessage("OnClick");
		return true;
	}

	static string Drawn(TileObject wall)
	{
		return wall.GetComponentInChildren<ShadowClient>().sprite.name;
	}

	[Fact]
	public void ObstaclesGrowBackOneEveryEightHoursUpToForty()
	{
		if (Player.Elsewhere()) return;
		var bushes = new List<string>();
		for (int i = 0; i < 38; i++)
			bushes.Add(Record(TileObject.Type.MUSHROOM, 22 + 3 * (i % 13), 22 + 3 * (i / 13), BuildingReference.ListType.OBSTACLES));
		var objects = Village(string.Join(",", bushes), 0, 0, () => {
			foreach (string tree in new[] { "Bush2", "Bush1", "Tree", "DeadPalm", "CamelSkeleton", "MiniPalm", "PalmTree", "PalmGroup" }) {
				Art(tree, 0, true);
				Art(tree, 1, true);
			}
		});

		// 17 hours since the clock started: two grow at once, and the clock keeps the hour left over.
		ObstacleManager.LoadData("2024/01/01 12:00:00", "null", true);
		SFSConnector.serverTime = T0.AddHours(17);
		new GameObject("ObstacleManager").AddComponent<ObstacleManager>().Init();
		Assert.Equal(40, objects.tileObjects.Count);
		Assert.Equal(T0.AddHours(16), ObstacleManager.startRespawnTime);
		foreach (TileObject grown in objects.tileObjects.GetRange(38, 2))
		{
			Assert.True(grown.IsObstacle());
			Assert.True(ObstacleReference.spawnTrees.Contains((ObstacleReference)grown.reference));
			Assert.False(screen.floor.IsEmptyTile(grown.startTile.xPos, grown.startTile.yPos));
		}
		Assert.True(ObjectManager.canSave);

		// Another eight hours at forty: nothing grows and the clock stops until the next removal.
		SFSConnector.serverTime = T0.AddHours(25);
		Engine.Run(160);
		Assert.Equal(40, objects.tileObjects.Count);
		Assert.Null(ObstacleManager.startRespawnTime);
	}

	[Fact]
	public void WallsJoinTheirNeighboursAndARowIsUpgradedTogether()
	{
		if (Player.Elsewhere()) return;
		// The tables with a second wall level (200 gold), as the balancer may send them.
		string tables = ((TextAsset)Resources.Load("Datafiles/References", typeof(TextAsset))).text
			.Replace("Wall,7,1,50,0,0,0,0,6,0,300,0,1,1,", "Wall,7,1,50,0,0,0,0,6,0,300,0,1,2,")
			.Replace("[DefensiveBuildings]", "Wall,7,2,200,0,0,0,0,6,0,500,0,1,2,1,0,Wall,WALL,1,0,0,0,0,0,0,0\n[DefensiveBuildings]");
		Func<int, int, string> wall = (x, y) => Record(TileObject.Type.WALL, x, y, BuildingReference.ListType.DEFENSES);
		var objects = Village(Record(TileObject.Type.BUILDERS_HUT, 40, 40, BuildingReference.ListType.RESOURCES) + "," +
			wall(30, 35) + "," + wall(31, 35) + "," + wall(32, 35) + "," + wall(32, 34) + "," + wall(36, 36), 500, 0,
			() => { Art("Wall", 1); Art("Wall", 2); }, tables);
		List<TileObject> walls = objects.tileObjects.GetRange(1, 5);

		// A wall joins the wall at x + 1 ("right") and the one at y - 1 ("left").
		Assert.Equal(new[] { "lvl01_right", "lvl01_right", "lvl01_left", "lvl01_pillar", "lvl01_pillar" }, walls.ConvertAll(Drawn));
		Assert.False(Tap(walls[4], UIObjectInfo.ButtonType.SELECT_ROW));

		// The row through (31,35) is picked up: three walls at 200 gold each.
		Assert.True(Tap(walls[1], UIObjectInfo.ButtonType.SELECT_ROW));
		WallMover row = objects.wallMover;
		Assert.True(row.IsActive());
		Assert.Equal(600, row.GetUpgradeGoldCost());
		Assert.True(Tap(row, UIObjectInfo.ButtonType.UPGRADE_MULTI_WALL_GOLD));
		Assert.True(UIPopup.Instance.IsPopupOpen(UIPopup.PopupType.PURCHASE_RESOURCE));
		Assert.Equal(500, HUDUser.Instance.GetGold());
		UIPopup.Instance.CloseAll();

		HUDUser.Instance.SetGoldViewOther(700);
		Assert.True(Tap(row, UIObjectInfo.ButtonType.UPGRADE_MULTI_WALL_GOLD));
		Assert.Equal(100, HUDUser.Instance.GetGold());
		Assert.Equal(new[] { 2, 2, 2, 1, 1 }, walls.ConvertAll(w => w.level));

		// Put down where it was, the row joins its neighbours again with the new level's sprites.
		row.Release();
		Assert.Equal(new[] { "lvl02_right", "lvl02_right", "lvl02_left", "lvl01_pillar", "lvl01_pillar" }, walls.ConvertAll(Drawn));
	}

	[Fact]
	public void BuiltStoragesAddTheirCapacityShareTheGoldFreeTheirBuildersAndYieldARaidShare()
	{
		if (Player.Elsewhere()) return;
		var objects = Village(Record(TileObject.Type.BUILDERS_HUT, 40, 40, BuildingReference.ListType.RESOURCES) + "," +
			Record(TileObject.Type.TOWN_HALL, 45, 45, BuildingReference.ListType.RESOURCES) + "," +
			Record(TileObject.Type.GOLD_STORAGE, 30, 30, BuildingReference.ListType.RESOURCES, "2024/01/01 12:00:00") + "," +
			Record(TileObject.Type.GOLD_STORAGE, 34, 30, BuildingReference.ListType.RESOURCES, "2024/01/01 12:00:30"), 2001, 0,
			() => { Art("GoldChest", 1); Art("TownHall", 1); });
		var townHall = (TownHall)objects.tileObjects[1];
		TileObject first = objects.tileObjects[2], second = objects.tileObjects[3];

		// Two builds and one builder's hut; the level 1 town hall holds up to 1000 of the gold.
		Assert.Equal(0, screen.NumFreeBuilder());
		Assert.Equal(1, HUDUser.Instance.GetTownHallLevel());
		Assert.Equal(1000, townHall.currentGoldCap);
		Assert.Equal(1000, HUDUser.Instance.GetMaxGoldCapacity());

		// Each storage built (60 s) adds its 1500 and takes its share of what the town hall does not hold;
		// the last takes the odd coin.
		SFSConnector.serverTime = T0.AddSeconds(60);
		Engine.Run(10);
		Assert.Equal(2500, HUDUser.Instance.GetMaxGoldCapacity());
		Assert.Equal(1001, first.currentCapacity);
		Assert.Equal(0, screen.NumFreeBuilder());
		SFSConnector.serverTime = T0.AddSeconds(90);
		Engine.Run(10);
		Assert.Equal(4000, HUDUser.Instance.GetMaxGoldCapacity());
		Assert.Equal(new[] { 500, 501 }, new[] { first.currentCapacity, second.currentCapacity });
		Assert.Equal(1, screen.NumFreeBuilder());

		// Gold stops at the capacity, and no storage holds more than its own.
		HUDUser.Instance.AddResource(HUDUser.UseResource.GOLD, 10000);
		screen.baseStorage.UpdateStorageCapacity(TileObject.Type.GOLD_STORAGE);
		Assert.Equal(4000, HUDUser.Instance.GetGold());
		Assert.Equal(new[] { 1500, 1500 }, new[] { first.currentCapacity, second.currentCapacity });

		// Raided as a town hall 10 village of 4000 gold: each storage yields min(400000 x its part, 10% of it) = 150, and
		// a hit of a quarter of its 400 hit points takes a quarter of that.
		FightScreen.isCampaign = FightScreen.isWar = FightScreen.isReplay = false;
		FightScreen.opponentGold = 4000;
		FightScreen.goldDeductFromDefender = 0;
		objects.CloneToFloorMap(screen.pathFinder.GetBaseMap(), new List<TileNode>(), 1f, 10, new GameObject("FightScreen").AddComponent<FightScreen>());
		Assert.Equal(150, first.lootableCapacity);
		Assert.Equal(1000, townHall.lootableCapacity);
		first.StealResource(100);
		Assert.Equal(37, FightScreen.goldDeductFromDefender);
		Assert.Equal(new[] { 113, 1463 }, new[] { first.lootableCapacity, first.currentCapacity });
	}
}

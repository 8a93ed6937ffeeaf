using System;
using System.IO;
using System.Linq;
using Boomlagoon.JSON;
using UnityEngine;
using Xunit;

public class CombatTests
{
	// An attack on this village as the game starts one: the reference tables, the opponent's buildings
	// ([type, list, level, x, y] on floor tiles), the fight screen made by the director.
	static FightScreen Fight(params int[][] buildings)
	{
		Engine.Reset();
		Global.Reset();   // the game's flags as a new session starts (no popup animating, ...)
		Engine.SetPersistentDataPath(Path.Combine(Path.GetTempPath(), "village-game-tests-r5"));
		var init = Manager.Instance.Init();
		while (init.MoveNext()) { }
		SFSConnector.serverTime = new DateTime(2024, 1, 1, 12, 0, 0);
		new GameObject("HUD").AddComponent<HUDUser>();
		var director = new GameObject("Director").AddComponent<Director>();
		director.enabled = false;   // no splash: the test sets the screen
		foreach (string art in new[] { "TownHall/lvl3", "BombThrower/lvl1", "ArchersNest/lvl1", "StickofTNT/lvl1", "CrateofTNT/lvl1", "DestroyedBuildings/lvl1" })
		{
			var prefab = (GameObject)Resources.Load(Global.prefabBuilding + art);
			prefab.GetComponent<BuildingPrefabData>().buildingSprite.GetComponent<Renderer>().sharedMaterial = new Material();
		}
		FightScreen.ResetStaticVars();
		string village = "{\"bds\":[" + string.Join(",", buildings.Select(b =>
			"{\"ty\":" + b[0] + ",\"d\":false,\"ti\":[" + b[3] + "," + b[4] + "," + b[1] + "," + b[2] + ",false,\"null\"]}")) + "]}";
		FightScreen.SetOpponent(JSONObject.Parse(village), "opp", "Opponent", 3, "", "", 0, 100, 1000, 1000, 0, false, 0, 0, 0, 1, null, new[] { 10, 20, 30, -10 });
		director.SetScreen((int)Director.ScreenId.FIGHT);
		// The last building loaded starts the screen's after-load step: tile map, path finder, targets.
		// Its UI part stops headless (FightUIManager needs the village's UIManager), after all that.
		Engine.Run(2);
		var screen = (FightScreen)director.currentScreen;
		Assert.NotNull(screen.pathFinder);
		return screen;
	}

	// A troop dropped on a floor tile as the soldier manager adds it (it lands within that tile).
	static SoldierBaseObject Troop(FightScreen screen, int type, int x, int y)
	{
		screen.SoldierManager.AddSoldier(screen.floor.TileToWorld(x, y), type, 1);
		var troops = screen.SoldierManager.GetComponentsInChildren<SoldierBaseObject>();
		return troops[troops.Length - 1];
	}

	// Frames of the fight as FightScreen.DoUpdate runs them; troops walk only if asked.
	static void Run(FightScreen screen, float seconds, bool troopsMove = false)
	{
		UniTouch touch = null;
		for (int i = 0; i < seconds * 30; i++)
		{
			Engine.Frame();
			screen.ObjectManager.DoUpdate(Time.deltaTime, new UniTouch[1], 0, true, ref touch);
			if (troopsMove)
				screen.SoldierManager.DoUpdate();
		}
	}

	// Until the defence, which looks for troops every 0.1 s after a first random wait, sees one.
	static void Trigger(FightScreen screen, DefensiveBuilding defence)
	{
		for (int i = 0; i < 40 && !defence.isAttack; i++)
			Run(screen, 1f / 30);
		Assert.True(defence.isAttack);
	}

	static BuildingEventData[] Events(TileObject building, int action) =>
		BattleEvent.buildingEvents.Where(e => e.objectIndex == building.GetIndex() && e.actionType == action).ToArray();

	[Fact]
	public void MortarFiresAtTheNearestTroopOutsideItsBlindSpotAndSwitchesWhenItDies()
	{
		if (Player.Elsewhere()) return;
		// Mortar on tiles 56-58 (the village's last row is 61), reach 4 to 11 tiles; troops in the drop zone.
		FightScreen screen = Fight(new[] { 2, 1, 1, 56, 56 });
		var mortar = (DefensiveBuilding)screen.ObjectManager.tileObjects[0];
		Troop(screen, 0, 57, 60);   // too close
		SoldierBaseObject near = Troop(screen, 0, 57, 62), far = Troop(screen, 0, 57, 64);
		Troop(screen, 0, 45, 63);   // out of reach

		Trigger(screen, mortar);
		Assert.Equal(new[] { near.GetUnitEventId() }, Events(mortar, 0).Select(e => e.unitIndex));

		// Its target dies before the first shot (1 s after sighting): it stops, pauses 0.3 s and takes
		// the next nearest in reach, never the one too close.
		near.GetHit(100);
		Run(screen, 2f);
		Assert.Single(Events(mortar, 1));
		Assert.Equal(new[] { near.GetUnitEventId(), far.GetUnitEventId() }, Events(mortar, 0).Select(e => e.unitIndex));
		Assert.True(mortar.isAttack);
	}

	[Fact]
	public void BombBlowsUpUnderTroopsHurtingThoseWithinItsRadiusAndAGiantBombKillsThem()
	{
		if (Player.Elsewhere()) return;
		// Bomb on tile (30,30): set off within 1.5 tiles, 24 damage within 1.5 tiles' height after 1 s.
		// Giant bomb on tiles (40-41,40-41): 175 damage.
		FightScreen screen = Fight(new[] { 8, 1, 1, 30, 30 }, new[] { 10, 1, 1, 40, 40 }, new[] { 27, 0, 3, 50, 50 });
		var bomb = (DefensiveBuilding)screen.ObjectManager.tileObjects[0];
		var giantBomb = (DefensiveBuilding)screen.ObjectManager.tileObjects[1];
		SoldierBaseObject onIt = Troop(screen, 0, 31, 30), beside = Troop(screen, 0, 30, 31), away = Troop(screen, 0, 30, 33);
		Trigger(screen, bomb);
		Run(screen, 0.9f);
		Assert.Equal(45, onIt.GetUnitCurrentHP());   // the fuse burns
		Run(screen, 0.2f);
		Assert.Equal(new[] { 21, 21, 45 }, new[] { onIt, beside, away }.Select(t => t.GetUnitCurrentHP()));
		Assert.True(bomb.isBroken);
		Assert.False(bomb.IsExist());
		Assert.Single(Events(bomb, 0));

		// The giant bomb (175) kills the troop on it: the replay records the hit and the troop vanishing.
		SoldierBaseObject victim = Troop(screen, 0, 41, 41);
		Run(screen, 2.5f);
		Assert.True(giantBomb.isBroken);
		Assert.True(victim.IsDie());
		var record = BattleEvent.troopEvents.Where(e => e.unitIndex == victim.GetUnitEventId() && e.action >= 5).ToArray();
		Assert.Equal(new[] { (5, -175f), (7, 0f) }, record.Select(e => (e.action, e.hitDamage)));
	}

	[Fact]
	public void LightningStrikesSixTimesNearItsTileHittingEachBuildingInReachOnceAStrike()
	{
		if (Player.Elsewhere()) return;
		// Town hall level 3 (1850 hit points) on tiles 40-43, archer tower on 46-48.
		FightScreen screen = Fight(new[] { 27, 0, 3, 40, 40 }, new[] { 1, 1, 1, 46, 40 });
		TileObject townHall = screen.ObjectManager.tileObjects[0], tower = screen.ObjectManager.tileObjects[1];
		int loot = screen.lootableGold;
		UnitTrainingManager.SetUnitLevel(16, 1);
		screen.SoldierManager.SetSoldier(16, 0);   // lightning: 6 strikes of 300, 0.4 s apart, within a tile of (41,41)
		screen.SoldierManager.StartSpell(screen.floor.TileToWorld(41, 41));
		Assert.Single(BattleEvent.spellEvents);

		Run(screen, 2.1f);
		Assert.Equal(new[] { 300f }, Events(townHall, 2).Select(e => e.hitDamage));
		Run(screen, 2.5f);
		Assert.Equal(Enumerable.Repeat(300f, 6), Events(townHall, 2).Select(e => e.hitDamage));
		Assert.Empty(Events(tower, 2));
		Assert.True(townHall.IsExist());
		Assert.Null(screen.SoldierManager.GetComponent<SpellStrike>());
		// Each strike loots its share of the town hall's 10000: (int)(300 / 1850 * 10000).
		Assert.Equal(6 * 1621, screen.lootedGold);
		Assert.Equal(loot, screen.lootableGold + screen.lootedGold);
	}

	[Fact]
	public void KingsSkillHealsAndBoostsHimForItsTimeAndQueensCloakHidesHerFromDefences()
	{
		if (Player.Elsewhere()) return;
		// Archer tower on tiles 40-42 (reach 10, ground and air); the heroes drop in its reach.
		FightScreen screen = Fight(new[] { 1, 1, 1, 40, 40 });
		var tower = (DefensiveBuilding)screen.ObjectManager.tileObjects[0];
		UnitTrainingManager.SetHeroHitPoint(0, 1445);
		UnitTrainingManager.SetHeroHitPoint(1, 580);
		SoldierBaseObject king = Troop(screen, 14, 41, 60);   // out of reach
		SoldierBaseObject queen = Troop(screen, 15, 41, 47);
		king.GetHit(1000);

		// Iron Fist, level 1: 500 health back, +100 damage for 10 s. Royal Cloak: hidden for 5 s.
		screen.SpawnHeroSkill(0, 1);
		screen.SpawnHeroSkill(1, 1);
		Assert.Equal(945, king.GetUnitCurrentHP());
		Assert.Equal(100f, king.GetHitDamage());
		Run(screen, 4f);
		Assert.False(tower.isAttack);
		Run(screen, 2f);
		Assert.True(tower.isAttack);
		Assert.Equal(queen.GetUnitEventId(), Events(tower, 0).Single().unitIndex);
		Run(screen, 4.5f);
		Assert.Equal(0f, king.GetHitDamage());
	}

	[Fact]
	public void BarbarianWalksToItsFavouriteBuildingAndStrikesItOnceASecond()
	{
		if (Player.Elsewhere()) return;
		// Archer tower on tiles 46-48, town hall (an "other building", the barbarian's favourite) on 40-43;
		// the barbarian (8 a hit, a swing a second) drops beside the tower, 2 tiles from the town hall.
		FightScreen screen = Fight(new[] { 1, 1, 1, 46, 40 }, new[] { 27, 0, 3, 40, 40 });
		TileObject tower = screen.ObjectManager.tileObjects[0], townHall = screen.ObjectManager.tileObjects[1];
		SoldierBaseObject barbarian = Troop(screen, 0, 45, 43);
		Vector3 dropped = barbarian.GetCurrentPos();
		Run(screen, 2f, troopsMove: true);
		Assert.Equal(UnitBaseObject.State.ATTACK, barbarian.state);
		Assert.NotEqual(dropped, barbarian.GetCurrentPos());
		Assert.Single(Events(townHall, 2));
		Run(screen, 3.5f, troopsMove: true);
		Assert.Equal(new[] { 8f, 8f, 8f, 8f }, Events(townHall, 2).Select(e => e.hitDamage));
		Assert.Empty(Events(tower, 2));
	}
}

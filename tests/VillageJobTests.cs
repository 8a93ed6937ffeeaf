using System;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;
using static TileObject.Type;

// The village's jobs, from the game screen that the start reaches, done as a user does them.
public class VillageJobTests
{
	// The player's figures as the server stand-in keeps them: HUD.hInfo (level, exp, gold, water, dark water, gems, trophies, town hall level).
	static JsonArray Kept(GameServer.Server server) { return (JsonArray)JsonNode.Parse(Assert.Single(server.Accounts.Values).GameState)["HUD"]["hInfo"]; }

	// The army the server stand-in keeps: troops and spells by type.
	static JsonArray Units(GameServer.Server server) { return (JsonArray)JsonNode.Parse(Assert.Single(server.Accounts.Values).GameState)["Units"]["units"]; }

	// The buildings the server stand-in keeps: type and level, in the village's order.
	static string KeptBuildings(GameServer.Server server)
	{
		var list = new System.Collections.Generic.List<string>();
		foreach (JsonNode b in (JsonArray)JsonNode.Parse(Assert.Single(server.Accounts.Values).GameState)["Objects"]["bds"]) list.Add((TileObject.Type)(int)b["ty"] + ":" + b["ti"][3]);
		return string.Join(" ", list);
	}

	[Fact]
	public void CollectorsFillOverTimeAndATapMovesWhatTheStoragesCanTakeIntoTheHud()
	{
		if (Player.Elsewhere()) return;
		GameServer.Server server = Player.Village("collect");
		try
		{
			HUDUser hud = HUDUser.Instance;
			var mine = (BaseResourceBuilding)Player.Building(GOLD_MINE);
			var collector = (BaseResourceBuilding)Player.Building(ELIXIR_COLLECTOR);
			// With nothing to collect a tap selects the collector, and a tap on the ground puts it down.
			Player.Tap(collector);
			Assert.Equal((true, collector), (collector.IsSelected(), ObjectManager.Instance.currentObject));
			Player.Tap(Director.Instance.currentScreen.floor.TileToWorld(25, 25));
			Assert.Equal((false, null), (collector.IsSelected(), ObjectManager.Instance.currentObject));
			Player.Wait(server, TimeSpan.FromHours(1));   // 200 of each made
			Player.StillThere();   // half an hour on, the game asks
			Assert.True(mine.PassCollectMarkPoint());
			Player.Tap(mine);
			Assert.Equal((950, 750), (hud.GetGold(), hud.GetWater()));

			Player.Wait(server, TimeSpan.FromHours(4));   // both full: 500 each
			Player.StillThere();   // an hour after the answer, the game asks again
			Player.Tap(mine);
			Player.Tap(collector);
			Assert.Equal((1000, 1000), (hud.GetGold(), hud.GetWater()));
			Assert.Equal((450, 250), (mine.currentCapacity, collector.currentCapacity));   // what the storages could not take stays
			Player.Wait(server, TimeSpan.FromSeconds(31));   // the village is saved every 30 seconds
			Assert.True(Player.RunUntil(() => (int)Kept(server)[2] == 1000 && (int)Kept(server)[3] == 1000, 30));
		}
		finally { server.Stop(); }
	}

	const string MainUI = "MiscObjects/Director/Container/GameScreen/GameScreenUI/Camera/Anchor/Panel/MainUI/";

	public static Transform Card(Shop tab, TileObject.Type type) { return tab.table.children.Find(t => TileObject.StringToEnumType(Utils.RemoveSortCharacters(t.name)) == type); }
	static string Label(Transform t, string path) { return t.Find(path).GetComponent<UILabel>().text; }

	// The shop's tab of a category, from the HUD's shop button.
	public static Shop ShopTab(string category)
	{
		Player.Click(MainUI + "BottomRight/BtnShop", "OpenShop");
		Player.Click(UIManager.Instance.uiShop.shopPopup.transform.Find("Anchor/Container/Categories/" + category).GetComponent<UIButtonMessage>());
		UIShop shop = UIManager.Instance.uiShop;
		return category == "Defenses" ? shop.uiShopDefenses : category == "Army" ? shop.uiShopArmy : category == "Resources" ? shop.uiShopResources : (Shop)shop.uiShopDecorations;
	}

	// A card bought (a tap turns it, the next buys), then its place confirmed where the shop put it, or where it is
	// dragged to first (this many tiles along x and y).
	public static TileObject Buy(string category, TileObject.Type type, int x = 0, int y = 0)
	{
		UIButtonMessage card = Card(ShopTab(category), type).GetComponent<UIButtonMessage>();
		Player.Click(card);
		Player.Click(card);
		TileObject bought = ObjectManager.Instance.tempTileObject;
		if (x != 0 || y != 0) Player.Drag(bought.GetCenterTilePos(), bought.GetCenterTilePos() + Director.Instance.currentScreen.floor.TileToWorld(x, y) - Director.Instance.currentScreen.floor.TileToWorld(0, 0));
		Player.Click(GameObject.Find("BtnConfirm").GetComponent<HUDButton>().buttonMessage);
		return bought;
	}

	// The action button of the selected building (UIObjectInfo).
	public static UIButtonMessage Action(UIObjectInfo.ButtonType type) { return UIManager.Instance.transform.Find("Camera/Anchor/PanelPopup/UIObjectInfoPanel/Buttons/" + type).GetComponent<UIButtonMessage>(); }

	[Fact]
	public void TheShopListsWhatTheTownHallAllowsAndABoughtBuildingIsPaidBuiltByAFreeBuilderOrAtOnceForGems()
	{
		if (Player.Elsewhere()) return;
		GameServer.Server server = Player.Village("build");
		try
		{
			HUDUser hud = HUDUser.Instance;
			Transform cannon = Card(ShopTab("Defenses"), CANNON);
			Assert.Equal(("0/2", "250"), (Label(cannon, "Display/FrontDisplay/Count"), Label(cannon, "Display/FrontDisplay/Price/Label")));
			Player.Click(UIManager.Instance.uiShop.uiShopDefenses.shopPopup.transform.Find("UICamera/Anchor/Panel/TopPanel/BtnClose").GetComponent<UIButtonMessage>());

			// Bought and confirmed: paid, and the one builder takes it until its minute is up.
			TileObject first = Buy("Defenses", CANNON);
			Assert.Equal((CANNON, 500, true, 0), (first.type, hud.GetGold(), first.IsInConstruction, Director.Instance.currentScreen.NumFreeBuilder()));
			Player.Wait(server, TimeSpan.FromSeconds(61));
			Assert.Equal((false, 1), (first.IsInConstruction, Director.Instance.currentScreen.NumFreeBuilder()));

			// The archer tower is finished at once for gems: a tap on it, its finish-now button, the price confirmed.
			TileObject tower = Buy("Defenses", ARCHER_TOWER);
			Assert.True(tower.IsInConstruction);
			Player.Select(tower);
			Player.Click(Action(UIObjectInfo.ButtonType.FINISH_NOW));
			Player.Click(Player.Popup("PopupFinishNow/FinishNowPanel/BtnFinishNow"));
			Assert.Equal((false, 250, 249), (tower.IsInConstruction, hud.GetGold(), hud.GetGem()));
			Player.Wait(server, TimeSpan.FromSeconds(31));
			Assert.True(Player.RunUntil(() => KeptBuildings(server).EndsWith("CANNON:1 ARCHER_TOWER:1"), 30), KeptBuildings(server));

			// The second builder's hut costs 500 gems: too few, the player is sent to the gems and leaves it unpaid; the
			// village saved meanwhile and the hut cancelled, it is not there at the next start.
			TileObject hut = Buy("Resources", BUILDERS_HUT);
			Assert.True(UIPopup.Instance.IsPopupOpen(UIPopup.PopupType.OPEN_SHOP_TREASURE));
			Assert.Equal(249, hud.GetGem());
			Player.Click(Player.Popup("PopupNotEnough/BtnClose"));
			Player.Wait(server, TimeSpan.FromSeconds(31));
			Player.Click(hut.BtnCancel.buttonMessage);
			Assert.Null(ObjectManager.Instance.tempTileObject);

			// Short of gold, with the gems too few for what is missing: the treasure shop is offered.
			hud.SetGem(0);
			Buy("Resources", ELIXIR_STORAGE);
			Player.Click(Player.Popup("PopupPurchaseResource/BtnOK"));
			Assert.True(UIPopup.Instance.IsPopupOpen(UIPopup.PopupType.OPEN_SHOP_TREASURE));
		}
		finally { server.Stop(); }
		Assert.Equal(1, (int)Player.Again(typeof(VillageJobTests), nameof(Huts)));
	}

	// The next start: its builders' huts.
	public static int Huts()
	{
		GameServer.Server server = Player.Returning("build");
		try { return ObjectManager.Instance.tileObjects.Count(o => o.type == BUILDERS_HUT); }
		finally { server.Stop(); }
	}

	// A tap on the building, its upgrade button, then the upgrade popup's button.
	public static void Upgrade(TileObject building, UIObjectInfo.ButtonType button)
	{
		Player.Select(building);
		Player.Click(Action(button));
		Player.Click(Player.Popup("PopupInfo/UpgradeInfo/UpgradeBtn"));
	}

	[Fact]
	public void AnUpgradeIsPaidTakesABuilderRaisesTheLevelWhenDoneAndTheTownHallsLetsTheShopOfferMore()
	{
		if (Player.Elsewhere()) return;
		GameServer.Server server = Player.Village("upgrade");
		try
		{
			HUDUser hud = HUDUser.Instance;
			TileObject mine = Player.Building(GOLD_MINE);
			Upgrade(mine, UIObjectInfo.ButtonType.UPGRADE_ELIXIR);
			Assert.Equal((450, true, 1, 0), (hud.GetWater(), mine.IsInConstruction, mine.level, Director.Instance.currentScreen.NumFreeBuilder()));
			Player.Wait(server, TimeSpan.FromSeconds(301));
			Assert.Equal((false, 2, 1), (mine.IsInConstruction, mine.level, Director.Instance.currentScreen.NumFreeBuilder()));

			// The town hall's 1000 gold: the 250 missing are bought for gems, then its level 2 comes after 5 seconds.
			TileObject townHall = Player.Building(TOWN_HALL);
			Upgrade(townHall, UIObjectInfo.ButtonType.UPGRADE_GOLD);
			Player.Click(Player.Popup("PopupPurchaseResource/BtnOK"));
			Assert.Equal((0, 248, true), (hud.GetGold(), hud.GetGem(), townHall.IsInConstruction));
			Player.Wait(server, TimeSpan.FromSeconds(6));
			Assert.Equal((2, 2), (townHall.level, hud.GetTownHallLevel()));
			Assert.Equal(2500, hud.GetMaxGoldCapacity());
			Assert.Equal("1/2", Label(Card(ShopTab("Resources"), GOLD_MINE), "Display/FrontDisplay/Count"));
			Player.Wait(server, TimeSpan.FromSeconds(31));
			Assert.True(Player.RunUntil(() => KeptBuildings(server).StartsWith("TOWN_HALL:2 BUILDERS_HUT:1 GOLD_MINE:2") && (int)Kept(server)[7] == 2, 30), KeptBuildings(server));
		}
		finally { server.Stop(); }
	}

	[Fact]
	public void RemovingAnObstacleCostsItsResourceAndABuilderAndFreesItsTilesWhenDone()
	{
		if (Player.Elsewhere()) return;
		GameServer.Server server = Player.Village("obstacle");
		try
		{
			BaseScreen screen = Director.Instance.currentScreen;
			TileObject rock = Player.Building(SMALL_STONE1);
			Player.Select(rock);
			Assert.False(Action(UIObjectInfo.ButtonType.REMOVE_ELIXIR).gameObject.activeSelf);   // a rock takes gold
			Player.Click(Action(UIObjectInfo.ButtonType.REMOVE_GOLD));
			Assert.Equal((250, true, 0), (HUDUser.Instance.GetGold(), rock.IsInConstruction, screen.NumFreeBuilder()));
			Assert.False(screen.floor.IsEmptyTile(31, 31));

			// The only builder is busy: the bush (100 elixir) offers to finish the rock for gems instead, and costs nothing.
			TileObject bush = Player.Building(BUSH);
			Player.Select(bush);
			Player.Click(Action(UIObjectInfo.ButtonType.REMOVE_ELIXIR));
			Assert.True(UIPopup.Instance.IsPopupOpen(UIPopup.PopupType.FREE_BUILDER));
			Assert.Equal((750, false), (HUDUser.Instance.GetWater(), bush.IsInConstruction));
			Player.Click(Player.Popup("PopupFreeBuilder/BtnClose"));

			// Cancelled, the gold comes back and the builder is free; removed again, it is gone after its 10 seconds.
			Player.Select(rock);
			Player.Click(Action(UIObjectInfo.ButtonType.CANCEL));
			Assert.Equal((750, false, 1), (HUDUser.Instance.GetGold(), rock.IsInConstruction, screen.NumFreeBuilder()));
			Player.Select(rock);
			Player.Click(Action(UIObjectInfo.ButtonType.REMOVE_GOLD));
			Player.Wait(server, TimeSpan.FromSeconds(11));
			Assert.DoesNotContain(rock, ObjectManager.Instance.tileObjects);
			Assert.Equal((true, true, 1), (screen.floor.IsEmptyTile(30, 30), screen.floor.IsEmptyTile(31, 31), screen.NumFreeBuilder()));
			Assert.Equal(5, (int)HUDUser.Instance.Save().GetArray("hInfo")[1].Number);   // its experience
			Assert.InRange(HUDUser.Instance.GetGem(), 250, 253);   // and up to three gems found under it
			Player.Wait(server, TimeSpan.FromSeconds(31));
			Assert.True(Player.RunUntil(() => !KeptBuildings(server).Contains("SMALL_STONE1"), 30), KeptBuildings(server));

			// The bush's removal under way when the village is saved (a shield bought), its end comes while the next start loads.
			Player.Select(bush);
			Player.Click(Action(UIObjectInfo.ButtonType.REMOVE_ELIXIR));
			Player.Click(MainUI + "TopCenter/Shield/BtnAddShield", "OpenShopShield");
			Player.Click(UIManager.Instance.uiShop.uiShopShield.table.children.Find(t => t.name.EndsWith("_SHIELD_1_DAY")).GetComponent<UIButtonMessage>());
			Player.Click(UnityEngine.Object.FindObjectOfType<UIPopupPurchaseSheild>().transform.Find("FinishNowPanel/BtnFinishNow").GetComponent<UIButtonMessage>());
			Assert.True(Player.RunUntil(() => KeptBuildings(server).Contains("BUSH"), 30), KeptBuildings(server));
		}
		finally { server.Stop(); }
		Assert.Equal("BUILDERS_HUT:1 CLAN_CASTLE:1 ELIXIR_COLLECTOR:1 GOLD_MINE:1 TOWN_HALL:1, 1 free builder", Player.Again(typeof(VillageJobTests), nameof(WithoutObstacles)));
	}

	// The next start, an hour on: the village as it loads, then as the server keeps it.
	public static string WithoutObstacles()
	{
		GameServer.Server server = Player.Returning("obstacle", TimeSpan.FromHours(1));
		try
		{
			ShopTab("Defenses");   // a live village: the shop opens
			string loaded = string.Join(" ", ObjectManager.Instance.tileObjects.Select(o => o.type + ":" + o.level).OrderBy(o => o));
			Player.Wait(server, TimeSpan.FromSeconds(31));
			Assert.True(Player.RunUntil(() => !KeptBuildings(server).Contains("BUSH"), 30), KeptBuildings(server));
			return loaded + ", " + Director.Instance.currentScreen.NumFreeBuilder() + " free builder";
		}
		finally { server.Stop(); }
	}

	[Fact]
	public void EditingTheVillage()
	{
		if (Player.Elsewhere()) return;
		GameServer.Server server = Player.Village("edit");
		try
		{
			BaseScreen screen = Director.Instance.currentScreen;
			TileObject mine = Player.Building(GOLD_MINE);
			// Tapped to select it, then dragged five tiles back along x: it stands there, and its old tiles are free.
			Player.Select(mine);
			Player.Drag(mine.GetCenterTilePos(), mine.GetCenterTilePos() + screen.floor.TileToWorld(0, 0) - screen.floor.TileToWorld(5, 0));
			Assert.Equal((29, 39), (mine.startTile.xPos, mine.startTile.yPos));
			Assert.True(screen.floor.IsEmptyTile(35, 40));
			Assert.False(screen.floor.IsEmptyTile(30, 40));

			// The edit-village screen: the home layout edited (the collector dragged away) and saved to the server.
			TileObject collector = Player.Building(ELIXIR_COLLECTOR);
			Player.Click(MainUI + "BottomRight/BtnEditVillage", "OpenEditVillage");
			UIPopupEditVillage layouts = null;
			Assert.True(Player.RunUntil(() => (layouts = UIPopupEditVillage.Instance) != null && layouts.gameObject.activeInHierarchy, 300), Player.Log.ToString());
			Player.Click(layouts.btnEditLayout);
			Player.Select(collector);
			Player.Drag(collector.GetCenterTilePos(), collector.GetCenterTilePos() + screen.floor.TileToWorld(0, 0) - screen.floor.TileToWorld(0, 6));
			Assert.NotEqual((38, 35), (collector.startTile.xPos, collector.startTile.yPos));
			Player.Click(UIManager.Instance.editVillageUI.btnSave);
			Player.Click(Player.Popup("PopupConfirm/BtnOK"));   // the layout in use is saved
			Assert.False(Global.isEditMode);
			Assert.NotNull(Assert.Single(server.Accounts.Values).Layouts[0]);

			// Put back: the war base (saved at the first start from the village as it was) copied onto the home layout.
			Player.Click(layouts.tabWarBase);
			Player.Click(layouts.layouts[3].btnMessage);
			Player.Click(layouts.btnCopyLayout);
			Player.Click(layouts.tabHomeVillage);
			Player.Click(layouts.layouts[0].btnMessage);
			Player.Click(Player.Popup("PopupConfirm/BtnOK"));
			Assert.Equal(((38, 35), (34, 39)), ((collector.startTile.xPos, collector.startTile.yPos), (mine.startTile.xPos, mine.startTile.yPos)));
			Player.Click(layouts.btnClose);

			// Walls come with the town hall's level 2: two bought stand in a row and join.
			Upgrade(Player.Building(TOWN_HALL), UIObjectInfo.ButtonType.UPGRADE_GOLD);
			Player.Click(Player.Popup("PopupPurchaseResource/BtnOK"));
			Player.Wait(server, TimeSpan.FromSeconds(6));
			TileObject first = Buy("Defenses", WALL);
			Player.Click(Player.Popup("PopupPurchaseResource/BtnOK"));   // the town hall took all the gold: 50 more for a gem
			TileObject second = Buy("Defenses", WALL, 2, -1);   // from where the shop puts it to the first wall's right
			Player.Click(Player.Popup("PopupPurchaseResource/BtnOK"));
			Assert.Equal(((42, 42), (43, 42)), ((first.startTile.xPos, first.startTile.yPos), (second.startTile.xPos, second.startTile.yPos)));
			Assert.Equal(("lvl01_right", "lvl01_pillar"), (first.GetComponentInChildren<ShadowClient>().sprite.name, second.GetComponentInChildren<ShadowClient>().sprite.name));
			// Dropped on the town hall it stays lifted; a tap on the ground sends it back where it stood.
			Player.Select(mine);
			Player.Drag(mine.GetCenterTilePos(), Player.Building(TOWN_HALL).GetCenterTilePos());
			Assert.False(mine.IsInValidTile());
			Player.Tap(screen.floor.TileToWorld(30, 36));
			Assert.Equal((34, 39, false, true), (mine.startTile.xPos, mine.startTile.yPos, mine.IsSelected(), mine.IsInValidTile()));
			Assert.False(screen.floor.IsEmptyTile(35, 40));
		}
		finally { server.Stop(); }
	}

	[Fact]
	public void TroopsTrainedInTheBarrackFillTheCampOverTheirTrainingTimeAndItsNextLevelTrainsArchers()
	{
		if (Player.Elsewhere()) return;
		GameServer.Server server = Player.Village("army");
		try
		{
			BaseScreen screen = Director.Instance.currentScreen;
			var barrack = (BaseBarrack)Buy("Army", BARRACK);
			Player.Wait(server, TimeSpan.FromSeconds(61));
			TileObject camp = Buy("Army", ARMY_CAMP);
			Player.Wait(server, TimeSpan.FromSeconds(301));
			Assert.Equal((300, 20), (HUDUser.Instance.GetWater(), screen.FreeArmyCampSpace()));

			// Four barbarians queued in the barrack's popup (25 elixir each) join the camp one every 20 seconds.
			Player.Select(barrack);
			Player.Click(Action(UIObjectInfo.ButtonType.TRAIN_TROOPS));
			UIButtonMessage barbarian = Player.Popup("PopupTraining/CreateUnitPanel/BarrackUnitList/00_0");
			for (int i = 0; i < 4; i++) Player.Click(barbarian);
			Assert.Equal((200, 4, 0), (HUDUser.Instance.GetWater(), barrack.crtCapacity, screen.OcuppiedArmyCampSpace()));
			Player.Wait(server, TimeSpan.FromSeconds(41));
			Assert.Equal((2, 2), (barrack.crtCapacity, camp.OcuppiedCapacity()));
			Player.Wait(server, TimeSpan.FromSeconds(40));
			Assert.Equal((0, 4, 4), (barrack.crtCapacity, camp.OcuppiedCapacity(), UnitTrainingManager.GetUnit(0)));
			Player.Click(Player.Popup("PopupTraining/BtnClose"));
			// The camp's info lists them against its room.
			Player.Select(camp);
			Player.Click(Action(UIObjectInfo.ButtonType.INFO));
			Transform troops = UIPopup.Instance.popupInfo.troopGrid.transform;
			Assert.Equal("x4", troops.Find("0_BARBARIAN/NumLabel").GetComponent<UILabel>().text);
			Player.Click(Player.Popup("PopupInfo/BtnClose"));

			// The barrack's level 2 (500 elixir, what the storages lack for gems) trains archers too: one, with the elixir
			// collected meanwhile, in its 25 seconds.
			Upgrade(barrack, UIObjectInfo.ButtonType.UPGRADE_ELIXIR);
			BattleJobTests.Pay();
			Pass(server, TimeSpan.FromMinutes(31));
			Assert.Equal(2, barrack.level);
			Player.Tap(Player.Building(ELIXIR_COLLECTOR));
			Player.Select(barrack);
			Player.Click(Action(UIObjectInfo.ButtonType.TRAIN_TROOPS));
			Player.Click(Player.Popup("PopupTraining/CreateUnitPanel/BarrackUnitList/01_1"));
			Assert.Equal(1, barrack.crtCapacity);
			Player.Wait(server, TimeSpan.FromSeconds(26));
			Assert.Equal((0, 5, 1), (barrack.crtCapacity, camp.OcuppiedCapacity(), UnitTrainingManager.GetUnit(1)));
			Player.Wait(server, TimeSpan.FromSeconds(31));
			Assert.True(Player.RunUntil(() => (int)Units(server)[0] == 4 && (int)Units(server)[1] == 1, 30), Units(server).ToJsonString());
			Assert.Equal(1, Player.Exceptions());   // the signature check's
		}
		finally { server.Stop(); }
	}

	// Time passes; the check of a long session, when it comes, is answered.
	static void Pass(GameServer.Server server, TimeSpan time)
	{
		Player.Wait(server, time);
		if (Player.RunUntil(() => UIPopup.Instance.IsPopupOpen(UIPopup.PopupType.PLAY_LONG_TIME), 10)) Player.StillThere();
	}

	[Fact]
	public void TheTownHallsLevelsOpenTheLaboratoryWhereATroopIsResearchedAndTheSpellFactoryWhereSpellsAreBrewed()
	{
		if (Player.Elsewhere()) return;
		GameServer.Server server = Player.Village("research");
		try
		{
			// The town hall at level 2, then 3 (the gold it lacks paid in gems): the game starts again for its comic.
			CampaignJobTests.UpgradeTownHall(server, TimeSpan.FromSeconds(6));
			CampaignJobTests.UpgradeTownHall(server, TimeSpan.FromHours(3));
			Player.StillThere();
			CampaignJobTests.Restarted(2, "The goblins are gathering beyond the hills.");
			Player.Dialogues();

			// The laboratory (10,000 elixir) researches the barbarians' level 2 for 5,000 in six hours, one research at a time.
			Buy("Army", BARRACK);   // the barbarians' barrack
			Player.Wait(server, TimeSpan.FromSeconds(61));
			var lab = (Laboratory)Buy("Army", LABORATORY);
			BattleJobTests.Pay();
			Pass(server, TimeSpan.FromSeconds(1801));
			Player.Select(lab);
			Player.Click(Action(UIObjectInfo.ButtonType.RESEARCH));
			UIPopupResearch popup = UIPopupResearch.Instance;
			UpgradeUnitIconScript barbarian = popup.upgradeGrid.transform.Find("0000_0").GetComponent<UpgradeUnitIconScript>();
			Assert.Equal("5,000", barbarian.priceLabel.text);
			Player.Click(barbarian.itemBtnMessage);
			UnitInfoScript info = popup.GetComponentsInChildren<UnitInfoScript>().Single(u => u.name == "UnitInfo");
			Player.Click(info.btnUpgradeMsg);
			BattleJobTests.Pay();
			Assert.Equal((0, 2), (lab.upgradingSoldier.type, lab.upgradingSoldier.level));
			int water = HUDUser.Instance.GetWater();
			Player.Click(barbarian.itemBtnMessage);   // back on the list, a second research is refused and costs nothing
			Player.Click(info.btnUpgradeMsg);
			Assert.Equal(water, HUDUser.Instance.GetWater());
			Player.Click(popup.transform.Find("BtnClose").GetComponent<UIButtonMessage>());
			Player.Select(lab);   // opened again: the list once
			Player.Click(Action(UIObjectInfo.ButtonType.RESEARCH));
			Assert.Equal(20, popup.upgradeGrid.GetChildList().Count);
			Player.Click(popup.transform.Find("BtnClose").GetComponent<UIButtonMessage>());
			Pass(server, TimeSpan.FromHours(6));
			Assert.Equal(2, UnitTrainingManager.GetUnitLevel(0));
			Assert.Null(lab.startTime);

			// The town hall at level 4, then 5, the spell factory (20,000 elixir, a day): lightning brewed in its hour; one
			// queued and cancelled gives half its elixir back, the next is finished at once for the gems of its hour.
			CampaignJobTests.UpgradeTownHall(server, TimeSpan.FromHours(4));
			Pass(server, TimeSpan.FromSeconds(1));   // the check of a long session that the wait brought, answered
			CampaignJobTests.UpgradeTownHall(server, TimeSpan.FromSeconds(601));
			var factory = (SpellFactory)Buy("Army", SPELL_FACTORY);
			BattleJobTests.Pay();
			Pass(server, TimeSpan.FromDays(1));
			Player.Select(factory);
			Player.Click(Action(UIObjectInfo.ButtonType.TRAIN_TROOPS));
			UIButtonMessage lightning = Player.Popup("PopupCreateSpells/CreateSpellPanel/SpellList/A16_16");
			Player.Click(lightning);
			BattleJobTests.Pay();
			Assert.Equal(1, factory.CountCreatingSpell());
			water = HUDUser.Instance.GetWater();
			Player.Click(Player.Popup("PopupCreateSpells/CreateSpellPanel/Top/AddSpellList").transform.GetChild(0).GetComponent<UIButtonMessage>());
			Player.Click(Player.Popup("PopupConfirm/BtnOK"));
			Assert.Equal((water + 7500, 0), (HUDUser.Instance.GetWater(), factory.CountCreatingSpell()));
			Player.Click(lightning);
			BattleJobTests.Pay();
			int gems = HUDUser.Instance.GetGem();
			Player.Click(Player.Popup("PopupCreateSpells/CreateSpellPanel/Top/TopRight/BtnFinishNow"));
			Assert.Equal((0, 1, gems - 20), (factory.CountCreatingSpell(), UnitTrainingManager.GetUnit(16), HUDUser.Instance.GetGem()));
			Player.Wait(server, TimeSpan.FromSeconds(31));
			Assert.True(Player.RunUntil(() => (int)Units(server)[16] == 1 && (int)JsonNode.Parse(Assert.Single(server.Accounts.Values).GameState)["Units"]["levels"][0] == 2, 30));

			// An army camp, a barbarian and a search, from the collectors' elixir and gold; in a fight the lightning chosen in the bar
			// and tapped on the defender's town hall strikes there, and the hall is not selected.
			Buy("Army", ARMY_CAMP);
			BattleJobTests.Pay();
			Player.Wait(server, TimeSpan.FromSeconds(301));
			Player.Tap(Player.Building(ELIXIR_COLLECTOR));
			Player.Tap(Player.Building(GOLD_MINE));
			BattleJobTests.Train(server, Player.Building(BARRACK), 1);
			Player.Other(server);
			BattleJobTests.Search();
			Player.Click(FightUIManager.Instance.fightScript.unitGrid.GetComponentsInChildren<SpawnUnitScript>().Single(u => u.unitType == 16).GetComponent<UIButtonMessage>());
			TileObject hall = Player.Building(TileObject.Type.TOWN_HALL);
			Player.Tap(hall);
			Assert.Equal((1, false), (BattleEvent.spellEvents.Count, hall.IsSelected()));
			Assert.Equal(2, Player.Exceptions());   // the signature check's, at each start
		}
		finally { server.Stop(); }
	}

	[Fact]
	public void SoundMusicAndLanguageAreSetInTheSettingsPopupAndKeptAcrossARestart()
	{
		if (Player.Elsewhere()) return;
		GameServer.Server server = Player.Village("settings");
		try
		{
			Player.Click(MainUI + "BottomRight/BtnSetting", "OpenSetting");
			var setting = (UIPopupSetting)UIPopup.Instance.GetOpeningPopup(UIPopup.PopupType.SETTINGS);
			Player.Click(setting.btnSound);
			Player.Click(setting.btnMusic);
			Assert.Equal((0f, 0f), (AudioManager.Instance.sound, AudioManager.Instance.music));
			Assert.Equal("Settings_BtnOff", setting.btnSound.transform.Find("Label").GetComponent<UILocalize>().key);

			// Arabic chosen and confirmed: the village is saved and the game starts again, in Arabic and still silent.
			Player.Click(setting.btnCurrentLanguage);
			Player.Click(setting.btnArabic);
			Player.Click(Player.Popup("PopupConfirm/BtnOK"));
			Player.Relogin();
			Assert.Equal(("Arab", 0f, 0f), (Localization.instance.currentLanguage, AudioManager.Instance.sound, AudioManager.Instance.music));
			Assert.Equal("{\"sound\":0,\"music\":0}", JsonNode.Parse(Assert.Single(server.Accounts.Values).GameState)["Settings"].ToJsonString());
		}
		finally { server.Stop(); }
	}

	[Fact]
	public void AShieldAndResourcesAreBoughtForGems()
	{
		if (Player.Elsewhere()) return;
		GameServer.Server server = Player.Village("gems");
		try
		{
			// The HUD's shield button: a day's shield for 100 gems.
			Player.Click(MainUI + "TopCenter/Shield/BtnAddShield", "OpenShopShield");
			Transform day = UIManager.Instance.uiShop.uiShopShield.table.children.Find(t => t.name.EndsWith("_SHIELD_1_DAY"));
			Player.Click(day.GetComponent<UIButtonMessage>());
			Player.Click(UnityEngine.Object.FindObjectOfType<UIPopupPurchaseSheild>().transform.Find("FinishNowPanel/BtnFinishNow").GetComponent<UIButtonMessage>());
			Assert.Equal(150, HUDUser.Instance.GetGem());
			Assert.InRange(UIShopShield.GetSecondsShieldTimeLeft(), 86390, 86402);   // the frames' clock runs a little ahead of the server's

			// The HUD's gem button opens the treasure shop, whose "fill the storages" fills the gold for 2 gems.
			Player.Click(MainUI + "TopRight/Table/04_Gem/BtnAddGem", "OpenShopTreasure");
			Transform fill = UIManager.Instance.uiShop.uiShopTreasure.table.children.Find(t => t.Find("Child/Icon").GetComponent<UISprite>().spriteName == "Store_Icon_Gold03");
			Player.Click(fill.GetComponent<UIButtonMessage>());
			Player.Click(Player.Popup("PopupPurchaseResource/BtnOK"));
			Assert.Equal((1000, 148), (HUDUser.Instance.GetGold(), HUDUser.Instance.GetGem()));
			Player.Wait(server, TimeSpan.FromSeconds(31));
			Assert.True(Player.RunUntil(() => (int)Kept(server)[2] == 1000 && (int)Kept(server)[5] == 148, 30), Kept(server).ToJsonString());
			Assert.NotEqual("null", Assert.Single(server.Accounts.Values).ShieldActiveTime);
		}
		finally { server.Stop(); }
	}
}

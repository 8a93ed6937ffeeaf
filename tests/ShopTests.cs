using System;
using System.Collections.Generic;
using System.IO;
using Boomlagoon.JSON;
using UnityEngine;
using Xunit;
using static GameTest;

public class ShopTests
{
	static readonly DateTime T0 = new DateTime(2024, 1, 1, 12, 0, 0);
	static GameScreen screen;

	// The village screen as GameScreen's loading steps build it (as in BuildTests), with the tables the test gives.
	static ObjectManager Village(string objects, int gold, int gems, string tables = "")
	{
		Engine.Reset();
		Engine.SetPersistentDataPath(Path.Combine(Path.GetTempPath(), "village-game-tests-s1"));
		TextFileManager.SaveToFile("References", tables, false);
		var init = Manager.Instance.Init();
		while (init.MoveNext()) { }
		SFSConnector.serverTime = T0;
		Global.isOnGameScreen = true;
		Global.isScreenLoaded = Global.isOnFightScreen = Global.isViewingOther = Global.isEditMode = Global.isAnimatingPopup = false;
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
		ObstacleManager.LoadData(null, null, true);
		Manager.gameData.playerData = JSONObject.Parse("{\"Objects\":{\"bds\":[" + objects + "]}}");
		HUDUser.Instance.LoadData(JSONObject.Parse("{\"hInfo\":[1,0," + gold + ",0," + gems + ",0,0,1]}"));
		HUDUser.Instance.SetMaxGoldCapacity(100000);
		HUDUser.Instance.SetMaxWaterCapacity(100000);
		BaseStorage.storages.Clear();
		BaseStorage.townHall = null;
		screen.screenCamera = new GameObject("Camera").AddComponent<Camera>();
		var ui = MyPoolManager.Spawn("GameScreenUI").GetComponent<UIManager>();
		ui.Init();
		ui.transform.Find("HUDTextCamera/Anchor/HUDRoot").GetComponent<HUDRoot>().Init();
		((GameObject)UnityEngine.Object.Instantiate(Resources.Load("PanelChat"))).GetComponent<UIClanChat>().Init();
		Ground(screen);
		Global.isScreenLoaded = true;
		return screen.objectManager;
	}

	static void Click(Transform button)
	{
		button.gameObject.SendMessage("OnClick");
	}

	static string Label(Transform item, string path)
	{
		return item.Find(path).GetComponent<UILabel>().text;
	}

	[Fact]
	public void ADefenceBoughtFromTheShopIsPaidOnConfirmAndTheTownHallLimitsHowMany()
	{
		if (Player.Elsewhere()) return;
		// Town hall 1 allows two cannons; one stands.
		string tables = ((TextAsset)Resources.Load("Datafiles/References", typeof(TextAsset))).text
			.Replace("[Audio]\nName,Type,Pickup,Place,Collect,Steal\n", "[Audio]\nName,Type,Pickup,Place,Collect,Steal\nCannon,0,pickup_building,place_building,,\n");
		var objects = Village(Record(TileObject.Type.BUILDERS_HUT, 40, 40, BuildingReference.ListType.RESOURCES) + "," +
			Record(TileObject.Type.CANNON, 30, 30, BuildingReference.ListType.DEFENSES), 200, 0, tables);

		// The shop's Defenses category opens its tab: the cannon card shows 1 of 2 and its price, red while short of gold.
		UIManager.Instance.SendMessage("OpenShop");
		Click(UIManager.Instance.uiShop.shopPopup.transform.Find("Anchor/Container/Categories/Defenses"));
		UIShopDefenses tab = UIManager.Instance.uiShop.uiShopDefenses;
		Transform cannon = tab.table.children.Find(t => t.name.EndsWith("_CANNON"));
		Assert.Equal("1/2", Label(cannon, "Display/FrontDisplay/Count"));
		Assert.Equal("250", Label(cannon, "Display/FrontDisplay/Price/Label"));
		Assert.Equal(Color.red, cannon.Find("Display/FrontDisplay/Price/Label").GetComponent<UILabel>().color);

		// First tap turns the card, the second buys: the shop closes and a new cannon follows the finger.
		Click(cannon);
		Assert.Null(objects.tempTileObject);
		Click(cannon);
		TileObject bought = objects.tempTileObject;
		Assert.NotNull(bought);
		Assert.Equal(TileObject.Type.CANNON, bought.type);
		Assert.Equal(TileObject.State.MOVING, bought.state);
		Assert.Equal(200, HUDUser.Instance.GetGold());

		// Confirmed short of 50 gold: the gem offer opens and nothing is paid.
		bought.ConfirmPurchase();
		Assert.True(UIPopup.Instance.IsPopupOpen(UIPopup.PopupType.PURCHASE_RESOURCE));
		Assert.Same(bought, objects.tempTileObject);
		UIPopup.Instance.CloseAll();

		HUDUser.Instance.SetGoldViewOther(1000);
		bought.ConfirmPurchase();
		Assert.Null(objects.tempTileObject);
		Assert.Equal(750, HUDUser.Instance.GetGold());
		Assert.True(bought.IsInConstruction);
		Assert.Equal(2, ObjectManager.GetBuildingNum(TileObject.Type.CANNON));
	}
}

using System;
using System.IO;
using Boomlagoon.JSON;
using UnityEngine;
using Xunit;

public class ScreenSwitchTests
{
	const string Village = "{\"HUD\":{\"hInfo\":[3,0,500,600,0,20,0,1]},\"Objects\":{\"bds\":[{\"ty\":1,\"d\":false,\"ti\":[20,20,1,1,false,\"null\"]}]}}";

	static Director Start()
	{
		Engine.Reset();
		Global.Reset();
		Engine.SetPersistentDataPath(Path.Combine(Path.GetTempPath(), "village-game-tests-s4"));
		var init = Manager.Instance.Init();
		while (init.MoveNext()) { }
		SFSConnector.serverTime = new DateTime(2024, 1, 1, 12, 0, 0);
		GameData.ResetStatic();
		ServerConfig.Init();
		InAppBillingAndroid.Init();
		new GameObject("SFSConnector").AddComponent<SFSConnector>();
		new GameObject("HUD").AddComponent<HUDUser>();
		UnityEngine.Object.Instantiate(Resources.Load("UIClouds")).name = "UIClouds";
		var director = new GameObject("Director").AddComponent<Director>();
		director.enabled = false;
		director.screenDim = (ScreenDim)UnityEngine.Object.Instantiate(Resources.Load("Scene/ScreenDim", typeof(ScreenDim)));
		new GameObject("AudioTracking").AddComponent<AudioTracking>();
		var shadows = new GameObject("ShadowManager").AddComponent<ShadowManager>();
		shadows.shadows = new System.Collections.Generic.List<ShadowReceiver>();
		shadows.layerPrefab = new GameObject("Layer").AddComponent<ShadowReceiver>().gameObject;
		shadows.layerPrefab.AddComponent<MeshFilter>().mesh = new Mesh();
		foreach (string art in new[] { "TownHall", "Treasury", "Well" })
			((GameObject)Resources.Load(Global.prefabBuilding + art + "/lvl1")).GetComponent<BuildingPrefabData>().buildingSprite.GetComponent<Renderer>().sharedMaterial = new Material();
		ServerRequestQueue.Init();
		return director;
	}

	// A starting village as the server sends it, less its builder's hut (whose art lacks the light it looks for).
	static string Record(string id)
	{
		var village = System.Text.Json.Nodes.JsonNode.Parse(GameServer.Account.NewVillage(id));
		village["Objects"]["bds"].AsArray().RemoveAt(1);
		return village.ToJsonString();
	}

	// The home village loaded as the login hands it out: AccountManager opens the village screen.
	static Director Home()
	{
		Director director = Start();
		new GameObject("AccountManager").AddComponent<AccountManager>();
		GameData.CacheUserData(JSONObject.Parse(Record("me")));
		AccountManager.Self.LoadDataCallback(GameData.cacheUser);
		Engine.Run(30);
		Assert.IsType<GameScreen>(director.currentScreen);
		Assert.True(Global.isScreenLoaded);
		return director;
	}

	static Texture Atlas(UIAtlas reference) => reference.replacement.spriteMaterial.mainTexture;

	[Fact]
	public void VisitLoadsTheServersVillageIntoViewOtherScreenAfterTheCloudsCloseAndReturnHomeReopensTheCachedVillage()
	{
		Director director = Home();
		AtlasManager atlases = AtlasManager.Instance;
		Assert.NotNull(Atlas(atlases.GetAtlasRef()));
		Assert.Null(Atlas(atlases.GetFightAtlasRef()));
		HUDUser.Instance.SetGoldViewOther(321);

		UIManager.Instance.EvenVisit("p2");
		Assert.True(LoadingTransition.Instance.IsAnimatingFadeout);
		ServerRequest request;
		do request = ServerRequestQueue.Dequeue();
		while (request.requestData.GetInt("commandId") != (int)ClientUserRequestCommandId.PRELOAD_OTHER_USER_DATA);
		Assert.Equal("p2", request.requestData.GetUtfString("accountId"));
		Assert.Equal(321, ViewOtherScreen.userGold);   // the visitor's own gold, shown during the visit
		request.handler.SendMessage(request.dataCallback, JSONObject.Parse(Record("p2")));
		Assert.True(Global.isViewingOther);
		Assert.IsType<GameScreen>(director.currentScreen);   // waits for the clouds to close
		Engine.Run(20);
		var visit = Assert.IsType<ViewOtherScreen>(director.currentScreen);
		Assert.Equal((int)Director.ScreenId.GAME, director.GetPreviousScreenId());
		Assert.False(Global.isOnGameScreen);
		Assert.True(Global.isScreenLoaded);
		Assert.False(ViewOtherScreen.isScout);
		Assert.Equal(Floor.BG_Type.LEVEL4, Global.floorType);
		Assert.Equal("p2", ViewOtherScreen.playerData.GetString("UserId"));
		Assert.Equal(3, visit.objectManager.tileObjects.Count);
		Assert.NotNull(Atlas(atlases.GetAtlasRef()));

		UIManager.Instance.ReturnHome();
		Engine.Run(30);
		Assert.IsType<GameScreen>(director.currentScreen);
		Assert.True(Global.isOnGameScreen);
		Assert.False(Global.isViewingOther);
		Assert.Equal("me", Manager.gameData.playerData.GetString("UserId"));
		Assert.True(visit == null);   // the visit's screen object is gone
	}

	[Fact]
	public void FightEndsAfterTheSaveAnswerAndTheReturnClickBackInTheVillageWithTheFightAtlasFreed()
	{
		Director director = Home();
		FightScreen.ResetStaticVars();
		FightScreen.SetOpponent(JSONObject.Parse(Record("p3")).GetObject("Objects"), "p3", "Opponent", 3, "", "", 0, 100, 1000, 1000, 0, false, 0, 0, 0, 1, null, new[] { 10, 20, 30, -10 });
		director.SetScreen(Director.ScreenType.FIGHT);
		Engine.Run(5);
		var fight = Assert.IsType<FightScreen>(director.currentScreen);
		Assert.True(Global.isOnFightScreen);
		Assert.NotNull(Atlas(AtlasManager.Instance.GetFightAtlasRef()));
		FightUIManager ui = fight.GetComponentInChildren<FightUIManager>();

		fight.SaveFightDataCallBack(JSONObject.Parse(Record("me")));   // the server's answer to the fight's save
		Assert.IsType<FightScreen>(director.currentScreen);
		ui.EventReturnHome();
		Engine.Run(40);
		Assert.IsType<GameScreen>(director.currentScreen);
		Assert.False(Global.isOnFightScreen);
		Assert.False(Global.backFromFight);
		Assert.Null(Atlas(AtlasManager.Instance.GetFightAtlasRef()));
		Assert.Equal(string.Empty, FightScreen.opponentId);
	}
}

using System;
using System.IO;
using UnityEngine;

// What several tests set up or read the same way: the game screen's UI, the village's ground, saved records and art,
// and what the game sent to the server or showed.
public static class GameTest
{
	public static readonly DateTime Now = new DateTime(2024, 1, 1, 12, 0, 0);

	// The game screen's UI as GameScreen sets it up (UIManager with its popups, the HUD and its fly texts), the reference
	// tables, and the player with this id in this clan and role; scene adds the scene's other objects before the UI is
	// made; the requests of the screen's start are dropped.
	public static GameScreen GameUi(string dataFolder, string userId, string clanId, JSONClanRole role, Action<GameScreen> scene = null)
	{
		Engine.Reset();
		Engine.SetPersistentDataPath(Path.Combine(Path.GetTempPath(), "village-game-tests-" + dataFolder));
		var init = Manager.Instance.Init();
		while (init.MoveNext()) { }
		ServerConfig.Init();
		SFSConnector.serverTime = Now;
		AccountManager.Reset();
		Clan.Reset();
		UIInbox.ResetStatic();
		Global.isViewingOther = false;
		AccountManager.userId = userId;
		AccountManager.username = "Me";
		AccountManager.SetClanInfo(clanId, (int)role);
		AccountManager.currentClanCastleLevel = 1;
		var director = new GameObject("Director").AddComponent<Director>();
		director.currentScreenId = (int)Director.ScreenId.GAME;
		GameScreen screen = new GameObject("GAME").AddComponent<GameScreen>();
		director.currentScreen = screen;
		new GameObject("HUD").AddComponent<HUDUser>();
		new GameObject("SFSConnector").AddComponent<SFSConnector>();
		if (scene != null) scene(screen);
		new GameObject("InAppBilling").AddComponent<InAppBillingAndroid>();
		InAppBillingAndroid.Init();
		UnityEngine.Object.Instantiate(Resources.Load("Prefabs/UIClouds")).name = "UIClouds";
		UIManager ui = MyPoolManager.Spawn("GameScreenUIPhone").GetComponent<UIManager>();
		ui.Init();
		ui.transform.Find("HUDTextCamera/Anchor/HUDRoot").GetComponent<HUDRoot>().Init();
		ServerRequestQueue.Init();
		return screen;
	}

	// The village's ground as GameScreen's loading steps make it: builders, floor, path finder, tile map, storage helper,
	// then the objects of the saved village.
	public static ObjectManager Ground(GameScreen screen)
	{
		screen.builderManager = new GameObject("Builders").AddComponent<BuilderManager>();
		screen.builderManager.Init();
		var floor = screen.floor = new GameObject("Floor", typeof(Floor)).GetComponent<Floor>();
		floor.Init(false, Floor.BG_Type.LEVEL4);
		screen.pathFinder = screen.gameObject.AddComponent<DijkstraFinder>();
		screen.pathFinder.Init(floor);
		screen.pathFinder.InitFloorMapWall();
		TileMap.GameInit(40, 40, floor);
		screen.baseStorage = new GameObject("BaseStorage").AddComponent<BaseStorage>();
		screen.objectManager = new GameObject("ObjectManager", typeof(ObjectManager)).GetComponent<ObjectManager>();
		screen.objectManager.Init(floor);
		screen.builderManager.SetObjectManager(screen.objectManager);
		Engine.Frame();
		return screen.objectManager;
	}

	// A building as the saved village holds it.
	public static string Record(TileObject.Type type, int x, int y, BuildingReference.ListType list, string start = "null")
	{
		return "{\"ty\":" + (int)type + ",\"uId\":\"" + x + "-" + y + "\",\"d\":false,\"ti\":[" + x + "," + y + "," + (int)list + ",1,false,\"" + start + "\"]}";
	}

	// A building's art as its scripts find it: the sprite of the prefab at this path (under the buildings) with a material.
	public static void Art(string path)
	{
		var prefab = (GameObject)Resources.Load(Global.prefabBuilding + path);
		prefab.GetComponent<BuildingPrefabData>().buildingSprite.GetComponent<Renderer>().sharedMaterial = new Material();
	}

	// The request of this command that the game queued for the server.
	public static ServerRequest Sent(ClientUserRequestCommandId command)
	{
		for (ServerRequest r; (r = ServerRequestQueue.Dequeue()) != null;)
			if (r.requestData.GetInt("commandId") == (int)command) return r;
		return null;
	}

	// The server's answer handed to the handler and callback that the request names, as SFSConnector hands it over.
	public static void Answer(ServerRequest request, object data) { request.handler.SendMessage(request.dataCallback, data); }

	// The last fly text shown.
	public static string FlyText() { return HUDRoot.Instance.transform.childCount == 0 ? null : HUDRoot.Instance.transform.GetChild(HUDRoot.Instance.transform.childCount - 1).GetComponent<UILabel>().text; }
}

using System;
using System.IO;
using System.Linq;
using Boomlagoon.JSON;
using UnityEngine;
using Xunit;

public class ArmyTests
{
	static readonly DateTime T0 = new DateTime(2024, 1, 1, 12, 0, 0);
	static readonly string DataPath = Path.Combine(Path.GetTempPath(), "village-game-tests-r1");

	// The tables as the balancer sends them, saved where the game keeps its copy: the shipped ones with the rows that these
	// jobs read. Archers (from the first barrack) go up to level 2, the archers' research needing a level 2
	// laboratory; the laboratory has a level 2 (3 hours); the troops of the research list that have no rows get a level 1,
	// their last; the sound of a finished research.
	static void References()
	{
		string data = ((TextAsset)Resources.Load("Datafiles/References", typeof(TextAsset))).text;
		string[] edits = {
			"Archer,Ground,Other_Building,1,Ranged,Total,Single,0,1,25,24,1,2,3.5,0,1,0,1", "Archer,Ground,Other_Building,1,Ranged,Total,Single,0,1,25,24,1,1,3.5,0,2,0,1",
			"Archer,1,1,7,20,0,50,0,1,0,0,0,0,0,0,0", "Archer,1,1,7,20,0,50,0,1,0,0,0,0,0,0,0\nArcher,1,2,9,23,0,60,0,2,100000,0,12,0,0,0,0",
			"Laboratory,25,1,10000,0,1800,42,0,250,0,0,0,3,1,0,0,TeachersTent,LABORATORY,4,1", "Laboratory,25,1,10000,0,1800,42,0,250,0,0,0,3,2,0,0,TeachersTent,LABORATORY,4,1\nLaboratory,25,2,50000,0,10800,60,0,300,0,0,0,3,2,0,0,TeachersTent,LABORATORY,4,1",
		};
		for (int i = 0; i < edits.Length; i += 2) data = data.Replace(edits[i], edits[i + 1]);
		int[] missing = { 4, 5, 6, 7, 8, 9, 10, 11, 12, 22, 23 };
		Func<string, Func<int, string>, string> add = (header, row) => data.Replace(header, header + string.Concat(missing.Select(t => "\n" + row(t))));
		data = add("MaxLevel,SummonCooldown,Type", t => "U" + t + ",Ground,Other_Building,1,Melee,Ground,Single,0,1,20,16,1,1,0.4,0,1,0," + t);
		data = add("SkillLevel,MaxSummoned,MaxUnit", t => "U" + t + "," + t + ",1,8,45,0,25,0,1,0,0,0,0,0,0,0");
		TextFileManager.SaveToFile("References", data + "\n[Audio]\nName,Type,PickUp,Place,Collect,Steal\nResearchDone,3001,research_done,,,\n", false);
	}

	static GameScreen Start()
	{
		Engine.Reset();
		if (Directory.Exists(DataPath)) Directory.Delete(DataPath, true);
		Engine.SetPersistentDataPath(DataPath);
		References();
		var init = Manager.Instance.Init();
		while (init.MoveNext()) { }
		SFSConnector.serverTime = T0;
		Global.isOnGameScreen = true;
		Global.isOnFightScreen = Global.isViewingOther = false;
		UnitTrainingManager.ResetAllStaticVars();
		GameData.ResetStatic();
		var director = new GameObject("Director").AddComponent<Director>();
		director.enabled = false;   // the screen is set here, not by the director's start
		director.currentScreenId = (int)Director.ScreenId.GAME;
		var screen = new GameObject("GAME").AddComponent<GameScreen>();
		director.currentScreen = screen;
		new GameObject("HUD").AddComponent<HUDUser>();
		var builders = new GameObject("Builders");
		(screen.builderManager = builders.AddComponent<BuilderManager>()).Init();
		screen.unitTrainingManager = builders.AddComponent<UnitTrainingManager>();
		ServerConfig.Init();
		InAppBillingAndroid.Init();
		UnityEngine.Object.Instantiate(Resources.Load("UIClouds")).name = "UIClouds";
		var ui = MyPoolManager.Spawn("GameScreenUI").GetComponent<UIManager>();
		ui.transform.parent = screen.transform;
		ui.Init();
		ui.transform.Find("HUDTextCamera/Anchor/HUDRoot").GetComponent<HUDRoot>().Init();
		var floor = screen.floor = new GameObject("Floor", typeof(Floor)).GetComponent<Floor>();
		floor.Init(false, Floor.BG_Type.LEVEL4);
		screen.pathFinder = screen.gameObject.AddComponent<DijkstraFinder>();
		screen.pathFinder.Init(floor);
		TileMap.GameInit(40, 40, floor);
		new GameObject("ObjectManager", typeof(ObjectManager)).GetComponent<ObjectManager>().Init(floor);
		return screen;
	}

	// An army building at level 1 on (x, x), or a saved one, loaded as the village loads its objects.
	static T Load<T>(TileObject.Type type, int x, string saved = null) where T : TileObject
	{
		var objects = ObjectManager.Instance;
		saved = saved ?? "{\"ty\":" + (int)type + ",\"d\":false,\"ti\":[" + x + "," + x + ",2,1,false,null]}";
		return (T)objects.tileObjects[objects.Add(JSONObject.Parse(saved), TileObject.State.PLACED, objects.gameObject, false)];
	}

	// A building's art with the material that its sprite draws with.
	static void Art(string prefab, int level = 1) { GameTest.Art(prefab + "/lvl" + level); }

	// A laboratory (its prefab carries the light that research switches on), new or saved.
	static Laboratory Lab(string saved = null)
	{
		var tent = (GameObject)Resources.Load(PrefabReference.GetPath("TeachersTent"));
		if (tent.GetComponent<TeachersTentPrefab>() == null) tent.AddComponent<TeachersTentPrefab>();
		Art("TeachersTent");
		Art("TeachersTent", 2);
		return Load<Laboratory>(TileObject.Type.LABORATORY, 30, saved);
	}

	[Fact]
	public void ResearchWaitsWhileTheLaboratoryIsUpgradedAlsoAcrossASaveAndLoad()
	{
		if (Player.Elsewhere()) return;
		Start();
		Laboratory lab = Lab();
		lab.UpgradeItem(SoldierLevelReference.Get(0, 2), null);   // as the research popup starts it: 6 hours
		// Two hours in, the laboratory itself is upgraded (3 hours): the research stops with 4 hours left.
		SFSConnector.serverTime = T0.AddHours(2);
		lab.DoUpgrade();
		string saved = lab.Save().ToString();

		// The game closed and loaded again an hour later: still waiting.
		Start();
		SFSConnector.serverTime = T0.AddHours(3);
		lab = Lab(saved);
		Assert.Equal(T0.AddHours(2), lab.startTime);
		Assert.Equal(T0.AddHours(6), lab.endTime);

		// The laboratory done at 5 h: the research goes on for its 4 hours left.
		SFSConnector.serverTime = T0.AddHours(5);
		Engine.Run(7);
		Assert.Equal(2, lab.level);
		SFSConnector.serverTime = T0.AddHours(8.9);
		Engine.Run(30);   // the laboratory looks at the time once a second
		Assert.Equal(1, UnitTrainingManager.GetUnitLevel(0));
		SFSConnector.serverTime = T0.AddHours(9);
		Engine.Run(30);
		Assert.Equal(2, UnitTrainingManager.GetUnitLevel(0));
	}
}

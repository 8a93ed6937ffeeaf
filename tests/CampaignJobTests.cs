using System;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

// The single-player campaign from the HUD's attack button, and the first start's chapters, as a user reaches them.
public class CampaignJobTests
{
	const string MainUI = "MiscObjects/Director/Container/GameScreen/GameScreenUI/Camera/Anchor/Panel/MainUI/";

	// The campaign maps as the server stand-in keeps them.
	static string[] KeptMaps(GameServer.Server server)
	{
		return JsonNode.Parse(Assert.Single(server.Accounts.Values).GameState)["Campaigns"]["campaignData"].AsArray().Select(m => (string)m).ToArray();
	}

	// The HUD's attack button: the campaign's map.
	static UICampaign CampaignMap()
	{
		Player.Click(MainUI + "BottomLeft/BtnAttack", "OpenCampaign");
		return UIManager.Instance.uiCampaign;
	}

	static string Label(UICampaign map, string path) { return map.campaignPopup.transform.Find("Right/" + path).GetComponent<UILabel>().text; }

	// The selected map's fight button: the fight screen with its village.
	static FightScreen Open(CampaignNode node)
	{
		Player.Click(node.btnFight);
		Assert.True(Player.RunUntil(() => Director.Instance.currentScreen is FightScreen && Global.isScreenLoaded, 600), Player.Log.ToString());
		Engine.Run(60);
		Assert.True(FightScreen.isCampaign);
		// The stop button that the tutorial hides on the first maps is the one the fight uses.
		Assert.Same(FightUIManager.Instance.fightScript.stopButtonMsg.transform, Director.Instance.currentScreen.transform.Find("FightScreenUI/FightScreenUI/Camera/Anchor/Panel/MainUI/SetFight/BtnStop"));
		return (FightScreen)Director.Instance.currentScreen;
	}

	// Its fight: four troops put down, the result popup's return home.
	static PopupResultScript Fight(CampaignNode node)
	{
		FightScreen screen = Open(node);
		PopupResultScript result = BattleJobTests.Fight(screen, 4);
		Assert.Equal(3, screen.numStars);
		Player.Click(result.btnReturn);
		Assert.True(Player.RunUntil(() => Director.Instance.currentScreen is GameScreen && Global.isScreenLoaded, 600), Player.Log.ToString());
		return result;
	}

	[Fact]
	public void ACampaignMapWonOnTheFightScreenKeepsItsStarsAndLootAndOpensTheNextAcrossARestart()
	{
		if (Player.Elsewhere()) return;
		GameServer.Server server = BattleJobTests.Attacker("campaign", 9);   // one left to open the map after the restart
		try
		{
			int gold = HUDUser.Instance.GetGold();
			UICampaign map = CampaignMap();
			// The first two maps are open, the furthest selected with its loot; the goblin camp waits for the outpost's win.
			Assert.True(map.nodeList[1].unlockedView.activeSelf && map.nodeList[1].selectedView.activeSelf);
			Assert.True(map.nodeList[2].lockedView.activeSelf);
			Assert.Equal(1000.ToString("N0"), Label(map, "CampaignLoot/Wrapper/Gold/Label"));
			// Once the screen has settled, the locked camp tapped: selected with its loot, but no fight button; then the outpost's own.
			Engine.Run(60);
			Player.Click(map.nodeList[2].btnMessage);
			Assert.True(Player.RunUntil(() => Label(map, "CampaignLoot/Wrapper/Gold/Label") == 1500.ToString("N0"), 30));
			Assert.False(map.nodeList[2].btnFight.gameObject.activeInHierarchy || map.nodeList[1].btnFight.gameObject.activeInHierarchy);
			Player.Click(map.nodeList[1].btnMessage);
			int loot = int.Parse(Fight(map.nodeList[1]).resultGoldLabel.text.Replace(",", ""));
			Assert.Equal(1000, loot);
			Assert.Equal(Math.Min(gold + loot, HUDUser.Instance.GetMaxGoldCapacity()), HUDUser.Instance.GetGold());

			// The map opened again: the goblin camp open and selected with its loot, and fought from there.
			map = CampaignMap();
			Assert.True(map.nodeList[2].unlockedView.activeSelf && map.nodeList[2].selectedView.activeSelf);
			Assert.Equal(1500.ToString("N0"), Label(map, "CampaignLoot/Wrapper/Gold/Label"));
			Fight(map.nodeList[2]);
			Assert.Equal(new[] { "1,500,500,0,True,0", "2,0,0,0,True,3", "3,500,500,0,True,3", "4,2000,2000,0,True,0" }, KeptMaps(server));
			Assert.Equal(1, Player.Exceptions());   // the signature check's
		}
		finally { server.Stop(); }
		Assert.Equal("3 stars, next open with 2,000, camp 500", Player.Again(typeof(CampaignJobTests), nameof(CampaignAgain)));
	}

	public static string CampaignAgain()
	{
		GameServer.Server server = Player.Returning("campaign");
		try
		{
			UICampaign map = CampaignMap();
			Engine.Run(30);
			string seen = map.nodeList[2].starIcons.Count(s => s.spriteName == "BattleLog_CresentMini") + " stars, next " + (map.nodeList[3].unlockedView.activeSelf ? "open" : "locked") + " with " + Label(map, "CampaignLoot/Wrapper/Gold/Label");
			Player.Click(map.nodeList[2].btnMessage);   // the camp again: what loot is left
			Engine.Run(30);
			return seen + ", camp " + Label(map, "CampaignLoot/Wrapper/Gold/Label");
		}
		finally { server.Stop(); }
	}

	const string Loading = "MiscObjects/Director/Container/SplashScreen/Loading/", GameUI = "MiscObjects/Director/Container/GameScreen/GameScreenUI/",
		FightUI = "MiscObjects/Director/Container/FightScreen/FightScreenUI/FightScreenUI/";

	static bool Shown(string path) { GameObject g = Player.Find(path); return g != null && g.activeInHierarchy; }

	// What a dialogue's label says, if it is there at all.
	static string Said(string path) { return Player.Find(path)?.GetComponent<UILabel>().text ?? ""; }

	// The chapters' progress as the server stand-in keeps it with the village.
	static JsonNode KeptChapters(GameServer.Server server) { return JsonNode.Parse(Assert.Single(server.Accounts.Values).GameState)["ChapterManager"]; }

	[Fact]
	public void TheFirstStartsComicAndTutorialRunInOrderAsThePlayerTapsAndNotAgainAtTheNextStart()
	{
		if (Player.Elsewhere()) return;
		GameServer.Server server = Player.Start("chapters");
		try
		{
			Player.Login();
			Player.Click(Loading + "Camera/Anchor/PopupLanguage/Languages/English", "EventSelectLanguage");
			// The comic on the splash screen: the village waits for its tap.
			Assert.True(Player.RunUntil(() => Said(Loading + "Dialog/Text") == "Chief, your village is waiting.", 300), Player.Log.ToString());
			Assert.False(Global.isScreenLoaded);
			Player.Click(Loading + "Dialog/BtnNext", "SkipAction");
			Assert.True(Player.RunUntil(() => Global.isScreenLoaded, 600), Player.Log.ToString());
			// The tutorial: the welcome, then the town hall shown with an arrow over it, each waiting for the tap.
			Assert.True(Player.RunUntil(() => Shown(GameUI + "Dialog") && Said(GameUI + "Dialog/Text") == "Welcome, chief: this village is yours.", 60));
			Player.Click(GameUI + "Dialog/BtnNext", "SkipAction");
			Assert.True(Player.RunUntil(() => Shown(GameUI + "Dialog") && Said(GameUI + "Dialog/Text") == "This is your town hall: keep it safe.", 60));
			Transform townHall = Player.Building(TileObject.Type.TOWN_HALL).transform;
			Assert.NotNull(townHall.Find("HintArrow"));
			Player.Click(GameUI + "Dialog/BtnNext", "SkipAction");
			Assert.True(Player.RunUntil(() => !ChapterManager.IsRunning, 60));
			Assert.Null(townHall.Find("HintArrow"));
			Assert.False(Shown(GameUI + "Dialog"));
			Player.Wait(server, TimeSpan.FromSeconds(31));   // the village is saved every 30 seconds
			Assert.True(Player.RunUntil(() => KeptChapters(server)?["tutorial:completed"]?.GetValue<bool>() == true, 30));
			Assert.True(KeptChapters(server)["Comic01:completed"].GetValue<bool>());
		}
		finally { server.Stop(); }
		Assert.Equal("comic: , tutorial: ", Player.Again(typeof(CampaignJobTests), nameof(ChaptersAgain)));
	}

	// The next start: the village comes without a tap, no chapter runs.
	public static string ChaptersAgain()
	{
		GameServer.Server server = Player.Returning("chapters");
		try
		{
			Engine.Run(60);
			return "comic: " + Said(Loading + "Dialog/Text") + ", tutorial: " + Said(GameUI + "Dialog/Text") + (ChapterManager.IsRunning ? ", a chapter running" : "");
		}
		finally { server.Stop(); }
	}

	[Fact]
	public void ATutorialLeftAtAStepResumesThereAtTheNextStart()
	{
		if (Player.Elsewhere()) return;
		GameServer.Server server = Player.NewPlayer("resume");
		try
		{
			Player.Click(GameUI + "Dialog/BtnNext", "SkipAction");   // the welcome
			Assert.True(Player.RunUntil(() => Said(GameUI + "Dialog/Text").StartsWith("This is"), 60));
			Player.Wait(server, TimeSpan.FromSeconds(31));   // saved while the town hall's dialogue waits
			Assert.True(Player.RunUntil(() => KeptChapters(server)?["tutorial:action"]?.GetValue<int>() == 1, 30));
		}
		finally { server.Stop(); }
		Assert.Equal("This is your town hall: keep it safe., done", Player.Again(typeof(CampaignJobTests), nameof(Resumed)));
	}

	// The next start: the first dialogue shown, and the chapter after one tap on it.
	public static string Resumed()
	{
		GameServer.Server server = Player.Returning("resume");
		try
		{
			Assert.True(Player.RunUntil(() => Said(GameUI + "Dialog/Text") != "", 60));
			string said = Said(GameUI + "Dialog/Text");
			Player.Click(GameUI + "Dialog/BtnNext", "SkipAction");
			return said + (Player.RunUntil(() => !ChapterManager.IsRunning, 60) ? ", done" : ", still running");
		}
		finally { server.Stop(); }
	}

	// The town hall's upgrade (the gold it lacks paid in gems), and its time waited.
	public static void UpgradeTownHall(GameServer.Server server, TimeSpan time)
	{
		VillageJobTests.Upgrade(Player.Building(TileObject.Type.TOWN_HALL), UIObjectInfo.ButtonType.UPGRADE_GOLD);
		BattleJobTests.Pay();
		Player.Wait(server, time);
	}

	// The game started again (this many starts in all) for a comic: the login as the first time, the comic tapped, the village.
	public static void Restarted(int starts, string comic)
	{
		Assert.True(Player.RunUntil(() => Regex.Matches(Player.Log.ToString(), "at AdMob.ChiaKhoa.ChuKy").Count == starts, 600), "no restart:\n" + Player.Log);
		Player.Login();
		Assert.True(Player.RunUntil(() => Said(Loading + "Dialog/Text") == comic, 600), Player.Log.ToString());
		Player.Click(Loading + "Dialog/BtnNext", "SkipAction");
		Assert.True(Player.RunUntil(() => Director.Instance.currentScreen is GameScreen && Global.isScreenLoaded, 600), Player.Log.ToString());
	}

	[Fact]
	public void ATownHallAtLevelThreeOpensTheColonialFortWhoseWinBringsItsChaptersAndAtLevelFourTheRevengeMap()
	{
		if (Player.Elsewhere()) return;
		GameServer.Server server = BattleJobTests.Attacker("fort", 6);   // one left to open the map at the end
		try
		{
			// The town hall at level 2, then 3: the game starts again for its comic, then its dialogue in the village.
			UpgradeTownHall(server, TimeSpan.FromSeconds(6));
			UpgradeTownHall(server, TimeSpan.FromHours(3));
			Player.StillThere();
			Restarted(2, "The goblins are gathering beyond the hills.");
			Assert.True(Player.RunUntil(() => Said(GameUI + "Dialog/Text") == "Your town hall has grown: the goblins have noticed.", 60));
			Player.Dialogues();

			// The campaign's map: the fort open and selected with its loot; its fight begins with its chapter.
			UICampaign map = CampaignMap();
			CampaignNode fort = map.nodeList[10];
			Assert.True(Player.RunUntil(() => fort.selectedView.activeInHierarchy, 60));
			Assert.Equal(4000.ToString("N0"), Label(map, "CampaignLoot/Wrapper/Gold/Label"));
			FightScreen screen = Open(fort);
			Assert.Equal((11, "Take the fort: put your troops down."), (FightScreen.campType, Said(FightUI + "Dialog/Text")));
			Player.Click(FightUI + "Dialog/BtnNext", "SkipAction");
			Assert.True(Player.RunUntil(() => !ChapterManager.IsRunning, 60));
			PopupResultScript result = BattleJobTests.Fight(screen, 5);
			Assert.Equal(3, screen.numStars);

			// Won: home, the game starts again for the fort's comic, then the village's next dialogue.
			Player.Click(result.btnReturn);
			Restarted(3, "The fort is ours: the goblins will come back for it.");
			Assert.True(Player.RunUntil(() => Said(GameUI + "Dialog/Text") == "Rebuild the clan castle to call on your friends.", 60));
			Player.Dialogues();

			// The town hall at level 4: its dialogue, and the revenge map open and selected on the campaign's map.
			UpgradeTownHall(server, TimeSpan.FromHours(4));
			Assert.True(Player.RunUntil(() => Said(GameUI + "Dialog/Text") == "The goblins are back: ready your army.", 60));
			Player.Dialogues();
			map = CampaignMap();
			Assert.True(Player.RunUntil(() => map.nodeList[19].selectedView.activeInHierarchy, 60));
			Assert.Equal(6000.ToString("N0"), Label(map, "CampaignLoot/Wrapper/Gold/Label"));
			Assert.Equal(3, Player.Exceptions());   // the signature check's, at each start
		}
		finally { server.Stop(); }
	}
}

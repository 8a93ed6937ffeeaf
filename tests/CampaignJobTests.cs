using System;
using System.Linq;
using System.Text.Json.Nodes;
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

	[Fact]
	public void ACampaignMapWonOnTheFightScreenKeepsItsStarsAndLootAndOpensTheNextAcrossARestart()
	{
		if (Player.Elsewhere()) return;
		GameServer.Server server = BattleJobTests.Attacker("campaign", 5);   // one left to open the map after the restart
		try
		{
			int gold = HUDUser.Instance.GetGold();
			UICampaign map = CampaignMap();
			// The first two maps are open, the furthest selected with its loot; the goblin camp waits for the outpost's win.
			Assert.True(map.nodeList[1].unlockedView.activeSelf && map.nodeList[1].selectedView.activeSelf);
			Assert.True(map.nodeList[2].lockedView.activeSelf);
			Assert.Equal(1000.ToString("N0"), Label(map, "CampaignLoot/Wrapper/Gold/Label"));
			Player.Click(map.nodeList[1].btnFight);
			Assert.True(Player.RunUntil(() => Director.Instance.currentScreen is FightScreen && Global.isScreenLoaded, 600), Player.Log.ToString());
			Engine.Run(60);
			var screen = (FightScreen)Director.Instance.currentScreen;
			Assert.True(FightScreen.isCampaign);
			PopupResultScript result = BattleJobTests.Fight(screen, 4);
			Assert.Equal(3, screen.numStars);
			int loot = int.Parse(result.resultGoldLabel.text.Replace(",", ""));
			Assert.Equal(1000, loot);
			Player.Click(result.btnReturn);
			Assert.True(Player.RunUntil(() => Director.Instance.currentScreen is GameScreen && Global.isScreenLoaded, 600), Player.Log.ToString());
			Assert.Equal(Math.Min(gold + loot, HUDUser.Instance.GetMaxGoldCapacity()), HUDUser.Instance.GetGold());
			Assert.Equal(new[] { "1,500,500,0,True,0", "2,0,0,0,True,3", "3,1500,1500,0,True,0" }, KeptMaps(server));
		}
		finally { server.Stop(); }
		Assert.Equal("3 stars, camp open", Player.Again(typeof(CampaignJobTests), nameof(CampaignAgain)));
	}

	public static string CampaignAgain()
	{
		GameServer.Server server = Player.Start("campaign", false);
		try
		{
			Player.Login();
			Assert.True(Player.RunUntil(() => Global.isScreenLoaded, 600), "no village:\n" + Player.Log);
			UICampaign map = CampaignMap();
			Engine.Run(30);
			return map.nodeList[1].starIcons.Count(s => s.spriteName == "BattleLog_CresentMini") + " stars, camp " + (map.nodeList[2].unlockedView.activeSelf ? "open" : "locked");
		}
		finally { server.Stop(); }
	}
}

using System;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;
using static TileObject.Type;

// Attacks, replays, the defence log, revenge, and another player's village and profile: two players share a server
// stand-in, each on a device (a data folder) of their own, their starts one after the other.
public class BattleJobTests
{
	const string MainUI = "MiscObjects/Director/Container/GameScreen/GameScreenUI/Camera/Anchor/Panel/MainUI/";

	static GameServer.Account Account(GameServer.Server server, string id) { return server.Accounts[id]; }

	// A village with a barrack and an army camp, and this many barbarians trained.
	public static GameServer.Server Attacker(string device, int barbarians)
	{
		GameServer.Server server = Player.Village(device);
		Army(server, barbarians);
		return server;
	}

	// A barrack and an army camp bought (what the storages lack paid in gems), this many barbarians trained.
	static void Army(GameServer.Server server, int barbarians)
	{
		TileObject barrack = VillageJobTests.Buy("Army", BARRACK);
		Pay();
		Player.Wait(server, TimeSpan.FromSeconds(61));
		VillageJobTests.Buy("Army", ARMY_CAMP);
		Pay();
		Player.Wait(server, TimeSpan.FromSeconds(301));
		Train(server, barrack, barbarians);
	}

	// This many barbarians trained in the barrack, through its popup.
	public static void Train(GameServer.Server server, TileObject barrack, int barbarians)
	{
		Player.Select(barrack);
		Player.Click(VillageJobTests.Action(UIObjectInfo.ButtonType.TRAIN_TROOPS));
		UIButtonMessage barbarian = Player.Popup("PopupTraining/CreateUnitPanel/BarrackUnitList/00_0");
		for (int i = 0; i < barbarians; i++) { Player.Click(barbarian); Pay(); }
		Player.Click(Player.Popup("PopupTraining/BtnClose"));
		Player.Wait(server, TimeSpan.FromSeconds(20 * barbarians + 1));
	}

	// What the storages lack for an action, bought for gems where the game offers it.
	public static void Pay()
	{
		if (UIPopup.Instance.IsPopupOpen(UIPopup.PopupType.PURCHASE_RESOURCE)) Player.Click(Player.Popup("PopupPurchaseResource/BtnOK"));
	}

	// The HUD's attack button, the campaign's multiplayer search (confirmed by a shielded player): the fight screen with an opponent's village.
	public static FightScreen Search(bool shielded = false)
	{
		Player.Click(MainUI + "BottomLeft/BtnAttack", "OpenCampaign");
		Engine.Run(30);   // the map opens
		Player.Click(UIManager.Instance.uiCampaign.campaignPopup.transform.Find("Left/Multiplayer/BtnWrapper/BtnFindMatch").GetComponent<UIButtonMessage>());
		if (shielded) ClanJobTests.Confirm(UIPopup.PopupType.ENTER_FIGHT_SCREEN);   // the shield goes
		Assert.True(Player.RunUntil(() => Director.Instance.currentScreen is FightScreen && Global.isScreenLoaded, 600), Player.Log.ToString());
		Engine.Run(60);   // the clouds open and the scouting time starts
		return (FightScreen)Director.Instance.currentScreen;
	}

	// The troops put down by taps on the ground beside the village, the fight to its end, the result popup.
	public static PopupResultScript Fight(FightScreen screen, int troops)
	{
		for (int i = 0; i < troops; i++) Player.Tap(screen.floor.TileToWorld(25, 25));
		Assert.True(Player.RunUntil(() => screen.IsStopBattle(), 30 * 240));
		PopupResultScript result = null;
		Assert.True(Player.RunUntil(() => (result = UnityEngine.Object.FindObjectOfType<PopupResultScript>()) != null, 300));
		return result;
	}

	[Fact]
	public void TheNextButtonLoadsAnotherOpponentForItsGold()
	{
		if (Player.Elsewhere()) return;
		GameServer.Server server = Attacker("next", 1);
		try
		{
			string[] others = { Player.Other(server), Player.Other(server) };
			Player.Wait(server, TimeSpan.FromSeconds(31));   // the village saved: the search's gold is the only change
			int gold = HUDUser.Instance.GetGold();
			Search();
			string first = FightScreen.opponentId;
			Player.Click(UnityEngine.Object.FindObjectOfType<SetFightScript>().nextButton);
			Assert.True(Player.RunUntil(() => FightScreen.opponentId != first && Director.Instance.currentScreen is FightScreen && Global.isScreenLoaded, 600), Player.Log.ToString());
			Assert.Equal(others.OrderBy(o => o), new[] { first, FightScreen.opponentId }.OrderBy(o => o));
			Assert.Equal(gold - 2 * UICampaign.matchCost, HUDUser.Instance.GetGold());
			Assert.Equal(gold - 2 * UICampaign.matchCost, (int)JsonNode.Parse(Account(server, AccountManager.userId).GameState)["HUD"]["hInfo"][2]);   // the next one paid on the server

			// Left without a fight: home, the village as the server keeps it, both searches paid.
			Player.Click(UnityEngine.Object.FindObjectOfType<SetFightScript>().stopButtonMsg);
			Assert.True(Player.RunUntil(() => Director.Instance.currentScreen is GameScreen && Global.isScreenLoaded, 600), Player.Log.ToString());
			Assert.Equal(gold - 2 * UICampaign.matchCost, HUDUser.Instance.GetGold());
		}
		finally { server.Stop(); }
	}

	[Fact]
	public void ASearchWithNobodyToFightGivesItsGoldBackAndTheNextSearchFindsTheOneWhoCame()
	{
		if (Player.Elsewhere()) return;
		GameServer.Server server = Attacker("alone", 1);
		try
		{
			int gold = HUDUser.Instance.GetGold();
			Player.Click(MainUI + "BottomLeft/BtnAttack", "OpenCampaign");
			Player.Click(UIManager.Instance.uiCampaign.campaignPopup.transform.Find("Left/Multiplayer/BtnWrapper/BtnFindMatch").GetComponent<UIButtonMessage>());
			Assert.True(Player.RunUntil(() => UIPopup.Instance.IsPopupOpen(UIPopup.PopupType.ERROR), 300), Player.Log.ToString());
			Assert.Equal(gold, HUDUser.Instance.GetGold());
			Player.Click(Player.Popup("PopupError/BtnClose"));
			Engine.Run(60);
			string other = Player.Other(server);
			Search();
			Assert.Equal(other, FightScreen.opponentId);
		}
		finally { server.Stop(); }
	}

	// The defender's village, then the attacker's fight against it (in a load context of its own): its ids.
	static string[] Attacked(string world)
	{
		Player.NewWorld(world);
		GameServer.Server server = Player.Village("defender");
		string defender = AccountManager.userId;
		VillageJobTests.Buy("Defenses", CANNON);
		Player.Wait(server, TimeSpan.FromSeconds(61));   // the cannon built; the village, its tutorial done, is saved every 30 seconds
		Assert.True(Player.RunUntil(() => Account(server, defender).GameState.Contains("\"tutorial:completed\":true"), 30));
		Assert.Equal(1, Player.Exceptions());
		server.Stop();
		return new[] { defender, (string)Player.Again(typeof(BattleJobTests), nameof(Attack)) };
	}

	public static string Attack()
	{
		GameServer.Server server = Attacker("attacker", 4);
		try
		{
			GameServer.Account me = Account(server, AccountManager.userId), defender = server.Accounts.Values.First(a => a != me);
			int gold = HUDUser.Instance.GetGold();
			FightScreen screen = Search();
			Assert.Equal(defender.Id, FightScreen.opponentId);
			Assert.Equal(8, ObjectManager.Instance.tileObjects.Count);   // the defender's starting village and its cannon
			SetFightScript bar = FightUIManager.Instance.fightScript;
			var lootable = (bar.lootableGold.text, bar.lootableWater.text);
			Player.Tap(screen.floor.TileToWorld(25, 25));
			Assert.Equal("x3", bar.unitGrid.GetChild(0).Find("Unit/Label").GetComponent<UILabel>().text);   // a barbarian down
			PopupResultScript result = Fight(screen, 3);
			Assert.Equal(3, screen.numStars);
			Assert.All(result.stars, star => Assert.True(star.gameObject.activeSelf));
			Assert.Equal(lootable, (result.resultGoldLabel.text, result.resultWaterLabel.text));   // all that the village held to loot, taken
			int trophies = int.Parse(result.resultTrophyLabel.text), loot = int.Parse(result.resultGoldLabel.text.Replace(",", ""));
			Assert.True(trophies > 0 && loot > 0);
			Player.Click(result.btnReturn);
			Assert.True(Player.RunUntil(() => Director.Instance.currentScreen is GameScreen && Global.isScreenLoaded, 600), Player.Log.ToString());
			Assert.Equal(Math.Min(gold - UICampaign.matchCost + loot, HUDUser.Instance.GetMaxGoldCapacity()), HUDUser.Instance.GetGold());   // what the storages hold
			Assert.Equal(trophies, HUDUser.Instance.GetTrophies());
			Assert.Equal(0, UnitTrainingManager.GetUnit(0));   // the barbarians went into the fight
			// Kept: the trophies moved, the defender's storages gave the loot, the shield, the battle in both logs.
			Assert.Equal(trophies, me.Trophies);
			Assert.Equal(0, defender.Trophies);
			Assert.True((int)JsonNode.Parse(defender.GameState)["HUD"]["hInfo"][2] < 750);
			Assert.NotEqual("null", defender.ShieldActiveTime);
			Assert.Equal(Assert.Single(me.Attacks).ReplayId, Assert.Single(defender.Defenses).ReplayId);
			Assert.Equal(1, Player.Exceptions());   // the signature check's
			return me.Id;
		}
		finally { server.Stop(); }
	}

	[Fact]
	public void AnAttackFindsAnotherVillageWhoseDestructionWinsStarsLootAndTrophiesKeptForBothPlayers()
	{
		if (Player.Elsewhere()) return;
		Attacked("attack");
	}

	// The HUD's mail button, a tab of the inbox (TabBattleLog, TabDefenseLog), and the newest battle's row.
	static BattleItemScript LogRow(string tab)
	{
		Player.Click(MainUI + "BottomLeft/BtnMail", "OpenInbox");
		Transform inbox = UIInbox.Instance.transform;
		Player.Click(inbox.Find(tab).GetComponent<UIButtonMessage>());
		DraggableCameraExtend list = inbox.Find("BattleLogContent").GetComponent<DraggableCameraExtend>();
		Assert.True(Player.RunUntil(() => list.listRowScripts?.Length > 0 && list.listRowScripts[0].child != null, 300), Player.Log.ToString());
		return list.listRowScripts[0].child.GetComponent<BattleItemScript>();
	}

	// At the attacker's next start, the attack log's replay plays the battle back to the result that the server kept.
	public static string AttackerReplays()
	{
		GameServer.Server server = Player.Returning("attacker");
		try
		{
			JsonNode kept = JsonNode.Parse(Assert.Single(Account(server, AccountManager.userId).Attacks).Data);
			BattleItemScript row = LogRow("TabBattleLog");
			Assert.Equal(kept["opponentName"].ToString(), row.username.text);
			Player.Click(row.btnReplay);
			Assert.True(Player.RunUntil(() => Director.Instance.currentScreen is FightScreen && FightScreen.isReplay && Global.isScreenLoaded, 600), Player.Log.ToString());
			PopupReplayScript result = null;
			Assert.True(Player.RunUntil(() => (result = UnityEngine.Object.FindObjectOfType<PopupReplayScript>()) != null, 30 * 240), Player.Log.ToString());
			var screen = (FightScreen)Director.Instance.currentScreen;
			Assert.Equal((int)kept["numStars"], screen.numStars);
			Assert.Equal(kept["percentDamage"] + "%", result.percentLabel.text);
			Assert.Equal((int)kept["numStars"], result.stars.Count(s => s.activeSelf));
			Assert.Equal(1, Player.Exceptions());
			return "ok";
		}
		finally { server.Stop(); }
	}

	[Fact]
	public void TheAttackLogsReplayPlaysTheBattleBackToItsResult()
	{
		if (Player.Elsewhere()) return;
		Attacked("replay");
		Assert.Equal("ok", Player.Again(typeof(BattleJobTests), nameof(AttackerReplays)));
	}

	// At the defender's next start: the defence notice, then the defence log's revenge button.
	public static string DefenderTakesRevenge()
	{
		GameServer.Server server = Player.Returning("defender");
		try
		{
			GameServer.Account me = Account(server, AccountManager.userId), attacker = server.Accounts.Values.First(a => a != me);
			UIPopupDefenseNotice notice = null;
			Assert.True(Player.RunUntil(() => (notice = UIPopup.Instance.GetOpeningPopup(UIPopup.PopupType.DEFENSE_NOTICE) as UIPopupDefenseNotice) != null, 300));
			Transform row = notice.transform.Find("InfoPanel/Table/00DefenseInfoRow");
			Assert.Equal(attacker.Name, row.Find("LblName").GetComponent<UILabel>().text);
			Assert.Equal("-" + attacker.Trophies, row.Find("LblGainedTrophy").GetComponent<UILabel>().text);
			Assert.Equal(0, HUDUser.Instance.GetTrophies());
			Player.Click(notice.transform.Find("BtnOK").GetComponent<UIButtonMessage>());

			Engine.Run(240);   // the ruins recover
			Player.Wait(server, TimeSpan.FromHours(3));   // a fight back needs troops, trained with the elixir collected since
			Player.StillThere();
			Player.Tap(Player.Building(ELIXIR_COLLECTOR));
			Army(server, 1);
			Player.Wait(server, TimeSpan.FromSeconds(31));   // the village saved, nothing left to save
			BattleItemScript log = LogRow("TabDefenseLog");
			Assert.Equal(attacker.Name, log.username.text);
			Player.Click(log.btnRevenge);
			Player.Click(Player.Popup("PopupRevenge/BtnOK"));   // the shield that the attack gave ends
			Assert.True(Player.RunUntil(() => Director.Instance.currentScreen is FightScreen && Global.isScreenLoaded, 600), Player.Log.ToString());
			Assert.Equal(attacker.Id, FightScreen.opponentId);
			Assert.True(FightScreen.isRevenge);
			Assert.Equal(JsonNode.Parse(attacker.GameState)["Objects"]["bds"].AsArray().Count, ObjectManager.Instance.tileObjects.Count);   // the attacker's village
			Assert.False(Assert.Single(me.Defenses).CanRevenge);   // once for each attack

			// The fight, and home: the shield stays ended, on the HUD and on the server.
			Player.Click(Fight((FightScreen)Director.Instance.currentScreen, 1).btnReturn);
			Assert.True(Player.RunUntil(() => Director.Instance.currentScreen is GameScreen && Global.isScreenLoaded, 600), Player.Log.ToString());
			Assert.Equal(("MainScreen_None", ""), (UIManager.Instance.shieldLabel.text, me.ShieldActiveTime));
			Assert.Equal(1, Player.Exceptions());
			return "ok";
		}
		finally { server.Stop(); }
	}

	[Fact]
	public void TheDefenderSeesWhatTheAttackTookAtTheNextStartAndTakesRevengeFromTheDefenceLog()
	{
		if (Player.Elsewhere()) return;
		Attacked("revenge");
		Assert.Equal("ok", Player.Again(typeof(BattleJobTests), nameof(DefenderTakesRevenge)));
	}

	// The defence log's row: the attacker's profile, then the profile's visit button shows their village; home again.
	public static string DefenderVisitsTheAttacker()
	{
		GameServer.Server server = Player.Returning("defender");
		try
		{
			GameServer.Account attacker = server.Accounts.Values.First(a => a.Id != AccountManager.userId);
			Assert.True(Player.RunUntil(() => UIPopup.Instance.IsPopupOpen(UIPopup.PopupType.DEFENSE_NOTICE), 300));
			Player.Click(Player.Popup("PopupDefenseNotice/BtnOK"));
			Player.Click(LogRow("TabDefenseLog").rowBtnMessage);
			Player.Click(UIInbox.Instance.transform.Find("TipBoxPanel/Tipbox/Table/00_BtnViewProfile").GetComponent<UIButtonMessage>());
			UIViewProfile profile = null;
			Assert.True(Player.RunUntil(() => (profile = UIViewProfile.Instance) != null && profile.lblTrophyNum.text == attacker.Trophies.ToString("N0"), 300), Player.Log.ToString());
			Assert.Equal((attacker.Name, attacker.Level.ToString()), (profile.lblUsername.text, profile.lblLevel.text));
			Assert.Equal("1", profile.txtAttacksWonLabel.text);
			Assert.Equal("1", profile.bottomUnits.transform.Find("00_unit").GetComponent<UsedUnitScript>().unitLevel.text);   // the barbarians' level
			Player.Click(profile.btnVisit);
			Assert.True(Player.RunUntil(() => Director.Instance.currentScreen is ViewOtherScreen && Global.isScreenLoaded, 600), Player.Log.ToString());
			Assert.Equal(attacker.Id, ViewOtherScreen.playerId);
			Assert.Equal(JsonNode.Parse(attacker.GameState)["Objects"]["bds"].AsArray().Count, ObjectManager.Instance.tileObjects.Count);
			Player.Click(UIManager.Instance.transform.Find("Camera/Anchor/Panel/ViewOtherMainUI/BottomLeft/BtnReturnHome").GetComponent<UIButtonMessage>());
			Assert.True(Player.RunUntil(() => Director.Instance.currentScreen is GameScreen && Global.isScreenLoaded, 600));
			Assert.Equal(1, Player.Exceptions());
			return "ok";
		}
		finally { server.Stop(); }
	}

	[Fact]
	public void ADefenceLogRowOpensTheAttackersProfileWhoseVisitButtonShowsTheirVillage()
	{
		if (Player.Elsewhere()) return;
		Attacked("visit");
		Assert.Equal("ok", Player.Again(typeof(BattleJobTests), nameof(DefenderVisitsTheAttacker)));
	}
}

using System;
using System.Linq;
using UnityEngine;
using Xunit;
using Cmd = ClientUserRequestCommandId;
using Other = ClanJobTests.Other;

// Tribe wars: the player leads a clan of five who take part, another clan of five (players without a device, acting
// through the server) searches at the same size; from the HUD's clan-war button, the war map and its buttons.
public class WarJobTests
{
	const string MainUI = "MiscObjects/Director/Container/GameScreen/GameScreenUI/Camera/Anchor/Panel/MainUI/";

	// The player's new clan "Lions" with four members, and the clan "Tigers" of five others, whose leader comes first.
	static (Other[] mates, Other[] tigers) Clans(GameServer.Server server)
	{
		ClanJobTests.Rich();
		ClanJobTests.Create("Lions");
		Player.Click(Player.Popup("PopupClan/BtnClose"));
		var others = Enumerable.Range(0, 9).Select(i => new Other(server, (i < 4 ? "Mate" : "Tiger") + i)).ToArray();
		others[4].CreateClan("Tigers", ClanPolicy.ANYONE);
		for (int i = 0; i < 9; i++) if (i != 4) Assert.Equal(0, others[i].Send(GameServer.Server.CLAN, Cmd.JOIN_CLAN, "clanId", i < 4 ? AccountManager.clanId : server.ClanList[1].Id));
		return (others.Take(4).ToArray(), others.Skip(4).ToArray());
	}

	static GameServer.War War(GameServer.Server server) { return server.WarList.LastOrDefault(w => w.Clans.Contains(AccountManager.clanId)); }

	// The HUD's clan-war button: the map (opened once its popups are closed), or the participant choice of a clan at no war.
	static void OpenWar()
	{
		Player.Click(MainUI + "BottomLeft/BtnClanWar", "OpenClanWar");
		Engine.Run(10);
	}

	// The participant choice's rows, once the members are listed (this many of them in).
	static WarParticipantRow[] Participants(int inWar, int members = 5)
	{
		Transform table = null;
		Assert.True(Player.RunUntil(() => UIPopup.Instance.IsPopupOpen(UIPopup.PopupType.START_WAR) && UIPopupTribeWarSelectParticipant.Instance.GetWarSize() == inWar
			&& (table = UIPopupTribeWarSelectParticipant.Instance.transform.Find("ScrollView/Table")).childCount == members, 300), Player.Log.ToString());
		return Enumerable.Range(0, members).Select(i => table.GetChild(i).GetComponent<WarParticipantRow>()).ToArray();
	}

	// The player's clan and the other one at war, matched at the queue's scan after both searched at the size of five; the
	// war map opened on the preparation day. The player's clan mates and the other clan's members.
	static (Other[] mates, Other[] tigers) AtWar(GameServer.Server server)
	{
		var clans = Clans(server);
		OpenWar();
		Participants(5);
		Search(server, clans.tigers);
		return clans;
	}

	// The participant choice's start button: the search shows; the other clan searches at the same size: at the queue's next
	// scan the two are matched, and the search shows the war map.
	static void Search(GameServer.Server server, Other[] tigers)
	{
		Player.Click(Player.Popup("PopupTribeWarSelectParticipant/BtnStart"));
		Assert.True(Player.RunUntil(() => UIPopup.Instance.IsPopupOpen(UIPopup.PopupType.TRIBE_WAR_SEARCH), 60));
		Assert.Equal(0, tigers[0].Send(GameServer.Server.WAR, Cmd.ENTER_TRIBE_WAR_QUEUE, "userIds", string.Join(",", tigers.Select(t => t.Id)), "isReduceSize", false));
		Player.Wait(server, TimeSpan.FromSeconds(61));
		Assert.True(Player.RunUntil(() => UITribeWarInfo.Instance?.enemyTribeName.text == "Tigers" && UITribeWarMap.Instance.IsOpen(), 600), Player.Log.ToString());
	}

	// The war map's tutorial at its first showing, tapped through to the return-home button; then the village's, which
	// leads to the profile's war button (confirmed: in).
	static void Tutorials()
	{
		Assert.True(Player.RunUntil(() => TribeWarTutorial.isRunning, 60));
		TribeWarTutorial tutorial = TribeWarTutorial.Instance;
		UIButtonMessage next = tutorial.GetComponentsInChildren<UIButtonMessage>(true).Single(b => b.functionName == "PlayNextTutorialStep");
		UITribeWarMap map = UITribeWarMap.Instance;
		foreach (int text in new[] { 1, 2, 3, 0, 4, 5, 6, 0, 7, 8, 9 })
		{
			if (text == 0) { Player.Click(map.IsHome() ? map.btnEnemy : map.btnHome); continue; }   // the arrow's button: the other map
			Assert.True(Player.RunUntil(() => tutorial.TextBubbleMessage.text == "TribeWar_Tutorial_Text0" + text, 60), "text " + text + ": " + tutorial.TextBubbleMessage.text);
			Player.Click(next);
		}
		// The arrow on the info button: the war's overview, closed; then on the return-home button.
		Player.Click(map.bottomLeft.transform.Find("ButtonInfo").GetComponent<UIButtonMessage>());
		Player.Click(Player.Popup("PopupConfirm/BtnOK"));
		Assert.Equal(TribeWarTutorialSteps.HOME_BUTTON, (TribeWarTutorialSteps)tutorial.currentTutorialStep);
		Player.Click(map.bottomLeft.transform.Find("ButtonReturnHome").GetComponent<UIButtonMessage>());
		Assert.True(Player.RunUntil(() => TribeWarTutorial.isTutorialCompleted && !map.IsOpen() && TribeWarInOutTutorial.isRunning, 60));

		// The second, on the village: the arrow on the HUD's info button opens the profile, then on its tribe war button.
		TribeWarInOutTutorial inOut = TribeWarInOutTutorial.Instance;
		Assert.Equal("TribeWar_Tutorial_Text10", inOut.TextBubbleMessage.text);
		Player.Click(inOut.FakeInfoButton);
		Assert.Equal("TribeWar_Tutorial_Text11", inOut.TextBubbleMessage.text);
		Player.Click(inOut.FakeTribeWarButton);
		ClanJobTests.Confirm(UIPopup.PopupType.TRIBE_WAR_PREFERENCE);
		Assert.True(Player.RunUntil(() => TribeWarInOutTutorial.isTutorial2Completed && !TribeWarInOutTutorial.isRunning, 60));
		Player.Click(Player.Popup("PopupViewProfile/BtnClose"));
	}

	[Fact]
	public void TheWarTutorialsShowAtTheFirstWarMapAndAfterIt()
	{
		if (Player.Elsewhere()) return;
		GameServer.Server server = Player.Village("war-tutorial");
		try
		{
			AtWar(server);
			Tutorials();
			GameServer.Account me = server.Accounts[AccountManager.userId];
			Assert.True(Player.RunUntil(() => me.GameState.Contains("\"tribeWarInOutTutorial\":{\"isCompleted\":true}"), 60));
			Assert.Contains("\"tribeWarTutorial\":{\"isCompleted\":true}", me.GameState);
			Assert.True(me.InClanWar);

			// The war map again: no tutorial.
			OpenWar();
			Assert.True(Player.RunUntil(() => UITribeWarMap.Instance.IsOpen() && UITribeWarInfo.Instance.statusLabel.text == "Preparation_Day", 60));
			Engine.Run(10);
			Assert.False(TribeWarTutorial.isRunning);
		}
		finally { server.Stop(); }
	}

	// The war map's village of this member, on its side.
	static TownhallNode Node(bool enemy, string id)
	{
		UITribeWarMap map = UITribeWarMap.Instance;
		return (enemy ? map.listTownHallEnemy : map.listTownHallHome).Single(n => n.IsThisUser(id));
	}

	[Fact]
	public void TheWarMapShowsBothClansInOrderAndItsVillagesAreScoutedAndTheirWarCastlesGetTroops()
	{
		if (Player.Elsewhere()) return;
		GameServer.Server server = BattleJobTests.Attacker("war-map", 2);
		try
		{
			var (mates, tigers) = AtWar(server);
			Tutorials();
			OpenWar();
			UITribeWarMap map = UITribeWarMap.Instance;
			UITribeWarInfo info = UITribeWarInfo.Instance;
			Assert.True(Player.RunUntil(() => map.IsOpen() && info.statusLabel.text == "Preparation_Day", 60));
			GameServer.War war = War(server);
			Func<TownhallNode, string> label = n => n.transform.Find("Index").GetComponent<UILabel>().text + "." + n.transform.Find("Name").GetComponent<UILabel>().text;
			Assert.Equal("1.Tiger4 2.Tiger5 3.Tiger6 4.Tiger7 5.Tiger8", string.Join(" ", map.listTownHallEnemy.Select(label)));
			Assert.Equal(new[] { "1", "2", "3", "4", "5" }, war.Sides[0].Select(id => label(Node(false, id)).Split('.')[0]));   // in the kept order
			Assert.Equal(("Lions", "Tigers", "22h 59m"), (info.myTribeName.text, info.enemyTribeName.text, info.prepareTimeLabel.text));

			// The player's own village: the panel's request button, a message sent; a clan mate gives a troop to its war castle.
			TownhallNode mine = Node(false, AccountManager.userId);
			Player.Click(mine.townhallBtn);
			Transform panel = map.uiTribeWarSelectFriendly.transform;
			Assert.False(panel.Find("BtnDonate").gameObject.activeSelf);
			Player.Click(panel.Find("BtnRequestTroop").GetComponent<UIButtonMessage>());
			Transform request = UIPopupTribeWarRequestTroop.Instance.transform;
			request.Find("Input").GetComponent<UIInput>().text = "Archers please";
			Player.Click(request.Find("BtnSend").GetComponent<UIButtonMessage>());
			Assert.True(Player.RunUntil(() => panel.Find("DonateMessage").GetComponent<UILabel>().text == "Archers please", 60));
			Assert.Equal("Archers please", war.Bases[AccountManager.userId].Message);
			Assert.Equal(0, mates[0].Send(GameServer.Server.WAR, Cmd.DONATE_TROOP_WAR, "clanId", AccountManager.clanId, "memberId", AccountManager.userId, "unitType", 1, "unitLevel", 1, "unitSpace", 1));
			Assert.True(Player.RunUntil(() => panel.Find("Troops").GetComponent<UILabel>().text == "1/10", 60), panel.Find("Troops").GetComponent<UILabel>().text);

			// A clan mate's village: the panel's donate button, a barbarian tapped: it goes to the mate's war castle.
			Player.Click(Node(false, mates[1].Id).townhallBtn);
			Player.Click(panel.Find("BtnDonate").GetComponent<UIButtonMessage>());
			Transform donate = UITribeWarDonate.Instance.transform;
			Assert.Equal("10", donate.Find("SpaceLeft").GetComponent<UILabel>().text);
			Player.Click(donate.Find("Units/0").GetComponent<UIButtonMessage>());
			Assert.True(Player.RunUntil(() => donate.Find("SpaceLeft").GetComponent<UILabel>().text == "9", 60));
			Assert.Equal((1, 1), (UnitTrainingManager.GetUnit(0), war.Bases[mates[1].Id].Space));
			Player.Click(donate.Find("BtnClose").GetComponent<UIButtonMessage>());

			// Scouting an enemy village: the enemy map's button, a tap on the village, the panel's scout button: the village,
			// its place; the scout panel's button leads back to the map.
			Player.Click(map.btnEnemy);
			Player.Click(Node(true, tigers[2].Id).townhallBtn);
			Player.Click(panel.Find("BtnScout").GetComponent<UIButtonMessage>());
			Assert.True(Player.RunUntil(() => Director.Instance.currentScreen is ViewOtherScreen && Global.isScreenLoaded, 600), Player.Log.ToString());
			WarScoutPanelScript scout = UIManager.Instance.transform.Find("Camera/Anchor/Panel/ViewOtherMainUI/WarScoutPanel").GetComponent<WarScoutPanelScript>();
			Assert.Equal(("Tiger6", "3/5", "Enemy_Village_Text"), (scout.username.text, scout.villagePositionText.text, scout.enemyText.text));
			Assert.Equal(System.Text.Json.Nodes.JsonNode.Parse(server.Accounts[tigers[2].Id].GameState)["Objects"]["bds"].AsArray().Count, ObjectManager.Instance.tileObjects.Count);
			Player.Click(scout.btnReturnToWarMap);
			Assert.True(Player.RunUntil(() => !(Director.Instance.currentScreen is ViewOtherScreen) && Global.isScreenLoaded && UITribeWarMap.Instance?.IsOpen() == true, 600), Player.Log.ToString());
			Engine.Run(10);
			(map, info) = (UITribeWarMap.Instance, UITribeWarInfo.Instance);   // the village's screen anew

			// The war's stats, the enemy clan's tab: the clan as the server keeps it.
			Player.Click(info.btnWarStats);
			Player.Click(Player.Popup("PopupTribeWar/Tabs/2"));
			TribeWarDraggableCameraExtend enemy = UITribeWar.Instance.transform.Find("EnemyContent").GetComponent<TribeWarDraggableCameraExtend>();
			Assert.True(Player.RunUntil(() => enemy.clanName.text == "Tigers", 60), Player.Log.ToString());
			Assert.Equal("5/50", enemy.lblMembers.text);
			Player.Click(Player.Popup("PopupTribeWar/BtnClose"));

			// The preparation's time passes: battle day, the map on the enemy's side.
			Player.Wait(server, TimeSpan.FromHours(23));
			Player.StillThere();
			Assert.True(Player.RunUntil(() => info.statusLabel.text == "Battle_Day" && !map.IsHome(), 300), Player.Log.ToString());
			Assert.Equal(("23h 59m", "Attack_Remain"), (info.prepareTimeLabel.text, info.playerStatus.text));   // to the war's end; attacks left
			Assert.Equal(TribeWarStatus.BATTLE, war.Announced);
		}
		finally { server.Stop(); }
	}

	// An enemy village scouted from the map (its village, the panel's scout button): the scout panel.
	static WarScoutPanelScript Scout(string id)
	{
		UITribeWarMap map = UITribeWarMap.Instance;
		if (map.IsHome()) Player.Click(map.btnEnemy);
		Player.Click(Node(true, id).townhallBtn);
		Player.Click(map.uiTribeWarSelectFriendly.transform.Find("BtnScout").GetComponent<UIButtonMessage>());
		Assert.True(Player.RunUntil(() => Director.Instance.currentScreen is ViewOtherScreen && Global.isScreenLoaded, 600), Player.Log.ToString());
		return UIManager.Instance.transform.Find("Camera/Anchor/Panel/ViewOtherMainUI/WarScoutPanel").GetComponent<WarScoutPanelScript>();
	}

	[Fact]
	public void OnBattleDayAnEnemyVillageIsAttackedItsStarsShowOnTheMapAndItsReplayPlays()
	{
		if (Player.Elsewhere()) return;
		GameServer.Server server = BattleJobTests.Attacker("war-attack", 4);
		try
		{
			Other[] tigers = AtWar(server).tigers;
			Tutorials();
			var barrack = Player.Building(TileObject.Type.BARRACK);
			VillageJobTests.Upgrade(barrack, UIObjectInfo.ButtonType.UPGRADE_ELIXIR);   // its level 2 trains archers
			BattleJobTests.Pay();
			Player.Wait(server, TimeSpan.FromHours(23));
			Player.StillThere();
			Player.Tap(Player.Building(TileObject.Type.ELIXIR_COLLECTOR));   // the elixir made meanwhile, for an archer
			Player.Select(barrack);
			Player.Click(VillageJobTests.Action(UIObjectInfo.ButtonType.TRAIN_TROOPS));
			Player.Click(Player.Popup("PopupTraining/CreateUnitPanel/BarrackUnitList/01_1"));
			Player.Click(Player.Popup("PopupTraining/BtnClose"));
			Player.Wait(server, TimeSpan.FromSeconds(26));
			Assert.Equal(1, UnitTrainingManager.GetUnit(1));
			OpenWar();
			Assert.True(Player.RunUntil(() => UITribeWarMap.Instance.IsOpen() && UITribeWarInfo.Instance.statusLabel.text == "Battle_Day", 300), Player.Log.ToString());

			// The scouted village's attack button, confirmed: the fight, its result.
			Player.Click(Scout(tigers[1].Id).btnAttack);
			ClanJobTests.Confirm(UIPopup.PopupType.TRIBE_WAR_CONFIRM_ATTACK);
			Assert.True(Player.RunUntil(() => Director.Instance.currentScreen is FightScreen && Global.isScreenLoaded, 600), Player.Log.ToString());
			Engine.Run(60);   // the clouds open and the scouting time starts
			var screen = (FightScreen)Director.Instance.currentScreen;
			Assert.True(FightScreen.isWar);
			Assert.Equal(tigers[1].Id, FightScreen.opponentId);
			// The troops are chosen in the fight's bar: the barbarians put down, then the archer.
			Player.Click(FightUIManager.Instance.fightScript.unitGrid.GetChild(0).GetComponent<UIButtonMessage>());
			for (int i = 0; i < 4; i++) Player.Tap(screen.floor.TileToWorld(25, 25));
			Player.Click(FightUIManager.Instance.fightScript.unitGrid.GetChild(1).GetComponent<UIButtonMessage>());
			PopupResultScript result = BattleJobTests.Fight(screen, 1);
			Assert.Equal(3, screen.numStars);
			Player.Click(result.btnReturn);

			// Back on the map: the village's three stars, the clan's stars and attacks; kept, and told to the other clan.
			Assert.True(Player.RunUntil(() => Director.Instance.currentScreen is GameScreen && Global.isScreenLoaded && UITribeWarMap.Instance?.IsOpen() == true, 600), Player.Log.ToString());
			Engine.Run(10);
			GameServer.WarAttack attack = Assert.Single(War(server).Attacks);
			Assert.Equal((AccountManager.userId, tigers[1].Id, 3, 100), (attack.Attacker, attack.Defender, attack.Star, attack.Percent));
			Assert.All(new[] { 0, 1, 2 }, i => Assert.True(Node(true, tigers[1].Id).transform.Find("Stars/" + i).gameObject.activeSelf));
			UITribeWarInfo info = UITribeWarInfo.Instance;
			Assert.Equal(("3", "0", "1/10"), (info.homeStarNumber.text, info.enemyStarNumber.text, info.homeBattleNumber.text));
			Assert.Equal((0, 0), (UnitTrainingManager.GetUnit(0), UnitTrainingManager.GetUnit(1)));   // the barbarians and the archer went into the fight
			tigers[1].Read();
			Assert.Contains(tigers[1].Public, m => m.Contains("\"eventType\":" + (int)ClanMessage.EventType.UPDATE_AFTER_BATTLE));

			// The village scouted again: the best attack on it, whose replay plays the fight back.
			WarScoutPanelScript scout = Scout(tigers[1].Id);
			Assert.Equal(("100%", "BattleEnd_Cresent"), (scout.labelPercent.text, scout.star3.spriteName));
			Player.Click(scout.btnReplayWar);
			Assert.True(Player.RunUntil(() => Director.Instance.currentScreen is FightScreen && FightScreen.isWarReplay && Global.isScreenLoaded, 600), Player.Log.ToString());
			PopupReplayScript replay = null;
			Assert.True(Player.RunUntil(() => (replay = UnityEngine.Object.FindObjectOfType<PopupReplayScript>()) != null, 30 * 240), Player.Log.ToString());
			Assert.Equal(3, ((FightScreen)Director.Instance.currentScreen).numStars);
			Assert.Equal("100%", replay.percentLabel.text);
			Assert.Equal(1, Player.Exceptions());
		}
		finally { server.Stop(); }
	}

	[Fact]
	public void AtTheWarsEndTheMapShowsItsResultAndTheClansWarLogOpensItsMap()
	{
		if (Player.Elsewhere()) return;
		GameServer.Server server = Player.Village("war-end");
		try
		{
			Other[] tigers = AtWar(server).tigers;
			Tutorials();
			GameServer.War war = War(server);

			// Both days pass (on battle day the other clan wins two stars): the war is over; the map shows its end and its
			// result, whose close gives the map back: its other side opens.
			Player.Wait(server, TimeSpan.FromHours(23));
			Attack(tigers[1], AccountManager.userId, 2, 60);
			Player.Wait(server, TimeSpan.FromHours(24));
			Player.StillThere();
			OpenWar();
			Assert.True(Player.RunUntil(() => UITribeWarMap.Instance.IsOpen() && UITribeWarInfo.Instance.statusLabel.text == "War_End", 300), Player.Log.ToString());
			Assert.Equal(TribeWarStatus.OVERDUE, war.Announced);
			Result(("0", "2", "War_Lost"));
			Player.Click(UITribeWarMap.Instance.bottomLeft.transform.Find("ButtonReturnHome").GetComponent<UIButtonMessage>());

			// The other clan's leader takes the ended war off its map.
			Assert.Equal(0, tigers[0].Send(GameServer.Server.WAR, Cmd.END_CLAN_WAR, "clanId", war.Clans[1], "warId", war.Id));
			Assert.Equal(new[] { war.Clans[1] }, war.Closed);

			// The clan castle's clan button, the my-clan tab's war log: the war, its stars and result; a tap opens its map.
			Player.Select(Player.Building(TileObject.Type.CLAN_CASTLE));
			Player.Click(VillageJobTests.Action(UIObjectInfo.ButtonType.CLAN));
			Transform title = null;
			Assert.True(Player.RunUntil(() => (title = UIPopup.Instance.popupClan?.transform.Find("MyClanContent/DragContent"))?.childCount > 0, 300));
			Player.Click(title.Find("00_0TitleBox/Child/ButtonGrid/01_BtnWarLog").GetComponent<UIButtonMessage>());
			Transform rows = UIClan.Instance.warLog.transform.Find("DragContent");
			Assert.True(Player.RunUntil(() => rows.childCount == 1 && UIClan.Instance.warLog.gameObject.activeInHierarchy, 60), Player.Log.ToString());
			Func<string, string> text = path => rows.Find("000/" + path).GetComponent<UILabel>().text;
			Assert.Equal(("Tigers", "0", "2", "War_Lost"), (text("EnemyName"), text("HomeStars"), text("EnemyStars"), text("Result")));
			Player.Click(rows.Find("000").GetComponent<UIButtonMessage>());
			Assert.True(Player.RunUntil(() => UITribeWarMap.Instance.IsOpen() && TribeWarManager.Instance.isViewingOldWar && TribeWarManager.Instance.warId == war.Id, 300), Player.Log.ToString());
			Engine.Run(10);
			Assert.Equal(("Tigers", "War_End"), (UITribeWarInfo.Instance.enemyTribeName.text, UITribeWarInfo.Instance.statusLabel.text));
			Result(("0", "2", "War_Lost"));
			Assert.Equal(1, Player.Exceptions());
		}
		finally { server.Stop(); }
	}

	// The ended war's result popup on the map: both clans' stars and won or lost; its OK gives the map back (its info, the
	// button that opens the enemy's side).
	static void Result((string home, string enemy, string result) shown)
	{
		Assert.True(Player.RunUntil(() => UIPopup.Instance.IsPopupOpen(UIPopup.PopupType.TRIBE_WAR_RESULT), 60));
		Func<string, string> text = path => Player.Popup("PopupTribeWarResult/" + path).GetComponent<UILabel>().text;
		Assert.Equal(shown, (text("HomeStars"), text("EnemyStars"), text("Result")));
		Player.Click(Player.Popup("PopupTribeWarResult/BtnOK"));
		UITribeWarMap map = UITribeWarMap.Instance;
		Player.Click(map.btnEnemy);
		Assert.True(Player.RunUntil(() => !map.IsHome() && map.listTownHallEnemy.All(n => n.gameObject.activeInHierarchy) && map.tribeWarInfo.gameObject.activeInHierarchy, 60));
	}

	// A war fight of a player without a device, saved as the game saves it: its stars and damage.
	static void Attack(Other attacker, string defender, int stars, int percent)
	{
		Func<string, byte[]> json = System.Text.Encoding.UTF8.GetBytes;
		Assert.Equal(0, attacker.Send(GameServer.Server.WAR, Cmd.SAVE_WAR_BATTLE, "opponentId", defender, "numStars", stars, "hud", json("{\"hInfo\":[1,0,750,750,0,250,0,1]}"),
			"units", json("{}"), "clanUnits", json("{}"), "battleData", json("{\"percentDamage\":" + percent + "}"), "battleReplayByte", new byte[0]));
	}

	[Fact]
	public void EachEnemyVillageCountsItsBestAttackOnceForTheStarsAndTheWinBonusAndTheStatsListTheBattles()
	{
		if (Player.Elsewhere()) return;
		GameServer.Server server = Player.Village("war-stars");
		try
		{
			var (mates, tigers) = AtWar(server);
			Tutorials();
			Player.Wait(server, TimeSpan.FromHours(23));
			Player.StillThere();
			Attack(mates[0], tigers[0].Id, 1, 40);
			Attack(mates[1], tigers[0].Id, 2, 70);
			Attack(tigers[1], AccountManager.userId, 3, 100);
			OpenWar();
			UITribeWarInfo info = UITribeWarInfo.Instance;
			Assert.True(Player.RunUntil(() => UITribeWarMap.Instance.IsOpen() && info.statusLabel.text == "Battle_Day", 300), Player.Log.ToString());

			// The first enemy village gave two stars, not one and two; the win bonus is two thirds of its war loot.
			Assert.Equal(("2", "3"), (info.homeStarNumber.text, info.enemyStarNumber.text));
			Assert.Equal(2f / 15, info.homeStarProgressBar.value, 4);
			Assert.Equal(("2/10", "1/10"), (info.homeBattleNumber.text, info.enemyBattleNumber.text));
			Assert.Equal(666.ToString("N0"), info.lblGoldBonusValue.text);   // of its castle's 1000 gold

			// The war stats list the battles, the latest first, from the player's side.
			Player.Click(info.btnWarStats);
			Transform rows = UITribeWar.Instance.transform.Find("EventsContent/Table");
			Assert.True(Player.RunUntil(() => rows.childCount == 3, 60));
			TribeWarEventRow defended = rows.GetChild(0).GetComponent<TribeWarEventRow>(), first = rows.GetChild(2).GetComponent<TribeWarEventRow>();
			Assert.Equal(("ChatPanel_You", "Tiger5", "100%"), (defended.homeName.text, defended.enemyName.text, defended.enemyPercentLbl.text));
			Assert.Equal(("Icon_War_DefenseLost", "Icon_War_AttackWon"), (defended.homeBattleIcon.spriteName, defended.enemyBattleIcon.spriteName));
			Assert.Equal(("Mate0", "Tiger4", "40%"), (first.homeName.text, first.enemyName.text, first.homePercentLbl.text));
		}
		finally { server.Stop(); }
	}

	[Fact]
	public void AMemberWhoLeftAClanAtWarStaysOutOfTheParticipantsUntilThatWarEnds()
	{
		if (Player.Elsewhere()) return;
		GameServer.Server server = Player.Village("war-cooldown");
		try
		{
			// The other clan at war with a third one; one of its fighters then joins the player's clan.
			Other[] tigers = Clans(server).tigers, eagles = Enumerable.Range(0, 5).Select(i => new Other(server, "Eagle" + i)).ToArray();
			eagles[0].CreateClan("Eagles", ClanPolicy.ANYONE);
			foreach (Other eagle in eagles.Skip(1)) Assert.Equal(0, eagle.Send(GameServer.Server.CLAN, Cmd.JOIN_CLAN, "clanId", server.ClanList[2].Id));
			foreach (Other[] clan in new[] { tigers, eagles }) Assert.Equal(0, clan[0].Send(GameServer.Server.WAR, Cmd.ENTER_TRIBE_WAR_QUEUE, "userIds", string.Join(",", clan.Select(t => t.Id)), "isReduceSize", false));
			Player.Wait(server, TimeSpan.FromSeconds(61));
			Assert.Equal(0, tigers[1].Send(GameServer.Server.CLAN, Cmd.LEAVE_CLAN));
			Assert.Equal(0, tigers[1].Send(GameServer.Server.CLAN, Cmd.JOIN_CLAN, "clanId", AccountManager.clanId));
			Assert.NotNull(server.WarList.Single().Clans[1]);   // matched

			// The participant choice: that member's row is out and its In button only warns; the war is of the five others.
			OpenWar();
			WarParticipantRow row = Participants(5, 6).Single(r => r.memberName.text == "Tiger5");
			Assert.True(row.disableBackground.gameObject.activeSelf);
			Player.Click(row.btnIn);
			Assert.True(Player.Logged("FlyText: FlyText_This_Player_Is_Not_Yet_Eligible_For_War"));
			Assert.Equal(5, UIPopupTribeWarSelectParticipant.Instance.GetWarSize());

			// Once that war is over, the member may go.
			Player.Click(UITribeWarMap.Instance.bottomLeft.transform.Find("ButtonReturnHome").GetComponent<UIButtonMessage>());
			Player.Wait(server, TimeSpan.FromHours(47));
			Player.StillThere();
			OpenWar();
			Assert.False(Participants(6, 6).Single(r => r.memberName.text == "Tiger5").disableBackground.gameObject.activeSelf);
		}
		finally { server.Stop(); }
	}

	[Fact]
	public void ALeaderChoosesTheParticipantsAndSearchesAndTwoClansOfTheSameSizeAreMatched()
	{
		if (Player.Elsewhere()) return;
		GameServer.Server server = Player.Village("war-search");
		try
		{
			Other[] tigers = Clans(server).tigers;
			GameServer.Account me = server.Accounts[AccountManager.userId];

			// The player's own choice, on their profile from the HUD: the tribe war button, confirmed, takes them out.
			Player.Click(MainUI + "TopLeft/Level/UsernameTable/02_BtnViewProfile", "OpenPopupViewProfile");
			UIButtonMessage toggle = null;
			Assert.True(Player.RunUntil(() => (toggle = UIViewProfile.Instance?.btnTribeWar)?.functionName == "OpenTribeWarPreference" && toggle.gameObject.activeInHierarchy, 300), Player.Log.ToString());
			Assert.Equal("Button_General_Green", toggle.GetComponent<UISprite>().spriteName);
			Player.Click(toggle);
			ClanJobTests.Confirm(UIPopup.PopupType.TRIBE_WAR_PREFERENCE);
			Assert.True(Player.RunUntil(() => !me.InClanWar && toggle.GetComponent<UISprite>().spriteName == "Button_General_Red", 60));
			Player.Click(Player.Popup("PopupViewProfile/BtnClose"));

			// The clan-war button: the members listed, the player out; the player's row's In button makes five.
			OpenWar();
			WarParticipantRow mine = Participants(4).Single(r => r.userBackground.gameObject.activeSelf);
			Assert.Equal("PopupClan_ClanContent_MemberType_Leader", mine.clanStatusLabel.text);
			Assert.False(mine.btnOut.gameObject.activeSelf);
			Player.Click(mine.btnIn);
			Assert.Equal(5, UIPopupTribeWarSelectParticipant.Instance.GetWarSize());

			// The start button: the search shows with the time to the queue's next scan; its cancel ends it.
			Player.Click(Player.Popup("PopupTribeWarSelectParticipant/BtnStart"));
			Assert.True(Player.RunUntil(() => UIPopup.Instance.IsPopupOpen(UIPopup.PopupType.TRIBE_WAR_SEARCH), 60), Player.Log.ToString());
			Assert.Equal(5, War(server).Sides[0].Count);
			Assert.Null(War(server).Clans[1]);
			Engine.Run(2);
			Assert.NotEqual("", Player.Popup("PopupTribeWarSearch/Time").GetComponent<UILabel>().text);
			Player.Click(Player.Popup("PopupTribeWarSearch/BtnCancel"));
			Assert.Null(War(server));
			// Searching again (the map shows the choice again), matched with the other clan: the preparation day.
			Player.Click(Participants(4).Single(r => r.userBackground.gameObject.activeSelf).btnIn);
			Search(server, tigers);
			Assert.Equal("Preparation_Day", UITribeWarInfo.Instance.statusLabel.text);
			GameServer.War war = War(server);
			Assert.Equal((5, server.ClanList[1].Id), (war.Size, war.Clans[1]));
			Assert.Contains(me.Id, war.Sides[0]);
		}
		finally { server.Stop(); }
	}
}

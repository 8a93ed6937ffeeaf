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
	static Other[] Clans(GameServer.Server server)
	{
		ClanJobTests.Rich();
		ClanJobTests.Create("Lions");
		Player.Click(Player.Popup("PopupClan/BtnClose"));
		var others = Enumerable.Range(0, 9).Select(i => new Other(server, (i < 4 ? "Mate" : "Tiger") + i)).ToArray();
		others[4].CreateClan("Tigers", ClanPolicy.ANYONE);
		for (int i = 0; i < 9; i++) if (i != 4) Assert.Equal(0, others[i].Send(GameServer.Server.CLAN, Cmd.JOIN_CLAN, "clanId", i < 4 ? AccountManager.clanId : server.ClanList[1].Id));
		return others.Skip(4).ToArray();
	}

	static GameServer.War War(GameServer.Server server) { return server.WarList.LastOrDefault(w => w.Clans.Contains(AccountManager.clanId)); }

	// The HUD's clan-war button: the map, or the participant choice of a clan at no war.
	static void OpenWar() { Player.Click(MainUI + "BottomLeft/BtnClanWar", "OpenClanWar"); }

	// The participant choice's rows, once the members are listed (this many of them in).
	static WarParticipantRow[] Participants(int inWar)
	{
		Transform table = null;
		Assert.True(Player.RunUntil(() => UIPopup.Instance.IsPopupOpen(UIPopup.PopupType.START_WAR) && UIPopupTribeWarSelectParticipant.Instance.GetWarSize() == inWar
			&& (table = UIPopupTribeWarSelectParticipant.Instance.transform.Find("ScrollView/Table")).childCount == 5, 300), Player.Log.ToString());
		return Enumerable.Range(0, 5).Select(i => table.GetChild(i).GetComponent<WarParticipantRow>()).ToArray();
	}

	// The player's clan and the other one at war, matched at the queue's scan after both searched at the size of five; the
	// war map opened on the preparation day. The other clan's members.
	static Other[] AtWar(GameServer.Server server)
	{
		Other[] tigers = Clans(server);
		OpenWar();
		Participants(5);
		Search(server, tigers);
		return tigers;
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

	[Fact]
	public void TheWarTutorialsShowAtTheFirstWarMapAndAfterIt()
	{
		if (Player.Elsewhere()) return;
		GameServer.Server server = Player.Village("war-tutorial");
		try
		{
			AtWar(server);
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
			GameServer.Account me = server.Accounts[AccountManager.userId];
			Assert.True(Player.RunUntil(() => me.GameState.Contains("\"tribeWarInOutTutorial\":{\"isCompleted\":true}"), 60));
			Assert.Contains("\"tribeWarTutorial\":{\"isCompleted\":true}", me.GameState);
			Assert.True(me.InClanWar);

			// The war map again: no tutorial.
			Player.Click(Player.Popup("PopupViewProfile/BtnClose"));
			OpenWar();
			Assert.True(Player.RunUntil(() => map.IsOpen() && UITribeWarInfo.Instance.statusLabel.text == "Preparation_Day", 60));
			Engine.Run(10);
			Assert.False(TribeWarTutorial.isRunning);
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
			Other[] tigers = Clans(server);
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

using System;
using System.Collections.Generic;
using System.IO;
using Boomlagoon.JSON;
using Sfs2X.Entities.Data;
using UnityEngine;
using Xunit;

public class WarTests : IDisposable
{
	static readonly DateTime Now = new DateTime(2016, 5, 18, 10, 0, 0);
	static readonly string LanguageData = Path.Combine(Path.GetTempPath(), "village-game-language-tests");

	// The game's statics that outlive Engine.Reset, put back as a fresh start has them.
	public void Dispose()
	{
		AccountManager.Reset();
		SFSConnector.serverTime = null;
		UIAchievements.Reset();
		ChapterManager.Reset();
		Localization.instance.currentLanguage = "English";
		if (Directory.Exists(LanguageData)) Directory.Delete(LanguageData, true);
		Localization.instance.Init();
	}

	// The game screen's UI as GameScreen builds it: reference tables, director, HUD, billing, server connection and UIManager.
	static UIManager GameUI(int trophies = 0)
	{
		Engine.Reset();
		Engine.SetPersistentDataPath(Path.Combine(Path.GetTempPath(), "village-game-war-tests"));
		var init = Manager.Instance.Init();
		while (init.MoveNext()) { }
		ServerConfig.Init();
		SFSConnector.serverTime = Now;
		new GameObject("SFSConnector").AddComponent<SFSConnector>();
		var director = new GameObject("Director").AddComponent<Director>();
		director.currentScreenId = (int)Director.ScreenId.GAME;
		director.currentScreen = new GameObject("GAME").AddComponent<GameScreen>();
		director.currentScreen.screenCamera = new GameObject("MainCamera").AddComponent<Camera>();
		new GameObject("HUD").AddComponent<HUDUser>().UpdateTrophy(trophies);
		Global.isOnGameScreen = true;
		Global.isViewingOther = Global.isMovingToFightScreen = false;
		UIAchievements.Reset();
		new GameObject("InAppBilling").AddComponent<InAppBillingAndroid>();
		InAppBillingAndroid.Init();
		Transform clouds = null;
		foreach (string name in "UIClouds/Camera/Anchor/Panel/LoadingSand".Split('/'))
		{
			var node = new GameObject(name).transform;
			node.parent = clouds;
			clouds = node;
		}
		UIManager ui = MyPoolManager.Spawn("GameScreenUI").GetComponent<UIManager>();
		ui.uiClanWar = null;   // spawned at the war map's first opening
		ui.Init();
		new GameObject("ObjectManager").AddComponent<ObjectManager>();
		AccountManager.userId = "h1";
		AccountManager.SetClanInfo("77", 1);
		AccountManager.clanName = "Lions";
		AccountManager.clanSymbol = 3;
		ServerRequestQueue.Init();
		return ui;
	}

	// The request that the game queued, answered as the server answers it: the handler's callback gets the data.
	static ISFSObject Answer(int command, Action<ISFSObject> fill)
	{
		ServerRequest request = ServerRequestQueue.Dequeue();
		Assert.Equal(command, request.requestData.GetInt("commandId"));
		Assert.Equal("77", request.requestData.GetUtfString("clanId"));
		ISFSObject answer = new SFSObject();
		fill(answer);
		request.handler.SendMessage(request.dataCallback, answer);
		return request.requestData;
	}

	static ISFSObject Battle(string attacker, string defender, int star, int percent)
	{
		ISFSObject log = new SFSObject();
		log.PutUtfString("attacker", attacker);
		log.PutUtfString("defender", defender);
		log.PutUtfString("attackerName", attacker.ToUpper());
		log.PutUtfString("defenderName", defender.ToUpper());
		log.PutInt("star", star);
		log.PutInt("percent", percent);
		log.PutLong("replayId", star == 1 ? -1 : star);
		return log;
	}

	// An SFS array of objects, as the server sends the battle logs.
	class Logs : List<ISFSObject>, ISFSArray
	{
		public int Size() { return Count; }
		public bool IsNull(int index) { return this[index] == null; }
		public Sfs2X.Util.ByteArray GetByteArray(int index) { return null; }
		public ISFSObject GetSFSObject(int index) { return this[index]; }
	}

	[Fact]
	public void WarMapAnswerShowsEachClansBestStarsAttacksBonusCountdownAndBattles()
	{
		if (Player.Elsewhere()) return;
		UIManager ui = GameUI();
		// The war map prefab with two town hall slots a side, as the editor wires them.
		var prefab = ((GameObject)Resources.Load(PrefabReference.GetPath("UITribeWar"))).GetComponent<UITribeWarMap>();
		for (int i = 0; i < 2; i++)
		{
			prefab.userNodeList.Add(prefab.userMap.Find("Node" + i).gameObject);
			prefab.enemyNodeList.Add(prefab.enemyMap.Find("Node" + i).gameObject);
		}
		TribeWarManager.Instance.seaching_war_size = 2;
		ui.GetWarMap();
		ISFSObject sent = Answer((int)ClientUserRequestCommandId.GET_WAR_MAP, answer =>
		{
			answer.PutInt("warStatus", TribeWarStatus.BATTLE);
			answer.PutInt("size", 2);
			answer.PutUtfString("enemyClanId", "88");
			answer.PutUtfString("enemyClanName", "Tigers");
			answer.PutLong("totalTimePreparation", 3600);
			answer.PutLong("totalTimeBattleDay", 7200);
			answer.PutUtfString("matchedTime", "2016/05/18 09:00:00");
			answer.PutUtfString("warMap", "{\"home\":[{\"userId\":\"h1\"},{\"userId\":\"h2\"}],"
				+ "\"enemy\":[{\"userId\":\"e1\",\"gold\":3000,\"water\":600,\"oil\":30},{\"userId\":\"e2\",\"gold\":900,\"water\":90,\"oil\":9}]}");
			answer.PutSFSArray("battleLogs", new Logs { Battle("h1", "e1", 1, 40), Battle("h2", "e1", 2, 70), Battle("e2", "h1", 3, 100) });
		});
		Assert.False(sent.ContainsKey("warId"));   // the current war

		// Each defender counts its best attack once: e1 gave 2 stars, not 1 + 2.
		UITribeWarInfo info = UITribeWarInfo.Instance;
		Assert.Equal(("2", "3"), (info.homeStarNumber.text, info.enemyStarNumber.text));
		Assert.Equal(2f / 6, info.homeStarProgressBar.value, 4);
		Assert.Equal(("2/4", "1/4"), (info.homeBattleNumber.text, info.enemyBattleNumber.text));
		Assert.Equal("Battle_Day", info.statusLabel.text);
		Assert.Equal(2000.ToString("N0"), info.lblGoldBonusValue.text);   // two thirds of e1's gold, nothing of e2's
		Assert.False(UITribeWarMap.Instance.IsHome());   // battle day opens on the enemy map
		Engine.Frame();
		Assert.Equal("2h 0m", info.prepareTimeLabel.text);   // 3 h from the match, 1 h gone
		SFSConnector.serverTime = Now.AddHours(2);
		Engine.Run(10);
		Assert.Equal(string.Empty, info.prepareTimeLabel.text);
		Assert.True(UITribeWarMap.Instance.stopActionWaitForServer);   // held until the server ends the war

		// The war stats list the battles, the latest first, from the player's side.
		info.btnWarStats.SendMessage("OnClick");
		Transform rows = UITribeWar.Instance.transform.Find("EventsContent/Table");
		TribeWarEventRow defended = rows.GetChild(0).GetComponent<TribeWarEventRow>(), first = rows.GetChild(2).GetComponent<TribeWarEventRow>();
		Assert.Equal(("ChatPanel_You", "E2", "100%"), (defended.homeName.text, defended.enemyName.text, defended.enemyPercentLbl.text));
		Assert.Equal(("Icon_War_DefenseLost", "Icon_War_AttackWon"), (defended.homeBattleIcon.spriteName, defended.enemyBattleIcon.spriteName));
		Assert.Equal(("ChatPanel_You", "40%"), (first.homeName.text, first.homePercentLbl.text));
		Assert.True(first.lblReplayNotAvailable.activeSelf);   // replay id -1: no replay
	}

	[Fact]
	public void WithoutWarTheMapOpensTheParticipantChoiceWhereMembersOnCooldownStayOut()
	{
		if (Player.Elsewhere()) return;
		UIManager ui = GameUI();
		ui.GetWarMap();
		Answer((int)ClientUserRequestCommandId.GET_WAR_MAP, answer => answer.PutInt("warStatus", -1));
		Engine.Run(5);   // the map's opening waits 0.1 s, then asks for the clan's members
		Answer((int)ClientUserRequestCommandId.GET_TRIBE_WAR_USER, answer => answer.PutUtfString("users",
			"[{\"userId\":\"h1\",\"name\":\"Bob\",\"clanRole\":0,\"inClanWar\":true},"
			+ "{\"userId\":\"h2\",\"name\":\"Al\",\"clanRole\":2,\"inClanWar\":false},"
			+ "{\"userId\":\"h3\",\"name\":\"Cy\",\"clanRole\":2,\"inClanWar\":true,\"timeWarRemain\":600}]"));
		var popup = UIPopupTribeWarSelectParticipant.Instance;
		Func<int, WarParticipantRow> row = i => popup.transform.Find("ScrollView/Table").GetChild(i).GetComponent<WarParticipantRow>();
		Assert.Equal(("Bob", "1", "PopupClan_ClanContent_MemberType_Leader"), (row(0).memberName.text, row(0).index.text, row(0).clanStatusLabel.text));
		Assert.True(row(0).userBackground.gameObject.activeSelf);   // the player's own row
		Assert.True(row(0).btnOut.gameObject.activeSelf);

		// On cooldown: put out of the war, its In button only warns.
		Assert.True(row(2).disableBackground.gameObject.activeSelf);
		Assert.Equal("EventNotEligibleWar", row(2).btnIn.functionName);
		Assert.Equal(1, popup.GetWarSize());

		row(1).btnIn.SendMessage("OnClick");
		Assert.Equal(2, popup.GetWarSize());
		Assert.True(row(1).btnOut.gameObject.activeSelf);
		Assert.False(row(1).btnIn.gameObject.activeSelf);
		row(1).btnOut.SendMessage("OnClick");
		row(0).btnOut.SendMessage("OnClick");
		Assert.Equal(0, popup.GetWarSize());
	}

	[Fact]
	public void LanguageChosenOnTheSplashGivesItsTextsFromTheBalancersFilesAndShapesArabic()
	{
		if (Player.Elsewhere()) return;
		Engine.Reset();
		if (Directory.Exists(LanguageData)) Directory.Delete(LanguageData, true);
		GameServer.Server server = GameServer.Server.Start();
		server.Resources["English"] = "Attack_Remain = ~count~ attacks left";
		server.Resources["Arab"] = "// the Arabic texts\nAttack_Remain = \u0628\u0627\u0642\u064A ~count~";
		try
		{
			ServerConfig.Instance = null;
			Program.Setup(LanguageData);
			Application.LoadLevel("Game");
			// The splash asks the balancer for its resource files after the logo (about 1.1 s).
			var clock = System.Diagnostics.Stopwatch.StartNew();
			while (!TextFileManager.Exist("Arab") && clock.ElapsedMilliseconds < 5000) { Engine.Frame(); System.Threading.Thread.Sleep(1); }
			Localization.instance.currentLanguage = "English";
			Func<string> attacks = () => StringProcessor.GetProcessString("Attack_Remain", new[] { "count" }, new[] { "5" });
			TileObject wall = new GameObject("Wall").AddComponent<TileObject>();
			Assert.Equal(("5 attacks left", "/"), (attacks(), wall.GetConnectCharacter()));

			var splash = (SplashScreen)Director.Instance.currentScreen;
			splash.OpenPopupLanguage();   // a new player chooses the language
			var popup = UnityEngine.Object.FindObjectOfType<UIPopupLanguage>();
			Assert.False(splash.selectedLanguage);
			popup.transform.Find("Languages/Arab").SendMessage("OnClick");
			Assert.True(splash.selectedLanguage);
			Assert.False(popup.gameObject.activeSelf);
			Assert.Equal("Arab", PlayerPrefs.GetString("Language"));
			Assert.Equal(1, Localization.GetLanguageCode());
			Assert.Equal(("\u0628\u0627\u0642\u064A 5", "\\"), (attacks(), wall.GetConnectCharacter()));
			Assert.True(Director.Instance.screenDim.loadingBackgroundTitle.gameObject.activeSelf);   // the title art of the other languages

			// 3D texts are shaped when they start: joined letters, right to left, Hindu digits where asked.
			var mesh = new GameObject("Sign").AddComponent<TextMesh>();
			var persian = new GameObject("Banner").AddComponent<TextMesh>();
			mesh.gameObject.AddComponent<Fix3dTextJS>().text = "\u0628\u0627 5";
			persian.gameObject.AddComponent<PersianText>().text = "\u0628\u0627 5";
			Engine.Frame();
			Assert.Equal("\u0665 \uFE8E\uFE91", mesh.text);
			Assert.Equal("5 \uFE8E\uFE91", persian.text);
		}
		finally { server.Stop(); }
	}
}

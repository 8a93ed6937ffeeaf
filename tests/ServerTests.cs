using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Boomlagoon.JSON;
using UnityEngine;
using Xunit;

public class ServerTests
{
	readonly List<string> log = new List<string>();

	// The Game scene as the start builds it, with the server stand-in that ServerConfig is pointed at.
	GameServer.Server StartGame()
	{
		Engine.Reset();
		Application.RegisterLogCallback((message, trace, type) => log.Add(type + ": " + message + "\n" + trace));
		GameServer.Server server = GameServer.Server.Start();
		ServerConfig.Instance = null;
		Program.Setup(Path.Combine(Path.GetTempPath(), "village-game-tests"));
		Application.LoadLevel("Game");
		Engine.Frame();
		return server;
	}

	// Runs frames until done, at most the given number; the balancer's HTTP answers take real time, so each frame waits a little.
	static bool RunUntil(Func<bool> done, int frames)
	{
		var clock = Stopwatch.StartNew();
		while (!done() && Time.frameCount < frames && clock.ElapsedMilliseconds < 5000)
		{
			Engine.Frame();
			Thread.Sleep(1);
		}
		return done();
	}

	bool Logged(string text) { return log.Exists(l => l.Contains(text)); }

	[Fact]
	public void LoginConnectsThroughTheBalancerAndStopsAtTheSignatureCheck()
	{
		GameServer.Server server = StartGame();
		try
		{
			SFSConnector.Self.Init();
			// The signature cannot be made headless: the exception leaves OnConnection before a LoginRequest is sent.
			Assert.True(RunUntil(() => Logged("at AdMob.ChiaKhoa.ChuKy") && Logged("at SFSConnector.OnConnection"), 3000));
			Assert.True(SFSConnector.Self.IsConnected());
			Assert.False(SFSConnector.Self.IsLoggedIn());
			Assert.Empty(server.Accounts);
		}
		finally { server.Stop(); }
	}

	[Fact]
	public void UnreachableZoneShowsTheConnectionAlertAfterFiveSecondsAndTryAgainRestarts()
	{
		GameServer.Server server = StartGame();
		try
		{
			Sfs2X.SmartFox.Server = null; // the balancer answers, the zone is down
			SFSConnector.Self.Init();
			Assert.True(RunUntil(() => Logged("Alert: Connection Error"), 3000));
			Assert.True(Time.time >= 5f);
			Assert.False(SFSConnector.Self.IsConnected());

			UnityEngine.Object.FindObjectOfType<CustomAlertManager>().alertViewClickedButton("Try Again");
			Assert.True(RunUntil(() => Application.loadedLevelName == "Splash", Time.frameCount + 60));
		}
		finally { server.Stop(); }
	}

	[Fact]
	public void ChatMessageIsSentAsClanMessageJsonAndShownAsTyped()
	{
		Engine.Reset();
		Program.Setup(Path.Combine(Path.GetTempPath(), "village-game-tests"));
		Application.LoadLevel("Game");
		new GameObject("PanelChat").AddComponent<UIClanChat>().Init();
		UIClanChat.globalMessages.Clear();
		SFSConnector.serverTime = new DateTime(2016, 5, 18, 10, 0, 0);
		AccountManager.userId = "100001";
		AccountManager.username = "Bob";
		AccountManager.SetClanInfo("77", 1);
		AccountManager.clanName = "Lions";
		AccountManager.clanSymbol = 3;
		try
		{
			const string typed = "say \"hi\" \\o/";
			SFSConnector.Self.SendPublicMessage(typed, false);
			SFSConnector.Self.SendPublicMessage(typed, true);

			JSONObject shown = UIClanChat.globalMessages[0];
			Assert.Equal(typed, shown.GetString("text"));
			ServerRequest global = ServerRequestQueue.Dequeue(), clan = ServerRequestQueue.Dequeue();
			Assert.Equal(ServerRequest.Type.PUBLIC_MESSAGE, global.type);
			Assert.False(global.requestData.GetBool("isTribeChat"));
			JSONObject sent = JSONObject.Parse(global.requestData.GetUtfString("message"));
			Assert.Equal(ClanMessage.Type.CHAT, (ClanMessage.Type)(int)sent.GetNumber("type"));
			Assert.Equal("freeclan", sent.GetString("clanGroupId"));
			Assert.Equal("Lions", sent.GetString("clanName"));
			Assert.Equal(3, sent.GetInt("clanSymbol"));
			Assert.Equal("2016/05/18 10:00:00", sent.GetString("serverTime"));

			Assert.True(clan.requestData.GetBool("isTribeChat"));
			JSONObject clanSent = JSONObject.Parse(clan.requestData.GetUtfString("message"));
			Assert.Equal("clan", clanSent.GetString("clanGroupId"));
			Assert.Equal("Lions", clanSent.GetString("roomName"));
			Assert.Equal("77", clanSent.GetString("clanId"));
			Assert.False(clanSent.ContainsKey("clanName"));
		}
		finally
		{
			AccountManager.Reset();
			SFSConnector.serverTime = null;
		}
	}
}

using System;
using System.IO;
using Boomlagoon.JSON;
using UnityEngine;
using Xunit;

public class ServerTests
{
	[Fact]
	public void UnreachableZoneShowsTheConnectionAlertAfterFiveSecondsAndTryAgainRestarts()
	{
		if (Player.Elsewhere()) return;
		GameServer.Server server = Player.Run("unreachable");
		try
		{
			Sfs2X.SmartFox.Server = null; // the balancer answers, the zone is down
			Assert.True(Player.RunUntil(() => Player.Logged("+++++SFS CONNECT"), 300));
			float connectedAt = Time.time;
			Assert.True(Player.RunUntil(() => Player.Logged("Alert: Connection Error"), 300));
			Assert.InRange(Time.time - connectedAt, 5f, 5.1f);
			Assert.False(SFSConnector.Self.IsConnected());

			UnityEngine.Object.FindObjectOfType<CustomAlertManager>().alertViewClickedButton("Try Again");
			Assert.True(Player.RunUntil(() => Application.loadedLevelName == "Splash", 60));
		}
		finally { server.Stop(); }
	}

	[Fact]
	public void ChatMessageIsSentAsClanMessageJsonAndShownAsTyped()
	{
		if (Player.Elsewhere()) return;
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

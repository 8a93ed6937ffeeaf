/*
 * Runs the game against a server whose balancer answers but whose zone does not, and checks when
 * the connection alert appears and that its Try Again button restarts to the Splash scene.
 */
using System;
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
			// The alert must come five seconds after the connect is logged, with at most a tenth
			// of a second to spare.
			Assert.InRange(Time.time - connectedAt, 5f, 5.1f);
			Assert.False(SFSConnector.Self.IsConnected());

			UnityEngine.Object.FindObjectOfType<CustomAlertManager>().alertViewClickedButton("Try Again");
			Assert.True(Player.RunUntil(() => Application.loadedLevelName == "Splash", 60));
		}
		finally { server.Stop(); }
	}
}

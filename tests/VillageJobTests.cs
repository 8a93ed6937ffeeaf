using System;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;
using static TileObject.Type;

// The village's jobs, from the game screen that the start reaches, done as a user does them.
public class VillageJobTests
{
	// The player's figures as the server stand-in keeps them: HUD.hInfo (level, exp, gold, water, dark water, gems, trophies, town hall level).
	static JsonArray Kept(GameServer.Server server) { return (JsonArray)JsonNode.Parse(Assert.Single(server.Accounts.Values).GameState)["HUD"]["hInfo"]; }

	[Fact]
	public void CollectorsFillOverTimeAndATapMovesWhatTheStoragesCanTakeIntoTheHud()
	{
		if (Player.Elsewhere()) return;
		GameServer.Server server = Player.Village("collect");
		try
		{
			HUDUser hud = HUDUser.Instance;
			var mine = (BaseResourceBuilding)Player.Building(GOLD_MINE);
			var collector = (BaseResourceBuilding)Player.Building(ELIXIR_COLLECTOR);
			Player.Wait(server, TimeSpan.FromHours(1));   // 200 of each made
			Player.StillThere();   // half an hour on, the game asks
			Assert.True(mine.PassCollectMarkPoint());
			Player.Tap(mine);
			Assert.Equal((950, 750), (hud.GetGold(), hud.GetWater()));

			Player.Wait(server, TimeSpan.FromHours(4));   // both full: 500 each (the game asks once a visit of the screen)
			Player.Tap(mine);
			Player.Tap(collector);
			Assert.Equal((1000, 1000), (hud.GetGold(), hud.GetWater()));
			Assert.Equal((450, 250), (mine.currentCapacity, collector.currentCapacity));   // what the storages could not take stays
			Player.Wait(server, TimeSpan.FromSeconds(31));   // the village is saved every 30 seconds
			Assert.True(Player.RunUntil(() => (int)Kept(server)[2] == 1000 && (int)Kept(server)[3] == 1000, 30));
		}
		finally { server.Stop(); }
	}
}

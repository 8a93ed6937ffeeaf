// Part of the game server stand-in: the single-player campaign's save, as it keeps it.
using System.Text.Json.Nodes;
using Sfs2X.Entities.Data;

namespace GameServer {
	public partial class Server {
		// A campaign fight's save: the player keeps the HUD (the loot), the troops left, the clan troops, the campaign
		// maps (stars, loot left, unlocked) and the chapters' progress. The answer is the player's village, as a load of it.
		void Campaign(Session s, ISFSObject q, ISFSObject r) {
			Account a = s.Account;
			JsonNode me = JsonNode.Parse(a.GameState);
			me["HUD"] = JsonNode.Parse(Text(q.GetByteArray("hud")));
			me["Units"] = JsonNode.Parse(Text(q.GetByteArray("units")));
			me["clanUnits"] = JsonNode.Parse(Text(q.GetByteArray("clanUnits")));
			me["Campaigns"] = JsonNode.Parse(Text(q.GetByteArray("campaigns")));
			me["ChapterManager"] = JsonNode.Parse(Text(q.GetByteArray("ChapterManager")));
			a.GameState = me.ToJsonString();
			a.Achievements = Text(q.GetByteArray("achievements")) ?? "";
			var load = new SFSObject();
			load.PutBool("isYourself", true);
			Preload(s, load, r);
		}
	}
}

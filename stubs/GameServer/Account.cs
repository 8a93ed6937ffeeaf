// Part of the game server stand-in: one player's data as the server keeps it, and the starting village of a new player.
using System.Text.Json.Nodes;

namespace GameServer {
	public class Account {
		public readonly string Id;
		public string Name = "", Locale = "", Email = "", ClanId = "", ShieldActiveTime = "null", Achievements = "", Currency = "", DeviceId = "", Platform = "", FacebookId = "";
		public int ClanRole, Trophies, Level = 1, LeagueLevel, TotalBattles;
		public string GameState;
		public byte[][] Layouts = new byte[6][];
		// The battles fought (the attack log) and fought against this village (the defence log), oldest first; the
		// defences not yet shown in the defence notice.
		public System.Collections.Generic.List<Battle> Attacks = new System.Collections.Generic.List<Battle>(), Defenses = new System.Collections.Generic.List<Battle>();
		public string RecentDefenses = "[]";
		// The clan's part: troops given and got, the last troop request, the mail (clan invitations and notes, as the inbox's JSON rows).
		public int TroopsDonated, TroopsReceived;
		public System.DateTime? TroopRequestTime;
		public System.Collections.Generic.List<string> Mail = new System.Collections.Generic.List<string>();
		public bool InClanWar = true;   // the player's own choice to take part in the clan's wars
		// The account's sign-ins: the email's password as the client sends it, a reset code asked for, a device's link code
		// and when it expires, the game service id linked; the purchase orders credited; the unread notices by type.
		public string Password = "", ResetCode = "", LinkCode = "", LinkCodeExpires = "", GameServiceId = "";
		public System.Collections.Generic.List<string> Orders = new System.Collections.Generic.List<string>();
		public System.Collections.Generic.Dictionary<int, int> Notices = new System.Collections.Generic.Dictionary<int, int>();
		// The client version of its last login (ServerConfig's build number).
		public string Version;

		public Account(string id) {
			Id = id;
			GameState = NewVillage(id);
		}

		// A new village: the town hall, a builder's hut, a gold mine, an elixir collector, the clan castle, a rock and a bush.
		// The keys that SFSConnector.GenerateSaveData writes; a building is TileObject's record (ty, uId, ti = [x, y, list type, level, upgrading, build time], d).
		// HUD.hInfo: [level, experience, gold, water, dark water, gems, trophies, town hall level] (as HUDUser saves and loads it) (UICampaign reads 2-4 as gold, water and dark water).
		public static string NewVillage(string id) {
			var bds = new JsonArray();
			int n = 0;
			void Add(TileObject.Type type, int x, int y, BuildingReference.ListType list = BuildingReference.ListType.RESOURCES) {
				bds.Add(new JsonObject { ["ty"] = (int)type, ["uId"] = (++n).ToString(), ["ti"] = new JsonArray(x, y, (int)list, 1, false, "null"), ["d"] = false });
			}
			Add(TileObject.Type.TOWN_HALL, 38, 39);
			Add(TileObject.Type.BUILDERS_HUT, 44, 39);
			Add(TileObject.Type.GOLD_MINE, 34, 39);
			Add(TileObject.Type.ELIXIR_COLLECTOR, 38, 35);
			Add(TileObject.Type.CLAN_CASTLE, 42, 35);   // every village has its clan castle: the game's saves read it
			Add(TileObject.Type.SMALL_STONE1, 30, 30, BuildingReference.ListType.OBSTACLES);
			Add(TileObject.Type.BUSH, 46, 30, BuildingReference.ListType.OBSTACLES);
			return new JsonObject {
				["Objects"] = new JsonObject { ["bds"] = bds },
				["HUD"] = new JsonObject { ["hInfo"] = new JsonArray(1, 0, 750, 750, 0, 250, 0, 1) },
				["Units"] = new JsonObject(), ["clanUnits"] = new JsonObject(), ["Campaigns"] = new JsonObject { ["campaignData"] = new JsonArray() },
				["UserId"] = id
			}.ToJsonString();
		}
	}
}

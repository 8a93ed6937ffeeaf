// Part of the game server stand-in: fights between players, as it keeps them: the fight's save applied to both
// players, the battle logs with their replays, revenge, the defence notice and the players' profiles.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using Sfs2X.Entities.Data;
using Cmd = ClientUserRequestCommandId;

namespace GameServer {
	// One battle as both logs list it: the fight's battle data (BattleItemDragRow reads it), and its replay: the
	// defender's buildings before the fight and the fight's events.
	public class Battle {
		public string Data, ReplayId, ServerTime, Building;
		public byte[] Events;
		public bool CanRevenge;
	}

	public partial class Server {
		partial void Battles() {
			On(USER, Cmd.SEND_BATTLE_STATUS, (s, q, r) => { });
			On(USER, Cmd.SEND_BATTLE_TROOPS, (s, q, r) => { });
			On(USER, Cmd.BATTLE_LOG, BattleLog);
			On(USER, Cmd.LOAD_REPLAY_BYTE, Replay);
			On(USER, Cmd.LOAD_REVENGE_USER_DATA, Revenge);
			On(USER, Cmd.GET_PROFILE, Profile);
		}

		// The fight's save: the attacker keeps the HUD (the loot, the trophies), the troops and the clan castle as the fight left them;
		// the defender loses the storages' loot and the trophies, keeps the village as the fight left it (the collectors'
		// loot taken) and gets the shield when beaten; the battle goes in both logs and the defender's notice. The answer
		// is the attacker's village, as a load of it.
		void Fight(Session s, ISFSObject q, ISFSObject r) {
			Account a = s.Account, o = Find(q.GetUtfString("opponentId"));
			Fought(a, q);
			if (o != null) {
				JsonNode them = JsonNode.Parse(o.GameState);
				JsonArray h = them["HUD"]["hInfo"].AsArray(), deduct = JsonNode.Parse(q.GetUtfString("opponentDeductResources")).AsArray();
				var battle = new Battle { Data = Text(q.GetByteArray("battleData")), ReplayId = Guid.NewGuid().ToString("N"), ServerTime = Now(),
					Building = them["Objects"].ToJsonString(), Events = q.GetByteArray("battleReplayByte").Bytes, CanRevenge = true };
				for (int i = 0; i < 3; i++) h[2 + i] = Math.Max(0, (int)h[2 + i] - (int)deduct[i]);
				o.Trophies = Math.Max(0, o.Trophies - q.GetInt("gainedTrophy"));
				h[6] = o.Trophies;
				them["Objects"] = JsonNode.Parse(Text(q.GetByteArray("objects")));
				them["clanUnits"] = JsonNode.Parse(Text(q.GetByteArray("opponentClanUnits")));
				o.GameState = them.ToJsonString();
				if (q.GetBool("isWin")) o.ShieldActiveTime = q.GetUtfString("shieldActiveTime");
				a.Attacks.Add(battle);   // the attack log's rows do not read CanRevenge
				o.Defenses.Add(battle);
				JsonArray notice = JsonNode.Parse(o.RecentDefenses).AsArray();
				notice.Add(new JsonObject { ["gainedTrophies"] = q.GetInt("gainedTrophy"), ["level"] = a.Level, ["username"] = a.Name, ["serverTime"] = battle.ServerTime });
				o.RecentDefenses = notice.ToJsonString();
			}
			Reload(s, q, r);
		}

		// What the attacker keeps of a fight: the HUD (the loot, the trophies), the troops and the clan castle as the fight left them.
		void Fought(Account a, ISFSObject q) {
			JsonNode me = JsonNode.Parse(a.GameState), hud = JsonNode.Parse(Text(q.GetByteArray("hud")));
			me["HUD"]["hInfo"] = hud["hInfo"].DeepClone();
			me["Units"] = JsonNode.Parse(Text(q.GetByteArray("units")));
			me["clanUnits"] = JsonNode.Parse(Text(q.GetByteArray("clanUnits")));
			a.GameState = me.ToJsonString();
			a.Achievements = Text(q.GetByteArray("achievements")) ?? "";
			a.Trophies = (int)hud["hInfo"][6];
			a.TotalBattles++;
		}

		// The player's attacks and defences, oldest first, as rows of the inbox's logs.
		void BattleLog(Session s, ISFSObject q, ISFSObject r) {
			JsonArray Rows(List<Battle> battles) {
				var rows = new JsonArray();
				foreach (Battle b in battles) rows.Add(new JsonObject { ["data"] = b.Data, ["replayId"] = b.ReplayId, ["serverTime"] = b.ServerTime, ["canRevenge"] = b.CanRevenge });
				return rows;
			}
			r.PutByteArray("battleLog", Bytes(new JsonObject { ["attack"] = Rows(s.Account.Attacks), ["defense"] = Rows(s.Account.Defenses) }.ToJsonString()));
		}

		// A battle of the player's logs played back: the buildings as they stood, and the events.
		void Replay(Session s, ISFSObject q, ISFSObject r) {
			Battle b = s.Account.Attacks.Find(x => x.ReplayId == q.GetUtfString("replayId")) ?? s.Account.Defenses.Find(x => x.ReplayId == q.GetUtfString("replayId"));
			if (b == null) { r.PutInt("errorCode", ServerError.UNKNOWN); return; }
			r.PutByteArray("bBuilding", Bytes(b.Building));
			r.PutByteArray("bEvent", new Sfs2X.Util.ByteArray(b.Events));
		}

		// The village of a player who attacked this one, for a fight back, once for each attack.
		void Revenge(Session s, ISFSObject q, ISFSObject r) {
			Account o = Find(q.GetUtfString("opponentId"));
			Battle b = s.Account.Defenses.FindLast(x => x.CanRevenge && o != null && (string)JsonNode.Parse(x.Data)["userId"] == o.Id);
			if (b == null) { r.PutInt("errorCode", ServerError.USER_NOT_FOUND); return; }
			b.CanRevenge = false;
			Opponent(s.Account, o, r);
		}

		// A player's profile: level, trophies, league, clan, the levels of the buildings that make troops (barrack, dark
		// barrack, the two hero altars, spell factory) and of the troops and spells (by type, the first 24), and the battles won.
		void Profile(Session s, ISFSObject q, ISFSObject r) {
			Account a = Find(q.GetUtfString("profileId"));
			if (a == null) { r.PutInt("errorCode", ServerError.USER_NOT_FOUND); return; }
			JsonNode state = JsonNode.Parse(a.GameState);
			var types = new[] { TileObject.Type.BARRACK, TileObject.Type.DARK_BARRACK, TileObject.Type.BARBARIAN_KING_ALTAR, TileObject.Type.ARCHER_QUEEN_ALTAR, TileObject.Type.SPELL_FACTORY };
			var levels = new int[types.Length];
			foreach (JsonNode b in state["Objects"]["bds"].AsArray()) {
				int i = Array.IndexOf(types, (TileObject.Type)(int)b["ty"]);
				if (i >= 0) levels[i] = Math.Max(levels[i], (int)b["ti"][3]);
			}
			r.PutUtfString("profileId", a.Id);
			r.PutUtfString("name", a.Name);
			r.PutInt("level", a.Level);
			r.PutInt("trophies", a.Trophies);
			r.PutInt("leagueLevel", a.LeagueLevel);
			r.PutUtfString("clanId", a.ClanId);
			r.PutUtfString("clanName", ClanOf(a)?.Name ?? "");
			r.PutInt("clanSymbol", ClanOf(a)?.Symbol ?? 0);
			r.PutInt("clanRole", a.ClanRole);
			r.PutInt("troopsDonated", a.TroopsDonated);
			r.PutInt("troopsReceived", a.TroopsReceived);
			r.PutUtfString("blevel", System.Text.Json.JsonSerializer.Serialize(levels));
			r.PutUtfString("ulevel", "[" + string.Join(",", (state["Units"]?["levels"]?.AsArray() ?? new JsonArray()).Take(24)) + "]");
			r.PutInt("attacksWon", a.Attacks.FindAll(b => JsonNode.Parse(b.Data)["numStars"].GetValue<int>() > 0).Count);
			r.PutInt("defensesWon", a.Defenses.FindAll(b => JsonNode.Parse(b.Data)["numStars"].GetValue<int>() == 0).Count);
			r.PutUtfString("achievements", a.Achievements == "" ? "[]" : a.Achievements);
			r.PutBool("inClanWar", a.InClanWar);
		}
	}
}

// Part of the game server stand-in: the single-player campaign's save, and the clan wars as it keeps them: the search
// (matched at the queue's scan, each minute of the server's clock, with a clan of the same size), the two clans' members,
// preparation and battle day on the server's clock, the war castles' troops, the attacks with their stars and replays,
// the war log, and the clan war events pushed to the clans' rooms.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using Sfs2X.Entities.Data;
using Cmd = ClientUserRequestCommandId;
using Role = JSONClanRole;

namespace GameServer {
	// A war: a clan searching (no second clan yet), then the two clans, their members in map order, the war castles.
	public class War {
		public int Id, Size, Announced;   // Announced: the last status pushed to the clans
		public string Entered, Matched;   // server times: the search began, the clans were matched
		public string[] Clans = new string[2], Names = new string[2];
		public int[] Symbols = new int[2];
		public List<string>[] Sides = { new List<string>(), new List<string>() };
		public Dictionary<string, WarBase> Bases = new Dictionary<string, WarBase>();
		public List<WarAttack> Attacks = new List<WarAttack>();
		public List<string> Closed = new List<string>();   // the clans that took the ended war off their map
	}

	// A member's war castle: the room, the troops donated ([type, level, num]) and the request's message.
	public class WarBase {
		public int Capacity, Space;
		public List<int[]> Units = new List<int[]>();
		public string Message = "";
	}

	// An attack of the war: its stars and damage, and its replay (the fight's data, the defender's buildings, the events).
	public class WarAttack {
		public string Attacker, Defender, AttackerName, DefenderName, Data, Building, FightTime;
		public int Star, Percent;
		public long ReplayId;
		public byte[] Events;
	}

	public partial class Server {
		public const string WAR = "clan_war_service";
		public const int PreparationSeconds = 23 * 3600, BattleDaySeconds = 24 * 3600;
		static readonly int[] WarSizes = { 5, 10, 15, 20, 25, 30, 40, 50 };
		public List<War> WarList = new List<War>();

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
			Reload(s, q, r);
		}

		partial void Wars() {
			On(WAR, Cmd.GET_TRIBE_WAR_USER, (s, q, r) => { if (ClanOf(q, r) is Clan c) r.PutUtfString("users", new JsonArray(Ranked(Members(c), a => a.Trophies).Select(a => (JsonNode)new JsonObject {
				["userId"] = a.Id, ["name"] = a.Name, ["clanRole"] = a.ClanRole, ["level"] = a.Level, ["leagueLevel"] = a.LeagueLevel, ["inClanWar"] = a.InClanWar, ["timeWarRemain"] = Cooldown(a) }).ToArray()).ToJsonString()); });
			On(WAR, Cmd.SET_TRIBE_WAR_PREFERENCE, (s, q, r) => r.PutBool("inClanWar", s.Account.InClanWar = q.GetBool("inClanWar")));
			On(WAR, Cmd.ENTER_TRIBE_WAR_QUEUE, EnterQueue);
			On(WAR, Cmd.FINISH_TRIBE_WAR_SEARCHING, (s, q, r) => {
				War w = Current(s.Account.ClanId);
				if (w == null || w.Clans[1] != null || !Over(s.Account, Role.Elder)) { r.PutInt("errorCode", ServerError.CLAN_WAR_NOT_FOUND); return; }
				WarList.Remove(w);
				Announce(w, 0, ClanMessage.EventType.WAR_CANCEL, null);
			});
			On(WAR, Cmd.GET_WAR_MAP, (s, q, r) => Map(q.ContainsKey("warId") ? WarList.Find(w => w.Id == q.GetInt("warId")) : Current(q.GetUtfString("clanId")), q.GetUtfString("clanId"), r));
			On(WAR, Cmd.GET_OLD_WAR_MAP, (s, q, r) => Map(WarList.Find(w => w.Id == q.GetInt("warId") && w.Clans.Contains(q.GetUtfString("clanId"))), q.GetUtfString("clanId"), r));
			On(WAR, Cmd.GET_CLAN_INFO, (s, q, r) => { if (ClanOf(q, r) is Clan c) { JsonObject o = ClanJson(c, true); o["warWon"] = Ended(c.Id).Count(w => Stars(w, w.Clans[0] == c.Id ? 0 : 1) > Stars(w, w.Clans[0] == c.Id ? 1 : 0)); r.PutUtfString("clan", o.ToJsonString()); } });
			On(WAR, Cmd.GET_ALL_WAR_LOGS, (s, q, r) => r.PutUtfString("warLogs", new JsonArray(Ended(q.GetUtfString("clanId")).Select(w => { int side = Array.IndexOf(w.Clans, q.GetUtfString("clanId"));
				return (JsonNode)new JsonObject { ["warId"] = w.Id, ["enemyClanName"] = w.Names[1 - side], ["enemySymbol"] = w.Symbols[1 - side], ["homeStars"] = Stars(w, side), ["enemyStars"] = Stars(w, 1 - side) }; }).ToArray()).ToJsonString()));
			On(WAR, Cmd.END_CLAN_WAR, (s, q, r) => {
				War w = WarList.Find(x => x.Id == q.GetInt("warId") && x.Clans.Contains(s.Account.ClanId));
				int error = w == null ? ServerError.CLAN_WAR_END_WRONG_ID : Status(w) != TribeWarStatus.OVERDUE ? ServerError.CLAN_WAR_END_HAVE_BATTLE : w.Closed.Contains(s.Account.ClanId) ? ServerError.CLAN_WAR_END_ALREADY : OK;
				if (error == OK) w.Closed.Add(s.Account.ClanId); else r.PutInt("errorCode", error);
			});
			On(WAR, Cmd.SCOUT_VILLAGE, (s, q, r) => {
				War w = WarList.Find(x => x.Id == q.GetInt("warId") && x.Clans.Contains(s.Account.ClanId));
				Account m = Find(q.GetUtfString("memberId"));
				if (w == null || m == null || !w.Bases.ContainsKey(m.Id)) { r.PutInt("errorCode", ServerError.WAR_NOT_FOUND); return; }
				r.PutByteArray("gameState", Bytes(m.GameState));
				r.PutUtfString("warTroops", Troops(w.Bases[m.Id]).ToJsonString());
			});
			On(WAR, Cmd.REQUEST_TROOP_TRIBE_WAR, (s, q, r) => {
				War w = Current(s.Account.ClanId);
				if (w == null || !w.Bases.ContainsKey(s.Account.Id)) { r.PutInt("errorCode", ServerError.USER_NOT_IN_CLAN_WAR); return; }
				w.Bases[s.Account.Id].Message = q.GetUtfString("donateMsg");
				Announce(w, Array.IndexOf(w.Clans, s.Account.ClanId), ClanMessage.EventType.DONATE_MSG_CHANGED, null, "userId", s.Account.Id, "donateMsg", q.GetUtfString("donateMsg"));
			});
			On(WAR, Cmd.DONATE_TROOP_WAR, DonateWar);
			On(WAR, Cmd.LOAD_WAR_USER_DATA, LoadWarUser);
			On(WAR, Cmd.SEND_BATTLE_STATUS_WAR, (s, q, r) => {
				JsonNode me = JsonNode.Parse(s.Account.GameState);
				me["Units"] = JsonNode.Parse(Text(q.GetByteArray("units")));   // the troops put down are gone even if the fight is left
				s.Account.GameState = me.ToJsonString();
			});
			On(WAR, Cmd.SAVE_WAR_BATTLE, SaveWarBattle);
			On(WAR, Cmd.GET_WAR_REPLAY_BYTE, (s, q, r) => {
				WarAttack b = WarList.SelectMany(w => w.Attacks).FirstOrDefault(x => x.ReplayId.ToString() == q.GetUtfString("replayId"));
				if (b == null) { r.PutInt("errorCode", ServerError.CLAN_WAR_REPLAY_INVALID); return; }
				r.PutByteArray("battleData", Bytes(b.Data));
				r.PutByteArray("bBuilding", Bytes(b.Building));
				r.PutByteArray("bEvent", new Sfs2X.Util.ByteArray(b.Events));
			});
		}

		// The clan's war on its map: the last one it has not taken off, an ended one for a day after its end (then the clan
		// may search again).
		War Current(string clanId) {
			return WarList.FindLast(w => w.Clans.Contains(clanId) && clanId != "" && !w.Closed.Contains(clanId)
				&& (w.Clans[1] == null || (Clock - Time(w.Matched)).TotalSeconds < PreparationSeconds + BattleDaySeconds + 86400));
		}

		IEnumerable<War> Ended(string clanId) { return WarList.Where(w => w.Clans.Contains(clanId) && Status(w) == TribeWarStatus.OVERDUE); }

		// Searching (0), preparation, battle day or over, by the server's clock from the match.
		int Status(War w) {
			if (w.Clans[1] == null) return 0;
			double t = (Clock - Time(w.Matched)).TotalSeconds;
			return t < PreparationSeconds ? TribeWarStatus.PREPARATION : t < PreparationSeconds + BattleDaySeconds ? TribeWarStatus.BATTLE : TribeWarStatus.OVERDUE;
		}

		static DateTime Time(string text) { return DateTime.ParseExact(text, "yyyy/MM/dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture); }

		// A clan's stars: each enemy village's best attack.
		static int Stars(War w, int side) { return w.Sides[1 - side].Sum(d => w.Attacks.Where(x => x.Defender == d).Select(x => x.Star).DefaultIfEmpty(0).Max()); }

		// The seconds until the end of a war that the player fights for another clan than their own (left since).
		int Cooldown(Account a) {
			War w = WarList.FindLast(x => x.Clans[1] != null && Status(x) != TribeWarStatus.OVERDUE && x.Bases.ContainsKey(a.Id) && !x.Clans.Contains(a.ClanId));
			return w == null ? 0 : (int)(Time(w.Matched).AddSeconds(PreparationSeconds + BattleDaySeconds) - Clock).TotalSeconds;
		}

		int NextScan() { return 60 - Clock.Second; }

		// A leader or co-leader puts the clan in the queue with the members chosen (at a war size, cut down to the size below
		// when asked; the best ranked kept); their clan is told. A clan already at war or searching is answered "resubmitted".
		void EnterQueue(Session s, ISFSObject q, ISFSObject r) {
			Clan c = ClanOf(s.Account);
			if (c == null || !Over(s.Account, Role.Elder)) { r.PutInt("errorCode", ServerError.CLAN_PERMISSION_LOWER_ROLE); return; }
			r.PutInt("nextScanDuration", NextScan());
			if (Current(c.Id) != null) { r.PutUtfString("result", "resubmitted"); return; }
			var ids = q.GetUtfString("userIds").Split(',').Select(Find).Where(a => a != null && a.ClanId == c.Id && Cooldown(a) == 0).ToList();
			int size = WarSizes.LastOrDefault(n => n <= ids.Count);
			if (size == 0 || size != ids.Count && !q.GetBool("isReduceSize")) { r.PutInt("errorCode", ServerError.CLAN_WAR_CANT_ATTACK); return; }
			var w = new War { Id = WarList.Select(x => x.Id).DefaultIfEmpty(0).Max() + 1, Size = size, Entered = Now(), Clans = new[] { c.Id, null }, Names = new[] { c.Name, null }, Symbols = new[] { c.Symbol, 0 } };
			w.Sides[0].AddRange(Ranked(ids, a => a.Trophies).Take(size).Select(a => a.Id));
			WarList.Add(w);
			r.PutUtfString("result", "searching");
			Announce(w, 0, ClanMessage.EventType.WAR_SEARCHING, null, "nextScanDuration", r.GetInt("nextScanDuration"));
		}

		// At each request, the server's clock has moved on: the queue's scan at each whole minute matches clans of the same size
		// that were waiting; a war's next day is told to both clans.
		partial void Tick() {
			DateTime scan = Clock.AddSeconds(-Clock.Second);
			foreach (War w in WarList.Where(x => x.Clans[1] == null && Time(x.Entered) < scan).ToList()) {
				War other = WarList.Find(x => x != w && x.Clans[1] == null && x.Size == w.Size && Time(x.Entered) < scan);
				if (other == null || !WarList.Contains(w)) continue;
				WarList.Remove(other);
				w.Clans[1] = other.Clans[0];
				w.Names[1] = other.Names[0];
				w.Symbols[1] = other.Symbols[0];
				w.Sides[1] = other.Sides[0];
				w.Matched = Now();
				w.Announced = TribeWarStatus.PREPARATION;
				foreach (Account a in w.Sides.SelectMany(x => x).Select(Find)) w.Bases[a.Id] = new WarBase { Capacity = int.Parse(CastleRow(a)[9]) };
				for (int side = 0; side < 2; side++) Announce(w, side, ClanMessage.EventType.PREPARATION_START, null, "clanId", w.Clans[1 - side], "name", w.Names[1 - side], "symbol", w.Symbols[1 - side], "size", w.Size, "matchedTime", w.Matched);
			}
			foreach (War w in WarList.Where(x => x.Clans[1] != null && Status(x) > x.Announced)) {
				w.Announced = Status(w);
				for (int side = 0; side < 2; side++) Announce(w, side, w.Announced == TribeWarStatus.BATTLE ? ClanMessage.EventType.BATTLE_DAY : ClanMessage.EventType.BATTLE_END, null);
			}
		}

		// A clan war event to one side's clan room, with its fields (names and values); a battle's log goes as the message's data.
		void Announce(War w, int side, ClanMessage.EventType type, ISFSObject data, params object[] fields) {
			var m = new JsonObject { ["type"] = (int)ClanMessage.Type.CLANWAR_EVENT, ["eventType"] = (int)type };
			for (int i = 0; i < fields.Length; i += 2) m[(string)fields[i]] = System.Text.Json.JsonSerializer.SerializeToNode(fields[i + 1]);
			if (ClanList.Find(c => c.Id == w.Clans[side]) is Clan clan) Push(clan, m, false, null, data);
		}

		// The row of the reference tables' buildings for the member's clan castle: its room (Capacity, column 9) and the war
		// loot that its village gives (MaxWarGold, MaxWarWater, MaxWarOil, the last three columns).
		string[] CastleRow(Account a) {
			JsonNode castle = JsonNode.Parse(a.GameState)["Objects"]["bds"].AsArray().First(b => (int)b["ty"] == (int)TileObject.Type.CLAN_CASTLE);
			string table = Resources.TryGetValue("References", out string t) ? t : ((UnityEngine.TextAsset)UnityEngine.Resources.Load("Datafiles/References", typeof(UnityEngine.TextAsset))).text;
			return table.Split('\n').Select(l => l.Trim().Split(',')).First(c => c[0] == "ClanCastle" && c.Length > 20 && c[2] == castle["ti"][3].ToString());
		}

		JsonObject Troops(WarBase b) {
			return new JsonObject { ["capacity"] = b.Capacity, ["space"] = b.Space, ["cap"] = b.Capacity, ["clanSpace"] = b.Capacity,
				["units"] = new JsonArray(b.Units.Select(u => (JsonNode)new JsonObject { ["type"] = u[0], ["level"] = u[1], ["num"] = u[2] }).ToArray()) };
		}

		// A war's map for one of its clans: the state, the times, both sides' members in order (their town hall, the war loot,
		// the war castle), and the battles.
		void Map(War w, string clanId, ISFSObject r) {
			int side = w == null ? -1 : Array.IndexOf(w.Clans, clanId), status = side < 0 ? -1 : Status(w);
			r.PutInt("warStatus", status);
			if (status <= 0) { r.PutInt("nextScanDuration", NextScan()); return; }
			r.PutInt("warId", w.Id);
			r.PutInt("size", w.Size);
			r.PutUtfString("enemyClanId", w.Clans[1 - side]);
			r.PutUtfString("enemyClanName", w.Names[1 - side]);
			r.PutInt("enemySymbol", w.Symbols[1 - side]);
			r.PutUtfString("matchedTime", w.Matched);
			r.PutLong("totalTimePreparation", PreparationSeconds);
			r.PutLong("totalTimeBattleDay", BattleDaySeconds);
			JsonArray Side(int i) { return new JsonArray(w.Sides[i].Select(id => { Account a = Find(id); string[] row = CastleRow(a);
				return (JsonNode)new JsonObject { ["userId"] = id, ["name"] = a.Name, ["townHallLevel"] = (int)JsonNode.Parse(a.GameState)["HUD"]["hInfo"][7],
					["gold"] = int.Parse(row[row.Length - 3]), ["water"] = int.Parse(row[row.Length - 2]), ["oil"] = int.Parse(row[row.Length - 1]),
					["donateMsg"] = w.Bases[id].Message, ["troops"] = Troops(w.Bases[id]) }; }).ToArray()); }
			r.PutUtfString("warMap", new JsonObject { ["home"] = Side(side), ["enemy"] = Side(1 - side) }.ToJsonString());
			var logs = new SFSArray();
			foreach (WarAttack b in w.Attacks) logs.AddSFSObject(Log(b));
			r.PutSFSArray("battleLogs", logs);
		}

		static ISFSObject Log(WarAttack b) {
			var o = new SFSObject();
			o.PutUtfString("attacker", b.Attacker);
			o.PutUtfString("defender", b.Defender);
			o.PutUtfString("attackerName", b.AttackerName);
			o.PutUtfString("defenderName", b.DefenderName);
			o.PutInt("star", b.Star);
			o.PutInt("percent", b.Percent);
			o.PutLong("replayId", b.ReplayId);
			o.PutUtfString("fightTime", b.FightTime);
			return o;
		}

		// A troop given to a clan mate's war castle, in preparation or on battle day, where it fits; the clan sees it come in.
		void DonateWar(Session s, ISFSObject q, ISFSObject r) {
			War w = Current(s.Account.ClanId);
			string id = q.GetUtfString("memberId");
			int side = w == null ? -1 : Array.IndexOf(w.Clans, s.Account.ClanId), space = q.GetInt("unitSpace");
			if (side < 0 || Status(w) < TribeWarStatus.PREPARATION || Status(w) > TribeWarStatus.BATTLE || !w.Sides[side].Contains(id) || id == s.Account.Id) { r.PutInt("errorCode", ServerError.USER_NOT_IN_CLAN_WAR); return; }
			WarBase b = w.Bases[id];
			if (b.Space + space > b.Capacity) { r.PutInt("errorCode", ServerError.CLAN_CASTLE_NOT_ENOUGH_SPACE); return; }
			int[] unit = b.Units.Find(u => u[0] == q.GetInt("unitType") && u[1] == q.GetInt("unitLevel"));
			if (unit == null) b.Units.Add(new[] { q.GetInt("unitType"), q.GetInt("unitLevel"), 1 }); else unit[2]++;
			b.Space += space;
			s.Account.TroopsDonated++;
			r.PutUtfString("memberId", id);
			r.PutUtfString("warTroops", Troops(b).ToJsonString());
			Announce(w, side, ClanMessage.EventType.WAR_RECEIVE_DONATE_TROOPS, null, "memberId", id, "troops", Troops(b));
		}

		// An enemy village to attack on battle day, by a member of the war with attacks left, once each: the village, its war
		// castle's troops, the loot that a win gives.
		void LoadWarUser(Session s, ISFSObject q, ISFSObject r) {
			War w = Current(s.Account.ClanId);
			int side = w == null ? -1 : Array.IndexOf(w.Clans, s.Account.ClanId);
			Account o = Find(q.GetUtfString("opponentId"));
			int error = side < 0 || !w.Sides[side].Contains(s.Account.Id) ? ServerError.USER_NOT_IN_CLAN_WAR : o == null || !w.Sides[1 - side].Contains(o.Id) ? ServerError.WAR_NOT_FOUND
				: Status(w) != TribeWarStatus.BATTLE ? ServerError.CLAN_WAR_ENDED : w.Attacks.Count(x => x.Attacker == s.Account.Id) >= GameConstants.AVAILABLE_WAR_ATTACKS ? ServerError.CLAN_WAR_CANT_ATTACK
				: w.Attacks.Any(x => x.Attacker == s.Account.Id && x.Defender == o.Id) ? ServerError.CLAN_WAR_ALREADY_ATTACK : OK;
			if (error != OK) { r.PutInt("errorCode", error); return; }
			string[] row = CastleRow(o);
			r.PutByteArray("gameState", Bytes(o.GameState));
			r.PutUtfString("warTroops", Troops(w.Bases[o.Id]).ToJsonString());
			r.PutUtfString("userId", o.Id);
			r.PutUtfString("name", o.Name);
			r.PutUtfString("clanId", o.ClanId);
			r.PutUtfString("clanName", w.Names[1 - side]);
			r.PutInt("clanSymbol", w.Symbols[1 - side]);
			r.PutLong("timeID", Clock.Ticks);
			r.PutInt("warGold", int.Parse(row[row.Length - 3]));
			r.PutInt("warWater", int.Parse(row[row.Length - 2]));
			r.PutInt("warOil", int.Parse(row[row.Length - 1]));
		}

		// A war fight's save: the attacker keeps what came out of it (the defender's village is not touched); the attack goes
		// in the war with its replay, and both clans see it on their maps. The answer is the attacker's village.
		void SaveWarBattle(Session s, ISFSObject q, ISFSObject r) {
			War w = Current(s.Account.ClanId);
			Account o = Find(q.GetUtfString("opponentId"));
			int side = w == null ? -1 : Array.IndexOf(w.Clans, s.Account.ClanId);
			if (side < 0 || o == null || !w.Sides[1 - side].Contains(o.Id) || !w.Sides[side].Contains(s.Account.Id)) { r.PutInt("errorCode", ServerError.USER_NOT_IN_CLAN_WAR); return; }
			Fought(s.Account, q);
			string data = Text(q.GetByteArray("battleData"));
			var b = new WarAttack { Attacker = s.Account.Id, Defender = o.Id, AttackerName = s.Account.Name, DefenderName = o.Name, Data = data, Star = q.GetInt("numStars"),
				Percent = (int)JsonNode.Parse(data)["percentDamage"], ReplayId = w.Attacks.Count + 1 + 1000L * w.Id, Building = JsonNode.Parse(o.GameState)["Objects"].ToJsonString(), Events = q.GetByteArray("battleReplayByte").Bytes, FightTime = Now() };
			w.Attacks.Add(b);
			for (int i = 0; i < 2; i++) Announce(w, i, ClanMessage.EventType.UPDATE_AFTER_BATTLE, Log(b));
			Reload(s, q, r);
		}
	}
}

// Part of the game server stand-in: the extension commands it answers, one handler each, with the fields that SFSConnector's handlers read.
using System.Collections.Generic;
using Sfs2X.Entities.Data;
using Cmd = ClientUserRequestCommandId;

namespace GameServer {
	public partial class Server {
		public const string USER = "user_service", CLAN = "clan_service";

		Server() {
			On(USER, Cmd.PRELOAD_DATA, Preload);
			On(USER, Cmd.PRELOAD_OTHER_USER_DATA, PreloadOther);
			On(USER, Cmd.LOAD_USER_DATA, FindOpponent);
			On(USER, Cmd.SAVE, Save);
			On(USER, Cmd.GET_CLAN, (s, q, r) => r.PutUtfString("clanId", s.Account.ClanId));
			On(USER, Cmd.CHECK_UNIQUE_USERNAME, CheckUsername);
			On(USER, Cmd.PING, (s, q, r) => { });
			On(USER, Cmd.SEND_DAU, (s, q, r) => { });
			On(USER, Cmd.LOG, (s, q, r) => { });
			On(CLAN, Cmd.LOGIN_CLAN, LoginClan);
			Battles();
			Clans();
			Wars();
			Services();
		}

		// The other parts' handlers, each in its own file.
		partial void Battles();
		partial void Clans();
		partial void Wars();
		partial void Services();

		Account Find(string id) {
			Account a;
			return id != null && Accounts.TryGetValue(id, out a) ? a : null;
		}

		// Your own village (isYourself), or another's (opponentId; empty means your own data seen as another's).
		void Preload(Session s, ISFSObject q, ISFSObject r) {
			string other = q.GetUtfString("opponentId");
			Account a = q.GetBool("isYourself") || string.IsNullOrEmpty(other) ? s.Account : Find(other);
			if (a == null) { r.PutInt("errorCode", ServerError.USER_NOT_FOUND); return; }
			r.PutBool("isYourself", q.GetBool("isYourself"));
			r.PutByteArray("gameState", Bytes(a.GameState));
			if (a.Achievements != "") r.PutUtfString("achievements", a.Achievements);
			r.PutUtfString("recentDefenses", q.GetBool("isYourself") ? a.RecentDefenses : "[]");
			if (q.GetBool("isYourself")) a.RecentDefenses = "[]";   // the notice shows them once
			if (q.ContainsKey("layoutFlags")) {
				var layouts = new SFSArray();
				for (int i = 0; i < a.Layouts.Length; i++) {
					if ((q.GetInt("layoutFlags") & (1 << i)) != 0 && a.Layouts[i] != null) layouts.AddByteArray(new Sfs2X.Util.ByteArray(a.Layouts[i]));
					else layouts.AddNull();
				}
				r.PutSFSArray("layouts", layouts);
			}
			r.PutUtfString("email", a.Email);
			r.PutUtfString("clanId", a.ClanId);
			r.PutInt("clanRole", a.ClanRole);
			r.PutUtfString("bannedClans", "");
			r.PutUtfString("name", a.Name);
			r.PutUtfString("locale", a.Locale);
			r.PutInt("totalBattles", a.TotalBattles);
			r.PutUtfString("shieldActiveTime", a.ShieldActiveTime);
			r.PutInt("leagueLevel", a.LeagueLevel);
			r.PutUtfString("currency", a.Currency);
		}

		// The player's own village as a load: the answer to a save that reloads it (with the layouts it asks for).
		void Reload(Session s, ISFSObject q, ISFSObject r) {
			var load = new SFSObject();
			load.PutBool("isYourself", true);
			if (q.ContainsKey("layoutFlags")) load.PutInt("layoutFlags", q.GetInt("layoutFlags"));
			Preload(s, load, r);
		}

		void PreloadOther(Session s, ISFSObject q, ISFSObject r) {
			Account a = Find(q.GetUtfString("accountId"));
			if (a == null) { r.PutInt("errorCode", ServerError.USER_NOT_FOUND); return; }
			r.PutByteArray("gameState", Bytes(a.GameState));
			r.PutInt("leagueLevel", a.LeagueLevel);
			r.PutUtfString("name", a.Name);
			r.PutUtfString("clanId", a.ClanId);
			r.PutUtfString("clanName", ClanOf(a)?.Name ?? "");
			r.PutInt("clanSymbol", ClanOf(a)?.Symbol ?? 0);
		}

		// An opponent to attack: another player without a shield, one not loaded yet in this search (previousOpponentId lists
		// those) when there is one; a next opponent is paid for (deductValue, in gold or gems); with nobody to fight, no attack is available.
		void FindOpponent(Session s, ISFSObject q, ISFSObject r) {
			Account me = s.Account, o = null;
			var loaded = new List<string>((q.GetUtfString("previousOpponentId") ?? "").Split(','));
			foreach (var a in Accounts.Values) {
				if (a != me && !Shielded(a) && (o == null || loaded.Contains(o.Id))) o = a;
			}
			if (o == null) { r.PutInt("errorCode", ServerError.ATTACK_NOT_AVAILABLE); return; }
			me.ShieldActiveTime = "null";   // a search ends the searcher's shield, as the game does on its side
			if (q.GetInt("deductValue") > 0) {
				var state = System.Text.Json.Nodes.JsonNode.Parse(me.GameState);
				int i = q.GetBool("usingGem") ? 5 : 2;
				state["HUD"]["hInfo"][i] = (int)state["HUD"]["hInfo"][i] - q.GetInt("deductValue");
				me.GameState = state.ToJsonString();
			}
			Opponent(me, o, r);
		}

		// The opponent's village, name, clan, level and trophies, and what the fight may win or lose.
		void Opponent(Account me, Account o, ISFSObject r) {
			// Trophies won with one, two and three stars, and (negative) lost.
			int win = System.Math.Clamp(30 + (o.Trophies - me.Trophies) / 12, 1, 59);
			r.PutByteArray("gameState", Bytes(o.GameState));
			r.PutUtfString("opponentId", o.Id);
			r.PutUtfString("opponentName", o.Name);
			r.PutUtfString("opponentClanName", ClanOf(o)?.Name ?? "");
			r.PutUtfString("opponentClanId", o.ClanId);
			r.PutInt("opponentClanSymbol", ClanOf(o)?.Symbol ?? 0);
			r.PutInt("opponentLevel", o.Level);
			r.PutInt("opponentTrophies", o.Trophies);
			r.PutIntArray("battleTrophies", new[] { (win + 2) / 3, (2 * win + 2) / 3, win, -(60 - win) / 2 });
			r.PutUtfString("battleId", System.Guid.NewGuid().ToString("N"));
			r.PutUtfString("warBonus", "{}");
		}

		bool Shielded(Account a) {
			System.DateTime until;
			return System.DateTime.TryParseExact(a.ShieldActiveTime, "yyyy/MM/dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out until) && until > Clock;
		}

		void Save(Session s, ISFSObject q, ISFSObject r) {
			Account a = s.Account;
			int type = q.GetInt("saveType");
			r.PutInt("saveType", type);
			switch ((SaveType)type) {
				case SaveType.GAME:
				case SaveType.GAME_LAYOUTS:
					a.GameState = Text(q.GetByteArray("gameState"));
					a.Achievements = Text(q.GetByteArray("achievements")) ?? "";
					a.Name = q.GetUtfString("username") ?? a.Name;
					a.Trophies = q.GetInt("trophies");
					a.Level = q.GetInt("level");
					a.ShieldActiveTime = q.GetUtfString("shieldActiveTime") ?? a.ShieldActiveTime;
					break;
				case SaveType.FIGHT:
					Fight(s, q, r);
					break;
				case SaveType.CAMPAIGN:
					Campaign(s, q, r);
					break;
				case SaveType.LAYOUTS_ONLY:
					ISFSArray layouts = q.GetSFSArray("layouts");
					for (int i = 0; i < layouts.Size() && i < a.Layouts.Length; i++) {
						if (!layouts.IsNull(i)) a.Layouts[i] = layouts.GetByteArray(i).Bytes;
					}
					break;
				case SaveType.DEVICE_ID:
					a.DeviceId = q.GetUtfString("deviceId");
					a.Platform = q.GetUtfString("platform");
					break;
				case SaveType.DEVICE_INFO_AND_CURRENCY:
					a.Currency = q.GetUtfString("currency");
					break;
				case SaveType.FACEBOOK_ID:
					a.FacebookId = q.GetUtfString("facebookId");
					r.PutUtfString("userId", a.Id);
					break;
				default:
					System.Console.WriteLine("GameServer: no handler for save type " + (SaveType)type);
					r.PutInt("errorCode", ServerError.UNKNOWN);
					break;
			}
		}

		void CheckUsername(Session s, ISFSObject q, ISFSObject r) {
			bool exist = false;
			foreach (var a in Accounts.Values) exist |= a != s.Account && a.Name == q.GetUtfString("username");
			r.PutBool("exist", exist);
		}

		// Joins the free chat room of the player's language (group "freeclan") and the clan's room ("clan" + clan id, group "clan"), as SFSConnector.OnJoinRoom reads them.
		void LoginClan(Session s, ISFSObject q, ISFSObject r) {
			if (!q.GetBool("hasJoined")) Join(s, "free" + q.GetInt("languageType"), "freeclan");
			if (s.Account.ClanId != "" && !q.GetBool("hasJoinedClan")) Join(s, "clan" + s.Account.ClanId, "clan");
			if (ClanOf(s.Account) != null) Info(ClanOf(s.Account), s);
		}
	}
}

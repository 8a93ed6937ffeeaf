// Part of the game server stand-in: clans as it keeps them (members by their accounts' clan and role, join requests, the
// clan chat with its troop requests), invitations and kick notes in the players' mail, the leaderboards, and the pushes
// that reach the members who are online (chat and clan events in the clan's room, private messages for donations and kicks).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Cmd = ClientUserRequestCommandId;
using Role = JSONClanRole;

namespace GameServer {
	public class Clan {
		public string Id, Name, Description;
		public int Symbol, Policy, RequiredTrophies;
		public List<string> Requests = new List<string>();   // players who asked to join
		public List<string> Messages = new List<string>();   // the clan chat, oldest first, as the game's JSON
	}

	public partial class Server {
		public readonly List<Clan> ClanList = new List<Clan>();

		partial void Clans() {
			On(CLAN, Cmd.CREATE_CLAN, CreateClan);
			On(CLAN, Cmd.MANAGE_CLAN, ManageClan);
			On(CLAN, Cmd.LOAD_CLAN, (s, q, r) => { Clan c = ClanOf(q, r); if (c != null) r.PutByteArray("clan", Bytes(ClanJson(c, true).ToJsonString())); });
			On(CLAN, Cmd.SEARCH_CLAN, (s, q, r) => r.PutByteArray("clans", Bytes(new JsonArray(ClanList.Where(c => c.Name.Contains(q.GetUtfString("searchInput"), StringComparison.OrdinalIgnoreCase)).Select(c => (JsonNode)ClanJson(c, false)).ToArray()).ToJsonString())));
			On(CLAN, Cmd.JOIN_CLAN, JoinClan);
			On(CLAN, Cmd.LEAVE_CLAN, (s, q, r) => { if (ClanOf(s.Account) is Clan c) { Event(c, s.Account, ClanMessage.EventType.LEAVE_CLAN); Leave(s.Account); } });
			On(CLAN, Cmd.CHANGE_CLAN_ROLE, ChangeRole);
			On(CLAN, Cmd.KICK_MEMBER, Kick);
			On(CLAN, Cmd.ACCEPT_JOIN_CLAN_REQUEST, (s, q, r) => Answer(s, q, r, true));
			On(CLAN, Cmd.REJECT_JOIN_CLAN_REQUEST, (s, q, r) => Answer(s, q, r, false));
			On(CLAN, Cmd.INVITE_JOIN_CLAN, Invite);
			On(CLAN, Cmd.ACCEPT_JOIN_CLAN_INVITE, AcceptInvite);
			On(CLAN, Cmd.REJECT_JOIN_CLAN_INVITE, (s, q, r) => s.Account.Mail.RemoveAll(m => Invitation(m, q.GetUtfString("clanId"))));
			On(CLAN, Cmd.LOAD_CLAN_MEESAGE, (s, q, r) => r.PutUtfString("messages", "[" + string.Join(",", ClanOf(s.Account)?.Messages ?? new List<string>()) + "]"));
			On(CLAN, Cmd.REQUEST_CLAN_TROOP, RequestTroops);
			On(CLAN, Cmd.PAY_REQUEST_CLAN_TROOP, (s, q, r) => { s.Account.TroopRequestTime = null; r.PutInt("gem", q.GetInt("gem")); });
			On(CLAN, Cmd.DONATE_CLAN_TROOP, Donate);
			On(CLAN, Cmd.LIST_CLANS, (s, q, r) => r.PutByteArray("clans", Bytes(new JsonArray(Ranked(ClanList, Points).Select((c, i) => (JsonNode)ClanJson(c, false, i + 1)).ToArray()).ToJsonString())));
			On(USER, Cmd.LIST_PLAYERS, (s, q, r) => r.PutByteArray("players", Bytes(Players(Accounts.Values))));
			On(USER, Cmd.LIST_LEAGUE, (s, q, r) => r.PutByteArray("players", Bytes(Players(Accounts.Values.Where(a => a.LeagueLevel == s.Account.LeagueLevel)))));
			On(USER, Cmd.UNREAD_MESSAGE, (s, q, r) => r.PutByteArray("inbox", Bytes(new JsonObject { ["inboxMessages"] = new JsonObject { ["list"] = new JsonArray(s.Account.Mail.Select(m => JsonNode.Parse(m)).ToArray()) } }.ToJsonString())));
		}

		public Clan ClanOf(Account a) { return ClanList.Find(c => c.Id == a.ClanId && a.ClanId != ""); }

		IEnumerable<Account> Members(Clan c) { return Accounts.Values.Where(a => a.ClanId == c.Id); }

		int Points(Clan c) { return Members(c).Sum(a => a.Trophies); }

		static List<T> Ranked<T>(IEnumerable<T> list, Func<T, int> trophies) { return list.OrderByDescending(trophies).ToList(); }

		// The clan a request names; not found is the answer's error.
		Clan ClanOf(ISFSObject q, ISFSObject r) {
			Clan c = ClanList.Find(x => x.Id == q.GetUtfString("clanId"));
			if (c == null) r.PutInt("errorCode", ServerError.CLAN_NOT_FOUND);
			return c;
		}

		// A clan as LOAD_CLAN (with its members, the best first), SEARCH_CLAN and LIST_CLANS send it.
		JsonObject ClanJson(Clan c, bool users, int rank = 0) {
			var o = new JsonObject { ["clanId"] = c.Id, ["name"] = c.Name, ["description"] = c.Description, ["symbol"] = c.Symbol, ["joinPolicy"] = c.Policy,
				["requiredTrophies"] = c.RequiredTrophies, ["trophies"] = Points(c), ["membersCount"] = Members(c).Count(), ["rank"] = rank, ["rankChanged"] = 0 };
			if (users) o["users"] = new JsonArray(Ranked(Members(c), a => a.Trophies).Select(a => (JsonNode)new JsonObject { ["userId"] = a.Id, ["name"] = a.Name, ["clanRole"] = a.ClanRole,
				["level"] = a.Level, ["leagueLevel"] = a.LeagueLevel, ["trophies"] = a.Trophies, ["troopsDonated"] = a.TroopsDonated, ["troopsReceived"] = a.TroopsReceived, ["rankChanged"] = 0 }).ToArray());
			return o;
		}

		// Players by their trophies, as the leaderboard's rows read them (battles won in the league: all of them here).
		string Players(IEnumerable<Account> players) {
			return new JsonArray(Ranked(players, a => a.Trophies).Select(a => (JsonNode)new JsonObject { ["userId"] = a.Id, ["name"] = a.Name, ["level"] = a.Level, ["trophies"] = a.Trophies,
				["leagueLevel"] = a.LeagueLevel, ["clanId"] = a.ClanId, ["clanName"] = ClanOf(a)?.Name ?? "", ["clanSymbol"] = ClanOf(a)?.Symbol ?? 0, ["rankChanged"] = 0,
				["attacksWon"] = Won(a.Attacks, true), ["defensesWon"] = Won(a.Defenses, false), ["attackWonLeague"] = Won(a.Attacks, true), ["defensesWonLeague"] = Won(a.Defenses, false) }).ToArray()).ToJsonString();
		}

		static int Won(List<Battle> battles, bool attacks) { return battles.Count(b => ((int)JsonNode.Parse(b.Data)["numStars"] > 0) == attacks); }

		void CreateClan(Session s, ISFSObject q, ISFSObject r) {
			if (s.Account.ClanId != "") { r.PutInt("errorCode", ServerError.CLAN_ALREADY_JOINED); return; }
			var c = new Clan { Id = (ClanList.Select(x => int.Parse(x.Id)).DefaultIfEmpty(0).Max() + 1).ToString() };
			ClanList.Add(c);
			Edit(c, q);
			Enter(s.Account, c, Role.Leader);
			r.PutUtfString("clanId", c.Id);
			r.PutUtfString("clanName", c.Name);
		}

		void Edit(Clan c, ISFSObject q) {
			c.Name = q.GetUtfString("name");
			c.Description = q.GetUtfString("description");
			c.Symbol = q.GetInt("symbol");
			c.Policy = q.GetInt("joinPolicy");
			c.RequiredTrophies = q.GetInt("requiredTrophies");
		}

		// The leader or a co-leader edits the clan; the members online see its new name, symbol and policy.
		void ManageClan(Session s, ISFSObject q, ISFSObject r) {
			Clan c = ClanOf(s.Account);
			if (c == null || !Over(s.Account, Role.Elder)) { r.PutInt("errorCode", ServerError.NOT_CLAN_OWNER); return; }
			Edit(c, q);
			r.PutInt("joinPolicy", c.Policy);
			Info(c);
		}

		// The clan's name, symbol and policy to its members online (or to one session, at its clan login).
		void Info(Clan c, Session to = null) {
			Push(c, new JsonObject { ["type"] = (int)ClanMessage.Type.CLAN_INFO_UPDATE, ["name"] = c.Name, ["symbol"] = c.Symbol, ["joinPolicy"] = c.Policy }, false, to);
		}

		// Member 0, elder 1, co-leader 2, leader 3.
		static int Rank(int role) { return Array.IndexOf(new[] { Role.Member, Role.Elder, Role.CoLeader, Role.Leader }, (Role)role); }

		bool Over(Account a, Role role) { return Rank(a.ClanRole) > Rank((int)role); }

		// Open clans take the player at once; others keep the request (with the clan chat's row for it).
		void JoinClan(Session s, ISFSObject q, ISFSObject r) {
			Clan c = ClanOf(q, r);
			Account a = s.Account;
			if (c == null) return;
			int error = a.ClanId != "" ? ServerError.CLAN_ALREADY_JOINED : a.Trophies < c.RequiredTrophies ? ServerError.NOT_ENOUGH_TROPHIES_TO_JOIN_CLAN
				: c.Policy == ClanPolicy.CLOSED ? ServerError.CLAN_IS_CLOSED : Members(c).Count() >= global::Clan.MAX_USERS ? ServerError.CLAN_IS_FULL : OK;
			if (error != OK) { r.PutInt("errorCode", error); return; }
			r.PutUtfString("clanId", c.Id);
			r.PutInt("joinPolicy", c.Policy);
			r.PutUtfString("clanName", c.Name);
			r.PutInt("clanSymbol", c.Symbol);
			if (c.Policy == ClanPolicy.REQUEST) {
				if (!c.Requests.Contains(a.Id)) c.Requests.Add(a.Id);
				Push(c, Message(a, ClanMessage.Type.ASK_TO_JOIN_CLAN, q.GetUtfString("message")), true);
				return;
			}
			Enter(a, c, Role.Member);
		}

		// A player comes into the clan (its room joined where online), and the members are told.
		void Enter(Account a, Clan c, Role role) {
			a.ClanId = c.Id;
			a.ClanRole = (int)role;
			c.Requests.Remove(a.Id);
			foreach (Session o in Online(a)) Join(o, "clan" + c.Id, "clan");
			if (role != Role.Leader) Event(c, a, ClanMessage.EventType.JOIN_CLAN);
		}

		// A player out of the clan, out of its room; the leader who leaves hands the clan to the best ranked member, and the last one's leaving ends it.
		void Leave(Account a) {
			Clan c = ClanOf(a);
			bool leader = a.ClanRole == (int)Role.Leader;
			a.ClanId = "";
			a.ClanRole = 0;
			foreach (Session o in Online(a)) o.Rooms.RemoveAll(room => room.Name == "clan" + c.Id);
			Account next = Members(c).OrderByDescending(m => Rank(m.ClanRole)).FirstOrDefault();
			if (next == null) ClanList.Remove(c);
			else if (leader) next.ClanRole = (int)Role.Leader;
		}

		IEnumerable<Session> Online(Account a) { return sessions.Values.Where(o => o.Account == a).ToList(); }

		Account Member(Session s, ISFSObject q, ISFSObject r) {
			Account m = Find(q.GetUtfString("memberId"));
			if (m == null || m.ClanId != s.Account.ClanId || m == s.Account) { r.PutInt("errorCode", ServerError.CLAN_NOT_MATCH); return null; }
			if (!Over(s.Account, (Role)m.ClanRole)) { r.PutInt("errorCode", ServerError.CLAN_PERMISSION_LOWER_ROLE); return null; }
			r.PutUtfString("memberId", m.Id);
			return m;
		}

		// A member given a lower role than the giver's; a new leader makes the old one a co-leader.
		void ChangeRole(Session s, ISFSObject q, ISFSObject r) {
			Account m = Member(s, q, r);
			int role = q.GetInt("newRole");
			if (m == null) return;
			if (role == (int)Role.Leader ? s.Account.ClanRole != (int)Role.Leader : !Over(s.Account, (Role)role)) { r.PutInt("errorCode", ServerError.CLAN_INVALID_ROLE); return; }
			bool up = Rank(role) > Rank(m.ClanRole);
			m.ClanRole = role;
			if (role == (int)Role.Leader) s.Account.ClanRole = (int)Role.CoLeader;
			r.PutInt("newRole", role);
			Event(ClanOf(m), m, role == (int)Role.Leader ? ClanMessage.EventType.PROMOTED_TO_CLAN_LEADER : role == (int)Role.CoLeader ? ClanMessage.EventType.PROMOTED_TO_CLAN_COLEADER
				: up ? ClanMessage.EventType.PROMOTED_TO_CLAN_ELDER : role == (int)Role.Elder ? ClanMessage.EventType.DEMOTED_TO_CLAN_ELDER : ClanMessage.EventType.DEMOTED_TO_CLAN_MEMBER);
		}

		// An elder or higher puts a lower member out, with a message in their mail; the members online are told (the kicked player leaves).
		void Kick(Session s, ISFSObject q, ISFSObject r) {
			Account m = Member(s, q, r);
			if (m == null) return;
			if (!Over(s.Account, Role.Member)) { r.PutInt("errorCode", ServerError.CLAN_PERMISSION_LOWER_ROLE); return; }
			Clan c = ClanOf(m);
			Tell(c, ServerPrivateMessageType.NOTICE_KICK_OUT_CLAN, "kickedOutMemberId", m.Id, "bannedClans", "");
			Event(c, m, ClanMessage.EventType.KICKED_MEMBER_OUT_OF_CLAN);
			Leave(m);
			m.Mail.Add(Mail(s.Account, ClanMessage.Type.CLAN_LEADER_INBOX, c.Id, q.GetUtfString("message")).ToJsonString());
		}

		// A join request answered by an elder or higher: the player comes in, or the request goes (its chat row with it).
		void Answer(Session s, ISFSObject q, ISFSObject r, bool accept) {
			Clan c = ClanOf(s.Account);
			Account m = Find(q.GetUtfString("memberId"));
			if (c == null || m == null || !Over(s.Account, Role.Member) || !c.Requests.Remove(m.Id)) { r.PutInt("errorCode", ServerError.CLAN_INVITATION_NOT_FOUND); return; }
			c.Messages.RemoveAll(x => Request(x, m.Id, ClanMessage.Type.ASK_TO_JOIN_CLAN));
			r.PutUtfString("memberId", m.Id);
			if (accept && m.ClanId == "") Enter(m, c, Role.Member);
			else Event(c, m, ClanMessage.EventType.REJECTED_TO_CLAN);
		}

		void Invite(Session s, ISFSObject q, ISFSObject r) {
			Account f = Find(q.GetUtfString("friendId"));
			Clan c = ClanOf(s.Account);
			if (c == null || !Over(s.Account, Role.Member)) { r.PutInt("errorCode", ServerError.CLAN_INVITER_NOT_ENOUGH_RIGHT); return; }
			if (f == null || f.ClanId != "") { r.PutInt("errorCode", ServerError.CLAN_USER_ALREADY_JOINED); return; }
			f.Mail.RemoveAll(m => Invitation(m, c.Id));
			f.Mail.Add(Mail(s.Account, ClanMessage.Type.CLAN_JOIN_INVITE, c.Id, "").ToJsonString());
		}

		static bool Invitation(string mail, string clanId) {
			JsonNode m = JsonNode.Parse(mail);
			return (int)m["type"] == (int)ClanMessage.Type.CLAN_JOIN_INVITE && (string)m["clanId"] == clanId;
		}

		// An invitation taken up: the player joins whatever the clan's policy (the answer's joinPolicy 0: joined at once).
		void AcceptInvite(Session s, ISFSObject q, ISFSObject r) {
			Clan c = ClanOf(q, r);
			if (c == null) return;
			if (s.Account.Mail.RemoveAll(m => Invitation(m, c.Id)) == 0) { r.PutInt("errorCode", ServerError.CLAN_INVITATION_NOT_FOUND); return; }
			if (s.Account.ClanId != "" || Members(c).Count() >= global::Clan.MAX_USERS) { r.PutInt("errorCode", ServerError.CLAN_CANNOT_JOIN); return; }
			Enter(s.Account, c, Role.Member);
			r.PutUtfString("clanId", c.Id);
			r.PutInt("joinPolicy", ClanPolicy.ANYONE);
			r.PutUtfString("clanName", c.Name);
			r.PutInt("clanSymbol", c.Symbol);
		}

		JsonObject Mail(Account from, ClanMessage.Type type, string clanId, string text) {
			return new JsonObject { ["type"] = (int)type, ["senderId"] = from.Id, ["senderName"] = from.Name, ["clanId"] = clanId, ["text"] = text ?? "", ["serverTime"] = Now() };
		}

		// A row of the clan chat from this player.
		JsonObject Message(Account a, ClanMessage.Type type, string text) {
			return new JsonObject { ["type"] = (int)type, ["clanGroupId"] = "clan", ["senderId"] = a.Id, ["senderName"] = a.Name, ["userId"] = a.Id, ["clanId"] = a.ClanId,
				["clanRole"] = a.ClanRole, ["text"] = text ?? "", ["serverTime"] = Now() };
		}

		void Event(Clan c, Account a, ClanMessage.EventType e) {
			JsonObject m = Message(a, ClanMessage.Type.EVENT, "");
			m["eventType"] = (int)e;
			Push(c, m, true);
		}

		// A message to the clan's room (every member online, or one session), kept in the clan chat when it is one; data goes with it (a war battle's log).
		void Push(Clan c, JsonObject message, bool keep, Session to = null, ISFSObject data = null) {
			if (keep) Keep(c, message.ToJsonString());
			Room room;
			if (!rooms.TryGetValue("clan" + c.Id, out room)) return;
			foreach (var o in sessions.Values.Where(o => o.Rooms.Contains(room) && (to == null || o == to)).ToList())
				o.Client.Dispatch(SFSEvent.PUBLIC_MESSAGE, "room", room, "sender", o.User, "message", message.ToJsonString(), "data", data ?? new SFSObject());
		}

		void Keep(Clan c, string message) {
			c.Messages.Add(message);
			if (c.Messages.Count > 50) c.Messages.RemoveAt(0);
		}

		// What a player says in a clan's room stays in its chat.
		partial void Said(Room room, string message) {
			Clan c = ClanList.Find(x => room.Name == "clan" + x.Id);
			if (c != null) Keep(c, message);
		}

		// A request for troops, one each wait unless paid for: the clan chat's row (the player's earlier one replaced) shows the castle's room.
		void RequestTroops(Session s, ISFSObject q, ISFSObject r) {
			Account a = s.Account;
			Clan c = ClanOf(a);
			if (c == null) { r.PutInt("errorCode", ServerError.CLAN_NOT_FOUND); return; }
			if (a.TroopRequestTime > Clock.AddSeconds(-ClanCastle.REQUEST_TROOP_COOLDOWN)) { r.PutInt("errorCode", ServerError.CLAN_REQUEST_TOO_CLOSE); return; }
			a.TroopRequestTime = Clock;
			c.Messages.RemoveAll(m => Request(m, a.Id));
			JsonObject m = Message(a, ClanMessage.Type.ASK_FOR_DONATE, q.GetUtfString("message"));
			m["clanSpace"] = q.GetInt("clanSpace");
			m["clanCapacity"] = q.GetInt("clanCapacity");
			m["donators"] = new JsonArray();
			Push(c, m, true);
		}

		static bool Request(string message, string userId, ClanMessage.Type type = ClanMessage.Type.ASK_FOR_DONATE) {
			JsonNode m = JsonNode.Parse(message);
			return (int)m["type"] == (int)type && (string)m["userId"] == userId;
		}

		// A troop given to a clan mate's request where it fits: it goes into their castle (the kept village) and the
		// members online are told (the receiver's game takes it in).
		void Donate(Session s, ISFSObject q, ISFSObject r) {
			Account a = s.Account, m = Find(q.GetUtfString("memberId"));
			Clan c = ClanOf(a);
			int i = c == null || m == null || m == a || m.ClanId != a.ClanId ? -1 : c.Messages.FindIndex(x => Request(x, m.Id));
			JsonNode request = i < 0 ? null : JsonNode.Parse(c.Messages[i]);
			int space = q.GetInt("unitSpace"), type = q.GetInt("unitType"), level = q.GetInt("unitLevel");
			if (request == null) { r.PutInt("errorCode", ServerError.CLAN_MESSAGE_NOT_FOUND); return; }
			JsonNode state = JsonNode.Parse(m.GameState);
			JsonObject castle = state["clanUnits"] as JsonObject ?? new JsonObject();
			int held = (int?)castle["occupied"] ?? 0;   // the castle's own count, not the request's: its troops may have fallen since
			if (held + space > (int)request["clanCapacity"]) { r.PutInt("errorCode", ServerError.CLAN_CASTLE_NOT_ENOUGH_SPACE); return; }
			request["clanSpace"] = held + space;
			JsonArray donators = request["donators"].AsArray();
			JsonNode mine = donators.FirstOrDefault(d => (string)d["donatorId"] == a.Id);
			if (mine == null) donators.Add(mine = new JsonObject { ["donatorId"] = a.Id, ["unitTypes"] = new JsonArray() });
			mine["unitTypes"].AsArray().Add(type);
			c.Messages[i] = request.ToJsonString();
			if (castle["units"] == null) castle["units"] = new JsonArray();
			JsonNode unit = castle["units"].AsArray().FirstOrDefault(u => (int)u["type"] == type && (int)u["level"] == level);
			if (unit == null) castle["units"].AsArray().Add(new JsonObject { ["type"] = type, ["level"] = level, ["num"] = 1 });
			else unit["num"] = (int)unit["num"] + 1;
			castle["cap"] = (int)request["clanCapacity"];
			castle["occupied"] = held + space;
			state["clanUnits"] = castle;
			m.GameState = state.ToJsonString();
			a.TroopsDonated++;
			m.TroopsReceived++;
			Tell(c, ServerPrivateMessageType.DONATE_TROOPS, "donateTroopMessage", new JsonObject { ["memberId"] = m.Id, ["unitType"] = type, ["unitLevel"] = level, ["username"] = a.Name }.ToJsonString());
		}

		// A private message to each member online (each game sees whether it is meant): its fields, names and texts.
		void Tell(Clan c, ServerPrivateMessageType type, params string[] fields) {
			var push = new SFSObject();
			push.PutInt("errorCode", OK);
			push.PutInt("eventId", (int)type);
			for (int i = 0; i < fields.Length; i += 2) push.PutUtfString(fields[i], fields[i + 1]);
			foreach (Account a in Members(c)) foreach (Session o in Online(a)) o.Client.Dispatch(SFSEvent.PRIVATE_MESSAGE, "data", push);
		}
	}
}

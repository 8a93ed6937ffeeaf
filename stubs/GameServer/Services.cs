// Part of the game server stand-in: accounts (an email and password, a reset asked for, a village loaded by email or by a
// device's link code), game service ids, purchases (credited only for an order that the billing stand-in completed), and
// the notices and news, and the lowest client version served.
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;
using Sfs2X.Entities.Data;
using Cmd = ClientUserRequestCommandId;

namespace GameServer {
	public class News {
		public string Title, Content, Time;
	}

	public partial class Server {
		public List<News> News = new List<News>();
		readonly Random codes = new Random();
		// The lowest client version served, written as ServerConfig's build number (null: any).
		public string LowestVersion;

		partial void Services() {
			On(USER, Cmd.ADD_EMAIL, AddEmail);
			On(USER, Cmd.REQUEST_RESET_PASSWORD, RequestReset);
			On(USER, Cmd.TRANSFER_FROM_EMAIL, (s, q, r) => ByEmail(q, r, null));
			On(USER, Cmd.TRANSFER_FROM_EMAIL_PLUS_GAMESERVICE, (s, q, r) => ByEmail(q, r, q.GetUtfString("gameServiceId")));
			On(USER, Cmd.CHECK_GAMESERVICE, ByGameService);
			On(USER, Cmd.GET_USER_FROM_GAMESERVICE, ByGameService);
			On(USER, Cmd.LINK_DEVICE_REQUEST, LinkCode);
			On(USER, Cmd.LOAD_USER_LINK_DEVICE_REQUEST, ByLinkCode);
			On(USER, Cmd.PURCHASE, Purchase);
			On(USER, Cmd.NOTICE, (s, q, r) => Notices(s.Account, r));
			On(USER, Cmd.MARK_NOTICE, MarkNotice);
			On(USER, Cmd.GET_NEWS, GetNews);
			// The requests whose errors the game answers with its update popup (a visit, a revenge, a clan invitation), and the
			// field naming the other player: from a client older than the lowest served, INTERACT_HIGHER_VERSION (update the game);
			// towards a player whose client is older, INTERACT_LOWER_VERSION.
			foreach (var (service, cmd, other) in new[] { (USER, Cmd.PRELOAD_OTHER_USER_DATA, "accountId"), (USER, Cmd.LOAD_REVENGE_USER_DATA, "opponentId"), (CLAN, Cmd.INVITE_JOIN_CLAN, "friendId") }) {
				var handler = handlers[service + "/" + (int)cmd];
				On(service, cmd, (s, q, r) => {
					int error = Older(s.Account) ? ServerError.INTERACT_HIGHER_VERSION : Older(Find(q.GetUtfString(other))) ? ServerError.INTERACT_LOWER_VERSION : OK;
					if (error != OK) r.PutInt("errorCode", error);
					else handler(s, q, r);
				});
			}
		}

		// The client of the account's last login is older than the lowest served (one that sent no version is older than any).
		bool Older(Account a) {
			Version v;
			return LowestVersion != null && a != null && (!Version.TryParse(a.Version, out v) || v < Version.Parse(LowestVersion));
		}

		Account ByEmail(string email) {
			foreach (var a in Accounts.Values) if (email != null && a.Email == email.Trim().ToLower()) return a;
			return null;
		}

		// An email taken by another account is refused (EMAIL_EXISTS); the password is kept as the client sends it.
		void AddEmail(Session s, ISFSObject q, ISFSObject r) {
			string email = q.GetUtfString("email").Trim().ToLower();
			Account other = ByEmail(email);
			if (other != null && other != s.Account) { r.PutInt("errorCode", ServerError.EMAIL_EXISTS); return; }
			s.Account.Email = email;
			s.Account.Password = q.GetUtfString("password");
			r.PutUtfString("email", email);
		}

		// A reset code for the account of the email (the code goes out by mail, which this stand-in does not send).
		void RequestReset(Session s, ISFSObject q, ISFSObject r) {
			Account a = ByEmail(q.GetUtfString("email"));
			if (a == null) { r.PutInt("errorCode", ServerError.EMAIL_INVALID); return; }
			a.ResetCode = codes.Next(100000, 1000000).ToString();
			r.PutUtfString("email", a.Email);
		}

		// The account of an email and its password: its id (and, with a game service id, that id linked to it).
		void ByEmail(ISFSObject q, ISFSObject r, string gameServiceId) {
			Account a = ByEmail(q.GetUtfString("email"));
			if (a == null || a.Password != q.GetUtfString("password")) { r.PutInt("errorCode", ServerError.EMAIL_PASSWORD_INVALID); return; }
			if (!string.IsNullOrEmpty(gameServiceId)) a.GameServiceId = gameServiceId;
			r.PutUtfString("userId", a.Id);
		}

		void ByGameService(Session s, ISFSObject q, ISFSObject r) {
			Account a = null;
			foreach (var o in Accounts.Values) if (!string.IsNullOrEmpty(o.GameServiceId) && o.GameServiceId == q.GetUtfString("gameServiceId")) a = o;
			if (a == null) { r.PutInt("errorCode", ServerError.USER_NOT_FOUND); return; }
			r.PutUtfString("userId", a.Id);
			r.PutUtfString("name", a.Name);
		}

		// A code for this account that another device may type within ten minutes.
		void LinkCode(Session s, ISFSObject q, ISFSObject r) {
			Account a = s.Account;
			a.LinkCode = codes.Next(100000, 1000000).ToString();
			a.LinkCodeExpires = Clock.AddMinutes(10).ToString("yyyy/MM/dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
			r.PutUtfString("code", a.LinkCode);
			r.PutUtfString("expireTime", a.LinkCodeExpires);
		}

		void ByLinkCode(Session s, ISFSObject q, ISFSObject r) {
			Account a = null;
			foreach (var o in Accounts.Values) if (o.LinkCode != "" && o.LinkCode == q.GetUtfString("code") && string.CompareOrdinal(o.LinkCodeExpires, Now()) > 0) a = o;
			if (a == null) { r.PutInt("errorCode", ServerError.DATA_NOT_FOUND); return; }
			a.LinkCode = "";   // used once
			r.PutUtfString("userId", a.Id);
		}

		// The gems of each pack, by its size in the product id (the game's tables, the same in both markets).
		static readonly string[] Packs = { "xsmall", "small", "medium", "large", "xlarge", "starter" };

		// A receipt: credited once, only for an order that the billing stand-in completed for that product; the pack's gems
		// go into the kept village and the answer (a promo code's order is answered as one).
		void Purchase(Session s, ISFSObject q, ISFSObject r) {
			string transaction = Text(q.GetByteArray("transaction"));
			JsonNode receipt = JsonNode.Parse(transaction);
			string order = (string)receipt["orderId"], product = (string)receipt["productId"];
			int pack = Array.IndexOf(Packs, product.Split('.')[^2]);
			r.PutUtfString("transaction", transaction);
			r.PutUtfString("signature", Text(q.GetByteArray("signature")));
			r.PutFloat("price", q.GetFloat("price"));
			r.PutUtfString("currencyCode", q.GetUtfString("currencyCode"));
			bool promo = GoogleIAB.Promo(order);   // a promo code's product (the decoration) gives no gems
			if (!GoogleIAB.Completed(order, product) || s.Account.Orders.Contains(order) || pack < 0 && !promo) { r.PutInt("errorCode", ServerError.INVALID_PURCHASE); return; }
			int gems = promo ? 0 : (product.EndsWith(".us") ? GameConstants.ENGLISH_PURCHASE_GEMS : GameConstants.ARABIC_PURCHASE_GEMS)[pack];
			s.Account.Orders.Add(order);
			var state = JsonNode.Parse(s.Account.GameState);
			state["HUD"]["hInfo"][5] = (int)state["HUD"]["hInfo"][5] + gems;
			s.Account.GameState = state.ToJsonString();
			r.PutInt("productValue", gems);
			r.PutInt("isPromoCode", promo ? 1 : 0);
		}

		// The notices of a player by type (NoticeReference.Type: defences, inbox, clan, news, clan war) and their counts.
		void Notices(Account a, ISFSObject r) {
			var list = new JsonArray();
			foreach (var n in a.Notices) list.Add(new JsonObject { ["type"] = n.Key, ["quantity"] = n.Value });
			r.PutUtfString("notices", new JsonObject { ["list"] = list }.ToJsonString());
		}

		// Notices of a type read (the whole set sent back only acknowledges them): their count goes down.
		void MarkNotice(Session s, ISFSObject q, ISFSObject r) {
			int n;
			if (q.ContainsKey("noticeType") && s.Account.Notices.TryGetValue(q.GetInt("noticeType"), out n))
				s.Account.Notices[q.GetInt("noticeType")] = Math.Max(0, n - q.GetInt("noticeQuantity"));
			Notices(s.Account, r);
		}

		// The news, the latest first; read, they are no longer new for this player.
		void GetNews(Session s, ISFSObject q, ISFSObject r) {
			var list = new JsonArray();
			for (int i = News.Count - 1; i >= 0; i--) list.Add(new JsonObject { ["title"] = News[i].Title, ["content"] = News[i].Content, ["time"] = News[i].Time });
			s.Account.Notices[(int)NoticeReference.Type.NEWS] = 0;
			r.PutUtfString("news", list.ToJsonString());
		}

		// News published: new for each player (the count comes with the player's notices).
		public void Publish(string title, string content) {
			lock (sessions) {
				News.Add(new News { Title = title, Content = content, Time = Now() });
				foreach (var a in Accounts.Values) a.Notices[(int)NoticeReference.Type.NEWS] = a.Notices.GetValueOrDefault((int)NoticeReference.Type.NEWS) + 1;
			}
		}
	}
}

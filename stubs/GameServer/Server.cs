// Stand-in for the game's server: the HTTP balancer and the SmartFox zone, in-process on 127.0.0.1, keeping each user's data in memory.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;
using Sfs2X.Util;

namespace GameServer {
	public class Session {
		public SmartFox Client;
		public User User;
		public Account Account;
		public readonly List<Room> Rooms = new List<Room>();
	}

	public partial class Server : IZone {
		public const string Host = "127.0.0.1";
		public const int OK = 0;
		public string Zone = "Dortefen", ZonePassword = "YOUR_ZONE_PASSWORD", BalancerUser = "balancer", BalancerPassword = "YOUR_BALANCING_PASSWORD";
		public int Port { get; private set; }
		public readonly Dictionary<string, Account> Accounts = new Dictionary<string, Account>();
		// The resource files getResources sends, by name: the bundle list (BundleManager.LoadBundleInfor), whose packs this
		// server serves; language files only where a test or the start adds them.
		public readonly Dictionary<string, string> Resources = new Dictionary<string, string>();
		readonly Dictionary<SmartFox, Session> sessions = new Dictionary<SmartFox, Session>();
		readonly Dictionary<string, Room> rooms = new Dictionary<string, Room>();
		readonly Dictionary<string, Action<Session, ISFSObject, ISFSObject>> handlers = new Dictionary<string, Action<Session, ISFSObject, ISFSObject>>();
		HttpListener http;
		int nextUserId = 100000, nextSfsId;
		string file;

		// What the server keeps, as its file holds it.
		class Kept {
			public List<Account> Accounts = new List<Account>();
			public List<Clan> Clans = new List<Clan>();
			public List<News> News = new List<News>();
			public List<War> Wars = new List<War>();
			public int NextUserId;
		}
		static readonly System.Text.Json.JsonSerializerOptions Json = new System.Text.Json.JsonSerializerOptions { IncludeFields = true };

		// Listens on a free port, installs the zone behind SmartFox and points ServerConfig (GAME_SERVER_HTTP) at the balancer.
		// With a file, what it keeps is read from there and written back after each request; without, it lives in memory.
		public static Server Start(string file = null) {
			var s = new Server { file = file };
			if (file != null && File.Exists(file)) {
				Kept k = System.Text.Json.JsonSerializer.Deserialize<Kept>(File.ReadAllText(file), Json);
				foreach (Account a in k.Accounts) s.Accounts[a.Id] = a;
				s.ClanList.AddRange(k.Clans);
				s.nextUserId = k.NextUserId;
				s.News = k.News;
				s.WarList = k.Wars;
			}
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			s.Port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			s.http = new HttpListener();
			s.http.Prefixes.Add("http://" + Host + ":" + s.Port + "/");
			s.http.Start();
			s.Resources["Bundles"] = "base_url = http://" + Host + ":" + s.Port;
			new Thread(s.Serve) { IsBackground = true }.Start();
			SmartFox.Server = s;
			Environment.SetEnvironmentVariable("GAME_SERVER_HTTP", Host + ":" + s.Port);
			return s;
		}

		public void Stop() {
			http.Close();
			if (SmartFox.Server == this) SmartFox.Server = null;
			lock (sessions) {
				foreach (var c in sessions.Keys) c.Drop("unknown");
				sessions.Clear();
			}
		}

		// The server's clock: the time of day, and as far ahead as a test moves it (time passing for the players).
		public TimeSpan Ahead;
		public DateTime Clock { get { return DateTime.UtcNow + Ahead; } }
		public string Now() { return Clock.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture); }

		public static ByteArray Bytes(string text) { return new ByteArray(Encoding.UTF8.GetBytes(text)); }

		public static string Text(ByteArray bytes) { return bytes == null ? null : Encoding.UTF8.GetString(bytes.Bytes); }

		// The balancer: getServerId and getResources, answered as GZip + Base64 text (what StringCompressor.Decompress reads);
		// and the asset bundles (name_version_platform.upk), blank: headless, a bundle holds no assets.
		void Serve() {
			while (true) {
				HttpListenerContext c;
				try { c = http.GetContext(); } catch (Exception) { return; }
				string reply = Balance(c.Request.Url.AbsolutePath, c.Request.QueryString);
				if (c.Request.Url.AbsolutePath.EndsWith(".upk")) { }
				else if (reply == null) c.Response.StatusCode = 404;
				else {
					var m = new MemoryStream();
					using (var z = new GZipStream(m, CompressionLevel.Optimal)) { byte[] b = Encoding.UTF8.GetBytes(reply); z.Write(b, 0, b.Length); }
					byte[] body = Encoding.ASCII.GetBytes(Convert.ToBase64String(m.ToArray()));
					c.Response.OutputStream.Write(body, 0, body.Length);
				}
				c.Response.Close();
			}
		}

		string Balance(string path, NameValueCollection q) {
			if (path != "/getServerId" && path != "/getResources") return null;
			if (q["username"] != BalancerUser || q["password"] != BalancerPassword) return "{\"errorCode\":" + ServerError.UNKNOWN + "}";
			// The store's address is the game's page on Google Play, by the app's bundle identifier.
			return path == "/getServerId" ? "{\"errorCode\":0,\"host\":\"" + Host + "\",\"appUrl\":\"https://play.google.com/store/apps/details?id=" + UnityEngine.Application.bundleIdentifier + "\"}" : "{\"errorCode\":0,\"resources\":" + System.Text.Json.JsonSerializer.Serialize(Resources) + "}";
		}

		// The zone: SmartFox calls these on the game's thread; answers are queued on the client for its ProcessEvents.
		public bool Connect(SmartFox client, string host, int port) {
			if (host != Host) return false;
			lock (sessions) sessions[client] = new Session { Client = client };
			return true;
		}

		public void Disconnect(SmartFox client) {
			lock (sessions) sessions.Remove(client);
		}

		public void Receive(SmartFox client, IRequest request) {
			lock (sessions) {
				Session s;
				if (!sessions.TryGetValue(client, out s)) return;
				if (request is LoginRequest) Login(s, (LoginRequest)request);
				else if (s.Account == null) return;
				else if (request is ExtensionRequest) Extension(s, (ExtensionRequest)request);
				else if (request is PublicMessageRequest) PublicMessage(s, (PublicMessageRequest)request);
				if (file != null) File.WriteAllText(file, System.Text.Json.JsonSerializer.Serialize(new Kept { Accounts = new List<Account>(Accounts.Values), Clans = ClanList, News = News, Wars = WarList, NextUserId = nextUserId }, Json));
			}
		}

		// A name the zone does not know gets a new account with the starting village; a second login of the same user kicks the first.
		void Login(Session s, LoginRequest r) {
			if (r.ZoneName != Zone || r.Password != ZonePassword) {
				s.Client.Dispatch(SFSEvent.LOGIN_ERROR, "errorCode", (short)2, "errorMessage", "{\"errorCode\":" + ServerError.UNKNOWN + "}");
				return;
			}
			Account a;
			bool isNew = !Accounts.TryGetValue(r.UserName ?? "", out a);
			if (isNew) {
				a = new Account((nextUserId++).ToString());
				Accounts[a.Id] = a;
			}
			foreach (var o in new List<Session>(sessions.Values)) {
				if (o != s && o.Account == a) {
					sessions.Remove(o.Client);
					o.Client.Drop("kick");
				}
			}
			s.Account = a;
			a.Version = r.Params?.GetUtfString("version");
			s.User = new User(++nextSfsId, a.Id);
			var d = new SFSObject();
			d.PutInt("errorCode", OK);
			d.PutUtfString("token", Guid.NewGuid().ToString("N"));
			d.PutBool("isNewUser", isNew);
			d.PutUtfString("clientIp", Host);
			d.PutUtfString("ServerTime", Now());
			d.PutUtfString("userId", a.Id);
			d.PutByteArray("gameState", Bytes(a.GameState));
			d.PutUtfString("locale", a.Locale);
			d.PutUtfString("shieldActiveTime", a.ShieldActiveTime);
			s.Client.Dispatch(SFSEvent.LOGIN, "user", s.User, "data", d);
		}

		// Routes by service and command id; each answer carries the command id, errorCode, ServerTime and the request's timeStamp.
		void Extension(Session s, ExtensionRequest r) {
			Tick();
			ISFSObject q = r.Params, res = new SFSObject();
			int cmd = q.GetInt("commandId");
			res.PutInt("commandId", cmd);
			res.PutInt("errorCode", OK);
			res.PutUtfString("ServerTime", Now());
			res.PutLong("timeStamp", q.GetLong("timeStamp"));
			Action<Session, ISFSObject, ISFSObject> h;
			if (handlers.TryGetValue(r.Command + "/" + cmd, out h)) h(s, q, res);
			else {
				Console.WriteLine("GameServer: no handler for " + r.Command + " " + (ClientUserRequestCommandId)cmd);
				res.PutInt("errorCode", ServerError.UNKNOWN);
			}
			s.Client.Dispatch(SFSEvent.EXTENSION_RESPONSE, "cmd", r.Command, "params", res);
		}

		void On(string service, ClientUserRequestCommandId id, Action<Session, ISFSObject, ISFSObject> handler) {
			handlers[service + "/" + (int)id] = handler;
		}

		partial void Said(Room room, string message);

		// What the server's clock brings at a request (the clan wars' next days).
		partial void Tick();

		void Join(Session s, string name, string groupId) {
			Room room;
			if (!rooms.TryGetValue(name, out room)) rooms[name] = room = new Room(name, groupId);
			if (!s.Rooms.Contains(room)) s.Rooms.Add(room);
			s.Client.Dispatch(SFSEvent.ROOM_JOIN, "room", room);
		}

		// Delivered to the room's other users: the sender shows its own message when it sends it.
		void PublicMessage(Session s, PublicMessageRequest r) {
			if (r.Room == null || !s.Rooms.Contains(r.Room)) return;
			Said(r.Room, r.Message);
			foreach (var o in sessions.Values) {
				if (o != s && o.Rooms.Contains(r.Room)) o.Client.Dispatch(SFSEvent.PUBLIC_MESSAGE, "room", r.Room, "sender", s.User, "message", r.Message, "data", r.Params ?? new SFSObject());
			}
		}
	}
}

// Stand-in for the SmartFoxServer 2X client (SmartFox and its events): reaches an in-process zone and raises the events it sends from ProcessEvents.
// Not part of the real client: IZone, SmartFox.Server, Dispatch and Drop, the hook through which stubs/GameServer answers.
using System.Collections.Generic;
using Sfs2X.Core;
using Sfs2X.Requests;

namespace Sfs2X {
	public interface IZone {
		bool Connect(SmartFox client, string host, int port);
		void Receive(SmartFox client, IRequest request);
		void Disconnect(SmartFox client);
	}

	public class SmartFox {
		public static IZone Server;
		IZone zone;
		readonly Dictionary<string, EventListenerDelegate> listeners = new Dictionary<string, EventListenerDelegate>();
		readonly Queue<BaseEvent> events = new Queue<BaseEvent>();

		public bool ThreadSafeMode { get; set; }
		public bool UseBlueBox { get; set; }
		public bool IsConnected { get; private set; }
		public string ConnectionMode { get { return "socket"; } }

		public void AddEventListener(string type, EventListenerDelegate listener) {
			EventListenerDelegate d;
			listeners.TryGetValue(type, out d);
			listeners[type] = d + listener;
		}

		public void Connect(string host, int port) {
			zone = Server;
			IsConnected = zone != null && zone.Connect(this, host, port);
			Dispatch(SFSEvent.CONNECTION, "success", IsConnected);
		}

		public void Send(IRequest request) {
			if (IsConnected) zone.Receive(this, request);
		}

		public void Disconnect() {
			if (!IsConnected) return;
			zone.Disconnect(this);
			Drop("manual");
		}

		// The zone queues an event for this client, with name/value pairs.
		public void Dispatch(string type, params object[] args) {
			var p = new Dictionary<string, object>();
			for (int i = 0; i + 1 < args.Length; i += 2) p[(string)args[i]] = args[i + 1];
			lock (events) events.Enqueue(new SFSEvent(type, p));
		}

		// The connection ends (reason "manual", "kick", ...).
		public void Drop(string reason) {
			IsConnected = false;
			Dispatch(SFSEvent.CONNECTION_LOST, "reason", reason);
		}

		// Raises the events queued so far; those that their handlers cause wait for the next call, as network replies would.
		public void ProcessEvents() {
			BaseEvent[] batch;
			lock (events) {
				batch = events.ToArray();
				events.Clear();
			}
			foreach (var e in batch) {
				EventListenerDelegate d;
				if (listeners.TryGetValue(e.Type, out d) && d != null) d(e);
			}
		}
	}
}

namespace Sfs2X.Core {
	public delegate void EventListenerDelegate(BaseEvent evt);

	public class BaseEvent {
		public BaseEvent(string type, Dictionary<string, object> args) { Type = type; Params = args; }
		public string Type { get; private set; }
		public Dictionary<string, object> Params { get; private set; }
	}

	public class SFSEvent : BaseEvent {
		public const string CONNECTION = "connection", CONNECTION_LOST = "connectionLost", CONNECTION_RETRY = "connectionRetry", CONNECTION_RESUME = "connectionResume",
			LOGIN = "login", LOGIN_ERROR = "loginError", ROOM_JOIN = "roomJoin", ROOM_JOIN_ERROR = "roomJoinError",
			PUBLIC_MESSAGE = "publicMessage", PRIVATE_MESSAGE = "privateMessage", MODERATOR_MESSAGE = "moderatorMessage", ADMIN_MESSAGE = "adminMessage",
			EXTENSION_RESPONSE = "extensionResponse";
		public SFSEvent(string type, Dictionary<string, object> args) : base(type, args) { }
	}
}

// Stand-in for the SmartFoxServer 2X client's requests and entities: what the game sends to the zone, and the rooms and users it names.
using Sfs2X.Entities;
using Sfs2X.Entities.Data;

namespace Sfs2X.Requests {
	public interface IRequest { }

	public class ExtensionRequest : IRequest {
		public readonly string Command;
		public readonly ISFSObject Params;
		public ExtensionRequest(string extCmd, ISFSObject parameters) { Command = extCmd; Params = parameters; }
	}

	public class LoginRequest : IRequest {
		public readonly string UserName, Password, ZoneName;
		public readonly ISFSObject Params;
		public LoginRequest(string userName, string password, string zoneName, ISFSObject parameters) {
			UserName = userName; Password = password; ZoneName = zoneName; Params = parameters;
		}
	}

	public class PublicMessageRequest : IRequest {
		public readonly string Message;
		public readonly ISFSObject Params;
		public readonly Room Room;
		public PublicMessageRequest(string message, ISFSObject parameters, Room targetRoom) { Message = message; Params = parameters; Room = targetRoom; }
	}
}

namespace Sfs2X.Entities {
	/// <summary>
	/// A class with no id here; in the SmartFoxServer 2X client, Room is an interface implemented
	/// by SFSRoom, which also holds an id.
	/// </summary>
	public class Room {
		public Room(string name, string groupId) { Name = name; GroupId = groupId; }
		public string Name { get; private set; }
		public string GroupId { get; private set; }
	}

	public class User {
		public User(int id, string name) { Id = id; Name = name; }
		public int Id { get; private set; }
		public string Name { get; private set; }
		public override string ToString() { return "[User: " + Name + ", Id: " + Id + "]"; }
	}
}

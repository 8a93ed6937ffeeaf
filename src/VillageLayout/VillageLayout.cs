/*
 * Protobuf-net contracts: BuildingPosition holds one building's type, id, level, tile position and
 * tile count; LayoutMap keys these by string and adds an index, an update stamp and a walls array.
 */
using System.Collections.Generic;
using ProtoBuf;

// A saved village layout as the server stores it, in protocol buffers: where each building stands.
namespace VillageLayout {
	[ProtoContract]
	public class BuildingPosition {
		/// <summary>
		/// The ProtoMember numbers are the wire tags, so changing one breaks reading data written
		/// before.
		/// </summary>
		[ProtoMember(1)] public int type;
		[ProtoMember(2)] public string uId;
		[ProtoMember(3)] public int level;
		[ProtoMember(4)] public int xPos;
		[ProtoMember(5)] public int yPos;
		[ProtoMember(6)] public int numbTiles;

		/// <summary>
		/// Protobuf-net creates instances through this constructor when it deserializes.
		/// </summary>
		public BuildingPosition() {
		}

		public BuildingPosition(int type, string uId, int level, int xPos, int yPos, int numbTiles) {
			this.type = type;
			this.uId = uId;
			this.level = level;
			this.xPos = xPos;
			this.yPos = yPos;
			this.numbTiles = numbTiles;
		}
	}

	[ProtoContract]
	public class LayoutMap {
		[ProtoMember(1)] public int index;
		[ProtoMember(2)] public long updatedAt;
		[ProtoMember(3)] public Dictionary<string, BuildingPosition> layoutMap = new Dictionary<string, BuildingPosition>();
		[ProtoMember(4)] public int[] walls;
	}
}

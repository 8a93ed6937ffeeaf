/*
 * Turns any object into protobuf-net bytes through a MemoryStream and back; T must be the same
 * type on both sides for the round trip to work.
 */
using System.IO;

// Writes and reads village layouts in protocol buffers.
public class ProtoVillageLayoutLoader {
	public static byte[] serializeProtoObject<T>(T obj) {
		using (MemoryStream stream = new MemoryStream()) {
			ProtoBuf.Serializer.Serialize(stream, obj);
			return stream.ToArray();
		}
	}

	public static T deserializeProtoObject<T>(byte[] data) {
		using (MemoryStream stream = new MemoryStream(data)) {
			return ProtoBuf.Serializer.Deserialize<T>(stream);
		}
	}
}

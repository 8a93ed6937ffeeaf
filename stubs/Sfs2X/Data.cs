// Stand-in for the SmartFoxServer 2X client's SFSObject, SFSArray and ByteArray: typed values by key or index (a missing key reads as 0, false or null).
using System.Collections.Generic;
using Sfs2X.Util;

namespace Sfs2X.Entities.Data {
	/// <summary>
	/// Covers only the types the game uses; the SmartFoxServer 2X client's ISFSObject also has
	/// others, such as GetDouble, GetShort, GetKeys and Size.
	/// </summary>
	public interface ISFSObject {
		bool ContainsKey(string key);
		bool GetBool(string key);
		int GetInt(string key);
		long GetLong(string key);
		float GetFloat(string key);
		string GetUtfString(string key);
		ByteArray GetByteArray(string key);
		int[] GetIntArray(string key);
		ISFSObject GetSFSObject(string key);
		ISFSArray GetSFSArray(string key);
		void PutBool(string key, bool val);
		void PutInt(string key, int val);
		void PutLong(string key, long val);
		void PutFloat(string key, float val);
		void PutUtfString(string key, string val);
		void PutByteArray(string key, ByteArray val);
		void PutIntArray(string key, int[] val);
		void PutSFSArray(string key, ISFSArray val);
		void PutSFSObject(string key, ISFSObject val);
	}

	public class SFSObject : ISFSObject {
		readonly Dictionary<string, object> data = new Dictionary<string, object>();
		T Get<T>(string key) { object v; return data.TryGetValue(key, out v) && v != null ? (T)v : default(T); }
		public bool ContainsKey(string key) { return data.ContainsKey(key); }
		public bool GetBool(string key) { return Get<bool>(key); }
		public int GetInt(string key) { return Get<int>(key); }
		public long GetLong(string key) { return Get<long>(key); }
		public float GetFloat(string key) { return Get<float>(key); }
		public string GetUtfString(string key) { return Get<string>(key); }
		public ByteArray GetByteArray(string key) { return Get<ByteArray>(key); }
		public int[] GetIntArray(string key) { return Get<int[]>(key); }
		public ISFSObject GetSFSObject(string key) { return Get<ISFSObject>(key); }
		public ISFSArray GetSFSArray(string key) { return Get<ISFSArray>(key); }
		public void PutBool(string key, bool val) { data[key] = val; }
		public void PutInt(string key, int val) { data[key] = val; }
		public void PutLong(string key, long val) { data[key] = val; }
		public void PutFloat(string key, float val) { data[key] = val; }
		public void PutUtfString(string key, string val) { data[key] = val; }
		public void PutByteArray(string key, ByteArray val) { data[key] = val; }
		public void PutIntArray(string key, int[] val) { data[key] = val; }
		public void PutSFSArray(string key, ISFSArray val) { data[key] = val; }
		public void PutSFSObject(string key, ISFSObject val) { data[key] = val; }
	}

	/// <summary>
	/// Only these four reads by index here; the client's ISFSArray also reads and writes other
	/// types by index, such as GetInt and GetUtfString.
	/// </summary>
	public interface ISFSArray {
		int Size();
		bool IsNull(int index);
		ByteArray GetByteArray(int index);
		ISFSObject GetSFSObject(int index);
	}

	public class SFSArray : ISFSArray {
		readonly List<object> data = new List<object>();
		public int Size() { return data.Count; }
		public bool IsNull(int index) { return data[index] == null; }
		public ByteArray GetByteArray(int index) { return (ByteArray)data[index]; }
		public ISFSObject GetSFSObject(int index) { return (ISFSObject)data[index]; }
		public void AddByteArray(ByteArray val) { data.Add(val); }
		public void AddNull() { data.Add(null); }
		public void AddSFSObject(ISFSObject val) { data.Add(val); }
	}
}

namespace Sfs2X.Util {
	public class ByteArray {
		public ByteArray(byte[] buf) { Bytes = buf; }
		public byte[] Bytes { get; private set; }
		public static implicit operator byte[](ByteArray b) { return b == null ? null : b.Bytes; }
	}
}

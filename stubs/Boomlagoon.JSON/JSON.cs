// Stand-in for Boomlagoon.JSON: JSONObject, JSONArray and JSONValue parse and write real JSON.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Json;

namespace Boomlagoon.JSON
{
	public class JSONValue
	{
		internal object v;

		internal JSONValue(object value) { v = value; }

		public string Str { get { return v as string; } }
		public double Number { get { return v is double d ? d : 0; } }
		public JSONObject Obj { get { return v as JSONObject; } }
		public bool Boolean { get { return v is bool b && b; } }

		public static implicit operator JSONValue(string s) { return new JSONValue(s); }
		public static implicit operator JSONValue(double d) { return new JSONValue(d); }
		public static implicit operator JSONValue(bool b) { return new JSONValue(b); }
		public static implicit operator JSONValue(JSONObject o) { return new JSONValue(o); }
		public static implicit operator JSONValue(JSONArray a) { return new JSONValue(a); }

		public override string ToString()
		{
			var sb = new StringBuilder();
			Write(sb, v);
			return sb.ToString();
		}

		internal static void Write(StringBuilder sb, object v)
		{
			if (v is JSONValue jv) v = jv.v;
			if (v == null) sb.Append("null");
			else if (v is bool b) sb.Append(b ? "true" : "false");
			else if (v is double d) sb.Append(d.ToString("R", CultureInfo.InvariantCulture));
			else if (v is string s)
			{
				sb.Append('"');
				foreach (char c in s)
				{
					if (c == '"' || c == '\\') sb.Append('\\').Append(c);
					else if (c == '\n') sb.Append("\\n");
					else if (c == '\r') sb.Append("\\r");
					else if (c == '\t') sb.Append("\\t");
					else if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4"));
					else sb.Append(c);
				}
				sb.Append('"');
			}
			else sb.Append(v);
		}

		internal static JSONValue From(JsonElement e)
		{
			switch (e.ValueKind)
			{
				case JsonValueKind.Object:
					var o = new JSONObject();
					foreach (var p in e.EnumerateObject()) o.Add(p.Name, From(p.Value));
					return o;
				case JsonValueKind.Array:
					var a = new JSONArray();
					foreach (var i in e.EnumerateArray()) a.Add(From(i));
					return a;
				case JsonValueKind.String: return e.GetString();
				case JsonValueKind.Number: return e.GetDouble();
				case JsonValueKind.True: return true;
				case JsonValueKind.False: return false;
				default: return new JSONValue(null);
			}
		}

		internal static JSONValue Parse(string text)
		{
			try
			{
				using (var doc = JsonDocument.Parse(text)) return From(doc.RootElement);
			}
			catch (Exception) { return null; }
		}
	}

	public class JSONObject : IEnumerable<KeyValuePair<string, JSONValue>>
	{
		readonly Dictionary<string, JSONValue> values = new Dictionary<string, JSONValue>();

		public IEnumerator<KeyValuePair<string, JSONValue>> GetEnumerator() { return values.GetEnumerator(); }
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return values.GetEnumerator(); }

		public JSONValue this[string key] { get { return values.TryGetValue(key, out var v) ? v : null; } }

		public void Add(string key, JSONValue value) { values[key] = value; }
		public bool ContainsKey(string key) { return values.ContainsKey(key); }

		/// <summary>
		/// A missing key gives an empty string here, as in Boomlagoon.JSON, but a value that is not
		/// a string gives its JSON text here, where Boomlagoon.JSON's Str gives null.
		/// </summary>
		public string GetString(string key)
		{
			var v = this[key];
			return v == null ? "" : v.v as string ?? v.ToString();
		}
		/// <summary>
		/// A missing key gives 0 here, where Boomlagoon.JSON gives NaN, and a string that holds a
		/// number is parsed here, where Boomlagoon.JSON's Number of a string value is 0.
		/// </summary>
		public double GetNumber(string key)
		{
			var v = this[key];
			if (v == null) return 0;
			if (v.v is string s && double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var d)) return d;
			return v.Number;
		}
		public int GetInt(string key) { return (int)GetNumber(key); }
		public long GetLong(string key) { return (long)GetNumber(key); }
		public float GetFloat(string key) { return (float)GetNumber(key); }
		public bool GetBoolean(string key) { var v = this[key]; return v != null && v.Boolean; }
		public JSONObject GetObject(string key) { return this[key]?.Obj; }
		public JSONArray GetArray(string key) { return this[key]?.v as JSONArray; }
		public int[] GetIntArray(string key)
		{
			var a = GetArray(key);
			if (a == null) return null;
			var r = new int[a.Length];
			for (int i = 0; i < r.Length; i++) r[i] = (int)a[i].Number;
			return r;
		}

		public static JSONObject Parse(string text) { return JSONValue.Parse(text)?.Obj; }

		public override string ToString()
		{
			var sb = new StringBuilder("{");
			foreach (var p in values)
			{
				if (sb.Length > 1) sb.Append(',');
				JSONValue.Write(sb, p.Key);
				sb.Append(':');
				JSONValue.Write(sb, p.Value);
			}
			return sb.Append('}').ToString();
		}
	}

	public class JSONArray
	{
		readonly List<JSONValue> values = new List<JSONValue>();

		public JSONArray() { }
		public JSONArray(IEnumerable<int> items) { foreach (int i in items) Add(i); }
		public JSONArray(string json)
		{
			var v = JSONValue.Parse(json);
			if (v?.v is JSONArray a) values.AddRange(a.values);
			else if (v != null) Add(v);
		}

		public JSONValue this[int index] { get { return values[index]; } }
		public int Length { get { return values.Count; } }

		public void Add(JSONValue value) { values.Add(value); }
		public void Remove(int index) { values.RemoveAt(index); }

		public static JSONArray Parse(string text) { return JSONValue.Parse(text)?.v as JSONArray; }

		public override string ToString()
		{
			var sb = new StringBuilder("[");
			for (int i = 0; i < values.Count; i++)
			{
				if (i > 0) sb.Append(',');
				JSONValue.Write(sb, values[i]);
			}
			return sb.Append(']').ToString();
		}
	}
}

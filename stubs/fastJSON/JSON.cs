// Stand-in for fastJSON: JSON.Instance.ToObject<T> fills public fields and properties (System.Text.Json); an object-typed value becomes string, long, double, bool, List<object>, Dictionary<string, object>, or the class its "$type" names.
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace fastJSON
{
	public class JSON
	{
		public static readonly JSON Instance = new JSON();
		static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true, PropertyNameCaseInsensitive = true, Converters = { new Any() } };

		public T ToObject<T>(string json) { return JsonSerializer.Deserialize<T>(json, options); }

		class Any : JsonConverter<object>
		{
			public override object Read(ref Utf8JsonReader reader, Type t, JsonSerializerOptions o)
			{
				using (var doc = JsonDocument.ParseValue(ref reader)) return Value(doc.RootElement, o);
			}

			static object Value(JsonElement e, JsonSerializerOptions o)
			{
				switch (e.ValueKind)
				{
					case JsonValueKind.String: return e.GetString();
					case JsonValueKind.Number: return e.TryGetInt64(out long l) ? (object)l : e.GetDouble();
					case JsonValueKind.True: return true;
					case JsonValueKind.False: return false;
					case JsonValueKind.Array:
						var list = new List<object>();
						foreach (var i in e.EnumerateArray()) list.Add(Value(i, o));
						return list;
					case JsonValueKind.Object:
						if (e.TryGetProperty("$type", out var tn))
						{
							string name = tn.GetString().Split(',')[0].Trim();
							var type = typeof(JSON).Assembly.GetType(name) ?? Type.GetType(name);
							if (type != null) return e.Deserialize(type, o);
						}
						var d = new Dictionary<string, object>();
						foreach (var p in e.EnumerateObject()) d[p.Name] = Value(p.Value, o);
						return d;
					default: return null;
				}
			}

			public override void Write(Utf8JsonWriter w, object v, JsonSerializerOptions o) { throw new NotSupportedException(); }
		}
	}
}

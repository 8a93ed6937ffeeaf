// Stand-in for Unity's Resources and asset types: text files from Engine.resourcesFolder, else blank placeholders
// whose scripts get what the editor would have wired to them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		byte[] data = new byte[0];
		public TextAsset() { }
		internal TextAsset(byte[] d) { data = d; }
		public string text { get { return System.Text.Encoding.UTF8.GetString(data); } }
		public byte[] bytes { get { return data; } }
		public override string ToString() { return text; }
	}
	public class ResourceRequest : AsyncOperation { internal Object a; public Object asset { get { return a; } } }

	public static class Resources
	{
		static readonly string[] exts = { "", ".txt", ".json", ".csv", ".bytes", ".xml" };
		static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
		public static Object Load(string path, Type type)
		{
			string name = path.Substring(path.LastIndexOf('/') + 1);
			if (type == typeof(Object) || type == typeof(TextAsset))
				foreach (string e in exts)
				{
					string f = Path.Combine(Engine.resourcesFolder, path + e);
					if (File.Exists(f)) return Cached("t:" + path, () => new TextAsset(File.ReadAllBytes(f)) { name = name });
				}
			if (type == typeof(Object) || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
			{
				var g = (GameObject)Cached("g:" + path, () => Placeholder(path, name));
				return type == typeof(Object) || type == typeof(GameObject) ? g : (Object)g.GetComponent(type);
			}
			return Cached(type.FullName + ":" + path, () => { var o = (Object)Activator.CreateInstance(type, true); o.name = name; return o; });
		}
		// A blank prefab; a file "<path>.prefab" gives what the game does not find on a blank one, a line each, on the root
		// or on a child ("child/path: ..."): the transform's "rotation x y z" (Euler angles) or "position x y z", or a script
		// that the game finds by a search (GetComponentInChildren) or that the editor set up, "Type field=value ...", where
		// a value for an object field is a path from the root ("." for the root itself), and "null" leaves it empty (the game
		// makes it when it needs it); "inactive" starts the object hidden.
		static GameObject Placeholder(string path, string name)
		{
			var g = new GameObject(name, true) { placeholder = true };
			string f = Path.Combine(Engine.resourcesFolder, path + ".prefab");
			if (File.Exists(f))
				foreach (string line in File.ReadAllLines(f))
				{
					int i = line.LastIndexOf(':');
					Transform t = i < 0 ? g.transform : g.transform.Find(line.Substring(0, i).Trim());
					string[] w = line.Substring(i + 1).Trim().Split(' ');
					if (w[0] == "inactive") { t.gameObject.SetActive(false); continue; }   // shown only when the game or a button shows it
					if (w[0] == "rotation" || w[0] == "position")
					{
						var v = new Vector3(float.Parse(w[1]), float.Parse(w[2]), float.Parse(w[3]));
						if (w[0] == "rotation") t.localEulerAngles = v; else t.localPosition = v;
						continue;
					}
					Component c = t.gameObject.AddComponent(typeof(Resources).Assembly.GetType(w[0], true));
					for (int k = 1; k < w.Length; k++)
					{
						string[] kv = w[k].Split('=');
						FieldInfo field = c.GetType().GetField(kv[0]);
						if (kv[1] == "null") { (unwired.TryGetValue(c, out var set) ? set : unwired[c] = new HashSet<string>()).Add(kv[0]); continue; }
						Type e = Element(field.FieldType);
						if (e == null) { field.SetValue(c, Value(g, kv[1], field.FieldType)); continue; }
						string[] items = kv[1].Split(',');   // an array or a list: its items, comma-separated
						Array a = Array.CreateInstance(e, items.Length);
						for (int n = 0; n < items.Length; n++) a.SetValue(Value(g, items[n], e), n);
						field.SetValue(c, field.FieldType.IsArray ? a : Activator.CreateInstance(field.FieldType, a));
					}
				}
			return g;
		}
		static object Value(GameObject root, string v, Type type)
		{
			if (type != typeof(GameObject) && !typeof(Component).IsAssignableFrom(type)) return Convert.ChangeType(v, type);
			Transform at = v == "." ? root.transform : root.transform.Find(v);
			return type == typeof(GameObject) ? at.gameObject : (object)at.GetComponent(type);
		}
		static Object Cached(string key, Func<Object> make)
		{
			if (!cache.TryGetValue(key, out Object o) || !o) cache[key] = o = make();
			return o;
		}
		public static T[] LoadAll<T>(string path) where T : Object
		{
			var l = new List<T>();
			// A sprite sheet is blank art: a sprite for each name that its file "<path>.sprites" lists, else one.
			string sheet = Path.Combine(Engine.resourcesFolder, path + ".sprites");
			if (typeof(T) == typeof(Sprite))
				foreach (string name in File.Exists(sheet) ? File.ReadAllLines(sheet) : new[] { Path.GetFileName(path) })
					l.Add((T)(Object)new Sprite { name = name, texture = new Texture2D { width = 1, height = 1 }, textureRect = new Rect(0, 0, 1, 1) });
			string dir = Path.Combine(Engine.resourcesFolder, path);
			if (Directory.Exists(dir))
				foreach (string f in Directory.GetFiles(dir))
					if (Load(path + "/" + Path.GetFileNameWithoutExtension(f), typeof(T)) is T t && t is TextAsset) l.Add(t);
			return l.ToArray();
		}
		public static ResourceRequest LoadAsync(string path, Type type) { return new ResourceRequest { a = Load(path, type), done = true }; }
		public static ResourceRequest LoadAsync(string path) { return LoadAsync(path, typeof(Object)); }
		public static void UnloadAsset(Object asset) { foreach (var kv in new List<KeyValuePair<string, Object>>(cache)) if (ReferenceEquals(kv.Value, asset)) cache.Remove(kv.Key); }

		// A script on a placeholder: each null field that Unity serializes and that holds an engine object gets a blank one
		// (a component on a blank child named after the field, a blank child, a blank asset, an empty array or list), three levels deep.
		static int wiring;
		static readonly Dictionary<Component, HashSet<string>> unwired = new Dictionary<Component, HashSet<string>>();
		internal static void Wire(Component c, Component prefab = null)
		{
			if (wiring >= 3 || c is Transform) return;
			wiring++;
			HashSet<string> empty = prefab != null && unwired.TryGetValue(prefab, out var set) ? set : null;
			try { foreach (FieldInfo f in Serialized(c.GetType())) if (f.GetValue(c) == null && (empty == null || !empty.Contains(f.Name))) f.SetValue(c, Blank(f.FieldType, f.Name, c.transform)); }
			finally { wiring--; }
		}
		static readonly Dictionary<Type, List<FieldInfo>> serialized = new Dictionary<Type, List<FieldInfo>>();
		static List<FieldInfo> Serialized(Type type)
		{
			return serialized.TryGetValue(type, out var l) ? l : serialized[type] = Engine.Fields(type).FindAll(f => Wired(f.FieldType));
		}
		internal static Type Element(Type t) { return t.IsArray ? t.GetElementType() : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null; }
		static bool Wired(Type t) { Type e = Element(t); return typeof(Object).IsAssignableFrom(e ?? t) && (e != null || !t.IsAbstract && t != typeof(Object)); }
		static object Blank(Type t, string name, Transform parent)
		{
			if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
			if (Element(t) != null) return Activator.CreateInstance(t);
			if (t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t))
			{
				GameObject g = parent.BlankChild(name).go;
				return t == typeof(GameObject) ? g : (object)g.GetComponent(t);
			}
			var o = (Object)Activator.CreateInstance(t, true); o.name = name; return o;
		}
	}
}

// The headless engine loop (not a Unity type): scenes, frames, messages, coroutines, invokes, Destroy and Instantiate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// Drives the simulated objects. Each Frame runs pending Starts, then FixedUpdate steps until
	/// fixed time catches up, then Update, due coroutines and invokes, LateUpdate and OnGUI,
	/// end-of-frame coroutines, and finally the queued destroys and scene loads. Objects,
	/// behaviours, routines and invokes are kept in shared static lists that Core's lifetime calls
	/// feed, and Reset empties them.
	/// </summary>
	public static class Engine
	{
		public static float timeStep = 1f / 30f;
		public static string resourcesFolder = Path.Combine(AppContext.BaseDirectory, "Resources");
		public static bool quit;
		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		internal static readonly List<Routine> routines = new List<Routine>();
		internal static readonly List<Call> invokes = new List<Call>();
		static readonly List<KeyValuePair<Object, float>> destroys = new List<KeyValuePair<Object, float>>();
		static readonly List<KeyValuePair<string, AsyncOperation>> loads = new List<KeyValuePair<string, AsyncOperation>>();
		static readonly List<KeyValuePair<string, Action>> scenes = new List<KeyValuePair<string, Action>>();
		static List<MonoBehaviour> deferred;
		static bool inFrame;
		internal static int level;
		internal static string levelName = "";

		internal sealed class Routine { public MonoBehaviour owner; public IEnumerator root; public string method; public Stack<IEnumerator> stack = new Stack<IEnumerator>(); public object wait; public float until; public int frame; public bool done; }
		internal sealed class Call { public MonoBehaviour owner; public string method; public float due, rate; }

		public static void RegisterScene(string name, Action build) { scenes.RemoveAll(s => s.Key == name); scenes.Add(new KeyValuePair<string, Action>(name, build)); }
		public static void SetScreen(int width, int height) { Screen.w = width; Screen.h = height; }
		public static void SetPersistentDataPath(string path) { Directory.CreateDirectory(path); Application.dataDir = path; PlayerPrefs.loaded = null; }
		public static void Run(int frames) { for (int i = 0; i < frames; i++) Frame(); }
		// Time passes without frames, as on a device left alone: the clocks move on, and the next frame sees it; an invoke
		// that came due meanwhile is called once, then goes on at its rate from there.
		public static void Pass(float seconds)
		{
			Time.t += seconds * Time.timeScale; Time.unscaled += seconds; Time.fixedT = Time.t;
			foreach (Call c in invokes) c.due = Math.Max(c.due, Time.time);
		}

		public static void Frame()
		{
			inFrame = true;
			Input.NextFrame();
			try
			{
				Starts();
				for (; Time.fixedT <= Time.t && Time.fixedDeltaTime > 0; Time.fixedT += Time.fixedDeltaTime)
				{
					Time.inFixed = true; Each("FixedUpdate"); Time.inFixed = false;
					Resume(1);
				}
				Starts();
				Each("Update");
				Resume(0);
				foreach (Call c in invokes.ToArray())
				{
					if (!invokes.Contains(c) || c.due > Time.time) continue;
					if (c.rate < 0) invokes.Remove(c); else c.due += Math.Max(c.rate, 1e-4f);
					if (c.owner.dead) { invokes.Remove(c); continue; }
					var m = FindMethod(c.owner.GetType(), c.method, 0);
					if (m == null) Debug.LogError("Trying to Invoke method: " + c.owner.GetType().Name + "." + c.method + " couldn't be called.");
					else Run(c.owner, m, null);
				}
				Each("LateUpdate");
				Each("OnGUI");
				Resume(2);
				foreach (var d in destroys.ToArray()) if (d.Value <= Time.time) { destroys.Remove(d); if (d.Key) DestroyNow(d.Key); }
				while (loads.Count > 0)
				{
					var l = loads[0];
					if (l.Value != null && !l.Value.allowSceneActivation) { l.Value.prog = 0.9f; break; }
					loads.RemoveAt(0); Load(l.Key);
					if (l.Value != null) l.Value.done = true;
				}
				behaviours.RemoveAll(b => b.dead);
				routines.RemoveAll(r => r.done);
			}
			finally { inFrame = false; }
			// Each frame advances both clocks by the fixed timeStep, with game time also scaled by
			// timeScale, rather than by measured elapsed time as in Unity.
			Time.frame++; Time.unscaled += timeStep; Time.t += timeStep * Time.timeScale;
		}

		// A fresh engine, as in a new process: the old objects are gone, without their OnDisable and OnDestroy.
		public static void Reset()
		{
			foreach (GameObject g in objects) { g.dead = true; foreach (Component c in g.comps) c.dead = true; }
			objects.Clear(); behaviours.Clear(); routines.Clear(); invokes.Clear(); destroys.Clear(); loads.Clear();
			deferred = null; quit = false; level = 0; levelName = ""; Application.callbacks = null; Random.seed = 0; Input.Clear();
			Time.t = Time.unscaled = Time.fixedT = 0; Time.inFixed = false; Time.frame = 0; Time.timeScale = 1f;
		}

		public static void Quit() { quit = true; Broadcast("OnApplicationQuit", null); }
		public static void Pause(bool paused) { Broadcast("OnApplicationPause", paused); Broadcast("OnApplicationFocus", !paused); }
		static void Broadcast(string msg, object arg)
		{
			foreach (MonoBehaviour b in behaviours.ToArray())
				if (!b.dead && b.awoken) { var m = FindMethod(b.GetType(), msg, arg == null ? 0 : 1); if (m != null) Run(b, m, arg == null ? null : new[] { arg }); }
		}

		// Scenes
		internal static bool LoadLevel(string name, AsyncOperation op)
		{
			if (!scenes.Exists(s => s.Key == name))
			{
				Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
				return false;
			}
			if (op == null && !inFrame) Load(name); else loads.Add(new KeyValuePair<string, AsyncOperation>(name, op));
			return true;
		}
		static void Load(string name)
		{
			foreach (GameObject g in objects.ToArray()) if (g.tr.par == null && !g.keep) DestroyNow(g);
			int i = scenes.FindIndex(s => s.Key == name);
			level = i; levelName = name;
			var prev = deferred; deferred = new List<MonoBehaviour>();
			try { scenes[i].Value(); }
			finally
			{
				var list = deferred; deferred = prev;
				foreach (MonoBehaviour m in list) if (!m.dead && m.go.activeInHierarchy) Wake(m);
			}
		}

		// Lifetime
		internal static void Added(Component c)
		{
			if (!(c is MonoBehaviour m) || c.go.asset) return;
			behaviours.Add(m);
			if (!c.go.activeInHierarchy) return;
			if (deferred != null) deferred.Add(m); else Wake(m);
		}
		static void Wake(MonoBehaviour m)
		{
			if (m.awoken) return;
			m.awoken = true;
			Message(m, "Awake");
			if (m.on && !m.dead && m.go.activeInHierarchy) Toggle(m, true);
		}
		internal static void Toggle(MonoBehaviour m, bool on)
		{
			if (on) { Message(m, "OnEnable"); if (!m.started) m.startQueued = true; }
			else Message(m, "OnDisable");
		}
		internal static void Activation(GameObject g, bool on)
		{
			var list = new List<MonoBehaviour>();
			Collect(g.tr, list);
			foreach (MonoBehaviour m in list)
			{
				if (m.dead) continue;
				if (on) { if (deferred != null && !m.awoken) deferred.Add(m); else if (!m.awoken) Wake(m); else if (m.on) Toggle(m, true); }
				else { if (m.awoken && m.on) Toggle(m, false); routines.ForEach(r => { if (r.owner == m) r.done = true; }); }
			}
		}
		static void Collect(Transform t, List<MonoBehaviour> list)
		{
			foreach (Component c in t.go.comps) if (c is MonoBehaviour m) list.Add(m);
			foreach (Transform k in t.kids) if (k.go.self) Collect(k, list);
		}
		internal static void QueueDestroy(Object o, float t) { destroys.Add(new KeyValuePair<Object, float>(o, Time.time + t)); }
		internal static void DestroyNow(Object o)
		{
			if (o.dead) return;
			if (o is GameObject g)
			{
				var all = g.tr.AllBelow();
				var live = all.ConvertAll(t => t.go.activeInHierarchy);
				for (int i = 0; i < all.Count; i++)
					foreach (Component c in all[i].go.comps.ToArray()) if (c is MonoBehaviour m && m.awoken && m.on && live[i]) Toggle(m, false);
				foreach (Transform t in all)
					foreach (Component c in t.go.comps.ToArray()) if (c is MonoBehaviour m && m.awoken) Message(m, "OnDestroy");
				if (g.tr.par != null) { g.tr.par.kids.Remove(g.tr); g.tr.par = null; }
				foreach (Transform t in all) { t.go.dead = true; objects.Remove(t.go); foreach (Component c in t.go.comps) Gone(c); }
			}
			else if (o is Transform) Debug.LogError("Destroying the transform component is not permitted.");
			else if (o is Component c)
			{
				if (c is MonoBehaviour m && m.awoken) { if (m.on && m.go.activeInHierarchy) Toggle(m, false); Message(m, "OnDestroy"); }
				c.go.comps.Remove(c); Gone(c);
			}
			else o.dead = true;
		}
		static void Gone(Component c)
		{
			c.dead = true;
			if (!(c is MonoBehaviour m)) return;
			behaviours.Remove(m);
			routines.ForEach(r => { if (r.owner == m) r.done = true; });
			invokes.RemoveAll(x => x.owner == m);
		}
		internal static List<Object> FindAll(Type type, bool first)
		{
			var l = new List<Object>();
			foreach (GameObject g in objects)
			{
				if (!g.activeInHierarchy) continue;
				if (type.IsInstanceOfType(g)) l.Add(g);
				else foreach (Component c in g.comps) if (type.IsInstanceOfType(c) && !c.dead) l.Add(c);
				if (first && l.Count > 0) break;
			}
			return l;
		}

		// Messages
		static readonly Dictionary<(Type, string, int, Type), MethodInfo> methods = new Dictionary<(Type, string, int, Type), MethodInfo>();
		// argc: 0 = no parameter; 1 = one parameter, else none; -1 = none, else one. With the argument's type, a method
		// of one parameter takes it only where that parameter can hold it.
		internal static MethodInfo FindMethod(Type type, string name, int argc, Type arg = null)
		{
			var key = (type, name, argc, arg);
			if (methods.TryGetValue(key, out var found)) return found;
			MethodInfo zero = null, one = null;
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (m.Name != name || m.IsGenericMethodDefinition) continue;
					ParameterInfo[] ps = m.GetParameters();
					if (ps.Length == 0 && zero == null) zero = m;
					else if (ps.Length == 1 && one == null && (arg == null || ps[0].ParameterType.IsAssignableFrom(arg))) one = m;
				}
			return methods[key] = argc == 0 ? zero : argc == 1 ? one ?? zero : zero ?? one;
		}
		static void Message(MonoBehaviour b, string name) { var m = FindMethod(b.GetType(), name, 0); if (m != null) Run(b, m, null); }
		static void Run(MonoBehaviour b, MethodInfo m, object[] args)
		{
			try
			{
				object r = m.Invoke(b, args);
				if (r is IEnumerator e && !b.dead) StartRoutine(b, e, m.Name);
			}
			catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException); }
			catch (ArgumentException ex) { Debug.LogError("Failed to call function " + m.Name + " of class " + b.GetType().Name + ": " + ex.Message); }
		}
		internal static bool Send(GameObject g, string name, object value)
		{
			bool any = false;
			if (!g.activeInHierarchy) return false;
			foreach (Component c in g.comps.ToArray())
			{
				if (!(c is MonoBehaviour b) || c.dead) continue;
				var m = FindMethod(b.GetType(), name, value == null ? -1 : 1, value?.GetType());
				if (m == null) continue;
				any = true;
				var ps = m.GetParameters();
				object arg = value == null && ps.Length == 1 && ps[0].ParameterType.IsValueType ? Activator.CreateInstance(ps[0].ParameterType) : value;
				Run(b, m, ps.Length == 0 ? null : new[] { arg });
			}
			return any;
		}
		static void Each(string name)
		{
			foreach (MonoBehaviour b in behaviours.ToArray())
				if (b.started && b.on && !b.dead && b.go.activeInHierarchy) Message(b, name);
		}
		static void Starts()
		{
			foreach (MonoBehaviour b in behaviours.ToArray())
				if (b.startQueued && !b.started && b.on && !b.dead && b.go.activeInHierarchy) { b.started = true; b.startQueued = false; Message(b, "Start"); }
		}

		// Coroutines
		internal static Coroutine StartRoutine(MonoBehaviour owner, IEnumerator e, string method)
		{
			if (e == null) return null;
			if (!owner.go.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			var r = new Routine { owner = owner, root = e, method = method };
			r.stack.Push(e); routines.Add(r); Step(r);
			return new Coroutine { r = r };
		}
		static void Step(Routine r)
		{
			while (!r.done)
			{
				IEnumerator top = r.stack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception ex) { Debug.LogException(ex); r.done = true; return; }
				if (r.done) return;
				if (!more) { r.stack.Pop(); if (r.stack.Count == 0) r.done = true; continue; }
				object cur = top.Current;
				if (cur is IEnumerator sub) { r.stack.Push(sub); continue; }
				r.wait = cur; r.frame = Time.frame;
				if (cur is WaitForSeconds w) r.until = Time.time + w.s;
				return;
			}
		}
		static void Resume(int phase)
		{
			foreach (Routine r in routines.ToArray())
			{
				if (r.done) continue;
				if (r.owner.dead) { r.done = true; continue; }
				object w = r.wait;
				bool ready;
				if (w is WaitForFixedUpdate) ready = phase == 1;
				else if (w is WaitForEndOfFrame) ready = phase == 2;
				else if (phase != 0 || r.frame == Time.frame) ready = false;
				else if (w is WaitForSeconds) ready = Time.time >= r.until;
				else if (w is Coroutine c) ready = c.r.done;
				else if (w is AsyncOperation a) ready = a.isDone;
				else ready = true;
				if (ready) Step(r);
			}
		}

		// Instantiate
		internal static Object Clone(Object original, Vector3? pos, Quaternion? rot)
		{
			if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
			if (!(original is GameObject) && !(original is Component)) { Object o = original.Copy(); o.dead = false; o.name = original.name + "(Clone)"; return o; }
			GameObject src = original as GameObject ?? ((Component)original).go;
			var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			var prev = deferred; deferred = new List<MonoBehaviour>();
			GameObject copy;
			try
			{
				copy = CopyTree(src, null, map);
				copy.name = src.name + "(Clone)";
				if (pos.HasValue) copy.tr.position = pos.Value;
				if (rot.HasValue) copy.tr.rotation = rot.Value;
				foreach (var kv in map)
					if (kv.Key is Component from && !(from is Transform))
						foreach (FieldInfo f in Fields(from.GetType())) f.SetValue(kv.Value, Remap(f.GetValue(from), map));
				foreach (Transform t in copy.tr.AllBelow()) foreach (Component c in t.go.comps) if (c is MonoBehaviour m) behaviours.Add(m);
				foreach (var kv in map) if (kv.Value is Component c && c.go.placeholder) Resources.Wire(c, (Component)kv.Key);
			}
			finally
			{
				var list = new List<MonoBehaviour>(deferred);
				foreach (var kv in map) if (kv.Value is MonoBehaviour m) list.Add(m);
				deferred = prev;
				foreach (MonoBehaviour m in list) if (m.go.activeInHierarchy) { if (deferred != null) deferred.Add(m); else Wake(m); }
			}
			return (Object)map[original];
		}
		static GameObject CopyTree(GameObject src, Transform parent, Dictionary<object, object> map)
		{
			var g = new GameObject(src.name, false) { tag = src.tag, layer = src.layer, self = src.self, placeholder = src.placeholder };
			map[src] = g; map[src.tr] = g.tr;
			g.tr.CopyLocal(src.tr);
			if (parent != null) { g.tr.par = parent; parent.kids.Add(g.tr); }
			foreach (Component c in src.comps)
			{
				if (c is Transform) continue;
				Component n;
				try { n = (Component)Activator.CreateInstance(c.GetType(), true); }
				catch (MissingMethodException) { n = (Component)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(c.GetType()); }
				n.go = g; g.comps.Add(n); map[c] = n;
				if (c is Behaviour b) ((Behaviour)n).on = b.on;
			}
			foreach (Transform k in src.tr.kids) CopyTree(k.go, g.tr, map);
			return g;
		}
		// The fields that Unity serializes, which a copy takes over: public or [SerializeField] ones of a type it serializes;
		// the others keep the new instance's own initial values.
		static readonly Dictionary<Type, List<FieldInfo>> fields = new Dictionary<Type, List<FieldInfo>>();
		internal static List<FieldInfo> Fields(Type type)
		{
			if (fields.TryGetValue(type, out var l)) return l;
			l = new List<FieldInfo>();
			for (Type t = type; t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsNotSerialized && !f.IsInitOnly && Serializable(f.FieldType, true)) l.Add(f);
			return fields[type] = l;
		}
		// Plain values, engine objects and structs, the game's own [Serializable] types, and a one-dimensional array or list of these.
		static bool Serializable(Type t, bool collection)
		{
			Type e = Resources.Element(t);
			if (e != null) return collection && (!t.IsArray || t.GetArrayRank() == 1) && Serializable(e, false);
			return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || t.Assembly == typeof(Object).Assembly
				&& !t.IsGenericType && !typeof(Delegate).IsAssignableFrom(t) && (t.IsSerializable || t.IsValueType && t.Namespace == "UnityEngine");
		}
		static object Remap(object v, Dictionary<object, object> map)
		{
			if (v is Object) return map.TryGetValue(v, out var n) ? n : v;
			if (v is Array a && a.Rank == 1)
			{
				var c = (Array)a.Clone();
				if (!a.GetType().GetElementType().IsValueType) for (int i = 0; i < c.Length; i++) c.SetValue(Remap(a.GetValue(i), map), i);
				return c;
			}
			if (v is IList list && v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>))
			{
				var c = (IList)Activator.CreateInstance(v.GetType());
				foreach (object x in list) c.Add(Remap(x, map));
				return c;
			}
			return v;
		}
	}
}

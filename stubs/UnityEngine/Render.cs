// Stand-in for Unity's rendering, animation, audio and physics components: nothing drawn, state kept, camera maths real.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Texture : Object
	{
		public int width { get; set; }
		public int height { get; set; }
	}
	public class Texture2D : Texture { }
	public class Shader : Object
	{
		/// <summary>
		/// Any name gives a new shader here; Unity's Shader.Find returns null for a shader it
		/// cannot find.
		/// </summary>
		public static Shader Find(string name) { return new Shader { name = name }; }
	}
	public class Material : Object
	{
		readonly Dictionary<string, object> props = new Dictionary<string, object>();
		public Material() { }
		public Material(Shader shader) { this.shader = shader; }
		public Material(Material source) { shader = source.shader; name = source.name; foreach (var kv in source.props) props[kv.Key] = kv.Value; }
		internal override Object Copy() { return new Material(this); }
		public Shader shader { get; set; }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { props["_MainTex"] = value; } }
		public Color color { get { return props.TryGetValue("_Color", out object c) ? (Color)c : Color.white; } set { props["_Color"] = value; } }
		public bool HasProperty(string name) { return name == "_MainTex" || name == "_Color" || props.ContainsKey(name); }
		public Texture GetTexture(string name) { return props.TryGetValue(name, out object t) ? t as Texture : null; }
		public void SetColor(string name, Color c) { props[name] = c; }
		public void SetTextureScale(string name, Vector2 scale) { props[name + "_ST"] = scale; }
	}
	public class Sprite : Object
	{
		public Texture2D texture { get; set; }
		public Rect textureRect { get; set; }
	}
	public class Mesh : Object
	{
		/// <summary>
		/// The arrays are plain fields, so reading one gives the mesh's own array, while Unity's
		/// properties return copies.
		/// </summary>
		public Vector3[] vertices = new Vector3[0], normals = new Vector3[0];
		public Vector4[] tangents = new Vector4[0];
		public Vector2[] uv = new Vector2[0];
		public int[] triangles = new int[0];
		public Color[] colors = new Color[0];
		public Color32[] colors32 = new Color32[0];
		public Bounds bounds;
		public void Clear() { vertices = new Vector3[0]; normals = new Vector3[0]; tangents = new Vector4[0]; uv = new Vector2[0]; triangles = new int[0]; colors = new Color[0]; colors32 = new Color32[0]; }
		public void MarkDynamic() { }
		public void Optimize() { }
		/// <summary>
		/// Every normal is set to (0, 0, -1) whatever the triangles are, while Unity computes them
		/// from the triangles.
		/// </summary>
		public void RecalculateNormals() { normals = new Vector3[vertices.Length]; for (int i = 0; i < normals.Length; i++) normals[i] = new Vector3(0, 0, -1); }
	}
	public class MeshFilter : Component
	{
		Mesh m;
		public Mesh mesh { get { return m ?? (m = new Mesh()); } set { m = value; } }
	}
	public class Font : Object
	{
		public void RequestCharactersInTexture(string characters, int size, FontStyle style) { }
	}
	public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

	public class Renderer : Component
	{
		[SerializeField] Material mat;   // serialized, as Unity keeps a renderer's materials: blank art gets a blank one
		bool own;
		public bool enabled = true;
		public Material sharedMaterial { get { return mat; } set { mat = value; own = false; } }
		public Material material { get { if (!own) { mat = mat != null ? new Material(mat) { name = mat.name + " (Instance)" } : new Material(); own = true; } return mat; } set { mat = value; own = true; } }
		/// <summary>
		/// This is a box at the transform's position, sized by its lossy scale, rather than the
		/// world bounds of a drawn mesh as in Unity.
		/// </summary>
		public Bounds bounds { get { return new Bounds(transform.position, transform.lossyScale); } }
	}
	public class MeshRenderer : Renderer { }
	public class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }
	}
	public class TextMesh : Component { public string text = ""; }
	public class GUIElement : Behaviour { }
	public class GUIText : GUIElement { public string text = ""; }

	public class Collider : Component { public bool enabled = true; }
	public class BoxCollider : Collider
	{
		public Vector3 center, size = Vector3.one;
	}

	public class ParticleSystem : Component
	{
		public void Play() { }
		public void Stop() { }
		public void Emit(int count) { }
	}

	public class Camera : Behaviour
	{
		public float orthographicSize = 5f, depth;
		public Rect rect = new Rect(0, 0, 1, 1);
		public static Camera main
		{
			get { foreach (Object o in Engine.FindAll(typeof(Camera), false)) { var c = (Camera)o; if (c.enabled && c.go.tag == "MainCamera") return c; } return null; }
		}
		public Rect pixelRect { get { return new Rect(rect.x * Screen.width, rect.y * Screen.height, rect.width * Screen.width, rect.height * Screen.height); } }
		public float aspect { get { Rect p = pixelRect; return p.height > 0 ? p.width / p.height : 1f; } }
		/// <summary>
		/// The projection here is always orthographic, with no perspective mode such as Unity
		/// cameras have.
		/// </summary>
		public Vector3 ViewportToWorldPoint(Vector3 v)
		{
			var local = new Vector3((v.x * 2 - 1) * orthographicSize * aspect, (v.y * 2 - 1) * orthographicSize, v.z);
			return transform.position + transform.rotation * local;
		}
		public Vector3 WorldToViewportPoint(Vector3 w)
		{
			Vector3 l = Quaternion.Inverse(transform.rotation) * (w - transform.position);
			return new Vector3(l.x / (orthographicSize * aspect) * 0.5f + 0.5f, l.y / orthographicSize * 0.5f + 0.5f, l.z);
		}
		public Vector3 ScreenToWorldPoint(Vector3 s) { Rect p = pixelRect; return ViewportToWorldPoint(new Vector3((s.x - p.x) / p.width, (s.y - p.y) / p.height, s.z)); }
		public Vector3 WorldToScreenPoint(Vector3 w) { Rect p = pixelRect; Vector3 v = WorldToViewportPoint(w); return new Vector3(p.x + v.x * p.width, p.y + v.y * p.height, v.z); }
	}

	public class Motion : Object { }
	public class AnimationClip : Motion { public float length; }
	public class TrackedReference { }
	public class AnimationState : TrackedReference
	{
		public string name;
		public AnimationClip clip;
		public bool enabled;
		float baseTime, since, rate = 1f;
		// While it plays, the time runs at its speed from where it was last set, within the clip.
		public float time { get { return enabled ? Mathf.Clamp(baseTime + rate * (Time.time - since), 0f, length) : baseTime; } set { baseTime = value; since = Time.time; } }
		public float speed { get { return rate; } set { time = time; rate = value; } }
		public float length { get { return clip != null ? clip.length : 0f; } }
	}
	public enum PlayMode { StopSameLayer = 0, StopAll = 4 }
	public class Animation : Behaviour, IEnumerable
	{
		readonly List<AnimationState> states = new List<AnimationState>();
		public AnimationClip clip;
		public AnimationState this[string name]
		{
			get
			{
				// An unknown name adds a new state with a zero-length clip, while Unity's indexer
				// gives null.
				AnimationState s = states.Find(x => x.name == name);
				if (s == null) states.Add(s = new AnimationState { name = name, clip = new AnimationClip { name = name } });
				return s;
			}
		}
		public bool isPlaying { get { return states.Exists(s => s.enabled); } }
		public AnimationClip GetClip(string name) { AnimationState s = states.Find(x => x.name == name); return s != null ? s.clip : null; }
		public bool Play() { return Play(clip != null ? clip.name : ""); }
		public bool Play(string name) { return Play(name, PlayMode.StopSameLayer); }
		// Plays from the state's time (set it before, as to play backwards from the end); the others stop.
		public bool Play(string name, PlayMode mode) { AnimationState st = this[name]; foreach (AnimationState s in states) if (s != st) { s.enabled = false; s.time = 0; } st.time = st.time; st.enabled = true; return true; }
		public void Stop() { foreach (AnimationState s in states) { s.enabled = false; s.time = 0; } }
		public void Stop(string name) { AnimationState s = this[name]; s.enabled = false; s.time = 0; }
		public IEnumerator GetEnumerator() { return states.ToArray().GetEnumerator(); }
	}
	public struct Keyframe { public float time, value; public Keyframe(float time, float value) { this.time = time; this.value = value; } }
	public class AnimationCurve
	{
		public Keyframe[] keys;
		public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }
		public float Evaluate(float t)
		{
			if (keys == null || keys.Length == 0) return 0f;
			if (t <= keys[0].time) return keys[0].value;
			for (int i = 1; i < keys.Length; i++)
				if (t <= keys[i].time) { Keyframe a = keys[i - 1], b = keys[i]; return Mathf.Lerp(a.value, b.value, (t - a.time) / (b.time - a.time)); }
			return keys[keys.Length - 1].value;
		}
	}

	public class AudioListener : Behaviour { public static float volume { get; set; } = 1f; }
}

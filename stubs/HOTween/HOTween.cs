// Stand-in for HOTween: To() tweens named fields or properties of a target to end values over time in the engine's frames, then calls OnComplete.
using System;
using System.Collections.Generic;
using System.Reflection;
using Holoville.HOTween.Plugins;
using UnityEngine;

namespace Holoville.HOTween
{
	public class TweenParms
	{
		internal readonly List<PlugProp> props = new List<PlugProp>();
		internal Action onComplete;

		public TweenParms Prop(string propName, object endVal) { props.Add(new PlugProp(propName, endVal)); return this; }
		public TweenParms OnComplete(Action function) { onComplete = function; return this; }
	}

	// Eased out (quadratic), as HOTween does by default; the running tweens are stepped from this object's Update.
	public class HOTween : MonoBehaviour
	{
		class Tween { internal object target; internal float duration, elapsed; internal TweenParms parms; }
		static readonly List<Tween> tweens = new List<Tween>();
		static HOTween driver;

		public static void To(object target, float duration, TweenParms parms)
		{
			if (driver == null)
			{
				GameObject g = new GameObject("HOTween");
				DontDestroyOnLoad(g);
				driver = g.AddComponent<HOTween>();
			}
			foreach (PlugProp p in parms.props) p.Init(target);
			tweens.Add(new Tween { target = target, duration = duration, parms = parms });
		}

		void Update()
		{
			foreach (Tween t in tweens.ToArray())
			{
				if (t.target is UnityEngine.Object o && !o) { tweens.Remove(t); continue; }
				t.elapsed += Time.deltaTime;
				float r = t.duration > 0f ? Mathf.Clamp01(t.elapsed / t.duration) : 1f;
				foreach (PlugProp p in t.parms.props) p.Apply(t.target, 1 - (1 - r) * (1 - r));
				if (r < 1f) continue;
				tweens.Remove(t);
				if (t.parms.onComplete != null) t.parms.onComplete();
			}
		}
	}
}

namespace Holoville.HOTween.Plugins
{
	// One tweened field or property: its start value is read when the tween starts.
	internal class PlugProp
	{
		readonly string name;
		readonly object end;
		object start;
		PropertyInfo prop;
		FieldInfo field;

		internal PlugProp(string name, object end) { this.name = name; this.end = end; }

		internal void Init(object target)
		{
			Type t = target.GetType();
			prop = t.GetProperty(name, BindingFlags.Instance | BindingFlags.Public);
			if (prop == null) field = t.GetField(name, BindingFlags.Instance | BindingFlags.Public);
			start = prop != null ? prop.GetValue(target) : field.GetValue(target);
		}

		internal void Apply(object target, float f)
		{
			object v = end;
			if (start is float a) v = a + (Convert.ToSingle(end) - a) * f;
			else if (start is Vector3 b) v = b + ((Vector3)end - b) * f;
			else if (start is Color c) v = Color.Lerp(c, (Color)end, f);
			if (prop != null) prop.SetValue(target, v); else field.SetValue(target, v);
		}
	}
}

// Stand-in for LeanTween: move, scale, alpha and value tweens run over their time in the engine's frames, eased, with ping-pong repeats and completion callbacks.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds only these eases and pingPong, unlike LeanTween, whose enum has many more values, such as
/// easeInQuad, clamp and once.
/// </summary>
public enum LeanTweenType { linear, easeOutQuad, easeInOutQuad, easeOutCubic, easeInOutQuart, easeInQuint, easeOutBack, pingPong }

public class LTDescr
{
	internal enum Kind { Move, MoveLocal, MoveX, Scale, Alpha, Value }
	internal GameObject go;
	internal Kind kind;
	internal Vector3 from, to;
	internal bool hasFrom;
	internal float time, passed, delay;
	internal LeanTweenType ease = LeanTweenType.linear;
	internal bool pingPong;
	internal int legs = 1;
	internal Action onComplete;
	internal Action<float> onUpdateValue;
	internal Action<float, object> onUpdate;
	internal string onCompleteMethod;
	internal GameObject onCompleteTarget;
	internal object onCompleteParam;

	public LTDescr setEase(LeanTweenType easeType) { ease = easeType; return this; }
	public LTDescr setDelay(float d) { delay = d; return this; }
	public LTDescr setOnComplete(Action a) { onComplete = a; return this; }
	public LTDescr setOnUpdate(Action<float, object> a) { onUpdate = a; return this; }
	// Ping-pong runs forever unless a repeat count (one per leg) is given.
	public LTDescr setLoopPingPong() { pingPong = true; legs = -1; return this; }
	public LTDescr setRepeat(int repeat) { legs = repeat; return this; }

	float Eased(float t)
	{
		switch (ease)
		{
			case LeanTweenType.easeOutQuad: return 1 - (1 - t) * (1 - t);
			case LeanTweenType.easeInOutQuad: return t < 0.5f ? 2 * t * t : 1 - Mathf.Pow(2 - 2 * t, 2) / 2;
			case LeanTweenType.easeOutCubic: return 1 - Mathf.Pow(1 - t, 3);
			case LeanTweenType.easeInOutQuart: return t < 0.5f ? 8 * Mathf.Pow(t, 4) : 1 - Mathf.Pow(2 - 2 * t, 4) / 2;
			case LeanTweenType.easeInQuint: return Mathf.Pow(t, 5);
			case LeanTweenType.easeOutBack: return 1 + 2.70158f * Mathf.Pow(t - 1, 3) + 1.70158f * Mathf.Pow(t - 1, 2);
			default: return t;
		}
	}

	Vector3 Current
	{
		get
		{
			Transform t = go.transform;
			switch (kind)
			{
				case Kind.Move: case Kind.MoveX: return t.position;
				case Kind.MoveLocal: return t.localPosition;
				case Kind.Scale: return t.localScale;
				default: Renderer r = go.GetComponent<Renderer>(); return new Vector3(r != null ? r.material.color.a : 1f, 0, 0);
			}
		}
	}

	void Apply(Vector3 v, float ratio)
	{
		Transform t = go.transform;
		switch (kind)
		{
			case Kind.Move: t.position = v; break;
			case Kind.MoveX: t.position = new Vector3(v.x, t.position.y, t.position.z); break;
			case Kind.MoveLocal: t.localPosition = v; break;
			case Kind.Scale: t.localScale = v; break;
			case Kind.Value: onUpdateValue(v.x); break;
			case Kind.Alpha:
				Renderer r = go.GetComponent<Renderer>();
				if (r != null) { Color c = r.material.color; c.a = v.x; r.material.color = c; }
				break;
		}
		if (onUpdate != null) onUpdate(ratio, null);
	}

	// Advances by dt; true once the last leg has ended.
	internal bool Step(float dt)
	{
		if (delay > 0f && (delay -= dt) > 0f) return false;
		if (!hasFrom) { from = Current; hasFrom = true; }
		passed += dt;
		float r = time > 0f ? Mathf.Clamp01(passed / time) : 1f;
		float e = Eased(r);
		Apply(from + (to - from) * e, e);
		if (r < 1f) return false;
		if (legs > 0 && --legs == 0) return true;
		if (pingPong) { Vector3 f = from; from = to; to = f; }
		passed = 0f;
		return false;
	}

	internal void Complete()
	{
		if (onComplete != null) onComplete();
		if (!string.IsNullOrEmpty(onCompleteMethod)) (onCompleteTarget != null ? onCompleteTarget : go).SendMessage(onCompleteMethod, onCompleteParam, SendMessageOptions.DontRequireReceiver);
	}
}

// Keeps the running tweens and steps them from its own object's Update.
public class LeanTween : MonoBehaviour
{
	static readonly List<LTDescr> tweens = new List<LTDescr>();
	static LeanTween driver;

	void Update()
	{
		foreach (LTDescr d in tweens.ToArray())
		{
			if (!tweens.Contains(d)) continue;
			if (d.go == null) { tweens.Remove(d); continue; }
			if (!d.Step(Time.deltaTime)) continue;
			tweens.Remove(d);
			d.Complete();
		}
	}

	static LTDescr Add(GameObject go, LTDescr.Kind kind, Vector3 to, float time, Hashtable optional)
	{
		if (driver == null)
		{
			GameObject g = new GameObject("~LeanTween");
			DontDestroyOnLoad(g);
			driver = g.AddComponent<LeanTween>();
		}
		LTDescr d = new LTDescr { go = go, kind = kind, to = to, time = time };
		if (optional != null)
		{
			if (optional["ease"] is LeanTweenType e) d.ease = e;
			if (optional["loopType"] is LeanTweenType l && l == LeanTweenType.pingPong) d.setLoopPingPong();
			if (optional["repeat"] is int n) d.legs = n;
			d.onComplete = optional["onComplete"] as Action;
			d.onCompleteMethod = optional["onComplete"] as string;
			d.onCompleteTarget = optional["onCompleteTarget"] as GameObject;
			d.onCompleteParam = optional["onCompleteParam"];
		}
		tweens.Add(d);
		return d;
	}

	public static LTDescr move(GameObject go, Vector3 to, float time) { return Add(go, LTDescr.Kind.Move, to, time, null); }
	public static LTDescr move(GameObject go, Vector3 to, float time, Hashtable optional) { return Add(go, LTDescr.Kind.Move, to, time, optional); }
	public static LTDescr moveLocal(GameObject go, Vector3 to, float time) { return Add(go, LTDescr.Kind.MoveLocal, to, time, null); }
	public static LTDescr moveLocal(GameObject go, Vector3 to, float time, Hashtable optional) { return Add(go, LTDescr.Kind.MoveLocal, to, time, optional); }
	public static LTDescr moveX(GameObject go, float to, float time) { return Add(go, LTDescr.Kind.MoveX, new Vector3(to, 0, 0), time, null); }
	public static LTDescr moveX(GameObject go, float to, float time, Hashtable optional) { return Add(go, LTDescr.Kind.MoveX, new Vector3(to, 0, 0), time, optional); }
	public static LTDescr scale(GameObject go, Vector3 to, float time) { return Add(go, LTDescr.Kind.Scale, to, time, null); }
	public static LTDescr scale(GameObject go, Vector3 to, float time, Hashtable optional) { return Add(go, LTDescr.Kind.Scale, to, time, optional); }
	public static LTDescr alpha(GameObject go, float to, float time) { return Add(go, LTDescr.Kind.Alpha, new Vector3(to, 0, 0), time, null); }
	public static LTDescr alpha(GameObject go, float to, float time, Hashtable optional) { return Add(go, LTDescr.Kind.Alpha, new Vector3(to, 0, 0), time, optional); }
	public static LTDescr value(GameObject go, Action<float> callOnUpdate, float from, float to, float time) { return value(go, callOnUpdate, from, to, time, null); }

	public static LTDescr value(GameObject go, Action<float> callOnUpdate, float from, float to, float time, Hashtable optional)
	{
		LTDescr d = Add(go, LTDescr.Kind.Value, new Vector3(to, 0, 0), time, optional);
		d.from = new Vector3(from, 0, 0);
		d.hasFrom = true;
		d.onUpdateValue = callOnUpdate;
		return d;
	}

	public static bool isTweening(GameObject go) { return tweens.Exists(d => ReferenceEquals(d.go, go)); }
	public static void cancel(GameObject go) { tweens.RemoveAll(d => ReferenceEquals(d.go, go)); }
}

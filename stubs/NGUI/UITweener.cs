// Stand-in for NGUI's tweens (UITweener, TweenAlpha, TweenColor, TweenScale), UIPlayTween and EventDelegate: tweens run over their duration in the engine's frames, then call back.
using System.Collections.Generic;
using UnityEngine;

public class EventDelegate
{
	public delegate void Callback();
	readonly Callback mCall;

	EventDelegate(Callback call) { mCall = call; }

	public static void Add(List<EventDelegate> list, Callback call)
	{
		foreach (EventDelegate d in list) if (d.mCall == call) return;
		list.Add(new EventDelegate(call));
	}

	public static void Set(List<EventDelegate> list, Callback call) { list.Clear(); list.Add(new EventDelegate(call)); }
	internal static void Execute(List<EventDelegate> list) { foreach (EventDelegate d in list.ToArray()) d.mCall(); }
}

// Linear from start to end over duration seconds of game time; at the end it disables itself, runs onFinished and sends callWhenFinished to eventReceiver.
public class UITweener : MonoBehaviour
{
	public float duration = 1f;
	public List<EventDelegate> onFinished = new List<EventDelegate>();
	public GameObject eventReceiver;
	public string callWhenFinished;
	float mFactor;
	bool mForward = true;

	void Update()
	{
		float step = duration > 0f ? Time.deltaTime / duration : 1f;
		mFactor = Mathf.Clamp01(mFactor + (mForward ? step : -step));
		OnUpdate(mFactor);
		if (mForward ? mFactor < 1f : mFactor > 0f) return;
		enabled = false;
		EventDelegate.Execute(onFinished);
		if (eventReceiver != null && !string.IsNullOrEmpty(callWhenFinished)) eventReceiver.SendMessage(callWhenFinished, this, SendMessageOptions.DontRequireReceiver);
	}

	protected virtual void OnUpdate(float factor) { }

	public void Play(bool forward) { mForward = forward; enabled = true; }
	public void Reset() { mFactor = mForward ? 0f : 1f; OnUpdate(mFactor); }

	// A zero duration shows the end value at once; the callbacks follow on the next frame.
	protected static T Begin<T>(GameObject go, float duration) where T : UITweener
	{
		T t = go.GetComponent<T>() ?? go.AddComponent<T>();
		t.duration = duration;
		t.mFactor = 0f;
		t.mForward = true;
		t.enabled = true;
		return t;
	}

	protected void Started() { if (duration <= 0f) OnUpdate(1f); }
}

public class TweenAlpha : UITweener
{
	public float from = 1f, to = 1f;
	float mAlpha = 1f;

	// The widget's alpha, else the panel's, else the tween's own.
	float value
	{
		get { UIWidget w = NGUITools.Find<UIWidget>(gameObject); UIPanel p = NGUITools.Find<UIPanel>(gameObject); return w != null ? w.alpha : p != null ? p.alpha : mAlpha; }
		set { UIWidget w = NGUITools.Find<UIWidget>(gameObject); UIPanel p = NGUITools.Find<UIPanel>(gameObject); if (w != null) w.alpha = value; else if (p != null) p.alpha = value; else mAlpha = value; }
	}

	protected override void OnUpdate(float factor) { value = Mathf.Lerp(from, to, factor); }

	public static TweenAlpha Begin(GameObject go, float duration, float alpha)
	{
		TweenAlpha t = Begin<TweenAlpha>(go, duration);
		t.from = t.value;
		t.to = alpha;
		t.Started();
		return t;
	}
}

public class TweenColor : UITweener
{
	public Color from = Color.white, to = Color.white;
	Color mColor = Color.white;

	Color value
	{
		get { UIWidget w = NGUITools.Find<UIWidget>(gameObject); return w != null ? w.color : mColor; }
		set { UIWidget w = NGUITools.Find<UIWidget>(gameObject); if (w != null) w.color = value; else mColor = value; }
	}

	protected override void OnUpdate(float factor) { value = Color.Lerp(from, to, factor); }

	public static TweenColor Begin(GameObject go, float duration, Color color)
	{
		TweenColor t = Begin<TweenColor>(go, duration);
		t.from = t.value;
		t.to = color;
		t.Started();
		return t;
	}
}

public class TweenScale : UITweener
{
	public Vector3 from = Vector3.one, to = Vector3.one;
	protected override void OnUpdate(float factor) { transform.localScale = Vector3.Lerp(from, to, factor); }
}

// Plays the tweens on its own object and runs onFinished once all have ended (at once when there are none).
public class UIPlayTween : MonoBehaviour
{
	public List<EventDelegate> onFinished = new List<EventDelegate>();
	int mActive;

	public void Play(bool forward)
	{
		UITweener[] tweens = GetComponents<UITweener>();
		mActive = tweens.Length;
		if (mActive == 0) EventDelegate.Execute(onFinished);
		foreach (UITweener t in tweens)
		{
			EventDelegate.Add(t.onFinished, OnTweenFinished);
			t.Play(forward);
		}
	}

	void OnTweenFinished() { if (--mActive == 0) EventDelegate.Execute(onFinished); }
}

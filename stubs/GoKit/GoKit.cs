// Stand-in for GoKit's Transform tween extensions: the position moves to its end value over the duration, through the engine's Update.
using UnityEngine;

public static class GoKitTweenExtensions
{
	/// <summary>
	/// Returns nothing in this stub, unlike GoKit, whose extension methods return the GoTween they
	/// start.
	/// </summary>
	public static void localPositionTo(this Transform self, float duration, Vector3 endValue, bool isRelative = false)
	{
		GoPositionTween.Start(self, duration, isRelative ? self.localPosition + endValue : endValue, true);
	}

	public static void positionTo(this Transform self, float duration, Vector3 endValue, bool isRelative = false)
	{
		GoPositionTween.Start(self, duration, isRelative ? self.position + endValue : endValue, false);
	}
}

public class GoPositionTween : MonoBehaviour
{
	Vector3 from, to;
	float duration, elapsed;
	bool local;

	internal static void Start(Transform t, float duration, Vector3 to, bool local)
	{
		GoPositionTween tween = t.gameObject.AddComponent<GoPositionTween>();
		tween.from = local ? t.localPosition : t.position;
		tween.to = to;
		tween.duration = duration;
		tween.local = local;
	}

	void Update()
	{
		elapsed += Time.deltaTime;
		Vector3 p = Vector3.Lerp(from, to, duration > 0f ? elapsed / duration : 1f);
		if (local) transform.localPosition = p; else transform.position = p;
		if (elapsed >= duration) Destroy(this);
	}
}

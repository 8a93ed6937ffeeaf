using System.Collections;
using UnityEngine;

// Colours and scales a building's or a unit's sprites, at once or over time, then tells the caller.
public class SpriteManager
{
	public static void SetColor (GameObject go, Color color, bool includeInactive = true)
	{
		foreach (Renderer r in go.GetComponentsInChildren<Renderer> (includeInactive)) r.material.color = color;
		foreach (tk2dBaseSprite s in go.GetComponentsInChildren<tk2dBaseSprite> (includeInactive)) s.color = color;
	}

	// The colour is reached after seconds; then callback is sent to target.
	public static void ColorTo (GameObject go, Color color, float seconds, GameObject target = null, string callback = "", bool includeInactive = true)
	{
		Cancel (go);
		go.AddComponent<Tween> ().Run (seconds, () => SetColor (go, color, includeInactive), target, callback);
	}

	public static void QuadColorTo (GameObject go, Color color, float seconds, GameObject target = null, string callback = "")
	{
		ColorTo (go, color, seconds, target, callback);
	}

	public static void TweenColorMeshTo (GameObject go, Color color, float seconds, GameObject target = null, string callback = "")
	{
		ColorTo (go, color, seconds, target, callback);
	}

	// Grows to scale and back to the size it had.
	public static void PingPongScaleTo (GameObject go, float seconds, float scale)
	{
		Transform t = go.transform;
		Vector3 size = t.localScale;
		t.localScale = size * scale;
		go.AddComponent<Tween> ().Run (seconds, () => t.localScale = size, null, null);
	}

	public static void Cancel (GameObject go)
	{
		foreach (Tween tween in go.GetComponents<Tween> ()) Object.Destroy (tween);
	}

	// A pending change, made after its time.
	public class Tween : MonoBehaviour
	{
		public void Run (float seconds, System.Action change, GameObject target, string callback)
		{
			StartCoroutine (Wait (seconds, change, target, callback));
		}

		IEnumerator Wait (float seconds, System.Action change, GameObject target, string callback)
		{
			if (seconds > 0f) yield return new WaitForSeconds (seconds);
			change ();
			if (target != null && !string.IsNullOrEmpty (callback)) target.SendMessage (callback, SendMessageOptions.DontRequireReceiver);
			Destroy (this);
		}
	}
}

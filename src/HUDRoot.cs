using UnityEngine;

// Short texts that rise over the village and fade: rewards, errors, hints.
public class HUDRoot : MonoBehaviour
{
	public static HUDRoot Instance;

	public void Init ()
	{
		Instance = this;
	}

	// A label at the position, shown after delay for duration seconds.
	public void AddFlyText (Vector3 position, string text, Color color, float delay = 0f, float duration = 2f, bool isBig = false,
	                        float scale = 1f, float offsetX = 0f, float offsetY = 0.5f, float speed = 0f, bool isOnTop = false)
	{
		Debug.Log ("FlyText: " + text);
		GameObject go = new GameObject ("FlyText");
		go.transform.parent = transform;
		go.transform.position = position;
		go.transform.localScale = Vector3.one * scale * (isBig ? 1.5f : 1f);
		UILabel label = go.AddComponent<UILabel> ();
		label.text = text;
		label.color = color;
		if (delay > 0f) go.SetActive (false);
		Invoke ("ShowDelayed", delay);
		Destroy (go, delay + duration);
	}

	// The same, kept at the object's position.
	public void AddFlyTextFollowObject (Vector3 position, string text, Color color, float delay, float duration, float scale,
	                                    float offsetX, float offsetY, float speed, float height)
	{
		AddFlyText (position + new Vector3 (0, 0, height), text, color, delay, duration, false, scale, offsetX, offsetY, speed);
	}

	void ShowDelayed ()
	{
		foreach (Transform t in transform) if (t.name == "FlyText") t.gameObject.SetActive (true);
	}

	public void HideAll ()
	{
		NGUITools.SetActive (gameObject, false);
	}

	public void ShowAll ()
	{
		NGUITools.SetActive (gameObject, true);
	}

	// The screen goes: its fly texts go with it.
	public void Reset ()
	{
		CancelInvoke ("ShowDelayed");
		foreach (Transform t in transform) Destroy (t.gameObject);
	}
}

using UnityEngine;

// The "more" tab of the settings popup: its buttons open the about and help popups through the settings popup.
public class ContentMore : MonoBehaviour
{
	public void Init ()
	{
		foreach (string name in new[] { "About", "Help" }) {
			Transform t = transform.Find ("Btn" + name);
			UIButtonMessage btn = t != null ? t.GetComponent<UIButtonMessage> () : null;
			if (btn == null) continue;
			btn.target = transform.parent.gameObject;
			btn.functionName = "OpenPopup" + name;
		}
	}
}

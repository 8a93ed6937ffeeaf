using UnityEngine;

// The language choice of the splash screen; a choice sets the language and lets the loading go on.
public class UIPopupLanguage : MonoBehaviour
{
	SplashScreen screen;

	public void Init ()
	{
		screen = NGUITools.FindInParents<SplashScreen> (gameObject);
		if (screen != null) screen.selectedLanguage = false;
		NGUITools.SetActive (gameObject, true);
		foreach (string language in new[] { "English", "Arab" }) {
			Transform t = transform.Find ("Languages/" + language);
			UIButtonMessage btn = t != null ? t.GetComponent<UIButtonMessage> () : null;
			if (btn == null) continue;
			btn.target = gameObject;
			btn.functionName = "EventSelectLanguage";
		}
	}

	// The button is named after the language.
	void EventSelectLanguage (GameObject button)
	{
		Localization.instance.currentLanguage = button.name;
		NGUITools.SetActive (gameObject, false);
		if (screen == null) return;
		screen.selectedLanguage = true;
		screen.ChangeLoadingBackground ();
	}
}

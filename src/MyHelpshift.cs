/*
 * A single instance, created on first use, remembers the chosen language and only logs each help
 * request; the notification query does nothing.
 */
using UnityEngine;

// The in-game help desk (Helpshift); there is none here, so nothing opens.
public class MyHelpshift
{
	static MyHelpshift instance;

	public static MyHelpshift Instance {
		get {
			if (instance == null) instance = new MyHelpshift ();
			return instance;
		}
	}

	/// <summary>
	/// This stays "en" until SetLanguage is called, and it appears only in the conversation and FAQ
	/// log lines.
	/// </summary>
	string language = "en";

	public void SetLanguage (string aLanguage) { language = aLanguage; }
	public void QueryNotificationCount (bool async) { }
	public void ShowConversation () { Debug.Log ("Helpshift conversation (" + language + "): no help desk here"); }
	public void ShowFAQs () { Debug.Log ("Helpshift FAQs (" + language + "): no help desk here"); }
	public void ShowRatePopup () { Debug.Log ("Helpshift rate popup: no help desk here"); }
}

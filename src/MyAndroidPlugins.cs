using UnityEngine;

// The game's Android plugin: shared preferences, native alerts, GPU information.
public class MyAndroidPlugins
{
	// Android shared preferences, kept here through PlayerPrefs.
	public static string SharedPreferencesGetString (string key)
	{
		return PlayerPrefs.GetString (key, string.Empty);
	}

	public static void SharedPreferencesSet (string key, string value)
	{
		PlayerPrefs.SetString (key, value);
		PlayerPrefs.Save ();
	}

	// The native alert; its button answers through CustomAlertManager.alertViewClickedButton. Headless: logged only.
	public static void ShowAlert (string title, string message, string button, string otherButton = null)
	{
		Debug.Log ("Alert: " + title + " | " + message + " [" + button + (otherButton == null ? "" : "] [" + otherButton) + "]");
	}

	public static void HideAlert ()
	{
	}

	// The GL extensions of the device; no GPU here.
	public static string GPUInfo ()
	{
		return string.Empty;
	}
}

using System.Collections.Generic;
using System.Text;
using UnityEngine;

// The game's texts in the chosen language ("English" or "Arab"), read from the language file the balancer sends.
public class Localization
{
	public const int ARABIC = 1;

	public class Language
	{
		public const int Arabic = ARABIC;
	}

	public class LanguageCode
	{
		public const int KR = 2;
	}

	const string LANGUAGE_KEY = "Language";

	public static bool hasTextFile;

	static Localization mInstance;
	Dictionary<string, string> mDictionary = new Dictionary<string, string> ();
	string mLanguage;

	public static Localization instance {
		get {
			if (mInstance == null) mInstance = new Localization ();
			return mInstance;
		}
	}

	public string currentLanguage {
		get {
			if (mLanguage == null)
				mLanguage = PlayerPrefs.GetString (LANGUAGE_KEY, Application.systemLanguage == SystemLanguage.Arabic ? "Arab" : "English");
			return mLanguage;
		}
		set {
			mLanguage = value;
			PlayerPrefs.SetString (LANGUAGE_KEY, value);
			Init ();
		}
	}

	// English 0, Arabic 1.
	public static int GetLanguageCode ()
	{
		return instance.currentLanguage == "Arab" ? ARABIC : 0;
	}

	// Reads the "key = value" lines of the current language's file.
	public void Init ()
	{
		hasTextFile = TextFileManager.Exist (currentLanguage);
		mDictionary = hasTextFile
			? new ByteReader (Encoding.UTF8.GetBytes (TextFileManager.LoadFromFile (currentLanguage))).ReadDictionary ()
			: new Dictionary<string, string> ();
	}

	// A missing key gives the key back. fix: shape Arabic letters for display, which the labels do here.
	public string Get (string key, bool fix = true)
	{
		string value;
		return key != null && mDictionary.TryGetValue (key, out value) ? value : key;
	}
}

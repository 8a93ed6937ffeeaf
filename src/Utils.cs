using System;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Boomlagoon.JSON;
using Sfs2X.Util;
using UnityEngine;

// Helpers the whole game uses: transforms, times, sort names, texts, bytes.
public class Utils
{
	const string TIME_FORMAT = "yyyy/MM/dd HH:mm:ss";

	public static void Log (string message)
	{
		Debug.Log (message);
	}

	public static void Log (string message, UnityEngine.Object context)
	{
		Debug.Log (message + " (" + context.name + ")");
	}

	// A screen of 6.5 inches or more across counts as a tablet.
	public static bool IsTablet ()
	{
		if (Screen.dpi <= 0) return false;
		float w = Screen.width / Screen.dpi, h = Screen.height / Screen.dpi;
		return Mathf.Sqrt (w * w + h * h) >= 6.5f;
	}

	public static void SetParent (Transform parent, Transform child)
	{
		child.parent = parent;
	}

	public static void SetActive (GameObject go, bool state)
	{
		go.SetActive (state);
	}

	public static void SetPositionY (Transform t, float y)
	{
		Vector3 p = t.position;
		p.y = y;
		t.position = p;
	}

	public static void SetLocalPositionY (Transform t, float y)
	{
		Vector3 p = t.localPosition;
		p.y = y;
		t.localPosition = p;
	}

	public static void AddToLocalPositionY (Transform t, float dy)
	{
		SetLocalPositionY (t, t.localPosition.y + dy);
	}

	public static void SetLayerRecursively (GameObject go, string layerName)
	{
		go.layer = (int)(Layer)Enum.Parse (typeof(Layer), layerName);
		foreach (Transform child in go.transform)
			SetLayerRecursively (child.gameObject, layerName);
	}

	public static float VectorDistance (Vector3 a, Vector3 b)
	{
		return Vector3.Distance (a, b);
	}

	public static float GetBarWidth (float current, float max)
	{
		return max <= 0 ? 0f : Mathf.Clamp01 (current / max);
	}

	// "a/b", written the other way round for right-to-left Arabic labels.
	public static string GetCorrectString (string current, string max)
	{
		return Localization.GetLanguageCode () == Localization.Language.Arabic ? max + "/" + current : current + "/" + max;
	}

	public static string GetCorrectString (int current, int max)
	{
		return GetCorrectString (current.ToString (), max.ToString ());
	}

	// Names that sort in index order, as zero-padded digits: 0 -> "00", 1 -> "01" (callers find "01_InfoBarRow" and parse the prefix back).
	public static string GetSortCharacters (int index)
	{
		return index.ToString ().PadLeft (2, '0');
	}

	public static string GetSortCharacters3 (int index)
	{
		return index.ToString ().PadLeft (3, '0');
	}

	// The number that GetSortCharacters wrote before the first "_".
	public static string GetSortNumber (string name)
	{
		int end = name.IndexOf ('_');
		return int.Parse (end < 0 ? name : name.Substring (0, end)).ToString ();
	}

	// What follows the sort prefix, the first "_": "01_3" -> "3", "02_ARCHER_TOWER" -> "ARCHER_TOWER".
	public static string RemoveSortCharacters (string name)
	{
		return name.Substring (name.IndexOf ('_') + 1);
	}

	// Row then column of the item in a table of that many columns.
	public static string CalcItemPos (int index, int columns)
	{
		return GetSortCharacters (index / columns) + GetSortCharacters (index % columns);
	}

	public static DateTime? ConvertStringToTime (string s)
	{
		if (string.IsNullOrEmpty (s) || s == "null") return null;
		DateTime t;
		if (DateTime.TryParseExact (s, TIME_FORMAT, CultureInfo.InvariantCulture, DateTimeStyles.None, out t)
		    || DateTime.TryParse (s, CultureInfo.InvariantCulture, DateTimeStyles.None, out t))
			return t;
		return null;
	}

	// Seconds as "1d 2h", "5m 3s": from the largest unit that is not zero, showCount units.
	public static string GetTime (int seconds, int showCount = 2)
	{
		if (seconds < 0) seconds = 0;
		int[] values = { seconds / 86400, seconds / 3600 % 24, seconds / 60 % 60, seconds % 60 };
		string[] units = { "d", "h", "m", "s" };
		int first = 0;
		while (first < 3 && values [first] == 0) first++;
		StringBuilder sb = new StringBuilder ();
		for (int i = first; i < 4 && i < first + showCount; i++)
			sb.Append (i > first ? " " : "").Append (values [i]).Append (units [i]);
		return sb.ToString ();
	}

	// How long ago a chat line was written, in its largest unit.
	public static string GetChatTime (int seconds)
	{
		return GetTime (seconds, 1);
	}

	public static long UTCNowMilliseconds ()
	{
		return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds ();
	}

	public static ByteArray ToByteArray (string s)
	{
		return new ByteArray (Encoding.UTF8.GetBytes (s));
	}

	public static string FromByteArray (byte[] bytes)
	{
		return Encoding.UTF8.GetString (bytes);
	}

	public static int[] SplitStringToIntArray (string s, string separator)
	{
		if (string.IsNullOrEmpty (s)) return new int[0];
		string[] parts = s.Split (new string[] { separator }, StringSplitOptions.RemoveEmptyEntries);
		int[] result = new int[parts.Length];
		for (int i = 0; i < parts.Length; i++) result [i] = int.Parse (parts [i].Trim ());
		return result;
	}

	public static int[] JSONArrayToIntArray (JSONArray array)
	{
		int[] result = new int[array.Length];
		for (int i = 0; i < array.Length; i++) result [i] = (int)array [i].Number;
		return result;
	}

	// Chat text travels with escaped quotes and backslashes.
	public static string ChatUnescape (string s)
	{
		return s == null ? null : s.Replace ("\\\"", "\"").Replace ("\\\\", "\\");
	}

	public static string RemoveEmoji (string s)
	{
		return Regex.Replace (s, @"\p{Cs}|\p{So}", string.Empty);
	}

	// Each character as \uXXXX.
	public static string GetUnicodeString (string s)
	{
		StringBuilder sb = new StringBuilder ();
		foreach (char c in s) sb.Append ("\\u").Append (((int)c).ToString ("x4"));
		return sb.ToString ();
	}

	public static string GetCurrencySymbol (string code)
	{
		foreach (CultureInfo ci in CultureInfo.GetCultures (CultureTypes.SpecificCultures)) {
			RegionInfo r = new RegionInfo (ci.Name);
			if (r.ISOCurrencySymbol == code) return r.CurrencySymbol;
		}
		return code;
	}

	// A store price that starts with a currency code gets the currency's symbol: "USD 0.99" -> "$ 0.99".
	public static string HandleAndroidCurrency (string price)
	{
		Match m = Regex.Match (price, @"^([A-Z]{3})\s*(.*)$");
		return m.Success ? GetCurrencySymbol (m.Groups [1].Value) + " " + m.Groups [2].Value : price;
	}

	public static string GetLink (string link)
	{
		return link;
	}

	public static JSONObject GetDeviceInfo ()
	{
		JSONObject info = new JSONObject ();
		info.Add ("deviceModel", SystemInfo.deviceModel);
		info.Add ("os", SystemInfo.operatingSystem);
		info.Add ("deviceUID", SystemInfo.deviceUniqueIdentifier);
		info.Add ("screen", Screen.width + "x" + Screen.height);
		return info;
	}

	// The status background follows the width of its label.
	public static void ResizeTopStatusBackground (UILabel label, UISprite background)
	{
		background.width = label.width + 40;
	}
}

public static class UtilsExtensions
{
	public static string RemoveSortCharacters (this string name)
	{
		return Utils.RemoveSortCharacters (name);
	}
}

using UnityEngine;

// Fills a localized text's "~name~" places with the values given and those of UIVariables; on a label, shows it.
public class StringProcessor : MonoBehaviour
{
	public static string GetProcessString (string key, bool fix = true)
	{
		return Fill (Localization.instance.Get (key, fix));
	}

	public static string GetProcessString (string key, string[] names, string[] values)
	{
		string text = Localization.instance.Get (key);
		for (int i = 0; i < names.Length; i++) text = text.Replace ("~" + names [i] + "~", values [i]);
		return Fill (text);
	}

	static string Fill (string text)
	{
		foreach (var v in UIVariables.vars) text = text.Replace ("~" + v.Key + "~", v.Value);
		return text;
	}

	public void ProcessString (string key)
	{
		GetComponent<UILabel> ().text = GetProcessString (key);
	}

	// The values fill "~0~", "~1~", ... in order.
	public void ProcessString (string key, string[] values)
	{
		string text = Localization.instance.Get (key);
		for (int i = 0; i < values.Length; i++) text = text.Replace ("~" + i + "~", values [i]);
		GetComponent<UILabel> ().text = Fill (text);
	}
}

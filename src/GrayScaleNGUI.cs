/*
 * Greys NGUI widgets and restores them, keeping each widget's colour in a static map from its
 * first greying until SetNormal puts it back. Widgets picks the object alone or its children, and
 * inactive children too when asked.
 */
using System.Collections.Generic;
using UnityEngine;

// Greys out the NGUI widgets under an object and brings back their own colours.
public static class GrayScaleNGUI
{
	static Dictionary<UIWidget, Color> colors = new Dictionary<UIWidget, Color> ();

	static UIWidget[] Widgets (GameObject obj, bool includeChildren, bool includeInactive)
	{
		return includeChildren ? obj.GetComponentsInChildren<UIWidget> (includeInactive) : obj.GetComponents<UIWidget> ();
	}

	public static void SetGrayScale (GameObject obj, bool includeChildren = true, bool includeInactive = false)
	{
		if (obj == null) return;
		foreach (UIWidget w in Widgets (obj, includeChildren, includeInactive)) {
			if (!colors.ContainsKey (w)) colors [w] = w.color;
			Color c = colors [w];
			// These are the Rec. 601 luma weights, so pure red (1,0,0) becomes grey 0.299 and
			// alpha is kept.
			float g = c.r * 0.299f + c.g * 0.587f + c.b * 0.114f;
			w.color = new Color (g, g, g, c.a);
		}
	}

	public static void SetNormal (GameObject obj, bool includeChildren = true, bool includeInactive = false)
	{
		if (obj == null) return;
		foreach (UIWidget w in Widgets (obj, includeChildren, includeInactive)) {
			Color c;
			if (colors.TryGetValue (w, out c)) {
				w.color = c;
				colors.Remove (w);
			}
		}
	}

	// Forgets the widgets that no longer exist.
	public static void Destroy ()
	{
		// Keys are gathered first because a dictionary cannot be changed while it is enumerated,
		// and a destroyed Unity object compares equal to null.
		List<UIWidget> gone = new List<UIWidget> ();
		foreach (UIWidget w in colors.Keys) if (w == null) gone.Add (w);
		foreach (UIWidget w in gone) colors.Remove (w);
	}

	public static void DestroyAll () { colors.Clear (); }
}

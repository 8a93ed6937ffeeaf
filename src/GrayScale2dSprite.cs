/*
 * Greys tk2d sprites by brightness and restores them, keeping each sprite's own colour in a static
 * map between the two calls. SetGrayScale stores the colour the first time it sees a sprite,
 * SetNormal puts it back and forgets it, and Destroy prunes entries whose sprites were destroyed.
 */
using System.Collections.Generic;
using UnityEngine;

// Greys out the tk2d sprites under an object and brings back their own colours.
public static class GrayScale2dSprite
{
	static Dictionary<tk2dSprite, Color> colors = new Dictionary<tk2dSprite, Color> ();

	public static void SetGrayScale (GameObject obj, bool includeChildren = true)
	{
		if (obj == null) return;
		foreach (tk2dSprite s in includeChildren ? obj.GetComponentsInChildren<tk2dSprite> () : obj.GetComponents<tk2dSprite> ()) {
			// Only the first colour is stored, so greying twice still restores the true colour and
			// not the grey.
			if (!colors.ContainsKey (s)) colors [s] = s.color;
			Color c = colors [s];
			float g = c.r * 0.299f + c.g * 0.587f + c.b * 0.114f;
			s.color = new Color (g, g, g, c.a);
		}
	}

	public static void SetNormal (GameObject obj, bool includeChildren = true)
	{
		if (obj == null) return;
		foreach (tk2dSprite s in includeChildren ? obj.GetComponentsInChildren<tk2dSprite> () : obj.GetComponents<tk2dSprite> ()) {
			Color c;
			if (colors.TryGetValue (s, out c)) {
				s.color = c;
				colors.Remove (s);
			}
		}
	}

	// Forgets the sprites that no longer exist.
	public static void Destroy ()
	{
		List<tk2dSprite> gone = new List<tk2dSprite> ();
		foreach (tk2dSprite s in colors.Keys) if (s == null) gone.Add (s);
		foreach (tk2dSprite s in gone) colors.Remove (s);
	}
}

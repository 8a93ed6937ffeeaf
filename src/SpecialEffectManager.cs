using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// Greys sprites for a time (a freeze spell) and gives them their colour back.
public class SpecialEffectManager : Singleton<SpecialEffectManager>
{
	const string GRAY_SHADER = "RGB -> Grey Texture/Alpha Blended";
	const string NORMAL_SHADER = "Unlit/Transparent Colored";

	List<Renderer> greyed = new List<Renderer> ();

	public void GrayScaleGroupOn (Renderer[] renderers, float fadeSeconds, float seconds)
	{
		foreach (Renderer r in renderers) SetGray (r, true);
		StartCoroutine (GrayScaleOff (renderers, fadeSeconds + seconds));
	}

	public void GrayScaleWallsOn (Component sprite, float fadeSeconds, float seconds)
	{
		GrayScaleGroupOn (sprite.GetComponentsInChildren<Renderer> (), fadeSeconds, seconds);
	}

	IEnumerator GrayScaleOff (Renderer[] renderers, float seconds)
	{
		yield return new WaitForSeconds (seconds);
		foreach (Renderer r in renderers) SetGray (r, false);
	}

	void SetGray (Renderer r, bool gray)
	{
		if (r == null) return;
		r.material.shader = Shader.Find (gray ? GRAY_SHADER : NORMAL_SHADER);
		if (gray) greyed.Add (r);
		else greyed.Remove (r);
	}

	// The screen ends: whatever is still grey gets its colour back now.
	public void UnloadExpiredTween (bool all)
	{
		StopAllCoroutines ();
		foreach (Renderer r in greyed.ToArray ()) SetGray (r, false);
	}
}

using System.Collections;
using UnityEngine;

// The clouds that close over the screen while the next one loads and open again on it.
public class LoadingTransition : MonoBehaviour
{
	const float FADE_SECONDS = 0.5f;

	static LoadingTransition instance;
	bool isAnimatingFadeout, isShown;

	public static LoadingTransition Instance {
		get {
			if (instance == null) {
				instance = FindObjectOfType (typeof(LoadingTransition)) as LoadingTransition;
				if (instance == null) instance = new GameObject ("LoadingTransition").AddComponent<LoadingTransition> ();
			}
			return instance;
		}
	}

	public bool IsAnimatingFadeout {
		get { return isAnimatingFadeout; }
	}

	// Closes the clouds; instant skips the animation.
	public void FadeOut (bool instant = false, bool withCamera = true)
	{
		isShown = true;
		CancelInvoke ("EndFadeOut");
		isAnimatingFadeout = !instant;
		if (!instant) Invoke ("EndFadeOut", FADE_SECONDS);
	}

	void EndFadeOut ()
	{
		isAnimatingFadeout = false;
	}

	// Opens the clouds and zooms the camera in from far.
	public void FadeIn ()
	{
		FadeInNoImpulseCamera ();
		BaseScreen screen = Director.Instance.currentScreen;
		if (screen != null && screen.gameCamera != null) StartCoroutine (ImpulseCamera (screen.gameCamera.MidZ));
	}

	public void FadeInNoImpulseCamera ()
	{
		isAnimatingFadeout = false;
		CancelInvoke ("EndFadeOut");
		Invoke ("SetUnactive", FADE_SECONDS);
	}

	public void FadeOutNoImpulseCamera ()
	{
		FadeOut (false, false);
	}

	// After the clouds open, the camera glides from the far view to size.
	public IEnumerator ImpulseCamera (float size)
	{
		yield return new WaitForSeconds (FADE_SECONDS);
		GameCamera cam = Director.Instance.currentScreen == null ? null : Director.Instance.currentScreen.gameCamera;
		if (cam != null) {
			Transform t = Director.Instance.currentScreen.screenCamera.transform;
			cam.ImpulseTo (t.position.x, t.position.z, size);
		}
	}

	public void SetUnactive ()
	{
		isShown = false;
	}
}

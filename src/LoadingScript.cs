/*
 * Points the splash atlas reference at the UHD or HD atlas depending on Global.isUHD, then calls
 * Reset on the background title stretch.
 */
using UnityEngine;

public class LoadingScript : MonoBehaviour {

	public UIAtlas splashUIRef;
	public UIAtlas splashUHD;
	public UIAtlas splashHD;
	public UIStretch loadingBackgroundTitleStretch;

	public void Init(){
		if (Global.isUHD) {
						splashUIRef.replacement = splashUHD;
				} else {
						splashUIRef.replacement = splashHD;
				}
				
		loadingBackgroundTitleStretch.Reset ();
	}
}

/*
 * Starts one Flurry analytics session per run, picking a development or production key from
 * Global.isProd and the server market code; markets other than "ar" and "en" start no session.
 */
using UnityEngine;
using Prime31;

public class FlurryManager : MonoBehaviour
{

	// Use this for initialization
	void Start ()
	{
		// The static flag persists across scenes, so a second FlurryManager does not start another
		// session.
		if (Global.isFlurryStarted)
			return;
		
		Global.isFlurryStarted = true;

		
		// GetMarket is read below, so the config is created first if it is absent.
		if (ServerConfig.Instance == null)
			ServerConfig.Init ();
		
		if (!Global.isProd) {
			if (ServerConfig.Instance.GetMarket () == "ar") {
				FlurryAnalytics.startSession ("YOUR_FLURRY_API_KEY_DEV");
			} else if (ServerConfig.Instance.GetMarket () == "en") {
				FlurryAnalytics.startSession ("YOUR_FLURRY_API_KEY_DEV");
			}
		} else {
			if (ServerConfig.Instance.GetMarket () == "ar") {
				FlurryAnalytics.startSession ("YOUR_FLURRY_API_KEY_PROD");
			} else if (ServerConfig.Instance.GetMarket () == "en") {
				FlurryAnalytics.startSession ("YOUR_FLURRY_API_KEY_PROD");
			}
		}
	}

}

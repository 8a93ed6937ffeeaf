// Stand-in for Prime31's Flurry plugin and its Utils: no session is started; logObject writes the object to the log.
using UnityEngine;

namespace Prime31
{
	public static class FlurryAnalytics
	{
		public static void startSession(string apiKey) { }
	}

	public static class Utils
	{
		public static void logObject(object obj) { Debug.Log(obj); }
	}
}


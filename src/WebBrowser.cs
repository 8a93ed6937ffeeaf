using System;
using System.Collections;
using System.Collections.Generic;
using Games.Web;
using UnityEngine;

// Sends the game's HTTP requests (balancer, resources) and waits for them.
public class WebBrowser : MonoBehaviour
{
	static WebBrowser instance;

	static WebBrowser Instance {
		get {
			if (instance == null) {
				instance = new GameObject ("WebBrowser").AddComponent<WebBrowser> ();
				DontDestroyOnLoad (instance.gameObject);
			}
			return instance;
		}
	}

	// The parameters go on the query string.
	public static WWW SendRequest (RequestInfor request, Dictionary<string, string> parameters)
	{
		string url = request.url;
		if (parameters != null)
			foreach (KeyValuePair<string, string> p in parameters)
				url += (url.Contains ("?") ? "&" : "?") + p.Key + "=" + WWW.EscapeURL (p.Value);
		return new WWW (url);
	}

	// The callback gets the finished request.
	public static void SendRequestAsyn (RequestInfor request, Dictionary<string, string> parameters, Action<WWW> callback)
	{
		Instance.StartCoroutine (Wait (SendRequest (request, parameters), callback));
	}

	static IEnumerator Wait (WWW www, Action<WWW> callback)
	{
		yield return www;
		if (callback != null) callback (www);
	}
}

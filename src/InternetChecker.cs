using System;
using Games.Web;
using UnityEngine;

// Finds out, when a request times out, whether the device is online, and tells the balancer of a lost connection.
public class InternetChecker
{
	public static void PingGoogle ()
	{
		SFSConnector.Self.UpdatePingGoogleStatus (Application.internetReachability != NetworkReachability.NotReachable);
	}

	public static void PingServer (DateTime serverTime, string log)
	{
		string extraLog = WWW.EscapeURL (serverTime.ToString ("yyyy/MM/dd HH:mm:ss") + " " + log);
		WebBrowser.SendRequestAsyn (new RequestInfor () {
			url = ServerConfig.Instance.GetServerIdRequestUrl (true, AccountManager.clanId, extraLog),
			method = HttpRequestMethod.Get
		}, null, null);
	}
}

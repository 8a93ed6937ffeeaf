/*
 * Holds the client's server and build settings in a lazily created singleton: per-platform key
 * constants, version strings, zone and balancing names and passwords, and the HTTP and game server
 * addresses. The constructor picks the HTTP host from the private env field and lets an
 * environment variable override it. Init must run before Instance is used. The two request-URL
 * methods build query strings from these fields, and the reconnect URL sends back as oldHost
 * whatever SetServerIP last stored.
 */
using UnityEngine;

public class ServerConfig
{
	public static ServerConfig Instance;
	public const string TEST_GAME_KEY = "YOUR_TEST_GAME_KEY";
	public const string TEST_SECRET_KEY = "YOUR_TEST_SECRET_KEY";
	public const string TEST_API_KEY = "YOUR_TEST_API_KEY";

	public const string IOS_GAME_KEY = "YOUR_IOS_GAME_KEY";
	public const string IOS_SECRET_KEY = "YOUR_IOS_SECRET_KEY";
	public const string IOS_API_KEY = "YOUR_IOS_API_KEY";

	public const string ANDROID_GAME_KEY = "YOUR_ANDROID_GAME_KEY";
	public const string ANDROID_SECRET_KEY = "YOUR_ANDROID_SECRET_KEY";
	public const string ANDROID_API_KEY = "YOUR_ANDROID_API_KEY";
	
	
	public static string androidBuildCode = "11451805"; // Use it if you don't upload APK file via Unity building platform
	
	private int sfsVersion = 31;
	private string version = "2014.3.29.prod";
	private string buildDate = "2016.05.18";
	private string subVersion = "3.1";
	private string appStoreUrl = string.Empty;
	
	private string market = "ar";
	
	
	private string ZoneName = "Dortefen";
	private string ZonePassword = "YOUR_ZONE_PASSWORD";
	private string BalancingUserName = "balancer";
	private string BalancingPassword = "YOUR_BALANCING_PASSWORD";
	
	
	private string ServerIP = string.Empty;
	private string HttpServerIP = string.Empty;
	private int ServerPort = 443;
	private int ServerHttpPort = 80;
	
	
	
	/// <summary>
	/// Only the value assigned to env below is read, once, in the constructor.
	/// </summary>
	private enum Environment
	{
		DEVELOPMENT,
		STAGE,
		PRODUCTION,
		CLIENT
	};
	
	private Environment env = Environment.PRODUCTION;
	
	// CREATOR
	public ServerConfig ()
	{
		switch(env)
		{
		case Environment.DEVELOPMENT:
			HttpServerIP = "172.16.2.49";
			break;
		case Environment.STAGE:
			HttpServerIP = "stage.gameserver.example:3000";
			break;
		case Environment.CLIENT:
			HttpServerIP = "dev.gameserver.example";
			break;
		case Environment.PRODUCTION:
			HttpServerIP = "prod.gameserver.example";
			break;
		}
		// When GAME_SERVER_HTTP is set it replaces the host chosen by env; when it is unset the
		// call returns null and the switch result is kept.
		HttpServerIP = System.Environment.GetEnvironmentVariable("GAME_SERVER_HTTP") ?? HttpServerIP;
	}
	
	public string Version
	{
		get
		{
			return version;
		}
	}
		
	public static void Init()
	{
		// Repeated calls keep the first instance, but they log the build code every time.
		if(ServerConfig.Instance == null)
			ServerConfig.Instance = new ServerConfig();
		Debug.Log ("Build Code: " + androidBuildCode);
	}

	public string GetServerIdRequestUrl(bool isReconnect, string clanId, string extraLog)
	{
		// Every platform other than Android is reported as ios, including the editor.
		string platform = Application.platform == RuntimePlatform.Android ? "android" : "ios";
		// The balancing password is URL-escaped, and isReconnect is written through bool's
		// ToString as True or False.
		string result = "http://"+HttpServerIP+"/getServerId?username=" + BalancingUserName + "&password=" + WWW.EscapeURL(BalancingPassword);
		// oldHost carries the current ServerIP, which stays empty until SetServerIP stores an
		// address.
		result += "&isReconnect="+isReconnect+"&version="+version+"&subVersion="+subVersion+"&market="+market+"&platform="+platform+"&extraLog="+extraLog+"&oldHost=";
		result += ServerIP + "&clanId=" + clanId;
		return result;
	}
	
	public string GetResourcesRequestUrl(string md5Checksum)
	{
		string platform = Application.platform == RuntimePlatform.Android ? "android" : "ios";
		string result = "http://"+HttpServerIP+"/getResources?username=" + BalancingUserName + "&password=" + WWW.EscapeURL(BalancingPassword);
		// The checksum list is escaped so that it stays one query value.
		result += "&platform="+platform+"&market="+market+"&version="+version+"&subVersion="+subVersion+"&md5ChecksumList="+WWW.EscapeURL(md5Checksum);
		return result;
	}
	
	public string GetBuildNumber()
	{
		return subVersion;
	}
	
	public string GetMarket()
	{
		return market;
	}
	
	public int GetSFSVersion()
	{
		return sfsVersion;
	}
	
	public string GetVersion()
	{
		return version;
	}
	
	public string GetAppStoreUrl()
	{
		return appStoreUrl;
	}
	
	public string GetBuildDate()
	{
		return buildDate;
	}
	
	public void SetAppStoreUrl(string aAppStoreUrl)
	{
		appStoreUrl = aAppStoreUrl;
	}
	
	public string GetZoneName()
	{
		return ZoneName;
	}
	
	public string GetZonePassword()
	{
		return ZonePassword;
	}
	
	public string GetBalancingUserName()
	{
		return BalancingUserName;
	}
	
	public string GetBalancingPassword()
	{
		return BalancingPassword;
	}
	
	public string GetHttpServerIP()
	{
		return HttpServerIP;
	}
	
	public string GetServerIP()
	{
		return this.ServerIP;
	}
	
	public int GetServerPort()
	{
		return ServerPort;
	}
	
	public int GetHttpServerPort()
	{
		return ServerHttpPort;
	}
	
	public void SetHttpServerIP(string httpServerIP)
	{
		HttpServerIP = httpServerIP;
	}
	
	public bool SetServerIP(string newServerIP)
	{
		// Returns true only when the address differs, e.g. storing the same host twice returns
		// true and then false.
		bool isChanged = (ServerIP != newServerIP);
		ServerIP = newServerIP;
		
		return isChanged;
	}
	
	public bool IsServerValid()
	{
		// A server counts as valid whenever ServerIP differs from the empty string, so a null
		// stored by SetServerIP also counts.
		return (ServerIP != string.Empty);
	}
}

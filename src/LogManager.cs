using System;
using Boomlagoon.JSON;
using UnityEngine;

// The game's error and event log: kept on the device until it is sent to the server.
public class LogManager : Singleton<LogManager>
{
	public enum LOG_TYPE { ACTION = 13 }

	const string LOG_FILE = "Logs";

	public override void Init ()
	{
	}

	public void WriteLog (LogType type, DateTime time, string message = "", JSONObject data = null, JSONObject info = null)
	{
		WriteLog ((int)type, time, message, data, info);
	}

	public void WriteLog (LOG_TYPE type, DateTime time, string message = "", JSONObject data = null, JSONObject info = null)
	{
		WriteLog ((int)type, time, message, data, info);
	}

	// One JSON line per entry.
	public void WriteLog (int type, DateTime time, string message = "", JSONObject data = null, JSONObject info = null)
	{
		JSONObject entry = new JSONObject ();
		entry.Add ("type", type);
		entry.Add ("time", time.ToString ("yyyy/MM/dd HH:mm:ss"));
		entry.Add ("log", message ?? string.Empty);
		if (data != null) entry.Add ("data", data);
		if (info != null) entry.Add ("info", info);
		TextFileManager.SaveToFile (LOG_FILE, entry.ToString () + "\n", true);
	}

	// The entries kept go to the server as one array; they are removed once it has them.
	public void SendLog ()
	{
		string text = TextFileManager.LoadFromFile (LOG_FILE);
		if (text.Trim ().Length == 0 || SFSConnector.Self == null || !SFSConnector.Self.IsLoggedIn ()) return;
		JSONArray logs = new JSONArray ();
		foreach (string line in text.Split ('\n'))
			if (line.Trim ().Length > 0) logs.Add (JSONObject.Parse (line));
		SFSConnector.Self.SendLog (logs.ToString (), gameObject, "SendLogCallback", "SendLogError");
	}

	void SendLogCallback ()
	{
		TextFileManager.SaveToFile (LOG_FILE, string.Empty, false);
	}

	void SendLogError (int error)
	{
		Debug.Log ("SendLog error " + error);
	}
}

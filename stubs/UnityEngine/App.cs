// Stand-in for Unity's Application, Time, Screen, PlayerPrefs, Debug and Random: headless values, logs to stdout.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }
	public enum SystemLanguage { Arabic = 1, Chinese = 6, English = 10, French = 14, German = 15, Japanese = 22, Korean = 23, Russian = 30, Spanish = 34, Vietnamese = 39, Unknown = 42 }
	public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
	// Unity's log types, then the game's own log categories that it passes to LogManager.WriteLog as LogType.
	public enum LogType { Error, Assert, Warning, Log, Exception, SELF_KICK, LOST_CONNECTION, OUT_OF_SYNC, SEND_PURCHASE_GG_SERVER, RECEIVE_ERROR_FROM_SERVER, PURCHASE_ERROR, IAP_TO_GA }
	public enum ThreadPriority { Low = 0, BelowNormal = 1, Normal = 2, High = 4 }

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		internal static LogCallback callbacks;
		internal static string dataDir = Path.Combine(Path.GetTempPath(), "unity-persistent");
		/// <summary>
		/// Always Android here, whatever machine runs the code, where Unity reports the platform
		/// actually running.
		/// </summary>
		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
		public static string persistentDataPath { get { return dataDir; } }
		public static string dataPath { get { return AppContext.BaseDirectory; } }
		public static bool isPlaying { get { return true; } }
		public static bool genuine { get { return true; } }
		public static string version { get { return "1.0"; } }
		public static string bundleIdentifier { get { return "com.Company.ProductName"; } }   // Unity's own for a project that sets none
		public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }
		public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }
		public static int loadedLevel { get { return Engine.level; } }
		public static string loadedLevelName { get { return Engine.levelName; } }
		public static void LoadLevel(string name) { Engine.LoadLevel(name, null); }
		public static AsyncOperation LoadLevelAsync(string name) { var op = new AsyncOperation(); return Engine.LoadLevel(name, op) ? op : null; }
		public static void Quit() { Engine.Quit(); }
		/// <summary>
		/// Only prints the address, where Unity opens it in the device's browser.
		/// </summary>
		public static void OpenURL(string url) { Console.WriteLine("Open URL: " + url); }
		public static void RegisterLogCallback(LogCallback handler) { callbacks = handler; }
	}

	public static class Time
	{
		internal static float t, unscaled, fixedT;
		internal static int frame;
		internal static bool inFixed;
		public static float time { get { return inFixed ? fixedT : t; } }
		public static float deltaTime { get { return inFixed ? fixedDeltaTime : Engine.timeStep * timeScale; } }
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float realtimeSinceStartup { get { return unscaled; } }
		public static float timeScale { get; set; } = 1f;
		public static int frameCount { get { return frame; } }
	}

	public struct Resolution
	{
		public int width, height, refreshRate;
		public override string ToString() { return width + " x " + height + " @ " + refreshRate + "Hz"; }
	}
	public static class SleepTimeout { public const int NeverSleep = -1, SystemSetting = -2; }
	public static class Screen
	{
		internal static int w = 1280, h = 720;
		public static int width { get { return w; } }
		public static int height { get { return h; } }
		public static float dpi { get { return 160f; } }
		public static Resolution currentResolution { get { return new Resolution { width = w, height = h, refreshRate = 60 }; } }
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
	}

	public static class PlayerPrefs
	{
		internal static Dictionary<string, string> loaded;
		static string File_ { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); } }
		static Dictionary<string, string> Data
		{
			get
			{
				if (loaded != null) return loaded;
				loaded = new Dictionary<string, string>();
				if (File.Exists(File_))
					foreach (string line in File.ReadAllLines(File_))
					{
						int i = line.IndexOf('\t');
						if (i > 0) loaded[Uri.UnescapeDataString(line.Substring(0, i))] = Uri.UnescapeDataString(line.Substring(i + 1));
					}
				return loaded;
			}
		}
		static string Get(string key) { return Data.TryGetValue(key, out string v) ? v.Substring(1) : null; }
		/// <summary>
		/// Writes the whole file on every change, where Unity writes preferences to disk on Save or
		/// when the application quits.
		/// </summary>
		static void Set(string key, char kind, string v) { Data[key] = kind + v; Save(); }
		/// <summary>
		/// Unity keeps each key's type and gives the default when a key is read as another type;
		/// here the type letter is just dropped on read, so after SetString("k", "12"), GetInt("k")
		/// gives 12, not 0.
		/// </summary>
		public static int GetInt(string key, int defaultValue = 0) { string v = Get(key); return v != null && int.TryParse(v, out int r) ? r : defaultValue; }
		public static float GetFloat(string key, float defaultValue = 0f) { string v = Get(key); return v != null && float.TryParse(v, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float r) ? r : defaultValue; }
		public static string GetString(string key, string defaultValue = "") { return Get(key) ?? defaultValue; }
		public static void SetInt(string key, int value) { Set(key, 'i', value.ToString()); }
		public static void SetFloat(string key, float value) { Set(key, 'f', value.ToString("R", System.Globalization.CultureInfo.InvariantCulture)); }
		public static void SetString(string key, string value) { Set(key, 's', value ?? ""); }
		public static bool HasKey(string key) { return Data.ContainsKey(key); }
		public static void DeleteKey(string key) { if (Data.Remove(key)) Save(); }
		public static void Save()
		{
			Directory.CreateDirectory(Application.persistentDataPath);
			var lines = new List<string>();
			foreach (var kv in Data) lines.Add(Uri.EscapeDataString(kv.Key) + "\t" + Uri.EscapeDataString(kv.Value));
			File.WriteAllLines(File_, lines);
		}
	}

	public static class Debug
	{
		static void Write(LogType type, string s, string trace)
		{
			System.Console.WriteLine((type == LogType.Log ? "" : type + ": ") + s + (type == LogType.Exception ? "\n" + trace : ""));
			// As in Unity, an exception in the log callback is printed and goes no further.
			try { Application.callbacks?.Invoke(s, trace ?? "", type); }
			catch (Exception e) { System.Console.WriteLine("Exception in the log callback: " + e.GetType().Name + ": " + e.Message); }
		}
		static string S(object o) { return o == null ? "Null" : o.ToString(); }
		public static void Log(object message) { Write(LogType.Log, S(message), null); }
		public static void LogError(object message) { Write(LogType.Error, S(message), null); }
		public static void LogError(object message, Object context) { LogError(message); }
		public static void LogException(Exception e) { Write(LogType.Exception, e.GetType().Name + ": " + e.Message, e.StackTrace); }
		/// <summary>
		/// Draws nothing here; in Unity these lines show in the Scene view.
		/// </summary>
		public static void DrawLine(Vector3 start, Vector3 end) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
	}

	public static class Random
	{
		/// <summary>
		/// Seeded with 0, so every run gives the same sequence, unlike Unity, which seeds its
		/// generator anew at each start.
		/// </summary>
		static System.Random rng = new System.Random(0);
		public static int seed { set { rng = new System.Random(value); } }
		public static float value { get { return rng.Next(0x1000001) / 16777216f; } }
		public static int Range(int min, int max) { return max <= min ? min : rng.Next(min, max); }
		public static float Range(float min, float max) { return min + value * (max - min); }
	}
}

// Stand-in for Unity's device-only APIs (Android bridge, Social, Input, GUI, SystemInfo, Caching, ...): nothing here.
using System;
using System.Collections.Generic;

namespace UnityEngine.SocialPlatforms
{
	public interface ILocalUser { void Authenticate(Action<bool> callback); }
}
namespace UnityEngine.SocialPlatforms.GameCenter
{
	public static class GameCenterPlatform { }
}

namespace UnityEngine
{
	public class AndroidJavaObject : IDisposable
	{
		public AndroidJavaObject(string className, params object[] args) { }
		public void Call(string methodName, params object[] args) { }
		public T Call<T>(string methodName, params object[] args) { return default(T); }
		public void CallStatic(string methodName, params object[] args) { }
		public T CallStatic<T>(string methodName, params object[] args) { return default(T); }
		public T Get<T>(string fieldName) { return default(T); }
		public T GetStatic<T>(string fieldName) { return default(T); }
		public void Dispose() { }
	}
	public class AndroidJavaClass : AndroidJavaObject { public AndroidJavaClass(string className) : base(className) { } }

	public static class Handheld { public static void StopActivityIndicator() { } }

	public static class Social
	{
		sealed class LocalUser : SocialPlatforms.ILocalUser
		{
			public void Authenticate(Action<bool> callback) { if (callback != null) callback(false); }
		}
		static readonly LocalUser user = new LocalUser();
		public static SocialPlatforms.ILocalUser localUser { get { return user; } }
	}

	public static class Network { public static double time { get { return Time.unscaled; } } }
	public static class Security { public static bool PrefetchSocketPolicy(string ip, int atPort, int timeout) { return true; } }
	public static class Caching
	{
		public static long maximumAvailableDiskSpace { get; set; } = 4L << 30;
		public static int expirationDelay { get; set; } = 150 * 86400;
		public static bool CleanCache() { return true; }
	}
	public static class SystemInfo
	{
		public static string deviceUniqueIdentifier
		{
			get
			{
				byte[] h = System.Security.Cryptography.SHA1.HashData(System.Text.Encoding.UTF8.GetBytes(Application.persistentDataPath));
				return BitConverter.ToString(h, 0, 16).Replace("-", "").ToLowerInvariant();
			}
		}
		public static string deviceModel { get { return "Headless"; } }
		public static string operatingSystem { get { return "Android OS (headless)"; } }
	}

	public enum KeyCode { None = 0, LeftShift = 304 }
	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
	public struct Touch { public int fingerId; public Vector2 position; public TouchPhase phase; }
	public static class Input
	{
		public static bool GetKeyDown(KeyCode key) { return false; }
		public static bool GetKeyUp(KeyCode key) { return false; }
		public static int touchCount { get { return 0; } }
		public static Touch GetTouch(int index) { throw new ArgumentOutOfRangeException(nameof(index)); }
	}
	public static class GUI { public static bool Button(Rect position, string text) { return false; } }
}

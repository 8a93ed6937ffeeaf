// Stand-in for Unity's device-only APIs (Android bridge, Social, Input, GUI, SystemInfo, Caching, ...): nothing here.
using System;
using System.Collections.Generic;

namespace UnityEngine.SocialPlatforms
{
	/// <summary>
	/// Device-only Unity APIs reduced to fixed or empty results, with Input and GUI.Button fed only
	/// by frames that are queued.
	/// </summary>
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
		/// <summary>
		/// Every member here does nothing and returns default(T), whereas Unity's class calls into
		/// the Java VM.
		/// </summary>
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
			/// <summary>
			/// Authentication always reports failure at once, whereas Unity asks the platform.
			/// </summary>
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
				// Derived from the persistent data path, so it changes with SetPersistentDataPath,
				// unlike Unity's per-device identifier.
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
	// What the device reports: nothing, unless a test or a try queues it. Each frame takes the next queued frame of input:
	// its touches, a key pressed or released, a click at a GUI point.
	public static class Input
	{
		sealed class Frame { public Touch[] touches; public KeyCode down, up; public Vector2? click; }
		static readonly Queue<Frame> queued = new Queue<Frame>();
		static Frame now = new Frame { touches = new Touch[0] };
		public static void Queue(Touch[] touches = null, KeyCode down = KeyCode.None, KeyCode up = KeyCode.None, Vector2? click = null)
		{
			queued.Enqueue(new Frame { touches = touches ?? new Touch[0], down = down, up = up, click = click });
		}
		internal static void NextFrame() { now = queued.Count > 0 ? queued.Dequeue() : new Frame { touches = new Touch[0] }; }
		internal static void Clear() { queued.Clear(); NextFrame(); }
		internal static Vector2? Click { get { return now.click; } }
		public static bool GetKeyDown(KeyCode key) { return key != KeyCode.None && now.down == key; }
		public static bool GetKeyUp(KeyCode key) { return key != KeyCode.None && now.up == key; }
		public static int touchCount { get { return now.touches.Length; } }
		public static Touch GetTouch(int index) { return now.touches[index]; }
	}
	// A button is clicked in the frame whose queued click (GUI coordinates) falls in it.
	public static class GUI { public static bool Button(Rect position, string text) { return Input.Click.HasValue && position.Contains(Input.Click.Value); } }
}

// Stand-in for Stan's Assets Android Native: no Google Play here, so there are no accounts and a connect ends not connected.
using System;
using UnityEngine;

public abstract class SA_Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
	static T _instance;

	public static T instance {
		get {
			if (_instance == null) {
				_instance = new GameObject(typeof(T).Name).AddComponent<T>();
				DontDestroyOnLoad(_instance.gameObject);
			}
			return _instance;
		}
	}
}

public class GooglePlayerTemplate
{
	public string playerId;
}

public class GooglePlayManager : SA_Singleton<GooglePlayManager>
{
	public GooglePlayerTemplate player;
	public string currentAccount;

	public void RetrieveDeviceGoogleAccounts() { }

	/// <summary>
	/// Unlocks nothing in this stub, unlike Android Native, which sends the achievement unlock to
	/// Google Play Games.
	/// </summary>
	public void UnlockAchievementById(string achievementId) { }
}

public class GooglePlayConnection : SA_Singleton<GooglePlayConnection>
{
	public static Action ActionPlayerConnected, ActionPlayerDisconnected;
	public static GPConnectionState state = GPConnectionState.STATE_DISCONNECTED;

	public void connect() { disconnect(); }

	public void disconnect()
	{
		state = GPConnectionState.STATE_DISCONNECTED;
		ActionPlayerDisconnected?.Invoke();
	}
}

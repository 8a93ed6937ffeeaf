/*
 * Static wrappers over the Google Play connection and runtime permissions. The ID and the email
 * are read only while the connection state is connected, and are otherwise empty strings. The
 * permission check returns false for every permission, and a permission request only logs the
 * names it was given.
 */
using UnityEngine;

// Google Play sign-in through Android Native's GooglePlayConnection, and runtime permissions.
public class MyGooglePlay : Singleton<MyGooglePlay>
{
	public const string Google1stTimeSignInKey = "Google1stTimeSignIn";

	public static void ConnectToGooglePlay ()
	{
		GooglePlayConnection.instance.connect ();
	}

	public static void DisconnectedFromGoogle ()
	{
		GooglePlayConnection.instance.disconnect ();
	}

	public static bool IsConnectedToGooglePlay ()
	{
		return GooglePlayConnection.state == GPConnectionState.STATE_CONNECTED;
	}

	public static string GetGooglePlayID ()
	{
		return IsConnectedToGooglePlay () ? GooglePlayManager.instance.player.playerId : string.Empty;
	}

	public static string GetGooglePlayEmail ()
	{
		return IsConnectedToGooglePlay () ? GooglePlayManager.instance.currentAccount : string.Empty;
	}

	// Runtime permissions belong to the device; none is granted here.
	public static bool IsPermissionGranted (string permission)
	{
		return false;
	}

	public void RequestPermissions (string[] permissions)
	{
		Debug.Log ("RequestPermissions: " + string.Join (", ", permissions));
	}
}

using UnityEngine;

// Notices the device shows later, when the game is closed; there is no notification service here.
public class LocalNotificationManager
{
	public enum NotificationType { BuildingUpgradeReady }

	public void AddNotification (NotificationType type, int seconds, string name)
	{
		Debug.Log ("Local notification in " + seconds + "s: " + type + " " + name);
	}
}

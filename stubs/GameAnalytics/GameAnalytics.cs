// Stand-in for the GameAnalytics SDK: the game's events and user id are accepted and recorded nowhere.
namespace GameAnalyticsSDK
{
	public static class GameAnalytics
	{
		public class Settings
		{
			public void SetCustomUserID(string customID) { }
		}

		public static readonly Settings SettingsGA = new Settings();

		public static void NewDesignEvent(string eventName) { }

		public static void NewBusinessEventGooglePlay(string currency, int amount, string itemType, string itemId, string cartType, string receipt, string signature) { }
	}
}

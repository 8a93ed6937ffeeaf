using System.Collections;
using UnityEngine;

// Holds the game-wide managers (village data, building materials, local notifications) and loads the reference data.
public class Manager : MonoBehaviour
{
	static Manager instance;

	public static GameData gameData;
	public static MaterialManager materialManager = new MaterialManager ();
	public static LocalNotificationManager notificationManager = new LocalNotificationManager ();

	public static Manager Instance {
		get {
			if (instance == null) {
				instance = FindObjectOfType (typeof(Manager)) as Manager;
				if (instance == null) instance = new GameObject ("Manager").AddComponent<Manager> ();
				DontDestroyOnLoad (instance.gameObject);
			}
			return instance;
		}
	}

	const string REFERENCE_FILE = "References";

	// Run before the first connection: the reference tables are read (the balancer's copy, else the one shipped), the
	// store's products are set up (UIManager's gem packs read them), and the other components get a frame to start.
	public IEnumerator Init ()
	{
		if (InAppBillingAndroid.strGems == null) InAppBillingAndroid.Init ();   // once: it subscribes the store's events
		if (gameData == null) gameData = gameObject.AddComponent<GameData> ();
		string data = TextFileManager.LoadFromFile (REFERENCE_FILE);
		if (data.Length == 0) {
			TextAsset shipped = Resources.Load ("Datafiles/" + REFERENCE_FILE, typeof(TextAsset)) as TextAsset;
			data = shipped == null ? string.Empty : shipped.text;
		}
		BuildingReference.Init (data);
		SoldierReference.Init (data);
		HeroSkillReference.Init (data);
		TrophyReference.Init (data);
		yield return null;
	}
}

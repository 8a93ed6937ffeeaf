using UnityEngine;

// The game's install and revenue tracking (Adjust); no tracker here, the events are logged.
public class MyAdjust
{
	public const string AdjustLogPrefKey = "AdjustLog";

	// The tracker's last attribution answer, sent once with the next save.
	public static string LastResponseData;

	static MyAdjust instance;

	public static MyAdjust Instance {
		get {
			if (instance == null) instance = new MyAdjust ();
			return instance;
		}
	}

	public void EventLogin () { Track ("login"); }
	public void EventFinishTutorial () { Track ("finish_tutorial"); }
	public void EventDiwanLevel (int level) { Track ("diwan_level_" + level); }

	public void AddPackage (string productId, float revenue)
	{
		Track ("purchase " + productId + " " + revenue);
	}

	void Track (string e)
	{
		Debug.Log ("Adjust event: " + e);
	}
}

using UnityEngine;

// Runs the game scene: makes one screen at a time (splash, village, fight, another's village) and drives it each frame.
public class Director : MonoBehaviour
{
	// The splash is no screen to come back to: it shares NONE's id, so the first screen after it sees a cold start.
	public enum ScreenId { NONE = 0, SPLASH = 0, GAME, FIGHT, VIEW_OTHER }
	public enum ScreenType { SPLASH, GAME, FIGHT, VIEW_OTHER }

	const float JUST_ACTIVE_SECONDS = 2f;

	public static Director Instance;

	public ScreenDim screenDim;
	public BaseScreen currentScreen;
	public int currentScreenId = (int)ScreenId.NONE;
	public int previousId = (int)ScreenId.NONE;
	public bool justBecomeActive, shouldCheckForReload;

	UniTouch[] touches = new UniTouch[TouchController.MAX_TOUCHES];
	int numTouches;
	float pausedAt;

	public BaseScreen CurrentScreen {
		get { return currentScreen; }
	}

	void Awake ()
	{
		Instance = this;
	}

	void Start ()
	{
		if (screenDim == null) screenDim = FindObjectOfType (typeof(ScreenDim)) as ScreenDim;
		SetScreen ((int)ScreenId.SPLASH);
	}

	void Update ()
	{
		numTouches = TouchController.Instance.ReadTouches (touches);
		if (currentScreen != null) currentScreen.DoUpdate (Time.deltaTime, touches, numTouches);
	}

	void FixedUpdate ()
	{
		if (currentScreen != null) currentScreen.DoFixedUpdate (Time.fixedDeltaTime, touches, numTouches);
	}

	void OnApplicationPause (bool paused)
	{
		if (paused) {
			pausedAt = Time.realtimeSinceStartup;
			return;
		}
		justBecomeActive = true;
		CancelInvoke ("EndJustBecomeActive");
		Invoke ("EndJustBecomeActive", JUST_ACTIVE_SECONDS);
		if (currentScreen != null) currentScreen.SetTimePaused (Time.realtimeSinceStartup - pausedAt);
	}

	void EndJustBecomeActive ()
	{
		justBecomeActive = false;
	}

	public void SetScreen (ScreenType type, params object[] inputs)
	{
		SetScreen ((int)type, inputs);
	}

	// The screen before is taken down with its atlases, then the new one is made and started with the inputs.
	public void SetScreen (int id, params object[] inputs)
	{
		if (currentScreen != null) {
			AtlasManager.Instance.DestroyWhenSwitchScene ((ScreenType)currentScreenId);
			Destroy ();
		}
		previousId = currentScreenId;
		currentScreenId = id;
		Global.isOnGameScreen = id == (int)ScreenId.GAME;
		Global.isOnFightScreen = id == (int)ScreenId.FIGHT;
		Global.isScreenLoaded = false;
		GameObject go = new GameObject ();
		switch ((ScreenId)id) {
		case ScreenId.SPLASH: currentScreen = go.AddComponent<SplashScreen> (); break;
		case ScreenId.GAME: currentScreen = go.AddComponent<GameScreen> (); break;
		case ScreenId.FIGHT: currentScreen = go.AddComponent<FightScreen> (); break;
		default: currentScreen = go.AddComponent<ViewOtherScreen> (); break;
		}
		go.name = currentScreen.GetType ().Name;
		go.transform.parent = transform.Find ("Container");
		AtlasManager.Instance.InitWhenSwitchScene ((ScreenType)id);
		currentScreen.Init (inputs);
	}

	public int GetPreviousScreenId ()
	{
		return previousId;
	}

	public bool IsSplashScreen ()
	{
		return currentScreenId == (int)ScreenId.SPLASH;
	}

	public bool IsGameScreen ()
	{
		return currentScreenId == (int)ScreenId.GAME;
	}

	public bool IsFightScreen ()
	{
		return currentScreenId == (int)ScreenId.FIGHT;
	}

	public bool IsViewOther ()
	{
		return currentScreenId == (int)ScreenId.VIEW_OTHER;
	}

	public void SwitchToGameScreen ()
	{
		SetScreen ((int)ScreenId.GAME);
	}

	// Takes the current screen down, as before a restart.
	public void Destroy ()
	{
		if (currentScreen == null) return;
		currentScreen.Destroy ();
		Destroy (currentScreen.gameObject);
		currentScreen = null;
	}

	// An alert's button: the game starts again.
	public void ScheduleRestartGame (string button)
	{
		CustomAlertManager.alertButtonClickedEvent -= ScheduleRestartGame;
		SFSConnector.Self.RestartGame (button);
	}

	// The player stayed idle too long: the connection is closed and an alert offers to reload.
	public void DisplayAnyBodyTherePopup ()
	{
		if (SFSConnector.Self.IsWaitingForRestart () || SFSConnector.Self.IsRestarting ()) return;
		SFSConnector.Self.WaitForRestart ();
		SFSConnector.Self.Disconnect ();
		CustomAlertManager.alertButtonClickedEvent += ScheduleRestartGame;
		MyAndroidPlugins.ShowAlert (Localization.instance.Get ("TextTakeBreak"), Localization.instance.Get ("TextOnlineTooLong"), Localization.instance.Get ("BtnReload"));
	}
}

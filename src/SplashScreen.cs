/*
 * Runs the startup splash and loading sequence and hands control to the game screen. Init builds
 * the loading UI and either plays the logo or skips it; either way GetResourceFiles starts once,
 * fetches the resource manifest with a timeout, updates assets and then waits in FinishedLoginSfs
 * for the server login. The logo fade or skip then leads to the language popup or
 * ChangeLoadingBackground, which starts bundle downloads and, once any chapter has finished, the
 * loading-bar tween. Update polls the shared flags (bundles loaded, chapter not running, loading
 * tween done, server time, account data, language chosen) and triggers the final progress tween
 * and the screen switch once.
 */
using System.Collections;
using System.Text.RegularExpressions;
using Boomlagoon.JSON;
using Games.Web;
using GameAnalyticsSDK;
using UnityEngine;
using System.Collections.Generic;
using System.Text;
using System;
using Encoding = System.Text.Encoding;

public class SplashScreen : BaseScreen
{			
	/// <summary>
	/// Longest wait for the resources response; past it GetResourceFiles reports a connection
	/// failure and stops.
	/// </summary>
	const float BALANCER_TIMEOUT = 60f; // In seconds
        
	//Loading
	private AsyncOperation async = null;// when loading a new Level (scene)
	private UISprite progressBar = null;
	private UILabel percentLabel = null;
	public UILabel loadingLabel = null;           
	/// <summary>
	/// Guards EventFadeOutLogoAnimation so GetResourceFiles is started only once, even if both the
	/// skip path and the logo timer reach it.
	/// </summary>
	public bool isFinishedLogoAnimation = false;
	
	/// <summary>
	/// Read and reset by Init: when set, the logo background turns black, the logo animation is
	/// skipped and the comic text shows.
	/// </summary>
	public static bool SkipDortefenScreen = false;
	
	private bool shouldSkipLogoAnimation = false;
	
	private UIPopupLanguage popupLanguage = null;
	private Transform loadingTransform = null;
	private Transform logoTransform = null;
	private UIPlayTween loadingPlayTween = null;
	private GameObject logoBackground = null;
	private UITexture loadingBackground = null;
	private UITexture loadingBackgroundTitle = null;
	private UITexture logo = null;
	/// <summary>
	/// Set by the loading tween's finish callback; Update will not switch scenes until it is true.
	/// </summary>
	public bool isFinishedLoadingAnimation = false;
	private ChapterManager chapterManager = null;
	/// <summary>
	/// Time.time when the resources request was sent, compared against BALANCER_TIMEOUT each frame.
	/// </summary>
	private float resourcesRequestStartAt = 0f;
	
	private GameObject loadingComicText = null;
	private UIAnchor percentLabelAnchor = null;
	private UIAnchor progressBarAnchor = null;
	private UIAnchor loadingBackgroundAnchor = null;
	private UIAnchor loadingBackgroundTextAnchor = null;
	private UIAnchor logoAnchor = null;
	public UILabel downloadingBarText = null;
	public UILabel notEnoughSpaceLabel = null;
	private GameObject dortefenLogoAnimation = null;

	/// <summary>
	/// Ensures a "Common" object and an AudioListener exist before anything else, creating each
	/// only if none is found, so repeated loads do not duplicate them.
	/// </summary>
	public override void Awake() {
		base.Awake();
		ServerConfig.Init();
		
		Global.isTablet = Utils.IsTablet();

		if (GameObject.Find("Common") == null) {
			GameObject comon = (GameObject)Instantiate(Resources.Load(prefabPath + "Engine/Common"));
			comon.name = "Common";
		}
		
		AudioListener audioListener = FindObjectOfType(typeof(AudioListener)) as AudioListener;
		if (audioListener == null) {
			GameObject listener = new GameObject("Listener", typeof(AudioListener));
		}
		PrefabReference.Init();
	}
	
	/// <summary>
	/// Resets fight and login state, instantiates the "Loading" prefab and caches its UI parts by
	/// hierarchy path; every Find here assumes that exact prefab layout.
	/// </summary>
	public override void Init(params object[] inputs) {
		Global.shouldPlayComic = false;
		
		MyAdjust.Instance.EventLogin();
		
		GameAnalytics.NewDesignEvent("Game Start");
		base.Init(inputs);
		MyPoolManager.Init();
		FightScreen.ResetStaticVars();
		Global.backFromFight = false;
		
		child = (GameObject)Instantiate(Resources.Load(prefabPath + "Loading"));
		child.name = "Loading";
		chapterManager = child.GetComponent <ChapterManager>();
		
		loadingTransform = child.transform.Find("Camera/Anchor/Panel/Bottom");
		loadingBackground = loadingTransform.Find("LoadingBarBackground").GetComponent<UITexture>();
		loadingBackgroundTitle = loadingTransform.Find("LoadingBackgroundTitle").GetComponent<UITexture>();
		loadingBackgroundAnchor = loadingTransform.Find("LoadingBarBackground").GetComponent<UIAnchor>();
		loadingBackgroundTextAnchor = loadingTransform.Find("LoadingBackgroundTitle").GetComponent<UIAnchor>();
		loadingPlayTween = loadingTransform.GetComponent<UIPlayTween>();	

		logoTransform = child.transform.Find("Camera/Anchor/Panel/MasterLogo");
		dortefenLogoAnimation = child.transform.Find("Camera/Anchor/Panel/MasterLogo/LogoAnimation").gameObject;
		logoBackground = logoTransform.Find("Background").gameObject;
		if (SkipDortefenScreen) {
			logoBackground.GetComponent<UISprite>().color = Color.black;
		} else {
			logoBackground.GetComponent<UISprite>().color = Color.white;
		}
		
		popupLanguage = child.transform.Find("Camera/Anchor/PopupLanguage").GetComponent<UIPopupLanguage>();
		progressBar = child.transform.Find("Camera/Anchor/Panel/Bottom/ProgressBar/Foreground").GetComponent<UISprite>();
		percentLabel = child.transform.Find("Camera/Anchor/Panel/Bottom/PercentLabel").GetComponent<UILabel>();
		percentLabel.autoFontSize = false;
		loadingLabel = child.transform.Find("Camera/Anchor/Panel/Label").GetComponent<UILabel>();
		notEnoughSpaceLabel = child.transform.Find("Camera/Anchor/Panel/NotEnoughSpaceLabel").GetComponent<UILabel>();
		percentLabelAnchor = percentLabel.gameObject.GetComponent<UIAnchor>();
		progressBarAnchor = child.transform.Find("Camera/Anchor/Panel/Bottom/ProgressBar").GetComponent<UIAnchor>();
		notEnoughSpaceLabel.gameObject.SetActive(false);
		downloadingBarText = child.transform.Find("Camera/Anchor/Panel/Bottom/TextAnchor/Label").GetComponent<UILabel>();
		progressBar.fillAmount = 0f;
		
		Utils.SetParent(thisTransform, child.transform);
		
		child.transform.Find("Camera/Anchor/Panel").GetComponent<LoadingScript>().Init();
		
		loadingComicText = child.transform.Find("Camera/Anchor/Panel/LoadingComicText").gameObject;

        NGUITools.SetActive (loadingLabel.gameObject, false);

		// The flag is cleared as soon as it is read, so only the next Init after it is set skips
		// the logo.
		if (SkipDortefenScreen) {
			SkipDortefenScreen = false;
			shouldSkipLogoAnimation = true;
			EventFadeOutLogoAnimation();
			loadingComicText.SetActive(true);
		} else {
			loadingComicText.SetActive(false);
			// Normal path: TweenLogo runs after 0.5 s and, 0.6 s later, EventFadeOutLogoAnimation
			// starts the resource request.
			Invoke("TweenLogo", 0.5f);
		}

		// Returns before bundles are initialised, so no download or bundle callback happens while
		// the quit message is shown.
		if (Global.sourceFileChanged) {
			//Display a message before closing the game
			DisplaySourceFileChanged();
			return;
		}		
		BundleManager.Init();
		// HandleOnCompleteBundle removes itself on its first call, so this subscription fires
		// once.
		BundleManager.OnComplete += HandleOnCompleteBundle;
		try {
			Singleton<LogManager>.Instance.SendLog();
		} catch (System.Exception e) {
			Debug.Log("Fail to send log");
		}
	}
	
	/// <summary>
	/// Runs as a coroutine. Clears the cache for old saved versions, requests the resource
	/// manifest, then branches on its errorCode; every failure path calls both connection-failure
	/// handlers and ends the coroutine.
	/// </summary>
	private IEnumerator GetResourceFiles() {
		// force server to update version, shouldn't remove
		// This hack use to update resource files when game play from submit server if user has same version. It will take time.
		if (string.Compare(ChapterManager.LastVersion, ServerConfig.Instance.Version) != 0)
		{
			// Only checked when the saved version differs from the server's; the saved version is
			// overwritten with the server's right after.
			Match m = Regex.Match(ChapterManager.LastVersion, @"^(?<year>\d+)\.(?<month>\d+)\.(?<day>\d+)(\.(?<server>\w+))?$");
			int forceClean = 20140325;
			int year = 2014;
			int month = 3;
			int day = 25;
			int.TryParse(m.Groups["year"].Value, out year);
			int.TryParse(m.Groups["month"].Value, out month);
			int.TryParse(m.Groups["day"].Value, out day);
			// For "15.7.3" this gives ((15*100)+7)*100+3 = 150703. If the pattern does not match,
			// TryParse writes 0 into each part, the result is 0, and the cache is always cleaned.
			int version = ((year * 100) + month) * 100 + day;
			ChapterManager.LastVersion = ServerConfig.Instance.Version;
			if (version <= forceClean) {
				Caching.CleanCache();
			}
		}

		// The URL carries the local asset checksum, and the response body is compressed JSON.
		WWW www = WebBrowser.SendRequest(new RequestInfor() {
			url = ServerConfig.Instance.GetResourcesRequestUrl(TextFileManager.GetAssetChecksum().ToString()),
			method = HttpRequestMethod.Get
		}, null);
		resourcesRequestStartAt = Time.time;
		// Polls once per frame; after more than BALANCER_TIMEOUT seconds the request is abandoned
		// as a failed connection.
		while (!www.isDone) {
			if (Time.time - resourcesRequestStartAt > BALANCER_TIMEOUT) {
				SFSConnector.Self.ForceHandleConnectionFailed();
				SFSConnector.Self.HandleConnectionFailed();
				yield break;
			}
			yield return null;
		}

		if (www.isDone && string.IsNullOrEmpty(www.error)) {
			try {
				string decryptedData = StringCompressor.Decompress(www.text);
				JSONObject json = JSONObject.Parse(decryptedData);
				int errorCode = json.GetInt("errorCode");
				// The maintenance (101) and invalid-version (22) branches do not end the
				// coroutine, so they also reach LoadBundleInfor and FinishedLoginSfs below.
				if (errorCode == 101) {
					//Maintenance
					Localization.instance.Init();
					loadingLabel.gameObject.SetActive(true);
					loadingLabel.color = Color.black;
					loadingLabel.effectStyle = UILabel.Effect.None;

					string maintainTimeString = json.GetString("maintainTime");
					string sTimeString = json.ContainsKey("st") ? json.GetString("st") : string.Empty;


					if(maintainTimeString == string.Empty || maintainTimeString == string.Empty || sTimeString == string.Empty)
					{
						loadingLabel.text = Localization.instance.Get("SERVER_UNDER_MAINTAINANCE");
					}
					else
					{
						// Both times are parsed from the response and the remaining minutes are
						// rounded up, so a gap of 90.5 minutes shows as 91.
						DateTime currentUTCtime = Convert.ToDateTime(sTimeString);
						DateTime maintainTime = Convert.ToDateTime(maintainTimeString);
						TimeSpan differTimeStamp = maintainTime.Subtract(currentUTCtime);
						int maintainMinutes = (int) Math.Ceiling(differTimeStamp.TotalMinutes);
						Debug.Log("## " + currentUTCtime + " " + maintainTime + " |||||||| " + maintainMinutes);
						string timeText = StringProcessor.GetProcessString("SERVER_UNDER_MAINTAINANCE_WITH_TIME", new string[] { "time" }, new string[] { maintainMinutes.ToString() });


						// Falls back to the plain message if the formatted string comes back
						// unchanged as its key, or if the maintenance time has already passed.
						if(timeText == "SERVER_UNDER_MAINTAINANCE_WITH_TIME" || maintainMinutes <= 0)
							timeText = Localization.instance.Get("SERVER_UNDER_MAINTAINANCE");

						loadingLabel.text = timeText;
					}
					
				} else if (errorCode == 22) {
					// Stores the store URL from the response before the invalid-version handler
					// runs.
					loadingLabel.gameObject.SetActive(false);
					
					ServerConfig.Instance.SetAppStoreUrl(json.GetString("appUrl"));
					
					Localization.instance.Init();
					
					//Invalid version. Please user update a newer version.
					SFSConnector.Self.HandleInvalidVersion();
				} else {
					loadingLabel.gameObject.SetActive(false);

					// A failed asset update is handled like a lost connection; only on success is
					// the server connector initialised.
					if (TextFileManager.UpdateAsset(json.GetObject("resources"))) {
						SFSConnector.Self.Init();
						Localization.instance.Init();
					} else {
						SFSConnector.Self.ForceHandleConnectionFailed();
						SFSConnector.Self.HandleConnectionFailed();
						yield break;
					}
				}

				// Waiting for login happens in a separate coroutine so this one can finish.
				BundleManager.LoadBundleInfor();
				notEnoughSpaceLabel.gameObject.SetActive(false);
				StartCoroutine(FinishedLoginSfs());
			} catch (System.Exception e) {
				Debug.Log(string.Format("Failed to update resource files: '{0}'", e.Message));
				SFSConnector.Self.ForceHandleConnectionFailed();
				SFSConnector.Self.HandleConnectionFailed();
				yield break;
			}
		} else {
			SFSConnector.Self.ForceHandleConnectionFailed();
			SFSConnector.Self.HandleConnectionFailed();
			yield break;	
		}
		
	}

	/// <summary>
	/// Plays the logo sound and animation, then schedules EventFadeOutLogoAnimation 0.6 s later.
	/// </summary>
	private void TweenLogo() {
		AudioManager.Instance.PlaySound("logoSound");
		NGUITools.SetActive(dortefenLogoAnimation, true);
		
		Invoke("EventFadeOutLogoAnimation", 0.6f);
	}
	
	/// <summary>
	/// Reached after the logo finishes or a language is picked. Shows the title texture only for
	/// non-English languages, starts bundle downloads and either starts the loading bar now or
	/// waits for the running chapter to finish.
	/// </summary>
	public void ChangeLoadingBackground() {
		AtlasManager.Instance.InitLoadingBackground();

		if(Localization.instance.currentLanguage == "English")
		{
			loadingBackgroundTitle.gameObject.SetActive(false);
			Director.Instance.screenDim.loadingBackgroundTitle.gameObject.SetActive(false);
		}
		else
		{
			loadingBackgroundTitle.gameObject.SetActive(true);
			Director.Instance.screenDim.loadingBackgroundTitle.gameObject.SetActive(true);
		}
		//Bundle download set
		BundleManager.StartupDownload();
		BundleManager.OnComplete += (object sender, EventArgs e) => {
			if(BundleManager.IsLoaded)
			{
			}
		};
		chapterManager.Init();
		if (!ChapterManager.IsRunning) {
			StartDownloadBundle();
		} else {
			loadingComicText.SetActive(false);
            // Clearing the delegate first leaves StartDownloadBundle as the only listener; it
            // unsubscribes itself when called.
            ChapterManager.onChapterCompleted = null;
			ChapterManager.onChapterCompleted += StartDownloadBundle;
            // Keeps the server session alive every 90 s while the chapter plays;
            // SwitchToGameScreen cancels it.
            InvokeRepeating("Ping", 90, 90);
		}
	}

	private void Ping() {
        if ((SFSConnector.Self != null) && SFSConnector.Self.IsLoggedIn()) {
            SFSConnector.Self.Ping();
        }
	}
	
	/// <summary>
	/// Starts the loading-bar tween, whose finish sets isFinishedLoadingAnimation, and
	/// re-initialises the anchors so the bar lays out after being shown.
	/// </summary>
	public void StartDownloadBundle() {
        ChapterManager.onChapterCompleted -= StartDownloadBundle;

		GameAnalytics.NewDesignEvent("Loading Screen Started");
		
		EventDelegate.Add(loadingPlayTween.onFinished, new EventDelegate.Callback(EventFinishLoadingAnimation));		
		loadingPlayTween.Play(true);
		downloadingBarText.text = Localization.instance.Get("Connecting_To_Server");
		progressBarAnchor.Init();
		percentLabelAnchor.Init();
		loadingBackgroundAnchor.Init();
		loadingBackgroundTextAnchor.Init();
	}
	
	private void EventFinishLoadingAnimation() {
		isFinishedLoadingAnimation = true;
	}

	private void EventFadeOutLogoAnimation() {
		
		if (!isFinishedLogoAnimation) {
			isFinishedLogoAnimation = true;
			StartCoroutine(GetResourceFiles());
		}
	}

	/// <summary>
	/// Fades the logo background and three logo parts to black over 0.2 s; only the background
	/// tween's finish continues the sequence.
	/// </summary>
	private void EventFadeOutLogoAnimationCallback() {
		TweenColor t1 = TweenColor.Begin(logoBackground, 0.2f, Color.black);
		TweenColor t2 , t3 , t4  = null;
		
		t2 = TweenColor.Begin(logoTransform.Find("LogoAnimation/Dortefen").gameObject, 0.2f, Color.black);
		t3 = TweenColor.Begin(logoTransform.Find("LogoAnimation/Moving/Bulb").gameObject, 0.2f, Color.black);
		t4 = TweenColor.Begin(logoTransform.Find("LogoAnimation/Moving/Mask").gameObject, 0.2f, Color.black);
		EventDelegate.Add(t1.onFinished, new EventDelegate.Callback(EventFinishLogoAnimation));
	}
	
	private void EventFinishLogoAnimation() {
		NGUITools.SetActive(logoTransform.gameObject, false);
		Invoke("EventFinishLogoAnimationCallback", 0.1f);
	}

	/// <summary>
	/// New players and players with no saved language get the language popup; everyone else goes
	/// straight to ChangeLoadingBackground.
	/// </summary>
	private void EventFinishLogoAnimationCallback()
	{
		if (SFSConnector.Self.IsNewGame())
		{
			OpenPopupLanguage();
		}
		else if (!AccountManager.IsSelectedLanguage())
		{
			OpenPopupLanguage();
		}
		else
		{
			ChangeLoadingBackground();
		}
	}
	
	/// <summary>
	/// Waits, one frame at a time, until the server reports a login, then continues the logo
	/// sequence. It fades the logo out or, if it was skipped in Init, goes directly to the language
	/// check.
	/// </summary>
	private IEnumerator FinishedLoginSfs() {
		while (!SFSConnector.Self.IsLoggedIn()) {
			yield return null;
		}
		if (shouldSkipLogoAnimation) {
			EventFinishLogoAnimationCallback();
		} else {
			EventFadeOutLogoAnimationCallback();
		}
		
		yield break;
	}

	/// <summary>
	/// On bundle completion, restarts the game if the server connection has dropped.
	/// </summary>
	private void HandleOnCompleteBundle(object obj, EventArgs e)
	{
		BundleManager.OnComplete -= HandleOnCompleteBundle;
		BundleManager.downloadingBundles = false;
		if(!SFSConnector.Self.IsConnected())
		{
			SFSConnector.Self.RestartGame(Localization.instance.Get("TextYes"));
			SFSConnector.Self.WaitForRestart();
		}
	}

	public void OpenPopupLanguage() {
		popupLanguage.Init();
	}
	
	private int? runningScene;
    private static EventHandler bsb;

    public bool selectedLanguage = true;

	private void OnApplicationPause(bool pause) {
		if (pause) {	
			runningScene = Application.loadedLevel;
	    }
	}

	/// <summary>
	/// Shows the data-changed popup, hides the progress bar and quits the application 3 s later.
	/// </summary>
	public void DisplaySourceFileChanged()
	{
		NGUITools.SetActive(child.transform.Find("Camera/Anchor/Panel/Bottom/PopupDataChanged").gameObject, true);
		NGUITools.SetActive(progressBar.gameObject, false);
		StartCoroutine(ForceQuit());
	}

	IEnumerator ForceQuit()
	{
		yield return new WaitForSeconds(3f);
		Application.Quit();
	}

	/// <summary>
	/// Cancels the keep-alive ping before switching, so it does not keep running on the game
	/// screen.
	/// </summary>
	IEnumerator SwitchToGameScreen()
	{
        if (IsInvoking("Ping")) {
            CancelInvoke("Ping");
        }
		yield return new WaitForSeconds(0.1f);
		Director.Instance.SwitchToGameScreen();
	}

	private bool shouldSwitchScene = true;

	void Update() {
		// Switches at most once: shouldSwitchScene is cleared before the 0.2 s tween that fills
		// the bar from its current value to 1.
		if (shouldSwitchScene && BundleManager.IsLoaded && !ChapterManager.IsRunning && isFinishedLoadingAnimation) {
			if (SFSConnector.serverTime != null && AccountManager.isDataLoaded && selectedLanguage) {
				shouldSwitchScene = false;
				
				downloadingBarText.text = Localization.instance.Get("LoadingBarText_loadingData");
				LeanTween.value(progressBar.gameObject, DoUpdateProgress, progressBar.fillAmount, 1f, 0.2f).setOnComplete(DoUpdateProgressComplete);
			}
		}
		
		if (async != null) {
			if (async.progress >= 0.9f) {
				progressBar.fillAmount = 1f;
				async.allowSceneActivation = true;
			} else {
				// Maps scene-load progress onto the upper half of the bar; progress 0.4 gives a
				// fill of 0.7 and the label "70%".
				progressBar.fillAmount = (((float) async.progress * 0.5f) + 0.5f);
				percentLabel.text = ((int) (async.progress * 50) + 50) + "%";
			}
		}
	}

	/// <summary>
	/// LeanTween callback; 0.375 shows as "37%" because the cast truncates.
	/// </summary>
	private void DoUpdateProgress(float amount)
	{
		progressBar.fillAmount = amount;
		percentLabel.text = ((int) (amount * 100)) + "%";
	}

	private void EventFinishFadeOutLoading(string data)
	{
		Director.Instance.screenDim.callbackEvent -= EventFinishFadeOutLoading;

		StartCoroutine(SwitchToGameScreen());

	}

	private void DoUpdateProgressComplete()
	{
		// Sets the bar back to 80% while the dim panel's loading view takes over, then starts the
		// delayed switch to the game screen.
		progressBar.fillAmount = 0.8f;
		percentLabel.text = "80%";
		Director.Instance.screenDim.ShowLoadingPanel();
		
		StartCoroutine(SwitchToGameScreen());
	}
}

/*
 * Downloads named asset bundle packs through Unity's version-keyed cache, keeps loaded ones in a
 * static name-to-bundle dictionary, and resolves asset loads against those bundles before falling
 * back to Resources. Init finds or creates the single persistent component, clears every static
 * event and subscribes HandleBundleComplete; the public entry points start coroutines on that
 * instance, so nothing runs before Init. A pack-list run fills downloadList and downloadedList,
 * and DownloadBundles hands the list to coroutines that fetch packs in turn via _DownloadBundle.
 * Each finished pack raises OnBundleComplete, which shrinks downloadedList until IsLoaded is set
 * and OnComplete fires.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;

/// <summary>
/// Bundle manager. Script to manage downloading and caching the asset bundles.
/// Downloaded bundles are kept in memory for quick access to assets. Remember to call
/// UnloadBundle when the bundles are no longer needed, so they can free up memory.
/// Can be used to download and cache cross-platform iPhone, Android and Webplayer bundles.
/// </summary>
///
public class BundleManager : MonoBehaviour
{

    /** Bundle Infor Keys */
    private const string KEY_URL                 = "base_url";
    /// <summary>
    /// Formatted with pack name, then platform string: pack "hdui" on Android gives the key
    /// "hdui_Android_version"; KEY_SIZE follows the same pattern for the byte size.
    /// </summary>
    public const string KEY_VERSION             = "{0}_{1}_version";
    public const string KEY_SIZE                = "{0}_{1}_size";
	private const string KEY_PRELOAD             = "{0}_{1}_preload";
    /// <summary>
    /// Arguments are the base URL without a trailing slash, pack name, version and platform, so
    /// base "B", pack "audio", version 3 on Android give "B/audio_3_Android.upk".
    /// </summary>
    private const string URL_FORMAT              = "{0}/{1}_{2}_{3}.upk";
    /// <summary>
    /// Placeholders start at {1}, so passing the same four arguments as URL_FORMAT yields only the
    /// file name, e.g. "audio_3_Android.upk".
    /// </summary>
    public const string FILENAME_FORMAT         = "{1}_{2}_{3}.upk";
    private const string DOWNLOAD_FORMAT         = "Download {0} of {1}: {2}% - ({3})";

    private const int NUM_THREADS               = 2;
    public const string PUBLIC_BUNDLE_SERVER = "http://bundles.example";

    /// <summary>
    /// OnBundleComplete fires per pack that reaches the end of _DownloadBundle, OnComplete when
    /// downloadedList empties, and OnAllBundleComplete when a pack-list coroutine ends; Init clears
    /// all of them.
    /// </summary>
    public static event System.EventHandler OnComplete;
    public static event System.EventHandler OnBundleComplete;
    public static event System.EventHandler OnError;
    public static event System.EventHandler OnProgress;
	public static event System.EventHandler OnAllBundleComplete;
    /// <summary>
    /// Shared by every running download coroutine, so it holds the outcome of whichever pack
    /// finished most recently; _DownloadBundles reads it right after each pack to decide whether to
    /// abort.
    /// </summary>
    public static bool LastError { get; private set; }
    /// <summary>
    /// Set once every pack of the current list has reported completion; Init returns early while it
    /// is true, and LoadBundle downloads wait for it.
    /// </summary>
    public static bool IsLoaded { get; set; }

    private Transform progressBar       = null;
    private UILabel percentLabel        = null;

    /// <summary>
    /// True from the start of a pack-list run until that run's OnComplete handler runs.
    /// </summary>
    public static bool downloadingBundles       = false;
    private static bool downloadingExtension    = false;
    /// <summary>
    /// downloadList keeps pack order so the progress handler can map a pack name to its slot in
    /// progresses; downloadedList starts as a copy and loses each name as its pack completes.
    /// </summary>
    private static List<string> downloadList;
    private static List<string> downloadedList;
    private static Dictionary<string, int> bhr;

    /** Threading lock object **/
    private static readonly object _Lock        = new object();

    // List of asset bundles for different resolution
    private static readonly string[] HD_PACKS   = new string[4] { "audio", "hdui", "hdres01", "hdres03" };
    /// <summary>
    /// HD_PACKS plus HD_XPACKS make up exactly this list; the first start fetches only HD_PACKS and
    /// later starts fetch all six.
    /// </summary>
    public static readonly string[] HD_FULL_PACKS   = new string[6] { "audio", "hdui", "hdres01", "hdres02", "hdres03", "hdres04" };
    private static readonly string[] HD_XPACKS  = new string[2] { "hdres02", "hdres04" };
    /// <summary>
    /// The UHD lists mirror the HD ones and are chosen whenever either screen dimension is at least
    /// 2048 pixels.
    /// </summary>
    private static readonly string[] UHD_PACKS  = new string[4] { "audio", "uhdui", "uhdres01", "uhdres03" };
    public static readonly string[] UHD_FULL_PACKS  = new string[6] { "audio", "uhdui", "uhdres01", "uhdres02", "uhdres03", "uhdres04" };
    private static readonly string[] UHD_XPACKS = new string[2] { "uhdres02", "uhdres04" };

	/// <summary>
	/// Fetched after the extension packs with loading turned off, so they end up only in the disk
	/// cache.
	/// </summary>
	private static readonly string[] COMIC_PACKS  = new string[3] { "pack04", "pack06", "pack09" };

    /** Bundle dictionary which will contains all loaded asset bundles. Can also use a List, but Dictionary is easier to unload bundles dynamically **/
    private static readonly Dictionary<string, AssetBundle> Bundles     = new Dictionary<string, AssetBundle>();
    /** Bundle infor dictionary which will contains all loaded asset bundles' information, such as name, version, size (in bytes) **/
    private static readonly Dictionary<string, string> BundleInfors     = new Dictionary<string, string>();

    /** Static Instance **/
    private static BundleManager _Instance;
    /** Cached number of download **/
    private static int numDownloads = 0;
    /** Cached pacth download ratio in overall progressing **/
    private static List<float> progresses   = new List<float>();
    /// <summary>
    /// Mean of the progresses entries, from 0 to 1, recomputed on every progress event of a startup
    /// run.
    /// </summary>
    private static float currentProgress    = 0.0f;

    /** Encapsulates results from Async requests **/
    public sealed class AsyncRequestResult
    {
        /** Downloading bundle dictionary, which might be used by the others clases **/
        private readonly AssetBundleRequest _AssetBundleRequest;
        private readonly ResourceRequest _ResourceRequest;


        /// <summary>
        /// Each instance wraps exactly one request and the other field stays null; the getters
        /// below check the bundle request first.
        /// </summary>
        public AsyncRequestResult(AssetBundleRequest assetBundleRequest)
        {
            _AssetBundleRequest = assetBundleRequest;
        }

        public AsyncRequestResult(ResourceRequest resourceRequest)
        {
            _ResourceRequest = resourceRequest;     
        }

        public AssetBundleRequest bundleRequest
        {
            get
            {
                return _AssetBundleRequest;
            }
        }

        public ResourceRequest resourceRequest
        {
            get
            {
                return _ResourceRequest;
            }
        }

        /// <summary>
        /// With neither request set the result counts as done, and asset then returns null.
        /// </summary>
        public bool isDone
        {
            get
            {
                if (_AssetBundleRequest != null)
                {
                    return _AssetBundleRequest.isDone;
                }
                else if (_ResourceRequest != null)
                {
                    return _ResourceRequest.isDone;
                }

                return true;
            }
        }

        public Object asset
        {
            get
            {
                // Returns null until the wrapped request reports done.
                if (!isDone) return null;

                if (_AssetBundleRequest != null)
                {
                    return _AssetBundleRequest.asset;
                }
                else if (_ResourceRequest != null)
                {
                    return _ResourceRequest.asset;
                }

                return null;
            }
        }

    }

    /// <summary>
    /// Each accessor locks on the instance so progress and isDone can be written and read from
    /// different threads; Data hands back the same dictionary given to the constructor, and its
    /// contents are not guarded by that lock.
    /// </summary>
    private class AsyncResult
    {
        /** Some properties of the downloaded bundle **/
        private float _progress;
        private bool _isDone;
        private readonly Dictionary<string, object> _Data;

        public AsyncResult(Dictionary<string, object> data)
        {
            _Data = data;
        }

        public float progress
        {
            get
            {
                lock (this)
                {
                    return _progress;
                }
            }

            internal set
            {
                lock (this)
                {
                    _progress = value;
                }
            }
        }

        public bool isDone
        {
            get
            {
                lock (this)
                {
                    return _isDone;
                }
            }

            internal set
            {
                lock (this)
                {
                    _isDone = value;
                }
            }
        }

        public Dictionary<string, object> Data
        {
            get
            {
                lock (this)
                {
                    return _Data;
                }
            }
        }
    }

    /// <summary>
    /// Returns the instance of the BundleManager loader class.
    /// </summary>
    /// <value></value>
    public static BundleManager Instance
    {
        get
        {
            // Monitor locks are reentrant, so reading Instance inside code that already holds
            // _Lock on the same thread does not block.
            lock (_Lock)
            {
                return _Instance;
            }
        }
        
        set
        {
            lock (_Lock)
            {
                _Instance = value;
            }
        }
    }
    
    /// <summary>
    /// Startup downloads the 3 packs.
    /// </summary>
    /// <returns></returns>
    private IEnumerator _StartupDownload()
    {
        // The whole setup runs under _Lock and before the first yield, so it completes inside the
        // StartCoroutine call; C# does not allow a yield inside a lock.
        lock (_Lock)
        {
            LastError   = false;

            // Must precede DownloadBundles, because GetPackUrl reads the base URL from
            // BundleInfors.
            LoadBundleInfor();

            // Progress event
            OnProgress  += delegate(object sender, System.EventArgs e)
            {
                // The pack's slot in progresses is updated and currentProgress recomputed as their
                // mean over numDownloads; four packs at 1, 1, 0.5 and 0 give 0.625.
                EventProgressArg ea = e as EventProgressArg;

                string packname = ea.PackageName;
                int i = downloadList.IndexOf(packname);
                if (i != -1)
                {
                    progresses[i] = ea.Progress;
                    currentProgress = 0;
                    string message = "";
                    for (int j = 0; j < progresses.Count; ++j)
                    {
                        message += progresses[j] + "-";
                        currentProgress += progresses[j];
                    }
                    currentProgress /= numDownloads;
                }

                // UI updates happen only on the splash screen; the label and bar transforms are
                // looked up once and cached in fields.
                if (Director.Instance.IsSplashScreen() && e != null)
                {
                    if (percentLabel == null && Director.Instance.currentScreen != null && Director.Instance.currentScreen.transform.Find("Loading/Camera/Anchor/Panel/Bottom/PercentLabel") != null)
                    {
                        percentLabel = Director.Instance.currentScreen.transform.Find("Loading/Camera/Anchor/Panel/Bottom/PercentLabel").GetComponent<UILabel>();
                        percentLabel.autoFontSize = false;
                    }

                    // Set value bar
                    if (progressBar == null && Director.Instance.currentScreen != null)
                    {
                        progressBar = Director.Instance.currentScreen.transform.Find("Loading/Camera/Anchor/Panel/Bottom/ProgressBar/Foreground");
                    }
                    if (progressBar != null)
                    {
                        UISprite pBar = progressBar.GetComponent<UISprite>();
                        if (pBar != null)
                        {
                            // Startup downloads fill only the first half of the bar: 0.625 gives a
                            // fill of 0.3125, and the label shows (int)31.25, i.e. 31%.
                            pBar.fillAmount = currentProgress * 0.5f;
                            UIVariables.AddVar("packetName", GetCurrentPacketName(packname));
                            if ((Director.Instance.currentScreen as SplashScreen) != null && (Director.Instance.currentScreen as SplashScreen).downloadingBarText != null)
                            {
                                (Director.Instance.currentScreen as SplashScreen).downloadingBarText.text = StringProcessor.GetProcessString("LoadingBarText", true);
                            }
                        }
                    }

                    // Set label
                    if (percentLabel != null)
                    {
                        percentLabel.text = (int)(currentProgress * 50) + "%";
                    }

                }
                
            };

            // Error event handler
            OnError = null;
            // OnError is reset first so only this handler runs. On Android splash screens a failed
            // pack shows an alert whose button quits the app, except for errors saying the content
            // is already loaded from another bundle.
            OnError += delegate(object sender, System.EventArgs e)
            {
                EventProgressArg ea = e as EventProgressArg;
                string errorMessage = ea.ErrorMessage ?? string.Empty;
                if (Director.Instance.IsSplashScreen() && !errorMessage.Contains("A file of the same name is already loaded from another AssetBundle")
                    && !errorMessage.Contains("loaded because another AssetBundle with the same files is already loaded")
                    && Application.platform == RuntimePlatform.Android)
                {
                    CustomAlertManager.alertButtonClickedEvent += delegate(string button)
                    {
                        Application.Quit();
                    };
                    MyAndroidPlugins.ShowAlert("Error", "Download failed. Please check your internet connection and try again.", "Exit");
                }

            };

            // First start fetches the four-pack set and later starts the six-pack set; a 1536x2048
            // screen picks a UHD list because its height reaches 2048.
            string[] downloads   = null;
            if (ChapterManager.IsFirstStart)
            {
                downloads               = (Screen.width >= 2048 || Screen.height >= 2048) ? UHD_PACKS : HD_PACKS;
            }
            else
            {
                downloads               = (Screen.width >= 2048 || Screen.height >= 2048) ? UHD_FULL_PACKS : HD_FULL_PACKS;
            }

            // Two copies of one list: downloadList stays fixed for progress indexing, while
            // HandleBundleComplete empties downloadedList.
            downloadList            = new List<string>(downloads);
            downloadedList          = new List<string>(downloads);

            // Init progress bar's numDownloads
            numDownloads            = downloadList.Count;
            progresses.Clear();
            for (int i = 0; i < downloadList.Count; i++)
            {
                progresses.Add(0.0f);
            }
            currentProgress         = 0.0f;

            Screen.sleepTimeout     = SleepTimeout.NeverSleep;
            // One coroutine fetches the packs in order, keeping each loaded bundle, and goes on
            // past failures because exitiferror is false.
            DownloadBundles(1, downloads, true, false, 0.1f, ThreadPriority.Low);
            downloadingBundles      = true;

            // Complete event handler
            OnComplete += delegate(object sender, System.EventArgs e)
            {
                // Runs when HandleBundleComplete empties downloadedList, restoring the system
                // sleep setting that was disabled while downloading.
                Screen.sleepTimeout     = SleepTimeout.SystemSetting;
                downloadingBundles      = false;
            };
        }

        yield break;
    }

    private IEnumerator _DownloadExtensionPacks()
    {
        lock (_Lock)
        {
            LastError                   = false;

            LoadBundleInfor();

            // Clearing OnProgress, OnError and OnComplete drops the startup handlers, so extension
            // downloads drive no UI and show no alert; HandleBundleComplete stays subscribed, so
            // OnComplete still fires once both packs report.
            OnProgress                  = null;

            // Error event handler
            OnError                     = null;

            // Complete event handler
            OnComplete                  = null;
            // Chains the comic packs after the extension packs: _DownloadBundles invokes and
            // clears this handler when its list ends.
            OnAllBundleComplete         = delegate(object sender, System.EventArgs e)
            {
                DownloadComicPacks();
            };

            string[] downloads   = null;
            // Only the two packs missing from the first-start set are fetched, e.g. hdres02 and
            // hdres04 on screens below 2048.
            downloads               = (Screen.width >= 2048 || Screen.height >= 2048) ? UHD_XPACKS : HD_XPACKS;

            downloadList            = new List<string>(downloads);
            downloadedList          = new List<string>(downloads);

            // Init progress bar's numDownloads
            numDownloads            = downloadList.Count;
            progresses.Clear();
            for (int i = 0; i < downloadList.Count; i++)
            {
                progresses.Add(0.0f);
            }
            currentProgress         = 0.0f;

            Screen.sleepTimeout     = SleepTimeout.NeverSleep;
            DownloadBundles(1, downloads, true, false, 0.1f, ThreadPriority.Low);
            downloadingBundles      = true;

            // Complete event handler
            OnComplete              += delegate(object sender, System.EventArgs e)
            {
                Screen.sleepTimeout     = SleepTimeout.SystemSetting;
                downloadingBundles      = false;
            };
        }

        yield break;
    }

	private IEnumerator _DownloadComicPacks()
	{
		lock (_Lock)
		{
			LastError                   = false;
			
			LoadBundleInfor();
			
			OnProgress                  = null;
			// Error event handler
			OnError                     = null;
			
			// Complete event handler
			OnComplete                  = null;
			
			string[] downloads   = null;
			downloads               = COMIC_PACKS;
			
			downloadList            = new List<string>(downloads);
			downloadedList          = new List<string>(downloads);
			
			// Init progress bar's numDownloads
			numDownloads            = downloadList.Count;
			progresses.Clear();
			for (int i = 0; i < downloadList.Count; i++)
			{
				progresses.Add(0.0f);
			}
			currentProgress         = 0.0f;
			
			Screen.sleepTimeout     = SleepTimeout.NeverSleep;
			// preload is false here, so each comic bundle is unloaded right after download and
			// kept only in Unity's cache.
			DownloadBundles(1, downloads, false, false, 0.1f, ThreadPriority.Low);
			downloadingBundles      = true;

			// Complete event handler
			OnComplete              += delegate(object sender, System.EventArgs e)
			{
				Screen.sleepTimeout     = SleepTimeout.SystemSetting;
				downloadingBundles      = false;
			};
		}
		
		yield break;
	}

    /// <summary>
    /// Maps a pack code to a localized loading-bar label: audio and both UI packs have their own
    /// keys, and every other code, including resource and comic packs, gets the resources label.
    /// </summary>
    private string GetCurrentPacketName(string packetCode)
    {
        switch (packetCode)
        {
            case "audio":
                return Localization.instance.Get("DOWNLOADING_PACKET_AUDIO", false);
            case "hdui":
            case "uhdui":
                return Localization.instance.Get("DOWNLOADING_PACKET_UI", false);
            default:
                return Localization.instance.Get("DOWNLOADING_PACKET_RESOURCES", false);
        }
    }

    /// <summary>
    /// OnDestroy and OnApplicationQuit both release every loaded bundle; the nested lock inside
    /// Cleanup is fine because Monitor locks are reentrant.
    /// </summary>
    private void OnDestroy()
    {
        lock (_Lock)
        {
            Cleanup();
        }
    }

    private void OnApplicationQuit()
    {
        lock (_Lock)
        {
            Cleanup();
        }
    }
    
    private void Cleanup()
    {
        lock (_Lock)
        {
            // Clearing _Instance makes the static entry points do nothing until Init runs again.
            _Instance = null;
            
            if (Bundles != null)
            {
                foreach (string bundle in Bundles.Keys)
                {
                    // Unload(true) also destroys objects already loaded from the bundle; Bundles
                    // is cleared only after the loop, since removing entries while enumerating its
                    // keys would throw.
                    Bundles[bundle].Unload(true);
                }
                
                Bundles.Clear();
            }
        }
    }
    
    /// <summary>
    /// Initialize this instance.
    /// </summary>
    public static void Init()
    {
        // All events are cleared even when IsLoaded is true, in which case the method returns
        // before HandleBundleComplete is subscribed again.
        OnProgress          = null;
        OnError             = null;
        OnComplete          = null;
        OnAllBundleComplete = null;
        OnBundleComplete    = null;

        lock (_Lock)
        {
            if (IsLoaded) return;

            Caching.maximumAvailableDiskSpace   = (Screen.width >= 2048 || Screen.height >= 2048) ? 838860800L : 419430400L; // 800Mb/400Mb

            IsLoaded = false;
            // Expiration delay of cached bundles, after 15 days, we will redownload the bundles.
            Caching.expirationDelay = 15 * 86400;
            // Reuses a scene object named BundleManager when one exists, otherwise creates one
            // carrying the component and marks it to survive scene loads.
            if (_Instance == null)
            {
                GameObject gameObject       = GameObject.Find(typeof(BundleManager).Name);
                if (gameObject == null)
                {
                    gameObject              = new GameObject(typeof(BundleManager).Name, new System.Type[] { typeof(BundleManager) });
                    DontDestroyOnLoad(gameObject);
                }

                _Instance   = gameObject.GetComponent<BundleManager>();

            }
            
            // Subscribed after the events were cleared above, so one HandleBundleComplete handler
            // is attached per Init that gets this far.
            OnBundleComplete    += HandleBundleComplete;
        }
    }

    /// <summary>
    /// Handles the bundle complete.
    /// </summary>
    /// <param name='sender'>
    /// Sender.
    /// </param>
    /// <param name='e'>
    /// E.
    /// </param>
    private static void HandleBundleComplete(object sender, System.EventArgs e)
    {
        // Names not in downloadedList, including repeats of one already removed, are ignored, so
        // OnComplete fires once per list; a pack counts as done here even when its event carries
        // an error, so IsLoaded can become true after failures.
        EventProgressArg ea     = e as EventProgressArg; 
        int i                   = downloadedList.IndexOf(ea.PackageName);
        if (i != -1)
        {
            downloadedList.RemoveAt(i);
            if (downloadedList.Count == 0)
            {
                IsLoaded = true;
                if (OnComplete != null)
                {
                    OnComplete(null, null);
                }
            }
        }
    }

    /// <summary>
    /// Startups the download.
    /// </summary>
    public static void StartupDownload()
    {
        // Does nothing once IsLoaded is set or before Init has created the instance.
        if (Instance != null && !IsLoaded)
        {
            Instance.StartCoroutine(Instance._StartupDownload());
        }
    }

    /// <summary>
    /// Download extension packages (high reslution) 
    /// </summary>
    public static void DownloadExtensionPack()
    {
        if (Instance != null)
        {
            // Unlike StartupDownload, this is not gated by IsLoaded.
            Instance.StartCoroutine(Instance._DownloadExtensionPacks());
        }
    }

	/// <summary>
	/// Download comic packages (small size)
	/// </summary>
	public static void DownloadComicPacks()
	{
		if (Instance != null)
		{
			Instance.StartCoroutine(Instance._DownloadComicPacks());
		}
	}
    
    /// <summary>
    /// Stops all downloading bundles.
    /// </summary>
    public static void StopAllDownloadPacks()
    {
        if (Instance != null)
        {
            // Stops every coroutine on the instance, including pack downloads and LoadBundle
            // waits; the sleep timeout and downloadingBundles are reset only by OnComplete
            // handlers.
            Instance.StopAllCoroutines();
        }
    }
    
    /// <summary>
    /// Loads all.
    /// </summary>
    /// <returns>
    /// The all.
    /// </returns>
    /// <param name='bundle'>
    /// Bundle.
    /// </param>
    public static Object[] LoadAll(string bundle)
    {
        lock (_Lock)
        {
            // Returns null for a name that is not currently loaded, with no Resources fallback.
            if (Bundles.ContainsKey(bundle))
                return (Bundles[bundle].LoadAllAssets());
            return (null);
        }
    }
    
    /// <summary>
    /// Loads the specified path.
    /// </summary>
    /// <returns>
    /// The load.
    /// </returns>
    /// <param name='path'>
    /// Path.
    /// </param>
    public static Object Load(string path)
    {
        lock (_Lock)
        {
            Object obj  = null;
            // Bundles are tried in dictionary enumeration order and the first non-null asset wins,
            // so a path present in several bundles has no defined winner; Resources is searched
            // only when no bundle has it.
            foreach (string bundle in Bundles.Keys)
            {
                obj         = Bundles[bundle].LoadAsset(path);
                if (obj != null)
                    return (obj);
            }
            
            obj             = Resources.Load(path);
            return (obj);
        }
    }
    
    /// <summary>
    /// Loads the specifed path with type.
    /// </summary>
    /// <returns>
    /// The load.
    /// </returns>
    /// <param name='path'>
    /// Path.
    /// </param>
    /// <param name='type'>
    /// Type.
    /// </param>
    public static Object Load(string path, System.Type type)
    {
        lock (_Lock)
        {
            Object obj  = null;
            foreach (string bundle in Bundles.Keys)
            {
                obj         = Bundles[bundle].LoadAsset(path, type);
                if (obj != null)
                    return (obj);
            }

            obj             = Resources.Load(path, type);
            return (obj);
        }
    }

    /// <summary>
    /// Loads the specifed path with subassets.
    /// </summary>
    /// <returns>
    /// The all.
    /// </returns>
    /// <param name='path'>
    /// Path.
    /// </param>
    public static Sprite[] LoadWithSubAssets(string path)
    {
        lock (_Lock)
        {
            Sprite[] obj = null;
            foreach (string bundle in Bundles.Keys)
            {
                obj = Bundles[bundle].LoadAssetWithSubAssets<Sprite>(path);
                // An empty sub-asset array counts as a miss, so the search moves to the next
                // bundle and finally to Resources.LoadAll.
                if (obj != null && obj.Length > 0)
                    return (obj);
            }

            obj = Resources.LoadAll<Sprite>(path);
            return (obj);
        }
    }

    /// <summary>
    /// Loads the async.
    /// </summary>
    /// <param name="path">Path.</param>
    /// <param name="type">Type.</param>
    public static AsyncRequestResult LoadAsync(string path, System.Type type)
    {
        lock (_Lock)
        {
            AssetBundleRequest asyncObj     = null;
            foreach (string bundle in Bundles.Keys)
            {
                // Only bundles reporting that they contain the path are asked; the result is never
                // null, wrapping the Resources request when no bundle matched.
                if(Bundles[bundle].Contains(path))
                {
                    asyncObj     = Bundles[bundle].LoadAssetAsync(path, type);
                    if (asyncObj != null) return (new AsyncRequestResult(asyncObj));
                }
            }
            
            ResourceRequest resourceRequest  = Resources.LoadAsync(path, type);
            return (new AsyncRequestResult(resourceRequest));
        }
    }

    /// <summary>
    /// Downloads the bundles.
    /// </summary>
    /// <param name='packs'>
    /// Packs.
    /// </param>
    public static void DownloadBundles(int numThreads, string[] packs, [Optional, DefaultParameterValue(false)]bool preload, 
                                       [Optional, DefaultParameterValue(false)]bool exitiferror, 
                                       [Optional, DefaultParameterValue(0.1f)]float sleep, 
                                       [Optional, DefaultParameterValue(ThreadPriority.Normal)]ThreadPriority priority)
    {
        if (Instance != null)
        {
            // Each coroutine gets packs.Length/numThreads consecutive packs and the last takes the
            // rest: 6 packs over 4 gives 1, 1, 1 and 3; with more coroutines than packs, step is 0
            // and the last gets all.
            int step    = (int)(packs.Length/numThreads);
            for (int i = 0; i < numThreads; i++)
            {
                List<string> bundlesname    = new List<string>();
                if (i != numThreads - 1)
                {
                    for (int j = 0; j < step; ++j)
                    {
                        bundlesname.Add(packs[i * step + j]);
                    }
                }
                else
                {
                    for (int j = i * step; j < packs.Length; ++j)
                    {
                        bundlesname.Add(packs[j]);
                    }
                }
                // These coroutines run interleaved on the main thread; the calls in this class
                // pass 1, so a single coroutine handles the whole list.
                Instance.StartCoroutine(Instance._DownloadBundles(bundlesname, preload, exitiferror, sleep, priority));
            }
        }
    }

    /// <summary>
    /// Loads the bundle into memory
    /// </summary>
    /// <param name="packname"></param>
    public static Coroutine LoadBundle(string packname, [Optional, DefaultParameterValue(ThreadPriority.Normal)]ThreadPriority priority)
    {
        lock (_Lock)
        {
            // Starts a loading download only for a name not yet in Bundles and returns its
            // Coroutine so callers can yield on it; null means already loaded or no instance. Two
            // calls before the first finishes both download, and the second Bundles.Add throws and
            // is reported as an error.
            if (!Bundles.ContainsKey(packname) && Instance != null)
            {
                return Instance.StartCoroutine(Instance._DownloadBundle(packname, true, true, 0.05f, 0, 1, priority));
            }
            return null;
        }
    }

	/// <summary>
	/// Unloads the bundle.
	/// </summary>
	/// <param name="packname"></param>
	public static void UnloadBundle(string packname)
	{
        lock (_Lock)
        {
            if (Bundles.ContainsKey(packname))
            {
                // Removed from the dictionary before Unload(true), which also destroys objects
                // loaded from it; unknown names are ignored.
                AssetBundle bundle  = Bundles[packname];
                Bundles.Remove(packname);
                bundle.Unload(true);
            }
        }
    }

    /// <summary>
    /// Downloads the bundle.
    /// </summary>
    /// <returns>
    /// The bundle.
    /// </returns>
    /// <param name='packname'>
    /// Packname.
    /// </param>
    private IEnumerator _DownloadBundle(string packname, bool load, bool waitforinit, float sleep, int index, int total, [Optional, DefaultParameterValue(ThreadPriority.Normal)]ThreadPriority priority)
    {
        // Captured once, so handlers added or removed later in this download are not seen.
        System.EventHandler onprogress = OnProgress;
        
        if (waitforinit)
        {
            // With waitforinit set, a zero-progress event is raised every frame until IsLoaded
            // becomes true.
            while (!IsLoaded)
            {
                if (onprogress != null)
                {
                    onprogress(null, new EventProgressArg(packname, 0.0f, 0.0f, 0, 0, false, 0, false, null));
                }
                
                yield return null;
            }
        }
        
        // Places this pack within its list: index 1 of 4 at 50% reports 0.25 + 0.5 * 0.25 = 0.375.
        float overall   = ((float)index)/((float)total);
        float overallstep   = 1.0f/(float)total;
        
        bool error          = false;
        string errormessage = null;
        int version         = GetPackVersion(packname);
        long size           = GetPackSize(packname);
        string url          = GetPackUrl(packname, version);
        // A null URL and a failure to create the request both exit without raising OnError or
        // OnBundleComplete, so the pack stays in downloadedList.
        if (url == null)
        {
            Debug.Log(string.Format("Invalid URL for bundle: '{0}', version '{1}'!", packname, version));
            yield break;
        }
        
        System.DateTime begin   = System.DateTime.Now;
        Debug.Log(string.Format("Download bundle '{0}', version '{1}' from '{2}'", packname, version, url));
        
        WWW www     = null;
        bool loadcached     = true;

        try
        {
            // Unity's cache is keyed by URL and version, so a higher version in the bundle info
            // forces a fresh download, while an equal one can be served from disk.
            www                 = WWW.LoadFromCacheOrDownload(url, version);
            www.threadPriority  = priority;
        }
        catch (System.Exception e)
        {
            Debug.Log(string.Format("Failed to download bundle '{0}', version '{1}'\n Error: {2}", packname, version, e.Message));
            yield break;
        }
        
        float progress      = 0.0f;
        while (!www.isDone)
        {
            // loadcached stays true only when the request was already done at the first check,
            // with no frame spent waiting.
            loadcached  = false;
            if (onprogress != null)
            {
                progress    = www.progress;
                onprogress(null, new EventProgressArg(packname, overall + progress * overallstep, progress, index, total, loadcached, size, false, null));
            }
            
            yield return null;
        }
        
        if (www.isDone && string.IsNullOrEmpty(www.error))
        {
            AssetBundle bundle  = null;
            
            try
            {
                // Reached only with an empty error; a null assetBundle or an exception, such as
                // Bundles.Add with a name already present, is treated as a failure.
                bundle = www.assetBundle;
                if (bundle != null)
                {
                    if (load)
                    {
                        Bundles.Add(packname, bundle);
                        Debug.Log(string.Format("Bundle '{0}', version '{1}' downloaded & loaded in '{2}' seconds.", packname, version, System.DateTime.Now - begin));
                    }
                    else
                    {
                        // With load off the bundle is released at once, and only the disk cache
                        // keeps it.
                        bundle.Unload(true);
                        Debug.Log(string.Format("Bundle '{0}', version '{1}' downloaded in '{2}' seconds.", packname, version, System.DateTime.Now - begin));
                    }
                    
                    error       = false;
                }
                else
                {
                    error       = true;
                    Debug.Log(string.Format("Failed to load bundle '{0}', version '{1}'.", packname, version));
                }
            }
            catch (System.Exception e)
            {
                error           = true;
                errormessage    = e.Message;
                Debug.Log(string.Format("Failed to load bundle '{0}', version '{1}'\n Error: '{2}'", packname, version, e.Message));
            }
        }
        else
        {
            error       = true;
            errormessage    = www.error;
            Debug.Log(string.Format("Failed to download bundle '{0}', version '{1}'\n Error: '{2}'", packname, version, www.error));
        }
        
        // Written to the shared flag that _DownloadBundles checks once this coroutine ends.
        LastError   = error;
        if (error)
        {
            System.EventHandler onerror = OnError;
            if (onerror != null)
            {
                // Each event is raised one frame later; OnBundleComplete follows whether or not
                // the pack failed, reporting progress 1.
                yield return null;
                onerror(null, new EventProgressArg(packname, overall , progress, index, total, loadcached, size, error, errormessage));
            }
        }
        
        System.EventHandler onbundlecomplete    = OnBundleComplete;
        if (onbundlecomplete != null)
        {
            yield return null;
            onbundlecomplete(null, new EventProgressArg(packname, overall, 1.0f, index, total, loadcached, size, error, errormessage));
        }
    }
    
    /// <summary>
    /// Downloads the bundles.
    /// </summary>
    /// <returns>
    /// The bundles.
    /// </returns>
    /// <param name='packs'>
    /// Packs.
    /// </param>
    private IEnumerator _DownloadBundles(List<string> packs, bool load, bool exitiferror, float sleep, [Optional, DefaultParameterValue(ThreadPriority.Normal)]ThreadPriority priority)
    {
        // Packs are fetched strictly one after another, each started without waitforinit, so none
        // waits on IsLoaded.
        LastError           = false;

        int i               = 0;
        int count           = packs.Count;
        while (i < count)
        {
            string packname = packs[i];
            yield return StartCoroutine(_DownloadBundle(packname, load, false, sleep, i, count, priority));
            // With exitiferror set, a failed pack ends the run before OnAllBundleComplete fires.
            if (LastError && exitiferror)
            {
                yield break;
            }
            
            ++i;
        }

        // The handler is taken and the event cleared before invoking, so another coroutine
        // finishing later does not run it again.
        System.EventHandler onbundlecomplete    = OnAllBundleComplete;
        OnAllBundleComplete                        = null;
        if (onbundlecomplete != null)
        {
            yield return null;
            onbundlecomplete(null, null);
        }

        yield return null;
    }

    
    /// <summary>
    /// Gets the platform string.
    /// </summary>
    /// <returns>
    /// The platform string.
    /// </returns>
    public static string GetPlatformString()
    {
        // The macOS editor gets the Android name and so fetches Android bundles; every platform
        // other than Android and iPhone falls back to WebPlayer.
        switch (Application.platform)
        {
            case RuntimePlatform.Android:
            case RuntimePlatform.OSXEditor:
                return ("Android");
            case RuntimePlatform.IPhonePlayer:
                return ("iPhone");
            default:
                return ("WebPlayer");
        }
    }
    
    /// <summary>
    /// Gets the pack URL.
    /// </summary>
    /// <returns>
    /// The pack URL.
    /// </returns>
    /// <param name='packname'>
    /// Packname.
    /// </param>
    public static string GetPackUrl(string packname, int version)
    {
        // Reads the base URL set by LoadBundleInfor; the indexer throws if that method has not
        // run. One trailing slash is stripped because URL_FORMAT adds its own, so base "B/ATC/",
        // pack hdui, version 2 on Android give "B/ATC/hdui_2_Android.upk".
        string url  = BundleInfors[KEY_URL];
        if (!string.IsNullOrEmpty(url))
        {
            if (url.EndsWith("/"))
                url     = url.Substring(0, url.Length - 1);
            return (string.Format(URL_FORMAT, url, packname, version.ToString(), GetPlatformString()));
        }
        
        return (null);
    }
    
    /// <summary>
    /// Gets the pack version.
    /// </summary>
    /// <returns>
    /// The pack version.
    /// </returns>
    /// <param name='packname'>
    /// Packname.
    /// </param>
    public static int GetPackVersion(string packname)
    {
        string platform = GetPlatformString();
        if (string.IsNullOrEmpty(platform))
            return (1);
        
        // A missing key and a value that does not parse as an integer both give version 1.
        string key  = string.Format(KEY_VERSION, packname, platform);
        if (BundleInfors.ContainsKey(key))
        {
            int version     = 1;
            return (int.TryParse(BundleInfors[key], out version) ? version : 1);
        }
        
        return (1);
    }
    
    /// <summary>
    /// Gets the pack size.
    /// </summary>
    /// <returns>
    /// The pack size.
    /// </returns>
    /// <param name='packname'>
    /// Packname.
    /// </param>
    private static long GetPackSize(string packname)
    {
        string platform = GetPlatformString();
        if (string.IsNullOrEmpty(platform))
            return (-1);
        
        // -1 means unknown; the size is only passed along in event arguments.
        string key  = string.Format(KEY_SIZE, packname, platform);
        if (BundleInfors.ContainsKey(key))
        {
            long size     = -1;
            return (long.TryParse(BundleInfors[key], out size) ? size : -1);
        }
        
        return (-1);
    }

    public static void LoadBundleInfor()
    {
        // Load Bundle infor from file
        string text = null;
        try
        {
            // A saved Bundles file takes precedence; a read failure or empty text falls back to
            // the Datafiles/Bundles text asset in Resources.
            if (TextFileManager.Exist("Bundles"))
            {
                text = TextFileManager.LoadFromFile("Bundles");
            }
        }
        catch (System.Exception e)
        {
            text = null;
            Utils.Log(string.Format("Failed to load bundle infor from: '{0}'", e.Message));
        }

        if (string.IsNullOrEmpty(text))
        {
            // Load bundle infor from resource
            TextAsset ta        = Resources.Load("Datafiles/Bundles") as TextAsset;
            if (ta != null)
            {
                text    = ta.text;
            }
        }
       
        Dictionary<string, string> dic = null;
        if (!string.IsNullOrEmpty(text))
        {
            // Parse bundle infor
            try
            {
                // The text is re-encoded as UTF-8 bytes for ByteReader; a parse failure leaves an
                // empty dictionary, so only the defaults below apply.
                ByteReader reader   = new ByteReader(System.Text.Encoding.UTF8.GetBytes(text));
                dic                 = reader.ReadDictionary();
            } 
            catch(System.Exception e)
            {
                dic = new Dictionary<string, string>();
                Utils.Log(string.Format("Failed to parse bundle infor from: '{0}'", e.Message));
            }
        }
        else
        {
            dic = new Dictionary<string, string>();
            Utils.Log(string.Format("Failed to parse bundle infor! " + text));
        }
        // Save data to bundle infors
        foreach (string key in dic.Keys)
        {
            // Entries are merged rather than replaced: keys from earlier calls that the new text
            // lacks stay in BundleInfors.
            BundleInfors[key] = dic[key];
        }
        if (!BundleInfors.ContainsKey(KEY_URL))
        {

            // The public server is used only when no loaded entry supplies a base URL.
            BundleInfors[KEY_URL]   = PUBLIC_BUNDLE_SERVER;
        }

        // Texture compression support picks a URL subfolder: ATC is checked first, then ASTC;
        // PVRTC and all other GPUs keep the base URL unchanged.
        if (MyAndroidPlugins.GPUInfo ().Contains("GL_AMD_compressed_ATC_texture")) {
            Debug.Log("ATC");
            BundleInfors[KEY_URL] += "ATC/";
        }
        else if (MyAndroidPlugins.GPUInfo ().Contains ("GL_KHR_texture_compression_astc_ldr")) {
            Debug.Log("ASTC");
            BundleInfors[KEY_URL] += "ASTC/";
        }
        else if (MyAndroidPlugins.GPUInfo ().Contains ("GL_IMG_texture_compression_pvrtc")) {
            Debug.Log("PVRTC");
        }
        else {
            Debug.Log("DXT5");
        }
    }

}

/*
 * Holds the state and the persisted progress flags for a chapter player that steps through a list
 * of named actions (tutorials, comics, dialogues). The current chapter's action list is reached
 * through CurrentChapter, and CurrentAction indexes into it; CurrentStep, CurrentActionName and
 * IsResuming all read from that pair. Progress flags are kept in two stores. Some go through the
 * ReadKeyString/WriteKeyString helpers as "true"/"false" strings, while the "...Server" and
 * "...Completed" flags live in one static JSONObject shared by every instance. Getters for the
 * JSON flags insert a false entry when the key is missing, so reading a flag can also add to that
 * object. Instance members lock on the instance and JSON access locks on the type.
 */
#define COMICTOUCHING
#define DEBUG
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using Boomlagoon.JSON;
using UnityEngine;
using Random = UnityEngine.Random;
using DarkTonic.MasterAudio;

public sealed partial class ChapterManager : MonoBehaviour
{
	public const string CHAPTER_MANAGER_KEY = "ChapterManager";
	public const string PERMISSION_REQUIRE_KEY = "PERMISSION_REQUIRE_KEY";
	#region Chapter Manager keys
	private const int COMIC_IMAGE_WIDTH = 1024;
	private const int COMIC_IMAGE_HEIGHT = 576;
	private const string PrefabPath = "Prefabs/Screens/StoryScreen/";
	#endregion
	
	#region Public Const members

	public const bool CHAPTER_MANAGER_DISABLED = false;
	private readonly string[] COMIC_PACK = new string[]{"pack04", "pack06", "pack09"};
	#endregion
	
	#region Private consts members
	private const float CLOSE_COMIC_TIMES = 1;

	#endregion
	
	#region Private members
	private string[] FuntionTable;
	/// <summary>
	/// COMIC_FUNCTIONS below is a subset of this list, and both FastProcessFunctionTable entries
	/// appear in each list.
	/// </summary>
	private readonly string[] TUTORIAL_FUNCTIONS = new string[]{"PlayMusic", "Tween", "PlayerAction", "EnableGUI", "StartFirstBattle", "PlayComic", "ConfimMessage", "ShowRemoteNotificationPopup"};
	private readonly string[] FastProcessFunctionTable = new string[]{"EnableGUI", "PlayMusic"};
	private readonly string[] COMIC_FUNCTIONS = new string[]{"PlayMusic", "Tween", "EnableGUI", "PlayComic"};
	private UnityEngine.GameObject ChapterGameObject;
	private ChapterInfor CurrentChapter;
	private UnityEngine.GameObject btnSkipAction;
	public DarkTonic.MasterAudio.PlaySoundResult MusicResult;
	private string Path = "Datafiles/StoryScreen/";
	private readonly Dictionary<string, string> Environments = new Dictionary<string, string>();
	private List<ChapterSoundResult> chapterSoundResults = new List<ChapterSoundResult>();
	/// <summary>
	/// Starts as true, but a field initializer does not run the DisableShop setter, so
	/// ShowShopButton is not called until the property is assigned.
	/// </summary>
	private bool _DisableShop = true;
	/// <summary>
	/// -1 means no action has been entered yet. At that value CurrentStep and CurrentActionName
	/// return null, and IsResuming compares the resume index against 0.
	/// </summary>
	private int CurrentAction = -1;
	private float NextActionInvoked = 0.1f;
	public bool forcedStopMusic;
	public static bool IsAttackColonialFort;
	public static bool IsAttackRevenge;
	private Dictionary<string, UnityEngine.GameObject> GOCached = new Dictionary<string, UnityEngine.GameObject>();
	private int numUnit = 2;
	/// <summary>
	/// Sized to 2, the same value numUnit starts with.
	/// </summary>
	private UnitTutorial[] units = new UnitTutorial[2];	
	private int PreviousComic = -1;
	private int PreviousText = -1;
	private int NextComic = -1;
	private int NextText = -1;
	private float LastPressed = -1;
	private float ComicDelay = 0.05f;
	private float ComicTimes = 0.23f;
	private int CurrentMusic = -1;
	private float maxTouch = 5;
	private float minSwipe = 30;
	private float LastTouchX = -1f;
	private int OverallTextIndex = 1;
	private string ComicBasePath = string.Empty;
	private List<string> LoadedComic = new List<string>();
	private UnityEngine.Transform ComicCamera;
	private UnityEngine.Transform TextCamera;
	private UnityEngine.Vector2 lastDelta = UnityEngine.Vector2.zero;
	
	
	public static bool IsColonialFortLose = true;
	public static bool IsRevengeLose = true;
	public static bool ShowTrainTroopsHintArrow = true;
	private string ChapterName;
	/// <summary>
	/// Static, so every instance and all the static flag properties share one object. It is created
	/// on first access through ChapterManagerData.
	/// </summary>
	private static JSONObject _ChapterManagerData;

	private UnityEngine.GameObject BtnShop;
	private float BeginTextCameraX;
	private float BeginComicCameraX;
	private bool IsDragging;
	private UnityEngine.Transform PreviousComicPage;
	private UnityEngine.Transform PreviousTextPage;
	private UnityEngine.Transform NextComicPage;
	private UnityEngine.Transform NextTextPage;
	private UnityEngine.Transform CurrentComicPage;
	private UnityEngine.Transform CurrentTextPage;
	private int CurrentComic;
	private int CurrentText;
	private bool IsTranstion;
	private UnityEngine.Transform ComicReader;
	private UnityEngine.Transform ComicPanel;
	private UnityEngine.Transform TextPanel;
	private float BeginTouchX;
	private bool IsTapping;
	private bool IsComicCameraChanged;
	private float LastDeltaX;
	private int TextCount;
	private UISprite ComicProgressBar;
	public static System.Action onChapterCompleted;
	private int CameraWidth;
	private int CameraHeight;
	private int ImageWidth;
	private int ImageHeight;
	private int HeadSize;
	private UIDraggableCamera DraggableTextCamera;
	private UnityEngine.GameObject btnSkip;
	private bool IsCharacter;
	private UnityEngine.GameObject MainCamera;
	private bool Tween2;
	private UnityEngine.GameObject leftCharacter;
	private UnityEngine.GameObject leftCharacter2;
	private UnityEngine.GameObject leftBubble;
	private UnityEngine.GameObject leftBubbleTall;
	private UnityEngine.GameObject rightCharacter;
	private UnityEngine.GameObject rightBubble;
	private UnityEngine.GameObject rightBubbleTall;
	private UIRoot uiRoot;
	private float waitTime;
	private bool playingAnimation;
	private float ComicDistance;
	private UIButtonMessage BtnAttackMessage;
	private UnityEngine.GameObject BtnAttackObject;
	private string BtnAttackFunction;
	public UIButtonMessage btnGooglePlay;
	private bool hasDraggedToNextComic;
	private bool hasMoved;

	#endregion
	
	public static ChapterManager Instance { get; private set; }
	#region Implementation members
	/// <summary>
	/// Returns null when no chapter is loaded, so readers such as CurrentStep and CurrentActionName
	/// check for null before indexing.
	/// </summary>
	private List<ActionInfor> Actions
	{
		get
		{
			lock (this)
				return CurrentChapter != null ? CurrentChapter.Actions : null;
		}
	}

	/// <summary>
	/// Returns null unless CurrentAction is a valid index, covering the starting value of -1 and an
	/// index past the last action.
	/// </summary>
	public string CurrentStep
	{
		get
		{
			if (Actions != null && CurrentAction >= 0 && Actions.Count > CurrentAction)
				return Actions[CurrentAction].Step;
			return null;
		}
	}

	private Cannon javelineLauncher;
	private UnitBuilderTutorial unitBuilderTutorial;

	/// <summary>
	/// Counts only the crtCapacity of the first barrack returned. It is 0 when the lookup gives
	/// null, an empty list, or a first entry that is not a BaseBarrack.
	/// </summary>
	public static int TrainingUnit
	{
		get
		{
			List<TileObject> tileObjects = ChapterManager.GetTileObjectByType(TileObject.Type.BARRACK);
			int total = 0;
			if (tileObjects != null && tileObjects.Count > 0)
			{
				BaseBarrack baseBarrack = tileObjects[0] as BaseBarrack;
				if (baseBarrack != null)
					total += baseBarrack.crtCapacity;
			}
			return total;
		}
	}

	public static int TotalUnit
	{
		get
		{
			return TrainingUnit + TrainedUnit;
		}
	}
	
	/// <summary>
	/// Takes the occupied army camp space from the Director's current screen, which TotalUnit adds
	/// to TrainingUnit.
	/// </summary>
	public static int TrainedUnit
	{
		get
		{
			return Director.Instance.CurrentScreen.OcuppiedArmyCampSpace();
		}
	}

	/// <summary>
	/// Projects each ActionInfor's Action name into an array, keeping the chapter's action order.
	/// </summary>
	private string[] ActionNames
	{
		get
		{
			lock (this)
				return Actions.Select(infor => infor.Action).ToArray();
		}
	}

	private string CurrentActionName
	{
		get
		{
			lock (this)
				return Actions != null && CurrentAction >= 0 && CurrentAction < Actions.Count ? Actions[CurrentAction].Action : null;
		}
	}

	private Dictionary<string, object> CurrentActionParams
	{
		get
		{
			lock (this)
				return GetActionParams(CurrentAction);
		}
	}
	
	/// <summary>
	/// The key is the lower-cased chapter name plus ":completed". For example, chapter "Tutorial"
	/// gives "tutorial:completed", the same entry IsTutorialCompleted reads. A missing key is
	/// written as false before false is returned.
	/// </summary>
	private bool IsChapterCompleted
	{
		get
		{
			lock (typeof(ChapterManager))
			{
				if (ChapterManagerData.ContainsKey(ChapterName.ToLower() + ":completed"))
					return ChapterManagerData.GetBoolean(ChapterName.ToLower() + ":completed");
				else {
					ChapterManagerData.Add (ChapterName.ToLower () + ":completed", false);
					return false;
				}
			}
		}
		set
		{
			lock (typeof(ChapterManager))
				ChapterManagerData.Add(ChapterName.ToLower() + ":completed", value);
		}
	}

	/// <summary>
	/// Stores the action index under "&lt;chapter&gt;:action" and returns -1 when no entry exists.
	/// For a chapter named "colonialfort" this is the same entry as ColonialFortIndex.
	/// </summary>
	private int ResumeChapter
	{
		get
		{
			lock (typeof(ChapterManager))
				return ChapterManagerData.ContainsKey(ChapterName.ToLower() + ":action") ? ChapterManagerData.GetInt(ChapterName.ToLower() + ":action") : -1;
		}
		set
		{
			lock (typeof(ChapterManager))
				ChapterManagerData.Add(ChapterName.ToLower() + ":action", value);
		}
	}

	/// <summary>
	/// Follows the pattern of every JSON-backed flag below: look up the key, return its boolean if
	/// present, otherwise add false under that key and return false. The setter stores the value
	/// under that same key with Add.
	/// </summary>
	public static bool IsTutorialCompleted
	{
		get
		{
			lock (typeof(ChapterManager))
			{
				if (ChapterManagerData.ContainsKey("tutorial:completed"))
					return ChapterManagerData.GetBoolean("tutorial:completed");
				else {
					ChapterManagerData.Add("tutorial:completed", false);
					return false;}
			}
		}
		private set
		{
			lock (typeof(ChapterManager))
				ChapterManagerData.Add("tutorial:completed", value);
		}
	}

	/// <summary>
	/// True only while a chapter is running on a live Instance whose name starts with "tutorial",
	/// ignoring case. "Tutorial01" matches; a null or empty name does not.
	/// </summary>
	public static bool IsTutorialRunning
	{
		get
		{
			return IsRunning && Instance != null && !string.IsNullOrEmpty(Instance.ChapterName) && Instance.ChapterName.ToLower().StartsWith("tutorial");
		}
	}
	 
	public static System.Nullable<UIObjectInfo.ButtonType> buttonFilter;
	public static TileObject tileFilter = null;
	public static System.Nullable<TileObject.Type> shopFilter;

	/// <summary>
	/// Unlike the other string flags, which need exactly "true", this one reads true for any stored
	/// value other than the exact string "false".
	/// </summary>
	public static bool IsFirstStart {
		get {
			return ReadKeyString ("IsFirstStart") != "false";
		}
		set {
			WriteKeyString ("IsFirstStart", value ? "true" : "false");
		}
	}

	public static bool IsShowTutorialHand;

	/// <summary>
	/// Reads from the string store under "IsClanCastleRebuilded". IsClanCastleRebuildedServer uses
	/// the same key name in the JSON object, and the two are read and written separately.
	/// </summary>
	public static bool IsClanCastleRebuilded
	{
		get
		{
			return ReadKeyString("IsClanCastleRebuilded") == "true";
		}
		set
		{
			WriteKeyString("IsClanCastleRebuilded", value ? "true" : "false");
		}
	}

	/// <summary>
	/// The JSON-backed counterpart of IsClanCastleRebuilded; assigning one does not change the
	/// other.
	/// </summary>
	public static bool IsClanCastleRebuildedServer
	{
		get
		{
			lock (typeof(ChapterManager))
			{
				if (ChapterManagerData.ContainsKey("IsClanCastleRebuilded"))
					return ChapterManagerData.GetBoolean("IsClanCastleRebuilded");
				else {
					ChapterManagerData.Add("IsClanCastleRebuilded", false);
					return false;}
			}
		}
		set
		{
			lock (typeof(ChapterManager))
				ChapterManagerData.Add("IsClanCastleRebuilded", value);
		}
	}

	public static string LastVersion
	{
		get
		{
			return ReadKeyString("LastVersion");
		}
		set
		{
			WriteKeyString("LastVersion", value);
		}
	}

	public static bool IsLevel01Played {
		get {
			return ReadKeyString("IsLevel01Played") == "true";
		}
		set {
			WriteKeyString ("IsLevel01Played", value ? "true" : "false");
		}
	}

	public static bool IsLevel02Played {
		get {
			return ReadKeyString("IsLevel02Played") == "true";
		}
		set {
			WriteKeyString ("IsLevel02Played", value ? "true" : "false");
		}
	}

	private bool isPurchased;

	public static bool IsComic01Completed
	{
		get
		{
			return ReadKeyString("Comic01") == "true";
		}
		set
		{
			WriteKeyString("Comic01", value ? "true" : "false");
		}
	}

	/// <summary>
	/// The JSON key here is "Comic01:completed", while the string flag above uses "Comic01". The
	/// Comic04, Comic06 and Comic09 pairs follow the same naming.
	/// </summary>
	public static bool IsComic01CompletedServer
	{
		get
		{
			lock (typeof(ChapterManager))
			{
				if (ChapterManagerData.ContainsKey("Comic01:completed"))
					return ChapterManagerData.GetBoolean("Comic01:completed");
				else {
					ChapterManagerData.Add("Comic01:completed", false);
					return false; }
			}
		}
		set
		{
			lock (typeof(ChapterManager))
				ChapterManagerData.Add("Comic01:completed", value);
		}
	}

	public static bool IsComic04Completed
	{
		get
		{
			return ReadKeyString("Comic04") == "true";
		}
		set
		{
			WriteKeyString("Comic04", value ? "true" : "false");
		}
	}

	public static bool IsComic04CompletedServer
	{
		get
		{
			lock (typeof(ChapterManager))
			{
				if (ChapterManagerData.ContainsKey("Comic04:completed"))
					return ChapterManagerData.GetBoolean("Comic04:completed");
				else {
					ChapterManagerData.Add("Comic04:completed", false);
					return false; }
			}
		}
		set
		{
			lock (typeof(ChapterManager))
				ChapterManagerData.Add("Comic04:completed", value);
		}
	}

	public static bool IsDialogue04Completed
	{
		get
		{
			lock (typeof(ChapterManager))
			{
				if (ChapterManagerData.ContainsKey("dialogue04:completed"))
					return ChapterManagerData.GetBoolean("dialogue04:completed");
				else {
					ChapterManagerData.Add("dialogue04:completed", false);
					return false; }
			}
		}
		set
		{
			lock (typeof(ChapterManager))
				ChapterManagerData.Add("dialogue04:completed", value);
		}
	}

	public static bool IsComic06Completed
	{
		get
		{
			return ReadKeyString("Comic06") == "true";
		}
		set
		{
			WriteKeyString("Comic06", value ? "true" : "false");
		}
	}

	public static bool IsComic06CompletedServer
	{
		get
		{
			lock (typeof(ChapterManager))
			{
				if (ChapterManagerData.ContainsKey("Comic06:completed"))
					return ChapterManagerData.GetBoolean("Comic06:completed");
				else {
					ChapterManagerData.Add("Comic06:completed", false);
					return false; }
			}
		}
		set
		{
			lock (typeof(ChapterManager))
				ChapterManagerData.Add("Comic06:completed", value);
		}
	}

	public static bool IsDialogue06Completed
	{
		get
		{
			lock (typeof(ChapterManager))
			{
				if (ChapterManagerData.ContainsKey("dialogue06:completed"))
					return ChapterManagerData.GetBoolean("dialogue06:completed");
				else {
					ChapterManagerData.Add("dialogue06:completed", false);
					return false; }
			}
		}
		set
		{
			lock (typeof(ChapterManager))
				ChapterManagerData.Add("dialogue06:completed", value);
		}
	}

	public static bool IsDialogue08Completed
	{
		get
		{
			lock (typeof(ChapterManager))
			{
				if (ChapterManagerData.ContainsKey("dialogue08:completed"))
					return ChapterManagerData.GetBoolean("dialogue08:completed");
				else {
					ChapterManagerData.Add("dialogue08:completed", false);
					return false; }
			}
		}
		set
		{
			lock (typeof(ChapterManager))
				ChapterManagerData.Add("dialogue08:completed", value);
		}
	}

	public static bool IsComic09Completed
	{
		get
		{
			return ReadKeyString("Comic09") == "true";
		}
		set
		{
			WriteKeyString("Comic09", value ? "true" : "false");
		}
	}
	
	public static bool IsComic09CompletedServer
	{
		get
		{
			lock (typeof(ChapterManager))
			{
				if (ChapterManagerData.ContainsKey("Comic09:completed"))
					return ChapterManagerData.GetBoolean("Comic09:completed");
				else {
					ChapterManagerData.Add("Comic09:completed", false);
					return false; }
			}
		}
		set
		{
			lock (typeof(ChapterManager))
				ChapterManagerData.Add("Comic09:completed", value);
		}
	}

	public static bool IsShowColonialFort
	{
		get
		{
			return ReadKeyString("showcolonialfort") == "true";
		}
		set
		{
			WriteKeyString("showcolonialfort", value ? "true" : "false");
		}
	}

	public static bool IsShowColonialFortCompleted
	{
		get
		{
			lock (typeof(ChapterManager))
			{
				if (ChapterManagerData.ContainsKey("showcolonialfort:completed"))
					return ChapterManagerData.GetBoolean("showcolonialfort:completed");
				else {
					ChapterManagerData.Add("showcolonialfort:completed", false);
					return false; }
			}
		}
		set
		{
			lock (typeof(ChapterManager))
				ChapterManagerData.Add("showcolonialfort:completed", value);
		}
	}

	public static bool IsShowRevenge
	{
		get
		{
			return ReadKeyString("showrevenge") == "true";
		}
		set
		{
			WriteKeyString("showrevenge", value ? "true" : "false");
		}
	}

	public static bool IsShowRevengeCompleted
	{
		get
		{
			lock (typeof(ChapterManager))
			{
				if (ChapterManagerData.ContainsKey("showrevenge:completed"))
					return ChapterManagerData.GetBoolean("showrevenge:completed");
				else {
					ChapterManagerData.Add("showrevenge:completed", false);
					return false; }
			}
		}
		set
		{
			lock (typeof(ChapterManager))
				ChapterManagerData.Add("showrevenge:completed", value);
		}
	}

	public static bool IsColonialFortCompleted
	{
		get
		{
			lock (typeof(ChapterManager))
			{
				if (ChapterManagerData.ContainsKey("colonialfort:completed"))
					return ChapterManagerData.GetBoolean("colonialfort:completed");
				else {
					ChapterManagerData.Add("colonialfort:completed", false);
					return false; }
			}
		}
		set
		{
			lock (typeof(ChapterManager))
				ChapterManagerData.Add("colonialfort:completed", value);
		}
	}

	/// <summary>
	/// The string flag uses "colonialfortwin", while its JSON counterpart below uses
	/// "colonialfortwin:completed".
	/// </summary>
	public static bool IsColonialFortWin
	{
		get
		{
			return ReadKeyString("colonialfortwin") == "true";
		}
		set
		{
			WriteKeyString("colonialfortwin", value ? "true" : "false");
		}
	}

	public static bool IsColonialFortWinServer
	{
		get
		{
			lock (typeof(ChapterManager))
			{
				if (ChapterManagerData.ContainsKey("colonialfortwin:completed"))
					return ChapterManagerData.GetBoolean("colonialfortwin:completed");
				else {
					ChapterManagerData.Add("colonialfortwin:completed", false);
					return false; }
			}
		}
		set
		{
			lock (typeof(ChapterManager))
				ChapterManagerData.Add("colonialfortwin:completed", value);
		}
	}

	public static bool IsShowDialogue0608
	{
		get
		{
			return ReadKeyString("showdialogue0608") == "true";
		}
		set
		{
			WriteKeyString("showdialogue0608", value ? "true" : "false");
		}
	}

	public static bool IsColonialFortLoseCompleted
	{
		get
		{
			lock (typeof(ChapterManager))
			{
				if (ChapterManagerData.ContainsKey("colonialfortlose:completed"))
					return ChapterManagerData.GetBoolean("colonialfortlose:completed");
				else {
					ChapterManagerData.Add("colonialfortlose:completed", false);
					return false; }
			}
		}
		set
		{
			lock (typeof(ChapterManager))
				ChapterManagerData.Add("colonialfortlose:completed", value);
		}
	}

	/// <summary>
	/// Returns -1 when no index is stored. The key matches what ResumeChapter would use for a
	/// chapter named "colonialfortlose".
	/// </summary>
	private static int ColonialFortLoseIndex
	{
		get
		{
			lock (typeof(ChapterManager))
				return ChapterManagerData.ContainsKey("colonialfortlose:action") ? ChapterManagerData.GetInt("colonialfortlose:action") : -1;
		}
		set
		{
			lock (typeof(ChapterManager))
				ChapterManagerData.Add("colonialfortlose:action", value);
		}
	}

	private static int ColonialFortIndex
	{
		get
		{
			lock (typeof(ChapterManager))
				return ChapterManagerData.ContainsKey("colonialfort:action") ? ChapterManagerData.GetInt("colonialfort:action") : -1;
		}
		set
		{
			lock (typeof(ChapterManager))
				ChapterManagerData.Add("colonialfort:action", value);
		}
	}

	public static bool IsRevengeCompleted
	{
		get
		{
			lock (typeof(ChapterManager))
			{
				if (ChapterManagerData.ContainsKey("revenge:completed"))
					return ChapterManagerData.GetBoolean("revenge:completed");
				else {
					ChapterManagerData.Add("revenge:completed", false);
					return false; }
			}
		}
		set
		{
			lock (typeof(ChapterManager))
				ChapterManagerData.Add("revenge:completed", value);
		}
	}

	public static bool IsRevengeWin
	{
		get
		{
			return ReadKeyString("revengewin") == "true";
		}
		set
		{
			WriteKeyString("revengewin", value ? "true" : "false");
		}
	}

	public static bool IsRevengeWinServer
	{
		get
		{
			lock (typeof(ChapterManager))
			{
				if (ChapterManagerData.ContainsKey("revengewin:completed"))
					return ChapterManagerData.GetBoolean("revengewin:completed");
				else {
					ChapterManagerData.Add("revengewin:completed", false);
					return false; }
			}
		}
		set
		{
			lock (typeof(ChapterManager))
				ChapterManagerData.Add("revengewin:completed", value);
		}
	}

	public static bool IsRevengeLoseCompleted
	{
		get
		{
			lock (typeof(ChapterManager))
			{
				if (ChapterManagerData.ContainsKey("revengelose:completed"))
					return ChapterManagerData.GetBoolean("revengelose:completed");
				else {
					ChapterManagerData.Add("revengelose:completed", false);
					return false; }
			}
		}
		set
		{
			lock (typeof(ChapterManager))
				ChapterManagerData.Add("revengelose:completed", value);
		}
	}

	private static int RevengeLoseIndex
	{
		get
		{
			lock (typeof(ChapterManager))
				return ChapterManagerData.ContainsKey("revengelose:action") ? ChapterManagerData.GetInt("revengelose:action") : -1;
		}
		set
		{
			lock (typeof(ChapterManager))
				ChapterManagerData.Add("revengelose:action", value);
		}
	}

	/// <summary>
	/// Same -1 default as the other index properties. The key equals ResumeChapter's key for a
	/// chapter named "revenge".
	/// </summary>
	private static int RevengeIndex
	{
		get
		{
			lock (typeof(ChapterManager))
				return ChapterManagerData.ContainsKey("revenge:action") ? ChapterManagerData.GetInt("revenge:action") : -1;
		}
		set
		{
			lock (typeof(ChapterManager))
				ChapterManagerData.Add("revenge:action", value);
		}
	}

	private static bool LoadComic01;

	public static bool ShowComic04
	{
		get
		{
			return ReadKeyString("ShowComic04") == "true";
		}
		set
		{
			WriteKeyString("ShowComic04", value ? "true" : "false");
		}
	}

	public static bool IsWinMultiplayBattle
	{
		get
		{
			return ReadKeyString("multiplaywin") == "true";
		}
		set
		{
			WriteKeyString("multiplaywin", value ? "true" : "false");
		}
	}

	public static bool IsWinMultiplayBattleServer
	{
		get
		{
			lock (typeof(ChapterManager))
			{
				if (ChapterManagerData.ContainsKey("multiplaywin:completed"))
					return ChapterManagerData.GetBoolean("multiplaywin:completed");
				else {
					ChapterManagerData.Add("multiplaywin:completed", false);
					return false; }
			}
		}
		set
		{
			lock (typeof(ChapterManager))
				ChapterManagerData.Add("multiplaywin:completed", value);
		}
	}

	
	public static bool IsShowRatePopup {
		get {
			return ReadKeyString("showrate") == "true";
		}
		set {
			WriteKeyString ("showrate", value ? "true" : "false");
		}
	}
	
	/// <summary>
	/// Unlike the other JSON flags, the key has no ":completed" suffix. It is "showrate", the same
	/// name the string-backed IsShowRatePopup uses in its own store.
	/// </summary>
	public static bool IsShowRatePopupServer
	{
		get
		{
			lock (typeof(ChapterManager))
			{
				if (ChapterManagerData.ContainsKey("showrate"))
					return ChapterManagerData.GetBoolean("showrate");
				else {
					ChapterManagerData.Add("showrate", false);
					return false; }
			}
		}
		set
		{
			lock (typeof(ChapterManager))
				ChapterManagerData.Add("showrate", value);
		}
	}

	private static JSONObject ChapterManagerTemp;
	
	/// <summary>
	/// Creates an empty JSONObject on first read, so the flag getters always have an object to
	/// query. The private setter replaces the whole object and every flag in it.
	/// </summary>
	public static JSONObject ChapterManagerData
	{
		get
		{
			lock (typeof(ChapterManager))
			{
				if (_ChapterManagerData == null)
				{
					_ChapterManagerData = new JSONObject();
				}
				return _ChapterManagerData;
			}
		}
		private set
		{
			lock (typeof(ChapterManager))
				_ChapterManagerData = value;
		}
	}

	/// <summary>
	/// Static, so IsTutorialRunning can test it without an instance. Only this class can change it.
	/// </summary>
	public static bool IsRunning { get; private set; }
	
	/// <summary>
	/// Setting the value also calls ShowShopButton with its inverse: true hides the shop button and
	/// false shows it.
	/// </summary>
	private bool DisableShop{
		get
		{
			lock (this)
				return _DisableShop;
		}
		set
		{
			lock (this)
			{
				_DisableShop = value;
				ShowShopButton(!value);
			}
		}

	}
	
	/// <summary>
	/// True while the stored resume index lies beyond the next action. With a stored 5:
	/// CurrentAction -1 gives 5 &gt; 0, true, and CurrentAction 4 gives 5 &gt; 5, false. With no
	/// stored entry the index is -1, which is false from the starting value of -1 upward.
	/// </summary>
	public bool IsResuming {
		get
		{
			lock (this)
				return ResumeChapter > CurrentAction + 1;
		}
	}
	
	/// <summary>
	/// True only when the current localization language is exactly "Arab".
	/// </summary>
	private bool IsReversedText {
		get {
			return Localization.instance.currentLanguage == "Arab";
		}
	}
	#endregion

}

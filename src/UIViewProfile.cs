/*
 * Shows a player's profile popup: name, clan and league details, battle stats, achievement rows
 * with three crescents each, and which troops, heroes and spells that player has unlocked, with
 * their levels. Init builds the unit and spell icon grids once, wires the buttons and picks the
 * viewport camera depending on whether the panel sits inside the clan, leaderboard or tribe-war
 * panel or stands alone. Open asks the server for the profile and keeps the content hidden until
 * SetContent receives the data, fills the labels, rebuilds the static achievement list through
 * LoadAchievement and SetAchievement, refreshes every row and finally calls UpdateUnitList. The
 * View Clan and Back buttons swap between this profile and a clan view inside the same popup.
 */
using UnityEngine;
using System.Collections.Generic;
using Holoville.HOTween;
using Sfs2X.Entities.Data;
using Boomlagoon.JSON;

public class UIViewProfile : Popup
{
	/// <summary>
	/// Set in Init; SetAchievement reads Instance.data, so Init must run before LoadAchievement is
	/// called with data that includes the trophy-based achievement.
	/// </summary>
	public static UIViewProfile Instance;
	
    public GameObject viewProfileContent;
    public Camera camera;

	private UIButtonMessage btn;

	public UILabel lblUsername;
	public UILabel lblLevel;

	//Clan Info
	public Transform clanInfo;
	public UISprite clanIcon;
	public UILabel lblClanName;
	public UILocalize lblClanPosition;
	
	//League Info
	public UISprite leagueIcon;
	public UILabel lblLeagueLevel;
	
	//Battle Stats
	public UILabel lblTrophyNum;
    public UILabel lblAttacksWon;
    public UILabel lblDefensesWon;
    public GameObject txtAttacksWon;
    public GameObject txtDefensesWon;
    public GameObject txtTroopsDonated;
    public GameObject txtTroopsReceived;
    public UILabel txtAttacksWonLabel;
    public UILabel txtDefensesWonLabel;
    public UILabel txtTroopsDonatedLabel;
    public UILabel txtTroopsReceivedLabel;
	
	//Buttons
	public UIButtonMessage btnVisit;
	public UIButtonMessage btnViewClan;
	public UIButtonMessage btnInvite;
	public UIButtonMessage btnBack;
	public UIButtonMessage btnTribeWar;
	public UISprite btnTribeWarLogoSprite;

	public GameObject titleGO;
	public GameObject backgroundGO;
	public GameObject btnCloseGO;
	public GameObject backgroundTopGO;

	public UITable topUnits;
	public UITable bottomUnits;

    public UsedUnitScript heroScript;
    public UsedUnitScript queenScript;
	
	private AchievementRow achievementRowScript;
	private Transform achievementRow;
	
	public UIViewProfileWarLogContent uiWarLogContent;
	public UITable uiTable;
	public UIDraggableCamera draggablePanel;
	public UIViewport viewport;
	
	/// <summary>
	/// Scratch fields reused by the achievement-row methods; they hold only the row being built or
	/// refreshed at the moment.
	/// </summary>
	private int type;
	private UILabel completedNumLabel;
	private static AchievementData tempAchievement;
	
	private int maxLevel = 3;
	private Vector3 dragPanelCachedPosition;
	private Vector4 dragPanelCachedClipping;

	/// <summary>
	/// Id of the profile that was showing before View Clan replaced it, so EventBack can reopen it;
	/// empty means nothing to return to.
	/// </summary>
	private string previousUserId = string.Empty;
	
	//For View Options from Clan or League panel
	private Transform targetToMove;
	private int targetTypeToMove;
	private Transform lastAchievement;
	private Camera cameraForDrag;
	public UIViewClanContent viewClanContent;
	/// <summary>
	/// Element 0 is the user id to load and element 1 is the GameObject passed with the profile
	/// request in Open; EventBack rebuilds it from previousUserId.
	/// </summary>
	public object[] viewingUserInfo;
	
	/// <summary>
	/// Server profile object stored by SetContent and read later by UpdateUnitList, SetAchievement
	/// and the button handlers, so those must run only after SetContent.
	/// </summary>
	private ISFSObject data;
	
	/// <summary>
	/// Shared across instances: one entry per achievement type 0 to 21, rebuilt from scratch by
	/// each LoadAchievement call and read by GetAchievement.
	/// </summary>
	private static List<AchievementData> listAchievement = new List<AchievementData>();
	/// <summary>
	/// Holds the raw per-user records only while LoadAchievement runs; it is set to null
	/// afterwards, so SetAchievement must not be called outside LoadAchievement.
	/// </summary>
	private static List<AchievementData> userAchievement = new List<AchievementData>();
	/// <summary>
	/// Indexed by achievement level minus one for achievement type 4, which counts as progressed
	/// when the unit for that level is unlocked.
	/// </summary>
	public static SoldierReference.UnitType[] unlockUnits = new SoldierReference.UnitType[]
	{
		SoldierReference.UnitType.ARCHER, SoldierReference.UnitType.WALL_BREAKER, SoldierReference.UnitType.DRAGON
	}; 
	
	/// <summary>
	/// Element 0 is the profile id, 1 the name and 2 the clan id, filled from the server data in
	/// SetContent.
	/// </summary>
	private string[] userInfo = new string[3];
	
	[HideInInspector] public bool isLeaderboard;
	
	public bool isUIClan;
	public bool isUITribeWar;
	
	/// <summary>
	/// The numeric values 0, 1 and 2 are compared directly against AchievementData.state, so the
	/// order of these members must not change.
	/// </summary>
	public enum AchievementState
	{
		DO_ACHIEVEMENT,
		CLAIM_ACHIEVEMENT,
		FINISH_ACHIEVEMENT
	};
	#region unit varible
	private Transform usedUnit;
	private UsedUnitScript usedUnitScript;
	private SoldierLevelReference soldierLevelRef;
	private SpellLevelReference spellLevelRef;
	private TileObject tempBuilding;
	/// <summary>
	/// Highest barrack level of the viewed player, set in SetContent before LoadAchievement so
	/// IsUnlocked sees the right value; static, so it is shared by all instances.
	/// </summary>
	private static int maxBarrackLevel = 0;
	/// <summary>
	/// Five building levels from the server "blevel" array; UpdateUnitList reads index 0 and 1 for
	/// barracks, 2 and 3 for the two hero altars and 4 for the spell factory, matching the
	/// buildings queried for the own profile.
	/// </summary>
	private int[] maxBuildingLevelArr = new int[5];
	/// <summary>
	/// Unit levels from the server "ulevel" array indexed by unit type, so that array must not have
	/// more than 24 entries.
	/// </summary>
	private int[] unitLevelArr = new int[24];
	#endregion
	public void Init()
	{
		Instance = this;
		#region unit

		// Each grid item is named after its unit type plus "_unit"; UpdateUnitList parses the part
		// before the underscore back into the type, so the prefix must stay a parseable number.
		for (int i = 0; i < SoldierReference.barrackUnits.Length; i++)
		{
			soldierLevelRef = SoldierLevelReference.Get((int)SoldierReference.barrackUnits[i], UnitTrainingManager.GetUnitLevel((int)SoldierReference.barrackUnits[i]));
			// Items come from the pool and are parented without instantiating again; only the icon
			// is shown here, the level badge is turned on later per unit.
			usedUnit = MyPoolManager.Spawn("UsedUnitItem");
			usedUnit.name = Utils.GetSortCharacters(soldierLevelRef.type) + "_unit";
			NGUITools.AddChildNoInstantiate(bottomUnits.gameObject, usedUnit.gameObject, false);
			usedUnitScript = usedUnit.gameObject.GetComponent<UsedUnitScript>();
			usedUnitScript.stars.gameObject.SetActive(false);
			usedUnitScript.unitNum.gameObject.SetActive(false);
			usedUnitScript.clanIcon.gameObject.SetActive(false);
			usedUnitScript.unitIcon.gameObject.SetActive(true);
			// Types past the end of the sprite table fall back to the generic capacity icon
			// instead of indexing out of range.
			if (soldierLevelRef.type > SoldierReference.unitSpriteNames.Count - 1)
			{
				usedUnitScript.unitIcon.spriteName = "Icon_TroopCapacity";
			}
			else
			{
				usedUnitScript.unitIcon.spriteName = SoldierReference.unitSpriteNames[soldierLevelRef.type];
			}
		}

		for (int i = 0; i < SoldierReference.darkBarrackUnits.Length; i++)
		{
			soldierLevelRef = SoldierLevelReference.Get((int)SoldierReference.darkBarrackUnits[i], UnitTrainingManager.GetUnitLevel((int)SoldierReference.darkBarrackUnits[i]));
			usedUnit = MyPoolManager.Spawn("UsedUnitItem");
			usedUnit.name = Utils.GetSortCharacters(soldierLevelRef.type) + "_unit";
			NGUITools.AddChildNoInstantiate(bottomUnits.gameObject, usedUnit.gameObject, false);
			usedUnitScript = usedUnit.gameObject.GetComponent<UsedUnitScript>();
			usedUnitScript.stars.gameObject.SetActive(false);
			usedUnitScript.unitNum.gameObject.SetActive(false);
			usedUnitScript.clanIcon.gameObject.SetActive(false);
			usedUnitScript.unitIcon.gameObject.SetActive(true);
			// Dark barrack units use a key lookup for the same fallback, so an unmapped type also
			// gets the capacity icon.
			if(SoldierReference.unitSpriteNames.ContainsKey(soldierLevelRef.type))
			{
				usedUnitScript.unitIcon.spriteName = SoldierReference.unitSpriteNames[soldierLevelRef.type];
			}
			else
			{
				usedUnitScript.unitIcon.spriteName = "Icon_TroopCapacity";
			}
		}

		bottomUnits.Reposition();
		// Spell types are the ids 16 through 20, five items placed in the top grid; their sprite
		// names come from the same table as the troops.
		for (int i = 16; i < 21; i++)
		{
			spellLevelRef = SpellLevelReference.Get(i, UnitTrainingManager.GetUnitLevel(i));
			usedUnit = MyPoolManager.Spawn("UsedUnitItem");
			usedUnit.name = Utils.GetSortCharacters(spellLevelRef.type) + "_spell";
			NGUITools.AddChildNoInstantiate(topUnits.gameObject, usedUnit.gameObject, false);
			usedUnitScript = usedUnit.gameObject.GetComponent<UsedUnitScript>();
			usedUnitScript.stars.gameObject.SetActive(false);
			usedUnitScript.unitNum.gameObject.SetActive(false);
			usedUnitScript.clanIcon.gameObject.SetActive(false);
			usedUnitScript.unitIcon.gameObject.SetActive(true);
			usedUnitScript.unitIcon.spriteName = SoldierReference.unitSpriteNames[i];
		}
		topUnits.Reposition();



		#endregion

		// The object is activated before the close button and texture lookups below so the child
		// searches and NGUI layout run on an active hierarchy.
		gameObject.SetActive(true);

		thisTransform = transform;
		// Only the standalone prefab has a close button; embedded versions skip this block and
		// keep their host's close handling.
		if (thisTransform.Find("BtnClose") != null)
		{
			topMiddle = thisTransform.Find("BackgroundTop/TopMiddle").GetComponent<UITexture>();
			topMiddle.mainTexture = (Texture2D)AtlasManager.Instance.topMiddle;

			btn = thisTransform.Find("BtnClose").GetComponent<UIButtonMessage>();
			btn.target = gameObject;
			btn.functionName = "CloseAll";
		}
		
		// Achievement rows are created only once; if listAchievement is still empty here,
		// SetContent creates the rows later when the data arrives.
		if(uiTable.children.Count == 0)
		{

			for(int i = 0; i < listAchievement.Count; i++)
			{
				AddAchievementRow(listAchievement[i]);
			}
			uiTable.repositionNow = true;
		}
		
		btnVisit.target = gameObject;
		btnVisit.functionName = "EventVisit";
		
		btnViewClan.target = gameObject;
		btnViewClan.functionName = "EventViewClan";
		
		btnInvite.target = gameObject;
		btnInvite.functionName = "EventInvite";
		
		// The title, background and close button belong to the standalone popup and are hidden
		// whenever the panel is embedded in a clan, leaderboard or tribe-war panel.
		titleGO.SetActive(!isLeaderboard && !isUIClan && !isUITribeWar);
		backgroundGO.SetActive(!isLeaderboard && !isUIClan && !isUITribeWar);
		if(backgroundTopGO != null) backgroundTopGO.SetActive(!isLeaderboard && !isUIClan && !isUITribeWar);
		btnCloseGO.SetActive(!isLeaderboard && !isUIClan && !isUITribeWar);

		// The viewport must use the camera of whichever panel hosts this view so the draggable
		// achievement list clips and scrolls in the right space.
		if(isUIClan)
		{
			viewport.sourceCamera = UIClan.Instance.camera;
		}
		else if(isLeaderboard)
		{
			viewport.sourceCamera = UILeaderboard.Instance.camera;
		}
		else
		{
			// When embedded in the tribe-war panel, its camera is used and Visit is hidden.
			if(isUITribeWar)
			{
				viewport.sourceCamera = UITribeWar.Instance.camera;
				btnVisit.gameObject.SetActive(false);
			}
			else
			{
				viewport.sourceCamera = UIManager.Instance.gameScreenCamera;

				// Standalone mode is shifted down 30 units and gets the Back handler used to
				// return from the clan view.
				transform.localPosition = new Vector3(0, -30, 0);
				btnBack.target = gameObject;
				btnBack.functionName = "EventBack";
			}

			NGUITools.SetActive(uiWarLogContent.gameObject, false);
			NGUITools.SetActive(uiWarLogContent.lblNoWarLog.gameObject, false);
		}
	}

    /// <summary>
    /// DestroyImmediate is required because a deferred Destroy would not lower childCount within
    /// this loop, and the while condition would never become false.
    /// </summary>
    public void ClearGrid()
    {
        while (uiTable.transform.childCount > 0)
        {
            DestroyImmediate(uiTable.transform.GetChild(0).gameObject);
        }
    }
	
	public void InitWarLogContent()
	{
		NGUITools.SetActive(uiWarLogContent.gameObject, true);
		uiWarLogContent.Init();
	}
	/// <summary>
	/// The content stays hidden until the profile data arrives; base.Open runs only when no other
	/// popup is already open, so an embedded or stacked view does not open a second popup frame.
	/// </summary>
	public override void Open()
	{
		viewProfileContent.SetActive(false);
		if(UIPopup.listOpeningPopup.Count <= 0) base.Open();
		SFSConnector.Self.GetUserProfile(viewingUserInfo[0].ToString(), viewingUserInfo[1] as GameObject, "LoadDataViewProfileCallback", "LoadDataViewProfileErrorCallback");
	}
	/// <summary>
	/// The tribe-war preference button is shown only on the player's own profile, green when status
	/// is true and red otherwise, and always hidden while the tribe-war tutorial runs; any
	/// exception is swallowed and leaves the button as it was.
	/// </summary>
	public void HandleTribeWarButton(bool status)
	{
		try
		{
			if((string)viewingUserInfo[0] == AccountManager.userId)
			{
				NGUITools.SetActive(btnTribeWar.gameObject, true);
				btnTribeWar.target = gameObject;
				btnTribeWar.functionName = "OpenTribeWarPreference";
				// The status is passed through the button so OpenTribeWarPreference can forward it
				// to the preference popup.
				btnTribeWar.inputParams = new object[] { status };
				GrayScale.SetNormal(btnTribeWar.gameObject, true);

				if(status)
				{
					btnTribeWar.gameObject.GetComponent<UISprite>().spriteName = "Button_General_Green";
				}
				else
				{
					btnTribeWar.gameObject.GetComponent<UISprite>().spriteName = "Button_General_Red";
				}
			}
			else
			{
				NGUITools.SetActive(btnTribeWar.gameObject, false);
			}

			if(TribeWarInOutTutorial.isRunning)
			{
				NGUITools.SetActive(btnTribeWar.gameObject, false);
			}
		}
		catch
		{

		}
	}
	/// <summary>
	/// Greys out or enables each hero, troop and spell icon and shows its level. For the player's
	/// own profile unlocks come from the local buildings and UnitTrainingManager; for anyone else
	/// they come from the "blevel" and "ulevel" arrays in data.
	/// </summary>
	public void UpdateUnitList()
	{
		JSONArray JBuilding = JSONArray.Parse(data.GetUtfString("blevel"));
		maxBuildingLevelArr = new int[] { (int)JBuilding[0].Number, (int)JBuilding[1].Number, (int)JBuilding[2].Number, (int)JBuilding[3].Number, (int)JBuilding[4].Number };
		if (data.GetUtfString("profileId") == AccountManager.userId)
		{
			tempBuilding = ObjectManager.Instance.GetHighestLevelBuilding(TileObject.Type.BARBARIAN_KING_ALTAR);
			// A building still under its first construction counts as not built, so the hero stays
			// grey with no level badge.
			if (tempBuilding != null && !tempBuilding.UnderConstructionFirstBuild())
			{
				GrayScale.SetNormal(heroScript.gameObject, true);
				heroScript.unitLevel.transform.parent.gameObject.SetActive(true);
				heroScript.unitLevel.text = UnitTrainingManager.GetUnitLevel(14).ToString();
			}
			else
			{
				GrayScale.SetGrayScale(heroScript.gameObject, true);
				heroScript.unitLevel.transform.parent.gameObject.SetActive(false);
			}
			tempBuilding = ObjectManager.Instance.GetHighestLevelBuilding(TileObject.Type.ARCHER_QUEEN_ALTAR);
			if (tempBuilding != null && !tempBuilding.UnderConstructionFirstBuild())
			{
				GrayScale.SetNormal(queenScript.gameObject, true);
				queenScript.unitLevel.transform.parent.gameObject.SetActive(true);
				queenScript.unitLevel.text = UnitTrainingManager.GetUnitLevel(15).ToString();
			}
			else
			{
				GrayScale.SetGrayScale(queenScript.gameObject, true);
				queenScript.unitLevel.transform.parent.gameObject.SetActive(false);
			}
			foreach (Transform child in bottomUnits.children)
			{
				int soldierType = int.Parse(child.name.Split('_')[0]);
				// Types 10 and above are checked against the dark barrack, lower types against the
				// normal barrack.
				if(soldierType >= 10)
				{
					tempBuilding = ObjectManager.Instance.GetHighestLevelBuilding(TileObject.Type.DARK_BARRACK);
				}
				else
				{
					tempBuilding = ObjectManager.Instance.GetHighestLevelBuilding(TileObject.Type.BARRACK);
				}
				if (tempBuilding != null)
				{
					// A barrack under its first construction is treated as level 0, which is
					// passed to Unlocked instead of its reference level.
					if (SoldierReference.Unlocked(soldierType, tempBuilding.UnderConstructionFirstBuild() ? 0 : tempBuilding.reference.level))
					{
						GrayScale.SetNormal(child.gameObject, true);
						child.GetComponent<UsedUnitScript>().unitLevel.transform.parent.gameObject.SetActive(true);
						child.GetComponent<UsedUnitScript>().unitLevel.text = UnitTrainingManager.GetUnitLevel(soldierType).ToString();
					}
					else
					{
						GrayScale.SetGrayScale(child.gameObject, true);
						child.GetComponent<UsedUnitScript>().unitLevel.transform.parent.gameObject.SetActive(false);
					}
				}
				else
				{
					GrayScale.SetGrayScale(child.gameObject, true);
					child.GetComponent<UsedUnitScript>().unitLevel.transform.parent.gameObject.SetActive(false);
				}
				// Colliders are disabled so the icons are display only and cannot be tapped in the
				// profile.
				child.GetComponent<BoxCollider>().enabled = false;
			}
			foreach (Transform child in topUnits.children)
			{
				int spellType = int.Parse(child.name.Split('_')[0]);
				tempBuilding = ObjectManager.Instance.GetHighestLevelBuilding(TileObject.Type.SPELL_FACTORY);
				if (tempBuilding != null)
				{
					if (SpellReference.Unlocked(spellType, tempBuilding.UnderConstructionFirstBuild() ? 0 : tempBuilding.reference.level))
					{
						GrayScale.SetNormal(child.gameObject, true);
						child.GetComponent<UsedUnitScript>().unitLevel.transform.parent.gameObject.SetActive(true);
						child.GetComponent<UsedUnitScript>().unitLevel.text = UnitTrainingManager.GetUnitLevel(spellType).ToString();
					}
					else
					{
						GrayScale.SetGrayScale(child.gameObject, true);
						child.GetComponent<UsedUnitScript>().unitLevel.transform.parent.gameObject.SetActive(false);
					}
				}
				else
				{
					GrayScale.SetGrayScale(child.gameObject, true);
					child.GetComponent<UsedUnitScript>().unitLevel.transform.parent.gameObject.SetActive(false);
				}
				child.GetComponent<BoxCollider>().enabled = false;
			}
		}
		else
		{
			JSONArray JUnit = JSONArray.Parse(data.GetUtfString("ulevel"));
			for (int i = 0; i < JUnit.Length; i++)
			{
				unitLevelArr[i] = (int)JUnit[i].Number;
			}
			// A level above 0 in slot 2 or 3 means that altar exists, so the matching hero is
			// shown with its level from unitLevelArr.
			int level = maxBuildingLevelArr[2];
			if (level > 0)
			{
				GrayScale.SetNormal(heroScript.gameObject, true);
				heroScript.unitLevel.transform.parent.gameObject.SetActive(true);
				heroScript.unitLevel.text = unitLevelArr[14].ToString();
			}
			else
			{
				GrayScale.SetGrayScale(heroScript.gameObject, true);
				heroScript.unitLevel.transform.parent.gameObject.SetActive(false);
			}
			level = maxBuildingLevelArr[3];
			if (level > 0)
			{
				GrayScale.SetNormal(queenScript.gameObject, true);
				queenScript.unitLevel.transform.parent.gameObject.SetActive(true);
				queenScript.unitLevel.text = unitLevelArr[15].ToString();
			}
			else
			{
				GrayScale.SetGrayScale(queenScript.gameObject, true);
				queenScript.unitLevel.transform.parent.gameObject.SetActive(false);
			}
			foreach (Transform child in bottomUnits.children)
			{
				int soldierType = int.Parse(child.name.Split('_')[0]);
				// Example: a type-12 unit uses maxBuildingLevelArr[1], while a type-3 unit keeps
				// maxBuildingLevelArr[0].
				level = maxBuildingLevelArr[0];
				if(soldierType >= 10)
				{
					level = maxBuildingLevelArr[1];
				}
				if (SoldierReference.Unlocked(soldierType, level))
				{
					GrayScale.SetNormal(child.gameObject, true);
					child.GetComponent<UsedUnitScript>().unitLevel.transform.parent.gameObject.SetActive(true);
					child.GetComponent<UsedUnitScript>().unitLevel.text = unitLevelArr[soldierType].ToString();
				}
				else
				{
					GrayScale.SetGrayScale(child.gameObject, true);
					child.GetComponent<UsedUnitScript>().unitLevel.transform.parent.gameObject.SetActive(false);
				}
				child.GetComponent<BoxCollider>().enabled = false;
			}
			foreach (Transform child in topUnits.children)
			{
				int spellType = int.Parse(child.name.Split('_')[0]);
				level = maxBuildingLevelArr[4];
				if (SpellReference.Unlocked(spellType, level))
				{
					GrayScale.SetNormal(child.gameObject, true);
					child.GetComponent<UsedUnitScript>().unitLevel.transform.parent.gameObject.SetActive(true);
					child.GetComponent<UsedUnitScript>().unitLevel.text = unitLevelArr[spellType].ToString();
				}
				else
				{
					GrayScale.SetGrayScale(child.gameObject, true);
					child.GetComponent<UsedUnitScript>().unitLevel.transform.parent.gameObject.SetActive(false);
				}
				child.GetComponent<BoxCollider>().enabled = false;
			}
		}
	}
	/// <summary>
	/// Fills the whole view from one server profile object. The order matters: data is stored
	/// first, maxBarrackLevel is set before LoadAchievement because the unlock-based achievement
	/// calls IsUnlocked, and UpdateUnitList runs last because it reads data.
	/// </summary>
	public void SetContent(ISFSObject inputData)
	{
		data = inputData;
		
		viewProfileContent.SetActive(true);
		
		// The tribe-war button state is decided first; HandleTribeWarButton hides it unless this
		// is the player's own profile.
		bool isInTribeWar = data.GetBool("inClanWar");
		HandleTribeWarButton(isInTribeWar);
		
		userInfo[0] 		= data.GetUtfString("profileId");
		userInfo[1] 		= data.GetUtfString("name");
		userInfo[2] 		= data.GetUtfString("clanId");
		
		lblUsername.text 	= data.GetUtfString("name");
		lblLevel.text 		= ""+data.GetInt("level");
		lblTrophyNum.text 	= data.GetInt("trophies").ToString("N0");
		
		//Update league info
		if(data.GetInt("leagueLevel") > 0)
		{
			lblAttacksWon.gameObject.SetActive(true);
			lblDefensesWon.gameObject.SetActive(true);
			txtAttacksWon.SetActive(true);
			txtDefensesWon.SetActive(true);
			leagueIcon.spriteName = UIMyLeagueContent.leagueSpriteNames[HUDUser.Instance.GetLeagueType(data.GetInt("leagueLevel"))];
			lblLeagueLevel.text = HUDUser.Instance.GetLeagueLevelString(data.GetInt("leagueLevel"));
		}
		else
		{
			lblAttacksWon.gameObject.SetActive(false);
			lblDefensesWon.gameObject.SetActive(false);
			txtAttacksWon.SetActive(false);
			txtDefensesWon.SetActive(false);
			leagueIcon.spriteName = "LeagueBadge_Blank";
			lblLeagueLevel.text = "";
		}
		
		// Another player's clan details come from the server data; for the player's own profile
		// the local account values are used instead, including name and level, which override the
		// labels set above.
		if(userInfo[0] != AccountManager.userId)
		{
			// Only element 0 of the building levels is needed here; it feeds IsUnlocked through
			// maxBarrackLevel.
			maxBarrackLevel = (int)JSONArray.Parse(data.GetUtfString("blevel"))[0].Number;
			if(!string.IsNullOrEmpty(userInfo[2])){
				btnViewClan.inputParams = new object[] { userInfo[2] };
				btnViewClan.gameObject.SetActive(true);
				clanInfo.gameObject.SetActive(true);
				lblClanName.text = Utils.ChatUnescape(data.GetUtfString("clanName"));
				clanIcon.spriteName = UIClanContent.GetFlagSpriteName(data.GetInt("clanSymbol"));
				lblClanPosition.SetText(ClanRole.ToLocalizeString(data.GetInt("clanRole")));
			}else{
				btnViewClan.gameObject.SetActive(false);
				clanInfo.gameObject.SetActive(false);
			}
		}
		else
		{
			if (ObjectManager.Instance.GetHighestLevelBuilding(TileObject.Type.BARRACK) != null)
			{
				maxBarrackLevel = ObjectManager.Instance.GetHighestLevelBuilding(TileObject.Type.BARRACK).level;
			}
			else
			{
				maxBarrackLevel = 0;
			}
			lblUsername.text = AccountManager.username;
			lblLevel.text = "" + HUDUser.Instance.GetLevel();
			if (!string.IsNullOrEmpty(AccountManager.clanId))
			{
				btnViewClan.inputParams = new object[] { AccountManager.clanId };
				btnViewClan.gameObject.SetActive(true);
				clanInfo.gameObject.SetActive(true);
				lblClanName.text = AccountManager.clanName;
				clanIcon.spriteName = UIClanContent.GetFlagSpriteName(AccountManager.clanSymbol);
				lblClanPosition.key = ClanRole.ToLocalizeString(AccountManager.clanRole);
			}
			else
			{
				btnViewClan.gameObject.SetActive(false);
				clanInfo.gameObject.SetActive(false);
			}
		}
		
		// Invite appears only when Clan.CanInvite allows it for the viewed player's clan id and
		// the profile is not the player's own.
		btnInvite.gameObject.SetActive(Clan.CanInvite(userInfo[2]) && (data.GetUtfString("profileId") != AccountManager.userId));

		// Visit is hidden when the profile is the base already on screen: the player's own when at
		// home, or the viewed player's while visiting someone else.
		if((!Director.Instance.IsViewOther() && (data.GetUtfString("profileId") == AccountManager.userId)) ||
		   ( Director.Instance.IsViewOther() && (data.GetUtfString("profileId") == ViewOtherScreen.playerId)))
		{
			btnVisit.gameObject.SetActive(false);
		}
		else
		{
			btnVisit.gameObject.SetActive(true);
		}

		//Battle stats
		txtAttacksWonLabel.text 		= ""+data.GetInt("attacksWon");
		txtDefensesWonLabel.text 		= ""+data.GetInt("defensesWon");
		txtTroopsDonatedLabel.text 		= ""+data.GetInt("troopsDonated");
		txtTroopsReceivedLabel.text 	= ""+data.GetInt("troopsReceived");

		// The achievements arrive as a JSON string; for the player's own profile LoadAchievement
		// ignores it and copies the local achievement list instead.
		JSONArray JAchives = JSONArray.Parse(data.GetUtfString("achievements"));
		LoadAchievement(JAchives, userInfo[0] == AccountManager.userId);

		//Achievements
		if(uiTable.children.Count == 0)
		{
			if(uiTable.children.Count == 0)
			{
				for(int i = 0; i < listAchievement.Count; i++)
				{
					AddAchievementRow(listAchievement[i]);
				}
				uiTable.repositionNow = true;
			}
		}

		// Rows exist already on later calls, so each one is refreshed in place from the rebuilt
		// listAchievement.
		for (int i = 0; i < uiTable.children.Count; i++)
		{
			UpdateAchievementRow(uiTable.children[i]);
		}
		UpdateUnitList();
	}
	
	/// <summary>
	/// After the popup opens, scrolls the draggable achievement panel towards targetToMove when the
	/// target type is above 2; the destination is clamped by the top edge of the last achievement
	/// row so the list is not scrolled past its end.
	/// </summary>
	public override void HandleOpenPopupCallback()
	{
		base.HandleOpenPopupCallback();
		if(targetToMove != null && targetTypeToMove > 2)
		{
			Vector3 destinationPos = new Vector3(draggablePanel.transform.position.x, targetToMove.position.y, draggablePanel.transform.position.z);
			Vector3 updatePos = new Vector3(destinationPos.x + cameraForDrag.rect.xMin,
			                                destinationPos.y - cameraForDrag.rect.yMin,
			                                0);
			
			Bounds lastAchievementBound = NGUIMath.CalculateAbsoluteWidgetBounds(lastAchievement);
			
			if(lastAchievementBound.max.y > destinationPos.y)
			{
				destinationPos = new Vector3(draggablePanel.transform.position.x, lastAchievementBound.max.y + cameraForDrag.rect.yMin, draggablePanel.transform.position.z);
			}
			draggablePanel.transform.positionTo(0.3f, destinationPos);
		}
	}
	
	/// <summary>
	/// Refreshes one row in the achievements popup if that popup is open; nothing happens when it
	/// is closed.
	/// </summary>
	public static void UpdateOpeningAchievementRow(int achievementType)
	{
		Popup popup = UIPopup.Instance.GetOpeningPopup(UIPopup.PopupType.ACHIEVEMENTS);
		if(popup != null)
		{
			(popup as UIAchievements).UpdateAchievementRow(achievementType);
		}
	}
	
	/// <summary>
	/// Rows are matched by the name AddAchievementRow gave them, so every row with that type prefix
	/// is refreshed.
	/// </summary>
	public void UpdateAchievementRow(int achievementType)
	{
		for(int i = 0; i < uiTable.children.Count; i++)
		{
			if(uiTable.children[i].name == Utils.GetSortCharacters(achievementType)+"_AchievementRowSmall")
			{
				UpdateAchievementRow(uiTable.children[i]);
			}
		}
	}
	
	/// <summary>
	/// Recovers the achievement type from the row name, looks it up in listAchievement and redraws
	/// the title, description, progress or finish text, and crescents.
	/// </summary>
	private void UpdateAchievementRow(Transform achievementRow)
	{
		achievementRowScript = achievementRow.GetComponent<AchievementRow>();
		type = int.Parse(Utils.GetSortNumber(achievementRow.name));
		tempAchievement = GetAchievement(type);
		achievementRowScript.achieveTitleLabel.SetText("Achivements_" + tempAchievement.name + "_Name");
		
		// The quantity variable is set before the description key is processed, so this row's
		// requirement is in place when GetProcessString runs.
		UIVariables.AddVar("quantity", tempAchievement.reqQuantity.ToString("N0"));
		achievementRowScript.profile_lblAchieveDes.text =
				StringProcessor.GetProcessString("Achivements_" + tempAchievement.name + "_Description_" + tempAchievement.level, true);

		// The finish label is always hidden first; only the finished branch shows lblFinishInfo.
		achievementRowScript.transform.Find("LeftPanel/FinishLabel").gameObject.SetActive(false);
		if(tempAchievement.state == (int)AchievementState.DO_ACHIEVEMENT)
		{
			achievementRowScript.lblFinishInfo.text = string.Empty;
			achievementRowScript.barPanel.SetActive(true);
			// Type 4 has no numeric progress, so an unfinished one always shows 0 out of 1 and an
			// empty bar.
			if(tempAchievement.type != 4)
			{
				achievementRowScript.currentPass.text 		= Utils.GetCorrectString(tempAchievement.quantity.ToString("N0"), tempAchievement.reqQuantity.ToString("N0"));
				achievementRowScript.progressBar.sliderValue	= Utils.GetBarWidth(tempAchievement.quantity, tempAchievement.reqQuantity);
			}
			else
			{
				achievementRowScript.currentPass.text 		= Utils.GetCorrectString(0, 1);
				achievementRowScript.progressBar.sliderValue	= Utils.GetBarWidth(0, 1);
			}
		}
		else if(tempAchievement.state == (int)AchievementState.FINISH_ACHIEVEMENT)
		{
			achievementRowScript.barPanel.SetActive(false);
			achievementRowScript.lblFinishInfo.gameObject.SetActive(true);
			// Finished rows show the reached quantity, except types 4 and 17, which show no finish
			// text.
			if(tempAchievement.type != 4 && tempAchievement.type != 17)
			{
				achievementRowScript.lblFinishInfo.text = Localization.instance.Get("Achievements_"+tempAchievement.name+"_FinishLabel") + " " + tempAchievement.quantity.ToString("N0");
			}
			else if(tempAchievement.type == 4)
			{
				achievementRowScript.lblFinishInfo.text = string.Empty;
				// A finished state is 2, so this picks the description with suffix 3.
				achievementRowScript.profile_lblAchieveDes.text = StringProcessor.GetProcessString("Achivements_releasethearchers_Description_"+(tempAchievement.state + 1), true);
			}
			else
			{
				achievementRowScript.lblFinishInfo.text = string.Empty;
			}
		}
		
		// Crescents are filled for completed levels: level 2 unfinished fills only the first, and
		// a finished achievement fills all three.
		for (int i = 0; i < 3; i++)
		{
			if (i < tempAchievement.level - 1 || tempAchievement.state == (int)AchievementState.FINISH_ACHIEVEMENT)
			{
				achievementRowScript.stars[i].spriteName = "Icon_Cresent";
			}
			else
			{
				achievementRowScript.stars[i].spriteName = "BattleEnd_Cresent_Slot";
			}
		}
	}
	
	/// <summary>
	/// Instantiates a row prefab, names it by type so UpdateAchievementRow and GetSortNumber can
	/// find and parse it, and hooks it to the draggable panel so dragging a row scrolls the list.
	/// </summary>
	public void AddAchievementRow(AchievementData achiveItem)
	{
		type = achiveItem.type;
		
		achievementRow = (Instantiate(Resources.Load("Prefabs/Screens/UI/" + "AchievementRowSmall")) as GameObject).transform;
		achievementRow.gameObject.name = Utils.GetSortCharacters(type)+"_AchievementRowSmall";
		
		GameObject obj = NGUITools.AddChildNoInstantiate(uiTable.gameObject, achievementRow.gameObject, false);
		achievementRowScript = achievementRow.GetComponent<AchievementRow>();
		achievementRowScript.dragCamera.draggableCamera = draggablePanel;
		achievementRowScript.SubInit();

		// Type 21 is the last one LoadAchievement creates, so its row gives the bottom bound used
		// by HandleOpenPopupCallback.
		if(type == 21)
		{
			lastAchievement = obj.transform;
		}
	}
	
	public override void Destroy()
	{
		Destroy(gameObject);
	}
	
	/// <summary>
	/// Counts earned crescents: 3 for each finished achievement, otherwise level minus one.
	/// Example: one finished and one at level 2 give 3 + 1 = 4.
	/// </summary>
	private int GetCompletedNum()
	{
		int result = 0;
		for(int i = 0; i < listAchievement.Count; i++)
		{
			if(listAchievement[i].state == (int)AchievementState.FINISH_ACHIEVEMENT)
			{
				result = result + 3;
			}
			else
			{
				result = result + listAchievement[i].level - 1;
			}
		}
		return result;
	}
	
	/// <summary>
	/// Builds the display entry for one achievement type from the raw user record, raising the
	/// level while the quantity already meets the next requirement, at most to 3. Example: with
	/// requirements of 100 and 400 for levels 1 and 2, a level-1 record with quantity 500 climbs to
	/// level 3, and it becomes finished if 500 also meets the level-3 requirement.
	/// </summary>
	private static AchievementData SetAchievement(int uType)
	{
		AchievementReference achiveRef;

        int level = 1;
		int state_ = 0;
		for (int i = 0; i < userAchievement.Count; i++)
		{
			if (userAchievement[i].type == uType)
			{
				level = userAchievement[i].level;
				achiveRef = AchievementReference.Get(uType, level);
				long quantity = userAchievement[i].quantity;
				
				//special case for unlock units
				if(userAchievement[i].type != 4)
				{
					// A stored state of 2 is already finished, so the level is forced to 3 and no
					// requirement is checked.
					if(userAchievement[i].state == 2)
					{
						level 	= 3;
						state_ 	= userAchievement[i].state;
					}
					else
					{
						// For type 7 the current trophy count from data replaces a lower stored
						// quantity, so this path needs Instance and its data set.
						if(userAchievement[i].type == 7 && quantity < Instance.data.GetInt("trophies"))
						{
							quantity = Instance.data.GetInt("trophies");
						}
						if(quantity >= achiveRef.reqQuantity && (level + 1) <= 3)
						{
							level++;
							achiveRef = AchievementReference.Get(uType, level);
							// The second step compares the stored quantity, not the
							// trophy-adjusted one, and is allowed only when the stored level was
							// 1.
							if(userAchievement[i].quantity >= achiveRef.reqQuantity)
							{
								if(userAchievement[i].level + 2 <= 3)
								{
									level++;
									achiveRef = AchievementReference.Get(uType, level);
								}
							}
						}
						if(level == 3)
						{
							if(quantity >= achiveRef.reqQuantity)
							{
								state_ 	= 2;
							}
						}
					}
				}
				else
				{
					// Type 4 levels up by unlocked units instead of quantity: each level's unit in
					// unlockUnits is checked with IsUnlocked against maxBarrackLevel.
					if(IsUnlocked((int)unlockUnits[level - 1]))
					{
						if((level + 1) <= 3)
						{
							level++;
							achiveRef = AchievementReference.Get(uType, level);
							if(IsUnlocked((int)unlockUnits[level - 1]))
							{
								if(userAchievement[i].level + 2 <= 3)
								{
									level++;
									achiveRef = AchievementReference.Get(uType, level);
								}
							}
						}
					}
					
					if(level == 3)
					{
						if(IsUnlocked((int)unlockUnits[level - 1]))
						{
							state_ 	= 2;
						}
					}
				}
				
				return new AchievementData(userAchievement[i].type, quantity, level, state_, achiveRef.name, achiveRef.description, achiveRef.expReward, achiveRef.gemReward, achiveRef.reqQuantity);
			}
		}
		// With no user record, the type starts at level 1 and state 0; type 2 starts at quantity
		// 1, every other type at 0.
		achiveRef = AchievementReference.Get(uType, 1);
		
		return new AchievementData(achiveRef.type, (achiveRef.type == 2 ? 1 : 0), 1, 0, achiveRef.name, achiveRef.description, achiveRef.expReward, achiveRef.gemReward, achiveRef.reqQuantity);
	}

	/// <summary>
	/// Rebuilds the static listAchievement with entries for types 0 to 21. Other players' records
	/// come from the JSON array; for the player's own profile the local list is copied entry by
	/// entry so edits here do not touch it.
	/// </summary>
	public static void LoadAchievement(JSONArray tmpArray, bool isMe = false)
	{
		listAchievement.Clear();
		userAchievement = new List<AchievementData>();
		if(!isMe)
		{
			if(tmpArray != null)
			{
				for (int i = 0; i < tmpArray.Length; i++)
				{
					JSONObject JObj = tmpArray[i].Obj;
					userAchievement.Add(new AchievementData(JObj.GetInt("type"), 
					                                JObj.GetLong("quantity"), 
					                                JObj.GetInt("level"), 
					                                JObj.GetInt("state")));
				}
			}
		}
		else
		{
			List<AchievementData> tempList = new List<AchievementData>(UIAchievements.GetAchievementList());
			for(int i = 0; i < tempList.Count; i++)
			{
				userAchievement.Add(new AchievementData(tempList[i].type, tempList[i].quantity, tempList[i].level, tempList[i].state));
			}
		}
		
		for(int i = 0; i < 22; i++)
		{
			listAchievement.Add(SetAchievement(i));
		}
		// The raw records are only needed while building the list above.
		userAchievement = null;
	}
	
	/// <summary>
	/// When this view belongs to the leaderboard it is kept alive and the base close handling is
	/// skipped; otherwise the popup reference is cleared and the object destroyed.
	/// </summary>
	public override void HandleClosePopupCallback ()
	{
		previousUserId = string.Empty;
		if(UILeaderboard.Instance != null && thisTransform.parent == UILeaderboard.Instance.transform)
		{
			return;
		}
		base.HandleClosePopupCallback();
		targetToMove = null;
		
		UIPopup.Instance.uiViewProfile = null;
		Destroy(gameObject);
	}
	
	private static void SetUserAchivement(AchievementData achievData)
	{
		for(int i = 0; i < listAchievement.Count; i++)
		{
			if(listAchievement[i].type == achievData.type)
			{
				listAchievement[i] = achievData;
			}
		}
	}
	
	public override void ClosePopup()
	{
		base.ClosePopup();

		// The chapter manager is told the achievements view closed while it is running; a missing
		// receiver is not an error.
		if (ChapterManager.IsRunning) ChapterManager.Instance.SendMessage("OnCloseUIAchievements", gameObject, SendMessageOptions.DontRequireReceiver);
	}
	
	public void CloseAll()
	{
		UIPopup.Instance.CloseAll();
	}
	
	/// <summary>
	/// While the clan view is showing, the device back action returns to the profile instead of
	/// closing the popup.
	/// </summary>
	public override void ClosePopupByBtnBack()
	{
		if(btnBack.gameObject.activeSelf)
		{
			EventBack();
		}
		else
		{
			ClosePopup();
		}
	}
	
	/// <summary>
	/// Returns null after logging when the type is not in listAchievement, for example before
	/// LoadAchievement has run.
	/// </summary>
	public static AchievementData GetAchievement(int uType)
	{
		for (int i = 0; i < listAchievement.Count; i++)
		{
			if (listAchievement[i].type == uType)
			{
				return listAchievement[i];
			}
		}
		Utils.Log("CANT FIND ACHIEVEMENT!");
		return null;
	}
	
	/// <summary>
	/// A unit counts as unlocked when its required barracks level is not above the static
	/// maxBarrackLevel set for the profile being viewed.
	/// </summary>
	public static bool IsUnlocked(int unitType)
	{
		SoldierReference reference = SoldierReference.Get(unitType);
        if (reference.barracksRequireLevel <= maxBarrackLevel) return true;
        return false;
	}

	#region ButtonStates
	private void EventVisit()
	{
		UIManager.Instance.EvenVisit(data.GetUtfString("profileId"));
	}
	
	/// <summary>
	/// The clan id comes from the button's inputParams. Inside the leaderboard, clan or tribe-war
	/// panels the host switches its own content; when standalone, the profile is hidden and a clan
	/// view is created once and reused inside this popup.
	/// </summary>
	private void EventViewClan(UIButtonMessage button)
	{
		Clan.viewClanId = button.inputParams[0].ToString();
		if(UILeaderboard.Instance != null && transform.parent == UILeaderboard.Instance.transform)
		{
			UIPopup.Instance.popupLeaderboard.ChangeContent(UILeaderboard.TabType.VIEW_CLAN, UILeaderboard.Instance.currentTab);
		}
		else if(UIClan.Instance != null && transform.parent == UIClan.Instance.transform)
		{
			if(Director.Instance.IsGameScreen())
			{
				UIPopup.Instance.popupClan.ChangeContent(UIClan.TabType.CLAN_CASTLE_VIEW_CLAN, UIClan.Instance.CurrentTab, true);
			}
			else
			{
				UIPopup.Instance.popupClan.ChangeContent(UIClan.TabType.CLAN_CASTLE_VIEW_CLAN, UIClan.Instance.CurrentTab, false);
			}

		}
		else if(UITribeWar.Instance != null && transform.parent == UITribeWar.Instance.transform)
		{
			UITribeWar.Instance.HideBtnBack();
			UITribeWar.Instance.ChangeTab(UITribeWar.Instance.currentTab);
			UITribeWar.Instance.ChangeContent(UITribeWar.Instance.currentTab);
		}
		else
		{
			// Only the first profile id is kept, so several clan jumps still lead Back to the
			// profile that was opened originally.
			if(string.IsNullOrEmpty(previousUserId)) previousUserId = data.GetUtfString("profileId");
			
			btnBack.gameObject.SetActive(true);
			
			//get rid of view profile
			viewProfileContent.gameObject.SetActive(false);
			
			if(viewClanContent == null)
			{
				GameObject viewClanPopup = NGUITools.AddChild(gameObject, Resources.Load(Global.uiPrefabPath + "Leaderboard/ViewClanContent", typeof(GameObject)) as GameObject);
				viewClanPopup.name = "ViewClanContent";
				viewClanContent = viewClanPopup.GetComponent<UIViewClanContent>();
				viewClanContent.Init();
			}
			
			Utils.SetActive(viewClanContent.gameObject, true);
			viewClanContent.Open(false, true, false);
		}
	}
	
	private void EventInvite()
	{
		SFSConnector.Self.InviteJoinClan(data.GetUtfString("profileId"));
	}
	
	/// <summary>
	/// From the clan view, restores viewingUserInfo with the remembered id and calls Open, which
	/// requests that profile again; in the other branch it shows the player's own clan instead.
	/// </summary>
	private void EventBack()
	{
		if(!uiWarLogContent.gameObject.activeSelf)
		{
			NGUITools.SetActive(uiWarLogContent.gameObject, false);
			NGUITools.SetActive(uiWarLogContent.lblNoWarLog.gameObject, false);
			viewingUserInfo = new object[] {previousUserId, UIManager.Instance.gameObject};
			btnBack.gameObject.SetActive(false);
			viewClanContent.gameObject.SetActive(false);
			previousUserId = string.Empty;
			Open();
		}
		else
		{	
			NGUITools.SetActive(uiWarLogContent.gameObject, false);
			NGUITools.SetActive(uiWarLogContent.lblNoWarLog.gameObject, false);
			btnViewClan.inputParams = new object[] { AccountManager.clanId };
			EventViewClan(btnViewClan);
		}
	}
	
	/// <summary>
	/// Opens the preference popup with the status passed in by HandleTribeWarButton and greys the
	/// button while that popup is up.
	/// </summary>
	private void OpenTribeWarPreference(UIButtonMessage btn)
	{
		bool status = (bool)btn.inputParams[0];
		UIPopup.Instance.SetContent(UIPopup.PopupType.TRIBE_WAR_PREFERENCE, null, 
		                            new object[] { status });
		GrayScale.SetGrayScale(btnTribeWar.gameObject, true);
	}
	#endregion
}

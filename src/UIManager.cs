/*
 * Drives the village HUD and the popup flow, both for the player's own village and for a visited
 * or scouted village. Init handles the own village and InitViewOtherPlayer handles a visit; each
 * sets the static Instance that the rest of the game calls into, and DisplayUserInfo then fills
 * the resource, league, trophy, builder and shield widgets through HUDUser. Full-screen panels
 * (shops, campaign, war map, village editor) are spawned from MyPoolManager on first use, parented
 * under uiPanel and tracked by SetPopup's currentPopup/prevPopup pair, which HidePopup and
 * CloseShopOrCampaign unwind. Server requests go through SFSConnector with handler names passed as
 * strings, and isSendingRequest keeps visit, scout and replay requests from overlapping. Screen
 * changes wait in coroutines until LoadingTransition has finished fading out.
 */
using UnityEngine;
using System.Collections;
using Sfs2X.Entities.Data;
using UnityEngine.SocialPlatforms;
using System;
using Boomlagoon.JSON;
using UnityEngine.SocialPlatforms.GameCenter;
using System.Collections.Generic;
using System.Text.RegularExpressions;

/// <summary>
/// Every instance member depends on Init or InitViewOtherPlayer having run first, because those
/// methods assign Instance and resolve the transform-path references the other methods use.
/// </summary>
public class UIManager : MonoBehaviour
{
    /// <summary>
    /// Shared-preferences key that Init reads and RequestPermissions writes. Once it holds "true",
    /// Init stops showing the Android permission alert, even if the permissions are still not
    /// granted.
    /// </summary>
    public const string PERMISSION_REQUIRE_KEY = "PERMISSION_REQUIRE_KEY";

    /// <summary>
    /// Static so that the id survives the 0.2 s Invoke in EvenVisit. LoadPlayerData has no
    /// parameters and reads the target user from here.
    /// </summary>
    public static string selectedVisitUserId = string.Empty;

    /// <summary>
    /// Set by Init and InitViewOtherPlayer and cleared by HideAllUI. The static HandleErrorParse
    /// overload and other callers dereference it, so it must not be used between HideAllUI and the
    /// next initialisation.
    /// </summary>
    public static UIManager Instance {get;private set;}
    private UIShopBuilder uiShopBuilder;
    private UIShopTreasure uiShopTreasure;
    /// <summary>
    /// Created lazily by OpenCampaign from the "UICampaign" pool entry. CacheUICampaign only spawns
    /// and despawns that prefab and does not assign this field.
    /// </summary>
    public UICampaign uiCampaign;
    /// <summary>
    /// Created lazily in GetWarMapCallback. After that, the same instance is reopened with each new
    /// map payload.
    /// </summary>
    public UITribeWarMap uiClanWar;
    private UIFriend uiFriend;

    private List<string> fullScreenPopup = new List<string>()
    {
        "PopupShop",
        "PopupCampaign",
        "PopupChosenShop"
    };

    public UIPopup uiPopup;

    public UISlider expSlider;
    public UISlider goldSlider;
    public UISlider waterSlider;
    public UISlider darkWaterSlider;

    public UILabel goldLabel;
    public UILabel gemLabel;
    public UILabel liquidLabel;
    public UILabel darkLiquidLabel;
    public UILabel levelLabel;
    public UILabel levelUsername;
    public UILabel expLabel;
    public UILabel shieldLabel;
    public UILabel trophyLabel;
    public StringProcessor maxGoldLabel;
    public StringProcessor maxWaterLabel;
    public StringProcessor maxDarkWaterLabel;
    public UILabel numBuilderLabel;
    public UITable topRightTable;

    public GameObject darkWaterPrefab;
    public Transform inboxNotice;
    public UILabel inboxNoticeNum;
	/// <summary>
	/// Unread defense reports, taken from notice type 0 in LoadNoticesCallback. Together with
	/// numInboxNotices it makes up the single number shown on the inbox badge.
	/// </summary>
	public int numDefenseNotices;
	/// <summary>
	/// Unread inbox messages, taken from notice type 1. MarkNotices resets this count to zero
	/// locally before the server reply recounts it.
	/// </summary>
	public int numInboxNotices;
    public Transform leagueNotice;
    public UILabel leagueNoticeNum;
    public Transform remainingWarAttacksNotice;
    public UILabel remainingWarAttacksNum;
    public Transform shopNotice;
    public UILabel shopNoticeNum;
    public Transform achievementNotice;
    public UILabel achievementNoticeNumLabel;

    public TweenScale iconGoldSpriteTween;
    public TweenScale iconWaterSpriteTween;
    public TweenScale iconDarkWaterSpriteTween;
    public TweenScale iconExpSpriteTween;
    public TweenScale iconGemSpriteTween;

    public Transform levelUpAnimation;
    public GameObject levelUpSpinBg;
    public UILabel levelUpNumber;
    public Transform gainPearlAnimation;
    public GameObject gainPearlSpinBg;

    public GameObject uiPanel;
    public UIPanel panelPopup;
    public Transform thisTransform;
    public GameObject thisPanel;
    public GameObject currentPopup;
    public GameObject secondPopup;
	public LoadingSand loadingSand;

    public UIShop uiShop;

    public UIClanChat uiClanChat;

    public GameObject thisCamera;
    public GameObject mainUI;
    private GameObject prevPopup;
    private GameObject closeButton;
    public GameObject chatContainer;
    private UIDraggableChatPanel draggableChatPanel;
    
    private TweenScale panel;
    private float scaleDuration = 0.1f;
    private float tweenAlphaDuration = 0.2f;
    private float slideDuration = 0.2f;

    /// <summary>
    /// Repeat interval, in seconds, for DoUpdateShieldTime. It is 30 by default and drops to 1 once
    /// less than 3600 seconds of shield are left.
    /// </summary>
    private int updateShieldTimeSeconds = 30;

    private bool animating = false;
    public bool hasDarkWater;
    public bool isShopOpening;

    /// <summary>
    /// Scratch reference to the most recently spawned or loaded UI prefab. Every Open* method
    /// overwrites it, so it is only meaningful right after the spawn that set it.
    /// </summary>
    private Transform tempUIPrefab;

    public UISprite mainBackground;

    public UIObjectInfo uiObjectInfo;

    public Camera gameScreenCamera;
    public Camera mainCamera;

    /// <summary>
    /// Set by InitViewOtherPlayer. It makes DisplayUserInfo switch to the visited player's data and
    /// makes Destroy release only the popup manager.
    /// </summary>
    public bool isViewingOtherPlayer;
    /// <summary>
    /// While true, OpenShop, OpenShopBuilder, OpenShopTreasure, OpenEditVillage, OpenSetting and
    /// similar entry points do nothing. CloseShopOrCampaign clears it.
    /// </summary>
    public bool isUICampOpen;

    public GameObject fadePlane;
    UISprite btnInfoViewOther;

    /// <summary>
    /// Busy flag for requests started here (visit, scout, war replay), and also cleared by the clan
    /// create callbacks and HandleErrorParse. AutoTapCheckOnlineTime skips its check while this
    /// flag is set.
    /// </summary>
    public bool isSendingRequest;
    GameObject openChatBtn;

    bool isRecording;

    public UISprite leagueIcon;
    public UILabel leagueLabel;
    public UISprite otherLeagueIcon;
    public UILabel otherLeagueLabel;

    public GameObject helpShiftNotice;
    public UILabel helpShiftNoticeLabel;
    public GameObject loadingIndicator;

    /// <summary>
    /// News count from notice type 3. It keeps its last value when a later notice list has no
    /// type-3 entry; ClearNewsNotice resets it.
    /// </summary>
    public int newNewsNotices;
    public UIPopupEditVillage popupEditVillage;
    public EditVillageUI editVillageUI;
    /// <summary>
    /// Dim-panel texture found in Init. DestroyFakeScreen releases its mainTexture.
    /// </summary>
    private UITexture fakeScreen;

    private GameObject scoutPanel;
    /// <summary>
    /// Compared numerically with the server's "accStatus" and "gameServiceStatus" integers, which
    /// rely on ADD_NEW being 0 and the others following in declaration order, so reordering the
    /// members changes how server replies are read.
    /// </summary>
    public enum GameServiceStatus
    {
        ADD_NEW = 0,
        ALREADY_ADDED,
        ANOTHER_ACCOUNT,
        DO_NOTHING,
        ACCOUNT_NOT_EXIST
    };

    public static string FAKE_GAME_CENTER_ID = "2000";

    UIButtonMessage btnPrevScout, btnNextScout, btnClanWar;

    /// <summary>
    /// Holds the war-log entry of the scouted player while InitViewOtherPlayer fills the replay
    /// section of the scout panel.
    /// </summary>
    private ISFSObject tempUserObject;

    /// <summary>
    /// Own-village setup. It resolves scene objects by path, sets Instance, builds the gem shop
    /// table, prepares notice badges and achievement state, schedules the DAU send and the
    /// online-time check, and may prompt for Android permissions. Init runs once per game-screen
    /// load; InitViewOtherPlayer is its counterpart for visits.
    /// </summary>
    public void Init()
    {
        // EnableUI, DisableUI and the floor-camera methods toggle this camera, so it must be taken
        // from the current screen before any of them runs.
        mainCamera = Director.Instance.currentScreen.screenCamera;
        isViewingOtherPlayer = false;
        thisTransform = transform;
        // The visited-village HUD shares this prefab and stays hidden in own-village mode.
        // InitViewOtherPlayer does the reverse.
        Utils.SetActive(thisTransform.Find("Camera/Anchor/Panel/ViewOtherMainUI").gameObject, false);
        Global.isGemOnSale = false;
        int[] temp;
        // The market code picks which gem-amount table feeds the shop entries; any market other
        // than "en" uses the Arabic table.
        if (ServerConfig.Instance.GetMarket() == "en")
        {
            temp = GameConstants.ENGLISH_PURCHASE_GEMS;
        }
        else
        {
            temp = GameConstants.ARABIC_PURCHASE_GEMS;                
        }
        // Builds the six treasure-shop gem packs. The starter pack takes index 5 of each table and
        // the other packs take 0 to 4, so the amount, sale flag, sale percentage and billing id
        // for a pack must all sit at the same index in their arrays. For example, the pack priced
        // 4.99 reads temp[0], GEM_SALES[0], GEM_SALE_PERCENTAGES[0] and strGems[0].
        UIShopTreasure.LIST_ITEMS = new TreasureItem[] { 
            new TreasureItem(TreasureItem.Type.GEM, "ShopTreasure_Starter_Gems",         temp[5], "Store_Icon_Pearl00", 0, 0.99f,  GameConstants.GEM_SALES[5], GameConstants.GEM_SALE_PERCENTAGES[5], InAppBillingAndroid.strGems[5]),
            new TreasureItem(TreasureItem.Type.GEM, "ShopTreasure_Pile_Of_Gems",         temp[0], "Store_Icon_Pearl01", 0, 4.99f,  GameConstants.GEM_SALES[0], GameConstants.GEM_SALE_PERCENTAGES[0], InAppBillingAndroid.strGems[0]),
            new TreasureItem(TreasureItem.Type.GEM, "ShopTreasure_Bag_Of_Gems",          temp[1], "Store_Icon_Pearl02", 0, 9.99f,  GameConstants.GEM_SALES[1], GameConstants.GEM_SALE_PERCENTAGES[1], InAppBillingAndroid.strGems[1]),
            new TreasureItem(TreasureItem.Type.GEM, "ShopTreasure_Sack_Of_Gems",         temp[2], "Store_Icon_Pearl03", 0, 19.99f, GameConstants.GEM_SALES[2], GameConstants.GEM_SALE_PERCENTAGES[2], InAppBillingAndroid.strGems[2]),
            new TreasureItem(TreasureItem.Type.GEM, "ShopTreasure_Box_Of_Gems",          temp[3], "Store_Icon_Pearl04", 0, 49.99f, GameConstants.GEM_SALES[3], GameConstants.GEM_SALE_PERCENTAGES[3], InAppBillingAndroid.strGems[3]),
            new TreasureItem(TreasureItem.Type.GEM, "ShopTreasure_Chest_Of_Gems",        temp[4], "Store_Icon_Pearl05", 0, 99.99f, GameConstants.GEM_SALES[4], GameConstants.GEM_SALE_PERCENTAGES[4], InAppBillingAndroid.strGems[4])
        };

        // When ChapterManager will load, the main HUD is moved to layer 20, the same layer the
        // chat panel's children receive a few lines below.
        if (ChapterManager.WillChapterManagerLoad)
        {
            GameObject mainUIObject = thisTransform.Find("Camera/Anchor/Panel/MainUI").gameObject;
            if (mainUIObject != null)
            {
                mainUIObject.layer = 20;
            }
        }

		// LoadingSand lives under a separate UIClouds root, so it is looked up by absolute path.
		// Find returns null if that root is missing, and the chained .gameObject then throws.
		loadingSand = GameObject.Find ("UIClouds/Camera/Anchor/Panel/LoadingSand").gameObject.GetComponent<LoadingSand> ();

        // Instance is published before uiShop, uiObjectInfo, uiPopup and uiClanChat are
        // initialised, so those steps already run with UIManager.Instance set.
        Instance = this;
        // The shop controller is added as a component at runtime. Its panels are created later by
        // the Open* methods.
        uiShop = gameObject.AddComponent<UIShop>();
        StartCoroutine(CacheUICampaign());

        leagueIcon.gameObject.SetActive(true);
        leagueLabel.gameObject.SetActive(true);

        uiObjectInfo = thisTransform.Find("Camera/Anchor/PanelPopup/UIObjectInfoPanel").GetComponent<UIObjectInfo>();
        uiObjectInfo.Init(uiObjectInfo.gameObject);

        uiPopup.Init();

        if (ChapterManager.WillChapterManagerLoad)
        {
            GameObject popupChatObject = thisTransform.Find("Camera/Anchor/PanelChat").gameObject;
            if (popupChatObject != null)
            {
                NGUITools.SetChildLayer(popupChatObject.transform, 20);
            }
        }
        
        uiClanChat.Init();
        
        Utils.SetActive(levelUpAnimation.gameObject, false);
        Utils.SetActive(gainPearlAnimation.gameObject, false);
        // Inbox and shop badges start hidden. LoadNotices and DisplayShopNoticesNumber turn them
        // on when counts arrive.
        HideNoticesNumber();
        HideShopNoticesNumber();

        // The achievement badge is shown only when at least one achievement can be claimed.
        if (UIAchievements.CountClaimAchievement() > 0)
        {
            DisplayAchievementNumber();
        }
        else
        {
            HideAchievementNoticesNumber();
        }
        
        // HUDUser must be initialised before the league and trophy achievement updates below,
        // because those updates read league and trophies from it.
        HUDUser.Instance.Init();
        LoadNotices();

        // When the previous screen id is 0, the loading transition is switched off directly
        // instead of being faded.
        if (Director.Instance.GetPreviousScreenId() == 0)
            LoadingTransition.Instance.SetUnactive();

        // Invoke resolves SendDAUToServer by name, so renaming that method silently stops the DAU
        // call.
        Invoke("SendDAUToServer", 5);

        UIAchievements.UpdateLeagueAchievement(17, HUDUser.Instance.GetLeagueType(HUDUser.Instance.currentLeague));

        // The trophy achievement is only updated on the player's own game screen, not while
        // visiting another village or moving to a fight.
        if (Global.isOnGameScreen && !Global.isViewingOther && !Global.isMovingToFightScreen && HUDUser.Instance != null)
        {
            UIAchievements.UpdateTrophyBuildingAchievement(7, HUDUser.Instance.GetTrophies());
        }
        
        // The support badge is cleared first, then the current notification count is requested
        // again, so any badge shown afterwards reflects fresh data.
        ClearHelpShiftNotify();
        
        MyHelpshift.Instance.QueryNotificationCount(true);
        HideLoadingIndicator();

        PurchaseManager.Check();
        DisplayLeagueNoticesNumber();
        DisplayRemainingWarAttacksNumber();

        // The fake-screen texture is looked up once here, so DestroyFakeScreen can release it
        // later without searching again.
        fakeScreen = transform.Find("Camera/Anchor/PanelPopup/DimPanel/FakeScreen").GetComponent<UITexture>();

        // AutoTapCheckOnlineTime returns immediately until this static flag is set.
        CONTINUE_AUTO_TAP_CHECK = true;

        // The online-time reference point restarts at the current server time when none exists
        // yet, or when the player was offline for at least MIN_SECONDS_TO_RESET_CHECK_ONLINE
        // seconds. This guarantees checkOnlinePointTime has a value before AutoTapCheckOnlineTime
        // reads .Value.
        if (AccountManager.checkOnlinePointTime == null || (int)AccountManager.offlineDurationSeconds >= GameConstants.MIN_SECONDS_TO_RESET_CHECK_ONLINE)
        {
            AccountManager.SetCheckOnlinePoint(SFSConnector.GetCurrentServerTime());
        }

        // The first check runs after 15 s and then every 5 s. DoReturnHome cancels it by name
        // before the game screen reloads.
        if (GameConstants.ENABLE_AUTOTAP_CHECK && !Global.isCheat)
        {
            InvokeRepeating("AutoTapCheckOnlineTime", 15.0f, 5.0f);
        }

        NGUITools.SetActive(thisTransform.Find("Camera/Anchor/Panel/MainUI/BottomLeft/BtnRemoveWar").gameObject, false);

        FindAndHandleClanWarButton();

        // Clears the scout-time caches so that EventAttackWarCallback cannot restore unit or HUD
        // data left over from an earlier war scout.
        ViewOtherScreen.cachePlayerUnitForWarFight = null;
        ViewOtherScreen.cachePlayerHUDForWarFight = null;

        // Check Adjust Log Info
        try
        {

            // A pending log kept in shared preferences is parsed, written through LogManager and
            // then reset to an empty string, so it is sent at most once. It is only sent when a
            // user id is known. The surrounding try/catch keeps a parse or plugin failure from
            // stopping the rest of Init.
            if (MyAndroidPlugins.SharedPreferencesGetString(MyAdjust.AdjustLogPrefKey) != string.Empty && AccountManager.userId != null && AccountManager.userId != string.Empty && AccountManager.userId != string.Empty)
            {
                JSONObject logInfo = JSONObject.Parse(MyAndroidPlugins.SharedPreferencesGetString(MyAdjust.AdjustLogPrefKey));
                Singleton<LogManager>.Instance.WriteLog(8, DateTime.Now, string.Empty, null, logInfo);
                MyAndroidPlugins.SharedPreferencesSet(MyAdjust.AdjustLogPrefKey, string.Empty);
            }

        }
        catch (Exception e)
        {
            UnityEngine.Debug.Log("Adjust Log exception: " + e.Message);
        }

        // Init for GCM PUSH AFTER DAU, ADJUST TRACKING
        if (AccountManager.Self != null && !AccountManager.Self.fromAnotherScreen)
        {
            AccountManager.Self.InitGcm();
        }

        // The alert is offered only while the preference key is not "true" and one of the two
        // permissions is missing. RequestPermissions is attached to the alert-button event before
        // the alert is shown, so the button press reaches it.
        if (MyAndroidPlugins.SharedPreferencesGetString(PERMISSION_REQUIRE_KEY) != "true")
        {
            if (!MyGooglePlay.IsPermissionGranted("android.permission.GET_ACCOUNTS")
                || !MyGooglePlay.IsPermissionGranted("android.permission.READ_PHONE_STATE"))
            {
                CustomAlertManager.alertButtonClickedEvent += RequestPermissions;
                MyAndroidPlugins.ShowAlert(Localization.instance.Get("PermissionRequire_Title_Android"),
                                            Localization.instance.Get("PermissionRequire_Message_Android"),
                                            Localization.instance.Get("Settings_BtnOk"));
            }
        }
    }

    /// <summary>
    /// Handles the permission alert's button. The pressed label is compared with three localized
    /// strings; on a match the handler detaches itself, records the key so Init will not ask again,
    /// and requests both permissions. Any other label leaves the handler subscribed, so it still
    /// reacts to a later alert button.
    /// </summary>
    private void RequestPermissions(string confirm)
    {
        if (confirm == Localization.instance.Get("TextYes")
                || confirm == Localization.instance.Get("Settings_BtnOk")
                || confirm == Localization.instance.Get("TextUpdateNow"))
        {
            CustomAlertManager.alertButtonClickedEvent -= RequestPermissions;

            MyAndroidPlugins.SharedPreferencesSet(UIManager.PERMISSION_REQUIRE_KEY, "true");
            Singleton<MyGooglePlay>.Instance.RequestPermissions(
                new string[] { "android.permission.GET_ACCOUNTS", "android.permission.READ_PHONE_STATE" });
        }
    }

    /// <summary>
    /// Looks up the clan-war button once and caches it. It shows the button in normal colours with
    /// the remaining-attacks badge for clan members, and greyed out without the badge otherwise.
    /// CreateClanSucceeded and JoinClanSucceeded call it again when membership changes.
    /// </summary>
    public void FindAndHandleClanWarButton()
    {
        if (btnClanWar == null)
        {
            btnClanWar = thisTransform.Find("Camera/Anchor/Panel/MainUI/BottomLeft/BtnClanWar").GetComponent<UIButtonMessage>();
        }

        if (AccountManager.IsInClan())
        {
            GrayScaleNGUI.SetNormal(btnClanWar.gameObject, true, true);
            DisplayRemainingWarAttacksNumber();
        }
        else
        {
            HideRemainingWarAttacksNumber();
            GrayScaleNGUI.SetGrayScale(btnClanWar.gameObject, true, true);
        }
    }
    

    /// <summary>
    /// Runs after the game screen is up. It starts game-service authentication when flagged and
    /// connected, and shows the Google sign-in reminder at most once per request, counting how
    /// often it was shown in PlayerPrefs. It then opens the war map if ReturnHome asked for it.
    /// </summary>
    public void LoginGameService()
    {
        if (AccountManager.shouldAuthenticateGameService && MyGooglePlay.IsConnectedToGooglePlay())
        {
            UnityEngine.Social.localUser.Authenticate(ProcessGameCenterAuthentication);
        }

        // Before the tutorial is done, the reminder request is dropped rather than postponed.
        if (GoogleAchievement.shouldShowReminder && !ChapterManager.IsTutorialCompleted)
        {
            Debug.Log("Tutorial is not completed, don't show the pop up reminder.");
            GoogleAchievement.shouldShowReminder = false;
        }

        if (GoogleAchievement.shouldShowReminder && ChapterManager.IsTutorialCompleted)
        {
            if (!MyGooglePlay.IsConnectedToGooglePlay())
            {
                GoogleAchievement.shouldShowReminder = false;
                // The counter is increased by one and saved each time the reminder popup is shown.
                // For example, a stored 2 becomes 3 before the popup opens.
                int numberOfShowedSignInReminder = PlayerPrefs.GetInt(GoogleAchievement.GoogleSignInReminderKey, 0) + 1;
                PlayerPrefs.SetInt(GoogleAchievement.GoogleSignInReminderKey, numberOfShowedSignInReminder);
                PlayerPrefs.Save();
                Debug.Log("=======GoogleSignInReminderKey====SAve 2======" + PlayerPrefs.GetInt(GoogleAchievement.GoogleSignInReminderKey, 0));
                UIPopup.Instance.SetContent(UIPopup.PopupType.SIGN_IN_REMINDER, null, null);
            }
            else
            {
                GoogleAchievement.shouldShowReminder = false;
            }
        }
        UIAchievements.UpdateGoogleAchievements();

        // The flag is cleared before opening, so a failed or refused open is not retried. Nothing
        // opens for players who are not in a clan.
        if (UIManager.shouldOpenWarMapImmediately)
        {
            UIManager.shouldOpenWarMapImmediately = false;
            if (AccountManager.IsInClan())
            {
                if (TribeWarManager.Instance.isViewingOldWar)
                {
                    OpenOldClanWar(TribeWarManager.Instance.warId);
                }
                else
                {
                    OpenClanWar();
                }
            }
        }
    }

    // Fix GameCenter User Have UserName, or have an Emoji
    public static string RemoveSpecialCharacters(string str)
    {       
        return Regex.Replace(Utils.RemoveEmoji(str.TrimStart().TrimEnd()), @"[^\w\.@-]", string.Empty);
    }

    /// <summary>
    /// Authentication result handler, also called with true from OnGooglePlayConnected. On success
    /// while the game screen is loaded, a Google Play id that differs from the logged-in account
    /// triggers a server check: LoadUsingGameCenter during the tutorial, CheckGameServiceId
    /// otherwise. If the screen is not ready, shouldAuthenticateGameService stays true so
    /// LoginGameService will try again.
    /// </summary>
    public void ProcessGameCenterAuthentication(bool success)
    {
        if (success)
        {
            AccountManager.shouldAuthenticateGameService = false;

            Debug.Log("===============Authenticated success, userName: " + MyGooglePlay.GetGooglePlayEmail() + " | userId: " + MyGooglePlay.GetGooglePlayID());

            if (Global.isScreenLoaded && Global.isOnGameScreen && SFSConnector.Self != null)
            {
                // No request is made when the account already logs in with this same Google Play
                // id.
                if (!AccountManager.IsLoginUsingGooglePlay() || AccountManager.googleId != MyGooglePlay.GetGooglePlayID())
                {
                    if (ChapterManager.IsTutorialRunning)
                        SFSConnector.Self.LoadUsingGameCenter(gameObject, MyGooglePlay.GetGooglePlayID(), MyGooglePlay.GetGooglePlayEmail(), "LoadUsingGameCenterSuccess", "LoadUsingGameCenterError");
                    else
                    {
                        SFSConnector.Self.CheckGameServiceId(gameObject, MyGooglePlay.GetGooglePlayID(), MyGooglePlay.GetGooglePlayEmail(), "CheckGameServiceIdSuccess", "CheckGameServiceIdError");
                    }
                }
                AccountManager.shouldAuthenticateGameService = false;
            }
            else
                AccountManager.shouldAuthenticateGameService = true;
        }
        else
        {
            // On failure only the cached login id is cleared; the authenticate flag keeps its
            // value.
            AccountManager.currentLoginGooglePlayId = string.Empty;
            Debug.Log("++++++++++Failed to authenticate");
        }
    }

    /// <summary>
    /// Server reply to CheckGameServiceId. It is ignored while either war tutorial runs.
    /// ANOTHER_ACCOUNT pointing at a different user offers to load that village. ACCOUNT_NOT_EXIST
    /// offers to link the Google Play id to this village, unless the account already uses Google
    /// Play or that offer is already showing. Other statuses change nothing.
    /// </summary>
    void CheckGameServiceIdSuccess(ISFSObject objData)
    {
        if (TribeWarTutorial.isRunning || TribeWarInOutTutorial.isRunning) return;

        int serverStatus = objData.GetInt("accStatus");
        Debug.Log("~~~~~~~~~ Check Game Service ID Success / Status : " + serverStatus + " / Is login using google play : " + AccountManager.IsLoginUsingGooglePlay());

        if (serverStatus == (int)UIManager.GameServiceStatus.ANOTHER_ACCOUNT)
        {
            Debug.Log("~~~~Another account/load new village : " + objData.GetUtfString("userId") + " townHallLevel" + objData.GetInt("townHallLevel") + " " + objData.GetUtfString("name") + " userLevel " + objData.GetInt("level"));

            if (AccountManager.userId != objData.GetUtfString("userId"))
            {
                // Other popups are closed without animation first, except when a human-confirm,
                // play-long-time or first-start popup is open. Those stay up and the alert opens
                // alongside them.
                if (!UIPopup.Instance.IsPopupOpen(UIPopup.PopupType.HUMAN_CONFIRM)
                    && !UIPopup.Instance.IsPopupOpen(UIPopup.PopupType.PLAY_LONG_TIME)
                        && !UIPopup.Instance.IsPopupOpen(UIPopup.PopupType.FIRST_START_SCREEN))
                {
                    UIPopup.Instance.CloseAllNoAnimation();
                }

                // The alert receives the other village's user id, town-hall level, name and player
                // level, so the player can see what would be loaded.
                UIPopup.Instance.SetContent(UIPopup.PopupType.GAME_SERVICE_ALERT, null, objData.GetUtfString("userId"), objData.GetInt("townHallLevel"), objData.GetUtfString("name"), objData.GetInt("level"), false);
            }
        }
        else if (serverStatus == (int)UIManager.GameServiceStatus.ACCOUNT_NOT_EXIST)
        {
            if (!AccountManager.IsLoginUsingGooglePlay() && !GoogleAchievement.isAddGameServiceToAccountPopupShowing)
            {
                if (!UIPopup.Instance.IsPopupOpen(UIPopup.PopupType.HUMAN_CONFIRM)
                    && !UIPopup.Instance.IsPopupOpen(UIPopup.PopupType.PLAY_LONG_TIME)
                        && !UIPopup.Instance.IsPopupOpen(UIPopup.PopupType.FIRST_START_SCREEN))
                {
                    UIPopup.Instance.CloseAllNoAnimation();
                }
                UIPopup.Instance.SetContent(UIPopup.PopupType.ADD_GAME_SERVICE_TO_VILLAGE, null, MyGooglePlay.GetGooglePlayID());
            }
        }
    }

    void CheckGameServiceIdError(int error)
    {
        Debug.LogError("CheckGameServiceIdError " + error);
    }

    /// <summary>
    /// Server reply to LoadUsingGameCenter, which is only sent during the tutorial. ADD_NEW stores
    /// the Google Play id as the account's id. ALREADY_ADDED only logs. ANOTHER_ACCOUNT offers the
    /// other village using the same popup rules as CheckGameServiceIdSuccess.
    /// </summary>
    void LoadUsingGameCenterSuccess(ISFSObject objData)
    {
        Debug.Log("###Load Using Google Play Success:  " + objData.GetUtfString("userId") + " gameServiceStatus " + objData.GetInt("gameServiceStatus") +  " townHallLevel" + objData.GetInt("townHallLevel") + " " + objData.GetUtfString("name") + " userLevel " + objData.GetInt("level"));

        int gameServiceStatus = objData.GetInt("gameServiceStatus");
        switch (gameServiceStatus)
        {
            case (int)UIManager.GameServiceStatus.ADD_NEW:

                Debug.Log("~~~~~~~~Status : " + gameServiceStatus + " ADD NEW");
                AccountManager.googleId = MyGooglePlay.GetGooglePlayID();
                break;

            case (int)UIManager.GameServiceStatus.ALREADY_ADDED:

                Debug.Log("~~~~~~~~Status : " + gameServiceStatus + " ALREADY ADDED");
                break;

            case (int)UIManager.GameServiceStatus.ANOTHER_ACCOUNT:

                Debug.Log("~~~~~~~~Status : " + gameServiceStatus + "ANOTHER ACCOUNT / LOAD NEW VILLAGE");

                if (AccountManager.userId != objData.GetUtfString("userId"))
                {
                    if (!UIPopup.Instance.IsPopupOpen(UIPopup.PopupType.HUMAN_CONFIRM)
                        && !UIPopup.Instance.IsPopupOpen(UIPopup.PopupType.PLAY_LONG_TIME)
                        && !UIPopup.Instance.IsPopupOpen(UIPopup.PopupType.FIRST_START_SCREEN))
                    {
                        UIPopup.Instance.CloseAllNoAnimation();
                    }

                    // The alert is shown only when TribeWarTutorial is not completed or
                    // TribeWarInOutTutorial's second part is completed; otherwise the popups are
                    // closed and nothing new appears.
                    if (!TribeWarTutorial.isTutorialCompleted || TribeWarInOutTutorial.isTutorial2Completed)
                    {
                        UIPopup.Instance.SetContent(UIPopup.PopupType.GAME_SERVICE_ALERT, null, objData.GetUtfString("userId"), objData.GetInt("townHallLevel"), objData.GetUtfString("name"), objData.GetInt("level"), false);
                    }
                }

                break;
        }
    }

    void LoadUsingGameCenterError(int error)
    {
        Debug.Log("###LoadUsingGameCenterError " + error);
    }

    /// <summary>
    /// Both loading-indicator methods do nothing when no indicator object is assigned.
    /// </summary>
    public void ShowLoadingIndicator()
    {
        if (loadingIndicator != null)
        {
            NGUITools.SetActive(loadingIndicator, true);
        }
    }

    public void HideLoadingIndicator()
    {
        if (loadingIndicator != null)
        {
            NGUITools.SetActive(loadingIndicator, false);
        }
    }

    /// <summary>
    /// Repeating check that shows the play-long-time popup once the player has been online past a
    /// threshold. It returns early when the check is disabled, an opponent is loading, or a request
    /// from this class or the inbox is in flight, so the popup never interrupts those flows.
    /// </summary>
    private void AutoTapCheckOnlineTime()
    {
        if (!UIManager.CONTINUE_AUTO_TAP_CHECK)
        {
            return;
        }

        if (Global.loadingOpponent)
        {
            return;
        }

        if (isSendingRequest)
        {
            return;
        }

        if (UIInbox.Instance != null && UIInbox.Instance.isSendingRequest)
        {
            return;
        }

        // The threshold grows with the number of successful pearl taps. The index is clamped to
        // the last entry, so with a three-entry table and a count of 5 the index becomes 2.
        minuteOnlineIndex = AccountManager.AUTOTAP_CLICK_PEARL_SUCCESS_NUMB;

        if (minuteOnlineIndex > GameConstants.AUTOTAP_CHECK_MINUTES_ONLINE.Length - 1)
        {
            minuteOnlineIndex = GameConstants.AUTOTAP_CHECK_MINUTES_ONLINE.Length - 1;
        }
        
        // The table value is in minutes. For example, a value of 20 fires once 1200 seconds have
        // passed since checkOnlinePointTime.
        if (SFSConnector.GetCurrentServerTime().Subtract(AccountManager.checkOnlinePointTime.Value).TotalSeconds >= GameConstants.GetAutoTapCheckMinuteOnline(minuteOnlineIndex) * 60)
        {
            // The popup only opens on the game screen, while viewing another village or during a
            // replay, and only after the screen has loaded.
            if ((Global.isOnGameScreen || Global.isViewingOther || FightScreen.isReplay))
            {
                if (Global.isScreenLoaded)
                {
                    uiPopup.SetContent(UIPopup.PopupType.PLAY_LONG_TIME);
                }
            }
        }
    }

    /// <summary>
    /// Index into AUTOTAP_CHECK_MINUTES_ONLINE, recomputed on every check run.
    /// </summary>
    int minuteOnlineIndex;

    /// <summary>
    /// False until Init runs, which keeps the repeating check inert.
    /// </summary>
    public static bool CONTINUE_AUTO_TAP_CHECK = false;

    /// <summary>
    /// Set by ReturnHome when leaving a war scout. LoginGameService reads and clears it after the
    /// home village has reloaded.
    /// </summary>
    public static bool shouldOpenWarMapImmediately;

    /// <summary>
    /// Clears the kick timestamp, then returns if a restart is already waiting or under way, so the
    /// disconnect happens only once. On Android the alert's button is wired to
    /// Director.ScheduleRestartGame before the alert is shown.
    /// </summary>
    private void SaveAndKickCallback()
    {
        AccountManager.lastKickTime = null;

        if (SFSConnector.Self.IsWaitingForRestart() || SFSConnector.Self.IsRestarting())
        {
            return;
        }

        SFSConnector.Self.WaitForRestart();
        SFSConnector.Self.Disconnect();

        if (Application.platform == RuntimePlatform.Android)
        {
            CustomAlertManager.alertButtonClickedEvent += Director.Instance.ScheduleRestartGame;
			MyAndroidPlugins.ShowAlert(Localization.instance.Get("TextTakeBreak"), Localization.instance.Get("TextOnlineTooLong"), Localization.instance.Get("BtnReload"));
        }
    }

    private void EventShowKamcord()
    {

    }

    /// <summary>
    /// Asks for a new name through the first-start popup when the name is empty or matches the
    /// generated pattern. It only does so after the tutorial, on the own game screen.
    /// </summary>
    private void CheckPlayerName()
    {
        if (AccountManager.username == string.Empty || IsReplacementName())
        {
            if (ChapterManager.IsTutorialCompleted && Global.isOnGameScreen && !Global.isViewingOther)
            {
                UIPopup.Instance.SetContent(UIPopup.PopupType.FIRST_START_SCREEN);
            }
        }
    }
    
    /// <summary>
    /// Returns true only when the name has at least two space-separated tokens, the first parses as
    /// an int of at least 100000, and the second token's escaped unicode form equals a fixed
    /// string. For example, "99999 x" fails the number test and "abc def" fails the parse. An empty
    /// name returns false before Split.
    /// </summary>
    private bool IsReplacementName()
    {
        if (AccountManager.username == string.Empty)
        {
            return false;
        }
        
        string[] nameArr = AccountManager.username.Split(' ');
        int firstInt = 0;
        bool isNameContainsUserID = int.TryParse(nameArr[0], out firstInt);
        
        if (isNameContainsUserID && nameArr.Length > 1)
        {
            if (firstInt >= 100000 && Utils.GetUnicodeString(nameArr[1]) == "\\u0641\\u0632\\u0639\\u0629")
            {
                return true;
            }
        }
        
        return false;
    }

    /// <summary>
    /// Called by name through the 5 s Invoke in Init.
    /// </summary>
    private void SendDAUToServer()
    {
        SFSConnector.Self.SendDAU();
    }
    
    /// <summary>
    /// Unless a campaign popup already exists, it waits one second after Init, then spawns the
    /// "UICampaign" prefab, parents it under uiPanel and hands it back to MyPoolManager. It never
    /// assigns uiCampaign; OpenCampaign does that.
    /// </summary>
    private IEnumerator CacheUICampaign()
    {
        if (uiCampaign == null || uiCampaign.campaignPopup == null)
        {
            yield return new WaitForSeconds(1.0f);
            tempUIPrefab = MyPoolManager.Spawn("UICampaign", false);
            NGUITools.AddChildNoInstantiate(uiPanel, tempUIPrefab.gameObject, false);
            tempUIPrefab.name = "UICampaign";
            MyPoolManager.Despawn(tempUIPrefab);
        }
    }
    
    /// <summary>
    /// Notices are requested only on the game screen, after account data has loaded, and while no
    /// shop or campaign is open.
    /// </summary>
    private void LoadNotices()
    {
		if (Director.Instance.IsGameScreen() && AccountManager.isDataLoaded && !Global.openingShopOrCampaign)
		{
	        SFSConnector.Self.LoadNotices(gameObject, "LoadNoticesCallback", "LoadNoticesError");
		}
    }

	/// <summary>
	/// Handles both the initial LoadNotices reply and every DoMarkNotices reply, so it rebuilds all
	/// badges from the server's full list. Type 1 gives the inbox count, 0 the defense count, 2
	/// with quantity 1 a clan event, 3 the news count, and 4 with a positive quantity a war notice.
	/// A later entry of the same type overwrites an earlier one.
	/// </summary>
	public void LoadNoticesCallback(JSONObject noticesJson)
    {
		JSONArray notices = noticesJson.GetArray("list");
		// A reply without a "list" array leaves the stored notice data and every badge unchanged.
		if (notices == null)
		{
			return;
		}
		AccountManager.noticeData = noticesJson;
		int notiInbox = 0;
		int notiDefense = 0;
        bool hasNoti = false;

		for (int i = 0; i < notices.Length; i++)
		{
			JSONObject notice = notices[i].Obj;
			if (notice.GetInt("type") == 1)
			{
				notiInbox = notice.GetInt("quantity");
			}
			else
			if (notice.GetInt("type") == 0)
			{
				notiDefense = notice.GetInt("quantity");
            }
            else
            if (notice.GetInt("type") == 2 && notice.GetInt("quantity") == 1)
            {
                hasNoti = true;
            }
            else
            if (notice.GetInt("type") == 3)
            {
                newNewsNotices = notice.GetInt("quantity");
            }
            else
            if (notice.GetInt("type") == 4 && notice.GetInt("quantity") > 0)
            {
                // Members get the war "!" badge. Non-members have the war notice marked as read on
                // the server right away.
                if (AccountManager.IsInClan())
                {
                    UIManager.Instance.DisplayWarNotice();    
                }
                else
                {
                    UIManager.Instance.MarkNotices(UIInbox.NoticeType.CLANWAR);
                }
            }
		}

		// The badge is redrawn only when the combined total changes; for example, stored 2+1 and
		// received 1+2 count as unchanged. An unchanged total of zero hides the badge.
		if (notiInbox + notiDefense != numInboxNotices + numDefenseNotices)
		{
			numInboxNotices = notiInbox;
			numDefenseNotices = notiDefense;
            DisplayNoticesNumber();
		}
		else
		if (numInboxNotices + numDefenseNotices == 0)
		{
			HideNoticesNumber();
		}

        // A clan event triggers a clan refresh and marks the clan notice as read.
        if (hasNoti)
        {
            AccountManager.Self.CheckClan();
			MarkNotices(UIInbox.NoticeType.CLAN);
            hasNoti = false;
        }
        ShowNewsNotices(newNewsNotices);
        // The received notice JSON is sent back with -1 for type and quantity, which reports the
        // whole list as received. The reply handler does nothing.
        SFSConnector.Self.MarkNotices(-1, -1, AccountManager.noticeData.ToString(), gameObject,
            "UpdateReceivedNoticeCallback", "UpdateReceivedNoticeError");
    }

    void UpdateReceivedNoticeCallback(JSONObject noticesJson)
    {
    }

    void UpdateReceivedNoticeError(int error)
    {
        Debug.Log("@@@@@@UpdateReceivedNoticeError " + error);
    }

    /// <summary>
    /// A positive news count shows the shared support badge. A count of zero goes through
    /// ClearNewsNotice, which only hides the badge when no support notifications are pending.
    /// </summary>
    void ShowNewsNotices(int numb)
    {
        if (numb > 0)
        {
            ShowHelpShiftNotify(numb, true);
        }
        else
        {
            ClearNewsNotice();
        }
    }

    /// <summary>
    /// News and support notifications share one badge, so clearing news hides it only when
    /// helpShiftNoticeNumb is 0.
    /// </summary>
    public void ClearNewsNotice()
    {
        newNewsNotices = 0;
        if (UIPopupSetting.helpShiftNoticeNumb == 0)
        {
            NGUITools.SetActive(helpShiftNotice, false);
        }
    }

    public void LoadNoticesError(int error)
    {
        HUDRoot.Instance.AddFlyText(Vector3.zero, ServerError.ToString(error), Color.red, 0, 2.0f);
    }

    /// <summary>
    /// Clears the support count and badge, and also clears the mark inside the settings popup if
    /// that popup is open, so both places agree.
    /// </summary>
    public void ClearHelpShiftNotify()
    {
        UIPopupSetting.helpShiftNoticeNumb = 0;
        NGUITools.SetActive(helpShiftNotice, false);
        //if setting is opening, clear notice mark
        Popup popupSetting = UIPopup.Instance.GetOpeningPopup(UIPopup.PopupType.SETTINGS);
        if (popupSetting != null)
        {
            (popupSetting as UIPopupSetting).ClearHelpShiftNotif();
        }
    }

    /// <summary>
    /// isNews leaves helpShiftNoticeNumb untouched, which lets ClearNewsNotice hide the badge later
    /// when no support notifications exist. The label always shows "!" rather than the count.
    /// </summary>
    public void ShowHelpShiftNotify(int numb, bool isNews = false)
    {
        if (!NGUITools.GetActive(helpShiftNotice))
        {
            NGUITools.SetActive(helpShiftNotice, true);
        }
        if (!isNews)
        {
            UIPopupSetting.helpShiftNoticeNumb = numb;
            //if setting is opening, show notice mark here
            Popup popupSetting = UIPopup.Instance.GetOpeningPopup(UIPopup.PopupType.SETTINGS);
            if (popupSetting != null)
            {
                (popupSetting as UIPopupSetting).ShowHelpShiftNotif();
            }
        }
        helpShiftNoticeLabel.text = "!";
    }

    /// <summary>
    /// First step of a four-step pearl animation, chained through LeanTween onComplete names on
    /// this gameObject: scale 0.5 to 1.1 in 0.3 s, back to 1 in 0.1 s, a 1 s spin-background fade,
    /// then a 0.8 s move and shrink onto the gem icon. That totals about 2.2 s, or 3.7 s when
    /// started by InvokeGainPearlAnimation. Nothing happens while the main HUD is hidden.
    /// </summary>
    public void GainPearlAnimation()
    {
        if (gainPearlAnimation != null && mainUI.activeSelf)
        {
            // A restart during a running animation removes the added TweenAlpha components and
            // cancels the tweens, then resets through FinishGainPearlAnimation, so two chains
            // never drive the same object.
            if (LeanTween.isTweening(gainPearlAnimation.gameObject))
            {
                Destroy(gainPearlAnimation.gameObject.GetComponent<TweenAlpha>());
                Destroy(gainPearlSpinBg.gameObject.GetComponent<TweenAlpha>());

                LeanTween.cancel(gainPearlAnimation.gameObject);
                FinishGainPearlAnimation();
            }

            gainPearlAnimation.localScale = new Vector3(0.5f, 0.5f, 1f);
            NGUITools.SetActive(gainPearlAnimation.gameObject, true);

            TweenAlpha tweenAlpha = TweenAlpha.Begin(gainPearlAnimation.gameObject, 0.3f, 1f);
            tweenAlpha.from = 0.3f;

            TweenAlpha spinTweenAlpha = TweenAlpha.Begin(gainPearlSpinBg, 0.3f, 1f);
            spinTweenAlpha.from = 0;

            // The step names are resolved as strings, so renaming GainPearlScaleDownAnimation or
            // the later steps breaks the chain.
            Hashtable args = new Hashtable();
            args.Add("onComplete", "GainPearlScaleDownAnimation");
            args.Add("onCompleteTarget", this.gameObject);

            LeanTween.scale(gainPearlAnimation.gameObject, new Vector3(1.1f, 1.1f, 1f), 0.3f, args);
        }
    }

    public void InvokeGainPearlAnimation()
    {
        Invoke("GainPearlAnimation", 1.5f);
    }

    private void GainPearlScaleDownAnimation()
    {
        if (gainPearlAnimation != null)
        {
            Hashtable args = new Hashtable();
            args.Add("onComplete", "GainPearlMovingAnimation");
            args.Add("onCompleteTarget", this.gameObject);

            LeanTween.scale(gainPearlAnimation.gameObject, Vector3.one, 0.1f, args);
        }
    }

    /// <summary>
    /// Starts the 1 s fade-out of the spin background and schedules the movement step after the
    /// same 1 s, so the movement begins as the fade ends.
    /// </summary>
    public void GainPearlMovingAnimation()
    {
        if (gainPearlSpinBg != null)
        {
            Invoke("GainPearlMovingAnimationCallback", 1f);
            TweenAlpha tweenAlpha = TweenAlpha.Begin(gainPearlSpinBg, 1f, 0);
            tweenAlpha.from = 1;
        }
    }

    private void GainPearlMovingAnimationCallback()
    {
        if (gainPearlAnimation != null)
        {
            Hashtable args = new Hashtable();
            args.Add("onComplete", "FinishGainPearlAnimation");
            args.Add("onCompleteTarget", this.gameObject);
            args.Add("ease", LeanTweenType.easeInOutQuad);

            // The move and the scale both last 0.8 s. Only the scale tween carries the onComplete,
            // so FinishGainPearlAnimation runs when both finish.
            LeanTween.move(gainPearlAnimation.gameObject, NGUIMath.CalculateAbsoluteWidgetBounds(iconGemSpriteTween.transform).center, 0.8f).setEase(LeanTweenType.easeInOutQuad);
            LeanTween.scale(gainPearlAnimation.gameObject, new Vector3(0.24f, 0.24f, 0.24f), 0.8f, args);
        }
    }

    /// <summary>
    /// Cancels any tween and restores local position, scale 1 and the inactive state, leaving the
    /// object ready for the next run.
    /// </summary>
    public void FinishGainPearlAnimation()
    {
        if (gainPearlAnimation != null)
        {
            LeanTween.cancel(gainPearlAnimation.gameObject);
            gainPearlAnimation.localPosition = Vector3.zero;
            gainPearlAnimation.localScale = Vector3.one;
            NGUITools.SetActive(gainPearlAnimation.gameObject, false);
        }
    }
    
	public void DisplayNoticesNumber()
    {
		// The badge is capped at two digits. For example, 120 combined notices show "99" and 7
		// show "7".
		inboxNoticeNum.text = (numInboxNotices + numDefenseNotices) > 99 ? "99" : "" + (numInboxNotices + numDefenseNotices);
        Utils.SetActive(inboxNotice.gameObject, true);
    }

    public void HideNoticesNumber()
    {
        if (inboxNotice != null)
        {
            NGUITools.SetActive(inboxNotice.gameObject, false);   
        }
    }

    /// <summary>
    /// Shows "1" whenever HUDUser reports a pending promotion. This is skipped while viewing
    /// another village.
    /// </summary>
    public void DisplayLeagueNoticesNumber()
    {
        if (!Global.isViewingOther)
        {
            if (HUDUser.Instance.isPromote == 0)
            {
                HideLeagueNoticesNumber();
            }
            else
            {
                leagueNoticeNum.text = "1";
                NGUITools.SetActive(leagueNotice.gameObject, true);
            }
        }
    }

    public void HideLeagueNoticesNumber()
    {
        NGUITools.SetActive(leagueNotice.gameObject, false);
    }

    public bool IsShowingWarNotice()
    {
        return remainingWarAttacksNotice.gameObject.activeSelf;
    }

    /// <summary>
    /// Shows how many war attacks remain. For example, if AVAILABLE_WAR_ATTACKS were 2 and one
    /// attack was used, the badge reads "1". Using all attacks, or warAttackUsed of -1, hides the
    /// badge.
    /// </summary>
    public void DisplayRemainingWarAttacksNumber()
    {
        if (!Global.isViewingOther)
        {
            if (AccountManager.warAttackUsed >= GameConstants.AVAILABLE_WAR_ATTACKS)
            {
                HideRemainingWarAttacksNumber();
            }
            else 
            if (AccountManager.warAttackUsed == -1)
            {
                HideRemainingWarAttacksNumber();
            }
            else
            {
                NGUITools.SetActive(remainingWarAttacksNotice.gameObject, true);
                remainingWarAttacksNum.text = "" + (GameConstants.AVAILABLE_WAR_ATTACKS - AccountManager.warAttackUsed);
            }
        }
    }

    public void HideRemainingWarAttacksNumber()
    {
        NGUITools.SetActive(remainingWarAttacksNotice.gameObject, false);
    }

    /// <summary>
    /// Uses the same badge as DisplayRemainingWarAttacksNumber but shows "!" instead. It returns
    /// without change while warAttackUsed is between 0 and one below the limit, because the count
    /// is shown then. The "!" is not shown while the war map is open.
    /// </summary>
    public void DisplayWarNotice()
    {
        if (!Global.isViewingOther)
        {
            if (AccountManager.warAttackUsed > -1 && AccountManager.warAttackUsed < GameConstants.AVAILABLE_WAR_ATTACKS)
            {
                return;
            }
            if (UITribeWarMap.Instance == null || !UITribeWarMap.Instance.IsOpen())
            {
                NGUITools.SetActive(remainingWarAttacksNotice.gameObject, true);
                remainingWarAttacksNum.text = "!";
            }
            return;
        }
    }

    /// <summary>
    /// The badge shows UIShop.totalNewBuildingsNum and hides when that is zero or below. This is
    /// skipped while viewing another village.
    /// </summary>
    public void DisplayShopNoticesNumber()
    {
        if (!Global.isViewingOther)
        {
            if (UIShop.totalNewBuildingsNum <= 0)
            {
                HideShopNoticesNumber();
            }
            else
            {
                shopNoticeNum.text = UIShop.totalNewBuildingsNum.ToString();
                NGUITools.SetActive(shopNotice.gameObject, true);
            }
        }
    }

    public void HideShopNoticesNumber()
    {
        NGUITools.SetActive(shopNotice.gameObject, false);
    }

    /// <summary>
    /// Skipped on the fight screen and while viewing another village. Otherwise it shows the
    /// claimable count or hides the badge when there is none.
    /// </summary>
    public void DisplayAchievementNumber()
    {
        if (!Director.Instance.IsFightScreen() && !Global.isViewingOther)
        {
            if (UIAchievements.CountClaimAchievement() > 0)
            {
                achievementNoticeNumLabel.text = UIAchievements.CountClaimAchievement().ToString();
                if (achievementNotice != null)
                {
                    NGUITools.SetActive(achievementNotice.gameObject, true);
                }
            }
            else
            {
                HideAchievementNoticesNumber();
            }
        }
    }

    public void HideAchievementNoticesNumber()
    {
        if (!Director.Instance.IsFightScreen() && !Global.isViewingOther)
        {
            achievementNotice.gameObject.SetActive(false);
        }
    }
    
    /// <summary>
    /// Marks a notice category as read on the server. Inbox and defense only send when their local
    /// count is positive, and zero the count first so the badge updates before the reply. Clan and
    /// war always send a quantity of 1. The type codes sent match those LoadNoticesCallback reads.
    /// </summary>
    public void MarkNotices(UIInbox.NoticeType noticeType)
    {
		switch (noticeType)
		{
		case UIInbox.NoticeType.INBOX:
			if (numInboxNotices > 0)
			{
				DoMarkNotices(1, numInboxNotices);
				numInboxNotices = 0;
				DisplayNoticesNumber();
			}
			break;
		case UIInbox.NoticeType.DEFENSE:
			if (numDefenseNotices > 0)
			{
				DoMarkNotices(0, numDefenseNotices);
				numDefenseNotices = 0;
				DisplayNoticesNumber();
			}
			break;
        case UIInbox.NoticeType.CLAN:
            DoMarkNotices(2, 1);
            break;
        case UIInbox.NoticeType.CLANWAR:
            DoMarkNotices(4, 1);
            break;
		}
    }
	
	/// <summary>
	/// The reply is routed to LoadNoticesCallback, so every mark request refreshes all badges from
	/// the server's list.
	/// </summary>
	private void DoMarkNotices(int noticeType, int noticeQuantity)
    {
		SFSConnector.Self.MarkNotices(noticeType, noticeQuantity, string.Empty, gameObject,
		                              "LoadNoticesCallback", "MarkNoticesError");
    }

	public void MarkNoticesError(int error)
    {
		HUDRoot.Instance.AddFlyText(Vector3.zero, ServerError.ToString(error), Color.red, 0, 2.0f);
	}
	
	/// <summary>
	/// Opens the inbox tab only when inbox messages are unread and no defense reports are. Every
	/// other case, including both counts being zero, opens the defense tab.
	/// </summary>
	public UIInbox.NoticeType GetHighPriorityMailTab()
	{
		if (numInboxNotices > 0 && numDefenseNotices == 0)
		{
			return UIInbox.NoticeType.INBOX;
		}
		return UIInbox.NoticeType.DEFENSE;
	}

	/// <summary>
	/// Setup for visiting or scouting another village. It repoints the serialized HUD fields at the
	/// ViewOtherMainUI widgets so HUDUser and DisplayOtherUserInfo write there. It also re-resolves
	/// the popup, chat and object-info components, sets Instance, and then either fills the war
	/// scout panel or shows the normal visit HUD.
	/// </summary>
	public void InitViewOtherPlayer()
    {
        isViewingOtherPlayer = true;
        thisTransform = transform;

        // The own-village HUD is hidden and ViewOtherMainUI becomes mainUI, so EnableUI and
        // DisableUI toggle the visit HUD from now on.
        NGUITools.SetActive(thisTransform.Find("Camera/Anchor/Panel/MainUI").gameObject, false);
        uiPanel = thisTransform.Find("Camera/Anchor/Panel").gameObject;
        thisCamera = thisTransform.Find("Camera").gameObject;
        gameScreenCamera = thisCamera.GetComponent<Camera>();
        mainUI = thisTransform.Find("Camera/Anchor/Panel/ViewOtherMainUI").gameObject;
        NGUITools.SetActive(mainUI.gameObject, true);

		loadingSand = GameObject.Find ("UIClouds/Camera/Anchor/Panel/LoadingSand").gameObject.GetComponent<LoadingSand> ();

        Instance = this;
        uiObjectInfo = thisTransform.Find("Camera/Anchor/PanelPopup/UIObjectInfoPanel").GetComponent<UIObjectInfo>();
        uiObjectInfo.Init(uiObjectInfo.gameObject);

        uiPopup = thisTransform.Find("Camera/Anchor/PanelPopup/Popup").GetComponent<UIPopup>();
        uiPopup.Init();

        uiClanChat = thisTransform.Find("Camera/Anchor/PanelChat/LeftCenter").GetComponent<UIClanChat>();
        uiClanChat.Init();
        panelPopup = thisTransform.Find("Camera/Anchor/PanelPopup").gameObject.GetComponent<UIPanel>();

        topRightTable = thisTransform.Find("Camera/Anchor/Panel/ViewOtherMainUI/TopRight/Table").gameObject.GetComponent<UITable>();
        darkWaterPrefab = thisTransform.Find("Camera/Anchor/Panel/ViewOtherMainUI/TopRight/Table/03_DarkWater").gameObject;
        goldLabel = thisTransform.Find("Camera/Anchor/Panel/ViewOtherMainUI/TopRight/Table/01_Gold/CurrencyLabel").gameObject.GetComponent<UILabel>();
        gemLabel = thisTransform.Find("Camera/Anchor/Panel/ViewOtherMainUI/TopRight/Table/04_Gem/GemLabel").gameObject.GetComponent<UILabel>();
        liquidLabel = thisTransform.Find("Camera/Anchor/Panel/ViewOtherMainUI/TopRight/Table/02_Water/LiquidLabel").gameObject.GetComponent<UILabel>();
        darkLiquidLabel = thisTransform.Find("Camera/Anchor/Panel/ViewOtherMainUI/TopRight/Table/03_DarkWater/LiquidLabel").gameObject.GetComponent<UILabel>();
        trophyLabel = thisTransform.Find("Camera/Anchor/Panel/ViewOtherMainUI/TopLeft/Cup/CupLabel").gameObject.GetComponent<UILabel>();
        levelLabel = thisTransform.Find("Camera/Anchor/Panel/ViewOtherMainUI/TopLeft/Level/LevelLabel").gameObject.GetComponent<UILabel>();
        levelUsername = thisTransform.Find("Camera/Anchor/Panel/ViewOtherMainUI/TopLeft/Level/UsernameTable/01_Username").gameObject.GetComponent<UILabel>();
        btnInfoViewOther = thisTransform.Find("Camera/Anchor/Panel/ViewOtherMainUI/TopLeft/Level/UsernameTable/02_BtnViewProfile").gameObject.GetComponent<UISprite>();
        maxGoldLabel = thisTransform.Find("Camera/Anchor/Panel/ViewOtherMainUI/TopRight/Table/01_Gold/MaxCurrencyLabel").gameObject.GetComponent<StringProcessor>();
        maxWaterLabel = thisTransform.Find("Camera/Anchor/Panel/ViewOtherMainUI/TopRight/Table/02_Water/MaxLiquidLabel").gameObject.GetComponent<StringProcessor>();
        maxDarkWaterLabel = thisTransform.Find("Camera/Anchor/Panel/ViewOtherMainUI/TopRight/Table/03_DarkWater/MaxLiquidLabel").gameObject.GetComponent<StringProcessor>();
        goldSlider = thisTransform.Find("Camera/Anchor/Panel/ViewOtherMainUI/TopRight/Table/01_Gold/ProgressBar").gameObject.GetComponent<UISlider>();
        waterSlider = thisTransform.Find("Camera/Anchor/Panel/ViewOtherMainUI/TopRight/Table/02_Water/ProgressBar").gameObject.GetComponent<UISlider>();
        darkWaterSlider = thisTransform.Find("Camera/Anchor/Panel/ViewOtherMainUI/TopRight/Table/03_DarkWater/ProgressBar").gameObject.GetComponent<UISlider>();

        iconGoldSpriteTween = thisTransform.Find("Camera/Anchor/Panel/ViewOtherMainUI/TopRight/Table/01_Gold/CurrencyIcon").GetComponent<TweenScale>();
        iconWaterSpriteTween = thisTransform.Find("Camera/Anchor/Panel/ViewOtherMainUI/TopRight/Table/02_Water/LiquidIcon").GetComponent<TweenScale>();
        iconDarkWaterSpriteTween = thisTransform.Find("Camera/Anchor/Panel/ViewOtherMainUI/TopRight/Table/03_DarkWater/LiquidIcon").GetComponent<TweenScale>();
        iconExpSpriteTween = thisTransform.Find("Camera/Anchor/Panel/ViewOtherMainUI/TopLeft/Level/LevelStar").GetComponent<TweenScale>();
        iconGemSpriteTween = thisTransform.Find("Camera/Anchor/Panel/ViewOtherMainUI/TopRight/Table/04_Gem/GemIcon").GetComponent<TweenScale>();

        otherLeagueIcon = thisTransform.Find("Camera/Anchor/Panel/ViewOtherMainUI/TopLeft/Cup/LeagueIcon").GetComponent<UISprite>();
        otherLeagueIcon.gameObject.SetActive(true);
        otherLeagueLabel = thisTransform.Find("Camera/Anchor/Panel/ViewOtherMainUI/TopLeft/Cup/LeagueLabel").GetComponent<UILabel>();
        otherLeagueLabel.gameObject.SetActive(true);

        scoutPanel = thisTransform.Find("Camera/Anchor/Panel/ViewOtherMainUI/WarScoutPanel").gameObject;
        btnPrevScout = scoutPanel.transform.Find("BottomCenter/BtnPrev").GetComponent<UIButtonMessage>();
        btnNextScout = scoutPanel.transform.Find("BottomCenter/BtnNext").GetComponent<UIButtonMessage>();

        // The return button is pointed at ReturnHome on this object, which handles both visits and
        // scouts.
        UIButtonMessage backBtn = thisTransform.Find("Camera/Anchor/Panel/ViewOtherMainUI/BottomLeft/BtnReturnHome").gameObject.GetComponent<UIButtonMessage>();
        backBtn.target = this.gameObject;
        if (Localization.GetLanguageCode() != 1)
        {
            backBtn.functionName = "ReturnHome";
        }
        else
        {
            backBtn.functionName = "ReturnHome";
        }
        
        HUDUser.Instance.Init();
        HideLoadingIndicator();

        // In scout mode the resource, level and button corners are hidden and the war scout panel
        // takes their place.
        if (ViewOtherScreen.isScout)
        {
            // Hide current information
            NGUITools.SetActive(topRightTable.gameObject, false);
            NGUITools.SetActive(thisTransform.Find("Camera/Anchor/Panel/ViewOtherMainUI/TopLeft").gameObject, false);
            NGUITools.SetActive(thisTransform.Find("Camera/Anchor/Panel/ViewOtherMainUI/BottomLeft").gameObject, false);
            NGUITools.SetActive(thisTransform.Find("Camera/Anchor/Panel/ViewOtherMainUI/BottomRight").gameObject, false);

            // Show Scout panel
            NGUITools.SetActive(scoutPanel, true);
            // Clan and player names are unescaped from their chat encoding before display.
            WarScoutPanelScript wsp = scoutPanel.GetComponent<WarScoutPanelScript>();
            wsp.clanName.text = Utils.ChatUnescape(ViewOtherScreen.clanName);
            wsp.clanIcon.spriteName = UIClanContent.GetFlagSpriteName(ViewOtherScreen.clanSymbol);
            wsp.username.text = Utils.ChatUnescape(ViewOtherScreen.playerName);

            // Previous and next both call EventNextPrevScout. The bool in inputParams picks the
            // direction: false for previous, true for next.
            wsp.btnPrevScout.target = this.gameObject;
            wsp.btnPrevScout.functionName = "EventNextPrevScout";
            wsp.btnPrevScout.inputParams = new object[]{ false };
            
            wsp.btnNextScout.target = this.gameObject;
            wsp.btnNextScout.functionName = "EventNextPrevScout";
            wsp.btnNextScout.inputParams = new object[] { true };

            wsp.btnReturnToWarMap.target = this.gameObject;
            wsp.btnReturnToWarMap.functionName = "ReturnHome";
            wsp.btnAttack.target = this.gameObject;
            wsp.btnAttack.functionName = "EventAttackEnemy";

            // Shows the village's map position over the war size. For example, index 3 in a
            // 10-village war reads "3/10".
            wsp.villagePositionText.text = TribeWarManager.Instance.GetIndexInMap(ViewOtherScreen.playerId, ViewOtherScreen.isEnemy) + "/" + TribeWarManager.Instance.warSize;

            if (ViewOtherScreen.isEnemy)
            {
                // Loot figures and the attack button appear only for war statuses 4 and 5, the two
                // statuses EventAttackEnemy reacts to. In any other status the section is replaced
                // by the red enemy-village text.
                if (TribeWarManager.Instance.warStatus == 4 ||
                    TribeWarManager.Instance.warStatus == 5)
                {
                    // Display gold/eli/oil bonus
                    NGUITools.SetActive(wsp.warWinBonus.gameObject, true);

                    // The loot labels keep their previous text when no town-hall data is cached
                    // for this enemy.
                    JSONObject cachePlayerTownHallData = TribeWarManager.Instance.GetEnemyTownHallData(ViewOtherScreen.playerId);

                    if (cachePlayerTownHallData != null)
                    {
                        wsp.goldLabel.text = cachePlayerTownHallData.GetInt("gold").ToString("N0");
                        wsp.waterLabel.text = cachePlayerTownHallData.GetInt("water").ToString("N0");
                        wsp.oilLabel.text = cachePlayerTownHallData.GetInt("oil").ToString("N0");
                    }

                    NGUITools.SetActive(wsp.enemyText.gameObject, false);

                    // The attack button stays visible but is greyed out once the status is 5, this
                    // player was already attacked, no attacks remain, or the viewer is a
                    // spectator. EventAttackEnemy repeats these checks when tapped.
                    if (TribeWarManager.Instance.warStatus == 5 ||
                        TribeWarManager.Instance.CurrentPlayerAlreadyAttacked(ViewOtherScreen.playerId) ||
                        !TribeWarManager.Instance.CurrentPlayerCanAttack() ||
                        UITribeWarMap.IsSpectator())
                    {
                        GrayScaleNGUI.SetGrayScale(wsp.btnAttack.gameObject, true);
                    }
                }
                else
                {
                    NGUITools.SetActive(wsp.bottomRightSection.gameObject, false);
                    NGUITools.SetActive(wsp.btnAttack.gameObject, false);
                    NGUITools.SetActive(wsp.enemyText.gameObject, true);
                    if (Localization.GetLanguageCode() != 1)
                    {
                        wsp.enemyText.width = 280;
                    }
                    else
                    {
                        wsp.enemyText.width = 320;
                    }
                    wsp.enemyText.text = Localization.instance.Get("Enemy_Village_Text");
                    wsp.enemyText.color = Color.red;
                    wsp.enemyText.effectColor = Color.white;
                }
            }
            else
            {
                NGUITools.SetActive(wsp.btnAttack.gameObject, false);
                NGUITools.SetActive(wsp.enemyText.gameObject, true);
                if (Localization.GetLanguageCode() != 1)
                {
                    wsp.enemyText.width = 280;
                }
                else
                {
                    wsp.enemyText.width = 320;
                }
                wsp.enemyText.text = Localization.instance.Get("Home_Village_Text");
                wsp.enemyText.color = Color.white;
            }

            // The best-attack replay section is shown only when a war-log entry exists for this
            // player and contains "bestPercent".
            if (TribeWarManager.Instance.warLogs.ContainsKey(ViewOtherScreen.playerId))
            {
                // We had this player's log

                tempUserObject = TribeWarManager.Instance.warLogs.GetSFSObject(ViewOtherScreen.playerId);
                if (tempUserObject.ContainsKey("bestPercent"))
                {
                    // We loaded this player's log in "View Troops" screen before, display his replay
                    NGUITools.SetActive(wsp.bottomRightSection.gameObject, true);
                    wsp.btnReplayWar.target = this.gameObject;
                    wsp.btnReplayWar.functionName = "EventReplayWarBattle";
                    wsp.btnReplayWar.inputParams = new object[]{tempUserObject.GetLong("bestReplayId")};
                    wsp.usernameLabel.text = tempUserObject.GetUtfString("bestAttackerName");
                    wsp.labelPercent.text = tempUserObject.GetInt("bestPercent").ToString() + "%";
                    // Star sprites fill from the left: 0 leaves all three empty, 1 and 2 fill that
                    // many, and any other value fills all three.
                    int star = tempUserObject.GetInt("bestStar");
                    if (star == 0)
                    {
                        wsp.star1.spriteName = "BattleEnd_Cresent_Slot";
                        wsp.star2.spriteName = "BattleEnd_Cresent_Slot";
                        wsp.star3.spriteName = "BattleEnd_Cresent_Slot";
                    }
                    else if (star == 1)
                    {
                        wsp.star1.spriteName = "BattleEnd_Cresent";
                        wsp.star2.spriteName = "BattleEnd_Cresent_Slot";
                        wsp.star3.spriteName = "BattleEnd_Cresent_Slot";
                    }
                    else if (star == 2)
                    {
                        wsp.star1.spriteName = "BattleEnd_Cresent";
                        wsp.star2.spriteName = "BattleEnd_Cresent";
                        wsp.star3.spriteName = "BattleEnd_Cresent_Slot";
                    }
                    else
                    {
                        wsp.star1.spriteName = "BattleEnd_Cresent";
                        wsp.star2.spriteName = "BattleEnd_Cresent";
                        wsp.star3.spriteName = "BattleEnd_Cresent";
                    }

                    // A bestReplayId of -1 hides the replay button background and shows the
                    // not-available text. The button still carries -1 as its parameter.
                    if (tempUserObject.GetLong("bestReplayId") == -1L)
                    {
                        NGUITools.SetActive(wsp.backgroundBtnReplay.gameObject, false);
                        wsp.labelBtnReplay.text = Localization.instance.Get("PopupInbox_Result_ReplayNotAvailable");
                    }
                    else
                    {
                        NGUITools.SetActive(wsp.backgroundBtnReplay.gameObject, true);
                        wsp.labelBtnReplay.text = Localization.instance.Get("TextReplay");
                    }
                }
                else
                {
                    // We did not visit View Troops screen, do not display his replay
                    NGUITools.SetActive(wsp.bottomRightSection.gameObject, false);
                }
            }
            else
            {
                // We had no log of this player
                NGUITools.SetActive(wsp.bottomRightSection.gameObject, false);
            }

        }
        else
        {
            // Display current information
            NGUITools.SetActive(topRightTable.gameObject, true);
            NGUITools.SetActive(thisTransform.Find("Camera/Anchor/Panel/ViewOtherMainUI/TopLeft").gameObject, true);
            NGUITools.SetActive(thisTransform.Find("Camera/Anchor/Panel/ViewOtherMainUI/BottomLeft").gameObject, true);

            // Hide Scout Panel
            NGUITools.SetActive(scoutPanel, false);
        }

        // In visit mode the first online-time check comes after 5 s instead of 15 s, still
        // repeating every 5 s.
        if (GameConstants.ENABLE_AUTOTAP_CHECK && !Global.isCheat)
        {
            InvokeRepeating("AutoTapCheckOnlineTime", 5.0f, 5.0f);
        }
    }

    /// <summary>
    /// Button entry point. The cast expects the boxed long placed in inputParams when the scout
    /// panel was filled.
    /// </summary>
    void EventReplayWarBattle(UIButtonMessage btnMes)
    {
        EventReplayWarBattle((long)btnMes.inputParams[0]);
    }

    void EventNextPrevScout(UIButtonMessage btnMes)
    {
        // Picks the neighbouring village in the chosen direction on the same side, then scouts it
        // through EventScout.
        JSONObject userObject = TribeWarManager.Instance.GetNextPrevVillage(ViewOtherScreen.playerId, ViewOtherScreen.isEnemy, (bool)btnMes.inputParams[0]);
        Debug.Log("EventNextPrevScout=== " + userObject.GetString("userId"));

        // Enemy villages are labelled with the matched clan's name and symbol, own-side villages
        // with the player's clan, so the panel header matches the side being scouted.
        if (ViewOtherScreen.isEnemy)
        {
            UIManager.Instance.EventScout(ViewOtherScreen.clanId, userObject.GetString("userId"), TribeWarManager.Instance.warSize, ViewOtherScreen.isEnemy, userObject.GetString("name"), TribeWarManager.Instance.matched_clan_name, TribeWarManager.Instance.matched_clan_symbol);
        }
        else
        {
            UIManager.Instance.EventScout(ViewOtherScreen.clanId, userObject.GetString("userId"), TribeWarManager.Instance.warSize, ViewOtherScreen.isEnemy, userObject.GetString("name"), AccountManager.clanName, AccountManager.clanSymbol);
        }
    }

    /// <summary>
    /// Attack button in scout mode. For status 4 it checks, in order, edit mode, available troops,
    /// remaining attacks, whether this target was already attacked, and spectator status; the first
    /// failure shows its message and stops. Passing all checks opens the confirm popup once. Status
    /// 5 shows the war-ended message.
    /// </summary>
    void EventAttackEnemy()
    {
        if (TribeWarManager.Instance.warStatus == 4)
        {
            if (Global.isEditMode)
            {
                HUDRoot.Instance.AddFlyText(Vector3.zero, Localization.instance.Get("PopupEditLayout_Layout_Need_Finished"), Color.red, 2, 1.5f);
                return;
            }
            if (Global.isViewingOther && ViewOtherScreen.isScout && !ViewOtherScreen.hasUnit)
            {
                HUDRoot.Instance.AddFlyText(new Vector3(0, 0, 0), Localization.instance.Get("FlyText_NeedMoreTroop"), Color.red, 0, 2.0f, true);
                return;
            }
            if (!TribeWarManager.Instance.CurrentPlayerCanAttack())
            {
                HUDRoot.Instance.AddFlyText(new Vector3(0, 0, 0), Localization.instance.Get("FlyText_Used_All_War_Attack"), Color.red, 0, 2.0f, true);
                return;
            }
            if (TribeWarManager.Instance.CurrentPlayerAlreadyAttacked(ViewOtherScreen.playerId))
            {
                HUDRoot.Instance.AddFlyText(new Vector3(0, 0, 0), Localization.instance.Get("FlyText_Already_Attack_War_Target"), Color.red, 0, 2.0f, true);
                return;
            }
            if (UITribeWarMap.IsSpectator())
            {
                HUDRoot.Instance.AddFlyText(new Vector3(0, 0, 0), Localization.instance.Get("FlyText_Spectator_Cant_Attack"), Color.red, 0, 2.0f, true);
                return;
            }

            Debug.Log("<color='red'> Attacking Enemy! </color>");
            if (UIPopup.Instance.popupConfirmWarAttack == null)
            {
                UIPopup.Instance.SetContent(UIPopup.PopupType.TRIBE_WAR_CONFIRM_ATTACK, null, new object[] { ViewOtherScreen.playerId, ViewOtherScreen.clanId });
            }
        }
        else if (TribeWarManager.Instance.warStatus == 5)
        {
            HUDRoot.Instance.AddFlyText(new Vector3(0, 0, 0), Localization.instance.Get("FlyText_War_Has_End"), Color.red, 0, 2.0f, true);
        }
    }

    /// <summary>
    /// Reply to a confirmed war attack. It rebuilds the clan-castle troops, prepares the opponent's
    /// village with its war layout, stops saving and music, hands everything to FightScreen, puts
    /// back the player's own cached data when coming from a scout, and switches screens after the
    /// fade-out.
    /// </summary>
    void EventAttackWarCallback(ISFSObject dataCallback)
    {
        JSONObject serverTroops = JSONObject.Parse(dataCallback.GetUtfString("warTroops"));
        JSONObject playerTroops = null;
        if (serverTroops != null)
        {
            JSONArray unitsAvail = serverTroops.GetArray("units");
            JSONArray units = new JSONArray();
            Dictionary<string, JSONObject> tempUnits = new Dictionary<string, JSONObject>();
            for (int i = 0; i < unitsAvail.Length; i++)
            {
                // Troops are merged by a "type_level" key. For example, two entries of type 3
                // level 2 with num 4 and num 5 become one entry with num 9.
                string key = unitsAvail[i].Obj.GetInt("type") + "_" + unitsAvail[i].Obj.GetInt("level");
                if (tempUnits.ContainsKey(key))
                {
                    tempUnits[key].Add("num", tempUnits[key].GetInt("num") + unitsAvail[i].Obj.GetInt("num"));
                }
                else
                {
                    JSONObject newUnit = new JSONObject();
                    newUnit.Add("type", unitsAvail[i].Obj.GetInt("type"));
                    newUnit.Add("level", unitsAvail[i].Obj.GetInt("level"));
                    newUnit.Add("num", unitsAvail[i].Obj.GetInt("num"));
                    tempUnits.Add(key, newUnit);
                }
            }
            foreach (var item in tempUnits)
            {
                units.Add(item.Value);
            }
            // The capacity comes from the response's "clanSpace", and the merged list becomes the
            // units array.
            playerTroops = new JSONObject();
            playerTroops.Add("cap", serverTroops.GetInt("clanSpace"));
            playerTroops.Add("units", units);
        }

        // The opponent state arrives as bytes holding JSON text.
        JSONObject opponentGameState = JSONObject.Parse(Utils.FromByteArray(dataCallback.GetByteArray("gameState")));
        JSONObject obj = opponentGameState.GetObject("Objects");
        bool hasDataVersion = obj.ContainsKey("ver");

        VillageLayout.LayoutMap warLayoutMap = null;
        if (dataCallback.ContainsKey("warLayout"))
        {
            warLayoutMap = ProtoVillageLayoutLoader.deserializeProtoObject<VillageLayout.LayoutMap>(dataCallback.GetByteArray("warLayout").Bytes);
        }

        // Only states carrying a "ver" key get their buildings replaced by the war-layout merge
        // and receive wall references. The walls are added only when a war layout was sent.
        if (hasDataVersion)
        {
            obj.Add("bds", TribeWarManager.Instance.MergeWarLayoutToData(warLayoutMap, opponentGameState.GetObject("Objects").GetArray("bds")));
            if (warLayoutMap != null)
            {
                obj.Add("wallReferences", new JSONArray(warLayoutMap.walls));
            }
        }

        // Marked before the screen change, so Init's trophy-achievement update and similar checks
        // see the move in progress.
        Global.isMovingToFightScreen = true;

        if (Manager.gameData != null)
        {
            Manager.gameData.StopRepeatSave();
        }


        AudioManager.Instance.StopAllMusic();

        FightScreen.warTimeId = (dataCallback.GetLong("timeID"));

        // Set bonus files to show on Result screen
        FightScreen.SetWarBonusForResultScreen(dataCallback.GetInt("warGold"),
                                               dataCallback.GetInt("warWater"),
                                               dataCallback.GetInt("warOil"));

        FightScreen.SetOpponent(opponentGameState.GetObject("Objects"),
                                dataCallback.GetUtfString("userId"),
                                dataCallback.GetUtfString("name"),
                                0,
                                dataCallback.GetUtfString("clanId"),
                                dataCallback.GetUtfString("clanName"),
                                dataCallback.GetInt("clanSymbol"),
                                0,
                                dataCallback.GetInt("GoldBonus"),
                                dataCallback.GetInt("WaterBonus"),
                                dataCallback.GetInt("OildBonus"),
                                false,
                                dataCallback.GetInt("GoldBonus"),
                                dataCallback.GetInt("WaterBonus"),
                                dataCallback.GetInt("OildBonus"),
                                1,
                                playerTroops,
                                new int[4],
                                null,
                                true);

        opponentGameState = null;

        // When the attack started from a scout, the player's own unit and HUD data cached at scout
        // time are loaded back.
        if (Global.isViewingOther && ViewOtherScreen.isScout)
        {
            if (ViewOtherScreen.cachePlayerUnitForWarFight != null)
            {
                // Put back this user info for re-use after fight
                UnitTrainingManager.LoadData(ViewOtherScreen.cachePlayerUnitForWarFight);
            }

            // Put back this user info for re-use after fight
            HUDUser.Instance.LoadData(ViewOtherScreen.cachePlayerHUDForWarFight);            
        }

        StartCoroutine(GotoFightScreen());
    }

    /// <summary>
    /// Polls once per frame while the fade-out animation runs, so the screen switch happens behind
    /// the finished fade.
    /// </summary>
    IEnumerator GotoFightScreen()
    {
        while (LoadingTransition.Instance.IsAnimatingFadeout)
        {
            yield return null;
        }

        Director.Instance.SetScreen(2);
    }

    /// <summary>
    /// Clears the opponent-loading flag and fades back in, so the player returns to the scout view
    /// with an error message.
    /// </summary>
    void EventAttackWarError(ISFSObject error)
    {
        Debug.Log("EventAttackWarError=== " + error.GetInt("errorCode"));
        Global.loadingOpponent = false;
        LoadingTransition.Instance.FadeIn();

        HUDRoot.Instance.AddFlyText(Vector3.zero, ServerError.ToString(error.GetInt("errorCode")), Color.red, 0, 2.0f);
    }

    /// <summary>
    /// Leaving a scout sets shouldOpenWarMapImmediately, so the war map reopens once the home
    /// village has loaded. Static unit state is reset and clan-castle units are mapped before the
    /// 0.5 s fade-out ends and DoReturnHome runs.
    /// </summary>
    public void ReturnHome()
    {
        if (ViewOtherScreen.isScout)
        {
            shouldOpenWarMapImmediately = true;
        }

        UnitTrainingManager.ResetAllStaticVars();
        ClanCastle.MapTemporaryUnit();

        LoadingTransition.Instance.FadeOut(false, false);
        Invoke("DoReturnHome", 0.5f);
    }

    /// <summary>
    /// Stops the online-time check, since the next Init schedules a new one. A cached user is
    /// reloaded directly with fromAnotherScreen set; otherwise the full game data is loaded from
    /// the server.
    /// </summary>
    void DoReturnHome()
    {
        CancelInvoke("AutoTapCheckOnlineTime");
                
        if (GameData.IsCachedUser())
        {
            AccountManager.Self.fromAnotherScreen = true;
            AccountManager.Self.LoadDataCallback(GameData.cacheUser);
        }
        else
        {
            AccountManager.Self.LoadGameData(true);
        }
    }

    /// <summary>
    /// Clears Instance and deactivates every child of uiPanel. Code calling UIManager.Instance
    /// afterwards gets null until the next Init.
    /// </summary>
    public void HideAllUI()
    {
        Instance = null;
        NGUITools.SetActiveChildren(uiPanel, false);
    }

	
	public void HideClouds()
	{
		LoadingTransition.Instance.FadeIn ();
	}

    public void DisplayUserInfo()
    {
        // A plain visit uses DisplayOtherUserInfo. A scout falls through to the own-village path
        // below.
        if (isViewingOtherPlayer && !ViewOtherScreen.isScout)
        {
            DisplayOtherUserInfo();
            return;
        }

        // League sprite and label come from HUDUser's league type and level string. A league of 0
        // or below shows the blank badge with no text.
        if (HUDUser.Instance.currentLeague > 0)
        {
            leagueIcon.spriteName = UIMyLeagueContent.leagueSpriteNames[HUDUser.Instance.GetLeagueType(HUDUser.Instance.currentLeague)];
            leagueLabel.text = HUDUser.Instance.GetLeagueLevelString(HUDUser.Instance.currentLeague);
        }
        else
        {
            leagueLabel.text = string.Empty;
            leagueIcon.spriteName = "LeagueBadge_Blank";
        }

        // The dark-water row is shown or hidden according to hasDarkWater, and the table is
        // repositioned each time so the remaining rows close up without a gap.
        if (hasDarkWater)
        {
            NGUITools.SetActive(darkWaterPrefab, true);
            HUDUser.Instance.UpdateDisplayDarkWater(0, true);
            topRightTable.Reposition();
        }
        else
        {
            NGUITools.SetActive(darkWaterPrefab.gameObject, false);
            topRightTable.Reposition();
        }

        HUDUser.Instance.UpdateDisplayGold(0, true);
        HUDUser.Instance.UpdateDisplayWater(0, true);
        HUDUser.Instance.AddResource(HUDUser.UseResource.GEM, 0, true);
        HUDUser.Instance.AddExperience(0);

        // The level, capacity, trophy, builder, shield and name widgets are refreshed one after
        // another, so the HUD ends fully filled.
        UpdateLevelUI();
        UpdateMaxResourceUI(HUDUser.UseResource.GOLD);
        UpdateMaxResourceUI(HUDUser.UseResource.WATER);
        UpdateMaxResourceUI(HUDUser.UseResource.DARK_WATER);

        UpdateTrophyUI();

        UpdateNumBuilderUI();

        UpdateShieldTime();
        UpdateUsername(AccountManager.username);
    }

    public void UpdateLevelUI()
    {
        levelLabel.text = HUDUser.Instance.GetLevel().ToString();
    }

    public void UpdateUsername(string text)
    {
        levelUsername.text = text;
    }

    /// <summary>
    /// Publishes the formatted capacity as a UIVariables entry, then lets the StringProcessor fill
    /// its template with it, so AddVar must come before ProcessString. For example, a capacity of
    /// 1500000 is stored as "1,500,000" under an English culture. isUpgradeStorage also refreshes
    /// the matching slider.
    /// </summary>
    public void UpdateMaxResourceUI(HUDUser.UseResource rType, bool isUpgradeStorage = false)
    {
        switch (rType)
        {
            case HUDUser.UseResource.GOLD:
                UIVariables.AddVar("maxGold", HUDUser.Instance.GetMaxGoldCapacity().ToString("N0"));
                maxGoldLabel.ProcessString("MainScreen_MaxGold");

                if (isUpgradeStorage)
                {
                    HUDUser.Instance.UpdateGoldSlider();
                }

                break;

            case HUDUser.UseResource.WATER:
                UIVariables.AddVar("maxEli", HUDUser.Instance.GetMaxWaterCapacity().ToString("N0"));
                maxWaterLabel.ProcessString("MainScreen_MaxEli");
                
                if (isUpgradeStorage)
                {
                    HUDUser.Instance.UpdateWaterSlider();
                }

                break;

            case HUDUser.UseResource.DARK_WATER:
                // When dark water becomes available, the row is activated, refreshed with an added
                // amount of 0 and the table repositioned. Otherwise an upgrade only refreshes its
                // slider. The max label is written even without dark water.
                if (hasDarkWater)
                {
                    if (!darkWaterPrefab.active)
                    {
                        NGUITools.SetActive(darkWaterPrefab, true);
                        HUDUser.Instance.AddResource(HUDUser.UseResource.DARK_WATER, 0, false);
                        topRightTable.Reposition();
                    }
                    else
                    if (isUpgradeStorage)
                    {
                        HUDUser.Instance.UpdateDarkWaterSlider();
                    }
                }

                UIVariables.AddVar("maxDarkEli", HUDUser.Instance.GetMaxDarkWaterCapacity().ToString("N0"));
                maxDarkWaterLabel.ProcessString("MainScreen_MaxDarkEli");

                break;
        }
    }
    
    public void UpdateNumBuilderUI()
    {
        // Free and total builder counts come from the current screen and are formatted by
        // Utils.GetCorrectString.
        numBuilderLabel.text = Utils.GetCorrectString(Director.Instance.currentScreen.NumFreeBuilder(), Director.Instance.currentScreen.MaxBuilder());
    }
    
    public void UpdateTrophyUI()
    {
        trophyLabel.text = HUDUser.Instance.GetTrophies().ToString("N0");
    }
    
    /// <summary>
    /// Float division of current by maximum. For example, 250 of 1000 gives 0.25; a maximum of 0
    /// gives infinity, or NaN when current is also 0.
    /// </summary>
    private float CalculatePercentage(int curValue, int maxValue)
    {
        return (float)curValue / (float)maxValue;
    }

    /// <summary>
    /// Loads the visited player's values from ViewOtherScreen into HUDUser and redraws the visit
    /// HUD. A userDarkWater of -1 marks a village without dark water, and the row is hidden.
    /// </summary>
    public void DisplayOtherUserInfo()
    {
        if (ViewOtherScreen.userDarkWater != -1)
        {
            HUDUser.Instance.SetMaxDarkWaterCapacity(ViewOtherScreen.userMaxDarkWater);
            NGUITools.SetActive(darkWaterPrefab, true);
            HUDUser.Instance.SetDarkWaterViewOther(ViewOtherScreen.userDarkWater);
            HUDUser.Instance.UpdateDisplayDarkWater(0, true);
            UpdateMaxResourceUI(HUDUser.UseResource.DARK_WATER);
            topRightTable.Reposition();
        }
        else
        {
            NGUITools.SetActive(darkWaterPrefab, false);
            topRightTable.Reposition();
        }

        // The visited values replace HUDUser's own values, and the maximum capacities are set
        // before the display calls that read them.
        HUDUser.Instance.SetGoldViewOther(ViewOtherScreen.userGold);
        HUDUser.Instance.SetWaterViewOther(ViewOtherScreen.userWater);
		HUDUser.Instance.SetGem(ViewOtherScreen.userGem);
		HUDUser.Instance.SetMaxGoldCapacity(ViewOtherScreen.userMaxGold);
		HUDUser.Instance.SetMaxWaterCapacity(ViewOtherScreen.userMaxWater);
		HUDUser.Instance.UpdateDisplayGold(0, true);
		HUDUser.Instance.UpdateDisplayWater(0, true);
		HUDUser.Instance.AddResource(HUDUser.UseResource.GEM, 0, false); 

        levelLabel.text = HUDUser.Instance.GetLevel().ToString();

		UpdateMaxResourceUI(HUDUser.UseResource.GOLD);
		UpdateMaxResourceUI(HUDUser.UseResource.WATER);
        UpdateTrophyUI();
        UpdateUsername(Utils.ChatUnescape(ViewOtherScreen.playerName));

        // The profile button is re-anchored after the username text changes, so it follows the new
        // name width.
        btnInfoViewOther.ResetAnchors();
        btnInfoViewOther.UpdateAnchors();
        
        // Uses the same league rule as DisplayUserInfo, but with the visited player's league level
        // and the visit-HUD widgets.
        if (ViewOtherScreen.userLeagueLevel > 0)
        {
            otherLeagueIcon.spriteName = UIMyLeagueContent.leagueSpriteNames[HUDUser.Instance.GetLeagueType(ViewOtherScreen.userLeagueLevel)];
            otherLeagueLabel.text = HUDUser.Instance.GetLeagueLevelString(ViewOtherScreen.userLeagueLevel);
        }
        else
        {
            otherLeagueLabel.text = string.Empty;
            otherLeagueIcon.spriteName = "LeagueBadge_Blank";
        }
    }

    /// <summary>
    /// A null time means no shield, and the label shows the localized "None". Otherwise the refresh
    /// interval is 30 s, or 1 s when less than an hour remains; for example, 2 h left gives 30 s
    /// and 50 min gives 1 s. The repeat starts only if it is not already running, so the interval
    /// chosen first stays in effect.
    /// </summary>
    public void UpdateShieldTime()
    {
        string shieldTime = UIShopShield.GetShieldTimeLeft();
        if (shieldTime == null)
        {
            shieldLabel.text = Localization.instance.Get("MainScreen_None");
        }
        else
        {
            shieldLabel.text = shieldTime;
            updateShieldTimeSeconds = 30;
            if (UIShopShield.GetSecondsShieldTimeLeft() < 3600)
            {
                updateShieldTimeSeconds = 1;
            }

            if (!IsInvoking("DoUpdateShieldTime"))
            {
                InvokeRepeating("DoUpdateShieldTime", 0, updateShieldTimeSeconds);
            }
        }
    }

    /// <summary>
    /// Timer tick for the shield label. When the shield runs out it shows "None" instead of a null
    /// text.
    /// </summary>
    public void DoUpdateShieldTime()
    {
        string shieldTime = UIShopShield.GetShieldTimeLeft();
        shieldLabel.text = shieldTime;

        if (shieldTime == null)
        {
            shieldLabel.text = Localization.instance.Get("MainScreen_None");
            CancelInvoke("UpdateShieldTime");
        }

        if (updateShieldTimeSeconds > 1 && UIShopShield.GetSecondsShieldTimeLeft() < 3600)
        {
            updateShieldTimeSeconds = 1;
            CancelInvoke("UpdateShieldTime");
            InvokeRepeating("UpdateShieldTime", 0, updateShieldTimeSeconds);
        }
    }

    /// <summary>
    /// Error handler that LoadCampaign passes by name to the save call. It releases the busy flag
    /// and shows the generic error popup.
    /// </summary>
    public void HandleErrorParse(int error) 
    {
        isSendingRequest = false;
        OpenPopupError(Localization.instance.Get("Error_LabelContent"));
    }

    /// <summary>
    /// Static overload that reaches the popup through Instance, which therefore must be set.
    /// </summary>
    public static void HandleErrorParse()
    {
        Instance.OpenPopupError(Localization.instance.Get("Error_LabelContent"));
    }

    /// <summary>
    /// The building currently showing a hint arrow. HideHighlightArrow hides that arrow and clears
    /// the field.
    /// </summary>
    public TileObject showHighlightArrow;
    public void HideHighlightArrow()
    {
        if (showHighlightArrow != null)
        {
            showHighlightArrow.ShowBuildingHintArrow(false);
            showHighlightArrow = null;
        }
    }

    /// <summary>
    /// Finds the first barrack that is not upgrading. If that barrack is selected, the hint goes to
    /// its train button and null is returned. Otherwise that barrack shows the arrow for 3 s and is
    /// returned. Later barracks are never considered, and null is also returned when no barrack
    /// qualifies.
    /// </summary>
    public TileObject ShowBarrackHighlightArrow()
    {
        TileObject showedBarrack = null;
        List<BaseBarrack> barackList = BarrackManager.Instance.listBarracks;
        if (barackList != null && barackList.Count > 0)
        {
            for (int i = 0; i < barackList.Count; i++)
            {
                if (barackList[i].isUpgrading == false)
                {
                    if (barackList[i].IsSelected())
                    {
                        if (UIObjectInfo.Instance != null)
                        {
                            UIObjectInfo.Instance.ShowHighlightArrowForTrain();
                        }
                    }
                    else
                    {
                        showedBarrack = barackList[i];
                        showHighlightArrow = barackList[i];
                        showHighlightArrow.ShowBuildingHintArrow(true);
                        Invoke("HideHighlightArrow", 3);
                    }
                    break;
                }
            }
        }

        return showedBarrack;
    }

    /// <summary>
    /// Campaign button. It is refused while the tutorial resumes, a popup or the chat panel is
    /// animating, or the screen is not loaded. Without troops it points the player at a barrack
    /// instead. With troops it opens the campaign popup, creating it on first use, and notifies
    /// ChapterManager.
    /// </summary>
    void OpenCampaign()
    {
        if (ChapterManager.IsRunning && ChapterManager.Instance.IsResuming)
        {
            return;
        }

        // The && binds before the ||, so this returns when a popup is animating, when the chat
        // panel exists and is animating, or when the screen is not loaded.
        if (Global.isAnimatingPopup || UIDraggableChatPanel.Instance != null && UIDraggableChatPanel.Instance.isAnimating || !Global.isScreenLoaded)
        {
            return;
        }
        
        TileObject showedBarrack = null;

        // Without units the campaign does not open. A barrack hint is added only when no units
        // were ever trained, no arrow is showing, the tutorial allows it and the clan arrow is
        // off.
        if (!UnitTrainingManager.HasUnit())
        {
            if (ChapterManager.TrainedUnit == 0 && showHighlightArrow == null && ChapterManager.ShowTrainTroopsHintArrow && !UIObjectInfo.Instance.showHighlightArrowClan)
            {
                showedBarrack = ShowBarrackHighlightArrow();
            }

            if (ChapterManager.IsRunning && ChapterManager.Instance != null)
            {
                ChapterManager.Instance.SendMessage("HideHighlightArrow", SendMessageOptions.DontRequireReceiver);
            }

            HUDRoot.Instance.AddFlyText(new Vector3(0, 0, 0), Localization.instance.Get("FlyText_NeedMoreTroop"), Color.red, 0, 2.0f, true);
            
            UIDraggableChatPanel.Instance.CloseChatPanel();

            // The camera moves to the barrack that got the arrow, or to the first barrack when
            // none did.
            if (BarrackManager.Instance.listBarracks.Count > 0)
            {
                if (showedBarrack != null)
                {
                    (Director.Instance.CurrentScreen as GameScreen).gameCamera.ImpulseTo(showedBarrack.transform.position.x, showedBarrack.transform.position.z, 200);
                }
                else
                {
                    (Director.Instance.CurrentScreen as GameScreen).gameCamera.ImpulseTo(BarrackManager.Instance.listBarracks[0].transform.position.x, BarrackManager.Instance.listBarracks[0].transform.position.z, 200);
                }
            }

            if (ChapterManager.Instance != null)
            {
                ChapterManager.Instance.SendMessage("OnOpenCampaignWithoutTroop", null, SendMessageOptions.DontRequireReceiver);
            }
            return;
        }
        
		if (showHighlightArrow != null)
			showHighlightArrow.ShowBuildingHintArrow(false);
        
        // The campaign atlas is loaded before the popup is spawned or reopened.
        AtlasManager.Instance.LoadUICampaign();

        if (uiCampaign == null || uiCampaign.campaignPopup == null)
        {
            tempUIPrefab = MyPoolManager.Spawn("UICampaign", false);
            NGUITools.AddChildNoInstantiate(uiPanel, tempUIPrefab.gameObject, false);
            tempUIPrefab.name = "UICampaign";
            uiCampaign = tempUIPrefab.GetComponent<UICampaign>();
            uiCampaign.Init(tempUIPrefab.gameObject);
        }
        
        // SetPopup must run before Open, so that currentPopup and prevPopup already reflect the
        // campaign when it becomes visible.
        SetPopup(uiCampaign.campaignPopup);
        uiCampaign.Open();

        if (ChapterManager.Instance != null)
        {
            ChapterManager.Instance.SendMessage("OnOpenCampaign", uiCampaign.transform, SendMessageOptions.DontRequireReceiver);
        }
    }

    /// <summary>
    /// Main shop button. Hint arrows are cleared before any guard, so they disappear even if the
    /// shop then refuses to open. It only opens when builders can be called, not while the campaign
    /// is open. All other popups close first and the shop popup is created on first use.
    /// </summary>
    void OpenShop()
    {
        if (UIObjectInfo.Instance != null)
        {
            UIObjectInfo.Instance.HideHighlightArrowForClan();
            UIObjectInfo.Instance.HideHighlightArrowForTrainImmediate();
        }

        if (ChapterManager.IsRunning && ChapterManager.Instance.IsResuming)
        {
            return;
        }

        if (Global.isAnimatingPopup || !Global.isScreenLoaded)
        {
            return;
        }

        if (!isUICampOpen)
        {
            if (Global.isScreenLoaded && Director.Instance.CurrentScreen.BuilderManager != null && Director.Instance.CurrentScreen.BuilderManager.canCallBuiler)
            {
                UIPopup.Instance.CloseAll();
                if (uiShop.shopPopup == null)
                {
                    // The shop prefab is chosen per device through SpawnBaseOnDevice, unlike the
                    // other panels.
                    tempUIPrefab = MyPoolManager.SpawnBaseOnDevice("UIShop");
                    NGUITools.AddChildNoInstantiate(uiPanel, tempUIPrefab.gameObject, false);
                    tempUIPrefab.name = tempUIPrefab.name;
                    uiShop.Init(tempUIPrefab.gameObject);
                }

                SetPopup(uiShop.shopPopup);
                uiShop.Open();

                if (ChapterManager.Instance != null)
                {
                    ChapterManager.Instance.SendMessage("OnOpenShop", this.transform, SendMessageOptions.DontRequireReceiver);
                }
            }
        }
    }

    /// <summary>
    /// Opens the builder shop with the same guards as OpenShop, plus a refusal while a shop is
    /// already opening. The component's own Init runs only when its popup is not set up yet.
    /// </summary>
    void OpenShopBuilder()
    {
        if (!isShopOpening && !isUICampOpen)
        {
            if (Global.isScreenLoaded && Director.Instance.CurrentScreen.BuilderManager != null && Director.Instance.CurrentScreen.BuilderManager.canCallBuiler)
            {
                if (UIObjectInfo.Instance != null)
                {
                    UIObjectInfo.Instance.HideHighlightArrowForClan();
                    UIObjectInfo.Instance.HideHighlightArrowForTrainImmediate();
                }
                UIPopup.Instance.CloseAll();
                if (uiShop.uiShopBuilder == null)
                {
                    tempUIPrefab = MyPoolManager.Spawn("UIShopBuilder", false);
                    NGUITools.AddChildNoInstantiate(uiPanel, tempUIPrefab.gameObject, false);
                    tempUIPrefab.name = "UIShopBuilder";
                    uiShop.uiShopBuilder = tempUIPrefab.GetComponent<UIShopBuilder>();
                    if (uiShop.uiShopBuilder.shopPopup == null)
                    {
                        uiShop.uiShopBuilder.Init(tempUIPrefab.gameObject);
                    }
                }

                SetPopup(uiShop.uiShopBuilder.shopPopup);
                uiShop.uiShopBuilder.Open();
            }
        }
    }

    /// <summary>
    /// Same pattern as OpenShopBuilder for the shield shop. Open(true) is passed through unchanged.
    /// </summary>
    void OpenShopShield()
    {
        if (!isShopOpening && !isUICampOpen)
        {
            if (Global.isScreenLoaded && Director.Instance.CurrentScreen.BuilderManager != null && Director.Instance.CurrentScreen.BuilderManager.canCallBuiler)
            {
                if (UIObjectInfo.Instance != null)
                {
                    UIObjectInfo.Instance.HideHighlightArrowForClan();
                    UIObjectInfo.Instance.HideHighlightArrowForTrainImmediate();
                }
                UIPopup.Instance.CloseAll();

                if (uiShop.uiShopShield == null)
                {
                    tempUIPrefab = MyPoolManager.Spawn("UIShopShield", false);
                    NGUITools.AddChildNoInstantiate(uiPanel, tempUIPrefab.gameObject, false);
                    tempUIPrefab.name = "UIShopShield";
                    uiShop.uiShopShield = tempUIPrefab.GetComponent<UIShopShield>();
                    if (uiShop.uiShopShield.shopPopup == null)
                    {
                        uiShop.uiShopShield.Init(tempUIPrefab.gameObject);
                    }
                }

                SetPopup(uiShop.uiShopShield.shopPopup);
                uiShop.uiShopShield.Open(true);
            }
        }
    }

    /// <summary>
    /// Same pattern for the gem shop, but without the builder check, so it can open whenever the
    /// screen is loaded and no shop or campaign is open.
    /// </summary>
    public void OpenShopTreasure()
    {
        if (!isShopOpening && !isUICampOpen)
        {
            if (Global.isScreenLoaded)
            {
                if (UIObjectInfo.Instance != null)
                {
                    UIObjectInfo.Instance.HideHighlightArrowForClan();
                    UIObjectInfo.Instance.HideHighlightArrowForTrainImmediate();
                }
                UIPopup.Instance.CloseAll();
                if (uiShop.uiShopTreasure == null)
                {
                    tempUIPrefab = MyPoolManager.Spawn("UIShopTreasure", false);
                    NGUITools.AddChildNoInstantiate(uiPanel, tempUIPrefab.gameObject, false);
                    tempUIPrefab.name = "UIShopTreasure";
                    uiShop.uiShopTreasure = tempUIPrefab.GetComponent<UIShopTreasure>();
                    if (uiShop.uiShopTreasure.shopPopup == null)
                    {
                        uiShop.uiShopTreasure.Init(tempUIPrefab.gameObject);
                    }
                }

                SetPopup(uiShop.uiShopTreasure.shopPopup);
                uiShop.uiShopTreasure.Open(true);
            }
        }
    }

    /// <summary>
    /// Opens the gem shop from inside another flow. It hides the current popup through HidePopup
    /// and skips every guard used by OpenShopTreasure.
    /// </summary>
    public void OpenShopTreasureNotFromMain()
    {
        HidePopup();
        if (uiShop.uiShopTreasure == null)
        {
            tempUIPrefab = MyPoolManager.Spawn("UIShopTreasure", false);
            NGUITools.AddChildNoInstantiate(uiPanel, tempUIPrefab.gameObject, false);
            tempUIPrefab.name = "UIShopTreasure";
            uiShop.uiShopTreasure = tempUIPrefab.GetComponent<UIShopTreasure>();
            if (uiShop.uiShopTreasure.shopPopup == null)
            {
                uiShop.uiShopTreasure.Init(tempUIPrefab.gameObject);
            }
        }

        SetPopup(uiShop.uiShopTreasure.shopPopup);
        uiShop.uiShopTreasure.Open(true);
    }

    /// <summary>
    /// Decoration shop with an optional hint arrow. Decoration references are initialised first. An
    /// existing decorations popup is hidden and all popups closed before it is reused; otherwise it
    /// is spawned and initialised.
    /// </summary>
    public void OpenShopDecorationNotFromMain(bool shouldShowHintArrow)
    {
        BuildingReference.InitShopDecor();
        if (uiShop.uiShopDecorations != null)
        {
            uiShop.uiShopDecorations.HidePopup();
        }
        UIPopup.Instance.CloseAll();
        if (uiShop.uiShopDecorations == null)
        {
            tempUIPrefab = MyPoolManager.Spawn("UIShopDecorations", false);
            NGUITools.AddChildNoInstantiate(uiPanel, tempUIPrefab.gameObject, false);
            tempUIPrefab.name = "UIShopDecorations";
            uiShop.uiShopDecorations = tempUIPrefab.GetComponent<UIShopDecorations>();
            uiShop.uiShopDecorations.Init(tempUIPrefab.gameObject);
        }

        SetPopup(uiShop.uiShopDecorations.shopPopup);
        uiShop.uiShopDecorations.Open(true, shouldShowHintArrow);
    }

    /// <summary>
    /// Parameterless entry point for button messages.
    /// </summary>
    void OpenEditVillage()
    {
        OpenEditVillage(false);
    }

    /// <summary>
    /// Remembered between OpenEditVillage and OpenEditVillageCallback, which passes it on to the
    /// editor popup.
    /// </summary>
    bool fromWarMap = false;
    /// <summary>
    /// Opens the layout editor. It snapshots the current village into the active layout and walks
    /// the other layouts to fill in missing wall references, then opens the editor through
    /// OpenEditVillageCallback. isTakingScreenhot blocks re-entry until the callback clears it.
    /// </summary>
    public void OpenEditVillage(bool fromWarMap)
    {
        if (!Global.isTakingScreenhot)
        {
            if (UIObjectInfo.Instance != null)
            {
                UIObjectInfo.Instance.HideHighlightArrowForClan();
                UIObjectInfo.Instance.HideHighlightArrowForTrainImmediate();
            }

            if (ChapterManager.IsRunning && ChapterManager.Instance.IsResuming)
            {
                return;
            }

            if (Global.isAnimatingPopup || !Global.isScreenLoaded)
            {
                return;
            }

            // The walk in GetScreenShotCallback counts from zero on every open.
            screenShotCount = 0;

            if (!isUICampOpen)
            {
                if (Global.isScreenLoaded && Director.Instance.CurrentScreen.BuilderManager != null && Director.Instance.CurrentScreen.BuilderManager.canCallBuiler)
                {
                    Global.isTakingScreenhot = true;

                    // Reset here; the walk sets it when it rearranges the village for another
                    // layout, and the callback then restores the active one.
                    hasToSetUpOtherLayouts = false;

                    UIPopup.Instance.CloseAll();
                    UIClanChat.Instance.HideTipbox();
                    // Remove block paths
                    ObjectManager.Instance.DespawnBlockPaths();

                    // Deselect current object
                    if (ObjectManager.Instance.currentObject != null)
                    {
                        ObjectManager.Instance.currentObject.HideNameAndRangerCircleImmediate();
                        ObjectManager.Instance.currentObject.UnSelect(false, false);

                        ObjectManager.Instance.currentObject = null;
                    }

                    ObjectManager.Instance.CancelPurchase();

                    UIDraggableChatPanel.Instance.CloseChatPanel();

                    // Touch input stays off while buildings may be rearranged for the other
                    // layouts. OpenEditVillageCallback turns it back on.
                    Global.shouldUpdateTouch = false;
                    Global.openingShopOrCampaign = true;

                    // forceSave is false, so the active layout is only updated in memory here and
                    // not sent to the server.
                    CreateLayoutFromCurrentVillage(HUDUser.Instance.layout, false);
                    this.fromWarMap = fromWarMap;
                    GetScreenShotCallback(HUDUser.Instance.layout, null);
                }
            }
        }
    }

    /// <summary>
    /// Captures every tile that can move in edit mode, keyed by uId, together with the current wall
    /// references, as layout targetLayoutIndex. With forceSave it also sends the layout to the
    /// server, serialized with a millisecond UTC timestamp.
    /// </summary>
    public void CreateLayoutFromCurrentVillage(int targetLayoutIndex, bool forceSave = true)
    {
        TileObject tileObject;
        // The dictionary from GetActiveLayout is cleared and refilled in place, so the stored
        // active layout changes even before SetLayoutByIndex runs. Two tiles with the same uId
        // would make Add throw.
        Dictionary<string, VillageLayout.BuildingPosition> layout = UIPopupEditVillage.GetActiveLayout();

        if (layout == null)
        {
            layout = new Dictionary<string, VillageLayout.BuildingPosition>();
        }
        else
        {
            layout.Clear();
        }

        for (int i = 0; i < ObjectManager.Instance.tileObjects.Count; i++)
        {
            tileObject = ObjectManager.Instance.tileObjects[i];
            if (tileObject.CanMoveInEditMode())
            {
                layout.Add(tileObject.uId,
                    new VillageLayout.BuildingPosition((int)tileObject.type,
                        tileObject.uId, tileObject.level, tileObject.startTile.xPos, tileObject.startTile.yPos, tileObject.NumTiles));
            }
        }

        int[] wallReferenceArray = Utils.JSONArrayToIntArray(WallManager.references);

        UIPopupEditVillage.SetLayoutByIndex(targetLayoutIndex, layout, wallReferenceArray);

        if (forceSave)
        {
            VillageLayout.LayoutMap map = new VillageLayout.LayoutMap();
            map.layoutMap = layout;
            map.index = targetLayoutIndex;
            map.updatedAt = Utils.UTCNowMilliseconds();
            map.walls = wallReferenceArray;

            SFSConnector.Self.SaveLayouts(Instance.gameObject, targetLayoutIndex, ProtoVillageLayoutLoader.serializeProtoObject(map), "SaveLayoutCallbackSuccess", "SaveLayoutCallbackError");
        }
    }

    /// <summary>
    /// Number of GetScreenShotCallback calls made in the current walk.
    /// </summary>
    int screenShotCount = 0;
    /// <summary>
    /// Recursive walk over the other layouts. Each call counts itself and stops at
    /// screenShots.Length; the next index is the current one modulo the length plus 1, so indices
    /// wrap 1-based. For example, with 3 layouts starting at 1 it visits 2 and 3, and starting at 3
    /// it visits 1 and 2, before opening the editor.
    /// </summary>
    void GetScreenShotCallback(int screenShotLayoutIndex, Texture2D texture)
    {
        screenShotCount++;
        if (screenShotCount >= UIPopupEditVillage.screenShots.Length)
        {
            OpenEditVillageCallback();
        }
        else
        {
            int screenShotIndex = screenShotLayoutIndex % UIPopupEditVillage.screenShots.Length + 1;
            VillageLayout.LayoutMap map = UIPopupEditVillage.GetLayoutMapByIndex(screenShotIndex);
            if (map != null && map.layoutMap != null && map.layoutMap.Count > 0)
            {
                // For a non-empty layout without wall references, the buildings are arranged to
                // that layout, the resulting walls are read, and that layout is stored and saved.
                if (UIPopupEditVillage.GetWallReferenceByLayoutIndex(screenShotIndex) == null)
                {
                    hasToSetUpOtherLayouts = true;
                    EditVillageUI.SetUpBuildingsByLayout(map.layoutMap);

                    int[] wallReferenceArray = Utils.JSONArrayToIntArray(WallManager.references);
                    UIPopupEditVillage.SetWallReferenceByLayoutIndex(screenShotIndex, wallReferenceArray);

                    VillageLayout.LayoutMap mapToSave = new VillageLayout.LayoutMap();
                    mapToSave.layoutMap = map.layoutMap;
                    mapToSave.index = screenShotIndex;
                    mapToSave.updatedAt = Utils.UTCNowMilliseconds();
                    mapToSave.walls = wallReferenceArray;

                    SFSConnector.Self.SaveLayouts(gameObject, screenShotIndex, ProtoVillageLayoutLoader.serializeProtoObject(mapToSave), "SaveLayoutCallbackSuccess", "SaveLayoutCallbackError");
                }
                GetScreenShotCallback(screenShotIndex, null);
            }
            else
            {
                GetScreenShotCallback(screenShotIndex, null);
            }
        }
    }

    bool hasToSetUpOtherLayouts = false;
    /// <summary>
    /// Ends the walk. It puts the active layout back if another layout was arranged, releases the
    /// screenshot flag, opens the editor popup (creating it on first use), saves pending changes
    /// and re-enables touch.
    /// </summary>
    void OpenEditVillageCallback()
    {
        if (hasToSetUpOtherLayouts)
        {
            EditVillageUI.RestoreBuildingsToActiveLayout();
        }

        Global.isTakingScreenhot = false;

        if (popupEditVillage == null)
        {
            tempUIPrefab = MyPoolManager.Spawn("PopupEditVillage", false);
            NGUITools.AddChildNoInstantiate(uiPanel, tempUIPrefab.gameObject, false);
            tempUIPrefab.name = "PopupEditVillage";
            popupEditVillage = tempUIPrefab.GetComponent<UIPopupEditVillage>();
            popupEditVillage.Init();
        }

        SetPopup(popupEditVillage.gameObject);
		popupEditVillage.fromWarMap = fromWarMap;
        popupEditVillage.Open();

        Manager.gameData.SaveChangesOnly(true, false);

        Global.shouldUpdateTouch = true;
    }

    /// <summary>
    /// Waits three frames, then destroys the fake-screen texture and the camera's screenshot.
    /// </summary>
    IEnumerator DestroyFakeScreen()
    {
        yield return null;
        yield return null;
        yield return null;

        if (fakeScreen.mainTexture != null)
        {
            Destroy(fakeScreen.mainTexture);
            fakeScreen.mainTexture = null;
        }
        Director.Instance.currentScreen.gameCamera.DestroyScreenShot();
    }

    /// <summary>
    /// Settings, friends and inbox share the same guard: no shop, no campaign and no popup
    /// animation.
    /// </summary>
    void OpenSetting()
    {
        if (!isShopOpening && !isUICampOpen && !Global.isAnimatingPopup)
        {
            uiPopup.SetContent(UIPopup.PopupType.SETTINGS);
        }
    }

    void OpenFriends()
    {
        if (!isShopOpening && !isUICampOpen && !Global.isAnimatingPopup)
        {
            uiPopup.SetContent(UIPopup.PopupType.FRIENDS);
        }
    }

    void OpenInbox()
    {
        if (!isShopOpening && !isUICampOpen && !Global.isAnimatingPopup)
        {
            if (UIClanChat.Instance != null)
            {
                UIClanChat.Instance.StopMoveToRequestTroop();
            }

            uiPopup.SetContent(UIPopup.PopupType.INBOX);
        }
    }

    /// <summary>
    /// Also requires a loaded screen. A pending troop-request scroll in the chat is stopped first.
    /// </summary>
    public void OpenLeaderboard()
    {
        if (!isShopOpening && !isUICampOpen && !Global.isAnimatingPopup && Global.isScreenLoaded)
        {
            if (UIClanChat.Instance != null)
            {
                UIClanChat.Instance.StopMoveToRequestTroop();
            }

            Instance.uiPopup.SetContent(UIPopup.PopupType.LEADERBOARD);
        }
    }

    /// <summary>
    /// Opens a past war. Unlike OpenClanWar it does not check the shop and campaign flags.
    /// Non-members get a message instead.
    /// </summary>
    public void OpenOldClanWar(int warId)
    {
        if (ChapterManager.IsRunning && ChapterManager.Instance.IsResuming)
        {
            return;
        }

        if (Global.isAnimatingPopup || UIDraggableChatPanel.Instance != null && UIDraggableChatPanel.Instance.isAnimating || !Global.isScreenLoaded)
        {
            return;
        }

        if (AccountManager.IsInClan())
        {
            GetOldWarMap(warId);
        }
        else
        {
            HUDRoot.Instance.AddFlyText(Vector3.zero, Localization.instance.Get("Need_To_Join_Clan_Before"), Color.red, 2, 1.5f);
        }
    }

    /// <summary>
    /// isViewingOldWar is set before the request, so the map callback already sees it.
    /// </summary>
    void GetOldWarMap(int warId)
    {
        LoadingTransition.Instance.FadeOutNoImpulseCamera();
        TribeWarManager.Instance.isViewingOldWar = true;   
        SFSConnector.Self.GetOldWarMap(AccountManager.clanId, TribeWarManager.Instance.seaching_war_size, warId, gameObject, "GetWarMapCallback", "GetWarMapErrorCallback");
    }

    public void OpenClanWar()
    {
        OpenClanWar(-1);
    }

    /// <summary>
    /// A warId of -1 means the current war. Non-members get a message instead.
    /// </summary>
    public void OpenClanWar(int warId)
    {
        if (ChapterManager.IsRunning && ChapterManager.Instance.IsResuming)
        {
            return;
        }

        if (Global.isAnimatingPopup || UIDraggableChatPanel.Instance != null && UIDraggableChatPanel.Instance.isAnimating || !Global.isScreenLoaded || Instance.isShopOpening || Instance.isUICampOpen)
        {
            return;
        }

        if (AccountManager.IsInClan())
        {
            GetWarMap(warId);
        }
        else
        {
            HUDRoot.Instance.AddFlyText(Vector3.zero, Localization.instance.Get("Need_To_Join_Clan_Before"), Color.red, 2, 1.5f);
        }
    }

    public void GetWarMap(int warId = -1)
    {
        LoadingTransition.Instance.FadeOutNoImpulseCamera();

        // Any id other than -1 counts as an old war. For example, 17 sets the flag and -1 clears
        // it.
        TribeWarManager.Instance.isViewingOldWar = warId != -1;
        
        SFSConnector.Self.GetWarMap(AccountManager.clanId, TribeWarManager.Instance.seaching_war_size, warId, gameObject, "GetWarMapCallback", "GetWarMapErrorCallback");
    }

    /// <summary>
    /// War map reply. It closes the campaign, stops chat scrolling and deselects the current
    /// object, then marks a full-screen panel as open and opens the map with the reply data,
    /// creating the map on first use.
    /// </summary>
    void GetWarMapCallback(ISFSObject warMapData)
    {
        if (UICampaign.Instance != null)
        {
            UICampaign.Instance.ClosePopupImmediately();
        }

        if (UIClanChat.Instance != null)
        {
            UIClanChat.Instance.StopMoveToRequestTroop();
        }

        if (ObjectManager.Instance != null && ObjectManager.Instance.currentObject != null)
        {
            ObjectManager.Instance.currentObject.UnSelect(false, false);
            ObjectManager.Instance.currentObject = null;
        }

        Global.openingShopOrCampaign = true;

        if (uiClanWar == null || uiClanWar.clanwarPopup == null)
        {
            tempUIPrefab = MyPoolManager.Spawn("UITribeWar", false);
            NGUITools.AddChildNoInstantiate(uiPanel, tempUIPrefab.gameObject, false);
            tempUIPrefab.name = "UITribeWar";
            uiClanWar = tempUIPrefab.GetComponent<UITribeWarMap>();
            uiClanWar.Init(tempUIPrefab.gameObject);
        }

        SetPopup(uiClanWar.clanwarPopup);
        uiClanWar.Open(warMapData);

        // When the game screen held back its fade-in for the war map, the fade-in starts here,
        // once the map is open.
        if (Global.isOnGameScreen && !Global.isViewingOther && GameScreen.shouldWaitForWarMapOpen)
        {
            GameScreen.shouldWaitForWarMapOpen = false;
            (Director.Instance.currentScreen as GameScreen).StartFadeInGameScreen();
        }
    }

    /// <summary>
    /// Fades the screen back in so the player is not stuck behind the loading cover.
    /// </summary>
    void GetWarMapErrorCallback(ISFSObject error)
    {
        Debug.Log("get war map error: " + error.GetInt("errorCode"));
        LoadingTransition.Instance.FadeInNoImpulseCamera();
    }

    public void RemoveWar()
    {
        SFSConnector.Self.RemoveWar(AccountManager.clanId, TribeWarManager.Instance.warId, gameObject, "RemoveWarCallback", "RemoveWarCallback");
    }

    public void RemoveWarCallback()
    {
    }

    public void OpenPromoPopup()
    {
        UIPopup.Instance.SetContent(UIPopup.PopupType.PROMO_DECORATION_ANDROID_SUCCESS);
    }

    void OpenAchievements()
    {
        if (!isShopOpening && !isUICampOpen && !Global.isAnimatingPopup && Global.isScreenLoaded)
        {
            if (UIClanChat.Instance != null)
            {
                UIClanChat.Instance.StopMoveToRequestTroop();
            }

            uiPopup.SetContent(UIPopup.PopupType.ACHIEVEMENTS);
        }
    }

    void OpenPopupViewProfile()
    {
        if (!isShopOpening && !isUICampOpen && !Global.isAnimatingPopup && Global.isScreenLoaded)
        {
            if (UIClanChat.Instance != null)
            {
                UIClanChat.Instance.StopMoveToRequestTroop();
            }

            if (!Director.Instance.IsViewOther())
            {
                Instance.EvenViewProfile(AccountManager.userId, Instance.gameObject);
            }
            else
            {
                Instance.EvenViewProfile(ViewOtherScreen.playerId, Instance.gameObject);
            }
        }
    }

    /// <summary>
    /// Routes the [userId, gameObject] pair to the profile view inside the active leaderboard, clan
    /// or tribe-war popup. Without such a host it reuses an open standalone profile, or opens a new
    /// one unless a popup is animating.
    /// </summary>
    void OpenViewProfile(object[] inputData)
    {
        // If view profile is in Another popup, handle it! =>  like spectators in clan wars
        if (uiPopup != null && uiPopup.popupLeaderboard != null && uiPopup.popupLeaderboard.gameObject.active)
        {
            uiPopup.popupLeaderboard.viewProfile.viewingUserInfo = inputData;
            uiPopup.popupLeaderboard.viewProfile.Open();
        }
        else if (uiPopup != null && uiPopup.popupClan != null && uiPopup.popupClan.gameObject.active)
        {
            uiPopup.popupClan.ccViewProfile.viewingUserInfo = inputData;
            uiPopup.popupClan.ccViewProfile.Open();
        }
        else if (uiPopup != null && uiPopup.popupTribeWar != null && uiPopup.popupTribeWar.gameObject.active)
        {
            uiPopup.popupTribeWar.viewProfile.viewingUserInfo = inputData;
            uiPopup.popupTribeWar.viewProfile.Open();
        }
        else if (!Global.isAnimatingPopup)
        {
            if (UIViewProfile.Instance != null && UIViewProfile.Instance.gameObject.active)
            {
                UIViewProfile.Instance.viewingUserInfo = inputData;
                UIViewProfile.Instance.Open();
            }
            else
            {
                if (UIClanChat.Instance != null)
                {
                    UIClanChat.Instance.StopMoveToRequestTroop();
                }
                uiPopup.SetContent(UIPopup.PopupType.VIEW_PROFILE, null, inputData);
            }
        }
    }

    /// <summary>
    /// The error text is stored on UIPopup before SetContent runs, as well as passed to it.
    /// </summary>
    public void OpenPopupError(string errorContent) 
    {
        UIPopup.Instance.errorContent = errorContent;
        UIPopup.Instance.SetContent(UIPopup.PopupType.ERROR, null, errorContent);
    }

	public void OpenPopupResearch(TileObject aCurrentObject)
	{
		uiPopup.SetContent(UIPopup.PopupType.RESEARCH, null, aCurrentObject);
	}
	
	public void OpenPopupUpgradeUnit(TileObject aCurrentObject)
	{
		uiPopup.SetContent(UIPopup.PopupType.UPGRADE_UNIT, null, aCurrentObject);
	}

    public void OpenPopupClan(bool showJoinClan = false)
    {
        uiPopup.SetContent(UIPopup.PopupType.CLAN, null, showJoinClan, null);
    }

    /// <summary>
    /// Both static tile fields are set, so either popup opened from the info view sees the same
    /// tile.
    /// </summary>
    public void OpenPopupInfo(TileObject obj)
    {
        UIPopupInfo.selectedTile = obj;
        UIPopupRebuildClanCastle.selectedTile = obj;
        uiPopup.SetContent(UIPopup.PopupType.INFO);
    }
    
    public void OpenPopupConfirm(UIPopup.PopupType popupType, ISFSObject data)
    {
        uiPopup.SetContent(popupType, data);
    }

    public void OpenPopupDefenseNotice(JSONArray data)
    {
        uiPopup.SetContent(UIPopup.PopupType.DEFENSE_NOTICE, null, data);
    }

    public void OpenPopupConnectingServer(string localizeKey)
    {
        uiPopup.SetContent(UIPopup.PopupType.CONNECTING_SERVER, null, localizeKey);
    }

    /// <summary>
    /// A level-0 clan castle is upgraded and unselected directly, without the upgrade popup.
    /// </summary>
    public void OpenPopupUpgrade(TileObject obj)
    {
        if (obj.type == TileObject.Type.CLAN_CASTLE && obj.level == 0)
        {
            obj.UpgradeBuilding(true);
            obj.UnSelect(false, false);
        }
        else
        {
            UIPopupInfo.selectedTile = obj;
            uiPopup.SetContent(UIPopup.PopupType.UPGRADE);
        }
    }

    public void OpenPopupTrainTroops(TileObject obj)
    {
        UIPopupTrainTroops.selectedTile = obj;
        uiPopup.SetContent(UIPopup.PopupType.TRAIN_TROOPS);
    }

    public void OpenPopupCreateSpells(TileObject obj)
    {
        UIPopupCreateSpells.selectedTile = obj;
        uiPopup.SetContent(UIPopup.PopupType.CREATE_SPELLS);
    }
    
    /// <summary>
    /// The donate popup is placed at the given position, which is stored statically before the
    /// popup opens.
    /// </summary>
    public void OpenPopupDonateTroops(Vector3 position, JSONObject requestData)
    {
        UIPopupDonateTroops.settingPosition = position;
        uiPopup.SetContent(UIPopup.PopupType.DONATE_TROOPS, null, requestData);
    }

    public void ShowButtonsInfo(TileObject obj)
    {
        uiObjectInfo.Show(obj);
    }
    
    public void HideButtonsInfo(TileObject obj)
    {
        uiObjectInfo.Hide(obj);
    }

    public void HideButtonsInfoImmediately(TileObject obj)
    {
        uiObjectInfo.HideImmediately(obj);
    }

    /// <summary>
    /// SetPopup swaps the pair: the old previous popup becomes current and the old current becomes
    /// previous. The old current is then hidden and the new current shown.
    /// </summary>
    public void BackToPrevPopup()
    {
        SetPopup(prevPopup);
        Utils.SetActive(prevPopup, false);
        Utils.SetActive(currentPopup, true);
    }

    /// <summary>
    /// Pushes a popup as current, hides the one it replaces and marks a shop as opening.
    /// </summary>
    public void NavigateToPopup(GameObject popupToNavigate)
    {
        isShopOpening = true;
        SetPopup(popupToNavigate);
        Utils.SetActive(prevPopup, false);
        Utils.SetActive(currentPopup, true);
    }

    /// <summary>
    /// Closes the current popup. During the tutorial the campaign popup cannot be closed this way.
    /// If a previous popup remains active it becomes current; otherwise the pair is cleared and the
    /// main UI restored. For example, closing a lone shop restores the HUD, while closing a
    /// sub-popup over an active shop returns to the shop.
    /// </summary>
    public void HidePopup()
    {
        if (ChapterManager.IsRunning && currentPopup != null && currentPopup.name == "UICampaign")
            return;

        isShopOpening = false;
        Global.openingPopup = false;
        
        if (UIShopTreasure.Instance != null)
        {
            UIShopTreasure.Instance.ClosePurchasingPopup();
        }

		if (currentPopup != null)
        {
            // The scale is reset to 1, so an interrupted scale tween does not leave the popup
            // shrunk when reopened.
            NGUITools.SetActive(currentPopup, false);
            currentPopup.transform.localScale = new Vector3(1f, 1f, 1f);
            if (prevPopup != null)
            {
                currentPopup = prevPopup;
                prevPopup = null;
            }

            // When no previous popup existed, currentPopup is still the popup just hidden, so this
            // branch clears it and restores the HUD.
            if (currentPopup && !currentPopup.activeSelf)
            {
                currentPopup = null;
                prevPopup = null;
                EnableUI(isUICampOpen);
                TouchController.Instance.Destroy();
            }
        }

        UIPopup.Instance.CloseAll();
    }

    /// <summary>
    /// Same unwinding as HidePopup, without the tutorial guard and without closing UIPopup's
    /// popups. isUICampOpen is cleared before EnableUI, so EnableUI always gets false here and
    /// fades the background.
    /// </summary>
    public void CloseShopOrCampaign()
    {
        isShopOpening = false;
        isUICampOpen = false;
        Global.openingPopup = false;

        if (currentPopup != null)
        {
            NGUITools.SetActive(currentPopup, false);
            currentPopup.transform.localScale = new Vector3(1f, 1f, 1f);
            if (prevPopup != null)
            {
                currentPopup = prevPopup;
                prevPopup = null;
            }
            
            if (currentPopup && !currentPopup.activeSelf)
            {
                currentPopup = null;
                prevPopup = null;
                EnableUI(isUICampOpen);
                TouchController.Instance.Destroy();
            }
        }
    }

    /// <summary>
    /// Keeps a history of one: the older prevPopup is dropped. thisPanel points at the popup's
    /// inner "UICamera/Anchor/Panel" when that path exists, otherwise at the popup itself.
    /// </summary>
    public void SetPopup(GameObject crtPopup)
    {
        prevPopup = currentPopup;
        currentPopup = crtPopup;

        if (currentPopup.transform.Find("UICamera/Anchor/Panel"))
        {
            thisPanel = currentPopup.transform.Find("UICamera/Anchor/Panel").gameObject;
        }
        else
        {
            thisPanel = currentPopup;
        }
    }

    /// <summary>
    /// Restores the HUD after a full-screen panel: floor camera, chat button, main UI and table
    /// layout. The dim background fades from 0.5 to 0 over 0.3 s and hides on finish, or hides at
    /// once when coming from the campaign panel. The selected object's info buttons return if its
    /// placement is valid.
    /// </summary>
    public void EnableUI(bool fromCampPanel = false)
    {
        Global.openingShopOrCampaign = false;

        mainCamera.enabled = true;
        if (!fromCampPanel)
        {
            Utils.SetActive(mainBackground.gameObject, true);

            TweenAlpha tweenAlpha = TweenAlpha.Begin(mainBackground.gameObject, 0.3f, 0);
            tweenAlpha.from = 0.5f;
            EventDelegate.Add(tweenAlpha.onFinished, HideMainBackground);
        }
        else
        {
            HideMainBackground();
        }

        EnableChatPanel();

        Utils.SetActive(mainUI, true);

        topRightTable.Reposition();
        HUDUser.Instance.CompleteExpUpdate();

        if (ObjectManager.Instance.currentObject != null && !uiObjectInfo.IsShowing(ObjectManager.Instance.currentObject))
        {
            // Buttons return for a placed object on a valid position, or for a NULL-type object
            // standing on a valid tile.
            if (ObjectManager.Instance.currentObject.isValidPosition && ObjectManager.Instance.currentObject.type != TileObject.Type.NULL ||
                ObjectManager.Instance.currentObject.type == TileObject.Type.NULL && ObjectManager.Instance.currentObject.isInValidTile)
            {
                ShowButtonsInfo(ObjectManager.Instance.currentObject);
            }
        }
    }
    /// <summary>
    /// Lighter restore that only clears the panel flag, enables the floor camera and shows the chat
    /// button. The main UI and the background are left as they are.
    /// </summary>
    public void EnableUINoTween(bool fromCampPanel = false)
    {
        Global.openingShopOrCampaign = false;
        mainCamera.enabled = true;
        EnableChatPanel();
    }

    void HideMainBackground()
    {
        Utils.SetActive(mainBackground.gameObject, false);
    }

    void SaveLayoutCallbackSuccess()
    {
    }

    void SaveLayoutCallbackError(int error)
    {
    }

    /// <summary>
    /// The edit-mode UI is loaded from Resources on first use rather than from the pool. Opening it
    /// hides the HUD overlays and the main UI while keeping the floor camera on.
    /// </summary>
    public void ShowEditVillageMode(int layoutIndex)
    {
        if (editVillageUI == null)
        {
            tempUIPrefab = NGUITools.AddChild(uiPanel, (GameObject)UnityEngine.Resources.Load("Prefabs/Screens/UI/EditVillageUI/EditVillageUI")).transform;
            tempUIPrefab.name = "EditVillageUI";
            editVillageUI = tempUIPrefab.GetComponent<EditVillageUI>();
            editVillageUI.Init();
        }

        editVillageUI.Open(layoutIndex);

        HUDRoot.Instance.HideAll();

        Utils.SetActive(mainUI, false);
        mainCamera.enabled = true;
        Global.openingShopOrCampaign = false;
    }

    public void CloseWarMapInEditMode()
    {
        HUDRoot.Instance.HideAll();

        Utils.SetActive(mainUI, false);
        mainCamera.enabled = true;
        Global.openingShopOrCampaign = false;
        Instance.EnableChatPanel();
    }

    public void DisableFloorCamera()
    {
        mainCamera.enabled = false;
    }

    public void EnableFloorCamera()
    {
        mainCamera.enabled = true;
    }

    /// <summary>
    /// Counterpart of EnableUI. It turns off the floor camera, shows the dim background at 0.5
    /// alpha, cancels any purchase and hides chat and HUD. Running resource counters are first set
    /// to their final values, so they do not stop partway.
    /// </summary>
    public void DisableUI()
    {
        Global.openingShopOrCampaign = true;

        mainCamera.enabled = false;
        Utils.SetActive(mainBackground.gameObject, true);
        mainBackground.alpha = 0.5f;

        ObjectManager.Instance.CancelPurchase();

        DisableChatPanel();

        if (HUDUser.Instance.isAnimatingGold)
        {
            HUDUser.Instance.DisplayFinalGold();
        }

        if (HUDUser.Instance.isAnimatingWater)
        {
            HUDUser.Instance.DisplayFinalWater();
        }

        if (HUDUser.Instance.isAnimatingDarkWater)
        {
            HUDUser.Instance.DisplayFinalDarkWater();
        }

        Utils.SetActive(mainUI, false);
    }

    /// <summary>
    /// Both chat methods do nothing when no chat container is assigned.
    /// </summary>
    public void DisableChatPanel()
    {
        if (chatContainer != null)
        {
            Utils.SetActive(UIClanChat.Instance.btnOpenChat.gameObject, false);
            UIClanChat.Instance.HideTipbox();
        }
    }

    public void EnableChatPanel()
    {
        if (chatContainer != null)
        {
            Utils.SetActive(UIClanChat.Instance.btnOpenChat.gameObject, true);
        }
    }

    /// <summary>
    /// Starts a war scout. It is ignored while a request runs and refused in edit mode. The own
    /// village is saved only when coming from home, not when moving between scouted villages.
    /// </summary>
    public void EventScout(string clanId, string playerId, int warSize, bool isEnemy, string playerName, string clanName, int clanSymbol)
    {
        if (!isSendingRequest)
        {
            if (Global.isEditMode)
            {
                HUDRoot.Instance.AddFlyText(Vector3.zero, Localization.instance.Get("PopupEditLayout_Layout_Need_Finished"), Color.red, 2, 1.5f);
                return;
            }
            isSendingRequest = true;
            LoadingTransition.Instance.FadeOut(false, false);

            if (!Global.isViewingOther)
            {
                Manager.gameData.Save(true, false);
            }

            StartCoroutine(LoadScoutData(clanId, playerId, warSize, isEnemy, playerName, clanName, clanSymbol));
        }
    }

    /// <summary>
    /// Waits 0.2 s, stores the target details for the callback, then requests the village. The
    /// request takes the war size and id from TribeWarManager.
    /// </summary>
    IEnumerator LoadScoutData(string clanId, string playerId, int warSize, bool isEnemy, string playerName, string clanName, int clanSymbol)
    {
        yield return new WaitForSeconds(0.2f);

        tempIsEnemy = isEnemy;

        userScoutDetail = new JSONObject();
        userScoutDetail.Add("playerId", playerId);
        userScoutDetail.Add("clanId", clanId);
        userScoutDetail.Add("playerName", playerName);
        userScoutDetail.Add("clanName", clanName);
        userScoutDetail.Add("clanSymbol", clanSymbol);

        SFSConnector.Self.ScoutVillageInWar(clanId, playerId, TribeWarManager.Instance.warSize, TribeWarManager.Instance.warId, gameObject, "EventScoutCallback", "EventScoutCallbackError");
    }

    JSONObject userScoutDetail;
    bool tempIsEnemy;

    /// <summary>
    /// Scout reply. It prepares the opponent state the same way as a war attack and caches the
    /// player's own resources, then switches to the visit screen in scout mode.
    /// </summary>
    void EventScoutCallback(ISFSObject dataCallback)
    {
        JSONObject opponentGameState = JSONObject.Parse(Utils.FromByteArray(dataCallback.GetByteArray("gameState")));
        JSONObject obj = opponentGameState.GetObject("Objects");
        bool hasDataVersion = obj.ContainsKey("ver");

        VillageLayout.LayoutMap warLayoutMap = null;
        if (dataCallback.ContainsKey("warLayout"))
        {
            warLayoutMap = ProtoVillageLayoutLoader.deserializeProtoObject<VillageLayout.LayoutMap>(dataCallback.GetByteArray("warLayout").Bytes);
        }

        if (hasDataVersion)
        {
            obj.Add("bds", TribeWarManager.Instance.MergeWarLayoutToData(warLayoutMap, opponentGameState.GetObject("Objects").GetArray("bds")));
            if (warLayoutMap != null)
            {
                obj.Add("wallReferences", new JSONArray(warLayoutMap.walls));
            }
        }

        if (Manager.gameData != null)
        {
            Manager.gameData.StopRepeatSave();
        }

        // The own values are cached only when leaving home, so scouting one village after another
        // keeps the home values. Without dark water, the amount is stored as -1 and the capacity
        // as 0.
        if (!Global.isViewingOther)
        {
            ViewOtherScreen.CacheDataForWarFight();
            ViewOtherScreen.userGold = HUDUser.Instance.GetGold();
            ViewOtherScreen.userWater = HUDUser.Instance.GetWater();
            ViewOtherScreen.userDarkWater = Instance.hasDarkWater ? HUDUser.Instance.GetDarkWater() : -1;
            ViewOtherScreen.userGem = HUDUser.Instance.GetGem();
            ViewOtherScreen.userMaxGold = HUDUser.Instance.GetMaxGoldCapacity();
            ViewOtherScreen.userMaxWater = HUDUser.Instance.GetMaxWaterCapacity();
            ViewOtherScreen.userMaxDarkWater = Instance.hasDarkWater ? HUDUser.Instance.GetMaxDarkWaterCapacity() : 0;
            ViewOtherScreen.userTrophy = HUDUser.Instance.GetTrophies();
        }

        // The opponent's clan-castle troops are emptied, with occupied set to 0 and an empty units
        // list, before the state is loaded.
        JSONObject clanUntisObject = opponentGameState.GetObject("clanUnits");
        if (clanUntisObject != null)
        {
            clanUntisObject.Add("occupied", 0);
            clanUntisObject.Add("units", new JSONArray());
            opponentGameState.Add("clanUnits", clanUntisObject);
        }

        // The busy flag is released only after parsing succeeds. If parsing throws, it stays set.
        isSendingRequest = false;
        UIPopup.Instance.CloseAllNoAnimation();

        // The player id and enemy flag are taken from the values LoadScoutData stored, not from
        // the reply.
        ViewOtherScreen.playerId = userScoutDetail.GetString("playerId");
        Global.isViewingOther = true;
        ViewOtherScreen.isScout = true;
        ViewOtherScreen.isEnemy = tempIsEnemy;

        ViewOtherScreen.SetPlayerData(userScoutDetail.GetString("playerName"),
                                      userScoutDetail.GetString("clanId"), userScoutDetail.GetString("clanName"), userScoutDetail.GetInt("clanSymbol"));

        Manager.gameData.LoadPlayerData(opponentGameState);

        // War troops from the reply go to ClanCastle before the screen switch.
        ClanCastle.UpdateWarTroops(JSONObject.Parse(dataCallback.GetUtfString("warTroops")));

        StartCoroutine(GotoOtherScreen(true));
    }

    private void EventScoutCallbackError(ISFSObject error)
    {
        Debug.Log("EventScoutCallbackError== " + error.GetInt("errorCode"));
        isSendingRequest = false;
        LoadingTransition.Instance.FadeIn();

        HUDRoot.Instance.AddFlyText(Vector3.zero, ServerError.ToString(error.GetInt("errorCode")), Color.red, 0, 2.0f);
    }

    /// <summary>
    /// Requests a war replay. It is ignored while busy and refused in edit mode. The own village is
    /// saved first when on the game screen.
    /// </summary>
    public void EventReplayWarBattle(long replayId)
    {
        if (!isSendingRequest)
        {
            if (Global.isEditMode)
            {
                HUDRoot.Instance.AddFlyText(Vector3.zero, Localization.instance.Get("PopupEditLayout_Layout_Need_Finished"), Color.red, 2, 1.5f);
                return;
            }
            isSendingRequest = true;

            if (Global.isOnGameScreen)
            {
                Manager.gameData.Save(true, false);
            }

            LoadingTransition.Instance.FadeOut(false, false);
            SFSConnector.Self.LoadWarReplayData(replayId.ToString(), gameObject,
                "LoadReplayWarDataCallback", "LoadReplayWarDataError");
        }
    }

    /// <summary>
    /// Two replay formats exist. With "replayData", the whole battle JSON is parsed and split into
    /// buildings and events. Without it, the buildings arrive as JSON and the events as raw bytes,
    /// and isNewReplay is set.
    /// </summary>
    void LoadReplayWarDataCallback(ISFSObject dataCallback)
    {
        isSendingRequest = false;

        AudioManager.Instance.StopAllMusic();

        JSONObject serverData = JSONObject.Parse(Utils.FromByteArray(dataCallback.GetByteArray("battleData")));

        FightScreen.opponentClanId = serverData.GetString("opponentClanId");
        FightScreen.opponentClanName = serverData.GetString("opponentClanName");
        FightScreen.opponentClanSymbol = serverData.GetInt("opponentClanSymbol");
        FightScreen.playerReplayData = serverData;

        if (dataCallback.ContainsKey("replayData"))
        {
            FightScreen.isNewReplay = false;
            FightScreen.battleData = JSONObject.Parse(Utils.FromByteArray(dataCallback.GetByteArray("replayData")));
            FightScreen.SetReplayData(FightScreen.battleData.GetObject("bBuilding"), FightScreen.battleData.GetObject("bEvent"));
        }
        else
        {
            FightScreen.isNewReplay = true;
            FightScreen.replayBuildingData = JSONObject.Parse(Utils.FromByteArray(dataCallback.GetByteArray("bBuilding")));
            FightScreen.replayEventData = dataCallback.GetByteArray("bEvent").Bytes;
            FightScreen.SetReplayData(FightScreen.replayBuildingData, FightScreen.replayEventData);
        }

        // Marks the replay as a war replay before the screen switch, so FightScreen can tell it
        // apart from other replays.
        FightScreen.isWarReplay = true;

        Director.Instance.SetScreen(2);
    }

    void LoadReplayWarDataError(ISFSObject error)
    {
        isSendingRequest = false;
        LoadingTransition.Instance.FadeIn();
        Debug.Log("LoadReplayWarDataError== " + error.GetInt("errorCode"));

        HUDRoot.Instance.AddFlyText(Vector3.zero, ServerError.ToString(error.GetInt("errorCode")), Color.red, 0, 2.0f);
    }

    /// <summary>
    /// Starts a visit to another player. It is ignored while busy and refused in edit mode. The
    /// target id goes into the static field for LoadPlayerData.
    /// </summary>
    public void EvenVisit(string inputUserId)
    {
        if (!isSendingRequest)
        {
            if (Global.isEditMode)
            {
                HUDRoot.Instance.AddFlyText(Vector3.zero, Localization.instance.Get("PopupEditLayout_Layout_Need_Finished"), Color.red, 2, 1.5f);
                return;
            }

            isSendingRequest = true;
            selectedVisitUserId = inputUserId;
            LoadingTransition.Instance.FadeOut(false, false);

            // From home, the own village is saved and the request sent at once.
            if (!Global.isViewingOther)
            {
                Manager.gameData.Save(true, false);
                LoadPlayerData();
            }
            else
            {
                // When use ViewProfile at rank boards, this task is pending before finishing ReturnHome in FightScreen. we must generate the delay
                Invoke("LoadPlayerData", 0.2f);
            }
        }
    }

    /// <summary>
    /// Sends the request for the target stored in selectedVisitUserId, naming LoadDataCallback and
    /// LoadErrorCallback.
    /// </summary>
    private void LoadPlayerData()
    {
        Debug.Log("Visit --- " + selectedVisitUserId);
        SFSConnector.Self.LoadOtherUserData(selectedVisitUserId, this.gameObject, "LoadDataCallback", "LoadErrorCallback");
    }

    /// <summary>
    /// Error handler for the revenge flow. It releases the busy flag, fades back in and shows the
    /// generic error popup.
    /// </summary>
    public void HandleErrorParseFakeRevenge(int error)
    {
        isSendingRequest = false;
        LoadingTransition.Instance.FadeIn();
        OpenPopupError(Localization.instance.Get("Error_LabelContent"));
    }

    /// <summary>
    /// Revenge reply. War bonus and opponent data go to FightScreen, and entries 2, 3 and 4 of
    /// hInfo are parsed as integers into its loot parameters. A non-numeric entry makes int.Parse
    /// throw.
    /// </summary>
    void EventRevengeCallBack(JSONObject response)
    {
        isSendingRequest = false;
        JSONArray userInfoArray = response.GetObject("HUD").GetArray("hInfo");
        ClanCastle.LoadWarBonus(response.GetObject("warBonus"));
        FightScreen.SetOpponent(response.GetObject("Objects"), response.GetString("opponentId"), response.GetString("opponentName"), response.GetInt("opponentLevel"),
                                response.GetString("opponentClanId"), response.GetString("opponentClanName"), response.GetInt("opponentClanSymbol"), response.GetInt("opponentTrophies"),
                                int.Parse(userInfoArray[2].ToString()), int.Parse(userInfoArray[3].ToString()), int.Parse(userInfoArray[4].ToString()), false, 0, 0, 0, 1, response.GetObject("clanUnits"), response.GetIntArray("battleTrophies"), null, false);
        Director.Instance.SetScreen(2);
    }
    /// <summary>
    /// Visit reply. It stops the repeated save, loads the other player's data as the current game
    /// data and switches screens after the fade-out.
    /// </summary>
    void LoadDataCallback(JSONObject gameData)
    {
        if (Manager.gameData != null)
        {
            Manager.gameData.StopRepeatSave();
        }

        isSendingRequest = false;
        UIPopup.Instance.CloseAllNoAnimation();
        Global.isViewingOther = true;
        Manager.gameData.LoadPlayerData(gameData);
        StartCoroutine(GotoOtherScreen());
    }
    
    /// <summary>
    /// Waits for the fade-out, then switches screen. isScout is passed on to the screen change.
    /// </summary>
    IEnumerator GotoOtherScreen(bool isScout = false)
    {
        while (LoadingTransition.Instance.IsAnimatingFadeout)
        {
            yield return null;
        }

        Director.Instance.SetScreen(3, isScout);
    }

    /// <summary>
    /// Error 49 opens the update popup as NOT_UPDATE_GAME and error 50 as UPDATE_GAME. Any other
    /// code is shown as a red message.
    /// </summary>
    void LoadErrorCallback(int error)
    {
        isSendingRequest = false;
        LoadingTransition.Instance.FadeIn();
        switch (error)
        {
            case 49:
                uiPopup.SetContent(UIPopup.PopupType.UPDATE_GAME, null, UIPopupUpdateGame.Type.NOT_UPDATE_GAME);
                break;
            case 50:
                uiPopup.SetContent(UIPopup.PopupType.UPDATE_GAME, null, UIPopupUpdateGame.Type.UPDATE_GAME);
                break;
            default:
                HUDRoot.Instance.AddFlyText(Vector3.zero, ServerError.ToString(error), Color.red, 0, 2.0f);
                break;
        }
    }

    /// <summary>
    /// After the server creates a clan, the gold cost is deducted locally and the clan id stored.
    /// The player logs into the clan chat, the castle buttons and clan popup (on the my-clan tab)
    /// are refreshed, and the war button re-evaluated before the village is saved.
    /// </summary>
    public void CreateClanSucceeded(JSONObject clanJson)
    {
        HUDUser.Instance.DeductResource(HUDUser.UseResource.GOLD, GameConstants.CREATE_CLAN_COST);
		AccountManager.SetClanInfo(clanJson.GetString("clanId"), 0, true);
        AccountManager.Self.LoginClan();
        ObjectManager.Instance.clanCastle.SetButtonsInfo();

        if (UIPopup.Instance != null)
        {
            // An open clan popup is closed without animation before the my-clan tab opens, so two
            // clan popups never stack.
            if (UIPopup.Instance.popupClan != null && UIPopup.Instance.popupClan.gameObject.activeSelf)
            {
                UIPopup.Instance.popupClan.CloseNoAnimation();
            }

            UIPopup.Instance.SetContent(UIPopup.PopupType.CLAN, null, false, UIClan.TabType.CLAN_CASTLE_MY_CLAN);
        }

        UIClanChat.Instance.ShowClanInfoOnChat();

        HUDRoot.Instance.AddFlyText(Vector3.zero, Localization.instance.Get("FlyText_CreateClanSucceeded"), Color.white, 2, 1.5f);
        isSendingRequest = false;
        FindAndHandleClanWarButton();
        Manager.gameData.Save(true, false);
    }

    public void CreateClanFailed(int error)
    {
        HUDRoot.Instance.AddFlyText(Vector3.zero, ServerError.ToString(error), Color.red, 0, 2.0f);
        isSendingRequest = false;
    }

    /// <summary>
    /// Coroutine run after a join reply. Join policy 1 or 2 only closes the popups and shows error
    /// 40; the membership is not stored. Policy 0 closes the host popup, waits for its connecting
    /// timer, stores the clan, refreshes the buttons and chat, saves, and writes a join log.
    /// </summary>
    public IEnumerator JoinClanSucceeded(ISFSObject joinData)
    {
        string clanId = joinData.GetUtfString("clanId");
        int clanPolicy = joinData.GetInt("joinPolicy");
        ClanCastle.JoinClanSuccessed(clanId);

        if (clanPolicy == 1 || clanPolicy == 2)
        {
            if (UIPopup.Instance.popupConnectingServer != null && UIPopup.Instance.popupConnectingServer.gameObject.active)
            {
                UIPopup.Instance.popupConnectingServer.ClosePopup();
            }

            if (UILeaderboard.Instance != null && UILeaderboard.Instance.gameObject.activeSelf)
            {
                UILeaderboard.Instance.ClosePopup();
            }
            else if (UIClan.Instance != null && UIClan.Instance.gameObject.activeSelf)
            {
                UIClan.Instance.ClosePopup();
            }
            else if (UIViewProfile.Instance != null)
            {
                UIViewProfile.Instance.ClosePopup();
            }

            HUDRoot.Instance.AddFlyText(Vector3.zero, ServerError.ToString(40), Color.red, 0, 2.0f);

            yield break;
        }

        if (UIClan.Instance != null && UIClan.Instance.gameObject.activeSelf)
        {
            UIClan.Instance.ClosePopup();

            // Waits in 0.2 s steps until the host's connect timer is cleared or 1.7 s have passed
            // since it started. For example, a timer started 1.0 s earlier ends the wait after
            // about four steps. The timer is cleared afterwards.
            while (UIClan.Instance.ccViewClanContent.startTimeConnect != null)
            {
                DateTime currentServerTime = SFSConnector.GetCurrentServerTime();
                TimeSpan dur = currentServerTime.Subtract(UIClan.Instance.ccViewClanContent.startTimeConnect.Value);

                if (dur.TotalSeconds >= 1.7)
                {
                    break;
                }

                yield return new WaitForSeconds(0.2f);
            }
            UIClan.Instance.ccViewClanContent.startTimeConnect = null;
        }
        else if (UILeaderboard.Instance != null && UILeaderboard.Instance.gameObject.activeSelf)
        {
            UILeaderboard.Instance.ClosePopup();

            while (UILeaderboard.Instance.viewClanContent.startTimeConnect != null)
            {
                DateTime currentServerTime = SFSConnector.GetCurrentServerTime();
                TimeSpan dur = currentServerTime.Subtract(UILeaderboard.Instance.viewClanContent.startTimeConnect.Value);

                if (dur.TotalSeconds >= 1.7)
                {
                    break;
                }

                yield return new WaitForSeconds(0.2f);
            }
            UILeaderboard.Instance.viewClanContent.startTimeConnect = null;
        }
        else if (UIViewProfile.Instance != null)
        {
            UIViewProfile.Instance.ClosePopup();

            while (UIViewProfile.Instance.viewClanContent.startTimeConnect != null)
            {
                DateTime currentServerTime = SFSConnector.GetCurrentServerTime();
                TimeSpan dur = currentServerTime.Subtract(UIViewProfile.Instance.viewClanContent.startTimeConnect.Value);

                if (dur.TotalSeconds >= 1.7)
                {
                    break;
                }

                yield return new WaitForSeconds(0.2f);
            }
            UIViewProfile.Instance.viewClanContent.startTimeConnect = null;
        }

        // This is the only place that stores the joined clan's id, name and symbol; the other
        // policies returned earlier.
        if (clanPolicy == 0)
        {
            AccountManager.SetClanInfo(clanId, 2, true);
            AccountManager.clanName = joinData.GetUtfString("clanName");
            AccountManager.clanSymbol = joinData.GetInt("clanSymbol");
        }

        ObjectManager.Instance.clanCastle.SetButtonsInfo();

        if (UIPopup.Instance.popupConnectingServer != null && UIPopup.Instance.popupConnectingServer.gameObject.active)
        {
            UIPopup.Instance.popupConnectingServer.ClosePopup();
        }

        if (clanPolicy == 0)
        {
            // The joined message appears 0.4 s later and the war button is re-evaluated for the
            // new membership.
            yield return new WaitForSeconds(0.4f);
            HUDRoot.Instance.AddFlyText(Vector3.zero, StringProcessor.GetProcessString("FlyText_InClan", new string[] { "clanName" }, new string[] { AccountManager.clanName }), Color.red, 1.5f, 2.0f);
            FindAndHandleClanWarButton();
        }

        UIClanChat.Instance.ShowClanInfoOnChat();
        Manager.gameData.Save(true, false);

        // The join log is written inside try/catch, so a logging failure does not stop the join
        // flow.
        try
        {
            JSONObject logInfo = new JSONObject();
            logInfo.Add("command", "Join");
            logInfo.Add("clanId", AccountManager.clanId);
            logInfo.Add("policy", AccountManager.clanType);
            logInfo.Add("clanName", AccountManager.clanName);
            logInfo.Add("targetUser", AccountManager.userId);
            Singleton<LogManager>.Instance.WriteLog(13, SFSConnector.GetCurrentServerTime(), logInfo.ToString(), logInfo, null);
        }
        catch (ArgumentNullException ex)
        {
            Debug.LogError("CheckOnlineTime ArgumentNullException " + ex.ToString());
        }
        catch (Exception ex)
        {
            Debug.LogError("CheckOnlineTime ArgumentNullException " + ex.ToString());
        }
    }

    /// <summary>
    /// The error goes to the join view of the open clan popup, else the open leaderboard, else the
    /// profile view.
    /// </summary>
    public void JoinClanFailed(int error)
    {
        if (UIClan.Instance != null && UIClan.Instance.gameObject.active)
        {
            UIClan.Instance.ccViewClanContent.JoinClanFailed(error);
        }
        else if (UILeaderboard.Instance != null && UILeaderboard.Instance.gameObject.active)
        {
            UILeaderboard.Instance.viewClanContent.JoinClanFailed(error);
        }
        else
        {
            UIViewProfile.Instance.viewClanContent.JoinClanFailed(error);
        }
    }

    /// <summary>
    /// Wraps the id and caller object into the array that OpenViewProfile routes.
    /// </summary>
    public void EvenViewProfile(string inputUserId, GameObject inputGameObject)
    {
        OpenViewProfile(new object[] { inputUserId, inputGameObject });
    }

    /// <summary>
    /// Profile data goes to the first matching view in order: leaderboard, clan, UIPopup's profile,
    /// tribe war. The tribe-war view is reached only when UIPopup has no profile view.
    /// </summary>
    void LoadDataViewProfileCallback(ISFSObject data)
    {
        if (UILeaderboard.Instance != null && UILeaderboard.Instance.gameObject.active)
        {
            UILeaderboard.Instance.viewProfile.SetContent(data);
        }
        else if (UIClan.Instance != null && UIClan.Instance.gameObject.active)
        {
            UIClan.Instance.ccViewProfile.SetContent(data);
        }
        else if (UIPopup.Instance.uiViewProfile != null)
        {
            UIPopup.Instance.uiViewProfile.SetContent(data);
        }
        else if (UITribeWar.Instance != null && UITribeWar.Instance.gameObject.active)
        {
            UITribeWar.Instance.viewProfile.SetContent(data);
        }
    }

	void LoadDataViewProfileErrorCallback(int errorCode)
	{
		Utils.Log("LoadDataViewProfileErrorCallback: " + errorCode);
	}

    /// <summary>
    /// Releases the shop and popup managers in own-village mode and only the popup manager in visit
    /// mode. hasDarkWater is reset for the next screen.
    /// </summary>
    public void Destroy()
    {
        hasDarkWater = false;
        if (!isViewingOtherPlayer)
        {
            if (uiShop != null)
            {
                uiShop.Destroy();
            }
            if (uiPopup != null)
            {
                uiPopup.Destroy();
            }
        }
        else
        {
            if( uiPopup != null)
            {
                uiPopup.Destroy();
            }
        }
    }

	/// <summary>
	/// Holds the campaign id across the save, because the save callback takes no parameters.
	/// </summary>
	private int crtLoadingCampaign;
    /// <summary>
    /// Fades out, stops the repeated save and saves the village. Success runs LoadCampaignCallback
    /// and failure runs HandleErrorParse, both named as strings.
    /// </summary>
    public void LoadCampaign(int campaignType)
    {
		crtLoadingCampaign = campaignType;

		LoadingTransition.Instance.FadeOut (false, false);
		Manager.gameData.StopRepeatSave();
		Manager.gameData.SaveWithCallback(this.gameObject, "LoadCampaignCallback",
		                               "HandleErrorParse", true);
    }

	/// <summary>
	/// Marks an opponent as loading, so the online-time check pauses. If the campaign map is
	/// missing it fades back in and stops. Otherwise it hands the campaign to FightScreen and
	/// starts the screen change.
	/// </summary>
	void LoadCampaignCallback()
	{
        Global.loadingOpponent = true;

		CampaignData campaignData = CampaignManager.Get(crtLoadingCampaign);
        
		JSONObject campaignMap = CampaignReference.GetMap(crtLoadingCampaign);
        if (campaignMap == null)
        {
            LoadingTransition.Instance.FadeIn();
            return;
        }

        AudioManager.Instance.StopAllMusic();

        Global.isMovingToFightScreen = true;


        AudioManager.Instance.StopAllMusic();
		// The title key is "Campaign_Title" followed by the type, so type 3 reads
		// "Campaign_Title3". The lootable amounts are passed twice, once for each loot parameter
		// group.
		FightScreen.SetOpponent(campaignMap, null, Localization.instance.Get("Campaign_Title" + campaignData.type), 1, 
                                string.Empty, null, 0, 0, campaignData.lootableGold, 
                                campaignData.lootableWater, campaignData.lootableDarkWater, true,
                                campaignData.lootableGold, campaignData.lootableWater, campaignData.lootableDarkWater, 
                                campaignData.type, null, null, null, false);
		StartCoroutine(ChangeToFightScreen());
        
        // Campaign ids 1, 2, 11 and 20 each set their own tutorial flags. Any other id clears both
        // the colonial-fort and revenge attack flags.
        if (crtLoadingCampaign == 1)
        {
            ChapterManager.IsLevel01Played = true;
            ChapterManager.IsAttackColonialFort = false;
            ChapterManager.IsAttackRevenge = false;
        }
        else if (crtLoadingCampaign == 2)
        {
            ChapterManager.IsLevel02Played = true;
            ChapterManager.IsAttackColonialFort = false;
            ChapterManager.IsAttackRevenge = false;
        }
		else if (crtLoadingCampaign == 11)
        {
            ChapterManager.IsAttackColonialFort = true;
            ChapterManager.IsAttackRevenge = false;
            ChapterManager.IsColonialFortLose = true;
        }
		else if (crtLoadingCampaign == 20)
        {
            ChapterManager.IsDialogue06Completed = true;
            ChapterManager.IsAttackColonialFort = false;
            ChapterManager.IsAttackRevenge = true;
            ChapterManager.IsRevengeLose = true;
        }
        else
        {
            ChapterManager.IsAttackColonialFort = false;
            ChapterManager.IsAttackRevenge = false;
        }
        // The fight screen is told whether the tutorial is running at the time of loading.
        FightScreen.inTutorial = ChapterManager.IsRunning;
	}

	/// <summary>
	/// Polls once per frame while the fade-out runs, then switches screen.
	/// </summary>
	IEnumerator ChangeToFightScreen()
	{
        while (LoadingTransition.Instance.IsAnimatingFadeout)
        {
            yield return null;
        }

		Director.Instance.SetScreen (2);
	}
	
	/// <summary>
	/// A Google Play connection event is handled as a successful authentication.
	/// </summary>
	void OnGooglePlayConnected()
	{
        Debug.Log("~~~~~~~~~~~~~~ UIManage : On Google Play Connected, log in to Google Play");
        ProcessGameCenterAuthentication(true);
	}
	
	/// <summary>
	/// Subscribing here and removing in OnDisable keeps a single handler attached while the object
	/// is enabled.
	/// </summary>
	void OnEnable()
	{
		GooglePlayConnection.ActionPlayerConnected += OnGooglePlayConnected;
	}
	
	void OnDisable()
	{
		GooglePlayConnection.ActionPlayerConnected -= OnGooglePlayConnected;
	}
}

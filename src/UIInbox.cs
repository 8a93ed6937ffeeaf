/*
 * Runs an inbox popup with three tabs: mail, attack log and defense log, each loaded from the
 * server through SFSConnector with callback method names passed as strings. Init wires the buttons
 * by giving each a target object and a function name, so tab clicks, tip-box actions and closing
 * arrive as named messages. Battle logs sit in static lists with loaded flags, so they outlive the
 * destroyed popup and are fetched once until ResetStatic clears them; ChangeTab either requests
 * them or reuses them. Revenge and replay actions check isSendingRequest, load opponent or replay
 * data, fill FightScreen statics and then switch to the fight screen.
 */
using System.Collections;
using System.Collections.Generic;
using Boomlagoon.JSON;
using UnityEngine;
using Sfs2X.Entities.Data;


public class UIInbox : Popup
{
    private double t;

	public GameObject inboxPopup;
	public static JSONObject battleLog;
	/// <summary>
	/// Shared by every instance; the load callbacks append to these and only ResetStatic empties
	/// them, so they persist after the popup is destroyed.
	/// </summary>
	public static List<JSONObject> attackJSONArray = new List<JSONObject>();
	public static List<JSONObject> defenseJSONArray = new List<JSONObject>();
    /// <summary>
    /// Set by the load callbacks and reset by the load error handlers, so ChangeTab sends a request
    /// only when no load has succeeded since the last ResetStatic.
    /// </summary>
    public static bool loadedAttackLog = false;
    public static bool loadedDefenseLog = false;
	private UIMailInbox ccUIMail;
    private UIButtonMessage btn;
	private UIDraggableCamera draggableCamera;
    private DraggableCameraExtend draggableCameraExtend;
    private UIGrid attackTable;
    private Transform battleItem;
    private UIButtonMessage tabDefenseLog, tabInbox;
    private string opponentId;
    private GameObject battleLogContent;
    public UIButtonMessage btnInvite;
    /// <summary>
    /// ShowTipbox compares currentIndex with lastClickedIndex so that a second click on the same
    /// row hides the tip box instead of reopening it.
    /// </summary>
    public int currentIndex = -1;
    public int lastClickedIndex = -1;

    private JSONObject datas;

    private float textLength;
    public Transform tipBox;
    public Transform cameraTipBox;
    public UILabel usernameTipBox;
    public UIAnchor backgroundAnchor;
    public UIStretch backgroundStretch;
    private GameObject battleLogBgContent, noNewMessageObject;

    public enum TabType
    {
        INBOX_DEFENSE_LOG = 0, 
        INBOX_ATTACK_LOG = 1, 
        INBOX_INBOX = 2,
        NULL = 3
    }

    public enum NoticeType
    {
        DEFENSE = 0,
        INBOX = 1,
        CLAN = 2,
        NEWS = 3,
        CLANWAR = 4,
    }
    /// <summary>
    /// Starts as NULL so the first ChangeTab call never matches the current tab and always loads
    /// content.
    /// </summary>
    public TabType currentTab = TabType.NULL;

    public string currentUserId = string.Empty;
	public string currentClanId = string.Empty;
	
	public static UIInbox Instance
	{
		get;
		private set;
	}
    private const int MAX_UNITS = 11;

    public int currentMatchIndex = -1;
    private JSONObject currentMatchInfo;

    private JSONObject currentRevengeInfo;

    private UIButtonMessage btnShowTipbox;

	public int defenseLogCount = 0;

    private BattleItemScript battleItemScript;

    private UILocalize noNewMessageTitle, noNewMessageContent;

    /// <summary>
    /// While true, CloseAll, ReplayBattle and the revenge entry points do nothing; the replay and
    /// revenge callbacks and the error handlers clear it.
    /// </summary>
    public bool isSendingRequest = false;
    /// <summary>
    /// Set by ShowLoading and cleared by HideLoading; ChangeTab refuses to switch while it is true,
    /// so one tab's request finishes before another starts.
    /// </summary>
    private bool isLoadingData = false;

    /// <summary>
    /// Zero means no revenge request has been sent yet; otherwise it holds
    /// Time.realtimeSinceStartup at the last send and drives the throttle in CanSendRevengeRequest.
    /// </summary>
    private float lastSendRevengeTime = 0;

    /// <summary>
    /// Must run before Open, because Open, ChangeTab and the populate methods use the transforms
    /// and components found here. It also publishes this object as Instance.
    /// </summary>
    public override void Init()
	{
		Instance = this;
		inboxPopup = gameObject;
		thisTransform = transform;

        topMiddle = thisTransform.Find("BackgroundTop/TopMiddle").GetComponent<UITexture>();
     

        topMiddle.mainTexture = AtlasManager.Instance.topMiddle;
        thisTransform.Find("InboxContent/Camera").GetComponent<UIViewport>().sourceCamera = UIManager.Instance.gameScreenCamera;
		draggableCamera = thisTransform.Find("BattleLogContent/Camera").GetComponent<UIDraggableCamera>();
        draggableCamera.gameObject.GetComponent<UIViewport>().sourceCamera = UIManager.Instance.gameScreenCamera;
        draggableCameraExtend = thisTransform.Find("BattleLogContent").GetComponent<DraggableCameraExtend>();

        cameraTipBox = thisTransform.Find("TipBoxPanel/CameraTipBox");
        cameraTipBox.GetComponent<UIViewport>().sourceCamera = UIManager.Instance.gameScreenCamera;

        battleLogContent = thisTransform.Find("BattleLogContent").gameObject;
        battleLogBgContent = thisTransform.Find("BattleLogContent/BgPanel").gameObject;
        noNewMessageObject = thisTransform.Find ("BattleLogContent/NoNewMessage").gameObject;

        battleLogBgContent.SetActive(false);
        // The draggable camera sends OnDragReleased to this object, which hides the tip box
        // whenever a drag has started.
        draggableCamera.eventHandler = gameObject;
        draggableCamera.eventName = "OnDragReleased";

        noNewMessageObject.SetActive(false);
		
		btn	= thisTransform.Find("BtnClose").GetComponent<UIButtonMessage>();
		btn.target = gameObject;
		btn.functionName = "CloseAll";
		
		// The attack log and the defense log share this one grid and the draggable camera; each
		// populate call rebuilds it from its own static list.
		attackTable = ((GameObject) thisTransform.Find("BattleLogContent/DragContent").gameObject).GetComponent<UIGrid>();

		ccUIMail = thisTransform.Find("InboxContent").gameObject.GetComponent<UIMailInbox>();
        ccUIMail.Init();
        NGUITools.SetActive(ccUIMail.gameObject, false);

		#region TAB
		// Each tab button carries its TabType in inputParams[0]. ChangeTab reads that value to
		// choose content and to compare with currentTab.
		btn	= thisTransform.Find("TabBattleLog").gameObject.GetComponent<UIButtonMessage>();
		btn.target = gameObject;
		btn.inputParams = new object[] {
			TabType.INBOX_ATTACK_LOG
		};
		btn.functionName = "ChangeTab";
		
        tabInbox = thisTransform.Find("TabInbox").gameObject.GetComponent<UIButtonMessage>();
        tabInbox.target = gameObject;
		tabInbox.inputParams = new object[] {
			TabType.INBOX_INBOX
		};
		tabInbox.functionName = "ChangeTab";

		tabDefenseLog = thisTransform.Find("TabDefenseLog").gameObject.GetComponent<UIButtonMessage>();
		tabDefenseLog.target = gameObject;
		tabDefenseLog.inputParams = new object[] {
			TabType.INBOX_DEFENSE_LOG
		};
		tabDefenseLog.functionName = "ChangeTab";
		#endregion

        // tipbox
        tipBox = thisTransform.Find("TipBoxPanel/Tipbox");
        usernameTipBox = tipBox.Find("UsernameLabel").GetComponent<UILabel>();
        btn = tipBox.Find("Table/00_BtnViewProfile").GetComponent<UIButtonMessage>();
        btn.target = gameObject;
        btn.functionName = "EventViewProfile";

        btn = tipBox.Find("Table/01_BtnVisit").GetComponent<UIButtonMessage>();
        btn.target = gameObject;
        btn.functionName = "EventVisit";

        btn = tipBox.Find("Table/02_BtnViewClan").GetComponent<UIButtonMessage>();
        btn.target = gameObject;
        btn.functionName = "EventViewClan";

        btnInvite = tipBox.Find("Table/03_BtnInvite").GetComponent<UIButtonMessage>();
        btnInvite.target = gameObject;
        btnInvite.functionName = "EventInvite";

        backgroundAnchor = tipBox.Find("Background").GetComponent<UIAnchor>();
        backgroundStretch = tipBox.Find("Background").GetComponent<UIStretch>();
        // The UHD padding is exactly double the standard one (-46/-110 against -23/-55), so the
        // tip-box background keeps the same proportion at the higher resolution.
        if (Global.isUHD)
        {
            backgroundStretch.borderPadding = new Vector2(-46f, -110f);
        }
        else
        {
            backgroundStretch.borderPadding = new Vector2(-23f, -55f);
        }
        btn = thisTransform.Find("Background").GetComponent<UIButtonMessage>();
        btn.target = gameObject;
        btn.functionName = "HideTopbox";

        noNewMessageTitle = thisTransform.Find("BattleLogContent/NoNewMessage/Title").gameObject.GetComponent<UILocalize>();
        noNewMessageContent = thisTransform.Find("BattleLogContent/NoNewMessage/Content").gameObject.GetComponent<UILocalize>();

        currentTab = TabType.NULL;
    }

    public int defenseCount()
    {
        if (defenseJSONArray == null)
            return 0;
        return defenseJSONArray.Count;
    }

    public void HideTopbox()
    {
        NGUITools.SetActive(tipBox.gameObject, false);
    }

    /// <summary>
    /// Ignored while a revenge or replay request is pending, so the popup cannot close partway
    /// through that sequence.
    /// </summary>
    public void CloseAll()
    {
        if (!isSendingRequest)
        {
            HideLoading();
            UIPopup.Instance.CloseAll();
        }
    }

    /// <summary>
    /// Destroys the popup and drops UIPopup's reference to it; the static log lists and loaded
    /// flags are left untouched for the next open.
    /// </summary>
    public override void HandleClosePopupCallback()
    {
        UIPopup.Instance.EnableDimFunction();
        base.HandleClosePopupCallback();
		
        Destroy(gameObject);
		UIPopup.Instance.uiInbox = null;	
    }

	/// <summary>
	/// Hides all content first, and ChangeTab then shows exactly one section. The inbox tab opens
	/// when the highest-priority mail notice is INBOX; any other value opens the defense log.
	/// </summary>
	public override void Open ()
	{
		base.Open ();

        FightScreen.revengeMatchIndex = -1;

        NGUITools.SetActive(tipBox.gameObject, false);
        
        NGUITools.SetActive(ccUIMail.gameObject, false);
        battleLogContent.SetActive(false);
		
		if (UIManager.Instance.GetHighPriorityMailTab() == UIInbox.NoticeType.INBOX)
			ChangeTab(tabInbox);
		else
			ChangeTab(tabDefenseLog);
	}

    private void LoadInboxError(int error)
    {
        HideLoading();
        HUDRoot.Instance.AddFlyText(Vector3.zero, ServerError.ToString(error), Color.red, 0f, 2f);
    }

    public void ShowLoading()
    {
        isLoadingData = true;
        UIManager.Instance.ShowLoadingIndicator();
    }

    public void HideLoading()
    {
        isLoadingData = false;
        UIManager.Instance.HideLoadingIndicator();
    }

    /// <summary>
    /// Rebuilds the mail table from the "inboxMessages" object and marks INBOX notices. It then
    /// clears the loading state so tabs can switch again.
    /// </summary>
    public void LoadInboxCallback(JSONObject inboxData)
    {
        ccUIMail.ClearTable();
        ccUIMail.ReceiveData(inboxData.GetObject("inboxMessages"));
        ccUIMail.PopulateData();
        ccUIMail.Open();
        UIManager.Instance.MarkNotices(NoticeType.INBOX);

        HideLoading();
    }

    /// <summary>
    /// Walks the server array from its last element to its first, so the static list receives the
    /// entries in reverse order. For example, a server array [a, b, c] is appended as c, b, a.
    /// </summary>
    public void LoadAttackLogCallback(JSONObject inboxData)
    {
        loadedAttackLog = true;
        // This local shadows the static list of the same name, which is why the loop reaches the
        // static list through the UIInbox prefix.
        var attackJSONArray = inboxData.GetArray("attack");
		for (int i = attackJSONArray.Length - 1; i >= 0; i--)
		{
			UIInbox.attackJSONArray.Add(attackJSONArray[i].Obj);
		}
        PopulateAttackLog();
        HideLoading();
    }

    public void LoadDefenseLogCallback(JSONObject inboxData)
    {
        loadedDefenseLog = true;
        var defenseJSONArray = inboxData.GetArray("defense");
        for (int i = defenseJSONArray.Length - 1; i >= 0; i--)
        {
            UIInbox.defenseJSONArray.Add(defenseJSONArray[i].Obj);
        }
        PopulateDefenseLog();
        HideLoading();
    }

    public static void ResetStatic()
    {
        loadedAttackLog = false;
        loadedDefenseLog = false;
        attackJSONArray.Clear();
        defenseJSONArray.Clear();
    }

    /// <summary>
    /// With entries present, it shows the grid and hands the count and list to
    /// DraggableCameraExtend. With no entries, it hides the grid and fills the empty-state panel
    /// with the attack-log localization keys.
    /// </summary>
    private void PopulateAttackLog()
    {
        if (attackJSONArray.Count > 0)
        {
            battleLogBgContent.SetActive(true);
            attackTable.gameObject.SetActive(true);
            noNewMessageObject.SetActive(false);
            draggableCamera.Reset();
            draggableCameraExtend.Init(attackJSONArray.Count, attackJSONArray, this.gameObject);
        }
        else
        {
            attackTable.gameObject.SetActive(false);
            battleLogBgContent.SetActive(false);

            noNewMessageTitle.SetText("PopupInbox_NoNewAttackLogTitle");
            noNewMessageContent.SetText("PopupInbox_NoNewAttackLogContent");

            noNewMessageObject.SetActive(true);
        }
    }

    private void PopulateDefenseLog()
    {
        HideLoading();
        if (defenseJSONArray.Count > 0)
		{
			// Only updated when there are entries, so an empty load leaves the previous count in
			// place.
			defenseLogCount = defenseJSONArray.Count;
            battleLogBgContent.SetActive(true);
            attackTable.gameObject.SetActive(true);
            noNewMessageObject.SetActive(false);
            draggableCamera.Reset();            
            draggableCameraExtend.Init(defenseJSONArray.Count, defenseJSONArray, this.gameObject);
            // DEFENSE notices are marked only when at least one entry is shown.
            UIManager.Instance.MarkNotices(NoticeType.DEFENSE);
        }
        else
		{
            battleLogBgContent.SetActive(false);
            attackTable.gameObject.SetActive(false);

            noNewMessageTitle.SetText("PopupInbox_NoNewDefenseLogTitle");
            noNewMessageContent.SetText("PopupInbox_NoNewDefenseLogContent");

            noNewMessageObject.SetActive(true);
		}
    }

    /// <summary>
    /// Clears the loaded flag so that the next visit to the tab sends the request again.
    /// </summary>
    private void LoadAttackLogError(int error)
    {
        loadedAttackLog = false;
        HideLoading();

        HUDRoot.Instance.AddFlyText(Vector3.zero, ServerError.ToString(error), Color.red, 0f, 2f);
    }

    private void LoadDefenseLogError(int error)
    {
        loadedDefenseLog = false;
        HideLoading();

        HUDRoot.Instance.AddFlyText(Vector3.zero, ServerError.ToString(error), Color.red, 0f, 2f);
    }

	/// <summary>
	/// Hides the tip box even when the switch is blocked. Styling runs before the same-tab check,
	/// so a click on the active tab restyles the buttons but reloads nothing. Every other child
	/// button whose name contains "Tab" gets the inactive sprite and an outline-and-shadow label.
	/// </summary>
	private void ChangeTab(UIButtonMessage button)
	{
        NGUITools.SetActive(tipBox.gameObject, false);

        // Returns before any restyling, so during a load the tab look stays on the tab that is
        // loading.
        if (isLoadingData)
        {
            return;
        }

        button.gameObject.transform.Find("Background").gameObject.GetComponent<UISprite>().spriteName = "MainPanel_Tab_Active";
        var l = button.gameObject.transform.Find("Label").gameObject.GetComponent<UILabel>();
        l.color = Color.white;
        l.effectStyle = UILabel.Effect.None;
		UIButtonMessage[] btns = thisTransform.GetComponentsInChildren<UIButtonMessage>();
        foreach (UIButtonMessage item in btns)
        {
            if (item.name != button.gameObject.name && item.name.Contains("Tab"))
            {
				item.transform.Find("Background").gameObject.GetComponent<UISprite>().spriteName = "MainPanel_Tab_Inactive";
                l = item.transform.Find("Label").gameObject.GetComponent<UILabel>();
                l.color = Color.white;
                l.effectStyle = UILabel.Effect.OutlineAndShadow;
            }
        }

        if ((TabType)button.inputParams[0] == currentTab)
		{
			return;
		}

        switch ((TabType)button.inputParams[0])
		{
			case TabType.INBOX_INBOX:
				currentTab = TabType.INBOX_INBOX;
				ccUIMail.ClearTable();
                NGUITools.SetActive(ccUIMail.gameObject, true);
                NGUITools.SetActive(battleLogContent, false);
                ShowLoading();
				// Unlike the two logs, the mail inbox is requested again every time its tab is
				// entered.
				SFSConnector.Self.LoadInbox(gameObject, "LoadInboxCallback", "LoadInboxError");
				break;
			case TabType.INBOX_ATTACK_LOG:
				currentTab = TabType.INBOX_ATTACK_LOG;
                ccUIMail.gameObject.SetActive(false);
                battleLogContent.SetActive(true);
                if (!loadedAttackLog)
				{
                    // Clears the shared grid before the request, so rows from the other log do not
                    // show while the new one loads.
                    attackTable.ClearChildren();
                    noNewMessageObject.SetActive(false);
					ShowLoading();
					SFSConnector.Self.LoadBattleLog(true, gameObject, "LoadAttackLogCallback", "LoadAttackLogError");
				}
				else
				{
					PopulateAttackLog();
				}
				break;
			case TabType.INBOX_DEFENSE_LOG:
                currentTab = TabType.INBOX_DEFENSE_LOG;
                ccUIMail.gameObject.SetActive(false);
                battleLogContent.SetActive(true);
                if (!loadedDefenseLog)
				{
                    attackTable.ClearChildren();
					ShowLoading();
					SFSConnector.Self.LoadBattleLog(false, gameObject, "LoadDefenseLogCallback", "LoadDefenseLogError");
				}
				else
				{
					PopulateDefenseLog();
				}
			break;
		}
	}

    /// <summary>
    /// inputParams[0] holds the opponent id and inputParams[1] the match index. When a shield
    /// active time exists, it opens the revenge popup and sends no request; any revenge popup
    /// already open is first closed without animation. Otherwise it sends the opponent-data request
    /// and starts the throttle timer.
    /// </summary>
    void EventRevenge(UIButtonMessage button)
    {
        if (isSendingRequest || !CanSendRevengeRequest())
        {
            return;
        }

        if (!UnitTrainingManager.HasUnit())
        {
            HUDRoot.Instance.AddFlyText(Vector3.zero, Localization.instance.Get("FlyText_NeedMoreTroop"), Color.red, 0f, 2f);
            return;
        }
        
        currentMatchIndex = (int)button.inputParams[1];
        opponentId = button.inputParams[0].ToString();

        if (HUDUser.Instance.GetShieldActiveTime() != null)
        {
            var uiPopupRevenge = UIPopup.Instance.GetOpeningPopup(UIPopup.PopupType.REVENGE) as UIPopupRevenge;
            if (uiPopupRevenge == null)
            {
                UIPopup.Instance.SetContent(UIPopup.PopupType.REVENGE, null, new object[] { opponentId });
            }
            else
            {
               uiPopupRevenge.CloseNoAnimation(false, true);
               UIPopup.Instance.SetContent(UIPopup.PopupType.REVENGE, null, new object[] { opponentId });
            }
        }
        else
        {
            isSendingRequest = true;
            lastSendRevengeTime = Time.realtimeSinceStartup;
            SFSConnector.Self.LoadRevengeOpponentData(opponentId, gameObject, "EventRevengeCallBack", "HandleRavengeErrorParse");
        }
    }

    /// <summary>
    /// For example, if the interval were 5 seconds and the last send happened at 100s, a request at
    /// 103s is refused and one at 105s is allowed.
    /// </summary>
    private bool CanSendRevengeRequest()
    {
        return lastSendRevengeTime == 0 || (Time.realtimeSinceStartup - lastSendRevengeTime >= GameConstants.SEND_REVENGE_REQUEST_INTERVAL);
    }

    /// <summary>
    /// Applies the same pending and throttle checks as EventRevenge, but skips the unit and shield
    /// checks and leaves currentMatchIndex at its previous value.
    /// </summary>
    public void LoadUserForRevenge(string aOpponentId)
    {
        if (isSendingRequest || !CanSendRevengeRequest())
        {
            return;
        }

        isSendingRequest = true;
        lastSendRevengeTime = Time.realtimeSinceStartup;
        SFSConnector.Self.LoadRevengeOpponentData(aOpponentId, gameObject, "EventRevengeCallBack", "HandleRavengeErrorParse");
    }

    /// <summary>
    /// First step of a chain: the response is stored, the shield is disabled and the game is saved.
    /// A successful save calls DoRevenge; a failed one goes to HandleRavengeErrorParse, which
    /// clears isSendingRequest.
    /// </summary>
    void EventRevengeCallBack(JSONObject response)
    {
        currentRevengeInfo = response;
        DisableShieldAndSaveWhenRevenge();
    }

    public void DisableShieldAndSaveWhenRevenge()
    {
        UIShopShield.DisableShield();
        Manager.gameData.SaveWithCallback(gameObject, "DoRevenge", "HandleRavengeErrorParse", false);
    }

	/// <summary>
	/// Clears the pending flag and starts the fade-out; MoveToFightScreen then builds the fight
	/// from currentRevengeInfo.
	/// </summary>
	public void DoRevenge()
    {
        isSendingRequest = false;
        LoadingTransition.Instance.FadeOut(false, false);
        StartCoroutine(MoveToFightScreen());
    }

    /// <summary>
    /// Waits half a second while the fade-out runs, sets the revenge flags, passes the stored
    /// response fields and three entries of the HUD "hInfo" array (indices 2 to 4) to
    /// FightScreen.SetOpponent, and then closes every popup.
    /// </summary>
    private IEnumerator MoveToFightScreen()
    {
        yield return new WaitForSeconds(0.5f);
        FightScreen.revengeMatchIndex = currentMatchIndex;
        FightScreen.isRevenge = true;

        JSONArray hud = currentRevengeInfo.GetObject("HUD").GetArray("hInfo");

        FightScreen.SetOpponent(currentRevengeInfo.GetObject("Objects"),
                                currentRevengeInfo.GetString("opponentId"),
                               	currentRevengeInfo.GetString("opponentName"), 
                                currentRevengeInfo.GetInt("opponentLevel"),
                                currentRevengeInfo.GetString("opponentClanId"),
                                currentRevengeInfo.GetString("opponentClanName"),
                                currentRevengeInfo.GetInt("opponentClanSymbol"),
                               	currentRevengeInfo.GetInt("opponentTrophies"), 
                               	int.Parse(hud[2].ToString()), 
                               	int.Parse(hud[3].ToString()), 
                               	int.Parse(hud[4].ToString()), 
                               	false, 0, 0, 0, 1, 
                                currentRevengeInfo.GetObject("clanUnits"),
                                currentRevengeInfo.GetIntArray("battleTrophies"),
                                currentRevengeInfo.GetString("battleId"),
                                false);

        Director.Instance.SetScreen(Director.ScreenType.FIGHT);
        
        UIPopup.Instance.CloseAllNoAnimation();
    }
	
    /// <summary>
    /// inputParams[0] is the replay id sent to the server, [1] is the match JSONObject kept for the
    /// callback, and [2] and [3] are the flags for preparation time and attack-log replay. The game
    /// is saved and the screen fades out before the request.
    /// </summary>
    void ReplayBattle(UIButtonMessage button)
    {
        if (isSendingRequest)
        {
            return;
        }

        Manager.gameData.Save(true, false);
        t = Network.time;

        FightScreen.showReplayPrepareTime = (bool)button.inputParams[2];
        FightScreen.isReplayAttackLog = (bool)button.inputParams[3];
        isSendingRequest = true;
        LoadingTransition.Instance.FadeOut(false, false);
        SFSConnector.Self.LoadReplayDataByte(button.inputParams[0].ToString(), gameObject, "ReplayBattleCallback", "HandleErrorParse");
        currentMatchInfo = (JSONObject)button.inputParams[1];
    }

    /// <summary>
    /// A null response takes the same error path as a server failure, so the screen fades back in
    /// and an error fly text shows.
    /// </summary>
    private void ReplayBattleCallback(ISFSObject response)
    {
        isSendingRequest = false;
        t = Network.time;
        if (response != null)
        {
            StartCoroutine(ShowSandScreen(response));
        }
        else
        {
            HandleErrorParse(1);
        }
    }

    /// <summary>
    /// Waits until the fade-out finishes. It then strips backslashes from the match's "data" string
    /// before parsing it for the opponent clan fields.
    /// </summary>
    private IEnumerator ShowSandScreen(ISFSObject response)
    {
        while (LoadingTransition.Instance.IsAnimatingFadeout)
        {
            yield return null;
        }
        AudioManager.Instance.StopAllMusic();
        datas = JSONObject.Parse(currentMatchInfo.GetString("data").Replace("\\", string.Empty));

        FightScreen.opponentClanId = datas.GetString("opponentClanId");
        FightScreen.opponentClanName = datas.GetString("opponentClanName");
        FightScreen.opponentClanSymbol = datas.GetInt("opponentClanSymbol");
        FightScreen.playersData = currentMatchInfo;
		FightScreen.playerReplayData = datas;

        // Handles two replay formats. "replayData" carries one JSON document holding both
        // bBuilding and bEvent. Otherwise building data arrives as a JSON byte array and event
        // data as separate raw bytes, and FightScreen.isNewReplay records which form was used.
        if (response.ContainsKey("replayData"))
        {
            FightScreen.isNewReplay = false;
            FightScreen.battleData = JSONObject.Parse(Utils.FromByteArray(response.GetByteArray("replayData")));
            FightScreen.SetReplayData(FightScreen.battleData.GetObject("bBuilding"), FightScreen.battleData.GetObject("bEvent"));
        }
        else
        {
            FightScreen.isNewReplay = true;
            FightScreen.replayBuildingData = JSONObject.Parse(Utils.FromByteArray(response.GetByteArray("bBuilding")));
            FightScreen.replayEventData = response.GetByteArray("bEvent").Bytes;
            FightScreen.SetReplayData(FightScreen.replayBuildingData, FightScreen.replayEventData);
        }

        Director.Instance.SetScreen(Director.ScreenType.FIGHT);
    }

    /// <summary>
    /// inputParams[0] is the user id, [1] the escaped user name, [2] the clan id and [3] the row
    /// index. Any open revenge popup is closed first. The tip-box camera takes the draggable
    /// camera's Y position so the box lines up with the scrolled list.
    /// </summary>
    void ShowTipbox(UIButtonMessage button)
    {
        var uiPopupRevenge = UIPopup.Instance.GetOpeningPopup(UIPopup.PopupType.REVENGE);
        if (uiPopupRevenge != null)
        {
            uiPopupRevenge.ClosePopup();
        }

        cameraTipBox.transform.position = new Vector3(
            cameraTipBox.transform.position.x, 
            draggableCamera.transform.position.y,
            cameraTipBox.transform.position.z);
        
        currentIndex = (int)button.inputParams[3];
        if (currentIndex == lastClickedIndex && tipBox.gameObject.active)
        {
            NGUITools.SetActive(tipBox.gameObject, false);
            return;
        }
        
        NGUITools.SetActive(tipBox.gameObject, true);
        
        currentUserId = button.inputParams[0].ToString();
        currentClanId = button.inputParams[2].ToString();
        usernameTipBox.text = Utils.ChatUnescape(button.inputParams[1].ToString());
        // The view-clan button shows only for a non-empty clan id, and the invite button only when
        // Clan.CanInvite allows it for that clan.
        if (this.currentClanId != string.Empty)
        {
            NGUITools.SetActive(tipBox.Find("Table/02_BtnViewClan").gameObject, true);
        }
        else
        {
            NGUITools.SetActive(tipBox.Find("Table/02_BtnViewClan").gameObject, false);
        }

        btnInvite.inputParams = new object[] { currentUserId };
        btnInvite.gameObject.SetActive(Clan.CanInvite(currentClanId));
        // The table and background are reset after button visibility changes so their layout is
        // recalculated. The box is then placed 0.05 units below the clicked row.
        tipBox.Find("Table").GetComponent<UITable>().Reset();
        backgroundAnchor.Reset();
        backgroundStretch.Reset();
        Utils.SetPositionY(tipBox, button.transform.position.y - 0.05f);
        lastClickedIndex = currentIndex;
    }

    private void OnDragReleased(bool dragStarted)
    {
        if (dragStarted)
        {
            NGUITools.SetActive(tipBox.gameObject, false);
        }
    }

    /// <summary>
    /// Closes the inbox without animation, stores the clan id in Clan.viewClanId and opens the clan
    /// popup on its view-clan tab.
    /// </summary>
    public void EventViewClan()
    {
        CloseNoAnimation(false, true);
        Clan.viewClanId = currentClanId;
        UIPopup.Instance.SetContent(UIPopup.PopupType.CLAN, null, new object[] { false, UIClan.TabType.CLAN_CASTLE_VIEW_CLAN, true, false });
    }

    public void EventVisit()
    {
        UIManager.Instance.EvenVisit(currentUserId);
    }

    void EventViewProfile()
    {
        UIManager.Instance.EvenViewProfile(currentUserId, UIManager.Instance.gameObject);
    }

    public void EventInvite(UIButtonMessage button)
    {
        SFSConnector.Self.InviteJoinClan(button.inputParams[0].ToString());
    }

	/// <summary>
	/// Fades back in because ReplayBattle faded out before its request, and clears the pending flag
	/// so the popup can close again.
	/// </summary>
	private void HandleErrorParse(int error)
    {
        isSendingRequest = false;
        LoadingTransition.Instance.FadeIn();
        HUDRoot.Instance.AddFlyText(Vector3.zero, ServerError.ToString(error), Color.red, 0f, 2f);
    }

    /// <summary>
    /// Error codes 49 and 50 open the update-game popup with different types, code 105 shows a fly
    /// text with extra display parameters, and any other code shows the standard red fly text.
    /// </summary>
    private void HandleRavengeErrorParse(int error)
    {
        isSendingRequest = false;
        switch (error)
        {

            case 49:

                UIPopup.Instance.SetContent(UIPopup.PopupType.UPDATE_GAME,
                    null,
                    new object[] { UIPopupUpdateGame.Type.NOT_UPDATE_GAME});
                break;
            case 50:
                UIPopup.Instance.SetContent(UIPopup.PopupType.UPDATE_GAME,
                    null,
                    new object[] { UIPopupUpdateGame.Type.UPDATE_GAME });
                break;
            case 105:
                HUDRoot.Instance.AddFlyText(Vector3.zero,
                    ServerError.ToString(error),
                    Color.red, 0f,
                    2f, false, 1f,
                    0f, 0.4f, 0f, true);
                break;
            default:
                HUDRoot.Instance.AddFlyText(Vector3.zero, ServerError.ToString(error), Color.red, 0f, 2f);
                break;
        }
    }

    public bool IsSendingRequest()
	{
		return isSendingRequest;
	}

    /// <summary>
    /// The back button goes through CloseAll, so it is also ignored while a request is pending.
    /// </summary>
    public override void ClosePopupByBtnBack()
    {
        CloseAll();
    }
}

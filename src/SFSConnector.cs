using UnityEngine;
using System.Collections;
using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Requests;
using Sfs2X.Entities;
using Sfs2X.Util;
using Sfs2X.Entities.Data;
using System;
using System.Collections.Generic;
using Boomlagoon.JSON;
using AdMob;
using GameAnalyticsSDK;

/// <summary>
/// Other code reaches the connector through the static Self field. Results are handed back by
/// Unity's SendMessage with a method name, and most calls use DontRequireReceiver, so a callback
/// name the handler does not define is simply not called and no error is raised.
/// </summary>
public class SFSConnector : MonoBehaviour
{
    //Server extensions
    private const string USER_SERVICE = "user_service";
    private const string CLAN_SERVICE = "clan_service";
    /// <summary>
    /// Responses from this extension are handled even when no request is in flight, because the
    /// server pushes them on its own.
    /// </summary>
    private const string EVENT_SERVICE = "event_service";
    /// <summary>
    /// War requests go to this extension, and HandleClanWarServiceResponse reads their replies,
    /// which are dispatched the same way as the other services.
    /// </summary>
    private const string CLAN_WAR_SERVICE = "clan_war_service";

    /// <summary>
    /// Grace window in seconds used by IsStillConnected before a client that reports "not
    /// connected" is treated as lost.
    /// </summary>
    private const float DISCONNECT_TIMEOUT = 30f; //seconds
    /// <summary>
    /// Sent as isProductionMode in every purchase request, from both Purchase and PurchaseAgain.
    /// </summary>
    private const bool PURCHASE_PRODUCTION_MODE = false;
    /// <summary>
    /// Group id of the shared chat room. OnJoinRoom and OnPublicMessage compare room or message
    /// group ids with it to tell free chat from clan chat.
    /// </summary>
    public const string FREE_CLAN_GROUP_ID = "freeclan";
    /// <summary>
    /// Also used as the key of the clan byte array in a LOAD_CLAN response.
    /// </summary>
    public const string CLAN_GROUP_ID = "clan";

    /// <summary>
    /// Values of updateType sent with a force-update event. HandleUpdateApp branches on them, and
    /// any other value shows nothing.
    /// </summary>
    private const int UPGRATE_APP_ONLY = 0;
    private const int FORCE_UPDATE_APP = 1;

    /// <summary>
    /// One bit per village layout slot. Bit i stands for slot i + 1, which matches the flag built
    /// in SaveLayouts and the 1-based slot numbers used in HandleLoadCommand.
    /// </summary>
    [Flags]
    public enum GAMESTATE_LAYOUTS
    {
        GAMESTATE_LAYOUTS_1 = (1 << 0),
        GAMESTATE_LAYOUTS_2 = (1 << 1),
        GAMESTATE_LAYOUTS_3 = (1 << 2),
        GAMESTATE_LAYOUTS_4 = (1 << 3),
        GAMESTATE_LAYOUTS_5 = (1 << 4),
        GAMESTATE_LAYOUTS_6 = (1 << 5),

        /// <summary>
        /// All six bits together make 63. It is sent as layoutFlags whenever every layout should
        /// come back.
        /// </summary>
        GAMESTATE_LAYOUTS_123 = (1 << 0) | (1 << 1) | (1 << 2) | (1 << 3) | (1 << 4) | (1 << 5),
    };

    /// <summary>
    /// Number of layout slots. SaveLayouts builds exactly this many array entries, and
    /// HandleLoadCommand reads exactly this many back.
    /// </summary>
    public const int GAME_LAYOUT_MAX = 6;

#region EXTERNAL_VARIABLES

    /// <summary>
    /// True from RestartGame until the next Connect. While it is set, Update does not check for
    /// drops or timeouts, and most failure handlers return early, so only one restart runs.
    /// </summary>
    bool isRestarting = false;
    /// <summary>
    /// Set for a silent reconnect, either after a timeout in Update or on the splash screen.
    /// Connect then keeps the request queue, and WaitForOthersStart skips Manager.Init. Only
    /// ResetAll clears it.
    /// </summary>
    bool shouldReconnectInSilence = false;
    /// <summary>
    /// Set by ForceRestartImmediately. The failure handlers then call RestartGame straight away
    /// instead of showing an alert, and RestartGame clears it again.
    /// </summary>
    bool shouldRestartImmediately = false;

    private float disconnectStartTime = 0f; //the time when SFS client reports as disconnect

    /// <summary>
    /// Set in Awake. Static methods, other components and several request builders reach the live
    /// instance through it.
    /// </summary>
    public static SFSConnector Self;

    /// <summary>
    /// Last server clock received. GetCurrentServerTime adds the real time passed since
    /// lastGetServerTime. It stays empty until a login or an extension response carries ServerTime.
    /// </summary>
    public static DateTime? serverTime = new DateTime?();
    /// <summary>
    /// Realtime, in seconds since startup, at which serverTime was stored. Both are always updated
    /// together.
    /// </summary>
    private static float lastGetServerTime;
    private static float passedTime;

    private static DateTime? checkHackTime;
    /// <summary>
    /// Realtime anchor set at each login. Every request's clientPassedTime is measured from it, and
    /// after a reconnect the queued requests are shifted by the time since it.
    /// </summary>
    private static float lastGetHackServerTime;

#endregion

#region INTERNAL_VARIABLES

    /// <summary>
    /// Filled by CheckUserId from AccountManager, empty for a new player, and replaced by the
    /// server-assigned id when login reports a new user. Almost every request is built with this
    /// value, and SetUserId can replace it.
    /// </summary>
    private string userId = string.Empty;
    /// <summary>
    /// Session token from login. Any response that carries a non-empty token replaces it, and
    /// HandleServerRequest adds the current value to each extension request at the moment it is
    /// sent.
    /// </summary>
    private string token = string.Empty;

    /// <summary>
    /// Static, so it is shared by every instance. It is set by a force-update event, sent with each
    /// extension request, and cleared by ResetAll.
    /// </summary>
    private static bool hasReceivedUpdateWarning = false;
    /// <summary>
    /// -1 until a force-update event sets it. HandleUpdateApp compares it with the two update
    /// constants.
    /// </summary>
    private int updateType = -1;

    /// <summary>
    /// The current SmartFox client. Connect replaces it on every attempt, and Disconnect sets it to
    /// null, which stops event processing in Update.
    /// </summary>
    private SmartFox sfs = null;
    /// <summary>
    /// The free chat room joined through OnJoinRoom. Public messages that are not tribe chat, or
    /// that cannot reach the clan room, are sent here.
    /// </summary>
    private Room freeClan = null;
    /// <summary>
    /// The clan room, set when a room outside the free-clan group is joined.
    /// </summary>
    private Room realClan = null;
    /// <summary>
    /// True after any room join succeeds. HandleServerRequest only sends chat while it is set, and
    /// LoginClan reports it to the server as hasJoined.
    /// </summary>
    public bool joinedRoom = false;
    /// <summary>
    /// True once the clan room is joined. It decides between clan and free room for tribe chat, and
    /// CheckConnection uses it to choose between a clan check and a chat refresh.
    /// </summary>
    public bool joinedClan = false;

    public ChiaKhoa ck;

    /// <summary>
    /// The request in flight, or null. HandleServerRequest sets it when it dequeues a request. A
    /// response, a vetoed send or a silent reconnect clears it.
    /// </summary>
    private ServerRequest currentRequest = null;

    /// <summary>
    /// True from SwitchSFSServer until the next login. It blocks sending and the timeout check, and
    /// it makes OnConnectionLost ignore the old client's drop. OnLogin reads it to choose the
    /// re-send path over a full game start.
    /// </summary>
    private bool isSwitchingSFSServer = false;
    /// <summary>
    /// True while an extension request waits for its reply. HandleServerRequest sends nothing new
    /// while it is set, and Update measures timeouts only while it is set.
    /// </summary>
    private bool requestServing = false;
    /// <summary>
    /// Time.time when the current extension request was sent. Update compares it with
    /// requestTimeOut and with the weak-connection delay, and a slow-network retry moves it
    /// forward.
    /// </summary>
    private float requestStartTime = 0f;

    /// <summary>
    /// Callback target and method names copied from currentRequest when it is sent. The response
    /// and error handlers read these fields, not currentRequest, to call back.
    /// </summary>
    private string dataCallback = null;
    private string errorCallback = null;
    private GameObject callbackHandler = null;

    /// <summary>
    /// Set by FindSFSServer. They are only called when a reconnect lookup finds the server address
    /// unchanged, and the message carries null.
    /// </summary>
    private string switchSFSServerCallback = null;
    private GameObject switchSFSServerHandler = null;
    
    /// <summary>
    /// Set by WaitForRestart when an alert or restart is pending. It stops Update, the timeout
    /// logic and later drop handlers from raising a second alert. Connect and RestartGame clear it.
    /// </summary>
    private bool isWaitingForRestart = false;
    /// <summary>
    /// One-shot override set by ForceHandleConnectionFailed. It lets HandleConnectionFailed show
    /// its alert even while a restart is running, and that method clears it.
    /// </summary>
    private bool forceHandleConnectionFailed = false;
    
    /// <summary>
    /// Set from the isNewUser flag of a normal login. IsNewGame exposes it.
    /// </summary>
    private bool isNewGame = false;
    /// <summary>
    /// Set after a normal login finishes, and cleared by ResetAll.
    /// </summary>
    private bool isLoggedIn = false;
    
    /// <summary>
    /// Set by a maintenance admin message. OnConnectionLost and HandleConnectionLost then ignore
    /// drops until ResetAll clears it.
    /// </summary>
    private bool isOnMaintainance = false;

    /// <summary>
    /// Timed-out requests since the last response. Update adds one per ping round and compares it
    /// with MAX_RESET_CONNECTION_TIME. A response, a successful reconnect reload or a give-up
    /// resets it.
    /// </summary>
    private int numFailedRequests = 0;
    /// <summary>
    /// How many times Connect has re-run Init because no valid server was known. Only Awake resets
    /// it, so the two retries are shared by the whole run.
    /// </summary>
    private int numLoadBalancerRequests = 0;

    /// <summary>
    /// Set while a purchase waits for the server. Save, SaveChanges and SaveLayouts queue nothing
    /// while it is true. A purchase reply or DoRestart clears it.
    /// </summary>
    public bool isWaitingPurchaseCallback = false;

    /// <summary>
    /// Seconds allowed for the current request. Update recomputes it every frame, so a request sent
    /// outside a battle gets the battle timeout if a multiplayer battle starts meanwhile.
    /// </summary>
    private int requestTimeOut = 0;
    /// <summary>
    /// State of the internet check started after a timeout: whether it is running, whether it has
    /// finished, and its result. UpdatePingGoogleStatus sets the last two, and Update reads them on
    /// later frames.
    /// </summary>
    private bool pingingGoogle = false;
    private bool finishedPingGoogle = false;
    private bool pingGoogleSuccessed = false;
    /// <summary>
    /// True only while ResentCurrentRequest runs. GetExtensionRequestSendObject and
    /// HandleServerRequest then add isReconnect and isFight to the requests they build or send.
    /// </summary>
    private bool isReconnecting = false;

    /// <summary>
    /// Realtime when a silent reconnect began, or zero. The reload callback compares the time since
    /// then with MAX_RECONNECT_WAIT_SECONDS.
    /// </summary>
    private float reconnectStartTime = 0f;

    /// <summary>
    /// Text that describes the last detected drop. HandleConnectionLost writes it to the log and to
    /// PingServer, then clears it.
    /// </summary>
    private string connectionLostLog = string.Empty;

    /// <summary>
    /// Order id last reported to analytics. PurchaseError skips reporting a duplicate reply for the
    /// same order, and DoRestart clears it.
    /// </summary>
    private string lastTransactionId = null;

#endregion
    /// <summary>
    /// Cleared when a load or a save reply is handled. It is never set back to true in this class.
    /// </summary>
    public static bool isFirstPlay = true;
	/// <summary>
	/// Registers the singleton and sets up the request queue before any other component can queue a
	/// request. The load-balancer retry counter restarts here only.
	/// </summary>
	void Awake()
    {
        Self = this;
        numLoadBalancerRequests = 0;
        ServerRequestQueue.Init();
	}
	
	/// <summary>
	/// Starting point of a connection. Connect also calls it again through Invoke when no valid
	/// server is known, so each retry creates a new signing object, runs PurchaseManager.Init and
	/// reads the user id again.
	/// </summary>
	public void Init ()
	{   
        ck = new AdMob.ChiaKhoa();
        PurchaseManager.Init();
        // Loads the stored user id before any request is built, because every request carries it.
        CheckUserId();
        // The first lookup is not a reconnect, so the reply goes through Manager.Init before
        // Connect runs.
        FindSFSServer(AccountManager.GetClanId(), false, null, null, "SFSConnector.Init");
    }
	//Get the server info from Http request
	public void FindSFSServer(string clanId,
        bool isReconnect,
        GameObject handler,
        string callback,
        string extraLog = ""
        )
    {
        // In web-admin mode the load-balancer address comes from AccountManager instead of the
        // default configuration.
        if (AccountManager.isWebAdmin)
        {
            ServerConfig.Instance.SetHttpServerIP (AccountManager.webAdminLoadServerIP);
        }
        // Stored for WaitForOthersStart. A later call overwrites them, so only the latest caller
        // can be told that no switch happened.
        switchSFSServerHandler = handler;
        switchSFSServerCallback = callback;

        // The HTTP request runs asynchronously. No error callback is passed, and
        // HandleHttpServerResponse runs with the reply text once it arrives.
        WebBrowser.SendRequestAsyn(
            new Games.Web.RequestInfor()
            {
                url = ServerConfig.Instance.GetServerIdRequestUrl(isReconnect, clanId, extraLog),
                method = Games.Web.HttpRequestMethod.Get
            },
            null,
            (WWW data) =>
            {
                // The lambda captures isReconnect, so the reply is handled the same way as the
                // call that sent it.
                HandleHttpServerResponse(data.text, isReconnect);
            }
            );
    }

    /// <summary>
    /// Turns the load-balancer reply into either an outdated-version alert or a host that
    /// WaitForOthersStart applies.
    /// </summary>
    void HandleHttpServerResponse(string response, bool isReconnect)
    {
        // An empty reply from the load balancer is treated like a failed connection.
        if (response == null || response == string.Empty)
        {
            CancelInvoke("HandleConnectionFailed");
            Invoke("HandleConnectionFailed", 5f);

            WaitForRestart();
            return;
        }

        // The load-balancer reply arrives compressed and is decompressed before parsing as JSON.
        string decompressedResult = StringCompressor.Decompress(response);
        JSONObject responseJson = JSONObject.Parse(decompressedResult);

        // The store URL is stored before the version check so that the update alert can open it.
        ServerConfig.Instance.SetAppStoreUrl(responseJson.GetString("appUrl"));
        // The error code is read before the host, so an outdated client never gets as far as
        // connecting.
        int errorCode = responseJson.GetInt("errorCode");

        if (errorCode == (int)ServerError.Code.INVALID_VERSION)
        {
            HandleInvalidVersion();
            return;
        }

        // The host is not checked here. Connect checks it through IsServerValid before it is used.
        string newSeverIP = responseJson.GetString("host");
        // A coroutine is needed because the first start waits for Manager.Init to finish.
        StartCoroutine(WaitForOthersStart(newSeverIP, isReconnect));
    }
    /// <summary>
    /// On reconnect only the server address changes. Connect runs inside SwitchSFSServer, and only
    /// when the address actually changed. Otherwise the caller's callback is told that nothing
    /// switched.
    /// </summary>
    IEnumerator WaitForOthersStart(string newServerIP, bool isReconnect)
    {
        if (isReconnect)
        {
            // SetServerIP returns whether the stored address changed.
            if (ServerConfig.Instance.SetServerIP(newServerIP))
            {
                SwitchSFSServer();
            }
            else
            {
                if (switchSFSServerHandler != null && switchSFSServerCallback != null)
                {
                    // The callback receives null as its argument.
                    switchSFSServerHandler.SendMessage(switchSFSServerCallback, null, SendMessageOptions.DontRequireReceiver);
                }
            }
        }
        else
        {
            // A silent reconnect already has its components running, so it waits just one frame
            // instead of re-running Manager.Init.
            if (shouldReconnectInSilence)   //Do not wait if reconnecting in silence
            {
                // One frame is enough here because the other components were started the first
                // time.
                yield return null;
            }
            else
            {
                //Wait for other components finish initializing
                yield return StartCoroutine(Manager.Instance.Init());
            }
            // On a first start the address is applied without checking whether it changed.
            ServerConfig.Instance.SetServerIP(newServerIP);
            // Connect checks whether the address is valid before opening a socket.
            Connect();
        }                
    }

    /// <summary>
    /// Before connecting there must be a valid server from the load balancer. Init is retried
    /// twice, two seconds apart. On the third failure the connection-failed alert is scheduled five
    /// seconds later.
    /// </summary>
    public void Connect()
    {
        // A server counts as valid only after a load-balancer reply has set a usable address.
        // Until then no client is built.
        if (!ServerConfig.Instance.IsServerValid())
        {
            // The counter goes 0 to 1 to 2 across the first two failures, so the third failure
            // finds 2 and takes the alert path. Only Awake resets it, so a failure later in the
            // same run goes straight to the alert.
            if (numLoadBalancerRequests < 2)
            {
                numLoadBalancerRequests ++;
                // Init fetches the address again and comes back here through the HTTP reply.
                Invoke("Init", 2);
            }
            else
            {
                // Cancelling first leaves at most one pending failure alert, however many paths
                // schedule it.
                CancelInvoke("HandleConnectionFailed");
                Invoke("HandleConnectionFailed", 5f);

                // Marks a restart as pending so that Update and the lost-connection handlers do
                // not raise a second alert.
                WaitForRestart();
            }
            return;
        }

        // Web admin fetches the socket policy with a 500 ms timeout. A failure is only logged, and
        // the connection is still tried.
        if (AccountManager.isWebAdmin)
        {
            if (!Security.PrefetchSocketPolicy(ServerConfig.Instance.GetServerIP(), ServerConfig.Instance.GetServerPort(), 500))
            {
                Debug.LogError("Security Exception. Policy file load failed!");
            }
        }

        // A fresh client is built for every connection attempt. Listeners are added to the new
        // instance only, so an old client receives no further handling.
        sfs = new SmartFox();
        sfs.ThreadSafeMode = true;
        // BlueBox lets the client tunnel over HTTP when a direct socket cannot be opened.
        // IsUsingBluebox reports whether that fallback is active.
        sfs.UseBlueBox = true;
        // Each SFS event type gets exactly one handler on the new client. The retry and resume
        // handlers only log.
        sfs.AddEventListener(SFSEvent.CONNECTION, OnConnection);
        sfs.AddEventListener(SFSEvent.LOGIN, OnLogin);
        sfs.AddEventListener(SFSEvent.LOGIN_ERROR, OnLoginError);
        sfs.AddEventListener(SFSEvent.ROOM_JOIN, OnJoinRoom);
        sfs.AddEventListener(SFSEvent.ROOM_JOIN_ERROR, OnJoinRoomError);
        sfs.AddEventListener(SFSEvent.PUBLIC_MESSAGE, OnPublicMessage);
        sfs.AddEventListener(SFSEvent.PRIVATE_MESSAGE, OnPrivateMessage);
        sfs.AddEventListener(SFSEvent.MODERATOR_MESSAGE, OnModeratorMessage);
        sfs.AddEventListener(SFSEvent.ADMIN_MESSAGE, OnAdminMessage);
        sfs.AddEventListener(SFSEvent.EXTENSION_RESPONSE, OnExtensionResponse);
        sfs.AddEventListener(SFSEvent.CONNECTION_LOST, OnConnectionLost);
        sfs.AddEventListener(SFSEvent.CONNECTION_RETRY, OnConnectionRetry);
        sfs.AddEventListener(SFSEvent.CONNECTION_RESUME, OnConnectionResume);
        // A silent reconnect keeps the queue and the in-flight request so they can be re-sent.
        // Every other connection starts from a clean state.
        if (!shouldReconnectInSilence)
            ResetAll ();
        // A new attempt ends any earlier restart state, so later drops are detected again.
        isRestarting = false;
        isWaitingForRestart = false;
        
        Debug.Log("+++++SFS CONNECT+++++++");

        // Connect returns at once. The result comes back as a CONNECTION event, which Update
        // dispatches to OnConnection.
        sfs.Connect(ServerConfig.Instance.GetServerIP(), ServerConfig.Instance.GetServerPort());
    }

#region SFS_MESSAGE_RECEIVED_HANDLERS

    /// <summary>
    /// Server pushes only change the UI while a game, fight or view-other screen is showing.
    /// Elsewhere they are dropped.
    /// </summary>
    void OnPrivateMessage(BaseEvent e)
    {
        // Private messages carry an SFS object under data, with an errorCode and an eventId that
        // selects the case below.
        ISFSObject response = (SFSObject)e.Params["data"];
        // A non-OK push goes to HandleServerError with no response object, so no purchase cleanup
        // is done and the command id stays -1.
        int errorCode = response.GetInt("errorCode");
        if (errorCode != (int)ServerError.Code.OK)
        {
            HandleServerError(null, errorCode);
            return;
        }

        if (Director.Instance.IsGameScreen() || Global.isOnFightScreen || Director.Instance.IsViewOther())
        {
            // eventId values come from ServerPrivateMessageType. Ids with no case are ignored.
            int eventId = response.GetInt("eventId");
            switch (eventId)
            {
                case (int)ServerPrivateMessageType.DONATE_TROOPS:
                    {
                        // The donation details arrive as JSON text inside the SFS object.
                        JSONObject data = JSONObject.Parse(response.GetUtfString("donateTroopMessage"));

                        string receiverUserId = data.GetString("memberId");
                        // Donations go out to the room, so each client checks that it is the
                        // receiver.
                        if (receiverUserId == AccountManager.userId)
                        {
                            // Troops are added right away only on your own loaded village or while
                            // watching a replay. Viewing another village or a campaign instead
                            // clears cached game data, so the new troop comes in with the next
                            // load.
                            if ((Global.isOnGameScreen && !Global.isViewingOther && !Global.isMovingToFightScreen) || (Global.isOnFightScreen && FightScreen.isReplay))
                            {
                                // unitType and unitLevel arrive as JSON numbers and are cast to
                                // int before they are used.
                                Director.Instance.CurrentScreen.GetDonateUnit((int)data.GetNumber("unitType"), (int)data.GetNumber("unitLevel"));
                                // The localization key is built from the unit type's enum name in
                                // upper case, in the form Soldier_<NAME>_NAME.
                                string name = Localization.instance.Get("Soldier_" + ((SoldierReference.UnitType)(int)data.GetNumber("unitType")).ToString().ToUpper() + "_NAME");
                                // The fly text fills the unit and name placeholders of the
                                // FlyText_GetTroop template. The donor's name is unescaped from
                                // its chat-safe form first.
                                HUDRoot.Instance.AddFlyText(
                                    Vector3.zero,
                                    StringProcessor.GetProcessString
                                    (
                                        "FlyText_GetTroop",
                                        new string[] { "unit", "name" },
                                        new string[] { Localization.instance.Get("TextLevel") + " " + (int)data.GetNumber("unitLevel") + " " + name, Utils.ChatUnescape(data.GetString("username")) }
                                    ),
                                    Color.white
                                );
                            }
                            else if (Global.isViewingOther || (Global.isOnFightScreen && FightScreen.isCampaign))
                            {
                                GameData.ResetStatic();
                            }
                        }
                        break;
                    }
                case (int)ServerPrivateMessageType.NOTICE_KICK_OUT_CLAN:
                    {
                        // Here the kicked member id is a plain string field, not JSON as in the
                        // other cases.
                        string kickedOutMemberId = response.GetUtfString("kickedOutMemberId");
                        if (kickedOutMemberId == AccountManager.userId)
                        {
                            // During a war fight the clan is left alone. Changing it there would
                            // disturb the running battle, so only the UI below is closed.
                            if (!FightScreen.isWar)
                            {
                                // The banned-clan list from the push is stored before the clan is
                                // reset.
                                AccountManager.SetBannedClans(response.GetUtfString("bannedClans"));
                                AccountManager.ResetClan();
                            }
                            // The UI clean-up below runs whether or not the clan was reset, so a
                            // member kicked during a war fight still loses the donate popup and
                            // the war map.
                            if (UIPopupDonateTroops.Instance != null)
                            {
                                UIPopupDonateTroops.Instance.CloseNoAnimation(true, true);
                            }
                            if (UIManager.Instance != null && Global.isOnGameScreen)
                            {
                                UIManager.Instance.FindAndHandleClanWarButton ();
                            }
                            if (UITribeWarMap.Instance != null && UITribeWarMap.Instance.IsOpen()) //user in clan war screen
                            {
                                UITribeWarMap.Instance.ClosePopup();
                            }
                        }
                        break;
                    }
                case (int)ServerPrivateMessageType.NOTICE_BLACKLIST_CLAN:
                    {
                        // Same handling as the moderator version of this push in
                        // OnModeratorMessage, but it only runs on the screens allowed above.
                        JSONObject data = JSONObject.Parse(response.GetUtfString("lockMessage"));
                        string lockedUserId = data.GetString("userId");
                        if (lockedUserId == AccountManager.userId)
                        {
                            // The fly text reuses the localized error text of the locked-feature
                            // code, so no separate message key is needed.
                            HUDRoot.Instance.AddFlyText(Vector3.zero, ServerError.ToString((int)ServerError.Code.E40x_CLAN_FEATURE_HAS_BEEN_LOCKED), Color.red);
                            AccountManager.ResetClan();
                            AccountManager.SetClanFeatureLock(true);
                        }
                        break;
                    }
                case (int)ServerPrivateMessageType.NOTICE_UNLOCK_CLAN:
                    {
                        // The unlock message has the same shape as the lock message, with the
                        // affected user under userId.
                        JSONObject data = JSONObject.Parse(response.GetUtfString("unlockMessage"));
                        string lockedUserId = data.GetString("userId");
                        if (lockedUserId == AccountManager.userId)
                        {
                            HUDRoot.Instance.AddFlyText(Vector3.zero, Localization.instance.Get("Inbox_CLAN_FEATURE_OF_YOU_IS_UNLOCKED"), Color.white);
                            AccountManager.ResetClan();
                            AccountManager.SetClanFeatureLock(false);
                        }
                        break;
                    }
                case (int)ServerPrivateMessageType.ADMIN_MESSAGE_NOTICE:
                    // Notices pushed here go through the same path as a loaded notice list.
                    // LoadNoticesCallback also checks the screen on its own.
                    LoadNoticesCallback(JSONObject.Parse(response.GetUtfString("notices")));
                    break;
                default:
                    break;
            }
        }
    }

    /// <summary>
    /// Unlike private messages, moderator pushes are handled on any screen, and each case checks
    /// its own conditions.
    /// </summary>
    void OnModeratorMessage(BaseEvent e)
    {
        ISFSObject response = (SFSObject)e.Params["data"];
        int errorCode = response.GetInt("errorCode");
        if (errorCode != (int)ServerError.Code.OK)
        {
            HandleServerError(null, errorCode);
            return;
        }

        // eventId values come from ServerModeratorMessageType. Ids with no case are ignored.
        int eventId = response.GetInt("eventId");
        switch (eventId)
        {
            case (int)ServerModeratorMessageType.UPDATE_AFTER_BATTLE:
                {//Update the bonus after attack
                    // The war bonus is pushed only onto your own loaded village. On other screens
                    // it comes in with the next load.
                    if (Global.isOnGameScreen && !Global.isViewingOther && !Global.isMovingToFightScreen && ObjectManager.Instance != null && ObjectManager.Instance.clanCastle != null)
                    {
                        // The bonus arrives as a nested SFS object with one integer per resource.
                        ISFSObject data = response.GetSFSObject("bonus");
                        ObjectManager.Instance.clanCastle.UpdateWarBonus(data.GetInt("GoldBonus"), data.GetInt("WaterBonus"), data.GetInt("OildBonus"));
                    }
                    break;
                }
            case (int)ServerModeratorMessageType.NOTICE_BLACKLIST_CLAN:
                {
                    // The blacklist and unlock cases below match the private-message versions:
                    // only the affected user resets the clan and changes the lock flag.
                    JSONObject data = JSONObject.Parse(response.GetUtfString("lockMessage"));

                    string lockedUserId = data.GetString("userId");
                    if (lockedUserId == AccountManager.userId)
                    {
                        HUDRoot.Instance.AddFlyText(Vector3.zero, ServerError.ToString((int)ServerError.Code.E40x_CLAN_FEATURE_HAS_BEEN_LOCKED), Color.red);
                        AccountManager.ResetClan();
                        AccountManager.SetClanFeatureLock(true);
                    }
                    break;
                }
            case (int)ServerModeratorMessageType.NOTICE_UNLOCK_CLAN:
                {
                    JSONObject data = JSONObject.Parse(response.GetUtfString("unlockMessage"));
                    
                    string lockedUserId = data.GetString("userId");
                    if (lockedUserId == AccountManager.userId)
                    {
                        HUDRoot.Instance.AddFlyText(Vector3.zero, Localization.instance.Get("Inbox_CLAN_FEATURE_OF_YOU_IS_UNLOCKED"), Color.white);
                        AccountManager.ResetClan();
                        AccountManager.SetClanFeatureLock(false);
                    }
                    break;
                }
            case (int)ServerModeratorMessageType.ADMIN_MESSAGE_NOTICE:
                LoadNoticesCallback(JSONObject.Parse(response.GetUtfString("notices")));
                break;
            default:
                break;
        }
    }

    void UpdateReceivedNoticeCallback(JSONObject noticesJson)
    {

    }

    /// <summary>
    /// Only logs the code. The notice data stored before the mark request is kept.
    /// </summary>
    void UpdateReceivedNoticeError(int error)
    {
        Debug.Log ("@@@@@@UpdateReceivedNoticeError " +error);

    }

    /// <summary>
    /// Counts come from the last entry of each type in the list. Marking is sent back with the
    /// whole notice object, so the server records these notices as delivered.
    /// </summary>
    public void LoadNoticesCallback(JSONObject noticesJson)
    {
        // Notices that arrive while a shop or campaign is open are dropped, not delayed. The next
        // notice load brings them back.
        if (Director.Instance.IsGameScreen() && !Global.openingShopOrCampaign)
        {
            if (UIManager.Instance != null)
            {
                // Each list entry has a type and a quantity. For the clan status type, the
                // quantity is compared with a state value instead of being used as a count.
                JSONArray arrayList = noticesJson.GetArray("list");
                // A payload without a list is ignored and the stored notice data stays as it was.
                if (arrayList == null)
                    return;

                // The whole payload replaces the stored notice data before any counting is done.
                AccountManager.noticeData = noticesJson;

                // The mark request is queued behind any request already waiting. Its reply goes to
                // UpdateReceivedNoticeCallback on this object.
                Self.MarkNotices(-1, -1, AccountManager.noticeData.ToString(), gameObject, "UpdateReceivedNoticeCallback", "UpdateReceivedNoticeError");

                int inboxNoticeCount = 0;
                int defenseNoticeCount = 0;
                bool clanChanged = false;
                // For example, entries [INBOX 2, DEFENSE 3] give counts 2 and 3, so the badge
                // total is 5, and that total is compared with the one already shown.
                for (int i = 0; i < arrayList.Length; i++)
                {
                    // Each entry is parsed again from its text form so it can be read as an
                    // object.
                    JSONObject noticeJson = JSONObject.Parse(arrayList[i].ToString());

                    if (noticeJson.GetInt("type") == (int)NoticeReference.Type.INBOX)
                    {
                        inboxNoticeCount = noticeJson.GetInt("quantity");
                    }
                    else if (noticeJson.GetInt("type") == (int)NoticeReference.Type.DEFENSE)
                    {
                        defenseNoticeCount = noticeJson.GetInt("quantity");
                    }
                    else if (noticeJson.GetInt("type") == (int)NoticeReference.Type.CLAN_STATUS && noticeJson.GetInt("quantity") == (int)NoticeReference.State.CLAN_CHANGED)
                    {
                        clanChanged = true;
                    }
                    else if(noticeJson.GetInt("type") == (int)NoticeReference.Type.CLAN_WAR && noticeJson.GetInt("quantity") > 0)
                    {
                        // A war notice with a positive quantity shows the war marker at once,
                        // inside the loop, before the badge logic below runs.
                        UIManager.Instance.DisplayWarNotice();
                    }
                }

                // The badge is only redrawn when the combined total changes. In that case the
                // method returns before the clan-change check, so a clan change in the same push
                // is handled later.
                if (inboxNoticeCount + defenseNoticeCount != UIManager.Instance.numInboxNotices + UIManager.Instance.numDefenseNotices)
                {
                    // The counts are stored on UIManager so the next push can be compared with
                    // them.
                    UIManager.Instance.numInboxNotices = inboxNoticeCount;
                    UIManager.Instance.numDefenseNotices = defenseNoticeCount;
                    UIManager.Instance.DisplayNoticesNumber();
                    return;
                }
                else if (UIManager.Instance.numInboxNotices + UIManager.Instance.numDefenseNotices == 0)
                {
                    // The badge is hidden only when the total did not change and is zero.
                    UIManager.Instance.HideNoticesNumber();
                }

                if (clanChanged)
                {
                    // CheckClan reloads the clan state, and the clan notice type is then marked
                    // through UIManager.
                    AccountManager.Self.CheckClan();
                    UIManager.Instance.MarkNotices(UIInbox.NoticeType.CLAN);
                    clanChanged = false;
                }   
            }
        }
    }

    /// <summary>
    /// Admin messages arrive as JSON text under message, not as the SFS data object used by the
    /// other pushes.
    /// </summary>
    void OnAdminMessage(BaseEvent e)
    {
        string message = (string)e.Params["message"];
        JSONObject json = JSONObject.Parse(message);

        // Admin event ids other than maintenance are ignored.
        int adminEventId = json.GetInt("adminEventId");
        switch (adminEventId)
        {
            // Maintenance turns off lost-connection handling, so the coming server shutdown does
            // not show a reconnect alert. The village is saved first when that is possible.
            case (int)ServerAdminMessageType.MAINTAIN_SERVER:
                {
                    isOnMaintainance = true;
                    if (Global.isOnGameScreen && !Global.isEditMode)
                    {
                        // The save is asynchronous, and MaintainSaveCallBack or MaintainSaveError
                        // runs when it finishes. In edit mode or away from the game screen nothing
                        // is saved, and the callback runs at once.
                        Manager.gameData.SaveWithCallback(this.gameObject, "MaintainSaveCallBack", "MaintainSaveError", false);
                    }
                    else
                    {
                        MaintainSaveCallBack();
                    }
                    break;
                }
        }
    }

    /// <summary>
    /// Runs after the maintenance save succeeds or fails. The connection is dropped either way, and
    /// the player restarts through the alert.
    /// </summary>
    void MaintainSaveCallBack()
    {
        // The alert and its restart hook exist only on Android. On other platforms the connection
        // is still dropped, and a restart is only marked as pending.
        if (Application.platform == RuntimePlatform.Android)
        {
            // ScheduleMaintainRestartGame removes itself on the first click and passes TextYes, so
            // any button of this alert restarts the game.
            CustomAlertManager.alertButtonClickedEvent += ScheduleMaintainRestartGame;
            MyAndroidPlugins.ShowAlert(Localization.instance.Get("TextMaintainTitle"), Localization.instance.Get("TextMaintain"), Localization.instance.Get("TextOK"));
        }
        // Disconnect sets sfs to null, so Update stops checking this connection while the alert is
        // shown.
        Disconnect();
        WaitForRestart();
    }
    /// <summary>
    /// The save error code is ignored, and maintenance goes on as if the save had succeeded.
    /// </summary>
    void MaintainSaveError(int errorCode)
    {
        MaintainSaveCallBack();
    }

    void ScheduleMaintainRestartGame(string confirm)
    {
        // Unsubscribes first so a later alert does not call this handler again.
        CustomAlertManager.alertButtonClickedEvent -= ScheduleMaintainRestartGame;
        RestartGame(Localization.instance.Get("TextYes"));
    }

    /// <summary>
    /// The old client is disconnected before the new one is built. The flag makes OnConnectionLost
    /// ignore the drop this causes.
    /// </summary>
    void SwitchSFSServer()
    {
        isSwitchingSFSServer = true;
        
        // Only a connected client is disconnected. A client that has already dropped is just
        // replaced when Connect builds a new one.
        if (sfs != null && sfs.IsConnected)
        {
            sfs.Disconnect(); //connection lost event afterwards
        }
        // Connect checks that the server is valid and, for a silent reconnect, keeps the queue.
        Connect();
    }
    
    /// <summary>
    /// Clears all per-session connection state and the request queue. Any queued but unsent request
    /// is lost.
    /// </summary>
    void ResetAll()
    {
        // Login, serving and switch flags go back to their start values, so the next connection
        // has to log in again before anything is sent.
        isLoggedIn = false;
        requestServing = false;
        isSwitchingSFSServer = false;
        pingingGoogle = false;
        finishedPingGoogle = false;
        pingGoogleSuccessed = false;

        // The in-flight request is dropped without a callback. Its caller is never told the
        // result.
        currentRequest = null;

        // Room state is cleared because the next connection has to join the rooms again.
        joinedRoom = false;
        joinedClan = false;
        freeClan = null;
        realClan = null;

        numFailedRequests = 0;
        // Connect only calls ResetAll when this flag is false, so a silent reconnect keeps the
        // flag set until some later reset clears it.
        shouldReconnectInSilence = false;
        hasReceivedUpdateWarning = false;
        // A pending forced restart is cancelled here, so callers that want it must not reset
        // before they read it.
        shouldRestartImmediately = false;

        forceHandleConnectionFailed = false;
        // Zero tells IsStillConnected that no disconnect has been seen yet.
        disconnectStartTime = 0f;
        isOnMaintainance = false;

        // Grey-scale effects left from the previous session are removed.
        GrayScale.DestroyAll();
        
        ServerRequestQueue.Clear();
        // Director may not exist yet at startup, so it is checked before the overlay is hidden.
        if (Director.Instance != null && Director.Instance.screenDim != null)
            Director.Instance.screenDim.HideWeakConnection();
        reconnectStartTime = 0f;
    }

    void CheckUserId ()
	{
        // The stored id comes from AccountManager.
        userId = AccountManager.GetUserId();

        // An absent id, or "undefined", means a new player. It becomes empty so the server can
        // assign one at login.
        if (userId == null || userId == "undefined")
        {
            userId = string.Empty;
        }
        else
        {
            // Only a stored id is passed to GameAnalytics here. A new player's id is only known
            // after login.
            GameAnalytics.SettingsGA.SetCustomUserID(userId);
        }
    }

    /// <summary>
    /// Splash-screen pings are ignored because the timeout flow never runs there.
    /// </summary>
    public void UpdatePingGoogleStatus(bool status)
    {
        // if in Splash screen, do nothing
        if (Director.Instance.IsSplashScreen())
        {
            return;
        }
        // Update reads these on a later frame to choose between dropping the connection,
        // reconnecting and waiting longer.
        finishedPingGoogle = true;
        pingGoogleSuccessed = status;
    }

	//process the requests in the background
	void Update ()
    {
        if (sfs != null)
        {
            // SmartFox runs in ThreadSafeMode, so its events are only delivered when ProcessEvents
            // is called from this main-thread loop.
            sfs.ProcessEvents();

            // check SFS disconnect in 30 seconds
            // check network connectionLost
            // check if sfs server send disconnect signal
            if (!Director.Instance.IsSplashScreen() && !IsStillConnected() && !isRestarting && !isWaitingForRestart)
            {
                connectionLostLog = "Update line 330 - " + !Director.Instance.IsSplashScreen() + " | " + !IsStillConnected() + " | " + !isRestarting + " | " + !isWaitingForRestart + " | platform: " + Global.platform;
                Debug.Log("##### " + connectionLostLog);
                // Once HandleConnectionLost has disconnected, sfs is null and this block stops
                // running. Its own early returns leave sfs set, so the check can fire again on
                // later frames.
                HandleConnectionLost();
            }

            // handling when request timeout
            requestTimeOut = FightScreen.IsMultiplayBattle() 
                ? GameConstants.BATTLE_REQUEST_TIME_OUT 
                : GameConstants.REQUEST_TIME_OUT;

            // The weak-connection overlay only appears for a request that has been slow for a
            // while, never during a server switch.
            if (GameConstants.ENABLE_WEAK_CONNECTION && !isSwitchingSFSServer && requestServing
                    && Time.time > requestStartTime + GameConstants.WEAK_CONNECTION_TIME_SECONDS
                    && Global.isScreenLoaded
                )
            {
                // Global.isWeakConnection stays true until the next extension response clears it.
                Global.isWeakConnection = true;
                Director.Instance.screenDim.ShowWeakConnection();
            }
            // if the SFS sent request to the server, but the time is out -> check several times for reconnect
            // - if reconnect, resend the current request
            // - if not, handle out of sync
            if (!isSwitchingSFSServer && !isRestarting && !isWaitingForRestart && requestServing
                        && Time.time > requestStartTime + requestTimeOut
                        && Director.Instance != null
                        // not to switch SFS if being paused
                        && !Director.Instance.justBecomeActive
                )
            {
                // try : ping google -> if success -> resend current request
                if (!pingingGoogle && !isRestarting && !isWaitingForRestart)
                {
                    // One timeout is counted per ping round, because pingingGoogle stays true
                    // until that round is resolved.
                    numFailedRequests ++;

                    pingingGoogle = true;
                    // The result comes back later through UpdatePingGoogleStatus. Until then this
                    // block only waits.
                    InternetChecker.PingGoogle();
                }
                else if (finishedPingGoogle)
                {
                    // From here the round is resolved using the recorded result.
                    Debug.Log ("finishedPingGoogle");
                    // With no internet, the connection is dropped for good either when resets are
                    // enabled or after MAX_RESET_CONNECTION_TIME failed requests in a row.
                    if ((!pingGoogleSuccessed && GameConstants.SHOULD_RESET_CONNECTION)
                    || (!pingGoogleSuccessed && numFailedRequests >= GameConstants.MAX_RESET_CONNECTION_TIME))
                    {
                        if (!isRestarting && !isWaitingForRestart)
                        {
                            // The ping state is cleared before the alert, so a later connection
                            // starts a fresh round.
                            pingingGoogle = false;
                            finishedPingGoogle = false;
                            pingGoogleSuccessed = false;

                            connectionLostLog = "339 - " + (Time.time > requestStartTime + requestTimeOut) + " | " + (numFailedRequests == 1)
                                + "|| start: " + requestStartTime +"||crt: "+ Time.time
                                    +" Splash: " + Director.Instance.IsSplashScreen() 
                                    + " | Game: " + Global.isOnGameScreen
                                    + " | Fight: " + Global.isOnFightScreen
                                    + " || crequest: " + currentRequest.requestData.GetInt("commandId")
                                    + " || tried: " + numFailedRequests
                                    + " | platform: " + Global.platform;
                            Debug.Log("##### " + connectionLostLog);

                            // HandleConnectionLost resets the queue and disconnects, and
                            // WaitForRestart blocks any further alert from this block.
                            HandleConnectionLost();
                            WaitForRestart();

                            // The counter restarts only on this give-up path. A silent reconnect
                            // keeps it until the reload callback or the next response.
                            numFailedRequests = 0;
                        }
                    }
                    else if ((!FightScreen.IsMultiplayBattle() && GameConstants.SHOULD_RESET_CONNECTION)
                    || GameConstants.SHOULD_RESET_CONNECTION_IN_FIGHT)
                    {
                        // A pending restart wins over a reconnect, so nothing is switched while an
                        // alert is showing.
                        if (!IsWaitingForRestart())
                        {
                            Debug.Log("###################### Reconnect in silence");
                            shouldReconnectInSilence = true;
                            // mark the time a reconnect process starts
                            reconnectStartTime = Time.realtimeSinceStartup;
                            // SwitchSFSServer disconnects the old client and connects a new one.
                            // The switch flag blocks sending until the new login, which then calls
                            // ResentCurrentRequest.
                            SwitchSFSServer();
                            // Re-queuing must happen before the fields below are cleared, because
                            // it reads currentRequest.
                            HandleServerRequest(currentRequest, true);
                            // The slot is freed, so the re-queued copy can be sent once the new
                            // connection is ready.
                            currentRequest = null;
                            callbackHandler = null;
                            requestServing = false;
                        }
                    }
                    else
                    {
                        // Reached when the internet answered but no reset rule applies, for
                        // example when resets are turned off outside a fight.
                        if (!isRestarting && !isWaitingForRestart)
                        {
                            // slow network: extend the request wait time and try again
                            Debug.Log("######## Extent wait time");
                            // Restarting the window gives the request another full requestTimeOut
                            // before the next ping round.
                            requestStartTime = Time.time;
                            pingingGoogle = false;
                            finishedPingGoogle = false;
                            pingGoogleSuccessed = false;
                        }
                    }
                }
            }
        }
	}
	
    /// <summary>
    /// Runs after logging in to a new server during a silent reconnect. isReconnecting is true only
    /// while this method runs, so only the requests built here carry the reconnect flags.
    /// </summary>
    void ResentCurrentRequest()
    {
        Debug.Log("ResentCurrentRequest----");
        // The interrupted request was already put back on top of the queue in Update, so its slot
        // is cleared here.
        requestServing = false;
        callbackHandler = null;
        currentRequest = null;
        
        // The timeout window starts again for the requests sent from here.
        requestStartTime = Time.time;
        
        isReconnecting = true;
        // Moves the client-time anchor forward by the time spent reconnecting, so queued requests
        // report a consistent elapsed time.
        ServerRequestQueue.UpdateAndroidHackTimeStampAfterReconnect(Time.realtimeSinceStartup - lastGetHackServerTime);
        
        // If the first queued request is already a full load, it is enough by itself. Otherwise
        // the player's data is reloaded on top of the queue before anything else.
        if (ServerRequestQueue.FirstRequestTypeOnQueue() == (int)ClientUserRequestCommandId.PRELOAD_DATA)
        {
            // A queued full load is sent as it is, and AccountManager then logs back into the
            // clan.
            HandleServerRequest();
            AccountManager.Self.LoginClanImmediate();
        }
        else
        {
            // The reload is queued on top. Its reply goes through HandleLoadCommand to
            // LoadUserDataAfterReconnectCallback, which also logs back into the clan.
            SFSConnector.Self.LoadUserDataAfterReconnect((string)AccountManager.userId, gameObject, "LoadUserDataAfterReconnectCallback", "LoadUserDataAfterReconnectError");    
        }
                
        // Requests built or sent after this point no longer carry the reconnect flags.
        isReconnecting = false;
    }  

    /// <summary>
    /// The accId argument is not used. The request is always built with this connector's userId.
    /// </summary>
    public void LoadUserDataAfterReconnect(string accId
                                        , GameObject handler
                                        , string theDataCallback
                                        , string theErrorCallback
                                        )
    {
        // The reconnect flag is also added here because isReconnecting is true while
        // ResentCurrentRequest runs.
        ISFSObject request = GetExtensionRequestSendObject((int)ClientUserRequestCommandId.PRELOAD_DATA, userId);
        request.PutBool("isYourself", true);
        request.PutUtfString("opponentId", string.Empty);
        // 63 means all six layout bits, so every layout is reloaded.
        request.PutInt("layoutFlags", (int)GAMESTATE_LAYOUTS.GAMESTATE_LAYOUTS_123);
        // isReconnect is put explicitly, so the flag is present even if this method is called
        // outside ResentCurrentRequest.
        request.PutBool("isReconnect", true);

        // Queued on top, so it is sent before anything already waiting. HandleServerRequest tries
        // to send it at once because the serving flag was cleared just before.
        HandleServerRequest(
            new ServerRequest(
                ServerRequest.Type.EXTENSION,
                USER_SERVICE,
                request,
                handler,
                theDataCallback,
                theErrorCallback,
                false
            )
            , true //queue on top
        );
    }

    void LoadUserDataAfterReconnectCallback(JSONObject gameData)
    {
        // HandleLoadCommand has already applied the account fields from the same reply and skipped
        // the shield and currency updates for this callback name.
        Debug.Log("LoadUserDataAfterReconnectCallback****************////");
        // check if the reconnect has timed out
        if (Time.realtimeSinceStartup - reconnectStartTime >= GameConstants.MAX_RECONNECT_WAIT_SECONDS)
        {
            connectionLostLog = "OnConnectionLost line 376 - error: reconnectStartTime: " + reconnectStartTime + " | currentTime: " + Time.realtimeSinceStartup + " | isGame: " + Global.isOnGameScreen + " | isFight: " + Global.isOnFightScreen + " | platform: " + Global.platform;
            Debug.Log("##### " + connectionLostLog);
            // If the reconnect took too long, the data is not trusted, and the normal
            // lost-connection alert runs.
            HandleConnectionLost();
            WaitForRestart();
        }
        else
        {
            // Donated clan units are refreshed only on your own loaded village.
            if (Global.isOnGameScreen && !Global.isViewingOther && Global.isScreenLoaded && !Global.loadingOpponent)
            {
                JSONObject clanUnitJson = gameData.GetObject("clanUnits");
                if (clanUnitJson != null)
                {
                    ClanCastle.LoadDonateUnitData(clanUnitJson);
                }
            }
            
            // The clan login is sent only when the reload arrived in time.
            AccountManager.Self.LoginClanImmediate();
            
            // Clearing the counter means that later timeouts start counting from zero again.
            numFailedRequests = 0;
        }
        // Zero means that no reconnect is in progress.
        reconnectStartTime = 0f;
    }

    /// <summary>
    /// Any error in the reload gives up the silent reconnect and raises the lost-connection alert.
    /// </summary>
    void LoadUserDataAfterReconnectError(int error)
    {
        reconnectStartTime = 0f;
        connectionLostLog = "OnConnectionLost line 376 - error: " + error + " | isGame: " + Global.isOnGameScreen + " | isFight: " + Global.isOnFightScreen + " | platform: " + Global.platform;
        Debug.Log("##### " + connectionLostLog);
        HandleConnectionLost();
        WaitForRestart();
    }

    /// <summary>
    /// Disconnecting on purpose produces a MANUAL lost event, which OnConnectionLost ignores.
    /// Setting sfs to null stops Update from processing events or detecting drops until Connect
    /// runs again.
    /// </summary>
    public void Disconnect ()
	{
        //Do not reset all internal states -> to continue re-connecting with SendNextRequest which is invoked on HandleOutOfSync
		if(sfs!=null && sfs.IsConnected)
            sfs.Disconnect ();
        // Null is set even when the client was already disconnected, so IsConnected and
        // IsStillConnected both report false.
        sfs = null;
    }
    
	void OnConnectionLost (BaseEvent e)
    {
        // The reason string decides the branch below. MANUAL and KICK are the two reasons handled
        // specially.
        Debug.Log("Connection is lost, reason:" + (string)e.Params["reason"]);
        // During maintenance the alert and restart are already handled, so the drop is ignored.
        if (isOnMaintainance)
        {
            return;
        }
        
        // Drops caused by this code are ignored: a manual disconnect, a server switch, or any drop
        // in web-admin mode.
        if (!AccountManager.isWebAdmin && !isSwitchingSFSServer && (string)e.Params["reason"] != SFSConnectionLostReason.MANUAL)
        {                      
            // A KICK means another device logged in with the same account.
            if ((string)e.Params["reason"] == SFSConnectionLostReason.KICK)
            {
                if (!IsWaitingForRestart())
                {
                    // Logging reads the server time, which throws before the first ServerTime
                    // arrives. The catches keep the kick flow going in that case.
                    try
                    {
                        Singleton<LogManager>.Instance.WriteLog(LogType.SELF_KICK, GetCurrentServerTime());
                    }
                    catch (System.ArgumentNullException exception)
                    {
                        Debug.LogError("Purchase ArgumentNullException " + exception.ToString());
                    }
                    catch (Exception exception1)
                    {
                        Debug.LogError("Purchase Second ArgumentNullException " + exception1.ToString());
                    }
                    // On the game screen the alert is shown now. While a screen is loading, it is
                    // shown half a second later.
                    if (Director.Instance.IsGameScreen())
                    {
                        HandleSessionOverwritten();
                    }
                    else //if being loaded
                    {
                        Invoke("HandleSessionOverwritten", 0.5f);
                    }
                    // The restart is marked as pending at once, so no other drop path shows an
                    // alert during the delay.
                    WaitForRestart();
                }
            }
            else
            {				
                // Any other unexpected reason goes to the lost-connection alert, once per pending
                // restart.
                if (!IsWaitingForRestart())
                {
                    connectionLostLog =  "OnConnectionLost line 376 - " + (string)e.Params["reason"] + " | isGame: " + Global.isOnGameScreen + " | isFight: " + Global.isOnFightScreen + " | platform: " + Global.platform;
                    Debug.Log("##### " + connectionLostLog);
                    HandleConnectionLost();
                    WaitForRestart();
                }
            }
		}
    }
    
    /// <summary>
    /// Logging only. The client's own retry needs no action here.
    /// </summary>
    void OnConnectionRetry (BaseEvent e)
    {
		Debug.Log("OnConnectionRetry#####################");
	}
    
    /// <summary>
    /// Logging only. A resumed connection needs no action here.
    /// </summary>
    void OnConnectionResume (BaseEvent e)
    {
        Debug.Log("OnConnectionResume%%%%%%%%%%%%%%%%%%%%%%%%");
    }

    public bool IsUsingBluebox ()
    {
        return (sfs != null && sfs.IsConnected && (sfs.ConnectionMode == "HTTP"));
    }
    
    /// <summary>
    /// Both branches do the same thing. The alert text comes from the localization either way.
    /// </summary>
    public void HandleInvalidVersion()
    {
        if (Localization.hasTextFile)
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                // Non-Android platforms show nothing here, so the outdated client just stays on
                // its current screen.
                CustomAlertManager.alertButtonClickedEvent += UpdateGameVersion;
                MyAndroidPlugins.ShowAlert(Localization.instance.Get("InvalidVersion_Title"),
                    Localization.instance.Get("InvalidVersion_Update"),
                    Localization.instance.Get("TextUpdateNow"));
            }
        }
        else
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                CustomAlertManager.alertButtonClickedEvent += UpdateGameVersion;
                MyAndroidPlugins.ShowAlert(Localization.instance.Get("InvalidVersion_Title"),
                    Localization.instance.Get("InvalidVersion_Update"),
                    Localization.instance.Get("TextUpdateNow"));
            }
        }
    }
    /// <summary>
    /// The alert stays subscribed until a confirming button is pressed, so a cancel leaves the
    /// update alert active.
    /// </summary>
    void UpdateGameVersion(string confirm)
    {
        // Any of these three confirm labels opens the store. Other buttons leave the handler
        // subscribed.
        if (confirm == Localization.instance.Get("TextYes") || confirm == Localization.instance.Get("Settings_BtnOk") || confirm == Localization.instance.Get("TextUpdateNow"))
        {
            CustomAlertManager.alertButtonClickedEvent -= UpdateGameVersion;
            // The URL was stored either from the load-balancer reply or from a force-update event.
            Application.OpenURL(ServerConfig.Instance.GetAppStoreUrl());
        }
    }
    /// <summary>
    /// Restarting, bundle downloads, maintenance and the splash screen skip the alert. On the
    /// splash screen the next connection is made quietly instead.
    /// </summary>
    void HandleConnectionLost()
    {
        if (AccountManager.isWebAdmin || isRestarting || BundleManager.downloadingBundles || Director.Instance.IsSplashScreen() || isOnMaintainance)
        {
            // The splash-screen case only records that the next Connect must keep the queue and
            // skip Manager.Init.
            shouldReconnectInSilence = Director.Instance.IsSplashScreen(); //Silently Reconnect at Splash screen
            return;
        }

        // Clears the queue and the connection flags before logging, so nothing new is sent during
        // the alert.
        ResetAll();

        // Assumes a server time was already received. Reading it otherwise throws.
        DateTime serverTime = SFSConnector.GetCurrentServerTime();
		// A drop seen just after returning to the foreground is not logged or pinged as a real
		// failure.
		if (Director.Instance != null && !Director.Instance.justBecomeActive)
		{
			Singleton<LogManager>.Instance.WriteLog (LogType.LOST_CONNECTION, serverTime, connectionLostLog);
		    InternetChecker.PingServer(serverTime, connectionLostLog);
		}

        // With a forced restart pending, the alert is skipped and the restart starts at once.
        if (shouldRestartImmediately)
        {
            // A forced restart skips the alert, and RestartGame's own guard keeps it to one
            // restart.
            RestartGame(Localization.instance.Get("TextYes"));
            return;
        }
       
       // Disconnecting sets sfs to null, so Update stops watching this connection while the alert
       // is open.
       Disconnect();
        if (Application.platform == RuntimePlatform.Android)
        {
            // Only Android shows an alert. Elsewhere sfs stays null, and
            // HandleApplicationWillEnterForeground restarts the game when it is next called.
            CustomAlertManager.alertButtonClickedEvent += RestartGame;
            MyAndroidPlugins.ShowAlert(Localization.instance.Get("ConnectionLost_Title"),
            Localization.instance.Get("TextReload"),
            Localization.instance.Get("TextYes"));
        }
        // The log text has been used, so it is cleared for the next drop.
        connectionLostLog = string.Empty;
    }

    /// <summary>
    /// Handles a server-declared mismatch. Unlike HandleConnectionLost, it disconnects before
    /// checking for a forced restart and writes no log, and its callers mark the restart as pending
    /// themselves.
    /// </summary>
    public void HandleOutOfSync()
    {
        // Web admin and a running restart skip this, so a second out-of-sync report during a
        // restart does nothing.
        if (AccountManager.isWebAdmin || isRestarting)
            return;
        ResetAll();

        // Disconnect runs before the alert, so no further responses arrive while it is shown.
        Disconnect();
        if (shouldRestartImmediately)
        {
            RestartGame(Localization.instance.Get("TextYes"));
            return;
        }
        if (Application.platform == RuntimePlatform.Android)
        {
            CustomAlertManager.alertButtonClickedEvent += RestartGame;
            MyAndroidPlugins.ShowAlert(Localization.instance.Get("TextOutOfSync"),
                Localization.instance.Get("TextReload"),
                Localization.instance.Get("TextYes"));
        }
    }
    
    /// <summary>
    /// Same steps as HandleOutOfSync but with another device's session message. It runs after a
    /// KICK drop, either at once or after a delay.
    /// </summary>
    void HandleSessionOverwritten()
    {
        if (AccountManager.isWebAdmin || isRestarting)
            return;

        // The queue is cleared, so nothing from this session is sent again.
        ResetAll();

        Disconnect();
        if (shouldRestartImmediately)
        {
            RestartGame(Localization.instance.Get("TextYes"));
            return;
        }

        if (Application.platform == RuntimePlatform.Android)
        {
            CustomAlertManager.alertButtonClickedEvent += RestartGame;
            MyAndroidPlugins.ShowAlert(Localization.instance.Get("ConnectionLost_Title"),
                Localization.instance.Get("ConnectionLost_AnotherDeviceConnecting"),
                Localization.instance.Get("BtnReload")
                );
        }
    }

    /// <summary>
    /// A handshake that fails schedules the connection-failed alert. A successful one logs in with
    /// a signed payload.
    /// </summary>
    private void OnConnection (BaseEvent e) {
		if ((bool)e.Params ["success"]) {
            Debug.Log("Successfully Connected:" + userId + " " + IsUsingBluebox());
			
			//Set targetGame to Game
			ISFSObject logInfo = new SFSObject ();
			// The same mtime value goes into the login payload and into the signature input.
			string mtime = DateTime.Now.Ticks.ToString ();
			// The SFS and build versions let the server judge the client version at login.
			logInfo.PutInt("sfsVersion", ServerConfig.Instance.GetSFSVersion());
			logInfo.PutUtfString ("version", ServerConfig.Instance.GetBuildNumber ());
			logInfo.PutBool("isWebPlayer", AccountManager.isWebAdmin);
			logInfo.PutUtfString ("mtime", mtime);
			// The device id and platform are sent with every login.
			logInfo.PutUtfString("deviceUID", SystemInfo.deviceUniqueIdentifier);
			logInfo.PutUtfString("platform", Global.platform);
			// Random.Range with int arguments excludes the upper bound, so the index is always 1
			// or 2. It is sent with the signature so the server can check it the same way.
			int index = UnityEngine.Random.Range(1,3);
			string stringEncrypt = ck.ChuKy(userId,mtime,index);

            // no signature could be created
            if (stringEncrypt == null)
            {
                CancelInvoke("HandleConnectionFailed");
                Invoke("HandleConnectionFailed", 5f);
                
                WaitForRestart();
                return;
            }

			// The signature and the index it was made with travel together.
			logInfo.PutUtfString ("chuky", stringEncrypt);
			logInfo.PutInt("index", index);

            if (AccountManager.isWebAdmin)
            {
                // insaneId is sent only in web-admin mode.
                logInfo.PutInt("insaneId", AccountManager.insaneId);

                // Web admin logs in with an empty username. The server identifies it by insaneId.
                sfs.Send(new LoginRequest(string.Empty, ServerConfig.Instance.GetZonePassword(), ServerConfig.Instance.GetZoneName(), logInfo));
            }
            else
            {
                // The zone name and password come from ServerConfig. The result arrives as a LOGIN
                // or LOGIN_ERROR event.
                sfs.Send (new LoginRequest (userId, ServerConfig.Instance.GetZonePassword(), ServerConfig.Instance.GetZoneName(), logInfo));
            }
		} else {
            // A failed handshake takes the same delayed-alert path as a missing server.
            CancelInvoke("HandleConnectionFailed");
            Invoke("HandleConnectionFailed", 5f);
            
            WaitForRestart();
		}
	}

    /// <summary>
    /// Lets the next HandleConnectionFailed show its alert even while a restart is running.
    /// </summary>
    public void ForceHandleConnectionFailed()
    {
        forceHandleConnectionFailed = true;
    }

    /// <summary>
    /// While a restart is running, failure alerts are ignored unless ForceHandleConnectionFailed
    /// was called first. The force flag is used once and then cleared.
    /// </summary>
    public void HandleConnectionFailed()
    {
        if (isRestarting && !forceHandleConnectionFailed)
            return;

        // The force flag is used by this call only.
        forceHandleConnectionFailed = false;
        // Clearing isRestarting lets the alert's RestartGame start a new restart. RestartGame
        // refuses while it is set.
        isRestarting = false;

        // Web admin has no alert, so it stops after clearing the restart state.
        if (AccountManager.isWebAdmin)
            return;

        // Clears the queue and the flags before the alert, so a retry starts clean.
        ResetAll();

        if (shouldRestartImmediately)
        {
            RestartGame(Localization.instance.Get("TextYes"));
            return;
        }

        // The localized alert is only shown when a language text file is present. Otherwise it
        // falls back to fixed English text.
        if (TextFileManager.Exist("English") || TextFileManager.Exist("Arab"))
        {
            // Localization is initialised before the alert texts are read.
            Localization.instance.Init();
            if (Application.platform == RuntimePlatform.Android)
            {
                CustomAlertManager.alertButtonClickedEvent += RestartGame;
                MyAndroidPlugins.ShowAlert(Localization.instance.Get("SFSConnector_ConnectionError"),
                    Localization.instance.Get("SFSConnector_ConnectionErrorInfo"),
                    Localization.instance.Get("SFSConnector_BtnTryAgain"));
            }
        }
        else
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                CustomAlertManager.alertButtonClickedEvent += RestartGame;
                // "Try Again" is one of the English literals that RestartGame accepts, so this
                // fallback button still restarts.
                MyAndroidPlugins.ShowAlert("Connection Error", "Unable to connect with server. Check your internet connection and try again.", "Try Again");
            }
        }
    }

    /// <summary>
    /// A new player gets a game built from the login reply, a returning player loads after a delay,
    /// and a login during a server switch only re-sends the interrupted work.
    /// </summary>
    void OnLogin (BaseEvent e)
    {
		Debug.Log("Logged In: " + (User)e.Params ["user"]);	
		ISFSObject data = (ISFSObject)e.Params ["data"];
		// Login errors sent inside a successful LOGIN event go through the general error handler.
		int errorCode = data.GetInt ("errorCode");
		if (errorCode != (int)ServerError.Code.OK)
        {
			HandleServerError (data, errorCode);
			return;		
		}

        // Web admin skips session setup and applies the load data straight away.
        if (AccountManager.isWebAdmin)
        {
            // Web admin takes the server clock from the login reply before it applies the load
            // data.
            serverTime = Utils.ConvertStringToTime(data.GetUtfString("ServerTime"));
            lastGetServerTime = Time.realtimeSinceStartup;

            HandleLoadCommand(data);
        }
        else
        {
            // The token is taken in both branches below, and every later extension request carries
            // it.
            token = data.GetUtfString("token");

            // A normal login starts the game. A login during a server switch only re-sends the
            // pending requests.
            if (!isSwitchingSFSServer)
            {
                // IsNewGame reports this value to other components.
                isNewGame = data.GetBool("isNewUser");
                // The client address reported by the server is stored on AccountManager.
                AccountManager.userIP = data.GetUtfString("clientIp");

                // Anchors the client-passed-time sent with later requests to this login.
                lastGetHackServerTime = Time.realtimeSinceStartup;
                
                if (isNewGame)
                {
                    // For a new player the current screen is cast to SplashScreen to clear its
                    // language choice.
                    AccountManager.ResetGame();
                    (Director.Instance.currentScreen as SplashScreen).selectedLanguage = false;

                    // The server clock is anchored here only for a new player. A returning player
                    // gets it from the first extension response.
                    serverTime = Utils.ConvertStringToTime(data.GetUtfString("ServerTime"));
                    lastGetServerTime = Time.realtimeSinceStartup;

                    // The server assigns the new player's id, which replaces the empty id used to
                    // log in.
                    userId = data.GetUtfString("userId");
                    // The starting village arrives as bytes of JSON text.
                    byte[] gameDataBytes = data.GetByteArray("gameState");
                    string gameStateStr = Utils.FromByteArray(gameDataBytes);
                    JSONObject gameData = JSONObject.Parse(gameStateStr);
                    // AccountManager builds the new game from this state and the new id.
                    AccountManager.Self.HandleNewGame(gameData, userId);
                    AccountManager.SetLocale(data.GetUtfString("locale"));
                    HUDUser.Instance.SetShieldActiveTimeFromString(data.GetUtfString("shieldActiveTime"));
                    // GetCurrentServerTime works here because serverTime was set just above.
                    AccountManager.SetLastLoginTime(SFSConnector.GetCurrentServerTime());
                }
                else
                {
                    // A returning player skips the chapter start.
                    ChapterManager.IsFirstStart = false;
                    // A returning player's load command is sent after a short delay instead of at
                    // once.
                    Invoke("SendLoadCommandWithDelay", GameConstants.SEND_LOAD_COMMAND_DELAY_SECONDS);
                }

                // Sending can begin once login is marked and the switch flag is clear.
                isLoggedIn = true;
                isSwitchingSFSServer = false;
            }
            else
            {
                isSwitchingSFSServer = false;
                // The hack-time anchor is reset for the new session, and ResentCurrentRequest then
                // shifts the queued requests by the gap.
                lastGetHackServerTime = Time.realtimeSinceStartup;

                // The delay gives the rooms time to be joined again before the interrupted request
                // is re-sent.
                Invoke ("ResentCurrentRequest", GameConstants.RECONNECT_RESENT_REQUEST_DELAY); // wait for re-join room success
            }
        }
        // The mute list is cleared on every login, including server switches.
        TextFileManager.ClearMutePlayers();        
    }

    /// <summary>
    /// Called through Invoke from OnLogin, it hands the returning player's load over to
    /// AccountManager.
    /// </summary>
    void SendLoadCommandWithDelay()
    {
        AccountManager.Self.Init();
	}

    void OnLoginError (BaseEvent e)
    {
        // The raw code and message are logged before the message is parsed.
        Debug.Log("LogIn error: " + e.Params["errorCode"] + " " + e.Params["errorMessage"]);

        // If the error message cannot be parsed, the default code is used, which leads to the
        // out-of-sync flow.
        int errorCode = (int)ServerError.Code.E9999;
        try
        {
            JSONObject jsonObject = JSONObject.Parse(e.Params["errorMessage"].ToString());
            errorCode = jsonObject.GetInt("errorCode");
        }
        catch (Exception)
        {
            errorCode = (int)ServerError.Code.E9999;
        }
        // Every login error other than a server restart ends in the out-of-sync restart.
        switch (errorCode)
        {
            // A server restart is passed to AccountManager as a load error when it exists.
            // Otherwise it is handled as out of sync.
            case (int)ServerError.Code.E107x_SERVER_HAS_RESTART:
                if (AccountManager.Self != null)
                {
                    AccountManager.Self.SendMessage("LoadErrorCallback", (int)AccountManager.LoadErrorType.SERVER_RESTART);
                }
                else
                {
                    HandleServerError(null, (int) ServerError.Code.OUT_OF_SYNC);
                }
                break;
            default:
                HandleServerError(null, (int)ServerError.Code.OUT_OF_SYNC);
                break;
        }
    }

	/// <summary>
	/// Records the joined room. The free and clan rooms are told apart only by group id.
	/// </summary>
	void OnJoinRoom (BaseEvent e)
    {
        Room room = (Room)e.Params ["room"];
        // Any successful join enables chat sending.
        joinedRoom = true;

        // Any room outside the free-clan group is taken as the clan room.
        if (room.GroupId != FREE_CLAN_GROUP_ID) { //tribe chat
            // The clan room is kept so tribe chat can be addressed to it.
            realClan = room;
            joinedClan = true;

            // A clan room joined while the account has no clan makes the account take the clan
            // from the room name.
            if (!AccountManager.HasJoinedClan())
            {
                // The clan id is the room name without its first four characters, so clan room
                // names must be at least four characters long. A room named "abcd1234" gives clan
                // id "1234".
                AccountManager.SetClanInfo (room.Name.Substring(4, room.Name.Length-4), (int)JSONClanRole.Member);
                AccountManager.SaveClanId();
                AccountManager.Self.showFlyingText = true;
                // The flying-text flag is set first, so the clan login that follows can show its
                // message.
                AccountManager.Self.LoginClan();
            }
        } else { //free chat for all players
            // The free room is kept for public chat.
            freeClan = room;
        }
    }

    /// <summary>
    /// Returns the free room's name, or "UNKNOWN" when it has not been joined.
    /// </summary>
    public string GetFreeRoomName()
    {
        if (freeClan != null)
            return freeClan.Name;
        return "UNKNOWN";
    }

    public void SendPublicMessage(string message, bool isTribeChat = true)
	{
        // The message is shown locally right away, from the same JSON that is sent, instead of
        // waiting for it to come back from the server.
        string preCreatedMessage = ClanMessage.CreateString(message, isTribeChat);
        
        // Public messages carry only the text and the chat choice. HandleServerRequest picks the
        // room when it sends.
        ISFSObject request = new SFSObject();
        
        request.PutUtfString("message", preCreatedMessage);
        request.PutBool("isTribeChat", isTribeChat);

        // No handler or callbacks are given, because chat gets no reply.
        HandleServerRequest(
            new ServerRequest(
                ServerRequest.Type.PUBLIC_MESSAGE,
                null,
                request,
                null,
                null,
                null,
                false
            )
        );

        // The local row is added even if the message is later dropped because no room has been
        // joined.
        UIClanChat.Instance.AddNewRow(JSONObject.Parse(preCreatedMessage), false, isTribeChat);
    }

    /// <summary>
    /// Both join flags are cleared on any join error, including a failure on the free room.
    /// </summary>
    void OnJoinRoomError (BaseEvent e) {
		Debug.Log("Joinroom Error:" + e.Params ["errorCode"] + " " + e.Params ["errorMessage"]);
        joinedRoom = false;
        joinedClan = false;
    }

    void OnPublicMessage (BaseEvent e) {
        // Public messages carry JSON text under message. The war battle log also comes in the data
        // object.
        JSONObject data = JSONObject.Parse(e.Params["message"].ToString());
        // type is read as a JSON number and cast, while eventType is read as an int.
        ClanMessage.Type messageType = (ClanMessage.Type)(int)data.GetNumber("type");
        ClanMessage.EventType eventType = (ClanMessage.EventType)data.GetInt("eventType");

        // Clan-war events are handled on any screen. Ordinary chat only on the game, view-other or
        // replay screens.
        if (messageType == ClanMessage.Type.CLANWAR_EVENT)
        {
            // Event types with no case are ignored.
            switch (eventType)
            {
                case ClanMessage.EventType.PREPARATION_START:
                    {
                        Debug.Log("=============== Matched a clan =============");
                        // While viewing an old war, live war events must not overwrite the war
                        // shown on screen.
                        if (TribeWarManager.Instance != null && !TribeWarManager.Instance.isViewingOldWar)
                        {
                            // The match details are stored on TribeWarManager, and the search
                            // screen shows them if it is open.
                            TribeWarManager.Instance.matched_clan_id = data.GetString("clanId");
                            TribeWarManager.Instance.matched_clan_name = data.GetString("name");
                            TribeWarManager.Instance.matched_clan_symbol = data.GetInt("symbol");
                            TribeWarManager.Instance.seaching_war_size = data.GetInt("size");
                            TribeWarManager.Instance.matched_server_time = Utils.ConvertStringToTime(data.GetString("matchedTime"));
                            if (UITribeWarSearch.Instance != null)
                            {
                                UITribeWarSearch.Instance.UpdateMatchedWarResult();
                            }
                        }
                        break;
                    }
                case ClanMessage.EventType.BATTLE_DAY:
                    {
                        Debug.Log("=============== Battle Day =============");
                        if (TribeWarManager.Instance != null && !TribeWarManager.Instance.isViewingOldWar)
                        {
                            // The war status changes even when no map is open, so a map opened
                            // later shows battle day.
                            TribeWarManager.Instance.warStatus = WarReference.Status.BATTLE_DAY;

                            if (UITribeWarMap.Instance != null && UITribeWarMap.Instance.IsOpen())
                            {
                                if (UIPopupTribeSelectFriendly.Instance != null && UIPopupTribeSelectFriendly.Instance.isActive)
                                {
                                    UIPopupTribeSelectFriendly.Instance.CloseUI();
                                }

                                // The open war map is reloaded so it shows the battle-day state.
                                UIManager.Instance.GetWarMap();

                                // Battle day resets the counter only for participants, and
                                // spectators keep theirs.
                                if (!UITribeWarMap.IsSpectator())
                                {
                                    // Battle day resets the war attack count for participants.
                                    // Spectators keep their count.
                                    AccountManager.warAttackUsed = 0;
                                    UIManager.Instance.DisplayRemainingWarAttacksNumber();
                                }
                            }
                            else if (Director.Instance.IsGameScreen() && UIManager.Instance != null)
                            {
                                // Without the map open, the game screen resets the counter and
                                // shows it the same way.
                                AccountManager.warAttackUsed = 0;
                                UIManager.Instance.DisplayRemainingWarAttacksNumber();
                            }
                        }
                        break;
                    }
                case ClanMessage.EventType.DONATE_MSG_CHANGED:
                    {
                        // Changes to a member's donation request update the stored war data and
                        // the open popup for that member.
                        if (TribeWarManager.Instance != null && !TribeWarManager.Instance.isViewingOldWar)
                        {
                            string donateMsg = data.GetString("donateMsg");
                            string memberId = data.GetString("userId");
                            // The message is stored per member, so the donate screens show the
                            // newest text.
                            TribeWarManager.Instance.UpdateDonateMessage(memberId, donateMsg);
                            if (UIPopupTribeSelectFriendly.Instance != null && UIPopupTribeSelectFriendly.Instance.isActive
                                && UIPopupTribeSelectFriendly.Instance.playerId == memberId)
                            {
                                UIPopupTribeSelectFriendly.Instance.UpdateDonateMessage(donateMsg);
                            }
                        } 
                        break;
                    }
                case ClanMessage.EventType.WAR_RECEIVE_DONATE_TROOPS:
                    {
                        if (TribeWarManager.Instance != null && !TribeWarManager.Instance.isViewingOldWar)
                        {
                            string memberId = data.GetString("memberId");
                            // TribeWarManager returns the member's updated troop data, which the
                            // open donate views show.
                            JSONObject troopData = TribeWarManager.Instance.UpdateHomeNodeDataAfterDonate(memberId, data.GetObject("troops"));
                            if (UITribeWarDonate.Instance != null && UITribeWarDonate.Instance.IsCurrentUser(memberId))
                            {
                                UITribeWarDonate.Instance.UpdateDataCallBack(troopData);
                            }
                            if (UIPopupTribeSelectFriendly.Instance != null && UIPopupTribeSelectFriendly.Instance.IsCurrentUser(memberId))
                            {
                                UIPopupTribeSelectFriendly.Instance.UpdatePopupInfo(troopData);
                            }
                        }
                        break;
                    }
                case ClanMessage.EventType.UPDATE_AFTER_BATTLE:
                    if (TribeWarManager.Instance != null && !TribeWarManager.Instance.isViewingOldWar)
                    {
                        // The battle log comes in the SFS data object, not in the JSON message
                        // text.
                        ISFSObject data2 = (ISFSObject)e.Params["data"];

                        if (TribeWarManager.Instance != null)
                        {
                            // The battle log is added to the manager and to the open map
                            // separately.
                            TribeWarManager.Instance.AddBattleLog(data2);
                        }

                        if (UITribeWarMap.Instance != null)
                        {
                            UITribeWarMap.Instance.UpdateBattleLog(data2);
                        }

                        data2 = null;
                    }
                    break;
                case ClanMessage.EventType.BATTLE_END:
                    {
                        if (TribeWarManager.Instance != null && !TribeWarManager.Instance.isViewingOldWar)
                        {
                            UnityEngine.Debug.Log("<color='red'>======= ClanMessage.EventType.WAR_ENDED =========</color>");
                            // An open map ends the war and reloads, so the final results show.
                            if (UITribeWarMap.Instance != null && UITribeWarMap.Instance.IsOpen())
                            {
                                UITribeWarMap.Instance.EndWar();
                                UIManager.Instance.GetWarMap();
                            }

                            if (Director.Instance.IsGameScreen() && UIManager.Instance != null)
                            {
                                // The game screen stops showing remaining war attacks once the war
                                // ends.
                                UIManager.Instance.HideRemainingWarAttacksNumber();
                            }
                        }
                        break;
                    }
                case ClanMessage.EventType.WAR_SEARCHING:
                    {
                        // The search popup is shown only while the war map object is active, and
                        // nextScanDuration is passed to it.
                        if (TribeWarManager.Instance != null && UITribeWarMap.Instance != null && UITribeWarMap.Instance.gameObject.activeSelf)
                        {
                            UIPopup.Instance.CloseAllNoAnimation();
                            // Other popups are closed without animation first, so the search popup
                            // is the only one shown.
                            UIPopup.Instance.SetContent(UIPopup.PopupType.TRIBE_WAR_SEARCH, null, false, data.GetInt("nextScanDuration"));
                        }
                        break;
                    }
                case ClanMessage.EventType.WAR_CANCEL:
                    {
                        // A cancel closes the search screen only when the war map is active.
                        if (TribeWarManager.Instance != null && UITribeWarMap.Instance != null && UITribeWarSearch.Instance != null && UITribeWarMap.Instance.gameObject.activeSelf)
                        {
                            UITribeWarSearch.Instance.EventClose();
                        }
                        break;
                    }
            }
        }
        else if (Director.Instance.IsGameScreen() || Global.isViewingOther || (Global.isOnFightScreen && FightScreen.isReplay))
        {
            // Chat types with no case fall to default and are added as chat rows.
            switch (messageType)
            {
                case ClanMessage.Type.CLAN_INFO_UPDATE:
                    {
                        // The clan name, symbol and join policy are stored on every allowed
                        // screen.
                        AccountManager.clanName = data.GetString("name");
                        AccountManager.clanSymbol = data.GetInt("symbol");
                        AccountManager.clanType = data.GetInt("joinPolicy");
                        // The castle and chat header are refreshed only on your own village.
                        if (ObjectManager.Instance != null && ObjectManager.Instance.clanCastle != null && Director.Instance.IsGameScreen() && !Global.isViewingOther)
                        {
                            ObjectManager.Instance.clanCastle.ShowClanInfo(AccountManager.clanSymbol);
                            UIClanChat.Instance.ShowClanInfoOnChat();
                        }
                        break;
                    }
                // Clan-leader inbox messages are ignored here.
                case ClanMessage.Type.CLAN_LEADER_INBOX:
                    break;
                default:
                    // Chat that arrives while a screen is still loading is dropped.
                    if (Global.isScreenLoaded)
                    {
                        // Free-chat messages are added without fly text, and all other chat gets
                        // it.
                        bool shouldFlyText = !(data.ContainsKey("clanGroupId") && data.GetString("clanGroupId") == SFSConnector.FREE_CLAN_GROUP_ID);
                        // The row is added as a received message, with fly text chosen above.
                        UIClanChat.Instance.AddNewRow(data, true, shouldFlyText);
                    }
                    break;
            }
        }
    }
#endregion

    /// <summary>
    /// Reports the client's own state at once, with no grace window.
    /// </summary>
    public bool IsConnected ()
    {
		return (sfs != null && sfs.IsConnected);
    }
    
    /// <summary>
    /// Unlike IsConnected, it tolerates a short drop. Update uses it to decide when a drop counts
    /// as lost.
    /// </summary>
    public bool IsStillConnected()
    {
        // With no client at all there is nothing to wait for, so this counts as lost at once and
        // not after the grace window.
        if (sfs == null)
        {
            return false;
        }
        // Any connected check puts the grace window back to zero.
        if (sfs.IsConnected)
        {
            disconnectStartTime = 0;
            return true;
        }
        // Zero means "no disconnect seen yet", so only the first disconnected call records the
        // start time. Every call that finds the client connected puts it back to zero.
        if (disconnectStartTime == 0)
        {
            disconnectStartTime = Time.time;
        }
        // The SmartFox client can report "not connected" for a short while and then recover, so a
        // drop only counts as lost once it has lasted DISCONNECT_TIMEOUT seconds. For example, if
        // the first disconnected check happens at Time.time 100, this returns true until 130 and
        // false from then on.
        return (Time.time - disconnectStartTime < DISCONNECT_TIMEOUT);
    }

	public bool IsLoggedIn ()
	{
		return isLoggedIn;
	}

    public bool IsNewGame ()
    {
        return isNewGame;
    }

    /// <summary>
    /// Called to refresh clan state. It chooses between a clan check and a chat refresh based on
    /// whether the clan room was joined.
    /// </summary>
    public void CheckConnection ()
    {
        // Without a clan room the client checks for clan changes. With one it refreshes chat.
        if (!joinedClan)
        {
            AccountManager.Self.CheckClanChange();
        }  
        else
        {
            UIClanChat.Instance.ShowClanInfoOnChat(); 
            AccountManager.Self.LoadClanMessages();
        }
    }

    #region SFS_SEND_MESSAGES

    /// <summary>
    /// Only one extension request is in flight at a time. New requests are queued, and the head of
    /// the queue is sent only when connected, not switching servers, not purchasing and not already
    /// serving. A call with no argument just tries to send the next queued request.
    /// </summary>
    void HandleServerRequest (ServerRequest newRequest = null, bool shouldRequestImmediately = false)
    {
        // Application.genuine is false when the installed build has been altered. In that case the
        // game goes straight to the out-of-sync flow and nothing is sent.
        if (!Application.genuine)   //will still process in editor
        {
            Singleton<LogManager>.Instance.WriteLog (LogType.OUT_OF_SYNC, GetCurrentServerTime(), "Out Of Sync - line 849 HandleServerRequest");
            // The request passed in is never queued in this case, so its callback never fires.
            HandleOutOfSync();
            return;
        }

        // will queue on top in following cases:
        // - requeuing current request because of time out
        // - request user login clan on reconnecting
        if (newRequest != null)
        {
            // Queuing on top puts the request ahead of everything already waiting. It is used for
            // saves, the reconnect reload and re-sending a timed-out request, so these run before
            // older requests.
            if (shouldRequestImmediately)
            {
                ServerRequestQueue.QueueOnTop(newRequest);
            }
            else
            {
                ServerRequestQueue.Queue(newRequest);
            }
        }

        // when switch sfs server, need to wait for finish reconnect
        if (!isSwitchingSFSServer && !Global.isPurchasing && IsConnected () && !requestServing)
        {
            // Dequeue takes the head. It is null on an empty queue, which is handled in the else
            // below.
            currentRequest = ServerRequestQueue.Dequeue();
            
            // A request is only taken when nothing is serving, so there is never more than one
            // extension request in flight.
            if (currentRequest != null)
            {
                // Requests built before the reconnect did not get these flags from
                // GetExtensionRequestSendObject, so they are added here at dequeue time.
                if (isReconnecting)
                {
                    currentRequest.requestData.PutBool("isReconnect", isReconnecting);
                    currentRequest.requestData.PutBool("isFight", Global.isOnFightScreen);
                }

                // Each send pushes the keep-alive ping back by a full interval, so a ping is only
                // sent after that long with no other traffic.
                CancelInvoke("Ping");
                Invoke("Ping", GameConstants.PING_INTERVAL_SECONDS);

                // Only the two request types have cases. Any other type would leave currentRequest
                // set without a send.
                switch (currentRequest.type)
                {
                    // Chat needs no reply, so it never sets requestServing.
                    case ServerRequest.Type.PUBLIC_MESSAGE:
                        // Chat is fire-and-forget. When no room has been joined the message is
                        // dropped, but the queue still advances through the recursive call below.
                        if (joinedRoom) //only send chat if joined the room
                        {
                            // Tribe chat goes to the clan room only if one was joined. Otherwise
                            // the message falls back to the free room, including tribe-chat
                            // messages sent while the clan room is not joined.
                            if (joinedClan && currentRequest.requestData.GetBool("isTribeChat"))
                            {
                                // The clan room carries tribe chat only when it was joined.
                                sfs.Send(new PublicMessageRequest(currentRequest.requestData.GetUtfString("message"), null, realClan));
                            }
                            else
                            {
                                // The free room receives non-tribe chat and any tribe chat sent
                                // while the clan room is not joined.
                                sfs.Send(new PublicMessageRequest(currentRequest.requestData.GetUtfString("message"), null, freeClan));
                            }
                                
                        }
                        // Public messages get no response to drive the queue forward, so the next
                        // request is dequeued at once.
                        HandleServerRequest();
                        break;
                    
                    case ServerRequest.Type.EXTENSION:
                        // Marks the start of the timeout and weak-connection windows that Update
                        // checks against.
                        requestStartTime = Time.time;
                        // While this is true, no other request is dequeued until a response, a
                        // veto or a reconnect clears it.
                        requestServing = true;

                        // The callbacks are copied into fields, which the response handlers read.
                        callbackHandler = currentRequest.handler;
                        dataCallback = currentRequest.dataCallback;
                        errorCallback = currentRequest.errorCallback;

                        // Stays true unless one of the save or battle rules below vetoes the send.
                        bool shouldContinue = true;

                        // commandId picks the send-time rules below.
                        int commandId = currentRequest.requestData.GetInt("commandId");

                        // save village
                        if (commandId == (int)ClientUserRequestCommandId.SAVE && currentRequest.requestData.GetInt("saveType") == (int) SaveType.GAME)
                        {
                            // A game save is only sent from your own loaded village, outside edit
                            // mode, with saving enabled and no restart or screenshot in progress.
                            // These are checked when the request is dequeued, not when it was
                            // queued.
                            shouldContinue = GameData.shouldSave && !Global.isEditMode && Global.isOnGameScreen && !Global.isViewingOther && Global.isScreenLoaded
                                && !IsRestarting() && !isWaitingForRestart && !Global.isTakingScreenhot;

                            if(shouldContinue)
                            {
                                // The queued placeholder request is replaced entirely by freshly
                                // generated save data.
                                currentRequest.requestData = GenerateSaveData();
                            }

                            // A save that is skipped, or that finishes after leaving the game
                            // screen, must not call back into a handler that may no longer apply.
                            if (!shouldContinue || !Global.isOnGameScreen)
                            {
                                // Clearing the handler sends a skipped save down the path with no
                                // callback.
                                callbackHandler = null;
                            }
                        }


                        // can only save layouts if on game screen
                        if (commandId == (int)ClientUserRequestCommandId.SAVE && currentRequest.requestData.GetInt("saveType") == (int) SaveType.GAME_LAYOUTS)
                        {
                            // Layout-change saves use the same send-time rule and replace the
                            // request with GenerateChangesData.
                            shouldContinue = GameData.shouldSave && !Global.isEditMode && Global.isOnGameScreen && !Global.isViewingOther && Global.isScreenLoaded
                                && !IsRestarting() && !isWaitingForRestart && !Global.isTakingScreenhot;

                            if(shouldContinue)
                            {
                                // The queued request is replaced entirely here as well.
                                currentRequest.requestData = GenerateChangesData();
                            }

                            if (!shouldContinue || !Global.isOnGameScreen)
                            {
                                callbackHandler = null;
                            }
                        }

                        // if the battle save was already sent, do not send the battle status
                        if (commandId == (int)ClientUserRequestCommandId.SEND_BATTLE_STATUS 
                                && FightScreen.isSentSaveBattle 
                            )
                        {
                            // A battle status after the battle save was sent is skipped without
                            // calling back.
                            shouldContinue = false;
                            callbackHandler = null;
                        }

                        if (shouldContinue)
                        {
                            // The token and the update-warning flag are added only at send time,
                            // so a token refreshed while the request waited in the queue is still
                            // used.
                            currentRequest.requestData.PutUtfString("token", token);
                            currentRequest.requestData.PutBool ("hasReceivedUpdateWarning", hasReceivedUpdateWarning);

                            // Only logged. The flags were added when the request was built or
                            // dequeued.
                            if (currentRequest.requestData.ContainsKey("isReconnect"))
                            {
                                Debug.Log ("&&&&&&&&&& " + currentRequest.requestData.GetBool("isReconnect") + " isFight: " + currentRequest.requestData.GetBool("isFight"));
                            }

                            // The reply arrives as EXTENSION_RESPONSE and is matched by timeStamp
                            // in OnExtensionResponse.
                            sfs.Send(new ExtensionRequest(currentRequest.service, currentRequest.requestData));
                        }
                        else if (callbackHandler != null && errorCallback != null) 
                        {
                            // A vetoed request with an error callback reports -1 and frees the
                            // slot. The next request is sent at the next HandleServerRequest call.
                            callbackHandler.SendMessage(errorCallback, -1, SendMessageOptions.DontRequireReceiver);

                            // Freeing the slot lets the next call send again.
                            requestServing = false;
                            callbackHandler = null;
                            currentRequest = null;

                            if (Director.Instance != null && Director.Instance.screenDim != null)
                                Director.Instance.screenDim.HideWeakConnection();
                        }
                        else
						{ //Only for saving
                            requestServing = false;
                            callbackHandler = null;
                            currentRequest = null;

                            if (Director.Instance != null && Director.Instance.screenDim != null)
                                Director.Instance.screenDim.HideWeakConnection();

							// A vetoed request without callbacks is skipped, and the next one is
							// tried at once.
							HandleServerRequest ();
                        }
                        break;
                }
            }
            else
            {
                // With nothing queued, PurchaseManager.Check runs, so stored purchases are looked
                // at only when the queue is idle.
                PurchaseManager.Check();
            }
        }
    }

	/// <summary>
	/// On success the reply passes the email to the data callback and stores it on AccountManager.
	/// </summary>
	public void AddEmailToAccount (string email, string password, GameObject handler, string theDataCallback, string theErrorCallback)
	{
        ISFSObject request = GetExtensionRequestSendObject ((int)ClientUserRequestCommandId.ADD_EMAIL, userId);
		request.PutUtfString ("email", email);
		request.PutUtfString ("password", password);        
        // Account requests go to the user service and wait their turn in the queue.
        HandleServerRequest(new ServerRequest(ServerRequest.Type.EXTENSION, USER_SERVICE, request, handler, theDataCallback, theErrorCallback, false));
	}

    /// <summary>
    /// The reply hands the email back to the data callback.
    /// </summary>
    public void RequestEmailPasswordReset(string email,
        GameObject handler,
        string theDataCallback,
        string theErrorCallback)
	{
        ISFSObject request = this.GetExtensionRequestSendObject((int) ClientUserRequestCommandId.REQUEST_RESET_PASSWORD, userId);
		request.PutUtfString("email", email);
        HandleServerRequest(new ServerRequest(ServerRequest.Type.EXTENSION, USER_SERVICE, request, handler, theDataCallback, theErrorCallback, false));        
	}

    /// <summary>
    /// The data callback receives null on success.
    /// </summary>
    public void ResetEmailPassword(string email,
        string code,
        string password,
        GameObject handler,
        string theDataCallback,
        string theErrorCallback)
	{
        ISFSObject request = GetExtensionRequestSendObject((int) ClientUserRequestCommandId.RESET_PASSWORD, userId);
        request.PutUtfString("code", code);
        request.PutUtfString("password", password);
		request.PutUtfString("email", email);
        HandleServerRequest(new ServerRequest(ServerRequest.Type.EXTENSION, USER_SERVICE, request, handler, theDataCallback, theErrorCallback, false));
	}

    // for camera view, should not load layout
    public void LoadUserData(string accId,
        bool isYourself,
        string opponentId,
        GameObject handler,
        string theDataCallback,
        string theErrorCallback,
        bool shouldLoadLayout = true)
	{
        // accId is not used. The request carries this connector's userId, and isYourself with
        // opponentId says whose village to load.
        ISFSObject request = GetExtensionRequestSendObject((int)ClientUserRequestCommandId.PRELOAD_DATA , userId);
        // A null opponentId is sent as an empty string.
        if (opponentId == null)
        {
            opponentId = string.Empty;
        }
        request.PutBool("isYourself", isYourself);
        request.PutUtfString("opponentId", opponentId);

        // Without layoutFlags, no layout bits are requested.
        if(shouldLoadLayout)
            request.PutInt("layoutFlags", (int)GAMESTATE_LAYOUTS.GAMESTATE_LAYOUTS_123);

        HandleServerRequest(new ServerRequest(ServerRequest.Type.EXTENSION, USER_SERVICE, request, handler, theDataCallback, theErrorCallback, false));
	}

    /// <summary>
    /// The whole response object is passed to the data callback.
    /// </summary>
    public void GetUserProfile(string profileId,
        GameObject handler,
        string theDataCallback,
        string theErrorCallback)
    {
        ISFSObject request = GetExtensionRequestSendObject((int)ClientUserRequestCommandId.GET_PROFILE, userId);
        request.PutUtfString("profileId", profileId);
        HandleServerRequest(new ServerRequest(ServerRequest.Type.EXTENSION, USER_SERVICE, request, handler, theDataCallback, theErrorCallback, false));
    }

    /// <summary>
    /// The reply passes only the clan id string to the data callback.
    /// </summary>
    public void GetClan(GameObject handler,
        string theDataCallback,
        string theErrorCallback)
    {
        ISFSObject request = GetExtensionRequestSendObject((int)ClientUserRequestCommandId.GET_CLAN, userId);
        HandleServerRequest(new ServerRequest(ServerRequest.Type.EXTENSION, USER_SERVICE, request, handler, theDataCallback, theErrorCallback, false));
    }

    public void LoadOtherUserData(string accId,
        GameObject handler,
        string theDataCallback,
        string theErrorCallback)
    {
        // Saves your own resource figures only when moving away from your own village. A second
        // view-other keeps the first snapshot.
        if (!Global.isViewingOther) {
            ViewOtherScreen.userGold = HUDUser.Instance.GetGold();
            ViewOtherScreen.userWater = HUDUser.Instance.GetWater();
            // -1 and 0 here mean dark water is not unlocked yet.
            ViewOtherScreen.userDarkWater = UIManager.Instance.hasDarkWater ? HUDUser.Instance.GetDarkWater() : -1;
            ViewOtherScreen.userGem = HUDUser.Instance.GetGem();
            ViewOtherScreen.userMaxGold = HUDUser.Instance.GetMaxGoldCapacity();
            ViewOtherScreen.userMaxWater = HUDUser.Instance.GetMaxWaterCapacity();
            ViewOtherScreen.userMaxDarkWater = UIManager.Instance.hasDarkWater ? HUDUser.Instance.GetMaxDarkWaterCapacity() : 0;
            ViewOtherScreen.userTrophy = HUDUser.Instance.GetTrophies();
        }

        // The viewed player's id is stored on the screen before the load is queued.
        ViewOtherScreen.playerId = accId;
        
        ISFSObject request = GetExtensionRequestSendObject((int) ClientUserRequestCommandId.PRELOAD_OTHER_USER_DATA, userId);
        // The viewed account goes in accountId. The reply is parsed into game state, and the
        // viewed player's league, name and clan are stored on ViewOtherScreen.
        request.PutUtfString("accountId", accId);
        HandleServerRequest(new ServerRequest(ServerRequest.Type.EXTENSION, USER_SERVICE, request, handler, theDataCallback, theErrorCallback, false));
    }

    
    /// <summary>
    /// The reply hands back the userId of the found account.
    /// </summary>
    public void LoadAccountFromEmail(string email,
        string password,
        GameObject handler,
        string theDataCallback,
        string theErrorCallback)
	{
        ISFSObject request = GetExtensionRequestSendObject((int)ClientUserRequestCommandId.TRANSFER_FROM_EMAIL, userId);
		request.PutUtfString("email", email);
		request.PutUtfString("password", password);
        HandleServerRequest(new ServerRequest(ServerRequest.Type.EXTENSION, USER_SERVICE, request, handler, theDataCallback, theErrorCallback, false));
	}

    public void LoadFriendData(List<string> uidList,
        GameObject handler,
        string theDataCallback,
        string theErrorCallback)
    {
        // The ids are collected into one JSON array and sent as a single string.
        JSONArray uidArray = new JSONArray();
        for (int i = 0; i < uidList.Count; i++)
        {
            uidArray.Add(uidList[i]);
        }

        ISFSObject request = GetExtensionRequestSendObject((int)ClientUserRequestCommandId.GET_FRIEND_DATA, userId);
        // The key is facebookIds, and the reply passes the parsed friend array to the callback.
        request.PutUtfString("facebookIds", uidArray.ToString());
        HandleServerRequest(new ServerRequest(ServerRequest.Type.EXTENSION, USER_SERVICE, request, handler, theDataCallback, theErrorCallback, false));
    }

    /// <summary>
    /// The inbox comes back as bytes and is parsed to JSON before the callback runs.
    /// </summary>
    public void LoadInbox(GameObject handler,
        string theDataCallback,
        string theErrorCallback)
	{
        HandleServerRequest (new ServerRequest (ServerRequest.Type.EXTENSION, USER_SERVICE, GetExtensionRequestSendObject ((int)ClientUserRequestCommandId.UNREAD_MESSAGE, userId), handler, theDataCallback, theErrorCallback, false));
    }

    /// <summary>
    /// The flag chooses between attack and defense logs, and the reply parses the byte log to JSON.
    /// </summary>
    public void LoadBattleLog(bool isAttackLog,
        GameObject handler,
        string theDataCallback,
        string theErrorCallback)
    {
        ISFSObject request = GetExtensionRequestSendObject ((int)ClientUserRequestCommandId.BATTLE_LOG, userId);
        request.PutBool("isAttackLog", isAttackLog);
        HandleServerRequest (new ServerRequest (ServerRequest.Type.EXTENSION, USER_SERVICE, request, handler, theDataCallback, theErrorCallback, false));
    }

    /// <summary>
    /// The reply's notices string is parsed, and an unparsable one becomes an empty object.
    /// </summary>
    public void LoadNotices(GameObject handler,
        string theDataCallback,
        string theErrorCallback)
    {
        HandleServerRequest (new ServerRequest (ServerRequest.Type.EXTENSION, USER_SERVICE, GetExtensionRequestSendObject ((int)ClientUserRequestCommandId.NOTICE, userId), handler, theDataCallback, theErrorCallback, false));
    }

    /// <summary>
    /// A noticeType of -1 marks the whole notice set given as JSON. Any other value marks one type
    /// with its quantity.
    /// </summary>
    public void MarkNotices (int noticeType, int noticeQuantity,
        string markedNotices,
        GameObject handler,
        string theDataCallback,
        string theErrorCallback)
    {
        ISFSObject request = GetExtensionRequestSendObject ((int)ClientUserRequestCommandId.MARK_NOTICE, userId);
        // Any type other than -1 sends a type and quantity pair instead of the JSON set.
        if (noticeType != -1)
        {
            request.PutInt ("noticeType", noticeType);
            request.PutInt ("noticeQuantity", noticeQuantity);
        }
        else
        {
            request.PutUtfString ("markedNotices", markedNotices);
        }
        HandleServerRequest (new ServerRequest (ServerRequest.Type.EXTENSION, USER_SERVICE, request, handler, theDataCallback, theErrorCallback, false));
    }

    /// <summary>
    /// The reply passes the parsed achievements object to the callback.
    /// </summary>
    public void LoadAchievements(GameObject handler,
        string theDataCallback,
        string theErrorCallback)
    {
        HandleServerRequest(new ServerRequest(ServerRequest.Type.EXTENSION, USER_SERVICE, GetExtensionRequestSendObject((int)ClientUserRequestCommandId.GET_ACHIEVEMENT, userId), handler, theDataCallback, theErrorCallback, false));
    }

    // loading opponent from the WarMap or from Battle log -> opponentId is not "" 
    // else = loading new opponent in the Attack Popup -> pass in "" for opponentId 
    public void LoadOpponentData (string previousOpponentId,
        bool isUsingGem,
        int deductValue,
        GameObject handler,
        string theDataCallback,
        string theErrorCallback)
	{
        // The server gets the player's clan and trophies together with the previous opponent. The
        // reply merges the opponent fields into the game state.
        ISFSObject request = GetExtensionRequestSendObject ((int)ClientUserRequestCommandId.LOAD_USER_DATA, userId);  
        request.PutUtfString("clanId", AccountManager.clanId);
        request.PutInt("trophies", HUDUser.Instance.GetTrophies());
        request.PutUtfString("previousOpponentId", previousOpponentId);
        // usingGem and deductValue describe how the search is paid for.
        request.PutBool("usingGem", isUsingGem);
        request.PutInt("deductValue", deductValue);
        HandleServerRequest (new ServerRequest (ServerRequest.Type.EXTENSION, USER_SERVICE, request, handler, theDataCallback, theErrorCallback, false));
	}

    // Only load for revenge button
    public void LoadRevengeOpponentData(string opponentId,
        GameObject handler,
        string theDataCallback,
        string theErrorCallback)
    {
        // Same reply shape as the normal opponent load, with battleId and warBonus added.
        ISFSObject request = GetExtensionRequestSendObject((int)ClientUserRequestCommandId.LOAD_REVENGE_USER_DATA, userId);

        request.PutUtfString("clanId", AccountManager.clanId);
        request.PutUtfString("opponentId", opponentId);
        HandleServerRequest(new ServerRequest(ServerRequest.Type.EXTENSION, USER_SERVICE, request, handler, theDataCallback, theErrorCallback, false));
    }

    /// <summary>
    /// The whole response object is passed to the callback. The byte version below does the same.
    /// </summary>
    public void LoadReplayData (string replayId,
        GameObject handler,
        string theDataCallback,
        string theErrorCallback)
	{
        ISFSObject request = GetExtensionRequestSendObject ((int)ClientUserRequestCommandId.LOAD_REPLAY, userId);
    	request.PutUtfString("replayId", replayId);

        HandleServerRequest(new ServerRequest(ServerRequest.Type.EXTENSION, USER_SERVICE, request, handler, theDataCallback, theErrorCallback, false));
	}

    public void LoadReplayDataByte(string replayId,
         GameObject handler,
         string theDataCallback,
         string theErrorCallback)
    {
        ISFSObject request = GetExtensionRequestSendObject((int)ClientUserRequestCommandId.LOAD_REPLAY_BYTE, userId);
        request.PutUtfString("replayId", replayId);
        HandleServerRequest(new ServerRequest(ServerRequest.Type.EXTENSION, USER_SERVICE, request, handler, theDataCallback, theErrorCallback, false));
    }

    //isGlobal = false to get players from local
    public void ListPlayers (bool isGlobal,
        GameObject handler,
        string theDataCallback,
        string theErrorCallback)
    {
        // A local list is filtered by the account's locale.
        ISFSObject request = GetExtensionRequestSendObject ((int)ClientUserRequestCommandId.LIST_PLAYERS, userId);
        // An empty locale asks for the global list.
        request.PutUtfString("locale", isGlobal ? string.Empty : AccountManager.locale);
        HandleServerRequest(new ServerRequest(ServerRequest.Type.EXTENSION, USER_SERVICE, request, handler, theDataCallback, theErrorCallback, false));
    }

    /// <summary>
    /// The reply parses rewardMessage to JSON for the callback.
    /// </summary>
    public void AcceptTournamentReward(string rewardMessage,
        GameObject handler,
        string theDataCallback,
        string theErrorCallback)
    {
        ISFSObject request = GetExtensionRequestSendObject((int)ClientUserRequestCommandId.ACCEPT_TOURNAMENT_REWAD, userId);
        request.PutUtfString("rewardMessage", rewardMessage);
        HandleServerRequest(new ServerRequest(ServerRequest.Type.EXTENSION, USER_SERVICE, request, handler, theDataCallback, theErrorCallback, false));
    }

    public void AcceptLeagueReward(string rewardMessage,
        GameObject handler,
        string theDataCallback,
        string theErrorCallback)
    {
        ISFSObject request = GetExtensionRequestSendObject((int)ClientUserRequestCommandId.ACCEPT_LEAGUE_REWD, userId);
        request.PutUtfString("rewardMessage", rewardMessage);
        HandleServerRequest(new ServerRequest(ServerRequest.Type.EXTENSION, USER_SERVICE, request, handler, theDataCallback, theErrorCallback, false));
    }

    /// <summary>
    /// Chat sent this way goes through the clan service with the player's league and clan.
    /// </summary>
    public void SendClanMessages (string message,
        GameObject handler,
        string theDataCallback,
        string theErrorCallback)
    {
        ISFSObject request = GetExtensionRequestSendObject ((int)ClientUserRequestCommandId.CLAN_CHAT, userId);
        // PreCreate turns the raw text into the message format the clan service expects.
        request.PutUtfString("message", ClanMessage.PreCreate(message));
        request.PutUtfString("clanId", AccountManager.clanId);
        request.PutInt("leagueLevel", HUDUser.Instance.currentLeague);
        HandleServerRequest (new ServerRequest (ServerRequest.Type.EXTENSION, CLAN_SERVICE, request, handler, theDataCallback, theErrorCallback, false));
    }

    /// <summary>
    /// No handler is given, so the reply only moves the queue on.
    /// </summary>
    public void BuildClanCastle ()
    {
        ISFSObject request = GetExtensionRequestSendObject ((int)ClientUserRequestCommandId.BUILD_CLANCASTLE, userId);
        HandleServerRequest (new ServerRequest (ServerRequest.Type.EXTENSION, USER_SERVICE, request, null, null, null, false));
    }
    
    // step 1: invite a friend
    public void InviteJoinClan(string friendId)
    {
        // The inviter's name and clan go with the friend's id.
        ISFSObject request = GetExtensionRequestSendObject((int)ClientUserRequestCommandId.INVITE_JOIN_CLAN, userId);
        request.PutUtfString("friendId", friendId);
        request.PutUtfString("username", AccountManager.username);
        request.PutUtfString("clanId", AccountManager.clanId);
        // The callbacks are on this component, so the result shows as fly text without any caller.
        HandleServerRequest(new ServerRequest(ServerRequest.Type.EXTENSION, CLAN_SERVICE, request, gameObject, "InviteJoinClanSuccess", "InviteJoinClanError", false));
    }

    /// <summary>
    /// Called with a null argument by the clan-service reply.
    /// </summary>
    void InviteJoinClanSuccess()
    {
        HUDRoot.Instance.AddFlyText(Vector3.zero, 
                                    Localization.instance.Get("Invite_success"), 
                                    Color.white);
    }
    
    void InviteJoinClanError(int errorCode)
    {
        // Too-old client codes open the update popup in one of two modes. Other codes show as red
        // fly text.
        switch (errorCode)
        {
            case (int)ServerError.Code.E39x_CLIENT_IS_TOO_OLD_NOT_UPDATE:
                UIPopup.Instance.SetContent(UIPopup.PopupType.UPDATE_GAME, null, UIPopupUpdateGame.Type.NOT_UPDATE_GAME);
                break;
            case (int)ServerError.Code.E39x_CLIENT_IS_TOO_OLD_UPDATE:
                UIPopup.Instance.SetContent(UIPopup.PopupType.UPDATE_GAME, null, UIPopupUpdateGame.Type.UPDATE_GAME);
                break;
            default:
                HUDRoot.Instance.AddFlyText(Vector3.zero, 
                                            ServerError.ToString(errorCode), 
                                            Color.red);
                break;
        }
    }

    // step 2: accept invitation
    public void AcceptJoinClanInvite (string inviterId, string clanId,
        GameObject handler,
        string theDataCallback,
        string theErrorCallback)
    {
        ISFSObject request = GetExtensionRequestSendObject ((int)ClientUserRequestCommandId.ACCEPT_JOIN_CLAN_INVITE, userId);
        request.PutUtfString("username", AccountManager.username);
        request.PutUtfString("clanId", clanId);
        request.PutUtfString("inviterId", inviterId);
        // cL carries the current league, as in the other clan join and leave requests.
        request.PutInt("cL", HUDUser.Instance.currentLeague);
        HandleServerRequest (new ServerRequest (ServerRequest.Type.EXTENSION, CLAN_SERVICE, request, handler, theDataCallback, theErrorCallback, false));
    }

    // step 2: reject invitation
    public void RejectJoinClanInvite (string clanId,
        GameObject handler,
        string theDataCallback,
        string theErrorCallback)
    {
        // Only the clan id is needed to decline.
        ISFSObject request = GetExtensionRequestSendObject ((int)ClientUserRequestCommandId.REJECT_JOIN_CLAN_INVITE, userId);
        request.PutUtfString("clanId", clanId);
        HandleServerRequest (new ServerRequest (ServerRequest.Type.EXTENSION, CLAN_SERVICE, request, handler, theDataCallback, theErrorCallback, false));
    }

    public void SendLog (string logData,
        GameObject handler,
        string theDataCallback,
        string theErrorCallback)
    {
        ISFSObject request = GetExtensionRequestSendObject ((int)ClientUserRequestCommandId.LOG, userId);
        request.PutUtfString("log", string.Empty);
        // The log travels as bytes in logByte, and log is left empty.
        request.PutByteArray("logByte", Utils.ToByteArray(logData));
        // Logs are queued on top so they are sent before other waiting requests.
        HandleServerRequest (new ServerRequest (ServerRequest.Type.EXTENSION, USER_SERVICE, request, handler, theDataCallback, theErrorCallback, true));
    }
    
    /// <summary>
    /// The request here only marks a game save. HandleServerRequest swaps in the full save data
    /// from GenerateSaveData when it is dequeued.
    /// </summary>
    public void Save(GameObject handler, string theDataCallback, string theErrorCallback)
    {
        // saveHistory is decided now, while the save data itself is only built at send time.
        ISFSObject request = GetExtensionRequestSendObject((int)ClientUserRequestCommandId.SAVE, userId);
        request.PutInt("saveType", (int) SaveType.GAME);
        request.PutBool("saveHistory", GameData.ShouldSaveHistory());
                
        // Saving is only allowed on your own loaded village, with no load error and no purchase
        // waiting. Otherwise the call does nothing.
        if (!ObjectManager.loadError && !Global.isViewingOther && Director.Instance.IsGameScreen() && Global.isScreenLoaded && !Self.isWaitingPurchaseCallback)
		{
            HandleServerRequest (new ServerRequest (ServerRequest.Type.EXTENSION, USER_SERVICE, request, handler, theDataCallback, theErrorCallback, true));
        }
    }

	/// <summary>
	/// Builds the full village save at send time. It also resets several one-shot values after
	/// reading them, so calling it again sends them as reset.
	/// </summary>
	ISFSObject GenerateSaveData ()
	{
        // pauseData is replaced on every full save.
        GameData.pauseData = new JSONObject ();

		JSONObject json = new JSONObject();

        // gameState gets one key per subsystem, and each value comes from that subsystem's own
        // save method.
        json.Add("Settings", UIPopupSetting.Save());
        // The name of the flag and the chosen save method appear crossed over. They are kept as
        // the code has them.
        if (AccountManager.isFixedUID)
        {
            json.Add("Objects", ObjectManager.Save());
        }
        else
        {
            json.Add("Objects", ObjectManager.SaveFixUID());
        }
        // The HUD section carries the player's resources and counters as HUDUser stores them.
        JSONObject hudJson = HUDUser.Instance.Save();
        json.Add("HUD", hudJson);
        // Clan units come from the clan castle's own save.
        json.Add("clanUnits", ClanCastle.Save());
        
        JSONObject clientUnitsJson = UnitTrainingManager.Save();
        // The same units object is used twice, so both places hold the same data.
        json.Add("Units", clientUnitsJson);
        // A copy of the unit data is kept in pauseData as well as being sent.
        GameData.pauseData.Add("Units", clientUnitsJson);

		json.Add("Campaigns", CampaignManager.Save());
		json.Add("Shields", HUDUser.Instance.SaveShield ());
		json.Add("ObstacleRespawn", ObstacleManager.Save ());
        json.Add("BOPRespawn", ObstacleManager.SaveBOPTime());
        
		// The user id and build number go into gameState as well as the request header.
		json.Add("UserId", AccountManager.userId);
		json.Add("ver", ServerConfig.Instance.GetBuildNumber ());
		json.Add("tribeWarTutorial", TribeWarTutorial.SaveTribeWarTutorialData ());
        json.Add("tribeWarInOutTutorial", TribeWarInOutTutorial.SaveTribeWarTutorialData());

        if (UIClanChat.lastReadMessage != null)
        {
            json.Add("lastReadMes", UIClanChat.lastReadMessage.Value.ToString("yyyy/MM/dd HH:mm:ss"));
        }
        else
        {
            // The literal string "null" stands for no last-read message.
            json.Add("lastReadMes", "null");
        }

        // News and chapter progress go into gameState in every full save.
        json.Add("news", AccountManager.GetLastNewsTime());
        
        // save chapter
        json.Add("ChapterManager", ChapterManager.Save());

        // Achievements go into gameState and the cache only when caching is on, but they are
        // always sent separately under achievements below.
        if (GameData.shouldCacheData)
        {
            // save achievement
            json.Add("Achievement", UIAchievements.Save());

            // save cache data
            GameData.CacheUserData(json);
        }

        // save finished achievement to server
        ISFSObject request = GetExtensionRequestSendObject((int)ClientUserRequestCommandId.SAVE, userId);
        // Finished achievements are sent as their own field, and the SAVE reply removes the sent
        // ones.
        request.PutByteArray("finishedAchievements", Utils.ToByteArray(UIAchievements.SaveFinishedAchievements().ToString()));
        // Always sent as true, whatever isFirstPlay holds.
        request.PutBool("isFirstPlay", true);
		// The whole gameState JSON is sent as bytes.
		request.PutByteArray("gameState", Utils.ToByteArray(json.ToString()));
		// Username and market are sent beside the state.
		request.PutUtfString("username", AccountManager.username);
        // The market comes from ServerConfig.
        request.PutUtfString("market", ServerConfig.Instance.GetMarket());
        request.PutByteArray("achievements", Utils.ToByteArray(UIAchievements.SaveAchievements().ToString()));
        request.PutByteArray("removedObstacles", Utils.ToByteArray(Obstacle.SaveRemovedObstacles().ToString()));
        request.PutByteArray("soldItems",  Utils.ToByteArray(UIPopupSell.SaveSoldItems().ToString()));
        request.PutByteArray("gemSpent",  Utils.ToByteArray(GemTracking.SaveGemUsed().ToString()));
        // Shield time, trophies and level are sent as plain fields beside gameState.
        request.PutUtfString("shieldActiveTime", HUDUser.Instance.GetShieldActiveTimeString());
        request.PutInt("trophies", HUDUser.Instance.GetTrophies());
        request.PutInt("level", HUDUser.Instance.GetLevel());
        request.PutInt("saveType", (int)SaveType.GAME);
        // The kick time and the kick flag are sent with every full save.
        request.PutUtfString("kt", AccountManager.GetKickTime());
        request.PutBool("kickOnlineTooLong", AccountManager.kickOnlineTooLong);
        request.PutBool("onlineTestPassed", AccountManager.justAddPearlForPassedTest);
        // The clan castle must be loaded, because its war bonus and level are read here.
        request.PutUtfString("collectedWarBonus", ObjectManager.Instance.clanCastle.SaveCollectedWarBonus().ToString());
        request.PutInt("clanCastleLevel", ObjectManager.Instance.clanCastle.reference.level);
        // The passed-test flag is sent once and then cleared, so the next save does not report it
        // again.
        AccountManager.justAddPearlForPassedTest = false;

        // The stored response is sent with one save only, then cleared.
        if (MyAdjust.LastResponseData != null)
        {
            request.PutUtfString("AdjustSDK", MyAdjust.LastResponseData);
            MyAdjust.LastResponseData = null;
        }

        return request;
	}

	// change clan only: save layout
	public void SaveChanges (GameObject handler, string theDataCallback, string theErrorCallback)
	{
        // Same marker pattern as Save, and GenerateChangesData fills it in at send time.
        ISFSObject request = GetExtensionRequestSendObject((int)ClientUserRequestCommandId.SAVE, userId);
        request.PutInt("saveType", (int) SaveType.GAME_LAYOUTS);
        request.PutBool("saveHistory", GameData.ShouldSaveHistory());
        
		// Same guard as Save.
		if (!ObjectManager.loadError && !Global.isViewingOther && Director.Instance.IsGameScreen() && Global.isScreenLoaded && !Self.isWaitingPurchaseCallback)
		{
            // Queued on top so the layout change is sent ahead of older requests.
            HandleServerRequest (new ServerRequest (ServerRequest.Type.EXTENSION, USER_SERVICE, request, handler, theDataCallback, theErrorCallback, true));
        }
    }
    
    /// <summary>
    /// Queued on top like the other account-link requests below, except the email transfer.
    /// </summary>
    public void LoadUsingGameCenter(GameObject handler, string gameServiceId, string gameServiceEmail
        , string theDataCallback, string theErrorCallback)
    {
        // The reply passes the whole response object to the callback.
        ISFSObject request = GetExtensionRequestSendObject((int)ClientUserRequestCommandId.GET_USER_FROM_GAMESERVICE, userId);
        // The platform is always 1 in these account-link requests.
        request.PutInt("platform", 1);
        request.PutUtfString("gameServiceId", gameServiceId);
        request.PutUtfString("email", gameServiceEmail);
        HandleServerRequest(new ServerRequest(ServerRequest.Type.EXTENSION, USER_SERVICE, request, handler, theDataCallback, theErrorCallback, true));
    }

    #region LINK_ACCOUNT

    public void GetLinkDeviceCode(GameObject handler, string theDataCallback, string theErrorCallback)
    {
        // The reply passes the whole response object, which carries the link code, to the
        // callback.
        ISFSObject request = GetExtensionRequestSendObject((int)ClientUserRequestCommandId.LINK_DEVICE_REQUEST, userId);
        request.PutInt("platform", 1);
        HandleServerRequest(new ServerRequest(ServerRequest.Type.EXTENSION, USER_SERVICE, request, handler, theDataCallback, theErrorCallback, true));
    }

    public void LoadAccountByLinkDeviceCode(GameObject handler, string deviceCode, bool shouldAddGameService
        , string theDataCallback, string theErrorCallback)
    {
        // The device code from another device is sent for the server to check.
        ISFSObject request = GetExtensionRequestSendObject((int)ClientUserRequestCommandId.LOAD_USER_LINK_DEVICE_REQUEST, userId);
        request.PutUtfString("code", deviceCode);
        request.PutInt("platform", 1);
        // acc carries the stored google id.
        request.PutUtfString("acc", AccountManager.googleId);
        request.PutBool("shouldAddGameService", shouldAddGameService);
        HandleServerRequest(new ServerRequest(ServerRequest.Type.EXTENSION, USER_SERVICE, request, handler, theDataCallback, theErrorCallback, true));
    }

    public void CheckGameServiceId(GameObject handler, string gameServiceId, string gameServiceEmail
        , string theDataCallback, string theErrorCallback)
    {
        // Checks whether the game-service id is already known.
        ISFSObject request = GetExtensionRequestSendObject((int)ClientUserRequestCommandId.CHECK_GAMESERVICE, userId);
        request.PutUtfString("gameServiceId", gameServiceId);
        request.PutInt("platform", 1);
        request.PutUtfString("email", gameServiceEmail);
        HandleServerRequest(new ServerRequest(ServerRequest.Type.EXTENSION, USER_SERVICE, request, handler, theDataCallback, theErrorCallback, true));
    }

    public void LoadAccountByEmailWithGameServiceId(GameObject handler, string email, string password, string gameServiceId, string gameServiceEmail, string theDataCallback, string theErrorCallback)
    {
        // Not queued on top, unlike the other link requests.
        ISFSObject request = GetExtensionRequestSendObject((int)ClientUserRequestCommandId.TRANSFER_FROM_EMAIL_PLUS_GAMESERVICE, userId);
        request.PutUtfString("email", email);
        request.PutUtfString("password", password);
        request.PutUtfString("gameServiceId", gameServiceId);
        request.PutInt("platform", 1);
        request.PutUtfString("gameServiceEmail", gameServiceEmail);
        // The whole response object is passed back to the callback.
        HandleServerRequest(new ServerRequest(ServerRequest.Type.EXTENSION, USER_SERVICE, request, handler, theDataCallback, theErrorCallback, false));
    }

    #endregion

    // save layout to server
    public void SaveLayouts(GameObject handler, int layoutIndex, byte[] layoutData, string theDataCallback, string theErrorCallback)
    {
        // Only one slot is sent per call, and LAYOUTS_ONLY tells the server the save holds nothing
        // else.
        ISFSObject request = GetExtensionRequestSendObject((int)ClientUserRequestCommandId.SAVE, userId);
        request.PutInt("saveType", (int) SaveType.LAYOUTS_ONLY);

        // For layoutIndex 2 the array is [null, bytes, null, null, null, null] and flag is 2. An
        // index outside 1 to 6 sends six nulls and a flag of 0.
        int flag = 0;
        // The array always has GAME_LAYOUT_MAX entries, with nulls for unsent slots.
        SFSArray array = new SFSArray();                
        ByteArray byteArray = new ByteArray(layoutData);
        for(int i = 0; i < GAME_LAYOUT_MAX; i ++)
        {
            // layoutIndex is 1-based, while the loop runs from 0.
            if (i == layoutIndex - 1)
            {
                array.AddByteArray(byteArray);
                // Masking with 31 keeps the shift inside int range. For 0 to 5 it changes nothing.
                flag |= 1 << (i & 31);
            }
            else
            {
                array.AddNull();
            }
        }
        // The server reads the array and the flag together.
        request.PutSFSArray("layouts", array);
        request.PutInt("layoutFlags", flag);
        
        // Same guard as Save. The request is built even when it is not queued.
        if (!ObjectManager.loadError 
            && !Global.isViewingOther 
            && Director.Instance.IsGameScreen() 
            && Global.isScreenLoaded 
            && !Self.isWaitingPurchaseCallback
            )
        {
            HandleServerRequest(
                new ServerRequest(
                    ServerRequest.Type.EXTENSION, 
                    USER_SERVICE, 
                    request,
                    handler,
                    theDataCallback,
                    theErrorCallback,
                    true
                )
            );
        }
    }

    /// <summary>
    /// Same as GenerateSaveData but with layout changes only. It sends no kick or cached-data
    /// fields and leaves pauseData untouched.
    /// </summary>
    ISFSObject GenerateChangesData ()
    {
        // Built at send time, as GenerateSaveData is.
        JSONObject json = new JSONObject();

        json.Add("Settings", UIPopupSetting.Save());
        
        // Objects come from ObjectManager.SaveChanges instead of a full object save.
        json.Add("Objects", ObjectManager.SaveChanges());        
        
        JSONObject hudJson = HUDUser.Instance.Save();
        json.Add("HUD", hudJson);

        json.Add("clanUnits", ClanCastle.Save());
        
        JSONObject clientUnitsJson = UnitTrainingManager.Save();
        json.Add("Units", clientUnitsJson);
  
        json.Add("Campaigns", CampaignManager.Save());
        json.Add("Shields", HUDUser.Instance.SaveShield ());
        json.Add("ObstacleRespawn", ObstacleManager.Save ());
        json.Add("BOPRespawn", ObstacleManager.SaveBOPTime());
        
        json.Add("UserId", AccountManager.userId);
        json.Add("ver", ServerConfig.Instance.GetBuildNumber ());
        json.Add("tribeWarTutorial", TribeWarTutorial.SaveTribeWarTutorialData ());
        json.Add("tribeWarInOutTutorial", TribeWarInOutTutorial.SaveTribeWarTutorialData());

        if (UIClanChat.lastReadMessage != null)
        {
            json.Add("lastReadMes", UIClanChat.lastReadMessage.Value.ToString("yyyy/MM/dd HH:mm:ss"));
        }
        else
        {
            json.Add("lastReadMes", "null");
        }

        json.Add("news", AccountManager.GetLastNewsTime());

        // save chapter
        json.Add("ChapterManager", ChapterManager.Save());

        // save finished achievement to server
        ISFSObject request = GetExtensionRequestSendObject((int)ClientUserRequestCommandId.SAVE, userId);
        // The finished, removed, sold and spent lists are read at send time as well.
        request.PutByteArray("finishedAchievements", Utils.ToByteArray(UIAchievements.SaveFinishedAchievements().ToString()));
        request.PutBool("isFirstPlay", true);
        request.PutByteArray("gameState", Utils.ToByteArray(json.ToString()));
        request.PutUtfString("username", AccountManager.username);
        request.PutUtfString("market", ServerConfig.Instance.GetMarket());
        request.PutByteArray("achievements", Utils.ToByteArray(UIAchievements.SaveAchievements().ToString()));
        request.PutByteArray("removedObstacles", Utils.ToByteArray(Obstacle.SaveRemovedObstacles().ToString()));
        request.PutByteArray("soldItems", Utils.ToByteArray(UIPopupSell.SaveSoldItems().ToString()));
        request.PutByteArray("gemSpent", Utils.ToByteArray(GemTracking.SaveGemUsed().ToString()));
        request.PutUtfString("shieldActiveTime", HUDUser.Instance.GetShieldActiveTimeString());
        request.PutInt("trophies", HUDUser.Instance.GetTrophies());
        request.PutInt("level", HUDUser.Instance.GetLevel());
        request.PutInt("saveType", (int)SaveType.GAME_LAYOUTS);
        // This flag is sent once and then cleared here too.
        request.PutBool("onlineTestPassed", AccountManager.justAddPearlForPassedTest);
        request.PutUtfString("collectedWarBonus", ObjectManager.Instance.clanCastle.SaveCollectedWarBonus().ToString());
        request.PutInt("clanCastleLevel", ObjectManager.Instance.clanCastle.reference.level);
        AccountManager.justAddPearlForPassedTest = false;

        // The stored response goes with this save only.
        if (MyAdjust.LastResponseData != null)
        {
            request.PutUtfString("AdjustSDK", MyAdjust.LastResponseData);
            MyAdjust.LastResponseData = null;
        }
        return request;
    }

	/// <summary>
	/// Sends the state after a campaign as separate byte fields instead of one gameState. The reply
	/// reloads the game through HandleLoadCommand unless it carries a load error.
	/// </summary>
	public void SaveCampaign (JSONObject battleData,
        GameObject handler,
        string theDataCallback,
        string theErrorCallback)
	{
		// SAVE with saveType CAMPAIGN makes the reply follow the reload path.
		ISFSObject request = GetExtensionRequestSendObject ((int)ClientUserRequestCommandId.SAVE, userId);
		JSONObject hudJson = HUDUser.Instance.Save();
        JSONObject clientUnitsJson = UnitTrainingManager.Save();
        JSONObject usedClanUnit = UnitTrainingManager.SaveUsedClanUnit();
		JSONArray inAppJson = UIAchievements.SaveAchievements ();
		JSONObject campaignsJson = CampaignManager.Save ();
		// Each part is converted to JSON text, then to bytes.
		request.PutByteArray ("hud", Utils.ToByteArray(hudJson.ToString ()));
		request.PutUtfString ("username", AccountManager.username);
		request.PutByteArray ("units", Utils.ToByteArray(clientUnitsJson.ToString ()));
        request.PutByteArray("clanUnits", Utils.ToByteArray(usedClanUnit.ToString()));
		request.PutByteArray ("achievements", Utils.ToByteArray(inAppJson.ToString ()));
		request.PutByteArray ("campaigns", Utils.ToByteArray(campaignsJson.ToString ()));
		request.PutByteArray ("battleData", Utils.ToByteArray(battleData.ToString ()));
		request.PutByteArray ("ChapterManager", Utils.ToByteArray(ChapterManager.Save().ToString ()));
		// The save type tells the server and the reply handler which fields to expect.
		request.PutInt ("saveType", (int)SaveType.CAMPAIGN);

        // The local cache is kept in step with the campaign result so that a cached reload matches
        // what the server saved.
        if (GameData.IsCachedUser())
        {
            GameData.UpdateCacheData(hudJson, clientUnitsJson, usedClanUnit, inAppJson, campaignsJson);
        }

        // Queued on top, so the campaign result is sent before anything older.
        HandleServerRequest(new ServerRequest(ServerRequest.Type.EXTENSION, USER_SERVICE, request, handler, theDataCallback, theErrorCallback, true));
	}
    
	/// <summary>
	/// The fight save carries the full object and unit state together with the battle result. The
	/// replay bytes come from BattleEvent.Save.
	/// </summary>
	public void SaveAllFight (string opponentId, bool isWin, int gainedTrophy, string shieldTime,
		int battleIndex,
		JSONObject battleData,
		JSONObject battleReplay,
        GameObject handler,
        string theDataCallback,
        string theErrorCallback)
	{
        // The SAVE reply of type FIGHT reloads the village unless it reports a load error.
        ISFSObject request = GetExtensionRequestSendObject((int)ClientUserRequestCommandId.SAVE, userId);
        // The full layout set is requested with the fight save so that the load coming back
        // includes every layout.
        request.PutInt("layoutFlags", (int)GAMESTATE_LAYOUTS.GAMESTATE_LAYOUTS_123);
        // The player's own objects are sent with the fight.
        request.PutByteArray("objects", Utils.ToByteArray(ObjectManager.Save().ToString()));
		// SaveForFight is used for the HUD instead of the normal HUD save.
		request.PutByteArray ("hud", Utils.ToByteArray(HUDUser.Instance.SaveForFight().ToString ()));
		request.PutByteArray ("units", Utils.ToByteArray(UnitTrainingManager.Save().ToString ()));
        request.PutByteArray("clanUnits", Utils.ToByteArray(UnitTrainingManager.SaveUsedClanUnit().ToString()));
        // The opponent's clan units, as left after the fight, are sent.
        request.PutByteArray("opponentClanUnits", Utils.ToByteArray(ClanCastle.Save().ToString()));
        request.PutUtfString("opponentId", opponentId);
        // Resources and war bonus taken from the opponent are sent as JSON text.
        request.PutUtfString("opponentDeductResources", FightScreen.SaveDeductResources().ToString());
        request.PutUtfString("opponentDeductWarBonus", ClanCastle.SaveDeductWarBonusAfterBattle().ToString());
		request.PutByteArray ("achievements", Utils.ToByteArray(UIAchievements.SaveAchievements().ToString ()));
		request.PutBool ("isWin", isWin);
		request.PutUtfString ("username", AccountManager.username);
		request.PutInt ("saveType", (int)SaveType.FIGHT);
		request.PutInt ("gainedTrophy", gainedTrophy);
		request.PutUtfString ("shieldActiveTime", shieldTime);
		request.PutInt ("battleIndex", battleIndex);	
        // A missing battle id is sent as an empty string.
        request.PutUtfString("battleId", FightScreen.battleId == null ? string.Empty : FightScreen.battleId);
		request.PutByteArray ("battleData", Utils.ToByteArray (battleData.ToString ()));
		// The replay bytes come straight from BattleEvent.
		request.PutByteArray ("battleReplayByte", Utils.ToByteArray (BattleEvent.Save ()));

        // Queued on top, so the fight result is sent before older requests.
        HandleServerRequest(new ServerRequest(ServerRequest.Type.EXTENSION, USER_SERVICE, request, handler, theDataCallback, theErrorCallback, true));
	}

    public void SendBattleTroops(string releasedTroops,
        GameObject handler,
        string theDataCallback,
        string theErrorCallback)
    {
        // The released troops come as one prepared string.
        ISFSObject request = GetExtensionRequestSendObject((int)ClientUserRequestCommandId.SEND_BATTLE_TROOPS, userId);
        request.PutUtfString("releasedTroops", releasedTroops);
        HandleServerRequest(new ServerRequest(ServerRequest.Type.EXTENSION, USER_SERVICE, request, handler, theDataCallback, theErrorCallback, false));
    }

    /// <summary>
    /// The reply parses the news array for the callback.
    /// </summary>
    public void GetNews(GameObject handler,
        string theDataCallback,
        string theErrorCallback)
    {
        ISFSObject request = GetExtensionRequestSendObject((int)ClientUserRequestCommandId.GET_NEWS, userId);
        HandleServerRequest(new ServerRequest(ServerRequest.Type.EXTENSION, USER_SERVICE, request, handler, theDataCallback, theErrorCallback, false));
    }

    // only send hp back after trying the battle -> not been destroyed
    public void SendBattleStatus(string opponentId
                                , JSONObject battleData
                                , JSONArray heroHP
                                , string shieldTime
                                , int battleIndex
                                , bool isHardQuit
                                , GameObject handler
                                , string theDataCallback
                                , string theErrorCallback
                                )
    {
        // The status of an unfinished battle is sent with the units, resources and clan units as
        // they stand.
        ISFSObject request = GetExtensionRequestSendObject((int) ClientUserRequestCommandId.SEND_BATTLE_STATUS, userId);
        
        JSONObject unitData = UnitTrainingManager.Save();
        // heroesHP is added inside the unit JSON instead of as a field of its own.
        unitData.Add("heroesHP", heroHP);

        request.PutByteArray("units", Utils.ToByteArray(unitData.ToString()));
        request.PutByteArray("clanUnits", Utils.ToByteArray(UnitTrainingManager.SaveUsedClanUnit().ToString()));
        request.PutByteArray("battleData", Utils.ToByteArray(battleData.ToString()));
        // The resource buildings are sent so the server can update what is left.
        request.PutByteArray("resourceBuildings", Utils.ToByteArray(ObjectManager.SaveResourceBuildings().ToString()));
        request.PutByteArray("opponentClanUnits", Utils.ToByteArray(ClanCastle.Save().ToString()));
        request.PutUtfString("opponentDeductResources", FightScreen.SaveDeductResources().ToString());
        request.PutUtfString("opponentDeductWarBonus", ClanCastle.SaveDeductWarBonusAfterBattle().ToString());
        request.PutByteArray("achievements", Utils.ToByteArray(UIAchievements.SaveAchievements().ToString()));
        request.PutInt("battleIndex", battleIndex);
        // isHQ marks a hard quit.
        request.PutBool("isHQ", isHardQuit);
        request.PutUtfString("shieldActiveTime", shieldTime);

        // Not queued on top, and HandleServerRequest drops it if the battle save was already sent.
        HandleServerRequest(new ServerRequest(ServerRequest.Type.EXTENSION, USER_SERVICE, request, handler, theDataCallback, theErrorCallback, false));
    }

	public void SendBattleStatusWar (string opponentId,
		JSONObject battleData,
		JSONArray heroHP,
		bool isHardQuit,
		GameObject handler,
		string theDataCallback,
		string theErrorCallback
	)
	{
        // Goes to the clan-war service with the war id and the time id that identify the attack.
        ISFSObject request = GetExtensionRequestSendObject((int) ClientUserRequestCommandId.SEND_BATTLE_STATUS_WAR, userId);

		JSONObject unitData = UnitTrainingManager.Save();
		unitData.Add("heroesHP", heroHP);

		request.PutByteArray("units", Utils.ToByteArray(unitData.ToString()));
        request.PutByteArray("clanUnits", Utils.ToByteArray(UnitTrainingManager.SaveUsedClanUnit().ToString()));
		request.PutByteArray("battleData", Utils.ToByteArray(battleData.ToString()));
		request.PutByteArray("opponentClanUnits", Utils.ToByteArray(ClanCastle.Save().ToString()));
		request.PutByteArray("achievements", Utils.ToByteArray(UIAchievements.SaveAchievements().ToString()));
		request.PutBool("isHQ", isHardQuit);
        // The war id comes from TribeWarManager, not from a parameter.
        request.PutInt("warId", TribeWarManager.Instance.warId);
        request.PutLong("timeID", FightScreen.warTimeId);

		HandleServerRequest(new ServerRequest(ServerRequest.Type.EXTENSION, CLAN_WAR_SERVICE, request, handler, theDataCallback, theErrorCallback, false));
	}

    // for attack war opponent
	public void SaveWarBattle(string opponentId,
        int numStars,
        bool isWin,
		JSONObject battleData,
		JSONObject battleReplay,
		GameObject handler,
		string theDataCallback,
		string theErrorCallback)
    {
        // The reply reloads the village through HandleLoadCommand in HandleClanWarServiceResponse.
        ISFSObject request = GetExtensionRequestSendObject((int)ClientUserRequestCommandId.SAVE_WAR_BATTLE, userId);
        request.PutInt("layoutFlags", (int)GAMESTATE_LAYOUTS.GAMESTATE_LAYOUTS_123);
        // Same HUD and unit saves as SaveAllFight.
        request.PutByteArray("hud", Utils.ToByteArray(HUDUser.Instance.SaveForFight().ToString()));
        request.PutByteArray("units", Utils.ToByteArray(UnitTrainingManager.Save().ToString()));
        request.PutByteArray("clanUnits", Utils.ToByteArray(UnitTrainingManager.SaveUsedClanUnit().ToString()));
        request.PutUtfString("opponentId", opponentId);
        request.PutByteArray("achievements", Utils.ToByteArray(UIAchievements.SaveAchievements().ToString()));
        request.PutBool("isWin", isWin);
        // Kept false so the war save does not update the clan castle countdown.
        request.PutBool("shouldUpdateClanCastleBuilt", false); // do not update this war countdown
        request.PutInt("numStars", numStars);
        request.PutInt("warId", TribeWarManager.Instance.warId);
        request.PutLong("timeID", FightScreen.warTimeId);
        request.PutByteArray("battleData", Utils.ToByteArray(battleData.ToString()));
        request.PutByteArray("battleReplayByte", Utils.ToByteArray(BattleEvent.Save()));
        // The player's own objects are sent with the war save.
        request.PutByteArray("objects", Utils.ToByteArray(ObjectManager.Save().ToString()));
        
        // Queued on top, so the war result is sent before older requests.
        HandleServerRequest(new ServerRequest(ServerRequest.Type.EXTENSION, CLAN_WAR_SERVICE, request, handler, theDataCallback, theErrorCallback, true));
    }

    public void SaveDeviceId(string deviceId,
        GameObject handler,
        string theDataCallback,
        string theErrorCallback
        )
    {
        // Any non-iPhone platform is reported as android.
        string platformStr = (Application.platform == RuntimePlatform.IPhonePlayer) ? "ios" : "android";
        // A device id save shares the SAVE command, and the save type separates it.
        ISFSObject request = GetExtensionRequestSendObject((int)ClientUserRequestCommandId.SAVE, userId);
        request.PutInt("saveType", (int) SaveType.DEVICE_ID);
        request.PutUtfString("deviceId", deviceId);
        request.PutUtfString("platform", platformStr);
        HandleServerRequest(new ServerRequest(ServerRequest.Type.EXTENSION, USER_SERVICE, request, handler, theDataCallback, theErrorCallback, false));
    }

    public void SaveDeviceInfoAndCurrency(string currency)
    {
        ISFSObject request = GetExtensionRequestSendObject((int)ClientUserRequestCommandId.SAVE, userId);
        request.PutInt("saveType", (int)SaveType.DEVICE_INFO_AND_CURRENCY);
        // Device info is sent as JSON text.
        request.PutUtfString("deviceInfo", Utils.GetDeviceInfo().ToString());
        request.PutUtfString("currency", currency);
        // No callbacks are given, so the reply only moves the queue on.
        HandleServerRequest(new ServerRequest(ServerRequest.Type.EXTENSION, USER_SERVICE, request, null, null, null, false));
    }

	/// <summary>
	/// The FACEBOOK_ID save reply passes userId back to the callback.
	/// </summary>
	public void SaveFacebookId (string facebookId,
        GameObject handler,
        string theDataCallback,
        string theErrorCallback)
	{
        ISFSObject request = GetExtensionRequestSendObject ((int)ClientUserRequestCommandId.SAVE, userId);	
		request.PutInt ("saveType", (int)SaveType.FACEBOOK_ID);
		request.PutUtfString ("facebookId", facebookId);
        HandleServerRequest(new ServerRequest (ServerRequest.Type.EXTENSION, USER_SERVICE, request, handler, theDataCallback, theErrorCallback, false));
	}
    
    /// <summary>
    /// Keep-alive. It is scheduled again after every send, so it only goes out during idle periods.
    /// </summary>
    public void Ping ()
    {
        // No callbacks are given, so the reply only frees the queue.
        ISFSObject request = GetExtensionRequestSendObject ((int)ClientUserRequestCommandId.PING, userId);
        HandleServerRequest (new ServerRequest (ServerRequest.Type.EXTENSION, USER_SERVICE, request, null, null, null, false), false);
    }

    public void PingKickOnlineTooLong(
        GameObject handler,
        string theDataCallback,
        string theErrorCallback)
    {
        ISFSObject request = GetExtensionRequestSendObject((int)ClientUserRequestCommandId.PING, userId);
        // Same command as Ping, with a flag asking the server to apply the online-too-long check.
        request.PutBool("kickOnlineTooLong", true);
        HandleServerRequest(new ServerRequest(ServerRequest.Type.EXTENSION, USER_SERVICE, request, handler, theDataCallback, theErrorCallback, false), false );
    }

    public void SendDAU()
    {
        // No callbacks are given. The reply calls a null method name on this object, which does
        // nothing.
        ISFSObject request = GetExtensionRequestSendObject((int)ClientUserRequestCommandId.SEND_DAU, userId);
        HandleServerRequest(new ServerRequest(ServerRequest.Type.EXTENSION, USER_SERVICE, request, null, null, null, false));
    }

    // clan tribe war
    public void GetTribeWarUsers (string clanId,
        GameObject handler,
        string theDataCallback,
        string theErrorCallback)
    {
        // The reply passes the whole response object to the callback, as do all war commands
        // except the war save.
        ISFSObject request = GetExtensionRequestSendObject((int)ClientUserRequestCommandId.GET_TRIBE_WAR_USER, userId);
        request.PutUtfString("clanId", clanId);
        HandleServerRequest (new ServerRequest (ServerRequest.Type.EXTENSION, CLAN_WAR_SERVICE, request, handler, theDataCallback, theErrorCallback, false));
    }

    public void LoadClanWarOpponent (string playerId, string clanId,
        GameObject handler,
        string theDataCallback,
        string theErrorCallback)
    {
        // The clanId argument is sent under the key clanWarId.
        ISFSObject request = GetExtensionRequestSendObject ((int)ClientUserRequestCommandId.LOAD_WAR_USER_DATA, userId);  
        request.PutUtfString("clanWarId", clanId);
        request.PutUtfString("opponentId", playerId);
        HandleServerRequest(new ServerRequest(ServerRequest.Type.EXTENSION, CLAN_WAR_SERVICE, request, handler, theDataCallback, theErrorCallback, false));
    }

    // join or not join tribe war
    public void SetTribeWarPreference (bool inClanWar,
        GameObject handler,
        string theDataCallback,
        string theErrorCallback)
    {
        // Sets whether the player takes part in wars.
        ISFSObject request = GetExtensionRequestSendObject((int)ClientUserRequestCommandId.SET_TRIBE_WAR_PREFERENCE, userId);
        request.PutBool("inClanWar", inClanWar);
        HandleServerRequest (new ServerRequest (ServerRequest.Type.EXTENSION, CLAN_WAR_SERVICE, request, handler, theDataCallback, theErrorCallback, false));
    }

    // scout a village in war
    public void ScoutVillageInWar (string clanId, string memberId, int warSize, int warId,
        GameObject handler,
        string theDataCallback,
        string theErrorCallback)
    {
        // Scouting needs the clan, member, war size and war id.
        ISFSObject request = GetExtensionRequestSendObject((int)ClientUserRequestCommandId.SCOUT_VILLAGE, userId);
        request.PutUtfString("clanId", clanId);
        request.PutUtfString("memberId", memberId);
        request.PutInt("size", warSize);
        request.PutInt("warId", warId);
        HandleServerRequest (new ServerRequest (ServerRequest.Type.EXTENSION, CLAN_WAR_SERVICE, request, handler, theDataCallback, theErrorCallback, false));
    }

    // request search for war opponent
    public void StartWarSearch (string warMemberIdStr, bool isReduceWarSize,
        GameObject handler,
        string theDataCallback,
        string theErrorCallback)
    {
        // The member ids come as one prepared string, with a flag for a smaller war.
        ISFSObject request = GetExtensionRequestSendObject((int)ClientUserRequestCommandId.ENTER_TRIBE_WAR_QUEUE, userId);
        request.PutUtfString("userIds", warMemberIdStr);
        request.PutBool("isReduceSize", isReduceWarSize);
        HandleServerRequest (new ServerRequest (ServerRequest.Type.EXTENSION, CLAN_WAR_SERVICE, request, handler, theDataCallback, theErrorCallback, false));
    }

    // get all war logs between 2 clans
    public void GetAllWarLogs(string clanId,
        GameObject handler,
        string theDataCallback,
        string theErrorCallback)
    {
        // The reply lists all war logs against the given clan.
        ISFSObject request = GetExtensionRequestSendObject((int)ClientUserRequestCommandId.GET_ALL_WAR_LOGS, userId);
        request.PutUtfString("clanId", clanId);
        HandleServerRequest(new ServerRequest(
            ServerRequest.Type.EXTENSION, CLAN_WAR_SERVICE, request, handler, theDataCallback, theErrorCallback, false));
    }

    // get a clan info (for search war logs)
    public void GetClanInfo(string clanId,
        GameObject handler,
        string theDataCallback,
        string theErrorCallback)
	{
        // Goes to the clan-war service even though it loads general clan info.
        ISFSObject request = GetExtensionRequestSendObject((int)ClientUserRequestCommandId.GET_CLAN_INFO, userId);
        request.PutUtfString("clanId", clanId);
        HandleServerRequest(new ServerRequest(
            ServerRequest.Type.EXTENSION, CLAN_WAR_SERVICE, request, handler, theDataCallback, theErrorCallback, false));
    }

    // cancel war search
    public void CancelWarSearch (string clanId,
        GameObject handler,
        string theDataCallback,
        string theErrorCallback)
    {
        // Ends the search for the given clan.
        ISFSObject request = GetExtensionRequestSendObject((int)ClientUserRequestCommandId.FINISH_TRIBE_WAR_SEARCHING, userId);
        request.PutUtfString("clanId", clanId);
        HandleServerRequest (new ServerRequest (ServerRequest.Type.EXTENSION, CLAN_WAR_SERVICE, request, handler, theDataCallback, theErrorCallback, false));
    } 

    // delete war after clan war is ended
    public void RemoveWar (string clanId, int warId,
        GameObject handler,
        string theDataCallback,
        string theErrorCallback)
    {
        // Removes the ended war identified by clan and war id.
        ISFSObject request = GetExtensionRequestSendObject((int)ClientUserRequestCommandId.END_CLAN_WAR, userId);
        request.PutUtfString("clanId", clanId);
        request.PutInt("warId", warId);
        HandleServerRequest (new ServerRequest (ServerRequest.Type.EXTENSION, CLAN_WAR_SERVICE, request, handler, theDataCallback, theErrorCallback, false));
    }

    // load war map
    public void GetWarMap (string clanId, int warSize, int warId,
        GameObject handler,
        string theDataCallback,
        string theErrorCallback)
    {
        // The map is identified by clan and size, and optionally by war id.
        ISFSObject request = GetExtensionRequestSendObject((int)ClientUserRequestCommandId.GET_WAR_MAP, userId);
        request.PutUtfString("clanId", clanId);
        request.PutInt("size", warSize);
        // -1 leaves out warId, so the server picks the war.
        if (warId != -1)
            request.PutInt("warId", warId);
        HandleServerRequest(new ServerRequest(ServerRequest.Type.EXTENSION, CLAN_WAR_SERVICE, request, handler, theDataCallback, theErrorCallback, false));
    }

    public void GetOldWarMap(string clanId, int warSize, int warId,
        GameObject handler,
        string theDataCallback,
        string theErrorCallback)
    { 
        // Unlike GetWarMap, the war id is always sent.
        ISFSObject request = GetExtensionRequestSendObject((int)ClientUserRequestCommandId.GET_OLD_WAR_MAP, userId);
        Debug.Log("GetOldWarMap " + clanId + " " + warId);
        request.PutUtfString("clanId", clanId);
        request.PutInt("size", warSize);
        request.PutInt("warId", warId);
        HandleServerRequest(new ServerRequest(ServerRequest.Type.EXTENSION, CLAN_WAR_SERVICE, request, handler, theDataCallback, theErrorCallback, false));
    }
    
    // load war replay data
    public void LoadWarReplayData(string replayId,
        GameObject handler,
        string theDataCallback,
        string theErrorCallback)
	{
        // The reply passes the whole response object, with the replay bytes, to the callback.
        ISFSObject request = GetExtensionRequestSendObject((int)ClientUserRequestCommandId.GET_WAR_REPLAY_BYTE, userId);
    	request.PutUtfString("replayId", replayId);
        HandleServerRequest(new ServerRequest(ServerRequest.Type.EXTENSION, CLAN_WAR_SERVICE, request, handler, theDataCallback, theErrorCallback, false));
	}
		
	// donate war troop
    public void DonateWarTroop (string clanId, string memberId, int unitType, int unitLevel, int unitSpace,
        GameObject handler,
        string theDataCallback,
        string theErrorCallback)
    {
        // Donation data for a war member.
        ISFSObject request = GetExtensionRequestSendObject((int)ClientUserRequestCommandId.DONATE_TROOP_WAR, userId);
        request.PutUtfString("clanId", clanId);
        request.PutUtfString("memberId", memberId);
        request.PutInt("unitType", unitType);
        request.PutInt("unitLevel", unitLevel);
        request.PutInt("unitSpace", unitSpace);
        // The war size comes from TribeWarManager, not from a parameter.
        request.PutInt("size", TribeWarManager.Instance.warSize);
        HandleServerRequest(new ServerRequest(ServerRequest.Type.EXTENSION, CLAN_WAR_SERVICE,
            request, handler, theDataCallback, theErrorCallback, false));
    }

    public void TriBeWarRequestTroops (string clanId, string message,
        GameObject handler,
        string theDataCallback,
        string theErrorCallback)
    {
        // The donation request text is sent as donateMsg.
        ISFSObject request = GetExtensionRequestSendObject((int)ClientUserRequestCommandId.REQUEST_TROOP_TRIBE_WAR, userId);
        request.PutUtfString("clanId", clanId);
        request.PutUtfString("donateMsg", message);
        HandleServerRequest(new ServerRequest(ServerRequest.Type.EXTENSION, CLAN_WAR_SERVICE,
            request, handler, theDataCallback, theErrorCallback, false));
    }

	// request war battle log
	public void LoadWarBattleLog(int warId,
        GameObject handler,
        string theDataCallback,
        string theErrorCallback)
	{
		// The reply passes the whole response object to the callback.
		ISFSObject request = GetExtensionRequestSendObject((int)ClientUserRequestCommandId.GET_WAR_BATTLE_LOG, userId);
		request.PutInt ("warId", warId);
        HandleServerRequest(new ServerRequest(ServerRequest.Type.EXTENSION, CLAN_WAR_SERVICE, request, handler, theDataCallback, theErrorCallback, false));
    }
    #endregion

    #region SFS_SEND_RECEIVE_MESSAGES

    /// <summary>
    /// The transaction is stored in PurchaseManager before it is sent. If sending fails or the app
    /// closes, it can be replayed through PurchaseAgain until the server confirms it and it is
    /// removed.
    /// </summary>
    public void Purchase (GooglePurchase transaction)
    {
        // The UI update and logging are wrapped, so a failure there cannot stop the purchase from
        // being stored and sent.
        try
        {
            if (UIShopTreasure.Instance != null)
                UIShopTreasure.Instance.UpdatePurchasingText(true);
            // Logging reads the server time, which throws before the first ServerTime. The catch
            // handles that.
            Singleton<LogManager>.Instance.WriteLog(LogType.SEND_PURCHASE_GG_SERVER, GetCurrentServerTime(), "SEND PURCHASE TO SERVER | productId: " + transaction.productId + " | orderId " + transaction.orderId);
        }
        catch (System.ArgumentNullException exception)
        {
            Debug.LogError("Purchase ArgumentNullException " + exception.ToString());
        }
        catch (Exception exception1)
        {
            Debug.LogError("Purchase Second ArgumentNullException " + exception1.ToString());
        }
        Debug.Log("========Purchase============" + transaction.ToString());
        // Blocks village saves until the server answers the purchase.
        isWaitingPurchaseCallback = true;
        // The SKU may be unknown locally. The price is then 0 and the currency empty.
        GoogleSkuInfo googleSkuInfo = InAppBillingAndroid.Find(transaction.productId);
        // This JSON is both the stored copy and, when rebuilt, the key that PurchaseManager.Remove
        // uses.
        JSONObject json = new JSONObject();
        json.Add("originalJson", JSONObject.Parse(transaction.originalJson));
        json.Add("signature", transaction.signature);
        // Google prices come in micros. 4990000 becomes 4.99.
        json.Add("price", googleSkuInfo != null ? googleSkuInfo.priceAmountMicros / 1000000.0f : 0f);
        json.Add("currencyCode", googleSkuInfo != null ? googleSkuInfo.priceCurrencyCode : string.Empty);
        try
        {
            // The stored copy is the one PurchaseAgain later replays.
            PurchaseManager.Add(json.ToString());
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent("ReceivedGoogleTransaction");
        }
        catch (System.ArgumentNullException exception)
        {
            Debug.LogError("Purchase ArgumentNullException " + exception.ToString());
        }
        catch (Exception exception)
        {
            Debug.LogError("Purchase Second ArgumentNullException " + exception.ToString());
        }

        // do not process if not in game screen
        if (Global.isOnGameScreen && Global.isScreenLoaded)
        {
            // Away from the game screen the purchase is only stored, and isWaitingPurchaseCallback
            // stays set until a purchase reply or a restart clears it.
            ISFSObject request = GetExtensionRequestSendObject((int)ClientUserRequestCommandId.PURCHASE, userId);
            request.PutBool("isProductionMode", PURCHASE_PRODUCTION_MODE);
            // The original JSON and the signature go as bytes.
            request.PutByteArray("transaction", Utils.ToByteArray(transaction.originalJson));
            request.PutByteArray("signature", Utils.ToByteArray(transaction.signature));
            request.PutUtfString("platform", "android");
            request.PutFloat("price", googleSkuInfo != null ? googleSkuInfo.priceAmountMicros / 1000000.0f : 0f);
            request.PutUtfString("currencyCode", googleSkuInfo != null ? googleSkuInfo.priceCurrencyCode : string.Empty);

            // Not queued on top, so the purchase waits behind older requests.
            HandleServerRequest(
                new ServerRequest(
                    ServerRequest.Type.EXTENSION,
                    USER_SERVICE,
                    request,
                    gameObject,
                    "PurchaseSuccess",
                    "PurchaseError",
                    false
                )
            );
        }
    }

    /// <summary>
    /// Replays a stored purchase. Its JSON shape must match the one written in Purchase:
    /// originalJson, signature, price and currencyCode.
    /// </summary>
    public void PurchaseAgain(string transaction)
    {
        // Blocks saves until the replayed purchase is answered.
        isWaitingPurchaseCallback = true;
        // The stored text is parsed back into the four fields written by Purchase.
        JSONObject transactionJson = JSONObject.Parse(transaction);
        JSONObject originalJson = transactionJson.GetObject("originalJson");
        ISFSObject request = GetExtensionRequestSendObject((int)ClientUserRequestCommandId.PURCHASE, userId);
        request.PutBool("isProductionMode", PURCHASE_PRODUCTION_MODE);
        // Missing fields are logged, and the request is still sent with whatever was filled in.
        try
        {
            request.PutByteArray("transaction", Utils.ToByteArray(transactionJson.GetObject("originalJson").ToString()));
            request.PutByteArray("signature", Utils.ToByteArray(transactionJson.GetString("signature")));
            request.PutUtfString("platform", "android");
            request.PutFloat("price", (float)transactionJson.GetNumber("price"));
            request.PutUtfString("currencyCode", transactionJson.GetString("currencyCode"));
        }
        catch (System.ArgumentNullException exception)
        {
            Debug.LogError("PurchaseAgain ArgumentNullException " + exception.ToString());
        }
        catch (Exception exception)
        {
            Debug.LogError("PurchaseAgain Second ArgumentNullException " + exception.ToString());
        }
        // The replies go to PurchaseSuccess or PurchaseError on this component.
        HandleServerRequest(new ServerRequest(ServerRequest.Type.EXTENSION, USER_SERVICE, 
            request, gameObject, "PurchaseSuccess", "PurchaseError", false));
        // The log reads productId and orderId from the original JSON, and a failure is only
        // logged.
        try
        {
            Singleton<LogManager>.Instance.WriteLog(LogType.SEND_PURCHASE_GG_SERVER, GetCurrentServerTime(), "Purchase Again | productId: " + originalJson.GetString("productId") + " orderId: " + originalJson.GetString("orderId"));
        }
        catch (System.ArgumentNullException exception)
        {
            Debug.LogError("PurchaseAgain ArgumentNullException " + exception.ToString());
        }
        catch (Exception exception)
        {
            Debug.LogError("PurchaseAgain Second ArgumentNullException " + exception.ToString());
        }
    }

    /// <summary>
    /// Gems are credited and the stored copy removed even if reading the transaction fails. The
    /// removal key is rebuilt in the same shape it was stored in.
    /// </summary>
    void PurchaseSuccess(ISFSObject data)
    {
        // productValue is credited below as gems.
        int deltaValue = data.GetInt("productValue");
        // Without rateToUSD the price is used as it is, at a rate of 1.
        float rateToUSD = 1f;
        if (data.ContainsKey("rateToUSD"))
        {
            rateToUSD = data.GetFloat("rateToUSD");
        }
        
        // productId stays null if parsing fails. The shop update below still runs with it.
        string productId = null;
        try
        {
            // The transaction is parsed only to read the order and product ids.
            JSONObject transactionJson = JSONObject.Parse(data.GetUtfString("transaction"));

            Debug.Log ("PurchaseSuccess " + transactionJson.GetString("orderId"));
            // A missing productId is only logged, and the gems are still credited.
            productId = transactionJson.GetString("productId");
            if (productId != null)
            {
                // check if it is the promo decoration purchase
                if (data.GetInt("isPromoCode") == 1
                    && productId == "ba.lum.tribalrivals.pearls.vipdecorationpromo.ar")
                {
                    Global.isRedeemDecor = true;
                    
                    // save immediately after redeeming the vip item
                    Manager.gameData.Save(true, false); 
                    // if is not in tutorial
                    if (!ChapterManager.IsTutorialRunning && Global.isRedeemDecor)
                    {
                        UIPopup.Instance.SetContent(UIPopup.PopupType.PROMO_DECORATION_ANDROID_SUCCESS, null, null);
                    }
                }
                else
                {
                    // Other purchases are reported to analytics here, and the promo decoration is
                    // not.
                    UpdateGameAnalytics(productId, transactionJson, rateToUSD, data.GetUtfString("signature"), data.GetInt("isPromoCode"));
                }
            }
            else
            {
                // A missing product id is logged with the raw transaction.
                Debug.Log("PurchaseSuccess | productId is Null | " + data.GetUtfString("transaction"));
                Singleton<LogManager>.Instance.WriteLog(LogType.RECEIVE_ERROR_FROM_SERVER, GetCurrentServerTime(), "PurchaseSuccess | productId == null | " + data.GetUtfString("transaction"));
            }
        }
        catch (System.ArgumentNullException exception)
        {
            Debug.LogError("ArgumentNullException " + exception.ToString());
        }
        catch (Exception exception)
        {
            Debug.LogError("Second ArgumentNullException " + exception.ToString());
        }

        // Gems are added outside the try block, so a parsing failure does not stop the credit.
        HUDUser.Instance.AddResource(HUDUser.UseResource.GEM, deltaValue, false);
        // The removal JSON is rebuilt from the reply's four fields in the same order Purchase
        // stored them.
        JSONObject removejson = new JSONObject();
        removejson.Add("originalJson", JSONObject.Parse(data.GetUtfString("transaction")));
        removejson.Add("signature", data.GetUtfString("signature"));
        removejson.Add("price", data.GetFloat("price"));
        removejson.Add("currencyCode", data.GetUtfString("currencyCode"));
        Debug.Log ("========Purchase Success====Remove=======" + removejson.ToString());
        // Checking right after removing sends the next pending purchase, if any.
        PurchaseManager.Remove(removejson.ToString());
        PurchaseManager.Check();

        // Any successful purchase marks the account as paying.
        AccountManager.SetPaidUser (true);
        // The fly text and the shop update follow the credit.
        NoticePurchaseSuccess(data.GetUtfString("transaction"), deltaValue);
        
        // The shop popup closes and updates even when productId could not be read.
        if (UIShopTreasure.Instance != null)
        {
            UIShopTreasure.Instance.ClosePurchasingPopup();
            UIShopTreasure.Instance.UpdateUIAfterPurchase(productId);
        }
        // Saves are allowed again once the purchase is done.
        isWaitingPurchaseCallback = false;
    }

    /// <summary>
    /// A duplicate means the server already credited this order. It is only counted for analytics
    /// if this client has not already reported that order id.
    /// </summary>
    void PurchaseError(ISFSObject data)
    {
        // The reply comes as the whole object, because the error path passes objIn.
        int errorCode = data.GetInt("errorCode");
        // UI locks are released only on the game screen, while the waiting flag is cleared
        // everywhere.
        if (Director.Instance.IsGameScreen())
        {
            // release all waiting locks
            if (UIShopTreasure.Instance != null)
            {
                UIShopTreasure.Instance.FinishPurchaseGem();
            }

            if (UIShopTreasure.Instance != null)
            {
                UIShopTreasure.Instance.ClosePurchasingPopup();
            }
        }
        // Cleared before the duplicate check, so saves resume in both branches.
        isWaitingPurchaseCallback = false;
        // Without the flag the reply counts as a real error.
        bool isDuplicated = data.ContainsKey("isDuplicated") ? data.GetBool("isDuplicated") : false;
        if (isDuplicated)
        {
            Debug.Log("+++++++PurchaseError Duplicate+++++++++");
            float rateToUSD = 1f;
            if (data.ContainsKey("rateToUSD"))
            {
                rateToUSD = data.GetFloat("rateToUSD");
            }

            // A duplicate reply still carries the transaction, which is parsed to read its ids.
            JSONObject transactionJson = JSONObject.Parse(data.GetUtfString("transaction"));

            string productId = null;
            productId = transactionJson.GetString("productId");
            if (lastTransactionId != transactionJson.GetString("orderId"))
            {
                UpdateGameAnalytics(productId, transactionJson, rateToUSD, data.GetUtfString("signature"), data.GetInt("isPromoCode"));
            }
        }
        else
        {
            // A real error shows the localized text and is logged.
            Debug.Log("------PurchaseError Error----------");
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent("InvalidPurchase");
            // The red fly text stays for two seconds.
            HUDRoot.Instance.AddFlyText(Vector3.zero, ServerError.ToString(errorCode), Color.red, 0f, 2f, false);
            try
            {
                Singleton<LogManager>.Instance.WriteLog(LogType.PURCHASE_ERROR, GetCurrentServerTime(), "PurchaseError " + errorCode);
            }
            catch (System.ArgumentNullException exception)
            {
                Debug.LogError("purchaseFailed ArgumentNullException " + exception.ToString());
            }
            catch (Exception exception)
            {
                Debug.LogError("purchaseFailed Second ArgumentNullException " + exception.ToString());
            }
        }
    }

    private bool IsPromoIAP(string transID)
    {
        if (transID.Trim() == GameConstants.PROMO_IAP_PRODUCT_ID)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Looks up the bought product in the shop list so the fly text can name it. An unknown product
    /// shows no text, but the shop is still told about the success.
    /// </summary>
    void NoticePurchaseSuccess(string transactionData, int productValue)
    {
        // Nothing is shown away from the game screen.
        if (Global.isOnGameScreen)
        {
            JSONObject jsonObject = JSONObject.Parse(transactionData);
            // The loop stops at the first matching product.
            for (int i = 0; i < UIShopTreasure.LIST_ITEMS.Length; i++)
                if (UIShopTreasure.LIST_ITEMS[i].productID == jsonObject.GetString("productId"))
                {
                    // The name variable is filled in before the template is processed.
                    UIVariables.AddVar("name", Localization.instance.Get(UIShopTreasure.LIST_ITEMS[i].name));
                    HUDRoot.Instance.AddFlyText(Vector3.zero,
                                                StringProcessor.GetProcessString("SFSConnector_PurchasePearlSuccessfully", true),
                                                Color.green, 1.0f, 2.0f, false);
                    break;
                }

            // The shop popup updates itself after any successful purchase.
            if (UIShopTreasure.Instance != null)
            {
                UIShopTreasure.Instance.PurchaseGemSuccess();
            }
        }
    }

    /// <summary>
    /// The price is scaled by rateToUSD and IAP_RATIO, then sent to analytics in cents. For
    /// example, 4.99 at rate 1 and ratio 1 gives 499. Promo-code purchases are tracked at zero
    /// value.
    /// </summary>
    public void UpdateGameAnalytics(string productId, JSONObject transaction, float rateToUSD, string signature, int isPromoCode = 0)
    {
        // The SKU is looked up again, so the analytics use the store's price and currency.
        GoogleSkuInfo skuInfo = InAppBillingAndroid.Find(productId);
        if (skuInfo != null)
        {
            // A promo code gives no revenue event, only a zero-value entry.
            if (isPromoCode != 1)
            {
                float valueUSD = skuInfo.priceAmountMicros / 1000000.0f;               	

                // The debug line leaves out rateToUSD, so it can differ from the value that is
                // sent.
                Debug.Log("UpdateGameAnalytics " + skuInfo.productId + " " + skuInfo.priceCurrencyCode + " " + valueUSD + " " + (int)(valueUSD * GameConstants.IAP_RATIO * 100));
                
                // MyAdjust gets the value before the conversion to cents.
                MyAdjust.Instance.AddPackage(skuInfo.productId, valueUSD * rateToUSD * GameConstants.IAP_RATIO);
                
                // GameAnalytics is given the transaction JSON and the signature along with the
                // value in cents.
                GameAnalytics.NewBusinessEventGooglePlay("USD", (int)(valueUSD * rateToUSD * GameConstants.IAP_RATIO * 100), "purchasePearls", "purchasePearls", "purchasePearls", transaction.ToString(), signature);
                Singleton<LogManager>.Instance.WriteLog(LogType.IAP_TO_GA, GetCurrentServerTime(), "Send IAP to GA | productId: " + productId + " | " + transaction.GetString("orderId"));
                
                // totalIAP grows by the converted price, without IAP_RATIO.
                AccountManager.totalIAP += valueUSD * rateToUSD;
                
                // Remembers the order so that a later duplicate reply is not counted twice.
                lastTransactionId = transaction.GetString("orderId");
            }
            else
            {
                // Promo purchases are reported with the .ASCP suffix and a value of 0.
                MyAdjust.Instance.AddPackage(skuInfo.productId + ".ASCP", 0);
            }
        }
        else
        {
            // An unknown SKU is only logged.
            Singleton<LogManager>.Instance.WriteLog(LogType.RECEIVE_ERROR_FROM_SERVER, GetCurrentServerTime(), "UpdateGameAnalytics | productId == null | productId: " + productId + " | " + transaction.GetString("orderId"));
        }
    }

    /// <summary>
    /// Every extension request carries the command, the user, a timestamp that the response echoes
    /// back to match it, and the seconds since the last login anchor.
    /// </summary>
    private ISFSObject GetExtensionRequestSendObject (int commandId, string userId)
    {
        // Every extension request starts from this object, and callers add their own fields.
        ISFSObject requestArray = new SFSObject ();
		requestArray.PutInt ("commandId", commandId);
        // With trimming on, spaces around the id are removed before it is sent.
        if (GameConstants.ENABLE_TRIM_USERID)
        {
            requestArray.PutUtfString("userId", userId.Trim());
        }
        else {
            requestArray.PutUtfString("userId", userId);
        }
        // let the server know this request is sent while reconnecting
        if (isReconnecting)
        {
            requestArray.PutBool("isReconnect", isReconnecting);
            requestArray.PutBool("isFight", Global.isOnFightScreen);
        }

		// The timestamp uses local time, not UTC. It only has to be unique and echoed back, since
		// it is compared for equality with the response.
		requestArray.PutLong("timeStamp", (long)(DateTime.Now - new DateTime(1970, 1, 1)).TotalMilliseconds);

		// If login was at realtime 100 and this runs at 160.5, clientPassedTime is 60.5.
		requestArray.PutFloat("clientPassedTime", Time.realtimeSinceStartup - lastGetHackServerTime);

        return requestArray;
    }

    /// <summary>
    /// Requires checkHackTime to have a value. Reading .Value on an empty nullable throws.
    /// </summary>
    public static DateTime GetHackServerTime()
    {
        DateTime time = checkHackTime.Value;
        time = time.AddSeconds(Time.realtimeSinceStartup - lastGetHackServerTime);

        return time;
    }

    /// <summary>
    /// Every extension reply lands here: the clock and token are refreshed, the reply is dispatched
    /// if it belongs to the request in flight, and then the next queued request is sent.
    /// </summary>
    void OnExtensionResponse (BaseEvent e)
    {
		// cmd is the extension name the reply came from.
		string cmd = (string)e.Params ["cmd"];
		ISFSObject objIn = (SFSObject)e.Params ["params"];

        string serverTimeString = objIn.GetUtfString("ServerTime");
        // Some responses carry an empty or "null" time. The server clock is only re-anchored when
        // a real value arrives, and lastGetServerTime is reset together with it so elapsed time is
        // measured from the same point.
        if (serverTimeString != string.Empty && serverTimeString != "null")
        {
            serverTime = Utils.ConvertStringToTime(objIn.GetUtfString("ServerTime"));
            lastGetServerTime = Time.realtimeSinceStartup;
        }

        // Falls back to this component so that SendMessage calls below never run on a null
        // handler. A name this object does not define is simply ignored because of
        // DontRequireReceiver.
        if (callbackHandler == null)
            callbackHandler = gameObject;

        // The session token is replaced whenever the server sends a new one. Every later extension
        // request carries the latest value.
        if (objIn.GetUtfString("token") != null && objIn.GetUtfString("token") != string.Empty)
        {
            token = objIn.GetUtfString("token");   
        }

        // The echoed timestamp of the request this reply answers.
        long timeStamp = objIn.GetLong("timeStamp");

		// With nothing in flight, only event-service messages are handled.
		if (currentRequest != null)
        {
			// A response belongs to the request in flight only when its timeStamp echoes the one
			// sent with that request. A zero timeStamp is accepted for any request. A late reply
			// from an older, re-sent request has a different stamp, so it cannot fire the
			// callbacks of the current one.
			if (timeStamp == 0 ||
				(timeStamp > 0 && timeStamp == currentRequest.requestData.GetLong ("timeStamp")))
            {
		        // Any other service name is not dispatched.
		        if (cmd == USER_SERVICE)
                {
                    HandleUserServiceResponse(objIn);
                }
                else if (cmd == CLAN_SERVICE)
                {
                    HandleClanServiceResponse(objIn);
                }
                else if (cmd == CLAN_WAR_SERVICE)
                {
                    HandleClanWarServiceResponse(objIn);            
                }
            }
        }

        // Event-service messages are pushed by the server and are not tied to a request, so they
        // are handled even when nothing is in flight.
        if (cmd == EVENT_SERVICE) {
            // Event messages are handled in addition to, not instead of, the matched dispatch.
            HandleEventServiceReponse (objIn);
        }
        // Any extension response, matched or not, ends the in-flight state and clears the timeout
        // and ping bookkeeping. That is what lets the queue move on.
        numFailedRequests = 0;
        requestServing = false;

        currentRequest = null;
        Global.isWeakConnection = false;
        pingingGoogle = false;
        finishedPingGoogle = false;
        pingGoogleSuccessed = false;

        if (Director.Instance != null && Director.Instance.screenDim != null)
            Director.Instance.screenDim.HideWeakConnection();

        // Sends the next queued request. Without this call the queue would stall after every
        // response.
        HandleServerRequest();
		
	}

    #region WAR_RESPONSES

    /// <summary>
    /// Each OK command passes the whole response object to dataCallback, except SAVE_WAR_BATTLE,
    /// which applies a reload. Errors go straight to errorCallback with the whole object and do not
    /// pass through HandleServerError.
    /// </summary>
    void HandleClanWarServiceResponse (ISFSObject objIn)
    {				
        int errorCode = objIn.GetInt ("errorCode");
        if (errorCode == (int)ServerError.Code.OK)
        {   
            // Commands without a case call no callback, but the queue still moves on in
            // OnExtensionResponse.
            int commandId = objIn.GetInt("commandId");
            switch (commandId)
            {
                case (int)ClientUserRequestCommandId.LOAD_WAR_USER_DATA:
                    callbackHandler.SendMessage(dataCallback, objIn, SendMessageOptions.DontRequireReceiver);
                    break;
                case (int)ClientUserRequestCommandId.GET_TRIBE_WAR_USER:
                    callbackHandler.SendMessage(dataCallback, objIn, SendMessageOptions.DontRequireReceiver);
                    break;
                case (int)ClientUserRequestCommandId.SET_TRIBE_WAR_PREFERENCE:
                    callbackHandler.SendMessage(dataCallback, objIn, SendMessageOptions.DontRequireReceiver);
                    break;
                case (int)ClientUserRequestCommandId.ENTER_TRIBE_WAR_QUEUE:
                    callbackHandler.SendMessage (dataCallback, objIn, SendMessageOptions.DontRequireReceiver);
                    break;
                case (int)ClientUserRequestCommandId.FINISH_TRIBE_WAR_SEARCHING:
                    callbackHandler.SendMessage (dataCallback, objIn, SendMessageOptions.DontRequireReceiver);
                    break;
                case (int)ClientUserRequestCommandId.END_CLAN_WAR:
                    callbackHandler.SendMessage(dataCallback, objIn, SendMessageOptions.DontRequireReceiver);
                    break;
                case (int)ClientUserRequestCommandId.GET_WAR_MAP:
                    callbackHandler.SendMessage(dataCallback, objIn, SendMessageOptions.DontRequireReceiver);
                    break;
                case (int)ClientUserRequestCommandId.GET_OLD_WAR_MAP:
                    callbackHandler.SendMessage(dataCallback, objIn, SendMessageOptions.DontRequireReceiver);
                    break;
                case (int)ClientUserRequestCommandId.GET_WAR_REPLAY_BYTE:
                    callbackHandler.SendMessage(dataCallback, objIn, SendMessageOptions.DontRequireReceiver);
                    break;
                case (int)ClientUserRequestCommandId.DONATE_TROOP_WAR:
                    callbackHandler.SendMessage(dataCallback, objIn, SendMessageOptions.DontRequireReceiver);
                    break;
                case (int)ClientUserRequestCommandId.SCOUT_VILLAGE:
                    callbackHandler.SendMessage(dataCallback, objIn, SendMessageOptions.DontRequireReceiver);
                    break;
                case (int)ClientUserRequestCommandId.REQUEST_TROOP_TRIBE_WAR:
                    callbackHandler.SendMessage(dataCallback, objIn, SendMessageOptions.DontRequireReceiver);
                    break;
                case (int)ClientUserRequestCommandId.GET_WAR_BATTLE_LOG:
                    callbackHandler.SendMessage(dataCallback, objIn, SendMessageOptions.DontRequireReceiver);
                    break;
                case (int)ClientUserRequestCommandId.SAVE_WAR_BATTLE:
                    // Sent achievements are removed once the war save is confirmed.
                    UIAchievements.RemoveSentFinishedAchievements();
                    // The stored analytics error text is cleared after a confirmed save.
                    GameData.GA_ERROR = string.Empty;
                    int loadErrorCode = objIn.GetInt("errorCode");
                    if (loadErrorCode == (int)ServerError.Code.OK)
                    {
                        // The war save reply carries the reloaded village.
                        HandleLoadCommand(objIn);
                    }
                    else
                    {
                        FightScreen.saveFightLoadErrorCode = loadErrorCode;
                        callbackHandler.SendMessage(dataCallback, objIn, SendMessageOptions.DontRequireReceiver);
                    }
                    break;
                case (int)ClientUserRequestCommandId.SEND_BATTLE_STATUS_WAR:
                    callbackHandler.SendMessage(dataCallback, objIn, SendMessageOptions.DontRequireReceiver);
					break;
                case (int)ClientUserRequestCommandId.GET_ALL_WAR_LOGS:
                    callbackHandler.SendMessage(dataCallback, objIn, SendMessageOptions.DontRequireReceiver);
                    break;
                case (int)ClientUserRequestCommandId.GET_CLAN_INFO:
                    callbackHandler.SendMessage(dataCallback, objIn, SendMessageOptions.DontRequireReceiver);
                    break;
            }
        }
        else
		{
			// The error code is logged before the object is passed on.
			Debug.Log ("error: " + errorCode);	

			callbackHandler.SendMessage (errorCallback, objIn, SendMessageOptions.DontRequireReceiver);
		}
    }

    #endregion

    /// <summary>
    /// Applies a full load. The game state goes to dataCallback, and account fields are only set
    /// when loading yourself or in web admin.
    /// </summary>
    void HandleLoadCommand (ISFSObject objIn)
    {
        // Any full load ends the first-play state.
        isFirstPlay = false;
        
        // The castle-built flag is applied only when the reply carries it.
        if (objIn.ContainsKey("shouldUpdateClanCastleBuilt"))
        {
            ClanCastle.shouldUpdateClanCastleBuilt = objIn.GetBool("shouldUpdateClanCastleBuilt");
        }

        // Layout slots are numbered from 1 when stored. Null entries mean the slot was not sent
        // and keep their current value.
        if (objIn.ContainsKey("layouts"))
        {
            // The array holds one entry per slot, and null entries are skipped.
            ISFSArray layoutArray = objIn.GetSFSArray("layouts");
            for (int i = 0; i < GAME_LAYOUT_MAX; i++)
            {
                if(layoutArray.IsNull(i))
                    continue;
                // Entry 0 fills slot 1 and entry 5 fills slot 6.
                UIPopupEditVillage.SetLayoutMapByIndex(i + 1, layoutArray.GetByteArray(i).Bytes);
            }    
        }

        // The game state arrives as bytes of JSON text.
        string gameData = Utils.FromByteArray (objIn.GetByteArray ("gameState"));
		JSONObject loadedGameData = JSONObject.Parse (gameData);
        
        
        // Achievements come as a separate string and are merged into the game state under
        // Achievement when present.
        string achievementStr = objIn.GetUtfString ("achievements");
        if (achievementStr != string.Empty && achievementStr != null)
        {
            loadedGameData.Add ("Achievement", JSONArray.Parse (achievementStr));
        }
        
        string defenseData = objIn.GetUtfString("recentDefenses");        
        // Recent defenses are stored for GameScreen.
        GameScreen.defenseObject = JSONArray.Parse(defenseData);
        // Web admin hands the data straight to AccountManager, not to a callback.
        if (AccountManager.isWebAdmin)
        {
            AccountManager.Self.LoadDataCallback(loadedGameData);
        }
        else
        {
            // SendMessage runs the callback before the account fields below are set, so the
            // callback sees the old account values.
            callbackHandler.SendMessage (dataCallback, loadedGameData, SendMessageOptions.DontRequireReceiver);
        }

        // Account fields are only applied when the load is for yourself, or in web admin.
        if (objIn.GetBool ("isYourself") || AccountManager.isWebAdmin)
        {       
        	// Paid status, email, clan, bans, lock, name and locale are all replaced from the
        	// reply.
        	AccountManager.SetPaidUser (objIn.GetBool ("PU"));
            AccountManager.SetEmail (objIn.GetUtfString ("email"));
			AccountManager.SetClanInfo (objIn.GetUtfString ("clanId"), objIn.GetInt ("clanRole"));
            AccountManager.SetBannedClans ( objIn.GetUtfString ("bannedClans"));
            AccountManager.SetClanFeatureLock(objIn.GetBool("isLocked"));
            AccountManager.SetUsername (objIn.GetUtfString ("name"));
            AccountManager.SetLocale (objIn.GetUtfString ("locale"));
            // A reply without isGhost counts as not a ghost.
            AccountManager.isGhost = objIn.ContainsKey ("isGhost") ? objIn.GetBool ("isGhost") : false;
            AccountManager.isBlockFromGlobalChat = objIn.GetBool ("isBlockFromGlobalChat");
            AccountManager.isBlockFromTribeChat = objIn.GetBool ("isBlockFromTribeChat");

            if (objIn.ContainsKey("isBlockLeaderBoard"))
            {
                AccountManager.isBlockLeaderBoard = objIn.GetBool("isBlockLeaderBoard");
            }

            // The total battle count is stored for the fight screen.
            FightScreen.numGamePlay = objIn.GetInt ("totalBattles");

            // not to reset shield time if server is reloaded
            if (dataCallback != "LoadUserDataAfterReconnectCallback")
            {
                HUDUser.Instance.SetShieldActiveTimeFromString (objIn.GetUtfString ("shieldActiveTime"));
                // An expired shield is cleared instead of being kept as a past time.
                if (HUDUser.Instance.GetShieldActiveTime() != null && HUDUser.Instance.GetShieldActiveTime().Value < SFSConnector.GetCurrentServerTime())
                {
                    HUDUser.Instance.SetShieldActiveTime(null);
                }
            }

            // League and promotion state go to the HUD.
            HUDUser.Instance.currentLeague = objIn.GetInt("leagueLevel");
            HUDUser.Instance.isPromote = objIn.GetInt("promote");
            if (objIn.ContainsKey("clanRank"))
            {
                AccountManager.clanRank = objIn.GetInt("clanRank");
            }
            if (objIn.ContainsKey("playerRank"))
            {
                AccountManager.playerRank = objIn.GetInt("playerRank");
            }

            // Fields that are absent keep their old values. Push token, currency and the counters
            // below are cleared instead.
            if (objIn.ContainsKey("totalIAP"))
            {
                AccountManager.totalIAP = objIn.GetFloat("totalIAP");
            }

            // The linked ids and emails are kept only when the reply carries them.
            if (objIn.ContainsKey("googleId"))
            {
                AccountManager.googleId = objIn.GetUtfString("googleId");
            }

            if (objIn.ContainsKey("gameCenterId"))
            {
                AccountManager.gameCenterId = objIn.GetUtfString("gameCenterId");
            }

            if (objIn.ContainsKey("googleEmail"))
            {
                AccountManager.googleEmail = objIn.GetUtfString("googleEmail");
            }

            if (objIn.ContainsKey("appleEmail"))
            {
                AccountManager.appleEmail = objIn.GetUtfString("appleEmail");
            }

            if (objIn.ContainsKey("pushToken"))
            {
                AccountManager.pushToken = objIn.GetUtfString("pushToken");
            }
            else
            {
                AccountManager.pushToken = string.Empty;
            }

            // Currency is also left unchanged during the reconnect reload.
            if (dataCallback != "LoadUserDataAfterReconnectCallback")
            {
                if (objIn.ContainsKey("currency"))
                {
                    AccountManager.currency = objIn.GetUtfString("currency");
                }
                else
                {
                    AccountManager.currency = string.Empty;
                }
            }

            // set the player offline time
            if (objIn.ContainsKey("lastOfflineTime") && !AccountManager.Self.fromAnotherScreen)
            {
                // The offline time in seconds is used only when the load does not come from
                // another screen.
                AccountManager.offlineDurationSeconds = objIn.GetLong("lastOfflineTime");
            }
            else
            {
                AccountManager.offlineDurationSeconds = 0;
            }

            // autotap - check online too long tryouts
            if (objIn.ContainsKey("countOnlineTooLong"))
            {
                // Missing counters become zero.
                AccountManager.AUTOTAP_CLICK_PEARL_FAIL_NUMB = objIn.GetInt("countOnlineTooLong");
            }
            else
            {
                AccountManager.AUTOTAP_CLICK_PEARL_FAIL_NUMB = 0;
            }

            // autotap - check online test passed count
            if (objIn.ContainsKey("countOnlineTestPassed"))
            {
                AccountManager.AUTOTAP_CLICK_PEARL_SUCCESS_NUMB = objIn.GetInt("countOnlineTestPassed");
            }
            else
            {
                AccountManager.AUTOTAP_CLICK_PEARL_SUCCESS_NUMB = 0;
            }

            // redeemable iap products, in form of "product1,product2,..."
            if (objIn.ContainsKey("redemptionProductIds"))
            {
                // Only the ends of the whole string are trimmed, so spaces after commas stay in
                // the ids.
                AccountManager.IAP_PRODUCT_IDS =
                objIn.GetUtfString("redemptionProductIds").Trim().Split(',');
            }
            if (objIn.ContainsKey("redemptionCount"))
            {
                // promo count of each IAP's index
                AccountManager.IAP_PROMO_LIMIT_COUNT =
                    Utils.SplitStringToIntArray(objIn.GetUtfString("redemptionCount"), ",");
            }

            // Clan Castle bonus belonging to the user
            if (objIn.ContainsKey("bonus"))
            {
                // A missing bonus still calls LoadWarBonus, with null.
                ClanCastle.LoadWarBonus(JSONObject.Parse(
                                            objIn.GetUtfString("bonus")
                                        ));
            }
            else
            {
                ClanCastle.LoadWarBonus(null);
            }

            // remaining war attack num
            if (objIn.ContainsKey("numberAttack"))
            {
                AccountManager.warAttackUsed = objIn.GetInt("numberAttack");
            }
            else
            {
                // -1 means the server has not sent an attack count yet.
                AccountManager.warAttackUsed = -1; // -1 mean attack count has not been sent yet!
            }
                        
            // Web admin only reads data, so it disconnects once loaded.
            if (AccountManager.isWebAdmin)
            {
                Disconnect ();
            }
            else
            {
				// check if push setting has been on or off -> push token changed
				if (objIn.GetBool("shouldRegisterPushNotification"))
				{
					AccountManager.Self.PrepareRegisterRemotePush(true);
				}
				else
				{
					AccountManager.Self.CheckPushRegistration();
				}
            }
        }
    }
    
    #region USER_SERVICE_RESPONSES
    
    /// <summary>
    /// Unpacks each user-service command into what its caller expects: the raw object, parsed JSON,
    /// a single field, or null. Errors go through HandleServerError.
    /// </summary>
    void HandleUserServiceResponse (ISFSObject objIn)
    {	
        // Both fields are read first, so the error path can also see the command.
        int errorCode = objIn.GetInt ("errorCode");
        int commandId = objIn.GetInt("commandId");

        // Commands without a case call nothing, but the queue still moves on.
        if (errorCode == (int)ServerError.Code.OK)
        {   
            switch (commandId)
            {
                // A full load applies the account fields and then calls back with the game state.
                case (int) ClientUserRequestCommandId.PRELOAD_DATA:
                    HandleLoadCommand(objIn);
                    break;

                // The viewed player's league and identity go to ViewOtherScreen before the game
                // state is passed on.
                case (int) ClientUserRequestCommandId.PRELOAD_OTHER_USER_DATA:
                    string otherGameStateResult = Utils.FromByteArray(objIn.GetByteArray("gameState"));
                    JSONObject otherGameState = JSONObject.Parse(otherGameStateResult);
                    
                    ViewOtherScreen.userLeagueLevel = objIn.GetInt("leagueLevel");
                    ViewOtherScreen.SetPlayerData(objIn.GetUtfString ("name"), objIn.GetUtfString("clanId"),
                            objIn.GetUtfString("clanName"), objIn.GetInt("clanSymbol"));

                    callbackHandler.SendMessage (dataCallback, otherGameState, SendMessageOptions.DontRequireReceiver);
                    break;
                    
                // Only the clan id string reaches the callback.
                case (int) ClientUserRequestCommandId.GET_CLAN:
                    callbackHandler.SendMessage(dataCallback, objIn.GetUtfString("clanId"), SendMessageOptions.DontRequireReceiver);
                    break;

                // The players list comes as bytes and is passed on as text.
                case (int) ClientUserRequestCommandId.LIST_PLAYERS:
                    string players = Utils.FromByteArray (objIn.GetByteArray ("players"));
                    callbackHandler.SendMessage (dataCallback, players, SendMessageOptions.DontRequireReceiver);
                    break;

                case (int) ClientUserRequestCommandId.LIST_LEAGUE:
                    callbackHandler.SendMessage (dataCallback, objIn, SendMessageOptions.DontRequireReceiver);
                    break;
                    
                // The news array is parsed before the callback runs.
                case (int) ClientUserRequestCommandId.GET_NEWS:
                    callbackHandler.SendMessage (dataCallback, JSONArray.Parse (objIn.GetUtfString ("news")), SendMessageOptions.DontRequireReceiver);
                    break;

                // isFirstPlay and the sent achievements are cleared on any confirmed save.
                case (int) ClientUserRequestCommandId.SAVE:
                    isFirstPlay = false;
                    UIAchievements.RemoveSentFinishedAchievements();
                    GameData.GA_ERROR = string.Empty;
                    // saveType says whether the reply carries a reload.
                    int saveType = objIn.GetInt ("saveType");
                    // These save types come back with the reloaded game state. A load error in
                    // them is stored for the fight screen, and the callback gets an empty object.
                    if (saveType == (int)SaveType.TOGGLE_TROOP_DEVIL_METER
                        || saveType == (int)SaveType.CAMPAIGN
                        || saveType == (int)SaveType.FIGHT)
                    {
                        int loadErrorCode = objIn.GetInt("loadErrorCode");
                        if (loadErrorCode == (int)ServerError.Code.OK)
                        {
                            HandleLoadCommand(objIn);
                        }
                        else
                        {
                            FightScreen.saveFightLoadErrorCode = loadErrorCode;
                            callbackHandler.SendMessage(dataCallback, new JSONObject(), SendMessageOptions.DontRequireReceiver);
                        }
                    }
                    else if (saveType == (int)SaveType.FACEBOOK_ID)
                    {
                        // The Facebook id save returns the userId string.
                        callbackHandler.SendMessage(dataCallback, objIn.GetUtfString("userId"), SendMessageOptions.DontRequireReceiver);
                    }
                    else
                    {
                        // Other save types call back with an empty object, and only when a data
                        // callback was given.
                        if (dataCallback != null && dataCallback != string.Empty)
                        {
                            callbackHandler.SendMessage(dataCallback, new JSONObject(), SendMessageOptions.DontRequireReceiver);
                        }
                    }
                    break;

                // The callback gets null.
                case (int)ClientUserRequestCommandId.SEND_BATTLE_TROOPS:
                    callbackHandler.SendMessage (dataCallback, null, SendMessageOptions.DontRequireReceiver);
                    break;

                // The email goes to the callback first, and then it is stored on AccountManager.
                case (int)ClientUserRequestCommandId.ADD_EMAIL:
                    callbackHandler.SendMessage (dataCallback, objIn.GetUtfString ("email"), SendMessageOptions.DontRequireReceiver);
                    AccountManager.SetEmail (objIn.GetUtfString ("email"));
                    break;

                case (int)ClientUserRequestCommandId.REQUEST_RESET_PASSWORD:
                    callbackHandler.SendMessage (dataCallback, objIn.GetUtfString ("email"), SendMessageOptions.DontRequireReceiver);
                    break;

                case (int)ClientUserRequestCommandId.RESET_PASSWORD:
                    callbackHandler.SendMessage (dataCallback, null, SendMessageOptions.DontRequireReceiver);
                    break;

                // The found account's userId goes to the callback.
                case (int)ClientUserRequestCommandId.TRANSFER_FROM_EMAIL:
                    callbackHandler.SendMessage (dataCallback, objIn.GetUtfString ("userId"), SendMessageOptions.DontRequireReceiver);
                    break;

                // The battle log arrives as bytes and is parsed to JSON.
                case (int)ClientUserRequestCommandId.BATTLE_LOG:
                    string logs = Utils.FromByteArray (objIn.GetByteArray ("battleLog"));
                    JSONObject logsData = JSONObject.Parse(logs);
                    callbackHandler.SendMessage (dataCallback, logsData, SendMessageOptions.DontRequireReceiver);
                    break;

                // Same opponent fields as LOAD_USER_DATA without battleId and warBonus. It also
                // clears first play and the sent achievements.
                case (int) ClientUserRequestCommandId.LOAD_UPDATE_TROOP_DEVIL_METER:
                    isFirstPlay = false;
                    UIAchievements.RemoveSentFinishedAchievements();
                    string gameState = Utils.FromByteArray(objIn.GetByteArray("gameState"));
                    JSONObject gameData = JSONObject.Parse(gameState);
                    // Opponent identity, level and trophies are merged into the opponent's game
                    // state.
                    gameData.Add("opponentId", objIn.GetUtfString("opponentId"));
                    gameData.Add("opponentName", objIn.GetUtfString("opponentName"));
                    gameData.Add("opponentClanName", objIn.GetUtfString("opponentClanName"));
                    gameData.Add("opponentClanId", objIn.GetUtfString("opponentClanId"));
					gameData.Add("opponentClanSymbol", (double)objIn.GetInt("opponentClanSymbol"));
                    gameData.Add("opponentLevel", (double)objIn.GetInt("opponentLevel"));
                    gameData.Add("opponentTrophies", (double)objIn.GetInt("opponentTrophies"));
                    gameData.Add("battleTrophies", new JSONArray(objIn.GetIntArray("battleTrophies")));
                    callbackHandler.SendMessage(dataCallback, gameData, SendMessageOptions.DontRequireReceiver);
                    break;

                // LOAD_USER_DATA and LOAD_REVENGE_USER_DATA build the same object.
                case (int)ClientUserRequestCommandId.LOAD_USER_DATA:            
                    gameState = Utils.FromByteArray (objIn.GetByteArray ("gameState"));	
                    gameData = JSONObject.Parse(gameState);
                    gameData.Add("opponentId", objIn.GetUtfString ("opponentId"));
                    gameData.Add("opponentName", objIn.GetUtfString("opponentName"));
					gameData.Add("opponentClanName", objIn.GetUtfString("opponentClanName"));
					gameData.Add("opponentClanId", objIn.GetUtfString("opponentClanId"));
                    gameData.Add("opponentClanSymbol", (double)objIn.GetInt("opponentClanSymbol"));
                    gameData.Add("opponentLevel", (double)objIn.GetInt("opponentLevel"));
                    gameData.Add("opponentTrophies", (double)objIn.GetInt ("opponentTrophies"));
                    gameData.Add("battleTrophies", new JSONArray (objIn.GetIntArray ("battleTrophies")));
                    // The battle id is kept for the fight save, which sends it back.
                    gameData.Add("battleId", objIn.GetUtfString("battleId"));
                    // The war bonus arrives as JSON text.
                    gameData.Add("warBonus", JSONObject.Parse(objIn.GetUtfString("warBonus")));
                    callbackHandler.SendMessage (dataCallback, gameData, SendMessageOptions.DontRequireReceiver);
                    break;

                case (int) ClientUserRequestCommandId.LOAD_REVENGE_USER_DATA:
                    gameState = Utils.FromByteArray(objIn.GetByteArray("gameState"));
                    gameData = JSONObject.Parse(gameState);
                    gameData.Add("opponentId", objIn.GetUtfString("opponentId"));
                    gameData.Add("opponentName", objIn.GetUtfString("opponentName"));
                    gameData.Add("opponentClanName", objIn.GetUtfString("opponentClanName"));
                    gameData.Add("opponentClanId", objIn.GetUtfString("opponentClanId"));
                    gameData.Add("opponentClanSymbol", (double)objIn.GetInt("opponentClanSymbol"));
                    gameData.Add("opponentLevel", (double)objIn.GetInt("opponentLevel"));
                    gameData.Add("opponentTrophies", (double)objIn.GetInt("opponentTrophies"));
                    gameData.Add("battleTrophies", new JSONArray(objIn.GetIntArray("battleTrophies")));
                    gameData.Add("battleId", objIn.GetUtfString("battleId"));
                    gameData.Add("warBonus", JSONObject.Parse(objIn.GetUtfString("warBonus")));
                    callbackHandler.SendMessage(dataCallback, gameData, SendMessageOptions.DontRequireReceiver);
                    break;

                // The inbox arrives as bytes and is parsed to an object.
                case (int)ClientUserRequestCommandId.UNREAD_MESSAGE:
                    string inbox = Utils.FromByteArray (objIn.GetByteArray ("inbox"));		            
                    JSONObject inboxMessage = JSONObject.Parse (inbox);
                    
                    callbackHandler.SendMessage (dataCallback, inboxMessage, SendMessageOptions.DontRequireReceiver);
                    break;

                // The friend list arrives as bytes of a JSON array.
                case (int)ClientUserRequestCommandId.GET_FRIEND_DATA:
                    string friendData = Utils.FromByteArray (objIn.GetByteArray ("friends")); 
                    JSONArray friendDataArray = JSONArray.Parse (friendData);
                    
                    callbackHandler.SendMessage (dataCallback, friendDataArray, SendMessageOptions.DontRequireReceiver);
                    break;

                // Loading and marking notices share one reply shape.
                case (int)ClientUserRequestCommandId.NOTICE:
                case (int)ClientUserRequestCommandId.MARK_NOTICE:
                    string noticesString = objIn.GetUtfString ("notices");

                    JSONObject noticesJson = JSONObject.Parse (noticesString);
                    // A notice string that cannot be parsed gives an empty object, so callbacks
                    // never receive null.
                    if (noticesJson == null)
                        noticesJson = new JSONObject ();
                    callbackHandler.SendMessage (dataCallback, noticesJson, SendMessageOptions.DontRequireReceiver);
                    break;

                // The achievements arrive as JSON text.
                case (int) ClientUserRequestCommandId.GET_ACHIEVEMENT:
                    string achievement = objIn.GetUtfString ("achievements");
                    JSONObject achievementJson = JSONObject.Parse (achievement);
                    callbackHandler.SendMessage (dataCallback, achievementJson, SendMessageOptions.DontRequireReceiver);
                    break;

                // The tournament reward is parsed before the callback runs.
                case (int)ClientUserRequestCommandId.ACCEPT_TOURNAMENT_REWAD:
                    string rankingReward = objIn.GetUtfString ("rewardMessage");
                    JSONObject rankReward = JSONObject.Parse (rankingReward);
                    callbackHandler.SendMessage (dataCallback, rankReward, SendMessageOptions.DontRequireReceiver);
                    break;

                // load your own replay
                case (int)ClientUserRequestCommandId.LOAD_REPLAY:
                    // The replay commands pass the whole response object.
                    callbackHandler.SendMessage(dataCallback, objIn, SendMessageOptions.DontRequireReceiver);
                    break;

                case (int)ClientUserRequestCommandId.LOAD_REPLAY_BYTE:
                    callbackHandler.SendMessage(dataCallback, objIn, SendMessageOptions.DontRequireReceiver);
                    break;

                // purchase
                case (int)ClientUserRequestCommandId.PURCHASE:
                    // The whole object goes to PurchaseSuccess.
                    callbackHandler.SendMessage(dataCallback, objIn, SendMessageOptions.DontRequireReceiver);
                    break;

                // check unique username
                case (int)ClientUserRequestCommandId.CHECK_UNIQUE_USERNAME:
                    // Only the exist flag reaches the callback.
                    callbackHandler.SendMessage(dataCallback, objIn.GetBool("exist"), SendMessageOptions.DontRequireReceiver);
                    break;

                // get ping
                case (int)ClientUserRequestCommandId.PING:
                    // Ping, DAU and log replies call back with null.
                    callbackHandler.SendMessage(dataCallback, null, SendMessageOptions.DontRequireReceiver);
                    break;

                // get profile
                case (int)ClientUserRequestCommandId.GET_PROFILE:
                    callbackHandler.SendMessage(dataCallback, objIn, SendMessageOptions.DontRequireReceiver);
                    break;

                // send dau and retention rate
                case (int)ClientUserRequestCommandId.SEND_DAU:
                    callbackHandler.SendMessage(dataCallback, null, SendMessageOptions.DontRequireReceiver);
                    break;

                // save log
                case (int)ClientUserRequestCommandId.LOG:
                    callbackHandler.SendMessage(dataCallback, null, SendMessageOptions.DontRequireReceiver);
                    break;

                // get user from game service
                case (int)ClientUserRequestCommandId.GET_USER_FROM_GAMESERVICE:
                    callbackHandler.SendMessage(dataCallback, objIn, SendMessageOptions.DontRequireReceiver);
                    break;

                // request device link code
                case (int)ClientUserRequestCommandId.LINK_DEVICE_REQUEST:
                    callbackHandler.SendMessage(dataCallback, objIn, SendMessageOptions.DontRequireReceiver);
                    break;

                // load account by device link code
                case (int)ClientUserRequestCommandId.LOAD_USER_LINK_DEVICE_REQUEST:
                    callbackHandler.SendMessage(dataCallback, objIn, SendMessageOptions.DontRequireReceiver);
                    break;

                // check game service id
                case (int)ClientUserRequestCommandId.CHECK_GAMESERVICE:
                    callbackHandler.SendMessage(dataCallback, objIn, SendMessageOptions.DontRequireReceiver);
                    break;

                // load account with email with game service id
                case (int)ClientUserRequestCommandId.TRANSFER_FROM_EMAIL_PLUS_GAMESERVICE:
                    callbackHandler.SendMessage(dataCallback, objIn, SendMessageOptions.DontRequireReceiver);
                    break;

                // Commands without a case are ignored here.
                default:
                    break;
            }
        }
		else
		{
			HandleServerError(objIn, errorCode);
		}
    }
    #endregion

    #region CLAN_SERVICE_RESPONSES

    /// <summary>
    /// The reply gives the callback a JSON object with clanId and clanName.
    /// </summary>
    public void CreateClan (string clanName, string clanDescription, int requiredTrophies, int symbol, int joinPolicy,
        GameObject handler,
        string theDataCallback,
        string theErrorCallback)
    {
        // Name, description, trophy limit, symbol and join policy go to the clan service.
        ISFSObject request = GetExtensionRequestSendObject ((int)ClientUserRequestCommandId.CREATE_CLAN, userId);
        request.PutUtfString ("name", clanName);
        request.PutUtfString ("description", clanDescription);
        request.PutInt ("requiredTrophies", requiredTrophies);
        request.PutInt ("symbol", symbol);
        request.PutInt ("joinPolicy", joinPolicy);
        HandleServerRequest (new ServerRequest (ServerRequest.Type.EXTENSION, CLAN_SERVICE, request, handler, theDataCallback, theErrorCallback, false));
    }

    /// <summary>
    /// The reply parses the clan bytes stored under the CLAN_GROUP_ID key.
    /// </summary>
    public void LoadClan (string clanId,
        GameObject handler,
        string theDataCallback,
        string theErrorCallback)
    {
        ISFSObject request = GetExtensionRequestSendObject ((int)ClientUserRequestCommandId.LOAD_CLAN, userId);
        request.PutUtfString ("clanId", clanId);
        HandleServerRequest (new ServerRequest (ServerRequest.Type.EXTENSION, CLAN_SERVICE, request, handler, theDataCallback, theErrorCallback, false));
    }

    /// <summary>
    /// hasJoined and hasJoinedClan tell the server which rooms this client is already in.
    /// </summary>
    public void LoginClan (string clanId,
        GameObject handler,
        string theDataCallback,
        string theErrorCallback)
    {
        ISFSObject request = GetExtensionRequestSendObject ((int)ClientUserRequestCommandId.LOGIN_CLAN, userId);
        request.PutInt ("languageType", Localization.GetLanguageCode ());
        request.PutUtfString ("clanId", clanId);
        // The current flags are sent as they are, unlike in LoginClanImmediate.
        request.PutBool ("hasJoined", joinedRoom);
        request.PutBool ("hasJoinedClan", joinedClan);
        HandleServerRequest (new ServerRequest (ServerRequest.Type.EXTENSION, CLAN_SERVICE, request, handler, theDataCallback, theErrorCallback, false));
    }
    
    public void LoginClanImmediate (string clanId,
        GameObject handler,
        string theDataCallback,
        string theErrorCallback)
    {
        // Clearing both flags before sending asks the server to join the rooms again. The request
        // is queued on top so chat is restored first after a reconnect.
        joinedRoom = false;
        joinedClan = false;
        
        // Both flags were cleared just above, so they are sent as false.
        ISFSObject request = GetExtensionRequestSendObject ((int)ClientUserRequestCommandId.LOGIN_CLAN, userId);
        request.PutInt ("languageType", Localization.GetLanguageCode ());
        request.PutUtfString ("clanId", clanId);
        request.PutBool ("hasJoined", joinedRoom);
        request.PutBool ("hasJoinedClan", joinedClan);
        HandleServerRequest (new ServerRequest (ServerRequest.Type.EXTENSION, CLAN_SERVICE, request, handler, theDataCallback, theErrorCallback, false), true);
    }

    public void LeaveClan (
        GameObject handler,
        string theDataCallback,
        string theErrorCallback)
    {
        // Without a clan id there is nothing to leave, and no callback fires.
        if (AccountManager.clanId != string.Empty)
        {
            // The league is sent with the leave request.
            ISFSObject request = GetExtensionRequestSendObject ((int)ClientUserRequestCommandId.LEAVE_CLAN, userId);
            request.PutUtfString ("clanId", AccountManager.clanId);
            request.PutInt("cL", HUDUser.Instance.currentLeague);
            HandleServerRequest (new ServerRequest (ServerRequest.Type.EXTENSION, CLAN_SERVICE, request, handler, theDataCallback, theErrorCallback, false));
        }
    }

    /// <summary>
    /// The reply updates clanType from joinPolicy before calling back.
    /// </summary>
    public void EditClan (string newClanName, string clanDescription, int requiredTrophies, int symbol, int joinPolicy,
        GameObject handler,
        string theDataCallback,
        string theErrorCallback)
    {
        // The clan being edited is always the account's own clan.
        ISFSObject request = GetExtensionRequestSendObject ((int)ClientUserRequestCommandId.MANAGE_CLAN, userId);
        request.PutUtfString ("clanId", AccountManager.clanId);
        request.PutUtfString ("name", newClanName);
        request.PutInt ("requiredTrophies", requiredTrophies);
        request.PutInt ("symbol", symbol);
        request.PutInt ("joinPolicy", joinPolicy);
        request.PutUtfString ("description", clanDescription);
        HandleServerRequest (new ServerRequest (ServerRequest.Type.EXTENSION, CLAN_SERVICE, request, handler, theDataCallback, theErrorCallback, false));
    }

    /// <summary>
    /// Emoji are removed from the search text before it is sent.
    /// </summary>
    public void SearchClan (string searchInput,
        GameObject handler,
        string theDataCallback,
        string theErrorCallback)
    {
        ISFSObject request = GetExtensionRequestSendObject ((int)ClientUserRequestCommandId.SEARCH_CLAN, userId);
        request.PutUtfString ("searchInput", Utils.RemoveEmoji(searchInput));
        HandleServerRequest (new ServerRequest (ServerRequest.Type.EXTENSION, CLAN_SERVICE, request, handler, theDataCallback, theErrorCallback, false));
    }

    /// <summary>
    /// message is optional, and a null message sends none.
    /// </summary>
    public void JoinClan (string clanId, string message,
        GameObject handler,
        string theDataCallback,
        string theErrorCallback)
    {
        ISFSObject request = GetExtensionRequestSendObject ((int)ClientUserRequestCommandId.JOIN_CLAN, userId);
        request.PutUtfString ("clanId", clanId);
        request.PutInt("cL", HUDUser.Instance.currentLeague);
        // A given message is prepared like clan chat.
        if (message != null)
        {
            request.PutUtfString ("message", ClanMessage.PreCreate(message));
        }
        HandleServerRequest (new ServerRequest (ServerRequest.Type.EXTENSION, CLAN_SERVICE, request, handler, theDataCallback, theErrorCallback, false));
    }

    /// <summary>
    /// The new role and league go with the member id.
    /// </summary>
    public void ChangeClanRole (string clanId, string memberId, int newRole, int league,
        GameObject handler,
        string theDataCallback,
        string theErrorCallback)
    {
        ISFSObject request = GetExtensionRequestSendObject ((int)ClientUserRequestCommandId.CHANGE_CLAN_ROLE, userId);
        request.PutUtfString ("clanId", clanId);
        request.PutInt ("newRole", newRole);
        request.PutInt("cL", league);
        request.PutUtfString ("memberId", memberId);
        HandleServerRequest (new ServerRequest (ServerRequest.Type.EXTENSION, CLAN_SERVICE, request, handler, theDataCallback, theErrorCallback, false));
    }

    /// <summary>
    /// The kick message is prepared with the second argument false.
    /// </summary>
    public void KickOutClanMember (string clanId, string memberId, string message, int league,
        GameObject handler,
        string theDataCallback,
        string theErrorCallback)
    {
        ISFSObject request = GetExtensionRequestSendObject ((int)ClientUserRequestCommandId.KICK_MEMBER, userId);
        request.PutUtfString ("clanId", clanId);
        request.PutUtfString ("memberId", memberId);
        request.PutUtfString ("message", ClanMessage.PreCreate(message, false));
        request.PutInt ("cL", league);
        HandleServerRequest (new ServerRequest (ServerRequest.Type.EXTENSION, CLAN_SERVICE, request, handler, theDataCallback, theErrorCallback, false));
    }

    /// <summary>
    /// Accepting a request sends the clan, member and league.
    /// </summary>
    public void AcceptJoinClanRequest (string clanId, string memberId, int league,
        GameObject handler,
        string theDataCallback,
        string theErrorCallback)
    {
        ISFSObject request = GetExtensionRequestSendObject ((int)ClientUserRequestCommandId.ACCEPT_JOIN_CLAN_REQUEST, userId);
        request.PutUtfString ("clanId", clanId);
        request.PutUtfString ("memberId", memberId);
        request.PutInt("cL", league);
        HandleServerRequest (new ServerRequest (ServerRequest.Type.EXTENSION, CLAN_SERVICE, request, handler, theDataCallback, theErrorCallback, false));
    }

    /// <summary>
    /// Rejecting sends the same fields.
    /// </summary>
    public void RejectJoinClanRequest (string clanId, string memberId, int league,
        GameObject handler,
        string theDataCallback,
        string theErrorCallback)
    {
        ISFSObject request = GetExtensionRequestSendObject ((int)ClientUserRequestCommandId.REJECT_JOIN_CLAN_REQUEST, userId);
        request.PutUtfString ("clanId", clanId);
        request.PutUtfString ("memberId", memberId);
        request.PutInt("cL", league);
        HandleServerRequest (new ServerRequest (ServerRequest.Type.EXTENSION, CLAN_SERVICE, request, handler, theDataCallback, theErrorCallback, false));
    }

    /// <summary>
    /// The reply passes the whole response object, with the messages, to the callback.
    /// </summary>
    public void LoadClanMessages (string clanId,
        GameObject handler,
        string theDataCallback,
        string theErrorCallback)
    {
        ISFSObject request = GetExtensionRequestSendObject((int)ClientUserRequestCommandId.LOAD_CLAN_MEESAGE, userId);
        request.PutUtfString ("clanId", clanId);
        HandleServerRequest (new ServerRequest (ServerRequest.Type.EXTENSION, CLAN_SERVICE, request, handler, theDataCallback, theErrorCallback, false));
    }

    /// <summary>
    /// The reply passes the whole response object to the callback.
    /// </summary>
    public void ListClans (string clanId,
        GameObject handler,
        string theDataCallback,
        string theErrorCallback)
    {
        ISFSObject request = GetExtensionRequestSendObject ((int)ClientUserRequestCommandId.LIST_CLANS, userId);
        request.PutUtfString ("clanId", clanId);
        HandleServerRequest (new ServerRequest (ServerRequest.Type.EXTENSION, CLAN_SERVICE, request, handler, theDataCallback, theErrorCallback, false));
    }


    // List first user of league to determine promoting status
    // league = requester's current league
    public void ListLeague (int currentLeague,
        GameObject handler,
        string theDataCallback,
        string theErrorCallback)
    {
        // currentLeague is not sent. The server works out the league itself.
        ISFSObject request = GetExtensionRequestSendObject ((int)ClientUserRequestCommandId.LIST_LEAGUE, userId);
        HandleServerRequest (new ServerRequest (ServerRequest.Type.EXTENSION, USER_SERVICE, request, handler, theDataCallback, theErrorCallback, false));
    }

    /// <summary>
    /// The reply parses the clan bytes to a JSON array.
    /// </summary>
    public void ListPublicClans (
        GameObject handler,
        string theDataCallback,
        string theErrorCallback)
    {
        ISFSObject request = GetExtensionRequestSendObject ((int)ClientUserRequestCommandId.LIST_PUBLIC_CLANS, userId);
        HandleServerRequest (new ServerRequest (ServerRequest.Type.EXTENSION, CLAN_SERVICE, request, handler, theDataCallback, theErrorCallback, false));
    }

    //reqClanTroops
    public void RequestClanTroops (string message, int gem,
        GameObject handler,
        string theDataCallback,
        string theErrorCallback)
    {
        // The request text and the castle capacity figures go with the gem amount.
        ISFSObject request = GetExtensionRequestSendObject((int)ClientUserRequestCommandId.REQUEST_CLAN_TROOP, userId);
        request.PutUtfString ("message", ClanMessage.PreCreate(message));
        // Capacity and occupied space tell the server how many troops can still fit.
        request.PutInt ("clanCapacity", ClanCastle.clanCapacity);
        request.PutInt ("clanSpace", ClanCastle.occupiedCapacity);
        // cL is left out when the HUD does not exist.
        if (HUDUser.Instance != null)
            request.PutInt ("cL", HUDUser.Instance.currentLeague);
        request.PutInt("gem", gem);
        request.PutUtfString("clanId", AccountManager.clanId);
        HandleServerRequest (new ServerRequest (ServerRequest.Type.EXTENSION, CLAN_SERVICE, request, handler, theDataCallback, theErrorCallback, false));
    }

    //payClanTroop - used after the first attempt failed
    public void PayRequestClanTroopsNow(int gem,
        GameObject handler,
        string theDataCallback,
        string theErrorCallback)
    {
        // Only the gem amount and the clan id are sent.
        ISFSObject request = GetExtensionRequestSendObject((int)ClientUserRequestCommandId.PAY_REQUEST_CLAN_TROOP, userId);
        request.PutInt("gem", gem);
        request.PutUtfString("clanId", AccountManager.clanId); 
        HandleServerRequest(new ServerRequest(ServerRequest.Type.EXTENSION, CLAN_SERVICE, request, handler, theDataCallback, theErrorCallback, false));
    }

    /// <summary>
    /// The unit space is looked up from the unit type.
    /// </summary>
    public void DonateClanTroops (string memberId, int unitType, int unitLevel,
        GameObject handler,
        string theDataCallback,
        string theErrorCallback)
    {
        ISFSObject request = GetExtensionRequestSendObject((int)ClientUserRequestCommandId.DONATE_CLAN_TROOP, userId);
        request.PutUtfString ("memberId", memberId);
        request.PutInt ("unitType", unitType);
        request.PutInt ("unitLevel", unitLevel);
        // The space comes from SoldierReference, not from the caller.
        request.PutInt("unitSpace", SoldierReference.GetUnitHouseSpace(unitType));
        request.PutUtfString ("clanId", AccountManager.clanId);
        HandleServerRequest (new ServerRequest (ServerRequest.Type.EXTENSION, CLAN_SERVICE, request, handler, theDataCallback, theErrorCallback, false));
    }

    /// <summary>
    /// The clan-service replies are dispatched by command. Errors go through HandleServerError.
    /// </summary>
    void HandleClanServiceResponse (ISFSObject objIn)
    {
        int errorCode = objIn.GetInt ("errorCode");
        if (errorCode == (int)ServerError.Code.OK)
        {
            // Commands without a case call nothing.
            int commandId = objIn.GetInt ("commandId");
            switch (commandId)
            {
                case (int)ClientUserRequestCommandId.CREATE_CLAN:
                    // The new clan's id and name go into a JSON object for the callback.
                    string clanId = objIn.GetUtfString ("clanId");
                    string clanName = objIn.GetUtfString ("clanName");
                    JSONObject data = new JSONObject ();
                    data.Add ("clanId", clanId);
                    data.Add ("clanName", clanName);
                    
                    callbackHandler.SendMessage (dataCallback, data, SendMessageOptions.DontRequireReceiver);
                    break;
                    
                case (int)ClientUserRequestCommandId.LIST_CLANS:
                    callbackHandler.SendMessage(dataCallback, objIn, SendMessageOptions.DontRequireReceiver);
                    break;
                    
                case (int)ClientUserRequestCommandId.LIST_PUBLIC_CLANS:
                    // The public clan list arrives as bytes of a JSON array.
                    JSONArray clans = JSONArray.Parse (Utils.FromByteArray (objIn.GetByteArray ("clans")));                    
                    callbackHandler.SendMessage (dataCallback, clans, SendMessageOptions.DontRequireReceiver);
                    break;

                case (int)ClientUserRequestCommandId.REQUEST_CLAN_TROOP:
                    // This overload passes SendMessageOptions as the message argument. Receivers
                    // get it as their parameter, not as a delivery option.
                    callbackHandler.SendMessage (dataCallback, SendMessageOptions.DontRequireReceiver);
                    break;

                case (int)ClientUserRequestCommandId.PAY_REQUEST_CLAN_TROOP:
                    // The callback gets the gem amount from the reply.
                    callbackHandler.SendMessage(dataCallback, objIn.GetInt("gem"), SendMessageOptions.DontRequireReceiver);
                    break;

                case (int)ClientUserRequestCommandId.DONATE_CLAN_TROOP:
                    callbackHandler.SendMessage (dataCallback, objIn, SendMessageOptions.DontRequireReceiver);
                    break;

                case (int)ClientUserRequestCommandId.LOAD_CLAN:
                    // The clan data is read under the CLAN_GROUP_ID key.
                    JSONObject clan = JSONObject.Parse (Utils.FromByteArray (objIn.GetByteArray (CLAN_GROUP_ID)));
                    callbackHandler.SendMessage (dataCallback, clan, SendMessageOptions.DontRequireReceiver);
                    break;
                    
                case (int)ClientUserRequestCommandId.JOIN_CLAN:
                    callbackHandler.SendMessage (dataCallback, objIn, SendMessageOptions.DontRequireReceiver);
                    break;

                case (int)ClientUserRequestCommandId.LEAVE_CLAN:
                    callbackHandler.SendMessage (dataCallback, SendMessageOptions.DontRequireReceiver);
                    break;

                case (int)ClientUserRequestCommandId.CLAN_CHAT:
                    callbackHandler.SendMessage (dataCallback, SendMessageOptions.DontRequireReceiver);
                    break;
                    
                case (int)ClientUserRequestCommandId.LOAD_CLAN_MEESAGE:
                    callbackHandler.SendMessage(dataCallback, objIn, SendMessageOptions.DontRequireReceiver);
                    break;
                    
                case (int)ClientUserRequestCommandId.MANAGE_CLAN:
                    // The join policy is stored before the callback runs.
                    AccountManager.clanType = objIn.GetInt ("joinPolicy");
                    callbackHandler.SendMessage (dataCallback, SendMessageOptions.DontRequireReceiver);
                    break;

                case (int)ClientUserRequestCommandId.LOGIN_CLAN:
                    callbackHandler.SendMessage (dataCallback, objIn, SendMessageOptions.DontRequireReceiver);
                    break;
                    
                case (int)ClientUserRequestCommandId.SEARCH_CLAN:
                    JSONArray clans1 = JSONArray.Parse (Utils.FromByteArray (objIn.GetByteArray ("clans")));
                    callbackHandler.SendMessage (dataCallback, clans1, SendMessageOptions.DontRequireReceiver);
                    break;
                    
                case (int)ClientUserRequestCommandId.CHANGE_CLAN_ROLE:
                    callbackHandler.SendMessage (dataCallback, objIn, SendMessageOptions.DontRequireReceiver);
                    break;
                    
                case (int)ClientUserRequestCommandId.KICK_MEMBER:
                    callbackHandler.SendMessage (dataCallback, objIn, SendMessageOptions.DontRequireReceiver);
                    break;
                    
                case (int)ClientUserRequestCommandId.ACCEPT_JOIN_CLAN_REQUEST:
                    callbackHandler.SendMessage (dataCallback, objIn, SendMessageOptions.DontRequireReceiver);
                    break;
                
                case (int)ClientUserRequestCommandId.REJECT_JOIN_CLAN_REQUEST:
                    callbackHandler.SendMessage (dataCallback, objIn, SendMessageOptions.DontRequireReceiver);
                    break;

                case (int)ClientUserRequestCommandId.INVITE_JOIN_CLAN:
                    callbackHandler.SendMessage(dataCallback, null, SendMessageOptions.DontRequireReceiver);
                    break;
                    
                case (int)ClientUserRequestCommandId.ACCEPT_JOIN_CLAN_INVITE:
                    callbackHandler.SendMessage (dataCallback, objIn, SendMessageOptions.DontRequireReceiver);
                    break;

                case (int)ClientUserRequestCommandId.REJECT_JOIN_CLAN_INVITE:
                    callbackHandler.SendMessage (dataCallback, objIn, SendMessageOptions.DontRequireReceiver);

                    break;
            }
        }
		else
		{
			// Clan errors take the same path as user-service errors.
			HandleServerError(objIn, errorCode);
            
        }
		
    }

    #endregion
    
    #region EVENT_SERVICE_RESPONSES
    
    /// <summary>
    /// Handles events the server pushes. Unknown ids are ignored.
    /// </summary>
    void HandleEventServiceReponse (ISFSObject objIn)
    {
        // eventId values come from ServerEventRequestCommandId.
        int eventId = objIn.GetInt ("eventId");
        switch (eventId) {
            
            case (int)ServerEventRequestCommandId.E3x_DONATION:
                // The donation JSON has the same shape as in the private-message version.
                JSONObject data = JSONObject.Parse (objIn.GetUtfString ("donateTroopMessage"));
                
                // Unlike the private-message donation, this one is applied on whatever screen is
                // current, with no screen or receiver checks.
                Director.Instance.CurrentScreen.GetDonateUnit ((int)data.GetNumber ("unitType"), (int)data.GetNumber ("unitLevel"));
                
                string name = Localization.instance.Get ("Soldier_" + ((SoldierReference.UnitType)(int)data.GetNumber ("unitType")).ToString ().ToUpper () + "_NAME");
                
                // The template variables are filled in before the fly text is built.
                UIVariables.AddVar ("unit", Localization.instance.Get ("TextLevel") + " " + (int)data.GetNumber ("unitLevel") + " " + name);
                UIVariables.AddVar ("name", Utils.ChatUnescape ( data.GetString ("username")));
                HUDRoot.Instance.AddFlyText(Vector3.zero, 
			                            StringProcessor.GetProcessString ("FlyText_GetTroop", true), 
			                            Color.white);                
                break;

            case (int)ServerEventRequestCommandId.E1x_KICK_OUT_CLAN:
                // The clan is reset here without the war-fight exception of the private-message
                // version.
                AccountManager.ResetClan ();
                
                if (UIPopupDonateTroops.Instance != null)
                {
                    UIPopupDonateTroops.Instance.CloseNoAnimation(true, true);
                }
                break;

            // The update warning flag is sent with every later request, so the server knows the
            // client has seen it.
            case (int)ServerEventRequestCommandId.E5x_FORCE_UPDATE:
                // Once set, later extension requests carry the flag until ResetAll.
                hasReceivedUpdateWarning = true;
                // updateType decides which alert HandleUpdateApp shows.
                updateType = objIn.GetInt("updateType");
                // The store URL is chosen by platform, so the alert opens the right store.
                string urlAppStore = Application.platform == RuntimePlatform.IPhonePlayer ? objIn.GetUtfString("iosUpdateUrl") : objIn.GetUtfString("androidUpdateUrl");
                ServerConfig.Instance.SetAppStoreUrl(urlAppStore);
                HandleUpdateApp();
                break;

        }
    }

    void HandleUpdateApp()
    {
        // A forced update disconnects and blocks a restart until the app is updated. An optional
        // update only shows the alert.
        if (updateType == FORCE_UPDATE_APP)
        {
            // Only Android shows the alert.
            if (Application.platform == RuntimePlatform.Android)
            {
                CustomAlertManager.alertButtonClickedEvent += UpdateGameVersion;
                MyAndroidPlugins.ShowAlert(Localization.instance.Get("HandleUpdateApp_Title"),
                Localization.instance.Get("HandleUpdateApp_Info"),
                Localization.instance.Get("Settings_BtnOk"));

                // Only the Android branch marks the restart as pending, while the disconnect below
                // runs on every platform.
                WaitForRestart();
            }
            // Disconnect stops all further requests.
            Disconnect();
        }
        else if (updateType == UPGRATE_APP_ONLY)
        {
            // The optional update alert has a cancel button. Cancelling leaves the handler
            // subscribed.
            if (Application.platform == RuntimePlatform.Android)
            {
                CustomAlertManager.alertButtonClickedEvent += UpdateGameVersion;
                MyAndroidPlugins.ShowAlert(Localization.instance.Get("HandleUpdateApp_Title"),
                    Localization.instance.Get("HandleUpdateApp_Info"),
                    Localization.instance.Get("Settings_BtnOk"),
                    Localization.instance.Get("Settings_BtnCancel"));
            }
        }
    }
    #endregion

    #region SERVER_ERRORS
    
    /// <summary>
    /// Purchase errors remove the stored transaction first, because the server has made a final
    /// decision on it. Most other errors are passed to errorCallback.
    /// </summary>
    void HandleServerError (ISFSObject objIn, int errorCode)
    {
        Debug.Log("<color=red>errorCode:" + errorCode + "</color>");
        // -1 when there is no response object, as for pushes and login errors.
        int commandId = -1;
        if (objIn != null)
        {
            // The command id lets purchase errors be cleaned up.
            commandId = objIn.GetInt("commandId");
			switch (commandId) {
				case (int)ClientUserRequestCommandId.PURCHASE:
					// The stored copy can only be found and removed when the reply echoes the
					// transaction. Check runs either way.
					if (objIn.ContainsKey("transaction"))
					{
						JSONObject removejson = new JSONObject();
						removejson.Add("originalJson", JSONObject.Parse(objIn.GetUtfString("transaction")));
						removejson.Add("signature", objIn.GetUtfString("signature"));
						removejson.Add("price", objIn.GetFloat("price"));
						removejson.Add("currencyCode", objIn.GetUtfString("currencyCode"));
                        Debug.Log ("========HandleServerError====Remove=======" + removejson.ToString () + " error code " + errorCode);
						PurchaseManager.Remove(removejson.ToString());					
					}
					// Check runs after any purchase error.
					PurchaseManager.Check ();
                    break;
			}
        }
        
        // msg is only set for the general codes, and those show a fly text below.
        string msg = null;
        
        switch (errorCode)
        {
            // general errors
            case (int)ServerError.Code.INVALID_USERID	:
            // These general codes only show a red fly text on the game screen and call no error
            // callback.
            case (int)ServerError.Code.INVALID_USERNAME	:
            case (int)ServerError.Code.INVALID_CLAN		:
            case (int)ServerError.Code.INVALID_VERSION:
                msg = ServerError.ToString (errorCode);
                break;
            // Logs and restarts once. Later out-of-sync errors are ignored while a restart is
            // pending.
            case (int)ServerError.Code.OUT_OF_SYNC:
                if (!IsWaitingForRestart ())
                {
                    // Only logs when a server time exists, because logging reads it.
                    if (serverTime != null)
                    {
                        Singleton<LogManager>.Instance.WriteLog(LogType.OUT_OF_SYNC, GetCurrentServerTime(), "Out Of Sync - line 2366");
                    }
                    // HandleOutOfSync disconnects, and WaitForRestart stops any further alerts.
                    HandleOutOfSync ();
                    WaitForRestart ();
                }
                break;
                
            // user service
            case (int)ServerError.Code.COOL_DOWNING: // cool down
            // Both cooldown codes store the remaining time and then report the code.
            case (int)ServerError.Code.MAX_YOU_HAVE_REACHED: // max day      
                // Remaining time comes in milliseconds and is stored as negative seconds. For
                // example, 90000 becomes -90.
                AccountManager.remainingTimeToComeback = -(float)objIn.GetLong ("remainingTime") / 1000;
                // The checkpoint records when the remaining time was received.
                AccountManager.remainingTimeToComebackCheckPoint = Time.realtimeSinceStartup;
                // The error callback gets the code.
                callbackHandler.SendMessage (errorCallback, errorCode, SendMessageOptions.DontRequireReceiver);                
                break;
                
            // Some errors pass the whole response object to errorCallback and others only the
            // code, so each caller's error method must take the matching type.
            case (int)ServerError.Code.E44x_INVALID_JOIN_POLICY:
                callbackHandler.SendMessage (errorCallback, objIn, SendMessageOptions.DontRequireReceiver);
                break;
                
            case (int)ServerError.Code.E48x_PVP_OPPONENT_NOT_FOUND:
            case (int)ServerError.Code.E47x_OPPONENT_NIOT_FOUND:
                // For invite acceptance the whole object is passed, and for other commands only
                // the code.
                if (commandId == (int) ClientUserRequestCommandId.ACCEPT_JOIN_CLAN_INVITE)
                {
                    callbackHandler.SendMessage (errorCallback, objIn, SendMessageOptions.DontRequireReceiver);
                }
                else
                {
                    callbackHandler.SendMessage (errorCallback, errorCode, SendMessageOptions.DontRequireReceiver);
                }
                break;
            // This inbox error passes the whole object.
            case (int)ServerError.Code.E98x_INBOX_THIS_CLAN_IS_NOT_EXIST:
                callbackHandler.SendMessage (errorCallback, objIn, SendMessageOptions.DontRequireReceiver);
                break;

            case (int)ServerError.Code.ONLINE_TOO_LONG:
                // Self is used here instead of this. This code runs only when ONLINE_TOO_LONG
                // arrives and no restart is pending or running.
                if (Self == null || Self.IsWaitingForRestart () || Self.IsRestarting ())
                    return;
                // The restart is marked as pending before the disconnect.
                Self.WaitForRestart ();
                Self.Disconnect ();
                if (Application.platform == RuntimePlatform.Android)
                {
                    // The restart goes through Director's ScheduleRestartGame instead of
                    // RestartGame.
                    CustomAlertManager.alertButtonClickedEvent += Director.Instance.ScheduleRestartGame;
                    MyAndroidPlugins.ShowAlert(Localization.instance.Get("TextTakeBreak"),
                            Localization.instance.Get("TextOnlineTooLong"),
                            Localization.instance.Get("BtnReload"));
                }
                break;


            // referral system error handling
            case (int)ServerError.Code.E115x_INVALID_STORE_OR_AWARD_TYPE:
            // The referral errors pass the whole object.
            case (int)ServerError.Code.E116x_REF_CODE_DOES_NOT_EXIST:
                callbackHandler.SendMessage(errorCallback, objIn, SendMessageOptions.DontRequireReceiver);
                break;
				
			// Any other code goes to errorCallback as an int.
			default:
				callbackHandler.SendMessage (errorCallback, errorCode, SendMessageOptions.DontRequireReceiver);
				break;
        }
        
        // The general error message is only shown on the game screen.
        if (msg != null && HUDRoot.Instance != null && Director.Instance.IsGameScreen())
            HUDRoot.Instance.AddFlyText(Vector3.zero, 
			                            msg, 
			                            Color.red, 0f, 2f);
    }
    
    #endregion
    
    #endregion

    /// <summary>
    /// Coming back to the foreground with no live connection restarts at once. Any visible native
    /// alert is hidden first.
    /// </summary>
    public void HandleApplicationWillEnterForeground(string param)
    {
        // A live connection is kept, and nothing happens.
        if (sfs == null || !sfs.IsConnected)
        {
            // Any open native alert is closed before the restart starts.
            MyAndroidPlugins.HideAlert();
            RestartGame(Localization.instance.Get("TextYes"));
        }
    }

    /// <summary>
    /// Replaces the id used for every later request.
    /// </summary>
    public void SetUserId(string aUserId)
    {
        userId = aUserId;
    }

    #region STATIC_FUNCTIONS
    
    /// <summary>
    /// Server time is the last value received plus the real time passed since then. It throws if no
    /// server time has arrived yet.
    /// </summary>
    public static System.DateTime GetCurrentServerTime ()
    {
        DateTime time = serverTime.Value;
        time = time.AddMilliseconds (GetPassedTime ());
        return time;
    }
    
    private static int GetPassedTime ()
    {
        // Milliseconds stored in an int. A value taken 10.5 seconds after the anchor gives 10500.
        // The int limit is reached after about 24.8 days without a new server time.
        passedTime = (Time.realtimeSinceStartup - lastGetServerTime) * 1000;
        
        return (int)passedTime;
    }

    /// <summary>
    /// Static entry point. Self must exist when it is called.
    /// </summary>
    public static void ForceRestartImmediately ()
    {
        Self.shouldRestartImmediately = true;
    }

    /// <summary>
    /// True from RestartGame until the next Connect.
    /// </summary>
    public bool IsRestarting ()
    {
        return isRestarting;
    }

    public bool IsWaitingForRestart ()
    {
        return isWaitingForRestart;
    }

    /// <summary>
    /// Only marks the state. It does not start a restart.
    /// </summary>
    public void WaitForRestart ()
    {
        isWaitingForRestart = true;        
    }

    void ScheduleRestart ()
    {
        RestartGame(Localization.instance.Get("TextYes"));
    }

    public bool CanRestartNow()
    {
        // A restart can begin when none is running, or when a forced one is pending.
        return !isRestarting || shouldRestartImmediately;
    }

    public void RestartGame (string confirm) 
    {
		// Unsubscribing first makes sure one button press restarts only once, even if several
		// alerts subscribed.
		CustomAlertManager.alertButtonClickedEvent -= RestartGame;
        // English literals are accepted as well as localized labels, so the fallback alert shown
        // without localization also works.
        if (confirm == "Yes"
            || confirm == "Try Again"
            || confirm == "OK"
            || confirm == Localization.instance.Get("TextYes")
            || confirm == Localization.instance.Get("TextReload")
            || confirm == Localization.instance.Get("BtnReload")
            || confirm == Localization.instance.Get("SFSConnector_BtnTryAgain"))
        {
            // isRestarting is checked directly as well, so even with a forced restart pending only
            // one DoRestart runs at a time.
            if (CanRestartNow() && !isRestarting)
            {
                isWaitingForRestart = false;
                isRestarting = true;
                shouldRestartImmediately = false;
                // The restart runs as a coroutine because it waits for the fade.
                StartCoroutine (DoRestart ());
            }
        }
    }

	/// <summary>
	/// The screen fades out before teardown. After that the static state is reset in this order and
	/// the Splash scene is loaded.
	/// </summary>
	IEnumerator DoRestart ()
	{
        // if normal connection lost
        if (!ChapterManager.ShowComic04)
        {
            // The fade runs only on the game screen, but the half-second wait happens either way
            // when the comic is not showing.
            float fadeTime = 0.5f;
            if (Global.isOnGameScreen)
                Director.Instance.screenDim.FadeIn(0.5f);

            yield return new WaitForSeconds(fadeTime);
        }
        else
        {
            // With the comic showing, teardown starts after one frame.
            yield return null;
        }
        
        // Purchase and duplicate tracking are cleared so that a new session starts unblocked.
        isWaitingPurchaseCallback = false;
        // Purchase waits and duplicate tracking are cleared before teardown.
        lastTransactionId = null;

        // Director is torn down before the connector state and before the scene load below.
        Director.Instance.Destroy ();
        // ResetAll clears the queue and the flags here as well.
        ResetAll ();   
        UIPopupEditVillage.Reset();
		// Disconnect comes after ResetAll, so the MANUAL drop it causes finds no pending state.
		Disconnect ();
		// The pools and the tile cache are marked as not initialised, so the next session builds
		// them again.
		MyPoolManager.alreadyInit = false;
        CacheTileObject.preloaded = false;
        UnitTrainingManager.ResetAllStaticVars();
        ClanCastle.ClearData();
        Global.Reset();
        Clan.Reset();
        UIInbox.ResetStatic();
        UIClanChat.globalMessages.Clear();
        UIClanChat.globalMessageQueue.Clear();
        UIAchievements.Reset();

        // Account and chapter state are reset before the static save lists.
        AccountManager.Reset();
        ChapterManager.Reset();
        // The static save lists are cleared after AccountManager.Reset.
        ResetStatic();

        UIPopupLinkDevice_NEW.Reset();

        // All audio stops before the scene changes.
        AudioManager.Instance.StopAll(false);
        // The Splash scene is loaded asynchronously, and the game starts from there.
        Application.LoadLevelAsync ("Splash");
	}

    /// <summary>
    /// Clears the static lists that go into the next save, so nothing from the old session is sent
    /// after a restart.
    /// </summary>
    public static void ResetStatic()
    {
        // The clan castle statics are reset first.
        ClanCastle.ResetStaticVars();
        Obstacle.listRemovedObstacle.Clear();
        UIPopupSell.listSoldItems.Clear();
        UIAchievements.finishedAchievements.Clear();

        GemTracking.Clear();
        // The collected war bonus is cleared only when a castle is loaded.
        if (ObjectManager.Instance != null && ObjectManager.Instance.clanCastle != null)
        {
            ObjectManager.Instance.clanCastle.ClearCollectedWarBonus();
        }
    }

    #endregion

    /// <summary>
    /// Checks whether a username is taken. The reply passes only the exist flag.
    /// </summary>
    public void CheckUniqueUsername(string username,
        GameObject handler,
        string theDataCallback,
        string theErrorCallback)
    {
        // The username goes to the user service.
        ISFSObject request = GetExtensionRequestSendObject((int)ClientUserRequestCommandId.CHECK_UNIQUE_USERNAME, userId);
        request.PutUtfString("username", username);
        HandleServerRequest(new ServerRequest(ServerRequest.Type.EXTENSION, USER_SERVICE, request, handler, theDataCallback, theErrorCallback, false));
    }
}

/*
 * Runs the scripted tutorial, comic and dialogue chapters. It picks a chapter from the current
 * screen and the stored progress flags, loads that chapter's JSON action list from Resources, and
 * then steps through the actions. Each action is run by sending its name as a Unity message to
 * this GameObject. FinishedAction marks an action done, advances CurrentAction and hands control
 * back to NextAction, which either dispatches the next action or, once the chapter is complete,
 * restores the HUD, sets completion flags and destroys the chapter object. WillChapterManagerLoad
 * and the parameterless Init largely follow the same branch order, so a change to one usually
 * needs the same change in the other.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using fastJSON;
using GameAnalyticsSDK;
using UnityEngine;

/// <summary>
/// Campaign tutorial scenarios.
/// </summary>
public sealed partial class ChapterManager : MonoBehaviour
{
    #region Properties
    /// <summary>
    /// Gets a value indicating whether ChapterManager will load or not
    /// </summary>
    /// <value><c>true</c> if will load; otherwise, <c>false</c>.</value>
    public static bool WillChapterManagerLoad
    {
        // Predicts whether the parameterless Init would start a chapter, without loading anything.
        get
        {
            // Merges the server and local progress flags first, so a flag set on either side
            // counts in every check below.
            SyncControlVariables();
            if (Director.Instance != null)
            {
                // Splash-screen checks run in priority order: Comic01 first, then Comic04 (only
                // when ShowComic04 is set), then Comic06 after a colonial fort win, then Comic09
                // after a revenge win. Only the first match matters.
                if (Director.Instance.IsSplashScreen() && !IsComic01Completed)
                {
                    return true;
                }
                else if (Director.Instance.IsSplashScreen() && !IsComic04Completed && ShowComic04)
                {
                    return true;
                }
                else if (Director.Instance.IsSplashScreen() && IsColonialFortWin && !IsComic06Completed)
                {
                    return true;
                }
                else if (Director.Instance.IsSplashScreen() && IsRevengeWin && !IsComic09Completed)
                {
                    return true;
                }
                else if (Director.Instance.IsGameScreen())
                {
                    // On the game screen an unfinished tutorial takes precedence over every
                    // dialogue and lose chapter below it.
                    if (!IsTutorialCompleted)
                    {
                        return true;
                    }
                    else if (HUDUser.Instance != null && HUDUser.Instance.GetTownHallLevel() >= 3 && !IsDialogue04Completed)
                    {
                        return true;
                    }
                    else if (IsComic06Completed && !IsDialogue06Completed)
                    {
                        // Mirrors Init: when no combined 06/08 dialogue is pending and the clan
                        // castle is already rebuilt, nothing runs, and Init just marks Dialogue06
                        // as done.
                        if (!IsShowDialogue0608 && IsClanCastleRebuilded)
                        {
                            return false;
                        }

                        return true;
                    }
                    else if (HUDUser.Instance != null && HUDUser.Instance.GetTownHallLevel() >= 4 && IsColonialFortWin && !IsDialogue08Completed)
                    {
                        return true;
                    }
                    else if (!IsColonialFortWin && IsAttackColonialFort && IsColonialFortLose)
                    {
                        // A lost, never-won attack brings up the lose chapter; Init clears the
                        // attack flags when it starts that chapter, so it is shown once per
                        // attack.
                        return true;
                    }
                    else if (!IsRevengeWin && IsAttackRevenge && IsRevengeLose)
                    {
                        return true;
                    }
                }
                else if (Director.Instance.IsFightScreen())
                {
                    // In a campaign fight, only the colonial and revenge levels get a chapter, and
                    // only while no star has been earned on that level.
                    if (FightScreen.isCampaign) {

                        if (!IsColonialFortCompleted && FightScreen.campType == ESCampaignType.TUTORIAL_COLONIAL) {
                            CampaignAvatarData campaign = CampaignManager.Get(ESCampaignType.TUTORIAL_COLONIAL);
                            if (campaign.gainedStar <= 0)  {
                                return true;
                            }
                        }
                        else if (!IsRevengeCompleted && FightScreen.campType == ESCampaignType.REVENGE) {
                            CampaignAvatarData campaign = CampaignManager.Get(ESCampaignType.REVENGE);
                            if (campaign.gainedStar <= 0)  {
                                return true;
                            }
                        }    
                    }                   
                   
                }
            }

            // Also reached when Director.Instance is null.
            return false;
        }
    }

    /// <summary>
    /// Click target for the Google Play button, wired by name in InitGooglePlay; renaming this
    /// method breaks the button.
    /// </summary>
    private void ConnectToGooglePlay()
    {
        MyGooglePlay.ConnectToGooglePlay();
    }

    /// <summary>
    /// Looks up and wires the button only while btnGooglePlay is unset, so later calls do nothing.
    /// </summary>
    private void InitGooglePlay()
    {
        if (btnGooglePlay == null)
        {
            GameObject btnggObj = Find("TopLeft/BtnGooglePlay");
            if (btnggObj != null)
            {
                btnGooglePlay = btnggObj.GetComponent<UIButtonMessage>();
            }

            if (btnGooglePlay != null)
            {
                btnGooglePlay.target = gameObject;
                btnGooglePlay.functionName = "ConnectToGooglePlay";
                // Shows the button only if the player is not already connected (see
                // ShowGooglePlayButton).
                ShowGooglePlayButton();
            }
        }
    }

    /// <summary>
    /// Subscribed to the connect event in OnEnable; FinishedAction also calls it when the action
    /// index reaches 8.
    /// </summary>
    public void HideGooglePlayButton()
    {
        if (btnGooglePlay != null)
        {
            NGUITools.SetActive(btnGooglePlay.gameObject, false);
        }
    }

    public void ShowGooglePlayButton()
    {
        if (!MyGooglePlay.IsConnectedToGooglePlay() && btnGooglePlay != null)
        {
            NGUITools.SetActive(btnGooglePlay.gameObject, true);
        }
    }

    /// <summary>
    /// Called when the "tutorial" chapter reaches its end; shows the decoration promo popup only
    /// when Global.isRedeemDecor is set.
    /// </summary>
    public void FirstTutorialEnd()
    {
        if (Global.isRedeemDecor)
        {
            UIPopup.Instance.SetContent(UIPopup.PopupType.PROMO_DECORATION_ANDROID_SUCCESS, null, null);
        }
    }

    /// <summary>
    /// If UIManager does not exist yet, authentication is deferred by raising
    /// GoogleAchievement.shouldAuthenticated.
    /// </summary>
    private void OnGooglePlayConnected()
    {
        if (UIManager.Instance != null)
        {
            Debug.Log("~~~~~~~~~~~~~~ On Google Play Service Connected / Process Google Play Authentication");
        }
        else
        {
            GoogleAchievement.shouldAuthenticated = true;
        }
    }

    private void OnGooglePlayDisconnected()
    {
        // Re-shows the button only while CurrentAction is at most 8 and no shop or campaign screen
        // is open.
        if (CurrentAction <= 8 && !Global.openingShopOrCampaign)
        {
            ShowGooglePlayButton();
            Debug.Log("~~~~~~~~~~~~~~ On Google Play Service Disconnected / Show the damn button again");
        }
    }
    #endregion

    //Initialize ChapterManager: Scenario for tutorial
    public void Init()
    {
        // Instance is set even when a chapter is already running and the method returns at once.
        Instance = this;
        if (ChapterManager.IsRunning == true)
            return;

        ChapterManager.IsRunning = false;
        if (Director.Instance != null)
        {
            // StopMusic runs one second later through Invoke whenever Director exists, whether or
            // not a chapter starts below.
            base.Invoke("StopMusic", 1f);
            //Stop music before running tutorial

            if (Director.Instance.IsSplashScreen() && !IsComic01Completed)
            {
                //Init comic
                Init("Comic01");
            }
            else if (Director.Instance.IsSplashScreen() && !IsComic04Completed && ChapterManager.ShowComic04)
            {
                // Starting Comic04 clears Dialogue04's completion, so the dialogue follows the
                // comic on the game screen.
                ChapterManager.IsDialogue04Completed = false;
                Init("Comic04");
            }
            else if (Director.Instance.IsSplashScreen() && IsColonialFortWin && !IsComic06Completed)
            {
                // Same pattern for Comic06: Dialogue06 is cleared so it plays after the comic.
                ChapterManager.IsDialogue06Completed = false;
                Init("Comic06");
            }
            else if (Director.Instance.IsSplashScreen() && IsRevengeWin && !IsComic09Completed)
            {
                Init("Comic09");
            }
            else if (Director.Instance.IsGameScreen())
            {
                SyncControlVariables();

                // The tutorial goes through Init(string), which also sets the hint-arrow flag and
                // may set up Google Play. Every other game-screen chapter sets IsRunning and calls
                // LoadChapter and _StartChapter directly.
                if (!IsTutorialCompleted)
                {
                    Init("Tutorial");
                }
                else if (HUDUser.Instance != null && HUDUser.Instance.GetTownHallLevel() >= 3 && !IsDialogue04Completed)
                {
                    IsRunning = true;
                    LoadChapter("Dialogue04");
                    StartCoroutine(_StartChapter());
                }
                else if (IsComic06Completed && !IsDialogue06Completed)
                {
                    IsRunning = true;

                    // IsShowDialogue0608 is a one-shot request: it is cleared here and Dialogue06
                    // is marked done. Dialogue08 alone plays if the castle is already rebuilt;
                    // otherwise the combined 0608 chapter plays, and finishing it sets both
                    // dialogue flags in NextAction.
                    if (IsShowDialogue0608)
                    {
                        IsShowDialogue0608 = false;
                        ChapterManager.IsDialogue06Completed = true;

                        if (IsClanCastleRebuilded)
                        {
                            LoadChapter("Dialogue08");
                        }
                        else
                        {
                            LoadChapter("Dialogue0608");
                        }
                    }
                    else
                    {
                        // With no pending request and the castle already rebuilt, Dialogue06 is
                        // marked done and nothing starts, so IsRunning is dropped back to false.
                        if (IsClanCastleRebuilded)
                        {
                            ChapterManager.IsDialogue06Completed = true;
                            IsRunning = false;
                            return;
                        }

                        LoadChapter("Dialogue06");
                    }

                    StartCoroutine(_StartChapter());
                }
                else if (HUDUser.Instance != null && HUDUser.Instance.GetTownHallLevel() >= 4 && IsColonialFortWin && !IsDialogue08Completed)
                {
                    IsRunning = true;
                    LoadChapter("Dialogue08");
                    StartCoroutine(_StartChapter());
                }
                else if (!IsColonialFortWin && IsAttackColonialFort && IsColonialFortLose)
                {
                    // Clears both attack flags and resets the colonial fort chapters' completion
                    // and stored indexes to -1, so the fort chapter runs again on the next attack.
                    IsAttackColonialFort = false;
                    IsAttackRevenge = false;
                    IsColonialFortCompleted = false;
                    ColonialFortIndex = -1;
                    IsColonialFortLoseCompleted = false;
                    ColonialFortLoseIndex = -1;
                    IsRunning = true;
                    LoadChapter("ColonialFortLose");
                    StartCoroutine(_StartChapter());
                }
                else if (!IsRevengeWin && IsAttackRevenge && IsRevengeLose)
                {
                    // Same reset for the revenge chapters before the revenge lose chapter starts.
                    IsAttackColonialFort = false;
                    IsAttackRevenge = false;
                    IsRevengeCompleted = false;
                    RevengeIndex = -1;
                    IsRevengeLoseCompleted = false;
                    RevengeLoseIndex = -1;
                    IsRunning = true;
                    LoadChapter("RevengeLose");
                    StartCoroutine(_StartChapter());
                }
                else
                {
                    // shows a notification popup if there is a notification to be shown
                    ShowRemoteNotificationPopup();
                }
            }
            else if (Director.Instance.IsFightScreen())
            {
                if (FightScreen.isCampaign)
                {
                    // Both lose flags are raised on entering any campaign fight. The game-screen
                    // branches read them together with the attack and win flags, and NextAction
                    // clears them when a game-screen chapter completes.
                    IsColonialFortLose = true;
                    IsRevengeLose = true;

                    if (!IsColonialFortCompleted && FightScreen.campType == ESCampaignType.TUTORIAL_COLONIAL)
                    {
                        CampaignAvatarData campaign = CampaignManager.Get(ESCampaignType.TUTORIAL_COLONIAL);
                        // The chapter plays only while the level has no gained star, matching
                        // WillChapterManagerLoad.
                        if (campaign.gainedStar <= 0)
                        {
                            IsRunning = true;
                            LoadChapter("ColonialFort");
                            StartCoroutine(_StartChapter());
                        }
                    }
                    else if (!IsRevengeCompleted && FightScreen.campType == ESCampaignType.REVENGE)
                    {
                        CampaignAvatarData campaign = CampaignManager.Get(ESCampaignType.REVENGE);
                        if (campaign.gainedStar <= 0)
                        {
                            IsRunning = true;
                            LoadChapter("Revenge");
                            StartCoroutine(_StartChapter());
                        }
                    }
                }
            }

            // Runs for every screen type once Director exists, whether or not a chapter started.
            RemoveArrow("attack");
        }
    }

    /// <summary>
    /// Reconciles each server/local flag pair so that true wins. If the server copy is true, it is
    /// copied to local; otherwise the local true value is copied to the server. Flags are never
    /// turned off here. Example: server false, local true gives server true; server true, local
    /// false gives local true.
    /// </summary>
    private static void SyncControlVariables()
    {
        if (IsComic01CompletedServer != IsComic01Completed)
        {
            if (IsComic01CompletedServer)
            {
                IsComic01Completed = IsComic01CompletedServer;
            }
            else
            {
                IsComic01CompletedServer = IsComic01Completed;
            }
        }

        if (IsComic04CompletedServer != IsComic04Completed)
        {
            if (IsComic04CompletedServer)
            {
                IsComic04Completed = IsComic04CompletedServer;
            }
            else
            {
                IsComic04CompletedServer = IsComic04Completed;
            }
        }

        if (IsComic06CompletedServer != IsComic06Completed)
        {
            if (IsComic06CompletedServer)
            {
                IsComic06Completed = IsComic06CompletedServer;
            }
            else
            {
                IsComic06CompletedServer = IsComic06Completed;
            }
        }
    
        if (IsComic09CompletedServer != IsComic09Completed)
        {
            if (IsComic09CompletedServer)
            {
                IsComic09Completed = IsComic09CompletedServer;
            }
            else
            {
                IsComic09CompletedServer = IsComic09Completed;
            }
        }

        if (IsColonialFortWinServer != IsColonialFortWin)
        {
            if (IsColonialFortWinServer)
            {
                IsColonialFortWin = IsColonialFortWinServer;
            }
            else
            {
                IsColonialFortWinServer = IsColonialFortWin;
            }
        }

        if (IsRevengeWinServer != IsRevengeWin)
        {
            if (IsRevengeWinServer)
            {
                IsRevengeWin = IsRevengeWinServer;
            }
            else
            {
                IsRevengeWinServer = IsRevengeWin;
            }
        }
    
        if (IsClanCastleRebuildedServer != IsClanCastleRebuilded)
        {
            if (IsClanCastleRebuildedServer)
            {
                IsClanCastleRebuilded = IsClanCastleRebuildedServer;
            }
            else
            {
                IsClanCastleRebuildedServer = IsClanCastleRebuilded;
            }
        }
    
        if (IsWinMultiplayBattleServer != IsWinMultiplayBattle)
        {
            if (IsWinMultiplayBattleServer)
            {
                IsWinMultiplayBattle = IsWinMultiplayBattleServer;
            }
            else
            {
                IsWinMultiplayBattleServer = IsWinMultiplayBattle;
            }
        }
    
        // Follows the same true-wins rule as the pairs above, here for the rate popup flag.
        if (IsShowRatePopupServer != IsShowRatePopup)
        {
            if (IsShowRatePopupServer)
            {
                IsShowRatePopup = IsShowRatePopupServer;
            }
            else
            {
                IsShowRatePopupServer = IsShowRatePopup;
            }
        }
    }

    void OnEnable()
    {
        // Caches the enclosing UIRoot; NextAction sets it back to null when a chapter completes.
        uiRoot = NGUITools.FindInParents<UIRoot>(this.gameObject);
        // The three handlers added here are removed in OnDisable; keep the two lists paired so
        // handlers are not left on the static events.
        GooglePlayConnection.ActionPlayerConnected += HideGooglePlayButton;
        GooglePlayConnection.ActionPlayerConnected += OnGooglePlayConnected;
        GooglePlayConnection.ActionPlayerDisconnected += OnGooglePlayDisconnected;
    }

    void OnDisable()
    {
        GooglePlayConnection.ActionPlayerConnected -= HideGooglePlayButton;
        GooglePlayConnection.ActionPlayerConnected -= OnGooglePlayConnected;
        GooglePlayConnection.ActionPlayerDisconnected -= OnGooglePlayDisconnected;
    }

    //Named initializer
    public void Init(string chaptername)
    {
        // Instance and the hint-arrow flag are set before the IsRunning check, so both happen even
        // when another chapter is running and the call does nothing else.
        ChapterManager.Instance = this;
        ChapterManager.ShowTrainTroopsHintArrow = true;
        if (IsRunning)
            return;

        IsRunning = true;
        LoadChapter(chaptername);
        StartCoroutine(_StartChapter());
        // The Google Play button is set up only while ResumeChapter is below 11, that is, early in
        // a resumed chapter.
        if (ResumeChapter < 11)
        {
            InitGooglePlay();
        }
    }

    /// <summary>
    /// Static teardown: clears the running flag and filters, sets forcedStopMusic on the current
    /// instance before calling its StopMusic, then drops the static Instance.
    /// </summary>
    public static void Reset()
    {
        IsRunning = false;
        ShowTrainTroopsHintArrow = true;

        buttonFilter = null;
        tileFilter = null;
        shopFilter = null;

        if (Instance != null)
        {
            Instance.forcedStopMusic = true;
            Instance.StopMusic();
        }
        ChapterManager.Instance = null;
    }

    private void OnDestroy()
    {
        // Clears Instance only if it still points to this object, so a newer manager that replaced
        // it is kept.
        if (ChapterManager.Instance == this)
        {
            ChapterManager.Instance = null;
        }
    }

    public void LoadChapter(string chapterName)
    {
        lock (this)
        {
            // Ignores a null or empty name, and "tutorial" (trimmed, any case) once the tutorial
            // is completed; in both cases the current chapter is left unchanged.
            if (String.IsNullOrEmpty(chapterName) ||
                String.Equals(chapterName.ToLower().Trim(), "tutorial") &&  IsTutorialCompleted)
                return;

            // If loading fails, CurrentChapter becomes null and the method returns before
            // ChapterName is updated, so ChapterName keeps the previous chapter's name.
            CurrentChapter = LoadChapterData(chapterName);
            if (CurrentChapter == null) return;
            ChapterName = chapterName;
        }
    }

    public void StartChapter()
    {
        StartCoroutine(_StartChapter());
    }

    public bool IsActionCompleted(string action)
    {
        lock (this)
        {
            // Linear search comparing trimmed names without regard to case, so " Attack " matches
            // "attack". The first match wins, and an unknown name returns false.
            for (int i = 0; i < Actions.Count; i++)
            {
                if (String.Compare(Actions[i].Action.Trim(), action.Trim(), true) == 0)
                {
                    return Actions[i].IsCompleted;
                }
            }
            return false;
        }
    }

    public bool IsActionCompleted(int index)
    {
        lock (this)
        {
            // A null list or an index out of range returns false instead of throwing.
            if (Actions != null && index >= 0 && index < Actions.Count)
            {
                return Actions[index].IsCompleted;
            }
            return false;
        }
    }

    private ChapterInfor LoadChapterData(string chapterName)
    {
        //read chapter configure file
        TextAsset textAsset = (TextAsset)Resources.Load(Path + chapterName, typeof(TextAsset));
        // The asset is read from Resources at Path + chapterName. A missing asset or any JSON
        // parse exception yields null.
        if (textAsset != null)
        {
            try
            {
                return JSON.Instance.ToObject<ChapterInfor>(textAsset.text);
            }
            catch
            {
                return null;
            }
        }
        return null;
    }

    private Dictionary<string, object> GetActionParams(int index)
    {
        lock (this)
        {
            // An index out of range returns a new empty dictionary, never null.
            if (Actions != null && index >= 0 && index < Actions.Count)
            {
                return Actions[index].Params;
            }
            return new Dictionary<string, object>();
        }
    }

    /// <summary>
    /// Two paths, depending on whether the current action name is in FuntionTable. For a registered
    /// action: mark it completed, apply its ExitState, raise ResumeChapter, advance, and run
    /// NextAction after a delay of NextActionInvoked seconds. For any other name: advance and call
    /// NextAction at once.
    /// </summary>
    private void FinishedAction()
    {
        GOCached.Clear();
        lock (this)
        {
            GOCached.Clear();
            if (FuntionTable.Contains(CurrentActionName))
            {
                ShowShopButton(false);
                Actions[CurrentAction].IsCompleted = true;
                if (Actions[CurrentAction].ExitState != null)
                {
                    ResetState(Actions[CurrentAction].ExitState);
                }

                // ResumeChapter only grows here, recording the highest finished index so a
                // restarted chapter can fast-replay up to it.
                if (CurrentAction > ResumeChapter)
                {
                    ResumeChapter = CurrentAction;
                }

                CurrentAction += 1;
                // The Google Play button is hidden once the chapter reaches action 8;
                // OnGooglePlayDisconnected only re-shows it up to that point.
                if (CurrentAction == 8)
                {
                    HideGooglePlayButton();
                }

                // Passing the last action completes the chapter. ResumeChapter is set to
                // Actions.Count so a later run treats every action as already done.
                if (CurrentAction >= Actions.Count)
                {
                    IsChapterCompleted = true;

                    if (ChapterName.ToLower() == "tutorial")
                    {
                        FirstTutorialEnd();
                    }

                    ResumeChapter = Actions.Count;
                }

                // Saving is enabled again before the next action is scheduled.
                GameData.EnableSaveGame();
                // NextActionInvoked is set by NextAction: 0.2 s after a normally run action, and
                // shorter during resume replay.
                base.Invoke("NextAction", NextActionInvoked);
            }
            else
            {
                // For an unregistered action name, the same completion handling applies, but
                // ExitState, ResumeChapter tracking and the delay are skipped.
                CurrentAction += 1;
                if (CurrentAction >= Actions.Count)
                {
                    IsChapterCompleted = true;

                    if (ChapterName.ToLower() == "tutorial")
                    {
                        FirstTutorialEnd();
                    }

                    ResumeChapter = Actions.Count;
                }

                NextAction();
            }
        }
    }

    private void UISetActive(GameObject go, bool state)
    {
        if (go != null)
        {
            go.SetActive(state);
        }
    }

    /// <summary>
    /// Either finishes the chapter (cleanup, flags, persistence) or dispatches the action at
    /// CurrentAction.
    /// </summary>
    private void NextAction()
    {
        lock (this)
        {
            if (IsChapterCompleted)
            {
                //Clean up when tutorial is completed

                //Set exit state
                if (CurrentChapter.ExitState != null)
                {
                    // The chapter's ExitState is applied before its exit event is raised, so
                    // handlers see the restored state.
                    ResetState(CurrentChapter.ExitState);
                }

                CurrentChapter.RaiseExitEvent(); // Extend customize exit

                if (ChapterGameObject != null)
                    ChapterGameObject.SetActive(false);

                // On the game screen, restores the main UI layer and reactivates the HUD buttons
                // and corners.
                if (Director.Instance != null && Director.Instance.IsGameScreen())
                {
                    GameObject mainUIToRestoreLayer = GameObject.Find(
                        "MiscObjects/Director/Container/GameScreen/GameScreenUI/Camera/Anchor/Panel/MainUI");
                    if (mainUIToRestoreLayer != null)
                    {
                        if (mainUIToRestoreLayer.layer != (int) UILayers.Layer.UI)
                            mainUIToRestoreLayer.layer = (int) UILayers.Layer.UI;

                        UISetActive(mainUIToRestoreLayer.transform.Find("BottomLeft/BtnCup").gameObject, true);
                        UISetActive(mainUIToRestoreLayer.transform.Find("BottomLeft/BtnMail").gameObject, true);
                        UISetActive(mainUIToRestoreLayer.transform.Find("BottomLeft/BtnAttack").gameObject, true);
                        UISetActive(mainUIToRestoreLayer.transform.Find("BottomLeft/BtnClanWar").gameObject, true);
                        UISetActive(mainUIToRestoreLayer.transform.Find("BottomLeft").gameObject, true);
                        UISetActive(mainUIToRestoreLayer.transform.Find("BottomRight/BtnSetting").gameObject, true);
                        UISetActive(mainUIToRestoreLayer.transform.Find("BottomRight/BtnShop").gameObject, true);
                        UISetActive(mainUIToRestoreLayer.transform.Find("BottomRight/BtnEditVillage").gameObject, true);
                        UISetActive(mainUIToRestoreLayer.transform.Find("BottomRight").gameObject, true);
                        UISetActive(
                            mainUIToRestoreLayer.transform.Find("TopCenter/Builder/BtnAddBuilder").gameObject, true);
                        UISetActive(mainUIToRestoreLayer.transform.Find("TopCenter/Shield/BtnAddShield").gameObject,
                            true);
                        UISetActive(mainUIToRestoreLayer.transform.Find("TopCenter").gameObject, true);
                        UISetActive(mainUIToRestoreLayer.transform.Find("TopLeft").gameObject, true);
                        UISetActive(mainUIToRestoreLayer.transform.Find("TopLeft/Level/BtnInfo").gameObject, true);
                        UISetActive(mainUIToRestoreLayer.transform.Find("TopRight/Table/04_Gem/BtnAddGem").gameObject,
                            true);
                    }

                    //Free game camera
                    GameScreen gameScreen = Director.Instance.currentScreen as GameScreen;
                    if (gameScreen != null)
                    {
                        gameScreen.gameCamera.StopFollowObject();
                    }

                    // Deselects any object left selected during the chapter, so no selection
                    // outlives it.
                    if (ObjectManager.Instance != null && ObjectManager.Instance.currentObject != null)
                    {
                        ObjectManager.Instance.currentObject.UnSelect(false, false, false, false);
                        ObjectManager.Instance.currentObject = null;
                    }

                    if (ObjectManager.Instance != null && ObjectManager.Instance.tempTileObject != null)
                    {
                        ObjectManager.Instance.tempTileObject.ShowConfirmHintArrow(false);
                    }

                    //Offscreen chat 
                    mainUIToRestoreLayer =
                        GameObject.Find(
                            "MiscObjects/Director/Container/GameScreen/GameScreenUI/Camera/Anchor/PanelChat");
                    // Moves the chat panel back to the UI layer if it was moved off it.
                    if (mainUIToRestoreLayer != null && mainUIToRestoreLayer.layer != (int) UILayers.Layer.UI)
                        mainUIToRestoreLayer.layer = (int) UILayers.Layer.UI;

                    if (UIManager.Instance)
                    {
                        // Only the tutorial sends the finish analytics and Adjust events and
                        // re-enables the UI with EnableUI; other chapters use EnableUINoTween.
                        if (ChapterName.ToLower() == "tutorial")
                        {
                            GameAnalytics.NewDesignEvent("Tutorial Finished");
                            UIManager.Instance.EnableUI(false);
                            MyAdjust.Instance.EventFinishTutorial();
                        }
                        else
                        {
                            UIManager.Instance.EnableUINoTween(false);
                        }

                        EnableShopRequirement(true);
                    }

                    EnableMoveTile(true);

                    // Disable hint arrow
                    List<TileObject> tileObjects = GetTileObjectByType(TileObject.Type.CANNON);
                    for (int i = 0, len = tileObjects.Count; i < len; i++)
                    {
                        tileObjects[i].ShowBuildingHintArrow(false);
                        tileObjects[i].ShowConfirmHintArrow(false);
                    }

                    tileObjects = GetTileObjectByType(TileObject.Type.ELIXIR_COLLECTOR);
                    for (int i = 0, len = tileObjects.Count; i < len; i++)
                    {
                        tileObjects[i].ShowBuildingHintArrow(false);
                        tileObjects[i].ShowConfirmHintArrow(false);
                    }

                    tileObjects = GetTileObjectByType(TileObject.Type.ELIXIR_STORAGE);
                    for (int i = 0, len = tileObjects.Count; i < len; i++)
                    {
                        tileObjects[i].ShowBuildingHintArrow(false);
                        tileObjects[i].ShowConfirmHintArrow(false);
                    }

                    tileObjects = GetTileObjectByType(TileObject.Type.GOLD_STORAGE);
                    for (int i = 0, len = tileObjects.Count; i < len; i++)
                    {
                        tileObjects[i].ShowBuildingHintArrow(false);
                        tileObjects[i].ShowConfirmHintArrow(false);
                    }

                    tileObjects = GetTileObjectByType(TileObject.Type.TOWN_HALL);
                    for (int i = 0, len = tileObjects.Count; i < len; i++)
                    {
                        tileObjects[i].ShowBuildingHintArrow(false);
                        tileObjects[i].ShowConfirmHintArrow(false);
                    }

                    tileObjects = GetTileObjectByType(TileObject.Type.BARRACK);
                    for (int i = 0, len = tileObjects.Count; i < len; i++)
                    {
                        tileObjects[i].ShowBuildingHintArrow(false);
                        tileObjects[i].ShowConfirmHintArrow(false);
                    }

                    tileObjects = Director.Instance.CurrentScreen.GetBuilderTileObject();
                    for (int i = 0, len = tileObjects.Count; i < len; i++)
                    {
                        if (tileObjects[i].type == TileObject.Type.BUILDERS_HUT)
                        {
                            tileObjects[i].ShowBuildingHintArrow(false);
                            tileObjects[i].ShowConfirmHintArrow(false);
                        }
                    }

                    ClearHighlightArrow();

                    // Clearing the lose flags keeps the lose chapters from triggering again until
                    // another campaign fight sets them.
                    IsColonialFortLose = false;
                    IsRevengeLose = false;
                }
                else if (Director.Instance != null && Director.Instance.IsFightScreen())
                {
                    // On the fight screen, puts the main UI and the top-right attack panel back on
                    // the UI layer, and only when MainUI is found.
                    Transform mainUI =
                        Director.Instance.currentScreen.transform.Find(
                            "FightScreenUI/FightScreenUI/Camera/Anchor/Panel/MainUI");
                    // FightScreen focus on attackPanel
                    GameObject attackPanel = (Director.Instance.currentScreen as FightScreen).topRightRoot.gameObject;
                    if (mainUI != null)
                    {
                        NGUITools.SetLayer(mainUI.gameObject, (int)UILayers.Layer.UI);
                        NGUITools.SetLayer(attackPanel, (int)UILayers.Layer.UI);
                    }
                }

                if (CurrentChapter.IsComic)
                {
                    GameAnalytics.NewDesignEvent("Comic Part " + CurrentChapter.ComicIndex + " Finished");
                }

                // Resets shared filters and dialogue UI references so the next chapter starts from
                // a clean state.
                ShowTrainTroopsHintArrow = true;
                buttonFilter = null;
                tileFilter = null;
                shopFilter = null;
                leftCharacter = null;
                leftCharacter2 = null;
                leftBubble = null;
                leftBubbleTall = null;
                rightCharacter = null;
                rightBubble = null;
                rightBubbleTall = null;
                btnSkip = null;
                IsShowTutorialHand = false;

                // Any chapter whose name starts with "tutorial" marks levels 1 and 2 as played and
                // enables the campaign nodes.
                if (ChapterName.ToLower().StartsWith("tutorial"))
                {
                    IsLevel01Played = true;
                    IsLevel02Played = true;
                    if (UICampaign.Instance != null)
                    {
                        UICampaign.Instance.EnableNodeCampaign();
                    }
                }

                // Comics set their own completion flag, and dialogue0608 completes both Dialogue06
                // and Dialogue08. Other chapters set no flag here but are still recorded by
                // WriteKeyString below.
                switch (ChapterName.ToLower())
                {
                    case "comic01":
                        IsComic01Completed = true;
                        break;
                    case "comic04":
                        IsComic04Completed = true;
                        break;
                    case "comic06":
                        IsComic06Completed = true;
                        break;
                    case "comic09":
                        IsComic09Completed = true;
                        break;
                    case "dialogue0608":
                        IsDialogue06Completed = true;
                        IsDialogue08Completed = true;
                        break;
                }

                if (UIPopup.Instance != null)
                {
                    UIPopup.Instance.HideTutorialDim();
                }

                // The completion callback is one-shot: it is invoked, then cleared so it cannot
                // fire for a later chapter.
                if (onChapterCompleted != null)
                {
                    onChapterCompleted();
                    onChapterCompleted = null;
                }

                // Persists the chapter name with the value "true" before the running flag is
                // released.
                WriteKeyString(ChapterName, "true");
                IsRunning = false;

                // Unloads the character texture before the chapter object is destroyed below.
                GameObject image = Find("Left/Character/Character");
                if (image != null && image.GetComponent<Renderer>() != null)
                {
                    Material mat = image.GetComponent<Renderer>().sharedMaterial;
                    if (mat != null && mat.mainTexture != null)
                    {
                        Resources.UnloadAsset(mat.mainTexture);
                    }
                }

                // Destroys the chapter object immediately; the references to its parts are then
                // nulled so nothing points at destroyed objects.
                DestroyImmediate(ChapterGameObject);

                if (Global.isOnFightScreen && FightScreen.isCampaign)
                {
                    Global.shouldUpdateTouch = true;
                }

                ChapterGameObject = null;
                MainCamera = null;
                units = null;
                unitBuilderTutorial = null;
                uiRoot = null;
                ComicReader = null;
                ComicPanel = null;
                TextPanel = null;
                PreviousComicPage = null;
                PreviousTextPage = null;
                NextComicPage = null;
                NextTextPage = null;
                CurrentComicPage = null;
                CurrentTextPage = null;
                buttonFilter = null;
                shopFilter = null;
                tileFilter = null;
                GOCached.Clear();
                DraggableTextCamera = null;

                // Saving is enabled again once cleanup is done.
                GameData.EnableSaveGame();
            }
            else
            {
                if (Global.isCheat)
                {
                    // In cheat builds, skipping is offered from the third action on (index above
                    // 1).
                    EnableSkip(CurrentAction > 1);
                }

                if (FuntionTable.Contains(CurrentActionName))
                {
                    if (CurrentAction == 0)
                    {
                        // The first action fills the username and village-name environment values,
                        // then raises the chapter init event.
                        Environments["username"] = AccountManager.username;
                        Environments["villagename"] = ProcessEnvironmentParams(Localization.instance.Get("Tutorial_villagename", false));

                        CurrentChapter.RaiseInitEvent();
                    }
                      
                    // Resume replay: actions up to ResumeChapter, finished in an earlier run, are
                    // completed without running them, except names in FastProcessFunctionTable,
                    // which run again.
                    if (ResumeChapter >= 0 && CurrentAction <= ResumeChapter && !FastProcessFunctionTable.Contains(CurrentActionName))
                    {
                        // Spreads about half a second over the replay. Example: ResumeChapter 4
                        // gives 0.5 / 5 = 0.1 s per action for actions 0–4.
                        NextActionInvoked = 0.5f / (ResumeChapter + 1);
                        FinishedAction();
                    }
                    else if (Actions[CurrentAction].IsCompleted)
                    {
                        // An action already marked completed is skipped.
                        FinishedAction();
                    }
                    else
                    {
                        if (Actions[CurrentAction].InitState != null)
                        {
                            ResetState(Actions[CurrentAction].InitState);
                        }

                        if (CurrentActionParams != null)
                        {
                            if (CurrentActionParams.ContainsKey("showDim"))
                            {
                                // The "showDim" parameter is cast straight to bool; a non-bool
                                // value throws here, outside the try block below.
                                bool showDim = (bool)CurrentActionParams["showDim"];

                                if (showDim)
                                {
                                    UIPopup.Instance.ShowTutorialDim();
                                }
                                else
                                {
                                    UIPopup.Instance.HideTutorialDim();
                                }
                            }
                        }

                        // The delay FinishedAction uses before the next action once this one ends.
                        NextActionInvoked = 0.2f;
                        try
                        {
                            // The step-started analytics event is sent only for tutorial chapters
                            // with a Step. PlayerPrefs keeps the last step sent, so the same step
                            // is not reported twice in a row.
                            if (ChapterName.ToLower().StartsWith("tutorial") && !string.IsNullOrEmpty(Actions[CurrentAction].Step))
                            {
                                if (PlayerPrefs.HasKey("SentGATutorials"))
                                {
                                    if (PlayerPrefs.GetString("SentGATutorials") != Actions[CurrentAction].Step)
                                    {
                                        GameAnalytics.NewDesignEvent("Tutorial Step " + Actions[CurrentAction].Step + " Started");
                                        PlayerPrefs.SetString("SentGATutorials", Actions[CurrentAction].Step);
                                    }
                                }
                                else
                                {
                                    GameAnalytics.NewDesignEvent("Tutorial Step " + Actions[CurrentAction].Step + " Started");
                                    PlayerPrefs.SetString("SentGATutorials", Actions[CurrentAction].Step);
                                }
                            }

                            // Calls the method named by the action on this GameObject's
                            // components. Any exception thrown inside the try is caught, and the
                            // action is then treated as finished.
                            base.gameObject.SendMessage(CurrentActionName);
                        }
                        catch
                        {
                            //move to next action
                            FinishedAction();
                        }
                    }
                }
                else
                {
                    // Action names not in FuntionTable are skipped at once.
                    FinishedAction();
                }
            }
        }
    }

    private void SkipAction()
    {
        // Skip requests are ignored while an animation is playing.
        if (!playingAnimation)
        {
            StartCoroutine(_DoSkipAction());
        }
    }

    private void SkipAll()
    {
        // A missing username is filled with a fixed prefix plus a random number from 0 to 99, then
        // the game data is saved.
        if (String.IsNullOrEmpty(AccountManager.username))
        {
            AccountManager.username = "Dortefen_" + UnityEngine.Random.Range(0, 100);
            Manager.gameData.Save(true, false);
        }

        //logarit to call all funtions from this time to the last time
        lock (this)
        {
            // CancelInvoke drops every pending Invoke on this component, such as a scheduled
            // NextAction, so no queued action runs after the skip.
            CancelInvoke();
            // Moves the index to the end of the action list before FinishedAction runs.
            CurrentAction = CurrentChapter.Actions.Count;
            FinishedAction();
        }
    }
}

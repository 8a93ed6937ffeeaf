/*
 * Runs the battle-screen interface for both a live attack and a replay. Init builds either the
 * replay header and chat panel or the attack HUD with its troop bar, and afterwards FightScreen
 * calls in to update timers, damage, crescent stars, loot and troop counts. When the battle ends,
 * DisplayBattleResult builds a replay summary or a result popup, records achievements and chapter
 * flags, and schedules SaveFightDataToServer. BackToMain then waits on finishSaveData for
 * non-replay battles. Init must run first, because almost every other method reads the
 * fightScript, fightScreen and mainUI references it sets.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Boomlagoon.JSON;
using Sfs2X.Entities.Data;
using Sfs2X.Entities;

/// <summary>
/// Init expects this component's transform to have a "FightScreenUI" child containing "Camera" and
/// "Camera/Anchor/Panel/MainUI", and it resolves every UI reference from there.
/// </summary>
public class FightUIManager : MonoBehaviour {

    /// <summary>
    /// Static flag that controls the opponent-side dark water: the lootable dark water rows, the
    /// replay oil rows, the result dark water panel and the dark water loot achievement. Nothing in
    /// this class assigns it, so it must be set before Init and DisplayBattleResult run.
    /// </summary>
    public static bool hasDarkWater = false;
    /// <summary>
    /// Static flag for the player's own dark water row in the top-right HUD, read only by
    /// DisplayUserInfo. It is separate from hasDarkWater, which governs the opponent and loot side.
    /// </summary>
    public static bool userHasDarkWater = false;
    /// <summary>
    /// Static buffer written into every battle record by GetBattleData and SaveFightDataToServer.
    /// Because it is static it outlives this component, and NextMatch swaps in a new empty array
    /// before moving to another opponent.
    /// </summary>
    public static JSONArray storageReplay = new JSONArray();

    private Transform thisTransform;
    private UILabel resultText;
    private GameObject uiGameResult, uiGameReplay;
    private GameObject mainUI, parentPanel;
    private Camera mainCamera;
    private Transform setReplay, setFight, child;
    private UIButtonMessage nextButton;
    private UISprite battleResultLabel;
    /// <summary>
    /// Drag-camera components of the real troop buttons, collected in Init in the order the buttons
    /// are created.
    /// </summary>
    private List<UIDragCamera> unitDragCameras = new List<UIDragCamera>();
    /// <summary>
    /// The three small crescent slots in the overall-damage area, added in order 1, 2, 3, so star n
    /// is at index n-1. DisplayStars and the crescent flight both index into this list.
    /// </summary>
    private List<UISprite> battleStarSprites = new List<UISprite>();
    public GameObject dimBg;
    public int gainedTrophy;
	/// <summary>
	/// Start and end scale of the countdown sprite. AnimatePrepareTime grows it from this scale to
	/// 1, and AnimatePrepareTimeHide shrinks it back.
	/// </summary>
	private Vector3 timeAnimationScale = new Vector3(0.5f, 0.5f,0.5f);

    /// <summary>
    /// isLoading starts true and is cleared by SetNextButtonReady; NextMatch sets it again to block
    /// repeat taps. finishSaveData is what CanBackToMain returns for campaign and normal battles.
    /// returnHomeClicked makes BackToMain run once, and it also stops CheckWhenStopBattle from
    /// saving an empty war record after the player has left.
    /// </summary>
    public bool isLoading = true, finishSaveData, returnHomeClicked;
    /// <summary>
    /// The SetFightScript on either the SetFight or the SetReplay prefab. It holds every label,
    /// anchor, table and button this class writes to, so it is null until Init has run.
    /// </summary>
    public SetFightScript fightScript;
    //policy
    private UIClanChat uiClanChat;

    private UIButtonMessage btn;
    private Transform unitPrefab;
    private GameObject unitPrefabGO;
    private UISprite unitSprite;
    private UISprite clanSprite;
    private UILabel numUnit;
    private GameObject selectedUnit;
    private SpawnUnitScript selectedSpawnUnitScript;
    public LoadingSand loadingSand;
    private FightScreen fightScreen;
    private UICampaign uiCampaign;
    /// <summary>
    /// Zero-based index into battleStarSprites of the slot the crescent is flying to.
    /// ShowCresentAnimation sets it and FinishCresentMovingAnimation reads it.
    /// </summary>
    private int numStars;
    /// <summary>
    /// True while a crescent is on screen or flying. ShowCresentAnimation ignores new requests
    /// until FinishCresentMovingAnimation clears it.
    /// </summary>
    private bool isAnimateCresent;
    /// <summary>
    /// Last second handled by UpdateFightTime or UpdatePrepareTime. Both methods share it, so a
    /// call with the same second as the previous one does not retrigger the countdown animation.
    /// </summary>
    private int crtDisplayTime;
    /// <summary>
    /// Replay record taken from FightScreen.playerReplayData in InitForReplay. DisplayBattleResult
    /// reads the same keys from it that GetBattleData writes.
    /// </summary>
    private JSONObject datas;
    private PopupResultScript popupResultScript;
    /// <summary>
    /// Number of real unit cells added to the result table, used to work out how many filler cells
    /// pad the table to 12.
    /// </summary>
    private int count;
    /// <summary>
    /// HUD snapshot taken in Init before any troop is deployed, sent later as hudBeforeBattle next
    /// to a fresh hudAfterBattle snapshot.
    /// </summary>
    private JSONObject hudBeforeBattle;
    /// <summary>
    /// Type-indexed troop counts available at the start, built from tempRecord in Init and sent as
    /// unitBeforebattle.
    /// </summary>
    private JSONArray unitBeforebattle;
    /// <summary>
    /// Index into GameConstants.AUTOTAP_CHECK_MINUTES_ONLINE, recomputed on every
    /// AutoTapCheckOnlineTime tick.
    /// </summary>
    private int minuteOnlineIndex;
    private SpawnUnitScript tempSpawnUnitScript;

    /// <summary>
    /// Static accessor set at the start of Init, so it refers to the most recently initialised
    /// manager.
    /// </summary>
    public static FightUIManager Instance { get; private set; }
    /// <summary>
    /// Builds the screen in a fixed order: it locates the panels, creates the replay or fight
    /// layout, fills the troop bar and records the pre-battle state, then initialises the HUD and
    /// starts the timed checks. FightScreen passes itself in, and later calls reach back to it
    /// through fightScreen.
    /// </summary>
    public void Init(FightScreen fScreen)
    {
        Instance = this;
        thisTransform = transform.Find("FightScreenUI");
        fightScreen = fScreen;

        UIManager.Instance.isShopOpening = false;
        // This path is resolved from the scene root. If the object is missing or inactive,
        // GameObject.Find returns null and this line throws.
        loadingSand = GameObject.Find("UIClouds/Camera/Anchor/Panel/LoadingSand").gameObject.GetComponent<LoadingSand>();

        parentPanel = thisTransform.Find("Camera/Anchor/Panel").gameObject;
        mainUI = thisTransform.Find("Camera/Anchor/Panel/MainUI").gameObject;
        mainCamera = thisTransform.Find("Camera").GetComponent<Camera>();
        dimBg = thisTransform.Find("Camera/Anchor/Panel/MainUI/Dim").gameObject;
        // The dim background starts hidden in every mode.
        NGUITools.SetActive(dimBg, false);

        // A replay gets the SetReplay layout and skips the troop bar and the pre-battle snapshot.
        // A live battle gets the SetFight layout below.
        if (FightScreen.isReplay)
        {
            InitForReplay();
        }
        else
        {
            // The SetFight prefab is loaded from Resources and created under MainUI, then given a
            // fixed name.
            setFight = NGUITools.AddChild(mainUI,
                    Resources.Load("Prefabs/Screens/FightScreen/SetFight") as GameObject).transform;
            setFight.name = "SetFight";
            fightScript = setFight.GetComponent<SetFightScript>();
            fightScript.Init(fightScreen.topRightRoot);
            // The four anchors position themselves relative to this screen's own UI camera.
            fightScript.topLeftAnchor.uiCamera = mainCamera;
            fightScript.topRightAnchor.uiCamera = mainCamera;
            fightScript.btnNextAnchor.uiCamera = mainCamera;
            fightScript.overalDamgeAnchor.uiCamera = mainCamera;

            // Stars are added in order, so DisplayStars can index this list with a star number
            // minus one.
            battleStarSprites.Add(fightScript.overallDamageStar1);
            battleStarSprites.Add(fightScript.overallDamageStar2);
            battleStarSprites.Add(fightScript.overallDamageStar3);

            // Opponent names are stored in chat-escaped form and unescaped for display.
            fightScript.opponentName.text = Utils.ChatUnescape(FightScreen.opponentName);
            fightScript.opponentClan.text = Utils.ChatUnescape(FightScreen.opponentClanName);
            // The large crescent stays hidden until ShowCresentAnimation shows it for the first
            // star.
            fightScript.cresentAnimation.gameObject.SetActive(false);

            DisplayUserInfo();
            
            // The Next button label shows UICampaign.matchCost, the same gold amount NextMatch
            // checks before searching.
            fightScript.nextButtonLabel.text = UICampaign.matchCost.ToString("N0");
            // The overall-damage block starts hidden and appears when HideNextButton is called
            // with its default argument.
            NGUITools.SetActive(fightScript.overalDamgeAnchor.gameObject, false);
            // Campaign is tested before war, so a battle flagged as both is set up as campaign.
            if (FightScreen.isCampaign)
            {
                InitForCampaign();
            }
            else if (FightScreen.isWar)
            {
                InitForWar();
            }
            else
            {
                InitForNormalBattle();
            }

            // The tables are marked to re-layout, because the mode-specific setup above toggled
            // rows in them.
            fightScript.topRightTable.repositionNow = true;
            fightScript.topLeftTable.repositionNow = true;
            // The lootable amounts are written at the end of this frame by SetLootableResource.
            StartCoroutine(SetLootableResource());

            // The stop button starts out routed to CheckWhenStopBattle. UpdateOverralDamage
            // re-routes it to ConfirmEndBattle once a star is earned.
            fightScript.stopButtonMsg.target = gameObject;
            fightScript.stopButtonMsg.functionName = "CheckWhenStopBattle";

            fightScript.stopMessageText.text = Localization.instance.Get("UIPopupConfirm_Title_EndBattle");
            // "Next" is wired up only for normal matchmaking: not for war, campaign, attacking
            // yourself, or a revenge match, where revengeMatchIndex is -1 or lower.
            // SetNextButtonReady repeats this same test.
            if (!FightScreen.isWar && !FightScreen.isCampaign && FightScreen.opponentId != AccountManager.userId && FightScreen.revengeMatchIndex <= -1)
            {
                fightScript.nextButton.target = gameObject;
                fightScript.nextButton.functionName = "NextMatch";
				// A UICampaign component is added to the stop button's object and initialised, but
				// only for matches where Next is wired.
				uiCampaign = fightScript.stopButtonMsg.gameObject.AddComponent<UICampaign>();
				uiCampaign.Init ();
            }

            if (!FightScreen.isReplay) //if normal login
            {
                // PrepareUnit fills UnitTrainingManager.fightUnits, which the loop below walks
                // slot by slot.
                UnitTrainingManager.PrepareUnit(); //read units and place it in fightUnits

                //temporary place to display troops
                int tempCount = 0;
                int unitType;
                // The array is indexed by unit type, not by slot, so it must be at least as long
                // as the largest unit type plus one. Heroes and the clan troop are recorded as 1.
                int[] tempRecord = new int[24];

                // Slots whose type is negative are skipped, so tempCount counts only the buttons
                // that are actually created.
                for (int i = 0; i < UnitTrainingManager.fightUnits.Length; i++)
                {
                    unitType = UnitTrainingManager.GetUnitTypeByIndex(i);
                    if (unitType >= 0)
                    {
                        // A SpawnUnit object is taken from MyPoolManager and placed in the troop
                        // grid.
                        unitPrefab = MyPoolManager.Spawn("SpawnUnit");
                        NGUITools.AddChildNoInstantiate(fightScript.unitGrid.gameObject, unitPrefab.gameObject);
                        // The name is the type's sort prefix plus "_" and the running button
                        // number starting at 1. SetSelectedUnit and UpdateTroopText both rely on
                        // this format.
                        unitPrefab.name = Utils.GetSortCharacters(SoldierReference.unitListOrder[unitType]) + "_" + (tempCount + 1);
                        unitPrefab.GetComponent<SpawnUnitScript>().Init(unitType);
                        // The "Empty" overlay belongs to the filler slots, so it is hidden on real
                        // troop buttons.
                        NGUITools.SetActive(unitPrefab.Find("Empty").gameObject, false);
                        unitDragCameras.Add(unitPrefab.GetComponent<UIDragCamera>());

                        unitSprite = unitPrefab.Find("Unit/UnitIcon").GetComponent<UISprite>();
                        clanSprite = unitPrefab.Find("Unit/ClanIcon").GetComponent<UISprite>();
                        numUnit = unitPrefab.Find("Unit/Label").GetComponent<UILabel>();

                        // There are three label cases. Normal troops show "x" and their count,
                        // heroes show no count and are recorded as 1, and the clan troop always
                        // shows "x1".
                        if (unitType != (int)SoldierReference.Types.CLAN_TROOP)
                        {
                            if (unitType != (int)SoldierReference.Types.KING && unitType != (int)SoldierReference.Types.QUEEN)
                            {
                                numUnit.text = "x" + UnitTrainingManager.GetNumUnitByIndex(i);
                                tempRecord[unitType] = UnitTrainingManager.GetNumUnitByIndex(i);
                            }
                            else
                            {
                                numUnit.text = string.Empty;
                                tempRecord[unitType] = 1;
                            }
                            clanSprite.gameObject.active = false;
                            unitSprite.gameObject.active = true;
                            unitSprite.spriteName = SoldierReference.unitSpriteNames[unitType];
                        }
                        else
                        {
                            tempRecord[unitType] = 1;
                            numUnit.text = "x1";

                            // A player in a clan gets the clan flag on the clan troop button.
                            // Otherwise a generic clan troop icon is used.
                            if (AccountManager.clanId != string.Empty)
                            {
                                clanSprite.gameObject.active = true;
                                unitSprite.gameObject.active = false;
                                clanSprite.spriteName = UIClanContent.GetFlagSpriteName(AccountManager.clanSymbol);
                            }
                            else
                            {
                                clanSprite.gameObject.active = false;
                                unitSprite.gameObject.active = true;
                                unitSprite.spriteName = "ClanTroopIcon";
                            }
                        }

                        // Each button sends "SetTroop" to the current FightScreen. The as-cast
                        // yields null on any other screen, and .gameObject would then throw.
                        btn = unitPrefab.gameObject.GetComponent<UIButtonMessage>();
                        btn.target = (Director.Instance.CurrentScreen as FightScreen).gameObject;
                        btn.functionName = "SetTroop";

                        child = unitPrefab.Find("Unit/Stars");

                        // Hero buttons show a level badge instead of stars, and the clan troop
                        // shows neither.
                        if (unitType == (int)SoldierReference.Types.KING || unitType == (int)SoldierReference.Types.QUEEN)
                        {
                            child.gameObject.SetActive(false);
                            unitPrefab.Find("Unit/HeroLevel").gameObject.SetActive(true);
                            unitPrefab.Find("Unit/HeroLevel/Label").GetComponent<UILabel>().text = UnitTrainingManager.GetUnitLevel(unitType).ToString();
                            // The hero skill is available only if the level table gives it a skill
                            // level above zero. Otherwise the flag starts false and the skill UI
                            // never appears.
                            if (unitType == (int)SoldierReference.Types.KING) kingSkillActive = (GetSkillLevel(unitType) > 0);
                            if (unitType == (int)SoldierReference.Types.QUEEN) queenSkillActive = (GetSkillLevel(unitType) > 0);
                        }
                        else if (unitType == (int)SoldierReference.Types.CLAN_TROOP)
                        {
                            child.gameObject.SetActive(false);
                            unitPrefab.Find("Unit/HeroLevel").gameObject.SetActive(false);
                        }
                        else
                        {
                            unitPrefab.Find("Unit/HeroLevel").gameObject.SetActive(false);
                            // Level stars appear only above level 1. Star1 to StarN are lit for
                            // level N, so level 3 with five star children lights Star1 to Star3
                            // and hides Star4 and Star5.
                            if (UnitTrainingManager.GetUnitLevel(unitType) > 1)
                            {
                                child.gameObject.SetActive(true);
                                for (int j = 1; j <= child.childCount; j++)
                                {
                                    if (j <= UnitTrainingManager.GetUnitLevel(unitType))
                                        child.Find("Star" + j).gameObject.SetActive(true);
                                    else
                                        child.Find("Star" + j).gameObject.SetActive(false);
                                }
                                // Repositioning packs the visible stars after some were hidden.
                                child.GetComponent<UITable>().Reposition();
                            }
                            else
                            {
                                child.gameObject.SetActive(false);
                            }
                        }

                        tempCount++;
                        // The grid is re-laid out after every real button, so the layout is
                        // current when the selection below reads its child list.
                        fightScript.unitGrid.Reposition();
                    }
                }

                // The first grid child is selected by default. This assumes at least one troop
                // type was added, because an empty army leaves no real child at index 0.
                SetSelectedUnit(fightScript.unitGrid.GetChildList()[0].gameObject, false);
                // FightScreen is told to use the first troop as well, keeping its selection in
                // step with the highlighted button.
                fightScreen.SetTroop(fightScript.unitGrid.GetChildList()[0].gameObject);

                // The bar is filled with empty slots up to 11. With 11 or fewer entries it is
                // centred at 90 px per cell. With more it is left-pivoted at 88 px per cell and
                // re-anchored one frame later.
                if (tempCount <= 11)
                {
                    // Fillers bring the bar to 11 entries. For example, 4 troop buttons get 7
                    // "Empty" slots.
                    for (int i = 0; i < 11 - tempCount; i++)
                    {
                        unitPrefab = MyPoolManager.Spawn("SpawnUnit");
                        NGUITools.AddChildNoInstantiate(fightScript.unitGrid.gameObject, unitPrefab.gameObject);
                        unitPrefab.name = "Empty";
                        // Type -1 marks a filler, which GetUnitUIByType skips.
                        unitPrefab.GetComponent<SpawnUnitScript>().Init(-1);
                        NGUITools.SetActive(unitPrefab.Find("Unit").gameObject, false);
                        NGUITools.SetActive(unitPrefab.Find("Empty").gameObject, true);
                    }
                    fightScript.unitGrid.pivot = UIWidget.Pivot.Center;
                    fightScript.unitGrid.cellWidth = 90;
                    // Reset is called after changing pivot and cell width so the grid lays out
                    // again with the new values.
                    fightScript.unitGrid.Reset();
                }
                else
                {
                    fightScript.unitGrid.pivot = UIWidget.Pivot.Left;
                    fightScript.unitGrid.cellWidth = 88;
                    fightScript.unitGrid.Reset();

                    // With more than 11 buttons, the grid's anchor is re-initialised one frame
                    // later by UpdateUnitListPosition.
                    StartCoroutine(UpdateUnitListPosition());
                }

                // The HUD and the deployable troop counts are captured now, before anything is
                // spent. They are sent later as hudBeforeBattle and unitBeforebattle.
                hudBeforeBattle = HUDUser.Instance.Save();
                // tempRecord is indexed by unit type, so unitBeforebattle uses the same layout as
                // the "units" array in saved records.
                unitBeforebattle = new JSONArray(tempRecord);
            }
            else
            {
                NGUITools.SetActive(fightScript.unitGrid.transform.parent.gameObject, false);
            }
            // Next is hidden without showing the overall damage. SetNextButtonReady may bring Next
            // back after two seconds.
            HideNextButton(false);
        }

        // This runs in both replay and live modes, after the branch-specific setup.
        HUDUser.Instance.Init(); //initialize hud user game resources infos

        // Next stays locked by isLoading for two seconds. This keeps NextMatch from firing while
        // the screen is still settling.
        Invoke("SetNextButtonReady", 2.0f);
        // The online-time check runs only in replay and only once, because of the IsInvoking
        // guard. It repeats every 5 seconds.
        if (GameConstants.ENABLE_AUTOTAP_CHECK && FightScreen.isReplay && !this.IsInvoking("AutoTapCheckOnlineTime") && !Global.isCheat)
        {
            UIManager.CONTINUE_AUTO_TAP_CHECK = true;
            // The first check comes 5 seconds after Init, then one every 5 seconds.
            InvokeRepeating("AutoTapCheckOnlineTime", 5, 5);
        }
    }

    /// <summary>
    /// Normal matchmaking setup: opponent level, visible battle timer, dark water loot from the
    /// FightScreen instance, and the win and lose trophy amounts.
    /// </summary>
    private void InitForNormalBattle()
    {
        // The level label is filled only here. War and campaign clear it.
        fightScript.levelLabel.text = FightScreen.opponentLevel.ToString();
        NGUITools.SetActive(fightScript.timeText.gameObject, true); //Normal Battle

        if (FightUIManager.hasDarkWater)
        {
            fightScript.lootableDarkWater.text = fightScreen.lootableDarkWater.ToString("N0");
            NGUITools.SetActive(fightScript.lootableDarkWaterPanel, true);
        }
        else
        {
            NGUITools.SetActive(fightScript.lootableDarkWaterPanel, false);
        }

        // The trophy rows are shown through their parent objects, and the amounts come from
        // fightScreen.winTrophy and lostTrophy.
        fightScript.winTrophy.transform.parent.gameObject.SetActive(true); //Normal Battle
        fightScript.loseTrophy.transform.parent.gameObject.SetActive(true); //Normal Battle
        fightScript.winTrophy.text = fightScreen.winTrophy.ToString();
        fightScript.loseTrophy.text = fightScreen.lostTrophy.ToString();
    }

    /// <summary>
    /// War setup hides the level and trophy rows. Dark water loot is read from the static
    /// FightScreen.campLootableDarkWater, not from the fightScreen instance.
    /// </summary>
    private void InitForWar()
    {
        fightScript.levelLabel.text = string.Empty;
        NGUITools.SetActive(fightScript.winTrophy.gameObject, false);
        NGUITools.SetActive(fightScript.loseTrophy.gameObject, false);

        if (FightUIManager.hasDarkWater)
        {
            fightScript.lootableDarkWater.text = FightScreen.campLootableDarkWater.ToString("N0");
            NGUITools.SetActive(fightScript.lootableDarkWaterPanel, true);
        }
        else
        {
            NGUITools.SetActive(fightScript.lootableDarkWaterPanel, false);
        }

        fightScript.winTrophy.transform.parent.gameObject.SetActive(false);
        fightScript.loseTrophy.transform.parent.gameObject.SetActive(false);
    }

    /// <summary>
    /// Campaign setup marks the Director to check for reload, hides the level, trophies, prepare
    /// text and battle timer, and shows dark water only when its amount is above zero, whatever
    /// hasDarkWater says.
    /// </summary>
    private void InitForCampaign()
    {
        Director.Instance.shouldCheckForReload = true;
        fightScript.levelLabel.text = string.Empty;
        NGUITools.SetActive(fightScript.winTrophy.gameObject, false);
        NGUITools.SetActive(fightScript.loseTrophy.gameObject, false);

        if (FightScreen.campLootableDarkWater > 0)
        {
            fightScript.lootableDarkWater.text = FightScreen.campLootableDarkWater.ToString();
            NGUITools.SetActive(fightScript.lootableDarkWaterPanel, true);
        }
        else
        {
            NGUITools.SetActive(fightScript.lootableDarkWaterPanel, false);
        }

        // HidePrepareText only hides the prepare label. UpdatePrepareTime still writes to
        // timeText, which is hidden on the next line.
        HidePrepareText();
        NGUITools.SetActive(fightScript.timeText.gameObject, false);
        fightScript.winTrophy.transform.parent.gameObject.SetActive(false);
        fightScript.loseTrophy.transform.parent.gameObject.SetActive(false);
    }

    /// <summary>
    /// Replay setup takes a SetReplay object from the pool, wires the speed and return buttons,
    /// fills both players' names and clans from the replay record, and opens the clan chat panel.
    /// </summary>
    private void InitForReplay()
    {
        // The top-right resource area is hidden, because a replay shows no live resource HUD.
        fightScreen.topRightRoot.gameObject.SetActive(false);

        setReplay = MyPoolManager.Spawn("SetReplay");
        NGUITools.AddChildNoInstantiate(mainUI, setReplay.gameObject);
        // fightScript now points at the SetReplay component, so later updates write into the
        // replay layout.
        fightScript = setReplay.GetComponent<SetFightScript>();

        battleStarSprites.Add(fightScript.overallDamageStar1);
        battleStarSprites.Add(fightScript.overallDamageStar2);
        battleStarSprites.Add(fightScript.overallDamageStar3);

        // Speed and return-home buttons call ChangeSpeed and EventReturnHome on this object by
        // name.
        fightScript.btnPlaySpeed.target = gameObject;
        fightScript.btnPlaySpeed.functionName = "ChangeSpeed";
        fightScript.btnReturnHome.target = gameObject;
        fightScript.btnReturnHome.functionName = "EventReturnHome";

        // datas is kept in a field because DisplayBattleResult reads the same record again when
        // the replay ends.
        datas = FightScreen.playerReplayData;

        fightScript.player1.text = Utils.ChatUnescape(datas.GetString("username"));
        fightScript.player2.text = Utils.ChatUnescape(datas.GetString("opponentName"));

        // An empty clan name hides both the clan label and the flag, so a player without a clan
        // shows neither.
        if (datas.GetString("userClanName") != string.Empty)
        {
            fightScript.clan1.text = Utils.ChatUnescape(datas.GetString("userClanName"));
            fightScript.clanIcon1.spriteName = UIClanContent.GetFlagSpriteName(datas.GetInt("userClanSymbol"));
        }
        else
        {
            NGUITools.SetActive(fightScript.clan1.gameObject, false);
            NGUITools.SetActive(fightScript.clanIcon1.gameObject, false);
        }

        if (datas.GetString("opponentClanName") != string.Empty)
        {
            fightScript.clan2.text = Utils.ChatUnescape(datas.GetString("opponentClanName"));
            fightScript.clanIcon2.spriteName = UIClanContent.GetFlagSpriteName(datas.GetInt("opponentClanSymbol"));
        }
        else
        {
            NGUITools.SetActive(fightScript.clan2.gameObject, false);
            NGUITools.SetActive(fightScript.clanIcon2.gameObject, false);
        }

        // The chat panel is enabled and initialised only in replay mode.
        thisTransform.Find("Camera/Anchor/PanelChat").gameObject.SetActive(true);
        uiClanChat = thisTransform.Find("Camera/Anchor/PanelChat/LeftCenter").GetComponent<UIClanChat>();
        uiClanChat.Init();
    }

    /// <summary>
    /// Repeating check, started only for replays, that shows the PLAY_LONG_TIME popup once the
    /// player has been online long enough. It does nothing while an opponent is loading or an inbox
    /// request is being sent.
    /// </summary>
    private void AutoTapCheckOnlineTime()
    {
        if (UIManager.CONTINUE_AUTO_TAP_CHECK && !Global.loadingOpponent && (UIInbox.Instance == null || !UIInbox.Instance.isSendingRequest))
        {
            // The number of successful taps picks the threshold entry, clamped to the last entry.
            // For example, with 3 thresholds and 7 successes, index 2 is used.
            minuteOnlineIndex = AccountManager.AUTOTAP_CLICK_PEARL_SUCCESS_NUMB;
            if (minuteOnlineIndex > GameConstants.AUTOTAP_CHECK_MINUTES_ONLINE.Length - 1)
            {
                minuteOnlineIndex = GameConstants.AUTOTAP_CHECK_MINUTES_ONLINE.Length - 1;
            }

            // The elapsed server time since checkOnlinePointTime is compared in seconds. A
            // threshold of 30 minutes, for example, needs at least 1800 seconds.
            if (SFSConnector.GetCurrentServerTime().Subtract(AccountManager.checkOnlinePointTime.Value).TotalSeconds >= GameConstants.GetAutoTapCheckMinuteOnline(minuteOnlineIndex) * 60)
            {
                // The popup is requested only on these screens and only once the screen has
                // finished loading.
                if (Global.isOnGameScreen || Global.isViewingOther || FightScreen.isReplay)
                {
                    if(Global.isScreenLoaded)
                        UIPopup.Instance.SetContent(UIPopup.PopupType.PLAY_LONG_TIME);
                }
            }
        }
    }

    /// <summary>
    /// Waits one frame so the grid has laid out the over-long troop bar before its anchor is
    /// re-initialised.
    /// </summary>
    private IEnumerator UpdateUnitListPosition()
    {
        yield return null;
        fightScript.unitGrid.GetComponent<UIAnchor>().Init();
    }

    public void SetUnitListCamera(bool onTop)
    {
    }

    /// <summary>
    /// Invoked two seconds after Init. It clears isLoading so NextMatch can run, then shows Next
    /// under the same match conditions as in Init, as long as the button exists and the fight has
    /// not started.
    /// </summary>
    private void SetNextButtonReady()
    {
        isLoading = false;

        if (!FightScreen.isWar && !FightScreen.isCampaign && FightScreen.opponentId != AccountManager.userId && FightScreen.revengeMatchIndex <= -1
            && fightScript.nextButton != null && !FightScreen.isStartFight)
        {
            fightScript.nextButton.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// This guard merges several requests made in the same frame into one label refresh at the end
    /// of the frame.
    /// </summary>
    bool isAlreadyCalculatedSetLootableTextThisFrame = false;
    /// <summary>
    /// Coroutine that must be started with StartCoroutine. It writes the lootable amounts from
    /// fightScreen, and a call made while another call is waiting for the end of the frame exits at
    /// once.
    /// </summary>
    public IEnumerator SetLootableResource()
    {
        if (isAlreadyCalculatedSetLootableTextThisFrame)
            yield break;
        isAlreadyCalculatedSetLootableTextThisFrame = true;
        // Waiting for the end of the frame means any loot values changed later in the same frame
        // are shown.
        yield return new WaitForEndOfFrame();
        fightScript.lootableGold.text = fightScreen.lootableGold.ToString("N0");
        fightScript.lootableWater.text = fightScreen.lootableWater.ToString("N0");
        if (FightUIManager.hasDarkWater)
        {
            fightScript.lootableDarkWater.text = fightScreen.lootableDarkWater.ToString("N0");
        }
        // The guard is cleared after writing, so a request in a later frame refreshes the labels
        // again.
        isAlreadyCalculatedSetLootableTextThisFrame = false;
    }

    /// <summary>
    /// Always hides Next. With the default argument it also shows the overall-damage block, while
    /// Init passes false to keep that block hidden.
    /// </summary>
    public void HideNextButton(bool showOveralDamage = true)
    {
        NGUITools.SetActive(fightScript.nextButton.gameObject, false);
        if(showOveralDamage)
            NGUITools.SetActive(fightScript.overalDamgeAnchor.gameObject, true);
    }

    /// <summary>
    /// Starts LoadingTransition's FadeIn.
    /// </summary>
    public void HideClouds()
    {
        LoadingTransition.Instance.FadeIn();
    }

    /// <summary>
    /// Returns 0 when capacity is 0 instead of dividing by zero. Callers clamp the result to 1
    /// because stored amounts can exceed capacity.
    /// </summary>
    private float CalculatePercentage(int curValue, int maxValue)
    {
        // Example: 600 of 1,000 gives 0.6, and 1,500 of 1,000 gives 1.5, which the slider code
        // clamps to 1.
        if (maxValue == 0)
            return 0;

        return (float)curValue / (float)maxValue;
    }

    /// <summary>
    /// Fills the top-right HUD with the player's gold, water, gems and, when userHasDarkWater is
    /// set, dark water, each with its capacity label and a fill slider from 0 to 1.
    /// </summary>
    public void DisplayUserInfo()
    {
        if (FightUIManager.userHasDarkWater)
        {
            NGUITools.SetActive(fightScript.darkWaterPrefab, true);
            fightScript.darkLiquidLabel.text = HUDUser.Instance.GetDarkWater().ToString("N0");
            fightScript.darkWaterSlider.sliderValue = Mathf.Min(1.0f, CalculatePercentage(HUDUser.Instance.GetDarkWater(), HUDUser.Instance.GetMaxDarkWaterCapacity()));

            // The capacity is registered as a UI variable before the label is given its
            // localization key. Gold and water below follow the same order.
            UIVariables.AddVar("maxDarkEli", (HUDUser.Instance.GetMaxDarkWaterCapacity().ToString("N0")));
            fightScript.maxDarkWaterLabel.ProcessString("MainScreen_MaxDarkEli");

            // The table is repositioned in both branches, because showing or hiding the dark water
            // row changes the layout.
            fightScript.topRightTable.Reposition();
        }
        else
        {
            NGUITools.SetActive(fightScript.darkWaterPrefab, false);
			fightScript.topRightTable.Reposition();
        }

        fightScript.goldLabel.text = HUDUser.Instance.GetGold().ToString("N0");
        fightScript.liquidLabel.text = HUDUser.Instance.GetWater().ToString("N0");
        fightScript.gemLabel.text = HUDUser.Instance.GetGem().ToString("N0");

        UIVariables.AddVar("maxGold", (HUDUser.Instance.GetMaxGoldCapacity().ToString("N0")));
        fightScript.maxGoldLabel.ProcessString("MainScreen_MaxGold");

        UIVariables.AddVar("maxEli", (HUDUser.Instance.GetMaxWaterCapacity().ToString("N0")));
        fightScript.maxWaterLabel.ProcessString("MainScreen_MaxEli");
        

        // Sliders use stored amount divided by capacity, clamped to 1. Zero capacity gives an
        // empty slider.
        fightScript.goldSlider.sliderValue = Mathf.Min(1.0f, CalculatePercentage(HUDUser.Instance.GetGold(), HUDUser.Instance.GetMaxGoldCapacity()));
        fightScript.waterSlider.sliderValue = Mathf.Min(1.0f, CalculatePercentage(HUDUser.Instance.GetWater(), HUDUser.Instance.GetMaxWaterCapacity()));
    }

    private void StopBattleMusic()
    {
        AudioManager.Instance.StopAllMusic();
    }

    /// <summary>
    /// Ends the battle on screen. A replay gets a summary popup built from datas. A live battle
    /// gets a result popup, achievements, chapter flags, a deployed-troop table, crescents and
    /// bonuses, and then a delayed save unless isQuitGame is set.
    /// </summary>
    public void DisplayBattleResult(bool isWin, bool isQuitGame = false)
    {
        Director.Instance.shouldCheckForReload = true;
        if (FightScreen.isReplay)
        {
            // Open human-confirm and play-long-time popups survive. Every other popup is closed
            // before the summary appears.
            if(!UIPopup.Instance.IsPopupOpen(UIPopup.PopupType.HUMAN_CONFIRM) && 
                    !UIPopup.Instance.IsPopupOpen(UIPopup.PopupType.PLAY_LONG_TIME))
                UIPopup.Instance.CloseAll();
            // The HUD, the fight UI, the top-right area and the SetReplay layout are all hidden,
            // so only the summary popup remains.
            HUDRoot.Instance.HideAll();
            mainUI.SetActive(false);
            fightScreen.topRightRoot.gameObject.SetActive(false);
            setReplay.gameObject.SetActive(false);

            uiGameReplay = MyPoolManager.Spawn("PopupReplay").gameObject;
            NGUITools.AddChildNoInstantiate(parentPanel, uiGameReplay);
            PopupReplayScript tempReplayScript = uiGameReplay.GetComponent<PopupReplayScript>();

            // Play Again calls EventPlayAgain and Return calls BackToMain by name on this object.
            tempReplayScript.btnPlayAgain.target = gameObject;
            tempReplayScript.btnPlayAgain.functionName = "EventPlayAgain";
            tempReplayScript.btnReturn.target = gameObject;
            tempReplayScript.btnReturn.functionName = "BackToMain";

            tempReplayScript.attackerPlayerName.text = Utils.ChatUnescape(datas.GetString("username"));
            if (datas.GetString("userClanName") != string.Empty)
            {
                tempReplayScript.attackerClanName.text = Utils.ChatUnescape(datas.GetString("userClanName"));
                NGUITools.SetActive(tempReplayScript.attackerClanIcon.gameObject, true);
                tempReplayScript.attackerClanIcon.spriteName = UIClanContent.GetFlagSpriteName(datas.GetInt("userClanSymbol"));
            }
            else
            {
                tempReplayScript.attackerClanName.text = string.Empty;
                NGUITools.SetActive(tempReplayScript.attackerClanIcon.gameObject, false);
            }

            // Attacker rows show what was looted ("gold", "water", "darkWater"), while defender
            // rows show what was available ("lootableGold" and so on), matching the keys
            // GetBattleData writes.
            tempReplayScript.attackerLootGold.text = datas.GetInt("gold").ToString("N0");
            tempReplayScript.attackerLootWater.text = datas.GetInt("water").ToString("N0");

            if(!hasDarkWater)
            {
                tempReplayScript.attackerOilTransform.gameObject.SetActive(false);
            }
            else
            {
                tempReplayScript.attackerOilTransform.gameObject.SetActive(true);
                tempReplayScript.attackerLootOil.text = datas.GetInt("darkWater").ToString("N0");
            }
            tempReplayScript.attackerTable.repositionNow = true;
            // Positive trophy changes get a "+" sign. Zero shows "0", and negative values keep
            // their own minus sign.
            if (datas.GetInt("gainedTrophy") > 0)
            {
                tempReplayScript.attackerLootAchiev.text = "+" + datas.GetInt("gainedTrophy");
            }
            else
            {
                tempReplayScript.attackerLootAchiev.text = "" + datas.GetInt("gainedTrophy");
            }

            tempReplayScript.defenderPlayerName.text = Utils.ChatUnescape(datas.GetString("opponentName"));
            if (datas.GetString("opponentClanName") != string.Empty)
            {
                tempReplayScript.defenderClanName.text = Utils.ChatUnescape(datas.GetString("opponentClanName"));
                NGUITools.SetActive(tempReplayScript.defenderClanIcon.gameObject, true);
                tempReplayScript.defenderClanIcon.spriteName = UIClanContent.GetFlagSpriteName(datas.GetInt("opponentClanSymbol"));
            }
            else
            {
                tempReplayScript.defenderClanName.text = string.Empty;
                NGUITools.SetActive(tempReplayScript.defenderClanIcon.gameObject, false);
            }

            tempReplayScript.defenderLootGold.text = datas.GetInt("lootableGold").ToString("N0");
            tempReplayScript.defenderLootWater.text = datas.GetInt("lootableWater").ToString("N0");

            if (!hasDarkWater)
            {
                tempReplayScript.defenderOilTransform.gameObject.SetActive(false);
            }
            else
            {
                tempReplayScript.defenderOilTransform.gameObject.SetActive(true);
                tempReplayScript.defenderLootOil.text = datas.GetInt("lootableDarkWater").ToString("N0");
            }
            tempReplayScript.defenderTable.repositionNow = true;
            if (datas.GetInt("lootTrophy") > 0)
            {
                tempReplayScript.defenderLootAchiev.text = "+" + datas.GetInt("lootTrophy");
            }
            else
            {
                tempReplayScript.defenderLootAchiev.text = "" + datas.GetInt("lootTrophy");
            }

            // percentDamage is shown as a whole number followed by "%".
            tempReplayScript.percentLabel.text = datas.GetInt("percentDamage") + "%";

            // numStars lights that many of the three stars. For example, 2 shows stars 0 and 1 and
            // hides star 2.
            for (int i = 0; i < 3; i++)
            {
                if (i < datas.GetInt("numStars"))
                {
                    NGUITools.SetActive(tempReplayScript.stars[i], true);
                }
                else
                {
                    NGUITools.SetActive(tempReplayScript.stars[i], false);
                }
            }

            //temporary place to display troops
            Transform newUnit;
            int tempUnitCap = 0;
            tempReplayScript.unitsTable.gameObject.SetActive(true);
            // A record without a "units" array gets no troop cells, only the 12 fillers below.
            if (datas.GetIntArray("units") != null)
            {
                int[] units = datas.GetIntArray("units");
                int[] levels = datas.GetIntArray("unitLevel");
                for (int i = 0; i < units.Length; i++)
                {
                    // The saved arrays are indexed by unit type, so i is the unit type here and
                    // types with a zero count are skipped.
                    if (units[i] > 0)
                    {
                        tempUnitCap++;
                        newUnit = MyPoolManager.Spawn("SpawnUnit");
                        NGUITools.SetActive(newUnit.Find("Unit").gameObject, true);
                        NGUITools.SetActive(newUnit.Find("Empty").gameObject, false);
                        NGUITools.AddChildNoInstantiate(tempReplayScript.unitsTable.gameObject, newUnit.gameObject);
                        // Replay cells are named by sort prefix only, with no slot suffix.
                        newUnit.name = Utils.GetSortCharacters(SoldierReference.unitListOrder[i]);
                        newUnit = newUnit.Find("Unit");
                        if (i == (int)SoldierReference.Types.CLAN_TROOP)
                        {
                            // The clan troop icon depends on whether the replay record has a clan
                            // id, not on the current player's clan.
                            if (string.IsNullOrEmpty(datas.GetString("userClanId")))
                            {
                                newUnit.Find("UnitIcon").gameObject.active = true;
                                newUnit.Find("ClanIcon").gameObject.active = false;
                                newUnit.Find("UnitIcon").gameObject.GetComponent<UISprite>().spriteName = "ClanTroopIcon";
                            }
                            else
                            {
                                newUnit.Find("UnitIcon").gameObject.active = false;
                                newUnit.Find("ClanIcon").gameObject.active = true;
                                newUnit.Find("ClanIcon").gameObject.GetComponent<UISprite>().spriteName = UIClanContent.GetFlagSpriteName(datas.GetInt("userClanSymbol"));
                            }
                        }
                        else
                        {
                            newUnit.Find("UnitIcon").gameObject.active = true;
                            newUnit.Find("ClanIcon").gameObject.active = false;
                            newUnit.Find("UnitIcon").gameObject.GetComponent<UISprite>().spriteName = SoldierReference.unitSpriteNames[i];
                        }
                        if (i == (int)SoldierReference.Types.KING || i == (int)SoldierReference.Types.QUEEN)
                        {
                            // Indexing levels by unit type assumes the saved unitLevel array
                            // covers every unit type.
                            newUnit.Find("HeroLevel/Label").GetComponent<UILabel>().text = "" + levels[i];
                            NGUITools.SetActive(newUnit.Find("Stars").gameObject, false);
                            NGUITools.SetActive(newUnit.Find("Label").gameObject, false);
                        }
                        else if (i == (int)SoldierReference.Types.CLAN_TROOP)
                        {
                            NGUITools.SetActive(newUnit.Find("Label").gameObject, true);
                            newUnit.Find("Label").gameObject.GetComponent<UILabel>().text = "x1";
                            NGUITools.SetActive(newUnit.Find("Stars").gameObject, false);
                            NGUITools.SetActive(newUnit.Find("HeroLevel").gameObject, false);
                        }
                        else
                        {
                            NGUITools.SetActive(newUnit.Find("Label").gameObject, true);
                            newUnit.Find("Label").gameObject.GetComponent<UILabel>().text = "x" + units[i];
                            NGUITools.SetActive(newUnit.Find("HeroLevel").gameObject, false);
                            // Stars are indexed from 0 here, while the live troop bar finds
                            // Star1..StarN by name. Both light as many stars as the level.
                            for (int j = 0; j < newUnit.Find("Stars").childCount; j++)
                            {
                                // Stars show only for levels above 1. Level 3, for example, lights
                                // stars 0 to 2, and level 1 lights none.
                                if (levels[i] > 1 && j < levels[i])
                                {
                                    NGUITools.SetActive(newUnit.Find("Stars").GetChild(j).gameObject, true);
                                }
                                else
                                {
                                    NGUITools.SetActive(newUnit.Find("Stars").GetChild(j).gameObject, false);
                                }
                            }
                            newUnit.Find("Stars").GetComponent<UITable>().Reposition();
                        }
                    }
                }
            }
            // The replay troop table is always filled to 12 slots in total: from tempUnitCap up to
            // 11 inclusive.
            for (int i = tempUnitCap; i <= 11; i++)
            {
                // Fillers show the Empty overlay and hide the unit content. Example: 5 troop types
                // give 7 fillers, and 12 or more give none.
                newUnit = MyPoolManager.Spawn("SpawnUnit");
                NGUITools.SetActive(newUnit.Find("Unit").gameObject, false);
                NGUITools.SetActive(newUnit.Find("Empty").gameObject, true);
                NGUITools.AddChildNoInstantiate(tempReplayScript.unitsTable.gameObject, newUnit.gameObject);
            }
            // Reset lays the table out once after all troop and filler cells have been added.
            tempReplayScript.unitsTable.Reset();
        }
        else
        {
            //display the resuls
            uiGameResult = MyPoolManager.Spawn("PopupResult").gameObject;
            NGUITools.AddChildNoInstantiate(parentPanel, uiGameResult);
			popupResultScript = uiGameResult.GetComponent<PopupResultScript>();
            popupResultScript.btnReturn.target = gameObject;
            popupResultScript.btnReturn.functionName = "BackToMain";

            if (isWin)
            {
                // Achievement 12 counts normal wins only.
                if (!FightScreen.isCampaign && !FightScreen.isWar)
                    UIAchievements.UpdateAchievement(12, 1);

                // The war star achievement counts only stars beyond the defender's best previous
                // attack. For example, 3 stars against a best of 1 adds 2, and nothing is added
                // when the new result is not higher.
                if (!FightScreen.isCampaign && FightScreen.isWar)
                {
                    // With no TribeWarManager present, the war star achievement is given the full
                    // star count, because there is no previous best to compare with.
                    if (TribeWarManager.Instance != null)
                    {
                        ISFSObject defenderAttack = TribeWarManager.Instance.GetDefenderBestAttack(FightScreen.opponentId);
                        if (defenderAttack == null)
                        {
                            UIAchievements.UpdateAchievement(20, fightScreen.numStars);
                        }
                        else if (fightScreen.numStars - defenderAttack.GetInt("bestStar") > 0)
                        {
                            UIAchievements.UpdateAchievement(20, fightScreen.numStars - defenderAttack.GetInt("bestStar"));
                        }
                    }
                    else
                    {
                        //for achieve
                        UIAchievements.UpdateAchievement(20, fightScreen.numStars);
                    }
                }

                // Language code 1 selects the Arabic banner sprites.
                if (Localization.GetLanguageCode() == 1)
                    popupResultScript.battleResultLabel.spriteName = "BattleEnd_YouWin_Arabic";
                else
                    popupResultScript.battleResultLabel.spriteName = "BattleEnd_YouWin";

                // Win and loss each start their own music track here.
                AudioManager.Instance.PlayMusic("win_battle");

            }
            else
            {
                if (Localization.GetLanguageCode() == 1)
                    popupResultScript.battleResultLabel.spriteName = "BattleEnd_YouLose_Arabic";
                else
                    popupResultScript.battleResultLabel.spriteName = "BattleEnd_YouLose";

                AudioManager.Instance.PlayMusic("loose_battle");
            }

            // Campaign type 11 records the fort outcome only until the fort has been won, and type
            // 20 does the same for revenge. Every other battle marks both as lost and not
            // attacked.
            if (FightScreen.isCampaign)
            {
                if (!ChapterManager.IsColonialFortWin && FightScreen.campType == 11) 
                {
                    ChapterManager.IsAttackColonialFort = true;
                    ChapterManager.IsAttackRevenge = false;
                    ChapterManager.IsColonialFortWin = isWin;
                    ChapterManager.IsColonialFortCompleted = isWin;
                    ChapterManager.IsColonialFortLose = !isWin;
                }
                else if(!ChapterManager.IsRevengeWin && FightScreen.campType == 20) //revenge attack
                {
                    ChapterManager.IsAttackColonialFort = false;
                    ChapterManager.IsAttackRevenge = true;
                    ChapterManager.IsRevengeWin = isWin;
                    ChapterManager.IsRevengeCompleted = isWin;
                    ChapterManager.IsRevengeLose = !isWin;
                }
                else
                {
                    ChapterManager.IsAttackColonialFort = false;
                    ChapterManager.IsColonialFortLose = true;
                    ChapterManager.IsAttackRevenge = false;
                    ChapterManager.IsRevengeLose = true;
                }
            }
            else
            {
                ChapterManager.IsAttackColonialFort = false;
                ChapterManager.IsColonialFortLose = true;
                ChapterManager.IsAttackRevenge = false;
                ChapterManager.IsRevengeLose = true;
            }
            //stop right away
            AudioManager.Instance.FadeOutBattleMusic(0.1f);

            // Dark water loot is shown and, outside war, added to achievement 16. When
            // hasDarkWater is off, the panel is hidden.
            if (FightUIManager.hasDarkWater)
            {
                NGUITools.SetActive(popupResultScript.resultDarkWaterPanel, true);
                popupResultScript.resultDarkWaterLabel.text = fightScreen.lootedDarkWater.ToString("N0");

                //achievements
                if (!FightScreen.isWar)
                {
                    UIAchievements.UpdateAchievement(16, fightScreen.lootedDarkWater);
                }
            }
            else
            {
                NGUITools.SetActive(popupResultScript.resultDarkWaterPanel, false);
            }

            popupResultScript.resultGoldLabel.text = fightScreen.lootedGold.ToString("N0");
            popupResultScript.resultWaterLabel.text = fightScreen.lootedWater.ToString("N0");

            if (!FightScreen.isCampaign && !FightScreen.isWar)
            {
                // Trophies are zeroed when no troop was deployed, so an attack with no deployments
                // cannot change trophies.
                gainedTrophy = fightScreen.CalculateTrophy(isWin);

                // GetUsedUnitNum sums every deployed troop, heroes and clan troop included.
                if (GetUsedUnitNum() <= 0)
                {
                    gainedTrophy = 0;
                }

                // The HUD trophy count is updated at once. The gainedTrophy field is what
                // SaveFightDataToServer sends later.
                HUDUser.Instance.UpdateTrophy(gainedTrophy);
                popupResultScript.resultTrophyLabel.text = gainedTrophy.ToString();
            }
            else
            {
                // Campaign and war results hide the trophy row entirely.
                NGUITools.SetActive(popupResultScript.resultTrophyPanel, false);
            }
            popupResultScript.resultRewardTable.Reposition();

            // Gold and water loot achievements 5 and 6 count outside war, campaign included.
            if (!FightScreen.isWar)
            {
                UIAchievements.UpdateAchievement(5, fightScreen.lootedGold);
                UIAchievements.UpdateAchievement(6, fightScreen.lootedWater);
            }

            // GetSoldiersCount is indexed by troop slot, and each slot is mapped to its unit type.
            // For example, if slot 0 holds type 5 and 10 were deployed, tempRecord[5] becomes 10.
            // SaveFightOnGamePause and GetBattleData repeat this conversion.
            int[] unitCount = (Director.Instance.CurrentScreen as FightScreen).SoldierManager.GetSoldiersCount();
            int[] tempRecord = new int[24];
            for (int i = 0; i < unitCount.Length; i++)
            {
                if (unitCount[i] > 0)
                {
                    int key = UnitTrainingManager.GetUnitTypeByIndex(i);
                    tempRecord[key] = unitCount[i];

                    // Result cells are named with the type's sort prefix, so the table orders them
                    // by unit list order. The fillers' "99_" prefix puts them after.
                    unitPrefab = MyPoolManager.Spawn("SpawnUnitResult");
                    unitPrefab = NGUITools.AddChildNoInstantiate(popupResultScript.resultScreenTable.gameObject, unitPrefab.gameObject).transform;
                    unitPrefab.name = Utils.GetSortCharacters(SoldierReference.unitListOrder[key]) + "_Unit";
                    NGUITools.SetActive(unitPrefab.Find("Empty").gameObject, false);

                    unitSprite = unitPrefab.Find("Unit/UnitIcon").GetComponent<UISprite>();
                    clanSprite = unitPrefab.Find("Unit/ClanIcon").GetComponent<UISprite>();
                    numUnit = unitPrefab.Find("Unit/Label").GetComponent<UILabel>();

                    // As in the troop bar, the clan troop shows "x1" and a clan flag when the
                    // player has a clan, heroes show no count, and other troops show the deployed
                    // number.
                    if (key == (int)SoldierReference.Types.CLAN_TROOP)
                    {
                        numUnit.text = "x1";
                        if (AccountManager.clanId != string.Empty)
                        {
                            unitSprite.gameObject.SetActive(false);
                            clanSprite.gameObject.SetActive(true);
                            clanSprite.spriteName = UIClanContent.GetFlagSpriteName(AccountManager.clanSymbol);
                        }
                        else
                        {
                            unitSprite.gameObject.SetActive(true);
                            clanSprite.gameObject.SetActive(false);
                            unitSprite.spriteName = "ClanTroopIcon";
                        }
                    }
                    else
                    {
                        if (key != (int)SoldierReference.Types.KING && key != (int)SoldierReference.Types.QUEEN)
                        {
                            numUnit.text = "x" + unitCount[i];
                        }
                        else
                        {
                            numUnit.text = string.Empty;
                        }
                        unitSprite.gameObject.SetActive(true);
                        clanSprite.gameObject.SetActive(false);
                        unitSprite.spriteName = SoldierReference.unitSpriteNames[key];
                    }



                    // Hero cells show the hero level badge. Other cells show level stars only
                    // above level 1, and never for the clan troop.
                    if (key == (int)SoldierReference.Types.KING || key == (int)SoldierReference.Types.QUEEN)
                    {
                        unitPrefab.Find("Unit/Stars").gameObject.SetActive(false);
                        unitPrefab.Find("Unit/HeroLevel").gameObject.SetActive(true);
                        unitPrefab.Find("Unit/HeroLevel/Label").GetComponent<UILabel>().text = UnitTrainingManager.GetUnitLevel(key).ToString();
                    }
                    else
                    {
                        unitPrefab.Find("Unit/HeroLevel").gameObject.SetActive(false);
                        if (UnitTrainingManager.GetUnitLevel(key) > 1 && key != (int)SoldierReference.Types.CLAN_TROOP)
                        {
                            Transform ss = unitPrefab.Find("Unit/Stars");
                            ss.gameObject.SetActive(true);
                            for (int j = 1; j <= ss.childCount; j++)
                            {
                                if (j <= UnitTrainingManager.GetUnitLevel(key))
                                    unitPrefab.Find("Unit/Stars/Star" + j).gameObject.SetActive(true);
                                else
                                    unitPrefab.Find("Unit/Stars/Star" + j).gameObject.SetActive(false);
                            }
                        }
                        else
                        {
                            unitPrefab.Find("Unit/Stars").gameObject.SetActive(false);
                        }

                    }
                    // Only real troop cells are counted, which sets the number of fillers needed.
                    count++;
                }
            }


            // The result table is filled to 12 slots. The "99_" prefix sorts the filler slots
            // after the real units.
            if (count < 12)
            {
                for (int i = 0; i < 12 - count; i++)
                {
                    unitPrefab = MyPoolManager.Spawn("SpawnUnitResult");
                    unitPrefab = NGUITools.AddChildNoInstantiate(popupResultScript.resultScreenTable.gameObject, unitPrefab.gameObject).transform;

                    unitPrefab.Find("Unit").gameObject.SetActive(false);
                    unitPrefab.Find("Empty").gameObject.SetActive(true);

                    unitPrefab.name = "99_Empty";
                    
                }
            }

            popupResultScript.resultScreenTable.Reposition();

            // Earned crescents use the full sprite and the rest use the empty slot sprite. Two
            // stars fill slots 0 and 1.
            for (int i = 0; i < 3; i++)
            {
                if (i < fightScreen.numStars)
                {
                    popupResultScript.stars[i].spriteName = "BattleEnd_Cresent";
                }
                else
                {
                    popupResultScript.stars[i].spriteName = "BattleEnd_Cresent_Slot";
                }
            }


            // percentDamage is shown as-is with "%" appended.
            popupResultScript.totalDamageValue.text = fightScreen.percentDamage + "%";
            // The league bonus panel shows only for a normal, non-revenge win while the player is
            // in a league above 0.
            if (!FightScreen.isCampaign && HUDUser.Instance.currentLeague > 0 && isWin && FightScreen.revengeMatchIndex < 0 && !FightScreen.isWar)
            {
                popupResultScript.leagueBonusPanel.SetActive(true);

                // The league number is split into a type and a level, which select the
                // LeagueReference row and the icon.
                int leagueTypeIndex = HUDUser.Instance.GetLeagueType(HUDUser.Instance.currentLeague);
                int leagueLevelIndex = HUDUser.Instance.GetLeagueLevel(HUDUser.Instance.currentLeague);

                LeagueReference leagueRef = LeagueReference.Get(leagueTypeIndex, leagueLevelIndex);
                popupResultScript.leagueIcon.spriteName = UIMyLeagueContent.leagueSpriteNames[leagueTypeIndex];
                popupResultScript.leagueLevel.text = HUDUser.Instance.GetLeagueLevelString(HUDUser.Instance.currentLeague);
                popupResultScript.lblGoldBonus.text = "+" + leagueRef.goldBonus.ToString("N0");
                popupResultScript.lblWaterBonus.text = "+" + leagueRef.waterBonus.ToString("N0");

                // The oil row appears only when the league gives an oil bonus above zero.
                if (leagueRef.oilBonus > 0)
                {
                    popupResultScript.oilBonus.SetActive(true);
                    popupResultScript.lblOilBonus.text = "+" + leagueRef.oilBonus.ToString("N0");
                }
                else
                {
                    popupResultScript.oilBonus.SetActive(false);
                }
            }
            else if (FightScreen.isWar)
            {
                // A war win reuses the bonus panel with its league header hidden, showing the war
                // gold, water and oil bonuses. A war loss hides the panel.
                if (isWin)
                {
                    NGUITools.SetActive(popupResultScript.leagueBonusPanel.gameObject, true);
                    NGUITools.SetActive(popupResultScript.leagueTopSection.gameObject, false);

                    popupResultScript.lblGoldBonus.text = "+" + FightScreen.warBonusGold.ToString("N0");
                    popupResultScript.lblWaterBonus.text = "+" + FightScreen.warBonusWater.ToString("N0");

                    popupResultScript.lblOilBonus.text = "+" + FightScreen.warBonusOil.ToString("N0");
                }
                else
                {
                    popupResultScript.leagueBonusPanel.SetActive(false);
                }
            }
            else
            {
                popupResultScript.leagueBonusPanel.SetActive(false);
            }

            //stop game operation if battle ends
            BattleEvent.StopBattle();
        
            // A quit skips the server save and just clears the revenge index. Otherwise the save
            // starts one second later through EventSaveReplay.
            if (isQuitGame)
            {
                FightScreen.revengeMatchIndex = -1;
            }

            else
            {
                // The type-indexed record of deployed troops built above is what the delayed save
                // sends as "units".
                StartCoroutine(EventSaveReplay(tempRecord));
            }

            // The main UI is hidden a moment later so that the result popup has time to appear
            // over it.
            Invoke("HideMainScreen", 0.1f);
            // ShowResultScreen uses uiGameResult and popupResultScript set above, so it must
            // follow them.
            ShowResultScreen();
        }
    }

    /// <summary>
    /// Invoked 0.1 seconds after the result popup is built. It hides the fight UI underneath.
    /// </summary>
    private void HideMainScreen()
    {
        mainUI.SetActive(false);
    }

    /// <summary>
    /// Slides the three result panels in from off-screen, closes remaining popups, hides the HUD
    /// and the top-right area, and fades the popup in.
    /// </summary>
    private void ShowResultScreen()
    {
        Transform tempBottomBackgroundItem = uiGameResult.transform.Find("BottomBackground").transform;
        Transform tempLeftBackgroundItem   = uiGameResult.transform.Find("LeftBackground").transform;
        Transform tempRightBackgroundItem  = uiGameResult.transform.Find("RightBackground").transform;

        // The anchors are initialised before the tweens below read the panels' local positions, so
        // the slides start from the anchored places.
        popupResultScript.bottomBackgroundAnchor.Init();
        popupResultScript.leftBackgroundAnchor.Init();
        popupResultScript.rightBackgroundAnchor.Init();
        // Each panel slides in from off-screen: the bottom one rises 115 units and the side ones
        // move 422 units inward, over 0.4 seconds.
        popupResultScript.bottomBackground.localPositionTo(0.4f, new Vector3(tempBottomBackgroundItem.localPosition.x, tempBottomBackgroundItem.localPosition.y + 115, 0), false);
        popupResultScript.leftBackground.localPositionTo(0.4f, new Vector3(tempLeftBackgroundItem.localPosition.x + 422, tempLeftBackgroundItem.localPosition.y, 0), false);
        popupResultScript.rightBackground.localPositionTo(0.4f, new Vector3(tempRightBackgroundItem.localPosition.x - 422, tempRightBackgroundItem.localPosition.y, 0), false);

        // Popups are closed and the HUD is hidden after the slide tweens have started.
        UIPopup.Instance.CloseAll();
        HUDRoot.Instance.HideAll();
        fightScreen.topRightRoot.gameObject.SetActive(false);

        // TweenAlpha.Begin runs towards alpha 1 over 0.6 seconds. Setting from to 0 afterwards
        // makes the fade start from fully transparent.
        TweenAlpha tween = TweenAlpha.Begin(uiGameResult, 0.6f, 1);
        tween.from = 0;
    }

    /// <summary>
    /// Waits one second, then saves with the given type-indexed troop record. Both
    /// DisplayBattleResult and CheckWhenStopBattle start it as a coroutine.
    /// </summary>
    private IEnumerator EventSaveReplay(int[] fightUnits)
    {
        yield return new WaitForSeconds(1);
        SaveFightDataToServer(fightUnits);
    }

    /// <summary>
    /// Builds the same type-indexed deployed-troop record as DisplayBattleResult, then saves at
    /// once with no delay.
    /// </summary>
    public void SaveFightOnGamePause()
    {
        int[] unitCount = (Director.Instance.CurrentScreen as FightScreen).SoldierManager.GetSoldiersCount();
        int[] tempRecord = new int[24];
        for (int i = 0; i < unitCount.Length; i++)
        {
            if (unitCount[i] > 0)
            {
                int key = UnitTrainingManager.GetUnitTypeByIndex(i);
                tempRecord[key] = unitCount[i];
            }
        }
        SaveFightDataToServer(tempRecord);
    }

    /// <summary>
    /// Builds a replay record with the same keys as the normal save but does not send it. It uses
    /// its own local trophy value, so the gainedTrophy field is left unchanged.
    /// </summary>
    public JSONObject GetBattleData()
    {
        // Any star counts as a win for the trophy calculation. lootTrophy below is the negated
        // value, the defender's change.
        int gainedTrophy = fightScreen.CalculateTrophy(fightScreen.numStars > 0);

        //temp save player replay
        JSONObject tempObj = new JSONObject();
        // Looted amounts go under "gold", "water" and "darkWater", while the opponent's available
        // amounts use the "lootable" keys below.
        tempObj.Add("gold", fightScreen.lootedGold);
        tempObj.Add("water", fightScreen.lootedWater);
        tempObj.Add("darkWater", fightScreen.lootedDarkWater);
        tempObj.Add("gainedTrophy", gainedTrophy);
        tempObj.Add("percentDamage", fightScreen.percentDamage);
        tempObj.Add("numStars", fightScreen.numStars);

        tempObj.Add("username", AccountManager.username);
        tempObj.Add("userId", AccountManager.userId);
        tempObj.Add("userClanId", AccountManager.clanId);
        tempObj.Add("userClanName", AccountManager.clanName);
        tempObj.Add("userClanSymbol", AccountManager.clanSymbol);
        tempObj.Add("userTrophy", FightScreen.attackerTrophy);

        int[] unitCount = (Director.Instance.CurrentScreen as FightScreen).SoldierManager.GetSoldiersCount();
        int[] tempRecord = new int[24];
        for (int i = 0; i < unitCount.Length; i++)
        {
            if (unitCount[i] > 0)
            {
                int key = UnitTrainingManager.GetUnitTypeByIndex(i);
                tempRecord[key] = unitCount[i];
            }
        }
        tempObj.Add("units", new JSONArray(tempRecord));
        // The level array is read by unit type when a replay is shown, so it must line up with the
        // type-indexed "units" array.
        tempObj.Add("unitLevel", new JSONArray(UnitTrainingManager.GetOriginalUnitLevelArr()));

        tempObj.Add("lootableGold", fightScreen.lootableGold);
        tempObj.Add("lootableWater", fightScreen.lootableWater);
        tempObj.Add("lootableDarkWater", fightScreen.lootableDarkWater);
        tempObj.Add("lootTrophy", -gainedTrophy);

        tempObj.Add("opponentId", FightScreen.opponentId);
        tempObj.Add("opponentName", FightScreen.opponentName);
        tempObj.Add("opponentClanId", FightScreen.opponentClanId);
        tempObj.Add("opponentClanName", FightScreen.opponentClanName);
        tempObj.Add("opponentClanSymbol", FightScreen.opponentClanSymbol);
        tempObj.Add("opponentTrophy", FightScreen.defenderTrophy);
        tempObj.Add("storageReplay", storageReplay);
        // Server time is stored as a string.
        tempObj.Add("serverTime", SFSConnector.GetCurrentServerTime().ToString());
        tempObj.Add("hudBeforeBattle", hudBeforeBattle);
        tempObj.Add("hudAfterBattle", HUDUser.Instance.Save());
        tempObj.Add("unitBeforebattle", unitBeforebattle);
        tempObj.Add("battleTime", BattleEvent.battleTime);

        return tempObj;
    }
    /// <summary>
    /// Only normal and war battles send the full result. Campaign sends just the units, and replay
    /// sends an empty object. SaveData is called and the revenge index is reset in every case.
    /// </summary>
    public void SaveFightDataToServer(int[] fightUnits)
    {
        // battleReplay is never filled here, so SaveData always receives an empty replay object
        // from this method.
        JSONObject obj = new JSONObject();
        JSONObject battleReplay = new JSONObject();
        // Normal and war battles send the full record. Campaign sends only "units", and a replay
        // falls through with an empty object.
        if (!FightScreen.isCampaign && !FightScreen.isReplay)
        {
            //game result
            obj.Add("gold", fightScreen.lootedGold);
            obj.Add("water", fightScreen.lootedWater);
            obj.Add("darkWater", fightScreen.lootedDarkWater);
            // This uses the gainedTrophy field set in DisplayBattleResult. On the pause and
            // no-unit paths it may still be 0.
            obj.Add("gainedTrophy", gainedTrophy);
            obj.Add("percentDamage", fightScreen.percentDamage);
            obj.Add("numStars", fightScreen.numStars);

            // Any star, in war as well, sets the chapter flag for a multiplayer win.
            if (fightScreen.numStars > 0)
            {
                ChapterManager.IsWinMultiplayBattle = true;
            }

            //bonus from league
            if (HUDUser.Instance.currentLeague > 0 && gainedTrophy > 0)
            {
                // The league bonus is sent only when the player is in a league and gainedTrophy is
                // positive. War battles leave the field at 0, so they do not send it.
                int leagueTypeIndex = HUDUser.Instance.GetLeagueType(HUDUser.Instance.currentLeague);
                int leagueLevelIndex = HUDUser.Instance.GetLeagueLevel(HUDUser.Instance.currentLeague);
                LeagueReference leagueRef = LeagueReference.Get(leagueTypeIndex, leagueLevelIndex);

                obj.Add("leagueGoldBonus", leagueRef.goldBonus);
                obj.Add("leagueWaterBonus", leagueRef.waterBonus);
                obj.Add("leagueOilBonus", leagueRef.oilBonus);
            }

            //my info
            obj.Add("storageReplay", storageReplay);

            obj.Add("username", AccountManager.username);
            obj.Add("userId", AccountManager.userId);
            obj.Add("userClanId", AccountManager.clanId);
            obj.Add("userClanName", AccountManager.clanName);
            obj.Add("userClanSymbol", AccountManager.clanSymbol);
            obj.Add("userTrophy", FightScreen.attackerTrophy);

            // fightUnits is the type-indexed record passed in by the caller, not the starting
            // troops, which go under unitBeforebattle.
            obj.Add("units", new JSONArray(fightUnits));
            obj.Add("unitLevel", new JSONArray(UnitTrainingManager.GetOriginalUnitLevelArr()));

            //opponent info
            obj.Add("lootableGold", fightScreen.lootableGold);
            obj.Add("lootableWater", fightScreen.lootableWater);
            obj.Add("lootableDarkWater", fightScreen.lootableDarkWater);
            obj.Add("lootTrophy", -gainedTrophy);

            obj.Add("opponentId", FightScreen.opponentId);
            obj.Add("opponentName", FightScreen.opponentName);
            obj.Add("opponentClanId", FightScreen.opponentClanId);
            obj.Add("opponentClanName", FightScreen.opponentClanName);
            obj.Add("opponentClanSymbol", FightScreen.opponentClanSymbol);
            obj.Add("opponentTrophy", FightScreen.defenderTrophy);

            obj.Add("serverTime", SFSConnector.GetCurrentServerTime().ToString());
            obj.Add("hudBeforeBattle", hudBeforeBattle);
            obj.Add("hudAfterBattle", HUDUser.Instance.Save());
            obj.Add("unitBeforebattle", unitBeforebattle);
            obj.Add("battleTime", BattleEvent.battleTime);
        }
        else if (FightScreen.isCampaign)
        {
            obj.Add("units", new JSONArray(fightUnits));
        }

        //in any case, finishes
        fightScreen.SaveData(obj, battleReplay);
        // The revenge index is reset to -1 after every save, so the next match is not treated as
        // revenge.
        FightScreen.revengeMatchIndex = -1;
    }

    /// <summary>
    /// Campaign and normal battles block the return to the main screen until finishSaveData is set.
    /// Replay can leave at once.
    /// </summary>
    public bool CanBackToMain()
    {
        //we have to wait if saving, in this case
        if (FightScreen.isCampaign)
        {
                // Campaign and normal battles give the same answer. They are kept as separate
                // branches only around the replay case.
                return finishSaveData;
        }
        else if (FightScreen.isReplay)
        {
            return true;
        }
        else
        {
            return finishSaveData;
        }
    }

    /// <summary>
    /// Writes the damage percentage. When a live battle earns its first star, the stop button is
    /// switched to the end-battle confirmation.
    /// </summary>
    public void UpdateOverralDamage(int aNumStars, int damage)
    {
        // The label can be missing, and then nothing is updated, not even the stop-button routing.
        if (fightScript.overalDamageLabel == null)
            return;
        fightScript.overalDamageLabel.text = damage+"%";
        // Once a star is earned, the stop button is re-routed to the end-battle confirmation
        // instead of the surrender check.
        if (aNumStars > 0 && !FightScreen.isReplay)
        {
            fightScript.stopMessageText.text = Localization.instance.Get("UIPopupConfirm_Title_EndBattle");
            fightScript.stopButtonMsg.functionName = "ConfirmEndBattle";
        }
    }

    /// <summary>
    /// A replay marks the star slot directly. A live battle animates a crescent into it, but only
    /// if the crescent object exists.
    /// </summary>
    public void DisplayStars(int aNumStars)
    {
        if (FightScreen.isReplay)
        {
            // aNumStars is 1-based here, so 0 would index out of range.
            battleStarSprites[aNumStars - 1].spriteName = "BattleLog_CresentMini";
        }
        else if (fightScript.cresentAnimation != null)
        {
            ShowCresentAnimation(aNumStars);
        }
    }
    private void ShowCresentAnimation(int aNumStars)
    {
        // While a crescent is still flying, further calls are ignored.
        // FinishCresentMovingAnimation catches up by replaying for any stars earned in the
        // meantime.
        if (isAnimateCresent == false)
        {
            // Any leftover tween on the crescent is cancelled before it is reset to full scale and
            // shown.
            LeanTween.cancel(fightScript.cresentAnimation.gameObject);
            AudioManager.Instance.PlayOtherSound((int)AudioManager.OtherSound.Star_Appears);
            // The star number becomes a zero-based slot index, so the second star flies to slot 1.
            numStars = aNumStars - 1;
            isAnimateCresent = true;
            fightScript.cresentAnimation.localScale = Vector3.one;
            // The crescent label uses one localization key per star number.
            fightScript.cresentAnimationLabel.SetText("FightScreen_cresentText_" + aNumStars);
            NGUITools.SetActive(fightScript.cresentAnimation.gameObject, true);
            CresentMovingAnimation();
        }
    }
    /// <summary>
    /// The crescent stays in the centre for one second before its flight starts.
    /// </summary>
    private void CresentMovingAnimation()
    {
        Invoke("CresentMovingAnimationCallback", 1f);
    }
    private void CresentMovingAnimationCallback()
    {
        // LeanTween calls FinishCresentMovingAnimation by name on this object when the move ends,
        // with a cubic ease-out.
        Hashtable args = new Hashtable();
        args.Add("onComplete", "FinishCresentMovingAnimation");
        args.Add("onCompleteTarget", this.gameObject);
        args.Add("ease", LeanTweenType.easeOutCubic);
        // The crescent moves to the world-space centre of the target star slot and shrinks to 8%
        // of its size.
        LeanTween.move(fightScript.cresentAnimation.gameObject, NGUIMath.CalculateAbsoluteWidgetBounds(battleStarSprites[numStars].transform).center, 1f, args);
        // Move and scale both take one second, so the crescent reaches the slot at its small size.
        LeanTween.scale(fightScript.cresentAnimation.gameObject, new Vector3(0.08f, 0.08f, 0.08f), 1f);
    }
    /// <summary>
    /// Resets the crescent to its start position and full scale, hides it, marks the target slot as
    /// earned and clears the busy flag so the next star can animate.
    /// </summary>
    private void FinishCresentMovingAnimation()
    {
        fightScript.cresentAnimation.localPosition = new Vector3(0, -41);
        fightScript.cresentAnimation.localScale = Vector3.one;
        NGUITools.SetActive(fightScript.cresentAnimation.gameObject, false);
        // The small slot sprite is changed only after the flight ends, so the star appears where
        // the crescent lands.
        battleStarSprites[numStars].spriteName = "BattleLog_CresentMini";
        isAnimateCresent = false;

        // If more stars were earned during the animation, the next crescent is animated.
        if ((numStars + 1) < fightScreen.numStars)
        {
            // fightScreen.numStars holds the current star total, which can be ahead of the slot
            // that was just filled.
            DisplayStars(fightScreen.numStars);
        }
    }

    /// <summary>
    /// Writes the given capacity straight into the matching lootable label, formatted with
    /// separators. Any other resource type is ignored.
    /// </summary>
    public void UpdateLootableCap(HUDUser.UseResource resourceType, int capacity)
    {
        switch (resourceType)
        {
            case HUDUser.UseResource.GOLD:
                fightScript.lootableGold.text = capacity.ToString("N0");
                break;
            case HUDUser.UseResource.WATER:
                fightScript.lootableWater.text = capacity.ToString("N0");
                break;
            case HUDUser.UseResource.DARK_WATER:
                fightScript.lootableDarkWater.text = capacity.ToString("N0");
                break;
        }
    }

    //Queen and king skill
    bool kingSkillActive = true, queenSkillActive = true;

    /// <summary>
    /// Returns the first troop button whose type matches. Fillers (type -1) are skipped, and the
    /// result is null when the grid is missing or no button matches.
    /// </summary>
    private SpawnUnitScript GetUnitUIByType(int unitType)
    {
        if (fightScript.unitGrid != null)
        {
            List<Transform> list = fightScript.unitGrid.GetChildList();
            SpawnUnitScript tUnitScript;
            for (int i = 0; i < list.Count; i++)
            {
                tUnitScript = list[i].GetComponent<SpawnUnitScript>();
                if (tUnitScript.unitType != -1)
                {
                    if (tUnitScript.unitType == unitType)
                    {
                        return tUnitScript;
                    }
                }
            }
            list = null;
            tUnitScript = null;
        }
        return null;
    }

    /// <summary>
    /// When a hero dies in a live battle, its skill is marked unavailable and its button, if found,
    /// is greyed out. Any other unit type only triggers the button lookup.
    /// </summary>
    public void UpdateSkillUIWhenHeroDie(int unitType)
    {
        if (!FightScreen.isReplay)
        {
            SpawnUnitScript unitScript = GetUnitUIByType(unitType);
            if (unitType == (int)SoldierReference.Types.KING)
            {
                kingSkillActive = false;
                if (unitScript != null)
                {
                    unitScript.SetGrayScale();
                }
            }
            else if (unitType == (int)SoldierReference.Types.QUEEN)
            {
                queenSkillActive = false;
                if (unitScript != null)
                {
                    unitScript.SetGrayScale();
                }
            }
            unitScript = null;
        }
    }

    /// <summary>
    /// For a hero whose skill is still available, this clears the skill flag and greys out the
    /// button. FightScreen is then asked to spawn a skill with the hero's current skill level.
    /// </summary>
    private void SpawnHeroSkill(SpawnUnitScript targetUnitScript, int unitType)
    {
        int type = 0;
        if (unitType == (int)SoldierReference.Types.KING)
        {
            if (HeroSkillAvailable(unitType))
            {
                kingSkillActive = false;
                targetUnitScript.SetGrayScale();
            }
            // Only the queen path switches type to 1, so the queen's skill is spawned as type 0
            // when it is unavailable.
            type = 0;
        }
        else if (unitType == (int)SoldierReference.Types.QUEEN)
        {
            if (HeroSkillAvailable(unitType))
            {
                queenSkillActive = false;
                targetUnitScript.SetGrayScale();
                type = 1;
            }
        }
        // This call happens even when the flag was already cleared, with type 0 in that case.
        fightScreen.SpawnHeroSkill(type, GetSkillLevel(unitType));
    }

    /// <summary>
    /// Looks up the skill level in the level table row for this hero type at its current level.
    /// </summary>
    private int GetSkillLevel(int unitType)
    {
        return SoldierLevelReference.Get(unitType,
            UnitTrainingManager.GetUnitLevel(unitType)).skillLevel;
    }

    /// <summary>
    /// A hero skill is available only while its flag is still set and the level table gives it a
    /// skill level above 0. Any other type returns false.
    /// </summary>
    private bool HeroSkillAvailable(int type)
    {
        if (type == (int)SoldierReference.Types.KING) //king
        {
            return (kingSkillActive && (GetSkillLevel(type) > 0));
        }
        else if (type == (int)SoldierReference.Types.QUEEN) //queen
        {
            return (queenSkillActive && (GetSkillLevel(type) > 0));
        }
        

        return false;
    }

    /// <summary>
    /// Sets the look of a troop button. When the button is out of troops it depends on skill
    /// availability (skill UI, active and firing the skill, deployable, or empty). With troops left
    /// it is simply active or deployable.
    /// </summary>
    private void SetHeroSkill(SpawnUnitScript targetUnitScript, int type, bool isOutOfUnit, bool isActive)
    {
        if (isOutOfUnit)
        {
            //if current hero skill is still available, maybe need to refresh UI
            if (HeroSkillAvailable(soldierType))
            {
                targetUnitScript.DisplayHeroSkillUI(type);
            }

            // Activating fires the skill at once through SpawnHeroSkill, which also uses up the
            // skill flag.
            if (isActive && HeroSkillAvailable(type))
            {
                targetUnitScript.SetActive();
                SpawnHeroSkill(targetUnitScript, type);
            }
            else if (HeroSkillAvailable(type))
            {
                targetUnitScript.SetHasUnitToDeploy();
            }
            else
            {
                targetUnitScript.SetEmpty();
            }

        }
        else
        {
            // A button with troops left is active only when isActive is true. SetSelectedUnit
            // passes false when deselecting.
            if (isActive)
            {
                targetUnitScript.SetActive();
            }
            else
            {
                targetUnitScript.SetHasUnitToDeploy();
            }
        }
    }

    /// <summary>
    /// Shared scratch field for the current unit type. SetSelectedUnit and UpdateTroopText both
    /// overwrite it, and SetHeroSkill reads it.
    /// </summary>
    private int soldierType;
    /// <summary>
    /// Unit buttons are named "&lt;sort prefix&gt;&lt;type&gt;_&lt;slot&gt;", and the slot part
    /// minus one is the index into UnitTrainingManager.fightUnits. Both this method and
    /// UpdateTroopText parse or rebuild that name, so any change to the naming in Init breaks the
    /// lookup.
    /// </summary>
    public void SetSelectedUnit(GameObject unit, bool isOutOfUnit)
    {
        int unitIndex;
        // The first call has no previous selection, so only the new button is set up.
        if (selectedUnit != null && selectedSpawnUnitScript != null)
        {
            // Before the new button is selected, the old one is restored to empty, deployable or
            // hero-skill state. This depends on the counts still being current.
            unitIndex = int.Parse(Utils.RemoveSortCharacters(selectedUnit.name)) - 1;
            soldierType = UnitTrainingManager.GetUnitTypeByIndex(unitIndex);

            if (soldierType == (int)SoldierReference.Types.KING || soldierType == (int)SoldierReference.Types.QUEEN)
            {
                // A deselected hero goes through SetHeroSkill with isActive false, so its skill
                // never fires here. Other troops go empty when their slot count is 0 or lower and
                // deployable otherwise.
                SetHeroSkill(selectedSpawnUnitScript, soldierType, UnitTrainingManager.GetNumUnitByIndex(unitIndex) <= 0, false);
            }
            else if (UnitTrainingManager.GetNumUnitByIndex(unitIndex) <= 0)
            {
                selectedSpawnUnitScript.SetEmpty();
            }
            else
            {
                selectedSpawnUnitScript.SetHasUnitToDeploy();
            }
        }

        // The new button and its script are stored before parsing, so they become the previous
        // selection on the next call.
        selectedUnit = unit;
        selectedSpawnUnitScript = unit.GetComponent<SpawnUnitScript>();
        // int.Parse throws on the "Empty" filler buttons, so only real unit buttons may be passed
        // in.
        unitIndex = int.Parse(Utils.RemoveSortCharacters(unit.name)) - 1;
        soldierType = UnitTrainingManager.GetUnitTypeByIndex(unitIndex);

        // A button that still has troops just becomes active. When a hero button is out of troops
        // it switches to skill mode, and only while that hero's skill has not been used.
        if (!isOutOfUnit)
        {
            // A button that still has troops is highlighted however it was selected.
            selectedSpawnUnitScript.SetActive();
        }
        else if (soldierType == (int)SoldierReference.Types.KING || soldierType == (int)SoldierReference.Types.QUEEN)
        {
            if (HeroSkillAvailable(soldierType))
            {
                SetHeroSkill(selectedSpawnUnitScript, soldierType, isOutOfUnit, true);
            }
        }


    }
    /// <summary>
    /// Sums the deployed counts over every slot. For example, [3, 0, 1] gives 4. Zero means nothing
    /// was deployed.
    /// </summary>
    public int GetUsedUnitNum()
    {
        int[] unitCount = (Director.Instance.CurrentScreen as FightScreen).SoldierManager.GetSoldiersCount();
        int count = 0;
        for (int i = 0; i < unitCount.Length; i++)
        {
            count += unitCount[i];
        }
        return count;
    }
    /// <summary>
    /// Target of the stop button until a star is earned. With no troops deployed it leaves without
    /// asking. Otherwise it chooses between the end-battle and surrender confirmations.
    /// </summary>
    public void CheckWhenStopBattle()
    {
        // If no troop was deployed, the battle ends without confirmation. War still saves an empty
        // record unless the player has already pressed return home.
        if (GetUsedUnitNum() <= 0)
        {
            //direct return main
            if (FightScreen.isWar)
            {
                if (!returnHomeClicked)
                {
                    // This is an all-zero troop record indexed by unit type, the same length as
                    // the other records.
                    int[] unused = new int[24];
                    StartCoroutine(EventSaveReplay(unused));
                }
            }
            else
            {
                // Outside war, finishSaveData is set here so that BackToMain's CanBackToMain check
                // passes without any save.
                this.finishSaveData = true;
            }
            BackToMain();
        }
        else
        {
            if (FightScreen.isCampaign)
            {
                // Campaign, or any earned star, asks for an end-battle confirmation. A normal
                // battle with no stars asks for surrender.
                ConfirmEndBattle();
            }
            else if (fightScreen.numStars > 0)
            {
                ConfirmEndBattle();
            }
            else
            {
                ConfirmSurrender();
            }
        }
    }

    /// <summary>
    /// If the battle has not started, it stops at once with no popup. Otherwise the surrender
    /// confirmation popup is shown with a one-slot argument array.
    /// </summary>
    private void ConfirmSurrender()
    {
        if (fightScreen.isBattleStarted)
            UIPopup.Instance.SetContent(UIPopup.PopupType.SURRENDER_CONFIRM, null, new object[1]);
        else
            StopBattle(false);
    }

    /// <summary>
    /// Same structure as ConfirmSurrender but shows the end-battle confirmation.
    /// </summary>
    private void ConfirmEndBattle()
    {
        if (fightScreen.isBattleStarted)
            UIPopup.Instance.SetContent(UIPopup.PopupType.END_BATTLE_CONFIRM, null, new object[1]);
        else
            StopBattle(false);
    }

    /// <summary>
    /// Starts FightScreen's stop coroutine, always passing false as its first argument and passing
    /// shouldDelay through.
    /// </summary>
    public void StopBattle(bool shouldDelay)
    {
        StartCoroutine(fightScreen.EventStopBattle(false, shouldDelay));
    }

    /// <summary>
    /// Called by name from the replay speed button, and passes the request on to FightScreen.
    /// </summary>
    private void ChangeSpeed()
    {
        fightScreen.EventChangeSpeed();
    }

    /// <summary>
    /// Called by name from Next. It is ignored while loading or after the fight has started. If the
    /// player has enough gold it opens a new search. Otherwise it offers to buy the missing gold
    /// with gems.
    /// </summary>
    private void NextMatch()
    {
        if (isLoading || FightScreen.isStartFight)
            return;

        isLoading = true;
        // The replay buffer is cleared so the next match starts recording fresh.
        storageReplay = new JSONArray();
        // On success isLoading stays true, so further taps are ignored while the next match loads.
        if(HUDUser.Instance.CanPurchase(HUDUser.UseResource.GOLD, UICampaign.matchCost))
        {
            //policy done
            Global.shouldUpdateTouch = false;
            // Touch updates are switched off and any TouchController is destroyed before the new
            // attack screen is opened.
            UICampaign.Instance.DoOpenAttackScreen(false, isNext: true);

            if (TouchController.Instance != null)
                TouchController.Instance.Destroy();
        }
        else
        {
            // isLoading is cleared on the shortfall path, so Next works again after the purchase
            // popup.
            isLoading = false;
            // The gem price covers only the gold shortfall. For example, a cost of 1,000 with 600
            // gold held converts the missing 400.
            int costGold = UICampaign.matchCost - HUDUser.Instance.GetGold();
            // The missing gold is converted to a gem price, and the popup is given both numbers.
            int gemConvert = UIShop.CalcResourceToGem(HUDUser.UseResource.GOLD, costGold);
            UIPopup.Instance.SetContent(UIPopup.PopupType.PURCHASE_RESOURCE, null, new object[] 
            { 
                UIPopupPurchaseResource.Type.FIND_A_MATCH, null, 
                HUDUser.UseResource.GOLD, gemConvert, costGold 
            });
        }
    }

    /// <summary>
    /// In a ready replay the timer label is written on every call. Otherwise work happens only when
    /// the second changes. Outside a replay this writes the label and plays the 3-2-1 countdown. In
    /// a replay that is not yet ready it only plays the countdown.
    /// </summary>
    public void UpdateFightTime(string text, int crtTime)
    {
        if (FightScreen.isReplay && FightScreen.isReplayReady)
            fightScript.timeText.text = text;

        else if (crtDisplayTime != crtTime)
        {
            crtDisplayTime = crtTime;

            if (!FightScreen.isReplay)
                fightScript.timeText.text = text;

            // The countdown animation plays only for 3, 2 and 1, and is hidden at 0.
            // crtDisplayTime makes sure each second triggers it only once.
            if (crtTime <= 3 && crtTime != 0)
                AnimatePrepareTime(crtTime.ToString());

            if (crtTime == 0)
            {
                // At 0 the countdown sprite is hidden, but the label keeps the text it was given.
                NGUITools.SetActive(fightScript.timeAnimation.gameObject, false);
            }
        }
    }

    /// <summary>
    /// Writes the replay speed text as given.
    /// </summary>
    public void UpdatePlaySpeed(string text)
    {
        fightScript.playSpeedText.text = text;
    }

    /// <summary>
    /// Like UpdateFightTime, but for the preparation phase. The label is always updated on a new
    /// second, and at 0 all popups are closed as well.
    /// </summary>
    public void UpdatePrepareTime(string text, int crtTime)
    {
        // When preparation ends outside a replay, the prepare text is cleared and the stop prompt
        // is reset.
        if (crtTime == 0 && !FightScreen.isReplay)
        {
            fightScript.prepareTimeText.text = string.Empty;
            fightScript.stopMessageText.text = Localization.instance.Get("UIPopupConfirm_Title_EndBattle");
        }

        if (crtDisplayTime != crtTime)
        {
            crtDisplayTime = crtTime;
            fightScript.timeText.text = text;
            if (crtTime <= 3 && crtTime != 0)
                AnimatePrepareTime(crtTime.ToString());
            if (crtTime == 0)
            {
                NGUITools.SetActive(fightScript.timeAnimation.gameObject, false);
                // Closing all popups at 0 also closes any surrender or end-battle confirmation
                // opened during preparation.
                UIPopup.Instance.CloseAll();
            }
        }
    }

    /// <summary>
    /// Shows the countdown sprite for the given number and restarts its pop-in animation.
    /// AnimatePrepareTimeCallback and AnimatePrepareTimeHide then fade it back out.
    /// </summary>
    private void AnimatePrepareTime(string text)
    {
        if (!fightScript.timeAnimation.gameObject.activeSelf)
        {
            NGUITools.SetActive(fightScript.timeAnimation.gameObject, true);
        }

        // The sprite name is built from the countdown text, so "3" selects "Battle_Countdown_3".
        fightScript.timeAnimation.spriteName = "Battle_Countdown_" + text;

        // Any running tween is cancelled and the sprite resets to half scale and zero alpha, so
        // rapid ticks restart cleanly.
        LeanTween.cancel(fightScript.timeAnimation.gameObject);
        fightScript.timeAnimation.transform.localScale = timeAnimationScale;
        fightScript.timeAnimation.alpha = 0;
        Hashtable args = new Hashtable();
        args.Add("onComplete", "AnimatePrepareTimeCallback");
        args.Add("onCompleteTarget", this.gameObject);
        // The sprite grows to full size and fades in over 0.2 seconds. When the scale tween ends,
        // LeanTween calls AnimatePrepareTimeCallback by name.
        LeanTween.scale(fightScript.timeAnimation.gameObject, Vector3.one, 0.2f, args);
        LeanTween.value(
                fightScript.timeAnimation.gameObject,
                DoUpdateTextAlpha,
                fightScript.timeAnimation.alpha,
                1,
                0.2f
            );
    }

    /// <summary>
    /// Holds the sprite at full size for 0.3 seconds before it shrinks and fades.
    /// </summary>
    private void AnimatePrepareTimeCallback()
    {
        Invoke("AnimatePrepareTimeHide", 0.3f);
    }
    /// <summary>
    /// Shrinks back over 0.5 seconds and fades out over 0.2 seconds. The object stays active, so
    /// the next tick only needs to reset scale and alpha.
    /// </summary>
    private void AnimatePrepareTimeHide()
    {
        LeanTween.scale(fightScript.timeAnimation.gameObject, timeAnimationScale, 0.5f);
        LeanTween.value(
                fightScript.timeAnimation.gameObject,
                DoUpdateTextAlpha,
                fightScript.timeAnimation.alpha,
                0,
                0.2f
            );
    }
    /// <summary>
    /// Callback for LeanTween.value that applies each tweened alpha to the countdown sprite.
    /// </summary>
    private void DoUpdateTextAlpha(float updateVal)
    {
        fightScript.timeAnimation.alpha = updateVal;
    }

    public void HidePrepareText()
    {
        NGUITools.SetActive(fightScript.prepareTimeText.gameObject, false);
    }

    /// <summary>
    /// Takes one troop from the given slot when it is deployed and updates its button. Normal
    /// troops show the count returned by TakeUnitByIndex and grey out at 0. Heroes switch to skill
    /// UI or grey out.
    /// </summary>
    public void UpdateTroopText(int soldierIndex)
    {
        // soldierIndex is 1-based, matching the slot suffix in the button names.
        soldierType = UnitTrainingManager.GetUnitTypeByIndex(soldierIndex - 1);
        // The button name is rebuilt from the type's sort prefix and the slot number. If no child
        // has that name, Find returns null and GetComponent throws.
        tempSpawnUnitScript = fightScript.unitGrid.transform.Find(Utils.GetSortCharacters(SoldierReference.unitListOrder[soldierType]) + "_" + soldierIndex.ToString()).GetComponent<SpawnUnitScript>();

        if (soldierType != (int)SoldierReference.Types.KING && soldierType != (int)SoldierReference.Types.QUEEN)
            tempSpawnUnitScript.quantityLabel.text = "x" + UnitTrainingManager.TakeUnitByIndex(soldierIndex - 1);
        else
            UnitTrainingManager.TakeUnitByIndex(soldierIndex - 1);

        if (soldierType == (int)SoldierReference.Types.KING || soldierType == (int)SoldierReference.Types.QUEEN)
        {
            if (HeroSkillAvailable(soldierType))
            {
                tempSpawnUnitScript.DisplayHeroSkillUI(soldierType);
            }
            else
            {
                tempSpawnUnitScript.SetGrayScale();
            }
        }
        else if (UnitTrainingManager.GetNumUnitByIndex(soldierIndex - 1) <= 0)
        {
            tempSpawnUnitScript.SetGrayScale();
        }

    }

    /// <summary>
    /// Shared exit for the Return, Return Home and stop paths. It ends a replay if one is running,
    /// clears the queen count when the chapter flow is running, and then leaves through
    /// DoBackToMain.
    /// </summary>
    public void BackToMain()
    {
        // The reload check is switched off on every call, even when the click is ignored.
        Director.Instance.shouldCheckForReload = false;
        // returnHomeClicked makes this run only once. If saving has not finished, the click is
        // used up and nothing happens.
        if (!returnHomeClicked)
        {
            returnHomeClicked = true;
            if (CanBackToMain())
            {
                if (FightScreen.isReplay)
                {
                    // In a replay the replay is told it has ended before the screen changes.
                    fightScreen.GetBattleReplay().BattleEnd();
                }
                if (ChapterManager.IsRunning)
                {
                    // When the chapter flow is running, the queen count is cleared before leaving.
                    UnitTrainingManager.SetUnit((int)UnitType.Queen, 0);
                }

                StartCoroutine(DoBackToMain());
            }
        }
    }

    /// <summary>
    /// Called by name from the replay's Return Home button.
    /// </summary>
    public void EventReturnHome()
    {
        BackToMain();
    }

    /// <summary>
    /// Called by name from the replay summary's Play Again button.
    /// </summary>
    private void EventPlayAgain()
    {
        StartCoroutine(DoPlayBack());
    }

    /// <summary>
    /// Fades the screen out, waits 0.35 seconds, loads the replay data and then reopens the fight
    /// screen.
    /// </summary>
    private IEnumerator DoPlayBack()
    {
        LoadingTransition.Instance.FadeOut(false, false);
        yield return new WaitForSeconds(0.35f);
        Director.Instance.shouldCheckForReload = false;
        
        // Replaying from the result screen reloads the building and event data, then restarts the
        // fight screen.
        if (FightScreen.isNewReplay)
        {
            // New replays use the building and event data stored on FightScreen. Older ones read
            // "bBuilding" and "bEvent" from battleData.
            FightScreen.SetReplayData(FightScreen.replayBuildingData, FightScreen.replayEventData);
        }
        else
        {
            FightScreen.SetReplayData(FightScreen.battleData.GetObject("bBuilding"), FightScreen.battleData.GetObject("bEvent"));
        }

        Director.Instance.SetScreen((int)Director.ScreenType.FIGHT);
    }

    /// <summary>
    /// Waits one frame before asking the current FightScreen to return to the main screen. The
    /// as-cast requires the fight screen to still be current.
    /// </summary>
    private IEnumerator DoBackToMain()
    {
        //main screen will be refreshed, so wait for a while
        yield return null;
        (Director.Instance.CurrentScreen as FightScreen).BackToMain();
    }
}

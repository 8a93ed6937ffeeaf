/*
 * Tracks one spell or soldier research at a time: it keeps the start and end server times and the
 * level reference being researched, runs a once-per-second countdown through InvokeRepeating, and
 * drives pooled HUD widgets and a light animation. UpgradeItem starts research. Each CountDown
 * tick measures the seconds left against server time and calls FinishUpgrade at zero, which
 * applies the new unit level, clears the state and hides the HUD. While the building itself is
 * being upgraded the countdown is paused, and ResumeCountDown shifts both times forward by the
 * paused span. SubInit and SubSave round-trip the state as a JSON array of type, level, start and
 * end.
 */
using System;
using UnityEngine;

public class Laboratory : BuildingAnimation
{
    /// <summary>
    /// Server times of the running research. Both are non-null only while research is active, and
    /// the countdown, save and resume code check both before doing anything.
    /// </summary>
    public DateTime? startTime;
    public DateTime? endTime;

    /// <summary>
    /// At most one of these is set, and isSpell says which one the progress, time and finish code
    /// reads; UpgradeItem and SubInit clear the other.
    /// </summary>
    public SpellLevelReference upgradingSpell;
    public SoldierLevelReference upgradingSoldier;

    /// <summary>
    /// Popup labels bound from outside. A non-null totalTimeLabel is what marks the research popup
    /// as open, and UpdatePopupUpgradingTime writes finishNowGemLabel whenever totalTimeLabel is
    /// set.
    /// </summary>
    public UILabel totalTimeLabel;
    public UILabel finishNowGemLabel;

    /// <summary>
    /// Latest server time read by a countdown tick or by ResumeCountDown.
    /// </summary>
    private DateTime serverTime;

    /// <summary>
    /// Pooled HUD widgets that stay null until first read through their properties, which spawn
    /// them on demand.
    /// </summary>
    public HUDImage trainingUnitIcon;
    public HUDSlider trainingProgress;
    public HUDText timeLabel;

    public bool isSpell = false;

    /// <summary>
    /// Seconds to endTime as of the last tick; it can go negative and is not reset by
    /// StopCountDown, so the getters below treat zero or less as nothing left.
    /// </summary>
    private int timeleftSeconds = 0;
    /// <summary>
    /// True while the building is under construction or upgrade; ResumeCountDown does nothing
    /// unless it is set.
    /// </summary>
    private bool isPause = false;

    /// <summary>
    /// Offsets from the top tile for the spawned HUD widgets; ResetAllVariables repeats these
    /// values, so both places must change together.
    /// </summary>
    protected Vector3 trainingBarPos = new Vector3(-25.18787f, -1.989998f, 20f);
    protected Vector3 trainingUnitIconPos = new Vector3(-35.87541f, 0, 21f);
    protected Vector3 trainingTimePos = new Vector3(0, 0, 29f);
    private GameObject activeLight = null;
    private GameObject activeLighter = null;
    /// <summary>
    /// Remembers that research is running, so the light can be restored on select and the colour
    /// pulse restarted when the building is placed.
    /// </summary>
    private bool isActiveLight = false;
    private bool isTraining = false;
    /// <summary>
    /// Added to the level and name label offsets while training, so the labels sit clear of the
    /// progress bar.
    /// </summary>
    protected Vector3 offsetWhenHaveProgressBarLab = new Vector3(0, 0, 25);

//    Status gets Research
    private HUDButton statusImage;
    protected Vector3 statusPos = new Vector3(0, 0, 18);
    private Transform statusLabel;
    private Transform statusBackground;
    
    /// <summary>
    /// Cached result of CheckAllUnitsAreMaxLevel; when true the research status button stays
    /// hidden.
    /// </summary>
    private bool allUnitsMaxLevel = false;

    /// <summary>
    /// Returns the fields to their declared starting values after the base reset; a new field left
    /// out here keeps its old value on the next use of this instance.
    /// </summary>
    public override void ResetAllVariables()
    {
        base.ResetAllVariables();

        startTime = null;
        endTime = null;
        upgradingSpell = null;
        upgradingSoldier = null;
        totalTimeLabel = null;
        finishNowGemLabel = null;

        trainingUnitIcon = null;
        trainingProgress = null;
        timeLabel = null;

        isSpell = false;

        timeleftSeconds = 0;
        isPause = false;

        trainingBarPos = new Vector3(-25.18787f, -1.989998f, 20);
        trainingUnitIconPos = new Vector3(-35.87541f, 0, 21);
        trainingTimePos = new Vector3(0, 0, 29);

        activeLight = null;
        activeLighter = null;
        isActiveLight = false;
        isTraining = false;
        offsetWhenHaveProgressBarLab = new Vector3(0, 0, 25);

        statusImage = null;
        statusPos = new Vector3(0, 0, 18);
        statusLabel = null;
        statusBackground = null;
        allUnitsMaxLevel = false;
    }

    /// <summary>
    /// Casts the prefab to TeachersTentPrefab, so any other prefab type throws here. The light
    /// starts hidden until research begins, and colorAnimateSeconds sets the length of each half of
    /// the active colour pulse.
    /// </summary>
    public override void PrepareAfterInit()
    {
        activeLight = ((TeachersTentPrefab) buildingPrefab).light.gameObject;
        activeLighter = ((TeachersTentPrefab) buildingPrefab).lighter.gameObject;
        activeLight.SetActive(false);
        isActiveLight = false;
        colorAnimateSeconds = 1.5f;
    }

    /// <summary>
    /// Setting this moves the level and name labels: each is placed at the prefab position plus
    /// namePosition, then shifted by its own offset, with offsetWhenHaveProgressBarLab added when
    /// training. For example, training with namePos (0,0,0) ends up (0,0,25) further along local z.
    /// Labels are left alone during construction.
    /// </summary>
    public bool IsTraining
    {
        get { return isTraining; }
        set
        {
            isTraining = value;
            if(IsInConstruction == false)
            {
                LevelLabel.transform.position = buildingPrefab.transform.position + buildingPrefab.namePosition;
                LevelLabel.transform.localPosition +=
                    value? levelPos + offsetWhenHaveProgressBarLab : levelPos;
                NameLabel.transform.position = buildingPrefab.transform.position + buildingPrefab.namePosition;
                NameLabel.transform.localPosition += value ? namePos + offsetWhenHaveProgressBarLab : namePos;
            }
        }
    }

    /// <summary>
    /// Starts one half of a colour pulse: the sprites tint toward a background-dependent colour,
    /// then AnimateActiveFadeIn tweens back to currentColor and calls this method again, so the two
    /// keep looping. On a background type not listed here no tween starts and the loop ends.
    /// </summary>
    public void AnimateActive()
    {
        switch(floor.GetCurrentBackgroundType())
        {
            case Floor.BG_Type.LEVEL1:
                SpriteManager.ColorTo(buildingPrefab.buildingAssets, new Color(0.7F, 0.7F, 0.7F, 1F), colorAnimateSeconds, gameObject
                    , "AnimateActiveFadeIn");
                break;
            case Floor.BG_Type.LEVEL2:
                SpriteManager.ColorTo(buildingPrefab.buildingAssets, new Color(0.7F, 0.7F, 0.7F, 1F), colorAnimateSeconds, gameObject
                    , "AnimateActiveFadeIn");
                break;
            case Floor.BG_Type.LEVEL3:
                SpriteManager.ColorTo(buildingPrefab.buildingAssets, new Color(0.5215f, 0.619F, 1f, 1f), colorAnimateSeconds, gameObject
                    , "AnimateActiveFadeIn");
                break;
        }
    }

    public void AnimateActiveFadeIn()
    {
        SpriteManager.ColorTo(buildingPrefab.buildingAssets, currentColor, colorAnimateSeconds, gameObject, "AnimateActive");
    }

    /// <summary>
    /// Uses the fields rather than the properties, so edit mode only moves widgets that already
    /// exist and never spawns new ones.
    /// </summary>
    public override void EnterEditMode()
    {
        if (trainingProgress != null)
        {
            trainingProgress.MoveOutOfView();
        }

        if (trainingUnitIcon != null)
        {
            trainingUnitIcon.MoveOutOfView();
        }

        if (timeLabel != null)
        {
            timeLabel.MoveOutOfView();
        }

        base.EnterEditMode();
    }

    public override void ExitEditMode()
    {
        if (trainingProgress != null)
        {
            trainingProgress.MoveBackToView();
        }

        if (trainingUnitIcon != null)
        {
            trainingUnitIcon.MoveBackToView();
        }

        if (timeLabel != null)
        {
            timeLabel.MoveBackToView();
        }

        base.ExitEditMode();
    }

    /// <summary>
    /// Turns on the light and the label offset; the colour pulse starts only when the building is
    /// not selected.
    /// </summary>
    public void StartLaboratoryWork()
    {
        isActiveLight = true;
        IsTraining = true;
        
        if (activeLight != null)
        {
            activeLight.SetActive(true);
            activeLight.GetComponent<Animation>().Play();
        }
        if(IsSelected() == false)
        {
            AnimateActive();    
        }
        
    }

    /// <summary>
    /// Turns off the label offset, the light flag and the light, but does not stop a running colour
    /// pulse.
    /// </summary>
    public void FinishLaboratoryWork()
    {
        IsTraining = false; 
        isActiveLight = false;
        if (activeLight != null)
        {
            activeLight.SetActive(false);
            activeLight.GetComponent<Animation>().Stop();
        }
    }

    /// <summary>
    /// Shows and replays the light again while research is still marked as running.
    /// </summary>
    public override void SubUpdateWhenSelect()
    {
        if (isActiveLight == true)
        {
            if (activeLight != null)
            {
                activeLight.SetActive(true);
                activeLight.GetComponent<Animation>().Play();
            }
        }
    }

    #region status gets Research

    /// <summary>
    /// Spawns the research status button from the pool on first read, places it at the top tile
    /// under child and shifts it by statusPos. The label and background are scaled smaller on
    /// tablets (0.22 and 0.2 against 0.25 and 0.24). Reading this property always creates the
    /// button, so code that only wants to hide it checks the field first.
    /// </summary>
    public HUDButton StatusImage
    {
        get
        {
            if (statusImage == null)
            {
                Transform statusTransform = MyPoolManager.Spawn("StatusImage");
                statusTransform.position = floor.TileToWorld(GetTopTile());
                statusTransform.parent = child;
                statusTransform.localPosition += statusPos;
                statusImage = statusTransform.GetComponent<HUDButton>();
                statusImage.Init();
                statusLabel = statusImage.buttonMessage.transform.Find("Label");
                statusBackground = statusImage.buttonMessage.transform.Find("Background");
                statusLabel.localScale = Global.isTablet
                    ? new Vector3(0.22f, 0.22f, 0.22f)
                    : new Vector3(0.25f, 0.25f, 0.25f);
                statusBackground.localScale = Global.isTablet
                    ? new Vector3(0.2f, 0.2f, 0.2f)
                    : new Vector3(0.24f, 0.24f, 0.24f);
            }
            return statusImage;
        }
    }

    /// <summary>
    /// Nulls the field after despawning so the next read of StatusImage spawns a fresh button.
    /// </summary>
    public void RemoveStatusImage()
    {
        if (statusImage != null)
        {
            statusImage.RemoveButton();
            MyPoolManager.Despawn(statusImage.transform);
            statusImage = null;
        }
    }

    #endregion

    /// <summary>
    /// Same lazy spawn pattern as StatusImage, offset by trainingBarPos.
    /// </summary>
    public HUDSlider TrainingProgress
    {
        get
        {
            if (trainingProgress == null)
            {
                Transform progressTransform = MyPoolManager.Spawn("TrainingProgress");
                progressTransform.position = floor.TileToWorld(GetTopTile());
                progressTransform.parent = child;
                progressTransform.localPosition += trainingBarPos;
                trainingProgress = progressTransform.GetComponent<HUDSlider>();
                trainingProgress.Init();
            }
            return trainingProgress;
        }
    }

    /// <summary>
    /// Stops tweens on the widget before it goes back to the pool, then nulls the field so it will
    /// be re-spawned when needed.
    /// </summary>
    public void RemoveTrainingProgress()
    {
        if (trainingProgress != null)
        {
            LeanTween.cancel(trainingProgress.gameObject);
            trainingProgress.RemoveSlider();
            MyPoolManager.Despawn(trainingProgress.transform);
            trainingProgress = null;
        }
    }

    /// <summary>
    /// Spawns the unit icon on first read and fixes its sprite width at 20.
    /// </summary>
    public HUDImage TrainingUnitIcon
    {
        get
        {
            if (trainingUnitIcon == null)
            {
                Transform progressTransform = MyPoolManager.Spawn("TrainingUnitIcon");
                progressTransform.position = floor.TileToWorld(GetTopTile());
                progressTransform.parent = child;
                progressTransform.localPosition += trainingUnitIconPos;
                trainingUnitIcon = progressTransform.GetComponent<HUDImage>();
                trainingUnitIcon.Init();
                trainingUnitIcon.sprite.width = 20;
            }
            return trainingUnitIcon;
        }
    }

    public void RemoveTrainingUnitIcon()
    {
        if (trainingUnitIcon != null)
        {
            trainingUnitIcon.RemoveImage();
            MyPoolManager.Despawn(trainingUnitIcon.transform);
            trainingUnitIcon = null;
        }
    }

    /// <summary>
    /// Spawns the countdown text from the BuildTimeLabel pool entry on first read.
    /// </summary>
    public HUDText TimeLabel
    {
        get
        {
            if (timeLabel == null)
            {
                Transform progressTransform = MyPoolManager.Spawn("BuildTimeLabel");
                progressTransform.position = floor.TileToWorld(GetTopTile());
                progressTransform.parent = child;
                progressTransform.localPosition += trainingTimePos;
                timeLabel = progressTransform.GetComponent<HUDText>();
                timeLabel.Init();
            }
            return timeLabel;
        }
    }

    public void RemoveTimeLabel()
    {
        if (timeLabel != null)
        {
            MyPoolManager.Despawn(timeLabel.transform);
            timeLabel = null;
        }
    }

    /// <summary>
    /// Stops the repeating CountDown first so that no tick reaches widgets after they are
    /// despawned, and cancels the slider tween before the slider is removed.
    /// </summary>
    public override void Destroy()
    {
        CancelInvoke("CountDown");
        if (trainingProgress != null)
        {
            LeanTween.cancel(trainingProgress.slider.gameObject);
        }

        if (timeLabel != null)
        {
            RemoveTimeLabel();
        }

        if (trainingUnitIcon != null)
        {
            RemoveTrainingUnitIcon();
        }

        if (trainingProgress != null)
        {
            RemoveTrainingProgress();
        }

        if (statusImage != null)
        {
            RemoveStatusImage();
        }

        base.Destroy();
    }

    /// <summary>
    /// Sprite scale and offset are set before base.Awake runs.
    /// </summary>
    public override void Awake()
    {
        spriteScale = new Vector3(1, 1, 1);
        spriteOffset = new Vector3(0, 0, 28);
        base.Awake();
    }

    /// <summary>
    /// Adds buttons only on the player's own base: upgrade while below the reference maxLevel,
    /// research every time.
    /// </summary>
    public override void SetButtonsInfo()
    {
        base.SetButtonsInfo();
        if(Global.isViewingOther == false)
        {
            if(level < reference.maxLevel)
            {
                uiObjectInfo.Add(UIObjectInfo.ButtonType.UPGRADE_ELIXIR);    
            }
            uiObjectInfo.Add(UIObjectInfo.ButtonType.RESEARCH);
        }
        
    }

    public override void SetInfoBarType()
    {
        infoBarTypes.Add(UIPopupInfo.BarType.HIT_POINT);
    }

    private void OpenPopupResearch()
    {
        UIManager.Instance.OpenPopupResearch(this);
    }
    
    /// <summary>
    /// Clears every piece of research state and cancels the timer. timeleftSeconds keeps its last
    /// value.
    /// </summary>
    private void StopCountDown()
    {
        startTime = null;
        endTime = null;
        upgradingSpell = null;
        upgradingSoldier = null;
        CancelInvoke("CountDown");
    }
    
    /// <summary>
    /// The IsInvoking check keeps a second repeating timer from being added, which would make the
    /// countdown tick twice a second. The first tick runs immediately.
    /// </summary>
    private void StartCountDown()
    {
        StartLaboratoryWork();
        if (!IsInvoking("CountDown"))
        {
            InvokeRepeating("CountDown", 0, 1);
        }
    }
    
    private void CountDown()
    {
        CountDownUpgradingTime();
    }

    /// <summary>
    /// Does nothing on another player's base or on the fight screen. The seconds left are
    /// truncated, so an end of 10:00:00 with the server at 09:58:30.5 gives 89. At zero or below,
    /// FinishUpgrade clears the state. With isReload and time remaining, UpdateProgress restarts
    /// the slider tween. Reading TimeLabel spawns the label if it is missing.
    /// </summary>
    private void CountDownUpgradingTime(bool isReload = false)
    {
        if(!Global.isViewingOther && !Global.isOnFightScreen)
        {
            serverTime = SFSConnector.GetCurrentServerTime();
            if (startTime != null && endTime != null)
            {
                timeleftSeconds = (int)((DateTime)endTime).Subtract(serverTime).TotalSeconds;
                TimeLabel.label.text = GetUpgradingTimeLeft(2);
                if (timeleftSeconds <= 0)
                {
                    FinishUpgrade();
                }
            }

            if (isReload == true && timeleftSeconds > 0)
            {
                UpdateProgress();
            }

            UpdatePopupUpgradingTime();
        }
    }

    /// <summary>
    /// Runs only while the popup labels are bound, and prices finishing now from the current
    /// timeleftSeconds.
    /// </summary>
    public void UpdatePopupUpgradingTime()
    {
        if(totalTimeLabel != null)
        {
            totalTimeLabel.text = GetUpgradingTimeLeft(4);
            finishNowGemLabel.text = UIShop.CalcTimeToGem(timeleftSeconds).ToString();    
        }
    }
    
    /// <summary>
    /// Fraction of research done, as (required minus left) divided by required: a 2-hour research
    /// with 1800 seconds left gives 5400 / 7200 = 0.75.
    /// </summary>
    public virtual float GetCurrentProgress()
    {
        return (float)GetCrtUpgrateTime() / GetUpgradeTimeReq();
    }
    
    /// <summary>
    /// Goes through the properties, so any missing widget is spawned before it is hidden.
    /// </summary>
    private void StopProgress()
    {
        LeanTween.cancel(TrainingProgress.slider.gameObject);
        TrainingUnitIcon.Hide();
        TrainingProgress.Hide();
        TimeLabel.Hide();
    }
    
    /// <summary>
    /// Sets the slider to the current fraction, then tweens it to 1 over the remaining seconds, so
    /// the bar moves smoothly without any per-tick slider update. Both spells and soldiers look up
    /// their icon in SoldierReference.unitTrainingSpriteName by type.
    /// </summary>
    private void UpdateProgress()
    {
        if(!Director.Instance.IsFightScreen() && !Global.isViewingOther)
        {
            if(timeleftSeconds > 0)
            {
                TrainingUnitIcon.Show();
                TrainingProgress.Show();
                TimeLabel.Show();
                
                if (isSpell)
                {
                    TrainingUnitIcon.ChangeSprite(SoldierReference.unitTrainingSpriteName[upgradingSpell.type]);
                } else
                {
                    TrainingUnitIcon.ChangeSprite(SoldierReference.unitTrainingSpriteName[upgradingSoldier.type]);
                }
                
                TrainingProgress.slider.sliderValue = GetCurrentProgress();
                LeanTween.value(TrainingProgress.slider.gameObject, DoUpdateProgress, TrainingProgress.slider.sliderValue, 1, timeleftSeconds);
            }
            else
            {
                TrainingUnitIcon.Hide();
                TrainingProgress.Hide();
                TimeLabel.Hide();
            }
        }
    }
    
    /// <summary>
    /// Tween callback that writes each interpolated value into the slider.
    /// </summary>
    private void DoUpdateProgress(float updateVal)
    {
        TrainingProgress.slider.sliderValue = updateVal;
    }
    
    public int GetFinishNowPrice()
    {
        return UIShop.CalcTimeToGem(timeleftSeconds);
    }

    /// <summary>
    /// Returns null once no time is left. The HUD label passes 2 and the popup passes 4 as
    /// showCount to Utils.GetTime.
    /// </summary>
    public string GetUpgradingTimeLeft(int showCount = 4)
    {
        if (timeleftSeconds > 0)
        {
            return Utils.GetTime(timeleftSeconds, showCount);
        }
        return null;
    }

    /// <summary>
    /// Elapsed seconds, found as required seconds minus seconds left.
    /// </summary>
    private int GetCrtUpgrateTime()
    {
        return GetUpgradeTimeReq() - timeleftSeconds;
    }

    /// <summary>
    /// Required seconds from whole hours, so 3 hours gives 10800. The reference chosen by isSpell
    /// must be set.
    /// </summary>
    private int GetUpgradeTimeReq()
    {
        if(isSpell)
        {
            return upgradingSpell.upgradeTimeHours * 3600;
        }
        else
        {
            return upgradingSoldier.upgradeTimeHours * 3600;
        }
    }

    /// <summary>
    /// Returns an empty string when the reference chosen by isSpell is null.
    /// </summary>
    public string GetCurrentUpgrateInfo()
    {
        if (isSpell)
        {
            if (upgradingSpell != null)
            {
                return "type:" + upgradingSpell.type + string.Format(" | level:{0}", upgradingSpell.level);
            }
        }
        else
        {
            if (upgradingSoldier != null)
            {
                return "type:" + upgradingSoldier.type + string.Format(" | level:{0}", upgradingSoldier.level);
            }
        }
        return string.Empty;
    }

    /// <summary>
    /// Starts research from the server's current time. The spell wins if both references are given.
    /// The call order matters: the first CountDownUpgradingTime fills timeleftSeconds, which
    /// UpdateProgress needs. ShowStatus then hides the research button because a reference is now
    /// set, and StartCountDown begins the ticks. With both arguments null, startTime is cleared
    /// again and false is returned.
    /// </summary>
    public override bool UpgradeItem(SoldierLevelReference soldierLevelRef, SpellLevelReference spellLevelRef)
    {
        bool result = false;
        startTime = SFSConnector.GetCurrentServerTime();

        if (spellLevelRef != null)
        {
            isSpell = true;
            upgradingSoldier = null;
            upgradingSpell = spellLevelRef;
            endTime = startTime.Value.AddHours(spellLevelRef.upgradeTimeHours);
            result = true;
        }
        else if (soldierLevelRef != null)
        {
            isSpell = false;
            upgradingSpell = null;
            upgradingSoldier = soldierLevelRef;
            endTime = startTime.Value.AddHours(soldierLevelRef.upgradeTimeHours);

            result = true;
        }
        
        if(result == true)
        {
            StartLaboratoryWork();
            CountDownUpgradingTime();
            UpdateProgress();
            ShowStatus();
            StartCountDown();
        }
        else
        {
            startTime = null;
        }
        return result;
    }
    

    /// <summary>
    /// Each step sits in its own try block, so a failure is logged and the remaining cleanup still
    /// runs. The level is applied before StopCountDown because that call nulls the upgrading
    /// references.
    /// </summary>
    public void FinishUpgrade()
    {
        try
        {
            if (isSpell)
            {
                Singleton<LogManager>.Instance.WriteLog(0, SFSConnector.GetCurrentServerTime(),
                    "FinishUpgrade type:" + upgradingSpell.type + " level:" + upgradingSpell.level);
            }
            else
            {
                Singleton<LogManager>.Instance.WriteLog(0, SFSConnector.GetCurrentServerTime(),
                    "FinishUpgrade type:" + upgradingSoldier.type + " level:" + upgradingSoldier.level);
            }
        }
        catch(ArgumentNullException ex)
        { 
            Debug.LogError("ArgumentNullException " + ex.ToString());
            Singleton<LogManager>.Instance.WriteLog(0, SFSConnector.GetCurrentServerTime(),
                    ex.ToString().Replace("\n", ";").Replace("\r", " "));
        }
        catch(Exception e)
        {
            Debug.LogError("Second ArgumentNullException " + e.ToString());
            Singleton<LogManager>.Instance.WriteLog(0, SFSConnector.GetCurrentServerTime(),
                    e.ToString().Replace("\n", ";").Replace("\r", " "));
        }
        finally
        {
            if (isSpell)
            {
                try
                {
                    // Stores the new spell level, then lets the spell factory update its list when
                    // a spell factory exists.
                    UnitTrainingManager.SetUnitLevel(upgradingSpell.type, upgradingSpell.level);
                    if (ObjectManager.Instance.spellFactory != null)
                    {
                        ObjectManager.Instance.spellFactory.ChangeListCreatingSpell(upgradingSpell);    
                    }
                    
                }
                catch(ArgumentNullException ex)
                {
                    Singleton<LogManager>.Instance.WriteLog(0, SFSConnector.GetCurrentServerTime(),
                    ex.ToString().Replace("\n", ";").Replace("\r", " "));
                }
                catch(Exception e)
                {
                    Singleton<LogManager>.Instance.WriteLog(0, SFSConnector.GetCurrentServerTime(),
                    e.ToString().Replace("\n", ";").Replace("\r", " "));
                }
                finally
                {
                    // Runs after the level update whether or not it threw, so the timer and the
                    // HUD are stopped in any case.
                    StopCountDown();
                    StopProgress();
                }
            }
            else
            {    
                try
                {
                    // The current screen is told about the level-up only on the game screen of the
                    // player's own base.
                    UnitTrainingManager.SetUnitLevel(upgradingSoldier.type, upgradingSoldier.level);

                    if (Global.isOnGameScreen && !Global.isViewingOther)
                    {
                        Director.Instance.CurrentScreen.UnitLevelUp(upgradingSoldier.type, upgradingSoldier.level);
                    }
                }
                catch(ArgumentNullException ex)
                {
                    Singleton<LogManager>.Instance.WriteLog(0, SFSConnector.GetCurrentServerTime(),
                    ex.ToString().Replace("\n", ";").Replace("\r", " "));
                }
                catch(Exception e)
                {
                   Singleton<LogManager>.Instance.WriteLog(0, SFSConnector.GetCurrentServerTime(),
                    e.ToString().Replace("\n", ";").Replace("\r", " "));
                }
                finally
                {
                    StopCountDown();
                    StopProgress();
                } 
            }
            
            try
            {
                FinishLaboratoryWork();
            }
            catch(ArgumentNullException ex)
            {
                Singleton<LogManager>.Instance.WriteLog(0, SFSConnector.GetCurrentServerTime(),
                    ex.ToString().Replace("\n", ";").Replace("\r", " "));
            }
            catch(Exception e)
            {
                Singleton<LogManager>.Instance.WriteLog(0, SFSConnector.GetCurrentServerTime(),
                    e.ToString().Replace("\n", ";").Replace("\r", " "));
            }
            
            // Plays a sound by numeric id.
            AudioManager.Instance.PlayOtherSound(3001);

            try
            {
                // Recomputed after the new level is stored, so finishing the last research can
                // hide the status button for good.
                allUnitsMaxLevel = CheckAllUnitsAreMaxLevel();
            }
            catch(ArgumentNullException ex)
            {
                Singleton<LogManager>.Instance.WriteLog(0, SFSConnector.GetCurrentServerTime(),
                    ex.ToString().Replace("\n", ";").Replace("\r", " "));
            }
            catch(Exception e)
            {
                Singleton<LogManager>.Instance.WriteLog(0, SFSConnector.GetCurrentServerTime(),
                    e.ToString().Replace("\n", ";").Replace("\r", " "));
            }

            
            //neu dang mo popup upgrade
            if(totalTimeLabel != null)
            {
                // Refreshes the open research popup so it shows the new level.
                UIPopup.Instance.popupResearch.UpdateOnOpen();
            }
            
            // With the references now cleared, the research button can show again unless every
            // unit is at max level.
            ShowStatus();
        }
    }

    /// <summary>
    /// Builds the localization key from the enum name in upper case: a spell value Foo reads
    /// FOO_NAME, and a soldier value Foo reads Soldier_FOO_NAME.
    /// </summary>
    public string GetCurrentUpgradingUnitName()
    {
        if (isSpell)
        {
            return Localization.instance.Get(((SpellReference.Type) upgradingSpell.type).ToString().ToUpper() + "_NAME");
        }
        else
        {
            return Localization.instance.Get("Soldier_" + ((SoldierReference.UnitType)upgradingSoldier.type).
                ToString().ToUpper() + "_NAME");
        }
    }

    /// <summary>
    /// Expects [type, level, startTime string, endTime string]. A null array leaves the current
    /// state unchanged. This only restores state; the countdown starts later in
    /// AfterInitForBuilding.
    /// </summary>
    public override void SubInit(Boomlagoon.JSON.JSONArray dataArr)
    {
        if(dataArr != null)
        {
            int upgradingClassType = (int)dataArr[0].Number;
            int upgradingClassLevel = (int) dataArr[1].Number;
            if (!SoldierReference.IsSoldier(upgradingClassType))
            {
                isSpell = true;
                upgradingSpell = SpellLevelReference.Get(upgradingClassType, upgradingClassLevel);
                upgradingSoldier = null;
            }
            else
            {
                isSpell = false;
                upgradingSpell = null;
                upgradingSoldier = SoldierLevelReference.Get(upgradingClassType, upgradingClassLevel);
            }
            startTime = Utils.ConvertStringToTime(dataArr[2].Str);
            endTime = Utils.ConvertStringToTime(dataArr[3].Str);
        }
        
    }

    /// <summary>
    /// Nothing is counted on the fight screen, and a building still under construction just stays
    /// paused. Otherwise the reload tick restores the slider. If the research ended while away,
    /// that tick finishes it and clears the times, so StartCountDown is skipped.
    /// </summary>
    public override void AfterInitForBuilding()
    {
        if(!Director.Instance.IsFightScreen())
        {
            if(IsInConstruction == true)
            {
                isPause = true;
            }
            else
            {
                isPause = false;
                CountDownUpgradingTime(true);
                if(startTime != null && endTime != null)
                {
                    StartCountDown();
                }
            }
        }
        allUnitsMaxLevel = CheckAllUnitsAreMaxLevel();
        ShowStatus();
    }

    /// <summary>
    /// Only refreshes the max-level cache.
    /// </summary>
    public override void AddBuildingData(bool isReload)
    {
        allUnitsMaxLevel = CheckAllUnitsAreMaxLevel();
    }

    /// <summary>
    /// Scans unit type ids 0 to 23 and returns false at the first spell or barrack soldier below
    /// its max level. Spells without a level reference are skipped, as are soldier ids found in
    /// neither barrack list. An exception ends the scan, is logged, and falls through to true.
    /// </summary>
    public bool CheckAllUnitsAreMaxLevel()
    {
        try
        {
            for(int i = 0; i < 24; i++)
            {
                if(SpellReference.IsSpell(i))
                {
                    SpellLevelReference spellRef = SpellLevelReference.Get(i, UnitTrainingManager.GetUnitLevel(i));
                    if (spellRef != null)
                    {
                        if(spellRef.level < spellRef.spellRef.maxLevel)
                        {
                            return false;
                        }
                    }
                }
                else
                {
                    if(Array.IndexOf(SoldierReference.barrackUnits, (SoldierReference.UnitType) i)
                        >= 0)
                    {
                        SoldierLevelReference soldierRef = SoldierLevelReference.Get(i, 
                            UnitTrainingManager.GetUnitLevel(i));
                        if(soldierRef.level < soldierRef.soldierRef.maxLevel)
                        {
                            return false;
                        }
                    }
                    else if (Array.IndexOf(SoldierReference.darkBarrackUnits, 
                        (SoldierReference.UnitType) i) >= 0)
                    {
                        SoldierLevelReference soldierRef = SoldierLevelReference.Get(i, 
                        UnitTrainingManager.GetUnitLevel(i));
                        if(soldierRef.level < soldierRef.soldierRef.maxLevel)
                        {
                            return false;
                        }
                    }
                }
            }
        }
        catch(ArgumentNullException ex)
        {
            Debug.LogError("ArgumentNullException " + ex.ToString());
        }
        catch(Exception ec)
        {
            Debug.LogError("Second ArgumentNullException " + ec.ToString());
        }
        return true;
    }

    public override void EventFinishBuildingFirstBuild()
    {
        
    }

    /// <summary>
    /// Moves startTime to now and leaves endTime alone, so the span between them holds the seconds
    /// that were left when the pause began.
    /// </summary>
    private void PauseCountDown()
    {
        isPause = true;
        if (startTime != null)
        {
            startTime = SFSConnector.GetCurrentServerTime();
        }

        StopProgress();
        CancelInvoke("CountDown");
    }

    /// <summary>
    /// Building upgrade started: the light goes out and the research countdown pauses.
    /// </summary>
    public override void UpgradeBuildingCallback()
    {
        FinishLaboratoryWork();
        PauseCountDown();
        StopProgress();
    }

    /// <summary>
    /// A building that was removed is not resumed.
    /// </summary>
    public override void CancelUpgradeCallback(bool isRemoved = false)
    {
        if (isRemoved) return;
        ResumeCountDown();
    }

    /// <summary>
    /// Reads the light objects from the prefab again after construction, then resumes the countdown
    /// on the player's own base.
    /// </summary>
    public override void FinishBuildingCallback()
    {
        PrepareAfterInit();
        if(!Global.isViewingOther)
        {
            ResumeCountDown();
        }
    }
    
    /// <summary>
    /// Moves the window forward by the paused span. If the pause began at 09:00 with the end at
    /// 11:00, deltaTime is 7200; resuming at 15:00 sets the end to 17:00. Because isPause is
    /// cleared, a second call does nothing.
    /// </summary>
    public void ResumeCountDown()
    {
        if (isPause && startTime != null && endTime != null)
        {
            serverTime = SFSConnector.GetCurrentServerTime();
            int deltaTime = (int) ((DateTime) endTime).Subtract((DateTime)startTime).TotalSeconds;
            startTime = serverTime;
            endTime = startTime.Value.AddSeconds(deltaTime);
            isPause = false;
            CountDownUpgradingTime(true);
            StartCountDown();
        }
    }

    /// <summary>
    /// The status button shows only on the player's own non-fight screen, when the building is
    /// idle, unselected and not researching, and some unit is below max level. The background is
    /// resized to fit the localized text.
    /// </summary>
    public override void ShowStatus()
    {
        allUnitsMaxLevel = CheckAllUnitsAreMaxLevel();
        if (Director.Instance.currentScreen as FightScreen != null || Director.Instance.currentScreen is ViewOtherScreen
            || isUpgrading == true || isNewBuilding == true || startBuildTime != null || IsSelected()
            || upgradingSpell != null || upgradingSoldier != null || isDestroyed == true
            || allUnitsMaxLevel == true)
        {
            HideStatus();
        }
        else
        {
            StatusImage.Show();
            StatusImage.SetText(Localization.instance.Get("TextResearch"));
            Utils.ResizeTopStatusBackground(statusLabel.GetComponent<UILabel>(), statusBackground.GetComponent<UISprite>());
        }
    }

    /// <summary>
    /// Checks the field so hiding never spawns a button.
    /// </summary>
    public void HideStatus()
    {
		if(statusImage != null)
		{
		    StatusImage.Hide();	
		} 
    }

    /// <summary>
    /// Hides the status while the building is selected or moving and shows it again once placed.
    /// Placing also restarts the colour pulse if research is running. Other states change nothing.
    /// </summary>
    public override void SetStatusLabel(TileObject.State newState)
    {
        switch (newState)
        {
            case TileObject.State.SELECTING:
                HideStatus();
                break;

            case TileObject.State.MOVING:
                HideStatus();
                break;

            case TileObject.State.FINISH_MOVING:
                ShowStatus();
                break;

            case TileObject.State.PLACED:
                ShowStatus();
                if (isActiveLight)
                {
                    AnimateActive();
                }
                break;
        }
    }

    /// <summary>
    /// Returns null when no research is running; otherwise it writes the same four-entry order that
    /// SubInit reads, with times in yyyy/MM/dd HH:mm:ss form.
    /// </summary>
    public override Boomlagoon.JSON.JSONArray SubSave()
    {
        if (startTime != null && endTime != null)
        {
            Boomlagoon.JSON.JSONArray dataArr = new Boomlagoon.JSON.JSONArray();

            if (upgradingSpell != null)
            {
                dataArr.Add(upgradingSpell.type);
                dataArr.Add(upgradingSpell.level);
            }
            else if (upgradingSoldier != null)
            {
                dataArr.Add(upgradingSoldier.type);
                dataArr.Add(upgradingSoldier.level);
            }

            DateTime deltaTime;
            if (startTime != null)
            {
                deltaTime = (DateTime) startTime;
                dataArr.Add(deltaTime.ToString("yyyy/MM/dd HH:mm:ss"));
            }
            else
            {
                dataArr.Add("null");
            }

            if (endTime != null)
            {
                deltaTime = (DateTime) endTime;
                dataArr.Add(deltaTime.ToString("yyyy/MM/dd HH:mm:ss"));
            }
            else
            {
                dataArr.Add("null");
            }

            return dataArr;
        }

        return null;
    }
}

/*
 * Shows a prompt after a long play session. While the prompt is open, it checks every half second
 * how long it has been on screen. Past GameConstants.MAX_IDLE_TIME_ARE_YOU_THERE it records an
 * online check point, saves unless the game is in edit, viewing or replay mode, and then shows the
 * are-anybody-there popup. Tapping the button or the background stops the checks and closes the
 * prompt. It then either returns home from a viewed base or replay, or opens a human-confirm
 * popup. Init must run first, because it sets startTime and starts the checks that the other
 * methods cancel.
 */
using UnityEngine;

public class UIPopupPlayLongTime : Popup
{

    public UIButtonMessage continueBtn;

    public UIStretch stretchBackground;

    public UIButtonMessage btnBackground;

    /// <summary>
    /// Seconds since Init, measured with realtimeSinceStartup, which keeps counting even when
    /// Time.timeScale is zero.
    /// </summary>
    private float idleTime;

    private float startTime;

    public UIPopupPlayLongTime()
    {
    }

    public virtual bool ShouldShowDim()
    {
        return false;
    }

    public void Init()
    {
        base.transform.localPosition = new Vector3(45000f, 0f, 0f);
        this.continueBtn.target = base.gameObject;
        this.continueBtn.functionName = "Continue";
        this.btnBackground.target = base.gameObject;
        this.btnBackground.functionName = "Continue";
        this.startTime = Time.realtimeSinceStartup;
        // The first check runs 0.5 s after Init and then every 0.5 s until one of the CancelInvoke
        // calls stops it.
        this.InvokeRepeating("CheckIdleTime", 0.5f, 0.5f);
        UIManager.CONTINUE_AUTO_TAP_CHECK = false;
        this.stretchBackground.Reset();
        this.Open();
        if (TribeWarInOutTutorial.isRunning)
        {
            TribeWarInOutTutorial.Instance.Stop();
        }
    }

    private void CheckIdleTime()
    {
        this.idleTime = Time.realtimeSinceStartup - this.startTime;
        if (this.idleTime > GameConstants.MAX_IDLE_TIME_ARE_YOU_THERE)
        {
            AccountManager.SetCheckOnlinePoint(SFSConnector.GetCurrentServerTime());
            // Cancelled before saving so later ticks cannot start a second save and kick while the
            // first is still pending.
            base.CancelInvoke("CheckIdleTime");
            Debug.Log("Idle more than # seconds, user got kick");
            // In these modes there is no game data to save, so the kick popup is shown at once.
            if (Global.isEditMode || Global.isViewingOther || FightScreen.isReplay)
            {
                this.SaveAndKickCallback();
            }
            else
            {
                // The same callback is passed for both outcomes, so the player is shown the popup
                // whether the save succeeds or fails.
                Manager.gameData.SaveWithCallback(base.gameObject, "SaveAndKickCallback", "SaveAndKickCallback", false);
            }
        }
    }

    private void SaveAndKickCallback()
    {
        Director.Instance.DisplayAnyBodyTherePopup();
    }

    private void Continue()
    {
        // Stops the idle check so that a player who has answered is not kicked afterwards.
        base.CancelInvoke("CheckIdleTime");
        this.CloseNoAnimation(false, true, false);
        if (Global.isViewingOther || FightScreen.isReplay)
        {
            if (FightScreen.isReplay)
            {
                FightUIManager.Instance.EventReturnHome();
            }
            else
            {
                UIManager.Instance.ReturnHome();
            }
        }
        else
        {
            UIPopup.Instance.DisableDimFunction();
            UIPopup.Instance.SetContent(UIPopup.PopupType.HUMAN_CONFIRM, null, null);
        }
    }

    public override void HandleClosePopupCallback()
    {
        base.CancelInvoke("CheckIdleTime");
        base.HandleClosePopupCallback();
        UnityEngine.Object.Destroy(base.gameObject);
        // Clears UIPopup's reference to this object, which is destroyed above.
        UIPopup.Instance.popupPlayLongtime = null;
    }

    /// <summary>
    /// Left empty so the back button cannot dismiss the prompt; only Continue closes it.
    /// </summary>
    public override void ClosePopupByBtnBack()
    {
    }
}

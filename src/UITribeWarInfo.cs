/*
 * Runs the tribe war header panel. Open registers the singleton, saves the camera's starting x,
 * fills in tribe names and flags, and wires the two buttons to private handlers by name. It then
 * refreshes the status, player label, win bonus and battle counts from TribeWarManager.
 * ChangeWarStatus starts a 0.3 second repeating countdown measured from the match's server time.
 * When that countdown runs out, the war map is told to hold actions until the server answers. The
 * saved camera x bounds the chat panel slide, and Destroy has to be called to stop the repeating
 * countdown.
 */
using UnityEngine;
using Boomlagoon.JSON;

public class UITribeWarInfo : MonoBehaviour {
	public static UITribeWarInfo Instance {
		private set;
		get;
	}
	public UILabel myTribeName;
	public UILabel enemyTribeName;
	public UILabel statusLabel;
	public UISprite myTribeFlagSprite;
	public UISprite enemyTribeFlagSprite;
	public UILabel	prepareTimeLabel;
	public UIButtonMessage btnWarStats;
	public UILabel homeStarNumber;
	public UILabel enemyStarNumber;
	public UILabel homeBattleNumber;
	public UILabel enemyBattleNumber;
	public UIProgressBar homeStarProgressBar;
	public UIProgressBar enemyStarProgressBar;
	public UILabel playerStatus;
	public GameObject battleInfo;
	public UIAnchor tribewarInfoAnchor;
	public GameObject warWinBonus;
	public UILabel lblGoldBonusValue;
	public UILabel lblWarterBonusValue;
	public UILabel lblOilBonusValue;
	public UIButtonMessage btnWarResult;
	public UILabel labelWarWinBonus;
	public Camera camera;

	private int prepareTimeSeconds;
	private int maximumStar;
	private int currentHomeStar;
	private int currentEnemyStar;
	private int maximumBattle;
	private int currentHomeBattle;
	private int currentEnemyBattle;
	
	/// <summary>
	/// -1 means the camera x has not been saved yet. Only the first Open stores it, so later calls
	/// keep the slide limits tied to the original camera position.
	/// </summary>
	float tempCameraPosX = -1;

	public void Open() {
		Instance = this;
		
		if (tempCameraPosX == -1) {
			tempCameraPosX = camera.transform.localPosition.x;
		}

		myTribeName.text = Utils.ChatUnescape(AccountManager.clanName);
		enemyTribeName.text = Utils.ChatUnescape(TribeWarManager.Instance.matched_clan_name);
		myTribeFlagSprite.spriteName = UIClanContent.GetFlagSpriteName(AccountManager.clanSymbol);
		enemyTribeFlagSprite.spriteName = UIClanContent.GetFlagSpriteName(TribeWarManager.Instance.matched_clan_symbol);
		// UIButtonMessage calls its handler by method name on the target object, so renaming
		// EventWarStats or EventShowWarResultPopup quietly disconnects these buttons.
		btnWarStats.target = gameObject;
		btnWarStats.functionName = "EventWarStats";
		
		btnWarResult.target = gameObject;
		btnWarResult.functionName = "EventShowWarResultPopup";
		
		HandlePlayerStatusLabel();
		HandeWarWinBonusGameObject();
		
		// A local x of 0 is taken to mean the bonus panel has not been anchored yet.
		if(warWinBonus.transform.localPosition.x == 0)
			warWinBonus.GetComponent<UIAnchor>().Init();
	
		ChangeWarStatus();
	
		// init war info
		maximumStar = TribeWarManager.Instance.warSize * 3;
		// Each member counts for 3 stars and 2 attacks, so a warSize of 10 gives maximums of 30
		// stars and 20 battles. UpdateBattleInfo below depends on these values being set first.
		maximumBattle = TribeWarManager.Instance.warSize * 2;

		if(!TribeWarManager.Instance.isViewingOldWar)
			NGUITools.SetActive(UITribeWarMap.Instance.btnCurrentWar.gameObject, false);

		UpdateBattleInfo();
		ReInitAnchor();
	}

	public void UpdateBattleInfo() {
		// calculate
		currentHomeBattle = TribeWarManager.Instance.CalculateAttackUsed(false);
		currentEnemyBattle = TribeWarManager.Instance.CalculateAttackUsed(true);

		// warLogs holds each clan's star total under that clan's id.
		currentHomeStar = TribeWarManager.Instance.warLogs.GetInt(AccountManager.clanId);
		currentEnemyStar = TribeWarManager.Instance.warLogs.GetInt(TribeWarManager.Instance.matched_clan_id);
		
		// set progress bar
		homeStarProgressBar.value =  Utils.GetBarWidth(currentHomeStar, maximumStar );
		enemyStarProgressBar.value =  Utils.GetBarWidth(currentEnemyStar, maximumStar );
		
		// set number
		homeStarNumber.text = currentHomeStar.ToString();
		enemyStarNumber.text = currentEnemyStar.ToString();
		
		// The text shows used attacks against the maximum, for example 7/20.
		homeBattleNumber.text = currentHomeBattle + "/" + maximumBattle;
		enemyBattleNumber.text = currentEnemyBattle + "/" + maximumBattle;
	}

	public void ChangeWarStatus() {
		// The IsInvoking check stops repeated status changes from stacking several countdown
		// timers.
		if(!IsInvoking("UpdatePrepareTime"))
			InvokeRepeating("UpdatePrepareTime", 0f, 0.3f);
		
		if(TribeWarManager.Instance.warStatus == TribeWarStatus.PREPARATION) {
			statusLabel.text = Localization.instance.Get("Preparation_Day");
			NGUITools.SetActive(battleInfo, false);
		}
		else if(TribeWarManager.Instance.warStatus == TribeWarStatus.BATTLE) {
			statusLabel.text = Localization.instance.Get("Battle_Day");
			NGUITools.SetActive(battleInfo, true);
		}
		else if(TribeWarManager.Instance.warStatus == TribeWarStatus.OVERDUE) {
			statusLabel.text = Localization.instance.Get("War_End");
			NGUITools.SetActive(battleInfo, true);
			// After the war has ended there is nothing left to count down, so the timer is stopped
			// and its label cleared.
			CancelInvoke("UpdatePrepareTime");
			prepareTimeLabel.text = string.Empty;
		}
	}

	private void UpdatePrepareTime() {
		// During preparation the countdown targets the end of preparation. In any other phase it
		// targets the end of battle day. Both are measured from matched_server_time, which must
		// have a value because .Value is read.
		if(TribeWarManager.Instance.warStatus == TribeWarStatus.PREPARATION)
			prepareTimeSeconds = TribeWarManager.Instance.totalPrepareTime;
		else
			prepareTimeSeconds = TribeWarManager.Instance.totalPrepareTime + TribeWarManager.Instance.totalBattleDayTime;
		
		// Elapsed seconds are rounded up. For example, with 3600 seconds of preparation and 100.2
		// seconds elapsed, Ceil gives 101, so 3499 seconds remain.
		int remainPrepareTime = prepareTimeSeconds - (int)Mathf.Ceil((float)(SFSConnector.GetCurrentServerTime() - TribeWarManager.Instance.matched_server_time.Value).TotalSeconds);
		
		if(remainPrepareTime > 0) {
			prepareTimeLabel.text = Utils.GetTime(remainPrepareTime, 2);
			CheckShouldStopAction(false);
		}
		else {
			prepareTimeLabel.text = string.Empty;
			CheckShouldStopAction(true);
			// Once the countdown reaches zero, the timer is cancelled so the stop check runs only
			// once.
			CancelInvoke("UpdatePrepareTime");
		}
	}
	
	/// <summary>
	/// This does nothing when no war map exists. The map is held only when the countdown has ended
	/// while the status still says PREPARATION or BATTLE, meaning local time has passed the phase
	/// end before the server has switched phases. In that case a running tutorial on an open map is
	/// ended, the map re-enabled and the tutorial object destroyed. Every other case clears the
	/// hold.
	/// </summary>
	private void CheckShouldStopAction(bool countdownStopped) {
		if(UITribeWarMap.Instance != null) {
			if(countdownStopped) {
				if(TribeWarManager.Instance.warStatus == TribeWarStatus.PREPARATION || TribeWarManager.Instance.warStatus == TribeWarStatus.BATTLE) {
					if (TribeWarTutorial.isRunning && UITribeWarMap.Instance.IsOpen()) {
						TribeWarTutorial.isRunning = false;
						TribeWarTutorial.Instance.EnableUIWarMap(true);
	
						DestroyImmediate(TribeWarTutorial.Instance.gameObject);
					}
					UITribeWarMap.Instance.stopActionWaitForServer = true;
				}
				else {
					UITribeWarMap.Instance.stopActionWaitForServer = false;
				}
			}
			else {
				UITribeWarMap.Instance.stopActionWaitForServer = false;
			}
		}
	}
	
	public void HandlePlayerStatusLabel() {
		// The spectator label takes priority over the battle-day count of attacks the current user
		// has left.
		if(UITribeWarMap.IsSpectator()) {
			NGUITools.SetActive(playerStatus.gameObject, true);
			playerStatus.text = Localization.instance.Get("Label_War_Spectator");
		}
		else if(TribeWarManager.Instance.warStatus == TribeWarStatus.BATTLE) {
			NGUITools.SetActive(playerStatus.gameObject, true);
			
			int remainAttack = TribeWarManager.Instance.CalculateAttackRemaining(AccountManager.userId);
			playerStatus.text = StringProcessor.GetProcessString("Attack_Remain",
			                                                     new string[] {"count"},
			                                                     new string[] {remainAttack.ToString()});
		}
		else {
			NGUITools.SetActive(playerStatus.gameObject, false);
		}
	}
	
	public void HandeWarWinBonusGameObject() {
		if(!UITribeWarMap.IsSpectator()) {
			if(TribeWarManager.Instance.warStatus == TribeWarStatus.BATTLE) {
				NGUITools.SetActive(warWinBonus, true);
				// Arabic text gets a wider label: 450 instead of 381.
				if (Localization.instance.currentLanguage == "Arab")
				{
					labelWarWinBonus.width = 450;
				}
				else
				{
					labelWarWinBonus.width = 381;
				}
			}
			else { 
				NGUITools.SetActive(warWinBonus, false);
			}
			// Non-spectators always get the bonus values filled in, even when the panel is hidden
			// outside battle day.
			SetWarWinBonusValue();
		}
		else {
			NGUITools.SetActive(warWinBonus, false);
		}
	}
		
	public void SetWarWinBonusValue() {
		JSONObject bonusObject = TribeWarManager.Instance.CalculateWarWinBonus();
			
		// N0 formats with thousands separators and no decimals, so 1234567 becomes 1,234,567 in a
		// culture that uses commas.
		lblGoldBonusValue.text = bonusObject.GetInt("gold").ToString("N0");
		lblWarterBonusValue.text = bonusObject.GetInt("water").ToString("N0");
		lblOilBonusValue.text = bonusObject.GetInt("oil").ToString("N0");
		
	}
	
	private void EventWarStats() {
        // Ignored while the result popup is open or the tutorial is running. The donate panel is
        // closed before the war popup opens.
        if (UIPopup.Instance.IsPopupOpen(UIPopup.PopupType.TRIBE_WAR_RESULT) || TribeWarTutorial.isRunning) {
			return;
		}

        if (UITribeWarDonate.Instance != null)
        {
            UITribeWarDonate.Instance.EventClose();
        }

        UIPopup.Instance.SetContent(UIPopup.PopupType.TRIBE_WAR, null, null);
	}
	
	private void EventShowWarResultPopup() {
		// Both steps are skipped while a popup animation is playing.
		if(UIPopupTribeSelectFriendly.Instance.isActive && !Global.isAnimatingPopup) {
			//hide the popup select friend
			UIPopupTribeSelectFriendly.Instance.CloseUI();
		}
		if(UITribeWarMap.Instance != null && !Global.isAnimatingPopup) {
			NGUITools.SetActive(UITribeWarMap.Instance.btnCurrentWar.gameObject, false);
			UITribeWarMap.Instance.ShowWarResult();
		}
	}
	
	public void MovingChatPanel(Vector3 delta, float pixelSizeAdjustment )
	{
		// The camera moves opposite to the drag, scaled by pixelSizeAdjustment, and is clamped
		// between the saved x and 205 beyond it. For example, starting at 0 with delta.x of -100
		// and an adjustment of 1.5 gives 150. A second identical drag would give 300, which is
		// clamped to 205.
		Vector3 temp = new Vector3(-delta.x * pixelSizeAdjustment + camera.transform.localPosition.x, camera.transform.localPosition.y, camera.transform.localPosition.z);
		
		if(temp.x < tempCameraPosX) {
			temp.Set(tempCameraPosX, camera.transform.localPosition.y, camera.transform.localPosition.z);
		}
		if(temp.x > tempCameraPosX + 205) {
			temp.Set(tempCameraPosX + 205, camera.transform.localPosition.y, camera.transform.localPosition.z);
		}
		
		camera.transform.localPosition = temp;
	}
	
	public void MoveInstanlyChatpanel(bool isMax, float timeToOpen ) {
		// isMax animates back to the saved x. Otherwise the camera animates to the far limit, 205
		// past it.
		if(isMax)
			LeanTween.moveLocal(camera.gameObject, new Vector3(tempCameraPosX, camera.transform.localPosition.y, camera.transform.localPosition.z), timeToOpen);
		else
			LeanTween.moveLocal(camera.gameObject, new Vector3(tempCameraPosX + 205, camera.transform.localPosition.y, camera.transform.localPosition.z), timeToOpen);
	}

	public void ReInitAnchor() {
		tribewarInfoAnchor.Init();
		// After anchoring, x is forced back to 0 while y and z keep the anchored values.
		tribewarInfoAnchor.transform.localPosition =  new Vector3(0, tribewarInfoAnchor.transform.localPosition.y, tribewarInfoAnchor.transform.localPosition.z);
	}

	public void Destroy() {
		CancelInvoke("UpdatePrepareTime");
	}
}

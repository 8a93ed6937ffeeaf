using System;
using System.Collections.Generic;
using Boomlagoon.JSON;
using UnityEngine;

// A barrack (normal or dark): trains the queued troops one after another, each taking its unit's training time, and
// sends each trained troop to the army camps while they have room; training pauses while they are full until
// ResumeTraining. crtCapacity is the housing space of the troops queued, up to the barrack's maxUnitQueue. Its popup
// (UIPopupTrainTroops, "CreateUnitPanel") shows the troops it trains, the queue and the price of finishing it now.
public class BaseBarrack : BuildingAnimation {
	public int crtCapacity;
	protected bool isTrainingPaused;
	public List<int> trainingQueue = new List<int>();
	// When the first queued troop started training.
	private DateTime trainingStartTime;

	protected virtual SoldierReference.UnitType[] Units { get { return SoldierReference.barrackUnits; } }

	public override void PrepareAfterInit() {
		base.PrepareAfterInit();
		if (!UnitTrainingManager.listBarracks.Contains(this)) {
			UnitTrainingManager.listBarracks.Add(this);
		}
	}

	public void ResumeTraining() {
		isTrainingPaused = crtCapacity > 0 && Director.Instance.currentScreen.FreeArmyCampSpace() <= 0;
	}

	public override void SetButtonsInfo() {
		base.SetButtonsInfo();
		if (!Global.isViewingOther) {
			if (level < reference.maxLevel) {
				uiObjectInfo.Add(UIObjectInfo.ButtonType.UPGRADE_ELIXIR);
			}
			uiObjectInfo.Add(UIObjectInfo.ButtonType.TRAIN_TROOPS);
		}
	}

	public override void SetInfoBarType() {
		infoBarTypes.Add(UIPopupInfo.BarType.TRAINING_CAPACITY);
		infoBarTypes.Add(UIPopupInfo.BarType.HIT_POINT);
	}

	static SoldierLevelReference LevelOf(int type) {
		return SoldierLevelReference.Get(type, UnitTrainingManager.GetUnitLevel(type));
	}

	static HUDUser.UseResource CostType(SoldierLevelReference r) {
		return r.trainingCostDarkElixir > 0 ? HUDUser.UseResource.DARK_WATER : HUDUser.UseResource.WATER;
	}

	static int Cost(SoldierLevelReference r) {
		return r.trainingCostDarkElixir > 0 ? r.trainingCostDarkElixir : r.trainingCostElixir;
	}

	private double FirstLeftSeconds() {
		if (trainingQueue.Count == 0) {
			return 0d;
		}
		return Math.Max(0d, SoldierReference.Get(trainingQueue[0]).trainingTimeSeconds - (SFSConnector.GetCurrentServerTime() - trainingStartTime).TotalSeconds);
	}

	public int TotalTimeLeftSeconds() {
		double total = FirstLeftSeconds();
		for (int i = 1; i < trainingQueue.Count; i++) {
			total += SoldierReference.Get(trainingQueue[i]).trainingTimeSeconds;
		}
		return (int)Math.Ceiling(total);
	}

	// Queues a troop that the barrack's level unlocks and whose housing space still fits, paying its training; false
	// when it cannot.
	public bool Train(int type) {
		SoldierLevelReference r = LevelOf(type);
		int space = SoldierReference.GetUnitHouseSpace(type);
		if (isUpgrading || !SoldierReference.Unlocked(type, level) || crtCapacity + space > reference.maxUnitQueue || !HUDUser.Instance.CanPurchase(CostType(r), Cost(r))) {
			return false;
		}
		HUDUser.Instance.DeductResource(CostType(r), Cost(r));
		if (trainingQueue.Count == 0) {
			trainingStartTime = SFSConnector.GetCurrentServerTime();
		}
		trainingQueue.Add(type);
		crtCapacity += space;
		GameData.EnableSaveGame();
		if (ChapterManager.Instance != null) ChapterManager.Instance.SendMessage("OnBarrackAddUnitToQueue", this, SendMessageOptions.DontRequireReceiver);
		return true;
	}

	// The first troop of the queue goes to the camps if they have room for it; else training pauses.
	private bool TrainFirst() {
		int type = trainingQueue[0], space = SoldierReference.GetUnitHouseSpace(type);
		if (Director.Instance.currentScreen.FreeArmyCampSpace() < space) {
			isTrainingPaused = true;
			return false;
		}
		trainingQueue.RemoveAt(0);
		crtCapacity -= space;
		Director.Instance.currentScreen.AddTroop(type, 0, transform.position, transform.position, false, true);
		GameData.EnableSaveGame();
		return true;
	}

	// The whole queue trained at once, as far as the camps have room (paid with gems by the popup).
	public void FinishNow() {
		while (trainingQueue.Count > 0 && TrainFirst()) {
		}
		trainingStartTime = SFSConnector.GetCurrentServerTime();
		if (ChapterManager.Instance != null) ChapterManager.Instance.SendMessage("OnBarrackFinishTraining", this, SendMessageOptions.DontRequireReceiver);
	}

	protected override void DoUpdate(float elapsedSeconds) {
		base.DoUpdate(elapsedSeconds);
		while (trainingQueue.Count > 0 && !isTrainingPaused && FirstLeftSeconds() <= 0d) {
			int seconds = SoldierReference.Get(trainingQueue[0]).trainingTimeSeconds;
			if (!TrainFirst()) {
				break;
			}
			trainingStartTime = trainingStartTime.AddSeconds(seconds);
		}
		if (UIPopupTrainTroops.selectedTile == this && UIPopup.Instance != null && UIPopup.Instance.IsPopupOpen(UIPopup.PopupType.TRAIN_TROOPS)) {
			SetTrainingPopupContent();
		}
	}

	// The popup's troops (a tap queues one; greyed out while locked), the queued space over the barrack's and the
	// time and gems to finish.
	public override void SetTrainingPopupContent() {
		Transform panel = UIPopup.Instance.popupTrainTroops.transform.Find("CreateUnitPanel");
		for (int i = 0; i < Units.Length; i++) {
			int type = (int)Units[i];
			Transform icon = panel.Find("BarrackUnitList/" + i.ToString("00") + "_" + type);
			UIButtonMessage button = icon.GetComponent<UIButtonMessage>();
			button.target = UIPopup.Instance.popupTrainTroops;
			button.functionName = "EventTrainUnit";
			button.inputParams = new object[] { type };
			bool unlocked = SoldierReference.Unlocked(type, level);
			NGUITools.SetActive(icon.Find("MatchRequire").gameObject, unlocked);
			icon.Find("Price").GetComponent<UILabel>().text = Cost(LevelOf(type)).ToString("N0");
			int queued = trainingQueue.FindAll(t => t == type).Count;
			icon.Find("Num").GetComponent<UILabel>().text = queued > 0 ? queued + "x" : string.Empty;
		}
		panel.Find("Top/CapacityLabel").GetComponent<UILabel>().text = crtCapacity + "/" + reference.maxUnitQueue;
		panel.Find("Top/TopRight/TotalTimeLabel").GetComponent<UILabel>().text = Utils.GetTime(TotalTimeLeftSeconds(), 2);
		panel.Find("Top/TopRight/BtnFinishtraining/Label").GetComponent<UILabel>().text = UIShop.CalcTimeToGem(TotalTimeLeftSeconds()).ToString();
	}

	// The queue is saved as the training start time followed by the queued troop types.
	public override JSONArray SubSave() {
		JSONArray data = new JSONArray();
		data.Add(trainingStartTime.ToString("yyyy/MM/dd HH:mm:ss"));
		foreach (int type in trainingQueue) {
			data.Add(type);
		}
		return data;
	}

	public override void SubInit(JSONArray specialData) {
		trainingQueue.Clear();
		crtCapacity = 0;
		if (specialData == null || specialData.Length == 0) {
			return;
		}
		DateTime.TryParseExact(specialData[0].Str, "yyyy/MM/dd HH:mm:ss", null, System.Globalization.DateTimeStyles.None, out trainingStartTime);
		for (int i = 1; i < specialData.Length; i++) {
			int type = (int)specialData[i].Number;
			trainingQueue.Add(type);
			crtCapacity += SoldierReference.GetUnitHouseSpace(type);
		}
	}
}

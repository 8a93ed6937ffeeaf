using System;
using System.Collections.Generic;
using UnityEngine;
using Boomlagoon.JSON;

// The spell factory: brews the queued spells one after another, each taking its spell's
// createTimeMin; a brewed spell goes to the village's ready spells while there is room (the
// factory's level is the number of spells it can hold). The create-spells popup hands it its
// labels and progress bar to keep up to date.
public class SpellFactory : BuildingAnimation {
	public List<SpellLevelReference> creatingSpellQueue = new List<SpellLevelReference>();
	public UILabel totalTimeLabel;
	public UILabel creatingTimeLabel;
	public UISlider creatingProgressImage;
	public UITweener popupTween;
	// When the first queued spell started brewing.
	private DateTime creatingStartTime;

	private double CreateMs(SpellLevelReference r) {
		SpellReference s = SpellReference.Get(r.type);
		return s != null ? s.createTimeMin * 60000d : 0d;
	}

	private double FirstLeftMs() {
		if (creatingSpellQueue.Count == 0) {
			return 0d;
		}
		return Math.Max(0d, CreateMs(creatingSpellQueue[0]) - (SFSConnector.GetCurrentServerTime() - creatingStartTime).TotalMilliseconds);
	}

	// Milliseconds until the whole queue is brewed.
	public double totalTimeLeftSecond {
		get {
			double total = FirstLeftMs();
			for (int i = 1; i < creatingSpellQueue.Count; i++) {
				total += CreateMs(creatingSpellQueue[i]);
			}
			return total;
		}
	}

	public int CountReadySpell() {
		int count = 0;
		for (int t = (int)SpellReference.Type.LIGHTNING; t <= (int)SpellReference.Type.FREEZE; t++) {
			count += UnitTrainingManager.GetUnit(t);
		}
		return count;
	}

	public int CountCreatingSpell() {
		return creatingSpellQueue.Count;
	}

	public int GetSpellIndex(int spellType) {
		return spellType - (int)SpellReference.Type.LIGHTNING;
	}

	public int GetNumCreatingSpell(int spellIndex) {
		int count = 0;
		foreach (SpellLevelReference r in creatingSpellQueue) {
			if (GetSpellIndex(r.type) == spellIndex) {
				count++;
			}
		}
		return count;
	}

	public bool AlreadyInQueue(SpellLevelReference spell) {
		return GetNumCreatingSpell(GetSpellIndex(spell.type)) > 0;
	}

	public void AddSpellToQueue(SpellLevelReference spell) {
		if (creatingSpellQueue.Count == 0) {
			creatingStartTime = SFSConnector.GetCurrentServerTime();
		}
		creatingSpellQueue.Add(spell);
		GameData.EnableSaveGame();
	}

	// Takes the last queued spell of that type; cancelling the one brewing restarts the next.
	public void RemoveSpellFromQueue(SpellLevelReference spell) {
		int index = creatingSpellQueue.FindLastIndex(r => r.type == spell.type);
		if (index < 0) {
			return;
		}
		creatingSpellQueue.RemoveAt(index);
		if (index == 0) {
			creatingStartTime = SFSConnector.GetCurrentServerTime();
		}
		GameData.EnableSaveGame();
	}

	// A finished laboratory upgrade brews the queued spells of that type at the new level.
	public void ChangeListCreatingSpell(SpellLevelReference upgraded) {
		for (int i = 0; i < creatingSpellQueue.Count; i++) {
			if (creatingSpellQueue[i].type == upgraded.type) {
				creatingSpellQueue[i] = upgraded;
			}
		}
	}

	// Brews every queued spell at once (paid with gems by the popup).
	public void FinishNow() {
		while (creatingSpellQueue.Count > 0 && CountReadySpell() < level) {
			Director.Instance.currentScreen.AddSpell(creatingSpellQueue[0].type);
			creatingSpellQueue.RemoveAt(0);
		}
		creatingStartTime = SFSConnector.GetCurrentServerTime();
		GameData.EnableSaveGame();
		UpdateProgress();
	}

	protected override void DoUpdate(float elapsedSeconds) {
		base.DoUpdate(elapsedSeconds);
		if (creatingSpellQueue.Count > 0 && FirstLeftMs() <= 0d && CountReadySpell() < level) {
			Director.Instance.currentScreen.AddSpell(creatingSpellQueue[0].type);
			creatingSpellQueue.RemoveAt(0);
			creatingStartTime = SFSConnector.GetCurrentServerTime();
			GameData.EnableSaveGame();
		}
		if (totalTimeLabel != null) {
			UpdateProgress();
		}
	}

	public void UpdateProgress() {
		if (totalTimeLabel != null) {
			totalTimeLabel.text = Utils.GetTime((int)(totalTimeLeftSecond / 1000d), 2);
		}
		if (creatingTimeLabel != null) {
			creatingTimeLabel.text = Utils.GetTime((int)(FirstLeftMs() / 1000d), 2);
		}
		if (creatingProgressImage != null && creatingSpellQueue.Count > 0) {
			double all = CreateMs(creatingSpellQueue[0]);
			creatingProgressImage.sliderValue = all > 0 ? (float)(1d - FirstLeftMs() / all) : 1f;
		}
	}

	// The queue is saved as the brewing start time followed by the queued spell types.
	public override JSONArray SubSave() {
		JSONArray data = new JSONArray();
		data.Add(creatingStartTime.ToString("yyyy/MM/dd HH:mm:ss"));
		foreach (SpellLevelReference r in creatingSpellQueue) {
			data.Add(r.type);
		}
		return data;
	}

	public override void SubInit(JSONArray specialData) {
		creatingSpellQueue.Clear();
		if (specialData == null || specialData.Length == 0) {
			return;
		}
		DateTime.TryParseExact(specialData[0].Str, "yyyy/MM/dd HH:mm:ss", null, System.Globalization.DateTimeStyles.None, out creatingStartTime);
		for (int i = 1; i < specialData.Length; i++) {
			int t = (int)specialData[i].Number;
			SpellLevelReference r = SpellLevelReference.Get(t, UnitTrainingManager.GetUnitLevel(t));
			if (r != null) {
				creatingSpellQueue.Add(r);
			}
		}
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
		infoBarTypes.Add(UIPopupInfo.BarType.SPELL_CAP);
		infoBarTypes.Add(UIPopupInfo.BarType.HIT_POINT);
	}
}

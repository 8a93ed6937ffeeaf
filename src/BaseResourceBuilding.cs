using System;
using System.Collections.Generic;
using UnityEngine;
using Boomlagoon.JSON;

// A mine, collector or drill: produces its resource at productionRate an hour from
// startProcedureTime up to its capacity (twice as fast while boosted); a tap collects what it
// holds into the player's storage, as much as the storage can take.
public class BaseResourceBuilding : BuildingAnimation {
	public HUDUser.UseResource resourceType;
	public bool isCountDownBoost;
	// Shown over a building once it holds this share of its capacity.
	private const float COLLECT_MARK_RATIO = 0.01f;
	private static List<BaseResourceBuilding> resourceBuildings = new List<BaseResourceBuilding>();
	private bool isCollectMarkShown;

	public override void PrepareAfterInit() {
		base.PrepareAfterInit();
		if (!resourceBuildings.Contains(this)) {
			resourceBuildings.Add(this);
		}
	}

	void OnDestroy() {
		resourceBuildings.Remove(this);
	}

	public override void InitResourceBuilding(bool isReload = false) {
		if (startProcedureTime == null || !isReload) {
			startProcedureTime = SFSConnector.GetCurrentServerTime();
		}
		UpdateCapacity();
	}

	public override void StopProcedure() {
		UpdateCapacity();
		startProcedureTime = null;
	}

	private void UpdateCapacity() {
		if (startProcedureTime == null || !canProcedure || reference == null) {
			return;
		}
		double hours = (SFSConnector.GetCurrentServerTime() - startProcedureTime.Value).TotalHours;
		currentCapacity = Mathf.Min(reference.capacity, (int)(hours * reference.productionRate * (isCountDownBoost ? 2 : 1)));
	}

	// Moves the start of production on so the building holds the stolen amount less.
	public void UpdateProcedureTimeAfterSteal(int stolen) {
		if (startProcedureTime != null && reference.productionRate > 0) {
			startProcedureTime = startProcedureTime.Value.AddHours((double)stolen / reference.productionRate);
		}
	}

	protected override void DoUpdate(float elapsedSeconds) {
		base.DoUpdate(elapsedSeconds);
		if (!Global.isOnFightScreen) {
			UpdateCapacity();
			bool show = PassCollectMarkPoint();
			if (show != isCollectMarkShown) {
				ShowHideCollectMarkPoint();
			}
		}
	}

	public override bool PassCollectMarkPoint() {
		return reference != null && currentCapacity > 0 && currentCapacity >= reference.capacity * COLLECT_MARK_RATIO;
	}

	public override void ShowHideCollectMarkPoint(bool shouldFade = true) {
		isCollectMarkShown = PassCollectMarkPoint() && !Global.isEditMode;
	}

	private static int FreeStorage(HUDUser.UseResource type) {
		switch (type) {
		case HUDUser.UseResource.GOLD: return HUDUser.Instance.GetMaxGoldCapacity() - HUDUser.Instance.GetGold();
		case HUDUser.UseResource.WATER: return HUDUser.Instance.GetMaxWaterCapacity() - HUDUser.Instance.GetWater();
		default: return HUDUser.Instance.GetMaxDarkWaterCapacity() - HUDUser.Instance.GetDarkWater();
		}
	}

	// Moves what the building holds into storage; what does not fit stays in the building.
	public override void CollectResource() {
		UpdateCapacity();
		int amount = Mathf.Min(currentCapacity, Mathf.Max(0, FreeStorage(resourceType)));
		if (amount > 0) {
			HUDUser.Instance.AddResource(resourceType, amount);
			currentCapacity -= amount;
			startProcedureTime = SFSConnector.GetCurrentServerTime();
			if (reference.productionRate > 0) {
				startProcedureTime = startProcedureTime.Value.AddHours(-(double)currentCapacity / reference.productionRate);
			}
			GameData.EnableSaveGame();
		}
		ShowHideCollectMarkPoint();
	}

	// Collect buttons of the selected building follow whether its storage has room.
	public static void CheckCollectResourceButton(HUDUser.UseResource type) {
		foreach (BaseResourceBuilding b in resourceBuildings) {
			if (b.resourceType == type && b.IsSelected()) {
				if (FreeStorage(type) > 0) {
					b.EnableButtonCollect();
				} else {
					b.DisableButtonCollect();
				}
			}
		}
	}

	public static void CheckCollectResourceButton() {
		CheckCollectResourceButton(HUDUser.UseResource.GOLD);
		CheckCollectResourceButton(HUDUser.UseResource.WATER);
		CheckCollectResourceButton(HUDUser.UseResource.DARK_WATER);
	}

	public static void ShowCollectButtons() {
		foreach (BaseResourceBuilding b in resourceBuildings) {
			b.ShowHideCollectMarkPoint();
		}
	}

	public static void HideCollectButtons() {
		foreach (BaseResourceBuilding b in resourceBuildings) {
			b.isCollectMarkShown = false;
		}
	}

	// Production start and boost are kept as special data.
	public override JSONArray SubSave() {
		JSONArray data = new JSONArray();
		data.Add(startProcedureTime == null ? "null" : startProcedureTime.Value.ToString("yyyy/MM/dd HH:mm:ss"));
		data.Add(isCountDownBoost);
		return data;
	}

	public override void SubInit(JSONArray specialData) {
		DateTime time;
		if (specialData != null && specialData.Length > 0 && DateTime.TryParseExact(specialData[0].Str, "yyyy/MM/dd HH:mm:ss", null, System.Globalization.DateTimeStyles.None, out time)) {
			startProcedureTime = time;
			isCountDownBoost = specialData.Length > 1 && specialData[1].Boolean;
		}
	}
}

using System;
using System.Collections.Generic;
using UnityEngine;
using Boomlagoon.JSON;

// The clan castle: holds the troops clan mates donate ({"cap", "occupied", "units": [{"type",
// "level", "num"}]}), the war bonus the clan earned, and the time of the last troop request.
public class ClanCastle : BuildingAnimation {
	public class Unit {
		public int unitType;
		public int unitLevel;
		public int quantity;

		public Unit(int type, int level, int num) {
			unitType = type;
			unitLevel = level;
			quantity = num;
		}
	}

	// Seconds between two troop requests.
	public const int REQUEST_TROOP_COOLDOWN = 1200;
	// Tiles from the castle within which an attacker brings its troops out.
	const float TROOP_RELEASE_RANGE = 12f;

	public static List<Unit> units = new List<Unit>();
	public static int clanCapacity;
	public static int occupiedCapacity;
	public static int warGold, warWater, warOil;
	public static DateTime? requestTroopStartTime;
	public static bool shouldUpdateClanCastleBuilt;
	// War bonus taken from an opponent's castle in the current fight.
	private static int deductGold, deductWater, deductOil;
	private int collectedGold, collectedWater, collectedOil;
	private int clanSymbol = -1;

	public static void LoadData(JSONObject data, bool isOpponent = false) {
		units.Clear();
		clanCapacity = data.GetInt("cap");
		JSONArray arr = data.GetArray("units");
		int occupied = 0;
		for (int i = 0; arr != null && i < arr.Length; i++) {
			JSONObject u = arr[i].Obj;
			units.Add(new Unit(u.GetInt("type"), u.GetInt("level"), u.GetInt("num")));
			occupied += SoldierReference.GetUnitHouseSpace(u.GetInt("type")) * u.GetInt("num");
		}
		occupiedCapacity = data.ContainsKey("occupied") ? data.GetInt("occupied") : occupied;
		if (!isOpponent && !Global.isViewingOther) {
			MapTemporaryUnit();   // the player's own castle is the fight's clan troop slot
		}
	}

	public static void LoadDonateUnitData(JSONObject data) {
		LoadData(data);
	}

	public static JSONObject Save() {
		JSONObject data = new JSONObject();
		JSONArray arr = new JSONArray();
		foreach (Unit u in units) {
			if (u.quantity > 0) {
				JSONObject o = new JSONObject();
				o.Add("type", u.unitType);
				o.Add("level", u.unitLevel);
				o.Add("num", u.quantity);
				arr.Add(o);
			}
		}
		data.Add("cap", clanCapacity);
		data.Add("occupied", occupiedCapacity);
		data.Add("units", arr);
		return data;
	}

	// Hands the castle's troops to the fight as the clan troop slot.
	public static void MapTemporaryUnit() {
		UnitTrainingManager.clanUnits = units.ToArray();
		List<int> exist = new List<int>();
		for (int i = 0; i < units.Count; i++) {
			if (units[i].quantity > 0) {
				exist.Add(i + 1);
			}
		}
		UnitTrainingManager.existClanUnits = exist.ToArray();
	}

	// A troop a clan mate donated, taken in.
	public static void AddUnit(int type, int level) {
		Unit unit = units.Find(u => u.unitType == type && u.unitLevel == level);
		if (unit == null) {
			units.Add(new Unit(type, level, 1));
		} else {
			unit.quantity++;
		}
		occupiedCapacity += SoldierReference.GetUnitHouseSpace(type);
		MapTemporaryUnit();
	}

	public static void RemoveUnit(int type, int level) {
		foreach (Unit u in units) {
			if (u.unitType == type && u.unitLevel == level && u.quantity > 0) {
				u.quantity--;
				occupiedCapacity = Mathf.Max(0, occupiedCapacity - SoldierReference.GetUnitHouseSpace(type));
				return;
			}
		}
	}

	// In a fight the castle's troops come out against the first attacker that comes within range.
	public override void AfterInitForDefensiveBuilding() {
		if (Director.Instance.IsFightScreen() && !FightScreen.isReplay) {
			InvokeRepeating("ReleaseTroops", 0.1f, 0.3f);
		}
	}

	void ReleaseTroops() {
		Vector3 castle = GetCenterTilePos();
		SoldierBaseObject attacker = Director.Instance.CurrentScreen.GetSoldierManager().SearchSoldierByTile(castle, 0, TROOP_RELEASE_RANGE, (int)SoldierReference.Unit.BOTH, false, false, false);
		if (attacker == null) {
			return;
		}
		CancelInvoke("ReleaseTroops");
		DefendUnitManager defenders = Director.Instance.CurrentScreen.GetDefendUnitManager();
		foreach (Unit u in units) {
			defenders.AddBatchUnit(castle, u.unitType, u.unitLevel, u.quantity, attacker);
		}
	}

	public static void ResetStaticVars() {
		units.Clear();
		clanCapacity = 0;
		occupiedCapacity = 0;
		deductGold = deductWater = deductOil = 0;
	}

	public static void ClearData() {
		ResetStaticVars();
		warGold = warWater = warOil = 0;
		requestTroopStartTime = null;
		shouldUpdateClanCastleBuilt = false;
	}

	// Seconds left before troops may be requested again.
	public static int GetRemainTimeToNextRequest() {
		if (requestTroopStartTime == null) {
			return 0;
		}
		double passed = (SFSConnector.GetCurrentServerTime() - requestTroopStartTime.Value).TotalSeconds;
		return Mathf.Max(0, REQUEST_TROOP_COOLDOWN - (int)passed);
	}

	// Joining a clan opens the castle to requests at once.
	public static void JoinClanSuccessed(string clanId) {
		requestTroopStartTime = null;
		if (ObjectManager.Instance != null && ObjectManager.Instance.clanCastle != null) {
			ObjectManager.Instance.clanCastle.ShowClanInfo(AccountManager.clanSymbol);
		}
	}

	// The war troops a scouted clan castle defends with.
	public static void UpdateWarTroops(JSONObject data) {
		if (data != null) {
			LoadData(data, true);
		}
	}

	public static void LoadWarBonus(JSONObject data) {
		warGold = data == null ? 0 : data.GetInt("gold");
		warWater = data == null ? 0 : data.GetInt("water");
		warOil = data == null ? 0 : data.GetInt("oil");
	}

	public static JSONObject SaveDeductWarBonusAfterBattle() {
		JSONObject data = new JSONObject();
		data.Add("gold", deductGold);
		data.Add("water", deductWater);
		data.Add("oil", deductOil);
		return data;
	}

	// The bonus a clan war added to this castle; what the castle already holds is collected.
	public void UpdateWarBonus(int gold, int water, int oil) {
		collectedGold += warGold;
		collectedWater += warWater;
		collectedOil += warOil;
		warGold = gold;
		warWater = water;
		warOil = oil;
	}

	public JSONObject SaveCollectedWarBonus() {
		JSONObject data = new JSONObject();
		data.Add("gold", collectedGold);
		data.Add("water", collectedWater);
		data.Add("oil", collectedOil);
		return data;
	}

	public void ClearCollectedWarBonus() {
		collectedGold = collectedWater = collectedOil = 0;
	}

	// In a fight the castle's war bonus is what can be looted from it.
	public void UpdateStorageForFight() {
		maxLootableCapacity = warGold + warWater + warOil;
		lootableCapacity = maxLootableCapacity;
		deductGold = deductWater = deductOil = 0;
	}

	public override void StealResource(int damage) {
		if (maxLootableCapacity <= 0) {
			return;
		}
		int loot = strength <= currentDamage ? lootableCapacity : Mathf.Min((int)(damage / strength * maxLootableCapacity), lootableCapacity);
		lootableCapacity -= loot;
		float share = (float)loot / maxLootableCapacity;
		deductGold += (int)(warGold * share);
		deductWater += (int)(warWater * share);
		deductOil += (int)(warOil * share);
	}

	// Shows the clan's symbol over the castle; -1 keeps the one shown.
	public void ShowClanInfo(int symbol, bool isChanged = true) {
		if (symbol >= 0 || isChanged) {
			clanSymbol = symbol;
		}
	}

	// The player's own castle, loaded or built: its level is the account's (the clan screens and the war base read it).
	public override void AddBuildingData(bool isReload) {
		base.AddBuildingData(isReload);
		if (Global.isOnGameScreen && !Global.isViewingOther) {
			AccountManager.currentClanCastleLevel = level;
			clanCapacity = reference.capacity;   // the room for donated troops
		}
	}

	// The castle's buttons: its info, the clan, and in a clan the troop request.
	public override void SetButtonsInfo() {
		base.SetButtonsInfo();
		uiObjectInfo.Add(UIObjectInfo.ButtonType.CLAN);
		if (AccountManager.HasJoinedClan()) {
			uiObjectInfo.Add(UIObjectInfo.ButtonType.REQUEST_TROOPS);
		}
	}

	public override void SetInfoBarType() {
		infoBarTypes.Add(UIPopupInfo.BarType.CLAN_TROOP_CAP);
		infoBarTypes.Add(UIPopupInfo.BarType.WAR_GOLD);
		infoBarTypes.Add(UIPopupInfo.BarType.WAR_WATER);
		infoBarTypes.Add(UIPopupInfo.BarType.WAR_DARK_WATER);
		infoBarTypes.Add(UIPopupInfo.BarType.HIT_POINT);
	}

}

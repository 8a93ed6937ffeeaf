/*
 * Troops are kept as a list of unit types; occupied space is the sum of each type's housing space,
 * and free space is the reference capacity minus that sum.
 */
using System.Collections.Generic;
using UnityEngine;

// An army camp: houses trained troops up to its capacity; the screens register it with the
// troop training when it is built.
public class ArmyCamp : BuildingAnimation {
	private List<int> troops = new List<int>();
	private bool isUnitHidden;

	public override void AddBuildingData(bool isReload) {
		// Registers only on a first load, so a reload does not register the camp twice.
		if (!isReload) {
			Director.Instance.currentScreen.RegisterArmyCamp(this);
		}
	}

	public override int GetNumUnit() {
		return troops.Count;
	}

	public override int OcuppiedCapacity() {
		int space = 0;
		foreach (int t in troops) {
			space += SoldierReference.GetUnitHouseSpace(t);
		}
		return space;
	}

	public override int FreeCapacity() {
		return reference.capacity - OcuppiedCapacity();
	}

	/// <summary>
	/// The positions are not used; only the type is recorded.
	/// </summary>
	public override void AddTroop(int unitType, Vector3 initPos, Vector3 addPos, bool isReload) {
		AddTroopData(unitType);
	}

	public override void AddTroopData(int unitType) {
		troops.Add(unitType);
	}

	public override bool DonateUnit(int unitType) {
		// Removes one matching troop; returns false when the camp has none of that type.
		return troops.Remove(unitType);
	}

	public override void HideUnit(bool isHide) {
		isUnitHidden = isHide;
	}

	public override void SetInfoBarType() {
		infoBarTypes.Add(UIPopupInfo.BarType.TROOP_CAP);
		infoBarTypes.Add(UIPopupInfo.BarType.HIT_POINT);
	}
}

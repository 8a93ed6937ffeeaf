using System.Collections;
using UnityEngine;

// The cannon (javelin launcher). In the first tutorial fight it stops turning on its own and
// aims at the tutorial soldiers it is handed, until the fight ends.
public class Cannon : DefensiveBuilding {
	private UnitTutorial tutorialTarget;

	public void StartTutorial() {
		RotatingPrefab gun = buildingPrefab as RotatingPrefab;
		if (gun != null) {
			gun.StopRotate();
		}
	}

	public IEnumerator SetTargetSoldier(UnitTutorial unit, float delay) {
		yield return new WaitForSeconds(delay);
		tutorialTarget = unit;
	}

	public void EndShootTutorial() {
		tutorialTarget = null;
		StartRotate();
	}

	public void StartRotate() {
		RotatingPrefab gun = buildingPrefab as RotatingPrefab;
		if (gun != null) {
			gun.PlayAnimation();
		}
	}

	public override void SetInfoBarType() {
		infoBarTypes.Add(UIPopupInfo.BarType.DAMAGE_PER_SEC);
		infoBarTypes.Add(UIPopupInfo.BarType.HIT_POINT);
	}
}

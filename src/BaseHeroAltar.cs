// A hero altar. The hero's level row follows the hero's researched level, and its health bar is
// shown while the hero is hurt and regenerating.
public class BaseHeroAltar : BuildingAnimation {
	protected int heroType;
	protected bool isHeroHealthBarShown;

	public SoldierLevelReference soldierLevelRef {
		get { return SoldierLevelReference.Get(heroType, UnitTrainingManager.GetUnitLevel(heroType)); }
	}

	public override bool IsHero() {
		return true;
	}

	// Shown only when the hero has lost hit points.
	public void ShowHeroHealthBar() {
		int index = heroType == (int)SoldierReference.UnitType.BARBARIAN_KING ? 0 : 1;
		SoldierLevelReference r = soldierLevelRef;
		isHeroHealthBarShown = r != null && UnitTrainingManager.GetHeroHitPoint(index) < r.hitPoints;
	}

	public void HideHeroHealthBar() {
		isHeroHealthBarShown = false;
	}

	public override void SetInfoBarType() {
		infoBarTypes.Add(UIPopupInfo.BarType.HIT_POINT);
	}
}

// The wizard (bomber) tower: a plain DefensiveBuilding.
public class WizardTower : DefensiveBuilding {
	public override void SetInfoBarType() {
		infoBarTypes.Add(UIPopupInfo.BarType.DAMAGE_PER_SEC);
		infoBarTypes.Add(UIPopupInfo.BarType.HIT_POINT);
	}
}

// The inferno (fire) tower: burns one target harder and harder, or several at once; the info
// popup switches its bars with the mode.
public class FireTower : DefensiveBuilding {
	public AttackState attackState = AttackState.SINGLE;

	public override void SetInfoBarType() {
		SetInfoBar(attackState == AttackState.SINGLE);
	}

	public void SetInfoBar(bool isSingle) {
		infoBarTypes.Clear();
		infoBarTypes.Add(UIPopupInfo.BarType.DAMAGE_PER_SEC);
		if (!isSingle) {
			infoBarTypes.Add(UIPopupInfo.BarType.NUMBER_TARGET);
		}
		infoBarTypes.Add(UIPopupInfo.BarType.HIT_POINT);
	}
}

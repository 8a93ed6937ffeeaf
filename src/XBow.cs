// The X-bow: a DefensiveBuilding that fires at ground only or at ground and air.
public class XBow : DefensiveBuilding {
	public AttackState attackState = AttackState.SINGLE;

	public override bool IsXBow() {
		return true;
	}

	public override void SetInfoBarType() {
		infoBarTypes.Add(UIPopupInfo.BarType.DAMAGE_PER_SEC);
		infoBarTypes.Add(UIPopupInfo.BarType.HIT_POINT);
	}
}

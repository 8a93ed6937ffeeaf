// A bomb trap: explodes once when a ground unit comes near, then waits for a rearm.
public class Bomb : DefensiveBuilding {
	public override bool IsBomb() {
		return true;
	}

	public override bool IsTrap() {
		return true;
	}

	public override void SetInfoBarType() {
		infoBarTypes.Add(UIPopupInfo.BarType.DAMAGE);
		infoBarTypes.Add(UIPopupInfo.BarType.REARM_COST);
	}
}

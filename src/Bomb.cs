// A bomb trap: explodes once when a ground unit comes near, then waits for a rearm.
public class Bomb : DefensiveBuilding {
	public override bool IsBomb() {
		return true;
	}

	public override bool IsTrap() {
		return true;
	}

	// A troop in its trigger range sets it off: it blows up after its explode time.
	public override void PrepareFight() {
		base.PrepareFight();
		StartCoroutine(Attack());
	}

	public override void SetInfoBarType() {
		infoBarTypes.Add(UIPopupInfo.BarType.DAMAGE);
		infoBarTypes.Add(UIPopupInfo.BarType.REARM_COST);
	}
}

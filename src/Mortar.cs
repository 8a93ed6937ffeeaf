// The mortar: a plain DefensiveBuilding with its splash from the reference.
public class Mortar : DefensiveBuilding {
	public override void SetInfoBarType() {
		infoBarTypes.Add(UIPopupInfo.BarType.DAMAGE_PER_SEC);
		infoBarTypes.Add(UIPopupInfo.BarType.HIT_POINT);
	}
}

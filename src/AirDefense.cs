// The air defence: a plain DefensiveBuilding aimed at air units by its reference.
public class AirDefense : DefensiveBuilding {
	public override void SetInfoBarType() {
		infoBarTypes.Add(UIPopupInfo.BarType.DAMAGE_PER_SEC);
		infoBarTypes.Add(UIPopupInfo.BarType.HIT_POINT);
	}
}

// The hidden tesla: a DefensiveBuilding that TileObject keeps hidden in fights until it fires.
public class HiddenTesla : DefensiveBuilding {
	public override void SetInfoBarType() {
		infoBarTypes.Add(UIPopupInfo.BarType.DAMAGE_PER_SEC);
		infoBarTypes.Add(UIPopupInfo.BarType.HIT_POINT);
	}
}

// The altar of the barbarian king.
public class BarbarianKingAltar : BaseHeroAltar {
	public override void Awake() {
		heroType = (int)SoldierReference.UnitType.BARBARIAN_KING;
		base.Awake();
	}
}

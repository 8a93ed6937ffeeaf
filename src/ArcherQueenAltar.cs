// The altar of the archer queen.
public class ArcherQueenAltar : BaseHeroAltar {
	public override void Awake() {
		heroType = (int)SoldierReference.UnitType.ARCHER_QUEEN;
		base.Awake();
	}
}

// The dark barrack: trains the troops of SoldierReference.darkBarrackUnits.
public class DarkBarrack : BaseBarrack {
	protected override SoldierReference.UnitType[] Units { get { return SoldierReference.darkBarrackUnits; } }
}

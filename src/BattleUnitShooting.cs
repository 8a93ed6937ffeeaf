// A replayed troop of the shooting kinds; as live, two of them fight up close.
public class BattleUnitShooting : BattleUnit
{
	public override bool IsShootingUnit()
	{
		return unitType != SoldierReference.SOLDIER_RIPPER && unitType != SoldierReference.SOLDIER_SARCOPHAGUS;
	}
}

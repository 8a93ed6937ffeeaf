// A replayed troop in the air.
public class BattleUnitFly : BattleUnit
{
	public override bool IsFlyUnit()
	{
		return true;
	}
}

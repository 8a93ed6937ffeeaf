// A defending troop in the air.
public class DefendUnitFLy : DefendUnit
{
	public override bool IsFlyUnit()
	{
		return true;
	}
}

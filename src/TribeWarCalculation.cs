// Which objects count in a village's tribe war strength: the buildings, not the decorations or obstacles.
public static class TribeWarCalculation
{
	public static bool CanUseForStrengthCalculation(int type)
	{
		return type >= (int)TileObject.Type.CANNON && type < (int)TileObject.Type.STATUE;
	}
}

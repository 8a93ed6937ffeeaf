// Unit type numbers of the troops that Soldier treats apart (the keys of SoldierReference.prefabNames).
public static class UnitFactory
{
	public const int MERCENARY = 0;
	public const int ARCHER = 1;
	public const int HALF_MAN = 2;
	public const int GIANT = 3;
	public const int BOMBER = 4;
	public const int FLYING_CARPET = 8;
	public const int RAGING_CAMEL = 9;
	public const int WARRIOR = 11;
	public const int SHEEP_RIDER = 12;
	public const int KING = 14;
	public const int MASTER_YI = 15;
}

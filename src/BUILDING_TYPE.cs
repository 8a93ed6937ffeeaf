// Building groups as the path search sees them (a building's groupType); walls are group 1.
public enum BUILDING_TYPE
{
	WALL = 1
}

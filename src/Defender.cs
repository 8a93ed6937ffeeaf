// The building group a troop can prefer to attack; walls are group 1.
public static class Defender
{
	public const int WALL = 1;
}

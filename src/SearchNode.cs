// Marks a search target tile that belongs to no building.
public static class SearchNode
{
	public const int NO_NODE = -1;
}

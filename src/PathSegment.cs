using UnityEngine;

// A stretch of path between two points; the same stretch walked either way is equal.
public class PathSegment
{
	public Vector3 start;
	public Vector3 end;

	public bool IsEqual(PathSegment other)
	{
		return (start == other.start && end == other.end) || (start == other.end && end == other.start);
	}
}

using UnityEngine;

// One finger on the screen, followed from where it went down until it lifts.
public class UniTouch
{
	const float MOVE_THRESHOLD = 10f;

	public int fingerId;
	public Vector2 position, startPosition;
	public TouchPhase phase;
	public bool hasMoved, isCancelled;

	public UniTouch (int fingerId, Vector2 position)
	{
		this.fingerId = fingerId;
		this.position = startPosition = position;
		phase = TouchPhase.Began;
	}

	public void MoveTo (Vector2 newPosition, TouchPhase newPhase)
	{
		position = newPosition;
		phase = newPhase;
		if ((position - startPosition).magnitude > MOVE_THRESHOLD) hasMoved = true;
	}

	public bool IsIn (float x, float y, float width, float height)
	{
		return Contains (position, x, y, width, height);
	}

	public bool StartedIn (float x, float y, float width, float height)
	{
		return Contains (startPosition, x, y, width, height);
	}

	static bool Contains (Vector2 p, float x, float y, float width, float height)
	{
		return p.x >= x && p.x <= x + width && p.y >= y && p.y <= y + height;
	}

	// The same finger in this frame's touches, or null once it has lifted.
	public static UniTouch GetActiveTouch (UniTouch[] touches, int numTouches, UniTouch touch)
	{
		for (int i = 0; i < numTouches; i++)
			if (touches [i].fingerId == touch.fingerId) return touches [i];
		return null;
	}

	// Puts a touch that no handler took back at the end of the list.
	public static int AddTouch (UniTouch[] touches, int numTouches, UniTouch touch)
	{
		if (touch == null || numTouches >= touches.Length) return numTouches;
		touches [numTouches] = touch;
		return numTouches + 1;
	}
}

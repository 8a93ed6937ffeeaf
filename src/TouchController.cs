using System.Collections.Generic;
using UnityEngine;

// Reads the device's touches each frame into UniTouches that keep their start and movement.
public class TouchController
{
	public const int MAX_TOUCHES = 11;

	static TouchController instance;

	public static TouchController Instance {
		get {
			if (instance == null) instance = new TouchController ();
			return instance;
		}
	}

	List<UniTouch> activeTouches = new List<UniTouch> ();

	public List<UniTouch> ActiveTouches {
		get { return activeTouches; }
	}

	public UniTouch GetFirstTouch ()
	{
		return activeTouches.Count > 0 ? activeTouches [0] : null;
	}

	// Fills touches with the fingers down this frame; a finger that lifted is left out.
	public int ReadTouches (UniTouch[] touches)
	{
		List<UniTouch> current = new List<UniTouch> ();
		for (int i = 0; i < Input.touchCount && current.Count < MAX_TOUCHES - 1; i++) {
			Touch t = Input.GetTouch (i);
			UniTouch u = activeTouches.Find (a => a.fingerId == t.fingerId);
			if (u == null) u = new UniTouch (t.fingerId, t.position);
			else u.MoveTo (t.position, t.phase);
			if (t.phase != TouchPhase.Ended && t.phase != TouchPhase.Canceled) current.Add (u);
		}
		activeTouches = current;
		for (int i = 0; i < current.Count; i++) touches [i] = current [i];
		return current.Count;
	}

	// A screen change: the fingers down now count as cancelled.
	public void Destroy ()
	{
		foreach (UniTouch u in activeTouches) u.isCancelled = true;
	}
}

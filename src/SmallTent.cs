/*
 * Tent building that sets its sprite scale and offset before base initialization.
 */
using UnityEngine;

public class SmallTent : BuildingAnimation {
	public override void Awake()
	{	
		spriteScale = new Vector3 (1, 1, 1);
		spriteOffset = new Vector3 (0, 0, 25);
		base.Awake ();
	}
}

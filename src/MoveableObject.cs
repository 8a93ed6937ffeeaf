/*
 * Touchable object that caches its own Transform in Awake and keeps the base InitProperties
 * behaviour unchanged.
 */
using UnityEngine;

public class MoveableObject : TouchableObject
{
	
	protected Transform thisTransform;
	
	// Use this for initialization
	void Awake () {
		thisTransform = this.transform;
	}
	
	public override void InitProperties(){
		base.InitProperties ();	
	}
}

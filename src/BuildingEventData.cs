using UnityEngine;

// One recorded building action of a battle: 0 attack, 1 stop attacking, 2 hit, 3 destroyed.
public class BuildingEventData
{
	public int objectIndex;
	public int unitIndex = -1;
	public int actionType;
	public int getHitType;
	public float startTime;
	public float hitDamage;
	public Vector3 targetPos;
}

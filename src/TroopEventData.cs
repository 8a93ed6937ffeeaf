using System.Collections.Generic;
using UnityEngine;

// One recorded troop action of a battle (see BattleEvent for the action codes).
public class TroopEventData
{
	public int unitIndex;
	public int targetUnitIndex = -1;
	public int soldierType;
	public int soliderLevel;
	public float startTime;
	public float endTime;
	public int action;
	public int spriteDirection;
	public float hitDamage;
	public int getHitType;
	public bool isAttackMode;
	public Vector3 targetPos;
	public Vector3 startLocation;
	public Vector3 snapOffset;
	public List<Vector3> movePath = new List<Vector3>();
	public List<Vector3> wallPath = new List<Vector3>();
}

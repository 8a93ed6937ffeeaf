/*
 * The healer's "opponent" is a wounded soldier that GetWondedSoldier picks for it. The healer
 * walks to that soldier and then stays in the attack state, healing it once every attackSpeed
 * seconds. It stops when the soldier dies or moves too far away, and waits for the next search.
 */
using UnityEngine;

// A defending healer: it follows the defenders and heals the wounded ones around it.
public class DefendUnitHealer : DefendUnit
{
	public override bool IsFlyUnit()
	{
		return true;
	}

	public override void SearchTarget()
	{
		if (isAttackUnit || isSearching || IsDie())
			return;
		opponentUnit = unitManager.GetWondedSoldier(gameObject, GetCurrentPos(), (int)SoldierReference.Unit.GROUND, false);
		if (opponentUnit == null)
			return;
		isAttackUnit = true;
		ResearchTarget();
	}

	public override void ReachDestination()
	{
		isReachDestination = true;
		pathCount = 0;
		if (opponentUnit == null || opponentUnit.IsDie())
		{
			KillEnemyEvent();
			return;
		}
		SetState(State.ATTACK, spriteDirection);
	}

	public override void AttackObject()
	{
		// The 1.5 factor lets the patient drift a little: with attackDistance 4, healing goes on
		// until the gap is more than 6.
		if (opponentUnit == null || opponentUnit.IsDie() || Utils.VectorDistance(GetCurrentPos(), opponentUnit.GetCurrentPos()) > attackDistance * 1.5f)
		{
			KillEnemyEvent();
			return;
		}
		if (Time.time > lastAttackTime)
		{
			lastAttackTime = Time.time + attackSpeed;
			characterControl.RepeatAttackAnimation();
			// The heal is applied at the patient's position.
			unitManager.Healing(GetHitDamage(), opponentUnit.GetCurrentPos(), gameObject);
		}
	}
}

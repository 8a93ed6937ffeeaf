using UnityEngine;

// The healer: it flies to the nearest wounded ground troop of its army (or follows one while none is hurt) and heals the troops around it.
public class SoldierHealer : Soldier
{
	public override bool IsFlyUnit()
	{
		return true;
	}

	public override void SearchPath()
	{
		opponentUnit = unitManager.GetWondedSoldier(gameObject, GetCurrentPos(), (int)SoldierReference.Unit.GROUND, false);
		isAttackUnit = opponentUnit != null;
		if (isAttackUnit)
		{
			pathFinder.GetPath(thisTransform.position - snapOffset, this, -1, false);
			return;
		}
		isSearching = false;
		if (unitEventId < 0)
			UnitStartEvent();
		Invoke("ResearchTarget", 1f);
	}

	public override void SetTarget(TileObject tileObject)
	{
		if (IsDie())
			return;
		targetObj = null;
		if (opponentUnit == null || opponentUnit.IsDie())
		{
			isAttackUnit = false;
			StartCoroutine(DelaySearch());
			return;
		}
		isGetPos = false;
		UnitMoveEvent(false, opponentUnit.GetUnitEventId());
		movePath.Clear();
		wallPath.Clear();
		movePath.Add(opponentUnit.GetCurrentPos());
		pathCount = 1;
		UpdateMoveDirection(movePath[0]);
		SetState(State.RUN, spriteDirection);
	}

	public override void ReachDestination()
	{
		isReachDestination = true;
		pathCount = 0;
		if (opponentUnit == null || opponentUnit.IsDie())
		{
			ResearchTarget();
			return;
		}
		UpdateMoveDirection(opponentUnit.GetCurrentPos());
		SetState(State.ATTACK, spriteDirection);
	}

	// Heals once per attack cycle; it moves on when its troop walks away, or is healthy while another is hurt.
	public override void AttackObject()
	{
		if (opponentUnit == null || opponentUnit.IsDie() || Utils.VectorDistance(GetCurrentPos(), opponentUnit.GetCurrentPos()) > attackDistance * 1.5f
			|| (!opponentUnit.NeedHealer() && unitManager.GetWondedSoldier(gameObject, GetCurrentPos(), (int)SoldierReference.Unit.GROUND, true) != null))
		{
			isAttackUnit = false;
			ResearchTarget();
			return;
		}
		if (Time.time > lastAttackTime)
		{
			lastAttackTime = Time.time + attackSpeed;
			characterControl.RepeatAttackAnimation();
			unitManager.Healing(GetHitDamage(), opponentUnit.GetCurrentPos(), gameObject);
		}
	}
}

using System.Collections.Generic;
using UnityEngine;

// A defending troop (from the clan castle, or split from a golem): it waits until an attacker comes within its search radius, then chases and fights it.
public class DefendUnit : Soldier
{
	protected bool isSearchNearByTile;

	public override void Substart()
	{
		base.Substart();
		InvokeRepeating("SearchTarget", 0.1f, 0.3f);
	}

	public override bool IsDefendUnit()
	{
		return true;
	}

	public void SetParentUnit(SoldierBaseObject parentUnit)
	{
		parentSoldier = parentUnit;
	}

	// An opponent given at the spawn is the first one fought.
	public override void SetOpponent(SoldierBaseObject opponent)
	{
		opponentUnit = opponent;
	}

	public virtual void SetHeroProperties(int unitHitPoints, List<Tile> targetPos, TileObject targetTile)
	{
		hitPoints = unitHitPoints;
		targetObj = targetTile;
	}

	public virtual void SearchTarget()
	{
		if (isAttackUnit || isSearching || isStopSearch || IsDie())
			return;
		if (opponentUnit == null || opponentUnit.IsDie())
			opponentUnit = unitManager.SearchSoldier(unitType, thisTransform.position, 0, searchRadius, attackTarget, IsShootingUnitTryToAttack());
		if (opponentUnit == null || opponentUnit.IsDie())
			return;
		isAttackUnit = true;
		opponentPreviousPos = opponentUnit.GetCurrentPos();
		UpdateMoveDirection(opponentPreviousPos);
		if (Utils.VectorDistance(thisTransform.position, opponentPreviousPos) <= attackDistance)
		{
			pathCount = 0;
			movePath.Clear();
			wallPath.Clear();
			ReachDestination();
		}
		else
		{
			ResearchTarget();
		}
	}

	// A castle troop that falls is gone from the castle; a golem once both of its golemites have fallen.
	public override void DieEvent()
	{
		base.DieEvent();
		if (unitType == (int)SoldierReference.Type.FLYING_MOP)
			unitManager.GolemiteDie(unitLevel);
		else if (unitType != (int)SoldierReference.Type.GOLEM)
			ClanCastle.RemoveUnit(unitType, unitLevel);
	}

	// Its opponent is gone: it stands until the next search finds another.
	public virtual void KillEnemyEvent()
	{
		isAttackUnit = false;
		opponentUnit = null;
		SetState(State.IDLE, spriteDirection);
		if (FightScreen.isStartFight)
			UnitUpdateIdle();
	}

	// A defender only ever walks to its opponent, never to a building.
	public override void SearchPath()
	{
		if (opponentUnit != null && !opponentUnit.IsDie())
		{
			isAttackUnit = true;
			pathFinder.GetPath(thisTransform.position - snapOffset, this, -1, false);
			return;
		}
		isSearching = false;
		KillEnemyEvent();
	}

	public override void SetTarget(TileObject tileObject)
	{
		if (IsDie())
			return;
		if (!isAttackUnit || opponentUnit == null || opponentUnit.IsDie())
		{
			KillEnemyEvent();
			return;
		}
		isGetPos = false;
		isJumping = false;
		if (FightScreen.isStartFight)
			UnitMoveEvent(hasAttackCircle, opponentUnit.GetUnitEventId());
		if (IsFlyUnit())
		{
			movePath.Clear();
			wallPath.Clear();
			movePath.Add(attackPos);
		}
		pathCount = movePath.Count;
		if (pathCount == 0)
		{
			ReachDestination();
			return;
		}
		UpdateMoveDirection(movePath[0]);
		SetState(State.RUN, spriteDirection);
	}
}

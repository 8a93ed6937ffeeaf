using UnityEngine;

// An attacking troop on foot: it walks its path to the target and breaks the walls it meets on the way (Soldier.GetNewPosEvent).
public class SoldierGround : Soldier
{
	// The hit type a troop takes when it blows itself up.
	protected const int GET_HIT_FLAME = 5;

	public override void SetTarget(TileObject tileObject)
	{
		if (IsDie() || isSpawnUnit)
			return;
		if (isWallSearchOldTarget && finalTargetObj != null)
		{
			isWallSearchOldTarget = false;
			targetObj = finalTargetObj;
		}
		else
		{
			targetObj = tileObject;
			finalTargetObj = tileObject;
		}
		pathCount = movePath.Count;
		if ((targetObj != null && targetObj.IsExist()) || (pathCount > 0 && isAttackUnit))
		{
			if (SearchDenfendUnit())
				return;
			if (isAttackUnit && (opponentUnit == null || opponentUnit.IsDie()))
			{
				isAttackUnit = false;
				ResearchTarget();
				return;
			}
			isGetPos = false;
			isJumping = false;
			if (pathCount > 0)
				movePath[pathCount - 1] = CalculateOffsetZ(movePath[pathCount - 1] + snapOffset);
			DisplayTargetCircle();
			if (pathCount == 0)
			{
				ReachDestination();
			}
			else
			{
				UpdateMoveDirection(movePath[0]);
				SetState(State.RUN, spriteDirection);
			}
		}
		else
		{
			StartCoroutine(DelaySearch());
		}
	}
}

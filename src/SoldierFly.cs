using UnityEngine;

// An attacking troop in the air: it flies straight over walls to where it attacks from.
public class SoldierFly : Soldier
{
	public override bool IsFlyUnit()
	{
		return true;
	}

	public override void SetTarget(TileObject tileObject)
	{
		if (IsDie())
			return;
		targetObj = tileObject;
		if ((targetObj != null && targetObj.IsExist()) || (movePath.Count > 0 && isAttackUnit))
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
			DisplayTargetCircle();
			movePath.Clear();
			wallPath.Clear();
			movePath.Add(attackPos);
			pathCount = 1;
			UpdateMoveDirection(attackPos);
			SetState(State.RUN, spriteDirection);
		}
		else
		{
			StartCoroutine(DelaySearch());
		}
	}
}

using UnityEngine;

// A replayed skeleton: it leaps from the witch to where it lands, as it did live.
public class BattleUnitScorpion : BattleUnit
{
	const float JUMP_SPEED = 80f;

	Vector3 jumpTargetPos;

	public void SetJumpProperties(Vector3 objPos)
	{
		jumpTargetPos = objPos;
		characterControl.PrepareJump(objPos, JUMP_SPEED * BattleReplay.playSpeed);
		SetState(State.INIT_JUMP, spriteDirection);
		UpdateMoveDirection(objPos);
	}

	public override void JumpToTarget()
	{
		float groundZ;
		characterControl.UnitJump(out groundZ);
		if ((thisTransform.position - jumpTargetPos).magnitude < 0.6f)
		{
			EffectManager.Instance.Add(EffectReference.Type.ScorpionDeploy, thisTransform.position);
			SetState(State.IDLE, spriteDirection);
		}
	}
}

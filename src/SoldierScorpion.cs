/*
 * Moves a scorpion unit through its deployment jump. SetJumpProperties must run first: it records
 * the start and target and works out a duration from distance, jumpSpeed and
 * BattleReplay.playSpeed. It also enters INIT_JUMP and tweens scale from 0.2 to 1. Each
 * JumpToTarget call then advances timer by Time.deltaTime along the path. Once the landing check
 * passes, it plays the deploy effect, goes IDLE and starts DelaySearch.
 */
using Holoville.HOTween;
using UnityEngine;

public class SoldierScorpion : SoldierGround
{
	private float timer;

	private float jumpSpeed = 80f;

	private float bulletDistanceX;

	private float bulletDistanceZ;

	private float distanceDivider;

	private Vector3 startPos;

	private Vector3 currentJumpPos;

	private Vector3 jumpTargetPos;

	private AnimationCurve jumpCurve;

	private Vector3 maxScale;

	private float pointDistance;

	private float minPointDistance;

	public void SetJumpProperties(Vector3 objPos)
	{
		timer = 0f;
		startPos = thisTransform.position;
		jumpTargetPos = objPos;
		bulletDistanceX = objPos.x - startPos.x;
		bulletDistanceZ = objPos.z - startPos.z;
		// Zero offsets become 0.1; the X offset also scales the arc height in JumpToTarget.
		if (bulletDistanceX == 0f)
		{
			bulletDistanceX = 0.1f;
		}
		if (bulletDistanceZ == 0f)
		{
			bulletDistanceZ = 0.1f;
		}
		currentJumpPos.y = Mathf.Max(objPos.y, thisTransform.position.y);
		// Jump time in seconds: 40 units at speed 80 with playSpeed 1 gives 0.5, clamped to at
		// least 0.1.
		distanceDivider = Utils.VectorDistance(objPos, thisTransform.position) / (jumpSpeed * BattleReplay.playSpeed);
		if (Mathf.Abs(distanceDivider) <= 0.1f)
		{
			distanceDivider = 0.1f;
		}
		jumpCurve = characterControl.GetJumpCurve();
		SetState(State.INIT_JUMP, spriteDirection);
		UpdateMoveDirection(jumpTargetPos);
		maxScale = new Vector3(1f, 1f, 1f);
		thisTransform.localScale = new Vector3(0.2f, 0.2f, 0.2f);
		HOTween.To(thisTransform, 0.2f, new TweenParms().Prop("localScale", maxScale));
		pointDistance = Utils.VectorDistance(thisTransform.position, jumpTargetPos) + 0.6f;
		minPointDistance = Utils.VectorDistance(thisTransform.position, jumpTargetPos);
		isSkeletonJumping = true;
		UnitStartEvent();
	}

	public override void JumpToTarget()
	{
		// Lands when within 0.6 of the target, or when the distance exceeds the previous distance
		// plus 0.6, meaning the unit has passed the target.
		if (minPointDistance < 0.6f || minPointDistance > pointDistance)
		{
			EffectManager.Instance.Add(EffectReference.Type.ScorpionDeploy, thisTransform.position, 2.5f, -1000f, -1000, default(Color));
			lastMovePos = jumpTargetPos;
			isSkeletonJumping = false;
			SetState(State.IDLE, spriteDirection);
			StartCoroutine(DelaySearch());
		}
		else
		{
			pointDistance = minPointDistance + 0.6f;
			timer += Time.deltaTime;
			currentJumpPos.x = timer / distanceDivider * bulletDistanceX + startPos.x;
			// The arc is added to z, not y, and is scaled by |bulletDistanceX|.
			currentJumpPos.z = timer / distanceDivider * bulletDistanceZ + startPos.z + jumpCurve.Evaluate(timer / distanceDivider) * Mathf.Abs(bulletDistanceX);
			thisTransform.position = currentJumpPos;
			minPointDistance = Utils.VectorDistance(thisTransform.position, jumpTargetPos);
			MoveShadow();
		}
	}
}

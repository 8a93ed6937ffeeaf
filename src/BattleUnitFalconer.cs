/*
 * A falconer that plays an attack animation on deployment and, after 0.4 s scaled by play speed,
 * spawns a pooled falcon. The falcon gets a BattleUnitFly and is registered with the replay under
 * the same unit index. At 1.0 s the falconer switches to SLEEP. Move orders are stored rather than
 * carried out, and ReleaseFalcon passes a stored order on to the new falcon. SetManager must
 * supply the replay before the release fires.
 */
using System.Collections.Generic;
using UnityEngine;

public class BattleUnitFalconer : BattleUnit
{
	private int	unitIndex = -1;

	private Transform falcon;

	private BattleReplay battleReplay;

	private bool isKeepFalconData;

	private bool isAttackModeOn;

	public override void SetManager(BattleReplay replay, int uIndex)
	{
		battleReplay = replay;
		unitIndex = uIndex;
	}

	public override void Substart() 
	{
		isAttackModeOn = false;
		isKeepFalconData = false;

		SetState(State.ATTACK, spriteDirection);

		Invoke("ReleaseFalcon", 0.4f / BattleReplay.playSpeed);
		Invoke("PlayIdleNoFalcon", 1.0f / BattleReplay.playSpeed);
	}
	
	private void ReleaseFalcon()
	{
		falcon = MyPoolManager.Spawn("Falcon", false, true);
		// The falcon appears 5 units to the side the falconer faces.
		falcon.position = new Vector3(isFaceLeft? thisTransform.position.x - 5.0f : thisTransform.position.x + 5.0f, thisTransform.position.y, thisTransform.position.z);
		falcon.parent = thisTransform.parent;

		DortefenCharacter cControl = falcon.GetComponent<DortefenCharacter>();
		cControl.Init(unitType, unitLevel);
		BattleUnit bUnit = falcon.gameObject.AddComponent<BattleUnitFly>();
		bUnit.SetInitialFace(this,
						spriteDirection,
						isFaceLeft);

		battleReplay.ManualAddSoldierToList(bUnit, snapOffset, cControl, unitType, unitLevel, unitIndex, (int)spriteDirection);

		// Only an order that arrived before the release is forwarded. The flag is cleared so it is
		// forwarded once.
		if (isKeepFalconData)
		{
			isKeepFalconData = false;
			bUnit.StartMoveAction(actionTime, targetPos, isAttackModeOn, movePath, wallPath);
		}
	}

	private void PlayIdleNoFalcon()
	{
		SetState(State.SLEEP, spriteDirection);
	}

	/// <summary>
	/// Stores the move in place of moving the falconer itself.
	/// </summary>
	public override void StartMoveAction(float aTime, Vector3 objPos, bool isAttackMode, List<Vector3> mPath, List<Vector3> wPath)
	{
		isKeepFalconData = true;

		isAttackModeOn = isAttackMode;

		actionTime = aTime;
		targetPos = objPos;

		movePath.Clear();
		wallPath.Clear();

		movePath = mPath;
		wallPath = wPath;
	}

	public override bool IsFalconer()
	{
		return true;
	}
}

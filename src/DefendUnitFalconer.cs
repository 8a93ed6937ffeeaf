/*
 * The falconer does not fight an attacker itself; it only watches for one. When the first search
 * finds an attacker, it stops searching, turns to face that attacker and plays its attack. Half a
 * second later it takes a falcon from the pool, makes it a DefendUnitFLy aimed at the attacker and
 * registers it with the unit manager. At one second the falconer goes to sleep. Its AttackObject
 * is empty, so it never deals damage.
 */
using UnityEngine;

// A defending falconer: when an attacker comes near it sends out its falcon, a defending flyer that hunts that attacker.
public class DefendUnitFalconer : DefendUnit
{
	/// <summary>
	/// The attacker found by the latest search. ReleaseFalcon reads it half a second later and
	/// makes it the falcon's first opponent.
	/// </summary>
	SoldierBaseObject prey;

	public override bool IsFlyUnit()
	{
		return true;
	}

	public override bool IsFalconer()
	{
		return true;
	}

	public override int GetStandDistance()
	{
		return 0;
	}

	public override void SearchTarget()
	{
		if (isAttackUnit || IsDie())
			return;
		// The search goes through the current screen's soldier manager and passes false where the
		// base search passes IsShootingUnitTryToAttack().
		prey = Director.Instance.CurrentScreen.GetSoldierManager().SearchSoldier(unitType, thisTransform.position, 0, searchRadius, attackTarget, false);
		if (prey == null)
			return;
		isAttackUnit = true;
		// This cancels the repeat set up in Substart. The isAttackUnit flag set above also makes
		// any later call return at once.
		CancelInvoke("SearchTarget");
		UpdateMoveDirection(prey.GetCurrentPos());
		SetState(State.ATTACK, spriteDirection);
		Invoke("ReleaseFalcon", 0.5f);
		Invoke("PlayIdleNoFalcon", 1f);
	}

	void ReleaseFalcon()
	{
		Transform falcon = MyPoolManager.Spawn("Falcon");
		// The falcon appears 5 units toward the side the falconer faces, at the same y and z.
		falcon.position = new Vector3(isFaceLeft ? thisTransform.position.x - 5 : thisTransform.position.x + 5, thisTransform.position.y, thisTransform.position.z);
		falcon.parent = thisTransform.parent;
		DortefenCharacter character = falcon.GetComponent<DortefenCharacter>();
		character.Init((int)SoldierReference.Type.FALCON, unitLevel);
		DefendUnitFLy soldier = falcon.gameObject.AddComponent<DefendUnitFLy>();
		soldier.SetInitialFace(spriteDirection, isFaceLeft, Director.Instance.CurrentScreen.GetSoldierManager(), this, unitEventId);
		soldier.SetOpponent(prey);
		unitManager.ManualAddSoldierToList(soldier, character, (int)SoldierReference.Type.FALCON, unitLevel, true);
	}

	void PlayIdleNoFalcon()
	{
		SetState(State.SLEEP, spriteDirection);
	}

	public override void AttackObject()
	{
	}
}

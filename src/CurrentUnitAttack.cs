using UnityEngine;

// A troop fighting a defender, kept so that a troop of the same kind nearby joins the same fight.
public class CurrentUnitAttack
{
	SoldierBaseObject attackUnit;
	SoldierBaseObject defendUnit;

	public CurrentUnitAttack(SoldierBaseObject attacker, SoldierBaseObject defender)
	{
		attackUnit = attacker;
		defendUnit = defender;
	}

	public bool IsObsolete()
	{
		return attackUnit == null || defendUnit == null || attackUnit.IsDie() || defendUnit.IsDie() || !attackUnit.IsAttackingTarget(defendUnit.gameObject);
	}

	public bool IsAbleToLoad(int unitType)
	{
		return !IsObsolete() && attackUnit.unitType == unitType;
	}

	public Vector3 GetAttackPos()
	{
		return attackUnit.GetCurrentPos();
	}

	public SoldierBaseObject GetOpponent()
	{
		return defendUnit;
	}
}

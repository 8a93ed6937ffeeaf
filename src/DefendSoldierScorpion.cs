// A defending witch's skeleton: it jumps out next to her, then hunts the attackers.
public class DefendSoldierScorpion : SoldierScorpion
{
	public override bool IsDefendUnit()
	{
		return true;
	}

	// Like an attacker it searches, but for the nearest attacker rather than a building.
	public override void SearchPath()
	{
		opponentUnit = unitManager.SearchSoldier(unitType, thisTransform.position, 0, searchRadius, attackTarget, IsShootingUnitTryToAttack());
		if (opponentUnit != null && !opponentUnit.IsDie())
		{
			isAttackUnit = true;
			base.SearchPath();
			return;
		}
		isAttackUnit = false;
		isSearching = false;
		Invoke("ResearchTarget", 0.5f);
	}
}

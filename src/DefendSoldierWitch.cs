// A defending witch: she hunts the attackers and raises her skeletons for the defence.
public class DefendSoldierWitch : SoldierWitch
{
	public override bool IsDefendUnit()
	{
		return true;
	}

	public override void Substart()
	{
		base.Substart();
		Invoke("ResearchTarget", 0.5f);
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

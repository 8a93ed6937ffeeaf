// The particle effects of the game and where their prefabs are in Resources.
public class EffectReference
{
	/// <summary>
	/// Each member's name doubles as its prefab's file name under Prefabs/Effects and as the name
	/// EffectManager gives the pool, so renaming a member means renaming its prefab too.
	/// </summary>
	public enum Type
	{
		AllBuildings4x5xDestruction, AllBuildingsDeadTreeDestroyed, AllBuildingsFlowerPlantDestroyed, AllBuildingsPlaceOnGround,
		AllBuildingsRockDestroyed, AllBuildingsTouchOnABuilding, AllBuildingsTouchOnABush, AllBuildingsTouchOnAStone,
		AllBuildingsTouchOnATree, AllBuildingsTreeDestroyed, AllBuildingsUnderAttack, AllBuildingsUpgrade,
		AutoCannonFireProjectile, AutoCannonProjectileHits, CatapultFireProjectile, DarkTombstoneCollectOil, FarisAttack,
		FarisDie, FireTowerProjectile, GiantAttack, JavelinLauncherFireProjectile, MercenaryAttack, OilDerrickBeAttacked,
		RagingCamelAttack, RockThrowerFireProjectile, ScorpionDeploy, SheepRiderAttack, SpellFreeze, SpellHealing, SpellJump,
		SpellLighting, SpellRage, TeacherProjectileHits, TombstoneCollectOil, TrapTNTCrateExplode, TrapTNTExplode,
		TreasuryBeAttacked, TroopGeneralDeployment, TroopGeneralTarget, TroopGeneralUnitDeath, TroopGeneralUpgrade,
		WarriorAttack, WellBeAttacked
	}

	public static string GetPath (Type type)
	{
		// Concatenation turns the enum into its name, so Type.SpellRage gives
		// "Prefabs/Effects/SpellRage".
		return "Prefabs/Effects/" + type;
	}
}

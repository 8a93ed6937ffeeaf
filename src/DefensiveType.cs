// The weapon kinds of BulletPrefab.DefensiveType under their bare names.
public static class DefensiveType {
	/// <summary>
	/// Each constant is a compile-time alias of the enum member of the same name. It can stand in
	/// switch case labels and compares equal to that BulletPrefab.DefensiveType value.
	/// </summary>
	public const BulletPrefab.DefensiveType JAVELINE_LAUNCHER = BulletPrefab.DefensiveType.JAVELINE_LAUNCHER;
	public const BulletPrefab.DefensiveType CATAPULT = BulletPrefab.DefensiveType.CATAPULT;
	public const BulletPrefab.DefensiveType ROCK_THROWER = BulletPrefab.DefensiveType.ROCK_THROWER;
	public const BulletPrefab.DefensiveType AUTO_CANNON = BulletPrefab.DefensiveType.AUTO_CANNON;
	public const BulletPrefab.DefensiveType FIRE_TOWER = BulletPrefab.DefensiveType.FIRE_TOWER;
}

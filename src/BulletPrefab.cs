// Projectiles of the defences; the weapon kinds name which launcher fired them.
public class BulletPrefab {
	public enum DefensiveType {
		JAVELINE_LAUNCHER,
		CATAPULT,
		ROCK_THROWER,
		AUTO_CANNON,
		FIRE_TOWER
	}
}

/*
 * The launcher calls SetShootCurve and SetVariables, then Reset, which starts the flight from the
 * bullet's current position. Update moves the bullet each frame until the flight ends, then
 * applies the damage once and destroys the object. Flight time comes from distance over speed, and
 * the curve only lifts the bullet.
 */
using UnityEngine;

// A defence's projectile: flies from where it is fired to the target's position along the
// launcher's curve, then hits the target, or everything in its damage radius for splash.
public class CurveBulletPrefab : MonoBehaviour {
	public Transform thisTransform;
	private AnimationCurve curve;
	private float speedMultiply = 1f;
	private BulletPrefab.DefensiveType weapon;
	private float hitDamage;
	private int damageType;
	private float damageRadius;
	private int preferredTarget;
	private float preferredBonus;
	private bool isMortal;
	private BattleUnit replayUnit;
	private SoldierBaseObject target;
	private Vector3 startPos, endPos;
	private float flyTime, passedTime;
	private bool isFlying;

	void Awake() {
		thisTransform = transform;
	}

	public void SetShootCurve(AnimationCurve aCurve, float aSpeedMultiply, BulletPrefab.DefensiveType aWeapon) {
		// Set here too in case this runs before Awake, since Reset reads it.
		if (thisTransform == null) {
			thisTransform = transform;
		}
		curve = aCurve;
		speedMultiply = aSpeedMultiply;
		weapon = aWeapon;
	}

	public void SetVariables(float aHitDamage, int aDamageType, float aDamageRadius, int aPreferredTarget, float aPreferredBonus, bool aIsMortal) {
		hitDamage = aHitDamage;
		damageType = aDamageType;
		damageRadius = aDamageRadius;
		preferredTarget = aPreferredTarget;
		preferredBonus = aPreferredBonus;
		isMortal = aIsMortal;
	}

	// In a replay the hit is the recorded unit's, so the bullet only flies to it.
	public void SetReplayUnit(BattleUnit unit) {
		replayUnit = unit;
	}

	public void Reset(Vector3 targetPos, SoldierBaseObject targetObj, float speed, string bulletName) {
		target = targetObj;
		startPos = thisTransform.position;
		endPos = targetPos;
		passedTime = 0f;
		// For example, 10 units at speed 5 with multiplier 2 gives 1 second; a zero or negative
		// speed makes the bullet land on its next frame.
		flyTime = speed > 0 ? Vector3.Distance(startPos, endPos) / (speed * speedMultiply) : 0f;
		isFlying = true;
	}

	void Update() {
		if (!isFlying) {
			return;
		}
		passedTime += Time.deltaTime;
		float t = flyTime > 0 ? Mathf.Clamp01(passedTime / flyTime) : 1f;
		Vector3 pos = Vector3.Lerp(startPos, endPos, t);
		if (curve != null) {
			// The curve adds height by the flight's fraction from 0 to 1.
			pos.y += curve.Evaluate(t);
		}
		thisTransform.position = pos;
		if (t >= 1f) {
			isFlying = false;
			Hit();
			Destroy(gameObject);
		}
	}

	private void Hit() {
		if (replayUnit != null || FightScreen.isReplay) {
			return;
		}
		SoldierManager soldiers = Director.Instance.currentScreen.GetSoldierManager();
		// Splash needs a non-single damage type and a positive radius; otherwise only the stored
		// target takes the hit, if it is still alive, wherever it has moved.
		if (damageType != (int)SoldierReference.DamageType.SINGLE && damageRadius > 0 && soldiers != null) {
			soldiers.AreaDamageByDistance(hitDamage, endPos, damageRadius, 0, preferredTarget, preferredBonus, false, weapon == BulletPrefab.DefensiveType.AUTO_CANNON);
		} else if (target != null && !target.IsDie()) {
			target.GetHit(hitDamage);
		}
	}
}

/*
 * Drives a rotating defence building. While idle, it turns to random facing frames. Given a target
 * position, it converts the direction to a sprite frame, steps one frame at a time to it, and then
 * fires pooled curve bullets. SetWeapon must run first: it caches transforms, sprite animators and
 * per-frame clips from RotatingPrefabAnimationClips on buildingAssets and schedules the idle loop.
 * The fire tower type skips rotation, and FireWithoutRotate queues targets that CreateBullet takes
 * one at a time. RandomRotate, RotateTo and CreateBullet are started and stopped by string name,
 * so their invoke and coroutine state is shared across methods.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class RotatingPrefab : BuildingPrefab
{
	/// <summary>
	/// Number of facing frames spanning a full turn. Every frame index is kept in 0..totalFrames-1.
	/// </summary>
	public int totalFrames;
	protected tk2dSpriteAnimator[] tk2dObjectsToRotate;
	public float timePerRotationFrame;
	/// <summary>
	/// When set, frames past the halfway point reuse lower frames, shown flipped through
	/// mirrorTransform.
	/// </summary>
	public bool mirrorImage;
	/// <summary>
	/// When set, target angles snap to even frames only.
	/// </summary>
	public bool onlyFireOnEvenFrames;
	protected Animation fireAnimation;
	protected AnimationClip[] clipAnimations;
	public AnimationCurve bulletCurve;
	public float bulletSpeed;
	public float bulletDelay;
	private int currentBullet = 0;
	private CurveBulletPrefab bullet;
	private Transform bulletStartPosTransform;
	private Transform effectStartPosTransform;
	private Transform mirrorTransform;
	protected int currentFrame;
    public int bulletsAtTheSameTime = 1; //number of bullets which fire in the same time
	protected float multiplySpeed = 1;
	protected string bulletName = "_Bullet";
	protected string bulletPath = string.Empty;
	private float angle;
	/// <summary>
	/// True from a new target position until a stop event. While it is set, the idle loop does not
	/// rotate and RotateTo fires when it arrives.
	/// </summary>
	private bool isShooting = false;
	private bool differentAnimationsPerRotation = false;

	protected BulletPrefab.DefensiveType defensiveType;
	/// <summary>
	/// Time before which ShootEffect adds no effect, limiting muzzle effects to one per half
	/// second.
	/// </summary>
	private float lastShootEffect;
	protected RotatingPrefabAnimationClips rotatingPrefabAnimationClips;
	protected float attackSpeed;
	protected float hitDamage;
	protected int dType;
	protected float dRadius;
	protected int pTarget;
	protected float pBonus;
	protected bool mortalBullet;
	protected BattleUnit bUnit;	//bUnit mark object is target of creature in replay
	public string weaponName;
	public override void UnLoad ()
	{
		fireAnimation = null;
		base.UnLoad ();

	}

	void OnDisable(){
		CancelInvoke ("RandomRotate");
		StopCoroutine ("RotateTo");
	}
	/// <summary>
	/// With isForce true, the cached transforms, animation and currentFrame are kept and only the
	/// bullet names, clips holder and timers are refreshed. Either way, any pending rotation stops
	/// and the idle loop is rescheduled.
	/// </summary>
	public override void SetWeapon (bool isForce = false)
	{
  
		weaponName = "Gun" + UnityEngine.Random.Range (0, 100);
		CancelInvoke ("RandomRotate");
		StopCoroutine ("RotateTo");
		isShooting = false;
		bulletName = prefabName + "_Bullet";

		// CreateBullet appends the level number to this path and to Missile_lvl to pick the pooled
		// missile.
		bulletPath = buildingName + "/Effects/Missile_lvl";
		rotatingPrefabAnimationClips = buildingAssets.GetComponent <RotatingPrefabAnimationClips>();
		SubStart ();
		if (!Director.Instance.IsFightScreen()){
			DestroyWeapon();
		}
		if (!isForce) {
			isMultipleShooting = false;
			mirrorTransform = rotatingPrefabAnimationClips.mirrorTransform;
			// The fire tower gets no bullet start point, and only the auto cannon gets an effect
			// start point.
			if (defensiveType != DefensiveType.FIRE_TOWER) {
				if (defensiveType == DefensiveType.AUTO_CANNON) {
					effectStartPosTransform = rotatingPrefabAnimationClips.effectStartPosTransform;
				}
				bulletStartPosTransform = rotatingPrefabAnimationClips.bulletStartPosTransform;
			}
			tk2dObjectsToRotate = rotatingPrefabAnimationClips.tk2dObjectsToRotate;

			currentFrame = 0;
			fireAnimation = rotatingPrefabAnimationClips.fireAnimation;
			CacheFireAnimation ();
		}
		ResetAnimators ();
		Invoke ("RandomRotate", UnityEngine.Random.Range (2, 6));
	}

	/// <summary>
	/// Clips are always refreshed. The mirror and the animators are refilled only when null, as
	/// they are after StopAttackEvent.
	/// </summary>
	private void CacheFireAnimation ()
	{
		clipAnimations = rotatingPrefabAnimationClips.clipAnimations;
		if (mirrorTransform == null) {
			mirrorTransform = rotatingPrefabAnimationClips.mirrorTransform;
		}

		if (tk2dObjectsToRotate == null) {
			tk2dObjectsToRotate = rotatingPrefabAnimationClips.tk2dObjectsToRotate;
		}
	}

	/// <summary>
	/// Hook for subclasses, run inside SetWeapon after the bullet names and clip holder are set.
	/// </summary>
	public virtual void SubStart ()
	{

	}

	public override void SetBulletProperties (TileObject bObject, float attackSpeed, float hitDamage, int dType, float dRadius, int pTarget, float pBonus, bool mortalBullet = false)
	{
		buildingObject = bObject;
		this.attackSpeed = attackSpeed;
		// A non-positive damage keeps the previous value, whereas ChangeHitDamage sets it
		// unconditionally.
		if (hitDamage > 0) {
			this.hitDamage = hitDamage;
		}
		this.dType = dType;
		this.dRadius = dRadius;
		this.pTarget = pTarget;
		this.pBonus = pBonus;
		this.mortalBullet = mortalBullet;
	}

	public override void ChangeHitDamage(float hitDamage){
		this.hitDamage = hitDamage;
	}

	/// <summary>
	/// Reschedules itself every 2 to 5 seconds, since the integer Range excludes its maximum. When
	/// active and not shooting, it turns to a random frame in 1..totalFrames-2. The fire tower
	/// leaves the loop for good.
	/// </summary>
	public void RandomRotate ()
	{
		if (defensiveType == DefensiveType.FIRE_TOWER) {
			return;
		}
		if (gameObject.activeInHierarchy && !isShooting) {
			CancelInvoke ("RandomRotate");
			StopCoroutine ("RotateTo");
			StartCoroutine ("RotateTo", UnityEngine.Random.Range (1, totalFrames - 1));
		}
		Invoke ("RandomRotate", UnityEngine.Random.Range (2, 6));

	}

	/// <summary>
	/// When not shooting, stops any turn and restarts the idle timer.
	/// </summary>
	public void PlayAnimation ()
	{
		if (!isShooting) {
			StopCoroutine ("RotateTo");
			CancelInvoke ("RandomRotate");
			Invoke ("RandomRotate", UnityEngine.Random.Range (2, 6));
		}
	}

	public void StopRotate ()
	{
		StopCoroutine ("RotateTo");
		CancelInvoke ("RandomRotate");
		fireAnimation = null;
	}

	/// <summary>
	/// Only stops the idle loop; turning toward the target comes from SetNewTargetPos.
	/// </summary>
	public override void SetNewTarget (SoldierBaseObject obj)
	{
		targetObj = obj;
		CancelInvoke ("RandomRotate");
	}

	public override void SetReplayTarget(BattleUnit bUnit){
		this.bUnit = bUnit;
	}

	private float rotateTime = 0;

	/// <summary>
	/// Estimated seconds for the last turn ordered by SetNewTargetPos; the fire tower path leaves
	/// it unchanged.
	/// </summary>
	public override float GetRotateTime(){
		return rotateTime;
	}

	public override void SetNewTargetPos (Vector3 gTargetPos)
	{
		if (defensiveType == DefensiveType.FIRE_TOWER) {
			isShooting = true;
			targetPos = gTargetPos;
			Fire ();
			return;
		}
		rotateTime = 0;
		StopCoroutine ("RotateTo");
		targetPos = gTargetPos;
		isShooting = true;

		// Only x and z count, so the angle is the heading on the ground plane.
		float deltaX = targetPos.x - thisTransform.position.x;
		float deltaZ = targetPos.z - thisTransform.position.z;

		// Atan2 gives -180..180 degrees. Adding 270 and then subtracting 360 when z is positive
		// and x is negative keeps the angle in 0..450. With 16 frames, a target along +x gives 270
		// and frame 12, and a target along +z gives 360, frame 16, wrapped to 0.
		angle = Mathf.Atan2 (deltaZ, deltaX) * 180 / Mathf.PI;
		angle += 270;

		if (deltaZ > 0 && deltaX < 0) {
			angle -= 360;
		}

		int desiredFrame;
		if (onlyFireOnEvenFrames) {
			// Uses half as many steps and doubles the result: 16 frames give 45-degree steps, so
			// 270 degrees gives 6 and then frame 12.
			desiredFrame = (int)Mathf.Round (angle / (360f / totalFrames * 2f));
			desiredFrame *= 2;
		} else {
			desiredFrame = (int)Mathf.Round (angle / (360f / totalFrames));
		}
		// A single wrap is enough because the angle never passes 450, which is 1.25 turns.
		if (desiredFrame >= totalFrames) {
			desiredFrame -= totalFrames;
		}
		// Uses the plain frame difference plus two: from frame 3 to 12 at 0.05 seconds per frame
		// gives 0.55 seconds.
		rotateTime = (Mathf.Abs (desiredFrame - currentFrame) + 2) * timePerRotationFrame;
		StartCoroutine ("RotateTo", desiredFrame);
	}

	/// <summary>
	/// Does nothing while a shop or campaign is open. Otherwise it steps one frame per
	/// timePerRotationFrame along the shorter way round and fires on arrival if still shooting.
	/// </summary>
	IEnumerator RotateTo (int toFrame)
	{
		if (Global.openingShopOrCampaign)
			yield break;
		

		int halfFrame = totalFrames / 2;

		int distanceToDestination = toFrame - currentFrame;
		// Stops the fire animation and re-centres it before turning.
		if (fireAnimation != null) {
			fireAnimation.Stop ();
			fireAnimation.transform.localPosition = Vector3.zero;
		}
		// The loop test sees the distance measured before each step. After reaching toFrame it
		// runs once more, setting the same frame and waiting one more interval. A turn with zero
		// distance fires at once.
		while (distanceToDestination != 0) {
			distanceToDestination = toFrame - currentFrame;
			// Picks the shorter direction: with 16 frames, going from 14 to 2 measures -12,
			// becomes +4, and steps through 15, 0, 1 and 2.
			if (distanceToDestination < -totalFrames / 2) {
				distanceToDestination += totalFrames;
			} else if (distanceToDestination > totalFrames / 2) {
				distanceToDestination -= totalFrames;
			}

			if (distanceToDestination > 0) {
				currentFrame++;
			}
			if (distanceToDestination < 0) {
				currentFrame--;
			}
			if (currentFrame < 0) {
				currentFrame += totalFrames;
			}
			if (currentFrame >= totalFrames) {
				currentFrame -= totalFrames;
			}
			SetRotationFrame (currentFrame);
			yield return new WaitForSeconds (timePerRotationFrame);
		}
		if (isShooting) {
			Fire ();
		}

	}

	/// <summary>
	/// Skips the fire tower, a missing or invisible building sprite, and out-of-range frames.
	/// </summary>
	public virtual void SetRotationFrame (int toFrame)
	{
		if (defensiveType == DefensiveType.FIRE_TOWER) {
			return;
		}
		if (buildingSprite == null || !buildingSprite.isVisible || toFrame >= totalFrames) {
			return;
		}

		int halfFrame = totalFrames / 2;

		if (mirrorTransform == null) {
			CacheFireAnimation ();
		}
		// Mirroring reads currentFrame, not the argument: with 16 frames, frame 12 shows frame 4
		// with x scale -1, while frame 8 itself is not flipped.
		if (mirrorImage && mirrorTransform != null) {
			if (currentFrame > halfFrame && currentFrame < totalFrames) {
				toFrame = totalFrames - currentFrame;
				mirrorTransform.localScale = new Vector3 (-1, 1, 1);
			} else {
				mirrorTransform.localScale = new Vector3 (1, 1, 1);
			}
		}
		if (tk2dObjectsToRotate != null) {
			foreach (tk2dSpriteAnimator spriteAnimator in tk2dObjectsToRotate) {
				if (spriteAnimator == null)
					continue;
				
				spriteAnimator.SetFrame (toFrame);
			}
		}

		// Finds the child Animation lazily when none is cached.
		if (fireAnimation == null) {
			fireAnimation = GetComponentInChildren<Animation>();
			CacheFireAnimation ();
		}
		if (fireAnimation != null) {
			// Clip states are named "1" onward, so frame 0 uses state "1". Time 0 and speed 0 hold
			// the clip at its first pose until Fire sets the speed to 1. clipAnimations must have
			// an entry for each frame index that reaches here.
			string frame = (toFrame + 1).ToString ();
			fireAnimation.clip = clipAnimations [toFrame];
			fireAnimation [frame].time = 0;
			fireAnimation [frame].speed = 0;
			fireAnimation.Play ();
		}
	}

	/// <summary>
	/// Queues the target and starts a bullet. The queue is read only on the fire tower path of
	/// CreateBullet.
	/// </summary>
	public override void FireWithoutRotate (SoldierBaseObject targetUnit)
	{
		this.targetObj = targetUnit;	
		isMultipleShooting = true;
		listSoldiers.Add (targetUnit);
		StartCoroutine ("CreateBullet");
	}

	List<SoldierBaseObject> listSoldiers = new List<SoldierBaseObject>();
	List<BattleUnit> listSoldiersReplay = new List<BattleUnit>();

	public override void FireWithoutRotateReplay(BattleUnit bTargetUnit){
		isMultipleShooting = true;
		listSoldiersReplay.Add (bTargetUnit);
		StartCoroutine ("CreateBullet");
	}

	/// <summary>
	/// Plays the current clip at normal speed. The argument-free CancelInvoke drops every pending
	/// invoke, RandomRotate included.
	/// </summary>
	protected virtual void Fire ()
	{
		if (fireAnimation != null) {
			fireAnimation [fireAnimation.clip.name].speed = 1;
			fireAnimation.Play ();
		}
		CancelInvoke ();
		StartCoroutine ("CreateBullet");

	}

	/// <summary>
	/// Set by the two FireWithoutRotate methods and cleared by a non-forced SetWeapon.
	/// </summary>
	bool isMultipleShooting = false;
	
	/// <summary>
	/// Waits bulletDelay, then stops if no building object was given by SetBulletProperties. It
	/// spawns a pooled bullet and moves it to the bullet start point if there is one, otherwise to
	/// the tower. It then sets a local height of 15, plus 18 in z for the fire tower, while the
	/// auto cannon keeps its start-point height.
	/// </summary>
	IEnumerator CreateBullet ()
	{

		yield return new WaitForSeconds (bulletDelay);
		if (buildingObject == null) {
			yield break;
		}
		if (defensiveType == DefensiveType.FIRE_TOWER) {
			Vector3 createBulletPos = thisTransform.position;
			createBulletPos.z += 18;
			bullet = MyPoolManager.SpawnPrefab (bulletName, "Missile_lvl" + level, bulletPath + level, objectPreload, objectCullAbove, createBulletPos).gameObject.GetComponent<CurveBulletPrefab> ();

		} else {
			bullet = MyPoolManager.SpawnPrefab (bulletName, "Missile_lvl" + level, bulletPath + level, objectPreload, objectCullAbove, thisTransform.position).gameObject.GetComponent<CurveBulletPrefab> ();

		}

		bullet.thisTransform.parent = thisTransform.parent;
		bullet.thisTransform.position = thisTransform.position;
		bullet.SetShootCurve (bulletCurve, multiplySpeed, defensiveType);
		bullet.SetVariables (hitDamage, dType, dRadius, pTarget, pBonus, mortalBullet);
		if (bUnit != null) {
			bullet.SetReplayUnit (bUnit);
		}

		buildingObject.PlaySound ("Attack");
		if (bulletStartPosTransform != null) {
			bullet.thisTransform.parent = bulletStartPosTransform.parent;
			bullet.thisTransform.position = bulletStartPosTransform.position;
			bullet.thisTransform.rotation = bulletStartPosTransform.rotation;
		} else {
			bullet.thisTransform.position = thisTransform.position;
		}
		if (defensiveType == DefensiveType.FIRE_TOWER) {
			
			bullet.thisTransform.localPosition = new Vector3 (bullet.thisTransform.localPosition.x, 15, bullet.thisTransform.localPosition.z + 18);
		} else if (defensiveType != DefensiveType.AUTO_CANNON) {
			bullet.thisTransform.localPosition = new Vector3 (bullet.thisTransform.localPosition.x, 15, bullet.thisTransform.localPosition.z);
		}

		// The aim point on the targetPos field is raised by 5, or for javelins set to height 5 and
		// moved 10 in z.
		if (IsJaveline()) {
			targetPos = new Vector3(targetPos.x, 5, targetPos.z + 10);
		}else{
			targetPos.y += 5;
		}

		// For a fire tower with queued targets, it takes the head of the list for the current mode
		// and aims at that unit's next move position. If the unit is gone or dead, it destroys the
		// bullet, and it removes the head either way. This branch adds no shoot effect.
		if (defensiveType == DefensiveType.FIRE_TOWER && isMultipleShooting && (FightScreen.isReplay ? listSoldiersReplay.Count > 0 : listSoldiers.Count > 0)) {
			if (FightScreen.isReplay) {
				bUnit = listSoldiersReplay [0];

				if (bUnit != null && !bUnit.IsDie ()) {
					targetPos = bUnit.GetNextMovePos ();
					bullet.SetReplayUnit (bUnit);
					bullet.Reset (targetPos, targetObj, bulletSpeed, bulletName);
				} else {
					Destroy (bullet.gameObject);
				}
				listSoldiersReplay.RemoveAt (0);
			} else {
				targetObj = listSoldiers [0];

				if (targetObj != null && !targetObj.IsDie ()) {
					targetPos = targetObj.GetNextMovePos (gameObject);
					bullet.Reset (targetPos, targetObj, bulletSpeed, bulletName);
				} else {
					Destroy (bullet.gameObject);
				}
				listSoldiers.RemoveAt (0);
			}
		} else {
			bullet.Reset (targetPos, targetObj, bulletSpeed, bulletName);

			ShootEffect (bullet.thisTransform.position);
		}



		
	}
	
	/// <summary>
	/// The auto cannon effect appears at its effect start point and is skipped when that point is
	/// missing. Types not listed add nothing, though they still reset the half-second timer.
	/// </summary>
	public void ShootEffect (Vector3 effectPos)
	{
		if (Time.time > lastShootEffect) {
			lastShootEffect = Time.time + 0.5f;
			switch (defensiveType) {
			case BulletPrefab.DefensiveType.JAVELINE_LAUNCHER:
				EffectManager.Instance.Add (EffectReference.Type.JavelinLauncherFireProjectile, effectPos);
				break;
			case BulletPrefab.DefensiveType.CATAPULT:
				EffectManager.Instance.Add (EffectReference.Type.CatapultFireProjectile, effectPos);
				break;
			case BulletPrefab.DefensiveType.ROCK_THROWER:
				EffectManager.Instance.Add (EffectReference.Type.RockThrowerFireProjectile, effectPos);
				break;
			case BulletPrefab.DefensiveType.AUTO_CANNON:
				if (effectStartPosTransform != null) {
					EffectManager.Instance.Add (EffectReference.Type.AutoCannonFireProjectile, effectStartPosTransform.position);
				}
				
				break;
			case BulletPrefab.DefensiveType.FIRE_TOWER:
				EffectManager.Instance.Add(EffectReference.Type.FireTowerProjectile, effectPos);
				break;
			default:
				break;
			}
		}
	}
	
	/// <summary>
	/// Keeps the cached references, resets the animators and resumes the idle loop after 2 to 5
	/// seconds.
	/// </summary>
	public override void StopFightEvent ()
	{
		isShooting = false;
		if (fireAnimation != null) {
			fireAnimation.Stop ();
		}
		ResetAnimators ();
		Invoke ("RandomRotate", UnityEngine.Random.Range (2, 6));
	}
	
	/// <summary>
	/// Stops every invoke and coroutine and drops the cached animation, mirror and animators.
	/// CacheFireAnimation and SetRotationFrame refill them on next use.
	/// </summary>
	public override void StopAttackEvent ()
	{
		isShooting = false;
		CancelInvoke ();
		StopAllCoroutines ();
		if (fireAnimation != null) {
			fireAnimation.Stop ();
			fireAnimation = null;
		}
		mirrorTransform = null;
		tk2dObjectsToRotate = null;
	}
	
	/// <summary>
	/// Subclasses return true to use the javelin aim offset in CreateBullet.
	/// </summary>
	public virtual bool IsJaveline ()
	{
		return false;
	}
}

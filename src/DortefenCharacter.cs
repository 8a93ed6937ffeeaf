/*
 * Init sets up the body: it converts the level to its prefab level, finds the shadows and sprite
 * cache, and resets tints and pending shots. Destroy undoes hiding and tints when the body goes
 * back to the pool. Clips are named from level, state and substate; facing left flips each
 * animator's x scale. AddShootEffect queues a shot using the target from the latest AttackPrepare
 * and the damage settings from SetBulletProperties; DoUpdate applies it once its flight time has
 * passed. PrepareJump sets up a jump and UnitJump advances it each frame.
 */
using System.Collections.Generic;
using UnityEngine;

// The sprite body of a troop: plays its clip by state, facing and level, keeps its shadows, jumps it over walls and fires its bullets.
public class DortefenCharacter : MonoBehaviour
{
	public enum Substate
	{
		CENTER,
		TOP,
		UP,
		DOWN,
		BOTTOM,
		NORMAL = CENTER
	}

	/// <summary>
	/// One bullet in flight. Its target and damage are copied when it is fired, so a later
	/// AttackPrepare does not change it.
	/// </summary>
	class Shot
	{
		public float hitTime;
		public float damage;
		public Vector3 pos;
		public SoldierBaseObject unit;
		public TileObject building;
	}

	public ShadowClient[] shadows;
	public BuildingPrefabData spriteAnimationCache;
	public AnimationCurve jumpCurve;
	public float bulletSpeed = 150f;

	protected int unitType;
	protected int level = 1;
	protected bool isFaceLeft;
	UnitBaseObject.State animState;
	Substate animSubstate;
	float animSpeed = 1f;
	float attackSpeed = 1f;
	float hitTime;
	bool isHidden;
	bool isRage;
	bool isJumpEffect;

	UnitManager bulletManager;
	SoldierBaseObject owner;
	int damageType;
	float damageRadius;
	Vector3 targetPos;
	float damage;
	SoldierBaseObject targetUnit;
	TileObject targetObj;
	List<Shot> shots = new List<Shot>();

	Vector3 jumpStart;
	Vector3 jumpEnd;
	float jumpTime;
	float jumpDuration;
	float jumpDistance;

	public void Init(int uType, int uLevel)
	{
		unitType = uType;
		level = SoldierReference.GetPrefabLevel(uType, uLevel);
		if (shadows == null || shadows.Length == 0)
		{
			shadows = GetComponentsInChildren<ShadowClient>(true);
			Transform shadow = transform.Find("Shadow");
			// The child named Shadow is used only when no ShadowClient was found among the
			// children, inactive ones included.
			if (shadows.Length == 0 && shadow != null)
				shadows = new ShadowClient[] { shadow.GetComponent<ShadowClient>() };
		}
		if (spriteAnimationCache == null)
			spriteAnimationCache = GetComponent<BuildingPrefabData>() ?? gameObject.AddComponent<BuildingPrefabData>();
		spriteAnimationCache.Init();
		shots.Clear();
		isHidden = isRage = isJumpEffect = false;
		animSpeed = 1f;
		SetColor(Color.white);
	}

	string ClipName()
	{
		// Example: level 3 attacking in the TOP substate plays "Lv3_ATTACK_TOP"; at level 1 the
		// prefix is dropped, giving "ATTACK_TOP".
		return (level > 1 ? "Lv" + level + "_" : "") + animState + "_" + animSubstate;
	}

	void Play()
	{
		foreach (tk2dSpriteAnimator animator in spriteAnimationCache.spriteAnimators)
		{
			Vector3 scale = animator.transform.localScale;
			// Only the sign of x changes, so the prefab's size is kept.
			scale.x = isFaceLeft ? -Mathf.Abs(scale.x) : Mathf.Abs(scale.x);
			animator.transform.localScale = scale;
			animator.Play(ClipName());
		}
	}

	void SetColor(Color color)
	{
		foreach (tk2dBaseSprite sprite in GetComponentsInChildren<tk2dBaseSprite>(true))
			sprite.color = color;
	}

	public void PlayAnimation(UnitBaseObject.State state, Substate substate, bool faceLeft)
	{
		animState = state;
		animSubstate = substate;
		isFaceLeft = faceLeft;
		Play();
	}

	public void UpdateSubstate(Substate substate, bool faceLeft, bool isForce = false)
	{
		// Unless forced, the clip replays only when the substate or facing changes, so calling
		// this every frame does not restart it.
		if (isForce || substate != animSubstate || faceLeft != isFaceLeft)
			PlayAnimation(animState, substate, faceLeft);
	}

	public void RepeatAttackAnimation()
	{
		if (animState == UnitBaseObject.State.ATTACK)
			Play();
	}

	public void PlayQuickSand()
	{
		PlayAnimation(UnitBaseObject.State.QUICK_SAND, animSubstate, isFaceLeft);
	}

	public void PlayFasterSpeed()
	{
		animSpeed = BattleReplay.playSpeed;
	}

	public void SetLevel(int prefabLevel)
	{
		level = prefabLevel;
		Play();
	}

	public void SetAttackSpeed(float aSpeed, float aHitTime)
	{
		attackSpeed = aSpeed;
		hitTime = aHitTime;
	}

	public void Hide(bool isHide)
	{
		isHidden = isHide;
		foreach (Renderer r in spriteAnimationCache.spriteRenderers)
			r.enabled = !isHide;
	}

	public float GetYBound()
	{
		float top = 0f;
		foreach (Renderer r in spriteAnimationCache.spriteRenderers)
			top = Mathf.Max(top, r.bounds.max.z - transform.position.z);
		return top;
	}

	public virtual Vector3 GetSpawnPos()
	{
		return transform.position;
	}

	public AnimationCurve GetJumpCurve()
	{
		if (jumpCurve == null)
			jumpCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.5f, 0.5f), new Keyframe(1f, 0f));
		return jumpCurve;
	}

	public void PrepareJump(Vector3 landPos, float jumpSpeed)
	{
		jumpStart = transform.position;
		jumpEnd = landPos;
		jumpDistance = (jumpEnd - jumpStart).magnitude;
		// Duration is distance over speed, with a floor of 0.1 s: 20 units at speed 40 take 0.5 s.
		// The floor also keeps a jump in place from dividing by zero in UnitJump.
		jumpDuration = Mathf.Max(0.1f, jumpDistance / jumpSpeed);
		jumpTime = 0f;
	}

	// Moves the body one frame along the arc; jumpZPos is where its shadow stays on the ground.
	public void UnitJump(out float jumpZPos)
	{
		jumpTime += Time.deltaTime;
		// k stops at 1, so calls after the landing hold the body on the end point of the default
		// curve.
		float k = Mathf.Min(1f, jumpTime / jumpDuration);
		Vector3 ground = jumpStart + (jumpEnd - jumpStart) * k;
		jumpZPos = ground.z;
		// Height is the curve value times half the distance: with the default curve, a 20-unit
		// jump peaks 5 units up at its middle.
		transform.position = ground + new Vector3(0f, 0f, GetJumpCurve().Evaluate(k) * jumpDistance * 0.5f);
	}

	public void SetBulletProperties(UnitManager manager, SoldierBaseObject soldier, int dType, float dRadius, int uType)
	{
		bulletManager = manager;
		owner = soldier;
		damageType = dType;
		damageRadius = dRadius;
		// This also overwrites the unitType set by Init.
		unitType = uType;
	}

	public void AttackPrepare(Vector3 aPos, float hitDamage, SoldierBaseObject opponent, TileObject building, bool isReAim)
	{
		targetPos = aPos;
		damage = hitDamage;
		targetUnit = opponent;
		targetObj = building;
	}

	// A shooting troop deals its damage through the bullet, which lands after its flight time (a replayed troop has no owner and deals none).
	public void AddShootEffect()
	{
		if (owner == null || !owner.IsShootingUnit())
			return;
		Shot shot = new Shot();
		shot.damage = damage;
		shot.pos = targetPos;
		shot.unit = targetUnit;
		shot.building = targetObj;
		// Flight time is distance over bulletSpeed: a target 300 units away at the default speed
		// of 150 is hit 2 seconds later.
		shot.hitTime = Time.time + (targetPos - transform.position).magnitude / bulletSpeed;
		shots.Add(shot);
	}

	public void DoUpdate()
	{
		for (int i = 0; i < shots.Count; i++)
		{
			if (Time.time < shots[i].hitTime)
				continue;
			Hit(shots[i]);
			// Removing at i and stepping i back keeps the next shot from being skipped.
			shots.RemoveAt(i);
			i--;
		}
	}

	void Hit(Shot shot)
	{
		if (shot.unit != null)
		{
			// A shot at a unit that has died meanwhile is lost; it does not fall through to the
			// building.
			if (shot.unit.IsDie())
				return;
			shot.unit.SendMessage("GetHit", shot.damage, SendMessageOptions.DontRequireReceiver);
			// Damage type 1 also spreads the damage around the impact point, with the radius
			// rounded up: 1.2 becomes 2.
			if (damageType == 1 && bulletManager != null)
				bulletManager.AreaDamage(shot.damage, shot.pos, (int)Mathf.Ceil(damageRadius), shot.unit.GetUnitGroup(), shot.unit, !owner.IsDefendUnit(), true);
		}
		else if (shot.building != null && shot.building.IsExist())
		{
			shot.building.SendMessage("GetHit", shot.damage, SendMessageOptions.DontRequireReceiver);
			if (damageType == 1)
				TileMap.AreaDamageBuildingFromUnit(shot.pos, shot.damage);
		}
	}

	public void RageSpellEffect(bool isOn, float hitDamage)
	{
		isRage = isOn;
		SetColor(isOn ? new Color(1f, 0.5f, 0.8f, 1f) : Color.white);
	}

	public void UnitJumpEffect()
	{
		isJumpEffect = !isJumpEffect;
		// Each call toggles the tint. Turning it off restores the rage tint while rage is on.
		SetColor(isJumpEffect ? new Color(0.6f, 1f, 0.6f, 1f) : (isRage ? new Color(1f, 0.5f, 0.8f, 1f) : Color.white));
	}

	public void UnitHealEffect()
	{
		SetColor(new Color(0.7f, 1f, 0.7f, 1f));
		CancelInvoke("EndHealEffect");
		// A new heal restarts the half-second timer, so overlapping heals keep the tint on longer.
		Invoke("EndHealEffect", 0.5f);
	}

	void EndHealEffect()
	{
		SetColor(isRage ? new Color(1f, 0.5f, 0.8f, 1f) : Color.white);
	}

	public void DestroyWeapon()
	{
		// Bullets still in flight are dropped and deal no damage.
		shots.Clear();
	}

	// Puts the body back as it was spawned, for the pool.
	public virtual void Destroy()
	{
		// This also cancels a pending EndHealEffect.
		CancelInvoke();
		if (isHidden)
			Hide(false);
		isRage = isJumpEffect = false;
		SetColor(Color.white);
	}
}

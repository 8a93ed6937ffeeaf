/*
 * A unit in a battle replay, built on UnitBaseObject. Init wires in the character, path finder,
 * stats and health or crown HUD, and it must run before the other methods. The move methods set
 * targetPos and movePath and derive moveSpeed from the path length, the action time and the replay
 * speed. The attack methods and ReachDestination switch to ATTACK once the unit is within
 * minAttackDistance. GetHit adds to or subtracts from currentDamage and kills the unit once the
 * damage reaches hitPoints. Rage, freeze and jump spells add timed effects through Invoke, and
 * SetState refuses RUN and ATTACK while the unit is frozen.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BattleUnit : UnitBaseObject
{
	protected	float	attackSpeed;
	protected	float	actionTime;
	/// <summary>
	/// Damage taken so far. Negative damage passed to GetHit raises it, positive damage lowers it,
	/// and healing never takes it below 0.
	/// </summary>
	private	float	currentDamage;
	/// <summary>
	/// Base speed saved by SetProperties. It is the fallback speed and the floor and ceiling for
	/// speeds derived from a path.
	/// </summary>
	private	float	standardMoveSpeed;

	protected Vector3 targetPos;

	private tk2dSpriteAnimator spriteEffect;

	private HUDSlider healthProgress;
	private HUDButton crownImage;

	protected float animationDelay = 0.6f;
	/// <summary>
	/// SetProperties overwrites this through an out parameter, so this initializer only holds until
	/// that call.
	/// </summary>
	protected float animationHitTime = 0.5f;

	protected float flyUnitZ = 60f;

	protected Vector3 healthBarPos = new Vector3(-13, 0, 15);
	public Vector3 heroHealthBarPos = new Vector3(-24, 0, 10);

	protected Vector3 crownPos = new Vector3(-38.3f, 0, 10);

	/// <summary>
	/// Height offset added on z when placing a bar or crown. It is read from the HealthPoint child
	/// for heroes and from the character's Y bound for other units.
	/// </summary>
	protected float topSprite;
	/// <summary>
	/// Counts jump-spell triggers. ResetShader repeats the effect only while this is exactly 1.
	/// </summary>
	private	int	jumpShaderIndex;
	private	bool	isDefendUnit;

	protected	float	attackDistance;
	/// <summary>
	/// Distance within which arriving at or being ordered toward targetPos starts the ATTACK state.
	/// </summary>
	private	float	minAttackDistance;
	private	float	healthBarFadeTime = 3;

	protected BattleUnit opponentUnit;

	private	bool	isStartAttack;
	protected bool isAttackUnit;

	private Transform healthPoint;

	/// <summary>
	/// Minimum attack range in tiles. It is an instance field, so SetProperties raising it to 2 for
	/// the elite hero affects only that unit.
	/// </summary>
	private float MIN_ATTACK_TILE = 1.2f;

	private bool isRageSpellApply;
	private int speedBoost;

	/// <summary>
	/// Time.time after which CheckFreezeEffect ends the freeze.
	/// </summary>
	private float freezeEffectTime;
	private bool isFreeze;
	private bool isQuickSandEnd;

	public DortefenCharacter CharacterControl { get { return characterControl; } }

	/// <summary>
	/// Spawns the pooled crown on first access and parents it to the unit. It is placed at crownPos
	/// plus the HealthPoint child's z, so the unit is expected to have a child with that name.
	/// </summary>
	public HUDButton CrownImage
	{
		get
		{
			if (healthPoint == null)
			{
				healthPoint = transform.Find("HealthPoint");
			}

			if (crownImage == null)
			{
				Transform buttonT = MyPoolManager.Spawn("BtnHeroCrown", false, true);
				topSprite = healthPoint.localPosition.z;

				Utils.SetParent(thisTransform, buttonT);
				buttonT.localPosition += crownPos + new Vector3(0, 0, topSprite);
				crownImage = buttonT.GetComponent<HUDButton>();
				crownImage.Init(true, true);
			}
			return crownImage;
		}
	}

	public void RemoveCrownImage()
	{
		if (crownImage != null)
		{
			MyPoolManager.Despawn(crownImage.transform);
			crownImage = null;
		}
	}

	/// <summary>
	/// Spawns the bar on first access, choosing one of four pooled prefabs by defender or attacker
	/// and hero or non-hero. Any read of this property can therefore create a bar, which is why
	/// HideHealthBar checks the field instead.
	/// </summary>
	public HUDSlider HealthProgress
	{
		get
		{
			if (healthPoint == null)
			{
				healthPoint = transform.Find("HealthPoint");
			}

			if (healthProgress == null)
			{
				Transform progressT;
				if (isDefendUnit)
				{
					if (IsHero())
					{
						progressT = MyPoolManager.Spawn("HeroEnemyHealthBar", false, true);

						topSprite = healthPoint.localPosition.z;
					}
					else
					{
						progressT = MyPoolManager.Spawn("CharacterEnemyHealthProgress", false, true);

						topSprite = characterControl.GetYBound();
					}
				}
				else
				{
					if (IsHero())
					{
						progressT = MyPoolManager.Spawn("HeroHealthBar", false, true);

						topSprite = healthPoint.localPosition.z;
					}
					else
					{
						progressT = MyPoolManager.Spawn("CharacterHealthProgress", false, true);

						topSprite = characterControl.GetYBound();
					}
				}

				Utils.SetParent(thisTransform, progressT);
				if (IsHero())
				{
					progressT.localPosition += heroHealthBarPos + new Vector3(0, 0, topSprite);
				}
				else
				{
					progressT.localPosition += healthBarPos + new Vector3(0, 0, topSprite);
				}
				healthProgress = progressT.GetComponent<HUDSlider>();
				healthProgress.Init(true);
			}

			return healthProgress;
		}
	}

	public void RemoveHealthProgress()
	{
		if (healthProgress != null)
		{
			MyPoolManager.Despawn(healthProgress.transform);
			healthProgress = null;
		}
	}

	/// <summary>
	/// The order matters here. characterControl must be set before ShowEffectWhenDeploy, which
	/// reads its first shadow, and before SetState. SetProperties must run before ShowHealthBar,
	/// which divides by hitPoints.
	/// </summary>
	public void Init(Vector3 unitOffset, int sType,  int sLevel, DortefenCharacter dortefenCharacter, int sDirection, bool isDefend) 
	{
		isDefendUnit = isDefend;

		// Puts the attack cooldown's start at deployment, so AttackObject can fire on the first
		// frame after it.
		lastAttackTime = Time.time;
	
		thisTransform = transform;

		snapOffset = unitOffset;

		if (IsFlyUnit())
			Utils.SetPositionY(thisTransform, snapOffset.y);

		unitType = sType;
		unitLevel = sLevel;

		characterControl = dortefenCharacter;
		ShowEffectWhenDeploy();

		spriteDirection = (DortefenCharacter.Substate) sDirection;

		SetState(State.IDLE, spriteDirection);

		isDespawn = false;
		isFreeze = false;
		isQuickSandEnd = false;

		movePath = new List<Vector3>();
		wallPath = new List<Vector3>();

		pathFinder = Director.Instance.CurrentScreen.GetFinder();

		SetProperties();
		
		Substart();

		MoveShadow();

		if (unitType == SoldierReference.UNIT_BANDIT)
			currentSoundAttackIndex = Random.Range(0, 8);

		if (IsHero())
		{
			ShowHealthBar();

			CrownImage.SetText(sLevel.ToString());
			CrownImage.Show();
		}

		// Non-falconer defenders get a bar at once. Attackers only get one when hit.
		if (isDefendUnit && !IsFalconer())
		{
			ShowHealthBar();
		}
			

		characterControl.SetBulletProperties(null, null, 0, 0, unitType);

		// The sink offset grows with the character's height, for example a Y bound of 100 gives a
		// z offset of -1.8.
		quickSandOffset = new Vector3(0, 0, -characterControl.GetYBound() * 0.018f);
		jumpShaderIndex = 0;

		testName = "Unit" + Random.Range(0, 100);
	}

	private bool IsHero()
	{
		return unitType == SoldierReference.UNIT_HERO_ELITE || unitType == SoldierReference.UNIT_HERO_GOLEM;
	}

	public virtual void SetManager(BattleReplay battleReplay, int uIndex)
	{

	}

	private void HideHealthBar()
	{
		CancelInvoke("FadeOutHealthBar");

		if (healthProgress != null)
			HealthProgress.Hide();

	}

	/// <summary>
	/// Fraction of health left. SetProperties keeps aMaxValue at 1 or more, so the division never
	/// divides by zero.
	/// </summary>
	private float CalculateSliderValue(float crtValue, float aMaxValue)
	{
		return crtValue / aMaxValue;
	}

	private void ShowHealthBar()
	{
		// For example, 120 hit points with 90 damage gives 30, and the slider is set to 0.25.
		float currentHitpoint = Mathf.Max(0.0f, hitPoints - currentDamage);

		HealthProgress.Show();
		HealthProgress.slider.sliderValue = CalculateSliderValue(currentHitpoint, hitPoints);

		// Attacking non-hero units fade the bar after healthBarFadeTime seconds. Cancelling first
		// restarts the 3 s timer on every hit.
		if (!IsHero() && !isDefendUnit)
		{
			CancelInvoke("FadeOutHealthBar");
			Invoke("FadeOutHealthBar", healthBarFadeTime);
		}

		HealthProgress.ChangeForeGroundSprite(!isDefendUnit);
	}

	private void FadeOutHealthBar()
	{
		HealthProgress.FadeOut();
	}

	/// <summary>
	/// Loads stats, then derives ranges in world units. For example, a standDistance of 0.5 gives
	/// an attack range of max(1.2, 0.5), which is 1.2 tiles, and minAttackDistance of 3.5 tiles,
	/// each times FLOOR_HEIGHT. The executor uses standDistance directly.
	/// </summary>
	public void SetProperties() 
	{
		SoldierReference.SetUnitProperties(unitType, unitLevel, out attackSpeed, out animationHitTime, out moveSpeed, out hitPoints, out standDistance);

		characterControl.SetAttackSpeed(attackSpeed, animationHitTime);

		if (unitType == SoldierReference.UNIT_EXECUTOR)
		{
			attackDistance = standDistance * FightScreen.FLOOR_HEIGHT;
		}
		else
		{
			if (unitType == SoldierReference.UNIT_HERO_ELITE)
				MIN_ATTACK_TILE = 2.0f;

			attackDistance = Mathf.Max(MIN_ATTACK_TILE, standDistance) * FightScreen.FLOOR_HEIGHT;
		}

		minAttackDistance = (standDistance + 3.0f) * FightScreen.FLOOR_HEIGHT;

		standardMoveSpeed = moveSpeed;
		
		// The floor of 1 keeps the slider division and the death check meaningful for units whose
		// data gives 0.
		hitPoints = Mathf.Max(hitPoints, 1);
	}

	public void SetInitialFace(UnitBaseObject pSoldier, DortefenCharacter.Substate sDirection, bool faceLeft)
	{
		spriteDirection = sDirection;
		isFaceLeft = faceLeft;
		parentSoldier = pSoldier;
	}

	public void SetPlaySpeed(float xSpeed)
	{
		// Unlike StartMoveAction, this scales the current speed and then adds OffSetSpeed's
		// constant on top.
		moveSpeed *= xSpeed;

		characterControl.PlayFasterSpeed();

		OffSetSpeed();
	}

	/// <summary>
	/// Opening move that is timed to end in 1.5 s. The incoming path is reversed, its new first
	/// point is dropped and targetPos is appended, so pathCount still matches the list.
	/// </summary>
	public void StartFirstMove(Vector3 objPos, List<Vector3>mPath, List<Vector3>wPath) 
	{
		actionTime = 1.5f;
		targetPos = objPos;

		// Empties the lists held so far before replacing them with the caller's lists, which are
		// reversed in place below.
		movePath.Clear();
		wallPath.Clear();

		movePath = mPath;
		wallPath = wPath;

		pathCount = movePath.Count;

		if (pathCount > 0)
		{
			movePath.Reverse();
			wallPath.Reverse();

			movePath.RemoveAt(0);
			movePath.Add(targetPos);
			tmpVector3 =thisTransform.position;
			float aDistance = 0;

			// Sums the distances from the current position through each path point. For example, a
			// total of 30 over 1.5 s gives ceil(20) - 0.5, which is 19.5.
			for (int i=0; i<pathCount; i++)
			{
				aDistance += Utils.VectorDistance(tmpVector3, movePath[i]);
				tmpVector3 = movePath[i];
			}

			moveSpeed = Mathf.Ceil(aDistance / actionTime) - 0.5f;

			UpdateMoveDirection(targetPos);

			SetState(State.RUN, spriteDirection);
		}
		else
		{
			moveSpeed = standardMoveSpeed;
		}

		moveSpeed *= BattleReplay.playSpeed;
		OffSetSpeed();
	}

	public void SetOpponentUnit(BattleUnit bUnit)
	{
		opponentUnit = bUnit;

		// The unit counts as attacking a unit only when the opponent exists and is still alive.
		if (opponentUnit != null && !opponentUnit.IsDie())
		{
			isAttackUnit = true;
		}
		else
		{
			isAttackUnit = false;
		}
	}

	/// <summary>
	/// Moves straight to objPos with no path. The speed is the standard speed plus 2.4 unless a
	/// subclass reports an active speed boost.
	/// </summary>
	public virtual void StartMoveAndAttackUnit(Vector3 objPos, bool isAttackMode)
	{
		if (hitPoints <= 0)
			return;
		
		targetPos = objPos;
		pointPos = targetPos + snapOffset;

		if (!IsSpeedBoost())
		{
			moveSpeed = standardMoveSpeed + 2.4f;
			ResetSpeedBoost();
		}

		isFirstMove = false;
		UpdateMoveDirection(targetPos);
		isFirstMove = true;

		isGetPos = false;
		isJumping = false;

		isStartAttack = true;

		SubMoveSettings();

		SetState(State.RUN, spriteDirection);

		// The target marker is shown only for attackers and is despawned after 2.5 s. Any failure
		// while adding the effect is ignored so the move still goes ahead.
		if (isAttackMode && !isDefendUnit)
		{
			try
			{
				effectTrans = EffectManager.Instance.AddAndReturnTarget(EffectReference.Type.TroopGeneralTarget, targetPos);
				MyPoolManager.DespawnPrefab(effectTrans, 2.5f);
			}
			catch (System.Exception)
			{
			}
		}
	}

	public virtual void SubMoveSettings()
	{
		
	}

	public virtual void StartMoveAction(float aTime, Vector3 objPos, bool isAttackMode, List<Vector3> mPath, List<Vector3> wPath)
	{
		if (hitPoints <= 0)
			return;
		
		actionTime = aTime;
		targetPos = objPos;

		movePath.Clear();
		wallPath.Clear();

		movePath = mPath;
		wallPath = wPath;
		pathCount = movePath.Count;

		// For ground units with a path, the final path point is moved by snapOffset and corrected
		// on z so the unit stops where pointPos expects it.
		if (pathCount > 0 && !IsFlyUnit())
		{
			pointPos = movePath[movePath.Count - 1] + snapOffset;
			movePath[(pathCount - 1)] = CalculateOffsetZ(movePath[(pathCount - 1)] + snapOffset);
		}
		else
		{
			pointPos = targetPos + snapOffset;
		}

		if (actionTime > 0 && pathCount > 0 && !IsFlyUnit())
		{
			float aDistance = 0;
			tmpVector3 =thisTransform.position;


			for (int i=0; i<pathCount; i++)
			{
				aDistance += Utils.VectorDistance(tmpVector3, movePath[i]);
				tmpVector3 = movePath[i];
			}

			// For example, a distance of 60 over 2 s gives 30 - 5, which is 25. With a standard
			// speed of 10 this is clamped to 13, and a Buick or Scorpion with a 10-point path adds
			// min(8, 5), giving 18.
			moveSpeed = Mathf.Ceil(aDistance / actionTime) - 5;

			if (!isRageSpellApply)
			{
				moveSpeed = Mathf.Max(moveSpeed, standardMoveSpeed);
				moveSpeed = Mathf.Min(moveSpeed, standardMoveSpeed + 3);

				if (unitType == SoldierReference.UNIT_BUICK || unitType == SoldierReference.UNIT_SCORPION)
				{
					float catchUpMoveSpeed = Mathf.Min(8, pathCount * 0.5f);
					moveSpeed += catchUpMoveSpeed;
				}
			}
			else
			{
				// While rage is active the clamp is skipped and speedBoost is zeroed, so
				// RemoveRageEffect later subtracts nothing from this newly computed speed.
				speedBoost = 0;
			}
		}
		else
		{
			// Flying units, empty paths and non-positive action times use the standard speed, plus
			// 2.4 for flyers. A negative action time also slows the unit by a quarter.
			moveSpeed = IsFlyUnit() ? standardMoveSpeed + 2.4f : standardMoveSpeed;
			if (actionTime < 0)
				moveSpeed = moveSpeed * 0.75f;
		}
			
		moveSpeed *= BattleReplay.playSpeed;
		OffSetSpeed();

		// A flying unit that is already within attack range of its target snaps to its flight
		// height on y.
		if (IsFlyUnit() && Utils.VectorDistance(thisTransform.position, pointPos) < attackDistance)
			Utils.SetPositionY(thisTransform, snapOffset.y);

		isFirstMove = false;
		UpdateMoveDirection(targetPos);
		isFirstMove = true;

		isGetPos = false;
		isJumping = false;
		
		SetState(State.RUN, spriteDirection);

		if (isAttackMode && !isDefendUnit)
		{
			try
			{
				effectTrans = EffectManager.Instance.AddAndReturnTarget(EffectReference.Type.TroopGeneralTarget, targetPos);
				MyPoolManager.DespawnPrefab(effectTrans, 2.5f);
			}
			catch (System.Exception)
			{
			}

		}
	}

	/// <summary>
	/// Adds a fixed amount after the playSpeed multiply: +1 at 2× and +3 at 4×, with flyers getting
	/// net -1.4 and -4.1. For example, a flyer with standard speed 10 at 2× gets 12.4 × 2 + 1 -
	/// 2.4, which is 23.4. Other play speeds are left unchanged.
	/// </summary>
	private void OffSetSpeed()
	{
		if (BattleReplay.playSpeed == 2)
		{
			moveSpeed++;

			if (IsFlyUnit())
			{
				moveSpeed -= 2.4f;
			}
		}
		else if (BattleReplay.playSpeed == 4)
		{
			moveSpeed += 3;

			if (IsFlyUnit())
				moveSpeed -= 7.1f;
		}
	}
		

	public void StartUnitAttack(int sDirection, Vector3 objPos)
	{
		if (hitPoints <= 0)
			return;
		
		targetPos = objPos;
		UpdateMoveDirection(targetPos);
		isStartAttack = true;

		// Outside minAttackDistance, isStartAttack stays set, so ReachDestination starts the
		// attack when the unit arrives.
		if (Utils.VectorDistance(thisTransform.position, targetPos) <= minAttackDistance)
		{
			spriteDirection = (DortefenCharacter.Substate) sDirection;
			SetState(State.ATTACK, spriteDirection);
		}
	}

	public void StopUnitAttack(int sDirection)
	{
		// The flags are cleared even for dead units, before the hit-point check.
		isAttackUnit = false;
		isStartAttack = false;

		if (hitPoints <= 0)
			return;
		
		spriteDirection = (DortefenCharacter.Substate) sDirection;
		SetState(State.IDLE, spriteDirection);
	}

	public void UpdateUnitFace(Vector3 lookAtPos, BattleUnit battleUnit, bool isShowAttackCircle)
	{
		if (hitPoints <= 0)
			return;
		
		targetPos = lookAtPos;
		UpdateMoveDirection(targetPos);
		characterControl.AttackPrepare(targetPos, 0.0f, null, null, true);

		if (isShowAttackCircle && battleUnit != null && !isDefendUnit)
		{
			try
			{
				effectTrans = EffectManager.Instance.AddAndReturnTarget(EffectReference.Type.TroopGeneralTarget, lookAtPos);
				// The "01_" prefix is added to the pooled marker's name before it is handed to
				// battleUnit through SetEffectTrans.
				effectTrans.name = "01_" + effectTrans.name;
				MyPoolManager.Despawn(effectTrans, 2.5f);
				battleUnit.SetEffectTrans(effectTrans);
			}
			catch (System.Exception)
			{
			}
		}
	}

	public void UpdateUnitRageSpell(int SpeedBost)
	{
		if (hitPoints <= 0)
			return;

		// Each call refreshes the visual and restarts the removal timer. The speed boost itself is
		// applied only once until RemoveRageEffect clears the flag.
		characterControl.RageSpellEffect(true, 0);

		CancelInvoke("RemoveRageEffect");
		Invoke("RemoveRageEffect", SpellReference.GetRageEffectTime());

		if (!isRageSpellApply)
		{
			speedBoost = SpeedBost;
			isRageSpellApply = true;
			ApplyRageEffect(SpeedBost);
		}
	}

	public void UpdateUnitFreezeSpell(float skillTime)
	{
		if (hitPoints <= 0)
			return;
		
		Singleton<SpecialEffectManager>.Instance.GrayScaleGroupOn(characterControl.spriteAnimationCache.spriteRenderers, 0.25f, skillTime);

		// Flyers play FREEZE and ground units play IDLE. After that, isFreeze makes SetState drop
		// any RUN or ATTACK request.
		if (IsFlyUnit())
		{
			SetState(State.FREEZE, spriteDirection);
		}
		else
		{
			SetState(State.IDLE, spriteDirection);
		}

		isFreeze = true;
		
		CancelInvoke("CheckFreezeEffect");
		// Checks begin 0.2 s before skillTime and then repeat every 0.2 s. With skillTime 5 at 1×,
		// the end time is now + 4 but the first check comes at 4.8 s, so the freeze ends then.
		InvokeRepeating("CheckFreezeEffect", skillTime - 0.2f, 0.2f);

		freezeEffectTime = Time.time + skillTime / BattleReplay.playSpeed - 1;
	}

	private void CheckFreezeEffect()
	{
		if (IsDie())
		{
			StopFreezeEffect();
			return;
		}
		
		if (Time.time > freezeEffectTime)
		{
			StopFreezeEffect();
		}

	}

	private void StopFreezeEffect()
	{
		CancelInvoke("CheckFreezeEffect");
		isFreeze = false;
	}

	public virtual void ApplyRageEffect(int SpeedBost)
	{
		// The boost is added only while the unit is running.
		if (state == State.RUN)
		{
			speedBoost = SpeedBost;
			moveSpeed += speedBoost;
		}
	}

	public virtual void RemoveRageEffect()
	{
		isRageSpellApply = false;

		// The boost is taken off only if the unit is still running. Otherwise speedBoost keeps its
		// value.
		if (speedBoost > 0)
		{
			if (state == State.RUN)
			{
				moveSpeed -= speedBoost;
				speedBoost = 0;
			}
		}

		characterControl.RageSpellEffect(false, 0);
	}

	/// <summary>
	/// Plays the jump effect twice per trigger. The index goes 0 to 1 and ResetShader calls this
	/// again after 0.1 s. The index then goes to 2, and the next ResetShader sets it back to 0.
	/// </summary>
	public void UpdateUnitJumpSpell()
	{
		if (hitPoints <= 0)
		{
			ResetShader();
			return;
		}

		jumpShaderIndex ++;
		Invoke("ResetShader", 0.1f);
		characterControl.UnitJumpEffect();
	}

	private void ResetShader()
	{
		if (jumpShaderIndex == 1)
		{
			Invoke ("UpdateUnitJumpSpell", 0.1f);
		}
		else
		{
			jumpShaderIndex = 0;
		}
	}

	public void StartIdle()
	{
		SetState(State.IDLE, spriteDirection);
	}

	/// <summary>
	/// On arrival the unit applies depthOffset and idles. It starts the pending attack only if one
	/// was ordered and the target is within minAttackDistance.
	/// </summary>
	public override void ReachDestination()
	{
		pathCount = 0;
		transform.localPosition += depthOffset;
		SetState(State.IDLE, spriteDirection);
			
		if (isStartAttack && Utils.VectorDistance(thisTransform.position, targetPos) <= minAttackDistance)
		{
			isStartAttack = false;
			UpdateMoveDirection(targetPos);
			SetState(State.ATTACK, spriteDirection);
		}
	}

	public override void AttackObject()
	{
		// The cooldown is attackSpeed / playSpeed with a floor of 0.1 s. For example, an
		// attackSpeed of 1.5 at 4× gives 0.375 s, while the sapper at 4× uses attackSpeed / 2,
		// which is 0.75 s.
		if (Time.time > lastAttackTime)
		{
			if (unitType == SoldierReference.UNIT_SAPPER && BattleReplay.playSpeed == 4)
			{
				lastAttackTime = Time.time + Mathf.Max(0.1f, attackSpeed / 2.0f);
			}
			else
			{
				lastAttackTime = Time.time + Mathf.Max(0.1f, attackSpeed / (float)BattleReplay.playSpeed);
			}

			if (!IsShootingUnit() && unitType != SoldierReference.UNIT_PEKKA)
			{
				characterControl.RepeatAttackAnimation();
			}

			PlaySound(GetAttackString());

			// The golem and PEKKA effects are delayed by 0.5 s, and all others start immediately.
			if (unitType == SoldierReference.UNIT_HERO_GOLEM			|| 
				unitType == SoldierReference.UNIT_PEKKA)
				StartCoroutine(AttackEffect(0.5f));
			else
				StartCoroutine(AttackEffect(0));
		}
	}

	public virtual bool IsShootingUnit()
	{
		return false;
	}

	public Vector3 GetTargetUnitPos()
	{
		// Flyers are aimed flyUnitZ units higher on z than their transform.
		return IsFlyUnit() ? thisTransform.position + new Vector3(0, 0, flyUnitZ) : thisTransform.position;
	}

	public Vector3 GetNextMovePos()
	{
		// A running ground unit with at least two path points reports the next waypoint,
		// movePath[1].
		if (!IsFlyUnit() && state == State.RUN && movePath.Count > 1)
		{
			return movePath[1];
		}
		
		return IsFlyUnit() ? thisTransform.position + new Vector3(0, 0, flyUnitZ) : thisTransform.position;
	}

	public override void SetState(State newState, DortefenCharacter.Substate substate = 0)
	{
		// While the unit is frozen or the battle has ended, RUN and ATTACK requests are ignored
		// and other states still apply.
		if ((isFreeze || BattleReplay.isBattleEnd) && (newState == State.ATTACK || newState == State.RUN))
			return;

		state = newState;
		characterControl.PlayAnimation(state, substate, isFaceLeft);

		if (newState == State.ATTACK)
		{
			characterControl.AttackPrepare(targetPos, 0.0f, null, null, false);
			PlaySound(GetAttackString());
		}
	}

	/// <summary>
	/// Negative damage hurts the unit and positive damage heals it. For example, with 100 hit
	/// points and 80 damage, GetHit(-30) brings damage to 110, which is 100 or more, so the unit
	/// dies. GetHit(50) instead brings damage to 30.
	/// </summary>
	public void GetHit(float damage, int hitType, bool isShowEffect)
	{
		if (hitPoints <= 0)
			return;

		if (damage < 0)
		{
			currentDamage -= damage;

			if (hitType == 1)
			{
				EffectManager.Instance.Add(EffectReference.Type.FarisAttack,
					thisTransform, 2.5f);
			}
			else if (hitType == 2)
			{
				EffectManager.Instance.Add(EffectReference.Type.TeacherProjectileHits,
					GetTargetUnitPos(), 2.5f);
			}
			else if (hitType == 3)
			{
				EffectManager.Instance.Add(EffectReference.Type.AutoCannonProjectileHits,
					GetTargetUnitPos(), 2.5f);
			}
			else if (hitType == 4)
			{
				// The first quicksand hit only starts the sinking coroutine and returns before the
				// death check. The coroutine's own call takes the damage up to hitPoints.
				if (!isQuickSandEnd)
				{
					StartCoroutine(PlayQuickSand());
					return;
				}
				currentDamage = Mathf.Max(currentDamage, hitPoints);
			}
				
			if (currentDamage >= hitPoints)
			{
				// Zeroing hitPoints makes every later hit, attack, move and spell call return
				// early.
				hitPoints = 0;

				// Quicksand deaths skip the death effect because the sinking animation has already
				// played.
				if (hitType != 4)
				{
					ShowEffectWhenDie();
				}

				HideHealthBar();

				// Heroes stay on the field stunned and lose their crown, while other units
				// disappear.
				if (unitType == SoldierReference.UNIT_HERO_ELITE ||
					unitType == SoldierReference.UNIT_HERO_GOLEM )
				{
					SetState(State.STUN, spriteDirection);
					RemoveCrownImage();

					if (gameObject.GetComponent<SoldierHero>() != null)
						gameObject.GetComponent<SoldierHero>().KillEffect();
				}
				else
				{
					Disapear();
				}
				
				PlaySound("Die");
			}
			else
			{
				PlaySound("GetHit");

				ShowHealthBar();
			}
		}
		else
		{
			if (hitType == 6)
			{
				characterControl.UnitHealEffect();
			}

			currentDamage  = Mathf.Max(0, currentDamage - damage);

			// A fully healed non-hero hides its bar, while heroes always keep theirs.
			if (currentDamage > 0)
			{
				ShowHealthBar();
			}
			else
			{
				if (unitType == SoldierReference.UNIT_HERO_ELITE || unitType == SoldierReference.UNIT_HERO_GOLEM)
				{
					ShowHealthBar();
				}
				else
				{
					HideHealthBar();
				}
			}
		}
	}

	/// <summary>
	/// Same outcome as a lethal hit, but without the death effect or the hero KillEffect.
	/// </summary>
	public void UnitDieManually()
	{
		if (hitPoints <= 0)
			return;

		hitPoints = 0;

		HideHealthBar();

		if (unitType == SoldierReference.UNIT_HERO_ELITE ||
			unitType == SoldierReference.UNIT_HERO_GOLEM )
		{
			SetState(State.STUN, spriteDirection);
			RemoveCrownImage();
		}
		else
		{
			Disapear();
		}

		PlaySound("Die");
	}

	public void SetQuicksandPos(Vector3 quicksandPos)
	{
		targetPos = quicksandPos;
	}

	public IEnumerator PlayQuickSand()
	{
		// Sets the state field directly, so PlayAnimation is not called for it. The shadows are
		// destroyed before the sink animation.
		state = State.QUICK_SAND;

		for (int i=0; i<characterControl.shadows.Length; i++)
		{
			characterControl.shadows[i].Destroy();
		}

		characterControl.PlayQuickSand();
		yield return new WaitForSeconds(0.75f);
		// Unlike the first type 4 call, this one starts no coroutine; it reaches the lethal
		// check with the damage raised to the unit's hit points.
		isQuickSandEnd = true;
		GetHit(-1, 4, true);
	}

	/// <summary>
	/// Only units with a SoldierHero component are affected. The speed boost is added only while
	/// running and is not removed here.
	/// </summary>
	public void StartHeroAbility(float skillTime, float speedBoost)
	{
		SoldierHero sHero = gameObject.GetComponent<SoldierHero>();
		if (sHero != null)
		{
			sHero.StartHeroVisualEffect(skillTime);

			if (state == State.RUN)
				moveSpeed += speedBoost;
		}
	}

	/// <summary>
	/// Stops a living unit without a death effect and removes its HUD objects.
	/// </summary>
	public override void StopAction() 
	{
		if (hitPoints <= 0)
			return;
		
		SetState(State.IDLE, spriteDirection);

		RemoveHealthProgress();
		RemoveCrownImage();
		ShowEffectWhenDie(false);

		if (unitType == SoldierReference.UNIT_HERO_ELITE ||
			unitType == SoldierReference.UNIT_HERO_GOLEM )
		{
			if (gameObject.GetComponent<SoldierHero>() != null)
				gameObject.GetComponent<SoldierHero>().KillEffect();
		}
	}

	private void ShowEffectWhenDeploy()
	{
		EffectManager.Instance.Add(EffectReference.Type.TroopGeneralDeployment, characterControl.shadows[0].CurrentPosition, 
			0.3f, ZDepthMap.Get(ZDepthMap.Type.UNIT_SHADOW));
	}

	private void ShowEffectWhenDie(bool isDie = true)
	{
		// Heroes get the hero death effect and a screen shake even when isDie is false.
		if (unitType == SoldierReference.UNIT_HERO_ELITE ||
			unitType == SoldierReference.UNIT_HERO_GOLEM)
		{
			EffectManager.Instance.Add(EffectReference.Type.FarisDie, thisTransform.position, 2.5f);

			StartCoroutine(ScreenShake());
		}

		if (isDie)
		{
			// The death effect is raised by healthBarPos.z above the unit.
			EffectManager.Instance.AddAndLimit(EffectReference.Type.TroopGeneralUnitDeath,
				thisTransform.position + new Vector3(0, 0, healthBarPos.z), 3f);
		}
	}

	/// <summary>
	/// hitPoints is left unchanged. Non-heroes vanish through Disapear(true), while heroes only
	/// lose their crown and bar.
	/// </summary>
	public void Explode()
	{
		if (hitPoints > 0)
		{
			if (unitType != SoldierReference.UNIT_HERO_ELITE && unitType != SoldierReference.UNIT_HERO_GOLEM)
			{
				ShowEffectWhenDie(false);
				Disapear(true);
			} else
			{
				RemoveCrownImage();
				RemoveHealthProgress();
			}
		}
	}

	public override bool IsAttackUnit()
	{
		return true;
	}

	/// <summary>
	/// Hooks for subclasses. StartMoveAndAttackUnit calls ResetSpeedBoost only when IsSpeedBoost
	/// returns false.
	/// </summary>
	public virtual bool IsSpeedBoost()
	{
		return false;
	}

	public virtual void ResetSpeedBoost()
	{
	}
}

/*
 * Base MonoBehaviour for a battle unit: it steps the unit each frame by state, walks it along a
 * waypoint path with jumps over walls, turns its sprite toward where it is heading, restarts
 * target searches and reports movement, attacks and idling to BattleEvent. A path search
 * (SearchPath, overridden) ends in FinishSearch, and the RUN state then consumes movePath from the
 * front in MoveToObject until pathCount reaches zero and ReachDestination runs. pathCount is
 * decremented with each RemoveAt on movePath, and a head waypoint that also heads wallPath starts
 * a jump to the next waypoint. Most virtual hooks are empty or return fixed defaults. Disapear
 * tears the unit down once and passes death on to parentSoldier.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UnitBaseObject : MonoBehaviour
{
	/// <summary>
	/// DoUpdate drives only RUN, WORK, ATTACK and INIT_JUMP per frame; SetState never leaves
	/// VICTORY once it is entered.
	/// </summary>
	public enum State
	{
		IDLE,
		RUN,
		WORK,
		ATTACK,
		SLEEP,
		STUN,
		QUICK_SAND,
		VICTORY,
		INIT_JUMP,
		FREEZE,
		TOTAL
	}

	public enum unitHitType
	{
		NORMAL_HIT = 0,
		HIT_BY_KING,
		HIT_BY_QUEEN,
		HIT_BY_SHOOT,
		HIT_BY_QUICKSAND,
		HIT_SELF_BY_GERBIL,
		HEAL_BY_HERBS,
		HIT_BY_FIRE_TOWER
	}

	private const float BUILDING_DISTANCE = 5f;

	/// <summary>
	/// Passed to PrepareJump when a waypoint matches the head of wallPath.
	/// </summary>
	private const float JUMP_SPEED = 50f;
	public int unitType;

	public TileObject targetObj;

	/// <summary>
	/// Consumed from index 0; each entry removed also decrements pathCount.
	/// </summary>
	public List<Vector3> movePath;

	/// <summary>
	/// Entries equal to the current head of movePath mark where the unit jumps instead of walking.
	/// </summary>
	public List<Vector3> wallPath;

	protected int unitGroup;

	protected DortefenCharacter.Substate spriteDirection;

	protected DijkstraFinder pathFinder;

	public State state;

	protected Vector3 dir;

	protected bool isDespawn;

	protected Transform thisTransform;

	protected Vector3 snapOffset;

	protected DortefenCharacter characterControl;

	protected float lastAttackTime;

	private float dirX;

	private float dirY;

	protected Vector3 tmpVector3;

	protected float oldSpeed;

	protected bool isFaceLeft;

	protected bool isSearching;

	protected UnitBaseObject parentSoldier;

	protected Vector3 lastMovePos;

	protected bool extraFlag;

	protected Vector3 preSearchPos;

	protected bool isSetPreSearchPos;

	protected bool isReachDestination;

	protected bool isWallOnWay;

	protected Tile tmpTile;

	public int pathCount;

	/// <summary>
	/// Cleared whenever a waypoint is consumed, so the next MoveToObject call picks movePath[0]
	/// again.
	/// </summary>
	protected bool isGetPos;

	protected Vector3 pointPos;

	protected bool isJumping;

	protected float shadowPosY;

	/// <summary>
	/// Distance at the last frame plus a margin; if the unit ends up farther than this, it has
	/// overshot and the waypoint counts as reached.
	/// </summary>
	private float pointDistance;

	private float minPointDistance;

	private float jumpZPos;

	private float standAngle;

	protected Transform effectTrans;

	private Vector3 searchPos;

	protected bool isSpawnUnit;

	protected bool isStopSearch;

	protected bool isFightScreen;

	private bool tmpBool;

	private bool isSkillVisible;

	protected int unitLevel = 1;

	public float hitPoints = 10f;

	protected float moveSpeed = 30f;

	protected Vector3 randomOffset = new Vector3(0f, UnityEngine.Random.Range(0.1f, 0.9f), 0f);

	protected int currentEventId = -1;

	protected int unitEventId = -1;

	protected int currentSoundAttackIndex = -1;

	/// <summary>
	/// Cycled by GetAttackString only once currentSoundAttackIndex is set to zero or more.
	/// </summary>
	private string[] attackSoundSequence = new string[8] { "Swing1", "Swing2", "Swing1", "Attack", "Swing2", "Swing1", "Swing2", "Attack2" };

	protected float standDistance = 1f;

	protected float zDepthShadow = ZDepthMap.Get(ZDepthMap.Type.UNIT_SHADOW);

	public string testName = string.Empty;

	/// <summary>
	/// Arrival radius: 0.3 normally, 5 for an attack unit's last waypoint.
	/// </summary>
	private float distanceToBuilding = 0.3f;

	protected Vector3 quickSandOffset = new Vector3(0f, 0f, -0.286f);

	protected Vector3 depthOffset = Vector3.zero;

	protected bool isFirstMove = true;

	protected bool shouldRememberPath = true;

	private Vector3 skeletonJumpPos = Vector3.zero;

	private Vector3 skeletonSpawnPos = Vector3.zero;

	private int skeletonParentId = -1;

	private bool isVisible = true;

	public void InitCamera()
	{
	}

	/// <summary>
	/// If a search is already running it waits one frame, then marks searching and calls SearchPath
	/// either way.
	/// </summary>
	public IEnumerator DelaySearch()
	{
		if (isSearching)
		{
			yield return null;
		}
		isSearching = true;
		SearchPath();
		yield return null;
	}

	/// <summary>
	/// Returns false for a dead unit unless it is stunned. characterControl.DoUpdate runs after the
	/// switch, so an AttackObject that changes state skips it that frame.
	/// </summary>
	public bool DoUpdate()
	{
		if (hitPoints <= 0f && state != State.STUN)
		{
			return false;
		}
		switch (state)
		{
		case State.RUN:
			MoveToObject();
			break;
		case State.WORK:
			WorkAroundObject();
			break;
		case State.ATTACK:
			AttackObject();
			break;
		case State.INIT_JUMP:
			JumpToTarget();
			break;
		}
		if (state == State.ATTACK)
		{
			characterControl.DoUpdate();
		}
		return true;
	}

	public virtual void JumpToTarget()
	{
	}

	/// <summary>
	/// Keeps the current facing while going idle and returns any attached effect to the pool if it
	/// is still active.
	/// </summary>
	public virtual void StopAction()
	{
		SetState(State.IDLE, spriteDirection);
		if (effectTrans != null)
		{
			if (effectTrans.gameObject.activeInHierarchy)
			{
				MyPoolManager.Despawn(effectTrans);
			}
			effectTrans = null;
		}
	}

	public void EndScene()
	{
		Disapear(true);
	}

	public virtual void DestroyItems()
	{
	}

	public void VictoryAction()
	{
		if (unitType == 14 || unitType == 15)
		{
			SetState(State.VICTORY, spriteDirection);
		}
	}

	/// <summary>
	/// isDespawn makes repeat calls return at once. Setting hitPoints to 0 makes IsDie true and
	/// DoUpdate false. Coroutines and invokes stop before teardown, so a pending CheckToResearch or
	/// ReachDestination can't fire on the despawned unit.
	/// </summary>
	public void Disapear(bool isEndScene = false)
	{
		if (isDespawn)
		{
			return;
		}
		hitPoints = 0f;
		isDespawn = true;
		StopAllCoroutines();
		CancelInvoke();
		if (effectTrans != null)
		{
			if (effectTrans.gameObject.activeInHierarchy)
			{
				MyPoolManager.Despawn(effectTrans);
			}
			// Detached so the effect is not despawned again along with this transform.
			effectTrans.parent = null;
			effectTrans = null;
		}
		characterControl.DestroyWeapon();
		characterControl.Destroy();
		DestroyItems();
		// Removes only this component, then returns the transform to the pool.
		UnityEngine.Object.Destroy(base.gameObject.GetComponent<UnitBaseObject>());
		MyPoolManager.Despawn(thisTransform);
		// The parent gets a death effect at its position and a "Die" sound (except at scene end),
		// then disappears through the same guarded path.
		if (parentSoldier != null)
		{
			EffectManager.Instance.AddAndLimit(EffectReference.Type.TroopGeneralUnitDeath, parentSoldier.GetCurrentPos(), 1.5f);
			if (!isEndScene)
			{
				parentSoldier.PlaySound("Die");
			}
			parentSoldier.Disapear();
		}
	}

	public virtual void SetState(State newState, DortefenCharacter.Substate substate = DortefenCharacter.Substate.CENTER)
	{
		if (state != State.VICTORY)
		{
			state = newState;
			characterControl.PlayAnimation(state, substate, isFaceLeft);
		}
	}

	/// <summary>
	/// Parenting makes the effect follow the unit; StopAction and Disapear release it.
	/// </summary>
	public void SetEffectTrans(Transform circleEffect)
	{
		effectTrans = circleEffect;
		effectTrans.parent = thisTransform;
	}

	public virtual bool GetNewPosEvent()
	{
		return false;
	}

	/// <summary>
	/// Per-frame RUN step. Example: movePath [A,B,C], wallPath [A], pathCount 3. A matches the wall
	/// head, so the target becomes B, A is removed from both lists and pathCount drops to 2. The
	/// unit jumps until ProcessAfterJump consumes B.
	/// </summary>
	public virtual void MoveToObject()
	{
		if (pathCount > 0)
		{
			if (!isGetPos)
			{
				if (GetNewPosEvent())
				{
					return;
				}
				// Attack units stop 5 units short of their final waypoint, so they halt at
				// building range.
				if (IsAttackUnit() && pathCount == 1)
				{
					distanceToBuilding = 5f;
				}
				else
				{
					distanceToBuilding = 0.3f;
				}
				isGetPos = true;
				pointPos = movePath[0] + snapOffset;
				lastMovePos = movePath[0];
				if (wallPath.Count > 0 && pathCount > 1 && movePath[0] == wallPath[0])
				{
					isJumping = true;
					pointPos = movePath[1] + snapOffset;
					characterControl.PrepareJump(pointPos, JUMP_SPEED);
					movePath.RemoveAt(0);
					wallPath.RemoveAt(0);
					pathCount--;
				}
				// The first waypoint after a search keeps the facing set in FinishSearch.
				if (isFirstMove)
				{
					isFirstMove = false;
				}
				else
				{
					UpdateMoveDirection(pointPos - snapOffset);
				}
				// The 0.6 margin lets the distance vary slightly without counting as an overshoot.
				pointDistance = Utils.VectorDistance(thisTransform.position, pointPos) + 0.6f;
			}
			if (isJumping)
			{
				characterControl.UnitJump(out jumpZPos);
				minPointDistance = Utils.VectorDistance(thisTransform.position, pointPos);
				// Lands when closer than 0.6 or when the distance grows past the previous distance
				// plus 0.6.
				if ((double)minPointDistance < 0.6 || minPointDistance > pointDistance)
				{
					ProcessAfterJump();
				}
				else
				{
					pointDistance = minPointDistance + 0.6f;
				}
			}
			else
			{
				dir = pointPos - thisTransform.position;
				// The step is capped at the remaining distance. At moveSpeed 30 and deltaTime 0.02
				// the step is 0.6, but only 0.2 if pointPos is 0.2 away.
				thisTransform.Translate(dir.normalized * Mathf.Min(dir.magnitude, moveSpeed * Time.deltaTime), Space.World);
				minPointDistance = Utils.VectorDistance(thisTransform.position, pointPos);
				if (minPointDistance < distanceToBuilding || minPointDistance > pointDistance)
				{
					isGetPos = false;
					pathCount--;
					movePath.RemoveAt(0);
				}
				else
				{
					pointDistance = minPointDistance + distanceToBuilding;
				}
			}
			SpecialCheckTarget();
			MoveShadow();
		}
		// Checked after moving, so the frame that consumes the last waypoint also reaches the
		// destination; with pathCount 0 it fires every RUN frame.
		if (pathCount == 0)
		{
			ReachDestination();
		}
	}

	/// <summary>
	/// Snaps y to the landing point. If the landing waypoint is itself the next wall (movePath
	/// [B,C], wallPath [B]), jumping continues without consuming B, and the next pick jumps on to
	/// C.
	/// </summary>
	public void ProcessAfterJump()
	{
		thisTransform.position = new Vector3(thisTransform.position.x, pointPos.y, thisTransform.position.z);
		isGetPos = false;
		if (pathCount <= 1 || wallPath.Count <= 0 || movePath[0] != wallPath[0])
		{
			isJumping = false;
			lastMovePos = movePath[0];
			movePath.RemoveAt(0);
			pathCount--;
		}
	}

	/// <summary>
	/// Marks every shadow for refresh; while jumping, shifts each shadow's z by the gap between the
	/// jump height from UnitJump and the unit's z.
	/// </summary>
	public void MoveShadow()
	{
		for (int i = 0; i < characterControl.shadows.Length; i++)
		{
			characterControl.shadows[i].isChanged = true;
		}
		if (isJumping)
		{
			for (int j = 0; j < characterControl.shadows.Length; j++)
			{
				characterControl.shadows[j].tempOffsetZ = jumpZPos - thisTransform.position.z;
			}
		}
	}

	public virtual void ReachDestination()
	{
	}

	/// <summary>
	/// Angles come from target to unit in degrees and span the full range in five sprite
	/// directions. Example: unit x 10, target x 0, equal z gives dirX 10, dirY 0, angle 0, CENTER,
	/// facing left. Floor makes a gap of 0.5 read 0 but -0.5 read -1; facing stays unchanged when
	/// dirX is 0.
	/// </summary>
	public void UpdateMoveDirection(Vector3 targetPos)
	{
		tmpVector3 = ((!IsFlyUnit()) ? (thisTransform.position - snapOffset) : characterControl.shadows[0].CurrentPosition);
		dirX = Mathf.Floor(tmpVector3.x - targetPos.x);
		dirY = Mathf.Floor(tmpVector3.z - targetPos.z);
		standAngle = Mathf.Atan2(dirY, dirX) * 180f / (float)Math.PI;
		if ((standAngle > -18.5 && standAngle <= 22.5) || (standAngle > 162.5 && standAngle <= 180f) || (standAngle >= -180f && standAngle <= -160.5))
		{
			spriteDirection = DortefenCharacter.Substate.CENTER;
		}
		else if ((standAngle > 22.5 && standAngle <= 67.5) || (standAngle > 114.5 && standAngle <= 162.5))
		{
			spriteDirection = DortefenCharacter.Substate.DOWN;
		}
		else if (standAngle > 67.5 && standAngle <= 114.5)
		{
			spriteDirection = DortefenCharacter.Substate.BOTTOM;
		}
		else if (standAngle > -112.5 && standAngle <= -53.5)
		{
			spriteDirection = DortefenCharacter.Substate.TOP;
		}
		else if ((standAngle > -53.5 && standAngle <= -18.5) || (standAngle > -160.5 && standAngle <= -112.5))
		{
			spriteDirection = DortefenCharacter.Substate.UP;
		}
		if (dirX > 0f && !isFaceLeft)
		{
			isFaceLeft = true;
		}
		else if (dirX < 0f && isFaceLeft)
		{
			isFaceLeft = false;
		}
		characterControl.UpdateSubstate(spriteDirection, isFaceLeft);
	}

	/// <summary>
	/// Only types 14 and 15. The hero's destination is the last waypoint, or its current position
	/// when the path is empty.
	/// </summary>
	public void StartDefendHeroAtFirst()
	{
		if (unitType == 14 || unitType == 15)
		{
			BattleEvent.StartHeroUnitEvent(unitType, unitLevel, (int)spriteDirection, (movePath.Count <= 0) ? thisTransform.position : movePath[movePath.Count - 1], snapOffset, out unitEventId, thisTransform.position, movePath, wallPath);
		}
	}

	/// <summary>
	/// Fly units register with emptied path lists.
	/// </summary>
	public void UnitMoveEvent(bool isShowAttackCircle, int targetIndex)
	{
		if (IsFlyUnit())
		{
			movePath.Clear();
			wallPath.Clear();
		}
		currentEventId = BattleEvent.AddTroopEvent(unitEventId, (int)spriteDirection, GetAttackEffectPos(), targetIndex, isShowAttackCircle, movePath, wallPath);
	}

	/// <summary>
	/// Registers an event if none is pending, sends the remaining pathCount, then clears the id so
	/// the next move creates a fresh event.
	/// </summary>
	public void UnitUpdateMoveEvent(bool isShowAttackCircle, int targetIndex)
	{
		if (!IsFlyUnit())
		{
			if (currentEventId < 0)
			{
				currentEventId = BattleEvent.AddTroopEvent(unitEventId, (int)spriteDirection, GetAttackEffectPos(), targetIndex, isShowAttackCircle, movePath, wallPath);
			}
			BattleEvent.UpdateTroopEvent(currentEventId, pathCount);
			currentEventId = -1;
		}
	}

	public void UnitAttackEvent(bool isAttack, Vector3 targetObjPos)
	{
		BattleEvent.UnitAttack(unitEventId, isAttack, (int)spriteDirection, targetObjPos);
	}

	public void UnitHeroAbilityEvent(float skillTime, int speedBoost)
	{
		BattleEvent.HeroAbility(unitEventId, skillTime, speedBoost);
	}

	public void UnitUpdateIdle()
	{
		if (unitEventId < 0)
		{
			UnitStartEvent();
		}
		BattleEvent.UnitIdle(unitEventId);
	}

	public void UnitUpdateFaceLook(bool isAttackCircle, Vector3 lookAtPos, int targetUnitIndex = -1)
	{
		if (!IsFlyUnit())
		{
			BattleEvent.UnitTurnFace(unitEventId, isAttackCircle, lookAtPos, targetUnitIndex);
		}
	}

	public int GetUnitEventId()
	{
		if (unitEventId < 0)
		{
			UnitStartEvent();
		}
		return unitEventId;
	}

	public void UpdateUnitDisapear()
	{
		BattleEvent.UnitDisapear(unitEventId);
	}

	/// <summary>
	/// Runs once per unit. Type 24 registers at the spawn position given to SetSkeletonJumpPos
	/// instead of its own position.
	/// </summary>
	public void UnitStartEvent()
	{
		if (unitEventId >= 0)
		{
			return;
		}
		if (unitType == 24)
		{
			BattleEvent.StartTroopEvent(unitType, unitLevel, (int)spriteDirection, IsDefendUnit(), skeletonSpawnPos, snapOffset, out unitEventId, skeletonJumpPos, skeletonParentId);
			return;
		}
		BattleEvent.StartTroopEvent(unitType, unitLevel, (int)spriteDirection, IsDefendUnit(), thisTransform.position, snapOffset, out unitEventId, skeletonJumpPos, skeletonParentId);
	}

	public void SetSkeletonJumpPos(Vector3 jumpPos, Vector3 spawnPos, int parentId)
	{
		skeletonJumpPos = jumpPos;
		skeletonSpawnPos = spawnPos;
		skeletonParentId = parentId;
	}

	/// <summary>
	/// damagePerSecond is wall damage plus 2. moveInSecond is moveSpeed / 12, so the default speed
	/// of 30 gives 2.5.
	/// </summary>
	public void SetSearchProperties(out bool isFlyUnit, out bool isWallEffect, out bool isWallJustDestroy, out float damagePerSecond, out int standDistance, out Vector3 startPos, out float moveInSecond)
	{
		isFlyUnit = IsFlyUnit();
		isWallEffect = IsWallEffect();
		isWallJustDestroy = IsWallJustDestroy();
		damagePerSecond = HitDamageForWall() + 2f;
		standDistance = GetStandDistance();
		startPos = StartSearchPos();
		moveInSecond = moveSpeed / 12f;
	}

	public virtual Vector3 StartSearchPos()
	{
		// preSearchPos is used only when FinishSearch stored one and isReachDestination is true;
		// otherwise the search starts from the last waypoint taken.
		searchPos = ((isSetPreSearchPos && isReachDestination) ? preSearchPos : lastMovePos);
		return searchPos;
	}

	/// <summary>
	/// Ignored while a fight-screen search is running. Non-defend units in mid-jump defer until
	/// they land, and spawn units defer to LaterResearchForWitch. Otherwise the unit cancels any
	/// scheduled ReachDestination, flushes a pending move event, zeroes pathCount so MoveToObject
	/// stops, and starts a new search.
	/// </summary>
	public void ResearchTarget()
	{
		if (!isFightScreen || !isSearching)
		{
			if (!IsDefendUnit() && isJumping)
			{
				LaterResearchForJumpingCase();
				return;
			}
			if (isSpawnUnit)
			{
				LaterResearchForWitch();
				return;
			}
			CancelInvoke("ReachDestination");
			ResetForResearch();
			if (isJumping)
			{
				thisTransform.position = new Vector3(thisTransform.position.x, pointPos.y, thisTransform.position.z);
			}
			if (currentEventId >= 0)
			{
				UnitUpdateMoveEvent(false, -1);
			}
			if (IsFlyUnit())
			{
				lastMovePos = GetCurrentPos() - snapOffset;
			}
			pathCount = 0;
			SetState(State.IDLE, spriteDirection);
			StartCoroutine(DelaySearch());
		}
	}

	private void LaterResearchForJumpingCase()
	{
		CheckToResearch();
	}

	/// <summary>
	/// Polls every 0.2 s through Invoke by name until the jump ends. It then searches from the
	/// current ground position; Disapear's CancelInvoke ends the polling.
	/// </summary>
	private void CheckToResearch()
	{
		if (!isJumping)
		{
			lastMovePos = GetCurrentPos() - snapOffset;
			ResearchTarget();
		}
		else
		{
			Invoke("CheckToResearch", 0.2f);
		}
	}

	public void LevelUp(int newLevel)
	{
		unitLevel = newLevel;
		int prefabLevel = SoldierReference.GetPrefabLevel(unitType, unitLevel);
		// Applied only to prefab levels above 1. Group 0 shows the upgrade effect 55 units further
		// along z.
		if (prefabLevel > 1)
		{
			characterControl.SetLevel(prefabLevel);
		}
		if (unitGroup == 0)
		{
			EffectManager.Instance.Add(EffectReference.Type.TroopGeneralUpgrade, thisTransform.position + new Vector3(0f, 0f, 55f), 2.5f);
		}
		else
		{
			EffectManager.Instance.Add(EffectReference.Type.TroopGeneralUpgrade, thisTransform.position, 2.5f);
		}
	}

	public virtual float GetMoveSpeed()
	{
		return moveSpeed;
	}

	public Vector3 GetCurrentOffsetPos()
	{
		return thisTransform.position - snapOffset;
	}

	/// <summary>
	/// Ground units report their first shadow's position; any exception falls back to the transform
	/// position.
	/// </summary>
	public Vector3 GetCurrentPos()
	{
		try
		{
			return (!IsFlyUnit()) ? characterControl.shadows[0].CurrentPosition : thisTransform.position;
		}
		catch
		{
			return thisTransform.position;
		}
	}

	/// <summary>
	/// Faces endPos at once, then resets isFirstMove so MoveToObject's first waypoint keeps that
	/// facing. Types 14 and 15 are left out of the automatic start, since StartDefendHeroAtFirst
	/// registers them.
	/// </summary>
	public virtual void FinishSearch(bool isWall, int preferredBuilding, Vector3 endPos, Vector3 aPos, bool isTargetFound)
	{
		isWallOnWay = isWall;
		isSearching = false;
		if (isTargetFound)
		{
			isFirstMove = false;
			UpdateMoveDirection(endPos);
			isFirstMove = true;
			isSetPreSearchPos = true;
			isReachDestination = false;
			preSearchPos = endPos;
		}
		if (unitEventId < 0 && unitType != 14 && unitType != 15)
		{
			UnitStartEvent();
		}
	}

	/// <summary>
	/// The sound key is the object name plus "_" plus the action, with two names remapped to other
	/// prefixes; "Deploy" also plays "Generic".
	/// </summary>
	public void PlaySound(string action)
	{
		if (base.name == "BlackArmyMinion")
		{
			AudioManager.Instance.PlaySound("Mercenary_" + action);
		}
		else if (base.name == "DoveNet")
		{
			AudioManager.Instance.PlaySound("Doves_" + action);
		}
		else
		{
			AudioManager.Instance.PlaySound(base.name + "_" + action);
		}
		if (action == "Deploy")
		{
			AudioManager.Instance.PlaySound("Generic");
		}
	}

	/// <summary>
	/// With the default index of -1 it always returns "Attack". Otherwise it wraps: after index 7
	/// is returned the index is 8, and the next call resets it to 0.
	/// </summary>
	public string GetAttackString()
	{
		if (currentSoundAttackIndex >= 0)
		{
			if (currentSoundAttackIndex > 7)
			{
				currentSoundAttackIndex = 0;
			}
			return attackSoundSequence[currentSoundAttackIndex++];
		}
		return "Attack";
	}

	public IEnumerator AttackEffect(float waitTime)
	{
		yield return new WaitForSeconds(waitTime);
		// Skipped if the unit is in quicksand when the delay ends.
		if (state != State.QUICK_SAND)
		{
			characterControl.AddShootEffect();
		}
	}

	/// <summary>
	/// Lazily fetches the finder and snaps the point to its tile. depthOffset.y is the z gap
	/// divided by 16: tile z 8 and point z 4 give 0.25.
	/// </summary>
	public Vector3 CalculateOffsetZ(Vector3 calPos)
	{
		if (pathFinder == null)
		{
			pathFinder = Director.Instance.CurrentScreen.GetFinder();
		}
		tmpTile = pathFinder.GetTileFromPos(calPos);
		tmpVector3 = pathFinder.GetPosFromTile(tmpTile);
		depthOffset.y = (tmpVector3.z - calPos.z) * 0.0625f;
		return new Vector3(calPos.x - snapOffset.x, tmpVector3.y - 0.1f, calPos.z - snapOffset.z);
	}

	public bool IsDie()
	{
		return hitPoints <= 0f;
	}

	public void SetSkillVisible(bool isSkill = false)
	{
		isSkillVisible = isSkill;
	}

	public bool IsSkillVisible()
	{
		return isSkillVisible;
	}

	public IEnumerator ScreenShake()
	{
		yield return null;
		(Director.Instance.currentScreen as FightScreen).gameCamera.Shake(0.5f, new Vector3(3f, 3f, 3f));
	}

	public virtual void HideAnimator(bool isHide)
	{
		if (characterControl != null)
		{
			characterControl.Hide(isHide);
		}
	}

	public virtual void SetNoWallInMap()
	{
	}

	public virtual bool IsFirstSearch()
	{
		return true;
	}

	public virtual void SetAttackPos(Vector3 aPos)
	{
	}

	public virtual void SetTarget(TileObject tileObject)
	{
	}

	public virtual void Substart()
	{
	}

	public virtual void SearchPath()
	{
	}

	public virtual void AttackObject()
	{
	}

	public virtual void StartWork()
	{
	}

	public virtual void WorkAroundObject()
	{
	}

	public virtual bool IsIdenticalSearch()
	{
		return false;
	}

	public virtual bool IsWallBlock()
	{
		return false;
	}

	/// <summary>
	/// False by default; fly units take their position from the transform and register move events
	/// without paths.
	/// </summary>
	public virtual bool IsFlyUnit()
	{
		return false;
	}

	public virtual float HitDamage()
	{
		return 1f;
	}

	public virtual float HitDamageForWall()
	{
		return 1f;
	}

	public virtual TileNode GetTargetTile(Floor floor, int offsetX, int offsetY)
	{
		return null;
	}

	public virtual bool IsWallEffect()
	{
		return true;
	}

	public virtual void SpecialCheckTarget()
	{
	}

	public virtual bool IsWallJustDestroy()
	{
		return false;
	}

	public virtual int GetStandDistance()
	{
		return 0;
	}

	public virtual Vector3 GetAttackEffectPos()
	{
		return Vector3.zero;
	}

	public virtual void ItemFinishMoving(GameObject gameObj)
	{
	}

	public virtual bool IsAttackUnit()
	{
		return false;
	}

	public virtual bool IsDefendUnit()
	{
		return false;
	}

	public virtual bool IsJumpUnit()
	{
		return true;
	}

	public virtual bool IsFalconer()
	{
		return false;
	}

	public virtual bool IsWallBreaker()
	{
		return false;
	}

	public virtual bool IsLoadPath()
	{
		return true;
	}

	/// <summary>
	/// A cleared flag yields false once and resets itself, so only the next query skips remembering
	/// the path.
	/// </summary>
	public bool ShouldRememberPath()
	{
		if (!shouldRememberPath)
		{
			shouldRememberPath = true;
			return false;
		}
		return true;
	}

	public virtual void GetAttack(SoldierBaseObject attackUnit)
	{
	}

	/// <summary>
	/// Ends the search for dead, spawned or stopped units and makes sure they still have a battle
	/// event.
	/// </summary>
	public bool isContinueSearch()
	{
		if (IsDie() || isSpawnUnit || isStopSearch)
		{
			isSearching = false;
			SubInteruptSearch();
			if (unitEventId < 0)
			{
				UnitStartEvent();
			}
			return false;
		}
		return true;
	}

	public virtual void LaterResearchForWitch()
	{
	}

	public virtual void SubInteruptSearch()
	{
	}

	public virtual void ResetForResearch()
	{
	}

	public virtual int GetSearchRound()
	{
		return 1;
	}

	public virtual bool IsWallSearchOldTarget()
	{
		return false;
	}

	public virtual bool IsTargetValid(float pathDistance)
	{
		return true;
	}

	public virtual void EndSearching()
	{
	}
}

/*
 * Drives one attacking troop's choice between chasing a defending unit and hitting a building, and
 * then its attack loop. isAttackUnit decides which target is live: opponentUnit when true,
 * targetObj when false. The path finder calls back into GetTargetTile, IsTargetValid, FinishSearch
 * and EndSearching, and ReachDestination starts an attack that AttackObject then repeats on its
 * two timers, lastAttackTime and lastHitTime. World events such as destroyed items, jump spells,
 * rage boosts and incoming attacks reset the path and call ResearchTarget. Timed checks run
 * through Invoke and InvokeRepeating polls, each of which must be cancelled by name when it ends.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Adds targeting, wall handling, boosts and the melee damage rules on top of SoldierBaseObject.
/// </summary>
public class Soldier : SoldierBaseObject
{
	//boost
	protected int damageBoost = 0;
	/// <summary>
	/// The amount currently added to moveSpeed, kept so that exactly this much can be taken away
	/// again when the boost ends or is replaced.
	/// </summary>
	int speedBoost = 0;
	bool isHogRider = false;
	/// <summary>
	/// -1 means no boost is running; otherwise it holds the effectType of the running boost, so a
	/// repeat of the same type only refreshes the timer.
	/// </summary>
	int boostEffectType = -1;
	/// <summary>
	/// True during the 3-second jump spell window; while it is set, IsWallEffect reports false.
	/// </summary>
	bool isColorJumpEffect = false;
	
	//jump wall
	protected bool isWallJustDestroy = false;
	/// <summary>
	/// Set by ItemDestroy when the wall being attacked falls and the final target is not a wall;
	/// GetTargetTile then aims at the stored pointPos and IsIdenticalSearch returns true.
	/// </summary>
	protected bool isWallSearchOldTarget = false;
	protected bool isJumpAtTimeSearching = false;
	float rageEffectTime = 0;
	public float jumpEffectTime = 0;
	/// <summary>
	/// The building behind the current target; EndSearching resumes it, and ItemDestroy also reacts
	/// when it is destroyed.
	/// </summary>
	protected TileObject finalTargetObj = null;
	private TileObject tmpObj;
	
	//overtaking
	protected float distanceToOpponenent;
	/// <summary>
	/// Tile distance to attackPos at the moment a defender was picked; IsTargetValid rejects a path
	/// to the defender that is longer than this, and then clears it.
	/// </summary>
	float distanceToOldTarget = 0f;
	/// <summary>
	/// Passed to GetPath; set to false when the old path is thrown away and to true again when a
	/// search finishes or is interrupted.
	/// </summary>
	bool isLoadPath = true;
	/// <summary>
	/// Set when GetAttack turns the unit toward its attacker; IsTargetValid allows one short path
	/// (under 10) once because of it.
	/// </summary>
	bool isReactToUnit = false;
	/// <summary>
	/// A path-length discount computed in GetTargetTile when the defender stands on a wall tile;
	/// IsTargetValid uses it once and then resets it.
	/// </summary>
	float pathTolerate = 0f;
	/// <summary>
	/// True while ObserveDefendUnit is polled every 0.1 s, watching a defender that sits behind a
	/// wall target.
	/// </summary>
	protected bool shouldObservedUnit = false;
	protected Vector3 unitObservePos;
	protected Vector3 wallPos;
	protected float startObserveTime = 0f;

	//Get Attack Twice
	private float lastBeingAttackTime = 0f;
	
	/// <summary>
	/// Resets the per-spawn targeting and boost state; a FLYING_CARPET also cannot attack during
	/// its first 0.5 s.
	/// </summary>
	public override void Substart() 
	{
		isAttackUnit = false;
		isReactToUnit = false;
		pathTolerate = 0f;
		damageBoost = 0;
		speedBoost = 0;
		isColorJumpEffect = false;
		rageEffectTime = 0f;

		jumpEffectTime = 0f;
		isHogRider = unitType == UnitFactory.SHEEP_RIDER;
		if (unitType == UnitFactory.FLYING_CARPET) lastAttackTime = Time.time + 0.5f;
	}
	
	public override void SearchPath ()
	{
		// The search starts from the snapped tile position (position minus snapOffset) and carries
		// the preferred building type and the isLoadPath flag.
		pathFinder.GetPath(thisTransform.position - snapOffset , this, preferredTarget,isLoadPath);
	}
	
	public override bool IsIdenticalSearch ()
	{
		// True while chasing a living defender or while going back to the old target after a wall
		// jump.
		return (isAttackUnit && opponentUnit != null && !opponentUnit.IsDie()) || isWallSearchOldTarget;
	}
	
	//Return Tile 's coodirinate that it is targed tile of Unit by using serachGame to find
	public override TileNode GetTargetTile(Floor floor, int offsetX, int offsetY)
	{
		// After a wall break, the search aims at pointPos, which ItemDestroy set to attackPos;
		// both tile coordinates are shifted by the caller's offsets.
		if (isWallSearchOldTarget)
		{
			tmpTile = floor.WorldToTile(pointPos.x, pointPos.z);
			return new TileNode(tmpTile.xPos - offsetX, tmpTile.yPos - offsetY, 0, -1);
		}
		
		if (isAttackUnit)
		{
			// The defender died before the search began: clear the flags, start a new target
			// search and return null so that no tile is searched.
			if (opponentUnit == null || opponentUnit.IsDie())
			{
				isAttackUnit = false;
				isSearching = false;
				ResearchTarget();
				return null;
			}
		}
		
		// Remembers where the defender was, for the drift checks in GetNewPosEvent and
		// AttackObject.
		pointPos = opponentPreviousPos = opponentUnit.GetCurrentPos();
		tmpTile = floor.WorldToTile(pointPos.x, pointPos.z);
		tmpObj = TileMap.GetBuilding(pointPos);
		if (tmpObj != null && tmpObj.IsWall())
		{
			// Turns the wall's node weight into a path discount of at least 3. Example: weight 60,
			// moveSpeed 24, wall damage 8 gives (60*24/12)/(8+2) = 12.
			pathTolerate = pathFinder.GetNodeWeight(tmpTile);
			pathTolerate = Mathf.Max(3, (pathTolerate*moveSpeed/12)/(HitDamageForWall()+2));
		}
			
		return new TileNode(tmpTile.xPos - offsetX, tmpTile.yPos - offsetY, 0, -1);
	}
	
	public override void FinishSearch(bool isWall, int preferredBuilding, Vector3 endPos, Vector3 aPos, bool isTargetFound)
	{
		isWallOnWay = isWall;
		isSearching = false;
		isLoadPath = true;
		// The base class returns false here, so only subclasses that override
		// IsAbleToChangePreferTarget adopt the building type found by the search.
		if (IsAbleToChangePreferTarget())
		{
			preferredTarget = preferredBuilding;
		}
		
		if (isTargetFound)
		{
			isFirstMove = false;
			// Flying units turn straight toward the end point, because they do not follow ground
			// steps.
			if (IsFlyUnit())
			{
				UpdateMoveDirection(endPos);
			}
			
			// The first successful search shows the unit that was hidden at spawn and scales it
			// up, except for HALF_MAN.
			if (isJustInit)
			{
				isJustInit = false;
				characterControl.Hide(false);
				if (unitType != UnitFactory.HALF_MAN)
				{	
					ScaleUp();
				}
			}
			
			// Stores the path end as preSearchPos and the attack point as attackPos; isFirstMove
			// is set to false above and then to true here.
			isSetPreSearchPos = true;
			isReachDestination = false;
			isFirstMove = true;
			preSearchPos = endPos;
			attackPos = aPos;
		}
		
		// The unit-start event is raised only while no event id has been assigned yet.
		if (unitEventId < 0)
		{
			UnitStartEvent();
		}
	}

	private bool IsUnitSearching()
	{
		// Fetches the path finder lazily, because this check can run before one has been assigned.
		if (pathFinder == null) 
		{
			pathFinder = Director.Instance.CurrentScreen.GetFinder();
		}


		// True when no building of the preferred type is left, which is when defenders become
		// worth searching for.
		return !pathFinder.IsPreferedTargetExist(preferredTarget);
	}
	
	public bool SearchDenfendUnit()
	{
		// The first call only arms the flag and returns false, so the real search happens from the
		// next call on; EndSearching clears the flag again.
		if (!isSearchOpponentUnit)
		{
			isSearchOpponentUnit = true;
			return false;
		}
		
		if (!isAttackUnit && !isSearching && IsUnitSearching() && !shouldObservedUnit)
		{
			// When a wall blocks the way to a non-wall target, a non-shooting unit searches around
			// itself only; otherwise the search covers the line from itself toward the target's
			// center.
			if (isWallOnWay && targetObj != null && !targetObj.IsWall() && !IsShootingUnit())
			{
				opponentUnit = unitManager.SearchSoldier(unitType, thisTransform.position, 0f, standDistance, attackTarget, IsShootingUnitTryToAttack());
			}
			else
			{
				opponentUnit = unitManager.SearchSoldierByPos(unitType, thisTransform.position, thisTransform.position, targetObj.GetCenterTilePos(), standDistance, attackTarget, IsShootingUnitTryToAttack());
			}
		
			bool isJumpThroughBuilding = false;
			if (!IsFlyUnit() && !IsShootingUnit()
				&& targetObj != null && targetObj.IsWall() 
				&& opponentUnit != null)
			{
				// A ground melee unit facing a wall does not take a defender who stands on the far
				// side of that wall.
				isJumpThroughBuilding = IsWallInMiddle(thisTransform.position, opponentUnit.GetCurrentPos(), targetObj.GetCenterTilePos());
				if (isJumpThroughBuilding)
				{
					return false;
				}
			}
			
			if (opponentUnit != null && !opponentUnit.IsDie())
			{
				distanceToOldTarget = unitManager.GetTileDistance(thisTransform.position, attackPos);
				isAttackUnit = true;
				opponentPreviousPos = opponentUnit.GetCurrentPos();
				distanceToOpponenent = Utils.VectorDistance(thisTransform.position, opponentPreviousPos);
				// Already in range: drop the path and attack at once; otherwise search for a path
				// to the defender.
				if ((distanceToOpponenent <= attackDistance))
				{
					pathCount = 0;
					movePath.Clear();
					wallPath.Clear();
					
					ReachDestination();
					if (IsFlyUnit())
					{
						DisplayTargetCircle();
					}
				}
				else 
				{
					ResearchTarget();
				}
				UpdateMoveDirection(opponentPreviousPos);
				return true;
			}
		}
		
		return false;
	}
	
	public void DisplayTargetCircle()
	{
		// Shows one target marker each time isShowAttackCircle is armed; the marker despawns after
		// 2.5 s, and the move event is always reported with the defender's event id or -1.
		hasAttackCircle = false;
		if (isShowAttackCircle)
		{
			isShowAttackCircle = false;
			
			if (isAttackUnit)
			{
				if (opponentUnit != null && opponentUnit.ShowAttackCircle())
				{
					hasAttackCircle = true;
					try
					{
						effectTrans = EffectManager.Instance.AddAndReturnTarget(EffectReference.Type.TroopGeneralTarget, opponentUnit.GetTargetUnitPos());
						effectTrans.name = "01_" + effectTrans.name;
						MyPoolManager.Despawn(effectTrans, 2.5f);
						opponentUnit.SetEffectTrans(effectTrans);
					}
					catch (System.Exception e)
					{
					
					}
				}
			}
			else if (targetObj != null && targetObj.ShowAttackCircle())
			{
				try
				{
					hasAttackCircle = true;
					effectTrans = EffectManager.Instance.AddAndReturnTarget(EffectReference.Type.TroopGeneralTarget, GetAttackEffectPos());
					MyPoolManager.DespawnPrefab(effectTrans, 2.5f);
				}
				catch (System.Exception e)
				{
				
				}
			}
		}
		
		UnitMoveEvent(hasAttackCircle, (isAttackUnit && opponentUnit!=null) ? opponentUnit.GetUnitEventId() : -1);
	}
	
	public override bool GetNewPosEvent()
	{
		// A ground unit whose next step is the first wall on its wall path stops and attacks that
		// wall, unless it already stands on a wall tile or the wall has a jump effect on it. A
		// true return means the unit left its path.
		if (!IsJumpUnit()
			&& wallPath.Count > 0 && pathCount > 1 
			&& movePath[0] == wallPath[0])
		{
			tmpObj = TileMap.GetBuilding(thisTransform.position - snapOffset); 
			if (tmpObj != null && tmpObj.IsWall())
			{
				return false;
			}
			
			buildingObj = TileMap.GetBuilding(wallPath[0]);
			if (buildingObj != null && buildingObj.IsExist() && !buildingObj.IsJumpEffect()) 
			{
				targetObj = buildingObj;
				preSearchPos = thisTransform.position - snapOffset;
				ReachDestination();
				return true;
			}
		}

		// Chasing a defender: if the defender is dead but pointPos is on a wall, keep walking; if
		// it is in range and pointPos is not on a wall, attack; if it drifted more than
		// attackDistance from where it was targeted and is not fighting this unit, search again.
		if (isAttackUnit)
		{
			if (opponentUnit == null || opponentUnit.IsDie())
			{
				buildingObj = TileMap.GetBuilding(pointPos - snapOffset);
				if (buildingObj != null && buildingObj.IsWall())
				{
					return false;
				}
				
				isAttackUnit = false;
				ResearchTarget();
				return true;
			}
			
			tmpVector3 = opponentUnit.GetCurrentPos();
			if (Utils.VectorDistance(thisTransform.position, tmpVector3) <= attackDistance)
			{
				buildingObj = TileMap.GetBuilding(pointPos - snapOffset);
				if (buildingObj == null || !buildingObj.IsWall())
				{
					ReachDestination();
					return true;
				}
			}
			else
			{
				if (!opponentUnit.IsAttackingTarget(gameObject) && Utils.VectorDistance(opponentPreviousPos, tmpVector3) > attackDistance)
				{
					ResearchTarget();
					return true;
				}
			}
		}
		
		return false;
	}

	/// <summary>
	/// Runs on arrival and again through Invoke until the attack cooldown has passed; it is where
	/// every attack starts.
	/// </summary>
	public override void ReachDestination()
	{
		isReachDestination = true;
		thisTransform.localPosition += depthOffset;
		
		if (!IsFlyUnit())
		{
			// Only ground units send the move-update event; flying units send theirs from
			// DisplayTargetCircle.
			UnitUpdateMoveEvent(hasAttackCircle, isAttackUnit && opponentUnit!=null ? opponentUnit.GetUnitEventId() : -1);	
		}
		
		if (isAttackUnit)
		{
			preSearchPos = thisTransform.position - snapOffset;
		}
		else if (shouldObservedUnit)
		{
			ObserveDefendUnit();
		}
		
		// Clears any pending retry, so at most one delayed ReachDestination is queued.
		CancelInvoke("ReachDestination");
		
		// If the defender is more than attackDistance + 36 away, the unit searches again instead
		// of swinging at empty air.
		if (isAttackUnit && opponentUnit != null
		    && Utils.VectorDistance(thisTransform.position, opponentUnit.GetCurrentPos()) > (attackDistance + 36f))
		{
			ResearchTarget();
			return;
		}
		
		// Still cooling down: stand idle and retry 0.1 s after the cooldown. Example:
		// lastAttackTime 5.0 at time 4.7 retries after 0.4 s.
		if (Time.time < lastAttackTime)
		{
			SetState(State.IDLE, spriteDirection);
			Invoke("ReachDestination", lastAttackTime - Time.time + 0.1f);
			return;
		}
		else
		{
			if (hitPoints <= 0)
			{
				return;
			}
			
			// The target vanished on the way in, so hand over to TargetDieBeforeReach, which
			// subclasses can override.
			if (( isAttackUnit && opponentUnit == null) || (!isAttackUnit && targetObj == null))
			{
				TargetDieBeforeReach();
				return;
			}
			// Starts both timers that AttackObject checks: the next swing after animationDelay and
			// the first hit after animationHitTime.
			lastAttackTime = Time.time + animationDelay;
			lastHitTime = Time.time + animationHitTime;
			
			tmpVector3 = isAttackUnit ? opponentUnit.GetCurrentPos() : targetObj.GetCenterTilePos();
			UpdateMoveDirection(tmpVector3);

			if (!IsFlyUnit())
			{
				UnitAttackEvent(true, (isAttackUnit ? opponentUnit.GetTargetUnitPos() : targetObj.GetCenterTilePos()));
			}
			SetState(State.ATTACK, spriteDirection);

			if (isAttackUnit)
			{
				unitManager.SaveUnitAttack(this, opponentUnit);
			}
		}
	}

	public virtual void TargetDieBeforeReach()
	{
		isAttackUnit = false;
		ResearchTarget();
	}
	
	public override void SetState(State newState, DortefenCharacter.Substate substate = DortefenCharacter.Substate.NORMAL)
	{
		// A jumping skeleton accepts only INIT_JUMP, and a spawn unit never enters ATTACK or RUN.
		if ((isSkeletonJumping && newState != State.INIT_JUMP)
			|| (isSpawnUnit && (newState == State.ATTACK || newState == State.RUN))) return;
		// A spawn unit put into the state whose value is 0 records it in oldState.
		if (isSpawnUnit && newState == 0)
		{
			oldState = newState;
		}
			
		// Entering ATTACK primes the character with the target position, the damage and either the
		// defender or the building; MASTER_YI delays its attack effect by 0.5 s.
		if (newState == State.ATTACK)
		{
			if (isAttackUnit)
			{
				characterControl.AttackPrepare(opponentUnit==null ? Vector3.zero : opponentUnit.GetTargetUnitPos(), 
				                               GetHitDamage(), 
				                               opponentUnit, null, false);
				if (unitType == UnitFactory.MASTER_YI)
				{
					StartCoroutine(AttackEffect(0.5f));
				}
				else
				{
					StartCoroutine(AttackEffect(0.0f));
				}
			}
			else
			{
				characterControl.AttackPrepare(targetObj==null ? Vector3.zero : targetObj.GetCenterTilePos(), 
				                               GetHitDamage(), 
				                               null, targetObj, false);
				if (unitType == UnitFactory.MASTER_YI)
				{
					StartCoroutine(AttackEffect(0.5f));
				}
				else
				{
					StartCoroutine(AttackEffect(0.0f));
				}
			}
			
			PlaySound(GetAttackString());
			StartCoroutine(SetAttackEffectFirstTime());
		}
		
		// VICTORY is final: once it is reached, no other state or animation replaces it.
		if (state != State.VICTORY )
		{
			state = newState;
			characterControl.PlayAnimation(state, substate, isFaceLeft);
		}
	}
	
	IEnumerator SetAttackEffectFirstTime()
	{
		// The effect position is taken before the wait, so the effect appears where the target was
		// when the attack began; unit types not listed get no effect.
		Vector3 effectPos = Vector3.zero;
		if ((isAttackUnit && opponentUnit != null) || (!isAttackUnit && targetObj != null))
		{
			effectPos = (isAttackUnit ? opponentUnit.GetTargetUnitPos() : targetObj.GetCenterTilePos());
			if (unitType == UnitFactory.WARRIOR)
			{
				yield return new WaitForSeconds(0.3f);
				EffectManager.Instance.AddAndLimit(EffectReference.Type.WarriorAttack, effectPos, 0.5f);
			}
			else if (unitType == UnitFactory.SHEEP_RIDER)
			{
				yield return new WaitForSeconds(0.45f);
				EffectManager.Instance.AddAndLimit(EffectReference.Type.SheepRiderAttack, effectPos, 0.5f);
			}
			else if (unitType == UnitFactory.MERCENARY)
			{
				yield return new WaitForSeconds(0.5f);
				EffectManager.Instance.AddAndLimit(EffectReference.Type.MercenaryAttack, effectPos, 0.5f);
			}
			else if (unitType == UnitFactory.GIANT)
			{
				yield return new WaitForSeconds(0.3f);
				EffectManager.Instance.AddAndLimit(EffectReference.Type.GiantAttack, effectPos, 0.5f);
			}
			else if (unitType == UnitFactory.KING)
			{
				yield return new WaitForSeconds(0.65f);
				EffectManager.Instance.AddAndLimit(EffectReference.Type.FarisAttack, effectPos, 0.5f);
			}
			else if (unitType == UnitFactory.RAGING_CAMEL)
			{
				yield return new WaitForSeconds(0.65f);
				EffectManager.Instance.AddAndLimit(EffectReference.Type.RagingCamelAttack, effectPos, 0.5f);
			}
		}
	}
	
	public override void AttackObject ()
	{
		// The target is gone, or the watched defender died: reset the attack flags, stop observing
		// and search for a new target.
		if ((!isAttackUnit && (targetObj == null || !targetObj.IsExist())) ||
		    ((isAttackUnit || shouldObservedUnit) && (opponentUnit == null || opponentUnit.IsDie())))
		{
			if (!isAttackUnit && !IsFlyUnit())
			{
				UnitAttackEvent(false, Vector3.zero);
			}
			isJumping = false;
			isAttackUnit = false;
			isLoadPath = false;
			CancelObserveDenfendUnit();
			
			ResearchTarget();
			return;
		}
		
		if (isAttackUnit)
		{
			tmpVector3 = opponentUnit.GetCurrentPos();
			// The defender moved and is now more than standDistance tiles away, so the unit stops
			// attacking and searches again.
			if (tmpVector3 != opponentPreviousPos && unitManager.GetTileDistance(thisTransform.position, tmpVector3) > standDistance)
			{
				if (!IsFlyUnit())
				{
					UnitAttackEvent(false, Vector3.zero);
				}
				ResearchTarget();
				return;
			}
			
			// The defender shifted at least half a FLOOR_HEIGHT but is still close: turn toward it
			// and aim again without starting a new search.
			if (Utils.VectorDistance(opponentPreviousPos, tmpVector3) >= FightScreen.FLOOR_HEIGHT / 2)
			{
				opponentPreviousPos = tmpVector3;
				UpdateMoveDirection(opponentPreviousPos);
				characterControl.AttackPrepare(opponentUnit.GetTargetUnitPos(), GetHitDamage(), opponentUnit, null, true);
				UnitUpdateFaceLook(false, opponentUnit.GetTargetUnitPos(), -1);
			}
		}
		
		// lastAttackTime paces the animation and sound, one swing every attackSpeed; lastHitTime
		// paces the damage separately.
		if (Time.time > lastAttackTime)
		{
			lastAttackTime = Time.time + attackSpeed;
			lastHitTime = Time.time + animationHitTime;
			if (!IsShootingUnit())
			{
				characterControl.RepeatAttackAnimation();
			}
			PlaySound(GetAttackString());
			if (unitType == UnitFactory.MASTER_YI)
			{
				StartCoroutine(AttackEffect(0.4f));
			}
			else
			{
				StartCoroutine(AttackEffect(0.0f));
			}
		}
		
		if (Time.time > lastHitTime)
		{
			// After each hit, the next hit comes animationHitTime + attackSpeed later.
			lastHitTime = Time.time + animationHitTime + attackSpeed;
			if (IsShootingUnit())
			{
				return;
			}
			
			if (isAttackUnit)
			{
				// damageType 1 means splash: a direct hit and then AreaDamage with the radius
				// rounded up. A WARRIOR centers the splash on itself, an ARCHER on the target with
				// a shot hit, and others on the defender's position.
				if (damageType == 1)
				{
					if (unitType == UnitFactory.WARRIOR)
					{
						opponentUnit.SendMessage("GetHit", GetHitDamage(), SendMessageOptions.DontRequireReceiver);
						unitManager.AreaDamage(GetHitDamage(), thisTransform.position, (int)Mathf.Ceil(damageRadius), 1, opponentUnit,true,true);
					}
					else if (unitType == UnitFactory.ARCHER)
					{
						opponentUnit.SendMessage("GetHitByShoot", GetHitDamage(), SendMessageOptions.DontRequireReceiver);
						unitManager.AreaDamage(GetHitDamage(), opponentUnit.GetTargetUnitPos(), (int)Mathf.Ceil(damageRadius),
						                   opponentUnit.GetUnitGroup(), opponentUnit, true, true,true);
					}
					else 
					{
						opponentUnit.SendMessage("GetHit", GetHitDamage(), SendMessageOptions.DontRequireReceiver);
						unitManager.AreaDamage(GetHitDamage(), tmpVector3, (int)Mathf.Ceil(damageRadius),
						                   opponentUnit.GetUnitGroup(), opponentUnit, true, true);
						// A BOMBER destroys itself after its blast by taking damage equal to all
						// of its hit points.
						if (unitType == UnitFactory.BOMBER)
						{
							getHitType = 5;
							GetHit(hitPoints);
						}
					}
				}
				else if (unitType == UnitFactory.KING)
				{
					opponentUnit.SendMessage("GetHitByKing", GetHitDamage(), SendMessageOptions.DontRequireReceiver);
				} 
				else if (unitType == UnitFactory.MASTER_YI)
				{
					opponentUnit.SendMessage("GetHitByQueen", GetHitDamage(), SendMessageOptions.DontRequireReceiver);
				}
				else
				{
					opponentUnit.SendMessage("GetHit", GetHitDamage(), SendMessageOptions.DontRequireReceiver);
				}
			}
			else
			{
				BuildingDamage();
			}
		}
	}

	/// <summary>
	/// Applies one hit to targetObj. A splash WARRIOR damages the buildings around the target and
	/// the units around itself. Other splash types except ARCHER and FLYING_CARPET damage the
	/// buildings around the target, the ARCHER sends a shot hit, and the carpet a plain hit. A
	/// non-splash MASTER_YI sends a shot hit, and every other type a plain hit.
	/// </summary>
	public virtual void BuildingDamage()
	{
		if (damageType == 1)
		{
			if (unitType == UnitFactory.WARRIOR)
			{
				if (targetObj != null)
				{
					TileMap.AreaDamageBuilding(thisTransform.position, targetObj.GetCenterTilePos(), GetHitDamage(), -1);
				}
				unitManager.AreaDamage(GetHitDamage(), thisTransform.position, (int)Mathf.Ceil(damageRadius),1,null,true,true);
			}
			else if (unitType != UnitFactory.ARCHER && unitType != UnitFactory.FLYING_CARPET)
			{
				if (targetObj != null)
				{
					TileMap.AreaDamageBuildingFromUnit(targetObj.GetCenterTilePos(), GetHitDamage(), -1);
				}
			}
			else if (unitType == UnitFactory.ARCHER)
			{
				targetObj.SendMessage("GetHitByShoot", GetHitDamage(), SendMessageOptions.DontRequireReceiver);
			}
			else
			{
				targetObj.SendMessage("GetHit", GetHitDamage(), SendMessageOptions.DontRequireReceiver);
			}
		}
		else if (unitType == UnitFactory.MASTER_YI)
		{
			targetObj.SendMessage("GetHitByShoot", GetHitDamage(), SendMessageOptions.DontRequireReceiver);
		}
		else
		{
			targetObj.SendMessage("GetHit", GetHitDamage(), SendMessageOptions.DontRequireReceiver);
		}
	}
		
	public override void HiddenDartBlowerShow()
	{
		// Ignored while the unit is dead, has no loaded path, or is jumping as a skeleton.
		if (hitPoints <= 0 || !isLoadPath || isSkeletonJumping)
		{
			return;
		}
		
		// A unit still walking, or one that prefers walls, drops its target and its stored path
		// and searches again.
		if ((state != State.ATTACK && !isReachDestination) || preferredTarget == Defender.WALL)
		{
			CancelInvoke("ReachDestination");
			targetObj = null;
			isLoadPath = false;
			shouldRememberPath = false;
			RemoveOldPath();
			ResearchTarget();
		}
		
		//wallItem is jumped, don't attack it again
		if (!isAttackUnit && targetObj != null && targetObj.IsWall())
		{
			finalTargetObj = null;
		}
	}
	
	public override void ItemDestroy(int objectIndex, bool wallDestroy)
	{
		// Ignored while the unit is dead, searching, jumping, without a loaded path, or jumping as
		// a skeleton, so a destroyed item never interrupts a search in progress.
		if (hitPoints <= 0 || isSearching || isJumping || !isLoadPath || isSkeletonJumping)
		{
			return;
		}
		
		// Retarget when there is no target, when the destroyed item was the target or the final
		// target, or when any wall fell while a unit that is not a wall breaker targets a wall.
		if (targetObj == null 
		    || objectIndex == targetObj.GetIndex()
		    || (finalTargetObj != null && objectIndex == finalTargetObj.GetIndex()) 
		    || (!IsWallBreaker() && wallDestroy && targetObj.IsWall()))
		{
			CancelInvoke("ReachDestination");
			
			//jump wall
			if (targetObj != null && wallDestroy && finalTargetObj != null
			    && objectIndex == targetObj.GetIndex() && !finalTargetObj.IsWall())
			{
				isWallSearchOldTarget = true;
				// Points GetTargetTile back at the old attack point once the wall in the way is
				// gone.
				pointPos = attackPos;
			}
			
			//Defend Overtake
			if (targetObj != null && shouldObservedUnit && wallDestroy
			    && objectIndex == targetObj.GetIndex())
			{
				// The wall between this unit and the watched defender fell, so the unit goes back
				// to chasing the defender.
				isAttackUnit = true;
				CancelObserveDenfendUnit();
			}
			
			targetObj = null;
			isWallJustDestroy = wallDestroy;
			isLoadPath = false;
			lastMovePos = GetCurrentPos() - snapOffset;
			RemoveOldPath();
			// An attacking unit whose stored search start is no longer walkable restarts from
			// attackPos instead.
			if (state == State.ATTACK && !pathFinder.IsPosWalkable(preSearchPos))
			{
				preSearchPos = attackPos;
			}
			ResearchTarget();
		}
		else if (wallDestroy && isWallOnWay && state == State.RUN)
		{
			CancelInvoke("ReachDestination");
			targetObj = null;
			isWallJustDestroy = wallDestroy;
			isLoadPath = false;
			lastMovePos = GetCurrentPos() - snapOffset;
			RemoveOldPath();
			ResearchTarget();
		}
	}
	
	public override void BoostEffect (int boostDamage, int boostPercentage, int boostSpeed, int eTime, int effectType)
	{
		// A new boost type replaces the old one; the same type only refreshes rageEffectTime
		// below.
		if (boostEffectType < 0 || boostEffectType != effectType)
		{
			InvokeRepeating("EnsureRageSpell", 0, 0.1f);
			
			if (boostPercentage > 0)
			{
				// A percentage boost scales the base damage. Example: hitDamage 40 at 30 percent
				// gives 12; otherwise the flat boostDamage is used.
				damageBoost = (int)((float)hitDamage * boostPercentage / 100f);
			}
			else
			{
				damageBoost = boostDamage;
			}

			// When the boost type changes, the old speed bonus is taken away before the new one is
			// added, so moveSpeed never carries two bonuses at once.
			if (boostEffectType >= 0 && boostEffectType != effectType) moveSpeed -= speedBoost;
			speedBoost = boostSpeed;
			moveSpeed += speedBoost;
			boostEffectType = effectType;
		}

		rageEffectTime = Time.time + (float)eTime;
		// The visual boost effect is skipped only for MASTER_YI with a flat boost.
		if (boostPercentage > 0 || unitType != UnitFactory.MASTER_YI) 
		{
			characterControl.RageSpellEffect(true, GetHitDamage());
			BattleEvent.UnitRageSpellEffect(unitEventId, speedBoost);
		}
	}
	
	public void EnsureRageSpell()
	{
		// Polled every 0.1 s; on expiry or death it removes the bonuses and marks that no boost is
		// running.
		if (IsDie() || Time.time > rageEffectTime)
		{
			CancelInvoke("EnsureRageSpell");
			
			characterControl.RageSpellEffect(false, GetHitDamage());
			
			moveSpeed -= speedBoost;
			damageBoost = 0;
			speedBoost = 0;
			boostEffectType = -1;
		}
	}
	
	public override void JumpAreaEffect(Vector3 spellPos)
	{
		// Ground units re-path to use a nearby jump spell, unless they are hitting a non-wall,
		// chasing a living defender, or running to a non-wall whose attack point is more than one
		// tile closer than the spell.
		if (IsFlyUnit() || isSkeletonJumping) return;
		if (state == State.ATTACK && targetObj != null && !targetObj.IsWall()) return;
		if (isAttackUnit && (opponentUnit != null && !opponentUnit.IsDie())) return;
		if (state == State.RUN && targetObj != null && !targetObj.IsWall()
		    && unitManager.GetTileDistance(thisTransform.position, attackPos) + 1
		    < unitManager.GetTileDistance(thisTransform.position, spellPos))
		{
			return;
		}
		
		isLoadPath = false;
		RemoveOldPath();
		ResearchTarget();
	}
	
	public override void JumpAreaEffectEnd(Vector3 spellPos, int radius)
	{
	    // When the spell ends, a unit that is attacking, chasing a defender or standing on a wall
	    // keeps its path.
	    if (IsFlyUnit() || isSkeletonJumping ||state == State.ATTACK 
			|| (isAttackUnit && opponentUnit != null && !opponentUnit.IsDie())) return;

		tmpObj = TileMap.GetBuilding(thisTransform.position - snapOffset); 
		if (tmpObj != null && tmpObj.IsWall())
		{
			return;
		}

		// Re-path if the unit, or any point on its path, lies within radius*18 of the spell
		// center. Example: radius 3 gives 54.
		if (Utils.VectorDistance(thisTransform.position, spellPos) <= radius*18)
		{
			lastMovePos = GetCurrentPos() - snapOffset;
			RemoveOldPath();
			ResearchTarget();
			return;
		}
		for (int i = 0; i < movePath.Count; i++)
		{
			if (Utils.VectorDistance(movePath[i], spellPos) <= radius*18)
			{
				lastMovePos = GetCurrentPos() - snapOffset;
				RemoveOldPath();
				ResearchTarget();
				return;
			}
		}
	}
	
	public override void ApplyJumpEffect()
	{
		// Repeat calls during the 3 s window do not extend it; CheckCorlorEffect starts polling
		// after 3 s.
		if (!isColorJumpEffect)
		{
			isColorJumpEffect = true;
			jumpEffectTime = Time.time + 3f;

			characterControl.UnitJumpEffect();
			BattleEvent.UnitJumpSpellEffect(unitEventId);
			InvokeRepeating("CheckCorlorEffect", 3f, 0.1f);
		}
	}
	
	void CheckCorlorEffect()
	{
		if (IsDie() || Time.time > jumpEffectTime)
		{
			isColorJumpEffect = false;

			CancelInvoke("CheckCorlorEffect");			
		}
	}
	
	public override float GetHitDamage()
	{
		// A building of the preferred type takes hitDamage times preferredAttackBonus plus the
		// boost. Example: 20*2+6 = 46, while a defender takes 20+6 = 26.
		if (!isAttackUnit && targetObj != null && targetObj.IsPreferredTarget(preferredTarget))
		{
			return (damageBoost > 0) ? hitDamage * preferredAttackBonus + damageBoost : hitDamage * preferredAttackBonus;
		}
		else
		{
			return (damageBoost > 0) ? (hitDamage + damageBoost) : hitDamage;
		}
	}
	public override float GetDeathDamage()
	{
		return (damageBoost > 0) ? damgeWhenDeath + damageBoost : damgeWhenDeath;
	}
	
	public override bool IsWallEffect ()
	{
		// Records whether the unit jumps walls right now; false means walls do not stop it.
		isJumpAtTimeSearching = isHogRider || isColorJumpEffect;
		return !isJumpAtTimeSearching;
	}
	
	public override bool IsJumpUnit()
	{
		return isHogRider || IsFlyUnit();
	}
	
	public virtual bool IsAbleToChangePreferTarget()
	{
		return false;
	}
	
	public override bool IsWallJustDestroy()
	{
		// A read-once flag: the first call after a wall falls returns true and clears it.
		if (isWallJustDestroy)
		{
			isWallJustDestroy = false;
			return true;
		}
		
		return false;
	}
	
	public void ObserveDefendUnit()
	{
		// Polled every 0.1 s while a defender is behind a wall target; it decides when to chase
		// the defender or return to the wall.
		if (isJumping || isSpawnUnit) return;
		
		if (opponentUnit == null || opponentUnit.IsDie() || !shouldObservedUnit)
		{
			CancelObserveDenfendUnit();
			isAttackUnit = false;
			lastMovePos = GetCurrentPos() - snapOffset;
			ResearchTarget();
			return;
		}
		
		unitObservePos = opponentUnit.GetCurrentPos();
		if (Utils.VectorDistance(thisTransform.position, unitObservePos) < attackDistance)
		{
			isAttackUnit = true;
			CancelObserveDenfendUnit();
			ReachDestination();
		}
		
		// The defender moved less than two FLOOR_HEIGHTs from where it was targeted, so the unit
		// keeps waiting.
		if (Utils.VectorDistance(unitObservePos, opponentPreviousPos) < FightScreen.FLOOR_HEIGHT * 2)
		{
			return;
		}

		// Same box test as IsWallInMiddle, using the defender's current position: when the wall no
		// longer lies between the two, the unit chases the defender.
		if ((wallPos.x >= thisTransform.position.x && wallPos.x >= unitObservePos.x 
		     && wallPos.z >= thisTransform.position.z && wallPos.z >= unitObservePos.z)
		     ||(wallPos.x <= thisTransform.position.x && wallPos.x <= unitObservePos.x  
		     && wallPos.z <= thisTransform.position.z && wallPos.z <= unitObservePos.z))
		{
			isAttackUnit = true;
			CancelObserveDenfendUnit();
			ResearchTarget();
			return;
		}
		
		if ((wallPos.x >= thisTransform.position.x && wallPos.x >= unitObservePos.x)
		    || (wallPos.x <= thisTransform.position.x && wallPos.x <= unitObservePos.x))
		{
			if ((wallPos.z >= thisTransform.position.z && wallPos.z >= unitObservePos.z)
			    || (wallPos.z <= thisTransform.position.z && wallPos.z <= unitObservePos.z))
			{
				if ((unitObservePos.x > thisTransform.position.x && unitObservePos.z < thisTransform.position.z)
			    	|| (unitObservePos.x < thisTransform.position.x && unitObservePos.z > thisTransform.position.z))
				{
					isAttackUnit = true;
					CancelObserveDenfendUnit();
					ResearchTarget();
					return;
				}
			}
		}
		
		// A shooting unit chases once the defender has come more than one FLOOR_HEIGHT closer than
		// when it was picked.
		if (IsShootingUnit() && Utils.VectorDistance(unitObservePos, thisTransform.position) < distanceToOpponenent - FightScreen.FLOOR_HEIGHT)
		{
			isAttackUnit = true;
			CancelObserveDenfendUnit();
			ResearchTarget();
			return;
		}
		
		// After the 2 s grace period set in EndSearching, the unit gives up on the defender and
		// goes back to the wall.
		if (Time.time > startObserveTime && targetObj != null && targetObj.IsWall())
		{
			CancelObserveDenfendUnit();
			isAttackUnit = false;
			ResearchTarget();
		}
	}
	
	void CancelObserveDenfendUnit()
	{
		shouldObservedUnit = false;
		CancelInvoke("ObserveDefendUnit");
	}
	
	public override void GetAttack(SoldierBaseObject attackUnit)
	{
		// Ignored during the 1 s block, while fighting a living defender, or before
		// SearchDenfendUnit has armed the flag.
		if (lastBeingAttackTime > Time.time) return;
		if(isAttackUnit && opponentUnit != null && !opponentUnit.IsDie()
		   || !isSearchOpponentUnit) return;
		
		if (shouldObservedUnit)
		{
			try
			{
				// While watching a defender, an attacker within 3 tiles of it does not pull this
				// unit away.
				if (unitManager.GetTileDistance(opponentUnit.GetCurrentPos(), attackUnit.GetCurrentPos()) < 3)
				{
					return;
				}
			}
			catch
			{
			
			}
		}
		
		bool isOldIdentical = attackUnit.IsSupportUnitAttack(GetUnitGroup(), IsShootingUnitTryToAttack());
		bool isNewIdentical = true;
		if (isAttackUnit && opponentUnit != null)
		{
			isNewIdentical 
				= IsSupportUnitAttack(opponentUnit.GetUnitGroup(), opponentUnit.IsShootingUnitTryToAttack());
		}
		
		// Refreshes the path finder's record of preferred buildings before it is read again below.
		if (preferredTarget > 0 && pathFinder.IsPreferedTargetExist(preferredTarget))
		{
			pathFinder.PreCheckExistPreferTarget();
		}
		
		// Stays on the current target if the attacker fails the support check, preferred buildings
		// remain, or the unit already fights a defender that passes the same check (unless it is
		// watching one across a wall), or if it is a BOMBER on a wall or a HALF_MAN.
		if (IsDie()  || !isOldIdentical || pathFinder.IsPreferedTargetExist(preferredTarget)
		    || (isAttackUnit && isNewIdentical && !(shouldObservedUnit && targetObj != null && targetObj.IsWall())
		    || (unitType == UnitFactory.BOMBER && targetObj != null && targetObj.IsWall()) || unitType == UnitFactory.HALF_MAN)
		   )
		{
			return;
		}
		
		opponentUnit = attackUnit;
		if (opponentUnit != null && !opponentUnit.IsDie() && !isSkeletonJumping)
		{
			isAttackUnit = true;
			isReactToUnit = true;
			opponentPreviousPos = opponentUnit.GetCurrentPos();

			bool isJumpThroughBuilding = false;
			if (!IsFlyUnit() && !IsShootingUnit()
				&& targetObj != null && targetObj.IsWall())
			{
				// A ground melee unit hit from across its wall target does not chase the attacker;
				// it blocks reactions for 1 s and searches again.
				isJumpThroughBuilding = IsWallInMiddle(thisTransform.position, opponentPreviousPos, targetObj.GetCenterTilePos());
				if (isJumpThroughBuilding)
				{
					isAttackUnit = false;
					lastBeingAttackTime = Time.time + 1f;
					lastMovePos = GetCurrentPos() - snapOffset;
					ResearchTarget();
					return;
				}
			}
			
			// Within standDistance tiles and not jumping: attack at once; otherwise search for a
			// path.
			if (!isJumping && unitManager.GetTileDistance(thisTransform.position, opponentPreviousPos) <= standDistance)
			{
				pathCount = 0;
				movePath.Clear();
				wallPath.Clear();
				
				ReachDestination();
				if (IsFlyUnit())
				{
					DisplayTargetCircle();
				}
			}
			else 
			{
				lastMovePos = GetCurrentPos() - snapOffset;
				ResearchTarget();
			}
			UpdateMoveDirection(opponentPreviousPos);
			
		}
	}
	
	public override bool IsLoadPath()
	{
		return isLoadPath;
	}
	
	public override void SubInteruptSearch()
	{
		isLoadPath = true;
	}
	
	void RemoveOldPath()
	{
		pathFinder.RemoveObsoletePath(unitType, attackPos);
	}
	
	private bool IsWallInMiddle(Vector3 pos1, Vector3 pos2, Vector3 wallPos)
	{
		// False when the wall lies beyond one corner of the box spanned by the two points, or,
		// with the wall outside the box on both axes, when pos2 lies toward +x,-z or -x,+z of
		// pos1. Example: pos1 (0,0), pos2 (10,-10), wall (12,-12) gives false.
		if ((wallPos.x >= pos1.x && wallPos.x >= pos2.x && wallPos.z >= pos1.z && wallPos.z >= pos2.z)
		    || (wallPos.x <= pos1.x && wallPos.x <= pos2.x && wallPos.z <= pos1.z && wallPos.z <= pos2.z))
		{
			return false;
		}
		
		if ((wallPos.x >= pos1.x && wallPos.x >= pos2.x) || (wallPos.x <= pos1.x && wallPos.x <= pos2.x))
		{
			if ((wallPos.z >= pos1.z && wallPos.z >= pos2.z) || (wallPos.z <= pos1.z && wallPos.z <= pos2.z))
			{
				if ((pos2.x > pos1.x && pos2.z < pos1.z) || (pos2.x < pos1.x && pos2.z > pos1.z))
				{
					return false;
				}
			}
		}
		
		return true;
	}
	
	public override bool IsTargetValid(float pathDistance)
	{
		// Applies the wall discount from GetTargetTile once. Example: a path of 20 with a discount
		// of 12 counts as 8, never less than 1.
		if (pathTolerate > 0)
		{
			pathDistance = Mathf.Max(1, pathDistance - pathTolerate);
			pathTolerate = 0;
		}
		
		// A path to the defender that is longer than the way to the old target is rejected, unless
		// the unit is reacting to an attacker and the path is under 10; either way the comparison
		// happens only once.
		if (distanceToOldTarget > 0f && isAttackUnit && opponentUnit != null)
		{
			if (pathDistance > distanceToOldTarget)
			{
				distanceToOldTarget  = 0f;
				if (isReactToUnit && pathDistance < 10)
				{
					isReactToUnit = false;
					return true;
				}
				else
				{
					return false;
				}
			}
		}
		
		return true;
	}
	
	public override void EndSearching()
	{
		//has attack unit to jump 
		if (isAttackUnit && targetObj != null && targetObj.IsWall())
		{
			wallPos = targetObj.GetCenterTilePos();
			shouldObservedUnit = true;
			startObserveTime = Time.time + 2f;
			CancelInvoke("ObserveDefendUnit");
			InvokeRepeating("ObserveDefendUnit", 0, 0.1f);
		}
		
		isSearching = false;
		isSearchOpponentUnit = false;
		isAttackUnit = false;
		isReachDestination = false;
		// The unit resumes its final target only when a path exists and neither the final nor the
		// current target is a wall; otherwise it searches again without a loaded path.
		if (movePath.Count == 0 || finalTargetObj == null
		    || (finalTargetObj.IsWall()) || (targetObj != null && targetObj.IsWall()))
		{
			isLoadPath = false;
			ResearchTarget();
		}
		else
		{
			SetTarget(finalTargetObj);
		}
	}
	
	public override bool IsWallSearchOldTarget()
	{
		return isWallSearchOldTarget;
	}
	
	public override bool IsAttackingSameUnitType(int checkUnitType)
	{
		// True only while this unit, of the given type, is in the ATTACK state against a defender.
		if (unitType == checkUnitType && isAttackUnit 
		    && state == State.ATTACK && opponentUnit != null)
		{
			return true;
		}
		
		return false;
	}
}

using UnityEngine;

// This is the class of soldiers that can break wall
public class SoldierWallBreaker : SoldierGround
{
    // Is identical search
    bool isIdenticalSearch = false;
    /// <summary>
    /// searchRound 1 looks for walls on the path. Later rounds use the normal or preferred-target
    /// logic. SetNoWallInMap jumps straight to 3.
    /// </summary>
    int searchRound = 0;
    bool isFirstSearch = true;
    int originalPreferTarget = -1;
    
    // Intialize
    public override void Substart()
    {
        isAttackUnit = false;
        // The preferred target is held back during round 1 and restored after the wall scan.
        originalPreferTarget = preferredTarget;
        preferredTarget = -1;
        searchRound = 0;
    }
    
    // Set unit's target, if not found, research next target
    public override void SetTarget(TileObject tileObject)
    {
        if (IsDie())
        {
            return;
        }
        searchRound++;
        pathCount = movePath.Count;

        // The first round: search wall in a range
        if (searchRound == 1)
        {
            // Having wall? Break down the wall
            if ((wallPath.Count > 0))
            {
                for (int ii = 0; ii < pathCount; ii++)
                {
                    // Check if wall is on the way
                    if (movePath[ii] == wallPath[0])
                    {
                        // A missing wall building is dropped and the loop retries the same path
                        // step against the new wallPath[0].
                        tileObject = TileMap.GetBuilding(wallPath[0]);
                        if (tileObject == null)
                        {
                            wallPath.RemoveAt(0);
                            if (wallPath.Count <= 0)
                            {
                                break;
                            }
                            continue;
                        }
                        else
                        {
                            // Lock onto this wall: the next GetTargetTile reuses pointPos instead
                            // of the opponent.
                            isIdenticalSearch = true;
                            pointPos = attackPos = wallPath[0];
                            wallPath.Clear();
                            break;
                        }
                    }
                }
            }
            
            // Restore the preference before the delayed second search, so round 2 sees it.
            preferredTarget = originalPreferTarget;
            // Update move path
            isFirstSearch = true;
            StartCoroutine(DelaySearch());
            return;
        }

        // On the second and third round, the searching logic is the same.
        
        // Doesn't prefer certain target
        if (preferredTarget == -1)
        {
            // There is a path?
            if ((tileObject != null) || ((movePath.Count > 0) && (isAttackUnit)))
            {
                // attackPos must be set before the base call, because BuildingDamage hits around
                // attackPos.
                if (tileObject != null)
                    attackPos = tileObject.GetCenterTilePos();
                
                base.SetTarget(tileObject);
            }
            // There is no path to destination, search again
            else
            {
                isFirstSearch = false;
                StartCoroutine(DelaySearch());
            }
        }
        // Prefer wall
        else
        {
            targetObj = tileObject;
            if ((targetObj != null && targetObj.IsExist()) || ((pathCount > 0) && (isAttackUnit)))
            {
                if (wallPath.Count > 0)
                {
                    // Default to the target itself until an existing wall is found on the path.
                    if (targetObj != null)
                        attackPos = targetObj.GetCenterTilePos();
                    // Find path as usual
                    for (int ii = 0; ii < pathCount; ii++)
                    {
                        // Is wall on the way?
                        if (movePath[ii] == wallPath[0])
                        {
                            tileObject = TileMap.GetBuilding(wallPath[0]);
                            if (tileObject == null)
                            {
                                wallPath.RemoveAt(0);
                                if (wallPath.Count <= 0)
                                {
                                    break;
                                }
                                continue;
                            }
                            else
                            {
                                targetObj = tileObject;
                                // Only an existing wall becomes the attack position.
                                attackPos = wallPath[0];
                                
                                // Remove the following path
                                movePath.RemoveRange(ii, movePath.Count - ii);
                                // Clear the remaining walls so only this first wall is targeted.
                                wallPath.Clear();
                                break;
                            }
                        }
                    }

					// The second-to-last waypoint is kept when there is one; otherwise the attack
					// position is used.
					if(movePath.Count >= 2) {
						tmpVector3 = movePath[movePath.Count - 2];
					}
					else {
						tmpVector3 = attackPos;
					}

                    // Update move path
                    pathCount = movePath.Count;
                    hasAttackCircle = false;
                    // Attack a building
                    if (!isAttackUnit)
                    {
                        if (isShowAttackCircle)
                        {
                            // Show ground attack circle
                            isShowAttackCircle = false;
                            // The effect is a one-shot per search (isShowAttackCircle is reset).
                            // Errors from the effect or pool are swallowed so they cannot stop the
                            // move.
                            if (targetObj.ShowAttackCircle())
                            {
                                hasAttackCircle = true;
                                try
                                {
                                    effectTrans = EffectManager.Instance.AddAndReturnTarget(EffectReference.Type.TroopGeneralTarget, GetAttackEffectPos());
                                    MyPoolManager.DespawnPrefab(effectTrans, 2.5f);
                                }
                                catch (System.Exception)
                                {
                                }
                            }
                        }
                    }

                    // Set to run state
                    SetState(State.RUN, spriteDirection);
                    // An event id of -1 means no opponent unit is involved.
                    UnitMoveEvent(hasAttackCircle, (isAttackUnit) && (opponentUnit != null) ? opponentUnit.GetUnitEventId() : -1);
                }
                else
                {
                    isFirstSearch = false;
                    StartCoroutine(DelaySearch());
                }
            }
            else
            {
                isFirstSearch = false;
                StartCoroutine(DelaySearch());
            }
        }
    }
	
	// Deal damage to the tile object and surrounding unit
    public override void BuildingDamage()
    {
        // Get damage to enemy's building
        if(state != State.QUICK_SAND)
        {
            // The unit takes its own hit points as damage
            getHitType = GET_HIT_FLAME;
            // The unit deals its full hit points to itself, so the attack uses it up.
            GetHit(hitPoints);

            float tmpDamage = damageBoost > 0 ? hitDamage + damageBoost : hitDamage;
            // The damage boost adds on only when positive; the preferred-target bonus is scaled
            // from the boosted damage.
            TileMap.AreaDamageBuilding(attackPos, thisTransform.position, tmpDamage, preferredTarget, tmpDamage * preferredAttackBonus);
            
            // Get damage to enemy's unit if any
            unitManager.AreaDamage(tmpDamage, attackPos, 1, 1, null, true, true, false, false);
        }
    }
    
    // Check if the unit can break wall
    public override bool IsWallEffect()
    {
        return true;
    }
    
    // Check if wall unit
    public override bool IsWallBreaker()
    {
        return true;
    }
    
    // No wall role
    public override void SetNoWallInMap()
    {
        // Skip the wall round entirely and search without a preference.
        searchRound = 3;
        preferredTarget = -1;
    }
    
    // Check if it is first searching
    public override bool IsFirstSearch()
    {
        return isFirstSearch;
    }
    
    // This is wall breaker specificly, this is an identical search when the second search is valid. (There is wall on the path)
    public override bool IsIdenticalSearch()
    {
        return (isAttackUnit) || (isIdenticalSearch);
    }
    
    // Check if the unit can change prefer target
    public override bool IsAbleToChangePreferTarget()
    {
        // No preference change until the wall round has run.
        return searchRound > 1;
    }
    
    // Check if we want to attack a unit
    public override bool IsAttackUnit()
    {
        // Units can be targeted in any round except the wall round 1.
        return searchRound != 1;
    }

    // If the building is a wall, stand 1 tile away to attack.
    // If the target is not a building, we need to search the near by tile to attack
    // Reason: For example, the blimp might fly to some unreachable tiles due to the production building is occupied, 
    // Blimp need to search near by tile to fire the building
    public override TileNode GetTargetTile(Floor floor, int offsetX, int offsetY)
    {
        // Check target
        if (isAttackUnit)
        {
            if ((opponentUnit == null) || (opponentUnit.IsDie()))
            {
                isAttackUnit = false;
                ResearchTarget();
                return null;
            }
        }

        if (isAttackUnit)
        {
            pointPos = opponentPreviousPos = opponentUnit.GetCurrentPos();
        }
        else if (isIdenticalSearch)
        {
            // One-shot: the locked wall pointPos is used for this search only.
            isIdenticalSearch = false;
        }        
        
        tmpTile = floor.WorldToTile(pointPos.x, pointPos.z);
        return new TileNode(tmpTile.xPos - offsetX, tmpTile.yPos - offsetY, 0, SearchNode.NO_NODE);
    }
    
    // Reset the searching rounds for researching
    public override void ResetForResearch() {
        // Only resets while a preference is active, so the wall round runs again.
        if (preferredTarget >= 0)
        {
            searchRound = 0;
            preferredTarget = -1;
        }
    }
    
    // We need searching round to decide how to search the target
    public override int GetSearchRound()
    {
        return searchRound;
    }
}

using UnityEngine;

// SoldierShooting class, used for unit with distance attack
public class SoldierShooting : Soldier
{    
    // Mark to check if the unit is near shoot range
    private bool isSearchNearByTile = false;
    
    // Mark to check if the unit is near opponent
    private bool isNearOpponent = false;
    
    // Set unit's target, if not found, research next target
    public override void SetTarget(TileObject tileObject)
    {
		// Check if the unit die or is spawning units
        if (IsDie() || isSpawnUnit)
        {
            return;
        }
		
		// Check for wall unit
        if ((isWallSearchOldTarget) && (finalTargetObj != null))
        {
            // Adding this check here to avoid three sets of checking the same tile in SetTarget function
            isWallSearchOldTarget = false;

            // Resume the building chosen before the wall detour, so finalTargetObj keeps pointing
            // at the real goal.
            targetObj = finalTargetObj;
        }
        else
        {
            targetObj = tileObject;
            
			// The building that is being targeted, before wall is encountered
            finalTargetObj = tileObject;
        }
        pathCount = movePath.Count;
        isNearOpponent = false;
        
        // Attack a unit
        if((isAttackUnit) && (opponentUnit != null))
        {
            if ((targetObj == null) || (!targetObj.IsWall())) {
				isNearOpponent = IsNearToTarget();
			}
        }
		
        if((targetObj != null && targetObj.IsExist()) || ((pathCount > 0) && (isAttackUnit)))
        {
            // Having wall in Map
            if((wallPath.Count > 0) && (!IsJumpUnit()) && (!isNearOpponent))
            {
                // Both lists run in path order, so one forward cursor over wallPath finds each
                // wall in a single pass over movePath.
                int curIndex = 0;
                for(int ii = 0; ii < pathCount; ii++ )
                {
                    // Is wall on the way?
                    if(movePath[ii] == wallPath[curIndex])
                    {
                        tileObject = TileMap.GetBuilding(wallPath[curIndex]);
                        if((tileObject == null) || (!tileObject.IsExist()))
                        {
                            // A destroyed or missing wall is dropped and the same path step is
                            // checked against the next wall, since curIndex now points there.
                            wallPath.RemoveAt(curIndex);
                            if(wallPath.Count <= curIndex)
                            {
                                break;
                            }
                            continue;
                        }
                        else if(tileObject.IsJumpEffect())
                        {
                            // Walls under a jump effect can be walked over, so the cursor moves
                            // past them without attacking.
                            curIndex++;
                            if(wallPath.Count <= curIndex)
                            {
                                break;
                            }
                            continue;
                        }
                        else
                        {
                            targetObj = tileObject;
							
							// Wall is on the way, attack the wall
							isWallOnWay = true;
                            // Cut the path at the wall tile; the unit stops in front of it and
                            // shoots from range.
                            movePath.RemoveRange(ii, movePath.Count - ii);
							
							// Stand a distance to the target
                            StandDistanceToTarget();
							
                            if (movePath.Count == 0) {
                                // With an empty path the unit stays where it is, so the next
                                // search starts from its own tile (snapOffset removed).
                                preSearchPos = thisTransform.position - snapOffset;
                            }
                            else {
                                preSearchPos = movePath[movePath.Count - 1];
                            }
                            // The wall is now the target, so it leaves the pending list to avoid
                            // matching it again on the next search.
                            wallPath.RemoveAt(curIndex);
                            break;
                        }
                    }
                }
            }
			
            // If a defending unit is found here, that search takes over and this target setup
            // stops.
            if (SearchDenfendUnit()) {
                return;
            }
			
            // A special case for Ground/Jumping unit to keep chasing the unit when the wall is in range.
            if (isAttackUnit)
            {
				if(opponentUnit == null || opponentUnit.IsDie())
				{
					isAttackUnit = false;
					ResearchTarget();
					return;
				}
				
                // The opponent is blocked by a wall: stop chasing and check on it every 0.1 s,
                // with the first real check 2 s later.
                if ((isWallOnWay) && (targetObj != null) && (targetObj.IsWall()))
                {
                    isAttackUnit = false;
                    wallPos = targetObj.GetCenterTilePos();
                    shouldObservedUnit = true;
                    startObserveTime = Time.time + 2f;
                    distanceToOpponenent = Utils.VectorDistance(thisTransform.position, opponentUnit.GetCurrentPos());
                    // Cancel first so a repeated SetTarget never stacks a second ObserveDefendUnit
                    // repeat.
                    CancelInvoke("ObserveDefendUnit");
                    InvokeRepeating("ObserveDefendUnit", 0f, 0.1f);
                }
            }
			
            isGetPos = false;
            isJumping = false;
            
            pathCount = movePath.Count;
            if(pathCount > 0)
            {
                // Only the final waypoint gets the snap and Z offset; the earlier waypoints stay
                // as they are.
                movePath[pathCount - 1] = CalculateOffsetZ(movePath[pathCount - 1] + snapOffset);
            }
            else
            {
                // The result is unused; the call runs only for its side effects on this unit.
                CalculateOffsetZ(thisTransform.position);
            }
            
            DisplayTargetCircle();
            if(pathCount == 0)
            {
                ReachDestination();
            }
            else
            {
                UpdateMoveDirection(movePath[0]);
                SetState(UnitBaseObject.State.RUN, spriteDirection);
            }
        }
		
		// No destination found, so we need to search again
        else
        {
            // No live target and no unit path, so search again after a delay instead of standing
            // still.
            StartCoroutine(DelaySearch());
        }
    }
	
    // This method is used to stand a distance away from the target
    private void StandDistanceToTarget() {
        // A unit searching while jumping keeps its full path.
        if (isJumpAtTimeSearching) {
            return;
        }
			
        // Removes standDistance-1 tail steps. For example, standDistance 3 drops the last 2 tiles.
        // It stops early if the path runs out.
        for (int ii = 1; ii < standDistance; ii++ ) {
            if (movePath.Count <= 0) {
                break;
            }
            movePath.RemoveAt(movePath.Count - 1);
        }
    }
	
    // Wall on the way / near opponent?
    private bool IsNearToTarget() {
        bool IsNear = false;
        
        // A short path, or no walls left, counts as near, so wall handling is skipped and the unit
        // goes for the opponent.
        if (movePath.Count <= standDistance || wallPath.Count <= 0) {
            IsNear = true;
        }
        else if (!IsJumpUnit()) {
            // Only the first standDistance-1 steps are checked. A wall there still counts as near
            // if the opponent is within standDistance*18 world units of it, e.g. 54 for a distance
            // of 3.
            for (int ii = 1; ii < standDistance; ii++) {
                if (movePath[ii] == wallPath[0]) {
                    if (Utils.VectorDistance(movePath[ii], opponentUnit.GetCurrentPos()) <= standDistance * 18f) {
                        IsNear = true;
                    }
                    break;
                }
            }
        }
        
        return IsNear;
    }
	
	// Using this function to make sure we can fire the target
    public override int GetStandDistance()
    {
        // This is a one-shot flag. When the target tile came from the unwalkable-tile search, the
        // offset is already built in, so 0 is returned once and the flag is cleared.
        if (isSearchNearByTile)
        {
            isSearchNearByTile = false;
            return 0;
        }
        // Ceil then minus one. For example, standDistance 2.5 gives 2 tiles of standoff.
        return (int)Mathf.Ceil(standDistance) - 1;
    }
	
	// Check if the unit have distance attack
    public override bool IsShootingUnit()
    {
        return (unitType != SoldierReference.SOLDIER_RIPPER) && (unitType != SoldierReference.SOLDIER_SARCOPHAGUS);
    }
	
	// If the building is a wall, stand 1 tile away to attack.
    // If the target is not a building, we need to search the near by tile to attack
    // Reason: For example, the blimp might fly to some unreachable tiles due to the production building is occupied, 
    // Blimp need to search near by tile to fire the building
    public override TileNode GetTargetTile(Floor floor, int offsetX, int offsetY)
    {
        if(isWallSearchOldTarget)
        {
            // Get the wall position
            tmpTile = floor.WorldToTile(pointPos.x, pointPos.z);
            // Reuse the stored wall position instead of the opponent's position.
            return new TileNode(tmpTile.xPos - offsetX, tmpTile.yPos - offsetY, 0, SearchNode.NO_NODE);
        }
        
        // Check target
        if(isAttackUnit)
        {
            if((opponentUnit == null) || (opponentUnit.IsDie()))
            {
                isAttackUnit = false;
                ResearchTarget();
                return null;
            }
        }

        // Dereferences opponentUnit whether or not isAttackUnit is set, so callers must have an
        // opponent here.
        pointPos = opponentPreviousPos = opponentUnit.GetCurrentPos();
        tmpTile = floor.WorldToTile(pointPos.x, pointPos.z);
        
		// Search near by tile (The unit could be on a unreachable tile, the search border is the distance that the unit can fire
        if(!pathFinder.IsTileWalkable(tmpTile))
        {
            // Tells GetStandDistance to return 0 once, since this tile already sits at firing
            // distance.
            isSearchNearByTile = true;
            
            // Get the current tile pos
            Tile myTile = floor.WorldToTile(thisTransform.position.x, thisTransform.position.z);

            // Calculate the distance between these two tiles
            int sDistance = (int)Mathf.Ceil(standDistance) - 1;

            Tile newTargetTile;
            // Same x axis
            if(myTile.xPos == tmpTile.xPos)
            {
                // The enemy tile is above the searching tile
                if(tmpTile.yPos > myTile.yPos)
                    newTargetTile = new Tile(myTile.xPos, tmpTile.yPos - sDistance);
                // The enemy tile is below the searching tile
                else
                    newTargetTile = new Tile(myTile.xPos, tmpTile.yPos + sDistance);
            }
            // Same y axis
            else if(myTile.yPos == tmpTile.yPos)
            {
                // The enemy is on the right side of the searching tile
                if(tmpTile.xPos > myTile.xPos)
                    newTargetTile = new Tile(tmpTile.xPos - sDistance, myTile.yPos);
                // The enemy is on the left side of the searching tile
                else
                    newTargetTile = new Tile(tmpTile.xPos + sDistance, myTile.yPos);
            }
            else
            {
                // On a diagonal, step back sDistance tiles on both axes toward this unit's side.
                if(tmpTile.xPos > myTile.xPos)
                {
                    if(tmpTile.yPos > myTile.yPos)
                        newTargetTile = new Tile(tmpTile.xPos - sDistance, tmpTile.yPos - sDistance);
                    else
                        newTargetTile = new Tile(tmpTile.xPos - sDistance, tmpTile.yPos + sDistance);
                }
                else
                {
                    if(tmpTile.yPos > myTile.yPos)
                        newTargetTile = new Tile(tmpTile.xPos + sDistance, tmpTile.yPos - sDistance);
                    else
                        newTargetTile = new Tile(tmpTile.xPos + sDistance, tmpTile.yPos + sDistance);
                }
            }

            // Tile coordinates are shifted by the floor offsets, the same way as in the walkable
            // case.
            return new TileNode(newTargetTile.xPos - offsetX, newTargetTile.yPos - offsetY, 0, SearchNode.NO_NODE);
        }
        // We found the destination to fire the enemy
        else
        {
            return new TileNode(tmpTile.xPos - offsetX, tmpTile.yPos - offsetY, 0, SearchNode.NO_NODE);
        }
    }
}

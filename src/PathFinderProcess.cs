/*
 * Runs one path search for one unit over a shared FloorMap. PrepareData must return true first; it
 * copies the target list and the unit's search settings into fields. FindPathToTarget then runs
 * Dijkstra from the unit's tile with Heap as the open list, collecting up to three tiles that
 * satisfy the target rules, and queues DispatchResult on UnityThreadHelper's dispatcher.
 * DispatchResult picks one collected tile by a weighted roll, rebuilds the route from parent links
 * into world positions and hands it to the unit. Every touched node index is recorded so
 * StopFindingProcess can re-initialise just those tiles and release the finder back to the
 * manager.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class PathFinderProcess {

    /// <summary>
    /// Most candidate targets collected per search; sizes foundNode and bounds the weighted pick.
    /// </summary>
    const int NUM_OBSERVE_NODE = 3;

    Floor floor;
    DijkstraFinder manager;
    FloorMap searchFloorMap;

    TileNode[] targets;
    /// <summary>
    /// nodeIndex of every node given a distance, so only those tiles are re-initialised afterwards.
    /// </summary>
    List<int> visitedNode = new List<int>();

    Heap openList;
    TileNode[] foundNode;

    float distanceThroughNeighbour;

    /// <summary>
    /// Fight screen offsets: map coordinates are floor tile coordinates minus these, and they are
    /// added back when converting to world positions.
    /// </summary>
    int START_TILE_X_INDEX;
    int START_TILE_Y_INDEX;

    TileNode currentNode;
    TileNode startTileNode;
    TileNode[] neighbours = new TileNode[8];
    TileNode neighbourNode;
    Tile startTile;
    Vector3 startPos;
    Vector3 endPos;
    Vector3 attackPos;
    private TileNode targetTileNode;
    private TileObject buildingScript;
    public bool isProcessing = false;

    bool isFlyUnit;
    bool isIdenticalSearch = false;
    int preferredTarget = -1;
    bool isWallJustDestroy = false;
    bool isWallBreaker;
    bool isFightScreen;
    bool isJumpUnit;
    bool isWallSearchOldTarget;
    int wallBreakderSearchRound;

    int standDistance;
    int numTargetNode;
    int numNodeFound;
    /// <summary>
    /// Roll from 0 to 100 inclusive, drawn once per PrepareData and compared against cumulative
    /// percentages.
    /// </summary>
    int nodeChance;

    bool isWallOnWay;
    bool isFirstAttackPos = false;
    float totalDistance;
    int targetPercentage;
    /// <summary>
    /// Shared loop counter; the methods that use it never call one another from inside those loops.
    /// </summary>
    int tmpVar;
    UnitBaseObject unitScript;

    bool isRemoveFirstPos;

    int finderIndex;
    bool isDispatching;
    bool shouldTolerate;

    float damagePerSecond = 1f;
    float minNodeDistance;
    float currrentNodeDistance;
    int minNodeIndex;

    bool isWallEffect = true;
    
    float moveInSecond = 1.5f;

    int numWallConnected = 1;

    int WALL_TYPE = (int)BUILDING_TYPE.WALL;
    bool isOn = true;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="finderManager"></param>
    /// <param name="aFloor"></param>
    /// <param name="numRows">## Assuming rows == number of tiles along x axis ##</param>
    /// <param name="numCols">## Assuming cols == number of tiles along z axis ##</param>
    /// <param name="fIndex"></param>
    public PathFinderProcess(DijkstraFinder finderManager, Floor aFloor, int numRows, int numCols, int fIndex) {
        manager = finderManager;
        finderIndex = fIndex;
        floor = aFloor;

        START_TILE_X_INDEX = floor.GetXFightScreenOffset();
        START_TILE_Y_INDEX = floor.GetYFightScreenOffset();
        foundNode = new TileNode[NUM_OBSERVE_NODE];
        // Heap capacity covers every tile, since each node is inserted at most once and later
        // improvements use a key update.
        openList = new Heap(numRows * numCols);
        isOn = true;
    }

    public void StopWork() {
        isOn = false;
    }

    /// <summary>
    /// Reset the visited nodes and end the finder task
    /// </summary>
    private void StopFindingProcess() {
        // Resetting only the recorded indices readies the shared map for the next search without
        // rebuilding all tiles.
        int count = visitedNode.Count;
        for (tmpVar = 0; tmpVar < count; tmpVar++) {
            searchFloorMap.ReInit(visitedNode[tmpVar]);
        }
        visitedNode.Clear();
        isProcessing = false;

        if (manager != null)
            manager.FinderEndTask(finderIndex);
    }

    private void PrepareFindingProcess() {
        numNodeFound = 0;
        Array.Clear(foundNode, 0, NUM_OBSERVE_NODE);
        openList.Clear();
        // The unit's world x and z give its floor tile; z is the second tile axis.
        startTile = floor.WorldToTile(startPos.x, startPos.z);
    }

    /// <summary>
    /// Prepare data before path finding
    /// </summary>
    /// <param name="map"></param>
    /// <param name="targetBuildings"></param>
    /// <returns></returns>
    public bool PrepareData(FloorMap map, List<TileNode> targetBuildings, UnitBaseObject aUnitScript, int preferredBuilding, int numWalls) {
        // Returns whether a search should run; a null unit or a missing tile for an identical
        // search answers false.
        if (aUnitScript == null) {
            return false;
        }

        isProcessing = true;
        unitScript = aUnitScript;
        isIdenticalSearch = unitScript.IsIdenticalSearch();

        if (isIdenticalSearch) {
            targetTileNode = unitScript.GetTargetTile(floor, START_TILE_X_INDEX, START_TILE_Y_INDEX);
            if (targetTileNode == null) {
                isProcessing = false;
                // No tile to search toward, so the unit is told at once that the search failed.
                unitScript.FinishSearch(false, preferredBuilding, Vector3.zero, Vector3.zero, false);
            }
        } else {
            preferredTarget = manager.SetPreferredTarget(preferredBuilding);
            if (preferredTarget == WALL_TYPE && unitScript.IsFirstSearch()) {
                numWallConnected = numWalls;
            } else {
                numWallConnected = 1;
                // A wall was requested but the manager answered -1, so the unit is told the map
                // has no walls.
                if (preferredBuilding == WALL_TYPE && preferredTarget == -1) {
                    unitScript.SetNoWallInMap();
                }
            }
        }

        if (isProcessing) {
            isFirstAttackPos = false;
            isDispatching = false;
            searchFloorMap = map;
           
            // Copied into a fresh array, so later changes to the caller's list do not affect this
            // search.
            targets = new TileNode[targetBuildings.Count];
            numTargetNode = targetBuildings.Count;
            targetBuildings.CopyTo(targets);
            nodeChance = UnityEngine.Random.Range(0, 101);

            // Unit-specific movement and wall settings, including the start position, arrive
            // through out parameters.
            unitScript.SetSearchProperties(out isFlyUnit, out isWallEffect, out isWallJustDestroy, out damagePerSecond, out standDistance, out startPos, out moveInSecond);

            isFightScreen = manager.IsFightScreen();
            
            isJumpUnit = unitScript.IsJumpUnit();

            if (isFightScreen) {
                isWallBreaker = unitScript.IsWallBreaker();
                
                wallBreakderSearchRound = unitScript.GetSearchRound();

                isWallSearchOldTarget = unitScript.IsWallSearchOldTarget();
            } else {
                // Wall breaking only applies on the fight screen; the round and old-target fields
                // keep earlier values otherwise.
                isWallBreaker = false;
            }
        }

        return isProcessing;
    }

    public void FindPathToTarget() {
        PrepareFindingProcess();
        // The search runs on the calling thread; the start tile is shifted into map coordinates.
        ComputePaths(startTile.xPos - START_TILE_X_INDEX, startTile.yPos - START_TILE_Y_INDEX);

        UnityThreadHelper.Dispatcher.Dispatch(() => {
            DispatchResult();
            return;
        });
    }

    public void DispatchResult(bool isForce = false) {
        // The isDispatching guard makes the result apply once, and StopWork suppresses it
        // entirely.
        if (!isDispatching && isOn)
        {
            isDispatching = true;

            if (unitScript != null && unitScript.gameObject.activeSelf) {
                if (numNodeFound > 0 && !isForce) {
                    // A candidate on the start tile gives a one-entry path, so the parent walk is
                    // skipped.
                    if (startTileNode.IsEqual(foundNode[0])) {
                        unitScript.SetTarget(FindPath(unitScript, foundNode[0], unitScript.movePath, unitScript.wallPath, true));
                    } else {
                        totalDistance = 0;
                        for (tmpVar = 0; tmpVar < numNodeFound; tmpVar++) {
                            totalDistance += foundNode[tmpVar].PathDistance;
                        }

                        CalculateTargetNode(totalDistance, foundNode, unitScript);
                    }
                } else {
                    unitScript.SetTarget(null);
                    unitScript.FinishSearch(false, preferredTarget, Vector3.zero, Vector3.zero, false);
                }
            }
            // Cleanup runs even when the unit is gone or inactive, so the finder is always
            // released once dispatching starts.
            StopFindingProcess();
        }
    }

    /// <summary>
    /// Found nodes are stored in pop order, so index 0 has the smallest PathDistance. Walking from
    /// the last to the first, each non-null slot adds (total - distance) * 50 / total, and slot 0
    /// forces 100. For distances 10, 20, 30 (total 60), the thresholds are 25, then 58, then 100,
    /// so a roll of 20 picks the third node, 40 the second, 70 the first.
    /// </summary>
    public void CalculateTargetNode(float totalDistance, TileNode[] possibleNode, UnitBaseObject unitScript) {
        targetPercentage = 0;
        for (tmpVar = NUM_OBSERVE_NODE - 1; tmpVar >= 0; tmpVar--) {
            if (possibleNode[tmpVar] == null)
                continue;

            //calculate the percentage with 3 observed targets, the nearer node the higher percentage
            if (tmpVar > 0)
                targetPercentage += (int)(((totalDistance - possibleNode[tmpVar].PathDistance) * 50) / totalDistance);
            else
                targetPercentage = 100;

            if (nodeChance <= targetPercentage) {
                // If the unit rejects the chosen distance, the search ends without a path.
                if (!unitScript.IsTargetValid(possibleNode[tmpVar].PathDistance)) {
                    unitScript.EndSearching();
                    break;
                }

                unitScript.SetTarget(FindPath(unitScript, possibleNode[tmpVar], unitScript.movePath, unitScript.wallPath));
                break;
            }
        }
    }

    /// <summary>
    /// Straight-line distance in tiles.
    /// </summary>
    public float TilesDistance(float xDiffer, float yDiffer) {
        return Mathf.Sqrt((xDiffer * xDiffer) + (yDiffer * yDiffer));
    }

    public TileObject FindPath(UnitBaseObject unitScript, TileNode targetNode, List<Vector3> movePath, List<Vector3> jumpPath, bool isSameNode = false)
    {
        // A path cost more than 0.6 above the straight-line tile distance is reported as blocked
        // by walls; target (3,4) from (0,0) is 5 tiles, so a cost of 6 sets the flag.
        isWallOnWay = targetNode.PathDistance > TilesDistance(startTileNode.xPos - targetNode.xPos, startTileNode.yPos - targetNode.yPos) + 0.6f;

        movePath.Clear();
        jumpPath.Clear();

        if (isIdenticalSearch) {
            // Building lookups subtract DROP_EXTEND_AREA from map coordinates; non-identical
            // searches use the target chosen in IsTargetNode via targetIndex.
            buildingScript = TileMap.GetBuilding(targetNode.xPos - Floor.DROP_EXTEND_AREA, targetNode.yPos - Floor.DROP_EXTEND_AREA);
        } else {
            buildingScript = TileMap.GetBuilding(targets[targetNode.targetIndex].xPos - Floor.DROP_EXTEND_AREA, targets[targetNode.targetIndex].yPos - Floor.DROP_EXTEND_AREA);
        }

        endPos = floor.TileToWorld(targetNode.xPos + START_TILE_X_INDEX, targetNode.yPos + START_TILE_Y_INDEX, 0);
        isRemoveFirstPos = false;

        // Walks parent links from the target back to the start node, whose parent is null, so
        // entries run target-first until reversed.
        while (targetNode != null) {
            if (isFightScreen) {
                movePath.Add(floor.TileToWorld(targetNode.xPos + START_TILE_X_INDEX, targetNode.yPos + START_TILE_Y_INDEX, 0));
            } else
            {
                // Outside the fight screen each point is shifted by the building offset at that
                // tile.
                movePath.Add(floor.TileToWorld(targetNode.xPos + START_TILE_X_INDEX, targetNode.yPos + START_TILE_Y_INDEX, 0) + TileMap.GetBuildingOffset(targetNode.xPos - Floor.DROP_EXTEND_AREA, targetNode.yPos - Floor.DROP_EXTEND_AREA));
            }
            
            if (targetNode.IsWall()) {
                // When the start tile itself is a wall, its entry is kept instead of being
                // replaced by the start position.
                if (targetNode.parent == null && startTileNode.IsEqual(targetNode)) {
                    isRemoveFirstPos = true;
                }
                jumpPath.Add(floor.TileToWorld(targetNode.xPos + START_TILE_X_INDEX, targetNode.yPos + START_TILE_Y_INDEX, 0));
            }

            if (isSameNode)
                break;

            targetNode = targetNode.parent;
        }
        
        attackPos = movePath[0];
        unitScript.SetAttackPos(attackPos);

        // The path begins at the unit's exact position rather than its tile's world position.
        if (!isRemoveFirstPos)
            movePath[movePath.Count - 1] = startPos;

        unitScript.FinishSearch(isWallOnWay, preferredTarget, endPos, attackPos, true);
        // Reversing both lists gives start-to-target order for the unit.
        movePath.Reverse();
        jumpPath.Reverse();

        // Identical searches are never remembered; others only when the unit asks.
        if (!isIdenticalSearch && unitScript.ShouldRememberPath()) {
            manager.RememberPath(unitScript.unitType, startPos, endPos, attackPos, movePath, jumpPath, isWallOnWay, isWallEffect, preferredTarget, buildingScript);
        }

        return buildingScript;
    }

    public void ComputePaths(int startX, int startY) {
        // startTileNode is kept for the dispatch step and FindPath; a start outside the map yields
        // no candidates.
        currentNode = startTileNode = searchFloorMap.GetNode(startX, startY);

        if (currentNode == null)
            return;

        openList.Insert(currentNode);
        currentNode.visited = true;

        visitedNode.Add(currentNode.nodeIndex);

        while (!openList.IsEmpty()) {
            currentNode = openList.Pop();
            currentNode.closed = true;

            if (IsTargetNode(currentNode)) {
                // Checked only when the popped node is newly counted: an identical search stops at
                // its first hit, others at three hits, at every target found, or at the first hit
                // when walls are preferred.
                if ((isIdenticalSearch && numNodeFound > 0) || (numNodeFound == NUM_OBSERVE_NODE || numNodeFound == numTargetNode || (preferredTarget == WALL_TYPE && numNodeFound > 0)))
                    return;
            }

            NodeNeighbours(currentNode, neighbours);
            for (tmpVar = 0; tmpVar < 8; tmpVar++) {
                neighbourNode = neighbours[tmpVar];

                // Closed nodes already have their final distance and are skipped.
                if (neighbourNode != null && !neighbourNode.closed) {
                    distanceThroughNeighbour = currentNode.PathDistance + neighbourNode.DistanceTo(currentNode, damagePerSecond, isWallJustDestroy, isWallBreaker, isJumpUnit, isFightScreen, moveInSecond);

                    if (!neighbourNode.visited || distanceThroughNeighbour < neighbourNode.PathDistance) {
                        neighbourNode.parent = currentNode;
                        // Whether the predecessor is a wall; wall breakers on round 0 accept only
                        // such nodes as targets.
                        neighbourNode.isWallConnected = currentNode.IsWall();

                        // Queued nodes get their key lowered in place; new ones are recorded for
                        // reset, given a distance and inserted.
                        if (neighbourNode.visited) {
                            openList.HeapIncreaseDecreaseKey(neighbourNode, distanceThroughNeighbour);
                        } else {
                            visitedNode.Add(neighbourNode.nodeIndex);
                            neighbourNode.visited = true;
                            neighbourNode.SetPathDistance(distanceThroughNeighbour);

                            openList.Insert(neighbourNode);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Even slots hold orthogonal neighbours (0: +y, 2: +x, 4: -y, 6: -x), odd slots diagonals.
    /// Since &amp;&amp; binds tighter than ||, each test reads (isFlyUnit &amp;&amp; IsValid) ||
    /// IsWalkable: flying units take any tile on the map, others need IsWalkable, which also checks
    /// the blocks recorded between the two tiles.
    /// </summary>
    private void NodeNeighbours(TileNode currentNode, TileNode[] neighbours) {
        if (isFlyUnit && (searchFloorMap.IsValid(currentNode.xPos + 1, currentNode.yPos + 1)) || searchFloorMap.IsWalkable(currentNode.xPos + 1, currentNode.yPos + 1, currentNode.xPos, currentNode.yPos)) {
            neighbours[1] = searchFloorMap.GetNode(currentNode.xPos + 1, currentNode.yPos + 1);
        } else
        {
            neighbours[1] = null;
        }

        if (isFlyUnit && (searchFloorMap.IsValid(currentNode.xPos + 1, currentNode.yPos - 1)) || searchFloorMap.IsWalkable(currentNode.xPos + 1, currentNode.yPos - 1, currentNode.xPos, currentNode.yPos)) {
            neighbours[3] = searchFloorMap.GetNode(currentNode.xPos + 1, currentNode.yPos - 1);
        } else
        {
            neighbours[3] = null;
        }

        if (isFlyUnit && (searchFloorMap.IsValid(currentNode.xPos - 1, currentNode.yPos - 1)) || searchFloorMap.IsWalkable(currentNode.xPos - 1, currentNode.yPos - 1, currentNode.xPos, currentNode.yPos)) {
            neighbours[5] = searchFloorMap.GetNode(currentNode.xPos - 1, currentNode.yPos - 1);
        } else
        {
            neighbours[5] = null;
        }

        if (isFlyUnit && (searchFloorMap.IsValid(currentNode.xPos - 1, currentNode.yPos + 1)) || searchFloorMap.IsWalkable(currentNode.xPos - 1, currentNode.yPos + 1, currentNode.xPos, currentNode.yPos)) {
            neighbours[7] = searchFloorMap.GetNode(currentNode.xPos - 1, currentNode.yPos + 1);
        } else
        {
            neighbours[7] = null;
        }

        if (isFlyUnit && (searchFloorMap.IsValid(currentNode.xPos, currentNode.yPos + 1)) || searchFloorMap.IsWalkable(currentNode.xPos, currentNode.yPos + 1, currentNode.xPos, currentNode.yPos)) {
            neighbours[0] = searchFloorMap.GetNode(currentNode.xPos, currentNode.yPos + 1);
        } else {
            neighbours[0] = null;
        }

        if (isFlyUnit && (searchFloorMap.IsValid(currentNode.xPos + 1, currentNode.yPos)) || searchFloorMap.IsWalkable(currentNode.xPos + 1, currentNode.yPos, currentNode.xPos, currentNode.yPos)) {
            neighbours[2] = searchFloorMap.GetNode(currentNode.xPos + 1, currentNode.yPos);
        } else
        {
            neighbours[2] = null;
        }

        if (isFlyUnit && (searchFloorMap.IsValid(currentNode.xPos, currentNode.yPos - 1)) || searchFloorMap.IsWalkable(currentNode.xPos, currentNode.yPos - 1, currentNode.xPos, currentNode.yPos)) {
            neighbours[4] = searchFloorMap.GetNode(currentNode.xPos, currentNode.yPos - 1);
        } else
        {
            neighbours[4] = null;
        }

        if (isFlyUnit && (searchFloorMap.IsValid(currentNode.xPos - 1, currentNode.yPos)) || searchFloorMap.IsWalkable(currentNode.xPos - 1, currentNode.yPos, currentNode.xPos, currentNode.yPos)) {
            neighbours[6] = searchFloorMap.GetNode(currentNode.xPos - 1, currentNode.yPos);
        } else
        {
            neighbours[6] = null;
        }
    }

    private bool IsTargetNode(TileNode node) {
        // The targeted flag lets a tile be counted only once per search.
        if (!node.targeted)
        {
            if (isIdenticalSearch)
            {
                // Matches the target tile itself, or any tile within standDistance unless the unit
                // keeps searching its old wall target.
                if ((node.xPos == targetTileNode.xPos && node.yPos == targetTileNode.yPos) || (!isWallSearchOldTarget && IsCorrectNodePos(node.xPos - targetTileNode.xPos, node.yPos - targetTileNode.yPos, false))) {
                    node.targeted = true;
                    foundNode[numNodeFound] = node;
                    numNodeFound++;
                    return true;
                }
            } else
            {
                minNodeDistance = 0;
                minNodeIndex = -1;
                // Among targets whose type and range fit, the nearest one by straight-line
                // distance is recorded for this node.
                for (tmpVar = 0; tmpVar < numTargetNode; tmpVar++)
                {
                    if (IsCorrectNodePriority(targets[tmpVar].buildingType) && IsCorrectNodePos(node.xPos - targets[tmpVar].xPos, node.yPos - targets[tmpVar].yPos, node.IsWall()))
                    {
                        if (isWallEffect || !node.IsWall())
                        {
                            // Wall breakers on round 0 accept only nodes reached from a wall;
                            // later rounds accept any.
                            if (!isWallBreaker || (isWallBreaker && ((wallBreakderSearchRound == 0 && node.isWallConnected) || (wallBreakderSearchRound > 0)))) {
                                   
                                currrentNodeDistance = GetNodeDistance(node.xPos - targets[tmpVar].xPos, node.yPos - targets[tmpVar].yPos);
                                if ((minNodeDistance == 0) || (minNodeDistance > currrentNodeDistance)) {
                                    minNodeDistance = currrentNodeDistance;
                                    minNodeIndex = tmpVar;
                                }
                           }
                        }
                    }
                }

                if (minNodeIndex >= 0)
                {
                    node.targeted = true;
                    node.targetIndex = minNodeIndex;

                    foundNode[numNodeFound] = node;
                    numNodeFound++;
                    return true;
                }
            }
        }

        return false;
    }

    private bool IsCorrectNodePriority(int buildingType) {
        //designer can change preferred target as default target rule (such as : navigate to Wall as default)
        return ((preferredTarget == -1 && buildingType != WALL_TYPE) || buildingType == preferredTarget);
    }

    /// <summary>
    /// Stand distances of 2 or more never end on a wall tile; with standDistance 1, offset (1,0)
    /// fits but (1,1), length 1.414, does not.
    /// </summary>
    public bool IsCorrectNodePos(int xDistance, int yDistance, bool isNodeWall) {
        if (standDistance >= 2 && isNodeWall) {
            return false;
        }

        return new Vector2(xDistance, yDistance).magnitude <= standDistance;
    }

    public float GetNodeDistance(int xDistance, int yDistance) {
        return Mathf.Sqrt(Mathf.Pow(xDistance, 2) + Mathf.Pow(yDistance, 2));
    }

    /// <summary>
    /// Converts map coordinates back to floor tile coordinates.
    /// </summary>
    private int OutMapXPos(int startX) {
        return startX + START_TILE_X_INDEX;
    }

    private int OutMapYPos(int startY) {
        return startY + START_TILE_Y_INDEX;
    }
}

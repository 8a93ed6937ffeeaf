using UnityEngine;
using System.Collections.Generic;

// SoldierWitch class, for unit Witch, she will spawn 3 skeleton before attack the wall/building
public class SoldierWitch : SoldierShooting
{
    // data
    private UnitManager uManager;
    /// <summary>
    /// Defaults; Substart overwrites these and the cooldown from unit data.
    /// </summary>
    private int MAX_SPAWN_SKELETON = 3;
    private int MAX_ALL_SKELETON = 6;
    private float coolDowntime = 6.0f;
    
    // Unit status
    private int numSkeleton = 0;
    private int uType = SoldierReference.SOLDIER_SKELETON;
    private float lastSpawntime = 0.0f;
    private DortefenCharacter.Substate oldSpriteDirection;
    
    List<int> spawnPoint = new List<int>();
    List<SoldierBaseObject> listSoldiers = new List<SoldierBaseObject>();
    private Vector3 spawnPos;
    private int[] walkTiles = new int[8];
    private Tile[] tiles = new Tile[8];
    
    // Initialize
    public override void Substart ()
    {
        // Must run before base.Substart so the spawn limits are in place when the unit starts.
        SoldierReference.SetUnitProperties(unitType, unitLevel, out coolDowntime, out MAX_SPAWN_SKELETON, out MAX_ALL_SKELETON);

        base.Substart();
        
        // View characterControl as ScorpionHandler
        (characterControl as ScorpionHandler).SetParentObj(this);
        
        // Spawn a skeleton at a period
        lastSpawntime = Time.time + 1.0f;
        // Polls every 0.1 s; the real spacing between spawns comes from lastSpawntime and the
        // cooldown.
        InvokeRepeating("SpwanEvent", 1.0f, 0.1f);
    }
    
    // Spawn skeleton
    private void SpwanEvent()
    {
        if(Time.time > lastSpawntime)
        {
            // Not producible during searching path/jumping to another position
            // Because the skeletons will cluster in one place
            if(isSearching || isJumping)
            {
                // Retry in 1 s so skeletons don't cluster while the witch travels.
                lastSpawntime = Time.time + 1.0f;
                return;
            }
            
            // Update current numSkeleton
            for(int ii = 0; ii < listSoldiers.Count; ii++)
            {
                if((listSoldiers[ii] == null) || (listSoldiers[ii].IsDie()))
                {
                    // Step back after removal so the next element is not skipped.
                    listSoldiers.RemoveAt(ii);
                    ii--;
                }
            }
            
            // Update the skeleton
            numSkeleton = listSoldiers.Count;
            
            // Check uses ==, so the limit must never be overshot. Capping numCanSpawn in
            // SpawnSkeleton keeps it from going past.
            if(numSkeleton == MAX_ALL_SKELETON)
            {
                return;
            }
            
            // The cooldown starts only when a spawn really happens; at the cap this is skipped, so
            // the check repeats each poll.
            lastSpawntime = Time.time + coolDowntime;
            
            // If witch is attacking or walking, save the current state for later loading back
            if(state != UnitBaseObject.State.IDLE)
            {
                // An IDLE state is not saved, so oldState keeps the last active state.
                oldState = state;
            }
            SetState(State.IDLE, DortefenCharacter.Substate.CENTER);
            
            // Avoid set target while idle state
            isSpawnUnit = true;
            
            // The body remains
            characterControl.UpdateSubstate(spriteDirection, isFaceLeft, true);
            spawnPos = characterControl.GetSpawnPos();
            
            SetSpawnTile();
            SpawnSkeleton();
            
            // Back to the original position after creation animation time
            Invoke("BackAfterSpawn", 0.5f);
        }
    }
    
    // This method is used to go back from the spawn period
    private void BackAfterSpawn()
    {
        // Clearing this lets SetTarget and CheckToResearch act again.
        isSpawnUnit = false;
        
        // Attack on the fly
        if ((isAttackUnit) && (opponentUnit != null) && (!opponentUnit.IsDie()))
        {
            tmpVector3 = opponentUnit.GetCurrentPos();
            
            // We don't need to search again, else we just attack the target when it is in the radius
            if (Utils.VectorDistance(thisTransform.position, tmpVector3) <= attackDistance)
            {
                ReachDestination();
                return;
            }
            // The target actually move away, research again
            else
            {
                // The opponent left attack range during the spawn pause; drop it and search fresh.
                isAttackUnit = false;
                opponentUnit = null;
                targetObj = null;
                ResearchTarget();
                return;
            }
        }
        
        // Recover from the victory dance / idle / move
        if((oldState == UnitBaseObject.State.IDLE) || ((isAttackUnit) && ((opponentUnit == null) || (opponentUnit.IsDie()))))
        {
            isAttackUnit = false;
            opponentUnit = null;
            targetObj = null;
            ResearchTarget();
        }
        // idle state in between of attacks
        else if((!isAttackUnit) && ((targetObj == null) || (!targetObj.IsExist())))
        {
            isAttackUnit = false;
            opponentUnit = null;
            targetObj = null;
            ResearchTarget();
        }
        // Idle state in between of searching
        else if((oldState == UnitBaseObject.State.ATTACK) && ((opponentUnit == null) || (opponentUnit.IsDie())) && ((targetObj == null) || (!targetObj.IsExist())))
        {
            isAttackUnit = false;
            opponentUnit = null;
            targetObj = null;
            ResearchTarget();
        }
        else
        {
            SetState(oldState, DortefenCharacter.Substate.CENTER);
            characterControl.UpdateSubstate(spriteDirection, isFaceLeft, true);
        }
    }
    
    // This method is used to get all valid tiles and record
    private void SetSpawnTile()
    {
        Tile currentTile = pathFinder.GetTileFromPos(thisTransform.position - snapOffset);
        
        spawnPoint.Clear();
        SetTile(2, currentTile.xPos + 1, currentTile.yPos + 1);
        SetTile(4, currentTile.xPos + 1, currentTile.yPos - 1);
        SetTile(6, currentTile.xPos - 1, currentTile.yPos - 1);
        SetTile(8, currentTile.xPos - 1, currentTile.yPos + 1);
        SetTile(1, currentTile.xPos, currentTile.yPos + 1);
        SetTile(3, currentTile.xPos + 1, currentTile.yPos);
        SetTile(5, currentTile.xPos, currentTile.yPos - 1);
        SetTile(7, currentTile.xPos - 1, currentTile.yPos);
    }
    
    // This method is used to initialize the current tile
    private void SetTile(int index, int tileX, int tileY)
    {
        if(pathFinder.IsTileWalkable(new Tile(tileX, tileY)))
        {
            walkTiles[index - 1] = 1;
            spawnPoint.Add(index - 1);
        }
        else
        {
            walkTiles[index - 1] = 0;
        }
        tiles[index - 1] = new Tile(tileX, tileY);
    }
    
    // Spawn skelton
    private void SpawnSkeleton()
    {
        Vector3 targetPos = Vector3.zero;
        int numUnit = 0;
        int randomTile = 0;
        int numAvailable = spawnPoint.Count;
        
        // Limited by both the per-wave cap and the total cap. For example, 6 total with 4 alive
        // allows min(2, 3) = 2.
        int numCanSpawn = Mathf.Min(MAX_ALL_SKELETON - numSkeleton, MAX_SPAWN_SKELETON);
        
        // Surrounding tiles are non walkable, just spawn in the center and look a cute creepy movie 8-)
        if(numAvailable == 0)
        {
            for(int ii = 0; ii < numCanSpawn; ii++)
            {
                // With no free tile, all skeletons get the witch's own position as their target.
                listSoldiers.Add(uManager.AddSkeleton(uType, 1, spawnPos, thisTransform.position, GetUnitEventId()));
            }
        }
        else
        {
            while(numUnit < numCanSpawn)
            {
                // Tiles are picked with replacement, so several skeletons can land on one tile.
                randomTile = Random.Range(0, numAvailable); 
                numUnit++;
                numSkeleton++;

                targetPos = pathFinder.GetPosFromTile(tiles[spawnPoint[randomTile]]);

                listSoldiers.Add(uManager.AddSkeleton(uType, 1, spawnPos, targetPos, GetUnitEventId()));
            }
        }
    }
    
    // Set unit manager for spawn skeleton
    public void SetSoldierManager(UnitManager soldierManager)
    {
        uManager = soldierManager;
    }    
    
    // Search the enemy again at the last pos (because delay)
    public override void LaterResearchForWitch()
    {
        CheckToResearch();
    }


    private void CheckToResearch()
    {
        // Update last position
        if(!isSpawnUnit)
        {
            lastMovePos = GetCurrentPos()  - snapOffset;
            ResearchTarget();
        }
        else
        {
            // Wait until the spawn pause ends, polling every 0.2 s, since the research would be
            // blocked anyway.
            Invoke("CheckToResearch", 0.2f);
        }
    }
}

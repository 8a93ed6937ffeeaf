/*
 * Spawns a set number of small units around a summoner. SetManager must run before StartSkill,
 * since it supplies the path finder and the manager that creates units. StartSkill records once
 * which of the eight neighbouring tiles are walkable, then schedules one delayed SpawnUnit per
 * unit. Each SpawnUnit reads that shared snapshot, so units land around the tile the summoner
 * stood on when the skill started. Defaults are two units of the troll type at level 1 until
 * SetSmallUnitProperties overrides them.
 */
using UnityEngine;

public class SoldierSummonUnit : MonoBehaviour {
    private SoldierManager soldierManager;
    private int numSummonUnit = 2;
    private int unitType = SoldierReference.SOLDIER_TROLL;
    private int unitLevel = 1;
    
    private SoldierBaseObject parentScript;
    private Transform thisTransform;
    private DijkstraFinder pathFinder;
    private DortefenCharacter characterControl;
    /// <summary>
    /// Slot i holds 1 if tiles[i] was walkable when the skill started, else 0.
    /// </summary>
    private int[] walkTiles = new int[8];
    private Tile[] tiles = new Tile[8];
    
    public void SetManager(SoldierManager sManager, SoldierBaseObject mScript, DortefenCharacter dortefenCharacter) {
        soldierManager = sManager;
        parentScript = mScript;
        thisTransform = transform;
        characterControl = dortefenCharacter;
        pathFinder = Director.Instance.CurrentScreen.GetFinder();
    }
    
    public void SetSmallUnitProperties(int uType, int uLevel, int nUnit) {
        unitType = uType;
        unitLevel = uLevel;
        numSummonUnit = nUnit;
    }
    
    // Summon unit tround the main unit (+1+1, +1+0, +0+1)
    // Spawn smaller unis like troll, moles or any unit
    public void StartSkill() {
        // The walkability snapshot is taken once here, not on each spawn.
        SetSpawnTile();
        for(int ii = 0; ii < numSummonUnit; ii++) {
            // Spawns are staggered 0.1 s apart; three units arrive at 0.1, 0.2 and 0.3 s.
            Invoke("SpawnUnit", 0.1f * (ii + 1));
        }
    }
    
    private void SetSpawnTile() {
        Tile currentTile = pathFinder.GetTileFromPos(thisTransform.position);
        
        // Indices 1 to 8 go round the compass: odd ones are the four straight neighbours and even
        // ones the diagonals, each stored at index minus one.
        SetTile(2, currentTile.xPos + 1, currentTile.yPos + 1);
        SetTile(4, currentTile.xPos + 1, currentTile.yPos - 1);
        SetTile(6, currentTile.xPos - 1, currentTile.yPos - 1);
        SetTile(8, currentTile.xPos - 1, currentTile.yPos + 1);
        SetTile(1, currentTile.xPos, currentTile.yPos + 1);
        SetTile(3, currentTile.xPos + 1, currentTile.yPos);
        SetTile(5, currentTile.xPos, currentTile.yPos - 1);
        SetTile(7, currentTile.xPos - 1, currentTile.yPos);
    }
    
    private void SetTile(int index, int tileX, int tileY) {
        if(pathFinder.IsTileWalkable(new Tile(tileX, tileY))) {
            walkTiles[index - 1] = 1;
        }
        else {
            walkTiles[index - 1] = 0;
        }
        tiles[index - 1] = new Tile(tileX, tileY);
    }
    
    private void SpawnUnit() {
        Vector3 worldPos = Vector3.zero;
        bool found = false;
        int numRetries = 0;
        int searchIndex = 0;
        while (!found && numRetries < 16) {
            numRetries++;
            // Random.Range with int arguments excludes the maximum, so this picks a slot from 0 to
            // 7, and unwalkable slots are simply retried.
            searchIndex = Random.Range(0, 8);
            if (walkTiles[searchIndex] > 0) {
                found = true;
                // The x jitter runs from -6 to 5, spreading units that share a tile.
                worldPos = pathFinder.GetPosFromTile(tiles[searchIndex]) + new Vector3(Random.Range(-6, 6), 0, 0);
                break;
            }
        }
        // The counter reaches 16 only on the last attempt; the summoner's own position, with the
        // same jitter, is then used.
        if (numRetries == 16) {
            worldPos = thisTransform.position + new Vector3(Random.Range(-6, 6), 0, 0);
        }
        soldierManager.AddSoldier(worldPos, unitType, unitLevel);
    }
}

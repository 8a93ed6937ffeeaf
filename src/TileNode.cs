/**
 A Node in heuristic path finding context
**/

using UnityEngine;

/// <summary>
/// Grid cell used by a path search: coordinates, per-search state that ReInit resets, and an edge
/// weight that makes a cell count as a wall.
/// </summary>
public class TileNode {
	public int xPos, yPos;
	public bool visited;
	public bool closed;
	public bool blocked;
	public bool targeted;
	public bool isWallConnected;
	public TileNode parent;
	public TileNode blockedTile;
	
	/// <summary>
	/// weight is the current cost value; originalWeight keeps the value set when SetEdge is called
	/// with isUpdate false, or the one passed to the weighted constructor.
	/// </summary>
	private float pathDistance;
	private float weight;
	
	public float originalWeight;
	
	public int buildingIndex;
	public int buildingType;
	public int targetIndex;
	
	public int nodeIndex;
	
	public TileNode(int x, int y, int index = 0) {
		this.xPos = x;
		this.yPos = y;
		this.nodeIndex = index;
	}
	
	public TileNode(int x, int y, int bType, int bIndex) { 
		this.xPos = x;
		this.yPos = y;
		
		this.buildingIndex = bIndex;
		this.buildingType = bType;
	}
	
	public TileNode(int x, int y, int nodeIndex, float weightValue, bool blocked, TileNode blockedTile) { 
		this.xPos = x;
		this.yPos = y;
		
		this.nodeIndex = nodeIndex;
		this.blocked = blocked;
		this.blockedTile = blockedTile;
		weight = weightValue;
		originalWeight = weightValue;
	}
	
	public TileNode(int x, int y, int buildingType, bool isNew)
	{
		this.xPos = x;
		this.yPos = y;
		
		this.buildingType = buildingType;
	}

	/// <summary>
	/// The copy takes the current weight as its originalWeight and has default search state,
	/// building fields and targetIndex.
	/// </summary>
	public TileNode Clone() {
		return new TileNode(xPos, yPos, nodeIndex, weight, blocked, blockedTile);
	}
	
	public TileNode CloneTargetNode()
	{
		return new TileNode(xPos, yPos, buildingType, false);
	}
	
	public void ReInit() {
		visited = false;
		closed = false;
		targeted = false;
		isWallConnected = false;
		pathDistance = 0;
        parent = null;
    }

	public bool IsEqual(TileNode another) {
		return this.xPos == another.xPos && this.yPos == another.yPos;
	}
	
	public float DistanceTo(TileNode another, float hitDamange, bool isWallJustDestroy, bool isWallBreaker, bool isJumpUnit, bool isFightScreen, float moveInSecond) {		
		// Wall breakers pay a flat 4, or 4.1 diagonally; a step is diagonal when both coordinates
		// differ from the other node's.
		if(IsWall()) {
			if(isWallBreaker) {
				if(this.xPos - another.xPos != 0 && this.yPos - another.yPos != 0) {
					return 4.1f;
				}
					
				return 4f;		
			}
			
			bool isJumpEffect = false;
			if(isFightScreen && !isJumpUnit)
			{
				// isJumpEffect is true on the fight screen for a non-jump unit when the tile is
				// not reported as a jump-effect tile.
				isJumpEffect = !TileMap.IsJumpEffectTile(this.xPos, this.yPos);
			}
			
			if(isJumpEffect)
			{
				if(this.xPos - another.xPos != 0 && this.yPos - another.yPos != 0) {
					
					// Cost scales with weight * moveInSecond / hitDamange, at least 3: weight 6,
					// moveInSecond 2, hitDamange 3 gives 4, so 5 straight and 5.1 diagonal;
					// originalWeight is used instead when isWallJustDestroy is set.
					return 1.1f + (isWallJustDestroy ? Mathf.Max(3,originalWeight*moveInSecond/hitDamange) : Mathf.Max(3,weight * moveInSecond/hitDamange));
				}
				else
				{
					
					return 1f + (isWallJustDestroy ? Mathf.Max(3,originalWeight*moveInSecond/hitDamange) : Mathf.Max(3,weight * moveInSecond/hitDamange));
				}
			}
			else
			{
				if(this.xPos - another.xPos != 0 && this.yPos - another.yPos != 0) {
					return 2.2f;
				}
				else
				{
					return 1.5f;
				}
			}
		}
		
		if(this.xPos - another.xPos != 0 && this.yPos - another.yPos != 0) {
			return 1.1f;
		}
			
		return 1f;
	}
	
	public float PathDistance {
		get {
			return this.pathDistance;
		}
	}
	
	public void SetPathDistance(float dist) {
		this.pathDistance = dist;
	}
	
	public float EdgeWeight {
		get {
			return this.weight;
		}
	}
	
	/// <summary>
	/// Both branches store 0.6 times the value; only a non-update also resets originalWeight, e.g.
	/// SetEdge(10, false) then SetEdge(5, true) leaves weight 3 and originalWeight 6.
	/// </summary>
	public void SetEdge(float weightValue, bool isUpdate) {
		if(isUpdate)
		{
			this.weight = weightValue * 0.6f;
		}
		else
		{
			this.weight = weightValue * 0.6f;
			this.originalWeight = weight;
		}
	}

	public override string ToString() {
		return "(" + xPos + "," + yPos + ")";
	}

	public bool IsWall() {
		// Nodes built without a weight have weight 0 and count as walls only when buildingType is
		// 1.
		return weight > 0 || buildingType == 1;
	}

	public bool IsDestroy(int bIndex)
	{
		return (buildingIndex == bIndex);
	}
	
	public bool IsBlock(int x, int y)
	{
		return (blockedTile != null && blockedTile.xPos == x && blockedTile.yPos == y);
	}
}

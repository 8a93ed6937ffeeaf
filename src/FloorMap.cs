using UnityEngine;

/// <summary>
/// TileMap data for pathfinding
/// </summary>
public class FloorMap {

    /// <summary>
	/// The number of rows. (##Assuming rows == number of tiles along the x axis##)
	/// </summary>
	private	int numRows;

	/// <summary>
	/// The number of columns. (##Assuming cols == number of tiles along the z axis##)
	/// </summary>
	private int numColumns;

	/// <summary>
	/// The tiles, x is the number of tiles
	/// </summary>
	private TileNode[] tiles;

    /// <summary>
    /// Initializes a new instance of the <see cref="FloorMap"/> class.
    /// </summary>
    /// <param name="rows">Number of rows.</param>
    /// <param name="cols">Number of columns.</param>
    public FloorMap(int rows, int cols) {
        numRows = rows;
        numColumns = cols;
        BuildNodes();
    }

	/// <summary>
	/// Gets the number of cols.
	/// </summary>
	/// <returns>The column count.</returns>
	public int GetNumCols()
	{
		return numColumns;
	}
	
	/// <summary>
	/// Gets the number of rows.
	/// </summary>
	/// <returns>The row count.</returns>
	public int GetNumRows()
	{
		return numRows;
	}

	/// <summary>
	/// Gets the tiles.
	/// </summary>
	/// <returns>The tiles.</returns>
	public TileNode[] GetNodes()
	{
		return tiles;
	}
	
	/// <summary>
	/// Allocates and initializes the AStar tiles.
	/// </summary>
	public void BuildNodes()
	{
		// Every lookup in this class computes the index as x * numColumns + y, so any change to this
		// formula must be made in all methods together.
		tiles = new TileNode[numRows*numColumns];

		// For all tiles set x and y positions and set index in array.
		for (int i = 0; i < numRows; ++i)
		{
			for (int j = 0; j < numColumns; ++j)
			{
				// The node stores the same index it occupies, so visited lists can later reset it
				// through ReInit by index alone.
				tiles[i*numColumns+j] = new TileNode(i, j, i*numColumns+j);
			}
		}
	}

    /// <summary>
    /// Clone grid nodes data from another map
    /// </summary>
    /// <param name="cloneMap"></param>
    public void Clone(FloorMap cloneMap) {
        // Row and column counts are taken from the source map, so a previous size of this map is
        // discarded.
        TileNode[] cloneNodes = cloneMap.GetNodes();
        numRows = cloneMap.GetNumRows();
        numColumns = cloneMap.GetNumCols();
        tiles = new TileNode[numRows * numColumns];

        for (int i = 0; i < numRows; ++i) {
            for (int j = 0; j < numColumns; ++j) {
                // Each node is cloned rather than shared, so path state written during a search on
                // this map does not touch the source map.
                tiles[i * numColumns + j] = cloneNodes[i * numColumns + j].Clone();
            }
        }
    }

	/// <summary>
	/// Re-initialize the tile at the given index
	/// </summary>
	public void ReInit(int index)
	{
        // Callers pass indices recorded during a search; there is no bounds check here.
        tiles[index].ReInit();
	}
	
    public TileNode GetNode(int x, int y) {
        // Returns null for off-grid coordinates, which the neighbour scan and search start rely on
        // as "no node".
        if (!IsValid(x, y))
            return null;
        return tiles[x * numColumns + y];
    }

    /// <summary>
    /// Checks to see if a Tile is valid using x and y ints
    /// </summary>
    /// <param name="x"></param>
    /// <param name="y"></param>
    /// <returns></returns>
    public bool IsValid(int x, int y)
    {
        return x >= 0 && x < numRows && y >= 0 && y < numColumns;
    }

    /// <summary>
    /// Check if the node can be walked to from the start node
    /// </summary>
    /// <param name="x"></param>
    /// <param name="y"></param>
    /// <param name="startX"></param>
    /// <param name="startY"></param>
    /// <returns></returns>
    public bool IsWalkable(int x, int y, int startX, int startY) {
        if (!IsValid(x, y))
            return false;
        // A move is refused if the target tile is blocked, or if either tile records a path block
        // against the other, so the check holds in both directions.
        return !tiles[x * numColumns + y].blocked && !tiles[startX * numColumns + startY].IsBlock(x,y) && !tiles[x * numColumns + y].IsBlock(startX, startY);
    }

    public bool IsPointWalkable(int x, int y) {
        if (!IsValid(x, y))
            return false;
        // Unlike IsWalkable, this treats wall tiles as not walkable and ignores path blocks
        // between tiles.
        return !tiles[x * numColumns + y].blocked && !tiles[x * numColumns + y].IsWall();
    }

    /// <summary>
    /// Marks a square of numTiles by numTiles starting at (startX, startY); there is no bounds
    /// check, so the square must lie inside the grid.
    /// </summary>
    public void SetWallArea(int startX, int startY, int numTiles, float weight, bool isUpdate = false) {
        for (int xPos = startX; xPos < (startX + numTiles); xPos++) {
            for (int yPos = startY; yPos < (startY + numTiles); yPos++) {
                tiles[xPos * numColumns + yPos].SetEdge(weight, isUpdate);
            }
        }
    }

    public void ResetWallArea(int startX, int startY, int numTiles) {
        for (int xPos = startX; xPos < (startX + numTiles); xPos++) {
            for (int yPos = startY; yPos < (startY + numTiles); yPos++) {
                // Weight 0 with isUpdate false is the reset value used for a square that no longer
                // holds a wall.
                tiles[xPos * numColumns + yPos].SetEdge(0, false);
            }
        }
    }

   public void MarkAreaAsBlocked(int startX, int startY, int numTiles) {
       for (int xPos = startX; xPos < (startX + numTiles); xPos++) {
           for (int yPos = startY; yPos < (startY + numTiles); yPos++) {
               // Out-of-range tiles are skipped, so a footprint overlapping the grid edge is
               // clipped instead of throwing.
               if (IsValid(xPos, yPos))
                    tiles[xPos * numColumns + yPos].blocked = true;
            }
        }
    }

   public void MarkAreaUnBlocked(int startX, int startY, int numTiles) {
       for (int xPos = startX; xPos < (startX + numTiles); xPos++) {
           for (int yPos = startY; yPos < (startY + numTiles); yPos++) {
               if (IsValid(xPos, yPos))
                    tiles[xPos * numColumns + yPos].blocked = false;
            }
        }
    }

    public void MarkTileAsBlocked(int x, int y) {
        // No validity check, unlike the area version; coordinates must be on the grid.
        tiles[x * numColumns + y].blocked = true;
    }

    public void MarkPathBlock(int x, int y, int blockedX, int blockedY) {
        // Only one blocked neighbour is stored per tile; a second call replaces the first.
        tiles[x * numColumns + y].blockedTile = new TileNode(blockedX, blockedY, x * numColumns + y);
    }

    public void MarkPathUnblock(int x, int y) {
        if (!IsValid(x, y))
            return;
        tiles[x * numColumns + y].blockedTile = null;
    }

    public float GetNodeWeight(int x, int y) {
        if (!IsValid(x, y))
            return 0f;
        // Off-grid tiles report weight 0.
        return tiles[x * numColumns + y].originalWeight;
    }
}

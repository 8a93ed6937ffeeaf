/// <summary>
/// Static grid shared by every caller. Buildings, obstacles and hidden objects each have their own
/// flat array, indexed as tileX * numColumns + tileY.
/// </summary>
public class TileMap
{
	/// <summary>
	/// Padding added to both dimensions in FightInit and GameInit, so a 30 by 40 map gets an 80 by
	/// 90 grid.
	/// </summary>
	private static int EXTENT = 50;
	
	/// <summary>
	/// numRows bounds tileX and numColumns bounds tileY; every cell is stored at tileX * numColumns
	/// + tileY, e.g. tileX 2, tileY 3 with 90 columns is index 183.
	/// </summary>
	private static int numRows;
	private static int numColumns;
	
	private static Floor floor;
	
	/// <summary>
	/// Per-cell offsets that SetBuildingOffset adds to rather than replaces.
	/// </summary>
	private static UnityEngine.Vector3[] buildingOffset;
	private static TileObject[] tiles;
	private static TileObject[] obstacleTiles;
	private static TileObject[] hiddenTiles;
	
	/// <summary>
	/// GameObjects already affected during the current area operation, so a building covering
	/// several tiles of the area is hit once; each public Area method clears it when done.
	/// </summary>
	private static System.Collections.Generic.List<UnityEngine.GameObject> affectBuilding;
	
	private static Tile tmpTile;
	
	/// <summary>
	/// Floor tile offsets, set only in FightInit, that the world-position methods and the obstacle
	/// and hidden getters subtract to turn floor coordinates into grid indices.
	/// </summary>
	private static int xOffset;
	private static int yOffset;
	
	/// <summary>
	/// Allocates all four layers at the padded size and takes the floor's tile offsets; the nested
	/// loop sets every cell to null or zero explicitly.
	/// </summary>
	public static void FightInit(int rows, int cols, Floor aFloor)
	{
		numRows = rows + EXTENT;
		numColumns = cols + EXTENT;
	    floor = aFloor;
		xOffset = floor.GetXTileOffset();
		yOffset = floor.GetYTileOffset();
		tiles = new TileObject[numRows * numColumns];
		obstacleTiles = new TileObject[numRows * numColumns];
		hiddenTiles = new TileObject[numRows * numColumns];
		buildingOffset = new UnityEngine.Vector3[numRows * numColumns];
		affectBuilding = new System.Collections.Generic.List<UnityEngine.GameObject>();
		for(int i = 0; i < numRows; i++)
		{
			for(int j = 0; j < numColumns; j++)
			{
				tiles[i * numColumns + j] = null;
				obstacleTiles[i * numColumns + j] = null;
				hiddenTiles[i * numColumns + j] = null;
				buildingOffset[i * numColumns + j] = UnityEngine.Vector3.zero;
			}
		}
	}
	
	/// <summary>
	/// Allocates only the building and offset layers; floor, tile offsets, affectBuilding and the
	/// obstacle and hidden layers keep whatever earlier state they had, and aFloor is not stored.
	/// </summary>
	public static void GameInit(int rows, int cols, Floor aFloor)
	{
		numRows = rows + EXTENT;
		numColumns = cols + EXTENT;
		tiles = new TileObject[numRows * numColumns];
		buildingOffset = new UnityEngine.Vector3[numRows * numColumns];
		for(int i = 0; i < numRows; i++)
		{
			for(int j = 0; j < numColumns; j++)
			{
				tiles[i * numColumns + j] = null;
				buildingOffset[i * numColumns + j] = UnityEngine.Vector3.zero;	
			}
		}
	}
	
	/// <summary>
	/// Empties every layer in place, keeping sizes, and drops the floor reference; it does nothing
	/// before any init or while FightScreen.isReplay is true.
	/// </summary>
	public static void ClearData()
	{
		if(tiles != null && !FightScreen.isReplay)
		{
			System.Array.Clear(tiles, 0, tiles.Length);
			System.Array.Clear(obstacleTiles, 0, obstacleTiles.Length);
			System.Array.Clear(hiddenTiles, 0, hiddenTiles.Length);
			System.Array.Clear(buildingOffset,0, buildingOffset.Length);
			floor = null;
			tmpTile = null;
			affectBuilding.Clear();
		}
	}
	
	/// <summary>
	/// Takes grid coordinates directly, unlike GetObstacles which takes floor coordinates and
	/// subtracts xOffset and yOffset first; out-of-range writes are ignored.
	/// </summary>
	public static void SetObstacles(int tileX, int tileY, TileObject building)
	{
		if(tileX < 0 || tileX >= numRows || tileY < 0 || tileY >= numColumns) 
		{
			return;	
		}
			
		if(obstacleTiles != null)
			obstacleTiles[tileX * numColumns + tileY] = building;
	}
	
	public static TileObject GetObstacles(int tileX, int tileY)
	{
		tileX -= xOffset;
		tileY -= yOffset;
		
		if(tileX < 0 || tileX >= numRows || tileY < 0 || tileY >= numColumns) 
		{
			return null;	
		}
			
		return obstacleTiles[tileX * numColumns + tileY];
	}
	
	/// <summary>
	/// There is no bounds check here, so tileX and tileY must already be in grid range;
	/// GetHiddenTiles, in contrast, takes floor coordinates.
	/// </summary>
	public static void SetHiddenTiles(int tileX, int tileY, TileObject building)
	{
		if(hiddenTiles != null)
			hiddenTiles[tileX * numColumns + tileY] = building;	
	}
	
	public static TileObject GetHiddenTiles(int tileX, int tileY)
	{
		if(hiddenTiles == null)
			return null;
		
		tileX -= xOffset;
		tileY -= yOffset;
		
		if(tileX < 0 || tileX >= numRows || tileY < 0 || tileY >= numColumns) 
		{
			return null;	
		}
			
		return hiddenTiles[tileX * numColumns + tileY];
	}
	
	/// <summary>
	/// SetBuilding, ResetBuilding and GetBuilding(int, int) all take grid coordinates with no
	/// offset applied; out-of-range calls are ignored or return null.
	/// </summary>
	public static void SetBuilding(int tileX, int tileY, TileObject building)
	{
		if(tileX < 0 || tileX >= numRows || tileY < 0 || tileY >= numColumns) 
		{
			return;	
		}
			
		tiles[tileX * numColumns + tileY] = building;
	}
	
	public static void ResetBuilding(int tileX, int tileY)
	{
		if(tileX < 0 || tileX >= numRows || tileY < 0 || tileY >= numColumns) 
		{
			return;	
		}
		
		tiles[tileX * numColumns + tileY] = null;
	}
	
	public static TileObject GetBuilding(int tileX, int tileY)
	{
		if(tileX < 0 || tileX >= numRows || tileY < 0 || tileY >= numColumns) 
		{
			return null;	
		}
		
		return tiles[tileX * numColumns + tileY];
	}
	
	/// <summary>
	/// Only x and z of the world position matter; the floor converts them to a tile and the offsets
	/// turn that into grid coordinates.
	/// </summary>
	public static TileObject GetBuilding(UnityEngine.Vector3 originPos)
	{
		tmpTile = floor.WorldToTile(originPos.x, originPos.z);
		return GetBuilding(tmpTile.xPos - xOffset, tmpTile.yPos - yOffset);
	}
	
	/// <summary>
	/// Accumulates: two calls with (0, 1, 0) on the same cell leave (0, 2, 0) until
	/// ResetBuildingOffset zeroes it.
	/// </summary>
	public static void SetBuildingOffset(int tileX, int tileY, UnityEngine.Vector3 offset)
	{
		if(tileX >= 0 && tileX < numRows && tileY >= 0 && tileY < numColumns) 
		{
			buildingOffset[tileX * numColumns + tileY] += offset;
		}
	}
	
	public static void ResetBuildingOffset(int tileX, int tileY)
	{
		if(tileX < 0 || tileX >= numRows || tileY < 0 || tileY >= numColumns) 
		{
			return;	
		}
		
		buildingOffset[tileX * numColumns + tileY] = UnityEngine.Vector3.zero;
	}
	
	/// <summary>
	/// Out-of-range cells return Vector3.zero, the same as a cell with no offset.
	/// </summary>
	public static UnityEngine.Vector3 GetBuildingOffset(int tileX, int tileY)
	{
		if(tileX < 0 || tileX >= numRows || tileY < 0 || tileY >= numColumns) 
		{
			return UnityEngine.Vector3.zero;
		}
		
		return buildingOffset[tileX * numColumns + tileY];
	}
	
	public static void AreaDamageBuildingFromUnit(UnityEngine.Vector3 originPos, float damage, int preferredTarget = -1, float preferredDamage = 0f)
	{
		Tile originTile = floor.WorldToTile(originPos.x, originPos.z);
		AreaDamageBuilding(originTile.xPos - xOffset, originTile.yPos - yOffset, damage, preferredTarget, preferredDamage);
	}
	
	/// <summary>
	/// The hit tile is damaged first and the 3 by 3 area around the origin after; affectBuilding is
	/// not cleared between them, so a building at the hit tile that also lies in that area takes
	/// damage once.
	/// </summary>
	public static void AreaDamageBuilding(UnityEngine.Vector3 originPos, UnityEngine.Vector3 hitPos, float damage, int preferredTarget, float preferredDamage = 0f)
	{
		Tile hitTile = floor.WorldToTile(hitPos.x, hitPos.z);
		DamageTile(hitTile.xPos - xOffset, hitTile.yPos - yOffset, damage, preferredTarget, preferredDamage);
		Tile originTile = floor.WorldToTile(originPos.x, originPos.z);
		AreaDamageBuilding(originTile.xPos - xOffset, originTile.yPos - yOffset, damage, preferredTarget, preferredDamage);
	}
	
	/// <summary>
	/// Damages the centre tile and its eight neighbours, then clears affectBuilding so the next
	/// area call starts fresh.
	/// </summary>
	public static void AreaDamageBuilding(int tileX, int tileY, float damage, int preferredTarget, float preferredDamage)
	{
		DamageTile(tileX  ,tileY, damage, preferredTarget, preferredDamage);
	
		DamageTile(tileX + 1, tileY + 1, damage, preferredTarget, preferredDamage);
		DamageTile(tileX + 1, tileY - 1, damage, preferredTarget, preferredDamage);
		DamageTile(tileX - 1, tileY - 1, damage, preferredTarget, preferredDamage);
		DamageTile(tileX - 1, tileY + 1, damage, preferredTarget, preferredDamage);
		
		DamageTile(tileX , tileY + 1, damage, preferredTarget, preferredDamage);
		DamageTile(tileX + 1, tileY, damage, preferredTarget, preferredDamage);
		DamageTile(tileX , tileY - 1, damage, preferredTarget, preferredDamage);
		DamageTile(tileX - 1, tileY, damage, preferredTarget, preferredDamage);
		
		affectBuilding.Clear();
	}
	
	/// <summary>
	/// Only the building layer is hit, not obstacles or hidden tiles. A building for which
	/// IsPreferredTarget(preferredTarget) is true gets preferredDamage instead of damage, and
	/// DontRequireReceiver means an object without a GetHit method raises no error.
	/// </summary>
	private static void DamageTile(int tileX, int tileY, float damage, int preferredTarget, float preferredDamage)
	{
		if(tileX < 0 || tileX >= numRows || tileY < 0 || tileY >= numColumns) 
		{
			return;	
		}
		
		if(tiles[tileX * numColumns + tileY] != null && !affectBuilding.Contains(tiles[tileX * numColumns + tileY].gameObject))
		{
			affectBuilding.Add(tiles[tileX * numColumns + tileY].gameObject);
			if(tiles[tileX * numColumns + tileY].IsPreferredTarget(preferredTarget))
				tiles[tileX * numColumns + tileY].SendMessage("GetHit", preferredDamage, UnityEngine.SendMessageOptions.DontRequireReceiver);
			else
				tiles[tileX * numColumns + tileY].SendMessage("GetHit", damage, UnityEngine.SendMessageOptions.DontRequireReceiver);
		}
	}

	/// <summary>
	/// The affected area has radius max(1, turnCount): 0 or 1 gives 3 by 3, 2 gives 5 by 5, 3 gives
	/// 7 by 7.
	/// </summary>
	public static void AreaJumpBuilding(int tileX, int tileY, int eTime, int turnCount)
	{
		JumpEffectBuilding(tileX, tileY, eTime, turnCount);
		
		affectBuilding.Clear();
	}
	
	private static void JumpEffectBuilding(int tileX, int tileY, int eTime, int turnCount)
	{
		
		// Each level decrements turnCount before visiting nine tiles, and each visited in-range
		// tile recurses while the count is above zero, so turnCount 3 makes up to 9 + 81 + 729 =
		// 819 tile visits; affectBuilding limits each building to one GetJumpEffect message.
		turnCount = UnityEngine.Mathf.Max(0,turnCount - 1);
		
		JumpEffectTile(tileX  ,tileY, eTime, turnCount);
		
		JumpEffectTile(tileX + 1, tileY + 1, eTime, turnCount);
		JumpEffectTile(tileX + 1, tileY - 1, eTime, turnCount);
		JumpEffectTile(tileX - 1, tileY - 1, eTime, turnCount);
		JumpEffectTile(tileX - 1, tileY + 1, eTime, turnCount);
		
		JumpEffectTile(tileX , tileY + 1, eTime, turnCount);
		JumpEffectTile(tileX + 1, tileY, eTime, turnCount);
		JumpEffectTile(tileX , tileY - 1, eTime, turnCount);
		JumpEffectTile(tileX - 1, tileY, eTime, turnCount);
	}
	
	private static void JumpEffectTile(int tileX, int tileY, int eTime, int turnCount)
	{
		if(tileX < 0 || tileX >= numRows || tileY < 0 || tileY >= numColumns) 
		{
			return;	
		}
		
		if(tiles[tileX * numColumns + tileY] != null && !affectBuilding.Contains(tiles[tileX * numColumns + tileY].gameObject))
		{
			affectBuilding.Add(tiles[tileX * numColumns + tileY].gameObject);
			tiles[tileX * numColumns + tileY].SendMessage("GetJumpEffect", eTime, UnityEngine.SendMessageOptions.DontRequireReceiver);
		}
		
		// Recursion only continues from in-range tiles, since out-of-range ones return above.
		if(turnCount > 0)
		{
			JumpEffectBuilding(tileX, tileY, eTime, turnCount);
		}
	}

	/// <summary>
	/// Shifts by Floor.DROP_EXTEND_AREA rather than xOffset and yOffset, and returns false for
	/// out-of-range or empty cells.
	/// </summary>
	public static bool IsJumpEffectTile(int tileX, int tileY)
	{
		tileX -= Floor.DROP_EXTEND_AREA;
		tileY -= Floor.DROP_EXTEND_AREA;
		
		if(tileX < 0 || tileX >= numRows || tileY < 0 || tileY >= numColumns || tiles[tileX * numColumns + tileY] == null) 
		{
			return false;	
		}
		
		return tiles[tileX * numColumns + tileY].IsJumpEffect();
	}
	
	/// <summary>
	/// Spreads like AreaJumpBuilding, with the same radius of max(1, turnCount), but FreezeTile
	/// also reaches obstacles and hidden tiles.
	/// </summary>
	public static void AreaFreezeBuilding(int tileX, int tileY, int eTime, int turnCount)
	{
		FreezeBuilding(tileX  ,tileY, eTime, turnCount);
		
		affectBuilding.Clear();
	}
	
	private static void FreezeBuilding(int tileX, int tileY, int eTime, int turnCount)
	{
		
		turnCount = UnityEngine.Mathf.Max(0,turnCount - 1);
		
		FreezeTile(tileX  ,tileY, eTime, turnCount);
		
		FreezeTile(tileX + 1, tileY + 1, eTime, turnCount);
		FreezeTile(tileX + 1, tileY - 1, eTime, turnCount);
		FreezeTile(tileX - 1, tileY - 1, eTime, turnCount);
		FreezeTile(tileX - 1, tileY + 1, eTime, turnCount);
		
		FreezeTile(tileX , tileY + 1, eTime, turnCount);
		FreezeTile(tileX + 1, tileY, eTime, turnCount);
		FreezeTile(tileX , tileY - 1, eTime, turnCount);
		FreezeTile(tileX - 1, tileY, eTime, turnCount);
	}
	
	/// <summary>
	/// Reads obstacleTiles and hiddenTiles without a null check, so FightInit must have allocated
	/// them. All three layers share affectBuilding, so one object listed in several layers is
	/// frozen once.
	/// </summary>
	private static void FreezeTile(int tileX, int tileY, int eTime, int turnCount)
	{
		if(tileX < 0 || tileX >= numRows || tileY < 0 || tileY >= numColumns) 
		{
			return;	
		}
		
		if(tiles[tileX * numColumns + tileY] != null && !affectBuilding.Contains(tiles[tileX * numColumns + tileY].gameObject))
		{
			affectBuilding.Add(tiles[tileX * numColumns + tileY].gameObject);
			tiles[tileX * numColumns + tileY].SendMessage("GetFreeze", eTime, UnityEngine.SendMessageOptions.DontRequireReceiver);
		}
		
		if(obstacleTiles[tileX * numColumns + tileY] != null && !affectBuilding.Contains(obstacleTiles[tileX * numColumns + tileY].gameObject))
		{
			affectBuilding.Add(obstacleTiles[tileX * numColumns + tileY].gameObject);
			obstacleTiles[tileX * numColumns + tileY].SendMessage("GetFreeze", eTime, UnityEngine.SendMessageOptions.DontRequireReceiver);
		}
		
		if(hiddenTiles[tileX * numColumns + tileY] != null && !affectBuilding.Contains(hiddenTiles[tileX * numColumns + tileY].gameObject))
		{
			affectBuilding.Add(hiddenTiles[tileX * numColumns + tileY].gameObject);
			hiddenTiles[tileX * numColumns + tileY].SendMessage("GetFreeze", eTime, UnityEngine.SendMessageOptions.DontRequireReceiver);
		}
		
		if(turnCount > 0)
		{
			FreezeBuilding(tileX, tileY, eTime, turnCount);
		}
	}
}

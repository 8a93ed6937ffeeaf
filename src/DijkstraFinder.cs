/*
 * GetPath first tries a remembered path. If none fits, it queues the request. ProcessRequests
 * hands queued requests to workers that are not busy; it runs on each request, every frame, and
 * whenever a worker calls FinderEndTask. BeforeSearch must run before any search: until then no
 * worker exists and requests only wait in the queue. Destroyed buildings and changed wall strength
 * are written into baseMap and into each worker copy, so later searches see them.
 */
using System.Collections.Generic;
using UnityEngine;

// Finds each troop's way to its target over the path grid of the screen: it keeps the grid and the targets,
// queues the searches on a few PathFinderProcess workers, and lets a troop of the same kind reuse a path found from the same tile.
// The grid covers the map and the drop area around it; in a fight walls cost time to break, in the village they block.
public class DijkstraFinder : MonoBehaviour
{
	/// <summary>
	/// Number of worker and grid-copy pairs that BeforeSearch makes.
	/// </summary>
	const int NUM_FINDER = 4;

	/// <summary>
	/// A found path kept for reuse, keyed by unit type, preferred target and start tile. It is
	/// reused only while its building still exists.
	/// </summary>
	class RememberedPath
	{
		public int unitType;
		public int preferredTarget;
		public Tile startTile;
		public Vector3 endPos;
		public Vector3 attackPos;
		public List<Vector3> movePath;
		public List<Vector3> wallPath;
		public bool isWallOnWay;
		public TileObject building;
	}

	public List<TileNode> targets = new List<TileNode>();
	/// <summary>
	/// Set only by InitFloorMapWall. While it is null the finder counts as being on the fight
	/// screen and searches baseMap; once set, searches use this map instead.
	/// </summary>
	public FloorMap floorMapWithWall;

	Floor floor;
	int numRows;
	int numCols;
	int xOffset;
	int yOffset;
	FloorMap baseMap;
	FloorMap[] maps = new FloorMap[NUM_FINDER];
	PathFinderProcess[] finders = new PathFinderProcess[NUM_FINDER];
	/// <summary>
	/// Passed to every worker's PrepareData. It stays 1 until SetWallConnect changes it.
	/// </summary>
	int numWallConnected = 1;
	/// <summary>
	/// Set while requests are being handed out, so a nested call to ProcessRequests returns at once
	/// instead of dequeuing in the middle of the loop.
	/// </summary>
	bool isRunning;
	Queue<PathRequest> requests = new Queue<PathRequest>();
	List<RememberedPath> paths = new List<RememberedPath>();
	/// <summary>
	/// Count of targets per building type, rebuilt by PreCheckExistPreferTarget. A type with no
	/// entry, or with a count of 0, counts as absent.
	/// </summary>
	Dictionary<int, int> targetCount = new Dictionary<int, int>();

	public void Init(Floor aFloor)
	{
		floor = aFloor;
		// The grid is square: the map side plus the drop border on both sides.
		numRows = numCols = Floor.MAP_SIZE + 2 * Floor.DROP_EXTEND_AREA;
		// Every grid lookup subtracts these offsets from a Tile's coordinates to get grid indices.
		xOffset = floor.GetXFightScreenOffset();
		yOffset = floor.GetYFightScreenOffset();
		baseMap = new FloorMap(numRows, numCols);
		targets.Clear();
		paths.Clear();
		requests.Clear();
	}

	public void InitFloorMapWall()
	{
		floorMapWithWall = new FloorMap(numRows, numCols);
	}

	public FloorMap GetBaseMap()
	{
		return baseMap;
	}

	public void SetWallConnect(int numWalls)
	{
		numWallConnected = numWalls;
	}

	public bool IsFightScreen()
	{
		return floorMapWithWall == null;
	}

	FloorMap SearchMap()
	{
		return IsFightScreen() ? baseMap : floorMapWithWall;
	}

	// Each worker searches its own copy of the grid, since a search marks the nodes it visits.
	public void BeforeSearch()
	{
		for (int i = 0; i < NUM_FINDER; i++)
		{
			maps[i] = new FloorMap(numRows, numCols);
			// Each copy reflects the searched map at this moment. Any later change must also be
			// applied to maps[i], as TargetDestroy, ReupdateWallStrength and UpdateFloorMap do.
			maps[i].Clone(SearchMap());
			finders[i] = new PathFinderProcess(this, floor, numRows, numCols, i);
		}
		// Counts targets per type so that preferred-target checks are right from the first
		// request.
		PreCheckExistPreferTarget();
	}

	void OnDestroy()
	{
		for (int i = 0; i < NUM_FINDER; i++)
			if (finders[i] != null)
				finders[i].StopWork();
	}

	void Update()
	{
		ProcessRequests();
	}

	public void GetPath(Vector3 startPos, UnitBaseObject unitScript, int preferredBuilding = -1, bool isLoadPath = true)
	{
		// A stored path is tried only when the caller allows loading, the unit accepts stored
		// paths and it does not ask for its own search. A preferred building with no target left
		// becomes -1.
		if (isLoadPath && unitScript.IsLoadPath() && !unitScript.IsIdenticalSearch() && LoadPath(startPos, unitScript, SetPreferredTarget(preferredBuilding)))
			return;
		requests.Enqueue(new PathRequest(unitScript, preferredBuilding));
		// Running the queue now lets a free worker start at once instead of waiting for the next
		// Update.
		ProcessRequests();
	}

	void ProcessRequests()
	{
		if (isRunning || finders[0] == null)
			return;
		isRunning = true;
		for (int i = 0; i < NUM_FINDER && requests.Count > 0; i++)
		{
			// A worker keeps taking requests for as long as it is not busy, so one worker may
			// serve several requests in one pass. When PrepareData returns false, that request is
			// dropped without a search.
			while (!finders[i].isProcessing && requests.Count > 0)
			{
				PathRequest request = requests.Dequeue();
				// Requests from units that are gone, or that no longer want a search, are
				// discarded.
				if (request.unitScript == null || !request.unitScript.isContinueSearch())
					continue;
				if (finders[i].PrepareData(maps[i], targets, request.unitScript, request.preferredTarget, numWallConnected))
					finders[i].FindPathToTarget();
			}
		}
		isRunning = false;
	}

	public void FinderEndTask(int finderIndex)
	{
		ProcessRequests();
	}

	bool LoadPath(Vector3 startPos, UnitBaseObject unitScript, int preferredTarget)
	{
		Tile startTile = GetTileFromPos(startPos);
		foreach (RememberedPath p in paths)
		{
			// The first match in the list wins. Entries whose building is gone are skipped.
			if (p.unitType != unitScript.unitType || p.preferredTarget != preferredTarget || !p.startTile.IsEqual(startTile) || p.building == null || !p.building.IsExist())
				continue;
			unitScript.movePath.Clear();
			unitScript.movePath.AddRange(p.movePath);
			unitScript.wallPath.Clear();
			unitScript.wallPath.AddRange(p.wallPath);
			// The first point is replaced by the unit's own position so it walks from where it
			// stands. It is kept only when the path opens on the first wall point. RememberPath
			// never stores an empty movePath, so index 0 exists.
			if (p.wallPath.Count == 0 || p.movePath[0] != p.wallPath[0])
				unitScript.movePath[0] = startPos;
			unitScript.SetAttackPos(p.attackPos);
			unitScript.FinishSearch(p.isWallOnWay, preferredTarget, p.endPos, p.attackPos, true);
			unitScript.SetTarget(p.building);
			return true;
		}
		return false;
	}

	public void RememberPath(int unitType, Vector3 startPos, Vector3 endPos, Vector3 attackPos, List<Vector3> movePath, List<Vector3> jumpPath, bool isWallOnWay, bool isWallEffect, int preferredTarget, TileObject building)
	{
		// Paths with no building or no points are not kept.
		if (building == null || movePath.Count == 0)
			return;
		RememberedPath p = new RememberedPath();
		p.unitType = unitType;
		p.preferredTarget = preferredTarget;
		p.startTile = GetTileFromPos(startPos);
		// An older entry with the same key is replaced, so each key has at most one entry.
		paths.RemoveAll(old => old.unitType == unitType && old.preferredTarget == preferredTarget && old.startTile.IsEqual(p.startTile));
		p.endPos = endPos;
		p.attackPos = attackPos;
		// The lists are copied, so later edits to the unit's own lists leave the stored path
		// unchanged.
		p.movePath = new List<Vector3>(movePath);
		p.wallPath = new List<Vector3>(jumpPath);
		p.isWallOnWay = isWallOnWay;
		p.building = building;
		paths.Add(p);
	}

	public void RemoveObsoletePath(int unitType, Vector3 attackPos)
	{
		paths.RemoveAll(p => p.unitType == unitType && p.attackPos == attackPos);
	}

	public int SetPreferredTarget(int preferredBuilding)
	{
		// Example: asking for type 5 when no type-5 target is left returns -1, meaning no
		// preference.
		return IsPreferedTargetExist(preferredBuilding) ? preferredBuilding : -1;
	}

	public bool IsPreferedTargetExist(int buildingType)
	{
		int count;
		return buildingType >= 0 && targetCount.TryGetValue(buildingType, out count) && count > 0;
	}

	public void PreCheckExistPreferTarget()
	{
		targetCount.Clear();
		foreach (TileNode node in targets)
		{
			int count;
			// TryGetValue leaves count at 0 for a new type, so the first node of a type stores 1.
			targetCount.TryGetValue(node.buildingType, out count);
			targetCount[node.buildingType] = count + 1;
		}
	}

	void ClearArea(FloorMap map, int x, int y, int numTiles, bool isWall)
	{
		if (isWall)
		{
			map.ResetWallArea(x, y, numTiles);
		}
		// numTiles is the side length, so a building 3 tiles wide frees 9 tiles. Wall data is
		// reset first for walls only.
		map.MarkAreaUnBlocked(x, y, numTiles);
		for (int i = 0; i < numTiles; i++)
			for (int j = 0; j < numTiles; j++)
				map.MarkPathUnblock(x + i, y + j);
	}

	// A destroyed building stops being a target and its tiles become free ground in every copy of the grid.
	public void TargetDestroy(Tile tile, int numTilesOneSideOccupied, int objectIndex, bool isWallObject)
	{
		targets.RemoveAll(node => node.IsDestroy(objectIndex));
		int x = tile.xPos - xOffset;
		int y = tile.yPos - yOffset;
		ClearArea(baseMap, x, y, numTilesOneSideOccupied, isWallObject);
		for (int i = 0; i < NUM_FINDER; i++)
			if (maps[i] != null)
				ClearArea(maps[i], x, y, numTilesOneSideOccupied, isWallObject);
		// Paths to buildings that no longer exist are dropped. When the destroyed object is a
		// wall, every path flagged as having a wall on its way is dropped too.
		paths.RemoveAll(p => !p.building.IsExist() || (isWallObject && p.isWallOnWay));
		PreCheckExistPreferTarget();
	}

	public void ReupdateWallStrength(Tile startTile, int numTilesOneSideOccupied, float strength)
	{
		int x = startTile.xPos - xOffset;
		int y = startTile.yPos - yOffset;
		// The new strength is written over the wall's square in baseMap and in each worker copy,
		// so searches from now on weigh the wall by it.
		baseMap.SetWallArea(x, y, numTilesOneSideOccupied, strength, true);
		for (int i = 0; i < NUM_FINDER; i++)
			if (maps[i] != null)
				maps[i].SetWallArea(x, y, numTilesOneSideOccupied, strength, true);
	}

	// A building moved in the village: its old tiles are freed on the grids and the tile map, then it is stamped at its new place.
	public void UpdateFloorMap(Tile oldTile, Tile newTile, int numTilesOneSideOccupied, TileObject tileObject)
	{
		if (oldTile != null)
		{
			// Both maps are cleared here, so InitFloorMapWall must have run before this is called
			// with an old tile.
			ClearArea(baseMap, oldTile.xPos - xOffset, oldTile.yPos - yOffset, numTilesOneSideOccupied, true);
			ClearArea(floorMapWithWall, oldTile.xPos - xOffset, oldTile.yPos - yOffset, numTilesOneSideOccupied, true);
			for (int i = 0; i < numTilesOneSideOccupied; i++)
			{
				for (int j = 0; j < numTilesOneSideOccupied; j++)
				{
					// The tile map is indexed with the floor's tile offsets, not the grid offsets
					// used above.
					TileMap.ResetBuilding(oldTile.xPos + i - floor.GetXTileOffset(), oldTile.yPos + j - floor.GetYTileOffset());
					TileMap.ResetBuildingOffset(oldTile.xPos + i - floor.GetXTileOffset(), oldTile.yPos + j - floor.GetYTileOffset());
				}
			}
		}
		if (newTile != null && tileObject != null)
			tileObject.MapObjectToPathFinding(baseMap, floorMapWithWall);
		// Worker copies are recloned from the searched map so they include the move.
		for (int i = 0; i < NUM_FINDER; i++)
			if (maps[i] != null)
				maps[i].Clone(SearchMap());
	}

	public float GetNodeWeight(Tile tile)
	{
		return baseMap.GetNodeWeight(tile.xPos - xOffset, tile.yPos - yOffset);
	}

	public Tile GetTileFromPos(Vector3 pos)
	{
		return floor.WorldToTile(pos.x, pos.z);
	}

	public Vector3 GetPosFromTile(Tile tile)
	{
		return floor.TileToWorld(tile.xPos, tile.yPos, 0);
	}

	public bool IsTileWalkable(Tile tile)
	{
		return SearchMap().IsPointWalkable(tile.xPos - xOffset, tile.yPos - yOffset);
	}

	public bool IsPosWalkable(Vector3 pos)
	{
		return IsTileWalkable(GetTileFromPos(pos));
	}

	/// <summary>
	/// An empty path counts as correct. The check fails as soon as any point falls on an unwalkable
	/// tile.
	/// </summary>
	public bool IsPathCorrect(List<Vector3> movePath)
	{
		foreach (Vector3 pos in movePath)
			if (!IsPosWalkable(pos))
				return false;
		return true;
	}

	public bool IsStepOnBuilding(Vector3 pos, GameObject buildingObj)
	{
		TileObject building = TileMap.GetBuilding(pos);
		return building != null && building.gameObject == buildingObj;
	}
}

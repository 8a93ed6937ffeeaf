using System.Collections.Generic;
using Boomlagoon.JSON;

// Keeps every placed wall on a grid over the building area and works out how each joins its
// neighbours: a wall links "right" to a wall at x + 1 and "left" to a wall at y - 1, "both" when it
// does both. references holds that join code for every tile (0 pillar, 2 left, 4 right, 8 both),
// saved with the layouts.
public class WallManager {
	public const int PILLAR = 0, LEFT = 2, RIGHT = 4, BOTH = 8;

	private static Wall[] grid = new Wall[Floor.MAP_SIZE * Floor.MAP_SIZE];
	private static List<Wall> listObjects = new List<Wall>();
	public static JSONArray references = NewReferences();

	private static JSONArray NewReferences() {
		JSONArray arr = new JSONArray();
		for (int i = 0; i < Floor.MAP_SIZE * Floor.MAP_SIZE; i++) {
			arr.Add(PILLAR);
		}
		return arr;
	}

	public static int GetTileIndex(int x, int y) {
		return (x - Floor.MAP_X) * Floor.MAP_SIZE + (y - Floor.MAP_Y);
	}

	private static bool InMap(int x, int y) {
		return x >= Floor.MAP_X && x < Floor.MAP_X + Floor.MAP_SIZE && y >= Floor.MAP_Y && y < Floor.MAP_Y + Floor.MAP_SIZE;
	}

	private static Wall At(int x, int y) {
		return InMap(x, y) ? grid[GetTileIndex(x, y)] : null;
	}

	private static int JoinCode(int x, int y) {
		bool right = At(x + 1, y) != null, left = At(x, y - 1) != null;
		return right && left ? BOTH : right ? RIGHT : left ? LEFT : PILLAR;
	}

	// Rewrites the join codes of the tile and of the two neighbours that link into it, and
	// redraws those walls.
	private static void Refresh(int x, int y, bool force) {
		int[,] around = { { x, y }, { x - 1, y }, { x, y + 1 } };
		for (int i = 0; i < 3; i++) {
			int tx = around[i, 0], ty = around[i, 1];
			if (!InMap(tx, ty)) {
				continue;
			}
			Wall w = At(tx, ty);
			int code = w != null ? JoinCode(tx, ty) : PILLAR;
			references = Replace(references, GetTileIndex(tx, ty), code);
			if (w != null) {
				w.UpdateWallImage(code, force);
			}
		}
	}

	private static JSONArray Replace(JSONArray arr, int index, int value) {
		if ((int)arr[index].Number == value) {
			return arr;
		}
		JSONArray copy = new JSONArray();
		for (int i = 0; i < arr.Length; i++) {
			copy.Add(i == index ? value : (int)arr[i].Number);
		}
		return copy;
	}

	private static void Place(Wall wall) {
		if (InMap(wall.startTile.xPos, wall.startTile.yPos)) {
			grid[GetTileIndex(wall.startTile.xPos, wall.startTile.yPos)] = wall;
		}
	}

	private static void Unplace(Wall wall) {
		for (int i = 0; i < grid.Length; i++) {
			if (grid[i] == wall) {
				grid[i] = null;
				int x = i / Floor.MAP_SIZE + Floor.MAP_X, y = i % Floor.MAP_SIZE + Floor.MAP_Y;
				Refresh(x, y, false);
			}
		}
	}

	public static void Add(Wall wall, bool isReload = false) {
		if (!listObjects.Contains(wall)) {
			wall.listIndex = listObjects.Count;
			listObjects.Add(wall);
		}
		Unplace(wall);
		Place(wall);
		Refresh(wall.startTile.xPos, wall.startTile.yPos, isReload);
	}

	public static void Remove(Wall wall) {
		Unplace(wall);
		listObjects.Remove(wall);
		for (int i = 0; i < listObjects.Count; i++) {
			listObjects[i].listIndex = i;
		}
		wall.listIndex = -1;
	}

	// A picked-up wall leaves the grid until it is put down.
	public static void StartMoving(Wall wall) {
		Unplace(wall);
		wall.UpdateWallImage(PILLAR);
	}

	public static void Move(Wall wall) {
		Add(wall);
	}

	public static bool HasWallConnect(Tile tile) {
		return At(tile.xPos + 1, tile.yPos) != null || At(tile.xPos - 1, tile.yPos) != null
			|| At(tile.xPos, tile.yPos + 1) != null || At(tile.xPos, tile.yPos - 1) != null;
	}

	public static void UpdateImage(Wall wall, bool force) {
		wall.UpdateWallImage(JoinCode(wall.startTile.xPos, wall.startTile.yPos), force);
	}

	// Edit mode lays the village out anew, so no wall stands anywhere until placed again.
	public static void ResetInEditMode() {
		for (int i = 0; i < grid.Length; i++) {
			grid[i] = null;
		}
		references = NewReferences();
	}

	// Ends of the unbroken run of walls through the anchor, along x or along y.
	public static int FindMostLeftWallTileXIndex(Wall anchor) {
		int x = anchor.startTile.xPos;
		while (At(x - 1, anchor.startTile.yPos) != null) x--;
		return x;
	}

	public static int FindMostRightWallTileXIndex(Wall anchor) {
		int x = anchor.startTile.xPos;
		while (At(x + 1, anchor.startTile.yPos) != null) x++;
		return x;
	}

	public static int FindMostUpWallTileYIndex(Wall anchor) {
		int y = anchor.startTile.yPos;
		while (At(anchor.startTile.xPos, y - 1) != null) y--;
		return y;
	}

	public static int FindMostDownWallTileYIndex(Wall anchor) {
		int y = anchor.startTile.yPos;
		while (At(anchor.startTile.xPos, y + 1) != null) y++;
		return y;
	}

	public static List<Wall> GetWallRow(int left, int right, int y) {
		List<Wall> walls = new List<Wall>();
		for (int x = left; x <= right; x++) {
			if (At(x, y) != null) walls.Add(At(x, y));
		}
		return walls;
	}

	public static List<Wall> GetWallColumn(int up, int down, int x) {
		List<Wall> walls = new List<Wall>();
		for (int y = up; y <= down; y++) {
			if (At(x, y) != null) walls.Add(At(x, y));
		}
		return walls;
	}

	// A wall of a row being carried leaves the grid and shows the join it has inside the row.
	public static void StartMovingByRows(Wall wall, int joinCode, bool firstTime, bool isLastInRow, bool isFirstInRow) {
		Unplace(wall);
		wall.UpdateWallImage(joinCode == 1 ? PILLAR : joinCode, true);
	}

	public static void StopMovingByRows(Wall wall) {
		Place(wall);
		UpdateImage(wall, true);
	}

	public static void ResetReferenceIndexes(Wall wall) {
		Place(wall);
		Refresh(wall.startTile.xPos, wall.startTile.yPos, true);
	}
}

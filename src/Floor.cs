using UnityEngine;
using System.Collections.Generic;

// The village ground: a square grid of tiles with the 40 by 40 building area in its middle. It
// keeps what stands on each tile, turns tiles to world positions and back, and a tap on bare
// ground goes to the screen's TouchFloor, else unselects the selected building.
public class Floor : TouchableObject {
	public enum BG_Type {
		LEVEL1,
		LEVEL2,
		LEVEL3,
		LEVEL4,
		LEVEL5
	}

	public static Floor Instance;
	public static float tileWidth = 20f;
	public static float tileHeight = 15f;
	// Tiles around the building area where troops may still be dropped.
	public static int DROP_EXTEND_AREA = 3;
	public const int NUM_TILES = 82;
	public const int MAP_X = 21;
	public const int MAP_Y = 22;
	public const int MAP_SIZE = 40;

	private Tile.Type[] tiles = new Tile.Type[NUM_TILES * NUM_TILES];
	private List<Tile> emptyList = new List<Tile>();
	private BG_Type bgType;
	private ObjectManager objectManager;

	void Awake() {
		Instance = this;
	}

	// Without a background the one Global.floorType names is used.
	public void Init(bool campaign, BG_Type? type = null) {
		Instance = this;
		bgType = type ?? Global.floorType;
		Reset();
	}

	public void SetProperties() {
		x = 0;
		y = 0;
		width = Screen.width;
		height = Screen.height;
	}

	public override void SetTouchPosition() {
		SetProperties();
	}

	public void SetObjectManager(ObjectManager manager) {
		objectManager = manager;
	}

	public void Reset() {
		for (int i = 0; i < tiles.Length; i++) {
			tiles[i] = Tile.Type.EMPTY;
		}
	}

	public void SwitchBackground(BG_Type type) {
		bgType = type;
		Global.floorType = type;
	}

	public BG_Type GetCurrentBackgroundType() {
		return bgType;
	}

	// A tap on the ground goes to the screen first (a fight drops the chosen troop there).
	protected override void HandleButtonPress(UniTouch touch) {
		if (Director.Instance.currentScreen.TouchFloor(WorldToTile(touch))) {
			return;
		}
		if (objectManager != null && objectManager.currentObject != null && !Global.isDraggingCamera) {
			objectManager.currentObject.UnSelect();
			objectManager.currentObject = null;
		}
	}

	public static Tile GetCenter() {
		return new Tile(MAP_X + MAP_SIZE / 2, MAP_Y + MAP_SIZE / 2);
	}

	public static Tile GetTop() {
		return new Tile(MAP_X + MAP_SIZE - 1, MAP_Y + MAP_SIZE - 1);
	}

	public int GetXTileOffset() {
		return MAP_X;
	}

	public int GetYTileOffset() {
		return MAP_Y;
	}

	public int GetXFightScreenOffset() {
		return MAP_X - DROP_EXTEND_AREA;
	}

	public int GetYFightScreenOffset() {
		return MAP_Y - DROP_EXTEND_AREA;
	}

	public float GetTileHeight() {
		return tileHeight;
	}

	// The highest depth a grounded thing can have: the far corner of the floor.
	public float GetMaxZDepth() {
		return NUM_TILES * tileHeight;
	}

	public bool IsValidTile(int tx, int ty) {
		return tx >= MAP_X && tx < MAP_X + MAP_SIZE && ty >= MAP_Y && ty < MAP_Y + MAP_SIZE;
	}

	public bool IsValidTile(Tile tile) {
		return IsValidTile(tile.xPos, tile.yPos);
	}

	public bool IsTileExceedFloorArea(int tx, int ty) {
		int minX = GetXFightScreenOffset(), minY = GetYFightScreenOffset(), size = MAP_SIZE + 2 * DROP_EXTEND_AREA;
		return tx < minX || ty < minY || tx >= minX + size || ty >= minY + size;
	}

	private bool InFloor(int tx, int ty) {
		return tx >= 0 && ty >= 0 && tx < NUM_TILES && ty < NUM_TILES;
	}

	public bool IsEmptyTile(int tx, int ty) {
		return InFloor(tx, ty) && tiles[tx * NUM_TILES + ty] == Tile.Type.EMPTY;
	}

	public bool IsObstacleOrDecorationTile(Tile tile) {
		return InFloor(tile.xPos, tile.yPos) && tiles[tile.xPos * NUM_TILES + tile.yPos] == Tile.Type.OBSTACLE_OR_DECORATION;
	}

	// Some tile of the square is taken by an obstacle.
	public bool IsObstacleTile(int tx, int ty, int numTiles) {
		for (int i = tx; i < tx + numTiles; i++) {
			for (int j = ty; j < ty + numTiles; j++) {
				if (InFloor(i, j) && tiles[i * NUM_TILES + j] == Tile.Type.OBSTACLE) {
					return true;
				}
			}
		}
		return false;
	}

	public void SetTiles(Tile start, int numTiles, Tile.Type type) {
		SetTiles(start.xPos, start.yPos, numTiles, numTiles, type);
	}

	public void SetTiles(int tx, int ty, int numX, int numY, Tile.Type type) {
		for (int i = tx; i < tx + numX; i++) {
			for (int j = ty; j < ty + numY; j++) {
				if (InFloor(i, j)) {
					tiles[i * NUM_TILES + j] = type;
				}
			}
		}
	}

	private bool IsEmptyArea(int tx, int ty, int numTiles) {
		for (int i = tx; i < tx + numTiles; i++) {
			for (int j = ty; j < ty + numTiles; j++) {
				if (!IsValidTile(i, j) || !IsEmptyTile(i, j)) {
					return false;
				}
			}
		}
		return true;
	}

	// Orders the building area's tiles from the centre outwards, for FindNearestEmptyPlace.
	public void PreSortEmptyList() {
		emptyList.Clear();
		for (int i = MAP_X; i < MAP_X + MAP_SIZE; i++) {
			for (int j = MAP_Y; j < MAP_Y + MAP_SIZE; j++) {
				emptyList.Add(new Tile(i, j));
			}
		}
		Tile c = GetCenter();
		emptyList.Sort((a, b) => (Mathf.Abs(a.xPos - c.xPos) + Mathf.Abs(a.yPos - c.yPos)).CompareTo(Mathf.Abs(b.xPos - c.xPos) + Mathf.Abs(b.yPos - c.yPos)));
	}

	// The free square of the given size nearest the centre; the centre itself when none is free.
	public Tile FindNearestEmptyPlace(int numTiles) {
		if (emptyList.Count == 0) {
			PreSortEmptyList();
		}
		for (int i = 0; i < emptyList.Count; i++) {
			if (IsEmptyArea(emptyList[i].xPos, emptyList[i].yPos, numTiles)) {
				return emptyList[i].Clone();
			}
		}
		return GetCenter();
	}

	// A free square of the given size picked at random, or null when the area is full.
	public Tile FindRandomEmptyPlace(int numTiles) {
		List<Tile> places = new List<Tile>();
		for (int i = MAP_X; i <= MAP_X + MAP_SIZE - numTiles; i++) {
			for (int j = MAP_Y; j <= MAP_Y + MAP_SIZE - numTiles; j++) {
				if (IsEmptyArea(i, j, numTiles)) {
					places.Add(new Tile(i, j));
				}
			}
		}
		return places.Count == 0 ? null : places[Random.Range(0, places.Count)];
	}

	// Isometric layout: x runs to the right and up, y to the left and up; the floor's middle is
	// at the world origin.
	public Vector3 TileToWorld(int tx, int ty, float height = 0f) {
		float half = NUM_TILES * 0.5f;
		return new Vector3((tx - ty) * tileWidth * 0.5f, height, (tx + ty - 2 * half) * tileHeight * 0.5f);
	}

	public Vector3 TileToWorld(Tile tile, float height = 0f) {
		return TileToWorld(tile.xPos, tile.yPos, height);
	}

	public Vector3 LeftTileToWorld(Tile tile, float height) {
		return TileToWorld(tile, height) - new Vector3(tileWidth * 0.5f, 0f, 0f);
	}

	public Vector3 RightTileToWorld(Tile tile, float height) {
		return TileToWorld(tile, height) + new Vector3(tileWidth * 0.5f, 0f, 0f);
	}

	public Tile WorldToTile(float wx, float wz) {
		float a = wx / (tileWidth * 0.5f), b = wz / (tileHeight * 0.5f) + NUM_TILES;
		return new Tile(Mathf.RoundToInt((a + b) * 0.5f), Mathf.RoundToInt((b - a) * 0.5f));
	}

	// The tile under a finger, seen through the floor's camera onto the ground plane.
	public Tile WorldToTile(UniTouch touch) {
		Camera cam = cameraUseToDetectTouch != null ? cameraUseToDetectTouch : Camera.main;
		Vector3 p = cam.ScreenToWorldPoint(new Vector3(touch.position.x, touch.position.y, cam.transform.position.y));
		return WorldToTile(p.x, p.z);
	}
}

using System;
using System.Collections.Generic;
using UnityEngine;
using Boomlagoon.JSON;

// Every building, decoration and obstacle of the village on screen. It builds them from the saved
// "Objects" data ({"bds": [records], "ver", "wallReferences"}), passes the frame's touches to them,
// knows which one is selected or being bought, keeps the tiles around buildings where troops may
// not be dropped, and writes the village back for saving.
public class ObjectManager : MonoBehaviour {
	public const int MAX_GRAVES = 10;

	public static ObjectManager Instance;
	public static bool canSave = true;
	public static bool loadError;
	public static bool forceSaveFull;
	public static int saveCount;
	// What the player's town hall holds of gold and of elixir, by its level.
	public static int townHallCapacity {
		get { return BuildingReference.Get(TileObject.Type.TOWN_HALL, HUDUser.Instance.GetTownHallLevel()).capacity; }
	}
	public static string version;
	private static int[] buildingNums = new int[4000];

	public List<TileObject> tileObjects = new List<TileObject>();
	public TileObject currentObject;
	public TileObject tempTileObject;
	public ClanCastle clanCastle;
	public SpellFactory spellFactory;
	public WallMover wallMover;
	public int totalObject;
	public bool ShouldRemoveGraves;
	public List<TileObject> Graves = new List<TileObject>();

	private Floor floor;
	private List<TileObject> invalidTileObjects = new List<TileObject>();
	private List<DefensiveBuilding> brokenBombs = new List<DefensiveBuilding>();
	private HashSet<int> blockTiles = new HashSet<int>();
	private bool isShowingBlockPaths;
	private bool isHighlightingBlock;
	private Tile lastPurchaseTile;
	private bool loading;

	public List<TileObject> GetTileObjects {
		get { return tileObjects; }
	}

	void Awake() {
		Instance = this;
	}

	public static int GetBuildingNum(TileObject.Type type) {
		int i = (int)type;
		return i >= 0 && i < buildingNums.Length ? buildingNums[i] : 0;
	}

	public void IncreaseBuildingNum(int type) {
		if (type >= 0 && type < buildingNums.Length) {
			buildingNums[type]++;
		}
	}

	public static string GenerateUID(int x, int y) {
		long uid = SFSConnector.GetCurrentServerTime().Ticks + x * 10 + y;
		return Convert.ToBase64String(BitConverter.GetBytes(uid));
	}

	private void Load(Floor aFloor, JSONObject objects) {
		Instance = this;
		floor = aFloor;
		Array.Clear(buildingNums, 0, buildingNums.Length);
		loadError = false;
		canSave = true;
		JSONArray bds = objects != null ? objects.GetArray("bds") : null;
		// TileObject starts the screen's after-load step on the object whose index is totalObject - 1,
		// so totalObject holds the whole count while the records load, each record's place its index
		// (an obstacle whose removal ends meanwhile takes itself out), and the count of objects after.
		totalObject = tileObjects.Count;
		for (int i = 0; bds != null && i < bds.Length; i++) {
			if (bds[i].Obj != null) {
				totalObject++;
			}
		}
		loading = true;
		for (int i = 0, index = tileObjects.Count; bds != null && i < bds.Length; i++) {
			if (bds[i].Obj != null) {
				Add(bds[i].Obj, TileObject.State.PLACED, gameObject, false, index++);
			}
		}
		loading = false;
		totalObject = tileObjects.Count;
		loadError = !canSave;
	}

	// The village of the player data GameData loaded last (own or the one viewed).
	public void Init(Floor aFloor) {
		JSONObject player = Manager.gameData != null ? Manager.gameData.playerData : null;
		JSONObject objects = player != null ? player.GetObject("Objects") : null;
		Load(aFloor, objects);
		// The village's rows of walls are picked up and upgraded through one mover (UIObjectInfo's row buttons).
		if (wallMover == null) {
			wallMover = new GameObject("WallMover").AddComponent<WallMover>();
			wallMover.transform.parent = transform;
		}
		wallMover.Init(aFloor);
		if (objects != null && objects.ContainsKey("ver")) {
			version = objects.GetString("ver");
		}
	}

	public void LoadFightData(Floor aFloor, JSONObject opponentData, out int defenderTownHallLevel) {
		Load(aFloor, opponentData);
		TileObject townHall = GetBuilding(TileObject.Type.TOWN_HALL);
		defenderTownHallLevel = townHall != null ? townHall.level : 1;
	}

	// Builds one object from its saved record and returns its index.
	public int Add(JSONObject record, TileObject.State state, GameObject handler, bool newBuilding, int index = -1) {
		if (index < 0) {
			index = tileObjects.Count;
		}
		TileObject.Type type = (TileObject.Type)record.GetInt("ty");
		if (CacheTileObject.Instance == null) {
			new GameObject("CacheTileObject", typeof(CacheTileObject));
		}
		TileObject obj = CacheTileObject.Instance.GetTileObject(type);
		obj.transform.parent = transform;
		// Listed and counted before its Init: an obstacle whose removal ended meanwhile takes itself out again (Remove).
		tileObjects.Add(obj);
		// A bought one counts once its purchase is confirmed (TileObject.Purchase).
		if (!newBuilding) {
			IncreaseBuildingNum((int)type);
		}
		obj.Init(record, floor != null ? floor : Floor.Instance, state, handler, newBuilding, index);
		totalObject = Math.Max(totalObject, tileObjects.Count);
		if (obj is ClanCastle) {
			clanCastle = (ClanCastle)obj;
		} else if (obj is SpellFactory) {
			spellFactory = (SpellFactory)obj;
		} else if (obj is WallMover) {
			wallMover = (WallMover)obj;
		}
		if (newBuilding && state != TileObject.State.PLACED) {
			tempTileObject = obj;
			Select(obj);
		}
		return index;
	}

	// The one a tap selects, or the one being bought, is the current object; the one selected before is put down.
	private void Select(TileObject obj) {
		if (currentObject != null && currentObject != obj) {
			currentObject.UnSelect();
		}
		currentObject = obj;
	}

	public void Remove(TileObject obj, bool isReturnToCache = false) {
		tileObjects.Remove(obj);
		if (!loading) {
			totalObject = tileObjects.Count;
		}
		int i = (int)obj.type;
		if (i >= 0 && i < buildingNums.Length && buildingNums[i] > 0) {
			buildingNums[i]--;
		}
		RemoveFromBlockPath(obj, false);
		// Its tiles are free ground again (a removed obstacle, a cancelled first build).
		if (obj.IsInValidTile()) {
			obj.ReleaseFloorPlaceForEditMode();
		}
		if (currentObject == obj) {
			currentObject = null;
		}
		if (tempTileObject == obj) {
			tempTileObject = null;
		}
		if (isReturnToCache && CacheTileObject.Instance != null) {
			CacheTileObject.Instance.AddToTileObjectList(obj);
		}
	}

	public void AddToInvalidTileObjects(TileObject obj) {
		if (!invalidTileObjects.Contains(obj)) {
			invalidTileObjects.Add(obj);
		}
	}

	// The bought object was not placed: it goes away.
	public void CancelPurchase() {
		if (tempTileObject != null) {
			TileObject obj = tempTileObject;
			Remove(obj);
			obj.Destroy();
		}
		tempTileObject = null;
	}

	// The bought building is paid for (its level's cost, as an upgrade is) and no longer the one being placed.
	public void FinishPurchase() {
		if (tempTileObject != null) {
			HUDUser.Instance.DeductResource(tempTileObject.reference);
			lastPurchaseTile = tempTileObject.startTile.Clone();
		}
		tempTileObject = null;
	}

	// Where the next wall bought goes: beside the last one placed when free, else near the middle.
	public Tile GetNextPurchaseTile() {
		if (lastPurchaseTile != null) {
			int[,] around = { { 1, 0 }, { 0, 1 }, { -1, 0 }, { 0, -1 } };
			for (int i = 0; i < 4; i++) {
				Tile t = lastPurchaseTile.Translate(around[i, 0], around[i, 1]);
				if (floor.IsValidTile(t) && floor.IsEmptyTile(t.xPos, t.yPos)) {
					return t;
				}
			}
		}
		return floor.FindNearestEmptyPlace(1);
	}

	// An object set down (moved, or bought): the ring of tiles around the buildings follows it.
	public void HandleObjectEventPlaced(TileObject obj) {
		if (Global.isEditMode) {
			CalculateSurroundBlocksEditMode();
		} else {
			CalculateSurroundBlocks();
		}
	}

	// An object was put down (TileObject.SetState): the current one no longer is once it is not selected.
	public void ResetCurrentObject() {
		if (currentObject != null && !currentObject.IsSelected()) {
			currentObject = null;
		}
	}

	public TileObject GetBuilding(TileObject.Type type) {
		return tileObjects.Find(o => o.type == type);
	}

	public TileObject GetHighestLevelBuilding(TileObject.Type type) {
		TileObject best = null;
		foreach (TileObject o in tileObjects) {
			if (o.type == type && (best == null || o.level > best.level)) {
				best = o;
			}
		}
		return best;
	}

	public TileObject GetBuildingByUID(string uId) {
		return tileObjects.Find(o => o.uId == uId);
	}

	// A model of the type at level 1, for the info popup's picture.
	public static GameObject GetItemIconPrefab(TileObject.Type type) {
		BuildingReference reference = BuildingReference.Get(type, 1);
		Transform icon = MyPoolManager.Spawn(reference.prefabName);
		icon.name = reference.prefabName;
		return icon.gameObject;
	}

	// Passes the touches to the objects; the one an object keeps is taken out of the list.
	public int DoUpdate(float elapsedSeconds, UniTouch[] touches, int numTouches, bool allowTouchMovement, ref UniTouch touchLeft) {
		for (int i = 0; i < tileObjects.Count; i++) {
			TileObject obj = tileObjects[i];
			if (obj == null || !obj.shouldUpdate) {
				continue;
			}
			bool wasSelected = obj.IsSelected();
			UniTouch used = obj.DoUpdate(elapsedSeconds, touches, numTouches, allowTouchMovement);
			if (!wasSelected && obj.IsSelected() && tempTileObject == null) {
				Select(obj);
			}
			if (used != null) {
				int k = Array.IndexOf(touches, used, 0, numTouches);
				if (k >= 0) {
					for (int j = k; j < numTouches - 1; j++) {
						touches[j] = touches[j + 1];
					}
					numTouches--;
				}
			}
		}
		if (ShouldRemoveGraves) {
			ShouldRemoveGraves = false;
			foreach (TileObject grave in Graves) {
				Remove(grave);
			}
		}
		return numTouches;
	}

	public void Destroy() {
		foreach (TileObject obj in tileObjects) {
			if (obj != null) {
				UnityEngine.Object.Destroy(obj.gameObject);
			}
		}
		tileObjects.Clear();
		invalidTileObjects.Clear();
		brokenBombs.Clear();
		blockTiles.Clear();
		currentObject = null;
		tempTileObject = null;
		clanCastle = null;
		spellFactory = null;
		totalObject = 0;
		if (Instance == this) {
			Instance = null;
		}
	}

	public void EndFightSection() {
		foreach (TileObject obj in tileObjects) {
			obj.BattleEnd();
		}
	}

	public void ShowHiddenTelsa() {
		foreach (TileObject obj in tileObjects) {
			if (obj.type == TileObject.Type.HIDDEN_TESLA) {
				obj.ShowHiddenTelsa();
			}
		}
	}

	// Path finding: the objects mark their tiles on the maps.
	public void AddObjectToFloorMap(FloorMap baseMap, FloorMap mapWithWall) {
		foreach (TileObject obj in tileObjects) {
			obj.MapObjectToPathFinding(baseMap, mapWithWall);
		}
	}

	// For a fight: the objects become targets on the map, and what they hold to loot makes the fight's lootable amounts;
	// returns how many walls join others.
	public int CloneToFloorMap(FloorMap baseMap, List<TileNode> targets, float multiplier, int defenderTownHallLevel, FightScreen fightScreen) {
		int connected = 0, n;
		fightScreen.lootableGold = fightScreen.lootableWater = fightScreen.lootableDarkWater = 0;
		foreach (TileObject obj in tileObjects) {
			obj.GetTilesCloseToObject(baseMap, targets, multiplier, defenderTownHallLevel, out n);
			connected += n;
			fightScreen.lootableGold += obj.GetLootableGoldAmount(defenderTownHallLevel);
			fightScreen.lootableWater += obj.GetLootableWaterAmount(defenderTownHallLevel);
			fightScreen.lootableDarkWater += obj.GetLootableDarkWaterAmount(defenderTownHallLevel);
		}
		return connected;
	}

	public void RecalculatePathWallRow(List<Wall> walls) {
		foreach (Wall w in walls) {
			w.RecalculateBorderPath();
		}
	}

	// Graves: one may go on a free tile of the building area while there are fewer than the most.
	public bool IsMaxGrave() {
		int n = 0;
		foreach (TileObject obj in tileObjects) {
			if (obj.IsGrave()) n++;
		}
		return n >= MAX_GRAVES;
	}

	public Tile GetGraveTile(Tile tile) {
		if (IsMaxGrave() || !floor.IsValidTile(tile) || !floor.IsEmptyTile(tile.xPos, tile.yPos)) {
			return null;
		}
		return tile;
	}

	public void AddBrokenBomb(DefensiveBuilding bomb) {
		if (!brokenBombs.Contains(bomb)) {
			brokenBombs.Add(bomb);
		}
	}

	public void RemoveBrokenBomb(DefensiveBuilding bomb) {
		brokenBombs.Remove(bomb);
	}

	// A bomb that went off in a fight waits to be rearmed.
	public void ChangeBombToRearm(DefensiveBuilding bomb) {
		bomb.isBroken = true;
		AddBrokenBomb(bomb);
	}

	// Block paths: the ring of tiles around each building where troops may not be dropped.
	private static int Key(int x, int y) {
		return x * 1000 + y;
	}

	public void AddToSurroundBlocks(TileObject obj) {
		if (obj.IsWall() || obj.IsDecoration() || obj.IsObstacle() || obj.startTile == null || obj.startTile.IsInvalid()) {
			return;
		}
		Tile s = obj.GetSurroundStartTile(), e = obj.GetSurroundEndTile();
		for (int x = s.xPos; x <= e.xPos; x++) {
			for (int y = s.yPos; y <= e.yPos; y++) {
				blockTiles.Add(Key(x, y));
			}
		}
	}

	public void CalculateSurroundBlocks() {
		blockTiles.Clear();
		foreach (TileObject obj in tileObjects) {
			AddToSurroundBlocks(obj);
		}
	}

	// In edit mode only the buildings placed in the layout count.
	public void CalculateSurroundBlocksEditMode() {
		blockTiles.Clear();
		foreach (TileObject obj in tileObjects) {
			if (obj.IsPlacedInEdit()) {
				AddToSurroundBlocks(obj);
			}
		}
	}

	public void RemoveFromBlockPath(TileObject obj, bool recalculate) {
		if (recalculate) {
			CalculateSurroundBlocks();
			return;
		}
		blockTiles.Clear();
		foreach (TileObject o in tileObjects) {
			if (o != obj) AddToSurroundBlocks(o);
		}
	}

	public void RemoveWallListFromSurroundBlocks(List<Wall> walls, bool recalculate) {
		CalculateSurroundBlocks();
	}

	public void RemoveAllBlockPath() {
		blockTiles.Clear();
		isShowingBlockPaths = false;
	}

	public void ShowBlockPaths(bool isShow) {
		CalculateSurroundBlocks();
		isShowingBlockPaths = isShow;
	}

	public void HideBlockPaths(bool isHide) {
		isShowingBlockPaths = !isHide;
	}

	public void HighLightBlockPaths(bool isShow, bool isFade, float fadeTime, float delay, float alpha) {
		isShowingBlockPaths = isShow;
	}

	public void DespawnBlockPaths() {
		isShowingBlockPaths = false;
	}

	public void HighlightBlock(bool isShow) {
		isHighlightingBlock = isShow;
	}

	// A troop may be dropped on a tile of the floor outside every building's ring; null otherwise.
	public Tile CanDropSoldier(Tile tile, bool checkBlock, bool checkArea) {
		if (checkArea && floor.IsTileExceedFloorArea(tile.xPos, tile.yPos)) {
			return null;
		}
		if (checkBlock && blockTiles.Contains(Key(tile.xPos, tile.yPos))) {
			return null;
		}
		return tile;
	}

	// Saving: every object that is saved, with the build and the walls' join codes.
	public static JSONObject Save() {
		saveCount = 0;
		JSONObject result = new JSONObject();
		JSONArray bds = new JSONArray();
		if (Instance != null) {
			foreach (TileObject obj in Instance.tileObjects) {
				if (obj.shouldSave && obj != Instance.tempTileObject) {   // not one still being bought
					bds.Add(obj.Save());
				}
			}
		}
		result.Add("bds", bds);
		result.Add("ver", ServerConfig.Instance.GetBuildNumber());
		result.Add("wallReferences", WallManager.references);
		return result;
	}

	public static JSONObject SaveChanges() {
		return Save();
	}

	// As Save, after giving objects that share an id a new one.
	public static JSONObject SaveFixUID() {
		if (Instance != null) {
			foreach (TileObject obj in Instance.tileObjects) {
				obj.IsDuplicateUID();
			}
		}
		return Save();
	}

	// After a fight: what each of the defender's mines and collectors still holds, by id.
	public static JSONObject SaveResourceBuildings() {
		JSONObject result = new JSONObject();
		if (Instance != null) {
			foreach (TileObject obj in Instance.tileObjects) {
				if (obj.IsResourceBuilding()) {
					result.Add(obj.uId, obj.currentCapacity);
				}
			}
		}
		return result;
	}
}

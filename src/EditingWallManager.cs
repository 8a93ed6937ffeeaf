using UnityEngine;

// In edit mode, keeps track of the wall being laid out: how many walls the tray still has and how
// far a line of them could run from the selected wall in each direction, and follows a drag
// that starts on that wall so it is not taken as a camera pan.
public class EditingWallManager : TouchableObject {
	public static EditingWallManager Instance;
	public WallInfo wallInfo;
	public int numWallAvailable;
	public bool isDragging;
	public bool touchToOriginWall;
	private Floor floor;

	public new void Init() {
		Instance = this;
		floor = Floor.Instance;
		wallInfo = new WallInfo();
	}

	public void Destroy() {
		StopShapes(true);
		if (Instance == this) {
			Instance = null;
		}
		Destroy(gameObject);
	}

	private int CountFree(Tile from, int dx, int dy, int max) {
		int n = 0;
		for (int i = 1; i <= max; i++) {
			int x = from.xPos + dx * i, y = from.yPos + dy * i;
			if (floor == null || !floor.IsValidTile(x, y) || !floor.IsEmptyTile(x, y)) {
				break;
			}
			n++;
		}
		return n;
	}

	public void ShowShapes(Wall wall, int numAvailable) {
		numWallAvailable = numAvailable;
		wallInfo.currentObj = wall;
		wallInfo.originalTile = wall.startTile.Clone();
		wallInfo.numWallUp = CountFree(wall.startTile, 0, -1, numAvailable);
		wallInfo.numWallDown = CountFree(wall.startTile, 0, 1, numAvailable);
		wallInfo.numWallLeft = CountFree(wall.startTile, -1, 0, numAvailable);
		wallInfo.numWallRight = CountFree(wall.startTile, 1, 0, numAvailable);
		wallInfo.CanPlaceOnUp = wallInfo.numWallUp > 0;
		wallInfo.CanPlaceOnDown = wallInfo.numWallDown > 0;
		wallInfo.CanPlaceOnLeft = wallInfo.numWallLeft > 0;
		wallInfo.CanPlaceOnRight = wallInfo.numWallRight > 0;
	}

	public void StopShapes(bool reset) {
		isDragging = false;
		touchToOriginWall = false;
		if (reset) {
			wallInfo = new WallInfo();
			numWallAvailable = 0;
		}
	}

	// Returns the touch it follows, a drag that began on the selected wall.
	public override UniTouch DoUpdate(float elapsedTime, UniTouch[] touches, int numTouches, bool allowTouchMovement) {
		if (numTouches == 0 || wallInfo.currentObj == null) {
			isDragging = false;
			touchToOriginWall = false;
			return null;
		}
		if (touchToOriginWall) {
			isDragging = touches[0].hasMoved;
			return touches[0];
		}
		return null;
	}
}

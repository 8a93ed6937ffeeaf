using UnityEngine;

// The ground's touch surface: each frame it turns the first finger into the tile under it, which
// the tile objects then test against, and clears who claimed the touch last frame. In a fight no
// building takes a tap: it goes on to the ground.
public class FloorFace : TouchableObject {
	private Floor floor;

	public void Init(Floor aFloor) {
		floor = aFloor;
	}

	public override UniTouch DoUpdate(float elapsedTime, UniTouch[] touches, int numTouches, bool allowTouchMovement) {
		TileObject.isTouchingTile = false;
		TileObject.touchTile = (numTouches > 0 && floor != null && !Director.Instance.IsFightScreen()) ? floor.WorldToTile(touches[0]) : null;
		return null;
	}
}

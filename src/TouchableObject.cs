using UnityEngine;

// A ClickableObject that the screens update each frame with the elapsed time, and that hears when
// the finger lifts off it.
public class TouchableObject : ClickableObject {
	// Target groups as path finding keeps them in TileNode.buildingType; 1 is a wall there.
	public static class GroupType {
		public const int DEFENSIVE_BUILDING = 2;
	}

	public bool shouldCalculateTouchPosition;
	public GameObject go { get { return gameObject; } }
	public Transform trans { get { return transform; } }

	protected override void Init() {
		if (cameraUseToDetectTouch == null) {
			cameraUseToDetectTouch = Camera.main;
		}
		InitProperties();
	}

	protected virtual void DoUpdate(float elapsedSeconds) {
	}

	// Returns the touch this object follows, or null. A finger lifted after a tap is the press; after a drag, the lift-off.
	public virtual UniTouch DoUpdate(float elapsedTime, UniTouch[] touches, int numTouches, bool allowTouchMovement) {
		DoUpdate(elapsedTime);
		bool wasFollowing = activeTouch != null;
		UniTouch touch = DoUpdate(touches, numTouches, allowTouchMovement);
		if (wasFollowing && activeTouch == null && !shouldFireEvent) {
			HandleButtonLiftOff();
		}
		return touch;
	}

	protected virtual void HandleButtonLiftOff() {
	}

	public override bool IsTouchingButton(UniTouch touch) {
		if (shouldCalculateTouchPosition) {
			SetTouchPosition();
		}
		return touch.StartedIn(x, y, width, height) && touch.IsIn(x, y, width, height);
	}
}

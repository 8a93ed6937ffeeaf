using UnityEngine;

public class ChildSpriteAnimator : MonoBehaviour {

	[SerializeField]
	SpriteAnimator[] childrenWithAnimator;

	void Awake () {
		// An inspector-assigned array is kept; children are gathered only when the field is null or empty.
		if( childrenWithAnimator == null || childrenWithAnimator.Length == 0 ) {
			childrenWithAnimator = GetComponentsInChildren<SpriteAnimator>();
		}
	}

	public void SetFrameOfChildren( int frame ) {
		// Throws if the array is still null, so call this only after Awake.
		foreach ( SpriteAnimator spriteAnimator in childrenWithAnimator) {
			spriteAnimator.SetFrame(frame);
		}
	}
}

/*
 * Empty SpriteAnimator subtype, letting lookups tell resource animators apart from others.
 */
using UnityEngine;

public class ResourceSpriteAnimator : SpriteAnimator {
	


}

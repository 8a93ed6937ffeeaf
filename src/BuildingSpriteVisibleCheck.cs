/*
 * Sets the inherited flag from Unity's renderer visibility callbacks on this object.
 */
using UnityEngine;

public class BuildingSpriteVisibleCheck : BuildingSprite {

    void OnBecameInvisible() {
        isVisible = false;
    }

    void OnBecameVisible() {
        isVisible = true;
    }
}

/*
 * Base component holding a public visibility flag, true by default.
 */
using UnityEngine;

public class BuildingSprite : MonoBehaviour {

    public bool isVisible = true;
}

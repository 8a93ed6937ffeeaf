/*
 * Holds a unit and the building type it prefers to target as one path request.
 */
using UnityEngine;

public class PathRequest {
    public UnitBaseObject unitScript;
    public int preferredTarget;

    public PathRequest(UnitBaseObject unitBaseObject, int preferredBuilding) {
        unitScript = unitBaseObject;
        preferredTarget = preferredBuilding;
    }
}

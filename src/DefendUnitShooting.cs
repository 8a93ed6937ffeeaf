/*
 * Ranged defending unit that reports shooting for every type but 6 and 15, and uses a stand
 * distance that drops to 0 once after a nearby-tile search.
 */
using UnityEngine;

public class DefendUnitShooting : DefendUnit
{
	public override bool IsShootingUnit()
    {
        return unitType != 6 && unitType != 15;
    }

    /// <summary>
    /// Returns 0 once when isSearchNearByTile is set and clears it. Otherwise it returns the
    /// ceiling of standDistance minus one.
    /// </summary>
    public override int GetStandDistance()
    {
        if (isSearchNearByTile)
        {
            isSearchNearByTile = false;
            return 0;
        }
        return (int)(Mathf.Ceil(standDistance) - 1);
    }

}

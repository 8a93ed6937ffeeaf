using System.Collections.Generic;
using UnityEngine;

// A unit that lives in the village rather than in a battle (the hero guarding its altar): a UnitBaseObject with a home, stand tiles and work time.
public class UnitBasic : UnitBaseObject
{
	public TileObject homeObject;
	protected bool isMovingHome;
	protected int randomIndex;
	protected float startRandomTime = 5f;
	protected float startWorkTime;
	protected float workingTime;
	protected float animationDelay = 0.6f;

	public virtual void Substart(List<Tile> targetPos, TileObject targetTile, bool isSleep)
	{
	}

	public virtual void SetRandomIndex()
	{
	}

	public virtual bool IsStepOnBuilding(GameObject gameObj)
	{
		return false;
	}
}

using UnityEngine;

// The witch's body: her skeletons come out where she stands.
public class ScorpionHandler : DortefenCharacter
{
	SoldierBaseObject parentObj;

	public void SetParentObj(SoldierBaseObject parent)
	{
		parentObj = parent;
	}

	public override Vector3 GetSpawnPos()
	{
		return parentObj != null ? parentObj.GetCurrentPos() : base.GetSpawnPos();
	}

	public override void Destroy()
	{
		parentObj = null;
		base.Destroy();
	}
}

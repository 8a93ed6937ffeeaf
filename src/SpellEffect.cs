using UnityEngine;

// The lasting effect of a cast spell: it goes back to the pool when its time is up or the battle ends.
public class SpellEffect : MonoBehaviour
{
	float endTime;
	bool isExpired;

	public void Init(int duration)
	{
		endTime = Time.time + duration;
		isExpired = false;
	}

	// A replay speed change scales the time left.
	public void AdjustTime(float timeScale)
	{
		endTime = Time.time + (endTime - Time.time) * timeScale;
	}

	public bool CheckExpire()
	{
		if (!isExpired && Time.time >= endTime)
			BattleEnd();
		return isExpired;
	}

	public void BattleEnd()
	{
		if (isExpired)
			return;
		isExpired = true;
		MyPoolManager.Despawn(transform);
		Destroy(this);
	}

	void Update()
	{
		CheckExpire();
	}
}

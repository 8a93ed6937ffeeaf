using UnityEngine;

// One spell cast in a battle: its slot (0 lightning .. 4 freeze), when, for how long and where.
public class SpellEventData
{
	public int spellIndex;
	public float startTime;
	public int duration;
	public Vector3 addPos;
}

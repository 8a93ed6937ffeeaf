using UnityEngine;

// A soldier of the first tutorial fight: it walks from its start at the javelin launcher, and falls after being shot for a while there; the chapter counts the fallen.
public class UnitTutorial : MonoBehaviour
{
	const float SPEED = 40f, RANGE = 60f;

	Cannon target;
	DortefenCharacter character;
	ChapterManager chapter;
	float timeUnderFire;
	bool isDead;

	// hitSeconds: how long the soldier stands the launcher's fire.
	public void Init (Vector3 startPos, Cannon target, DortefenCharacter character, ChapterManager chapter, int hitSeconds)
	{
		transform.position = startPos;
		this.target = target;
		this.character = character;
		this.chapter = chapter;
		timeUnderFire = hitSeconds;
		isDead = false;
	}

	void Update ()
	{
		if (isDead || target == null) return;
		Vector3 goal = target.transform.position;
		if (Vector3.Distance (transform.position, goal) > RANGE) {
			transform.position = Vector3.MoveTowards (transform.position, goal, SPEED * Time.deltaTime);
			return;
		}
		timeUnderFire -= Time.deltaTime;
		if (timeUnderFire > 0) return;
		isDead = true;
		if (character != null) character.Hide (true);
		chapter.UnitDie ();
	}
}

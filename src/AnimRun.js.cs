/// <summary>
/// Plays the AnimName clip forward while Left Shift is held and in reverse from its end after
/// release, with Update polling the key each frame; resetTime carries the clip position from each
/// release to the next press, so forward play resumes from there.
/// </summary>
[System.Serializable]
public class AnimRun : UnityEngine.MonoBehaviour
{
	public string AnimName;
	/// <summary>
	/// Starts at 0, so the first press plays from the clip's beginning.
	/// </summary>
	private float resetTime;
	public bool useBackwards;

	public AnimRun()
	{
		AnimName = "Run";
		useBackwards = true;
	}

	public virtual void Update()
	{
		bool expected = true;
		if (useBackwards == expected)
		{
			if (UnityEngine.Input.GetKeyDown(UnityEngine.KeyCode.LeftShift))
			{
				((UnityEngine.AnimationState)((UnityEngine.Animation)this.animation)[(System.String)AnimName]).speed = (float) 1;
				((UnityEngine.AnimationState)((UnityEngine.Animation)this.animation)[(System.String)AnimName]).time = (float)resetTime;
				((UnityEngine.Animation)this.animation).Play(AnimName);
			}
			if (UnityEngine.Input.GetKeyUp(UnityEngine.KeyCode.LeftShift))
			{
				((UnityEngine.AnimationState)((UnityEngine.Animation)this.animation)[(System.String)AnimName]).speed = (float) - 1;
				// Saved before time jumps to length below; without it the next press would resume
				// from the clip's end instead of where forward play stopped.
				resetTime = ((UnityEngine.AnimationState)((UnityEngine.Animation)this.animation)[(System.String)AnimName]).time;
				((UnityEngine.AnimationState)((UnityEngine.Animation)this.animation)[(System.String)AnimName]).time = (float)((UnityEngine.AnimationState)((UnityEngine.Animation)this.animation)[(System.String)AnimName]).length;
				((UnityEngine.Animation)this.animation).Play(AnimName);
			}
		}
	}

	public virtual void Main()
	{
	}
}

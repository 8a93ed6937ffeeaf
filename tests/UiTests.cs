/*
 * Checks single UI and animation components on hand-built GameObjects. Each test makes the objects
 * and components it needs, then sets a value or runs engine frames, and reads back sprite names,
 * scales, clip values or counted messages. Child parents new objects for several tests, Near
 * compares float pairs within a tolerance, and PlayServiceReceiver counts the message the
 * example's button sends.
 */
using UnityEngine;
using Xunit;

public class UiTests
{
	static GameObject Child(GameObject parent, string name)
	{
		var child = new GameObject(name);
		child.transform.parent = parent.transform;
		return child;
	}

	[Fact]
	public void ChildSpriteAnimatorSetsTheFrameDigitOfEachChild()
	{
		if (Player.Elsewhere()) return;
		Engine.Reset();
		var building = new GameObject("Cannon");
		// Each part starts on the sprite named like itself; SetFrameOfChildren(7) swaps the
		// trailing digit, so Gun3 becomes Gun7 and Base1 becomes Base7.
		foreach (string name in new[] { "Gun3", "Base1" })
		{
			var part = Child(building, name);
			var sprite = part.AddComponent<tk2dSprite>();
			sprite.SetSprite(sprite.GetSpriteIdByName(name));
			part.AddComponent<SpriteAnimator>();
		}
		building.AddComponent<ChildSpriteAnimator>().SetFrameOfChildren(7);
		Assert.Equal("Gun7", building.transform.Find("Gun3").GetComponent<tk2dSprite>().GetCurrentSpriteDef().name);
		Assert.Equal("Base7", building.transform.Find("Base1").GetComponent<tk2dSprite>().GetCurrentSpriteDef().name);
	}

	[Fact]
	public void ProgressBarScalesItsForegroundAsAFractionOfTheFullWidth()
	{
		if (Player.Elsewhere()) return;
		Engine.Reset();
		var bar = new GameObject("Bar");
		// The bar is inactive while ProgressBar is added and is activated only after the
		// foreground's 200-wide scale is set. A fill of 0.25 then gives 0.25 × 200 = 50 in x, with
		// y and z unchanged.
		bar.SetActive(false);
		Child(bar, "Foreground").transform.localScale = new Vector3(200, 20, 1);
		var progress = bar.AddComponent<ProgressBar>();
		bar.SetActive(true);
		progress.fillValue = 0.25f;
		Assert.Equal(new Vector3(50, 20, 1), bar.transform.Find("Foreground").localScale);
	}

	[Fact]
	public void AddButtonSoundRemovesTheSoundOfEveryButtonAlsoInactiveOnes()
	{
		if (Player.Elsewhere()) return;
		Engine.Reset();
		var screen = new GameObject("Screen");
		// Only the hidden child has a UIButtonMessage. After one frame its sound is removed even
		// though it is inactive, while the plain child's sound stays.
		var hidden = Child(screen, "Hidden");
		hidden.AddComponent<UIButtonMessage>();
		hidden.AddComponent<UIPlaySound>();
		hidden.SetActive(false);
		var plain = Child(screen, "Plain");
		plain.AddComponent<UIPlaySound>();
		screen.AddComponent<AddButtonSound>();
		Engine.Frame();
		Assert.Null(hidden.GetComponent<UIPlaySound>());
		Assert.NotNull(plain.GetComponent<UIPlaySound>());
	}

	[Fact]
	public void SpriteAnimatorsPutBackTheirValuesEachFrame()
	{
		if (Player.Elsewhere()) return;
		Engine.Reset();
		var go = new GameObject("Clipped");
		var sprite = go.AddComponent<tk2dClippedSprite>();
		sprite.scale = new Vector3(2, 2, 1);
		var clip = go.AddComponent<ClippingAnimator>();
		go.AddComponent<tk2dScaleAnimator>();
		Engine.Frame();
		// The values are changed after the first frame. One frame later the scale is back to (2,
		// 2, 1), and the sprite's clip corner holds the animator's (0.5, 1).
		sprite.scale = Vector3.one;
		clip.clipTopRight = new Vector2(0.5f, 1f);
		Engine.Frame();
		Assert.Equal(new Vector3(2, 2, 1), sprite.scale);
		Assert.Equal(new Vector2(0.5f, 1f), sprite._clipTopRight);
	}

	// Shift held plays the run forward from where its last release left it; its release plays it backward from the end.
	[Fact]
	public void AnimRunPlaysItsClipForwardWhileShiftIsHeldAndBackwardFromTheEndOnRelease()
	{
		if (Player.Elsewhere()) return;
		// There is no Engine.Reset here; the fresh engine comes from the assembly-wide reset that
		// runs before each test.
		var runner = new GameObject("Runner");
		Animation animation = runner.AddComponent<Animation>();
		animation["Run"].clip.length = 2f;
		runner.AddComponent<AnimRun>();
		AnimationState run = animation["Run"];

		Input.Queue(down: KeyCode.LeftShift);
		Engine.Run(15);   // half a second
		Assert.True(animation.isPlaying);
		// At 30 frames a second, 15 frames are half a second: time 0.5 at speed 1. After the
		// release, the run is half a second back from the 2-second end, at 1.5 with speed -1.
		Assert.Equal((1f, 0.5f), (run.speed, run.time), new Near());
		Input.Queue(up: KeyCode.LeftShift);
		Engine.Run(15);
		Assert.Equal((-1f, 1.5f), (run.speed, run.time), new Near());
		Input.Queue(down: KeyCode.LeftShift);
		Engine.Run(15);
		Assert.Equal((1f, 1f), (run.speed, run.time), new Near());
	}

	sealed class Near : System.Collections.Generic.IEqualityComparer<(float, float)>
	{
		public bool Equals((float, float) a, (float, float) b) { return Mathf.Abs(a.Item1 - b.Item1) < 0.01f && Mathf.Abs(a.Item2 - b.Item2) < 0.01f; }
		/// <summary>
		/// Every pair hashes to 0, so the decision is left to Equals, which allows 0.01 in each
		/// item.
		/// </summary>
		public int GetHashCode((float, float) a) { return 0; }
	}

	/// <summary>
	/// Counts calls of the method by this name as it stands, which shows whether the button's
	/// message arrived.
	/// </summary>
	sealed class PlayServiceReceiver : MonoBehaviour { public int connects; void ConnectToPlaySertivce() { connects++; } }

	// A click on the Connect button (10, 70, 200 x 70 in GUI points) asks the object's play service to connect; one beside it does not.
	[Fact]
	public void JSUseExampleConnectButtonSendsItsMessageToItsObject()
	{
		if (Player.Elsewhere()) return;
		var example = new GameObject("Example");
		example.AddComponent<JSUseExample>();
		PlayServiceReceiver receiver = example.AddComponent<PlayServiceReceiver>();
		// x = 300 lies right of the button's 10 to 210, so there is no call; the later click at
		// (100, 100) falls inside x 10 to 210 and y 70 to 140.
		Input.Queue(click: new Vector2(300, 100));
		Engine.Run(2);
		Assert.Equal(0, receiver.connects);
		Input.Queue(click: new Vector2(100, 100));
		Engine.Run(2);
		Assert.Equal(1, receiver.connects);
	}
}

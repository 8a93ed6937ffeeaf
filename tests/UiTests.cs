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
		Engine.Reset();
		var building = new GameObject("Cannon");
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
		Engine.Reset();
		var bar = new GameObject("Bar");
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
		Engine.Reset();
		var screen = new GameObject("Screen");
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
		Engine.Reset();
		var go = new GameObject("Clipped");
		var sprite = go.AddComponent<tk2dClippedSprite>();
		sprite.scale = new Vector3(2, 2, 1);
		var clip = go.AddComponent<ClippingAnimator>();
		go.AddComponent<tk2dScaleAnimator>();
		Engine.Frame();
		sprite.scale = Vector3.one;
		clip.clipTopRight = new Vector2(0.5f, 1f);
		Engine.Frame();
		Assert.Equal(new Vector3(2, 2, 1), sprite.scale);
		Assert.Equal(new Vector2(0.5f, 1f), sprite._clipTopRight);
	}
}

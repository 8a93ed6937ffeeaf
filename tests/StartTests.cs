using System.IO;
using UnityEngine;
using Xunit;

public class StartTests
{
	static void StartSplash(int width, int height)
	{
		Engine.Reset();
		Program.Setup(Path.Combine(Path.GetTempPath(), "village-game-tests"));
		Engine.SetScreen(width, height);
		Engine.RegisterScene("Game", () => new GameObject("GameRoot"));
		Application.LoadLevel("Splash");
	}

	[Fact]
	public void SplashSwitchesToGameOnItsFifthFrame()
	{
		StartSplash(1920, 1080);
		Engine.Run(4);
		Assert.Equal("Splash", Application.loadedLevelName);
		Assert.NotNull(Object.FindObjectOfType<SceneDirector>());
		Engine.Run(3);
		Assert.Equal("Game", Application.loadedLevelName);
		Assert.Null(Object.FindObjectOfType<SceneDirector>());
		Assert.Equal(1920f, Global.cameraScreenWidth);
		Assert.Equal(1080f, Global.cameraScreenHeight);
	}

	[Fact]
	public void PortraitScreenIsStoredWithTheLargerSideAsWidth()
	{
		StartSplash(1080, 1920);
		Engine.Run(7);
		Assert.Equal(1920f, Global.cameraScreenWidth);
		Assert.Equal(1080f, Global.cameraScreenHeight);
	}
}

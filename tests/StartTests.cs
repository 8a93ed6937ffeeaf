/*
 * Drives the game's start from the splash and checks what each start leaves behind: the loaded
 * level, the stored screen size, the account, language and tutorial flags, and the village as one
 * string. For a second start, the returning test hands ReturningPlayer to Player.Again and
 * compares the string it returns.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class StartTests
{
	/// <summary>
	/// Registers a "Game" scene that builds only a GameRoot object, so the splash has a level to
	/// switch to, and sets the screen size before the splash is loaded.
	/// </summary>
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
		if (Player.Elsewhere()) return;
		StartSplash(1920, 1080);
		// After four frames the splash is still loaded with its SceneDirector; within three more
		// frames the level is Game and the director is gone.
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
		if (Player.Elsewhere()) return;
		// A 1080 × 1920 screen is stored as width 1920 and height 1080, the same as the landscape
		// case.
		StartSplash(1080, 1920);
		Engine.Run(7);
		Assert.Equal(1920f, Global.cameraScreenWidth);
		Assert.Equal(1080f, Global.cameraScreenHeight);
	}

	// The village as the player sees it: each building's type and tile, then gold, water and gems over what the HUD can hold.
	public static string Village()
	{
		// Each entry is type@x,y of the building's start tile, sorted so the string does not
		// depend on the order of tileObjects.
		var buildings = ObjectManager.Instance.tileObjects.Select(o => o.type + "@" + o.startTile.xPos + "," + o.startTile.yPos).OrderBy(b => b);
		HUDUser hud = HUDUser.Instance;
		return string.Join(" ", buildings) + " | " + hud.GetGold() + "/" + hud.GetMaxGoldCapacity() + " " + hud.GetWater() + "/" + hud.GetMaxWaterCapacity() + " " + hud.GetGem();
	}

	/// <summary>
	/// Seven buildings, then gold 750 of 1000, water 750 of 1000, and 250 gems.
	/// </summary>
	const string StartingVillage = "BUILDERS_HUT@44,39 BUSH@46,30 CLAN_CASTLE@42,35 ELIXIR_COLLECTOR@38,35 GOLD_MINE@34,39 SMALL_STONE1@30,30 TOWN_HALL@38,39 | 750/1000 750/1000 250";

	[Fact]
	public void NewPlayerGoesFromTheLanguageThroughTheComicToTheVillageWithTheTutorialStarted()
	{
		if (Player.Elsewhere()) return;
		GameServer.Server server = Player.Start("new");
		try
		{
			Assert.Empty(server.Accounts);   // the start stops before the login
			Player.Login();
			Player.ToTheVillage();
			Assert.IsType<GameScreen>(Director.Instance.currentScreen);
			Assert.Equal(Single(server).Id, AccountManager.userId);
			Assert.Equal("English", Localization.instance.currentLanguage);
			Assert.True(ChapterManager.IsComic01Completed);
			Assert.True(ChapterManager.IsTutorialRunning);
			Assert.Equal(StartingVillage, Village());
			// The cold start's loading panel and dim go once the village is in.
			Assert.True(Player.RunUntil(() => !Director.Instance.screenDim.dimBackground.activeSelf, 200));
			Assert.False(Director.Instance.screenDim.loadingPanel.activeSelf);
			Assert.Equal(1, Player.Exceptions());   // the signature check's
		}
		finally { server.Stop(); }
	}

	/// <summary>
	/// Fails the test unless the server holds exactly one account.
	/// </summary>
	static GameServer.Account Single(GameServer.Server server) { return Assert.Single(server.Accounts.Values); }

	[Fact]
	public void ReturningPlayerGetsTheSavedVillageBackAtTheNextStart()
	{
		if (Player.Elsewhere()) return;
		GameServer.Server server = Player.Village("returning");   // the tutorial's welcome tapped through
		string id = AccountManager.userId;
		try
		{
			// The condition never holds, so all 31 × 30 frames run: 31 seconds at 30 frames a
			// second, one past the save.
			Player.RunUntil(() => false, 31 * 30);   // the village is saved every 30 seconds
		}
		finally { server.Stop(); }
		// Expects the same account id, the starting village unchanged and the tutorial done,
		// joined in the order ReturningPlayer builds them.
		Assert.Equal(id + " " + StartingVillage + " tutorial done", Player.Again(typeof(StartTests), nameof(ReturningPlayer)));
	}

	public static string ReturningPlayer()
	{
		GameServer.Server server = Player.Returning("returning");
		try
		{
			Assert.False(SFSConnector.Self.IsNewGame());
			Assert.Equal(1, Player.Exceptions());   // the signature check's
			// The tutorial counts as done only when it is completed and no chapter is running.
			return Single(server).Id + " " + Village() + (ChapterManager.IsTutorialCompleted && !ChapterManager.IsRunning ? " tutorial done" : " tutorial not done");
		}
		finally { server.Stop(); }
	}
}

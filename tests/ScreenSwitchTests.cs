using Boomlagoon.JSON;
using UnityEngine;
using Xunit;

public class ScreenSwitchTests
{
	static Texture Atlas(UIAtlas reference) => reference.replacement.spriteMaterial.mainTexture;

	[Fact]
	public void VisitLoadsTheServersVillageIntoViewOtherScreenAfterTheCloudsCloseAndReturnHomeReopensTheCachedVillage()
	{
		if (Player.Elsewhere()) return;
		GameServer.Server server = Player.NewPlayer("visit");
		try
		{
			Director director = Director.Instance;
			string me = AccountManager.userId, other = Player.Other(server);
			AtlasManager atlases = AtlasManager.Instance;
			Assert.NotNull(Atlas(atlases.GetAtlasRef()));
			Assert.Null(Atlas(atlases.GetFightAtlasRef()));
			int gold = HUDUser.Instance.GetGold();

			UIManager.Instance.EvenVisit(other);
			Assert.True(LoadingTransition.Instance.IsAnimatingFadeout);
			Assert.Equal(gold, ViewOtherScreen.userGold);   // the visitor's own gold, shown during the visit
			Assert.True(Player.RunUntil(() => director.currentScreen is ViewOtherScreen && Global.isScreenLoaded, 300), Player.Log.ToString());
			var visit = (ViewOtherScreen)director.currentScreen;
			Assert.True(Global.isViewingOther);
			Assert.Equal((int)Director.ScreenId.GAME, director.GetPreviousScreenId());
			Assert.False(Global.isOnGameScreen);
			Assert.False(ViewOtherScreen.isScout);
			Assert.Equal(Floor.BG_Type.LEVEL4, Global.floorType);
			Assert.Equal(other, ViewOtherScreen.playerData.GetString("UserId"));
			Assert.Equal(7, visit.objectManager.tileObjects.Count);
			Assert.NotNull(Atlas(atlases.GetAtlasRef()));

			UIManager.Instance.ReturnHome();
			Assert.True(Player.RunUntil(() => director.currentScreen is GameScreen && Global.isScreenLoaded, 300));
			Assert.True(Global.isOnGameScreen);
			Assert.False(Global.isViewingOther);
			Assert.Equal(me, Manager.gameData.playerData.GetString("UserId"));
			Assert.True(visit == null);   // the visit's screen object is gone
		}
		finally { server.Stop(); }
	}
}

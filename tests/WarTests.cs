using System;
using System.IO;
using UnityEngine;
using Xunit;

public class WarTests : IDisposable
{
	static readonly string LanguageData = Path.Combine(Path.GetTempPath(), "village-game-language-tests");

	// The game's statics that outlive Engine.Reset, put back as a fresh start has them.
	public void Dispose()
	{
		AccountManager.Reset();
		SFSConnector.serverTime = null;
		UIAchievements.Reset();
		ChapterManager.Reset();
		Localization.instance.currentLanguage = "English";
		if (Directory.Exists(LanguageData)) Directory.Delete(LanguageData, true);
		Localization.instance.Init();
	}

	[Fact]
	public void LanguageChosenOnTheSplashGivesItsTextsFromTheBalancersFilesAndShapesArabic()
	{
		if (Player.Elsewhere()) return;
		Engine.Reset();
		if (Directory.Exists(LanguageData)) Directory.Delete(LanguageData, true);
		GameServer.Server server = GameServer.Server.Start();
		server.Resources["English"] = "Attack_Remain = ~count~ attacks left";
		server.Resources["Arab"] = "// the Arabic texts\nAttack_Remain = \u0628\u0627\u0642\u064A ~count~";
		try
		{
			ServerConfig.Instance = null;
			Program.Setup(LanguageData);
			Application.LoadLevel("Game");
			// The splash asks the balancer for its resource files after the logo (about 1.1 s).
			var clock = System.Diagnostics.Stopwatch.StartNew();
			while (!TextFileManager.Exist("Arab") && clock.ElapsedMilliseconds < 5000) { Engine.Frame(); System.Threading.Thread.Sleep(1); }
			Localization.instance.currentLanguage = "English";
			Func<string> attacks = () => StringProcessor.GetProcessString("Attack_Remain", new[] { "count" }, new[] { "5" });
			TileObject wall = new GameObject("Wall").AddComponent<TileObject>();
			Assert.Equal(("5 attacks left", "/"), (attacks(), wall.GetConnectCharacter()));

			var splash = (SplashScreen)Director.Instance.currentScreen;
			splash.OpenPopupLanguage();   // a new player chooses the language
			var popup = UnityEngine.Object.FindObjectOfType<UIPopupLanguage>();
			Assert.False(splash.selectedLanguage);
			popup.transform.Find("Languages/Arab").SendMessage("OnClick");
			Assert.True(splash.selectedLanguage);
			Assert.False(popup.gameObject.activeSelf);
			Assert.Equal("Arab", PlayerPrefs.GetString("Language"));
			Assert.Equal(1, Localization.GetLanguageCode());
			Assert.Equal(("\u0628\u0627\u0642\u064A 5", "\\"), (attacks(), wall.GetConnectCharacter()));
			Assert.True(Director.Instance.screenDim.loadingBackgroundTitle.gameObject.activeSelf);   // the title art of the other languages

			// 3D texts are shaped when they start: joined letters, right to left, Hindu digits where asked.
			var mesh = new GameObject("Sign").AddComponent<TextMesh>();
			var persian = new GameObject("Banner").AddComponent<TextMesh>();
			mesh.gameObject.AddComponent<Fix3dTextJS>().text = "\u0628\u0627 5";
			persian.gameObject.AddComponent<PersianText>().text = "\u0628\u0627 5";
			Engine.Frame();
			Assert.Equal("\u0665 \uFE8E\uFE91", mesh.text);
			Assert.Equal("5 \uFE8E\uFE91", persian.text);
		}
		finally { server.Stop(); }
	}
}

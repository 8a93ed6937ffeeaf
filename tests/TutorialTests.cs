using System;
using System.IO;
using Boomlagoon.JSON;
using UnityEngine;
using Xunit;

public class TutorialTests : IDisposable
{
	const string Data = "Datafiles/StoryScreen/";
	static readonly string Folder = Path.Combine(Engine.resourcesFolder, Data);
	static readonly string Shipped = File.ReadAllText(Path.Combine(Folder, "Comic01.txt"));   // put back after each test

	// The opening comic's data in the form ChapterManager reads with fastJSON: a music step, a step of a kind the
	// chapter does not know, a dialogue waiting for the player's tap, and a hint that closes itself after a second.
	const string Comic01 = @"{""Title"":""Intro"",""IsComic"":true,""ComicIndex"":1,""InitState"":{""Dialog"":false},""Actions"":[
		{""Action"":""PlayMusic"",""Params"":{}},
		{""Action"":""Wave"",""Params"":{}},
		{""Action"":""Tween"",""Step"":""hello"",""InitState"":{""Dialog"":true},""ExitState"":{""Dialog"":false},
			""Params"":{""button-target"":""Dialog/BtnNext"",""text-target"":""Dialog/Text"",""text"":""Welcome ~username~""}},
		{""Action"":""Tween"",""Params"":{""text-target"":""Hint/Text"",""text"":""Look around"",""delay"":1}}]}";

	public void Dispose()
	{
		ChapterManager.Reset();
		ChapterManager.onChapterCompleted = null;
		ChapterManager.Load(new JSONObject());
		AccountManager.username = string.Empty;
		Resources.UnloadAsset(Resources.Load(Data + "Comic01", typeof(TextAsset)));
		File.WriteAllText(Path.Combine(Folder, "Comic01.txt"), Shipped);
	}

	// The splash screen as the game starts it, with the comic's data shipped and a fresh device's preferences.
	static ChapterManager Splash(string prefs)
	{
		Engine.Reset();
		string path = Path.Combine(Path.GetTempPath(), "village-game-tutorial-tests", prefs);
		if (Directory.Exists(path)) Directory.Delete(path, true);
		Engine.SetPersistentDataPath(path);
		ChapterManager.Reset();
		ChapterManager.Load(new JSONObject());
		File.WriteAllText(Path.Combine(Folder, "Comic01.txt"), Comic01);
		AccountManager.username = "Bob";
		var director = new GameObject("Director").AddComponent<Director>();
		director.currentScreenId = (int)Director.ScreenId.SPLASH;
		return new GameObject("Loading").AddComponent<ChapterManager>();
	}

	static GameObject Part(ChapterManager chapter, string path) { return chapter.transform.Find("Comic01/" + path).gameObject; }

	[Fact]
	public void ComicPlaysItsStepsInOrderWaitsForTheTapAndIsNotPlayedAgain()
	{
		if (Player.Elsewhere()) return;
		ChapterManager chapter = Splash("order");
		int completed = 0;
		ChapterManager.onChapterCompleted = () => completed++;
		chapter.Init();
		Engine.Run(30);
		Assert.True(ChapterManager.IsRunning);
		// The music step is done, the unknown one passed over without being marked, the dialogue shown and waiting.
		Assert.Equal((true, false, false), (chapter.IsActionCompleted(0), chapter.IsActionCompleted(1), chapter.IsActionCompleted(2)));
		Assert.Equal("hello", chapter.CurrentStep);
		Assert.True(Part(chapter, "Dialog").activeSelf);
		Assert.Equal("Welcome Bob", Part(chapter, "Dialog/Text").GetComponent<UILabel>().text);
		UIButtonMessage next = Part(chapter, "Dialog/BtnNext").GetComponent<UIButtonMessage>();
		Assert.Equal("SkipAction", next.functionName);

		// The player's tap closes the dialogue; the hint then closes itself after its second and the chapter ends.
		GameObject dialog = Part(chapter, "Dialog");
		next.SendMessage("OnClick");
		Engine.Run(10);
		Assert.True(chapter.IsActionCompleted(2));
		Assert.False(dialog.activeSelf);
		Assert.True(ChapterManager.IsRunning);
		Engine.Run(40);
		Assert.False(ChapterManager.IsRunning);
		Assert.Equal(1, completed);
		Assert.True(ChapterManager.IsComic01Completed);
		Assert.Null(chapter.transform.Find("Comic01"));
		Assert.True(ChapterManager.Save().GetBoolean("comic01:completed"));

		// The next start of the splash screen does not play it again.
		Assert.False(ChapterManager.WillChapterManagerLoad);
		chapter.Init();
		Engine.Run(5);
		Assert.False(ChapterManager.IsRunning);
		Assert.Null(chapter.transform.Find("Comic01"));
	}

	[Fact]
	public void ChapterLeftAtAStepResumesThereFromTheSavedProgress()
	{
		if (Player.Elsewhere()) return;
		ChapterManager chapter = Splash("resume");
		chapter.Init();
		Engine.Run(30);
		Part(chapter, "Dialog/BtnNext").GetComponent<UIButtonMessage>().SendMessage("OnClick");
		Engine.Run(10);
		// The game is left while the hint shows: the progress goes to the server with the village.
		string saved = ChapterManager.Save().ToString();
		Assert.Equal(2, ChapterManager.Save().GetNumber("comic01:action"));

		chapter = Splash("resume");
		ChapterManager.Load(JSONObject.Parse(saved));
		chapter.Init();
		Engine.Run(20);
		// The finished dialogue is passed over without being shown; the chapter waits at the hint.
		Assert.True(ChapterManager.IsRunning);
		Assert.True(chapter.IsActionCompleted(2));
		Assert.False(Part(chapter, "Dialog").activeSelf);
		Assert.Equal("", Part(chapter, "Dialog/Text").GetComponent<UILabel>().text);
		Assert.Equal("Look around", Part(chapter, "Hint/Text").GetComponent<UILabel>().text);
		Assert.False(chapter.IsActionCompleted(3));
		Engine.Run(40);
		Assert.False(ChapterManager.IsRunning);
	}
}

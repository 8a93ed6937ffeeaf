// The start: does the engine's part (settings, scenes, frames) and runs the game's first scene.
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using UnityEngine;

public static class Program
{
	public static void Main(string[] args)
	{
		int frames = args.Length > 0 ? int.Parse(args[0]) : 300;
		GameServer.Server server = GameServer.Server.Start();
		Setup(Path.Combine(Path.GetTempPath(), "village-game"));
		Application.LoadLevel("Splash");
		// The frames keep to the clock, as on a device, so that the game's HTTP requests have the time they take.
		var clock = Stopwatch.StartNew();
		string scene = null;
		for (int i = 1; i <= frames; i++)
		{
			if (Application.loadedLevelName != scene) Console.WriteLine("Scene: " + (scene = Application.loadedLevelName));
			Engine.Frame();
			Thread.Sleep(Math.Max(0, (int)(i * Engine.timeStep * 1000 - clock.ElapsedMilliseconds)));
		}
		server.Stop();
	}

	public static void Setup(string dataPath)
	{
		Engine.SetPersistentDataPath(dataPath);
		Engine.SetScreen(1920, 1080);
		Engine.RegisterScene("Splash", Splash);
		Engine.RegisterScene("Game", Game);
	}

	// The first scene: SceneDirector with the logo it is given.
	static void Splash()
	{
		GameObject logo = new GameObject("Logo");
		new GameObject("SceneDirector").AddComponent<SceneDirector>().logoGameObject = logo;
	}

	// The game: the screen director, the server connection, the managers and the loading screen (ScreenDim) that it finds in the scene.
	static void Game()
	{
		new GameObject("Director").AddComponent<Director>();
		new GameObject("SFSConnector").AddComponent<SFSConnector>();
		new GameObject("AccountManager").AddComponent<AccountManager>();
		new GameObject("SFSExtraCallbackHandler").AddComponent<SFSExtraCallbackHandler>();
		new GameObject("CustomAlertManager").AddComponent<CustomAlertManager>();
		UnityEngine.Object.Instantiate(Resources.Load("Scene/ScreenDim", typeof(ScreenDim)));
	}
}

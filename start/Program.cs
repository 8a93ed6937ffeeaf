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
		GameServer.Server server = Start(Path.Combine(Path.GetTempPath(), "village-game"));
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

	// The server stand-in, which keeps what it holds in the data folder (or in the file given, which other devices share),
	// the engine's settings and scenes, and the first scene.
	public static GameServer.Server Start(string dataPath, string serverFile = null)
	{
		GameServer.Server server = GameServer.Server.Start(serverFile ?? Path.Combine(dataPath, "server.json"));
		Setup(dataPath);
		Application.LoadLevel("Splash");
		return server;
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

	// The game scene: the screen director (its screens go under MiscObjects/Director/Container, where the game's scripts look
	// for them), the server connection, the managers, the loading screen (ScreenDim), the clouds, the top bar (HUDUser),
	// the music groups, the shadow layers, the exception log and the rating prompt. Objects whose fields the editor wired come from "Scene/" placeholders.
	static void Game()
	{
		Transform misc = new GameObject("MiscObjects").transform;
		var director = new GameObject("Director").AddComponent<Director>();
		director.transform.parent = misc;
		new GameObject("Container").transform.parent = director.transform;
		new GameObject("SFSConnector").AddComponent<SFSConnector>();
		new GameObject("AccountManager").AddComponent<AccountManager>();
		new GameObject("SFSExtraCallbackHandler").AddComponent<SFSExtraCallbackHandler>();
		new GameObject("CustomAlertManager").AddComponent<CustomAlertManager>();
		new GameObject("GlobalExceptionHandler").AddComponent<GlobalExceptionHandler>();
		new GameObject("RateManager").AddComponent<RateManager>();
		new GameObject("HUDUser").AddComponent<HUDUser>();
		UnityEngine.Object.Instantiate(Resources.Load("Scene/ScreenDim", typeof(ScreenDim)));
		UnityEngine.Object.Instantiate(Resources.Load("Scene/AudioTracking", typeof(AudioTracking)));
		UnityEngine.Object.Instantiate(Resources.Load("Scene/ShadowManager", typeof(ShadowManager)));
		UnityEngine.Object.Instantiate(Resources.Load("Prefabs/UIClouds")).name = "UIClouds";
	}
}

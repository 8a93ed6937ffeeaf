// The start: does the engine's part (settings, scenes, frames) and runs the game's first scene.
using System;
using System.IO;
using UnityEngine;

public static class Program
{
	public static void Main(string[] args)
	{
		int frames = args.Length > 0 ? int.Parse(args[0]) : 300;
		Setup(Path.Combine(Path.GetTempPath(), "village-game"));
		Application.LoadLevel("Splash");
		Engine.Run(frames);
	}

	public static void Setup(string dataPath)
	{
		Engine.SetPersistentDataPath(dataPath);
		Engine.SetScreen(1920, 1080);
		Engine.RegisterScene("Splash", Splash);
	}

	// The first scene: SceneDirector with the logo it is given.
	static void Splash()
	{
		GameObject logo = new GameObject("Logo");
		new GameObject("SceneDirector").AddComponent<SceneDirector>().logoGameObject = logo;
	}
}

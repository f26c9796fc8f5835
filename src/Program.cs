using System;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The start: what the player settings and the build set up, then scene 0 and the touch screen.
/// </summary>
public static class Program
{
	public static void Main()
	{
		// As Unity does, each launch plays differently.
		UnityEngine.Random.InitState((int)DateTime.Now.Ticks);
		Start();
		ConsoleDevice.Run(Console.In);
	}

	/// <summary>
	/// Sets the app id, the Java side, the layer settings, the prefab assets and the build's
	/// scenes, then loads scene 0.
	/// </summary>
	public static void Start()
	{
		Application.identifier = "com.dordevel.crowdbattle";
		Android.JavaClasses.Register();
		Gameplay.Layers.Setup();
		Resources.Add("Prefabs/PerkBomb", Scenes.GameScene.PerkBomb());
		SceneManager.SetScenes(Scenes.FirstScene.Build, Scenes.GameScene.Build);
		// The load happens at the end of the first frame; the scene starts in the second.
		SceneManager.LoadScene(0);
		Engine.Frame();
		Engine.Frame();
	}
}

using System;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The start: registers the demo scene as the host would load a scene file, runs the player loop
/// for a bounded time and prints what the scene does.
/// </summary>
public static class Program {
	public static void Main() {
		PlayerPrefs.path = "example-prefs.txt";
		PlayerPrefs.DeleteAll();
		Player.session = Player.Session.Game;
		PlayerPrefsX.SetIntArray("player.0.scenario.items.map", new int[0]);
		SceneManager.RegisterScene("Wasteland", () => World.BuildGame());
		SceneManager.LoadScene("Wasteland");
		EngineLoop.Step();
		Player player = Player.Find();
		Console.WriteLine("Hero spawned at " + player.hero.position);
		player.controller.OnTap(new Vector3(5, 0, 3));
		EngineLoop.Run(5);
		Console.WriteLine("Hero walked to " + player.hero.position);
	}
}

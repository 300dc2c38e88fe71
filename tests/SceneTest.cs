using System;
using UnityEngine;
using Xunit;

// The engine state is static, so no two tests run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Base of the tests: each starts from an empty scene, fresh PlayerPrefs and a fixed random seed.
/// </summary>
public abstract class SceneTest : IDisposable {
	protected SceneTest() {
		EngineLoop.Reset();
		EngineLoop.rethrowExceptions = true;
		PlayerPrefs.path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "game-tests-prefs.txt");
		PlayerPrefs.DeleteAll();
		UnityEngine.Random.InitState(1);
	}

	public void Dispose() {
		EngineLoop.Reset();
	}

	protected static T Add<T>(GameObject gameObject) where T : Component, new() {
		return gameObject.AddComponent<T>();
	}
}

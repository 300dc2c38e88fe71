// Stand-in for the Unity engine: SceneManager, loading a scene rebuilds it with the builder the host registered (RegisterScene is host-side, it stands in for a scene file).
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement {
	public static class SceneManager {
		static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
		static string pending;

		public static string activeSceneName { get; private set; } = "";

		/// <summary>Host-side, not Unity API: registers the code that builds the named scene.</summary>
		public static void RegisterScene(string name, Action build) {
			builders[name] = build;
		}

		public static void LoadScene(string sceneName) {
			if (!builders.ContainsKey(sceneName)) throw new ArgumentException("Scene '" + sceneName + "' is not registered.");
			if (EngineLoop.inFrame) pending = sceneName;
			else Load(sceneName);
		}

		internal static void LoadPending() {
			if (pending == null) return;
			string name = pending;
			pending = null;
			Load(name);
		}

		static void Load(string name) {
			EngineLoop.DestroySceneObjects(true);
			activeSceneName = name;
			builders[name]();
		}

		internal static void Clear() {
			builders.Clear();
			pending = null;
			activeSceneName = "";
		}
	}
}
